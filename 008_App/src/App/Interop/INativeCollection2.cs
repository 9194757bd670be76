/*
 * Declares a COM interface that managed code uses to call a native object through its vtable.
 * Every method keeps PreserveSig, so each returns the raw status integer instead of throwing, and
 * callers must check it. Methods that take a pointer plus a maximum length expect a buffer the
 * caller allocates, and the string parameters are passed as ANSI text.
 */
namespace App.Interop
{
 
 
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
 
 

    /// <summary>
    /// The interface is bound as IUnknown-based, so methods are matched to native slots by
    /// declaration order. Adding, removing or reordering a member would shift every later call onto
    /// the wrong native method.
    /// </summary>
    [ComImport(), 
        Guid("000214ee-0000-0000-c000-000000000046"), 
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INativeCollection2
    {
        /// <summary>
        /// The caller allocates the buffer at path and passes its capacity in maxLength. SetMode,
        /// SetLimit, SetFlags and GetItem use the same pointer-plus-length pattern.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Open(IntPtr path, int maxLength, IntPtr data, uint flags);
 
        /// <summary>
        /// handle is passed by reference so the native side can write its result back into it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetHandle(ref IntPtr handle);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CloseHandle(IntPtr handle);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetMode(IntPtr value, int maxLength);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetPath([MarshalAs(UnmanagedType.LPStr)]
        string value);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetLimit(IntPtr name, int maxLength);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetName([MarshalAs(UnmanagedType.LPStr)]
        string name);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetFlags(IntPtr title, int maxLength);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetTitle([MarshalAs(UnmanagedType.LPStr)]
        string title);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetWeight(ref short weight);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetWeight(short weight);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetCount(ref int count);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetCount(int count);
 
        /// <summary>
        /// Fills the caller's buffer and also writes an index back through the ref parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetItem(IntPtr item, int maxLength, ref int index);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int AddItem([MarshalAs(UnmanagedType.LPStr)]
        string item, int index);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int RemoveItem(IntPtr owner, uint options);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetItemOrder(IntPtr order, uint flags);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Find([MarshalAs(UnmanagedType.LPStr)]
        string path);
    }
}
