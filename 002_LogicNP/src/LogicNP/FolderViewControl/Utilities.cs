/*
 * Public helper surface for a FolderView control, working on PIDL wrappers whose lpi field holds a
 * native item identifier list; a zero pointer stands for the root. Most methods forward to
 * ShellNativeHelpers or NativeMethods and use the owning control's handle, RootFolder2,
 * PidlAllocator and image cache. Every system icon index is passed through fv.GetCachedImageIndex
 * before it is returned. The stream helpers wrap COM streams built over global memory in
 * ComStreamAdapter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using App.Interop;

namespace LogicNP.FolderViewControl
{
	public partial class Utilities
	{
		/// <summary>
		/// Win32 flag values passed to SHGetFileInfo, GlobalAlloc and the structured-storage calls
		/// below.
		/// </summary>
		private const int FILE_ATTRIBUTE_DIRECTORY		= 0x10;
		private const int FILE_ATTRIBUTE_NORMAL			= 0x80;
		private const int SHGFI_OPENICON				= 0x2;
		private const int SHGFI_SHELLICONSIZE			= 0x4;
		private const int SHGFI_USEFILEATTRIBUTES		= 0x10;
		private const int SHGFI_SYSICONINDEX			= 0x4000;
		private const int GMEM_MOVEABLE					= 0x2;
		private const uint STGM_READWRITE				= 0x2;
		private const uint STGM_SHARE_EXCLUSIVE			= 0x10;
		private const uint STGM_CREATE					= 0x1000;

		private FolderView		fv;
					
		internal Utilities(FolderView fv)
		{
			this.fv = fv;
		}

		[Description("Makes a copy a PIDL which should be freed later with the PIDLFree method")]
		public PIDL PIDLCopy(PIDL pidl)
		{
			if (pidl == null)
				throw new ArgumentNullException();

			// A zero pointer is rewrapped without allocating; otherwise combining an empty first
			// list with the input yields a fresh copy of the whole list.
			if (pidl.lpi == (IntPtr) 0)
				return new PIDL(pidl.lpi);
			else
				return new PIDL(ShellNativeHelpers.ILCombine((IntPtr) 0, pidl.lpi));
		}

		[Description("Frees a PIDL allocated with the PIDLCopy method")]
		public void PIDLFree(PIDL pidl)
		{
			if (pidl == null)
				throw new ArgumentNullException();

			// Zero pointers are skipped, so freeing a copy of the root does nothing.
			if (pidl.lpi != (IntPtr) 0)
				fv.PidlAllocator.Free(pidl.lpi);
		}

		[Description("Gets the PIDL for special folders such as the Control Panel")]
		public PIDL GetSpecialFolderPIDL(SpecialFolders specialFolder)
		{
			// Value 0 yields the zero PIDL without calling the shell.
			if (specialFolder == 0)
				return new PIDL((IntPtr) 0);

			IntPtr ppidl = (IntPtr) 0;

			if (NativeMethods.SHGetSpecialFolderLocation(fv.Handle, (int) specialFolder, ref ppidl) != 0 || ppidl == IntPtr.Zero)
				return null;

			return new PIDL(ppidl);
		}

		[Description("Concatenates one pidl to another")]
		public PIDL PIDLConcat(PIDL pidl1, PIDL pidl2)
		{
			if (pidl1 == null || pidl2 == null)
				throw new ArgumentNullException();

			IntPtr ptr = ShellNativeHelpers.ILCombine(pidl1.lpi, pidl2.lpi);

			return new PIDL(ptr);
		}

		[Description("Gets a PIDL from a path")]
		public PIDL PIDLFromPath(string path)
		{
			// The control's handle is passed as owner only when UiDialogsEnabled is set, otherwise
			// zero; the path is resolved against RootFolder2.
			IntPtr pidl = ShellNativeHelpers.ILCreateFromPath(fv.UiDialogsEnabled ? fv.Handle : (IntPtr) 0, fv.RootFolder2, path);

			// A path that cannot be resolved gives null rather than a wrapper around zero.
			if (pidl == IntPtr.Zero)
				return null;
		
			return new PIDL(pidl);
		}

		[Description("Compares two PIDL")]
		public int PIDLCompare(PIDL pidl1, PIDL pidl2)
		{
			if (pidl1 == null || pidl2 == null)
				throw new ArgumentNullException();
							
			// Two root PIDLs compare equal without calling CompareIDs.
			if (pidl1.lpi == (IntPtr) 0)
				if (pidl2.lpi == (IntPtr) 0)
					return 0;

			int iRetval = fv.RootFolder2.CompareIDs(0, pidl1.lpi, pidl2.lpi);

			// The code part of the CompareIDs result is cast to short, so its sign gives the
			// order: negative, zero or positive.
			return (short) NativeMethods.GetScode(iRetval);
		}

		[Description("Gets the shell icon for the item represented by the PIDL")]
		public Icon GetShellIconFromPIDL(PIDL pidl, ShellIconTypes shellIconType)
		{
			if (pidl == null)
				throw new ArgumentNullException();

			// A zero handle from the control means no icon and maps to null.
			IntPtr hicon = fv.GetShellIconHandle(pidl.lpi, shellIconType);

			if (hicon == NativeMethods.NULL)
				return null;
			else
				return ShellNativeHelpers.IconFromHandle(hicon);
		}

		[Description("Gets the shell icon for the item represented by the PIDL")]
		public Icon GetShellIconFromPath(string path, ShellIconTypes shellIconType)
		{
			if (path == null)
				throw new ArgumentNullException();

			IntPtr pidl = ShellNativeHelpers.ILCreateFromPath(fv.UiDialogsEnabled ? fv.Handle : (IntPtr) 0, fv.RootFolder2, path);
			if (pidl == IntPtr.Zero)
				return null;

			IntPtr hicon = fv.GetShellIconHandle(pidl, shellIconType);

			// The temporary PIDL built from the path is freed once the icon handle is obtained,
			// before the Icon object is made.
			Marshal.FreeCoTaskMem(pidl);

			if (hicon == NativeMethods.NULL)
				return null;
			else
				return ShellNativeHelpers.IconFromHandle(hicon);
		}

		[Description("Gets the shell icon for the item represented by the PIDL")]
		public Icon GetShellIconFromExtension(string extension, ShellIconTypes shellIconType)
		{
			if (extension == null)
				throw new ArgumentNullException();

			// The extension is looked up by file type alone, with no real file; the control then
			// turns that index into an icon handle.
			int iIndex = NativeMethods.GetSystemIconIndexFromFileType(extension, 0);
			
			IntPtr hicon = fv.GetShellIconHandleByIndex(iIndex, shellIconType);

			if (hicon == NativeMethods.NULL)
				return null;
			else
				return ShellNativeHelpers.IconFromHandle(hicon);
		}

		[Description("Gets the display name for the item representing the PIDL")]
		public string GetDisplayNameFromPIDL(PIDL pidl, DisplayNameFlags dsf)
		{
			return DisplayNameFromPIDL(pidl, dsf);
		}

		public string PIDLEncode(PIDL pidl)
		{
			return PIDL.Encode(pidl.lpi);
		}

		public PIDL PIDLDecode(string strPidl)
		{
			return PIDL.Decode(strPidl);
		}
		
		public int GetSystemIconIndexFromPath(string path)
		{			
			int index = NativeMethods.GetSystemIconIndexFromPath(path, 0);

			return fv.GetCachedImageIndex(index);
		}

		public int GetSystemIconIndexFromPIDL(PIDL pidl)
		{	
			if (pidl == null)
				throw new ArgumentNullException();
			
			int index = 0;

		    // A zero PIDL is replaced by the desktop PIDL (special folder 0) so the shell has a
		    // real item to query; that temporary list is freed after the lookup.
		    if (pidl.lpi == (IntPtr) 0)
			{
				IntPtr pidl2 = NativeMethods.NULL;
				NativeMethods.SHGetSpecialFolderLocation(NativeMethods.NULL, 0, ref pidl2);
				index = NativeMethods.GetSystemIconIndexFromPIDL(new PIDL(pidl2), 0);
				Marshal.FreeCoTaskMem(pidl2);
			}
			else
				index = NativeMethods.GetSystemIconIndexFromPIDL(pidl, 0);

			return fv.GetCachedImageIndex(index);
		}

		public int GetSystemIconIndexFromExtension(string extension)
		{
			int index = NativeMethods.GetSystemIconIndexFromFileType(extension, 0);

			return fv.GetCachedImageIndex(index);
		}

		public int GetStandardSystemIconIndex(StandardSystemIcon icon)
		{	
			ShellFileInfo shfi = new ShellFileInfo();

			// Each standard icon comes from a pseudo item passed with SHGFI_USEFILEATTRIBUTES, so
			// no file has to exist: ".TXT" for a plain file, ".EXE" for an application, and the
			// directory attribute for folders, plus SHGFI_OPENICON for the open form. Other values
			// return -1 without touching the cache.
			if (icon == StandardSystemIcon.File)
				NativeMethods.SHGetFileInfo(".TXT", FILE_ATTRIBUTE_NORMAL, ref shfi, 
					Marshal.SizeOf((object) shfi), SHGFI_USEFILEATTRIBUTES | SHGFI_SHELLICONSIZE | SHGFI_SYSICONINDEX);
			else if (icon == StandardSystemIcon.Application)
				NativeMethods.SHGetFileInfo(".EXE", FILE_ATTRIBUTE_NORMAL, ref shfi, 
					Marshal.SizeOf((object) shfi), SHGFI_USEFILEATTRIBUTES | SHGFI_SHELLICONSIZE | SHGFI_SYSICONINDEX);
			else if (icon == StandardSystemIcon.ClosedFolder)
				NativeMethods.SHGetFileInfo("Folder", FILE_ATTRIBUTE_DIRECTORY, ref shfi, 
					Marshal.SizeOf((object) shfi), SHGFI_USEFILEATTRIBUTES | SHGFI_SHELLICONSIZE | SHGFI_SYSICONINDEX);
			else if (icon == StandardSystemIcon.OpenFolder)
				NativeMethods.SHGetFileInfo("Folder", FILE_ATTRIBUTE_DIRECTORY, ref shfi, 
					Marshal.SizeOf((object) shfi), SHGFI_USEFILEATTRIBUTES | SHGFI_SHELLICONSIZE | SHGFI_OPENICON | SHGFI_SYSICONINDEX);
			else
				return -1;

			return fv.GetCachedImageIndex(shfi.iIcon);
		}

		public void PIDLSplit(PIDL pidl, ref PIDL pidl1, ref PIDL pidl2)
		{	
			if (pidl == null)
				throw new ArgumentNullException("pidl");
							
			IntPtr pidl1_lpi = (IntPtr) 0;
			IntPtr pidl2_lpi = (IntPtr) 0;

			// ILSplit divides the list using the control's allocator; the second part is then
			// copied with ILCopy, so pidl2 wraps that copy rather than the pointer ILSplit
			// returned.
			ShellNativeHelpers.ILSplit(ref pidl1_lpi, ref pidl2_lpi, pidl.lpi, fv.PidlAllocator);

			pidl2_lpi = ShellNativeHelpers.ILCopy(pidl2_lpi);

			pidl1 = new PIDL(pidl1_lpi);
			pidl2 = new PIDL(pidl2_lpi);
		}

		public bool	DoesFilenameMatchWildCard(string path, string wildCardPattern)
		{
			// PathMatchSpec does the matching; for example "report.txt" against "*.txt" gives
			// true.
			return NativeMethods.PathMatchSpec(path, wildCardPattern);
		}

		public DriveType GetDriveType(string rootPath)
		{
			return (DriveType) NativeMethods.GetDriveType(rootPath);
		}

		public System.IO.Stream GetStreamFromHGLOBAL(HandleRef hGlobal)
		{

			IntPtr pIStream = (IntPtr) 0;

			// Passing true makes the stream free the memory block when it is released, so the
			// caller hands over ownership of hGlobal.
			int iRetVal = NativeMethods.CreateStreamOnHGlobal(hGlobal.Handle, true, ref pIStream);

			return new ComStreamAdapter(pIStream);
		}
        
		public System.IO.Stream GetStreamFromStorage(IntPtr pStorage)
		{
			// A zero-size movable block grows as the docfile is written. The steps are: wrap the
			// block in ILockBytes, create an empty compound file on it, copy the source storage
			// in, commit, read back the possibly reallocated HGLOBAL, and open a stream on it.
			IntPtr pHGLOBAL = NativeMethods.GlobalAlloc(GMEM_MOVEABLE, 0);

			IntPtr pILockBytes;
			int iRetVal = NativeMethods.CreateILockBytesOnHGlobal(
				pHGLOBAL, 0, out pILockBytes);

			IntPtr pIStorage;
			iRetVal = NativeMethods.StgCreateDocfileOnILockBytes(
				pILockBytes, STGM_READWRITE | STGM_SHARE_EXCLUSIVE | STGM_CREATE, 0, 
				out pIStorage);

			IComStreamObject pIStorage2 = 
				Marshal.GetObjectForIUnknown(pStorage) as IComStreamObject;
			IComStreamObject pIStorage3 =
				Marshal.GetObjectForIUnknown(pIStorage) as IComStreamObject;

			// CopyTo with no exclusions copies every element of the source storage into the new
			// docfile, and Commit writes it into the memory block.
			pIStorage2.CopyTo(0, NativeMethods.NULL, NativeMethods.NULL, pIStorage);
			iRetVal = pIStorage3.Commit(0);

			NativeMethods.GetHGlobalFromILockBytes(pILockBytes, out pHGLOBAL);

			IntPtr pStream = (IntPtr) 0;

			iRetVal = NativeMethods.CreateStreamOnHGlobal(
				pHGLOBAL, true, ref pStream);

			// Both runtime wrappers and both raw interface pointers are released. The memory block
			// stays with the stream, which was created to free it on release.
			iRetVal = Marshal.ReleaseComObject(pIStorage2); 
			Marshal.ReleaseComObject(pIStorage3); 
			iRetVal = Marshal.Release(pIStorage);
			Marshal.Release(pILockBytes);

			return new ComStreamAdapter(pStream);
		}
	}
}
