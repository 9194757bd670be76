using System;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies various options for getting the display name of items in FileView
    /// </summary>
    [Flags]
    public enum DisplayNameFlags : int
    {
        /// <summary>
        /// Specifies standard display name
        /// </summary>
        Normal       = 0x00000000,
        /// <summary>
        /// Specifies the display name relative to the parent folder
        /// </summary>
        InFolder     = 0x00000001,
        /// <summary>
        /// Specifies the display name for in-place editing
        /// </summary>
        ForEditing   = 0x00001000,
        /// <summary>
        /// Specifies the display name for the location bar, such as BandInfo and MenuBand toolbars
        /// </summary>
        ForAddressBar  = 0x00004000,
        /// <summary>
        /// Specifies the parsing path, which is relative to the desktop
        /// </summary>
        ForParsing                  = 0x00008000,
        // Specifies the shortcut's target's display name. This, along with ForAddressBar, are used with shortcuts to retrieve a unique display name.
        /// <summary>
        /// Used in conjunction with the ForAddressBar flag to retrieve the display name for shortcuts
        /// </summary>
        ShortcutTarget               = 0x00010000               
    }
}
