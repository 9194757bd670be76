/*
 * A fixed-size dialog where the user pastes a registration key. Pressing OK strips dashes and line
 * breaks, checks the key with KeyValidator, and on success decodes it and saves it under the name
 * "key", telling the user a restart is needed. Two link labels open web pages through
 * BrowserLauncher. Both buttons carry a DialogResult, so when the form is shown modally either one
 * closes it once its click handler has run, even after a rejected key.
 */
using System;
using System.Windows.Forms;

using App.Interop;

namespace AppBar
{
    internal class CleanerForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label memberIdLabel;
        private System.Windows.Forms.Label instructionsLabel;
        private System.Windows.Forms.Label registerLabel;
        private System.Windows.Forms.Label exampleLabel;
        private System.Windows.Forms.Label questionLabel;
        private System.Windows.Forms.Label unlockIdLabel;
        private System.Windows.Forms.LinkLabel websiteLinkLabel;
        private System.Windows.Forms.LinkLabel unlockIdLinkLabel;
        private System.Windows.Forms.Button cancelButton;
        /// <summary>
        /// Multiline, so a pasted key may span several lines; the OK handler removes the line
        /// breaks.
        /// </summary>
        private System.Windows.Forms.TextBox keyTextBox;
        private System.Windows.Forms.Button okButton;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public CleanerForm () {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // components stays null unless the designer adds container-owned parts, so the null
            // check is needed.
            if( disposing && (components != null) )
                components.Dispose();
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.keyTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.memberIdLabel = new System.Windows.Forms.Label();
            this.instructionsLabel = new System.Windows.Forms.Label();
            this.registerLabel = new System.Windows.Forms.Label();
            this.exampleLabel = new System.Windows.Forms.Label();
            this.questionLabel = new System.Windows.Forms.Label();
            this.unlockIdLabel = new System.Windows.Forms.Label();
            this.websiteLinkLabel = new System.Windows.Forms.LinkLabel();
            this.unlockIdLinkLabel = new System.Windows.Forms.LinkLabel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // keyTextBox
            // 
            this.keyTextBox.Location = new System.Drawing.Point(14, 102);
            this.keyTextBox.Multiline = true;
            this.keyTextBox.Name = "keyTextBox";
            this.keyTextBox.Size = new System.Drawing.Size(368, 127);
            this.keyTextBox.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(73, 384);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(126, 35);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // memberIdLabel
            // 
            this.memberIdLabel.Font = new System.Drawing.Font("Verdana", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.memberIdLabel.Location = new System.Drawing.Point(11, 9);
            this.memberIdLabel.Name = "memberIdLabel";
            this.memberIdLabel.Size = new System.Drawing.Size(371, 28);
            this.memberIdLabel.TabIndex = 2;
            this.memberIdLabel.Text = "Member ID:";
            // 
            // instructionsLabel
            // 
            this.instructionsLabel.Location = new System.Drawing.Point(8, 37);
            this.instructionsLabel.Name = "instructionsLabel";
            this.instructionsLabel.Size = new System.Drawing.Size(368, 62);
            this.instructionsLabel.TabIndex = 3;
            this.instructionsLabel.Text = "Paste the registration key you received into the box below.";
            // 
            // registerLabel
            // 
            this.registerLabel.Font = new System.Drawing.Font("Verdana", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.registerLabel.Location = new System.Drawing.Point(14, 232);
            this.registerLabel.Name = "registerLabel";
            this.registerLabel.Size = new System.Drawing.Size(368, 28);
            this.registerLabel.TabIndex = 2;
            this.registerLabel.Text = "Register Like So:";
            // 
            // exampleLabel
            // 
            this.exampleLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.exampleLabel.Location = new System.Drawing.Point(11, 260);
            this.exampleLabel.Name = "exampleLabel";
            this.exampleLabel.Size = new System.Drawing.Size(371, 46);
            this.exampleLabel.TabIndex = 2;
            this.exampleLabel.Text = " MessageBox.Show(\"Member ID: \" + memberID);";
            this.exampleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // questionLabel
            // 
            this.questionLabel.Location = new System.Drawing.Point(14, 315);
            this.questionLabel.Name = "questionLabel";
            this.questionLabel.Size = new System.Drawing.Size(185, 23);
            this.questionLabel.TabIndex = 4;
            this.questionLabel.Text = "Have a question?";
            this.questionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // unlockIdLabel
            // 
            this.unlockIdLabel.Location = new System.Drawing.Point(14, 351);
            this.unlockIdLabel.Name = "unlockIdLabel";
            this.unlockIdLabel.Size = new System.Drawing.Size(185, 30);
            this.unlockIdLabel.TabIndex = 4;
            this.unlockIdLabel.Text = "Need your unlock ID?";
            this.unlockIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // websiteLinkLabel
            // 
            this.websiteLinkLabel.Location = new System.Drawing.Point(213, 315);
            this.websiteLinkLabel.Name = "websiteLinkLabel";
            this.websiteLinkLabel.Size = new System.Drawing.Size(169, 23);
            this.websiteLinkLabel.TabIndex = 5;
            this.websiteLinkLabel.TabStop = true;
            this.websiteLinkLabel.Text = "http://www.vendor.example";
            this.websiteLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnWebsiteLinkClicked);
            // 
            // unlockIdLinkLabel
            // 
            this.unlockIdLinkLabel.Location = new System.Drawing.Point(213, 351);
            this.unlockIdLinkLabel.Name = "unlockIdLinkLabel";
            this.unlockIdLinkLabel.Size = new System.Drawing.Size(169, 30);
            this.unlockIdLinkLabel.TabIndex = 6;
            this.unlockIdLinkLabel.TabStop = true;
            this.unlockIdLinkLabel.Text = "http://manage.vendor.example/lockID.asp";
            this.unlockIdLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnUnlockIdLinkClicked);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 384);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(126, 35);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            // 
            // CleanerForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(397, 429);
            this.Controls.Add(this.unlockIdLinkLabel);
            this.Controls.Add(this.websiteLinkLabel);
            this.Controls.Add(this.unlockIdLabel);
            this.Controls.Add(this.questionLabel);
            this.Controls.Add(this.instructionsLabel);
            this.Controls.Add(this.exampleLabel);
            this.Controls.Add(this.registerLabel);
            this.Controls.Add(this.memberIdLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.keyTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "KeyFormManual";
            this.Text = "LogicNP Manual Registration";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void OnOkButtonClick(object sender, System.EventArgs e) {
            try {
                string key = this.keyTextBox.Text;
                // All separators are removed before validation, e.g. "AB-CD\r\nEF" becomes
                // "ABCDEF".
                key = key.Replace("-", String.Empty);
                key = key.Replace("\r", String.Empty);
                key = key.Replace("\n", String.Empty);
                if (KeyValidator.IsValid(key) == true) {
                    // The decoded form of the key, not the pasted text, is what gets saved.
                    key = KeyValidator.DecodeKey(key);
                    KeyValidator.SaveValue("key", key);

                    System.Windows.Forms.DialogResult successResult = MessageBox.Show("The key entered appears to be valid. You will need to restart your program for the registration to take effect.", "Registration Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else {
				    System.Windows.Forms.DialogResult failureResult = MessageBox.Show("The registration key you entered is not valid.\nPlease try again.", "Registration Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } catch( System.Exception ex ) {
                // Any exception from validating, decoding or saving is shown in full instead of
                // escaping the click handler.
                MessageBox.Show( ex.ToString() );
            }
        }

        private void OnWebsiteLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            // The address is fixed here; the label's text is not read.
            BrowserLauncher.OpenUrl("http://www.vendor.example");
        }

        private void OnUnlockIdLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            BrowserLauncher.OpenUrl("http://manage.vendor.example/lockID.asp");
        }

	}
}
