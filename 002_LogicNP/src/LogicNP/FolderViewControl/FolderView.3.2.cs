/*
 * Implements the native tree-view side of the folder control: it sends item updates to the window,
 * compares and rebases items, builds the shell image lists, and converts native notifications into
 * the control's managed events. Each item's param points at a NativeBuffer whose Source, Target
 * and Extra pointers are read during comparison and rebasing; placeholder buffers are skipped in
 * both cases. Most native senders return IntPtr.Zero when no window handle exists, so callers
 * cannot tell "no handle" from a zero reply. ResetImageList needs a live handle and rebuilds the
 * custom icon list from the system list picked by ShellImageListType.
 */
namespace LogicNP.FolderViewControl {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Reflection;
    using System.Drawing.Design;
    using System.Security.Permissions;
    using FlagEditors;

    public partial class FolderView : Control {
        /// <summary>
        /// Shown in the property grid with the flags editor, so several DragOverEffects values can
        /// be combined; the default is All.
        /// </summary>
        [Editor(typeof(FlagsTypeEditor), typeof(UITypeEditor))]
        [DefaultValue(DragOverEffects.All)]
        public DragOverEffects DragOverEffects {
            get {
                return dragOverEffect;
            }
            set {
                dragOverEffect = value;
            }
        }

        /// <summary>
        /// Sends the request with message code 4373 straight to the window; returns IntPtr.Zero
        /// without sending when the handle has not been created yet.
        /// </summary>
        internal IntPtr SendTreeItemMessage(ref NativeTreeItemRequest request) {
            if (IsHandleCreated) return NativeMethods.SendMessage(Handle, 4373, IntPtr.Zero, ref request);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Native sort callback: a0 and a1 are item params cast to NativeBuffer, and a2 is ignored.
        /// Two real items are ordered by the shell's CompareIDs on their Source pointers. If either
        /// item is a placeholder, the result is -1 whichever side it is on, so comparing a
        /// placeholder with itself also gives -1.
        /// </summary>
        internal unsafe int CompareItemsForSort(IntPtr a0,  IntPtr a1,  IntPtr a2) {
            NativeBuffer* s0=(NativeBuffer*)(void *)(a0);
            NativeBuffer* s1=(NativeBuffer*)(void *)(a1);
            if (!IsPlaceholderItem(s0)) if (!IsPlaceholderItem(s1)) return NativeMethods.HResultCode(shellIcons.CompareIDs(0, (*s0).Source, (*s1).Source));
            return -1;
        }

        /// <summary>
        /// Same as CompareItemsForSort, except that CompareNodes handlers are asked first, using
        /// the Extra pointers. A result of int.MinValue is treated as "no decision" and falls back
        /// to the shell comparison; any other value, including 0, is returned unchanged.
        /// </summary>
        internal unsafe int CompareItemsCustom(IntPtr a0,  IntPtr a1,  IntPtr a2) {
            NativeBuffer* s0=(NativeBuffer*)(void *)(a0);
            NativeBuffer* s1=(NativeBuffer*)(void *)(a1);
            int v0=RaiseCompareNodes((*s0).Extra, (*s1).Extra);
            if (v0==int.MinValue) {
                if (!IsPlaceholderItem(s0)) if (!IsPlaceholderItem(s1)) return NativeMethods.HResultCode(shellIcons.CompareIDs(0, (*s0).Source, (*s1).Source));
                return -1;
            }
            return v0;
        }

        [Description("Occurs when two nodes shown in FolderView should be compared(used for custom sorting)")]
        public event CompareNodesEventHandler CompareNodes {
            // Synchronized locks on the control instance, so concurrent subscribe and unsubscribe
            // calls do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                compareNodesHandlers += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                compareNodesHandlers -= value;
            }
        }

        /// <summary>
        /// Wraps both pointers as FOVTreeNode and returns Comparison even when nobody is
        /// subscribed, so the caller gets whatever value the event args started with.
        /// </summary>
        private int RaiseCompareNodes(IntPtr a0,  IntPtr a1) {
            CompareNodesEventArgs v0=new CompareNodesEventArgs(new FOVTreeNode(this, a0), new FOVTreeNode(this, a1));
            if (compareNodesHandlers!=null) compareNodesHandlers(this, v0);
            return v0.Comparison;
        }

