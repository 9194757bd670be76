/*
 * Wraps a native extended combo box that lists shell locations: the desktop, its children and the
 * entries of the drives folder. Each item's data is a ShellItemNode whose Pidl the item owns, and
 * (IntPtr)(-1) marks a node that has no pidl. CreateTreeView creates the window, builds an image
 * list that GetIconIndex fills on demand, adds items through PopulateItems, hooks the inner combo
 * and edit windows, and restores a saved selection. AddPathItems and ClearNodes push and pop extra
 * path items through insertedIndices, and the Handle* methods patch, add or remove items as
 * described by a NativeRange. DestroyHandle runs Cleanup, which frees every node and keeps the
 * selected pidl for the next CreateTreeView.
 */
using System;
using LogicNP.ShComboBoxControl;

namespace ComInterop {
    internal partial class ShellTreeWindow : System.Windows.Forms.NativeWindow {
        /// <summary>
        /// Tooltip host window, created fresh in CreateTreeView; SubclassProc relays mouse messages
        /// to it.
        /// </summary>
        internal ComboBoxHostWindow toolTip;
        internal ComboBoxControl owner;
        internal bool borderEnabled;
        internal bool compactMode;
        /// <summary>
        /// Desktop IShellFolder used to bind, compare and parse every pidl in this class; obtained
        /// in CreateTreeView, so PopulateItems and the handlers need that call to have run first.
        /// </summary>
        internal IShellFolder desktopFolder;
        internal IMemoryAllocator shellMalloc;
        /// <summary>
        /// Client height of the inner combo minus one, measured in CreateTreeView before that combo
        /// is resized.
        /// </summary>
        internal int itemHeight;
        /// <summary>
        /// System small-icon image list returned by SHGetFileInfo; GetIconIndex copies icons out of
        /// it.
        /// </summary>
        private IntPtr systemImageList;
        /// <summary>
        /// Despite its name, this holds the image list created in CreateTreeView and attached with
        /// SetImageList; Cleanup destroys it.
        /// </summary>
        internal IntPtr treeHandle;
        /// <summary>
        /// Index of the last item AddPathItems inserted; CreateTreeView resets it to zero.
        /// </summary>
        internal int nodeCount;
        /// <summary>
        /// Top of the stack in insertedIndices: -1 when empty, otherwise the slot of the last
        /// recorded index.
        /// </summary>
        private int insertedTop;
        internal bool showIcons;
        /// <summary>
        /// Clone of the selected pidl taken by Cleanup; CreateTreeView reselects it and
        /// DestroyHandle frees it before Cleanup may set it again.
        /// </summary>
        private IntPtr savedSelection;
        /// <summary>
        /// Clone of the last one-level pidl added by HandleDriveAdd, used to skip a repeated notice
        /// for the same item.
        /// </summary>
        private IntPtr pendingPidl;
        /// <summary>
        /// Original window procedure of the inner combo, replaced in CreateTreeView and put back in
        /// Cleanup.
        /// </summary>
        private IntPtr previousWndProc;
        internal ComboBoxMessageWindow listWindow;
        internal int displayMode;
        internal bool includeFiles;
        internal bool includeFolders;
        internal int indentWidth;
        /// <summary>
        /// Maps a system image list index to the index of the copy in treeHandle, so each icon is
        /// copied only once.
        /// </summary>
        internal System.Collections.Hashtable iconCache;
        internal int folderIconIndex;
        internal int iconSize;
        internal bool handleReleased;
        internal bool showHidden;
        internal bool useToolTips;
        internal bool selectOnLoad;
        private bool internalFlag1;
        private bool internalFlag2;
        internal bool suppressRedraw;
        internal System.Collections.Hashtable pathCache;
        /// <summary>
        /// Nonzero value returned by ShellOrdinalTwo in CreateTreeView; passed to ShellOrdinalFour
        /// to undo that registration.
        /// </summary>
        internal int toolTipCookie;
        /// <summary>
        /// Holding the delegate in a field keeps it reachable while native code calls it through
        /// the subclassed window procedure; a delegate held only by native code could be
        /// garbage-collected.
        /// </summary>
        private NativeMethods.WindowProcedure windowProcedure;
        /// <summary>
        /// Combo indices of the items AddPathItems inserted, in insertion order; holds at most 255
        /// entries.
        /// </summary>
        private int[] insertedIndices = new int[255];

        /// <summary>
        /// Sets defaults (displayMode 3, iconSize 8, indentWidth 1, files, folders, icons, border
        /// and tooltips on), then copies only the option fields from source when one is given.
        /// Handles, caches and pidls are never copied, so every instance starts with empty caches
        /// and no window.
        /// </summary>
        internal ShellTreeWindow(ShellTreeWindow source) {
            this.toolTip = null;
            this.nodeCount = 0;
            this.iconCache = new System.Collections.Hashtable(50);
            this.includeFiles = this.borderEnabled = this.showIcons = this.includeFolders = this.useToolTips = true;
            this.iconSize = 8;
            this.displayMode = 3;
            this.indentWidth = 1;
            this.showHidden = this.selectOnLoad = this.compactMode = false;
            this.internalFlag1 = this.internalFlag2 = this.suppressRedraw = false;
            this.insertedTop = -1;
            this.handleReleased = true;
            this.pendingPidl = this.savedSelection = IntPtr.Zero;
            this.pathCache = new System.Collections.Hashtable(25);
            this.windowProcedure = this.SubclassProc;
            if (source != null) {
                this.includeFiles = source.includeFiles;
                this.borderEnabled = source.borderEnabled;
                this.showIcons = source.showIcons;
                this.useToolTips = source.useToolTips;
                this.includeFolders = source.includeFolders;
                this.iconSize = source.iconSize;
                this.displayMode = source.displayMode;
                this.indentWidth = source.indentWidth;
                this.showHidden = source.showHidden;
                this.selectOnLoad = source.selectOnLoad;
                this.compactMode = source.compactMode;
            }
        }

        /// <summary>
        /// Reads an embedded icon resource and returns a copy of its handle made by
        /// CopyImageHandle, so the handle stays valid after the Icon is disposed; the caller must
        /// destroy the returned icon.
        /// </summary>
        private IntPtr LoadIconResource(string resourceName) {
            System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            System.Drawing.Icon icon = new System.Drawing.Icon(stream);
            stream.Close();
            IntPtr copy = NativeMethods.CopyImageHandle(icon.Handle, 0, 0);
            icon.Dispose();
            return copy;
        }

