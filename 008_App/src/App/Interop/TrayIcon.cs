using System;
using System.Security.Permissions;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Windows;
using LogicNP.ShellObjects;

namespace App.Interop
{
	[Description("Add animated system tray icons with XP balloon styles.")]
	[Designer("LogicNP.ShellObjects.Design.ShellNotifyIconDesigner, LogicNP.ShellObjects.Design")]
	[DesignerSerializer("LogicNP.ShellObjects.Design.ShellNotifyIconSerializer, LogicNP.ShellObjects.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")]
	public class TrayIcon : Component, ISupportInitialize
	{
		internal const int NotifyIconMessage = 1124;
		internal const int BalloonDisplayTime = 1000;
		internal const int NoFlags = 0x00000000;
		internal const int ModifyAction = 1;
		internal const int MaxTextWidth = 150;
		internal const int MinHeightMargin = 30;
		internal const int TrayIconCommandId = 0x000003E8;
		internal const int AnimationTimerId = 0x000003E9;
		private System.ComponentModel.License license;
		private Form ownerForm;
		internal LogicNP.ShellObjects.TrayImageList iconImages;
		private bool visible;
		private bool initializing;
		private System.ComponentModel.IContainer components;
		internal TrayMessageWindow messageWindow;
		private bool iconAdded;
		private NotifyIconData notifyData;
		private string toolTip;
		private bool balloonStyle;
		private string balloonText;
		private int balloonTimeout;
		private string balloonTitle;
		private bool animationEnabled;
		private int animationFrameInterval;
		private int animationRepeatCount;
		private int animationRunCount;
		private int animationRunPause;
		internal IconImageSource imageSource;
		private int iconIndex;
		private int animationFrame;
		internal WindowProcHandler windowProc;
		private int showCommand;

		public TrayIcon()
		{
			InitializeDefaults();

			InitializeComponent();
		}
		public TrayIcon(System.ComponentModel.IContainer container)
		{
			container.Add(this);

			InitializeDefaults();

			InitializeComponent();
		}
		internal void InitializeDefaults()
		{
			balloonStyle = false;
			balloonTimeout = 30000;
			balloonText = StringTable.GetString(1487);
			balloonTitle = StringTable.GetString(1512);
			toolTip = StringTable.GetString(1539);
			iconAdded = false;
			animationEnabled = false;
			iconIndex = 0;
			animationFrame = 0;
			animationFrameInterval = 50;
			animationRunPause = 500;
			animationRepeatCount = 3;
			animationRunCount = 0;
			imageSource = new IconImageSource();
			iconImages = new LogicNP.ShellObjects.TrayImageList(this);
			visible = true;
			initializing = false;
		}
		protected override void Dispose(System.Boolean disposing)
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
				HideIcon();
				DestroyMessageWindow(true);
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
		}
		internal void ShowIcon()
		{
			TrialLicenseProvider.CheckTrial(typeof(TrayIcon), 7);

			if (iconAdded)
				return;

			if (imageSource.GetCount() <= 0)
				return;

			bool created = EnsureMessageWindow();

			BuildNotifyData(true);

			NativeMethods.Shell_NotifyIcon(0, ref notifyData);

			iconAdded = true;

			if (animationEnabled)
			{
				animationFrame = 0;
				animationRunCount = 0;
				
				System.IntPtr timer = NativeMethods.SetTimer(messageWindow.Handle, (IntPtr)1000, animationFrameInterval, NativeMethods.NullHandle);				
				RaiseAnimationStarted();
			}
		}				
		internal void HideIcon()
		{
			if (!iconAdded)
				return;			

			BuildNotifyData();

			int deleted = NativeMethods.Shell_NotifyIcon(2, ref notifyData);

			iconAdded = false;

			if (animationEnabled)
			{
				int frameTimerKilled = NativeMethods.KillTimer(messageWindow.Handle, (IntPtr)1000);
				int pauseTimerKilled = NativeMethods.KillTimer(messageWindow.Handle, (IntPtr)0x000003E9);
			}
		}
		private bool EnsureMessageWindow()
		{
			if (messageWindow == null)
			{
				messageWindow = new TrayMessageWindow(this);

				CreateParams createParams = new CreateParams();
				createParams.ClassName = StringTable.GetString(1554);
				createParams.Caption = string.Empty;
				createParams.Style = unchecked((int)0x80000000);
				messageWindow.CreateHandle(createParams);
			}
			return true;
		}
		private void DestroyMessageWindow(bool disposing)
		{
			if (messageWindow != null)
			{
				messageWindow.DestroyHandle();
				messageWindow = null;
			}
		}
		private void BuildNotifyData()
		{
			BuildNotifyData(false);
		}
		private void BuildNotifyData(bool includeBalloon)
		{
			notifyData = new NotifyIconData();
			notifyData.StructSize = notifyData.MarshalSize;
			notifyData.Tip = toolTip;
			notifyData.WindowHandle = messageWindow.Handle;
			notifyData.Id = 1000;
			
			notifyData.Flags = 0x07;

			if (balloonStyle)
				if (includeBalloon)
					notifyData.Flags |= 0x10;			

			notifyData.CallbackMessage = NotifyIconMessage;

			if (animationEnabled)
				notifyData.IconHandle = imageSource.GetIconHandle(animationFrame);
			else			
				notifyData.IconHandle = imageSource.GetIconHandle(iconIndex);

			if (balloonStyle)
			{
				if (includeBalloon)
				{
					notifyData.InfoText = balloonText;
					notifyData.TimeoutOrVersion = balloonTimeout;
					notifyData.InfoTitle = balloonTitle;
					notifyData.InfoFlags = 1;
				}
			}
		}
		private void UpdateIcon()
		{
			UpdateIcon(false);
		}
		private void UpdateIcon(bool includeBalloon)
		{
			if (!iconAdded)
				return;

			BuildNotifyData(includeBalloon);		

			int modified = NativeMethods.Shell_NotifyIcon(1, ref notifyData);
		}
		private void SetToolTip(string value)
		{
			toolTip = value;
			UpdateIcon();
		}

