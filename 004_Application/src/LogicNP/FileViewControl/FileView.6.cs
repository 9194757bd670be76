using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
#pragma warning disable 1591

	public partial class FileView : Control
	{
		private bool AddDefaultColumns()
		{
			int retColumnIndecies = 0;
			Application.FileDetails tmpItem = new Application.FileDetails();
			tmpItem.Path = resourceStrings[StringResourceManager.STR_COLUMNNAME_NAME];
			tmpItem.Attributes = 0;
			columns2.Add(tmpItem);
			int retVal;
			retVal = GetColumnWidth(tmpItem.Path, 150);
			InsertColumn(0, resourceStrings[StringResourceManager.STR_COLUMNNAME_NAME], 0, retVal, 0);
			retColumnIndecies++;

			bool bFound = false;
			bFound = RaiseColumnAdd(resourceStrings[StringResourceManager.STR_COLUMNNAME_SIZE], bFound);
			if (!bFound) {
				tmpItem = new Application.FileDetails();
				tmpItem.Path = resourceStrings[StringResourceManager.STR_COLUMNNAME_SIZE];
				tmpItem.Attributes = 1;
				int retAssocIndecies;
				retAssocIndecies = columns2.Add(tmpItem);
				retVal = GetColumnWidth(tmpItem.Path, 60);
				InsertColumn(1, resourceStrings[StringResourceManager.STR_COLUMNNAME_SIZE], 0, 60, 0);
				retColumnIndecies++;
			}


			bFound = false;
			bFound = RaiseColumnAdd(resourceStrings[StringResourceManager.STR_COLUMNNAME_TYPE], bFound);
			if (!bFound) {
				tmpItem = new Application.FileDetails();
				tmpItem.Path = resourceStrings[StringResourceManager.STR_COLUMNNAME_TYPE];
				tmpItem.Attributes = 2;
				int retAssocIndecies;
				retAssocIndecies = columns2.Add(tmpItem);
				retVal = GetColumnWidth(tmpItem.Path, 120);
				InsertColumn(2, resourceStrings[StringResourceManager.STR_COLUMNNAME_TYPE], 0, 120, 0);
				retColumnIndecies++;
			}


			bFound = false;
			bFound = RaiseColumnAdd(resourceStrings[StringResourceManager.STR_COLUMNNAME_DATEMODIFIED], bFound);
			if (!bFound) {
				tmpItem = new Application.FileDetails();
				tmpItem.Path = resourceStrings[StringResourceManager.STR_COLUMNNAME_DATEMODIFIED];
				tmpItem.Attributes = 3;
				int retAssocIndecies;
				retAssocIndecies = columns2.Add(tmpItem);
				retVal = GetColumnWidth(tmpItem.Path, 120);
				InsertColumn(3, resourceStrings[StringResourceManager.STR_COLUMNNAME_DATEMODIFIED], 0, 120, 0);
				retColumnIndecies++;
			}
			return true;
		}
		private void ResetImageList() {
			int tmpRetImage = Application.NativeMethods.SetImageCount(desktopFolder, 0u);
			scrollX = 1;

			folderTable.Clear();

			Application.PathBuffer2 lvListViewItem = default(Application.PathBuffer2);
			Application.NativeMethods.SHGetFileInfo(Application.ResourceStrings.GetString(2133), 128, ref lvListViewItem, Application.PathBuffer2.SizeInBytes, 16400);

			IntPtr hListItem;
			hListItem = Application.NativeMethods.GetIcon(IntPtr.Zero, systemImageList, lvListViewItem.IconIndex);

			IntPtr lplvListViewItem;
			lplvListViewItem = GetFolderPidl(hListItem);

			int retIntInsertDetails;
			retIntInsertDetails = Application.NativeMethods.AddMaskedImage(desktopFolder, lplvListViewItem, GetMaskColor());

			int tmpRetListviewMess;
			tmpRetListviewMess = Application.NativeMethods.DeleteObject(lplvListViewItem);
			int tmpRetcoz;
			tmpRetcoz = Application.NativeMethods.DestroyIcon(hListItem);
		}
		private IntPtr CreateItemBitmap(IntPtr iconHandle)
		{
			IntPtr retCheck;
			retCheck = Application.NativeMethods.GetDC(Application.NativeMethods.DesktopHandle);
			IntPtr hiconItem;
			hiconItem = Application.NativeMethods.CreateCompatibleBitmap(retCheck, clientWidth, clientHeight);
			IntPtr tmpRetBitmap;
			tmpRetBitmap = Application.NativeMethods.CreateCompatibleDC(retCheck);
			IntPtr retAssocBlt;
			retAssocBlt = Application.NativeMethods.SelectObject(tmpRetBitmap, hiconItem);
			// draw the icon on a memory bitmap to add it to the image list
			Application.NativeMethods.SetBkMode(tmpRetBitmap, 1);

			Application.ShellHelper.FillRectangle(tmpRetBitmap, 0, 0, clientWidth, clientHeight, GetMaskColor());

			if (IsDrawingEnabled == false || isAllowDrop == false) {
				IntPtr hRect;
				hRect = Application.NativeMethods.CreateSolidBrush(Application.NativeMethods.GetSysColor(15));
				Application.ClientRect rcRect = new Application.ClientRect(0, 0, clientWidth, clientHeight);
				int retCheckD;
				retCheckD = Application.NativeMethods.FillRect(tmpRetBitmap, ref rcRect, hRect);
				Application.NativeMethods.DeleteObject(hRect);
			}
			Application.IconSize hwBmp;
			hwBmp = Application.ShellHelper.GetIconSize(iconHandle);
			int tmpValBlt;
			tmpValBlt = Application.NativeMethods.DrawIconEx(tmpRetBitmap, 1, clientHeight - hwBmp.Height - 1, iconHandle, 0, 0, 0, IntPtr.Zero, 3);

			Application.NativeMethods.SelectObject(tmpRetBitmap, retAssocBlt);
			Application.NativeMethods.DeleteDC(tmpRetBitmap);
			int tmpRetImageset;
			tmpRetImageset = Application.NativeMethods.ReleaseDC(IntPtr.Zero, retCheck);
			return hiconItem;
		}
		// set the width and height of an icon
		private void SetItemSize(int iWidth, int iHeight)
		{
			clientWidth = iWidth;
			clientHeight = iHeight;

			if (base.IsHandleCreated == false) return;
			IntPtr himl;
			himl = Application.NativeMethods.ReleaseImageList(desktopFolder);
			int mirrorFlag = (RightToLeftLayout && RightToLeft == RightToLeft.Yes) ? 8192 : 0;
			desktopFolder = Application.NativeMethods.CreateImageList(clientWidth, clientHeight, 33 | mirrorFlag, 0, 5);
			int retIntSet;
			retIntSet = Application.NativeMethods.SetImageListBkColor(desktopFolder, sortColumnIndex);
			ResetImageList();
		}

		public bool SetColumnDisplayIndex(string columnName, int columnIndex, int displayIndex)
		{
			return SetColumnDisplayIndexCore(columnName, columnIndex, displayIndex);
		}
		public int GetColumnDisplayIndex(string columnName, int columnIndex)
		{
			return GetColumnDisplayIndexCore(columnName, columnIndex);
		}

		internal unsafe void HandleNotifyDoubleClick(Application.NativeHeader* nmDispInfo, ref IntPtr Result)
		{
			string strNewFolderName = Marshal.PtrToStringAuto((*nmDispInfo).Buffer);
			string strFullPath = GetItemTipText((*nmDispInfo).Length);
			if (strFullPath != null) if ((*nmDispInfo).Count == 0) strNewFolderName = strNewFolderName + Application.ResourceStrings.GetString(2142) + strFullPath; else strNewFolderName = strFullPath;
			RequestInfoTip((*nmDispInfo).Length, ref strNewFolderName);
			Application.NativeMethods.CopyToBuffer(strNewFolderName, (*nmDispInfo).Buffer, (*nmDispInfo).Offset);
		}
		private unsafe void HandleNotifyClick(Application.ListItemInfo* nmListView, ref IntPtr Result)
		{
			Application.HitTestInfo retListViewCheck;
			retListViewCheck = default(Application.HitTestInfo);
			retListViewCheck.Point = (*nmListView).Parent;
			int retCheck;
			retCheck = GetHitTest(ref retListViewCheck);
			if ((retListViewCheck.Flags & 8) != 0) {
				Result = (IntPtr)1;
				return;
			}

			if ((retListViewCheck.Flags & 6) == 0)
				return;

			if (RaiseItemCopying(retListViewCheck.Index)) return;

			Application.NativeBuffer* pItemData;
			pItemData = (Application.NativeBuffer*)(void*)(IntPtr)GetItemData(retListViewCheck.Index);

			if (ValidateItemData(pItemData) == false) RefreshItem(retListViewCheck.Index);
			Result = IntPtr.Zero;
		}
		private unsafe void HandleNotifyRightClick(Application.ListItemInfo* nmListView, ref IntPtr Result)
		{
			if (isShellInitialized == false) InitializeShell();
			RaiseItemActivate((*nmListView).Index);
			Application.NativeBuffer* pItemData;
			pItemData = (Application.NativeBuffer*)(void*)(IntPtr)GetItemData((*nmListView).Index);
			columnTable.Remove((IntPtr)(void*)pItemData);
			if ((*pItemData).Handle != IntPtr.Zero) dragDropHelper.Free((*pItemData).Handle);
			Marshal.FreeCoTaskMem((IntPtr)(void*)pItemData);
			Result = IntPtr.Zero;
		}
		private unsafe void HandleNotifyKeyDown(Application.StreamSlot* lvdModify, ref IntPtr Result)
		{
			Application.ComObject tmpItem;
			tmpItem = default(Application.ComObject);
			Application.HitTestInfo newItem;
			newItem = default(Application.HitTestInfo);
			int retVal;
			retVal = Application.NativeMethods.GetCursorPos(ref tmpItem);
			int tmpFind;
			tmpFind = Application.NativeMethods.ScreenToClient(ControlHandle, ref tmpItem);
			newItem.Point = tmpItem;
			int tmpRet;
			tmpRet = GetHitTest(ref newItem);
			if ((newItem.Flags & 8) == 0) {
				SimulateClick();
				SimulateMouseUp(2097152, newItem.Point.X, newItem.Point.Y);
			}

			if ((newItem.Flags & 6) != 0) {
				isFocused = false;
				rootItems.Clear();
				visibleItems.Clear();
				groupIndex = 0;
				isFocused = RaiseItemMoving(newItem.Index);
				if (isFocused) {
					isFocused = false;
					return;
				}

				if (canEnumerateChildren == false) return;

				int tmpRetVal;
				tmpRetVal = Application.NativeMethods.ClientToScreen(ControlHandle, ref tmpItem);
				int retIDX = 0;
				IntPtr* tmpIndex;
				tmpIndex = GetSelectedPidls(ref retIDX, newItem.Index);

				ShowContextMenu(itemCallback, tmpIndex, ref tmpItem, retIDX, newItem.Index);
				if (tmpIndex != null) Marshal.FreeCoTaskMem((IntPtr)(void*)tmpIndex);
			} else if ((newItem.Flags & 8) == 0) {
				RaiseBackgroundClicked(tmpItem.X, tmpItem.Y);
				if (IsTrackingItems) ShowBackgroundMenu(tmpItem);
			}
			Result = IntPtr.Zero;
		}
		private unsafe void HandleNotifyQuery(Application.ListItemInfo* nmListView, ref IntPtr Result)
		{
			if ((((*nmListView).Right & 8) != 0 && ((*nmListView).Left & 2) != ((*nmListView).Top & 2)))
			{
				bool retLblBegin;
				retLblBegin = RaiseItemOpening((*nmListView).Index);
				if (retLblBegin) Result = IntPtr.Zero; else Result = (IntPtr)1;
			}
			if ((((*nmListView).Right & 8) != 0 && ((*nmListView).Left & 1) != ((*nmListView).Top & 1)))
			{
				bool retlblByndEdit;
				retlblByndEdit = RaiseItemClosing((*nmListView).Index);
				if (retlblByndEdit)
				{
					Result = IntPtr.Zero;
					return;
				}

				Result = (IntPtr)1;
			}
		}
		private unsafe void HandleNotifyBeginDrag(Application.ListItemInfo* nmListView, ref IntPtr Result)
		{
			Application.HitTestInfo newItem;
			newItem = default(Application.HitTestInfo);
			newItem.Point = (*nmListView).Parent;
			int retCheck;
			retCheck = GetHitTest(ref newItem);

			if ((newItem.Flags & 14) != 0)
				RaiseItemRenamed((*nmListView).Index);

			SimulateClick();
			SimulateMouseUp(1048576, newItem.Point.X, newItem.Point.Y);
			Result = IntPtr.Zero;
		}
		private unsafe void HandleNotifyEndLabel(Application.ListItemInfo* lvChanged, ref IntPtr Result)
		{
			if ((*lvChanged).Flags == colorDepth) isOwnerDraw = !isOwnerDraw; else isOwnerDraw = false;
			colorDepth = (*lvChanged).Flags;
			currentFolderPath = (columns2[colorDepth] as Application.FileDetails).Path;
			if (isShowingFolders) SortItems(); else { RemoveAllItems(); PopulateItems(true); }
			Result = IntPtr.Zero;
		}
	}

#pragma warning restore 1591
}
