/*
 * Declares the handler signature for the HeaderRightClick event, which receives a sender and
 * HeaderRightClickEventArgs with the click details.
 */
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Security;
using System.Security.Permissions;

namespace LogicNP.FileViewControl
{
    public delegate void HeaderRightClickEventHandler(object sender, HeaderRightClickEventArgs e);
}
