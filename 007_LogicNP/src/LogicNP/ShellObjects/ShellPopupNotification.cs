using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Media;
using AppBar;
using App.Interop;


namespace LogicNP.ShellObjects
{
	#region ShellPopupNotification class

	/// <summary>
	/// Represents a component that can be used to display MSN/Office2003-style pop-up notifications.
	/// </summary>
	[DesignerAttribute("LogicNP.ShellObjects.Design.ShellPopupNotificationDesigner, LogicNP.ShellObjects.Design")]
	[Description("Display multiple MSN/Office2003 style popups.")]
	[LicenseProvider(typeof(TrialLicenseProvider))]
	public class ShellPopupNotification : System.ComponentModel.Component
	{
		#region Fields

		internal ArrayList popupList;
		internal PlacementMode positionMode;
		internal int autoPopupWidth;
		internal int autoPopupHeight;
		internal int customPopupLeft;
		internal int customPopupTop;
		internal int customPopupWidth;
		internal int customPopupHeight;

		private string mySoundFile;
		private string mHyperlink;
		private string mText;
		private int mBackColor;
		private int mBackColor2;
		private FillStyle mBackFillStyle;
		private HatchStyle mBackHatchStyle;
		private GradientMode mBackGradientMode;
		private int mGripperColor;
		private int mGripperColor2;
		private GradientMode mGripperGradientMode;
		private int mBorderColor;
		private int mBorderColor3D;
		private BorderKind mBorderStyle;
		private int mTextFontSize;
		private string mTextFontName;
		private HAlignment mTextHAlign;
		private VAlignment mTextVAlign;
		private FontFlags mTextFontStyle;
		private int mTextColor;
		private FontFlags mTextFontStyleHot;
		private int mTextColorHot;
		private int mHyperlinkFontSize;
		private string mHyperlinkFontName;
		private HAlignment mHyperlinkHAlign;
		private VAlignment mHyperlinkVAlign;
		private FontFlags mHyperlinkFontStyle;
		private int mHyperlinkColor;
		private FontFlags mHyperlinkFontStyleHot;
		private int mHyperlinkColorHot;
		private LayeredSurface mLogoImage;
		private HAlignment mLogoImageHAlign;
		private VAlignment mLogoImageVAlign;
		private bool mLogoImageIsTransparent;
		private int mLogoImageTransparentColor;
		private LayeredSurface mBackImage;
		private StyleKind mBackImageStyle;
		private HAlignment mBackImageHAlign;
		private VAlignment mBackImageVAlign;
		private bool mBackImageIsTransparent;
		private int mBackImageTransparentColor;

		private int mDefaultBackColor;
		private int mDefaultBackColor2;
		private FillStyle mDefaultBackFillStyle;
		private HatchStyle mDefaultBackHatchStyle;
		private GradientMode mDefaultBackGradientMode;
		private int mDefaultGripperColor;
		private int mDefaultGripperColor2;
		private GradientMode mDefaultGripperGradientMode;
		private int mDefaultBorderColor;
		private int mDefaultBorderColor3D;
		private BorderKind mDefaultBorderStyle;
		private int mDefaultTextFontSize;
		private string mDefaultTextFontName;
		private HAlignment mDefaultTextHAlign;
		private VAlignment mDefaultTextVAlign;
		private FontFlags mDefaultTextFontStyle;
		private int mDefaultTextColor;
		private FontFlags mDefaultTextFontStyleHot;
		private int mDefaultTextColorHot;
		private int mDefaultHyperlinkFontSize;
		private string mDefaultHyperlinkFontName;
		private HAlignment mDefaultHyperlinkHAlign;
		private VAlignment mDefaultHyperlinkVAlign;
		private FontFlags mDefaultHyperlinkFontStyle;
		private int mDefaultHyperlinkColor;
		private FontFlags mDefaultHyperlinkFontStyleHot;
		private int mDefaultHyperlinkColorHot;

		private bool mShowCloseWindow;
		private bool mShowMenuItem;
		private PositioningKind mPositioningStyle;
		private AutoDirection mOfficeStyleAutoDirection;
		private AutoDirection mLastAutoActionConstant;
		private AnimationKind mAnimStyle;
		private int mMaxOpacity;
		private SlideKind mSlideStyle;
		private VisualKind mVisualStyle;
		private int mAnimationTime;
		private int mActiveShowTime;
		private bool mAllowDrag;

		private License mLicense;
		private ComponentHost mMenuExtender;
		private EraseBackgroundWindow mColorWatcher;
		private System.ComponentModel.IContainer components = null;

		#endregion

		#region Constructors and Destructor

		/// <summary>
		/// Initializes a new instance of the ShellPopupNotification class.
		/// </summary>
		public ShellPopupNotification()
		{
			InitializeComponent();
			InitializeObject();
		}

		/// <summary>
		/// Initializing the ShellPopupNotification class and adding it to the container.
		/// </summary>
		/// <param name="container">An IContainer that represents the container for the Component.</param>
		public ShellPopupNotification(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
			InitializeObject();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		/// true if managed resources should be disposed; otherwise, false.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				if (mLicense != null)
				{
					mLicense.Dispose();
					mLicense = null;
				}

				if (mMenuExtender != null)
				{
					mMenuExtender.Release();
					mMenuExtender = null;
				}
               
                CleanUpObject();
			}

			base.Dispose(disposing);
		}

        #endregion

		#region Private/internal methods

        void InitializeObject()
        {
            // A hidden window applies the visual style's defaults again when the system colours change.
            mColorWatcher = new EraseBackgroundWindow(this);
            mColorWatcher.CreateHiddenWindow();
        }

        void CleanUpObject()
        {
            if (mColorWatcher != null)
            {
                mColorWatcher.DestroyHiddenWindow();
                mColorWatcher = null;
            }

            // Close all active popup notifications.
            for (int i = popupList.Count - 1; i >= 0; --i)
            {
                ShellPopup popup = popupList[i]  as ShellPopup;
                popup.CleanUpObject();
            }
        }
               
		void InitializeComponent()
		{
			mLicense = LicenseManager.Validate(typeof(ShellPopupNotification), this);
			mMenuExtender = new ComponentHost(this);
			mMenuExtender.Initialize();

			positionMode = BrowserLauncher.GetTaskbarEdge();
			mOfficeStyleAutoDirection = AutoDirection.Auto;
			InitAutoOfficeStyleDirection();

			mShowCloseWindow = true;
			mShowMenuItem = false;
			autoPopupHeight = autoPopupWidth = 170;
			customPopupLeft = 100;
			customPopupTop = 100;
			customPopupWidth = 170;
			customPopupHeight = 170;
			mPositioningStyle = PositioningKind.Auto;
			mHyperlink = string.Empty;
			mText = StringResources.GetString(8758);
			mTextFontName = StringResources.GetString(8841);
			mHyperlinkFontName = StringResources.GetString(8841);
			mDefaultTextFontName = StringResources.GetString(8841);
			mDefaultHyperlinkFontName = StringResources.GetString(8841);
			mLogoImage = new LayeredSurface();
			mBackImage = new LayeredSurface();
			mAnimStyle = AnimationKind.Slide;
			mMaxOpacity = 255;
			mAnimationTime = 600;
			mActiveShowTime = 2000;
			mVisualStyle = VisualKind.Msn;
			ApplyVisualStyleDefaults();
			mAllowDrag = true;

			mLogoImageIsTransparent = true;
			mLogoImageTransparentColor = NativeMethods.RGB(0, 0, 0);
			mBackImageIsTransparent = true;
			mBackImageTransparentColor = NativeMethods.RGB(0, 0, 0);
			popupList = new ArrayList();
			mLogoImageHAlign = HAlignment.Left;
			mLogoImageVAlign = VAlignment.Top;
			mBackImageStyle = StyleKind.Normal;
			mBackImageHAlign = HAlignment.Center;
			mBackImageVAlign = VAlignment.Center;
			mySoundFile = StringResources.GetString(8854);
		}

