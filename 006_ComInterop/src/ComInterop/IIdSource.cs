/*
 * Imports a two-method IUnknown-based COM interface whose methods return HRESULTs and write their
 * results through raw pointers, so callers need unsafe code and valid memory.
 */
namespace ComInterop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [GuidAttribute("00021500-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImportAttribute()]
    internal interface IIdSource
    {
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        unsafe int GetInfoTip(uint flags, System.IntPtr* result);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        unsafe int GetInfoFlags(uint* flags);
    }
}
