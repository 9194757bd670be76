using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using LogicNP.ShellObjects;

using Microsoft.Win32;

#pragma warning disable 1591

namespace App.Interop
{
	#region ShellLink Designer

	/// <summary>
	/// Miscellaneous shell-related utility methods.
	/// </summary>
	[Description("Miscellaneous shell-related utility methods."),
	Designer("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
	public class ShellHelper : Component
	{
		IContainer components;
		License license;
		ShellApplicationClass shellApplication;
		IShellDispatch _Shell;
		IShellDispatch4 _Shell4;
		
		#region Constructors
		public ShellHelper()
		{
            InitializeComponent();
            InitCOMObjects();
		}

		public ShellHelper(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);

			InitializeComponent();
            InitCOMObjects();
		}
		#endregion
		
		#region Component Designer generated code
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
				if (license != null)
				{
					license.Dispose();
					license = null;
				}

                FreeCOMObjects();
			}
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
            // required for Windows.Forms Class Composition Designer support
        }

        #endregion

        #region Private Methods

        private void InitCOMObjects()
        {
            TrialLicenseProvider.CheckTrial(typeof(ShellHelper), 10);

            // Create Shell COM objects
            shellApplication = new ShellApplicationClass();
            _Shell = (object)shellApplication as IShellDispatch;
            _Shell4 = (object)shellApplication as IShellDispatch4;
        }

        private void FreeCOMObjects()
        {
            try
            {
                if (_Shell != null) Marshal.ReleaseComObject(_Shell);
                if (_Shell4 != null) Marshal.ReleaseComObject(_Shell4);
                if (shellApplication != null) Marshal.ReleaseComObject(shellApplication);
            }
            finally
            {
                _Shell = null;
                _Shell4 = null;
                shellApplication = null;
            }
        }
        #endregion

        #region Shell Dispatch Methods

        public void MinimizeAllWindows()
        {
            _Shell.MinimizeAll();
        }

        public void RestoreMinimizedWindows()
        {
            _Shell.UndoMinimizeAll();
        }

        public void ShowRunDialog()
        {
            _Shell.FileRun();
        }

        public void CascadeAllWindows()
        {
            _Shell.CascadeWindows();
        }

        public void TileWindowsVertically()
        {
            _Shell.TileVertically();
        }

        public void TileWindowsHorizontally()
        {
            _Shell.TileHorizontally();
        }

        public void ShowShutdownDialog()
        {
            _Shell.ShutdownWindows();
        }

        public void ShowSetTimeDialog()
        {
            _Shell.SetTime();
        }

        public void ShowTrayProperties()
        {
            _Shell.TrayProperties();
        }

        public void ShowHelp()
        {
            _Shell.Help();
        }

        public void ShowFindFiles()
        {
            _Shell.FindFiles();
        }

        public void ShowFindComputer()
        {
            _Shell.FindComputer();
        }

        public void OpenControlPanelItem(string szDir)
        {
            _Shell.ControlPanelItem(szDir);
        }
        #endregion

        #region Shell Dispatch 4 Methods

        public void ToggleDesktop()
        {
            _Shell4.ToggleDesktop();
        }

        /// <summary>
        /// Adds the specified path to the shell's list of recent documents.
        /// </summary>
        /// <param name="path">The file or folder path.</param>
        public void AddToRecentDocuments(string path)
        {
            NativeMethods.SHAddToRecentDocs(NativeMethods.CharSizeFlag, path);
        }

        /// <summary>
        /// Clears the shell's list of recent documents: the shell takes no path as that request.
        /// </summary>
        public void ClearRecentDocuments()
        {
            NativeMethods.SHAddToRecentDocs(NativeMethods.CharSizeFlag, null);
        }

