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
        /// The caller allocates the buffer at path and passes its capacity in maxLength. GetDescription,
        /// GetWorkingDirectory, GetArguments and GetIconLocation use the same pointer-plus-length pattern.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetPath(IntPtr path, int maxLength, IntPtr data, uint flags);
 
        /// <summary>
        /// handle is passed by reference so the native side can write its result back into it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetIDList(ref IntPtr handle);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetIDList(IntPtr handle);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetDescription(IntPtr value, int maxLength);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetDescription([MarshalAs(UnmanagedType.LPStr)]
        string value);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetWorkingDirectory(IntPtr name, int maxLength);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetWorkingDirectory([MarshalAs(UnmanagedType.LPStr)]
        string name);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetArguments(IntPtr title, int maxLength);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetArguments([MarshalAs(UnmanagedType.LPStr)]
        string title);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetHotkey(ref short weight);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetHotkey(short weight);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetShowCmd(ref int count);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetShowCmd(int count);
 
        /// <summary>
        /// Fills the caller's buffer and also writes an index back through the ref parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetIconLocation(IntPtr item, int maxLength, ref int index);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetIconLocation([MarshalAs(UnmanagedType.LPStr)]
        string item, int index);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetRelativePath(IntPtr owner, uint options);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Resolve(IntPtr order, uint flags);
 
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetPath([MarshalAs(UnmanagedType.LPStr)]
        string path);
    }
}
