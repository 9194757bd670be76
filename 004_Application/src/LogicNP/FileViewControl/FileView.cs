/*
 * Holds the state of the FileView Windows Forms control: numeric constants, native handles, item
 * and column collections, option flags, and the private delegate fields behind its public events.
 * Both constructors end by calling InitializeControl, and the one taking an IContainer first
 * registers the control with that container. Dispose releases the component license, if one is
 * held, and then passes on to Control's own disposal. Each public event keeps its handlers in a
 * matching private field through add and remove accessors marked Synchronized. Subscription
 * changes from several threads are therefore serialized on the control instance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reflection;
using LogicNP.FileViewControl;

namespace LogicNP.FileViewControl 
{
	/// <summary>
	/// Windows-Explorer like folder/file browsing functionality in your own form!
	/// </summary>
	[LicenseProvider(typeof(Application.FileViewLicenseProvider))]
	[Description("Windows-Explorer like folder/file browsing functionality in your own form!")]
	[Designer("LogicNP.FileViewControl.Design.FileViewDesigner, LogicNP.FileView.Design")]
	[DefaultEvent("AfterSelectionChange")]
	public partial class FileView : System.Windows.Forms.Control
	{
		// Constants
		internal const int MinItemHeight				= 20;
		internal const int CheckBoxesStyle				= 16;
		internal const int CustomNotifyMessage			= 17408;

		/// <summary>
		/// flagOne through flagEleven hold the plain consecutive values 1 to 11, so each name
		/// carries no meaning beyond its number.
		/// </summary>
		internal const int flagOne						= 1;
		internal const int flagTwo						= 2;
		internal const int flagThree					= 3;
		internal const int flagFour						= 4;
		internal const int flagFive						= 5;
		internal const int flagSix						= 6;
		internal const int flagSeven					= 7;
		internal const int flagEight					= 8;
		internal const int flagNine						= 9;
		internal const int flagTen						= 10;
		internal const int flagEleven					= 11;
		internal const int CheckStateShift				= 12;
		internal const int ScreenMetricIndex			= 13;

		/// <summary>
		/// Values in this block are compared as identifiers, so a new constant here must be checked
		/// against every existing value to avoid a clash.
		/// </summary>
		internal const int rootItemId					= 100;
		internal const int sizeColumnId					= 199;
		internal const int CommandFirst					= 200;
		internal const int CommandSecond				= 201;
		internal const int CommandItemBase				= 202;
		internal const int dateColumnId					= 299;
		internal const int HookMessageBase				= 300;
		internal const int ownerColumnId				= 400;
		internal const int maxItemLimit					= 1000;

		private const int defaultPadding				= 10;
		private const int maxScrollValue				= 32767;
		private const int ThemeCacheKey					= -2147483416;

		internal const int modeZero						= 0;
		internal const int modeSeven					= 7;
		internal const int modeOne						= 1;
		internal const int modeTwo						= 2;
		internal const int modeFour						= 4;
		internal const int modeThree					= 3;
		internal const int modeFour2					= 4;
		internal const int modeOneAlt					= 1;
		internal const int modeOneAlt2					= 1;
		internal const int modeTwoAlt					= 2;

		private const int defaultMargin					= 10;
		private const int defaultSpacing				= 11;
		private const int maxLabelLength				= 9999;

		/// <summary>
		/// These private values lie in one narrow range; pick any new one so that it matches none
		/// of them.
		/// </summary>
		private const int cutItemId						= 45055;
		private const int SetSuppressKeyboardMessage	= 45060;
		private const int refreshItemId					= 45061;
		private const int updateItemId					= 45064;
		private const int ViewChangeMessage				= 45062;
		private const int RefreshMessage				= 45063;
		private const int HeaderRedrawMessage			= 45066;

		internal const int folderItemId					= 100;
		internal const int thumbnailItemId				= 101;

		/// <summary>
		/// Static, so one value is shared by every FileView in the process, unlike the per-instance
		/// handles below that each start as IntPtr.Zero.
		/// </summary>
		private static IntPtr defaultHandle2		   = IntPtr.Zero;
		private IntPtr desktopFolder		= IntPtr.Zero;
		private IntPtr folderListing		= IntPtr.Zero;
		private IntPtr editHandle		= IntPtr.Zero;
		private IntPtr nameAccessor		 = IntPtr.Zero;
		private IntPtr displayNameHandle		 = IntPtr.Zero;
		private IntPtr systemImageList		  = IntPtr.Zero;
		private IntPtr tooltipHandle;

		/// <summary>
		/// Created once per type with the value -1, which differs from IntPtr.Zero, so this marker
		/// can be told apart from a handle that was never set.
		/// </summary>
		private static IntPtr noHandle = new IntPtr(-1);
		private int topIndex;
		private int bottomIndex;
		private bool isDesignMode = false;
		private int dragStartIndex = 0;
		internal int groupIndex;
		// private vars

		private bool isDisposed;
		private Utilities utilities;
		internal Application.IViewCallbacks shellBinder;
		private System.ComponentModel.License license = null;

		private IntPtr imageListHandle2 = IntPtr.Zero;

		private bool isCapturing = false;
		private bool isShowingHeader;
		private System.Windows.Forms.Control parentControl = null;
		private System.Windows.Forms.Control hostControl = null;
		private MethodInfo beforeSortMethod = null;
		private MethodInfo afterSortMethod = null;
		private Application.IObjectRegistry shellThumbnailCache;

		/// <summary>
		/// Starts as the null character until code assigns a real separator.
		/// </summary>
		internal char pathSeparator = '\0';
		private bool headerVisible = false;
		private bool isShowingFolders = false;
		private string currentFolderPath = null;
		private int scrollX = 0;
		private int clientWidth = 0;
		private int clientHeight = 0;
		private bool alternateSelection = false;

		internal IntPtr dropTargetHandle = IntPtr.Zero;
		internal bool isDisposing = false;
		private bool isLabelEditing = false;
		private int columnCount;
		/// <summary>
		/// This list has no initializer, unlike the ArrayList fields further down, so it stays null
		/// until something assigns it.
		/// </summary>
		internal System.Collections.ArrayList selectedItems;
		private IntPtr shellHandle = IntPtr.Zero;
		private string currentFolderName;

		// public properties
		public ItemUnderliningStyle ItemUnderliningStyle { get; set; }
		private ItemActivationStyle itemActivationStyle;
		private Application.IIndexedItemReader itemPainter;

		/// <summary>
		/// Field initializers run before the base Control constructor, so this resource lookup
		/// happens for each new instance before InitializeControl runs.
		/// </summary>
		internal string defaultFolderPath = Application.ResourceStrings.GetString(3662);
		internal IconArrangement iconArrangement;

		private bool isLoading = false;
		internal bool isShowingDetails = true;
		internal bool UseRootHandle = false;

		/// <summary>
		/// Both flag words start at 0, so no bit is set until code ORs values in.
		/// </summary>
		internal uint sortFlags = 0;
		internal uint styleFlags = 0;
		internal uint extendedStyleFlags = 0;

		internal int tooltipDelay;
		internal int sortOrder = 0;
		/// <summary>
		/// The 10 is only an initial capacity; the Hashtable grows as entries are added, and the
		/// same holds for the other Hashtable and ArrayList fields created with 10.
		/// </summary>
		private System.Collections.Hashtable itemTable = new System.Collections.Hashtable(10);
		private StringResourceManager resourceStrings = new StringResourceManager();

		private int itemWidth;
		private int itemHeight;
		private int mouseX = 0;
		private int currentFolderId;
		/// <summary>
		/// C# names are case-sensitive, so this is a separate field from itemCount declared below,
		/// and each holds its own value.
		/// </summary>
		private int ItemCount = 0;
		private int anchorIndex = 0;
		private int hoverIndex;
		private bool isHovering;

		internal int itemCount;
		internal IntPtr nativeItemHandle;
		internal IntPtr nativeParentHandle;
		private int sortColumnIndex;
		private int groupColumnIndex;
		private string fileFilter;
		internal short iconSize;

		/// <summary>
		/// Starts at int.MaxValue (2147483647), the largest value an int can hold.
		/// </summary>
		private int maxItemCount = 2147483647;
		private bool isMultiSelect;
		internal bool isVirtualMode = false;
		internal bool isOwnerDraw = false;
		private bool isGrouped;
		private bool isFocused;
		private bool isSorted;
		private Application.ItemNameSorter itemNameSorter;

		internal bool stateFlag = false;

		/// <summary>
		/// Columns and columns2 are two distinct lists, so adding to one leaves the other
		/// unchanged.
		/// </summary>
		internal System.Collections.ArrayList columns2 = new System.Collections.ArrayList(10);
		internal System.Collections.ArrayList folders = new System.Collections.ArrayList(10);
		internal System.Collections.ArrayList Columns = new System.Collections.ArrayList(10);

		// instance and system variables
		internal string rootFolderPath = null;
		internal string filterPattern = null;
		internal string sortColumnName = null;
		internal string groupColumnName = null;

		private System.Collections.Hashtable folderTable = new System.Collections.Hashtable(10);
		private System.Collections.Hashtable iconTable = new System.Collections.Hashtable(10);
		private System.Collections.Hashtable imageIndexCache = new System.Collections.Hashtable(10);

		internal System.Collections.Hashtable columnTable = new System.Collections.Hashtable(10);
		internal System.Collections.ArrayList rootItems = new System.Collections.ArrayList(10);
		internal System.Collections.ArrayList visibleItems = new System.Collections.ArrayList(10);
		private bool isShellInitialized = false;
		/// <summary>
		/// Created with the default ArrayList capacity rather than 10, and grows as entries are
		/// appended.
		/// </summary>
		private System.Collections.ArrayList history = new System.Collections.ArrayList();
		private System.Collections.Hashtable sortTable = new System.Collections.Hashtable(10);

		// FileView events
		private AfterFillEventHandler afterFill = null;
		private AfterItemAddEventHandler afterItemAdd = null;
		private AfterSelectionChangeEventHandler afterSelectionChange = null;
		private BackgroundRightClickEventHandler backgroundRightClick = null;
		private BeforeColumnAddEventHandler beforeColumnAdd = null;
		private BeforeColumnSortEventHandler beforeColumnSort = null;
		private BeforeFillEventHandler beforeFill = null;
		private BeforeItemDeleteEventHandler beforeItemDelete = null;
		private BeforeSelectionChangeEventHandler beforeSelectionChange = null;
		/// <summary>
		/// This field shares the delegate type of beforeSelectionChange but is a separate field, so
		/// handlers attached to one event are never called for the other.
		/// </summary>
		private BeforeSelectionChangeEventHandler beforeFocusedItemChange = null;
		private BeforeLabelEditEventHandler beforeLabelEdit = null;
		private CustomContextMenuItemSelectEventHandler customContextMenuItemSelect = null;
		private AfterLabelEditEventHandler afterLabelEdit = null;
		private ItemCheckingEventHandler itemChecking = null;
		private ItemClickEventHandler itemClick = null;
		private ItemDblClickEventHandler itemDblClick = null;
		private ItemRightClickEventHandler itemRightClick = null;
		private CompareItemsEventHandler compareItems = null;
		private ContextMenuHintEventHandler contextMenuHint = null;
		private CurrentFolderChangedEventHandler currentFolderChanged = null;
		private BeforeShellCommandExecuteHandler beforeShellCommandExecute = null;
		private GetInfoTipEventHandler getInfoTip = null;
		private FileViewDragStartEventHandler fileViewDragStart = null;
		private FileViewDragOverEventHandler fileViewDragOver = null;
		private FileViewDragDropEventHandler fileViewDragDrop = null;
		private PopupContextMenuEventHandler popupContextMenu = null;
		private HeaderRightClickEventHandler headerRightClick = null;
		private InitializeEventHandler initialize;
		private GetItemThumbnailEventHandler getItemThumbnail;

		private Application.CompareCallback headerSettings;
		private Application.CompareCallback itemSettings;
		private Application.CompareCallback groupSettings;
		private Application.CompareCallback selectionSettings;
		private Application.CompareCallback RootItem;

		internal bool AllowMultiSelect = false;
		private bool isCheckBoxes = false;
		internal bool isRedrawing = false;
		internal bool IsTrackingItems;
		internal bool isUpdating = false;

		internal Application.IRowHost shellFolder = null;

		private Application.IItemIterator imageListHandle = null;
		private bool isRefreshing = false;

		private System.Collections.ArrayList hookHandlers = null;
		internal Application.IGridControl MessageFilter = null;
		internal Application.INativeEnumerator nativeEnumerator = null;

		internal bool isAllowRename;
		internal bool isShowingGroups = false;

		internal bool isShowingIcons = true;
		internal bool isAllowCopy = false;
		internal bool isAllowCut;
		private bool isAllowEdit = true;

		internal bool CustomDrawEnabled = false;
		internal bool isShowingCheckBoxes = false;
		internal bool isShowingColumnHeaders;
		internal bool isShowingRootFolder;
		private bool isShowingSystem = false;
		private bool isShowingLines = true;
		internal IntPtr ControlHandle = IntPtr.Zero;

		internal bool RedrawEnabled = false;
		internal bool PaintEnabled;
		internal bool isShowingStatusBar;

		internal int colorDepth;
		internal int statusBarHeight;

		internal bool isShowingTooltips = false;
		internal int LayoutMode;

		internal bool canEnumerateChildren = false;
		internal bool isShowingEmptyFolders = false;

		internal bool isHiddenFilesOnTop;

		internal IntPtr hwndParent = IntPtr.Zero;
		internal IntPtr ParentWindow = IntPtr.Zero;

		internal Application.IShellFolder itemCallback = null;
		internal Application.IShellFolder Navigator = null;
		internal Application.IMemoryAllocator dragDropHelper = null;

		private Application.NativeEvent leftMargins = new Application.NativeEvent(false, true);
		private Application.NativeEvent itemCache = new Application.NativeEvent(false, true);
		private int currentUpdateStamp = 0;

		/// <summary>
		/// Read from NativeMethods.DefaultHandle as each instance is constructed, not once per type
		/// like the static handles above.
		/// </summary>
		private IntPtr defaultHandle = Application.NativeMethods.DefaultHandle;

		private bool isAllowDrag = false;
		private AutoBoolean autoBoolean = AutoBoolean.Auto;

		private Application.ShellMenuBuilder shellMenu = null;
		private bool isAllowDrop = false;
		private Application.NativeSemaphore visibleRange = new Application.NativeSemaphore(0, 0x64);
		/// <summary>
		/// The public ItemUnderliningStyle auto-property has its own hidden backing field, which
		/// starts at the enum's zero value; setting that property does not change this field, and
		/// setting this field does not change the property.
		/// </summary>
		private ItemUnderliningStyle underliningStyle = ItemUnderliningStyle.NoUnderlines;
		private bool enableColumnIcons = false;

		private bool allowDragDropItemOrdering = true;
		private bool isReadOnly = false;

		internal static string defaultFontName = null;

		/// <summary>
		/// Starts at -1, a value below any zero-based index.
		/// </summary>
		private int selectedIndex = -1;

		private bool isAutoArrange = false;

		private FileViewDrawMode drawMode;
		private DrawItemEventHandler drawItem = null;

		/// <summary>
		/// Performs all setup through InitializeControl, after field initializers and the base
		/// Control constructor have run.
		/// </summary>
		public FileView()
		{
			InitializeControl();
		}

		/// <summary>
		/// The control is added to the container before InitializeControl runs, so the container
		/// already owns it during initialization and will dispose it when the container itself is
		/// disposed.
		/// </summary>
		public FileView(IContainer container)
		{
			// A null container throws here, before any initialization takes place.
			container.Add(this);
			InitializeControl();
		}

		/// <summary>
		/// Only the license is released here; everything else is left to Control's Dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// disposing is false on the finalizer path, where managed objects such as the license
			// must not be touched, so the license is released only on an explicit Dispose.
			if (disposing && license != null)
			{
				license.Dispose();
				// Clearing the reference makes a second Dispose call skip this block instead of
				// disposing the license twice.
				license = null;
			}
			// Called on both the disposing and the finalizer paths so that Control can release its
			// own resources.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Synchronized on an instance accessor locks the FileView object itself, so concurrent add
		/// and remove calls cannot lose an update to the delegate field. The += operator builds a
		/// new combined delegate, so a handler added twice is called twice, and -= removes only its
		/// last occurrence.
		/// </summary>
		[Description("Occurs after FileView fills itself with items from a new folder")]
		public event AfterFillEventHandler AfterFill
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterFill += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterFill -= value; }
		}

		/// <summary>
		/// Uses the same locked add and remove pattern as AfterFill; removing a handler that was
		/// never added leaves the field unchanged.
		/// </summary>
		[Description("Occurs after an item is added to FileView")]
		public event AfterItemAddEventHandler AfterItemAdd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterItemAdd += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterItemAdd -= value; }
		}

		/// <summary>
		/// Handlers are stored in afterSelectionChange, which stays null until the first
		/// subscription.
		/// </summary>
		[Description("Occurs after an item's selection state has changed")]
		public event AfterSelectionChangeEventHandler AfterSelectionChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterSelectionChange += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterSelectionChange -= value; }
		}

		/// <summary>
		/// The accessors only change the list of handlers; the context-menu work itself happens
		/// wherever backgroundRightClick is invoked.
		/// </summary>
		[Description("Occurs before the background context menu of a folder is about to be displayed")]
		public event BackgroundRightClickEventHandler BackgroundRightClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { backgroundRightClick += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { backgroundRightClick -= value; }
		}

		[Description("Occurs before the column is about to be added")]
		public event BeforeColumnAddEventHandler BeforeColumnAdd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeColumnAdd += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeColumnAdd -= value; }
		}

		/// <summary>
		/// As with every event here, subscribers run in the order they were added, because delegate
		/// combination keeps that order.
		/// </summary>
		[Description("Occurs before a column is about to be sorted")]
		public event BeforeColumnSortEventHandler BeforeColumnSort
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeColumnSort += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeColumnSort -= value; }
		}

		[Description("Occurs before FileView fills itself with items from a new folder")]
		public event BeforeFillEventHandler BeforeFill
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeFill += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeFill -= value; }
		}

		/// <summary>
		/// Subscribing and unsubscribing lock the same control instance as the other events, so a
		/// subscription change on one event blocks one on another event until the first finishes.
		/// </summary>
		[Description("Occurs before an item is about to be deleted")]
		public event BeforeItemDeleteEventHandler BeforeItemDelete
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeItemDelete += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeItemDelete -= value; }
		}

		/// <summary>
		/// BeforeFocusedItemChange below uses this same delegate type but stores its handlers in a
		/// different field.
		/// </summary>
		[Description("Occurs before an item's selection state change")]
		public event BeforeSelectionChangeEventHandler BeforeSelectionChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeSelectionChange += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeSelectionChange -= value; }
		}

		/// <summary>
		/// Backed by beforeFocusedItemChange rather than beforeSelectionChange, so a handler must
		/// be attached to each event separately if it should hear both.
		/// </summary>
		[Description("Occurs before an item's focused state changes")]
		public event BeforeSelectionChangeEventHandler BeforeFocusedItemChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeFocusedItemChange += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeFocusedItemChange -= value; }
		}

		[Description("Occurs before an item is renamed")]
		public event BeforeLabelEditEventHandler BeforeLabelEdit
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeLabelEdit += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeLabelEdit -= value; }
		}

		/// <summary>
		/// Handlers live in customContextMenuItemSelect; once the last one is removed with -=, the
		/// field returns to null.
		/// </summary>
		[Description("Occurs when a user-defined context menuitem is selected")]
		public event CustomContextMenuItemSelectEventHandler CustomContextMenuItemSelect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { customContextMenuItemSelect += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { customContextMenuItemSelect -= value; }
		}

		[Description("Occurs after an item is renamed")]
		public event AfterLabelEditEventHandler AfterLabelEdit
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterLabelEdit += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterLabelEdit -= value; }
		}

		/// <summary>
		/// Same locked accessor pattern; a null value passed to add or remove leaves the stored
		/// delegate unchanged.
		/// </summary>
		[Description("Occurs before an item is checked")]
		public event ItemCheckingEventHandler ItemChecking
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { itemChecking += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { itemChecking -= value; }
		}

		[Description("Occurs when an item is clicked")]
		public event ItemClickEventHandler ItemClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { itemClick += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { itemClick -= value; }
		}

		/// <summary>
		/// ItemClick and ItemDblClick use separate fields, so a handler attached to one event is
		/// not called for the other.
		/// </summary>
		[Description("Occurs when an item is double-clicked")]
		public event ItemDblClickEventHandler ItemDblClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { itemDblClick += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { itemDblClick -= value; }
		}

		/// <summary>
		/// Last of the events in this part; its accessors follow the same Synchronized add and
		/// remove pattern as all the events above.
		/// </summary>
		[Description("Occurs when an item is right-clicked")]
		public event ItemRightClickEventHandler ItemRightClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { itemRightClick += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { itemRightClick -= value; }
		}
	}
}
