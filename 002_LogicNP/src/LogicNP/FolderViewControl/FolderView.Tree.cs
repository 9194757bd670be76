/*
 * Fills the folder tree from the shell namespace and hands the tree's messages to the handlers of
 * the other parts. A node's item parameter is a NodeRecord: lpifq is the node's full PIDL, owned
 * by the record, lpi points at the node's last item inside lpifq, and hItem is the node's own
 * handle (zero for the desktop node, whose record is empty). Children are enumerated with
 * EnumObjects, filtered by ShowFiles, ShowHiddenObjects, ShowSpecialFolders and AllowZipFolders,
 * inserted one node per item after desktopPidl (which then names the last inserted node) and
 * sorted with the comparer that GetNodeSortComparer chooses.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Interop;

namespace LogicNP.FolderViewControl
{
	public partial class FolderView
	{
		#region Tree-view messages
		internal IntPtr SetItem(ref TreeItem item)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, NativeMethods.TVM_SETITEM, IntPtr.Zero, ref item) : IntPtr.Zero;
		}

		internal string GetItemText(IntPtr hNode)
		{
			if (!IsHandleCreated) return string.Empty;
			IntPtr buffer = Marshal.AllocCoTaskMem(NativeMethods.MAX_PATH * Marshal.SystemDefaultCharSize);
			try
			{
				TreeItem item = new TreeItem();
				item.mask = NativeMethods.TVIF_TEXT | NativeMethods.TVIF_HANDLE;
				item.hItem = hNode;
				item.pszText = buffer;
				item.cchTextMax = NativeMethods.MAX_PATH;
				Marshal.WriteInt16(buffer, 0);
				NativeMethods.SendMessage(Handle, NativeMethods.TVM_GETITEM, IntPtr.Zero, ref item);
				return Marshal.PtrToStringAuto(item.pszText);
			}
			finally
			{
				Marshal.FreeCoTaskMem(buffer);
			}
		}

		/// <summary>
		/// Whether the linked file view is told that this node was selected: not while SetPIDL,
		/// called by the file view itself, selects it (as IsSettingPidls does for the other link).
		/// </summary>
		internal bool IsItemExpanded(IntPtr hNode)
		{
			return !IsSelecting;
		}

		/// <summary>
		/// Starts editing the label of the node and returns the edit box, or zero when the edit
		/// was refused.
		/// </summary>
		internal IntPtr EditLabel(IntPtr hNode)
		{
			return IsHandleCreated ? NativeMethods.SendMessage(Handle, NativeMethods.TVM_EDITLABEL, IntPtr.Zero, hNode) : IntPtr.Zero;
		}

		/// <summary>
		/// Gets the node's rectangle in client coordinates, only around its text when textOnly is
		/// set; false when the node is not visible.
		/// </summary>
		internal bool GetItemBounds(IntPtr hNode, ref RECT bounds, bool textOnly)
		{
			if (!IsHandleCreated) return false;
			// TVM_GETITEMRECT takes the item handle in the first bytes of the rectangle.
			IntPtr rect = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RECT)));
			try
			{
				Marshal.WriteIntPtr(rect, hNode);
				bool ok = NativeMethods.SendMessage(Handle, NativeMethods.TVM_GETITEMRECT, (IntPtr)(textOnly ? 1 : 0), rect) != IntPtr.Zero;
				if (ok) bounds = (RECT)Marshal.PtrToStructure(rect, typeof(RECT));
				return ok;
			}
			finally
			{
				Marshal.FreeCoTaskMem(rect);
			}
		}

		/// <summary>
		/// Takes the cut mark off the node that the last cut marked (iconHandle).
		/// </summary>
		internal void ClearMarkedItem()
		{
			if (iconHandle != IntPtr.Zero)
				SetItemCut(iconHandle, false);
			iconHandle = NativeMethods.NullHandle;
		}

		/// <summary>
		/// Maps the link and share markers to the shell's shortcut and share overlays; a shell
		/// overlay index is used as it is.
		/// </summary>
		internal int GetOverlayImageIndex(int overlay)
		{
			if (overlay == LinkOverlayIcon) return (int)OverlayIcons.Shortcut;
			if (overlay == NotifyItemRemoved) return (int)OverlayIcons.Share;
			return overlay;
		}

		/// <summary>
		/// The info tip shown for the node: its text as GetInfoTip handlers leave it.
		/// </summary>
		internal string fovGetInfotip(IntPtr hNode)
		{
			return RaiseGetInfoTip(hNode, GetItemText(hNode));
		}
		#endregion

		#region Filling the tree
		/// <summary>
		/// The attributes that the filters, the expand buttons and the icons read, asked for
		/// with defaultNodeAttributes (which the desktop root leaves empty).
		/// </summary>
		private const NodeAttributes TreeAttributes = NodeAttributes.Folder | NodeAttributes.FileSys |
			NodeAttributes.FilesysAncestor | NodeAttributes.CanMoniker | NodeAttributes.Link |
			NodeAttributes.Share | NodeAttributes.Ghosted;

		/// <summary>
		/// Inserts the desktop node at the top level after desktopPidl, with an empty record, and
		/// returns it; desktopPidl then names it.
		/// </summary>
		internal unsafe IntPtr InsertDesktopItem()
		{
			IntPtr record = NodeRecord.Create(IntPtr.Zero, IntPtr.Zero);
			((NodeRecord*)record)->hItem = IntPtr.Zero;

			IntPtr desktop = IntPtr.Zero;
			IntPtr text = Marshal.AllocCoTaskMem(NativeMethods.MAX_PATH * Marshal.SystemDefaultCharSize);
			try
			{
				Marshal.WriteInt16(text, 0);
				NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, (int)SpecialFolders.DESKTOP, ref desktop);
				Helper.GetDisplayNameFromPIDL(IntPtr.Zero, DisplayNameFlags.Normal, text, PidlAllocator);

				TreeViewInsertStruct tvis = new TreeViewInsertStruct();
				tvis.hParent = NativeMethods.TVI_ROOT;
				tvis.hInsertAfter = desktopPidl == IntPtr.Zero ? NativeMethods.TVI_LAST : desktopPidl;
				tvis.item.mask = NativeMethods.TVIF_TEXT | NativeMethods.TVIF_IMAGE | NativeMethods.TVIF_SELECTEDIMAGE | NativeMethods.TVIF_PARAM | NativeMethods.TVIF_CHILDREN;
				tvis.item.pszText = text;
				tvis.item.lParam = record;
				tvis.item.cChildren = 1;
				FillItemInfo(desktop, ref tvis.item);

				IntPtr hItem = InsertItem(ref tvis);
				if (hItem == IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(record);
					return IntPtr.Zero;
				}
				nodeHandles[hItem] = record;
				desktopPidl = hItem;
				RaiseNodeRightClicked(hItem);
				return hItem;
			}
			finally
			{
				Marshal.FreeCoTaskMem(text);
				if (desktop != IntPtr.Zero) PidlAllocator.Free(desktop);
			}
		}

		/// <summary>
		/// Inserts one node for the item childPidl of folder (whose full PIDL is parentPidl) under
		/// hParent, after desktopPidl, and leaves the new node in desktopPidl.
		/// </summary>
		internal unsafe void InsertChildItem(IShellFolder folder, IntPtr parentPidl, IntPtr childPidl, IntPtr hParent)
		{
			NodeAttributes attribs = defaultNodeAttributes | TreeAttributes;
			IntPtr child = childPidl;
			folder.GetAttributesOf(1, new IntPtr(&child), ref attribs);

			IntPtr record = NodeRecord.Create(IntPtr.Zero, IntPtr.Zero);
			NodeRecord* r = (NodeRecord*)record;
			r->hItem = IntPtr.Zero;
			r->lpifq = Helper.ConcatPidls(parentPidl, childPidl, ref r->lpi);

			IntPtr text = Marshal.AllocCoTaskMem(NativeMethods.MAX_PATH * Marshal.SystemDefaultCharSize);
			try
			{
				Marshal.WriteInt16(text, 0);
				Helper.GetName(folder, childPidl, DisplayNameFlags.Normal, text, PidlAllocator);

				TreeViewInsertStruct tvis = new TreeViewInsertStruct();
				tvis.hParent = hParent;
				tvis.hInsertAfter = desktopPidl == IntPtr.Zero ? NativeMethods.TVI_LAST : desktopPidl;
				tvis.item.mask = NativeMethods.TVIF_TEXT | NativeMethods.TVIF_IMAGE | NativeMethods.TVIF_SELECTEDIMAGE | NativeMethods.TVIF_PARAM | NativeMethods.TVIF_CHILDREN | NativeMethods.TVIF_STATE;
				tvis.item.pszText = text;
				tvis.item.lParam = record;
				tvis.item.cChildren = HasExpandableChildren(attribs) ? 1 : 0;
				if ((attribs & NodeAttributes.Ghosted) != 0)
				{
					tvis.item.state |= NativeMethods.TVIS_CUT;
					tvis.item.stateMask |= NativeMethods.TVIS_CUT;
				}
				int icon = 0, openIcon = 0;
				LoadNodeAttributes(r, attribs, ref icon, ref openIcon);
				tvis.item.iImage = icon;
				tvis.item.iSelectedImage = openIcon;
				ApplyOverlayIcons(ref tvis.item, r, attribs);

				IntPtr hItem = InsertItem(ref tvis);
				if (hItem == IntPtr.Zero)
				{
					PidlAllocator.Free(r->lpifq);
					Marshal.FreeCoTaskMem(record);
					return;
				}
				r->hItem = hItem;
				nodeHandles[hItem] = record;
				desktopPidl = hItem;

				// With check boxes shown, a new node is checked when its parent is checked and
				// checking propagates (isAutoSized), else unchecked.
				if (hasFocusPending)
					SendTreeItemStyle(hItem, NativeMethods.IndexToStateImageMask((int)(isAutoSized ? NodeCheckStates.Checked : NodeCheckStates.UnChecked)), NativeMethods.TVIS_STATEIMAGEMASK);

				RaiseNodeRightClicked(hItem);
			}
			finally
			{
				Marshal.FreeCoTaskMem(text);
			}
		}

		/// <summary>
		/// Inserts a node that stands for no shell item, with the given text and icons, next to,
		/// before, after or below relativeNode as relation says.
		/// </summary>
		internal unsafe IntPtr InsertCustomNode(IntPtr relativeNode, int relation, IntPtr text, int iconIndex, int selectedIconIndex)
		{
			if (!IsHandleCreated) return IntPtr.Zero;

			TreeViewInsertStruct tvis = new TreeViewInsertStruct();
			switch ((NodeAddRelationTypes)relation)
			{
				case NodeAddRelationTypes.AddAsFirstSibling:
					tvis.hParent = GetParentItem(relativeNode);
					tvis.hInsertAfter = NativeMethods.TVI_FIRST;
					break;
				case NodeAddRelationTypes.AddAsLastSibling:
					tvis.hParent = GetParentItem(relativeNode);
					tvis.hInsertAfter = NativeMethods.TVI_LAST;
					break;
				case NodeAddRelationTypes.AddBefore:
					tvis.hParent = GetParentItem(relativeNode);
					IntPtr previous = GetPreviousSiblingItem(relativeNode);
					tvis.hInsertAfter = previous == IntPtr.Zero ? NativeMethods.TVI_FIRST : previous;
					break;
				case NodeAddRelationTypes.AddAsFirstChild:
					tvis.hParent = relativeNode;
					tvis.hInsertAfter = NativeMethods.TVI_FIRST;
					break;
				case NodeAddRelationTypes.AddAsLastChild:
					tvis.hParent = relativeNode;
					tvis.hInsertAfter = NativeMethods.TVI_LAST;
					break;
				default:
					tvis.hParent = GetParentItem(relativeNode);
					tvis.hInsertAfter = relativeNode;
					break;
			}
			if (tvis.hParent == IntPtr.Zero) tvis.hParent = NativeMethods.TVI_ROOT;

			// A custom node's record has no PIDL; its own handle marks it as a placeholder.
			IntPtr record = NodeRecord.Create(IntPtr.Zero, IntPtr.Zero);
			((NodeRecord*)record)->hItem = IntPtr.Zero;
			tvis.item.mask = NativeMethods.TVIF_TEXT | NativeMethods.TVIF_IMAGE | NativeMethods.TVIF_SELECTEDIMAGE | NativeMethods.TVIF_PARAM;
			tvis.item.pszText = text;
			tvis.item.iImage = iconIndex;
			tvis.item.iSelectedImage = selectedIconIndex;
			tvis.item.lParam = record;

			IntPtr hItem = InsertItem(ref tvis);
			if (hItem == IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(record);
				return IntPtr.Zero;
			}
			((NodeRecord*)record)->hItem = hItem;
			nodeHandles[hItem] = record;
			RaiseNodeRightClicked(hItem);
			return hItem;
		}

		/// <summary>
		/// Inserts the root node for the item childPidl of folder at the top level and fills it
		/// with the items that flags enumerate; desktopPidl then names the root node.
		/// </summary>
		internal unsafe void PopulateRoot(IShellFolder folder, IntPtr parentPidl, IntPtr childPidl, ChildrenType flags)
		{
			desktopPidl = NativeMethods.TVI_LAST;
			InsertChildItem(folder, parentPidl, childPidl, NativeMethods.TVI_ROOT);
			IntPtr root = desktopPidl;
			if (root == NativeMethods.TVI_LAST) return;

			NodeRecord* record = (NodeRecord*)GetItemParam(root).ToPointer();
			IShellFolder rootFolder;
			if (NativeMethods.Succeeded(Helper.BindToObject(RootFolder2, record->lpifq, IntPtr.Zero, ref NativeMethods.IID_IShellFolder, out rootFolder)))
			{
				ArrayList items = new ArrayList();
				CollectChildPidls(rootFolder, items, flags);
				UseStateImage(root, rootFolder, items);
				Helper.ReleaseComObject(rootFolder);
			}
			desktopPidl = root;
		}

		/// <summary>
		/// Fills hItem, which shows folder (full PIDL pidl), with one node per item of the folder.
		/// </summary>
		internal void PopulateChildren(IShellFolder folder, IntPtr pidl, IntPtr hItem)
		{
			if (folder == null) return;
			ArrayList items = new ArrayList();
			CollectChildPidls(folder, items);
			UseStateImage(hItem, folder, items);
			SetNodeExpandable(hItem, GetChildItem(hItem) != IntPtr.Zero);
		}

		/// <summary>
		/// Adds to items the relative PIDLs of the folder's items that the view shows. Files only
		/// with ShowFiles (a compressed folder counts as a file unless AllowZipFolders is set),
		/// hidden items only with ShowHiddenObjects, and items outside the file system only with
		/// ShowSpecialFolders.
		/// </summary>
		internal unsafe void CollectChildPidls(IShellFolder folder, ArrayList items, ChildrenType flags = NativeMethods.DefaultEnumFlags)
		{
			if (!ShowFiles) flags &= ~ChildrenType.NonFolders;
			if (!ShowHiddenObjects) flags &= ~ChildrenType.Hidden;
			if ((flags & ChildrenType.NonFolders) == 0 && ZipFoldersAllowed) flags |= ChildrenType.NonFolders;

			IEnumIDList list;
			if (folder.EnumObjects(UiDialogsEnabled ? Handle : IntPtr.Zero, flags, out list) != NativeMethods.S_OK || list == null)
				return;

			IntPtr pidl;
			while (list.Next(1, &pidl, IntPtr.Zero) == NativeMethods.S_OK)
			{
				NodeAttributes attribs = defaultNodeAttributes | TreeAttributes | NodeAttributes.Hidden;
				IntPtr item = pidl;
				folder.GetAttributesOf(1, new IntPtr(&item), ref attribs);

				bool show = HasDisplayAttribute(attribs) && (attribs & hiddenNodeAttributes) == 0;
				if (!ShowHiddenObjects && (attribs & NodeAttributes.Hidden) != 0) show = false;
				if (!ShowFiles && !HasExpandableChildren(attribs)) show = false;

				if (show) items.Add(pidl);
				else PidlAllocator.Free(pidl);
			}
			Helper.ReleaseComObject(list);
		}

		/// <summary>
		/// Deletes the children of hItem whose item is no longer among items, and takes out of
		/// items (freeing them) those that already have a node, so only new items remain.
		/// </summary>
		internal unsafe void RemoveStaleChildren(IntPtr hItem, IShellFolder folder, ArrayList items)
		{
			IntPtr child = GetChildItem(hItem);
			while (child != IntPtr.Zero)
			{
				IntPtr next = GetNextSiblingItem(child);
				NodeRecord* record = (NodeRecord*)GetItemParam(child).ToPointer();
				if (record != null && !IsPlaceholderItem(record))
				{
					int found = -1;
					for (int i = 0; i < items.Count && found < 0; i++)
						if (NativeMethods.HResultCode(folder.CompareIDs(0, record->lpi, (IntPtr)items[i])) == 0)
							found = i;

					if (found < 0)
						DeleteItem(child);
					else
					{
						PidlAllocator.Free((IntPtr)items[found]);
						items.RemoveAt(found);
					}
				}
				child = next;
			}
		}

		/// <summary>
		/// Finds the node for a path (when not empty) or a full PIDL below hStart and selects it.
		/// </summary>
		internal bool SelectNodeCore(string path, IntPtr pidl, bool add, IntPtr hStart, bool fastMode)
		{
			IntPtr hItem = FV_GetItemFromPath(path, pidl, add, hStart, fastMode);
			if (hItem == IntPtr.Zero) return false;
			SelectNode(hItem);
			EnsureItemVisible(hItem);
			return true;
		}

		/// <summary>
		/// Returns the node below hStart (or hStart itself) that shows the item named by path, or
		/// by the full PIDL when path is empty. With add, nodes on the way are filled from the
		/// shell (through expanding them, or without it in fastMode); without add only nodes
		/// already in the tree are searched. Zero when there is no such node.
		/// </summary>
		internal unsafe IntPtr FV_GetItemFromPath(string path, IntPtr pidl, bool add, IntPtr hStart, bool fastMode)
		{
			if (!IsHandleCreated) return IntPtr.Zero;
			if (hStart == IntPtr.Zero) hStart = GetRootItem();
			if (hStart == IntPtr.Zero) return IntPtr.Zero;

			IntPtr target = pidl;
			if (path != null && path.Length > 0)
			{
				target = Helper.CreateFromPath(UiDialogsEnabled ? Handle : IntPtr.Zero, RootFolder2, path);
				if (target == IntPtr.Zero) return IntPtr.Zero;
			}

			try
			{
				NodeRecord* start = (NodeRecord*)GetItemParam(hStart).ToPointer();
				if (start == null || IsPlaceholderItem(start)) return IntPtr.Zero;

				int startDepth = Helper.GetItemIDCount(start->lpifq);
				int targetDepth = Helper.GetItemIDCount(target);
				if (targetDepth < startDepth) return IntPtr.Zero;
				if (!SamePidlPrefix(start->lpifq, target, startDepth)) return IntPtr.Zero;

				IntPtr current = hStart;
				for (int depth = startDepth + 1; depth <= targetDepth && current != IntPtr.Zero; depth++)
				{
					if (add && GetChildItem(current) == IntPtr.Zero)
					{
						if (fastMode)
						{
							NodeRecord* record = (NodeRecord*)GetItemParam(current).ToPointer();
							IShellFolder folder;
							if (NativeMethods.Succeeded(Helper.BindToObject(RootFolder2, record->lpifq, IntPtr.Zero, ref NativeMethods.IID_IShellFolder, out folder)))
							{
								PopulateChildren(folder, record->lpifq, current);
								Helper.ReleaseComObject(folder);
							}
						}
						else
							ExpandNode(current, NativeMethods.TVE_EXPAND);
					}

					IntPtr match = FindChildOnPath(current, target, depth);
					// An item the node does not show yet (made since it was filled) is added by
					// refreshing the node's children.
					if (match == IntPtr.Zero && add && GetChildItem(current) != IntPtr.Zero)
					{
						TraverseNodes(current);
						match = FindChildOnPath(current, target, depth);
					}
					current = match;
				}
				return current;
			}
			finally
			{
				if (target != pidl) PidlAllocator.Free(target);
			}
		}

		/// <summary>
		/// The child of hItem that shows the first depth items of target, or zero.
		/// </summary>
		private unsafe IntPtr FindChildOnPath(IntPtr hItem, IntPtr target, int depth)
		{
			for (IntPtr child = GetChildItem(hItem); child != IntPtr.Zero; child = GetNextSiblingItem(child))
			{
				NodeRecord* record = (NodeRecord*)GetItemParam(child).ToPointer();
				if (record == null || IsPlaceholderItem(record)) continue;
				if (Helper.GetItemIDCount(record->lpifq) == depth && SamePidlPrefix(record->lpifq, target, depth))
					return child;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// True when the first count items of target name the same item as the list prefix,
		/// as the desktop folder compares them.
		/// </summary>
		private bool SamePidlPrefix(IntPtr prefix, IntPtr target, int count)
		{
			if (count == 0) return true;
			int size = 0;
			IntPtr p = target;
			for (int i = 0; i < count; i++)
			{
				size += Helper.Size(p);
				p = Helper.Next(p);
			}
			IntPtr head = Helper.Alloc(size + 2);
			try
			{
				byte[] bytes = new byte[size];
				Marshal.Copy(target, bytes, 0, size);
				Marshal.Copy(bytes, 0, head, size);
				Marshal.WriteInt16(head, size, 0);
				return NativeMethods.HResultCode(RootFolder2.CompareIDs(0, prefix, head)) == 0;
			}
			finally
			{
				Marshal.FreeCoTaskMem(head);
			}
		}
		#endregion

		/// <summary>
		/// The WPF element that hosts this control, when FolderViewWPF hosts it.
		/// </summary>
		internal object wpfHost;

		#region Context menu
		/// <summary>
		/// The verb of a command of the shown shell context menu, or an empty string.
		/// </summary>
		internal unsafe string GetCommandString(int id)
		{
			if (itemState == null || id < DefaultPadding || id >= minimumWidth)
				return string.Empty;
			byte* verb = stackalloc byte[1000];
			if (itemState.GetCommandString((IntPtr)(id - DefaultPadding), NativeMethods.GCS_VERBW, IntPtr.Zero, (IntPtr)verb, 300) == NativeMethods.S_OK)
				return Marshal.PtrToStringUni((IntPtr)verb);
			if (itemState.GetCommandString((IntPtr)(id - DefaultPadding), NativeMethods.GCS_VERBA, IntPtr.Zero, (IntPtr)verb, 300) == NativeMethods.S_OK)
				return Marshal.PtrToStringAnsi((IntPtr)verb);
			return string.Empty;
		}

		// Bitmaps that ShellMenuItem.SetBitmap made for the menu being shown. A menu does not own
		// its item bitmaps, so they are deleted once the menu is destroyed.
		internal ArrayList menuBitmaps = new ArrayList();

		/// <summary>
		/// Shows the shell context menu for an item at the given point and runs the chosen command.
		/// Every early return still passes through the finally block, so the menu and COM
		/// references are always cleaned up.
		/// </summary>
		internal unsafe void ShowContextMenu(IShellFolder parentFolder, IntPtr itemPidl, ref DragPoint point, IntPtr nodeHandle)
		{
			int result = 0;
			CMINVOKECOMMANDINFO invokeInfo = new CMINVOKECOMMANDINFO();
			int commandId = 0;
			IntPtr menu = IntPtr.Zero;
			bool refocus = false;

			itemState = null;
			cachedShellItems = null;
			IntPtr unknown = IntPtr.Zero;

			menu = NativeMethods.CreatePopupMenu();
			if (menu == IntPtr.Zero)
				return;
			try
			{
				if (parentFolder != null)
				{
					int hRes;
					if (itemPidl != NativeMethods.NullHandle)
						hRes = parentFolder.GetUIObjectOf(Handle, 1u, &itemPidl, ref NativeMethods.IID_IContextMenu, IntPtr.Zero, &unknown);
					else
						hRes = parentFolder.GetUIObjectOf(Handle, 0u, (IntPtr*)(void*)NativeMethods.NullHandle, ref NativeMethods.IID_IContextMenu, IntPtr.Zero, &unknown);
					// A failed HRESULT or a null pointer means there is no handler to query, so no
					// menu is shown.
					if (hRes != 0)
						return;

					if (unknown == IntPtr.Zero)
						return;

					object objUnknown = Marshal.GetObjectForIUnknown(unknown);

					// A folder object that does not expose IContextMenu is wrapped in a proxy so
					// both paths use the same interface.
					itemState = objUnknown as IContextMenu;
					if (itemState == null)
					{
						itemState = new ContextMenuImpl(objUnknown);
						cachedShellItems = itemState as IRegionLookup;
					}
					else
						cachedShellItems = itemState as IRegionLookup;

					uint menuFlags = 4u;
					// The high bit of GetKeyState is set while the key is held down, which adds
					// the extended flag.
					if ((NativeMethods.GetKeyState(16) & 0x8000) != 0)
						menuFlags |= 256u;
					if (this.showIcons)
						menuFlags |= 16u;

					if (cachedShellItems == null)
						result = itemState.QueryContextMenu(menu, 0, DefaultPadding, MaxShortValue, menuFlags);
					else
						result = cachedShellItems.Lookup(menu, 0, DefaultPadding, MaxShortValue, menuFlags);
					// A negative result means the handler failed to fill the menu, so nothing is
					// displayed.
					if (!NativeMethods.SUCCEEDED(result))
						return;
				}

				// Ids from DefaultPadding up to this bound belong to the shell handler, and
				// higher ids are treated as custom items. If DefaultPadding were 1 and the
				// handler added 40 items, shell ids would be 1 to 40 and the bound 41. With no
				// parentFolder, result stays 0, so every tracked id counts as custom.
				minimumWidth = currCmd = NativeMethods.LOWORD((IntPtr)result) + DefaultPadding;
				// A popup handler that cancels takes over the menu, so nothing is tracked here.
				if (RaisePopupContextMenu(menu, nodeHandle))
					return;

				commandId = NativeMethods.TrackPopupMenu(menu, 258u, point.x, point.y, 0, Handle, IntPtr.Zero);
				// Zero means the menu was dismissed without a choice.
				if (commandId == 0)
					return;

				if (commandId >= minimumWidth)
				{
					// 600 bytes hold the 300 two-byte characters that GetMenuString is allowed to
					// write.
					byte* customText = stackalloc byte[600];
					NativeMethods.GetMenuString(menu, commandId, new IntPtr(customText), 300, 0);
					RaiseCustomContextMenuItemSelect(nodeHandle, commandId, new IntPtr(customText));
				}
				else
				{
					string verb = GetCommandString(commandId);
					if (verb == null || verb.Length == 0)
					{
						// The buffer is larger than the 300-character limit passed below, so the
						// read cannot overrun it.
						byte* menuText = stackalloc byte[1000];
						NativeMethods.GetMenuString(menu, commandId, new IntPtr(menuText), 300, 0);
						verb = Marshal.PtrToStringAuto(new IntPtr(menuText));
					}

					// A subscriber can cancel the command here, before anything is invoked.
					if (!RaiseBeforeShellCommandExecute(verb, nodeHandle))
						return;

					// This verb is not sent to the shell. It only sets refocus, which the finally
					// block acts on after cleanup.
					if (verb == StringTable.ReadPackedString(5302))
						refocus = true;
					else
					{
						// The size field must be set before the struct is handed to InvokeCommand.
						invokeInfo.cbSize = Marshal.SizeOf(invokeInfo);
						invokeInfo.fMask = 0;
						invokeInfo.hwnd = Handle;
						// The handler expects the command as an offset from the first id given to
						// QueryContextMenu, not the raw menu id.
						invokeInfo.lpVerb = NativeMethods.MAKEINTRESOURCE(commandId - DefaultPadding);
						invokeInfo.lpParameters = IntPtr.Zero;
						invokeInfo.lpDirectory = IntPtr.Zero;
						invokeInfo.nShow = 1;
						invokeInfo.dwHotKey = 0;
						invokeInfo.hIcon = IntPtr.Zero;

						if (cachedShellItems == null)
							result = itemState.InvokeCommand(new IntPtr(&invokeInfo));
						else
							result = cachedShellItems.Remove(new IntPtr(&invokeInfo));
						if (!NativeMethods.SUCCEEDED(result))
							return;

						// After this verb succeeds, the node count is refreshed and the node is
						// recorded as the active view.
						if (verb == StringTable.ReadPackedString(5233))
						{
							ClearMarkedItem();
							SetItemCut(nodeHandle, true);
							iconHandle = nodeHandle;
						}
					}
				}
			}
			finally
			{
				if (menu != IntPtr.Zero)
				{
					NativeMethods.DestroyMenu(menu);
				}
				foreach (IntPtr bitmap in menuBitmaps)
					NativeMethods.DeleteObject(bitmap);
				menuBitmaps.Clear();
				// The wrappers are released and the fields cleared so a later call starts from
				// null.
				if (itemState != null)
				{
					Helper.ReleaseComObject(itemState);
					itemState = null;
				}
				if (cachedShellItems != null)
				{
					Helper.ReleaseComObject(cachedShellItems);
					cachedShellItems = null;
				}
				// The raw pointer holds its own reference, separate from the runtime wrapper, so
				// it needs a separate release.
				if (unknown != IntPtr.Zero)
				{
					Marshal.Release(unknown);
				}
				// Focus is restored only after the menu and COM objects are gone.
				if (refocus)
				{
					NativeMethods.SetFocus(this.Handle);
					EditLabel(nodeHandle);
				}
			}
		}
		#endregion

		#region Messages
		/// <summary>
		/// Hands the notifications the tree reflects back to the control, the timers, the
		/// keyboard context menu, Enter, clicks on check boxes, shell change notices and the
		/// message posted at handle creation (the licence check) to their handlers.
		/// </summary>
		protected override unsafe void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_REFLECT + NativeMethods.WM_NOTIFY:
					if (OnNotify((NMHDR*)m.LParam.ToPointer(), ref m))
						return;
					break;
				case NativeMethods.WM_TIMER:
					ProcessCustomMessage(ref m);
					return;
				case NativeMethods.WM_CONTEXTMENU:
					WndProcEx(ref m);
					return;
				case WM_KEYDOWN:
					PreprocessMessage(ref m);
					return;
				case NativeMethods.WM_LBUTTONDOWN:
					if (!HandleNodeAttributes((uint)(long)m.WParam, new DragPoint(m.LParam)))
						return;
					break;
				case NativeMethods.WM_LBUTTONUP:
					base.WndProc(ref m);
					DeleteNodeHandle((uint)(long)m.WParam, new DragPoint(m.LParam));
					return;
				case ShellCommandDelete:
					PrintLastError();
					return;
				case NodeUpdateFlag:
					OnShellChange(m.WParam, (int)(long)m.LParam);
					return;
			}
			base.WndProc(ref m);
		}

		private const int WM_KEYDOWN = 0x0100;

		/// <summary>
		/// A shell change notice (AutoUpdate): pidls points at the full PIDLs of the item and, for
		/// a rename, its new name. An item made, removed or renamed refreshes the nodes that show
		/// its folder; any other change refreshes the nodes that show the item.
		/// </summary>
		private unsafe void OnShellChange(IntPtr pidls, int shellEvent)
		{
			const int ItemListChanges = 0x1 | 0x2 | 0x4 | 0x8 | 0x10 | 0x20000; // RENAMEITEM, CREATE, DELETE, MKDIR, RMDIR, RENAMEFOLDER
			if (pidls == IntPtr.Zero) return;
			for (int i = 0; i < 2; i++)
			{
				IntPtr pidl = ((IntPtr*)pidls)[i];
				if (pidl == IntPtr.Zero) continue;
				if ((shellEvent & ItemListChanges) == 0 || Helper.GetItemIDCount(pidl) == 0)
				{
					CollectAffectedNodes(pidl);
					continue;
				}
				IntPtr parent = IntPtr.Zero, last = IntPtr.Zero;
				Helper.SplitItemID(ref parent, ref last, pidl, PidlAllocator);
				CollectAffectedNodes(parent == IntPtr.Zero ? NativeMethods.EmptyPidl : parent);
				if (parent != IntPtr.Zero) PidlAllocator.Free(parent);
			}
		}

		private unsafe bool OnNotify(NMHDR* hdr, ref Message m)
		{
			IntPtr result = IntPtr.Zero;
			int code = hdr->code;
			if (code == NativeMethods.TVN_ITEMEXPANDING)
				HandleNodeExpanding((FrameDescriptor*)hdr, ref result);
			else if (code == NativeMethods.TVN_SELCHANGING)
				HandleBeforeSelect((FrameDescriptor*)hdr, ref result);
			else if (code == NativeMethods.TVN_SELCHANGED)
				HandleDragSelection((FrameDescriptor*)hdr, ref result);
			else if (code == NativeMethods.TVN_DELETEITEM)
				ReleaseItemNode((FrameDescriptor*)hdr, ref result);
			else if (code == NativeMethods.TVN_GETINFOTIP)
				FillItemText((ItemTextInfo*)hdr, ref result);
			else if (code == NativeMethods.TVN_BEGINLABELEDIT)
				HandleBeginLabelEdit((NMTVDISPINFO*)hdr, ref result);
			else if (code == NativeMethods.TVN_ENDLABELEDIT)
				HandleEndLabelEdit((NMTVDISPINFO*)hdr, ref result);
			else if (code == NativeMethods.TVN_BEGINDRAG || code == NativeMethods.TVN_BEGINRDRAG)
				HandleBeginDrag((FrameDescriptor*)hdr, code == NativeMethods.TVN_BEGINDRAG ? 1 : 2);
			else if (code == NativeMethods.NM_CLICK)
				HandleClickNotification((TreeMouseNotifyInfo*)hdr, ref result);
			else if (code == NativeMethods.NM_DBLCLK)
				HandlePreClickNotification((TreeMouseNotifyInfo*)hdr, ref result);
			else if (code == NativeMethods.NM_RCLICK)
				HandleItemSelection((ColorFormat*)hdr, ref result);
			else if (code == NativeMethods.NM_CUSTOMDRAW)
				OnCustomDraw((CustomDrawInfo*)hdr, ref result);
			else
				return false;
			m.Result = result;
			return true;
		}

		/// <summary>
		/// Drags the shell item of the node (button 1 left, 2 right) when AllowDragDrop is set:
		/// the item's own data object goes to DoDragDrop with the effects its attributes allow,
		/// unless a FolderViewDragStart handler cancels. lastErrorCode keeps the button for the
		/// drop target while the drag runs.
		/// </summary>
		private unsafe void HandleBeginDrag(FrameDescriptor* pnm, int button)
		{
			if (!AllowDragDrop) return;
			IntPtr hItem = pnm->Target.ItemHandle;
			NodeRecord* record = (NodeRecord*)pnm->Target.Param.ToPointer();
			if (record == null || record->lpifq == IntPtr.Zero) return;

			IntPtr lastItem = IntPtr.Zero, unknown = IntPtr.Zero;
			IShellFolder parent = Helper.ExtractFolder(ref lastItem, record->lpifq);
			if (parent == null) return;
			NodeAttributes attribs = NodeAttributes.CanCopy | NodeAttributes.CanMove | NodeAttributes.CanLink;
			parent.GetAttributesOf(1, new IntPtr(&lastItem), ref attribs);
			parent.GetUIObjectOf(Handle, 1, &lastItem, ref NativeMethods.IID_IDataObject, IntPtr.Zero, &unknown);
			Helper.ReleaseComObject(parent);
			if (unknown == IntPtr.Zero) return;
			IComDataObject shellData = Marshal.GetObjectForIUnknown(unknown) as IComDataObject;
			Marshal.Release(unknown);
			if (shellData == null) return;

			FOVDataObject data = new FOVDataObject(shellData);
			uint effect = (uint)attribs & 7u;
			if (RaiseDragStart(data, ref effect, button, hItem)) return;

			lastErrorCode = button;
			isDragging = true;
			uint finalEffect = 0;
			NativeMethods.DoDragDrop(data, new FolderViewDropSource(this), effect, ref finalEffect);
			isDragging = false;
			lastErrorCode = 0;
		}

		/// <summary>
		/// A rename starts only when renaming is allowed, the node is a shell item that can be
		/// renamed, and no BeforeLabelEdit handler cancels it; result 1 refuses the edit.
		/// </summary>
		private unsafe void HandleBeginLabelEdit(NMTVDISPINFO* info, ref IntPtr result)
		{
			result = new IntPtr(1);
			if (!AllowNodeRenaming) return;

			NodeRecord* record = (NodeRecord*)info->item.lParam.ToPointer();
			if (record == null || record->lpifq == IntPtr.Zero) return;

			IntPtr lastItem = IntPtr.Zero;
			IShellFolder parent = Helper.ExtractFolder(ref lastItem, record->lpifq);
			if (parent == null) return;
			NodeAttributes attribs = NodeAttributes.CanRename;
			parent.GetAttributesOf(1, new IntPtr(&lastItem), ref attribs);
			Helper.ReleaseComObject(parent);
			if ((attribs & NodeAttributes.CanRename) == 0) return;

			FolderViewNodeLabelEditEventArgs e = RaiseNodeLabelEdited(GetItemText(info->item.hItem), info->item.hItem);
			if (!e.CancelEdit) result = IntPtr.Zero;
		}

		/// <summary>
		/// Renames the shell item to the label that AfterLabelEdit handlers leave; an empty label
		/// (the edit was cancelled) or a failed rename keeps the old label. The result is always
		/// zero, as the node's label is set by the rename.
		/// </summary>
		private unsafe void HandleEndLabelEdit(NMTVDISPINFO* info, ref IntPtr result)
		{
			result = IntPtr.Zero;
			IntPtr hItem = info->item.hItem;
			string label = RaiseNodeLabelEdit(hItem, info->item.pszText);
			if (label == null || label.Length == 0) return;

			// SetName shows the item's new display name itself, so the tree keeps its label.
			FOVTreeNode node = new FOVTreeNode(this, hItem);
			node.SetName(label);
		}
		#endregion
	}
}
