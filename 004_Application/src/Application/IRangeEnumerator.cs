/*
 * Both methods of this COM interface write their results through raw pointers, so callers need an
 * unsafe context.
 */
namespace Application
{
    using System.Runtime.InteropServices;
    using System;

    [ComImport]
    [Guid("00021500-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IRangeEnumerator
    {
        [PreserveSig()]
        unsafe int Next(uint flags, nint* result);
        [PreserveSig()]
        unsafe int GetFetched(uint* fetched);
    }
}
