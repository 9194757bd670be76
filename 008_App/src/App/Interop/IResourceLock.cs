using System;
using System.Runtime.InteropServices;
namespace App.Interop {
[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56FDF342-FD6D-11D0-958A-006097C9A090")]
internal interface IResourceLock {
    void Open();
    void Attach(IntPtr appBarBtnId);
    void Detach(IntPtr appBarBtnId);
    void Acquire(IntPtr appBarBtnId);
    void Release(IntPtr appBarBtnId);
}
}
