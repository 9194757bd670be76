/*
 * Wraps one item handle of a FolderView tree and exposes it as a node object, reading and writing
 * item state through tree-view item requests sent by the owning view. Shell-related members read
 * the NodeRecord that the item's param points to, which carries the item's full and relative id
 * lists. A node holds only its handle and owner, so navigation members build a fresh wrapper
 * around each handle they find, and two wrappers with the same handle act on the same item. Child
 * queries can first fill in a node's children, either by asking the view to query them or by
 * binding the node's shell folder from the root folder. Shell actions bind the parent folder, act
 * through it, then release it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;
using App.Interop;

namespace LogicNP.FolderViewControl
{
	/// <summary>
	/// Tree node: Represents a node in the Nodes collection. When a node is displayed
	/// it is known as an item.
	/// </summary>
	// ReSharper disable once IdentifierTypo
	// ReSharper disable once InconsistentNaming
	public partial class FOVTreeNode
	{
		/// <summary>
		/// Win32 tree-view item mask flags and state bits: the masks choose which TreeItem fields a
		/// get or set request fills or applies, and the state bits are tested in or written to the
		/// item's state word.
		/// </summary>
		private const int TVIF_IMAGE = 0x0002;
		private const int TVIF_PARAM = 0x0004;
		private const int TVIF_STATE = 0x0008;
		private const int TVIF_SELECTEDIMAGE = 0x0020;
		private const int TVIF_CHILDREN = 0x0040;
		private const int TVIF_INTEGRAL = 0x0080;
		private const int TVIS_SELECTED = 0x0008;
		private const int TVIS_BOLD = 0x0010;
		private const int TVIS_EXPANDED = 0x0020;
		private const int TVIS_EXPANDEDONCE = 0x0040;
		private const int TVIS_EXPANDPARTIAL = 0x0080;
		private const int TVIS_OVERLAYMASK = 0x0F00;
		private const int TVIS_STATEIMAGEMASK = 0xF000;
		/// <summary>
		/// Expand actions passed to fovExpand by Expanded and FindChildHandle.
		/// </summary>
		private const int TVE_COLLAPSE = 0x0001;
		private const int TVE_EXPAND = 0x0002;
		/// <summary>
		/// Item relationship codes: the next sibling for GetItemRelative, and the caret (the
		/// selected item) for SelectItem.
		/// </summary>
		private const uint TVGN_NEXT = 0x0001;
		private const uint TVGN_CARET = 0x0009;
		/// <summary>
		/// Tree-view message that ends label editing; a wParam of 1 discards the edit and 0 keeps
		/// it.
		/// </summary>
		private const int TVM_ENDEDITLABELNOW = 0x1116;
		/// <summary>
		/// SHGetFileInfo flags: treat the first argument as an id list, return attributes, and
		/// return only the attribute bits preloaded into the info struct.
		/// </summary>
		private const int SHGFI_PIDL = 0x000008;
		private const int SHGFI_ATTRIBUTES = 0x000800;
		private const int SHGFI_ATTR_SPECIFIED = 0x020000;
		/// <summary>
		/// Command ids that InvokeShellCommand handles specially: rename becomes inline label
		/// editing, and a successful command 3 (cut) marks the node as cut.
		/// </summary>
		private const int CMD_REFRESH = 3;
		private const int CMD_RENAME = 10;

		/* variable declarations */
		internal IntPtr NodeHandle; // Handle to the item
		/// <summary>
		/// Owning view; every request in this class goes through it, and NodeHandle only has
		/// meaning inside this view.
		/// </summary>
		internal FolderView OwnerView;

		/// <summary>
		/// Stores the handle and view as given, without checks; all navigation members call this to
		/// wrap the handles they find.
		/// </summary>
		internal FOVTreeNode
		(
			FolderView fovTreeView,
			IntPtr hNode
		)
		{
			NodeHandle = hNode;
			OwnerView = fovTreeView;
		}

		// get/set tree node name
		public string DisplayName
		{
			get
			{
				return Name();
			}
			set
			{
				SetName(value);
			}
		}

		public FOVTreeNode Parent
		{
			get
			{
				// A zero parent handle means a top-level item, so null is returned instead of a
				// wrapper.
				var p = GetParentHandle();
				if (p == IntPtr.Zero)
					return null;
				return new FOVTreeNode(OwnerView, p);
			}
		}

		/// <summary>
		/// Gets display name of the current node
		/// </summary>
		/// <param name="flags">[in] Should be one of DisplayNameFlags</param>
		/// <returns>The display name of the node</returns>
		public string GetDisplayNameEx
		(
			DisplayNameFlags flags
		)
		{
			return GetDispName(flags);
		}

		internal IntPtr GetParentHandle()
		{
			return OwnerView.GetParentItem(NodeHandle);
		}

		public FOVTreeNode GetChild(bool add)
		{
			// With add true, GetChildHandle may fill in the children before reading the first one;
			// zero means there is no child.
			var c = GetChildHandle(add);
			if (c == IntPtr.Zero)
				return null;
			return new FOVTreeNode(OwnerView, c);
		}

		public IEnumerable GetChildNodes()
		{
			return GetChildNodes(true);
		}

		// Fast enumeration of the 
		// child nodes

		public IEnumerable GetChildNodes(bool addChildren)
		{
			return new ChildNodeEnumerator(this, addChildren);
		}

		public FOVTreeNode NextSibling
		{
			get
			{
				var next = OwnerView.GetNextSiblingItem(NodeHandle);
				if (next == IntPtr.Zero)
					return null;
				return new FOVTreeNode(OwnerView, next);
			}
		}

		public FOVTreeNode PreviousSibling
		{
			get
			{
				var prev = OwnerView.GetPreviousSiblingItem(NodeHandle);
				if (prev == IntPtr.Zero)
					return null;
				return new FOVTreeNode(OwnerView, prev);
			}
		}

		/// <summary>
		/// Ensures that the node is visible on the client area
		/// </summary>
		public void EnsureVisible()
		{
			// The result of the request is not used.
			var bRet = OwnerView.EnsureItemVisible(NodeHandle);
		}

		// gets and sets the bold state of the given item
		public bool Bold
		{
			get
			{
				// Only the bold bit is requested and tested, so other state bits play no part in
				// the result.
				return (0 != (OwnerView.GetItemStateFlags(NodeHandle, TVIS_BOLD) & TVIS_BOLD));
			}
			set
			{
				// The bit is passed as the value and as the mask, so setting writes it and
				// clearing writes 0 under the same mask, leaving every other state bit unchanged.
				var n = TVIS_BOLD;
				if (!value)
					n = 0;
				var bRet = OwnerView.SendTreeItemStyle(NodeHandle, n, TVIS_BOLD);
			}
		}

		// gets and sets the highlight state of the given item
		public bool Hilited
		{
			get
			{
				// Tests the item's selected state bit, which is separate from the caret item that
				// Selected compares against.
				return (0 != (OwnerView.GetItemStateFlags(NodeHandle, TVIS_SELECTED) & TVIS_SELECTED));
			}
			set
			{
				var n = TVIS_SELECTED;
				if (!value)
					n = 0;
				var bRet = OwnerView.SendTreeItemStyle(NodeHandle, n, TVIS_SELECTED);
			}
		}

		/// <summary>
		/// Raw item handle; two nodes with equal IDs refer to the same item.
		/// </summary>
		public IntPtr ID => NodeHandle;

		// get the first child of a given item (does expanding if necessary)
		internal unsafe IntPtr GetChildHandle(bool expand)
		{
			NodeRecord* sh;
			TreeItem tvi = default;
			IShellFolder psfChild = null;
			// One request reads the state, the param and the children count; the param is the
			// NodeRecord pointer that holds the item's id lists.
			tvi.Mask = TVIF_STATE | TVIF_PARAM | TVIF_CHILDREN;
			tvi.ItemHandle = NodeHandle;

			var hRoot = OwnerView.SendTreeViewMessage(ref tvi);

			// A children count of 0 means the item has no children, so nothing is filled in and
			// InvalidItem is returned.
			if (tvi.Children == 0)
				return NativeMethods.InvalidItem;

			sh = (NodeRecord*)(void*)tvi.Param;

			// Placeholder records have no shell folder to query, so filling in is skipped and only
			// children already present are returned.
			if (!FolderView.IsPlaceholderItem(sh))
			{
				// When the partial-expansion bit is set, fovQueryChildren fills in the children,
				// and only when expand is true.
				if (0 != (tvi.State & TVIS_EXPANDPARTIAL))
				{
					if (expand)
						OwnerView.TraverseNodes(tvi.ItemHandle);
				}
				else if (OwnerView.GetChildItem(tvi.ItemHandle) == IntPtr.Zero)
				{
					if (expand)
					{
						var hr = Helper.BindToObject(OwnerView.RootFolder2, sh->lpifq, IntPtr.Zero, ref NativeMethods.IID_IShellFolder, out psfChild);
						if (NativeMethods.SUCCEEDED(hr))
						{
							OwnerView.PopulateChildren(psfChild, sh->lpifq, tvi.ItemHandle);
						}
					}
				}
			}

			var ret = NativeMethods.InvalidItem;

			// The first child is read again after any filling in; with expand false this sees only
			// children already present.
			ret = OwnerView.GetChildItem(NodeHandle);

			return ret;
		}

		/// <summary>
		/// Counts the number of child items of the node
		/// </summary>
		/// <param name="add">if true, the children are queried when needed</param>
		/// <returns>Number of child nodes</returns>
		public int GetChildren(bool add)
		{
			return CountChildren(add);
		}

		// get number of children of the given item (expanding if add==true)
		internal unsafe int CountChildren(bool expand)
		{
			NodeRecord* sh;
			TreeItem tvi = default;
			IShellFolder psfChild = null;
			tvi.Mask = TVIF_STATE | TVIF_PARAM | TVIF_CHILDREN;
			tvi.ItemHandle = NodeHandle;
			var hRoot = OwnerView.SendTreeViewMessage(ref tvi);
			if (tvi.Children == 0)
				return 0;

			sh = (NodeRecord*)(void*)tvi.Param;

			if (!FolderView.IsPlaceholderItem(sh))
			{
				if (0 != (tvi.State & TVIS_EXPANDPARTIAL))
				{
					if (expand)
						OwnerView.TraverseNodes(tvi.ItemHandle);
				}
				else if (OwnerView.GetChildItem(tvi.ItemHandle) == IntPtr.Zero)
				{
					if (expand)
					{
						var hr = Helper.BindToObject(OwnerView.RootFolder2, sh->lpifq, IntPtr.Zero, ref NativeMethods.IID_IShellFolder, out psfChild);
						if (NativeMethods.SUCCEEDED(hr))
						{
							OwnerView.PopulateChildren(psfChild, sh->lpifq, tvi.ItemHandle);
						}
					}
				}
			}
			var iRet = 0;

			// Starts at the first child and follows next-sibling links until InvalidItem; three
			// children give one start plus two hops, so the count is 3, and no children give 0.
			for (var hNode = OwnerView.GetChildItem(NodeHandle); hNode != NativeMethods.InvalidItem; hNode = OwnerView.GetNextSiblingItem(hNode))
				iRet++;

			return iRet;
		}

		/// <summary>
		/// Gets number of displayed siblings of a given node
		/// </summary>
		public int Siblings => CountSiblings();

		/// <summary>
		/// Counts the items after this one and then the items before it at the same level, never
		/// this item itself: an only child gives 0, and the middle of three gives 2.
		/// </summary>
		internal int CountSiblings()
		{
			var hNode = NodeHandle;
			var iCount = 0;

			while ((hNode = OwnerView.GetNextSiblingItem(hNode)) != NativeMethods.InvalidItem)
				iCount++;

			hNode = NodeHandle;
			while ((hNode = OwnerView.GetPreviousSiblingItem(hNode)) != NativeMethods.InvalidItem)
				iCount++;

			return iCount;
		}

		/// <summary>
		/// Gets the file system path of the node
		/// </summary>
		public string Path => Path0();

		public bool ExecuteShellCommand(ShellCommands cmd)
		{
			return InvokeShellCommand((int)(cmd));
		}

		internal unsafe bool InvokeShellCommand(int desired_cmd)
		{
			// Rename does not go to the shell: the tree gets focus, inline label editing starts,
			// and the result is always true.
			if (desired_cmd == CMD_RENAME)
			{
				var hFocus = NativeMethods.SetFocus(OwnerView.Handle);
				OwnerView.EditLabel(NodeHandle);
				return true;
			}

			NodeRecord* sh = null;
			TreeItem tvi = default;
			tvi.Mask = TVIF_PARAM;
			tvi.ItemHandle = NodeHandle;
			IntPtr hRoot = OwnerView.SendTreeViewMessage(ref tvi);
			sh = (NodeRecord*)(void*)tvi.Param;
			// A placeholder record has no shell object, so no command runs and false is returned.
			if (FolderView.IsPlaceholderItem(sh))
				return false;

			var bChildren = false;
			// With no full id list no command runs, and the result stays false.
			if (sh->lpifq != IntPtr.Zero)
			{
				IShellFolder psfParent;
				IntPtr pidlRel = IntPtr.Zero;
				// The parent folder is bound from the full id list and passed to ExecuteCommand
				// with the item's relative and full id lists, the position of the last message,
				// the view's UI dialog setting and the item handle.
				psfParent = Helper.ExtractFolder(ref pidlRel, sh->lpifq);

				bChildren = Helper.ShellExecuteHelper(
					OwnerView.Handle,
					psfParent,
					sh->lpi,
					sh->lpifq,
					desired_cmd,
					NativeMethods.GetMessagePosition(),
					OwnerView.UiDialogsEnabled,
					OwnerView,
					NodeHandle
				);

				// After a successful command 3 (cut) the previously marked item is cleared, this
				// node is shown cut, and iconHandle is set to this item.
				if ((bChildren) && (desired_cmd == CMD_REFRESH))
				{
					OwnerView.ClearMarkedItem();
					OwnerView.SetItemCut(NodeHandle, true);
					OwnerView.iconHandle = NodeHandle;
				}

				// The parent folder bound above is released on this path, whatever the command's
				// result.
				Helper.ReleaseComObject(psfParent);
				psfParent = null;
			}
			return bChildren;
		}

		// gets and sets the check state of the given item
		public bool Checked
		{
			get
			{
				return ReadChecked();
			}
			set
			{
				WriteChecked(value);
			}
		}

		internal bool ReadChecked()
		{
			return OwnerView.IsNonFileSystemItem(NodeHandle);
		}

		internal void WriteChecked(bool bNewVal)
		{
			// True is written as ItemState.Idle (check) and false as ItemState.Active (uncheck).
			bool ret = OwnerView.SetNodeCheckState(NodeHandle, bNewVal ? ItemState.Idle : ItemState.Active);
		}

		// display node in a different root
		public void SetAsRoot()
		{
			ApplyAsRoot();
		}

		internal unsafe void ApplyAsRoot()
		{
			// When the node has a full id list, the result of CopyPidl on it is given to
			// LoadChildren, which reloads the view with this node as the root; a node without a
			// full id list does nothing.
			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			if (sh->lpifq != IntPtr.Zero)
			{
				var idlRel = IntPtr.Zero;
				var pidlNewRoot = Helper.ConcatPidls(sh->lpifq, NativeMethods.InvalidItem, ref idlRel);
				var lRet = OwnerView.LoadChildren(pidlNewRoot, true);
			}
		}

		// get full pidl for the given node
		public PIDL Pidl => new PIDL(GetPidlHandle());

		internal unsafe IntPtr GetPidlHandle()
		{
			// Returns the pointer stored in the record itself, or InvalidItem when there is none.
			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			if (sh->lpifq != IntPtr.Zero)
				return sh->lpifq;
			else
				return NativeMethods.InvalidItem;
		}

		public bool IsFolder()
		{
			// Asks for the folder, file-system and can-moniker attributes and lets
			// HasExpandableChildren decide from that mask.
			return OwnerView.HasExpandableChildren(GetAttributes(NodeAttributes.Folder | NodeAttributes.FileSys | NodeAttributes.CanMoniker));
		}

		/// <summary>
		/// Indicates if the node represents a library folder
		/// </summary>
		/// <returns>true if the node represents a library folder, false otherwise</returns>
		public unsafe bool IsLibrary()
		{
			try
			{
				// Returns false early when the view's COM support check fails, for placeholder
				// records, and when there is no full id list.
				if (!OwnerView.IsShellLibraryAvailable())
				{
					return false;
				}

				NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
				if (FolderView.IsPlaceholderItem(sh))
					return false;

				if (sh->lpifq == IntPtr.Zero)
					return false;

				ConnectionInfo li = null;
				IStateMachine isf2 = null;

				try
				{
					IntPtr punk = IntPtr.Zero;
					// A shell item is created from the full id list, a library object is created,
					// and SetFormat is called on the library with that item; an HRESULT of 0 means
					// the node is a library.
					int hresult = NativeMethods.CreateItemFromIdList(sh->lpifq, ref NativeMethods.ItemInterfaceId, out punk);
					if ((hresult == 0) && (punk != IntPtr.Zero))
					{
						li = Marshal.GetObjectForIUnknown(punk) as ConnectionInfo;
						// Marshal.Release drops the raw reference from the create call, because
						// the runtime wrapper holds its own reference.
						Marshal.Release(punk);

						if (li != null)
						{
							punk = IntPtr.Zero;
							hresult = NativeMethods.CreateComInstance(ref NativeMethods.LibraryClassId, NativeMethods.InvalidItem, 1, ref NativeMethods.LibraryInterfaceId, ref punk);
							if (punk != IntPtr.Zero)
							{
								isf2 = Marshal.GetObjectForIUnknown(punk) as IStateMachine;
								Marshal.Release(punk);
								if (isf2 != null)
								{
									hresult = isf2.SetFormat(li, 0);
									return (0 == hresult);
								}
							}
						}
					}
				}
				finally
				{
					// The finally block runs on every way out of the inner try, including the
					// early return of the result.
					if (isf2 != null)
						Marshal.ReleaseComObject(isf2);
					isf2 = null;
					if (li != null)
						Marshal.ReleaseComObject(li);
					li = null;
				}
			}

			catch
			{
			}

			// default to nope
			return false;
		}

		// get node attribs
		public NodeAttributes GetAttributes(NodeAttributes mask)
		{
			return (NodeAttributes)GetAttributeBits((int)(mask));
		}

		internal unsafe int GetAttributeBits(int dwMask0)
		{
			// A placeholder gives 0. Without a full id list, the id list of special folder
			// location 0 is fetched and freed after use; otherwise the stored list is used and
			// stays owned by the record.
			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			if (FolderView.IsPlaceholderItem(sh))
				return 0;
			var hAbsNode = IntPtr.Zero;
			if (sh->lpifq == IntPtr.Zero)
			{
				if (NativeMethods.GetSpecialFolderLocation(OwnerView.Handle, 0, ref hAbsNode) != 0)
					return 0;
			}
			else
			{
				hAbsNode = sh->lpifq;
			}

			var dsa = default(ShellFileInfo);
			// Preloading the mask and passing SHGFI_ATTR_SPECIFIED asks only for those bits; the
			// answer is read back from the Attributes field, and the call's return value is not
			// used.
			dsa.Attributes = (uint)dwMask0;
			var dwRet = NativeMethods.GetFileInfo(hAbsNode, 0, ref dsa, Marshal.SizeOf(dsa), SHGFI_PIDL | SHGFI_ATTRIBUTES | SHGFI_ATTR_SPECIFIED);
			// Only the list fetched above is freed; the record's list is not.
			if (sh->lpifq == IntPtr.Zero)
				OwnerView.PidlAllocator.Free(hAbsNode);
			return (int)(dsa.Attributes);
		}

		public string Text
		{
			get
			{
				return OwnerView.GetItemText(NodeHandle);
			}
			set
			{
				// The string is copied to COM memory for the request and freed once the send
				// returns.
				IntPtr p = Marshal.StringToCoTaskMemAuto(value);
				IntPtr hr = OwnerView.SendTreeItemLookup(NodeHandle, p);
				Marshal.FreeCoTaskMem(p);
			}
		}

		public NodeCheckStates CheckState
		{
			get
			{
				// The state image index sits in bits 12 to 15, so flags of 0x2000 shift to 2
				// before the cast; the setter builds the mask with IndexToStateImageMask and
				// changes only those bits.
				var cs = OwnerView.GetItemStateFlags(NodeHandle, TVIS_STATEIMAGEMASK) >> 12;
				return (NodeCheckStates)cs;
			}
			set
			{
				var bRet = OwnerView.SendTreeItemStyle(NodeHandle, NativeMethods.IndexToStateImageMask((int)(value)), TVIS_STATEIMAGEMASK);
			}
		}

		public PIDL PIDLRelative
		{
			get { return new PIDL(GetRelativePidlHandle()); }
		}

		public object UserData
		{
			get
			{
				// User data lives in the view's nodeCache keyed by handle, so every wrapper of the
				// same item sees the same value; items without an entry give null.
				if (OwnerView.nodeCache.ContainsKey(NodeHandle))
					return OwnerView.nodeCache[NodeHandle];
				else
					return null;
			}
			set
			{
				if (value == null)
					OwnerView.nodeCache.Remove(NodeHandle);
				else
					OwnerView.nodeCache[NodeHandle] = value;
			}
		}

		internal unsafe IntPtr GetRelativePidlHandle()
		{
			// The relative id list is returned only when the record also has a full id list;
			// otherwise the result is InvalidItem.
			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			if (sh->lpifq != IntPtr.Zero)
				return sh->lpi;
			else
				return NativeMethods.InvalidItem;
		}

		// gets and sets the node's icon index
		public int IconIndex
		{
			get
			{
				return fovGetIconIndex();
			}
			set
			{
				WriteIconIndex(value);
			}
		}

		// gets and sets the node's selected icon index
		public int SelectedIconIndex
		{
			get
			{
				return fovGetSelectedIconIndex();
			}
			set
			{
				WriteSelectedIconIndex(value);
			}
		}

		// gets and sets the icon index of the given item
		private int fovGetIconIndex()
		{
			TreeItem tvi;
			tvi = default;
			tvi.ItemHandle = NodeHandle;
			// Only the image field is requested, so the normal icon index is read back.
			tvi.Mask = TVIF_IMAGE;
			OwnerView.SendTreeViewMessage(ref tvi);
			return tvi.Image;
		}

		internal unsafe void WriteIconIndex(int iNewVal)
		{
			TreeItem tvi = default;
			tvi.ItemHandle = NodeHandle;
			tvi.Mask = TVIF_IMAGE | TVIF_SELECTEDIMAGE;
			// A negative index restores the shell's icons: FillItemInfo fills the image fields
			// from the full id list, or from the fetched special folder list when there is none. A
			// value of 0 or more, such as 5, sets both the normal and the selected index to 5.
			if (iNewVal < 0)
			{
				NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
				if (FolderView.IsPlaceholderItem(sh))
					return;

				if (sh->lpifq != IntPtr.Zero)
					OwnerView.FillItemInfo(sh->lpifq, ref tvi);
				else
				{
					IntPtr hAbsNode = IntPtr.Zero;
					var hr = NativeMethods.GetSpecialFolderLocation(OwnerView.Handle, 0, ref hAbsNode);
					OwnerView.FillItemInfo(hAbsNode, ref tvi);
					// The list fetched just above is freed after FillItemInfo has used it.
					OwnerView.PidlAllocator.Free(hAbsNode);
				}
			}
			else
				tvi.Image = tvi.SelectedImage = iNewVal;
			var bRet = OwnerView.SetItem(ref tvi);
		}

		private int fovGetSelectedIconIndex()
		{
			TreeItem tvi;
			tvi = default;
			tvi.ItemHandle = NodeHandle;
			tvi.Mask = TVIF_SELECTEDIMAGE;
			var hr = OwnerView.SendTreeViewMessage(ref tvi);
			return tvi.SelectedImage;
		}

		internal unsafe void WriteSelectedIconIndex(int iNewVal)
		{
			TreeItem tvi = default;
			tvi.ItemHandle = NodeHandle;
			// Uses the same negative-index rule as WriteIconIndex, but the mask starts with only
			// TVIF_SELECTEDIMAGE, so a value of 0 or more changes just the selected icon.
			tvi.Mask = TVIF_SELECTEDIMAGE;
			if (iNewVal < 0)
			{
				NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
				if (FolderView.IsPlaceholderItem(sh))
					return;

				if (sh->lpifq != IntPtr.Zero)
					OwnerView.FillItemInfo(sh->lpifq, ref tvi);
				else
				{
					IntPtr hAbsNode = IntPtr.Zero;
					NativeMethods.GetSpecialFolderLocation(OwnerView.Handle, 0, ref hAbsNode);
					OwnerView.FillItemInfo(hAbsNode, ref tvi);
					OwnerView.PidlAllocator.Free(hAbsNode);
				}
			}
			else
				tvi.SelectedImage = iNewVal;
			var bRet = OwnerView.SetItem(ref tvi);
		}

		/// <summary>
		/// Overlay icon
		/// </summary>
		public OverlayIcons OverlayIconIndex
		{
			get
			{
				// The overlay index sits in bits 8 to 11, so state 0x0200 gives overlay 2; the
				// setter writes IndexToOverlayMask under the overlay mask only.
				var l = OwnerView.GetItemStateFlags(NodeHandle, TVIS_OVERLAYMASK);
				return (OverlayIcons)(l >> 8);
			}
			set
			{
				var bRet = OwnerView.SendTreeItemStyle(NodeHandle, NativeMethods.IndexToOverlayMask((int)(value)), TVIS_OVERLAYMASK);
			}
		}

		// gets and sets the expanded state of the given item
		public bool Expanded
		{
			get
			{
				return 0 != (OwnerView.GetItemStateFlags(NodeHandle, TVIS_EXPANDED) & TVIS_EXPANDED);
			}
			set
			{
				var hResult = OwnerView.ExpandNode(NodeHandle, value ? TVE_EXPAND : TVE_COLLAPSE);
			}
		}

		// gets the expanded once state of the given item
		public bool HasExpandedOnce
		{
			get
			{
				// The expanded-once bit is set once the item has been expanded at least one time,
				// even if it is collapsed now.
				return 0 != (OwnerView.GetItemStateFlags(NodeHandle, TVIS_EXPANDEDONCE) & TVIS_EXPANDEDONCE);
			}
		}

		// gets and sets the check box visibility state of the given item
		public bool ShowCheckBox
		{
			get
			{
				return ReadShowCheckBox();
			}
			set
			{
				WriteShowCheckBox(value);
			}
		}

		internal bool ReadShowCheckBox()
		{
			// Any state image index other than 0 means a check box is shown.
			var k = OwnerView.GetItemStateFlags(NodeHandle, TVIS_STATEIMAGEMASK);
			k >>= 12;
			if (k == 0)
				return false;
			return true;
		}

		internal void WriteShowCheckBox(bool bNewVal)
		{
			if (bNewVal)
			{
				// Showing a box sets state image 1 and then sets the check state to Closed, so a
				// newly shown box always starts unchecked; hiding writes index 0 and leaves the
				// check state as it is.
				var hResult = OwnerView.SendTreeItemStyle(NodeHandle, NativeMethods.IndexToStateImageMask(1), TVIS_STATEIMAGEMASK);
				OwnerView.SetNodeCheckState(NodeHandle, ItemState.Closed);
				return;
			}
			OwnerView.SendTreeItemStyle(NodeHandle, NativeMethods.IndexToStateImageMask(0), TVIS_STATEIMAGEMASK);
		}

		/// <summary>
		/// Checks if the node represents the desktop
		/// </summary>
		/// <returns>true if the node represents the desktop, false otherwise</returns>
		public bool IsDesktop()
		{
			return IsDesktopPidl();
		}

		internal unsafe bool IsDesktopPidl()
		{
			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			// The desktop test is IsEmptyItem on the node's record.
			return FolderView.IsEmptyItem(sh);
		}

		/// <summary>
		/// Checks if the node is custom (not a shell node)
		/// </summary>
		/// <returns>true if the node is a custom node, false otherwise</returns>
		public bool IsCustom()
		{
			return IsNullPidl();
		}

		internal unsafe bool IsNullPidl()
		{
			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			// A node counts as custom exactly when its record is a placeholder item.
			return (FolderView.IsPlaceholderItem(sh));
		}

		/// <summary>
		/// Checks if the node represents a special folder
		/// </summary>
		/// <param name="specialFolder">The special folder, see SpecialFolders</param>
		/// <returns>true if it is a special folder, false otherwise</returns>
		public bool IsSpecialFolder(SpecialFolders specialFolder)
		{
			return HasSpecialFolder((int)(specialFolder));
		}

		internal unsafe bool HasSpecialFolder(int idFolder)
		{
			if (OwnerView == null)
				return false;

			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			// Folder id 0 is answered with IsEmptyItem, the same test IsDesktop uses, and makes no
			// shell call.
			if (idFolder == 0)
				return FolderView.IsEmptyItem(sh);
			if (FolderView.IsPlaceholderItem(sh))
				return false;

			var hAbsNode = IntPtr.Zero;
			// For any other id, the special folder's id list is fetched and compared with the
			// node's full id list through the root folder; a CompareIDs result of 0 means they are
			// equal, and the fetched list is freed afterwards.
			var iRet = NativeMethods.GetSpecialFolderLocation(
				NativeMethods.InvalidItem,
				idFolder,
				ref hAbsNode
			);
			if (iRet != 0)
				return false;

			bool specialFolder = OwnerView.RootFolder2.CompareIDs(0, sh->lpifq, hAbsNode) == 0;
			OwnerView.PidlAllocator.Free(hAbsNode);

			return specialFolder;
		}

		/// <summary>
		/// Finds a child of the node based on its name
		/// </summary>
		/// <param name="displayName">display name of the child node</param>
		/// <returns>Child node if found, null otherwise</returns>
		public FOVTreeNode FindChild(string displayName)
		{
			IntPtr hChildItem = default;
			hChildItem = FindChildHandle(displayName);
			if (hChildItem == IntPtr.Zero)
				return null;

			return new FOVTreeNode(OwnerView, hChildItem);
		}

		internal IntPtr FindChildHandle(string lpszTitle)
		{
			// The node is expanded first so its children exist and it stays expanded; the children
			// are then compared in order by exact, case-sensitive text, the first match wins among
			// duplicates, and zero means no match.
			var hExpand = OwnerView.ExpandNode(NodeHandle, TVE_EXPAND);
			var hChild = OwnerView.GetChildItem(NodeHandle);
			while (hChild != IntPtr.Zero)
			{
				var strCurrentTitle = OwnerView.GetItemText(hChild);
				if (lpszTitle == strCurrentTitle)
					return hChild;
				hChild = OwnerView.GetItemRelative(hChild, TVGN_NEXT);
			}
			return IntPtr.Zero;
		}

		// shows the shell menu for this node
		// using the item position for placement
		public void DisplayShellMenu()
		{
			// The point (-1, -1) tells ShowShellMenuAt to place the menu at the item itself.
			ShowShellMenuAt(-1, -1);
		}

		/// <summary>
		/// Displays the shell context menu for current node at a specific point
		/// </summary>
		/// <param name="pt">The point at which the context menu is to be shown</param>
		public void DisplayShellMenu(Point pt)
		{
			ShowShellMenuAt(pt.X, pt.Y);
		}

		// shows the shell menu for this node
		// providing the top-left point for menu placement
		internal unsafe void ShowShellMenuAt(int ptx, int pty)
		{
			DragPoint pos = default;
			// For the (-1, -1) point the text rectangle is converted to screen coordinates and the
			// menu goes at its left edge and vertical middle, so a rectangle with top 100 and
			// height 20 gives y 110. Any other point is taken as client coordinates and converted.
			if (ptx == -1 && pty == -1)
			{
				NativeRect r = default;
				OwnerView.GetItemBounds(NodeHandle, ref r, true);
				OwnerView.ConvertBoundsToScreen(ref r);
				pos.X = r.Left;
				pos.Y = r.Top + r.Height() / 2;
			}
			else
			{
				pos.X = ptx;
				pos.Y = pty;
				var ret = NativeMethods.ClientToScreen(OwnerView.Handle, ref pos);
			}

			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);

			// An empty-item record gets the root folder's menu with no child id list, a
			// placeholder gets a menu with no folder, and any other node gets its parent folder
			// and relative id list.
			if (FolderView.IsEmptyItem(sh))
			{
				OwnerView.ShowContextMenu(OwnerView.RootFolder2, NativeMethods.InvalidItem, ref pos, NodeHandle);
				return;
			}
			if (FolderView.IsPlaceholderItem(sh))
			{
				OwnerView.ShowContextMenu(null, NativeMethods.InvalidItem, ref pos, NodeHandle);
				return;
			}

			IShellFolder psfParent = null;
			var pidlRel = NativeMethods.InvalidItem;
			psfParent = Helper.ExtractFolder(ref pidlRel, sh->lpifq);

			OwnerView.ShowContextMenu(psfParent, pidlRel, ref pos, NodeHandle);
			Helper.ReleaseComObject(psfParent);
			psfParent = null;
		}

		// create a new folder
		public FOVTreeNode CreateNewFolder(string folderName, bool editNow)
		{
			// A null or empty name passes a zero pointer to CreateFolderItem; a marshalled name is
			// freed after the call, whatever its result.
			var nFolderName = (folderName == null || folderName == string.Empty) ? 
				IntPtr.Zero : Marshal.StringToCoTaskMemAuto(folderName);

			var hNew = CreateFolderItem(nFolderName, editNow);

			if (nFolderName != IntPtr.Zero)
				Marshal.FreeCoTaskMem(nFolderName);

			if (hNew == IntPtr.Zero)
				return null;

			return new FOVTreeNode(OwnerView, hNew);
		}

		/// <summary>
		/// Deletes the given node from the FolderView
		/// </summary>
		[Description("Deleted the node from the FolderView")]
		public void Delete()
		{
			// The parent is read before the delete, because it can no longer be looked up from a
			// deleted item.
			var hParent = OwnerView.GetParentItem(NodeHandle);
			var hResult = OwnerView.DeleteItem(NodeHandle);

			// When the deleted item was the last child, the parent's children count is set to 0 so
			// the parent no longer shows an expand button.
			if (OwnerView.GetChildItem(hParent) == IntPtr.Zero)
			{
				TreeItem tvi = default;
				tvi.ItemHandle = hParent;
				tvi.Mask = TVIF_CHILDREN;
				var hGet = OwnerView.SendTreeViewMessage(ref tvi);
				tvi.Children = 0;
				var hr = OwnerView.SetItem(ref tvi);
			}
		}

		// gets and sets the selection state of the given item
		public bool Selected
		{
			get
			{
				return OwnerView.GetSelectedItem() == NodeHandle;
			}
			set
			{
				var hResult = OwnerView.SelectItem(NodeHandle, TVGN_CARET);
			}
		}

		/// <summary>
		/// refreshes the check state of the node
		/// and of its ancestors
		/// </summary>
		public void RefreshCheckState()
		{
			// Walks from this node up through each ancestor to the top, calling
			// UpdateParentCheckState on the node first and then on each ancestor in turn.
			for (var hNode = NodeHandle;
				hNode != IntPtr.Zero; hNode = OwnerView.GetParentItem(hNode))
				OwnerView.UpdateParentCheckState(hNode);
		}

		/// <summary>
		/// Gets the shell icon for the general types
		/// </summary>
		/// <param name="it">The type of icon, see ShellIconTypes</param>
		/// <returns>The icon if found, null otherwise</returns>
		public Icon GetShellIcon(ShellIconTypes it)
		{
			return GetShellIcon0(it);
		}

		private unsafe Icon GetShellIcon0(ShellIconTypes iconType)
		{
			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			// Placeholders have no id list, so they give null; other nodes get the icon from their
			// full id list.
			if (FolderView.IsPlaceholderItem(sh))
				return null;

			return OwnerView.Utilities.GetShellIconFromPIDL(new PIDL(sh->lpifq), iconType);
		}

		/// <summary>
		/// Gets the check state of the children of the node
		/// </summary>
		/// <returns>A value from the ChildrenCheckState enumerated type.</returns>
		public ChildrenCheckState GetChildrenCheckState()
		{
			return OwnerView.GetChildrenCheckState(NodeHandle);
		}

		/// <summary>
		/// refreshes children of a node
		/// </summary>
		public void RefreshChildren()
		{
			OwnerView.TraverseNodes(NodeHandle);
		}

		/// <summary>
		/// refreshes the tree from this node
		/// </summary>
		public void RefreshTree()
		{
			OwnerView.RefreshBranch(NodeHandle);
		}

		/// <summary>
		/// Checks if the node is visible currently on the client area, gets true if its visible, else false.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				if (NodeHandle == IntPtr.Zero)
					return false;

				NativeRect rc = default;
				if (OwnerView.GetItemBounds(NodeHandle, ref rc, false))
				{
					var szTree = OwnerView.ClientSize;
					// The item counts as visible when its rectangle overlaps the client area even
					// partly; with a client height of 300, a rectangle whose top is 310 gives
					// false.
					if (rc.Right > 0 && rc.Bottom > 0 && rc.Top < szTree.Height)
						return rc.Left < szTree.Width;
					return false;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets the level of a the current node. The root node has a level of 1
		/// </summary>
		[Browsable(false)]
		public int Level
		{
			get
			{
				var iLevel = 0;
				// Counts this item and each of its ancestors, so a top-level item gives 1 and its
				// child gives 2.
				for (var hti = NodeHandle; hti != IntPtr.Zero; hti = OwnerView.GetParentItem(hti))
					iLevel++;
				return iLevel;
			}
		}

		/// <summary>
		/// Toggles the expanded/collapsed states of this node
		/// </summary>
		public void Toggle()
		{
			Expanded = !Expanded;
		}

		/// <summary>
		/// Climbs from this node through its parents and returns the first one that passes
		/// IsVisible, or null if none does.
		/// </summary>
		private FOVTreeNode VisibleParent()
		{
			var curr = this;
			FOVTreeNode prev;
			while (curr != null)
			{
				if (curr.IsVisible)
					return curr;

				prev = curr.Parent;
				curr = prev;
			}
			return null;
		}

		/// <summary>
		/// Gets the previous visible node
		/// </summary>
		public FOVTreeNode PreviousVisibleNode
		{
			get
			{
				// Starts from the nearest visible node, this one or an ancestor, so a node
				// scrolled out of view still gets an answer.
				FOVTreeNode parent = VisibleParent();
				if (parent != null)
				{
					var h = OwnerView.GetPreviousVisibleItem(parent.NodeHandle);
					if (h != IntPtr.Zero)
						return new FOVTreeNode(OwnerView, h);
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the next visible node
		/// </summary>
		public FOVTreeNode NextVisibleNode
		{
			get
			{
				FOVTreeNode parent = VisibleParent();
				if (parent != null)
				{
					var h = OwnerView.GetNextVisibleItem(parent.NodeHandle);
					if (h != IntPtr.Zero)
						return new FOVTreeNode(OwnerView, h);
				}
				return null;
			}
		}

		/// <summary>
		/// Makes node label editable. Displays edit box around node label.
		/// </summary>
		public void BeginLabelEdit()
		{
			// The tree gets focus first, because label editing starts on the focused tree.
			var hFocus = NativeMethods.SetFocus(OwnerView.Handle);
			var hr = OwnerView.EditLabel(NodeHandle);
		}

		/// <summary>
		/// Ends label editing for this node
		/// </summary>
		/// <param name="cancel">if true, the changes are discarded, else they are kept</param>
		public void EndLabelEdit(bool cancel)
		{
			// A wParam of 1 discards the edited text and 0 keeps it.
			NativeMethods.SendMessage(OwnerView.Handle, TVM_ENDEDITLABELNOW, cancel ? new IntPtr(1) : IntPtr.Zero, NativeMethods.InvalidItem);
		}

		/// <summary>
		/// Gets the next node
		/// </summary>
		public FOVTreeNode NextNode
		{
			get
			{
				var next = OwnerView.FindNextVisibleItem(NodeHandle);
				if (next == IntPtr.Zero)
					return null;
				return new FOVTreeNode(OwnerView, next);
			}
		}

		/// <summary>
		/// Gets the previous node in the tree
		/// </summary>
		public FOVTreeNode PreviousNode
		{
			get
			{
				var prev = OwnerView.ResolveItemHandle(NodeHandle);
				if (prev == IntPtr.Zero)
					return null;
				return new FOVTreeNode(OwnerView, prev);
			}
		}

		/// <summary>
		/// Sorts the child nodes of this node
		/// </summary>
		public unsafe void Sort()
		{
			NodeRecord* sh = (NodeRecord*)(void*)OwnerView.GetItemParam(NodeHandle);
			IShellFolder isf = null;

			// The folder to sort with is the root folder for the empty item, the bound folder for
			// other shell nodes, and none for placeholders.
			if (!FolderView.IsPlaceholderItem(sh))
			{
				if (FolderView.IsEmptyItem(sh))
					isf = OwnerView.RootFolder2;
				else
				{
					var hr = Helper.BindToObject(OwnerView.RootFolder2, sh->lpifq, IntPtr.Zero, ref NativeMethods.IID_IShellFolder, out isf);
				}
			}

			ResultRecord s = default;
			s.Handle = NodeHandle;
			// labelMetrics holds the folder only while the sort message is sent and is cleared
			// afterwards; when there is no sort callback, no message is sent.
			OwnerView.labelMetrics = isf;
			s.Header = OwnerView.GetNodeSortComparer(NodeHandle);
			if (s.Header != null)
				OwnerView.SendShellMessage(ref s);
			OwnerView.labelMetrics = null;
			if (isf != null && isf != OwnerView.RootFolder2)
				Helper.ReleaseComObject(isf);
		}

		/// <summary>
		/// Indicates existence of a child node
		/// </summary>
		public bool HasChildren
		{
			get
			{
				TreeItem tvi;
				tvi = default;
				tvi.ItemHandle = NodeHandle;
				tvi.Mask = TVIF_CHILDREN;
				var hr = OwnerView.SendTreeViewMessage(ref tvi);
				// A children count other than 0 means the item has, or says it has, children.
				return (tvi.Children != 0);
			}
			set
			{
				TreeItem tvi;
				tvi = default;
				tvi.ItemHandle = NodeHandle;
				tvi.Mask = TVIF_CHILDREN;
				// The item is read before the count is written back as 1 or 0, which shows or
				// hides the expand button.
				OwnerView.SendTreeViewMessage(ref tvi);
				tvi.Children = value ? 1 : 0;
				var hr = OwnerView.SetItem(ref tvi);
			}
		}

		/// <summary>
		/// Gets or sets the height of the node
		/// </summary>
		public int Height
		{
			get
			{
				return fovGetItemHeight();
			}
			set
			{
				WriteHeight(value);
			}
		}

		private int fovGetItemHeight()
		{
			TreeItem tvi;
			tvi = default;
			tvi.ItemHandle = NodeHandle;
			// The integral height counts how many standard item heights the item takes; 2 means
			// double height.
			tvi.Mask = TVIF_INTEGRAL;
			var hr = OwnerView.SendTreeViewMessage(ref tvi);
			return tvi.Integral;
		}

		internal void WriteHeight(int iNewVal)
		{
			TreeItem tvi;
			tvi = default;
			tvi.ItemHandle = NodeHandle;
			tvi.Mask = TVIF_INTEGRAL;
			tvi.Integral = iNewVal;
			OwnerView.SetItem(ref tvi);
		}

		/// <summary>
		/// Gets the bounds specifying the region occupied by the node if textOnly is false, otherwise gets the bounds
		/// containing just the text part of the node.
		/// </summary>
		/// <param name="textOnly">indicates whether to retrieve the bounds of the whole node or just of its text part</param>
		/// <returns>bounding rectangle</returns>
		public Rectangle GetBounds(bool textOnly)
		{
			NativeRect r = default;
			// textOnly chooses between the text rectangle and the full row rectangle; the result
			// uses the rectangle's left, top, width and height.
			var ret = OwnerView.GetItemBounds(NodeHandle, ref r, textOnly);
			return new Rectangle(r.Left, r.Top, r.Width(), r.Height());
		}

		public string GetTreePath()
		{
			// The default separator is read from the packed string table.
			return GetTreePath(PackedStringTable.ReadPackedString(3653));
		}

		/// <summary>
		/// Gets the complete path of a node consisting of node names joined with
		/// the specified separator
		/// </summary>
		/// <param name="separator">the separator string</param>
		/// <returns>node path</returns>
		public string GetTreePath(string separator)
		{
			// Recurses up to the top and joins each level's Text on the way back down; for top
			// "A", child "B" and grandchild "C" with separator "/" the result is "A/B/C", and the
			// recursion depth equals Level.
			var parent = Parent;
			if (parent == null)
				return Text;
			return parent.GetTreePath(separator) + separator + Text;
		}

		/// <summary>
		/// Returns the info tip associated with the given item
		/// </summary>
		/// <returns></returns>
		public string GetSystemInfotip()
		{
			return OwnerView.fovGetInfotip(NodeHandle);
		}

		/// <summary>
		/// to get the underlying object associated with the node
		/// </summary>
		public object GetUnderlyingObject()
		{
			return GetItemObject();
		}
	}
}
