/*
 * Keeps an image list, held in desktopFolder, whose images are clientWidth by clientHeight.
 * SetItemSize stores the size and, once the window handle exists, replaces the list and calls
 * ResetImageList, which empties it, clears folderTable and adds one image made from a shell icon.
 * CreateItemBitmap draws an icon onto a memory bitmap of that size filled with the mask color. The
 * column display-index methods pass straight through to their core versions.
 */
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
		private void ResetImageList() {
			// Setting the image count to zero empties the list, so the image added below is the
			// only one in it.
			int tmpRetImage = Application.NativeMethods.SetImageCount(desktopFolder, 0u);
			scrollX = 1;

			folderTable.Clear();

			Application.PathBuffer2 lvListViewItem = default(Application.PathBuffer2);
			// The shell info call fills lvListViewItem, whose IconIndex picks the icon taken from
			// systemImageList.
			Application.NativeMethods.SHGetFileInfo(Application.ResourceStrings.GetString(2133), 128, ref lvListViewItem, Application.PathBuffer2.SizeInBytes, 16400);

			IntPtr hListItem;
			hListItem = Application.NativeMethods.GetIcon(IntPtr.Zero, systemImageList, lvListViewItem.IconIndex);

			IntPtr lplvListViewItem;
			lplvListViewItem = GetFolderPidl(hListItem);

			int retIntInsertDetails;
			retIntInsertDetails = Application.NativeMethods.AddMaskedImage(desktopFolder, lplvListViewItem, GetMaskColor());

			int tmpRetListviewMess;
			// The handle built from the icon and the icon itself are both freed here, once the
			// masked image has been added.
			tmpRetListviewMess = Application.NativeMethods.DeleteObject(lplvListViewItem);
			int tmpRetcoz;
			tmpRetcoz = Application.NativeMethods.DestroyIcon(hListItem);
		}
		/// <summary>
		/// Returns a new bitmap, owned by the caller, holding the icon drawn on a mask-color
		/// background.
		/// </summary>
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

			// If drawing is disabled or drops are not allowed, the mask-color fill is painted over
			// with a system-color brush.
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
			// The icon sits one pixel from the left and one pixel above the bottom: with
			// clientHeight 20 and an icon height of 16, y is 3.
			tmpValBlt = Application.NativeMethods.DrawIconEx(tmpRetBitmap, 1, clientHeight - hwBmp.Height - 1, iconHandle, 0, 0, 0, IntPtr.Zero, 3);

			// The old bitmap is selected back before the DC is deleted, so the returned bitmap is
			// no longer held by that DC.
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

			// Until the window handle exists, only the size is stored.
			if (base.IsHandleCreated == false) return;
			IntPtr himl;
			himl = Application.NativeMethods.ReleaseImageList(desktopFolder);
			// The mirror flag is added only when RightToLeftLayout is on and RightToLeft is Yes.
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
	}

#pragma warning restore 1591
}
