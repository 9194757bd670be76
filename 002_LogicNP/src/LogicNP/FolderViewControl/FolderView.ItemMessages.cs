/*
 * Wraps a native tree-view window with shell-aware helpers. Thin wrappers send tree-view messages
 * to read items, walk between nodes, and select, insert and scroll nodes, and they return zero or
 * false while no window handle exists. LoadChildren rebuilds the whole tree from a starting shell
 * item identifier, and RefreshSelection keeps a copy of the selected node's full identifier across
 * that rebuild so it can select the node again. The icon helpers fill image and overlay fields
 * from the system image list, and they first try the columnSettings and activeItemContext objects
 * when those are set. All public SelectNode overloads call SelectNodeCore, and the Enter key is
 * routed to ProcessSelectionCommand.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using App.Interop;

namespace LogicNP.FolderViewControl
{
	/// <summary>
	/// FolderView is a WindowsFormsControl that makes it easy to embed Windows Explorer
	/// like browser in any Windows application.
	/// </summary>
	public partial class FolderView : Control
	{
		#region NativeFieldAccessors.
		/// <summary>
		/// The caller sets hItem and mask first, and TVM_GETITEM fills lParam in place; the result
		/// is the raw message result, or zero when no handle exists.
		/// </summary>
		internal IntPtr SendTreeViewMessage(ref TreeItem lParam)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, NativeMethods.TVM_GETITEM, IntPtr.Zero, ref lParam) : IntPtr.Zero;
		}		

		/// <summary>
		/// Only TVIF_CHILDREN is requested, so the result reflects the node's has-children flag
		/// (its expand button), not whether child nodes are inserted.
		/// </summary>
		bool HasItemState(IntPtr hNode)
		{
			TreeItem	tvitem = new TreeItem();
			tvitem.hItem = hNode;
			tvitem.mask = 64;	// TVIF_CHILDREN
			SendTreeViewMessage(ref tvitem);
			return tvitem.cChildren != 0;
		}

		/// <summary>
		/// n is passed as the TVGN relationship code in wParam; the fixed-code helpers below use
		/// the same message with 9, 1 and 2.
		/// </summary>
		internal IntPtr GetItemRelative(IntPtr hNode, uint n)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, 4362 /* TVM_GETNEXTITEM */, (IntPtr) n, hNode) : IntPtr.Zero;
		}

		internal IntPtr GetSelectedItem()
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, 4362 /* TVM_GETNEXTITEM */, (IntPtr) 9 /* TVGN_CARET */, IntPtr.Zero) : IntPtr.Zero;
		}

		internal IntPtr GetNextSiblingItem(IntPtr hNode)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, 4362 /* TVM_GETNEXTITEM */, (IntPtr) 1 /* TVGN_NEXT */, hNode) : IntPtr.Zero;
		}

		internal IntPtr GetPreviousSiblingItem(IntPtr hNode)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, 4362 /* TVM_GETNEXTITEM */, (IntPtr) 2 /* TVGN_PREVIOUS */, hNode) : IntPtr.Zero;
		}

		/// <summary>
		/// Yields true only for a nonzero message result, and false when no handle exists.
		/// </summary>
		internal bool EnsureItemVisible(IntPtr hNode)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, 4372 /* TVM_ENSUREVISIBLE */, IntPtr.Zero, hNode) != IntPtr.Zero : false;
		}

		internal bool SelectItem(IntPtr hNode, uint n)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, 4363 /* TVM_SELECTITEM */, (IntPtr) n, hNode) != IntPtr.Zero : false;
		}

		/// <summary>
		/// Rebuilds the tree with pidl as its root and always returns 1, even without a handle.
		/// When r is true, pidl replaces StartingPidlHandle and the old one is freed, so the
		/// control then owns pidl. RefreshSelection passes false because it hands in
		/// StartingPidlHandle itself.
		/// </summary>
		internal int LoadChildren(IntPtr pidl, bool r)
		{
			if (!IsHandleCreated) return 1;
			else if (pidl == NativeMethods.EmptyPidl) return LoadChildren();
			else
			{
				IShellFolder	folder;
				IntPtr			parentPidl  = IntPtr.Zero, chiPidl = IntPtr.Zero;
				// pidl is split into its parent folder and its child part; the clone lets both
				// parentPidl and the child be freed through PidlAllocator once PopulateRoot is
				// done.
				folder	= Helper.ExtractFolder(ref parentPidl, pidl);
				Helper.SplitItemID(ref parentPidl, ref chiPidl, pidl, PidlAllocator);
				chiPidl	= Helper.CopyITEMID(PidlAllocator, chiPidl);

				// Redraw stays off while every node is deleted and the root is inserted again, and
				// it is turned back on just before returning.
				CallBeginEndUpdate(0);
				DeleteAllItems();
				if (r) { PidlAllocator.Free(StartingPidlHandle); StartingPidlHandle = pidl;}

				ReadNodeAttributes(pidl);
				PopulateRoot(folder, parentPidl, chiPidl, NativeMethods.DefaultEnumFlags);
				Helper.ReleaseComObject(folder);
				folder = null;

				PidlAllocator.Free(parentPidl);
				PidlAllocator.Free(chiPidl);

				// Sets cChildren to 1 on the handle held in desktopPidl, so the root shows an
				// expand button before any of its children are enumerated.
				TreeItem	tvi = new TreeItem();
				tvi.hItem	 = desktopPidl;
				tvi.cChildren = 1;
				tvi.mask	 = 64;	// TVIF_CHILDREN
				SetItem(ref tvi);
				SelectNode(desktopPidl, 9);

				// PidlsHandle is the default starting node for the SelectNode overloads, so it
				// must point at the new root.
				PidlsHandle = PidlHandle = desktopPidl;
				ExpandNode(GetRootItem(), 2);

				// Listeners are told about the selection before redraw resumes.
				if (afterSelectHandler != null) afterSelectHandler(this, EventArgs.Empty);
				CallBeginEndUpdate(1);
				return 1;
			}			
		}

		/// <summary>
		/// stateMask limits which state bits the control reports; state starts at 0, so bits
		/// outside the mask read as zero. IsNonFileSystemItem uses mask 0xF000 and shifts the
		/// result by 12.
		/// </summary>
		internal int GetItemStateFlags(IntPtr hNode, int mask)
		{
			if (IsHandleCreated)
			{
				TreeItem tvis = new TreeItem();
				tvis.hItem = hNode;
				tvis.mask = 8;	// TVIF_STATE
				tvis.stateMask = mask;
				tvis.state = 0;
				NativeMethods.SendMessage(Handle, NativeMethods.TVM_GETITEM, IntPtr.Zero, ref tvis);
				return tvis.state;
			}
			else return 0;
		}

		/// <summary>
		/// lParam holds the node's NodeRecord pointer, which the unsafe callers cast back; zero
		/// when no handle exists.
		/// </summary>
		internal IntPtr GetItemParam(IntPtr hNode)
		{
			if (IsHandleCreated)
			{
				TreeItem tvi = new TreeItem();
				
				tvi.hItem = hNode;
				tvi.mask = 4;	// TVIF_PARAM

				NativeMethods.SendMessage(Handle, NativeMethods.TVM_GETITEM, IntPtr.Zero, ref tvi);
				return tvi.lParam;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Acts only on folders whose class identity equals ExpectedFolderClassId. It gets a
		/// drop-target view object, initializes it with a ShellEnumCallback bound to this control,
		/// and keeps it in comReferences so the wrapper stays referenced.
		/// </summary>
		internal void AttachShellObject(IShellFolder folder)
		{
			IClassIdentity identity = folder as IClassIdentity;
			if (identity != null)
			{
				Guid clsid;
				identity.GetIdentity(out clsid);
				if (clsid.Equals(NativeMethods.ExpectedFolderClassId))
				{
					IntPtr unknown = IntPtr.Zero;
					folder.CreateViewObject(Handle, ref NativeMethods.DropTargetInterfaceId, ref unknown);
					if (unknown != IntPtr.Zero)
					{
						IShellDropTarget target = Marshal.GetObjectForIUnknown(unknown) as IShellDropTarget;
						// GetObjectForIUnknown takes its own reference for the runtime wrapper, so
						// the reference returned by CreateViewObject is released at once.
						Marshal.Release(unknown);
						if (target != null)
						{
							NativeRect rect = new NativeRect();
							IntPtr result = IntPtr.Zero;
							ShellEnumState state = new ShellEnumState();
							ShellEnumCallback callback = new ShellEnumCallback(this);
							target.CreateViewWindow(IntPtr.Zero, ref state, callback, ref rect, ref result);
							comReferences.Add(target);
						}
					}
				}
			}
		}

		/// <summary>
		/// Makes two system icon lookups on the same pidl, normal and open; each system index is
		/// mapped through GetCachedImageIndex into the control's own image indices.
		/// </summary>
		internal void FillItemInfo(IntPtr pidl, ref TreeItem item)
		{
			int flags = 16393;	// SHGFI_SYSICONINDEX | SHGFI_PIDL | SHGFI_SMALLICON
			ShellFileInfo sfi = new ShellFileInfo();

			NativeMethods.SHGetFileInfo(pidl, 0, ref sfi, Marshal.SizeOf(sfi), flags);
			item.iImage = GetCachedImageIndex(sfi.iIcon);

			NativeMethods.SHGetFileInfo(pidl, 0, ref sfi, Marshal.SizeOf(sfi), flags | 2);	// SHGFI_OPENICON
			item.iSelectedImage = GetCachedImageIndex(sfi.iIcon);
		}

		internal IntPtr InsertItem(ref TreeViewInsertStruct lptvis)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, NativeMethods.TVM_INSERTITEM, IntPtr.Zero, ref lptvis) : IntPtr.Zero;
		}

		/// <summary>
		/// pIconLeft gets the normal icon and pIconRight the open icon; an item without the Folder
		/// attribute uses the normal icon for both. For FileSys items, columnSettings answers from
		/// the relative pidl (mode 2 normal, 1 open); otherwise SHGetFileInfo is called on the full
		/// pidl.
		/// </summary>
		private unsafe void LoadNodeAttributes(NodeRecord* lpi, NodeAttributes attribs, ref int pIconLeft, ref int pIconRight)
		{
			int test = 0;

			if (columnSettings != null)
			{
				if ((attribs & NodeAttributes.FileSys) != 0)
				{
					columnSettings.GetIconOf(lpi->lpi, 2, ref test);
					pIconLeft = GetCachedImageIndex(test);
					if ((attribs & NodeAttributes.Folder) == 0) pIconRight = pIconLeft;
					else
					{
						columnSettings.GetIconOf(lpi->lpi, 1, ref test);
						pIconRight = GetCachedImageIndex(test);
					}
					return;
				}
			}
			ShellFileInfo sfi = new ShellFileInfo();
			int flags = 16393;	// SHGFI_SYSICONINDEX | SHGFI_PIDL | SHGFI_SMALLICON
			NativeMethods.SHGetFileInfo(lpi->lpifq, 0, ref sfi, Marshal.SizeOf(sfi), flags);
			pIconLeft = GetCachedImageIndex(sfi.iIcon);
			if ((attribs & NodeAttributes.Folder) == 0)
			{
				pIconRight = pIconLeft;
				return;
			}

			NativeMethods.SHGetFileInfo(lpi->lpifq, 0, ref sfi, Marshal.SizeOf(sfi), flags | 2);	// SHGFI_OPENICON
			pIconRight = GetCachedImageIndex(sfi.iIcon);
		}

		/// <summary>
		/// activeItemContext takes precedence, and a nonzero return from its GetOverlayIndex leaves
		/// the item unchanged. Without it, the Link attribute wins over Share, and items with
		/// neither get no overlay.
		/// </summary>
		private unsafe void ApplyOverlayIcons(ref TreeItem item, NodeRecord* lpi, NodeAttributes attribs)
		{
			int overlay = 0;

			if (activeItemContext != null)
			{
				if (activeItemContext.GetOverlayIndex(lpi->lpi, out overlay) != 0) return;
				overlay = GetOverlayImageIndex(overlay);
			}
			else if ((attribs & NodeAttributes.Link) != 0) overlay = GetOverlayImageIndex(LinkOverlayIcon);
			else if ((attribs & NodeAttributes.Share) != 0) overlay = GetOverlayImageIndex(NotifyItemRemoved);
			else return;

			// The overlay index goes into the bits covered by 0xF00, and adding those bits to
			// stateMask makes the tree view apply them.
			item.state = item.state | NativeMethods.IndexToOverlayMask(overlay);
			item.stateMask = item.stateMask | 0xF00;	// TVIS_OVERLAYMASK
		}

		/// <summary>
		/// Steps in preorder: first child, else the next sibling of the node or of its nearest
		/// ancestor that has one; zero after the last node. With A holding children B and C, the
		/// step from C climbs to A and returns A's next sibling.
		/// </summary>
		internal IntPtr FindNextVisibleItem(IntPtr hNode)
		{
			IntPtr child = GetChildItem(hNode);
			if (child != IntPtr.Zero) return child;

			do
			{
				IntPtr sibling = GetNextSiblingItem(hNode);
				if (sibling != IntPtr.Zero) return sibling;
				hNode = GetParentItem(hNode);
			}
			while (hNode != IntPtr.Zero);

			return IntPtr.Zero;
		}

		/// <summary>
		/// Finds the last node in preorder. Zero starts at the last root sibling, and each level
		/// then moves to its last child. With root R holding X and Y, and Y holding Z, it returns
		/// Z.
		/// </summary>
		private IntPtr GetLastDescendant(IntPtr hNode)
		{
			if (hNode == IntPtr.Zero)
				for (IntPtr root = GetRootItem(); root != IntPtr.Zero; root = GetNextSiblingItem(root)) hNode = root;

			IntPtr child;
			while ((child = GetChildItem(hNode)) != IntPtr.Zero)
				for (; child != IntPtr.Zero; child = GetNextSiblingItem(child)) hNode = child;

			return hNode;
		}

		internal bool IsNonFileSystemItem(IntPtr nodeHandle)
		{
			// Bits 12 to 15 of the item state hold a NodeCheckStates; for example, state 0x2000
			// yields type 2.
			NodeCheckStates type = (NodeCheckStates)(GetItemStateFlags(nodeHandle, 0xF000) >> 12);
			return type == NodeCheckStates.Checked || type == NodeCheckStates.SelfAndChildChecked;
		}

		/// <summary>
		/// Copies the selected node's full pidl before the reload, because LoadChildren deletes
		/// every node and its record; the copy is used for reselection and freed afterwards. With
		/// no selection, SelectNodeCore gets an empty path and a zero pidl.
		/// </summary>
		private unsafe void RefreshSelection()
		{
			if (!IsHandleCreated) return;

			IntPtr selectedPidl = IntPtr.Zero;
			NodeRecord* record = null;
			IntPtr selected = GetSelectedItem();
			if (selected != IntPtr.Zero) record = (NodeRecord*)GetItemParam(selected).ToPointer();

			IntPtr unused = IntPtr.Zero;
			if (record != null && record->lpifq != IntPtr.Zero) selectedPidl = Helper.ConcatPidls(record->lpifq, IntPtr.Zero, ref unused);

			// IsSelecting covers the reload and the reselection, and the finally block clears it
			// even when either call throws.
			IsSelecting = true;
			try
			{
				LoadChildren(StartingPidlHandle, false);
				SelectNodeCore(string.Empty, selectedPidl, true, PidlsHandle, false);
			}
			finally
			{
				IsSelecting = false;
			}
			if (selectedPidl != IntPtr.Zero) PidlAllocator.Free(selectedPidl);
		}

		#endregion

		#region PublicMethodsAndConstructor
		/// <summary>
		/// Selects the node of the specified path.
		/// </summary>
		/// <param name="path">Location in the FolderView browser.</param>
		/// <param name="add">Whether the node is added to the selection.</param>
		public bool SelectNode(string path, bool add)
		{
			// EmptyPidl makes SelectNodeCore search by path, starting from PidlsHandle.
			return SelectNodeCore(path, NativeMethods.EmptyPidl, add, PidlsHandle, false);
		}

		/// <summary>
		/// Selects the node of the specified PIDL.
		/// </summary>
		public bool SelectNode(PIDL pidl, bool add)
		{
			// A null PIDL is rejected before pidl.lpi is read; the empty path makes the pidl the
			// search key.
			if (pidl == null) throw new ArgumentNullException(PackedStringTable.ReadPackedString(1397));
			return SelectNodeCore(string.Empty, pidl.lpi, add, PidlsHandle, false);
		}

		/// <summary>
		/// Selects the node of the specified path.
		/// </summary>
		public bool SelectNode(string path, bool add, bool fastMode)
		{
			return SelectNodeCore(path, NativeMethods.EmptyPidl, add, PidlsHandle, fastMode);
		}

		/// <summary>
		/// Selects the node of the specified path below the given root node.
		/// </summary>
		public bool SelectNode(string path, bool add, bool fastMode, FOVTreeNode root)
		{
			// The search starts at root.NodeHandle instead of PidlsHandle.
			return SelectNodeCore(path, NativeMethods.EmptyPidl, add, root.NodeHandle, fastMode);
		}

		/// <summary>
		/// Selects the node of the specified PIDL.
		/// </summary>
		public bool SelectNode(PIDL pidl, bool add, bool fastMode)
		{
			if (pidl == null) throw new ArgumentNullException(PackedStringTable.ReadPackedString(1397));
			return SelectNodeCore(string.Empty, pidl.lpi, add, PidlsHandle, fastMode);
		}

		/// <summary>
		/// Selects the node of the specified PIDL below the given root node.
		/// </summary>
		public bool SelectNode(PIDL pidl, bool add, bool fastMode, FOVTreeNode root)
		{
			if (pidl == null) throw new ArgumentNullException(PackedStringTable.ReadPackedString(1397));
			return SelectNodeCore(string.Empty, pidl.lpi, add, root.NodeHandle, fastMode);
		}

		[Obsolete("Use one of the other 'SelectNode' overloads which takes either a path or a PIDL as the parameter. See the documentation for more information on each overload.", false)]
		public bool SelectNode(string path, PIDL pidl, bool add)
		{
			// A null pidl falls back to EmptyPidl, so the path is used instead.
			return SelectNodeCore(path, pidl != null ? pidl.lpi : NativeMethods.EmptyPidl, add, PidlsHandle, false);
		}

		/// <summary>
		/// The DefaultPadding command focuses the window and starts a label edit on the selected
		/// node. Any other command needs a full pidl: it is invoked through the parent folder with
		/// both the relative and the full pidl, with SetViewStyle(1) and SetViewStyle(0) around the
		/// call.
		/// </summary>
		private unsafe void ProcessSelectionCommand(int command)
		{
			IntPtr selected = GetSelectedItem();
			if (command == DefaultPadding)
			{
				NativeMethods.SetFocus(Handle);
				EditLabel(selected);
				return;
			}

			NodeRecord* record = (NodeRecord*)GetItemParam(selected).ToPointer();
			if (record->lpifq != IntPtr.Zero)
			{
				IShellFolder folder;
				IntPtr parentPidl = IntPtr.Zero;
				folder = Helper.ExtractFolder(ref parentPidl, record->lpifq);
				SetViewStyle(1);
				bool invoked = Helper.ShellExecuteHelper(Handle, folder, record->lpi, record->lpifq, command, NativeMethods.GetOwnerWindow(), UiDialogsEnabled, this, selected);
				// Only a successful command 3 clears the marked item, marks the selected node and
				// remembers it in iconHandle.
				if (invoked && command == 3)
				{
					ClearMarkedItem();
					SetItemCut(selected, true);
					iconHandle = selected;
				}
				Helper.ReleaseComObject(folder);
				folder = null;
				SetViewStyle(0);
			}
		}

		/// <summary>
		/// With AllowEnterRename set, Enter first raises the before-command event, and command 2
		/// runs only when that returns true; every message, Enter included, then reaches the base
		/// WndProc.
		/// </summary>
		private void PreprocessMessage(ref Message m)
		{
			if (AllowEnterRename)
				if ((int) m.WParam == (int) Keys.Enter)
					if (RaiseBeforeShellCommandExecute(PackedStringTable.ReadPackedString(1406), GetSelectedItem()))
						ProcessSelectionCommand(2);
			base.WndProc(ref m);
		}

		/// <summary>
		/// Overrides the protected method IsInputKey on the base Control class.
		/// This exposes the enter key to the TreeView.
		/// </summary>
		/// <param name="keyData">The input key being checked.</param>
		/// <returns>True if the specified key is a regular input key or a special key that requires preprocessing; otherwise, false.</returns>
		protected override bool IsInputKey(Keys keyData)
		{
			// Keys.Enter has value 13; while isResizing is set, any key data with all of those
			// bits, modifiers included, is reported as an input key.
			if (isResizing)
				if (isResizing && ((int) keyData & 13) == 13)
					return true;
			return base.IsInputKey(keyData);
		}
		#endregion
	}
}
