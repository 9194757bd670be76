/*
 * Wraps the native list-view window behind FileView in small typed helpers. Each helper fills a
 * NativeMessage, HitTestInfo, ClientRect, InsertItemInfo or ColumnInfo struct, or packs plain
 * integers, and passes it with SendMessage to ControlHandle; the header helpers send to a header
 * handle instead. Many helpers first test IsHandleCreated and return a neutral value (false, -1, 0
 * or IntPtr.Zero) when no window exists yet. Others send unconditionally, so they need the handle
 * to exist. Strings are copied to COM task memory only for the synchronous call and freed right
 * after it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Application;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Windows-Explorer like folder/file browsing functionality in your own form!
    /// </summary>
    public partial class FileView : Control
    {
        /// <summary>
        /// The native reply is turned into a bool by comparing it with zero; stateMask and state
        /// are the only fields set, and the index travels as the first message argument.
        /// </summary>
        internal bool SetItemState(int index, int state, int stateMask)
        {
            if (IsHandleCreated) {
                NativeMessage item = default(NativeMessage);
                item.stateMask = stateMask;
                item.state = state;
                return (NativeMethods.SendMessage(ControlHandle, 4139, (IntPtr)index, ref item) != IntPtr.Zero);
            }

            return false;
        }

        /// <summary>
        /// Returns the native reply as an int, or -1 when no window exists, so callers cannot tell
        /// a missing handle from a native -1 reply.
        /// </summary>
        int InsertItem(ref NativeMessage item)
        {
            if (IsHandleCreated)
                return (int)NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_INSERTITEM, IntPtr.Zero, ref item);

            return -1;
        }

        internal int GetHitTest(ref HitTestInfo info)
        {
            if (IsHandleCreated)
                return (int)NativeMethods.SendMessage(ControlHandle, 4114, IntPtr.Zero, ref info);

            return -1;
        }

        /// <summary>
        /// Builds a zeroed HitTestInfo holding only the point and sends the same message as the ref
        /// overload; the filled struct is discarded, so only the returned index reaches the caller.
        /// </summary>
        internal int GetHitTest(ComObject point)
        {
            if (IsHandleCreated) {
                HitTestInfo info = default(HitTestInfo);
                info.pt = point;
                return (int)NativeMethods.SendMessage(ControlHandle, 4114, IntPtr.Zero, ref info);
            }

            return -1;
        }

        /// <summary>
        /// Sets mask 4 and iItem, then reads lParam back from the struct the native call filled;
        /// with no window it returns IntPtr.Zero, the same value as an item whose stored data is
        /// zero.
        /// </summary>
        internal IntPtr GetItemData(int index)
        {
            if (IsHandleCreated) {
                NativeMessage item = default(NativeMessage);
                item.iItem = index;
                item.mask = 4;
                NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_GETITEM, IntPtr.Zero, ref item);
                return item.lParam;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads the Handle field through the raw pointer, so buffer must point to a live
        /// NativeBuffer.
        /// </summary>
        internal unsafe static bool IsNullHandle(NativeBuffer* buffer)
        {
            return (*buffer).Handle == IntPtr.Zero;
        }

        /// <summary>
        /// Flags are packed into the low word of the last argument through a ushort cast, so only
        /// their low 16 bits survive; no IsHandleCreated check is made here.
        /// </summary>
        int GetNextItem(int start, int flags)
        {
            return (int)NativeMethods.SendMessage(ControlHandle, 4108, (IntPtr)start, (IntPtr)NativeMethods.MakeLParam((ushort)flags, 0));
        }

        /// <summary>
        /// Converts the zero-based index from a search that starts at -1 into a one-based position:
        /// a found index 4 gives 5, and a -1 reply gives 0.
        /// </summary>
        internal int GetFirstSelected()
        {
            return 1 + GetNextItem(-1, 2);
        }

        /// <summary>
        /// Turns the one-based position back into the current zero-based index, searches onward
        /// from it and stores the next one-based position. Example: position 5 gives current 4; if
        /// the next match is 7, position becomes 8 and 4 is returned; a -1 reply leaves position at
        /// 0.
        /// </summary>
        internal int GetNextSelected(ref int position)
        {
            int current = position - 1;
            position = 1 + GetNextItem(current, 2);
            return current;
        }

        /// <summary>
        /// Hidden from the property grid and from designer code serialization; each read creates a
        /// fresh IndexedItemEnumerator over this control.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IEnumerable Items
        {
            get
            {
                return new IndexedItemEnumerator(this);
            }
        }

        /// <summary>
        /// Same pattern as Items, but each read returns a new SelectedItemEnumerator.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IEnumerable SelectedItems
        {
            get
            {
                return new SelectedItemEnumerator(this);
            }
        }

        internal void UpdateItem(int index)
        {
            NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_UPDATE, (IntPtr)index, IntPtr.Zero);
        }

        internal int GetSelectedCount()
        {
            return (int)NativeMethods.SendMessage(ControlHandle, 4146, IntPtr.Zero, IntPtr.Zero);
        }

        internal int GetItemState(int index, int mask)
        {
            if (IsHandleCreated)
                return (int)NativeMethods.SendMessage(ControlHandle, 4140, (IntPtr)index, (IntPtr)mask);

            return 0;
        }

        /// <summary>
        /// The string is copied to COM task memory in the platform's default character set, handed
        /// to the IntPtr overload, and freed once the synchronous send returns, so this method
        /// never keeps the pointer.
        /// </summary>
        internal bool SetItemText(int index, int subItem, string text)
        {
            IntPtr ptrString = Marshal.StringToCoTaskMemAuto(text);
            bool r = SetItemText(index, subItem, ptrString);
            Marshal.FreeCoTaskMem(ptrString);
            return r;
        }

        /// <summary>
        /// Only iSubItem and pszText are set in the struct; the item index travels as the first
        /// message argument instead.
        /// </summary>
        internal bool SetItemText(int index, int subItem, IntPtr text)
        {
            if (IsHandleCreated) {
                NativeMessage item = default(NativeMessage);
                item.iSubItem = subItem;
                item.pszText = text;
                return (NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_SETITEMTEXT, (IntPtr)index, ref item) != IntPtr.Zero);
            }

            return false;
        }

        /// <summary>
        /// Copies every argument into one struct; mask selects which of those fields apply to the
        /// native update.
        /// </summary>
        bool SetItem(int index, int subItem, int mask, IntPtr text, int image, int state, int stateMask, IntPtr data, int indent)
        {
            if (IsHandleCreated) {
                NativeMessage item = default(NativeMessage);
                item.mask = mask;
                item.iItem = index;
                item.iSubItem = subItem;
                item.stateMask = stateMask;
                item.state = state;
                item.pszText = text;
                item.iImage = image;
                item.lParam = data;
                item.iIndent = indent;
                return (NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_SETITEM, IntPtr.Zero, ref item) != IntPtr.Zero);
            }
            return false;
        }

        /// <summary>
        /// Uses the same mask 4 that GetItemData reads with and passes data as lParam, so a value
        /// stored here is what GetItemData returns for the same index.
        /// </summary>
        bool SetItemData(int index, IntPtr data)
        {
            return SetItem(index, 0, 4, NativeMethods.LPSTR_TEXTCALLBACK, 0, 0, 0, data, 0);
        }

        IntPtr GetEditControl()
        {
            return NativeMethods.SendMessage(ControlHandle, 4120, IntPtr.Zero, IntPtr.Zero);
        }

        internal IntPtr GetNotifyHandle()
        {
            if (IsHandleCreated)
                return NativeMethods.SendMessage(ControlHandle, 4127, IntPtr.Zero, IntPtr.Zero);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sends a caller-built struct unchanged, with no handle check and the native reply
        /// discarded.
        /// </summary>
        internal void SetItem(ref NativeMessage item)
        {
            NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_SETITEM, IntPtr.Zero, ref item);
        }

        /// <summary>
        /// Sent to the given header handle, not ControlHandle; a nonzero reply is reported as true.
        /// </summary>
        internal bool GetHeaderItemRect(IntPtr headerHandle, int index, ref ItemRectInfo rect)
        {
            return NativeMethods.SendMessage(headerHandle, NativeMethods.HDM_GETITEMRECT, (IntPtr)index, ref rect) != IntPtr.Zero;
        }

        /// <summary>
        /// Width goes into the low word through a ushort cast, so -1 becomes 65535 and values above
        /// 65535 wrap.
        /// </summary>
        internal bool SetColumnWidth(int column, int width)
        {
            return NativeMethods.SendMessage(ControlHandle, 4126, (IntPtr)column, (IntPtr)NativeMethods.MakeLParam((ushort)width, 0)) != IntPtr.Zero;
        }

        internal bool DeleteItem(int index)
        {
            return NativeMethods.SendMessage(ControlHandle, 4104, (IntPtr)index, IntPtr.Zero) != IntPtr.Zero;
        }

        int GetItemTotal(IntPtr headerHandle)
        {
            return (int)NativeMethods.SendMessage(headerHandle, 4608, IntPtr.Zero, IntPtr.Zero);
        }

        bool GetHeaderDropDownRect(IntPtr headerHandle, int index, ref ItemRectInfo rect)
        {
            return NativeMethods.SendMessage(headerHandle, NativeMethods.HDM_GETITEMDROPDOWNRECT, (IntPtr)index, ref rect) != IntPtr.Zero;
        }

        /// <summary>
        /// RootItem is passed as the first message argument; without a window 0 is returned.
        /// </summary>
        internal int SortGroups()
        {
            if (IsHandleCreated)
                return (int)NativeMethods.SendMessage(ControlHandle, 4254, RootItem, IntPtr.Zero);

            return 0;
        }

        /// <summary>
        /// The delegate is marshalled to a function pointer for the duration of the synchronous
        /// send; SortItemsEx sends a different message with the same callback.
        /// </summary>
        bool SortItems(CompareCallback compare)
        {
            return NativeMethods.SendMessage(ControlHandle, 4144, IntPtr.Zero, compare) != IntPtr.Zero;
        }

        bool SortItemsEx(CompareCallback compare)
        {
            return NativeMethods.SendMessage(ControlHandle, 4177, IntPtr.Zero, compare) != IntPtr.Zero;
        }

        void SetBackColor(int color)
        {
            NativeMethods.SendMessage(ControlHandle, 4097, IntPtr.Zero, (IntPtr)color);
        }

        void SetTextColor(int color)
        {
            NativeMethods.SendMessage(ControlHandle, 4132, IntPtr.Zero, (IntPtr)color);
        }

        void SetTextBackColor(int color)
        {
            NativeMethods.SendMessage(ControlHandle, 4134, IntPtr.Zero, (IntPtr)color);
        }

        void SetItemState(int index, ref NativeMessage item)
        {
            NativeMethods.SendMessage(ControlHandle, 4139, (IntPtr)index, ref item);
        }

        /// <summary>
        /// The caller owns buffer and sizes it; bufferSize is passed as cchTextMax, and the native
        /// reply is returned as an int. No handle check is made.
        /// </summary>
        internal int GetItemText(int index, int subItem, IntPtr buffer, int bufferSize)
        {
            NativeMessage item = default(NativeMessage);
            item.iSubItem = subItem;
            item.cchTextMax = bufferSize;
            item.pszText = buffer;
            return (int)NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_GETITEMTEXT, (IntPtr)index, ref item);
        }

        /// <summary>
        /// Writes a state-image index into the bits selected by stateMask: 1 for unchecked and 2
        /// for checked, converted by IndexToStateImageMask; GetItemChecked reads the same bits
        /// back.
        /// </summary>
        internal bool SetItemChecked(int index, bool isChecked)
        {
            NativeMessage item = default(NativeMessage);
            item.stateMask = 61440;
            int image;
            if (!isChecked)
                image = 1;
            else
                image = 2;
            item.state = NativeMethods.IndexToStateImageMask(image);
            return NativeMethods.SendMessage(ControlHandle, 4139, (IntPtr)index, ref item) != IntPtr.Zero;
        }

        IntPtr SetImageList(IntPtr imageList, int type)
        {
            if (IsHandleCreated)
                return NativeMethods.SendMessage(ControlHandle, 4099, (IntPtr)type, imageList);
            return IntPtr.Zero;
        }

        /// <summary>
        /// ToPointer needs the unsafe context; the pointer value is cast to uint, keeping only its
        /// low 32 bits.
        /// </summary>
        unsafe uint GetBackColor()
        {
            return (uint)NativeMethods.SendMessage(ControlHandle, 4096, IntPtr.Zero, IntPtr.Zero).ToPointer();
        }

        /// <summary>
        /// The code travels into the native call through rect.left, so whatever the caller put
        /// there is overwritten before sending.
        /// </summary>
        internal bool GetItemRect(int index, ref ClientRect rect, int code)
        {
            if (IsHandleCreated) {
                rect.left = code;
                return NativeMethods.SendMessage(ControlHandle, 4110, (IntPtr)index, ref rect) != IntPtr.Zero;
            }
            return false;
        }

        /// <summary>
        /// Same scheme as GetItemRect, with subItem carried in rect.top and code in rect.left.
        /// </summary>
        internal bool GetSubItemRect(int index, ref ClientRect rect, int subItem, int code)
        {
            if (IsHandleCreated) {
                rect.top = subItem;
                rect.left = code;
                return NativeMethods.SendMessage(ControlHandle, 4152, (IntPtr)index, ref rect) != IntPtr.Zero;
            }
            return false;
        }

        int InsertColumn(int index, ref InsertItemInfo column)
        {
            if (IsHandleCreated)
                return (int)NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_INSERTCOLUMN, (IntPtr)index, ref column);

            return -1;
        }

        /// <summary>
        /// Mask starts at 5, gains 2 when a width is given and 8 when a subItem is given; -1 means
        /// leave that field out. Example: width 120 and subItem -1 give mask 7 and cx 120. The text
        /// copy is freed after the send.
        /// </summary>
        int InsertColumn(int index, string text, int format, int width, int subItem)
        {
            InsertItemInfo column = default(InsertItemInfo);
            column.mask = 5;
            IntPtr ptr = Marshal.StringToCoTaskMemAuto(text);
            column.pszText = ptr;
            column.fmt = format;
            if (width != -1) {
                column.mask |= 2;
                column.cx = width;
            }
            if (subItem != -1) {
                column.mask |= 8;
                column.iSubItem = subItem;
            }
            int r = InsertColumn(index, ref column);
            Marshal.FreeCoTaskMem(ptr);
            return r;
        }

        void DeleteColumn(int index)
        {
            NativeMethods.SendMessage(ControlHandle, 4124, (IntPtr)index, IntPtr.Zero);
        }

        /// <summary>
        /// No handle check is made; the native reply is returned as an int.
        /// </summary>
        internal int InsertGroup(int index, ref ColumnInfo group)
        {
            return (int)NativeMethods.SendMessage(ControlHandle, 4241, (IntPtr)index, ref group);
        }

        /// <summary>
        /// Width goes into the low word and height into the high word, each cut to 16 bits by the
        /// ushort casts.
        /// </summary>
        void SetIconSpacing(Size spacing)
        {
            NativeMethods.SendMessage(ControlHandle, 4149, IntPtr.Zero, (IntPtr)NativeMethods.MakeLParam((ushort)spacing.Width, (ushort)spacing.Height));
        }

        /// <summary>
        /// Reads the bits under mask 61440 and shifts them down by CheckStateShift to get the
        /// state-image index. An index of 0 gives false; otherwise even indexes count as checked,
        /// so index 2 written by SetItemChecked gives true and index 1 gives false.
        /// </summary>
        internal bool GetItemChecked(int index)
        {
            int image = (int)NativeMethods.SendMessage(ControlHandle, 4140, (IntPtr)index, (IntPtr)61440) >> CheckStateShift;
            if (image == 0)
                return false;
            return image % 2 == 0;
        }

        /// <summary>
        /// partialOk goes into the low word of the last argument; no handle check is made.
        /// </summary>
        internal void EnsureVisible(int index, int partialOk)
        {
            NativeMethods.SendMessage(ControlHandle, 4115, (IntPtr)index, (IntPtr)NativeMethods.MakeLParam((ushort)partialOk, 0));
        }
    }
}
