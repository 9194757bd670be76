using System;
using System.Runtime.InteropServices;
namespace App.Interop {
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
internal struct NotifyIconData {
    internal int StructSize;
    internal IntPtr WindowHandle;
    internal int Id;
    internal int Flags;
    internal int CallbackMessage;
    internal IntPtr IconHandle;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
    internal string Tip;
    internal int State;
    internal int StateMask;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
    internal string InfoText;
    internal int TimeoutOrVersion;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
    internal string InfoTitle;
    internal int InfoFlags;

    internal int MarshalSize { get { return Marshal.SizeOf(typeof(NotifyIconData)); } }
}
}
