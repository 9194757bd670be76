/*
 * Gathers the Windows, shell, COM and common-control declarations the file view control calls
 * into, all as static members of one internal class. The contents are message and flag constants,
 * interface and class GUIDs, DllImport entry points, and small helpers that pack or split numbers,
 * test HRESULTs, copy strings into unmanaged memory and look up system icon indexes. Some values
 * depend on character width, such as list view, header and notification message ids and the GCS
 * and SHCNF flags. For each of these the static constructor points a static field at its ANSI or
 * wide variant, chosen by Marshal.SystemDefaultCharSize. As a result, a message sent through one
 * of the CharSet.Auto SendMessage overloads carries a struct whose strings have the width that
 * message id expects. StringCopyToUnmanagedMem and UniToTStr make the same choice through
 * IsUnicode. The version and theme probes recompute their answer from the OS, comctl32.dll exports
 * and UxTheme on every call.
 */
namespace LogicNP.FileViewControl
{
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using System.Drawing;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;
using Microsoft.Win32;

/// <summary>
/// Under code access security, calls into the DllImport methods of this class skip the stack walk
/// for unmanaged code permission that would otherwise run on every call.
/// </summary>
[SuppressUnmanagedCodeSecurity]
internal class Win32 {
    /// <summary>
    /// A clipboard format name, not an id. RegisterClipboardFormat turns it into a numeric format
    /// id, and every process that registers the same name gets the same id.
    /// </summary>
    internal const string CFSTR_SHELLIDLIST = "Shell IDList Array";

    #region Constants
    /// <summary>
    /// Zero pointer for optional pointer arguments. UniToTStr, for example, passes it as both
    /// default-char arguments of WideCharToMultiByte.
    /// </summary>
    internal static IntPtr NULL = new IntPtr(0);

    /// <summary>
    /// System color indexes for GetSysColor; more of them (button face, highlight, menu) are
    /// declared further down.
    /// </summary>
    internal const int COLOR_WINDOW = 5;
    internal const int COLOR_WINDOWTEXT = 8;

    /// <summary>
    /// The Windows BOOL values. Many imports here declare BOOL arguments and results as int, such
    /// as fDeleteOnRelease, bManualReset and fWaitAll.
    /// </summary>
    internal const int TRUE = 1;
    internal const int FALSE = 0;
    internal const int NOERROR = 0;
    /// <summary>
    /// The hex literal is above int.MaxValue, so unchecked reinterprets its bits as a negative int,
    /// and a negative value is what FAILED tests for. MAKE_HRESULT(1, 7, 0x57) builds the same
    /// value: 0x80000000 | 0x70000 | 0x57 = 0x80070057.
    /// </summary>
    internal const int E_INVALIDARG = unchecked((int)0x80070057);
    internal const int DV_E_DVASPECT = unchecked((int)0x8004006B);
    /// <summary>
    /// These are positive status codes, so SUCCEEDED is true for them and FAILED is false. Code
    /// that must tell a drop apart from a cancel has to compare for equality, not use those tests.
    /// </summary>
    internal const int DATA_S_SAMEFORMATETC = 0x00040130;
    internal const int DRAGDROP_S_DROP = 0x00040100;
    internal const int DRAGDROP_S_CANCEL = 0x00040101;
    internal const int DRAGDROP_S_USEDEFAULTCURSORS = 0x00040102;
    internal const int GMEM_DDESHARE = 0x2000;
    internal const int AC_SRC_ALPHA = 0x01;
    internal const int CSIDL_DESKTOP = 0x0000;
    internal const int CSIDL_TEMPLATES = 0x0015;
    /// <summary>
    /// Flag for LVM_GETNEXTITEM. With -1 as the start index, the search begins before the first
    /// item and returns the first selected index, or -1 when nothing is selected.
    /// </summary>
    internal const int LVNI_SELECTED = 0x0002;
    internal const int MFS_GRAYED = 0x0003;
    internal const int SW_NORMAL = 1;
    /// <summary>
    /// Property ids inside the FMTID_Storage property set. Paired with that GUID, PID_STG_SIZE, for
    /// example, names the size column of a shell folder.
    /// </summary>
    internal const int PID_STG_STORAGETYPE = 4;
    internal const int PID_STG_SIZE = 12;
    internal const int PID_STG_WRITETIME = 14;
    /// <summary>
    /// Source flags for the fSources argument of SHChangeNotifyRegister: interrupt-level events
    /// come from the file system, shell-level ones from shell operations.
    /// </summary>
    internal const int SHCNRF_InterruptLevel = 0x0001;
    internal const int SHCNRF_ShellLevel = 0x0002;
    /// <summary>
    /// SafeArrayGetLBound and SafeArrayGetUBound number dimensions from 1, so this is the nDim to
    /// pass for a one-dimensional array.
    /// </summary>
    internal const int SAFEARRAY_FIRST_DIMENSION = 1;
    // The first command id given to a shell context menu: a command's verb is its id less this.
    internal const int MENUID_FIRST = 10;

    /// <summary>
    /// The four LVS view values 0 to 3 are one two-bit field, not independent bits. That is why
    /// this enum has no [Flags], and a view is read by masking the style with LVS_TYPEMASK before
    /// comparing. The border members are window style bits that sit in other positions.
    /// </summary>
    internal enum ControlStyles : int
    {
        LVS_ICON = 0x0000,
        LVS_REPORT = 0x0001,
        LVS_SMALLICON = 0x0002,
        LVS_LIST = 0x0003,
        WS_BORDER = 0x00800000,
        WS_EX_CLIENTEDGE = 0x00000200,
    }

    /// <summary>
    /// Same bit values as the LVIF_ int constants below, typed for an unsigned LVITEM mask. [Flags]
    /// allows combining them with | into one mask value.
    /// </summary>
    [Flags]
    internal enum ListViewItemFlags : uint
    {
        LVIF_TEXT = 0x0001,
        LVIF_IMAGE = 0x0002,
        LVIF_PARAM = 0x0004,
        LVIF_STATE = 0x0008,
        LVIF_GROUPID = 0x0100,
    }

    /// <summary>
    /// Resolve flags for a shell link. SLR_NO_UI keeps resolution from showing a dialog, and
    /// SLR_NOSEARCH and SLR_NOTRACK limit how far it looks for a moved target.
    /// </summary>
    [Flags]
    internal enum LinkFlags : uint
    {
        SLR_NO_UI = 0x0001,
        SLR_NOUPDATE = 0x0008,
        SLR_NOSEARCH = 0x0010,
        SLR_NOTRACK = 0x0020,
    }

    /// <summary>
    /// Both count as success under SUCCEEDED. S_FALSE, 1, means the call worked but answered no, so
    /// code that needs a yes must compare against S_OK.
    /// </summary>
    internal const int S_OK = 0;
    internal const int S_FALSE = 1;

    /// <summary>
    /// FILE_ATTRIBUTE_NORMAL is what SysIconIndexFromExtension claims for its name, so the shell
    /// picks the icon of a plain file of that extension.
    /// </summary>
    internal const int FILE_ATTRIBUTE_NORMAL = 0x00000080;
    internal const int FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
    internal const int FILE_ATTRIBUTE_HIDDEN = 0x00000002;
    /// <summary>
    /// Passed to CreateFile; the system deletes the file once the last handle to it is closed.
    /// </summary>
    internal const int FILE_FLAG_DELETE_ON_CLOSE = 0x04000000;

    internal const int SFGAO_EXTRACTTHUMBNAIL = 0x04000000;
    /// <summary>
    /// SHGFI_ flags are ORed into the uFlags of SHGetFileInfo. SHGFI_LARGEICON is 0, so large icons
    /// are what you get whenever SHGFI_SMALLICON is absent, and ORing in the large flag changes
    /// nothing.
    /// </summary>
    internal const int SHGFI_TYPENAME = 0x400;
    /// <summary>
    /// Makes SHGetFileInfo use the shell's icon size instead of the system metric. The
    /// SysIconIndexFrom helpers always add it, together with SHGFI_SYSICONINDEX.
    /// </summary>
    internal const int SHGFI_SHELLICONSIZE = 0x004;
    internal const int SHGFI_SYSICONINDEX = 0x4000;
    internal const int SHGFI_OPENICON = 0x000000002;
    internal const int SHGFI_LARGEICON = 0x000000000;
    internal const int SHGFI_SMALLICON = 0x000000001;
    internal const int SHGFI_USEFILEATTRIBUTES = 0x00000010;
    internal const int SHGFI_ATTRIBUTES = 0x00000800;
    internal const int SHGFI_DISPLAYNAME = 0x000000200;
    internal const int SHGFI_PIDL = 0x000000008;
    /// <summary>
    /// With SHGFI_ATTRIBUTES, tells SHGetFileInfo that dwAttributes in SHFILEINFO already holds, on
    /// input, the attributes wanted, so only those are looked up.
    /// </summary>
    internal const int SHGFI_ATTR_SPECIFIED = 0x00020000;
    internal const int SHGFI_ICON = 0x000000100;

    /// <summary>
    /// Flags for ImageList_Create: one color depth (8, 24 or 32 bit) ORed with ILC_MASK when a
    /// transparency mask is to be kept.
    /// </summary>
    internal const int ILC_COLOR32 = 0x00000020;
    internal const int ILC_MASK = 0x00000001;
    internal const int ILC_COLOR8 = 0x00000008;
    /// <summary>
    /// Draw style for ImageList_GetIcon and related calls. ILD_NORMAL is what ImageList_ExtractIcon
    /// asks for.
    /// </summary>
    internal const int ILD_NORMAL = 0;
    internal const int ILD_TRANSPARENT = 1;
    internal const int ILC_COLOR24 = 0x00000018;

    internal const int CATSORT_DEFAULT = 0;

    /// <summary>
    /// Image types for the uType of CopyImage; CopyIcon below passes IMAGE_ICON.
    /// </summary>
    internal const int IMAGE_BITMAP = 0;
    internal const int IMAGE_ICON = 1;
    internal const int IMAGE_CURSOR = 2;
    internal const int LR_LOADFROMFILE = 0x00000010;
    internal const int LR_CREATEDIBSECTION = 0x00002000;

    /// <summary>
    /// MF_BYCOMMAND, MF_STRING and MF_ENABLED are all 0, so they are the defaults. A flag word
    /// without MF_BYPOSITION addresses an item by command id, and one without MF_GRAYED or
    /// MF_SEPARATOR makes an enabled text item.
    /// </summary>
    internal const int MF_POPUP = 0x00000010;
    internal const int MF_SEPARATOR = 0x00000800;
    internal const int MF_BYPOSITION = 0x00000400;
    internal const int MF_BYCOMMAND = 0x00000000;
    internal const int MF_STRING = 0x00000000;
    internal const int MF_ENABLED = 0x00000000;
    internal const int MF_GRAYED = 0x00000001;
    internal const int MF_OWNERDRAW = 0x00000100;

    /// <summary>
    /// Bits for the fMask of MENUITEMINFO that tell GetMenuItemInfo and SetMenuItemInfo which
    /// fields to read or write. MIIM_TYPE is the older form covering type and string at once;
    /// MIIM_FTYPE, MIIM_STRING and MIIM_BITMAP are the split form.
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

    /// <summary>
    /// Mask and style for MENUINFO with GetMenuInfo and SetMenuInfo. MNS_CHECKORBMP lets an item
    /// bitmap share the check-mark column, so the menu needs no extra column for it.
    /// </summary>
    internal const uint MIM_STYLE = 0x00000010;

    internal const uint MNS_CHECKORBMP = 0x04000000;
    /// <summary>
    /// Item type and state values for MENUITEMINFO. MFS_GRAYED, declared near the top, has the same
    /// value 3 as MFS_DISABLED, so either name sets the same bits.
    /// </summary>
    internal const int MFT_MENUBARBREAK = 0x00000020;
    internal const int MFT_MENUBREAK = 0x00000040;
    internal const int MFT_OWNERDRAW = 0x00000100;
    internal const int MFT_RADIOCHECK = 0x00000200;
    internal const int MFT_SEPARATOR = 0x00000800;
    internal const int MFT_STRING = 0x00000000;
    internal const int MFS_CHECKED = 0x00000008;
    internal const int MFS_DEFAULT = 0x00001000;
    internal const int MFS_DISABLED = 0x00000003;
    internal const int MFS_HILITE = 0x00000080;

    /// <summary>
    /// wParam 0 stops a window from repainting and 1 turns painting back on. This lets many item
    /// changes be made with a single repaint at the end.
    /// </summary>
    internal const int WM_SETREDRAW = 0x000B;

    /// <summary>
    /// Flags for IContextMenu.QueryContextMenu. CMF_DEFAULTONLY asks only for the default verb,
    /// CMF_EXTENDEDVERBS adds the verbs shown with Shift held, and CMF_CANRENAME allows a rename
    /// entry.
    /// </summary>
    internal const int CMF_EXPLORE = 0x00000004;
    internal const int CMF_EXTENDEDVERBS = 0x00000100;
    internal const int CMF_CANRENAME = 0x00000010;
    internal const int CMF_DEFAULTONLY = 0x00000001;

    /// <summary>
    /// With TPM_RETURNCMD, TrackPopupMenu returns the chosen command id directly instead of posting
    /// WM_COMMAND, and returns 0 when the menu is dismissed.
    /// </summary>
    internal const int TPM_LEFTALIGN = 0x0000;
    internal const int TPM_RETURNCMD = 0x0100;
    internal const int TPM_RIGHTBUTTON = 0x0002;

    /// <summary>
    /// GetCommandString types for IContextMenu. Each wide value is the ANSI value plus 4. GCS_VERB
    /// and GCS_HELPTEXT are static and stay 0 until the static constructor picks a width.
    /// </summary>
    internal const int GCS_VERBA = 0;
    internal static int GCS_VERB;
    internal const int GCS_VERBW = 4;

    internal const int GCS_HELPTEXTA = 1;
    internal static int GCS_HELPTEXT;
    internal const int GCS_HELPTEXTW = 5;
    internal const int SW_SHOWNORMAL = 1;

    /// <summary>
    /// SetWindowPos flags. SWP_DRAWFRAME shares the value 0x20 with SWP_FRAMECHANGED, and that flag
    /// makes a window recompute its frame after a style change written through SetWindowLongInt.
    /// </summary>
    internal const int SWP_NOSIZE = 0x0001;
    internal const int SWP_NOMOVE = 0x0002;
    internal const int SWP_NOZORDER = 0x0004;
    internal const int SWP_NOREDRAW = 0x0008;
    internal const int SWP_NOACTIVATE = 0x0010;
    internal const int SWP_FRAMECHANGED = 0x0020;
    internal const int SWP_DRAWFRAME = 0x0020;
    internal const int SWP_NOOWNERZORDER = 0x0200;

