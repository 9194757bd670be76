/*
 * Adds list-view behaviour properties, events and native-message helpers to the FileView control.
 * Property setters store the new value, and only when a native window exists do they also send
 * matching style bits or messages to it. Item icons load one at a time in a loop:
 * ScanItemsForHover finds a visible item whose 0x4000000 flag is set, stamps it with
 * currentUpdateStamp and starts a fetch. UpdateItemState then applies the icon, clears the flag
 * and scans on from the next item. Static handlers open help, samples and order information from
 * the install folder or from resource strings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace LogicNP.FileViewControl
{
    public partial class FileView : System.Windows.Forms.Control
    {
        [Description("Gets/Sets the activation style of items")]
        [DefaultValue(ItemActivationStyle.NoActivation)]
        [Category("FileView Properties")]
        public ItemActivationStyle ItemActivationStyle
        {
            get { return this.itemActivationStyle; }
            set
            {
                // Setting the same value again does nothing, so no native message is sent.
                if (itemActivationStyle != value)
                {
                    itemActivationStyle = value;

                    // Before the handle exists, only the field is stored.
                    if (IsHandleCreated)
                    {
                        // 192 is 64 plus 128, so both activation bits are sent with message 4150.
                        // One-click sets 64, two-click sets 128, and NoActivation sends 0 and
                        // clears both bits.
                        int extendedStyles = 192;
                        int flags = 0;

                        if (value == ItemActivationStyle.OneClickActivation)
                            flags = 64;
                        else if (value == ItemActivationStyle.TwoClickActivation)
                            flags = 128;

                        Application.NativeMethods.SendMessage(ControlHandle, 4150, (IntPtr)extendedStyles, (IntPtr)flags);
                    }
                }
            }
        }

        [Description("Gets/Sets the direction in which icons are arranged.")]
        [DefaultValue(IconArrangement.TopToBottom)]
        [Category("FileView Properties")]
        public IconArrangement IconArrangement
        {
            get { return iconArrangement; }
            set
            {
                if (iconArrangement != value)
                {
                    iconArrangement = value;

                    if (IsHandleCreated)
                    {
                        // The enum value is used directly as the style bits inside mask 3072. The
                        // style is updated first, then message 4118 is sent, and then the layout
                        // is forced to recalculate.
                        UpdateStyle(3072, (int)iconArrangement, 0);

                        Application.NativeMethods.SendMessage(Handle, 4118, IntPtr.Zero, IntPtr.Zero);

                        ForceRelayout(true);
                    }
                }
            }
        }

        public event GetItemThumbnailEventHandler GetItemThumbnail
        {
            // Synchronized add and remove lock on the instance, so concurrent subscribers cannot
            // lose each other's handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { getItemThumbnail += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { getItemThumbnail -= value; }
        }

        unsafe void UpdateItemState(int item, IntPtr itemHandle)
        {
            // itemHeight holds the stamp that was recorded when the fetch began. If
            // currentUpdateStamp has moved on since then, the result is stale: the handle is freed
            // without being used and scanning restarts from item 0.
            if (itemHeight != currentUpdateStamp)
            {
                Application.NativeMethods.FreeHandle(itemHandle);

                if (ControlHandle != IntPtr.Zero)
                {
                    ScanItemsForHover(0);
                }

                return;
            }

            Application.NativeBuffer* buffer = (Application.NativeBuffer*)(void*)GetItemData(item);

            // Clearing 0x4000000 marks this item as served, so later scans skip it.
            buffer->Length = buffer->Length & ~0x4000000;

            int iconIndex;
            // With no defaultHandle2, the fallback icon lookup is used instead.
            if (defaultHandle2 == IntPtr.Zero)
            {
                iconIndex = GetIconIndexFallback(item, false, itemHandle);
            }
            else
            {
                iconIndex = GetIconIndex(item, false, itemHandle);
            }

            SetItem(item, 0, 2, IntPtr.Zero, iconIndex, 0, 0, IntPtr.Zero, 0);
            RedrawItems(item, item);

            // Scanning resumes just after this item, so items are served in order and the scan
            // wraps around to the start.
            ScanItemsForHover(item + 1);
        }

        unsafe void ScanItemsForHover(int startIndex)
        {
            Application.ClientRect clientRect = new Application.ClientRect();

            Application.NativeMethods.GetClientRect(ControlHandle, ref clientRect);

            // If startIndex is at or past this count, the loop below does not run and nothing is
            // scanned.
            int itemCount = GetItemTotal();

            int iItem = startIndex;

            while (iItem < itemCount)
            {
                Application.ClientRect itemRect = new Application.ClientRect();

                GetItemRect(iItem, ref itemRect, 0);

                Application.ClientRect intersection = new Application.ClientRect();

                // Only items whose rectangle overlaps the client area are considered.
                if (Application.NativeMethods.IntersectRect(ref intersection, ref itemRect, ref clientRect) == 1)
                {
                    Application.NativeBuffer* buffer = (Application.NativeBuffer*)(void*)GetItemData(iItem);

                    if ((buffer->Length & 0x4000000) != 0)
                    {
                        // If itemCache is signaled, the method still returns without starting a
                        // fetch, so at most one item is found per scan.
                        if (!itemCache.IsSignaled)
                        {
                            // The item index is stored in itemWidth and the stamp in itemHeight,
                            // so UpdateItemState can check the result against them later.
                            itemWidth = iItem;
                            itemHeight = currentUpdateStamp;
                            tooltipHandle = Application.ShellHelper.CombineIdLists(ParentWindow, buffer->Handle);

                            BeginItemFetch();
                        }

                        return;
                    }
                }

                // The index wraps from the last item back to 0 and stops once it reaches
                // startIndex again. For example, with count 5 and start 3, the scan visits 3, 4,
                // 0, 1 and 2.
                if (iItem < (itemCount - 1)) iItem += 1;
                else iItem = 0;

                if (iItem == startIndex) return;
            }
        }

        [DefaultValue(false)]
        [Category("FileView Properties")]
        [Description("Gets/Sets whether icons are displayed for columns(sub-items).")]
        public bool EnableColumnIcons
        {
            get { return enableColumnIcons; }
            set
            {
                if (enableColumnIcons != value)
                {
                    enableColumnIcons = value;

                    // This setter tests ControlHandle rather than IsHandleCreated. Mask 2 is sent
                    // with either 2 or 0.
                    if (ControlHandle != IntPtr.Zero)
                    {
                        int extendedStyles = 2;
                        int flags = value ? 2 : 0;

                        Application.NativeMethods.SendMessage(ControlHandle, 4150, (IntPtr)extendedStyles, (IntPtr)flags);
                    }
                }
            }
        }

        [DefaultValue(FileViewDrawMode.Normal)]
        public FileViewDrawMode DrawMode
        {
            get { return drawMode; }
            set
            {
                if (drawMode != value)
                {
                    drawMode = value;
                    // Invalidate repaints the control so the new draw mode takes effect.
                    Invalidate();
                }
            }
        }

        public event DrawItemEventHandler DrawItem
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { drawItem += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { drawItem -= value; }
        }

        [Description("Gets/Sets whether items can be reordered by drag-dropping.")]
        [DefaultValue(true)]
        [Category("FileView Properties")]
        public bool AllowDragDropItemOrdering
        {
            get { return allowDragDropItemOrdering; }
            set
            {
                // Stored with no other effect; CanStartDrag reads this value.
                allowDragDropItemOrdering = value;
            }
        }

        internal bool CanStartDrag()
        {
            // A drag needs drawing enabled and reordering allowed. It also needs LayoutMode 0 or
            // 4, and the folder list must not be shown.
            if (IsDrawingEnabled == false
                || allowDragDropItemOrdering == false)
                return false;

            if (LayoutMode == 0
                || LayoutMode == 4)
                return !isShowingFolders;

            return false;
        }

        internal void RequestItemRefresh(int itemIndex)
        {
            // Width carries the marshalled size of the struct and Index is -1. The metrics are
            // then sent by RequestItemRefreshInfo.
            Application.Metrics metrics = new Application.Metrics();

            metrics.Width = (uint)Marshal.SizeOf(metrics);
            metrics.Index = -1;

            RequestItemRefreshInfo(ref metrics);
        }

        internal void RequestItemRefreshInfo(ref Application.Metrics metrics)
        {
            // The message's return value is discarded.
            IntPtr retBool = Application.NativeMethods.SendMessage(ControlHandle, 4262, IntPtr.Zero, ref metrics);
        }

        internal void QueryItemInfo(ref Application.Metrics metrics, ref Application.ComObject point)
        {
            // Width must be set after the struct is filled so that it holds the marshalled size.
            // Height is set to 1 before message 4264 is sent with point and metrics.
            metrics.Width = (uint)Marshal.SizeOf(metrics);
            metrics.Height = 1u;

            IntPtr retBool = Application.NativeMethods.SendMessage(ControlHandle, 4264, ref point, ref metrics);
        }

        internal void SetItemInfo(int itemIndex, ref Application.ComObject point)
        {
            // Sends message 4145 with the item index and point by reference.
            Application.NativeMethods.SendMessage(ControlHandle, 4145, (IntPtr)itemIndex, ref point);
        }

        internal Application.ComObject GetItemInfo(int itemIndex)
        {
            Application.ComObject point = new Application.ComObject();

            // The result is not checked, so the caller gets whatever message 4112 left in a struct
            // that started out as its default value.
            IntPtr lResult = Application.NativeMethods.SendMessage(ControlHandle, 4112, (IntPtr)itemIndex, ref point);

            return point;
        }

        [Description("Enumerates items in the order that they are visible")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable PositionalItems
        {
            // Each read creates a new enumerator over this control.
            get { return new Application.PositionalItemEnumerator(this); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnRootFolder()
        {
            ShowRootFolder(true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnOpenHelp(object sender, EventArgs e)
        {
            string installFolder = Application.ShellHelper.GetInstallFolder();

            // With no install folder, the handler returns without doing anything.
            if (installFolder == null || installFolder == String.Empty)
                return;

            // The resource string is a path relative to the install folder.
            installFolder = Path.Combine(installFolder, Application.ResourceStrings.GetString(3606));

            Application.ShellHelper.ExecuteFile(installFolder);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnOpenSamples(object sender, EventArgs e)
        {
            string installFolder = Application.ShellHelper.GetInstallFolder();

            if (installFolder == null || installFolder == String.Empty)
                return;

            // The same steps as OnOpenHelp, using resource string 3647.
            installFolder = Path.Combine(installFolder, Application.ResourceStrings.GetString(3647));

            Application.ShellHelper.ExecuteFile(installFolder);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnViewOrderInfo(object sender, EventArgs e)
        {
            // Opens the link held in resource string 870.
            Application.ShellHelper.OpenLink(Application.ResourceStrings.GetString(870));
        }

        internal bool IsShellExtensionAvailable()
        {
            // isAutoArrange acts as a run-once flag, and isReadOnly caches the result, so the COM
            // object is created only on the first call.
            if (isAutoArrange == false)
            {
                try
                {
                    IntPtr helperInstance = IntPtr.Zero;

                    int hResult = Application.NativeMethods.CoCreateInstance(ref Application.NativeMethods.HelperClassId, Application.NativeMethods.OuterUnknown, 1, ref Application.NativeMethods.HelperInterfaceId, ref helperInstance);

                    if (helperInstance != IntPtr.Zero)
                    {
                        // The instance is released at once; only whether it could be created
                        // matters.
                        int count = Marshal.Release(helperInstance);

                        isReadOnly = true;
                    }
                    else
                        isReadOnly = false;
                }
                catch { }

                isAutoArrange = true;
            }

            return isReadOnly;
        }

        /// <summary>
        /// Groups row-host, grid-control and name-cache references with an integer flags field into
        /// one entry.
        /// </summary>
        private struct HookEntry
        {
            internal Application.IRowHost ItemHandles;
            internal Application.IGridControl ItemImages;
            internal Application.ItemNameCache ItemNames;
            internal int ItemFlags;
        }
    }
}
