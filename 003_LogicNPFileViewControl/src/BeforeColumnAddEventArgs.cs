using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents the method that will handle the BeforeColumnAdd event of the FileView control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Description("Represents the method that will handle the BeforeColumnAdd event of the FileView control")]
    public delegate void BeforeColumnAddEventHandler(object sender, ColumnAddEventArgs e);
}