        /// <summary>
        /// The Update, SetItemImages and SetItemData helpers each fill a NativeTreeItemData with a
        /// message code (20, 24 or 17) and only the fields that message needs, then pass it to
        /// SendNativeRequest.
        /// </summary>
        internal IntPtr UpdateTreeItem(IntPtr item, IntPtr data) {
            if (IsHandleCreated) {
                NativeTreeItemData v0=new NativeTreeItemData();
                v0.Message=20;
                v0.Item=item;
                v0.Param=data;
                return SendNativeRequest(ref v0);
            }
            return IntPtr.Zero;
        }

        internal IntPtr SetItemImages(IntPtr item, int image, int selectedImage) {
            if (IsHandleCreated) {
                NativeTreeItemData v0=new NativeTreeItemData();
                v0.Item=item;
                v0.Message=24;
                v0.Image=image;
                v0.SelectedImage=selectedImage;
                return SendNativeRequest(ref v0);
            }
            return IntPtr.Zero;
        }

        internal IntPtr SetItemData(IntPtr item, IntPtr data) {
            if (IsHandleCreated) {
                NativeTreeItemData v0=new NativeTreeItemData();
                v0.Message=17;
                v0.Item=item;
                v0.Data=data;
                return SendNativeRequest(ref v0);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Builds the text in two steps: the item text, then GetInfoTip2 applied to that text. A
        /// null at either step becomes an empty string, so CopyString always receives a string. It
        /// writes at most TextLength into the native buffer.
        /// </summary>
        internal unsafe void FillItemText(TreeViewNotification* info, ref IntPtr label) {
            string v0;
            v0=GetItemText((*info).Item);
            if (v0==null) v0=string.Empty;
            v0=GetInfoTip2((*info).Item, v0);
            if (v0==null) v0=string.Empty;
            NativeMethods.CopyString(v0, (*info).TextBuffer, (*info).TextLength);
        }

        private bool IsNodeSelectable(IntPtr item) {
            return true;
        }

        /// <summary>
        /// Despite the name, nothing is reordered here. The method walks the children of parentItem
        /// depth-first, rebases each real item's Source pidl against parentPidl, and stores the
        /// result in Target. The old Target is freed before it is replaced, and the item is re-sent
        /// to the window. Each child's new Target then becomes the parent pidl for its own
        /// children.
        /// </summary>
        private unsafe void SortChildNodes(IntPtr parentItem, IntPtr parentPidl) {
            IntPtr v0;
            v0=GetChildItem(parentItem);
            while (v0!=IntPtr.Zero) {
                NativeBuffer* s0=(NativeBuffer*)(void *)(GetItemParam(v0));
                if (!IsPlaceholderItem(s0)) {
                    IntPtr v1;
                    v1=(*s0).Source;
                    IntPtr v2;
                    v2=ShellApi.RebasePidl(parentPidl, v1, ref (*s0).Source);
                    ComMemory.Free((*s0).Target);
                    (*s0).Target=v2;
                    IntPtr v3;
                    v3=UpdateTreeItem(v0, (IntPtr)(void *)(s0));
                    SortChildNodes(v0, (*s0).Target);
                }
                v0=GetNextSiblingItem(v0);
            }
        }

        private void OnTreeItemDeleted(IntPtr parentItem, IntPtr parentPidl) {
        }

        /// <summary>
        /// Creates the COM object with context value 1 and wraps it as a runtime callable wrapper.
        /// Any exception, or a zero pointer, yields null.
        /// </summary>
        internal object GetDesktopFolderObject() {
            try {
                if (NativeMethods.CanCreateObjects()) {
                    if (NativeMethods.CanCreateObjects()) {
                        IntPtr v0=IntPtr.Zero;
                        NativeMethods.CreateInstance(ref NativeMethods.ObjectClassId, NativeMethods.NullPointer, 1, ref NativeMethods.ObjectInterfaceId, ref v0);
                        if (v0!=IntPtr.Zero) {
                            object v1=Marshal.GetObjectForIUnknown(v0);
                            // The wrapper holds its own reference, so the raw reference from
                            // CreateInstance is released here to keep the count balanced.
                            Marshal.Release(v0);
                            return v1;
                        }
                    }
                }
            }
            catch {
            }
            return null;
        }

        internal void RaiseQueryContinueDrag(QueryContinueDragEventArgs e) {
            OnQueryContinueDrag(e);
        }

        /// <summary>
        /// Hidden from the designer and never serialized. Reading it always gives false, and any
        /// assignment throws with a resource-table message.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool AllowDrop {
            get {
                return false;
            }
            set {
                throw new InvalidOperationException(ResourceStringTable.ReadString(1485));
            }
        }

        /// <summary>
        /// Brackets the base painting with SetPaintStage(0) and SetPaintStage(1) on the active
        /// VisualStyleHost. Active is checked again after painting rather than cached.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            if (VisualStyleHost.Active!=null) {
                int nv0=VisualStyleHost.Active.SetPaintStage(0);
            }
            base.OnPaint(e);
            if (VisualStyleHost.Active!=null) VisualStyleHost.Active.SetPaintStage(1);
        }

