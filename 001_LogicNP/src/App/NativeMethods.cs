/*
 * Gathers the Win32 and COM entry points, numeric constants and small helpers that the rest of the
 * program uses to talk to shell, menu, GDI, image-list, clipboard, drag-drop, registry and crypto
 * APIs in DLLs such as user32, gdi32, comctl32, shell32, ole32, kernel32 and advapi32. The static
 * constructor runs once, before any member is first used. It caches the shell DLL version from
 * PidlHelper, parses the interface GUIDs from StringTable entries, and picks one value from each
 * pair of message and index codes according to Marshal.SystemDefaultCharSize. Later helpers read
 * that shared state: IsWindows5OrLater and IsWindows6OrLater compare the cached version against
 * values built with MakeLong, and CopyStringAuto chooses the ANSI or Unicode copy from the same
 * character-size test.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace App
{
	/// <summary>
	/// The attribute tells the runtime to skip the code-access security stack walk each time one of
	/// the unmanaged entry points below is called, which makes frequent calls such as SendMessage
	/// cheaper.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal class NativeMethods
	{
		/// <summary>
		/// The constants are plain compile-time values with no behaviour of their own. Many names
		/// share the same number (0, 1, 2, 16, 256 and others appear several times), so each name
		/// can be changed on its own without touching the others.
		/// </summary>
		internal const int ShowNormalOnly = 2;
		internal const int ShowMinimized = 3;
		internal const int ShowNormal = 1;
		internal const int ShowMinNoActive = 5;
		internal const int ShowMinimizedAlt = 9;
		internal const int ShowMinNoAct2 = 7;
		internal const int SrcCopyRop = 13369376;
		internal const int RopInvert = 6684742;
		internal const int ShowNoActivate1 = 1;
		internal const int ZeroFlag = 0;
		internal const int OneFlag = 1;
		internal const int TwoFlag = 2;
		internal const int SixteenFlag = 16;
		internal const int ShellExtendedFlag = 8192;
		internal const int SixteenFlag2 = 16;
		internal const int Flag2048A = 2048;
		internal const int Flag1024A = 1024;
		internal const int ZeroFlag2 = 0;
		internal const int ZeroFlag3 = 0;
		internal const int ZeroFlag4 = 0;
		internal const int OneFlag2 = 1;
		internal const int TwoFlag2 = 2;
		internal const int FourFlag = 4;
		internal const int EightFlag = 8;
		internal const int SixteenFlag3 = 16;
		internal const int ThirtyTwoFlag = 32;
		internal const int SixtyFourFlag = 64;
		internal const int OneTwentyEightFlag = 128;
		internal const int TwoFiftySixFlag = 256;
		/// <summary>
		/// These two are declared as uint rather than int. 67108864 is 1 &lt;&lt; 26, so it also
		/// fits in an int, but as a uint it can be combined with other unsigned flag words without
		/// casts.
		/// </summary>
		internal const uint SixteenUFlag = 16u;
		internal const uint SixtySevenMFlag = 67108864u;
		internal const int ThirtyTwoFlag2 = 32;
		internal const int SixtyFourFlag2 = 64;
		internal const int TwoFiftySixFlag2 = 256;
		internal const int FiveTwelveFlag = 512;
		internal const int Flag2048B = 2048;
		internal const int ZeroFlag5 = 0;
		internal const int EightFlag2 = 8;
		internal const int Flag4096A = 4096;
		internal const int ThreeFlag = 3;
		internal const int OneTwentyEightFlag2 = 128;
		/// <summary>
		/// This is a negative value kept as an int. It can therefore be passed straight to int
		/// index parameters such as the one GetWindowLongAuto takes.
		/// </summary>
		internal const int NegSixteenFlag = -16;
		internal const int Flag260 = 260;
		internal const int ThirtyTwoFlag3 = 32;
		internal const int OneFlag3 = 1;
		internal const int EightFlag3 = 8;
		internal const int TwentyFourFlag = 24;
		internal const int ZeroFlag6 = 0;
		internal const int OneFlag4 = 1;
		internal const int OneFlag5 = 1;
		internal const int ZeroFlag7 = 0;
		internal const int ZeroFlag8 = 0;
		internal const int ZeroFlag9 = 0;
		internal const int OneFlag6 = 1;
		internal const int ElevenFlag = 11;
		internal const int FourFlag2 = 4;
		internal const int TwoFiftySixFlag3 = 256;
		internal const int SixteenFlag4 = 16;
		internal const int OneFlag7 = 1;
		internal const int ZeroFlag10 = 0;
		internal const int TwoFiftySixFlag4 = 256;
		internal const int TwoFlag3 = 2;
		internal const int ZeroFlag11 = 0;
		internal const int FourFlag3 = 4;
		internal const int OneFlag8 = 1;
		internal const int FiveFlag = 5;
		internal const int OneFlag9 = 1;
		internal const int OneFlag10 = 1;
		internal const int TwoFlag4 = 2;
		internal const int FourFlag4 = 4;
		internal const int EightFlag4 = 8;
		internal const int SixteenFlag5 = 16;
		internal const int ThirtyTwoFlag4 = 32;
		internal const int OneTwentyEightFlag3 = 128;
		internal const int SixteenFlag6 = 16;
		internal const int Flag1024B = 1024;
		internal const int FourFlag5 = 4;
		internal const int Flag16384A = 16384;
		internal const int TwoFlag5 = 2;
		internal const int ZeroFlag12 = 0;
		internal const int OneFlag11 = 1;
		internal const int SixteenFlag7 = 16;
		internal const int Flag2048C = 2048;
		internal const int FiveTwelveFlag2 = 512;
		internal const int EightFlag5 = 8;
		internal const int Flag131072A = 131072;
		internal const int TwoFiftySixFlag5 = 256;
		internal const int OneFlag12 = 1;
		internal const int TwoFlag6 = 2;
		internal const int FourFlag6 = 4;
		internal const int EightFlag6 = 8;
		internal const int SixteenFlag8 = 16;
		internal const int ThirtyTwoFlag5 = 32;
		internal const int OneTwentyEightFlag4 = 128;
		internal const int TwoFiftySixFlag6 = 256;
		internal const int FiveTwelveFlag3 = 512;
		internal const int Flag1024C = 1024;
		internal const int Flag2048D = 2048;
		internal const int Flag4096B = 4096;
		internal const int Flag8192A = 8192;
		internal const int Flag16384B = 16384;
		internal const int Flag32768A = 32768;
		internal const int SixtyFourFlag3 = 64;
		internal const int FourFlag7 = 4;
		internal const int ThirtyTwoFlag6 = 32;
		/// <summary>
		/// The values from 4352 to 4417 come in close pairs. The static constructor copies one
		/// member of each pair into the MetricsIndex fields, depending on the platform character
		/// size.
		/// </summary>
		internal const int MessageCodeA = 4396;
		internal const int MessageCodeB = 4397;
		internal const int FiveTwelveFlag4 = 512;
		internal const int Flag8388608 = 8388608;
		internal const int TwoFlag7 = 2;
		internal const int FourFlag8 = 4;
		internal const int OneFlag13 = 1;
		internal const int SixteenFlag9 = 16;
		internal const int SixtyFourFlag4 = 64;
		internal const int SeventyCode = 70;
		internal const int MessageCodeC = 4352;
		internal const int MessageCodeD = 4402;
		/// <summary>
		/// MessageCodeE has the same value as MessageCodeC (4352), and that is also the literal the
		/// single-byte branch of the static constructor assigns to MetricsIndexA.
		/// </summary>
		internal const int MessageCodeE = 4352;
		internal const int MessageCodeF = 4415;
		internal const int MessageCodeG = 4365;
		internal const int MessageCodeH = 4414;
		internal const int MessageCodeI = 4364;
		/// <summary>
		/// The negative codes from -400 to -460 are also paired. For example, MetricsIndexD
		/// receives -405 (NegMessageC) when characters are one byte wide and -454 (NegMessageB)
		/// otherwise.
		/// </summary>
		internal const int NegMessageA = -400;
		internal const int NegMessageB = -454;
		internal const int NegMessageC = -405;
		internal const int NegMessageD = -458;
		internal const int NegMessageE = -409;
		internal const int NegMessageF = -450;
		internal const int NegMessageG = -401;
		internal const int NegMessageH = -451;
		internal const int NegMessageI = -402;
		internal const int NegMessageJ = -456;
		internal const int NegMessageK = -407;
		internal const int NegMessageL = -457;
		internal const int NegMessageM = -408;
		internal const int NegMessageN = -459;
		internal const int NegMessageO = -410;
		internal const int NegMessageP = -460;
		internal const int NegMessageQ = -411;
		internal const int NegMessageR = -414;
		internal const int NegMessageS = -413;
		internal const int MessageCodeJ = 4417;
		internal const int MessageCodeK = 4366;
		internal const int TwoFlag8 = 2;
		internal const int OneFlag14 = 1;
		internal const int ZeroFlag13 = 0;
		internal const int MessageCodeL = 4367;
		internal const int MessageCodeM = 4356;
		internal const int ZeroFlag14 = 0;
		internal const int NegTwo = -2;
		internal const int NegThree = -3;
		internal const int NegFive = -5;
		internal const int NegTwelve = -12;
		internal const int SevenFlag = 7;
		internal const int MessageCodeN = 4383;
		internal const int MessageCodeO = 4372;
		internal const int MessageCodeP = 4381;
		internal const int MessageCodeQ = 4382;
		internal const int MessageCodeR = 4359;
		internal const int MessageCodeS = 4353;
		internal const int MessageCodeT = 4354;
		internal const int MessageCodeU = 4362;
		internal const int MessageCodeV = 4363;
		internal const int MessageCodeW = 4391;
		internal const int MessageCodeX = 4361;
		internal const int MessageCodeY = 4373;
		internal const int MessageCodeZ = 4369;
		internal const int ZeroFlag15 = 0;
		internal const int TwoFlag9 = 2;
		internal const int MessageCodeAA = 4392;
		internal const int MessageCodeAB = 4368;
		internal const int MessageCodeAC = 4374;
		internal const int MessageCodeAD = 4379;
		internal const int MessageCodeAE = 4380;
		internal const int OneFlag15 = 1;
		internal const int TwoFlag10 = 2;
		internal const int Flag16384C = 16384;
		internal const int ZeroFlag16 = 0;
		internal const int NineFlag = 9;
		internal const int OneFlag16 = 1;
		internal const int FourFlag9 = 4;
		internal const int ThreeFlag2 = 3;
		internal const int EightFlag7 = 8;
		internal const int TwoFlag11 = 2;
		internal const int FiveFlag2 = 5;
		internal const int SixFlag = 6;
		internal const int SevenFlag2 = 7;
		internal const int OneFlag17 = 1;
		internal const int TwoFlag12 = 2;
		internal const int FourFlag10 = 4;
		internal const int EightFlag8 = 8;
		internal const int SixteenFlag10 = 16;
		internal const int ThirtyTwoFlag7 = 32;
		internal const int SixtyFourFlag5 = 64;
		internal const int OneTwentyEightFlag5 = 128;
		internal const int TwoFlag13 = 2;
		internal const int FourFlag11 = 4;
		internal const int EightFlag9 = 8;
		internal const int SixteenFlag11 = 16;
		internal const int ThirtyTwoFlag8 = 32;
		internal const int SixtyFourFlag6 = 64;
		/// <summary>
		/// Mask3840 is 0x0F00 (bits 8 to 11) and Mask61440 is 0xF000 (bits 12 to 15). A value from
		/// 0 to 15 passed through ShiftLeft8 lands inside the first mask, and through ShiftLeft12
		/// inside the second; for example, 3 &lt;&lt; 12 = 12288, which lies within 0xF000.
		/// </summary>
		internal const int Mask3840 = 3840;
		internal const int Mask61440 = 61440;
		internal const int OneTwentyEightFlag6 = 128;
		/// <summary>
		/// As an int, -16777216 has the bit pattern 0xFF000000, which covers only the top byte.
		/// </summary>
		internal const int NegMask16777216 = -16777216;
		internal const int FiveFlag3 = 5;
		internal const int EightFlag10 = 8;
		internal const int Flag1024D = 1024;
		internal const int Flag8192B = 8192;
		internal const int SeventyEightCode = 78;
		internal const int Flag32768B = 32768;
		internal const int MessageCode287 = 287;
		internal const int MessageCode279 = 279;
		internal const int MessageCode43 = 43;
		internal const int MessageCode44 = 44;
		internal const int MessageCode261 = 261;
		internal const int MessageCode123 = 123;
		internal const int MessageCode781 = 781;
		internal const int MessageCode776 = 776;
		internal const int MessageCode513 = 513;
		internal const int MessageCode514 = 514;
		internal const int MessageCode516 = 516;
		internal const int MessageCode517 = 517;
		internal const int MessageCode276 = 276;
		internal const int MessageCode277 = 277;
		internal const int MessageCode275 = 275;
		internal const int ZeroFlag17 = 0;
		internal const int OneFlag18 = 1;
		internal const int OneFlag19 = 1;
		internal const int ZeroFlag18 = 0;
		internal const int SixteenFlag12 = 16;
		internal const int SeventeenFlag = 17;
		internal const int ThirteenFlag = 13;
		internal const int OneFlag20 = 1;
		/// <summary>
		/// 1073741824 is 1 &lt;&lt; 30, the highest bit below the sign bit of an int.
		/// </summary>
		internal const int Flag1073741824 = 1073741824;
		internal const int MessageCode259 = 259;
		internal const int ZeroFlag19 = 0;
		internal const int Flag131097 = 131097;
		internal const int Flag131072B = 131072;
		internal const int OneFlag21 = 1;
		internal const int EightFlag11 = 8;
		internal const int SixteenFlag13 = 16;
		internal const int Flag1048576 = 1048576;
		internal const int FiveTwelveFlag5 = 512;
		internal const int OneFlag22 = 1;
		internal const int FourFlag12 = 4;
		internal const int SixtyFourFlag7 = 64;
		internal const int Flag16384D = 16384;
		internal const int EightFlag12 = 8;
		internal const int SixteenFlag14 = 16;
		internal const int ThirtyTwoFlag9 = 32;
		internal const int Flag32768C = 32768;
		internal const int EightFlag13 = 8;
		internal const int SixteenFlag15 = 16;
		internal const int TwoFlag14 = 2;
		internal const int ZeroFlag20 = 0;
		internal const uint Flag4096C = 4096u;
		/// <summary>
		/// The provider name is a fixed string constant; it is spelled exactly, because a provider
		/// lookup by name compares the whole string.
		/// </summary>
		internal const string CryptProviderName = "Microsoft Base Cryptographic Provider v1.0";
		internal const int ZeroFlag21 = 0;
		internal const int OneFlag23 = 1;
		internal const uint SixteenFlag16 = 16u;
		internal const uint EightFlag14 = 8u;
		/// <summary>
		/// 4026531840 is 0xF0000000, the top four bits. It is declared uint because the same bit
		/// pattern as an int would be negative.
		/// </summary>
		internal const uint HighBitsMask = 4026531840u;
		internal const int Flag32768D = 32768;
		internal const int ZeroFlag22 = 0;
		internal const int ThreeFlag3 = 3;
		internal const int Flag32771 = 32771;
		internal const int SevenFlag3 = 7;
		internal const int ZeroFlag23 = 0;
		internal const int OneFlag24 = 1;
		internal const int TwoFlag15 = 2;
		internal const int FourFlag13 = 4;
		internal const int TwoFlag16 = 2;
		internal const int OneFlag25 = 1;
		internal const int ZeroFlag24 = 0;
		internal const int OneFlag26 = 1;
		internal const int TwoFlag17 = 2;
		internal const int ZeroFlag25 = 0;
		internal const int OneFlag27 = 1;
		/// <summary>
		/// Byte255 is the largest value a byte can hold.
		/// </summary>
		internal const int Byte255 = 255;
		internal const int OneFlag28 = 1;
		internal const int FiveFlag4 = 5;
		/// <summary>
		/// IntMaxValue equals int.MaxValue.
		/// </summary>
		internal const int IntMaxValue = 2147483647;
		internal const int EightFlag15 = 8;
		internal const int TwoFlag18 = 2;
		internal const int TwoFiftySixFlag7 = 256;
		internal const int SixteenFlag17 = 16;
		internal const int FourFlag14 = 4;
		internal const int OneTwentyEightFlag7 = 128;
		internal const int Flag131072C = 131072;
		internal const int OneFlag29 = 1;
		internal const int Flag4096D = 4096;
		internal const int OneFlag30 = 1;
		internal const int OneFlag31 = 1;
		internal const int FourFlag15 = 4;
		internal const int TwoFlag19 = 2;
		internal const int SixtyFourFlag8 = 64;
		internal const int OneFlag32 = 1;
		internal const int TwoFlag20 = 2;
		internal const int FourFlag16 = 4;
		internal const int EightFlag16 = 8;
		internal const int SixteenFlag18 = 16;
		internal const int ThirtyTwoFlag10 = 32;
		internal const int OneFlag33 = 1;
		/// <summary>
		/// 65536 is 1 &lt;&lt; 16, the first value that no longer fits in 16 bits.
		/// </summary>
		internal const int Flag65536A = 65536;
		internal const int Flag65537 = 65537;
		internal const int ThirtyTwoFlag11 = 32;
		internal const int ZeroFlag26 = 0;
		internal const int FourFlag17 = 4;
		internal const int TwoFlag21 = 2;
		internal const int SixFlag2 = 6;

		/// <summary>
		/// These static fields are written only by the static constructor shown below.
		/// CachedMinusOne and CachedMinusOne2 both start at -1.
		/// </summary>
		internal static int CachedMinusOne;
		internal static int CachedMinusOne2;
		internal static int CachedIntA;
		/// <summary>
		/// This field holds the shell DLL version that the static constructor reads once from
		/// PidlHelper. The version checks compare it with MakeLong(0, major), so the major version
		/// sits in the high 16 bits: MakeLong(0, 6) is 393216.
		/// </summary>
		private static int shellDllVersion;
		internal static IntPtr ZeroPointer;
		/// <summary>
		/// These three fields are 0, 1 and 1 when Marshal.SystemDefaultCharSize is 1, and 4, 5 and
		/// 5 otherwise, so code reading them gets a value matched to the platform's character
		/// width.
		/// </summary>
		internal static int CharSizeZero;
		internal static int CharSizeOne;
		/// <summary>
		/// The three handle-sized values are -65536, -65535 and -65534. They are built with the
		/// IntPtr(int) constructor, so in a 64-bit process they are sign-extended to 64 bits.
		/// </summary>
		internal static IntPtr MinusSixtyFiveK;
		/// <summary>
		/// MetricsIndexA to MetricsIndexM each take one value from a pair of the constants above,
		/// chosen by character size in the static constructor.
		/// </summary>
		internal static int MetricsIndexA;
		internal static int MetricsIndexB;
		internal static int MetricsIndexC;
		internal static int MetricsIndexD;
		internal static int MetricsIndexE;
		internal static int MetricsIndexF;
		internal static int MetricsIndexG;
		internal static int MetricsIndexH;
		internal static int MetricsIndexI;
		internal static int MetricsIndexJ;
		internal static int MetricsIndexK;
		internal static int MetricsIndexL;
		internal static int MetricsIndexM;
		internal static IntPtr MinusSixtyFiveKB;
		internal static IntPtr MinusSixtyFiveKC;
		/// <summary>
		/// IntPtrMin wraps int.MinValue. In a 64-bit process this is the sign-extended 32-bit
		/// minimum, not the smallest possible 64-bit pointer value.
		/// </summary>
		internal static IntPtr IntPtrMin;
		/// <summary>
		/// The interface GUIDs are filled in by the static constructor. A C# static readonly field
		/// cannot be passed by ref outside the static constructor, so the fields without readonly
		/// can go straight into ref Guid parameters such as those of SHCreateItemFromIDList or
		/// CoCreateInstance, while the readonly ones must first be copied to a local.
		/// </summary>
		internal static Guid GuidIShellFolder;
		internal static Guid GuidIDataObject;
		internal static Guid GuidIDropSource;
		internal static readonly Guid GuidIDropTarget;
		internal static readonly Guid GuidIEnumFormat;
		internal static Guid GuidIPersist;
		internal static readonly Guid GuidIPersistFile;
		internal static Guid GuidIShellView;
		internal static readonly Guid GuidIShellBrowser;
		internal static Guid GuidIContextMenu;
		internal static Guid GuidIContextMenu2;
		internal static Guid GuidIContextMenu3;
		internal static readonly Guid GuidIExtractIcon;
		internal static readonly Guid GuidIShellLink;
		internal static readonly Guid GuidIDropTarget2;
		internal static readonly Guid GuidIStorage;
		internal static readonly Guid GuidIStream;
		internal static readonly Guid GuidIOleObject;
		internal static readonly Guid GuidIViewObject;
		internal static Guid GuidIDropSource2;
		internal static Guid GuidIServiceProvider;
		internal static Guid GuidIShellFolder2;
		internal static Guid GuidIPersistFolder;
		internal static Guid GuidIShellIcon;
		internal static Guid GuidIImageList;
		/// <summary>
		/// The HResult fields get negative values in the static constructor. COM treats a negative
		/// HRESULT, one with the top bit set, as a failure code.
		/// </summary>
		internal static int HResultNegA;
		internal static int CharSizeFive;
		internal static int HResultNegB;
		internal static int HResultNegC;
		internal static int HResultNegD;
		internal static int HResultNegE;
		internal static int HResultNegF;
		internal static int HResultNegG;

		/// <summary>
		/// The text is passed as a raw pointer, so the caller must supply a null-terminated buffer
		/// whose character width matches the CharSet.Auto choice: wide on Unicode systems.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SetWindowText(IntPtr hWnd, IntPtr text);

		/// <summary>
		/// With ExactSpelling the runtime looks up only the literal export name, without trying A
		/// or W suffixes. SetBkColor has no character-set variants, so this is enough.
		/// </summary>
		[DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern int SetBkColor(IntPtr hdc, int color);

		/// <summary>
		/// This import has no ExactSpelling, so CharSet.Auto lets the runtime bind the wide export
		/// on Unicode systems. The count argument is a number of characters, not bytes.
		/// </summary>
		[DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool ExtTextOut(IntPtr hdc, int x, int y, int options, ref ItemBounds rect, string text, int count, IntPtr dx);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr GetWindowDC(IntPtr hWnd);

		/// <summary>
		/// The bitmap and memory DC these functions create belong to the caller and must be freed
		/// with DeleteObject and DeleteDC.
		/// </summary>
		[DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);

		[DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr CreateCompatibleDC(IntPtr hDC);

		/// <summary>
		/// SelectObject returns the previously selected object. That object has to be put back into
		/// the DC before the DC is deleted or the selected bitmap is destroyed.
		/// </summary>
		[DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);

		[DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool DeleteDC(IntPtr hDC);

		/// <summary>
		/// A DC obtained from GetWindowDC is returned with ReleaseDC, passing the same window
		/// handle, rather than with DeleteDC.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		/// <summary>
		/// The handle that SetClipboardViewer returns is the next window in the viewer chain. It
		/// must be kept and passed back to ChangeClipboardChain when the viewer removes itself, or
		/// the chain breaks.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

		/// <summary>
		/// OpenThemeData returns IntPtr.Zero when no theme data exists for the class list. Each
		/// non-zero handle is released with CloseThemeData.
		/// </summary>
		[DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr OpenThemeData(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string classList);

		[DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
		internal static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref ItemBounds rect, IntPtr clipRect);

		[DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
		internal static extern int CloseThemeData(IntPtr hTheme);

		/// <summary>
		/// GetModuleHandle, LoadLibrary and GetProcAddress are the three calls IsThemedCore uses to
		/// check for a theme export before calling into uxtheme.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetModuleHandle(string moduleName);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr LoadLibrary(string fileName);

		/// <summary>
		/// GetProcAddress has only an ANSI export, so the procedure name is marshalled as ANSI with
		/// ExactSpelling.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi)]
		public static extern IntPtr GetProcAddress(IntPtr module, string procName);

		/// <summary>
		/// These two uxtheme calls are private and are reached only through IsThemedCore, after it
		/// has checked that the DLL and the export exist.
		/// </summary>
		[DllImport("UxTheme.dll", CharSet = CharSet.Auto)]
		private static extern bool IsAppThemed();

		/// <summary>
		/// SetWindowTheme exists only in a wide-character form, so the strings are always passed as
		/// Unicode.
		/// </summary>
		[DllImport("UxTheme.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public static extern int SetWindowTheme(IntPtr hwnd, string subAppName, IntPtr subIdList);

		[DllImport("UxTheme.dll", CharSet = CharSet.Auto)]
		private static extern bool IsThemeActive();

		/// <summary>
		/// The size field of the structure must be set before the call, as IsVistaOrLater does; the
		/// function reads it to decide how much to fill in.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool GetVersionEx(ref OsVersionInfo versionInfo);

		/// <summary>
		/// DoDragDrop blocks and runs its own message loop until the drag ends. On return, effect
		/// holds the effect that actually took place.
		/// </summary>
		[DllImport("ole32.dll", ExactSpelling = true)]
		internal static extern int DoDragDrop(IDataTransfer dataObject, IDropSource dropSource, uint okEffects, ref uint effect);

		/// <summary>
		/// A menu from CreatePopupMenu that is not attached to a window has to be released with
		/// DestroyMenu.
		/// </summary>
		[DllImport("User32", ExactSpelling = true)]
		internal static extern IntPtr CreatePopupMenu();

		[DllImport("User32", ExactSpelling = true)]
		internal static extern int DestroyMenu(IntPtr hMenu);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int TrackPopupMenu(IntPtr hMenu, uint flags, int x, int y, int reserved, IntPtr hWnd, IntPtr rect);

		/// <summary>
		/// The function writes the cursor position into the BlockDescriptor passed by reference, so
		/// that struct's layout must match what the function writes.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int GetCursorPos(ref BlockDescriptor point);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern IntPtr SetFocus(IntPtr hWnd);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int ClientToScreen(IntPtr hWnd, ref BlockDescriptor point);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int ScreenToClient(IntPtr hWnd, ref BlockDescriptor point);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int GetClientRect(IntPtr hWnd, ref ItemBounds rect);

		/// <summary>
		/// SetTimer and KillTimer pair up on the same window handle and timer id.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int KillTimer(IntPtr hWnd, IntPtr timerId);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern IntPtr SetTimer(IntPtr hWnd, IntPtr timerId, int elapse, IntPtr timerProc);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int GetWindowRect(IntPtr hWnd, ref ItemBounds rect);

		/// <summary>
		/// In a 32-bit process user32 does not export GetWindowLongPtr or SetWindowLongPtr. That is
		/// why GetWindowLongAuto and SetWindowLongAuto below choose between these imports by
		/// IntPtr.Size rather than calling the Ptr forms directly.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetWindowLong(IntPtr hWnd, int index);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int index);

		/// <summary>
		/// GetKeyState reports the key state as of the message being processed, while
		/// GetAsyncKeyState reads the state at the moment of the call. In both, the high bit of the
		/// short is set while the key is down.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern short GetKeyState(int virtualKey);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern short GetAsyncKeyState(int virtualKey);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int SetWindowLong(IntPtr hWnd, int index, int newValue);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr newValue);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, int flags);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int DestroyIcon(IntPtr hIcon);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Each ref overload marshals its structure by reference, so the receiving window can both
		/// read it and write results back. The struct layout must match the message's expected
		/// parameter block.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref ChangeNotifyEntry lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref ItemHandle lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref ItemRecord lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref ItemNotification lParam);

		/// <summary>
		/// This overload passes lParam as a raw pointer and is used when the message needs no
		/// structure, or when the caller builds the memory itself.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref ItemBounds rect);

		/// <summary>
		/// This function and the next are bound by export ordinal rather than by name. The runtime
		/// looks them up by number in shell32, so their parameter lists must match those exports
		/// exactly.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "#2")]
		internal static extern int ShellAboutOrdinal2(IntPtr hwnd, int sources, int events, int message, int count, ref HandleInfo entry);

		[DllImport("shell32.dll", EntryPoint = "#4")]
		internal static extern int ShellOrdinal4(int registration);

		/// <summary>
		/// These two shell calls are private and are reached only through GetDesktopMalloc and
		/// GetDesktopFolderShell, which wrap the raw pointers in managed interfaces.
		/// </summary>
		[DllImport("shell32.dll", ExactSpelling = true)]
		private static extern int SHGetMalloc(out IntPtr malloc);

		[DllImport("shell32.dll", ExactSpelling = true)]
		private static extern int SHGetDesktopFolder(out IntPtr folder);

		/// <summary>
		/// The event id and flags are enum types, which are marshalled as their underlying
		/// integers.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern void SHChangeNotify(ItemStateFlags eventId, RenderMode flags, IntPtr item1, IntPtr item2);

		/// <summary>
		/// Imports are bound on first call, not at load. On a shell without this export, the call
		/// throws EntryPointNotFoundException when it is made, not when the class loads.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern int SHCreateItemFromIDList(IntPtr pidl, ref Guid riid, out IntPtr item);

		/// <summary>
		/// ShellExecute returns a handle-sized value; by the documented API contract, results
		/// greater than 32 mean success.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr ShellExecute(IntPtr hwnd, string operation, string file, IntPtr parameters, IntPtr directory, int showCommand);

		/// <summary>
		/// The text buffer is a raw pointer that the caller allocates, holding at least maxCount
		/// characters in the platform width.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetMenuString(IntPtr hMenu, int item, IntPtr text, int maxCount, int flags);

		/// <summary>
		/// The NativeMetrics structure is passed by reference both to read item information out and
		/// to send it in, for SetMenuItemInfo and InsertMenuItem.
		/// </summary>
		[DllImport("User32", CharSet = CharSet.Auto)]
		internal static extern int GetMenuItemInfo(IntPtr hMenu, uint item, int byPosition, ref NativeMetrics itemInfo);

		[DllImport("User32", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int GetMenuInfo(IntPtr hMenu, ref MenuInfo menuInfo);

		[DllImport("User32", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int SetMenuInfo(IntPtr hMenu, ref MenuInfo menuInfo);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		internal static extern int CreateDirectory(string path, IntPtr securityAttributes);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		public static extern int SetMenuDefaultItem(IntPtr hwnd, int index, int byPosition);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int GetSysColor(int index);

		/// <summary>
		/// Registering the same format name again returns the same identifier, so repeated calls
		/// are harmless.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int RegisterClipboardFormat(string format);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int RemoveMenu(IntPtr hMenu, int position, int flags);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int GetMenuDefaultItem(IntPtr hMenu, uint byPosition, uint flags);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int GetMenuItemID(IntPtr hMenu, int position);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int GetMenuState(IntPtr hMenu, int itemId, int flags);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int GetMenuItemCount(IntPtr hMenu);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr GetSubMenu(IntPtr hMenu, int position);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern int AppendMenu(IntPtr hMenu, int flags, IntPtr newItemId, IntPtr newItem);

		[DllImport("User32", CharSet = CharSet.Auto)]
		internal static extern int SetMenuItemInfo(IntPtr hMenu, uint item, int byPosition, ref NativeMetrics itemInfo);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern int SetMenuItemBitmaps(IntPtr hMenu, uint position, uint flags, IntPtr uncheckedBitmap, IntPtr checkedBitmap);

		/// <summary>
		/// InsertMenu takes the item text as a managed string, while AppendMenu takes a raw pointer
		/// that the caller must prepare.
		/// </summary>
		[DllImport("User32", CharSet = CharSet.Auto)]
		internal static extern int InsertMenu(IntPtr hMenu, int position, uint flags, int newItemId, string newItem);

		[DllImport("User32", CharSet = CharSet.Auto)]
		internal static extern int InsertMenuItem(IntPtr hMenu, uint item, int byPosition, ref NativeMetrics itemInfo);

		/// <summary>
		/// The two SHGetFileInfo overloads differ only in the type of the first argument.
		/// GetPidlIconIndex uses the IntPtr form and adds 8 to its flag word; the string forms
		/// leave that bit out.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SHGetFileInfo(string path, int fileAttributes, ref ShFileInfo fileInfo, int fileInfoSize, int flags);

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SHGetFileInfo(IntPtr pidl, int fileAttributes, ref ShFileInfo fileInfo, int fileInfoSize, int flags);

		/// <summary>
		/// The EntryPoint values map these C# names to comctl32's underscored export names.
		/// </summary>
		[DllImport("comctl32.dll", EntryPoint = "ImageList_Duplicate", ExactSpelling = true)]
		internal static extern IntPtr ImageListDuplicate(IntPtr imageList);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_GetIconSize", ExactSpelling = true)]
		internal static extern int ImageListGetIconSize(IntPtr imageList, ref int width, ref int height);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_Create", ExactSpelling = true)]
		internal static extern IntPtr ImageListCreate(int width, int height, int flags, int initial, int grow);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_GetImageCount", ExactSpelling = true)]
		internal static extern int ImageListGetImageCount(IntPtr imageList);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_Remove", ExactSpelling = true)]
		internal static extern int ImageListRemove(IntPtr imageList, int index);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_Destroy", ExactSpelling = true)]
		internal static extern IntPtr ImageListDestroy(IntPtr imageList);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_GetIcon", ExactSpelling = true)]
		internal static extern IntPtr ImageListGetIcon(IntPtr imageList, int index, int flags);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_AddIcon", ExactSpelling = true)]
		internal static extern int ImageListAddIcon(IntPtr imageList, IntPtr hIcon);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_AddMasked", ExactSpelling = true)]
		internal static extern int ImageListAddMasked(IntPtr imageList, IntPtr hBitmap, int maskColor);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_SetBkColor", ExactSpelling = true)]
		internal static extern int ImageListSetBkColor(IntPtr imageList, int color);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_GetBkColor", ExactSpelling = true)]
		internal static extern int ImageListGetBkColor(IntPtr imageList);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_SetImageCount", ExactSpelling = true)]
		internal static extern int ImageListSetImageCount(IntPtr imageList, uint count);

		[DllImport("comctl32.dll", EntryPoint = "ImageList_SetOverlayImage", ExactSpelling = true)]
		internal static extern int ImageListSetOverlayImage(IntPtr imageList, int image, int overlay);

		[DllImport("gdi32.dll", ExactSpelling = true)]
		internal static extern int DeleteObject(IntPtr hObject);

		/// <summary>
		/// size must be the marshalled size of BitmapInfo so that GetObject copies exactly that
		/// structure.
		/// </summary>
		[DllImport("gdi32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetObject(IntPtr hObject, int size, ref BitmapInfo bitmap);

		[DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr CreateBitmap(int width, int height, int planes, int bitsPerPixel, IntPtr bits);

		/// <summary>
		/// rop is a raw int; constants such as SrcCopyRop and RopInvert are kept as int so they can
		/// be passed here without a cast.
		/// </summary>
		[DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern int BitBlt(IntPtr hDC, int x, int y, int width, int height, IntPtr hSourceDC, int sourceX, int sourceY, int rop);

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr CreateIconIndirect(ref ViewState iconInfo);

		/// <summary>
		/// The bitmaps GetIconInfo writes into the structure are new GDI objects. The caller owns
		/// them and must free them with DeleteObject.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern int GetIconInfo(IntPtr hIcon, ref ViewState iconInfo);

		[DllImport("user32.dll", ExactSpelling = true)]
		internal static extern IntPtr CopyImage(IntPtr handle, int type, int width, int height, int flags);

		/// <summary>
		/// These three calls build a compound storage on top of HGLOBAL memory. The ILockBytes
		/// pointer from the first feeds the second, and the third gets the memory back. The out
		/// pointers are raw COM references that need Marshal.Release.
		/// </summary>
		[DllImport("ole32.dll", CharSet = CharSet.Auto)]
		internal static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, int deleteOnRelease, out IntPtr lockBytes);

		[DllImport("ole32.dll", CharSet = CharSet.Auto)]
		internal static extern int StgCreateDocfileOnILockBytes(IntPtr lockBytes, uint mode, uint reserved, out IntPtr storage);

		[DllImport("ole32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetHGlobalFromILockBytes(IntPtr lockBytes, out IntPtr hGlobal);

		/// <summary>
		/// The crypto calls run in a fixed order: acquire a provider context, import the public
		/// key, create a hash on the provider, hash the data, verify the signature against the key.
		/// The hash and key are then destroyed before the context is released.
		/// </summary>
		[DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern bool CryptReleaseContext(IntPtr hProvider, int flags);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		internal static extern bool CryptVerifySignature(IntPtr hHash, IntPtr signature, int signatureLength, IntPtr hPublicKey, IntPtr description, int flags);

		[DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern bool CryptDestroyKey(IntPtr hKey);

		[DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern bool CryptImportKey(IntPtr hProvider, IntPtr data, int dataLength, IntPtr hPublicKey, int flags, ref IntPtr hKey);

		[DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern bool CryptHashData(IntPtr hHash, IntPtr data, int dataLength, int flags);

		[DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern bool CryptDestroyHash(IntPtr hHash);

		[DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern bool CryptCreateHash(IntPtr hProvider, int algorithmId, IntPtr hKey, int flags, ref IntPtr hHash);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		internal static extern bool CryptAcquireContext(ref IntPtr hProvider, string container, string provider, int providerType, uint flags);

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern int SHGetImageList(int imageList, ref Guid riid, ref IntPtr result);

		/// <summary>
		/// Passing 0 as the output count makes MultiByteToWideChar and WideCharToMultiByte return
		/// the required length without writing anything. Callers can therefore size a buffer first
		/// and convert second.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int MultiByteToWideChar(int codePage, int flags, IntPtr multiByteText, int multiByteCount, IntPtr wideText, int wideCount);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int WideCharToMultiByte(int codePage, int flags, IntPtr wideText, int wideCount, IntPtr multiByteText, int multiByteCount, IntPtr defaultChar, IntPtr usedDefaultChar);

		/// <summary>
		/// On failure GetFileAttributes returns the all-ones value, which reads as -1 through this
		/// int return type.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetFileAttributes(string fileName);

		/// <summary>
		/// For the imports above marked SetLastError = true, the runtime saves the error code
		/// itself, and Marshal.GetLastWin32Error returns that saved value.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true)]
		internal static extern int GetLastError();

		/// <summary>
		/// RtlMoveMemory copies correctly even when the source and destination overlap. Its length
		/// is always a byte count, including in the string and char[] overloads below.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Auto)]
		internal static extern void CopyMemory(IntPtr destination, IntPtr source, int length);

		[DllImport("ole32.dll", CharSet = CharSet.Auto)]
		internal static extern int CoCreateInstance(ref Guid classId, IntPtr outer, int context, ref Guid riid, ref IntPtr result);

		/// <summary>
		/// maxLength counts characters including the terminator, so at most maxLength - 1
		/// characters are copied before the null.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "lstrcpynW", ExactSpelling = true)]
		internal static extern IntPtr LstrcpynW(IntPtr destination, IntPtr source, int maxLength);

		[DllImport("kernel32.dll", EntryPoint = "lstrcpynA", ExactSpelling = true)]
		internal static extern IntPtr LstrcpynA(IntPtr destination, IntPtr source, int maxLength);

		[DllImport("kernel32.dll", EntryPoint = "lstrcpy", CharSet = CharSet.Auto)]
		internal static extern IntPtr Lstrcpy(IntPtr destination, string source);

		[DllImport("kernel32.dll", EntryPoint = "lstrcpyW", ExactSpelling = true)]
		internal static extern IntPtr LstrcpyW(IntPtr destination, IntPtr source);

		[DllImport("kernel32.dll", EntryPoint = "lstrcpyA", ExactSpelling = true)]
		internal static extern IntPtr LstrcpyA(IntPtr destination, IntPtr source);

		[DllImport("kernel32.dll", EntryPoint = "lstrcmp", CharSet = CharSet.Auto)]
		internal static extern int Lstrcmp(IntPtr first, IntPtr second);

		/// <summary>
		/// SHBrowseForFolder returns the chosen item's identifier list, or IntPtr.Zero when the
		/// dialog is cancelled.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SHBrowseForFolder(ref BrowseInfo browseInfo);

		[DllImport("shell32.dll", ExactSpelling = true)]
		internal static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int folder, ref IntPtr pidl);

		/// <summary>
		/// The path buffer is a raw pointer that the caller must size for the longest path the
		/// function can write.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern int SHGetPathFromIDList(IntPtr pidl, IntPtr path);

		/// <summary>
		/// The HandleRef overloads keep the wrapping managed object alive until the call returns,
		/// so a finalizer cannot free the handle during the call.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern bool GlobalUnlock(HandleRef handle);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern bool GlobalUnlock(IntPtr handle);

		/// <summary>
		/// The byte array is pinned only for the length of the call; length is the number of bytes
		/// copied from its start.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true)]
		internal static extern void CopyMemory(IntPtr destination, byte[] source, int length);

		/// <summary>
		/// length is in bytes even though the source is a Unicode string, so a caller copying n
		/// characters passes 2 * n.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true, CharSet = CharSet.Unicode)]
		internal static extern void MoveMemoryUnicode(IntPtr destination, string source, int length);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr GlobalAlloc(int flags, int size);

		/// <summary>
		/// AddAtom and FindAtom return 0 when they fail. Their error code is kept because
		/// SetLastError is true.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern ushort AddAtom(string text);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern ushort FindAtom(string text);

		/// <summary>
		/// The tick count is milliseconds since system start in an int. It turns negative after
		/// about 24.8 days and wraps after about 49.7 days, so intervals should be computed by
		/// subtraction.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true)]
		internal static extern int GetTickCount();

		/// <summary>
		/// nameLength goes in as the buffer size in characters and comes out as the length of the
		/// name written.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		internal static extern int RegEnumKeyEx(IntPtr hKey, int index, IntPtr name, ref int nameLength, IntPtr reserved, IntPtr className, IntPtr classNameLength, ref FileTime lastWriteTime);

		/// <summary>
		/// Each key opened with RegOpenKeyEx must be closed with RegCloseKey.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		internal static extern int RegOpenKeyEx(IntPtr hKey, string subKey, int options, int desiredAccess, ref IntPtr result);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		internal static extern int RegOpenKeyEx(IntPtr hKey, IntPtr subKey, int options, int desiredAccess, ref IntPtr result);

		[DllImport("advapi32.dll", ExactSpelling = true)]
		internal static extern int RegCloseKey(IntPtr hKey);

		/// <summary>
		/// Calling RegQueryValueEx with a zero data pointer stores the needed byte count in
		/// dataLength, so the buffer can be allocated before a second call.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		internal static extern int RegQueryValueEx(IntPtr hKey, IntPtr valueName, IntPtr reserved, IntPtr type, IntPtr data, ref int dataLength);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		internal static extern int RegQueryValueEx(IntPtr hKey, string valueName, IntPtr reserved, ref int type, IntPtr data, ref int dataLength);

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		internal static extern int SHGetSpecialFolderPath(IntPtr hwndOwner, IntPtr path, int folder, int create);

		[DllImport("ole32.dll", ExactSpelling = true)]
		internal static extern void ReleaseStgMedium(ref NativeStgMedium medium);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr GlobalFree(HandleRef handle);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr GlobalReAlloc(HandleRef handle, int bytes, int flags);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr GlobalLock(HandleRef handle);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr GlobalLock(IntPtr handle);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int GlobalSize(HandleRef handle);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int GlobalSize(IntPtr handle);

		/// <summary>
		/// When the file index is all ones (-1), DragQueryFile returns the number of dropped files.
		/// When fileName is null, it returns the needed length without the terminator.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern int DragQueryFile(IntPtr hDrop, int fileIndex, StringBuilder fileName, int bufferSize);

		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true, CharSet = CharSet.Unicode)]
		internal static extern void MoveMemoryUnicode(IntPtr destination, char[] source, int length);

		/// <summary>
		/// The string is marshalled to ANSI bytes before the copy, so length counts single bytes.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true, CharSet = CharSet.Ansi)]
		internal static extern void RtlMoveMemoryAnsi(IntPtr destination, string source, int length);

		[DllImport("ole32.dll", ExactSpelling = true)]
		internal static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool deleteOnRelease, ref IntPtr stream);

		[DllImport("kernel32.dll", EntryPoint = "lstrlen", CharSet = CharSet.Auto)]
		internal static extern int Lstrlen(string text);

		/// <summary>
		/// [In] [Out] copies the byte array back after the call, so the converted bytes appear in
		/// the managed array.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
		internal static extern int WideCharToMultiByte(int codePage, int flags, [MarshalAs(UnmanagedType.LPWStr)] string wideText, int wideCount, [In] [Out] byte[] multiByteText, int multiByteCount, IntPtr defaultChar, IntPtr usedDefaultChar);

		/// <summary>
		/// A window registered with RegisterDragDrop has to be revoked with RevokeDragDrop before
		/// it is destroyed.
		/// </summary>
		[DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int RegisterDragDrop(IntPtr hwnd, IByteStream dropTarget);

		[DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern int RevokeDragDrop(IntPtr hwnd);

		[DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
		internal static extern bool PathMatchSpec(string file, string spec);

		/// <summary>
		/// Both DllGetVersion imports use the same export name under different C# names, one per
		/// DLL. The size field of the structure must be set before either call.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "DllGetVersion", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern int ShellDllGetVersion(ref ItemMetrics versionInfo);

		[DllImport("comctl32.dll", EntryPoint = "DllGetVersion", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern int CommCtlDllGetVersion(ref ItemMetrics versionInfo);

		[DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr GetCurrentObject(IntPtr hdc, uint objectType);

		[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetDriveType(string rootPath);

		/// <summary>
		/// The runtime runs this constructor once, before the first use of any member. If
		/// PidlHelper or StringTable throws here, the type becomes unusable and each later access
		/// raises TypeInitializationException.
		/// </summary>
		static NativeMethods()
		{
			CachedMinusOne = -1;
			CachedMinusOne2 = -1;
			// The version is read once and kept. Every later check from IsWindows5OrLater or
			// IsWindows6OrLater uses this cached value without asking the DLL again.
			shellDllVersion = PidlHelper.GetShellDllVersion();
			ZeroPointer = IntPtr.Zero;
			MinusSixtyFiveK = new IntPtr(-65536);
			// Each GUID is parsed from a string that StringTable returns for the given index; the
			// indices step by 73. new Guid throws FormatException if a returned string is not a
			// valid GUID format, which would fail this constructor.
			GuidIShellFolder = new Guid(StringTable.ReadPackedString(6799));
			GuidIDataObject = new Guid(StringTable.ReadPackedString(6872));
			GuidIDropSource = new Guid(StringTable.ReadPackedString(6945));
			GuidIDropTarget = new Guid(StringTable.ReadPackedString(7018));
			GuidIEnumFormat = new Guid(StringTable.ReadPackedString(7091));
			GuidIPersist = new Guid(StringTable.ReadPackedString(7164));
			GuidIPersistFile = new Guid(StringTable.ReadPackedString(7237));
			GuidIShellView = new Guid(StringTable.ReadPackedString(7310));
			GuidIShellBrowser = new Guid(StringTable.ReadPackedString(7383));
			GuidIContextMenu = new Guid(StringTable.ReadPackedString(7456));
			GuidIContextMenu2 = new Guid(StringTable.ReadPackedString(7529));
			GuidIContextMenu3 = new Guid(StringTable.ReadPackedString(7602));
			GuidIExtractIcon = new Guid(StringTable.ReadPackedString(7675));
			GuidIShellLink = new Guid(StringTable.ReadPackedString(7748));
			GuidIDropTarget2 = new Guid(StringTable.ReadPackedString(7821));
			GuidIStorage = new Guid(StringTable.ReadPackedString(7894));
			GuidIStream = new Guid(StringTable.ReadPackedString(7967));
			GuidIOleObject = new Guid(StringTable.ReadPackedString(8040));
			GuidIViewObject = new Guid(StringTable.ReadPackedString(8113));
			GuidIDropSource2 = new Guid(StringTable.ReadPackedString(8186));
			GuidIServiceProvider = new Guid(StringTable.ReadPackedString(8259));
			GuidIShellFolder2 = new Guid(StringTable.ReadPackedString(8332));
			GuidIPersistFolder = new Guid(StringTable.ReadPackedString(8405));
			GuidIShellIcon = new Guid(StringTable.ReadPackedString(8478));
			GuidIImageList = new Guid(StringTable.ReadPackedString(8551));

			// SystemDefaultCharSize is 1 on single-byte platforms and 2 on Unicode ones. This
			// branch fixes, once for the whole process, which member of each constant pair the
			// MetricsIndex fields hold. For example, MetricsIndexB becomes 4365 with one-byte
			// characters and 4415 with two-byte characters.
			if (Marshal.SystemDefaultCharSize == 1)
			{
				// This literal has the same value as MessageCodeC and MessageCodeE.
				MetricsIndexA = 4352;
				MetricsIndexB = MessageCodeG;
				MetricsIndexC = MessageCodeI;
				MetricsIndexD = NegMessageC;
				MetricsIndexE = NegMessageE;
				MetricsIndexF = NegMessageG;
				MetricsIndexG = NegMessageI;
				MetricsIndexH = NegMessageK;
				MetricsIndexI = NegMessageM;
				MetricsIndexJ = NegMessageO;
				MetricsIndexK = NegMessageQ;
				MetricsIndexL = NegMessageS;
				MetricsIndexM = MessageCodeK;
				// In the single-byte branch CharSizeOne and CharSizeFive are both 1 and
				// CharSizeZero is 0; the Unicode branch below sets 5, 5 and 4.
				CharSizeOne = 1;
				CharSizeZero = 0;
				CharSizeFive = 1;
			}
			else
			{
				MetricsIndexA = MessageCodeD;
				MetricsIndexB = MessageCodeF;
				MetricsIndexC = MessageCodeH;
				MetricsIndexD = NegMessageB;
				MetricsIndexE = NegMessageD;
				MetricsIndexF = NegMessageF;
				MetricsIndexG = NegMessageH;
				MetricsIndexH = NegMessageJ;
				MetricsIndexI = NegMessageL;
				MetricsIndexJ = NegMessageN;
				MetricsIndexK = NegMessageP;
				MetricsIndexL = NegMessageR;
				MetricsIndexM = MessageCodeJ;
				CharSizeOne = 5;
				CharSizeZero = 4;
				CharSizeFive = 5;
			}

			// Every value assigned here is negative, so each has the COM failure bit set.
			// HResultNegA and HResultNegB are both int.MinValue, 0x80000000.
			HResultNegG = -2147221404;
			HResultNegD = -2147483647;
			HResultNegE = -2147221247;
			HResultNegF = -2147221246;
			HResultNegA = int.MinValue;
			HResultNegB = int.MinValue;
			// These follow MinusSixtyFiveK (-65536) as -65535 and -65534. Like IntPtrMin, they are
			// sign-extended in a 64-bit process.
			MinusSixtyFiveKB = new IntPtr(-65535);
			MinusSixtyFiveKC = new IntPtr(-65534);
			HResultNegC = -2147483640;
			IntPtrMin = new IntPtr(int.MinValue);
		}

		/// <summary>
		/// This is the same test the static constructor uses, so it agrees with the pair values
		/// chosen there.
		/// </summary>
		internal static bool IsNotAnsiCharSize
		{
			get { return Marshal.SystemDefaultCharSize != 1; }
		}

		internal static bool IsNegative(int value)
		{
			return value < 0;
		}

		internal static bool IsNonNegative(int value)
		{
			return value >= 0;
		}

		/// <summary>
		/// The value is masked to its low 16 bits and then read as a signed short, so 0x0001FFFF
		/// gives -1 and 0x00010005 gives 5.
		/// </summary>
		internal static int LowWord(int value)
		{
			return (short)(value & 65535);
		}

		/// <summary>
		/// Only the low 16 bits survive, as a signed value: 40000 becomes -25536, and 65535 becomes
		/// -1.
		/// </summary>
		internal static IntPtr IntPtrFromShort(int value)
		{
			return new IntPtr((int)(short)value);
		}

		/// <summary>
		/// The check requires the NT platform and version 5.1 or later: 5.0 gives false, 5.1 and
		/// 5.2 give true, and any major version above 5 gives true.
		/// </summary>
		private static bool IsXpOrLater()
		{
			OperatingSystem os = Environment.OSVersion;
			if (os.Platform != PlatformID.Win32NT) return false;
			if (os.Version.Major == 5 && os.Version.Minor >= 1) return true;
			return os.Version.Major > 5;
		}

		/// <summary>
		/// The check runs in stages: OS version, the Windows Forms theme feature, whether the
		/// module loads, and whether the export named by procNameIndex exists. Only when all of
		/// these pass are IsAppThemed and IsThemeActive called, and the result of IsThemeActive is
		/// returned.
		/// </summary>
		private static bool IsThemedCore(int procNameIndex)
		{
			bool xpOrLater = IsXpOrLater();
			bool hasThemes = false;
			bool hasProc = false;
			if (xpOrLater)
			{
				// GetVersionPresent returns null when the feature is not available, which leaves
				// hasThemes false.
				Version themesVersion = System.Windows.Forms.OSFeature.Feature.GetVersionPresent(System.Windows.Forms.OSFeature.Themes);
				hasThemes = themesVersion != null;
				// GetModuleHandle is tried first so an already-loaded module is reused;
				// LoadLibrary is a fallback. If both give IntPtr.Zero, the method returns false at
				// once.
				IntPtr module = GetModuleHandle(StringTable.ReadPackedString(6718));
				if (module == IntPtr.Zero) module = LoadLibrary(StringTable.ReadPackedString(6718));
				if (module == IntPtr.Zero) return false;
				IntPtr proc = GetProcAddress(module, StringTable.ReadPackedString(procNameIndex));
				hasProc = proc != IntPtr.Zero;
			}
			// The && chain short-circuits, so the uxtheme imports are called only after the
			// earlier checks pass. Because imports bind lazily, a system without uxtheme never
			// tries to bind them.
			if (xpOrLater && hasThemes && hasProc && IsAppThemed()) return IsThemeActive();
			return false;
		}

		/// <summary>
		/// This method and IsThemedAlt differ only in the StringTable index of the export name that
		/// IsThemedCore looks for.
		/// </summary>
		internal static bool IsThemed()
		{
			return IsThemedCore(6743);
		}

		internal static bool IsThemedAlt()
		{
			return IsThemedCore(6778);
		}

		/// <summary>
		/// The size field is set before GetVersionEx, which needs it. The return value is not
		/// checked; if the call fails, MajorVersion stays 0 from default and the property returns
		/// false.
		/// </summary>
		internal static bool IsVistaOrLater
		{
			get
			{
				OsVersionInfo info = default(OsVersionInfo);
				info.OsVersionInfoSize = (uint)Marshal.SizeOf(info);
				GetVersionEx(ref info);
				return info.MajorVersion >= 6u;
			}
		}

		/// <summary>
		/// In a 32-bit process GetWindowLong's int is widened to IntPtr. In a 64-bit process
		/// GetWindowLongPtr returns the full pointer-sized value.
		/// </summary>
		internal static IntPtr GetWindowLongAuto(IntPtr hWnd, int index)
		{
			if (IntPtr.Size == 4) return new IntPtr(GetWindowLong(hWnd, index));
			return GetWindowLongPtr(hWnd, index);
		}

		internal static IntPtr SetWindowLongAuto(IntPtr hWnd, int index, IntPtr newValue)
		{
			// In a 32-bit process IntPtr holds exactly 32 bits, so ToInt32 loses nothing before
			// the value is passed to SetWindowLong.
			if (IntPtr.Size == 4) return new IntPtr(SetWindowLong(hWnd, index, newValue.ToInt32()));
			return SetWindowLongPtr(hWnd, index, newValue);
		}

		/// <summary>
		/// GetObjectForIUnknown gives the runtime wrapper its own reference, so releasing the raw
		/// pointer afterwards balances the reference SHGetMalloc handed out. The HRESULT is not
		/// checked; a zero pointer makes GetObjectForIUnknown throw ArgumentNullException. The as
		/// cast returns null if the object does not support IAllocator.
		/// </summary>
		internal static IAllocator GetDesktopMalloc()
		{
			IntPtr pointer;
			SHGetMalloc(out pointer);
			IAllocator allocator = Marshal.GetObjectForIUnknown(pointer) as IAllocator;
			Marshal.Release(pointer);
			return allocator;
		}

		/// <summary>
		/// This follows the same pattern as GetDesktopMalloc: take the raw pointer from
		/// SHGetDesktopFolder, wrap it, then release the raw reference so only the wrapper holds
		/// one. The as cast yields null if IFolderCore is not supported.
		/// </summary>
		internal static IFolderCore GetDesktopFolderShell()
		{
			IntPtr pointer;
			SHGetDesktopFolder(out pointer);
			IFolderCore folder = Marshal.GetObjectForIUnknown(pointer) as IFolderCore;
			Marshal.Release(pointer);
			return folder;
		}

		/// <summary>
		/// The owner argument is ignored; the icon comes from ImageListGetIcon with flags 0.
		/// </summary>
		internal static IntPtr ImageListGetIconAlt(IntPtr owner, IntPtr imageList, int index)
		{
			return ImageListGetIcon(imageList, index, 0);
		}

		/// <summary>
		/// This is a fixed-argument wrapper over CopyImage: the type is always 1 and the flags are
		/// always 0, and the width and height are passed through.
		/// </summary>
		internal static IntPtr CopyImageBitmap(IntPtr hIcon, int width, int height)
		{
			return CopyImage(hIcon, 1, width, height, 0);
		}

		/// <summary>
		/// 3 &lt;&lt; 12 is 12288 and 3 &lt;&lt; 8 is 768. Inputs from 0 to 15 stay inside
		/// Mask61440 and Mask3840 respectively.
		/// </summary>
		internal static int ShiftLeft12(int value)
		{
			return value << 12;
		}

		internal static int ShiftLeft8(int value)
		{
			return value << 8;
		}

		/// <summary>
		/// MakeLong(0, 6) is 393216, so any cached version whose high word is 6 or more passes,
		/// whatever the minor part. A 5.x version is 327680 plus the minor value and fails this
		/// test, but passes IsWindows5OrLater, whose bound is 327680.
		/// </summary>
		internal static bool IsWindows6OrLater()
		{
			return shellDllVersion >= MakeLong(0, 6);
		}

		internal static bool IsWindows5OrLater()
		{
			return shellDllVersion >= MakeLong(0, 5);
		}

		/// <summary>
		/// ToInt64 is narrowed to int first. The shift is arithmetic, so the mask removes
		/// sign-extension bits before the short cast restores the sign. For example, 0x12345678
		/// gives 0x1234 = 4660, and 0xFFFE0010 gives -2.
		/// </summary>
		internal static int HiWordOfPointer(IntPtr pointer)
		{
			return (short)(((int)pointer.ToInt64() >> 16) & 65535);
		}

		/// <summary>
		/// The low 16 bits are read as signed, so 0x0003FFFF gives -1 and 0x00030010 gives 16.
		/// </summary>
		internal static int LoWordOfPointer(IntPtr pointer)
		{
			return (short)((int)pointer.ToInt64() & 65535);
		}

		/// <summary>
		/// There is no bounds check, so the caller must own at least length writable bytes at
		/// destination. A length of 0 or less writes nothing.
		/// </summary>
		internal static unsafe void FillMemory(IntPtr destination, int length, byte fill)
		{
			byte* bytes = (byte*)destination.ToPointer();
			for (int i = 0; i < length; i++) bytes[i] = fill;
		}

		/// <summary>
		/// The pointer is moved by whole bytes, so an offset of 4 moves one int forward and a
		/// negative offset moves backwards.
		/// </summary>
		internal static unsafe IntPtr OffsetPointer(IntPtr pointer, int offset)
		{
			return new IntPtr((byte*)pointer.ToPointer() + offset);
		}

		/// <summary>
		/// bufferSize is in bytes and includes room for the terminator, so the text is cut to
		/// bufferSize - 1 bytes: "Hello" with bufferSize 4 writes "Hel" and a zero byte.
		/// Encoding.ASCII turns characters outside ASCII into '?'.
		/// </summary>
		internal static void CopyAnsiString(string text, IntPtr buffer, int bufferSize)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			int count = bytes.Length;
			if (count + 1 > bufferSize) count = bufferSize - 1;
			Marshal.Copy(bytes, 0, buffer, count);
			Marshal.WriteByte(buffer, count, 0);
		}

		internal static void CopyUnicodeString(string text, IntPtr buffer, int bufferSize)
		{
			// bufferSize comes in as a count of characters and is doubled to bytes. "Hello" is 10
			// bytes, so with bufferSize 4 (8 bytes) the count is cut to 6: "Hel" followed by a
			// two-byte null.
			bufferSize *= 2;
			byte[] bytes = Encoding.Unicode.GetBytes(text);
			int count = bytes.Length;
			if (count + 2 > bufferSize) count = bufferSize - 2;
			Marshal.Copy(bytes, 0, buffer, count);
			Marshal.WriteInt16(buffer, count, 0);
		}

		/// <summary>
		/// bufferSize is a character count in both cases, because the Unicode path doubles it
		/// itself. The same buffer size therefore works whichever width the platform uses.
		/// </summary>
		internal static void CopyStringAuto(string text, IntPtr buffer, int bufferSize)
		{
			if (IsNotAnsiCharSize)
			{
				CopyUnicodeString(text, buffer, bufferSize);
				return;
			}
			CopyAnsiString(text, buffer, bufferSize);
		}

		/// <summary>
		/// The value is written least significant byte first, so 0x11223344 becomes 44 33 22 11
		/// from offset onward. The buffer must hold offset + 3, or an IndexOutOfRangeException is
		/// thrown.
		/// </summary>
		internal static void WriteInt32Bytes(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)value;
			buffer[offset + 1] = (byte)(value >> 8);
			buffer[offset + 2] = (byte)(value >> 16);
			buffer[offset + 3] = (byte)(value >> TwentyFourFlag);
		}

		/// <summary>
		/// This writes the low byte at offset and the high byte after it; the short -2 becomes FE
		/// FF.
		/// </summary>
		internal static void WriteInt16Bytes(byte[] buffer, int offset, short value)
		{
			buffer[offset] = (byte)value;
			buffer[offset + 1] = (byte)(value >> 8);
		}

		internal static int PackRgb(int red, int green, int blue)
		{
			// Each component is cut to a byte before shifting, with red in the lowest byte. (255,
			// 128, 0) gives 255 | 32768 = 33023, and a component of 256 becomes 0.
			return (byte)red | (byte)green << 8 | (byte)blue << 16;
		}

		/// <summary>
		/// The caller's flags are OR-ed with 16384 and 4, so flags 1 becomes 16389. If the call
		/// fails, IconIndex keeps the value from default(ShFileInfo).
		/// </summary>
		internal static int GetFileIconIndex(string path, int flags)
		{
			ShFileInfo info = default(ShFileInfo);
			SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), flags | 16384 | 4);
			return info.IconIndex;
		}

		/// <summary>
		/// This uses the IntPtr overload with pidl.lpi and adds 8 to the flags used for paths, so
		/// flags 0 becomes 16396.
		/// </summary>
		internal static int GetPidlIconIndex(LogicNP.FolderViewControl.PIDL pidl, int flags)
		{
			ShFileInfo info = default(ShFileInfo);
			SHGetFileInfo(pidl.lpi, 0, ref info, Marshal.SizeOf(info), flags | 16384 | 4 | 8);
			return info.IconIndex;
		}

		/// <summary>
		/// This differs from GetFileIconIndex in passing 128 as the attribute argument and adding
		/// 16 to the flags, so flags 0 becomes 16404.
		/// </summary>
		internal static int GetFileTypeIndex(string extension, int flags)
		{
			ShFileInfo info = default(ShFileInfo);
			SHGetFileInfo(extension, 128, ref info, Marshal.SizeOf(info), flags | 16384 | 16 | 4);
			return info.IconIndex;
		}

		internal static int MakeLong(ushort low, ushort high)
		{
			// The ushort arguments are widened to int before the shift. MakeLong(0, 6) is 393216,
			// and a high word of 0x8000 or more gives a negative result: MakeLong(1, 0x8000) is
			// int.MinValue + 1.
			return high << 16 | low;
		}

		internal static int MakeDwordFromWords(ushort high, ushort low)
		{
			// This gives the same result as MakeLong with the arguments in the opposite order,
			// high first: MakeDwordFromWords(6, 0) equals MakeLong(0, 6).
			return high << 16 | low;
		}
	}
}
