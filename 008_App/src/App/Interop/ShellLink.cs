using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.ShellObjects;


namespace App.Interop
{
	/// <summary>
	/// A managed object that is used to create and manipulate shortcut (*.lnk) files.
	/// </summary>
	[Description("Create and manipulate shortcut (*.lnk) files.")]
	[Designer("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
	internal class ShellLink : System.ComponentModel.Component
	{
		#region Private Member Variables

		IContainer components = null;

		IMemoryAllocator allocator = null;

		IShellFolderNative desktopFolder = null;

		IntPtr ppidl = IntPtr.Zero;

		bool shellLinkLoaded = false;

		// true when the target is known by its item identifier list
		bool IsOwnerRunning;

		// true when the target is known by its path
		bool scope;

		License license = null;

		string path;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the command-line arguments associated with the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the command-line arguments associated with the shell link.")]
		public string Arguments
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return arguments;
			}
			set { arguments = value; }
		}
		string arguments;
		
		/// <summary>
		/// Gets or sets the full path of the target of the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the full path of the target of the shell link.")]
		public string TargetPath
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return LoadTarget();
			}
			set { StoreTarget(value); }
		}

		/// <summary>
		/// Gets or sets the path of the icon for the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the path of the icon for the shell link.")]
		public string IconPath
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return iconPath;
			}
			set { iconPath = value; }
		}
		string iconPath;
		
		/// <summary>
		/// Gets or sets the index of the icon in the icon file for the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the index of the icon in the icon file for the shell link.")]
		public int IconIndex
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return iconIndex;
			}
			set { iconIndex = value; }
		}
		int iconIndex;
		
		/// <summary>
		/// Gets or sets the working directory for the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the working directory for the shell link.")]
		public string WorkingDirectory
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return workingDirectory;
			}
			set {
				workingDirectory = value;
			}
		}
		string workingDirectory;
		
		/// <summary>
		/// Gets or sets the hot key for the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the hot key for the shell link.")]
		public Hotkey HotKeyCode
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return (Hotkey)hotkey;
			}
			set {
				hotkey = (short)value;
			}
		}
		short hotkey;
		
		/// <summary>
		/// Gets or sets the show command for the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the show command for the shell link.")]
		public ShowCommand ShowState
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return (ShowCommand)showCommand;
			}
			set {
				showCommand = (int)value;
			}
		}
		int showCommand;
		
		
		/// <summary>
		/// Gets or sets the fully qualified shell item identifier list for the target of the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the fully qualified shell item identifier list for the target of the shell link.")]
		public IntPtr ItemIdList
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return LoadIDList();
			}
			set {
				StoreIDList(value);
			}
		}
		
		/// <summary>
		/// Gets or sets the description for the shell link.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets the description for the shell link.")]
		public string Description
		{
			get {
				if (!shellLinkLoaded)
				{
					throw new InvalidOperationException("Shell link not loaded.");
				}
				return description;
			}
			set {
				description = value;
			}
		}
		string description;
		
		#endregion
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ShellLink"/> class.
		/// </summary>
		public ShellLink()
		{
				Initialize();
				InitializeComponent();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ShellLink"/> class.
		/// </summary>
		public ShellLink(IContainer container)
		{
			container.Add(this);
			Initialize();
			InitializeComponent();
		}
		
		/// <summary>
		/// Cleans up the ShellLink object.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
					
				if (license != null) {
					license.Dispose();
					license = null;
				}
			}
			if (ppidl != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(ppidl);
				ppidl = IntPtr.Zero;
			}
			allocator = null;
			desktopFolder = null;
			
			base.Dispose(disposing);
		}
		
		void InitializeComponent()
		{
		}
		
		void Initialize()
		{
			ppidl = NativeMethods.NullHandle;
			shellLinkLoaded = false;
			allocator = NativeMethods.GetShellMalloc();
			desktopFolder = NativeMethods.GetDesktopFolder();
			
			SetDefault();
		}
		
		void SetDefault()
		{
			// set up the members with default values
			arguments = String.Empty;
			description = String.Empty;
			hotkey = 0;
			iconPath = String.Empty;
			iconIndex = 0;
			if (ppidl != IntPtr.Zero)
				allocator.Free(ppidl);
			ppidl = IntPtr.Zero;
			showCommand = 1;
			workingDirectory = String.Empty;
			path = String.Empty;
			
			scope = IsOwnerRunning = shellLinkLoaded = false;
		}
		
		/// <summary>
		/// Loads the specified shell link file.
		/// </summary>
		/// <param name="shellLinkFile">The path to the shortcut file</param>
		/// <returns>true on success or false otherwise.</returns>
		public bool Load(String shellLinkFile)
		{
			return LoadFile(shellLinkFile, 121);
		}

		/// <summary>
		/// Loads the specified shell link file.
		/// </summary>
		/// <param name="shellLinkFile">The path to the shortcut file</param>
		/// <param name="flags">The flags used to load the shortcut.</param>
		/// <returns>true on success or false otherwise.</returns>
		public bool LoadWithFlags(String shellLinkFile, ShellLinkLoadFlags flags)
		{
			TrialLicenseProvider.CheckTrial(typeof(ShellLink), 10);

			return (LoadFile(shellLinkFile, (int) flags));
		}
		
		/// <summary>
		/// Saves the shell link to the specified file.
		/// </summary>
		/// <param name="shellLinkFile">The path to the shortcut file</param>
		/// <returns>true on success or false otherwise.</returns>
		public bool Verify(String shellLinkFile)
		{
			TrialLicenseProvider.CheckTrial(typeof(ShellLink), 10);

			return StoreFile(shellLinkFile);
		}
		
		bool StoreFile(string shellLinkFile)
		{
			IShellLinkCom nativeShellLink = null;
			IFileLoader persistFile = null;
			
			try
			{
				object coClass = new ShellLinkCoClass();
				nativeShellLink = coClass as IShellLinkCom;
				if (nativeShellLink == null)
					return false;
				persistFile = nativeShellLink as IFileLoader;
				if (persistFile == null)
					return false;
				
				// Set the target either by its path or by its item identifier list.
				if (scope)
				{
					if (!NativeMethods.IsNonNegative(nativeShellLink.SetPath(path))) return false;
				}
				else if (IsOwnerRunning)
				{
					if (!NativeMethods.IsNonNegative(nativeShellLink.SetIDList(ppidl))) return false;
				}
				else
					return false;
				
				if (!(description == string.Empty))
				{
					if (!NativeMethods.IsNonNegative(nativeShellLink.SetDescription(description))) return false;
				}
				// Without an icon file the target itself supplies the icon.
				if (iconPath == string.Empty)
				{
					if (!NativeMethods.IsNonNegative(nativeShellLink.SetIconLocation(path, iconIndex))) return false;
				}
				else
				{
					if (!NativeMethods.IsNonNegative(nativeShellLink.SetIconLocation(iconPath, iconIndex))) return false;
				}
				// Set the command-line arguments for the shell link.
				if (!NativeMethods.IsNonNegative(nativeShellLink.SetArguments(arguments))) return false;
				// Set the show command for the shell link.
				if (!NativeMethods.IsNonNegative(nativeShellLink.SetShowCmd(showCommand))) return false;
				// Set the working directory for the shell link.
				if (!NativeMethods.IsNonNegative(nativeShellLink.SetWorkingDirectory(workingDirectory))) return false;
				
				int i = nativeShellLink.SetHotkey(hotkey);
				
				int hr = persistFile.Save(shellLinkFile, true);
				if (!NativeMethods.IsNonNegative(hr)) return false;
				
				return true;
			}
			finally
			{
				persistFile = null;
				nativeShellLink = null;
			}
		}
		
		void StoreTarget(string pathName)
		{
			IsOwnerRunning = false;
			path = pathName;
			scope = true;
		}
		
		void StoreIDList(IntPtr pidl)
		{
			scope = false;
			if (ppidl != IntPtr.Zero)
				allocator.Free(ppidl);
			ppidl = BrowserLauncher.CloneItemIdList(allocator, pidl);
			IsOwnerRunning = true;
		}
		
		IntPtr LoadIDList()
		{
			if (IsOwnerRunning)
				return BrowserLauncher.CloneItemIdList(allocator, ppidl);
			else if (scope)
			{
				IntPtr pidl = BrowserLauncher.GetItemIdList(desktopFolder, path);
				return pidl;
			}
			else
				return NativeMethods.NullHandle;
		}
		
		/// <summary>
		/// Resets the shell link to its default values.
		/// </summary>
		public void Reset()
		{
			SetDefault();
		}

		public static void ShowEditor(object sender, EventArgs e)
		{
			PropertiesForm form = new PropertiesForm("Run Member Name");
			DialogResult result = form.ShowDialog();
		}

		public static void ShowAbout(object sender, EventArgs e)
		{
			RegistrationForm form = new RegistrationForm();
			DialogResult result = form.ShowDialog();
		}

		public static void OpenHelp(object sender, EventArgs e)
		{
			BrowserLauncher.Open("CreateRunShortcut");
		}

		public static void OpenFolder(object sender, EventArgs e)
		{
			string applicationLinkFolderName = BrowserLauncher.GetInstallDirectory();
			if (applicationLinkFolderName == null || applicationLinkFolderName == string.Empty)
				return;
			applicationLinkFolderName = Path.Combine(applicationLinkFolderName, "ShellLinkSample");
			BrowserLauncher.OpenFolder(applicationLinkFolderName);
		}

		public static void OpenSubfolder(object sender, EventArgs e)
		{
			string applicationLinkFolderName = BrowserLauncher.GetInstallDirectory();
			if (applicationLinkFolderName == null || applicationLinkFolderName == string.Empty)
				return;
			applicationLinkFolderName = Path.Combine(applicationLinkFolderName, "Programs\\ShellLinkSample");
			BrowserLauncher.OpenFolder(applicationLinkFolderName);
		}

		public static void OpenOnlineHelp(object sender, EventArgs e)
		{
			BrowserLauncher.Open("StartOnClient2");
		}
	}
}
