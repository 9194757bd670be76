using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents the method that will handle the CompareItems event of the FileView control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Description("Represents the method that will handle the CompareItems event of the FileView control")]
    public delegate void CompareItemsEventHandler(object sender, CompareItemsEventArgs e);
}
