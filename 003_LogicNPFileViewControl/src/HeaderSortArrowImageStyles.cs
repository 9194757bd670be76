using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies where the sort arrow is displayed in column header
    /// </summary>
    [Description("Specifies where the sort arrow is displayed in column header")]
    public enum HeaderSortArrowImageStyles
    {
        /// <summary>
        /// No arrow sort image is displayed
        /// </summary>
        NoImage,
        /// <summary>
        /// Displays the sort arrow image to the left of the column header caption text
        /// </summary>
        ImageToLeft,
        /// <summary>
        /// Displays the sort arrow image to the right of the column header caption text
        /// </summary>
        ImageToRight,
        /// <summary>
        /// Displays an image similar to that used in windows explorer with windows theme enabled 
        /// </summary>
        WinXPThemeImage,
        /// <summary>
        /// Uses the default sort arrow image
        /// </summary>
        Default
    }
}
