/*
 * Reads and builds shell item ID lists (PIDLs) in unmanaged memory, then uses them to name, bind
 * and draw shell items and to gather a few system details. Each item in a list starts with a
 * ushort byte count that includes those two bytes, and a zero ushort ends the list.
 * GetItemIDCount, Size, Next, TotalSize and IsTerminator walk that layout, and the split, copy and
 * concat helpers build on them. GetDisplayNameFromPIDL chains ExtractFolder, BindToObject and
 * GetName to turn a full list into text.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using comDef = System.Runtime.InteropServices.ComTypes;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace LogicNP.FolderViewControl
{
	partial class Helper
	{
		#region pidl relative functions

		/// <summary>
		/// Counts items by hopping from each item to the next by its size field until the zero
		/// terminator; for items of 20 and 30 bytes followed by the terminator it returns 2.
		/// </summary>
		internal static int GetItemIDCount(IntPtr lpi)
		{
			if (lpi == IntPtr.Zero)
				return 0;
			int count = 0;
			while (!IsTerminator(lpi))
			{
				count++;
				lpi = Next(lpi)
;
			}
			return count;
		}

		// gets file system path of the desktop folder
		internal static void SHGetDesktopPath(IntPtr str, IntPtr hWnd)
		{
			// On success the shell allocates the desktop list, so it is freed with the COM task
			// allocator once the path is copied into str.
			IntPtr spot = IntPtr.Zero;
			if (Win32.SHGetSpecialFolderLocation(hWnd, (int)CSIDL.DESKTOP, ref spot) == 0)
			{
				Win32.SHGetPathFromIDList(spot, str);
				Marshal.FreeCoTaskMem(spot);
			}
			else
			{
				// empty string
				Win32.FillMemory(str, 2, 0);
			}
		}


		unsafe internal static bool IsTerminator(IntPtr p)
		{
			ushort val = *((ushort*)p.ToPointer());
			return val == 0;
		}

		unsafe internal static IntPtr Next(IntPtr ptr)
		{
			// Moves the pointer forward by the current item's size field, so it only works on an
			// item whose count is nonzero.
			void* newPtr = (void*)((IntPtr)ptr.ToPointer() + Size(ptr));
			return (IntPtr)newPtr;
		}

		unsafe internal static int Size(IntPtr ptr)
		{
			return *((ushort*)ptr.ToPointer());
		}

		internal static IShellFolder ExtractFolder(ref IntPtr lpi, IntPtr lpifq)
		{
			// size is summed but not used; the result depends on lpi and the bound folder only.
			int cnt, size = 0;
			cnt = GetItemIDCount(lpifq);
			if (cnt == 0)
			{
				return null;
			}
			else if (cnt == 1)
			{
				IShellFolder desktop = Win32.GetSHDesktop();
				// With one item the parent is the desktop itself, and lpi points at that same
				// item, not at a copy.
				lpi = lpifq;
				return desktop;
			}

			IShellFolder lpsf = null;
			cnt--;
			IntPtr idl = lpifq;
			// For a 3-item list this loop runs twice, leaving idl on the third item; lpi therefore
			// points inside lpifq and must not be freed separately.
			while (cnt != 0)
			{
				cnt--;
				size += Size(idl);
				idl = Next(idl);
			}

			lpi = idl;

			short sav = Marshal.ReadInt16(idl);
			// Writes a terminator over the last item's size so lpifq briefly reads as the parent's
			// list; the saved value is written back after binding, so lpifq is unchanged on
			// return.
			Marshal.WriteInt16(idl, 0);

			IShellFolder desktop2 = Win32.GetSHDesktop();

			Guid id = Win32.IID_IShellFolder;
			BindToObject(desktop2, lpifq, Win32.NULL, ref id, out lpsf);

			Marshal.WriteInt16(idl, sav);

			return lpsf;
		}

		internal static int SplitItemID(ref IntPtr lpi1, ref IntPtr lpi2, IntPtr lpifq, IMalloc lpMalloc)
		{
			int cnt, size = 0;

			cnt = GetItemIDCount(lpifq);

			// Both outputs are cleared first, so callers get null pointers for an empty list.
			lpi1 = lpi2 = Win32.NULL;
			IntPtr idl = Win32.NULL;

			if (cnt == 0)
			{
				return OLE.S_OK;
			}

			if (cnt == 1)
			{
				lpi1 = Win32.NULL;
				lpi2 = lpifq;
				return OLE.S_FALSE;
			}

			cnt--;
			idl = lpifq;
			while (cnt != 0)
			{
				cnt--;
				size += Size(idl);
				idl = Next(idl);
			}

			// lpi2 points into lpifq, while lpi1 is a new lpMalloc block holding the parent items
			// plus a two-byte terminator, e.g. items of 20 and 30 bytes give a 22-byte block.
			lpi2 = idl;
			lpi1 = lpMalloc.Alloc(size + 2);
			Win32.CopyMemory(lpi1, lpifq, size);
			Marshal.WriteInt16(Win32.AdvancePtr(lpi1, size), 0);

			return OLE.S_FALSE;
		}

		unsafe internal static IntPtr CopyITEMID(IMalloc lpMalloc, IntPtr ptr)
		{
			// Copies only the first item and adds a terminator, making a one-item list; a
			// terminator alone gives IntPtr.Zero.
			int size = Size(ptr);
			if (size == 0)
			{
				return IntPtr.Zero;
			}

			IntPtr newPtr;
			newPtr = lpMalloc.Alloc(size + 2);
			Win32.CopyMemory(newPtr, ptr, size);
			Marshal.WriteInt16(Win32.AdvancePtr(newPtr, (int)size), 0);

			return newPtr;
		}

		internal static IntPtr ConcatPidls(IntPtr ptr1, IntPtr ptr2)
		{
			IntPtr lastPtr1 = IntPtr.Zero;
			return ConcatPidls(ptr1, ptr2, ref lastPtr1);
		}

		unsafe internal static IntPtr ConcatPidls(IntPtr ptr1, IntPtr ptr2, ref IntPtr lastPtr1)
		{
			// If only ptr2 is given, lastPtr1 is the copy itself; if only ptr1 is given, lastPtr1
			// is zero.
			if (ptr1 == IntPtr.Zero && ptr2 == IntPtr.Zero)
			{
				lastPtr1 = IntPtr.Zero;
				return IntPtr.Zero;
			}

			if (ptr1 == IntPtr.Zero)
			{
				lastPtr1 = Copy(ptr2);
				return lastPtr1;
			}

			if (ptr2 == IntPtr.Zero)
			{
				lastPtr1 = IntPtr.Zero;
				return Copy(ptr1);
			}

			int size1 = TotalSize(ptr1);
			int size2 = TotalSize(ptr2);
			// Both sizes include a terminator and only one is kept: with sizes 52 and 18 it
			// allocates 68 bytes, copies 50, sets lastPtr1 at offset 50, copies 16 and writes the
			// terminator at 66.
			IntPtr res = Alloc(size1 + size2 - 2);

			IntPtr tmp = res;

			// Copy the relatively absolute PIDL in pidl1
			
			Win32.CopyMemory(tmp, ptr1, size1 - 2);
			tmp = Win32.AdvancePtr(tmp, size1 - 2);

			lastPtr1 = tmp;

			Win32.CopyMemory(tmp, ptr2, size2 - 2);
			tmp = Win32.AdvancePtr(tmp, size2 - 2);
			Marshal.WriteInt16(tmp, (short)0);

			return res;
		}

		unsafe internal static bool CompareMemory(IntPtr mem1, IntPtr mem2, int size)
		{
			byte* v1 = (byte*)mem1.ToPointer();
			byte* v2 = (byte*)mem2.ToPointer();

			// Compares from the last byte back to the first and stops at the first difference; a
			// size of zero or less returns true.
			while (size-- > 0)
			{
				if (*(v1 + size) != *(v2 + size))
				{
					return false;
				}
			}
			return true;
		}

		static internal int TotalSize(IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
			{
				return 0;
			}

			// Starts at 2 to count the terminator, so items of 20 and 30 bytes give 52; a null
			// pointer gives 0.
			int size = 2;

			IntPtr pEnd = ptr;
			while (!IsTerminator(pEnd))
			{
				size += Size(pEnd);
				pEnd = Next(pEnd);
			}
			return size;
		}

		static internal IntPtr Copy(IntPtr ptr)
		{
			int size = TotalSize(ptr);
			if (size == 0)
			{
				return IntPtr.Zero;
			}

			IntPtr newPtr = Alloc(size);

			// The copy includes the terminator and lives in COM task memory, so
			// Marshal.FreeCoTaskMem releases it.
			Win32.CopyMemory(newPtr, ptr, size);

			return newPtr;
		}

		// allocate cotask memory
		static internal IntPtr Alloc(int size)
		{
			IntPtr ptr = Marshal.AllocCoTaskMem(size);
			if (ptr == IntPtr.Zero)
			{
				throw new OutOfMemoryException();
			}
			return ptr;
		}
		#endregion
		#region IShellFolder relative function

		internal static bool GetName(IShellFolder lpsf, IntPtr lpi, DisplayNameFlags dwFlags, IntPtr lpFriendlyName, IMalloc lpMalloc)
		{
			// Picks the wide or ANSI name routine by Win32.IsUnicode, so lpFriendlyName must be
			// sized for that character width.
			if (Win32.IsUnicode)
			{
				return GetNameW(lpsf, lpi, dwFlags, lpFriendlyName, lpMalloc);
			}
			else
			{
				return GetNameA(lpsf, lpi, dwFlags, lpFriendlyName, lpMalloc);
			}
		}

		// make relative PIDL from path
		internal static IntPtr CreateFromPath(IntPtr hWnd, IShellFolder desktop, string path)
		{
			// The path is marshalled to COM task memory for the pointer overload and freed right
			// after it returns.
			IntPtr file = Marshal.StringToCoTaskMemAuto(path);
			IntPtr pidl = CreateFromPath(hWnd, desktop, file);
			Marshal.FreeCoTaskMem(file);

			return pidl;
		}

		static internal IntPtr CloneLastPart(IntPtr lpi, int cnt, IMalloc lpMalloc)
		{
			IntPtr ptr = IntPtr.Zero;

			int count = GetItemIDCount(lpi);

			if (count < cnt)
			{
				return IntPtr.Zero;
			}

			// Skips count minus cnt items, so for 4 items and cnt 1 it copies only the last item
			// and the terminator; when cnt exceeds the count it returns IntPtr.Zero.
			count -= cnt;
			ptr = lpi;
			while (count-- != 0)
			{
				ptr = Next(ptr);
			}

			int size = TotalSize(ptr);
			IntPtr lpi2;
			lpi2 = lpMalloc.Alloc(size);
			Win32.CopyMemory(lpi2, ptr, size);

			return lpi2;
		}
		#endregion



		#region some useful utility functions 

		// ShellExecute
		internal static void ShellExecute(string cmd)
		{
			ProcessStartInfo info = new ProcessStartInfo(cmd);
			info.UseShellExecute = true;
			info.Verb = "open";
			info.WindowStyle = ProcessWindowStyle.Maximized;
			// Runs the shell's open verb on cmd, so it can start documents, folders or programs.
			Process.Start(info);
		}

		// OpenURL
		internal static void OpenURL(string url)
		{
			// Starts a browser executable with the URL as its command line.
			Process.Start("iexplore.exe", url);
		}

		// fills rectangle
		internal static void FillSolidRect(IntPtr hdc, ref RECT rect, int clr)
		{
			int nBkColor = Win32.SetBkColor(hdc, clr);
			// Opaque text output with no characters fills the rectangle with the background color;
			// the device context keeps clr as its background afterwards.
			Win32.ExtTextOut(hdc, 0, 0, Win32.ETO_OPAQUE, ref rect, null, 0, Win32.NULL);
		}

		// makes Icon from handle
		internal static System.Drawing.Icon IconFromHICON(IntPtr hIcon)
		{
			// Make a clone icon and deletes the HICON
			System.Drawing.Icon iconTemp = System.Drawing.Icon.FromHandle(hIcon);
			// The clone is independent of hIcon, so the handle can be destroyed here; callers must
			// not use hIcon after this call.
			System.Drawing.Icon icon = (System.Drawing.Icon)iconTemp.Clone();
			iconTemp.Dispose();
			Win32.DestroyIcon(hIcon);
			return icon;
		}


		internal static IntPtr GetShellIconFromPIDL(IntPtr lpi, int it)
		{
			int flags = (int)(SHGFI.PIDL | SHGFI.ICON);
			// 0 picks the small icon and any other value the large one.
			if (it == 0)
				flags |= (int)SHGFI.SMALLICON;
			else
				flags |= (int)SHGFI.LARGEICON;

			if (lpi == Win32.NULL)
			{
				IntPtr spot = Win32.NULL;
				// CSIDL 0 is the desktop, so a null list gets the desktop icon through one
				// recursive call.
				Win32.SHGetSpecialFolderLocation(Win32.NULL, 0, ref spot);
				IntPtr ret = GetShellIconFromPIDL(spot, it);
				Marshal.FreeCoTaskMem(spot);
				return ret;
			}
			SHFILEINFO info = new SHFILEINFO();
			IntPtr res = Win32.SHGetFileInfo(lpi, 0, ref info,
				SHFILEINFO.Size, flags);
			// The returned HICON comes from SHGetFileInfo and belongs to the caller, who must
			// destroy it.
			return info.hIcon;
		}

		internal static void GetDesktopDisplayName(IntPtr path)
		{
			IntPtr spot = Win32.NULL;
			Win32.SHGetSpecialFolderLocation(Win32.NULL, (int)CSIDL.DESKTOP, ref spot);
			int flags = (int)(SHGFI.PIDL | SHGFI.DISPLAYNAME);
			SHFILEINFO info = new SHFILEINFO();
			Win32.SHGetFileInfo(spot, 0, ref info, SHFILEINFO.Size, flags);
			// Copies the desktop's display name into path, which must hold a full SHFILEINFO
			// display-name buffer.
			Win32.lstrcpy(path, info.szDisplayName);
			//The SHGetSpecialFolderLocation function allocates the PIDL; 
			//free it by calling IMalloc::Free.
			Marshal.FreeCoTaskMem(spot);
		}

		internal static void GetDisplayNameFromPIDL(IntPtr lpifq, DisplayNameFlags dsf, IntPtr text, IMalloc lpMalloc)
		{
			// A null list means the desktop: a parsing name yields its file system path and any
			// other flag its display name.
			if (lpifq == Win32.NULL)
			{
				if ((dsf & DisplayNameFlags.ForParsing) != 0)
				{
					// convert to path instead of display name
					SHGetDesktopPath(text, IntPtr.Zero);
				}
				else
				{
					GetDesktopDisplayName(text);
				}
			}
			else
			{
				IShellFolder lpsf1 = null;
				IntPtr lpi = Win32.NULL;
				// Splits the list into its parent folder and a pointer to its last item, then asks
				// that folder for the item's name; nothing is written if the split fails.
				lpsf1 = ExtractFolder(ref lpi, lpifq);

				if (lpsf1 != null)
				{
					GetName(lpsf1, lpi, dsf, text, lpMalloc);
					lpsf1 = null;
				}
			}
		}
		#endregion

		#region version info functions

		// gets dll version of COMCTL32.DLL
		internal static int GetComCtl32Version()
		{
			try
			{
				DLLVERSIONINFO vi = new DLLVERSIONINFO();
				vi.cbSize = Marshal.SizeOf(vi);
				if (Win32.SUCCEEDED(Win32.DllGetVersion(ref vi)))
				{
					// Packs the major version in the high word and the minor in the low word, so
					// version 6.0 becomes 0x00060000; any failure or exception gives 0.
					return Win32.MAKELONG((ushort)vi.dwMinorVersion, (ushort)vi.dwMajorVersion);
				}
			}
			catch {}
			return 0;
		}

		// gets dll version of SHELL32.DLL
		internal static int GetShell32Version()
		{
			try
			{
				DLLVERSIONINFO vi = new DLLVERSIONINFO();
				vi.cbSize = Marshal.SizeOf(vi);
				if (Win32.SUCCEEDED(Win32.DllGetVersion_Shell32(ref vi)))
				{
					return Win32.MAKELONG((ushort)vi.dwMinorVersion, (ushort)vi.dwMajorVersion);
				}
			}
			catch {}
			return 0;
		}
		#endregion

		#region Additional functions

		// FillSolidRect overload 
		internal static void FillSolidRect(IntPtr hdc, int x1, int y1, int x2, int y2, int clr)
		{
			RECT rc = new RECT(x1, y1, x2, y2);
			FillSolidRect(hdc, ref rc, clr);
		}

		internal static int AddTransparentImage(IntPtr iml)
		{
			int cx = 0, cy = 0;

			Win32.ImageList_GetIconSize(iml, ref cx, ref cy);

			// Uses the last image in the list; its icon is rebuilt from the color bitmap alone and
			// added again, and the new index is returned.
			int cnt = Win32.ImageList_GetImageCount(iml);

			IntPtr hIcon = Win32.ImageList_GetIcon(iml, cnt - 1, 0);

			ICONINFO info = new ICONINFO();

			Win32.GetIconInfo(hIcon, ref info);

			Win32.DestroyIcon(hIcon);

			IntPtr ico = IconFromBitmap(info.hbmColor);


			// Both bitmaps from GetIconInfo and both icon handles are released here, so only the
			// image list keeps the result.
			Win32.DeleteObject(info.hbmColor);

			Win32.DeleteObject(info.hbmMask);
			int index = Win32.ImageList_AddIcon(iml, ico);
			Win32.DestroyIcon(ico);
			return index;
		}

		// get install dir from current user's registry
		internal static string GetInstallDir()
		{
			string installDir = null;
			// CreateSubKey makes the key if it is missing; a missing or non-string value gives
			// null.
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\LogicNPSoftware\\FolderViewWPF2012");
			try {
				installDir = key.GetValue("InstallDir") as string;
			} catch{}
			if (key != null)
				key.Close();
			
			return installDir;
		}

		internal unsafe static int BindToObject(IShellFolder desktop, IntPtr pidl, [In] IntPtr pbc, [In] ref Guid riid, out IShellFolder lpsf)
		{
			IntPtr pSF;
			lpsf = null;

			// Binds with Win32.IID_IShellFolder and no bind context, whatever riid and pbc hold.
			int hr = desktop.BindToObject(pidl, IntPtr.Zero, ref Win32.IID_IShellFolder, &pSF);

			if (Win32.SUCCEEDED(hr))
			{
				object res = Marshal.GetObjectForIUnknown(pSF);
				// The runtime wrapper holds its own reference, so the raw pointer's reference is
				// released at once.
				Marshal.Release(pSF);
				lpsf = res as IShellFolder;
				if (lpsf == null)
				{
					// try to create debug wrapper
					lpsf = new ShellFolderImpl(res);
				}
			}
			return hr;
		}

		internal static void ReleaseComObject(object o)
		{
			try
			{
				// Types named with the Impl suffix are skipped, since they are managed wrappers
				// rather than COM objects; any exception is ignored.
				if (!o.GetType().Name.EndsWith("Impl"))
					Marshal.ReleaseComObject(o);
			}
			catch { }
		}

		#endregion
	}
}
