using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using System.Runtime.InteropServices;
using System.Reflection;

using LogicNP.FolderViewControl;

namespace App {

	internal partial class FolderBrowserControl: Control {

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetPIDLS(Object lpi) {
			// The flag is set only while the tree is rebuilt, so code run during initialisation
			// can tell this call apart from other changes. lpi must be a boxed IntPtr, or the cast
			// throws.
			settingPidls = true;
			IntPtr ptr = (IntPtr)lpi;
			bool b = InitializeFolderView(String.Empty, ptr, true, pidlHandle, showRoot);
			settingPidls = false;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetSLink(Control Control) {
 			linkedControl = Control;
			if (linkedControl != null) {
				Type t = Control.GetType();
				// The method is looked up by name once, when linking, and cachedSortMethod is null
				// if the linked control has no such method.
				cachedSortMethod = t.GetMethod(StringTable.ReadPackedString(6080));
			}
		}

		/// <summary>
		/// Gets/Sets whether UI dialogs are shown or suppressed
		/// </summary>
		[DefaultValue(true)]
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether UI dialogs are shown or suppressed")]
		public bool ShowDialogs {
			get {
				return showDialogs;
			}
			set {
				showDialogs = value;
			}
		}

		/// <summary>
		/// Registers the given image as the next overlay image and returns its overlay index, or -1 when all overlay slots are used
		/// </summary>
		/// <param name="imageIndex">Index of the image in the image list</param>
		public int NextImageIndex(int imageIndex) {
			// Overlay indices run 1 to 15, so ReloadFlag is capped at 15. The first call registers
			// overlay 1 and returns 1, and the sixteenth call returns -1 without touching the
			// image list.
			if (ReloadFlag == 15) return -1;
			ReloadFlag++;
			NativeMethods.ImageListSetOverlayImage(MenuHandle, imageIndex, ReloadFlag);
			return ReloadFlag;
		}

		/// <summary>
		/// Adds an icon to the image list and returns its index
		/// </summary>
		/// <param name="icon">Icon to add</param>
		public int AddImage(Icon icon) {
			// Throws if icon is null.
			return NativeMethods.ImageListAddIcon(MenuHandle, icon.Handle);
		}

		/// <summary>
		/// Adds a bitmap to the image list and returns its index, or -1 on failure
		/// </summary>
		/// <param name="bitmap">Bitmap to add</param>
		public int AddImage(Bitmap bitmap) {
			int index = -1;
			if (bitmap == null) return index;
			IntPtr hBitmap = bitmap.GetHbitmap();
			if (hBitmap == IntPtr.Zero) return index;
			// The image list's own background colour is used as the mask colour. The GDI bitmap is
			// deleted after being added, and -1 comes back for a null bitmap or a failed
			// conversion.
			index = NativeMethods.ImageListAddMasked(MenuHandle, hBitmap, NativeMethods.ImageListGetBkColor(MenuHandle));
			NativeMethods.DeleteObject(hBitmap);
			return index;
		}

		/// <summary>
		/// Replaces the state images of the tree with the images in the given bitmap strip.
		/// Pass null to restore the default check box images.
		/// </summary>
		/// <param name="GifImage">Bitmap strip holding the images</param>
		/// <param name="ImageIndex">Width of a single image in the strip</param>
		/// <param name="color">Color that is drawn transparent</param>
		public void SetTransparentImage(System.Drawing.Bitmap GifImage, int ImageIndex, System.Drawing.Color color) {
			int clr = System.Drawing.ColorTranslator.ToWin32(color);
			// The copy is disposed at the end of InsertImageIntoList, so the caller's bitmap stays
			// usable.
			if (GifImage != null) GifImage = GifImage.Clone() as System.Drawing.Bitmap;
			InsertImageIntoList(GifImage, ImageIndex, clr);
		}

		private System.Drawing.Bitmap LoadEmbeddedBitmap(string imagename) {
			Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(imagename);
			System.Drawing.Bitmap loaded = new System.Drawing.Bitmap(s);
			System.Drawing.Bitmap tick = new System.Drawing.Bitmap(loaded);
			loaded.Dispose();
			s.Close();
			return tick;
		}

		private void InsertImageIntoList(System.Drawing.Bitmap GifImage, int ImageIndex, int clr) {
			int lenth = 33;
			IntPtr bmIntPtr;
			// A null strip restores the defaults. The themed strip drawn by CreateCheckBitmap is
			// used when the theme check passes, and the embedded resource is used otherwise. Both
			// take 17-pixel cells and treat white as transparent.
			if (GifImage == null) {
				if (IsShellVersionSupported) {
					bmIntPtr = CreateCheckBitmap(); GifImage = System.Drawing.Image.FromHbitmap(bmIntPtr); NativeMethods.DeleteObject(bmIntPtr);
				}
				if (GifImage == null) GifImage = LoadEmbeddedBitmap(StringTable.ReadPackedString(6095));
				ImageIndex = 17;
				lenth = 25;
				clr = NativeMethods.PackRgb(255, 255, 255);
			}
			int width = 0;
			int height = 0;
			// The height comes from the main image list's icon size, so state images line up with
			// the row icons.
			NativeMethods.ImageListGetIconSize(MenuHandle, ref width, ref height);
			// The state image list is detached from the tree before the old list is destroyed, so
			// the tree never holds a destroyed handle.
			SetTreeImageList(NativeMethods.ZeroPointer, 2);
			NativeMethods.ImageListDestroy(bitmapHandle);
			bitmapHandle = NativeMethods.ImageListCreate(ImageIndex, height, lenth, 5, 1);
			System.Drawing.Bitmap bm = CreateWindowBackgroundImage(GifImage, height);
			bmIntPtr = bm.GetHbitmap();
			bm.Dispose();
			NativeMethods.ImageListAddMasked(bitmapHandle, bmIntPtr, clr);
			NativeMethods.DeleteObject(bmIntPtr);
			SetTreeImageList(bitmapHandle, 2);
			// This disposes the strip whether it came from the caller's clone or was created
			// above.
			GifImage.Dispose();
		}

		internal System.Drawing.Bitmap CreateWindowBackgroundImage(System.Drawing.Bitmap ibitmap, int height) {
			System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ibitmap.Width, height);
			System.Drawing.Graphics grx = System.Drawing.Graphics.FromImage(bitmap);
			grx.FillRectangle(System.Drawing.SystemBrushes.Window, 0, 0, ibitmap.Width, height);
			// The strip is centred vertically with integer division. For example, a height of 16
			// and an image height of 13 give an offset of 1. The window-colour fill keeps the
			// padding matching the tree background. The caller owns the returned bitmap.
			grx.DrawImage(ibitmap, 0, (height - ibitmap.Height) / 2, ibitmap.Width, ibitmap.Height);

			grx.Dispose();
			return bitmap;
		}

