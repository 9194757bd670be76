/*
 * Exposes shell item identifier (PIDL) operations to users of the folder view by sending each call
 * to the owning FolderView's desktop folder, allocator and window handle, or to Win32 and Helper
 * routines. Identifiers are wrapped in PIDL objects, and a zero pointer stands for the desktop;
 * most methods handle it separately because the shell calls they use cannot take it. New
 * identifiers go to the caller, and PIDLFree releases memory through the view's allocator. System
 * icon indexes from the shell go through the view's RealIndexFromSysIndex before being returned,
 * and shell memory or storage is returned as managed streams.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;


namespace LogicNP.FolderViewControl
{
	/// <summary>
	/// Holds no state of its own beyond the FolderView it was built with, and reads that view's
	/// desktop, allocator, handle and options at each call.
	/// </summary>
	public class Utilities
	{
		private FolderView folderView;

		internal Utilities(FolderView folderView)
		{
			
			this.folderView = folderView;
		}


		[Description("Makes a copy a PIDL which should be freed later with the PIDLFree method")]
		public PIDL PIDLCopy( PIDL pidl)
		{
			if(pidl == null) throw new ArgumentNullException();
			// A zero pointer is the desktop, so it is wrapped as it is; the result holds no
			// memory, and PIDLFree does nothing with it.
			if(pidl.lpi == IntPtr.Zero) 
				return new PIDL(pidl.lpi);
			// The copy is made by joining the identifier onto an empty first part through
			// Helper.ConcatPidls.
			return new PIDL(Helper.ConcatPidls(IntPtr.Zero, pidl.lpi));
		}

		[Description("Frees a PIDL allocated with the PIDLCopy method")]
		public void PIDLFree(PIDL pidl)
		{
			if(pidl == null) throw new ArgumentNullException();
			if(pidl.lpi != IntPtr.Zero) 
				folderView.PidlAllocator.Free(pidl.lpi);
		}


		[Description("Gets the PIDL for special folders such as the Control Panel")]
		public PIDL GetSpecialFolderPIDL(SpecialFolders specialFolder)
		{
			// The desktop becomes the zero identifier without a shell call, as elsewhere in this
			// class.
			if (specialFolder == SpecialFolders.DESKTOP)
				return new PIDL(IntPtr.Zero);
			IntPtr pidl = IntPtr.Zero;
			if (Win32.SHGetSpecialFolderLocation(folderView.Handle,(int)specialFolder,ref pidl) != 0 || pidl == IntPtr.Zero)
				return null;
			return new PIDL(pidl);
		}


		[Description("Concatenates one pidl to another")]
		public PIDL PIDLConcat(PIDL pidl1 , PIDL pidl2)
		{
			if(pidl1 == null || pidl2 == null) throw new ArgumentNullException();
				return new PIDL(Helper.ConcatPidls(pidl1.lpi,pidl2.lpi));
		}


		[Description("Gets a PIDL from a path")]
		public PIDL PIDLFromPath(string path)
		{
			// UiDialogsEnabled chooses between passing the view's handle and passing a zero handle; the
			// method returns null when the path cannot be resolved.
			IntPtr pidl = Helper.CreateFromPath(folderView.UiDialogsEnabled ? folderView.Handle : IntPtr.Zero, folderView.RootFolder2, path);
			if(pidl == IntPtr.Zero) return null;
			return new PIDL(pidl);
		}

		[Description("Compares two PIDL")]
		public int PIDLCompare(PIDL pidl1 , PIDL pidl2)
		{
			if(pidl1 == null || pidl2 == null) throw new ArgumentNullException();
			// Two desktop identifiers compare equal without calling CompareIDs.
			if(pidl1.lpi == IntPtr.Zero && pidl2.lpi == IntPtr.Zero) return 0;
			// CompareIDs reports its result in the code part of an HRESULT, and the cast to short
			// restores the sign: code 0xFFFF becomes -1, meaning pidl1 sorts first.
			return (short) Win32.HRESULT_CODE(folderView.RootFolder2.CompareIDs(0, pidl1.lpi, pidl2.lpi));
		}
		
		[Description("Gets the shell icon for the item represented by the PIDL")]
		public Icon GetShellIconFromPIDL(PIDL pidl, ShellIconTypes shellIconType)
		{
			if(pidl == null) throw new ArgumentNullException();
			IntPtr hicon = folderView.GetShellIconHandle(pidl.lpi, shellIconType);
			if(hicon == Win32.NULL) return null;
			return Helper.IconFromHICON(hicon);
		}

		[Description("Gets the shell icon for the item represented by the PIDL")]
		public Icon GetShellIconFromPath(string path, ShellIconTypes shellIconType)
		{
			if(path == null) throw new ArgumentNullException();
			IntPtr pidl = Helper.CreateFromPath(folderView.UiDialogsEnabled ? folderView.Handle : IntPtr.Zero, folderView.RootFolder2, path);
			if(pidl == IntPtr.Zero) return null;
			IntPtr hicon = folderView.GetShellIconHandle(pidl, shellIconType);
			// The temporary identifier is freed as soon as the icon handle is obtained, because
			// only the handle is needed.
			Marshal.FreeCoTaskMem(pidl);
			if(hicon == Win32.NULL) return null;
			return Helper.IconFromHICON(hicon);
		}

		[Description("Gets the shell icon for the item represented by the PIDL")]
		public Icon GetShellIconFromExtension(string extension, ShellIconTypes shellIconType)
		{
			if(extension == null) throw new ArgumentNullException();
			
			// The extension is first turned into a system image list index, and the view then
			// turns that index into an icon handle.
			int index = Win32.SysIconIndexFromExtension(extension, 0);
			IntPtr hicon = folderView.GetShellIconHandleByIndex(index, shellIconType);
			if(hicon == Win32.NULL) return null;
			return Helper.IconFromHICON(hicon);
		}


		[Description("Gets the display name for the item representing the PIDL")]
		public string GetDisplayNameFromPIDL(PIDL pidl, DisplayNameFlags dsf)
		{
			return GetDisplayNameFromPIDLInt(pidl,dsf);
		}

		private unsafe string GetDisplayNameFromPIDLInt(PIDL pidl, DisplayNameFlags dsf)
		{
			if(pidl == null) throw new ArgumentNullException();
			// The 1000-byte stack buffer receives the name written by
			// Helper.GetDisplayNameFromPIDL, and PtrToStringAuto reads it up to its terminating
			// null.
			byte* name = stackalloc byte[1000];
			Helper.GetDisplayNameFromPIDL(pidl.lpi, dsf, (IntPtr)name, folderView.PidlAllocator);
			return Marshal.PtrToStringAuto((IntPtr)name);
		}

		/// <summary>
		/// Produces a string that PIDLDecode turns back into a PIDL; pidl must not be null.
		/// </summary>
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
			int realIndex = Win32.SysIconIndexFromPath(path, 0);
			// The shell's index is mapped to the index the view uses before it is returned.
			return folderView.GetCachedImageIndex(realIndex);
		}

		public int GetSystemIconIndexFromPIDL(PIDL pidl)
		{
			if(pidl == null) throw new ArgumentNullException();
			int realIndex=0;
			if(pidl.lpi == IntPtr.Zero) // desktop
			{
				IntPtr pidl2 = Win32.NULL;
				// Folder 0 gives a real desktop identifier so that the index lookup has an item to
				// query; that identifier is freed after use.
				Win32.SHGetSpecialFolderLocation(Win32.NULL, 0, ref pidl2); // desktop
				realIndex = Win32.SysIconIndexFromPIDL(new PIDL(pidl2), 0);
				Marshal.FreeCoTaskMem(pidl2);
			}
			else
				realIndex = Win32.SysIconIndexFromPIDL(pidl, 0);
			return folderView.GetCachedImageIndex(realIndex);
		}

		public int GetSystemIconIndexFromExtension(string extension)
		{
			int realIndex = Win32.SysIconIndexFromExtension(extension, 0);
			return folderView.GetCachedImageIndex(realIndex);
		}

		public int GetStandardSystemIconIndex(StandardSystemIcon icon)
		{
			SHFILEINFO shFileInfo = new SHFILEINFO();
			// Each standard icon comes from asking SHGetFileInfo about a made-up name with the
			// given attributes, so no real file is needed. OpenFolder passes different flags from
			// the other cases.
			if (icon == StandardSystemIcon.BlankDocument)
			{
				Win32.SHGetFileInfo("test.66890", (int)FileAttributes.Normal,
					ref shFileInfo, Marshal.SizeOf(shFileInfo), 0x4014);
			}
			else if(icon == StandardSystemIcon.Application)
			{
				Win32.SHGetFileInfo("test.exe", (int)FileAttributes.Normal,
					ref shFileInfo, Marshal.SizeOf(shFileInfo), 0x4014);
			}
			else if(icon == StandardSystemIcon.ClosedFolder)
			{
				Win32.SHGetFileInfo("test", (int)FileAttributes.Directory,
					ref shFileInfo, Marshal.SizeOf(shFileInfo), 0x4014);
			}
			else if(icon == StandardSystemIcon.OpenFolder)
			{
				Win32.SHGetFileInfo("test", (int)FileAttributes.Directory,
					ref shFileInfo, Marshal.SizeOf(shFileInfo), 0x4016);
			}
			else return -1;

			return folderView.GetCachedImageIndex(shFileInfo.iIcon);
		}

		public void PIDLSplit(PIDL pidl, ref PIDL pidl1, ref PIDL pidl2)
		{
			if(pidl == null) throw new ArgumentNullException("pidl");
			IntPtr p1 = IntPtr.Zero;
			IntPtr p2 = IntPtr.Zero;
			// Helper.SplitItemID fills p1 and p2 from pidl using the view's allocator, and p2 is
			// then replaced by a copy made with Helper.Copy before both are wrapped.
			Helper.SplitItemID(ref p1,ref p2,pidl.lpi, folderView.PidlAllocator);
			p2 = Helper.Copy(p2);
			pidl1 = new PIDL(p1);
			pidl2 = new PIDL(p2);
		}


		[Description("Gets a PIDL from a path")]
		public unsafe string PathFromPIDL(PIDL pidl)
		{
			if(pidl == null) throw new ArgumentNullException("pidl");
			string path=null;
			byte* buffer = stackalloc byte[600];

			// The desktop cannot be passed to SHGetPathFromIDList, so its path comes from
			// Helper.SHGetDesktopPath. For other items a zero return means there is no file-system
			// path, as with Control Panel, and null is returned.
			if(pidl.lpi == IntPtr.Zero)
			{
				Helper.SHGetDesktopPath((IntPtr)buffer,folderView.Handle);
				path = Marshal.PtrToStringAuto((IntPtr)buffer);
			}
			else if(Win32.SHGetPathFromIDList(pidl.lpi,(IntPtr)buffer) != 0)
				path = Marshal.PtrToStringAuto((IntPtr)buffer);

			return path;
		}

		[Description("Gets the path for special folders such as the Control Panel")]
		public unsafe string GetSpecialFolderPath(SpecialFolders specialFolder)
		{
			string path=null;
			IntPtr retVal = IntPtr.Zero;
			byte* buffer = stackalloc byte[600];
			// Path stays null if the folder cannot be located or has no file-system path. Once the
			// folder is located, its identifier is always freed with the view's allocator.
			if(Win32.SHGetSpecialFolderLocation(folderView.Handle,(int)specialFolder,ref retVal) == 0)
			{
				if(Win32.SHGetPathFromIDList(retVal, (IntPtr)buffer) != 0)
					path = Marshal.PtrToStringAuto((IntPtr)buffer);
				folderView.PidlAllocator.Free(retVal);
			}
			return path;
		}

		public bool DoesFilenameMatchWildCard(string path, string wildCardPattern)
		{
			// For example, "report.txt" against "*.txt" gives true.
			return Win32.PathMatchSpec(path,wildCardPattern);
		}

		public DriveType GetDriveType(string rootPath)
		{
			return (DriveType) Win32.GetDriveType(rootPath);
		}
		
		public Stream GetStreamFromHGLOBAL(HandleRef hGlobal)
		{
			IntPtr pStream = IntPtr.Zero;
            // Passing true makes the stream free the global memory when it is released, so the
            // caller hands over ownership of hGlobal.
            _ = Win32.CreateStreamOnHGlobal(hGlobal.Handle, true, ref pStream);
			return new ManagedStreamForIStream(pStream);
		}

		public Stream GetStreamFromStorage(IntPtr pStorage)
		{
			// Copies the storage into a new compound file built on global memory, then exposes
			// that memory as a flat byte stream.
			IntPtr hGlobal = Win32.GlobalAlloc(2, 0);
			Win32.CreateILockBytesOnHGlobal(hGlobal, 0, out IntPtr ppLkbyt);
			Win32.StgCreateDocfileOnILockBytes(ppLkbyt, (uint)(STGM.CREATE | STGM.DIRECT | STGM.READWRITE | STGM.SHARE_EXCLUSIVE), 0, out IntPtr ppstgOpen);
			IStorage fromStorage = Marshal.GetObjectForIUnknown(pStorage) as IStorage;
			IStorage toStorage = Marshal.GetObjectForIUnknown(ppstgOpen) as IStorage;
			fromStorage.CopyTo(0, Win32.NULL, Win32.NULL, ppstgOpen);
			// Commit writes the copy into the lock-bytes memory before the handle is read back
			// from it.
			toStorage.Commit(0);
			Win32.GetHGlobalFromILockBytes(ppLkbyt, out hGlobal);
			IntPtr pStream = IntPtr.Zero;
            _ = Win32.CreateStreamOnHGlobal(hGlobal, true, ref pStream);

			// The lock bytes were created with a flag of 0, so releasing them leaves the memory in
			// place for the stream, which frees it on release.
			Marshal.ReleaseComObject(fromStorage);
			Marshal.ReleaseComObject(toStorage);
			Marshal.Release(ppstgOpen);
			Marshal.Release(ppLkbyt);

			return new ManagedStreamForIStream(pStream);
		}
	}

}
