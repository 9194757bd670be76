/*
 * Sets a range and advises an owner over COM; Advise passes point by reference and data as an
 * interface pointer.
 */
namespace Application
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("DE5BF786-477A-11d2-839D-00C04FD918D0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    internal interface IViewHost
    {
        [PreserveSig]
        int SetRange(nint source, nint data);

        [PreserveSig]
        int Advise(nint owner, ref ComObject point, [MarshalAs(UnmanagedType.Interface)] IDataTransfer2 data);
    }
}
