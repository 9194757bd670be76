/*
 * Imports an IUnknown-based allocator interface with PreserveSig on every member. Allocate and
 * Reallocate return raw pointers rather than HRESULTs, so a failure shows only in the returned
 * value. Declaration order fixes each member's vtable slot.
 */
namespace ComInterop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [GuidAttribute("00000002-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImportAttribute()]
    internal interface IMemoryAllocator
    {
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        System.IntPtr Allocate(int size);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        System.IntPtr Reallocate(System.IntPtr block, int size);
        
        /// <summary>
        /// Free and Minimize return void under PreserveSig, so no failure can surface from these
        /// calls.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        void Free(System.IntPtr block);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int GetSize(System.IntPtr block);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int IsAllocated(System.IntPtr block);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        void Minimize();
    }
}
