/*
 * Shows a fixed-size, always-on-top dialog with a bold header row, a bordered message area that
 * stretches with the form, and four caption-and-link pairs in two bottom-anchored columns. Each
 * visible text and control name comes from StringTable.ReadPackedString, and each link click hands
 * a table string to Helper.OpenURL.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace App
{
    internal class AboutForm : Form
    {
        private Label productLabel;
        private Label copyrightLabel;
        private Label messageLabel;
        private Label websiteLabel;
        private Label forumLabel;
        private Label licenseLabel;
        private Label sourceLabel;
        private LinkLabel websiteLink;
        private LinkLabel sourceLink;
        private LinkLabel licenseLink;
        private LinkLabel forumLink;
        private System.ComponentModel.Container components;

        public AboutForm()
        {
            InitializeComponent();
        }
        internal AboutForm(string message)
        {
            InitializeComponent();
            messageLabel.Text = message;
            copyrightLabel.Text = StringTable.ReadPackedString(2185);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }
        void InitializeComponent()
        {
            productLabel = new Label();
            copyrightLabel = new Label();
            messageLabel = new Label();
            websiteLabel = new Label();
            forumLabel = new Label();
            licenseLabel = new Label();
            sourceLabel = new Label();
            websiteLink = new LinkLabel();
            sourceLink = new LinkLabel();
            licenseLink = new LinkLabel();
            forumLink = new LinkLabel();
            this.SuspendLayout();
            productLabel.Font = new System.Drawing.Font(StringTable.ReadPackedString(1367), 7.8f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            productLabel.Location = new System.Drawing.Point(12, 12);
            productLabel.Name = StringTable.ReadPackedString(1408);
            productLabel.Size = new System.Drawing.Size(344, 32);
            productLabel.TabIndex = 0;
            productLabel.Text = StringTable.ReadPackedString(1421);
            copyrightLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            copyrightLabel.Font = new System.Drawing.Font(StringTable.ReadPackedString(1367), 7.8f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            copyrightLabel.Location = new System.Drawing.Point(342, 12);
            copyrightLabel.Name = StringTable.ReadPackedString(1486);
            copyrightLabel.Size = new System.Drawing.Size(210, 32);
            copyrightLabel.TabIndex = 0;
            copyrightLabel.Text = StringTable.ReadPackedString(1509);
            copyrightLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            messageLabel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            messageLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            messageLabel.Location = new System.Drawing.Point(14, 44);
            messageLabel.Name = StringTable.ReadPackedString(1528);
            messageLabel.Size = new System.Drawing.Size(538, 118);
            messageLabel.TabIndex = 1;
            messageLabel.Text = StringTable.ReadPackedString(1549);
            websiteLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            websiteLabel.Location = new System.Drawing.Point(42, 162);
            websiteLabel.Name = StringTable.ReadPackedString(1562);
            websiteLabel.Size = new System.Drawing.Size(246, 28);
            websiteLabel.TabIndex = 0;
            websiteLabel.Text = StringTable.ReadPackedString(1575);
            websiteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            forumLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            forumLabel.Location = new System.Drawing.Point(42, 237);
            forumLabel.Name = StringTable.ReadPackedString(1596);
            forumLabel.Size = new System.Drawing.Size(246, 28);
            forumLabel.TabIndex = 0;
            forumLabel.Text = StringTable.ReadPackedString(1609);
            forumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            licenseLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            licenseLabel.Location = new System.Drawing.Point(269, 237);
            licenseLabel.Name = StringTable.ReadPackedString(1656);
            licenseLabel.Size = new System.Drawing.Size(246, 28);
            licenseLabel.TabIndex = 0;
            licenseLabel.Text = StringTable.ReadPackedString(1669);
            licenseLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            sourceLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            sourceLabel.Location = new System.Drawing.Point(269, 162);
            sourceLabel.Name = StringTable.ReadPackedString(1692);
            sourceLabel.Size = new System.Drawing.Size(246, 28);
            sourceLabel.TabIndex = 0;
            sourceLabel.Text = StringTable.ReadPackedString(1705);
            sourceLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            websiteLink.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            websiteLink.Location = new System.Drawing.Point(42, 190);
            websiteLink.Name = StringTable.ReadPackedString(1742);
            websiteLink.Size = new System.Drawing.Size(246, 26);
            websiteLink.TabIndex = 2;
            websiteLink.TabStop = true;
            websiteLink.Text = StringTable.ReadPackedString(1763);
            websiteLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            websiteLink.LinkClicked += new LinkLabelLinkClickedEventHandler(websiteLink_LinkClicked);
            sourceLink.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            sourceLink.Location = new System.Drawing.Point(269, 190);
            sourceLink.Name = StringTable.ReadPackedString(1806);
            sourceLink.Size = new System.Drawing.Size(246, 26);
            sourceLink.TabIndex = 2;
            sourceLink.TabStop = true;
            sourceLink.Text = StringTable.ReadPackedString(1043);
            sourceLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            sourceLink.LinkClicked += new LinkLabelLinkClickedEventHandler(sourceLink_LinkClicked);
            licenseLink.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            licenseLink.Location = new System.Drawing.Point(269, 265);
            licenseLink.Name = StringTable.ReadPackedString(1827);
            licenseLink.Size = new System.Drawing.Size(246, 26);
            licenseLink.TabIndex = 2;
            licenseLink.TabStop = true;
            licenseLink.Text = StringTable.ReadPackedString(1850);
            licenseLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            licenseLink.LinkClicked += new LinkLabelLinkClickedEventHandler(licenseLink_LinkClicked);
            forumLink.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            forumLink.Location = new System.Drawing.Point(42, 265);
            forumLink.Name = StringTable.ReadPackedString(1919);
            forumLink.Size = new System.Drawing.Size(246, 25);
            forumLink.TabIndex = 2;
            forumLink.TabStop = true;
            forumLink.Text = StringTable.ReadPackedString(1942);
            forumLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            forumLink.LinkClicked += new LinkLabelLinkClickedEventHandler(forumLink_LinkClicked);
            AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            ClientSize = new System.Drawing.Size(570, 304);
            Controls.Add(forumLink);
            Controls.Add(licenseLink);
            Controls.Add(sourceLink);
            Controls.Add(websiteLink);
            Controls.Add(messageLabel);
            Controls.Add(sourceLabel);
            Controls.Add(licenseLabel);
            Controls.Add(forumLabel);
            Controls.Add(websiteLabel);
            Controls.Add(copyrightLabel);
            Controls.Add(productLabel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Name = StringTable.ReadPackedString(2005);
            Text = StringTable.ReadPackedString(2022);
            TopMost = true;
            Load += new EventHandler(AboutForm_Load);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Runs when the form is first shown, so this header and title replace the ones set in
        /// InitializeComponent, whichever constructor was used.
        /// </summary>
        void AboutForm_Load(object sender, EventArgs e)
        {
            productLabel.Text = StringTable.ReadPackedString(2071);
            this.Text = StringTable.ReadPackedString(2144);
        }
        void websiteLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LogicNP.FolderViewControl.Helper.OpenURL(StringTable.ReadPackedString(1763));
        }
        void sourceLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LogicNP.FolderViewControl.Helper.OpenURL(StringTable.ReadPackedString(1043));
        }
        /// <summary>
        /// Opens entry 1178, which differs from entry 1942 used as this link's text; the other
        /// three handlers open the same entry their link displays.
        /// </summary>
        void forumLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LogicNP.FolderViewControl.Helper.OpenURL(StringTable.ReadPackedString(1178));
        }
        void licenseLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LogicNP.FolderViewControl.Helper.OpenURL(StringTable.ReadPackedString(1850));
        }
    }
}
