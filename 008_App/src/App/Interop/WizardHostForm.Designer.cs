using LogicNP.ShellObjects;

namespace App.Interop {

    partial class WizardHostForm {
        private System.Windows.Forms.ListView m_List;
        private System.Windows.Forms.ColumnHeader m_ColPageIndex;
        private System.Windows.Forms.ColumnHeader m_ColTitle;
        private System.Windows.Forms.ColumnHeader m_ColType;
        private System.Windows.Forms.Button AddButton;
        private System.Windows.Forms.Button buttonMoveDown;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonMoveUp;
        private System.Windows.Forms.Button HelpButton;
        private System.Windows.Forms.ContextMenu contextMenuPageBehavior;
        private System.Windows.Forms.MenuItem menuItemWelcomePage;
        private System.Windows.Forms.MenuItem menuItemInnerPage;
        private System.Windows.Forms.MenuItem menuItemFinishPage;
        private System.Windows.Forms.Panel m_Right;
        private System.Windows.Forms.Panel m_Left;
        private System.ComponentModel.Container components;
        internal Wizard wizard;
        private PropertyInspector pagePropertyGrid;

        private void InitializeComponent() {
            m_List = new System.Windows.Forms.ListView();
            m_ColPageIndex = new System.Windows.Forms.ColumnHeader();
            m_ColTitle = new System.Windows.Forms.ColumnHeader();
            m_ColType = new System.Windows.Forms.ColumnHeader();
            AddButton = new System.Windows.Forms.Button();
            buttonMoveDown = new System.Windows.Forms.Button();
            buttonRemove = new System.Windows.Forms.Button();
            buttonMoveUp = new System.Windows.Forms.Button();
            HelpButton = new System.Windows.Forms.Button();
            contextMenuPageBehavior = new System.Windows.Forms.ContextMenu();
            menuItemWelcomePage = new System.Windows.Forms.MenuItem();
            menuItemInnerPage = new System.Windows.Forms.MenuItem();
            menuItemFinishPage = new System.Windows.Forms.MenuItem();
            m_Right = new System.Windows.Forms.Panel();
            m_Left = new System.Windows.Forms.Panel();
            m_Left.SuspendLayout();
            this.SuspendLayout();

            this.m_List.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            m_ColPageIndex,
            m_ColTitle,
            m_ColType});
            this.m_List.FullRowSelect = true;
            this.m_List.HideSelection = false;
            this.m_List.Location = new System.Drawing.Point(144, 8);
            this.m_List.MultiSelect = false;
            this.m_List.Name = "m_List";
            this.m_List.Size = new System.Drawing.Size(296, 296);
            this.m_List.TabIndex = 0;
            this.m_List.View = System.Windows.Forms.View.Details;
            this.m_List.ItemActivate += new System.EventHandler(this.OnItemActivate);
            this.m_List.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);

            this.m_ColPageIndex.Text = "I";

            this.m_ColTitle.Text = "Title";
            this.m_ColTitle.Width = 150;

            this.m_ColType.Text = "Type";
            this.m_ColType.Width = 106;

            this.HelpButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.HelpButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.HelpButton.Location = new System.Drawing.Point(8, 274);
            this.HelpButton.Name = "HelpButton";
            this.HelpButton.Size = new System.Drawing.Size(104, 32);
            this.HelpButton.TabIndex = 3;
            this.HelpButton.Text = "Close";
            this.HelpButton.Click += new System.EventHandler(this.OnOk);

            this.AddButton.Location = new System.Drawing.Point(8, 128);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new System.Drawing.Size(104, 32);
            this.AddButton.TabIndex = 6;
            this.AddButton.Text = "Add page...";
            this.AddButton.Click += new System.EventHandler(this.OnButton2);

            this.buttonRemove.Location = new System.Drawing.Point(8, 88);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(104, 32);
            this.buttonRemove.TabIndex = 5;
            this.buttonRemove.Text = "Remove page";
            this.buttonRemove.Click += new System.EventHandler(this.OnRemove);

            this.buttonMoveDown.Location = new System.Drawing.Point(8, 8);
            this.buttonMoveDown.Name = "buttonMoveDown";
            this.buttonMoveDown.Size = new System.Drawing.Size(104, 32);
            this.buttonMoveDown.TabIndex = 4;
            this.buttonMoveDown.Text = "Move page up";
            this.buttonMoveDown.Click += new System.EventHandler(this.OnMoveDown);

            this.buttonMoveUp.Location = new System.Drawing.Point(8, 48);
            this.buttonMoveUp.Name = "buttonMoveUp";
            this.buttonMoveUp.Size = new System.Drawing.Size(104, 32);
            this.buttonMoveUp.TabIndex = 4;
            this.buttonMoveUp.Text = "Move page down";
            this.buttonMoveUp.Click += new System.EventHandler(this.OnMoveUp);

            this.contextMenuPageBehavior.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemWelcomePage,
            this.menuItemInnerPage,
            this.menuItemFinishPage});
            this.menuItemWelcomePage.Index = 0;
            this.menuItemWelcomePage.Text = "Insert Welcome Page";
            this.menuItemWelcomePage.Click += new System.EventHandler(this.OnAdd);

            this.menuItemInnerPage.Index = 1;
            this.menuItemInnerPage.Text = "Insert Intermediate/Inner Page";
            this.menuItemInnerPage.Click += new System.EventHandler(this.OnAddInnerPage);

            this.menuItemFinishPage.Index = 2;
            this.menuItemFinishPage.Text = "Insert Finish Page";
            this.menuItemFinishPage.Click += new System.EventHandler(this.OnAddFinishPage);

            this.m_Right.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_Right.Location = new System.Drawing.Point(456, 0);
            this.m_Right.Name = "m_Right";
            this.m_Right.Size = new System.Drawing.Size(400, 314);
            this.m_Right.TabIndex = 7;

            this.m_Left.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.AddButton,
            this.buttonMoveUp,
            this.HelpButton,
            this.buttonMoveDown,
            this.buttonRemove});
            this.m_Left.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_Left.Name = "m_Left";
            this.m_Left.Size = new System.Drawing.Size(120, 314);
            this.m_Left.TabIndex = 8;

            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(856, 314);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.m_Left,
            this.m_Right,
            this.m_List});
            this.Name = "WizardDesignForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Wizard Properties Design";
            this.Resize += new System.EventHandler(this.OnResizeDialog);
            this.Load += new System.EventHandler(this.OnLoadDialog);
            m_Left.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
