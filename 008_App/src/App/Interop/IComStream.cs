using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace App.Interop {
[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000000C-0000-0000-C000-000000000046")]
internal interface IComStream {
    int Read(IntPtr pv, int cb);
    int Write(IntPtr pv, int cb);
    [return: MarshalAs(UnmanagedType.I8)]
    long Seek([In][MarshalAs(UnmanagedType.I8)] long dlibMove, [In][MarshalAs(UnmanagedType.I4)] int dwOrigin);
    void SetSize([In][MarshalAs(UnmanagedType.I8)] long libNewSize);
    [return: MarshalAs(UnmanagedType.I8)]
    long CopyTo([In][MarshalAs(UnmanagedType.Interface)] IComStream pstm, [In][MarshalAs(UnmanagedType.I8)] long cb, [Out][MarshalAs(UnmanagedType.LPArray)] long[] pcbRead);
    void Commit([In][MarshalAs(UnmanagedType.I4)] int grfCommitFlags);
    void Revert();
    void LockRegion([In][MarshalAs(UnmanagedType.I8)] long libOffset, [In][MarshalAs(UnmanagedType.I8)] long cb, [In][MarshalAs(UnmanagedType.I4)] int dwLockType);
    void UnlockRegion([In][MarshalAs(UnmanagedType.I8)] long libOffset, [In][MarshalAs(UnmanagedType.I8)] long cb, [In][MarshalAs(UnmanagedType.I4)] int dwLockType);
    void Stat(out STATSTG pStatstg, [In][MarshalAs(UnmanagedType.I4)] int grfStatFlags);
    [return: MarshalAs(UnmanagedType.Interface)]
    IComStream Clone();
}
}
