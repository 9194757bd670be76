using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents the method that will handle the BeforeItemDelete event of the FileView control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Description("Represents the method that will handle the BeforeItemDelete event of the FileView control")]
    public delegate void BeforeItemDeleteEventHandler(object sender, FileViewEventArgs e);
}
