/*
 * The window procedure of FileView and the handlers of the list view's notifications, joined
 * from the Application copy of the control under this class's names. The list view reports to
 * its parent with WM_NOTIFY, which Windows Forms reflects back to the control (0x204E); the shell
 * reports changes in the watched folder with WM_SHNOTIFY; the SMPM_* messages are posted by the
 * control to itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct NMLVDISPINFO
	{
		internal NMHDR hdr;
		internal LVITEMEX item;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct NMLVKEYDOWN
	{
		internal NMHDR hdr;
		internal short wVKey;
		internal int flags;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct NMHEADER
	{
		internal NMHDR hdr;
		internal int iItem;
		internal int iButton;
		internal IntPtr pitem;
	}

	public partial class FileView : Control
	{
		private const int WM_NOTIFY_REFLECT = 0x204E;
		private const int LVN_KEYDOWN = -155;
		private const int HDN_ENDTRACKA = -307;
		private const int HDN_DIVIDERDBLCLICKA = -305;

		protected override unsafe void WndProc(ref Message m)
		{
			// WM_MENUSELECT
			if (m.Msg == Win32.WM_MENUSELECT)
			{
				base.WndProc(ref m);
				OnMenuSelect(Win32.LOWORD(m.WParam), Win32.HIWORD(m.WParam), m.LParam);
				return;
			}

			// WM_CHANGECBCHAIN
			if (m.Msg == Win32.WM_CHANGECBCHAIN)
			{
				IntPtr removed = m.WParam;
				IntPtr next = m.LParam;
				if (hWndNextCBViewer == removed)
					hWndNextCBViewer = next;
				else if (hWndNextCBViewer != IntPtr.Zero)
					Win32.SendMessage(hWndNextCBViewer, Win32.WM_CHANGECBCHAIN, removed, next);
				return;
			}
			// WM_DRAWCLIPBOARD: the clipboard changed, so the items cut last are no longer cut.
			else if (m.Msg == Win32.WM_DRAWCLIPBOARD)
			{
				if (hWndNextCBViewer != IntPtr.Zero)
					Win32.SendMessage(hWndNextCBViewer, Win32.WM_DRAWCLIPBOARD, m.WParam, m.LParam);
				// SetClipboardViewer sends one at once, which is not a change.
				if (!callingSetClipboardViewer)
				{
					Win32.ChangeClipboardChain(hWnd, hWndNextCBViewer);
					hWndNextCBViewer = IntPtr.Zero;
					ClearItemsGhosted();
				}
				return;
			}
			else if (m.Msg == SMPM_CHECK_LICENSE)
			{
				SSLicenseProvider.VerifyRunTimeLicense(networkPath);
				return;
			}

			if (m.Msg == Win32.WM_TIMER)
			{
				OnTimer((int)m.WParam);
				return;
			}
			if (m.Msg == Win32.WM_CONTEXTMENU)
			{
				OnContextMenuKey(m.LParam);
				return;
			}

			if (m.Msg == Win32.WM_LBUTTONDOWN)
				FireMouseDownInt((int)MouseButtons.Left, Win32.LOWORD(m.LParam), Win32.HIWORD(m.LParam));

			if (m.Msg == Win32.WM_RBUTTONDOWN)
			{
				LVHITTESTINFO hitInfo = new LVHITTESTINFO();
				hitInfo.pt.x = Win32.LOWORD(m.LParam);
				hitInfo.pt.y = Win32.HIWORD(m.LParam);
				HitTest(ref hitInfo);
				if ((hitInfo.flags & Win32.LVHT_ONITEMSTATEICON) == 0)
					FireMouseDownInt((int)MouseButtons.Right, hitInfo.pt.x, hitInfo.pt.y);
			}

			// WM_NOTIFY coming from the header
			if (m.Msg == Win32.WM_NOTIFY)
			{
				NMHDR* header = (NMHDR*)m.LParam.ToPointer();
				IntPtr hwndHeader = GetHeaderCtrl();
				if (hwndHeader != IntPtr.Zero && hwndHeader == header->hwndFrom)
				{
					NMHEADER* nmh = (NMHEADER*)header;
					if (header->code == Win32.HDN_ENDTRACKW || header->code == HDN_ENDTRACKA)
						OnColumnResize(nmh->iItem, nmh->pitem == IntPtr.Zero ? -1 : ((HDITEM*)nmh->pitem)->cxy);
					else if (header->code == Win32.HDN_DIVIDERDBLCLICKW || header->code == HDN_DIVIDERDBLCLICKA)
					{
						lastColumnDividerDblClicked = nmh->iItem;
						SetTimer((IntPtr)COLUMNDIVIDER_DBLCLICKED_TIMER, 200);
					}
					else if (header->code == Win32.NM_RCLICK)
					{
						POINT cursor = new POINT();
						Win32.GetCursorPos(ref cursor);
						Win32.ScreenToClient(hwndHeader, ref cursor);
						HD_HITTESTINFO hitTest = new HD_HITTESTINFO();
						hitTest.pt = cursor;
						Win32.SendMessage(hwndHeader, Win32.HDM_HITTEST, IntPtr.Zero, (IntPtr)(&hitTest));
						FireHeaderRightClick(hitTest.flags, hitTest.iItem, hitTest.pt.x, hitTest.pt.y);
						m.Result = IntPtr.Zero;
						return;
					}
				}
			}

			// Hovering selects an item only while TrackSelect or HotTracking asks for it.
			if (m.Msg == Win32.WM_MOUSEHOVER && !m_ts && !hotTracking)
			{
				m.Result = IntPtr.Zero;
				return;
			}

			// Reflected WM_NOTIFY
			if (m.Msg == WM_NOTIFY_REFLECT)
			{
				NMHDR* notify = (NMHDR*)m.LParam.ToPointer();
				IntPtr result = IntPtr.Zero;
				int code = notify->code;

				if (code == Win32.NM_DBLCLK)
					OnItemDblClick((NMLISTVIEW*)notify, ref result);
				else if (code == Win32.LVN_GETINFOTIP)
					OnGetInfoTip((Application.NativeHeader*)notify, ref result);
				else if (code == Win32.LVN_DELETEITEM)
					OnDeleteItem((NMLISTVIEW*)notify, ref result);
				else if (code == Win32.NM_RCLICK)
					OnRightClick(ref result);
				else if (code == Win32.LVN_ITEMCHANGING)
					OnItemChanging((NMLISTVIEW*)notify, ref result);
				else if (code == Win32.NM_CLICK)
					OnClick((NMLISTVIEW*)notify, ref result);
				else if (code == Win32.LVN_COLUMNCLICK)
					OnColumnClick((NMLISTVIEW*)notify, ref result);
				else if (code == Win32.LVN_GETDISPINFO)
					OnGetDispInfo((NMLVDISPINFO*)notify, ref result);
				else if (code == Win32.LVN_BEGINLABELEDIT)
					OnBeginLabelEdit((NMLVDISPINFO*)notify, ref result);
				else if (code == Win32.LVN_ENDLABELEDIT)
					OnEndLabelEdit((NMLVDISPINFO*)notify, ref result);
				else if (code == Win32.LVN_ITEMCHANGED)
					OnItemChanged((NMLISTVIEW*)notify, ref result);
				else if (code == Win32.LVN_BEGINDRAG || code == Win32.LVN_BEGINRDRAG)
					OnBeginDrag((NMLISTVIEW*)notify, code == Win32.LVN_BEGINRDRAG);
				else if (code == LVN_KEYDOWN)
					OnKeyDownNotify((NMLVKEYDOWN*)notify);
				else if (code == Win32.NM_CUSTOMDRAW)
				{
					HandleDrawItem((NMLVCUSTOMDRAW*)notify, ref result);
					m.Result = result;
					return;
				}

				m.Result = result;
				return;
			}

			// WM_INITMENUPOPUP, WM_DRAWITEM and WM_MEASUREITEM go to the shell menus that are open.
			if (m.Msg == Win32.WM_INITMENUPOPUP || m.Msg == Win32.WM_DRAWITEM || m.Msg == Win32.WM_MEASUREITEM)
			{
				try
				{
					if (lpcm2 != null)
					{
						lpcm2.HandleMenuMsg(m.Msg, m.WParam, m.LParam);
						m.Result = IntPtr.Zero;
						return;
					}
					foreach (CONTEXTMENUINFO ctxi in backMenuExtensions)
					{
						if (ctxi.ctxMenu3 != null)
						{
							IntPtr hookResult = IntPtr.Zero;
							if (ctxi.ctxMenu3.HandleMenuMsg2(m.Msg, m.WParam, m.LParam, ref hookResult) == Win32.S_OK)
							{
								m.Result = hookResult;
								return;
							}
						}
						else if (ctxi.ctxMenu2 != null && ctxi.ctxMenu2.HandleMenuMsg(m.Msg, m.WParam, m.LParam) == Win32.S_OK)
						{
							m.Result = IntPtr.Zero;
							return;
						}
					}
				}
				catch
				{
				}

				// The items of the background menu's New submenu are drawn here.
				if (m.Msg == Win32.WM_MEASUREITEM)
				{
					MEASUREITEMSTRUCT* measure = (MEASUREITEMSTRUCT*)m.LParam.ToPointer();
					if (measure->itemID >= MENUID_NEW_FOLDER)
					{
						if (maxWidthShellNewItemMenu == 0)
						{
							NONCLIENTMETRICS metrics = new NONCLIENTMETRICS();
							metrics.cbSize = Marshal.SizeOf(typeof(NONCLIENTMETRICS));
							Win32.SystemParametersInfo(41, metrics.cbSize, ref metrics, 0); // SPI_GETNONCLIENTMETRICS
							IntPtr menuFont = Win32.CreateFontIndirect(ref metrics.lfMenuFont);
							IntPtr dc = Win32.GetDC(hWnd);
							IntPtr oldFont = Win32.SelectObject(dc, menuFont);
							for (int index = 0; index < shellNewItems.Count; index++)
							{
								ShellNewItem item = (ShellNewItem)shellNewItems[index];
								SIZE size = new SIZE();
								Win32.GetTextExtentPoint32(dc, item.extensionDesc, item.extensionDesc.Length, ref size);
								if (size.cx > maxWidthShellNewItemMenu)
									maxWidthShellNewItemMenu = size.cx;
							}
							Win32.SelectObject(dc, oldFont);
							Win32.DeleteObject(menuFont);
							Win32.ReleaseDC(hWnd, dc);
						}

						measure->itemHeight = Win32.GetSystemMetrics(15); // SM_CYMENU
						if (NEW_BACKGROUND_MENUHEIGHT > measure->itemHeight)
							measure->itemHeight = NEW_BACKGROUND_MENUHEIGHT;
						measure->itemWidth = maxWidthShellNewItemMenu + measure->itemHeight;
						m.Result = (IntPtr)1;
						return;
					}
				}
				else if (m.Msg == Win32.WM_DRAWITEM)
				{
					DRAWITEMSTRUCT* draw = (DRAWITEMSTRUCT*)m.LParam.ToPointer();
					if (draw->itemID >= MENUID_NEW_FOLDER && ((draw->itemAction & 2) != 0 || (draw->itemAction & 1) != 0))
					{
						IntPtr dc = draw->hDC;
						RECT bounds = draw->rcItem;
						int oldBackColor;
						int oldTextColor;
						if ((draw->itemState & 1) != 0)
						{
							oldBackColor = Win32.SetBkColor(dc, Win32.GetSysColor(13));  // COLOR_HIGHLIGHT
							oldTextColor = Win32.SetTextColor(dc, Win32.GetSysColor(14)); // COLOR_HIGHLIGHTTEXT
						}
						else
						{
							oldBackColor = Win32.SetBkColor(dc, Win32.GetSysColor(4));   // COLOR_MENU
							oldTextColor = Win32.SetTextColor(dc, Win32.GetSysColor(7)); // COLOR_MENUTEXT
						}
						Win32.ExtTextOut(dc, 0, 0, 2, ref bounds, null, 0, Win32.NULL);

						int iconLeft = bounds.left + 4;
						int iconTop = bounds.top + (bounds.bottom - bounds.top - NEW_BACKGROUND_ICONHEIGHT) / 2;
						RECT textBounds = new RECT(bounds.left + 26, bounds.top, bounds.right, bounds.bottom);

						if (draw->itemID == MENUID_NEW_FOLDER)
						{
							SHFILEINFO fileInfo = new SHFILEINFO();
							Win32.SHGetFileInfo(Environment.SystemDirectory, Win32.FILE_ATTRIBUTE_NORMAL, ref fileInfo, SHFILEINFO.Size, Win32.SHGFI_ICON | Win32.SHGFI_SMALLICON);
							Win32.DrawIconEx(dc, iconLeft, iconTop, fileInfo.hIcon, NEW_BACKGROUND_ICONHEIGHT, NEW_BACKGROUND_ICONHEIGHT, 1, Win32.NULL, Win32.DI_NORMAL);
							Win32.DrawText(dc, sr[StringResourceManager.STR_FOLDER], -1, ref textBounds, 36);
							Win32.DestroyIcon(fileInfo.hIcon);
						}
						else if (draw->itemID == MENUID_NEW_SHORTCUT)
						{
							IntPtr icon = Helper.GetIconFromExt(Application.ResourceStrings.GetString(1317));
							Win32.DrawIconEx(dc, iconLeft, iconTop, icon, NEW_BACKGROUND_ICONHEIGHT, NEW_BACKGROUND_ICONHEIGHT, 1, Win32.NULL, Win32.DI_NORMAL);
							Win32.DrawText(dc, sr[StringResourceManager.STR_SHORTCUT], -1, ref textBounds, 36);
						}
						else
						{
							int index = draw->itemID - MENUID_NEW_ITEMSTART;
							if (index < shellNewItems.Count)
							{
								ShellNewItem item = (ShellNewItem)shellNewItems[index];
								IntPtr icon = Helper.GetIconFromExt(item.extension);
								Win32.DrawIconEx(dc, iconLeft, iconTop, icon, NEW_BACKGROUND_ICONHEIGHT, NEW_BACKGROUND_ICONHEIGHT, 1, Win32.NULL, Win32.DI_NORMAL);
								Win32.DrawText(dc, item.extensionDesc, -1, ref textBounds, 36);
								Win32.DestroyIcon(icon);
							}
						}

						Win32.SetBkColor(dc, oldBackColor);
						Win32.SetTextColor(dc, oldTextColor);
						m.Result = (IntPtr)1;
						return;
					}
				}
			}

			// Shell change notifications
			if (m.Msg == WM_SHNOTIFY && !DesignMode && !inFillListView)
			{
				if (m.WParam == IntPtr.Zero || ignoreAutoUpdate)
				{
					m.Result = IntPtr.Zero;
					return;
				}

				IntPtr* items = (IntPtr*)m.WParam.ToPointer();
				int eventId = (int)m.LParam;

				if (eventId == Win32.SHCNE_CREATE || (m_sf && eventId == Win32.SHCNE_MKDIR) || (m_sf && eventId == Win32.SHCNE_DRIVEADD))
				{
					UpdateAndAdd(items[0]);
				}
				else if (eventId == Win32.SHCNE_DELETE || (m_sf && eventId == Win32.SHCNE_RMDIR) || (m_sf && eventId == Win32.SHCNE_DRIVEREMOVED))
				{
					// The folder shown is gone: show its parent, unless a linked control moves us.
					if (Helper.GetItemIDCount(items[0]) == currentlevel && desktop.CompareIDs(0, items[0], currentfolder) == 0)
					{
						if (!holdAutoUpdateOnCurrentFolder)
							GoUpInt();
						return;
					}
					UpdateAndDelete(items[0]);
				}
				else if (eventId == Win32.SHCNE_RENAMEITEM || (m_sf && eventId == Win32.SHCNE_RENAMEFOLDER))
				{
					if (Helper.GetItemIDCount(items[0]) == currentlevel && desktop.CompareIDs(0, items[0], currentfolder) == 0)
					{
						if (!holdAutoUpdateOnCurrentFolder)
							GoUpInt();
						return;
					}
					UpdateAndDelete(items[0]);
					UpdateAndAdd(items[1]);
				}
				else if (eventId == Win32.SHCNE_UPDATEDIR)
				{
					UpdateDir(items[0]);
				}

				m.Result = IntPtr.Zero;
				return;
			}

			if (m.Msg == SMPM_THUMBNAILEXTRACTED)
			{
				UpdateItemThumbnail((int)m.WParam, m.LParam);
			}
			else
			{
				if (m.Msg == SMPM_SYNCPIDL_HOLDAUTOUPDATEONCURRENTFOLDER)
				{
					holdAutoUpdateOnCurrentFolder = (int)m.WParam == 1;
					m.Result = IntPtr.Zero;
					return;
				}
				if (m.Msg == SMPM_REFRESH)
				{
					RefreshInt();
					if (folderview != null && folderMethod != null)
						Win32.SendMessage(folderview.Handle, SMPM_FOLDERVIEW_REFRESHSELETEDNODE, Win32.NULL, Win32.NULL);
					m.Result = IntPtr.Zero;
					return;
				}
			}

			base.WndProc(ref m);
		}

		void OnTimer(int id)
		{
			if (id == COLUMNDIVIDER_DBLCLICKED_TIMER)
			{
				KillTimer((IntPtr)id);
				OnColumnResize(lastColumnDividerDblClicked, -1);
			}
			else if (id == REFRESHTIMER)
			{
				// A ShellNew command made its file in another process.
				KillTimer((IntPtr)id);
				RefreshInt();
			}
		}

		/// <summary>
		/// Shows the help string of the shell menu command under the mouse through ContextMenuHint.
		/// </summary>
		unsafe void OnMenuSelect(int id, int flags, IntPtr hMenu)
		{
			if ((lpcm == null && lpcm2 == null) || id < Win32.MENUID_FIRST || id >= startCmd)
				return;
			byte* buffer = stackalloc byte[1000];
			IntPtr verb = (IntPtr)(id - Win32.MENUID_FIRST);
			int hr = lpcm2 != null ? lpcm2.GetCommandString(verb, Win32.GCS_HELPTEXT, IntPtr.Zero, (IntPtr)buffer, 300)
				: lpcm.GetCommandString(verb, Win32.GCS_HELPTEXT, IntPtr.Zero, (IntPtr)buffer, 300);
			if (hr == Win32.S_OK)
				FireContextMenuHintInt((IntPtr)buffer);
		}

		/// <summary>
		/// The context menu key (or Shift+F10): the menu of the selected items at the focused
		/// item, or the background menu at the top left.
		/// </summary>
		unsafe void OnContextMenuKey(IntPtr lParam)
		{
			// A right click already showed its menu on NM_RCLICK; only the keyboard's comes here
			// with the position -1.
			if (lParam != (IntPtr)(-1))
				return;
			int focused = GetNextItem(-1, Win32.LVNI_FOCUSED);
			POINT pt = new POINT();
			if (focused != -1 && GetSelectedCount() > 0)
			{
				RECT rc = new RECT();
				GetItemRect(focused, ref rc, 0);
				pt.x = rc.left;
				pt.y = rc.bottom;
				if (FireItemRightClickInt(focused) || !m_scm)
					return;
				Win32.ClientToScreen(hWnd, ref pt);
				int count = 0;
				IntPtr* pidls = GetSelectedPidls(ref count, focused);
				ShowMenu(currentlpsf, pidls, ref pt, count, focused);
				if (pidls != null)
					Marshal.FreeCoTaskMem((IntPtr)pidls);
			}
			else
			{
				FireBackgroundRightClickInt(pt.x, pt.y);
				if (m_sbm)
					ShowViewMenu(pt);
			}
		}

		/// <summary>
		/// The PIDLs of the selected items (those of the list, not copies), with the clicked item
		/// first; the array is freed with Marshal.FreeCoTaskMem. Custom items are left out.
		/// </summary>
		unsafe IntPtr* GetSelectedPidls(ref int count, int clickedItem)
		{
			int selected = GetSelectedCount();
			IntPtr* pidls = (IntPtr*)Marshal.AllocCoTaskMem(IntPtr.Size * (selected + 1));
			count = 0;
			LVITEMDATA* clicked = (LVITEMDATA*)GetItemData(clickedItem);
			if (clicked != null && !IS_CUSTOM(clicked))
				pidls[count++] = clicked->lpi;
			int pos = GetFirstSelectedItemPosition();
			while (pos != 0)
			{
				int i = GetNextSelectedItem(ref pos);
				LVITEMDATA* data = (LVITEMDATA*)GetItemData(i);
				if (i != clickedItem && data != null && !IS_CUSTOM(data))
					pidls[count++] = data->lpi;
			}
			if (count == 0)
			{
				Marshal.FreeCoTaskMem((IntPtr)pidls);
				return null;
			}
			return pidls;
		}

		/// <summary>
		/// The infotip of an item as the shell gives it, or null.
		/// </summary>
		unsafe string GetItemTipText(int item)
		{
			LVITEMDATA* data = (LVITEMDATA*)GetItemData(item);
			if (data == null || IS_CUSTOM(data))
				return null;
			IntPtr lpi = data->lpi;
			IntPtr pv = IntPtr.Zero;
			if (currentlpsf.GetUIObjectOf(hWnd, 1, &lpi, ref Win32.IID_IQueryInfo, IntPtr.Zero, &pv) != Win32.S_OK || pv == IntPtr.Zero)
				return null;
			IQueryInfo qi = Marshal.GetObjectForIUnknown(pv) as IQueryInfo;
			Marshal.Release(pv);
			if (qi == null)
				return null;
			IntPtr tip = IntPtr.Zero;
			string text = null;
			if (qi.GetInfoTip(0, &tip) == Win32.S_OK && tip != IntPtr.Zero)
			{
				text = Marshal.PtrToStringUni(tip);
				Marshal.FreeCoTaskMem(tip);
			}
			Helper.ReleaseComObject(qi);
			return text != null && text.Length > 0 ? text : null;
		}

		internal unsafe void OnGetInfoTip(Application.NativeHeader* nmDispInfo, ref IntPtr Result)
		{
			string strNewFolderName = Marshal.PtrToStringAuto((*nmDispInfo).Buffer);
			string strFullPath = GetItemTipText((*nmDispInfo).Length);
			if (strFullPath != null) if ((*nmDispInfo).Count == 0) strNewFolderName = strNewFolderName + Application.ResourceStrings.GetString(2142) + strFullPath; else strNewFolderName = strFullPath;
			FireGetInfoTip((*nmDispInfo).Length, ref strNewFolderName);
			byte[] text = System.Text.Encoding.UTF8.GetBytes(strNewFolderName == null ? string.Empty : strNewFolderName);
			int length = Math.Min(text.Length, (*nmDispInfo).Offset - 1);
			if (length < 0)
				return;
			Marshal.Copy(text, 0, (*nmDispInfo).Buffer, length);
			Marshal.WriteByte((*nmDispInfo).Buffer, length, 0);
		}

		private unsafe void OnItemDblClick(NMLISTVIEW* nmListView, ref IntPtr Result)
		{
			LVHITTESTINFO retListViewCheck = new LVHITTESTINFO();
			retListViewCheck.pt = (*nmListView).ptAction;
			HitTest(ref retListViewCheck);
			if ((retListViewCheck.flags & Win32.LVHT_ONITEMSTATEICON) != 0) {
				Result = (IntPtr)1;
				return;
			}

			if ((retListViewCheck.flags & (Win32.LVHT_ONITEMICON | Win32.LVHT_ONITEMLABEL)) == 0)
				return;

			if (FireItemDblClickInt(retListViewCheck.iItem)) return;

			OpenItem(retListViewCheck.iItem);
			Result = IntPtr.Zero;
		}

		/// <summary>
		/// Opens a folder (or a shortcut to one) in the list when AllowDiveIntoFolders is set, or
		/// runs the default verb of any other item when AllowFileExecution is set.
		/// </summary>
		internal unsafe void OpenItem(int item)
		{
			LVITEMDATA* data = (LVITEMDATA*)GetItemData(item);
			if (data == null || IS_CUSTOM(data))
				return;
			ItemAttributes attrib = (ItemAttributes)data->ulAttribs;
			if (IsFolder(attrib))
			{
				if (m_adif)
					FillListView(Helper.ConcatPidls(currentfolder, data->lpi), true);
				return;
			}
			if ((attrib & ItemAttributes.Link) != 0 && m_adif)
			{
				IntPtr abs = Helper.ConcatPidls(currentfolder, data->lpi);
				IntPtr target = GetTargetFolderForShortcut(abs);
				lpMalloc.Free(abs);
				if (target != IntPtr.Zero)
				{
					FillListView(target, true);
					return;
				}
			}
			if (m_afe)
			{
				IntPtr lpi = data->lpi;
				Helper.ShellExecuteHelper(hWnd, currentlpsf, &lpi, 1, 11, true, m_suid, this);
			}
		}

		private unsafe void OnDeleteItem(NMLISTVIEW* nmListView, ref IntPtr Result)
		{
			FireBeforeItemDeleteInt((*nmListView).iItem);
			LVITEMDATA* pItemData = (LVITEMDATA*)(void*)(*nmListView).lParam;
			if (pItemData == null)
				return;
			nodeMap.Remove((IntPtr)(void*)pItemData);
			if ((*pItemData).lpi != IntPtr.Zero) lpMalloc.Free((*pItemData).lpi);
			Marshal.FreeCoTaskMem((IntPtr)(void*)pItemData);
			Result = IntPtr.Zero;
		}

		private unsafe void OnRightClick(ref IntPtr Result)
		{
			POINT tmpItem = new POINT();
			LVHITTESTINFO newItem = new LVHITTESTINFO();
			Win32.GetCursorPos(ref tmpItem);
			Win32.ScreenToClient(hWnd, ref tmpItem);
			newItem.pt = tmpItem;
			HitTest(ref newItem);
			if ((newItem.flags & Win32.LVHT_ONITEMSTATEICON) == 0) {
				FireClickInt();
				FireMouseUpInt((int)MouseButtons.Right, newItem.pt.x, newItem.pt.y);
			}

			if ((newItem.flags & (Win32.LVHT_ONITEMICON | Win32.LVHT_ONITEMLABEL)) != 0) {
				if (FireItemRightClickInt(newItem.iItem))
					return;

				if (m_scm == false) return;

				Win32.ClientToScreen(hWnd, ref tmpItem);
				int retIDX = 0;
				IntPtr* tmpIndex;
				tmpIndex = GetSelectedPidls(ref retIDX, newItem.iItem);

				ShowMenu(currentlpsf, tmpIndex, ref tmpItem, retIDX, newItem.iItem);
				if (tmpIndex != null) Marshal.FreeCoTaskMem((IntPtr)(void*)tmpIndex);
			} else if ((newItem.flags & Win32.LVHT_ONITEMSTATEICON) == 0) {
				FireBackgroundRightClickInt(tmpItem.x, tmpItem.y);
				if (m_sbm) ShowViewMenu(tmpItem);
			}
			Result = IntPtr.Zero;
		}

		/// <summary>
		/// A change of an item's selection or focus may be vetoed by a handler; a non-zero result
		/// keeps the old state. (A click or Space asks ItemChecking in ToggleItemCheck.)
		/// </summary>
		private unsafe void OnItemChanging(NMLISTVIEW* nmListView, ref IntPtr Result)
		{
			if (((*nmListView).uChanged & Win32.LVIF_STATE) == 0 || (*nmListView).iItem == -1)
				return;
			int changed = (*nmListView).uNewState ^ (*nmListView).uOldState;
			if ((changed & Win32.LVIS_SELECTED) != 0 && FireBeforeSelectionChangeInt((*nmListView).iItem))
				Result = (IntPtr)1;
			else if ((changed & Win32.LVIS_FOCUSED) != 0 && FireBeforeFocusedItemChangeInt((*nmListView).iItem))
				Result = (IntPtr)1;
		}

		private unsafe void OnItemChanged(NMLISTVIEW* nmListView, ref IntPtr Result)
		{
			if (((*nmListView).uChanged & Win32.LVIF_STATE) != 0 && (*nmListView).iItem != -1 &&
				(((*nmListView).uNewState ^ (*nmListView).uOldState) & Win32.LVIS_SELECTED) != 0)
				FireAfterSelectionChangeInt((*nmListView).iItem);
		}

		private unsafe void OnClick(NMLISTVIEW* nmListView, ref IntPtr Result)
		{
			LVHITTESTINFO newItem = new LVHITTESTINFO();
			newItem.pt = (*nmListView).ptAction;
			HitTest(ref newItem);

			if ((newItem.flags & Win32.LVHT_ONITEMSTATEICON) != 0 && m_scb)
				ToggleItemCheck(newItem.iItem);
			if ((newItem.flags & (Win32.LVHT_ONITEMICON | Win32.LVHT_ONITEMLABEL | Win32.LVHT_ONITEMSTATEICON)) != 0)
				FireItemClickInt(newItem.iItem);

			FireClickInt();
			FireMouseUpInt((int)MouseButtons.Left, newItem.pt.x, newItem.pt.y);
			Result = IntPtr.Zero;
		}

		/// <summary>
		/// Flips the checkbox of an item unless an ItemChecking handler cancels it.
		/// </summary>
		private void ToggleItemCheck(int index) {
			ItemCheckStates state = (ItemCheckStates) (GetItemState(index, Win32.LVIS_STATEIMAGEMASK) >> 12);
			if ((int) state == 0)
				return;
			if (FireItemCheckInt(index))
				return;
			ItemCheckStates newState;
			if (state != ItemCheckStates.Checked)
				newState = ItemCheckStates.Checked;
			else
				newState = ItemCheckStates.UnChecked;
			SetItemState(index, Win32.INDEXTOSTATEIMAGEMASK((int) newState), Win32.LVIS_STATEIMAGEMASK);
		}

		private unsafe void OnColumnClick(NMLISTVIEW* lvChanged, ref IntPtr Result)
		{
			if (!columnHeadersClickable || (*lvChanged).iSubItem >= columns.Count)
				return;
			if ((*lvChanged).iSubItem == hditem) des = !des; else des = false;
			hditem = (*lvChanged).iSubItem;
			lastSortedColumnName = (columns[hditem] as CustomColInfo).name;
			if (isGroupViewEnabled) RefreshInt(); else { UpdateHeaderImage(); Sort(true); }
			Result = IntPtr.Zero;
		}

		/// <summary>
		/// Items are inserted with I_IMAGECALLBACK: the icon (or thumbnail) is found when the list
		/// first asks for it, and kept by the list from then on.
		/// </summary>
		private unsafe void OnGetDispInfo(NMLVDISPINFO* di, ref IntPtr Result)
		{
			if ((di->item.mask & Win32.LVIF_IMAGE) == 0)
				return;
			LVITEMDATA* data = (LVITEMDATA*)di->item.lParam;
			if (data == null)
				data = (LVITEMDATA*)GetItemData(di->item.iItem);
			if (data == null || IS_CUSTOM(data))
				return;
			if (m_style == 4)
			{
				GetItemThumbnailEventArgs e = new GetItemThumbnailEventArgs(new ListItem(this, di->item.iItem));
				if (GetItemThumbnail != null)
					GetItemThumbnail(this, e);
				di->item.iImage = e.ShowDefault ? LoadItemThumbnail(di->item.iItem, true, IntPtr.Zero) : e.IconIndex;
			}
			else
			{
				SHFILEINFO sfi = new SHFILEINFO();
				IntPtr abs = Helper.ConcatPidls(currentfolder, data->lpi);
				Win32.SHGetFileInfo(abs, 0, ref sfi, SHFILEINFO.Size, Win32.SHGFI_PIDL | Win32.SHGFI_SYSICONINDEX | (m_style == 0 ? 0 : Win32.SHGFI_SMALLICON));
				lpMalloc.Free(abs);
				di->item.iImage = RealIndexFromSysIndex(sfi.iIcon);
			}
			di->item.mask |= Win32.LVIF_DI_SETITEM;
		}

		private unsafe void OnBeginLabelEdit(NMLVDISPINFO* di, ref IntPtr Result)
		{
			if (!m_ale)
			{
				Result = (IntPtr)1;
				return;
			}
			ItemLabelEditEventArgs e = FireBeforeLabelEditInt(GetItemText(di->item.iItem, 0), di->item.iItem);
			Result = e.CancelEdit ? (IntPtr)1 : IntPtr.Zero;
		}

		/// <summary>
		/// Renames the item in the shell when the edit gave a new label that no AfterLabelEdit
		/// handler cancelled; a non-zero result lets the list show the new label.
		/// </summary>
		private unsafe void OnEndLabelEdit(NMLVDISPINFO* di, ref IntPtr Result)
		{
			int item = di->item.iItem;
			string label = FireAfterLabelEditInt(di->item.pszText, item);
			if (di->item.pszText == IntPtr.Zero || label.Length == 0)
				return;
			LVITEMDATA* data = (LVITEMDATA*)GetItemData(item);
			if (data == null)
				return;
			if (IS_CUSTOM(data))
			{
				SetItemText(item, 0, label);
				return;
			}
			IntPtr newPidl = IntPtr.Zero;
			ignoreAutoUpdate = true;
			int hr = currentlpsf.SetNameOf(m_suid ? hWnd : IntPtr.Zero, data->lpi, label, (int)DisplayNameFlags.InFolder, (IntPtr)(&newPidl));
			ignoreAutoUpdate = false;
			if (hr != Win32.S_OK)
				return;
			if (newPidl != IntPtr.Zero)
			{
				lpMalloc.Free(data->lpi);
				data->lpi = newPidl;
			}
			byte* name = stackalloc byte[1000];
			Helper.GetName(currentlpsf, data->lpi, DisplayNameFlags.InFolder, (IntPtr)name, lpMalloc);
			SetItemText(item, 0, (IntPtr)name);
		}

		/// <summary>
		/// Starts an OLE drag of the selected items with the shell's data object for them.
		/// </summary>
		private unsafe void OnBeginDrag(NMLISTVIEW* nm, bool rightButton)
		{
			if ((dda & DD_STARTFLAG) == 0 || !m_add)
				return;
			int count = 0;
			IntPtr* pidls = GetSelectedPidls(ref count, nm->iItem);
			if (pidls == null)
				return;
			IntPtr pv = IntPtr.Zero;
			currentlpsf.GetUIObjectOf(hWnd, (uint)count, pidls, ref Win32.IID_IDataObject, IntPtr.Zero, &pv);
			Marshal.FreeCoTaskMem((IntPtr)pidls);
			if (pv == IntPtr.Zero)
				return;
			IOleDataObject ole = Marshal.GetObjectForIUnknown(pv) as IOleDataObject;
			Marshal.Release(pv);
			if (ole == null)
				return;
			FIVDataObject dataObject = new FIVDataObject(ole);
			ItemAttributes attrib = ItemAttributes.CanCopy | ItemAttributes.CanMove | ItemAttributes.CanLink;
			currentlpsf.GetAttributesOf(1, (IntPtr)(&((LVITEMDATA*)GetItemData(nm->iItem))->lpi), ref attrib);
			uint effects = (uint)attrib & 7;
			if (FireFileViewDragStart(dataObject, ref effects, rightButton ? 2 : 1))
				return;
			dragItemAttribs = effects;
			dragmode = rightButton ? 2u : 1u;
			@internal = true;
			uint final = 0;
			Win32.DoDragDrop(dataObject, new DropSource(this), effects, ref final);
			@internal = false;
			dragmode = 0;
			dragItemAttribs = 0;
		}

		internal void OnQueryContinueDragInt(QueryContinueDragEventArgs e)
		{
			OnQueryContinueDrag(e);
		}

		/// <summary>
		/// The default keys: F2 renames, Delete deletes, Enter opens, Backspace goes up, F5
		/// refreshes and Space flips the checkbox of the focused item.
		/// </summary>
		private unsafe void OnKeyDownNotify(NMLVKEYDOWN* nm)
		{
			if (!m_dkh)
				return;
			int focused = GetNextItem(-1, Win32.LVNI_FOCUSED);
			switch ((Keys)nm->wVKey)
			{
				case Keys.F2:
					if (m_ale && focused != -1)
						EditLabel(focused);
					break;
				case Keys.Delete:
					ExecuteCmdForAllSelected(ShellCommands.Delete);
					break;
				case Keys.Enter:
					if (focused != -1 && !FireItemDblClickInt(focused))
						OpenItem(focused);
					break;
				case Keys.Back:
					GoUpInt();
					break;
				case Keys.F5:
					RefreshInt();
					break;
				case Keys.Space:
					if (m_scb && focused != -1)
						ToggleItemCheck(focused);
					break;
			}
		}

		/// <summary>
		/// With DrawMode set, DrawItem is raised before each item is drawn; the handler may give a
		/// font, or draw the item itself and skip the default drawing.
		/// </summary>
		/// <summary>
		/// Font last selected for a DrawItem handler's font; it is deleted once a later font has
		/// replaced it in the device context.
		/// </summary>
		IntPtr customDrawFont = IntPtr.Zero;

		unsafe void HandleDrawItem(NMLVCUSTOMDRAW* customDraw, ref IntPtr drawResult)
		{
			if (customDraw->nmcd.dwDrawStage == Win32.CDDS_PREPAINT)
			{
				drawResult = (IntPtr)(int)drawMode;
				return;
			}

			if ((customDraw->nmcd.dwDrawStage & Win32.CDDS_ITEMPREPAINT) == Win32.CDDS_ITEMPREPAINT && DrawItem != null)
			{
				DrawItemEventArgs drawItemEventArgs = new DrawItemEventArgs(
					new ListItem(this, (int)customDraw->nmcd.dwItemSpec), customDraw->nmcd.hdc);

				DrawItem(this, drawItemEventArgs);

				if (drawItemEventArgs.font != null)
				{
					IntPtr hFont = drawItemEventArgs.font.ToHfont();
					Win32.SelectObject(customDraw->nmcd.hdc, hFont);
					if (customDrawFont != IntPtr.Zero)
						Win32.DeleteObject(customDrawFont);
					customDrawFont = hFont;
					drawResult = (IntPtr)((drawItemEventArgs.drawDefault ? Win32.CDRF_DODEFAULT : Win32.CDRF_SKIPDEFAULT) | Win32.CDRF_NEWFONT);
					return;
				}

				drawResult = (IntPtr)(drawItemEventArgs.drawDefault ? Win32.CDRF_DODEFAULT : Win32.CDRF_SKIPDEFAULT);
				return;
			}

			drawResult = IntPtr.Zero;
		}

		/// <summary>
		/// A thumbnail extracted for an item becomes its image.
		/// </summary>
		void UpdateItemThumbnail(int item, IntPtr hBmp)
		{
			if (item < 0 || item >= GetItemCount())
				return;
			int index = LoadItemThumbnail(item, false, hBmp);
			SetItem(item, 0, Win32.LVIF_IMAGE, IntPtr.Zero, index, 0, 0, IntPtr.Zero, 0);
			Update(item);
		}
	}
}
