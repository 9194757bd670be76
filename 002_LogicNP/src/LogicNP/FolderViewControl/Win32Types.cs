// Windows API types that the folder tree's files use and that no file of the project declares.
// Where the files read a struct under two sets of field names, the second set are properties.
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FolderViewControl
{
    // IEnumFORMATETC - Win32 OBJIDL.H
    [ComImport]
    [Guid("00000103-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumFORMATETC
    {
        [PreserveSig]
        int Next(int celt, ref FORMATETC rgelt, int[] pceltFetched);
        [PreserveSig]
        int Skip(int celt);
        [PreserveSig]
        int Reset();
        [PreserveSig]
        int Clone(IEnumFORMATETC[] ppenum);
    }

    // TVITEM - Win32 COMMCTRL.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct TVITEM
    {
        internal int mask;
        internal IntPtr hItem;
        internal int state;
        internal int stateMask;
        internal IntPtr pszText;
        internal int cchTextMax;
        internal int iImage;
        internal int iSelectedImage;
        internal int cChildren;
        internal IntPtr lParam;

        internal int Mask { get { return mask; } set { mask = value; } }
        internal IntPtr ItemHandle { get { return hItem; } set { hItem = value; } }
        internal int State { get { return state; } set { state = value; } }
        internal int StateMask { get { return stateMask; } set { stateMask = value; } }
        internal IntPtr Param { get { return lParam; } set { lParam = value; } }
    }

    // TVITEMEX - Win32 COMMCTRL.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct TVITEMEX
    {
        internal int mask;
        internal IntPtr hItem;
        internal int state;
        internal int stateMask;
        internal IntPtr pszText;
        internal int cchTextMax;
        internal int iImage;
        internal int iSelectedImage;
        internal int cChildren;
        internal IntPtr lParam;
        internal int iIntegral;

        internal int Mask { get { return mask; } set { mask = value; } }
        internal IntPtr ItemHandle { get { return hItem; } set { hItem = value; } }
        internal int State { get { return state; } set { state = value; } }
        internal int StateMask { get { return stateMask; } set { stateMask = value; } }
        internal IntPtr Text { get { return pszText; } set { pszText = value; } }
        internal int TextMax { get { return cchTextMax; } set { cchTextMax = value; } }
        internal int Image { get { return iImage; } set { iImage = value; } }
        internal int SelectedImage { get { return iSelectedImage; } set { iSelectedImage = value; } }
        internal int Children { get { return cChildren; } set { cChildren = value; } }
        internal IntPtr Param { get { return lParam; } set { lParam = value; } }
        internal int Integral { get { return iIntegral; } set { iIntegral = value; } }
    }

    // SHFILEINFO - Win32 SHELLAPI.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct SHFILEINFO
    {
        internal IntPtr hIcon;
        internal int iIcon;
        internal uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        internal string szTypeName;

        internal static int Size = Marshal.SizeOf(typeof(SHFILEINFO));

        internal IntPtr IconHandle { get { return hIcon; } }
        internal int IconIndex { get { return iIcon; } }
        internal uint Attributes { get { return dwAttributes; } set { dwAttributes = value; } }
        internal string DisplayName { get { return szDisplayName; } }
    }

    // MENUINFO - Win32 WINUSER.H
    internal struct MENUINFO
    {
        internal int cbSize;
        internal int fMask;
        internal int dwStyle;
        internal int cyMax;
        internal IntPtr hbrBack;
        internal int dwContextHelpID;
        internal IntPtr dwMenuData;
    }

    // BITMAP - Win32 WINGDI.H
    internal struct BITMAP
    {
        internal int bmType;
        internal int bmWidth;
        internal int bmHeight;
        internal int bmWidthBytes;
        internal ushort bmPlanes;
        internal ushort bmBitsPixel;
        internal IntPtr bmBits;

        internal int Size { get { return Marshal.SizeOf(typeof(BITMAP)); } }
    }

    // BROWSEINFO - Win32 SHLOBJ.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct BROWSEINFO
    {
        internal IntPtr Owner;
        internal IntPtr RootPidl;
        internal IntPtr DisplayName;
        internal string Title;
        internal int Flags;
        internal IntPtr Callback;
        internal IntPtr LParam;
        internal int Image;
    }

    // SHCOLUMNID - Win32 SHLOBJ.H
    internal struct ColumnId
    {
        internal Guid fmtid;
        internal int pid;
    }

    // IDropSource - Win32 OLEIDL.H
    [ComImport]
    [Guid("00000121-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDropSource
    {
        [PreserveSig]
        int QueryContinueDrag(int fEscapeKey, int grfKeyState);
        [PreserveSig]
        int GiveFeedback(int effect);
    }

    // FILETIME - Win32 WINBASE.H
    internal struct FILETIME
    {
        internal uint dwLowDateTime;
        internal uint dwHighDateTime;

        internal long ToLong()
        {
            return ((long)dwHighDateTime << 32) | dwLowDateTime;
        }
    }

    // POINTL and SIZEL - Win32 WINDEF.H
    internal struct POINTL
    {
        internal int x;
        internal int y;
    }

    internal struct SIZEL
    {
        internal int cx;
        internal int cy;
    }

    // FILEDESCRIPTORA - Win32 SHLOBJ.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct FILEDESCRIPTORA
    {
        internal uint dwFlags;
        internal Guid clsid;
        internal SIZEL sizel;
        internal POINTL pointl;
        internal uint dwFileAttributes;
        internal FILETIME ftCreationTime;
        internal FILETIME ftLastAccessTime;
        internal FILETIME ftLastWriteTime;
        internal uint nFileSizeHigh;
        internal uint nFileSizeLow;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string cFileName;
    }

    // FILEDESCRIPTORW - Win32 SHLOBJ.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct FILEDESCRIPTORW
    {
        internal uint dwFlags;
        internal Guid clsid;
        internal SIZEL sizel;
        internal POINTL pointl;
        internal uint dwFileAttributes;
        internal FILETIME ftCreationTime;
        internal FILETIME ftLastAccessTime;
        internal FILETIME ftLastWriteTime;
        internal uint nFileSizeHigh;
        internal uint nFileSizeLow;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string cFileName;
    }

    // ACTCTX - Win32 WINBASE.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct ACTCTX
    {
        internal int cbSize;
        internal uint dwFlags;
        internal string lpSource;
        internal ushort wProcessorArchitecture;
        internal ushort wLangId;
        internal string lpAssemblyDirectory;
        internal string lpResourceName;
        internal string lpApplicationName;
        internal IntPtr hModule;
    }

    // STRRET uType values - Win32 SHTYPES.H
    internal static class StrRetType
    {
        internal const int WStr = Win32.STRRET_WSTR;
        internal const int Offset = Win32.STRRET_OFFSET;
        internal const int CStr = Win32.STRRET_CSTR;
    }

    // HRESULT success codes - Win32 WINERROR.H
    internal static class OLE
    {
        internal const int S_OK = Win32.S_OK;
        internal const int S_FALSE = Win32.S_FALSE;
    }

    // STGM flags - Win32 OBJBASE.H
    [Flags]
    internal enum STGM : uint
    {
        DIRECT = 0x00000000,
        READWRITE = 0x00000002,
        SHARE_EXCLUSIVE = 0x00000010,
        CREATE = 0x00001000,
    }
}
