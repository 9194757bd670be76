using System;
using System.Runtime.InteropServices;
using System.Security;
namespace App.Interop {
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("4086658a-cbbb-11cf-b604-00c04fd8d565")]
internal interface IRegistrationService {
    void Register([In] int pIID, [In] bool pUnkSink, out IntPtr ppUnk);
}
}
