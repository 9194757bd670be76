using System;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.Versioning;

#pragma warning disable IDE1006

namespace LogicNP.FolderViewControl
{
    #region Win32
    /// <summary>
    /// Under .NET Framework code access security this attribute removes the per-call stack walk for
    /// the unmanaged code permission from every import below; runtimes without code access security
    /// ignore it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal class Win32
    {
        #region P/Invoke Functions
        /// <summary>
        /// CharSet.Auto without ExactSpelling lets the runtime bind SetWindowTextW on Unicode
        /// systems, so the pointer must refer to a null-terminated string in the system default
        /// character width, as written by StringCopyToUnmanagedMem.
        /// </summary>
        [DllImportAttribute("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Auto)]
        internal static extern int SetWindowText(IntPtr hWnd, IntPtr lpString);

        /// <summary>
        /// Takes a COLORREF laid out as 0x00BBGGRR, such as the value RGB returns, and returns the
        /// previous background color of the DC.
        /// </summary>
        [DllImportAttribute("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "SetBkColor")]
        internal static extern int SetBkColor(IntPtr hDC, int clr);

        /// <summary>
        /// With ETO_OPAQUE (0x0002) in options, the rectangle is filled with the DC's current
        /// background color, which SetBkColor sets; length is the character count of str.
        /// </summary>
        [DllImportAttribute("gdi32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "ExtTextOut")]
        internal static extern bool ExtTextOut(IntPtr hdc, int x, int y, int options, ref RECT rect, string str, int length, IntPtr spacing);

        /// <summary>
        /// A DC obtained here covers the whole window including the non-client area, and must be
        /// returned with ReleaseDC for the same window handle.
        /// </summary>
        [DllImportAttribute("user32.dll", CharSet = CharSet.Auto, EntryPoint = "GetWindowDC")]
        internal static extern IntPtr GetWindowDC(IntPtr hWnd);

        /// <summary>
        /// CreateCompatibleDC, CreateCompatibleBitmap, SelectObject and DeleteDC form the usual
        /// off-screen drawing sequence; SelectObject returns the object it replaced, which is
        /// selected back before DeleteDC, and the bitmap is then freed with DeleteObject.
        /// </summary>
        [DllImportAttribute("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "CreateCompatibleBitmap")]
        internal static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);

        [DllImportAttribute("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "CreateCompatibleDC")]
        internal static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImportAttribute("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "SelectObject")]
        internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

        [DllImportAttribute("gdi32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "DeleteDC")]
        internal static extern bool DeleteDC(IntPtr hDC);

        [DllImportAttribute("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "ReleaseDC")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// A window that joined the chain through SetClipboardViewer removes itself with this call,
        /// passing the next viewer handle it was given, and meanwhile forwards WM_DRAWCLIPBOARD and
        /// WM_CHANGECBCHAIN along the chain.
        /// </summary>
        [DllImportAttribute("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "ChangeClipboardChain")]
        internal static extern int ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        /// <summary>
        /// Returns the next window in the clipboard viewer chain, which the caller keeps for
        /// forwarding and for ChangeClipboardChain.
        /// </summary>
        [DllImportAttribute("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "SetClipboardViewer")]
        internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        /// <summary>
        /// Returns zero when no visual style applies to the class list; a nonzero handle is drawn
        /// with through DrawThemeBackground and released with CloseThemeData.
        /// </summary>
        [DllImportAttribute("uxtheme.dll", CharSet = CharSet.Auto, EntryPoint = "OpenThemeData")]
        internal static extern IntPtr OpenThemeData(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string pszClassList);

        /// <summary>
        /// partId and stateId select the theme part and its state; pClipRect may be zero to draw
        /// without clipping.
        /// </summary>
        [DllImportAttribute("uxtheme.dll", CharSet = CharSet.Auto, EntryPoint = "DrawThemeBackground")]
        internal static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref RECT pRect, IntPtr pClipRect);

        [DllImportAttribute("uxtheme.dll", CharSet = CharSet.Auto, EntryPoint = "CloseThemeData")]
        internal static extern int CloseThemeData(IntPtr hTheme);

        /// <summary>
        /// GetModuleHandle finds an already loaded module without adding a reference, while
        /// LoadLibrary loads it if needed and adds one; either handle can be passed to
        /// GetProcAddress.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string modName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string libFilename);

        /// <summary>
        /// Declared Ansi with exact spelling because export names are byte strings and kernel32 has
        /// no wide variant of this function.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("UxTheme.dll")]
        internal extern static bool IsAppThemed();

        /// <summary>
        /// pszSubIdList is an IntPtr so that zero can be passed; passing an empty sub-app name and
        /// zero is the usual way to switch a control to its unthemed look.
        /// </summary>
        [DllImport("UxTheme.dll", EntryPoint = "SetWindowTheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hwnd, string pszSubAppName, IntPtr pszSubIdList);

        [DllImport("UxTheme.dll")]
        internal extern static bool IsThemeActive();

        /// <summary>
        /// The structure's dwOSVersionInfoSize field must be set to its marshalled size before the
        /// call, as IsVistaOrHigher does.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool GetVersionEx(ref OSVERSIONINFO lpVersionInfo);

        /// <summary>
        /// Runs a modal loop until the drop completes or is cancelled; allowedEffects is a
        /// DROPEFFECT mask and finalEffect receives the effect the target performed.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        internal static extern int DoDragDrop(IOleDataObject dataObject, IOleDropSource dropSource, uint allowedEffects, ref uint finalEffect);

        [DllImport("User32", ExactSpelling = true)]
        internal static extern IntPtr CreatePopupMenu();

        [DllImport("User32", ExactSpelling = true)]
        internal static extern int DestroyMenu(IntPtr hMenu);

        /// <summary>
        /// With TPM_RETURNCMD the chosen command ID is returned instead of being posted as
        /// WM_COMMAND, and zero means the menu was dismissed without a choice.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int TrackPopupMenu(IntPtr hMenu, uint uFlags, int x, int y, int nReserved, IntPtr hWnd, IntPtr prcRect);

        /// <summary>
        /// GetCursorPos returns screen coordinates; ClientToScreen and ScreenToClient convert a
        /// POINT in place relative to the given window.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int GetCursorPos(ref POINT lpPoint);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int GetClientRect(IntPtr hWnd, ref RECT lpRect);

        /// <summary>
        /// The timer is identified by the window plus nIDEvent; with a zero callback, WM_TIMER
        /// (0x113) is posted to the window.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int KillTimer(IntPtr hWnd, IntPtr uIDEvent);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern IntPtr SetTimer(IntPtr hWnd, IntPtr nIDEvent, int uElapse, IntPtr lpTimerFunc);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        /// <summary>
        /// In 32-bit user32 GetWindowLongPtr and SetWindowLongPtr exist only as header macros, not
        /// as exports, which is why GetWindowLongInt and SetWindowLongInt pick between these pairs
        /// by IntPtr.Size.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "GetWindowLong")]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "GetWindowLongPtr")]
        internal static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Both return a short whose high bit is set while the key is down, so a negative result
        /// means pressed; GetKeyState reflects the state as of the current message,
        /// GetAsyncKeyState the physical state right now.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern short GetAsyncKeyState(int nVirtKey);

        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SetWindowLong")]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SetWindowLongPtr")]
        internal static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// uFlags takes the SWP_ constants below; SWP_FRAMECHANGED together with SWP_NOMOVE,
        /// SWP_NOSIZE and SWP_NOZORDER is the usual way to apply a style change made through
        /// SetWindowLongInt.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Queues the message and returns at once, so any pointer in wParam or lParam must stay
        /// valid until the target window processes it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Each overload marshals its structure by reference so the control can both read and fill
        /// it during the synchronous call; CharSet.Auto makes text fields match the message numbers
        /// picked in the static constructor.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVITEMEX lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVINSERTITEMSTRUCT lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVHITTESTINFO lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVSORTCB lParam);

        /// <summary>
        /// Plain form for messages whose parameters are integers or handles, including
        /// TVM_GETNEXTITEM, TVM_EXPAND and TVM_SELECTITEM.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref RECT lpRect);

        /// <summary>
        /// Both change-notify functions are imported by ordinal, as the "#" entry points show. The
        /// registration ID returned here is the value later passed to SHChangeNotifyDeregister.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#2")]
        internal static extern int SHChangeNotifyRegister(IntPtr hwnd, int fSources, int fEvents, int wMsg, int cEntries, ref NOTIFYREGISTER pfsne);

        [DllImport("shell32.dll", EntryPoint = "#4")]
        internal static extern int SHChangeNotifyDeregister(int ulID);

        /// <summary>
        /// Private because GetIMalloc and GetSHDesktop wrap them and hand out runtime-callable
        /// wrappers instead of raw interface pointers.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern int SHGetMalloc(out IntPtr ppMalloc);

        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern int SHGetDesktopFolder(out IntPtr ppshf);

        /// <summary>
        /// Reports a shell change; the meaning of dwItem1 and dwItem2 is set by the
        /// ShellChangeFlags value, for example a path string pointer when the path flag is used.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern void SHChangeNotify(ShellChangeEvents wEventId, ShellChangeFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// riid is taken by reference, so the GUID passed must be a writable variable such as the
        /// non-readonly IID_IShellItem field.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern int SHCreateItemFromIDList(IntPtr pidl, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// The returned value is greater than 32 on success and is an error code otherwise.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, IntPtr lpParameters, IntPtr lpDirectory, int nShowCmd);

        /// <summary>
        /// nMaxCount counts characters in the buffer at buff, and flag chooses whether idItem is a
        /// command ID or a position.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetMenuString(IntPtr hMenu, int idItem, IntPtr buff, int nMaxCount, int flag);

        /// <summary>
        /// The MENUITEMINFO's cbSize and fMask, built from the MIIM_ constants, must be set before
        /// the call; fByPosition selects whether uItem is an index or a command ID.
        /// </summary>
        [DllImport("User32", CharSet = CharSet.Auto)]
        internal static extern int GetMenuItemInfo(IntPtr hMenu, uint uItem, int fByPosition, ref MENUITEMINFO lpmii);

        /// <summary>
        /// Used with MIM_STYLE in the mask to read or write the menu style, such as MNS_CHECKORBMP,
        /// which shares one column for check marks and item bitmaps.
        /// </summary>
        [DllImport("User32", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int GetMenuInfo(IntPtr hMenu, ref MENUINFO lpmii);

        [DllImport("User32", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int SetMenuInfo(IntPtr hMenu, ref MENUINFO lpmii);
        /// <summary>
        /// Returns nonzero on success; lpSecurityAttributes may be zero for default security.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern int CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern int SetMenuDefaultItem(IntPtr hwnd, int nIndex, int pos);

        /// <summary>
        /// Returns a COLORREF for a system color index such as COLOR_WINDOW (5) or COLOR_WINDOWTEXT
        /// (8).
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int GetSysColor(int nIndex);

        /// <summary>
        /// Every call with the same name returns the same format ID within a session, across
        /// processes, so the ID can be compared with formats received in drag and drop.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern int RegisterClipboardFormat(string lpszFormat);

        /// <summary>
        /// uFlags takes MF_BYPOSITION or MF_BYCOMMAND to choose how uPosition is read; RemoveMenu
        /// detaches a submenu without destroying it.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int RemoveMenu(IntPtr hMenu, int uPosition, int uFlags);

        /// <summary>
        /// Returns -1 when the menu has no default item; byPos chooses whether a position or a
        /// command ID comes back.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int GetMenuDefaultItem(IntPtr hMenu, uint byPos, uint flags);

        /// <summary>
        /// Returns -1 for an item that opens a submenu, whose handle comes from GetSubMenu at the
        /// same position instead.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int GetMenuItemID(IntPtr hMenu, int nPos);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int GetMenuState(IntPtr hMenu, int uId, int uFlags);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int GetMenuItemCount(IntPtr hMenu);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr GetSubMenu(IntPtr hMenu, int nPos);

        /// <summary>
        /// lpszItem is an IntPtr, so it can carry a string pointer or, with MF_POPUP, a submenu
        /// handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern int AppendMenu(IntPtr hMenu, int uFlags, IntPtr uID, IntPtr lpszItem);

        [DllImport("User32", CharSet = CharSet.Auto)]
        internal static extern int SetMenuItemInfo(IntPtr hMenu, uint uItem, int fByPosition, ref MENUITEMINFO lpmii);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern int SetMenuItemBitmaps(IntPtr hMenu, uint uPosition, uint uFlags, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked);

        /// <summary>
        /// wIDNewItem carries a command ID, or a submenu handle when MF_POPUP is in wFlags.
        /// </summary>
        [DllImport("User32", CharSet = CharSet.Auto)]
        internal static extern int InsertMenu(IntPtr hMenu, int nPosition, uint wFlags, int wIDNewItem, string lpNewItem);
        [DllImport("User32", CharSet = CharSet.Auto)]
        internal static extern int InsertMenuItem(IntPtr hMenu, uint uItem, int fByPosition, ref MENUITEMINFO lpmii);

        /// <summary>
        /// The string form takes a file system path, or with SHGFI_USEFILEATTRIBUTES a name that
        /// need not exist; the pointer form needs SHGFI_PIDL in uFlags. The result lands in psfi,
        /// sized by cbFileInfo.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SHGetFileInfo(string pszPath, int dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, int uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SHGetFileInfo(IntPtr pidl, int dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, int uFlags);

        /// <summary>
        /// HIMAGELIST functions: lists built with ImageList_Create or ImageList_Duplicate are freed
        /// with ImageList_Destroy, and icons from ImageList_GetIcon with DestroyIcon.
        /// </summary>
        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern IntPtr ImageList_Duplicate(IntPtr himl);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_GetIconSize(IntPtr himl, ref int cx, ref int cy);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern IntPtr ImageList_Create(int cx, int cy, int flags, int cInitial, int cGrow);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_GetImageCount(IntPtr himl);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_Remove(IntPtr himl, int i);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern IntPtr ImageList_Destroy(IntPtr himl);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_AddIcon(IntPtr himl, IntPtr hicon);

        /// <summary>
        /// crMask is the COLORREF treated as transparent when the image list was created with
        /// ILC_MASK.
        /// </summary>
        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_AddMasked(IntPtr himl, IntPtr hbmImage, int crMask);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_SetBkColor(IntPtr himl, int clrBk);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_GetBkColor(IntPtr himl);

        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_SetImageCount(IntPtr himl, uint clrBk);

        /// <summary>
        /// iOverlay is a one-based overlay number that INDEXTOOVERLAYMASK can then place into tree
        /// item state bits.
        /// </summary>
        [DllImport("comctl32.dll", ExactSpelling = true)]
        internal static extern int ImageList_SetOverlayImage(IntPtr himl, int iImage, int iOverlay);

        [DllImport("gdi32.dll", ExactSpelling = true)]
        internal static extern int DeleteObject(IntPtr hObject);

        /// <summary>
        /// cbBuffer must be the marshalled size of BITMAP; a zero return means nothing was written.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetObject(IntPtr hgdiobj, int cbBuffer, ref BITMAP lpvObject);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateBitmap(int nWidth, int nHeight, int nPlanes, int nBitsPerPixel, IntPtr lpvBits);

        /// <summary>
        /// dwRop picks the raster operation, for example SRCCOPY (0xCC0020) for a straight copy or
        /// SRCINVERT (0x660046) for XOR.
        /// </summary>
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern int BitBlt(IntPtr hDC, int x, int y, int nWidth, int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);

        /// <summary>
        /// GetIconInfo creates new mask and color bitmaps in ICONINFO that the caller frees with
        /// DeleteObject; CreateIconIndirect copies its input bitmaps, so they can be deleted after
        /// the icon is built.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateIconIndirect(ref ICONINFO piconinfo);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern int GetIconInfo(IntPtr hIcon, ref ICONINFO info);

        /// <summary>
        /// cxDesired and cyDesired of zero keep the source size; CopyIcon calls this with
        /// IMAGE_ICON and no flags.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern IntPtr CopyImage(IntPtr handle, int uType, int cxDesired, int cyDesired, int uFlags);

        /// <summary>
        /// These three calls form the usual chain for an in-memory compound file: lock bytes over
        /// an HGLOBAL, a storage created on them with STGM_ flags, then the HGLOBAL recovered from
        /// the lock bytes.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto)]
        internal static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, int fDeleteOnRelease, out IntPtr ppLkbyt);

        [DllImport("ole32.dll", CharSet = CharSet.Auto)]
        internal static extern int StgCreateDocfileOnILockBytes(IntPtr plkbyt, uint grfMode, uint reserved, out IntPtr ppstgOpen);

        [DllImport("ole32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetHGlobalFromILockBytes(IntPtr pLkbyt, out IntPtr phglobal);

        /// <summary>
        /// CryptoAPI calls run in order: acquire a provider context, import a public key blob,
        /// create a hash (CALG_MD5 is defined below), hash the data, verify the signature against
        /// hash and key, then destroy the hash and key and release the context.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptVerifySignature(IntPtr hHash, IntPtr pbSignature, int dwSigLen, IntPtr hPubKey, IntPtr sDescription, int dwFlags);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptImportKey(IntPtr hProv, IntPtr pbData, int dwDataLen, IntPtr hPubKey, int dwFlags, ref IntPtr phKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptHashData(IntPtr hHash, IntPtr pbData, int dwDataLen, int dwFlags);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptCreateHash(IntPtr hProv, int Algid, IntPtr hKey, int dwFlags, ref IntPtr phHash);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptAcquireContext(ref IntPtr hCryptProv, string pszContainer, string pszProvider , int dwProvType, uint dwFlags);

        /// <summary>
        /// The image list kind is chosen by iImageList, and riid is normally IID_IImageList, which
        /// is non-readonly so it can go by reference.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern int SHGetImageList(int iImageList, ref Guid riid, ref IntPtr ppv);

        /// <summary>
        /// Both conversions return the character or byte count produced; passing zero as the output
        /// size returns the size needed, which lets a caller allocate first and convert second.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern int MultiByteToWideChar(int CodePage, int dwFlags, IntPtr lpMultiByteStr, int cchMultiByte, IntPtr lpWideCharStr, int cchWideChar);
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern int WideCharToMultiByte(int CodePage, int dwFlags, IntPtr lpWideCharStr, int cchWideChar, IntPtr lpMultiByteStr, int cbMultiByte, IntPtr lpDefaultChar, IntPtr lpUsedDefaultChar);

        /// <summary>
        /// Returns -1, all bits set, when the path cannot be queried; otherwise a mask of
        /// FILE_ATTRIBUTE_ bits such as 0x10 for a directory.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetFileAttributes(string lpFileName);
        /// <summary>
        /// Imports declared with SetLastError = true save their error code for
        /// Marshal.GetLastWin32Error; this direct import reads whatever the thread's last error is
        /// at the moment of the call.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern int GetLastError();
        /// <summary>
        /// Bound to RtlMoveMemory, so overlapping source and destination regions are handled;
        /// Length is in bytes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Auto)]
        internal static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

        /// <summary>
        /// dwClsContext selects the server kind; on success unk receives an interface pointer that
        /// the caller must release.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto)]
        internal static extern int CoCreateInstance(ref Guid clsid, IntPtr pUnkOuter, int dwClsContext, ref Guid srv, ref IntPtr unk);

        /// <summary>
        /// lstrcpyn variants copy at most iMaxLength characters including the terminator into an
        /// existing buffer; the W and A forms fix the width, while lstrcpy with CharSet.Auto
        /// follows the system default.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr lstrcpynW(IntPtr lpString1, IntPtr lpString2, int iMaxLength);
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr lstrcpynA(IntPtr lpString1, IntPtr lpString2, int iMaxLength);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr lstrcpy(IntPtr lpString1, string lpString2);
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr lstrcpyW(IntPtr lpString1, IntPtr lpString2);
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr lstrcpyA(IntPtr lpString1, IntPtr lpString2);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern int lstrcmp(IntPtr lpString1, IntPtr lpString2);

        /// <summary>
        /// Returns zero if the dialog is cancelled; a returned item ID list belongs to the caller
        /// and is freed through the shell allocator.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SHBrowseForFolder(ref BROWSEINFO bi);

        [DllImport("shell32.dll", ExactSpelling = true)]
        internal static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, ref IntPtr ppidl);

        /// <summary>
        /// pszPath must point to a buffer of at least MAX_PATH (260) characters in the system
        /// default width; zero is returned for items with no file system path.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern int SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

        /// <summary>
        /// HandleRef overloads keep the managed owner of the handle alive until the call returns;
        /// the IntPtr overloads are for raw handles.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern bool GlobalUnlock(HandleRef handle);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern bool GlobalUnlock(IntPtr handle);

        /// <summary>
        /// Copies cb bytes from a managed array to native memory; the string and char[] overloads
        /// copy their UTF-16 data, and the Ansi overload copies the string converted to the ANSI
        /// code page, with cb still counted in bytes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true)]
        internal static extern void CopyMemory(IntPtr pdst, byte[] psrc, int cb);
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern void CopyMemoryW(IntPtr pdst, string psrc, int cb);

        /// <summary>
        /// uFlags combines GMEM_MOVEABLE (0x0002) and GMEM_ZEROINIT (0x0040); a moveable block must
        /// be locked with GlobalLock before its memory is touched.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GlobalAlloc(int uFlags, int dwBytes);

        /// <summary>
        /// Both return zero on failure; FindAtom returns zero when no atom with that string exists.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern ushort AddAtom(string lpString);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern ushort FindAtom(string lpString);
        /// <summary>
        /// Returns milliseconds since boot as an int, which goes negative after 2^31 ms (about 24.8
        /// days) and wraps to zero after about 49.7 days, so elapsed times are taken by
        /// subtraction.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern int GetTickCount();

        /// <summary>
        /// lpcbName is in characters and is reset to the buffer size before each call; enumeration
        /// ends when ERROR_NO_MORE_ITEMS (259) is returned.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, IntPtr lpName, ref int lpcbName, IntPtr lpReserved, IntPtr lpClass, IntPtr lpcbClass, ref FILETIME lpftLastWriteTime);

        /// <summary>
        /// samDesired takes access rights such as KEY_READ, optionally with KEY_WOW64_32KEY; a key
        /// opened here is closed with RegCloseKey.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, int samDesired, ref IntPtr hkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern int RegOpenKeyEx(IntPtr hKey, IntPtr lpSubKey, int ulOptions, int samDesired, ref IntPtr hkResult);
        [DllImport("advapi32.dll", ExactSpelling = true)]
        internal static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// A call with lpData zero returns the needed size in lpcbData, so callers can size a
        /// buffer and then query again.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern int RegQueryValueEx(IntPtr hKey, IntPtr lpValueName, IntPtr lpReserved, IntPtr lpType, IntPtr lpData, ref int lpcbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref int lpType, IntPtr lpData, ref int lpcbData);

        /// <summary>
        /// lpszPath must hold at least MAX_PATH characters; a nonzero fCreate asks for the folder
        /// to be created if missing.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern int SHGetSpecialFolderPath(IntPtr hwndOwner, IntPtr lpszPath, int nFolder, int fCreate);

        /// <summary>
        /// Frees the data in the medium according to its tymed and releases any pUnkForRelease it
        /// holds.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        internal static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GlobalFree(HandleRef handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GlobalReAlloc(HandleRef handle, int bytes, int flags);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GlobalLock(HandleRef handle);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GlobalLock(IntPtr handle);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern int GlobalSize(HandleRef handle);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern int GlobalSize(IntPtr handle);

        /// <summary>
        /// Passing -1 as iFile returns the number of dropped files; a zero-length buffer returns
        /// the length of one name, not counting the terminator.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int DragQueryFile(IntPtr hDrop, int iFile, StringBuilder lpszFile, int cch);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern void CopyMemoryW(IntPtr pdst, char[] psrc, int cb);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern void CopyMemoryA(IntPtr pdst, string psrc, int cb);

        /// <summary>
        /// When release is true, the stream frees the HGLOBAL on its own final release, and the
        /// caller must not free it as well.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        internal static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool release, ref IntPtr pStream);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern int lstrlen(string s);

        /// <summary>
        /// The output array is marked In, Out so the converted bytes come back to the caller;
        /// bufferBytes of zero returns the size needed.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int WideCharToMultiByte(int codePage, int flags, [In, MarshalAs(UnmanagedType.LPWStr)] string wideStr, int chars, [In, Out] byte[] pOutBytes, int bufferBytes, IntPtr defaultChar, IntPtr pDefaultUsed);

        /// <summary>
        /// Registration makes OLE deliver drag events to the target for that window; RevokeDragDrop
        /// removes it, and registering a second time returns DRAGDROP_E_ALREADYREGISTERED.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget target);

        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int RevokeDragDrop(IntPtr hwnd);

        /// <summary>
        /// Compares a file name against a wildcard pattern such as "*.txt" and returns true on a
        /// match.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        internal static extern bool PathMatchSpec(string pszFileParam, string pszSpec);

        /// <summary>
        /// The shell32 and comctl32 exports share one name, so the shell32 import gets a different
        /// C# name and points at the export through EntryPoint; each fills a DLLVERSIONINFO whose
        /// cbSize must be set first.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "DllGetVersion", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int DllGetVersion_Shell32(ref DLLVERSIONINFO dvi);

        [DllImport("comctl32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int DllGetVersion(ref DLLVERSIONINFO dvi);

        /// <summary>
        /// uObjectType takes an OBJ_ kind, such as OBJ_FONT (6), to read the object currently
        /// selected into the DC.
        /// </summary>
        [DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr GetCurrentObject(IntPtr hdc, uint uObjectType);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetDriveType(string lpRootPathName);
        #endregion P/Invoke Functions

        #region Const
        /// <summary>
        /// Flag for ExtTextOut that fills the rectangle with the background color before drawing
        /// text.
        /// </summary>
        internal const int ETO_OPAQUE = 0x0002;
        internal const int MY_BP_CHECKBOX = 3;
        internal const int MY_CBS_UNCHECKEDNORMAL = 1;
        internal const int MY_CBS_CHECKEDNORMAL = 5;
        internal const int MY_CBS_MIXEDNORMAL = 9;
        internal const int MY_CBS_CHECKEDPRESSED = 7;

        /// <summary>
        /// Process-wide mutable fields; the -1 start values lie outside the 0 and 1 a flag would
        /// take, and nothing in this class changes them.
        /// </summary>
        internal static int visualStylesEnabled = -1;
        internal static int isComctl6Vista = -1;

        /// <summary>
        /// Raster operation codes for BitBlt.
        /// </summary>
        internal const int SRCCOPY = 0xCC0020;
        internal const int SRCINVERT = 0x660046;

        internal const int GMDI_USEDISABLED = 0x0001;
        internal const int IMAGE_BITMAP = 0;
        internal const int IMAGE_ICON = 1;
        internal const int IMAGE_CURSOR = 2;

        internal const int LR_LOADFROMFILE = 0x0010;
        internal const int LR_CREATEDIBSECTION = 0x2000;

        /// <summary>
        /// MF_BYCOMMAND, MF_STRING and MF_ENABLED are all zero, so combining them with other MF_
        /// flags changes nothing.
        /// </summary>
        internal const int MF_POPUP = 0x00000010;
        internal const int MF_SEPARATOR = 0x00000800;
        internal const int MF_BYPOSITION = 0x00000400;
        internal const int MF_BYCOMMAND = 0x00000000;
        internal const int MF_STRING = 0x00000000;
        internal const int MF_ENABLED = 0x00000000;

        /// <summary>
        /// MIIM_ bits go into MENUITEMINFO.fMask to say which fields GetMenuItemInfo,
        /// SetMenuItemInfo or InsertMenuItem read or write.
        /// </summary>
        internal const int MIIM_STATE = 0x00000001;
        internal const int MIIM_ID = 0x00000002;
        internal const int MIIM_SUBMENU = 0x00000004;
        internal const int MIIM_CHECKMARKS = 0x00000008;
        internal const int MIIM_TYPE = 0x00000010;
        internal const int MIIM_DATA = 0x00000020;
        internal const int MIIM_STRING = 0x00000040;
        internal const int MIIM_BITMAP = 0x00000080;
        internal const int MIIM_FTYPE = 0x00000100;

        internal const uint MIM_STYLE = 0x00000010;
        internal const uint MNS_CHECKORBMP = 0x04000000;

        /// <summary>
        /// Starts at zero; nothing in this class assigns it.
        /// </summary>
        internal static int comctl32Version = 0;
        internal const uint MFT_MENUBARBREAK = 0x00000020;
        internal const uint MFT_MENUBREAK = 0x00000040;
        internal const uint MFT_OWNERDRAW = 0x00000100;
        internal const uint MFT_RADIOCHECK = 0x00000200;
        internal const uint MFT_SEPARATOR = 0x00000800;
        internal const uint MFT_STRING = 0x00000000;
        internal const uint MFS_CHECKED = 0x00000008;
        internal const uint MFS_DEFAULT = 0x00001000;
        /// <summary>
        /// MFS_DISABLED and MFS_GRAYED share the value 3, so a state test cannot tell them apart.
        /// </summary>
        internal const uint MFS_DISABLED = 0x00000003;
        internal const uint MFS_GRAYED = 0x00000003;
        internal const uint MFS_HILITE = 0x00000080;

        internal const int GWL_STYLE = -16;
        /// <summary>
        /// Maximum path length in characters, used for the sizes of buffers handed to path APIs.
        /// </summary>
        internal const int MAX_PATH = 260;

        /// <summary>
        /// Image list creation flags; for example ILC_COLOR32 | ILC_MASK is 0x21.
        /// </summary>
        internal const int ILC_COLOR32 = 0x0020;
        internal const int ILC_MASK = 0x0001;
        internal const int ILC_COLOR8 = 0x0008;
        internal const int ILC_COLOR24 = 0x0018;
        internal const int ILD_NORMAL = 0x0000;
        internal const int ILD_TRANSPARENT = 0x0001;
        internal const int TRUE = 0x00000001;
        internal const int FALSE = 0x00000000;

        internal const int NOERROR = 0;
        internal const int S_OK = 0;
        internal const int S_FALSE = 1;
        /// <summary>
        /// A static field rather than a constant; IntPtr.Zero holds the same value.
        /// </summary>
        internal static IntPtr NULL = (IntPtr)0;
        /// <summary>
        /// wParam zero suspends repainting of a window and nonzero resumes it, so large tree
        /// updates can be bracketed.
        /// </summary>
        internal const int WM_SETREDRAW = 0x000B;
        internal const int CMF_NORMAL = 0x00000000;
        internal const int CMF_EXPLORE = 0x00000004;
        internal const int CMD_MIN_ID = 1;
        /// <summary>
        /// Lowest and highest command IDs, 1 to 0x7000, for items a context menu handler may add to
        /// a menu.
        /// </summary>
        internal const int CMD_MAX_ID = 0x7000;
        internal const int CMIC_MASK_FLAG_NO_UI = 0x00000400;
        internal const int CMF_EXTENDEDVERBS = 0x00000100;
        internal const int CMF_CANRENAME = 0x00000010;

        internal const int CMF_DEFAULTONLY = 0x00000001;
        internal const int TPM_LEFTALIGN = 0x0000;
        internal const int TPM_RETURNCMD = 0x0100;
        internal const int TPM_RIGHTBUTTON = 0x0002;

        internal const int GCS_VERBA = 0x00000000;
        internal const int GCS_VERBW = 0x00000004;
        /// <summary>
        /// Set by the static constructor to GCS_VERBA or GCS_VERBW so that the verb text width
        /// matches IsUnicode.
        /// </summary>
        internal static int GCS_VERB;
        internal const int GCS_HELPTEXTA = 0x00000001;
        internal const int GCS_HELPTEXTW = 0x00000005;
        internal static int GCS_HELPTEXT;
        internal const int SW_SHOWNORMAL = 1;
        /// <summary>
        /// SWP_ flags for SetWindowPos; each one tells the call to skip part of its work.
        /// </summary>
        internal const int SWP_NOSIZE = 0x0001;
        internal const int SWP_NOMOVE = 0x0002;
        internal const int SWP_NOZORDER = 0x0004;
        internal const int SWP_NOREDRAW = 0x0008;
        internal const int SWP_NOACTIVATE = 0x0010;
        internal const int SWP_FRAMECHANGED = 0x0020;
        internal const int FILE_ATTRIBUTE_NORMAL = 0x80;
        internal const int FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        /// <summary>
        /// SHGFI_ flags for SHGetFileInfo; SysIconIndexFromPath and its siblings combine
        /// SHGFI_SYSICONINDEX (0x4000) with SHGFI_SHELLICONSIZE (0x4).
        /// </summary>
        internal const int SHGFI_TYPENAME = 0x000000400;
        internal const int SHGFI_SHELLICONSIZE = 0x000000004;
        internal const int SHGFI_SYSICONINDEX = 0x000004000;
        internal const int SHGFI_OPENICON = 0x000000002;
        internal const int SHGFI_LARGEICON = 0x000000000;
        internal const int SHGFI_SMALLICON = 0x000000001;
        internal const int SHGFI_USEFILEATTRIBUTES = 0x000000010;
        internal const int SHGFI_ATTRIBUTES = 0x000000800;
        internal const int SHGFI_DISPLAYNAME = 0x000000200;
        internal const int SHGFI_PIDL = 0x00000008;
        internal const int SHGFI_ATTR_SPECIFIED = 0x20000;
        internal const int SHGFI_ICON = 0x100;

        /// <summary>
        /// Tree view window style bits, read and written through GWL_STYLE (-16) with
        /// GetWindowLongInt and SetWindowLongInt.
        /// </summary>
        internal const int TVS_HASBUTTONS = 0x0001;
        internal const int TVS_HASLINES = 0x0002;
        internal const int TVS_LINESATROOT = 0x0004;
        internal const int TVS_EDITLABELS = 0x0008;
        internal const int TVS_DISABLEDRAGDROP = 0x0010;
        internal const int TVS_SHOWSELALWAYS = 0x0020;
        internal const int TVS_NOTOOLTIPS = 0x0080;
        internal const int TVS_CHECKBOXES = 0x0100;
        internal const int TVS_TRACKSELECT = 0x0200;
        internal const int TVS_SINGLEEXPAND = 0x0400;
        internal const int TVS_INFOTIP = 0x0800;
        internal const int TVS_FULLROWSELECT = 0x1000;
        internal const int TVS_NOSCROLL = 0x2000;
        internal const int TVS_NONEVENHEIGHT = 0x4000;
        internal const int TVS_NOHSCROLL = 0x8000;
        /// <summary>
        /// Extended tree view styles are not window style bits; they are applied with
        /// TVM_SETEXTENDEDSTYLE.
        /// </summary>
        internal const int TVS_EX_FADEINOUTEXPANDOS = 0x0040;
        internal const int TVS_EX_DOUBLEBUFFER = 0x0004;
        internal const int TVS_EX_AUTOHSCROLL = 0x0020;
        /// <summary>
        /// 0x1100 + 44 = 0x112C; wParam is the mask of styles to change and lParam their new
        /// values.
        /// </summary>
        internal const int TVM_SETEXTENDEDSTYLE = 0x1100 + 44;
        internal const int TVM_GETEXTENDEDSTYLE = 0x1100 + 45;
        internal const int WS_EX_CLIENTEDGE = 0x00000200;
        internal const int WS_BORDER = 0x00800000;

        internal const int TVHT_ONITEMICON = 0x0002;
        internal const int TVHT_ONITEMLABEL = 0x0004;
        internal const int TVHT_NOWHERE = 0x0001;
        internal const int TVHT_ONITEMBUTTON = 0x0010;
        internal const int TVHT_ONITEMSTATEICON = 0x0040;
        /// <summary>
        /// 0x0002 | 0x0004 | 0x0040 = 0x0046, so one test against the hit-test flags covers a hit
        /// on an item's icon, label or state icon.
        /// </summary>
        internal const int TVHT_ONITEM = (TVHT_ONITEMICON | TVHT_ONITEMLABEL | TVHT_ONITEMSTATEICON);
        /// <summary>
        /// Special insert positions, static fields rather than constants; -65536 is 0xFFFF0000 on
        /// 32-bit and sign-extends on 64-bit.
        /// </summary>
        internal static IntPtr TVI_ROOT = (IntPtr)(-65536);
        internal const int TV_FIRST = 0x1100;
        /// <summary>
        /// Each A/W pair differs only in the text format of its structure; the static field beside
        /// it holds the one chosen by the static constructor, for example 0x1100 + 50 = 0x1132 for
        /// the wide insert message.
        /// </summary>
        internal const int TVM_INSERTITEMW = (TV_FIRST + 50);
        internal const int TVM_INSERTITEMA = (TV_FIRST + 0);
        internal static int TVM_INSERTITEM;
        internal const int TVM_SETITEMW = (TV_FIRST + 63);
        internal const int TVM_SETITEMA = (TV_FIRST + 13);
        internal static int TVM_SETITEM;
        internal const int TVM_GETITEMW = (TV_FIRST + 62);
        internal const int TVM_GETITEMA = (TV_FIRST + 12);
        internal static int TVM_GETITEM;

        /// <summary>
        /// Notification codes count down from TVN_FIRST (-400); for example TVN_ITEMEXPANDINGW is
        /// -400 - 54 = -454, and WM_NOTIFY handlers compare NMHDR.code against the selected static
        /// field.
        /// </summary>
        internal const int TVN_FIRST = -400;
        internal const int TVN_ITEMEXPANDINGW = TVN_FIRST - 54;
        internal const int TVN_ITEMEXPANDINGA = TVN_FIRST - 5;
        internal static int TVN_ITEMEXPANDING;
        internal const int TVN_DELETEITEMW = TVN_FIRST - 58;
        internal const int TVN_DELETEITEMA = TVN_FIRST - 9;
        internal static int TVN_DELETEITEM;
        internal const int TVN_SELCHANGINGW = TVN_FIRST - 50;
        internal const int TVN_SELCHANGINGA = TVN_FIRST - 1;
        internal static int TVN_SELCHANGING;
        internal const int TVN_SELCHANGEDW = TVN_FIRST - 51;
        internal const int TVN_SELCHANGEDA = TVN_FIRST - 2;
        internal static int TVN_SELCHANGED;
        internal const int TVN_BEGINDRAGW = TVN_FIRST - 56;
        internal const int TVN_BEGINDRAGA = TVN_FIRST - 7;
        internal static int TVN_BEGINDRAG;
        internal const int TVN_BEGINRDRAGW = TVN_FIRST - 57;
        internal const int TVN_BEGINRDRAGA = TVN_FIRST - 8;
        internal static int TVN_BEGINRDRAG;
        internal const int TVN_BEGINLABELEDITW = TVN_FIRST - 59;
        internal const int TVN_BEGINLABELEDITA = TVN_FIRST - 10;
        internal static int TVN_BEGINLABELEDIT;
        internal const int TVN_ENDLABELEDITW = TVN_FIRST - 60;
        internal const int TVN_ENDLABELEDITA = TVN_FIRST - 11;
        internal static int TVN_ENDLABELEDIT;
        /// <summary>
        /// In this pair the wide code is -414 and the ANSI code is -413.
        /// </summary>
        internal const int TVN_GETINFOTIPW = TVN_FIRST - 14;
        internal const int TVN_GETINFOTIPA = TVN_FIRST - 13;
        internal static int TVN_GETINFOTIP;
        internal const int TVM_EDITLABELW = (TV_FIRST + 65);
        internal const int TVM_EDITLABELA = (TV_FIRST + 14);
        internal static int TVM_EDITLABEL;

        /// <summary>
        /// Values of the action field in selection-change notifications, telling whether a
        /// keyboard, a mouse or some other cause changed the selection.
        /// </summary>
        internal const int TVC_BYKEYBOARD = 0x0002;
        internal const int TVC_BYMOUSE = 0x0001;
        internal const int TVC_UNKNOWN = 0x0000;

        internal const int TVM_GETEDITCONTROL = (TV_FIRST + 15);
        internal const int TVM_GETITEMRECT = (TV_FIRST + 4);

        /// <summary>
        /// Common notification codes, negative offsets from zero; for example NM_CUSTOMDRAW is -12.
        /// </summary>
        internal const int NM_FIRST = 0;
        internal const int NM_CLICK = NM_FIRST - 2;
        internal const int NM_DBLCLK = NM_FIRST - 3;
        internal const int NM_RCLICK = NM_FIRST - 5;
        internal const int NM_CUSTOMDRAW = NM_FIRST - 12;

        /// <summary>
        /// Sent with a version number in wParam to choose which common controls behavior a control
        /// uses.
        /// </summary>
        internal const int CCM_SETVERSION = 0x2007;
        internal const int TVM_GETBKCOLOR = TV_FIRST + 31;
        internal const int TVM_ENSUREVISIBLE = (TV_FIRST + 20);
        internal const int TVM_SETBKCOLOR = (TV_FIRST + 29);
        internal const int TVM_SETTEXTCOLOR = (TV_FIRST + 30);

        internal const int TVM_SETINDENT = (TV_FIRST + 7);
        internal const int TVM_DELETEITEM = (TV_FIRST + 1);
        internal const int TVM_EXPAND = (TV_FIRST + 2);
        internal const int TVM_GETNEXTITEM = (TV_FIRST + 10);
        internal const int TVM_SELECTITEM = (TV_FIRST + 11);
        internal const int TVM_GETITEMSTATE = (TV_FIRST + 39);
      	/// <summary>
      	/// The image list kind goes in wParam: TVSIL_NORMAL (0) for item images, TVSIL_STATE (2)
      	/// for state images.
      	/// </summary>
      	internal const int TVM_SETIMAGELIST = (TV_FIRST + 9);
		internal const int TVM_SORTCHILDRENCB = (TV_FIRST + 21);
		internal const int TVM_HITTEST = (TV_FIRST + 17);
        internal const int TVSIL_NORMAL = 0;
        internal const int TVSIL_STATE = 2;
        internal const int TVM_SETLINECOLOR = (TV_FIRST + 40);

        internal const int TVM_GETVISIBLECOUNT = (TV_FIRST + 16);

        internal const int TVM_ENDEDITLABELNOW = (TV_FIRST + 22);
        internal const int TVM_SETITEMHEIGHT = (TV_FIRST + 27);
        internal const int TVM_GETITEMHEIGHT = (TV_FIRST + 28);

        /// <summary>
        /// Actions for TVM_EXPAND, given in wParam.
        /// </summary>
        internal const int TVE_COLLAPSE = 0x0001;
        internal const int TVE_EXPAND = 0x0002;
        internal const int TVE_EXPANDPARTIAL = 0x4000;

        /// <summary>
        /// Relations for TVM_GETNEXTITEM and TVM_SELECTITEM; for example TVGN_CHILD with a parent
        /// item returns the first child, and TVGN_NEXT steps through siblings.
        /// </summary>
        internal const int TVGN_ROOT = 0x0000;
        internal const int TVGN_CARET = 0x0009;
        internal const int TVGN_NEXT = 0x0001;
        internal const int TVGN_CHILD = 0x0004;
        internal const int TVGN_PARENT = 0x0003;
        internal const int TVGN_DROPHILITE = 0x0008;
        internal const int TVGN_PREVIOUS = 0x0002;
        internal const int TVGN_FIRSTVISIBLE = 0x0005;
        internal const int TVGN_NEXTVISIBLE = 0x0006;
        internal const int TVGN_PREVIOUSVISIBLE = 0x0007;

        /// <summary>
        /// TVIF_ bits fill the mask field of TVITEMEX and say which fields the control reads or
        /// writes; TVIF_HANDLE is needed for the item handle to be used.
        /// </summary>
        internal const int TVIF_TEXT = 0x0001;
        internal const int TVIF_IMAGE = 0x0002;
        internal const int TVIF_PARAM = 0x0004;
        internal const int TVIF_STATE = 0x0008;
        internal const int TVIF_HANDLE = 0x0010;
        internal const int TVIF_SELECTEDIMAGE = 0x0020;
        internal const int TVIF_CHILDREN = 0x0040;
        internal const int TVIF_INTEGRAL = 0x0080;

        /// <summary>
        /// Item state bits; the overlay index lives in TVIS_OVERLAYMASK (0x0F00) and the state
        /// image index in TVIS_STATEIMAGEMASK (0xF000), filled through INDEXTOOVERLAYMASK and
        /// INDEXTOSTATEIMAGEMASK.
        /// </summary>
        internal const int TVIS_SELECTED = 0x0002;
        internal const int TVIS_CUT = 0x0004;
        internal const int TVIS_DROPHILITED = 0x0008;
        internal const int TVIS_BOLD = 0x0010;
        internal const int TVIS_EXPANDED = 0x0020;
        internal const int TVIS_EXPANDEDONCE = 0x0040;
        internal const int TVIS_OVERLAYMASK = 0x0F00;
        internal const int TVIS_STATEIMAGEMASK = 0xF000;
        internal const int TVIS_EXPANDPARTIAL = 0x0080;

        /// <summary>
        /// Insert-after positions for TVINSERTITEMSTRUCT; -65535 and -65534 follow TVI_ROOT's
        /// -65536.
        /// </summary>
        internal static IntPtr TVI_FIRST = (IntPtr)(-65535);
        internal static IntPtr TVI_LAST = (IntPtr)(-65534);
        /// <summary>
        /// Color value that asks a control to use its default color, for example with
        /// TVM_SETBKCOLOR or TVM_SETLINECOLOR.
        /// </summary>
        internal const int CLR_DEFAULT = (unchecked((int)0xFF000000));

        internal const int COLOR_WINDOW = 5;
        internal const int COLOR_WINDOWTEXT = 8;

        internal const int WM_USER = 0x400;
        /// <summary>
        /// 0x400 + 0x1C00 = 0x2000; adding a message number gives its reflected form, so WM_NOTIFY
        /// (0x4E) becomes 0x204E.
        /// </summary>
        internal const int WM_REFLECT = WM_USER + 0x1C00;
        internal const int WM_NOTIFY = 0x4E;
        /// <summary>
        /// Messages from WM_APP (0x8000) upward are free for private use within an application.
        /// </summary>
        internal const int WM_APP = 0x8000;
        internal const int WM_MENUSELECT = 0x011F;
        internal const int WM_INITMENUPOPUP = 0x117;
        internal const int WM_DRAWITEM = 0x002B;
        internal const int WM_MEASUREITEM = 0x002C;
        internal const int WM_SYSKEYUP = 0x105;
        internal const int WM_CONTEXTMENU = 0x7B;
        internal const int WM_CHANGECBCHAIN = 0x30D;
        internal const int WM_DRAWCLIPBOARD = 0x308;

        internal const int WM_LBUTTONDOWN = 0x201;
        internal const int WM_LBUTTONUP = 0x202;
        internal const int WM_RBUTTONDOWN = 0x204;
        internal const int WM_RBUTTONUP = 0x205;
        internal const int WM_HSCROLL = 0x114;
        internal const int WM_VSCROLL = 0x115;
        internal const int WM_TIMER = 0x113;
        /// <summary>
        /// Scroll codes for the low word of wParam in WM_HSCROLL and WM_VSCROLL; the vertical and
        /// horizontal names share the values 0 and 1.
        /// </summary>
        internal const int SB_LINEUP = 0;
        internal const int SB_LINEDOWN = 1;
        internal const int SB_LINERIGHT = 1;
        internal const int SB_LINELEFT = 0;

        internal const int VK_SHIFT = 0x10;
        internal const int VK_CONTROL = 0x11;
        internal const int VK_RETURN = 0x0D;
        /// <summary>
        /// Built from a sign-extended int, so on 64-bit the handle becomes 0xFFFFFFFF80000000,
        /// matching how predefined registry key handles are formed.
        /// </summary>
        internal static IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
        internal const int CREATE_NEW = 1;
        internal const int GENERIC_WRITE = unchecked((int)0x40000000);
        internal const int ERROR_NO_MORE_ITEMS = 259;
        internal const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Equals STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY,
        /// that is 0x20000 | 0x1 | 0x8 | 0x10 = 0x20019.
        /// </summary>
        internal const int KEY_READ = 0x20019;
        internal const int STANDARD_RIGHTS_READ = 0x00020000;
        internal const int KEY_QUERY_VALUE = 0x0001;
        internal const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
        internal const int KEY_NOTIFY = 0x0010;
        internal const int SYNCHRONIZE = 0x00100000;
        /// <summary>
        /// Combined with the access mask in RegOpenKeyEx, this selects the 32-bit registry view on
        /// 64-bit Windows.
        /// </summary>
        internal const int KEY_WOW64_32KEY = 0x0200;

        internal const int REG_SZ = 1;
        /// <summary>
        /// FD_ bits mark which FILEDESCRIPTOR fields are valid when virtual files are described in
        /// drag and drop data.
        /// </summary>
        internal const int FD_ATTRIBUTES = 0x00000004;
        internal const int FD_FILESIZE = 0x00000040;
        internal const int FD_PROGRESSUI = 0x00004000;
        internal const int FD_CREATETIME = 0x00000008;
        internal const int FD_ACCESSTIME = 0x00000010;
        internal const int FD_WRITESTIME = 0x00000020;
        internal const int FD_LINKUI = 0x00008000;
        /// <summary>
        /// Storage medium and STGM_ mode values; for example STGM_CREATE | STGM_READWRITE |
        /// STGM_SHARE_EXCLUSIVE is 0x1012, a common mode for StgCreateDocfileOnILockBytes.
        /// </summary>
        internal const int TYMED_ISTORAGE = 8;
        internal const int STGM_SHARE_EXCLUSIVE = 0x00000010;
        internal const int STGM_READWRITE = 0x00000002;
        internal const int STGC_DEFAULT = 0;
        internal const uint STGM_CREATE = 0x00001000;
        /// <summary>
        /// Provider name for CryptAcquireContext, used with PROV_RSA_FULL (1) as the provider type.
        /// </summary>
        internal const string MS_DEF_PROV = "Microsoft Base Cryptographic Provider v1.0";
        internal const int SEVERITY_SUCCESS = 0;
        internal const int PROV_RSA_FULL = 1;
        internal const uint CRYPT_DELETEKEYSET = 0x00000010;
        internal const uint CRYPT_NEWKEYSET = 0x00000008;
        internal const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
        /// <summary>
        /// 4 &lt;&lt; 13 = 0x8000, so CALG_MD5 = 0x8000 | 0 | 3 = 0x8003, the algorithm ID handed
        /// to CryptCreateHash.
        /// </summary>
        internal const int ALG_CLASS_HASH = (4 << 13);
        internal const int ALG_TYPE_ANY = (0);
        internal const int ALG_SID_MD5 = 3;
        internal const int CALG_MD5 = (ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_MD5);
        #endregion

        #region Const - GUID
        /// <summary>
        /// GUIDs declared without readonly can be passed by reference to imports such as
        /// SHCreateItemFromIDList, CoCreateInstance or SHGetImageList; readonly static fields
        /// cannot be passed by ref outside the static constructor.
        /// </summary>
        internal static Guid IID_IShellItem = new Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe");
        internal static Guid IID_IShellLibrary = new Guid("11a66efa-382e-451a-9234-1e0e12ef3085");
        internal static Guid CLSID_ShellLibrary = new Guid("d9b3211d-e57f-4426-aaef-30a806add397");
	    internal static readonly Guid IID_IDropSource = new Guid("00000121-0000-0000-C000-000000000046");
        internal static readonly Guid IID_IExtractIcon = new Guid("000214FA-0000-0000-C000-000000000046");
        internal static Guid IID_IContextMenu = new Guid("000214E4-0000-0000-C000-000000000046");
        internal static readonly Guid IID_IRemoteComputer = new Guid("000214FE-0000-0000-C000-000000000046");
        internal static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
        internal static readonly Guid IID_IShellFolder2 = new Guid("93F2F68C-1D1B-11d3-A30E-00C04F79ABD1");
        internal static Guid IID_IShellView = new Guid("000214E3-0000-0000-C000-000000000046");
        internal static Guid IID_IQueryInfo = new Guid("00021500-0000-0000-C000-000000000046");
        internal static Guid IID_IShellLinkA = new Guid("000214EE-0000-0000-C000-000000000046");
        internal static readonly Guid IID_IShellIconOverlay = new Guid("7d688a70-c613-11d0-999b-00c04fd655e1");
        internal static readonly Guid IID_IQueryAssociations = new Guid("c46ca590-3c3f-11d2-bee6-0000f805ca57");
        internal static readonly Guid IID_IPersistFolder3 = new Guid("CEF04FDF-FE72-11d2-87A5-00C04F6837CF");
        internal static readonly Guid IID_ICategoryProvider = new Guid("9af64809-5864-4c26-a720-c1f78c086ee3");
        internal static readonly Guid IID_ICategorizer = new Guid("a3b14589-9174-49a8-89a3-06a1ae2b9ba7");
        internal static readonly Guid PSGUID_WEBVIEW = new Guid("f2275480-f782-4291-bd94-f13693513aec");
        internal static readonly Guid IID_IShellBrowser = new Guid("000214E2-0000-0000-C000-000000000046");
        internal static Guid IID_IDropTarget = new Guid("00000122-0000-0000-C000-000000000046");
        internal static Guid CLSID_DragDropHelper = new Guid("4657278A-411B-11d2-839A-00C04FD918D0");
        internal static Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        internal static Guid IID_IImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
        internal static Guid IID_IDataObject = new Guid("0000010e-0000-0000-C000-000000000046");
        internal static Guid CLSID_MobileDevice = new Guid("49BF5420-FA7F-11CF-8011-00A0C90A8F78");
        #endregion

        #region Const Drag & Drop
        /// <summary>
        /// DROPEFFECT_ALL is COPY | MOVE | LINK = 1 | 2 | 4 = 7.
        /// </summary>
        internal const int DROPEFFECT_ALL = 0x00000007;
        internal const int DROPEFFECT_NONE = 0;
        internal const int DROPEFFECT_COPY = 1;
        internal const int DROPEFFECT_MOVE = 2;
        internal const int DROPEFFECT_LINK = 4;
        /// <summary>
        /// High-bit flag combined with the other drop effects while a target scrolls.
        /// </summary>
        internal static int DROPEFFECT_SCROLL = unchecked((int)0x80000000);
        #endregion

        #region Const GetImageList
        /// <summary>
        /// Input flags for IExtractIcon.GetIconLocation.
        /// </summary>
        internal const int GIL_FORSHELL = 0x00000002;
        internal const int GIL_OPENICON = 0x00000001;
        #endregion

        #region Const StrRet
        /// <summary>
        /// Values of STRRET.uType telling whether a returned name is a wide string pointer, an
        /// offset into the item ID, or an inline ANSI string.
        /// </summary>
        internal const int STRRET_WSTR = 0x0000;
        internal const int STRRET_OFFSET = 0x0001;
        internal const int STRRET_CSTR = 0x0002;
        #endregion

        #region Const CodePage & WideCharToMultiByte
        /// <summary>
        /// CP_ACP selects the system ANSI code page for MultiByteToWideChar and
        /// WideCharToMultiByte.
        /// </summary>
        internal const int CP_ACP = 0;
        internal const int MB_PRECOMPOSED = 0x00000001;
        #endregion

        #region Const SHChangeNotify
        /// <summary>
        /// Mask that isolates the type part of an SHCNF_ value, which tells how the two item
        /// parameters of SHChangeNotify are read.
        /// </summary>
        internal const int SHCNF_TYPE = 0x000000FF;
        /// <summary>
        /// Starts as the ANSI value 1 and is replaced by the static constructor, since field
        /// initializers run before the static constructor body.
        /// </summary>
        internal static int SHCNF_PATH = 1;
        internal const int SHCNF_PATHA = 0x00000001;
        internal const int SHCNF_PATHW = 0x00000005;
        /// <summary>
        /// All event bits except the high one, which is SHCNE_INTERRUPT (0x80000000).
        /// </summary>
        internal const int SHCNE_ALLEVENTS = 0x7FFFFFFF;
        internal static int SHCNE_INTERRUPT = unchecked((int)0x80000000);
        internal const int SHCNE_MKDIR = 0x00000008;
        internal const int SHCNE_CREATE = 0x00000002;
        internal const int SHCNE_DRIVEADD = 0x00000100;
        internal const int SHCNE_RMDIR = 0x00000010;
        internal const int SHCNE_DELETE = 0x00000004;
        internal const int SHCNE_DRIVEREMOVED = 0x00000080;
        internal const int SHCNE_RENAMEFOLDER = 0x00020000;
        internal const int SHCNE_RENAMEITEM = 0x00000001;
        internal const int SHCNE_UPDATEDIR = 0x00001000;
        #endregion

        #region OLE
        /// <summary>
        /// FORMATETC and STGMEDIUM values; TYMED_HGLOBAL (1) and TYMED_ISTREAM (4) are separate
        /// bits and can be combined in a FORMATETC tymed mask.
        /// </summary>
        internal const int DVASPECT_CONTENT = 1;
        internal const int TYMED_HGLOBAL = 1;
        internal const int TYMED_ISTREAM = 4;
        /// <summary>
        /// GlobalAlloc flags, used together as GMEM_MOVEABLE | GMEM_ZEROINIT = 0x42 for a
        /// zero-filled moveable block.
        /// </summary>
        internal const int GMEM_MOVEABLE = 0x0002;
        internal const int GMEM_ZEROINIT = 0x0040;
        /// <summary>
        /// HRESULT values are negative ints because the severity bit is the sign bit, so FAILED
        /// returns true for every one of them.
        /// </summary>
        internal static int E_FAIL = unchecked((int)0x80000008);
        internal static int E_NOTIMPL = unchecked((int)0x80000001);
        internal static int DRAGDROP_E_ALREADYREGISTERED = unchecked((int)0x80040101);
        internal static int DRAGDROP_E_INVALIDHWND = unchecked((int)0x80040102);
        internal static int DV_E_FORMATETC = unchecked((int)0x80040064);
        #endregion

        #region Drawing
        /// <summary>
        /// Modifier and button bits in the key state passed to drop target methods and in mouse
        /// message wParam.
        /// </summary>
        internal const int MK_LBUTTON = 0x0001;
        internal const int MK_RBUTTON = 0x0002;
        internal const int MK_SHIFT = 0x0004;
        internal const int MK_CONTROL = 0x0008;
        internal const int MK_MBUTTON = 0x0010;
        internal const int MK_ALT = 0x0020;
        #endregion

        #region NM Custome Draw
        /// <summary>
        /// CDDS_ITEMPREPAINT is 0x10000 | 0x1 = 0x10001; a handler that returns CDRF_NOTIFYITEMDRAW
        /// at the prepaint stage receives the per-item stage.
        /// </summary>
        internal const int CDDS_PREPAINT = 0x00000001;
        internal const int CDDS_ITEM = 0x00010000;
        internal const int CDDS_ITEMPREPAINT = (CDDS_ITEM | CDDS_PREPAINT);
        /// <summary>
        /// Custom draw return codes: CDRF_DODEFAULT (0) lets the control paint normally,
        /// CDRF_NEWFONT reports a font change made in the DC, and CDRF_SKIPDEFAULT stops the
        /// control's own drawing.
        /// </summary>
        internal const int CDRF_NOTIFYITEMDRAW = 0x00000020;
        internal const int CDRF_DODEFAULT = 0x00000000;
        internal const int CDRF_SKIPDEFAULT = 0x00000004;
        internal const int CDRF_NEWFONT = 0x00000002;
        #endregion

        #region GDI
        /// <summary>
        /// Object kind for GetCurrentObject to read the font currently selected into a DC.
        /// </summary>
        internal const int OBJ_FONT = 6;
        #endregion

        /// <summary>
        /// Runs once before the first use of the class, after all static field initializers,
        /// including the one that sets osVersion.
        /// </summary>
        static Win32()
        {
            // A default character size of 1 means ANSI; every text-carrying message, notification
            // and flag then takes its ANSI value, so the control reads strings in the same width
            // that CharSet.Auto marshals.
            if (Marshal.SystemDefaultCharSize == 1)
            {
                TVM_INSERTITEM = TVM_INSERTITEMA;
                TVM_SETITEM = TVM_SETITEMA;
                TVM_GETITEM = TVM_GETITEMA;
                TVN_ITEMEXPANDING = TVN_ITEMEXPANDINGA;
                TVN_DELETEITEM = TVN_DELETEITEMA;
                TVN_SELCHANGING = TVN_SELCHANGINGA;
                TVN_SELCHANGED = TVN_SELCHANGEDA;
                TVN_BEGINDRAG = TVN_BEGINDRAGA;
                TVN_BEGINRDRAG = TVN_BEGINRDRAGA;
                TVN_BEGINLABELEDIT = TVN_BEGINLABELEDITA;
                TVN_ENDLABELEDIT = TVN_ENDLABELEDITA;
                TVN_GETINFOTIP = TVN_GETINFOTIPA;
                TVM_EDITLABEL = TVM_EDITLABELA;
                GCS_HELPTEXT = GCS_HELPTEXTA;
                GCS_VERB = GCS_VERBA;
                // Both branches assign the same set of fields, so no selected field keeps its
                // default after initialization.
                SHCNF_PATH = SHCNF_PATHA;
            }
            else
            {
                TVM_INSERTITEM = TVM_INSERTITEMW;
                TVM_SETITEM = TVM_SETITEMW;
                TVM_GETITEM = TVM_GETITEMW;
                TVN_ITEMEXPANDING = TVN_ITEMEXPANDINGW;
                TVN_DELETEITEM = TVN_DELETEITEMW;
                TVN_SELCHANGING = TVN_SELCHANGINGW;
                TVN_SELCHANGED = TVN_SELCHANGEDW;
                TVN_BEGINDRAG = TVN_BEGINDRAGW;
                TVN_BEGINRDRAG = TVN_BEGINRDRAGW;
                TVN_BEGINLABELEDIT = TVN_BEGINLABELEDITW;
                TVN_ENDLABELEDIT = TVN_ENDLABELEDITW;
                TVN_GETINFOTIP = TVN_GETINFOTIPW;
                TVM_EDITLABEL = TVM_EDITLABELW;
                GCS_HELPTEXT = GCS_HELPTEXTW;
                GCS_VERB = GCS_VERBW;
                SHCNF_PATH = SHCNF_PATHW;
            }
        }

        #region Helper Class

        #region HR
        /// <summary>
        /// An HRESULT fails when its sign bit is set; for example 0x80070005 is negative and fails,
        /// while S_FALSE (1) counts as success.
        /// </summary>
        internal static bool FAILED(int hr)
        {
            return hr < 0;
        }

        internal static bool SUCCEEDED(int hr)
        {
            return hr >= 0;
        }

        /// <summary>
        /// Keeps the low 16 bits and sign-extends them through short; for example 0x80070005 gives
        /// 5, while a low word of 0xFFFF gives -1.
        /// </summary>
        internal static int HRESULT_CODE(int hr)
        {
            return (short)(hr & 0xFFFF);
        }
        #endregion HR

        #region Misc
        /// <summary>
        /// Recomputed on each access; it gives the same answer as the branch taken in the static
        /// constructor.
        /// </summary>
        internal static bool IsUnicode
        {
            get
            {
                return (Marshal.SystemDefaultCharSize != 1);
            }
        }

        /// <summary>
        /// The value goes through short, so inputs up to 0x7FFF keep their value while 0x8000
        /// becomes -32768 and is sign-extended into the pointer.
        /// </summary>
        internal static IntPtr MAKEINTRESOURCE(int i)
        {
            return (IntPtr)((short)i);
        }

        /// <summary>
        /// Queries the OS on every access with no caching, and reports true when the major version
        /// is 6 or more.
        /// </summary>
        internal static bool IsVistaOrHigher
        {
            get
            {
                OSVERSIONINFO o = new OSVERSIONINFO();
                // The size field must hold the marshalled size of the structure or the call is
                // rejected.
                o.dwOSVersionInfoSize = (uint)Marshal.SizeOf(o);
                // The call's return value is not checked; the result rests only on dwMajorVersion
                // after the call.
                Win32.GetVersionEx(ref o);
                return o.dwMajorVersion >= 6;
            }
        }

        /// <summary>
        /// Uses the 32-bit import when pointers are 4 bytes, widening the int result, and the
        /// pointer-sized import otherwise.
        /// </summary>
        internal static IntPtr GetWindowLongInt(IntPtr hWnd, int nIndex)
        {
            if (IntPtr.Size == 4) return (IntPtr)GetWindowLong(hWnd, nIndex);
            return GetWindowLongPtr(hWnd, nIndex);
        }

        /// <summary>
        /// On 32-bit the new value is narrowed to int before the call and the previous value
        /// widened back; on 64-bit the pointer-sized import is used directly.
        /// </summary>
        internal static IntPtr SetWindowLongInt(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 4) return (IntPtr)SetWindowLong(hWnd, nIndex, (int)dwNewLong);
            return SetWindowLongPtr(hWnd, nIndex, dwNewLong);
        }

        /// <summary>
        /// Gets the shell allocator and wraps it in a runtime-callable wrapper, returning null if
        /// the object cannot be cast to IMalloc.
        /// </summary>
        internal static IMalloc GetIMalloc()
        {
            IntPtr pimalloc;
            SHGetMalloc(out pimalloc);
            IMalloc retVal = Marshal.GetObjectForIUnknown(pimalloc) as IMalloc;
            // The wrapper holds its own reference, so the reference returned by SHGetMalloc is
            // released here to keep the count balanced.
            Marshal.Release(pimalloc);
            return retVal;
        }

        /// <summary>
        /// Same pattern as GetIMalloc for the shell namespace root: wrap the returned pointer,
        /// release the raw reference, return the wrapper or null.
        /// </summary>
        internal static IShellFolder GetSHDesktop()
        {
            IntPtr pUnk;
            SHGetDesktopFolder(out pUnk);
            IShellFolder retVal = Marshal.GetObjectForIUnknown(pUnk) as IShellFolder;
            Marshal.Release(pUnk);
            return retVal;
        }

        /// <summary>
        /// Delegates to ImageList_GetIcon with ILD_NORMAL, using only himl and i; the returned
        /// HICON belongs to the caller and is freed with DestroyIcon.
        /// </summary>
        internal static IntPtr ImageList_ExtractIcon(IntPtr hi, IntPtr himl, int i)
        {
            return ImageList_GetIcon(himl, i, ILD_NORMAL);
        }

        /// <summary>
        /// Makes an independent icon copy through CopyImage with no flags; a cx or cy of zero keeps
        /// the source size.
        /// </summary>
        internal static IntPtr CopyIcon(IntPtr hIcon, int cx, int cy)
        {
            return Win32.CopyImage(hIcon, IMAGE_ICON, cx, cy, 0);
        }

        /// <summary>
        /// Shifts a state image index into bits 12 to 15; for example index 2 gives 0x2000, and
        /// indices above 15 spill beyond TVIS_STATEIMAGEMASK.
        /// </summary>
        internal static int INDEXTOSTATEIMAGEMASK(int i)
        {
            return (i << 12);
        }

        /// <summary>
        /// Shifts an overlay index into bits 8 to 11; for example index 1 gives 0x0100, inside
        /// TVIS_OVERLAYMASK (0x0F00).
        /// </summary>
        internal static int INDEXTOOVERLAYMASK(int i)
        {
            return (i << 8);
        }

        /// <summary>
        /// Compares the value cached in osVersion with MAKELONG(0, 6) = 0x00060000, which is major
        /// 6, minor 0 in the PACKVERSION layout.
        /// </summary>
        internal static bool IS_WINXP_OR_HIGHER()
        {
            return osVersion >= MAKELONG(0, 6);
        }

        /// <summary>
        /// Same comparison with MAKELONG(0, 5) = 0x00050000.
        /// </summary>
        internal static bool IS_WIN2000_OR_HIGHER()
        {
            return osVersion >= MAKELONG(0, 5);
        }

        /// <summary>
        /// The arithmetic shift copies the sign bit, and the mask removes it; for example
        /// 0x80000003 gives 0x8000, while 0x00050003 gives 5 here and 3 from LOWORD.
        /// </summary>
        internal static int HIWORD(IntPtr num)
        {
            return ((int)num >> 0x10) & 0xffff;
        }

        internal static int LOWORD(IntPtr num)
        {
            return (int)num & 0xffff;
        }

        /// <summary>
        /// Read once during type initialization, before the static constructor body runs; both
        /// version checks above compare against this value.
        /// </summary>
        private static readonly int osVersion = Helper.GetShell32Version();

        /// <summary>
        /// Writes value into Length bytes one at a time with no bounds check, so the caller must
        /// own at least Length bytes; zero or negative lengths write nothing.
        /// </summary>
        internal static unsafe void FillMemory(IntPtr Destination, int Length, byte value)
        {
            byte* byteDest = (byte*)Destination;
            for (int i = 0; i < Length; i++)
                byteDest[i] = value;
        }

        /// <summary>
        /// Plain byte offset; a negative amount moves backwards.
        /// </summary>
        internal static unsafe IntPtr AdvancePtr(IntPtr ptr, int amount)
        {
            return (IntPtr)((byte*)ptr + amount);
        }
        #region StringCopyToUnmemory
        /// <summary>
        /// cch is the buffer size in bytes including the terminator and must be at least 1.
        /// Characters outside ASCII become '?' under Encoding.ASCII. For example "abcdef" with cch
        /// 4 copies "abc" and writes a zero at offset 3.
        /// </summary>
        internal static void StringCopyToUnmanagedMemA(string str, IntPtr unmanagedMem, int cch)
        {
            byte[] b = System.Text.Encoding.ASCII.GetBytes(str);
            int len = b.Length;
            // Truncates so the text plus its terminator always fits: the copied length never
            // exceeds cch - 1.
            if (len + 1 > cch)
            {
                len = cch - 1;
            }
            Marshal.Copy(b, 0, unmanagedMem, len);
            Marshal.WriteByte(unmanagedMem, len, 0);
        }

        /// <summary>
        /// cch counts UTF-16 characters, terminator included. For example "abcdef" with cch 4
        /// becomes 8 bytes of room, so 6 bytes ("abc") are copied and a two-byte zero is written at
        /// offset 6.
        /// </summary>
        internal static void StringCopyToUnmanagedMemW(string str, IntPtr unmanagedMem, int cch)
        {
            cch *= 2;
            byte[] b = System.Text.Encoding.Unicode.GetBytes(str);
            int len = b.Length;
            if (len + 2 > cch)
            {
                len = cch - 2;
            }
            Marshal.Copy(b, 0, unmanagedMem, len);
            // Two-byte terminator written right after the copied bytes, so the buffer is always
            // null-terminated for a wide reader.
            Marshal.WriteInt16(unmanagedMem, len, 0);
        }

        /// <summary>
        /// Picks the wide or single-byte copy from the same test as IsUnicode, so the buffer
        /// matches the width the CharSet.Auto imports and the static constructor's message choices
        /// expect.
        /// </summary>
        internal static void StringCopyToUnmanagedMem(string str, IntPtr unmanagedMem, int cch)
        {
            if (Win32.IsUnicode)
            {
                StringCopyToUnmanagedMemW(str, unmanagedMem, cch);
            }
            else
            {
                StringCopyToUnmanagedMemA(str, unmanagedMem, cch);
            }
        }
        #endregion StringCopyToUnmemory
        #region Misc Data Manipulation
        /// <summary>
        /// Writes the value little-endian; for example 0x12345678 becomes 78 56 34 12 from offset
        /// onward, and the array must hold offset + 4 bytes.
        /// </summary>
        internal static void WriteInt32(byte[] b, int offset, int value)
        {
            b[offset] = (byte) (value);
            b[offset+1] = (byte)(value >> 8);
            b[offset+2] = (byte)(value >> 16);
            b[offset+3] = (byte)(value >> 24);
        }

        /// <summary>
        /// Little-endian two-byte write; for example 0x0102 becomes 02 01.
        /// </summary>
        internal static void WriteInt16(byte[] b, int offset, Int16 value)
        {
            b[offset] = (byte) (value);
            b[offset+1] = (byte)(value >> 8);
        }

        /// <summary>
        /// Packs a COLORREF as 0x00BBGGRR, truncating each part to a byte; for example (0x11, 0x22,
        /// 0x33) gives 0x00332211, and 256 for any part becomes 0.
        /// </summary>
        internal static int RGB(int r, int g, int b)
        {
            return (((byte)(r) | (ushort)((byte)(g)) << 8) | (((byte)(b)) << 16));
        }
        #endregion Misc Data Manipulation
        #endregion misc

        #region SHGetFileInfo
        /// <summary>
        /// Asks the shell for the item's index in the shell-sized system image list; flags can add
        /// SHGFI_SMALLICON or SHGFI_OPENICON, and the SHGetFileInfo return value is not examined
        /// before iIcon is read.
        /// </summary>
        internal static int SysIconIndexFromPath(string path, int flags)
        {
            SHFILEINFO shfi = new SHFILEINFO();
            SHGetFileInfo(path, 0, ref shfi, Marshal.SizeOf(shfi),
                          flags | SHGFI_SYSICONINDEX | SHGFI_SHELLICONSIZE);
            return shfi.iIcon;
        }

        /// <summary>
        /// Same lookup keyed by an item ID list; SHGFI_PIDL makes the shell read pidl.lpi as a list
        /// rather than a path.
        /// </summary>
        internal static int SysIconIndexFromPIDL(PIDL pidl, int flags)
        {
            SHFILEINFO shfi = new SHFILEINFO();
            SHGetFileInfo(pidl.lpi, 0, ref shfi, Marshal.SizeOf(shfi),
                          flags | SHGFI_SYSICONINDEX | SHGFI_SHELLICONSIZE | SHGFI_PIDL);
            return shfi.iIcon;
        }

        /// <summary>
        /// SHGFI_USEFILEATTRIBUTES with FILE_ATTRIBUTE_NORMAL makes the shell answer from the name
        /// alone without touching the disk, so a bare extension such as ".txt" works.
        /// </summary>
        internal static int SysIconIndexFromExtension(string extension, int flags)
        {
            SHFILEINFO shfi = new SHFILEINFO();
            SHGetFileInfo(extension, FILE_ATTRIBUTE_NORMAL, ref shfi, Marshal.SizeOf(shfi),
                          flags | SHGFI_SYSICONINDEX | SHGFI_USEFILEATTRIBUTES | SHGFI_SHELLICONSIZE);
            return shfi.iIcon;
        }
        #endregion SHGetFileInfo

        /// <summary>
        /// Puts h in the upper 16 bits and l in the lower; for example MAKELONG(0, 6) = 0x00060000,
        /// and h of 0x8000 or more gives a negative int.
        /// </summary>
        internal static int MAKELONG(ushort l, ushort h)
        {
            return (h << 16 | l);
        }

        /// <summary>
        /// Same layout as MAKELONG with the arguments the other way round, so PACKVERSION(6, 0)
        /// equals MAKELONG(0, 6).
        /// </summary>
        internal static int PACKVERSION(ushort major, ushort minor)
        {
            return (major << 16 | minor);
        }
        #endregion
    }
    #endregion
}
