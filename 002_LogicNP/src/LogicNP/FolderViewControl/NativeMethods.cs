// The native layer as the folder tree's 002 files name it: Win32, whose P/Invokes, constants and
// helpers those files read here under other names.
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FolderViewControl
{
	internal class NativeMethods : Win32
	{
		internal static IntPtr NullHandle = NULL;
		internal static IntPtr NullPtr = NULL;
		internal static IntPtr InvalidItem = NULL;
		internal static IntPtr OuterUnknown = NULL;
		internal static IntPtr EmptyPidl = NULL;

		internal static Guid ItemInterfaceId = IID_IShellItem;
		internal static Guid LibraryClassId = CLSID_ShellLibrary;
		internal static Guid LibraryInterfaceId = IID_IShellLibrary;
		internal static Guid DropTargetInterfaceId = IID_IDropTarget;
		internal static Guid ShellFolderGuid = IID_IShellFolder;
		internal static IntPtr EmptyBindContext = NULL;
		internal static Guid ShellObjectClsid = CLSID_DragDropHelper;
		internal static Guid ShellObjectIid = IID_IUnknown;
		internal static readonly Guid ExpectedFolderClassId = CLSID_MobileDevice;

		internal static int DATA_E_FORMATETC = DV_E_FORMATETC;
		internal static int ChangeNotifyInterrupt = SHCNE_INTERRUPT;
		internal const int ChangeNotifyNewDelivery = 0x8000; // SHCNRF_NewDelivery
		internal const ChildrenType DefaultEnumFlags = ChildrenType.Folders | ChildrenType.NonFolders | ChildrenType.Hidden;

		/// <summary>
		/// The shell allocator that FolderView takes when its window is made.
		/// </summary>
		internal static IMalloc Malloc;

		/// <summary>
		/// Tri-state caches (-1 = not asked yet) of the visual-styles and comctl32 6 on Vista
		/// checks, kept in Win32's fields.
		/// </summary>
		internal static int ShellFeatureState
		{
			get { return visualStylesEnabled; }
			set { visualStylesEnabled = value; }
		}

		internal static int IconHandlerState
		{
			get { return isComctl6Vista; }
			set { isComctl6Vista = value; }
		}

		internal static bool QueryShellFeature()
		{
			return IS_WINXP_OR_HIGHER() && IsAppThemed() && IsThemeActive();
		}

		internal static bool QueryIconHandler()
		{
			return IsVistaOrHigher && Helper.GetComCtl32Version() >= PACKVERSION(6, 0);
		}

		internal static bool Succeeded(int hr) { return SUCCEEDED(hr); }
		internal static bool Failed(int hr) { return FAILED(hr); }
		/// <summary>
		/// The code part of an HRESULT as a signed value, so that a CompareIDs result below zero
		/// stays below zero.
		/// </summary>
		internal static int HResultCode(int hr) { return (short)HRESULT_CODE(hr); }
		internal static bool IsVistaOrLater() { return IsVistaOrHigher; }
		internal static bool IsWindowsXPOrLater() { return IS_WINXP_OR_HIGHER(); }
		internal static bool SupportsCompressedFolders() { return IS_WINXP_OR_HIGHER(); }
		internal static bool IsShellAvailable() { return IS_WIN2000_OR_HIGHER(); }
		internal static bool GetMessagePosition() { return IS_WIN2000_OR_HIGHER(); }
		internal static bool GetOwnerWindow() { return IS_WIN2000_OR_HIGHER(); }
		internal static IMalloc GetMalloc() { return GetIMalloc(); }
		internal static IShellFolder GetDesktopFolder() { return GetSHDesktop(); }
		internal static IntPtr GetImageListIcon(IntPtr hi, IntPtr himl, int i) { return ImageList_ExtractIcon(hi, himl, i); }
		internal static IntPtr CopyIconHandle(IntPtr hIcon, int cx, int cy) { return CopyIcon(hIcon, cx, cy); }
		internal static int IndexToStateImageMask(int i) { return INDEXTOSTATEIMAGEMASK(i); }
		internal static int IndexToOverlayMask(int i) { return INDEXTOOVERLAYMASK(i); }
		internal static IntPtr IncreasePointer(IntPtr ptr, int amount) { return AdvancePtr(ptr, amount); }
		internal static void CopyStringToBuffer(string str, IntPtr mem, int cch) { StringCopyToUnmanagedMem(str, mem, cch); }
		internal static void CopyAnsiString(IntPtr mem, string str, int cch) { StringCopyToUnmanagedMemA(str, mem, cch); }
		internal static void Copy(IntPtr pdst, char[] psrc, int cb) { CopyMemoryW(pdst, psrc, cb); }
		internal static void Copy(IntPtr pdst, string psrc, int cb) { CopyMemoryW(pdst, psrc, cb); }
		internal static void memcpy(IntPtr pdst, byte[] psrc, int cb) { CopyMemory(pdst, psrc, cb); }
		internal static int WideCharToMultiByteEx(int codePage, int flags, string wideStr, int chars, byte[] outBytes, int outSize, IntPtr defaultChar, IntPtr usedDefault) { return WideCharToMultiByte(codePage, flags, wideStr, chars, outBytes, outSize, defaultChar, usedDefault); }
		internal static int GetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, ref IntPtr ppidl) { return SHGetSpecialFolderLocation(hwndOwner, nFolder, ref ppidl); }
		internal static IntPtr GetFileInfo(IntPtr pidl, int attributes, ref SHFILEINFO psfi, int cbFileInfo, int flags) { return SHGetFileInfo(pidl, attributes, ref psfi, cbFileInfo, flags); }
		internal static IntPtr ImageListCreate(int cx, int cy, int flags, int cInitial, int cGrow) { return ImageList_Create(cx, cy, flags, cInitial, cGrow); }
		internal static IntPtr ImageListDestroy(IntPtr himl) { return ImageList_Destroy(himl); }
		internal static int ImageListGetIconSize(IntPtr himl, ref int cx, ref int cy) { return ImageList_GetIconSize(himl, ref cx, ref cy); }
		internal static int SetImageListBkColor(IntPtr himl, int clrBk) { return ImageList_SetBkColor(himl, clrBk); }
		internal static int CreateItemFromIdList(IntPtr pidl, ref Guid riid, out IntPtr ppv) { return SHCreateItemFromIDList(pidl, ref riid, out ppv); }
		internal static int CreateComInstance(ref Guid clsid, IntPtr pUnkOuter, int dwClsContext, ref Guid riid, ref IntPtr ppv) { return CoCreateInstance(ref clsid, pUnkOuter, dwClsContext, ref riid, ref ppv); }
		internal static int WideCharToMultiByte(string text) { return WideCharToMultiByte(CP_ACP, 0, text, text.Length, null, 0, IntPtr.Zero, IntPtr.Zero); }
		internal static int SendToWindow(IntPtr hWnd, IntPtr lpString) { return SetWindowText(hWnd, lpString); }

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int RegisterWindowMessage(string lpString);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref App.Interop.PointerRecord lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, [In] ref App.Interop.ResultRecord lParam);

		[DllImport("shell32.dll", EntryPoint = "#2", CharSet = CharSet.Auto)]
		internal static extern int SHChangeNotifyRegister(IntPtr hwnd, int fSources, int fEvents, int wMsg, int cEntries, ref App.Interop.HandlePair pfsne);

		[DllImport("user32.dll")]
		internal static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		internal static extern IntPtr UpdateWindow(IntPtr hWnd);
	}
}
