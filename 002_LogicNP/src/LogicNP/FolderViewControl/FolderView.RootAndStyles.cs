/*
 * Hosts a shell-folder tree inside a native tree window that the control drives through window
 * messages. Most wrappers send one message only when the handle exists and otherwise return zero,
 * so they are safe to call before creation. OnHandleCreated applies the cached style, colour,
 * indent and theme settings, registers drag and drop, and loads the root. OnHandleDestroyed undoes
 * that setup and frees the native resources. Node enumeration keeps its position in two fields,
 * clipboardPidl and dropTargetPidl, so each walk must start with its First call before any Next
 * call.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Interop;

namespace LogicNP.FolderViewControl
{
	public partial class FolderView : Control
	{
		/// <summary>
		/// Computes (style &amp; ~remove) | add and writes it only if it differs. It returns 1 on a
		/// change and 0 when nothing changed or there is no handle. For example, a style of 0x809
		/// with remove 2048 and add 0 becomes 0x009 and returns 1; repeating the call returns 0. A
		/// nonzero extraSwpFlags is ORed into the SetWindowPos flags so the frame can be refreshed.
		/// </summary>
		internal int SetStyleBits(int remove, int add, int extraSwpFlags)
		{
			if (IsHandleCreated)
			{
				int style = unchecked((int)(long)NativeMethods.GetWindowLongPtr(Handle, NativeMethods.GWL_STYLE));
				int new_style = (style & ~remove) | add;
				if (style == new_style)
					return 0;

				NativeMethods.SetWindowLongPtr(Handle, NativeMethods.GWL_STYLE, (IntPtr)new_style);
				if (extraSwpFlags != 0)
					NativeMethods.SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, 23 | extraSwpFlags);
				return 1;
			}
			return 0;
		}

		internal nint SetImageList(nint imageList, int type)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x1109, (IntPtr)type, imageList);
			return IntPtr.Zero;
		}

		internal nint SetBackColor(int color)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x111D, IntPtr.Zero, (IntPtr)color);
			return IntPtr.Zero;
		}

		internal nint SetTextColor(int color)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x111E, IntPtr.Zero, (IntPtr)color);
			return IntPtr.Zero;
		}

		internal void SetIndent(int indent)
		{
			if (IsHandleCreated)
				NativeMethods.SendMessage(Handle, 0x1107, (IntPtr)indent, IntPtr.Zero);
		}

		/// <summary>
		/// Drop-target COM objects are released before the list is cleared, so no entry is released
		/// twice.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			foreach (IShellDropTarget child in comReferences)
			{
				child.DestroyViewWindow();
				Helper.ReleaseComObject(child);
			}
			comReferences.Clear();

			// Resetting the field to zero stops a second destroy from calling ChangeClipboardChain
			// again.
			if (overlayHandle != IntPtr.Zero)
			{
				NativeMethods.ChangeClipboardChain(Handle, overlayHandle);
				overlayHandle = IntPtr.Zero;
			}

			// The items are deleted and both image lists are detached while the window still
			// exists; the lists themselves are destroyed further down.
			nint hItem = DeleteAllItems();
			nint hChkItem = SetImageList(NativeMethods.NullHandle, 0);
			SetImageList(NativeMethods.NullHandle, 2);
			NativeMethods.RevokeDragDrop(Handle);

			// Zero means nothing is registered, so SHChangeNotifyDeregister is called only for a
			// nonzero value.
			if (selectedIndex != 0)
			{
				int ret = NativeMethods.SHChangeNotifyDeregister(selectedIndex);
				selectedIndex = 0;
			}

			base.OnHandleDestroyed(e);

			if (ImageListHandle != IntPtr.Zero)
			{
				nint ptrRet = NativeMethods.ImageList_Destroy(ImageListHandle);
				ImageListHandle = IntPtr.Zero;
			}

			if (CustomIconListHandle != IntPtr.Zero)
			{
				nint ptrRet = NativeMethods.ImageList_Destroy(CustomIconListHandle);
				CustomIconListHandle = IntPtr.Zero;
			}

			rootPidl = IntPtr.Zero;

			nodeCache.Clear();
			iconCache.Clear();

			// The starting list is freed here, and the field is zeroed so LoadChildren cannot free
			// it again.
			if (StartingPidlHandle != IntPtr.Zero)
			{
				PidlAllocator.Free(StartingPidlHandle);
				StartingPidlHandle = IntPtr.Zero;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			NativeMethods.SendMessage(Handle, NativeMethods.CCM_SETVERSION, (IntPtr)5, (IntPtr)0);

			// Starts from bit 8 and adds one bit for each cached option. With remove set to 0 the
			// cached options only add style bits and never clear one.
			int masks = 8;
			if (!SelectionHidden) masks |= 32;
			if (treeLinesVisible) masks |= 2;
			if (isRootLoaded) masks |= 4;
			if (isSortEnabled) masks |= 1;
			if (isFullRowSelect) masks |= 1024;
			if (isHotTracking) masks |= 512;
			if (isSorting) masks |= 2048;
			if (isHovering) masks |= 4096;
			SetStyleBits(0, masks, 0);

			// A value of -1 means no value was cached, so the message is skipped.
			if (focusedIndex != -1)
			{
				nint ret = NativeMethods.SendMessage(Handle, 0x111B, (IntPtr)focusedIndex, IntPtr.Zero);
			}

			ResetImageList();
			SetCheckBoxBitmaps(null, 0, Color.Empty);

			// A disabled control takes the system Control colour. The custom icon list gets the
			// same background so its icons match the tree.
			int caretColor = Enabled ? backColorWin32 : ColorTranslator.ToWin32(SystemColors.Control);
			nint cc5 = SetBackColor(caretColor);
			int b4 = NativeMethods.ImageList_SetBkColor(CustomIconListHandle, caretColor);

			nint rgb4 = SetTextColor(foreColorWin32);
			SetIndent(iconSizeIndex);

			// RegisterDragDrop needs OLE to be initialised on the thread, so OleRequired must come
			// first.
			Application.OleRequired();
			NativeMethods.RegisterDragDrop(Handle, dragController);

			scrollOffset = NativeMethods.RegisterWindowMessage(PackedStringTable.ReadPackedString(1298));
			NativeMethods.Malloc = NativeMethods.GetMalloc();

			// An Initialize handler can supply a different root. A null result means no override,
			// and the stored starting list is loaded instead.
			PIDL pFilePIDL = TriggerInitialize();
			if (pFilePIDL != null)
				LoadChildren(pFilePIDL.lpi, true);
			else
				LoadChildren(StartingPidlHandle, false);

            // This sentinel value means no value was set, so the message is sent only for other
            // values.
            if (backgroundFlags != unchecked((int)0xFF000000))
                NativeMethods.SendMessage(Handle, 0x1128, IntPtr.Zero, (IntPtr)backgroundFlags);

            // Setting the width to 0 and back gives two real size changes, so resize handling runs
            // even though the final width is unchanged.
            int oldw = Width;

            Width = 0;
            Width = oldw;

			if (!DesignMode && allowsMultiSelect)
				RegisterForNotifications(true);

			// Posting rather than sending queues this message, so it is handled after handle
			// creation has finished.
			nint unused = NativeMethods.PostMessage(Handle, ShellCommandDelete, IntPtr.Zero, IntPtr.Zero);

			SetVistaTheme();
		}

		/// <summary>
		/// Tells whether to use Vista's Tree-view style or the older Explorer style. 
		/// The affect is noticeable only when running in Vista mode.
		/// </summary>
		[Category("FolderView Properties")]
		[DefaultValue(typeof(bool), "true")]
		[Description("Gets/Sets whether Vista-style look is enabled when running on Vista or higher.")]
		public bool EnableVistaTheme
		{
			// The value is stored in isLayoutPending. Before the handle exists the setter only
			// stores it, and OnHandleCreated applies it later through SetVistaTheme.
			get { return isLayoutPending; }
			set 
			{ 
				if (isLayoutPending == value)
					return;
				isLayoutPending = value;
				SetVistaTheme();
			}
		}

		/// <summary>
		/// Does nothing in design mode, without a handle, or before Vista. When the option is
		/// enabled it applies a named theme and sends the message with lParam 68; when disabled it
		/// passes an empty theme name and lParam zero.
		/// </summary>
		private void SetVistaTheme()
		{
			if (IsHandleCreated && NativeMethods.IsVistaOrLater())
				if (!DesignMode)
					if (isLayoutPending)
					{
						int retVal2 = NativeMethods.SetWindowTheme(Handle, PackedStringTable.ReadPackedString(1335), IntPtr.Zero);
						NativeMethods.SendMessage(Handle, 0x112C, (IntPtr)68, (IntPtr)68);
					}
					else
					{
						int retVal2 = NativeMethods.SetWindowTheme(Handle, string.Empty, IntPtr.Zero); // Go back to classic theme
						nint iret4 = NativeMethods.SendMessage(Handle, 0x112C, (IntPtr)68, IntPtr.Zero);
					}
 		}

		/// <summary>
		/// Any exception thrown while writing the trace line is ignored.
		/// </summary>
		private void PrintLastError()
		{
			bool load = FolderViewLicenseProvider.IsLicenseValid(fallbackPath);

			try
			{
				Trace.WriteLine(PackedStringTable.ReadPackedString(1352) + load);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Handlers receive one shared InitializeEventArgs, and its ResolvePidl result, which
		/// may be null, becomes the return value.
		/// </summary>
		internal PIDL TriggerInitialize()
		{
			InitializeEventArgs e = new InitializeEventArgs();
			if (initializeHandlers != null)
				initializeHandlers(this, e);
			return e.ResolvePidl(RootFolder2);
		}

		public event InitializeEventHandler Initialize
		{
			// Synchronized accessors lock the instance, so adding and removing handlers from
			// several threads do not lose subscriptions.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { initializeHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { initializeHandlers -= value; }
		}

		/// <summary>
		/// Tells whether or not the node infotips should be shown.
		/// </summary>
		[Category("FolderView Properties")]
		[DefaultValue(typeof(bool), "false")]
		[Description("Gets/Sets whether infotips are shown for a node when the mouse hovers over it")]
		public bool ShowInfoTips
		{
			// Stored in isSorting, the same flag that OnHandleCreated uses to add style bit 2048.
			// The setter toggles that bit live when a handle exists.
			get { return isSorting; }
			set
			{
				if (isSorting == value)
					return;
				isSorting = value;
				if (IsHandleCreated)
				{
					int res = SetStyleBits(value ? 0 : 2048, value ? 2048 : 0, 0 );
				}
			}
		}

		/// <summary>
		/// Gets/Sets the full path of the root of the FolderView
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets/Sets the full path of the root of the FolderView")]
		public string RootFolder
		{
			// The parsing name of the root, or an empty string for the desktop.
			get { return StartingPidlHandle == IntPtr.Zero ? string.Empty : utilities.GetDisplayNameFromPIDL(new PIDL(StartingPidlHandle), DisplayNameFlags.ForParsing); }
			set
			{
				// Reading Handle forces the window to be created before the path is resolved.
				nint hwnd = Handle;
                // An owner window is passed only when UiDialogsEnabled is set. A zero result
                // leaves the current root unchanged.
                nint newPidlRoot = Helper.CreateFromPath(UiDialogsEnabled ? Handle : IntPtr.Zero, RootFolder2, value);
				if (newPidlRoot != IntPtr.Zero) LoadChildren(newPidlRoot, true);
			}
		}

		/// <summary>
		/// Gets/Sets the fully qualified Item Identifier List(PIDL) of the root node of FolderView
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets/Sets the fully qualified Item Identifier List(PIDL) of the root node of FolderView")]
		public PIDL RootPIDL
		{
			// Each get wraps the current StartingPidlHandle in a new PIDL object.
			get { return new PIDL(StartingPidlHandle); }
			set
			{
                if (value == null)
                    throw new ArgumentNullException();

				nint hwnd = Handle;
                if (value.lpi != IntPtr.Zero)
                {
                    nint folder = IntPtr.Zero;
                    // The control loads a clone instead of the caller's list. A zero lpi falls
                    // through to the parameterless LoadChildren, which rebuilds from the desktop
                    // root.
                    nint newPidlRoot = Helper.ConcatPidls(value.lpi, IntPtr.Zero, ref folder);
                    LoadChildren(newPidlRoot, true);
                }
                else
                    LoadChildren();
			}
		}

		/// <summary>
		/// Set the root folder to the one of the special identified folders in the shell.
		/// </summary>
		/// <param name="folder">Can be one of the special folders id like CSIDL_MYDOCUMENTS, 
		///						CSIDL_INTERNET, etc. </param>
		public void SetSpecialFolderAsRoot(SpecialFolders folder)
		{
			// DESKTOP loads a zero list. A failed SHGetSpecialFolderLocation returns without
			// changing the tree.
			if (folder == SpecialFolders.DESKTOP)
			{
				LoadChildren(IntPtr.Zero, true);
				return;
			}

			nint newPidlRoot = IntPtr.Zero;
			if ( 0!= NativeMethods.SHGetSpecialFolderLocation(Handle, (int)folder, ref newPidlRoot ))
				return;

			if (newPidlRoot != IntPtr.Zero) LoadChildren(newPidlRoot, true);
		}

		/// <summary>
		/// Searches only the direct children of the selected node and selects the match. A
		/// non-empty path is matched against node text; an empty path compares relative lists
		/// through the selected node's folder, using the root folder when its AbsolutePidl is zero.
		/// Returns true if a match was found.
		/// </summary>
		private unsafe bool FindNode(String path, nint pidl)
		{
			nint itemSibling = GetSelectedItem();
			NodeRecord* ti;
			NodeRecord* selected = (NodeRecord*)GetItemParam(itemSibling);

			IShellFolder folder = null;
			bool isFile = (path != String.Empty);
			if (!isFile)
			{
                if ((*selected).lpifq == IntPtr.Zero)
                    folder = RootFolder2;
                else
                    if (NativeMethods.Failed(Helper.BindToObject(RootFolder2, (*selected).lpifq, IntPtr.Zero, ref NativeMethods.IID_IShellFolder, out folder)))
                        return false;
            }

			// The node is expanded first so its children exist before they are walked.
			ExpandNode(itemSibling, 2);
			itemSibling = GetChildItem(itemSibling);

			// Walk the list of items looking for either the item path or the item listing
			while (itemSibling != IntPtr.Zero)
			{
				if (isFile)
				{
					// Test for the item path
					String szItemPath = GetItemText(itemSibling);
					if (path == szItemPath)
					{
						SelectItem(itemSibling, 9u);
						break;
					}
				}
				else
				{
					ti = (NodeRecord*)GetItemParam(itemSibling);
					// Placeholder nodes have no list to compare, so they are skipped.
					if (IsPlaceholderItem(ti))
					{
						itemSibling = GetItemRelative(itemSibling, 1u);
						continue;
					}
					
					// Test the pointers to the IDLs
					int res = folder.CompareIDs(0, (*ti).lpi, pidl);
					if (0 == res)
					{
						SelectItem(itemSibling, 9u);
						break;
					}
				}
				itemSibling = GetItemRelative(itemSibling, 1u);
			}
			return (itemSibling != IntPtr.Zero);
		}

		/// <summary>
		/// Gets the first node in the FolderView.
		/// </summary>
		/// <returns>
		/// Returns the first node in the FolderView.
		/// </returns>
		public FOVTreeNode GetFirstNode()
		{
			// clipboardPidl is the shared cursor that GetNextNode advances, so only one walk over
			// all nodes can run at a time.
			clipboardPidl = GetRootItem();
			if (clipboardPidl == IntPtr.Zero)
				return null;
			return new FOVTreeNode(this, clipboardPidl);
		}

		/// <summary>
		/// Gets the next node in the FolderView from the last node returned through GetFirstNode or successive GetNextNode().
		/// </summary>
		/// <returns>
		/// Returns the next node in the FolderView. Nulls if no more nodes present.
		/// </returns>
		public FOVTreeNode GetNextNode()
		{
			if (clipboardPidl == IntPtr.Zero)
				return null;
			// FindNextVisibleItem visits only items in visible order, so children of collapsed
			// nodes are never returned. Once the walk reaches the end, every later call returns
			// null until GetFirstNode is called again.
			clipboardPidl = FindNextVisibleItem(clipboardPidl);
			if (clipboardPidl == IntPtr.Zero)
				return null;
			return new FOVTreeNode(this, clipboardPidl);
		}

		/// <summary>
		/// Walks visible items from the root and stops at the first one for which
		/// IsNonFileSystemItem is true. The position is kept in dropTargetPidl for
		/// FindNextCheckedNode.
		/// </summary>
		internal FOVTreeNode FindFirstCheckedNode()
		{
			dropTargetPidl = GetRootItem();
			while (dropTargetPidl != IntPtr.Zero)
			{
				if (IsNonFileSystemItem(dropTargetPidl))
					break;
				dropTargetPidl = FindNextVisibleItem(dropTargetPidl);
			}
			if (dropTargetPidl == IntPtr.Zero)
				return null;
			return new FOVTreeNode(this, dropTargetPidl);
		}

		internal FOVTreeNode FindNextCheckedNode()
		{
			if (dropTargetPidl == IntPtr.Zero)
				return null;
			// Moves past the current item first, so the same node is never returned twice.
			dropTargetPidl = FindNextVisibleItem(dropTargetPidl);
			while (dropTargetPidl != IntPtr.Zero)
			{
				if (IsNonFileSystemItem(dropTargetPidl))
                    break;
				dropTargetPidl = FindNextVisibleItem(dropTargetPidl);
			}
			if (dropTargetPidl == IntPtr.Zero)
				return null;
			return new FOVTreeNode(this, dropTargetPidl);
		}

		/// <summary>
		/// IENumerable for list of all checked nodes in the FolderView
		/// </summary>
		[Browsable(false)]
		public IEnumerable CheckedNodes
		{
			// Each read creates a new collection object.
			get
			{
				return new CheckedNodeCollection(this);
			}
		}

		/// <summary>
		/// IENumerable for list of all nodes in the FolderView.
		/// </summary>
		[Browsable(false)]
		public IEnumerable Nodes
		{
			get
			{
				return new AllNodeEnumerator(this);
			}
		}

		[Browsable(false)]
		public StringResourceManager StringResources
		{
			get
			{
				return stringResources;
			}
		}

		/// <summary>
		/// A redraw value of 0 suspends painting and 1 resumes it. LoadChildren brackets its
		/// rebuild with these two calls.
		/// </summary>
		internal void CallBeginEndUpdate(int redraw)
		{
			if (IsHandleCreated)
			{
                nint ret = NativeMethods.SendMessage(Handle, 11, (IntPtr)redraw, IntPtr.Zero);
			}
		}
	
		internal nint DeleteAllItems()
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x1101, IntPtr.Zero, NativeMethods.TVI_ROOT);
			return IntPtr.Zero;
		}

		/// <summary>
		/// Sends the same message as DeleteAllItems, but with a single item instead of the root
		/// marker.
		/// </summary>
		internal nint DeleteItem(nint item)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x1101, IntPtr.Zero, item);
			return IntPtr.Zero;
		}
	
		internal nint ExpandNode(nint item, int dwFlag)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x1102, (IntPtr)dwFlag, item);
			return IntPtr.Zero;
		}
	
		internal nint GetRootItem()
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x110A, (IntPtr)0, IntPtr.Zero);
			return IntPtr.Zero;
		}

        internal nint SelectNode(nint item)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x110B, (IntPtr)9, item);
			return IntPtr.Zero;
		}

        internal nint EnsureVisible(nint item)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, NativeMethods.TVM_ENSUREVISIBLE, IntPtr.Zero, item);
			return IntPtr.Zero;
		}

        internal nint SelectNode(nint item, int dwFlag)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 0x110B, (IntPtr)dwFlag, item);
			return IntPtr.Zero;
		}

        /// <summary>
        /// Selects the item with flag 8 instead of the flag 9 used by SelectNode(item).
        /// </summary>
        internal nint SetDropHighlight(nint item)
		{
			return SelectNode(item, 8);
		}

        /// <summary>
        /// Resets the tree to the root folder. It frees the old starting list, rebuilds with
        /// painting suspended, expands and selects the new root node, and raises the after-select
        /// handler. It returns 1 in every case, including when no handle exists.
        /// </summary>
        internal int LoadChildren()
		{
			if (!IsHandleCreated)
				return 1;

			if (StartingPidlHandle != NativeMethods.NullHandle) PidlAllocator.Free(StartingPidlHandle);
			StartingPidlHandle = NativeMethods.NullHandle;
			
			CallBeginEndUpdate(0);
			DeleteAllItems();
			nint desktop = InsertDesktopItem();
			// Both handle fields start out pointing at the new root node.
			PidlsHandle = PidlHandle = desktop;
			PopulateChildren(RootFolder2, NativeMethods.NullHandle, desktop);
		
			nint expand = ExpandNode(desktop, 2);
			nint desktop2 = SelectNode(desktop);
			if (afterSelectHandler != null)
				afterSelectHandler(this, EventArgs.Empty);

			CallBeginEndUpdate(1);
	
			return 1;
		}

        internal nint GetItem(ref TreeItem item)
        {
            if (IsHandleCreated)
                return NativeMethods.SendMessage(Handle, NativeMethods.TVM_GETITEMW, IntPtr.Zero, ref item);

            return IntPtr.Zero;
        }
        internal nint HitTest(ref PointerRecord info)
        {
            if (IsHandleCreated)
                return NativeMethods.SendMessage(Handle, 0x1111, IntPtr.Zero, ref info);

            return IntPtr.Zero;
        }
        /// <summary>
        /// Fills in the point, sends the hit test, and copies the result's Index into flags. The
        /// return value is the item handle, or zero without a handle.
        /// </summary>
        internal nint HitTest(DragPoint point, ref uint flags)
        {
            PointerRecord info = default(PointerRecord);
            info.Reference = point;
            nint res = HitTest(ref info);
            flags = (uint)info.Index;
            return res;
        }
    }
}
