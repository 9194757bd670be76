/*
 * Declares the COM interfaces and plain structs used to call into the Windows shell and OLE
 * structured storage, plus a few small value records. The interfaces carry ComImport with IUnknown
 * layout, so the runtime maps each method to a vtable slot by its position in the declaration.
 * Methods marked PreserveSig hand the raw HRESULT back as an int for the caller to check, while
 * unmarked ones turn a failing HRESULT into an exception. The structs only hold data and have no
 * behaviour of their own.
 */
using System;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using IStorage = LogicNP.FileViewControl.IStorage;
using Microsoft.Win32.SafeHandles;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Chooses which fields of ShellNewItem describe how a new item is produced; members are
	/// numbered 0 to 4 in declaration order.
	/// </summary>
	internal enum ShellNewType
	{
		Template,
		NullFile,
		Command,
		Data,
		Handler
	}

	/// <summary>
	/// A mutable value record: any string field that is never assigned stays null, so readers must
	/// test for null before use.
	/// </summary>
	internal struct ShellNewItem
	{
		internal string extension;
		internal string extensionDesc;
		internal string templatePath;
		internal ShellNewType type;
		internal string exePath;
		internal string exeParams;
		internal string regKeyNameShellNew;
	}

	/// <summary>
	/// Matches the list-view sort callback, which returns a negative, zero or positive value to
	/// order two items; a delegate passed to native code must stay referenced until the native side
	/// stops calling it.
	/// </summary>
	internal delegate int ListViewCompareProc(IntPtr lParam1, IntPtr lParam2, IntPtr lParamSort);
	internal delegate uint ThreadProc(IntPtr param);

	internal struct info
	{
		internal IntPtr pidl1;
		internal IntPtr pidl2;
	}

	/// <summary>
	/// Method order is the vtable order, so inserting, removing or reordering a member shifts every
	/// later call onto the wrong native slot.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("000214E3-0000-0000-C000-000000000046")]
	internal interface IShellView
	{
		void GetWindow(
			[Out] out IntPtr phwnd
			);
		void ContextSensitiveHelp(
			[In] bool fEnterMode
			);
		/// <summary>
		/// With PreserveSig, a result such as S_FALSE (1) comes back as a value instead of being
		/// treated as success and discarded.
		/// </summary>
		[PreserveSig]
		int TranslateAcceleratorA(
			[In] IntPtr pmsg
			);
		void EnableModeless(
			[In] bool fEnable
			);
		void UIActivate(
			[In] uint uState
			);
		void Refresh();
		/// <summary>
		/// The settings, rectangle and window handle are passed by ref, so the native view can
		/// update them in place.
		/// </summary>
		[PreserveSig]
		int CreateViewWindow(
			[In] IntPtr psvPrevious,
			[In, Out] ref FOLDERSETTINGS pfs,
			[In] IShellBrowser psb, [In, Out] ref RECT prcView, [In, Out] ref IntPtr phWnd
			);
		void DestroyViewWindow();
		void GetCurrentInfo(
			[In, Out] ref FOLDERSETTINGS pfs
			);
		[PreserveSig]
		int AddPropertySheetPages(uint dwReserved, IntPtr pfnPtr, int lparam);
		[PreserveSig]
		int SaveViewState();
		void SelectItem(IntPtr pidlItem, uint uFlags);
		[PreserveSig]
		int GetItemObject(uint uItem, ref Guid riid, ref IntPtr ppv);
	}

	/// <summary>
	/// Every member keeps its HRESULT, and names and out-pointers travel as raw IntPtr, so the
	/// caller allocates, reads and frees that memory itself.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("0000000b-0000-0000-C000-000000000046")]
	internal interface IStorage
	{
		[PreserveSig]
		int CreateStream(IntPtr pwcsName, uint grfMode, uint reserved1, uint reserved2, IntPtr ppstm);
		[PreserveSig]
		int OpenStream(IntPtr pwcsName, IntPtr reserved1, uint grfMode, uint reserved2, IntPtr ppstm);
		[PreserveSig]
		int CreateStorage(IntPtr pwcsName, uint grfMode, uint reserved1, uint reserved2, IntPtr ppstg);
		[PreserveSig]
		int OpenStorage(IntPtr pwcsName, IntPtr pstgPriority, uint grfMode, IntPtr snbExclude, uint reserved, IntPtr ppstg);
		[PreserveSig]
		int CopyTo(uint ciidExclude, IntPtr rgiidExclude, IntPtr snbExclude, IntPtr pstgDest);
		[PreserveSig]
		int MoveElementTo(IntPtr pwcsName, IntPtr pstgDest, IntPtr pwcsNewName, uint grfFlags);
		[PreserveSig]
		int Commit(uint grfCommitFlags);
		[PreserveSig]
		int Revert();
		[PreserveSig]
		int EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, IntPtr ppenum);
		[PreserveSig]
		int DestroyElement(IntPtr pwcsName);
		[PreserveSig]
		int RenameElement(IntPtr pwcsOldName, IntPtr pwcsNewName);
		[PreserveSig]
		int SetElementTimes(IntPtr pwcsName, IntPtr pctime, IntPtr patime, IntPtr pmtime);
		[PreserveSig]
		int SetClass(IntPtr clsid);
		[PreserveSig]
		int SetStateBits(uint grfStateBits, uint grfMask);
		[PreserveSig]
		int Stat(IntPtr pstatstg, uint grfStatFlag);
	}

	/// <summary>
	/// Without PreserveSig, the int returned by Read and Write is the final native out-parameter,
	/// the byte count, and a failing HRESULT throws COMException.
	/// </summary>
	[ComImport]
	[Guid("0000000C-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IStream
	{
		int Read(IntPtr buf, int len);
		int Write(IntPtr buf, int len);
		/// <summary>
		/// Offsets and sizes are marshalled as 64-bit integers so streams longer than 2 GB can be
		/// addressed.
		/// </summary>
		[return:
		MarshalAs(UnmanagedType.I8)]
		long Seek(
			[MarshalAs(UnmanagedType.I8), In]
												long dlibMove,
			int dwOrigin);
		void SetSize(
			[MarshalAs(UnmanagedType.I8), In]
													long libNewSize);
		[return:
		MarshalAs(UnmanagedType.I8)]
		long CopyTo(
			[MarshalAs(UnmanagedType.Interface), 
			In]
												IStream pstm,
			[MarshalAs(UnmanagedType.I8), In]
												long cb,
			[MarshalAs(UnmanagedType.LPArray), Out]
												long[] pcbRead);
		void Commit(
			int grfCommitFlags);
		void Revert();
		void LockRegion(
			[MarshalAs(UnmanagedType.I8), In]
													long libOffset,
			[MarshalAs(UnmanagedType.I8), In]
													long cb,
			int dwLockType);
		void UnlockRegion(
			[MarshalAs(UnmanagedType.I8), In]
													long libOffset,
			[MarshalAs(UnmanagedType.I8), In]
													long cb,
			int dwLockType);
		void Stat(
			[Out] out System.Runtime.InteropServices.ComTypes.STATSTG pStatstg,
			int grfStatFlag);
		[return:
		MarshalAs(UnmanagedType.Interface)]
		IStream Clone();
	}

	/// <summary>
	/// Embeds StrRet by value; StrRet's fixed Size of 264 keeps this struct's layout matching the
	/// native one.
	/// </summary>
	internal struct SHELLDETAILS
	{
		internal ColumnFormat fmt;
		internal int cxChar;
		internal StrRet str;
	}

	/// <summary>
	/// The value of tymed decides how unionmember must be read, and pUnkForRelease, when non-zero,
	/// owns the release of that data.
	/// </summary>
	internal struct STGMEDIUM
	{
		internal int tymed;
		internal IntPtr unionmember;
		internal IntPtr pUnkForRelease;
	}

	/// <summary>
	/// The ANSI variant: strings sent in are marshalled as LPStr, while strings read out go into
	/// caller-supplied buffers whose length cch counts characters.
	/// </summary>
	[Guid("000214ee-0000-0000-c000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	internal interface IShellLinkA
	{
		[PreserveSig]
		int GetPath(IntPtr pszFile, int cch, IntPtr pfd, uint fFlags);
		[PreserveSig]
		int GetIDList(ref IntPtr ppidl);
		[PreserveSig]
		int SetIDList(IntPtr pidl);
		[PreserveSig]
		int GetDescription(IntPtr pszName, int cch);
		[PreserveSig]
		int SetDescription([MarshalAs(UnmanagedType.LPStr)]string pszName);
		[PreserveSig]
		int GetWorkingDirectory(IntPtr pszDir, int cch);
		[PreserveSig]
		int SetWorkingDirectory([MarshalAs(UnmanagedType.LPStr)]string pszDir);
		[PreserveSig]
		int GetArguments(IntPtr pszArgs, int cch);
		[PreserveSig]
		int SetArguments([MarshalAs(UnmanagedType.LPStr)]string pszArgs);
		[PreserveSig]
		int GetHotkey(ref Int16 pwHotkey);
		[PreserveSig]
		int SetHotkey(Int16 wHotkey);
		[PreserveSig]
		int GetShowCmd(ref int piShowCmd);
		[PreserveSig]
		int SetShowCmd(int iShowCmd);
		[PreserveSig]
		int GetIconLocation(IntPtr pszIconPath, int cch, ref int piIcon);
		[PreserveSig]
		int SetIconLocation([MarshalAs(UnmanagedType.LPStr)]string pszIconPath, int iIcon);
		[PreserveSig]
		int SetRelativePath(IntPtr pszPathRel, uint dwReserved);
		[PreserveSig]
		int Resolve(IntPtr hwnd, uint fFlags);
		[PreserveSig]
		int SetPath([MarshalAs(UnmanagedType.LPStr)]string pszFile);
	}

	/// <summary>
	/// bWatchSubtree is a Win32 BOOL held as an int, where any non-zero value means true.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct NOTIFYREGISTER 
	{
		internal IntPtr pidlPath;
		internal int bWatchSubtree;
	}

	/// <summary>
	/// Stores a date as three separate ints with no range check, so an invalid day or month is not
	/// rejected here.
	/// </summary>
	internal struct TrialRecord
	{
		internal int day; // day of trial start day
		internal int month; // month of the trial start day
		internal int year; // year of the trial start day
		internal int res1; // some reserved values
		internal int res2; // some reserved values
	}
}