		private void SetBalloonStyle(bool value)
		{
			balloonStyle = value;
			UpdateIcon(true);
		}

		private void SetBalloonText(string value)
		{
			balloonText = value;
			UpdateIcon();
		}

		private void SetBalloonTimeout(int value)
		{
			balloonTimeout = value;
			UpdateIcon();
		}

		private void SetBalloonTitle(string value)
		{
			balloonTitle = value;
			UpdateIcon();
		}

		private void SetAnimationEnabled(bool value)
		{
			if (animationEnabled == value)
				return;

			animationEnabled = value;

			animationFrame = 0;
			animationRunCount = 0;
			
			if (!iconAdded)
				return;

			if (animationEnabled)
			{
				NativeMethods.SetTimer(messageWindow.Handle, (IntPtr)1000, animationFrameInterval, NativeMethods.NullHandle);
				RaiseAnimationStarted();
			}
			else
			{
				NativeMethods.KillTimer(messageWindow.Handle, (IntPtr)1000);				
				int pauseTimerKilled = NativeMethods.KillTimer(messageWindow.Handle, (IntPtr)0x000003E9);
			}

			UpdateIcon();
		}

		private void SetIconIndex(int value)
		{
			if (iconIndex == value)
				return;

			iconIndex = value;

			if (!animationEnabled)
				UpdateIcon();
		}
		internal void OnTimerMessage(int timerId)
		{
			if (timerId == 1000)
			{
				animationFrame++;

				if (animationFrame == imageSource.GetCount())
				{
					animationFrame = 0;
					animationRunCount++;

					if (animationRepeatCount > 0 && animationRunCount >= animationRepeatCount)
					{
						int frameTimerKilled = NativeMethods.KillTimer(messageWindow.Handle, (IntPtr)1000);
						RaiseAnimationCompleted();
						return;
					}
					else if (animationRunPause > 0)
					{
						int frameTimerKilled = NativeMethods.KillTimer(messageWindow.Handle, (IntPtr)1000);
						System.IntPtr pauseTimer = NativeMethods.SetTimer(messageWindow.Handle, (IntPtr)0x000003E9, animationRunPause, NativeMethods.NullHandle);
						return;
					}

					UpdateIcon();
				}
				else
					UpdateIcon();
			}
			else if (timerId == 0x000003E9)
			{
				int pauseTimerKilled = NativeMethods.KillTimer(messageWindow.Handle, (IntPtr)0x000003E9);

				UpdateIcon();
				
				System.IntPtr frameTimer = NativeMethods.SetTimer(messageWindow.Handle, (IntPtr)1000, animationFrameInterval, NativeMethods.NullHandle);				
			}
		}
		internal void ShowWindowWithAnimation(IntPtr windowHandle, LogicNP.ShellObjects.FormAnimStyles style)
		{
			bool animate = false;

			if (style == LogicNP.ShellObjects.FormAnimStyles.SystemDefault)
				animate = IsSystemAnimationEnabled();
			else if ((int)style == 0)
				animate = true;

			if (animate)
			{
				GeometryRecord placement = new GeometryRecord();
				placement.Width = Marshal.SizeOf(placement);
				NativeMethods.GetWindowPlacement(windowHandle, ref placement);

				if (placement.Height == 2)
					showCommand = 3;
				else
					showCommand = placement.Depth;

				CaptureArea windowRect = new CaptureArea();
				CaptureArea trayRect = new CaptureArea();
				NativeMethods.GetWindowRect(windowHandle, ref windowRect);
				GetTrayRect(ref trayRect);
				int animated = NativeMethods.DrawAnimatedRects(windowHandle, 3, ref windowRect, ref trayRect);
			}

			bool parented = ParentToMessageWindow(windowHandle);

			System.IntPtr previousStyle = NativeMethods.SetWindowLongAuto(windowHandle, -16, (IntPtr)((int)NativeMethods.GetWindowLongAuto(windowHandle, -16) & -(0x10000000 + 1)));
		}

