/*
 * Declares the unmanaged drop-target callbacks in vtable order; every method returns its raw
 * result code as an int.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleDropTarget
    {
        /// <summary>
        /// The effect is passed as a raw pointer so the callee can read the allowed effects and
        /// write back the chosen one in place; the data object stays an unmarshaled IntPtr.
        /// </summary>
        [PreserveSig]
        unsafe int DragEnter(IntPtr o, uint grfKeyState, POINT pt, uint* pdwEffect);

        [PreserveSig]
        unsafe int DragOver(uint grfKeyState, POINT pt, uint* pdwEffect);

        [PreserveSig]
        int DragLeave();

        [PreserveSig]
        unsafe int Drop(IntPtr o, uint grfKeyState, POINT pt, uint* pdwEffect);
    }
}
