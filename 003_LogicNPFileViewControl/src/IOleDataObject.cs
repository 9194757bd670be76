/*
 * Declares the native data-transfer interface so that calls on an unmanaged object go through a
 * runtime callable wrapper. With the IUnknown interface type, each declaration maps in order to
 * the next vtable slot after the three IUnknown methods, so reordering or removing a member calls
 * the wrong native function.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("0000010E-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleDataObject
    {
        [PreserveSig]
        int GetData(ref FORMATETC pformatetcIn, ref STGMEDIUM pmedium);

        [PreserveSig]
        int GetDataHere(ref FORMATETC pformatetc, ref STGMEDIUM pmedium);

        [PreserveSig]
        int QueryGetData(ref FORMATETC pformatetc);

        [PreserveSig]
        int GetCanonicalFormatEtc(ref FORMATETC pformatectIn, ref FORMATETC pformatetcOut);

        [PreserveSig]
        int SetData(ref FORMATETC pformatetc, ref STGMEDIUM pmedium, bool fRelease);

        /// <summary>
        /// This member has no PreserveSig, so a failing result is thrown as an exception and the
        /// enumerator arrives as the return value; the direction is marshaled as a 4-byte unsigned
        /// value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumFORMATETC EnumFormatEtc([In, MarshalAs(UnmanagedType.U4)] int dwDirection);

        [PreserveSig]
        int DAdvise(ref FORMATETC pformatetc, uint advf, IntPtr pAdvSink, out uint pdwConnection);

        [PreserveSig]
        int DUnadvise(uint dwConnection);

        [PreserveSig]
        int EnumDAdvise(ref IntPtr ppenumAdvise);
    }
}
