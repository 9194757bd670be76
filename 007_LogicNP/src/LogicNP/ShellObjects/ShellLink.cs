/*
 * Keeps the settings of one Windows shortcut in memory and writes them to a .lnk file through the
 * shell's link object. The target is held either as a path or as a copied item identifier list,
 * and assigning one clears the flag for the other; SaveToFileInternal uses whichever flag is set,
 * checking the path first. Every property getter checks mostRecentPathIsSet, which assigning a
 * target or loading sets, while Clear and CreateInstances reset all fields and flags. The component owns the stored identifier list and
 * frees it when it is replaced, cleared or disposed. Static handlers open dialogs, help, samples
 * and web pages.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AppBar;
using App.Interop;

namespace LogicNP.ShellObjects
{
	[Description("Create and manipulate shortcut (*.lnk) files.")]
	[Designer("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
	[LicenseProvider(typeof(TrialLicenseProvider))]
	public partial class ShellLink : Component
	{
		/// <summary>
		/// Default show command that Clear stores in currentShowCmd, matching the Win32 value for a
		/// normal window.
		/// </summary>
		private const int		SW_SHOWNORMAL						= 1;

		/// <summary>
		/// Native helper used to free the stored identifier list and passed to
		/// BrowserLauncher.CloneItemIdList when copying it.
		/// </summary>
		private IMemoryAllocator	shellLinkNative				= null;
		/// <summary>
		/// Passed to BrowserLauncher.GetItemIdList so that CurrentPidl can build an identifier list from
		/// a target path.
		/// </summary>
		private IShellFolderNative	itemFactory					= null;

		/// <summary>
		/// Every public getter throws InvalidOperationException while this flag is false; assigning
		/// a target path or identifier list, or loading a link, sets it, and Clear sets it back to
		/// false.
		/// </summary>
		private bool			mostRecentPathIsSet					= false;
		/// <summary>
		/// At most one of this flag and targetPathIsSet is true, because each assignment method
		/// clears the other; SaveToFileInternal checks targetPathIsSet first.
		/// </summary>
		private bool			mostRecentPidlIsSet					= false;
		private bool			targetPathIsSet						= false;

	    License license=null;

		private string			currentArguments					= null;
		private string			currentDescription					= null;
		private short			currentHotkey						= 0;
		private string			currentIconFile						= null;
		private int				currentIconIndex					= 0;
		/// <summary>
		/// Identifier list owned by this component; it is freed before being replaced, in Clear,
		/// and in Dispose.
		/// </summary>
		private IntPtr			mostRecentPidlAllocation;
		private int				currentShowCmd;
		private string			currentWorkingDirectory				= null;
		private string			currentTargetPath					= null;

		private IContainer components = null;


		[Browsable(false),
		Description("Gets or sets the command-line arguments associated with the shell link."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Arguments
		{
			get
			{
				// Each getter runs the same guard, so reading any property fails until a target
				// is assigned or a link loaded, even though the setters always succeed.
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				return this.currentArguments;
			}
			set { this.currentArguments = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Description("Gets or sets the description for the shell link.")]
		public string Description
		{
			get
			{
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				return this.currentDescription;
			}
			set { this.currentDescription = value; }	
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Description("Gets or sets the hot key for the shell link.")]
		public Hotkey Hotkey
		{
			get
			{
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				// The hotkey is stored as a short, so the Hotkey value is cast to and from its
				// 16-bit form without any range check.
				return (Hotkey) this.currentHotkey;
			}
			set { this.currentHotkey = (short)value; }
		}

		[Description("Gets or sets the path of the icon for the shell link."),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string IconFile
		{
			get
			{
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				return this.currentIconFile;
			}
			set { this.currentIconFile = value; }
		}

		[Description("Gets or sets the index of the icon in the icon file for the shell link."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		public int IconIndex
		{
			get
			{
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				return this.currentIconIndex;
			}
			set { this.currentIconIndex = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Description("Gets or sets the fully qualified shell item identifier list for the target of the shell link.")]
		public IntPtr PIDL
		{
			get
			{
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				// Returns a new copy or a newly built list rather than the stored allocation, so
				// the stored pointer stays owned by this component.
				return CurrentPidl;
			}
			// The caller's pointer is copied, so the caller keeps ownership of the list it passed
			// in.
			set { AssignMostRecentPidlAllocation (value); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Gets or sets the show command for the shell link."),
		Browsable(false)]
		public ShowCommand ShowCommand
		{
			get
			{
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				return (ShowCommand) currentShowCmd;
			}
			set { this.currentShowCmd = (int)value; }
		}

		[Description("Gets or sets the full path of the target of the shell link."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		public string TargetPath
		{
			get
			{
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				return GetTargetPath();
			}
			// Only records the path and switches the target mode; the path is not checked until
			// SaveToFile hands it to the shell.
			set { AssignTargetPath(value); }		
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Description("Gets or sets the working directory for the shell link.")]
		public string WorkingDirectory
		{
			get
			{
				if ( false == mostRecentPathIsSet )
					throw new InvalidOperationException("Target must be specified before assigning other shortcut properties.");
				return currentWorkingDirectory;
			}
			set { this.currentWorkingDirectory = value; }
		}

		/// <summary>
		/// Disposes of the component, controls and resources.
		/// </summary>
		/// <param name="disposing">Whether it is disposing.</param>
		protected override void Dispose( bool disposing )
		{
			// Managed members are released only on an explicit Dispose, but the native identifier
			// list below is freed on both paths.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
	            if (license != null)
	            {
	                license.Dispose();
	                license = null;
	            }
			}
			if (mostRecentPidlAllocation != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem (mostRecentPidlAllocation);
				mostRecentPidlAllocation = IntPtr.Zero;
			}
			shellLinkNative = null;
			itemFactory = null;
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		public ShellLink()
		{
			CreateInstances();
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		public ShellLink(IContainer container)
		{
			// The component is added to the container before license validation, so it stays
			// registered there even if validation throws.
			container.Add(this);
			CreateInstances();
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		private void CreateInstances()
		{
            // Validation runs first, so if LicenseManager.Validate throws a LicenseException, no
            // native objects are created.
            license = LicenseManager.Validate(typeof(ShellLink), this);
			// The stored pointer is initialised before Clear runs, because Clear frees it whenever
			// it is not IntPtr.Zero.
			mostRecentPidlAllocation			= NativeMethods.NullPointer;
			mostRecentPathIsSet					= false;
			shellLinkNative						= NativeMethods.GetShellMalloc();
			itemFactory							= NativeMethods.GetDesktopFolder();
			Clear ();
		}

		/// <summary>
		/// Resets the properties of the (*.lnk) file to default values.
		/// </summary>
		public void Clear ()
		{
			currentArguments		= String.Empty;
			currentDescription		= String.Empty;
			currentHotkey			= 0;
			currentIconFile			= String.Empty;
			currentIconIndex		= 0;

            // The old list is freed here, but the pointer is reset to zero whether or not a free
            // took place, so a second Clear does nothing.
            if (mostRecentPidlAllocation != IntPtr.Zero)
				shellLinkNative.Free (mostRecentPidlAllocation);

            mostRecentPidlAllocation = IntPtr.Zero;
			currentShowCmd			= SW_SHOWNORMAL;
			currentWorkingDirectory	= String.Empty;

			currentTargetPath		= String.Empty;
			// Resetting all three flags means the next save returns false until a new target path
			// or identifier list is assigned.
			mostRecentPathIsSet		= false;
			mostRecentPidlIsSet		= false;
			targetPathIsSet			= false;
		}

		/// <summary>
		/// Loads the shell link from the specified shell link (*.lnk) file.
		/// </summary>
		/// <param name="lnkPath">The path of the shell link (*.lnk) file to load.</param>
		/// <returns>Returns true if lnkPath is loaded successfully.</returns>
		public bool LoadFromFile (string lnkPath)
		{
			// Loads with a fixed default flag value and, unlike the overload that takes flags,
			// does not call TrialLicenseProvider.CheckTrial.
			return LoadFromFileInternal(lnkPath, 121);
		}

		/// <summary>
		/// Loads the shell link from the specified shell link (*.lnk) file using the specified flags.
		/// </summary>
		/// <param name="lnkPath">The path of the shell link (*.lnk) file to load.</param>
		/// <param name="loadFlags">Flags to adjust default loading behavior.</param>
		/// <returns>Returns true if lnkPath is loaded successfully.</returns>
		public bool LoadFromFile (string lnkPath, ShellLinkLoadFlags loadFlags)
		{
			TrialLicenseProvider.CheckTrial(typeof(ShellLink),10);
			return LoadFromFileInternal(lnkPath, (int) loadFlags);
		}


		/// <summary>
		/// Saves the current shell link (*.lnk) file properties to the specified path.
		/// </summary>
		/// <param name="lnkPath">The path where this shell link (*.lnk) file is to be saved.</param>
		/// <returns>Returns true if lnkPath is saved successfully.</returns>
		public bool SaveToFile (string lnkPath)
		{
			TrialLicenseProvider.CheckTrial(typeof(ShellLink),10);
			return this.SaveToFileInternal (lnkPath);
		}

		/// <summary>
		/// Builds a new shell link object on every call and returns false at the first setter that
		/// fails, so a partly configured object is never saved.
		/// </summary>
		private bool SaveToFileInternal (string lnkPath)
		{
			INativeCollection2 shellLink		= null;
			IFileLoader persistFile	= null;

			try
			{
				ShellLinkCoClass coClass	= new ShellLinkCoClass ();
				shellLink					= coClass as INativeCollection2;
				if (shellLink == null)
					return false;

				persistFile					= shellLink as IFileLoader;
				if (persistFile == null)
					return false;

				// A path target takes precedence, and with neither target set the method returns
				// false before any other property is applied.
				if (this.targetPathIsSet)
				{
					if (!NativeMethods.Succeeded (shellLink.SetPath (currentTargetPath)))
						return false;
				}
				else if (this.mostRecentPidlIsSet)
				{
					if (!NativeMethods.Succeeded (shellLink.SetIDList (mostRecentPidlAllocation)))
						return false;
				}
				else
				{
					return false;
				}

				// An empty description is skipped, so the shell object keeps its default
				// description instead of receiving an empty string.
				if (currentDescription != String.Empty)
				{
					if (!NativeMethods.Succeeded (shellLink.SetDescription (currentDescription)))
						return false;
				}

				// With no icon file the target path is used, paired with currentIconIndex; when
				// the target is an identifier list, currentTargetPath may be the empty string left
				// by Clear.
				if (currentIconFile == String.Empty)
				{
					if (!NativeMethods.Succeeded (shellLink.SetIconLocation (currentTargetPath, currentIconIndex)))
						return false;
				}
				else
				{
					if (!NativeMethods.Succeeded (shellLink.SetIconLocation (currentIconFile, currentIconIndex)))
						return false;
				}

				if (!NativeMethods.Succeeded (shellLink.SetArguments (currentArguments)))
					return false;

				if (!NativeMethods.Succeeded (shellLink.SetShowCmd (currentShowCmd)))
					return false;

				if (!NativeMethods.Succeeded (shellLink.SetWorkingDirectory (currentWorkingDirectory)))
					return false;

				// The hotkey is the only setter whose result is not checked before the file is
				// written.
				shellLink.SetHotkey (currentHotkey);

				// Save is called only after every checked setter has succeeded; its result decides
				// the return value.
				int result= persistFile.Save (lnkPath, true); 

				if (!NativeMethods.Succeeded (result))
					return false;

				return true;
			}
			finally
			{
				// Only the local references are cleared; the shell object is not released
				// explicitly here.
				persistFile = null;
				shellLink = null;
			}
		}

		unsafe bool LoadFromFileInternal(String shellLinkFile, int flags)
		{
			INativeCollection2 nativeShellLink = null;
			IFileLoader persistFile = null;
			
			try
			{
				// reset everything we know about the link
				Clear();

				int hr;
				
				object coClass = new ShellLinkCoClass();
				nativeShellLink = coClass as INativeCollection2;
				if (nativeShellLink == null)
					return false;
				persistFile = nativeShellLink as IFileLoader;
				if (persistFile == null)
					return false;
				
				hr = persistFile.Load(shellLinkFile, 0);
				if (!NativeMethods.Succeeded(hr))
				{
					return false;
				}
				
				hr = nativeShellLink.Resolve(NativeMethods.NullPointer, (uint)flags);
				if (!NativeMethods.Succeeded(hr))
				{
					return false;
				}

				mostRecentPathIsSet = true;

				byte* buffer = stackalloc byte[2500];
				IntPtr pBuffer = new IntPtr(buffer);
				
				hr = nativeShellLink.GetArguments(pBuffer, 260);
				if (NativeMethods.Succeeded(hr))
				{
					currentArguments = Marshal.PtrToStringAnsi(pBuffer);
				}
				hr = nativeShellLink.GetDescription(pBuffer, 260);
				if (NativeMethods.Succeeded(hr))
				{
					currentDescription = Marshal.PtrToStringAnsi(pBuffer);
				}
				
				hr = nativeShellLink.GetHotkey(ref currentHotkey);
				
				hr = nativeShellLink.GetIconLocation(pBuffer, 260, ref currentIconIndex);
				if (NativeMethods.Succeeded(hr))
				{
					currentIconFile = Marshal.PtrToStringAnsi(pBuffer);
				}
				
				hr = nativeShellLink.GetIDList(ref mostRecentPidlAllocation);
				if (hr == 0)
					mostRecentPidlIsSet = true;
				else {
					mostRecentPidlIsSet = false;
					mostRecentPidlAllocation = NativeMethods.NullPointer;
				}
				
				hr = nativeShellLink.GetPath(pBuffer, 260, NativeMethods.NullPointer, (uint) 2);
				if (hr == 0)
				{
					currentTargetPath = Marshal.PtrToStringAnsi(pBuffer);
					targetPathIsSet = true;
				}
				else
					targetPathIsSet = false;
				
				hr = nativeShellLink.GetShowCmd(ref currentShowCmd);
				
				hr = nativeShellLink.GetWorkingDirectory(pBuffer, 260);
				if (NativeMethods.Succeeded(hr))
				{
					currentWorkingDirectory = Marshal.PtrToStringAnsi(pBuffer);
				}
				
				return true;
			}
			finally
			{
				persistFile = null;
				nativeShellLink = null;
			}
		}
		
		unsafe string GetTargetPath()
		{
			if (targetPathIsSet)
			{
				return currentTargetPath;
			}
			if (mostRecentPidlIsSet)
			{
				byte* buffer = stackalloc byte[1000];
				IntPtr pBuffer = new IntPtr(buffer);
				if (NativeMethods.SHGetPathFromIDList(mostRecentPidlAllocation, pBuffer) != 0)
					return Marshal.PtrToStringAuto(pBuffer);
				else
					return String.Empty;
			}
			else
			{
				return String.Empty;
			}
		}
		
		/// <summary>
		/// The previously stored identifier list is not freed here; it stays allocated until a new
		/// list is assigned, Clear runs, or the component is disposed.
		/// </summary>
		private void AssignTargetPath (string pTargetPath)
		{
			mostRecentPidlIsSet		= false;
			currentTargetPath		= pTargetPath;
			targetPathIsSet			= true;
			mostRecentPathIsSet		= true;
		}

		/// <summary>
		/// Frees the previous list before storing a copy, so repeated assignments keep only one
		/// allocation alive.
		/// </summary>
		private void AssignMostRecentPidlAllocation (IntPtr pMostRecentPidlAllocation)
		{
			targetPathIsSet = false;
			
			// free old pidl allocation 
			if (mostRecentPidlAllocation != IntPtr.Zero)
				shellLinkNative.Free (mostRecentPidlAllocation);

			// set the pidl 
			mostRecentPidlAllocation = BrowserLauncher.CloneItemIdList (shellLinkNative, pMostRecentPidlAllocation);

			mostRecentPidlIsSet = true;
			mostRecentPathIsSet = true;
		}

		private IntPtr CurrentPidl
		{
			get 
			{ 
				// With neither flag set, the getter returns NativeMethods.NullPointer instead of
				// throwing an exception.
				if (this.mostRecentPidlIsSet)
					return BrowserLauncher.CloneItemIdList (shellLinkNative, this.mostRecentPidlAllocation);
				else 
				{
					if (this.targetPathIsSet)
					{
						IntPtr result = BrowserLauncher.GetItemIdList (itemFactory, currentTargetPath);
						return result;
					}
					else
						return NativeMethods.NullPointer;
				}
			}
		}

		/// <summary>
		/// Shows the About dialog.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		public static void OnAbout (Object sender, EventArgs e)
		{
			// Shows the About dialog modally, so the caller is blocked until the dialog is closed.
			PropertiesForm dlg	= new PropertiesForm ("ShellObjects");
			dlg.ShowDialog ();
		}

		/// <summary>
		/// Opens the registration dialog.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		public static void OnRegister (Object sender, System.EventArgs e)
		{
			// The dialog result is stored but never read, so the handler behaves the same
			// whichever button closes the form.
			CleanerForm dlg = new CleanerForm();
			DialogResult result = dlg.ShowDialog ();
		}

		/// <summary>
		/// Opens the vendor's contact address.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		public static void OnContact (Object sender, System.EventArgs e)
		{
			BrowserLauncher.OpenAddress("contact@vendor.example");
		}

		/// <summary>
		/// Opens the Help file included in the installation.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		public static void OnOpenHelp (Object sender, System.EventArgs e)
		{
			string path= BrowserLauncher.GetInstallDirectory ();

			// Returns silently when no installation path is found, so the handler opens nothing
			// and shows no error.
			if (path==null || path==String.Empty)
				return;

			// Path.Combine adds a separator only when the installation path lacks one.
			path= Path.Combine (path, "ShellObjects.hlp");
			
			BrowserLauncher.OpenFolder (path);
		}

		/// <summary>
		/// Opens the Samples included in the installation.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		public static void OnOpenSamples (Object sender, System.EventArgs e)
		{
			string path= BrowserLauncher.GetInstallDirectory ();

			if (path==null || path==String.Empty)
				return;

			// Uses the same lookup as OnOpenHelp but opens the samples archive instead of the help
			// file.
			path= Path.Combine (path, "Samples.zip");

			BrowserLauncher.OpenFolder (path);
		}

		/// <summary>
		/// Opens the ordering site in the default browser.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		public static void OnViewOrderInfo (Object sender, System.EventArgs e)
		{
			BrowserLauncher.OpenUrl ("http://www.vendor.example/order.aspx");
		}
	}
}
