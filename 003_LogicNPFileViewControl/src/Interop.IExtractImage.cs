/*
 * COM interface for extracting thumbnails. GetLocation is called first with the wanted size and
 * colour depth, and Extract then produces the bitmap.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComImport]
    internal interface IExtractImage
    {
        /// <summary>
        /// pszPathBuff is a caller buffer of cchMax characters; pdwFlags is both read and written,
        /// carrying requested options in and returned flags out.
        /// </summary>
        [PreserveSig]
        int GetLocation(IntPtr pszPathBuff, 
                        uint cchMax,
                        ref int pdwPriority,
                        ref SIZE prgSize,
                        int dwRecClrDepth,
                        ref int pdwFlags);
        [PreserveSig]
        int Extract(ref IntPtr hbmpThumbnail);

    }
}
