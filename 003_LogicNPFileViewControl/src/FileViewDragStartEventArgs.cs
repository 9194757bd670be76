using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Security;
using System.Security.Permissions;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows;
using System.Resources;
using System.Windows.Media.Effects;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents the method that will handle the FileViewDragStart event of the FileView control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Description("Represents the method that will handle the FileViewDragStart event of the FileView control")]
    public delegate void FileViewDragStartEventHandler(object sender, FileViewDragStartEventArgs e);
}