    /// <summary>
    /// wParam of LVM_SETIMAGELIST, choosing which of the list view's image lists is replaced.
    /// </summary>
    internal const int LVSIL_NORMAL = 0;
    internal const int LVSIL_SMALL = 1;
    internal const int LVSIL_STATE = 2;

    /// <summary>
    /// LVGROUP mask bits for LVM_INSERTGROUP, naming the group id and header text fields as valid.
    /// </summary>
    internal const int LVGF_GROUPID = 0x10;
    internal const int LVGF_HEADER = 0x00000001;

    /// <summary>
    /// Negative nIndex values for GetWindowLongInt and SetWindowLongInt, selecting the extended
    /// style word.
    /// </summary>
    internal const int GWL_EXSTYLE = -20;
    internal const int SM_CYMENU = 0x000F;

    /// <summary>
    /// itemAction and itemState values of a DRAWITEMSTRUCT received with WM_DRAWITEM for
    /// owner-drawn menu items.
    /// </summary>
    internal const Int32 ODA_SELECT = 0x0002;
    internal const Int32 ODA_DRAWENTIRE = 0x0001;

    internal const Int32 ODS_SELECTED = 0x0001;

    /// <summary>
    /// DT_VCENTER only takes effect together with DT_SINGLELINE, so centering text vertically with
    /// DrawText needs both.
    /// </summary>
    internal const Int32 DT_VCENTER = 0x0004;
    internal const Int32 DT_SINGLELINE = 0x0020;

    internal const Int32 LVNI_FOCUSED = 0x0001;

    /// <summary>
    /// 0xFFFFFFFF read back as int is -1. ImageList_SetBkColor takes it to mean no background
    /// color, so images keep their mask transparency.
    /// </summary>
    internal static int CLR_NONE = unchecked((int)0xFFFFFFFF);

    /// <summary>
    /// List view message ids are this base plus an offset, for example LVM_SETCOLUMNWIDTH = 0x1000
    /// + 30 = 0x101E.
    /// </summary>
    internal const int LVM_FIRST = 0x1000;
    internal const int LVM_REDRAWITEMS = LVM_FIRST + 21;
    internal const int LVM_DELETEALLITEMS = LVM_FIRST + 9;
    internal const int LVM_SETCOLUMNWIDTH = LVM_FIRST + 30;
    internal const int LVM_REMOVEALLGROUPS = LVM_FIRST + 160;
    internal const int LVM_ENABLEGROUPVIEW = LVM_FIRST + 157;
    internal const int LVM_SCROLL = LVM_FIRST + 20;
    internal const int LVM_GETITEMCOUNT = LVM_FIRST + 4;
    internal const int LVM_SETITEMSTATE = LVM_FIRST + 43;
    internal const int LVM_HITTEST = LVM_FIRST + 18;
    internal const int LVM_GETNEXTITEM = LVM_FIRST + 12;
    internal const int LVM_GETSELECTEDCOUNT = LVM_FIRST + 50;
    internal const int LVM_GETITEMSTATE = LVM_FIRST + 44;
    internal const int LVM_GETEDITCONTROL = LVM_FIRST + 24;
    internal const int LVM_GETHEADER = LVM_FIRST + 31;
    internal const int LVM_DELETEITEM = LVM_FIRST + 8;
    internal const int LVM_SORTGROUPS = LVM_FIRST + 158;
    internal const int LVM_SORTITEMS = LVM_FIRST + 48;
    internal const int LVM_SORTITEMSEX = LVM_FIRST + 81;
    internal const int LVM_SETSELECTEDCOLUMN = LVM_FIRST + 140;

    /// <summary>
    /// wParam of LVM_SETEXTENDEDLISTVIEWSTYLE is a mask and lParam holds the new values, so only
    /// the extended style bits named in the mask change.
    /// </summary>
    internal const int LVM_SETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 54;
    internal const int LVM_SETBKCOLOR = LVM_FIRST + 1;
    internal const int LVM_SETTEXTCOLOR = LVM_FIRST + 36;
    internal const int LVM_SETTEXTBKCOLOR = LVM_FIRST + 38;

    internal const int LVM_SETIMAGELIST = LVM_FIRST + 3;
    internal const int LVM_GETBKCOLOR = LVM_FIRST + 0;
    internal const int LVM_GETITEMRECT = LVM_FIRST + 14;
    internal const int LVM_GETSUBITEMRECT = LVM_FIRST + 56;
    internal const int LVM_DELETECOLUMN = LVM_FIRST + 28;
    internal const int LVM_INSERTGROUP = LVM_FIRST + 145;
    internal const int LVM_SETICONSPACING = LVM_FIRST + 53;
    internal const int LVM_ENSUREVISIBLE = LVM_FIRST + 19;
    internal const int LVM_UPDATE = LVM_FIRST + 42;

    /// <summary>
    /// These take wParam as the column count and lParam as a pointer to an int array of that
    /// length, holding column indexes in display order.
    /// </summary>
    internal const int LVM_GETCOLUMNORDERARRAY = LVM_FIRST + 59;
    internal const int LVM_SETCOLUMNORDERARRAY = LVM_FIRST + 58;

    internal const int LVM_ARRANGE = LVM_FIRST + 22;

    /// <summary>
    /// LVM_INSERTMARKHITTEST takes a POINT in wParam and an LVINSERTMARK in lParam, which is what
    /// the SendMessage overload taking ref POINT and ref LVINSERTMARK matches. LVIM_AFTER in
    /// dwFlags places the mark after the item instead of before it.
    /// </summary>
    internal const int LVM_INSERTMARKHITTEST = LVM_FIRST + 168;
    internal const int LVM_SETINSERTMARK = LVM_FIRST + 166;
    internal const int LVIM_AFTER = 0x00000001;
    /// <summary>
    /// LVM_SETITEMPOSITION32 takes the item index in wParam and a POINT in lParam;
    /// LVM_GETITEMPOSITION fills a POINT the same way.
    /// </summary>
    internal const int LVM_SETITEMPOSITION32 = LVM_FIRST + 49;
    internal const int LVM_GETITEMPOSITION = LVM_FIRST + 16;

    /// <summary>
    /// Each unsuffixed field is copied by the static constructor from its A or W sibling. The wide
    /// ids differ from the ANSI ones by a fixed offset: INSERTITEM is FIRST + 7 against FIRST + 77.
    /// </summary>
    internal static int LVM_INSERTITEM;
    internal static int LVM_INSERTITEMA = LVM_FIRST + 7;
    internal static int LVM_INSERTITEMW = LVM_FIRST + 77;
    internal static int LVM_SETITEMTEXT;
    internal static int LVM_SETITEMTEXTA = LVM_FIRST + 46;
    internal static int LVM_SETITEMTEXTW = LVM_FIRST + 116;
    internal static int LVM_GETITEM;
    internal static int LVM_GETITEMA = LVM_FIRST + 5;
    internal static int LVM_GETITEMW = LVM_FIRST + 75;
    internal static int LVM_SETITEM;
    internal static int LVM_SETITEMA = LVM_FIRST + 6;
    internal static int LVM_SETITEMW = LVM_FIRST + 76;
    internal static int LVM_EDITLABEL;
    internal static int LVM_EDITLABELA = LVM_FIRST + 23;
    internal static int LVM_EDITLABELW = LVM_FIRST + 118;
    internal static int LVM_GETITEMTEXT;
    internal static int LVM_GETITEMTEXTA = LVM_FIRST + 45;
    internal static int LVM_GETITEMTEXTW = LVM_FIRST + 115;
    internal static int LVM_INSERTCOLUMN;
    internal static int LVM_INSERTCOLUMNA = LVM_FIRST + 27;
    internal static int LVM_INSERTCOLUMNW = LVM_FIRST + 97;
    internal static int LVM_SETBKIMAGE;
    internal static int LVM_SETBKIMAGEA = LVM_FIRST + 68;
    internal static int LVM_SETBKIMAGEW = LVM_FIRST + 138;

    /// <summary>
    /// Common notification codes are negative and count down from NM_FIRST, for example NM_CLICK =
    /// 0 - 2 = -2. WM_NOTIFY handlers compare them with the code field of NMHDR.
    /// </summary>
    internal const int NM_FIRST = 0;
    internal const int NM_CLICK = NM_FIRST - 2;
    internal const int NM_DBLCLK = NM_FIRST - 3;
    internal const int NM_RCLICK = NM_FIRST - 5;
    internal const int NM_CUSTOMDRAW = NM_FIRST - 12;

    /// <summary>
    /// Header messages count up from 0x1200, and header notifications count down from -300, for
    /// example HDN_ENDTRACKW = -300 - 27 = -327.
    /// </summary>
    internal const int HDM_FIRST = 0x1200;
    internal const int HDN_FIRST = -300;
    internal const int HDN_ENDTRACKW = (HDN_FIRST - 27);
    internal const int HDN_DIVIDERDBLCLICKW = (HDN_FIRST - 25);

    internal const int ETO_OPAQUE = 0x0002;

    /// <summary>
    /// Stays 0 until the static constructor copies HDM_GETITEMA or HDM_GETITEMW into it; the ANSI
    /// id is HDM_FIRST + 3 and the wide one HDM_FIRST + 11.
    /// </summary>
    internal static int HDM_GETITEM;

    internal static int HDM_GETITEMA = HDM_FIRST + 3;

    internal static int HDM_GETITEMW = HDM_FIRST + 11;

    internal static int HDM_SETITEM;

    internal static int HDM_SETITEMA = HDM_FIRST + 4;

    internal static int HDM_SETITEMW = HDM_FIRST + 12;

    internal const int HDM_GETITEMCOUNT = HDM_FIRST + 0;
    internal const int HDM_HITTEST = HDM_FIRST + 6;

    /// <summary>
    /// List view notifications count down from -100. LVN_GETDISPINFOW = -177 and LVN_GETDISPINFOA =
    /// -150, and the static fields hold whichever variant matches the character width.
    /// </summary>
    internal const int LVN_FIRST = -100;
    internal static int LVN_GETINFOTIP;

    internal const int LVN_GETINFOTIPA = LVN_FIRST - 57;

    internal const int LVN_GETINFOTIPW = LVN_FIRST - 58;
    internal const int LVN_DELETEITEM = LVN_FIRST - 3;
    internal const int LVN_ITEMCHANGING = LVN_FIRST - 0;
    internal const int LVN_COLUMNCLICK = LVN_FIRST - 8;
    internal static int LVN_ENDLABELEDIT;

    internal const int LVN_ENDLABELEDITA = LVN_FIRST - 6;

    internal const int LVN_ENDLABELEDITW = LVN_FIRST - 76;
    internal static int LVN_BEGINLABELEDIT;

    internal const int LVN_BEGINLABELEDITA = LVN_FIRST - 5;

    internal const int LVN_BEGINLABELEDITW = LVN_FIRST - 75;
    internal const int LVN_ITEMCHANGED = LVN_FIRST - 1;
    internal const int LVN_BEGINDRAG = LVN_FIRST - 9;
    internal const int LVN_BEGINRDRAG = LVN_FIRST - 11;
    internal static int LVN_GETDISPINFO;

    internal const int LVN_GETDISPINFOA = LVN_FIRST - 50;

    internal const int LVN_GETDISPINFOW = LVN_FIRST - 77;

    /// <summary>
    /// LVITEM state bits. The low byte holds flags such as focus and selection, bits 8 to 11 an
    /// overlay index from INDEXTOOVERLAYMASK, and bits 12 to 15 a state image index from
    /// INDEXTOSTATEIMAGEMASK. The two masks isolate those fields.
    /// </summary>
    internal const int LVIS_FOCUSED = 0x0001;
    internal const int LVIS_SELECTED = 0x0002;
    internal const int LVIS_CUT = 0x0004;
    internal const int LVIS_DROPHILITED = 0x0008;
    internal const int LVIS_OVERLAYMASK = 0x0F00;
    internal const int LVIS_STATEIMAGEMASK = 0xF000;

    internal const int LVIF_TEXT = 0x0001;
    internal const int LVIF_IMAGE = 0x0002;
    internal const int LVIF_PARAM = 0x0004;
    internal const int LVIF_STATE = 0x0008;
    internal const int LVIF_GROUPID = 0x0100;

    internal const int LVCF_FMT = 0x0001;
    internal const int LVCF_TEXT = 0x0004;
    internal const int LVCF_WIDTH = 0x0002;
    internal const int LVCF_SUBITEM = 0x0008;
    internal const int LVCFMT_LEFT = 0;

    /// <summary>
    /// Set in the reply to LVN_GETDISPINFO so the list view stores the supplied text or image and
    /// stops asking for that item.
    /// </summary>
    internal const int LVIF_DI_SETITEM = 0x1000;
    /// <summary>
    /// Placed in RECT.left before LVM_GETITEMRECT is sent, to pick which part of the item's
    /// rectangle comes back.
    /// </summary>
    internal const int LVIR_LABEL = 2;
    internal const int LVIR_ICON = 1;
    internal const int LVIR_BOUNDS = 0;

    /// <summary>
    /// Flags for IExtractIcon.GetIconLocation. GIL_OPENICON asks for the open-folder form and
    /// GIL_FORSHELL says the icon is for shell display.
    /// </summary>
    internal const int GIL_FORSHELL = 0x2;
    internal const int GIL_OPENICON = 0x1;