		ShellPopup CreatePopupInstance()
		{
			// All instances of ShellPopup should always be created using this function.
			TrialLicenseProvider.CheckTrial(typeof(ShellPopupNotification), 5);

			ShellPopup popupInstance = new ShellPopup();


			popupInstance.OwnerComponent = this;
			

			CaptureArea rect = new CaptureArea();

			//Initiate the calculated popup positions.
			if (mPositioningStyle == PositioningKind.Auto)
			{
				//Get position and size using auto-positioning algorithm.
				PlacePopup(ref rect);
			}
			else
			{
				// Initiate position and size using custom position and size properties.
				rect.SetRect(customPopupLeft, customPopupTop, customPopupLeft + customPopupWidth, customPopupTop + customPopupHeight);
			}
			
			//Set popup instance position and size.
			popupInstance.PopupShowOwnerWindowInfo.Right = rect.Right;
			popupInstance.PopupShowOwnerWindowInfo.Bottom = rect.Bottom;
			popupInstance.PopupShowOwnerWindowInfo.Left = rect.Left;
			popupInstance.PopupShowOwnerWindowInfo.Top = rect.Top;
			
			//Copy the current settings to the popup instance.
			InitAutoPositionLayoutProperties(popupInstance.PopupShowOwnerWindowInfo);
			popupList.Add(popupInstance);

			//Return newly created popup instance.
			return popupInstance;
		}

		internal void PlacePopup(ref CaptureArea popupRect)
		{
			GetFirstPopupRectangle(ref popupRect);

			// Move the rectangle until it no longer overlaps an existing popup.
			int index;
			do
			{
				CoordinatePair area = popupRect.ToArea();
				for (index = 0; index < popupList.Count; index++)
				{
					ShellPopup popup = (ShellPopup)popupList[index];
					if (popup.PopupShowOwnerWindowInfo.Intersects(area))
					{
						CaptureArea next = popupRect;
						GetNextPopupRectangle(ref popupRect, ref next);
						popupRect = next;
						break;
					}
				}
			} while (index != popupList.Count);
		}

		void GetNextPopupRectangle(ref CaptureArea current, ref CaptureArea next)
		{
			CaptureArea workArea = new CaptureArea();
			NativeMethods.SystemParametersInfo(48, 0, ref workArea, 0);
			next = current;

			switch (mLastAutoActionConstant)
			{
				case AutoDirection.BottomRightUp:
					next.Offset(0, -autoPopupHeight);
					if (next.Top < workArea.Top)
						next.SetRect(current.Left - autoPopupWidth, workArea.Bottom - autoPopupHeight,
							current.Left, workArea.Bottom);
					break;
				case AutoDirection.BottomRightLeft:
					next.Offset(-autoPopupWidth, 0);
					if (next.Left < workArea.Left)
						next.SetRect(workArea.Right - autoPopupWidth, current.Top - autoPopupHeight,
							workArea.Right, current.Top);
					break;
				case AutoDirection.BottomLeftRight:
					next.Offset(autoPopupWidth, 0);
					if (next.Right > workArea.Right)
						next.SetRect(workArea.Left, current.Top - autoPopupHeight,
							workArea.Left + autoPopupWidth, current.Top);
					break;
				case AutoDirection.BottomLeftUp:
					next.Offset(0, -autoPopupHeight);
					if (next.Top < workArea.Top)
						next.SetRect(current.Right, workArea.Bottom - autoPopupHeight,
							current.Right + autoPopupWidth, workArea.Bottom);
					break;
				case AutoDirection.TopLeftDown:
					next.Offset(0, autoPopupHeight);
					if (next.Bottom > workArea.Bottom)
						next.SetRect(current.Right, workArea.Top,
							current.Right + autoPopupWidth, workArea.Top + autoPopupHeight);
					break;
				case AutoDirection.TopLeftRight:
					next.Offset(autoPopupWidth, 0);
					if (next.Right > workArea.Right)
						next.SetRect(workArea.Left, current.Bottom,
							workArea.Left + autoPopupWidth, current.Bottom + autoPopupHeight);
					break;
				case AutoDirection.TopRightLeft:
					next.Offset(-autoPopupWidth, 0);
					if (next.Left < workArea.Left)
						next.SetRect(workArea.Right - autoPopupWidth, current.Bottom,
							workArea.Right, current.Bottom + autoPopupHeight);
					break;
				case AutoDirection.TopRightDown:
					next.Offset(0, autoPopupHeight);
					if (next.Bottom > workArea.Bottom)
						next.SetRect(current.Left - autoPopupWidth, workArea.Top,
							current.Left, workArea.Top + autoPopupHeight);
					break;
			}
		}

		void GetFirstPopupRectangle(ref CaptureArea popupRect)
		{
			CaptureArea workArea = new CaptureArea();
			NativeMethods.SystemParametersInfo(48, 0, ref workArea, 0);

			switch (mLastAutoActionConstant)
			{
				case AutoDirection.BottomRightUp:
				case AutoDirection.BottomRightLeft:
					popupRect.SetRect(workArea.Right - autoPopupWidth, workArea.Bottom - autoPopupHeight,
						workArea.Right, workArea.Bottom);
					break;
				case AutoDirection.TopLeftDown:
				case AutoDirection.TopLeftRight:
					popupRect.SetRect(workArea.Left, workArea.Top,
						workArea.Left + autoPopupWidth, workArea.Top + autoPopupHeight);
					break;
				case AutoDirection.TopRightLeft:
				case AutoDirection.TopRightDown:
					popupRect.SetRect(workArea.Right - autoPopupWidth, workArea.Top,
						workArea.Right, workArea.Top + autoPopupHeight);
					break;
				default:
					popupRect.SetRect(workArea.Left, workArea.Bottom - autoPopupHeight,
						workArea.Left + autoPopupWidth, workArea.Bottom);
					break;
			}
		}

		static void ApplyDefault<T>(ref T value, ref T defaultValue, T newDefault)
		{
			// A value that still equals its old default follows the new default.
			if (EqualityComparer<T>.Default.Equals(defaultValue, value))
				value = newDefault;

			defaultValue = newDefault;
		}

