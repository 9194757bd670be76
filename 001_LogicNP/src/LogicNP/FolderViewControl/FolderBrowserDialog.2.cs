/*
 * Configures the single FolderBrowserWindow it owns and shows it modally. Most settings are kept
 * in fields and applied to the folder view only inside ShowDialog. Description, Caption and
 * ShowNewFolderButton write to the window at once. After the dialog closes, SelectedPath reports
 * the window's last selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LogicNP.FolderViewControl;
using App;

namespace LogicNP.FolderViewControl {
	public class FolderBrowserDialog {
		private PIDL rootPIDL;
		private string selectedNode;
		private Environment.SpecialFolder rootFolder = System.Environment.SpecialFolder.Desktop;
		private string rootFolderPath;
		private FolderBrowserWindow form = new FolderBrowserWindow();
		private bool showNewFolderButton = true;
		private bool formShown;

		public FolderBrowserDialog() {
		}

		#region Custom properties
		public FolderViewWPF FolderView {
			get {
				return form.FolderView;
			}
		}
		public System.Windows.Window FolderBrowserDialogForm {
			get {
				return form;
			}
		}
		public PIDL RootFolderPIDL {
			get {
				return rootPIDL;
			}
			set {
				rootPIDL = value;
			}
		}
		public bool ShowNewFolderButton {
			get {
				return showNewFolderButton;
			}
			set {
				showNewFolderButton = value;
				form.newFolderButton.Visibility =
					(value == false ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible);
			}
		}
		#endregion

		#region Shadow properties
		public string Description {
			get {
				return form.descriptionText.Text;
			}
			set {
				form.descriptionText.Text = value;
			}
		}
		public string Caption {
			get {
				return form.Title;
			}
			set {
				form.Title = value;
			}
		}
		public string SelectedPath {
			get {
				return form.selectedPath;
			}
			set {
				// The value set here is used only as the initial selection in ShowDialog, while
				// the getter reads the window's last selection.
				selectedNode = value;
			}
		}
		public Environment.SpecialFolder RootFolder {
			get {
				return rootFolder;
			}
			set {
				if (rootFolder != value) rootFolder = value;
			}
		}
		public string RootFolderPath {
			get {
				return rootFolderPath;
			}
			set {
				rootFolderPath = value;
			}
		}

		public bool? ShowDialog(System.Windows.Window owner) {
			if (formShown) {
				// A closed window cannot be shown again, so a fresh one takes over its texts.
				FolderBrowserWindow previous = form;
				form = new FolderBrowserWindow();
				form.descriptionText.Text = previous.descriptionText.Text;
				form.Title = previous.Title;
			}
			formShown = true;
			IntPtr handle = form.folderView.Handle;
			// Root precedence is an explicit PIDL, then a non-empty path, then a special folder
			// other than Desktop; Desktop leaves the view's root unchanged.
			if (rootPIDL != null)
				form.folderView.RootPIDL = rootPIDL;
			else if (rootFolderPath != null && rootFolderPath.Length > 0)
				form.folderView.RootFolder = RootFolderPath;
			else if (rootFolder != System.Environment.SpecialFolder.Desktop)
				form.folderView.SetSpecialFolderAsRoot((SpecialFolders) rootFolder);
			// The folder view rebuilds its tree from the root when it is loaded, so the folder is
			// selected after that.
			if (selectedNode != null) if (selectedNode.Length > 0) {
				form.folderView.Loaded += delegate { form.folderView.SelectNode(
                    this.selectedNode, true); };
			}
			form.newFolderButton.Visibility = showNewFolderButton ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
			// With the markup's 320 by 400 size, the window can grow but never shrink below that
			// size.
			form.MinHeight = form.Height;
			form.MinWidth = form.Width;
			form.Icon = null;
			form.Owner = owner;
			return form.ShowDialog();
		}

		/// <summary>
		/// The root PIDL and root path keep their values.
		/// </summary>
		public void Reset() {
			rootFolder = Environment.SpecialFolder.Desktop;
			Description = string.Empty;
			SelectedPath = string.Empty;
			ShowNewFolderButton = true;
		}
		#endregion
	}
}
