using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using IStorage=LogicNP.FileViewControl.IStorage;
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;
using System.ComponentModel;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Values are the shell's CSIDL numbers, so gaps such as 12 and 15 are intentional and PERSONAL
	/// and MYDOCUMENTS share 5.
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
		COMPUTERSNEARME = 61
	}


	/// <summary>
	/// Specifies the constants for use in method <see cref="FileView.CheckItems"/>
	/// </summary>
    [Description("Specifies constants for use in the CheckItems method")]
	public enum SelectTypes
	{
		/// <summary>
		/// Select all element
		/// </summary>
		All = 1,
		None = 2,
		Invert = 3
	}

	/// <summary>
	/// Specifies the sorting technique of column
	/// </summary>
    [Description("Specifies how a column should be sorted")]
	public enum SortMethods
	{
		DefaultSorting,
		StringSorting,
		NumberSorting,
		CustomSorting,
		NoSorting
	}

	/// <summary>
	/// Specifies whether the column is sorted in ascending or descnding order
	/// </summary>
    [Description("Specifies how a column should be sorted")]
	public enum SortOrders
	{
		/// <summary>
		/// No sorting
		/// </summary>
		None,
		Ascending,
		Descending,
		Toggle
	}

	/// <summary>
	/// Specifies various shell icon types
	/// </summary>
    [Description("Specifies various shell icon types")]
	public enum ShellIconTypes
	{
		Small,
		Large,
		ExtraLarge,
		Thumbnail
	}
	/// <summary>
	/// Specifies the views used to display item
	/// </summary>
    [Description("Specifies the views used to display item")]
	public enum ViewStyles
	{
		LargeIcon,
		Report,
		Smallicon,
		List,
		Thumbnails
	}

	/// <summary>
	/// Specifies the menu item state
	/// </summary>
    [Description("Specifies the state of menu item")]
	public enum MenuItemStates
	{
		/// <summary>
		/// Values map to separate state bits: Checked 1, Disabled 2, Separator 4.
		/// </summary>
		Default = 0,
		Checked,
		Disabled,
		Separator = 4
	}

	/// <summary>
	/// Specifies various item attribute
	/// </summary>
     [Description("Specifies various attributes for an item")]
	public enum ItemAttributes
	{
		/// <summary>
		/// Bit values follow the shell item attribute flags; several names share one bit
		/// (HasSubfolder and ContentsMask, CanMoniker, HasStorage and Stream), so a value converted
		/// back to text shows only one of them.
		/// </summary>
		None				= 0,
		/// <summary>
		/// All is -1 so every bit is set, including the sign bit used by HasSubfolder.
		/// </summary>
		All					= -1,
		CanCopy				= 1,
		CanMove				= 2,
		CanLink				= 4,
		Storage				= 8,
		CanRename			= 16,
		CanDelete			= 32,
		HasPropsheet		= 64,
		Droptarget			= 256,
		/// <summary>
		/// 375 is CanCopy|CanMove|CanLink|Storage|CanRename|CanDelete|HasPropsheet|Droptarget
		/// (1+2+4+8+16+32+64+256).
		/// </summary>
		CapabilityMask		= 375,
		Encrypted			= 8192,
		IsSlow				= 16384,
		Ghosted				= 32768,
		Link				= 65536,
		Share				= 131072,
		Readonly			= 262144,
		Hidden				= 524288,
		DisplayAttrMask		= 1032192,
		FilesysAncestor		= 268435456,
		Folder				= 536870912,
		IsFolder			= Folder,
		FileSys				= 1073741824,
		FileSystem			= FileSys,
		HasSubfolder		= -2147483648,
		ContentsMask		= -2147483648,
		Validate			= 16777216,
		Removable			= 33554432,
		Compressed			= 67108864,
		Browsable			= 134217728,
		Nonenumerated		= 1048576,
		NewContent			= 2097152,
		CanMoniker			= 4194304,
		HasStorage			= 4194304,
		Stream				= 4194304,
		StorageAncestor		= 8388608,
		StorageCapMask		= 1891958792
	}

	/// <summary>
	/// Specifies item state
	/// </summary>
    [Description("Specifies the states of an item")]
	public enum ItemStates
	{
		/// <summary>
		/// Bit flags that may be combined, for example Focused|Selected is 3.
		/// </summary>
		Focused		= 0x0001,
		Selected	= 0x0002,
		Cut			= 0x0004,
		Hilighted	= 0x0008
	}

	/// <summary>
	/// Specifies whether an item's check box is displayed
	/// </summary>
	public enum ItemCheckStates
	{
		NoCheckBoxes,
		UnChecked,
		Checked,
		ChildChecked,
		SelfAndChildChecked
	}

	/// <summary>
	/// Specifies how an item is activated when pressed and released
	/// </summary>
	public enum ItemActivationStyle
	{
		NoActivation,
		OneClickActivation,
		TwoClickActivation
	}

	/// <summary>
	/// Specifies where the item label is displayed
	/// </summary>
	public enum ItemArea
	{
		Entire,
		Icon,
		Label,
		ItemOnly
	}

	/// <summary>
	/// Specifies where the overlay icons should be displayed for an item
	/// </summary>
    [Description("Specifies which overlay icons should be displayed for an item")]
	public enum OverlayIcons : int
	{
		None = 0,
		Share = 1,
		Shortcut = 2
	}

	/// <summary>
	/// Specifies various shell commands
	/// </summary>
    [Description("Specifies various shell command")]
	public enum ShellCommands
	{
		Unknown = -1,
		/// <summary>
		/// The Open command is defined by the shell to indicate that a folder should be opened. For viewers and other applications, this command is open. 
		/// </summary>
		Open	= 0,
		Explore,
		Properties,
		Cut,
		Copy,
		Paste,
		Delete,
		CreateShortcut,
		Find,
		Print,
		Rename,
		/// <summary>
		/// Default is fixed at 11 so it directly follows Rename under the implicit numbering from
		/// Open = 0.
		/// </summary>
		Default = 11
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct NMHDR
	{
		internal IntPtr hwndFrom;
		internal IntPtr idFrom;
		internal int code;
	}

	/// <summary>
	/// CharSet.Auto and Sequential keep the layout equal to the native notification struct, which
	/// is read from a message's lParam.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct NMLISTVIEW
	{
		internal NMHDR hdr;
		internal int iItem;
		internal int iSubItem;
		internal int uNewState;
		internal int uOldState;
		internal int uChanged;
		internal POINT ptAction;
		internal IntPtr lParam;
	}

	/// <summary>
	/// Field order and pointer-sized members must match the native custom-draw header because it is
	/// read straight from notification memory.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
		internal struct NMCUSTOMDRAW
	{
		internal NMHDR hdr;
		internal uint dwDrawStage;
		internal IntPtr hdc;
		internal RECT rc;
		internal IntPtr dwItemSpec;
		internal uint uItemState;
		internal IntPtr lItemlParam;
	};

	/// <summary>
	/// Starts with the common header so a pointer to the custom-draw notification can be read as
	/// either struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
		internal struct NMLVCUSTOMDRAW
	{
		internal NMCUSTOMDRAW nmcd;
		internal int clrText;
		internal int clrTextBk;
		internal int iSubItem;
	};

	public delegate void InitializeEventHandler(object sender, InitializeEventArgs e);
    [Description("Represents the method that will handle the ItemClick event of the FileView control")]
	public delegate void ItemClickEventHandler(object sender, FileViewEventArgs e);
    [Description("Represents the method that will handle the ItemDblClick event of the FileView control")]
	public delegate void ItemDblClickEventHandler(object sender, FileViewCancelEventArgs e);
	[Description("Represents the method that will handle the ItemRightClick event of the FileView control")]
	public delegate void ItemRightClickEventHandler(object sender, FileViewCancelEventArgs e);
	[Description("Represents the method that will handle the PopupContextMenu event of the FileView control")]
	public delegate void PopupContextMenuEventHandler(object sender, PopupContextMenuEventArgs e);
    [Description("Represents the method that will handle the ItemChecking event of the FileView control")]
	public delegate void ItemCheckingEventHandler(object sender, FileViewCancelEventArgs e);

    /// <summary>
    /// Defines the constants for use in method <see cref="FileView.GetIconIndex">FileView.GetIconIndex</see> method
    /// </summary>
	public enum StandardSystemIcon
	{
		BlankDocument = 0,
		Application = 2,
		ClosedFolder = 3,
		OpenFolder = 4
	}

	/// <summary>
	/// Specifies how an item's icons are arranged
	/// </summary>
	public enum IconArrangement
	{
		/// <summary>
		/// The values are list-view style bits, so they can be applied as style flags directly.
		/// </summary>
		TopToBottom = 0x00000000,
		LeftToRight = 0x00000800
	}

	/// <summary>
	/// Specifies how an item label is underlined
	/// </summary>
	public enum ItemUnderliningStyle
	{
		NoUnderlines = 0x00000,
		UnderlineHotItems = 0x00000800,
		UnderlineColdItems = 0x00001000,
		/// <summary>
		/// Combines both bits: 0x800 | 0x1000 = 0x1800.
		/// </summary>
		UnderlineAllItems = UnderlineHotItems | UnderlineColdItems
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct NMHEADERW
	{
		internal NMHDR nmhdr;
		internal int iItem;
		internal int iButton;
		/// <summary>
		/// Raw pointer into native notification memory; it is valid only while the notification is
		/// being handled.
		/// </summary>
		internal unsafe HDITEM* pitem;
	}

	[Flags]
	internal enum InvokeCommandMask: int{
		NONE				= 0,
		CMIC_MASK_HOTKEY	= 0x00000020,
		CMIC_MASK_ICON		= 0x00000010,
		CMIC_MASK_FLAG_NO_UI= 0x00000400,
		CMIC_MASK_UNICODE	= 0x00004000,
		CMIC_MASK_NO_CONSOLE= 0x00008000,
		CMIC_MASK_ASYNCOK	= 0x00100000,
		/// <summary>
		/// PTINVOKE uses 0x20000000 and CONTROL_DOWN uses 0x40000000, so the two flags can be told
		/// apart once set.
		/// </summary>
		CMIC_MASK_PTINVOKE	= 0x20000000,
		CMIC_MASK_SHIFT_DOWN= 0x10000000,
		CMIC_MASK_CONTROL_DOWN= 0x40000000,
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct SHCOLUMNID
	{
		internal Guid fmtid;
		internal uint pid;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal  struct LVINSERTMARK 
	{
		internal uint cbSize;
		internal uint dwFlags;
		internal int iItem;
		internal uint dwReserved;
	}

	[StructLayout(LayoutKind.Sequential)]
	struct MEASUREITEMSTRUCT 
	{
		internal int CtlType;
		internal int CtlID;
		internal int itemID;
		internal int itemWidth;
		internal int itemHeight;
		internal IntPtr itemData; 
	}

	/// <summary>
	/// Size is forced to 264 bytes so the native union can hold a MAX_PATH (260) ANSI buffer after
	/// the 4-byte type field; only pOleStr is declared, so other union forms must be read by
	/// offset.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size=264)]
	internal struct StrRet
	{
		internal const int MaxCStrLen = 260;
		internal const int STRRET_WSTR = 0;
		internal const int STRRET_OFFSET = 1;
		internal const int STRRET_CSTR = 2;

		internal int uType;
		internal IntPtr pOleStr;
	}
}
