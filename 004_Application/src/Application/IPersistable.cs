/*
 * Exposes a COM interface that reads an object's class GUID and attaches it to an item, both
 * returning raw HRESULTs.
 */
namespace Application
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000214EA-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPersistable
    {
        [PreserveSig]
        int GetClassId(out Guid classId);

        [PreserveSig]
        int Attach(nint item);
    }
}