        /// <summary>
        /// Loads an icon from a manifest resource and returns a duplicated handle. The duplicate
        /// stays valid after the Icon is disposed, and the caller owns it.
        /// </summary>
        private IntPtr LoadEmbeddedIconHandle(string v0) {
            Stream v1;
            v1=Assembly.GetExecutingAssembly().GetManifestResourceStream(v0);
            Icon v2;
            v2=new Icon(v1);
            v1.Close();
            IntPtr v3;
            v3=NativeMethods.DuplicateIcon(v2.Handle, 0, 0);
            v2.Dispose();
            return v3;
        }

        [DefaultValue(ShellImageListType.Small)]
        public ShellImageListType ShellImageListType {
            get {
                return smallImageListType;
            }
            set {
                // Values outside 0..2 are ignored without error.
                if ((int)value<0 || (int)value>2) return;
                if (smallImageListType!=value) {
                    smallImageListType=value;
                    // smallImageListType keeps the requested value, but the effective
                    // largeImageListType falls back to Large when extra-large icons are
                    // unsupported. For example, requesting ExtraLarge on such a system while the
                    // effective type is already Large changes only the getter's value and does not
                    // recreate the handle.
                    if (value==ShellImageListType.ExtraLarge && !NativeMethods.SupportsExtraLargeIcons()) value=ShellImageListType.Large;
                    if (largeImageListType!=value) {
                        largeImageListType=value;
                        if (IsHandleCreated) RecreateHandle();
                    }
                }
            }
        }

        /// <summary>
        /// Small and Large both come from GetFileInfo with the same resource path and attribute
        /// value 128; only the flag value differs (16401 versus 16400). ExtraLarge is requested
        /// with GetImageList(2, ...) and is accepted only on a zero return. Exceptions and any
        /// other type give IntPtr.Zero.
        /// </summary>
        private IntPtr GetSystemImageList(ShellImageListType type) {
            if (type==ShellImageListType.Small) {
                ShellFileInfo v0=new ShellFileInfo();
                return NativeMethods.GetFileInfo(ResourceStringTable.ReadString(1623), 128, ref v0, Marshal.SizeOf((object)v0), 16401);
            }
            if (type==ShellImageListType.Large) {
                ShellFileInfo v1=new ShellFileInfo();
                return NativeMethods.GetFileInfo(ResourceStringTable.ReadString(1623), 128, ref v1, Marshal.SizeOf((object)v1), 16400);
            }
            if (type==ShellImageListType.ExtraLarge) {
                try {
                    IntPtr v2=IntPtr.Zero;
                    if (NativeMethods.GetImageList(2, ref NativeMethods.ImageListInterfaceId, ref v2)==0) return v2;
                }
                catch {
                }
            }
            return IntPtr.Zero;
        }

