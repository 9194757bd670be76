/*
 * Hosts a native tree window that browses shell folders and files as a WinForms control. It does
 * not paint itself; the window class and styles come from CreateParams. The constructor sets
 * display and filter defaults, fetches the desktop folder and shell allocator, and builds the icon
 * caches, compare callbacks and drop target. Handlers for the public events are kept in private
 * delegate fields, each added or removed under a lock on the instance. The small internal helpers
 * send window messages or rewrite the window style only once a handle exists, and return zero
 * before then.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using LogicNP.FolderViewControl;

namespace App
	{
	[Designer("LogicNP.FolderViewControl.Design.FolderViewDesigner, LogicNP.FolderView.Design")]
	[Description("Windows-Explorer like folder/file browsing functionality in your own form!"), DefaultEvent("AfterSelect")]
	partial class FolderBrowserControl : global::System.Windows.Forms.Control
	{		
		/// <summary>
		/// Starting capacity of itemTable; the table still grows past it as entries are added.
		/// </summary>
		private const int InitialCapacity = 10;
		/// <summary>
		/// 32767 is 0x7FFF, the largest positive signed 16-bit value.
		/// </summary>
		private const int MaxCommandId = 32767;
		internal const int NodeStyleFlag = 17408;
		private const int ShellNotifyLow = 45055;
		private const int ShellNotifyMessage = 45060;
		private const int ShellNotifyUpdate = 45061;
		private const int ShellNotifyMove = 45062;
		private const int ShellNotifyHigh = 45066;
		internal const int MessageBase = 100;
		internal const int MessageBaseAlt = 101;

		/// <summary>
		/// Private delegate fields behind the public events below; a null field means nothing is
		/// subscribed.
		/// </summary>
		private AfterExpandHandler afterExpandHandler;
		private AfterCheckHandler afterCheckEvent;
		private AfterCollapseHandler afterCollapseEvent;
		private NodeAddHandler nodeAddEvent;
		private NodeDeleteHandler nodeDeleteEvent;
		private AfterSelectHandler afterSelectEvent;
		private ContextMenuHintHandler contextMenuHintEvent;
		private CustomContextMenuItemSelectHandler customContextMenuItemSelectEvent;
		private NodeRightClickHandler nodeRightClickEvent;		
		private BeforeSelectHandler beforeSelectEvent;
		private BeforeExpandHandler beforeExpandEvent;
		private BeforeCollapseHandler beforeCollapseEvent;
		private BeforeCheckHandler beforeCheckEvent;
		private BeforeLabelEditHandler beforeLabelEditEvent;
		private AfterLabelEditHandler afterLabelEditEvent;
		private BeforeShellCommandExecuteHandler beforeShellCommandExecuteEvent;
		private GetInfoTipEventHandler infoTipHandler;
		private FolderViewDragStartEventHandler dragStartEvent;
		private FolderViewDragOverEventHandler dragOverEvent;
		private FolderViewDragDropEventHandler dragDropEvent;		
		private PopupContextMenuEventHandler popupContextMenuEvent;
		private FolderViewEventHandler nodeExpandingHandler;
		private FolderViewEventHandler nodeExpandedHandler;

		private System.ComponentModel.License license = null;

		private Control expandTarget;
		private Control linkedControl;

		private MethodInfo cachedCheckMethod;
		
		private MethodInfo cachedSortMethod;
		
		private int borderMode;

		internal bool checkChildren;

		internal uint rootAttributes;

		internal int folderAttrib;

		internal uint fileAttrib;

		/// <summary>
		/// Shell item identifier lists are kept as raw pointers, so IntPtr.Zero stands for "none
		/// set".
		/// </summary>
		internal IntPtr desktopFolderPIDL;

		internal int MenuIdEnd;
		
		internal bool browseFilters;
		
		internal Hashtable exeFileIconList;
		
		internal bool settingPidls;
		
		internal bool focused;
		
		internal bool allowExpand;

		internal int expandMode;

		internal int selectionMode;

		internal bool doubleClicked;

		internal int timerInterval;

		/// <summary>
		/// backColor and foreColor hold Win32 colour values from ColorTranslator.ToWin32, not ARGB,
		/// so they can be passed to window messages as they are.
		/// </summary>
		internal int backColor;

		internal int foreColor;

		internal IntPtr auxHandle;

		internal bool ExtendedVerbs;

		internal bool hotTrack;

		internal INativeSurface ShellFolder;

		internal NodeSorter imageCache;

		internal bool customSort;

		internal bool showFiles;

		internal bool showHidden;

		internal bool hoverSelectionOverride;

		internal bool hoverEnabled;

		internal NodeAttributes attribCheckedBeforeShellCheck;

		internal ViewFlags viewFlags;
		
		internal NodeAttributes filterAttributes;

		internal bool excludeFiles;

		internal bool showFolders;

		internal bool showNonFileSystem;

		internal bool labelEditing;

		internal bool dragging;

		internal int indentWidth;

		internal bool autoUpdate;

		internal bool isLinkedFolder;

		/// <summary>
		/// Stays at zero from the constructor until other code changes it.
		/// </summary>
		internal int updateCount;

		internal IFolderCore desktopFolder;

		internal IntPtr bitmapHandle;

		internal IDataTransfer2 ShellFolder2;

		internal IAllocator shellAllocator;

		internal IntPtr startPidl;

		internal IntPtr rootPidl;

		internal bool showDialogs;

		internal IntPtr MenuHandle;

		internal IntPtr ImageListHandle;

		internal Hashtable IconCache;

		internal int ReloadFlag;

		internal bool zipFilesAsFolders;

		internal bool highlightSelectionWithoutFocus;

		internal bool checkForSubFolders;

		internal IntPtr currentNodeHandle;

		internal IntPtr dropNodeHandle;

		private IntPtr pidlHandle;

		private IntPtr lastExpandedNode;

		internal bool _rightToLeft;

		private InitializeEventHandler initializeHandler;

		/// <summary>
		/// Static and shared by every instance; nothing in this class sets it.
		/// </summary>
		internal static string DefaultTag;
		private NodeAttributes checkedAttributes;
		private bool modStartCollapsed;
		internal DragOverEffects allowedDragEffects;
		internal IFolderCore currentFolder;
		/// <summary>
		/// These two callbacks are bound to CompareItems and CompareItemsAlternate in the
		/// constructor.
		/// </summary>
		internal ListCompareCallback folderCompareCallback;
		internal ListCompareCallback fileCompareCallback;
		private CompareNodesEventHandler compareNodesHandler;
		private bool autoShellMenu;
		private FolderDropTarget dropTarget;
		private ShellImageListType imageListSize;
		private ShellImageListType appliedImageListSize;
		private FolderViewEventHandler afterSelectHandler;
		private Utilities utilities;
		internal IntPtr activeViewHandle;
		internal IntPtr treeHandle;
		internal bool isUpdatingCount;
		private bool fullRowSelect;
		private IIndexLookup defaultContextMenuList;
		private FolderViewDrawMode drawMode;
		private DrawNodeEventHandler drawNodeHandler;
		private BeforeNodeSortEventHandler beforeNodeSortHandler;
		private System.EventHandler afterSelectHandler2;

		internal WindowsFormsHost wpfHost;
		internal bool allowBackgroundDrop;

		private bool shellInterfaceAvailable;
		private bool shellInterfaceChecked;

		/// <summary>
		/// Allocated at field initialisation, so it is non-null before the constructor body runs.
		/// </summary>
		internal Hashtable itemTable = new Hashtable(InitialCapacity);

		private bool autoExpand = true;

		internal StringResourceManager stringResources = new StringResourceManager();

		private ArrayList nodeList = new ArrayList();

		/// <summary>
		/// Read once per instance from the packed string table when the object is created.
		/// </summary>
		internal string defaultTitle = StringTable.ReadPackedString(6579);

		private IntPtr hwndParent = IntPtr.Zero;
		
		/// <summary>
		/// int.MaxValue, so by default the depth is not limited.
		/// </summary>
		private int maxDepth = 2147483647;
		
		/// <summary>
		/// Stored as ARGB through ToArgb, unlike backColor and foreColor, which use the Win32 form.
		/// </summary>
		private int defaultBackColor = Color.Black.ToArgb();
		
		/// <summary>
		/// Starts at -1 rather than at a real height.
		/// </summary>
		internal int cachedItemHeight = -1;
		
		internal bool showRoot = true;

		public FolderBrowserControl()
		{
			// UserPaint is turned off so that the native window draws the tree and WinForms does
			// not paint over it.
			this.SetStyle(ControlStyles.UserPaint, false);		
			base.AllowDrop = false;
			// A border mode of 2 makes CreateParams add the sunken client edge.
			borderMode = 2;
			license = null;
			borderMode = 2;
			expandTarget = null;
			linkedControl = null;
			// The initial sizes are capacity hints only; both tables grow as icons are added.
			IconCache = new Hashtable(50);		
			exeFileIconList = new Hashtable(40);
			utilities = new Utilities(this);
			// The delegates are created once and kept in fields, so the same instances are handed
			// out each time they are used.
			folderCompareCallback = new ListCompareCallback(CompareItems);
			fileCompareCallback = new ListCompareCallback(CompareItemsAlternate);
			// The colours are taken from the system Window and WindowText colours now and are not
			// updated by this class if those change later.
			backColor = ColorTranslator.ToWin32(SystemColors.Window);
			foreColor = ColorTranslator.ToWin32(SystemColors.WindowText);
			hoverSelectionOverride = true;
			isLinkedFolder = false;
			checkChildren = false;
			MenuIdEnd = 0;
			allowExpand = true;
			hotTrack = true;
			settingPidls = focused = false;
			auxHandle = IntPtr.Zero;
			// The expand mode starts at 2 and the timer interval at 600.
			expandMode = 2;
			doubleClicked = false;
			ShellFolder = null;
			timerInterval = 600;
			ExtendedVerbs = true;
			autoUpdate = true;
			hoverEnabled = true;
			showHidden = false;
			showFiles = true;
			indentWidth = 19;
			customSort = false;
			imageCache = null;
			updateCount = 0;
			ShellFolder2 = null;
			rootPidl = IntPtr.Zero;
			excludeFiles = false;
			showNonFileSystem = showFolders = true;
			labelEditing = dragging = false;
			fileAttrib = 0;
			folderAttrib = 0;
			browseFilters = false;
			// By default the filter asks for file-system items and their ancestors.
			filterAttributes = NodeAttributes.FilesysAncestor | NodeAttributes.FileSys;
			dropTarget = new FolderDropTarget(this);
			showDialogs = true;
			zipFilesAsFolders = false;
			highlightSelectionWithoutFocus = false;
			checkForSubFolders = false;
			// The shell allocator and the desktop folder are fetched once here and shared by all
			// later shell calls on this instance.
			shellAllocator = NativeMethods.GetDesktopMalloc();
			desktopFolder = NativeMethods.GetDesktopFolderShell();
			// All pidl and window handles start at the zero pointer until they are set.
			startPidl = NativeMethods.ZeroPointer;
			pidlHandle = NativeMethods.ZeroPointer;
			lastExpandedNode = NativeMethods.ZeroPointer;
			activeViewHandle = NativeMethods.ZeroPointer;
			treeHandle = NativeMethods.ZeroPointer;
			isUpdatingCount = false;
			defaultContextMenuList = null;
			// All drag effects are allowed until a caller narrows them.
			allowedDragEffects = DragOverEffects.All;
		}

		static FolderBrowserControl()
		{
		}

		/// <summary>
		/// Every event pairs an add and a remove accessor marked Synchronized, so each lock is
		/// taken on this instance. Concurrent subscribers therefore cannot lose each other's
		/// delegates when the field is combined.
		/// </summary>
		public event AfterExpandHandler AfterExpand
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				afterExpandHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				afterExpandHandler -= value;
			}
		}

		public event AfterCheckHandler AfterCheck
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				afterCheckEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				afterCheckEvent -= value;
			}
		}

		public event AfterCollapseHandler AfterCollapse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				afterCollapseEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				afterCollapseEvent -= value;
			}
		}

		public event NodeAddHandler NodeAdd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				nodeAddEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				nodeAddEvent -= value;
			}
		}

		public event NodeDeleteHandler NodeDelete
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				nodeDeleteEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				nodeDeleteEvent -= value;
			}
		}

		public event AfterSelectHandler AfterSelect3
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				afterSelectEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				afterSelectEvent -= value;
			}
		}

		public event ContextMenuHintHandler ContextMenuHint
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				contextMenuHintEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				contextMenuHintEvent -= value;
			}
		}

		public event CustomContextMenuItemSelectHandler CustomContextMenuItemSelect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				customContextMenuItemSelectEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				customContextMenuItemSelectEvent -= value;
			}
		}

		public event NodeRightClickHandler NodeRightClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				nodeRightClickEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				nodeRightClickEvent -= value;
			}
		}

		public event BeforeSelectHandler BeforeSelect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				beforeSelectEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				beforeSelectEvent -= value;
			}
		}

		public event BeforeExpandHandler BeforeExpand
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				beforeExpandEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				beforeExpandEvent -= value;
			}
		}

		public event BeforeCollapseHandler BeforeCollapse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				beforeCollapseEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				beforeCollapseEvent -= value;
			}
		}

		public event BeforeCheckHandler BeforeCheck
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				beforeCheckEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				beforeCheckEvent -= value;
			}
		}

		public event BeforeLabelEditHandler BeforeLabelEdit
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				beforeLabelEditEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				beforeLabelEditEvent -= value;
			}
		}

		public event AfterLabelEditHandler AfterLabelEdit
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				afterLabelEditEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				afterLabelEditEvent -= value;
			}
		}

		public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				beforeShellCommandExecuteEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				beforeShellCommandExecuteEvent -= value;
			}
		}

		public event GetInfoTipEventHandler GetInfoTip
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				infoTipHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				infoTipHandler -= value;
			}
		}

		public event FolderViewDragStartEventHandler FolderViewDragStart
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dragStartEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dragStartEvent -= value;
			}
		}

		public event FolderViewDragOverEventHandler FolderViewDragOver
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dragOverEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dragOverEvent -= value;
			}
		}

		public event FolderViewDragDropEventHandler FolderViewDragDrop
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dragDropEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dragDropEvent -= value;
			}
		}

		public event PopupContextMenuEventHandler PopupContextMenu
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				popupContextMenuEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				popupContextMenuEvent -= value;
			}
		}

		/// <summary>
		/// ViewChanged stores its handlers in nodeExpandingHandler and ViewUpdated stores them in
		/// nodeExpandedHandler, so code that raises these events reads those fields.
		/// </summary>
		public event FolderViewEventHandler ViewChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				nodeExpandingHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				nodeExpandingHandler -= value;
			}
		}

		public event FolderViewEventHandler ViewUpdated
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				nodeExpandedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				nodeExpandedHandler -= value;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The base is disposed first, and then, only on an explicit Dispose, the license is
			// released and cleared. A finalizer call skips the managed license object.
			base.Dispose(disposing);
			if (disposing)
				if (license != null)
				{
					license.Dispose();
					license = null;
				}
		}

		/// <summary>
		/// A change recreates the handle, because the layout style is read only in CreateParams
		/// when the window is created. Setting the same value again does nothing.
		/// </summary>
		[Description("Gets or sets a value indicating whether the control is laid out from right to left.")]
		[DefaultValue(typeof(System.Boolean), "false")]
		[Category("FolderView Properties")]
		public virtual bool LayoutFromRightToLeft { get => _rightToLeft; set { if (value != _rightToLeft) { _rightToLeft = value; RecreateHandle(); } } }		

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams c = base.CreateParams;
				// The window class name comes from the packed string table, so the native window
				// is created from that class rather than a plain control.
				c.ClassName = StringTable.ReadPackedString(5638);

				// A border mode of 2 gives a sunken client edge, 1 gives a flat border, and any
				// other value gives no border.
				if (borderMode == 2)
				{
					c.ExStyle |= 0x0200; // WS_EX_CLIENTEDGE
				}
				else if (borderMode == 1)
				{
					c.Style |= unchecked((int)0x00800000L); // WS_BORDER 
				}
				// Right-to-left has two forms: a mirrored layout when LayoutFromRightToLeft is
				// set, or only right-to-left reading text otherwise.
				if (RightToLeft == RightToLeft.Yes)
				{
					if (LayoutFromRightToLeft)
					{
						c.ExStyle |= 0x00400000; // WS_EX_LAYOUTRTL
						// The mirrored layout clears the other right-to-left extended bits and
						// returns early, so the reading style below is not added as well.
						c.ExStyle &= ~0x00007000; // WS_EX_LEFTSCROLLBAR | WS_EX_RTLREADING | WS_EX_RIGHT
						return c;
					}
					else
					{
						c.Style |= 0x00000040; // TVS_RTLREADING
					}
				}				
				return c;
			}
		}

		/// <summary>
		/// Reads the current window style, clears removeStyle, then sets addStyle. For example, a
		/// style of 0x50 with remove 0x10 and add 0x40 gives 0x40, which is written back. Returns 1
		/// only when the style changed, and 0 when it was unchanged or no handle exists.
		/// </summary>
		internal int UpdateWindowStyle(int removeStyle, int addStyle, int positionFlags)
		{		
			if (IsHandleCreated)
			{
				int c = (int)NativeMethods.GetWindowLongAuto(Handle, -16); // GWL_STYLE
				int e = ((c & ~removeStyle) | addStyle);
			
				// Skipping the write when nothing changed also skips SetWindowPos, so the window
				// is not asked to reposition.
				if (c == e)
				{
					return 0;
				}

				NativeMethods.SetWindowLongAuto(Handle, -16, (IntPtr)e);
			
				// SetWindowPos is called only when the caller passes extra flags, which are ORed
				// onto the fixed flags so position, size, z-order and activation stay as they are.
				if (positionFlags != 0)
				{
					// SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE
					NativeMethods.SetWindowPos(Handle, System.IntPtr.Zero, 0, 0, 0, 0, 23 | positionFlags);
				}
				return 1;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns what TVM_SETIMAGELIST returns, the previous image list for that type. Before the
		/// handle exists nothing is sent and IntPtr.Zero is returned.
		/// </summary>
		internal IntPtr SetTreeImageList(IntPtr imageList, int imageListType)
		{
			if (IsHandleCreated)
			{
				return NativeMethods.SendMessage(Handle, 4361, (IntPtr)imageListType, imageList); // TVM_SETIMAGELIST
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// color must be a Win32 colour value like backColor. TVM_SETBKCOLOR returns the previous
		/// background colour, and IntPtr.Zero comes back when no handle exists yet.
		/// </summary>
		internal IntPtr SetTreeBackColor(int color)
		{
			if (IsHandleCreated)
			{
				return NativeMethods.SendMessage(Handle, 4381, IntPtr.Zero, (IntPtr)color); // TVM_SETBKCOLOR
			}
			return IntPtr.Zero;
		}
	}
}