        /// <summary>
        /// Frees the saved selection first because Cleanup may store a new clone there, which
        /// CreateTreeView then reselects if the window is created again.
        /// </summary>
        public override void DestroyHandle() {
            this.shellMalloc.Free(this.savedSelection);
            this.savedSelection = IntPtr.Zero;
            // Released before DestroyWindow: Mono's NativeWindow.DestroyHandle throws for a window that
            // is no Control and sends it no WM_DESTROY, so the cleanup is called here.
            IntPtr handle = this.Handle;
            // Cleanup still needs the live window to read its font, selection and items, so it
            // runs before the handle is released and the window destroyed.
            this.Cleanup();
            this.ReleaseHandle();
            NativeMethods.DestroyWindow(handle);
        }

        /// <summary>
        /// Replacement procedure for the inner combo window: mouse move, left button down and left
        /// button up (512 to 514) are copied to the tooltip, and every message, those included,
        /// then goes on to the previous procedure.
        /// </summary>
        private IntPtr SubclassProc(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam) {
            if (message == 512) ComHelper.RelayToolTipMessage(hWnd, 512, wParam, lParam, this.toolTip);
            else if (message == 513) ComHelper.RelayToolTipMessage(hWnd, 513, wParam, lParam, this.toolTip);
            else if (message == 514) ComHelper.RelayToolTipMessage(hWnd, 514, wParam, lParam, this.toolTip);
            return NativeMethods.CallWindowProc(this.previousWndProc, hWnd, message, wParam, lParam);
        }

        /// <summary>
        /// These wrappers send extended combo box messages to this window: image list (WM_USER+2),
        /// inner combo (WM_USER+6) and edit control (WM_USER+7), plus item text, count, selection
        /// and data by index.
        /// </summary>
        private IntPtr SetImageList(IntPtr imageList) => NativeMethods.SendMessage(this.Handle, 0x402/*WM_USER+2*/, IntPtr.Zero, imageList);
        internal IntPtr GetRootHandle() => NativeMethods.SendMessage(this.Handle, 0x406/*WM_USER+6*/, IntPtr.Zero, IntPtr.Zero);
        private int GetItemHeight(IntPtr hWnd, int index) => (int)NativeMethods.SendMessage(hWnd, 0x154, (IntPtr)index, IntPtr.Zero);
        internal IntPtr GetCaretHandle() => NativeMethods.SendMessage(this.Handle, 0x407/*WM_USER+7*/, IntPtr.Zero, IntPtr.Zero);
        internal int GetItemHandle(int index, IntPtr buffer) => (int)NativeMethods.SendMessage(this.Handle, 0x148, (IntPtr)index, buffer);
        internal int GetSelectedIndex() => (int)NativeMethods.SendMessage(this.Handle, 0x147, IntPtr.Zero, IntPtr.Zero);

        /// <summary>
        /// Returns an info-tip text for a pidl, and only when displayMode is 2 or 3; every other
        /// mode, a null pidl and every failing call give an empty string. The pidl is split into
        /// parent and child. A one-level pidl (no child) is asked of the desktop folder directly,
        /// while a deeper one binds its parent folder, which is released in the finally block. Mode
        /// 3 puts a resource string in front of any non-empty text; mode 2 returns the text as it
        /// is.
        /// </summary>
        internal unsafe string GetDisplayPath(IntPtr pidl) {
            if (this.displayMode != 2) if (this.displayMode != 3) return string.Empty;
            if (pidl == IntPtr.Zero) return string.Empty;
            IntPtr parentPidl = IntPtr.Zero;
            IntPtr childPidl = IntPtr.Zero;
            ComHelper.SplitPidl(ref parentPidl, ref childPidl, pidl);
            IIdSource infoSource;
            IntPtr unknown;
            IShellFolder folder = null;
            bool releaseFolder = false;
            if (childPidl == IntPtr.Zero) {
                folder = this.desktopFolder;
                childPidl = parentPidl;
                releaseFolder = false;
            } else {
                ComHelper.BindToFolder(this.desktopFolder, parentPidl, IntPtr.Zero, ref NativeMethods.DesktopFolderIid, out folder);
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parentPidl);
                releaseFolder = true;
            }
            try {
                // Asks the folder for an object for the single child pidl using the interface id
                // in MallocIid, then casts it to IIdSource to read its GetInfoTip text.
                if (folder.GetUIObjectOf(this.Handle, 1u, &childPidl, ref NativeMethods.MallocIid, IntPtr.Zero, &unknown) != 0/*S_OK*/) return string.Empty;
                if (unknown == IntPtr.Zero) return string.Empty;
                IntPtr textPointer = IntPtr.Zero;
                infoSource = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(unknown) as IIdSource;
                System.Runtime.InteropServices.Marshal.Release(unknown);
                if (infoSource == null) return string.Empty;
                if (infoSource.GetInfoTip(0u, &textPointer) != 0/*S_OK*/) return string.Empty;
                string text = System.Runtime.InteropServices.Marshal.PtrToStringUni(textPointer);
                if (text == null) return string.Empty;
                if (text != string.Empty && this.displayMode != 2) text = text.Insert(0, StringResources.ReadString(1292));
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(textPointer);
                ComHelper.ReleaseComObject(infoSource);
                return text;
            } finally {
                // The bound parent folder is released on every way out; the desktop is not.
                if (releaseFolder) ComHelper.ReleaseComObject(folder);
            }
        }

        /// <summary>
        /// Example: the first call with system index 5 copies that icon into treeHandle, records 5
        /// mapped to the new index and destroys the temporary icon; later calls with 5 return the
        /// cached index without touching either image list.
        /// </summary>
        internal int GetIconIndex(int systemIndex) {
            if (this.iconCache.ContainsKey(systemIndex)) return (int)this.iconCache[systemIndex];
            IntPtr icon = NativeMethods.ImageListGetIcon(this.systemImageList, systemIndex, 0);
            int index = NativeMethods.ImageListAddIcon(this.treeHandle, icon);
            NativeMethods.DestroyIcon(icon);
            this.iconCache[systemIndex] = index;
            return index;
        }

