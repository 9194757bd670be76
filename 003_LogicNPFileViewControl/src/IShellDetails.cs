/*
 * Declares the native column-details interface; details come back in an SHELLDETAILS value written
 * by the callee.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("000214EC-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellDetails
    {
        [PreserveSig]
        int GetDetailsOf(IntPtr pidl, int iColumn, out SHELLDETAILS pDetails);

        [PreserveSig]
        int ColumnClick(int iColumn);
    }
}
