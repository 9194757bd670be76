#region using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Native;

#endregion

namespace LogicNP.FileViewControl
{   
    /// <summary>
    /// FileView is a Control implementation with familiar look and feel
    /// to Windows Explorer.  Simulates many of the features from the Explorer 
    /// for folder and file browsing in your application. In short, give 
    /// your application the Windows Explorer look, feel, and functionality 
    /// with the LogicNP FileView control!
    /// </summary>
    public partial class FileView : Control
    {
        #region Windows Processing
        /// <summary>
        /// Override WndProc to process uniqe messages
        /// </summary>
        protected override unsafe void WndProc(ref Message m)
        {
            // WM_MENUSELECT
            if (m.Msg == 287)
            {
                base.WndProc(ref m);
                OnMenuSelect(NativeMethods.LoWord(m.WParam), NativeMethods.HiWord(m.WParam), m.LParam);
                return;
            }

            // WM_CHANGECBCHAIN
            if (m.Msg == 781)
            {
                IntPtr removed = m.WParam;
                IntPtr next = m.LParam;
                if (dropTargetHandle == removed)
                    dropTargetHandle = next;
                if (NativeMethods.NullHandle != dropTargetHandle)
                    NativeMethods.SendMessage(dropTargetHandle, 781, removed, next);
            }
            // WM_DRAWCLIPBOARD
            else if (m.Msg == 776)
            {
                if (!isDisposing)
                {
                    if (NativeMethods.NullHandle != dropTargetHandle)
                        NativeMethods.SendMessage(dropTargetHandle, 776, IntPtr.Zero, IntPtr.Zero);
                    NativeMethods.ChangeClipboardChain(ControlHandle, dropTargetHandle);
                    dropTargetHandle = IntPtr.Zero;
                    ClearActiveChild();
                }
            }
            else if (m.Msg == RefreshMessage)
            {
                RefreshView();
                return;
            }

            // WM_TIMER
            if (m.Msg == 275)
            {
                HandleTimer(ref m);
                return;
            }
            if (m.Msg == 261)
            {
                HandleMenuChar(ref m);
                return;
            }
            // WM_CONTEXTMENU
            if (m.Msg == 123)
            {
                HandleContextMenu(ref m);
                return;
            }

            // WM_LBUTTONDOWN
            if (m.Msg == 513)
                HandleMouseButton(0u, new ComObject(m.LParam));

            // WM_RBUTTONDOWN
            if (m.Msg == 516)
            {
                ComObject point = new ComObject(m.LParam);
                HitTestInfo hitInfo = default(HitTestInfo);
                hitInfo.Point = point;
                GetHitTest(ref hitInfo);
                if ((hitInfo.Flags & 8) == 0)
                    SimulateMouseDown(2097152, point.X, point.Y);
            }

            // WM_NOTIFY coming from the header
            if (m.Msg == 78)
            {
                StreamSlot* header = (StreamSlot*)m.LParam.ToPointer();
                IntPtr notifyHandle = GetNotifyHandle();
                if (notifyHandle != IntPtr.Zero && notifyHandle == header->Primary)
                {
                    if (header->Count == -327)
                    {
                        PointerEntry* entry = (PointerEntry*)header;
                        HandleNotifyItem(entry->Index, entry->Buffer->Format);
                    }
                    else if (header->Count == -325)
                    {
                        PointerEntry* entry = (PointerEntry*)header;
                        hoverIndex = entry->Index;
                        NativeMethods.SetTimer(ControlHandle, (IntPtr)11, CommandFirst, NativeMethods.NullHandle);
                    }
                    else if (header->Count == -5)
                    {
                        ComObject cursor = default(ComObject);
                        NativeMethods.GetCursorPos(ref cursor);
                        NativeMethods.ScreenToClient(notifyHandle, ref cursor);
                        ItemRecord2 hitTest = default(ItemRecord2);
                        hitTest.Owner = cursor;
                        NativeMethods.SendMessage(notifyHandle, 4614, IntPtr.Zero, ref hitTest);
                        RaiseHeaderRightClick(hitTest.Index, hitTest.Flags, hitTest.Owner.X, hitTest.Owner.Y);
                        m.Result = IntPtr.Zero;
                    }
                }
            }

            // WM_MOUSEHOVER
            if (m.Msg == 673 && !RedrawEnabled && !PaintEnabled)
            {
                m.Result = IntPtr.Zero;
                return;
            }

            // Reflected WM_NOTIFY
            if (m.Msg == 8270)
            {
                StreamSlot* notify = (StreamSlot*)m.LParam.ToPointer();
                IntPtr result = IntPtr.Zero;
                int code = notify->Count;

                if (code == -3)
                    HandleNotifyClick((ListItemInfo*)notify, ref result);
                else if (code == NativeMethods.NotifyDoubleClickCode)
                    HandleNotifyDoubleClick((NativeHeader*)notify, ref result);
                else if (code == -103)
                    HandleNotifyRightClick((ListItemInfo*)notify, ref result);
                else if (code == -5)
                    HandleNotifyKeyDown(notify, ref result);
                else if (code == -100)
                {
                    result = (IntPtr)1;
                    HandleNotifyQuery((ListItemInfo*)notify, ref result);
                    result = result == IntPtr.Zero ? (IntPtr)1 : IntPtr.Zero;
                }
                else if (code == -2)
                    HandleNotifyBeginDrag((ListItemInfo*)notify, ref result);
                else if (code == -108)
                    HandleNotifyEndLabel((ListItemInfo*)notify, ref result);
                else if (code == NativeMethods.NotifyGetInfoCode)
                    HandleNotifyGetInfo((ListViewItemInfo*)notify, ref result);
                else if (code == NativeMethods.NotifySetInfoCode)
                    HandleNotifySetInfo((ListViewItemInfo*)notify, ref result);
                else if (code == -101)
                    HandleNotifyCustomDraw((ListItemInfo*)notify, ref result);
                else if (code == -109)
                    HandleNotifyHeaderClick((ListItemInfo*)notify, ref result);
                else if (code == -111)
                    HandleNotifyColumnResize((ListItemInfo*)notify, ref result);
                else if (code == NativeMethods.NotifyTooltipCode)
                    HandleNotifyTooltip((ListViewItemInfo*)notify, ref result);
                else if (code == -12)
                {
                    HandleDrawItem((SortRecord*)notify, ref result);
                    m.Result = result;
                    return;
                }

                if (result != IntPtr.Zero)
                {
                    m.Result = result;
                    return;
                }
            }

            // WM_INITMENUPOPUP, WM_DRAWITEM and WM_MEASUREITEM
            if (m.Msg == 279 || m.Msg == 43 || m.Msg == 44)
            {
                try
                {
                    if (hookHandlers != null)
                    {
                        int itemId = int.MaxValue;
                        if (m.Msg == 43)
                            itemId = ((GridRowInfo*)m.LParam.ToPointer())->Right;
                        else if (m.Msg == 44)
                            itemId = ((BoundsRecord*)m.LParam.ToPointer())->Right;
                        else if (m.Msg == 279)
                            itemId = NativeMethods.GetMenuItemID(m.WParam, 0);

                        foreach (HookEntry entry in hookHandlers)
                        {
                            if (itemId < HookMessageBase || itemId > entry.ItemFlags)
                                continue;

                            if (entry.ItemNames != null)
                            {
                                IntPtr hookResult = IntPtr.Zero;
                                int hr = entry.ItemNames.HandleMessage(m.Msg, m.WParam, m.LParam, ref hookResult);
                                if (!NativeMethods.IsHandled(hr))
                                    continue;
                                m.Result = hookResult;
                                return;
                            }

                            if (entry.ItemImages != null)
                            {
                                int hr = entry.ItemImages.Resize(m.Msg, m.WParam, m.LParam);
                                if (NativeMethods.IsHandled(hr))
                                {
                                    m.Result = IntPtr.Zero;
                                    return;
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                if (MessageFilter != null)
                {
                    MessageFilter.Resize(m.Msg, m.WParam, m.LParam);
                    m.Result = IntPtr.Zero;
                    return;
                }

                if (m.Msg == 44)
                {
                    BoundsRecord* measure = (BoundsRecord*)m.LParam.ToPointer();
                    if (measure->Right >= CommandFirst)
                    {
                        if (columnCount == 0)
                        {
                            AccessibilityInfo metrics = default(AccessibilityInfo);
                            metrics.Length = AccessibilityInfo.Size;
                            NativeMethods.SystemParametersInfo(41, AccessibilityInfo.Size, ref metrics, 0);
                            IntPtr menuFont = NativeMethods.CreateFontIndirect(ref metrics.MenuFont);
                            IntPtr dc = NativeMethods.GetDC(ControlHandle);
                            IntPtr oldFont = NativeMethods.SelectObject(dc, menuFont);
                            for (int index = 0; index < Columns.Count; index++)
                            {
                                ShellTextData column = (ShellTextData)Columns[index];
                                IconSize size = default(IconSize);
                                NativeMethods.GetTextExtentPoint32(dc, column.ParsingName, column.ParsingName.Length, ref size);
                                if (size.Width > columnCount)
                                    columnCount = size.Width;
                            }
                            NativeMethods.SelectObject(dc, oldFont);
                            NativeMethods.DeleteObject(menuFont);
                        }

                        measure->Margin = NativeMethods.GetSystemMetrics(15);
                        if (MinItemHeight > measure->Margin)
                            measure->Margin = MinItemHeight;
                        measure->Bottom = columnCount + measure->Margin;
                        m.Result = (IntPtr)1;
                        return;
                    }
                }
                else if (m.Msg == 43)
                {
                    GridRowInfo* draw = (GridRowInfo*)m.LParam.ToPointer();
                    if (draw->Right >= CommandFirst && ((draw->Bottom & 2) != 0 || (draw->Bottom & 1) != 0))
                    {
                        IntPtr dc = draw->Tag;
                        ClientRect bounds = draw->Handle;
                        int oldBackColor;
                        int oldTextColor;
                        if ((draw->Flags & 1) != 0)
                        {
                            oldBackColor = NativeMethods.SetBkColor(dc, NativeMethods.GetSysColor(ScreenMetricIndex));
                            oldTextColor = NativeMethods.SetTextColor(dc, NativeMethods.GetSysColor(14));
                        }
                        else
                        {
                            oldBackColor = NativeMethods.SetBkColor(dc, NativeMethods.GetSysColor(4));
                            oldTextColor = NativeMethods.SetTextColor(dc, NativeMethods.GetSysColor(7));
                        }
                        NativeMethods.ExtTextOut(dc, 0, 0, 2, ref bounds, null, 0, NativeMethods.NullHandle);

                        int iconLeft = bounds.Left + 4;
                        int iconTop = bounds.Top + (bounds.Bottom - bounds.Top - CheckBoxesStyle) / 2;
                        ClientRect textBounds = new ClientRect(bounds.Left + 26, bounds.Top, bounds.Right, bounds.Bottom);

                        if (draw->Right == CommandFirst)
                        {
                            PathBuffer2 fileInfo = default(PathBuffer2);
                            NativeMethods.SHGetFileInfo(Environment.SystemDirectory, 128, ref fileInfo, PathBuffer2.Size, 257);
                            NativeMethods.DrawIconEx(dc, iconLeft, iconTop, fileInfo.Icon, CheckBoxesStyle, CheckBoxesStyle, 1, NativeMethods.NullHandle, 7);
                            NativeMethods.DrawText(dc, resourceStrings[StringResourceManager.STR_FOLDER], -1, ref textBounds, 36);
                            NativeMethods.DestroyIcon(fileInfo.Icon);
                        }
                        else if (draw->Right == CommandSecond)
                        {
                            IntPtr icon = ShellHelper.GetFileIcon(ResourceStrings.GetString(1317));
                            NativeMethods.DrawIconEx(dc, iconLeft, iconTop, icon, CheckBoxesStyle, CheckBoxesStyle, 1, NativeMethods.NullHandle, 7);
                            NativeMethods.DrawText(dc, resourceStrings[StringResourceManager.STR_SHORTCUT], -1, ref textBounds, 36);
                        }
                        else if (draw->Right >= CommandItemBase)
                        {
                            int index = draw->Right - CommandItemBase;
                            if (index < Columns.Count)
                            {
                                ShellTextData column = (ShellTextData)Columns[index];
                                IntPtr icon = ShellHelper.GetItemIcon(column.DisplayName);
                                NativeMethods.DrawIconEx(dc, iconLeft, iconTop, icon, CheckBoxesStyle, CheckBoxesStyle, 1, NativeMethods.NullHandle, 7);
                                NativeMethods.DrawText(dc, column.ParsingName, -1, ref textBounds, 36);
                                NativeMethods.DestroyIcon(icon);
                            }
                        }

                        NativeMethods.SetBkColor(dc, oldBackColor);
                        NativeMethods.SetTextColor(dc, oldTextColor);
                        m.Result = (IntPtr)1;
                        return;
                    }
                }
            }

            // Shell change notifications
            if (m.Msg == CustomNotifyMessage && !DesignMode && !isLoading)
            {
                if (m.WParam == IntPtr.Zero)
                {
                    m.Result = IntPtr.Zero;
                    return;
                }
                if (isCheckBoxes)
                    return;

                HandlePair* items = (HandlePair*)m.WParam.ToPointer();
                int eventId = (int)m.LParam;

                if (eventId == 2 || (AllowMultiSelect && eventId == 8) || (AllowMultiSelect && eventId == 256))
                {
                    HandleKeyCommand(items->First);
                }
                else if (eventId == 4 || (AllowMultiSelect && eventId == CheckBoxesStyle) || (AllowMultiSelect && eventId == 128))
                {
                    if (ShellHelper.GetItemId(items->First) == currentFolderId && Navigator.CompareIDs(0, items->First, ParentWindow) == 0)
                    {
                        if (!alternateSelection)
                            GoUp();
                        return;
                    }
                    ToggleItem(items->First);
                }
                else if (eventId == 1 || (AllowMultiSelect && eventId == 131072))
                {
                    if (ShellHelper.GetItemId(items->First) == currentFolderId && Navigator.CompareIDs(0, items->First, ParentWindow) == 0)
                    {
                        if (!alternateSelection)
                            GoUp();
                        return;
                    }
                    ToggleItem(items->First);
                    HandleKeyCommand(items->Second);
                }
                else if (eventId == 4096)
                {
                    HandleKeyRefresh(items->First);
                }

                m.Result = IntPtr.Zero;
                return;
            }

            if (m.Msg == ViewChangeMessage)
            {
                UpdateItemState((int)m.WParam, m.LParam);
            }
            else
            {
                if (m.Msg == SetSuppressKeyboardMessage)
                {
                    alternateSelection = (int)m.WParam == 1;
                    m.Result = IntPtr.Zero;
                    return;
                }
                if (m.Msg == 45061)
                {
                    RebuildLayout();
                    if (parentControl != null && beforeSortMethod != null)
                        NativeMethods.SendMessage(parentControl.Handle, HeaderRedrawMessage, NativeMethods.NullHandle, NativeMethods.NullHandle);
                    m.Result = IntPtr.Zero;
                    return;
                }
            }

            base.WndProc(ref m);
        }
        #endregion
    }        
}