        /// <summary>
        /// The HFONT made by ToHfont is owned by the window from here on: the previous font is
        /// deleted after the swap, and Cleanup deletes the last one.
        /// </summary>
        internal void SetFont(System.Drawing.Font font) {
            IntPtr previousFont = NativeMethods.SendMessage(this.Handle, 0x31/*WM_GETFONT*/, IntPtr.Zero, IntPtr.Zero);
            NativeMethods.SendMessage(this.Handle, 0x30/*WM_SETFONT*/, font.ToHfont(), (IntPtr)1);
            if (previousFont != IntPtr.Zero) NativeMethods.DeleteObject(previousFont);
        }

        internal unsafe int InsertItem(ComboBoxMessage* item) => (int)NativeMethods.SendMessage(this.Handle, NativeMethods.CBEM_INSERTITEM, IntPtr.Zero, (IntPtr)item);

        /// <summary>
        /// Creates the window and wires it up in this order: native window, image list, shell
        /// folder and allocator, items, inner combo hook, autocomplete, edit hook, sizing, tooltip,
        /// registration and finally the saved selection. If CreateHandle throws, the method returns
        /// with nothing else set up, and later handle checks see a zero Handle.
        /// </summary>
        internal unsafe void CreateTreeView(IntPtr parentHandle) {
            this.toolTip = new ComboBoxHostWindow();
            System.Windows.Forms.CreateParams createParams = new System.Windows.Forms.CreateParams();
            createParams.ClassName = StringResources.ReadString(1295);
            createParams.Caption = string.Empty;
            createParams.Style = 0x40200040; // WS_CHILD | WS_VSCROLL | CBS_AUTOHSCROLL; not WS_VISIBLE, which Mono maps only for a Control
            // With the border on and compact mode off, the drop-down style (0x2) gives an editable
            // field; otherwise the drop-down-list style (0x3) is used.
            if (this.borderEnabled && !this.compactMode) createParams.Style |= 0x2; else createParams.Style |= 0x3;
            // For mirrored right-to-left owners the window gets the right-to-left layout style,
            // and the right-alignment and reading-order bits are cleared so the layout does not
            // flip twice.
            if (this.owner.RightToLeft == System.Windows.Forms.RightToLeft.Yes) if (this.owner.MirrorLayout) { createParams.ExStyle |= 0x400000; createParams.ExStyle &= ~0x7000; }
            BoundsRect parentBounds = default(BoundsRect);
            NativeMethods.GetClientRect(parentHandle, ref parentBounds);
            createParams.X = createParams.Y = 0;
            createParams.Width = parentBounds.GetWidth();
            createParams.Height = parentBounds.GetHeight();
            createParams.Parent = this.owner.Handle;
            try {
                this.CreateHandle(createParams);
            } catch { return; }
            NativeFindData fileInfo = default(NativeFindData);
            // Only the system small-icon image list handle is wanted here; the flags ask for it by
            // file attributes, so no real file needs to exist.
            this.systemImageList = NativeMethods.SHGetFileInfo(StringResources.ReadString(1320), 0x80, ref fileInfo, System.Runtime.InteropServices.Marshal.SizeOf(fileInfo), 0x4011);
            int iconWidth = 0, iconHeight = 0;
            NativeMethods.ImageListGetIconSize(this.systemImageList, ref iconWidth, ref iconHeight);
            int layoutFlag = this.owner.MirrorLayout ? this.owner.RightToLeft == System.Windows.Forms.RightToLeft.Yes ? 0x2000 : 0 : 0;
            // The image list matches the system icon size, has a mask (0x21) and is mirrored
            // (0x2000) only for a mirrored right-to-left owner.
            IntPtr imageList = NativeMethods.ImageListCreate(iconWidth, iconHeight, 0x21 | layoutFlag, 0, 5);
            this.treeHandle = imageList;
            NativeMethods.ImageListSetImageCount(this.treeHandle, 0u);
            // Two resource icons are added first and set as overlay images 2 and 1, so system
            // icons copied later by GetIconIndex come after them.
            IntPtr icon = this.LoadIconResource(StringResources.ReadString(1333));
            int imageIndex = NativeMethods.ImageListAddIcon(this.treeHandle, icon);
            NativeMethods.DestroyIcon(icon);
            NativeMethods.ImageListSetOverlayImage(this.treeHandle, imageIndex, 2);
            icon = this.LoadIconResource(StringResources.ReadString(1410));
            imageIndex = NativeMethods.ImageListAddIcon(this.treeHandle, icon);
            NativeMethods.DestroyIcon(icon);
            NativeMethods.ImageListSetOverlayImage(this.treeHandle, imageIndex, 1);
            this.folderIconIndex = 0x2;
            this.SetImageList(this.treeHandle);
            this.desktopFolder = NativeMethods.GetDesktopFolder();
            this.shellMalloc = NativeMethods.GetShellMalloc();
            // PopulateItems needs desktopFolder and the window handle, which is why it comes after
            // both are set.
            this.PopulateItems();
            NativeMethods.SendMessage(this.Handle, 0x14E, IntPtr.Zero, IntPtr.Zero);
            this.nodeCount = 0;
            // Subclasses the inner combo window so SubclassProc sees its mouse messages; Cleanup
            // puts previousWndProc back.
            this.previousWndProc = NativeMethods.SetWindowLong(this.GetRootHandle(), -4/*GWL_WNDPROC*/, this.windowProcedure);
            if (this.borderEnabled && !this.compactMode) {
                // Autocomplete for the edit field is set only in the editable style, with the
                // extra 0x6 flags added when showIcons is on.
                int autoCompleteFlags = 0x50000001;
                if (this.showIcons) autoCompleteFlags |= 0x6;
                NativeMethods.SHAutoComplete(this.GetCaretHandle(), autoCompleteFlags);
            }
            this.listWindow = new ComboBoxMessageWindow();
            IntPtr editHandle = this.GetCaretHandle();
            if (editHandle != IntPtr.Zero) {
                try {
                    this.listWindow.AssignHandle(editHandle);
                } catch { return; }
                this.listWindow.Owner = this;
            }
            BoundsRect rootBounds = default(BoundsRect);
            IntPtr rootHandle = this.GetRootHandle();
            NativeMethods.GetClientRect(rootHandle, ref rootBounds);
            // Item height and owner size come from the combo's client area measured before
            // MoveWindow resizes it.
            this.itemHeight = rootBounds.GetHeight() - 1;
            NativeMethods.MoveWindow(rootHandle, 0, 0, rootBounds.GetWidth(), 40, true);
            this.insertedTop = -1;
            System.Drawing.Size size = new System.Drawing.Size(rootBounds.GetWidth(), rootBounds.GetHeight());
            this.owner.Size = size;
            // A tooltip is made for every mode except 0; the selected item's text goes into a
            // 200-byte buffer, which is zeroed unless displayMode is 1 or 3, so other modes
            // register an empty tip.
            if (this.displayMode != 0) if (this.toolTip.CreateHostWindow(this.Handle)) {
                this.toolTip.SetHostVisible(true);
                this.toolTip.GetTrackingValue(512);
                byte* text = stackalloc byte[200];
                this.GetItemHandle(this.GetSelectedIndex(), (IntPtr)text);
                if (this.displayMode != 1 && this.displayMode != 3) NativeMethods.FillMemory((IntPtr)text, (IntPtr)200, 0);
                this.toolTip.UpdateToolTip(this.GetRootHandle(), (IntPtr)text);
                if (this.listWindow.Handle != IntPtr.Zero) {
                    this.toolTip.UpdateToolTip(this.listWindow.Handle, (IntPtr)text);
                }
            }
            // Registration happens only outside design mode; a zero cookie turns useToolTips off.
            // Otherwise any earlier cookie is released through ShellOrdinalFour.
            if (this.useToolTips && !this.owner.IsInDesignMode()) {
                NativeHandlePair entry = default(NativeHandlePair);
                entry.Handle = NativeMethods.NullHandle;
                entry.Count = 1;
                this.toolTipCookie = NativeMethods.ShellOrdinalTwo(this.Handle, 0xff | NativeMethods.CharSetFlag, int.MaxValue | NativeMethods.IntMinimum, 0x4400, 1, ref entry);
                if (this.toolTipCookie == 0) this.useToolTips = false;
            } else if (this.toolTipCookie != 0) {
                NativeMethods.ShellOrdinalFour(this.toolTipCookie);
            }
            // A pidl saved by Cleanup is reselected so a recreated window keeps its selection.
            if (this.savedSelection != IntPtr.Zero) { this.SelectPidl(this.savedSelection); }
        }

