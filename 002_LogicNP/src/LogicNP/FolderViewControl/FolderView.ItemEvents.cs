/*
 * Implements keyboard handling, native tree-view notification handlers and timer callbacks for a
 * folder tree whose items each carry a native NodeRecord holding a PIDL and a shell-folder
 * pointer. Small wrappers send tree messages or start and stop window timers, and they return zero
 * until the window handle exists. Notification handlers raise cancellable events first and act
 * only when no handler cancels. Drag handling starts window timers 1, 2 and 3, and
 * ProcessCustomMessage later consumes them to report a delayed change, auto-scroll near the edges,
 * or expand the hovered node.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Interop;

namespace LogicNP.FolderViewControl {
	public partial class FolderView : Control
	{
		protected override unsafe void OnKeyDown(KeyEventArgs e)
		{
			// Alt combinations go straight to the base handler, so none of the shortcuts below
			// fire while Alt is held.
			if (e.Alt)
			{
				base.OnKeyDown (e);
				return;
			}

			// Space raises the before-expand event first; unless a handler cancels, the selected
			// item's check state becomes Pending. This path returns without calling the base
			// handler.
			if (e.KeyCode == Keys.Space && hasFocusPending)
			{
				bool flag = false;
				IntPtr node = this.GetSelectedItem();
				flag = this.RaiseNodeBeforeExpand(node);
				if (!flag)
				{
					this.SetNodeCheckState(this.GetSelectedItem(), ItemState.Pending);
					this.RaiseNodeSelected(node);
				}
				return;
			}

			if (AllowEnterRename)
			{
				NodeRecord* tvi = (NodeRecord*) this.GetItemParam(this.GetSelectedItem()).ToPointer();
				// A placeholder item only accepts F2 rename, and that rename skips the
				// before-command event.
				if (IsPlaceholderItem(tvi))
				{
					if (e.KeyCode == Keys.F2)
					{
						NativeMethods.SetFocus(this.Handle);
						this.EditLabel(this.GetSelectedItem());
					}
				}
				else
				{
					// check for paste
					if ((e.KeyValue == (int)Keys.V || e.KeyValue == 'v') && NativeMethods.GetKeyState((int)Keys.ControlKey) < 0 && this.RaiseBeforeShellCommandExecute(PackedStringTable.ReadPackedString(1427), this.GetSelectedItem())) this.ProcessSelectionCommand(5);
					// Paste, delete and copy are separate if statements, so each one is tested on
					// every key press, while cut, F2 and F5 form one else-if chain. GetKeyState
					// returns a negative value while Ctrl is held down.
					if (e.KeyCode == Keys.Delete && this.RaiseBeforeShellCommandExecute(PackedStringTable.ReadPackedString(1438), this.GetSelectedItem())) this.ProcessSelectionCommand(6);
					// check for copy
					if ((e.KeyValue == (int)Keys.C || e.KeyValue == 'c') && NativeMethods.GetKeyState((int)Keys.ControlKey) < 0 && this.RaiseBeforeShellCommandExecute(PackedStringTable.ReadPackedString(1451), this.GetSelectedItem())) this.ProcessSelectionCommand(4);
					// check for cut
					if ((e.KeyValue == (int)Keys.X || e.KeyValue == 'x') && NativeMethods.GetKeyState((int)Keys.ControlKey) < 0)
					{
						if (this.RaiseBeforeShellCommandExecute(PackedStringTable.ReadPackedString(1460), this.GetSelectedItem())) this.ProcessSelectionCommand(3);
					}
					// check for rename node (F2)
					else if (e.KeyCode == Keys.F2)
					{
						if (this.RaiseBeforeShellCommandExecute(PackedStringTable.ReadPackedString(1467), this.GetSelectedItem()))
						{
							NativeMethods.SetFocus(this.Handle);
							this.EditLabel(this.GetSelectedItem());
						}
					}
					else if (e.KeyCode == Keys.F5)
					{
						// F5 refreshes without raising the before-command event.
						this.RefreshView();
					}
				}
			}

			base.OnKeyDown (e);
		}
		
		/// <summary>
		/// Returns the item shown just above node: the deepest last descendant of its previous
		/// sibling, or its parent when node is the first child. For example, with children A and B
		/// under P, B yields A's last descendant (or A itself) and A yields P.
		/// </summary>
		internal IntPtr ResolveItemHandle(IntPtr node)
		{
			IntPtr retNode = this.GetPreviousSiblingItem(node);
			
			if (retNode == IntPtr.Zero)
				retNode = GetParentItem(node);
			else
				retNode = GetLastDescendant(retNode);

			return retNode;
		}

		/// <summary>
		/// Returns true only when the attributes include Folder, CanMoniker and FileSys, compressed
		/// folders are supported, and ZipFoldersAllowed is set. Every other combination returns
		/// false.
		/// </summary>
		internal bool IsShellOnlyFolder(NodeAttributes Attr)
		{
			if ((Attr & NodeAttributes.Folder) != 0)
				if ((Attr & NodeAttributes.CanMoniker) != 0 && (Attr & NodeAttributes.FileSys) != 0)
					if (NativeMethods.SupportsCompressedFolders())
					{
						if (ZipFoldersAllowed) 
							return true;
						else
							return false;
					}
			return false;
		}
		
		/// <summary>
		/// Any folder counts as expandable except one matching the compressed-folder test while
		/// ZipFoldersAllowed is off. Non-folders are never expandable.
		/// </summary>
		internal bool HasExpandableChildren(NodeAttributes Attr)
		{
			if ((Attr & NodeAttributes.Folder) != 0)
			{
				if ((Attr & NodeAttributes.CanMoniker) != 0 && (Attr & NodeAttributes.FileSys) != 0 && NativeMethods.SupportsCompressedFolders())
				{
					if (ZipFoldersAllowed) 
						return true;
					else
						return false;
				}
				return (true);
			}
			else
				return (false);
		}
		
		/// <summary>
		/// The cache key is the system image index, so each icon is copied into the custom list
		/// only once. ImageList_AddIcon keeps its own copy, which is why the extracted icon can be
		/// destroyed right after it is added.
		/// </summary>
		internal int GetCachedImageIndex(int SystemImageList)
		{
			if (this.iconCache.ContainsKey(SystemImageList)) return (int)this.iconCache[SystemImageList];
			
			IntPtr hIcon = NativeMethods.ImageList_GetIcon(this.rootPidl, SystemImageList, 0);
			int index = NativeMethods.ImageList_AddIcon(this.CustomIconListHandle, hIcon);
			int ret = NativeMethods.DestroyIcon(hIcon);
			this.iconCache[SystemImageList] = index;
			return index;
		}
		
		/// <summary>
		/// With visual styles on, every attribute set passes. Without them, the result is true only
		/// if at least one bit is shared with shellNodeAttributes.
		/// </summary>
		internal bool HasDisplayAttribute(NodeAttributes Attr)
		{
			if (usesVisualStyles == false)
			{
				if ((Attr & shellNodeAttributes) != 0)
					return (true);
				else
					return (false);
			}
			else
				return (true);
		}

		/// <summary>
		/// These navigation helpers all send the same message and differ only in the flag in
		/// wParam.
		/// </summary>
		internal IntPtr GetChildItem(IntPtr Node)
		{
			if (this.IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 4362, (IntPtr)4, Node);
			else
				return(IntPtr.Zero);
		}

		internal IntPtr GetParentItem(IntPtr Node)
		{
			if (this.IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 4362, (IntPtr)3, Node);
			else
				return(IntPtr.Zero);
		}

		internal IntPtr GetFirstVisibleItem()
		{
			if (this.IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 4362, (IntPtr)5, IntPtr.Zero);
			else
				return(IntPtr.Zero);
		}

		internal IntPtr GetNextVisibleItem(IntPtr Node)
		{
			if (this.IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 4362, (IntPtr)6, Node);
			else
				return(IntPtr.Zero);
		}

		internal IntPtr GetPreviousVisibleItem(IntPtr Node)
		{
			if (this.IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 4362, (IntPtr)7, Node);
			else
				return(IntPtr.Zero);
		}

		/// <summary>
		/// Both attribute sets are reset on every call. Share is hidden only when subfolder queries
		/// are off and the item's parsing name starts with a fixed prefix.
		/// </summary>
		private void ReadNodeAttributes(IntPtr pidl)
		{
			hiddenNodeAttributes = NodeAttributes.None;
			defaultNodeAttributes = NodeAttributes.Ghosted | NodeAttributes.Link | NodeAttributes.Share |
				NodeAttributes.FilesysAncestor | NodeAttributes.Folder |
				NodeAttributes.FileSys | NodeAttributes.CanMoniker;
		
			if (!SubFolderQueryEnabled)
				if (pidl != IntPtr.Zero)
				{
					string parseTest = utilities.GetDisplayNameFromPIDL(new PIDL(pidl), DisplayNameFlags.ForParsing);
					if (parseTest != null)
						if (parseTest.StartsWith(PackedStringTable.ReadPackedString(1480)))
							hiddenNodeAttributes = NodeAttributes.Share;
				}
		}
		
		internal unsafe void HandleNodeExpanding(FrameDescriptor* pnm, ref IntPtr result)
		{
			bool cancel = false;
			// The result stays 1 if a handler cancels, and it is set to 0 only after the children
			// have been handled.
			result = new IntPtr(1);

			if (pnm->Id == 2)
				cancel = RaiseNodeBeforeCollapse(pnm->Target.ItemHandle);
			else
				cancel = RaiseNodeBeforeSelect(pnm->Target.ItemHandle);

			if (cancel)
				return;

			NodeRecord* ri;
			IShellFolder folder = null;
			ri = (NodeRecord*) pnm->Target.Param.ToPointer();

			if (!IsPlaceholderItem(ri))
			{
				// When state bit 128 is set, the children are rebuilt. Otherwise they are loaded
				// only when the item has no child yet, which makes the first expansion the point
				// where a folder is enumerated.
				if ((pnm->Target.State & 128) != 0)
					TraverseNodes(pnm->Target.ItemHandle);
				else if (GetChildItem(pnm->Target.ItemHandle) == IntPtr.Zero)
					if (NativeMethods.Succeeded(Helper.BindToObject(RootFolder2, ri->lpifq, IntPtr.Zero, ref NativeMethods.IID_IShellFolder, out folder)))
						PopulateChildren(folder, ri->lpifq, pnm->Target.ItemHandle);
			}

			result = IntPtr.Zero;

			if (pnm->Id == 2)
			{
				RaiseNodeActivated(pnm->Target.ItemHandle);
				return;
			}
			RaiseNodeDoubleClicked(pnm->Target.ItemHandle);
		}

		internal unsafe void HandleItemSelection(ColorFormat* pnm, ref IntPtr result)
		{
			DragPoint pt = default(DragPoint);
			NativeMethods.GetCursorPos(ref pt);
			NativeMethods.ScreenToClient(Handle, ref pt);
			// A click and a mouse-up are simulated at the cursor position before hit testing, so
			// the tree reacts as if the pointer had been released there.
			SimulateClick();
			SimulateMouseUp(2097152, pt.X, pt.Y);

			NodeRecord* ri;
			PointerRecord hitTest = default(PointerRecord);
			TreeItem item = default(TreeItem);
			result = new IntPtr(1);
			hitTest.Reference = pt;
			HitTest(ref hitTest);

			if ((hitTest.Index & 6) != 0)
			{
				// The point is converted back to screen coordinates because the context menu is
				// placed in screen space.
				NativeMethods.ClientToScreen(Handle, ref pt);
				item.Mask = 4;
				item.ItemHandle = hitTest.Cursor;
				if (SendTreeViewMessage(ref item) == IntPtr.Zero) return;
				if (RaiseNodeBeforeDelete(hitTest.Cursor)) return;
				if (!showCheckboxes) return;

				ri = (NodeRecord*) item.Param.ToPointer();
				// An empty item shows RootFolder2's menu with no child PIDL, and a placeholder
				// shows a menu with no folder. A normal item uses its parent folder plus its last
				// PIDL segment, and that folder is released once the menu closes.
				if (IsEmptyItem(ri))
					ShowContextMenu(RootFolder2, IntPtr.Zero, ref pt, hitTest.Cursor);
				else if (IsPlaceholderItem(ri))
					ShowContextMenu(null, IntPtr.Zero, ref pt, hitTest.Cursor);
				else
				{
					IntPtr pidlLast = IntPtr.Zero;
					IShellFolder parentFolder = Helper.ExtractFolder(ref pidlLast, ri->lpifq);
					ShowContextMenu(parentFolder, pidlLast, ref pt, hitTest.Cursor);
					Helper.ReleaseComObject(parentFolder);
					parentFolder = null;
				}
			}
			result = new IntPtr(1);
		}

		/// <summary>
		/// Runs once for each deleted tree item. It frees the item's PIDL and its NodeRecord and
		/// then drops the handle from both lookup tables, so the record must not be read
		/// afterwards.
		/// </summary>
		internal unsafe void ReleaseItemNode(FrameDescriptor* pnm, ref IntPtr result)
		{
			RaiseNodeHovered(pnm->Source.ItemHandle);

			NodeRecord* ri = (NodeRecord*) pnm->Source.Param.ToPointer();
			if (ri != null)
				if (ri->lpifq != IntPtr.Zero)
					PidlAllocator.Free(ri->lpifq);
			Marshal.FreeCoTaskMem(new IntPtr(ri));

			nodeCache.Remove(pnm->Source.ItemHandle);
			nodeHandles.Remove(pnm->Source.ItemHandle);
			result = IntPtr.Zero;
		}

		/// <summary>
		/// The result is written only on cancel, so the caller's value stays as it was when the
		/// rename is allowed.
		/// </summary>
		internal unsafe void HandleBeforeSelect(FrameDescriptor* pnm, ref IntPtr result)
		{
			bool cancel = false;
			cancel = RaiseNodeBeforeRename(pnm->Target.ItemHandle);
			if (cancel)
				result = new IntPtr(1);
		}

		/// <summary>
		/// Stops the window timer with this id through KillTimer.
		/// </summary>
		internal int KillTimer(IntPtr timerId)
		{
			if (this.IsHandleCreated)
				return NativeMethods.KillTimer(Handle, timerId);
			else
				return 0;
		}

		/// <summary>
		/// Starts or restarts the window timer with this id through SetTimer.
		/// </summary>
		internal IntPtr SetTimer(IntPtr timerId, int interval)
		{
			if (this.IsHandleCreated)
				return NativeMethods.SetTimer(Handle, timerId, interval, IntPtr.Zero);
			else
				return(IntPtr.Zero);
		}

		internal unsafe void HandleDragSelection(FrameDescriptor* pnm, ref IntPtr result)
		{
			// hostWindowHandle holds the source item only while this handler runs.
			hostWindowHandle = pnm->Source.ItemHandle;

			// When bit 2 of Id is set, timer 1 is killed and started again instead of reporting at
			// once. A burst of such notifications within refreshIntervalMs therefore produces a
			// single report when timer 1 fires.
			if ((pnm->Id & 2) != 0)
			{
				if (changeTimerId != IntPtr.Zero)
					KillTimer(changeTimerId);
				else
					changeTimerId = new IntPtr(1);
				SetTimer(changeTimerId, refreshIntervalMs);
			}
			else
			{
				NodeRecord* ri = (NodeRecord*) pnm->Target.Param.ToPointer();
				RaiseNodeChanged(pnm->Target.ItemHandle, ri->lpifq, IsItemExpanded(pnm->Target.ItemHandle), !IsPlaceholderItem(ri) && !IsSettingPidls);
			}

			hostWindowHandle = IntPtr.Zero;
			result = IntPtr.Zero;
		}

		/// <summary>
		/// Both checks require a zero PIDL. An item is empty when it also has no shell-folder
		/// pointer and a placeholder when it has one, so the two can never both be true.
		/// </summary>
		internal static unsafe bool IsEmptyItem(NodeRecord* ri)
		{
			if (ri->hItem == IntPtr.Zero)
				return ri->lpifq == IntPtr.Zero;
			return false;
		}

		internal static unsafe bool IsPlaceholderItem(NodeRecord* ri)
		{
			if (ri->hItem != IntPtr.Zero)
				return ri->lpifq == IntPtr.Zero;
			return false;
		}

		internal IntPtr GetEditControl()
		{
			if (this.IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 4367, IntPtr.Zero, IntPtr.Zero);
			else
				return(IntPtr.Zero);
		}

		/// <summary>
		/// The value is dropped when no label edit box exists.
		/// </summary>
		internal void ForwardToEditControl(IntPtr value)
		{
			IntPtr hwndEdit = GetEditControl();
			if (hwndEdit != IntPtr.Zero)
			{
				NativeMethods.SendToWindow(hwndEdit, value);
			}
		}

		private unsafe void ProcessCustomMessage(ref Message m)
		{
			base.WndProc(ref m);

			int timerId = (int)m.WParam;
			if (timerId == 1)
			{
				// Timer 1 fires once: it stops itself and clears changeTimerId so the next drag
				// notification starts it again.
				KillTimer((IntPtr)timerId);
				changeTimerId = IntPtr.Zero;
				IntPtr node = GetSelectedItem();
				NodeRecord* ri = (NodeRecord*) GetItemParam(node).ToPointer();
				RaiseNodeChanged(node, ri->lpifq, IsItemExpanded(node), !IsPlaceholderItem(ri) && !IsSettingPidls);
				return;
			}

			if (timerId == 2)
			{
				DragPoint pt = default(DragPoint);
				NativeMethods.GetCursorPos(ref pt);
				NativeMethods.ScreenToClient(Handle, ref pt);
				NativeRect rect = default(NativeRect);
				NativeMethods.GetClientRect(Handle, ref rect);
				GetFirstVisibleItem();

				// Vertical edges are checked first, and each branch returns. At a corner the
				// vertical rule therefore wins, even when vertical auto-scroll is disabled. With
				// DefaultPadding 10 and a client height of 200, a cursor Y of 5 sends wParam 0 and
				// a Y of 195 sends 1.
				if (pt.Y < rect.Top + DefaultPadding)
				{
					if ((dragOverEffect & DragOverEffects.AutoScrollVertical) == 0)
						return;
					NativeMethods.SendMessage(Handle, 277, (IntPtr)0, IntPtr.Zero);
					return;
				}
				if (pt.Y > rect.Bottom - DefaultPadding)
				{
					if ((dragOverEffect & DragOverEffects.AutoScrollVertical) == 0)
						return;
					NativeMethods.SendMessage(Handle, 277, (IntPtr)1, IntPtr.Zero);
					return;
				}
				if (pt.X > rect.Right - DefaultPadding)
				{
					if ((dragOverEffect & DragOverEffects.AutoScrollHorizontal) == 0)
						return;
					NativeMethods.SendMessage(Handle, 276, (IntPtr)1, IntPtr.Zero);
					return;
				}
				if (pt.X < rect.Left + DefaultPadding && (dragOverEffect & DragOverEffects.AutoScrollHorizontal) != 0)
					NativeMethods.SendMessage(Handle, 276, (IntPtr)0, IntPtr.Zero);
				return;
			}

			if (timerId == 3)
			{
				// Timer 3 also fires once, then expands dragHoverItem if auto-expand of the hovered
				// node is enabled.
				KillTimer((IntPtr)3);
				if ((dragOverEffect & DragOverEffects.AutoExpandHoverNode) != 0)
					ExpandNode(dragHoverItem, 2);
			}
		}
	}
}
