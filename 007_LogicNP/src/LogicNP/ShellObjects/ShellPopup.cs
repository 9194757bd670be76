/*
 * One popup notification window of ShellPopupNotification. It draws itself with GDI+ from the
 * settings the notification copied into its PopupState (background fill, border, gripper, buttons,
 * link, text and images), slides and/or fades in, stays for the active show time (longer while the
 * mouse is over it), slides/fades out and closes. Mouse hits on its areas raise the notification's
 * events; the close button, options button, link and text each have their own.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Media;
using System.Windows.Forms;
using App.Interop;

namespace LogicNP.ShellObjects
{
	public class ShellPopup : Form
	{
		const int ButtonSize = 14;
		const int CaptionHeight = 22;
		const int GripperHeight = 8;
		const int AnimationStep = 20;

		enum Stage { Hidden, Opening, Shown, Closing, Closed }

		internal ShellPopupNotification OwnerComponent;
		internal PopupState PopupShowOwnerWindowInfo = new PopupState();

		Stage stage = Stage.Hidden;
		Timer animationTimer = new Timer();
		Timer showTimer = new Timer();
		DateTime animationStart;
		ShellPopupAreas hotArea = ShellPopupAreas.Background;
		bool mouseInside;
		Point dragStart;
		bool dragging;

		internal ShellPopup()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
			animationTimer.Interval = AnimationStep;
			animationTimer.Tick += new EventHandler(OnAnimationTick);
			showTimer.Tick += new EventHandler(OnShowTimerTick);
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		/// <summary>
		/// Shows the popup with the notification's animation.
		/// </summary>
		public new void Show()
		{
			if (stage != Stage.Hidden)
				return;
			PopupState state = PopupShowOwnerWindowInfo;
			OwnerComponent.RaiseBeforePopup(this);
			stage = Stage.Opening;
			SetAnimationFrame(0);
			base.Show();
			if (state.mySoundFile != null && File.Exists(state.mySoundFile))
				new SoundPlayer(state.mySoundFile).Play();
			StartAnimation();
		}

		/// <summary>
		/// Hides the popup with the notification's animation, then closes it.
		/// </summary>
		public void Hide(bool animate)
		{
			showTimer.Stop();
			if (stage == Stage.Closing || stage == Stage.Closed)
				return;
			if (!animate || stage == Stage.Hidden)
			{
				ClosePopup();
				return;
			}
			stage = Stage.Closing;
			StartAnimation();
		}

		// Closes the window at once and leaves the notification's list.
		internal void CleanUpObject()
		{
			animationTimer.Stop();
			showTimer.Stop();
			ClosePopup();
		}

		void ClosePopup()
		{
			if (stage == Stage.Closed)
				return;
			stage = Stage.Closed;
			OwnerComponent.RaiseBeforeClose(this);
			OwnerComponent.popupList.Remove(this);
			Close();
			PopupShowOwnerWindowInfo.mLogoImage.ReleaseHandles();
			PopupShowOwnerWindowInfo.mBackImage.ReleaseHandles();
			OwnerComponent.RaiseAfterClose(this);
		}

		void StartAnimation()
		{
			if (PopupShowOwnerWindowInfo.mAnimStyle == AnimationKind.None || PopupShowOwnerWindowInfo.mAnimationTime <= 0)
			{
				FinishAnimation();
				return;
			}
			animationStart = DateTime.Now;
			animationTimer.Start();
		}

		void OnAnimationTick(object sender, EventArgs e)
		{
			double fraction = (DateTime.Now - animationStart).TotalMilliseconds / PopupShowOwnerWindowInfo.mAnimationTime;
			if (fraction >= 1)
			{
				FinishAnimation();
				return;
			}
			SetAnimationFrame(stage == Stage.Closing ? 1 - fraction : fraction);
		}

		void FinishAnimation()
		{
			animationTimer.Stop();
			if (stage == Stage.Opening)
			{
				SetAnimationFrame(1);
				stage = Stage.Shown;
				OwnerComponent.RaiseAfterPopup(this);
				RestartShowTimer();
			}
			else if (stage == Stage.Closing)
				ClosePopup();
		}

		void RestartShowTimer()
		{
			showTimer.Stop();
			if (PopupShowOwnerWindowInfo.mActiveShowTime > 0 && stage == Stage.Shown)
			{
				showTimer.Interval = PopupShowOwnerWindowInfo.mActiveShowTime;
				showTimer.Start();
			}
		}

		void OnShowTimerTick(object sender, EventArgs e)
		{
			// The popup stays while the mouse is over it.
			if (mouseInside)
				return;
			Hide(true);
		}

		// Puts the window at the given stage of its animation: 0 is hidden, 1 fully shown.
		void SetAnimationFrame(double fraction)
		{
			PopupState state = PopupShowOwnerWindowInfo;
			Rectangle full = state.Bounds;
			AnimationKind kind = state.mAnimStyle;
			bool slide = kind == AnimationKind.Slide || kind == AnimationKind.SlideAndFade;
			bool fade = kind == AnimationKind.Fade || kind == AnimationKind.SlideAndFade;
			Opacity = (fade ? fraction : 1) * state.mMaxOpacity / 255.0;
			Bounds = slide ? GetSlideBounds(full, state.mSlideStyle, fraction) : full;
			Invalidate();
		}

		internal static Rectangle GetSlideBounds(Rectangle full, SlideKind style, double fraction)
		{
			int width = Math.Max(1, (int)(full.Width * fraction));
			int height = Math.Max(1, (int)(full.Height * fraction));
			switch (style)
			{
				case SlideKind.FromTop: return new Rectangle(full.Left, full.Top, full.Width, height);
				case SlideKind.FromBottom: return new Rectangle(full.Left, full.Bottom - height, full.Width, height);
				case SlideKind.FromLeft: return new Rectangle(full.Left, full.Top, width, full.Height);
				case SlideKind.FromRight: return new Rectangle(full.Right - width, full.Top, width, full.Height);
				case SlideKind.FromTopLeft: return new Rectangle(full.Left, full.Top, width, height);
				case SlideKind.FromTopRight: return new Rectangle(full.Right - width, full.Top, width, height);
				case SlideKind.FromBottomLeft: return new Rectangle(full.Left, full.Bottom - height, width, height);
				case SlideKind.FromBottomRight: return new Rectangle(full.Right - width, full.Bottom - height, width, height);
				case SlideKind.FromCenter: return new Rectangle(full.Left + (full.Width - width) / 2, full.Top + (full.Height - height) / 2, width, height);
			}
			return full;
		}

		#region Layout and hit testing

		Rectangle FullClient
		{
			get { return new Rectangle(0, 0, PopupShowOwnerWindowInfo.Bounds.Width, PopupShowOwnerWindowInfo.Bounds.Height); }
		}

		Rectangle CloseButtonRect
		{
			get { return new Rectangle(FullClient.Width - ButtonSize - 5, 5, ButtonSize, ButtonSize); }
		}

		Rectangle OptionsButtonRect
		{
			get
			{
				int right = PopupShowOwnerWindowInfo.mShowCloseWindow ? CloseButtonRect.Left - 3 : FullClient.Width - 5;
				return new Rectangle(right - ButtonSize, 5, ButtonSize, ButtonSize);
			}
		}

		Rectangle GripperRect
		{
			get { return new Rectangle(0, 0, FullClient.Width, GripperHeight); }
		}

		Rectangle LinkArea
		{
			get { return new Rectangle(6, CaptionHeight, FullClient.Width - 12, 20); }
		}

		Rectangle TextArea
		{
			get { return Rectangle.FromLTRB(6, LinkArea.Bottom, FullClient.Width - 6, FullClient.Height - 6); }
		}

		static StringFormat GetFormat(HAlignment h, VAlignment v)
		{
			StringFormat format = new StringFormat();
			format.Alignment = h == HAlignment.Left ? StringAlignment.Near : h == HAlignment.Center ? StringAlignment.Center : StringAlignment.Far;
			format.LineAlignment = v == VAlignment.Top ? StringAlignment.Near : v == VAlignment.Center ? StringAlignment.Center : StringAlignment.Far;
			return format;
		}

		// A name that names no installed font gives the default sans-serif font.
		static Font GetFont(string name, int size, FontFlags flags)
		{
			return new Font(name ?? SystemFonts.DefaultFont.Name, size > 0 ? size : 8, (FontStyle)flags);
		}

		// The rectangle a string takes when drawn aligned in area.
		static Rectangle MeasureAligned(Graphics g, string text, Font font, Rectangle area, HAlignment h, VAlignment v)
		{
			if (string.IsNullOrEmpty(text))
				return Rectangle.Empty;
			SizeF size = g.MeasureString(text, font, area.Width);
			int width = (int)Math.Ceiling(size.Width), height = (int)Math.Ceiling(size.Height);
			int x = h == HAlignment.Left ? area.Left : h == HAlignment.Center ? area.Left + (area.Width - width) / 2 : area.Right - width;
			int y = v == VAlignment.Top ? area.Top : v == VAlignment.Center ? area.Top + (area.Height - height) / 2 : area.Bottom - height;
			return Rectangle.Intersect(new Rectangle(x, y, width, height), area);
		}

		Rectangle GetLinkBounds(Graphics g)
		{
			PopupState s = PopupShowOwnerWindowInfo;
			using (Font font = GetFont(s.mHyperlinkFontName, s.mHyperlinkFontSize, s.mHyperlinkFontStyle))
				return MeasureAligned(g, s.mHyperlink, font, LinkArea, s.mHyperlinkHAlign, s.mHyperlinkVAlign);
		}

		Rectangle GetTextBounds(Graphics g)
		{
			PopupState s = PopupShowOwnerWindowInfo;
			using (Font font = GetFont(s.mTextFontName, s.mTextFontSize, s.mTextFontStyle))
				return MeasureAligned(g, s.mText, font, TextArea, s.mTextHAlign, s.mTextVAlign);
		}

		/// <summary>
		/// Returns the area of the popup at a point of its client area.
		/// </summary>
		public ShellPopupAreas HitTest(Point point)
		{
			PopupState s = PopupShowOwnerWindowInfo;
			if (s.mShowCloseWindow && CloseButtonRect.Contains(point))
				return ShellPopupAreas.CloseButton;
			if (s.mShowMenuItem && OptionsButtonRect.Contains(point))
				return ShellPopupAreas.OptionsButton;
			using (Graphics g = CreateGraphics())
			{
				if (GetLinkBounds(g).Contains(point))
					return ShellPopupAreas.Link;
				if (GetTextBounds(g).Contains(point))
					return ShellPopupAreas.Text;
			}
			if (s.mVisualStyle == VisualKind.Office2003 && GripperRect.Contains(point))
				return ShellPopupAreas.Office2003Gripper;
			if (!s.mLogoImage.IsEmpty())
				return ShellPopupAreas.LogoImage;
			if (!s.mBackImage.IsEmpty())
				return ShellPopupAreas.BackImage;
			return ShellPopupAreas.Background;
		}

		// Client point of the full popup, whatever part of it the slide shows.
		Point ToFullClient(Point point)
		{
			return new Point(point.X + Left - PopupShowOwnerWindowInfo.Left, point.Y + Top - PopupShowOwnerWindowInfo.Top);
		}

		#endregion

		#region Mouse

		protected override void OnMouseEnter(EventArgs e)
		{
			mouseInside = true;
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			mouseInside = false;
			SetHotArea(ShellPopupAreas.Background);
			RestartShowTimer();
			base.OnMouseLeave(e);
		}

		static int GetKeyState()
		{
			int state = 0;
			if ((Control.MouseButtons & MouseButtons.Left) != 0) state |= (int)MouseKeyStates.LeftButton;
			if ((Control.MouseButtons & MouseButtons.Right) != 0) state |= (int)MouseKeyStates.RightButton;
			if ((Control.MouseButtons & MouseButtons.Middle) != 0) state |= (int)MouseKeyStates.MiddleButton;
			if ((Control.ModifierKeys & Keys.Shift) != 0) state |= (int)MouseKeyStates.ShiftKey;
			if ((Control.ModifierKeys & Keys.Control) != 0) state |= (int)MouseKeyStates.ControlKey;
			return state;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point point = ToFullClient(e.Location);
			OwnerComponent.RaiseMouseMove(this, GetKeyState(), point.X, point.Y);
			if (dragging)
			{
				Point screen = PointToScreen(e.Location);
				MoveTo(screen.X - dragStart.X, screen.Y - dragStart.Y);
				return;
			}
			SetHotArea(HitTest(point));
			base.OnMouseMove(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Point point = ToFullClient(e.Location);
			OwnerComponent.RaiseMouseDown(this, GetKeyState(), point.X, point.Y);
			ShellPopupAreas area = HitTest(point);
			if (e.Button == MouseButtons.Left && PopupShowOwnerWindowInfo.mAllowDrag &&
				(area == ShellPopupAreas.Office2003Gripper || area == ShellPopupAreas.Background || area == ShellPopupAreas.BackImage))
			{
				dragging = true;
				dragStart = point;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (dragging)
			{
				dragging = false;
				return;
			}
			Point point = ToFullClient(e.Location);
			OwnerComponent.RaiseMouseUp(this, GetKeyState(), point.X, point.Y);
			if (e.Button == MouseButtons.Right)
				ShowContextMenu(e.Location);
			else if (e.Button == MouseButtons.Left)
				OnAreaClick(HitTest(point));
			base.OnMouseUp(e);
		}

		internal void OnAreaClick(ShellPopupAreas area)
		{
			switch (area)
			{
				case ShellPopupAreas.CloseButton:
					if (!OwnerComponent.RaiseCloseButtonClick(this))
						Hide(false);
					break;
				case ShellPopupAreas.OptionsButton:
					OwnerComponent.RaiseOptionsButtonClick(this);
					break;
				case ShellPopupAreas.Link:
					OwnerComponent.RaiseLinkClick(this);
					break;
				case ShellPopupAreas.Text:
					OwnerComponent.RaiseTextClick(this);
					break;
			}
		}

		void ShowContextMenu(Point location)
		{
			ShellContextMenu menu = new ShellContextMenu();
			OwnerComponent.RaiseContextMenuPopup(this, menu);
			menu.Show(this, location, new EventHandler(OnMenuItemClick));
		}

		void OnMenuItemClick(object sender, EventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			OwnerComponent.RaiseContextMenuItemSelect(this, item.Text, item.Index);
		}

		void MoveTo(int left, int top)
		{
			PopupState s = PopupShowOwnerWindowInfo;
			int width = s.Right - s.Left, height = s.Bottom - s.Top;
			s.Left = left; s.Top = top; s.Right = left + width; s.Bottom = top + height;
			Bounds = s.Bounds;
		}

		void SetHotArea(ShellPopupAreas area)
		{
			int index = (int)area;
			Cursor = PopupShowOwnerWindowInfo.Cursors[index] == Cursors.Hand.Handle ? Cursors.Hand
				: (area == ShellPopupAreas.Office2003Gripper && PopupShowOwnerWindowInfo.mAllowDrag ? Cursors.SizeAll : Cursors.Default);
			if (area == hotArea)
				return;
			hotArea = area;
			Invalidate();
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			PopupState s = PopupShowOwnerWindowInfo;
			// The content stays where the full popup is; a slide shows part of it.
			g.TranslateTransform(s.Left - Left, s.Top - Top);
			Rectangle client = FullClient;

			PaintBackground(g, client);
			PaintImage(g, s.mBackImage, client, s.mBackImageHAlign, s.mBackImageVAlign, s.mBackImageStyle);
			PaintImage(g, s.mLogoImage, client, s.mLogoImageHAlign, s.mLogoImageVAlign, StyleKind.Normal);
			if (s.mVisualStyle == VisualKind.Office2003)
				using (Brush gripper = new LinearGradientBrush(GripperRect, ColorTranslator.FromWin32(s.mGripperColor), ColorTranslator.FromWin32(s.mGripperColor2),
					s.mGripperGradientMode == GradientMode.Horizontal ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical))
					g.FillRectangle(gripper, GripperRect);
			if (s.mShowCloseWindow)
				PaintButton(g, CloseButtonRect, true);
			if (s.mShowMenuItem)
				PaintButton(g, OptionsButtonRect, false);

			bool linkHot = hotArea == ShellPopupAreas.Link;
			using (Font font = GetFont(s.mHyperlinkFontName, s.mHyperlinkFontSize, linkHot ? s.mHyperlinkFontStyleHot : s.mHyperlinkFontStyle))
			using (Brush brush = new SolidBrush(ColorTranslator.FromWin32(linkHot ? s.mHyperlinkColorHot : s.mHyperlinkColor)))
				g.DrawString(s.mHyperlink, font, brush, LinkArea, GetFormat(s.mHyperlinkHAlign, s.mHyperlinkVAlign));
			bool textHot = hotArea == ShellPopupAreas.Text;
			using (Font font = GetFont(s.mTextFontName, s.mTextFontSize, textHot ? s.mTextFontStyleHot : s.mTextFontStyle))
			using (Brush brush = new SolidBrush(ColorTranslator.FromWin32(textHot ? s.mTextColorHot : s.mTextColor)))
				g.DrawString(s.mText, font, brush, TextArea, GetFormat(s.mTextHAlign, s.mTextVAlign));

			PaintBorder(g, client);
		}

		void PaintBackground(Graphics g, Rectangle client)
		{
			PopupState s = PopupShowOwnerWindowInfo;
			Color back = ColorTranslator.FromWin32(s.mBackColor), back2 = ColorTranslator.FromWin32(s.mBackColor2);
			Brush brush;
			if (s.mBackFillStyle == FillStyle.Gradient)
				brush = new LinearGradientBrush(client, back, back2,
					s.mBackGradientMode == GradientMode.Horizontal ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical);
			else if (s.mBackFillStyle == FillStyle.Hatched)
				brush = new HatchBrush(ToHatchStyle(s.mBackHatchStyle), back2, back);
			else
				brush = new SolidBrush(back);
			using (brush)
				g.FillRectangle(brush, client);
		}

		static System.Drawing.Drawing2D.HatchStyle ToHatchStyle(App.Interop.HatchStyle style)
		{
			switch (style)
			{
				case App.Interop.HatchStyle.Horizontal: return System.Drawing.Drawing2D.HatchStyle.Horizontal;
				case App.Interop.HatchStyle.Vertical: return System.Drawing.Drawing2D.HatchStyle.Vertical;
				case App.Interop.HatchStyle.ForwardDiagonal: return System.Drawing.Drawing2D.HatchStyle.ForwardDiagonal;
				case App.Interop.HatchStyle.Diagonal: return System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal;
				case App.Interop.HatchStyle.DiagonalCross: return System.Drawing.Drawing2D.HatchStyle.DiagonalCross;
			}
			return System.Drawing.Drawing2D.HatchStyle.Cross;
		}

		// Images are drawn by their surface into the device context of the window.
		static void PaintImage(Graphics g, LayeredSurface image, Rectangle client, HAlignment h, VAlignment v, StyleKind style)
		{
			if (image.IsEmpty())
				return;
			Point offset = Point.Round(g.Transform.OffsetX == 0 && g.Transform.OffsetY == 0 ? PointF.Empty : new PointF(g.Transform.OffsetX, g.Transform.OffsetY));
			CaptureArea bounds = new CaptureArea(client.Left + offset.X, client.Top + offset.Y, client.Right + offset.X, client.Bottom + offset.Y);
			IntPtr hdc = g.GetHdc();
			try
			{
				if (style == StyleKind.Stretched)
					image.Paint(hdc, bounds);
				else if (style == StyleKind.Tiled)
					image.PaintTiled(hdc, bounds);
				else
					image.PaintWithOptions(hdc, bounds, h, v);
			}
			finally
			{
				g.ReleaseHdc(hdc);
			}
		}

		void PaintButton(Graphics g, Rectangle r, bool close)
		{
			bool hot = hotArea == (close ? ShellPopupAreas.CloseButton : ShellPopupAreas.OptionsButton);
			Color color = ColorTranslator.FromWin32(PopupShowOwnerWindowInfo.mBorderColor);
			if (hot)
				ControlPaint.DrawBorder3D(g, r, Border3DStyle.RaisedInner);
			using (Pen pen = new Pen(color, 2))
			{
				if (close)
				{
					g.DrawLine(pen, r.Left + 3, r.Top + 3, r.Right - 3, r.Bottom - 3);
					g.DrawLine(pen, r.Right - 3, r.Top + 3, r.Left + 3, r.Bottom - 3);
				}
				else
				{
					g.DrawLine(pen, r.Left + 3, r.Top + 5, r.Left + r.Width / 2, r.Bottom - 4);
					g.DrawLine(pen, r.Left + r.Width / 2, r.Bottom - 4, r.Right - 3, r.Top + 5);
				}
			}
		}

		void PaintBorder(Graphics g, Rectangle client)
		{
			PopupState s = PopupShowOwnerWindowInfo;
			Color border = ColorTranslator.FromWin32(s.mBorderColor);
			Rectangle r = new Rectangle(0, 0, client.Width - 1, client.Height - 1);
			switch (s.mBorderStyle)
			{
				case BorderKind.None:
					return;
				case BorderKind.Raised: case BorderKind.RaisedSoft: case BorderKind.RaisedHeavy:
					ControlPaint.DrawBorder(g, client, border, ButtonBorderStyle.Outset);
					return;
				case BorderKind.Sunken: case BorderKind.SunkenSoft: case BorderKind.Etched:
					ControlPaint.DrawBorder(g, client, border, ButtonBorderStyle.Inset);
					return;
			}
			using (Pen pen = new Pen(border))
			{
				if (s.mBorderStyle == BorderKind.Dashed) pen.DashStyle = DashStyle.Dash;
				else if (s.mBorderStyle == BorderKind.Dotted) pen.DashStyle = DashStyle.Dot;
				else if (s.mBorderStyle == BorderKind.DashDotted) pen.DashStyle = DashStyle.DashDot;
				else if (s.mBorderStyle == BorderKind.DashDotDotted) pen.DashStyle = DashStyle.DashDotDot;
				g.DrawRectangle(pen, r);
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				animationTimer.Dispose();
				showTimer.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The context menu of a popup notification or a tray icon; the component's context menu event
	/// handlers fill it.
	/// </summary>
	public class ShellContextMenu : ContextMenu
	{
		// Shows the menu, when handlers gave it items, at a point of control; click hears the item picked.
		internal void Show(Control control, Point location, EventHandler click)
		{
			foreach (MenuItem item in MenuItems)
				item.Click += click;
			if (MenuItems.Count > 0)
				Show(control, location);
		}
	}

	public class ShellPopupEventArgs : EventArgs
	{
		ShellPopup popup;

		internal ShellPopupEventArgs(ShellPopup popup)
		{
			this.popup = popup;
		}

		public ShellPopup Popup
		{
			get { return popup; }
		}
	}

	public class ShellPopupCancelEventArgs : ShellPopupEventArgs
	{
		internal ShellPopupCancelEventArgs(ShellPopup popup) : base(popup)
		{
		}

		public bool Cancel;
	}

	public class ShellPopupContextMenuEventArgs : ShellPopupEventArgs
	{
		ShellContextMenu menu;

		internal ShellPopupContextMenuEventArgs(ShellPopup popup, ShellContextMenu menu) : base(popup)
		{
			this.menu = menu;
		}

		public ShellContextMenu Menu
		{
			get { return menu; }
		}
	}

	public class ShellPopupContextMenuItemEventArgs : ShellPopupEventArgs
	{
		string itemText;
		int itemIndex;

		internal ShellPopupContextMenuItemEventArgs(ShellPopup popup, string itemText, int itemIndex) : base(popup)
		{
			this.itemText = itemText;
			this.itemIndex = itemIndex;
		}

		public string ItemText
		{
			get { return itemText; }
		}

		public int ItemIndex
		{
			get { return itemIndex; }
		}
	}

	public class ShellPopupMouseEventArgs : ShellPopupEventArgs
	{
		MouseKeyStates keyStates;
		int x;
		int y;

		internal ShellPopupMouseEventArgs(ShellPopup popup, MouseKeyStates keyStates, int x, int y) : base(popup)
		{
			this.keyStates = keyStates;
			this.x = x;
			this.y = y;
		}

		public MouseKeyStates KeyStates
		{
			get { return keyStates; }
		}

		public int X
		{
			get { return x; }
		}

		public int Y
		{
			get { return y; }
		}
	}

	public class NewInstanceEventArgs : EventArgs
	{
		bool allowInstance;
		object data;

		public NewInstanceEventArgs(bool allowInstance, object data)
		{
			this.allowInstance = allowInstance;
			this.data = data;
		}

		/// <summary>
		/// Gets or sets whether the new instance may go on running.
		/// </summary>
		public bool AllowInstance
		{
			get { return allowInstance; }
			set { allowInstance = value; }
		}

		/// <summary>
		/// Gets the data the new instance passed to NotifyExistingInstance.
		/// </summary>
		public object Data
		{
			get { return data; }
		}
	}
}

namespace AppBar
{
	using LogicNP.ShellObjects;

	/// <summary>
	/// Adds the About and Register commands to the designer of a sited component.
	/// </summary>
	internal class ComponentHost
	{
		IComponent component;
		DesignerVerb[] verbs;

		internal ComponentHost(IComponent component)
		{
			this.component = component;
		}

		IMenuCommandService MenuService
		{
			get
			{
				if (component.Site == null)
					return null;
				return (IMenuCommandService)component.Site.GetService(typeof(IMenuCommandService));
			}
		}

		internal void Initialize()
		{
			IMenuCommandService service = MenuService;
			if (service == null)
				return;
			verbs = new DesignerVerb[] {
				new DesignerVerb("About...", new EventHandler(ShellLink.OnAbout)),
				new DesignerVerb("Register...", new EventHandler(ShellLink.OnRegister)) };
			foreach (DesignerVerb verb in verbs)
				service.AddVerb(verb);
		}

		internal void Release()
		{
			IMenuCommandService service = MenuService;
			if (service == null || verbs == null)
				return;
			foreach (DesignerVerb verb in verbs)
				service.RemoveVerb(verb);
			verbs = null;
		}
	}
}
