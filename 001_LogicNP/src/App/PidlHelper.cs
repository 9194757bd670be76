/*
 * Works with Windows shell item id lists held in unmanaged memory, where each item starts with a
 * 16-bit byte count that is also the step to the next item, and a zero count ends the list. The
 * counting, measuring, splitting, cloning and joining helpers all walk that layout.
 * BindToParentFolder builds on them to bind the folder above an item, so that TryGetDisplayName
 * and its two encoding variants can read names. Other helpers run a context-menu verb on a folder
 * item, start processes, build icons from bitmaps, read shell library versions and read one
 * per-user registry value. Memory comes from CoTaskMem, a caller-supplied IAllocator or the shell,
 * and each result must be freed through the source that produced it.
 */
namespace App
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Timers;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Media;
    using Microsoft.Win32;
    using Microsoft.Win32.SafeHandles;
    using LogicNP.FolderViewControl;

    internal class PidlHelper
	{
		/// <summary>
		/// Values of the code field that folder name calls write into a NativeBuffer; they select a
		/// string freed through the allocator, one at an offset inside the item, or one stored
		/// inline in the buffer.
		/// </summary>
		private const int StrRetWideString = 0;
		private const int StrRetOffset = 1;
		private const int StrRetAnsiString = 2;
		/// <summary>
		/// Menu-fill flags passed to contextMenu.Draw; DefaultOnly is added only for verb index 11.
		/// </summary>
		private const uint ContextMenuDefaultOnly = 1;
		private const uint ContextMenuExplore = 4;
		/// <summary>
		/// Selectors for contextMenu.Copy; the Unicode form is tried first and the ANSI form is the
		/// fallback.
		/// </summary>
		private const int CommandStringVerbAnsi = 0;
		private const int CommandStringVerbUnicode = 4;
		private const int InvokeFlagNoUi = 0x400;
		/// <summary>
		/// SHGetFileInfo flags: always ask for an icon and treat the path argument as an item id
		/// list, optionally the small icon.
		/// </summary>
		private const int FileInfoIcon = 0x100;
		private const int FileInfoPidl = 0x8;
		private const int FileInfoSmallIcon = 0x1;
		/// <summary>
		/// Raster operations used by CreateIconBitmap to copy the colour copy into the mask, then
		/// XOR the mask back into the colour copy.
		/// </summary>
		private const int RopSourceCopy = 0xCC0020;
		private const int RopSourceInvert = 0x660046;

		/// <summary>
		/// Counts items by stepping from size to size until the two-byte zero; a null pointer or a
		/// bare terminator gives 0, and items of 20 and 14 bytes give 2.
		/// </summary>
		internal static Int32 GetItemCount(IntPtr itemIdList)
		{
		if (itemIdList == IntPtr.Zero) return 0;
		Int32 count = 0;
		for (IntPtr next; !IsTerminator(itemIdList); itemIdList = next)
			{
			count++;
			next = GetNextItem(itemIdList);
			}
		return count;
		}
		
		/// <summary>
		/// Writes the desktop's file-system path into pathBuffer, or two zero bytes when the
		/// location lookup fails, so the buffer always holds a terminated string (empty on failure)
		/// in either character width. The desktop list is freed here because it is used only for
		/// the path lookup.
		/// </summary>
		internal static void SendPidlToWindow(IntPtr pathBuffer, IntPtr ownerWindow)
		{
		IntPtr desktopIdList = IntPtr.Zero;
		if (NativeMethods.SHGetSpecialFolderLocation(ownerWindow, 0, ref desktopIdList) == 0)
			{
			NativeMethods.SHGetPathFromIDList(desktopIdList, pathBuffer);
			Marshal.FreeCoTaskMem(desktopIdList);
			}
		else
			{
			NativeMethods.FillMemory(pathBuffer, 2, 0);
			}
		}
		
		/// <summary>
		/// The list ends where the 16-bit size field reads zero.
		/// </summary>
		internal static unsafe bool IsTerminator(IntPtr item) => *(UInt16*) item == 0;
		
		/// <summary>
		/// The stored size covers the whole item, including its own two-byte field, so adding it
		/// lands on the next item.
		/// </summary>
		internal static unsafe IntPtr GetNextItem(IntPtr item) => (IntPtr) ((Byte*) item + GetItemSize(item));
		
		internal static unsafe Int32 GetItemSize(IntPtr item) => *(UInt16*) item;
		
		/// <summary>
		/// Returns the folder that holds the final item and sets lastItem to point at that item
		/// inside itemIdList, not to a copy, so itemIdList must outlive any use of lastItem. An
		/// empty list returns null; a one-item list returns the desktop folder.
		/// </summary>
		internal static IFolderCore BindToParentFolder(ref IntPtr lastItem, IntPtr itemIdList)
		{
		Int32 count = GetItemCount(itemIdList);
		Int32 size = 0;
		if (count == 0) return null;
		if (count == 1)
			{
			IFolderCore desktop = NativeMethods.GetDesktopFolderShell();
			lastItem = itemIdList;
			return desktop;
			}

		// Stop one item short so current ends on the final item.
		count--;

		IntPtr current = itemIdList;
		for (; count != 0; count--)
			{
			size += GetItemSize(current);
			current = GetNextItem(current);
			}

		lastItem = current;

		// The list is cut in place by zeroing the final item's size, bound as the parent path,
		// then restored. itemIdList must be writable and not read elsewhere meanwhile.
		Int16 savedSize = Marshal.ReadInt16(current);
		Marshal.WriteInt16(current, 0);

		IFolderCore desktopFolder = NativeMethods.GetDesktopFolderShell();
		IFolderCore parentFolder = null;
		Guid interfaceId = NativeMethods.GuidIShellView;
		// Its result is not checked; BindToFolder leaves parentFolder null when binding fails, and
		// that null is returned.
		BindToFolder(desktopFolder, itemIdList, NativeMethods.ZeroPointer, ref interfaceId, out parentFolder);
		Marshal.WriteInt16(current, savedSize);
		return parentFolder;
		}
		
		/// <summary>
		/// Splits a list into a freshly allocated parent list and a pointer to its final item
		/// within the original. For items of 20, 14 and 10 bytes, size becomes 34, 36 bytes are
		/// allocated, 34 are copied and the terminator goes at offset 34. parentIdList belongs to
		/// the caller and must be freed through allocator. It returns 0 only for an empty list; a
		/// single item leaves parentIdList zero.
		/// </summary>
		internal static Int32 SplitItemIdList(ref IntPtr parentIdList, ref IntPtr lastItem, IntPtr itemIdList, IAllocator allocator)
		{
		Int32 count = GetItemCount(itemIdList);
		parentIdList = lastItem = NativeMethods.ZeroPointer;
		IntPtr current = NativeMethods.ZeroPointer;
		Int32 size = 0;
		if (count == 0) return 0;
		if (count == 1)
			{
			parentIdList = NativeMethods.ZeroPointer;
			lastItem = itemIdList;
			return 1;
			}

		count--;

		current = itemIdList;
		for (; count != 0; count--)
			{
			size += GetItemSize(current);
			current = GetNextItem(current);
			}

		lastItem = current;
		parentIdList = allocator.Alloc(size + 2);
		NativeMethods.CopyMemory(parentIdList, itemIdList, size);
		IntPtr terminator = NativeMethods.OffsetPointer(parentIdList, size);
		Marshal.WriteInt16(terminator, 0);
		return 1;
		}
		
		/// <summary>
		/// Copies just the one item that starts at item, plus a terminator, into allocator memory;
		/// a terminator input returns zero without allocating.
		/// </summary>
		internal static IntPtr CloneLastItem(IAllocator allocator, IntPtr item)
		{
		Int32 size = GetItemSize(item);
		if (size == 0) return IntPtr.Zero;
		IntPtr copy = allocator.Alloc(size + 2);
		NativeMethods.CopyMemory(copy, item, size);
		IntPtr terminator = NativeMethods.OffsetPointer(copy, size);
		Marshal.WriteInt16(terminator, 0);
		return copy;
		}
		
		/// <summary>
		/// Same as the three-argument form when the caller does not need to know where the second
		/// list begins.
		/// </summary>
		internal static IntPtr CombineItemIdLists(IntPtr first, IntPtr second)
		{
		IntPtr secondStart = IntPtr.Zero;
		return CombineItemIdLists(first, second, ref secondStart);
		}
		
		/// <summary>
		/// Joins two lists into new CoTaskMem memory and reports through secondStart where the
		/// second list begins inside the result. When first is null, the result is a clone of
		/// second and secondStart equals it; when second is null, secondStart is zero.
		/// </summary>
		internal static IntPtr CombineItemIdLists(IntPtr first, IntPtr second, ref IntPtr secondStart)
		{
		if (first == IntPtr.Zero)
			{
			if (second == IntPtr.Zero)
				{
				secondStart = IntPtr.Zero;
				return IntPtr.Zero;
				}

			secondStart = CloneItemIdList(second);
			return secondStart;
			}

		if (second == IntPtr.Zero)
			{
			secondStart = IntPtr.Zero;
			return CloneItemIdList(first);
			}

		// Both lengths include a two-byte terminator, so one is dropped. For lengths 36 and 12, 46
		// bytes are allocated, 34 and 10 bytes are copied, and the terminator is written at offset
		// 44.
		Int32 firstLength = GetItemIdListLength(first);
		Int32 secondLength = GetItemIdListLength(second);
		IntPtr combined = AllocateItemId(firstLength + secondLength - 2);
		IntPtr current = combined;
		NativeMethods.CopyMemory(current, first, firstLength - 2);
		current = NativeMethods.OffsetPointer(current, firstLength - 2);
		secondStart = current;
		NativeMethods.CopyMemory(current, second, secondLength - 2);
		current = NativeMethods.OffsetPointer(current, secondLength - 2);
		Marshal.WriteInt16(current, 0);
		return combined;
		}
		
		/// <summary>
		/// Compares from the last byte backwards; a length of zero or less returns true without
		/// reading memory.
		/// </summary>
		internal static unsafe bool BytesEqual(IntPtr first, IntPtr second, Int32 length)
		{
		Byte* left = (Byte*) first, right = (Byte*) second;
		while (length-- > 0) if (left[length] != right[length]) return false;
		return true;
		}
		
		/// <summary>
		/// Total byte length including the terminator: a null pointer gives 0, an empty list gives
		/// 2, and items of 20 and 14 bytes give 36.
		/// </summary>
		internal static Int32 GetItemIdListLength(IntPtr item)
		{
		if (item == IntPtr.Zero) return 0;
		Int32 length = 2;
		for (IntPtr current = item; !IsTerminator(current); current = GetNextItem(current))
			length += GetItemSize(current);
		return length;
		}
		
		/// <summary>
		/// Copies the whole list, terminator included, into CoTaskMem memory that the caller frees
		/// with Marshal.FreeCoTaskMem; a null input returns zero.
		/// </summary>
		internal static IntPtr CloneItemIdList(IntPtr item)
		{
		Int32 length = GetItemIdListLength(item);
		if (length == 0) return IntPtr.Zero;
		IntPtr copy = AllocateItemId(length);
		NativeMethods.CopyMemory(copy, item, length);
		return copy;
		}
		
		/// <summary>
		/// Turns an allocation failure into an OutOfMemoryException, so callers never receive a
		/// zero pointer from here.
		/// </summary>
		internal static IntPtr AllocateItemId(Int32 size)
		{
		IntPtr memory = Marshal.AllocCoTaskMem(size);
		if (memory == IntPtr.Zero) throw new OutOfMemoryException();
		return memory;
		}
		
		/// <summary>
		/// Fills buffer with the item's name from folder and returns false when the call fails or
		/// returns an unknown form. With IsNotAnsiCharSize set, the text is written as wide
		/// characters; otherwise it is written as ANSI bytes. Either way buffer must hold 260
		/// characters of that width.
		/// </summary>
		internal static Boolean TryGetDisplayName(IFolderCore folder, IntPtr item, LogicNP.FolderViewControl.DisplayNameFlags flags, IntPtr buffer, IAllocator allocator)
		{
		if (NativeMethods.IsNotAnsiCharSize) return TryGetDisplayNameA(folder, item, flags, buffer, allocator);

		return TryGetDisplayNameW(folder, item, flags, buffer, allocator);
		}
		
		internal static unsafe Boolean TryGetDisplayNameA(IFolderCore folder, IntPtr item, LogicNP.FolderViewControl.DisplayNameFlags flags, IntPtr buffer, IAllocator allocator)
		{
		Boolean success = true;
		NativeBuffer strRet = default(NativeBuffer);
		if (folder.SetDisplayNameFlags(item, (Int32) flags, (IntPtr) (&strRet)) == 0)
			switch (strRet.Code)
			{
			case StrRetWideString:
				// The returned wide string belongs to the caller, so it is freed after copying;
				// allocator must be the one that made it.
				IntPtr copied = NativeMethods.LstrcpynW(buffer, strRet.Data, 260);
				allocator.Free(strRet.Data);
				break;
			case StrRetOffset:
				// For the offset form, the first four bytes of Data hold a byte offset into item
				// where an ANSI string starts.
				Int32 offset = *(Int32*) &strRet.Data;
				Int32 offsetChars = NativeMethods.MultiByteToWideChar(0, 1, NativeMethods.OffsetPointer(item, offset), -1, buffer, 260);
				break;
			case StrRetAnsiString:
				// In the inline form the ANSI text sits in the NativeBuffer itself, starting at
				// Data.
				Int32 inlineChars = NativeMethods.MultiByteToWideChar(0, 1, (IntPtr) (&strRet.Data), -1, buffer, 260);
				break;
			default:
				success = false;
				break;
			}
		else success = false;
		return success;
		}
		
		internal static unsafe Boolean TryGetDisplayNameW(IFolderCore folder, IntPtr item, LogicNP.FolderViewControl.DisplayNameFlags flags, IntPtr buffer, IAllocator allocator)
		{
		Boolean success = true;
		NativeBuffer strRet = default(NativeBuffer);
		if (folder.SetDisplayNameFlags(item, (Int32) flags, (IntPtr) (&strRet)) == 0)
			switch (strRet.Code)
			{
			case StrRetWideString:
				// Same three forms as the wide-output variant, but each is turned into ANSI bytes;
				// a failed conversion or truncation still leaves success true.
				Int32 convertedBytes = NativeMethods.WideCharToMultiByte(0, 0, strRet.Data, -1, buffer, 260, IntPtr.Zero, IntPtr.Zero);
				allocator.Free(strRet.Data);
				break;
			case StrRetOffset:
				Int32 offset = *(Int32*) &strRet.Data;
				IntPtr offsetCopy = NativeMethods.LstrcpynA(buffer, NativeMethods.OffsetPointer(item, offset), 260);
				break;
			case StrRetAnsiString:
				IntPtr inlineCopy = NativeMethods.LstrcpynA(buffer, (IntPtr) (&strRet.Data), 260);
				break;
			default:
				success = false;
				break;
			}
		else success = false;
		return success;
		}
		
		/// <summary>
		/// Marshals the string into CoTaskMem for the pointer overload and frees that copy once
		/// parsing finishes.
		/// </summary>
		internal static IntPtr ParseDisplayName(IntPtr ownerWindow, IFolderCore desktopFolder, String displayName)
		{
		IntPtr nameBuffer = Marshal.StringToCoTaskMemAuto(displayName);
		IntPtr itemIdList = ParseDisplayName(ownerWindow, desktopFolder, nameBuffer);
		Marshal.FreeCoTaskMem(nameBuffer);
		return itemIdList;
		}
		
		/// <summary>
		/// Returns the list that desktopFolder.CompareItems writes for displayName, or zero when
		/// that call returns a negative code.
		/// </summary>
		internal static unsafe IntPtr ParseDisplayName(IntPtr ownerWindow, IFolderCore desktopFolder, IntPtr displayName)
		{
		Int32 result;
		IntPtr itemIdList = IntPtr.Zero;
		IntPtr wideName;
		// When IsNotAnsiCharSize is false, the input is treated as ANSI and widened into a
		// 1000-byte stack buffer, which holds at most 500 characters.
		if (! NativeMethods.IsNotAnsiCharSize)
			{
			Byte* wideBuffer = stackalloc Byte[1000];
			NativeMethods.MultiByteToWideChar(0, 1, displayName, -1, (IntPtr) (wideBuffer), 500);
			wideName = (IntPtr) (wideBuffer);
			}
		else wideName = displayName;

		result = desktopFolder.CompareItems(ownerWindow, IntPtr.Zero, wideName, IntPtr.Zero, (IntPtr) (&itemIdList), IntPtr.Zero);
		if (result < 0) return IntPtr.Zero; else return itemIdList;
		}
		
		/// <summary>
		/// Copies the last trailingCount items into allocator memory. With three items and a
		/// trailingCount of 1, two items are skipped and the final item plus its terminator is
		/// copied. A count larger than the list returns zero, and a count of 0 copies only the
		/// two-byte terminator.
		/// </summary>
		internal static IntPtr GetTrailingItemId(IntPtr itemIdList, Int32 trailingCount, IAllocator allocator)
		{
		IntPtr copy = IntPtr.Zero, current = IntPtr.Zero;
		Int32 skip = GetItemCount(itemIdList);
		if (skip < trailingCount) return IntPtr.Zero;
		skip -= trailingCount;

		current = itemIdList;
		while (skip-- != 0) current = GetNextItem(current);

		Int32 length = GetItemIdListLength(current);
		copy = allocator.Alloc(length);
		NativeMethods.CopyMemory(copy, current, length);
		return copy;
		}

		/// <summary>
		/// Runs one of twelve packed verbs on item through folder's menu object and returns true
		/// only when the command is invoked without a failure code. Index 11 runs the menu's
		/// default command and lets control cancel it first. Other indexes search the menu for an
		/// item whose verb matches case-insensitively. The finally block releases the menu object
		/// and destroys the popup menu on every exit.
		/// </summary>
		internal static unsafe Boolean TryResolveFolderItem(IntPtr windowHandle, IFolderCore folder, IntPtr item, IntPtr itemIdList, Int32 verbIndex, Boolean reserved, Boolean showUi, FolderBrowserControl control, IntPtr commandContext)
		{
		if (verbIndex < 0 || verbIndex >= 12) return false;
		INativeSurface contextMenu = null;
		IntPtr unknown = IntPtr.Zero;
		Int32 result;
		ItemInfo info = new ItemInfo();
		UInt32 flags = 0;
		IntPtr menu = IntPtr.Zero;
		String[] verbs ={StringTable.ReadPackedString(5188), StringTable.ReadPackedString(5197), StringTable.ReadPackedString(5212), StringTable.ReadPackedString(5233), StringTable.ReadPackedString(5240), StringTable.ReadPackedString(5249), StringTable.ReadPackedString(5260), StringTable.ReadPackedString(5273), StringTable.ReadPackedString(5282), StringTable.ReadPackedString(5291), StringTable.ReadPackedString(5302), StringTable.ReadPackedString(5315)};
		try
			{
			String verb = verbs[verbIndex];

			result = folder.GetDisplayName(windowHandle, 1, &item, ref NativeMethods.GuidIPersist, IntPtr.Zero, &unknown);
			if (! NativeMethods.IsNonNegative(result)) return false;
			if (unknown == IntPtr.Zero) return false;			
			// The runtime wrapper keeps its own reference, so the raw pointer is released right
			// after wrapping. Objects that do not implement INativeSurface are wrapped in
			// MediaSessionProxy.
			Object menuObject = Marshal.GetObjectForIUnknown(unknown);
			contextMenu = menuObject as INativeSurface;
			if (contextMenu == null) contextMenu = new MediaSessionProxy(menuObject);
			Int32 refCount = Marshal.Release(unknown);

			menu = NativeMethods.CreatePopupMenu();
			if (menu == IntPtr.Zero) return false;
			
			flags = ContextMenuExplore;
			if (verbIndex == 11) flags |= ContextMenuDefaultOnly;

			// Command ids start at 1, so each id minus 1 is the offset used when asking for verbs
			// and invoking commands.
			result = contextMenu.Draw(menu, 0, 1, 32767, flags);
			if (! NativeMethods.IsNonNegative(result)) return false;

			if (verbIndex == 11)
				{
				Int32 defaultId = NativeMethods.GetMenuDefaultItem(menu, 0, 1);
				if (defaultId == -1) return false;

				Byte* verbBuffer = stackalloc Byte[1000];
				String defaultVerb = null;

				if (contextMenu.Copy((IntPtr) (defaultId - 1), CommandStringVerbUnicode, IntPtr.Zero, (IntPtr) (verbBuffer), 300) == 0)
					defaultVerb = Marshal.PtrToStringUni((IntPtr) (verbBuffer));
				else if (contextMenu.Copy((IntPtr) (defaultId - 1), CommandStringVerbAnsi, IntPtr.Zero, (IntPtr) (verbBuffer), 300) == 0)
					defaultVerb = Marshal.PtrToStringAnsi((IntPtr) (verbBuffer));

				// A false result from the before-execute event cancels the command; defaultVerb
				// may still be null if neither Copy call succeeded.
				if (control != null)
					if (! control.RaiseBeforeShellCommandExecute(defaultVerb, commandContext))
						return false;

				info.Index = sizeof (ItemInfo);
				info.Descriptor = AccessFlags.None;
				info.Handle = windowHandle;
				info.ParentHandle = NativeMethods.IntPtrFromShort(defaultId - 1);
				info.ContextHandle = NativeMethods.ZeroPointer;
				info.ResultHandle = NativeMethods.ZeroPointer;
				info.Width = 1;
				info.Height = 0;
				info.UserData = NativeMethods.ZeroPointer;
				result = contextMenu.Present((IntPtr) (&info));
				if (! NativeMethods.IsNonNegative(result))
					return false;
				return true;
				}
			else
				{
				Int32 commandId = 0;
				Int32 itemCount = NativeMethods.GetMenuItemCount(menu);
				Byte* verbBuffer = stackalloc Byte[1000];
				// Positions that fail the state test or have no id are skipped. A command id of 0
				// afterwards means no verb matched.
				for (Int32 position = 0; position < itemCount; position++)
					{
					if ((NativeMethods.GetMenuState(menu, position, 1024) & 2048) != 0) continue;
					Int32 itemId = NativeMethods.GetMenuItemID(menu, position);
					if (itemId == -1) continue;

					String itemVerb = null;

					if (contextMenu.Copy((IntPtr) (itemId - 1), CommandStringVerbUnicode, IntPtr.Zero, (IntPtr) (verbBuffer), 300) == 0)
						itemVerb = Marshal.PtrToStringUni((IntPtr) (verbBuffer));
					else if (contextMenu.Copy((IntPtr) (itemId - 1), CommandStringVerbAnsi, IntPtr.Zero, (IntPtr) (verbBuffer), 300) == 0)
						itemVerb = Marshal.PtrToStringAnsi((IntPtr) (verbBuffer));
					
					if (String.Compare(itemVerb, verb, true) == 0)
						{
						commandId = itemId;
						break;
						}
					}
				if (commandId == 0) return false;

				info.Index = Marshal.SizeOf (info);
				// Verb indexes 0 and 1 always run without UI; later indexes show UI only when
				// showUi is true.
				info.Descriptor = (AccessFlags) (verbIndex >= 2 && showUi ? 0 : InvokeFlagNoUi);
				info.Handle = windowHandle;
				info.ParentHandle = NativeMethods.IntPtrFromShort(commandId - 1);
				info.ContextHandle = NativeMethods.ZeroPointer;
				info.ResultHandle = NativeMethods.ZeroPointer;
				info.Width = 1;
				info.Height = 0;
				info.UserData = NativeMethods.ZeroPointer;

				result = contextMenu.Present((IntPtr) (&info));
				if (NativeMethods.IsNonNegative(result)) return true;
				}
			}
		finally
			{
			if (contextMenu != null)
				{
				ReleaseComObjectSafely(contextMenu);
				contextMenu = null;
				}
			if (menu != IntPtr.Zero)
				{
				Int32 destroyed = NativeMethods.DestroyMenu(menu);
				menu = IntPtr.Zero;
				}
			}
		return false;
		}
		
		/// <summary>
		/// Starts path through the shell in a maximized window, using the same packed verb as the
		/// first entry of the verb table.
		/// </summary>
		internal static void OpenWithShell(String path)
		{
		ProcessStartInfo startInfo = new ProcessStartInfo (path);
		startInfo.UseShellExecute = true;
		startInfo.Verb = StringTable.ReadPackedString(5188);
		startInfo.WindowStyle = ProcessWindowStyle.Maximized;
		System.Diagnostics.Process p = Process.Start (startInfo);
		}
		
		/// <summary>
		/// Starts the program named by a packed string with path as its argument.
		/// </summary>
		internal static void OpenInExplorer(String path)
		{
		Process process = System.Diagnostics.Process.Start (StringTable.ReadPackedString(5330), path);
		}
		
		/// <summary>
		/// ExtTextOut is called with no text, so it only paints bounds in the new background
		/// colour. That colour stays selected in deviceContext afterwards.
		/// </summary>
		internal static void SetItemData(IntPtr deviceContext, ref ItemBounds bounds, Int32 color)
		{
		Int32 previousColor = NativeMethods.SetBkColor(deviceContext, color);
		NativeMethods.ExtTextOut(deviceContext, 0, 0, 2, ref bounds, null, 0, NativeMethods.ZeroPointer);
		}
		
		/// <summary>
		/// Icon.FromHandle does not own the handle, so the clone becomes an independent icon and
		/// the original handle is destroyed. Callers must not use iconHandle after this call.
		/// </summary>
		internal static System.Drawing.Icon CloneIconFromHandle(IntPtr iconHandle)
		{
		System.Drawing.Icon ico1 = System.Drawing.Icon.FromHandle (iconHandle);
		System.Drawing.Icon ico2 = (System.Drawing.Icon) ico1.Clone();
		ico1.Dispose();
		NativeMethods.DestroyIcon(iconHandle);
		return ico2;
		}
		
		/// <summary>
		/// Returns the shell icon handle for itemIdList, small when iconSize is 0 and otherwise the
		/// default size. The caller owns the handle and must destroy it.
		/// </summary>
		internal static IntPtr GetFolderLocation(System.IntPtr itemIdList, Int32 iconSize)
		{
		Int32 flags = FileInfoIcon | FileInfoPidl;
		if (iconSize == 0) flags |= FileInfoSmallIcon;
		
		// A null item id list stands for the desktop.
		if (itemIdList == NativeMethods.ZeroPointer)
			{
			IntPtr desktopIdList = NativeMethods.ZeroPointer;
			Int32 result = NativeMethods.SHGetSpecialFolderLocation(NativeMethods.ZeroPointer, 0, ref desktopIdList);
			IntPtr icon = GetFolderLocation(desktopIdList, iconSize);
			Marshal.FreeCoTaskMem(desktopIdList);
			return icon;
			}

		ShFileInfo info = new ShFileInfo();
		IntPtr fileInfoResult = NativeMethods.SHGetFileInfo(itemIdList, 0, ref info, ShFileInfo.Size, flags);
		return info.IconHandle;
		}
		
		/// <summary>
		/// Copies the desktop's display name into buffer with no length limit, so buffer must be
		/// large enough for it.
		/// </summary>
		internal static void ResolveItemPath(IntPtr buffer)
		{
		// Get Desktop PIDL.
		IntPtr desktopIdList = NativeMethods.ZeroPointer;
		NativeMethods.SHGetSpecialFolderLocation(NativeMethods.ZeroPointer, 0, ref desktopIdList);

		// Get display name of desktop.
		Int32 flags = 520;
		ShFileInfo info = new ShFileInfo();
		IntPtr fileInfoResult = NativeMethods.SHGetFileInfo(desktopIdList, 0, ref info, ShFileInfo.Size, flags);
		IntPtr copied = NativeMethods.Lstrcpy(buffer, info.DisplayName);
		Marshal.FreeCoTaskMem(desktopIdList);
		}
		
		/// <summary>
		/// Returns the parsing name of item, or null when folder yields no object implementing
		/// IFolderViewOps. The object's list is detached, its parent is bound, and the last item is
		/// named into a 1000-byte stack buffer.
		/// </summary>
		internal static unsafe String GetParsingPath(IFolderCore folder, IntPtr item)
		{
		String path = null;
		IntPtr unknown = IntPtr.Zero;
		Int32 result = folder.GetDisplayName(IntPtr.Zero, 1, &item, ref NativeMethods.GuidIContextMenu3, IntPtr.Zero, &unknown);
		if (unknown != IntPtr.Zero)
			{
			IFolderViewOps folderOps = Marshal.GetObjectForIUnknown(unknown) as IFolderViewOps;
			if (folderOps != null)
				{
				Byte* buffer = stackalloc Byte[1000];
				IntPtr folderIdList = IntPtr.Zero;
				Int32 detachResult = folderOps.Detach((IntPtr) (&folderIdList));
				// Item is redirected to the final entry inside folderIdList, which is why
				// folderIdList is freed only after the name is read.
				IFolderCore parentFolder = BindToParentFolder(ref item, folderIdList);
				IAllocator allocator = NativeMethods.GetDesktopMalloc();

				Boolean found = parentFolder != null && TryGetDisplayName(parentFolder, item, LogicNP.FolderViewControl.DisplayNameFlags.ForParsing, (IntPtr) (buffer), allocator);		
				allocator.Free(folderIdList);
				ReleaseComObjectSafely(allocator);
				allocator = null;
				ReleaseComObjectSafely(parentFolder);
				parentFolder = null;
				ReleaseComObjectSafely(folderOps);
				folderOps = null;
				path = Marshal.PtrToStringAuto((IntPtr) (buffer));
				}
			Int32 refCount = Marshal.Release(unknown);
			}
		return path;
		}
		
		/// <summary>
		/// A null list stands for the desktop, so its path or display name is written directly.
		/// Otherwise the parent is bound and the last item is named. If binding or naming fails,
		/// buffer is left untouched and no error is reported.
		/// </summary>
		internal static void GetItemDisplayNameTo(System.IntPtr itemIdList, LogicNP.FolderViewControl.DisplayNameFlags flags, IntPtr buffer, IAllocator allocator)
		{
		if (itemIdList == NativeMethods.ZeroPointer)
			{
			if ((flags & LogicNP.FolderViewControl.DisplayNameFlags.ForParsing) != 0)				
				SendPidlToWindow(buffer, IntPtr.Zero);
			else				
				ResolveItemPath(buffer);
			return;
			}

		IFolderCore parentFolder = null;
		IntPtr lastItem = NativeMethods.ZeroPointer;
		parentFolder = BindToParentFolder(ref lastItem, itemIdList);
		
		if (parentFolder != null)
			{
			TryGetDisplayName(parentFolder, lastItem, flags, buffer, allocator);
			ReleaseComObjectSafely(parentFolder);
			parentFolder = null;
			}		
		}
		
		/// <summary>
		/// Fills in the size field first, as the version call requires. It packs two returned
		/// fields with MakeLong and returns 0 when the call fails or throws.
		/// </summary>
		internal static Int32 GetShellVersion()
		{
		try
			{
			ItemMetrics versionInfo = new ItemMetrics();
			versionInfo.Left = Marshal.SizeOf (versionInfo);
			Int32 result = NativeMethods.CommCtlDllGetVersion(ref versionInfo);
			if (NativeMethods.IsNonNegative(result)) return NativeMethods.MakeLong((UInt16) versionInfo.Width, (UInt16) versionInfo.Top);
			} catch {}
		return 0;
		}
		
		internal static Int32 GetShellDllVersion()
		{
		try
			{
			ItemMetrics versionInfo = new ItemMetrics();
			versionInfo.Left = Marshal.SizeOf (versionInfo);
			Int32 result = NativeMethods.ShellDllGetVersion(ref versionInfo);
			if (NativeMethods.IsNonNegative(result)) return NativeMethods.MakeLong((UInt16) versionInfo.Width, (UInt16) versionInfo.Top);
			} catch {}
		return 0;
		}
		
		/// <summary>
		/// Builds the rectangle for the by-reference overload.
		/// </summary>
		internal static void SetItemData(IntPtr deviceContext, Int32 left, Int32 top, Int32 right, Int32 bottom, Int32 color)
		{
		ItemBounds bounds = new ItemBounds(left, top, right, bottom);
		SetItemData(deviceContext, ref bounds, color);
		}
		
		/// <summary>
		/// Builds a new icon from a copy of bitmap. Pixels matching the key colour made from 255,
		/// 0, 0 are marked in a monochrome mask, and the mask is then XORed into the colour copy.
		/// Both device contexts have their earlier objects restored before the bitmaps are used.
		/// </summary>
		internal static IntPtr CreateIconBitmap(IntPtr bitmap)
		{
		Int32 maskColor = NativeMethods.PackRgb(255, 0, 0);
		NativeSize size = new NativeSize();
		BitmapInfo bitmapInfo = new BitmapInfo();
		Int32 objectResult = NativeMethods.GetObject(bitmap, bitmapInfo.Size, ref bitmapInfo);
		size.Width = bitmapInfo.Width;
		size.Height = bitmapInfo.Height;
		IntPtr colorBitmap = NativeMethods.ZeroPointer;
		colorBitmap = NativeMethods.CopyImage(bitmap, 0, 0, 0, 0);
		IntPtr maskBitmap = NativeMethods.CreateBitmap(size.Width, size.Height, 1, 1, NativeMethods.ZeroPointer);
		IntPtr maskDc = NativeMethods.CreateCompatibleDC(NativeMethods.ZeroPointer);
		IntPtr previousMask = NativeMethods.SelectObject(maskDc, maskBitmap);
		IntPtr colorDc = NativeMethods.CreateCompatibleDC(NativeMethods.ZeroPointer);
		IntPtr previousColor = NativeMethods.SelectObject(colorDc, colorBitmap);
		// Fills the mask bitmap's whole area before the mask is built from the copied bitmap.
		SetItemData(maskDc, 0, 0, size.Width, size.Height, maskColor);
		Int32 previousBackColor = NativeMethods.SetBkColor(colorDc, maskColor);
		// Blitting colour onto monochrome sets mask pixels where the source equals colorDc's
		// background colour, which is the key colour set just above.
		NativeMethods.BitBlt(maskDc, 0, 0, size.Width, size.Height, colorDc, 0, 0, RopSourceCopy);
		Int32 blitResult = NativeMethods.BitBlt(colorDc, 0, 0, size.Width, size.Height, maskDc, 0, 0, RopSourceInvert);
		if (previousMask != IntPtr.Zero)
			{
			IntPtr restored = NativeMethods.SelectObject(maskDc, previousMask);
			}
		if (previousColor != IntPtr.Zero) NativeMethods.SelectObject(colorDc, previousColor);
		ViewState iconInfo = new ViewState();
		iconInfo.Index = 1;
		iconInfo.Cookie = colorBitmap;
		iconInfo.Handle = maskBitmap;
		IntPtr icon = NativeMethods.CreateIconIndirect(ref iconInfo);
		// The icon keeps its own copies of the bitmaps, so both are deleted, along with the device
		// contexts.
		Int32 colorDeleted = NativeMethods.DeleteObject(colorBitmap);
		Int32 maskDeleted = NativeMethods.DeleteObject(maskBitmap);
		NativeMethods.DeleteDC(maskDc);
		NativeMethods.DeleteDC(colorDc);
		return icon;
		}
		
		/// <summary>
		/// Rebuilds the last image of imageList through CreateIconBitmap and appends it, returning
		/// the index given by the add call. With five images, image 4 is the source.
		/// </summary>
		internal static Int32 GetItemIconIndex(IntPtr imageList)
		{
		Int32 width = 0, height = 0;
		Int32 sizeResult = NativeMethods.ImageListGetIconSize(imageList, ref width, ref height);
		Int32 count = NativeMethods.ImageListGetImageCount(imageList);
		IntPtr icon = NativeMethods.ImageListGetIcon(imageList, count - 1, 0);
		ViewState iconInfo = new ViewState();
		Int32 infoResult = NativeMethods.GetIconInfo(icon, ref iconInfo);
		IntPtr newIcon = CreateIconBitmap(iconInfo.Cookie);
		// Icon info hands back new bitmaps that the caller must delete; the icon handles are
		// destroyed once the new icon has been added.
		Int32 colorDeleted = NativeMethods.DeleteObject(iconInfo.Cookie);
		Int32 maskDeleted = NativeMethods.DeleteObject(iconInfo.Handle);
		Int32 index = NativeMethods.ImageListAddIcon(imageList, newIcon);
		NativeMethods.DestroyIcon(newIcon);
		NativeMethods.DestroyIcon(icon);
		return index;
		}
		
		/// <summary>
		/// Opens the per-user key named by a packed string, creating it if missing. It returns the
		/// named value, or null when the value is absent, is not a string or the read throws.
		/// </summary>
		internal static String ReadUserSetting()
		{
		String value = null;

		// Create or Open.
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey (StringTable.ReadPackedString(5355)))
			try {value = (String) (key.GetValue (StringTable.ReadPackedString(5440)));} catch {}
		return value;
		}
		
		/// <summary>
		/// Asks desktopFolder.EnumerateChildren for an object for itemIdList and returns its result
		/// code. On a non-negative code, folder is the object as IFolderCore or, failing that, a
		/// ReflectionComForwarder around it; otherwise folder stays null.
		/// </summary>
		internal static unsafe Int32 BindToFolder (
			IFolderCore desktopFolder, 
			IntPtr itemIdList, 
			[In] IntPtr bindContext, 
			[In] ref System.Guid interfaceId, 
			out IFolderCore folder)
		{
		folder = null;
		IntPtr unknown;
		Int32 result = desktopFolder.EnumerateChildren(itemIdList, IntPtr.Zero, ref NativeMethods.GuidIShellView, &unknown);

		if (NativeMethods.IsNonNegative(result))
			{
			Object folderObject = Marshal.GetObjectForIUnknown(unknown);
			Int32 refCount = Marshal.Release(unknown);
			folder = folderObject as IFolderCore;	
			if (folder == null) folder = new ReflectionComForwarder(folderObject);		
			}
		return result;
		}
		
		/// <summary>
		/// Releases target's COM reference unless its type name ends with a packed suffix. Any
		/// exception, including from a null target or a non-COM object, is swallowed.
		/// </summary>
		internal static void ReleaseComObjectSafely(Object target)
		{
		try {if (! target.GetType().Name.EndsWith(StringTable.ReadPackedString(5461))) Marshal.ReleaseComObject(target);} catch {}
		}
	}
}