		/// <summary>
		/// Gets/Sets whether zip files are allowed to behave as folders on Windows XP
		/// </summary>
		[DefaultValue(false)]
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether zip files are allowed to behave as folders on Windows XP")]
		public bool ZipFilesAsFolders {
			get { return zipFilesAsFolders; }
			set {
				// The tree is rebuilt only on an actual change and only once the handle exists.
				// Before that, the value is just stored.
				if (zipFilesAsFolders != value) {
					zipFilesAsFolders = value;
					if (IsHandleCreated) ClearRootPidl(rootPidl, false);
				}
			}
		}

		/// <summary>
		/// Gets/Sets whether the selected node remains highlighted even when FolderView has lost the focus.
		/// </summary>
		[DefaultValue(false)]
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether the selected node remains highlighted even when FolderView has lost the focus.")]
		public bool HighlightSelectionWithoutFocus {
			get { return highlightSelectionWithoutFocus; }
			set {
				if (highlightSelectionWithoutFocus != value) {
					highlightSelectionWithoutFocus = value;
					// Style bit 32 is added when the value is true and removed when it is false.
					if (IsHandleCreated)
						UpdateWindowStyle(value ? 32 : 0, value ? 0 : 32, 0);
				}
			}
		}

		/// <summary>
		/// Gets/Sets whether a query is made to determine whether a folder has any sub folders
		/// </summary>
		[DefaultValue(false)]
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether a query is made to determine whether a folder has any sub folders")]
		public bool CheckForSubFolders {
			get { return checkForSubFolders; }
			set {
				// Setting the same value is ignored, so no rebuild takes place.
				if (value == checkForSubFolders) return;
				checkForSubFolders = value;
				if (IsHandleCreated) ClearRootPidl(rootPidl, false);
			}
		}

