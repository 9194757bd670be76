using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies what type of dragdrop actions are allowed
    /// </summary>
    [Description("Specifies what type of dragdrop actions are allowed")]
    public enum DragDropSettings
    {
        /// <summary>
        /// No dragdrop is allowed in FileView
        /// </summary>
        NoDragDrop = 0,
        /// <summary>
        /// Only dragdrops within FileView is allowed
        /// </summary>
        RestrictWithinFileView = 1,
        /// <summary>
        /// Allows dropping of external items onto FileView
        /// </summary>
        AllowDropOnExternalWindow = 2, 
        /// <summary>
        /// Allows dropping of items onto external applications
        /// </summary>
        AllowDropFromExternalWindow = 4,
        /// <summary>
        /// Allows unrestricted dragdrop in FileView
        /// </summary>
        UnRestricted = 7


    }

}
