using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
#if WINFORMS
using Int = System.Int32;
using Stream = System.IO.MemoryStream;
using System.Windows.Forms;
#else
using System.Windows;
using System.Reflection.Metadata;
using System.Windows.Controls;
#endif
namespace LogicNP.FileViewControl
{
	internal partial class Helper
    {
        internal static int GetItemIDCount(IntPtr lpi)
        {
            if (lpi == IntPtr.Zero)
                return 0;
            int i = 0;
            for (; !IsTerminator(lpi); lpi = Next(lpi))
                ++i;
            return i;
        }

        internal static void SHGetDesktopPath(IntPtr str, IntPtr hWnd)
        {
            IntPtr ptr = IntPtr.Zero;
            if (Win32.SHGetSpecialFolderLocation(hWnd, 0, ref ptr) == 0)
            {
                Win32.SHGetPathFromIDList(ptr, str);
                Marshal.FreeCoTaskMem(ptr);
            }
            else
                Win32.FillMemory(str, 2, 0);
        }

        internal unsafe static bool IsTerminator(IntPtr p)
        {
            return *((ushort*)p) == 0;
        }

        internal unsafe static IntPtr Next(IntPtr ptr)
        {
            return (IntPtr)((byte*)ptr + Size(ptr));
        }

        internal unsafe static int Size(IntPtr ptr)
        {
            return *((ushort*)ptr);
        }

        internal static IShellFolder ExtractFolder(ref IntPtr lpi, IntPtr lpifq)
        {
            int cnt = GetItemIDCount(lpifq);
            int len = 0;

            if (cnt == 0)
                return null;

            if (cnt == 1)
            {
                IShellFolder desktop = Win32.GetSHDesktop();
                lpi = lpifq;
                return desktop;
            }
            cnt--;
            IntPtr p = lpifq;
            while (cnt != 0)
            {
                len += Size(p);
                p = Next(p);
                cnt--;
            }
            lpi = p;
            short n = Marshal.ReadInt16(p);
            Marshal.WriteInt16(p, 0);
            IShellFolder parentFolder = Win32.GetSHDesktop();
            IShellFolder folder = null;
            Guid riid = Win32.IID_IShellFolder;
            BindToObject(parentFolder, lpifq, Win32.NULL, ref riid, out folder);
            Marshal.WriteInt16(p, n);
            return folder;
        }

        internal static int SplitItemID(ref IntPtr lpi1, ref IntPtr lpi2, IntPtr lpifq, IMalloc lpMalloc)
        {
            int cnt = GetItemIDCount(lpifq);
            lpi1 = lpi2 = Win32.NULL;
            IntPtr p = Win32.NULL;
            int len = 0;

            if (cnt == 0)
                return 0;

            if (cnt == 1)
            {
                lpi1 = Win32.NULL;
                lpi2 = lpifq;
                return 1;
            }
            cnt--;
            p = lpifq;
            while (cnt != 0)
            {
                len += Size(p);
                p = Next(p);
                cnt--;
            }
            lpi2 = p;
            lpi1 = lpMalloc.Alloc(len + 2);
            Win32.CopyMemory(lpi1, lpifq, len);
            Marshal.WriteInt16(Win32.AdvancePtr(lpi1, len), 0);
            return 1;
        }

        internal static IntPtr CopyITEMID(IMalloc lpMalloc, IntPtr ptr)
        {
            int n = Size(ptr);
            if (n == 0)
                return IntPtr.Zero;
            IntPtr p = lpMalloc.Alloc(n + 2);
            Win32.CopyMemory(p, ptr, n);
            Marshal.WriteInt16(Win32.AdvancePtr(p, n), 0);
            return p;
        }

        internal static IntPtr ConcatPidls(IntPtr ptr1, IntPtr ptr2)
        {
            IntPtr ptr3 = IntPtr.Zero;
            return ConcatPidls(ptr1, ptr2, ref ptr3);
        }

        internal static IntPtr ConcatPidls(IntPtr ptr1, IntPtr ptr2, ref IntPtr ptr3)
        {
            if (ptr1 == IntPtr.Zero && ptr2 == IntPtr.Zero)
            {
                ptr3 = IntPtr.Zero;
                return IntPtr.Zero;
            }
            if (ptr1 == IntPtr.Zero)
            {
                ptr3 = Copy(ptr2);
                return ptr3;
            }
            if (ptr2 == IntPtr.Zero)
            {
                ptr3 = IntPtr.Zero;
                return Copy(ptr1);
            }
            int n1 = TotalSize(ptr1);
            int n2 = TotalSize(ptr2);
            IntPtr result = Alloc(n1 + n2 - 2);

            IntPtr p;
            IntPtr q = result;
            p = q;
            Win32.CopyMemory(p, ptr1, n1 - 2);
            p = Win32.AdvancePtr(p, n1 - 2);
            ptr3 = p;

            Win32.CopyMemory(p, ptr2, n2 - 2);
            p = Win32.AdvancePtr(p, n2 - 2);
            Marshal.WriteInt16(p, 0);
            return result;
        }

