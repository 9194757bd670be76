/*
 * Declares another IUnknown-based COM interface whose methods keep PreserveSig. Each returns the
 * native status integer unchanged, so a failure code reaches the caller as a plain value rather
 * than an exception. Most parameters are raw pointers, which leaves the allocation and lifetime of
 * the memory they reference to the caller.
 */
namespace App.Interop
{
 
 
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
 
 

    /// <summary>
    /// Slots follow declaration order, so these members must not be reordered or removed.
    /// </summary>
    [ComImport(), 
        Guid("00000138-0000-0000-C000-000000000046"), 
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INativeStream
    {
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ReadMultiple(int flags, IntPtr source, IntPtr context);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Connect(int flags, IntPtr source, IntPtr target, int options);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Disconnect(int flags, IntPtr source);
 
        /// <summary>
        /// buffer and count are both pointers, so the count travels by address rather than by
        /// value.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ReadBlock(int offset, IntPtr buffer, IntPtr count);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int WriteBlock(int offset, IntPtr data, IntPtr count);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SeekBlock(int offset, IntPtr data);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Release(IntPtr handle);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Reset();
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Lock(IntPtr handle);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Transfer(IntPtr source, IntPtr target, IntPtr result);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Unlock(IntPtr handle);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Flush(System.IntPtr handle);
    }
}
