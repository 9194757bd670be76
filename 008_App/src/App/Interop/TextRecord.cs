using System;
using System.Runtime.InteropServices;
namespace App.Interop {
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
internal struct TextRecord {
    private int cbSize;
    private IntPtr fMask;
    private int fStyle;
    private int clrFore;
    private int clrBack;
    private IntPtr lpText;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
    private string pszText;
    private int cch;
    private int iImage;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
    private string lpReserved;
    private int cxHeader;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
    private string pszReservedNull;
    private int cyChild;
}
}