		internal void ApplyVisualStyleDefaults()
		{
			if (mVisualStyle == VisualKind.Msn)
			{
				ApplyDefault(ref mBackColor, ref mDefaultBackColor, NativeMethods.GetSysColor(3));
				ApplyDefault(ref mBackColor2, ref mDefaultBackColor2, NativeMethods.GetSysColor(5));
				ApplyDefault(ref mBackFillStyle, ref mDefaultBackFillStyle, FillStyle.Gradient);
				ApplyDefault(ref mBackHatchStyle, ref mDefaultBackHatchStyle, HatchStyle.Cross);
				ApplyDefault(ref mBackGradientMode, ref mDefaultBackGradientMode, GradientMode.Horizontal);
				ApplyDefault(ref mGripperColor, ref mDefaultGripperColor, NativeMethods.RGB(0, 0, 0));
				ApplyDefault(ref mGripperColor2, ref mDefaultGripperColor2, NativeMethods.RGB(0, 0, 0));
				ApplyDefault(ref mGripperGradientMode, ref mDefaultGripperGradientMode, GradientMode.Horizontal);
				ApplyDefault(ref mBorderColor, ref mDefaultBorderColor, NativeMethods.GetSysColor(15));
				ApplyDefault(ref mBorderColor3D, ref mDefaultBorderColor3D, NativeMethods.GetSysColor(15));
				ApplyDefault(ref mBorderStyle, ref mDefaultBorderStyle, BorderKind.Raised);
				ApplyDefault(ref mHyperlinkColor, ref mDefaultHyperlinkColor, NativeMethods.GetSysColor(8));
				ApplyDefault(ref mHyperlinkHAlign, ref mDefaultHyperlinkHAlign, HAlignment.Right);
				ApplyDefault(ref mHyperlinkVAlign, ref mDefaultHyperlinkVAlign, VAlignment.Top);
				ApplyDefault(ref mHyperlinkFontName, ref mDefaultHyperlinkFontName, StringResources.GetString(8841));
				ApplyDefault(ref mHyperlinkFontSize, ref mDefaultHyperlinkFontSize, 8);
				ApplyDefault(ref mHyperlinkFontStyle, ref mDefaultHyperlinkFontStyle, FontFlags.Bold);
				ApplyDefault(ref mHyperlinkColorHot, ref mDefaultHyperlinkColorHot, NativeMethods.GetSysColor(2));
				ApplyDefault(ref mHyperlinkFontStyleHot, ref mDefaultHyperlinkFontStyleHot, FontFlags.Bold | FontFlags.Underline);
				ApplyDefault(ref mTextColor, ref mDefaultTextColor, NativeMethods.GetSysColor(8));
				ApplyDefault(ref mTextHAlign, ref mDefaultTextHAlign, HAlignment.Center);
				ApplyDefault(ref mTextVAlign, ref mDefaultTextVAlign, VAlignment.Center);
				ApplyDefault(ref mTextFontName, ref mDefaultTextFontName, StringResources.GetString(8841));
				ApplyDefault(ref mTextFontSize, ref mDefaultTextFontSize, 8);
				ApplyDefault(ref mTextFontStyle, ref mDefaultTextFontStyle, FontFlags.None);
				ApplyDefault(ref mTextColorHot, ref mDefaultTextColorHot, NativeMethods.GetSysColor(2));
				ApplyDefault(ref mTextFontStyleHot, ref mDefaultTextFontStyleHot, FontFlags.Underline);
				return;
			}

			ScaledValue backBase = new ScaledValue(NativeMethods.GetSysColor(15));
			ApplyDefault(ref mBackColor, ref mDefaultBackColor, backBase.Lighten(1f));
			ApplyDefault(ref mBackColor2, ref mDefaultBackColor2, backBase.Lighten(0.5f));
			ApplyDefault(ref mBackFillStyle, ref mDefaultBackFillStyle, FillStyle.Gradient);
			ApplyDefault(ref mBackHatchStyle, ref mDefaultBackHatchStyle, HatchStyle.Cross);
			ApplyDefault(ref mBackGradientMode, ref mDefaultBackGradientMode, GradientMode.Horizontal);

			ScaledValue gripperBase = new ScaledValue(NativeMethods.GetSysColor(13));
			ApplyDefault(ref mGripperColor, ref mDefaultGripperColor, NativeMethods.GetSysColor(13));
			ApplyDefault(ref mGripperColor2, ref mDefaultGripperColor2, gripperBase.Darken(0.02f));
			ApplyDefault(ref mGripperGradientMode, ref mDefaultGripperGradientMode, GradientMode.Horizontal);
			ApplyDefault(ref mBorderColor, ref mDefaultBorderColor, NativeMethods.GetSysColor(13));
			ApplyDefault(ref mBorderColor3D, ref mDefaultBorderColor3D, NativeMethods.GetSysColor(13));
			ApplyDefault(ref mBorderStyle, ref mDefaultBorderStyle, BorderKind.Flat);
			ApplyDefault(ref mHyperlinkColor, ref mDefaultHyperlinkColor, NativeMethods.GetSysColor(8));
			ApplyDefault(ref mHyperlinkHAlign, ref mDefaultHyperlinkHAlign, HAlignment.Left);
			ApplyDefault(ref mHyperlinkVAlign, ref mDefaultHyperlinkVAlign, VAlignment.Top);
			ApplyDefault(ref mHyperlinkFontSize, ref mDefaultHyperlinkFontSize, 8);
			ApplyDefault(ref mHyperlinkFontStyle, ref mDefaultHyperlinkFontStyle, FontFlags.Bold);
			ApplyDefault(ref mHyperlinkColorHot, ref mDefaultHyperlinkColorHot, NativeMethods.GetSysColor(2));
			ApplyDefault(ref mHyperlinkFontStyleHot, ref mDefaultHyperlinkFontStyleHot, FontFlags.Bold | FontFlags.Underline);
			ApplyDefault(ref mTextColor, ref mDefaultTextColor, NativeMethods.GetSysColor(8));
			ApplyDefault(ref mTextHAlign, ref mDefaultTextHAlign, HAlignment.Left);
			ApplyDefault(ref mTextVAlign, ref mDefaultTextVAlign, VAlignment.Top);
			ApplyDefault(ref mTextFontSize, ref mDefaultTextFontSize, 8);
			ApplyDefault(ref mTextFontStyle, ref mDefaultTextFontStyle, FontFlags.None);
			ApplyDefault(ref mTextColorHot, ref mDefaultTextColorHot, NativeMethods.GetSysColor(2));
			ApplyDefault(ref mTextFontStyleHot, ref mDefaultTextFontStyleHot, FontFlags.Underline);
		}

		void InitAutoOfficeStyleDirection()
		{
			if (positionMode == PlacementMode.Top)
				mLastAutoActionConstant = AutoDirection.TopLeftRight;
			else if (positionMode == PlacementMode.Right)
				mLastAutoActionConstant = AutoDirection.TopRightLeft;
			else if (positionMode == PlacementMode.Left)
				mLastAutoActionConstant = AutoDirection.TopLeftDown;
			else if (positionMode == PlacementMode.Bottom)
				mLastAutoActionConstant = AutoDirection.BottomRightUp;
		}

