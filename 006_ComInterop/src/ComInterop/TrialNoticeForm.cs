using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ComInterop {
	internal class TrialNoticeForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Label licenseTypeLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Label byLabel;
		private System.Windows.Forms.Label forLabel;
		private System.Windows.Forms.Label faxLabel;
		private System.Windows.Forms.Label atLabel;
		private System.Windows.Forms.LinkLabel makerLink;
		private System.Windows.Forms.LinkLabel buyLink;
		private System.Windows.Forms.LinkLabel websiteLink;
		private System.Windows.Forms.LinkLabel productLink;
		private System.ComponentModel.Container components = null;
		public TrialNoticeForm() {
			InitializeComponent();
		}
		internal TrialNoticeForm(string message) {
			InitializeComponent();
			messageLabel.Text = message;
			versionLabel.Text = StringResources.ReadString(4062);
		}

		protected override void Dispose(bool disposing) {
			if (disposing)
				if (components != null) components.Dispose();
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
			this.licenseTypeLabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.messageLabel = new System.Windows.Forms.Label();
			this.byLabel = new System.Windows.Forms.Label();
			this.forLabel = new System.Windows.Forms.Label();
			this.faxLabel = new System.Windows.Forms.Label();
			this.atLabel = new System.Windows.Forms.Label();
			this.makerLink = new System.Windows.Forms.LinkLabel();
			this.buyLink = new System.Windows.Forms.LinkLabel();
			this.websiteLink = new System.Windows.Forms.LinkLabel();
			this.productLink = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();

			this.licenseTypeLabel.Font = new System.Drawing.Font(StringResources.ReadString(1531), 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.licenseTypeLabel.Location = new System.Drawing.Point(11, 10);
			this.licenseTypeLabel.Name = StringResources.ReadString(1572);
			this.licenseTypeLabel.Size = new System.Drawing.Size(315, 32);
			this.licenseTypeLabel.TabIndex = 0;
			this.licenseTypeLabel.Text = StringResources.ReadString(3482);
			//
			this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
			this.versionLabel.Font = new System.Drawing.Font(StringResources.ReadString(1531), 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.versionLabel.Location = new System.Drawing.Point(408, 10);
			this.versionLabel.Name = StringResources.ReadString(3547);
			this.versionLabel.Size = new System.Drawing.Size(192, 32);
			this.versionLabel.TabIndex = 0;
			this.versionLabel.Text = StringResources.ReadString(3570);
			this.versionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			//
			this.messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right))));
			this.messageLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.messageLabel.Location = new System.Drawing.Point(14, 42);
			this.messageLabel.Name = StringResources.ReadString(3589);
			this.messageLabel.Size = new System.Drawing.Size(586, 134);
			this.messageLabel.TabIndex = 1;
			this.messageLabel.Text = StringResources.ReadString(1873);
			//
			this.byLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
			this.byLabel.Location = new System.Drawing.Point(38, 176);
			this.byLabel.Name = StringResources.ReadString(1933);
			this.byLabel.Size = new System.Drawing.Size(225, 26);
			this.byLabel.TabIndex = 0;
			this.byLabel.Text = StringResources.ReadString(2109);
			this.byLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			this.forLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
			this.forLabel.Location = new System.Drawing.Point(38, 247);
			this.forLabel.Name = StringResources.ReadString(2096);
			this.forLabel.Size = new System.Drawing.Size(225, 26);
			this.forLabel.TabIndex = 0;
			this.forLabel.Text = StringResources.ReadString(2143);
			this.forLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			this.faxLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.faxLabel.Location = new System.Drawing.Point(341, 247);
			this.faxLabel.Name = StringResources.ReadString(2130);
			this.faxLabel.Size = new System.Drawing.Size(225, 26);
			this.faxLabel.TabIndex = 0;
			this.faxLabel.Text = StringResources.ReadString(3610);
			this.faxLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			this.atLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.atLabel.Location = new System.Drawing.Point(341, 176);
			this.atLabel.Name = StringResources.ReadString(3633);
			this.atLabel.Size = new System.Drawing.Size(225, 26);
			this.atLabel.TabIndex = 0;
			this.atLabel.Text = StringResources.ReadString(3646);
			this.atLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			this.makerLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
			this.makerLink.Location = new System.Drawing.Point(38, 202);
			this.makerLink.Name = StringResources.ReadString(2190);
			this.makerLink.Size = new System.Drawing.Size(225, 25);
			this.makerLink.TabIndex = 2;
			this.makerLink.TabStop = true;
			this.makerLink.Text = StringResources.ReadString(2211);
			this.makerLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.makerLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.makerLink_LinkClicked);
			//
			this.buyLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.buyLink.Location = new System.Drawing.Point(341, 202);
			this.buyLink.Name = StringResources.ReadString(3683);
			this.buyLink.Size = new System.Drawing.Size(225, 25);
			this.buyLink.TabIndex = 2;
			this.buyLink.TabStop = true;
			this.buyLink.Text = StringResources.ReadString(996);
			this.buyLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.buyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.buyLink_LinkClicked);
			//
			this.websiteLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.websiteLink.Location = new System.Drawing.Point(341, 273);
			this.websiteLink.Name = StringResources.ReadString(3704);
			this.websiteLink.Size = new System.Drawing.Size(225, 25);
			this.websiteLink.TabIndex = 2;
			this.websiteLink.TabStop = true;
			this.websiteLink.Text = StringResources.ReadString(3727);
			this.websiteLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.websiteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.websiteLink_LinkClicked);
			//
			this.productLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
			this.productLink.Location = new System.Drawing.Point(38, 273);
			this.productLink.Name = StringResources.ReadString(3796);
			this.productLink.Size = new System.Drawing.Size(225, 24);
			this.productLink.TabIndex = 2;
			this.productLink.TabStop = true;
			this.productLink.Text = StringResources.ReadString(3819);
			this.productLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.productLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.productLink_LinkClicked);
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(610, 312);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																	this.productLink
																																	, this.websiteLink
																																	, this.buyLink
																																	, this.makerLink
																																	, this.messageLabel
																																	, this.atLabel
																																	, this.faxLabel
																																	, this.forLabel
																																	, this.byLabel
																																	, this.versionLabel
																																	, this.licenseTypeLabel
																																	});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = StringResources.ReadString(3882);
			this.Text = StringResources.ReadString(3899);
			this.TopMost = true;
			this.Load += new System.EventHandler(this.TrialNoticeForm_Load);
			this.ResumeLayout(false);

		}

		private void TrialNoticeForm_Load(object sender, System.EventArgs e) {
			licenseTypeLabel.Text = StringResources.ReadString(3948);
			this.Text = StringResources.ReadString(4021);
		}

		private void makerLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) { ComHelper.OpenUrl(StringResources.ReadString(2211)); }
		private void buyLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) { ComHelper.OpenUrl(StringResources.ReadString(996)); }
		private void productLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) { ComHelper.OpenUrl(StringResources.ReadString(1123)); }
		private void websiteLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) { ComHelper.OpenUrl(StringResources.ReadString(3727)); }

	}
}
