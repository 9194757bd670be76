/*
 * Part of a tree-view control that wraps a native window through message calls. It caches the item
 * height, counts items by walking the native tree, and exposes a thread-safe event accessor and
 * several static handlers that open dialogs or shell locations. The handlers are shaped as
 * EventHandler so they can be attached to menu items. ItemHeight and VisibleItemCount work before
 * the handle exists by falling back to cached or default values, while OnVisibleChanged touches
 * Handle directly.
 */
using System;
namespace App
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    internal partial class FolderBrowserControl : Control
    {
        /// <summary>
        /// A cached value of -1 means no height has been fixed, so the getter asks the live control
        /// or falls back to a default.
        /// </summary>
        public int ItemHeight
        {
            get
            {
                if ((this.cachedItemHeight != (-1)))
                {
                    return this.cachedItemHeight;
                }
                if (this.IsHandleCreated)
                {
                    return ((int)(NativeMethods.SendMessage(this.Handle, 4380, System.IntPtr.Zero, System.IntPtr.Zero)));
                }
                // With no handle and no cached height, the default is FontHeight plus 3; for
                // example, a 13-pixel font gives 16.
                return (this.FontHeight + 3);
            }
            set
            {
                if ((this.cachedItemHeight != value))
                {
                    // The value is cached before the handle check, so a height set before the
                    // window exists is kept and returned by the getter until the handle is
                    // created.
                    this.cachedItemHeight = value;
                    if (this.IsHandleCreated)
                    {
                        System.IntPtr result = NativeMethods.SendMessage(this.Handle, 4379, ((System.IntPtr)(value)), System.IntPtr.Zero);
                        // After a real height is sent, the cache is refreshed with the height the
                        // control reports, so later reads return what the control applied. When -1
                        // is set, the cache stays at -1 and every read queries the control.
                        if ((this.cachedItemHeight != (-1)))
                        {
                            this.cachedItemHeight = ((int)(NativeMethods.SendMessage(this.Handle, 4380, System.IntPtr.Zero, System.IntPtr.Zero)));
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        public System.Collections.IEnumerable Nodes
        {
            get
            {
                // A new enumerator is built on each read, so each enumeration starts fresh.
                return new CheckedNodeEnumerator(this);
            }
        }

        /// <summary>
        /// Add and remove use a compare-and-swap loop: a new combined delegate is built from the
        /// current one and stored only if the field has not changed in the meantime. If it has
        /// changed, the loop retries with the newer delegate, so concurrent subscribers are not
        /// lost.
        /// </summary>
        public event System.EventHandler AfterSelect2
        {
            add
            {
                System.EventHandler current = this.afterSelectHandler2;
                System.EventHandler obj;
                do
                {
                    obj = current;
                    System.EventHandler value2 = ((System.EventHandler)(System.Delegate.Combine(obj, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.afterSelectHandler2, value2, obj);
                } while ((((object)(current)) != ((object)(obj))));
            }
            remove
            {
                System.EventHandler current = this.afterSelectHandler2;
                System.EventHandler obj;
                do
                {
                    obj = current;
                    System.EventHandler value2 = ((System.EventHandler)(System.Delegate.Remove(obj, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.afterSelectHandler2, value2, obj);
                } while ((((object)(current)) != ((object)(obj))));
            }
        }

        /// <summary>
        /// Counts the node itself plus, when its state has bit 32 set, all of its children counted
        /// the same way. For example, a node with bit 32 set and two children without it gives 1 +
        /// 1 + 1 = 3. The recursion depth follows the depth of the tree.
        /// </summary>
        internal int CountVisibleItems(System.IntPtr node)
        {
            int imgCount = 1;
            int lresult = this.GetItemState(node, 32);
            if ((lresult & 32) != 0)
            {
                System.IntPtr ptr1 = this.GetFirstChild(node);
                // A zero pointer ends the sibling chain.
                while (ptr1 != System.IntPtr.Zero)
                {
                    imgCount += this.CountVisibleItems(ptr1);
                    ptr1 = this.GetNextSibling(ptr1);
                }
            }
            return imgCount;
        }

        [Browsable(false)]
        public int VisibleItemCount
        {
            get
            {
                // Without a window there is no native tree to walk, so zero is returned.
                if (!this.IsHandleCreated)
                {
                    return 0;
                }
                // The walk starts at the root item and covers only that item and its descendants.
                return this.CountVisibleItems(this.GetRootItem());
            }
        }

        public System.Drawing.Size GetContentSize()
        {
            int width = 0;
            int height = 0;
            // The returned status is not checked, so a failed call yields a 0 by 0 size.
            int bRes = NativeMethods.ImageListGetIconSize(this.MenuHandle, ref width, ref height);
            return new System.Drawing.Size(width, height);
        }

        [Description("Gets/Sets whether synchronization between FolderView, FileView and ShComboBox uses fast-mode(uses SelectNode method overload method with 'fastmode' parameter"), Category("FolderView Properties"), DefaultValue(typeof(bool), "true")]
        public bool FastModeSync
        {
            get
            {
                return this.showRoot;
            }
            set
            {
                this.showRoot = value;
            }
        }

        [DefaultValue(typeof(bool), "false"), Category("FolderView Properties"), Description("Gets/Sets whether a drop on the background (below last node) is allowed")]
        public bool AllowBackgroundDrop
        {
            get
            {
                return this.allowBackgroundDrop;
            }
            set
            {
                this.allowBackgroundDrop = value;
            }
        }

        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            try
            {
                // Reading Handle creates the window if it does not exist yet. Style bit 128 is set
                // and then cleared again, and any exception is swallowed so a visibility change
                // never throws.
                int lStyle = ((int)(NativeMethods.GetWindowLongAuto(this.Handle, -16)));
                NativeMethods.SetWindowLongAuto(this.Handle, -16, ((System.IntPtr)((lStyle | 128))));
                System.IntPtr previousStyle = NativeMethods.SetWindowLongAuto(this.Handle, -16, ((System.IntPtr)((lStyle & (~128)))));
            }
            catch
            {
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void ShowInfoDialog(object sender, System.EventArgs e)
        {
            // The dialog text comes from the packed string table by index. The using block
            // disposes the form after the modal dialog closes.
            using (AboutForm form = new AboutForm(StringTable.ReadPackedString(57)))
            {
                form.ShowDialog();
            }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void ShowOptionsDialog(object sender, System.EventArgs e)
        {
            KeyEntryDialog dialog = new KeyEntryDialog();
            DialogResult result = dialog.ShowDialog();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenLink(object sender, System.EventArgs e)
        {
            PidlHelper.OpenInExplorer(StringTable.ReadPackedString(1043));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenCurrentFolder(object sender, System.EventArgs e)
        {
            string path = PidlHelper.ReadUserSetting();
            // A missing or empty setting makes the handler do nothing rather than open a path
            // built from an empty base.
            if (path == null || path == String.Empty)
                return;

            path = System.IO.Path.Combine(path, StringTable.ReadPackedString(6534));
            PidlHelper.OpenWithShell(path);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenDataFolder(object sender, System.EventArgs e)
        {
            string subject = PidlHelper.ReadUserSetting();
            if (subject == null || subject == String.Empty)
                return;

            // Same pattern as OpenCurrentFolder, but with a different packed sub-path appended.
            subject = System.IO.Path.Combine(subject, StringTable.ReadPackedString(1163));
            PidlHelper.OpenWithShell(subject);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OpenSupportLink(object sender, System.EventArgs e)
        {
            PidlHelper.OpenInExplorer(StringTable.ReadPackedString(1178));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RefreshNodes()
        {
            // Rebuilds the nodes by running the full initialization again.
            Initialize();
        }

        internal bool CheckShellInterface()
        {
            // The probe runs once per control, and the result is cached in
            // shellInterfaceAvailable.
            if (!this.shellInterfaceChecked)
            {
                try
                {
                    System.IntPtr shellFolder = System.IntPtr.Zero;
                    int result = NativeMethods.CoCreateInstance(ref NativeMethods.GuidIDropSource, NativeMethods.ZeroPointer, 1, ref NativeMethods.GuidIDataObject, ref shellFolder);
                    if ((shellFolder != System.IntPtr.Zero))
                    {
                        // The created instance is used only as a probe and is released right away.
                        int refCount = Marshal.Release(shellFolder);
                        this.shellInterfaceAvailable = true;
                    }
                    else
                    {
                        this.shellInterfaceAvailable = false;
                    }
                }
                catch
                {
                }
                // The control is marked as checked even when the call threw. In that case the
                // availability flag keeps its earlier value.
                this.shellInterfaceChecked = true;
            }
            return shellInterfaceAvailable;
        }
    }
}
