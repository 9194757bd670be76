using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace App.Interop {
[ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IWindowHost {
    [PreserveSig]
    int GetWindow(ref IntPtr phwnd);
    int SetContextHelpMode(int fEnterMode);
}
}
