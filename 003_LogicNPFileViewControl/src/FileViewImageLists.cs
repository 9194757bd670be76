using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies the imagelist during addition of custom icons and overlay icon
    /// </summary>
    [Description("Specifies the imagelist during addition of custom icons and overlay icon")]
    public enum FileViewImageLists
    {
        /// <summary>
        /// Specifies the Large image list to add custom icons to
        /// </summary>
        Large = 0,
        /// <summary>
        /// Specifies the Small image list to add custom icons to
        /// </summary>
        Small = 1,
        /// <summary>
        /// Specifies the Thumbnail image list to add custom icons to
        /// </summary>
        Thumbnail = 2,
        /// <summary>
        /// Specifies the ThumbnailFramed image list to add custom icons to
        /// </summary>
        ThumbnailFramed = 3,
        /// <summary>
        /// Specifies a common four overlay image list added to all FileView image lists
        /// </summary>
        ThumbnailOverlayIcon = 4
    }

}