		void InitAutoPositionLayoutProperties(PopupState state)
		{
			state.mHyperlink = mHyperlink;
			state.mText = mText;
			state.mBackColor = mBackColor;
			state.mBackColor2 = mBackColor2;
			state.mBackFillStyle = mBackFillStyle;
			state.mBackHatchStyle = mBackHatchStyle;
			state.mBackGradientMode = mBackGradientMode;
			state.mGripperColor = mGripperColor;
			state.mGripperColor2 = mGripperColor2;
			state.mGripperGradientMode = mGripperGradientMode;
			state.mBorderColor = mBorderColor;
			state.mBorderColor3D = mBorderColor3D;
			state.mBorderStyle = mBorderStyle;
			state.mTextFontName = mTextFontName;
			state.mTextFontSize = mTextFontSize;
			state.mTextHAlign = mTextHAlign;
			state.mTextVAlign = mTextVAlign;
			state.mTextFontStyle = mTextFontStyle;
			state.mTextColor = mTextColor;
			state.mTextFontStyleHot = mTextFontStyleHot;
			state.mTextColorHot = mTextColorHot;
			state.mHyperlinkFontName = mHyperlinkFontName;
			state.mHyperlinkFontSize = mHyperlinkFontSize;
			state.mHyperlinkHAlign = mHyperlinkHAlign;
			state.mHyperlinkVAlign = mHyperlinkVAlign;
			state.mHyperlinkFontStyle = mHyperlinkFontStyle;
			state.mHyperlinkColor = mHyperlinkColor;
			state.mHyperlinkFontStyleHot = mHyperlinkFontStyleHot;
			state.mHyperlinkColorHot = mHyperlinkColorHot;
			state.mLogoImageHAlign = mLogoImageHAlign;
			state.mLogoImageVAlign = mLogoImageVAlign;
			state.mLogoImageIsTransparent = mLogoImageIsTransparent;
			state.mLogoImageTransparentColor = mLogoImageTransparentColor;
			if (!mLogoImage.IsEmpty())
				state.mLogoImage.SetSurface(mLogoImageIsTransparent,
					NativeMethods.CopyImage(mLogoImage.SourceBitmap, 0, 0, 0, 0),
					mLogoImageTransparentColor);
			state.mBackImageStyle = mBackImageStyle;
			state.mBackImageHAlign = mBackImageHAlign;
			state.mBackImageVAlign = mBackImageVAlign;
			state.mBackImageIsTransparent = mBackImageIsTransparent;
			state.mBackImageTransparentColor = mBackImageTransparentColor;
			if (!mBackImage.IsEmpty())
				state.mBackImage.SetSurface(mBackImageIsTransparent,
					NativeMethods.CopyImage(mBackImage.SourceBitmap, 0, 0, 0, 0),
					mBackImageTransparentColor);
			state.mShowCloseWindow = mShowCloseWindow;
			state.mShowMenuItem = mShowMenuItem;
			state.mAnimStyle = mAnimStyle;
			state.mMaxOpacity = mMaxOpacity;
			if (mSlideStyle == SlideKind.Default)
				state.mSlideStyle = GetDefaultSlideStyle();
			else
				state.mSlideStyle = mSlideStyle;
			state.mVisualStyle = mVisualStyle;
			state.mAnimationTime = mAnimationTime;
			state.mActiveShowTime = mActiveShowTime;
			state.mAllowDrag = mAllowDrag;
			state.Cursors[7] = state.mAllowDrag
				? NativeMethods.LoadCursor(NativeMethods.NullHandle, NativeMethods.DragCursorId)
				: state.Cursors[0];
			state.mySoundFile = mySoundFile;
		}

		SlideKind GetDefaultSlideStyle()
		{
			if (positionMode == PlacementMode.Bottom)
				return SlideKind.FromBottom;
			if (positionMode == PlacementMode.Top)
				return SlideKind.FromTop;
			if (positionMode == PlacementMode.Left)
				return SlideKind.FromLeft;
			return SlideKind.FromRight;
		}
       	
		#endregion

		#region Methods

		/// <summary>
		/// Creates and shows a new popup notification.
		/// </summary>
		[Description("Creates and shows a new popup notification.")]
		public ShellPopup ShowPopup()
		{
			ShellPopup popup = CreatePopupInstance();
			popup.Show();
			return popup;
		}

		/// <summary>
		/// Creates a new popup notification.
		/// </summary>
		[Description("Creates a new popup notification.")]
		public ShellPopup CreatePopup()
		{
			return CreatePopupInstance();
		}

		#endregion

		#region Properties
		
		/// <summary>
		/// Gets or sets the width of popup notifications when automatic positioning is used.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the width of popup notifications when automatic positioning is used.")]
		[DefaultValueAttribute(170)]
		public int AutoPopupWidth
		{
			get { return autoPopupWidth; }
			set { autoPopupWidth = value; }
		}

		/// <summary>
		/// Gets or sets the height of popup notifications when automatic positioning is used.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the height of popup notifications when automatic positioning is used.")]
		[DefaultValueAttribute(170)]
		public int AutoPopupHeight
		{
			get { return autoPopupHeight; }
			set { autoPopupHeight = value; }
		}


		/// <summary>
		/// Gets or sets the left position of popup notifications when custom positioning is used.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the left position of popup notifications when custom positioning is used.")]
		[DefaultValueAttribute(100)]
		public int CustomPopupLeft
		{
			get { return customPopupLeft; }
			set { customPopupLeft = value; }
		}


		/// <summary>
		/// Gets or sets the top position of popup notifications when custom positioning is used.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the top position of popup notifications when custom positioning is used.")]
		[DefaultValueAttribute(100)]
		public int CustomPopupTop
		{
			get { return customPopupTop; }
			set { customPopupTop = value; }
		}

		/// <summary>
		/// Gets or sets the width of popup notifications when custom positioning is used.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the width of popup notifications when custom positioning is used.")]
		[DefaultValueAttribute(170)]
		public int CustomPopupWidth
		{
			get { return customPopupWidth; }
			set { customPopupWidth = value; }
		}


		/// <summary>
		/// Gets or sets the height of popup notifications when custom positioning is used.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the width of popup notifications when custom positioning is used.")]
		[DefaultValueAttribute(170)]	
		public int CustomPopupHeight
		{
			get { return customPopupHeight; }
			set { customPopupHeight = value; }
		}

		/// <summary>
		/// Gets or sets the text shown in popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the text shown in popup notifications.")]
		[DefaultValueAttribute("LogicNP Software Shell Popup Notification")]
		public string TextString
		{
			get { return mText; }
			set { mText = value; }
		}

		/// <summary>
		/// Gets or sets the link text shown in popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the link text shown in popup notifications.")]
		[DefaultValueAttribute("")]
		public string LinkString
		{
			get { return mHyperlink; }
			set { mHyperlink = value; }
		}

		
		/// <summary>
		/// Gets or sets whether the close button is shown in popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets whether the close button is shown in popup notifications.")]
		[DefaultValue(true)]
		public bool ShowCloseButton
		{
			get { return mShowCloseWindow; }
			set	{ mShowCloseWindow = value; }
		}

		/// <summary>
		/// Gets or sets whether the options button is shown in popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets whether the options button is shown in popup notifications.")]
		[DefaultValueAttribute(false)]
		public bool ShowOptionsButton
		{
			get { return mShowMenuItem; }
			set { mShowMenuItem = value; }
		}

	
		/// <summary>
		/// Gets or sets whether popup notifications are automatically positioned or they used custom position coordinates.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets whether popup notifications are automatically positioned or they used custom position coordinates.")]
		[DefaultValueAttribute(PositioningStyles.Auto)]
		public PositioningStyles PositioningStyle
		{
			get { return (PositioningStyles)mPositioningStyle; }
			set	{ mPositioningStyle = (PositioningKind)value; }
		}