		internal void HideWindowWithAnimation(IntPtr windowHandle, LogicNP.ShellObjects.FormAnimStyles style)
		{
			bool animate = false;

			if (style == LogicNP.ShellObjects.FormAnimStyles.SystemDefault)
				animate = IsSystemAnimationEnabled();
			else if ((int)style == 0)
				animate = true;

			if (animate)
			{
				CaptureArea targetRect = new CaptureArea();

				if (showCommand == 3)
				{
					int workAreaResult = NativeMethods.SystemParametersInfo(0x00000030, 0, ref targetRect, 0);
				}
				else
				{
					int rectResult = NativeMethods.GetWindowRect(windowHandle, ref targetRect);
				}

				CaptureArea trayRect = new CaptureArea();
				GetTrayRect(ref trayRect);
				
				NativeMethods.SetParent(windowHandle, NativeMethods.NullHandle);

				NativeMethods.DrawAnimatedRects(windowHandle, 0x00000003, ref trayRect, ref targetRect);
			}
			else
			{
				System.IntPtr previousParent = NativeMethods.SetParent(windowHandle, NativeMethods.NullHandle);
			}

			if (showCommand == 3)
				NativeMethods.ShowWindow(windowHandle, 0x00000003);
			else
			{
				System.IntPtr previousStyle = NativeMethods.SetWindowLongAuto(windowHandle, -16, (IntPtr)((int)NativeMethods.GetWindowLongAuto(windowHandle, -16) | (0x10000000)));
			}

			int redrawn = NativeMethods.RedrawWindow(windowHandle, NativeMethods.NullHandle, NativeMethods.NullHandle, 0x0585);

			if (NativeMethods.IsWindow(messageWindow.Handle) != 0)
				NativeMethods.SetActiveWindow(messageWindow.Handle);

			System.IntPtr previousActive = NativeMethods.SetActiveWindow(windowHandle);

			NativeMethods.SetForegroundWindow(windowHandle);			
		}
		private bool FindTrayChild(IntPtr childHandle, ref CaptureArea trayRect)
		{
			System.Text.StringBuilder classNameBuilder = new System.Text.StringBuilder(600);
			int length = NativeMethods.GetClassName(childHandle, classNameBuilder, 300);
			string className = classNameBuilder.ToString();

			if (className == StringTable.GetString(1567))
			{
				int rectResult = NativeMethods.GetWindowRect(childHandle, ref trayRect);
				return true;
			}
			else if (className == StringTable.GetString(1594))
			{
				CaptureArea childRect = new CaptureArea();
				int rectResult = NativeMethods.GetWindowRect(childHandle, ref childRect);

				if (childRect.Right < trayRect.Right - 5)
					trayRect.Left = childRect.Right;
				else
					trayRect.Bottom = childRect.Top;

				return false;
			}

			return true;
		}
		private void GetTrayRect(ref CaptureArea trayRect)
		{
			windowProc = new WindowProcHandler(FindTrayChild);
			System.IntPtr trayWindow = NativeMethods.FindWindow(StringTable.GetString(1625), null);

			if (trayWindow != IntPtr.Zero)
			{
				int rectResult = NativeMethods.GetWindowRect(trayWindow, ref trayRect);
				int enumResult = NativeMethods.EnumChildWindows(trayWindow, windowProc, ref trayRect);
				return;
			}

			MonitorInfo taskbarData = new MonitorInfo();
			taskbarData.StructSize = Marshal.SizeOf(taskbarData);

			if (NativeMethods.SHAppBarMessage(5, ref taskbarData) != IntPtr.Zero)
				switch (taskbarData.Edge)
				{
					case 0:
					case 2:
						{
							trayRect.Left = taskbarData.Bounds.Right - 100;
							trayRect.Right = taskbarData.Bounds.Right - 16;
							trayRect.Top = taskbarData.Bounds.Top;
							trayRect.Bottom = taskbarData.Bounds.Bottom;							
							return;
						}
					case 1:
					case 3:
						{
							trayRect.Left = taskbarData.Bounds.Left;
							trayRect.Right = taskbarData.Bounds.Right;
							trayRect.Top = taskbarData.Bounds.Bottom - 100;
							trayRect.Bottom = taskbarData.Bounds.Bottom - 16;
							return;
						}
					default:
						return;
				}

			NativeMethods.SystemParametersInfo(0x00000030, 0, ref trayRect, 0);
			trayRect.Top = trayRect.Bottom - 150;
			trayRect.Left = trayRect.Right - 30;
		}
		private static bool IsSystemAnimationEnabled()
		{
			AppBarData animationInfo = new AppBarData();
			animationInfo.StructSize = animationInfo.MarshalSize;
			int result = NativeMethods.SystemParametersInfo(0x00000048, animationInfo.MarshalSize, ref animationInfo, 0);

			if (animationInfo.MinAnimate == 0)
				return false;

			return true;
		}
		private bool ParentToMessageWindow(IntPtr windowHandle)
		{
			if (messageWindow != null)
			{
				System.IntPtr previousParent = NativeMethods.SetParent(windowHandle, messageWindow.Handle);
			}
			return true;
		}

