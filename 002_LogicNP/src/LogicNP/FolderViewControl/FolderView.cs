/*
 * Holds the state, construction, public event plumbing, disposal and native window setup of the
 * folder tree control. The constructor fills in defaults, validates the license, and gets the
 * shell allocator and desktop folder before any window exists. Each public event keeps its
 * subscribers in its own private delegate field, through accessors that lock the instance. Setting
 * RightToLeftLayout recreates the window handle, which makes Windows Forms read CreateParams again
 * and apply the border and right-to-left styles chosen there. Dispose lets the base control
 * release the window first, then releases the license.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;
using App.Interop;

namespace LogicNP.FolderViewControl 
{
	/// <summary>
	/// The FolderView control is a folder/file tree browser that enables 
	/// creating custom Explorer-like applications. 
	/// </summary>
	[
	Designer("LogicNP.FolderViewControl.Design.FolderViewDesigner, LogicNP.FolderView.Design"),
	Description("Windows-Explorer like folder/file browsing functionality in your own form!"),
	DefaultEvent("AfterSelect"),
	LicenseProvider(typeof(FolderViewLicenseProvider))
	]
	public partial class FolderView : System.Windows.Forms.Control
	{
		/// <summary>
		/// Static, so a single value is shared by every FolderView in the process rather than one
		/// per control.
		/// </summary>
		internal static string fallbackPath = null;

		#region Declarations
		// Member variables

		// General
		internal Hashtable nodeHandles		  = new Hashtable(10);

		/// <summary>
		/// Starts true, so the control is treated as needing layout until something clears this
		/// flag.
		/// </summary>
		private bool isLayoutPending		  = true;
		/// <summary>
		/// Field initializers like these run before the constructor body, so both values exist
		/// before any constructor line executes.
		/// </summary>
		internal StringResourceManager stringResources = new StringResourceManager();
		internal string cachedLookupText      = PackedStringTable.ReadPackedString(3334);
		private ArrayList comReferences       = new ArrayList();

		private bool          isMouseDown     = false;
		private IntPtr        hostWindowHandle = IntPtr.Zero;

		private bool isResizing = false;
		private int minimumWidth = int.MaxValue;
		private bool isHovering = false;

		/// <summary>
		/// The literal 0xff000000 is 4278190080 as an unsigned value, which is above int.MaxValue
		/// (2147483647), so unchecked is needed to store it; the bits are kept and the int reads as
		/// -16777216, with the top byte set and the low three bytes zero.
		/// </summary>
		private int backgroundFlags = unchecked((int) 0xff000000);
		/// <summary>
		/// -1 is the starting value, outside the zero-based range a real index would have.
		/// </summary>
		internal int focusedIndex = -1;

		internal bool SilentNavigation = true;
		internal bool isCustomDraw = false;

		private bool hasInstance = false;
		private bool checkCompleted = false;

		private int layoutMode;

		private System.Windows.Forms.Control fileViewControl = null;
		private System.Windows.Forms.Control linkControl = null;
		private System.Reflection.MethodInfo fileViewMethod = null;
		private System.Reflection.MethodInfo fallbackMethod = null;

		private const int DefaultPadding = 10;
		/// <summary>
		/// Equals short.MaxValue, the largest value a signed 16-bit field can hold.
		/// </summary>
		private const int MaxShortValue = 32767;
		internal const int NodeUpdateFlag = 17408;
		/// <summary>
		/// The other shell command ids are fixed offsets from this one: Rename is First + 5, Copy
		/// is First + 6, Delete is First + 7 and Properties is First + 11.
		/// </summary>
		private const int ShellCommandFirst = 45055;
		private const int ShellCommandRename = 45060;
		private const int ShellCommandCopy = 45061;
		private const int ShellCommandDelete = 45062;
		private const int ShellCommandProperties = 45066;
		internal const int LinkOverlayIcon = 100;
		internal const int NotifyItemRemoved = 101;

		/// <summary>
		/// Private delegate fields back the explicit event accessors below; each stays null until
		/// its first subscriber is added, so code that raises one must check for null first.
		/// </summary>
		private AfterExpandHandler afterExpandHandlers;
		private AfterCheckHandler afterCheckHandlers;
		private AfterCollapseHandler afterCollapseHandlers;
		private NodeAddHandler nodeAddHandlers;
		private NodeDeleteHandler nodeDeleteHandlers;
		private AfterSelectHandler afterSelectHandlers;
		private ContextMenuHintHandler contextMenuHintHandlers;
		private CustomContextMenuItemSelectHandler customMenuItemSelectHandlers;
		private NodeRightClickHandler nodeRightClickHandlers;
		private BeforeSelectHandler beforeSelectHandlers;
		private BeforeExpandHandler beforeExpandHandlers;
		private BeforeCollapseHandler beforeCollapseHandlers;
		private BeforeCheckHandler beforeCheckHandlers;
		private BeforeLabelEditHandler beforeLabelEditHandlers;
		private AfterLabelEditHandler afterLabelEditHandlers;
		private BeforeShellCommandExecuteHandler beforeShellCommandExecuteEvent;
		private GetInfoTipEventHandler getInfoTipEvent;
		private FolderViewDragStartEventHandler dragStartEvent;
		private FolderViewDragOverEventHandler dragOverEvent;
		private FolderViewDragDropEventHandler dragDropEvent;
		private PopupContextMenuEventHandler popupContextMenuHandlers;
		private FolderViewEventHandler afterSelectEvent;
		private FolderViewEventHandler beforeSelectEvent;
		/// <summary>
		/// Filled by LicenseManager.Validate in the constructor and released in Dispose; Dispose
		/// nulls it so a second disposing call skips it.
		/// </summary>
		private License license;

		internal bool checkPropagation;
		internal uint styleBits;
		internal int lastErrorCode;
		internal uint flagsValue;
		internal IntPtr dragHoverItem;
		internal int currCmd;
		internal bool isDragging;
		internal Hashtable nodeCache;
		internal bool IsSettingPidls;
		internal bool IsSelecting;
		internal bool isHandleReady;
		internal int sortMode;
		internal int scrollOffset;
		internal bool isSorting;
		internal int refreshIntervalMs;
		internal int backColorWin32;
		internal int foreColorWin32;
		internal IntPtr changeTimerId;
		internal bool showIcons;
		internal bool AllowEnterRename;
		internal ItemStateData itemState;
		internal ColumnLayout columnSettings;
		internal bool hasFocusPending;
		internal bool autoExpandEnabled;
		internal bool isNodeEditing;
		internal bool usesVisualStyles;
		internal bool showCheckboxes;
		internal NodeAttributes defaultNodeAttributes;
		internal AccessFlags activeNodeFilter;
		internal NodeAttributes shellNodeAttributes;
		internal bool isRootLoaded;
		internal bool isSortEnabled;
		internal bool treeLinesVisible;
		internal bool isFullRowSelect;
		internal bool isHotTracking;
		internal int iconSizeIndex;
		internal bool allowsMultiSelect;
		internal bool isAutoSized;
		internal int selectedIndex;
		internal IShellFolder RootFolder2;
		internal IntPtr ImageListHandle;
		internal IRegionLookup cachedShellItems;
		internal IMalloc PidlAllocator;
		internal IntPtr desktopPidl;
		internal IntPtr StartingPidlHandle;
		internal bool UiDialogsEnabled;
		internal IntPtr CustomIconListHandle;
		internal IntPtr rootPidl;
		internal Hashtable iconCache;
		internal int OverlayIconCount;
		internal bool ZipFoldersAllowed;
		internal bool SelectionHidden;
		internal bool SubFolderQueryEnabled;
		internal IntPtr clipboardPidl;
		internal IntPtr dropTargetPidl;
		/// <summary>
		/// Both start as NativeMethods.NullHandle in the constructor, meaning nothing has been
		/// assigned yet.
		/// </summary>
		private IntPtr PidlsHandle;
		private IntPtr PidlHandle;
		internal bool rightToLeftLayoutEnabled;
		private InitializeEventHandler initializeHandlers;
		private NodeAttributes hiddenNodeAttributes;
		internal DragOverEffects dragOverEffect;
		internal IShellFolder labelMetrics;
		internal ItemDescriptor sortComparer;
		internal ItemDescriptor reverseSortComparer;
		private CompareNodesEventHandler compareNodesHandlers;
		private FolderViewDropTarget dragController;
		private ShellImageListType smallImageListType;
		private ShellImageListType largeImageListType;
		private FolderViewEventHandler queryNodeCheckStateEvent;
		private Utilities utilities;
		internal IntPtr iconHandle;
		internal IntPtr overlayHandle;
		internal bool isDropHighlighted;
		private IOverlayProvider activeItemContext;
		private FolderViewDrawMode drawMode;
		private DrawNodeEventHandler drawNodeHandlers;
		private BeforeNodeSortEventHandler beforeNodeSortHandlers;
		private EventHandler afterSelectHandler;

		// End Declarations
		#endregion

		#region Constructor
		public FolderView()
		{
			// With UserPaint turned off, the control's OnPaint is not used for drawing; the native
			// window created from CreateParams.ClassName paints itself.
			SetStyle(ControlStyles.UserPaint, false);
			// Keeping the base AllowDrop false stops Windows Forms from registering its own OLE
			// drop target for this window; drag and drop is instead tied to the
			// FolderViewDropTarget built further down.
			base.AllowDrop = false;
			// Value 2 makes CreateParams add the client-edge style by default; 1 would give a
			// plain border instead.
			layoutMode = 2;
			// LicenseManager.Validate throws a LicenseException when no valid license is granted,
			// so construction stops here and nothing after this line runs.
			license = LicenseManager.Validate(typeof(FolderView), this);
			// Both caches start empty with initial capacities of 50 and 40; they grow as entries
			// are added.
			iconCache = new Hashtable(50);
			nodeCache = new Hashtable(40);
			utilities = new Utilities(this);
			// The two comparers wrap different methods: sortComparer calls CompareItemsByName and
			// reverseSortComparer calls CompareItemsWithEvent.
			sortComparer = new ItemDescriptor(CompareItemsByName);
			reverseSortComparer = new ItemDescriptor(CompareItemsWithEvent);
			// System colors are turned into Win32 color integers once, at construction, so later
			// native calls can use them without converting again.
			backColorWin32 = ColorTranslator.ToWin32(SystemColors.Window);
			foreColorWin32 = ColorTranslator.ToWin32(SystemColors.WindowText);
			usesVisualStyles = true;
			isAutoSized = false;
			checkPropagation = false;
			currCmd = 0;
			isHandleReady = true;
			AllowEnterRename = true;
			// Chained assignment sets both flags to false in one statement; the same pattern sets
			// two flags to true and two to false a few lines down.
			IsSettingPidls = IsSelecting = false;
			changeTimerId = IntPtr.Zero;
			sortMode = 2;
			isSorting = false;
			itemState = null;
			refreshIntervalMs = 600;
			showIcons = true;
			allowsMultiSelect = true;
			showCheckboxes = true;
			isNodeEditing = false;
			autoExpandEnabled = true;
			iconSizeIndex = 19;
			hasFocusPending = false;
			columnSettings = null;
			selectedIndex = 0;
			cachedShellItems = null;
			StartingPidlHandle = IntPtr.Zero;
			isRootLoaded = false;
			treeLinesVisible = isSortEnabled = true;
			isFullRowSelect = isHotTracking = false;
			flagsValue = 0;
			lastErrorCode = 0;
			isDragging = false;
			// By default shell nodes carry both the FilesysAncestor and FileSys attribute bits.
			shellNodeAttributes = NodeAttributes.FilesysAncestor | NodeAttributes.FileSys;
			dragController = new FolderViewDropTarget(this);
			UiDialogsEnabled = true;
			ZipFoldersAllowed = false;
			SelectionHidden = false;
			SubFolderQueryEnabled = false;
			// The shell allocator and the desktop folder are acquired here, in the constructor, so
			// they are present before the window handle or the root are set up.
			PidlAllocator = NativeMethods.GetMalloc();
			RootFolder2 = NativeMethods.GetDesktopFolder();
			// NullHandle marks each pointer as not yet allocated.
			desktopPidl = NativeMethods.NullHandle;
			PidlsHandle = NativeMethods.NullHandle;
			PidlHandle = NativeMethods.NullHandle;
			iconHandle = NativeMethods.NullHandle;
			overlayHandle = NativeMethods.NullHandle;
			isDropHighlighted = false;
			activeItemContext = null;
			dragOverEffect = LogicNP.FolderViewControl.DragOverEffects.All;
		}
		#endregion

		#region Win32 FolderView events

		#region Custom events
		/// <summary>
		/// Occurs when a node is expanded.
		/// </summary>
		public event AfterExpandHandler AfterExpand
		{
			// Synchronized on an instance accessor locks the FolderView object itself, so two
			// threads subscribing at once cannot both read the old delegate and lose one of the
			// two handlers during the combine.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterExpandHandlers += value; }
			// Removal takes the same lock as add; removing a handler that was never added leaves
			// the delegate unchanged.
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterExpandHandlers -= value; }
		}

		/// <summary>
		/// Occurs after a node is checked.
		/// </summary>
		public event AfterCheckHandler AfterCheck
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterCheckHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterCheckHandlers -= value; }
		}

		/// <summary>
		/// Occurs when a node is collapsed.
		/// </summary>
		public event AfterCollapseHandler AfterCollapse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterCollapseHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterCollapseHandlers -= value; }
		}
		#endregion 

		#region Notify events
		/// <summary>
		/// Occurs when a node is added.
		/// </summary>
		public event NodeAddHandler NodeAdd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { nodeAddHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { nodeAddHandlers -= value; }
		}

		/// <summary>
		/// Occurs when a node is deleted.
		/// </summary>
		public event NodeDeleteHandler NodeDelete
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { nodeDeleteHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { nodeDeleteHandlers -= value; }
		}

		/// <summary>
		/// Occurs after a node is selected.
		/// </summary>
		public event AfterSelectHandler AfterSelect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterSelectHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterSelectHandlers -= value; }
		}

		/// <summary>
		/// Occurs when a context menu hint is requested.
		/// </summary>
		public event ContextMenuHintHandler ContextMenuHint
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { contextMenuHintHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { contextMenuHintHandlers -= value; }
		}

		/// <summary>
		/// Occurs when the user selects a custom menu item from a context menu.
		/// </summary>
		public event CustomContextMenuItemSelectHandler CustomContextMenuItemSelect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { customMenuItemSelectHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { customMenuItemSelectHandlers -= value; }
		}

		/// <summary>
		/// Occurs when the user right-clicks on a node.
		/// </summary>
		public event NodeRightClickHandler NodeRightClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { nodeRightClickHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { nodeRightClickHandlers -= value; }
		}
		#endregion

		#region Change events
		/// <summary>
		/// Occurs before a node is selected.
		/// </summary>
		public event BeforeSelectHandler BeforeSelect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeSelectHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeSelectHandlers -= value; }
		}

		/// <summary>
		/// Occurs before a node is expanded.
		/// </summary>
		public event BeforeExpandHandler BeforeExpand
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeExpandHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeExpandHandlers -= value; }
		}

		/// <summary>
		/// Occurs before a node is collapsed.
		/// </summary>
		public event BeforeCollapseHandler BeforeCollapse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeCollapseHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeCollapseHandlers -= value; }
		}

		/// <summary>
		/// Occurs before a node is checked.
		/// </summary>
		public event BeforeCheckHandler BeforeCheck
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeCheckHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeCheckHandlers -= value; }
		}

		/// <summary>
		/// Occurs before the renaming of a node begins.
		/// </summary>
		public event BeforeLabelEditHandler BeforeLabelEdit
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeLabelEditHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeLabelEditHandlers -= value; }
		}

		/// <summary>
		/// Occurs after the renaming of a node has ended.
		/// </summary>
		public event AfterLabelEditHandler AfterLabelEdit
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterLabelEditHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterLabelEditHandlers -= value; }
		}

		/// <summary>
		/// Occurs before executing a shell command.
		/// </summary>
		public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeShellCommandExecuteEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeShellCommandExecuteEvent -= value; }
		}

		/// <summary>
		/// Occurs when the control is querying for node tooltip info.
		/// </summary>
		public event GetInfoTipEventHandler GetInfoTip
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { getInfoTipEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { getInfoTipEvent -= value; }
		}

		#endregion

		#region OLE events
		/// <summary>
		/// Occurs when a drag operation starts.
		/// </summary>
		public event FolderViewDragStartEventHandler FolderViewDragStart
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { dragStartEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { dragStartEvent -= value; }
		}

		/// <summary>
		/// Occurs when an object is dragged over the control.
		/// </summary>
		public event FolderViewDragOverEventHandler FolderViewDragOver
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { dragOverEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { dragOverEvent -= value; }
		}

		/// <summary>
		/// Occurs when an object is dropped on the control.
		/// </summary>
		public event FolderViewDragDropEventHandler FolderViewDragDrop
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { dragDropEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { dragDropEvent -= value; }
		}
		#endregion

		#region Control events
		/// <summary>
		/// Occurs when a context menu pops up.
		/// </summary>
		public event PopupContextMenuEventHandler PopupContextMenu
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { popupContextMenuHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { popupContextMenuHandlers -= value; }
		}
		#endregion

		#region Inherited TreeView events (modified)
		/// <summary>
		/// Occurs when a folder object is clicked.
		/// </summary>
		public event FolderViewEventHandler NodeClick
		{
			// NodeClick subscribers are stored in afterSelectEvent, which is a different field
			// from afterSelectHandlers, the one behind AfterSelect, so adding or removing on one
			// event never changes the other.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterSelectEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterSelectEvent -= value; }
		}

		/// <summary>
		/// Occurs when a folder object is double-clicked.
		/// </summary>
		public event FolderViewEventHandler NodeDoubleClick
		{
			// NodeDoubleClick subscribers go into beforeSelectEvent, a field separate from
			// beforeSelectHandlers, the one behind BeforeSelect.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeSelectEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeSelectEvent -= value; }
		}
		#endregion

		#endregion

		#region Dispose
		/// <summary>
		/// Called with disposing true from Dispose() and with false from the finalizer path; the
		/// license is only touched in the true case, since managed objects may already be finalized
		/// otherwise.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			// The base call runs first, so the window and child resources are released while the
			// license is still held.
			base.Dispose (disposing);
			// The null check together with the reset below makes repeated Dispose calls harmless
			// for the license.
			if (disposing && (license != null))
			{       
				license.Dispose();
				license =  null;
			}
		}
		#endregion

		#region RightToLeftLayout Property
		/// <summary>
		/// 
		/// <para>This property controls how the control lays itself out when set to RTL:
		/// </para>
		///
		/// <para>RightToLeftLayout = true:
		/// </para>
		///    
		/// <para> The control is laid out Right To Left.
		/// </para>
		///
		/// <para> RightToLeftLayout = false:
		/// </para>
		///
		/// <para> The control is laid out Left To Right, but text renders Right To Left.
		/// </para>
		///
		/// </summary>
		[
		DefaultValue(typeof(bool), "false"),
		Description("Gets or sets a value indicating whether the control is laid out from right to left."),
		Category("FolderView Properties"),
		]
		public virtual bool RightToLeftLayout 
		{
			get 
			{
				return this.rightToLeftLayoutEnabled;
			}
			set 
			{
				// Comparing first avoids recreating the window when the value does not change,
				// because a recreate destroys and rebuilds the native handle.
				if (value != this.rightToLeftLayoutEnabled) 
				{
					this.rightToLeftLayoutEnabled = value;
					// RecreateHandle makes Windows Forms read CreateParams again, and that is the
					// only place the right-to-left layout styles are applied; without this call
					// the new value would only take effect the next time a handle is created.
					RecreateHandle();
				} 
			}
		}
		#endregion

		#region CreateParams override
		protected override CreateParams CreateParams 
		{
			get 
			{
				// Must allow other code to make changes to CreateParams.
				CreateParams cp = base.CreateParams;
				// Setting ClassName makes the native window come from the class named by the
				// packed string instead of the default control class.
				cp.ClassName = PackedStringTable.ReadPackedString(1271);
                    
				// layoutMode chooses the frame: 2, the constructor default, adds a sunken client
				// edge and 1 adds a thin border; any other value adds neither.
				if (layoutMode == 2)
					cp.ExStyle |= 0x200;      // WS_EX_CLIENTEDGE
				else if (layoutMode == 1)
					cp.Style |= 0x800000;     // WS_BORDER

				// The layout styles only apply when RightToLeft is Yes; with No or Inherit the
				// styles are left as the base control set them.
				if (RightToLeft == RightToLeft.Yes) 
				{
					if (this.RightToLeftLayout) 
					{
						// Example: RightToLeft Yes, RightToLeftLayout true and layoutMode 2 give
						// ExStyle with 0x200 and 0x400000 set and bits 0x7000 cleared.
						cp.ExStyle |= 0x400000;   // WS_EX_LAYOUTRTL
						// Under mirrored layout the whole window is already flipped, so these
						// alignment, reading-order and scrollbar bits are cleared; keeping them
						// would flip those parts a second time.
						cp.ExStyle &= (~0x7000);  // WS_EX_RIGHT | WS_EX_RTLREADING | WS_EX_LEFTSCROLLBAR
					} 
					else 
					{
						// Without mirroring, the window stays left to right and only the text
						// reads right to left.
						cp.Style |= 0x40;         // TVS_RTLREADING
					}
				}
				// The same CreateParams object that came from base.CreateParams is returned,
				// carrying the changes made above.
				return cp;
			}
		}
		#endregion
	}
}
