/*
 * Hosts a sequence of page controls inside a single user control and moves between them with Back,
 * Next, Finish, Cancel and Help buttons. Navigation requests from buttons, link labels or the
 * Perform methods pass through the control's events, then the current page's hooks, before
 * SetPageInternal switches pages. A history stack records the pages left behind, and stack-based
 * Back navigation uses it. Each switch reruns LayoutControls, which splits the client area into
 * header, side bar, page and button strip and then recomputes button state. Painting is delegated
 * to a painter object that a page can override.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using App.Interop;

namespace LogicNP.ShellObjects {
    [Designer("LogicNP.ShellObjects.Design.WizardDesigner, LogicNP.ShellObjects.Design")]
    [Description("Create a 'wizard' style navigable user interface consisting of multiple pages/steps.")]
	public class Wizard : System.Windows.Forms.UserControl, ISupportInitialize {

		internal System.Windows.Forms.Button HelpButtonControl;
		internal System.Windows.Forms.Button NextButtonControl;
		internal System.Windows.Forms.Button CancelButtonControl;
		internal System.Windows.Forms.Button BackButtonControl;
		internal System.Windows.Forms.Button FinishButtonControl;
		internal System.Windows.Forms.LinkLabel BackLinkLabel;
		internal System.Windows.Forms.LinkLabel NextLinkLabel;
		internal System.Windows.Forms.LinkLabel PageLinkLabel;
		private System.ComponentModel.Container components;
		internal WizardPageCollection PageItems;
		private License license;
		internal bool AlwaysShowFinishFlag;
		/// <summary>
		/// Page to select when the current page is detached; set by UpdateNextPage before
		/// DetachPage runs.
		/// </summary>
		private WizardPage nextHotSpot;
		/// <summary>
		/// Height in pixels of the strip along the bottom edge that holds the buttons; every area
		/// computed in LayoutControls subtracts it.
		/// </summary>
		private int buttonContainerHeight;
		/// <summary>
		/// The five rectangles are recomputed together by LayoutControls and read by OnPaint, so
		/// they reflect the size and page at the last layout.
		/// </summary>
		private Rectangle pageHeaderArea;
		private Rectangle pageSideBarArea;
		private Rectangle wizardButtonContainerArea;
		private Rectangle pageUserAreaClientArea;
		private Rectangle wizardDefaultButtonsArea;
		private bool helpButtonEnabled;
		private bool backButtonEnabled;
		private bool nextButtonEnabled;
		private bool finishButtonEnabled;
		private bool cancelButtonEnabled;
		private bool showHelpButton;
		private bool showBackButton;
		private bool showNextButton;
		private bool showCancelButton;
		private bool showFinishButton;
		private bool showPageHeader;
		private bool showSideBar;
		/// <summary>
		/// Chooses between sequential Back (the page before in Pages) and history-based Back (top
		/// of backTrackList).
		/// </summary>
		private WizardPageBackTrackingStyle backTrackingStyle;
		/// <summary>
		/// Set just before each navigation so the event args and SetPageInternal know how the move
		/// started; SetPageInternal tests its NavigateBack bit to decide whether to push or pop the
		/// history stack.
		/// </summary>
		private WizardNavigationType bypassMethod;
		/// <summary>
		/// History of pages left by forward or direct navigation; Back navigation pops it once the
		/// move succeeds.
		/// </summary>
		private Stack backTrackList;
		internal WizardPage CurrentPage;
		internal IWizardPainter PaintStrategy;
		internal bool ShowWaitCursorFlag;
		internal bool DisableButtonsFlag;
		/// <summary>
		/// True between ISupportInitialize.BeginInit and EndInit; LayoutControls does nothing while
		/// it is set.
		/// </summary>
		internal bool IsInitializing;

		public Wizard() {
			// These three styles make the control draw everything itself in one double-buffered
			// pass, which OnPaint relies on to paint the header, side bar and button strip without
			// flicker.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true); 

			InitializeComponent();

			// InitLocals must follow InitializeComponent because it sets properties on the link
			// labels that InitializeComponent creates.
			InitLocals();

			ActiveControl = BackButtonControl;
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();

                // The license is released with the control and the field cleared, so a second
                // Dispose call does not dispose it again.
                if (license != null) 
                {
                    license.Dispose();
                    license = null;
                }
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.HelpButtonControl = new System.Windows.Forms.Button();
			this.NextButtonControl = new System.Windows.Forms.Button();
			this.CancelButtonControl = new System.Windows.Forms.Button();
			this.BackButtonControl = new System.Windows.Forms.Button();
			this.FinishButtonControl = new System.Windows.Forms.Button();
			this.BackLinkLabel = new System.Windows.Forms.LinkLabel();
			this.NextLinkLabel = new System.Windows.Forms.LinkLabel();
			this.PageLinkLabel = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// HelpButton
			//
			this.HelpButtonControl.Location = new System.Drawing.Point(712, 376);
			this.HelpButtonControl.Name = "HelpButton";
			this.HelpButtonControl.Size = new System.Drawing.Size(96, 32);
			this.HelpButtonControl.TabIndex = 4;
			this.HelpButtonControl.Text = "Help";
			this.HelpButtonControl.Click += new System.EventHandler(this.helpButton_Click);
			this.HelpButtonControl.Paint += new System.Windows.Forms.PaintEventHandler(this.buttons_Paint);
			// 
			// NextButton
			//
			this.NextButtonControl.Location = new System.Drawing.Point(384, 376);
			this.NextButtonControl.Name = "NextButton";
			this.NextButtonControl.Size = new System.Drawing.Size(96, 32);
			this.NextButtonControl.TabIndex = 1;
			this.NextButtonControl.Text = "Next >";
			this.NextButtonControl.Click += new System.EventHandler(this.nextButton_Click);
			this.NextButtonControl.Paint += new System.Windows.Forms.PaintEventHandler(this.buttons_Paint);
			// 
			// CancelButton
			//
			this.CancelButtonControl.Location = new System.Drawing.Point(600, 376);
			this.CancelButtonControl.Name = "CancelButton";
			this.CancelButtonControl.Size = new System.Drawing.Size(96, 32);
			this.CancelButtonControl.TabIndex = 3;
			this.CancelButtonControl.Text = "Cancel";
			this.CancelButtonControl.Click += new System.EventHandler(this.cancelButton_Click);
			this.CancelButtonControl.Paint += new System.Windows.Forms.PaintEventHandler(this.buttons_Paint);
			// 
			// BackButton
			//
			this.BackButtonControl.Location = new System.Drawing.Point(288, 376);
			this.BackButtonControl.Name = "BackButton";
			this.BackButtonControl.Size = new System.Drawing.Size(96, 32);
			this.BackButtonControl.TabIndex = 0;
			this.BackButtonControl.Text = "< Back";
			this.BackButtonControl.Click += new System.EventHandler(this.backButton_Click);
			this.BackButtonControl.Paint += new System.Windows.Forms.PaintEventHandler(this.buttons_Paint);
			// 
			// FinishButton
			//
			this.FinishButtonControl.Location = new System.Drawing.Point(488, 376);
			this.FinishButtonControl.Name = "FinishButton";
			this.FinishButtonControl.Size = new System.Drawing.Size(96, 32);
			this.FinishButtonControl.TabIndex = 2;
			this.FinishButtonControl.Text = "Finish";
			this.FinishButtonControl.Click += new System.EventHandler(this.finishButton_Click);
			this.FinishButtonControl.Paint += new System.Windows.Forms.PaintEventHandler(this.buttons_Paint);
			// 
			// BackLinkLabel
			//
			this.BackLinkLabel.AutoSize = true;
			this.BackLinkLabel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.BackLinkLabel.Enabled = false;
			this.BackLinkLabel.Location = new System.Drawing.Point(8, 384);
			this.BackLinkLabel.Name = "linkHelp";
			this.BackLinkLabel.Size = new System.Drawing.Size(46, 15);
			this.BackLinkLabel.TabIndex = 5;
			this.BackLinkLabel.TabStop = true;
			this.BackLinkLabel.Text = "< Back";
			this.BackLinkLabel.Visible = false;
			this.BackLinkLabel.Click += new System.EventHandler(this.backLink_Click);
			// 
			// NextLinkLabel
			//
			this.NextLinkLabel.AutoSize = true;
			this.NextLinkLabel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.NextLinkLabel.Enabled = false;
			this.NextLinkLabel.Location = new System.Drawing.Point(64, 384);
			this.NextLinkLabel.Name = "linkCancel";
			this.NextLinkLabel.Size = new System.Drawing.Size(44, 15);
			this.NextLinkLabel.TabIndex = 6;
			this.NextLinkLabel.TabStop = true;
			this.NextLinkLabel.Text = "Next >";
			this.NextLinkLabel.Visible = false;
			this.NextLinkLabel.Click += new System.EventHandler(this.nextLink_Click);
			// 
			// PageLinkLabel
			//
			this.PageLinkLabel.AutoSize = true;
			this.PageLinkLabel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.PageLinkLabel.Location = new System.Drawing.Point(120, 384);
			this.PageLinkLabel.Name = "linkFinish";
			this.PageLinkLabel.Size = new System.Drawing.Size(104, 15);
			this.PageLinkLabel.TabIndex = 7;
			this.PageLinkLabel.TabStop = true;
			this.PageLinkLabel.Text = "Finish && Launch";
			this.PageLinkLabel.Visible = false;
			this.PageLinkLabel.Click += new System.EventHandler(this.pageLink_Click);
			//
			// Wizard
			//
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
         this.BackLinkLabel, this.NextLinkLabel, this.PageLinkLabel,
	      this.HelpButtonControl,
	      this.NextButtonControl,
   	   this.CancelButtonControl,
	      this.BackButtonControl,
	      this.FinishButtonControl});
			this.Name = "Wizard";
			this.Size = new System.Drawing.Size(824, 424);
			this.Load += new System.EventHandler(this.Wizard_Load);
			this.Enter += new System.EventHandler(this.Wizard_Enter);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Sets runtime defaults; the values here match the DefaultValue attributes on the public
		/// properties, so the designer does not serialize them unless changed.
		/// </summary>
		private void InitLocals() {
			BackLinkLabel.TabStop = false;
			NextLinkLabel.TabStop = false;
			PageLinkLabel.TabStop = false;
			PageItems = new WizardPageCollection(this);
			buttonContainerHeight = 50;
            backTrackingStyle = WizardPageBackTrackingStyle.StackBased;
            DisableButtonsFlag = true;
            ShowWaitCursorFlag = true;
            PaintStrategy = new WizardPainterClassic();
            // The capacity of 10 is only an initial size; the Stack grows as more pages are
            // pushed.
            backTrackList = new Stack(10);
            Dock = DockStyle.Fill;
            AlwaysShowFinishFlag = false;
            IsInitializing = false;
		}

		/// <summary>
		/// The link labels are enabled only in the designer, and only when a sequential neighbour
		/// exists; at runtime this does nothing.
		/// </summary>
		internal void UpdateDesignTimeLinks() {
			if(this.DesignMode) {
				BackLinkLabel.Enabled = (GetPreviousPage() != null);
				NextLinkLabel.Enabled = (GetNextPage() != null);
			}
		}

		[Category("Wizard"), DefaultValue(false), Description("Gets/sets whether the finish button is always visible in addition to the Next button")]
		public bool AlwaysShowFinishButton {
			get { return AlwaysShowFinishFlag; }
			set {
				// Layout is redone only when the value actually changes, since both Next and
				// Finish visibility depend on this flag.
				if(AlwaysShowFinishFlag != value) {
					AlwaysShowFinishFlag = value;
					LayoutControls();
				}
			}
		}

		[Category("Wizard"),
		DefaultValue(WizardPageBackTrackingStyle.StackBased),
		Description("Gets/Sets how the wizard backtracks when the Back button is clicked")]
		public WizardPageBackTrackingStyle PageBackTrackingStyle {
			get { return backTrackingStyle; }
			set { backTrackingStyle = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Category("Wizard"),
		Description("Gets the collection of pages(steps) that comprise the wizard")]
		public WizardPageCollection Pages {
			get { return PageItems; }
		}

		/// <summary>
		/// Picks the page that should become current if the given page is removed. Normally this is
		/// the page after it; for the last page it is the one before. Example with 4 pages:
		/// removing index 1 gives i = 2, so Pages[2]; removing index 3 gives i = 4, equal to Count,
		/// so i becomes 2 and Pages[2] is chosen. With a single page i ends at -1 and the result is
		/// null.
		/// </summary>
		internal void UpdateNextPage(WizardPage page) {
			int i = PageItems.IndexOf(page) + 1;

			if(i == PageItems.Count)
				i -=2;
			nextHotSpot = (i >= 0) ? PageItems[i] : null;
		}

		internal void DetachPage(WizardPage page) {
			// Selecting the replacement before removing the page lets SetPageInternal hide the old
			// page normally; a null replacement clears the current page and the history.
			SelectedPage = nextHotSpot;
			page.appOwner = null;
			this.Controls.Remove(page);

			UpdateButtons();
			UpdateDesignTimeLinks();
		}

		/// <summary>
		/// Each added page starts hidden; only the very first page added while nothing is selected
		/// becomes current.
		/// </summary>
		internal void AttachPage(WizardPage page) {
			page.appOwner = this;
			this.Controls.Add(page);
			page.Visible = false;

			if(CurrentPage == null)
				SelectedPage = page;

			UpdateDesignTimeLinks();
		}

		/// <summary>
		/// In Auto mode a Welcome page gets a side bar and no header, and every other page type
		/// gets a header and no side bar; True and False force the choice.
		/// </summary>
		private void UpdatePageAreas() {
			if(CurrentPage == null) {
				showSideBar = false;
				showPageHeader = false;
				return;
			}

			if( CurrentPage.sideBarStyle == AutoBoolean.Auto ) {
				showSideBar = CurrentPage.pageType == WizardPageType.Welcome;
			} else  if( CurrentPage.sideBarStyle == AutoBoolean.True ) {
				showSideBar = true;
			} else {
				showSideBar = false;
			}

			if( CurrentPage.headerStyle == AutoBoolean.Auto ) {
				showPageHeader = CurrentPage.pageType != WizardPageType.Welcome;
			} else  if( CurrentPage.headerStyle == AutoBoolean.True ) {
				showPageHeader = true;
			} else {
				showPageHeader = false;
			}
		}

		/// <summary>
		/// With no current page every button but Finish is enabled. Otherwise Auto enables Help,
		/// Cancel and Finish always, enables Back except on index 0, and enables Next except on the
		/// last index or a Finish-type page.
		/// </summary>
		private void UpdateButtonsEnabled() {
			if(CurrentPage == null) {
				backButtonEnabled = nextButtonEnabled = cancelButtonEnabled = helpButtonEnabled = true;
				finishButtonEnabled = false;
			} else {
				if( CurrentPage.helpEnabledButtonStyle == AutoBoolean.Auto ) {
					helpButtonEnabled = true;
				} else  if( CurrentPage.helpEnabledButtonStyle == AutoBoolean.True ) {
					helpButtonEnabled = true;
				} else {
					helpButtonEnabled = false;
				}

				if( CurrentPage.cancelEnabledButtonStyle == AutoBoolean.Auto ) {
					cancelButtonEnabled = true;
				} else  if( CurrentPage.cancelEnabledButtonStyle == AutoBoolean.True ) {
					cancelButtonEnabled = true;
				} else {
					cancelButtonEnabled = false;
				}

				if( CurrentPage.backEnabledButtonStyle == AutoBoolean.Auto ) {
					backButtonEnabled = !IsOnFirstPage();
				} else  if( CurrentPage.backEnabledButtonStyle == AutoBoolean.True ) {
					backButtonEnabled = true;
				} else {
					backButtonEnabled = false;
				}

				if( CurrentPage.nextEnabledButtonStyle == AutoBoolean.Auto ) {
					nextButtonEnabled = !IsOnLastPage();
				} else  if( CurrentPage.nextEnabledButtonStyle == AutoBoolean.True ) {
					nextButtonEnabled = true;
				} else {
					nextButtonEnabled = false;
				}

				if( CurrentPage.finishEnabledButtonStyle == AutoBoolean.Auto ) {
					finishButtonEnabled = true;
				} else  if( CurrentPage.finishEnabledButtonStyle == AutoBoolean.True ) {
					finishButtonEnabled = true;
				} else {
					finishButtonEnabled = false;
				}
			}

			BackButtonControl.Enabled = backButtonEnabled;
			NextButtonControl.Enabled = nextButtonEnabled;
			HelpButtonControl.Enabled = helpButtonEnabled;
			CancelButtonControl.Enabled = cancelButtonEnabled;
			FinishButtonControl.Enabled = finishButtonEnabled;
		}

		/// <summary>
		/// Each button has a fixed tab slot (Back 0, Next 1, Finish 2, Cancel 3, Help 4); the
		/// counter advances even for hidden buttons, so a hidden button's slot stays unused.
		/// </summary>
		private void UpdateIndices() {
			int visibleIndex = 0;

			if( BackButtonControl.Visible )
				BackButtonControl.TabIndex = visibleIndex;
			visibleIndex++;

			if( NextButtonControl.Visible )
				NextButtonControl.TabIndex = visibleIndex;
			visibleIndex++;

			if( FinishButtonControl.Visible )
				FinishButtonControl.TabIndex = visibleIndex;
			visibleIndex++;

			if( CancelButtonControl.Visible )
				CancelButtonControl.TabIndex = visibleIndex;
			visibleIndex++;

			if( HelpButtonControl.Visible )
				HelpButtonControl.TabIndex = visibleIndex;
			visibleIndex++;
		}

		/// <summary>
		/// Buttons are placed right to left from 10 px inside the right edge, and hidden buttons
		/// take no space. Example at 824 x 424 with all five shown: top = 374 + 11 = 385; Help at
		/// 714, Cancel 604, Finish 494, Next 384, and Back at 282, only 2 px from Next so the pair
		/// sits together.
		/// </summary>
		private void LayOutButtons() {
			int height = 28;
			int width = 100;
			int top = (this.Height-buttonContainerHeight) + ((buttonContainerHeight-height)/2);
			int left = this.Width-10;

			if(showHelpButton) {
				left -= width;
				HelpButtonControl.Bounds = new Rectangle(left, top, width, height);
			}

			if(showCancelButton)  {
				left -= (10+width);
				CancelButtonControl.Bounds = new Rectangle(left, top, width, height);
			}

			if(showFinishButton)  {
				left -= (10+width);
				FinishButtonControl.Bounds = new Rectangle(left, top, width, height);
			}

			if(showNextButton)  {
				left -= (10+width);
				NextButtonControl.Bounds = new Rectangle(left, top, width, height);
			}

			if(showBackButton)  {
				left -= (2+width);
				BackButtonControl.Bounds = new Rectangle(left, top, width, height);
			}

			// The three link labels are laid out left to right with 5 px gaps: x = 5, 66 and 127,
			// each 56 wide.
			width = 56;
			left = 5;
			BackLinkLabel.Bounds = new Rectangle(left, top, width, height);

			left = BackLinkLabel.Bounds.Right + 5;
			NextLinkLabel.Bounds = new Rectangle(left, top, width, height);

			left = NextLinkLabel.Bounds.Right + 5;
			PageLinkLabel.Bounds = new Rectangle(left, top, width, height);
		}
		
		/// <summary>
		/// Used during a page change when DisableButtonsFlag is set; UpdateButtons, run from
		/// LayoutControls, restores the enabled state afterward.
		/// </summary>
		internal void DisableButtons() {
			BackButtonControl.Enabled = false;
			NextButtonControl.Enabled = false;
			CancelButtonControl.Enabled = false;
			FinishButtonControl.Enabled = false;
			HelpButtonControl.Enabled = false;
		}

		[Category("Wizard"), Description("Occurs when the Back button is clicked")]
		public event WizardPageCancelEventHandler BackButtonClick;

		[Category("Wizard"), Description("Occurs when the Next button is clicked")]
		public event WizardPageCancelEventHandler NextButtonClick;

		[Category("Wizard"), Description("Occurs when the Finish button is clicked")]
		public event CancelEventHandler FinishButtonClick;

		[Category("Wizard"), Description("Occurs when the Help button is clicked")]
		public event CancelEventHandler HelpButtonClick;

		[Category("Wizard"), Description("Occurs when the Cancel button is clicked")]
		public event CancelEventHandler CancelButtonClick;

		/// <summary>
		/// Layout is skipped until the window handle exists and while initialization is in
		/// progress; OnLoad and EndInit run it again afterward.
		/// </summary>
		internal void LayoutControls() {
			if(!IsHandleCreated)
				return;

            if (IsInitializing)
                return;

			int width = 0;
			int collapsedHeaderHeight = 0;

			UpdatePageAreas();
			
			// CurrentPage is dereferenced only when the side bar or header is shown, which
			// UpdatePageAreas never allows without a current page.
			width	= showSideBar ? CurrentPage.sideBarWidth : 0;
			collapsedHeaderHeight = showPageHeader ? CurrentPage.headerHeight : 0;

			wizardDefaultButtonsArea = new Rectangle(0, 0, Width, Height - buttonContainerHeight);
			wizardButtonContainerArea = new Rectangle(0, Height - buttonContainerHeight, Width, buttonContainerHeight);

			pageHeaderArea = new Rectangle(0, 0, Width, collapsedHeaderHeight);
			// Example at 824 x 424 with a 60 px header and no side bar: the side bar area is (0,
			// 60, 0, 314) and the page area is (0, 60, 824, 314), since 424 - 50 - 60 = 314.
			pageSideBarArea = new Rectangle(0, collapsedHeaderHeight, width, Height - buttonContainerHeight - collapsedHeaderHeight);
			pageUserAreaClientArea = new Rectangle(width, collapsedHeaderHeight, Width - width, Height - buttonContainerHeight - collapsedHeaderHeight);

            // The current page is sized to fill whatever remains after the header, side bar and
            // button strip.
            if (CurrentPage != null)
				CurrentPage.Bounds = pageUserAreaClientArea;

			UpdateButtons();
			Invalidate();
		}

		/// <summary>
		/// A Finish-type page counts as last wherever it sits in the list. CurrentPage must be
		/// non-null; both callers check that first.
		/// </summary>
		internal bool IsOnLastPage() {
			if(CurrentPage.pageType == WizardPageType.Finish)
				return true;
			else
				return SelectedPageIndex >= PageItems.Count -1;
		}

		internal bool IsOnFirstPage() { return SelectedPageIndex == 0; }

		/// <summary>
		/// The order matters: visibility must be known before LayOutButtons positions only visible
		/// buttons, and UpdateIndices reads the Visible flags.
		/// </summary>
		private void UpdateButtons() {
			UpdateButtonsEnabled();
			UpdateButtonsVisible();
			LayOutButtons();
			UpdateIndices();
		}

		private void UpdateButtonsVisible() {
			if(CurrentPage == null) {
				showBackButton = showNextButton = showCancelButton = showHelpButton = true;
				showFinishButton = AlwaysShowFinishFlag;
			} else {
				if( CurrentPage.helpButtonStyle == AutoBoolean.Auto)
					showHelpButton = true;
				else if( CurrentPage.helpButtonStyle == AutoBoolean.True )
					showHelpButton = true;
				else
					showHelpButton = false;

				if( CurrentPage.cancelButtonStyle == AutoBoolean.Auto)
					showCancelButton = true;
				else if( CurrentPage.cancelButtonStyle == AutoBoolean.True )
					showCancelButton = true;
				else
					showCancelButton = false;

				if( CurrentPage.backButtonStyle == AutoBoolean.Auto)
					showBackButton = true;
				else if( CurrentPage.backButtonStyle == AutoBoolean.True )
					showBackButton = true;
				else
					showBackButton = false;

				// With AlwaysShowFinishFlag set, Auto keeps Next visible even on the last page;
				// otherwise Auto shows Next everywhere except the last page and Finish only there.
				if( CurrentPage.nextButtonStyle == AutoBoolean.Auto)
					showNextButton = AlwaysShowFinishFlag ? true : !IsOnLastPage();
				else if( CurrentPage.nextButtonStyle == AutoBoolean.True )
					showNextButton = true;
				else
					showNextButton = false;

				if( CurrentPage.finishButtonStyle == AutoBoolean.Auto)
					showFinishButton = AlwaysShowFinishFlag ? true : IsOnLastPage();
				else if( CurrentPage.finishButtonStyle == AutoBoolean.True )
					showFinishButton = true;
				else
					showFinishButton = false;
			}
			
			BackButtonControl.Visible = showBackButton;
			NextButtonControl.Visible = showNextButton;
			HelpButtonControl.Visible = showHelpButton;
			CancelButtonControl.Visible = showCancelButton;
			FinishButtonControl.Visible = showFinishButton;
		}

		/// <summary>
		/// Switches the current page. A null page clears history and leaves no page selected. A
		/// page owned by another wizard, or the page already shown, is ignored. The old page's
		/// BeforeHide and the new page's BeforeShow share one args object, so either can cancel
		/// before anything changes.
		/// </summary>
		private void SetPageInternal(WizardPage newPage) {
            // set the mouse pointer to System.Windows.Forms.Cursors.WaitCursor
            if (ShowWaitCursorFlag)
                if (!this.DesignMode)
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			WizardPage oldPage = CurrentPage;

			if(newPage == null) {
				backTrackList.Clear();
				CurrentPage = null;
				LayoutControls();
				return;
			}
			
			if(newPage.appOwner != this) return;
			if(oldPage == newPage) return;

			WizardPageCancelEventArgs wcea = new WizardPageCancelEventArgs(newPage, bypassMethod);
			if(oldPage != null) oldPage.OnBeforeHide(wcea);
			if(wcea.Cancel) return;

			newPage.OnBeforeShow(wcea);
			if(wcea.Cancel) return;

			if (DisableButtonsFlag)
				DisableButtons();

			if(oldPage != null) {
				oldPage.Visible = false;
				oldPage.OnAfterHide(EventArgs.Empty);
				// Back navigation pops the entry that led here; any other method pushes the page
				// being left, so the next history-based Back returns to it.
				if((bypassMethod & WizardNavigationType.NavigateBack) == 0)
					backTrackList.Push(oldPage);
				else if(backTrackList.Count > 0)
					backTrackList.Pop();
			}

			CurrentPage = newPage;
			// Layout runs before the new page is shown so it appears at its final bounds, and this
			// also re-enables the buttons turned off above.
			LayoutControls();

			CurrentPage.Visible = true;
			CurrentPage.OnAfterShow(EventArgs.Empty);
			// Called only after CurrentPage is assigned, because UpdateFormText reads it without a
			// null check.
			UpdateFormText();

			if(DesignMode) {
				SelectPageInDesigner(CurrentPage);
				UpdateDesignTimeLinks();
			}
		}

		/// <summary>
		/// At runtime, a page with non-empty form text replaces the caption of the form hosting the
		/// wizard; empty text leaves the caption as it was.
		/// </summary>
		internal void UpdateFormText() {
		    if(!DesignMode) if(CurrentPage.pageForm != string.Empty) 
					{
						Form f = this.FindForm();
						if(f != null) f.Text = CurrentPage.pageForm;
					}
		}
		
		/// <summary>
		/// Makes the designer's selection follow the shown page so its properties appear in the
		/// property grid.
		/// </summary>
		internal void SelectPageInDesigner(WizardPage page) {
			// design-time -- set new selection
			ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
			if (selectionService != null) 
				selectionService.SetSelectedComponents(new IComponent[] {page}, SelectionTypes.Replace);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), Description("Gets/sets the index of the current wizard page")]
		public int SelectedPageIndex {
			// Returns -1 when no page is current.
			get { 
				if(CurrentPage == null) return -1;
				return PageItems.IndexOf(CurrentPage); 
			}
			set {
				// Out-of-range indexes are ignored rather than raising an error.
				if(value < 0 || value >= PageItems.Count) return;
				SelectedPage = PageItems[value];
			}
		}


		[Browsable(false), Description("Gets/Sets the current wizard page"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public WizardPage SelectedPage {
			get { return CurrentPage; }
			set {
				// Direct selection is tagged as Other, so SetPageInternal records the previous
				// page in history as for forward navigation.
				bypassMethod = WizardNavigationType.Other;
				SetPageInternal(value);
			}
		}

		/// <summary>
		/// Both resize notifications relayout, so the page and button areas follow every size
		/// change.
		/// </summary>
		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			LayoutControls();
		}

		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			LayoutControls();
		}

		internal WizardPage PeekHistoryPage() {
			if(backTrackList.Count == 0) return null;
			return backTrackList.Peek() as WizardPage;
		}

		/// <summary>
		/// Sequential neighbours by position in Pages; null when there is no current page or no
		/// neighbour in that direction.
		/// </summary>
		internal WizardPage GetPreviousPage() {
			if(SelectedPageIndex <= 0) return null;
			return PageItems[SelectedPageIndex-1];
		}

		internal WizardPage GetBackNavigationPage() {
			// The designer always steps sequentially; at runtime the stack-based style looks at
			// the history top without popping, and the pop happens only once SetPageInternal
			// completes the move.
			if(this.DesignMode || backTrackingStyle == WizardPageBackTrackingStyle.Sequential)
				return GetPreviousPage();
			else
				return PeekHistoryPage();
		}

		internal WizardPage GetNextPage() {
			if(SelectedPageIndex >= PageItems.Count - 1) return null;
			return PageItems[SelectedPageIndex+1];
		}

		[Description("Simulates a click of the Back button of the wizard")]
		public void PerformBackButtonClick() {
			bypassMethod = WizardNavigationType.NavigateBackCode;
			InvokeBackClick();
		}

		[Description("Simulates a click of the Next button of the wizard")]
		public void PerformNextButtonClick() {
			bypassMethod = WizardNavigationType.NavigateNextCode;
			InvokeNextClick();
		}

		[Description("Simulates a click of the Finish button of the wizard")]
		public void PerformFinishButtonClick() { InvokeFinishClick(); }

		[Description("Simulates a click of the Help button of the wizard")]
		public void PerformHelpButtonClick() { InvokeHelpClick(); }

		[Description("Simulates a click of the Cancel button of the wizard")]
		public void PerformCancelButtonClick() { InvokeCancelClick(); }

		/// <summary>
		/// The proposed target goes first to BackButtonClick subscribers and then to the page's
		/// hook; either can cancel. SetPageInternal receives wcea.NewPage rather than wpTemp, so
		/// the target held in the args after the handlers run is the one used.
		/// </summary>
		internal void InvokeBackClick() {
			if(CurrentPage == null) return;
			
			WizardPage wpTemp = GetBackNavigationPage();
			WizardPageCancelEventArgs wcea = new WizardPageCancelEventArgs(wpTemp, bypassMethod);

			if(BackButtonClick != null) {
				BackButtonClick(this, wcea);
				if(wcea.Cancel) return;
			}

			CurrentPage.OnBackButtonClick(wcea);

			if(wcea.Cancel) return;
			SetPageInternal(wcea.NewPage);
		}

		/// <summary>
		/// Same sequence as Back, with the next page in list order as the proposed target.
		/// </summary>
		internal void InvokeNextClick() {
			if(CurrentPage == null) return;

			WizardPage wpTemp = GetNextPage();
			WizardPageCancelEventArgs wcea = new WizardPageCancelEventArgs(wpTemp, bypassMethod);

			if(NextButtonClick != null) {
				NextButtonClick(this, wcea);
				if(wcea.Cancel) return;
			}

			CurrentPage.OnNextButtonClick(wcea);

			if(wcea.Cancel) return;
			SetPageInternal(wcea.NewPage);
		}

		/// <summary>
		/// Subscribers run first and then the page; if neither cancels, the hosting form is closed
		/// with DialogResult.OK. Without a hosting form nothing further happens.
		/// </summary>
		internal void InvokeFinishClick() {
			if(CurrentPage == null) return;

			CancelEventArgs cea = new CancelEventArgs();

			if(FinishButtonClick != null)
				FinishButtonClick(this, cea);
			if(cea.Cancel) return;

			CurrentPage.OnFinishButtonClick(cea);
			if(cea.Cancel) return;

			Form f = this.FindForm();
			if(f != null) {
				f.DialogResult = DialogResult.OK;
				f.Close();
			}
		}
	
		/// <summary>
		/// As with Finish, but the hosting form closes with DialogResult.Cancel.
		/// </summary>
		internal void InvokeCancelClick() {
			if(CurrentPage == null) return;

			CancelEventArgs cea = new CancelEventArgs();

			if(CancelButtonClick != null)
				CancelButtonClick(this, cea);
			if(cea.Cancel) return;

			CurrentPage.OnCancelButtonClick(cea);
			if(cea.Cancel) return;

			Form f = this.FindForm();
			if(f != null) {
				f.DialogResult = DialogResult.Cancel;
                f.Close();
			}
		}
	
		/// <summary>
		/// Help only raises the event and the page hook; nothing is closed or navigated.
		/// </summary>
		internal void InvokeHelpClick() {
			if(CurrentPage == null) return;

			CancelEventArgs cea = new CancelEventArgs();

			if(HelpButtonClick != null)
				HelpButtonClick(this, cea);
			if(cea.Cancel) return;

			CurrentPage.OnHelpButtonClick(cea);
		}

		/// <summary>
		/// The UI tag, unlike the Code tag set by PerformBackButtonClick, tells handlers the user
		/// clicked the button.
		/// </summary>
		private void backButton_Click(object sender, EventArgs e) {
			bypassMethod = WizardNavigationType.NavigateBackUI;
			InvokeBackClick();
		}
	
		private void nextButton_Click(object sender, EventArgs e) {
			bypassMethod = WizardNavigationType.NavigateNextUI;
			InvokeNextClick();
		}
	
		private void finishButton_Click(object sender, EventArgs e) {
			InvokeFinishClick();
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			LayoutControls();
		}

		[Description("Gets the Cancel button of the wizard"), Category("Wizard")]
		public Button CancelButton {
			get { return CancelButtonControl; }
		}

		[Category("Wizard"), Description("Gets the Back button of the wizard")]
		public Button BackButton {
			get { return BackButtonControl; }
		}

		[Category("Wizard"), Description("Gets the Next button of the wizard")]
		public Button NextButton {
			get { return NextButtonControl; }
		}

		[Description("Gets the Finish button of the wizard"), Category("Wizard")]
		public Button FinishButton {
			get { return FinishButtonControl; }
		}

		[Description("Gets the Help button of the wizard"), Category("Wizard")]
		public Button HelpButton {
			get { return HelpButtonControl; }
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void AddWelcomePageDesignTime()
        {
            try
            {
                // The whole insertion is one designer transaction so it appears as one undoable
                // step; any exception is shown in a message box instead of propagating.
                IDesignerHost designer = GetService(typeof(IDesignerHost)) as IDesignerHost;
                DesignerTransaction trans = designer.CreateTransaction("Add Wizard Welcome Page");

                WizardPage page = designer.CreateComponent(typeof(WizardPage)) as WizardPage; 
                page.pageType = WizardPageType.Welcome;
                page.BackColor = Color.White;
                int index = PageItems.Add(page);
                SelectedPage = page;

                // The picture box takes the left 200 px of the page, and the labels start 10 px
                // past it at x = 210, each stretching to 10 px from the right edge.
                int left = 200;

				PictureBox pb = designer.CreateComponent(typeof(PictureBox)) as PictureBox; 
				pb.Dock = DockStyle.Left;
                pb.Width = left;
				pb.Image = (Image)BrowserLauncher.GetBitmap("shell64.bmp");
				page.Controls.Add(pb);

                left += 10;

                Label label = designer.CreateComponent(typeof(Label)) as Label; 
                label.Text = "Welcome Title";
                label.BackColor = System.Drawing.Color.Transparent;
                label.Font = new System.Drawing.Font("Verdana", 16);
                label.AutoSize = false;
                label.Bounds = new Rectangle(left, 10, page.Width - left - 10, 80);
                label.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
                page.Controls.Add(label);

                label = designer.CreateComponent(typeof(Label)) as Label; 
                label.Text = "Some text";
                label.BackColor = System.Drawing.Color.Transparent;
                label.AutoSize = false;
                label.Bounds = new Rectangle(left, 90, page.Width - left - 10, 50);
                label.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
                page.Controls.Add(label);

                label = designer.CreateComponent(typeof(Label)) as Label; 
                label.Text = "Press Next to continue.";
                label.BackColor = System.Drawing.Color.Transparent;
                label.AutoSize = false;
                // The closing hint sits in the bottom 25 px of the page and is anchored to the
                // bottom so it follows page resizes.
                label.Bounds = new Rectangle(left, page.Height - 25, page.Width - left - 10, 25);
                label.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
                page.Controls.Add(label);

				ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                selectionService.SetSelectedComponents(new IComponent[] { page }, SelectionTypes.Replace);

				trans.Commit();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\r" + e.StackTrace);
            }

        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void AddInnerPageDesignTime()
        {
            try
            {
                IDesignerHost designer = GetService(typeof(IDesignerHost)) as IDesignerHost;
                DesignerTransaction trans = designer.CreateTransaction("Add Wizard Page");

                // Adds a plain page with default type, selects it both in the wizard and in the
                // designer, then commits.
                WizardPage page = designer.CreateComponent(typeof(WizardPage)) as WizardPage;
                int index = PageItems.Add(page);
                SelectedPage = page;

				ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                selectionService.SetSelectedComponents(new IComponent[] { page }, SelectionTypes.Replace);

                trans.Commit();
            }
            catch (Exception e)
            {
                DialogResult r = MessageBox.Show(e.Message + "\r" + e.StackTrace);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void AddFinishPageDesignTime()
        {
            try
            {
                IDesignerHost designer = GetService(typeof(IDesignerHost)) as IDesignerHost;
                DesignerTransaction trans = designer.CreateTransaction("Add Wizard Finish Page");

                WizardPage page = designer.CreateComponent(typeof(WizardPage)) as WizardPage;
                // Marking the page as Finish makes IsOnLastPage true for it, which in Auto mode
                // hides Next and shows Finish.
                page.pageType = WizardPageType.Finish;
                PageItems.Add(page);
                SelectedPage = page;

				ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                selectionService.SetSelectedComponents(new IComponent[] { page }, SelectionTypes.Replace);

                trans.Commit();
            }
            catch (Exception e)
            {
                DialogResult r = MessageBox.Show(e.Message + "\r" + e.StackTrace);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RemovePageDesignTime()
        {
            WizardPage page = SelectedPage;
            if (page == null)
                return;
            try
            {
                IDesignerHost designer = GetService(typeof(IDesignerHost)) as IDesignerHost;
                DesignerTransaction trans = designer.CreateTransaction("Remove Wizard Page");

                // The page is taken out of the collection before the designer destroys the
                // component, all inside one transaction.
                PageItems.Remove(page);
                designer.DestroyComponent(page);

                trans.Commit();
            }
            catch (Exception e)
            {
                DialogResult r = MessageBox.Show(e.Message + "\r" + e.StackTrace);
            }
        }

        /// <summary>
        /// Used by the Back link label: it checks for a target first and shows a message instead of
        /// navigating when there is none.
        /// </summary>
        internal void TryGoBack() {
			WizardPage prev = GetBackNavigationPage();
			if(prev == null) {
				MessageBox.Show("Back navigation is not possible from the current step.", "Wizard", MessageBoxButtons.OK);
				return;
			}
			PerformBackButtonClick();
        }

        /// <summary>
        /// The check uses the sequential next page, the same target InvokeNextClick proposes.
        /// </summary>
        internal void TryGoNext() {
			WizardPage prev = GetNextPage();
			if(prev == null) {
				DialogResult r = MessageBox.Show("Next navigation is not possible from the current step.", "Wizard", MessageBoxButtons.OK);
				return;
			}
			PerformNextButtonClick();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), Description("Gets/sets the painter which paints the wizard")]
		public IWizardPainter Painter {
			get { return PaintStrategy; }
			// Assigning null restores the classic painter, so PaintStrategy is never null after
			// this setter.
			set {
				if(PaintStrategy != value) {
					PaintStrategy = value;
					if(PaintStrategy == null)
						PaintStrategy = new WizardPainterClassic();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// A page's own painter takes precedence over the wizard-wide one; without a page or page
		/// painter the wizard's is used.
		/// </summary>
		internal IWizardPainter GetActivePainter() {
			if(CurrentPage == null)
				return PaintStrategy;
			
			if(CurrentPage.painter == null)
				return PaintStrategy;

			return CurrentPage.painter;
		}

		/// <summary>
		/// The header and side bar are painted only when their areas have size. The args object is
		/// reused, and its PageSideBarArea is reassigned to the button strip before
		/// PaintButtonContainer, so painters read the strip from that property.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			IWizardPainter wizPainter = GetActivePainter();
			WizardPaintEventArgs we = new WizardPaintEventArgs(e.Graphics, pageHeaderArea, this, CurrentPage);
			if(pageHeaderArea.Height > 0)
				wizPainter.PaintPageHeader(we);

			we.PageSideBarArea = pageSideBarArea;
			if(pageSideBarArea.Width > 0)
				wizPainter.PaintPageSideBar(we);

			we.PageSideBarArea = wizardButtonContainerArea;
			wizPainter.PaintButtonContainer(we);
		}

        [Category("Wizard"), DefaultValue(true), Description("Gets/sets whether a wait cursor is shown between wizard page changes")]
        public bool ShowWaitCursorOnPageChange
        {
            get { return ShowWaitCursorFlag; }
            set { ShowWaitCursorFlag = value; }
        }

        [Category("Wizard"), DefaultValue(true), Description("Gets/sets whether wizard buttons are disabled between page changes")]
        public bool DisableButtonsOnPageChange
        {
            get { return DisableButtonsFlag; }
            set { DisableButtonsFlag = value; }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            InvokeCancelClick();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            InvokeHelpClick();
        }

		/// <summary>
		/// Every button's Paint event is routed here, so the active painter draws over each button
		/// with the button passed in the args.
		/// </summary>
		private void buttons_Paint(object sender, PaintEventArgs e) {
			IWizardPainter wizPainter = GetActivePainter();
			WizardPaintButtonEventArgs we = new WizardPaintButtonEventArgs(e.Graphics, e.ClipRectangle, this, CurrentPage, sender as Button);
			wizPainter.PaintButton(we);
		}

		private void Wizard_Load(object sender, EventArgs e)
		{
		}

		private void nextLink_Click(object sender, EventArgs e)
		{
			TryGoNext();
		}

		private void backLink_Click(object sender, EventArgs e)
		{
			TryGoBack();
		}

		/// <summary>
		/// Hidden from the property grid and from serialization, so the designer does not write out
		/// the child controls through this property.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new System.Windows.Forms.Control.ControlCollection Controls {
			get { return base.Controls; }
		}

		/// <summary>
		/// Overridden only to attach a DefaultValue of Fill that matches InitLocals.
		/// </summary>
		[DefaultValue(DockStyle.Fill)]
		public override DockStyle Dock {
			get { return base.Dock; }
			set { base.Dock = value; }
		}

        #region ISupportInitialize Members

        void ISupportInitialize.BeginInit()
        {
			IsInitializing = true;
        }

        void ISupportInitialize.EndInit()
        {
			// Layout deferred during initialization is performed once all properties are set.
			IsInitializing = false;
			LayoutControls();
        }

        #endregion

        /// <summary>
        /// Shows the page chooser dialog centred horizontally on the bottom edge of the primary
        /// screen's working area. Its chosen index is applied through SelectedPageIndex, which
        /// ignores out-of-range values, and the change service is notified.
        /// </summary>
        internal void ShowPageSelector() {
			WizardHostForm hostForm = new WizardHostForm();
			hostForm.wizard = this;
			Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
			hostForm.SetDesktopBounds((r.Width-hostForm.Width)/2, r.Bottom-hostForm.Height, hostForm.Width, hostForm.Height);
			DialogResult dr = hostForm.ShowDialog();
			SelectedPageIndex = hostForm.SelectedItemIndex;
			hostForm.Dispose();
			NotifyComponentChanged();
		}

		/// <summary>
		/// Raising changing and changed notifications lets the designer see the control as modified
		/// after a page switch made outside the property grid.
		/// </summary>
		internal void NotifyComponentChanged() {
			IComponentChangeService service = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (service != null) {
				service.OnComponentChanging(this, null);
				service.OnComponentChanged(this, null, null, null); 
            }
        }

        private void pageLink_Click(object sender, EventArgs e)
        {
            ShowPageSelector();
        }
        

		private void Wizard_Enter(object sender, EventArgs e)
		{
		}
		
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void MakeLinksVisible() {
            BackLinkLabel.Visible = true;
            NextLinkLabel.Visible = true;
            PageLinkLabel.Visible = true;
        }

        /// <summary>
        /// Hit-tests a point, given in this control's coordinates, against the three link labels'
        /// bounds.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool LinksContain(Point pt) {
            if(BackLinkLabel.Bounds.Contains(pt))
                return true;

            if(NextLinkLabel.Bounds.Contains(pt))
                return true;
            
            return PageLinkLabel.Bounds.Contains(pt);
        }
	}
}