		[Category("")]
		[Description("Gets or sets whether the icon is shown in the system tray.")]
		[DefaultValue(typeof(bool), "true")]
		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				visible = value;

				if (DesignMode)
					return;

				if (!visible)
					HideIcon();
				else
					ShowIcon();
			}
		}
		[Description("Gets or sets the tool tip displayed for the system tray icon.")]
		[Category("")]
		[DefaultValue("Tooltip")]
		public string ToolTip
		{
			get
			{
				return toolTip;
			}
			set
			{
				SetToolTip(value);
			}
		}
		[DefaultValue(typeof(bool), "false")]
		[Description("Gets or sets whether the tray icon is shown using the balloon style.")]
		[Category("")]
		public bool BalloonStyle
		{
			get
			{
				return balloonStyle;
			}
			set
			{
				SetBalloonStyle(value);
			}
		}
		[Category("")]
		[Description("Gets or sets the text shown in the balloon.")]
		[DefaultValue("Balloon Text")]
		public string BalloonText
		{
			get
			{
				return balloonText;
			}
			set
			{
				SetBalloonText(value);
			}
		}
		[Category("")]
		[DefaultValue("Balloon Title")]
		[Description("Gets or sets the title text of the balloon associated with the tray icon.")]
		public string BalloonTitle
		{
			get
			{
				return balloonTitle;
			}
			set
			{
				SetBalloonTitle(value);
			}
		}
		[Category("")]
		[Description("Gets or sets the time duration for which the balloon associated with the tray icon is displayed.")]
		[DefaultValue(30000)]
		public int BalloonTimeout
		{
			get
			{
				return balloonTimeout;
			}
			set
			{
				if (value < 10000 || value > 30000)
					throw new ArgumentException(
						StringTable.GetString(1652));

				SetBalloonTimeout(value);
			}
		}
		[DefaultValue(typeof(bool), "false")]
		[Category("")]
		[Description("Gets or sets whether animation is used for the tray icon.")]
		public bool AnimationEnabled
		{
			get
			{
				return animationEnabled;
			}
			set
			{
				SetAnimationEnabled(value);
			}
		}
		[DefaultValue(50)]
		[Description("Gets or sets the time duration between successive icons when animation is turned on.")]
		[Category("")]
		public int AnimationFrameInterval
		{
			get
			{
				return animationFrameInterval;
			}
			set
			{
				animationFrameInterval = value;
			}
		}
		[Description("Gets or sets the time duration between successive runs of animations of the tray icon.")]
		[Category("")]
		[DefaultValue(500)]
		public int AnimationRunPause
		{
			get
			{
				return animationRunPause;
			}
			set
			{
				animationRunPause = value;
			}
		}
		[Description("Gets or sets the number of times that the animation is repeated.")]
		[DefaultValue(3)]
		[Category("")]
		public int AnimationRepeatCount
		{
			get
			{
				return animationRepeatCount;
			}
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException(
						StringTable.GetString(224),
						StringTable.GetString(235));

				animationRepeatCount = value;
			}
		}
		[Category("")]
		[Description("Gets or sets the index of the icon which will showed in the system tray.")]
		[DefaultValue(0)]
		[Editor("LogicNP.ShellObjects.Design.ImageIndexUIEditor, LogicNP.ShellObjects.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public int IconIndex
		{
			get
			{
				return iconIndex;
			}
			set
			{
				if (!initializing)
					if (value < 0 || value >= imageSource.GetCount())
						throw new IndexOutOfRangeException();

				SetIconIndex(value);
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Gets the imagelist of icons associated with the tray icon.")]
		[TypeConverter("LogicNP.ShellObjects.Design.ImageListConvertor, LogicNP.ShellObjects.Design")]
		[Editor("LogicNP.ShellObjects.Design.ImageListUIEditor, LogicNP.ShellObjects.Design", typeof(System.Drawing.Design.UITypeEditor))]
		[Category("")]
		public LogicNP.ShellObjects.TrayImageList Icons
		{
			get
			{
				return iconImages;
			}
		}
		public event System.Windows.Forms.MouseEventHandler MouseClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				mouseClickHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				mouseClickHandler -= value;
			}
		}
		public event System.EventHandler Click
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				clickHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				clickHandler -= value;
			}
		}
		public event System.EventHandler DoubleClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				doubleClickHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				doubleClickHandler -= value;
			}
		}
		public event System.Windows.Forms.MouseEventHandler MouseDown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				mouseDownHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				mouseDownHandler -= value;
			}
		}
		public event System.Windows.Forms.MouseEventHandler MouseUp
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				mouseUpHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				mouseUpHandler -= value;
			}
		}
		public event System.EventHandler BalloonShown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				balloonShownHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				balloonShownHandler -= value;
			}
		}
		public event System.EventHandler BalloonHidden
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				balloonHiddenHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				balloonHiddenHandler -= value;
			}
		}
		public event System.EventHandler AnimationStarted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				animationStartedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				animationStartedHandler -= value;
			}
		}
		public event System.EventHandler AnimationCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				animationCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				animationCompletedHandler -= value;
			}
		}
		public event LogicNP.ShellObjects.ContextMenuEventHandler ContextMenuShowing
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				contextMenuShowingHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				contextMenuShowingHandler -= value;
			}
		}
		public event LogicNP.ShellObjects.ContextMenuItemEventHandler ContextMenuItemClicked
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				contextMenuItemClickedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				contextMenuItemClickedHandler -= value;
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public System.Windows.Forms.Form OwnerForm
		{
			get
			{
				return ownerForm;
			}
			set
			{
				if (!DesignMode)
				{
					ownerForm = value;
					ownerForm.Load += new System.EventHandler(OnOwnerFormLoad);
					ownerForm.Closed += new System.EventHandler(OnOwnerFormClosed);
				}
			}
		}
		private void OnOwnerFormLoad(object sender, System.EventArgs e)
		{
			if (ownerForm != null)
				ownerForm.Load -= new System.EventHandler(OnOwnerFormLoad);
			if (visible)
				ShowIcon();
		}
		private void OnOwnerFormClosed(object sender, System.EventArgs e)
		{
			if (ownerForm == null)
				return;
			ownerForm.Closed -= new System.EventHandler(OnOwnerFormClosed);
			HideIcon();
		}
		private bool doubleClicked;
		internal void RaiseMouseClick()
		{
			System.Windows.Forms.MouseEventArgs args = new System.Windows.Forms.MouseEventArgs(Control.MouseButtons, 0, 0, 0, 0);
			if (mouseClickHandler != null)
				mouseClickHandler(this, args);
		}
		private System.Windows.Forms.MouseEventHandler mouseClickHandler;
		internal void RaiseClick(System.Windows.Forms.MouseButtons buttons)
		{
			System.Windows.Forms.MouseEventArgs args = new System.Windows.Forms.MouseEventArgs(buttons, 0, 0, 0, 0);

			if (mouseDownHandler != null)
				mouseDownHandler(this, args);
			if (!doubleClicked && clickHandler != null)
				clickHandler(this, System.EventArgs.Empty);
			doubleClicked = false;
		}
		private System.EventHandler clickHandler;
		internal void RaiseMouseButtonEvent(System.Windows.Forms.MouseButtons buttons, int clicks)
		{
			if (clicks == 2)
			{
				if (doubleClickHandler != null)
					doubleClickHandler(this, System.EventArgs.Empty);
				doubleClicked = true;
			}

			System.Windows.Forms.MouseEventArgs args = new System.Windows.Forms.MouseEventArgs(buttons, clicks, 0, 0, 0);

			if (mouseUpHandler != null)
				mouseUpHandler(this, args);
		}
		private System.EventHandler doubleClickHandler;
		internal void RaiseBalloonShown()
		{
			if (balloonShownHandler != null)
				balloonShownHandler(this, System.EventArgs.Empty);
		}
		private System.Windows.Forms.MouseEventHandler mouseDownHandler;
		internal void RaiseBalloonHidden()
		{
			if (balloonHiddenHandler != null)
				balloonHiddenHandler(this, System.EventArgs.Empty);
		}
		private System.Windows.Forms.MouseEventHandler mouseUpHandler;

		internal void RaiseAnimationStarted()
		{
			if (animationStartedHandler != null)
				animationStartedHandler(this, System.EventArgs.Empty);
		}
		private System.EventHandler balloonShownHandler;
		internal void RaiseAnimationCompleted()
		{
			if (animationCompletedHandler != null)
				animationCompletedHandler(this, System.EventArgs.Empty);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginInit()
		{
			initializing = true;
		}
		private System.EventHandler balloonHiddenHandler;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndInit()
		{
			initializing = false;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void NotifyComponentChanged()
		{
			System.ComponentModel.Design.IComponentChangeService changeService = (System.ComponentModel.Design.IComponentChangeService)GetService(typeof(System.ComponentModel.Design.IComponentChangeService));
			if (changeService != null)
			{
				changeService.OnComponentChanging(this, null);
				changeService.OnComponentChanged(this, null, null, null);
			}
		}
		private System.EventHandler animationStartedHandler;
		public void AnimateFormShow(Form form, LogicNP.ShellObjects.FormAnimStyles style)
		{
			if (iconImages.Count == 0)
				throw new InvalidOperationException(StringTable.GetString(1816));

			ShowWindowWithAnimation(form.Handle, style);
		}
		private System.EventHandler animationCompletedHandler;
		public void AnimateFormHide(Form form, LogicNP.ShellObjects.FormAnimStyles style)
		{
			if (iconImages.Count == 0)
				throw new InvalidOperationException(StringTable.GetString(1816));

			HideWindowWithAnimation(form.Handle, style);
		}
		private LogicNP.ShellObjects.ContextMenuEventHandler contextMenuShowingHandler;

		private LogicNP.ShellObjects.ContextMenuItemEventHandler contextMenuItemClickedHandler;

		// On a right click: ContextMenuShowing handlers fill the menu, which shows at the cursor.
		// Windows Forms shows a context menu over a control: a hidden one serves, as the icon has none.
		internal void ShowContextMenu()
		{
			LogicNP.ShellObjects.ShellContextMenu menu = new LogicNP.ShellObjects.ShellContextMenu();
			if (contextMenuShowingHandler != null)
				contextMenuShowingHandler(this, new LogicNP.ShellObjects.ContextMenuEventArgs(menu));
			using (Control source = new Control())
				menu.Show(source, source.PointToClient(Cursor.Position), new System.EventHandler(OnContextMenuItemClick));
		}

		private void OnContextMenuItemClick(object sender, System.EventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			if (contextMenuItemClickedHandler != null)
				contextMenuItemClickedHandler(this, new LogicNP.ShellObjects.ContextMenuItemEventArgs(item.Text, item.Index));
		}

		internal void RestartIcon()
		{
			iconAdded = false;
			ShowIcon();
		}
	}
}
