/*
 * Declares a one-method COM interface; Initialize returns its HRESULT as an int instead of
 * throwing.
 */
namespace Application
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000214E8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IItemNotify
    {
        [PreserveSig]
        int Initialize(nint folder, nint data, nint key);
    }
}
