/*
 * Wraps a native shell tree window as a Windows Forms control: it handles mouse releases and
 * keyboard context-menu requests, and exposes settings, node lookup and color properties. Most
 * property setters store a value in a private field and touch the native window only after
 * IsHandleCreated is true. Visibility options rebuild the tree from the root PIDL in headerHandle,
 * and style options call TreeView_SetStyle. Nodes are returned as new FOVTreeNode wrappers around
 * native item handles, and null means no handle was found. AutoUpdate registers and deregisters
 * shell change notifications through hotItemIndex, which holds the registration id.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FlagEditors;

namespace LogicNP.FolderViewControl {
	/// <summary>
	/// FolderView is a control for .Net Windows Forms applications that gives Windows-Explorer like
	/// folder/file browsing functionality in your own forms.
	/// </summary>
	public partial class FolderView : Control {

		#region FolderView Private Members

		/// <summary>
		/// Reads the cursor position, converts it to client coordinates and hit-tests it. If the
		/// hit flags share any bit with 0x46, it replays the release as a click and a mouse-up at
		/// that client point. A node under the cursor then raises AfterSelect, and result is always
		/// set to zero.
		/// </summary>
		private unsafe void ReleaseNodeSystemItem(NativeItemData* itemData, ref IntPtr result) {
			NativePoint pt = new NativePoint();
			int res = NativeMethods.GetCursorPos(ref pt);
			res = NativeMethods.ScreenToClient(Handle, ref pt);
			uint flags = 0;
			IntPtr hNode = HitTestNode(pt, ref flags);

			// Clicks on the icon, label or state icon are passed on as a click
			if ((flags & 0x46u) != 0u) {
				SimulateClick();
				SimulateMouseUp(0x100000, pt.X, pt.Y);
			}

			if (hNode != IntPtr.Zero)
				RaiseAfterSelect(hNode);
			result = IntPtr.Zero;
		}

		/// <summary>
		/// Uses the same cursor-to-client hit test as ReleaseNodeSystemItem, but only raises
		/// AfterExpand for the node under the cursor. It never simulates a click, and result is
		/// always zeroed.
		/// </summary>
		private unsafe void ReleaseItemPidl(NativeItemData* itemData, ref IntPtr result) {
			NativePoint pt = new NativePoint();
			int res = NativeMethods.GetCursorPos(ref pt);
			res = NativeMethods.ScreenToClient(Handle, ref pt);
			uint flags = 0;
			IntPtr hNode = HitTestNode(pt, ref flags);
            
			if (hNode != IntPtr.Zero)
				RaiseAfterExpand(hNode);

			result = IntPtr.Zero;
		}

		/// <summary>
		/// Converts both corners from client to screen coordinates in place. Both corners shift by
		/// the same offset, so width and height are unchanged.
		/// </summary>
		internal void MapRectPoints(ref NativeRect rect) { 
			NativePoint topLeft = rect.TopLeft;
			NativePoint bottomRight = rect.BottomRight;

			int result = NativeMethods.ClientToScreen(Handle, ref topLeft);
			NativeMethods.ClientToScreen(Handle, ref bottomRight); 
			rect.TopLeft = topLeft;
			rect.BottomRight = bottomRight;
		}

		/// <summary>
		/// In design mode the message goes to the base handler so the designer keeps its own menu.
		/// </summary>
		private unsafe void HandleContextMenuRequest(ref Message m) {
			if (DesignMode) {
				base.WndProc(ref m);
				return;
			}

			NativePoint mousePt = new NativePoint(m.LParam);
			// Only a keyboard request, which carries the point (-1,-1), is handled here; any real
			// mouse point returns with no menu shown.
			if (mousePt.X != -1 || mousePt.Y != -1)
				return;
			// treeLinesVisible is the field behind ShowContextMenus, so turning that property off
			// suppresses this menu.
			if (!treeLinesVisible)
				return;
			#region  Show the menu at the selected item for the keyboard context menu
			IntPtr hSelected = GetSelectedNodeHandle();
			NativePoint menuPt = new NativePoint();
			NativeRect selRect = new NativeRect();
			bool gotRect = GetItemRect(hSelected, ref selRect, true);
			// The rect is mapped to screen coordinates before the anchor point is taken. For
			// example, a screen rect with top 300 and bottom 318 gives a height of 18, so the menu
			// appears at Y = 309, level with the item's middle.
			MapRectPoints(ref selRect);

			menuPt.X = selRect.Left;
			menuPt.Y = selRect.Top + selRect.GetHeight() / 2;
			#endregion

			NativeBuffer* itemData = (NativeBuffer*)GetItemData(hSelected).ToPointer();
			// Desktop items use desktopFolder with no relative PIDL, and rootless items pass no
			// folder at all; both return before any parent folder is bound.
			if (IsDesktopItem(itemData)) {
				ShowContextMenu(desktopFolder, NativeMethods.NullPtr, ref menuPt, hSelected);
				return;
			}
			if (IsRootlessItem(itemData)) {
				ShowContextMenu(null, NativeMethods.NullPtr, ref menuPt, hSelected);
				return;
			}

			ShellFolder parentFolder = null;
			IntPtr relativePidl = NativeMethods.NullPtr;
			// Binding yields the parent folder and fills relativePidl with the item's PIDL
			// relative to it. The folder is released after the menu closes.
			parentFolder = ShellApi.BindToParentFolder(ref relativePidl, itemData->Target);
			ShowContextMenu(parentFolder, relativePidl, ref menuPt, hSelected);
			ShellApi.ReleaseFolder(parentFolder);
			parentFolder = null;
		}

		#endregion
	
		#region FolderView Properties

		[
		Category("FolderView Properties"),
		Description("Gets/Sets the currently selected node"),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public FOVTreeNode SelectedNode {
			// Each read builds a new wrapper, so two reads of the same selection give two separate
			// FOVTreeNode objects.
			get {
				if (!IsHandleCreated)
					return null;

				IntPtr hNode = GetSelectedNodeHandle();
				if (hNode == IntPtr.Zero)
					return null;
				return new FOVTreeNode(this, hNode);
			}
			set {
				// Assigning null is ignored and leaves the current selection in place.
				if (value != null) {
					bool selected = SelectTreeItem(value.ID, 9u);
				}
			}
		}

		protected override void OnEnabledChanged(EventArgs e) {

			base.OnEnabledChanged(e);

			if (!IsHandleCreated)
				return;
			
			// When the control is disabled, the system Control color is shown and the stored
			// backColor is kept. Re-enabling restores it on both the tree and
			// customIconListHandle.
			int colorRef = Enabled ? backColor : 
				ColorTranslator.ToWin32(SystemColors.Control);
			SetBackColor(colorRef);
			int retBackColor = NativeMethods.SetBkColor(customIconListHandle, colorRef);
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether contextmenus are shown when the user right clicks on a node"),
		DefaultValue(true)
		]
		public bool ShowContextMenus {
			get {
				return treeLinesVisible;
			}
			set {
				treeLinesVisible = value;
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether files or non-folder objects are shown"),
		DefaultValue(false)
		]
		public bool ShowFiles {
			get {
				return multiSelectEnabled;
			}
			// ShowFiles, ShowSpecialFolders, ShowHiddenObjects and ShowCheckBoxes all follow this
			// pattern. Setting the same value does nothing; a change rebuilds the tree from the
			// root PIDL in headerHandle, but only once the window exists.
			set {
				if (multiSelectEnabled != value) {
					multiSelectEnabled = value;
					if (IsHandleCreated)
						TreeView_Reset(headerHandle, false);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether special folders like Control Panel, Printers, etc. are shown"),
		DefaultValue(true)
		]
		public bool ShowSpecialFolders {
			get {
				return hasFocusCue;
			}
			set {
				if (hasFocusCue != value) {
					hasFocusCue = value;
					if (IsHandleCreated)
						TreeView_Reset(headerHandle, false);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether hidden objects are shown"),
		DefaultValue(true)
		]
		public bool ShowHiddenObjects {
			get {
				return hideHiddenFiles;
			}
			set {
				if (hideHiddenFiles != value) {
					hideHiddenFiles = value;
					if (IsHandleCreated) {
						TreeView_Reset(headerHandle, false);
					}
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether lines are drawn to show the hierarchy of nodes"),
		DefaultValue(true)
		]
		public bool HasLines {
			get {
				return isRendering;
			}
			// HasLines, HasLinesAtRoot, HasButtons, ExpandSelectedNode and HotTracking pass their
			// bit as the second argument when turned on and as the first when turned off. For
			// example, HasLines = false calls TreeView_SetStyle(2, 0, 0).
			set {
				if (isRendering != value) {
					isRendering = value;
					if (IsHandleCreated)
						TreeView_SetStyle(value ? 0 : 2,
							value ? 2 : 0, 0);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether lines are drawn to link nodes at the root"),
		DefaultValue(false)
		]
		public bool HasLinesAtRoot {
			get {
				return isInitialized;
			}
			set {
				if (isInitialized != value) {
					isInitialized = value;
					if (IsHandleCreated)
						TreeView_SetStyle(value ? 0 : 4,
								value ? 4 : 0, 0);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether plus (+) and minus (-) buttons are drawn next to parent node"),
		DefaultValue(true)
		]
		public bool HasButtons {
			get {
				return isSorted;
			}
			set {
				if (isSorted != value) {
					isSorted = value;
					if (IsHandleCreated)
						TreeView_SetStyle(value ? 0 : 1,
							value ? 1 : 0, 0);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether selecting a node expands it."),
		DefaultValue(false)
		]
		public bool ExpandSelectedNode {
			get {
				return wantsHorizontalScroll;
			}
			set {
				if (wantsHorizontalScroll != value) {
					wantsHorizontalScroll = value;
					if (IsHandleCreated)
						TreeView_SetStyle(value ? 0 : 
                                            1024,
							value ? 1024 : 0, 0);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether check boxes are drawn next to each node"),
		DefaultValue(false)
		]
		public bool ShowCheckBoxes {
			get {
				return autoExpandEnabled;
			}
			set {
				if (autoExpandEnabled != value) {
					autoExpandEnabled = value;
					if (IsHandleCreated) 
						TreeView_Reset(headerHandle, false);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets the indentation of a child node from the parent node"),
		DefaultValue(19)
		]
		public int Indent {
			get {
				return indentWidth;
			}
			set {
				// Unlike SelectionDelay, an out-of-range value throws here rather than being
				// ignored.
				if (value < 19)
					throw new ArgumentOutOfRangeException("Indent", "Can not be less than 19");
				if (indentWidth != value) {
					indentWidth = value;
					SetIndent(value);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether hot tracking is enabled"),
		DefaultValue(false)
		]
		public bool HotTracking {
			get {
				return isCollapsing;
			}
			set {
				if (isCollapsing != value) {
					isCollapsing = value;
					if (IsHandleCreated)
						TreeView_SetStyle(value ? 0 : 512, 
							value ? 512 : 0, 0);
				}
			}
		}

		[
		Category("FolderView Properties"),
		Description("Determines if changes in the shell causes the control to update itself"),
		DefaultValue(true)
		]
		public bool AutoUpdate {
			get {
				return isResizing;
			}
			// A change is only pushed to the shell outside design mode; in the designer the flag
			// is just stored.
			set {
				if (isResizing != value) {
					isResizing = value;
					if (!DesignMode)
						UpdateShellNotification(value);
				}
			}
		}

		/// <summary>
		/// Registration posts shell change notices to this window as message ShellTreeStyleFlags,
		/// covering a null PIDL recursively. The returned id is kept in hotItemIndex.
		/// </summary>
		private void UpdateShellNotification(bool bRegister) {
			if (bRegister) {
				ChangeNotifyEntry shEntry = new ChangeNotifyEntry();
				shEntry.Pidl = NativeMethods.NullPtr;
				shEntry.Recursive = 1;

				hotItemIndex = NativeMethods.SHChangeNotifyRegister(
					Handle, 0xFF | NativeMethods.SHCNRF_NewDelivery, 
					int.MaxValue | NativeMethods.SHCNE_Interrupt, ShellTreeStyleFlags, 1, ref shEntry);

				// A zero id means registration failed, so AutoUpdate is forced back to false to
				// report the real state.
				if (hotItemIndex == 0)
					isResizing = false;
			} else if (hotItemIndex != 0) {
				int result = NativeMethods.SHChangeNotifyDeregister(hotItemIndex);
				hotItemIndex = 0;
			}		
		}

		#endregion

		#region FolderView Public Methods

		public void SelectRootFolder() {
			ChooseRootFolder();
		}

		/// <summary>
		/// Cancelling the folder browser returns a null PIDL and leaves the current root unchanged.
		/// </summary>
		private void ChooseRootFolder() {
			BrowseDialogInfo browseInfo = new BrowseDialogInfo();
			browseInfo.Owner = Handle;
			browseInfo.Title = ResourceStringTable.ReadString(1757);
			browseInfo.Root = NativeMethods.NullPtr;
			browseInfo.Callback = NativeMethods.NullPtr;
			browseInfo.Param = NativeMethods.NullPtr;
			browseInfo.Flags = 0;

			IntPtr selectedPIDL = NativeMethods.SHBrowseForFolder(ref browseInfo);
			if (selectedPIDL == IntPtr.Zero)
				return;

			IntPtr rootPIDL;
			IntPtr desktopPIDL = IntPtr.Zero;
			// Folder id 0 asks for the desktop's PIDL so the selection can be compared with it.
			int hres = NativeMethods.SHGetSpecialFolderLocation(Handle, 0, ref desktopPIDL);

			// The desktop is kept as an empty root
			if (ShellApi.GetPidlSize(selectedPIDL) == ShellApi.GetPidlSize(desktopPIDL))
				if (ShellApi.ComparePidls(selectedPIDL, desktopPIDL, ShellApi.GetPidlSize(desktopPIDL))) {
					ComMemory.Free(selectedPIDL);
					selectedPIDL = NativeMethods.NullPtr;
				}

			rootPIDL = selectedPIDL;
			// The control owns headerHandle: the previous root PIDL is freed before the new one is
			// stored, and the desktop PIDL is freed because it was only used for the comparison.
			ComMemory.Free(desktopPIDL);
			ComMemory.Free(headerHandle);
			headerHandle = rootPIDL;

			if (IsHandleCreated) 
				TreeView_Reset(rootPIDL, false);
		}
		
		public void ResetToDesktop() {
			// Rebuilds the tree through the parameterless TreeView_Reset and ignores its result.
			int result = TreeView_Reset();
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether folders or files shown in the FolderView can be renamed"),
		DefaultValue(true)
		]
		public bool AllowNodeRenaming {
			get {
				return sortEnabled;
			}
			set {
				// AllowNodeRenaming, DefaultKeyHandling, AllowDragDrop and AutoCheckChildren only
				// store a flag and make no native call when set.
				sortEnabled = value;
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether standard keystrokes like Ctrl-C,Ctrl-V,etc are automatically handled like Windows Explorer"),
		DefaultValue(true)
		]
		public bool DefaultKeyHandling {
			get {
				return ownerDrawEnabled;
			}
			set {
				ownerDrawEnabled = value;
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether drag and drop operations are allowed"),
		DefaultValue(true)
		]
		public bool AllowDragDrop {
			get {
				return showRoot;
			}
			set {
				showRoot = value;
			}
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets the amount of delay in milliseconds between the firing of OnBeforeNodeSelect and OnAfterNodeSelect events"),
		DefaultValue(600)
		]
		public int SelectionDelay {
			get {
				return tooltipDelay;
			}
			set {
				// Values outside 0 to 10000 are silently dropped. For example, setting 15000 keeps
				// the previous delay and throws nothing.
				if (value < 0 || value > 10000)
					return;
				tooltipDelay = value;
			}
		}
		
        [Obsolete("Use one of the other 'SelectChild' overloads which takes either a path or a PIDL as the parameter. See the documentation for more information on each overload.", false)]
		public Boolean SelectChild(String path, PIDL pidl) {
			// This obsolete overload rejects a null PIDL, while the obsolete GetNode accepts one.
			if (pidl == null)
				throw new ArgumentNullException("'pidl.lpi'");
			return this.SelectChildInternal(path, pidl.lpi);
		}
    
        /// <summary>
        /// Path-only lookups pass a null PIDL, and PIDL-only lookups pass an empty path, so
        /// SelectChildInternal gets exactly one key.
        /// </summary>
        public Boolean SelectChild(String path) {
            return this.SelectChildInternal(path, NativeMethods.NullPtr);
        }
        public Boolean SelectChild(PIDL pidl) {
			if (pidl == null)
				throw new ArgumentNullException("'pidl.lpi'");
			return this.SelectChildInternal(String.Empty, pidl.lpi);
        }
		
        [Obsolete("Use one of the other 'GetNode' overloads which takes either a path or a PIDL as the parameter. See the documentation for more information on each overload.", false)]
		public FOVTreeNode GetNode(string path, PIDL pidl, bool add) {
			string	p = path;
			// A null PIDL is turned into a null pointer, so this overload searches by path alone.
			IntPtr ptr = (pidl == null) ? NativeMethods.NullPtr : pidl.lpi;
			IntPtr ID = GetNodeInternal(p, ptr, add, this.secondaryPidlHandle, false);
			
			if (ID == IntPtr.Zero)
				return null;
			
			return new FOVTreeNode(this, ID);
		}
	
		/// <summary>
		/// Every GetNode form goes through GetNodeInternal with secondaryPidlHandle, and a zero id
		/// becomes null. The forms without a fastMode argument pass false.
		/// </summary>
		public FOVTreeNode GetNode(string path, bool add) {
			IntPtr ID = GetNodeInternal(path, IntPtr.Zero, add, 
                                    this.secondaryPidlHandle, false);
			
			if (ID == IntPtr.Zero)
				return null;
			
			return new FOVTreeNode(this, ID);
		}

        public FOVTreeNode GetNode(PIDL pidl, bool add) {
			if (pidl == null)
				throw new ArgumentNullException("'pidl.lpi'");
			IntPtr ID = GetNodeInternal(String.Empty, pidl.lpi, add, this.secondaryPidlHandle, false);
			
			if (ID == IntPtr.Zero)
				return null;
			
			return new FOVTreeNode(this, ID);
        }

        public FOVTreeNode GetNode(string path, Boolean add, Boolean fastMode) 
		{
			IntPtr ID = GetNodeInternal(path, IntPtr.Zero, add, 
                                                this.secondaryPidlHandle, fastMode);
			
			if (ID == IntPtr.Zero)
				return null;
			
			return new FOVTreeNode(this, ID);
		}

		public FOVTreeNode GetNode(PIDL pidl, bool add, bool fastMode) 
		{
			if (pidl == null)
				throw new ArgumentNullException("'pidl.lpi'");
			IntPtr ID = GetNodeInternal(String.Empty, pidl.lpi, add, 
                                            this.secondaryPidlHandle, fastMode);
			
			if (ID == IntPtr.Zero)
				return null;
			
			return new FOVTreeNode(this, ID);
		}

		/// <summary>
		/// The id is wrapped without any check that it names an existing node.
		/// </summary>
		public FOVTreeNode GetNodeFromID(IntPtr id) {
			return new FOVTreeNode(this, id);
		}

		[ 
		Description("Gets the window handle of FolderView"),
		Obsolete("Use the Handle property instead", true), Browsable(false), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		DefaultValue(false)
		]
		public IntPtr WindowHandle {
			get {
				return Handle;
			}
		}

		public FOVTreeNode CreateNewFolder(bool editNow) {
			return CreateFolderNode(editNow);
		}

		public void RefreshView() {
			RefreshContents();
		}

		[
		Category("FolderView Properties"),
		Description("Gets/Sets whether checking parent nodes automatically checks/unchecks children"),
		DefaultValue(false)
		]
		public bool AutoCheckChildren {
			get {
				return propagateCheckState;
			}
			set {
				propagateCheckState = value;
			}
		}

		/// <summary>
		/// The hit flags are copied to htInfo even when no node is hit, so callers can still see
		/// where the point fell.
		/// </summary>
		public FOVTreeNode HitTest(ref HitTestInformation htInfo, int x, int y) {
			HitTestRequest ht = new HitTestRequest();
			ht.Point.X = x;
			ht.Point.Y = y;
			IntPtr hNode = HitTestNode(ref ht);
			htInfo = (HitTestInformation)ht.Flags;
			if (hNode == NativeMethods.NullPtr) return null;
			return new FOVTreeNode(this, hNode);
		}

		#endregion

		#region FolderView Default Overrides

		[
		Category("Appearance"),
		Description("Gets/Sets the border style of FolderView"),
		DefaultValue(typeof(BorderStyles), "2")
		]
		public BorderStyles BorderStyle {
			get {
				return (BorderStyles)visualStyleMode;
			}
			set {
				// Values outside 0 to 2 and unchanged values are ignored. A real change calls
				// RecreateHandle, which rebuilds the native window.
				if ((int)value < 0 || (int)value > 2)
					return;
				if (visualStyleMode == (int)value)
					return;
				visualStyleMode = (int)value;
				if (IsHandleCreated)
					RecreateHandle();
			}
		}

		protected override Size DefaultSize {
			get {
				return new Size(200, 200);
			}
		}

		#region BackColor
		[
		Description("Gets/Sets the background color of FolderView")
		]
		public override Color BackColor {
			get {
				return ColorTranslator.FromWin32(backColor);
			}
			set {
				// The color is kept as a Win32 COLORREF. While the control is disabled it is
				// stored but not shown until OnEnabledChanged applies it.
				int colorref = ColorTranslator.ToWin32(value);
				backColor = colorref;
				if (Enabled)
					if (IsHandleCreated) {
						SetBackColor(colorref);
						int retBackColor = NativeMethods.SetBkColor(customIconListHandle, colorref);
					}
			}
		}

		/// <summary>
		/// The designer persists BackColor only when it differs from system color 5. ResetBackColor
		/// puts back SystemColors.Window.
		/// </summary>
		private bool ShouldSerializeBackColor() {
			return backColor != NativeMethods.GetSysColor(5);	
		}

		[
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override void ResetBackColor() {
			BackColor = SystemColors.Window;
		}
		#endregion

		#region ForeColor
		[
		Description("Gets/Sets the text color")
		]
		public override Color ForeColor {
			get {
				return ColorTranslator.FromWin32(foreColor);
			}
			set {
				// Unlike BackColor, the text color is applied whenever the window exists, whether
				// or not the control is enabled.
				int colorRef = ColorTranslator.ToWin32(value);
				foreColor = colorRef;
				if (IsHandleCreated) 
					SetForeColor(colorRef);
			}
		}

		/// <summary>
		/// The designer persists ForeColor only when it differs from system color 8, and
		/// ResetForeColor restores SystemColors.WindowText.
		/// </summary>
		private bool ShouldSerializeForeColor() {
			return foreColor != NativeMethods.GetSysColor(8);	
		}

		[
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override void ResetForeColor() {
			ForeColor = SystemColors.WindowText;
		}
		#endregion

		#endregion
	}

}
