/*
 * Declares the COM interop views of native folder, view, filter and item-collection interfaces,
 * along with the plain structs and enum that pass through them. Each interface is matched to its
 * native counterpart by its Guid attribute and is called through a vtable. The runtime therefore
 * maps each method to a slot after the three IUnknown slots purely by declaration order. Most
 * methods return the raw HRESULT as an int. Many pass handles and buffers as nint or raw pointers,
 * which the runtime neither converts nor reference-counts.
 */
#pragma warning disable CS0108, CS0114, CS0279
#nullable disable
using global::LogicNP.FolderViewControl;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace App
{
    /// <summary>
    /// Seventeen slots in fixed order; adding, removing or reordering a method shifts every later
    /// slot, so calls land on the wrong native function. The first ten share IFolderCore's names,
    /// but here results come back through typed outs (ref nint, out IFolderCore, out NativeBuffer)
    /// where IFolderCore takes plain values or pointers.
    /// </summary>
    [ComImport]
    [Guid("93F2F68C-1D1B-11d3-A30E-00C04F79ABD1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFolderExtended
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CompareItems(nint owner, [In] nint context, nint first, [In] nint second, ref nint result, [In] nint flags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int BindToObject(nint owner, [In] ViewFlags viewFlags, [MarshalAs(UnmanagedType.Interface)] out IStorageCursor cursor);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        unsafe int EnumerateChildren(nint item, [In] nint context, [In] ref Guid interfaceId, [MarshalAs(UnmanagedType.Interface)] out IFolderCore output);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ParseName(nint item, nint context, [In] ref Guid interfaceId, out nint output);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetNameMode([In] int mode, nint first, nint second);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetAttributes(nint handle, [In] ref Guid interfaceId, ref nint output);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetNodeAttributes([In] uint index, ref nint item, [In][Out] ref NodeAttributes attributes);

        /// <summary>
        /// The items pointer is passed through unconverted, so the memory it points to must stay
        /// fixed and valid for the whole call.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        unsafe int GetDisplayName(nint handle, [In] uint index, nint* items, [In] ref Guid interfaceId, [In][Out] nint reserved, out nint output);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetDisplayNameFlags(nint item, [In] DisplayNameFlags flags, out NativeBuffer buffer);

        /// <summary>
        /// The string is copied to native memory as null-terminated UTF-16 for the duration of the
        /// call; a null string arrives as a null pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetItemName(nint owner, nint item, [MarshalAs(UnmanagedType.LPWStr), In] string name, [In] DisplayNameFlags flags, ref nint newItem);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetItemGuid(ref Guid guid);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ReleaseItem(nint item);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetCounts(uint column, ref uint sort, ref uint display);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSizeInfo(uint column, out int state);

        /// <summary>
        /// UnmanagedType.Struct on an object parameter means a VARIANT, which the runtime converts
        /// into a boxed managed value on return.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetProperty(nint item, ref GuidEntry key, [MarshalAs(UnmanagedType.Struct)] out object value);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetProperty(nint item, uint column, ref SizedEntry entry);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetPropertyKey(uint column, ref GuidEntry key);
    }

    /// <summary>
    /// Five consecutive ints give a 20-byte struct with no padding; field order here is the native
    /// layout, so fields must not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ItemMetrics
    {
        internal int Left;

        internal int Top;

        internal int Width;

        internal int Height;

        internal int Padding;
    }

    /// <summary>
    /// Ten slots; raw nint and nint* parameters make the caller responsible for any interface
    /// pointer or buffer written back, since no runtime wrapper is created.
    /// </summary>
    [ComImport]
    [Guid("000214E6-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFolderCore
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CompareItems(nint owner, [In] nint context, nint first, [In] nint second, nint result, [In] nint flags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int BindToObject(nint owner, [In] ViewFlags viewFlags, [MarshalAs(UnmanagedType.Interface)] out IStorageCursor cursor);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        unsafe int EnumerateChildren(nint item, [In] nint context, [In] ref Guid interfaceId, nint* output);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ParseName(nint item, nint context, [In] ref Guid interfaceId, out nint output);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetNameMode([In] int mode, nint first, nint second);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetAttributes(nint handle, [In] ref Guid interfaceId, ref nint output);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetNodeAttributes([In] uint index, nint item, [In][Out] ref NodeAttributes attributes);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        unsafe int GetDisplayName(nint handle, [In] uint index, nint* items, [In] ref Guid interfaceId, [In][Out] nint reserved, nint* output);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetDisplayNameFlags(nint item, int flags, nint buffer);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetItemName(nint owner, nint item, [MarshalAs(UnmanagedType.LPWStr), In] string name, int flags, nint newItem);
    }

    /// <summary>
    /// Three ints followed by two pointer-sized fields. In a 64-bit process that is 12 bytes, 4
    /// bytes of padding to align Handle, then 16, for 32 bytes in total. In a 32-bit process it is
    /// 12 + 8 = 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ViewState
    {
        internal int Index;

        internal int Count;

        internal int Mode;

        internal nint Handle;

        internal nint Cookie;
    }

    /// <summary>
    /// Values are implicit: Default 0, Compact 1, Expanded 2, Custom 3. Inserting a member earlier
    /// would renumber every one after it.
    /// </summary>
    internal enum ItemSizeMode
    {
        Default,

        Compact,

        Expanded,

        Custom
    }

    /// <summary>
    /// Methods without PreserveSig have their HRESULT checked by the runtime, so a failure code
    /// becomes a thrown exception. The PreserveSig ones hand the code back to the caller instead.
    /// </summary>
    [ComImport]
    [Guid("000214E3-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFolderViewHost
    {
        void GetWindow(out nint window);

        /// <summary>
        /// A bool parameter marshals by default as a 4-byte Win32 BOOL, with false as 0 and true as
        /// nonzero.
        /// </summary>
        void SetContextMode(bool enterMode);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ShowObject(nint message);

        void SetEnableTips(bool enable);

        void SetViewFlags(uint flags);

        void ClearSelection();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetViewInfo(nint previous, ref UnsignedPair settings, INativeSession session, ref ItemBounds bounds, ref nint view);

        void Refresh();

        void ReplaceItem(ref UnsignedPair settings);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetSelection(uint value, nint data, int count);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSelectedCount();

        void SetItemState(nint item, uint flags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetItemPosition(uint itemIndex, ref Guid interfaceId, ref nint output);
    }

    /// <summary>
    /// Two slots; GetClassId fills a 16-byte Guid written by the native side.
    /// </summary>
    [ComImport]
    [Guid("000214EA-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IClassIdProvider
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetClassId(out Guid classId);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ContainsItem(nint item);
    }

    /// <summary>
    /// Both results arrive through caller-supplied pointers, so each call needs writable storage,
    /// such as a stack local, and an unsafe context.
    /// </summary>
    [ComImport]
    [Guid("00021500-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IItemCollection
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        unsafe int GetItemAt(uint index, nint* item);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        unsafe int GetItemTotal(uint* count);
    }

    /// <summary>
    /// Info begins after the two pointer-sized fields, at offset 16 in a 64-bit process and offset
    /// 8 in a 32-bit one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ItemHandle
    {
        internal nint Parent;

        internal nint Child;

        internal ChangeNotifyEntry Info;
    }

    /// <summary>
    /// Every slot keeps its HRESULT. Items, targets and names are raw nint values passed unchanged,
    /// so the runtime neither allocates nor frees what they refer to.
    /// </summary>
    [ComImport]
    [Guid("000214EE-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFolderViewOps
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Insert(nint target, int flag, nint data, uint options);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Detach(nint result);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Attach(nint item);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int RenameItem(nint name, int edit);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DeleteItem(nint name);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ExpandNode(nint node, int flag);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CollapseNode(nint node);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SelectItem(nint item, int flag);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DeselectItem(nint item);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int FocusItem(nint item);

        /// <summary>
        /// A short marshals as a 16-bit value, so the native slot expects exactly two bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetSortOrder(short order);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ScrollTo(nint item);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetViewMode(int mode);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CopyItems(nint items, int count, nint target);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int MoveItems(nint items, int count);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetColumnWidth(nint column, uint value);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetItemBounds(nint owner, uint options);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int RefreshItem(nint target);
    }

    /// <summary>
    /// Attribute order on the interface has no effect; only the Guid value and the declaration
    /// order of the methods matter.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4657278B-411B-11d2-839A-00C04FD918D0")]
    internal interface IFolderFilter
    {
        /// <summary>
        /// The ref struct passes the address of the caller's BlockDescriptor, which the native side
        /// can read and write. The data argument is marshaled as a COM interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ProcessItems(nint owner, IDataTransfer data, ref BlockDescriptor block, int count);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Reset();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int RemoveItems(ref BlockDescriptor block, int count);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int AddItems(IDataTransfer data, ref BlockDescriptor block, int count);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetFilterFlags(int flags);
    }
}
