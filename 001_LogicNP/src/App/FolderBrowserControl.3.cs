/*
 * Part of a Windows Forms control that shows a folder tree on top of native code, covering its
 * icon image lists and its events. The image list code picks a shell system image list by size,
 * builds a matching empty list and attaches it to the tree, and rebuilds the handle when the
 * applied size changes. The Raise methods are called with native node handles, wrap each one in an
 * FOVTreeNode, fire the matching .NET event, and for Before events return the handlers' cancel
 * decision. RaiseAfterSelect can also pass the selected item's pidl by reflection to an
 * expandTarget and a linkedControl.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using LogicNP.FolderViewControl;

namespace App
{
    internal partial class FolderBrowserControl : Control
    {
        #region Private Methods
        /// <summary>
        /// Reads an embedded resource from this assembly into an Icon and returns the handle made
        /// by CopyImageBitmap. The stream and the Icon are both released before returning, so the
        /// caller gets only that handle.
        /// </summary>
        private IntPtr LoadIconFromResource(string manifestResourceName)
        {
            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    manifestResourceName);
            Icon icon = new Icon(iconStream);
            iconStream.Close();
            IntPtr bitmap = NativeMethods.CopyImageBitmap(icon.Handle, 0, 0);
            icon.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Setting this property stores the requested size in imageListSize, but the size actually
        /// used is kept apart in appliedImageListSize.
        /// </summary>
        [DefaultValue(typeof(ShellImageListType), "Small")]
        public ShellImageListType ImageListSize
        {
            get { return imageListSize; }

            set
            {
                // Values outside 0 to 2 are ignored silently instead of throwing.
                if ((int)value < 0 || (int)value > 2)
                    return;

                if (imageListSize != value)
                {
                    imageListSize = value;

                    // ExtraLarge falls back to Large when IsWindows6OrLater is false, so the
                    // applied value can differ from the stored request.
                    if (value == ShellImageListType.ExtraLarge)
                        if (!NativeMethods.IsWindows6OrLater())
                            value = ShellImageListType.Large;

                    // The handle is rebuilt only when the applied size really changes. For
                    // example, if Large is applied and ExtraLarge is then requested on an older
                    // system, imageListSize changes but the fallback gives Large again, so nothing
                    // is recreated.
                    if (appliedImageListSize != value)
                    {
                        appliedImageListSize = value;
                        if (IsHandleCreated)
                            this.RecreateHandle();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a shell image list handle for the given size, or IntPtr.Zero when the size has
        /// no branch or the lookup fails.
        /// </summary>
        private IntPtr GetImageListHandle(ShellImageListType listType)
        {
            if (listType == ShellImageListType.Small)
            {
                ShFileInfo shfi = new ShFileInfo();
                // The Small and Large calls are the same except for the lowest bit of the last
                // flags argument, which picks the icon size of the list returned.
                return NativeMethods.SHGetFileInfo(StringTable.ReadPackedString(5907),
                    0x80,
                    ref shfi,
                    Marshal.SizeOf(shfi),
                    0x4011);
            }
            else if (listType == ShellImageListType.Large)
            {
                ShFileInfo shfil = new ShFileInfo();
                return NativeMethods.SHGetFileInfo(StringTable.ReadPackedString(5907),
                    0x80,
                    ref shfil,
                    Marshal.SizeOf(shfil),
                    0x4010);
            }
            else if (listType == ShellImageListType.ExtraLarge)
            {
                try
                {
                    IntPtr hImageList = IntPtr.Zero;

                    // A return value of 0 counts as success. Any other result, or an exception
                    // swallowed by the catch, falls through to IntPtr.Zero.
                    if (NativeMethods.SHGetImageList(2, ref NativeMethods.GuidIPersistFolder, ref hImageList) == 0)
                        return hImageList;
                }
                catch { }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Does nothing until the window handle exists. Otherwise it replaces the tree's image list
        /// with a new empty list whose icon size matches the shell list.
        /// </summary>
        internal void RecreateImageList()
        {
            if (!IsHandleCreated) return;

            // The tree is detached from its current list before that list is destroyed, so it
            // never points at a freed image list.
            SetTreeImageList(NativeMethods.ZeroPointer, 0);
            NativeMethods.ImageListDestroy(MenuHandle);
            MenuHandle = IntPtr.Zero;

            // The shell list handle is fetched only while ImageListHandle is still zero. Once set,
            // it is reused for later rebuilds.
            if (ImageListHandle == IntPtr.Zero)
                ImageListHandle = GetImageListHandle(appliedImageListSize);

            int iconWidth = 0;
            int iconHeight = 0;
            NativeMethods.ImageListGetIconSize(ImageListHandle, ref iconWidth, ref iconHeight);
            // The mirrored flag is added only when LayoutFromRightToLeft is set and RightToLeft is
            // Yes. Either one alone leaves the list unmirrored.
            bool mirrored = LayoutFromRightToLeft && RightToLeft == RightToLeft.Yes;
            IntPtr imageList = NativeMethods.ImageListCreate(iconWidth, iconHeight, 33 | (mirrored ? 8192 : 0), 0, 5);

            MenuHandle = imageList;
            // IconCache is cleared because its entries belong to the list that was just destroyed.
            // ReloadFlag is set before the new list is attached.
            ReloadFlag = 1;
            IconCache.Clear();
            SetTreeImageList(MenuHandle, 0);
        }
        #endregion

        #region Events
        private void RaiseAfterCheck(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewEventArgs e = new FolderViewEventArgs(node);

            if (afterCheckEvent != null)
                afterCheckEvent(this, e);
        }

        private void RaiseAfterExpand(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewEventArgs e = new FolderViewEventArgs(node);

            if (afterExpandHandler != null)
                afterExpandHandler(this, e);
        }

        private void RaiseAfterCollapse(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewEventArgs e = new FolderViewEventArgs(node);

            if (afterCollapseEvent != null)
                afterCollapseEvent(this, e);
        }

        private void RaiseNodeAdd(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewEventArgs e = new FolderViewEventArgs(node);

            if (nodeAddEvent != null)
                nodeAddEvent(this, e);
        }

        private void RaiseNodeDelete(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewEventArgs e = new FolderViewEventArgs(node);

            if (nodeDeleteEvent != null)
                nodeDeleteEvent(this, e);
        }

        /// <summary>
        /// Fires AfterSelect first, then optionally forwards the pidl by reflection. Each forward
        /// happens only when its flag is true and both the target and its cached MethodInfo are
        /// non-null.
        /// </summary>
        private void RaiseAfterSelect(IntPtr nodeHandle, IntPtr pidl, bool notifyExpandTarget, bool notifyLinkedControl)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewEventArgs e = new FolderViewEventArgs(node);

            if (afterSelectEvent != null)
                afterSelectEvent(this, e);

            if (notifyExpandTarget && expandTarget != null && cachedCheckMethod != null)
            {
                object[] args = new object[] { pidl };
                cachedCheckMethod.Invoke(expandTarget, args);
                // After the expandTarget call, the top-level ancestor of the selected node is
                // recorded in lastExpandedNode.
                lastExpandedNode = GetTopLevelParent(nodeHandle);
            }

            if (notifyLinkedControl && linkedControl != null && cachedSortMethod != null)
            {
                object[] args = new object[] { pidl };
                cachedSortMethod.Invoke(linkedControl, args);
            }
        }

        /// <summary>
        /// Like the other Before methods below, this returns e.Cancel as it is, so true tells the
        /// caller to stop the action. With no subscribers it returns false.
        /// </summary>
        private bool RaiseBeforeCheck(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewCancelEventArgs e = new FolderViewCancelEventArgs(node);

            if (beforeCheckEvent != null)
                beforeCheckEvent(this, e);

            return e.Cancel;
        }

        private bool RaiseBeforeExpand(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewCancelEventArgs e = new FolderViewCancelEventArgs(node);

            if (beforeExpandEvent != null)
                beforeExpandEvent(this, e);

            return e.Cancel;
        }

        private bool RaiseBeforeCollapse(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewCancelEventArgs e = new FolderViewCancelEventArgs(node);

            if (beforeCollapseEvent != null)
                beforeCollapseEvent(this, e);

            return e.Cancel;
        }

        private bool RaiseNodeRightClick(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewCancelEventArgs e = new FolderViewCancelEventArgs(node);

            if (nodeRightClickEvent != null)
                nodeRightClickEvent(this, e);

            return e.Cancel;
        }

        private bool RaiseBeforeSelect(IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewCancelEventArgs e = new FolderViewCancelEventArgs(node);

            if (beforeSelectEvent != null)
                beforeSelectEvent(this, e);

            return e.Cancel;
        }

        /// <summary>
        /// A null label pointer becomes an empty string, and the third argument records that the
        /// pointer was null. If a handler sets CancelEdit, the result is forced to empty. So a
        /// rename to "Docs" that gets cancelled returns "" instead of "Docs".
        /// </summary>
        private string RaiseAfterLabelEdit(IntPtr nodeHandle, IntPtr unmanagedLabel)
        {
            string label = null;
            if (unmanagedLabel != IntPtr.Zero)
                label = Marshal.PtrToStringAuto(unmanagedLabel);
            else
                label = string.Empty;

            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewNodeLabelEditEventArgs e = new FolderViewNodeLabelEditEventArgs(node, label, unmanagedLabel == IntPtr.Zero);

            if (afterLabelEditEvent != null)
                afterLabelEditEvent(this, e);

            if (e.CancelEdit)
                e.Label = string.Empty;

            return e.Label;
        }

        /// <summary>
        /// The whole args object is returned so the caller can read both the label and any cancel
        /// state that handlers set.
        /// </summary>
        private FolderViewNodeLabelEditEventArgs RaiseBeforeLabelEdit(string label, IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            // The args are built with an empty label and the real label is assigned afterwards.
            // Handlers therefore see the given label.
            FolderViewNodeLabelEditEventArgs e = new FolderViewNodeLabelEditEventArgs(node, string.Empty);
            e.Label = label;

            if (beforeLabelEditEvent != null)
                beforeLabelEditEvent(this, e);

            return e;
        }

        private void RaiseContextMenuHint(IntPtr unmanagedCmd)
        {
            string cmd = Marshal.PtrToStringAuto(unmanagedCmd);
            FolderViewContextMenuHintEventArgs e = new FolderViewContextMenuHintEventArgs(cmd);

            if (contextMenuHintEvent != null)
                contextMenuHintEvent(this, e);
        }

        private void RaiseCustomContextMenuItemSelect(IntPtr nodeHandle, int id, IntPtr unmanagedCmd)
        {
            string cmd = Marshal.PtrToStringAuto(unmanagedCmd);
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            FolderViewCustomContextMenuItemSelectEventArgs e = new FolderViewCustomContextMenuItemSelectEventArgs(node, id, cmd);

            if (customContextMenuItemSelectEvent != null)
                customContextMenuItemSelectEvent(this, e);
        }

        private bool ShowShellContextMenu(IntPtr shellContextMenu, IntPtr node)
        {
            // Wraps the native shell menu handle and links it back to this control through ocx
            // before handlers get it. The returned Cancel value tells the caller whether handlers
            // asked to stop the menu.
            ShellContextMenu contextMenu = new ShellContextMenu(shellContextMenu, null);
            contextMenu.ocx = this;
            FOVTreeNode treeNode = new FOVTreeNode(this, node);
            PopupContextMenuEventArgs e = new PopupContextMenuEventArgs(contextMenu, treeNode);

            if (popupContextMenuEvent != null)
                popupContextMenuEvent(this, e);

            return e.Cancel;
        }

        private void SimulateMouseDown(int button, int ptx, int pty)
        {
            // The integer button is cast straight to MouseButtons, with a click count of 1 and a
            // wheel delta of 0. Going through OnMouseDown means normal MouseDown subscribers
            // receive the event.
            MouseEventArgs args = new MouseEventArgs((MouseButtons)button,
                                             1, ptx, pty, 0);

            OnMouseDown(args);
        }

        private void SimulateMouseUp(int button, int ptx, int pty)
        {
            MouseEventArgs args = new MouseEventArgs((MouseButtons)button,
                                             1, ptx, pty, 0);

            OnMouseUp(args);
        }

        private void RaiseClick() => OnClick(EventArgs.Empty);
        #endregion

        /// <summary>
        /// Unlike the private Before methods, this returns the inverse of Cancel. True means the
        /// shell command may go ahead, and with no subscribers it returns true.
        /// </summary>
        internal bool RaiseBeforeShellCommandExecute(string verb, IntPtr nodeHandle)
        {
            FOVTreeNode node = new FOVTreeNode(this, nodeHandle);
            // The verb is passed both as given and as mapped by ShellCommands, so handlers receive
            // both forms.
            BeforeShellCommandExecuteEventArgs e = new BeforeShellCommandExecuteEventArgs(verb, ShellCommands(verb), node);

            if (beforeShellCommandExecuteEvent != null)
                beforeShellCommandExecuteEvent(this, e);

            return !e.Cancel;
        }
    }
}
