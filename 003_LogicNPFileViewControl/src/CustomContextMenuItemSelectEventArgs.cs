using System.Security;
using System.Security.Permissions;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;


namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents the method that will handle the CustomContextMenuItemSelect event of the FileView control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Description("Represents the method that will handle the CustomContextMenuItemSelect event of the FileView control")]
    public delegate void CustomContextMenuItemSelectEventHandler(object sender, CustomContextMenuItemSelectEventArgs e);
}