    /// <summary>
    /// Masks the view out of the window style. For a style of 0x50000201, 0x50000201 &amp; 3 = 1,
    /// which is LVS_REPORT.
    /// </summary>
    internal const int LVS_TYPEMASK = 0x0003;
    internal const int LVS_ICON = 0x0000;
    internal const int LVS_REPORT = 0x0001;
    internal const int LVS_SMALLICON = 0x0002;
    internal const int LVS_LIST = 0x0003;
    internal const int LVS_EDITLABELS = 0x0200;
    internal const int LVS_SHAREIMAGELISTS = 0x0040;
    internal const int WS_VISIBLE = 0x10000000;
    internal const int WS_CHILD = 0x40000000;
    internal const int LVS_AUTOARRANGE = 0x0100;
    internal const int LVS_NOCOLUMNHEADER = 0x4000;
    internal const int LVS_SINGLESEL = 0x0004;
    internal const int LVS_SHOWSELALWAYS = 0x0008;
    internal const int WS_BORDER = 0x00800000;
    internal const int WS_VSCROLL = 0x00200000;
    internal const int WS_HSCROLL = 0x00100000;
    internal const int LVS_NOSORTHEADER = 0x8000;
    internal const int LVS_ALIGNMASK = 0x0c00;
    internal const int WS_EX_CLIENTEDGE = 0x00000200;
    internal const int LVS_EX_DOUBLEBUFFER = 0x00010000;
    internal const int LVS_EX_INFOTIP = 0x00000400;
    internal const int LVS_EX_GRIDLINES = 0x00000001;
    internal const int LVS_EX_FULLROWSELECT = 0x00000020;
    internal const int LVS_EX_BORDERSELECT = 0x00008000;
    internal const int LVS_EX_ONECLICKACTIVATE = 0x00000040;
    internal const int LVS_EX_TWOCLICKACTIVATE = 0x00000080;
    internal const int LVS_EX_TRACKSELECT = 0x00000008;
    internal const int LVS_EX_UNDERLINECOLD = 0x00001000;
    internal const int LVS_EX_UNDERLINEHOT = 0x00000800;
    internal const int LVS_EX_FLATSB = 0x00000100;
    internal const int LVS_EX_SUBITEMIMAGES = 0x00000002;
    internal const int SRCCOPY = 0x00CC0020;
    internal const int LVS_EX_HEADERDRAGDROP = 0x00000010;
    /// <summary>
    /// Values for LVITEM.iImage. -1 makes the list view request the image through LVN_GETDISPINFO,
    /// and -2 shows no image.
    /// </summary>
    internal const int I_IMAGECALLBACK = -1;
    internal const int I_IMAGENONE = -2;
    internal const int GWL_STYLE = -16;
    /// <summary>
    /// Locale and formatting flags for GetDateFormat and GetTimeFormat; LOCALE_NOUSEROVERRIDE
    /// ignores the user's custom formats for the locale.
    /// </summary>
    internal const int LOCALE_NOUSEROVERRIDE = unchecked((int)(0x80000000));
    internal const int DATE_SHORTDATE = 1;
    internal const int TIME_NOSECONDS = 2;
    /// <summary>
    /// Path buffer limit in characters, terminating null included.
    /// </summary>
    internal const int MAX_PATH = 260;

    /// <summary>
    /// LVHT_ONITEM = 0x2 | 0x4 | 0x8 = 0xE, so testing (flags &amp; LVHT_ONITEM) != 0 accepts a hit
    /// on the icon, label or state icon.
    /// </summary>
    internal const int LVHT_NOWHERE = 0x1;
    internal const int LVHT_ONITEMICON = 0x2;
    internal const int LVHT_ONITEMLABEL = 0x4;
    internal const int LVHT_ONITEMSTATEICON = 0x8;
    internal const int LVHT_ONITEM = (LVHT_ONITEMICON | LVHT_ONITEMLABEL | LVHT_ONITEMSTATEICON);

    internal const int STGM_READ = 0x00000000;
    /// <summary>
    /// DrawIconEx flags; DI_NORMAL draws both the mask and the image, and DI_COMPAT uses the
    /// default cursor image.
    /// </summary>
    internal const int DI_NORMAL = 0x0003;
    internal const int DI_COMPAT = 0x0004;

    internal const int SLR_NOSEARCH = 0x0010;
    internal const int SLR_NO_UI = 0x0001;

    /// <summary>
    /// HDITEM mask bits and format flags. HDF_SORTUP and HDF_SORTDOWN draw the sort arrow.
    /// HDF_JUSTIFYMASK picks out the alignment bits so they can be kept when the fmt field is
    /// rewritten.
    /// </summary>
    internal const int HDI_TEXT = 0x0002;
    internal const int HDI_WIDTH = 0x0001;
    internal const int HDI_FORMAT = 4;
    internal const int HDI_BITMAP = 16;

    internal const int HDF_BITMAP = 0x2000;
    internal const int HDF_BITMAP_ON_RIGHT = 0x1000;
    internal const int HDF_SORTUP = 0x0400;
    internal const int HDF_SORTDOWN = 0x0200;
    internal const int HDF_JUSTIFYMASK = 0x0003;

    /// <summary>
    /// SB_LINEUP and SB_LINELEFT are both 0, and SB_LINEDOWN and SB_LINERIGHT are both 1, so the
    /// same wParam value scrolls either bar depending on which scroll message carries it.
    /// </summary>
    internal const int WM_HSCROLL = 0x0114;
    internal const int WM_VSCROLL = 0x0115;
    internal const int WM_TIMER = 0x0113;
    internal const int SB_LINEUP = 0;
    internal const int SB_LINEDOWN = 1;
    internal const int SB_LINERIGHT = 1;
    internal const int SB_LINELEFT = 0;
    internal const int COLOR_BTNFACE = 15;
    internal const int COLOR_3DFACE = 15;
    internal const int COLOR_HIGHLIGHT = 13;
    internal const int COLOR_HIGHLIGHTTEXT = 14;
    internal const int COLOR_MENU = 4;
    internal const int COLOR_MENUTEXT = 7;

    /// <summary>
    /// Column state flags from a shell folder. The type values 1 to 3 sit in the low four bits and
    /// the other flags sit above them, so the type is read by masking with 0xF.
    /// </summary>
    internal const int SHCOLSTATE_TYPE_INT = 0x00000002;
    internal const int SHCOLSTATE_TYPE_STR = 0x00000001;
    internal const int SHCOLSTATE_TYPE_DATE = 0x00000003;
    internal const int SHCOLSTATE_PREFER_VARCMP = 0x00000200;
    internal const int SHCOLSTATE_ONBYDEFAULT = 0x00000010;

    /// <summary>
    /// CF_HDROP is the standard clipboard format for a dropped file list, read with DragQueryFile.
    /// GMDI_USEDISABLED lets GetMenuDefaultItem return a default item even when that item is
    /// disabled.
    /// </summary>
    internal const int MM_TEXT = 1;
    internal const int CF_HDROP = 15;
    internal const int GMDI_USEDISABLED = 0x0001;
    /// <summary>
    /// CREATE_NEW makes CreateFile fail when the file already exists. GENERIC_WRITE is 0x40000000
    /// written in decimal.
    /// </summary>
    internal const int CREATE_NEW = 0x00000001;
    internal const int GENERIC_WRITE = 1073741824;

    /// <summary>
    /// Flags for LVBKIMAGE.ulFlags with LVM_SETBKIMAGE: the image comes from a URL or path, and is
    /// tiled or drawn once.
    /// </summary>
    internal const int LVBKIF_SOURCE_URL = 0x0002;
    internal const int LVBKIF_STYLE_TILE = 0x0010;
    internal const int LVBKIF_STYLE_NORMAL = 0x00000000;

    /// <summary>
    /// RegEnumKeyEx returns ERROR_NO_MORE_ITEMS once the index passes the last subkey, which ends
    /// an enumeration loop.
    /// </summary>
    internal const int ERROR_NO_MORE_ITEMS = 259;
    internal const int ERROR_SUCCESS = 0;
    /// <summary>
    /// KEY_READ is the sum of the rights below it: 131072 + 1 + 8 + 16 = 131097, that is
    /// STANDARD_RIGHTS_READ plus query value, enumerate subkeys and notify.
    /// </summary>
    internal const int KEY_READ = 131097;
    internal const int STANDARD_RIGHTS_READ = 131072;
    internal const int KEY_QUERY_VALUE = 1;
    internal const int KEY_ENUMERATE_SUB_KEYS = 8;
    internal const int KEY_NOTIFY = 16;
    internal const int SYNCHRONIZE = 1048576;
    /// <summary>
    /// Added to samDesired so a 64-bit process opens the 32-bit registry view.
    /// </summary>
    internal const int KEY_WOW64_32KEY = 0x0200;
    internal const int REG_SZ = 1;
    /// <summary>
    /// SystemParametersInfo fills a NONCLIENTMETRICS whose size field is set to the struct size
    /// first; the menu and caption fonts come from it.
    /// </summary>
    internal const int SPI_GETNONCLIENTMETRICS = 41;
    /// <summary>
    /// Bits in a FILEDESCRIPTOR's dwFlags saying which fields hold valid data and whether the shell
    /// shows progress UI or the link prompt.
    /// </summary>
    internal const int FD_ATTRIBUTES = 4;
    internal const int FD_FILESIZE = 0x0040;
    internal const int FD_PROGRESSUI = 0x4000;
    internal const int FD_CREATETIME = 0x00000008;
    internal const int FD_ACCESSTIME = 0x00000010;
    internal const int FD_WRITESTIME = 0x00000020;
    internal const int FD_LINKUI = 0x8000;
    /// <summary>
    /// Storage medium and mode flags. STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE = 0x1000
    /// | 2 | 16 = 0x1012 is a typical grfMode for StgCreateDocfileOnILockBytes.
    /// </summary>
    internal const int TYMED_ISTORAGE = 8;
    internal const int STGM_SHARE_EXCLUSIVE = 16;
    internal const int STGM_READWRITE = 2;
    internal const int STGC_DEFAULT = 0;
    internal const uint STGM_CREATE = 0x00001000;
    /// <summary>
    /// new IntPtr(int) sign-extends, so in a 64-bit process this becomes 0xFFFFFFFF80000000. That
    /// matches how the predefined key handle is defined on 64-bit Windows.
    /// </summary>
    internal static IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
    /// <summary>
    /// CoCreateInstance context: load the object's DLL into this process.
    /// </summary>
    internal const int CLSCTX_INPROC_SERVER = 0x00000001;
    /// <summary>
    /// Wait results. A wait on several handles returns WAIT_OBJECT_0 plus the index of the signaled
    /// handle, or WAIT_TIMEOUT once the time limit passes; INFINITE waits with no limit.
    /// </summary>
    internal const uint WAIT_OBJECT_0 = 0x00000000;
    internal const uint INFINITE = 0xFFFFFFFF;
    /// <summary>
    /// Wake mask for MsgWaitForMultipleObjects: any kind of queued input ends the wait, so a UI
    /// thread can keep pumping messages while it waits.
    /// </summary>
    internal const int QS_ALLINPUT = 0x000004FF;
    /// <summary>
    /// CoInitializeEx model flag for a single-threaded apartment, the model most shell UI objects
    /// expect.
    /// </summary>
    internal const uint COINIT_APARTMENTTHREADED = 0x2;
    internal const uint WAIT_TIMEOUT = 0x00000102;
    /// <summary>
    /// With DUPLICATE_SAME_ACCESS, DuplicateHandle ignores dwDesiredAccess and gives the copy the
    /// source handle's rights.
    /// </summary>
    internal const int DUPLICATE_SAME_ACCESS = 0x00000002;
    internal const int ICC_LISTVIEW_CLASSES = 0x00000001;
    /// <summary>
    /// Theme part and state ids for a checkbox, in the form DrawThemeBackground takes.
    /// </summary>
    internal const int MY_BP_CHECKBOX = 3;
    internal const int MY_CBS_UNCHECKEDNORMAL = 1;
    internal const int MY_CBS_CHECKEDNORMAL = 5;
    internal const int MY_CBS_MIXEDNORMAL = 9;
    internal const int MY_CBS_CHECKEDPRESSED = 7;
    /// <summary>
    /// Format for SHGetDataFromIDList: it fills a WIN32_FIND_DATA, and cb must be that struct's
    /// size.
    /// </summary>
    internal const int SHGDFIL_FINDDATA = 1;
    internal const int WM_USER = 0x0400;
    /// <summary>
    /// 0x0400 + 0x1C00 = 0x2000. Windows Forms delivers a notification reflected back to the child
    /// control under the original id plus this offset, for example WM_NOTIFY arrives as 0x204E.
    /// </summary>
    internal const int WM_REFLECT = WM_USER + 0x1C00;
    internal const int WM_NOTIFY = 0x004E;
    internal const int WM_APP = 0x8000;
    internal const int WM_MENUSELECT = 0x011F;
    internal const int WM_INITMENUPOPUP = 0x0117;
    internal const int WM_DRAWITEM = 0x002B;
    internal const int WM_MEASUREITEM = 0x002C;
    internal const int WM_SYSKEYUP = 0x0105;
    internal const int WM_CONTEXTMENU = 0x007B;
    internal const int WM_MOUSEHOVER = 0x02A1;
    internal const int WM_CHANGECBCHAIN = 0x030D;
    internal const int WM_DRAWCLIPBOARD = 0x0308;
    internal const int WM_LBUTTONDOWN = 0x201;
    internal const int WM_LBUTTONUP = 0x202;
    internal const int WM_RBUTTONDOWN = 0x204;
    internal const int WM_RBUTTONUP = 0x205;
    internal const int WM_PAINT = 15;

    /// <summary>
    /// Virtual keys for GetKeyState; a pressed key sets the high bit of the returned short, so the
    /// test is a result below 0.
    /// </summary>
    internal const int VK_SHIFT = 0x10;
    internal const int VK_CONTROL = 0x11;
    internal const int VK_RETURN = 0x0D;

    /// <summary>
    /// IExtractImage.GetLocation flags. With IEIFLAG_ASYNC the extractor may return E_PENDING,
    /// declared below, to say the image will be extracted later.
    /// </summary>
    internal const int IEIFLAG_OFFLINE = 8;
    internal const int IEIFLAG_ORIGSIZE = 64;
    internal const int IEIFLAG_ASYNC = 1;

    internal const int ASSOCSTR_FRIENDLYDOCNAME = 3;

    /// <summary>
    /// DROPEFFECT_ALL = 1 | 2 | 4 = 7, copy, move and link together. DROPEFFECT_SCROLL uses the
    /// sign bit, hence the unchecked cast.
    /// </summary>
    internal const int DROPEFFECT_ALL = 0x00000007;
    internal const int DROPEFFECT_NONE = 0x00000000;
    internal const int DROPEFFECT_COPY = 0x00000001;
    internal const int DROPEFFECT_MOVE = 0x00000002;
    internal const int DROPEFFECT_LINK = 0x00000004;
    internal static int DROPEFFECT_SCROLL = unchecked((int)0x80000000);

