/*
 * Shows a modal dialog that takes a license text, strips spaces and line breaks, and checks it
 * with LicenseHelper.VerifyLicStr. On success the text goes through LicenseHelper.Garble and the
 * result is stored with LicenseHelper.SetValue. A message box reports the outcome, and the two
 * links hand off to Helper to open the web page and the mail client.
 */
using System;

using System.Windows.Forms;



using Microsoft.Win32;

using System.Security.Cryptography;


using System.Drawing;

using System.Drawing.Imaging;



namespace LogicNP.FolderViewControl

{
	internal class LicenseActivator : System.Windows.Forms.Form

	{

		private System.Windows.Forms.Label label1;

		private System.Windows.Forms.Label label2;

		private System.Windows.Forms.Label label3;

		private System.Windows.Forms.Label label4;

		private System.Windows.Forms.Label label5;

		private System.Windows.Forms.Label label6;

		private System.Windows.Forms.LinkLabel lnkWebSite;

		private System.Windows.Forms.LinkLabel lnkEmail;

		private System.Windows.Forms.Button btnCancel;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Multiline, so a pasted license can arrive with line breaks, which the OK handler removes
		/// before verifying.
		/// </summary>
		private System.Windows.Forms.TextBox txtLicStr;

	        private System.Windows.Forms.Button btnOK;



		public LicenseActivator()

		{

			InitializeComponent();

		}



		/// <summary>

		/// Clean up any resources being used.

		/// </summary>

		protected override void Dispose( bool disposing )

		{

			if( disposing )

			{

				if (components != null) 

				{

					components.Dispose();

				}

			}

			base.Dispose( disposing );

		}



		#region Windows Form Designer generated code

		/// <summary>

		/// Required method for Designer support - do not modify

		/// the contents of this method with the code editor.

		/// </summary>

		private void InitializeComponent()

		{

	              this.txtLicStr = new System.Windows.Forms.TextBox();

	              this.btnOK = new System.Windows.Forms.Button();

	              this.label1 = new System.Windows.Forms.Label();

	              this.label2 = new System.Windows.Forms.Label();

	              this.label3 = new System.Windows.Forms.Label();

	              this.label4 = new System.Windows.Forms.Label();

	              this.label5 = new System.Windows.Forms.Label();

	              this.label6 = new System.Windows.Forms.Label();

	              this.lnkWebSite = new System.Windows.Forms.LinkLabel();

	              this.lnkEmail = new System.Windows.Forms.LinkLabel();

	              this.btnCancel = new System.Windows.Forms.Button();

	              this.SuspendLayout();

			// 

			// txtLicStr

			// 

	              this.txtLicStr.Location = new System.Drawing.Point(14, 102);

	              this.txtLicStr.Multiline = true;

	              this.txtLicStr.Name = "txtLicStr";

	              this.txtLicStr.Size = new System.Drawing.Size(368, 127);

	              this.txtLicStr.TabIndex = 0;

	              this.txtLicStr.Text = "";

			// 

			// btnOK

			// 

	              this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;

	              this.btnOK.Location = new System.Drawing.Point(73, 384);

	              this.btnOK.Name = "btnOK";

	              this.btnOK.Size = new System.Drawing.Size(126, 35);

	              this.btnOK.TabIndex = 1;

	              this.btnOK.Text = "OK";

	              this.btnOK.Click += new System.EventHandler(this.button1_Click);

			// 

			// label1

			// 

	              this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));

	              this.label1.Location = new System.Drawing.Point(11, 9);

	              this.label1.Name = "label1";

	              this.label1.Size = new System.Drawing.Size(371, 28);

	              this.label1.TabIndex = 2;

	              this.label1.Text = "FOR LICENSED USERS : ";

			// 

			// label2

			// 

	              this.label2.Location = new System.Drawing.Point(8, 37);

	              this.label2.Name = "label2";

	              this.label2.Size = new System.Drawing.Size(368, 62);

	              this.label2.TabIndex = 3;

	              this.label2.Text = "To activate your FolderView license, enter the license information exactly as you" +

	" received it from LogicNP Software";

			// 

			// label3

			// 

