/*
 * Declares managed views of Windows shell and OLE storage COM interfaces, along with enums of
 * shell change-notification flags and event bits. Each interface is ComImport with a fixed IID and
 * an IUnknown-based vtable. The runtime therefore calls native methods by slot, in declaration
 * order, so reordering, removing or inserting a method shifts every later slot onto the wrong
 * native function. Methods marked PreserveSig hand back the raw HRESULT for the caller to test;
 * the rest turn a failing HRESULT into a thrown exception. The folder interfaces' EnumObjects
 * hands out an IEnumIDList that yields child ID lists.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FolderViewControl
{
    #region COM stuff
    // interface for IEnumIDList
    [ComImportAttribute()]
    [GuidAttribute("000214F2-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumIDList
    {
        /// <summary>
        /// Returns S_OK when all celt items were fetched and S_FALSE when fewer remain. rgelt must
        /// point to room for celt pointers. Each returned ID list is allocated by the shell and
        /// must be freed by the caller.
        /// </summary>
        [PreserveSig()]
        unsafe int Next([In] uint celt, IntPtr* rgelt, IntPtr pceltFetched);

        /// <summary>
        /// Not PreserveSig, so a failing HRESULT throws; S_FALSE is a success code and does not
        /// throw.
        /// </summary>
        void Skip([In] uint celt);

        void Reset();

        /// <summary>
        /// Yields a second, independent enumerator wrapped as a runtime callable wrapper.
        /// </summary>
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumIDList ppenum);
    }


    // interface for IShellFolder
    [ComImportAttribute()]
    [GuidAttribute("000214E6-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolder
    {
        /// <summary>
        /// Every output is a raw pointer, so the caller supplies the memory. pwszDisplayName must
        /// point to a wide-character string.
        /// </summary>
        [PreserveSig()]
        int ParseDisplayName(IntPtr hwnd, [In] IntPtr pbc, IntPtr pwszDisplayName, [In] IntPtr pchEaten, IntPtr ppidl, [In] IntPtr pdwAttributes);

        /// <summary>
        /// grfFlags picks which kinds of children are listed. When the result is not S_OK the out
        /// enumerator may be null, so test the HRESULT before using it.
        /// </summary>
        [PreserveSig()]
        int EnumObjects(IntPtr hwnd, [In] ChildrenType grfFlags, [MarshalAs(UnmanagedType.Interface)] out IEnumIDList ppenumIDList);

        /// <summary>
        /// ppv receives a raw interface pointer of type riid, which the caller owns and must
        /// release.
        /// </summary>
        [PreserveSig()]
        unsafe int BindToObject(IntPtr pidl, [In] IntPtr pbc, [In] ref Guid riid, IntPtr* ppv);

        [PreserveSig()]
        int BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// The comparison result is carried in the low 16 bits of the returned HRESULT, not in its
        /// sign.
        /// </summary>
        [PreserveSig()]
        int CompareIDs([In] int lParam, IntPtr pidl1, IntPtr pidl2);

        [PreserveSig()]
        int CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid, ref IntPtr ppv);

        /// <summary>
        /// rgfInOut goes in holding the attribute bits wanted and comes back holding those that
        /// apply to all cidl items.
        /// </summary>
        [PreserveSig()]
	    int GetAttributesOf([In] uint cidl, IntPtr apidl, [In, Out] ref NodeAttributes rgfInOut);

        /// <summary>
        /// apidl points to an array of cidl ID lists that are relative to this folder.
        /// </summary>
        [PreserveSig()]
        unsafe int GetUIObjectOf(IntPtr hwndOwner, [In] uint cidl, IntPtr* apidl, [In] ref Guid riid, [In, Out] IntPtr rgfReserved, IntPtr* ppv);

        /// <summary>
        /// Unlike the IShellFolder2 slot, pName here is a pointer to caller-allocated STRRET
        /// memory.
        /// </summary>
        [PreserveSig()]
        int GetDisplayNameOf(IntPtr pidl, [In] int uFlags, IntPtr pName);

        [PreserveSig()]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [In, MarshalAs(UnmanagedType.LPWStr)] string pszName, [In] int uFlags, IntPtr ppidlOut);
    }


    // interface for IShellFolder2
    [ComImportAttribute()]
    [GuidAttribute("93F2F68C-1D1B-11d3-A30E-00C04F79ABD1")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolder2
    {
        /// <summary>
        /// C# interface inheritance does not chain vtables for ComImport interfaces. IShellFolder's
        /// ten methods are therefore repeated here first, in the same order, and the IShellFolder2
        /// additions begin at GetDefaultSearchGUID. Parameter types may differ from IShellFolder's
        /// as long as each native slot signature still matches.
        /// </summary>
        [PreserveSig()]
        int ParseDisplayName(IntPtr hwnd, [In] IntPtr pbc, IntPtr pwszDisplayName, [In] IntPtr pchEaten, ref IntPtr ppidl, [In] IntPtr attrs);

        [PreserveSig()]
        int EnumObjects(IntPtr hwnd, [In] ChildrenType grfFlags, [MarshalAs(UnmanagedType.Interface)] out IEnumIDList ppenumIDList);

        /// <summary>
        /// The result is marshaled as IShellFolder, so riid must request that interface.
        /// </summary>
        [PreserveSig()]
        int BindToObject(IntPtr pidl, [In] IntPtr pbc, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellFolder ppv);

        [PreserveSig()]
        int BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, out IntPtr ppv);

        [PreserveSig()]
        int CompareIDs([In] int lParam, IntPtr pidl1, IntPtr pidl2);

        [PreserveSig()]
        int CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid, ref IntPtr ppv);

        [PreserveSig()]
        int GetAttributesOf([In] uint cidl, ref IntPtr pidl, [In, Out] ref NodeAttributes rgfInOut);

        [PreserveSig()]
        unsafe int GetUIObjectOf(IntPtr hwndOwner, [In] uint cidl, IntPtr *apidl, [In] ref Guid riid, [In, Out] IntPtr rgfReserved, out IntPtr ppv);

        /// <summary>
        /// If the filled StrRet keeps its string in pOleStr, that memory belongs to the caller to
        /// free.
        /// </summary>
        [PreserveSig()]
        int GetDisplayNameOf(IntPtr pidl, [In] DisplayNameFlags uFlags, out StrRet pName);

        [PreserveSig()]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [In, MarshalAs(UnmanagedType.LPWStr)] string pszName, [In] DisplayNameFlags uFlags, ref IntPtr ppidlOut);

        [PreserveSig()]
        int GetDefaultSearchGUID(ref Guid pqguid);

        [PreserveSig()]
        int EnumSearches(IntPtr ppenum);

        [PreserveSig()]
        int GetDefaultColumn(UInt32 dwRes, ref UInt32 pSort, ref UInt32 pDisplay);

        [PreserveSig()]
        int GetDefaultColumnState(UInt32 iColumn, out Int32 pcsFlags);

        /// <summary>
        /// The native VARIANT result is converted into a managed object.
        /// </summary>
        [PreserveSig()]
        int GetDetailsEx(IntPtr pidl, ref ColumnId pscid, [MarshalAs(UnmanagedType.Struct)] out object pv);

        /// <summary>
        /// For this method, a zero pidl asks for column header information. A failing HRESULT
        /// signals that iColumn is past the last column.
        /// </summary>
        [PreserveSig()]
        int GetDetailsOf(IntPtr pidl, UInt32 iColumn, ref ShellDetails psd);

        [PreserveSig()]
        int MapColumnToSCID(UInt32 iColumn, ref ColumnId pscid);
    }

    /// <summary>
    /// GetWindow and ContextSensitiveHelp come from the base window interface. They are declared
    /// first so that they occupy its vtable slots.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("000214E3-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellView
    {
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp(bool fEnterMode);

        [PreserveSig()]
        int TranslateAcceleratorA(IntPtr pmsg);
        void EnableModeless(bool fEnable);
        void UIActivate(uint uState);
        void Refresh();
    
        /// <summary>
        /// The new view window's handle comes back through phWnd; the HRESULT must be checked
        /// before that handle is used.
        /// </summary>
        [PreserveSig()]
        int CreateViewWindow(IntPtr psvPrevious, ref FOLDERSETTINGS pfs, IShellBrowser psb, ref RECT prcView, ref IntPtr phWnd);

        void DestroyViewWindow();
        void GetCurrentInfo(ref FOLDERSETTINGS pfs);

        [PreserveSig()]
        int AddPropertySheetPages(uint dwReserved, IntPtr pfnPtr, int lparam);

        [PreserveSig()]
        int SaveViewState();

        void SelectItem(IntPtr pidlItem, uint uFlags);

        [PreserveSig()]
        int GetItemObject(uint uItem, ref Guid riid, ref IntPtr ppv);
    }

    /// <summary>
    /// Returns an index through iconIndex with the HRESULT reporting success. The first method
    /// gives the overlay index and the second gives the overlay's icon index in the system image
    /// list.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("7d688a70-c613-11d0-999b-00c04fd655e1")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellIconOverlay
    {
        [PreserveSig()]
        int GetOverlayIndex(IntPtr pidl, out int iconIndex);

        [PreserveSig()]
        int GetOverlayIconIndex(IntPtr pidl, out int iconIndex);
    }


    [ComImportAttribute()]
    [GuidAttribute("000214E5-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellIcon
    {
	    /// <summary>
	    /// S_FALSE means the folder supplies no index of its own, so the caller must look the icon
	    /// up another way.
	    /// </summary>
	    [PreserveSig()]
	    int GetIconOf(IntPtr pidl, int flags, ref int lpIconIndex);
    }

    /// <summary>
    /// This is the ANSI form, so every string buffer passed by IntPtr holds single-byte characters
    /// and every cch count is in those characters.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("000214EE-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellLinkA
    {
        [PreserveSig()]
        int GetPath(IntPtr pszFile, int cchMaxPath, IntPtr pfd, uint fFlags);

        [PreserveSig()]
        int GetIDList(IntPtr ppidl);

        [PreserveSig()]
        int SetIDList(IntPtr pidl);

        [PreserveSig()]
        int GetDescription(IntPtr pszName, int cchMaxName);

        [PreserveSig()]
        int SetDescription(IntPtr pszName);

        [PreserveSig()]
        int GetWorkingDirectory(IntPtr pszDir, int cchMaxPath);

        [PreserveSig()]
        int SetWorkingDirectory(IntPtr pszDir);

        [PreserveSig()]
        int GetArguments(IntPtr pszArgs, int cchMaxPath);

        [PreserveSig()]
        int SetArguments(IntPtr pszArgs);

        [PreserveSig()]
        int GetHotkey(IntPtr pwHotkey);

        [PreserveSig()]
        int SetHotkey(short wHotkey);

        [PreserveSig()]
        int GetShowCmd(IntPtr piShowCmd);

        [PreserveSig()]
        int SetShowCmd(int iShowCmd);

        [PreserveSig()]
        int GetIconLocation(IntPtr pszIconPath, int cchIconPath, IntPtr piIcon);

        [PreserveSig()]
        int SetIconLocation(IntPtr pszIconPath, int iIcon);

        [PreserveSig()]
        int SetRelativePath(IntPtr pszPathRel, uint dwReserved);

        [PreserveSig()]
        int Resolve(IntPtr hwnd, uint fFlags);

        /// <summary>
        /// pszFile is a raw pointer to an ANSI path string.
        /// </summary>
        [PreserveSig()]
        int SetPath(IntPtr pszFile);
    }

    /// <summary>
    /// Shares IStream's IID but takes raw pointers for counts and positions. Callers can pass zero
    /// where they do not need a value back.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("0000000c-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStreamNative
    {
        /// <summary>
        /// Returns the HRESULT directly. The byte count goes to pcbRead when it is non-zero.
        /// </summary>
        [PreserveSig()]
        int Read(IntPtr pv, int cb, IntPtr pcbRead);

        [PreserveSig()]
        int Write(IntPtr buff, int cb, IntPtr pcbWritten);

        void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition);
        void SetSize(long libNewSize);
        void CopyTo(IStreamNative pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten);
        void Commit(int grfCommitFlags);
        void Revert();
        void LockRegion(long libOffset, long cb, int dwLockType);
        void UnlockRegion(long libOffset, long cb, int dwLockType);
        void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag);
        /// <summary>
        /// Hands back the clone typed as the IStream declaration below.
        /// </summary>
        void Clone(out IStream ppstm);
    }
    


    // interface for IStorage
    [ComImportAttribute()]
    [GuidAttribute("0000000b-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStorage
    {
        /// <summary>
        /// Every method returns its HRESULT, and names, out interfaces and structures are raw
        /// pointers the caller manages.
        /// </summary>
        [PreserveSig()]
        int CreateStream(IntPtr pwcsName, uint grfMode, uint reserved1, uint reserved2, IntPtr ppstm);

        [PreserveSig()]
        int OpenStream(IntPtr pwcsName, IntPtr reserved1, uint grfMode, uint reserved2, IntPtr ppstm);

        [PreserveSig()]
        int CreateStorage(IntPtr pwcsName, uint grfMode, uint reserved1, uint reserved2, IntPtr ppstg);

        [PreserveSig()]
        int OpenStorage(IntPtr pwcsName, IntPtr pstgPriority, uint grfMode, IntPtr snbExclude, uint reserved, IntPtr ppstg);

        [PreserveSig()]
        int CopyTo(uint ciidExclude, IntPtr rgiidExclude, IntPtr snbExclude, IntPtr pstgDest);

        [PreserveSig()]
        int MoveElementTo(IntPtr pwcsName, IntPtr pstgDest, IntPtr pwcsNewName, uint grfFlags);

        [PreserveSig()]
        int Commit(uint grfCommitFlags);

        [PreserveSig()]
        int Revert();

        [PreserveSig()]
        int EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, IntPtr ppenum);

        [PreserveSig()]
        int DestroyElement(IntPtr pwcsName);

        [PreserveSig()]
        int RenameElement(IntPtr pwcsOldName, IntPtr pwcsNewName);

        [PreserveSig()]
        int SetElementTimes(IntPtr pwcsName, IntPtr pctime, IntPtr patime, IntPtr pmtime);

        [PreserveSig()]
        int SetClass(IntPtr clsid);

        [PreserveSig()]
        int SetStateBits(uint grfStateBits, uint grfMask);

        [PreserveSig()]
        int Stat(IntPtr pstatstg, uint grfStatFlag);
    }


    /// <summary>
    /// None of these methods is PreserveSig. Each non-void return value stands for the native
    /// trailing out parameter, and a failing HRESULT throws.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("0000000C-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStream
    {
        /// <summary>
        /// The return value is the number of bytes actually read, which may be less than len near
        /// the end of the stream.
        /// </summary>
        int Read(IntPtr buf, int len);
        int Write(IntPtr buf, int len);
        /// <summary>
        /// The return value is the new absolute position. dwOrigin 0, 1 and 2 seek from the start,
        /// the current position and the end.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I8)]
        Int64 Seek([In, MarshalAs(UnmanagedType.I8)] Int64 dlibMove, int dwOrigin);
        void SetSize([In, MarshalAs(UnmanagedType.I8)] long libNewSize);
        /// <summary>
        /// pcbRead must be a one-element array that receives the bytes read; the return value is
        /// the bytes written.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I8)]

        Int64 CopyTo([In, MarshalAs(UnmanagedType.Interface)] IStream pstm, [In, MarshalAs(UnmanagedType.I8)] long cb, [MarshalAs(UnmanagedType.LPArray), Out] long[] pcbRead);
        void Commit(int grfCommitFlags);
        void Revert();
        void LockRegion([In, MarshalAs(UnmanagedType.I8)] long libOffset, [In, MarshalAs(UnmanagedType.I8)] long cb, int dwLockType);
        void UnlockRegion([In, MarshalAs(UnmanagedType.I8)] long libOffset, [In, MarshalAs(UnmanagedType.I8)] long cb, int dwLockType);
        void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pStatstg, int grfStatFlag);

        /// <summary>
        /// The returned stream is a separate object with its own seek pointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]

        IStream Clone();
    }
    [ComImportAttribute()]
    [GuidAttribute("11a66efa-382e-451a-9234-1e0e12ef3085")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellLibrary
    {
        /// <summary>
        /// grfMode carries STGM access flags.
        /// </summary>
        [PreserveSig()]
        int LoadLibraryFromItem(IShellItem psiLibrary, Int32 grfMode);

        /// <summary>
        /// Unused_1 to Unused_5 are placeholders that hold the vtable slots between them, so
        /// GetDefaultSaveFolder lands on the seventh method.
        /// </summary>
        [PreserveSig()]
        int Unused_1();

        [PreserveSig()]
        int Unused_2();

        [PreserveSig()]
        int Unused_3();

        [PreserveSig()]
        int Unused_4();

        [PreserveSig()]
        int Unused_5();

        /// <summary>
        /// ppv receives a raw interface pointer of type riid that the caller must release.
        /// </summary>
        [PreserveSig()]
        unsafe int GetDefaultSaveFolder(uint dsft, ref Guid riid, IntPtr* ppv);

        /// <summary>
        /// The remaining placeholders keep the interface's full slot count; calling any of them
        /// runs whatever native method sits in that slot.
        /// </summary>
        [PreserveSig()]
        int Unused_7();

        [PreserveSig()]
        int Unused_8();

        [PreserveSig()]
        int Unused_9();

        [PreserveSig()]
        int Unused_10();

        [PreserveSig()]
        int Unused_11();

        [PreserveSig()]
        int Unused_12();

        [PreserveSig()]
        int Unused_13();

        [PreserveSig()]
        int Unused_14();

        [PreserveSig()]
        int Unused_15();

        [PreserveSig()]
        int Unused_16();
    }

    /// <summary>
    /// Only the five IShellItem methods are declared, and every output goes through a
    /// caller-supplied raw pointer.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem
    {
        [PreserveSig()]
        int BindToHandler(
            IntPtr pbc,
            IntPtr bhid,
            IntPtr riid,
            IntPtr ppv);

        [PreserveSig()]
        int GetParent(IntPtr ppsi);

        /// <summary>
        /// ppszName receives a string allocated by the shell, which the caller frees with
        /// CoTaskMemFree.
        /// </summary>
        [PreserveSig()]
        int GetDisplayName(
            Int32 sigdnName,
            ref IntPtr ppszName);

        [PreserveSig()]
        int GetAttributes(
            Int32 sfgaoMask,
            IntPtr psfgaoAttribs);

        /// <summary>
        /// piOrder receives the ordering result, and hint selects how the two items are compared.
        /// </summary>
        [PreserveSig()]
        int Compare(
            IntPtr psi,
            Int32 hint,
            IntPtr piOrder);
    }
    

    /// <summary>
    /// The low byte, covered by the Type mask, says how the two item arguments are read; Flush and
    /// FlushNoWait lie above that mask and are OR-ed in. For example, PathW | Flush is 0x1005, and
    /// 0x1005 &amp; Type is 5, which selects PathW.
    /// </summary>
    internal enum ShellChangeFlags : int
    {
        IdList = 0x00000000,
        PathA = 0x00000001,
        PrinterA = 0x00000002,
        Dword = 0x00000003,
        PathW = 0x00000005,
        PrinterW = 0x00000006,
        Type = 0x000000FF,
        Flush = 0x00001000,
        FlushNoWait = 0x00002000
    }


    internal enum ShellChangeEvents : int
    {
        RenameItem = 0x00000001,
        Create = 0x00000002,
        Delete = 0x00000004,
        MkDir = 0x00000008,
        RmDir = 0x00000010,
        MediaInserted = 0x00000020,
        MediaRemoved = 0x00000040,
        DriveRemoved = 0x00000080,
        DriveAdd = 0x00000100,
        NetShare = 0x00000200,
        NetUnshare = 0x00000400,
        Attributes = 0x00000800,
        UpdateDir = 0x00001000,
        UpdateItem = 0x00002000,
        ServerDisconnect = 0x00004000,
        UpdateImage = 0x00008000,
        DriveAddGui = 0x00010000,
        RenameFolder = 0x00020000,
        FreeSpace = 0x00040000,
        ExtendedEvent = 0x04000000,
        AssocChanged = 0x08000000,
        /// <summary>
        /// Combines RenameItem through RmDir (0x1F), Attributes, UpdateDir, UpdateItem and
        /// RenameFolder: 0x1F + 0x800 + 0x1000 + 0x2000 + 0x20000 = 0x2381F.
        /// </summary>
        DiskEvents = 0x0002381F,
        /// <summary>
        /// Combines MediaInserted, MediaRemoved, DriveRemoved, DriveAdd, UpdateImage, DriveAddGui,
        /// FreeSpace, ExtendedEvent and AssocChanged, which sum to 0x0C0581E0.
        /// </summary>
        GlobalEvents = 0x0C0581E0,
        /// <summary>
        /// Sets every bit except the sign bit, which Interrupt uses on its own.
        /// </summary>
        AllEvents = 0x7FFFFFFF,
        Interrupt = int.MinValue,
    }
    #endregion

}
