/*
 * Imports an enumerator interface. Next fills a caller-supplied pointer array and returns an
 * HRESULT. Skip, Reset and Clone lack PreserveSig, so the runtime turns a failing HRESULT from
 * them into a thrown exception.
 */
namespace ComInterop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [GuidAttribute("000214F2-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImportAttribute()]
    internal interface IEnumIdList
    {
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        unsafe int Next(uint count, System.IntPtr* items, System.IntPtr fetched);
        
        void Skip([InAttribute()] uint count);
        
        void Reset();
        
        void Clone(out IEnumIdList enumerator);
    }
}
