using System;
using System.Drawing;
using System.Windows.Forms;

namespace LogicNP.FolderViewControl {
	/// <summary>
	/// Summary description for FolderBrowserDialogForm.
	/// </summary>
	public class FolderBrowserDialogForm : System.Windows.Forms.Form {
		public System.Windows.Forms.Button btnCancel;
		public System.Windows.Forms.Button btnOK;
		public System.Windows.Forms.Button btnMakeNewFolder;
		public System.Windows.Forms.Label lblDescription;

		private System.ComponentModel.Container components = null;
		
		internal string selectedPath = null;
		internal FolderView folderViewControl = new FolderView();

		public FolderBrowserDialogForm() {
			InitializeComponent();

			Controls.Add(folderViewControl); 
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing )
				if (components != null) 
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnMakeNewFolder = new System.Windows.Forms.Button();
			this.lblDescription = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(320, 320);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "&Cancel";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(232, 320);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 24);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			// 
			// btnMakeNewFolder
			// 
			this.btnMakeNewFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnMakeNewFolder.Location = new System.Drawing.Point(8, 320);
			this.btnMakeNewFolder.Name = "btnMakeNewFolder";
			this.btnMakeNewFolder.Size = new System.Drawing.Size(120, 24);
			this.btnMakeNewFolder.TabIndex = 2;
			this.btnMakeNewFolder.Text = "Make &New Folder";
			
			this.btnMakeNewFolder.Click += new System.EventHandler(this.btnMakeNewFolder_Click);


			// 
			// lblDescription
			// 
			this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lblDescription.Location = new System.Drawing.Point(8, 8);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(392, 24);
			this.lblDescription.TabIndex = 3;
			// 
			// FolderBrowserDialogForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(408, 350);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.lblDescription,
																		   this.btnMakeNewFolder,
																		   this.btnOK,
																		   this.btnCancel});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(350, 300);
			this.Name = "FolderBrowserDialogForm";
			this.ShowInTaskbar = false;
			this.Text = "Browse For Folder";

			this.Resize += new System.EventHandler(this.FolderBrowserDialogForm_Resize);
			this.Load += new System.EventHandler(this.FolderBrowserDialogForm_Load);

			this.ResumeLayout(false);
		}
		#endregion

		private void FolderBrowserDialogForm_Resize(object sender, System.EventArgs e) {
			// Fills the space between the description label and the OK button, with 5 pixels of
			// margin above and below.
			folderViewControl.Location = new Point(lblDescription.Left, lblDescription.Bottom+5);
			folderViewControl.Size = new Size(lblDescription.Width, btnOK.Top-5-folderViewControl.Top);
		}

		private void FolderBrowserDialogForm_Load(object sender, System.EventArgs e) {
			// Runs the layout once on load, because Resize may not have fired before the form
			// first appears.
			FolderBrowserDialogForm_Resize(null, null);
			folderViewControl.AfterSelect += new AfterSelectHandler(_fileView_AfterSelect);

		}

		private void btnMakeNewFolder_Click(object sender, System.EventArgs e) {
			// Throws if no node is selected, because SelectedNode is then null.
			FOVTreeNode node = folderViewControl.SelectedNode.CreateNewFolder(string.Empty, true);
		}

		public FolderView FolderView { get { return folderViewControl; } }

		private void _fileView_AfterSelect(object sender, FolderViewEventArgs e) {
			// Stores the path of every node that gets selected, so it holds the last selection
			// made.
			selectedPath = e.Node.Path;
		}


	}
}
