using System;

namespace ComInterop {
    internal partial class ShellTreeWindow {
        /// <summary>
        /// Selects the item of pidl (null: the desktop): the chain inserted for the former selection
        /// goes, and the levels of pidl below the deepest listed item that holds it are inserted under
        /// that item. False if no listed item holds pidl.
        /// </summary>
        internal unsafe bool SelectPidl(IntPtr pidl) {
            if (this.Handle == IntPtr.Zero) return false;
            this.ClearNodes();
            int depth = ComHelper.GetPidlItemCount(pidl);
            int found = -1, foundDepth = -1;
            int count = this.GetNodeCount();
            for (int index = 0; index < count; index++) {
                BrowserLauncher.ShellItemNode* node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
                if (node->Pidl == (IntPtr)(-1) || node->Pidl == IntPtr.Zero) continue;
                int nodeDepth = ComHelper.GetPidlItemCount(node->Pidl);
                if (nodeDepth > depth || nodeDepth <= foundDepth) continue;
                IntPtr prefix = IntPtr.Zero;
                ComHelper.TruncatePidl(ref prefix, pidl, nodeDepth);
                if ((short)NativeMethods.GetLoWord(this.desktopFolder.CompareIDs(0, prefix, node->Pidl)) == 0) {
                    found = index;
                    foundDepth = nodeDepth;
                }
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(prefix);
            }
            if (found == -1) return false;
            if (foundDepth == depth) {
                this.SetSelectedIndex(found);
                this.nodeCount = found;
                if (!this.suppressRedraw) this.owner.OnPathChanged(pidl);
                this.owner.OnSelectionChanged();
            } else this.AddPathItems(found + 1, foundDepth, pidl);
            return true;
        }

        /// <summary>Selects the item at index, with its ancestor chain; a custom item is selected alone.</summary>
        internal unsafe void SelectIndex(int index) {
            BrowserLauncher.ShellItemNode* node = (BrowserLauncher.ShellItemNode*)this.GetNodeHandle(index);
            if (node->Pidl == (IntPtr)(-1)) {
                this.SetSelectedIndex(index);
                this.owner.OnSelectionChanged();
                return;
            }
            IntPtr pidl = ComHelper.ClonePidl(node->Pidl);
            this.SelectPidl(pidl);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pidl);
        }

        protected override unsafe void WndProc(ref System.Windows.Forms.Message m) {
            switch (m.Msg) {
                case 0x4400: // shell change notice: wParam holds the two PIDLs, lParam the event
                    NativeRange range = *(NativeRange*)m.WParam;
                    switch ((int)m.LParam) {
                        case 0x1: case 0x20000: this.HandleRename(ref range); break; // RENAMEITEM, RENAMEFOLDER
                        case 0x2000: this.HandleItemUpdate(ref range); break; // UPDATEITEM
                        case 0x1000: this.HandleDirectoryUpdate(ref range); break; // UPDATEDIR
                        case 0x8: this.HandleDriveAdd(ref range); break; // MKDIR: a new item of the desktop
                        case 0x20: case 0x100: this.HandleMediaInsert(ref range); break; // MEDIAINSERTED, DRIVEADD: a drive, in order
                        case 0x10: case 0x40: case 0x80: this.HandleItemDelete(ref range); break; // RMDIR, MEDIAREMOVED, DRIVEREMOVED
                    }
                    return;
                case 0x2111: // the combo box's own notifications (reflected WM_COMMAND)
                    switch (NativeMethods.GetHiWord(m.WParam)) {
                        case 7: this.owner.OnListDropDown(); break; // CBN_DROPDOWN
                        case 8: this.owner.OnListClosed(); break; // CBN_CLOSEUP
                        case 9: // CBN_SELENDOK: an item picked from the list
                            this.SelectIndex(this.GetSelectedIndex());
                            this.owner.OnItemSelected();
                            break;
                    }
                    return;
                case 0x204E: // reflected WM_NOTIFY: the edit child's text ended with Enter (CBEN_ENDEDIT)
                    int code = *(int*)((byte*)m.LParam + 2 * IntPtr.Size);
                    if (code == -805 || code == -806) {
                        byte* text = (byte*)m.LParam + 3 * IntPtr.Size + 8;
                        // A path that is not there: the selected item's text is put back, with no notification.
                        if (*(int*)(text + NativeMethods.MaxPathBytes) == 2/*CBENF_RETURN*/ && !this.SelectPath((IntPtr)text))
                            this.SetSelectedIndex(this.GetSelectedIndex());
                    }
                    return;
                case 0x83: // WM_NCCALCSIZE: the client area is the whole window (Mono computes it only for a Control)
                    return;
            }
            base.WndProc(ref m);
        }
    }
}
