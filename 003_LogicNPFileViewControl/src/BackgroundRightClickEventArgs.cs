using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents the method that will handle the BackgroundRightClick event of the FileView control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Description("Represents the method that will handle the BackgroundRightClick event of the FileView control")]
    public delegate void BackgroundRightClickEventHandler(object sender, BackgroundClickedEventArgs e);
}
