/*
 * Provides the public surface of a shell folder tree control, built on a native tree window that
 * is reached through FV_ helper calls and NativeMethods. Most property setters store the value in
 * a private field. Once the window handle exists, they either push the value to the native tree
 * (styles, colours) or rebuild the tree from StartingPidlHandle through LoadChildren. Click
 * notifications from the tree become hit tests at the current cursor position, which raise
 * selection events. A keyboard-requested context menu is shown for the selected item through its
 * parent shell folder. Lookup methods turn paths or PIDLs into native item handles and wrap them
 * in FOVTreeNode objects, giving null for a zero handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using App.Interop;

namespace LogicNP.FolderViewControl
{
	/// <summary>
	/// Represents a FolderView tree control
	/// </summary>
	public partial class FolderView : Control
	{
		/// <summary>
		/// Handles a click notification: selects the node under the cursor and raises the after-select event
		/// </summary>
		/// <param name="notifyInfo">Notification data sent by the tree</param>
		/// <param name="result">Result returned to the tree</param>
		private unsafe void HandleClickNotification(TreeMouseNotifyInfo* notifyInfo, ref IntPtr result)
		{
			// The position comes from the live cursor, not from notifyInfo. GetCursorPos gives
			// screen coordinates, and ScreenToClient shifts them by the control's origin. For
			// example, screen (300,200) with the client origin at (100,150) becomes (200,50).
			CursorPositionInfo cursor = new CursorPositionInfo();
			NativeMethods.GetCursorPos(ref cursor);
			NativeMethods.ScreenToClient(this.Handle, ref cursor);
			uint hitFlags = 0;
			// FV_HitTest fills hitFlags with the part of the item that was hit and returns the
			// item handle, or zero when the point is over no item.
			IntPtr hitItem = HitTest(cursor, ref hitFlags);
			// icon, label or state icon of an item
			if ((hitFlags & 70u) != 0)
			{
				// Only a hit on an item part replays Click and a left-button MouseUp at the cursor
				// position, so handlers attached to the Control events see the click. A click
				// elsewhere raises neither.
				SimulateClick();
				SimulateMouseUp((int)MouseButtons.Left, cursor.X, cursor.Y);
			}
			// The after-select event is raised for any hit item, including hits outside the
			// flagged parts.
			if (hitItem != IntPtr.Zero)
				RaiseAfterSelect(hitItem);
			// The tree always receives zero as the notification result.
			result = IntPtr.Zero;
		}

		/// <summary>
		/// Handles a notification that precedes a click: raises the before-select event for the node under the cursor
		/// </summary>
		/// <param name="notifyInfo">Notification data sent by the tree</param>
		/// <param name="result">Result returned to the tree</param>
		private unsafe void HandlePreClickNotification(TreeMouseNotifyInfo* notifyInfo, ref IntPtr result)
		{
			// This performs the same cursor-to-client conversion and hit test as
			// HandleClickNotification, so the before-select and after-select events refer to the
			// item under the same point.
			CursorPositionInfo cursor = new CursorPositionInfo();
			NativeMethods.GetCursorPos(ref cursor);
			NativeMethods.ScreenToClient(this.Handle, ref cursor);
			uint hitFlags = 0;
			IntPtr hitItem = HitTest(cursor, ref hitFlags);
			// When the point is over no item, no event is raised, but the result is still set to
			// zero.
			if (hitItem != IntPtr.Zero)
				RaiseBeforeSelect(hitItem);
			result = IntPtr.Zero;
		}

		/// <summary>
		/// Converts the corners of the given bounds from client to screen coordinates
		/// </summary>
		/// <param name="bounds">Bounds to convert</param>
		internal void ConvertBoundsToScreen(ref ClientBounds bounds)
		{
			// The corners are converted on local copies and written back. For example, client
			// bounds (10,20)-(110,40) with the client origin at screen (100,150) become
			// (110,170)-(210,190).
			CursorPositionInfo topLeft = bounds.TopLeft;
			CursorPositionInfo bottomRight = bounds.BottomRight;
			NativeMethods.ClientToScreen(this.Handle, ref topLeft);
			NativeMethods.ClientToScreen(this.Handle, ref bottomRight);
			bounds.TopLeft = topLeft;
			bounds.BottomRight = bottomRight;
		}

		/// <summary>
		/// Shows the context menu of the selected node when it is requested from the keyboard.
		/// </summary>
		/// <param name="msg">Message to be processed</param>
		private unsafe void WndProcEx(ref Message msg) 
		{
			if (this.DesignMode) { base.WndProc(ref msg); return; }

			// LParam packs the point where the menu was requested. The pair (-1,-1) marks a
			// request from the keyboard, which has no mouse position.
			CursorPositionInfo pt = new CursorPositionInfo(msg.LParam);
			if(pt.X != -1 || pt.Y != -1)
				return;		// Not requested from the keyboard

			// showCheckboxes is the field behind ShowContextMenus, so nothing is shown while that
			// property is false.
			if(!this.showCheckboxes) return;

			// The menu belongs to the selected item, not to the item under the mouse. Its client
			// bounds are turned into screen coordinates to place the menu.
			IntPtr	handleCurrent = GetSelectedItem();
			CursorPositionInfo menuPoint = new CursorPositionInfo();
			ClientBounds bounds = new ClientBounds();
			GetItemBounds(handleCurrent, ref bounds, true);
			ConvertBoundsToScreen(ref bounds);

			// The menu opens at the item's left edge, halfway down. For example, bounds with top
			// 170 and height 20 give y = 180.
			menuPoint.X = bounds.Left;
			menuPoint.Y = bounds.Top + bounds.GetHeight()/2;
			// The item's parameter value is treated as a pointer to the TreeViewItemStruct that
			// the tree keeps for the item. The checks below read it to choose the menu's folder.
			TreeViewItemStruct* item = (TreeViewItemStruct*)(void*)GetItemParam(handleCurrent);
			// For an empty item, the menu is built on RootFolder2 with a null child handle.
			if (IsEmptyItem(item))
			{
				ShowContextMenu(RootFolder2, NativeMethods.NullHandle, ref menuPoint, handleCurrent);
				return;
			}
			// For a placeholder item, ShowContextMenu receives no folder at all.
			if (IsPlaceholderItem(item))
			{
				ShowContextMenu(null, NativeMethods.NullHandle, ref menuPoint, handleCurrent);
				return;
			}
			// Open the context menu of the item within its parent folder
			IntPtr relativePidl = NativeMethods.NullHandle;
			// GetParentFolder returns the parent folder and writes the item's PIDL relative to
			// that parent into relativePidl. The menu needs both.
			IShellFolder parentFolder = Helper.ExtractFolder(ref relativePidl, item->lpifq);
			ShowContextMenu(parentFolder, relativePidl, ref menuPoint, handleCurrent);
			// The parent folder is released only after ShowContextMenu returns, so it stays valid
			// while the menu is in use.
			Helper.ReleaseComObject(parentFolder);
		}

		[ DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Gets/Sets the currently selected node"),
		Category("FolderView Properties"),
		Browsable(false)]
		public FOVTreeNode SelectedNode
		{
			get
			{
				// Before the window exists there is no native selection to read, so null is
				// returned.
				if(!IsHandleCreated)
					return null;
				IntPtr selItem = GetSelectedItem();
				if (selItem == IntPtr.Zero)
					return null;
				return new FOVTreeNode(this, selItem);
			}
			set
			{
				// Assigning null is ignored and leaves the current selection in place.
				if (value != null) 
					SelectItem(value.NodeHandle, 9u);
			}
		}

		/// <summary>
		/// Event handler for enabled changes to include disabled colours
		/// </summary>
		/// <param name="e"></param>
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);
			if(!IsHandleCreated)
				return;

			// While disabled, the tree and the custom icon list are painted in the system Control
			// colour. backColorWin32 itself is left unchanged, so re-enabling brings the chosen
			// colour back.
			int bgIndex = Enabled ? backColorWin32 : System.Drawing.ColorTranslator.ToWin32(SystemColors.Control);
			IntPtr pBGColor = SetBackColor(bgIndex);
			NativeMethods.SetImageListBkColor(CustomIconListHandle, bgIndex);
		}

		/// <summary>
		/// Gets/Sets whether contextmenus are shown when the user right clicks on a node
		/// </summary>
		[DefaultValue(true),
		Description("Gets/Sets whether contextmenus are shown when the user right clicks on a node"),
		Category("FolderView Properties")]
		public bool ShowContextMenus {get{return showCheckboxes;} set{showCheckboxes = value;}}

		/// <summary>
		/// Gets/Sets whether files or non-folder objects are shown
		/// </summary>
		[DefaultValue(false),
		Category("FolderView Properties"),
		Description("Gets/Sets whether files or non-folder objects are shown")]
		public bool ShowFiles 
		{
			get{ return isNodeEditing;}
			set 
			{
				if (isNodeEditing != value)
				{
					isNodeEditing = value;
					// Changing the filter rebuilds the whole tree from StartingPidlHandle, so the
					// new setting applies to nodes that are already loaded. Setting the same value
					// again does nothing.
					if(IsHandleCreated) LoadChildren(StartingPidlHandle, false);
				}
			}
		}

		/// <summary>
		/// Gets/Sets whether special folders like Control Panel, Printers, etc. are shown
		/// </summary>
		[DefaultValue(true),
		Category("FolderView Properties"),
		Description("Gets/Sets whether special folders like Control Panel, Printers, etc. are shown")]
		public bool ShowSpecialFolders {get{ return usesVisualStyles;}set {if (usesVisualStyles != value){usesVisualStyles = value;if(IsHandleCreated) LoadChildren(StartingPidlHandle, false);}}}

		/// <summary>
		/// Gets/Sets whether hidden objects are shown
		/// </summary>
		[DefaultValue(true),
		Category("FolderView Properties"),
		Description("Gets/Sets whether hidden objects are shown")]
		public bool ShowHiddenObjects {get{ return autoExpandEnabled;} set {if (autoExpandEnabled != value){autoExpandEnabled = value;if(IsHandleCreated) LoadChildren(StartingPidlHandle, false);}}}

		/// <summary>
		/// Gets/Sets whether lines are drawn to show the hierarchy of nodes
		/// </summary>
		[DefaultValue(true),
		Category("FolderView Properties"),
		Description("Gets/Sets whether lines are drawn to show the hierarchy of nodes")]
		public bool HasLines {get{ return treeLinesVisible;} set {if (treeLinesVisible != value)
															 {
																 treeLinesVisible = value; 
																 // The style bit goes in the first argument when the
																 // value is turned off and in the second when it is
																 // turned on. For example, true gives (0, 2, 0) and
																 // false gives (2, 0, 0). The same pattern is used by
																 // the other style properties below.
																 if(IsHandleCreated)
																	 SetStyleBits(value ? 0 : 2,	// TVS_HASLINES
																	  value ? 2 : 0,
																	  0);
															 }
														 }}

		/// <summary>
		/// Gets/Sets whether lines are drawn to link nodes at the root
		/// </summary>
		[DefaultValue(false),
		Category("FolderView Properties"),
		Description("Gets/Sets whether lines are drawn to link nodes at the root")]
		public bool HasLinesAtRoot {get{ return isRootLoaded;} set {if (isRootLoaded != value)
																	  {
																		  isRootLoaded = value;
																		  if(IsHandleCreated)
																			  SetStyleBits(value ? 0 : 4,	// TVS_LINESATROOT
																			   value ? 4 : 0,
																			   0);
																	  }}}

		/// <summary>
		/// Gets/Sets whether plus (+) and minus (-) buttons are drawn next to parent node
		/// </summary>
		[DefaultValue(true),
		Category("FolderView Properties"),
		Description("Gets/Sets whether plus (+) and minus (-) buttons are drawn next to parent node")]
		public bool HasButtons {get{ return isSortEnabled;} set {if (isSortEnabled != value)
															   {
																   isSortEnabled = value;
																   if(IsHandleCreated)
																	   SetStyleBits(value ? 0 : 1,	// TVS_HASBUTTONS
																	    value ? 1 : 0,
																	    0);
															   }}}

		/// <summary>
		/// Gets/Sets whether selecting a node expands it.
		/// </summary>
		[DefaultValue(false),
		Category("FolderView Properties"),
		Description("Gets/Sets whether selecting a node expands it.")]
		public bool ExpandSelectedNode {get{ return isFullRowSelect;} set {if (isFullRowSelect != value)
																		{
																			isFullRowSelect = value;
																			if(IsHandleCreated)
																				SetStyleBits(value ? 0 : 1024,	// TVS_SINGLEEXPAND
																				 value ? 1024 : 0,
																				 0);
																		}}}

		/// <summary>
		/// Gets/Sets whether check boxes are drawn next to each node
		/// </summary>
		[DefaultValue(false),
		Category("FolderView Properties"),
		Description("Gets/Sets whether check boxes are drawn next to each node")]
		public bool ShowCheckBoxes {get{ return hasFocusPending;} set {if (hasFocusPending != value)
																		{
																			hasFocusPending = value;
																			if(IsHandleCreated) LoadChildren(StartingPidlHandle, false);
																		}}}
		
		/// <summary>
		/// Gets/Sets the indentation of a child node from the parent node
		/// </summary>
		[DefaultValue(19),
		Category("FolderView Properties"),
		Description("Gets/Sets the indentation of a child node from the parent node")]
		public int Indent {get{ return iconSizeIndex;}
			// Values below 19 throw. Unlike the style setters, FV_SetIndent is called whether or
			// not the handle has been created.
			set {if (value < 19) throw new ArgumentOutOfRangeException(ResourceStrings.ReadPackedString(1689), ResourceStrings.ReadPackedString(1700));
				if (iconSizeIndex != value)
				{
					iconSizeIndex = value;
					SetIndent(value);
				}}}

		/// <summary>
		/// Gets/Sets whether hot tracking is enabled
		/// </summary>
		[DefaultValue(false),
		Category("FolderView Properties"),
		Description("Gets/Sets whether hot tracking is enabled")]
		public bool HotTracking {get{ return isHotTracking;} set {if (isHotTracking != value)
																   {
																	   isHotTracking = value;
																	   if(IsHandleCreated)
																		   SetStyleBits(value ? 0 : 512,	// TVS_TRACKSELECT
																		    value ? 512 : 0,
																		    0);
																   }}}

		/// <summary>
		/// Determines if changes in the shell causes the control to update itself
		/// </summary>
		[DefaultValue(true),
		Category("FolderView Properties"),
		Description("Determines if changes in the shell causes the control to update itself")]
		public bool AutoUpdate {get{return allowsMultiSelect;} set{if (allowsMultiSelect != value){allowsMultiSelect = value;if(!this.DesignMode)RegisterForNotifications(value);}}}

		/// <summary>
		/// Turns shell change notifications on or off for this window. selectedIndex holds the
		/// registration id, and zero means not registered.
		/// </summary>
		private void RegisterForNotifications(bool enabled)
		{
			if (enabled)
			{
				// A single entry with a null handle and a value of 1 is passed as the watch list;
				// the count argument of 1 matches it.
				HandlePair ns = new HandlePair();
				ns.Handle = NativeMethods.NullHandle;
				ns.Value = 1;

				// NodeUpdateFlag is the window message that notifications are delivered as.
				// int.MaxValue sets every event bit below the top bit. Reading this.Handle creates
				// the window if it does not exist yet.
				selectedIndex = NativeMethods.SHChangeNotifyRegister(this.Handle, 255 | NativeMethods.ChangeNotifyNewDelivery, int.MaxValue | NativeMethods.ChangeNotifyInterrupt, NodeUpdateFlag, 1, ref ns);
				// A zero id means registration failed. The field behind AutoUpdate is then
				// cleared, so the property reads false.
				if (selectedIndex == 0) 
					this.allowsMultiSelect = false;
			}
			else
			{
				// The id is reset to zero after deregistering, so a second call with false does
				// nothing.
				if(selectedIndex != 0)
				{
					NativeMethods.SHChangeNotifyDeregister(selectedIndex);
					selectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Lets the user browse for the folder to be shown as the root of the tree
		/// </summary>
		public void SelectRootFolder() {BrowseForRootFolder();}

		private void BrowseForRootFolder()
		{
			// The dialog has no fixed root, no display-name buffer, no callback and no flags. Only
			// its owner window and title are set.
			BrowseFolderInfo info = new BrowseFolderInfo();
			info.Owner = this.Handle;
			info.Title = ResourceStrings.ReadPackedString(1757);
			info.RootPidl = NativeMethods.NullHandle;
			info.DisplayName = NativeMethods.NullHandle;
			info.Callback = NativeMethods.NullHandle;
			info.Flags = 0;

			// A zero result, such as from a cancelled dialog, returns at once and leaves the
			// current root unchanged.
			IntPtr chosenPidl = NativeMethods.SHBrowseForFolder(ref info);
			if (chosenPidl == IntPtr.Zero)
				return;

			IntPtr desktopPidl = IntPtr.Zero;
			// The sizes are compared first, and the byte comparison then runs over that shared
			// length, so PIDLs of different length are never compared byte by byte.
			NativeMethods.SHGetSpecialFolderLocation(this.Handle, 0, ref desktopPidl);

			// Choosing the desktop itself resets the root
			if (Helper.TotalSize(chosenPidl) == Helper.TotalSize(desktopPidl)
				&& Helper.CompareMemory(chosenPidl, desktopPidl, Helper.TotalSize(desktopPidl)))
			{
				// Picking the desktop frees the chosen PIDL and stores a null handle as the root.
				PidlAllocator.Free(chosenPidl);
				chosenPidl = NativeMethods.NullHandle;
			}

			IntPtr newRoot = chosenPidl;
			// The desktop PIDL and the old root are freed here. From this point StartingPidlHandle
			// owns the new root.
			PidlAllocator.Free(desktopPidl);
			PidlAllocator.Free(StartingPidlHandle);
			StartingPidlHandle = newRoot;
			// The tree is rebuilt only when the window exists; otherwise only StartingPidlHandle
			// changes.
			if (IsHandleCreated)
				LoadChildren(newRoot, false);
		}

		/// <summary>
		/// Resets the FOV tree to desktop root
		/// </summary>
		public void ResetToDesktop() {LoadChildren();}

		/// <summary>
		/// Gets/Sets whether folders or files shown in the FolderView can be renamed
		/// </summary>
		[DefaultValue(true),
		Category("FolderView Properties"),
		Description("Gets/Sets whether folders or files shown in the FolderView can be renamed")]
		public bool AllowNodeRenaming {get{ return showIcons;} set{showIcons = value;}}

		/// <summary>
		/// Gets/Sets whether standard keystrokes like Ctrl-C,Ctrl-V,etc are automatically handled like Windows Explorer
		/// </summary>
		[DefaultValue(true),
		Category("FolderView Properties"),
		Description("Gets/Sets whether standard keystrokes like Ctrl-C,Ctrl-V,etc are automatically handled like Windows Explorer")]
		public bool DefaultKeyHandling {get{ return AllowEnterRename;} set{AllowEnterRename = value;}}

		/// <summary>
		/// Gets/Sets the amount of delay in milliseconds between the firing of OnBeforeNodeSelect and OnAfterNodeSelect events
		/// </summary>
		[Category("FolderView Properties"),
		Description("Gets/Sets the amount of delay in milliseconds between the firing of OnBeforeNodeSelect and OnAfterNodeSelect events"),
		DefaultValue(600)]
		public int SelectionDelay {get{ return refreshIntervalMs;}
			set{
				   // Values outside 0 to 10000 are ignored silently. For example, setting 15000
				   // keeps the previous delay.
				   if (value < 0)
					   return;
				   if (value > 10000) 
					   return;
				   refreshIntervalMs = value;
			   }}

		/// <summary>
		/// Selects the node corresponding to the given path
		/// </summary>
		/// <param name="path">Name of the path to be selected</param>
		/// <returns>True if operation succeeded, false otherwise.</returns>
		public bool SelectChild(string path) {return FindNode(path, NativeMethods.NullHandle);}

		/// <summary>
		/// Selects the node corresponding to the given PIDL
		/// </summary>
		/// <param name="pidl">PIDL of item to be selected</param>
		/// <returns>True if operation succeeded, false otherwise.</returns>
		public bool SelectChild(PIDL pidl) 
		{
			// Passing a null PIDL throws. The path overload instead passes a null handle, and this
			// overload passes an empty path, so AddPathToTree always receives exactly one of the
			// two.
			if(pidl == null)
			{
				throw new ArgumentNullException(ResourceStrings.ReadPackedString(1397));
			}
			return FindNode(string.Empty, pidl.lpi);
		}

		/// <summary>
		/// Selects the node corresponding to the given path or PIDL
		/// </summary>
		/// <param name="path">Name of the path to be selected</param>
		/// <param name="pidl">PIDL of item to be selected</param>
		/// <returns>True if operation succeeded, false otherwise.</returns>
		[Obsolete("Use one of the other 'SelectChild' overloads which takes either a path or a PIDL as the parameter. See the documentation for more information on each overload.", false)]
		public bool SelectChild(string path, PIDL pidl) 
		{
			if(pidl == null)
			{
				throw new ArgumentNullException(ResourceStrings.ReadPackedString(1397));
			}
			return FindNode(path, pidl.lpi);
		}
		
		/// <summary>
		/// Gets/Sets whether drag and drop operations are allowed
		/// </summary>
		[DefaultValue(true),
		Category("FolderView Properties"),
		Description("Gets/Sets whether drag and drop operations are allowed")]
		public bool AllowDragDrop {get{ return isHandleReady;} set{isHandleReady = value;}}

		/// <summary>
		/// Creates a new node in edit mode
		/// </summary>
		/// <param name="editNow">When true, node will be in edit mode, when false, it will not be in edit mode.</param>
		/// <returns>The FOVTreeNode representing the new node that has been created</returns>
		public FOVTreeNode CreateNewFolder(bool editNow)
		{
			return CreateNewFolderNode(editNow);
		}

		/// <summary>
		/// Gets the window handle of FolderView
		/// </summary>
		[DefaultValue(false),
		Description("Gets the window handle of FolderView"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Obsolete("Use the Handle property instead", true)]
		public IntPtr WindowHandle {get{return this.Handle;}}

		/// <summary>
		/// Refreshes the view
		/// </summary>
		public void RefreshView()
		{
			RefreshSelection();
		}

		/// <summary>
		/// Gets/Sets whether checking parent nodes automatically checks/unchecks children
		/// </summary>
		[Category("FolderView Properties"), 
		Description("Gets/Sets whether checking parent nodes automatically checks/unchecks children"),
		DefaultValue(false)]
		public bool AutoCheckChildren 
		{
			get{return checkPropagation;}
			set {checkPropagation = value;}
		}

		/// <summary>
		/// Returns the node corresponding to the given path within FolderView, creating it if necessary and creating/updating intermediate nodes if needed
		/// </summary>
		/// <param name="path">Path of a shell item (can be file, folder, control panel, printer, etc.)</param>
		/// <param name="add">Generates and adds the node to the tree and returns it</param>
		public FOVTreeNode GetNode(string path, bool add)
		{
			// FV_GetItemFromPath resolves the path against the tree; add lets it create the node
			// and any missing intermediate nodes. A zero handle means no node was found or
			// created, and null is returned.
			IntPtr itemFromPath = FV_GetItemFromPath(path, IntPtr.Zero, add, PidlsHandle, false);
			if(itemFromPath == IntPtr.Zero) return null;
			return new FOVTreeNode(this, itemFromPath);
		}

		/// <summary>
		/// Returns the node corresponding to the given PIDL within FolderView, creating it if necessary and creating/updating intermediate nodes if needed
		/// </summary>
		/// <param name="pidl">PIDL of a shell item (can be file, folder, control panel, printer, etc.)</param>
		/// <param name="add">Generates and adds the node to the tree and returns it</param>
		public FOVTreeNode GetNode(PIDL pidl, bool add)
		{
			if(pidl == null)
			{
				throw new ArgumentNullException(ResourceStrings.ReadPackedString(1397));
			}
			IntPtr itemFromPath = FV_GetItemFromPath(string.Empty, pidl.lpi, add, PidlsHandle, false);
			if(itemFromPath == IntPtr.Zero) return null;
			return new FOVTreeNode(this, itemFromPath);
		}

		/// <summary>
		/// Returns the node corresponding to the given path within FolderView, creating it if necessary and creating/updating intermediate nodes if needed
		/// </summary>
		/// <param name="path">Path of a shell item (can be file, folder, control panel, printer, etc.)</param>
		/// <param name="add">Generates and adds the node to the tree and returns it</param>
		/// <param name="fastMode">When true, the node is looked up in fast mode</param>
		public FOVTreeNode GetNode(string path, bool add, bool fastMode)
		{
			IntPtr itemFromPath = FV_GetItemFromPath(path, IntPtr.Zero, add, PidlsHandle, fastMode);
			if(itemFromPath == IntPtr.Zero) return null;
			return new FOVTreeNode(this, itemFromPath);
		}

		/// <summary>
		/// Returns the node corresponding to the given PIDL within FolderView, creating it if necessary and creating/updating intermediate nodes if needed
		/// </summary>
		/// <param name="pidl">PIDL of a shell item (can be file, folder, control panel, printer, etc.)</param>
		/// <param name="add">Generates and adds the node to the tree and returns it</param>
		/// <param name="fastMode">When true, the node is looked up in fast mode</param>
		public FOVTreeNode GetNode(PIDL pidl, bool add, bool fastMode)
		{
			if(pidl == null)
			{
				throw new ArgumentNullException(ResourceStrings.ReadPackedString(1397));
			}
			IntPtr itemFromPath = FV_GetItemFromPath(string.Empty, pidl.lpi, add, PidlsHandle, fastMode);
			if(itemFromPath == IntPtr.Zero) return null;
			return new FOVTreeNode(this, itemFromPath);
		}

		/// <summary>
		/// Returns the node corresponding to the given path within FolderView, creating it if necessary and creating/updating intermediate nodes if needed
		/// </summary>
		/// <param name="path">Path of a shell item (can be file, folder, control panel, printer, etc.) - for standard shell names like Desktop, or My Computer you may pass their standard shell name as path, e.g. ::{20D04FE0-3AEA-1069-A2D8-08002B30309D}</param>
		/// <param name="pidl">PIDL of the shell item (can be file, folder, control panel, printer, etc.) - for standard shell names like Desktop, or My Computer, their PIDLs may be passed</param>
		/// <param name="add">Generates and adds the node to the tree and returns it</param>
		[Obsolete("Use one of the other 'GetNode' overloads which takes either a path or a PIDL as the parameter. See the documentation for more information on each overload.", false)]
		public FOVTreeNode GetNode(string path, PIDL pidl, bool add)
		{
			// This overload accepts a null PIDL and passes a null handle, leaving the lookup to
			// the path.
			IntPtr itemFromPath = FV_GetItemFromPath(path, ((pidl == null) ? NativeMethods.NullHandle : pidl.lpi), add, PidlsHandle, false);
			if(itemFromPath == IntPtr.Zero) return null;
			return new FOVTreeNode(this, itemFromPath);
		}

		/// <summary>
		/// Gets an existing FOVTreeNode from an ID (given by the FOVTreeNode.ID property)
		/// </summary>
		/// <param name="id">ID of the FOVTreeNode to return</param>
		/// <returns>An existing tree node</returns>
		public FOVTreeNode GetNodeFromID(IntPtr id)
		{
			// The id is wrapped as given, with no check that it names a node currently in the
			// tree.
			return new FOVTreeNode(this, id);
		}

		/// <summary>
		/// Determines the node over which the mouse currently resides
		/// </summary>
		/// <param name="htInfo">Mouse position information</param>
		/// <param name="x">x coordinate of point to <see cref="HitTest">hit test</see></param>
		/// <param name="y">y coordinate of point to <see cref="HitTest">hit test</see></param>
		/// <returns>Node which is hit or null</returns>
		public FOVTreeNode HitTest(ref HitTestInformation htInfo, int x, int y) 
		{
			// The point is in client coordinates. The native hit test returns the item and writes
			// the hit-area flags into Index.
			HitTestInfo hInfo = new HitTestInfo();
			hInfo.Reference.X = x;
			hInfo.Reference.Y = y;
			IntPtr itemFromPath = HitTest(ref hInfo);
			// htInfo receives the flags even when no node is hit, so a caller can tell which empty
			// area the point fell in.
			htInfo = (HitTestInformation)hInfo.Index;
			if (itemFromPath == NativeMethods.NullHandle) return null;
			return new FOVTreeNode(this, itemFromPath);
		}

		/// <summary>
		/// Gets/Sets the border style of FolderView
		/// </summary>
		[DefaultValue(typeof(BorderStyles), "2"),
		Description("Gets/Sets the border style of FolderView"),
		Category("Appearance")]
		public BorderStyles BorderStyle
		{
			get 
			{
				return (BorderStyles)layoutMode;
			}
			set 
			{
				// Values outside 0 to 2 and unchanged values are ignored.
				if ((int)value < 0 || (int)value > 2)
					return;
				
				if (this.layoutMode == (int)value)
					return;

				this.layoutMode = (int)value;
				// The border is applied by recreating the window, so a change made before the
				// handle exists takes effect when the window is first created.
				if (IsHandleCreated)
					RecreateHandle();
			}
		}

		/// <summary>
		/// Returns default size
		/// </summary>
		protected override Size DefaultSize
		{
			// Windows Forms uses this size when the control is created without an explicit size.
			get {return new Size(200, 200);}
		}

		/// <summary>
		/// Gets/Sets the background color of FolderView
		/// </summary>
		[Description("Gets/Sets the background color of FolderView")]
		public override Color BackColor 
		{
			get{return(System.Drawing.ColorTranslator.FromWin32(backColorWin32));}
			set
			{
				// The colour is stored as a Win32 value whatever the state. It is pushed to the
				// tree and the icon list only while the control is enabled and its window exists,
				// and OnEnabledChanged applies it later otherwise.
				int c = System.Drawing.ColorTranslator.ToWin32(value);
				backColorWin32 = c;
				if(Enabled)
				if(IsHandleCreated)
				{
					IntPtr pBGColor = SetBackColor(c);
					NativeMethods.SetImageListBkColor(CustomIconListHandle, c);
				}
			}
		}

		private bool ShouldSerializeBackColor()
		{
			// The designer finds this method by the ShouldSerialize naming convention. BackColor
			// is persisted only when it differs from the current system colour for index 5, so an
			// unchanged colour follows the theme.
			return (backColorWin32 != NativeMethods.GetSysColor(5));
		}

		/// <summary>
		/// Resets the background color of FolderView to the default
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ResetBackColor() 
		{BackColor = SystemColors.Window;}

		/// <summary>
		/// Gets/Sets the text color
		/// </summary>
		[Description("Gets/Sets the text color")]
		public override Color ForeColor 
		{
			get{return(System.Drawing.ColorTranslator.FromWin32(foreColorWin32));}
			set
			{
				int c = System.Drawing.ColorTranslator.ToWin32(value);
				foreColorWin32 = c;
				// The stored value is pushed to the tree only when the window exists.
				if(IsHandleCreated)
				{IntPtr pFGColor = SetTextColor(c);}
			}
		}

		private bool ShouldSerializeForeColor()
		{
			// ForeColor is persisted only when it differs from the current system colour for index
			// 8.
			return (foreColorWin32 != NativeMethods.GetSysColor(8));
		}
	}
}
