/*
 * Modal dialog where the user pastes a registration key. The OK handler strips three fixed
 * substrings from the text, checks the result with KeyValidator, and on success normalizes and
 * saves it, then reports the outcome in a message box. Two link labels open a web address and a
 * contact address through BrowserLauncher. All captions and control names come from StringTable.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace App.Interop
{
    internal class RegistrationForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label instructionsLabel;
        private System.Windows.Forms.Label purchaseTitleLabel;
        private System.Windows.Forms.Label purchaseInfoLabel;
        private System.Windows.Forms.Label websiteCaptionLabel;
        private System.Windows.Forms.Label contactCaptionLabel;
        private System.Windows.Forms.LinkLabel websiteLink;
        private System.Windows.Forms.LinkLabel contactLink;

        private System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Multiline, so a key pasted across several lines is accepted; the OK handler strips
        /// substrings before validating.
        /// </summary>
        private System.Windows.Forms.TextBox keyTextBox;
        private System.Windows.Forms.Button okButton;
        public RegistrationForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.keyTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.titleLabel = new System.Windows.Forms.Label();
            this.instructionsLabel = new System.Windows.Forms.Label();
            this.purchaseTitleLabel = new System.Windows.Forms.Label();
            this.purchaseInfoLabel = new System.Windows.Forms.Label();
            this.websiteCaptionLabel = new System.Windows.Forms.Label();
            this.contactCaptionLabel = new System.Windows.Forms.Label();
            this.websiteLink = new System.Windows.Forms.LinkLabel();
            this.contactLink = new System.Windows.Forms.LinkLabel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // keyTextBox
            // 
            this.keyTextBox.Location = new System.Drawing.Point(14, 102);
            this.keyTextBox.Multiline = true;
            this.keyTextBox.Name = StringTable.Get(4336);
            this.keyTextBox.Size = new System.Drawing.Size(368, 127);
            this.keyTextBox.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(73, 384);
            this.okButton.Name = StringTable.Get(4355);
            this.okButton.Size = new System.Drawing.Size(126, 35);
            this.okButton.TabIndex = 1;
            this.okButton.Text = StringTable.Get(2820);
            this.okButton.Click += new System.EventHandler(this.OnOkClick);
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font(StringTable.Get(337), 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(11, 9);
            this.titleLabel.Name = StringTable.Get(378);
            this.titleLabel.Size = new System.Drawing.Size(371, 28);
            this.titleLabel.TabIndex = 2;
            this.titleLabel.Text = StringTable.Get(4366);
            // 
            // instructionsLabel
            // 
            this.instructionsLabel.Location = new System.Drawing.Point(8, 37);
            this.instructionsLabel.Name = StringTable.Get(2779);
            this.instructionsLabel.Size = new System.Drawing.Size(368, 62);
            this.instructionsLabel.TabIndex = 3;
            this.instructionsLabel.Text = StringTable.Get(4409);
            // 
            // purchaseTitleLabel
            // 
            this.purchaseTitleLabel.Font = new System.Drawing.Font(StringTable.Get(337), 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.purchaseTitleLabel.Location = new System.Drawing.Point(14, 232);
            this.purchaseTitleLabel.Name = StringTable.Get(523);
            this.purchaseTitleLabel.Size = new System.Drawing.Size(368, 28);
            this.purchaseTitleLabel.TabIndex = 2;
            this.purchaseTitleLabel.Text = StringTable.Get(4645);
            // 
            // purchaseInfoLabel
            // 
            this.purchaseInfoLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.purchaseInfoLabel.Location = new System.Drawing.Point(11, 260);
            this.purchaseInfoLabel.Name = StringTable.Get(536);
            this.purchaseInfoLabel.Size = new System.Drawing.Size(371, 46);
            this.purchaseInfoLabel.TabIndex = 2;
            this.purchaseInfoLabel.Text = StringTable.Get(4692);
            this.purchaseInfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // websiteCaptionLabel
            // 
            this.websiteCaptionLabel.Location = new System.Drawing.Point(14, 315);
            this.websiteCaptionLabel.Name = StringTable.Get(570);
            this.websiteCaptionLabel.Size = new System.Drawing.Size(185, 23);
            this.websiteCaptionLabel.TabIndex = 4;
            this.websiteCaptionLabel.Text = StringTable.Get(549);
            this.websiteCaptionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // contactCaptionLabel
            // 
            this.contactCaptionLabel.Location = new System.Drawing.Point(14, 351);
            this.contactCaptionLabel.Name = StringTable.Get(630);
            this.contactCaptionLabel.Size = new System.Drawing.Size(185, 30);
            this.contactCaptionLabel.TabIndex = 4;
            this.contactCaptionLabel.Text = StringTable.Get(583);
            this.contactCaptionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // websiteLink
            // 
            this.websiteLink.Location = new System.Drawing.Point(213, 315);
            this.websiteLink.Name = StringTable.Get(716);
            this.websiteLink.Size = new System.Drawing.Size(169, 23);
            this.websiteLink.TabIndex = 5;
            this.websiteLink.TabStop = true;
            this.websiteLink.Text = StringTable.Get(737);
            this.websiteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnWebsiteLinkClicked);
            // 
            // contactLink
            // 
            this.contactLink.Location = new System.Drawing.Point(213, 351);
            this.contactLink.Name = StringTable.Get(4842);
            this.contactLink.Size = new System.Drawing.Size(169, 30);
            this.contactLink.TabIndex = 6;
            this.contactLink.TabStop = true;
            this.contactLink.Text = StringTable.Get(4859);
            this.contactLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnContactLinkClicked);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 384);
            this.cancelButton.Name = StringTable.Get(2825);
            this.cancelButton.Size = new System.Drawing.Size(126, 35);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = StringTable.Get(2844);
            // 
            // RegistrationForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(397, 429);
            this.Controls.Add(this.contactLink);
            this.Controls.Add(this.websiteLink);
            this.Controls.Add(this.contactCaptionLabel);
            this.Controls.Add(this.websiteCaptionLabel);
            this.Controls.Add(this.instructionsLabel);
            this.Controls.Add(this.purchaseInfoLabel);
            this.Controls.Add(this.purchaseTitleLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.keyTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = StringTable.Get(4892);
            this.Text = StringTable.Get(4925);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// okButton has DialogResult OK, so in a modal dialog the form closes after this handler
        /// whether or not the key was valid.
        /// </summary>
        private void OnOkClick(object sender, System.EventArgs e)
        {
            try
            {
                string key = keyTextBox.Text;

                // Removed before validation, so IsValid and Normalize only see the key without
                // these three substrings.
                key = key.Replace(StringTable.Get(2606), string.Empty);
                key = key.Replace(StringTable.Get(3664), string.Empty);
                key = key.Replace(StringTable.Get(4986), string.Empty);

                // Validate the entered key
                if (KeyValidator.IsValid(key))
                {
                    key = KeyValidator.Normalize(key);

                    // The key is saved only after it passes IsValid and has been normalized.
                    KeyValidator.SaveValue(StringTable.Get(4989), key);

                    System.Windows.Forms.DialogResult result = MessageBox.Show(StringTable.Get(5004), StringTable.Get(5536), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    System.Windows.Forms.DialogResult result = MessageBox.Show(StringTable.Get(5583), StringTable.Get(5949), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } catch (System.Exception ex) {
                // Any exception from validation, saving or the message boxes is shown as its full
                // text instead of propagating.
                MessageBox.Show(ex.ToString());
            }
        }

        private void OnWebsiteLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Opens the same table string that websiteLink displays as its text.
            BrowserLauncher.OpenUrl(StringTable.Get(737));
        }

        private void OnContactLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The target comes from a different table entry than contactLink's displayed text.
            BrowserLauncher.OpenAddress(StringTable.Get(6000));
        }
    }
}
