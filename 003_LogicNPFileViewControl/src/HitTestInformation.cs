using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies constants for various regions in FileView
    /// </summary>
    [Description("Specifies constants for various regions in FileView")]
    public enum HitTestInformation
    {
        /// <summary>
        /// No item in FileView exists at the current location
        /// </summary>
        Nowhere = 0x0001,
        /// <summary>
        /// Specifies the position is on the item's icon
        /// </summary>
        OnItemIcon = 0x0002,
        /// <summary>
        /// Specifies the position is on the item's text
        /// </summary>
        OnItemText = 0x0004,
        /// <summary>
        /// Specifies the position is on the item's checkbox
        /// </summary>
        OnItemCheckBox = 0x0008,
        /// <summary>
        /// Specifies for retreive test information on a text/icon/checkbox
        /// </summary>
        OnItem = OnItemText | OnItemIcon | OnItemCheckBox
    }
}
