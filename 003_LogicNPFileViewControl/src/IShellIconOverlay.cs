/*
 * Declares the native icon-overlay interface; each method writes an index through its out
 * parameter and returns a result code.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("7d688a70-c613-11d0-999b-00c04fd655e1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellIconOverlay
    {
        [PreserveSig]
        int GetOverlayIndex(IntPtr pidl, out int iconIndex);

        [PreserveSig]
        int GetOverlayIconIndex(IntPtr pidl, out int iconIndex);
    }
}
