/*
 * A fixed-size Windows Forms dialog collects pasted activation codes, removes spaces, CRLF pairs
 * and tabs, and saves them to the registry when the extracted code passes validation. Two link
 * labels open purchase pages.
 */
using System;
using System.Windows.Forms;
using ComInterop;

namespace Native {
  class TextInputDialog : Form {
    #region Designed code
    private Label descriptionTitle;
    private Label description;
    private Label noteTitle;
    private Label note;
    private Label purchaseLicenseLbl;
    private Label purchaseTrialLbl;
    private LinkLabel purchaseLicenseLink;
    private LinkLabel purchaseTrialLink;

    private System.ComponentModel.IContainer components=null;
    /// <summary>
    /// Releases the designer container only when disposing is true, then always defers to the base
    /// form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if(disposing)
        if(components!=null)
          components.Dispose();
      base.Dispose(disposing);
    }

    private Button cancelBtn;

    private TextBox activationCodesTB;
    private Button okBtn;

    private void InitializeComponent()
    {
      activationCodesTB=new TextBox();
      okBtn=new Button();

      descriptionTitle=new Label();
      description=new Label();
      noteTitle=new Label();
      note=new Label();
      purchaseLicenseLbl=new Label();
      purchaseTrialLbl=new Label();
      purchaseLicenseLink=new LinkLabel();
      purchaseTrialLink=new LinkLabel();
      cancelBtn=new Button();

      SuspendLayout();

      activationCodesTB.Location=new System.Drawing.Point(14, 102);
      activationCodesTB.Multiline=true;
      activationCodesTB.Name="activationCodesTB";
      activationCodesTB.Size=new System.Drawing.Size(368, 127);
      activationCodesTB.TabIndex=0;

      okBtn.DialogResult=DialogResult.OK;
      okBtn.Location=new System.Drawing.Point(73, 384);
      okBtn.Name="OKBtn";
      okBtn.Size=new System.Drawing.Size(126, 35);
      okBtn.TabIndex=1;
      okBtn.Text="Install";
      okBtn.Click+=OKBtn_Click;

      descriptionTitle.Font=new System.Drawing.Font("Microsoft Sans Serif", 7.8f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      descriptionTitle.Location=new System.Drawing.Point(11, 9);
      descriptionTitle.Name="descriptionTitle";
      descriptionTitle.Size=new System.Drawing.Size(371, 28);
      descriptionTitle.TabIndex=2;
      descriptionTitle.Text="Paste one or more activation codes below:";
      
      description.Location=new System.Drawing.Point(8, 37);
      description.Name="description";
      description.Size=new System.Drawing.Size(368, 62);
      description.TabIndex=3;
      description.Text="Installing an activation restores your activation privileges without changing your activation code. If you need to know how many activation privileges you have left, visit the 'My Accounts' tab in the Licensor administrative tool.";

      noteTitle.Font=new System.Drawing.Font("Microsoft Sans Serif", 7.8f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      noteTitle.Location=new System.Drawing.Point(14, 232);
      noteTitle.Name="noteTitle";
      noteTitle.Size=new System.Drawing.Size(368, 28);
      noteTitle.TabIndex=2;
      noteTitle.Text="Notes:";

      note.BorderStyle=BorderStyle.Fixed3D;
      note.Location=new System.Drawing.Point(11, 260);
      note.Name="note";
      note.Size=new System.Drawing.Size(371, 46);
      note.TabIndex=2;
      note.Text="To enter a serial number or generate a trial code, click 'Help', 'Serial Number and Trial' in the full version of this product";
      note.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;

      purchaseLicenseLbl.Location=new System.Drawing.Point(14, 315);
      purchaseLicenseLbl.Name="purchaseLicenseLbl";
      purchaseLicenseLbl.Size=new System.Drawing.Size(185, 23);
      purchaseLicenseLbl.TabIndex=4;
      purchaseLicenseLbl.Text="Purchase a full license:";
      purchaseLicenseLbl.TextAlign=System.Drawing.ContentAlignment.TopRight;

      purchaseTrialLbl.Location=new System.Drawing.Point(14, 351);
      purchaseTrialLbl.Name="purchaseTrialLbl";
      purchaseTrialLbl.Size=new System.Drawing.Size(185, 30);
      purchaseTrialLbl.TabIndex=4;
      purchaseTrialLbl.Text="Purchase a trial extension:";
      purchaseTrialLbl.TextAlign=System.Drawing.ContentAlignment.TopRight;

      purchaseLicenseLink.Location=new System.Drawing.Point(213, 315);
      purchaseLicenseLink.Name="purchaseLicenseLink";
      purchaseLicenseLink.Size=new System.Drawing.Size(169, 23);
      purchaseLicenseLink.TabIndex=5;
      purchaseLicenseLink.TabStop=true;
      purchaseLicenseLink.Text="http://licensing.example/app/x84IDp";
      purchaseLicenseLink.LinkClicked+=purchaseLicenseLink_LinkClicked;

      purchaseTrialLink.Location=new System.Drawing.Point(213, 351);
      purchaseTrialLink.Name="purchaseTrialLink";
      purchaseTrialLink.Size=new System.Drawing.Size(169, 30);
      purchaseTrialLink.TabIndex=6;
      purchaseTrialLink.TabStop=true;
      purchaseTrialLink.Text="http://licensing.example/app/6gojYH";
      purchaseTrialLink.LinkClicked+=purchaseTrialLink_LinkClicked;

      cancelBtn.DialogResult=DialogResult.Cancel;
      cancelBtn.Location=new System.Drawing.Point(205, 384);
      cancelBtn.Name="CancelBtn";
      cancelBtn.Size=new System.Drawing.Size(126, 35);
      cancelBtn.TabIndex=1;
      cancelBtn.Text="Cancel";

      AutoScaleBaseSize=new System.Drawing.Size(6, 15);
      ClientSize=new System.Drawing.Size(397, 429);
      Controls.Add(purchaseTrialLink);
      Controls.Add(purchaseLicenseLink);
      Controls.Add(purchaseTrialLbl);
      Controls.Add(purchaseLicenseLbl);
      Controls.Add(description);
      Controls.Add(note);
      Controls.Add(noteTitle);
      Controls.Add(descriptionTitle);
      Controls.Add(cancelBtn);
      Controls.Add(okBtn);
      Controls.Add(activationCodesTB);
      FormBorderStyle=FormBorderStyle.FixedSingle;
      Name="ActivationForm";
      Text="Install Activation Codes";
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion

    private void OKBtn_Click(object sender, EventArgs e)
    {
      string  codes=activationCodesTB.Text;

      // Only these three sequences are removed, so a lone "\n" stays; "AB CD\r\nEF" becomes
      // "ABCDEF".
      codes=codes.Replace(" ", string.Empty);
      codes=codes.Replace("\r\n", string.Empty);
      codes=codes.Replace("\t", string.Empty);

      if(LicenseHelper.IsActivationKey(LicenseHelper.ExtractDateCode(codes)))
      {
        // The extracted code, not the raw text, is both validated and written.
        codes=LicenseHelper.ExtractDateCode(codes);
        LicenseHelper.WriteRegistryValue("ActivationCodes", codes);
        DialogResult result=MessageBox.Show("Activation code or codes successfully installed.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else
        MessageBox.Show("Please enter valid activation code(s) and try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    private void purchaseLicenseLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      ComHelper.OpenUrl("http://licensing.example/app/x84IDp");
    }

    private void purchaseTrialLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      ComHelper.OpenUrl("http://licensing.example/app/6gojYH");
    }

    /// <summary>
    /// InitializeComponent must run first because every control field and event hookup is created
    /// there.
    /// </summary>
    public TextInputDialog()
    {
      InitializeComponent();
    }
  }
}
