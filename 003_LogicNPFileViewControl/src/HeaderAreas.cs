using System.ComponentModel;


namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies various areas of column header
    /// </summary>
    [Description("Specifies various areas of column header")]
    public enum HeaderAreas
    {
        /// <summary>
        /// Specifies the nowhere area of the header
        /// </summary>
        Nowhere = 0x0001,
        /// <summary>
        /// Specifies the onheader area of the header
        /// </summary>
        OnHeader = 0x0002,
        /// <summary>
        /// Specifies onheaderdivider area of the header
        /// </summary>
        OnDivider = 0x0004,
        /// <summary>
        /// Specifies the onheader open divider area of the header
        /// </summary>
        OnDivderOpen = 0x0008
    }
}