        internal unsafe static bool CompareMemory(IntPtr mem1, IntPtr mem2, int size)
        {
            byte* p1 = (byte*)mem1;
            byte* p2 = (byte*)mem2;
            while (size-- > 0)
            {
                if (p1[size] != p2[size])
                    return false;
            }
            return true;
        }

        internal static int TotalSize(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return 0;

            int n = 2;
            for (IntPtr p = ptr; !IsTerminator(p); p = Next(p))
                n += Size(p);
            return n;
        }

        internal static IntPtr Copy(IntPtr ptr)
        {
            int n = TotalSize(ptr);
            if (n == 0)
                return IntPtr.Zero;

            IntPtr p = Alloc(n);
            Win32.CopyMemory(p, ptr, n);
            return p;
        }

        internal static IntPtr Alloc(int size)
        {
            IntPtr result = Marshal.AllocCoTaskMem(size);
            if (result == IntPtr.Zero)
                throw new OutOfMemoryException();
            return result;
        }

        internal static bool GetName(IShellFolder lpsf, IntPtr lpi, DisplayNameFlags dwFlags,
                                     IntPtr lpFriendlyName, IMalloc lpMalloc)
        {
            if (Win32.IsUnicode)
                return GetNameW(lpsf, lpi, dwFlags, lpFriendlyName, lpMalloc);
            return GetNameA(lpsf, lpi, dwFlags, lpFriendlyName, lpMalloc);
        }

        internal unsafe static bool GetNameW(IShellFolder lpsf, IntPtr lpi, DisplayNameFlags dwFlags, IntPtr lpFriendlyName, IMalloc lpMalloc)
        {
            bool result = true;
            StrRet sr = new StrRet();
            if (lpsf.GetDisplayNameOf(lpi, (int)dwFlags, (IntPtr)(&sr)) == Win32.S_OK)
            {
                result = GetStrFromStrRetW(lpi, &sr, lpFriendlyName, lpMalloc);
            }
            else
                result = false;

            return result;
        }

        internal unsafe static bool GetNameA(IShellFolder lpsf, IntPtr lpi, DisplayNameFlags dwFlags, IntPtr lpFriendlyName, IMalloc lpMalloc)
        {
            bool result = true;
            StrRet sr = new StrRet();
            if (lpsf.GetDisplayNameOf(lpi, (int)dwFlags, (IntPtr)(&sr)) == Win32.S_OK)
            {
                result = GetStrFromStrRetA(lpi, &sr, lpFriendlyName, lpMalloc);
            }
            else
                result = false;
            return result;
        }

