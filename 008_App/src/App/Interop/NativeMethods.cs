/*
 * The Windows API functions, constants and helpers that the shell components call. Declared here
 * in App.Interop (and, through the derived class, in LogicNP.ShellObjects) so that the name does
 * not meet the framework's internal System.Windows.Forms.NativeMethods.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace App.Interop
{
	internal class NativeMethods
	{
		internal static readonly IntPtr NullHandle = IntPtr.Zero;
		internal static readonly IntPtr NullPointer = IntPtr.Zero;
		internal static readonly IntPtr HwndTopmost = new IntPtr(-1);

		// E_NOTIMPL, E_FAIL and E_PENDING as returned by the preview and thumbnail interfaces.
		internal const int SystemIdMinimum = unchecked((int)0x80004001);
		internal const int SystemIdBase = unchecked((int)0x80004005);
		internal const int SpecialWindowId = unchecked((int)0x8000000A);

		internal static readonly IntPtr DragCursorId = new IntPtr(32646);	// IDC_SIZEALL

		// FMTID_Intshcut, CLSID_ProgressDialog, IID_IProgressDialog, IID_IExtractImage.
		internal static Guid ComGuidB = new Guid("000214A0-0000-0000-C000-000000000046");
		internal static Guid ComGuidE = new Guid("F8383852-FCD3-11d1-A6B9-006097DF5BD4");
		internal static Guid ComGuidC = new Guid("EBBC7C04-315E-11d2-B62F-006097DF5BD4");
		internal static Guid ComGuidF = new Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1");

		internal static bool IsUnicodeSystem { get { return Marshal.SystemDefaultCharSize == 2; } }
		// SHARD_PATHW or SHARD_PATHA, TB_GETBUTTONTEXTW or TB_GETBUTTONTEXTA.
		internal static uint CharSizeFlag { get { return IsUnicodeSystem ? 3u : 2u; } }
		internal static int CharSizeOffset { get { return IsUnicodeSystem ? 0x44B : 0x42D; } }
		internal static bool IsCommonControls6Loaded { get { return Application.RenderWithVisualStyles; } }

		internal static bool Succeeded(int hr) { return hr >= 0; }
		internal static bool IsNonNegative(int hr) { return hr >= 0; }
		internal static int RGB(int r, int g, int b) { return (r & 0xFF) | ((g & 0xFF) << 8) | ((b & 0xFF) << 16); }
		internal static int ColorToWin32(int r, int g, int b) { return RGB(r, g, b); }
		internal static IntPtr OffsetPointer(IntPtr p, int bytes) { return new IntPtr(p.ToInt64() + bytes); }

		internal static void LStrCpy(IntPtr target, string text)
		{
			byte[] bytes = IsUnicodeSystem ? Encoding.Unicode.GetBytes(text + "\0") : Encoding.UTF8.GetBytes(text + "\0");
			Marshal.Copy(bytes, 0, target, bytes.Length);
		}

		internal static void CopyTextString(string text, IntPtr target, int capacity)
		{
			byte[] bytes = IsUnicodeSystem ? Encoding.Unicode.GetBytes(text) : Encoding.UTF8.GetBytes(text);
			int count = Math.Min(bytes.Length, (capacity - 1) * Marshal.SystemDefaultCharSize);
			Marshal.Copy(bytes, 0, target, count);
			for (int i = 0; i < Marshal.SystemDefaultCharSize; i++)
				Marshal.WriteByte(target, count + i, 0);
		}

		// Mono's NativeWindow.DestroyHandle takes every window for a control's and fails on the
		// others: the window is let go first, then destroyed.
		internal static void DestroyNativeWindow(NativeWindow window)
		{
			IntPtr handle = window.Handle;
			window.ReleaseHandle();
			DestroyWindow(handle);
		}

		internal static IMemoryAllocator GetShellMalloc()
		{
			IMemoryAllocator allocator;
			SHGetMalloc(out allocator);
			return allocator;
		}

		internal static IShellFolderNative GetDesktopFolder()
		{
			IShellFolderNative folder;
			SHGetDesktopFolder(out folder);
			return folder;
		}


		internal delegate bool EnumDesktopProc(IntPtr hwnd, IntPtr lParam);

		[DllImport("shell32.dll")]
		internal static extern int SHGetMalloc(out IMemoryAllocator allocator);
		[DllImport("shell32.dll")]
		internal static extern int SHGetDesktopFolder(out IShellFolderNative folder);
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern int SHGetPathFromIDList(IntPtr pidl, IntPtr path);
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern int SHFileOperation(ref ClassDescriptor operation);
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern int Shell_NotifyIcon(int message, ref NotifyIconData data);
		[DllImport("shell32.dll")]
		internal static extern IntPtr SHAppBarMessage(int message, ref MonitorInfo data);
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern void SHAddToRecentDocs(uint flags, string path);
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern int PickIconDlg(IntPtr owner, IntPtr path, int capacity, ref uint index);
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr ExtractIcon(IntPtr instance, IntPtr path, uint index);

		[DllImport("ole32.dll")]
		internal static extern int CoCreateInstance(ref Guid clsid, IntPtr outer, int context, ref Guid iid, ref IntPtr result);
		[DllImport("ole32.dll")]
		internal static extern int PropVariantClear(IntPtr variant);

		[DllImport("kernel32.dll")]
		internal static extern int GetTickCount();
		[DllImport("kernel32.dll")]
		internal static extern bool CloseHandle(IntPtr handle);
		[DllImport("kernel32.dll")]
		internal static extern IntPtr OpenProcess(int access, int inherit, uint processId);
		[DllImport("kernel32.dll")]
		internal static extern bool ReadProcessMemory(IntPtr process, IntPtr address, IntPtr buffer, UIntPtr size, IntPtr read);
		[DllImport("kernel32.dll")]
		internal static extern IntPtr VirtualAllocEx(IntPtr process, IntPtr address, UIntPtr size, int type, int protect);
		[DllImport("kernel32.dll")]
		internal static extern bool VirtualFreeEx(IntPtr process, IntPtr address, UIntPtr size, uint type);
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr LoadLibraryEx(string name, IntPtr file, uint flags);

		[DllImport("user32.dll")]
		internal static extern int GetLastInputInfo(ref UintPair info);
		[DllImport("user32.dll")]
		internal static extern IntPtr SetTimer(IntPtr hwnd, IntPtr id, int interval, IntPtr proc);
		[DllImport("user32.dll")]
		internal static extern int KillTimer(IntPtr hwnd, IntPtr id);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr FindWindow(string className, string caption);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after, string className, string caption);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref HandleRecord lParam);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetClassName(IntPtr hwnd, StringBuilder name, int capacity);
		[DllImport("user32.dll")]
		internal static extern int GetWindowRect(IntPtr hwnd, ref CaptureArea rect);
		[DllImport("user32.dll")]
		internal static extern int GetClientRect(IntPtr hwnd, ref CaptureArea rect);
		[DllImport("user32.dll")]
		internal static extern int ClientToScreen(IntPtr hwnd, ref CoordinatePair point);
		[DllImport("user32.dll")]
		internal static extern int GetWindowPlacement(IntPtr hwnd, ref GeometryRecord placement);
		[DllImport("user32.dll")]
		internal static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);
		[DllImport("user32.dll")]
		internal static extern int EnumChildWindows(IntPtr parent, WindowProcHandler proc, ref CaptureArea rect);
		[DllImport("user32.dll")]
		internal static extern bool EnumDesktopWindows(IntPtr desktop, EnumDesktopProc proc, IntPtr lParam);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr OpenDesktop(string name, int flags, bool inherit, uint access);
		[DllImport("user32.dll")]
		internal static extern bool CloseDesktop(IntPtr desktop);
		[DllImport("user32.dll")]
		internal static extern bool IsWindowVisible(IntPtr hwnd);
		[DllImport("user32.dll")]
		internal static extern int IsWindow(IntPtr hwnd);
		[DllImport("user32.dll")]
		internal static extern bool ShowWindow(IntPtr hwnd, int command);
		[DllImport("user32.dll")]
		internal static extern int BringWindowToTop(IntPtr hwnd);
		[DllImport("user32.dll")]
		internal static extern bool SetForegroundWindow(IntPtr hwnd);
		[DllImport("user32.dll")]
		internal static extern IntPtr GetForegroundWindow();
		[DllImport("user32.dll")]
		internal static extern IntPtr SetActiveWindow(IntPtr hwnd);
		[DllImport("user32.dll")]
		internal static extern IntPtr GetFocus();
		[DllImport("user32.dll")]
		internal static extern IntPtr GetDesktopWindow();
		[DllImport("user32.dll")]
		internal static extern bool DestroyWindow(IntPtr hwnd);
		[DllImport("user32.dll")]
		internal static extern IntPtr SetParent(IntPtr child, IntPtr parent);
		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		internal static extern IntPtr GetWindowLongAuto(IntPtr hwnd, int index);
		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		internal static extern IntPtr SetWindowLongAuto(IntPtr hwnd, int index, IntPtr value);
		[DllImport("user32.dll")]
		internal static extern int RedrawWindow(IntPtr hwnd, IntPtr rect, IntPtr region, int flags);
		[DllImport("user32.dll")]
		internal static extern int DrawAnimatedRects(IntPtr hwnd, int animation, ref CaptureArea from, ref CaptureArea to);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SystemParametersInfo(int action, int param, ref CaptureArea value, int flags);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SystemParametersInfo(int action, int param, ref int value, int flags);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SystemParametersInfo(int action, int param, ref AppBarData value, int flags);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SystemParametersInfo(int action, int param, string value, int flags);
		[DllImport("user32.dll")]
		internal static extern int GetSysColor(int index);
		[DllImport("user32.dll")]
		internal static extern IntPtr LoadCursor(IntPtr instance, IntPtr id);
		[DllImport("user32.dll")]
		internal static extern IntPtr CopyImage(IntPtr image, int type, int width, int height, int flags);
		[DllImport("user32.dll")]
		internal static extern IntPtr CreateIconIndirect(ref BlendFunction info);
		[DllImport("user32.dll")]
		internal static extern IntPtr GetDC(IntPtr hwnd);
		[DllImport("user32.dll")]
		internal static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
		[DllImport("user32.dll")]
		internal static extern IntPtr BeginPaint(IntPtr hwnd, ref WindowSettings paint);
		[DllImport("user32.dll")]
		internal static extern bool EndPaint(IntPtr hwnd, ref WindowSettings paint);

		[DllImport("gdi32.dll")]
		internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);
		[DllImport("gdi32.dll")]
		internal static extern bool DeleteDC(IntPtr hdc);
		[DllImport("gdi32.dll")]
		internal static extern int DeleteObject(IntPtr handle);
		[DllImport("gdi32.dll")]
		internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr handle);
		[DllImport("gdi32.dll")]
		internal static extern IntPtr CreateBitmap(int width, int height, int planes, int bitCount, IntPtr bits);
		[DllImport("gdi32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetObject(IntPtr handle, int size, ref BitmapInfo info);
		[DllImport("gdi32.dll")]
		internal static extern int SetBkColor(IntPtr hdc, int color);
		[DllImport("gdi32.dll")]
		internal static extern int SetTextColor(IntPtr hdc, int color);
		[DllImport("gdi32.dll")]
		internal static extern bool BitBlt(IntPtr hdc, int x, int y, int width, int height, IntPtr source, int sourceX, int sourceY, int rop);
		[DllImport("gdi32.dll")]
		internal static extern bool StretchBlt(IntPtr hdc, int x, int y, int width, int height, IntPtr source, int sourceX, int sourceY, int sourceWidth, int sourceHeight, int rop);
	}
}

namespace LogicNP.ShellObjects
{
	internal class NativeMethods : App.Interop.NativeMethods
	{
	}
}
