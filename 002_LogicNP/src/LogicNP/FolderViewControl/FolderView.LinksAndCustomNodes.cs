/*
 * Implements the public surface of a shell folder tree control: linking a companion file-list
 * control, choosing the folder to browse, and adding custom icons, overlays, checkbox state
 * images, custom nodes and extra root nodes. The companion controls are wired through reflection:
 * a method is looked up by name on their runtime type and invoked, so they only need the right
 * public methods. Most work passes to native helpers (InsertCustomNode, InsertRootPidl,
 * LoadChildren, SetTreeImageList) that act on the tree window, so several calls only do anything
 * once the handle exists. Images live in native image lists whose handles this class creates,
 * replaces and destroys itself.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Resources;
using App.Interop;

namespace LogicNP.FolderViewControl
{
	public partial class FolderView : Control
	{		
		#region Properties (public)

		/// <summary>
		/// This method returns the control back to it's default state. The ForeColor is set
		/// to the control's default value.
		/// </summary>
		[
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override void ResetForeColor()
		{
			// Used as the reset target so the designer can restore the system window-text colour.
			this.ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// Gets/Sets the FileView control which is associated with this FolderView
		/// </summary>
		[
		DefaultValue(typeof(object), null),
		Category("FolderView Properties"),
		Description("Gets the FileView control which is associated with this FolderView"),
		TypeConverter("LogicNP.FolderViewControl.Design.FileViewConverter, LogicNP.FolderView.Design")
		]
		public Control FileView
		{
			get { return fileViewControl; }
			set
			{ 
				// Reassigning the same control would otherwise detach and reattach it for no
				// reason.
				if( fileViewControl == value ) return; // nothing is changed
				
				if ( fileViewControl != null )
				{
					Type t = fileViewControl.GetType();
					// The outgoing control is told to detach by invoking this method with a single
					// null argument; its type must expose a public method of this name, or
					// GetMethod returns null and Invoke throws. The names are those of the plain-text
					// copy of this property (001 App/FolderBrowserControl.5.cs); the file list names
					// its SetFolderView method SetFLink.
					fileViewMethod = t.GetMethod( "SetFLink" );
				
					object[] MyParams = new object[1];
					object objRet;
					objRet = fileViewMethod.Invoke( fileViewControl, MyParams );
					
					fileViewMethod = null;
				}

				// The new control is stored before the attach call, so any callback during that
				// call already sees it as linked.
				fileViewControl = value;

				if( fileViewControl != null ) 
				{
					Type t = fileViewControl.GetType();
					fileViewMethod = t.GetMethod( "SetFLink" );
				
					object[] MyParams = { this };
					object objRet;
					objRet = fileViewMethod.Invoke( fileViewControl, MyParams );			

					// After attaching, the field holds a different method of the same control,
					// kept for later calls; after detaching with no replacement it stays null.
					fileViewMethod = t.GetMethod( "SetPIDL" );
				}
			}
		}		

		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public PIDL StartingPIDL
		{
			get
			{
				// Each read wraps the current handle in a new PIDL object; the handle itself stays
				// owned by the control.
				return new PIDL(StartingPidlHandle);
            }
			set
			{
				// A null value is ignored, so this setter cannot clear the starting folder.
				if (value == null) return;
				StartingPidlHandle = value.lpi;
			}
		}

		private bool ShouldSerializeStartingPIDL()
		{
			// The designer writes this property into generated code only when a starting folder
			// has been set.
			return StartingPidlHandle != NativeMethods.NullPtr;
		}

		/// <summary>
		/// This method sets the PIDL to browse
		/// </summary>
		[
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public void SetPIDL(object lpi)
		{
			if( !IsHandleCreated ) return;

			// IsSelecting brackets the population call so handlers it triggers can tell a
			// programmatic selection from a user one.
			IsSelecting = true;
			IntPtr lpi2 = (IntPtr)lpi;
			bool bgood = SelectNodeCore(String.Empty, lpi2, true, PidlHandle, SilentNavigation);
			IsSelecting = false;
		}

		/// <summary>
		/// This method sets the PIDLs to browse
		/// </summary>
		[
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public void SetPIDLS(object lpi)
		{
			// Unlike SetPIDL this does not wait for the window handle; IsSettingPidls marks the
			// call for the same reason as IsSelecting.
			IsSettingPidls = true;
			IntPtr lpi2 = (IntPtr)lpi;
			SelectNodeCore(String.Empty, lpi2, true, PidlsHandle, SilentNavigation);
			IsSettingPidls = false;
		}

		/// <summary>
		/// This method sets the SLink control to use
		/// </summary>
		[
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public void SetSLink( Control c )
		{			
			linkControl = c;
		
			if( linkControl != null ) 
			{
				Type t = c.GetType();
				// The looked-up method is cached for later calls on the linked control; when c is
				// null the cache is not changed.
				fallbackMethod = t.GetMethod( PackedStringTable.ReadPackedString(1834) );
			}
		}

		/// <summary>
		/// Gets/Sets whether UI dialogs are shown or suppressed
		/// </summary>
		[
		DefaultValue(typeof(bool), "true"),
		Category("FolderView Properties"),
		Description("Gets/Sets whether UI dialogs are shown or suppressed")
		]
		public bool ShowUIDialogs
		{
			get { return UiDialogsEnabled; }
			set { UiDialogsEnabled = value; }
		}

		/// <summary>
		/// Sets an overlay icon atop of all the images
		/// </summary>
		public int SetOverlayIcon( int iconIndex )
		{
			if( OverlayIconCount == 15 ) // Windows allows only 15 overlays.
				return -1;

			// Overlay indices are one-based: the first call registers overlay 1 and returns 1, the
			// fifteenth returns 15, and every later call returns -1. The counter rises even if the
			// native call fails.
			OverlayIconCount++;

			NativeMethods.ImageList_SetOverlayImage(CustomIconListHandle, iconIndex, OverlayIconCount);
			return OverlayIconCount;
		}
		
		/// <summary>
		/// Adds a custom icon
		/// </summary>
		public int AddCustomIcon( Icon icon )
		{
			// Returns the new image's index in the custom icon list; a null icon throws when its
			// Handle is read.
			return NativeMethods.ImageList_AddIcon(CustomIconListHandle, icon.Handle);
		}

		public int AddCustomIcon( Bitmap bitmap )
		{
			int retVal = -1;

			if( bitmap == null ) return retVal;

			// GetHbitmap makes a separate GDI bitmap that the caller must delete, which happens
			// right after the image list has copied it.
			IntPtr bmpHandle = bitmap.GetHbitmap();
			
			if( bmpHandle == IntPtr.Zero ) return retVal;

			// The list's own background colour is the mask colour, so bitmap pixels of exactly
			// that colour become transparent.
			retVal = NativeMethods.ImageList_AddMasked(CustomIconListHandle, bmpHandle, NativeMethods.ImageList_GetBkColor(CustomIconListHandle));
			int deleted = NativeMethods.DeleteObject(bmpHandle);

			return retVal;
		}
		
		/// <summary>
		/// Sets the bitmaps to use with the checkbox states.
		/// Each bitmap in the checkBoxStrip must be as wide as checkBoxWidth.
		/// Pixels of the transparentColor are drawn transparent.
		/// When checkBoxStrip is null, a default strip is used.
		/// </summary>
		public void SetCheckBoxBitmaps(Bitmap checkBoxStrip, int checkBoxWidth, Color transparentColor) 
		{
			int clrTransparent = ColorTranslator.ToWin32( transparentColor );

			// The strip is cloned because ApplyCheckBoxBitmaps disposes the bitmap it receives;
			// the caller's bitmap stays usable.
			if( checkBoxStrip != null )
				checkBoxStrip = checkBoxStrip.Clone() as Bitmap;
			
			ApplyCheckBoxBitmaps(checkBoxStrip, checkBoxWidth, clrTransparent);
		}

		private Bitmap LoadEmbeddedBitmap(string name)
		{
			// load the bitmap
			Stream myBitmapStream = Assembly.GetExecutingAssembly().GetManifestResourceStream( name );
			
			// If no resource has this name the stream is null and this constructor throws.
			Bitmap streamBitmap = new Bitmap(myBitmapStream);
			Bitmap myBitmap = new Bitmap(streamBitmap);
			streamBitmap.Dispose();

			myBitmapStream.Close();
			return myBitmap;

		}


		private void ApplyCheckBoxBitmaps(Bitmap checkBoxStrip, int checkBoxWidth, int transparentColor) 
		{
			// Set default values if parameters are omitted
			int cBins = 33;
			
			// With no strip given, a themed strip is drawn when the shell feature is present, else
			// an embedded bitmap is loaded; either way five 17-pixel images on a white transparent
			// background (85 / 17 = 5).
			if( checkBoxStrip == null ) 
			{
				if (IsShellFeatureAvailable) 
				{
					IntPtr hBmp = CreateCheckBoxStripBitmap();					
					checkBoxStrip = Image.FromHbitmap(hBmp);
					int deleted = NativeMethods.DeleteObject(hBmp);
				}

				if( checkBoxStrip == null )
					checkBoxStrip = LoadEmbeddedBitmap(PackedStringTable.ReadPackedString(1849));

				checkBoxWidth = 17;
				cBins = 25;

				transparentColor = NativeMethods.RGB(255, 255, 255);
			}

			int bmWidth = 0;
			int bmHeight = 0;

			int bGet;
			// The state images take their height from the custom icon list so the checkboxes line
			// up with the node icons.
			bGet = NativeMethods.ImageList_GetIconSize( CustomIconListHandle, ref bmWidth, ref bmHeight );
			
			// Create and install a state image imagelist on the folder view
			IntPtr hOldStateImages = SetImageList(NativeMethods.NullPtr, 2 /*TVSIL_STATE*/);
			
			// The tree's state list is detached first, so the tree never points at the list being
			// destroyed here.
			NativeMethods.ImageList_Destroy(ImageListHandle);

			ImageListHandle = NativeMethods.ImageList_Create( checkBoxWidth, bmHeight, cBins, 5, 1 );

			// The strip is padded to the icon height; e.g. a 13-pixel strip with 16-pixel icons is
			// drawn one pixel down ((16 - 13) / 2 = 1).
			Bitmap bm = CreateCenteredBitmap(checkBoxStrip, bmHeight);
			IntPtr hCheckBmp = bm.GetHbitmap();
			bm.Dispose();
			int index = NativeMethods.ImageList_AddMasked(ImageListHandle, hCheckBmp, transparentColor);
			NativeMethods.DeleteObject(hCheckBmp);
			// Set the state image
			IntPtr hOldImageList = SetImageList(ImageListHandle, 2 /*TVSIL_STATE*/);			
			// The strip is disposed here whether it came from the caller (cloned), the themed
			// drawing or the resource.
			checkBoxStrip.Dispose();
		}

		internal Bitmap CreateCenteredBitmap(Bitmap checkBoxs, int bitmapHeight)
		{
			Bitmap bm = new Bitmap(checkBoxs.Width, bitmapHeight);
			Graphics g = Graphics.FromImage(bm);
			// The padding is filled with the window colour; if the strip is taller than
			// bitmapHeight the offset goes negative and its top and bottom are clipped.
			g.FillRectangle(SystemBrushes.Window, 0, 0, checkBoxs.Width, bitmapHeight);
			g.DrawImage(checkBoxs, 0, (bitmapHeight - checkBoxs.Height) / 2, checkBoxs.Width, checkBoxs.Height);
			g.Dispose();
			return bm;
		}

		/// <summary>
		/// Gets/Sets whether zip files are allowed to behave as folders on Windows XP
		/// </summary>
		[
		DefaultValue(typeof(bool), "false"),
		Category("FolderView Properties"),
		Description("Gets/Sets whether zip files are allowed to behave as folders on Windows XP")
		]
		public bool AllowZipFolders
		{
			get { return ZipFoldersAllowed; }
			set
			{
				// Changing the setting reloads children from the starting folder, but only once
				// the tree window exists.
				if(ZipFoldersAllowed != value)
				{
					ZipFoldersAllowed = value;

					if( IsHandleCreated )
                        LoadChildren(StartingPidlHandle, false);
				}
			}
		}

		/// <summary>
		/// Gets/Sets whether the selected node remains highlighted even when FolderView has lost the focus.
		/// </summary>
		[
		DefaultValue(typeof(bool), "false"),
		Category("FolderView Properties"),
		Description("Gets/Sets whether the selected node remains highlighted even when FolderView has lost the focus.")
		]
		public bool HideSelection
		{
			get { return SelectionHidden; }
			set
			{
				if(SelectionHidden != value)
				{
					SelectionHidden = value;

					// A true value passes this style as the first argument and 0 as the second;
					// false swaps them.
					const int showSelAlways = 0x0020; // TVS_SHOWSELALWAYS

					if( IsHandleCreated )
                        SetStyleBits(value ? showSelAlways : 0, 
										value ? 0 : showSelAlways, 0);
				}
			}
		}

		/// <summary>
		/// Gets/Sets whether a query is made to determine whether a folder has any sub folders
		/// </summary>
		[
		DefaultValue(typeof(bool), "false"),
		Category("FolderView Properties"),
		Description("Gets/Sets whether a query is made to determine whether a folder has any sub folders")
		]
		public bool QueryHasSubFolders
		{
			get { return SubFolderQueryEnabled; }
			set
			{
				// Setting the current value again skips the reload of the tree's children.
				if(value == SubFolderQueryEnabled) return;

				SubFolderQueryEnabled = value;

				if( IsHandleCreated )
					LoadChildren(StartingPidlHandle, false);
			}
		}
			
		#endregion

		#region AddCustom..

		/// <summary>
		/// This method begins the update process for the control and should only
		/// be used in conjunction with EndUpdate(). Calling this method will prevent FolderView
		/// from repainting itself until EndUpdate is called.
		/// </summary>
		public void BeginUpdate()
		{
			// Each BeginUpdate should be paired with one EndUpdate so repainting is resumed.
			CallBeginEndUpdate(0); // begin update
		}

		/// <summary>
		/// This method is used to stop the update process for the control. This method should only
		/// be called after calling BeginUpdate method.
		/// </summary>
		public void EndUpdate(bool invalidate)
		{
			CallBeginEndUpdate(1); // end update

			// Passing true forces a repaint of everything changed while updates were suspended.
			if( invalidate )
				Invalidate();
		}

		internal FOVTreeNode CreateNewFolderNode(bool rootOnly)
		{
			// The new folder is created relative to the node currently selected in the tree.
			IntPtr hNode = GetSelectedItem();
			FOVTreeNode node = new FOVTreeNode( this, hNode );
			return node.CreateNewFolder( null, rootOnly );
		}

		public FOVTreeNode AddCustomNode(
			FOVTreeNode relativeNode,
			NodeAddRelationTypes relation,
			string displayName,
			int iconIndex,
			int selectedIconIndex)
		{
			if( relativeNode == null ) throw new ArgumentNullException(PackedStringTable.ReadPackedString(1934));

			// The name is copied to task memory only for the native insert and freed straight
			// after it, so the native side must copy the text itself.
			IntPtr dispNameHandle = Marshal.StringToCoTaskMemAuto(displayName);
			IntPtr hNode = InsertCustomNode(relativeNode.NodeHandle, (int)relation, dispNameHandle, iconIndex, selectedIconIndex);
			Marshal.FreeCoTaskMem(dispNameHandle);

			// A zero handle means the insert failed, reported as null rather than an exception.
			if( hNode == IntPtr.Zero ) return null;

			return new FOVTreeNode( this, hNode );
		}

		public FOVTreeNode AddCustomNode(
			IntPtr relativeNodeID,
			NodeAddRelationTypes relation,
			string displayName,
			int iconIndex,
			int selectedIconIndex)
		{			
			// Unlike the overload above, the node ID is passed on unchecked; a zero result also
			// yields null.
			IntPtr dispNameHandle = Marshal.StringToCoTaskMemAuto(displayName);
			IntPtr hNode = InsertCustomNode(relativeNodeID, (int)relation, dispNameHandle, iconIndex, selectedIconIndex);
			Marshal.FreeCoTaskMem(dispNameHandle);

			if( hNode == IntPtr.Zero ) return null;

			return new FOVTreeNode( this, hNode );
		}

		[
		Obsolete("Use one of the other 'AddCustomNode' overloads which takes either a node ID or the node itself as parameter. See the documentation for more information on each overload.")
		]
		public IntPtr AddCustomNode(
			IntPtr relativeNodeID,
			FOVTreeNode relativeNode,
			NodeAddRelationTypes relation,
			string displayName,
			int iconIndex,
			int selectedIconIndex)
		{				
			IntPtr hRelNode;

			// When both are given, the node object wins over the raw ID; the raw handle is
			// returned even when it is zero.
			if( relativeNode != null ) hRelNode = relativeNode.NodeHandle;
			else hRelNode = relativeNodeID;

			IntPtr dispNameHandle = Marshal.StringToCoTaskMemAuto(displayName);
			IntPtr hNode = InsertCustomNode(hRelNode, (int)relation, dispNameHandle, iconIndex, selectedIconIndex);
			Marshal.FreeCoTaskMem(dispNameHandle);

			return hNode;
		}

		[
		Obsolete("Use the PopupContextMenu event instead", true)
		]
		public int AddCustomContextMenuItem( string caption, MenuItemStates state )
		{
			// Marked obsolete as an error, so callers cannot compile against it; the body only
			// returns 1.
			return 1;
		}
		#endregion
	
		#region Private Methods
		/// <summary>
		/// The answer is cached in a tri-state field on NativeMethods (-1 unknown, 1 yes, 0 no), so
		/// the query runs once and is shared by every instance.
		/// </summary>
		internal bool IsShellFeatureAvailable
		{
			get
			{
				if (NativeMethods.ShellFeatureState == -1)
					NativeMethods.ShellFeatureState = (NativeMethods.QueryShellFeature() ? 1 : 0);

				return NativeMethods.ShellFeatureState != 0;
			}
		}

		/// <summary>
		/// Same lazy tri-state caching as IsShellFeatureAvailable, for a separate native query.
		/// </summary>
		internal bool IsIconHandlerAvailable
		{
			get
			{
				if (NativeMethods.IconHandlerState == -1)
					NativeMethods.IconHandlerState = (NativeMethods.QueryIconHandler() ? 1 : 0);

				return NativeMethods.IconHandlerState != 0;
			}
		}

		private int GetItemHeight()
		{
			// The message result is narrowed to int through Int64.
			return (int)NativeMethods.SendMessage(base.Handle, 4383, IntPtr.Zero, IntPtr.Zero).ToInt64();
		}

		private IntPtr CreateCheckBoxStripBitmap()
		{
			IntPtr hBitmap = NativeMethods.NullPtr;
			IntPtr hScreenDC = NativeMethods.GetDC(NativeMethods.NullPtr);
			// Builds an 85 x 13 strip of five 17-pixel slots; the first slot keeps only the fill
			// colour and the others receive themed checkbox drawings.
			hBitmap = NativeMethods.CreateCompatibleBitmap(hScreenDC, 85, 13);

			IntPtr ptr = NativeMethods.CreateCompatibleDC(hScreenDC);
			IntPtr ptr2 = NativeMethods.SelectObject(ptr, hBitmap);
			NativeRect lpRect = new NativeRect();
			lpRect.SetRect(0, 0, 85, 13);
			// The value returned by GetItemHeight, cut to its low 24 bits, is the fill colour of
			// the whole strip.
			int color = this.GetItemHeight() & 0xffffff;
			Helper.FillSolidRect(ptr, ref lpRect, color);
			IntPtr hTheme = NativeMethods.OpenThemeData(base.Handle, PackedStringTable.ReadPackedString(1959));
			lpRect.SetRect(17, 0, 34, 13);
			NativeMethods.DrawThemeBackground(hTheme, ptr, 3, 1, ref lpRect, NativeMethods.NullPtr);
			lpRect.SetRect(34, 0, 51, 13);
			int count = NativeMethods.DrawThemeBackground(hTheme, ptr, 3, 5, ref lpRect, NativeMethods.NullPtr);
			lpRect.SetRect(51, 0, 68, 13);
			int num5 = NativeMethods.DrawThemeBackground(hTheme, ptr, 3, 9, ref lpRect, NativeMethods.NullPtr);
			lpRect.SetRect(68, 0, 85, 13);
			int num6 = NativeMethods.DrawThemeBackground(hTheme, ptr, 3, 7, ref lpRect, NativeMethods.NullPtr);
			int closed = NativeMethods.CloseThemeData(hTheme);
			// The original bitmap is selected back into the memory DC before it is deleted, so the
			// returned bitmap is no longer held by any DC and belongs to the caller.
			NativeMethods.SelectObject(ptr, ptr2);
			int released = NativeMethods.ReleaseDC(NativeMethods.NullPtr, hScreenDC);
			bool b = NativeMethods.DeleteDC(ptr);
			return hBitmap;
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		public Utilities Utilities
		{
			// Read-only and hidden from the designer, so it is never serialized.
			get { return utilities; }
		}

		internal IntPtr GetShellIconHandle(IntPtr pidl, ShellIconTypes size)
		{
			IntPtr hIcon = IntPtr.Zero;

			// Thumbnails have no system image list here, so a null handle is returned.
			if (size == ShellIconTypes.Thumbnail)
                return NativeMethods.NullPtr;

			if (pidl == NativeMethods.NullPtr) 
			{
				// A null pidl stands for the desktop: folder 0 (CSIDL_DESKTOP) is looked up,
				// handled recursively, and its pidl freed before returning.
				IntPtr myPidl = NativeMethods.NullPtr;
				NativeMethods.SHGetSpecialFolderLocation(NativeMethods.NullPtr, 0, ref myPidl);
				IntPtr myIcon = GetShellIconHandle(myPidl, size);
				Marshal.FreeCoTaskMem(myPidl);
				return myIcon;
			}

			// Get the image list
			IntPtr hImgList = GetImageListHandle((ShellImageListType)size);
				 
			// Get the image index
			int flags = 0x4000 | 0x8 | 0x1; // SHGFI_SYSICONINDEX | SHGFI_PIDL | SHGFI_SMALLICON
			ShellFileInfo fi = new ShellFileInfo();
			// SHGetFileInfo supplies only the system image index; the icon itself is taken from
			// the image list of the requested size.
			IntPtr retVal = NativeMethods.SHGetFileInfo(pidl, 0, ref fi, ShellFileInfo.Size, flags);
			
			// Get the image
			if (size == ShellIconTypes.Small || size == ShellIconTypes.Large)
				hIcon = NativeMethods.GetImageListIcon(NativeMethods.NullPtr, hImgList, fi.IconIndex);
			else if (size == ShellIconTypes.ExtraLarge)
				hIcon = NativeMethods.GetImageListIcon(NativeMethods.NullPtr, hImgList, fi.IconIndex);

			// Sizes other than Small, Large and ExtraLarge return zero; a non-zero handle is owned
			// by the caller.
			return hIcon;
		}

		internal IntPtr GetShellIconHandleByIndex(
			int imgIndex,
			ShellIconTypes size)
		{			
			// Same as GetShellIconHandle, but the caller already knows the system image index, so
			// no pidl lookup is made.
			IntPtr hIcon = IntPtr.Zero;

			if (size == ShellIconTypes.Thumbnail)
				return NativeMethods.NullPtr;

			// Get the image list
			IntPtr hImgList = GetImageListHandle((ShellImageListType)size);
				 
			// Get the image
			if (size == ShellIconTypes.Small || size == ShellIconTypes.Large)
				hIcon = NativeMethods.GetImageListIcon(NativeMethods.NullPtr, hImgList, imgIndex);
			else if (size == ShellIconTypes.ExtraLarge)
				hIcon = NativeMethods.GetImageListIcon(NativeMethods.NullPtr, hImgList, imgIndex);

			return hIcon;
		}

		private void SetViewStyle(int aHwnd)
		{
			// Without a linked file view, or before its window exists, nothing is sent.
			if( fileViewControl == null ) return;
			if( !fileViewControl.IsHandleCreated ) return;
			
			IntPtr ptr = NativeMethods.SendMessage(	
				fileViewControl.Handle,  ShellCommandRename,
				(IntPtr)aHwnd, NativeMethods.NullPtr);
		}

		private IntPtr FindLastPidl(IntPtr hItem)
		{
			IntPtr ret;

			// Climbs parent links until the top-level item; an item with no parent is returned
			// unchanged.
			while( (ret = GetParentItem( hItem )) != NativeMethods.NullPtr)
				hItem = ret;

			return hItem;
		}
		#endregion

		#region AddRoot..
		public FOVTreeNode AddRootNode(string path, int index)
		{
			// With dialogs disabled no owner window is passed.
			IntPtr pidl = Helper.CreateFromPath(UiDialogsEnabled ? base.Handle : IntPtr.Zero, // pass in owner window, so any UI is owned
										RootFolder2, 
										path);

			if( pidl == IntPtr.Zero ) return null;

			IntPtr node = InsertRootNode(pidl, index);
			// The pidl is freed right after insertion, so InsertRootPidl must keep its own copy.
			PidlAllocator.Free(pidl);

			if( node == IntPtr.Zero ) return null;

			return new FOVTreeNode( this, node );
		}
		public FOVTreeNode AddRootNode(PIDL pidl, int index)
		{
			if( pidl == null ) return null;
			// The caller keeps ownership of the PIDL; only its handle is passed on.
			IntPtr node = InsertRootNode(pidl.lpi, index);

			if( node == IntPtr.Zero ) return null;

			return new FOVTreeNode( this, node );
		}
		#endregion
	}
}
