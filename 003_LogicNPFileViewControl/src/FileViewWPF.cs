/*
 * Wraps a Windows Forms file-list control so it can sit in a WPF window, hosting one FileView
 * instance as the Child of a scrollable Windows Forms host. Nearly every event, property and
 * method forwards straight to that instance, so all state lives in the inner control and nothing
 * is cached here. Construction checks the license, forces the inner window handle to exist and
 * attaches the control as Child. The first folder is chosen only when the WPF Loaded event fires.
 * Drag continuation and keyboard focus arrive on the WPF side and are relayed inward. Static
 * handlers at the end open the about, license, help, samples and ordering entry points.
 */
namespace LogicNP.FileViewControl
{
	using System;
	using System.IO;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.Diagnostics.CodeAnalysis;
	using Licensing;
	using System.Windows.Interop;
    using System.Windows;
	using Size = System.Drawing.Size;
	using Point = System.Drawing.Point;
	using DragAction = System.Windows.DragAction;
	using QueryContinueDragEventArgs = System.Windows.QueryContinueDragEventArgs;

	/// <summary>
	/// LicenseProviderAttribute names the provider that LicenseManager.Validate in the constructor
	/// consults for this type. DefaultEvent makes AfterSelectionChange the event a designer wires
	/// up by default. Deriving from ScrollableWindowsFormsHost means WPF layout, focus and drag
	/// callbacks reach this class first, and it relays them to the hosted control.
	/// </summary>
	[LicenseProviderAttribute(typeof(WelnodorLicenseProvider))]
	[DefaultEvent("AfterSelectionChange"),
	Description("Windows-Explorer like folder/file browsing functionality in your own form!")]
	public class FileViewWPF : ScrollableWindowsFormsHost
	{
		#region Data

        
		/// <summary>
		/// The single hosted control behind every member of this class. It is created by a field
		/// initializer, so it exists before the constructor body runs and the license, host and
		/// handle steps there can use it. It is never replaced, so every handler and setting
		/// applied through this class lands on the same instance.
		/// </summary>
		private FileView fileView = new FileView();

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once per type, before any instance is created.
		/// </summary>
		static FileViewWPF()
		{
            // Makes WPF look up a default style keyed by FileViewWPF itself rather than by the
            // base host type, so a theme style targeting this type is the one applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FileViewWPF), new FrameworkPropertyMetadata(typeof(FileViewWPF)));
		}
		
		/// <summary>
		/// Order matters here. The license is checked first, so if Validate throws, no handle is
		/// created and nothing is hosted. The host back-reference is set before the handle is
		/// forced. Only then does the control become Child, and folder loading waits for Loaded.
		/// </summary>
		public FileViewWPF()
		{
			// LicenseManager.Validate throws a LicenseException when no valid license is granted;
			// otherwise the returned License is handed to the inner control through
			// TryInheritLicense.
			fileView.TryInheritLicense(LicenseManager.Validate(typeof(FileViewWPF), this));

			// Gives the inner control a reference back to this WPF host before its window handle
			// exists.
			fileView.host = this;
			// Reading Control.Handle forces the Windows Forms window to be created now; the
			// returned value itself is never used.
			IntPtr handle = fileView.Handle;			
			
            // Assigning Child is what places the Windows Forms control inside this WPF element.
            this.Child = this.fileView;

            // Loading the first folder is deferred to Loaded, when the element is part of a live
            // visual tree.
            this.Loaded += new RoutedEventHandler(FileViewWPF_Loaded);
		}

        /// <summary>
        /// WPF calls this repeatedly while a drag started from this element is in progress, and
        /// e.Action decides whether the drag continues, drops or is cancelled.
        /// QueryContinueDragEventArgs and DragAction resolve to the WPF types through the aliases
        /// at the top, because Windows Forms has types with the same names. The decision is made
        /// before base.OnQueryContinueDrag runs, and the event is marked handled first.
        /// </summary>
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            // Set below to true when the LeftMouseButton bit is clear in KeyStates, that is, when
            // the left button has been released.
            bool leftMouseButton = false;
            
            // Continue is the default outcome; only the Escape check and the release check below
            // change it.
            e.Action = DragAction.Continue;

            //keyStates
            leftMouseButton = (e.KeyStates & DragDropKeyStates.LeftMouseButton) == 0;

