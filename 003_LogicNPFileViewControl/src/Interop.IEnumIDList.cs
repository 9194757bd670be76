/*
 * COM enumerator over a folder's item id lists. Next keeps its HRESULT because of PreserveSig,
 * while Skip, Reset and Clone convert a failing HRESULT into an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace LogicNP.FileViewControl
{
    [Guid("000214F2-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComImport]
    internal interface IEnumIDList
    {
        [PreserveSig]
        unsafe int Next([In] uint celt, IntPtr* rgelt, [In] IntPtr pceltFetched);
        void Skip([In] uint celt);
        void Reset();
        void Clone(out IEnumIDList ppenum);
    }
}
