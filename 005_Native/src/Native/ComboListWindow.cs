/*
 * Wraps a native combo box whose items are shell folder ID lists. It keeps a private image list
 * filled from the system image list, and each item's data block is allocated with the COM task
 * allocator. AddPathItems inserts one item per path level and records the new indexes on the
 * pendingItems stack; ClearPendingItems later frees and deletes them in reverse.
 * ProcessFolderRemoved drops or reselects items when a folder goes away, and ReleaseResources
 * tears down the font, theme, image list, tooltip, window procedure and item data. EditWndProc
 * forwards mouse messages to the tooltip before passing every message on to the saved window
 * procedure.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Native
{
partial class ComboListWindow : NativeWindow
{
    internal HiddenWindow ToolTip;
internal LogicNP.ShComboBoxControl.ShComboBox ComboBox;
internal bool IsHotTracking, ShowsFolders;
	internal IShellNamespaceFolder Comparer;
internal IMemoryAllocator IconCacheOwner;
	private IntPtr systemImageList;
	internal IntPtr ImageListHandle;
	internal int ThemeId = 0;
	internal int Indent;

	internal int LastItemIndex;
	/// <summary>
	/// Index of the top pendingItems entry; -1 marks the stack empty, which ClearPendingItems
	/// checks before doing anything.
	/// </summary>
	private int pendingTop;
	/// <summary>
	/// Stack of item indexes inserted by AddPathItems, topped by pendingTop, with room for 255
	/// entries.
	/// </summary>
	private int[] pendingItems = new int[255];
	internal bool AutoExpand;
	internal int MaxDepth;
	internal int ImageOffset;
	private IntPtr selectedIdList, browseHandle, originalWndProc;
internal ClickForwardWindow OwnedHandle;
	internal bool ShowsHidden;
	internal int ItemWidth;
	internal int IndentWidth;
	internal bool IsDisposed;
	internal Hashtable ImageIndexCache;
	internal bool ShowsCheckBoxes;
	internal bool IsEnabled;
	internal bool ExpandsLast, IsPopulating;
	private bool isTracking, isDropped;
	internal bool IsUpdating;
	internal Hashtable ItemCache;
/// <summary>
/// Keeps the delegate for EditWndProc referenced from this object, so the garbage collector does
/// not reclaim it while native code may still call it.
/// </summary>
private NativeMethods.WndProcCallback wndProcCallback;

	/// <summary>
	/// Sets defaults, then copies option flags and numbers from source when one is given; the
	/// caches, handles and tooltip are always fresh and never shared with source.
	/// </summary>
	internal ComboListWindow(ComboListWindow source)
	{
		ToolTip = null;
		LastItemIndex = 0;
		IndentWidth = 8;
		ImageIndexCache = new Hashtable(50);
		IsEnabled = true;
		IsDisposed = true;
		MaxDepth = 3;
		ShowsHidden = true;
		ImageOffset = 1;
		IsHotTracking = true;
		ShowsCheckBoxes = false;
		ShowsFolders = true;
		IsPopulating = false;
		ExpandsLast = false;
		isTracking = false;
		isDropped = false;
		IsUpdating = false;
		AutoExpand = true;
		ItemCache = new Hashtable(25);
		pendingTop = -1;
		browseHandle = selectedIdList = IntPtr.Zero;
		wndProcCallback = new NativeMethods.WndProcCallback(EditWndProc);

		if (null != source)
		{
            AutoExpand = source.AutoExpand;
            IsHotTracking = source.IsHotTracking;
            ShowsFolders = source.ShowsFolders;
            IsEnabled = source.IsEnabled;
            ShowsHidden = source.ShowsHidden;
            IndentWidth = source.IndentWidth;
            MaxDepth = source.MaxDepth;
            ImageOffset = source.ImageOffset;
            ShowsCheckBoxes = source.ShowsCheckBoxes;
            ExpandsLast = source.ExpandsLast;
            IsPopulating = source.IsPopulating;
		}
	}

    /// <summary>
    /// Loads an icon from an embedded manifest resource and returns a CopyIcon duplicate of its
    /// handle, so the managed Icon and its stream can be released while the caller keeps the copy.
    /// </summary>
    IntPtr LoadIconResource(string resourceName)
    {
        Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
        System.Drawing.Icon icon = new System.Drawing.Icon(stream);
        stream.Close();
        IntPtr iconCopy = NativeMethods.CopyIcon(icon.Handle, 0, 0);
        icon.Dispose();
        return iconCopy;
    }

	/// <summary>
	/// Frees the ID list that ReleaseResources cloned into selectedIdList and zeroes the field
	/// before the base class destroys the window.
	/// </summary>
	public override void DestroyHandle()
	{
		// delete handle
		IconCacheOwner.Deallocate(selectedIdList);
		selectedIdList = IntPtr.Zero;
		base.DestroyHandle();
	}

	/// <summary>
	/// Mouse move, left button down and left button up go to the tooltip first; nothing is
	/// swallowed, since every message, forwarded or not, still reaches originalWndProc.
	/// </summary>
	IntPtr EditWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
	{
		if (msg == 512 /* WM_MOUSEMOVE */ )
			MessageDispatcher.ForwardMessage(hWnd, 512 /* WM_MOUSEMOVE */, wParam, lParam, ToolTip);
		else if (msg == 513) // WM_LBUTTONDOWN
			MessageDispatcher.ForwardMessage(hWnd, 513 /* WM_LBUTTONDOWN */, wParam, lParam, ToolTip);
		else if (msg == 514 /* WM_LBUTTONUP */)
			MessageDispatcher.ForwardMessage(hWnd, 514, wParam, lParam, ToolTip);

		return NativeMethods.CallWindowProc(originalWndProc, hWnd, msg, wParam, lParam);
	}

	IntPtr SetImageList(IntPtr imageList)
	{
		return NativeMethods.SendMessage(base.Handle, 1026, System.IntPtr.Zero, imageList);
	}

	internal IntPtr GetSelectedItem()
	{
		return NativeMethods.SendMessage(base.Handle, 1030, System.IntPtr.Zero, System.IntPtr.Zero);
	}

	int GetItemHeight(IntPtr hWnd, int index)
	{
		return (int)NativeMethods.SendMessage(hWnd, 340, (System.IntPtr)index, System.IntPtr.Zero);
	}

	internal IntPtr GetNextSelectedItem()
	{
		return NativeMethods.SendMessage(base.Handle, 1031, System.IntPtr.Zero, System.IntPtr.Zero);
	}

	internal int SetItemState(int index, IntPtr buffer)
	{
        return (int)NativeMethods.SendMessage(base.Handle, 328, (System.IntPtr)index, buffer);
	}

	internal int GetItemCount()
	{
        return (int)NativeMethods.SendMessage(base.Handle, 327, System.IntPtr.Zero, System.IntPtr.Zero);
	}

	/// <summary>
	/// Maps a system image list index to a slot in ImageListHandle, copying the icon only the first
	/// time. For example, a first call with 7 extracts icon 7, adds it, destroys the temporary icon
	/// and caches the new slot, so later calls with 7 return that slot without touching either
	/// list.
	/// </summary>
	internal int GetItemImageIndex(int iconIndex)
	{
		int imageIndex;
		if (ImageIndexCache.ContainsKey(iconIndex))
			return (int)ImageIndexCache[iconIndex];

		IntPtr icon = NativeMethods.ImageListGetIcon(systemImageList, iconIndex, 0);
		imageIndex = NativeMethods.ImageListAddIcon(ImageListHandle, icon);
		int destroyed = NativeMethods.DestroyIcon(icon);
		ImageIndexCache[iconIndex] = imageIndex;

		return imageIndex;
	}

	/// <summary>
	/// Installs an HFONT made from font and deletes the font the window held before, so repeated
	/// calls replace one GDI font rather than piling them up; ReleaseResources deletes the last
	/// one.
	/// </summary>
	internal void SetFont(System.Drawing.Font font)
	{
		IntPtr previousFont =
			NativeMethods.SendMessage(base.Handle, 49 /*WM_GETFONT*/, System.IntPtr.Zero, System.IntPtr.Zero);
		NativeMethods.SendMessage(base.Handle, 48 /*WM_SETFONT*/, font.ToHfont(), (IntPtr)1);
		if (previousFont != IntPtr.Zero)
			NativeMethods.DeleteObject(previousFont);
	}

	internal unsafe int GetItemInfo (FolderInfo* folderInfo)
	{
		return (int)NativeMethods.SendMessage(base.Handle, NativeMethods.GetItemInfoMessage, System.IntPtr.Zero, (IntPtr)folderInfo);
	}

	/// <summary>
	/// Resolves a special-folder code to an ID list and selects it; 0 skips the lookup and passes a
	/// zero ID list to SelectIdList. It fails without a window or when the lookup returns nonzero,
	/// and the looked-up ID list is freed once SelectIdList returns.
	/// </summary>
	internal bool TrySelectItem(short specialFolder)
	{
		IntPtr idList;

		if (base.Handle == IntPtr.Zero)
			return false;

		if (specialFolder == 0)
			return SelectIdList(System.IntPtr.Zero);

		idList = System.IntPtr.Zero;
		if (NativeMethods.SHGetSpecialFolderLocation(base.Handle, specialFolder, ref idList) != 0)
			return false;

		bool selected = SelectIdList(idList);
		System.Runtime.InteropServices.Marshal.FreeCoTaskMem(idList);

		return selected;

	}

	unsafe int SendBufferMessage(IntPtr hWnd, IntPtr index, ItemBuffer* buffer)
	{
		return (int)NativeMethods.SendMessage(hWnd, 408, index, buffer);
	}

	internal unsafe bool IsItemVisible(FolderInfo* folderInfo)
	{
		return NativeMethods.SendMessage(base.Handle, NativeMethods.IsItemVisibleMessage, System.IntPtr.Zero, (IntPtr)folderInfo) != System.IntPtr.Zero;
	}

	/// <summary>
	/// Inserts one item per ID list level beyond depth, each indented one step deeper, and selects
	/// the last. For example, with a four-level idList and depth 1, levelCount is 3: prefixes of 2,
	/// 3 and 4 levels go in at index, index+1 and index+2 with indents 2, 3 and 4 times
	/// ImageOffset, and index+2 becomes selected and LastItemIndex.
	/// </summary>
	private void AddPathItems(int index, int depth, IntPtr idList)
	{
		int indent = depth + 1, i;
		int levelCount = MessageDispatcher.GetIdListLength(idList) - depth;
		// Steps past the current top so the first insertion lands in a free slot; with the
		// per-item increments and the final decrement, pendingTop ends on the last stored index.
		// From -1 with three levels it becomes 0, fills slots 0 to 2, reaches 3, then drops back
		// to 2.
		pendingTop++;
		bool expand = false;
		for (i = 1; i <= levelCount; i++)
		{
			IntPtr partialIdList = IntPtr.Zero;
			MessageDispatcher.CopyIdListPrefix(ref partialIdList, idList, depth + i);
			// Only the deepest level can be inserted expanded, and only when ExpandsLast is set.
			if (i == levelCount && ExpandsLast) expand = true;
			MessageDispatcher.InsertItem(partialIdList, index, indent * ImageOffset, this, expand);
			pendingItems[pendingTop] = index;
			index++;
			indent++;
			pendingTop++;
		}
		IntPtr result = NativeMethods.SendMessage(base.Handle, 334 /*CB_SETCURSEL*/, 
            (IntPtr)(index - 1), IntPtr.Zero);

		LastItemIndex = index - 1;
		// The folder change notification is skipped while IsUpdating is set, but the display is
		// refreshed either way.
		if (false == IsUpdating)
			ComboBox.NotifyFolderChanged(idList);
        ComboBox.UpdateDisplay();
		pendingTop--;
	}

	private void SetRedraw(bool redraw)
	{
		IntPtr result =
			NativeMethods.SendMessage(base.Handle,
			11 /*WM_SETREDRAW*/, redraw, System.IntPtr.Zero);
	}

	internal IntPtr GetItemData(int index)
	{
        return NativeMethods.SendMessage(base.Handle, 336 /*CB_GETITEMDATA*/, 
            (IntPtr)index, System.IntPtr.Zero);
	}

	internal int GetVisibleCount()
	{
        return (int)NativeMethods.SendMessage(base.Handle, 326 /*CB_GETCOUNT*/, System.IntPtr.Zero, System.IntPtr.Zero);
	}

	/// <summary>
	/// Turns redrawing back on, then repaints the window GetNextSelectedItem returns if it is
	/// nonzero, and otherwise the one GetSelectedItem returns.
	/// </summary>
	private void RedrawChildren()
	{
		SetRedraw(true);

		IntPtr child1, child2;

		child1 = this.GetNextSelectedItem();
		if (child1 != IntPtr.Zero)
		{
			bool redrawn = Redraw(child1);
			return;
		}
		child2 = GetSelectedItem();
		bool redrawn2 = Redraw(child2);
	}

	/// <summary>
	/// Parses text through Comparer into an ID list and selects it; a missing window, an empty
	/// string or a failed parse returns false. The parsed ID list is freed after SelectIdList,
	/// whatever it returns.
	/// </summary>
	internal bool TrySelectItemByText(IntPtr text)
	{
		IntPtr idList;

		if (base.Handle == IntPtr.Zero) return false;
		if (System.Runtime.InteropServices.Marshal.PtrToStringAuto(text).CompareTo("") == 0) return false;

		idList = MessageDispatcher.ParseDisplayName(Comparer, text);
		if (idList == IntPtr.Zero) return false;

		bool selected = SelectIdList(idList);
		System.Runtime.InteropServices.Marshal.FreeCoTaskMem(idList);

		return selected;

	}

	int SetCurSel(int index)
	{
        return (int)NativeMethods.SendMessage(base.Handle, 334 /*CB_SETCURSEL*/, 
            (System.IntPtr)index, System.IntPtr.Zero);
	}

    bool Redraw(IntPtr hWnd)
	{
        return NativeMethods.RedrawWindow(hWnd, System.IntPtr.Zero, System.IntPtr.Zero, 0);
	}

	internal unsafe bool HasItemChildren(FolderInfo* folderInfo)
	{
        return NativeMethods.SendMessage(base.Handle, NativeMethods.HasChildrenMessage, 
            System.IntPtr.Zero, (IntPtr)folderInfo) != System.IntPtr.Zero;
	}
	/// <summary>
	/// Frees and deletes the recorded items in reverse order of recording; within one AddPathItems
	/// call that removes higher indexes first, so earlier deletions do not shift the indexes still
	/// waiting.
	/// </summary>
	internal unsafe void ClearPendingItems()
	{
		if (pendingTop == -1) return;

		MessageDispatcher.ItemData* itemData = null;
		for (int i = pendingTop; i >= 0; i--)
		{
			ComboBox.NotifyItemDeleting(this, pendingItems[i]);
			itemData = (MessageDispatcher.ItemData*)GetItemData(pendingItems[i]);
			// -1 in IdList marks an item with no ID list of its own, so only the data block is
			// freed.
			if (itemData->IdList != (IntPtr)(-1))
				Marshal.FreeCoTaskMem(itemData->IdList); // free struct memory
			Marshal.FreeCoTaskMem((IntPtr)itemData);
			int result = DeleteItem(pendingItems[i]);
		}
		pendingTop = -1;
	}

	int DeleteItem(int index)
	{
        return (int)NativeMethods.SendMessage(base.Handle, 324 /*CB_DELETESTRING*/, 
            (System.IntPtr)index, System.IntPtr.Zero);
	}

	internal bool HitTestItem(IntPtr hWnd, int x, int y)
	{
		return !(NativeMethods.HitTest(hWnd, x, y) == 0);
	}

	/// <summary>
	/// Tears down in a fixed order: deletes the window font, closes the theme, detaches and
	/// destroys the image list, and keeps a clone of one item's ID list in selectedIdList for
	/// DestroyHandle to free. It then destroys the tooltip, puts back originalWndProc and frees
	/// every item's data.
	/// </summary>
	private unsafe void ReleaseResources()
	{
		IntPtr font =
			NativeMethods.SendMessage(base.Handle, 49 /*WM_GETFONT*/, System.IntPtr.Zero, System.IntPtr.Zero);
		// retrieve it so that it can be deleted
		NativeMethods.DeleteObject(font);

		IntPtr previousImageList;
		if (0 != ThemeId)
		{
			int ret2 = NativeMethods.CloseThemeData(ThemeId);
		}
		// The image list is detached from the window before it is destroyed, so the control is not
		// left holding a destroyed handle.
		previousImageList = SetImageList(System.IntPtr.Zero);

		NativeMethods.ImageListDestroy(ImageListHandle);

        int i = GetItemCount();
        // -1 skips cloning, leaving selectedIdList unchanged.
        if (i != -1)
        {
			MessageDispatcher.ItemData* itemData =
			    (MessageDispatcher.ItemData*)GetItemData(i);
			if (null != itemData)
			{
				IntPtr idList = itemData->IdList;

				if (idList != (IntPtr)(-1))
					selectedIdList = MessageDispatcher.CloneIdList(idList);
			}
		}
        IntPtr previousWndProc;
        if (IntPtr.Zero != ToolTip.Handle)
        {
            ToolTip.AttachTo(GetSelectedItem());
            bool destroyed = NativeMethods.DestroyWindow(ToolTip.Handle);
        }
		previousWndProc = NativeMethods.SetWindowLong(GetSelectedItem(), -4 /*GWL_WNDPROC*/, originalWndProc);

		int count = GetVisibleCount();

		// Walks from count-1 down to 0, notifying before freeing each block; unlike
		// ClearPendingItems it does not delete the items themselves.
		for (int index = count - 1; index >= 0; index--)
		{
			ComboBox.NotifyItemDeleting(this, index);
			MessageDispatcher.ItemData* itemData =
			    (MessageDispatcher.ItemData*)GetItemData(index);
			if (itemData->IdList != (IntPtr)(-1))
				Marshal.FreeCoTaskMem(itemData->IdList);

			Marshal.FreeCoTaskMem((IntPtr)itemData);
		}

		// ReleaseHandle only detaches OwnedHandle from its window and does not destroy it.
		if (IntPtr.Zero != OwnedHandle.Handle)
			OwnedHandle.ReleaseHandle();

		IsDisposed = true;
		browseHandle = System.IntPtr.Zero;
	}

    /// <summary>
    /// Handles the removal of the folder in pair.First, using the index GetItemCount returns as the
    /// selected index. A one-level ID list is searched across all items; the first match is
    /// notified, freed and deleted, and if it sat at the selected index the first item is selected.
    /// A deeper ID list matters only when it equals the selected item's, in which case the parent
    /// part is selected.
    /// </summary>
    unsafe void ProcessFolderRemoved(ref PointerPair pair)
    {
		int length = MessageDispatcher.GetIdListLength(pair.First);
		int selected = GetItemCount();
		MessageDispatcher.ItemData* itemData;

        if (length == 1)
        {
			int index;
			int lastIndex = GetVisibleCount() - 1;

            for (index = 0; index <= lastIndex; index++)
            {
				itemData = (MessageDispatcher.ItemData*)GetItemData(index);
                if (itemData->IdList == (IntPtr)(-1))
                    continue;

                if (Comparer.CompareIds(0, itemData->IdList, pair.First) != 0)
                    continue;

                ComboBox.NotifyItemDeleting(this, index);
                Marshal.FreeCoTaskMem(itemData->IdList);
                Marshal.FreeCoTaskMem((IntPtr)itemData);
                DeleteItem(index);
                // The removed item was not the selected one, so nothing needs reselecting.
                if (selected != index)
				{
                    return;
                }
                SelectItemAt(0);

                return;
            }
            return;
        }

        // -1 means no selection, so there is nothing to compare against.
        if (selected == -1)
			return;

        itemData =
            (MessageDispatcher.ItemData*)GetItemData(selected);
        if (itemData->IdList == (IntPtr)(-1))
			return;

		if (Comparer.CompareIds(0, pair.First, itemData->IdList) == 0)
        {
            IntPtr parentIdList = IntPtr.Zero, childIdList = IntPtr.Zero;
			// SplitIdList yields the parent part of the selected item's ID list, which is selected
			// and then freed.
			MessageDispatcher.SplitIdList(ref parentIdList, ref childIdList, itemData->IdList);
			bool parentSelected = SelectIdList(parentIdList);
            Marshal.FreeCoTaskMem(parentIdList);
        }
    }

	/// <summary>
	/// Reads one image's width and height from ImageListHandle through ref parameters preset to 0.
	/// </summary>
	public System.Drawing.Size GetImageListSize()
    {
        int width = 0; // the width of an image
        int height = 0; // the height of an image
        int ret = NativeMethods.ImageListGetIconSize(ImageListHandle, ref width, ref height);
        return new System.Drawing.Size(width, height);
    }
}
}
