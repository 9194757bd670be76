namespace Application {
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using Microsoft.Win32;
internal class AboutForm : System.Windows.Forms.Form
{

	private System.Windows.Forms.Label titleLabel;
	private System.Windows.Forms.Label versionLabel;
	private System.Windows.Forms.Label infoLabel;
	private System.Windows.Forms.Label topLeftLabel;
	private System.Windows.Forms.Label bottomLeftLabel;
	private System.Windows.Forms.Label bottomRightLabel;
	private System.Windows.Forms.Label topRightLabel;
	private System.Windows.Forms.LinkLabel topLeftLink;
	private System.Windows.Forms.LinkLabel topRightLink;
	private System.Windows.Forms.LinkLabel bottomRightLink;
	private System.Windows.Forms.LinkLabel bottomLeftLink;
	private System.ComponentModel.Container components = null;
	public AboutForm()
	{
		InitializeComponent();
	}
	internal AboutForm(System.String message)
	{
		InitializeComponent();
		infoLabel.Text = message;
		versionLabel.Text = ResourceStrings.GetString(959);
	}
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
			components.Dispose();
		base.Dispose(disposing);
	}
	private void InitializeComponent()
	{
		this.titleLabel = new System.Windows.Forms.Label();
		this.versionLabel = new System.Windows.Forms.Label();
		this.infoLabel = new System.Windows.Forms.Label();
		this.topLeftLabel = new System.Windows.Forms.Label();
		this.bottomLeftLabel = new System.Windows.Forms.Label();
		this.bottomRightLabel = new System.Windows.Forms.Label();
		this.topRightLabel = new System.Windows.Forms.Label();
		this.topLeftLink = new System.Windows.Forms.LinkLabel();
		this.topRightLink = new System.Windows.Forms.LinkLabel();
		this.bottomRightLink = new System.Windows.Forms.LinkLabel();
		this.bottomLeftLink = new System.Windows.Forms.LinkLabel();
		this.SuspendLayout();
		// 
		// titleLabel
		// 
		this.titleLabel.Font = new System.Drawing.Font(ResourceStrings.GetString(1), 7.8f, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.titleLabel.Location = new System.Drawing.Point(12, 12);
		this.titleLabel.Name = ResourceStrings.GetString(42);
		this.titleLabel.Size = new System.Drawing.Size(344, 32);
		this.titleLabel.TabIndex = 0;
		this.titleLabel.Text = ResourceStrings.GetString(55);
		// 
		// versionLabel
		// 
		this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
		this.versionLabel.Font = new System.Drawing.Font(ResourceStrings.GetString(1), 7.8f, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.versionLabel.Location = new System.Drawing.Point(340, 12);
		this.versionLabel.Name = ResourceStrings.GetString(116);
		this.versionLabel.Size = new System.Drawing.Size(210, 32);
		this.versionLabel.TabIndex = 0;
		this.versionLabel.Text = ResourceStrings.GetString(139);
		this.versionLabel.TextAlign = System.Drawing.ContentAlignment.BottomRight;
		// 
		// infoLabel
		// 
		this.infoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.infoLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.infoLabel.Location = new System.Drawing.Point(14, 44);
		this.infoLabel.Name = ResourceStrings.GetString(158);
		this.infoLabel.Size = new System.Drawing.Size(536, 136);
		this.infoLabel.TabIndex = 1;
		this.infoLabel.Text = ResourceStrings.GetString(179);
		// 
		// topLeftLabel
		// 
		this.topLeftLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
		this.topLeftLabel.Location = new System.Drawing.Point(42, 180);
		this.topLeftLabel.Name = ResourceStrings.GetString(192);
		this.topLeftLabel.Size = new System.Drawing.Size(246, 27);
		this.topLeftLabel.TabIndex = 0;
		this.topLeftLabel.Text = ResourceStrings.GetString(205);
		this.topLeftLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
		// 
		// bottomLeftLabel
		// 
		this.bottomLeftLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
		this.bottomLeftLabel.Location = new System.Drawing.Point(42, 255);
		this.bottomLeftLabel.Name = ResourceStrings.GetString(226);
		this.bottomLeftLabel.Size = new System.Drawing.Size(246, 27);
		this.bottomLeftLabel.TabIndex = 0;
		this.bottomLeftLabel.Text = ResourceStrings.GetString(239);
		this.bottomLeftLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
		// 
		// bottomRightLabel
		// 
		this.bottomRightLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
		this.bottomRightLabel.Location = new System.Drawing.Point(266, 255);
		this.bottomRightLabel.Name = ResourceStrings.GetString(286);
		this.bottomRightLabel.Size = new System.Drawing.Size(246, 27);
		this.bottomRightLabel.TabIndex = 0;
		this.bottomRightLabel.Text = ResourceStrings.GetString(299);
		this.bottomRightLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
		// 
		// topRightLabel
		// 
		this.topRightLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
		this.topRightLabel.Location = new System.Drawing.Point(266, 180);
		this.topRightLabel.Name = ResourceStrings.GetString(322);
		this.topRightLabel.Size = new System.Drawing.Size(246, 27);
		this.topRightLabel.TabIndex = 0;
		this.topRightLabel.Text = ResourceStrings.GetString(335);
		this.topRightLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
		// 
		// topLeftLink
		// 
		this.topLeftLink.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
		this.topLeftLink.Location = new System.Drawing.Point(42, 207);
		this.topLeftLink.Name = ResourceStrings.GetString(372);
		this.topLeftLink.Size = new System.Drawing.Size(246, 27);
		this.topLeftLink.TabIndex = 2;
		this.topLeftLink.TabStop = true;
		this.topLeftLink.Text = ResourceStrings.GetString(393);
		this.topLeftLink.TextAlign = System.Drawing.ContentAlignment.TopLeft;
		this.topLeftLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.topLeftLink_LinkClicked);
		// 
		// topRightLink
		// 
		this.topRightLink.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
		this.topRightLink.Location = new System.Drawing.Point(266, 207);
		this.topRightLink.Name = ResourceStrings.GetString(436);
		this.topRightLink.Size = new System.Drawing.Size(246, 27);
		this.topRightLink.TabIndex = 2;
		this.topRightLink.TabStop = true;
		this.topRightLink.Text = ResourceStrings.GetString(457);
		this.topRightLink.TextAlign = System.Drawing.ContentAlignment.TopLeft;
		this.topRightLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.topRightLink_LinkClicked);
		// 
		// bottomRightLink
		// 
		this.bottomRightLink.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
		this.bottomRightLink.Location = new System.Drawing.Point(266, 282);
		this.bottomRightLink.Name = ResourceStrings.GetString(524);
		this.bottomRightLink.Size = new System.Drawing.Size(246, 27);
		this.bottomRightLink.TabIndex = 2;
		this.bottomRightLink.TabStop = true;
		this.bottomRightLink.Text = ResourceStrings.GetString(547);
		this.bottomRightLink.TextAlign = System.Drawing.ContentAlignment.TopLeft;
		this.bottomRightLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.bottomRightLink_LinkClicked);
		// 
		// bottomLeftLink
		// 
		this.bottomLeftLink.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
		this.bottomLeftLink.Location = new System.Drawing.Point(42, 282);
		this.bottomLeftLink.Name = ResourceStrings.GetString(616);
		this.bottomLeftLink.Size = new System.Drawing.Size(246, 26);
		this.bottomLeftLink.TabIndex = 2;
		this.bottomLeftLink.TabStop = true;
		this.bottomLeftLink.Text = ResourceStrings.GetString(639);
		this.bottomLeftLink.TextAlign = System.Drawing.ContentAlignment.TopLeft;
		this.bottomLeftLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.bottomLeftLink_LinkClicked);
		// 
		// AboutForm
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
		this.ClientSize = new System.Drawing.Size(570, 328);
		this.Controls.Add(this.bottomLeftLink);
		this.Controls.Add(this.bottomRightLink);
		this.Controls.Add(this.topRightLink);
		this.Controls.Add(this.topLeftLink);
		this.Controls.Add(this.infoLabel);
		this.Controls.Add(this.topRightLabel);
		this.Controls.Add(this.bottomRightLabel);
		this.Controls.Add(this.bottomLeftLabel);
		this.Controls.Add(this.topLeftLabel);
		this.Controls.Add(this.versionLabel);
		this.Controls.Add(this.titleLabel);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Name = ResourceStrings.GetString(702);
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = ResourceStrings.GetString(719);
		this.TopMost = true;
		this.Load += new System.EventHandler(this.AboutForm_Load);
		this.ResumeLayout(false);
	}
	private void AboutForm_Load(object sender, System.EventArgs e)
	{
		titleLabel.Text = ResourceStrings.GetString(764);
		this.Text = ResourceStrings.GetString(833);
	}
	private void topLeftLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
		ShellHelper.OpenURL(ResourceStrings.GetString(393));
	}
	private void topRightLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
		ShellHelper.OpenURL(ResourceStrings.GetString(457));
	}
	private void bottomLeftLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
		ShellHelper.OpenURL(ResourceStrings.GetString(870));
	}
	private void bottomRightLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
		ShellHelper.OpenURL(ResourceStrings.GetString(547));
	}
}
}