    /// <summary>
    /// STRRET.uType values saying where a display name is stored: a pointer to a wide string, an
    /// offset into the item id list, or ANSI characters inline.
    /// </summary>
    internal const int STRRET_WSTR = 0;
    internal const int STRRET_OFFSET = 0x0001;
    internal const int STRRET_CSTR = 0x0002;

    /// <summary>
    /// MultiByteToWideChar arguments: CP_ACP converts through the system ANSI code page, and
    /// MB_PRECOMPOSED prefers precomposed characters.
    /// </summary>
    internal const int CP_ACP = 0;
    internal const int MB_PRECOMPOSED = 1;

    /// <summary>
    /// Tells SHChangeNotify to read dwItem1 and dwItem2 as path strings of the width the static
    /// constructor picks. SHCNF_TYPE masks the type bits out of a flags word.
    /// </summary>
    internal static int SHCNF_PATH;
    internal const int SHCNF_PATHA = 0x0001;
    internal const int SHCNF_PATHW = 0x0005;
    internal const int SHCNF_TYPE = 0x000000FF;
    /// <summary>
    /// Event masks for SHChangeNotifyRegister and SHChangeNotify. SHCNE_ALLEVENTS sets every bit
    /// but the sign bit, and that bit is SHCNE_INTERRUPT.
    /// </summary>
    internal const int SHCNE_ALLEVENTS = unchecked((int)0x7FFFFFFF);
    internal const int SHCNE_MKDIR = 0x00000008;
    internal const int SHCNE_CREATE = 0x00000002;
    internal const int SHCNE_DRIVEADD = 0x00000100;
    internal const int SHCNE_RMDIR = 0x00000010;
    internal const int SHCNE_DELETE = 0x00000004;
    internal const int SHCNE_DRIVEREMOVED = 0x00000080;
    internal const int SHCNE_RENAMEFOLDER = 0x00020000;
    internal const int SHCNE_RENAMEITEM = 0x00000001;
    internal const int SHCNE_UPDATEDIR = 0x00001000;
    internal static int SHCNE_INTERRUPT = unchecked((int)0x80000000);

    internal static int E_FAIL = unchecked((int)0x80000008);
    internal static int E_NOTIMPL = unchecked((int)0x80000001);
    internal static int DRAGDROP_E_ALREADYREGISTERED = unchecked((int)0x80040101);
    internal static int DRAGDROP_E_INVALIDHWND = unchecked((int)0x80040102);
    internal static int DV_E_FORMATETC = unchecked((int)0x80040064);

    internal static int E_PENDING = unchecked((int)0x8000000a);

    /// <summary>
    /// Severity argument for MAKE_HRESULT; 0 gives a success code and 1 a failure code.
    /// </summary>
    internal const int SEVERITY_SUCCESS = 0;
    /// <summary>
    /// CryptoAPI values. CRYPT_VERIFYCONTEXT acquires a context without a persisted key container.
    /// CALG_MD5 = (4 &lt;&lt; 13) | 0 | 3 = 0x8000 | 3 = 0x8003.
    /// </summary>
    internal const int PROV_RSA_FULL = 1;
    internal const uint CRYPT_DELETEKEYSET = 0x00000010;
    internal const uint CRYPT_NEWKEYSET = 0x00000008;
    internal const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
    internal const int ALG_CLASS_HASH = (4 << 13);
    internal const int ALG_TYPE_ANY = (0);
    internal const int ALG_SID_MD5 = 3;
    internal const int CALG_MD5 = (ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_MD5);
    internal const string MS_DEF_PROV = "Microsoft Base Cryptographic Provider v1.0";

    /// <summary>
    /// Interface and class ids passed as riid or clsid to CoCreateInstance, SHCreateItemFromIDList,
    /// SHGetImageList and similar calls.
    /// </summary>
    internal static System.Guid IID_IShellItem = new System.Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe");
    internal static System.Guid IID_IShellLibrary = new System.Guid("11a66efa-382e-451a-9234-1e0e12ef3085");

    internal static System.Guid CLSID_ShellLibrary = new System.Guid("d9b3211d-e57f-4426-aaef-30a806add397");

    /// <summary>
    /// SRCINVERT XORs the source onto the destination, so drawing the same image twice in the same
    /// place restores the original pixels.
    /// </summary>
    internal const int SRCINVERT = 0x00660046;
    /// <summary>
    /// Stretch mode for SetStretchBltMode: deleted rows and columns are dropped rather than
    /// blended.
    /// </summary>
    internal const int COLORONCOLOR = 3;
    /// <summary>
    /// FORMATETC and STGMEDIUM values. TYMED bits can be ORed in FORMATETC.tymed to accept several
    /// media, and LINDEX_NONE is the lindex for whole data.
    /// </summary>
    internal const int DVASPECT_CONTENT = 1;
    internal const int TYMED_HGLOBAL = 1;
    internal const int TYMED_ISTREAM = 4;
    internal const int TYMED_GDI = 16;
    internal const int TYMED_MFPICT = 32;
    internal const int TYMED_ENHMF = 64;
    internal const int DATADIR_GET = 1;
    internal const int LINDEX_NONE = -1;
    internal const int DV_E_TYMED = unchecked((int)0x80040069);
    internal const int E_OUTOFMEMORY = unchecked((int)0x8007000E);
    /// <summary>
    /// GMEM_MOVEABLE memory has no fixed address until GlobalLock; GMEM_ZEROINIT fills it with
    /// zeros when it is allocated.
    /// </summary>
    internal const int GMEM_MOVEABLE = 0x0002;
    internal const int GMEM_ZEROINIT = 0x0040;
    /// <summary>
    /// Bits in the key-state word given to drag and drop callbacks, telling which mouse buttons and
    /// modifier keys are held.
    /// </summary>
    internal const int MK_LBUTTON = 0x0001;
    internal const int MK_RBUTTON = 0x0002;
    internal const int MK_SHIFT = 0x0004;
    internal const int MK_CONTROL = 0x0008;
    internal const int MK_MBUTTON = 0x0010;
    internal const int MK_ALT = 0x0020;
    /// <summary>
    /// Filters for FindFirstChangeNotification: signal when a file or directory name in the watched
    /// folder changes.
    /// </summary>
    internal const int FILE_NOTIFY_CHANGE_FILE_NAME = 0x00000001;
    internal const int FILE_NOTIFY_CHANGE_DIR_NAME = 0x00000002;

    /// <summary>
    /// Flags for IShellItemImageFactory.GetImage, restricting it to icons only or thumbnails only.
    /// </summary>
    internal const int SIIGBF_ICONONLY = 0x00000004;
    internal const int SIIGBF_THUMBNAILONLY = 0x00000008;
    /// <summary>
    /// Color usage and compression values for the BITMAPINFO used with GetDIBits and
    /// SetDIBitsToDevice.
    /// </summary>
    internal const int DIB_RGB_COLORS = 0;
    internal const int BI_BITFIELDS = 3;
    internal const int BI_RGB = 0;
    /// <summary>
    /// CDDS_ITEMPREPAINT = 0x10000 | 1 = 0x10001. Answering CDDS_PREPAINT with CDRF_NOTIFYITEMDRAW
    /// makes the list view send a notification for each item. Answering an item with CDRF_NEWFONT
    /// tells it a different font has been selected into the DC.
    /// </summary>
    internal const int CDDS_PREPAINT = 0x00000001;
    internal const int CDDS_ITEM = 0x00010000;
    internal const int CDDS_SUBITEM = 0x00020000;
    internal const int CDDS_ITEMPREPAINT = (CDDS_ITEM | CDDS_PREPAINT);
    internal const int CDRF_NOTIFYITEMDRAW = 0x00000020;
    internal const int CDRF_DODEFAULT = 0x00000000;
    internal const int CDRF_NEWFONT = 0x00000002;
    internal const int CDRF_SKIPDEFAULT = 0x00000004;
    /// <summary>
    /// Object type for GetCurrentObject, which returns the font currently selected into a DC.
    /// </summary>
    internal const int OBJ_FONT = 6;
    /// <summary>
    /// GetScrollInfo arguments: SIF_POS in the mask asks for the thumb position, and SB_VERT or
    /// SB_HORZ picks the bar.
    /// </summary>
    internal const int SIF_POS = 0x0004;
    internal const int SB_VERT = 1;
    internal const int SB_HORZ = 0;

    /// <summary>
    /// MAKELANGID(0, 1) = (1 &lt;&lt; 10) | 0 = 0x400, the same number as LOCALE_USER_DEFAULT on
    /// the next line.
    /// </summary>
    internal static short LANG_USER_DEFAULT = MAKELANGID(0, 1);
    internal static int LOCALE_USER_DEFAULT = 0x0400;
    /// <summary>
    /// FindFirstFile, CreateFile and FindFirstChangeNotification return this value, not zero, when
    /// they fail.
    /// </summary>
    internal static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
    /// <summary>
    /// Both start at 0, and no code in this class writes osVersion. Until other code assigns
    /// osVersion, IS_WIN2000_OR_HIGHER and IS_WINXP_OR_HIGHER return false.
    /// </summary>
    internal static int comctl32Version = 0;
    internal static int osVersion;
    /// <summary>
    /// Start at -1. VisualStylesEnabled and IsComctl6Vista neither read nor write these fields;
    /// they recompute their answer on every call.
    /// </summary>
    internal static int visualStylesEnabled = -1;
    internal static int isComctl6Vista = -1;

    internal readonly static System.Guid IID_IDropSource = new System.Guid("00000121-0000-0000-C000-000000000046");
    internal readonly static Guid IID_IExtractIcon = new Guid("000214FA-0000-0000-C000-000000000046");
    internal static System.Guid IID_IContextMenu = new System.Guid("000214E4-0000-0000-C000-000000000046");
    internal readonly static Guid IID_IRemoteComputer = new Guid("000214FE-0000-0000-C000-000000000046");
    internal static System.Guid IID_IShellFolder = new System.Guid("000214E6-0000-0000-C000-000000000046");
    internal readonly static System.Guid IID_IShellFolder2 = new Guid("93F2F68C-1D1B-11d3-A30E-00C04F79ABD1");
    internal static System.Guid IID_IShellView = new System.Guid("000214E3-0000-0000-C000-000000000046");
    internal static System.Guid IID_IShellLinkA = new System.Guid("000214EE-0000-0000-C000-000000000046");
    internal static System.Guid IID_IQueryInfo = new System.Guid("00021500-0000-0000-C000-000000000046");
    internal readonly static Guid IID_IShellIconOverlay = new Guid("7d688a70-c613-11d0-999b-00c04fd655e1");

    internal static System.Guid IID_IQueryAssociations = new Guid("c46ca590-3c3f-11d2-bee6-0000f805ca57");
    internal readonly static Guid IID_IPersistFolder3 = new Guid("CEF04FDF-FE72-11d2-87A5-00C04F6837CF");
    internal static System.Guid IID_ICategoryProvider = new Guid("9af64809-5864-4c26-a720-c1f78c086ee3");
    internal static System.Guid IID_ICategorizer = new Guid("a3b14589-9174-49a8-89a3-06a1ae2b9ba7");

    internal readonly static System.Guid PSGUID_WEBVIEW = new System.Guid("f2275480-f782-4291-bd94-f13693513aec");

    internal readonly static Guid IID_IShellBrowser = new Guid("000214E2-0000-0000-C000-000000000046");

    internal static System.Guid IID_IDropTarget = new System.Guid("00000122-0000-0000-C000-000000000046");

    internal static Guid IID_IExtractImage = new Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1");

    internal static Guid IID_IShellDetails = new Guid("000214EC-0000-0000-C000-000000000046");

    /// <summary>
    /// Class ids for shell categorizers created with CoCreateInstance to group list view items by
    /// time or by size.
    /// </summary>
    internal static Guid CLSID_TimeCategorizer = new Guid("3bb4118f-ddfd-4d30-a348-9fb5d6bf1afe");
    internal static Guid CLSID_SizeCategorizer = new Guid("55d7b852-f6d1-42f2-aa75-8728a1b2d264");

    internal static System.Guid CLSID_DragDropHelper = new Guid("4657278A-411B-11d2-839A-00C04FD918D0");

    internal static System.Guid IID_IUnknown = new System.Guid("00000000-0000-0000-C000-000000000046");

    internal static System.Guid IID_IImageList = new System.Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
    
    /// <summary>
    /// Property set GUID for shell detail columns. A column is named by such a GUID plus a property
    /// id, as FMTID_Storage plus PID_STG_SIZE names the size column.
    /// </summary>
    internal readonly static System.Guid FMTID_ShellDetails = new Guid("28636AA6-953D-11D2-B5D6-00C04FD918D0");

    internal static System.Guid IID_IDataObject = new System.Guid("0000010e-0000-0000-C000-000000000046");

    internal static System.Guid IID_IShellItemImageFactory = new System.Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b");
    internal static System.Guid CLSID_QueryAssociations = new Guid("c46ca590-3c3f-11d2-bee6-0000f805ca57");

    internal static Guid FMTID_Storage = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC");
    internal static Guid CLSID_MobileDevice = new Guid("49BF5420-FA7F-11CF-8011-00A0C90A8F78");

    internal static Guid CLSID_NewMenu = new Guid("D969A300-E7FF-11d0-A93B-00A0C90F2719");

    internal static System.Guid IID_IShellExtInit = new Guid("000214E8-0000-0000-C000-000000000046");
    #endregion

