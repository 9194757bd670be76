/*
 * Thin wrappers that send list-view and header messages to the control's native window, plus the
 * code that fills that window from a shell folder. AddItem takes one item id from the current
 * folder and filters it by attributes. It then inserts a row whose LVITEMDATA keeps the id, fills
 * each detail column from one of three sources, and raises the after-add event.
 * RealIndexFromSysIndex copies system icons into the control's own image lists on demand and
 * caches the mapping. Most wrappers need the window handle to exist and return -1, 0, false or
 * IntPtr.Zero when it does not; some send regardless.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

namespace LogicNP.FileViewControl {
	public partial class FileView : System.Windows.Forms.Control {

		/// <summary>
		/// Maps an icon index in the system image list to an index in the control's own large or
		/// small list, chosen by m_style (0 picks large). A cached mapping is returned at once;
		/// otherwise the icon is extracted, appended to the private list and remembered, so each
		/// system icon is copied at most once per list. For example, if system index 40 is first
		/// met in small view and appended as 12, later calls for 40 return 12 without touching the
		/// image lists.
		/// </summary>
		internal int RealIndexFromSysIndex(int index)
		{
			object rv;
			IntPtr handle, imgList;
			int ret ;

			if (m_style == 0) {
				imgList = imlLarge;
				if ((rv = iconIndexMapLarge[index]) != null) 
					return (int) rv;
				handle = Win32.ImageList_GetIcon(hImgLargeSys, index, 0);
			}
			else {
				imgList = imlSmall;
				if ((rv = iconIndexMapSmall[index]) != null) 
					return (int) rv;
				handle = Win32.ImageList_GetIcon(hImgSmallSys, index, 0);
			}
			ret = Win32.ImageList_AddIcon(imgList, handle);
			// ImageList_AddIcon copies the icon into the list, so the extracted handle is
			// destroyed straight after.
			Win32.DestroyIcon(handle);
			if (m_style == 0) {
				iconIndexMapLarge[index] = ret;
			}
			else {
				iconIndexMapSmall[index] = ret;
			}
			return ret;
		}

		/// <summary>
		/// Creates an empty file in the current folder and adds its row when it passes the file
		/// pattern, optionally starting label editing. An argument starting with '.' is treated as
		/// an extension: "New " plus the shell's type name forms a base, and CreateUniqueFileName
		/// picks a free name from it. Any other argument is used as the file name itself. Returns
		/// false when there is no current path, no name, or the file cannot be created.
		/// </summary>
		private bool CreateNewFileFromExtention(string extension, bool editNow)
		{
			string path;
			string fileName;
			
			path = GetCurrentPath();
			if (path == string.Empty)
				return false;
			
			if (extension[0] == '.') {
				SHFILEINFO fi;
				fi = new SHFILEINFO();
				// SHGFI_USEFILEATTRIBUTES lets the shell find the type name from the extension
				// alone, with no file on disk.
				Win32.SHGetFileInfo(extension, Win32.FILE_ATTRIBUTE_NORMAL, ref fi,
					SHFILEINFO.Size, Win32.SHGFI_TYPENAME | Win32.SHGFI_USEFILEATTRIBUTES);
				fileName = "New ";
				fileName += fi.szTypeName;
				string ext;
				ext = extension;
				fileName = CreateUniqueFileName(path, fileName, ext);
			}
			else {
				fileName = Path.Combine(path, extension);
			}
			
			if (fileName == string.Empty)
				return false;
			
			IntPtr h;
			// CREATE_NEW makes the call fail if a file of that name already exists, so an existing
			// file is never overwritten; the handle is only needed to create the file and is
			// closed at once.
			h = Win32.CreateFile(fileName, 0, 0,
				Win32.NULL, Win32.CREATE_NEW,
				Win32.FILE_ATTRIBUTE_NORMAL, Win32.NULL);
			if (h == Win32.INVALID_HANDLE_VALUE)
				return false;
			Win32.CloseHandle(h);

			// The row is added unless a pattern is set and the new name fails to match it; the
			// file stays on disk either way and true is still returned.
			if ((FilePatternSpecified && (!Win32.PathMatchSpec(fileName, m_filePattern))) == false) {
				CreateNewItem(fileName);
				if (editNow) {
					// Focus goes to the list first so the label editor can open; the new row is
					// taken to be the last one.
					Win32.SetFocus(this.hWnd);
					EditLabel(GetItemCount() - 1);
				}
			}
			return true;
		}

		/// <summary>
		/// Inserts one row for the item id lpi from currentlpsf and takes ownership of lpi: it is
		/// freed on every rejection path and otherwise kept in the row's LVITEMDATA. The 1000-byte
		/// pidlTemp buffer is pinned once and reused as scratch text for the display name and every
		/// sub-item string, so each string must be handed to the control before the next one is
		/// written.
		/// </summary>
		private void AddItem(IntPtr lpi, bool filesystem)
		{
			ItemAttributes attrib;  
			byte[] pidlTemp = new byte[1000];
			LVITEMEX itemex;

			// These flags are both the query and the answer: GetAttributesOf replaces attrib with
			// those that actually apply to the item.
			attrib = ItemAttributes.FileSys | ItemAttributes.Folder |
				ItemAttributes.FilesysAncestor | ItemAttributes.Stream |
				ItemAttributes.Ghosted | ItemAttributes.Share |
				ItemAttributes.Link;
			unsafe {
				fixed (byte* ptr = pidlTemp) {
					IntPtr pidlTempPtr = (IntPtr)ptr;
					unsafe {
						currentlpsf.GetAttributesOf(1, (IntPtr)(&lpi), ref attrib);
					}

					// Folders are dropped unless m_sf is set; non-folders are dropped whenever
					// dofiltering is set.
					if (IsFolder(attrib)) {
						if (!m_sf)
						{
							lpMalloc.Free(lpi);
							return;
						}
					}
					else if (dofiltering) {
						lpMalloc.Free(lpi);
						return;
					}

					// Items that are neither in the file system nor ancestors of it are dropped
					// unless m_ssf is set.
					if (!m_ssf && (attrib & ItemAttributes.FileSys) == 0 && (attrib & ItemAttributes.FilesysAncestor) == 0) {
						lpMalloc.Free(lpi);
						return;
					}

					LVITEMDATA* lptvid;
					lptvid = (LVITEMDATA*) LVITEMDATA.Create(lpi);
					lptvid->ulAttribs = (int) attrib;

					itemex = new LVITEMEX();
					itemex.mask = Win32.LVIF_TEXT | Win32.LVIF_IMAGE | Win32.LVIF_PARAM;
					// I_IMAGECALLBACK makes the control ask for the icon later, when it draws the
					// row.
					itemex.iImage = Win32.I_IMAGECALLBACK;
					itemex.iItem = GetItemCount();
					itemex.iSubItem = 0;
					Helper.GetName(currentlpsf, lpi, DisplayNameFlags.InFolder, (IntPtr)ptr, lpMalloc);
					itemex.pszText = (IntPtr)ptr;
					itemex.cchTextMax = Win32.MAX_PATH;
					itemex.lParam = (IntPtr) lptvid;

					if (isGroupViewEnabled) {
						itemex.mask |= Win32.LVIF_GROUPID;
						// The alphabetical categorizer reads the first letter from here.
						currentItemFirstChar = Char.ToUpper(Marshal.PtrToStringAuto(itemex.pszText)[0]);
						itemex.iGroupId = GroupFromItem (lpi);
					}

					itemex.mask |= Win32.LVIF_STATE;
					itemex.stateMask = 0;
					itemex.state = 0;
					int iIndex = 0;
					// With an overlay provider its index is used; without one only link and share
					// overlays are shown, and link wins when both apply.
					if (overlay != null) {
						if (overlay.GetOverlayIndex(lpi, out iIndex) == Win32.S_OK) {
							iIndex = this.RealOverlayIndexFromSysIndex(iIndex);
							itemex.state |= Win32.INDEXTOOVERLAYMASK(iIndex); 
							itemex.stateMask |= Win32.LVIS_OVERLAYMASK;
						}
					}
					else {
						if ((attrib & ItemAttributes.Link) != 0) {
							iIndex = RealOverlayIndexFromSysIndex(100);
							itemex.state |= Win32.INDEXTOOVERLAYMASK(iIndex);
							itemex.stateMask |= Win32.LVIS_OVERLAYMASK;
						}
						else if ((attrib & ItemAttributes.Share) != 0) {
							iIndex = RealOverlayIndexFromSysIndex(FileView.ID_SHARE_OVERLAY);
							itemex.state |= Win32.INDEXTOOVERLAYMASK(iIndex);
							itemex.stateMask |= Win32.LVIS_OVERLAYMASK;

						}
					}

					// Ghosted items get the cut state, the look of items cut to the clipboard.
					if ((attrib & ItemAttributes.Ghosted) != 0) {
						itemex.state |= Win32.LVIS_CUT;
						itemex.stateMask |= Win32.LVIS_CUT;
					}

					if (m_scb) {
						// State image 1 is the unchecked box; SetCheck and GetCheck use 1 for
						// unchecked and 2 for checked.
						itemex.state |= Win32.INDEXTOSTATEIMAGEMASK (1);
						itemex.stateMask |= Win32.LVIS_STATEIMAGEMASK;
					}

					// The returned index is where the control actually placed the row, and the
					// sub-items below must use it rather than the one requested.
					cnt = InsertItem(ref itemex);
					itemex.iItem = cnt;

					// Sub-items carry text only; I_IMAGENONE keeps an image off them.
					itemex.mask = Win32.LVIF_TEXT | Win32.LVIF_IMAGE;
					itemex.iImage = Win32.I_IMAGENONE;
					// Detail columns are filled from isd if present, otherwise from isf2,
					// otherwise by computing type, size and date directly. Columns whose index is
					// negative are left untouched.
					if (isd != null) {
						for (int i=1; i < columns.Count; i++) {
							itemex.iSubItem = i;
							itemex.pszText = IntPtr.Zero;
							CustomColInfo colInfo;
							// the custom cols start at index 1
							colInfo = columns[i] as CustomColInfo;

							if (colInfo.index >= 0) {
								SHELLDETAILS _sd;
								_sd = new SHELLDETAILS();
								if (isd.GetDetailsOf(lpi, colInfo.index, out _sd) == Win32.S_OK) {
									// The STRRET result becomes text in the shared buffer; if
									// GetDetailsOf fails, pszText stays zero for this sub-item.
									Helper.GetStrFromStrRet(lpi, &_sd.str, (IntPtr)ptr, lpMalloc);
									itemex.pszText = (IntPtr)ptr;
								}
								SetItem(ref itemex);
							}
						}
					}
					else if (isf2 != null) {
						for (int i=1; i < columns.Count; i++) {
							itemex.iSubItem = i;
							itemex.pszText = IntPtr.Zero;
							CustomColInfo colInfo;
							// the custom cols start at index 1
							colInfo = columns[i] as CustomColInfo;

							if (colInfo.index >= 0) {
								SHELLDETAILS _sd;
								_sd = new SHELLDETAILS();

								if (isf2.GetDetailsOf(lpi, (uint) colInfo.index, (IntPtr) (&_sd)) == Win32.S_OK) {
									Helper.GetStrFromStrRet(lpi, &_sd.str, (IntPtr)ptr, lpMalloc);
									itemex.pszText = (IntPtr) ptr;
								}
								else {
									// When GetDetailsOf fails, the column's SHCOLUMNID is tried
									// through GetDetailsEx and the value turned into a string.
									VARIANT _var = new VARIANT();
									Win32.VariantInit (ref _var);
									SHCOLUMNID scid;
									scid = colInfo.scid;
									if (isf2.GetDetailsEx(lpi, (IntPtr)(&scid), (IntPtr)(&_var)) == Win32.S_OK) {
										string s;
										s = Helper.VariantToString(ref _var);
										if (s != null && s.Length > 0) {
											// The string lives in CoTaskMem only for the SetItem
											// call; continue skips the common SetItem below so the
											// column is not set twice.
											IntPtr pStr = Marshal.StringToCoTaskMemAuto(s);
											itemex.pszText = pStr;
											SetItem(ref itemex);										
											Marshal.FreeCoTaskMem(pStr);
											continue;
										}
									}
								}
								SetItem(ref itemex);
							}
						}
					}
					else {
						for (int i=1; i < columns.Count; i++) {
							itemex.iSubItem = i;
							itemex.pszText = IntPtr.Zero;
							CustomColInfo colInfo;
							// the custom cols start at index 1
							colInfo = columns[i] as CustomColInfo;
							if (colInfo.index == 2) { // file type
								// first try IShellFolder2
								IShellFolder2 isf2;
								// The storage-type property is tried first; the shell file info
								// lookups run only if that leaves no text.
								isf2 = currentlpsf as IShellFolder2;
								if (isf2 != null) {
									VARIANT v;
									v = new VARIANT();
									SHCOLUMNID scid;
									scid = new SHCOLUMNID();
									scid.fmtid = Win32.FMTID_Storage;
									scid.pid = Win32.PID_STG_STORAGETYPE;
									int hr;
									hr = isf2.GetDetailsEx(lpi, (IntPtr)(&scid), (IntPtr)(&v));
									if (Win32.SUCCEEDED(hr)) {
										Win32.UniToTStr(v.data1, (IntPtr)ptr, Win32.MAX_PATH);
										itemex.pszText = (IntPtr)ptr;
										Win32.VariantClear(ref v);
									}
								}
								if (itemex.pszText == IntPtr.Zero) {
									SHFILEINFO shfi;
									shfi = new SHFILEINFO();
									IntPtr temp;
									// SHGetFileInfo needs a full id list here, so the folder and
									// item ids are joined and the joined list is freed after the
									// call.
									temp = Helper.ConcatPidls(currentfolder, lpi);
									Win32.SHGetFileInfo(temp, 0, ref shfi, SHFILEINFO.Size, Win32.SHGFI_TYPENAME | Win32.SHGFI_PIDL);
									lpMalloc.Free(temp);
									// A non-folder without a type name gets a second lookup by its
									// parsing name through SHGFI_USEFILEATTRIBUTES, which goes by
									// extension only. A folder that still has no name is labelled
									// with the folder string resource.
									if (shfi.szTypeName.Length == 0 && ((attrib & ItemAttributes.Folder) == 0)) {
										Helper.GetName(currentlpsf, lpi, DisplayNameFlags.InFolder | DisplayNameFlags.ForParsing, (IntPtr)ptr, lpMalloc);
										Win32.SHGetFileInfo((IntPtr)ptr, Win32.FILE_ATTRIBUTE_NORMAL, ref shfi, SHFILEINFO.Size, Win32.SHGFI_USEFILEATTRIBUTES | Win32.SHGFI_TYPENAME);
									}
									if (shfi.szTypeName.Length == 0) {
										if ((attrib & ItemAttributes.Folder) != 0) {
											Win32.lstrcpy((IntPtr)ptr, sr[StringResourceManager.STR_FOLDER]);
											itemex.pszText = (IntPtr)ptr;
										}
									}
									else {
										itemex.pszText = Marshal.StringToCoTaskMemAuto(shfi.szTypeName);
										SetItem(ref itemex);
										Marshal.FreeCoTaskMem(itemex.pszText);
										continue;
									}
								}
								SetItem(ref itemex);
							}
							else if (colInfo.index == 1 || colInfo.index == 3) {
								// Size (1) and modified date (3) both come from the item's find
								// data.
								WIN32_FIND_DATA fd;
								fd = new WIN32_FIND_DATA();

								int hr;
								hr = Win32.SHGetDataFromIDList(currentlpsf, lpi, Win32.SHGDFIL_FINDDATA, ref fd, Marshal.SizeOf(fd));
								if (Win32.SUCCEEDED(hr)) {
									if (colInfo.index == 1 && ((attrib & ItemAttributes.Folder) == 0)) {
										ulong fileSize;
										// The two 32-bit halves form the 64-bit size, rounded up
										// to whole kilobytes: 1500 bytes gives 1 with remainder
										// 476, so 2 KB; 2048 gives exactly 2 KB; an empty file
										// shows 0 KB. Folders skip this and reach the SetItem
										// below with no text.
										fileSize = ((ulong)fd.nFileSizeHigh) * (((ulong)UInt32.MaxValue) + 1) + (ulong)fd.nFileSizeLow;
										if (fileSize % 1024L > 0)
											fileSize = (fileSize / 1024L) + 1;
										else
											fileSize = fileSize / 1024L;

										itemex.pszText = Marshal.StringToCoTaskMemAuto(fileSize.ToString() + " KB");
										SetItem(ref itemex);
										Marshal.FreeCoTaskMem(itemex.pszText);
										continue;
									}
									// An all-zero FILETIME means no date, so the cell gets no
									// text; the two int reads check both halves of it.
									if (colInfo.index == 3 && (*((int*)&fd.ftLastWriteTime) != 0 || *((int*)&fd.ftLastWriteTime + 1) != 0)) {
										FILETIME ftFile;
										ftFile = new FILETIME();
										SYSTEMTIME systime;
										systime = new SYSTEMTIME();

										Win32.FileTimeToLocalFileTime(ref fd.ftLastWriteTime, ref ftFile);
										Win32.FileTimeToSystemTime(ref ftFile, ref systime);

										// The date goes to the start of the shared buffer and the
										// time to a second region further in; a space and then the
										// time are appended to the date so the cell shows both.
										Win32.GetDateFormat(Win32.LOCALE_USER_DEFAULT, unchecked((int)0x80000001), ref systime, Win32.NULL, (IntPtr)ptr, 100);
										Win32.GetTimeFormat(Win32.LOCALE_USER_DEFAULT, unchecked((int)0x80000002), ref systime, Win32.NULL, Win32.AdvancePtr((IntPtr)ptr,100), 100);
										IntPtr pStr = Marshal.StringToCoTaskMemAuto(" ");
										Win32.lstrcat((IntPtr)ptr, pStr);
										Win32.lstrcat((IntPtr)ptr, Win32.AdvancePtr((IntPtr)ptr, 100));
										Marshal.FreeCoTaskMem(pStr);
										itemex.pszText = (IntPtr)ptr;
									}
								}
								SetItem(ref itemex);
							}
						}
					}
					// The after-add event gets the index the control returned, not the one
					// requested.
					FireAfterItemAddInt(cnt);
				}
			}
		}

		/// <summary>
		/// LVM_SETITEMSTATE changes only the bits in nStateMask; for example mask LVIS_SELECTED
		/// with state 0 clears selection and leaves other state alone.
		/// </summary>
		internal bool SetItemState(int nItem, int nState, int nStateMask) {
			if (IsHandleCreated) {
				LVITEMEX itemex;
				itemex = new LVITEMEX();
				itemex.stateMask = nStateMask;
				itemex.state = nState;
				return Win32.SendMessage(hWnd, Win32.LVM_SETITEMSTATE, (IntPtr) nItem, ref itemex) != IntPtr.Zero;
			}
			return false;
		}

		private int InsertItem(ref LVITEMEX pItem)
		{
			if (IsHandleCreated)
				return (int)Win32.SendMessage(hWnd, Win32.LVM_INSERTITEM, (IntPtr) 0, ref pItem);
			return -1;
		}

		/// <summary>
		/// Returns the index of the item under pHitTestInfo.pt, or -1 when there is none or no
		/// window; the control also writes hit flags back into the struct.
		/// </summary>
		internal int HitTest(ref LVHITTESTINFO pHitTestInfo) 
		{
			if (IsHandleCreated) 
				return (int)Win32.SendMessage(hWnd, Win32.LVM_HITTEST, (IntPtr) 0, ref pHitTestInfo);
			return -1;
		}

		/// <summary>
		/// Same query for a bare point; the hit flags the control fills in are lost with the local
		/// struct.
		/// </summary>
		internal int HitTest(POINT pt) {
			if (IsHandleCreated) {
				LVHITTESTINFO info;
				info = new LVHITTESTINFO();
				info.pt = pt;
				return (int)Win32.SendMessage(hWnd, Win32.LVM_HITTEST, (IntPtr) 0, ref info);
			}
			return -1;
		}

		/// <summary>
		/// Returns the row's lParam, which AddItem sets to its LVITEMDATA pointer; zero without a
		/// window.
		/// </summary>
		internal IntPtr GetItemData(int nItem)
		{
			if (IsHandleCreated)
			{
				LVITEMEX itemex;
				itemex = new LVITEMEX();
				itemex.iItem = nItem;
				itemex.mask = Win32.LVIF_PARAM;
				
				Win32.SendMessage(hWnd, Win32.LVM_GETITEM, (IntPtr) 0, ref itemex);
				
				return itemex.lParam;
			}
			return (IntPtr) 0;
		}

		/// <summary>
		/// An item whose data holds no item id list counts as custom rather than one read from the
		/// shell folder.
		/// </summary>
		internal static unsafe bool IS_CUSTOM(LVITEMDATA* lptvid) {
			return (lptvid->lpi==IntPtr.Zero);
		}

		private int GetNextItem(int nItem, int nFlags)
		{
			return (int)Win32.SendMessage(hWnd, Win32.LVM_GETNEXTITEM, (IntPtr) nItem, (IntPtr) Win32.MAKELONG((ushort) nFlags, 0));
		}

		/// <summary>
		/// Positions are item index plus one, so 0 means no selected item: GetNextItem returns -1
		/// when none is left.
		/// </summary>
		internal int GetFirstSelectedItemPosition()
		{
			return (int)1 + GetNextItem(-1, Win32.LVNI_SELECTED);
		}

		/// <summary>
		/// Returns the item for pos and moves pos on to the next selected item. With items 3 and 7
		/// selected, the first position is 4; this call returns 3 and sets pos to 8; the next
		/// returns 7 and sets pos to 0, which ends the walk.
		/// </summary>
		internal  int GetNextSelectedItem(ref int pos)  
		{
			int nItem = (int)(pos - 1);
			pos = (int) 1 + GetNextItem(nItem, Win32.LVNI_SELECTED);
			return nItem;
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public System.Collections.IEnumerable Items {
			get {
				return new ItemsEnumerator(this); 
			}
		} 

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public System.Collections.IEnumerable SelectedItems {
			get	{
				return new SelectedItemsEnumerator(this);
			}
		}

		internal void EditLabel(int nItem) {
			Win32.SendMessage(hWnd, Win32.LVM_EDITLABEL, (IntPtr) nItem, IntPtr.Zero);
		}

		internal int GetSelectedCount()
		{
			
			return (int)Win32.SendMessage(hWnd, Win32.LVM_GETSELECTEDCOUNT, (IntPtr) 0, (IntPtr) 0);
		}

		internal int GetItemState(int nItem, int nMask) {
			if (IsHandleCreated)
				return (int)Win32.SendMessage(hWnd, Win32.LVM_GETITEMSTATE, (IntPtr) nItem, (IntPtr) nMask);
			return 0;
		}

		/// <summary>
		/// The text is copied into CoTaskMem for the call and freed once it returns; the control
		/// keeps its own copy.
		/// </summary>
		internal bool SetItemText(int nItem, int nSubItem, string lpszText) {
			IntPtr pStr = Marshal.StringToCoTaskMemAuto(lpszText);
			bool ret = SetItemText(nItem, nSubItem, pStr);
			Marshal.FreeCoTaskMem(pStr);
			return ret;
		}

		internal bool SetItemText(int nItem, int nSubItem, IntPtr lpszText) {
			if (IsHandleCreated) {
				LVITEMEX itemex;
				itemex = new LVITEMEX();
				itemex.iSubItem = nSubItem;
				itemex.pszText = lpszText;
				return (Win32.SendMessage(hWnd, Win32.LVM_SETITEMTEXT, (IntPtr) nItem, ref itemex) != IntPtr.Zero);
			}
			return false;
		}      
		
		/// <summary>
		/// Fills an LVITEMEX from separate arguments; the control reads only the fields named in
		/// nMask.
		/// </summary>
		private bool SetItem(int nItem, int nSubItem, int nMask, System.IntPtr lpszItem, int nImage,
			int nState, int nStateMask, System.IntPtr lParam, int nIndent)
		{
			if (IsHandleCreated)
			{
				LVITEMEX itemex;
				itemex = new LVITEMEX();
				itemex.mask = nMask;
				itemex.iItem =  nItem;
				itemex.iSubItem =  nSubItem;
				
				itemex.stateMask =  nStateMask;
				itemex.state = nState;
				
				itemex.pszText = lpszItem;
				itemex.iImage = nImage;
				
				itemex.lParam = lParam;
				itemex.iIndent = nIndent;
				
				return (Win32.SendMessage(hWnd, Win32.LVM_SETITEM, (IntPtr) 0, ref itemex) != IntPtr.Zero);
			}
			return false;
		}
		
		/// <summary>
		/// Replaces only the row's lParam, since the mask names just LVIF_PARAM.
		/// </summary>
		private bool SetItemData(int nItem, System.IntPtr dwData)
		{
			return SetItem(nItem, 0, Win32.LVIF_PARAM, Win32.NULL, 0, 0, 0, dwData, 0);
		}

		private System.IntPtr GetEditControl()
		{
			return Win32.SendMessage(hWnd, Win32.LVM_GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);
		}

		internal System.IntPtr GetHeaderCtrl()
		{
			if (IsHandleCreated)
				return Win32.SendMessage(hWnd, Win32.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
			return IntPtr.Zero;
		}

		/// <summary>
		/// Callers must make sure the window exists; no handle check is made here.
		/// </summary>
		internal void SetItem(ref LVITEMEX pItem) 
		{
			Win32.SendMessage(hWnd, Win32.LVM_SETITEM, (IntPtr) 0, ref pItem);
		}

		/// <summary>
		/// Header wrappers take the header window, such as the one from GetHeaderCtrl, not the list
		/// window.
		/// </summary>
		internal bool GetItem(System.IntPtr hWndHeader, int nPos, ref HDITEM pHeaderItem)
		{
			return Win32.SendMessage(hWndHeader, Win32.HDM_GETITEM, (IntPtr) nPos, ref pHeaderItem) != IntPtr.Zero;
		}

		internal bool SetColumnWidth(int iColIndex, int width) 
		{
			// The width is cut to 16 bits and sent in the low word.
			return Win32.SendMessage(hWnd, Win32.LVM_SETCOLUMNWIDTH, (IntPtr) iColIndex, (IntPtr) Win32.MAKELONG((ushort) width, 0)) != IntPtr.Zero;
		}

		internal bool DeleteItem(int nItem) 
		{
			return Win32.SendMessage(hWnd, Win32.LVM_DELETEITEM, (IntPtr) nItem, IntPtr.Zero) != IntPtr.Zero;
		}

		private int GetItemCount(IntPtr hWndHeader)
		{
			return (int) Win32.SendMessage(hWndHeader, Win32.HDM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero);
		}

		private bool SetItem(IntPtr hWndHeader, int nPos, ref HDITEM pHeaderItem)
		{
			return Win32.SendMessage(hWndHeader, Win32.HDM_SETITEM, (IntPtr) nPos, ref pHeaderItem) != IntPtr.Zero;
		}

		internal int ListView_SortGroups() {
			if (IsHandleCreated) {
				// compareProcGroups is the comparison callback that orders the groups.
				return (int) Win32.SendMessage(hWnd, Win32.LVM_SORTGROUPS, compareProcGroups, IntPtr.Zero);
			}
			return 0;
		}

		/// <summary>
		/// LVM_SORTITEMS hands the callback item lParams, while LVM_SORTITEMSEX below hands it item
		/// indices.
		/// </summary>
		private bool SortItems(ListViewCompareProc pfnCompare)
		{
			return Win32.SendMessage(hWnd, Win32.LVM_SORTITEMS, IntPtr.Zero, pfnCompare) != IntPtr.Zero;
		}

		private bool ListView_SortItemsEx(ListViewCompareProc pfnCompare)
		{
			return Win32.SendMessage(hWnd, Win32.LVM_SORTITEMSEX, IntPtr.Zero, pfnCompare) != IntPtr.Zero;
		}

		private void SetBkColor(int cr) 
		{
			Win32.SendMessage(hWnd, Win32.LVM_SETBKCOLOR, (IntPtr) 0, (IntPtr) cr);
		}

		private void SetTextColor(int cr) 
		{
			Win32.SendMessage(hWnd, Win32.LVM_SETTEXTCOLOR, (IntPtr) 0, (IntPtr) cr);
		}

		private void SetTextBkColor(int cr) 
		{
			Win32.SendMessage(hWnd, Win32.LVM_SETTEXTBKCOLOR, (IntPtr) 0, (IntPtr) cr);
		}

		private void SetItemState(int nItem, ref LVITEMEX pItem)
		{
			Win32.SendMessage(hWnd, Win32.LVM_SETITEMSTATE, (IntPtr) nItem, ref pItem);
		}

		/// <summary>
		/// Reads at most 300 characters into a pinned 1000-byte buffer, which fits even at two
		/// bytes per character; longer text is cut off.
		/// </summary>
		internal unsafe string GetItemText(int nItem, int nSubItem) {
			byte[] ss = new byte[1000];
			fixed (byte* ptr = ss) {
				IntPtr pStr = (IntPtr) ptr;
				GetItemText(nItem, nSubItem, (IntPtr)ptr, 300);
				return Marshal.PtrToStringAuto(pStr);
			}
		}

		internal  int GetItemText(int nItem, int nSubItem, System.IntPtr lpszText, int nLen)
		{
			LVITEMEX itemex;
			itemex = new LVITEMEX();
			itemex.iSubItem = nSubItem;
			itemex.cchTextMax = nLen;
			itemex.pszText = lpszText;
			
			return (int)Win32.SendMessage(hWnd, Win32.LVM_GETITEMTEXT, (IntPtr) nItem, ref itemex);
		}

		internal bool SetCheck(int nItem, bool fCheck) 
		{
			LVITEMEX lviex;
			lviex = new LVITEMEX();
			lviex.stateMask = Win32.LVIS_STATEIMAGEMASK;
			lviex.state = Win32.INDEXTOSTATEIMAGEMASK(fCheck ? 2 : 1);
			return Win32.SendMessage(hWnd, Win32.LVM_SETITEMSTATE, (IntPtr) nItem, ref lviex) != IntPtr.Zero;  
		}

		private System.IntPtr SetImageList(IntPtr pImageList, int nImageList)
		{
			if (IsHandleCreated)
				return Win32.SendMessage(hWnd, Win32.LVM_SETIMAGELIST, (IntPtr) nImageList, pImageList);
			return IntPtr.Zero;
		}

		private unsafe uint GetBkColor()
		{
			return (uint) Win32.SendMessage(hWnd, Win32.LVM_GETBKCOLOR, IntPtr.Zero, IntPtr.Zero).ToPointer();
		}


		/// <summary>
		/// LVM_GETITEMRECT reads which part of the item to measure from lpRect.left, so nCode is
		/// stored there before the call and the result overwrites it.
		/// </summary>
		internal bool GetItemRect (int nItem, ref RECT lpRect, int nCode) {
			if (IsHandleCreated) {
				lpRect.left = nCode;
				return Win32.SendMessage(hWnd, Win32.LVM_GETITEMRECT, (IntPtr) nItem, ref lpRect) != IntPtr.Zero;
			}
			return false;
		}

		/// <summary>
		/// For sub-items the index goes in top and the part code in left.
		/// </summary>
		internal bool GetSubItemRect(int nItem, ref RECT lpRect, int subItemIndex, int nCode)
		{
			if (IsHandleCreated)
			{
				lpRect.top = subItemIndex;
				lpRect.left = nCode;
				return Win32.SendMessage(hWnd, Win32.LVM_GETSUBITEMRECT, (IntPtr) nItem, ref lpRect) != IntPtr.Zero;
			}
			return false;
		}

		private int InsertColumn(int nCol, ref LVCOLUMN pColumn) 
		{
			if (IsHandleCreated)
				return (int) Win32.SendMessage(hWnd, Win32.LVM_INSERTCOLUMN, (IntPtr) nCol, ref pColumn);
			return -1;
		}

		/// <summary>
		/// Passing -1 for width or sub-item leaves that field out of the mask; the heading string
		/// is freed after the insert returns.
		/// </summary>
		private int InsertColumn(int nCol, string lpszColumnHeading, int nFormat, int nWidth, int nSubItem) {
			LVCOLUMN lvc;
			lvc = new LVCOLUMN();
			
			lvc.mask = Win32.LVCF_FMT | Win32.LVCF_TEXT;
			IntPtr pStr = Marshal.StringToCoTaskMemAuto(lpszColumnHeading);
			lvc.pszText = pStr;
			lvc.fmt = nFormat;
			
			if (nWidth != -1) {
				lvc.mask |= Win32.LVCF_WIDTH;
				lvc.cx = nWidth;
			}
			
			if (nSubItem != -1) {
				lvc.mask |= Win32.LVCF_SUBITEM;
				lvc.iSubItem = nSubItem;
			}
			
			int ret = InsertColumn(nCol, ref lvc);
			Marshal.FreeCoTaskMem(pStr);
			return ret;
		}

		private void DeleteColumn(int nCol) 
		{
			Win32.SendMessage(hWnd, Win32.LVM_DELETECOLUMN, (IntPtr) nCol, IntPtr.Zero);
		}

		internal int ListView_InsertGroup(int index, ref LVGROUP pgrp) {
			return (int) Win32.SendMessage(hWnd, Win32.LVM_INSERTGROUP, (IntPtr) index, ref pgrp);
		}

		private void SetIconSpacingInt(Size size) 
		{
			Win32.SendMessage (hWnd, Win32.LVM_SETICONSPACING, IntPtr.Zero, 
				(IntPtr)Win32.MAKELONG ((ushort)size.Width, (ushort)size.Height));
		}

		/// <summary>
		/// The state-image bits are shifted down to an index: 2 reads as checked, while 1, 0 and
		/// other odd indices read as unchecked. Even indices above 2 also count as checked.
		/// </summary>
		internal bool GetCheck(int nItem) 
		{
			int nCheckedState;
			nCheckedState = (int)Win32.SendMessage(hWnd, Win32.LVM_GETITEMSTATE, (IntPtr) nItem, (IntPtr) Win32.LVIS_STATEIMAGEMASK) >> 12;
			if (nCheckedState == 0)
				return false;
			return nCheckedState % 2 == 0;
		}

		internal void EnsureVisible(int nItem, int bPartialOK) {
			Win32.SendMessage(hWnd, Win32.LVM_ENSUREVISIBLE, (IntPtr) nItem, (IntPtr) Win32.MAKELONG((ushort) bPartialOK, 0));
		}

		internal void GetItem(ref LVITEMEX pItem) 
		{
			Win32.SendMessage(hWnd, Win32.LVM_GETITEM, IntPtr.Zero, ref pItem);
		}

		internal void Update(int nItem) 
		{
			Win32.SendMessage(hWnd, Win32.LVM_UPDATE, (IntPtr) nItem, IntPtr.Zero);
		}

		private bool SetBkImage (string pszUrl, bool fTile) {
			LVBKIMAGE lvbki;
			lvbki = new LVBKIMAGE();
			lvbki.ulFlags = Win32.LVBKIF_SOURCE_URL;
			if (fTile) {
				lvbki.ulFlags |= Win32.LVBKIF_STYLE_TILE;
			}
			else {
				lvbki.ulFlags |= Win32.LVBKIF_STYLE_NORMAL;
			}
			lvbki.pszImage = pszUrl;
			// cchImageMax counts the closing null, hence length plus one.
			lvbki.cchImageMax = pszUrl.Length + 1;
			lvbki.xOffsetPercent = 0;
			lvbki.yOffsetPercent = 0;
			return SetBkImage(ref lvbki);
		}

		private bool SetBkImage(ref LVBKIMAGE plvbkImage) 
		{
			if (IsHandleCreated)
				return Win32.SendMessage(hWnd, Win32.LVM_SETBKIMAGE, IntPtr.Zero, ref plvbkImage) != IntPtr.Zero;
			return false;
		}

		/// <summary>
		/// Timer messages go to this control's window; without one no timer is made.
		/// </summary>
		internal IntPtr SetTimer(IntPtr idEvent, int interval)
		{
			if (IsHandleCreated)
				return Win32.SetTimer(hWnd, idEvent, interval, IntPtr.Zero);
			return IntPtr.Zero;
		}

		internal int KillTimer(IntPtr idEvent)
		{
			if (IsHandleCreated)
				return Win32.KillTimer(hWnd, idEvent);
			return 0;
		}

		/// <summary>
		/// iCount must match the number of entries piArray has room for.
		/// </summary>
		private unsafe bool GetColumnOrderArray(int* piArray, int iCount)
		{
			if (IsHandleCreated)
				return Win32.SendMessage(hWnd, Win32.LVM_GETCOLUMNORDERARRAY, (IntPtr) iCount, (IntPtr) piArray) != IntPtr.Zero;
			return false;
		}

		private unsafe bool SetColumnOrderArray(int iCount, int* piArray)
		{
			if (IsHandleCreated)
				return Win32.SendMessage(hWnd, Win32.LVM_SETCOLUMNORDERARRAY, (IntPtr) iCount, (IntPtr) piArray) != IntPtr.Zero;
			return false;
		}

		internal int GetItemCount()
		{
			if (IsHandleCreated)
				return (int)Win32.SendMessage(hWnd, Win32.LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero);
			return 0;
		}

		internal void SetRedraw(int redraw)
		{
			if (IsHandleCreated)
				Win32.SendMessage(hWnd, Win32.WM_SETREDRAW, (IntPtr) redraw, IntPtr.Zero);
		}

		/// <summary>
		/// Redraw is turned off around the delete so the list repaints once, and turned back on
		/// even when the delete reports failure.
		/// </summary>
		public bool DeleteAllItems()
		{
			if (IsHandleCreated) {
				SetRedraw(0);
				bool b;
				b = Win32.SendMessage(hWnd, Win32.LVM_DELETEALLITEMS, IntPtr.Zero, IntPtr.Zero) != IntPtr.Zero;
				SetRedraw(1);
				return b;
			}
			return false;
		}

		internal bool Scroll(SIZE sz)
		{
			if (IsHandleCreated)
				return Win32.SendMessage(hWnd, Win32.LVM_SCROLL, (IntPtr) sz.cx, (IntPtr) sz.cy) != IntPtr.Zero;
			return false;
		}

		internal void ListView_RemoveAllGroups() {
			if (IsHandleCreated)
				Win32.SendMessage(hWnd, Win32.LVM_REMOVEALLGROUPS, IntPtr.Zero, IntPtr.Zero);
		}

		internal void ListView_EnableGroupView(bool enable) {
			if (IsHandleCreated)
				Win32.SendMessage(hWnd, Win32.LVM_ENABLEGROUPVIEW, enable ? (IntPtr) 1 : (IntPtr) 0, IntPtr.Zero);
		}

		/// <summary>
		/// Linear search by name; the first match wins, and -1 means no column has that name.
		/// </summary>
		private int ColumnIndexFromColumnName(string colName) {
			int ret;
			int count;
			count = columns.Count;
			ret = 0;
			while (ret < count) {
				if ((columns[ret] as CustomColInfo).name == colName)
					return ret;
				ret++;
			}
			return -1;
		}
	}
}