        internal unsafe static bool GetStrFromStrRetW(IntPtr lpi, StrRet* str, IntPtr lpFriendlyName, IMalloc lpMalloc)
        {
            bool result = true;
            switch (str->uType)
            {
                case StrRet.STRRET_WSTR:
                    Win32.lstrcpynW(lpFriendlyName, str->pOleStr, 260);
                    lpMalloc.Free(str->pOleStr);
                    break;
                case StrRet.STRRET_OFFSET:
                    int num = *(((int*)&str->pOleStr));
                    Win32.MultiByteToWideChar(Win32.CP_ACP, 1, Win32.AdvancePtr(lpi, num), -1, lpFriendlyName, 260);
                    break;
                case StrRet.STRRET_CSTR:
                    Win32.MultiByteToWideChar(Win32.CP_ACP, 1, (IntPtr)(&str->pOleStr), -1, lpFriendlyName, 260);
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        internal unsafe static bool GetStrFromStrRetA(IntPtr lpi, StrRet* str, IntPtr lpFriendlyName, IMalloc lpMalloc)
        {
            bool result = true;
            switch (str->uType)
            {
                case StrRet.STRRET_WSTR:
                    Win32.WideCharToMultiByte(Win32.CP_ACP, 0, str->pOleStr, -1, lpFriendlyName, 260, IntPtr.Zero, IntPtr.Zero);
                    lpMalloc.Free(str->pOleStr);
                    break;
                case StrRet.STRRET_OFFSET:
                    int num = *(((int*)&str->pOleStr));
                    Win32.lstrcpynA(lpFriendlyName, Win32.AdvancePtr(lpi, num), 260);
                    break;
                case StrRet.STRRET_CSTR:
                    Win32.lstrcpynA(lpFriendlyName, (IntPtr)(&str->pOleStr), 260);
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        internal unsafe static bool GetStrFromStrRet(IntPtr lpi, StrRet *str, IntPtr lpFriendlyName, IMalloc lpMalloc)
        {
            if (Win32.IsUnicode)
                return GetStrFromStrRetW(lpi, str, lpFriendlyName, lpMalloc);
            return GetStrFromStrRetA(lpi, str, lpFriendlyName, lpMalloc);
        }
        
        internal static IntPtr CreateFromPath(IntPtr hWnd, IShellFolder desktop, String path)
        {
            IntPtr lpUnknown = Marshal.StringToCoTaskMemAuto(path);
            IntPtr pidl = CreateFromPath(hWnd, desktop, lpUnknown);
            Marshal.FreeCoTaskMem(lpUnknown);
            return pidl;
        }

        internal unsafe static IntPtr CreateFromPath(IntPtr hWnd, IShellFolder desktop, IntPtr path)
        {
            IntPtr pidl = IntPtr.Zero;
            IntPtr pathPtr;
            if (!Win32.IsUnicode)
            {
                byte* str = stackalloc byte[1000];
                Win32.MultiByteToWideChar(Win32.CP_ACP, 1, path, -1, (IntPtr)str, 500);
                pathPtr = (IntPtr)str;
            }
            else
                pathPtr = path;

            if (desktop.ParseDisplayName(hWnd, IntPtr.Zero, pathPtr, IntPtr.Zero, (IntPtr)(&pidl),
                                         IntPtr.Zero) >= Win32.S_OK)
                return pidl;

            return IntPtr.Zero;
        
        }

        internal static IntPtr CloneLastPart(IntPtr lpi, int cnt, IMalloc lpMalloc)
        {
            IntPtr p = IntPtr.Zero;
            int num = Helper.GetItemIDCount(lpi);
            if (num < cnt)
                return IntPtr.Zero;
            num -= cnt;
            p = lpi;
            while ((num--) != 0)
                p = Helper.Next(p);
            int len = Helper.TotalSize(p);
            IntPtr q = lpMalloc.Alloc(len);
            Win32.CopyMemory(q, p, len);
            return q;
        }

        internal unsafe static bool ShellExecuteHelper(IntPtr hwnd, IShellFolder lpsfParent, IntPtr *lpi, int num, int no, bool win2000, bool showUI, FileView fileView)
        {
            if (no < 0 || no >= 12)
                return false;

            IContextMenu obj = null;
            IntPtr p = IntPtr.Zero;
            CMINVOKECOMMANDINFO cmi = new CMINVOKECOMMANDINFO();
            IntPtr menu = IntPtr.Zero;
            string[] defs = new String[] {"open", "Explore", "properties", "cut", "copy", "paste", "delete", "link", "find", "print", "rename","default"};
            String def = defs[no];
            try
            {
                if (Win32.SUCCEEDED(lpsfParent.GetUIObjectOf(hwnd, (uint)num, lpi, ref Win32.IID_IContextMenu, IntPtr.Zero, &p)) && p != IntPtr.Zero)
                {
                    object o = Marshal.GetObjectForIUnknown(p);
                    obj = o as IContextMenu;
                    if (obj == null)
                        obj = new ContextMenuImpl(o);
                    Marshal.Release(p);
                    menu = Win32.CreatePopupMenu();
                    if (menu == IntPtr.Zero)
                        return false;

                    uint flags = Win32.CMF_EXPLORE;
                    if (no == 11)
                        flags |= 1;

                    if (!Win32.SUCCEEDED(obj.QueryContextMenu(menu, 0, 1, 32767, flags)))
                        return false;
                    int defItemID;
                    byte* str = stackalloc byte[1000];
                    String itemText;
                    
                    if (no == 11)
                    {
                        defItemID = Win32.GetMenuDefaultItem(menu, 0, 1);
                        if (defItemID == -1)
                            return false;
                        if (fileView != null)
                        {
                            itemText = String.Empty;
                            if (obj.GetCommandString((IntPtr)(defItemID - 1), Win32.GCS_VERBW, IntPtr.Zero, (IntPtr)str, 300) == Win32.NOERROR)
                                itemText = Marshal.PtrToStringUni((IntPtr)str);
                            else if (obj.GetCommandString((IntPtr)(defItemID - 1), Win32.GCS_VERBA, IntPtr.Zero, (IntPtr)str, 300) == Win32.NOERROR)
                                itemText = Marshal.PtrToStringAnsi((IntPtr)str);

                            if (!fileView.FireBeforeShellCommandExecute(itemText))
                                return false;
                        }

                        cmi.cbSize = sizeof(CMINVOKECOMMANDINFO);
                        cmi.fMask = InvokeCommandMask.NONE;
                        cmi.hwnd = hwnd;
                        cmi.lpVerb = Win32.MAKEINTRESOURCE(defItemID - 1);
                        cmi.lpParameters = Win32.NULL;
                        cmi.lpDirectory = Win32.NULL;
                        cmi.nShow = Win32.SW_SHOWNORMAL;
                        cmi.dwHotKey = 0;
                        cmi.hIcon = Win32.NULL;
                        if (!Win32.SUCCEEDED(obj.InvokeCommand((IntPtr)(&cmi))))
                            return false;
                        return true;
                    }

                    int ii;
                    int totItemCnt;
                    int res = 0;
                    totItemCnt = Win32.GetMenuItemCount(menu);
                    for (ii = 0; ii < totItemCnt; ii++)
                    {
                        if ((Win32.GetMenuState(menu, ii, Win32.MF_BYPOSITION) & Win32.MF_SEPARATOR) == 0)
                        {
                            int itemID = Win32.GetMenuItemID(menu, ii);
                            if (itemID != -1)
                            {
                                String s = null;
                                if (obj.GetCommandString((IntPtr)(itemID - 1), Win32.GCS_VERBW, IntPtr.Zero, (IntPtr)str, 300) == Win32.NOERROR)
                                    s = Marshal.PtrToStringUni((IntPtr)str);
                                else if (obj.GetCommandString((IntPtr)(itemID - 1), Win32.GCS_VERBA, IntPtr.Zero, (IntPtr)str, 300) == Win32.NOERROR)
                                    s = Marshal.PtrToStringAnsi((IntPtr)str);
                                if (String.Compare(s, def, true) == 0)
                                {
                                    res = itemID;
                                    break;
                                }
                            }
                        }
                    }
                    if (res == 0)
                        return false;
                    cmi.cbSize = Marshal.SizeOf<CMINVOKECOMMANDINFO>(cmi);
                    cmi.fMask = (no < 2 || !showUI) ? InvokeCommandMask.CMIC_MASK_FLAG_NO_UI : 0;
                    cmi.hwnd = hwnd;
                    cmi.lpVerb = Win32.MAKEINTRESOURCE(res - 1);
                    cmi.lpParameters = Win32.NULL;
                    cmi.lpDirectory = Win32.NULL;
                    cmi.nShow = Win32.SW_SHOWNORMAL;
                    cmi.dwHotKey = 0;
                    cmi.hIcon = Win32.NULL;
                    if (Win32.SUCCEEDED(obj.InvokeCommand((IntPtr)(&cmi))))
                        return true;
                }
            }
            finally
            {
                if (obj != null)
                {
                    ReleaseComObject(obj);
                    obj = null;
                }

                if (menu != IntPtr.Zero)
                {
                    Win32.DestroyMenu(menu);
                    menu = IntPtr.Zero;
                }
            }

            return false;
        }

        internal static int PIDLCompare(IShellFolder desktop, IntPtr pidl1, IntPtr pidl2)
        {
            if (pidl1 == Win32.NULL && pidl2 == Win32.NULL)
                return 0;

            if (pidl1 == Win32.NULL || pidl2 == Win32.NULL)
                return pidl1 == Win32.NULL ? -1 : 1;
            return (short)Win32.HRESULT_CODE(desktop.CompareIDs(0, pidl1, pidl2));
        }

        internal static IntPtr HBitmapFromResource(String resource)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            System.IO.Stream stream = assembly.GetManifestResourceStream(resource);
            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(stream);
            stream.Close();
            #pragma warning disable CA1416 // This call site is reachable on all platforms. 'Bitmap.GetHbitmap()' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            IntPtr hBitmap = bm.GetHbitmap();
            #pragma warning restore CA1416 // This call site is reachable on all platforms. 'Bitmap.GetHbitmap()' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            bm.Dispose();
            return hBitmap;
        }

        internal static IntPtr HIconFromResource(String resource)
        {            
            Assembly assembly = Assembly.GetExecutingAssembly();
            System.IO.Stream stream = assembly.GetManifestResourceStream(resource);
            System.Drawing.Icon icon = new System.Drawing.Icon(stream);
            stream.Close();
            IntPtr retIcon = Win32.CopyIcon(icon.Handle, 0, 0);
            icon.Dispose();
            return retIcon;
        }

        internal static SIZE GetIconSize(IntPtr icon)
        {
            ICONINFO iconInfo = new ICONINFO();
            Win32.GetIconInfo(icon, ref iconInfo);

            BITMAP bm = new BITMAP();
            if (iconInfo.hbmColor != Win32.NULL)
                Win32.GetObject(iconInfo.hbmColor, bm.Size, ref bm);
            else if (iconInfo.hbmMask != Win32.NULL)
                Win32.GetObject(iconInfo.hbmMask, bm.Size, ref bm);

            if (iconInfo.hbmColor != Win32.NULL)
                Win32.DeleteObject(iconInfo.hbmColor);

            if (iconInfo.hbmMask != Win32.NULL)
                Win32.DeleteObject(iconInfo.hbmMask);

            return new SIZE(bm.bmWidth, bm.bmHeight);
        }

        internal static void FillSolidRect(IntPtr hdc, ref RECT rect, uint clr)
        {
            Win32.SetBkColor(hdc, (int)clr);
            Win32.ExtTextOut(hdc, 0, 0, Win32.ETO_OPAQUE, ref rect, null, 0, Win32.NULL);
        }

        internal static void FillSolidRect(IntPtr hdc, int x1, int y1, int x2, int y2, uint clr)
        {
            RECT rect = new RECT(x1, y1, x2, y2);
            FillSolidRect(hdc, ref rect, clr);
        }

        internal static System.Drawing.Icon IconFromHICON(IntPtr hIcon)
        {
            System.Drawing.Icon sIcon = System.Drawing.Icon.FromHandle(hIcon);
            System.Drawing.Icon tIcon = (System.Drawing.Icon)sIcon.Clone();
            sIcon.Dispose();
            Win32.DestroyIcon(hIcon);
            return tIcon;
        }

        internal unsafe static String CaptionFromMenuCmdID(IntPtr menu, int cmdID)
        {
            int totItemCount = Win32.GetMenuItemCount(menu);
            String s = String.Empty;
            for (int i = 0; i < totItemCount; i++)
            {
                IntPtr sub = Win32.GetSubMenu(menu, i);
                if (sub != IntPtr.Zero)
                {
                    s = CaptionFromMenuCmdID(sub, cmdID);
                    if (s != "wajaek")
                        return s;
                }
                if (Win32.GetMenuItemID(menu, i) == cmdID)
                {
                    byte* buff = stackalloc byte[1000];
                    Win32.GetMenuString(menu, i, (IntPtr)buff, 300, Win32.MF_BYPOSITION);
                    s = Marshal.PtrToStringAuto((IntPtr)buff);
                    return s;
                }
            }
            return "wajaek";
        }

        internal static int GetIcons(IntPtr lpifq)
        {
            int flags = Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_PIDL | Win32.SHGFI_SMALLICON;
            SHFILEINFO info = new SHFILEINFO();
            Win32.SHGetFileInfo(lpifq, 0, ref info, SHFILEINFO.Size, flags);
            return info.iIcon;
        }

        internal static void GetDesktopDisplayName(IntPtr path)
        {
            IntPtr idl = Win32.NULL;
            Win32.SHGetSpecialFolderLocation(Win32.NULL, 0, ref idl);
            int flags = Win32.SHGFI_DISPLAYNAME | Win32.SHGFI_PIDL;
            SHFILEINFO info = new SHFILEINFO();
            Win32.SHGetFileInfo(idl, 0, ref info, SHFILEINFO.Size, flags);
            Win32.lstrcpy(path, info.szDisplayName);

            Marshal.FreeCoTaskMem(idl);
        }

        internal static bool IsPidlDesktop(IntPtr pidl)
        {
            IntPtr idl = Win32.NULL;
            if (Win32.SHGetSpecialFolderLocation(Win32.NULL, 0, ref idl) == Win32.S_OK)
            {
                bool ret = (TotalSize(pidl) == TotalSize(idl) && CompareMemory(pidl, idl, TotalSize(idl)));
                Marshal.FreeCoTaskMem(idl);
                return ret;
            }
            return false;
        }

        internal static void GetDisplayNameFromPIDL(IntPtr lpifq, DisplayNameFlags dsf, IntPtr text, IMalloc lpMalloc)
        {
            if (lpifq == Win32.NULL)
            {
                if ((dsf & DisplayNameFlags.ForParsing) != 0)
                    SHGetDesktopPath(text, IntPtr.Zero);
                else
                    GetDesktopDisplayName(text);
                return;
            }

            IShellFolder lpsf = null;
            IntPtr lpi = Win32.NULL;

            lpsf = ExtractFolder(ref lpi, lpifq);
            if (lpsf != null)
            {
                GetName(lpsf, lpi, dsf, text, lpMalloc);
                lpsf = null;
            }

        }

        internal static IntPtr GetIconFromExt(String extension)
        {
            int flags = Win32.SHGFI_USEFILEATTRIBUTES | Win32.SHGFI_ICON | Win32.SHGFI_SMALLICON;
            int dwAttributes = Win32.FILE_ATTRIBUTE_NORMAL;
            SHFILEINFO info = new SHFILEINFO();

            Win32.SHGetFileInfo(extension, dwAttributes, ref info, SHFILEINFO.Size, flags);
            return info.hIcon;
        }

        internal static int GetComCtl32Version()
        {
            try
            {
                DLLVERSIONINFO info = new DLLVERSIONINFO();
                info.cbSize = Marshal.SizeOf<DLLVERSIONINFO>(info);
                if (Win32.SUCCEEDED(Win32.DllGetVersion(ref info)))
                {
                    return Win32.MAKELONG((ushort)info.dwMinorVersion, (ushort)info.dwMajorVersion);
                }

            }
            catch
            {
            }

            return 0;
        }

        internal static int GetShell32Version()
        {
            try
            {
                DLLVERSIONINFO info = new DLLVERSIONINFO();
                info.cbSize = Marshal.SizeOf<DLLVERSIONINFO>(info);
                if (Win32.SUCCEEDED(Win32.DllGetVersion_Shell32(ref info)))
                {
                    return Win32.MAKELONG((ushort)info.dwMinorVersion, (ushort)info.dwMajorVersion);
                }

            }
            catch
            {
            }

            return 0;
        }

        internal static void ShellExecute(String cmd)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(cmd);
            startInfo.UseShellExecute = true;
            startInfo.Verb = "open";
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;

            System.Diagnostics.Process.Start(startInfo);
        }

        internal static void OpenURL(String url)
        {
            System.Diagnostics.Process.Start("iexplore.exe", url);
        }

        internal unsafe static String GetShortcutTarget(IShellFolder lpsf, IntPtr lpi)
        {
            String shellPath = null;
            IntPtr p = IntPtr.Zero;
            lpsf.GetUIObjectOf(IntPtr.Zero, 1, &lpi, ref Win32.IID_IShellLinkA, IntPtr.Zero, &p);
            if (p != IntPtr.Zero)
            {
                IShellLinkA link = Marshal.GetObjectForIUnknown(p) as IShellLinkA;
                if (link != null)
                {
                    byte* str = stackalloc byte[1000];
                    IntPtr pidl = IntPtr.Zero;
                    link.GetIDList(ref pidl);
                    IShellFolder linkParentFolder = ExtractFolder(ref lpi, pidl);
                    IMalloc iMalloc_ = Win32.GetIMalloc();
                    GetName(linkParentFolder, lpi, DisplayNameFlags.ForParsing, (IntPtr)str, iMalloc_);
                    iMalloc_.Free(pidl);
                    ReleaseComObject(iMalloc_);
                    iMalloc_ = null;
                    ReleaseComObject(linkParentFolder);
                    ReleaseComObject(link);
                    link = null;
                    shellPath = Marshal.PtrToStringAuto((IntPtr)str);
                }
                Marshal.Release(p);
            }
            
            return shellPath;
        }

        private static IntPtr ResizeBitmap(IntPtr hBmpSrc, SIZE szDst)
        {
            IntPtr bmpDst = Win32.NULL;
            IntPtr dc1 = Win32.CreateCompatibleDC(IntPtr.Zero);
            Win32.SelectObject(dc1, hBmpSrc);
            bmpDst = Win32.CreateCompatibleBitmap(dc1, szDst.cx, szDst.cy);
            IntPtr dc2 = Win32.CreateCompatibleDC(IntPtr.Zero);
            Win32.SelectObject(dc2, bmpDst);

            BITMAP bm = new BITMAP();
            Win32.GetObject(hBmpSrc, bm.Size, ref bm);

            Win32.SetStretchBltMode(dc2, 3);
            Win32.StretchBlt(dc2, 0, 0, szDst.cx, szDst.cy, dc1, 0, 0, bm.bmWidth, bm.bmHeight, Win32.SRCCOPY);

            Win32.SelectObject(dc1, Win32.NULL);
            Win32.SelectObject(dc2, Win32.NULL);

            Win32.DeleteDC(dc1);
            Win32.DeleteDC(dc2);

            return bmpDst;
        }

        internal static IntPtr IconFromBitmap(IntPtr hBmp, int tClr, SIZE sz)
        {
            BITMAP bm = new BITMAP();
            Win32.GetObject(hBmp, bm.Size, ref bm);

            if (sz.cx == 0 || sz.cy == 0)
            {
                sz.cx = bm.bmWidth;
                sz.cy = bm.bmHeight;
            }

            IntPtr bmp = Win32.NULL;

            if (sz.cx != bm.bmWidth || sz.cy != bm.bmHeight)
                bmp = ResizeBitmap(hBmp, sz);
            else
                bmp = Win32.CopyImage(hBmp, Win32.IMAGE_BITMAP, 0, 0, 0);

            IntPtr maskbmp = Win32.CreateBitmap(sz.cx, sz.cy, 1, 1, Win32.NULL);

            // Create DCs
            IntPtr dc1 = Win32.CreateCompatibleDC(Win32.NULL);
            IntPtr bmpOld1 = Win32.SelectObject(dc1, maskbmp);

            IntPtr dc2 = Win32.CreateCompatibleDC(Win32.NULL);
            IntPtr bmpOld2 = Win32.SelectObject(dc2, bmp);

            Win32.SetBkColor(dc2, tClr);
            Win32.BitBlt(dc1, 0, 0, sz.cx, sz.cy, dc2, 0, 0, Win32.SRCCOPY);
            Win32.BitBlt(dc2, 0, 0, sz.cx, sz.cy, dc1, 0, 0, Win32.SRCINVERT);

            if (bmpOld1 != IntPtr.Zero) Win32.SelectObject(dc1, bmpOld1);
            if (bmpOld2 != IntPtr.Zero) Win32.SelectObject(dc2, bmpOld2);

            ICONINFO ii = new ICONINFO();
            ii.fIcon = 1;
            ii.hbmColor = bmp;
            ii.hbmMask = maskbmp;
            IntPtr hIcon = Win32.CreateIconIndirect(ref ii);
            // Cleanup
            Win32.DeleteObject(bmp);
            Win32.DeleteObject(maskbmp);
            Win32.DeleteDC(dc1);
            Win32.DeleteDC(dc2);

            return hIcon;
        }

        internal static IntPtr IconFromBitmap(IntPtr hBmp)
        {
            int tClr = Win32.RGB(255, 0, 0);
            SIZE sz = new SIZE();

            BITMAP bm = new BITMAP();
            Win32.GetObject(hBmp, bm.Size, ref bm);
            sz.cx = bm.bmWidth;
            sz.cy = bm.bmHeight;

            IntPtr bmp = Win32.NULL;

            bmp = Win32.CopyImage(hBmp, Win32.IMAGE_BITMAP, 0, 0, 0);

            IntPtr maskbmp = Win32.CreateBitmap(sz.cx, sz.cy, 1, 1, Win32.NULL);


            // Create DCs
            IntPtr dc1 = Win32.CreateCompatibleDC(Win32.NULL);
            IntPtr bmpOld1 = Win32.SelectObject(dc1, maskbmp);

            IntPtr dc2 = Win32.CreateCompatibleDC(Win32.NULL);
            IntPtr bmpOld2 = Win32.SelectObject(dc2, bmp);


            FillSolidRect(dc1, 0, 0, sz.cx, sz.cy, (uint)tClr);

            Win32.SetBkColor(dc2, tClr);
            Win32.BitBlt(dc1, 0, 0, sz.cx, sz.cy, dc2, 0, 0, Win32.SRCCOPY);
            Win32.BitBlt(dc2, 0, 0, sz.cx, sz.cy, dc1, 0, 0, Win32.SRCINVERT);

            if (bmpOld1 != IntPtr.Zero) Win32.SelectObject(dc1, bmpOld1);
            if (bmpOld2 != IntPtr.Zero) Win32.SelectObject(dc2, bmpOld2);


            ICONINFO ii = new ICONINFO();
            ii.fIcon = 1;
            ii.hbmColor = bmp;
            ii.hbmMask = maskbmp;
            IntPtr hIcon = Win32.CreateIconIndirect(ref ii);
            // Cleanup
            Win32.DeleteObject(bmp);
            Win32.DeleteObject(maskbmp);
            Win32.DeleteDC(dc1);
            Win32.DeleteDC(dc2);
            return hIcon;
        }


        internal static int AddTransparentImage(IntPtr iml)
        {
            int cx = 0, cy = 0;
            Win32.ImageList_GetIconSize(iml, ref cx, ref cy);
            int cnt = Win32.ImageList_GetImageCount(iml);
            IntPtr hIcon1 = Win32.ImageList_GetIcon(iml, cnt - 1, 0);
            ICONINFO ii = new ICONINFO();
            Win32.GetIconInfo(hIcon1, ref ii);
            IntPtr hIcon = Helper.IconFromBitmap(ii.hbmColor);
            Win32.DeleteObject(ii.hbmColor);
            Win32.DeleteObject(ii.hbmMask);
            Win32.DestroyIcon(hIcon1);

            int index = Win32.ImageList_AddIcon(iml, hIcon);
            Win32.DestroyIcon(hIcon);
            return index;

        }

        internal static void SetMenuItemtext(IntPtr hMenu, int menuitemID, string text)
        {
            IntPtr ptr = Marshal.StringToCoTaskMemAuto(text);
            MENUITEMINFO info = new MENUITEMINFO();
            info.cbSize = Marshal.SizeOf<MENUITEMINFO>(info);
            info.fMask = 64;
            info.dwTypeData = ptr;
            Win32.SetMenuItemInfo(hMenu, menuitemID, Win32.FALSE, ref info);
            Marshal.FreeCoTaskMem(ptr);
        }

        internal static String GetInstallDir()
        {
            String installDir = null;

            Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\DrabeTor\\FileViewWPF2012");
            try
            {
                installDir= key.GetValue("InstallDir") as String;
            }
            catch
            {
            }
            if (key != null)
                key.Close();
            return installDir;
        }

        internal static String VariantToString(ref VARIANT var)
        {
            // string array
            if (var.vt == (VarType.VT_BSTR | VarType.VT_ARRAY))
                return BSTRArrayToString(ref var);

            String s=null;
            if (var.vt != VarType.VT_BSTR)
            {
                // do necessary conversion....
                VARIANT var1 = new VARIANT();
                Win32.VariantInit(ref var1);
                if (Win32.VariantChangeType(ref var1, ref var, 0, VarType.VT_BSTR) == Win32.S_OK)
                {
                    s = Marshal.PtrToStringBSTR(var1.data1);
                    Win32.VariantClear(ref var1);
                }
            }
            else
                s = Marshal.PtrToStringBSTR(var.data1);

            Win32.VariantClear(ref var);
            return s;
        }

        unsafe internal static String BSTRArrayToString(ref VARIANT var)
        {
            String s = String.Empty;
            IntPtr* pv;
            Win32.SafeArrayAccessData(var.data1, &pv);
            int lbound, ubound;
            Win32.SafeArrayGetLBound(var.data1, Win32.SAFEARRAY_FIRST_DIMENSION, &lbound);
            Win32.SafeArrayGetUBound(var.data1, Win32.SAFEARRAY_FIRST_DIMENSION, &ubound);
            int cnt = ubound - lbound + 1;
            for (int i = 0; i < cnt; i++)
            { 
                String s1 = Marshal.PtrToStringBSTR(pv[i]);
                s += s1;
                if (i < cnt - 1)
                    s += ", ";
            }

            Win32.SafeArrayUnaccessData(var.data1);
            Win32.VariantClear(ref var);
            return s;
        }

        unsafe internal static int BindToObject(IShellFolder desktop, IntPtr pidl, [In] IntPtr pbc, [In] ref Guid riid, out IShellFolder lpsf)
        {
            lpsf = null;
            int hr = 0;
            try
            {
                IntPtr ret;
                hr = desktop.BindToObject(pidl, IntPtr.Zero, ref Win32.IID_IShellFolder, &ret);
                if (Win32.SUCCEEDED(hr) && ret != IntPtr.Zero)
                {
                    object o = Marshal.GetObjectForIUnknown(ret);
                    Marshal.Release(ret);
                    lpsf = o as IShellFolder;
                    if(lpsf == null)
                        lpsf = new ShellFolderImpl(o);
                }
            }
            catch
            {

            }
            return hr;
        }

        internal static void ReleaseComObject(Object o)
        {
            try
            {
                if(!o.GetType().Name.EndsWith("Impl"))
                    Marshal.ReleaseComObject(o);
            }
            catch
            {
            }
        }

    }
}
