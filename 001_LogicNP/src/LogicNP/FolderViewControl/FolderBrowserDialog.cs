/*
 * Wraps one reusable window that holds a folder view, and exposes it as a configurable dialog.
 * Some properties go straight to the window's controls, while the root and preselected path are
 * only stored until ShowDialog applies them to the folder view and shows the window modally. A
 * separate extension method strips a window's minimize and maximize style bits through Win32
 * calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace LogicNP.FolderViewControl.WPF {
	public class FolderBrowserDialog {
        private PIDL rootFolderPIDL;
        private string selectedPath;
        private Environment.SpecialFolder rootFolder;
        private string rootFolderPath;
        /// <summary>
        /// The window is built together with this object, so the forwarding properties work before
        /// ShowDialog is called.
        /// </summary>
        private Window2 form = new Window2();
        private bool showNewFolderButton = true;
        private bool formShown;

        public FolderViewWPF FolderView {
            get { return form.folderView; }
        }

        public Window FolderBrowserDialogForm {
            get { return form; }
        } 

        public PIDL RootFolderPIDL {
            get { return rootFolderPIDL; }
            set { rootFolderPIDL = value; }
        }

        public bool ShowNewFolderButton {
            get { return showNewFolderButton; }
            set {
                showNewFolderButton = value;
                form.btnMakeNewFolder.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public string Description {
            get { return form.lblDescription.Text; }
            set { form.lblDescription.Text = value; }
        }

        public string Caption {
            get { return form.Title; }
            set { form.Title = value; }
        }

        /// <summary>
        /// The getter reads the window's own result, but the setter only stores the path that
        /// ShowDialog preselects.
        /// </summary>
        public string SelectedPath {
            get { return form.selectedPath; }
            set { selectedPath = value; }
        }

        public Environment.SpecialFolder RootFolder {
            get { return rootFolder; }
            set {
                if (rootFolder == value)
                    return;

                rootFolder = value;
            }
        }

        public string RootFolderPath {
            get { return rootFolderPath; }
            set { rootFolderPath = value; }
        }

        public bool? ShowDialog(Window owner) {
            // A closed window cannot be shown again, so a fresh one carries over the caption and description.
            if (formShown) {
                Window2 previous = form;
                form = new Window2();
                form.Title = previous.Title;
                form.lblDescription.Text = previous.lblDescription.Text;
            }
            formShown = true;

            IntPtr handle = form.folderView.Handle;

            // Precedence is PIDL, then non-empty path, then special folder. Desktop is 0 in
            // Environment.SpecialFolder, so Desktop leaves the view's root unchanged, and any
            // other value is cast to SpecialFolders by number.
            if (rootFolderPIDL != null)
                form.folderView.RootPIDL = rootFolderPIDL;
            else if (rootFolderPath != null && rootFolderPath.Length > 0)
                form.folderView.RootFolder = RootFolderPath;
            else if (rootFolder != 0)
                form.folderView.SetSpecialFolderAsRoot((SpecialFolders)rootFolder);

            // The selection is applied after the root has been set, and a null or empty path is
            // skipped. The folder view rebuilds its tree from the root when it is loaded, so the
            // folder is selected after that.
            if (selectedPath != null && selectedPath.Length > 0)
                form.folderView.Loaded += delegate { form.folderView.SelectNode(selectedPath, true); };

            form.btnMakeNewFolder.Visibility = showNewFolderButton ? Visibility.Visible : Visibility.Hidden;

            // Pinning the current size as the minimum lets the user enlarge the dialog but not
            // shrink it below its initial layout.
            form.MinHeight = form.Height;
            form.MinWidth = form.Width;

            form.Icon = null;
            form.Owner = owner;

            return form.ShowDialog();
        }

        /// <summary>
        /// RootFolderPIDL and RootFolderPath are not cleared, so after Reset they still take
        /// precedence over the Desktop root.
        /// </summary>
        public void Reset() {
            rootFolder = Environment.SpecialFolder.Desktop;
            Description = String.Empty;
            SelectedPath = String.Empty;
            ShowNewFolderButton = true;
        }
	}

    internal static class WindowExtensions {
        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hwnd, int index);

        /// <summary>
        /// The window needs a created HWND; before that, WindowInteropHelper.Handle is zero. For
        /// example, a style of 0x00CF0000 becomes 0x00CC0000 once both box bits are cleared.
        /// </summary>
        internal static void HideMinimizeAndMaximizeButtons(this Window window) {
            const int GWL_STYLE = -16;
            const long WS_MINIMIZEBOX = 0x00020000L;
            const long WS_MAXIMIZEBOX = 0x00010000L;

            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);

            SetWindowLong(hwnd, GWL_STYLE, (int)(value & ~WS_MINIMIZEBOX & ~WS_MAXIMIZEBOX));
        }
    }
}
