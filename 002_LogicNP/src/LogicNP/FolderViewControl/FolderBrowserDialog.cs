/*
 * Wraps a folder-browsing form that holds a folder view, exposing dialog settings as properties
 * and applying them when the dialog is shown. Most settings are kept in fields and only pushed to
 * the form in ShowDialog, while Description and Caption write straight through to the form.
 * ShowDialog picks one root source by precedence, preselects a path, then shows the form modally.
 * A design-time editor uses the same component to let a path property be chosen by browsing.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.Design;
using Microsoft.Win32;
using System.Security.Permissions;

namespace LogicNP.FolderViewControl
{
  /// <summary>
  /// Ready-to-use FolderBrowserDialog replacement which uses the FolderView Control.
  /// </summary>
	[Description("Ready-to-use FolderBrowserDialog replacement which uses the FolderView Control.")]
	public class FolderBrowserDialog : Component
	{
		public FolderBrowserDialog() : this(null) {}
		/// <summary>
		/// Adding itself to the container lets the container dispose this component, and with it
		/// the owned form.
		/// </summary>
		public FolderBrowserDialog(System.ComponentModel.IContainer container)
		{
			if (container != null)
				container.Add(this);
		}

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public FolderView FolderView
    {
      get {return _Dialog.folderViewControl;}
    }

    public System.Windows.Forms.Form FolderBrowserDialogForm
    {
      get {return _Dialog;}
    }

    [Browsable(false)]
    public PIDL RootFolderPIDL
    {
      get {return m_RootPIDL;}
      set {m_RootPIDL = value;}
    }

		[DefaultValue(true)]
    public bool ShowNewFolderButton
    {
      get {return m_ShowNewFolderButton;}
      set
      {
        m_ShowNewFolderButton = value;
        _Dialog.btnMakeNewFolder.Visible = value;
      }
    }

		[DefaultValue("")]
    public string Description
    {
      get {return _Dialog.lblDescription.Text;}
      set {_Dialog.lblDescription.Text = value;}
    }

		[DefaultValue("Browse Folder")]
    public string Caption
    {
      get {return _Dialog.Text;}
      set {_Dialog.Text = value;}
    }

		[DefaultValue("")]
    [Editor(typeof(FlagEditors.SelectedPathEditor), typeof(UITypeEditor))]
    public string SelectedPath
    {
      // At design time this returns the stored value. At run time it returns the form's selection,
      // so a value set before showing only seeds the initial selection and reading it afterwards
      // gives the chosen folder.
      get
      {
        if (DesignMode)
          return m_SelectedPath;
        return _Dialog.selectedPath;
      }
      set{m_SelectedPath = value;}
    }

		[DefaultValue(typeof(System.Environment.SpecialFolder), "Desktop")]
    public System.Environment.SpecialFolder RootFolder
    {
      get {return m_SpecialFolder;}
      set
      {
        if (m_SpecialFolder != value)
          m_SpecialFolder = value;
      }
    }

		[DefaultValue("")]
    [Editor(typeof(FlagEditors.SelectedPathEditor), typeof(UITypeEditor))]
    public string RootFolderPath
    {
      get {return m_RootPath;}
      set {m_RootPath = value;}
    }

    public DialogResult ShowDialog()
    {
      return ShowDialog(null);
    }

    public DialogResult ShowDialog(System.Windows.Forms.IWin32Window owner)
    {
      // Reading Handle creates the folder view's window if it does not exist yet, before its root
      // and selection are set.
      IntPtr winhandle = _Dialog.folderViewControl.Handle;
      // Only one root source is applied: a set PIDL wins over a non-empty RootFolderPath, which
      // wins over RootFolder. Desktop leaves the control's root as it is.
      if (m_RootPIDL != null)
        _Dialog.folderViewControl.RootPIDL= m_RootPIDL;
      else if (m_RootPath != null && m_RootPath.Length > 0)
        _Dialog.folderViewControl.RootFolder = RootFolderPath;
      else if (m_SpecialFolder != Environment.SpecialFolder.Desktop)
        _Dialog.folderViewControl.SetSpecialFolderAsRoot((SpecialFolders)m_SpecialFolder);
      if (m_SelectedPath != null && m_SelectedPath.Length > 0)
      {
        bool selected = _Dialog.folderViewControl.SelectNode(m_SelectedPath, true);
      }
      // Reapplies the stored flag so the button matches ShowNewFolderButton even if it was changed
      // through FolderBrowserDialogForm.
      _Dialog.btnMakeNewFolder.Visible = m_ShowNewFolderButton;
      try
      {
        PropertyInfo prop = typeof(System.Windows.Forms.Form).GetProperty("ShowWithoutActivation");
        if (prop != null)
          prop.SetValue(_Dialog, false, null);
      }
      catch{}
      return _Dialog.ShowDialog(owner);
    }

    /// <summary>
    /// RootFolderPIDL, RootFolderPath and Caption are left unchanged.
    /// </summary>
    public void Reset()
    {
      m_SpecialFolder = Environment.SpecialFolder.Desktop;
      this.Description = string.Empty;
      this.SelectedPath = string.Empty;
      this.ShowNewFolderButton = true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && _Dialog != null)
        _Dialog.Dispose();
      base.Dispose(disposing);
    }

    #region Private Variables
    PIDL m_RootPIDL = null;
		private string m_SelectedPath;
		private System.Environment.SpecialFolder m_SpecialFolder = Environment.SpecialFolder.Desktop;
		private string m_RootPath;
    bool m_ShowNewFolderButton = true;
    /// <summary>
    /// Created together with the component, so FolderView and the form's properties can be used
    /// before ShowDialog. The same form is reused for every call.
    /// </summary>
    FolderBrowserDialogForm _Dialog = new FolderBrowserDialogForm();
    #endregion
	}
}

namespace FlagEditors
{
  internal class SelectedPathEditor :System.Drawing.Design.UITypeEditor
	{
		/// <summary>
		/// Created on the first edit and kept for later edits by this editor instance.
		/// </summary>
		private LogicNP.FolderViewControl.FolderBrowserDialog m_Dialog = null;

		public SelectedPathEditor()
		{
		}

		/// <summary>
		/// Any result other than OK returns the incoming value, so cancelling leaves the property
		/// as it was.
		/// </summary>
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (m_Dialog == null)
				m_Dialog = new LogicNP.FolderViewControl.FolderBrowserDialog();
			if (m_Dialog.ShowDialog() != DialogResult.OK)
				return value;
			return m_Dialog.SelectedPath;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
