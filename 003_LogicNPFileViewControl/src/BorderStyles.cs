using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies the border style of FileView
    /// </summary>
    [Description("Specifies the border style of FileView")]
    public enum BorderStyles
    {
        /// <summary>
        /// No border drawn around FileView
        /// </summary>
        None,
        /// <summary>
        /// A flat border drawn around FileView
        /// </summary>
        Flat,
        /// <summary>
        /// A sunken border drawn around FileView
        /// </summary>                
        Sunken
    }
}
