/*
 * Defines the enumerations the folder view control uses for drawing, hit testing, sorting, drag
 * feedback, check states, shell commands, node attributes, special folders and menu item states.
 * Only DragOverEffects, NodeAttributes and DisplayNameFlags carry the Flags attribute, though
 * HitTestInformation, FOVTreeNodeStates and MenuItemStates also use single-bit values meant for
 * masking. Several enums give one value two names, and some leave gaps or start above zero, so
 * default(T) is not always a named member.
 */
using System;
using System.ComponentModel;

namespace LogicNP.FolderViewControl
{
    public enum FolderViewDrawMode
    {
        Normal = 0x0,
        /// <summary>
        /// Not a Flags enum, so only 0x0 and 0x20 are named values.
        /// </summary>
        OwnerDraw = 0x20,
    }

    public enum HitTestInformation
    {
        NoWhere = 0x0001,

        OnNodeIcon = 0x0002,
        OnNodeText = 0x0004,
        /// <summary>
        /// Evaluates to 0x0042 | 0x0002 | 0x0004 = 0x0046, which covers the OnNodeIcon, OnNodeText
        /// and OnNodeCheckBox bits, so a test against OnNode matches a hit on any of those three
        /// parts.
        /// </summary>
        OnNode = 0x0042 | OnNodeIcon | OnNodeText,

        OnNodeIndent = 0x0008,
        OnNodeButton = 0x0010,
        OnNodeRight = 0x0020,
        OnNodeCheckBox = 0x0040,

        /// <summary>
        /// The four outside-client-area values are separate bits from 0x100 to 0x800 and do not
        /// overlap the on-node bits.
        /// </summary>
        AboveClientArea = 0x100,
        BelowClientArea = 0x200,
        ToRightOfClientArea = 0x400,
        ToLeftOfClientArea = 0x800
    }

    public enum SortMethods
    {
        Default,
        Custom,
        None
    }

    [Flags]
    public enum DragOverEffects
    {
        None = 0,
        AutoScrollHorizontal = 1,
        AutoScrollVertical = 2,
        AutoExpandHoverNode = 4,
        /// <summary>
        /// All evaluates to 1 | 2 | 4 = 7.
        /// </summary>
        All = AutoScrollHorizontal | AutoScrollVertical | AutoExpandHoverNode
    }

    public enum NodeCheckStates
    {
        /// <summary>
        /// NoCheckBoxes is 0, so an uninitialized NodeCheckStates value means no check boxes.
        /// </summary>
        NoCheckBoxes,
        UnChecked,
        Checked,
        ChildChecked,
        SelfAndChildChecked
    }

    public enum BorderStyles
    {
        None,
        Flat,
        Sunken
    }

    public enum ShellImageListType
    {
        Small = 0,
        Large = 1,
        ExtraLarge = 2
    }

    public enum ShellCommands
    {
        /// <summary>
        /// Unknown is -1 rather than 0, so default(ShellCommands) is Open, not Unknown.
        /// </summary>
        Unknown = -1,
        Open = 0,
        Explore = 1,
        Properties = 2,
        Cut = 3,
        Copy = 4,
        Paste = 5,
        Delete = 6,
        CreateShortcut = 7,
        Find = 8,
        Print = 9,
        Rename = 10,
        Default = 11,
    }

