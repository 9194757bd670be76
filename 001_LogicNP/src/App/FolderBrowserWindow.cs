/*
 * Hosts the folder view in a modal window and records the path of each selected node for the
 * caller. On load it places the view between the description and the buttons, sets the icon and
 * hooks selection.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using LogicNP.FolderViewControl;

namespace App {
	internal partial class FolderBrowserWindow : Window {
		internal string selectedPath;
		internal FolderViewWPF folderView = new FolderViewWPF();

		internal FolderBrowserWindow() {
			this.InitializeComponent();
			// Attached before ShowDialog preselects a folder, so the preselection is recorded too.
			folderView.AfterSelect += new AfterSelectHandler(folderView_AfterSelect);
		}

		#region Internal Methods
		void btnMakeNewFolder_Click(object sender, RoutedEventArgs e) {
            FOVTreeNode node = folderView.SelectedNode.CreateNewFolder(String.Empty, true);
		}

		void Window_Loaded(object sender, RoutedEventArgs e) {
			// remove minimize and maximize boxes
			WindowStyleHelper.RemoveMinimizeMaximizeBoxes(this);

			// add folder view to window
			this.gridLayout.Children.Add(folderView);

			// size and position the folder view
			folderView.VerticalAlignment = VerticalAlignment.Stretch;
			folderView.HorizontalAlignment = HorizontalAlignment.Stretch;
			// Top margin clears the description (10 + 40 + 10 = 60), and bottom margin clears the
			// buttons (10 + 23 + 10 = 43).
			folderView.Margin = new Thickness(10, descriptionText.Margin.Top + descriptionText.Height + 10, 10, newFolderButton.Margin.Bottom + newFolderButton.Height + 10);

			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			try {
				// Saves the system directory's small shell icon to memory and decodes it; any
				// failure is ignored and the icon stays as it was.
				folderView.Utilities.GetShellIconFromPath(System.Environment.SystemDirectory, LogicNP.FolderViewControl.ShellIconTypes.Small).Save(ms);
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				this.Icon = BitmapFrame.Create(ms);
			} catch {
			}
		}

		void folderView_AfterSelect(object sender, FolderViewEventArgs e) {
			// Runs on every selection, so the field holds the last selected path whichever button
			// closes the window.
			this.selectedPath = e.Node.Path;
		}

		public FolderViewWPF FolderView {
			get {
				return folderView;
			}
		}
		#endregion

		void btnCancel_Click(object sender, RoutedEventArgs e) {
			// The markup wires this handler to the OK button, so OK closes with true.
			this.DialogResult = true;
		}

		void button1_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = false;
		}
	}
}
