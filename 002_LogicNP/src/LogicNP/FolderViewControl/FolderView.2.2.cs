/*
 * Declares the core of a partial Windows Forms control that hosts a native tree-style window for
 * browsing shell folders. It holds the control's settings and native handles, exposes its events,
 * and releases its license when disposed. The constructor validates the license first, then seeds
 * defaults for appearance, sorting, selection, editing and drag behaviour, and gets shell helpers
 * through NativeMethods. Each public event is stored in a private multicast delegate field through
 * custom accessors. The RightToLeftLayout property and the visualStyleMode field feed
 * CreateParams, so changes to them take effect only when the native handle is created or
 * recreated.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FlagEditors;

namespace LogicNP.FolderViewControl
{
	[LicenseProvider(typeof(FolderViewLicenseProvider))]
	[Designer("LogicNP.FolderViewControl.Design.FolderViewDesigner, LogicNP.FolderView.Design")]
	[DefaultEvent("AfterSelect")]
	[Description("Windows-Explorer like folder/file browsing functionality in your own form!")]
	public partial class FolderView : System.Windows.Forms.Control
	{
		#region Declarations and Constructors

		private const int DefaultIndent = 10;
		/// <summary>
		/// The largest value a signed 16-bit integer can hold.
		/// </summary>
		private const int PositiveShortMax = 32767;
		internal const int ShellTreeStyleFlags = 17408;
		private const int ShellNotifyBaseMessage = 45055;
		private const int ShellNotifyExpandMessage = 45060;
		private const int ShellNotifyCollapseMessage = 45061;
		private const int ShellNotifySelectMessage = 45062;
		private const int ShellNotifyRefreshMessage = 45066;
		internal const int TreeNotifyFirstMessage = 100;
		internal const int TreeNotifySecondMessage = 101;

		// the events  
		private AfterExpandHandler afterExpandHandlers;
		/// <summary>
		/// Each of these delegate fields stays null until a handler is attached through the
		/// matching public event, so any code that raises one must handle the null case.
		/// </summary>
		private AfterCheckHandler afterCheckHandlers;
		private AfterCollapseHandler afterCollapseHandlers;
		private NodeAddHandler nodeAddHandlers;
		private NodeDeleteHandler nodeDeleteHandlers;
		private AfterSelectHandler afterSelectHandlers;
		private ContextMenuHintHandler contextMenuHintHandlers;
		private CustomContextMenuItemSelectHandler customContextMenuItemSelectHandlers;
		private NodeRightClickHandler nodeRightClickHandlers;
		private BeforeSelectHandler beforeSelectHandlers;
		private BeforeExpandHandler beforeExpandHandlers;
		private BeforeCollapseHandler beforeCollapseHandlers;
		private BeforeCheckHandler beforeCheckHandlers;
		private BeforeLabelEditHandler beforeLabelEditHandlers;
		private AfterLabelEditHandler afterLabelEditHandlers;
		private BeforeShellCommandExecuteHandler beforeShellCommandExecute;
		private GetInfoTipEventHandler getInfoTipHandler;
		private FolderViewDragStartEventHandler dragStartHandler;
		private FolderViewDragOverEventHandler dragOverHandler;
		private FolderViewDragDropEventHandler dragDropHandler;
		private PopupContextMenuEventHandler popupContextMenuHandlers;
		/// <summary>
		/// NodeClick handlers are kept here, apart from afterSelectHandlers, which backs
		/// AfterSelect; NodeDoubleClick likewise uses afterExpandHandler, apart from
		/// afterExpandHandlers, which backs AfterExpand.
		/// </summary>
		private FolderViewEventHandler afterSelectHandler;
		private FolderViewEventHandler afterExpandHandler;

		/// <summary>
		/// Set from LicenseManager.Validate in the constructor and released in Dispose.
		/// </summary>
		private System.ComponentModel.License license;

		private System.Windows.Forms.Control fileViewControl;
		private System.Windows.Forms.Control outerControl;
		private System.Reflection.MethodInfo fileViewHookMethod;
		private System.Reflection.MethodInfo sLinkMethod;
		private int visualStyleMode;
		internal bool propagateCheckState;
		internal uint lastMessageFlags;
		internal int lastHitTestCode;
		internal uint lastSelectionFlags;
		internal IntPtr treeViewHandle;
		internal int pendingLayoutCount;
		internal bool isDragging;
		internal Hashtable nodeTable;
		internal bool allowEditing;
		internal bool isLoading;
		internal bool showRoot;
		internal int rowHeightMode;
		internal int scrollOffset;
		internal bool showTooltips;
		internal int tooltipDelay;
		/// <summary>
		/// Both colors are kept in Win32 COLORREF form, as produced by ColorTranslator.ToWin32,
		/// rather than as Color values.
		/// </summary>
		internal int backColor;
		internal int foreColor;
		internal IntPtr dropTargetHandle;
		internal bool sortEnabled;
		internal bool ownerDrawEnabled;
		internal ShellFolderCache rootFolder;
		internal ICustomSortable selectedItem;
		internal bool autoExpandEnabled;
		internal bool hideHiddenFiles;
		internal bool multiSelectEnabled;
		internal bool hasFocusCue;
		internal bool treeLinesVisible;
		internal NodeAttributes defaultNodeAttributes;
		internal NodeDataProvider itemDataProvider;
		internal NodeAttributes selectionAttributes;
		internal bool isInitialized;
		internal bool isSorted;
		internal bool isRendering;
		internal bool wantsHorizontalScroll;
		internal bool isCollapsing;
		internal int indentWidth;
		internal bool isResizing;
		internal bool hasPendingRefresh;
		internal int hotItemIndex;
		internal ShellFolder desktopFolder;
		internal IntPtr dragHoverHandle;
		internal TooltipProvider tooltipProvider;
		internal IPidlAllocator nodeFactory;
		internal IntPtr pendingFocusHandle;
		internal IntPtr headerHandle;
		internal bool canEditLabels;
		internal IntPtr customIconListHandle;
		internal IntPtr anchorHandle;
		internal Hashtable cachedIcons;
		internal int expandLevel;
		internal bool allowZipFoldersFlag;
		internal bool hideSelectionFlag;
		internal bool isDisposing;
		internal IntPtr comboHandle;
		internal IntPtr listHandle;
		private IntPtr secondaryPidlHandle;
		private IntPtr defaultImageHandle;
		internal bool rightToLeftLayoutEnabled;
		private InitializeEventHandler initializeHandlers;
		private NodeAttributes nodeAttributesFlags;
		internal DragOverEffects dragOverEffect;
		internal ShellFolder shellIcons;
		internal CompareCallbackHost primaryCompareCallback;
		internal CompareCallbackHost secondaryCompareCallback;
		private CompareNodesEventHandler compareNodesHandlers;
		private FolderViewDropTarget layoutManager;
		private ShellImageListType smallImageListType;
		private ShellImageListType largeImageListType;
		private FolderViewEventHandler queryNodeCheckStateHandler;
		private Utilities utilities;
		internal IntPtr focusHandle;
		internal IntPtr editHandle;
		internal bool isHandleCreated;
		private ContextMenuHost contextMenuHost;
		private FolderViewDrawMode drawMode;
		private DrawNodeEventHandler drawNodeHandlers;
		private BeforeNodeSortEventHandler beforeNodeSortHandlers;
		private System.EventHandler handleCreatedHandlers;

		/// <summary>
		/// Initialised when the field is declared, so it already exists before the constructor body
		/// runs, unlike nodeTable and cachedIcons, which the constructor creates.
		/// </summary>
		internal Hashtable nodeCache = new Hashtable(10);
		private bool showLines = true;
		internal StringResourceManager resourceManager = new StringResourceManager();
		private ArrayList pendingNodes = new ArrayList();
		/// <summary>
		/// Read from the resource string table once per instance, when the field is initialised
		/// during construction.
		/// </summary>
		internal string emptyText = ResourceStringTable.ReadString(3334);
		private bool isAutoScroll = false;
		private IntPtr nullHandle = IntPtr.Zero;
		private bool isSelectionLocked = false;
		private int maxIconWidth = int.MaxValue;
		private bool isTopLevelDrag = false;
		private int backgroundColorArgb = -16777216;
		internal int selectedIndexCache = -1;
		internal bool navigateOnSet = true;
		internal bool useDoubleBuffer = false;
		private bool isAvailable = false;
		private bool availabilityChecked = false;

		/// <summary>
		/// Static, so every FolderView instance in the process shares this one value rather than
		/// having its own.
		/// </summary>
		internal static string lastDisplayName = null;

		/// <summary>Initializes a new instance of the <see cref="FolderView"/> class. This is the constructor for the FolderView class.</summary>
		public FolderView()
		{
			// With UserPaint off, Windows Forms leaves painting to the native window class chosen
			// in CreateParams instead of drawing through OnPaint.
			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, false);
			base.AllowDrop = false;

			visualStyleMode = 2;
			license = null;
			// LicenseManager.Validate throws a LicenseException when no valid license is granted,
			// so an unlicensed construction stops here, before any of the remaining fields are
			// set.
			license = System.ComponentModel.LicenseManager.Validate(typeof(FolderView), this);
			visualStyleMode = 2;
			fileViewControl = null;
			outerControl = null;
			// Initial capacities only; both tables grow as entries are added.
			cachedIcons = new Hashtable(50);
			nodeTable = new Hashtable(40);

			utilities = new Utilities(this);

			// The two comparison delegates are kept in fields for the control's lifetime: the
			// first wraps CompareItemsForSort and the second CompareItemsCustom.
			primaryCompareCallback = new CompareCallbackHost(CompareItemsForSort);
			secondaryCompareCallback = new CompareCallbackHost(CompareItemsCustom);

			// Defaults follow the current system window colors at construction time and are not
			// re-read here if the system colors change later.
			backColor = ColorTranslator.ToWin32(SystemColors.Window);
			foreColor = ColorTranslator.ToWin32(SystemColors.WindowText);

			hasFocusCue = true;
			hasPendingRefresh = false;
			propagateCheckState = false;
			pendingLayoutCount = 0;
			showRoot = true;
			ownerDrawEnabled = true;
			// The chained assignment clears both flags at once; the same pattern sets isRendering
			// and isSorted to true and clears wantsHorizontalScroll and isCollapsing below.
			allowEditing = isLoading = false;
			dropTargetHandle = IntPtr.Zero;
			rowHeightMode = 2;
			showTooltips = false;
			rootFolder = null;
			tooltipDelay = 600;
			sortEnabled = true;
			isResizing = true;
			treeLinesVisible = true;
			multiSelectEnabled = false;
			hideHiddenFiles = true;
			indentWidth = 19;
			autoExpandEnabled = false;
			selectedItem = null;
			hotItemIndex = 0;
			tooltipProvider = null;
			headerHandle = IntPtr.Zero;
			isInitialized = false;
			isRendering = isSorted = true;
			wantsHorizontalScroll = isCollapsing = false;
			lastSelectionFlags = 0;
			lastHitTestCode = 0;
			isDragging = false;
			// The default selection mask combines two NodeAttributes flags with a bitwise OR.
			selectionAttributes = NodeAttributes.FilesysAncestor | NodeAttributes.FileSys;
			layoutManager = new FolderViewDropTarget(this);
			canEditLabels = true;
			allowZipFoldersFlag = false;
			hideSelectionFlag = false;
			isDisposing = false;
			nodeFactory = NativeMethods.GetMalloc();
			desktopFolder = NativeMethods.GetDesktopFolder();
			pendingFocusHandle = NativeMethods.NullHandle;
			secondaryPidlHandle = NativeMethods.NullHandle;
			defaultImageHandle = NativeMethods.NullHandle;
			focusHandle = NativeMethods.NullHandle;
			editHandle = NativeMethods.NullHandle;
			isHandleCreated = false;
			contextMenuHost = null;
			// Drag-over starts out allowing every effect that DragOverEffects.All covers.
			dragOverEffect = DragOverEffects.All;
		}
		#endregion

		#region Events
		/// <summary>
		/// With custom accessors, += on a null field simply stores the delegate, and -= of a
		/// handler that was never added leaves the field unchanged.
		/// </summary>
		public event AfterExpandHandler AfterExpand
		{
			add { afterExpandHandlers += value; }
			remove { afterExpandHandlers -= value; }
		}

		public event AfterCheckHandler AfterCheck
		{
			add { afterCheckHandlers += value; }
			remove { afterCheckHandlers -= value; }
		}

		public event AfterCollapseHandler AfterCollapse
		{
			add { afterCollapseHandlers += value; }
			remove { afterCollapseHandlers -= value; }
		}

		public event NodeAddHandler NodeAdd
		{
			add { nodeAddHandlers += value; }
			remove { nodeAddHandlers -= value; }
		}

		public event NodeDeleteHandler NodeDelete
		{
			add { nodeDeleteHandlers += value; }
			remove { nodeDeleteHandlers -= value; }
		}

		public event AfterSelectHandler AfterSelect
		{
			add { afterSelectHandlers += value; }
			remove { afterSelectHandlers -= value; }
		}

		public event ContextMenuHintHandler ContextMenuHint
		{
			add { contextMenuHintHandlers += value; }
			remove { contextMenuHintHandlers -= value; }
		}

		public event CustomContextMenuItemSelectHandler CustomContextMenuItemSelect
		{
			add { customContextMenuItemSelectHandlers += value; }
			remove { customContextMenuItemSelectHandlers -= value; }
		}

		public event NodeRightClickHandler NodeRightClick
		{
			add { nodeRightClickHandlers += value; }
			remove { nodeRightClickHandlers -= value; }
		}

		public event BeforeSelectHandler BeforeSelect
		{
			add { beforeSelectHandlers += value; }
			remove { beforeSelectHandlers -= value; }
		}

		public event BeforeExpandHandler BeforeExpand
		{
			add { beforeExpandHandlers += value; }
			remove { beforeExpandHandlers -= value; }
		}

		public event BeforeCollapseHandler BeforeCollapse
		{
			add { beforeCollapseHandlers += value; }
			remove { beforeCollapseHandlers -= value; }
		}

		public event BeforeCheckHandler BeforeCheck
		{
			add { beforeCheckHandlers += value; }
			remove { beforeCheckHandlers -= value; }
		}

		public event BeforeLabelEditHandler BeforeLabelEdit
		{
			add { beforeLabelEditHandlers += value; }
			remove { beforeLabelEditHandlers -= value; }
		}

		public event AfterLabelEditHandler AfterLabelEdit
		{
			add { afterLabelEditHandlers += value; }
			remove { afterLabelEditHandlers -= value; }
		}

		public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute
		{
			add { beforeShellCommandExecute += value; }
			remove { beforeShellCommandExecute -= value; }
		}

		public event GetInfoTipEventHandler GetInfoTip
		{
			add { getInfoTipHandler += value; }
			remove { getInfoTipHandler -= value; }
		}

		public event FolderViewDragStartEventHandler FolderViewDragStart
		{
			add { dragStartHandler += value; }
			remove { dragStartHandler -= value; }
		}

		public event FolderViewDragOverEventHandler FolderViewDragOver
		{
			add { dragOverHandler += value; }
			remove { dragOverHandler -= value; }
		}

		public event FolderViewDragDropEventHandler FolderViewDragDrop
		{
			add { dragDropHandler += value; }
			remove { dragDropHandler -= value; }
		}

		public event PopupContextMenuEventHandler PopupContextMenu
		{
			add { popupContextMenuHandlers += value; }
			remove { popupContextMenuHandlers -= value; }
		}

		/// <summary>
		/// Subscribers to NodeClick land in afterSelectHandler, not in the field behind
		/// AfterSelect, so the two events keep separate handler lists.
		/// </summary>
		public event FolderViewEventHandler NodeClick
		{
			add { afterSelectHandler += value; }
			remove { afterSelectHandler -= value; }
		}

		/// <summary>
		/// Subscribers to NodeDoubleClick land in afterExpandHandler, which is separate from
		/// afterExpandHandlers behind AfterExpand.
		/// </summary>
		public event FolderViewEventHandler NodeDoubleClick
		{
			add { afterExpandHandler += value; }
			remove { afterExpandHandler -= value; }
		}
		#endregion

		// everything that is disposable should be disposed here
		protected override void Dispose(bool disposing)
		{
			// The base control is disposed first. The license is released only on an explicit
			// Dispose; when disposing is false, as during finalization, the license field is left
			// alone.
			base.Dispose(disposing);

			if (disposing)
				if (license != null)
				{
					license.Dispose(); license = null;
				}
		}

		#region Version-dependent properties
		/// <summary>Gets or sets a value indicating whether the control is laid out from right to left.</summary>
		[DefaultValue(false), Category("FolderView Properties"), Description("Gets or sets a value indicating whether the control is laid out from right to left.")]
		public virtual bool RightToLeftLayout
		{
			get { return rightToLeftLayoutEnabled; }

			set
			{
				// Only a real change triggers RecreateHandle, which destroys and rebuilds the
				// native window so CreateParams is read again; setting the current value does
				// nothing.
				if (value != rightToLeftLayoutEnabled)
				{
					rightToLeftLayoutEnabled = value;
					// re-create handle
					RecreateHandle();
				}
			}
		}
		#endregion
		#region Version-dependent overriden properties
		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get
			{
				System.Windows.Forms.CreateParams cp = base.CreateParams;

				// The native window class name comes from the resource string table, replacing the
				// class name supplied by base.CreateParams.
				cp.ClassName = ResourceStringTable.ReadString(1271);

				// visualStyleMode 2 adds a sunken client edge and 1 adds a plain border; any other
				// value adds neither. The constructor sets the mode to 2.
				if (visualStyleMode == 2)
					cp.ExStyle |= (int)512;             // WS_EX_CLIENTEDGE
				else if (visualStyleMode == 1)
					cp.Style |= (int)0x800000;          // Border

				// With RightToLeft Yes and RightToLeftLayout true, the whole window is mirrored
				// and the method returns at once, so TVS_RTLREADING is never added. For mode 2,
				// ExStyle then gains 0x200 | 0x400000 = 0x400200 before the 0x7000 bits are
				// cleared.
				if (this.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
				{
					if (RightToLeftLayout)
					{
						// mirror the window layout (WS_EX_LAYOUTRTL)
						cp.ExStyle |= (int)0x400000;

						// Turn off right-align, RTL reading and left scrollbar bits if present
						cp.ExStyle &= ~0x00007000;
						return cp;
					}

					// Reached only when RightToLeft is Yes but mirroring is off, so text reads
					// right to left inside an unmirrored window.
					cp.Style |= (int)0x0040;  // TVS_RTLREADING
				}

				// When RightToLeft is not Yes, only the border bits chosen above differ from the
				// base parameters.
				return cp;
			}
		}
		#endregion
	}
}