		/// <summary>
		/// Gets or sets the animation style used to show popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the animation style used to show popup notifications.")]
		[DefaultValueAttribute(AnimStyles.Slide)]
		public AnimStyles AnimationStyle
		{
			get { return (AnimStyles)mAnimStyle; }
			set	{ mAnimStyle = (AnimationKind)value; }
		}

		/// <summary>
		/// Gets or sets the visual style of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the visual style of popup notifications.")]
		[DefaultValueAttribute(VisualStyles.MSN)]
		public VisualStyles VisualStyle
		{
			get { return (VisualStyles)mVisualStyle; }
			set
			{
				mVisualStyle = (VisualKind)value;
				ApplyVisualStyleDefaults();
			}
		}

		/// <summary>
		/// Gets or sets the slide style used for animating popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the slide style used for animating popup notifications.")]
		[DefaultValueAttribute(SlideStyles.Default)]
		public SlideStyles SlideStyle
		{
			get { return (SlideStyles)mSlideStyle; }
			set { mSlideStyle = (SlideKind)value; }
		}

		/// <summary>
		/// Gets or sets the maximum opacity of popup notifications when they are fully shown.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the maximum opacity of popup notifications when they are fully shown.")]
		[DefaultValue(255)]
		public int MaxOpacity
		{
			get { return mMaxOpacity; }
			set { mMaxOpacity = value; }
		}


		/// <summary>
		/// Gets or sets the time duration of the animation used for popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the time duration of the animation used for popup notifications.")]
		[DefaultValue(600)]
		public int AnimTime
		{
			get { return mAnimationTime; }
			set 
			{ 
				if(value < 0)	
					throw new ArgumentOutOfRangeException(StringResources.GetString(7036), 
						StringResources.GetString(8005));

				mAnimationTime = value;	
			}
		}

		/// <summary>
		/// Gets or sets the time duration in milliseconds that popup notifications are shown before they are automatically closed.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the time duration in milliseconds that popup notifications are shown before they are automatically closed.")]
		[DefaultValueAttribute(2000)]
		public int ActiveShowTime
		{
			get { return mActiveShowTime; }
			set 
			{ 
				if(value < 0)	
					throw new ArgumentOutOfRangeException(StringResources.GetString(7036), 
						StringResources.GetString(8005));

				mActiveShowTime = value;	
			}
		}

		/// <summary>
		/// Gets or sets whether popup notifications can be dragged by the gripper bar in Office2003 style.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets whether popup notifications can be dragged by the gripper bar in Office2003 style.")]
		[DefaultValueAttribute(true)]
		public bool AllowDrag
		{
			get { return mAllowDrag; }
			set { mAllowDrag = value; }
		}


		/// <summary>
		/// Gets or sets how multiple popup notifications are shown when automatic positioning is used.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets how multiple popup notifications are shown when automatic positioning is used.")]
		[DefaultValue(AutoPositioningDirections.Auto)]
		public AutoPositioningDirections AutoPositioningDirection
		{
			get { return (AutoPositioningDirections)mOfficeStyleAutoDirection; }
			set
			{
				mOfficeStyleAutoDirection = 
					(AutoDirection)value;

				if (mOfficeStyleAutoDirection ==
					AutoDirection.Auto)
				{
					InitAutoOfficeStyleDirection();
				}
				else 
					mLastAutoActionConstant = mOfficeStyleAutoDirection;
			}
		}

