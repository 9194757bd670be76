/*
 * Record for header hit-testing: pt is the point to test, while flags and iItem receive the area
 * that was hit and the column index.
 */
using System.Security;
using System.Security.Permissions;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows;


namespace LogicNP.FileViewControl
{
    internal struct HD_HITTESTINFO
    {
        internal POINT pt;
        internal int flags;
        internal int iItem;
    }
}