        /// <summary>
        /// Fills the combo with the desktop (index 0, indent 0), its children sorted by CompareIDs
        /// with indent indentWidth, and the sorted children of the drives folder inserted right
        /// after it with indent 2 * indentWidth. In compact mode the desktop and its children are
        /// left out and only root paths among the drives are added, with indent 0. With
        /// includeFiles off, every item that is neither file system nor file system ancestor is
        /// freed and skipped.
        /// </summary>
        internal unsafe void PopulateItems() {
            IntPtr desktopPidl = IntPtr.Zero;
            NativeMethods.SHGetSpecialFolderLocation(this.Handle, 0, ref desktopPidl);
            if (!this.compactMode) ComHelper.AddComboItem(desktopPidl, 0, 0, this);
            IEnumIdList enumerator = null;
            this.desktopFolder.EnumObjects(this.Handle, ItemOptions.Option32 | ItemOptions.Option128, out enumerator);
            IntPtr drivesPidl = IntPtr.Zero;
            NativeMethods.SHGetSpecialFolderLocation(this.Handle, 17, ref drivesPidl);
            IntPtr childPidl = IntPtr.Zero;
            ItemAttributes attributes;
            System.Collections.ArrayList children = new System.Collections.ArrayList(20);
            int fetched = 0;
            while (enumerator.Next(1u, &childPidl, (IntPtr)(&fetched)) == 0/*S_OK*/) {
                children.Add(childPidl);
            }
            int pass;
            int count = children.Count;
            IntPtr first, second;
            // Bubble sort: count - 1 passes over adjacent pairs, swapped when the low word of
            // CompareIDs, read as a signed short, is positive. With 3 items that is 2 passes of 2
            // comparisons each.
            for (pass = 1; pass < count; pass++) {
                for (int index = 0; index < count - 1; index++) {
                    first = (IntPtr)children[index];
                    second = (IntPtr)children[index + 1];
                    if ((short)NativeMethods.GetLoWord(this.desktopFolder.CompareIDs(0, first, second)) > 0) {
                        children[index] = second;
                        children[index + 1] = first;
                    }
                }
            }
            for (pass = 0; pass < count; pass++) {
                childPidl = (IntPtr)children[pass];
                int position = -1;
                attributes = ItemAttributes.FilesysAncestor | ItemAttributes.FileSys;
                this.desktopFolder.GetAttributesOf(1u, (IntPtr)(&childPidl), ref attributes);
                if (!this.includeFiles && (attributes & ItemAttributes.FileSys) == 0 && (attributes & ItemAttributes.FilesysAncestor) == 0) System.Runtime.InteropServices.Marshal.FreeCoTaskMem(childPidl);
                else {
                    // AddComboItem is given -1 here and returns the new item's position; the drive
                    // items are placed from position + 1 on, so in compact mode, where position
                    // stays -1, they start at index 0.
                    if (!this.compactMode) position = ComHelper.AddComboItem(childPidl, -1, this.indentWidth, this);
                    if (this.desktopFolder.CompareIDs(0, childPidl, drivesPidl) == 0/*S_OK*/) {
                        IShellFolder drivesFolder;
                        ComHelper.BindToFolder(this.desktopFolder, childPidl, IntPtr.Zero, ref NativeMethods.DesktopFolderIid, out drivesFolder);
                        IEnumIdList driveEnumerator;
                        IntPtr drivePidl = IntPtr.Zero;
                        position++;
                        drivesFolder.EnumObjects(this.Handle, ItemOptions.Option32 | ItemOptions.Option128, out driveEnumerator);
                        System.Collections.ArrayList drives = new System.Collections.ArrayList();
                        fetched = 0;
                        while (driveEnumerator.Next(1u, &drivePidl, (IntPtr)(&fetched)) == 0/*S_OK*/) {
                            drives.Add(drivePidl);
                        }
                        int drivePass = 1;
                        int driveCount = drives.Count;
                        for (; drivePass < driveCount; drivePass++) {
                            for (int index = 0; index < driveCount - 1; index++) {
                                first = (IntPtr)drives[index];
                                second = (IntPtr)drives[index + 1];
                                if ((short)NativeMethods.GetLoWord(drivesFolder.CompareIDs(0, first, second)) > 0) {
                                    drives[index] = second;
                                    drives[index + 1] = first;
                                }
                            }
                        }
                        drivePass = 0;
                        driveCount = drives.Count;
                        for (; drivePass < driveCount; drivePass++) {
                            attributes = ItemAttributes.FilesysAncestor | ItemAttributes.FileSys;
                            drivePidl = (IntPtr)drives[drivePass];
                            drivesFolder.GetAttributesOf(1u, (IntPtr)(&drivePidl), ref attributes);
                            if (!this.includeFiles && (attributes & ItemAttributes.FileSys) == 0 && (attributes & ItemAttributes.FilesysAncestor) == 0) System.Runtime.InteropServices.Marshal.FreeCoTaskMem(drivePidl);
                            else {
                                IntPtr fullPidl = ComHelper.CombinePidls(childPidl, drivePidl);
                                byte* pathBuffer = stackalloc byte[NativeMethods.MaxPathBytes];
                                if (this.compactMode) {
                                    // In compact mode a drive entry is kept only when it has a
                                    // file system path that PathIsRoot accepts; otherwise both its
                                    // relative and combined pidls are freed.
                                    if (NativeMethods.SHGetPathFromIDList(fullPidl, (IntPtr)pathBuffer) == 0 || !NativeMethods.PathIsRoot(System.Runtime.InteropServices.Marshal.PtrToStringAuto((IntPtr)pathBuffer))) {
                                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(drivePidl);
                                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(fullPidl);
                                        continue;
                                    }
                                }
                                int indent;
                                if (this.compactMode) indent = 0; else indent = 2;
                                // Without a window handle the indent is the literal 2 instead of
                                // indent * indentWidth.
                                if (this.Handle != IntPtr.Zero) { ComHelper.AddComboItem(fullPidl, position, indent * this.indentWidth, this); } else ComHelper.AddComboItem(fullPidl, position, 2, this);
                                position++;
                            }
                        }
                        ComHelper.ReleaseComObject(driveEnumerator);
                        ComHelper.ReleaseComObject(drivesFolder);
                    }
                }
            }
            ComHelper.ReleaseComObject(enumerator);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(drivesPidl);
        }

