using System.ComponentModel;


namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies an enumeration with True, False and Auto(default) setting
    /// </summary>
    [Description("Specifies an enumeration with True, False and Auto(default) setting")]
    public enum AutoBoolean
    {
        /// <summary>
        /// Indicates that an event or property setting is false
        /// </summary>
        False,
        /// <summary>
        /// Indicates that an event or property setting is true
        /// </summary>
        True,
        /// <summary>
        /// Indicates an event or property setting is undetermined and defaults the logic to figure it out
        /// </summary>
        Auto
    }
}
