using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// The OLE drop source (IDropSource) that DoDragDrop polls; slot order follows the COM vtable.
    /// </summary>
    [ComImport]
    [Guid("00000121-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleDropSource
    {
        [PreserveSig]
        int OleQueryContinueDrag(int fEscapePressed, int grfKeyState);

        [PreserveSig]
        int OleGiveFeedback(int dwEffect);
    }
}
