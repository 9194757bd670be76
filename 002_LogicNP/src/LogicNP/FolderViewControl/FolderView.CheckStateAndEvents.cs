/*
 * Wraps native tree items and drag data in event-args objects, raises the public events, and
 * passes handler changes back to the native caller through return values and ref effect
 * parameters. Check state is stored in each native item's state-image bits. SetNodeCheckState sets
 * or toggles one item, then either cascades that state to descendants or recomputes the item from
 * its children, and finally updates every ancestor through UpdateParentCheckState.
 * CollectAffectedNodes maps a changed shell path onto the items that show it and refreshes them.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Interop;

namespace LogicNP.FolderViewControl {
	#region FolderView Control
	public partial class FolderView : System.Windows.Forms.Control {
		#region Event Raising Methods
		/// <summary>
		/// Returns true when the command should go ahead, that is when no handler set Cancel.
		/// </summary>
		internal bool RaiseBeforeShellCommandExecute(string strVerb, IntPtr pidlChild) {
			LogicNP.FolderViewControl.FOVTreeNode fn = new LogicNP.FolderViewControl.FOVTreeNode(this, pidlChild);
			BeforeShellCommandExecuteEventArgs e = new BeforeShellCommandExecuteEventArgs(strVerb, ParseShellCommand(strVerb), fn);

			if (beforeShellCommandExecuteEvent != null) beforeShellCommandExecuteEvent(this, e);

			return !e.Cancel;
		}
		/// <summary>
		/// Lowercases the verb, then compares it with the strings read from the packed table; a
		/// verb matching none of them maps to Unknown. A null verb throws at ToLowerInvariant, so
		/// callers must pass a string.
		/// </summary>
		internal ShellCommands ParseShellCommand(string strVerb) {
			strVerb = strVerb.ToLowerInvariant();
			if (strVerb == PackedStringTable.ReadPackedString(1636)) return ShellCommands.Open;
			if (strVerb == PackedStringTable.ReadPackedString(1645)) return ShellCommands.Explore;
			if (strVerb == PackedStringTable.ReadPackedString(1406)) return ShellCommands.Properties;

			if (strVerb == PackedStringTable.ReadPackedString(1460)) return ShellCommands.Cut;
			if (strVerb == PackedStringTable.ReadPackedString(1451)) return ShellCommands.Copy;
			if (strVerb == PackedStringTable.ReadPackedString(1427)) return ShellCommands.Paste;
			if (strVerb == PackedStringTable.ReadPackedString(1438)) return ShellCommands.Delete;
			if (strVerb == PackedStringTable.ReadPackedString(1660)) return ShellCommands.CreateShortcut;
			if (strVerb == PackedStringTable.ReadPackedString(1669)) return ShellCommands.Find;
			if (strVerb == PackedStringTable.ReadPackedString(1678)) return ShellCommands.Print;

			if (strVerb == PackedStringTable.ReadPackedString(1467)) return ShellCommands.Rename;
			
			return ShellCommands.Unknown;
		}
		/// <summary>
		/// Whatever InfoTip holds after the handlers run is returned as the text to show.
		/// </summary>
		internal string RaiseGetInfoTip(IntPtr pidlChild, string strOriginalToolTipText) {
			LogicNP.FolderViewControl.FOVTreeNode fn = new LogicNP.FolderViewControl.FOVTreeNode(this, pidlChild);
			GetInfoTipEventArgs e = new GetInfoTipEventArgs(fn, strOriginalToolTipText);

			if (getInfoTipEvent != null) getInfoTipEvent(this, e);

			return e.InfoTip;
		}
		#endregion

		#region Drag and Drop Event Raising Methods
		/// <summary>
		/// Handlers may change Effects, which is written back through dwEffect. The return value is
		/// e.Cancel, so true means the drag was cancelled; RaiseBeforeShellCommandExecute uses the
		/// opposite sense.
		/// </summary>
		internal bool RaiseDragStart(FOVDataObject dvDataObject, ref uint dwEffect, int iReason, IntPtr ptrNMTreeView) {
			LogicNP.FolderViewControl.FOVTreeNode fn = new LogicNP.FolderViewControl.FOVTreeNode(this, ptrNMTreeView);
			FolderViewDragStartEventArgs e = new FolderViewDragStartEventArgs(dvDataObject, (DragDropEffects)dwEffect, iReason, fn);

			if (dragStartEvent != null) dragStartEvent(this, e);

			dwEffect = (uint)e.Effects;
			return e.Cancel;
		}
		
		internal void RaiseDragOver(FOVDataObject dataObject, ref uint dwEffect, uint grfKeyState, int iLowWord, int iHighWord, IntPtr ptrTreeView) {
			LogicNP.FolderViewControl.FOVTreeNode fn = null;
			// A zero pointer means there is no tree item to report, so handlers receive a null
			// node.
			if (ptrTreeView != IntPtr.Zero) fn = new LogicNP.FolderViewControl.FOVTreeNode(this, ptrTreeView);
			FolderViewDragOverEventArgs e = new FolderViewDragOverEventArgs(dataObject, (DragDropEffects)dwEffect, (int)grfKeyState, iLowWord, iHighWord, fn);

			if (dragOverEvent != null) dragOverEvent(this, e);
			
			dwEffect = (uint)e.Effects;
		}

		/// <summary>
		/// The effect written back comes from e.Effect, not Effects. The return value tells the
		/// caller whether to go on with the default shell drop action.
		/// </summary>
		internal bool RaiseDragDrop(FOVDataObject dataObject, ref uint dwEffect, uint grfKeyState, int iLowWord, int iHighWord, IntPtr ptrTreeView) {
			LogicNP.FolderViewControl.FOVTreeNode fn = null;
			if (ptrTreeView != IntPtr.Zero) fn = new LogicNP.FolderViewControl.FOVTreeNode(this, ptrTreeView);
			FolderViewDragDropEventArgs e = new FolderViewDragDropEventArgs(dataObject, (DragDropEffects)dwEffect, (int)grfKeyState, iLowWord, iHighWord, fn);

			if (dragDropEvent != null) dragDropEvent(this, e);
			
			dwEffect = (uint)e.Effect;
			return e.DoDefaultShellDropAction;
		}
		#endregion

		#region Selection event raising methods
		private void RaiseAfterSelect(IntPtr treeItem) {
			LogicNP.FolderViewControl.FOVTreeNode fn = new LogicNP.FolderViewControl.FOVTreeNode(this, treeItem);
			FolderViewEventArgs e = new FolderViewEventArgs(fn);

			if (afterSelectEvent != null) afterSelectEvent(this, e);
		}
		private void RaiseBeforeSelect(IntPtr treeItem) {
			LogicNP.FolderViewControl.FOVTreeNode fn = new LogicNP.FolderViewControl.FOVTreeNode(this, treeItem);
			FolderViewEventArgs e = new FolderViewEventArgs(fn);

			if (beforeSelectEvent != null) beforeSelectEvent(this, e);
		}
		#endregion
		#region Manage NodeChecking
		/// <summary>
		/// Walks all descendants depth-first and writes state-image index 2 when bChecked is true,
		/// otherwise index 1. Each child is updated before its own children are visited.
		/// </summary>
		private void SetChildrenCheck(IntPtr treeItem, bool bChecked) {
			IntPtr child = this.GetChildItem(treeItem);

			while (child != IntPtr.Zero) {
				this.SendTreeItemStyle(child, NativeMethods.IndexToStateImageMask((bChecked) ? 2 : 1), 0xF000);

				this.SetChildrenCheck(child, bChecked);
				child = GetItemRelative(child, 1u);
			}
		}
		/// <summary>
		/// Makes two passes over the direct children. The first stops at the first child that is
		/// not Virtual; the second stops at the first child that is neither Unchecked nor Dimmed.
		/// Both passes failing gives SomeChecked. Since there is at least one child, both cannot
		/// succeed at once.
		/// </summary>
		internal ChildrenCheckState GetChildrenCheckState(IntPtr shellItem) {
			if (this.GetChildItem(shellItem) == IntPtr.Zero) return ChildrenCheckState.NoChildren;
			
			IntPtr hChildShellItem = IntPtr.Zero;
			bool bAllChecked = true;

			// Check for ALL Checked
			hChildShellItem = this.GetChildItem(shellItem);
			while (hChildShellItem != IntPtr.Zero) {
				// The 0xF000 mask keeps bits 12 to 15, and shifting right by 12 turns them into an
				// index from 0 to 15. For example, 0x2000 gives 2.
				int imageIndex = this.GetItemStateFlags(hChildShellItem, 0xF000);
				NodeCheckStates checkState = (NodeCheckStates)(imageIndex >> 12);

				if (checkState != NodeCheckStates.Checked) {
					bAllChecked = false;
					break;
				}
				
				hChildShellItem = this.GetNextSiblingItem(hChildShellItem);
			}

			bool bAllUnchecked = true;
			
			// Check for ALL Not Checked
			hChildShellItem = this.GetChildItem(shellItem);
			while (hChildShellItem != IntPtr.Zero) {
				int imageIndex = this.GetItemStateFlags(hChildShellItem, 0xF000);
				NodeCheckStates checkState = (NodeCheckStates)(imageIndex >> 12);

				if (checkState != NodeCheckStates.UnChecked && checkState != NodeCheckStates.NoCheckBoxes) {
					bAllUnchecked = false;
					break;
				}
				
				hChildShellItem = this.GetNextSiblingItem(hChildShellItem);
			}

			if (!bAllChecked && !bAllUnchecked) return ChildrenCheckState.SomeChecked;
			
			// At this point we know that ALL are checked, or that NONE are checked

			if (bAllChecked) return ChildrenCheckState.AllChecked;
			if (bAllUnchecked) return ChildrenCheckState.AllUnchecked;

			// We should never get here, but for the sake of sanity...
			return ChildrenCheckState.AllUnchecked;
		}
		/// <summary>
		/// Recomputes one item's check state from its direct children, writes it back only if it
		/// changed, and then raises QueryNodeCheckState for the item.
		/// </summary>
		internal void UpdateParentCheckState(IntPtr shellItem) {
			// Make sure that the node has a state image
			NodeCheckStates itemChecked = (NodeCheckStates)(this.GetItemStateFlags(shellItem, 0xF000) >> 12);
			// A zero state-image index means the item has no check image, so it is left alone and
			// no event is raised.
			if (itemChecked == default(NodeCheckStates)) return;
			
			ChildrenCheckState childrenCheck = this.GetChildrenCheckState(shellItem);
			NodeCheckStates newCheckState = itemChecked;

			// Adjust the checkstate based on our children Checked State
			if (childrenCheck == ChildrenCheckState.NoChildren) {
				// With no children, Physical falls back to Virtual and Mixed falls back to
				// Unchecked.
				if (itemChecked == NodeCheckStates.SelfAndChildChecked)
					newCheckState = NodeCheckStates.Checked;
				else if (itemChecked == NodeCheckStates.ChildChecked)
					newCheckState = NodeCheckStates.UnChecked;
			} else if (itemChecked == NodeCheckStates.Checked) {
				if (childrenCheck != default(ChildrenCheckState))
					newCheckState = NodeCheckStates.SelfAndChildChecked;
			} else if (itemChecked == NodeCheckStates.UnChecked) {
				if (childrenCheck != ChildrenCheckState.AllUnchecked)
					newCheckState = NodeCheckStates.ChildChecked;
			} else if (itemChecked == NodeCheckStates.ChildChecked) {
				if (childrenCheck == ChildrenCheckState.AllUnchecked)
					newCheckState = NodeCheckStates.UnChecked;
			} else if (itemChecked == NodeCheckStates.SelfAndChildChecked && childrenCheck == default(ChildrenCheckState)) {
				newCheckState = NodeCheckStates.Checked;
			}

			// Set the new state, if the item state has changed
			if (newCheckState != itemChecked)
				this.SendTreeItemStyle(shellItem, NativeMethods.IndexToStateImageMask((int)newCheckState), 0xF000);

			this.RaiseQueryNodeCheckState(shellItem);
		}
		public event FolderViewEventHandler QueryNodeCheckState {
			// Synchronized accessors lock on the control instance, so adding and removing handlers
			// from different threads do not interfere.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				queryNodeCheckStateEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				queryNodeCheckStateEvent -= value;
			}
		}
		internal void RaiseQueryNodeCheckState(IntPtr shellItem) {
			LogicNP.FolderViewControl.FOVTreeNode fn = new FOVTreeNode(this, shellItem);
			FolderViewEventArgs e = new FolderViewEventArgs(fn);
			
			if (this.queryNodeCheckStateEvent != null) this.queryNodeCheckStateEvent(this, e);
		}

		/// <summary>
		/// Sets, clears or toggles the checkstate of a treenode item, either cascading the new checkstate to all descendant nodes
		/// or updating the node from its children, and then updates the checkstates of all ancestor nodes.
		/// </summary>
		/// <param name="shellItem">Identifies the node to set the new checkstate on.</param>
		/// <param name="newState">New node checkstate for the specified node.</param>
		internal bool SetNodeCheckState(IntPtr shellItem, ItemState newState) {
			// A zero handle is the only case that returns false; every other path returns true.
			if (shellItem == IntPtr.Zero) return false;
			
			NodeCheckStates checkState = (NodeCheckStates)(this.GetItemStateFlags(shellItem, 0xF000) >> 12);
			// The default ItemState means check and Active means uncheck, and both return early if
			// the item is already in that group. Pending toggles between the groups. Closed only
			// recomputes the item from its children. Any other value rewrites the current state
			// unchanged.
			if (newState == default(ItemState)) {
				// If already checked, then skip the redundant processing
				if (checkState == NodeCheckStates.Checked || checkState == NodeCheckStates.SelfAndChildChecked)
					return true;

				checkState = NodeCheckStates.Checked;
			} else if (newState == ItemState.Active) {
				// If already unchecked, then skip the redundant processing
				if (checkState == NodeCheckStates.UnChecked || checkState == NodeCheckStates.ChildChecked)
					return true;

				checkState = NodeCheckStates.UnChecked;
			} else if (newState == ItemState.Pending) {
				if (checkState == NodeCheckStates.UnChecked || checkState == NodeCheckStates.ChildChecked)
					checkState = NodeCheckStates.Checked;
				else if (checkState == NodeCheckStates.Checked || checkState == NodeCheckStates.SelfAndChildChecked)
					checkState = NodeCheckStates.UnChecked;
			} else if (newState == ItemState.Closed) {
				UpdateParentCheckState(shellItem);
				return true;
			}

			// Update the new check state
			this.SendTreeItemStyle(shellItem, NativeMethods.IndexToStateImageMask((int)checkState), 0xF000);
						
			// With propagation on, the new state is pushed down to all descendants. Otherwise the
			// item itself is adjusted to agree with its children.
			if (checkPropagation) {
				SetChildrenCheck(shellItem, checkState == NodeCheckStates.Checked);
			} else {
				UpdateParentCheckState(shellItem);
			}

			// Every ancestor up to the root is recomputed, so parents reflect the change below
			// them.
			while ((shellItem = GetParentItem(shellItem)) != IntPtr.Zero)
				UpdateParentCheckState(shellItem);

			return true;
		}


		#endregion
		#region Mouse Handling
		/// <summary>
		/// Any hit bit in 70 first simulates a left button press at the point. A hit on bit 64
		/// gives handlers a chance to take over through RaiseNodeBeforeExpand; if none does, the
		/// check is toggled and selection is raised. The method returns false in that case and true
		/// otherwise.
		/// </summary>
		private bool HandleNodeAttributes(uint dwKeyState, DragPoint point) {
			uint hitFlags = 0u;
			IntPtr hitItem = HitTest(point, ref hitFlags);
			if ((hitFlags & 70u) != 0u)
				SimulateMouseDown((int)MouseButtons.Left, point.X, point.Y);

			if ((hitFlags & 64u) != 0u) {
				bool handled = RaiseNodeBeforeExpand(hitItem);
				if (!handled) {
					SetNodeCheckState(hitItem, ItemState.Pending);
					RaiseNodeSelected(hitItem);
				}
				return false;
			}

			return true;
		}
		private void DeleteNodeHandle(uint dwKeyState, DragPoint point) {
			PointerRecord hitInfo = default(PointerRecord);
			hitInfo.Reference = point;
			HitTest(ref hitInfo);

			// Only a hit on bit 64 completes the simulated press with a button release and a
			// click.
			if ((hitInfo.Index & 64) != 0) {
				SimulateMouseUp((int)MouseButtons.Left, point.X, point.Y);
				SimulateClick();
			}
		}
		#endregion
		#region Refreshing Nodes
		/// <summary>
		/// An empty record yields a zero pidl with depth 0. Otherwise the depth is the number of
		/// items in the record's full pidl.
		/// </summary>
		private unsafe NodeEntry CreateNodeEntry(NodeRecord* record, IntPtr handle) {
			if (IsEmptyItem(record))
				return new NodeEntry(IntPtr.Zero, 0, handle);

			return new NodeEntry(record->lpifq, Helper.GetItemIDCount(record->lpifq), handle);
		}
		/// <summary>
		/// Returns 0 after refreshing the whole tree when the pidl has no items, and returns 1
		/// otherwise.
		/// </summary>
		internal unsafe int CollectAffectedNodes(IntPtr pidl) {
			int depth = Helper.GetItemIDCount(pidl);
			IntPtr lastItem = IntPtr.Zero;
			IntPtr parentPidl = IntPtr.Zero;
			IShellFolder parentFolder = null;

			try {
				if (depth == 0) {
					RefreshBranch(GetRootItem());
					return 0;
				}

				// A one-item pidl has the root folder as its parent. A longer pidl is split into
				// an allocated parent pidl, which is freed in finally, and a last item relative to
				// the bound parent folder.
				if (depth == 1) {
					lastItem = pidl;
					parentPidl = NativeMethods.NullHandle;
					parentFolder = RootFolder2;
				} else {
					Helper.SplitItemID(ref parentPidl, ref lastItem, pidl, PidlAllocator);
					Helper.BindToObject(RootFolder2, parentPidl, NativeMethods.NullHandle, ref NativeMethods.IID_IShellFolder, out parentFolder);
				}

				// Handles are gathered first and refreshed afterwards, so refreshing does not
				// change nodeHandles while it is being enumerated.
				ArrayList affected = new ArrayList(5);

				// Items that show the changed item itself
				foreach (IntPtr handle in nodeHandles.Keys) {
					NodeRecord* record = (NodeRecord*)GetItemParam(handle).ToPointer();
					if (record == null || IsPlaceholderItem(record))
						continue;

					NodeEntry entry = CreateNodeEntry(record, handle);
					if (RootFolder2.CompareIDs(0, pidl, entry.pidl) == 0)
						affected.Add(handle);
				}

				foreach (IntPtr handle in affected)
					TraverseNodes(handle);
				affected.Clear();

				// Items that show the changed item, or a child item of it below its parent folder
				foreach (IntPtr handle in nodeHandles.Keys) {
					NodeRecord* record = (NodeRecord*)GetItemParam(handle).ToPointer();
					if (record == null || IsPlaceholderItem(record))
						continue;

					NodeEntry entry = CreateNodeEntry(record, handle);
					if (RootFolder2.CompareIDs(0, pidl, entry.pidl) == 0) {
						affected.Add(handle);
						continue;
					}

					if (entry.level + 1 != depth)
						continue;

					// An entry with no pidl counts as the parent folder only when no starting pidl
					// handle is set.
					bool isParentFolder = (entry.pidl == IntPtr.Zero && StartingPidlHandle == IntPtr.Zero) || RootFolder2.CompareIDs(0, parentPidl, entry.pidl) == 0;
					if (!isParentFolder)
						continue;

					IntPtr child = GetChildItem(entry.item);
					while (child != NativeMethods.NullHandle) {
						NodeRecord* childRecord = (NodeRecord*)GetItemParam(child).ToPointer();
						if (childRecord != null && !IsPlaceholderItem(childRecord) && parentFolder.CompareIDs(0, lastItem, childRecord->lpi) == 0)
							break;

						child = GetNextSiblingItem(child);
					}

					// The matched child is refreshed only when it has no child items of its own.
					if (child != IntPtr.Zero && GetChildItem(child) == IntPtr.Zero)
						affected.Add(child);
				}

				foreach (IntPtr handle in affected)
					TraverseNodes(handle);
			} finally {
				parentFolder = null;
				if (parentPidl != IntPtr.Zero)
					PidlAllocator.Free(parentPidl);
			}

			return 1;
		}
		#endregion
	}
	#endregion
}