        internal void ResetImageList() {
            if (!IsHandleCreated) return;
            IntPtr v0;
            // The tree is detached from its current list before that list is destroyed, so the
            // window never refers to a destroyed list.
            v0=SetTreeImageList(NativeMethods.NullPointer, 0);
            IntPtr v1;
            v1=NativeMethods.DestroyImageList(customIconListHandle);
            customIconListHandle=IntPtr.Zero;
            // The anchor list is fetched on every reset, so it follows the current
            // largeImageListType.
            anchorHandle=GetSystemImageList(largeImageListType);
            IntPtr v2;
            v2=NativeMethods.NullPointer;
            if (v2==NativeMethods.NullPointer) {
                int v3=0;
                int v4=0;
                int v5;
                // The new custom list takes its icon width and height from the anchor list. Flags
                // are 33 plus 8192 only when RightToLeftLayout is on and RightToLeft is Yes; in
                // every other combination the flags are 33 alone.
                v5=NativeMethods.GetImageListIconSize(anchorHandle, ref v3, ref v4);
                int v6=v3;
                int v7=v4;
                int v8=33;
                int v9;
                if (!RightToLeftLayout || RightToLeft!=RightToLeft.Yes) v9=0; else v9=8192;
                v2=NativeMethods.CreateImageList(v6, v7, v8|v9, 0, 5);
            }
            customIconListHandle=v2;
            // expandLevel is reset and the icon cache is cleared in the same step as the list is
            // replaced, before the new list is attached.
            expandLevel=1;
            cachedIcons.Clear();
            IntPtr v10;
            v10=SetTreeImageList(customIconListHandle, 0);
        }

        /// <summary>
        /// Each Raise helper wraps the native pointer in an FOVTreeNode and invokes the handler
        /// field named in its body. For example, this one calls afterCheckHandlers and the next
        /// calls afterExpandHandlers.
        /// </summary>
        private void RaiseAfterSelect2(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewEventArgs v1=new FolderViewEventArgs(v0);
            if (afterCheckHandlers!=null) afterCheckHandlers(this, v1);
        }

        private void RaiseBeforeSelect(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewEventArgs v1=new FolderViewEventArgs(v0);
            if (afterExpandHandlers!=null) afterExpandHandlers(this, v1);
        }

        private void RaiseBeforeExpand(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewEventArgs v1=new FolderViewEventArgs(v0);
            if (afterCollapseHandlers!=null) afterCollapseHandlers(this, v1);
        }

        private void RaiseAfterExpand2(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewEventArgs v1=new FolderViewEventArgs(v0);
            if (nodeAddHandlers!=null) nodeAddHandlers(this, v1);
        }

        private void RaiseAfterCollapse(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewEventArgs v1=new FolderViewEventArgs(v0);
            if (nodeDeleteHandlers!=null) nodeDeleteHandlers(this, v1);
        }

