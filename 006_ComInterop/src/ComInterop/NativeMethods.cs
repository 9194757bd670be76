/*
 * Collects the program's Win32 platform-invoke declarations and numeric constants into one static
 * class, with a few helpers that hide the differences between 32-bit and 64-bit processes and
 * between single-byte and two-byte character systems. The static constructor runs before any
 * static field is read. It fills the interface GUIDs from string resources and picks the message
 * numbers and buffer sizes that depend on character size. Callers use the extern methods directly
 * or go through wrappers such as SetWindowLongCompat and GetWindowLongCompat, which choose an
 * entry point from IntPtr.Size. GetShellMalloc and GetDesktopFolder turn raw shell interface
 * pointers into runtime-callable wrappers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ComInterop
{
    #region Unsafe class NativeMethods

    /// <summary>
    /// Suppresses the runtime's unmanaged-code permission demand on calls into the imports below,
    /// so callers do not trigger that check on each call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal class NativeMethods
    {
        /// <summary>
        /// These constants are grouped only by where they are declared, and several names hold the
        /// same number. For example, CryptDeleteKeyset, GenericWriteAccess and GenericWriteFlag are
        /// all 1073741824, and OneFlag, OneFlagAlt and OneBeta are all 1. Check the value rather
        /// than the name before swapping one for another.
        /// </summary>
        internal const int CryptNewKeyset = 1;
        internal const int CryptDeleteKeyset = 1073741824;
        internal const int StillActive = 259;
        internal const int ZeroValue = 0;
        internal const int ReadWriteAccessMask = 131097;
        internal const int ReadAccessMask = 131072;
        internal const int ProviderFlagOne = 1;
        internal const int ProviderFlagEight = 8;
        internal const int ProviderFlagSixteen = 16;
        internal const int ProviderFlagMillion = 1048576;
        internal const int ProviderFlagFiveTwelve = 512;
        internal const int ProviderOne = 1;
        internal const string BaseCryptProviderName = "Microsoft Base Cryptographic Provider v1.0";
        internal const int ZeroFlag = 0;
        internal const int OneFlag = 1;
        internal const uint HashSixteen = 16u;
        internal const uint HashEight = 8u;
        /// <summary>
        /// Declared as uint because 4026531840 is above int.MaxValue (2147483647), and it matches
        /// the uint flags parameter of CryptAcquireContext.
        /// </summary>
        internal const uint CryptVerifyContextMask = 4026531840u;
        internal const int KeyExportable = 32768;
        internal const int ZeroAlgorithm = 0;
        internal const int ThreeValue = 3;
        internal const int KeyAlgorithmRc4 = 32771;
        internal const int KeySizeFiveTwelve = 512;
        internal const int ZeroKeyFlag = 0;
        internal const int ZeroMode = 0;
        internal const int ZeroPadding = 0;
        internal const int OneMode = 1;
        internal const int ZeroOption = 0;
        internal const int OneOption = 1;
        internal const int TwoOption = 2;
        internal const int OneFlagAlt = 1;
        internal const int OneFlagBeta = 1;
        internal const int GenericAllAccess = 268435456;
        internal const int GenericWriteAccess = 1073741824;
        internal const int KeyArchiveFlag = 2097152;
        internal const int ThousandTwentyFour = 1024;
        internal const int SevenValue = 7;
        internal const int WmLButtonDownLike = 514;
        internal const int FiveTwelveFlag = 512;
        internal const int FiveThirteenFlag = 513;
        /// <summary>
        /// Equal to int.MinValue, as are SignBitMaskAlt and the IntMinimum field set in the static
        /// constructor.
        /// </summary>
        internal const int SignBitMask = -2147483648;
        internal const int ThreeOhEight = 308;
        internal const int FortyEight = 48;
        internal const int TwoFiftySix = 256;
        internal const int TwoFiftySeven = 257;
        internal const int ElevenValue = 11;
        internal const int TwoValue = 2;
        internal const int MinusFour = -4;
        internal const int MinusFourAlt = -4;
        internal const int ThirteenValue = 13;
        internal const int NineValue = 9;
        internal const int ThirtyEightValue = 38;
        internal const int ThirtySixValue = 36;
        internal const int FortyValue = 40;
        internal const int ThirtySevenValue = 37;
        internal const int ThirtyNineValue = 39;
        internal const int ThirtyFiveValue = 35;
        internal const int TwentySevenValue = 27;
        internal const int ThreeThirtyFour = 334;
        internal const int SixtyFourValue = 64;
        internal const int TwoAlt = 2;
        internal const int ThreeAlt = 3;
        internal const int ThousandTwentySix = 1026;
        internal const int ThousandThirty = 1030;
        internal const int ThreeFortyValue = 340;
        internal const int OneSeventySeven = 177;
        internal const int SignBitMaskAlt = -2147483648;
        internal const int ThousandThirtyOne = 1031;
        internal const int ThreeTwentyEight = 328;
        internal const int ThreeTwentySeven = 327;
        internal const int FourOhEight = 408;
        internal const int ThreeThirtySix = 336;
        internal const int ThreeTwentySix = 326;
        internal const int OneAlt = 1;
        internal const int EightAlt = 8;
        internal const int SevenAlt = 7;
        internal const int TwoSeventyThree = 273;
        internal const int ThirtyTwoKValue = 32768;
        internal const int OneBeta = 1;
        internal const int TwoBeta = 2;
        internal const int FourValue = 4;
        internal const int EightValue = 8;
        internal const int SixteenValue = 16;
        internal const int ThirtyTwoValue = 32;
        internal const int ThousandTwentyFive = 1025;
        internal const int ThousandThirtyFive = 1035;
        internal const int ThousandThirtySix = 1036;
        internal const int ThousandTwentyNine = 1029;
        internal const int ThousandThirtySeven = 1037;
        internal const int ThousandTwentyEight = 1028;
        internal const int ThreeTwentyFour = 324;
        internal const int ZeroAlt = 0;
        internal const int ThirtyTwoAlt = 32;
        internal const int OneGamma = 1;
        internal const int ThousandThirtyOneAlt = 1031;
        internal const int ThousandTwentyFiveAlt = 1025;
        /// <summary>
        /// Unlike TTM_ADDTOOL and the other tooltip and combo message fields, this is a
        /// compile-time constant and stays the same on every character size.
        /// </summary>
        internal const int TTM_SETMAXTIPWIDTH = 1048;
        internal const int OneDelta = 1;
        internal const int ThousandTwentyEightAlt = 1028;
        internal const int ThousandSeventyFour = 1074;
        internal const int ThousandThirtySixAlt = 1036;
        internal const int ThousandEightyOne = 1081;
        internal const int ThousandTwentyNineAlt = 1029;
        internal const int ThousandSeventyFive = 1075;
        internal const int OneEpsilon = 1;
        internal const int GenericWriteFlag = 1073741824;
        internal const int GenericReadFlag = 268435456;
        internal const int TwoGamma = 2;
        internal const int FourAlt = 4;
        internal const int SixValue = 6;
        internal const int ByteMask = 255;
        internal const int OneEpsilonAlt = 1;
        internal const int FiveValue = 5;
        /// <summary>
        /// Same value as int.MaxValue.
        /// </summary>
        internal const int MaxInt32 = 2147483647;
        internal const int EightBeta = 8;
        internal const int TwoDelta = 2;
        internal const int TwoFiftySixAlt = 256;
        internal const int SixteenBeta = 16;
        internal const int FourBeta = 4;
        internal const int OneTwentyEight = 128;
        internal const int OneTwentyEightK = 131072;
        internal const int OneGammaAlt = 1;
        internal const int ThirtyTwoBeta = 32;
        internal const int EightThousandOneNinetyTwo = 8192;
        internal const int SixtyFourAlt = 64;
        internal const int ThousandTwentyFourAlt = 1024;
        internal const int FourGamma = 4;
        internal const int SixteenThousand384 = 16384;
        internal const int TwoEpsilon = 2;
        internal const int ZeroBeta = 0;
        internal const int OneDeltaAlt = 1;
        internal const int SixteenGamma = 16;
        internal const int TwoThousandFortyEight = 2048;
        internal const int FiveTwelveAlt = 512;
        internal const int EightGamma = 8;
        internal const int OneTwentyEightKAlt = 131072;
        internal const int OneTwentyEightAlt = 128;
        internal const int OneZeta = 1;
        internal const int SeventeenThousandFourHundredEight = 17408;
        internal const int FiveTwelveBeta = 512;
        internal const int EightMillion = 8388608;
        internal const int FortyNineValue = 49;
        internal const int MinusSixteen = -16;
        internal const int MinusTwenty = -20;
        internal const int OneEta = 1;
        internal const int ZeroGamma = 0;
        internal const int OneTheta = 1;
        internal const int TwoTheta = 2;
        internal const int FourTheta = 4;
        internal const int EightTheta = 8;
        internal const int SixteenTheta = 16;
        internal const int ThirtyTwoTheta = 32;

        /// <summary>
        /// These static fields are not readonly and get their values only in the static
        /// constructor. An assignment anywhere else in the assembly would change them for every
        /// caller.
        /// </summary>
        internal static IntPtr IntMinPointer;
        internal static Guid DesktopFolderIid;
        internal static Guid MallocIid;
        internal static Guid ShellFolderIid;
        internal static int MinValuePlusOne;
        internal static int MinValuePlusEight;
        internal static IntPtr NullHandle;
        internal static int MaxPathBytes;
        /// <summary>
        /// Set in the static constructor to one of two numbers, depending on
        /// Marshal.SystemDefaultCharSize, so they match the character width that CharSet.Auto
        /// imports will use.
        /// </summary>
        internal static int CBEM_INSERTITEM;
        internal static int CBEM_GETITEM;
        internal static int CBEM_SETITEM;
        internal static int TTM_ADDTOOL;
        internal static int TTM_UPDATETIPTEXT;
        internal static int TTM_DELTOOL;
        internal static int CharSetFlag;
        internal static int IntMinimum;
        internal static int InvalidIndex;
        internal static int NoIndex;

        /// <summary>
        /// With ExactSpelling the runtime binds only the exact export name. The imports without
        /// ExactSpelling and with CharSet.Auto let the runtime bind the A or W suffixed export to
        /// fit the platform.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptVerifySignature", CharSet = CharSet.Auto)]
        internal static extern bool CryptVerifySignature(IntPtr hHash, IntPtr pbSignature, int dwSigLen, IntPtr hPubKey, IntPtr sDescription, int dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptDestroyKey", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", EntryPoint = "CryptImportKey", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool CryptImportKey(IntPtr hProv, IntPtr pbData, int dwDataLen, IntPtr hPubKey, int dwFlags, ref IntPtr hKey);

        [DllImport("advapi32.dll", EntryPoint = "CryptHashData", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool CryptHashData(IntPtr hHash, IntPtr pbData, int dwDataLen, int dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptDestroyHash", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport("advapi32.dll", EntryPoint = "CryptCreateHash", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool CryptCreateHash(IntPtr hProv, int algId, IntPtr hKey, int dwFlags, ref IntPtr hHash);

        /// <summary>
        /// Without ExactSpelling this binds the A or W form, and the container and provider strings
        /// are marshaled to match. The flags are uint so values such as CryptVerifyContextMask fit.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto)]
        internal static extern bool CryptAcquireContext(ref IntPtr handle, string container, string provider, int provType, uint flags);

        /// <summary>
        /// SetLastError is on, so after a zero return the caller can read the error code through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "AddAtom", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern ushort AddAtom(string atomName);

        [DllImport("kernel32.dll", EntryPoint = "FindAtom", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern ushort FindAtom(string atomName);

        [DllImport("kernel32.dll", EntryPoint = "GetTickCount", ExactSpelling = true)]
        internal static extern int GetTickCount();

        /// <summary>
        /// The name buffer is a raw pointer. lpcbName carries the buffer capacity in and the
        /// written length out, so the caller must reset it before each call in an enumeration loop.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyEx", CharSet = CharSet.Auto)]
        internal static extern int RegEnumKeyEx(IntPtr hkey, int index, IntPtr lpName, ref int lpcbName, IntPtr reserved, IntPtr lpClass, IntPtr lpcbClass, ref FILETIME lpftLastWriteTime);

        /// <summary>
        /// The string overload marshals the subkey name. The IntPtr overload below lets a caller
        /// pass a native buffer it already has, or IntPtr.Zero.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
        internal static extern int RegOpenKeyEx(IntPtr hkey, string lpszSubKey, int ulOptions, int samDesired, ref IntPtr phkResult);

        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
        internal static extern int RegOpenKeyEx(IntPtr hkey, IntPtr lpszSubKey, int ulOptions, int samDesired, ref IntPtr phkResult);

        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", ExactSpelling = true)]
        internal static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// The value name is a raw pointer here, and type and data are pointers too. lpcbData
        /// carries the buffer size in and the needed or written size out.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto)]
        internal static extern int RegQueryValueEx(IntPtr hkey, IntPtr lpszValueName, IntPtr lpdwReserved, IntPtr lpdwType, IntPtr lpbData, ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto)]
        internal static extern int RegQueryValueEx(IntPtr hkey, string lpszValueName, IntPtr lpdwReserved, ref int lpdwType, IntPtr lpbData, ref int lpcbData);

        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderLocation", ExactSpelling = true)]
        internal static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, ref IntPtr pidl);

        [DllImport("shell32.dll", EntryPoint = "SHGetPathFromIDList", CharSet = CharSet.Auto)]
        internal static extern int SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

        /// <summary>
        /// The A and W copy routines are imported separately with ExactSpelling, so the caller
        /// picks the width explicitly instead of relying on CharSet.Auto.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "lstrcpyA", ExactSpelling = true)]
        internal static extern IntPtr lstrcpyA(IntPtr lpString1, IntPtr lpString2);

        [DllImport("kernel32.dll", EntryPoint = "lstrcpynW", ExactSpelling = true)]
        internal static extern IntPtr lstrcpynW(IntPtr lpString1, IntPtr lpString2, int iMaxLength);

        [DllImport("kernel32.dll", EntryPoint = "lstrcpynA", ExactSpelling = true)]
        internal static extern IntPtr lstrcpynA(IntPtr lpString1, IntPtr lpString2, int iMaxLength);

        /// <summary>
        /// The byte count is passed as IntPtr so it is pointer-sized on both 32-bit and 64-bit
        /// processes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlFillMemory")]
        internal static extern void FillMemory(IntPtr pdst, IntPtr cb, byte ch);

        [DllImport("comctl32.dll", EntryPoint = "InitCommonControlsEx")]
        public static extern bool InitCommonControlsEx(CommonControlsInitInfo icc);

        [DllImport("shell32.dll", EntryPoint = "SHGetMalloc", ExactSpelling = true)]
        internal static extern int SHGetMalloc(out IntPtr ppMalloc);

        /// <summary>
        /// The byte[] overload pins the managed array for the duration of the call. cb must not
        /// exceed the array length or the destination size.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true)]
        internal static extern void CopyMemory(IntPtr pdst, byte[] psrc, int cb);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Auto)]
        internal static extern void CopyMemory(IntPtr pdst, IntPtr psrc, int cb);

        [DllImport("kernel32.dll", EntryPoint = "lstrcpyW", ExactSpelling = true)]
        internal static extern IntPtr lstrcpyW(IntPtr lpString1, IntPtr lpString2);

        [DllImport("user32.dll", EntryPoint = "EnableWindow", ExactSpelling = true)]
        internal static extern bool EnableWindow(IntPtr hWnd, bool enable);

        /// <summary>
        /// CharSet.Unicode with ExactSpelling binds the exact export name. All buffers are raw
        /// pointers, and SetLastError keeps the failure code for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "MultiByteToWideChar", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int MultiByteToWideChar(int CodePage, int dwFlags, IntPtr lpMultiByteStr, int cchMultiByte, IntPtr lpWideCharStr, int cchWideChar);

        [DllImport("kernel32.dll", EntryPoint = "WideCharToMultiByte", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int WideCharToMultiByte(int CodePage, int dwFlags, IntPtr lpWideCharStr, int cchWideChar, IntPtr lpMultiByteStr, int cchMultiByte, IntPtr lpDefaultChar, IntPtr lpUsedDefaultChar);

        [DllImport("user32.dll", EntryPoint = "GetClientRect", ExactSpelling = true)]
        internal static extern int GetClientRect(IntPtr hWnd, ref BoundsRect lpRect);

        /// <summary>
        /// These SendMessage overloads differ only in how wParam and lParam are marshaled. The ref
        /// struct form copies the struct in and back out. The pointer forms need an unsafe caller
        /// that passes memory which stays fixed for the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref NativeItemInfo lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        internal static extern unsafe bool SendMessage(IntPtr hWnd, int msg, IntPtr wParam, NativeItemData* lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        internal static extern unsafe IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, BoundsRect* lParam);

        /// <summary>
        /// A bool wParam is marshaled by default as a four-byte Win32 BOOL, so true arrives as 1.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, bool wParam, IntPtr lParam);

        [DllImport("shell32.dll", EntryPoint = "SHGetDesktopFolder", ExactSpelling = true)]
        internal static extern int SHGetDesktopFolder(out IntPtr ppshf);

        [DllImport("user32.dll", EntryPoint = "MoveWindow", ExactSpelling = true)]
        internal static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("shlwapi.dll", EntryPoint = "SHAutoComplete", ExactSpelling = true)]
        internal static extern IntPtr SHAutoComplete(IntPtr hwndEdit, int flags);

        [DllImport("shlwapi.dll", EntryPoint = "PathIsRoot", CharSet = CharSet.Auto)]
        internal static extern bool PathIsRoot(string pszPath);

        [DllImport("user32.dll", EntryPoint = "GetParent", ExactSpelling = true)]
        internal static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// One overload takes a path string and the other an item-ID pointer. cbSizeFileInfo should
        /// be the marshaled size of NativeFindData so the native side writes within the struct.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
        internal static extern IntPtr SHGetFileInfo(string pszPath, int dwFileAttributes, ref NativeFindData psfi, int cbSizeFileInfo, int uFlags);

        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
        internal static extern IntPtr SHGetFileInfo(IntPtr pidl, int dwFileAttributes, ref NativeFindData psfi, int cbSizeFileInfo, int uFlags);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_GetIcon", ExactSpelling = true)]
        internal static extern IntPtr ImageListGetIcon(IntPtr himl, int i, int flags);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_AddIcon", ExactSpelling = true)]
        internal static extern int ImageListAddIcon(IntPtr himl, IntPtr hicon);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_Duplicate", ExactSpelling = true)]
        internal static extern IntPtr ImageListDuplicate(IntPtr himl);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_GetIconSize", ExactSpelling = true)]
        internal static extern int ImageListGetIconSize(IntPtr himl, ref int cx, ref int cy);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_Create", ExactSpelling = true)]
        internal static extern IntPtr ImageListCreate(int cx, int cy, int flags, int cInitial, int cGrow);

        [DllImport("user32.dll", EntryPoint = "DestroyIcon", ExactSpelling = true)]
        internal static extern int DestroyIcon(IntPtr hicon);

        /// <summary>
        /// PostMessage returns without waiting, so any pointer passed in lParam must stay valid
        /// until the target window handles the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        internal static extern IntPtr PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_SetImageCount", ExactSpelling = true)]
        internal static extern int ImageListSetImageCount(IntPtr himl, uint uNewCount);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_SetOverlayImage", ExactSpelling = true)]
        internal static extern int ImageListSetOverlayImage(IntPtr himl, int iImage, int iOverlay);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool GetWindowRect(IntPtr hWnd, [In, Out] ref BoundsRect rect);

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Auto)]
        internal static extern int GetWindowText(IntPtr hWnd, IntPtr lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "CallWindowProc", CharSet = CharSet.Auto)]
        internal static extern IntPtr CallWindowProc(IntPtr wndProc, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Auto)]
        internal static extern bool SetWindowText(IntPtr hWnd, IntPtr text);

        [DllImport("user32.dll", EntryPoint = "RedrawWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, int flags);

        [DllImport("user32.dll", EntryPoint = "DestroyWindow", CharSet = CharSet.Auto)]
        internal static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_AddMasked", ExactSpelling = true)]
        internal static extern int ImageListAddMasked(IntPtr himl, IntPtr bmp, int crMask);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_GetBkColor", ExactSpelling = true)]
        internal static extern int ImageListGetBkColor(IntPtr himl);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", ExactSpelling = true)]
        internal static extern int DeleteObject(IntPtr hObject);

        /// <summary>
        /// When a delegate is passed, the runtime marshals it to a native function pointer. The
        /// caller must keep that delegate referenced for as long as the window may call it, or the
        /// pointer becomes invalid after collection.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, WindowProcedure wndProc);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, WindowProcedure wndProc);

        /// <summary>
        /// Same entry point as above with an int value. SetWindowLongCompat picks this overload, or
        /// the pointer-sized one below, by process bitness.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int newValue);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr newValue);

        /// <summary>
        /// Bound by export ordinal rather than by name. The method names here are local labels
        /// only.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#2")]
        internal static extern int ShellOrdinalTwo(IntPtr hWnd, int flags, int first, int second, int third, ref NativeHandlePair data);

        [DllImport("shell32.dll", EntryPoint = "#4")]
        internal static extern int ShellOrdinalFour(int hWnd);

        [DllImport("user32.dll", EntryPoint = "CopyImage", ExactSpelling = true)]
        internal static extern IntPtr CopyImage(IntPtr hImage, int nImageType, int nWidth, int nHeight, int dwFlags);

        [DllImport("comctl32.dll", EntryPoint = "ImageList_Destroy", ExactSpelling = true)]
        internal static extern IntPtr ImageListDestroy(IntPtr himl);

        #region Windows Theme API
        /// <summary>
        /// Private and called only by IsThemeSupported and IsThemeSupportedLegacy, after those
        /// methods have checked the OS version and that the module is present.
        /// </summary>
        [DllImport("UxTheme.dll", EntryPoint = "IsAppThemed", CharSet = CharSet.Auto)]
        private static extern bool IsAppThemed();

        [DllImport("UxTheme.dll", EntryPoint = "IsThemeActive", CharSet = CharSet.Auto)]
        private static extern bool IsThemeActive();

        /// <summary>
        /// CharSet.Unicode with ExactSpelling marshals pszSubAppName as UTF-16 to the exact export
        /// name. The sub-ID list is passed as a raw pointer, so IntPtr.Zero can be given.
        /// </summary>
        [DllImport("UxTheme.dll", EntryPoint = "SetWindowTheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, IntPtr pszSubIdList);
        #endregion

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Uses CharSet.Ansi because export names are looked up as single-byte strings. The
        /// lpProcName string is marshaled that way whatever the platform width.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("shell32.dll", EntryPoint = "DllGetVersion", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int DllGetVersion(ref NativeColumnData pdvi);

        /// <summary>
        /// Returns int, so on a 64-bit process a pointer-sized value would be cut off.
        /// GetWindowLongCompat uses this only when IntPtr.Size is 4.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr", CharSet = CharSet.Auto)]
        internal static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos", ExactSpelling = true)]
        internal static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, int flags);

        /// <summary>
        /// Runs once before the first access to any static member. If a resource string is not a
        /// valid GUID format, the Guid constructor throws here, and the class then fails with
        /// TypeInitializationException on every later use.
        /// </summary>
        static NativeMethods()
        {
            DesktopFolderIid = new Guid(StringResources.ReadString(7412));
            MallocIid = new Guid(StringResources.ReadString(7485));
            ShellFolderIid = new Guid(StringResources.ReadString(7558));
            NullHandle = IntPtr.Zero;
            // InvalidIndex and NoIndex both start at -1.
            InvalidIndex = -1;
            NoIndex = -1;
            // A SystemDefaultCharSize of 1 means the single-byte branch. This is the same test
            // IsUnicodeSystem uses, so the message numbers chosen here always agree with that
            // property.
            if (Marshal.SystemDefaultCharSize == 1)
            {
                TTM_ADDTOOL = 1028;
                TTM_UPDATETIPTEXT = 1036;
                CBEM_INSERTITEM = 1025;
                CBEM_SETITEM = 1029;
                CBEM_GETITEM = 1028;
                TTM_DELTOOL = 1029;
                CharSetFlag = 1;
                // 260 in the single-byte branch. The two-byte branch below uses 520, which is 260
                // doubled for its two-byte characters.
                MaxPathBytes = 260;
            }
            else
            {
                // The two-byte branch takes most of its message numbers from the named constants
                // above. For example, TTM_ADDTOOL becomes ThousandSeventyFour (1074) instead of
                // 1028.
                TTM_ADDTOOL = ThousandSeventyFour;
                TTM_UPDATETIPTEXT = ThousandEightyOne;
                CBEM_INSERTITEM = ThousandThirtyFive;
                CBEM_SETITEM = 1036;
                CBEM_GETITEM = ThousandThirtySeven;
                TTM_DELTOOL = ThousandSeventyFive;
                CharSetFlag = 5;
                MaxPathBytes = 520;
            }
            // int.MinValue + 8 = -2147483640 and int.MinValue + 1 = -2147483647.
            MinValuePlusEight = -2147483640;
            MinValuePlusOne = -2147483647;
            IntMinimum = int.MinValue;
            // new IntPtr(int) sign-extends on a 64-bit process, so this pointer holds
            // 0xFFFFFFFF80000000 there and 0x80000000 on a 32-bit process.
            IntMinPointer = new IntPtr(int.MinValue);
        }

        /// <summary>
        /// IntPtr.Size is 4 only in a 32-bit process, which uses SetWindowLong. Otherwise
        /// SetWindowLongPtr is used, which stores a full 64-bit procedure address. The returned
        /// previous value should be kept if the old procedure is later restored or passed to
        /// CallWindowProc.
        /// </summary>
        internal static IntPtr SetWindowLongCompat(IntPtr hWnd, int nIndex, WindowProcedure wndProc)
        {
            if (IntPtr.Size == 4)
                return SetWindowLong(hWnd, nIndex, wndProc);

            return SetWindowLongPtr(hWnd, nIndex, wndProc);
        }

        internal static IntPtr SetWindowLongCompat(IntPtr hWnd, int nIndex, IntPtr newValue)
        {
            if (IntPtr.Size == 4)
                return SetWindowLong(hWnd, nIndex, (int)newValue);

            return SetWindowLongPtr(hWnd, nIndex, newValue);
        }

        /// <summary>
        /// Passes 1 as the image type and 0 as the flags, so callers only choose the target width
        /// and height. The returned handle is a new image that the caller owns.
        /// </summary>
        internal static IntPtr CopyImageHandle(IntPtr hImage, int cx, int cy)
        {
            return CopyImage(hImage, 1, cx, cy, 0);
        }

        /// <summary>
        /// SHGetMalloc hands back an interface pointer that holds one reference.
        /// Marshal.GetObjectForIUnknown builds a runtime-callable wrapper that takes its own
        /// reference, and Marshal.Release then drops the first one, so the wrapper alone controls
        /// the lifetime. The as cast yields null if the object does not support IMemoryAllocator.
        /// </summary>
        internal static IMemoryAllocator GetShellMalloc()
        {
            IntPtr pointer;
            SHGetMalloc(out pointer);
            IMemoryAllocator malloc = Marshal.GetObjectForIUnknown(pointer) as IMemoryAllocator;
            Marshal.Release(pointer);
            return malloc;
        }

        /// <summary>
        /// Follows the same reference pattern as GetShellMalloc: the wrapper holds its own
        /// reference, the raw one is released, and the as cast yields null if IShellFolder is not
        /// supported.
        /// </summary>
        internal static IShellFolder GetDesktopFolder()
        {
            IntPtr pointer;
            SHGetDesktopFolder(out pointer);
            IShellFolder folder = Marshal.GetObjectForIUnknown(pointer) as IShellFolder;
            Marshal.Release(pointer);
            return folder;
        }

        /// <summary>
        /// True on two-byte systems. This is the inverse of the test the static constructor uses to
        /// pick the single-byte message numbers.
        /// </summary>
        internal static bool IsUnicodeSystem
        {
            get
            {
                return Marshal.SystemDefaultCharSize != 1;
            }
        }

        /// <summary>
        /// Adds dwOffset in bytes, not in struct units, by casting to byte*. For example, base
        /// 0x1000 with offset 8 gives 0x1008, and a negative offset moves backward.
        /// </summary>
        internal static IntPtr OffsetPointer(IntPtr pStructBase, int dwOffset)
        {
            unsafe
            {
                return (IntPtr)((byte*)(void*)pStructBase + dwOffset);
            }
        }

        /// <summary>
        /// Masks to the low 16 bits and then sign-extends through short. For example, 0x0001FFFF
        /// gives 0xFFFF, which becomes -1, while 0x00001234 gives 4660.
        /// </summary>
        internal static int GetLoWord(int i)
        {
            return unchecked((short)(i & 0xFFFF));
        }

        /// <summary>
        /// Takes the low 32 bits of the pointer, shifts right by 16 and masks, then sign-extends
        /// through short. For example, 0x80010000 becomes int -2147418112. The arithmetic shift
        /// gives 0xFFFF8001, the mask leaves 0x8001, and short turns that into -32767.
        /// </summary>
        internal static int GetHiWord(IntPtr i)
        {
            unchecked
            {
                return (short)((((int)(long)i) >> 16) & 0xFFFF);
            }
        }

        /// <summary>
        /// Like GetLoWord but takes a pointer. Only the lowest 16 bits survive, and they are
        /// sign-extended, so 0xFFFF gives -1.
        /// </summary>
        internal static int GetLoWordOfPointer(IntPtr i)
        {
            unchecked
            {
                return (short)(((int)(long)i) & 0xFFFF);
            }
        }

        /// <summary>
        /// Returns true only when every check passes: the platform is Win32NT at version 5.1 or
        /// later, OSFeature reports themes present, the module is loaded or loadable, the named
        /// export exists, IsAppThemed is true and, last, IsThemeActive is true. For example,
        /// version 5.0 fails at once, while 6.1 passes the version check because its major version
        /// is above 5. Short-circuiting means the theme API is called only after the module and
        /// export checks succeed.
        /// </summary>
        internal static bool IsThemeSupported()
        {
            OperatingSystem os = Environment.OSVersion;
            bool isXpOrLater = os.Platform == PlatformID.Win32NT
                && (os.Version.Major > 5 || (os.Version.Major == 5 && os.Version.Minor >= 1));
            bool themesPresent = false;
            bool procFound = false;
            if (isXpOrLater)
            {
                themesPresent = System.Windows.Forms.OSFeature.Feature.GetVersionPresent(System.Windows.Forms.OSFeature.Themes) != null;
                IntPtr module = GetModuleHandle(StringResources.ReadString(7331));
                // Looks for an already-loaded module first and loads it only if it is absent. If
                // both calls return zero, the method returns false before any lookup of an export.
                if (module == IntPtr.Zero)
                    module = LoadLibrary(StringResources.ReadString(7331));
                if (module == IntPtr.Zero)
                    return false;
                procFound = GetProcAddress(module, StringResources.ReadString(7356)) != IntPtr.Zero;
            }
            if (isXpOrLater && themesPresent && procFound && IsAppThemed())
                return IsThemeActive();
            return false;
        }

        /// <summary>
        /// Repeats IsThemeSupported step for step, except that the export looked up comes from
        /// resource id 7391 instead of 7356. Keep the two in step if the checks change.
        /// </summary>
        internal static bool IsThemeSupportedLegacy()
        {
            OperatingSystem os = Environment.OSVersion;
            bool isXpOrLater = os.Platform == PlatformID.Win32NT
                && (os.Version.Major > 5 || (os.Version.Major == 5 && os.Version.Minor >= 1));
            bool themesPresent = false;
            bool procFound = false;
            if (isXpOrLater)
            {
                themesPresent = System.Windows.Forms.OSFeature.Feature.GetVersionPresent(System.Windows.Forms.OSFeature.Themes) != null;
                IntPtr module = GetModuleHandle(StringResources.ReadString(7331));
                if (module == IntPtr.Zero)
                    module = LoadLibrary(StringResources.ReadString(7331));
                if (module == IntPtr.Zero)
                    return false;
                procFound = GetProcAddress(module, StringResources.ReadString(7391)) != IntPtr.Zero;
            }
            if (isXpOrLater && themesPresent && procFound && IsAppThemed())
                return IsThemeActive();
            return false;
        }

        /// <summary>
        /// Zero counts as non-negative, so 0 returns true and -1 returns false.
        /// </summary>
        internal static bool IsNonNegative(int value)
        {
            return value >= 0;
        }

        /// <summary>
        /// Both ushort values are promoted to int before the shift. For example, low 2 and high 1
        /// give 65538. A high word of 0x8000 or more sets the sign bit, so high 0x8000 with low 0
        /// gives int.MinValue.
        /// </summary>
        internal static int MakeLongFromWords(ushort low, ushort high)
        {
            return high << 16 | low;
        }

        /// <summary>
        /// A 32-bit process reads through GetWindowLong and widens the int result to IntPtr. Any
        /// other process uses GetWindowLongPtr, so the full pointer-sized value is returned.
        /// </summary>
        internal static IntPtr GetWindowLongCompat(IntPtr hWnd, int nIndex)
        {
            if (IntPtr.Size == 4)
                return (IntPtr)GetWindowLong(hWnd, nIndex);

            return GetWindowLongPtr(hWnd, nIndex);
        }

        /// <summary>
        /// The signature native code calls as a window procedure. An instance passed to
        /// SetWindowLongCompat must stay referenced by the caller while the window can still call
        /// it.
        /// </summary>
        internal delegate IntPtr WindowProcedure(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam);
    }

    #endregion
}
