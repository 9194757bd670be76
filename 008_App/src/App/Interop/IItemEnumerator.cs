using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace App.Interop {
[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("148BD528-A2AB-11CE-B11F-00AA00530503")]
internal interface IItemEnumerator {
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int Next([In] uint cConnections, out IntPtr ppCP, out uint pcFetched);
    void Skip([In] uint cConnections);
    void Reset();
    void Clone([MarshalAs(UnmanagedType.Interface)] out IItemEnumerator ppEnum);
}
}
