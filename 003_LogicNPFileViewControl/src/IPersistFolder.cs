/*
 * Declares a two-method native interface used to hand a folder object its item identifier list,
 * kept in slot order.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport, Guid("000214EA-0000-0000-C000-000000000046"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPersistFolder
    {
        [PreserveSig]
        int GetClassID(out Guid pClassID);

        [PreserveSig]
        int Initialize(IntPtr pidl);
    }
}