		public void ResetTree() {
			// Redraw stays off until RefreshView is called. Each ResetTree call should be paired
			// with a RefreshView call.
			SetRedraw(0);
		}

		public void RefreshView(bool invalidate) {
			SetRedraw(1);
			if (invalidate) Invalidate();
		}

		internal FOVTreeNode CreateNewFolderNode(bool addOnRoot) {
			IntPtr parentPtr = GetExplorerRootNode();
			FOVTreeNode parent = new FOVTreeNode(this, parentPtr);
			return parent.CreateNewFolder(null, addOnRoot);
		}

		public FOVTreeNode AddCustomNode(FOVTreeNode ParentNode, NodeAddRelationTypes AddRelationType, string Text, int iImage, int Sorting) {
			if (ParentNode == null) throw new ArgumentNullException(StringTable.ReadPackedString(6180));
			// The text is copied to COM task memory for the native call and freed straight after,
			// whatever the result.
			IntPtr txt = Marshal.StringToCoTaskMemAuto(Text);
			IntPtr Selected = AddCustomExplorerNode(ParentNode.TreeNodePtr, (int)AddRelationType, txt, iImage, Sorting);
			Marshal.FreeCoTaskMem(txt);
			// A zero handle means the node was not added, so null is returned.
			if (Selected == IntPtr.Zero) return null;
			return new FOVTreeNode(this, Selected);
		}

		public FOVTreeNode AddCustomNode(IntPtr ParentID, NodeAddRelationTypes AddRelationType, string Text, int iImage, int Sorting) {
			IntPtr txt = Marshal.StringToCoTaskMemAuto(Text);
			IntPtr Selected = AddCustomExplorerNode(ParentID, (int)AddRelationType, txt, iImage, Sorting);
			Marshal.FreeCoTaskMem(txt);
			if (Selected == IntPtr.Zero) return null;
			return new FOVTreeNode(this, Selected);
		}

		/// <summary>
		/// Adds a custom node to FolderView
		/// </summary>
		/// <param name="ParentID">
		///		Node ID of this node's parent, if you'd like this node to be inserted as the Sibling or the Child of an existing node.
		///		Used only when ParentNode is null.
		/// </param>
		/// <param name="ParentNode">Parent node, or null to use ParentID</param>
		/// <param name="AddRelationType">Specify where this new node should be inserted</param>
		/// <param name="Text">Node Text</param>
		/// <param name="iImage">Image Index</param>
		/// <param name="Sorting">
		///		Use positive integers for sorting the nodes you add from the lowest to the highest value. 
		///		Minus one will suppress sorting and cause the node to be added to the end of the list.
		///	</param>
		[Obsolete("Use one of the other 'AddCustomNode' overloads which takes either a node ID or the node itself as parameter. See the documentation for more information on each overload.", false)]
		public IntPtr AddCustomNode(IntPtr ParentID, FOVTreeNode ParentNode, NodeAddRelationTypes AddRelationType, string Text, int iImage, int Sorting) { 
			IntPtr parentIDPtr;
			// ParentNode takes precedence, and ParentID is used only when ParentNode is null.
			if (ParentNode != null) parentIDPtr = ParentNode.TreeNodePtr; else parentIDPtr = ParentID;
			IntPtr iText = Marshal.StringToCoTaskMemAuto(Text);
			IntPtr Ptr = AddCustomExplorerNode(parentIDPtr, (int)AddRelationType, iText, iImage, Sorting);
			Marshal.FreeCoTaskMem(iText);
			return Ptr; 
		}

