using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace App.Interop {
[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1")]
internal interface ICache {
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int Query(IntPtr handle, uint flags, ref int index, ref NativeSize size, int depth, ref int result);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int Initialize(ref IntPtr handle);
}
}
