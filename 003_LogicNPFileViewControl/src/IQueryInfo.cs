/*
 * Declares the native interface that yields an item's tooltip text and info flags, each through
 * pointers that the callee writes.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("00021500-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQueryInfo
    {
        [PreserveSig]
        unsafe int GetInfoTip(uint uFlags, IntPtr* wpszInfoTip);

        [PreserveSig]
        unsafe int GetInfoFlags(uint* nIconIndex);
    }
}
