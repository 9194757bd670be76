using System;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel;
using System.IO;

namespace LogicNP.ShComboBoxControl
{
	#region Enumerations
	//Special folders enumeration constants
	[Description("Special folders enumeration constants")]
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
		COMPUTERSNEARME = 61
	}

	//Border Styles
	public enum BorderStyles
	{
		None,
		Flat,
		Sunken
	}

	//Custom Item parents
	[Description("AddCustomItem method accepts one of the following values as Parent parameter.")]
	public enum CustomItemParents
	{
		Desktop,
		MyComputer,
		None
	}

	//Tooltip types
	[Description("The TooltipType property accepts one of the following values.")]
	public enum TooltipTypes
	{
		None,
		Path,
		ShellInfotip,
		Both
	}	

	//Overlay icons
	[Description("Overlay icon types")]
	public enum OverlayIcons
	{
		OverlayIconNone,
		OverlayIconShare,
		OverlayIconShortcut
	}

	//Shell item attributes
	[Flags]
	public enum ItemAttributes
	{
		//SFGAO_
		None = 0,
		All = -1,
		CanCopy = 0x00000001,                 // Objects can be copied    (SFGAO_CANCOPY)
		CanMove = 0x00000002,                 // Objects can be moved     (SFGAO_CANMOVE)
		CanLink = 0x00000004,                 // Objects can be linked    (SFGAO_CANLINK)
		Storage = 0x00000008,                 // supports BindToObject(IID_IStorage)
		CanRename = 0x00000010,                 // Objects can be renamed
		CanDelete = 0x00000020,                 // Objects can be deleted
		HasPropSheet = 0x00000040,                 // Objects have property sheets
		DropTarget = 0x00000100,                 // Objects are drop target
		CapabilityMask = 0x00000177,
		Encrypted = 0x00002000,                 // file is encrypted; use alt color
		IsSlow = 0x00004000,                 // File access may be slow (
		Ghosted = 0x00008000,                 // This file/folder is ghosted; use a
		Link = 0x00010000,                 // a shortcut or symlink.
		Share = 0x00020000,                 // shared
		ReadOnly = 0x00040000,                 // read-only
		Hidden = 0x00080000,                 // hidden object
		DisplayAttrMask = 0x000FC000,
		FilesysAncestor = 0x10000000,                 // It contains file system folders
		Folder = 0x20000000,                 // It's a folder.
		FileSys = 0x40000000,                 // is a file system thing (file/folder/root)
		HasSubfolder = unchecked((int)0x80000000),      // Expandable in the map pane		(SFGAO_HASSUBFOLDER)
		ContentsMask = unchecked((int)0x80000000),
		Validate = 0x01000000,                 // invalidate cached information
		Removable = 0x02000000,                 // is a removable media
		Compressed = 0x04000000,                 // Object is compressed (use alt color)
		Browsable = 0x08000000,                 // supports ::BindToObject(IShellFolder)
		Nonenumerated = 0x00100000,                 // is not enumerated
		NewContent = 0x00200000,                 // should show bold in explorer tree
		CanMoniker = 0x00400000,                 // defunct
		HasStorage = 0x00400000,                 // is this item a storage or a stream
		Stream = 0x00400000,                 // Is this a stream.
		StorageAncestor = 0x00800000,                 // may contain children with SFGAO_STORAGE or SFGAO_STREAM
		StorageCapMask = 0x70C50008                 // mask for Storage capability attributes
	}
	#endregion

	#region Delegates
	//List Selection Changed delegate
	[Description("Represents the method that will handle the SelectionChanged event of the ShComboBox control")]
	public delegate void SelectionChangedHandler(object Sender, EventArgs e);

	//List Closed delegate
	[Description("Represents the method that will handle the ListClosed event of the ShComboBox control")]
	public delegate void ListClosedHandler(object Sender, EventArgs e);

	//List DropDown delegate
	[Description("Represents the method that will handle the ListDropDown event of the ShComboBox control")]
	public delegate void ListDropDownHandler(object Sender, EventArgs e);

	//Item Selected delegate
	[Description("Represents the method that will handle the ItemSelected event of the ShComboBox control")]
	public delegate void ItemSelectedHandler(object Sender, EventArgs e);

	//Item Added delegate
	[Description("Represents the method that will handle the ItemAdded event of the ShComboBox control")]
	public delegate void ItemAddedHandler(object Sender, ItemAddedEventArgs e);

	//Item Deleting delegate
	[Description("Represents the method that will handle the ItemDeleting event of the ShComboBox control")]
	public delegate void ItemDeletingHandler(object Sender, ItemDeletingEventArgs e);

	#endregion
}
