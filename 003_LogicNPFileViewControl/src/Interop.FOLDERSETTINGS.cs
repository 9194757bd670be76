/*
 * Pairs a view mode with folder option flags, both 32-bit unsigned, matching the native
 * FOLDERSETTINGS record.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
    internal struct FOLDERSETTINGS
    {
        public UInt32 ViewMode;
        public UInt32 fFlags;
    }
}
