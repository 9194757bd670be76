/*
 * Declares managed copies of Win32 structures used with tree-view messages and notifications,
 * menus, custom draw, data transfer and shell folder calls. Their fields are laid out so that
 * order and sizes match the native headers named beside each struct. Structs without a
 * StructLayout attribute still get sequential layout, because that is the C# default for structs.
 * The two shell structs at the end are the ones IShellFolder2 fills through GetDetailsOf and
 * GetDisplayNameOf.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;


namespace LogicNP.FolderViewControl
{
    #region Native structs


    // NMHDR - Win32 COMMON.H
    [StructLayout(LayoutKind.Sequential)]
    internal struct NMHDR
    {
        internal IntPtr hwndFrom;
        /// <summary>
        /// Pointer-sized so the following fields sit at the native offsets on both 32-bit and
        /// 64-bit processes.
        /// </summary>
        internal IntPtr idFrom;
        internal int code;
    }


    // RECT - Win32 WINDEF.H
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

        internal int Left { get { return left; } set { left = value; } }
        internal int Top { get { return top; } set { top = value; } }
        internal int Right { get { return right; } set { right = value; } }
        internal int Bottom { get { return bottom; } set { bottom = value; } }
        /// <summary>
        /// For example, with left 10 and right 110 the width is 100; a rectangle whose right edge
        /// is left of its left edge gives a negative result.
        /// </summary>
        internal int Width() { return right - left; }
        internal int Height() { return bottom - top; }
        /// <summary>
        /// Computes the same value as Height.
        /// </summary>
        internal int GetHeight() { return bottom - top; }

        /// <summary>
        /// The setter moves only the top-left corner, so the size changes. For example, setting
        /// (0,0) on the rectangle (10,20,110,70) gives (0,0,110,70), which is 110 wide instead of
        /// 100.
        /// </summary>
        internal POINT TopLeft
        {
            get { return new POINT(left, top); }
            set { left = value.x; top = value.y; }
        }

        internal POINT BottomRight
        {
            get { return new POINT(right, bottom); }
            set { right = value.x; bottom = value.y; }
        }

        internal void SetRect(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }


    // SIZE - Win32 WINDEF.H
    [StructLayout(LayoutKind.Sequential)]
    internal struct SIZE
    {
        internal int cx;
        internal int cy;
    }


    // TVHITTESTINFO - Win32 COMMCTRL.H
    [StructLayout(LayoutKind.Sequential)]
    internal struct TVHITTESTINFO
    {
        internal POINT pt;
        /// <summary>
        /// After a hit test, flags holds the TVHT bits describing where the point fell, and hItem
        /// holds the item under it or zero.
        /// </summary>
        internal int flags;
        internal IntPtr hItem;
    }


    // TV_ITEM - Win32 COMMCTRL.H
    [StructLayout(LayoutKind.Sequential)]
    internal struct TVINSERTITEMSTRUCT
    {
        internal IntPtr hParent;
        internal IntPtr hInsertAfter;
        internal TVITEMEX item;
    }


    // OSVERSIONINFO - Win32 WINBASE.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct OSVERSIONINFO
    {
        /// <summary>
        /// The Win32 version query requires this to be set to the struct's marshaled size before
        /// the call.
        /// </summary>
        internal uint dwOSVersionInfoSize;
        internal uint dwMajorVersion;
        internal uint dwMinorVersion;
        internal uint dwBuildNumber;
        internal uint dwPlatformId;
        /// <summary>
        /// Marshaled as an inline buffer of 128 characters whose width follows CharSet.Auto.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        internal string szCSDVersion;
    }


    // NMTREEVIEW - Win32 COMMCTRL.H
    [StructLayout(LayoutKind.Sequential)]
    internal struct NMTREEVIEW
    {
        internal NMHDR nmhdr;
        internal int action;
        internal TVITEM itemOld;
        internal TVITEM itemNew;
        /// <summary>
        /// Two separate ints occupy the same space as a native POINT, so the struct stays in step
        /// with NMTREEVIEW.
        /// </summary>
        internal int ptDrag_X;
        internal int ptDrag_Y;
    }


    // NMTVGETINFOTIP - Win32 COMMCTRL.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct NMTVGETINFOTIP
    {
        internal NMHDR hdr;
        /// <summary>
        /// Points to a buffer of cchTextMax characters that the handler fills with the tip text.
        /// </summary>
        internal IntPtr pszText;
        internal int cchTextMax;
        internal IntPtr hItem;
        internal IntPtr lParam;
    }


    // TVSORTCB - Win32 COMMCTRL.H
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct TVSORTCB
    {
        internal IntPtr hParent;
        /// <summary>
        /// Marshaled as a native function pointer, so the delegate object must stay referenced for
        /// as long as the tree view may call it.
        /// </summary>
        internal TreeViewCompareProc lpfnCompare;
        internal IntPtr lParam;
    }


    // NOTIFYREGISTER - Win32 SHLOBJ.H
    internal struct NOTIFYREGISTER
    {
        internal IntPtr pidlPath;
        /// <summary>
        /// A Win32 BOOL, where any non-zero value means true.
        /// </summary>
        internal int bWatchSubtree;
    }


    // MENUITEMINFO - Win32 WINUSER.H
    internal struct MENUITEMINFO
    {
        /// <summary>
        /// Must be set to the struct's size before the struct is passed to a menu call.
        /// </summary>
        internal uint cbSize;
        internal uint fMask;
        internal uint fType;	    // used if MIIM_TYPE (4.0) or MIIM_FTYPE (>4.0)
        internal uint fState;	    // used if MIIM_STATE
        internal uint wID;		    // used if MIIM_ID
        internal IntPtr hSubMenu;	// used if MIIM_SUBMENU
        internal IntPtr hbmpChecked;	// used if MIIM_CHECKMARKS
        internal IntPtr hbmpUnchecked;	// used if MIIM_CHECKMARKS
        internal IntPtr dwItemData;	// used if MIIM_DATA
        internal IntPtr dwTypeData;	// used if MIIM_TYPE (4.0) or MIIM_STRING (>4.0)
        internal uint cch;		    // used if MIIM_TYPE (4.0) or MIIM_STRING (>4.0)
        internal IntPtr hbmpItem;	// used if MIIM_BITMAP
    }


    // NMTVDISPINFO - Win32 COMMCTRL.H
    internal struct NMTVDISPINFO
    {
        internal NMHDR hdr;
        internal TVITEM item;
    }


    // NMTVCUSTOMDRAW - Win32 COMMCTRL.H
    internal struct NMTVCUSTOMDRAW
    {
        internal NMCUSTOMDRAW nmcd;
        /// <summary>
        /// COLORREF values packed as ints.
        /// </summary>
        internal int clrText;
        internal int clrTextBk;
        internal int iLevel;
    }

    // NMCUSTOMDRAW - Win32 COMMCTRL.H
    internal struct NMCUSTOMDRAW
    {
        internal NMHDR hdr;
        internal uint dwDrawStage;
        internal IntPtr hdc;
        internal RECT rc;
        /// <summary>
        /// Pointer-sized, matching the native DWORD_PTR.
        /// </summary>
        internal IntPtr dwItemSpec;
        internal uint uItemState;
        internal IntPtr lItemlParam;
    }


    // STGMEDIUM - Win32 PASDOC.H
    internal struct STGMEDIUM
    {
        internal int tymed;
        /// <summary>
        /// Holds whichever handle or pointer tymed selects.
        /// </summary>
        internal IntPtr unionmember;
        /// <summary>
        /// When this is non-zero, releasing the medium goes through this object instead of freeing
        /// the member directly.
        /// </summary>
        internal IntPtr pUnkForRelease;
    }

    #endregion


    #region Shell COM structs

    // SHELLDETAILS - Win32 SHLOBJ.H
    [StructLayout(LayoutKind.Sequential)]
    internal struct ShellDetails
    {
        internal int fmt;       // LVCFMT_*
        internal int cxChar;    // Default Column Width in Characters
        internal StrRet str;
    }

    // STRRET - Win32: SHLOBJ.H
    [StructLayout(LayoutKind.Sequential, Size = 264)]
    internal struct StrRet
    {
        /// <summary>
        /// uType says which union member holds the string. Only pOleStr is declared, and the
        /// explicit Size reserves room for the larger inline members of the native union.
        /// </summary>
        internal int uType;
        internal IntPtr pOleStr;
    }
    #endregion

}