        /// <summary>
        /// Selects a special folder by its id; 0 passes a zero pidl to SelectPidl. The pidl looked
        /// up for any other id is freed after SelectPidl returns. Returns false when there is no
        /// window or the lookup fails.
        /// </summary>
        internal bool SelectItemByFlag(short folderId) {
            if (this.Handle == IntPtr.Zero) return false;
            if (folderId == 0) return this.SelectPidl(IntPtr.Zero);
            IntPtr pidl = IntPtr.Zero;
            if (NativeMethods.SHGetSpecialFolderLocation(this.Handle, folderId, ref pidl) != 0) return false;
            bool selected = this.SelectPidl(pidl);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pidl);
            return selected;
        }

        private unsafe int GetItemRectangle(IntPtr hWnd, IntPtr index, BoundsRect* bounds) => (int)NativeMethods.SendMessage(hWnd, 408, index, bounds);

        /// <summary>
        /// Despite its name, this removes the first item whose text equals the given string exactly
        /// (String.CompareTo returns 0), freeing its node and any pidl. If the removed item was
        /// selected, index 0 is selected first. Returns false when there is no window or nothing
        /// matches.
        /// </summary>
        internal unsafe bool SelectItemByName(IntPtr name) {
            if (this.Handle == IntPtr.Zero) return false;
            int count = this.GetNodeCount();
            byte* buffer = stackalloc byte[NativeMethods.MaxPathBytes];
            for (int index = 0; index < count; index++) {
                this.GetItemHandle(index, (IntPtr)buffer);
                if (System.Runtime.InteropServices.Marshal.PtrToStringAuto(name).CompareTo(System.Runtime.InteropServices.Marshal.PtrToStringAuto((IntPtr)buffer)) == 0) {
                    // The owner is told before the node is freed, so it can still read the item.
                    this.owner.OnItemRemoving(this, index);
                    if (this.GetSelectedIndex() == index) { this.SelectIndex(0); }
                    BrowserLauncher.ShellItemNode* removedNode = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
                    if (removedNode->Pidl != (IntPtr)(-1)) System.Runtime.InteropServices.Marshal.FreeCoTaskMem(removedNode->Pidl);
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem((IntPtr)removedNode);
                    this.DeleteItem(index);
                    return true;
                }
            }
            return false;
        }

        internal unsafe bool GetItemInfo(ComboBoxMessage* item) => NativeMethods.SendMessage(this.Handle, NativeMethods.CBEM_GETITEM, IntPtr.Zero, (IntPtr)item) != IntPtr.Zero;

        /// <summary>
        /// Inserts one item for each ancestor level of pidl below startDepth, and for pidl itself,
        /// from insertAt on, each indented one step deeper, and records their indices in
        /// insertedIndices. Example: insertAt 3, startDepth 1 and a three-level pidl give remaining
        /// 2, items at 3 and 4 with indents 2 and 3 times indentWidth, and item 4 selected. The
        /// owner's path event is skipped while suppressRedraw is set, but the selection event
        /// always fires.
        /// </summary>
        private void AddPathItems(int insertAt, int startDepth, IntPtr pidl) {
            int indent = startDepth + 1;
            int remaining = ComHelper.GetPidlItemCount(pidl) - startDepth;
            // Together with the increments in the loop and the decrement at the end, this leaves
            // insertedTop at the slot of the last index written; a pidl with no levels left leaves
            // it where it was.
            this.insertedTop++;
            bool isLast = false;
            for (int step = 1; step <= remaining; step++) {
                IntPtr partialPidl = IntPtr.Zero;
                ComHelper.TruncatePidl(ref partialPidl, pidl, startDepth + step);
                // Only the final, full-depth item is flagged, and only when selectOnLoad is set.
                if (step == remaining && this.selectOnLoad) isLast = true;
                ComHelper.AddComboItem(partialPidl, insertAt, indent * this.indentWidth, this, isLast);
                this.insertedIndices[this.insertedTop] = insertAt;
                insertAt++;
                indent++;
                this.insertedTop++;
            }
            NativeMethods.SendMessage(this.Handle, 0x14E, (IntPtr)(insertAt - 1), IntPtr.Zero);
            this.nodeCount = insertAt - 1;
            if (!this.suppressRedraw) this.owner.OnPathChanged(pidl);
            this.owner.OnSelectionChanged();
            this.insertedTop--;
        }

        private void SetRedraw(bool redraw) {
            NativeMethods.SendMessage(this.Handle, 0xB/*WM_SETREDRAW*/, redraw, IntPtr.Zero);
        }

        internal IntPtr GetNodeHandle(int index) => NativeMethods.SendMessage(this.Handle, 0x150, (IntPtr)index, IntPtr.Zero);
        internal int GetNodeCount() => (int)NativeMethods.SendMessage(this.Handle, 0x146, IntPtr.Zero, IntPtr.Zero);

        /// <summary>
        /// Turns redrawing back on and repaints the edit control, or the inner combo when there is
        /// no edit control.
        /// </summary>
        private void ResumeRedraw() {
            this.SetRedraw(true);
            IntPtr editHandle = this.GetCaretHandle();
            if (editHandle != IntPtr.Zero) { this.Redraw(editHandle); return; }
            this.Redraw(this.GetRootHandle());
        }

        /// <summary>
        /// Parses a display path against the desktop and selects the result; an empty string or a
        /// failed parse returns false. The parsed pidl is freed here after SelectPidl returns.
        /// </summary>
        internal bool SelectPath(IntPtr path) {
            if (this.Handle == IntPtr.Zero || System.Runtime.InteropServices.Marshal.PtrToStringAuto(path).CompareTo("") == 0) return false;
            IntPtr pidl = ComHelper.ParseDisplayName(this.desktopFolder, path);
            if (pidl == IntPtr.Zero) return false;
            bool selected = this.SelectPidl(pidl);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pidl);
            return selected;
        }

        private int SetSelectedIndex(int index) => (int)NativeMethods.SendMessage(this.Handle, 0x14E, (IntPtr)index, IntPtr.Zero);
        private bool Redraw(IntPtr hWnd) => NativeMethods.RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, 0);
        internal unsafe bool SetItemInfo(ComboBoxMessage* item) => NativeMethods.SendMessage(this.Handle, NativeMethods.CBEM_SETITEM, IntPtr.Zero, (IntPtr)item) != IntPtr.Zero;

        /// <summary>
        /// Removes the items recorded by AddPathItems, top of the stack first. Since the indices
        /// were recorded in rising order, deleting the highest first keeps the remaining recorded
        /// indices valid. Each node and its pidl are freed after the owner is told.
        /// </summary>
        internal unsafe void ClearNodes() {
            if (this.insertedTop == -1) return;
            BrowserLauncher.ShellItemNode* node = null;
            for (int index = this.insertedTop; index >= 0; index--) {
                this.owner.OnItemRemoving(this, this.insertedIndices[index]);
                node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(this.insertedIndices[index]);
                if (node->Pidl != (IntPtr)(-1)) System.Runtime.InteropServices.Marshal.FreeCoTaskMem(node->Pidl);
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem((IntPtr)node);
                this.DeleteItem(this.insertedIndices[index]);
            }
            this.insertedTop = -1;
        }

        private int DeleteItem(int index) => (int)NativeMethods.SendMessage(this.Handle, 0x144, (IntPtr)index, IntPtr.Zero);
        internal bool HasNodeAt(IntPtr imageList, int image, int overlay) => NativeMethods.ImageListSetOverlayImage(imageList, image, overlay) != 0;

        /// <summary>
        /// Releases the window's resources while it still exists. The image list is detached before
        /// it is destroyed, the selected pidl is cloned into savedSelection for the next
        /// CreateTreeView, the tooltip and the combo's original procedure are removed, and every
        /// item's node is freed from the last index down. The items themselves are not deleted, as
        /// the window is destroyed right after.
        /// </summary>
        private unsafe void Cleanup() {
            IntPtr font = NativeMethods.SendMessage(this.Handle, 0x31/*WM_GETFONT*/, IntPtr.Zero, IntPtr.Zero);
            NativeMethods.DeleteObject(font);
            if (this.toolTipCookie != 0) {
                NativeMethods.ShellOrdinalFour(this.toolTipCookie);
            }
            this.SetImageList(IntPtr.Zero);
            NativeMethods.ImageListDestroy(this.treeHandle);
            int selected = this.GetSelectedIndex();
            if (selected != -1) {
                BrowserLauncher.ShellItemNode* selectedNode = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(selected);
                if (selectedNode != null) {
                    IntPtr selectedPidl = selectedNode->Pidl;
                    if (selectedPidl != (IntPtr)(-1)) this.savedSelection = ComHelper.ClonePidl(selectedPidl);
                }
            }
            if (this.toolTip.Handle != IntPtr.Zero) { this.toolTip.RemoveToolTip(this.GetRootHandle()); this.toolTip.DestroyHandle(); }
            NativeMethods.SetWindowLongCompat(this.GetRootHandle(), -4/*GWL_WNDPROC*/, this.previousWndProc);
            {
                BrowserLauncher.ShellItemNode* node;
                int index = this.GetNodeCount() - 1;
                for (; index >= 0; index--) {
                    this.owner.OnItemRemoving(this, index);
                    node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
                    if (node->Pidl != (IntPtr)(-1)) System.Runtime.InteropServices.Marshal.FreeCoTaskMem(node->Pidl);
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem((IntPtr)node);
                }
            }
            if (this.listWindow.Handle != IntPtr.Zero) this.listWindow.ReleaseHandle();
            this.handleReleased = true;
            this.pendingPidl = IntPtr.Zero;
        }

        /// <summary>
        /// Handles a NativeRange whose First is the old pidl and Last the new one. For a one- or
        /// two-level old pidl, the first matching item gets the part of the reparsed new pidl kept
        /// by SplitPidl or TruncatePidl, plus new text. For deeper pidls, only a selected item
        /// equal to the old pidl is reselected by the new path.
        /// </summary>
        private unsafe void HandleRename(ref NativeRange range) {
            int selected = this.GetSelectedIndex();
            BrowserLauncher.ShellItemNode* selectedNode = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(selected);
            int depth = ComHelper.GetPidlItemCount(range.First);
            switch (depth) {
                default:
                    if (selected == -1) return;
                    if (selectedNode->Pidl == (IntPtr)(-1)) return;
                    if (selectedNode->Pidl == IntPtr.Zero) return;
                    if (this.desktopFolder.CompareIDs(0, selectedNode->Pidl, range.First) == 0/*S_OK*/) {
                        byte* newPath = stackalloc byte[NativeMethods.MaxPathBytes];
                        NativeMethods.SHGetPathFromIDList(range.Last, (IntPtr)newPath);
                        IntPtr newPidl = ComHelper.ParseDisplayName(this.desktopFolder, (IntPtr)newPath);
                        this.SelectPidl(newPidl);
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(newPidl);
                        return;
                    }
                    break;
                case 1:
                case 2:
                    byte* pathBuffer = stackalloc byte[NativeMethods.MaxPathBytes];
                    IntPtr parsedPidl;
                    IntPtr itemPidl = IntPtr.Zero;
                    IntPtr parentPidl = IntPtr.Zero;
                    NativeMethods.SHGetPathFromIDList(range.Last, (IntPtr)pathBuffer);
                    parsedPidl = ComHelper.ParseDisplayName(this.desktopFolder, (IntPtr)pathBuffer);
                    if (depth == 1) {
                        ComHelper.SplitPidl(ref parentPidl, ref itemPidl, parsedPidl);
                    } else { ComHelper.TruncatePidl(ref parentPidl, ref itemPidl, parsedPidl, ComHelper.GetPidlItemCount(parsedPidl) - 2); }
                    itemPidl = ComHelper.ClonePidl(itemPidl);
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parentPidl);
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parsedPidl);
                    int last = this.GetNodeCount() - 1;
                    {
                        BrowserLauncher.ShellItemNode* node;
                        int index = 0;
                        for (; index <= last; index++) {
                            node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
                            if (node->Pidl != (IntPtr)(-1) && node->Pidl != IntPtr.Zero) if (this.desktopFolder.CompareIDs(0, node->Pidl, range.First) == 0/*S_OK*/) {
                                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(node->Pidl);
                                    node->Pidl = itemPidl;
                                    NativeFindData fileInfo = default(NativeFindData);
                                    ComboBoxMessage item = default(ComboBoxMessage);
                                    item.Item = (IntPtr)index;
                                    item.Mask = 1u;
                                    // The selected item shows its full path when selectOnLoad is
                                    // set; every other item shows its display name copied into
                                    // CoTaskMem.
                                    if (this.selectOnLoad && selected == index) {
                                        byte* itemPath = stackalloc byte[NativeMethods.MaxPathBytes];
                                        NativeMethods.SHGetPathFromIDList(itemPidl, (IntPtr)itemPath);
                                        item.Text = (IntPtr)itemPath;
                                    } else {
                                        NativeMethods.SHGetFileInfo(itemPidl, 0, ref fileInfo, System.Runtime.InteropServices.Marshal.SizeOf(fileInfo), 0x0208);
                                        item.Text = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAuto(fileInfo.Path);
                                    }
                                    item.TextMax = NativeMethods.MaxPathBytes;
                                    this.SetItemInfo(&item);
                                    // The full path lives in a stack buffer, not CoTaskMem, so the
                                    // loop is left without freeing it; the display-name copy is
                                    // freed right after SetItemInfo.
                                    if (this.selectOnLoad && selected == index) { break; }
                                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(item.Text);
                                    return;
                                }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reparses First through its file system path and gives the first item equal to it the new
        /// pidl and new text, on the same rules as HandleRename. If nothing matches, the parsed
        /// pidl is freed; if one does, the node owns it.
        /// </summary>
        private unsafe void HandleItemUpdate(ref NativeRange range) {
            int selected = this.GetSelectedIndex();
            byte* pathBuffer = stackalloc byte[NativeMethods.MaxPathBytes];
            NativeMethods.SHGetPathFromIDList(range.First, (IntPtr)pathBuffer);
            IntPtr parsedPidl = ComHelper.ParseDisplayName(this.desktopFolder, (IntPtr)pathBuffer);
            int last = this.GetNodeCount() - 1;
            {
                BrowserLauncher.ShellItemNode* node;
                int index = 0;
                for (; index <= last; index++) {
                    node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
                    if (node->Pidl != (IntPtr)(-1)) if (this.desktopFolder.CompareIDs(0, node->Pidl, range.First) == 0/*S_OK*/) {
                            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(node->Pidl);
                            node->Pidl = parsedPidl;
                            NativeFindData fileInfo = default(NativeFindData);
                            ComboBoxMessage item = default(ComboBoxMessage);
                            item.Item = (IntPtr)index;
                            item.Mask = 1u;
                            byte* itemPath = stackalloc byte[NativeMethods.MaxPathBytes];
                            if (this.selectOnLoad && selected == index) {
                                NativeMethods.SHGetPathFromIDList(parsedPidl, (IntPtr)itemPath);
                                item.Text = (IntPtr)itemPath;
                            } else {
                                NativeMethods.SHGetFileInfo(parsedPidl, 0, ref fileInfo, System.Runtime.InteropServices.Marshal.SizeOf(fileInfo), 0x0208);
                                item.Text = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAuto(fileInfo.Path);
                            }
                            item.TextMax = NativeMethods.MaxPathBytes;
                            this.SetItemInfo(&item);
                            if (this.selectOnLoad && selected == index) {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(item.Text);
                            return;
                        }
                }
                if (index > last) System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parsedPidl);
            }
        }

        /// <summary>
        /// Replaces the first item equal to First with a clone of it and refreshes its text. For
        /// the selected item with selectOnLoad set, a zero result from SHGetPathFromIDList gives
        /// the display name, and any other result gives the path written to the stack buffer.
        /// </summary>
        private unsafe void HandleDirectoryUpdate(ref NativeRange range) {
            int last = this.GetNodeCount() - 1;
            int selected = this.GetSelectedIndex();
            {
                BrowserLauncher.ShellItemNode* node;
                int index = 0;
                for (; index <= last; index++) {
                    node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
                    if (node->Pidl != (IntPtr)(-1)) if (this.desktopFolder.CompareIDs(0, node->Pidl, range.First) == 0/*S_OK*/) {
                            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(node->Pidl);
                            IntPtr clonedPidl;
                            node->Pidl = clonedPidl = ComHelper.ClonePidl(range.First);
                            NativeFindData fileInfo = default(NativeFindData);
                            ComboBoxMessage item = default(ComboBoxMessage);
                            item.Item = (IntPtr)index;
                            item.Mask = 1u;
                            item.TextMax = NativeMethods.MaxPathBytes;
                            if (this.selectOnLoad && selected == index) {
                                byte* itemPath = stackalloc byte[NativeMethods.MaxPathBytes];
                                if (NativeMethods.SHGetPathFromIDList(clonedPidl, (IntPtr)itemPath) == 0/*S_OK*/) {
                                    NativeMethods.SHGetFileInfo(clonedPidl, 0, ref fileInfo, System.Runtime.InteropServices.Marshal.SizeOf(fileInfo), 0x0208);
                                    item.Text = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAuto(fileInfo.Path);
                                    this.SetItemInfo(&item);
                                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(item.Text);
                                    return;
                                }
                                item.Text = (IntPtr)itemPath;
                                this.SetItemInfo(&item);
                                return;
                            }
                            NativeMethods.SHGetFileInfo(clonedPidl, 0, ref fileInfo, System.Runtime.InteropServices.Marshal.SizeOf(fileInfo), 0x0208);
                            item.Text = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAuto(fileInfo.Path);
                            this.SetItemInfo(&item);
                            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(item.Text);
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Adds an item for a one-level pidl at the end of the list, indented by indentWidth.
        /// pendingPidl holds the last one added: a notice equal to it clears pendingPidl and adds
        /// nothing, so A, A, A adds A on the first and third notice only.
        /// </summary>
        private unsafe void HandleDriveAdd(ref NativeRange range) {
            int depth = ComHelper.GetPidlItemCount(range.First);
            if (depth != 1) return;
            byte* pathBuffer = stackalloc byte[NativeMethods.MaxPathBytes];
            NativeMethods.SHGetPathFromIDList(range.First, (IntPtr)pathBuffer);
            IntPtr parsedPidl = ComHelper.ParseDisplayName(this.desktopFolder, (IntPtr)pathBuffer);
            IntPtr parentPidl = IntPtr.Zero, itemPidl = IntPtr.Zero;
            ComHelper.SplitPidl(ref parentPidl, ref itemPidl, parsedPidl);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parentPidl);
            if (this.pendingPidl != IntPtr.Zero && this.desktopFolder.CompareIDs(0, this.pendingPidl, itemPidl) == 0/*S_OK*/) {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(this.pendingPidl);
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parsedPidl);
                this.pendingPidl = IntPtr.Zero;
                return;
            }
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(this.pendingPidl);
            this.pendingPidl = ComHelper.ClonePidl(itemPidl);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parsedPidl);
            ComHelper.AddComboItem(ComHelper.ClonePidl(this.pendingPidl), this.GetNodeCount(), this.indentWidth, this, false);
        }

        /// <summary>
        /// Inserts the reparsed pidl before the first item that sorts after it (signed low word of
        /// CompareIDs below zero), using that item's indent, read with mask 16. When no item sorts
        /// after it, nothing is inserted.
        /// </summary>
        private unsafe void HandleMediaInsert(ref NativeRange range) {
            int count = this.GetNodeCount();
            BrowserLauncher.ShellItemNode* node;
            byte* pathBuffer = stackalloc byte[NativeMethods.MaxPathBytes];
            NativeMethods.SHGetPathFromIDList(range.First, (IntPtr)pathBuffer);
            IntPtr parsedPidl = ComHelper.ParseDisplayName(this.desktopFolder, System.Runtime.InteropServices.Marshal.PtrToStringAuto((IntPtr)pathBuffer));
            int index;
            ComboBoxMessage item = default;
            for (index = 0; index < count; index++) {
                node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
                if (node->Pidl != (IntPtr)(-1)) if (node->Pidl != IntPtr.Zero && (short)NativeMethods.GetLoWord(this.desktopFolder.CompareIDs(0, parsedPidl, node->Pidl)) < 0) {
                        item.Item = (IntPtr)index;
                        item.Mask = 16;
                        this.GetItemInfo(&item);
                        ComHelper.AddComboItem(parsedPidl, index, item.Indent, this, false);
                        return;
                    }
            }
        }

        /// <summary>
        /// A one-level pidl removes the first matching item, freeing its node and pidl, and selects
        /// index 0 if that item was selected. For a deeper pidl, only when the selected item equals
        /// it is the selection moved to the item's parent, whose split pidl is then freed.
        /// </summary>
        private unsafe void HandleItemDelete(ref NativeRange range) {
            int depth = ComHelper.GetPidlItemCount(range.First);
            int selected = this.GetSelectedIndex();
            BrowserLauncher.ShellItemNode* node;
            if (depth == 1) {
                int last = this.GetNodeCount() - 1;
                for (int index = 0; index <= last; index++) {
                    node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
                    if (node->Pidl != (IntPtr)(-1) && this.desktopFolder.CompareIDs(0, node->Pidl, range.First) == 0/*S_OK*/) {
                        this.owner.OnItemRemoving(this, index);
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(node->Pidl);
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem((IntPtr)node);
                        this.DeleteItem(index);
                        if (selected != index) {
                            return;
                        }
                        this.SelectIndex(0);
                        return;
                    }
                }
                return;
            }
            if (selected == -1) return;
            node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(selected);
            if (node->Pidl == (IntPtr)(-1)) return;
            if (this.desktopFolder.CompareIDs(0, range.First, node->Pidl) == 0/*S_OK*/) {
                IntPtr parentPidl = IntPtr.Zero, itemPidl = IntPtr.Zero;
                ComHelper.SplitPidl(ref parentPidl, ref itemPidl, node->Pidl);
                this.SelectPidl(parentPidl);
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parentPidl);
            }
        }

        /// <summary>
        /// Returns the icon size of the image list built in CreateTreeView, not a window size.
        /// </summary>
        public System.Drawing.Size GetTreeSize() {
            int width = 0, height = 0;
            NativeMethods.ImageListGetIconSize(this.treeHandle, ref width, ref height);
            return new System.Drawing.Size(width, height);
        }
    }
}