        /// <summary>
        /// Starts the specified file through the shell, showing an error dialog if it cannot be started.
        /// </summary>
        /// <param name="file">The file to start.</param>
        public void StartProcess(string file)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(file);
            startInfo.Verb = StringTable.Get(9108);
            startInfo.UseShellExecute = true;
            startInfo.ErrorDialog = true;
            using (Process.Start(startInfo)) { }
        }

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Shows the icon picker for the specified file and returns the selected icon.
        /// </summary>
        /// <param name="fileOrFolder"></param>
        /// <returns></returns>
        public Icon ExtractFileIcon(string fileOrFolder)
        {
            int lsX = 520;
            IntPtr pfileInfo = Marshal.AllocCoTaskMem(lsX);

            NativeMethods.CopyTextString(fileOrFolder, pfileInfo, lsX / Marshal.SystemDefaultCharSize);

            uint PyB = 0;
            int ret = NativeMethods.PickIconDlg(IntPtr.Zero, pfileInfo, lsX / Marshal.SystemDefaultCharSize, ref PyB);
            if (ret == 0)
            {
                Marshal.FreeCoTaskMem(pfileInfo);
                return null;
            }

            IntPtr hIcon = NativeMethods.ExtractIcon(Marshal.GetHINSTANCE(this.GetType().Module), pfileInfo, PyB);
            Marshal.FreeCoTaskMem(pfileInfo);
            Icon icon = (Icon)Icon.FromHandle(hIcon).Clone();
            DestroyIcon(hIcon);
            return icon;               
        }
        #endregion

        #region Startup Methods

        /// <summary>
        /// Adds a startup file to the current user or local machine startup registry,
        /// depending on the <i>Startup Type</i>.
        /// </summary>
        /// <param name="type">Specify CurrentUserRun to add a startup program for the current user,
        /// i.e. this startup file will be run every time current user logs on. Specify CurrentUserOnce
        /// to run the startup file only the first time current user logs on. <br></br><br></br>
        /// Specify LocalMachineRun to add a startup program that will run every time any
        /// user logs on to this machine, regardless of the current user profile. Specify
        /// LocalMachineOnce to run the startup file only the first time any user logs no to this machine.</param>
        /// <param name="file">The executable file that will be added to the startup registry.</param>
        public void AddStartupEntry(StartupType type, string file)
        {
            string key = null;
            RegistryKey RegKey = null;

            // Select correct Registry key
            if (type == StartupType.CurrentUserRun)
            {
                key = StringTable.Get(9121);
                RegKey = Registry.CurrentUser;
            }
            else if (type == StartupType.CurrentUserRunOnce)
            {
                key = StringTable.Get(9212);
                RegKey = Registry.CurrentUser;
            }
            else if (type == StartupType.LocalMachineRun)
            {
                key = StringTable.Get(9121);
                RegKey = Registry.LocalMachine;
            }
            else if (type == StartupType.LocalMachineRunOnce)
            {
                key = StringTable.Get(9212);
                RegKey = Registry.LocalMachine;
            }

            // We've selected the user startup/machine startup. Now we need to add a startup item corresponding to the file we've
            // been passed to the right registry key.
            using (RegistryKey newKey = RegKey.CreateSubKey(key))
            {
                newKey.SetValue(System.IO.Path.GetFileName(file), file);
            }
        }

        /// <summary>
        /// Removes the specified file from the startup registry.
        /// </summary>
        /// <param name="type">Specify CurrentUserRun to remove a startup program for the current user,
        /// i.e. this startup file will no longer be run when current user logs on. Specify CurrentUserOnce
        /// to remove a startup file that runs only the first time current user logs on. <br></br><br></br>
        /// Specify LocalMachineRun to remove a startup program that will run every time any
        /// user logs on to this machine, regardless of the current user profile. Specify
        /// LocalMachineOnce to remove a startup file that runs only the first time any user logs on to this machine.</param>
        /// <param name="file">The file to remove.</param>

        public void RemoveStartupEntry(StartupType type, string file)
        {
            string key = null;
            RegistryKey RegKey = null;

            // Select correct Registry key
            if (type == StartupType.CurrentUserRun)
            {
                key = StringTable.Get(9121);
                RegKey = Registry.CurrentUser;
            }
            else if (type == StartupType.CurrentUserRunOnce)
            {
                key = StringTable.Get(9212);
                RegKey = Registry.CurrentUser;
            }
            else if (type == StartupType.LocalMachineRun)
            {
                key = StringTable.Get(9121);
                RegKey = Registry.LocalMachine;
            }
            else if (type == StartupType.LocalMachineRunOnce)
            {
                key = StringTable.Get(9212);
                RegKey = Registry.LocalMachine;
            }

            // We've selected the user startup/machine startup. Now we need to remove the startup item corresponding to the file we've
            // been passed to the right registry key.
            using (RegistryKey newKey = RegKey.CreateSubKey(key))
            {
                newKey.DeleteValue(System.IO.Path.GetFileName(file), false);
            }
        }
        #endregion

        #region Wallpaper

        public bool SetWallpaper(Bitmap image, WallpaperStyle style)
        {
            // To support style argument, save the image as a file and then call
            // ApplyWallpaper.

            string wallpaperFile = Path.Combine(Application.CommonAppDataPath, StringTable.Get(9311));
            image.Save(wallpaperFile, System.Drawing.Imaging.ImageFormat.Bmp);

            return ApplyWallpaper(wallpaperFile, style);
        }

        public bool SetWallpaper(string image, WallpaperStyle style)
        {
            if (!File.Exists(image))
                return false;

            if (image.EndsWith(StringTable.Get(2068)))
                return ApplyWallpaper(image, style);

            Bitmap imageObject = new Bitmap(image);
            bool retval = false;

            if (imageObject != null)
            {
                retval = SetWallpaper(imageObject, style);
                imageObject.Dispose();
            }

            return retval;
        }


        internal bool ApplyWallpaper(string image, WallpaperStyle style)
        {

            bool retVal = false;

            try
            {
                RegistryKey key;
                key = Registry.CurrentUser.OpenSubKey(StringTable.Get(9360), true);

                // Set style
                if (key != null)
                {
                    if (style == WallpaperStyle.Centered)
                    {
                        key.SetValue(StringTable.Get(9403), 0.ToString());
                        key.SetValue(StringTable.Get(9432), 0.ToString());
                    }

                    else if (style == WallpaperStyle.Tiled)
                    {
                        key.SetValue(StringTable.Get(9403), 0.ToString());
                        key.SetValue(StringTable.Get(9432), 1.ToString());
                    }
                    else if (style == WallpaperStyle.Stretched)
                    {
                        key.SetValue(StringTable.Get(9403), 2.ToString());
                        key.SetValue(StringTable.Get(9432), 0.ToString());
                    }

                    key.Close();
                }


                retVal = 0 != NativeMethods.SystemParametersInfo(20, 0,
                    image, 3);

            }
            catch
            {
                retVal = false;
            }

            return retVal;
        }



        #endregion

        #region ScreenSaverActive

        /// <summary>
        /// Gets or sets whether the screen saver is enabled.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ScreenSaverActive
        {
            get
            {
                int active = 0;
                int ret = NativeMethods.SystemParametersInfo(16, 0, ref active, 0);
                return !(active == 0);
            }
            set
            {
                int ret = 0;
                int result = NativeMethods.SystemParametersInfo(17, value ? 1 : 0, ref ret, 2);
            }
        }
        #endregion

        #region Screen saver timeout and ScreenSaverRunning
        /// <summary>
        /// Gets or sets the screen saver timeout.
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ScreenSaverTimeout
        {
            get
            {
                int timeout = 0;
                int ret = NativeMethods.SystemParametersInfo(14, 0, ref timeout, 0);
                return timeout;

            }
            set
            {
                int ret = 0;
                int result = NativeMethods.SystemParametersInfo(15, value, ref ret, 2);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the screen saver is currently running.
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ScreenSaverRunning
        {
            get
            {
                int running = 0;
                int ret = NativeMethods.SystemParametersInfo(114, 0, ref running, 0);
                return !(running == 0);
            }
        }

        
        #endregion

        #region Close screen saver

        /// <summary>
        /// Closes the screen saver if it is enabled and currently running.
        /// </summary>
        public void CloseScreenSaver()
        {
            if (ScreenSaverActive && ScreenSaverRunning)
            {
                IntPtr desktop = NativeMethods.OpenDesktop(StringTable.Get(9459), 0, false, 129u);

                if (desktop != IntPtr.Zero)
                {
                    bool sta = NativeMethods.EnumDesktopWindows(desktop, new NativeMethods.EnumDesktopProc(enumFunc), IntPtr.Zero);
                    bool res = NativeMethods.CloseDesktop(desktop);
                    return;
                }

                NativeMethods.PostMessage(NativeMethods.GetForegroundWindow(), 16, IntPtr.Zero, IntPtr.Zero);
            }
        }

        static bool enumFunc(IntPtr hwnd, IntPtr lparam)
        {
            if (NativeMethods.IsWindowVisible(hwnd))
                NativeMethods.PostMessage(hwnd, 16, IntPtr.Zero, IntPtr.Zero);

            return true;
        }
        #endregion

        #region SystemFlag

        /// <summary>
        /// Gets or sets a flag stored in the current user's registry.
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SystemFlag
        {
            get
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(StringTable.Get(9360));
                if (key != null)
                {
                    string result;
                    result = key.GetValue(StringTable.Get(9484)) as string;
                    key.Close();

                    if (result == StringTable.Get(9523))
                        return true;
                    else if (result == StringTable.Get(9526))
                        return false;
                }
                return false;
            }
            set
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(StringTable.Get(9360), true);
                if (key != null)
                {
                    key.SetValue(StringTable.Get(9484), (value == true ? StringTable.Get(9523) : StringTable.Get(9526)));
                    key.Close();
                }
            }
        }
        #endregion

        #region WallpaperPath
        /// <summary>
        /// Gets or sets the string corresponding to the wallpaper.
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string WallpaperPath
        {
            get
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(StringTable.Get(9360));
                if (key != null)
                {
                    string wrkString;
                    wrkString = key.GetValue(StringTable.Get(9529)) as string;
                    key.Close();
                    return wrkString;
                }
                return string.Empty;
            }
            set
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(StringTable.Get(9360), true);
                if (key != null)
                {
                    key.SetValue(StringTable.Get(9529), value);
                    key.Close();
                }
            }
        }
        #endregion

        #region Start screen saver

        /// <summary>
        /// Starts the screen saver.
        /// </summary>
        public void StartScreenSaver()
        {
            int success = NativeMethods.SendMessage(NativeMethods.HwndTopmost, 274u, (IntPtr)61760, IntPtr.Zero);
        }
        #endregion

        #region Capture

        /// <summary>
        /// Creates a screenshot of the whole virtual screen spanning all monitors.
        /// </summary>
        /// <returns>The image of the virtual screen.</returns>
        /// <overloads>Takes a screenshot of a specific window, screen or region.</overloads>
        public Bitmap CaptureVirtualScreen()
        {
          return CaptureRegion(SystemInformation.VirtualScreen);
        }

        /// <summary>
        /// Creates a screenshot of the given monitor, instead of one single window.
        /// </summary>
        /// <param name="screen">The screen to capture.</param>
        /// <returns>The image of the selected window.</returns>
        public Bitmap CaptureScreen(Screen screen)
        {
          return CaptureScreen(screen, false);
        }

        /// <summary>
        /// Creates a screenshot of the given monitor, instead of one single window.
        /// </summary>
        /// <param name="screen">The screen to capture.</param>
        /// <param name="workingAreaOnly">Set to true to exclude the taskbar from the screenshot.</param>
        /// <returns>The image of the selected window.</returns>
        public Bitmap CaptureScreen(Screen screen, bool workingAreaOnly)
        {
          if (workingAreaOnly)
            return CaptureRegion(screen.WorkingArea);
          return CaptureRegion(screen.Bounds);
        }

        /// <summary>
        /// Creates a screenshot of a process's main window.
        /// </summary>
        /// <param name="process">The process to capture.</param>
        /// <returns>The image of the selected window.</returns>
        public Bitmap CaptureProcessWindow(Process process)
        {
          return CaptureWindow(process.MainWindowHandle);
        }

        /// <summary>
        /// Creates a screenshot of all monitors, one image per monitor.
        /// </summary>
        /// <returns>An array of Bitmap instances each containing a screenshot.</returns>
        public Bitmap[] CaptureAllScreens()
        {
          Screen[] screens = Screen.AllScreens;
          Bitmap[] bitmaps = new Bitmap[screens.Length];
          for (int i = 0; i < screens.Length; i++)
            bitmaps[i] = CaptureScreen(screens[i]);
          return bitmaps;
        }

        /// <summary>
        /// Creates a screenshot of a single window.
        /// </summary>
        /// <param name="control">The window to capture.</param>
        /// <returns>The image of the selected window.</returns>
        public Bitmap CaptureControl(Control control)
        {
          return CaptureWindow(control.Handle, false);
        }

        /// <summary>
        /// Creates a screenshot of a single window or of its client area.
        /// </summary>
        /// <param name="control">The window to capture.</param>
        /// <param name="clientAreaOnly">Set to true to capture only the client area of the window.</param>
        /// <returns>The image of the selected window.</returns>
        public Bitmap CaptureControl(Control control, bool clientAreaOnly)
        {
          return CaptureWindow(control.Handle, clientAreaOnly);
        }

        /// <summary>
        /// Creates a screenshot of a given window handle.
        /// </summary>
        /// <param name="handle">The window handle to capture.</param>
        /// <returns>The image of the selected window.</returns>
        public Bitmap CaptureWindow(IntPtr handle)
        {
          return CaptureWindow(handle, false);
        }

        /// <summary>
        /// Creates a screenshot of a given window handle or of its client area.
        /// The window is brought to the top before it is captured.
        /// </summary>
        /// <param name="handle">The window handle to capture.</param>
        /// <param name="clientAreaOnly">Set to true to capture only the client area of the window.</param>
        /// <returns>The image of the selected window.</returns>
        public Bitmap CaptureWindow(IntPtr handle, bool clientAreaOnly)
        {
          CaptureArea shotRegion = default(CaptureArea);
          CoordinatePair topLeft, bottomRight;
          if(clientAreaOnly)
          {
            NativeMethods.GetClientRect(handle, ref shotRegion);
            topLeft = new CoordinatePair(shotRegion.Left, shotRegion.Top);
            NativeMethods.ClientToScreen(handle, ref topLeft);
            bottomRight = new CoordinatePair(shotRegion.Right, shotRegion.Bottom);
            NativeMethods.ClientToScreen(handle, ref bottomRight);
            shotRegion.Left = topLeft.X;
            shotRegion.Top = topLeft.Y;
            shotRegion.Right = bottomRight.X;
            shotRegion.Bottom = bottomRight.Y;
          }
          else
          {
            int ret = NativeMethods.GetWindowRect(handle, ref shotRegion);
          }
          int flags = NativeMethods.BringWindowToTop(handle);
          CaptureRoutine invoker = new CaptureRoutine(RenderCapture);
          IAsyncResult result = invoker.BeginInvoke(shotRegion, null, null);
          return invoker.EndInvoke(result);
        }

        /// <summary>
        /// Creates a screenshot of a given custom region of the monitor.
        /// </summary>
        /// <param name="customArea">The region to capture.</param>
        /// <returns>The image of the selected region.</returns>
        public Bitmap CaptureRegion(Rectangle customArea)
        {
          CaptureArea shotRegion = new CaptureArea(customArea);
          return RenderCapture(shotRegion);
        }

        internal Bitmap RenderCapture(CaptureArea customArea)
        {
          Bitmap image = new Bitmap(customArea.getWidth(), customArea.getHeight());
          using (Graphics screenGraphics = Graphics.FromImage(image))
          {
            CopyScreenPixels(screenGraphics, customArea.Left, customArea.Top, customArea.getWidth(), customArea.getHeight(), 0, 0);
          }
          return image;
        }

        internal void CopyScreenPixels(Graphics graphics, int sourceX, int sourceY, int sourceWidth, int sourceHeight, int destX, int destY)
        {
          IntPtr screenDC = NativeMethods.GetDC(IntPtr.Zero);
          if (screenDC != IntPtr.Zero)
          {
            IntPtr targetDC = graphics.GetHdc();
            if (targetDC != IntPtr.Zero)
            {
              NativeMethods.BitBlt(targetDC, destX, destY, sourceWidth, sourceHeight, screenDC, sourceX, sourceY, 0x00CC0020);
              graphics.ReleaseHdc(targetDC);
            }
            int ret = NativeMethods.ReleaseDC(IntPtr.Zero, screenDC);
          }
        }

        internal delegate Bitmap CaptureRoutine(CaptureArea rc);
        #endregion
    }
  #endregion
}

#pragma warning restore 1591
