using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace App.Interop {
[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000002-0000-0000-C000-000000000046")]
internal interface IMemoryAllocator {
    [return: MarshalAs(UnmanagedType.SysInt)][MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    IntPtr Alloc([In][MarshalAs(UnmanagedType.I4)] int cb);
    [return: MarshalAs(UnmanagedType.SysInt)][MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    IntPtr Realloc([In][MarshalAs(UnmanagedType.SysInt)] IntPtr pv, [In][MarshalAs(UnmanagedType.I4)] int cb);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    void Free([In][MarshalAs(UnmanagedType.SysInt)] IntPtr pv);
    [return: MarshalAs(UnmanagedType.I4)][MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int GetSize([In][MarshalAs(UnmanagedType.SysInt)] IntPtr pv);
    [return: MarshalAs(UnmanagedType.I4)][MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int DidAlloc([In][MarshalAs(UnmanagedType.SysInt)] IntPtr pv);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    void HeapMinimize();
}
}
