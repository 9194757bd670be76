/*
 * Setting up FileView and filling it: the control's initial state, the work done when its list
 * view window is created, filling the list from a shell folder, the columns of the details view,
 * sorting by the current column and grouping by the categorizer of that column.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
	[LicenseProvider(typeof(SSLicenseProvider))]
	public partial class FileView : Control
	{
		// Loaded once from shlwapi by GetFriendlyTypeName; -1 until then.
		private static IntPtr AssocCreateFP = new IntPtr(-1);
		private bool licenseChecked;

		[System.ComponentModel.Description("Occurs when FileView is about to show its first folder")]
		public event InitializeEventHandler Initialize;

		[System.ComponentModel.Description("Occurs when an item is drawn, if DrawMode asks for it")]
		public event DrawItemEventHandler DrawItem;

		[System.ComponentModel.Description("Occurs when the thumbnail of an item is needed")]
		public event GetItemThumbnailEventHandler GetItemThumbnail;

		/// <summary>
		/// True when the common controls are version 6 or later, which draw themed selections and
		/// groups.
		/// </summary>
		internal static bool IS_COMCTL6
		{
			get { return Helper.GetComCtl32Version() >= Win32.MAKELONG(0, 6); }
		}

		private void Init()
		{
			license = LicenseManager.Validate(typeof(FileView), this);

			m_style = (int)ViewStyles.LargeIcon;
			m_filePattern = "*.*";
			m_sf = true;
			m_ssf = true;
			m_au = true;
			m_ale = true;
			m_ams = true;
			m_adif = true;
			m_afe = true;
			m_scm = true;
			m_sbm = true;
			m_suid = true;
			m_dkh = true;
			m_sit = true;
			m_hdd = true;
			m_add = true;
			hs = true;
			dda = DD_UNRESTRICTED;
			m_hsb = (int)HeaderSortArrowImageStyles.Default;
			wndStyle = (short)BorderStyles.Sunken;
			thumbCX = 96;
			thumbCY = 96;
			// Overlay slots run 1 to 15 (slot 0 is no overlay); SetOverlayIcon stops at 16.
			overlayIndexCntLarge = overlayIndexCntSmall = overlayIndexCntThumb = 1;
			itemOld = -1;
			currCmd = MENUID_CUSTOM_START;
			bkColor = ColorTranslator.ToWin32(SystemColors.Window);
			foreColor = ColorTranslator.ToWin32(SystemColors.WindowText);
			itemsGhosted = new ArrayList();
			backMenuExtensions = new ArrayList();

			lpMalloc = Win32.GetIMalloc();
			desktop = Win32.GetSHDesktop();
			utilities = new Utilities(this);
			dropTarget = new DropTargetImpl(this);

			compareProcNormal = new ListViewCompareProc(CompareNormal);
			compareProcByInt = new ListViewCompareProc(CompareByInt);
			compareProcByName = new ListViewCompareProc(CompareByName);
			compareProcCustom = new ListViewCompareProc(CompareCustom);
			compareProcGroups = new ListViewCompareProc(CompareGroups);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			hWnd = Handle;

			CreateImageLists();
			UpdateListStyles();
			LoadImageLists();
			SetBkColor(bkColor);
			SetTextBkColor(bkColor);
			SetTextColor(foreColor);

			if (!DesignMode)
			{
				RegisterDropTarget();
				// A WPF host shows the first folder when it is loaded; a recreated window shows
				// the folder it had.
				if (host == null && !handleCreatedOnce)
				{
					PIDL pidl = FireInitialize();
					if (pidl == null)
						ShowList();
					else
						SetCurrentPIDL(pidl.lpi);
				}
				else if (handleCreatedOnce)
					ShowList();
			}

			// The licence is checked once the window runs its message loop.
			if (!licenseChecked)
			{
				licenseChecked = true;
				Win32.PostMessage(hWnd, SMPM_CHECK_LICENSE, IntPtr.Zero, IntPtr.Zero);
			}
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (notify != 0)
			{
				Win32.SHChangeNotifyDeregister(notify);
				notify = 0;
			}
			if (hWndNextCBViewer != IntPtr.Zero || callingSetClipboardViewer)
			{
				Win32.ChangeClipboardChain(hWnd, hWndNextCBViewer);
				hWndNextCBViewer = IntPtr.Zero;
				callingSetClipboardViewer = false;
			}
			Win32.RevokeDragDrop(hWnd);
			// The items' data is freed as each one is deleted.
			DeleteAllItems();
			base.OnHandleDestroyed(e);
			hWnd = IntPtr.Zero;
		}

		internal PIDL FireInitialize()
		{
			InitializeEventArgs e = new InitializeEventArgs();
			if (Initialize != null)
				Initialize(this, e);
			return e.ResolvePidl(desktop);
		}

		void RegisterDropTarget()
		{
			if (!IsHandleCreated || DesignMode)
				return;
			Win32.RevokeDragDrop(hWnd);
			if (m_add && dda != DD_NONE)
				Win32.RegisterDragDrop(hWnd, dropTarget);
		}

		/// <summary>
		/// Registers for the shell's change notices about the current folder while AutoUpdate is
		/// on; they arrive as WM_SHNOTIFY.
		/// </summary>
		void RegisterChangeNotify()
		{
			if (notify != 0)
			{
				Win32.SHChangeNotifyDeregister(notify);
				notify = 0;
			}
			if (!IsHandleCreated || !m_au || DesignMode)
				return;
			NOTIFYREGISTER reg = new NOTIFYREGISTER();
			reg.pidlPath = currentfolder;
			reg.bWatchSubtree = 0;
			notify = Win32.SHChangeNotifyRegister(hWnd, Win32.SHCNRF_InterruptLevel | Win32.SHCNRF_ShellLevel,
				Win32.SHCNE_ALLEVENTS, WM_SHNOTIFY, 1, ref reg);
		}

		void CreateImageLists()
		{
			// The system image lists: large (SHIL_LARGE 0), small (SHIL_SMALL 1), extra large (2).
			Win32.SHGetImageList(0, ref Win32.IID_IImageList, ref hImgLargeSys);
			Win32.SHGetImageList(1, ref Win32.IID_IImageList, ref hImgSmallSys);
			Win32.SHGetImageList(2, ref Win32.IID_IImageList, ref hImgExtraLargeSys);
			int cx = 16, cy = 16;
			if (imlSmall == IntPtr.Zero)
			{
				Win32.ImageList_GetIconSize(hImgSmallSys, ref cx, ref cy);
				imlSmall = Win32.ImageList_Create(cx, cy, Win32.ILC_COLOR32 | Win32.ILC_MASK, 0, 5);
			}
			if (imlLarge == IntPtr.Zero)
			{
				cx = cy = 32;
				Win32.ImageList_GetIconSize(hImgLargeSys, ref cx, ref cy);
				imlLarge = Win32.ImageList_Create(cx, cy, Win32.ILC_COLOR32 | Win32.ILC_MASK, 0, 5);
			}
			if (imlThumb == IntPtr.Zero)
				imlThumb = Win32.ImageList_Create(thumbCX, thumbCY, Win32.ILC_COLOR32 | Win32.ILC_MASK, 0, 5);
		}

		/// <summary>
		/// Shows the children of the folder lpifq (an absolute PIDL, null for the desktop), which
		/// this method owns from here on. changeFolder tells the handlers and the linked controls
		/// that the current folder changed. Returns false if the folder cannot be opened.
		/// </summary>
		internal unsafe bool FillListView(IntPtr lpifq, bool changeFolder)
		{
			IShellFolder folder = null;
			if (!IsHandleCreated || inFillListView)
			{
				if (lpifq != IntPtr.Zero)
					lpMalloc.Free(lpifq);
				return false;
			}
			if (lpifq == IntPtr.Zero || Helper.IsTerminator(lpifq))
				folder = desktop;
			else if (!Win32.SUCCEEDED(Helper.BindToObject(desktop, lpifq, IntPtr.Zero, ref Win32.IID_IShellFolder, out folder)) || folder == null)
			{
				lpMalloc.Free(lpifq);
				return false;
			}

			inFillListView = true;
			FireBeforeFillInt();
			SetRedraw(0);
			DeleteAllItems();
			ListView_RemoveAllGroups();
			groupMap.Clear();

			if (currentfolder != lpifq)
			{
				if (currentfolder != IntPtr.Zero)
					lpMalloc.Free(currentfolder);
				currentfolder = (lpifq != IntPtr.Zero && Helper.IsTerminator(lpifq)) ? IntPtr.Zero : lpifq;
				if (currentfolder == IntPtr.Zero && lpifq != IntPtr.Zero)
					lpMalloc.Free(lpifq);
			}
			currentlpsf = folder;
			isf2 = folder as IShellFolder2;
			isd = null;
			if (isf2 == null)
			{
				IntPtr pv = IntPtr.Zero;
				if (folder.CreateViewObject(hWnd, ref Win32.IID_IShellDetails, ref pv) == Win32.S_OK && pv != IntPtr.Zero)
				{
					isd = Marshal.GetObjectForIUnknown(pv) as IShellDetails;
					Marshal.Release(pv);
				}
			}
			overlay = folder as IShellIconOverlay;
			icon = folder as IShellIcon;
			currentlevel = currentfolder == IntPtr.Zero ? 0 : Helper.GetItemIDCount(currentfolder);
			currentPath = GetCurrentPath();
			filesystem = currentPath.Length != 0;

			AddColumns();
			hditem = lastSortedColumnName == null ? 0 : Math.Max(0, ColumnIndexFromColumnName(lastSortedColumnName));
			if (hditem < columns.Count)
				lastSortedColumnName = ((CustomColInfo)columns[hditem]).name;

			isGroupViewEnabled = enabledGroupView && IS_COMCTL6 && m_style != (int)ViewStyles.List;
			ListView_EnableGroupView(isGroupViewEnabled);
			currCat = isGroupViewEnabled ? CreateCategorizer(hditem) : null;

			// Non-folders come from the pattern search when a pattern is set; the enumeration
			// then adds the folders only.
			dofiltering = FilePatternSpecified;
			ChildrenType flags = ChildrenType.Folders | ChildrenType.NonFolders;
			if (m_shi)
				flags |= ChildrenType.Hidden;
			IEnumIDList enumList = null;
			if (folder.EnumObjects(m_suid ? hWnd : IntPtr.Zero, flags, out enumList) == Win32.S_OK && enumList != null)
			{
				IntPtr child;
				int fetched = 0;
				while (enumList.Next(1, &child, (IntPtr)(&fetched)) == Win32.S_OK && fetched == 1)
				{
					if (m_style == (int)Win32.ControlStyles.LVS_REPORT)
						AddItem(child, filesystem);
					else if (m_style == 4)
						AddItemThumbView(child);
					else
						AddItem(child);
				}
				Helper.ReleaseComObject(enumList);
			}
			if (dofiltering)
				AddPatternFiles();
			dofiltering = false;

			if (m_style == (int)Win32.ControlStyles.LVS_REPORT)
				UpdateHeaderImage();
			Sort(autoSort);
			SetRedraw(1);
			inFillListView = false;

			RegisterChangeNotify();
			FireAfterFillInt();
			if (changeFolder)
				FireCurrentFolderChangedInt();
			return true;
		}

		internal unsafe string GetCurrentPath()
		{
			byte* buffer = stackalloc byte[1000];
			if (currentfolder == IntPtr.Zero)
				Helper.SHGetDesktopPath((IntPtr)buffer, hWnd);
			else if (Win32.SHGetPathFromIDList(currentfolder, (IntPtr)buffer) == 0)
				return string.Empty;
			string path = Marshal.PtrToStringAuto((IntPtr)buffer);
			return path == null ? string.Empty : path;
		}

		/// <summary>
		/// A folder that the list can open; a zip file, a folder that is also a stream, counts only
		/// while AllowZipFolders is set.
		/// </summary>
		internal bool IsFolder(ItemAttributes attrib)
		{
			if ((attrib & ItemAttributes.Folder) == 0)
				return false;
			return allowZipFolders || (attrib & ItemAttributes.Stream) == 0 || (attrib & ItemAttributes.FileSys) == 0;
		}

		/// <summary>
		/// Adds the file or folder at fullPath, which lies in the current folder, as an item.
		/// </summary>
		internal void CreateNewItem(string fullPath)
		{
			IntPtr pidl = Helper.CreateFromPath(m_suid ? hWnd : IntPtr.Zero, currentlpsf, Path.GetFileName(fullPath));
			if (pidl == IntPtr.Zero)
				return;
			if (m_style == (int)Win32.ControlStyles.LVS_REPORT)
				AddItem(pidl, true);
			else if (m_style == 4)
				AddItemThumbView(pidl);
			else
				AddItem(pidl);
		}

		internal void SetViewStyle(ViewStyles style)
		{
			if ((int)style == m_style)
				return;
			m_style = (int)style;
			if (!IsHandleCreated)
				return;
			UpdateListStyles();
			LoadImageLists();
			// Each view adds its items differently (sub-items, thumbnails), so the list is filled
			// again.
			RefreshInt();
		}

		/// <summary>
		/// The system overlay slots: IShellIconOverlay gives them directly; the link and share
		/// overlays, named by ID_SHORTCUT_OVERLAY and ID_SHARE_OVERLAY, are slots 2 and 1.
		/// </summary>
		internal int RealOverlayIndexFromSysIndex(int index)
		{
			if (index == ID_SHORTCUT_OVERLAY)
				return 2;
			if (index == ID_SHARE_OVERLAY)
				return 1;
			return index;
		}

		#region Columns

		bool AddColumnsFromIShellFolder2()
		{
			if (isf2 == null)
				return false;
			return AddShellColumns(true);
		}

		bool AddColumnsFromIShellDetails()
		{
			if (isd == null)
				return false;
			return AddShellColumns(false);
		}

		/// <summary>
		/// Adds a column for each detail the folder reports. A column the folder does not show by
		/// default comes in cancelled, so a BeforeColumnAdd handler can bring it in.
		/// </summary>
		unsafe bool AddShellColumns(bool fromFolder2)
		{
			byte* buffer = stackalloc byte[1000];
			for (int i = 0; ; i++)
			{
				SHELLDETAILS sd = new SHELLDETAILS();
				int hr = fromFolder2 ? isf2.GetDetailsOf(IntPtr.Zero, (uint)i, (IntPtr)(&sd)) : isd.GetDetailsOf(IntPtr.Zero, i, out sd);
				if (hr != Win32.S_OK)
					break;
				Helper.GetStrFromStrRet(IntPtr.Zero, &sd.str, (IntPtr)buffer, lpMalloc);
				string name = Marshal.PtrToStringAuto((IntPtr)buffer);
				bool onByDefault = true;
				if (fromFolder2)
				{
					int state = 0;
					onByDefault = isf2.GetDefaultColumnState((uint)i, &state) == Win32.S_OK && (state & 0x10) != 0; // SHCOLSTATE_ONBYDEFAULT
				}
				if (FireBeforeColumnAddInt(name, !onByDefault))
					continue;
				CustomColInfo ci = new CustomColInfo();
				ci.name = name;
				ci.fmt = (int)sd.fmt;
				ci.index = i;
				ci.cx = GetSavedColumnWidth(name, sd.cxChar * 6);
				if (fromFolder2)
				{
					SHCOLUMNID scid = new SHCOLUMNID();
					isf2.MapColumnToSCID((uint)i, (IntPtr)(&scid));
					ci.scid = scid;
				}
				InsertColumn(columns.Count, name, ci.fmt, ci.cx, -1);
				columns.Add(ci);
			}
			return columns.Count > 0;
		}

		/// <summary>
		/// Name, size, type and date modified, the columns AddItem fills by index when the folder
		/// reports no details of its own.
		/// </summary>
		private bool AddColumnsAdHoc()
		{
			CustomColInfo tmpItem = new CustomColInfo();
			tmpItem.name = sr[StringResourceManager.STR_COLUMNNAME_NAME];
			tmpItem.index = 0;
			columns.Add(tmpItem);
			int retVal;
			retVal = GetSavedColumnWidth(tmpItem.name, 150);
			InsertColumn(0, sr[StringResourceManager.STR_COLUMNNAME_NAME], 0, retVal, 0);

			string[] names = { StringResourceManager.STR_COLUMNNAME_SIZE, StringResourceManager.STR_COLUMNNAME_TYPE, StringResourceManager.STR_COLUMNNAME_DATEMODIFIED };
			int[] widths = { 60, 120, 120 };
			for (int i = 0; i < names.Length; i++)
			{
				bool bFound = false;
				bFound = FireBeforeColumnAddInt(sr[names[i]], bFound);
				if (!bFound) {
					tmpItem = new CustomColInfo();
					tmpItem.name = sr[names[i]];
					tmpItem.index = i + 1;
					tmpItem.fmt = i == 0 ? (int)ColumnFormat.Right : 0;
					retVal = GetSavedColumnWidth(tmpItem.name, widths[i]);
					InsertColumn(columns.Count, tmpItem.name, tmpItem.fmt, retVal, columns.Count);
					columns.Add(tmpItem);
				}
			}
			return true;
		}

		/// <summary>
		/// Marks the sorted column in the header with the arrow or image that the
		/// HeaderSortArrowImageStyle asks for, and clears the mark from the other columns.
		/// </summary>
		void UpdateHeaderImage()
		{
			IntPtr hwndHeader = GetHeaderCtrl();
			if (hwndHeader == IntPtr.Zero)
				return;
			int count = GetItemCount(hwndHeader);
			for (int i = 0; i < count; i++)
			{
				HDITEM hd = new HDITEM();
				hd.mask = HDITEM.HDITEM_MASK.FORMAT;
				GetItem(hwndHeader, i, ref hd);
				hd.fmt &= ~(Win32.HDF_SORTUP | Win32.HDF_SORTDOWN | Win32.HDF_BITMAP | Win32.HDF_BITMAP_ON_RIGHT);
				if (i == hditem)
				{
					IntPtr bmp = des ? bmpDescending : bmpAscending;
					if ((m_hsb == (int)HeaderSortArrowImageStyles.ImageToLeft || m_hsb == (int)HeaderSortArrowImageStyles.ImageToRight) && bmp != IntPtr.Zero)
					{
						hd.mask |= HDITEM.HDITEM_MASK.BITMAP;
						hd.hbm = bmp;
						hd.fmt |= Win32.HDF_BITMAP;
						if (m_hsb == (int)HeaderSortArrowImageStyles.ImageToRight)
							hd.fmt |= Win32.HDF_BITMAP_ON_RIGHT;
					}
					else if (m_hsb != (int)HeaderSortArrowImageStyles.NoImage)
						hd.fmt |= des ? Win32.HDF_SORTDOWN : Win32.HDF_SORTUP;
				}
				SetItem(hwndHeader, i, ref hd);
			}
		}

		#endregion

		#region Sorting and groups

		/// <summary>
		/// Sorts the items by the current column and direction, in the way a BeforeColumnSort
		/// handler chooses; does nothing when doSort is false.
		/// </summary>
		internal void Sort(bool doSort)
		{
			if (!doSort || !IsHandleCreated || GetItemCount() == 0)
				return;
			string name = hditem < columns.Count ? ((CustomColInfo)columns[hditem]).name : string.Empty;
			SortMethods method = (SortMethods)FireBeforeColumnSortInt(name, hditem);
			if (method == SortMethods.NoSorting)
				return;
			if (method == SortMethods.CustomSorting)
				ListView_SortItemsEx(compareProcCustom);
			else if (method == SortMethods.StringSorting)
				ListView_SortItemsEx(compareProcByName);
			else if (method == SortMethods.NumberSorting)
				ListView_SortItemsEx(compareProcByInt);
			else
				ListView_SortItemsEx(compareProcNormal);
			if (isGroupViewEnabled)
				ListView_SortGroups();
		}

		int Direction(int result)
		{
			return des ? -result : result;
		}

		/// <summary>
		/// The folder's own order for the column (folders before files in a file system folder);
		/// custom items and custom columns compare by their text.
		/// </summary>
		unsafe int CompareNormal(IntPtr item1, IntPtr item2, IntPtr lParamSort)
		{
			LVITEMDATA* d1 = (LVITEMDATA*)GetItemData((int)item1);
			LVITEMDATA* d2 = (LVITEMDATA*)GetItemData((int)item2);
			CustomColInfo ci = hditem < columns.Count ? (CustomColInfo)columns[hditem] : null;
			if (ci == null || ci.index < 0 || IS_CUSTOM(d1) || IS_CUSTOM(d2))
				return CompareByName(item1, item2, lParamSort);
			int hr = currentlpsf.CompareIDs(ci.index, d1->lpi, d2->lpi);
			return Direction((short)Win32.HRESULT_CODE(hr));
		}

		int CompareByName(IntPtr item1, IntPtr item2, IntPtr lParamSort)
		{
			return Direction(string.Compare(GetItemText((int)item1, hditem), GetItemText((int)item2, hditem), StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Compares the number that each item's text in the column starts with, such as "12 KB".
		/// </summary>
		int CompareByInt(IntPtr item1, IntPtr item2, IntPtr lParamSort)
		{
			return Direction(LeadingNumber(GetItemText((int)item1, hditem)).CompareTo(LeadingNumber(GetItemText((int)item2, hditem))));
		}

		static double LeadingNumber(string text)
		{
			int end = 0;
			if (text == null)
				return 0;
			text = text.Trim().Replace(",", string.Empty);
			while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.' || (end == 0 && text[end] == '-')))
				end++;
			double value;
			return double.TryParse(text.Substring(0, end), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		int CompareCustom(IntPtr item1, IntPtr item2, IntPtr lParamSort)
		{
			return FireCompareItemsInt((int)item1, (int)item2);
		}

		int CompareGroups(IntPtr group1, IntPtr group2, IntPtr lParamSort)
		{
			if ((int)group1 == GROUPID_CUSTOMITEMS || (int)group2 == GROUPID_CUSTOMITEMS)
				return (int)group1 == (int)group2 ? 0 : ((int)group1 == GROUPID_CUSTOMITEMS ? 1 : -1);
			if (currCat == null)
				return Direction((int)group1 - (int)group2);
			return Direction((short)Win32.HRESULT_CODE(currCat.CompareCategory(0, (int)group1, (int)group2)));
		}

		/// <summary>
		/// The categorizer for a column: dates and sizes have their own ranges, the name column
		/// groups by first letter and any other column by its text.
		/// </summary>
		ICategorizer CreateCategorizer(int column)
		{
			if (column >= columns.Count)
				return new CAlphabeticalCategorizer(this);
			CustomColInfo ci = (CustomColInfo)columns[column];
			if (isf2 != null && ci.scid.fmtid == Win32.FMTID_Storage)
			{
				if (ci.scid.pid == Win32.PID_STG_SIZE)
					return new CSizeCategorizer(this, ci.scid, ci.index);
				if (ci.scid.pid == Win32.PID_STG_WRITETIME)
					return new CDateCategorizer(this, ci.scid, ci.index);
			}
			if (column == 0 || ci.index < 0)
				return new CAlphabeticalCategorizer(this);
			return new CStrCategorizer(this, ci.index);
		}

		/// <summary>
		/// The group of an item by the current categorizer; the group is made when its first item
		/// comes.
		/// </summary>
		unsafe int GroupFromItem(IntPtr lpi)
		{
			int id = 0;
			currCat.GetCategory(1, (IntPtr)(&lpi), (IntPtr)(&id));
			if (!groupMap.ContainsKey(id))
			{
				CATEGORY_INFO info = new CATEGORY_INFO();
				currCat.GetCategoryInfo(id, &info);
				InsertGroup(id, Marshal.PtrToStringUni((IntPtr)(&info.wszName)));
			}
			return id;
		}

		int InsertCustomItemGroup()
		{
			if (!groupMap.ContainsKey(GROUPID_CUSTOMITEMS))
				InsertGroup(GROUPID_CUSTOMITEMS, "Custom Items");
			return GROUPID_CUSTOMITEMS;
		}

		void InsertGroup(int id, string header)
		{
			LVGROUP group = new LVGROUP();
			group.cbSize = Marshal.SizeOf(typeof(LVGROUP));
			group.mask = Win32.LVGF_HEADER | Win32.LVGF_GROUPID;
			group.iGroupId = id;
			// Group headers are always wide strings.
			group.pszHeader = Marshal.StringToCoTaskMemUni(header);
			group.cchHeader = header.Length;
			ListView_InsertGroup(-1, ref group);
			Marshal.FreeCoTaskMem(group.pszHeader);
			groupMap[id] = header;
		}

		#endregion
	}
}
