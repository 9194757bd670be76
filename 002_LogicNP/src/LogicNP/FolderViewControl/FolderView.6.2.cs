using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FlagEditors;

namespace LogicNP.FolderViewControl
{
	public partial class FolderView : Control
	{
		/// <summary>
		/// Gets/Sets the FileView control associated with this FolderView
		/// </summary>
		[Description("Gets the FileView control which is associated with this FolderView")]
		[Category("FolderView Properties")]
		[DefaultValue(null)]
		[TypeConverter("LogicNP.FolderViewControl.Design.FileViewConverter, LogicNP.FolderView.Design")]
		public Control FileView 
		{
			get { return fileViewControl; }
			set 
			{
				// Setting the same control again does nothing, so the old link is not undone and
				// re-made.
				if (fileViewControl == value) return;
				if (fileViewControl != null) 
				{
					// The old file view is unhooked by calling its hook method with null before
					// the new control is stored.
					Type t = fileViewControl.GetType();
					fileViewHookMethod = t.GetMethod(ResourceStringTable.ReadString(1802));
					object[] p = new object[] { null };
					// The method is found by name through reflection, so the file view type must
					// expose it as a public method.
					fileViewHookMethod.Invoke(fileViewControl, p);
					fileViewHookMethod = null;
				}
                        
				fileViewControl = value;

				if (fileViewControl != null) 
				{
					Type t1 = fileViewControl.GetType();
					fileViewHookMethod = t1.GetMethod(ResourceStringTable.ReadString(1802));
					object[] p1 = new object[]{this};
					object[] p2 = p1;
					// The new file view gets this FolderView as its partner; afterwards the field
					// holds a second method found by name on the same type.
					object ret = fileViewHookMethod.Invoke(fileViewControl, p2);
					fileViewHookMethod = t1.GetMethod(ResourceStringTable.ReadString(1819));
				}
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PIDL StartingPIDL 
		{
			set 
			{
				// A null value is ignored, so the starting location cannot be cleared through this
				// setter.
				if (value == null) return;
				headerHandle = value.lpi;
			}
            get 
            {
                // Each get wraps the current handle in a new PIDL object.
                return new PIDL(headerHandle);
            }
		}
		private bool ShouldSerializeStartingPIDL() 
		{
			if (headerHandle != NativeMethods.NullPtr)
				return true;
			return false;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetPIDL(object lpi) 
		{
			// Before the window handle exists the selection cannot be set, so the call is dropped.
			if (!IsHandleCreated) return;
			// The loading flag is set only for the duration of the select call.
			isLoading = true;

			IntPtr p = (IntPtr)lpi;
			select_function_internal(string.Empty, p, true, defaultImageHandle, navigateOnSet);
			isLoading = false;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetPIDLS(object lpi) 
		{
			// allowEditing is on only while this select call runs and is turned off again
			// afterwards.
			allowEditing = true;

			IntPtr p = (IntPtr)lpi;
			bool b = select_function_internal(string.Empty, p, true, secondaryPidlHandle, navigateOnSet);

			allowEditing = false;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetSLink(Control c) 
		{
			outerControl = c;
			if (outerControl != null) 
			{
				Type t = c.GetType();
				// The method is looked up by name on the linked control's runtime type; nothing is
				// looked up when the control is null.
				sLinkMethod = t.GetMethod(ResourceStringTable.ReadString(1834));
			}
		}

		[Description("Gets/Sets whether UI dialogs are shown or suppressed")]
		[DefaultValue(typeof(bool), "true")]
		[Category("FolderView Properties")]
		public bool ShowUIDialogs {
			// This property is stored in canEditLabels; AddRootNode uses it to decide whether
			// parsing a path may show UI with this window as owner.
			get { return canEditLabels; }
			set { canEditLabels = value; }
		}

		/// <summary>
		/// Sets the overlay icon for nodes which are showing the associated icon.
		/// </summary>
		/// <param name="iconIndex">just the icon index in the current imagelist.</param>
		/// <returns>-1 if the index is too high, otherwise the overlay index assigned to the icon</returns>
		public int SetOverlayIcon(int iconIndex) 
		{
			// there is a simple 16 overlay icon limitation
			if (expandLevel == 15) return -1;
			expandLevel++;
			// The same counter is both the overlay slot passed to the image list and the value
			// returned to the caller.
			int x = NativeMethods.ImageList_SetOverlayImage(customIconListHandle, iconIndex, expandLevel);
			return expandLevel;
		}

		/// <summary>
		/// Adds an icon to the custom image list and returns its index.
		/// </summary>
		public int AddCustomIcon(Icon icon) {
			return NativeMethods.ImageList_AddIcon(customIconListHandle, icon.Handle);
		}
		/// <summary>
		/// Adds a bitmap to the custom image list and returns its index, or -1 if it could not be added.
		/// </summary>
		public int AddCustomIcon(Bitmap bitmap) {
			int ret = -1;
			if (bitmap == null) return ret;
			IntPtr i = bitmap.GetHbitmap();
			if (i == IntPtr.Zero) return ret;
			// The image list's background color serves as the mask color, so pixels in that color
			// become transparent.
			ret = NativeMethods.ImageList_AddMasked(customIconListHandle, i, NativeMethods.ImageList_GetBkColor(customIconListHandle));
			// The image list keeps its own copy, so the temporary GDI bitmap is deleted whatever
			// the add returned.
			int x = NativeMethods.DeleteObject(i);
			return ret;
		}

		public void SetCheckBoxBitmaps(Bitmap checkBoxStrip, int checkBoxWidth, Color transparentColor) { 
			int color = ColorTranslator.ToWin32(transparentColor);
			if (checkBoxStrip != null)
				checkBoxStrip = checkBoxStrip.Clone() as Bitmap;
			this.LoadCheckBoxImages(checkBoxStrip, checkBoxWidth, color);
		}

		private Bitmap LoadEmbeddedBitmap(string s) 
		{
			Stream stm = Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
			Bitmap tmp = new Bitmap(stm);
			Bitmap b = new Bitmap(tmp);
			tmp.Dispose();
			stm.Close();
			return b;
		}

		private void LoadCheckBoxImages(Bitmap bm, int width, int transparentColor) 
		{
		// if no bitmap is given, use the themed strip or the embedded default
		int tileCt = 33;
		if (bm == null) {
			if (SupportsShellIconCache) {
				// The themed strip is drawn on the desktop DC and returned as a GDI bitmap; it is
				// copied into a managed Bitmap and then deleted so the handle does not leak.
				IntPtr i = CreateCheckBoxStrip();
				bm = Image.FromHbitmap(i);
				int x = NativeMethods.DeleteObject(i);
			}
			// This fallback also covers an empty result from the themed path.
			if (bm == null) bm = LoadEmbeddedBitmap(ResourceStringTable.ReadString(1849));
			// The default strip is 85 pixels wide with 17-pixel tiles, so it holds 85 / 17 = 5
			// images.
			width = 17;
			tileCt = 25;
			// This is 0xFFFFFF, the Win32 value for white, so white pixels in the default strip
			// become transparent.
			transparentColor = 255 + (255 << 8) + (255 << 16);
		}

		int _height = 0, _width = 0;
		int rc = NativeMethods.ImageList_GetIconSize(customIconListHandle, ref _width, ref _height);
		// The current image in this slot is read before the old drag list is released, so it can
		// be replaced below.
		IntPtr oldImg = copy_image(NativeMethods.NullPtr, 2);

		IntPtr themeImg = NativeMethods.ReleaseImageList(dragHoverHandle);
		// The new list uses the custom icon list's height so the check boxes line up with node
		// icons of any size.
		dragHoverHandle = NativeMethods.ImageList_Create(width, _height, tileCt, 5, 1);
		// The strip is padded vertically to the row height because the image list takes tiles of
		// exactly that height.
		Bitmap b2 = this.CreateCenteredBitmap(bm, _height);

			IntPtr bmp = b2.GetHbitmap();
			b2.Dispose();

			// The GDI bitmap is only needed for the add call and is deleted right after.
			int x2 = NativeMethods.ImageList_AddMasked(dragHoverHandle, bmp, transparentColor);
			int x3 = NativeMethods.DeleteObject(bmp);
			IntPtr tmpImg = copy_image(dragHoverHandle, 2);
			// The source bitmap is disposed here; SetCheckBoxBitmaps passes in a clone so the
			// caller's bitmap stays usable.
			bm.Dispose();
		}

		internal Bitmap CreateCenteredBitmap(Bitmap source, int height) 
		{
			Bitmap result = new Bitmap(source.Width, height);
			Graphics g = Graphics.FromImage(result);
			// The background is filled with the window color so the padding rows match the tree
			// background.
			g.FillRectangle(SystemBrushes.Window, 0, 0, source.Width, height);
			// The source is centered with integer division, e.g. a 13-pixel strip in a 16-pixel
			// row is drawn at y = (16 - 13) / 2 = 1. A source taller than the row gets a negative
			// offset and is clipped.
			g.DrawImage(source, 0, (height - source.Height) / 2, source.Width, source.Height);
			g.Dispose();
			return result;
		}

		[Category("FolderView Properties")]
		[Description("Gets/Sets whether zip files are allowed to behave as folders on Windows XP")]
		[DefaultValue(typeof(bool), "false")]
		public bool AllowZipFolders {
			get { return allowZipFoldersFlag; }
			set 
			{ 
				if (allowZipFoldersFlag != value) {
					allowZipFoldersFlag = value;
					if (IsHandleCreated) {
						// The tree is rebuilt from the current root so the new zip setting takes
						// effect on folders already shown.
						int x = set_root_pidl(headerHandle, false);
					}
				}
			}
		}

		[Description("Gets/Sets whether the selected node remains highlighted even when FolderView has lost the focus.")]
		[DefaultValue(typeof(bool), "false")]
		[Category("FolderView Properties")]
		public bool HideSelection {
			get { return hideSelectionFlag; }
			set {
				if (hideSelectionFlag != value) {
					hideSelectionFlag = value;
					if (IsHandleCreated)
						this.refresh_tree_window2(value ? 0x20 : 0, value ? 0x00 : 0x20, 0);
				}
			}
		}

		[Category("FolderView Properties")]
		[Description("Gets/Sets whether a query is made to determine whether a folder has any sub folders")]
		[DefaultValue(typeof(bool), "false")]
		public bool QueryHasSubFolders {
			get { return isDisposing; }
			set {
				if (value == isDisposing) return;
				isDisposing = value;
				if (IsHandleCreated) {
					// A change rebuilds the tree from the current root so folders are queried
					// again.
					int x = set_root_pidl(headerHandle, false);
				}
			}
		}

		/// <summary>
		/// Begins updating the tree
		/// </summary>
		public void BeginUpdate() 
		{
			send_update_message(0);
		}

		/// <summary>
		/// Ends updating of the tree, invalidates the control afterward
		/// </summary>
		public void EndUpdate(bool invalidate) 
		{
			send_update_message(1);
			if (invalidate) Invalidate();
		}

		internal FOVTreeNode CreateFolderNode(bool bnewFolder) 
		{
			IntPtr ptr = IntPtr.Zero;
			ptr = InternalCreateTreeNode();
			FOVTreeNode f = new FOVTreeNode(this, ptr);
			return f.CreateNewFolder(null, bnewFolder);
		}

		/// <summary>
		/// Adds a custom tree node below/above a given node in the tree
		/// </summary>
		/// <param name="relativeNode">The node which is the basis in which the new node is added</param>
		/// <param name="relation">Type determines whether the node is added below/above a given node</param>
		/// <param name="displayName">The name of the custom node</param>
		/// <param name="iconIndex">The index of the node's icon in the image list</param>
		/// <param name="selectedIconIndex">The index of the node's selected icon in the image list</param>
		/// <returns>A object of type FOVTreeNode representing the new node added under the relativeNode</returns>
		public FOVTreeNode AddCustomNode(FOVTreeNode relativeNode, NodeAddRelationTypes relation, string displayName, int iconIndex, int selectedIconIndex) 
		{
			if (relativeNode == null) throw new ArgumentNullException(ResourceStringTable.ReadString(1934));
			// The name is copied to unmanaged memory for the native call and freed right after it,
			// whether or not a node was made.
			IntPtr ptr = Marshal.StringToCoTaskMemAuto(displayName);
			IntPtr value = add_custom_node(relativeNode.InternalNodeIDInternal, (int)relation, ptr, iconIndex, selectedIconIndex);
			Marshal.FreeCoTaskMem(ptr);
			// A zero handle from the native add means no node was added, and null is returned.
			if (value == IntPtr.Zero) return null;
			return new FOVTreeNode(this, value);
		}

		/// <summary>
		/// Adds a custom tree node below/above a given node in the tree
		/// </summary>
		/// <param name="relativeNodeID">The node ID which is the basis in which the new node is added</param>
		/// <param name="relation">Type determines whether the node is added below/above a given node</param>
		/// <param name="displayName">The name of the custom node</param>
		/// <param name="iconIndex">The index of the node's icon in the image list</param>
		/// <param name="selectedIconIndex">The index of the node's selected icon in the image list</param>
		/// <returns>A object of type FOVTreeNode representing the new node added under the relativeNodeID</returns>
		public FOVTreeNode AddCustomNode(IntPtr relativeNodeID, NodeAddRelationTypes relation, string displayName, int iconIndex, int selectedIconIndex) 
		{
			IntPtr ptr = Marshal.StringToCoTaskMemAuto(displayName);
			IntPtr value = add_custom_node(relativeNodeID, (int)relation, ptr, iconIndex, selectedIconIndex);
			Marshal.FreeCoTaskMem(ptr);
			if (value == IntPtr.Zero) return null;
			return new FOVTreeNode(this, value);
		}
		
		/// <summary>
		/// Adds a custom tree node below/above a given node in the tree
		/// </summary>
		/// <param name="relativeNodeID">The node ID which is the basis in which the new node is added</param>
		/// <param name="relativeNode">The node which is the basis in which the new node is added (can be null)</param>
		/// <param name="relation">Type determines whether the node is added below/above a given node</param>
		/// <param name="displayName">The name of the custom node</param>
		/// <param name="iconIndex">The index of the node's icon in the image list</param>
		/// <param name="selectedIconIndex">The index of the node's selected icon in the image list</param>
		/// <returns>The ID of the newly added node.</returns>
		[Obsolete("Use one of the other 'AddCustomNode' overloads which takes either a node ID or the node itself as parameter. See the documentation for more information on each overload.", false)]
		public IntPtr AddCustomNode(IntPtr relativeNodeID, FOVTreeNode relativeNode, NodeAddRelationTypes relation, string displayName, int iconIndex, int selectedIconIndex) 
		{
			IntPtr ptr2;
			// When both arguments are given, the node object wins over the ID.
			if (relativeNode != null) ptr2 = relativeNode.InternalNodeIDInternal;
			else ptr2 = relativeNodeID;
			IntPtr ptr = Marshal.StringToCoTaskMemAuto(displayName);
			IntPtr ptr3 = add_custom_node(ptr2, (int)relation, ptr, iconIndex, selectedIconIndex);
			Marshal.FreeCoTaskMem(ptr);
			return ptr3;
		}

		/// <summary>
		/// Deprecated, use PopupContextMenu event instead
		/// </summary>
		[Obsolete("Use the PopupContextMenu event instead", true)]
		public int AddCustomContextMenuItem(string caption, MenuItemStates state) {
			return 1;
		}

		internal bool SupportsShellIconCache 
		{
			get 
			{
				// The check runs once per process; -1 means not yet tested, and the result is
				// cached as 1 or 0.
				if (NativeMethods.shellIconCacheState == -1)
					NativeMethods.shellIconCacheState = NativeMethods.IsShellIconCacheSupported() ? 1 : 0;
				return (NativeMethods.shellIconCacheState != 0);
			}
		}
		internal bool SupportsExtraLargeIcons 
		{
			get 
			{
				if (NativeMethods.extraLargeIconState == -1)
					NativeMethods.extraLargeIconState = NativeMethods.IsExtraLargeIconSupported() ? 1 : 0;
				return (NativeMethods.extraLargeIconState != 0);
			}
		}

		private int GetMessageResult() 
		{
			return (int)NativeMethods.SendMessage(Handle, 4383, IntPtr.Zero, IntPtr.Zero).ToInt64();
		}

		private IntPtr CreateCheckBoxStrip() 
		{
			IntPtr strip = NativeMethods.NullPtr;
			IntPtr screenDC = NativeMethods.GetDC(NativeMethods.NullPtr);
			strip = NativeMethods.CreateCompatibleBitmap(screenDC, 85, 13);
			IntPtr memDC = NativeMethods.CreateCompatibleDC(screenDC);
			IntPtr oldBitmap = NativeMethods.SelectObject(memDC, strip);

			NativeRect rect = new NativeRect();
			rect.Set(0, 0, 85, 13);
			// Only the low 24 bits are kept, which is the RGB part of the returned color.
			int background = GetMessageResult() & 0xFFFFFF;
			ShellApi.FillSolidRect(memDC, ref rect, background);

			IntPtr theme = NativeMethods.OpenThemeData(Handle, ResourceStringTable.ReadString(1959));
			// Tile 0 is left as plain background; the four themed states follow it at 17-pixel
			// steps across the 85-pixel strip.
			rect.Set(17, 0, 34, 13);
			NativeMethods.DrawThemeBackground(theme, memDC, 3, 1, ref rect, NativeMethods.NullPtr);
			rect.Set(34, 0, 51, 13);
			NativeMethods.DrawThemeBackground(theme, memDC, 3, 5, ref rect, NativeMethods.NullPtr);
			rect.Set(51, 0, 68, 13);
			NativeMethods.DrawThemeBackground(theme, memDC, 3, 9, ref rect, NativeMethods.NullPtr);
			rect.Set(68, 0, 85, 13);
			NativeMethods.DrawThemeBackground(theme, memDC, 3, 7, ref rect, NativeMethods.NullPtr);
			NativeMethods.CloseThemeData(theme);

			// The original bitmap is put back into the memory DC before the DC is deleted, so the
			// strip can be returned and used on its own.
			NativeMethods.SelectObject(memDC, oldBitmap);
			NativeMethods.ReleaseDC(NativeMethods.NullPtr, screenDC);
			NativeMethods.DeleteDC(memDC);
			return strip;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Utilities Utilities 
		{
			get { return utilities; }
		}

		internal IntPtr GetShellIconHandle(IntPtr lpi, ShellIconTypes iconType) 
		{
			IntPtr ret = IntPtr.Zero;
			// Thumbnails have no system image list, so no icon is returned for them.
			if (iconType == ShellIconTypes.Thumbnail) return NativeMethods.NullPtr;
			if (lpi == NativeMethods.NullPtr) {
				IntPtr diPtr = NativeMethods.NullPtr;
				// A null item means the desktop; its location is fetched, used, and freed again.
				int x = NativeMethods.SHGetSpecialFolderLocation(NativeMethods.NullPtr, 0, ref diPtr);
				ret = GetShellIconHandle(diPtr, iconType);
				Marshal.FreeCoTaskMem(diPtr);
				return ret;
			}
			IntPtr h = GetSystemImageList((ShellImageListType)iconType);
						
			int flags = 0x4009;
							
			ShellFileInfo shfi = new ShellFileInfo();
			NativeMethods.SHGetFileInfo(lpi, 0, ref shfi, ShellFileInfo.Size, flags);
				
			// An icon type other than the three listed here returns a zero handle.
			if (iconType == ShellIconTypes.SmallIcon) 
				ret = NativeMethods.GetIconFromImageList(NativeMethods.NullPtr, h, shfi.iIcon);
			else if (iconType == ShellIconTypes.Large) 
				ret = NativeMethods.GetIconFromImageList(NativeMethods.NullPtr, h, shfi.iIcon);
			else if (iconType == ShellIconTypes.ExtraLarge) 
				ret = NativeMethods.GetIconFromImageList(NativeMethods.NullPtr, h, shfi.iIcon);
			return ret;
		}

		internal IntPtr GetShellIconHandleByIndex(int index , ShellIconTypes iconType) 
		{
			IntPtr ret = IntPtr.Zero;
			if (iconType == ShellIconTypes.Thumbnail) return NativeMethods.NullPtr;
			IntPtr h = GetSystemImageList((ShellImageListType)iconType);
				
			if (iconType == ShellIconTypes.SmallIcon) 
				ret = NativeMethods.GetIconFromImageList(NativeMethods.NullPtr, h, index);
			else if (iconType == ShellIconTypes.Large) 
				ret = NativeMethods.GetIconFromImageList(NativeMethods.NullPtr, h, index);
			else if (iconType == ShellIconTypes.ExtraLarge) 
				ret = NativeMethods.GetIconFromImageList(NativeMethods.NullPtr, h, index);
			return ret;
		}

		private void SendViewMessage(int command) 
		{
			// The message is sent only when a file view is linked and its window exists.
			if (fileViewControl == null) return;
			if (!fileViewControl.IsHandleCreated) return;
			IntPtr result = NativeMethods.SendMessage(fileViewControl.Handle, ShellNotifyExpandMessage, (IntPtr)command, NativeMethods.NullPtr);
		}

		private IntPtr GetLastChildPidl(IntPtr pidl) 
		{
			IntPtr next;
			// The pidl is walked item by item until the next one is null, which leaves the last
			// item.
			while ((next = get_next_pidl(pidl)) != NativeMethods.NullPtr)
				pidl = next;
			return pidl;
		}

		/// <summary>
		/// Adds a new parent root node in the FolderView control.
		/// </summary>
		/// <param name="path">The path of the root node to add</param>
		/// <param name="index">The index of the root node in relation with other root nodes</param>
		public FOVTreeNode AddRootNode(string path, int index) 
		{
			// Parsing may show UI owned by this window only when UI dialogs are on.
			IntPtr pidl = ShellApi.ParseDisplayName(canEditLabels ? this.Handle : IntPtr.Zero, desktopFolder, path);
			if (pidl == IntPtr.Zero) return null;

			IntPtr tvi = GetNodeHandleAt(pidl, index);

			// The parsed item is freed right after use, so the node must not depend on this copy.
			nodeFactory.Free(pidl);
			if (tvi == IntPtr.Zero) return null;
			return new FOVTreeNode(this, tvi);		
		}

		/// <summary>
		/// Adds a new parent root node in the FolderView control.
		/// </summary>
		/// <param name="pidl">The PIDL of the root node to add</param>
		/// <param name="index">The index of the root node in relation with other root nodes</param>
		public FOVTreeNode AddRootNode(PIDL  pidl, int index) 
		{
			// A null PIDL returns null rather than throwing.
			if (pidl == null) return null;
			IntPtr tvi = GetNodeHandleAt(pidl.lpi, index);
			if (tvi == IntPtr.Zero) return null;
			return new FOVTreeNode(this, tvi);
		}
	}
}
