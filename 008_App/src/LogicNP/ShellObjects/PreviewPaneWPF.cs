/*
 * Embeds a Windows Forms PreviewHost in WPF and forwards preview calls to it. The field
 * initializer creates the host, and then the constructor validates the license, creates the host's
 * window handle and makes it the Child. LoadPreview and UnloadPreview only delegate to that single
 * instance.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using App.Interop;

namespace LogicNP.ShellObjects
{
	/// <summary>
	/// Represents a Windows Preview Pane Control.
	/// </summary>
	[LicenseProvider(typeof(TrialLicenseProvider))]
	[DescriptionAttribute("Displays previews of files like the Windows Explorer in Vista and later OS.")]
	public class PreviewPaneWPF : WindowsFormsHost
	{
		#region Constructor
		static PreviewPaneWPF()
		{
			// Makes WPF look up a default style keyed by this type instead of the base host type.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviewPaneWPF), new
			FrameworkPropertyMetadata(typeof(PreviewPaneWPF))); 
		}

		/// <summary>
		/// Constructor of Shell Preview Pane Control.
		/// </summary>
		public PreviewPaneWPF()
		{
			// LicenseManager.Validate throws a LicenseException when no valid license is granted,
			// so construction stops before the host is attached.
			License lic = LicenseManager.Validate(typeof(PreviewPaneWPF), this);
			// Reading Handle forces the hosted control's native window to be created before it is
			// assigned as Child.
			IntPtr h = previewPane.Handle;
			this.Child = previewPane;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Clears the current preview. The UnloadPreview() method is called when the shell is notified that the selection has changed before LoadPreview() is called.
		/// </summary>
		public void UnloadPreview()
		{
			previewPane.UnloadPreview();
		}

		/// <summary>
		/// Loads the preview file
		/// </summary>
		/// <param name="file">file to be displayed in the Preview Pane.</param>
		/// <returns>true if successful. Otherwise, false</returns>
		public bool LoadPreview(string file)
		{
			return previewPane.LoadPreview(file);
		}

		#endregion

		#region Private 
		private PreviewHost previewPane = new PreviewHost();
		#endregion
	}
}