    /// <summary>
    /// The runtime runs this once, after the static field initializers and before any static member
    /// of Win32 is first read. So the width-dependent message ids are set before any SendMessage
    /// call can use them. They have to agree with the SendMessage imports, which use CharSet.Auto
    /// and therefore marshal strings as ANSI or wide on the same test.
    /// </summary>
    static Win32() {
        // SystemDefaultCharSize is 1 only on the old ANSI-only platforms; on NT-based Windows it
        // is 2 and the wide branch runs.
        if (Marshal.SystemDefaultCharSize == 1) {
            GCS_HELPTEXT = GCS_HELPTEXTA;
            GCS_VERB = GCS_VERBA;
            SHCNF_PATH = SHCNF_PATHA;
            LVM_INSERTITEM = LVM_INSERTITEMA;
            LVM_SETITEMTEXT = LVM_SETITEMTEXTA;
            LVM_GETITEM = LVM_GETITEMA;
            LVM_SETITEM = LVM_SETITEMA;
            LVM_EDITLABEL = LVM_EDITLABELA;
            HDM_GETITEM = HDM_GETITEMA;
            HDM_SETITEM = HDM_SETITEMA;
            LVM_GETITEMTEXT = LVM_GETITEMTEXTA;
            LVM_INSERTCOLUMN = LVM_INSERTCOLUMNA;
            LVN_GETDISPINFO = LVN_GETDISPINFOA;
            LVN_GETINFOTIP = LVN_GETINFOTIPA;
            LVN_ENDLABELEDIT = LVN_ENDLABELEDITA;
            LVN_BEGINLABELEDIT = LVN_BEGINLABELEDITA;
            LVM_SETBKIMAGE = LVM_SETBKIMAGEA;
        } else {
            GCS_HELPTEXT = GCS_HELPTEXTW;
            GCS_VERB = GCS_VERBW;
            SHCNF_PATH = SHCNF_PATHW;
            LVM_INSERTITEM = LVM_INSERTITEMW;
            LVM_SETITEMTEXT = LVM_SETITEMTEXTW;
            LVM_GETITEM = LVM_GETITEMW;
            LVM_SETITEM = LVM_SETITEMW;
            LVM_EDITLABEL = LVM_EDITLABELW;
            HDM_GETITEM = HDM_GETITEMW;
            HDM_SETITEM = HDM_SETITEMW;
            LVM_GETITEMTEXT = LVM_GETITEMTEXTW;
            LVM_INSERTCOLUMN = LVM_INSERTCOLUMNW;
            LVN_GETDISPINFO = LVN_GETDISPINFOW;
            LVN_GETINFOTIP = LVN_GETINFOTIPW;
            LVN_ENDLABELEDIT = LVN_ENDLABELEDITW;
            LVN_BEGINLABELEDIT = LVN_BEGINLABELEDITW;
            LVM_SETBKIMAGE = LVM_SETBKIMAGEW;
        }
    }

