using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies constants for use in the CheckItems method
    /// </summary>
    [Description("Specifies constants for use in the CheckItems method")]
    public enum CheckTypes
    {
        /// <summary>
        /// Values start at 1, so a default zero value matches no member.
        /// </summary>
        All = 1,
        None = 2,
        Invert = 3
    }
}
