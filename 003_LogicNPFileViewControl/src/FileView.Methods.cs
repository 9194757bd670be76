/*
 * The public methods of FileView: columns, items, selection and checkboxes, navigation, shell
 * commands and menus, the clipboard work behind cut and paste, and the about, registration and
 * contact handlers.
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
	public partial class FileView : Control
	{
		#region Columns

		public int AddCustomColumn(string name, ColumnTextJustificationStyles justification, int width)
		{
			return AddCustomColumnInt(name, (int)justification, width);
		}

		public int DeleteCustomColumn(string name)
		{
			return DeleteCustomColumnInt(name);
		}

		public string GetColumnName(string columnName, int columnIndex)
		{
			return GetColumnNameInt(columnName, columnIndex);
		}

		public void SetColumnName(string columnName, int columnIndex, string newName)
		{
			SetColumnNameInt(columnName, columnIndex, newName);
		}

		public ColumnTextJustificationStyles GetColumnTextJustification(string columnName, int columnIndex)
		{
			return (ColumnTextJustificationStyles)GetColumnTextJustificationInt(columnName, columnIndex);
		}

		public void SetColumnTextJustification(string columnName, int columnIndex, ColumnTextJustificationStyles justification)
		{
			SetColumnTextJustificationInt(columnName, columnIndex, (int)justification);
		}

		public int GetColumnWidth(string columnName, int columnIndex)
		{
			return GetColumnWidthInt(columnName, columnIndex);
		}

		public void SetColumnWidth(string columnName, int columnIndex, int width)
		{
			SetColumnWidthInt(columnName, columnIndex, width);
		}

		/// <summary>
		/// The shell property (format id and property id) that a column shows; false for a custom
		/// column or one the folder gives no property for.
		/// </summary>
		public bool GetColumndIDFromColumn(string columnName, int columnIndex, ref Guid guid, ref int pid)
		{
			IntPtr hwndHeader = GetHeaderCtrl();
			if (hwndHeader == IntPtr.Zero)
				return false;
			int index = ColumnIndexFromIndexAndName(hwndHeader, columnName, columnIndex);
			if (index == -1 || index >= columns.Count)
				return false;
			CustomColInfo ci = (CustomColInfo)columns[index];
			if (ci.index < 0 || ci.scid.fmtid == Guid.Empty)
				return false;
			guid = ci.scid.fmtid;
			pid = (int)ci.scid.pid;
			return true;
		}

		public int GetColumnIndexFromColumndID(Guid fmtid, int pid)
		{
			for (int i = 0; i < columns.Count; i++)
			{
				CustomColInfo ci = (CustomColInfo)columns[i];
				if (ci.index >= 0 && ci.scid.fmtid == fmtid && ci.scid.pid == pid)
					return i;
			}
			return -1;
		}

		public unsafe int GetColumnDisplayIndex(string columnName, int columnIndex)
		{
			IntPtr hwndHeader = GetHeaderCtrl();
			if (hwndHeader == IntPtr.Zero)
				return -1;
			int column = ColumnIndexFromIndexAndName(hwndHeader, columnName, columnIndex);
			if (column == -1)
				return -1;
			int count = GetItemCount(hwndHeader);
			int* order = stackalloc int[count];
			if (!GetColumnOrderArray(order, count))
				return -1;
			for (int i = 0; i < count; i++)
				if (order[i] == column)
					return i;
			return -1;
		}

		public unsafe bool SetColumnDisplayIndex(string columnName, int columnIndex, int displayIndex)
		{
			IntPtr hwndHeader = GetHeaderCtrl();
			if (hwndHeader == IntPtr.Zero)
				return false;
			int column = ColumnIndexFromIndexAndName(hwndHeader, columnName, columnIndex);
			int count = GetItemCount(hwndHeader);
			if (column == -1 || displayIndex < 0 || displayIndex >= count)
				return false;
			int* order = stackalloc int[count];
			if (!GetColumnOrderArray(order, count))
				return false;
			int from = 0;
			while (from < count && order[from] != column)
				from++;
			if (from == count)
				return false;
			// The column leaves its place and the columns between the two places move up one.
			for (; from < displayIndex; from++)
				order[from] = order[from + 1];
			for (; from > displayIndex; from--)
				order[from] = order[from - 1];
			order[displayIndex] = column;
			return SetColumnOrderArray(count, order);
		}

		public int GetSortColumnIndex()
		{
			return hditem;
		}

		public SortOrders GetSortOrder()
		{
			return des ? SortOrders.Descending : SortOrders.Ascending;
		}

		public bool SortByColumn(string columnName, int columnIndex, SortOrders sortOrder)
		{
			return SortByColumnInt(columnName, columnIndex, (int)sortOrder);
		}

		#endregion

		#region Items

		public ListItem AddCustomItem(string displayName, int iconIndex)
		{
			return GetListItem(AddCustomItemInt(displayName, iconIndex));
		}

		public ListItem GetItemFromName(string itemName)
		{
			return GetListItem(GetItemFromNameInt(itemName));
		}

		public ListItem GetItemFromName(string itemName, bool ignoreCase)
		{
			return GetListItem(ignoreCase ? GetItemFromNameIntCaseInsensitive(itemName) : GetItemFromNameInt(itemName));
		}

		public ListItem GetItemFromName(string itemName, DisplayNameFlags flags, bool ignoreCase)
		{
			return GetListItem(GetItemFromNameInt(itemName, flags, ignoreCase));
		}

		public ListItem HitTest(ref HitTestInformation htInfo, int x, int y)
		{
			LVHITTESTINFO info = new LVHITTESTINFO();
			info.pt.x = x;
			info.pt.y = y;
			int item = HitTest(ref info);
			htInfo = (HitTestInformation)info.flags;
			return GetListItem(item);
		}

		/// <summary>
		/// The file system path of an item, or an empty string for a custom item or one outside
		/// the file system.
		/// </summary>
		internal unsafe string GetItemPath(int index)
		{
			LVITEMDATA* data = (LVITEMDATA*)GetItemData(index);
			if (data == null || IS_CUSTOM(data))
				return string.Empty;
			byte* buffer = stackalloc byte[1000];
			IntPtr abs = Helper.ConcatPidls(currentfolder, data->lpi);
			int ok = Win32.SHGetPathFromIDList(abs, (IntPtr)buffer);
			lpMalloc.Free(abs);
			return ok == 0 ? string.Empty : Marshal.PtrToStringAuto((IntPtr)buffer);
		}

		public void CheckItems(CheckTypes checkType)
		{
			CheckItemsInt((int)checkType);
		}

		public void SelectItems(SelectTypes selectType)
		{
			SelectItemsInt((int)selectType);
		}

		public AllItemsCheckState GetAllItemsCheckState() {
			int count = GetItemCount();
			if (count == 0) {
				return AllItemsCheckState.NoItems;
			}

			bool allChecked = true;
			for (int index = 0; index < count; index++) {
				ItemCheckStates state = (ItemCheckStates) (GetItemState(index, Win32.LVIS_STATEIMAGEMASK) >> 12);
				if (state != ItemCheckStates.Checked) {
					allChecked = false;
					break;
				}
			}

			bool allUnchecked = true;
			for (int index = 0; index < count; index++) {
				ItemCheckStates state = (ItemCheckStates) (GetItemState(index, Win32.LVIS_STATEIMAGEMASK) >> 12);
				if (state != ItemCheckStates.UnChecked) {
					allUnchecked = false;
					break;
				}
			}

			if (!allChecked && !allUnchecked)
				return AllItemsCheckState.SomeChecked;
			else if (allChecked)
				return AllItemsCheckState.AllChecked;
			return AllItemsCheckState.AllUnchecked;
		}

		public bool CreateNewFolder(bool editNow)
		{
			return CreateNewFolderInt(editNow);
		}

		public bool CreateNewFolderFromName(string folderName)
		{
			return CreateNewFolderFromNameInt(folderName);
		}

		#endregion

		#region Navigation

		public void GoUp()
		{
			GoUpInt();
		}

		public void RefreshView()
		{
			RefreshInt();
		}

		/// <summary>
		/// Fills the list again without keeping the selection.
		/// </summary>
		public void RefreshViewFast()
		{
			if (IsHandleCreated)
				FillListView(Helper.ConcatPidls(Win32.NULL, currentfolder), false);
		}

		public void ResetToDesktop()
		{
			ResetToDesktopInt();
		}

		public void ResetToStartingFolder()
		{
			SetCurrentPIDL(startingfolder);
		}

		public void SelectCurrentFolder()
		{
			SelectCurrentFolderInt(false);
		}

		public void SetToSpecialFolder(SpecialFolders folder)
		{
			IntPtr pidl = IntPtr.Zero;
			if (Win32.SHGetSpecialFolderLocation(hWnd, (int)folder, ref pidl) != Win32.S_OK)
				return;
			SetCurrentPIDL(pidl);
			if (pidl != IntPtr.Zero)
				lpMalloc.Free(pidl);
		}

		#endregion

		#region Appearance

		public bool SetBackgroundImage(string bitmapPath, bool tile)
		{
			return SetBkImage(bitmapPath, tile);
		}

		/// <summary>
		/// The strip holds the checkbox images side by side, checkBoxWidth wide each: unchecked
		/// first, then checked.
		/// </summary>
		public void SetCheckBoxBitmaps(Bitmap checkBoxStrip, int checkBoxWidth, Color transparentColor)
		{
			if (imgListState != IntPtr.Zero)
				Win32.ImageList_Destroy(imgListState);
			imgListState = Win32.ImageList_Create(checkBoxWidth, checkBoxStrip.Height, Win32.ILC_COLOR32 | Win32.ILC_MASK, 0, 4);
			IntPtr hBitmap = checkBoxStrip.GetHbitmap();
			Win32.ImageList_AddMasked(imgListState, hBitmap, (uint)ColorTranslator.ToWin32(transparentColor));
			Win32.DeleteObject(hBitmap);
			SetImageList(imgListState, Win32.LVSIL_STATE);
		}

		public void SetIconSpacing(Size spacing)
		{
			SetIconSpacingInt(spacing);
		}

		public Icon GetImageListIcon(int index)
		{
			IntPtr list = m_style == 0 ? imlLarge : (m_style == 4 ? imlThumb : imlSmall);
			IntPtr hIcon = Win32.ImageList_GetIcon(list, index, 0);
			if (hIcon == IntPtr.Zero)
				return null;
			return Helper.IconFromHICON(hIcon);
		}

		public Size GetImageListIconSize(FileViewImageLists imageList)
		{
			IntPtr hImageList;

			// Determine the correct image list to use
			if (imageList == FileViewImageLists.Small)
				hImageList = imlSmall;
			else if (imageList == FileViewImageLists.Large)
				hImageList = imlLarge;
			else
				hImageList = imlThumb;

			int width = 0;
			int height = 0;

			Win32.ImageList_GetIconSize(hImageList, ref width, ref height);

			return new Size(width, height);
		}

		public void BeginUpdate()
		{
			SetRedraw(0);
		}

		public void EndUpdate(bool invalidate)
		{
			SetRedraw(1);
			if (invalidate)
				Invalidate();
		}

		/// <summary>
		/// Draws the icon at the bottom left of a thumbnail-sized bitmap that the caller owns; the
		/// rest of the bitmap is the background colour, which AddCustomIcon makes transparent.
		/// </summary>
		private IntPtr ThumbnailFromOverlayIcon(IntPtr iconHandle)
		{
			IntPtr retCheck;
			retCheck = Win32.GetDC(IntPtr.Zero);
			IntPtr hiconItem;
			hiconItem = Win32.CreateCompatibleBitmap(retCheck, thumbCX, thumbCY);
			IntPtr tmpRetBitmap;
			tmpRetBitmap = Win32.CreateCompatibleDC(retCheck);
			IntPtr retAssocBlt;
			retAssocBlt = Win32.SelectObject(tmpRetBitmap, hiconItem);
			// draw the icon on a memory bitmap to add it to the image list
			Win32.SetBkMode(tmpRetBitmap, 1);

			Helper.FillSolidRect(tmpRetBitmap, 0, 0, thumbCX, thumbCY, GetBkColor());

			SIZE hwBmp;
			hwBmp = Helper.GetIconSize(iconHandle);
			Win32.DrawIconEx(tmpRetBitmap, 1, thumbCY - hwBmp.cy - 1, iconHandle, 0, 0, 0, IntPtr.Zero, Win32.DI_NORMAL);

			Win32.SelectObject(tmpRetBitmap, retAssocBlt);
			Win32.DeleteDC(tmpRetBitmap);
			Win32.ReleaseDC(IntPtr.Zero, retCheck);
			return hiconItem;
		}

		#endregion

		#region Shell commands and menus

		public void DisplayBackgroundMenu(Point pt)
		{
			POINT p = new POINT();
			p.x = pt.X;
			p.y = pt.Y;
			ShowViewMenu(p);
		}

		/// <summary>
		/// pt is in client coordinates.
		/// </summary>
		public unsafe void DisplayShellMenuForItems(ListItem[] items, Point pt)
		{
			if (items == null || items.Length == 0)
				return;
			IntPtr* pidls = stackalloc IntPtr[items.Length];
			int count = 0;
			foreach (ListItem item in items)
			{
				LVITEMDATA* data = (LVITEMDATA*)GetItemData(item.index);
				if (data != null && !IS_CUSTOM(data))
					pidls[count++] = data->lpi;
			}
			POINT p = new POINT();
			p.x = pt.X;
			p.y = pt.Y;
			Win32.ClientToScreen(hWnd, ref p);
			ShowMenu(currentlpsf, count == 0 ? null : pidls, ref p, count, items[0].index);
		}

		public void ExecuteCmdForFolder(ShellCommands cmd)
		{
			ExeCmdForFolderInt((int)cmd);
		}

		/// <summary>
		/// Runs a shell command on the current folder itself, through the menu its parent gives
		/// for it; the desktop has no parent and no such menu.
		/// </summary>
		unsafe void ExeCmdForFolderInt(int no)
		{
			if (currentfolder == IntPtr.Zero)
				return;
			IntPtr lpi = IntPtr.Zero;
			IShellFolder parent = Helper.ExtractFolder(ref lpi, currentfolder);
			if (parent == null)
				return;
			Helper.ShellExecuteHelper(hWnd, parent, &lpi, 1, no, true, m_suid, this);
		}

		public unsafe void ExecuteCmdForAllSelected(ShellCommands cmd)
		{
			int first = FirstSelectedItemInt();
			if (first == -1)
				return;
			if (cmd == ShellCommands.Rename)
			{
				if (m_ale)
					EditLabel(first);
				return;
			}
			int count = 0;
			IntPtr* pidls = GetSelectedPidls(ref count, first);
			if (pidls == null)
				return;
			Helper.ShellExecuteHelper(hWnd, currentlpsf, pidls, count, (int)cmd, true, m_suid, this);
			Marshal.FreeCoTaskMem((IntPtr)pidls);
		}

		/// <summary>
		/// Makes a shortcut in the current folder to each file on the clipboard.
		/// </summary>
		void DoPasteShortcut()
		{
			string path = GetCurrentPath();
			IDataObject data = Clipboard.GetDataObject();
			string[] files = data == null ? null : data.GetData(DataFormats.FileDrop) as string[];
			if (path.Length == 0 || files == null)
				return;
			foreach (string file in files)
			{
				IShellLinkA link = new CLSID_ShellLink() as IShellLinkA;
				IPersistFile persist = link as IPersistFile;
				if (link == null || persist == null)
					return;
				link.SetPath(file);
				string name = CreateUniqueFileName(path, Path.GetFileName(file) + " - " + sr[StringResourceManager.STR_SHORTCUT], ".lnk");
				if (name.Length != 0 && persist.Save(name, true) == Win32.S_OK &&
					(!FilePatternSpecified || Win32.PathMatchSpec(name, m_filePattern)))
					CreateNewItem(name);
				Helper.ReleaseComObject(link);
			}
			Sort(autoSort);
		}

		/// <summary>
		/// True when the clipboard holds files that may be pasted with one of the given drop
		/// effects (1 copy, 2 move, 4 link), as its preferred drop effect says.
		/// </summary>
		bool IsDropEffectSupportedForClipboardData(int effects)
		{
			IDataObject data = Clipboard.GetDataObject();
			if (data == null || (!data.GetDataPresent(DataFormats.FileDrop) && !data.GetDataPresent(Win32.CFSTR_SHELLIDLIST)))
				return false;
			MemoryStream preferred = data.GetData("Preferred DropEffect") as MemoryStream;
			if (preferred == null || preferred.Length < 4)
				return true;
			return (new BinaryReader(preferred).ReadInt32() & effects) != 0;
		}

		/// <summary>
		/// Watches the clipboard, so the items cut are shown cut until it changes.
		/// </summary>
		void InstallCBViewer()
		{
			if (hWndNextCBViewer != IntPtr.Zero)
				return;
			callingSetClipboardViewer = true;
			hWndNextCBViewer = Win32.SetClipboardViewer(hWnd);
			callingSetClipboardViewer = false;
		}

		/// <summary>
		/// The selected items are drawn dimmed, as cut items are.
		/// </summary>
		void SetItemsGhosted()
		{
			ClearItemsGhosted();
			int pos = GetFirstSelectedItemPosition();
			while (pos != 0)
			{
				int i = GetNextSelectedItem(ref pos);
				SetItemState(i, Win32.LVIS_CUT, Win32.LVIS_CUT);
				itemsGhosted.Add(i);
			}
		}

		/// <summary>
		/// Undoes SetItemsGhosted, except for items the shell itself shows ghosted (hidden ones).
		/// </summary>
		unsafe void ClearItemsGhosted()
		{
			foreach (int i in itemsGhosted)
			{
				LVITEMDATA* data = (LVITEMDATA*)GetItemData(i);
				if (i < GetItemCount() && (data == null || ((ItemAttributes)data->ulAttribs & ItemAttributes.Ghosted) == 0))
					SetItemState(i, 0, Win32.LVIS_CUT);
			}
			itemsGhosted.Clear();
		}

		#endregion

		#region About and registration

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnAbout(object sender, EventArgs e)
		{
			using (AboutDlg aboutForm = new AboutDlg(Application.ResourceStrings.GetString(2792)))
			{
				DialogResult result = aboutForm.ShowDialog();
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnRegister(object sender, EventArgs e)
		{
			LicenseActivator registerForm = new LicenseActivator();
			DialogResult result = registerForm.ShowDialog();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnContact(object sender, EventArgs e)
		{
			Helper.OpenURL(Application.ResourceStrings.GetString(457));
		}

		#endregion
	}
}
