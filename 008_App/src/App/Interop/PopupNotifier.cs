/*
 * Keeps one shared set of popup settings, builds ShellPopup objects from it, places them on screen
 * and relays their events. NewPopup picks a rectangle, either by automatic stacking through
 * SetInitialPosition, AvoidOverlaps and GetNextPosition against the rectangle SystemParametersInfo
 * returns, or from the fixed custom rectangle. It then copies every current setting into the
 * popup's PopupAppearance via ApplyAppearance and records the popup in openPopups. Appearance
 * defaults follow the visual theme: ApplyVisualThemeDefaults rewrites the default fields and
 * carries along any setting still at its old default, and the ShouldSerialize and Reset pairs use
 * those fields for designer support. The internal Raise methods turn popup activity into notifier
 * events, and Dispose releases the hidden window, the license and the handles of every recorded
 * popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using LogicNP.ShellObjects;

namespace App.Interop
{
	/// <summary>
	/// Settings are kept as plain fields. Color properties are stored as Win32 integer colors, and
	/// each public enum is cast to an internal enum by its underlying number, so setters do no
	/// range or name checks on enum values.
	/// </summary>
	[Description("Display multiple MSN/Office2003 style popups.")]
	[Designer("LogicNP.ShellObjects.Design.ShellPopupNotificationDesigner, LogicNP.ShellObjects.Design")]
	internal class PopupNotifier : Component
	{
		private IContainer components;
		private string soundFile;

		/// <summary>
		/// Holds every popup built by NewPopup, in creation order, whether or not it was ever
		/// shown. This class appends to it in NewPopup, scans it in AvoidOverlaps to place new
		/// popups, and walks it in ReleasePopups on dispose.
		/// </summary>
		internal ArrayList openPopups;
		/// <summary>
		/// The taskbar edge, read once in InitializeDefaults. It picks the stacking direction while
		/// StackingDirection is automatic, and the slide effect while SlideEffect is Default.
		/// </summary>
		internal ConnectionState dockSide;
		/// <summary>
		/// Size of each automatically placed popup, and also the step GetNextPosition moves by to
		/// reach the next slot.
		/// </summary>
		internal int autoWidth;
		internal int autoHeight;
		/// <summary>
		/// The fixed rectangle used when PositionMode is not automatic. AvoidOverlaps is skipped in
		/// that mode, so every such popup gets this same rectangle.
		/// </summary>
		internal int customLeft;
		internal int customTop;
		internal int customWidth;
		internal int customHeight;

		/// <summary>
		/// Current appearance values. ApplyAppearance copies them into each new popup, so changing
		/// them later does not alter popups that already exist.
		/// </summary>
		private string linkText;
		private string text;
		private int backColor;
		private int secondBackColor;
		private FillStyles2 backgroundFill;
		private TokenKind hatchPattern;
		private Visibility gradientStyle;
		private int gripperColor;
		private int secondGripperColor;
		private Visibility gripperGradientStyle;
		private int borderColor;
		private int secondBorderColor;
		private Channel borderLook;
		private int fontSize;
		private string fontName;
		private PaintOptions textHAlign;
		private Priority textVAlign;
		private FontStyles2 textFontStyle;
		private int textColor;
		private FontStyles2 hotTextFontStyle;
		private int hotTextColor;
		private int linkFontSize;
		private string linkFontName;
		private PaintOptions linkHAlign;
		private Priority linkVAlign;
		private FontStyles2 linkFontStyle;
		private int linkColor;
		private FontStyles2 hotLinkFontStyle;
		private int hotLinkColor;
		/// <summary>
		/// Template image surfaces. Each popup receives its own CopyImage duplicate of the source
		/// bitmap instead of sharing this handle.
		/// </summary>
		private LayeredSurface logoSurface;
		private PaintOptions logoHAlign;
		private Priority logoVAlign;
		private bool logoTransparent;
		private int logoTransparentColor;
		private LayeredSurface backgroundSurface;
		private ResultCode backgroundMode;
		private PaintOptions backgroundHAlign;
		private Priority backgroundVAlign;
		private bool backgroundTransparent;
		private int backgroundTransparentColor;

		/// <summary>
		/// Defaults of the current theme, rewritten by ApplyVisualThemeDefaults. The
		/// ShouldSerialize and Reset pairs compare against and restore from these fields, so
		/// "default" always means the default of the theme in force.
		/// </summary>
		private int defaultBackColor;
		private int defaultSecondBackColor;
		private FillStyles2 defaultBackgroundFill;
		private TokenKind defaultHatchPattern;
		private Visibility defaultGradientStyle;
		private int defaultGripperColor;
		private int defaultSecondGripperColor;
		private Visibility defaultGripperGradientStyle;
		private int defaultBorderColor;
		private int defaultSecondBorderColor;
		private Channel defaultBorderLook;
		private int defaultFontSize;
		private string defaultFontName;
		private PaintOptions defaultTextHAlign;
		private Priority defaultTextVAlign;
		private FontStyles2 defaultTextFontStyle;
		private int defaultTextColor;
		private FontStyles2 defaultHotTextFontStyle;
		private int defaultHotTextColor;
		private int defaultLinkFontSize;
		private string defaultLinkFontName;
		private PaintOptions defaultLinkHAlign;
		private Priority defaultLinkVAlign;
		private FontStyles2 defaultLinkFontStyle;
		private int defaultLinkColor;
		private FontStyles2 defaultHotLinkFontStyle;
		private int defaultHotLinkColor;

		private bool showCloseButton;
		private bool showOptionsButton;
		/// <summary>
		/// NewPopup uses automatic placement only when this equals Toggle.Off; any other value uses
		/// the custom rectangle.
		/// </summary>
		private Toggle positionMode;
		/// <summary>
		/// The stacking choice as set through StackingDirection, where ServiceState.Idle stands for
		/// automatic.
		/// </summary>
		private ServiceState stackingMode;
		/// <summary>
		/// The direction SetInitialPosition and GetNextPosition actually use. It equals
		/// stackingMode unless that is Idle, in which case ResetStackingDirection derives it from
		/// dockSide.
		/// </summary>
		private ServiceState stackingDirection;
		private Phase animationEffect;
		private int maxOpacity;
		/// <summary>
		/// ItemSize.Default is resolved separately for each popup by GetDefaultSlideEffect inside
		/// ApplyAppearance.
		/// </summary>
		private ItemSize slideEffect;
		private VisualStyles2 visualTheme;
		private int animationDuration;
		private int displayDuration;
		private bool allowDragging;
		private License license;
		/// <summary>
		/// Its window is created in InitializeDefaults and destroyed in Dispose.
		/// </summary>
		private EraseBackgroundWindow hiddenWindow;

		/// <summary>
		/// InitializeDefaults must run before anything reads the settings, because it builds
		/// openPopups, the image surfaces and the hidden window that Dispose later releases.
		/// </summary>
		public PopupNotifier()
		{
			InitializeDefaults();
			InitializeComponent();
		}

		/// <summary>
		/// The container holds the component before any default is built, so it stays registered
		/// even if InitializeDefaults throws.
		/// </summary>
		public PopupNotifier(IContainer container)
		{
			container.Add(this);
			InitializeDefaults();
			InitializeComponent();
		}

		/// <summary>
		/// Teardown only happens when disposing is true. The license and hidden window are released
		/// and then nulled, so a second Dispose skips them; after that, ReleasePopups frees the
		/// handles of each recorded popup. With disposing false, only base.Dispose runs.
		/// </summary>
		protected override void Dispose(bool disposing)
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
				if (hiddenWindow != null)
				{
					hiddenWindow.DestroyHiddenWindow();
					hiddenWindow = null;
				}
				ReleasePopups();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Walks the list from last to first and calls ReleaseHandles on each entry. NewPopup only
		/// ever adds ShellPopup objects, which the as-cast relies on.
		/// </summary>
		private void ReleasePopups()
		{
			for (int i = openPopups.Count - 1; i >= 0; i--)
			{
				ShellPopup popup = openPopups[i] as ShellPopup;
				popup.ReleaseHandles();
			}
		}

		/// <summary>
		/// Order matters. dockSide must be read before ResetStackingDirection, which derives
		/// stackingDirection from it. visualTheme must be set before ApplyVisualThemeDefaults. On
		/// that first theme pass every current value still equals its default field (zero, or the
		/// same font-name string), so UpdateDefault copies each theme value into both the current
		/// and the default field.
		/// </summary>
		private void InitializeDefaults()
		{
			hiddenWindow = new EraseBackgroundWindow(this);
			hiddenWindow.CreateHiddenWindow();
			dockSide = BrowserLauncher.GetTaskbarEdge();
			// Idle means automatic stacking. If dockSide is none of the four edges
			// ResetStackingDirection handles, stackingDirection keeps the field's initial value.
			stackingMode = ServiceState.Idle;
			ResetStackingDirection();
			showCloseButton = true;
			showOptionsButton = false;
			// Auto and custom sizes both start at 170 by 170 and the custom origin at 100,100,
			// giving a custom rectangle of left 100, top 100, right 270, bottom 270.
			autoHeight = autoWidth = 170;
			customLeft = 100;
			customTop = 100;
			customWidth = 170;
			customHeight = 170;
			positionMode = Toggle.Off;
			linkText = string.Empty;
			text = StringTable.GetString(4176);
			fontName = StringTable.GetString(3513);
			linkFontName = StringTable.GetString(3513);
			defaultFontName = StringTable.GetString(3513);
			defaultLinkFontName = StringTable.GetString(3513);
			logoSurface = new LayeredSurface();
			backgroundSurface = new LayeredSurface();
			animationEffect = Phase.Active;
			maxOpacity = 255;
			animationDuration = 600;
			displayDuration = 2000;
			visualTheme = VisualStyles2.MSN;
			ApplyVisualThemeDefaults();
			allowDragging = true;
			logoTransparent = true;
			// Black in Win32 form is the starting transparent color for both the logo and the
			// background image.
			logoTransparentColor = NativeMethods.ColorToWin32(0, 0, 0);
			backgroundTransparent = true;
			backgroundTransparentColor = NativeMethods.ColorToWin32(0, 0, 0);
			// Dispose calls ReleasePopups, which enumerates this list, so it must exist once
			// construction finishes.
			openPopups = new ArrayList();
			logoHAlign = PaintOptions.Left;
			logoVAlign = Priority.Low;
			backgroundMode = ResultCode.Failure;
			backgroundHAlign = PaintOptions.Center;
			backgroundVAlign = Priority.Normal;
			soundFile = StringTable.GetString(9756);
		}

		/// <summary>
		/// By the time Show runs, NewPopup has already positioned the popup and added it to
		/// openPopups. The popup is returned so the caller can keep acting on it.
		/// </summary>
		[Description("Creates and shows a new popup notification.")]
		public ShellPopup CreateAndShowPopup()
		{
			ShellPopup popup = NewPopup();
			popup.Show();
			return popup;
		}

		/// <summary>
		/// Returns a configured popup that has not been shown. It is still added to openPopups, so
		/// its rectangle counts as taken when later popups are placed automatically.
		/// </summary>
		[Description("Creates a new popup notification.")]
		public ShellPopup CreatePopup()
		{
			return NewPopup();
		}

		/// <summary>
		/// No range check. A new value affects only popups created afterwards, both as their size
		/// and as the stacking step.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the width of popup notifications when automatic positioning is used.")]
		[DefaultValue(170)]
		public int AutoWidth
		{
			get { return autoWidth; }
			set { autoWidth = value; }
		}

		[Description("Gets or sets the height of popup notifications when automatic positioning is used.")]
		[Category("ShellPopupNotification Properties")]
		[DefaultValue(170)]
		public int AutoHeight
		{
			get { return autoHeight; }
			set { autoHeight = value; }
		}

		/// <summary>
		/// Used only when PositionMode is not automatic; no range check.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the left position of popup notifications when custom positioning is used.")]
		[DefaultValue(100)]
		public int CustomLeft
		{
			get { return customLeft; }
			set { customLeft = value; }
		}

		[DefaultValue(100)]
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the top position of popup notifications when custom positioning is used.")]
		public int CustomTop
		{
			get { return customTop; }
			set { customTop = value; }
		}

		[Description("Gets or sets the width of popup notifications when custom positioning is used.")]
		[DefaultValue(170)]
		[Category("ShellPopupNotification Properties")]
		public int CustomWidth
		{
			get { return customWidth; }
			set { customWidth = value; }
		}

		[DefaultValue(170)]
		[Description("Gets or sets the width of popup notifications when custom positioning is used.")]
		[Category("ShellPopupNotification Properties")]
		public int CustomHeight
		{
			get { return customHeight; }
			set { customHeight = value; }
		}

		[Description("Gets or sets the text shown in popup notifications.")]
		[DefaultValue("LogicNP Software Shell Popup Notification")]
		[Category("ShellPopupNotification Properties")]
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the link text shown in popup notifications.")]
		[DefaultValue("")]
		public string LinkText
		{
			get { return linkText; }
			set { linkText = value; }
		}

		[Description("Gets or sets whether the close button is shown in popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		[DefaultValue(typeof(bool), "true")]
		public bool ShowCloseButton
		{
			get { return showCloseButton; }
			set { showCloseButton = value; }
		}

		[DefaultValue(typeof(bool), "false")]
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets whether the options button is shown in popup notifications.")]
		public bool ShowOptionsButton
		{
			get { return showOptionsButton; }
			set { showOptionsButton = value; }
		}

		/// <summary>
		/// Cast to Toggle by underlying number. NewPopup places popups automatically only while the
		/// stored value equals Toggle.Off.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets whether popup notifications are automatically positioned or they used custom position coordinates.")]
		[DefaultValue(typeof(PositioningStyles), "Auto")]
		public PositioningStyles PositionMode
		{
			get { return (PositioningStyles)positionMode; }
			set { positionMode = (Toggle)value; }
		}

		[Category("ShellPopupNotification Properties")]
		[DefaultValue(typeof(AnimStyles), "Slide")]
		[Description("Gets or sets the animation style used to show popup notifications.")]
		public AnimStyles AnimationEffect
		{
			get { return (AnimStyles)animationEffect; }
			set { animationEffect = (Phase)value; }
		}

		/// <summary>
		/// Setting a theme calls ApplyVisualThemeDefaults. Properties still equal to the old
		/// theme's defaults move to the new defaults, and customised ones are kept. Setting the
		/// same theme again re-reads the system colors into the defaults.
		/// </summary>
		[Description("Gets or sets the visual style of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		[DefaultValue(typeof(VisualStyles), "MSN")]
		public VisualStyles VisualTheme
		{
			get { return (VisualStyles)visualTheme; }
			set
			{
				visualTheme = (VisualStyles2)value;
				ApplyVisualThemeDefaults();
			}
		}

		/// <summary>
		/// A value of Default is resolved per popup from dockSide rather than stored as a concrete
		/// effect.
		/// </summary>
		[Description("Gets or sets the slide style used for animating popup notifications.")]
		[DefaultValue(typeof(SlideStyles), "Default")]
		[Category("ShellPopupNotification Properties")]
		public SlideStyles SlideEffect
		{
			get { return (SlideStyles)slideEffect; }
			set { slideEffect = (ItemSize)value; }
		}

		/// <summary>
		/// No range check here; the value is copied unchanged into each popup.
		/// </summary>
		[DefaultValue(255)]
		[Description("Gets or sets the maximum opacity of popup notifications when they are fully shown.")]
		[Category("ShellPopupNotification Properties")]
		public int MaxOpacity
		{
			get { return maxOpacity; }
			set { maxOpacity = value; }
		}

		/// <summary>
		/// Zero is accepted. A negative value throws with messages from the string table and leaves
		/// the old duration in place.
		/// </summary>
		[Description("Gets or sets the time duration of the animation used for popup notifications.")]
		[DefaultValue(600)]
		[Category("ShellPopupNotification Properties")]
		public int AnimationDuration
		{
			get { return animationDuration; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException(StringTable.GetString(224), StringTable.GetString(235));
				animationDuration = value;
			}
		}

		/// <summary>
		/// Follows the same rule as AnimationDuration: zero passes, and a negative value throws
		/// before the field changes.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the time duration in milliseconds that popup notifications are shown before they are automatically closed.")]
		[DefaultValue(2000)]
		public int DisplayDuration
		{
			get { return displayDuration; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException(StringTable.GetString(224), StringTable.GetString(235));
				displayDuration = value;
			}
		}

		[Description("Gets or sets whether popup notifications can be dragged by the gripper bar in Office2003 style.")]
		[DefaultValue(typeof(bool), "true")]
		[Category("ShellPopupNotification Properties")]
		public bool AllowDragging
		{
			get { return allowDragging; }
			set { allowDragging = value; }
		}

		/// <summary>
		/// The getter reports the chosen mode, not the resolved direction, so Auto reads back as
		/// Auto. Setting Idle re-derives the direction from dockSide. Any other value becomes the
		/// direction directly, and it only affects popups placed afterwards.
		/// </summary>
		[Description("Gets or sets how multiple popup notifications are shown when automatic positioning is used.")]
		[Category("ShellPopupNotification Properties")]
		[DefaultValue(typeof(AutoPositioningDirections), "Auto")]
		public AutoPositioningDirections StackingDirection
		{
			get { return (AutoPositioningDirections)stackingMode; }
			set
			{
				stackingMode = (ServiceState)value;
				if (stackingMode == ServiceState.Idle)
				{
					ResetStackingDirection();
					return;
				}
				stackingDirection = stackingMode;
			}
		}

		/// <summary>
		/// ColorTranslator.ToWin32 keeps only red, green and blue, so the getter returns an opaque
		/// color. No DefaultValue attribute is given; the designer uses ShouldSerializeBackColor
		/// and ResetBackColor, whose default follows the theme.
		/// </summary>
		[Description("Gets or sets the back color of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public Color BackColor
		{
			get { return ColorTranslator.FromWin32(backColor); }
			set { backColor = ColorTranslator.ToWin32(value); }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the second back color of popup notifications, used when gradient or hatch fill styles are specified.")]
		public Color SecondBackColor
		{
			get { return ColorTranslator.FromWin32(secondBackColor); }
			set { secondBackColor = ColorTranslator.ToWin32(value); }
		}

		/// <summary>
		/// Like the other enum properties, the value is cast without checks and is copied to popups
		/// only when they are created.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the background fill style of popup notifications.")]
		public FillStyles BackgroundFill
		{
			get { return (FillStyles)backgroundFill; }
			set { backgroundFill = (FillStyles2)value; }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the hatch style of popup notifications.")]
		public HatchStyles HatchPattern
		{
			get { return (HatchStyles)hatchPattern; }
			set { hatchPattern = (TokenKind)value; }
		}

		[Description("Gets or sets the gradient style of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public GradientModes GradientStyle
		{
			get { return (GradientModes)gradientStyle; }
			set { gradientStyle = (Visibility)value; }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the gripper color of popup notifications.")]
		public Color GripperColor
		{
			get { return ColorTranslator.FromWin32(gripperColor); }
			set { gripperColor = ColorTranslator.ToWin32(value); }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the second gripper color of popup notifications.")]
		public Color SecondGripperColor
		{
			get { return ColorTranslator.FromWin32(secondGripperColor); }
			set { secondGripperColor = ColorTranslator.ToWin32(value); }
		}

		[Description("Gets or sets the gradient style used for grippers.")]
		[Category("ShellPopupNotification Properties")]
		public GradientModes GripperGradientStyle
		{
			get { return (GradientModes)gripperGradientStyle; }
			set { gripperGradientStyle = (Visibility)value; }
		}

		[Description("Gets or sets the border color of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public Color BorderColor
		{
			get { return ColorTranslator.FromWin32(borderColor); }
			set { borderColor = ColorTranslator.ToWin32(value); }
		}

		[Description("Gets or sets the second border color of popup notifications, used when a 3D border style is specified.")]
		[Category("ShellPopupNotification Properties")]
		public Color SecondBorderColor
		{
			get { return ColorTranslator.FromWin32(secondBorderColor); }
			set { secondBorderColor = ColorTranslator.ToWin32(value); }
		}

		[Description("Gets or sets the border style of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public BorderStyles BorderLook
		{
			get { return (BorderStyles)borderLook; }
			set { borderLook = (Channel)value; }
		}

		/// <summary>
		/// No check on the size. Both themes set its default to 8.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font size of the text of popup notifications.")]
		public int FontSize
		{
			get { return fontSize; }
			set { fontSize = value; }
		}

		/// <summary>
		/// Compared by value in ShouldSerializeFontName. In the MSN theme it is reset along with
		/// its default whenever it still matches that default.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font name of the text of popup notifications.")]
		public string FontName
		{
			get { return fontName; }
			set { fontName = value; }
		}

		[Description("Gets or sets the horizontal alignment of the text of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public HAlignments TextHAlign
		{
			get { return (HAlignments)textHAlign; }
			set { textHAlign = (PaintOptions)value; }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the vertical alignment of the text of popup notifications.")]
		public VAlignments TextVAlign
		{
			get { return (VAlignments)textVAlign; }
			set { textVAlign = (Priority)value; }
		}

		[Description("Gets or sets the font style of the text of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public FontStyles TextFontStyle
		{
			get { return (FontStyles)textFontStyle; }
			set { textFontStyle = (FontStyles2)value; }
		}

		[Description("Gets or sets the text color of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public Color TextColor
		{
			get { return ColorTranslator.FromWin32(textColor); }
			set { textColor = ColorTranslator.ToWin32(value); }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font style of the hot-state text of popup notifications.")]
		public FontStyles HotTextFontStyle
		{
			get { return (FontStyles)hotTextFontStyle; }
			set { hotTextFontStyle = (FontStyles2)value; }
		}

		[Description("Gets or sets the hot-state text color of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public Color HotTextColor
		{
			get { return ColorTranslator.FromWin32(hotTextColor); }
			set { hotTextColor = ColorTranslator.ToWin32(value); }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font size of the link of popup notifications.")]
		public int LinkFontSize
		{
			get { return linkFontSize; }
			set { linkFontSize = value; }
		}

		[Description("Gets or sets the font name of the link of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public string LinkFontName
		{
			get { return linkFontName; }
			set { linkFontName = value; }
		}

		[Description("Gets or sets the horizontal alignment of the link of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public HAlignments LinkHAlign
		{
			get { return (HAlignments)linkHAlign; }
			set { linkHAlign = (PaintOptions)value; }
		}

		[Description("Gets or sets the vertical alignment of the link of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public VAlignments LinkVAlign
		{
			get { return (VAlignments)linkVAlign; }
			set { linkVAlign = (Priority)value; }
		}

		[Description("Gets or sets the font style of the link of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public FontStyles LinkFontStyle
		{
			get { return (FontStyles)linkFontStyle; }
			set { linkFontStyle = (FontStyles2)value; }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the link color of popup notifications.")]
		public Color LinkColor
		{
			get { return ColorTranslator.FromWin32(linkColor); }
			set { linkColor = ColorTranslator.ToWin32(value); }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the font style of the hot-state link of popup notifications.")]
		public FontStyles HotLinkFontStyle
		{
			get { return (FontStyles)hotLinkFontStyle; }
			set { hotLinkFontStyle = (FontStyles2)value; }
		}

		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the hot-state link color of popup notifications.")]
		public Color HotLinkColor
		{
			get { return ColorTranslator.FromWin32(hotLinkColor); }
			set { hotLinkColor = ColorTranslator.ToWin32(value); }
		}

		[Description("Gets or sets the logo image of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		[DefaultValue(typeof(Bitmap), "null")]
		public Bitmap LogoImage
		{
			// Each read builds a new Bitmap from a temporary CopyImage duplicate.
			// Image.FromHbitmap makes its own copy, so the temporary handle is deleted at once and
			// the caller owns the returned Bitmap. An empty surface reads as null.
			get
			{
				if (logoSurface.IsEmpty())
					return null;
				IntPtr copy = NativeMethods.CopyImage(logoSurface.SourceBitmap, 0, 0, 0, 0);
				Bitmap image = Image.FromHbitmap(copy);
				NativeMethods.DeleteObject(copy);
				return image;
			}
			// The transparency flag and color in force right now go to the template surface, and
			// null hands NullHandle to SetSurface. Changing LogoTransparent or
			// LogoTransparentColor later does not redo this call, but ApplyAppearance passes the
			// current values when it copies the image into each popup.
			set
			{
				IntPtr handle = NativeMethods.NullHandle;
				if (value != null)
					handle = BrowserLauncher.CreateHBitmap(value);
				logoSurface.SetSurface(logoTransparent, handle, logoTransparentColor);
			}
		}

		[DefaultValue(typeof(HAlignments), "Left")]
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the horizontal alignment of the logo image of popup notifications.")]
		public HAlignments LogoHAlign
		{
			get { return (HAlignments)logoHAlign; }
			set { logoHAlign = (PaintOptions)value; }
		}

		[Description("Gets or sets the vertical alignment of the logo image of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		[DefaultValue(typeof(VAlignments), "Top")]
		public VAlignments LogoVAlign
		{
			get { return (VAlignments)logoVAlign; }
			set { logoVAlign = (Priority)value; }
		}

		[Category("ShellPopupNotification Properties")]
		[DefaultValue(typeof(bool), "true")]
		[Description("Gets or sets whether the logo image of popup notifications is drawn transparently")]
		public bool LogoTransparent
		{
			get { return logoTransparent; }
			set { logoTransparent = value; }
		}

		/// <summary>
		/// Stored as a Win32 color built from the red, green and blue parts; any alpha is dropped.
		/// </summary>
		[DefaultValue(typeof(Color), "Black")]
		[Description("Gets or sets the transparent color of the logo image of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		public Color LogoTransparentColor
		{
			get { return ColorTranslator.FromWin32(logoTransparentColor); }
			set { logoTransparentColor = NativeMethods.ColorToWin32(value.R, value.G, value.B); }
		}

		/// <summary>
		/// Works like LogoImage, using the background surface and its own transparency flag and
		/// color.
		/// </summary>
		[Category("ShellPopupNotification Properties")]
		[Description("Gets or sets the background image shown in popup notifications.")]
		[DefaultValue(typeof(Bitmap), "null")]
		public Bitmap BackgroundImage
		{
			get
			{
				if (backgroundSurface.IsEmpty())
					return null;
				IntPtr copy = NativeMethods.CopyImage(backgroundSurface.SourceBitmap, 0, 0, 0, 0);
				Bitmap image = Image.FromHbitmap(copy);
				NativeMethods.DeleteObject(copy);
				return image;
			}
			set
			{
				IntPtr handle = NativeMethods.NullHandle;
				if (value != null)
					handle = BrowserLauncher.CreateHBitmap(value);
				backgroundSurface.SetSurface(backgroundTransparent, handle, backgroundTransparentColor);
			}
		}

		[Description("Gets or sets the horizontal alignment of the background image of popup notifications.")]
		[Category("ShellPopupNotification Properties")]
		[DefaultValue(typeof(HAlignments), "Center")]
		public HAlignments BackgroundHAlign
		{
			get { return (HAlignments)backgroundHAlign; }
			set { backgroundHAlign = (PaintOptions)value; }
		}

		[Description("Gets or sets the vertical alignment of the background image of popup notifications.")]
		[DefaultValue(typeof(VAlignments), "Center")]
		[Category("ShellPopupNotification Properties")]
		public VAlignments BackgroundVAlign
		{
			get { return (VAlignments)backgroundVAlign; }
			set { backgroundVAlign = (Priority)value; }
		}

		[Description("Gets or sets whether the background image of popup notifications is drawn transparently.")]
		[DefaultValue(typeof(bool), "true")]
		[Category("ShellPopupNotification Properties")]
		public bool BackgroundTransparent
		{
			get { return backgroundTransparent; }
			set { backgroundTransparent = value; }
		}

		[Description("Gets or sets the transparent color of the background image of popup notifications.")]
		[DefaultValue(typeof(Color), "Black")]
		[Category("ShellPopupNotification Properties")]
		public Color BackgroundTransparentColor
		{
			get { return ColorTranslator.FromWin32(backgroundTransparentColor); }
			set { backgroundTransparentColor = ColorTranslator.ToWin32(value); }
		}

		/// <summary>
		/// Copied into each popup exactly as given, with no check here that the name resolves to
		/// anything.
		/// </summary>
		[Description("Gets or sets the sound that is played when a popup is shown")]
		[DefaultValue("SystemNotification")]
		[Category("ShellPopupNotification Properties")]
		[Editor("LogicNP.ShellObjects.Design.SoundFileEditor, LogicNP.ShellObjects.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public string SoundFile
		{
			get { return soundFile; }
			set { soundFile = value; }
		}

		/// <summary>
		/// Each event carries the notifier as its sender and the popup in its args, so one set of
		/// handlers serves every popup.
		/// </summary>
		[Description("Occurs before a popup notification is about to be closed.")]
		public event ShellPopupEventHandler Closing;

		[Description("Occurs after a popup notification is closed.")]
		public event ShellPopupEventHandler Closed;

		[Description("Occurs before a popup notification is shown.")]
		public event ShellPopupEventHandler Showing;

		[Description("Occurs after a popup notification is fully shown.")]
		public event ShellPopupEventHandler Shown;

		[Description("Occurs when the close button of a popup notification is clicked.")]
		public event ShellPopupCancelEventHandler CloseButtonClicked;

		[Description("Occurs before a context menu is displayed in response to calling the InvokeContextMenu method.")]
		public event ShellPopupContextMenuEventHandler ContextMenuShowing;

		[Description("Occurs after a context menu item is selected.")]
		public event ShellPopupContextMenuItemEventHandler ContextMenuItemSelected;

		[Description("Occurs after the options button of a popup notification is clicked.")]
		public event ShellPopupEventHandler OptionsClicked;

		[Description("Occurs when the mouse moves over a popup notification.")]
		public event ShellPopupMouseEventHandler MouseMoved;

		[Description("Occurs when a mouse button is pressed over a popup notification.")]
		public event ShellPopupMouseEventHandler MouseDown;

		[Description("Occurs when a mouse button is released over a popup notification.")]
		public event ShellPopupMouseEventHandler MouseUp;

		[Description("Occurs after the link of a popup notification is clicked.")]
		public event ShellPopupEventHandler LinkClicked;

		[Description("Occurs after the text of a popup notification is clicked.")]
		public event ShellPopupEventHandler TextClicked;

		/// <summary>
		/// Each Raise method builds its args before checking for handlers. Except for
		/// RaiseCloseButtonClicked, it ignores whatever the handlers do to those args.
		/// </summary>
		internal void RaiseClosing(ShellPopup popup)
		{
			ShellPopupEventArgs args = new ShellPopupEventArgs(popup);
			if (Closing != null)
				Closing(this, args);
		}

		internal void RaiseClosed(ShellPopup popup)
		{
			ShellPopupEventArgs args = new ShellPopupEventArgs(popup);
			if (Closed != null)
				Closed(this, args);
		}

		internal void RaiseShowing(ShellPopup popup)
		{
			ShellPopupEventArgs args = new ShellPopupEventArgs(popup);
			if (Showing != null)
				Showing(this, args);
		}

		internal void RaiseShown(ShellPopup popup)
		{
			ShellPopupEventArgs args = new ShellPopupEventArgs(popup);
			if (Shown != null)
				Shown(this, args);
		}

		/// <summary>
		/// Returns the Cancel flag as the handlers left it, letting the caller decide whether to go
		/// on closing. With no handlers attached it returns the value the args were constructed
		/// with.
		/// </summary>
		internal bool RaiseCloseButtonClicked(ShellPopup popup)
		{
			ShellPopupCancelEventArgs args = new ShellPopupCancelEventArgs(popup);
			if (CloseButtonClicked != null)
				CloseButtonClicked(this, args);
			return args.Cancel;
		}

		/// <summary>
		/// Handlers receive the same ShellContextMenu instance that was passed in.
		/// </summary>
		internal void RaiseContextMenu(ShellPopup popup, ShellContextMenu menu)
		{
			ShellPopupContextMenuEventArgs args = new ShellPopupContextMenuEventArgs(popup, menu);
			if (ContextMenuShowing != null)
				ContextMenuShowing(this, args);
		}

		/// <summary>
		/// The verb and id are forwarded unchanged in the args.
		/// </summary>
		internal void RaiseContextMenuItem(ShellPopup popup, string verb, int id)
		{
			ShellPopupContextMenuItemEventArgs args = new ShellPopupContextMenuItemEventArgs(popup, verb, id);
			if (ContextMenuItemSelected != null)
				ContextMenuItemSelected(this, args);
		}

		internal void RaiseOptionsClicked(ShellPopup popup)
		{
			ShellPopupEventArgs args = new ShellPopupEventArgs(popup);
			if (OptionsClicked != null)
				OptionsClicked(this, args);
		}

		internal void RaiseLinkClicked(ShellPopup popup)
		{
			ShellPopupEventArgs args = new ShellPopupEventArgs(popup);
			if (LinkClicked != null)
				LinkClicked(this, args);
		}

		internal void RaiseTextClicked(ShellPopup popup)
		{
			ShellPopupEventArgs args = new ShellPopupEventArgs(popup);
			if (TextClicked != null)
				TextClicked(this, args);
		}

		/// <summary>
		/// keys arrives as a raw int and is cast to MouseKeyStates without checks; x and y are
		/// forwarded unchanged.
		/// </summary>
		internal void RaiseMouseMove(ShellPopup popup, int keys, int x, int y)
		{
			ShellPopupMouseEventArgs args = new ShellPopupMouseEventArgs(popup, (MouseKeyStates)keys, x, y);
			if (MouseMoved != null)
				MouseMoved(this, args);
		}

		internal void RaiseMouseDown(ShellPopup popup, int keys, int x, int y)
		{
			ShellPopupMouseEventArgs args = new ShellPopupMouseEventArgs(popup, (MouseKeyStates)keys, x, y);
			if (MouseDown != null)
				MouseDown(this, args);
		}

		internal void RaiseMouseUp(ShellPopup popup, int keys, int x, int y)
		{
			ShellPopupMouseEventArgs args = new ShellPopupMouseEventArgs(popup, (MouseKeyStates)keys, x, y);
			if (MouseUp != null)
				MouseUp(this, args);
		}

		/// <summary>
		/// The designer finds these private ShouldSerializeX and ResetX pairs by name. A property
		/// is saved only when it differs from the current theme's default, and Reset copies that
		/// default back. Because ApplyVisualThemeDefaults rewrites the defaults, the same value can
		/// be saved under one theme and skipped under another.
		/// </summary>
		private bool ShouldSerializeBackColor() { return backColor != defaultBackColor; }
		private void ResetBackColor() { backColor = defaultBackColor; }
		private bool ShouldSerializeSecondBackColor() { return secondBackColor != defaultSecondBackColor; }
		private void ResetSecondBackColor() { secondBackColor = defaultSecondBackColor; }
		private bool ShouldSerializeBackgroundFill() { return backgroundFill != defaultBackgroundFill; }
		private void ResetBackgroundFill() { backgroundFill = defaultBackgroundFill; }
		private bool ShouldSerializeHatchPattern() { return hatchPattern != defaultHatchPattern; }
		private void ResetHatchPattern() { hatchPattern = defaultHatchPattern; }
		private bool ShouldSerializeGradientStyle() { return gradientStyle != defaultGradientStyle; }
		private void ResetGradientStyle() { gradientStyle = defaultGradientStyle; }
		private bool ShouldSerializeGripperColor() { return gripperColor != defaultGripperColor; }
		private void ResetGripperColor() { gripperColor = defaultGripperColor; }
		private bool ShouldSerializeSecondGripperColor() { return secondGripperColor != defaultSecondGripperColor; }
		private void ResetSecondGripperColor() { secondGripperColor = defaultSecondGripperColor; }
		private bool ShouldSerializeGripperGradientStyle() { return gripperGradientStyle != defaultGripperGradientStyle; }
		private void ResetGripperGradientStyle() { gripperGradientStyle = defaultGripperGradientStyle; }
		private bool ShouldSerializeBorderColor() { return borderColor != defaultBorderColor; }
		private void ResetBorderColor() { borderColor = defaultBorderColor; }
		private bool ShouldSerializeSecondBorderColor() { return secondBorderColor != defaultSecondBorderColor; }
		private void ResetSecondBorderColor() { secondBorderColor = defaultSecondBorderColor; }
		private bool ShouldSerializeBorderLook() { return borderLook != defaultBorderLook; }
		private void ResetBorderLook() { borderLook = defaultBorderLook; }
		private bool ShouldSerializeFontSize() { return fontSize != defaultFontSize; }
		private void ResetFontSize() { fontSize = defaultFontSize; }
		private bool ShouldSerializeFontName() { return fontName != defaultFontName; }
		private void ResetFontName() { fontName = defaultFontName; }
		private bool ShouldSerializeTextHAlign() { return textHAlign != defaultTextHAlign; }
		private void ResetTextHAlign() { textHAlign = defaultTextHAlign; }
		private bool ShouldSerializeTextVAlign() { return textVAlign != defaultTextVAlign; }
		private void ResetTextVAlign() { textVAlign = defaultTextVAlign; }
		private bool ShouldSerializeTextFontStyle() { return textFontStyle != defaultTextFontStyle; }
		private void ResetTextFontStyle() { textFontStyle = defaultTextFontStyle; }
		private bool ShouldSerializeTextColor() { return textColor != defaultTextColor; }
		private void ResetTextColor() { textColor = defaultTextColor; }
		private bool ShouldSerializeHotTextFontStyle() { return hotTextFontStyle != defaultHotTextFontStyle; }
		private void ResetHotTextFontStyle() { hotTextFontStyle = defaultHotTextFontStyle; }
		private bool ShouldSerializeHotTextColor() { return hotTextColor != defaultHotTextColor; }
		private void ResetHotTextColor() { hotTextColor = defaultHotTextColor; }
		private bool ShouldSerializeLinkFontSize() { return linkFontSize != defaultLinkFontSize; }
		private void ResetLinkFontSize() { linkFontSize = defaultLinkFontSize; }
		private bool ShouldSerializeLinkFontName() { return linkFontName != defaultLinkFontName; }
		private void ResetLinkFontName() { linkFontName = defaultLinkFontName; }
		private bool ShouldSerializeLinkHAlign() { return linkHAlign != defaultLinkHAlign; }
		private void ResetLinkHAlign() { linkHAlign = defaultLinkHAlign; }
		private bool ShouldSerializeLinkVAlign() { return linkVAlign != defaultLinkVAlign; }
		private void ResetLinkVAlign() { linkVAlign = defaultLinkVAlign; }
		private bool ShouldSerializeLinkFontStyle() { return linkFontStyle != defaultLinkFontStyle; }
		private void ResetLinkFontStyle() { linkFontStyle = defaultLinkFontStyle; }
		private bool ShouldSerializeLinkColor() { return linkColor != defaultLinkColor; }
		private void ResetLinkColor() { linkColor = defaultLinkColor; }
		private bool ShouldSerializeHotLinkFontStyle() { return hotLinkFontStyle != defaultHotLinkFontStyle; }
		private void ResetHotLinkFontStyle() { hotLinkFontStyle = defaultHotLinkFontStyle; }
		private bool ShouldSerializeHotLinkColor() { return hotLinkColor != defaultHotLinkColor; }
		private void ResetHotLinkColor() { hotLinkColor = defaultHotLinkColor; }

		/// <summary>
		/// CheckTrial runs first, on every creation. The rectangle is stored in the appearance
		/// before ApplyAppearance, which never touches the four edges. The popup is added to
		/// openPopups last, so AvoidOverlaps never tests it against itself.
		/// </summary>
		private ShellPopup NewPopup()
		{
			TrialLicenseProvider.CheckTrial(typeof(PopupNotifier), 5);
			ShellPopup popup = new ShellPopup();
			popup.Notifier = this;

			// rect starts zeroed; both branches overwrite all four edges.
			CaptureArea rect = default(CaptureArea);
			if (positionMode == Toggle.Off)
				AvoidOverlaps(ref rect);
			else
				rect.Set(customLeft, customTop, customLeft + customWidth, customTop + customHeight);

			popup.Appearance.left = rect.Left;
			popup.Appearance.right = rect.Right;
			popup.Appearance.top = rect.Top;
			popup.Appearance.bottom = rect.Bottom;
			ApplyAppearance(popup.Appearance);
			openPopups.Add(popup);
			return popup;
		}

		/// <summary>
		/// Starts at the corner slot for the current direction, then scans every open popup. On the
		/// first overlap it moves rect one slot with GetNextPosition and restarts the scan from
		/// index 0. The do-while ends only when a scan completes without a break, that is when
		/// index reaches openPopups.Count. With no open popups the corner slot is used at once.
		/// Popups that were created but never shown still count.
		/// </summary>
		internal void AvoidOverlaps(ref CaptureArea rect)
		{
			SetInitialPosition(ref rect);
			int index;
			do
			{
				CoordinatePair bounds = rect.ToBounds();
				for (index = 0; index < openPopups.Count; index++)
				{
					ShellPopup popup = (ShellPopup)openPopups[index];
					if (popup.Appearance.Overlaps(bounds))
					{
						CaptureArea next = rect;
						GetNextPosition(ref rect, ref next);
						rect = next;
						break;
					}
				}
			} while (index != openPopups.Count);
		}

		/// <summary>
		/// Uses the edges of the rectangle SystemParametersInfo writes into work as limits. Each
		/// direction first steps one popup size along its main axis. If that step crosses a limit,
		/// next wraps to the far edge, one popup size sideways from current, to start a new column
		/// or row. Example for Stopped, limits 0,0,1920,1040, size 170 by 170: from
		/// 1750,870,1920,1040 it steps up to tops 700, 530, 360, 190 and 20. The next top would be
		/// -150, which is below 0, so next becomes 1580,870,1750,1040.
		/// </summary>
		private void GetNextPosition(ref CaptureArea current, ref CaptureArea next)
		{
			CaptureArea work = default(CaptureArea);
			NativeMethods.SystemParametersInfo(48, 0, ref work, 0);
			next = current;

			switch (stackingDirection)
			{
				// Moves up; past the top limit it starts a new column just left of current, at the
				// bottom.
				case ServiceState.Stopped:
					next.Offset(0, -autoHeight);
					if (next.Top < work.Top)
						next.Set(current.Left - autoWidth, work.Bottom - autoHeight, current.Left, work.Bottom);
					break;
				// Moves left; past the left limit it starts a new row just above current, at the
				// right edge.
				case ServiceState.Faulted:
					next.Offset(-autoWidth, 0);
					if (next.Left < work.Left)
						next.Set(work.Right - autoWidth, current.Top - autoHeight, work.Right, current.Top);
					break;
				// Moves right; past the right limit it starts a new row just above current, at the
				// left edge.
				case ServiceState.Stopping:
					next.Offset(autoWidth, 0);
					if (next.Right > work.Right)
						next.Set(work.Left, current.Top - autoHeight, work.Left + autoWidth, current.Top);
					break;
				// Moves up; past the top limit it starts a new column just right of current, at
				// the bottom.
				case ServiceState.Resuming:
					next.Offset(0, -autoHeight);
					if (next.Top < work.Top)
						next.Set(current.Right, work.Bottom - autoHeight, current.Right + autoWidth, work.Bottom);
					break;
				// Moves down; past the bottom limit it starts a new column just right of current,
				// at the top.
				case ServiceState.Starting:
					next.Offset(0, autoHeight);
					if (next.Bottom > work.Bottom)
						next.Set(current.Right, work.Top, current.Right + autoWidth, work.Top + autoHeight);
					break;
				// Moves right; past the right limit it starts a new row just below current, at the
				// left edge.
				case ServiceState.Running:
					next.Offset(autoWidth, 0);
					if (next.Right > work.Right)
						next.Set(work.Left, current.Bottom, work.Left + autoWidth, current.Bottom + autoHeight);
					break;
				// Moves left; past the left limit it starts a new row just below current, at the
				// right edge.
				case ServiceState.Paused:
					next.Offset(-autoWidth, 0);
					if (next.Left < work.Left)
						next.Set(work.Right - autoWidth, current.Bottom, work.Right, current.Bottom + autoHeight);
					break;
				// Moves down; past the bottom limit it starts a new column just left of current,
				// at the top.
				case ServiceState.Pausing:
					next.Offset(0, autoHeight);
					if (next.Bottom > work.Bottom)
						next.Set(current.Left - autoWidth, work.Top, current.Left, work.Top + autoHeight);
					break;
			}
		}

		/// <summary>
		/// Picks the corner that the direction grows away from, matching GetNextPosition. Stopped
		/// and Faulted start bottom-right, Starting and Running top-left, Paused and Pausing
		/// top-right, and every other value bottom-left. Example with limits 0,0,1920,1040 and size
		/// 170 by 170: Paused gives 1750,0,1920,170.
		/// </summary>
		private void SetInitialPosition(ref CaptureArea rect)
		{
			CaptureArea work = default(CaptureArea);
			NativeMethods.SystemParametersInfo(48, 0, ref work, 0);

			if (stackingDirection == ServiceState.Stopped || stackingDirection == ServiceState.Faulted)
			{
				rect.Set(work.Right - autoWidth, work.Bottom - autoHeight, work.Right, work.Bottom);
				return;
			}
			if (stackingDirection == ServiceState.Starting || stackingDirection == ServiceState.Running)
			{
				rect.Set(work.Left, work.Top, work.Left + autoWidth, work.Top + autoHeight);
				return;
			}
			if (stackingDirection == ServiceState.Paused || stackingDirection == ServiceState.Pausing)
			{
				rect.Set(work.Right - autoWidth, work.Top, work.Right, work.Top + autoHeight);
				return;
			}
			rect.Set(work.Left, work.Bottom - autoHeight, work.Left + autoWidth, work.Bottom);
		}

		/// <summary>
		/// Moves a value to the new default only if it still equals the old default, then records
		/// the new default in either case. Current 5, default 5, new 9 gives 9 and 9. Current 7,
		/// default 5, new 9 keeps 7 and stores 9 as the default, so ShouldSerialize then reports
		/// the 7. EqualityComparer&lt;T&gt;.Default compares strings by value.
		/// </summary>
		private static void UpdateDefault<T>(ref T current, ref T defaultValue, T newDefault)
		{
			if (EqualityComparer<T>.Default.Equals(defaultValue, current))
				current = newDefault;
			defaultValue = newDefault;
		}

		/// <summary>
		/// Has two branches: MSN, and every other theme. System colors are read during the call, so
		/// the defaults reflect the system colors in effect when the theme was last set.
		/// </summary>
		internal void ApplyVisualThemeDefaults()
		{
			if (visualTheme == VisualStyles2.MSN)
			{
				UpdateDefault(ref backColor, ref defaultBackColor, NativeMethods.GetSysColor(3));
				UpdateDefault(ref secondBackColor, ref defaultSecondBackColor, NativeMethods.GetSysColor(5));
				UpdateDefault(ref backgroundFill, ref defaultBackgroundFill, FillStyles2.Gradient);
				UpdateDefault(ref hatchPattern, ref defaultHatchPattern, TokenKind.Operator);
				UpdateDefault(ref gradientStyle, ref defaultGradientStyle, Visibility.Hidden);
				UpdateDefault(ref gripperColor, ref defaultGripperColor, NativeMethods.ColorToWin32(0, 0, 0));
				UpdateDefault(ref secondGripperColor, ref defaultSecondGripperColor, NativeMethods.ColorToWin32(0, 0, 0));
				UpdateDefault(ref gripperGradientStyle, ref defaultGripperGradientStyle, Visibility.Hidden);
				UpdateDefault(ref borderColor, ref defaultBorderColor, NativeMethods.GetSysColor(15));
				UpdateDefault(ref secondBorderColor, ref defaultSecondBorderColor, NativeMethods.GetSysColor(15));
				UpdateDefault(ref borderLook, ref defaultBorderLook, Channel.Iota);
				UpdateDefault(ref linkColor, ref defaultLinkColor, NativeMethods.GetSysColor(8));
				UpdateDefault(ref linkHAlign, ref defaultLinkHAlign, PaintOptions.Right);
				UpdateDefault(ref linkVAlign, ref defaultLinkVAlign, Priority.Low);
				UpdateDefault(ref linkFontName, ref defaultLinkFontName, StringTable.GetString(3513));
				UpdateDefault(ref linkFontSize, ref defaultLinkFontSize, 8);
				UpdateDefault(ref linkFontStyle, ref defaultLinkFontStyle, FontStyles2.Bold);
				UpdateDefault(ref hotLinkColor, ref defaultHotLinkColor, NativeMethods.GetSysColor(2));
				UpdateDefault(ref hotLinkFontStyle, ref defaultHotLinkFontStyle, FontStyles2.Bold | FontStyles2.Underline);
				UpdateDefault(ref textColor, ref defaultTextColor, NativeMethods.GetSysColor(8));
				UpdateDefault(ref textHAlign, ref defaultTextHAlign, PaintOptions.Center);
				UpdateDefault(ref textVAlign, ref defaultTextVAlign, Priority.Normal);
				// Has the same effect as UpdateDefault on fontName, written out with string
				// equality.
				if (fontName == defaultFontName)
					defaultFontName = fontName = StringTable.GetString(3513);
				else
					defaultFontName = StringTable.GetString(3513);
				UpdateDefault(ref fontSize, ref defaultFontSize, 8);
				UpdateDefault(ref textFontStyle, ref defaultTextFontStyle, FontStyles2.Regular);
				UpdateDefault(ref hotTextColor, ref defaultHotTextColor, NativeMethods.GetSysColor(2));
				UpdateDefault(ref hotTextFontStyle, ref defaultHotTextFontStyle, FontStyles2.Underline);
				return;
			}

			// This branch leaves fontName, linkFontName and their defaults as they were. The
			// background defaults are derived from faceColor and the second gripper color from
			// highlightColor, through ScaleMetric.
			ScaleMetric faceColor = new ScaleMetric(NativeMethods.GetSysColor(15));
			UpdateDefault(ref backColor, ref defaultBackColor, faceColor.Lighten(1f));
			UpdateDefault(ref secondBackColor, ref defaultSecondBackColor, faceColor.Lighten(0.5f));
			UpdateDefault(ref backgroundFill, ref defaultBackgroundFill, FillStyles2.Gradient);
			UpdateDefault(ref hatchPattern, ref defaultHatchPattern, TokenKind.Operator);
			UpdateDefault(ref gradientStyle, ref defaultGradientStyle, Visibility.Hidden);

			ScaleMetric highlightColor = new ScaleMetric(NativeMethods.GetSysColor(13));
			UpdateDefault(ref gripperColor, ref defaultGripperColor, NativeMethods.GetSysColor(13));
			UpdateDefault(ref secondGripperColor, ref defaultSecondGripperColor, highlightColor.Darken(0.02f));
			UpdateDefault(ref gripperGradientStyle, ref defaultGripperGradientStyle, Visibility.Hidden);
			UpdateDefault(ref borderColor, ref defaultBorderColor, NativeMethods.GetSysColor(13));
			UpdateDefault(ref secondBorderColor, ref defaultSecondBorderColor, NativeMethods.GetSysColor(13));
			UpdateDefault(ref borderLook, ref defaultBorderLook, Channel.Alpha);
			UpdateDefault(ref linkColor, ref defaultLinkColor, NativeMethods.GetSysColor(8));
			UpdateDefault(ref linkHAlign, ref defaultLinkHAlign, PaintOptions.Left);
			UpdateDefault(ref linkVAlign, ref defaultLinkVAlign, Priority.Low);
			UpdateDefault(ref linkFontSize, ref defaultLinkFontSize, 8);
			UpdateDefault(ref linkFontStyle, ref defaultLinkFontStyle, FontStyles2.Bold);
			UpdateDefault(ref hotLinkColor, ref defaultHotLinkColor, NativeMethods.GetSysColor(2));
			UpdateDefault(ref hotLinkFontStyle, ref defaultHotLinkFontStyle, FontStyles2.Bold | FontStyles2.Underline);
			UpdateDefault(ref textColor, ref defaultTextColor, NativeMethods.GetSysColor(8));
			UpdateDefault(ref textHAlign, ref defaultTextHAlign, PaintOptions.Left);
			UpdateDefault(ref textVAlign, ref defaultTextVAlign, Priority.Low);
			UpdateDefault(ref fontSize, ref defaultFontSize, 8);
			UpdateDefault(ref textFontStyle, ref defaultTextFontStyle, FontStyles2.Regular);
			UpdateDefault(ref hotTextColor, ref defaultHotTextColor, NativeMethods.GetSysColor(2));
			UpdateDefault(ref hotTextFontStyle, ref defaultHotTextFontStyle, FontStyles2.Underline);
		}

		/// <summary>
		/// Maps dockSide to a direction: Disconnected gives Running, Connected gives Paused,
		/// Connecting gives Starting, Closed gives Stopped. Any other value leaves
		/// stackingDirection unchanged.
		/// </summary>
		private void ResetStackingDirection()
		{
			if (dockSide == ConnectionState.Disconnected)
			{
				stackingDirection = ServiceState.Running;
				return;
			}
			if (dockSide == ConnectionState.Connected)
			{
				stackingDirection = ServiceState.Paused;
				return;
			}
			if (dockSide == ConnectionState.Connecting)
			{
				stackingDirection = ServiceState.Starting;
				return;
			}
			if (dockSide == ConnectionState.Closed)
				stackingDirection = ServiceState.Stopped;
		}

		/// <summary>
		/// Copies each setting into the popup's appearance, so later changes on the notifier do not
		/// reach existing popups. Each non-empty image surface is duplicated with CopyImage and
		/// handed to the popup's own surface, together with the current transparency flag and
		/// color, so notifier and popup never share a bitmap handle. An empty template surface
		/// leaves the popup's surface untouched.
		/// </summary>
		private void ApplyAppearance(PopupAppearance appearance)
		{
			appearance.linkText = linkText;
			appearance.text = text;
			appearance.backColor = backColor;
			appearance.secondBackColor = secondBackColor;
			appearance.backgroundFill = backgroundFill;
			appearance.hatchPattern = hatchPattern;
			appearance.gradientStyle = gradientStyle;
			appearance.gripperColor = gripperColor;
			appearance.secondGripperColor = secondGripperColor;
			appearance.gripperGradientStyle = gripperGradientStyle;
			appearance.borderColor = borderColor;
			appearance.secondBorderColor = secondBorderColor;
			appearance.borderLook = borderLook;
			appearance.fontName = fontName;
			appearance.fontSize = fontSize;
			appearance.textHAlign = textHAlign;
			appearance.textVAlign = textVAlign;
			appearance.textFontStyle = textFontStyle;
			appearance.textColor = textColor;
			appearance.hotTextFontStyle = hotTextFontStyle;
			appearance.hotTextColor = hotTextColor;
			appearance.linkFontName = linkFontName;
			appearance.linkFontSize = linkFontSize;
			appearance.linkHAlign = linkHAlign;
			appearance.linkVAlign = linkVAlign;
			appearance.linkFontStyle = linkFontStyle;
			appearance.linkColor = linkColor;
			appearance.hotLinkFontStyle = hotLinkFontStyle;
			appearance.hotLinkColor = hotLinkColor;
			appearance.logoHAlign = logoHAlign;
			appearance.logoVAlign = logoVAlign;
			appearance.logoTransparent = logoTransparent;
			appearance.logoTransparentColor = logoTransparentColor;
			if (!logoSurface.IsEmpty())
				appearance.logoSurface.SetSurface(logoTransparent, NativeMethods.CopyImage(logoSurface.SourceBitmap, 0, 0, 0, 0), logoTransparentColor);
			appearance.backgroundMode = backgroundMode;
			appearance.backgroundHAlign = backgroundHAlign;
			appearance.backgroundVAlign = backgroundVAlign;
			appearance.backgroundTransparent = backgroundTransparent;
			appearance.backgroundTransparentColor = backgroundTransparentColor;
			if (!backgroundSurface.IsEmpty())
				appearance.backgroundSurface.SetSurface(backgroundTransparent, NativeMethods.CopyImage(backgroundSurface.SourceBitmap, 0, 0, 0, 0), backgroundTransparentColor);
			appearance.showCloseButton = showCloseButton;
			appearance.showOptionsButton = showOptionsButton;
			appearance.animationEffect = animationEffect;
			appearance.maxOpacity = maxOpacity;
			// Default is resolved now from dockSide, so the popup always receives a concrete slide
			// effect.
			if (slideEffect == ItemSize.Default)
				appearance.slideEffect = GetDefaultSlideEffect();
			else
				appearance.slideEffect = slideEffect;
			appearance.visualTheme = visualTheme;
			appearance.animationDuration = animationDuration;
			appearance.displayDuration = displayDuration;
			appearance.allowDragging = allowDragging;
			// When dragging is allowed, this cursor entry gets the system size-all cursor;
			// otherwise it reuses the first entry. The test reads the value just copied into the
			// appearance.
			appearance.cursors[7] = appearance.allowDragging
				? NativeMethods.LoadCursor(NativeMethods.NullHandle, NativeMethods.CursorSizeAll)
				: appearance.cursors[0];
			appearance.soundFile = soundFile;
		}

		/// <summary>
		/// Closed gives Huge, Disconnected gives Medium, Connecting gives Small, and any other
		/// edge, Connected included, gives Large.
		/// </summary>
		private ItemSize GetDefaultSlideEffect()
		{
			if (dockSide == ConnectionState.Closed)
				return ItemSize.Huge;
			if (dockSide == ConnectionState.Disconnected)
				return ItemSize.Medium;
			if (dockSide == ConnectionState.Connecting)
				return ItemSize.Small;
			return ItemSize.Large;
		}
	}
}
