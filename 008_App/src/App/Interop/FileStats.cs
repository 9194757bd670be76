using System;
using System.Runtime.InteropServices;
namespace App.Interop {
[StructLayout(LayoutKind.Sequential)]
internal struct FileStats {
    internal uint Size;
    internal uint Created;
    internal uint Accessed;
    internal uint Modified;
    internal uint Attributes;
    internal IntPtr Owner;
    internal IntPtr Parent;
    internal IntPtr Previous;
    internal IntPtr Next;
    internal IntPtr Root;
    internal uint Flags;
    internal IntPtr Data;
}
}
