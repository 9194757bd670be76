using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Specifies the state of list item
	/// </summary>
	public enum ListItemStates
	{
		/// <summary>
		/// Specifies that the item is selected.
		/// </summary>
		Selected = 0x1,
		/// <summary>
		/// Specifies that the item is grayed.
		/// </summary>
		Grayed = 0x2,
		/// <summary>
		/// Specifies that the item is disabled.
		/// </summary>
		Disabled = 0x4,
		/// <summary>
		/// Specifies that the item is checked.
		/// </summary>
		Checked = 0x8,
		/// <summary>
		/// Specifies that the item is focused.
		/// </summary>
		Focused = 0x10,
		/// <summary>
		/// Specifies that the item is the default item.
		/// </summary>
		Default = 0x20,
		/// <summary>
		/// Specifies that the item is the hot item.
		/// </summary>
		Hot = 0x40,
		/// <summary>
		/// Specifies that the item is marked.
		/// </summary>
		Marked = 0x80,
		/// <summary>
		/// Specifies that the item is indeterminate.
		/// </summary>
		Indeterminate = 0x0100,
		ShowKeyboardCues = 0x0200
	}

	/// <summary>
	/// Specifies whether the system should underline items.
	/// </summary>
	public enum ItemUnderliningStyle
	{
		/// <summary>
		/// Specifies that items are never underlined, even in browser-style view.
		/// </summary>
		NoUnderlines = 0x0000,
		/// <summary>
		/// Specifies that underlines occur when the mouse pointer hovers over an item.
		/// </summary>
		UnderlineHotItems = 0x0800,
		/// <summary>
		/// Specifies that items not under the mouse pointer are underlined.
		/// </summary>
		UnderlineColdItems = 0x1000,
		/// <summary>
		/// Specifies that all items are underlined.
		/// </summary>
		UnderlineAllItems = 0x1800,
	}

	/// <summary>
	/// Specifies how icons are arranged.
	/// </summary>
	public enum IconArrangement
	{
		/// <summary>
		/// Specifies that icons are arranged from top to bottom, then from left to right.
		/// </summary>
		TopToBottom = 0x0000,
		/// <summary>
		/// Specifies that icons are arranged from left to right, then from top to bottom.
		/// </summary>
		LeftToRight = 0x0800
	}

	/// <summary>
	/// Specifies the check state of an item
	/// </summary>
	public enum ItemCheckStates
	{
		/// <summary>
		/// Specifies that the item has no check box.
		/// </summary>
		NoCheckBoxes = 0x00000000,
		/// <summary>
		/// Specifies that the item is unchecked.
		/// </summary>
		UnChecked = 0x00000001,
		/// <summary>
		/// Specifies that the item is checked.
		/// </summary>
		Checked = 0x00000002,
		/// <summary>
		/// Specifies that the item can have a child item checked. The state image for the item is a box, one half of which is shaded, containing a check mark.
		/// </summary>
		ChildChecked = 0x00000003,
		/// <summary>
		/// Specifies that both the item and the item’s child are checked. In this instance, the state image for the item is a box containing a check mark.
		/// </summary>
		SelfAndChildChecked = 0x00000004
	}

	public enum DriveType
	{
		/// <summary>
		/// The drive type cannot be determined.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// The root directory does not exist.
		/// </summary>
		NotRootDirectory = 1,
		/// <summary>
		/// The disk can be removed from the drive.
		/// </summary>
		Removable = 2,
		/// <summary>
		/// The disk cannot be removed from the drive.
		/// </summary>
		Fixed = 3,
		/// <summary>
		/// The drive is a remote (network) drive.
		/// </summary>
		Remote = 4,
		/// <summary>
		/// The drive is a CD-ROM drive.
		/// </summary>
		CDROM = 5,
		/// <summary>
		/// The drive is a RAM disk.
		/// </summary>
		RAMDisk = 6
	}


	/// <summary>
	/// Represents the method that will handle the AfterFill event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the AfterFill event of the FileView control")]
	public delegate void AfterFillEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Represents the method that will handle the AfterItemAdd event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the AfterItemAdd event of the FileView control")]
	public delegate void AfterItemAddEventHandler(object sender, FileViewEventArgs e);

	/// <summary>
	/// Represents the method that will handle the AfterLabelEdit event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the AfterLabelEdit event of the FileView control")]
	public delegate void AfterLabelEditEventHandler(object sender, ItemLabelEditEventArgs e);

	/// <summary>
	/// Represents the method that will handle the AfterSelectionChange event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the AfterSelectionChange event of the FileView control")]
	public delegate void AfterSelectionChangeEventHandler(object sender, FileViewEventArgs e);

	/// <summary>
	/// Represents the method that will handle the BackgroundRightClick event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the BackgroundRightClick event of the FileView control")]
	public delegate void BackgroundRightClickEventHandler(object sender, BackgroundClickedEventArgs e);

	/// <summary>
	/// Represents the method that will handle the BeforeColumnAdd event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the BeforeColumnAdd event of the FileView control")]
	public delegate void BeforeColumnAddEventHandler(object sender, ColumnAddEventArgs e);

	/// <summary>
	/// Represents the method that will handle the BeforeColumnSort event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the BeforeColumnSort event of the FileView control")]
	public delegate void BeforeColumnSortEventHandler(object sender, ColumnSortEventArgs e);

	/// <summary>
	/// Represents the method that will handle the BeforeFill event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the BeforeFill event of the FileView control")]
	public delegate void BeforeFillEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Represents the method that will handle the BeforeItemDelete event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the BeforeItemDelete event of the FileView control")]
	public delegate void BeforeItemDeleteEventHandler(object sender, FileViewEventArgs e);

	/// <summary>
	/// Represents the method that will handle the BeforeLabelEdit event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the BeforeLabelEdit event of the FileView control")]
	public delegate void BeforeLabelEditEventHandler(object sender, ItemLabelEditEventArgs e);

	/// <summary>
	/// Represents the method that will handle the BeforeSelectionChange event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the BeforeSelectionChange event of the FileView control")]
	public delegate void BeforeSelectionChangeEventHandler(object sender, FileViewCancelEventArgs e);

	/// <summary>
	/// Represents the method that will handle the BeforeShellCommandExecute event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the BeforeShellCommandExecute event of the FileView control")]
	public delegate void BeforeShellCommandExecuteHandler(object sender, BeforeShellCommandExecuteEventArgs e);

	/// <summary>
	/// Represents the method that will handle the CompareItems event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the CompareItems event of the FileView control")]
	public delegate void CompareItemsEventHandler(object sender, CompareItemsEventArgs e);

	/// <summary>
	/// Represents the method that will handle the ContextMenuHint event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the ContextMenuHint event of the FileView control")]
	public delegate void ContextMenuHintEventHandler(object sender, ContextMenuHintEventArgs e);

	/// <summary>
	/// Represents the method that will handle the CurrentFolderChanged event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the CurrentFolderChanged event of the FileView control")]
	public delegate void CurrentFolderChangedEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Represents the method that will handle the CustomContextMenuItemSelect event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the CustomContextMenuItemSelect event of the FileView control")]
	public delegate void CustomContextMenuItemSelectEventHandler(object sender, CustomContextMenuItemSelectEventArgs e);

	/// <summary>
	/// Represents the method that will handle the DrawItem event of the FileView control.
	/// </summary>
	public delegate void DrawItemEventHandler(object sender, DrawItemEventArgs e);

	/// <summary>
	/// Represents the method that will handle the FileViewDragDrop event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the FileViewDragDrop event of the FileView control")]
	public delegate void FileViewDragDropEventHandler(object sender, FileViewDragDropEventArgs e);

	/// <summary>
	/// Represents the method that will handle the FileViewDragOver event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the FileViewDragOver event of the FileView control")]
	public delegate void FileViewDragOverEventHandler(object sender, FileViewDragOverEventArgs e);

	/// <summary>
	/// Represents the method that will handle the FileViewDragStart event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the FileViewDragStart event of the FileView control")]
	public delegate void FileViewDragStartEventHandler(object sender, FileViewDragStartEventArgs e);

	/// <summary>
	/// Represents The method that will handle the GetInfoTip event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the GetInfoTip event of the FileView control")]
	public delegate void GetInfoTipEventHandler(object sender, GetInfoTipEventArgs e);

	/// <summary>
	/// Represents the method that will handle the GetItemThumbnail event of the FileView control.
	/// </summary>
	public delegate void GetItemThumbnailEventHandler(object sender, GetItemThumbnailEventArgs e);

	/// <summary>
	/// Represents the method that will handle the HeaderRightClick event of the FileView control.
	/// </summary>
	public delegate void HeaderRightClickEventHandler(object sender, HeaderRightClickEventArgs e);

	/// <summary>
	/// Represents the method that will handle the Initialize event of the FileView control.
	/// </summary>
	public delegate void InitializeEventHandler(object sender, InitializeEventArgs e);

	/// <summary>
	/// Represents the method that will handle the ItemChecking event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the ItemChecking event of the FileView control")]
	public delegate void ItemCheckingEventHandler(object sender, FileViewCancelEventArgs e);

	/// <summary>
	/// Represents the method that will handle the ItemClick event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the ItemClick event of the FileView control")]
	public delegate void ItemClickEventHandler(object sender, FileViewEventArgs e);

	/// <summary>
	/// Represents the method that will handle the ItemDblClick event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the ItemDblClick event of the FileView control")]
	public delegate void ItemDblClickEventHandler(object sender, FileViewCancelEventArgs e);

	/// <summary>
	/// Represents the method that will handle the ItemRightClick event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the ItemRightClick event of the FileView control")]
	public delegate void ItemRightClickEventHandler(object sender, FileViewCancelEventArgs e);

	/// <summary>
	/// Represents the method that will handle the PopupContextMenu event of the FileView control.
	/// </summary>
	[Description("Represents the method that will handle the PopupContextMenu event of the FileView control")]
	public delegate void PopupContextMenuEventHandler(object sender, PopupContextMenuEventArgs e);


	/// <summary>
	/// Specifies an enumeration with True, False and Auto(default) setting
	/// </summary>
	[Description("Specifies an enumeration with True, False and Auto(default) setting")]
	public enum AutoBoolean
	{
		False = 0,
		True = 1,
		Auto = 2,
	}

	/// <summary>
	/// Specifies how items are drawn
	/// </summary>
	public enum FileViewDrawMode
	{
		/// <summary>
		/// Items are drawn by the control
		/// </summary>
		Normal = 0,
		/// <summary>
		/// Items are drawn by the owner
		/// </summary>
		OwnerDraw = 32,
	}

	/// <summary>
	/// Specifies how items are activated
	/// </summary>
	public enum ItemActivationStyle
	{
		/// <summary>
		/// No activation
		/// </summary>
		NoActivation = 0,
		/// <summary>
		/// Items are activated with a single click
		/// </summary>
		OneClickActivation = 1,
		/// <summary>
		/// Items are activated with a double click
		/// </summary>
		TwoClickActivation = 2,
	}

	/// <summary>
	/// Specifies the imagelist during addition of custom icons and overlay icon
	/// </summary>
	[Description("Specifies the imagelist during addition of custom icons and overlay icon")] 
	public enum FileViewImageLists
	{
		/// <summary>
		/// Specifies large imagelist during addition of custom icons and overlay icon
		/// </summary>
		Large = 0,
		/// <summary>
		/// Specifies small imagelist during addition of custom icons and overlay icon
		/// </summary>
		Small,
		/// <summary>
		/// Specifies thumbnail size imagelist during addition of custom icons and overlay icon
		/// </summary>
		Thumbnail,
		/// <summary>
		/// Specifies thumbnail size imagelist during addition of custom icons and overlay icon
		/// </summary>
		ThumbnailFramed,
		/// <summary>
		/// Specifics thumbnail size overlay icon during addition of custom icons and overlay icon
		/// </summary>
		ThumbnailOverlayIcon,
	}

	/// <summary>
	/// Specifies standard system icons
	/// </summary>
	public enum StandardSystemIcon
	{
		/// <summary>
		/// Document with blank page
		/// </summary>
		BlankDocument = 0,
		/// <summary>
		/// Windows application window
		/// </summary>
		Application = 2,
		/// <summary>
		/// Closed folder
		/// </summary>
		ClosedFolder = 3,
		/// <summary>
		/// Open folder
		/// </summary>
		OpenFolder = 4,
	}

	/// <summary>
	/// Specifies special system folders
	/// </summary>
	public enum SpecialFolders
	{
		DESKTOP = 0,
		INTERNET = 1,
		PROGRAMS = 2,
		CONTROLS = 3,
		PRINTERS = 4,
		PERSONAL = 5,
		MYDOCUMENTS = 5,
		FAVORITES = 6,
		STARTUP = 7,
		RECENT = 8,
		SENDTO = 9,
		BITBUCKET = 10,
		STARTMENU = 11,
		MYMUSIC = 13,
		MYVIDEO = 14,
		DESKTOPDIRECTORY = 16,
		DRIVES = 17,
		NETWORK = 18,
		NETHOOD = 19,
		FONTS = 20,
		TEMPLATES = 21,
		COMMONSTARTMENU = 22,
		COMMONPROGRAMS = 23,
		COMMONSTARTUP = 24,
		COMMONDESKTOPDIRECTORY = 25,
		APPDATA = 26,
		PRINTHOOD = 27,
		LOCALAPPDATA = 28,
		ALTSTARTUP = 29,
		COMMONALTSTARTUP = 30,
		COMMONFAVORITES = 31,
		INTERNET_CACHE = 32,
		COOKIES = 33,
		HISTORY = 34,
		COMMONAPPDATA = 35,
		WINDOWS = 36,
		SYSTEM = 37,
		PROGRAMFILES = 38,
		MYPICTURES = 39,
		PROFILE = 40,
		SYSTEMX86 = 41,
		PROGRAMFILESX86 = 42,
		PROGRAMFILES_COMMON = 43,
		PROGRAMFILES_COMMONX86 = 44,
		COMMONTEMPLATES = 45,
		COMMONDOCUMENTS = 46,
		COMMONADMINTOOLS = 47,
		ADMINTOOLS = 48,
		CONNECTIONS = 49,
		COMMONMUSIC = 53,
		COMMONPICTURES = 54,
		COMMONVIDEO = 55,
		RESOURCES = 56,
		RESOURCESLOCALIZED = 57,
		COMMONOEMLINKS = 58,
		CDBURNAREA = 59,
		COMPUTERSNEARME = 61,
	}

	[Flags()]
	public enum DisplayNameFlags
	{
		/// <summary>
		/// Gets the friendly name of the item relative to the parent folder. This is used for the detail view. For example, C:\Windows\foo.txt is displayed as simply "foo.txt". SHGDN_NORMAL is also the default value.
		/// </summary>
		Normal = 0,
		/// <summary>
		/// Used for display in context. For example, the path for FNAME.EXT located in the folder D:\FLDR might be “Fname.ext (in FLDR)”. The exact syntax used is dependent on the shell’s current localization.
		/// </summary>
		InFolder = 0x00000001,
		/// <summary>
		/// Gets a parsable friendly name suitable for use in an editing box. For a file, this name will contain a path that could be used in an exec call such as ShellExecute, "C:\Windows\foo.txt". For an alias of an application, it will just be the file name of the application.
		/// </summary>
		ForEditing = 0x00001000,
		/// <summary>
		/// Gets a canonical, friendly name suitable for displaying in an address bar. The SHGDN_FORADDRESSBAR name is like the SHGDN_NORMAL name without the file name extension, with the exception being "ftp" locations, where the user and password are removed and path characters are converted to forward slashes—that is, ‘/’, not ‘\’. This bitflag must be combined with SHGDN_FORPARSING. For example, the path C:\Windows\foo.txt is displayed as "Foo" in an address bar.
		/// </summary>
		ForAddressBar = 0x00004000,
		/// <summary>
		/// Gets the entire PIDL path used by IShellFolder::ParseDisplayName.
		/// </summary>
		ForParsing = 0x00008000,
		/// <summary>
		/// Gets the path that the shortcut points to instead of the actual shortcut location (available for IShellLink only).
		/// </summary>
		ShortcutTarget = 0x00010000,
	}

	public enum VarType : short
	{
		VT_EMPTY = 0,
		VT_NULL = 1,
		VT_I2 = 2,
		VT_I4 = 3,
		VT_R4 = 4,
		VT_R8 = 5,
		VT_CY = 6,
		VT_DATE = 7,
		VT_BSTR = 8,
		VT_DISPATCH = 9,
		VT_ERROR = 10,
		VT_BOOL = 11,
		VT_VARIANT = 12,
		VT_UNKNOWN = 13,
		VT_DECIMAL = 14,
		VT_I1 = 16,
		VT_UI1 = 17,
		VT_UI2 = 18,
		VT_UI4 = 19,
		VT_I8 = 20,
		VT_UI8 = 21,
		VT_INT = 22,
		VT_UINT = 23,
		VT_VOID = 24,
		VT_HRESULT = 25,
		VT_PTR = 26,
		VT_SAFEARRAY = 27,
		VT_CARRAY = 28,
		VT_USERDEFINED = 29,
		VT_LPSTR = 30,
		VT_LPWSTR = 31,
		VT_RECORD = 36,
		VT_FILETIME = 64,
		VT_BLOB = 65,
		VT_STREAM = 66,
		VT_STORAGE = 67,
		VT_STREAMED_OBJECT = 68,
		VT_STORED_OBJECT = 69,
		VT_BLOB_OBJECT = 70,
		VT_CF = 71,
		VT_CLSID = 72,
		VT_VERSIONED_STREAM = 73,
		VT_BSTR_BLOB = 4095,
		VT_VECTOR = 4096,
		VT_ARRAY = 8192,
		VT_BYREF = 16384,
		VT_ILLEGALMASKED = 4095,
		VT_TYPEMASK = 4095
	}

	/// <summary>
	/// Specifies all items have checked, unchecked or some checked.
	/// </summary>
	public enum AllItemsCheckState
	{
		/// <summary>
		/// Specifies all items are checked.
		/// </summary>
		AllChecked = 0,
		/// <summary>
		/// Specifies all items are unchecked.
		/// </summary>
		AllUnchecked = 1,
		/// <summary>
		/// Specifies some items are checked.
		/// </summary>
		SomeChecked = 2,
		/// <summary>
		/// Specifies there is no items.
		/// </summary>
		NoItems = 3,
	}
}
