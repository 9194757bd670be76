using System;
using System.Drawing;
using System.Windows.Forms;

namespace FlagEditors
{
  /// <summary>
  /// Information dialog that stays on top and opens its four links through Helper.OpenURL.
  /// </summary>
  internal class NoticeForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label labelMessage;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.LinkLabel llhomepage;
    private System.Windows.Forms.LinkLabel llforum;
    private System.Windows.Forms.LinkLabel llsupport;
    private System.Windows.Forms.LinkLabel llbuy;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public NoticeForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    /// <summary>
    /// Use this constructor to show a message; the parameterless one keeps the designer text.
    /// </summary>
    internal NoticeForm(string message)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // Set after InitializeComponent, which would otherwise overwrite it with the designer
      // default.
      labelMessage.Text = message;

      label4.Text = ResourceStringTable.ReadPackedString(975);

    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Child components are released only on an explicit dispose, not from the finalizer.
      if( disposing )
        if (components != null)
          components.Dispose();
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.labelMessage = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.llhomepage = new System.Windows.Forms.LinkLabel();
      this.llforum = new System.Windows.Forms.LinkLabel();
      this.llsupport = new System.Windows.Forms.LinkLabel();
      this.llbuy = new System.Windows.Forms.LinkLabel();
      
      this.SuspendLayout();

      this.label1.Font = new System.Drawing.Font(ResourceStringTable.ReadPackedString(1), 7.8F, (System.Drawing.FontStyle.Bold), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label1.Location = new System.Drawing.Point(12, 12);
      this.label1.Name = ResourceStringTable.ReadPackedString(42);
      this.label1.Size = new System.Drawing.Size(344, 32);
      this.label1.TabIndex = 0;
      this.label1.Text = ResourceStringTable.ReadPackedString(55);

      this.label4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.label4.Font = new System.Drawing.Font(ResourceStringTable.ReadPackedString(1), 7.8F, (System.Drawing.FontStyle.Bold), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label4.Location = new System.Drawing.Point(342, 12);
      this.label4.Name = ResourceStringTable.ReadPackedString(120);
      this.label4.Size = new System.Drawing.Size(210, 32);
      this.label4.TabIndex = 0;
      this.label4.Text = ResourceStringTable.ReadPackedString(143);
      this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
      
      this.labelMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.labelMessage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.labelMessage.Location = new System.Drawing.Point(14, 44);
      this.labelMessage.Name = ResourceStringTable.ReadPackedString(162);
      this.labelMessage.Size = new System.Drawing.Size(538, 118);
      this.labelMessage.TabIndex = 1;
      this.labelMessage.Text = ResourceStringTable.ReadPackedString(183);

      this.label6.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.label6.Location = new System.Drawing.Point(42, 162);
      this.label6.Name = ResourceStringTable.ReadPackedString(196);
      this.label6.Size = new System.Drawing.Size(246, 28);
      this.label6.TabIndex = 0;
      this.label6.Text = ResourceStringTable.ReadPackedString(209);
      this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      
      this.label7.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.label7.Location = new System.Drawing.Point(42, 237);
      this.label7.Name = ResourceStringTable.ReadPackedString(230);
      this.label7.Size = new System.Drawing.Size(246, 28);
      this.label7.TabIndex = 0;
      this.label7.Text = ResourceStringTable.ReadPackedString(243);
      this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.label3.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.label3.Location = new System.Drawing.Point(269, 237);
      this.label3.Name = ResourceStringTable.ReadPackedString(290);
      this.label3.Size = new System.Drawing.Size(246, 28);
      this.label3.TabIndex = 0;
      this.label3.Text = ResourceStringTable.ReadPackedString(303);
      this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      
      this.label5.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.label5.Location = new System.Drawing.Point(269, 162);
      this.label5.Name = ResourceStringTable.ReadPackedString(326);
      this.label5.Size = new System.Drawing.Size(246, 28);
      this.label5.TabIndex = 0;
      this.label5.Text = ResourceStringTable.ReadPackedString(339);
      this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.llhomepage.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.llhomepage.Location = new System.Drawing.Point(42, 190);
      this.llhomepage.Name = ResourceStringTable.ReadPackedString(376);
      this.llhomepage.Size = new System.Drawing.Size(246, 26);
      this.llhomepage.TabIndex = 2;
      this.llhomepage.TabStop = true;
      this.llhomepage.Text = ResourceStringTable.ReadPackedString(397);
      this.llhomepage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.llhomepage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llhomepage_LinkClicked);

      this.llforum.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.llforum.Location = new System.Drawing.Point(269, 190);
      this.llforum.Name = ResourceStringTable.ReadPackedString(440);
      this.llforum.Size = new System.Drawing.Size(246, 26);
      this.llforum.TabIndex = 2;
      this.llforum.TabStop = true;
      this.llforum.Text = ResourceStringTable.ReadPackedString(461);
      this.llforum.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.llforum.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llforum_LinkClicked);

      this.llsupport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.llsupport.Location = new System.Drawing.Point(269, 265);
      this.llsupport.Name = ResourceStringTable.ReadPackedString(528);
      this.llsupport.Size = new System.Drawing.Size(246, 26);
      this.llsupport.TabIndex = 2;
      this.llsupport.TabStop = true;
      this.llsupport.Text = ResourceStringTable.ReadPackedString(551);
      this.llsupport.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.llsupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llsupport_LinkClicked);

      this.llbuy.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.llbuy.Location = new System.Drawing.Point(42, 265);
      this.llbuy.Name = ResourceStringTable.ReadPackedString(620);
      this.llbuy.Size = new System.Drawing.Size(246, 25);
      this.llbuy.TabIndex = 2;
      this.llbuy.TabStop = true;
      this.llbuy.Text = ResourceStringTable.ReadPackedString(643);
      this.llbuy.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.llbuy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llbuy_LinkClicked);

      this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
      this.ClientSize = new System.Drawing.Size(570, 304);
      this.Controls.Add(this.llbuy);
      this.Controls.Add(this.llsupport);
      this.Controls.Add(this.llforum);
      this.Controls.Add(this.llhomepage);
      this.Controls.Add(this.labelMessage);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = ResourceStringTable.ReadPackedString(706);
      this.Text = ResourceStringTable.ReadPackedString(723);
      this.TopMost = true;
      this.Load += new System.EventHandler(this.abResizeRootForm_Load); 

      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Load runs after both constructors, so the heading and caption set here replace any earlier
    /// text.
    /// </summary>
    private void abResizeRootForm_Load(object sender, System.EventArgs e)
    {

      label1.Text = ResourceStringTable.ReadPackedString(772); 

      this.Text = ResourceStringTable.ReadPackedString(845);
    }

    /// <summary>
    /// Each link handler passes a resource string to ShellApi; homepage, forum and support reuse
    /// the string shown as the link text.
    /// </summary>
    private void llhomepage_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      
      LogicNP.FolderViewControl.Helper.OpenURL(ResourceStringTable.ReadPackedString(397));
    }

    private void llforum_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      
      LogicNP.FolderViewControl.Helper.OpenURL(ResourceStringTable.ReadPackedString(461));
    }

    private void llsupport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      
      LogicNP.FolderViewControl.Helper.OpenURL(ResourceStringTable.ReadPackedString(551));
    }

    private void llbuy_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      
      // Unlike the other links, this one opens a different string from the one shown as its text.
      LogicNP.FolderViewControl.Helper.OpenURL(ResourceStringTable.ReadPackedString(886));
    }
  }
}
