/*
 * Defines the public option values and event handler signatures that the ShComboBox control
 * exposes to callers. TooltipTypes, OverlayIcons, CustomItemParents and BorderStyles are plain
 * integer-backed sets that start at zero. SpecialFolders carries explicit hex values and lets two
 * names share one value. All delegates take the sender first. The ItemAdded and ItemDeleting
 * handlers receive their own argument types, while the selection and list events receive plain
 * EventArgs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace LogicNP.ShComboBoxControl
{
	/// <summary>The TooltipType property accepts one of the following values.</summary>
	[Description("The TooltipType property accepts one of the following values.")]
	public enum TooltipTypes 
	{
		/// <summary>
		/// None is zero, so a field of this type that was never set means no tooltip.
		/// </summary>
		None = 0,
		Path = 1,
		ShellInfotip = 2,
		/// <summary>
		/// Both is numerically Path plus ShellInfotip (1 + 2 = 3), but the enum has no Flags
		/// attribute, so only these four values are named.
		/// </summary>
		Both = 3
	}

	/// <summary>
	/// Special folders enumeration constants
	/// </summary>
	[Description("Special folders enumeration constants")]
	public enum SpecialFolders
	{
		/// <summary>
		/// Values are explicit and not contiguous. 0x000c, 0x000f, 0x0032 to 0x0034 and 0x003c have
		/// no member, so casting an arbitrary int to this enum can yield an unnamed value.
		/// </summary>
		DESKTOP = 0x0000,
		INTERNET = 0x0001,
		PROGRAMS = 0x0002,
		CONTROLS = 0x0003,
		PRINTERS = 0x0004,
		PERSONAL = 0x0005,
		/// <summary>
		/// MYDOCUMENTS shares 0x0005 with PERSONAL, so the two compare equal and ToString may
		/// return either name. A switch statement cannot have separate case labels for them.
		/// </summary>
		MYDOCUMENTS = 0x0005,
		FAVORITES = 0x0006,
		STARTUP = 0x0007,
		RECENT = 0x0008,
		SENDTO = 0x0009,
		BITBUCKET = 0x000a,
		STARTMENU = 0x000b,
		MYMUSIC = 0x000d,
		MYVIDEO = 0x000e,
		DESKTOPDIRECTORY = 0x0010,
		DRIVES = 0x0011,
		NETWORK = 0x0012,
		NETHOOD = 0x0013,
		FONTS = 0x0014,
		TEMPLATES = 0x0015,
		COMMONSTARTMENU = 0x0016,
		COMMONPROGRAMS = 0x0017,
		COMMONSTARTUP = 0x0018,
		COMMONDESKTOPDIRECTORY = 0x0019,
		APPDATA = 0x001a,
		PRINTHOOD = 0x001b,
		LOCALAPPDATA = 0x001c,
		ALTSTARTUP = 0x001d,
		COMMONALTSTARTUP = 0x001e,
		COMMONFAVORITES = 0x001f,
		INTERNET_CACHE = 0x0020,
		COOKIES = 0x0021,
		HISTORY = 0x0022,
		COMMONAPPDATA = 0x0023,
		WINDOWS = 0x0024,
		SYSTEM = 0x0025,
		PROGRAMFILES = 0x0026,
		MYPICTURES = 0x0027,
		PROFILE = 0x0028,
		SYSTEMX86 = 0x0029,
		PROGRAMFILESX86 = 0x002a,
		PROGRAMFILES_COMMON = 0x002b,
		PROGRAMFILES_COMMONX86 = 0x002c,
		COMMONTEMPLATES = 0x002d,
		COMMONDOCUMENTS = 0x002e,
		COMMONADMINTOOLS = 0x002f,
		ADMINTOOLS = 0x0030,
		CONNECTIONS = 0x0031,
		COMMONMUSIC = 0x0035,
		COMMONPICTURES = 0x0036,
		COMMONVIDEO = 0x0037,
		RESOURCES = 0x0038,
		RESOURCESLOCALIZED = 0x0039,
		COMMONOEMLINKS = 0x003a,
		CDBURNAREA = 0x003b,
		COMPUTERSNEARME = 0x003d
	}

	/// <summary>
	/// Overlay icon types
	/// </summary>
	[Description("Overlay icon types")]
	public enum OverlayIcons
	{
		/// <summary>
		/// Share and Shortcut each use a distinct single bit (1 and 2) and None is zero; no
		/// combined member is declared.
		/// </summary>
		OverlayIconNone  = 0x0000,
		OverlayIconShare = 0x0001,
		OverlayIconShortcut = 0x0002
	}
	
	
	/// <summary>AddCustomItem method accepts one of the following values as Parent parameter.</summary>
	[Description("AddCustomItem method accepts one of the following values as Parent parameter.")]
	public enum CustomItemParents 
	{
		/// <summary>
		/// Desktop is zero and None is 2, so the default value of this type is Desktop, not None.
		/// </summary>
		Desktop = 0,
		MyComputer = 1,
		None = 2,
	}

	/// <summary>Represents the method that will handle the ItemAdded event of the ShComboBox control</summary>
	[Description("Represents the method that will handle the ItemAdded event of the ShComboBox control")]
	public delegate void ItemAddedHandler(object Sender, ItemAddedEventArgs e);

	/// <summary>Represents the method that will handle the ItemDeleting event of the ShComboBox control</summary>
	[Description("Represents the method that will handle the ItemDeleting event of the ShComboBox control")]
	public delegate void ItemDeletingHandler(object Sender, ItemDeletingEventArgs e);

	/// <summary>Represents the method that will handle the ItemSelected event of the ShComboBox control</summary>
	[Description("Represents the method that will handle the ItemSelected event of the ShComboBox control")]
	public delegate void ItemSelectedHandler(object Sender, EventArgs e);

	/// <summary>Represents the method that will handle the ListClosed event of the ShComboBox control</summary>
	[Description("Represents the method that will handle the ListClosed event of the ShComboBox control")]
	public delegate void ListClosedHandler(object Sender, EventArgs e);

	/// <summary>Represents the method that will handle the ListDropDown event of the ShComboBox control</summary>
	[Description("Represents the method that will handle the ListDropDown event of the ShComboBox control")]
	public delegate void ListDropDownHandler(object Sender, EventArgs e);

	/// <summary>Represents the method that will handle the SelectionChanged event of the ShComboBox control</summary>
	[Description("Represents the method that will handle the SelectionChanged event of the ShComboBox control")]
	public delegate void SelectionChangedHandler(object Sender, EventArgs e);

	/// <summary>
	/// Border appearance options; zero is None, so a field of this type that was never set means no
	/// border.
	/// </summary>
	public enum BorderStyles
	{
		None = 0,
		Flat = 1,
		Sunken = 2
	}
}