		/// <summary>
		/// Gets or sets the back color of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the back color of popup notifications.")]
		public System.Drawing.Color BackColor
		{
			set	{ mBackColor = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mBackColor); }
		}

		/// <summary>
		/// Gets or sets the second back color of popup notifications, used when gradient or hatch fill styles are specified.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the second back color of popup notifications, used when gradient or hatch fill styles are specified.")]
		public System.Drawing.Color BackColor2
		{
			set	{ mBackColor2 = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mBackColor2); }
		}

		/// <summary>
		/// Gets or sets the background fill style of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the background fill style of popup notifications.")]
		public FillStyles BackFillStyle
		{
			get { return (FillStyles)mBackFillStyle; }
			set	{ mBackFillStyle = (FillStyle)value; }
		}

		/// <summary>
		/// Gets or sets the hatch style of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the hatch style of popup notifications.")]
		public HatchStyles BackHatchStyle
		{
			get	{ return (HatchStyles)mBackHatchStyle; }
			set { mBackHatchStyle = (HatchStyle)value; }
		}

		/// <summary>
		/// Gets or sets the gradient style of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the gradient style of popup notifications.")]
		public GradientModes BackGradientMode
		{
			get { return (GradientModes)mBackGradientMode; }
			set { mBackGradientMode = (GradientMode)value; }
		}

		/// <summary>
		/// Gets or sets the gripper color of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the gripper color of popup notifications.")]
		public System.Drawing.Color GripperColor
		{
			set	{ mGripperColor = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mGripperColor); }
		}

		/// <summary>
		/// Gets or sets the second gripper color of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the second gripper color of popup notifications.")]
		public System.Drawing.Color GripperColor2
		{
			set	{ mGripperColor2 = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mGripperColor2); }
		}

		/// <summary>
		/// Gets or sets the gradient style used for grippers.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the gradient style used for grippers.")]
		public GradientModes GripperGradientMode
		{
			get { return (GradientModes)mGripperGradientMode; }
			set	{ mGripperGradientMode = (GradientMode)value; }
		}

		/// <summary>
		/// Gets or sets the border color of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the border color of popup notifications.")]
		public System.Drawing.Color BorderColor
		{
			set	{ mBorderColor = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mBorderColor); }
		}

		
		/// <summary>
		/// Gets or sets the second border color of popup notifications, used when a 3D border style is specified.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the second border color of popup notifications, used when a 3D border style is specified.")]
		public System.Drawing.Color BorderColor3D
		{
			set	{ mBorderColor3D = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mBorderColor3D); }
		}

		/// <summary>
		/// Gets or sets the border style of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the border style of popup notifications.")]
		public BorderStyles BorderStyle
		{
			get { return (BorderStyles)mBorderStyle; }
			set	{ mBorderStyle = (BorderKind)value; }
		}
	
		/// <summary>
		/// Gets or sets the font size of the text of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font size of the text of popup notifications.")]
		public int TextFontSize
		{
			get { return mTextFontSize; }
			set { mTextFontSize = value; }
		}

		/// <summary>
		/// Gets or sets the font name of the text of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font name of the text of popup notifications.")]
		public string TextFontName
		{
			get { return mTextFontName; }
			set	{ mTextFontName = value; }
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the text of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the horizontal alignment of the text of popup notifications.")]
		public HAlignments TextHAlign
		{
			get { return (HAlignments)mTextHAlign; }
			set	{ mTextHAlign = (HAlignment)value; }
		}

		/// <summary>
		/// Gets or sets the vertical alignment of the text of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the vertical alignment of the text of popup notifications.")]
		public VAlignments TextVAlign
		{
			get { return (VAlignments)mTextVAlign; }
			set	{ mTextVAlign = (VAlignment)value; }
		}

		/// <summary>
		/// Gets or sets the font style of the text of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font style of the text of popup notifications.")]
		public FontStyles TextFontStyle
		{
			get { return (FontStyles)mTextFontStyle; }
			set { mTextFontStyle = (FontFlags)value; }
		}

		
		/// <summary>
		/// Gets or sets the text color of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the text color of popup notifications.")]
		public System.Drawing.Color TextColor
		{
			set	{ mTextColor = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mTextColor); }
		}

		/// <summary>
		/// Gets or sets the font style of the hot-state text of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font style of the hot-state text of popup notifications.")]
		public FontStyles TextFontStyleHot
		{
			get { return (FontStyles)mTextFontStyleHot; }
			set	{ mTextFontStyleHot = (FontFlags)value; }
		}

		/// <summary>
		/// Gets or sets the hot-state text color of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the hot-state text color of popup notifications.")]
		public System.Drawing.Color TextColorHot
		{
			set	{ mTextColorHot = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mTextColorHot); }
		}

		/// <summary>
		/// Gets or sets the font size of the link of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font size of the link of popup notifications.")]
		public int LinkFontSize
		{
			get { return mHyperlinkFontSize; }
			set { mHyperlinkFontSize = value; }
		}

		
		/// <summary>
		/// Gets or sets the font name of the link of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font name of the link of popup notifications.")]
		public string LinkFontName
		{
			get { return mHyperlinkFontName; }
			set	{ mHyperlinkFontName = value; }
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the link of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the horizontal alignment of the link of popup notifications.")]
		public HAlignments LinkHAlign
		{
			get { return (HAlignments)mHyperlinkHAlign; }
			set	{ mHyperlinkHAlign = (HAlignment)value; }
		}

		/// <summary>
		/// Gets or sets the vertical alignment of the link of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the vertical alignment of the link of popup notifications.")]
		public VAlignments LinkVAlign
		{
			get { return (VAlignments)mHyperlinkVAlign; }
			set	{ mHyperlinkVAlign = (VAlignment)value; }
		}

		/// <summary>
		/// Gets or sets the font style of the link of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font style of the link of popup notifications.")]
		public FontStyles LinkFontStyle
		{
			get { return (FontStyles)mHyperlinkFontStyle; }
			set { mHyperlinkFontStyle = (FontFlags)value; }
		}

		/// <summary>
		/// Gets or sets the link color of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the link color of popup notifications.")]
		public System.Drawing.Color LinkColor
		{
			set	{ mHyperlinkColor = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mHyperlinkColor); }
		}

		/// <summary>
		/// Gets or sets the font style of the hot-state link of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font style of the hot-state link of popup notifications.")]
		public FontStyles LinkFontStyleHot
		{
			get { return (FontStyles)mHyperlinkFontStyleHot; }
			set { mHyperlinkFontStyleHot = (FontFlags)value; }
		}

		/// <summary>
		/// Gets or sets the hot-state link color of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the hot-state link color of popup notifications.")]
		public System.Drawing.Color LinkColorHot
		{
			set	{ mHyperlinkColorHot = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mHyperlinkColorHot); }
		}

		/// <summary>
		/// Gets or sets the logo image of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the logo image of popup notifications.")]
		[DefaultValueAttribute(null)]
		public Bitmap LogoImage
		{
			get 
			{
				if (mLogoImage.IsEmpty())
					return null;

				IntPtr hbitmap = NativeMethods.CopyImage(mLogoImage.SourceBitmap, 0, 0, 0, 0);
				Bitmap image = Image.FromHbitmap(hbitmap);
				NativeMethods.DeleteObject(hbitmap);
				return image;
			}
			set 
			{
				IntPtr hbitmap = NativeMethods.NullHandle;

				if (value != null)
					hbitmap = BrowserLauncher.CreateHBitmap(value); 

				mLogoImage.SetSurface(
					mLogoImageIsTransparent,
					hbitmap,
					mLogoImageTransparentColor);
			}
		}
		
			
		/// <summary>
		/// Gets or sets the horizontal alignment of the logo image of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the horizontal alignment of the logo image of popup notifications.")]
		[DefaultValueAttribute(HAlignments.Left)]
		public HAlignments LogoImageHAlign
		{
			get { return (HAlignments)mLogoImageHAlign; }
			set	{ mLogoImageHAlign = (HAlignment)value; }
		}

		/// <summary>
		/// Gets or sets the vertical alignment of the logo image of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the vertical alignment of the logo image of popup notifications.")]
		[DefaultValueAttribute(VAlignments.Top)]
		public VAlignments LogoImageVAlign
		{
			get { return (VAlignments)mLogoImageVAlign; }
			set	{ mLogoImageVAlign = (VAlignment)value; }
		}


		/// <summary>
		/// Gets or sets whether the logo image of popup notifications is drawn transparently
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets whether the logo image of popup notifications is drawn transparently")]
		[DefaultValueAttribute(true)]
		public bool LogoImageIsTransparent
		{
			get { return mLogoImageIsTransparent; }
			set	{ mLogoImageIsTransparent = value; }
		}

		/// <summary>
		/// Gets or sets the transparent color of the logo image of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the transparent color of the logo image of popup notifications.")]
		[DefaultValueAttribute(typeof(System.Drawing.Color), "Black")]
		public System.Drawing.Color LogoImageTransparentColor
		{
			set	{ mLogoImageTransparentColor = 
				  NativeMethods.RGB(value.R,
									value.G,
									value.B); }
			get { return ColorTranslator.FromWin32(mLogoImageTransparentColor); }
		}

		/// <summary>
		/// Gets or sets the background image shown in popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the background image shown in popup notifications.")]
		[DefaultValueAttribute(null)]
		public Bitmap BackImage
		{
			get 
			{ 
				if(mBackImage.IsEmpty())
					return null;

				IntPtr hbitmap = NativeMethods.CopyImage(mBackImage.SourceBitmap, 0, 0, 0, 0);
				Bitmap image = Image.FromHbitmap(hbitmap);
				NativeMethods.DeleteObject(hbitmap);
				return image;
			}
			set 
			{
				IntPtr hbitmap = NativeMethods.NullHandle; // Remove/clear image

				if(value != null)	
					hbitmap = BrowserLauncher.CreateHBitmap(value); 

				mBackImage.SetSurface(
					mBackImageIsTransparent,
					hbitmap,
					mBackImageTransparentColor);
			}
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the background image of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the horizontal alignment of the background image of popup notifications.")]
		[DefaultValueAttribute(HAlignments.Center)]
		public HAlignments BackImageHAlign
		{
			get { return (HAlignments)mBackImageHAlign; }
			set	{ mBackImageHAlign = (HAlignment)value; }
		}

		/// <summary>
		/// Gets or sets the vertical alignment of the background image of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the vertical alignment of the background image of popup notifications.")]
		[DefaultValueAttribute(VAlignments.Center)]
		public VAlignments BackImageVAlign
		{
			get { return (VAlignments)mBackImageVAlign; }
			set	{ mBackImageVAlign = (VAlignment)value; }
		}

		/// <summary>
		/// Gets or sets whether the background image of popup notifications is drawn transparently.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets whether the background image of popup notifications is drawn transparently.")]
		[DefaultValueAttribute(true)]
		public bool BackImageIsTransparent
		{
			get { return mBackImageIsTransparent; }
			set	{ mBackImageIsTransparent = value; }
		}

		/// <summary>
		/// Gets or sets the transparent color of the background image of popup notifications.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the transparent color of the background image of popup notifications.")]
		[DefaultValueAttribute(typeof(System.Drawing.Color), "Black")]
		public System.Drawing.Color BackImageTransparentColor
		{
			set	{ mBackImageTransparentColor = ColorTranslator.ToWin32(value); }
			get { return ColorTranslator.FromWin32(mBackImageTransparentColor); }
		}


		/// <summary>
		/// Gets or sets the sound that is played when a popup is shown
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the sound that is played when a popup is shown")]
		[DefaultValueAttribute("SystemNotification")]
		[EditorAttribute("LogicNP.ShellObjects.Design.SoundFileEditor, LogicNP.ShellObjects.Design",
		typeof(System.Drawing.Design.UITypeEditor))]
		public string SoundFile
		{
			get { return mySoundFile; }
			set { mySoundFile = value; }
		}
		#endregion
	
		#region Events

		/// <summary>
		/// Occurs before a popup notification is about to be closed.
		/// </summary>
		[Description("Occurs before a popup notification is about to be closed.")]
		public event ShellPopupEventHandler BeforeClose;
		
		/// <summary>
		/// Occurs after a popup notification is closed.
		/// </summary>
		[Description("Occurs after a popup notification is closed.")]
		public event ShellPopupEventHandler AfterClose;

		/// <summary>
		/// Occurs before a popup notification is shown.
		/// </summary>
		[Description("Occurs before a popup notification is shown.")]
		public event ShellPopupEventHandler BeforePopup;

		/// <summary>
		/// Occurs after a popup notification is fully shown.
		/// </summary>
		[Description("Occurs after a popup notification is fully shown.")]
		public event ShellPopupEventHandler AfterPopup;
		
		/// <summary>
		/// Occurs when the close button of a popup notification is clicked.
		/// </summary>
		[Description("Occurs when the close button of a popup notification is clicked.")]
		public event ShellPopupCancelEventHandler CloseButtonClick;
		
		/// <summary>
		/// Occurs before a context menu is displayed in response to calling the InvokeContextMenu method.
		/// </summary>
		[Description("Occurs before a context menu is displayed in response to calling the InvokeContextMenu method.")]
		public event ShellPopupContextMenuEventHandler ContextMenuPopup;
		
		/// <summary>
		/// Occurs after a context menu item is selected.
		/// </summary>
		[Description("Occurs after a context menu item is selected.")]
		public event ShellPopupContextMenuItemEventHandler ContextMenuItemSelect;

		/// <summary>
		/// Occurs after the options button of a popup notification is clicked.
		/// </summary>
		[Description("Occurs after the options button of a popup notification is clicked.")]
		public event ShellPopupEventHandler OptionsButtonClick;

		/// <summary>
		/// Occurs when the mouse moves over a popup notification.
		/// </summary>
		[Description("Occurs when the mouse moves over a popup notification.")]
		public event ShellPopupMouseEventHandler MouseMove;

		/// <summary>
		/// Occurs when a mouse button is pressed over a popup notification.
		/// </summary>
		[Description("Occurs when a mouse button is pressed over a popup notification.")]
		public event ShellPopupMouseEventHandler MouseDown;

		/// <summary>
		/// Occurs when a mouse button is released over a popup notification.
		/// </summary>
		[Description("Occurs when a mouse button is released over a popup notification.")]
		public event ShellPopupMouseEventHandler MouseUp;

		/// <summary>
		/// Occurs after the link of a popup notification is clicked.
		/// </summary>
		[Description("Occurs after the link of a popup notification is clicked.")]
		public event ShellPopupEventHandler LinkClick;

		/// <summary>
		/// Occurs after the text of a popup notification is clicked.
		/// </summary>
		[Description("Occurs after the text of a popup notification is clicked.")]
		public event ShellPopupEventHandler TextClick;

		#endregion
		
		#region Event handlers

		internal void RaiseBeforeClose(ShellPopup sender)
		{
			ShellPopupEventArgs e = new ShellPopupEventArgs(sender);

			if(BeforeClose != null)
			{
				BeforeClose(this, e);
			}
		}

	    internal void RaiseAfterClose(ShellPopup sender)
		{
			ShellPopupEventArgs e = new ShellPopupEventArgs(sender);
		
			if(AfterClose != null)
			{
				AfterClose(this, e);
			}
		}

		internal void RaiseBeforePopup(ShellPopup sender)
		{
			ShellPopupEventArgs e = new ShellPopupEventArgs(sender);
		
			if(BeforePopup != null)
			{
				BeforePopup(this, e);
			}
		}

		internal void RaiseAfterPopup(ShellPopup sender)
		{
			ShellPopupEventArgs e = new ShellPopupEventArgs(sender);
		
			if(AfterPopup != null)
			{
				AfterPopup(this, e);
			}
		}

		internal bool RaiseCloseButtonClick(ShellPopup sender)
		{
			ShellPopupCancelEventArgs e = new ShellPopupCancelEventArgs(sender);

			if(CloseButtonClick != null)
			{
				CloseButtonClick(this, e);
			}

			return e.Cancel;
		}

		internal void RaiseContextMenuPopup(ShellPopup sender, ShellContextMenu menu)
		{
			ShellPopupContextMenuEventArgs e = new ShellPopupContextMenuEventArgs(sender, menu);
		
			if(ContextMenuPopup != null)
			{
				ContextMenuPopup(this,e);
			}
		}
        

        internal void RaiseContextMenuItemSelect(ShellPopup sender, string itemText, int itemIndex)
        {
			ShellPopupContextMenuItemEventArgs e = new ShellPopupContextMenuItemEventArgs(sender, 
				itemText, 
				itemIndex);
        
			if(ContextMenuItemSelect != null)
			{
				ContextMenuItemSelect(this, e);
			}
		}

	    internal void RaiseOptionsButtonClick(ShellPopup sender)
		{
			ShellPopupEventArgs e = new ShellPopupEventArgs(sender);
		
			if(OptionsButtonClick != null)
			{
				OptionsButtonClick(this, e);
			}
		}

	    internal void RaiseLinkClick(ShellPopup sender)
		{
			ShellPopupEventArgs e = new ShellPopupEventArgs(sender);
		
			if(LinkClick != null)
			{
				LinkClick(this, e);
			}
		}

		internal void RaiseTextClick(ShellPopup sender)
		{
			ShellPopupEventArgs e = new ShellPopupEventArgs(sender);
		
			if(TextClick != null)
			{
				TextClick(this, e);
			}
		}
		internal void RaiseMouseMove(ShellPopup sender, int mouseKeyState, int xPos, int yPos)
		{
			ShellPopupMouseEventArgs e = new ShellPopupMouseEventArgs(sender, 
				(MouseKeyStates)mouseKeyState, xPos, yPos);
		
			if(MouseMove != null)
			{
				MouseMove(this, e);
			}
		}

		internal void RaiseMouseDown(ShellPopup sender, int mouseKeyState, int xPos, int yPos)
		{
			ShellPopupMouseEventArgs e = new ShellPopupMouseEventArgs(sender, 
				(MouseKeyStates)mouseKeyState, xPos, yPos);

			if(MouseDown != null)
			{
				MouseDown(this, e);
			}
		}

		internal void RaiseMouseUp(ShellPopup sender, int mouseKeyState, int xPos, int yPos)
		{
			ShellPopupMouseEventArgs e = new ShellPopupMouseEventArgs(sender, 
				(MouseKeyStates)mouseKeyState, xPos, yPos);

			if(MouseUp != null)
			{
				MouseUp(this, e);
			}
		}

		#endregion

		#region Property Serialization
		private bool ShouldSerializeBackColor()
		{
			return (mBackColor != mDefaultBackColor);
		}

		private void ResetBackColor()
		{
			mBackColor = mDefaultBackColor;
		}
	
		private bool ShouldSerializeBackColor2()
		{
			return (mBackColor2 != mDefaultBackColor2);
		}

		private void ResetBackColor2()
		{
			mBackColor2 = mDefaultBackColor2;
		}
	
		private bool ShouldSerializeBackFillStyle()
		{
			return (mBackFillStyle != mDefaultBackFillStyle);
		}

		private void ResetBackFillStyle()
		{
			mBackFillStyle = mDefaultBackFillStyle;
		}
	
		private bool ShouldSerializeBackHatchStyle()
		{
			return (mBackHatchStyle != mDefaultBackHatchStyle);
		}

		private void ResetBackHatchStyle()
		{
			mBackHatchStyle = mDefaultBackHatchStyle;
		}
	
		private bool ShouldSerializeBackGradientMode()
		{
			return (mBackGradientMode != mDefaultBackGradientMode);
		}

		private void ResetBackGradientMode()
		{
			mBackGradientMode = mDefaultBackGradientMode;
		}
	
		private bool ShouldSerializeGripperColor()
		{
			return (mGripperColor != mDefaultGripperColor);
		}

		private void ResetGripperColor()
		{
			mGripperColor = mDefaultGripperColor;
		}

		private bool ShouldSerializeGripperColor2()
		{
			return (mGripperColor2 != mDefaultGripperColor2);
		}

		private void ResetGripperColor2()
		{
			mGripperColor2 = mDefaultGripperColor2;
		}

		private bool ShouldSerializeGripperGradientMode()
		{
			return (mGripperGradientMode != mDefaultGripperGradientMode);
		}

		private void ResetGripperGradientMode()
		{
			mGripperGradientMode = mDefaultGripperGradientMode;
		}

		private bool ShouldSerializeBorderColor()
		{
			return (mBorderColor != mDefaultBorderColor);
		}

		private void ResetBorderColor()
		{
			mBorderColor = mDefaultBorderColor;
		}

		private bool ShouldSerializeBorderColor3D()
		{
			return (mBorderColor3D != mDefaultBorderColor3D);
		}

		private void ResetBorderColor3D()
		{
			mBorderColor3D = mDefaultBorderColor3D;
		}

		private bool ShouldSerializeBorderStyle()
		{
			return (mBorderStyle != mDefaultBorderStyle);
		}

		private void ResetBorderStyle()
		{
			mBorderStyle = mDefaultBorderStyle;
		}
		
		private bool ShouldSerializeTextFontSize()
		{
			return (mTextFontSize != mDefaultTextFontSize);
		}

		private void ResetTextFontSize()
		{
			mTextFontSize = mDefaultTextFontSize;
		}

		private bool ShouldSerializeTextFontName()
		{
			return (mTextFontName != mDefaultTextFontName);
		}

		private void ResetTextFontName()
		{
			mTextFontName = mDefaultTextFontName;
		}

		private bool ShouldSerializeTextHAlign()
		{
			return (mTextHAlign != mDefaultTextHAlign);
		}

		private void ResetTextHAlign()
		{
			mTextHAlign = mDefaultTextHAlign;
		}

		private bool ShouldSerializeTextVAlign()
		{
			return (mTextVAlign != mDefaultTextVAlign);
		}

		private void ResetTextVAlign()
		{
			mTextVAlign = mDefaultTextVAlign;
		}

		private bool ShouldSerializeTextFontStyle()
		{
			return (mTextFontStyle != mDefaultTextFontStyle);
		}

		private void ResetTextFontStyle()
		{
			mTextFontStyle = mDefaultTextFontStyle;
		}

		private bool ShouldSerializeTextColor()
		{
			return (mTextColor != mDefaultTextColor);
		}

		private void ResetTextColor()
		{
			mTextColor = mDefaultTextColor;
		}

		private bool ShouldSerializeTextFontStyleHot()
		{
			return (mTextFontStyleHot != mDefaultTextFontStyleHot);
		}

		private void ResetTextFontStyleHot()
		{
			mTextFontStyleHot = mDefaultTextFontStyleHot;
		}

		private bool ShouldSerializeTextColorHot()
		{
			return (mTextColorHot != mDefaultTextColorHot);
		}

		private void ResetTextColorHot()
		{
			mTextColorHot = mDefaultTextColorHot;
		}

		private bool ShouldSerializeLinkFontSize()
		{
			return (mHyperlinkFontSize != mDefaultHyperlinkFontSize);
		}

		private void ResetLinkFontSize()
		{
			mHyperlinkFontSize = mDefaultHyperlinkFontSize;
		}

		private bool ShouldSerializeLinkFontName()
		{
			return (mHyperlinkFontName != mDefaultHyperlinkFontName);
		}

		private void ResetLinkFontName()
		{
			mHyperlinkFontName = mDefaultHyperlinkFontName;
		}

		private bool ShouldSerializeLinkHAlign()
		{
			return (mHyperlinkHAlign != mDefaultHyperlinkHAlign);
		}

		private void ResetLinkHAlign()
		{
			mHyperlinkHAlign = mDefaultHyperlinkHAlign;
		}

		private bool ShouldSerializeLinkVAlign()
		{
			return (mHyperlinkVAlign != mDefaultHyperlinkVAlign);
		}

		private void ResetLinkVAlign()
		{
			mHyperlinkVAlign = mDefaultHyperlinkVAlign;
		}

		private bool ShouldSerializeLinkFontStyle()
		{
			return (mHyperlinkFontStyle != mDefaultHyperlinkFontStyle);
		}

		private void ResetLinkFontStyle()
		{
			mHyperlinkFontStyle = mDefaultHyperlinkFontStyle;
		}

		private bool ShouldSerializeLinkColor()
		{
			return (mHyperlinkColor != mDefaultHyperlinkColor);
		}

		private void ResetLinkColor()
		{
			mHyperlinkColor = mDefaultHyperlinkColor;
		}

		private bool ShouldSerializeLinkFontStyleHot()
		{
			return (mHyperlinkFontStyleHot != mDefaultHyperlinkFontStyleHot);
		}

		private void ResetLinkFontStyleHot()
		{
			mHyperlinkFontStyleHot = mDefaultHyperlinkFontStyleHot;
		}

		private bool ShouldSerializeLinkColorHot()
		{
			return (mHyperlinkColorHot != mDefaultHyperlinkColorHot);
		}

		private void ResetLinkColorHot()
		{
			mHyperlinkColorHot = mDefaultHyperlinkColorHot;
		}

		#endregion

	}

	#endregion
}
