namespace App.Interop
{
    using System.Runtime.InteropServices;

    internal enum SlotKind : int
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 3,
    }

    [System.Flags]
    internal enum AccessFlags : uint
    {
        None = 0x00000000u,
        Read = 0x00000001,
        Write = 0x00000002,
        Execute = 0x00000004,
        Delete = 0x00000008,
        Create = 0x00000010,
        Append = 0x00000020,
        Share = 0x00000040,
        Hidden = 0x00000080,
        System = 0x00000100,
        Archive = 0x00000200,
        Temporary = 0x00000400,
        Compressed = 0x00000800,
        Encrypted = 0x00001000,
        Offline = 0x01000000,
        ReadOnlyShare = 0x00008000,
        Overlapped = 0x00010000,
        Inherit = 0x00020000,
        Sequential = 0x00040000,
        Random = 0x00080000,
        Reparse = 0x00100000,
        Sparse = 0x00200000,
    }

    [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolderNative
    {
        [PreserveSig]
        int ParseDisplayName(nint ownerWindow, [In] nint bindContext, nint displayName, [In] nint eaten, ref nint idList, [In] nint attributes);

        [PreserveSig]
        int EnumObjects(nint ownerWindow, [In] int flags, out nint enumIdList);

        [PreserveSig]
        int BindToObject(nint idList, [In] nint bindContext, [In] ref System.Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellFolderNative result);

        [PreserveSig]
        int BindToStorage(nint idList, nint bindContext, [In] ref System.Guid riid, out nint result);

        [PreserveSig]
        int CompareIds([In] int sortParam, nint firstIdList, nint secondIdList);

        [PreserveSig]
        int CreateViewObject(nint ownerWindow, [In] ref System.Guid riid, ref nint result);

        [PreserveSig]
        int GetAttributesOf([In] int count, nint idList, [In, Out] ref int attributes);

        [PreserveSig]
        int GetUiObjectOf(nint ownerWindow, [In] uint count, ref nint idList, [In] ref System.Guid riid, [In, Out] nint reserved, out nint result);

        [PreserveSig]
        int GetDisplayNameOf(nint idList, [In] int flags, nint name);

        [PreserveSig]
        int SetNameOf(nint ownerWindow, nint idList, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [In] int flags, ref nint newIdList);
    }

    internal enum LookupMode : int
    {
        Default = 0,
        Exact = 1,
        Prefix = 2,
        Wildcard = 3,
    }

    [ComImport, Guid("EBBC7C04-315E-11d2-B62F-006097DF5BD4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INativeCollection
    {
        [PreserveSig]
        int Initialize(nint reserved, nint owner, uint flags, nint data);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int SetName([MarshalAs(UnmanagedType.LPWStr)] string name);

        [PreserveSig]
        int SetSize(nint handle, uint size);

        [PreserveSig]
        int Commit();

        [PreserveSig]
        int SetRange(uint start, uint end);

        [PreserveSig]
        int SetExtent(ulong start, ulong length);

        [PreserveSig]
        int Open(uint mode, [MarshalAs(UnmanagedType.LPWStr)] string name, int flags, nint data);

        [PreserveSig]
        int Delete([MarshalAs(UnmanagedType.LPWStr)] string name, nint data);

        [PreserveSig]
        int Release(uint id, nint data);
    }

    internal enum HatchStyle : int
    {
        Horizontal = 0,
        Vertical = 1,
        ForwardDiagonal = 2,
        Diagonal = 3,
        Cross = 4,
        DiagonalCross = 5,
    }

    internal enum VAlignment : int
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }

    internal enum Alignment : int
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Justify = 3,
    }
}
