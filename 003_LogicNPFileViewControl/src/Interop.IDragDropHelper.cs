/*
 * Declares the two shell drag-image helper interfaces. IDragSourceHelper prepares the image shown
 * during a drag, either from a bitmap description or from a window. IDropTargetHelper lets a drop
 * target draw that image. Its DragEnter, DragOver and DragLeave or Drop calls are meant to mirror
 * the target's own OLE drag notifications, in the same order.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows;

namespace LogicNP.FileViewControl
{
    [Guid("DE5BF786-477A-11d2-839D-00C04FD918D0"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComImport]
    internal interface IDragSourceHelper
    {
        [PreserveSig]
        int InitializeFromBitmap(IntPtr pshdi, IntPtr pDataObject);

        /// <summary>
        /// The point is passed by ref as a native POINT, and pDataObject is marshalled as a COM
        /// interface, unlike the raw pointers used by InitializeFromBitmap.
        /// </summary>
        [PreserveSig]
        int InitializeFromWindow(IntPtr hwnd, 
                                 ref POINT ppt,
                                 [MarshalAs(UnmanagedType.Interface)]IOleDataObject pDataObject);
    }

    [Guid("4657278B-411B-11d2-839A-00C04FD918D0")
    , InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    internal interface IDropTargetHelper
    {
        [PreserveSig]
        int DragEnter(IntPtr hwndTarget,
                      IOleDataObject pDataObject,
                      ref POINT ppt,
                      int dwEffect);

        [PreserveSig]
        int DragLeave();

        [PreserveSig]
        int DragOver(ref POINT ppt, int dwEffect);

        [PreserveSig]
        int Drop(IOleDataObject pDataObject,
                 ref POINT ppt,
                 int dwEffect);

        /// <summary>
        /// A non-zero fShow displays the drag image and zero hides it.
        /// </summary>
        [PreserveSig]
        int Show(int fShow);
    };
}