    [Flags]
    public enum NodeAttributes
    {
        None = 0,
        /// <summary>
        /// All is -1 with every bit set, so masking with it keeps every attribute.
        /// </summary>
        All = unchecked((int)0xffffffff),
        CanCopy = 0x1,
        CanMove = 0x2,
        CanLink = 0x4,
        Storage = 0x8,
        CanRename = 0x10,
        CanDelete = 0x20,
        HasPropsheet = 0x40,
        Droptarget = 0x100,
        /// <summary>
        /// 0x177 is CanCopy | CanMove | CanLink | CanRename | CanDelete | HasPropsheet | Droptarget
        /// (0x1+0x2+0x4+0x10+0x20+0x40+0x100); Storage (0x8) is left out.
        /// </summary>
        CapabilityMask = 0x177,
        Encrypted = 0x2000,
        IsSlow = 0x4000,
        Ghosted = 0x8000,
        Link = 0x10000,
        Share = 0x20000,
        Readonly = 0x40000,
        Hidden = 0x80000,
        /// <summary>
        /// 0xFC000 covers IsSlow through Hidden (0x4000 to 0x80000) but not Encrypted (0x2000).
        /// </summary>
        DisplayAttrMask = 0xFC000,
        FilesysAncestor = 0x10000000,
        Folder = 0x20000000,
        FileSys = 0x40000000,
        HasSubfolder = unchecked((int)0x80000000),
        /// <summary>
        /// ContentsMask has the same value as HasSubfolder, so a flag test cannot tell the two
        /// apart.
        /// </summary>
        ContentsMask = unchecked((int)0x80000000),
        Validate = 0x1000000,
        Removable = 0x2000000,
        Compressed = 0x4000000,
        Browsable = 0x8000000,
        Nonenumerated = 0x00100000,
        NewContent = 0x200000,
        CanMoniker = 0x400000,
        /// <summary>
        /// CanMoniker, HasStorage and Stream all equal 0x400000 and are interchangeable.
        /// </summary>
        HasStorage = 0x400000,
        Stream = 0x400000,
        StorageAncestor = 0x00800000,
        StorageCapMask = 0x70c50008
    }

    public enum NodeAddRelationTypes
    {
        /// <summary>
        /// Numbering starts at 1, so default(NodeAddRelationTypes) is 0, which has no name.
        /// </summary>
        AddAsFirstSibling = 1,
        AddAsLastSibling = 2,
        AddBefore = 3,
        AddAfter = 4,
        AddAsFirstChild = 5,
        AddAsLastChild = 6
    }


    public enum StandardSystemIcon
    {
        /// <summary>
        /// The value 1 has no name here.
        /// </summary>
        BlankDocument = 0,
        Application = 2,
        ClosedFolder= 3,
        OpenFolder= 4,
    }

    public enum SpecialFolders
    {
        DESKTOP = 0,
        INTERNET = 1,
        PROGRAMS = 2,
        CONTROLS = 3,
        PRINTERS = 4,
        PERSONAL = 5,
        /// <summary>
        /// MYDOCUMENTS and PERSONAL share the value 5; values such as 12, 15, 50 to 52 and 60 are
        /// unnamed.
        /// </summary>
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

    [Flags()]
    public enum DisplayNameFlags
    {
        /// <summary>
        /// Normal is 0, so HasFlag(DisplayNameFlags.Normal) is true for every value.
        /// </summary>
        Normal = 0,
        InFolder = 1,
        ForEditing = 4096,
        ForAddressBar = 16384,
        ForParsing = 32768,
        ShortcutTarget = 65536
    }

    public enum DriveType
    {
        Unknown = 0x0000,
        NotRootDirectory = 0x0001,
        Removable = 0x0002,
        Fixed = 0x0003,
        Remote = 0x0004,
        CDROM = 0x0005,
        RAMDisk = 0x0006
    }

    public enum FOVTreeNodeStates
    {
        /// <summary>
        /// Single-bit values without the Flags attribute; combined states still mask correctly, but
        /// ToString on them yields a number.
        /// </summary>
        Selected = 0x0001,
        Grayed = 0x0002,
        Disabled = 0x0004,
        Checked = 0x0008,
        Focused = 0x0010,
        Default = 0x0020,
        Hot = 0x0040,
        Marked = 0x0080,
        Indeterminate = 0x0100,
        ShowKeyboardCues = 0x0200
    }

    public enum OverlayIcons
    {
        None = 0,
        Share = 1,
        Shortcut = 2,
    }

    [Description("Specifies various shell icon types")]
    public enum ShellIconTypes
    {
        /// <summary>
        /// The first three values match ShellImageListType numerically; Thumbnail (3) has no
        /// counterpart there.
        /// </summary>
        Small = 0,
        Large = 1,
        ExtraLarge = 2,
        Thumbnail = 3
    }

    public enum ChildrenCheckState
    {
        AllChecked,
        AllUnchecked,
        SomeChecked,
        NoChildren
    }

    public enum MenuItemStates
    {
        /// <summary>
        /// Checked, Disabled and Separator are distinct bits, while Default is 0 and means no state
        /// bit is set.
        /// </summary>
        Default = 0,
        Checked = 1,
        Disabled = 2,
        Separator = 4
    }
}
