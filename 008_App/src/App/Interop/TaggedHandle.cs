using System.Runtime.InteropServices;
using System;
namespace App.Interop {
[StructLayout(LayoutKind.Sequential)]
internal struct TaggedHandle {
    internal int Tag;
    internal IntPtr Handle;
}
}