	              this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));

	              this.label3.Location = new System.Drawing.Point(14, 232);

	              this.label3.Name = "label3";

	              this.label3.Size = new System.Drawing.Size(368, 28);

	              this.label3.TabIndex = 2;

	              this.label3.Text = "FOR UNLICENSED USERS : ";

			// 

			// label4

			// 

	              this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;

	              this.label4.Location = new System.Drawing.Point(11, 260);

	              this.label4.Name = "label4";

	              this.label4.Size = new System.Drawing.Size(371, 46);

	              this.label4.TabIndex = 2;

	              this.label4.Text = "VISIT OUR WEBSITE OR READ THE HELP FILE FOR DETAILED ORDERING INFORMATION.";

	              this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			// 

			// label5

			// 

	              this.label5.Location = new System.Drawing.Point(14, 315);

	              this.label5.Name = "label5";

	              this.label5.Size = new System.Drawing.Size(185, 23);

	              this.label5.TabIndex = 4;

	              this.label5.Text = "Website : ";

	              this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;

			// 

			// label6

			// 

	              this.label6.Location = new System.Drawing.Point(14, 351);

	              this.label6.Name = "label6";

	              this.label6.Size = new System.Drawing.Size(185, 30);

	              this.label6.TabIndex = 4;

	              this.label6.Text = "Ordering and Pricing : ";

	              this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;

			// 

			// lnkWebSite

			// 

	              this.lnkWebSite.Location = new System.Drawing.Point(213, 315);

	              this.lnkWebSite.Name = "lnkWebSite";

	              this.lnkWebSite.Size = new System.Drawing.Size(169, 23);

	              this.lnkWebSite.TabIndex = 5;

	              this.lnkWebSite.TabStop = true;

	              this.lnkWebSite.Text = "http://www.vendor.example";

	              this.lnkWebSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWebSite_LinkClicked);

			// 

			// lnkEmail

			// 

	              this.lnkEmail.Location = new System.Drawing.Point(213, 351);

	              this.lnkEmail.Name = "lnkEmail";

	              this.lnkEmail.Size = new System.Drawing.Size(169, 30);

	              this.lnkEmail.TabIndex = 6;

	              this.lnkEmail.TabStop = true;

	              this.lnkEmail.Text = "sales@vendor.example";

	              this.lnkEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkEmail_LinkClicked);

			// 

			// btnCancel

			// 

	              this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;

	              this.btnCancel.Location = new System.Drawing.Point(205, 384);

	              this.btnCancel.Name = "btnCancel";

	              this.btnCancel.Size = new System.Drawing.Size(126, 35);

	              this.btnCancel.TabIndex = 1;

	              this.btnCancel.Text = "Cancel";

			// 

			// LicenseActivator

			// 

	              this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);

	              this.ClientSize = new System.Drawing.Size(397, 429);

	              this.Controls.AddRange(new System.Windows.Forms.Control[] {

	                                                                          this.lnkEmail,

	                                                                          this.lnkWebSite,

	                                                                          this.label6,

	                                                                          this.label5,

	                                                                          this.label2,

	                                                                          this.label4,

	                                                                          this.label3,

	                                                                          this.label1,

	                                                                          this.btnCancel,

	                                                                          this.btnOK,

	                                                                          this.txtLicStr});

	              this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;

	              this.Name = "LicenseActivator";

	              this.Text = "FolderView License Activator";

	              this.ResumeLayout(false);

		}

		#endregion



		/// <summary>
		/// Both outcomes close a modal dialog with DialogResult.OK, because btnOK carries that
		/// result, so success is reported only through the message box.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)

		{

			string licstr = txtLicStr.Text;



			// Strip away extraneous whitespace

			licstr = licstr.Replace(" ", string.Empty);

			// Example: "AB CD\r\nEF" loses the space on the line above and the CR and LF here and
			// below, giving "ABCDEF".
			licstr = licstr.Replace("\n", string.Empty);

			licstr = licstr.Replace("\r", string.Empty);



			if (LicenseHelper.VerifyLicStr(licstr))

			{

		                string ch2 = LicenseHelper.Garble(licstr);



		                // The value name equals stdafx.LICENSE_VALUENAME. Only the Garble output
		                // is stored here, never the raw text.
		                LicenseHelper.SetValue("License", ch2);



		                MessageBox.Show("You have successfully licensed FolderView.WPF for development purposes.\n"+

			  		  "Applications will no longer display the About Box at startup. For information regarding licensing, distribution"+

			  		  " and other related issues, see the help file or contact us at support@vendor.example", "Registration successful", 

			  		  MessageBoxButtons.OK, MessageBoxIcon.Information);

			}

			else

			{

		                MessageBox.Show("Licensing of FolderView.WPF has been unsuccessful.\n"+

		                                "For information regarding licensing, distribution"+

		                                " and other related issues, see the help file or contact us at support@vendor.example", "Registration unsuccessful", 

		                                  MessageBoxButtons.OK, MessageBoxIcon.Error);

			}

		}



		private void lnkWebSite_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)

		{

			Helper.OpenURL("http://www.vendor.example");

		}



		private void lnkEmail_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)

		{

			Helper.ShellExecute("mailto:sales@vendor.example");

		}

	}

}
