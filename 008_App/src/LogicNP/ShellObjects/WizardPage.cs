/*
 * The pages of the Wizard control: a page (a panel with its own title, type, button and area
 * settings and navigation events), the page collection that attaches pages to the wizard, the
 * classic painter and the painting and navigation event arguments.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LogicNP.ShellObjects
{
	[ToolboxItem(false), DesignTimeVisible(false)]
	public class WizardPage : Panel
	{
		internal Wizard appOwner;
		internal WizardPageType pageType = WizardPageType.Inner;
		internal string title = string.Empty;
		internal string pageForm = string.Empty;
		internal IWizardPainter painter;
		internal int sideBarWidth = 165;
		internal int headerHeight = 64;
		internal AutoBoolean sideBarStyle = AutoBoolean.Auto;
		internal AutoBoolean headerStyle = AutoBoolean.Auto;
		internal AutoBoolean helpButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean cancelButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean backButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean nextButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean finishButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean helpEnabledButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean cancelEnabledButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean backEnabledButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean nextEnabledButtonStyle = AutoBoolean.Auto;
		internal AutoBoolean finishEnabledButtonStyle = AutoBoolean.Auto;

		public WizardPage()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		[Category("Wizard"), DefaultValue(""), Description("Gets/sets the title shown in the page header")]
		public string Title
		{
			get { return title; }
			set { title = value; Invalidate(); }
		}

		[Category("Wizard"), DefaultValue(WizardPageType.Inner), Description("Gets/sets whether the page is a welcome, inner or finish page")]
		public WizardPageType PageType
		{
			get { return pageType; }
			set
			{
				pageType = value;
				if (appOwner != null)
					appOwner.LayoutControls();
			}
		}

		[Category("Wizard"), Description("Occurs before the page is shown")]
		public event WizardPageCancelEventHandler BeforeShow;
		[Category("Wizard"), Description("Occurs after the page is shown")]
		public event EventHandler AfterShow;
		[Category("Wizard"), Description("Occurs before the page is hidden")]
		public event WizardPageCancelEventHandler BeforeHide;
		[Category("Wizard"), Description("Occurs after the page is hidden")]
		public event EventHandler AfterHide;
		[Category("Wizard"), Description("Occurs when the Back button is clicked on this page")]
		public event WizardPageCancelEventHandler BackButtonClick;
		[Category("Wizard"), Description("Occurs when the Next button is clicked on this page")]
		public event WizardPageCancelEventHandler NextButtonClick;
		[Category("Wizard"), Description("Occurs when the Finish button is clicked on this page")]
		public event CancelEventHandler FinishButtonClick;
		[Category("Wizard"), Description("Occurs when the Cancel button is clicked on this page")]
		public event CancelEventHandler CancelButtonClick;
		[Category("Wizard"), Description("Occurs when the Help button is clicked on this page")]
		public event CancelEventHandler HelpButtonClick;

		internal void OnBeforeShow(WizardPageCancelEventArgs e) { if (BeforeShow != null) BeforeShow(this, e); }
		internal void OnAfterShow(EventArgs e) { if (AfterShow != null) AfterShow(this, e); }
		internal void OnBeforeHide(WizardPageCancelEventArgs e) { if (BeforeHide != null) BeforeHide(this, e); }
		internal void OnAfterHide(EventArgs e) { if (AfterHide != null) AfterHide(this, e); }
		internal void OnBackButtonClick(WizardPageCancelEventArgs e) { if (BackButtonClick != null) BackButtonClick(this, e); }
		internal void OnNextButtonClick(WizardPageCancelEventArgs e) { if (NextButtonClick != null) NextButtonClick(this, e); }
		internal void OnFinishButtonClick(CancelEventArgs e) { if (FinishButtonClick != null) FinishButtonClick(this, e); }
		internal void OnCancelButtonClick(CancelEventArgs e) { if (CancelButtonClick != null) CancelButtonClick(this, e); }
		internal void OnHelpButtonClick(CancelEventArgs e) { if (HelpButtonClick != null) HelpButtonClick(this, e); }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (appOwner != null)
				appOwner.GetActivePainter().PaintPage(new WizardPaintEventArgs(e.Graphics, ClientRectangle, appOwner, this));
		}
	}

	public class WizardPageCollection : CollectionBase
	{
		Wizard owner;

		internal WizardPageCollection(Wizard owner)
		{
			this.owner = owner;
		}

		public WizardPage this[int index]
		{
			get { return (WizardPage)List[index]; }
		}

		public int Add(WizardPage page)
		{
			return List.Add(page);
		}

		public void Insert(int index, WizardPage page)
		{
			List.Insert(index, page);
		}

		public void Remove(WizardPage page)
		{
			List.Remove(page);
		}

		public int IndexOf(WizardPage page)
		{
			return List.IndexOf(page);
		}

		public bool Contains(WizardPage page)
		{
			return List.Contains(page);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			owner.AttachPage((WizardPage)value);
		}

		protected override void OnRemove(int index, object value)
		{
			owner.UpdateNextPage((WizardPage)value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			owner.DetachPage((WizardPage)value);
		}
	}

	public class WizardPageCancelEventArgs : CancelEventArgs
	{
		WizardPage newPage;
		WizardNavigationType navigationType;

		internal WizardPageCancelEventArgs(WizardPage newPage, WizardNavigationType navigationType)
		{
			this.newPage = newPage;
			this.navigationType = navigationType;
		}

		/// <summary>
		/// Gets/sets the page the wizard goes to; a handler may send it to another page.
		/// </summary>
		public WizardPage NewPage
		{
			get { return newPage; }
			set { newPage = value; }
		}

		public WizardNavigationType NavigationType
		{
			get { return navigationType; }
		}
	}

	public class WizardPaintEventArgs : EventArgs
	{
		Graphics graphics;
		Rectangle area;
		Wizard wizard;
		WizardPage page;

		internal WizardPaintEventArgs(Graphics graphics, Rectangle area, Wizard wizard, WizardPage page)
		{
			this.graphics = graphics;
			this.area = area;
			this.wizard = wizard;
			this.page = page;
		}

		public Graphics Graphics { get { return graphics; } }

		/// <summary>
		/// Gets/sets the area being painted: the header, the side bar or the button container.
		/// </summary>
		public Rectangle PageSideBarArea
		{
			get { return area; }
			set { area = value; }
		}

		public Wizard Wizard { get { return wizard; } }

		public WizardPage Page { get { return page; } }
	}

	public class WizardPaintButtonEventArgs : WizardPaintEventArgs
	{
		Button button;

		internal WizardPaintButtonEventArgs(Graphics graphics, Rectangle area, Wizard wizard, WizardPage page, Button button)
			: base(graphics, area, wizard, page)
		{
			this.button = button;
		}

		public Button Button { get { return button; } }
	}

	/// <summary>
	/// Paints the wizard in the classic style: a white header with the page title and an etched
	/// line, a coloured side bar on welcome pages and an etched line above the buttons.
	/// </summary>
	public class WizardPainterClassic : IWizardPainter
	{
		public void PaintPageHeader(WizardPaintEventArgs e)
		{
			Rectangle r = e.PageSideBarArea;
			e.Graphics.FillRectangle(Brushes.White, r);
			if (e.Page != null)
				using (Font font = new Font(e.Wizard.Font, FontStyle.Bold))
					e.Graphics.DrawString(e.Page.Title, font, SystemBrushes.ControlText, new RectangleF(r.Left + 16, r.Top + 10, r.Width - 32, r.Height - 20));
			ControlPaint.DrawBorder3D(e.Graphics, r.Left, r.Bottom - 2, r.Width, 2, Border3DStyle.Etched, Border3DSide.Top);
		}

		public void PaintPageSideBar(WizardPaintEventArgs e)
		{
			e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, e.PageSideBarArea);
		}

		public void PaintButtonContainer(WizardPaintEventArgs e)
		{
			Rectangle r = e.PageSideBarArea;
			e.Graphics.FillRectangle(SystemBrushes.Control, r);
			ControlPaint.DrawBorder3D(e.Graphics, r.Left, r.Top, r.Width, 2, Border3DStyle.Etched, Border3DSide.Top);
		}

		public void PaintPage(WizardPaintEventArgs e)
		{
			if (e.Page != null && e.Page.pageType != WizardPageType.Inner && e.Page.Title.Length > 0 && e.Page.headerStyle != AutoBoolean.True)
				using (Font font = new Font(e.Wizard.Font.FontFamily, 14, FontStyle.Bold))
					e.Graphics.DrawString(e.Page.Title, font, SystemBrushes.ControlText, new RectangleF(16, 16, e.PageSideBarArea.Width - 32, 48));
		}

		// The button that Enter presses (Next, or Finish on the last page) gets a dark frame.
		public void PaintButton(WizardPaintButtonEventArgs e)
		{
			Button b = e.Button;
			bool isDefault = b != null && b.Enabled && (b == e.Wizard.NextButton ? b.Visible : b == e.Wizard.FinishButton && !e.Wizard.NextButton.Visible);
			if (isDefault)
				e.Graphics.DrawRectangle(SystemPens.WindowFrame, 0, 0, b.Width - 1, b.Height - 1);
		}
	}
}
