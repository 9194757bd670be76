/*
 * Holds the constants, fields, constructors, disposal and first block of public events for a
 * WinForms control that lists shell folder contents. The numeric constants split menu command IDs,
 * drag-and-drop permission bits, timer IDs and private window messages into ranges and values that
 * other parts of the class compare against. Both public constructors end in a call to Init, and
 * Dispose releases the license object before handing off to Control. Each event here keeps its
 * subscribers in a private delegate field and changes it only through an
 * Interlocked.CompareExchange retry loop, so concurrent subscribe and unsubscribe calls cannot
 * overwrite each other. A static constructor looks up one shell32 export once per process.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel.Design;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Shell;

namespace LogicNP.FileViewControl
{
   [Designer("LogicNP.FileViewControl.Design.FileViewDesigner, LogicNP.FileView.Design"), Description("Windows-Explorer like folder/file browsing functionality in your own form!"), DefaultEvent("AfterSelectionChange")]
   internal partial class FileView : Control
   {
      #region variable declarations

      /// <summary>
      /// Fixed heights used for the "New" entries of the background menu, which is 4 larger than
      /// the icon height beside it.
      /// </summary>
      internal const int NEW_BACKGROUND_MENUHEIGHT = 20;
      internal const int NEW_BACKGROUND_ICONHEIGHT = 16;
      /// <summary>
      /// Private message number kept apart from the SMPM_ message block further down; its value is
      /// not related to SMPM_FIRST.
      /// </summary>
      internal const int WM_SHNOTIFY = 0x4400;
      /// <summary>
      /// View-mode and background menu command IDs run 1 to 13 with no gaps. They stay below
      /// MENUID_ARRANGEICONS_START (100), so a single ID never matches both a fixed command and a
      /// range below.
      /// </summary>
      internal const int MENUID_VIEW_ASWEBSITE = 1;
      internal const int MENUID_VIEW_ASTHUMBNAILS = 2;
      internal const int MENUID_VIEW_ASLARGEICONS = 3;
      internal const int MENUID_VIEW_ASSMALLICONS = 4;
      internal const int MENUID_VIEW_ASLIST = 5;
      internal const int MENUID_VIEW_ASDETAILS = 6;
      internal const int MENUID_ARRANGEICONS_AUTOARRANGE = 7;
      internal const int MENUID_ARRANGEICONS_LINEUPICONS = 8;
      internal const int MENUID_REFRESH = 9;
      internal const int MENUID_PASTE = 10;
      internal const int MENUID_PASTESHORTCUT = 11;
      internal const int MENUID_PROPERTIES = 12;
      internal const int MENUID_SHOWINGROUPS = 13;
      /// <summary>
      /// Command ranges are laid end to end without overlap: arrange-icons 100–199, new folder 200,
      /// new shortcut 201, other new items 202–299, extensions 300–400, and custom items from 1000
      /// up with no upper constant. For example, ID 250 is in the NEW_ITEMSTART..NEW_ITEMEND span,
      /// and ID 1003 is the fourth custom slot counting from MENUID_CUSTOM_START.
      /// </summary>
      internal const int MENUID_ARRANGEICONS_START = 100;
      internal const int MENUID_ARRANGEICONS_END = 199;
      internal const int MENUID_NEW_FOLDER = 200;
      internal const int MENUID_NEW_SHORTCUT = 201;
      internal const int MENUID_NEW_ITEMSTART = 202;
      internal const int MENUID_NEW_ITEMEND = 299;
      internal const int MENUID_EXTENSION_START = 300;
      internal const int MENUID_EXTENSION_END = 400;
      internal const int MENUID_CUSTOM_START = 1000;
      /// <summary>
      /// Lower and upper bounds of a command-ID window. END_CMDID equals Int16.MaxValue, so an ID
      /// in this window also fits a signed 16-bit value.
      /// </summary>
      private const int START_CMDID = 10;
      private const int END_CMDID = 32767;
      /// <summary>
      /// Group identifier kept as a literal. Do not change it without changing every place that
      /// compares a group ID against it.
      /// </summary>
      private const int GROUPID_CUSTOMITEMS = -2147483416;
      /// <summary>
      /// Drag-and-drop permission bits: DD_INTERNAL is 1, DD_DROP_ON_EXTERNAL is 2 and
      /// DD_DROP_FROM_EXTERNAL is 4. DD_UNRESTRICTED (7) is all three ORed together. For example, a
      /// value of 5 allows internal drags plus drops coming from outside, but not dropping onto
      /// other windows.
      /// </summary>
      internal const int DD_NONE = 0;
      internal const int DD_UNRESTRICTED = 7;
      internal const int DD_INTERNAL = 1;
      internal const int DD_DROP_ON_EXTERNAL = 2;
      internal const int DD_DROP_FROM_EXTERNAL = 4;
      /// <summary>
      /// DD_STARTFLAG is 3, which is DD_INTERNAL | DD_DROP_ON_EXTERNAL: the two bits that involve
      /// dragging items out of this view. The ENTER and DROP flags below reuse the values 1, 2 and
      /// 4, so they can be tested against the same masks.
      /// </summary>
      internal const int DD_STARTFLAG = 3;
      internal const int DD_EXTERNAL_ENTER_FLAG = 4;
      internal const int DD_INTERNAL_ENTER_FLAG = 1;
      internal const int DD_INTERNAL_DROP_FLAG = 1;
      internal const int DD_EXTERNAL_DROP_FLAG = 2;
      /// <summary>
      /// Timer IDs 10, 11 and 9999 are all different from one another, so one timer handler can
      /// tell them apart by ID.
      /// </summary>
      private const int REFRESHTIMER = 10;
      private const int COLUMNDIVIDER_DBLCLICKED_TIMER = 11;
      private const int GETDISPINFO_TIMER = 9999;
      /// <summary>
      /// Private message numbers are all offsets from SMPM_FIRST (0xAFFF) plus 5 plus 0 to 6. For
      /// example, SMPM_REFRESH is 0xAFFF + 6 = 0xB005. The constants are not declared in numeric
      /// order (RESELECTOLDITEM is +4 but appears before THUMBNAILEXTRACTED at +2), so check every
      /// offset before adding a new one.
      /// </summary>
      private const int SMPM_FIRST = 0xAFFF;
      private const int SMPM_SYNCPIDL_HOLDAUTOUPDATEONCURRENTFOLDER = (SMPM_FIRST + 5);
      private const int SMPM_REFRESH = (SMPM_FIRST + 5) + 1;
      private const int SMPM_RESELECTOLDITEM = (SMPM_FIRST + 5) + 4;
      private const int SMPM_THUMBNAILEXTRACTED = (SMPM_FIRST + 5) + 2;
      private const int SMPM_CHECK_LICENSE = (SMPM_FIRST + 5) + 3;
      private const int SMPM_FOLDERVIEW_REFRESHSELETEDNODE = (SMPM_FIRST + 5) + 6;
      /// <summary>
      /// Overlay IDs 100 and 101 have the same values as MENUID_ARRANGEICONS_START and the first
      /// arrange-icons command. Keep overlay IDs and menu IDs in separate lookups.
      /// </summary>
      internal const int ID_SHORTCUT_OVERLAY = 100;
      internal const int ID_SHARE_OVERLAY = 101;

      /// <summary>
      /// Released and set to null in Dispose(true), so disposing a second time skips it.
      /// </summary>
      private System.ComponentModel.License license;
      internal string licKey = @"\\192.168.1.1\IntraNet\";


      /// <summary>
      /// Related controls stored as plain Control references. They pair with the MethodInfo fields
      /// below, which are invoked through reflection instead of being called through a typed
      /// interface.
      /// </summary>
      private Control folderview,combo;

      private MethodInfo folderMethod, comboMethod;
      internal bool showSortColumnShaded = true;
      private bool synchF;
      /// <summary>
      /// Hashtables created with an initial capacity of 10. They grow as entries are added, so 10
      /// is not an upper limit.
      /// </summary>
      private Hashtable colWidthMap = new Hashtable(10);
      private StringResourceManager sr = new StringResourceManager();
      private Utilities utilities;

      // Property backup fields
      private bool enableVistaTheme = true;
      internal bool autoSort = true;

      /// <summary>
      /// Starts at Int32.MaxValue rather than 0, so this value is above any ID in the
      /// START_CMDID..END_CMDID window until it is assigned.
      /// </summary>
      private int startCmd = Int32.MaxValue;

      /// <summary>
      /// Backing delegates for the event accessors. Each one is null while it has no subscribers,
      /// so code that raises an event must check for null first.
      /// </summary>
      private AfterFillEventHandler afterFillHandler;
      private AfterItemAddEventHandler afterItemAddHandler;
      private AfterSelectionChangeEventHandler afterSelectionChangeHandler;
      private BackgroundRightClickEventHandler backgroundRightClickHandler;
      private BeforeColumnAddEventHandler beforeColumnAddHandler;
      private BeforeColumnSortEventHandler beforeColumnSortHandler;
      private BeforeFillEventHandler beforeFillHandler;
      private BeforeItemDeleteEventHandler beforeItemDeleteHandler;
      private BeforeSelectionChangeEventHandler beforeSelectionChangeHandler;
      /// <summary>
      /// Has the same delegate type as beforeSelectionChangeHandler but is a separate field, so
      /// BeforeFocusedItemChange and BeforeSelectionChange subscribers never see each other's
      /// notifications.
      /// </summary>
      private BeforeSelectionChangeEventHandler beforeFocusedItemChangeHandler;
      private BeforeLabelEditEventHandler beforeLabelEditHandler;
      private CustomContextMenuItemSelectEventHandler customContextMenuItemSelectHandler;
      private AfterLabelEditEventHandler afterLabelEditHandler;
      private ItemCheckingEventHandler itemCheckingHandler;
      private ItemClickEventHandler itemClickHandler;
      private ItemDblClickEventHandler itemDblClickHandler;
      private ItemRightClickEventHandler itemRightClickHandler;
      private CompareItemsEventHandler compareItemsHandler;
      private ContextMenuHintEventHandler contextMenuHintHandler;
      private CurrentFolderChangedEventHandler currentFolderChangedHandler;
      private BeforeShellCommandExecuteHandler beforeShellCommandExecuteHandler;
      private GetInfoTipEventHandler getInfoTipHandler;
      private FileViewDragStartEventHandler fileViewDragStartHandler;
      private FileViewDragOverEventHandler fileViewDragOverHandler;
      private FileViewDragDropEventHandler fileViewDragDropHandler;
      private PopupContextMenuEventHandler popupContextMenuHandler;
      private HeaderRightClickEventHandler headerRightClickHandler;

      internal bool rightToLeftLayout;

      internal bool @internal;
      private bool ignoreAutoUpdate;

      internal bool m_sbm;
      internal int m_hsb;
      internal IntPtr bmpAscending;
      internal IntPtr bmpDescending;

      private int bkColor, foreColor;

      private String m_filePattern;


      private int pos, posChecked;
      private bool m_bCancel;
      private ListViewCompareProc compareProcNormal;
      private ListViewCompareProc compareProcByInt;
      private ListViewCompareProc compareProcByName;
      private ListViewCompareProc compareProcCustom;
      private ListViewCompareProc compareProcGroups;
      internal uint keyState;
      internal uint dragmode;
      internal uint dragItemAttribs;
      internal int itemOld;
      internal bool allowMove;
      /// <summary>
      /// Two separate lists: columns and customColumns are filled independently, so a column index
      /// in one does not correspond to the same index in the other.
      /// </summary>
      internal ArrayList columns = new ArrayList(10);
      internal ArrayList customColumns = new ArrayList(10);
      internal bool des;
      internal int hditem;
      internal short wndStyle;
      private int lastColumnDividerDblClicked;
      /// <summary>
      /// Starts as IntPtr.Zero until a window handle is stored here. Compare it against zero, not
      /// against INVALID_HANDLE_VALUE, which dirWatchHandle uses as its starting value.
      /// </summary>
      internal IntPtr hWnd = IntPtr.Zero;
      /// <summary>
      /// Left null instead of set to an empty list, so code that reads it has to handle null.
      /// </summary>
      private ArrayList backMenuExtensions = null;
      private bool handleCreatedOnce;
      internal bool m_suid;
      internal int shellPidlFormat;
      internal ArrayList shellNewItems = new ArrayList(10);
      private DropTargetImpl dropTarget;
      private bool m_add;
      private bool filesystem;
      private bool m_sit;
      internal bool m_ale;
      internal IContextMenu lpcm;
      internal IContextMenu2 lpcm2;
      internal IShellDetails isd;
      private Hashtable fileTypeMap = new Hashtable(10);
      private int cnt;
      private int currentlevel;
      private Hashtable iconIndexMapSmall = new Hashtable(10);
      private Hashtable iconIndexMapLarge = new Hashtable(10);
      /// <summary>
      /// Shared by internal members (not private), so other parts of the class can read and change
      /// this map directly.
      /// </summary>
      internal Hashtable nodeMap = new Hashtable(10);
      private int notify;
      private IShellIcon icon;
      internal bool m_shi;
      internal bool m_sf;
      internal bool m_au;
      private bool dofiltering;
      internal bool m_ssf;
      internal bool m_scb;
      internal bool m_sgl;
      internal bool m_frs;
      internal bool m_fsb;
      internal bool m_ts;
      internal bool hotTracking;
      internal bool m_adif;
      internal int dda;
      internal bool m_afe;
      internal int m_style;
      internal bool m_scm;
      internal bool m_ams;
      private bool m_dkh;
      /// <summary>
      /// Paired lists. An entry in customMenuItemStates belongs with the entry at the same index in
      /// customMenuItems, so both lists must be added to and removed from together.
      /// </summary>
      internal ArrayList customMenuItems = new ArrayList(10);
      internal ArrayList customMenuItemStates = new ArrayList(10);
      internal bool m_reportview;
      /// <summary>
      /// The only collection here without an explicit initial capacity; it starts with the default
      /// capacity.
      /// </summary>
      ArrayList activeSyncVShellViews = new ArrayList();
      private IShellIconOverlay overlay;
      internal IconArrangement iconArrangement;
      internal IntPtr startingfolder, currentfolder;
      internal IShellFolder currentlpsf;
      internal IShellFolder desktop;
      internal IMalloc lpMalloc;
      internal string currExtension;
      internal string templateDir;
      internal string currExtensionDesc;
      internal string currExtensionShellNewKeyPath = null;

      private bool shellNewItemsFilled;
      private int maxWidthShellNewItemMenu;

      /// <summary>
      /// Static, so every FileView instance in the process shares the single lookup done in the
      /// static constructor below.
      /// </summary>
      private static IntPtr SHCreateItemFromIDListFP;

      static FileView()
      {
      // Gets a handle to shell32.dll without loading it. If the module is not already loaded, the
      // handle is zero and the lookup is skipped, so SHCreateItemFromIDListFP stays IntPtr.Zero.
      // Callers must check for zero before calling through the pointer.
      IntPtr hdl=Win32.GetModuleHandleA("shell32.dll");
      if(hdl != IntPtr.Zero)
      {
      // Returns zero if shell32 has no export by this name, which again leaves the field at
      // IntPtr.Zero.
      SHCreateItemFromIDListFP=Win32.GetProcAddress(hdl,"SHCreateItemFromIDList");
      }
      }

      #region ListViewThings etc.
      /// <summary>
      /// Hashtable holding the current group entries for the list view. It is created empty with an
      /// initial capacity of 10.
      /// </summary>
      private Hashtable groupMap = new Hashtable(10);
      /// <summary>
      /// Native image list handles. They all start as IntPtr.Zero until created or fetched.
      /// </summary>
      private IntPtr imlThumb;//thumbnail image list
      private IntPtr imlSmall;
      private IntPtr imlLarge;
      private IntPtr hImgSmallSys;
      private IntPtr hImgLargeSys;
      private IntPtr hImgExtraLargeSys;
      /// <summary>
      /// Overlay counters kept separately for the large, small and thumbnail image lists, because
      /// each image list numbers its overlays independently.
      /// </summary>
      private int overlayIndexCntLarge;
      private int overlayIndexCntSmall;
      #endregion

      bool m_hdd;
      internal int currCmd;
      internal IShellFolder2 isf2;
      bool inFillListView;
      IntPtr imgListState;
      bool allowZipFolders;
      private bool hs;
      ICategorizer currCat;
      internal Char currentItemFirstChar;
      bool enabledGroupView;
      bool isGroupViewEnabled;
      string lastSortedColumnName = null;
      bool enableColumnIcons;
      int overlayIndexCntThumb, thumbCX, thumbCY;
      FileViewDrawMode drawMode;
      bool isEditing;
      ThreadProc tProc;
      private InitializeEventHandler initializeHandler;
      internal bool dragItemsInPositionalOrder;
      private bool holdAutoUpdateOnCurrentFolder;
      internal IntPtr hWndNextCBViewer;
      internal bool callingSetClipboardViewer;
      internal ArrayList itemsGhosted;
      private int scrollID;
      private bool hideColumnHeaders;
      private bool selectedItemHasBorder;
      private IntPtr hThreadDirWatch;
      private string currentPath;
      private ItemUnderliningStyle itemUnderliningStyle;
      private ItemActivationStyle itemActivationStyle;
      private GetItemThumbnailEventHandler getItemThumbnailHandler;
      private int itemForThumbailExtraction;
      private int scrollIDCurrentRun;
      private IntPtr lpifq;
      private DrawItemEventHandler drawItemHandler;
      /// <summary>
      /// Declared with its full namespace because System.Windows.Forms.Integration is not among the
      /// using directives.
      /// </summary>
      internal System.Windows.Forms.Integration.WindowsFormsHost host;
      private bool isWin7;
      private bool isWin7_initialized;
      /// <summary>
      /// Both are created with the same constructor arguments (false, true) when the object is
      /// built, so they exist before any constructor body runs.
      /// </summary>
      private Event m_eventEnd = new Event(false, true);
      private Event m_eventExtractThumbnail = new Event(false, true);
      /// <summary>
      /// Starts at INVALID_HANDLE_VALUE, not IntPtr.Zero. A test for whether a watch handle is open
      /// has to compare against this value.
      /// </summary>
      private IntPtr dirWatchHandle = Win32.INVALID_HANDLE_VALUE;
      private AutoBoolean borderStyle = AutoBoolean.Auto;
      /// <summary>
      /// Created with an initial count of 0 and a maximum of 100. A wait on it blocks until
      /// something releases it at least once.
      /// </summary>
      private Semaphore m_eventStartDirWatch = new Semaphore(0, 100);
      /// <summary>
      /// Starts at -1, which is never a valid column index, so no column counts as current until
      /// one is assigned.
      /// </summary>
      private int currColumn = -1;
      /// <summary>
      /// These two options default to enabled, along with showSortColumnShaded, enableVistaTheme
      /// and autoSort above.
      /// </summary>
      private bool columnHeadersClickable = true;
      private bool allowDragDropItemOrdering = true;
      #endregion variable declarations

      #region ctors, init
      /// <summary>
      /// Parameterless constructor used when the control is created directly. It goes straight to
      /// Init.
      /// </summary>
      public FileView()
      {
      Init();
      }

      /// <summary>
      /// Designer-style constructor. The control is added to the container first, then Init runs,
      /// so the container knows about the control even while Init is running. A null container
      /// throws before Init is reached.
      /// </summary>
      public FileView(System.ComponentModel.IContainer container)
      {
         container.Add(this);
         Init();
      }

      #endregion ctors

      #region Dispose
      /// <summary>
      /// Only frees managed resources when disposing is true. On the finalizer path (false) the
      /// license is not touched. In both cases base.Dispose runs last so Control can release its
      /// window handle.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (license != null)
            {
               license.Dispose();
               license = null;
            }
         }
         base.Dispose(disposing);
      }
      #endregion Dispose


      #region events
      /// <summary>
      /// Add and remove keep retrying until no other thread has changed afterFillHandler between
      /// the read and the swap. CompareExchange writes the combined delegate only if the field
      /// still holds expected, and returns what the field held before. For example, if two threads
      /// subscribe at the same moment and thread A swaps first, thread B gets A's result back,
      /// which is not its expected value, so B reads again and combines onto A's list. Neither
      /// subscriber is lost.
      /// </summary>
      [Description("Occurs after FileView fills itself with items from a new folder")]
      public event AfterFillEventHandler AfterFill
      {
         add
         {
            AfterFillEventHandler actual;
            AfterFillEventHandler expected;
            do
               {
               expected = afterFillHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref afterFillHandler, (AfterFillEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         // Delegate.Remove returns the same list unchanged if value was never subscribed. The
         // exchange then puts the same delegate back and the loop ends after one pass.
         remove
         {
            AfterFillEventHandler actual;
            AfterFillEventHandler expected;
            do
               {
               expected = afterFillHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref afterFillHandler, (AfterFillEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);

         }
      }

      /// <summary>
      /// Same retry pattern as AfterFill, applied to afterItemAddHandler. Only a swap that succeeds
      /// ends the loop.
      /// </summary>
      [Description("Occurs after an item is added to FileView")]
      public event AfterItemAddEventHandler AfterItemAdd
      {
         add
         {
            AfterItemAddEventHandler actual;
            AfterItemAddEventHandler expected;
            do
               {
               expected = afterItemAddHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref afterItemAddHandler, (AfterItemAddEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);
         }
         remove
         {
            AfterItemAddEventHandler actual;
            AfterItemAddEventHandler expected;
            do
               {
               expected = afterItemAddHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref afterItemAddHandler, (AfterItemAddEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Subscribers are combined into afterSelectionChangeHandler without locking. Adding the same
      /// handler twice puts it in the list twice.
      /// </summary>
      [Description("Occurs after an item's selection state has changed")]
      public event AfterSelectionChangeEventHandler AfterSelectionChange
      {
         add
         {
            AfterSelectionChangeEventHandler actual;
            AfterSelectionChangeEventHandler expected;
            do
               {
               expected = afterSelectionChangeHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref afterSelectionChangeHandler, (AfterSelectionChangeEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         // Removes only the last occurrence of value from the list. A handler added twice has to
         // be removed twice before it stops being called.
         remove
         {
            AfterSelectionChangeEventHandler actual;
            AfterSelectionChangeEventHandler expected;
            do
               {
               expected = afterSelectionChangeHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref afterSelectionChangeHandler, (AfterSelectionChangeEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Lock-free subscription for the background context menu event. It writes only
      /// backgroundRightClickHandler.
      /// </summary>
      [Description("Occurs before the background context menu of a folder is about to be displayed")]
      public event BackgroundRightClickEventHandler BackgroundRightClick
      {
         add
         {
            BackgroundRightClickEventHandler actual;
            BackgroundRightClickEventHandler expected;
            do
               {
               expected = backgroundRightClickHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref backgroundRightClickHandler, (BackgroundRightClickEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            BackgroundRightClickEventHandler actual;
            BackgroundRightClickEventHandler expected;
            do
               {
               expected = backgroundRightClickHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref backgroundRightClickHandler, (BackgroundRightClickEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// The loop reads beforeColumnAddHandler fresh on every pass, so a retry always combines onto
      /// the latest list.
      /// </summary>
      [Description("Occurs before the column is about to be added")]
      public event BeforeColumnAddEventHandler BeforeColumnAdd
      {
         add
         {
            BeforeColumnAddEventHandler actual;
            BeforeColumnAddEventHandler expected;
            do
               {
               expected = beforeColumnAddHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeColumnAddHandler, (BeforeColumnAddEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);
         }
         remove
         {
            BeforeColumnAddEventHandler actual;
            BeforeColumnAddEventHandler expected;
            do
               {
               expected = beforeColumnAddHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeColumnAddHandler, (BeforeColumnAddEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Same compare-and-swap accessor pair, operating on beforeColumnSortHandler.
      /// </summary>
      [Description("Occurs before a column is about to be sorted")]
      public event BeforeColumnSortEventHandler BeforeColumnSort
      {
         add
         {
            BeforeColumnSortEventHandler actual;
            BeforeColumnSortEventHandler expected;
            do
               {
               expected = beforeColumnSortHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeColumnSortHandler, (BeforeColumnSortEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);
         }
         remove
         {
            BeforeColumnSortEventHandler actual;
            BeforeColumnSortEventHandler expected;
            do
               {
               expected = beforeColumnSortHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeColumnSortHandler, (BeforeColumnSortEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Subscribing null makes Combine return expected unchanged, so the loop puts the same
      /// delegate back and exits.
      /// </summary>
      [Description("Occurs before FileView fills itself with items from a new folder")]
      public event BeforeFillEventHandler BeforeFill
      {
         add
         {
            BeforeFillEventHandler actual;
            BeforeFillEventHandler expected;
            do
               {
               expected = beforeFillHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeFillHandler, (BeforeFillEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            BeforeFillEventHandler actual;
            BeforeFillEventHandler expected;
            do
               {
               expected = beforeFillHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeFillHandler, (BeforeFillEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Retry loop for beforeItemDeleteHandler. A failed swap happens only when another add or
      /// remove changed the field first.
      /// </summary>
      [Description("Occurs before an item is about to be deleted")]
      public event BeforeItemDeleteEventHandler BeforeItemDelete
      {
         add
         {
            BeforeItemDeleteEventHandler actual;
            BeforeItemDeleteEventHandler expected;
            do
               {
               expected = beforeItemDeleteHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeItemDeleteHandler, (BeforeItemDeleteEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);
         }
         remove
         {
            BeforeItemDeleteEventHandler actual;
            BeforeItemDeleteEventHandler expected;
            do
               {
               expected = beforeItemDeleteHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeItemDeleteHandler, (BeforeItemDeleteEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Updates beforeSelectionChangeHandler only. BeforeFocusedItemChange below has the same
      /// delegate type but a different field.
      /// </summary>
      [Description("Occurs before an item's selection state change")]
      public event BeforeSelectionChangeEventHandler BeforeSelectionChange
      {
         add
         {
            BeforeSelectionChangeEventHandler actual;
            BeforeSelectionChangeEventHandler expected;
            do
               {
               expected = beforeSelectionChangeHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeSelectionChangeHandler, (BeforeSelectionChangeEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);
         }
         remove
         {
            BeforeSelectionChangeEventHandler actual;
            BeforeSelectionChangeEventHandler expected;
            do
               {
               expected = beforeSelectionChangeHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeSelectionChangeHandler, (BeforeSelectionChangeEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Although it uses BeforeSelectionChangeEventHandler, this event stores its subscribers in
      /// beforeFocusedItemChangeHandler, so subscribing here has no effect on
      /// BeforeSelectionChange.
      /// </summary>
      [Description("Occurs before an item's focused state changes")]
      public event BeforeSelectionChangeEventHandler BeforeFocusedItemChange
      {
         add
         {
            BeforeSelectionChangeEventHandler actual;
            BeforeSelectionChangeEventHandler expected;
            do
               {
               expected = beforeFocusedItemChangeHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeFocusedItemChangeHandler, (BeforeSelectionChangeEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            BeforeSelectionChangeEventHandler actual;
            BeforeSelectionChangeEventHandler expected;
            do
               {
               expected = beforeFocusedItemChangeHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeFocusedItemChangeHandler, (BeforeSelectionChangeEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Subscription list for the pre-rename event, updated with the same compare-and-swap loop as
      /// the other events.
      /// </summary>
      [Description("Occurs before an item is renamed")]
      public event BeforeLabelEditEventHandler BeforeLabelEdit
      {
         add
         {
            BeforeLabelEditEventHandler actual;
            BeforeLabelEditEventHandler expected;
            do
               {
               expected = beforeLabelEditHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeLabelEditHandler, (BeforeLabelEditEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            BeforeLabelEditEventHandler actual;
            BeforeLabelEditEventHandler expected;
            do
               {
               expected = beforeLabelEditHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref beforeLabelEditHandler, (BeforeLabelEditEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Event accessors for user-defined menu items. Its subscribers are kept separate from the
      /// customMenuItems list that describes those items.
      /// </summary>
      [Description("Occurs when a user-defined context menuitem is selected")]
      public event CustomContextMenuItemSelectEventHandler CustomContextMenuItemSelect
      {
         add
         {
            CustomContextMenuItemSelectEventHandler actual;
            CustomContextMenuItemSelectEventHandler expected;
            do
               {
               expected = customContextMenuItemSelectHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref customContextMenuItemSelectHandler, (CustomContextMenuItemSelectEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            CustomContextMenuItemSelectEventHandler actual;
            CustomContextMenuItemSelectEventHandler expected;
            do
               {
               expected = customContextMenuItemSelectHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref customContextMenuItemSelectHandler, (CustomContextMenuItemSelectEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// After-rename subscribers. The remove accessor below, like every remove here, uses
      /// Delegate.Remove inside the retry loop.
      /// </summary>
      [Description("Occurs after an item is renamed")]
      public event AfterLabelEditEventHandler AfterLabelEdit
      {
         add
         {
            AfterLabelEditEventHandler actual;
            AfterLabelEditEventHandler expected;
            do
               {
               expected = afterLabelEditHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref afterLabelEditHandler, (AfterLabelEditEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            AfterLabelEditEventHandler actual;
            AfterLabelEditEventHandler expected;
            do
               {
               expected = afterLabelEditHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref afterLabelEditHandler, (AfterLabelEditEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Combines into itemCheckingHandler. The expected/actual comparison checks for the same
      /// delegate object, not for equal contents.
      /// </summary>
      [Description("Occurs before an item is checked")]
      public event ItemCheckingEventHandler ItemChecking
      {
         add
         {
            ItemCheckingEventHandler actual;
            ItemCheckingEventHandler expected;
            do
               {
               expected = itemCheckingHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref itemCheckingHandler, (ItemCheckingEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            ItemCheckingEventHandler actual;
            ItemCheckingEventHandler expected;
            do
               {
               expected = itemCheckingHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref itemCheckingHandler, (ItemCheckingEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Click subscribers kept in itemClickHandler. This list is separate from
      /// itemDblClickHandler, so subscribing to one event does not subscribe to the other.
      /// </summary>
      [Description("Occurs when an item is clicked")]
      public event ItemClickEventHandler ItemClick
      {
         add
         {
            ItemClickEventHandler actual;
            ItemClickEventHandler expected;
            do
               {
               expected = itemClickHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref itemClickHandler, (ItemClickEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            ItemClickEventHandler actual;
            ItemClickEventHandler expected;
            do
               {
               expected = itemClickHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref itemClickHandler, (ItemClickEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Double-click subscriptions use the same retry loop against itemDblClickHandler.
      /// </summary>
      [Description("Occurs when an item is double-clicked")]
      public event ItemDblClickEventHandler ItemDblClick
      {
         add
         {
            ItemDblClickEventHandler actual;
            ItemDblClickEventHandler expected;
            do
               {
               expected = itemDblClickHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref itemDblClickHandler, (ItemDblClickEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            ItemDblClickEventHandler actual;
            ItemDblClickEventHandler expected;
            do
               {
               expected = itemDblClickHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref itemDblClickHandler, (ItemDblClickEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }


      /// <summary>
      /// Right-click on an item. It is separate from BackgroundRightClick, which has its own field.
      /// </summary>
      [Description("Occurs when an item is right-clicked")]
      public event ItemRightClickEventHandler ItemRightClick
      {
         add
         {
            ItemRightClickEventHandler actual;
            ItemRightClickEventHandler expected;
            do
               {
               expected = itemRightClickHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref itemRightClickHandler, (ItemRightClickEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            ItemRightClickEventHandler actual;
            ItemRightClickEventHandler expected;
            do
               {
               expected = itemRightClickHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref itemRightClickHandler, (ItemRightClickEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }

      /// <summary>
      /// Subscribers to this event are kept in compareItemsHandler. Adding more than one subscriber
      /// makes it a multicast delegate, so whoever raises it gets only the last handler's return
      /// value, if the delegate type returns one.
      /// </summary>
      [Description("Occurs when two items shown in FileView should be compared(used for custom sorting)")]
      public event CompareItemsEventHandler CompareItems
      {
         add
         {
            CompareItemsEventHandler actual;
            CompareItemsEventHandler expected;
            do
               {
               expected = compareItemsHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref compareItemsHandler, (CompareItemsEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);

         }
         remove
         {
            CompareItemsEventHandler actual;
            CompareItemsEventHandler expected;
            do
               {
               expected = compareItemsHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref compareItemsHandler, (CompareItemsEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }
      /// <summary>
      /// Last event in this block. Its accessors follow the same CompareExchange pattern on
      /// contextMenuHintHandler.
      /// </summary>
      [Description("Occurs when the mouse moves over a  contextmenu item")]
      public event ContextMenuHintEventHandler ContextMenuHint
      {
         add
         {
            ContextMenuHintEventHandler actual;
            ContextMenuHintEventHandler expected;
            do
               {
               expected = contextMenuHintHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref contextMenuHintHandler, (ContextMenuHintEventHandler)System.Delegate.Combine(expected, value), expected);
               }
            while (actual != expected);
         }
         remove
         {
            ContextMenuHintEventHandler actual;
            ContextMenuHintEventHandler expected;
            do
               {
               expected = contextMenuHintHandler;
               actual = System.Threading.Interlocked.CompareExchange(ref contextMenuHintHandler, (ContextMenuHintEventHandler)System.Delegate.Remove(expected, value), expected);
               }
            while (actual != expected);
         }
      }
      #endregion events
   }
}
