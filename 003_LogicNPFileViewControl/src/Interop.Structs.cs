/*
 * The Win32 structures that Win32.cs, the list view wrappers and the shell helpers pass to native
 * code, laid out as the Windows headers declare them, with the field names the callers use.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct RECT
	{
		internal int left;
		internal int top;
		internal int right;
		internal int bottom;

		internal RECT(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct POINT
	{
		internal int x;
		internal int y;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct SIZE
	{
		internal int cx;
		internal int cy;

		internal SIZE(int cx, int cy)
		{
			this.cx = cx;
			this.cy = cy;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct FILETIME
	{
		internal uint dwLowDateTime;
		internal uint dwHighDateTime;

		// The two halves as one 64-bit count of 100-nanosecond intervals.
		internal long ToLong()
		{
			return ((long)dwHighDateTime << 32) | dwLowDateTime;
		}
	}

	// LVITEM with the group and column fields of comctl32 6 (commctrl.h)
	[StructLayout(LayoutKind.Sequential)]
	internal struct LVITEMEX
	{
		internal int mask;
		internal int iItem;
		internal int iSubItem;
		internal int state;
		internal int stateMask;
		internal IntPtr pszText;
		internal int cchTextMax;
		internal int iImage;
		internal IntPtr lParam;
		internal int iIndent;
		internal int iGroupId;
		internal int cColumns;
		internal IntPtr puColumns;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct HDITEM
	{
		internal int mask;
		internal int cxy;
		internal IntPtr pszText;
		internal IntPtr hbm;
		internal int cchTextMax;
		internal int fmt;
		internal IntPtr lParam;
		internal int iImage;
		internal int iOrder;
		internal int type;
		internal IntPtr pvFilter;

		internal static class HDITEM_MASK
		{
			internal const int WIDTH = Win32.HDI_WIDTH;
			internal const int TEXT = Win32.HDI_TEXT;
			internal const int FORMAT = Win32.HDI_FORMAT;
			internal const int BITMAP = Win32.HDI_BITMAP;
		}

		internal static class HDITEM_FMT
		{
			internal const int LEFT = 0;
			internal const int RIGHT = 1;
			internal const int CENTER = 2;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct LVHITTESTINFO
	{
		internal POINT pt;
		internal int flags;
		internal int iItem;
		internal int iSubItem;
		internal int iGroup;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct LVCOLUMN
	{
		internal int mask;
		internal int fmt;
		internal int cx;
		internal IntPtr pszText;
		internal int cchTextMax;
		internal int iSubItem;
		internal int iImage;
		internal int iOrder;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct LVGROUP
	{
		internal int cbSize;
		internal int mask;
		internal IntPtr pszHeader;
		internal int cchHeader;
		internal IntPtr pszFooter;
		internal int cchFooter;
		internal int iGroupId;
		internal int stateMask;
		internal int state;
		internal int uAlign;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct LVBKIMAGE
	{
		internal int ulFlags;
		internal IntPtr hbm;
		internal string pszImage;
		internal int cchImageMax;
		internal int xOffsetPercent;
		internal int yOffsetPercent;
	}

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

		internal static readonly int Size = Marshal.SizeOf(typeof(SHFILEINFO));
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct MENUITEMINFO
	{
		internal int cbSize;
		internal int fMask;
		internal int fType;
		internal int fState;
		internal int wID;
		internal IntPtr hSubMenu;
		internal IntPtr hbmpChecked;
		internal IntPtr hbmpUnchecked;
		internal IntPtr dwItemData;
		internal IntPtr dwTypeData;
		internal int cch;
		internal IntPtr hbmpItem;

		internal static readonly int Size = Marshal.SizeOf(typeof(MENUITEMINFO));
	}

	[StructLayout(LayoutKind.Sequential)]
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

	[StructLayout(LayoutKind.Sequential)]
	internal struct BITMAP
	{
		internal int bmType;
		internal int bmWidth;
		internal int bmHeight;
		internal int bmWidthBytes;
		internal short bmPlanes;
		internal short bmBitsPixel;
		internal IntPtr bmBits;

		internal int Size
		{
			get { return Marshal.SizeOf(typeof(BITMAP)); }
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct BITMAPINFOHEADER
	{
		internal uint biSize;
		internal int biWidth;
		internal int biHeight;
		internal short biPlanes;
		internal short biBitCount;
		internal int biCompression;
		internal int biSizeImage;
		internal int biXPelsPerMeter;
		internal int biYPelsPerMeter;
		internal int biClrUsed;
		internal int biClrImportant;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct BLENDFUNCTION
	{
		internal byte BlendOp;
		internal byte BlendFlags;
		internal byte SourceConstantAlpha;
		internal byte AlphaFormat;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct BROWSEINFO
	{
		internal IntPtr hwndOwner;
		internal IntPtr pidlRoot;
		internal IntPtr pszDisplayName;
		internal string lpszTitle;
		internal int ulFlags;
		internal IntPtr lpfn;
		internal IntPtr lParam;
		internal int iImage;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct NONCLIENTMETRICS
	{
		internal int cbSize;
		internal int iBorderWidth;
		internal int iScrollWidth;
		internal int iScrollHeight;
		internal int iCaptionWidth;
		internal int iCaptionHeight;
		internal LOGFONT lfCaptionFont;
		internal int iSmCaptionWidth;
		internal int iSmCaptionHeight;
		internal LOGFONT lfSmCaptionFont;
		internal int iMenuWidth;
		internal int iMenuHeight;
		internal LOGFONT lfMenuFont;
		internal LOGFONT lfStatusFont;
		internal LOGFONT lfMessageFont;
	}

	// Passed by reference: InitCommonControlsEx takes a pointer to it.
	[StructLayout(LayoutKind.Sequential)]
	internal class INITCOMMONCONTROLSEX
	{
		internal int dwSize = Marshal.SizeOf(typeof(INITCOMMONCONTROLSEX));
		internal int dwICC;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct OSVERSIONINFO
	{
		internal uint dwOSVersionInfoSize;
		internal uint dwMajorVersion;
		internal uint dwMinorVersion;
		internal uint dwBuildNumber;
		internal uint dwPlatformId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		internal string szCSDVersion;
	}

	/// <summary>
	/// A shell extension's context menu loaded into the background menu, with the last command id
	/// it was given; the id ranges of the entries follow one another.
	/// </summary>
	internal struct CONTEXTMENUINFO
	{
		internal IContextMenu ctxMenu;
		internal IContextMenu2 ctxMenu2;
		internal IContextMenu3 ctxMenu3;
		internal int lastCmdID;
	}

	internal enum StatFlag
	{
		STATFLAG_DEFAULT = 0,
		STATFLAG_NONAME = 1,
	}

	internal static class SHGFI
	{
		internal const int ICON = 0x000000100;
		internal const int DISPLAYNAME = 0x000000200;
		internal const int TYPENAME = 0x000000400;
		internal const int ATTRIBUTES = 0x000000800;
		internal const int SYSICONINDEX = 0x000004000;
		internal const int ATTR_SPECIFIED = 0x000020000;
		internal const int PIDL = 0x000000008;
		internal const int USEFILEATTRIBUTES = 0x000000010;
	}

	internal enum BrowseInfoFlags
	{
		None = 0,
		ReturnOnlyFSDirs = 0x0001,
		NewDialogStyle = 0x0040,
	}

	internal static class ASSOCSTR
	{
		internal const int COMMAND = 1;
		internal const int EXECUTABLE = 2;
		internal const int FRIENDLYDOCNAME = 3;
		internal const int FRIENDLYAPPNAME = 4;
	}

	internal enum VarType : short
	{
		VT_EMPTY = 0,
		VT_NULL = 1,
		VT_I2 = 2,
		VT_I4 = 3,
		VT_R8 = 5,
		VT_DATE = 7,
		VT_BSTR = 8,
		VT_BOOL = 11,
		VT_I8 = 20,
		VT_UI8 = 21,
		VT_UI4 = 19,
		VT_FILETIME = 64,
		VT_ARRAY = 0x2000,
	}

	[Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct WIN32_FIND_DATA
	{
		internal Int32 dwFileAttributes;
		internal FileTime ftCreationTime;
		internal FileTime ftLastAccessTime;
		internal FileTime ftLastWriteTime;
		internal Int32 nFileSizeHigh;
		internal Int32 nFileSizeLow;
		internal Int32 dwReserved0;
		internal Int32 dwReserved1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		internal string cFileName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
		internal string cAlternateFileName;
	}
}
