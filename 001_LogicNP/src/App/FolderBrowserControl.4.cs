/*
 * Keeps the shell folder tree in step with shell notices that an item was created or removed, and
 * handles cursor hit-tests, keyboard context requests and the selected-node property for the
 * control. Each notice handler splits the incoming pidl into parent and grandparent parts with
 * shellAllocator and binds folders for them from desktopFolder. It then scans every key of
 * itemTable for nodes whose full pidl matches one of those parts, and updates those nodes through
 * TreeViewItem requests that use mask 64 and cChildren. The shared fields rootPidl, currentFolder
 * and isLinkedFolder are read or set along the way.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using LogicNP.FolderViewControl;

namespace App
{
	internal partial class FolderBrowserControl : System.Windows.Forms.Control
	{
        /// <summary>
        /// Adds the item named by pidl under every node that shows its parent folder, unless a
        /// matching child is already there. It then marks the node for the item's own parent as
        /// having children under every grandparent node. Allocated split pidls are released in the
        /// finally block.
        /// </summary>
        internal unsafe int NotifyItemsCreated(IntPtr pidl, bool updateChildren)
        {
            // Depth is the number of item IDs in pidl; for example a pidl with parts A/B/C gives
            // 3.
            int depth = PidlHelper.GetItemCount(pidl);
            PathEntry entry;
            IntPtr pidlItem = IntPtr.Zero, pidlParentItem = IntPtr.Zero, pidlParent = IntPtr.Zero, pidlGrandParent = IntPtr.Zero;
            IFolderCore folder = null, parentFolder = null;

            try
            {
                // A single-level item lives directly in the desktop, so no split is needed and
                // parentFolder stays null; the second loop below then needs entry.Depth of -1, so
                // it never matches and never touches parentFolder.
                if (depth == 1)
                {
                    // pidl is a pidl item:
                    pidlItem = pidlParentItem = pidl;
                    pidlParent = pidlGrandParent = NativeMethods.ZeroPointer;
                    folder = desktopFolder;
                }
                else if (depth == 2)
                {
                    // Two levels: pidlParent is the first part and is also the parent item, and
                    // its grandparent is the desktop itself.
                    PidlHelper.SplitItemIdList(ref pidlParent, ref pidlItem, pidl, shellAllocator);
                    pidlGrandParent = NativeMethods.ZeroPointer;
                    pidlParentItem = pidlParent;
                    parentFolder = desktopFolder;
                    PidlHelper.BindToFolder(desktopFolder, pidlParent, NativeMethods.ZeroPointer, ref NativeMethods.GuidIShellView, out folder);
                }
                else
                {
                    // For A/B/C this yields pidlParent A/B with pidlItem C, then pidlGrandParent A
                    // with pidlParentItem B; both parent pidls are bound to folders from the
                    // desktop.
                    PidlHelper.SplitItemIdList(ref pidlParent, ref pidlItem, pidl, shellAllocator);
                    PidlHelper.SplitItemIdList(ref pidlGrandParent, ref pidlParentItem, pidlParent, shellAllocator);
                    PidlHelper.BindToFolder(desktopFolder, pidlParent, NativeMethods.ZeroPointer, ref NativeMethods.GuidIShellView, out folder);
                    PidlHelper.BindToFolder(desktopFolder, pidlGrandParent, NativeMethods.ZeroPointer, ref NativeMethods.GuidIShellView, out parentFolder);
                }

                // add the new item below each node showing its parent folder:
                foreach (IntPtr node in itemTable.Keys)
                {
                    ShellItemData* data = (ShellItemData*)(void*)GetItemDataPointer(node);
                    if (data == null || IsDummyItem(data))
                        continue;

                    // Root nodes count as depth 0 with a zero pidl, so they can only match a
                    // parent at desktop level.
                    if (IsRootItem(data))
                        entry = new PathEntry(IntPtr.Zero, 0, node);
                    else
                        entry = new PathEntry(data->FullPidl, PidlHelper.GetItemCount(data->FullPidl), node);

                    // Only nodes exactly one level above the new item can be its parent; for depth
                    // 3 that means nodes of depth 2.
                    if (entry.Depth + 1 != depth)
                        continue;
                    // A node matches when both it and rootPidl are zero, or when
                    // desktopFolder.SetNameMode returns 0 for pidlParent against the node's pidl,
                    // which is the result this code treats as equal.
                    if (!(entry.Pidl == IntPtr.Zero && rootPidl == IntPtr.Zero || desktopFolder.SetNameMode(0, pidlParent, entry.Pidl) == 0))
                        continue;

                    // Looks for an existing child whose relative pidl matches pidlItem; when the
                    // walk ends without a break, child holds ZeroPointer.
                    IntPtr child = GetFirstChild(entry.ItemHandle);
                    for (; child != NativeMethods.ZeroPointer; child = GetNextSibling(child))
                    {
                        ShellItemData* childData = (ShellItemData*)(void*)GetItemDataPointer(child);
                        if (data != null && !IsDummyItem(childData) && folder.SetNameMode(0, pidlItem, childData->RelativePidl) == 0)
                            break;
                    }

                    // A child that matches means the item is already shown under this node, so
                    // nothing is inserted.
                    if (child != IntPtr.Zero)
                        continue;

                    // The state is held in bits 12 to 15 of the item state; a masked value of
                    // 0x2000 becomes 2 after the shift.
                    ItemState state = (ItemState)(QueryItemState(entry.ItemHandle, 0xF000) >> 12);
                    isLinkedFolder = (state == ItemState.Active || state == ItemState.Failed) && checkChildren;
                    ShellItemData* parentData = (ShellItemData*)(void*)GetItemDataPointer(entry.ItemHandle);

                    // The name is read from the folder and parsed back into a new pidl, with a
                    // 600-byte stack buffer; the owner window is passed to the parse only when
                    // showDialogs is set.
                    byte* nameBuffer = stackalloc byte[600];
                    PidlHelper.TryGetDisplayName(folder, pidlItem, DisplayNameFlags.Normal, (IntPtr)nameBuffer, shellAllocator);
                    IntPtr newPidl = PidlHelper.ParseDisplayName(showDialogs ? Handle : IntPtr.Zero, folder, (IntPtr)nameBuffer);
                    // If parsing yields nothing, a copy of the last item ID of pidlItem is
                    // inserted instead.
                    if (newPidl == NativeMethods.ZeroPointer)
                        newPidl = PidlHelper.CloneLastItem(shellAllocator, pidlItem);
                    InsertChildItem(folder, parentData->FullPidl, newPidl, entry.ItemHandle);

                    // Sets cChildren to 1 on a parent that had no children, so it gets the child
                    // indicator.
                    if (updateChildren && !HasChildren(entry.ItemHandle))
                    {
                        TreeViewItem item = new TreeViewItem();
                        item.hItem = entry.ItemHandle;
                        item.mask = 64;
                        SendTreeNodeRequest(ref item);
                        item.cChildren = 1;
                        item.mask |= 64;
                        SendTreeItemRequest(ref item);
                    }

                    SortRequest sort = new SortRequest();
                    sort.hParent = entry.ItemHandle;
                    // currentFolder holds the new item's folder only while the sort comparer is
                    // obtained and the sort request is sent, then it is reset to null.
                    currentFolder = folder;
                    sort.lpfnCompare = RaiseBeforeNodeSort(entry.ItemHandle);
                    if ((object)sort.lpfnCompare != null)
                        SendSortRequest(ref sort);
                    currentFolder = null;
                }

                // mark the parent folder's node as having children:
                foreach (IntPtr node in itemTable.Keys)
                {
                    ShellItemData* data = (ShellItemData*)(void*)GetItemDataPointer(node);
                    if (data == null || IsDummyItem(data))
                        continue;

                    if (IsRootItem(data))
                        entry = new PathEntry(IntPtr.Zero, 0, node);
                    else
                        entry = new PathEntry(data->FullPidl, PidlHelper.GetItemCount(data->FullPidl), node);

                    // Second pass: nodes two levels above the item, matched against
                    // pidlGrandParent, may hold the node for the item's parent folder.
                    if (entry.Depth + 2 != depth)
                        continue;
                    if (!(entry.Pidl == IntPtr.Zero && rootPidl == IntPtr.Zero || desktopFolder.SetNameMode(0, pidlGrandParent, entry.Pidl) == 0))
                        continue;

                    for (IntPtr child = GetFirstChild(entry.ItemHandle); child != NativeMethods.ZeroPointer; child = GetNextSibling(child))
                    {
                        ShellItemData* childData = (ShellItemData*)(void*)GetItemDataPointer(child);
                        // Matching uses parentFolder and the relative pidlParentItem; the first
                        // match gets cChildren set to 1 and the search stops.
                        if (data != null && !IsDummyItem(childData) && parentFolder.SetNameMode(0, pidlParentItem, childData->RelativePidl) == 0)
                        {
                            TreeViewItem item = new TreeViewItem();
                            item.hItem = child;
                            item.mask = 64;
                            SendTreeNodeRequest(ref item);
                            item.cChildren = 1;
                            item.mask |= 64;
                            SendTreeItemRequest(ref item);
                            break;
                        }
                    }
                }
            }
            finally
            {
                // clean up memory:
                if (depth == 2)
                {
                    // Only pidls produced by SplitItemIdList are freed here; pidlItem and
                    // pidlParentItem are not freed in this method.
                    folder = null;

                    // free memory:
                    if (pidlParent != IntPtr.Zero)
                        shellAllocator.Free(pidlParent);
                }
                else
                {
                    folder = null;
                    parentFolder = null;

                    // free memory:
                    if (pidlParent != IntPtr.Zero)
                        shellAllocator.Free(pidlParent);

                    if (pidlGrandParent != IntPtr.Zero)
                        shellAllocator.Free(pidlGrandParent);
                }
            }

            // The result is 1 whether or not any node was changed.
            return 1;
        }

        /// <summary>
        /// Mirrors NotifyItemsCreated for a removed item. It finds the child node showing the item
        /// under each matching parent node, processes those nodes, then clears the child indicator
        /// of the parent folder's node when the shell reports no subfolders left.
        /// </summary>
        private unsafe int NotifyItemsRemoved(IntPtr pidl, bool updateChildren)
        {
            int depth = PidlHelper.GetItemCount(pidl);
            PathEntry entry;
            IntPtr pidlItem = IntPtr.Zero, pidlParentItem = IntPtr.Zero, pidlParent = IntPtr.Zero, pidlGrandParent = IntPtr.Zero;
            IFolderCore folder = null, parentFolder = null;

            if (depth == 1)
            {
                // pidl is a pidl item:
                pidlItem = pidlParentItem = pidl;
                pidlParent = pidlGrandParent = IntPtr.Zero;
                folder = desktopFolder;
            }
            else if (depth == 2)
            {
                PidlHelper.SplitItemIdList(ref pidlParent, ref pidlItem, pidl, shellAllocator);
                pidlGrandParent = IntPtr.Zero;
                pidlParentItem = pidlParent;
                parentFolder = desktopFolder;
                PidlHelper.BindToFolder(desktopFolder, pidlParent, IntPtr.Zero, ref NativeMethods.GuidIShellView, out folder);
            }
            else
            {
                PidlHelper.SplitItemIdList(ref pidlParent, ref pidlItem, pidl, shellAllocator);
                PidlHelper.SplitItemIdList(ref pidlGrandParent, ref pidlParentItem, pidlParent, shellAllocator);
                PidlHelper.BindToFolder(desktopFolder, pidlParent, IntPtr.Zero, ref NativeMethods.GuidIShellView, out folder);
                PidlHelper.BindToFolder(desktopFolder, pidlGrandParent, IntPtr.Zero, ref NativeMethods.GuidIShellView, out parentFolder);
            }

            // collect the nodes showing the removed item:
            ArrayList objRemovedQueue = new ArrayList(5);
            // Matching nodes are only collected in this pass and acted on in the next loop, so
            // nodes are not changed while itemTable.Keys is being enumerated.
            foreach (IntPtr node in itemTable.Keys)
            {
                ShellItemData* data = (ShellItemData*)(void*)GetItemDataPointer(node);
                if (data == null || IsDummyItem(data))
                    continue;

                if (IsRootItem(data))
                    entry = new PathEntry(IntPtr.Zero, 0, node);
                else
                    entry = new PathEntry(data->FullPidl, PidlHelper.GetItemCount(data->FullPidl), node);

                if (entry.Depth + 1 != depth)
                    continue;
                if (!(entry.Pidl == IntPtr.Zero && rootPidl == IntPtr.Zero || desktopFolder.SetNameMode(0, pidlParent, entry.Pidl) == 0))
                    continue;

                IntPtr child = GetFirstChild(entry.ItemHandle);
                for (; child != IntPtr.Zero; child = GetNextSibling(child))
                {
                    ShellItemData* childData = (ShellItemData*)(void*)GetItemDataPointer(child);
                    if (data != null && !IsDummyItem(childData) && folder.SetNameMode(0, pidlItem, childData->RelativePidl) == 0)
                        break;
                }

                // child is non-zero only when the walk broke on a node showing the removed item.
                if (child != IntPtr.Zero)
                    objRemovedQueue.Add(child);
            }

            // remove items:
            foreach (IntPtr refreshIDL in objRemovedQueue)
            {
                // The parent handle is read before SetSelectedItem is called on the collected
                // node, and is used for the child check below.
                IntPtr r = GetParentItem(refreshIDL);
                SetSelectedItem(refreshIDL);

                // A parent that now has no first child gets cChildren set to 0; the mask stays 64
                // from the node request.
                if (updateChildren && GetFirstChild(r) == IntPtr.Zero)
                {
                    TreeViewItem item = new TreeViewItem();
                    item.hItem = r;
                    item.mask = 64;
                    SendTreeNodeRequest(ref item);
                    item.cChildren = 0;
                    SendTreeItemRequest(ref item);
                }
            }

            // clear the child indicator of the parent folder's node if it has no subfolders left:
            foreach (IntPtr node in itemTable.Keys)
            {
                ShellItemData* data = (ShellItemData*)(void*)GetItemDataPointer(node);
                if (data == null || IsDummyItem(data))
                    continue;

                if (IsRootItem(data))
                    entry = new PathEntry(IntPtr.Zero, 0, node);
                else
                    entry = new PathEntry(data->FullPidl, PidlHelper.GetItemCount(data->FullPidl), node);

                if (entry.Depth + 2 != depth)
                    continue;
                // Same test as the creation pass written in negated form: a node is skipped unless
                // both it and rootPidl are zero, or the grandparent comparison returns 0.
                if (!(entry.Pidl == IntPtr.Zero && rootPidl == IntPtr.Zero) && desktopFolder.SetNameMode(0, pidlGrandParent, entry.Pidl) != 0)
                    continue;

                for (IntPtr child = GetFirstChild(entry.ItemHandle); child != IntPtr.Zero; child = GetNextSibling(child))
                {
                    ShellItemData* childData = (ShellItemData*)(void*)GetItemDataPointer(child);
                    if (data != null && !IsDummyItem(childData) && parentFolder.SetNameMode(0, pidlParentItem, childData->RelativePidl) == 0)
                    {
                        // attr goes in holding the HasSubfolder flag it asks about; the address of
                        // pidlParentItem acts as an array of one pidl, as the count 1u says.
                        NodeAttributes attr = NodeAttributes.HasSubfolder;
                        parentFolder.GetNodeAttributes(1u, (IntPtr)(&pidlParentItem), ref attr);
                        // The indicator is cleared only when the shell no longer reports
                        // subfolders for the parent item.
                        if ((attr & NodeAttributes.HasSubfolder) == 0)
                        {
                            TreeViewItem item = new TreeViewItem();
                            item.hItem = child;
                            item.mask = 64;
                            SendTreeNodeRequest(ref item);
                            item.cChildren = 0;
                            SendTreeItemRequest(ref item);
                            break;
                        }
                    }
                }
            }

            // free memory:
            if (depth == 2)
            {
                // For depth 2 only pidlParent came from a split, so pidlGrandParent is not freed.
                folder = null;
                shellAllocator.Free(pidlParent);
            }
            else
            {
                folder = null;
                parentFolder = null;
                shellAllocator.Free(pidlParent);
                shellAllocator.Free(pidlGrandParent);
            }

            return 1;
        }

        /// <summary>
        /// Hit-tests the current cursor position, converted from screen to client coordinates. When
        /// any of the bits in 70 are set in the hit flags, it raises a click and a left mouse-up at
        /// that point; a hit item is then passed to HandleItemClick. result is always set to zero.
        /// </summary>
        private unsafe void ApplyScrollChange(NativeBox* header, ref IntPtr result)
        {
            BlockDescriptor pt = new BlockDescriptor();
            NativeMethods.GetCursorPos(ref pt);
            NativeMethods.ScreenToClient(Handle, ref pt);

            uint flags = 0;
            IntPtr item = GetItemState(pt, ref flags);
            if ((flags & 70) != 0)
            {
                RaiseClick();
                SimulateMouseUp((int)MouseButtons.Left, pt.X, pt.Y);
            }

            if (item != IntPtr.Zero)
                HandleItemClick(item);

            result = IntPtr.Zero;
        }

        /// <summary>
        /// Same cursor hit-test as ApplyScrollChange, but it only passes a hit item to
        /// HandleItemReset and ignores the flags.
        /// </summary>
        private unsafe void ResetScrollState(NativeBox* header, ref IntPtr result)
        {
            BlockDescriptor pt = new BlockDescriptor();
            NativeMethods.GetCursorPos(ref pt);
            NativeMethods.ScreenToClient(Handle, ref pt);

            uint flags = 0;
            IntPtr item = GetItemState(pt, ref flags);
            if (item != IntPtr.Zero)
                HandleItemReset(item);

            result = IntPtr.Zero;
        }

        /// <summary>
        /// Converts both corners of bounds from client to screen coordinates in place, going
        /// through locals that are written back afterwards.
        /// </summary>
        internal void FillItemBounds(ref ItemBounds bounds)
        {
            BlockDescriptor topLeft = bounds.TopLeft;
            BlockDescriptor bottomRight = bounds.BottomRight;
            NativeMethods.ClientToScreen(Handle, ref topLeft);
            NativeMethods.ClientToScreen(Handle, ref bottomRight);
            bounds.TopLeft = topLeft;
            bounds.BottomRight = bottomRight;
        }

		/// <summary>
		/// Handles a context request for the selected node. The menu point is taken from the node
		/// rectangle rather than the message, and the call goes to HandleShellNotification with the
		/// folder and pidl that fit the node kind.
		/// </summary>
		private unsafe void HandleHoverMessage(ref Message message)
		{
			// In design mode the message goes to the base handler only.
			if (DesignMode) { base.WndProc (ref message); return; }

			// The packed LParam gives the position; X and Y of -1 together mark a request from the
			// keyboard.
			BlockDescriptor position = new BlockDescriptor (message.LParam);

			// we only cater for context events raised from the keyboard:
			if (position.X != -1 || position.Y != -1)
				return;

			if (!hoverEnabled) 
				return;

			IntPtr item = GetSelectedItem ();

			BlockDescriptor pt;
			pt = new BlockDescriptor(); 

			ItemBounds rc;
			rc = new ItemBounds(); 
			// The rectangle is fetched in client coordinates and then converted to screen
			// coordinates.
			GetItemRect (item, ref rc, true);
			FillItemBounds (ref rc);
			pt.X = rc.Left;
			// The point sits at the node's left edge, halfway down; a top of 100 and height 20
			// give Y = 110.
			pt.Y = rc.Top + rc.GetHeight() / 2;

			ShellItemData* cd = (ShellItemData*)(void*)GetItemDataPointer(item);
			// The root node uses desktopFolder, a dummy node gets a null folder, and any other
			// node uses its parent folder.
			if ( IsRootItem (cd) )
			{
				HandleShellNotification (desktopFolder, NativeMethods.ZeroPointer, ref pt, item);
			}
			else if (IsDummyItem (cd))
				HandleShellNotification (null, NativeMethods.ZeroPointer, ref pt, item);
			else
			{				
                IFolderCore sh = null;
				IntPtr pl = NativeMethods.ZeroPointer;
                // BindToParentFolder returns the parent folder and sets pl to the item's pidl
                // relative to it.
                sh = PidlHelper.BindToParentFolder (ref pl, cd->FullPidl);
                HandleShellNotification (sh, pl, ref pt, item);
                // The bound parent folder is released right after the notification has been
                // handled.
                PidlHelper.ReleaseComObjectSafely (sh); 
                sh = null;
			}
            
		}

        /// <summary>
        /// Gets/Sets the currently selected node
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Category("FolderView Properties")]
        [Description("Gets/Sets the currently selected node")]
        [Browsable(false)]
        public FOVTreeNode SelectedNode
        {
            get
            {
                // No node can be selected before the window handle exists, so null is returned
                // instead of querying the tree.
                if (!IsHandleCreated)
                    return null;

                IntPtr selected = GetSelectedItem();
                if (selected == IntPtr.Zero)
                    return null;
                // A new wrapper is created on each read, so two reads give distinct objects for
                // the same node.
                return new FOVTreeNode(this, selected);
            }
            set
            {
                // Assigning null changes nothing; otherwise the node's handle is selected with
                // flag 0x0009.
                if (value != null)
                    SelectItem(value.ItemHandle, 0x0009);
            }
        }
	}
}
