/*
 * The components' about box: the product, its build, a message (such as the trial notice) and
 * links to the vendor's site and order page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AppBar;

namespace App.Interop
{
	internal class PropertiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label productLabel;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.LinkLabel websiteLink;
		private System.Windows.Forms.LinkLabel orderLink;
		private System.Windows.Forms.Button okButton;

		internal PropertiesForm(string message)
		{
			InitializeComponent();
			messageLabel.Text = message;
		}

		private void InitializeComponent()
		{
			this.productLabel = new System.Windows.Forms.Label();
			this.messageLabel = new System.Windows.Forms.Label();
			this.websiteLink = new System.Windows.Forms.LinkLabel();
			this.orderLink = new System.Windows.Forms.LinkLabel();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.productLabel.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
			this.productLabel.Location = new System.Drawing.Point(11, 10);
			this.productLabel.Size = new System.Drawing.Size(400, 24);
			this.productLabel.Text = ProductConstants.ProductName + "  " + ProductConstants.BuildVersion;
			this.messageLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.messageLabel.Location = new System.Drawing.Point(11, 40);
			this.messageLabel.Size = new System.Drawing.Size(400, 120);
			this.websiteLink.Location = new System.Drawing.Point(11, 170);
			this.websiteLink.Size = new System.Drawing.Size(190, 24);
			this.websiteLink.Text = "http://www.vendor.example";
			this.websiteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnWebsiteLinkClicked);
			this.orderLink.Location = new System.Drawing.Point(221, 170);
			this.orderLink.Size = new System.Drawing.Size(190, 24);
			this.orderLink.Text = ProductConstants.OrderUrl;
			this.orderLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnOrderLinkClicked);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(166, 204);
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.Text = "OK";
			this.AcceptButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(422, 244);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.productLabel, this.messageLabel, this.websiteLink, this.orderLink, this.okButton });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = ProductConstants.ProductName;
			this.ResumeLayout(false);
		}

		private void OnWebsiteLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			BrowserLauncher.OpenUrl(websiteLink.Text);
		}

		private void OnOrderLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			BrowserLauncher.OpenUrl(ProductConstants.OrderUrl);
		}
	}
}
