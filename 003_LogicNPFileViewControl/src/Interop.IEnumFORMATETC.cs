using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// The format enumerator of an OLE data object, over the project's own FORMATETC; slot order
    /// follows the COM vtable and every call returns its HRESULT.
    /// </summary>
    [ComImport]
    [Guid("00000103-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumFORMATETC
    {
        [PreserveSig]
        int Next(int celt, ref FORMATETC rgelt, [In, Out] int[] pceltFetched);

        [PreserveSig]
        int Skip(int celt);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone([Out, MarshalAs(UnmanagedType.LPArray)] IEnumFORMATETC[] ppenum);
    }
}