		[Obsolete("Use the PopupContextMenu event instead", true)]
		public int GetContextMenuItemState(string filename, MenuItemStates state) { return 1; }

		internal bool IsShellVersionSupported {
			get {
				// -1 means the check has not been made yet. The result is cached as 1 or 0, so the
				// native check runs at most once.
				if (NativeMethods.CachedMinusOne == -1) NativeMethods.CachedMinusOne = NativeMethods.IsThemed() ? 1 : 0;
				return NativeMethods.CachedMinusOne != 0;
			}
		}

		internal bool IsIconOverlaySupported {
			get {
				// This is cached the same way as IsShellVersionSupported, with -1 meaning not yet
				// checked.
				if (NativeMethods.CachedMinusOne2 == -1) NativeMethods.CachedMinusOne2 = NativeMethods.IsThemedAlt() ? 1 : 0;
				return NativeMethods.CachedMinusOne2 != 0;
			}
		}

		private int GetMessageResult() {
			return unchecked((int)NativeMethods.SendMessage(Handle, 4383, IntPtr.Zero, IntPtr.Zero).ToInt64());
		}

		private IntPtr CreateCheckBitmap() {
			IntPtr hBmp = NativeMethods.ZeroPointer;
			IntPtr hdc = NativeMethods.GetWindowDC(NativeMethods.ZeroPointer);
			// The strip is 85 by 13, which is five cells of about 17 pixels. The first cell keeps
			// only the background fill, and the four themed images follow it.
			hBmp = NativeMethods.CreateCompatibleBitmap(hdc, 85, 13);
			IntPtr compDC = NativeMethods.CreateCompatibleDC(hdc);
			IntPtr hOld = NativeMethods.SelectObject(compDC, hBmp);
			ItemBounds r = new ItemBounds(); r.Set(0, 0, 85, 13);
			// Only the low 24 bits are kept, so the colour is plain RGB.
			int crBackground = GetMessageResult() & 0xFFFFFF;
			PidlHelper.SetItemData(compDC, ref r, crBackground);
			IntPtr hTheme = NativeMethods.OpenThemeData(Handle, StringTable.ReadPackedString(6205));
			r.Set(17, 0, 34, 13);
			NativeMethods.DrawThemeBackground(hTheme, compDC, 3, 1, ref r, NativeMethods.ZeroPointer);
			r.Set(34, 0, 51, 13);
			NativeMethods.DrawThemeBackground(hTheme, compDC, 3, 5, ref r, NativeMethods.ZeroPointer);
			r.Set(51, 0, 68, 13);
			NativeMethods.DrawThemeBackground(hTheme, compDC, 3, 9, ref r, NativeMethods.ZeroPointer);
			r.Set(68, 0, 85, 13);
			NativeMethods.DrawThemeBackground(hTheme, compDC, 3, 7, ref r, NativeMethods.ZeroPointer);
			NativeMethods.CloseThemeData(hTheme);
			NativeMethods.SelectObject(compDC, hOld);
			NativeMethods.ReleaseDC(NativeMethods.ZeroPointer, hdc);
			NativeMethods.DeleteDC(compDC);
			// The caller owns the returned bitmap and must delete it. The temporary DCs are
			// released here.
			return hBmp;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public Utilities Tools { get { return utilities; } }

		internal IntPtr GetShellIconHandle(IntPtr pidl, ShellIconTypes iconType) {
			IntPtr iconPtr = IntPtr.Zero;
			// Thumbnails have no shell image-list icon, so zero is returned.
			if (iconType == ShellIconTypes.Thumbnail) return NativeMethods.ZeroPointer;
			IntPtr desktopPidl, s;
			// A zero pidl stands for the desktop. Its pidl is fetched, resolved by one recursive
			// call, and freed afterwards.
			if (pidl == NativeMethods.ZeroPointer) {
				desktopPidl = NativeMethods.ZeroPointer;
				NativeMethods.SHGetSpecialFolderLocation(NativeMethods.ZeroPointer, 0, ref desktopPidl);
				s = GetShellIconHandle(desktopPidl, iconType);
				Marshal.FreeCoTaskMem(desktopPidl);
				return s;
			}
			IntPtr hIml = GetImageListHandle((ShellImageListType)iconType);
			int flg = 16393;
			ShFileInfo shFileInfo = new ShFileInfo();
			NativeMethods.SHGetFileInfo(pidl, 0, ref shFileInfo, ShFileInfo.Size, flg);
			if ((int)iconType == 0)
				iconPtr = NativeMethods.ImageListGetIconAlt(NativeMethods.ZeroPointer, hIml, shFileInfo.IconIndex);
			else if (iconType == ShellIconTypes.Large)
				iconPtr = NativeMethods.ImageListGetIconAlt(NativeMethods.ZeroPointer, hIml, shFileInfo.IconIndex);
			else if (iconType == ShellIconTypes.ExtraLarge)
				iconPtr = NativeMethods.ImageListGetIconAlt(NativeMethods.ZeroPointer, hIml, shFileInfo.IconIndex);
			return iconPtr;
		}

		internal IntPtr GetShellIconHandleByIndex(int nSubItemIndex, ShellIconTypes iconType) {
			IntPtr retVal = IntPtr.Zero;
			// As in GetShellIconHandle, thumbnails return zero.
			if (iconType == ShellIconTypes.Thumbnail) return NativeMethods.ZeroPointer;
			IntPtr hIml = GetImageListHandle((ShellImageListType)iconType);
			if ((int)iconType == 0)
				retVal = NativeMethods.ImageListGetIconAlt(NativeMethods.ZeroPointer, hIml, nSubItemIndex);
			else if (iconType == ShellIconTypes.Large)
				retVal = NativeMethods.ImageListGetIconAlt(NativeMethods.ZeroPointer, hIml, nSubItemIndex);
			else if (iconType == ShellIconTypes.ExtraLarge)
				retVal = NativeMethods.ImageListGetIconAlt(NativeMethods.ZeroPointer, hIml, nSubItemIndex);
			return retVal;
		}

		private void SendNotifyMessage(int updateState) {
			// Nothing is sent until the target control exists and has a window handle.
			if (expandTarget == null) return;
			if (!expandTarget.IsHandleCreated) return;
			NativeMethods.SendMessage(expandTarget.Handle, ShellNotifyMessage, (IntPtr)updateState, NativeMethods.ZeroPointer);
		}

		private IntPtr GetTopLevelParent(IntPtr root) {
			// This walks up until a node has no parent. A node that is already top level is
			// returned unchanged.
			for (IntPtr tmp = NativeMethods.ZeroPointer; (tmp = GetParentTreeNode(root)) != NativeMethods.ZeroPointer; root = tmp);
			return root;
		}

		/// <summary>
		///		Returns the node corresponding to a specified path, or null if none is found.
		/// </summary>
		/// <param name="path">Path of an existing file/folder</param>
		/// <param name="index"></param>
		public FOVTreeNode FindNodeByPath(string path, int index) {
			// Parsing is given an owner window only when dialogs are allowed, so it can show UI.
			// Otherwise it runs without a window.
			IntPtr pidLocal = PidlHelper.ParseDisplayName(showDialogs ? Handle : IntPtr.Zero, desktopFolder, path);
			if (pidLocal == IntPtr.Zero) return null;
			IntPtr retVal = GetNthSiblingHandle(pidLocal, index);
			// The parsed pidl is freed whether or not a node was found.
			shellAllocator.Free(pidLocal);
			if (retVal == IntPtr.Zero) return null;
			return new FOVTreeNode(this, retVal);
		}

		/// <summary>
		///		Returns the node corresponding to a specified PIDL, or null if none is found.
		/// </summary>
		/// <param name="Pidl">A valid Pidl item.</param>
		/// <param name="index"></param>
		public FOVTreeNode FindNodeByPidl(PIDL Pidl, int index) {
			// A null PIDL returns null instead of throwing.
			if (Pidl == null) return null;
			IntPtr retVal = GetNthSiblingHandle(Pidl.lpi, index);
			if (retVal == IntPtr.Zero) return null;
			return new FOVTreeNode(this, retVal);
		}
	}
}