    /// <summary>
    /// These three chain together. CreateILockBytesOnHGlobal gives lock bytes over an HGLOBAL,
    /// allocating one when hGlobal is zero. StgCreateDocfileOnILockBytes builds a compound file
    /// storage on those bytes. GetHGlobalFromILockBytes hands the underlying HGLOBAL back.
    /// </summary>
    [DllImport("ole32.dll", CharSet = CharSet.Auto)]
    internal static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, int fDeleteOnRelease, out IntPtr ppLkbyt);
    [DllImport("ole32.dll", CharSet = CharSet.Auto)]
    internal static extern int StgCreateDocfileOnILockBytes(IntPtr plkbyt, uint grfMode, uint reserved, out IntPtr ppstgOpen);
    [DllImport("ole32.dll", CharSet = CharSet.Auto)]
    internal static extern int GetHGlobalFromILockBytes(IntPtr pLkbyt, out IntPtr phglobal);
    /// <summary>
    /// Private, so callable only inside this class, where VisualStylesEnabled and IsComctl6Vista
    /// call it last, after their other checks pass.
    /// </summary>
    [DllImport("UxTheme.dll", CharSet = CharSet.Auto, EntryPoint = "IsAppThemed")]
    static extern bool IsAppThemed();
    [DllImport("UxTheme.dll", CharSet = CharSet.Auto, EntryPoint = "IsThemeActive")]
    static extern bool IsThemeActive();
    /// <summary>
    /// Applies a named theme class to one window; passing IntPtr.Zero for the id list leaves that
    /// part unchanged.
    /// </summary>
    [DllImport("UxTheme.dll", CharSet=CharSet.Unicode, ExactSpelling=true)]
    public static extern int SetWindowTheme(IntPtr hwnd, string pszSubAppName, IntPtr pszSubIdList);
    /// <summary>
    /// unk receives a raw interface pointer with one reference owned by the caller, which must
    /// release it with Marshal.Release when done.
    /// </summary>
    [DllImport("ole32.dll", CharSet = CharSet.Auto)]
    internal static extern int CoCreateInstance(ref System.Guid clsid, IntPtr pUnkOuter, int dwClsContext, ref System.Guid srv, ref IntPtr unk);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);
    /// <summary>
    /// pHandles points to an unmanaged array of nCount handles. The result is WAIT_OBJECT_0 plus a
    /// handle index, or WAIT_OBJECT_0 + nCount when input matching the wake mask arrives.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    public static extern uint MsgWaitForMultipleObjects(uint nCount, IntPtr pHandles, int fWaitAll, uint dwMilliseconds, uint dwWakeMask);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
    public static extern uint WaitForMultipleObjects(uint nCount, IntPtr pHandles, int fWaitAll, uint dwMilliseconds);
    /// <summary>
    /// bManualReset and bInitialState are BOOL ints; a zero lpName makes the event unnamed.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr CreateEvent(IntPtr lpEventAttributes, int bManualReset, int bInitialState, IntPtr lpName);
    /// <summary>
    /// Declared to return IntPtr; the handle result is zero on failure, and ReleaseSemaphore's
    /// result is nonzero on success.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr CreateSemaphore(IntPtr lpEventAttributes, int lInitialCount, int lMaximumCount, IntPtr lpName);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr ReleaseSemaphore(IntPtr handle, int lReleaseCount, IntPtr lpPreviousCount);
    /// <summary>
    /// The current process pseudo-handle from GetCurrentProcess is passed as both source and target
    /// process to copy a handle within this process.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    internal static extern int DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle, IntPtr hTargetProcessHandle, ref IntPtr lpTargetHandle, uint dwDesiredAccess, int bInheritHandle, uint dwOptions);
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr GetCurrentProcess();
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    internal static extern int SetEvent(IntPtr handle);
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    internal static extern int ResetEvent(IntPtr handle);
    /// <summary>
    /// Both return 0 when the call fails or the atom is not found.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern ushort AddAtom(string lpString);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern ushort FindAtom(string lpString);
    /// <summary>
    /// Milliseconds since boot in an int. It wraps after about 49.7 days, but the difference of two
    /// readings taken in unchecked arithmetic still gives the elapsed time.
    /// </summary>
    [DllImport("kernel32.dll", ExactSpelling = true)]
    internal static extern int GetTickCount();
    /// <summary>
    /// An nCount of -1 tells DrawText the string ends at its terminating null.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int DrawText(IntPtr hDC, string lpszString, int nCount, ref RECT lpRect, int nFormat);

    /// <summary>
    /// The cbSize field of DLLVERSIONINFO must hold the struct size before the call.
    /// PACKVERSION(major, minor) then turns the returned version into one comparable number.
    /// </summary>
    [DllImport("comctl32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    internal static extern int DllGetVersion(ref DLLVERSIONINFO dvi);
    
    /// <summary>
    /// EntryPoint binds shell32's export of the same name under a different C# name, since both
    /// libraries export DllGetVersion.
    /// </summary>
    [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "DllGetVersion")]
    internal static extern int DllGetVersion_Shell32(ref DLLVERSIONINFO dvi);
    /// <summary>
    /// GetProcAddress exists only in an ANSI form, which is why the procedure name is marshaled as
    /// ANSI with ExactSpelling.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi, ExactSpelling=true)]
    public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);
    [DllImport("gdi32.dll")]
    internal static extern int SetBkMode(IntPtr hdc, int iBkMode);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int SetTextColor(IntPtr hDC, int crColor);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int GetTextColor(IntPtr hDC);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int GetTextExtentPoint32(IntPtr hdc, string lpString, int cbString, ref SIZE lpSize);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr CreateFontIndirect(ref LOGFONT lf);

    /// <summary>
    /// Returns the handle of an already loaded module without adding a reference, and zero when the
    /// module is not loaded; LoadLibrary loads it and adds a reference.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GetModuleHandle(string modName);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    public static extern IntPtr LoadLibrary(string libFilename);
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int SystemParametersInfo(int uiAction, int uiParam, ref NONCLIENTMETRICS pvParam, int fWinIni);
    /// <summary>
    /// Returns INVALID_HANDLE_VALUE, not zero, on failure. A valid handle is freed with
    /// CloseHandle.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr securityAttrs, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    public static extern int CloseHandle(IntPtr handle);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern int SetWindowText(IntPtr hWnd, IntPtr lpString);

    /// <summary>
    /// crColor is a COLORREF, laid out as RGB() builds it. The brush is freed with DeleteObject.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr CreateSolidBrush(int crColor);

    /// <summary>
    /// On input lpcbName is the buffer size in characters, terminator included; on output it holds
    /// the name's length without the terminator. It must be reset before each call of an
    /// enumeration loop.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    internal static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, IntPtr lpName, ref int lpcbName, IntPtr lpReserved, IntPtr lpClass, IntPtr lpcbClass, ref FILETIME lpftLastWriteTime);
    /// <summary>
    /// Two overloads, so lpSubKey can be a managed string or a raw pointer. A key opened here is
    /// closed with RegCloseKey.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    internal static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, int samDesired, ref IntPtr hkResult);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    internal static extern int RegOpenKeyEx(IntPtr hKey, IntPtr lpSubKey, int ulOptions, int samDesired, ref IntPtr hkResult);
    [DllImport("advapi32.dll", ExactSpelling = true)]
    internal static extern int RegCloseKey(IntPtr hKey);
    /// <summary>
    /// With lpData zero, the call stores the value's size in bytes in lpcbData, so a buffer of that
    /// size can be allocated for a second call.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    internal static extern int RegQueryValueEx(IntPtr hKey, IntPtr lpValueName, IntPtr lpReserved, IntPtr lpType, IntPtr lpData, ref int lpcbData);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    internal static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref int lpType, IntPtr lpData, ref int lpcbData);

    /// <summary>
    /// A memory DC from CreateCompatibleDC is freed with DeleteDC. SelectObject returns the object
    /// it replaces, which should be selected back before the DC is deleted.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern IntPtr CreateCompatibleDC(IntPtr hDC);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int GetPixel(IntPtr hdc, int nXPos, int nYPos);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int SetPixel(IntPtr hdc, int X, int Y, int crColor);
    /// <summary>
    /// GetIconInfo creates the hbmMask and hbmColor bitmaps in ICONINFO, and the caller frees them
    /// with DeleteObject.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int GetIconInfo(IntPtr hIcon, ref ICONINFO info);

    /// <summary>
    /// A DC from GetDC is returned with ReleaseDC on the same window. GetWindowDC, below, covers
    /// the non-client area as well.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr GetDC(IntPtr hWnd);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern bool DeleteDC(IntPtr hDC);
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
    /// <summary>
    /// SetClipboardViewer returns the next window in the viewer chain, and ChangeClipboardChain
    /// later takes a window out of that chain.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int IsWindow(IntPtr hWnd);

    /// <summary>
    /// The clsid is passed by value and riid by reference; ppv receives a raw interface pointer
    /// that the caller releases.
    /// </summary>
    [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
    internal static extern int AssocCreate(System.Guid clsid, ref System.Guid riid, ref IntPtr ppv);

    /// <summary>
    /// Matches a file name against a wildcard spec such as "*.txt"; one overload takes the name as
    /// a raw pointer.
    /// </summary>
    [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
    internal static extern bool PathMatchSpec(IntPtr pszFileParam, string pszSpec);
    [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
    internal static extern bool PathMatchSpec(string pszFileParam, string pszSpec);

    /// <summary>
    /// Turning a file time into display text chains FileTimeToLocalFileTime, then
    /// FileTimeToSystemTime, then GetDateFormat or GetTimeFormat.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern int FileTimeToLocalFileTime(ref FILETIME lpFileTime, ref FILETIME lpLocalFileTime);
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern int FileTimeToSystemTime(ref FILETIME lpFileTime, ref SYSTEMTIME lpSystemTime);
    /// <summary>
    /// Returns the number of characters written, terminator included. With lpDateStr zero and
    /// cchDate 0 it returns the buffer size needed instead.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int GetDateFormat(int Locale, int dwFlags, ref SYSTEMTIME lpDate, IntPtr lpFormat, IntPtr lpDateStr, int cchDate);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int GetTimeFormat(int Locale, int dwFlags, ref SYSTEMTIME lpDate, IntPtr lpFormat, IntPtr lpDateStr, int cchDate);
    /// <summary>
    /// length is in characters, not bytes.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int GetWindowsDirectory(IntPtr sb, int length);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern int FindClose(IntPtr handle);
    /// <summary>
    /// Both overloads return INVALID_HANDLE_VALUE on failure. A valid search handle is advanced
    /// with FindNextFile and closed with FindClose.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr FindFirstFile(IntPtr fileName, ref WIN32_FIND_DATA data);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr FindFirstFile(string fileName, ref WIN32_FIND_DATA data);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int FindNextFile(IntPtr hndFindFile, ref WIN32_FIND_DATA pFindFileData);
    /// <summary>
    /// Returns S_FALSE when the thread is already initialized in the same model; both outcomes
    /// count as success and each one needs a matching uninitialize.
    /// </summary>
    [DllImport("ole32.dll", ExactSpelling = true)]
    internal static extern int CoInitializeEx(IntPtr pvReserved, uint dwCoInit);
    /// <summary>
    /// Runs a modal drag loop until the drop or a cancel. finalEffect receives the effect the
    /// target chose, and the return is DRAGDROP_S_DROP or DRAGDROP_S_CANCEL.
    /// </summary>
    [DllImport("ole32.dll", ExactSpelling = true)]
    internal static extern int DoDragDrop(IOleDataObject dataObject, IOleDropSource dropSource, uint allowedEffects, ref uint finalEffect);
    [DllImport("ole32.dll", ExactSpelling = true)]
    internal static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);
    /// <summary>
    /// A menu from CreatePopupMenu that never becomes part of a window's menu has to be freed with
    /// DestroyMenu.
    /// </summary>
    [DllImport("User32", ExactSpelling = true)]
    internal static extern IntPtr CreatePopupMenu();
    [DllImport("User32", ExactSpelling = true)]
    internal static extern int DestroyMenu(IntPtr hMenu);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
    internal static extern int GetObject(IntPtr hgdiobj, int cbBuffer, ref BITMAP lpvObject);

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern int SHGetSpecialFolderPath(IntPtr hwndOwner, IntPtr lpszPath, int nFolder, int fCreate);
    /// <summary>
    /// Fetches one of the system image lists as an interface pointer. iImageList picks the size,
    /// and riid should be IID_IImageList.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern int SHGetImageList(int iImageList, ref System.Guid riid, ref IntPtr ppv);

    /// <summary>
    /// With TPM_RETURNCMD the result is the chosen command id, or 0 when the menu is dismissed.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int TrackPopupMenu(IntPtr hMenu, uint uFlags, int x, int y, int nReserved, IntPtr hWnd, IntPtr prcRect);
    /// <summary>
    /// Gives the cursor in screen coordinates; ScreenToClient turns them into a window's client
    /// coordinates.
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
    /// Timer ids are IntPtr. With lpTimerFunc zero, SetTimer posts WM_TIMER to hWnd, and KillTimer
    /// with the same window and id stops it.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int KillTimer(IntPtr hWnd, IntPtr uIDEvent);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr GetWindowDC(IntPtr hWnd);
    /// <summary>
    /// The bitmap matches the format of the DC given. A fresh memory DC holds a 1-by-1 monochrome
    /// bitmap, so passing one yields a monochrome bitmap.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int SetMapMode(IntPtr hdc, int fnMapMode);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int SetBkColor(IntPtr hDC, int clr);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int GetBkColor(IntPtr hDC);
    /// <summary>
    /// ETO_OPAQUE fills rect with the DC's background color before drawing the string.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern bool ExtTextOut(IntPtr hdc, int x, int y, int options, ref RECT rect, string str, int length, IntPtr spacing);
    [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int FrameRect(IntPtr hDC, ref RECT lprc, IntPtr hbr);
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int DrawIconEx(IntPtr hDC, int x, int y, IntPtr hIcon, int width, int height, int iStepIfAniCursor, IntPtr hBrushFlickerFree, int diFlags);
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern IntPtr SetTimer(IntPtr hWnd, IntPtr nIDEvent, int uElapse, IntPtr lpTimerFunc);
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int GetWindowRect(IntPtr hWnd, ref RECT lpRect);

    /// <summary>
    /// Return and take 32-bit values. GetWindowLongInt and SetWindowLongInt choose between these
    /// and the Ptr forms.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
    public static extern int UpdateWindow(IntPtr hWnd);
    [DllImport("comctl32.dll", SetLastError = true)]
    public static extern bool InitCommonControlsEx(INITCOMMONCONTROLSEX icc);

    [DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr OpenThemeData(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string pszClassList);
    [DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
    internal static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref RECT pRect, IntPtr pClipRect);
    [DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
    internal static extern int CloseThemeData(IntPtr hTheme);
    /// <summary>
    /// pos 1 makes nIndex a position and 0 makes it a command id; -1 clears the default item.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
    public static extern int SetMenuDefaultItem(IntPtr hwnd, int nIndex, int pos);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int BitBlt(IntPtr hDC, int x, int y, int nWidth, int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);
    /// <summary>
    /// GetKeyState reports the key as of the message being processed, while GetAsyncKeyState
    /// reports the physical key at the moment of the call.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern short GetKeyState(int nVirtKey);
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern short GetAsyncKeyState(int nVirtKey);
    /// <summary>
    /// Returns the previous value; 0 can mean failure or a previous value of 0.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
    /// <summary>
    /// After a style change, SWP_FRAMECHANGED together with NOMOVE, NOSIZE and NOZORDER makes the
    /// window apply the new frame without moving it.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int DestroyIcon(IntPtr hIcon);
    /// <summary>
    /// Queues the message and returns at once; a nonzero result means it was posted.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
    /// <summary>
    /// Each overload passes its struct by reference, so the control reads the struct and can write
    /// results back. CharSet.Auto picks SendMessageW on Unicode systems, matching the wide message
    /// ids the static constructor chose.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref LVITEMEX lParam);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref LVHITTESTINFO lParam);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref HDITEM lParam);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
    /// <summary>
    /// SendMessage is synchronous, so the comparison delegate only has to stay alive until the sort
    /// message returns.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, ListViewCompareProc wParam, IntPtr lParam);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ListViewCompareProc lParam);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref RECT lpRect);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref LVCOLUMN col);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref HD_HITTESTINFO hdr_ht);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref LVBKIMAGE lvb);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, ref POINT pt, ref LVINSERTMARK im);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref LVINSERTMARK im);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref POINT ptr);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref LVGROUP col);

    /// <summary>
    /// ImageList_Create returns a handle that ImageList_Destroy frees. Add and AddIcon return the
    /// new image's index, or -1 on failure.
    /// </summary>
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_GetImageCount(IntPtr himl);
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_Remove(IntPtr himl, int i);
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern IntPtr ImageList_Create(int cx, int cy, int flags, int cInitial, int cGrow);
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern IntPtr ImageList_Destroy(IntPtr himl);
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_AddIcon(IntPtr himl, IntPtr hicon);
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_AddMasked(IntPtr himl, IntPtr hbmImage, uint crMask);
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_Add(IntPtr himl, IntPtr hbmImage, IntPtr hbmMask);
    /// <summary>
    /// Passing CLR_NONE draws images transparently through their mask.
    /// </summary>
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_SetBkColor(IntPtr himl, int clrBk);
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_GetBkColor(IntPtr himl);
    /// <summary>
    /// Sets how many images the list holds, growing or shrinking it.
    /// </summary>
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_SetImageCount(IntPtr himl, uint clrBk);
    /// <summary>
    /// Maps an image to an overlay number from 1 to 15, which INDEXTOOVERLAYMASK then places in an
    /// item's state bits.
    /// </summary>
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int ImageList_SetOverlayImage(IntPtr himl, int iImage, int iOverlay);

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern int SHGetDataFromIDList([MarshalAs(UnmanagedType.Interface)] IShellFolder psf, IntPtr pidl, int nFormat, ref WIN32_FIND_DATA fd, int cb);
    /// <summary>
    /// Bound to shell32 exports by ordinal rather than by name. Registration returns an id that
    /// SHChangeNotifyDeregister takes, and changes arrive as message wMsg to hwnd.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "#2")]
    internal static extern int SHChangeNotifyRegister(IntPtr hwnd, int fSources, int fEvents, int wMsg, int cEntries, ref NOTIFYREGISTER pfsne);
    [DllImport("shell32.dll", EntryPoint = "#4")]
    internal static extern int SHChangeNotifyDeregister(int ulID);

    /// <summary>
    /// The string overload takes a path, and the IntPtr overload takes an item id list that is read
    /// as such only when uFlags include SHGFI_PIDL.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SHGetFileInfo(string pszPath, int dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, int uFlags);

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SHGetFileInfo(IntPtr pidl, int dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, int uFlags);
    /// <summary>
    /// Private, and wrapped by GetIMalloc and GetSHDesktop, which turn the raw pointers into
    /// managed interfaces.
    /// </summary>
    [DllImport("shell32.dll", ExactSpelling = true, EntryPoint = "SHGetMalloc")]
    static extern int SHGetMalloc(out IntPtr ppMalloc);
    [DllImport("shell32.dll", ExactSpelling = true, EntryPoint = "SHGetDesktopFolder")]
    static extern int SHGetDesktopFolder(out IntPtr ppshf);
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int PtInRect(ref RECT lprc, POINT pt);
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int IntersectRect(ref RECT lprcDst, ref RECT lprcSrc1, ref RECT lprcSrc2);

    /// <summary>
    /// Returns a COLORREF for one of the COLOR_ indexes. GetSystemMetrics with SM_CYMENU gives the
    /// height of a menu bar.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern int GetSysColor(int nIndex);
    [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
    internal static extern int GetSystemMetrics(int nIndex);

    /// <summary>
    /// With SHCNF_PATH in uFlags, the string overload passes a path of the width the static
    /// constructor chose.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern void SHChangeNotify(int wEventId, int uFlags, string dwItem1, IntPtr dwItem2);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern int GetMenuString(IntPtr hMenu, int idItem, IntPtr buff, int nMaxCount, int flag);
    /// <summary>
    /// The cbSize and fMask fields of MENUITEMINFO have to be set before the call; fMask decides
    /// which fields are filled.
    /// </summary>
    [DllImport("User32", CharSet = CharSet.Auto)]
    internal static extern int GetMenuItemInfo(IntPtr hMenu, int uItem, int fByPosition, ref MENUITEMINFO lpmii);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern int CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);
    [DllImport("User32", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int GetMenuInfo(IntPtr hMenu, ref MENUINFO lpmii);
    [DllImport("User32", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int SetMenuInfo(IntPtr hMenu, ref MENUINFO lpmii);
    /// <summary>
    /// Registered formats get ids from 0xC000 up, and the same name gives the same id in every
    /// process.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern int RegisterClipboardFormat(string lpszFormat);
    /// <summary>
    /// Unlike DestroyMenu, RemoveMenu detaches an item without destroying the submenu it opens, so
    /// that submenu can be reused.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int RemoveMenu(IntPtr hMenu, int uPosition, int uFlags);
    /// <summary>
    /// Returns -1 when the menu has no default item.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int GetMenuDefaultItem(IntPtr hMenu, uint byPos, uint flags);
    /// <summary>
    /// Returns -1 for an item that opens a submenu.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int GetMenuItemID(IntPtr hMenu, int nPos);
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int GetMenuState(IntPtr hMenu, int uId, int uFlags);
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int GetMenuItemCount(IntPtr hMenu);
    /// <summary>
    /// A return value above 32 means success; smaller values are error codes.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern bool CopyFile(string src, string dst, bool failIfExists);
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern int WriteFile(IntPtr handle, IntPtr bytes, int numBytesToWrite, ref int numBytesWritten, IntPtr lpOverlapped);
    /// <summary>
    /// Returns zero when the item at nPos does not open a submenu.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern IntPtr GetSubMenu(IntPtr hMenu, int nPos);
    /// <summary>
    /// The IntPtr form of lpszItem allows passing zero, as a separator needs, or a data value for
    /// an owner-drawn item.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern int AppendMenu(IntPtr hMenu, int uFlags, IntPtr uID, IntPtr lpszItem);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern int AppendMenu(IntPtr hMenu, int uFlags, IntPtr uID, string lpszItem);
    [DllImport("User32", CharSet = CharSet.Auto)]
    internal static extern int SetMenuItemInfo(IntPtr hMenu, int uItem, int fByPosition, ref MENUITEMINFO lpmii);
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern int SetMenuItemBitmaps(IntPtr hMenu, uint uPosition, uint uFlags, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked);
    [DllImport("User32", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int IsClipboardFormatAvailable(int format);
    [DllImport("User32", CharSet = CharSet.Auto)]
    internal static extern int InsertMenu(IntPtr hMenu, int nPosition, uint wFlags, int wIDNewItem, string lpNewItem);
    [DllImport("User32", CharSet = CharSet.Auto)]
    internal static extern int InsertMenuItem(IntPtr hMenu, uint uItem, int fByPosition, ref MENUITEMINFO lpmii);
    /// <summary>
    /// Creates a new image from the handle at the requested size; the caller frees it with
    /// DestroyIcon or DeleteObject, by type.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true)]
    internal static extern IntPtr CopyImage(IntPtr handle, int uType, int cxDesired, int cyDesired, int uFlags);
    [DllImport("gdi32.dll", ExactSpelling = true)]
    internal static extern int DeleteObject(IntPtr hObject);
    [DllImport("comctl32.dll", ExactSpelling = true)]
    internal static extern IntPtr ImageList_Duplicate(IntPtr himl);
    [DllImport("comctl32.dll", ExactSpelling = true)]
    internal static extern int ImageList_GetIconSize(IntPtr himl, ref int cx, ref int cy);
    /// <summary>
    /// Sized copy of an icon through CopyImage with no extra flags. The result is a new handle that
    /// the caller frees with DestroyIcon.
    /// </summary>
    internal static IntPtr CopyIcon(IntPtr hIcon, int cx, int cy) {
    	return Win32.CopyImage(hIcon, IMAGE_ICON, cx, cy, 0);
    }

    /// <summary>
    /// Returns a new icon built from image i of himl drawn with ILD_NORMAL; the caller owns it and
    /// frees it with DestroyIcon.
    /// </summary>
    internal static IntPtr ImageList_ExtractIcon(IntPtr hi, IntPtr himl, int i) {
        return Win32.ImageList_GetIcon(himl, i, ILD_NORMAL);
    }

    /// <summary>
    /// The system copies the bitmaps named in ICONINFO, so the caller still owns and frees the
    /// originals.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
    internal static extern IntPtr CreateIconIndirect(ref ICONINFO piconinfo);
    /// <summary>
    /// StretchBlt scales with the DC's stretch mode, which SetStretchBltMode, for example with
    /// COLORONCOLOR, sets beforehand.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern  int StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, int dwRop);
	[DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int SetStretchBltMode(IntPtr hdc, int iStretchMode);
    /// <summary>
    /// With lpvBits zero, the new bitmap's contents are undefined until something is drawn into it.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern IntPtr CreateBitmap(int nWidth, int nHeight, int nPlanes, int nBitsPerPixel, IntPtr lpvBits);

    /// <summary>
    /// data receives a raw IDataObject pointer for the clipboard contents, which the caller
    /// releases.
    /// </summary>
    [DllImport("ole32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int OleGetClipboard(ref IntPtr data);
    /// <summary>
    /// The thread must be OLE-initialized for these calls. Registering the same window twice gives
    /// DRAGDROP_E_ALREADYREGISTERED, and RevokeDragDrop undoes the registration before the window
    /// goes away.
    /// </summary>
    [DllImport("ole32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget target);
    [DllImport("ole32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int RevokeDragDrop(IntPtr hwnd);
    /// <summary>
    /// A change handle from FindFirstChangeNotification becomes signaled on a matching change.
    /// FindNextChangeNotification rearms it after each signal, and FindCloseChangeNotification ends
    /// the watch.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int FindCloseChangeNotification(IntPtr hChangeHandle);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr FindFirstChangeNotification(string lpPathName, int bWatchSubtree, uint dwNotifyFilter);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int FindNextChangeNotification(IntPtr hChangeHandle);
    /// <summary>
    /// The thread runs after this call returns, so the ThreadProc delegate has to stay referenced
    /// for as long as the thread may run, or the collector can free it.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr CreateThread(IntPtr lpThreadAttributes, IntPtr dwStackSize, ThreadProc lpStartAddress, IntPtr lpParameter, uint dwCreationFlags, IntPtr lpThreadId);
    /// <summary>
    /// With AC_SRC_ALPHA, the source bitmap must carry premultiplied per-pixel alpha.
    /// </summary>
    [DllImport("Msimg32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int AlphaBlend(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, BLENDFUNCTION blendFunction);
    /// <summary>
    /// Wraps an item id list as a shell item; riid is normally IID_IShellItem and ppv receives the
    /// raw pointer.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int SHCreateItemFromIDList(IntPtr pidl, ref System.Guid riid, ref IntPtr ppv);
    /// <summary>
    /// Frees what the VARIANT holds, such as strings or interfaces, and sets it to empty.
    /// </summary>
    [DllImport("oleaut32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern int VariantClear(ref VARIANT pvarg);

    /// <summary>
    /// Bound to RtlMoveMemory, which copies correctly even when the source and destination ranges
    /// overlap.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "RtlMoveMemory")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void CopyMemory(IntPtr Destination, IntPtr Source, Int32 Length);
    /// <summary>
    /// For the imports marked SetLastError = true, the runtime saves the error code, and
    /// Marshal.GetLastWin32Error reads it back.
    /// </summary>
    [DllImport("kernel32.dll")]
    internal static extern int GetLastError();

    /// <summary>
    /// Returns -1 when the path cannot be read; otherwise the FILE_ATTRIBUTE_ bits, such as
    /// FILE_ATTRIBUTE_DIRECTORY.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern int GetFileAttributes(string lpFileName);


    /// <summary>
    /// A cchMultiByte of -1 converts through the terminating null; a cchWideChar of 0 returns the
    /// size needed instead.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int MultiByteToWideChar(int CodePage, int dwFlags, IntPtr lpMultiByteStr, int cchMultiByte, IntPtr lpWideCharStr, int cchWideChar);

    /// <summary>
    /// Length is a pointer-sized count of bytes.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
    internal static extern void RtlZeroMemory(IntPtr Destination, IntPtr Length);

    /// <summary>
    /// Writes value into each of Length bytes starting at Destination; a Length of 0 or less writes
    /// nothing.
    /// </summary>
    internal static unsafe void FillMemory(IntPtr Destination, int Length, byte value) {
        byte* pByte = (byte *)Destination.ToPointer();
        for(int i = 0; i < Length;i++){
            pByte[i] = value;
        }
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern int WideCharToMultiByte(int CodePage, int dwFlags, IntPtr lpWideCharStr, int cchWideChar, IntPtr lpMultiByteStr, int cbMultiByte, IntPtr lpDefaultChar, IntPtr lpUsedDefaultChar);

   
    /// <summary>
    /// CryptoAPI calls: a context from CryptAcquireContext, a hash created on it and fed data, a
    /// key imported to check a signature over that hash. Each handle is freed with its destroy or
    /// release call.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    internal static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    internal static extern bool CryptVerifySignature(IntPtr hHash, IntPtr pbSignature, int dwSigLen, IntPtr hPubKey, IntPtr sDescription, int dwFlags);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern bool CryptDestroyKey(IntPtr hKey);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern bool CryptImportKey(IntPtr hProv, IntPtr pbData, int dwDataLen, IntPtr hPubKey, int dwFlags, ref IntPtr phKey);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern bool CryptHashData(IntPtr hHash, IntPtr pbData, int dwDataLen, int dwFlags);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern bool CryptDestroyHash(IntPtr hHash);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern bool CryptCreateHash(IntPtr hProv, int Algid, IntPtr hKey, int dwFlags, ref IntPtr phHash);
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    internal static extern bool CryptAcquireContext(ref IntPtr hCryptProv, string pszContainer, string pszProvider, int dwProvType, uint dwFlags);
    #region h.kernel32less
    /// <summary>
    /// Copies up to and including the terminating null with no length limit, so the destination
    /// must be large enough.
    /// </summary>
    [DllImport("kernel32.dll", ExactSpelling = true)]
    internal static extern IntPtr lstrcpyW(IntPtr lpString1, IntPtr lpString2);



    [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    internal static extern IntPtr lstrcpyW(IntPtr lpString1, string lpString2);


    /// <summary>
    /// iMaxLength counts the terminator, so copying "hello" with 4 leaves "hel" followed by a null.
    /// </summary>
    [DllImport("kernel32.dll", ExactSpelling = true)]
    internal static extern IntPtr lstrcpynW(IntPtr lpString1, IntPtr lpString2, int iMaxLength);



    /// <summary>
    /// Same as the wide form, with the limit counted in bytes.
    /// </summary>
    [DllImport("kernel32.dll", ExactSpelling = true)]
    internal static extern IntPtr lstrcpynA(IntPtr lpString1, IntPtr lpString2, int iMaxLength);



    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr lstrcpy(IntPtr lpString1, string lpString2);



    [DllImport("kernel32.dll", ExactSpelling = true)]
    internal static extern IntPtr lstrcpyA(IntPtr lpString1, IntPtr lpString2);

    /// <summary>
    /// Locale-aware string comparisons; the i variant ignores case. A negative, zero or positive
    /// result gives the order.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern int lstrcmp(IntPtr lpString1, IntPtr lpString2);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern int lstrcmpi(IntPtr lpString1, IntPtr lpString2);

    /// <summary>
    /// Appends with no bounds check on the destination buffer.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr lstrcat(IntPtr lpString1, IntPtr lpString2);



    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr lstrcat(IntPtr lpString1, string lpString2);

    /// <summary>
    /// Returns the characters needed, terminator included; a result larger than nSize means the
    /// buffer was too small.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern int ExpandEnvironmentStrings(string lpSrc, IntPtr lpDst, int nSize);
    #endregion
    /// <summary>
    /// Returns an item id list for the chosen folder, or zero when the dialog is canceled. The
    /// caller frees the list through IMalloc.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern IntPtr SHBrowseForFolder(ref BROWSEINFO bi);

    /// <summary>
    /// Returns an item id list for a CSIDL_ folder, such as CSIDL_DESKTOP, through ppidl.
    /// </summary>
    [DllImport("shell32.dll", ExactSpelling = true)]
    internal static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, ref IntPtr ppidl);
    /// <summary>
    /// Returns zero for items that have no file system path. pszPath must hold at least MAX_PATH
    /// characters.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    internal static extern int SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);
    /// <summary>
    /// The HandleRef overloads keep the owning managed object alive until the call returns.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern bool GlobalUnlock(HandleRef handle);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern bool GlobalUnlock(IntPtr handle);
    /// <summary>
    /// cb is a byte count, taken from the start of the managed array.
    /// </summary>
    [DllImport("kernel32.dll", ExactSpelling = true, EntryPoint = "RtlMoveMemory")]
    internal static extern void CopyMemory(IntPtr pdst, byte[] psrc, int cb);

    /// <summary>
    /// The string is marshaled as wide characters, so cb is twice the characters copied.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "RtlMoveMemory")]
    internal static extern void CopyMemoryW(IntPtr pdst, string psrc, int cb);
    /// <summary>
    /// With GMEM_MOVEABLE the result is a handle, not an address, and it needs GlobalLock before
    /// its bytes can be reached.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern IntPtr GlobalAlloc(int uFlags, int dwBytes);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern IntPtr GlobalFree(HandleRef handle);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern IntPtr GlobalFree(IntPtr handle);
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
    /// An iFile of -1 returns how many files the drop holds. With a null buffer, the result is the
    /// length of file iFile without the terminator.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    public static extern int DragQueryFile(IntPtr hDrop, int iFile, StringBuilder lpszFile, int cch);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "RtlMoveMemory")]
    internal static extern void CopyMemoryW(IntPtr pdst, char[] psrc, int cb);



    /// <summary>
    /// The string is first marshaled to ANSI bytes, so cb counts bytes.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "RtlMoveMemory")]
    internal static extern void CopyMemoryA(IntPtr pdst, string psrc, int cb);
    /// <summary>
    /// With release true, the stream frees hGlobal when its last reference goes; with hGlobal zero,
    /// it allocates its own memory.
    /// </summary>
    [DllImport("Ole32.Dll", ExactSpelling = true)]
    internal static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool release, ref IntPtr pStream);

    
	/// <summary>
	/// Moves a state image index into bits 12 to 15: i = 1 gives 0x1000, which lies inside
	/// LVIS_STATEIMAGEMASK (0xF000), so i ranges over 0 to 15.
	/// </summary>
	internal static int INDEXTOSTATEIMAGEMASK(int i) {
            return i << 12;
		}
		
	/// <summary>
	/// Primary language in the low 10 bits and sublanguage above them: MAKELANGID(0, 1) = 0x400.
	/// </summary>
	internal static short MAKELANGID(ushort p, ushort s) {
		return (short)((s << 10) | p);
	}

	/// <summary>
	/// Language id in the low word and sort id in the high word. Each goes through ushort, so only
	/// its low 16 bits are kept.
	/// </summary>
	internal static int MAKELCID(ushort lgid, ushort srtid) {
		return ((int)((ushort)(srtid)) << 16) | (int)((ushort)(lgid));
	}

	/// <summary>
	/// l becomes the low word and h the high word: MAKELONG(0, 6) = 6 &lt;&lt; 16 = 0x00060000.
	/// </summary>
	internal static int MAKELONG(ushort l, ushort h) {
		return (int)(((ushort)(l)) | ((uint)((ushort)(h))) << 16);
	}

	/// <summary>
	/// Major in the high word, minor in the low: PACKVERSION(6, 0) = 0x00060000 and PACKVERSION(5,
	/// 82) = 0x00050052, so a later version always gives a larger number.
	/// </summary>
	internal static int PACKVERSION(ushort major, ushort minor) {
		return unchecked((int)(long)(MAKELONG(minor, major)));
	}
    /// <summary>
    /// Counts the characters before the terminator, in the width CharSet.Auto marshals the string.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern int lstrlen(string s);
    /// <summary>
    /// With pOutBytes null and bufferBytes 0 it returns the bytes needed, so the output array can
    /// be sized before a second call.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    internal static extern int WideCharToMultiByte(int codePage, int flags, [MarshalAs(UnmanagedType.LPWStr)] string wideStr, int chars, [In, Out] byte[] pOutBytes, int bufferBytes, IntPtr defaultChar, IntPtr pDefaultUsed);

    /// <summary>
    /// Moves an overlay index into bits 8 to 11: i = 2 gives 0x200, inside LVIS_OVERLAYMASK
    /// (0x0F00).
    /// </summary>
    internal static int INDEXTOOVERLAYMASK(int i) {
		return i << 8;
		}

    /// <summary>
    /// An HRESULT fails exactly when its sign bit is set; S_FALSE and other positive codes are not
    /// failures.
    /// </summary>
    internal static bool FAILED(int hr) {
            return hr < 0;
        }

    /// <summary>
    /// True for 0 and every positive code, S_FALSE and the DRAGDROP_S_ values included.
    /// </summary>
    internal static bool SUCCEEDED(int hr) {
            return hr >= 0;
        }

	/// <summary>
	/// Compares osVersion with MAKELONG(0, 6) = 0x00060000, a packed value with 6 in the high word
	/// and 0 in the low word.
	/// </summary>
	internal static bool IS_WINXP_OR_HIGHER() {
            return osVersion >= Win32.MAKELONG(0, 6);
        }
		
    /// <summary>
    /// Compares osVersion with MAKELONG(0, 5) = 0x00050000.
    /// </summary>
    internal static bool IS_WIN2000_OR_HIGHER() {
            return osVersion >= Win32.MAKELONG(0, 5);
        }
		
    /// <summary>
    /// True whenever strings are marshaled as two-byte characters; the same test the static
    /// constructor uses.
    /// </summary>
    internal static bool IsUnicode {
            get { return Marshal.SystemDefaultCharSize != 1; }
        }
		
	/// <summary>
	/// True only when five things hold: NT 5.1 or later, the themes feature present, comctl32.dll
	/// exporting ImageList_WriteEx (an export that only version 6 of that DLL has), and both
	/// IsAppThemed and IsThemeActive reporting true.
	/// </summary>
	internal static bool VisualStylesEnabled() {
            OperatingSystem os = Environment.OSVersion;
            // 5.0 gives false, 5.1 and 5.2 give true, and any major version above 5 gives true
            // whatever its minor version.
            bool isXPOrHigher = os.Platform == PlatformID.Win32NT && ((os.Version.Major == 5 && os.Version.Minor >= 1) || os.Version.Major > 5);
            bool themesPresent = false;
            bool hasComctl6 = false;
            if (isXPOrHigher) {
                // GetVersionPresent returns null when the feature is missing.
                themesPresent = OSFeature.Feature.GetVersionPresent(OSFeature.Themes) != null;
                // Uses the already loaded copy when there is one, and loads comctl32.dll only if
                // no copy is loaded.
                IntPtr hComctl = GetModuleHandle("comctl32.dll");
                if (hComctl == IntPtr.Zero) {
                    hComctl = LoadLibrary("comctl32.dll");
                }
                if (hComctl == IntPtr.Zero) {
                    return false;
                }
                // A nonzero address means the export exists in the comctl32.dll this process has
                // loaded.
                hasComctl6 = GetProcAddress(hComctl, "ImageList_WriteEx") != IntPtr.Zero;
            }
            // && short-circuits, so IsAppThemed and IsThemeActive are only called after the
            // version and export checks have passed. On systems where those checks fail, UxTheme
            // is never called.
            return isXPOrHigher && themesPresent && hasComctl6 && IsAppThemed() && IsThemeActive();
        }

	/// <summary>
	/// Returns the address of procName in dllName, loading the DLL if it is not yet loaded. Returns
	/// IntPtr.Zero when the DLL cannot be loaded or the export does not exist.
	/// </summary>
	internal static IntPtr LoadProc(string dllName, string procName) {
            IntPtr lpLibrary = GetModuleHandle(dllName);
            if (lpLibrary == IntPtr.Zero) {
                lpLibrary = LoadLibrary(dllName);
            }
            if (lpLibrary == IntPtr.Zero) {
                return IntPtr.Zero;
            }
            return GetProcAddress(lpLibrary, procName);
        }

	/// <summary>
	/// Same checks as VisualStylesEnabled, except the comctl32.dll export probed is TaskDialog,
	/// which only the newer version 6 builds export.
	/// </summary>
	internal static bool IsComctl6Vista() {
            OperatingSystem os = Environment.OSVersion;
            bool isXPOrHigher = os.Platform == PlatformID.Win32NT && ((os.Version.Major == 5 && os.Version.Minor >= 1) || os.Version.Major > 5);
            bool themesPresent = false;
            bool hasTaskDialog = false;
            if (isXPOrHigher) {
                themesPresent = OSFeature.Feature.GetVersionPresent(OSFeature.Themes) != null;
                IntPtr hComctl = GetModuleHandle("comctl32.dll");
                if (hComctl == IntPtr.Zero) {
                    hComctl = LoadLibrary("comctl32.dll");
                }
                if (hComctl == IntPtr.Zero) {
                    return false;
                }
                hasTaskDialog = GetProcAddress(hComctl, "TaskDialog") != IntPtr.Zero;
            }
            return isXPOrHigher && themesPresent && hasTaskDialog && IsAppThemed() && IsThemeActive();
        }
		

	/// <summary>
	/// Keeps the low 16 bits as a signed short: E_INVALIDARG, 0x80070057, gives 0x57 = 87. Codes
	/// from 0x8000 up come out negative.
	/// </summary>
	internal static int HRESULT_CODE(int hr) {
            return (short)(hr & 0xFFFF);
        }
	/// <summary>
	/// The id goes through a signed 16-bit cast, so only its low 16 bits survive, sign-extended
	/// into the pointer.
	/// </summary>
	internal static IntPtr MAKEINTRESOURCE(int i) {
		return(IntPtr)(short) i;
	}
	
	/// <summary>
	/// Builds a COLORREF, laid out as 0x00BBGGRR: RGB(255, 0, 0) = 0xFF = 255 and RGB(0, 0, 255) =
	/// 0xFF0000. Color.FromArgb throws for a component outside 0 to 255.
	/// </summary>
	internal static int RGB(int r, int g, int b) {
        return ColorTranslator.ToWin32(Color.FromArgb(r, g, b));
	}

	/// <summary>
	/// Reads the Windows directory into a stack buffer and returns it as a managed string.
	/// </summary>
	internal static string GetWindowsDirectory() {
            unsafe {
                // 600 bytes hold 300 characters even at two bytes each, and 300 is the character
                // count passed. PtrToStringAuto reads back in the same width as the CharSet.Auto
                // import wrote.
                byte* buf = stackalloc byte[300 * 2];
                Win32.GetWindowsDirectory(new IntPtr(buf), 300);
                return Marshal.PtrToStringAuto(new IntPtr(buf));
            }
        }
    
    /// <summary>
    /// In a 32-bit process, user32.dll has no GetWindowLongPtr export, so IntPtr.Size 4 selects
    /// GetWindowLong; in a 64-bit process the Ptr form keeps all 64 bits.
    /// </summary>
    internal static IntPtr GetWindowLongInt(IntPtr hWnd, int nIndex) {
        if (IntPtr.Size == 4) {
            return new IntPtr(GetWindowLong(hWnd, nIndex));
        } else {
            return GetWindowLongPtr(hWnd, nIndex);
        }
    }


    /// <summary>
    /// Picks the import by pointer size for the same reason as GetWindowLongInt. On 32-bit, ToInt32
    /// is exact because the value fits in 32 bits.
    /// </summary>
    internal static IntPtr SetWindowLongInt(IntPtr hWnd, int nIndex, IntPtr dwNewLong) {
        if (IntPtr.Size == 4) {
            return new IntPtr(SetWindowLong(hWnd, nIndex, dwNewLong.ToInt32()));
        } else {
            return SetWindowLongPtr(hWnd, nIndex, dwNewLong);
        }
    }



	/// <summary>
	/// Gets the shell allocator used to free item id lists and other memory the shell hands back.
	/// </summary>
	internal static IMalloc GetIMalloc() {
        IntPtr pUnk;
        SHGetMalloc(out pUnk);
        IMalloc imalloc = Marshal.GetObjectForIUnknown(pUnk) as IMalloc;
        // GetObjectForIUnknown takes its own reference for the wrapper, so releasing the raw
        // pointer here keeps the count balanced.
        Marshal.Release(pUnk);

        //Check if the api failed to get an IMalloc, if it did then create one manually
        if (imalloc == null) {
            imalloc = new IMallocImpl();
        }
        return imalloc;
    }

	/// <summary>
	/// Returns the desktop folder, the root of the shell namespace, as a managed IShellFolder.
	/// Unlike GetIMalloc it has no fallback and returns null when the cast fails.
	/// </summary>
	internal static IShellFolder GetSHDesktop() {
        IntPtr pUnk;
        SHGetDesktopFolder(out pUnk);
        IShellFolder psf = Marshal.GetObjectForIUnknown(pUnk) as IShellFolder;
        // Balances the extra reference GetObjectForIUnknown took, as in GetIMalloc.
        Marshal.Release(pUnk);
        return psf;
    }
	
	/// <summary>
	/// Drops the pointer bits above 32, then returns bits 16 to 31 sign-extended through short.
	/// 0x00200010 gives 0x20 = 32, and a high word of 0xFFFF gives -1, which keeps negative screen
	/// coordinates negative.
	/// </summary>
	internal static int HIWORD(IntPtr num) {
    	return (short)(((uint)(long)num) >> 16 & 0xFFFF);
	}
	
	/// <summary>
	/// Low 16 bits sign-extended: 0x00200010 gives 16, and a low word of 0xFFFB gives -5.
	/// </summary>
	internal static int LOWORD(IntPtr num) {
            return (short)(((uint)(long)num) & 0xFFFF);
        }
		

	/// <summary>
	/// MAKE_HRESULT(1, 7, 0x57) = 0x80000000 | 0x70000 | 0x57 = 0x80070057, the value of
	/// E_INVALIDARG. A severity of 0 leaves the sign bit clear.
	/// </summary>
	internal static int MAKE_HRESULT(int sev, int fac, int code) {
        return sev << 31 | fac << 16 | code;
    }

	/// <summary>
	/// Pointer arithmetic in bytes; a negative amount moves backward.
	/// </summary>
	internal static unsafe IntPtr AdvancePtr(IntPtr ptr, int amount) {
            return new IntPtr(((byte*)ptr.ToPointer()) + amount);
        }

	/// <summary>
	/// Writes str as ASCII bytes plus a terminating zero into a buffer of cch bytes, cutting the
	/// string when it does not fit. Characters outside ASCII become '?'.
	/// </summary>
	internal static void StringCopyToUnmanagedMemA(string str, IntPtr unmanagedMem, int cch) {
            /* encode the destination string */
            byte[] b = System.Text.Encoding.ASCII.GetBytes(str);

            /* calculate the number of "null" characters to append at the end */
            int numNullChars = 1;
            int minNb = b.Length;
            // Keeps room for the terminator: "hello" with cch 4 copies "hel". cch must be at least
            // 1, since 0 gives a count of -1, which Marshal.Copy rejects.
            if (minNb + numNullChars > cch) {
                minNb = cch - numNullChars;
            }

            /* copy the string */
            Marshal.Copy(b, 0, unmanagedMem, minNb);
            // The zero goes right after the copied bytes, so the result is terminated even when
            // the string was cut.
            Marshal.WriteByte(unmanagedMem, minNb, (byte)0);
        }

	/// <summary>
	/// Same as the ASCII form but in UTF-16, with cch in characters and a two-byte terminator.
	/// </summary>
	internal static void StringCopyToUnmanagedMemW(string str, IntPtr unmanagedMem, int cch) {
            /* adjust cch */
            cch *= 2;

            /* encode the destination string */
            byte[] b = System.Text.Encoding.Unicode.GetBytes(str);

            /* calculate the number of "null" characters to append at the end */
            int numNullChars = 2;
            int minNb = b.Length;
            // "hello" with cch 4: the buffer is 8 bytes, the 10 encoded bytes plus 2 exceed it, so
            // 6 bytes ("hel") are copied and the zero goes at offset 6.
            if (minNb + numNullChars > cch) {
                minNb = cch - numNullChars;
            }

            /* copy the string */
            Marshal.Copy(b, 0, unmanagedMem, minNb);
            Marshal.WriteInt16(unmanagedMem, minNb, (short)0);
        }

	/// <summary>
	/// Writes in the width the rest of the marshaling uses, so a buffer filled here is read back
	/// correctly by the CharSet.Auto imports.
	/// </summary>
	internal static void StringCopyToUnmanagedMem(string str, IntPtr unmanagedMem, int cch) {
        if(Win32.IsUnicode) {
			Win32.StringCopyToUnmanagedMemW(str, unmanagedMem, cch);
        } else {
        	Win32.StringCopyToUnmanagedMemA(str, unmanagedMem, cch);
        }
	}

	/// <summary>
	/// Little-endian byte order: value 0x12345678 at offset 0 stores 78 56 34 12.
	/// </summary>
	internal static void WriteInt32(byte[] b, int offset, int value) {
        b[offset] = (byte)(value);
        b[offset + 1] = (byte)(value >> 8);
        b[offset + 2] = (byte)(value >> 16);
        b[offset + 3] = (byte)(value >> 24);
    }

	/// <summary>
	/// Little-endian, low byte first: 0x1234 stores 34 12.
	/// </summary>
	internal static void WriteInt16(byte[] b, int offset, short value) {
        b[offset] = (byte)(value);
        b[offset + 1] = (byte)(value >> 8);
    }

	/// <summary>
	/// Index of the item's icon in the system image list. SHGetFileInfo's return value is ignored;
	/// if the call fails, iIcon keeps the zero the new struct starts with.
	/// </summary>
	internal static int SysIconIndexFromPath(string path, int flags) {
        SHFILEINFO sfi = new SHFILEINFO();
        Win32.SHGetFileInfo(path, 0, ref sfi, Marshal.SizeOf(sfi), flags | Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_SHELLICONSIZE);
        return sfi.iIcon;
    }

	/// <summary>
	/// pidl.lpi goes to the IntPtr overload, and SHGFI_PIDL tells the shell to read it as an item
	/// id list instead of a path. A failed call leaves iIcon at 0.
	/// </summary>
	internal static int SysIconIndexFromPIDL(PIDL pidl, int flags) {
        SHFILEINFO sfi = new SHFILEINFO();
        Win32.SHGetFileInfo(pidl.lpi, 0, ref sfi, Marshal.SizeOf(sfi), flags | Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_SHELLICONSIZE | Win32.SHGFI_PIDL);
        return sfi.iIcon;
    }

	/// <summary>
	/// With SHGFI_USEFILEATTRIBUTES and FILE_ATTRIBUTE_NORMAL, the shell does not touch the disk;
	/// it picks the icon from the name, so an extension such as ".txt" alone is enough.
	/// </summary>
	internal static int SysIconIndexFromExtension(string extension, int flags) {
        SHFILEINFO sfi = new SHFILEINFO();
        Win32.SHGetFileInfo(extension, Win32.FILE_ATTRIBUTE_NORMAL, ref sfi, Marshal.SizeOf(sfi),
            flags | Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES | Win32.SHGFI_SHELLICONSIZE);
        return sfi.iIcon;
    }

	/// <summary>
	/// Copies a null-terminated wide string into a buffer in the marshaling width. cch is the
	/// buffer size in characters for the wide copy and in bytes for the ANSI conversion. In both
	/// cases the output stays terminated and is cut at cch, with -1 as the source length so the
	/// conversion runs through the terminator.
	/// </summary>
	internal static void UniToTStr(IntPtr uniStr, IntPtr tStr, int cch) {
        if (Win32.IsUnicode) {
            Win32.lstrcpynW(tStr, uniStr, cch);
        } else {
            Win32.WideCharToMultiByte(0, 0, uniStr, -1, tStr, cch, NULL, NULL);
        }
    }
	/// <summary>
	/// Calls GetVersionEx on each access. The size field is set first because the API checks it,
	/// and any major version of 6 or more counts.
	/// </summary>
	internal static bool IsVistaOrHigher {
            get {
                OSVERSIONINFO osi = new OSVERSIONINFO();
                osi.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osi);

                GetVersionEx(ref osi);
                return (osi.dwMajorVersion >= 6);
            }
        }
    /// <summary>
    /// With lpvBits zero, GetDIBits only fills the BITMAPINFO header, which can then size the
    /// buffer for a second call that reads the pixels.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
	internal static extern int GetDIBits(IntPtr hdc, IntPtr hbmp, uint uStartScan, uint cScanLines, IntPtr lpvBits, ref BITMAPINFO lpbi, uint uUsage);
	
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
	internal static extern int SetDIBitsToDevice(IntPtr hdc, int XDest, int YDest, uint dwWidth, uint dwHeight, int XSrc, int YSrc, uint uStartScan, uint cScanLines, IntPtr lpvBits, ref BITMAPINFO lpbmi, uint fuColorUse);

    /// <summary>
    /// Takes a root path such as "C:\" and returns the drive type as a number.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
    internal static extern int GetDriveType(string lpRootPathName);
    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
    internal static extern IntPtr GetCurrentObject(IntPtr hdc, uint uObjectType);
	[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
	internal static extern bool GetVersionEx(ref OSVERSIONINFO lpVersionInfo);
	/// <summary>
	/// VariantInit sets a VARIANT to empty; VariantChangeType converts into pvargDest, and
	/// pvargDest is cleared later with VariantClear.
	/// </summary>
	[DllImport("oleaut32.dll", CharSet = CharSet.Auto)]
	internal static extern void VariantInit(ref VARIANT pvarg);
	[DllImport("oleaut32.dll", CharSet = CharSet.Auto)]
	internal static extern int VariantChangeType(ref VARIANT pvargDest, ref VARIANT pvarSrc, short wFlags, VarType vt);

	/// <summary>
	/// SafeArrayAccessData locks the array and yields a pointer to its data; each successful call
	/// has to be paired with SafeArrayUnaccessData.
	/// </summary>
	[DllImport("oleaut32.dll", ExactSpelling = true)]
	internal extern static unsafe int SafeArrayAccessData(IntPtr psa, IntPtr** ppvData);
	
	[DllImport("oleaut32.dll", ExactSpelling = true)]
	internal static extern int SafeArrayUnaccessData(IntPtr psa);
	
	/// <summary>
	/// Both bounds are inclusive, so a dimension holds UBound - LBound + 1 elements; dimensions are
	/// counted from SAFEARRAY_FIRST_DIMENSION.
	/// </summary>
	[DllImport("oleaut32.dll", ExactSpelling = true)]
	internal extern static unsafe int SafeArrayGetLBound(IntPtr psa, uint nDim, int* plLbound);
	
	[DllImport("oleaut32.dll", ExactSpelling = true)]
	internal extern static unsafe int SafeArrayGetUBound(IntPtr psa, uint nDim, int* pULbound);
    /// <summary>
    /// The cbSize and fMask fields of SCROLLINFO must be set first; with SIF_POS in the mask, the
    /// call fills nPos for the bar chosen by fnBar.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
    internal static extern int GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi);
}

}
