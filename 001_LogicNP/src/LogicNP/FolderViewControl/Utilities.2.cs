/*
 * Wraps native shell calls for its owning browser control: item identifier lists are held in PIDL
 * objects and copied, joined, split, compared, and converted to and from paths, display names and
 * base-64 text. Most methods read state from the control passed to the constructor: its window
 * handle, desktop folder, shell allocator and the showDialogs setting. Throughout, a PIDL whose
 * pointer is zero stands for the desktop root and is handled without a native allocation. Icon
 * methods get a system icon index or handle from the control, then build a managed Icon from it.
 * The two stream methods wrap a global memory block, either directly or after copying a storage
 * into a new one, as a managed Stream.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;

using App;

namespace LogicNP.FolderViewControl
{
  /// <summary>
  /// Provides utility functions for working with the FolderView control
  /// </summary>
  public class Utilities
  {
    /// <summary>
    /// File attribute values passed to SHGetFileInfo together with SHGFI_USEFILEATTRIBUTES, so the
    /// shell chooses an icon from these attributes and the name instead of reading an item on disk.
    /// </summary>
    private const int FileAttributeNormal = 0x80;
    private const int FileAttributeDirectory = 0x10;
    // SHGFI_SYSICONINDEX | SHGFI_SHELLICONSIZE | SHGFI_USEFILEATTRIBUTES
    private const int SystemIconFlags = 0x4014;
    // SystemIconFlags | SHGFI_OPENICON
    private const int OpenSystemIconFlags = 0x4016;
    // GMEM_MOVEABLE
    private const int GlobalMemoryMoveable = 0x2;
    // STGM_CREATE | STGM_SHARE_EXCLUSIVE | STGM_READWRITE
    private const uint StorageCreateFlags = 0x1012;
    /// <summary>
    /// Byte size of the pinned buffer for display names; the string is read back from it up to the
    /// first null character.
    /// </summary>
    private const int DisplayNameBufferSize = 1000;
    /// <summary>
    /// Byte size of the pinned buffer that receives file system paths.
    /// </summary>
    private const int PathBufferSize = 600;

    /// <summary>
    /// Owning control; it supplies the window handle, desktop folder, shell allocator, the
    /// showDialogs setting and the icon lookups used by every method here.
    /// </summary>
    FolderBrowserControl folderView;

    internal Utilities(FolderBrowserControl fv)
    {
      folderView = fv;
    }

    /// <summary>
    /// Makes a copy a PIDL which should be freed later with the PIDLFree method
    /// </summary>
    /// <param name="pidl">PIDL to copy</param>
    /// <returns>The copied PIDL</returns>
    [Description("Makes a copy a PIDL which should be freed later with the PIDLFree method")]
    public PIDL PIDLCopy(PIDL pidl)
    {
      if (pidl == null)
        throw new ArgumentNullException();
      // A zero list is the desktop and has no memory behind it, so it is wrapped as is; any other
      // list is copied by combining an empty first list with pidl's entries.
      if (pidl.itemIdList == IntPtr.Zero)
        return new PIDL(pidl.itemIdList);
      else
        return new PIDL(PidlHelper.CombineItemIdLists(IntPtr.Zero, pidl.itemIdList));
    }

    /// <summary>
    /// Frees a PIDL allocated with the PIDLCopy method
    /// </summary>
    /// <param name="pidl">PIDL to free</param>
    [Description("Frees a PIDL allocated with the PIDLCopy method")]
    public void PIDLFree(PIDL pidl)
    {
      if (pidl == null)
        throw new ArgumentNullException();
      // Nothing is freed for a zero pointer, since the desktop PIDL owns no memory; all other
      // lists go back through the control's shell allocator.
      if (pidl.itemIdList != IntPtr.Zero)
        folderView.shellAllocator.Free(pidl.itemIdList);
    }

    /// <summary>
    /// Gets the PIDL for special folders such as the Control Panel
    /// </summary>
    /// <param name="specialFolder">Folder number</param>
    /// <returns>PIDL of requested location</returns>
    [Description("Gets the PIDL for special folders such as the Control Panel")]
    public PIDL GetSpecialFolderPIDL(SpecialFolders specialFolder)
    {
      // The desktop is represented by a zero pointer, so no shell call is made for it.
      if (specialFolder == SpecialFolders.Desktop)
        return new PIDL(IntPtr.Zero);
      IntPtr newPidl = IntPtr.Zero;
      // The enum's numeric value is passed as the folder number; the returned list is wrapped as
      // is.
      int result = NativeMethods.SHGetSpecialFolderLocation(folderView.Handle, (int)specialFolder, ref newPidl);
      if (result != 0 || newPidl == IntPtr.Zero)
        return null;
      return new PIDL(newPidl);
    }

    /// <summary>
    /// Concatenates one pidl to another
    /// </summary>
    /// <param name="pidl1">First pidl</param>
    /// <param name="pidl2">Second pidl</param>
    /// <returns>Concatenated PIDL</returns>
    [Description("Concatenates one pidl to another")]
    public PIDL PIDLConcat(PIDL pidl1, PIDL pidl2)
    {
      if (pidl1 == null || pidl2 == null)
        throw new ArgumentNullException();
      // The entries of pidl2 follow those of pidl1 in the combined list.
      IntPtr newPidl =  PidlHelper.CombineItemIdLists(pidl1.itemIdList, pidl2.itemIdList);
      return new PIDL(newPidl);
    }

		/// <summary>
		/// Gets a PIDL from a path
		/// </summary>
		/// <param name="path">File or folder path</param>
		/// <returns>PIDL of path</returns>
		[Description("Gets a PIDL from a path")]
    public PIDL PIDLFromPath(string path)
    {
				// The control's handle is passed as owner only when showDialogs is set, so the
				// shell can show UI while parsing; otherwise no owner window is given.
				IntPtr newPidl = PidlHelper.ParseDisplayName(folderView.showDialogs ? folderView.Handle : IntPtr.Zero, folderView.desktopFolder, path);
				if (newPidl == IntPtr.Zero)
					return null;
				return new PIDL(newPidl);
    }

    /// <summary>
    /// Compares two PIDL
    /// </summary>
    /// <param name="pidl1">First PIDL</param>
    /// <param name="pidl2">Second PIDL</param>
    /// <returns>A negative value if pidl1 is before pidl2, a positive value if pidl2 is before pidl1, else 0.</returns>
    [Description("Compares two PIDL")]
    public int PIDLCompare(PIDL pidl1, PIDL pidl2)
    {
			if (pidl1 == null || pidl2 == null)
				throw new ArgumentNullException();
			// Two desktop PIDLs compare equal without asking the shell folder.
			if (pidl1.itemIdList == IntPtr.Zero && pidl2.itemIdList == IntPtr.Zero)
				return 0;
			Int32 cmp = folderView.desktopFolder.CompareIDs(0, pidl1.itemIdList, pidl2.itemIdList);
			// The comparison result sits in the low 16 bits of the returned value; casting through
			// Int16 restores its sign, so a low word of 0xFFFF becomes -1 and 0x0001 becomes 1.
			return (int)((Int16)NativeMethods.LowWord(cmp));
    }

    /// <summary>
    /// Gets the shell icon for the item represented by the PIDL
    /// </summary>
    /// <param name="pidl">PIDL to get icon from</param>
    /// <param name="shellIconType">Size of icon desired</param>
    /// <returns>Icon of type System.Drawing.Icon</returns>
    [Description("Gets the shell icon for the item represented by the PIDL")]
    public System.Drawing.Icon GetShellIconFromPIDL(PIDL pidl, ShellIconTypes shellIconType)
    {
			if (pidl == null)
				throw new ArgumentNullException();
			IntPtr iconHandle = folderView.GetShellIconHandle(pidl.itemIdList, shellIconType);
			if (iconHandle == NativeMethods.ZeroPointer)
				return null;
			// A null handle gives a null Icon above; otherwise the returned Icon is built from the
			// handle by CloneIconFromHandle.
			return PidlHelper.CloneIconFromHandle(iconHandle);
    }

		/// <summary>
		/// Gets the shell icon for the item at a path
		/// </summary>
		/// <param name="path">Path to get system icon from</param>
		/// <param name="shellIconType">Size of icon desired</param>
		/// <returns>Icon of type System.Drawing.Icon</returns>
		[Description("Gets the shell icon for the item represented by the PIDL")]
		public System.Drawing.Icon GetShellIconFromPath(string path, ShellIconTypes shellIconType)
		{
			if (path == null)
				throw new ArgumentNullException();
			// The path is parsed into a temporary list that serves only the icon lookup.
			IntPtr newPidl = PidlHelper.ParseDisplayName(folderView.showDialogs ? folderView.Handle : IntPtr.Zero, folderView.desktopFolder, path);
			if (newPidl == IntPtr.Zero)
				return null;
			IntPtr iconHandle = folderView.GetShellIconHandle(newPidl, shellIconType);
			// The temporary list is freed as soon as the icon handle is obtained, before the Icon
			// is built.
			Marshal.FreeCoTaskMem(newPidl);
			if (iconHandle == NativeMethods.ZeroPointer)
				return null;
			return PidlHelper.CloneIconFromHandle(iconHandle);
		}

    /// <summary>
    /// Gets the shell icon for a file extension
    /// </summary>
    /// <param name="extension">File extension to get icon from. The extension string must begin with a period (.)</param>
    /// <param name="shellIconType">Size of icon desired</param>
    /// <returns>Icon of type System.Drawing.Icon</returns>
    [Description("Gets the shell icon for the item represented by the PIDL")]
    public System.Drawing.Icon GetShellIconFromExtension(string extension, ShellIconTypes shellIconType)
    {
      if (extension == null)
        throw new ArgumentNullException();
			// The index comes from the file type of the extension alone, so no file with that
			// extension has to exist.
			int iconIndex = NativeMethods.GetFileTypeIndex(extension, 0);
			IntPtr iconHandle = folderView.GetShellIconHandleByIndex(iconIndex, shellIconType);
      if (iconHandle == NativeMethods.ZeroPointer)
        return null;
      return PidlHelper.CloneIconFromHandle(iconHandle);
    }

    /// <summary>
    /// Gets the display name for the item representing the PIDL
    /// </summary>
    /// <param name="pidl">PIDL of item</param>
    /// <param name="dsf">Type of display name desired</param>
    /// <returns>Display name</returns>
    [Description("Gets the display name for the item representing the PIDL")]
    public unsafe string GetDisplayNameFromPIDL(PIDL pidl, DisplayNameFlags dsf)
    {
      if (pidl == null)
        throw new ArgumentNullException();
      // The buffer is pinned so the native helper can write the name into it; the string is read
      // back before the pin is released.
      byte[] buf = new byte[DisplayNameBufferSize];
      fixed (byte* bufPtr = buf)
      {
				PidlHelper.GetItemDisplayNameTo(pidl.itemIdList, dsf, (IntPtr)bufPtr, folderView.shellAllocator);
        return Marshal.PtrToStringAuto((IntPtr)bufPtr);
      }
    }

    /// <summary>
    /// Converts a PIDL to a string
    /// </summary>
    /// <param name="pidl">PIDL to be encoded</param>
    /// <returns>Base-64 encoded PIDL</returns>
    public String PIDLEncode(PIDL pidl)
    {
      // The result can be turned back into a PIDL with PIDLDecode.
      return PIDL.ToBase64(pidl.itemIdList);
    }

		/// <summary>
		/// Converts a base-64 PIDL to a PIDL object
		/// </summary>
		/// <param name="strPidl">Base-64 PIDL returned by the PIDLEncode method</param>
		/// <returns>Decoded PIDL</returns>
		public PIDL PIDLDecode(String strPidl)
    {
      return PIDL.FromBase64(strPidl);
    }

    /// <summary>
    /// Gets the system icon index for the icon used to display the path
    /// </summary>
    /// <param name="path">Path to get icon from</param>
    /// <returns>index of system icon</returns>
    public int GetSystemIconIndexFromPath(String path)
    {
			int iconIndex = NativeMethods.GetFileIconIndex(path, 0);
			// Like every index method here, the raw shell index is passed through the control's
			// GetSystemIconIndex before it is returned.
			return folderView.GetSystemIconIndex(iconIndex);
    }

    /// <summary>
    /// Gets the system icon index for the icon used to display the PIDL
    /// </summary>
    /// <param name="pidl">PIDL to get icon from</param>
    /// <returns>index of system icon</returns>
    public int GetSystemIconIndexFromPIDL(PIDL pidl)
    {
      if (pidl == null)
        throw new ArgumentNullException();
			int iconIndex = 0;
			// For a zero pidl, a list for folder number 0 is obtained just for the lookup and
			// freed straight after it.
			if (pidl.itemIdList == IntPtr.Zero)
			{
				IntPtr newPath = NativeMethods.ZeroPointer;
				NativeMethods.SHGetSpecialFolderLocation(NativeMethods.ZeroPointer, 0, ref newPath);
				iconIndex = NativeMethods.GetPidlIconIndex(new PIDL(newPath), 0);
				Marshal.FreeCoTaskMem(newPath);
			}
			else
				iconIndex = NativeMethods.GetPidlIconIndex(pidl, 0);
			return folderView.GetSystemIconIndex(iconIndex);
    }

    /// <summary>
    /// Gets the system icon index for the icon used to display the extension
    /// </summary>
    /// <param name="extension">File extension to get icon from. The extension string must begin with a period (.)</param>
    /// <returns>index of system icon</returns>
    public int GetSystemIconIndexFromExtension(String extension)
    {
			int iconIndex = NativeMethods.GetFileTypeIndex(extension, 0);
			return folderView.GetSystemIconIndex(iconIndex);
    }


    /// <summary>
    /// Gets the system icon index for the icon used to display standards icons
    /// </summary>
    /// <param name="icon">StandardSystemIcon Icon</param>
    /// <returns>index of system icon</returns>
    public int GetStandardSystemIconIndex(StandardSystemIcon icon)
    {
      // Each branch fills shFileInfo from SHGetFileInfo using a name read from the string table
      // plus attribute flags; only iIcon is used.
      ShFileInfo shFileInfo = new ShFileInfo();

      if (icon == StandardSystemIcon.Desktop)
      {
				NativeMethods.SHGetFileInfo(StringTable.ReadPackedString(1), FileAttributeNormal, ref shFileInfo, Marshal.SizeOf(shFileInfo), SystemIconFlags);
			}
      else if (icon == StandardSystemIcon.Application)
      {
				NativeMethods.SHGetFileInfo(StringTable.ReadPackedString(22), FileAttributeNormal, ref shFileInfo, Marshal.SizeOf(shFileInfo), SystemIconFlags);
			}
      else if (icon == StandardSystemIcon.ClosedFolder)
      {
        // Closed and open folders use the same name and directory attribute and differ only in the
        // open-icon flag.
        NativeMethods.SHGetFileInfo(StringTable.ReadPackedString(39), FileAttributeDirectory, ref shFileInfo, Marshal.SizeOf(shFileInfo), SystemIconFlags);
      }
      else if (icon == StandardSystemIcon.OpenFolder)
        NativeMethods.SHGetFileInfo(StringTable.ReadPackedString(39), FileAttributeDirectory, ref shFileInfo, Marshal.SizeOf(shFileInfo), OpenSystemIconFlags);
      else
        return -1;
      // An unknown icon value returns -1 above without any shell call.
      return folderView.GetSystemIconIndex(shFileInfo.iIcon);
    }

    /// <summary>
    /// Splits a pidl containing multiple pidl items into two pidls in parent/child relationship
    /// </summary>
    /// <param name="pidl">PIDL with one or more entries to split</param>
    /// <param name="pidl1">Ref to pidl to be assigned the parent</param>
    /// <param name="pidl2">Ref to pidl to be assigned the child</param>
    public void PIDLSplit(PIDL pidl, ref PIDL pidl1, ref PIDL pidl2)
    {
      if (pidl == null)
        throw new ArgumentNullException("pidl");
      IntPtr pParent, pChild;
      pParent = pChild = IntPtr.Zero;
      // The split result is used without checking hr.
      int hr = PidlHelper.SplitItemIdList(ref pParent, ref pChild, pidl.itemIdList, folderView.shellAllocator);
      // The child pointer is replaced by its clone before wrapping, so pidl2 holds the list
      // returned by CloneItemIdList and not the pointer returned by the split.
      pChild = PidlHelper.CloneItemIdList(pChild);
      pidl1 = new PIDL(pParent);
      pidl2 = new PIDL(pChild);
    }

    /// <summary>
    /// Gets the path of the item represented by a PIDL
    /// </summary>
    /// <param name="pidl">PIDL to get path from</param>
    [Description("Gets a PIDL from a path")]
    public unsafe string PathFromPIDL(PIDL pidl)
    {
      if (pidl == null)
        throw new ArgumentNullException("pidl");
      String path = null;
			byte[] buf = new byte[PathBufferSize];
      fixed (byte* bufPtr = buf)
      {
        // The desktop (zero) list does not go through SHGetPathFromIDList; its path is obtained
        // with the control's window handle instead.
        if (pidl.itemIdList == IntPtr.Zero)
        {
					PidlHelper.SendPidlToWindow((IntPtr)bufPtr, folderView.Handle);
          path = Marshal.PtrToStringAuto((IntPtr)bufPtr);
        }
        else
        {
					// SHGetPathFromIDList returns zero when the item has no file system path, and
					// the method then returns null.
					if (NativeMethods.SHGetPathFromIDList(pidl.itemIdList, (IntPtr)bufPtr) != 0)
            path = Marshal.PtrToStringAuto((IntPtr)bufPtr);
        }
      }
      return path;
    }

    /// <summary>
    /// Gets the path for special folders such as the Control Panel
    /// </summary>
    /// <param name="specialFolder">Folder number</param>
    /// <returns>Path of requested special folder</returns>
    [Description("Gets the path for special folders such as the Control Panel")]
    public unsafe string GetSpecialFolderPath(SpecialFolders specialFolder)
    {
      string path = null;
      IntPtr pPidl = IntPtr.Zero;
      byte[] buf = new byte[PathBufferSize];
      fixed (byte* bufPtr = buf)
      {
				// Zero means success; the list is freed only when it was obtained, and null is
				// returned when either step fails.
				if (NativeMethods.SHGetSpecialFolderLocation(folderView.Handle, (int)specialFolder, ref pPidl) == 0)
				{
					if (NativeMethods.SHGetPathFromIDList(pPidl, (IntPtr)bufPtr) != 0)
					{
						path = Marshal.PtrToStringAuto((IntPtr)bufPtr);
					}
					folderView.shellAllocator.Free(pPidl);
				}
      }
      return path;
    }

    /// <summary>
    /// Tests if a filename matches a specific wildcard string
    /// </summary>
    /// <param name="path">Path to test</param>
    /// <param name="wildCardPattern">Wild card pattern</param>
    /// <returns>True if the filename matches the wildcard string, else false</returns>
    public bool DoesFilenameMatchWildCard(string path, string wildCardPattern)
    {
			// Matching follows the shell's PathMatchSpec rules; for example "a.txt" matches
			// "*.txt".
			return NativeMethods.PathMatchSpec(path, wildCardPattern);
		}

    /// <summary>
    /// Gets drive type of a root path
    /// </summary>
    /// <param name="rootPath">Root path to test</param>
    /// <returns>DriveType</returns>
    public DriveType GetDriveType(string rootPath)
    {
			// The native result is cast directly: its values 0 to 6 line up with DriveType
			// Unknown, NoRootDirectory, Removable, Fixed, Network, CDRom and Ram.
			return (DriveType)NativeMethods.GetDriveType(rootPath);
    }

    /// <summary>
    /// Creates a Stream from a HGLOBAL pointer
    /// </summary>
    /// <param name="hGlobal">HGLOBAL pointer</param>
    /// <returns>Stream object</returns>
    public Stream GetStreamFromHGLOBAL(HandleRef hGlobal)
    {
      IntPtr pStream = IntPtr.Zero;
			// Passing true makes the stream free the memory block when it is released, so the
			// caller gives up ownership of hGlobal.
			int result = NativeMethods.CreateStreamOnHGlobal(hGlobal.Handle, true, ref pStream);
			return new ComStream2(pStream);
    }

    /// <summary>
    /// Creates a Stream from a IStorage pointer
    /// </summary>
    /// <param name="pStorage">IStorage pointer</param>
    /// <returns>Stream object</returns>
    public Stream GetStreamFromStorage(IntPtr pStorage)
    {
			// A zero-size moveable block is allocated, wrapped as lock bytes, and a new compound
			// storage is created on it to receive the given storage.
			IntPtr hGlobal = NativeMethods.GlobalAlloc(GlobalMemoryMoveable, 0);
			IntPtr pLB;
			NativeMethods.CreateILockBytesOnHGlobal(hGlobal, 0, out pLB);
			IntPtr pStrStrg;
			int result = NativeMethods.StgCreateDocfileOnILockBytes(pLB, StorageCreateFlags, 0, out pStrStrg);

			IStorageContainer storage = Marshal.GetObjectForIUnknown(pStorage) as IStorageContainer;
      IStorageContainer strStrg = Marshal.GetObjectForIUnknown(pStrStrg) as IStorageContainer;

			// The given storage's Seek is called with the new storage as its last argument, then
			// SetSize(0) is called on the new storage.
			storage.Seek(0, NativeMethods.ZeroPointer, NativeMethods.ZeroPointer, pStrStrg);
			result = strStrg.SetSize(0);

			// The block handle is fetched again from the lock bytes because a moveable block can
			// be reallocated as the storage grows.
			int result1 = NativeMethods.GetHGlobalFromILockBytes(pLB, out hGlobal);
			IntPtr pStream = IntPtr.Zero;
			// The stream takes ownership of the block; the lock bytes were created without
			// delete-on-release, so releasing them below leaves the block intact for the stream.
			result1 = NativeMethods.CreateStreamOnHGlobal(hGlobal, true, ref pStream);

			// The runtime wrappers and the raw interface references are released only after the
			// stream exists, so the caller receives just the stream.
			int result2 = Marshal.ReleaseComObject(storage);
      Marshal.ReleaseComObject(strStrg);
			int result3 = Marshal.Release(pStrStrg);
      Marshal.Release(pLB);

			return new ComStream2(pStream);
    }
  }

}
