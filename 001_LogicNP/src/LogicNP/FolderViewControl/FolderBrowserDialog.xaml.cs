/*
 * Folder-picking WPF window. The FolderViewWPF tree is created as a field and added to the grid on
 * Loaded; its margins leave room for the description text above and the buttons below.
 * selectedPath follows the AfterSelect event. The button labelled OK (btnCancel) closes with
 * DialogResult true, and Cancel (button1) with false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace LogicNP.FolderViewControl.WPF {
	/// <summary>
	/// Interaction logic for FolderBrowserDialog.xaml
	/// </summary>
	partial class Window2 : Window {
		internal Window2() {
            InitializeComponent();
			// Attached before ShowDialog preselects a folder, so the preselection is recorded too.
			this.folderView.AfterSelect += new AfterSelectHandler(folderView_AfterSelect);
		}

		/// <summary>
		/// Stays null until an AfterSelect event fires.
		/// </summary>
		internal string selectedPath;

		void btnMakeNewFolder_Click(object sender, RoutedEventArgs e) {
			this.folderView.SelectedNode.CreateNewFolder(String.Empty, true);
		}

		void Window_Loaded(object sender, RoutedEventArgs e) {
			WindowExtensions.HideMinimizeAndMaximizeButtons(this);
			this.mainGrid.Children.Add(folderView);
			folderView.VerticalAlignment = VerticalAlignment.Stretch;
			folderView.HorizontalAlignment = HorizontalAlignment.Stretch;
			// With the layout's values the top margin is 10 + 32 + 10 = 52 and the bottom margin
			// is 10 + 23 + 10 = 43.
			folderView.Margin = new Thickness(10, this.lblDescription.Margin.Top + this.lblDescription.Height + 10, 10, this.btnMakeNewFolder.Margin.Bottom + this.btnMakeNewFolder.Height + 10);
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			// Any failure loading the icon is ignored and the window keeps its default icon.
			try {
				folderView.Utilities.GetShellIconFromPath(
					System.Environment.SystemDirectory,
					ShellIconTypes.Small).Save(ms);
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				this.Icon = BitmapFrame.Create(ms);
			}
			catch { }
		}

		void folderView_AfterSelect(object sender, FolderViewEventArgs e) {
			selectedPath = e.Node.Path;
		}

		internal FolderViewWPF folderView = new FolderViewWPF();

		public FolderViewWPF FolderView {get {return this.folderView;}}

		void btnCancel_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = true;
		}

		private void button1_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = false;
		}
	}
}