            // Escape takes priority over any button state, so once it is pressed the drag is
            // always cancelled, never dropped.
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
            }
            else if (leftMouseButton)
            {
                // dragmode is read from the inner control. With value 1, a released left button
                // gives Drop. With value 2, the right button's bit must also be clear, so a state
                // with the left button up and the right still held keeps Continue. Any other
                // dragmode value also keeps Continue.
                if ((fileView.dragmode == 1 && ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == 0)) ||
                    (fileView.dragmode == 2 && ((e.KeyStates & DragDropKeyStates.RightMouseButton) == 0)))
                {
                    e.Action = DragAction.Drop;
                }
            }

            e.Handled = true;
            //call original
            base.OnQueryContinueDrag(e);
        }

        /// <summary>
        /// Focus that arrives at the WPF host is passed on to the hosted Windows Forms control so
        /// keystrokes reach it, before the base handler runs.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            fileView.Focus();
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Performs the one-time startup of the list. FireInitialize returns a PIDL or null. With
        /// null, ShowList is called on the inner control; otherwise the PIDL's lpi value goes to
        /// SetCurrentPIDL.
        /// </summary>
        private void FileViewWPF_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes this body run only once. WPF raises Loaded again whenever
            // the element is re-added to a tree, which would otherwise run the initialization
            // again.
            this.Loaded -= new RoutedEventHandler(FileViewWPF_Loaded);
            
            PIDL pidl = this.fileView.FireInitialize();
            if (pidl == null)
                this.fileView.ShowList();
            else
                this.fileView.SetCurrentPIDL(pidl.lpi);
        }

		
        /// <summary>
        /// Returns the same instance that is used as Child, so settings made on it directly change
        /// what is shown without going through these wrapper members.
        /// </summary>
        public Control InnerControl
		{
            get { return this.fileView; }
		}

		#endregion

		#region Public Events

        /// <summary>
        /// Events here have no backing field. Add and remove forward the delegate to the inner
        /// control, so the handler list lives there, and removing a handler needs the same delegate
        /// that was added.
        /// </summary>
        [Description("Occurs after FileView fills itself with items from a new folder")]
        public event AfterFillEventHandler AfterFill
        {
            add
            {
                this.fileView.AfterFill += value;
            }
            remove
            {
                this.fileView.AfterFill -= value;
            }
        }

		[Description("Occurs after an item is added to FileView")]
		public event AfterItemAddEventHandler AfterItemAdd
		{ 
			add 
			{ 
				this.fileView.AfterItemAdd += value; 
			} 
			remove 
			{ 
				this.fileView.AfterItemAdd -= value; 
			} 
		}

		[Description("Occurs after an item's selection state has changed")]
		public event AfterSelectionChangeEventHandler AfterSelectionChange
		{ 
			add 
			{ 
				this.fileView.AfterSelectionChange += value; 
			} 
			remove 
			{ 
				this.fileView.AfterSelectionChange -= value; 
			} 
		}

		[Description("Occurs before the background context menu of a folder is about to be displayed")]
		public event BackgroundRightClickEventHandler BackgroundRightClick
		{ 
			add 
			{ 
				this.fileView.BackgroundRightClick += value; 
			} 
			remove 
			{ 
				this.fileView.BackgroundRightClick -= value; 
			} 
		}

		[Description("Occurs before the column is about to be added")]
		public event BeforeColumnAddEventHandler BeforeColumnAdd
		{ 
			add 
			{ 
				this.fileView.BeforeColumnAdd += value; 
			} 
			remove 
			{ 
				this.fileView.BeforeColumnAdd -= value; 
			} 
		}

		[Description("Occurs before a column is about to be sorted")]
		public event BeforeColumnSortEventHandler BeforeColumnSort
		{ 
			add 
			{ 
				this.fileView.BeforeColumnSort += value; 
			} 
			remove 
			{ 
				this.fileView.BeforeColumnSort -= value; 
			} 
		}

		[Description("Occurs before FileView fills itself with items from a new folder")]
		public event BeforeFillEventHandler BeforeFill
		{ 
			add 
			{ 
				this.fileView.BeforeFill += value; 
			} 
			remove 
			{ 
				this.fileView.BeforeFill -= value; 
			} 
		}

		[Description("Occurs before an item is about to be deleted")]
		public event BeforeItemDeleteEventHandler BeforeItemDelete
		{ 
			add 
			{ 
				this.fileView.BeforeItemDelete += value; 
			} 
			remove 
			{ 
				this.fileView.BeforeItemDelete -= value; 
			} 
		}

		[Description("Occurs before an item's selection state change")]
		public event BeforeSelectionChangeEventHandler BeforeSelectionChange
		{ 
			add 
			{ 
				this.fileView.BeforeSelectionChange += value; 
			} 
			remove 
			{ 
				this.fileView.BeforeSelectionChange -= value; 
			} 
		}

		/// <summary>
		/// Uses the BeforeSelectionChangeEventHandler delegate type, so its handlers have the same
		/// signature as BeforeSelectionChange handlers.
		/// </summary>
		[Description("Occurs before an item's focused state changes")]
		public event BeforeSelectionChangeEventHandler BeforeFocusedItemChange
		{ 
			add 
			{ 
				this.fileView.BeforeFocusedItemChange += value; 
			} 
			remove 
			{ 
				this.fileView.BeforeFocusedItemChange -= value; 
			} 
		}


		[Description("Occurs before an item is renamed")]
		public event BeforeLabelEditEventHandler BeforeLabelEdit
		{
			add
			{
				this.fileView.BeforeLabelEdit += value;
			}
			
			remove
			{
				this.fileView.BeforeLabelEdit -= value;
			}
		}

		[Description("Occurs when a user-defined context menuitem is selected")]
		public event CustomContextMenuItemSelectEventHandler CustomContextMenuItemSelect
		{ 
			add 
			{ 
				this.fileView.CustomContextMenuItemSelect += value; 
			} 
			remove 
			{ 
				this.fileView.CustomContextMenuItemSelect -= value; 
			} 
		}
		
		[Description("Occurs after an item is renamed")]
		public event AfterLabelEditEventHandler AfterLabelEdit
		{
			add
			{
				this.fileView.AfterLabelEdit += value;
			}
			
			remove
			{
				this.fileView.AfterLabelEdit -= value;
			}
		}

		[Description("Occurs before an item is checked")]
		public event ItemCheckingEventHandler ItemChecking
		{ 
			add 
			{ 
				this.fileView.ItemChecking += value; 
			} 
			remove 
			{ 
				this.fileView.ItemChecking -= value; 
			} 
		}
		
		[Description("Occurs when an item is clicked")]
		public event ItemClickEventHandler ItemClick
		{
			add
			{
				this.fileView.ItemClick += value;
			}
			
			remove
			{
				this.fileView.ItemClick -= value;
			}
		}
		
		[Description("Occurs when an item is double-clicked")]
		public event ItemDblClickEventHandler ItemDblClick
		{
			add
			{
				this.fileView.ItemDblClick += value;
			}
			
			remove
			{
				this.fileView.ItemDblClick -= value;
			}
		}
		
		[Description("Occurs when an item is right-clicked")]
		public event ItemRightClickEventHandler ItemRightClick
		{
			add
			{
				this.fileView.ItemRightClick += value;
			}
			
			remove
			{
				this.fileView.ItemRightClick -= value;
			}
		}

		[Description("Occurs when two items shown in FileView should be compared(used for custom sorting)")]
		public event CompareItemsEventHandler CompareItems
		{ 
			add 
			{ 
				this.fileView.CompareItems += value; 
			} 
			remove 
			{ 
				this.fileView.CompareItems -= value; 
			} 
		}
		
		[Description("Occurs when the mouse moves over a  contextmenu item")]
		public event ContextMenuHintEventHandler ContextMenuHint
		{ 
			add 
			{ 
				this.fileView.ContextMenuHint += value; 
			} 
			remove 
			{ 
				this.fileView.ContextMenuHint -= value; 
			} 
		}

		[Description("Occurs when the current folder change")]
		public event CurrentFolderChangedEventHandler CurrentFolderChanged
		{ 
			add 
			{ 
				this.fileView.CurrentFolderChanged += value; 
			} 
			remove 
			{ 
				this.fileView.CurrentFolderChanged -= value; 
			} 
		}
		
		[Description("Occurs before a shell command like Cut,Copy,etc is executed on an item")]
		public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute
		{ 
			add 
			{ 
				this.fileView.BeforeShellCommandExecute += value; 
			} 
			remove 
			{ 
				this.fileView.BeforeShellCommandExecute -= value; 
			} 
		}


		[Description("Occurs before the item infotip is displayed, allowing you to change the default infotip")]
		public event GetInfoTipEventHandler GetInfoTip
		{ 
			add 
			{ 
				this.fileView.GetInfoTip += value; 
			} 
			remove 
			{ 
				this.fileView.GetInfoTip -= value; 
			} 
		}

		
		[Description("Occurs when a dragdrop operation is initiated")]
		public event FileViewDragStartEventHandler FileViewDragStart
		{ 
			add 
			{ 
				this.fileView.FileViewDragStart += value; 
			} 
			remove 
			{ 
				this.fileView.FileViewDragStart -= value; 
			} 
		}
		
		[Description("Occurs when an object is dragged over the control's bounds")]
		public event FileViewDragOverEventHandler FileViewDragOver
		{ 
			add 
			{ 
				this.fileView.FileViewDragOver += value; 
			} 
			remove 
			{ 
				this.fileView.FileViewDragOver -= value; 
			} 
		}
		
		[Description("Occurs when a drag-and-drop operation is completed")]
		public event FileViewDragDropEventHandler FileViewDragDrop
		{ 
			add 
			{ 
				this.fileView.FileViewDragDrop += value; 
			} 
			remove 
			{ 
				this.fileView.FileViewDragDrop -= value; 
			} 
		}
		
		[Description("Occurs before the background or the item context menu is displayed")]
		public event PopupContextMenuEventHandler PopupContextMenu
		{ 
			add 
			{ 
				this.fileView.PopupContextMenu += value; 
			} 
			remove 
			{ 
				this.fileView.PopupContextMenu -= value; 
			} 
		}

		/// <summary>
		/// Unlike the events above, HeaderRightClick and Initialize carry no Description attribute,
		/// so designers show no text for them.
		/// </summary>
		public event HeaderRightClickEventHandler HeaderRightClick
		{ 
			add 
			{ 
				this.fileView.HeaderRightClick += value; 
			} 
			remove 
			{ 
				this.fileView.HeaderRightClick -= value; 
			} 
		}

		public event InitializeEventHandler Initialize
		{ 
			add 
			{ 
				this.fileView.Initialize += value; 
			} 
			remove 
			{ 
				this.fileView.Initialize -= value; 
			} 
		}

		#endregion
		
		#region Public Methods

		/// <summary>
		/// Both AddCustomIcon overloads return the inner control's int result for the icon or
		/// bitmap added to the chosen image list, unchanged.
		/// </summary>
		[Description("Adds a custom icon to the specified imagelist")]
		public int AddCustomIcon(Icon icon, FileViewImageLists imageList)
		{
			return fileView.AddCustomIcon(icon, imageList);
		}

		[Description("Adds a custom bitmap to the specified imagelist")]
		public int AddCustomIcon(Bitmap bitmap, FileViewImageLists imageList)
		{
			return fileView.AddCustomIcon(bitmap, imageList);
		}

		[Description("Sets the icon at the specified index in the specified imagelist as an overlay icon")]
		public int SetOverlayIcon(int iconIndex, FileViewImageLists imageList)
		{
			return fileView.SetOverlayIcon(iconIndex, imageList);
		}

		[Description("Creates a new automatically named file having the specified extension")]
		public bool CreateNewFile(string extension, bool editNow)
		{
			return fileView.CreateNewFile(extension, editNow);
		}

		/// <summary>
		/// EditorBrowsable Never hides SetPIDL from code completion; the object argument is handed
		/// over as it is.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetPIDL(object lpi)
		{
			fileView.SetPIDL(lpi);
		}

		#endregion

		#region ShadowProperties

		/// <summary>
		/// The new modifier hides the inherited BackColor rather than overriding it. Code that
		/// reaches this object through a base-class reference gets the inherited member, not the
		/// inner control's color.
		/// </summary>
		[Description("Gets/Sets the background color of FileView")]
		public new Color  BackColor
		{ 
			get
			{
                return fileView.BackColor;
			}
			
			set
			{
                fileView.BackColor = value;
			}
		}

		/// <summary>
		/// Designers find a Reset method named after a property by reflection and call it when the
		/// user resets that property; this one delegates the reset to the inner control.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetBackColor()
		{
            fileView.ResetBackColor();
		}
		
		/// <summary>
		/// Like BackColor, this hides the inherited member and reads and writes the inner control's
		/// ForeColor instead.
		/// </summary>
		[Description("Gets/Sets the background color of FileView")]
		public new Color  ForeColor
		{ 
			get
			{
                return fileView.ForeColor;
			}
			
			set
			{
                fileView.ForeColor = value;
			}
		}

		/// <summary>
		/// Paired with ForeColor through the same Reset naming convention that ResetBackColor uses.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetForeColor()
		{
            fileView.ResetForeColor();
		}

		#endregion

		#region Public Properties
		
		/// <summary>
		/// A DefaultValue given as a type plus a string is converted when the designer reads it,
		/// here to false. A property still at its default is left out of designer-generated code.
		/// </summary>
		[DefaultValue(typeof(bool), "false")]
		[Description("Gets/Sets whether gridlines are shown in report view")]
		[Category("FileView Properties")]
		public bool  ShowGridLines
		{ 
			get
			{
                return fileView.ShowGridLines;
			}
			
			set
			{
				fileView.ShowGridLines = value;
			}
		}

		[DefaultValue(typeof(bool), "false")]
		[Description("Gets/Sets whether check boxes are shown next to each item")]
		[Category("FileView Properties")]
		public bool  ShowCheckBoxes
		{ 
			get
			{
                return fileView.ShowCheckBoxes;
			}
			
			set
			{
                fileView.ShowCheckBoxes = value;
			}
		}

		[DefaultValue(typeof(bool), "false")]
		[Description("Gets/Sets whether an item can be selected by clicking on any position in its row in report view")]
		[Category("FileView Properties")]
		public bool  FullRowSelect
		{ 
			get
			{
                return fileView.FullRowSelect;
			}
			
			set
			{
                fileView.FullRowSelect = value;
			}
		}

		[DefaultValue(typeof(bool), "false")]
		[Description("Gets/Sets whether an item can be selected by simple hovering the mouse over it")]
		[Category("FileView Properties")]
		public bool  TrackSelect
		{ 
			get
			{
                return fileView.TrackSelect;
			}
			
			set
			{
                fileView.TrackSelect = value;
			}
		}

		[DefaultValue(typeof(bool), "false")]
		[Description("Gets/Sets whether the text of an item under the mouse cursor is underlined")]
		[Category("FileView Properties")]
		public bool  HotTracking
		{ 
			get
			{
                return fileView.HotTracking;
			}
			
			set
			{
                fileView.HotTracking = value;
			}
		}

		/// <summary>
		/// Reads and writes the inner control's dragItemsInPositionalOrder member directly rather
		/// than through a public property. It is hidden from code completion but still listed in
		/// the designer.
		/// </summary>
		[DefaultValue(false)]
		[Category("FileView Properties")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool DragItemsInPositionalOrder
		{ 
			get
			{
                return fileView.dragItemsInPositionalOrder;
			}
			
			set
			{
                fileView.dragItemsInPositionalOrder = value;
			}
		}
		
		/// <summary>
		/// The default string "0" is parsed by the enum converter as whichever ViewStyles member
		/// has the numeric value 0.
		/// </summary>
		[DefaultValue(typeof(ViewStyles), "0"),
		Description("Gets/Sets the current viewstyle(icon,list,report or smallicon) of FileView")]
		[Category("FileView Properties")]
		public ViewStyles ViewStyle
		{ 
			get
			{
				return fileView.ViewStyle;
			}
			
			set
			{
				fileView.ViewStyle = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether double-clicking on a file opens it")]
		[Category("FileView Properties")]
		public bool AllowFileExecution
		{
			get
			{
				return fileView.AllowFileExecution;
			}

			set 
			{
				fileView.AllowFileExecution = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether double-clicking on a folder shows the contents of that folder")]
		[Category("FileView Properties")]
		public bool AllowDiveIntoFolders
		{
			get
			{
				return fileView.AllowDiveIntoFolders;
			}

			set 
			{
				fileView.AllowDiveIntoFolders = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether more than one item can be selected")]
		[Category("FileView Properties")]
		public bool AllowMultipleSelection
		{ 
			get
			{
				return fileView.AllowMultipleSelection;
			}

			set 
			{
				fileView.AllowMultipleSelection = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether shell contextmenus are show when the user right-clicks on items")]
		[Category("FileView Properties")]
		public bool ShowContextMenus
		{
			get
			{
				return fileView.ShowContextMenus;
			}

			set 
			{
				fileView.ShowContextMenus = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether special(virtual) folders like Control Panel are shown")]
		[Category("FileView Properties")]
		public bool ShowSpecialFolders
		{
			get
			{
				return fileView.ShowSpecialFolders;
			}

			set 
			{
				fileView.ShowSpecialFolders = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether hidden items are shown by FileView")]
		[Category("FileView Properties")]
		public bool ShowHiddenItems
		{
			get
			{
				return fileView.ShowHiddenItems;
			}

			set 
			{
				fileView.ShowHiddenItems = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether folders are shown by FileView")]
		[Category("FileView Properties")]
		public bool ShowFolders
		{
			get
			{
				return fileView.ShowFolders;
			}

			set 
			{
				fileView.ShowFolders = value;
			}
		}

		/// <summary>
		/// Browsable false together with Hidden serialization keeps runtime-only values like this
		/// count out of the property grid and out of generated code.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Returns the number of items in FileView")]
		public int ItemCount
		{
			get
			{
				return fileView.ItemCount;
			}
		}
		
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Returns the number of selected items in FileView")]
		public int SelectedCount
		{
			get
			{
				return fileView.SelectedCount;
			}
		}

		/// <summary>
		/// Hidden from serialization, so the designer never stores a folder through this property.
		/// Reads and writes at run time go straight to the inner control's CurrentFolder.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Gets/Sets the full path of the folder which FileView is currently displaying")]
		public string CurrentFolder
		{
			get { return fileView.CurrentFolder;} 
			set { fileView.CurrentFolder = value; }
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether changes made to the shell's namespace are automatically reflected in FileView")]
		[Category("FileView Properties")]
		public bool AutoUpdate
		{
			get
			{
				return fileView.AutoUpdate;
			}

			set 
			{
				fileView.AutoUpdate = value;
			}
		}

		[DefaultValue(typeof(bool), "false"),
		Description("Gets/Sets whether scroll bars are drawn using a flat style")]
		[Category("FileView Properties")]
		public bool FlatScrollBar
		{
			get
			{
				return fileView.FlatScrollBar;
			}

			set 
			{
				fileView.FlatScrollBar = value;
			}
		}

		/// <summary>
		/// Neither CurrentPIDL nor CurrentFolder is cached here, so each read reflects the inner
		/// control at that moment.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Specifies the fully qualified PIDL of the folder which FileView is currently displaying")]
		public PIDL CurrentPIDL
		{
			get { return fileView.CurrentPIDL; } 
			set { fileView.CurrentPIDL = value; }
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether standard keystrokes like Ctrl-X,Ctrl-C,etc are handled by FileView like Windows Explorer")]
		[Category("FileView Properties")]
		public bool DefaultKeyHandling
		{
			get
			{
				return fileView.DefaultKeyHandling;
			}

			set 
			{
				fileView.DefaultKeyHandling = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether items can be renamed")]
		[Category("FileView Properties")]
		public bool AllowItemRenaming
		{
			get
			{
				return fileView.AllowItemRenaming;
			}

			set 
			{
				fileView.AllowItemRenaming = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether a infotip is shown for an item when the mouse is over it")]
		[Category("FileView Properties")]
		public bool ShowInfoTips
		{
			get
			{
				return fileView.ShowInfoTips;
			}

			set 
			{
				fileView.ShowInfoTips = value;
			}
		}

		/// <summary>
		/// The designer treats "*.*" as the unchanged value; the inner control interprets the
		/// pattern string itself.
		/// </summary>
		[DefaultValue("*.*"),
		Description("Gets/Sets the currently applied pattern used for filtering files")]
		[Category("FileView Properties")]
		public string FilePattern
		{
			get
			{
				return fileView.FilePattern;
			}

			set 
			{
				fileView.FilePattern = value;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether drag-drop operations are allowed")]
		[Category("FileView Properties")]
		public bool AllowDragDrop
		{
			get
			{
				return fileView.AllowDragDrop;
			}

			set 
			{
				fileView.AllowDragDrop = value;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Gets the number of columns in FileView")]
		public int ColumnCount
		{
			get
			{
				return fileView.ColumnCount;
			}
		}

		/// <summary>
		/// "2" is converted to the BorderStyles member whose value is 2. With no Category, the
		/// designer files this property under its default group.
		/// </summary>
		[DefaultValue(typeof(BorderStyles), "2"),
		Description("Gets/Sets the borderstyle for FileView Control")]
		public BorderStyles BorderStyle
		{
			get
			{
				return fileView.BorderStyle;
			}

			set 
			{
				fileView.BorderStyle = value;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Returns the displayname of the current folder")]
		public string CurrentFolderDisplayName
		{
			get
			{
				return fileView.CurrentFolderDisplayName;
			}
		}

		[DefaultValue(typeof(bool), "true"),
		Description("Gets/Sets whether the background menu is shown when the user right-clicks on the background")]
		[Category("FileView Properties")]
		public bool ShowBackgroundMenu
		{
			get
			{
				return fileView.ShowBackgroundMenu;
			}

			set 
			{
				fileView.ShowBackgroundMenu = value;
			}
		}

		[DefaultValue(typeof(HeaderSortArrowImageStyles), "Default"),
		Description("Gets/Sets whether the sort arrow image is shown in column headers in report view")]
		[Category("FileView Properties")]
		public HeaderSortArrowImageStyles HeaderSortArrowImageStyle
		{
			get
			{
				return fileView.HeaderSortArrowImageStyle;
			}

			set 
			{
				fileView.HeaderSortArrowImageStyle = value;
			}
		}

		/// <summary>
		/// Hidden from both the property grid and generated code, so drag-drop settings can only be
		/// applied in code at run time.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Gets/Sets which types of drag-drop operations are allowed")]
		public DragDropSettings DragDropSetting
		{
			get
			{
				return fileView.DragDropSetting;
			}

			set 
			{
				fileView.DragDropSetting = value;
			}
		}

		/// <summary>
		/// Kept out of the grid and hidden from code completion, but still readable and writable
		/// from code.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PIDL StartingPIDL
		{
			get
			{
				return fileView.StartingPIDL;
			}

			set 
			{
				fileView.StartingPIDL = value;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Utilities Utilities
		{
			get
			{
				return fileView.Utilities;
			}
		}

		[DefaultValue(typeof(bool), "false"),
		Description("Gets/Sets whether column header dragdrop reordering is allowed in report view")]
		[Category("FileView Properties")]
		public bool AllowColumnHeaderDragdrop
		{
			get
			{
				return fileView.AllowColumnHeaderDragdrop;
			}

			set 
			{
				fileView.AllowColumnHeaderDragdrop = value;
			}
		}

		[Description("Gets the first selected item in FileView")]
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ListItem FirstSelectedItem
		{
			get
			{
				return fileView.FirstSelectedItem;
			}
		}

		/// <summary>
		/// Each read calls the inner control's NextSelectedItem again. Any sequence it produces
		/// depends on state kept there, not here.
		/// </summary>
		[Description("Gets the next selected item in FileView")]
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ListItem NextSelectedItem
		{
			get
			{
				return fileView.NextSelectedItem;
			}
		}

		public IEnumerable CheckedItems
		{
			get
			{
				return fileView.CheckedItems;
			}
		}

		[Description("Gets the focused item in FileView")]
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ListItem FocusedItem
		{
			get
			{
				return fileView.FocusedItem;
			}
		}

		[Description("Gets/Sets whether system UI dialogs are shown or supressed")]
		[DefaultValue(typeof(bool), "true")]
		[Category("FileView Properties")]
		public bool ShowUIDialogs
		{
			get
			{
				return fileView.ShowUIDialogs;
			}

			set 
			{
				fileView.ShowUIDialogs = value;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public StringResourceManager StringResources
		{
			get
			{
				return fileView.StringResources;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable Items
		{
			get
			{
				return fileView.Items;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable SelectedItems
		{
			get
			{
				return fileView.SelectedItems;
			}
		}

		[Description("Gets/Sets whether items are automatically sorted in FileView")]
		[Category("FileView Properties")]
		[DefaultValue(typeof(bool), "true")]
		public bool AutoSort
		{
			get
			{
				return fileView.AutoSort;
			}

			set 
			{
				fileView.AutoSort = value;
			}
		}

		/// <summary>
		/// DefaultValue(true) in this direct form has the same effect for the designer as the
		/// typeof(bool), "true" form used elsewhere.
		/// </summary>
		[Description("Gets/Sets whether items can be reordered by drag-dropping.")]
		[DefaultValue(true)]
		[Category("FileView Properties")]
		public bool AllowDragDropItemOrdering
		{
			get
			{
				return fileView.AllowDragDropItemOrdering;
			}

			set 
			{
				fileView.AllowDragDropItemOrdering = value;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable PositionalItems
		{
			get
			{
				return fileView.PositionalItems;
			}
		}

		[Category("FileView Properties")]
		[DefaultValue(typeof(bool), "true")]
		[Description("Gets/Sets whether Vista-style look is enabled when running on Vista or higher.")]
		public bool EnableVistaTheme
		{
			get
			{
				return fileView.EnableVistaTheme;
			}

			set 
			{
				fileView.EnableVistaTheme = value;
			}
		}

		#endregion


        #region Public Methods
        #region Column functions
        /// <summary>
        /// Each column method passes both columnName and columnIndex unchanged to the inner
        /// control, and that control decides which of the two identifies the column.
        /// </summary>
        [Description("Gets the name of a column in details mode")]
		public string GetColumnName(string columnName, int columnIndex)
		{
			return fileView.GetColumnName(columnName, columnIndex);
		}

		[Description("Sets the name of a column in details mode")]
		public void SetColumnName(string columnName, int columnIndex, string newName)
		{
			fileView.SetColumnName(columnName, columnIndex, newName);
		}

		[Description("Gets the text justification style of a column in details mode")]
		public ColumnTextJustificationStyles GetColumnTextJustification(string columnName, int columnIndex)
		{
			return fileView.GetColumnTextJustification(columnName, columnIndex);
		}

		[Description("Sets the text justification style of a column in details mode")]
		public void SetColumnTextJustification(string columnName, int columnIndex, ColumnTextJustificationStyles justification)
		{
			fileView.SetColumnTextJustification(columnName, columnIndex, justification);
		}

		[Description("Gets the width of a column in details mode")]
		public int GetColumnWidth(string columnName, int columnIndex)
		{
			return fileView.GetColumnWidth(columnName, columnIndex);
		}

		[Description("Sets the width of a column in details mode")]
		public void SetColumnWidth(string columnName, int columnIndex, int width)
		{
			fileView.SetColumnWidth(columnName, columnIndex, width);
		}

        [Description("Gets/Sets whether column headers act like buttons.")]
        [DefaultValue(typeof(bool), "true")]
        [Category("FileView Properties")]
        public bool ColumnHeadersClickable
        {
            get
            {
                return fileView.ColumnHeadersClickable;
            }

            set
            {
                fileView.ColumnHeadersClickable = value;
            }
        }

        [DefaultValue(typeof(bool), "true"),
        Description("Gets/Sets whether the sorted column is shown shaded (only applies when themes are enabled)")]
        [Category("FileView Properties")]
        public bool ShowSortColumnShaded
        {
            get
            {
                return fileView.ShowSortColumnShaded;
            }

            set
            {
                fileView.ShowSortColumnShaded = value;
            }
        }

        [DefaultValue(typeof(bool), "false"),
        Description("Gets/Sets whether column headers are hidden in Details View")]
        [Category("FileView Properties")]
        public bool HideColumnHeaders
        {
            get
            {
                return fileView.HideColumnHeaders;
            }

            set
            {
                fileView.HideColumnHeaders = value;
            }
        }

        [Description("Gets/Sets whether icons are displayed for columns(sub-items).")]
        [DefaultValue(false)]
        [Category("FileView Properties")]
        public bool EnableColumnIcons
        {
            get
            {
                return fileView.EnableColumnIcons;
            }

            set
            {
                fileView.EnableColumnIcons = value;
            }
        }

        /// <summary>
        /// GetColumnDisplayIndex and SetColumnDisplayIndex return the inner control's results
        /// unchanged. The setter reports its outcome as a bool.
        /// </summary>
        public int GetColumnDisplayIndex(string columnName, int columnIndex)
        {
            return fileView.GetColumnDisplayIndex(columnName, columnIndex);
        }

        public bool SetColumnDisplayIndex(string columnName, int columnIndex, int displayIndex)
        {
            return fileView.SetColumnDisplayIndex(columnName, columnIndex, displayIndex);
        }

        /// <summary>
        /// guid and pid are passed by ref, so callers must supply initialized variables, which the
        /// inner control may overwrite. GetColumnIndexFromColumndID below takes a guid and pid pair
        /// back to an int.
        /// </summary>
        public bool GetColumndIDFromColumn(string columnName, int columnIndex, ref Guid guid, ref int pid)
        {
            return fileView.GetColumndIDFromColumn(columnName, columnIndex, ref guid, ref pid);
        }

        public int GetColumnIndexFromColumndID(Guid fmtid, int pid)
        {
            return fileView.GetColumnIndexFromColumndID(fmtid, pid);
        }

        /// <summary>
        /// AddCustomColumn and DeleteCustomColumn return the inner control's int unchanged.
        /// Deletion identifies a custom column by name only.
        /// </summary>
        [Description("Adds user-defined columns to the FileView")]
		public int AddCustomColumn(string name, ColumnTextJustificationStyles justification, int width)
		{
			return fileView.AddCustomColumn(name, justification, width);
		}
		
		[Description("Deletes user-defined columns from FileView")]
		public int DeleteCustomColumn(string name)
		{
			return fileView.DeleteCustomColumn(name);
		}

        /// <summary>
        /// sortOrder is forwarded together with the column. GetSortColumnIndex and GetSortOrder
        /// read back the sort state held by the inner control.
        /// </summary>
        [Description("Sorts items by the specified column(Name,Size,etc)")]
        public bool SortByColumn(string columnName, int columnIndex, SortOrders sortOrder)
        {
            return fileView.SortByColumn(columnName, columnIndex, sortOrder);
        }

        [Description("Gets the index of the column by which items in FileView are sorted.")]
        public int GetSortColumnIndex()
        {
            return fileView.GetSortColumnIndex();
        }

        [Description("Gets whether items in FileView are sorted in ascending or descending order.")]
        public SortOrders GetSortOrder()
        {
            return fileView.GetSortOrder();
        }
        #endregion


        #region General functions
        /// <summary>
        /// BeginUpdate and EndUpdate forward straight through with no counting here, so any pairing
        /// or nesting rules are those of the inner control. EndUpdate passes its invalidate flag on
        /// unchanged.
        /// </summary>
        public void BeginUpdate()
        {
            fileView.BeginUpdate();
        }

        public void EndUpdate(bool invalidate)
        {
            fileView.EndUpdate(invalidate);
        }

        public void RefreshViewFast()
        {
            fileView.RefreshViewFast();
        }

        [Description("Causes FileView to reload items in the current folder")]
        public void RefreshView()
        {
            fileView.RefreshView();
        }

        /// <summary>
        /// bitmapPath is passed as a string, and both loading the image and the bool returned come
        /// from the inner control.
        /// </summary>
        [Description("Sets the background image to display in FileView")]
        public bool SetBackgroundImage(string bitmapPath, bool tile)
        {
            return fileView.SetBackgroundImage(bitmapPath, tile);
        }

        #endregion

        #region Item functions
        public Icon GetImageListIcon(int index)
        {
            return fileView.GetImageListIcon(index);
        }

        /// <summary>
        /// Size here is System.Drawing.Size through the alias at the top, because System.Windows
        /// also declares a Size type.
        /// </summary>
        public Size GetImageListIconSize(FileViewImageLists imageList)
        {
            return fileView.GetImageListIconSize(imageList);
        }

        /// <summary>
        /// The three overloads forward to the matching inner overloads. The shortest one takes no
        /// ignoreCase argument, so its case handling is whatever the inner one-argument overload
        /// uses.
        /// </summary>
        [Description("Returns an item with the specified displayName")]
        public ListItem GetItemFromName(string itemName)
        {
            return fileView.GetItemFromName(itemName);
        }

        [Description("Returns an item with the specified displayName")]
        public ListItem GetItemFromName(string itemName, bool ignoreCase)
        {
            return fileView.GetItemFromName(itemName, ignoreCase);
        }

        [Description("Returns an item with the specified displayName")]
        public ListItem GetItemFromName(string itemName, DisplayNameFlags flags, bool ignoreCase)
        {
            return fileView.GetItemFromName(itemName, flags, ignoreCase);
        }

        [Description("Returns the item at the specified index")]
		public ListItem GetListItem(int index)
		{
			return fileView.GetListItem(index);
		}

        /// <summary>
        /// htInfo is passed by ref so the inner control can fill in hit details alongside the
        /// returned item. x and y are forwarded exactly as given.
        /// </summary>
        [Description("Returns the item under the specified coordinates")]
        public ListItem HitTest(ref HitTestInformation htInfo, int x, int y)
        {
            return fileView.HitTest(ref htInfo, x, y);
        }

        [Description("Checks or unchecks all items in FileView")]
        public void CheckItems(CheckTypes checkType)
        {
            fileView.CheckItems(checkType);
        }

        /// <summary>
        /// selectType is forwarded as it is, in the same way that CheckItems above forwards
        /// checkType.
        /// </summary>
        [Description("Checks or unchecks all items in FileView")]
        public void SelectItems(SelectTypes selectType)
        {
            fileView.SelectItems(selectType);
        }

        /// <summary>
        /// CreateNewFolder leaves naming to the inner control and forwards editNow, while
        /// CreateNewFolderFromName supplies the name. Both return the inner control's bool.
        /// </summary>
        [Description("Creates a new folder in the current folder")]
        public bool CreateNewFolder(bool editNow)
        {
            return fileView.CreateNewFolder(editNow);
        }

        [Description("Creates a new folder in the current folder with the specified name")]
        public bool CreateNewFolderFromName(string folderName)
        {
            return fileView.CreateNewFolderFromName(folderName);
        }

        /// <summary>
        /// Returns the ListItem that the inner control creates for the given display name and icon
        /// index.
        /// </summary>
        [Description("Adds a custom item to FileView")]
        public ListItem AddCustomItem(string displayName, int iconIndex)
        {
            return fileView.AddCustomItem(displayName, iconIndex);
        }

        public void DeleteAllItems()
        {
            fileView.DeleteAllItems();
        }
        #endregion


        #region File functions

        /// <summary>
        /// None of the navigation calls below return a result. Read CurrentFolder or CurrentPIDL
        /// afterwards to see where the inner control now stands.
        /// </summary>
        [Description("Browses the contents of the parent folder of the current folder")]
        public void GoUp()
        {
            fileView.GoUp();
        }

        [Description("Allows the user to select a folder which FileView will browse")]
        public void SelectCurrentFolder()
        {
            fileView.SelectCurrentFolder();
        }

        [Description("Causes FileView to display the contents of one of the many special folders defined by Windows")]
        public void SetToSpecialFolder(SpecialFolders folder)
        {
            fileView.SetToSpecialFolder(folder);
        }

        [Description("Causes FileView to display the contents of the Desktop")]
        public void ResetToDesktop()
        {
            fileView.ResetToDesktop();
        }

        [Description("Resets FileView to display the starting folder set at design-time")]
        public void ResetToStartingFolder()
        {
            fileView.ResetToStartingFolder();
        }

        /// <summary>
        /// ExecuteCmdForFolder applies the ShellCommands value to the current folder, and
        /// ExecuteCmdForAllSelected applies it to the selected items.
        /// </summary>
        [Description("Executes a shell command on the current folder")]
        public void ExecuteCmdForFolder(ShellCommands cmd)
        {
            fileView.ExecuteCmdForFolder(cmd);
        }

        [Description("Executes a shell command on all selected items")]
        public void ExecuteCmdForAllSelected(ShellCommands cmd)
        {
            fileView.ExecuteCmdForAllSelected(cmd);
        }

        [Description("Sets the the spacing between items in icon and thumbnail mode")]
        public void SetIconSpacing(Size spacing)
        {
            fileView.SetIconSpacing(spacing);
        }
        #endregion

        #region UI functions
        /// <summary>
        /// The strip bitmap, checkBoxWidth and transparent color are forwarded unchanged; the inner
        /// control decides how the strip is divided.
        /// </summary>
        [Description("Allows custom bitmaps to be used as the bitmap for check boxes.")]
        public void SetCheckBoxBitmaps(Bitmap checkBoxStrip, int checkBoxWidth, Color transparentColor)
        {
            fileView.SetCheckBoxBitmaps(checkBoxStrip, checkBoxWidth, transparentColor);
        }

        /// <summary>
        /// pt is a System.Drawing.Point through the alias at the top, not a WPF point.
        /// </summary>
        [Description("Displays the background menu for the current folder")]
        public void DisplayBackgroundMenu(Point pt)
        {
            fileView.DisplayBackgroundMenu(pt);
        }

        /// <summary>
        /// items is taken as an array, so callers gather the ListItems, for example from
        /// SelectedItems, before calling.
        /// </summary>
        [Description("Displays the shell context menu for the specified items")]
        public void DisplayShellMenuForItems(ListItem[] items, Point pt)
        {
            fileView.DisplayShellMenuForItems(items, pt);
        }

        [Description("Gets/Sets whether zip files are allowed to behave as folders on Windows XP")]
        [DefaultValue(typeof(bool), "false")]
        [Category("FileView Properties")]
        public bool AllowZipFolders
        {
            get
            {
                return fileView.AllowZipFolders;
            }

            set
            {
                fileView.AllowZipFolders = value;
            }
        }

        [Description("Gets/Sets whether the selected items remains highlighted even when FileView has lost the focus.")]
        [DefaultValue(typeof(bool), "false")]
        [Category("FileView Properties")]
        public bool HideSelection
        {
            get
            {
                return fileView.HideSelection;
            }

            set
            {
                fileView.HideSelection = value;
            }
        }

        [Description("Gets/Sets whether GroupView is enabled.")]
        [DefaultValue(typeof(bool), "false")]
        [Category("FileView Properties")]
        [Browsable(false)]
        public bool EnableGroupView
        {
            get
            {
                return fileView.EnableGroupView;
            }

            set
            {
                fileView.EnableGroupView = value;
            }
        }

        /// <summary>
        /// Without a DefaultValue and with Hidden serialization and Browsable false, this property
        /// can only be set from code.
        /// </summary>
        [Description("Gets/Sets the size of thumbnails in Thumbnail view.")]
        [Category("FileView Properties")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size ThumbnailSize
        {
            get
            {
                return fileView.ThumbnailSize;
            }

            set
            {
                fileView.ThumbnailSize = value;
            }
        }

        /// <summary>
        /// Returns the inner control's summary of check states as an AllItemsCheckState value.
        /// </summary>
        public AllItemsCheckState GetAllItemsCheckState()
        {
            return fileView.GetAllItemsCheckState();
        }

		/// <summary>
		/// "Auto" is parsed by the enum converter into the AutoBoolean member with that name.
		/// </summary>
		[DefaultValue(typeof(AutoBoolean), "Auto"),
		Description("Gets/Sets whether selected items are drawn with a border")]
		[Category("FileView Properties")]
		public AutoBoolean SelectedItemHasBorder
		{
			get
			{
				return fileView.SelectedItemHasBorder;
			}

			set 
			{
				fileView.SelectedItemHasBorder = value;
			}
		}

        [Description("Gets/Sets the underlining style of items")]
        [DefaultValue(typeof(ItemUnderliningStyle), "NoUnderlines")]
        [Category("FileView Properties")]
        public ItemUnderliningStyle ItemUnderliningStyle
        {
            get
            {
                return fileView.ItemUnderliningStyle;
            }

            set
            {
                fileView.ItemUnderliningStyle = value;
            }
        }

        [Description("Gets/Sets the activation style of items")]
        [DefaultValue(typeof(ItemActivationStyle), "NoActivation")]
        [Category("FileView Properties")]
        public ItemActivationStyle ItemActivationStyle
        {
            get
            {
                return fileView.ItemActivationStyle;
            }

            set
            {
                fileView.ItemActivationStyle = value;
            }
        }

        [Description("Gets/Sets the direction in which icons are arranged.")]
        [DefaultValue(typeof(IconArrangement), "TopToBottom")]
        [Category("FileView Properties")]
        public IconArrangement IconArrangement
        {
            get
            {
                return fileView.IconArrangement;
            }

            set
            {
                fileView.IconArrangement = value;
            }
        } 

        /// <summary>
        /// No Category is given, so designers file DrawMode in the default group. Its default is
        /// the Normal member.
        /// </summary>
        [DefaultValue(typeof(FileViewDrawMode), "Normal")]
        public FileViewDrawMode DrawMode
        {
            get
            {
                return fileView.DrawMode;
            }

            set
            {
                fileView.DrawMode = value;
            }
        }
        #endregion

        #region Custom draw events
        /// <summary>
        /// GetItemThumbnail and DrawItem forward like the other events, and their handlers are
        /// stored on the inner control.
        /// </summary>
        public event GetItemThumbnailEventHandler GetItemThumbnail
        {
            add
            {
                this.fileView.GetItemThumbnail += value;
            }

            remove
            {
                this.fileView.GetItemThumbnail -= value;
            }
        }

        public event DrawItemEventHandler DrawItem
        {
            add
            {
                this.fileView.DrawItem += value;
            }

            remove
            {
                this.fileView.DrawItem -= value;
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// Show about information
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnAbout(object sender, EventArgs e)
        {
            // Static, with the (object, EventArgs) signature, so it can be attached directly to
            // any EventHandler such as a menu item or designer verb. It opens an about box with
            // fixed text.
            AboutDlg aboutDlg = new AboutDlg("FileView Control allows you to add a Windows-Explorer-like listview to your application, showing all the files and folders in the system exactly as Windows Explorer does. It mimics all aspects of the filelist used by Windows Explorer, right from Thumbnail, Details and GroupView, displaytexts, icons and overlayicons to contextmenus, dragdrop, AutoUpdate, infotips, renaming, virtual folders and much more.");
            // ShowDialog shows the box modally and blocks until it is closed.
            aboutDlg.ShowDialog();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnRegister(object sender, EventArgs e) 
        {
            // Shows the license activation dialog modally. The static method touches no
            // FileViewWPF instance.
            LicenseActivator lic = new LicenseActivator();	
            lic.ShowDialog();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnContact(object sender, EventArgs e) 
        {
            // Opens a fixed support address through Helper.OpenURL.
            Helper.OpenURL("http://www.vendor.example/support.htm");	
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnOpenHelp(object sender, EventArgs e) 
        {
            // When the install directory is unknown, meaning null or empty, the method returns
            // without opening anything.
            string strProgPath = Helper.GetInstallDir();
            if (strProgPath == null || strProgPath == String.Empty)
            {
                return;
            }
    						
            // Path.Combine appends the help file name to the install directory, adding a separator
            // only when the directory lacks one.
            strProgPath = System.IO.Path.Combine(strProgPath, "LogicNP.Fileview.WPF.chm");
            // ShellExecute hands the path to the shell, which opens it with the program associated
            // with its type.
            Helper.ShellExecute(strProgPath);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnOpenSamples(object sender, EventArgs e) 
        {
            // Uses the same install-directory lookup as OnOpenHelp, and a null or empty result
            // ends the method silently.
            string strProgPath = Helper.GetInstallDir();
            if (strProgPath == null || strProgPath == String.Empty)
            {
                return;
            }
    						
            // The Samples subfolder path is built the same way and handed to the shell as it is.
            strProgPath = System.IO.Path.Combine(strProgPath, "Samples");
            Helper.ShellExecute(strProgPath);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnViewOrderInfo(object sender, EventArgs e) 
        {
            // Opens the fixed ordering page through Helper.OpenURL.
            Helper.OpenURL("http://www.vendor.example/megapack/order_wpf.htm");
        }
	}
}
