using System;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using LogicNP.FolderViewControl;
using LogicNP.ShComboBoxControl;

namespace Explorer
{
    // The host program: a form that holds the shell combo box above the folder tree and the file
    // list, side by side, and links them through their own link members. It holds no logic of
    // its own.
    public class MainForm : Form
    {
        private readonly FolderView folderView = new FolderView();
        private readonly FileView fileView = new FileView();
        private readonly ComboBoxControl comboBox = new ComboBoxControl();
        private readonly SplitContainer split = new SplitContainer();

        public MainForm()
        {
            Text = "Explorer";
            Width = 900;
            Height = 600;
            split.Dock = DockStyle.Fill;
            folderView.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(folderView);
            fileView.Dock = DockStyle.Fill;
            split.Panel2.Controls.Add(fileView);
            Controls.Add(split);
            comboBox.Dock = DockStyle.Top;
            Controls.Add(comboBox);
            folderView.FileView = fileView;
            fileView.SetFLink(folderView);
            fileView.SetSLink(comboBox);
            folderView.SetSLink(comboBox);
            comboBox.SetFLink(folderView);
        }

        // The tree takes a third of the width once the form is laid out at its size.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            split.SplitterDistance = split.Width / 3;
        }

        [STAThread]
        public static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new MainForm());
        }
    }
}
