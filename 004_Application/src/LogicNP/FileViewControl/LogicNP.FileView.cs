using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Application;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Specifies the state of menu item
	/// </summary>
	[Description("Specifies the state of menu item")]
	public enum MenuItemStates
	{
		/// <summary>
		/// Default state
		/// </summary>
		Default = 0,
		/// <summary>
		/// Item is checked
		/// </summary>
		Checked = 0x1,
		/// <summary>
		/// Item is disabled
		/// </summary>
		Disabled = 0x2,
		/// <summary>
		/// Item is a separator
		/// </summary>
		Separator = 0x4,
	}

	/// <summary>
	/// Specifies what type of dragdrop actions are allowed
	/// </summary>
	[Description("Specifies what type of dragdrop actions are allowed")]
	public enum DragDropSettings
	{
		/// <summary>
		/// All drag and drop operation disabled
		/// </summary>
		NoDragDrop = 0,
		/// <summary>
		/// Dragdrop within FileView is allowed
		/// </summary>
		RestrictWithinFileView = 0x1,
		/// <summary>
		/// Allow drop on external window
		/// </summary>
		AllowDropOnExternalWindow = 0x2,
		/// <summary>
		/// Allow drop from external window
		/// </summary>
		AllowDropFromExternalWindow = 0x4,
		UnRestricted = AllowDropFromExternalWindow | AllowDropOnExternalWindow | RestrictWithinFileView,
	}

	/// <summary>
	/// Specifies the views used to display item
	/// </summary>
	[Description("Specifies the views used to display item")]
	public enum ViewStyles
	{
		/// <summary>
		/// Displays items in a full-icon view. Icons are display but item text is displayed under each icon.
		/// </summary>
		LargeIcon = 0,
		/// <summary>
		/// Displays items and subitems is a multiline-view. One item per line where each column represents a subitem.
		/// </summary>
		Report = 1,
		/// <summary>
		/// Display items in a small-icon view. Icons are displayed but item text is displayed to the right.
		/// </summary>
		Smallicon = 2,
		/// <summary>
		/// Display items in a list. Icons are not displayed but item text is displayed in a multicolumn list.
		/// </summary>
		List = 3,
		Thumbnails = 4,
	}

	/// <summary>
	/// Specifies how the column text is justified
	/// </summary>
	[Description("Specifies how the column text is justified")]
	public enum ColumnTextJustificationStyles
	{
		/// <summary>
		/// Text is left justified
		/// </summary>
		Left = 0x0000,
		/// <summary>
		/// Text is right justified
		/// </summary>
		Right = 0x0001,
		/// <summary>
		/// Text is center justified
		/// </summary>
		Center = 0x0002,
	}

	/// <summary>
	/// Specifies the area of item
	/// </summary>
	public enum ItemArea
	{
		/// <summary>
		/// Entire item and sub-items including icon and text
		/// </summary>
		Entire = 0x000000,
		/// <summary>
		/// Icon only
		/// </summary>
		Icon = 0x000001,
		/// <summary>
		/// Label only
		/// </summary>
		Label = 0x000002,
		/// <summary>
		/// Item and sub-items, but not icon or text
		/// </summary>
		ItemOnly = 0x000003
	}

	/// <summary>
	/// Specifies the states of an item
	/// </summary>
	[Description("Specifies the states of an item")]
	public enum ItemStates
	{
		/// <summary>
		/// Item has focus
		/// </summary>
		Focused = 0x0001,
		/// <summary>
		/// Item is selected
		/// </summary>
		Selected = 0x0002,
		/// <summary>
		/// Item is marked for moving
		/// </summary>
		Cut = 0x0004,
		/// <summary>
		/// Item is highlighted
		/// </summary>
		Hilighted = 0x0008,
	}

	/// <summary>
	/// Specifies the border style of FileView
	/// </summary>
	[Description("Specifies the border style of FileView")]
	public enum BorderStyles
	{
		/// <summary>
		/// No border is displayed
		/// </summary>
		None = 0,
		/// <summary>
		/// Flat border is displayed
		/// </summary>
		Flat = 1,
		/// <summary>
		/// Sunken border is displayed
		/// </summary>
		Sunken = 2,
	}

	/// <summary>
	/// Specifies various areas of column header 
	/// </summary>
	[Description("Specifies various areas of column header")]
	public enum HeaderAreas
	{
		/// <summary>
		/// Outside a column header
		/// </summary>
		Nowhere = 0x0001,
		/// <summary>
		/// On a column header
		/// </summary>
		OnHeader = 0x0002,
		/// <summary>
		/// On the divider between columns
		/// </summary>
		OnDivider = 0x0004,
		/// <summary>
		/// On a divider to left of first large column where the user can resize all columns
		/// </summary>
		OnDivderOpen = 0x0008,
	}

	/// <summary>
	/// Specifies where the sort arrow is displayed in column header
	/// </summary>
	[Description("Specifies where the sort arrow is displayed in column header")]
	public enum HeaderSortArrowImageStyles
	{
		/// <summary>
		/// No sort arrow is displayed
		/// </summary>
		NoImage = 0,
		/// <summary>
		/// Sort arrow is displayed on left of header
		/// </summary>
		ImageToLeft = 1,
		/// <summary>
		/// Sort arrow is displayed on right of header
		/// </summary>
		ImageToRight = 2,
		/// <summary>
		/// Sort arrow is displayed with WindowsXP theme
		/// </summary>
		WinXPThemeImage = 3,
		/// <summary>
		/// Default to ImageToRight
		/// </summary>
		Default = 4
	}

	/// <summary>
	/// Specifies various attributes for an item
	/// </summary>
	[Description("Specifies various attributes for an item")] 
	public enum ItemAttributes
	{
		/// <summary>
		/// None
		/// </summary>
		None = 0x00000000,
		/// <summary>
		/// All
		/// </summary>
		All = (~None),
		// (SFGAO) Capabilities (bit-flags)
		/// <summary>
		/// Item can be copied
		/// </summary>
		CanCopy = 0x00000001,
		/// <summary>
		/// Item can be moved
		/// </summary>
		CanMove = 0x00000002,
		/// <summary>
		/// Shortcuts can be created for the item
		/// </summary>
		CanLink= 0x00000004,
		Storage = 0x00000008,
		/// <summary>
		/// Item can be renamed
		/// </summary>
		CanRename = 0x00000010,
		/// <summary>
		/// Item can be deleted
		/// </summary>
		CanDelete = 0x00000020,
		/// <summary>
		/// Item has property sheet
		/// </summary>
		HasPropsheet = 0x00000040,
		/// <summary>
		/// Item is a drop target
		/// </summary>
		Droptarget = 0x00000100,
		/// <summary>
		/// Mask for above capabilities
		/// </summary>
		CapabilityMask = CanCopy
						  | CanMove
						  | CanLink
						  | CanRename
						  | CanDelete
						  | HasPropsheet
						  | Droptarget,
		// (SFGAO) Display Attributes (bit-flags)
		/// <summary>
		/// Item is encrypted
		/// </summary>
		Encrypted = 0x00002000,
		/// <summary>
		/// Slow data source
		/// </summary>
		IsSlow = 0x00004000,
		/// <summary>
		/// Item is ghosted (dimmed)
		/// </summary>
		Ghosted = 0x00008000,
		/// <summary>
		/// Item is a shortcut
		/// </summary>
		Link = 0x00010000,
		/// <summary>
		/// Item is shared
		/// </summary>
		Share = 0x00020000,
		/// <summary>
		/// Item is read-only
		/// </summary>
		Readonly = 0x00040000,
		/// <summary>
		/// Item is hidden
		/// </summary>
		Hidden = 0x00080000,
		/// <summary>
		/// Mask for display attributes
		/// </summary>
		DisplayAttrMask = IsSlow
							| Ghosted
							| Link
							| Share
							| Readonly
							| Hidden,
		// (SFGAO) Contents Attributes (bit-flags)
		/// <summary>
		/// Item is a folder which contains disk files
		/// </summary>
		FilesysAncestor = unchecked((int)0x10000000),
		/// <summary>
		/// Item is a folder
		/// </summary>
		Folder = unchecked((int)0x20000000),
		/// <summary>
		/// Item is on file system(e.g. c:\foo\blah.txt)
		/// </summary>
		FileSys = unchecked((int)0x40000000),
		/// <summary>
		/// Item has subfolders
		/// </summary>
		HasSubfolder = unchecked((int)0x80000000),
		/// <summary>
		/// Mask for above content attributes
		/// </summary>
		ContentsMask = unchecked((int)0x80000000),
		// (SFGAO) Status (bit-flags)
		/// <summary>
		/// Item is invalid
		/// </summary>
		Validate = unchecked((int)0x01000000),
		/// <summary>
		/// Item is on removable media
		/// </summary>
		Removable = unchecked((int)0x02000000),
		/// <summary>
		/// Item is compressed (may be a file, folder or drive)
		/// </summary>
		Compressed = unchecked((int)0x04000000),
		/// <summary>
		/// Supports IShellFolder::BindToObject()
		/// </summary>
		Browsable = unchecked((int)0x08000000),
		/// <summary>
		/// Item is excluded from the Open Dialog
		/// </summary>
		Nonenumerated = 0x0100000,
		/// <summary>
		/// Item is new since the last time you visited
		/// </summary>
		NewContent = 0x00200000,
		/// <summary>
		/// Item is defined by a moniker
		/// </summary>
		CanMoniker = 0x00400000,
		/// <summary>
		/// Item is defined by a moniker
		/// </summary>
		HasStorage = 0x00400000,
		/// <summary>
		/// Item is defined by a stream
		/// </summary>
		Stream = 0x00400000,
		StorageAncestor = unchecked((int)0x00800000),
		/// <summary>
		/// Mask for above storage capabilties
		/// </summary>
		StorageCapMask = unchecked((int)0x70C50008), 
	}

	/// <summary>
	/// Specifies various shell icon types
	/// </summary>
	[Description("Specifies various shell icon types")] 
	public enum ShellIconTypes
	{
		/// <summary>
		/// Small image list with overlays
		/// </summary>
		Small = 0,
		/// <summary>
		/// Regular image list with overlays
		/// </summary>
		Large = 1,
		/// <summary>
		/// Large image list with overlays
		/// </summary>
		ExtraLarge = 2,
		Thumbnail = 3
	}

	/// <summary>
	/// Specifies various shell command
	/// </summary>
	[Description("Specifies various shell command")] 
	public enum ShellCommands
	{
		/// <summary>
		/// Unknown command
		/// </summary>
		Unknown = -1,
		/// <summary>
		/// Open item
		/// </summary>
		Open = 0,
		/// <summary>
		/// Explore folder
		/// </summary>
		Explore = 1,
		/// <summary>
		/// Open properties
		/// </summary>
		Properties = 2,
		/// <summary>
		/// Cut item
		/// </summary>
		Cut = 3,
		/// <summary>
		/// Copy item
		/// </summary>
		Copy = 4,
		/// <summary>
		/// Paste item
		/// </summary>
		Paste = 5,
		/// <summary>
		/// Delete item
		/// </summary>
		Delete = 6,
		/// <summary>
		/// Create shortcut
		/// </summary>
		CreateShortcut = 7,
		/// <summary>
		/// Find a file
		/// </summary>
		Find = 8,
		/// <summary>
		/// Print an item
		/// </summary>
		Print = 9,
		/// <summary>
		/// Rename an item
		/// </summary>
		Rename = 10,
		Default = 11
	}

	/// <summary>
	/// Specifies how a column should be sorted
	/// </summary>
	[Description("Specifies how a column should be sorted")]
	public enum SortOrders
	{
		/// <summary>
		/// No sorting
		/// </summary>
		None = 0,
		/// <summary>
		/// Ascending order
		/// </summary>
		Ascending = 1,
		/// <summary>
		/// Desending order
		/// </summary>
		Descending = 2,
		/// <summary>
		/// Toggle between ascending and descending
		/// </summary>
		Toggle = 3,
	}

	/// <summary>
	/// Specifies how a column should be sorted
	/// </summary>
	[Description("Specifies how a column should be sorted")]
	public enum SortMethods
	{
		/// <summary>
		/// Uses string sorting for all columns except the data column
		/// </summary>
		DefaultSorting = 0,
		/// <summary>
		/// String based comparision for the entire column
		/// </summary>
		StringSorting = 1,
		/// <summary>
		/// number based comparision for the entire column
		/// </summary>
		NumberSorting = 2,
		/// <summary>
		/// Custom based comparision for the entire column
		/// </summary>
		CustomSorting = 3,
		/// <summary>
		/// No sorting
		/// </summary>
		NoSorting = 4
	}

	/// <summary>
	/// Specifies constants for various regions in FileView
	/// </summary>
	[Description("Specifies constants for various regions in FileView")]
	public enum HitTestInformation
	{
		/// <summary>
		/// No item at the location
		/// </summary>
		Nowhere = 0x0001,
		/// <summary>
		/// On item icon
		/// </summary>
		OnItemIcon = 0x0002,
		/// <summary>
		/// On item text
		/// </summary>
		OnItemText = 0x0004,
		/// <summary>
		/// On item checkbox
		/// </summary>
		OnItemCheckBox = 0x0008,
		/// <summary>
		/// On the item
		/// </summary>
		OnItem = 0x000E,
	}

	/// <summary>
	/// Specifies constants for use in the SelectItems method
	/// </summary>
	[Description("Specifies constants for use in the CheckItems method")]
	public enum SelectTypes
	{
		/// <summary>
		/// Specifies that all items should be included in the operation
		/// </summary>
		All = 1,
		/// <summary>
		/// Specifies that no items should be included in the operation
		/// </summary>
		None = 0x2,
		/// <summary>
		/// Specifies that the inverse of the current selection should be used in the operation
		/// </summary>
		Invert = 0x3,
	}

	/// <summary>
	/// Specifies constants for use in the CheckItems method
	/// </summary>
	[Description("Specifies constants for use in the CheckItems method")]
	public enum CheckTypes
	{
		/// <summary>
		/// Specifies that all items should be included in the operation
		/// </summary>
		All = 1,
		/// <summary>
		/// Specifies that no items should be included in the operation
		/// </summary>
		None = 0x2,
		/// <summary>
		/// Specifies that the inverse of the current selection should be used in the operation
		/// </summary>
		Invert = 0x3,
	}

	/// <summary>
	/// Specifies which overlay icons should be displayed for an item
	/// </summary>
	[Description("Specifies which overlay icons should be displayed for an item")]
	public enum OverlayIcons
	{
		/// <summary>
		/// No overlay icon
		/// </summary>
		None = 0,
		/// <summary>
		/// Overlay with shared icon
		/// </summary>
		Share = 1,
		/// <summary>
		/// Overlay with shortcut icon
		/// </summary>
		Shortcut = 2,
	}
}