        /// <summary>
        /// Raises afterSelectHandlers first. When input is true and a file view control and hook
        /// method are set, it invokes the hook by reflection with the pidl and then records
        /// GetLastChildPidl in defaultImageHandle. When output is true, sLinkMethod is invoked on
        /// outerControl with the same pidl. Exceptions thrown inside either invoked method surface
        /// wrapped in a TargetInvocationException.
        /// </summary>
        private void RaiseNodeAfterAction(IntPtr objinfo, IntPtr pidl, bool input, bool output) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewEventArgs v1=new FolderViewEventArgs(v0);
            if (afterSelectHandlers!=null) afterSelectHandlers(this, v1);
            object[] v2;
            if (input && fileViewControl!=null && fileViewHookMethod!=null) {
                object[] v3=new object[]{pidl};
                v2=v3;
                object v4=fileViewHookMethod.Invoke(fileViewControl, v2);
                defaultImageHandle=GetLastChildPidl(objinfo);
            }
            if (output && outerControl!=null && sLinkMethod!=null) {
                object[] v5=new object[]{pidl};
                v2=v5;
                sLinkMethod.Invoke(outerControl, v2);
            }
        }

        /// <summary>
        /// The cancel-style helpers return the handlers' Cancel flag; false is returned when nobody
        /// is subscribed.
        /// </summary>
        private bool RaiseBeforeCollapse(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewCancelEventArgs v1=new FolderViewCancelEventArgs(v0);
            if (beforeCheckHandlers!=null) beforeCheckHandlers(this, v1);
            return v1.Cancel;
        }

        private bool RaiseBeforeDelete(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewCancelEventArgs v1=new FolderViewCancelEventArgs(v0);
            if (beforeExpandHandlers!=null) beforeExpandHandlers(this, v1);
            return v1.Cancel;
        }

        private bool RaiseBeforeRename(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewCancelEventArgs v1=new FolderViewCancelEventArgs(v0);
            if (beforeCollapseHandlers!=null) beforeCollapseHandlers(this, v1);
            return v1.Cancel;
        }

        private bool RaiseBeforeDrag(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewCancelEventArgs v1=new FolderViewCancelEventArgs(v0);
            if (nodeRightClickHandlers!=null) nodeRightClickHandlers(this, v1);
            return v1.Cancel;
        }

        private bool RaiseBeforeDrop(IntPtr objinfo) {
            FOVTreeNode v0=new FOVTreeNode(this, objinfo);
            FolderViewCancelEventArgs v1=new FolderViewCancelEventArgs(v0);
            if (beforeSelectHandlers!=null) beforeSelectHandlers(this, v1);
            return v1.Cancel;
        }

        /// <summary>
        /// A zero text pointer becomes an empty label, and that case is flagged through the third
        /// constructor argument. If a handler sets CancelEdit, an empty string is returned, the
        /// same value the zero-pointer case starts with.
        /// </summary>
        private string RaiseLabelEditEnd(IntPtr objinfo, IntPtr item) {
            string v0=null;
            if (item!=IntPtr.Zero) v0=Marshal.PtrToStringAuto(item); else v0=string.Empty;
            FOVTreeNode v1=new FOVTreeNode(this, objinfo);
            FolderViewNodeLabelEditEventArgs v2=new FolderViewNodeLabelEditEventArgs(v1, v0, item==IntPtr.Zero);
            if (afterLabelEditHandlers!=null) afterLabelEditHandlers(this, v2);
            if (v2.CancelEdit) v2.Label=string.Empty;
            return v2.Label;
        }

        /// <summary>
        /// The args start with an empty label and then receive newLabel. They are returned whole so
        /// the caller can read both Label and CancelEdit after the handlers run.
        /// </summary>
        private FolderViewNodeLabelEditEventArgs RaiseBeforeLabelEdit(string newLabel, IntPtr objinfo) {
            string v0=string.Empty;
            FOVTreeNode v1=new FOVTreeNode(this, objinfo);
            FolderViewNodeLabelEditEventArgs v2=new FolderViewNodeLabelEditEventArgs(v1, v0);
            v2.Label=newLabel;
            if (beforeLabelEditHandlers!=null) beforeLabelEditHandlers(this, v2);
            return v2;
        }

        private void RaiseContextMenuHint(IntPtr itemTexts) {
            string v0=Marshal.PtrToStringAuto(itemTexts);
            FolderViewContextMenuHintEventArgs v1=new FolderViewContextMenuHintEventArgs(v0);
            if (contextMenuHintHandlers!=null) contextMenuHintHandlers(this, v1);
        }

        private void RaiseCustomContextMenuItemSelect(IntPtr objinfo, int nodeId, IntPtr itemText) {
            string v0=Marshal.PtrToStringAuto(itemText);
            FOVTreeNode v1=new FOVTreeNode(this, objinfo);
            FolderViewCustomContextMenuItemSelectEventArgs v2=new FolderViewCustomContextMenuItemSelectEventArgs(v1, nodeId, v0);
            if (customContextMenuItemSelectHandlers!=null) customContextMenuItemSelectHandlers(this, v2);
        }

        /// <summary>
        /// Wraps the pidl in a ShellContextMenu owned by this control and lets handlers inspect or
        /// change it. The return value is true when a handler cancelled.
        /// </summary>
        private bool ShowPopupContextMenu(IntPtr pidl, IntPtr objinfo) {
            ShellContextMenu v0=new ShellContextMenu(pidl, null);
            v0.owner=this;
            FOVTreeNode v1=new FOVTreeNode(this, objinfo);
            PopupContextMenuEventArgs v2=new PopupContextMenuEventArgs(v0, v1);
            if (popupContextMenuHandlers!=null) popupContextMenuHandlers(this, v2);
            return v2.Cancel;
        }

        /// <summary>
        /// Sends a synthetic press through OnMouseDown, so MouseDown subscribers see it with click
        /// count 1 and wheel delta 0. The int is cast directly to MouseButtons.
        /// </summary>
        private void SimulateMouseDown(int button, int x, int y) {
            MouseEventArgs v0=new MouseEventArgs((MouseButtons)button, 1, x, y, 0);
            OnMouseDown(v0);
        }

        private void SimulateMouseUp(int button, int x, int y) {
            MouseEventArgs v0=new MouseEventArgs((MouseButtons)button, 1, x, y, 0);
            OnMouseUp(v0);
        }

        private void SimulateClick() {
            OnClick(EventArgs.Empty);
        }
    }
}
