/*
 * Implements a folder-browsing control whose native window is a list view, and holds its state,
 * the events it exposes and its public members for icons, overlays, new files, colours and layout.
 * The internal Fire* methods take raw native data such as item indexes, string pointers, effect
 * masks and key states, and wrap it in event-argument objects. They raise the matching event and
 * pass the handler's choices, such as cancel flags, labels, effects or sort methods, back to the
 * caller. When the current folder changes, the new folder is pushed through reflection to the
 * linked controls registered with SetFLink and SetSLink. SetPIDL receives such a change from a
 * linked control, and the synchF flag keeps it from being sent back. Colours are stored as Win32
 * colour values and are applied to the window only while its handle exists.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using WF = System.Windows.Forms;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Reflection;


namespace LogicNP.FileViewControl
{
    [System.ComponentModel.Designer("LogicNP.FileViewControl.Design.FileViewDesigner, LogicNP.FileView.Design")]
    [System.ComponentModel.DefaultEvent("AfterSelectionChange")]
    [System.ComponentModel.Description("Windows-Explorer like folder/file browsing functionality in your own form!")]
    public partial class FileView : WF.Control
    {
        // Fields
        private System.ComponentModel.License license;
        /// <summary>
        /// Linked control that receives the current folder whenever it changes; it is set by
        /// SetFLink and is null when there is no link.
        /// </summary>
        private WF.Control folderview;
        private WF.Control combo;
        /// <summary>
        /// Public SetPIDL method found by reflection on the linked folder control.
        /// FireCurrentFolderChangedInt calls it only when both it and folderview are non-null.
        /// </summary>
        private System.Reflection.MethodInfo folderMethod;
        private System.Reflection.MethodInfo comboMethod;
        /// <summary>
        /// True only while SetPIDL is applying a folder that came from a linked control, so
        /// FireCurrentFolderChangedInt does not send that folder back to the linked controls.
        /// </summary>
        private bool synchF;
        private LogicNP.FileViewControl.Utilities utilities;
        internal bool rightToLeftLayout;
        internal const int NEW_BACKGROUND_MENUHEIGHT = 20;
        internal const int NEW_BACKGROUND_ICONHEIGHT = 16;
        private bool ignoreAutoUpdate;
        internal const int WM_SHNOTIFY = 0x4400;
        private ListViewCompareProc compareProcNormal;
        private ListViewCompareProc compareProcByInt;
        private ListViewCompareProc compareProcByName;
        private ListViewCompareProc compareProcCustom;
        private ListViewCompareProc compareProcGroups;
        internal bool @internal;
        internal bool m_sbm;
        internal int m_hsb;
        internal IntPtr bmpAscending;
        internal IntPtr bmpDescending;
        private int bkColor;
        private int foreColor;
        private string m_filePattern;
        private int pos;
        private int posChecked;
        private bool m_bCancel;
        internal uint keyState;
        internal uint dragmode;
        internal uint dragItemAttribs;
        internal int itemOld;
        internal bool allowMove;
        internal bool des;
        internal int hditem;
        internal short wndStyle;
        private int lastColumnDividerDblClicked;
        private bool handleCreatedOnce;
        internal bool m_suid;
        internal int shellPidlFormat;
        private DropTargetImpl dropTarget;
        private bool m_add;
        private bool filesystem;
        private bool m_sit;
        internal bool m_ale;
        private bool m_dkh;
        internal IContextMenu lpcm;
        private IShellIcon icon;
        private bool dofiltering;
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
        /// Menu command ids are split into ranges: arrange-icons entries use 100 to 199, new-item
        /// entries use 202 to 299, extension entries use 300 to 400, and custom entries start at
        /// 1000. An id can therefore be classified by range comparison alone.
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
        private ArrayList backMenuExtensions;
        private const int START_CMDID = 10;
        private const int END_CMDID = 32767;
        internal IContextMenu2 lpcm2;
        internal IShellDetails isd;
        private int cnt;
        private int currentlevel;
        private int notify;
        internal bool m_shi;
        internal bool m_sf;
        internal bool m_au;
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
        internal bool m_reportview;
        internal IntPtr startingfolder;
        internal IntPtr currentfolder;
        internal IShellFolder currentlpsf;
        internal IShellFolder desktop;
        internal IMalloc lpMalloc;
        internal string currExtension;
        internal string templateDir;
        internal string currExtensionDesc;
        internal string currExtensionShellNewKeyPath;
        private bool shellNewItemsFilled;
        private int maxWidthShellNewItemMenu;
        private static IntPtr SHCreateItemFromIDListFP;
        private IntPtr imlThumb;
        private IntPtr imlSmall;
        private IntPtr imlLarge;
        private IntPtr hImgSmallSys;
        private IntPtr hImgLargeSys;
        private IntPtr hImgExtraLargeSys;
        /// <summary>
        /// Per-image-list counters for overlay slots that SetOverlayIcon has handed out; all three
        /// thumbnail list kinds share overlayIndexCntThumb.
        /// </summary>
        private int overlayIndexCntLarge;
        private int overlayIndexCntSmall;
        private bool m_hdd;
        internal int currCmd;
        internal IShellFolder2 isf2;
        private bool inFillListView;
        private IntPtr imgListState;
        private bool allowZipFolders;
        private bool hs;
        private ICategorizer currCat;
        internal char currentItemFirstChar;
        private bool enabledGroupView;
        private bool isGroupViewEnabled;
        private const int GROUPID_CUSTOMITEMS = -2147483416;
        private string lastSortedColumnName;
        private int overlayIndexCntThumb;
        private int thumbCX;
        private int thumbCY;
        internal const int DD_NONE = 0;
        /// <summary>
        /// Bit flags for drag and drop: 1 is internal, 2 is drop on external and 4 is drop from
        /// external, so 7 (1|2|4) allows every kind and 0 allows none.
        /// </summary>
        internal const int DD_UNRESTRICTED = 7;
        internal const int DD_INTERNAL = 1;
        internal const int DD_DROP_ON_EXTERNAL = 2;
        internal const int DD_DROP_FROM_EXTERNAL = 4;
        /// <summary>
        /// The value 3 is DD_INTERNAL|DD_DROP_ON_EXTERNAL (1|2), the flags that concern drags which
        /// start in this control.
        /// </summary>
        internal const int DD_STARTFLAG = 3;
        internal const int DD_EXTERNAL_ENTER_FLAG = 4;
        internal const int DD_INTERNAL_ENTER_FLAG = 1;
        internal const int DD_INTERNAL_DROP_FLAG = 1;
        internal const int DD_EXTERNAL_DROP_FLAG = 2;
        private const int REFRESHTIMER = 10;
        private const int COLUMNDIVIDER_DBLCLICKED_TIMER = 11;
        private const int GETDISPINFO_TIMER = 9999;
        private ThreadProc tProc;
        internal bool dragItemsInPositionalOrder;
        private bool holdAutoUpdateOnCurrentFolder;
        private const int SMPM_FIRST = 45055;
        private const int SMPM_SYNCPIDL_HOLDAUTOUPDATEONCURRENTFOLDER = 45060;
        private const int SMPM_REFRESH = 45061;
        private const int SMPM_RESELECTOLDITEM = 45064;
        private const int SMPM_THUMBNAILEXTRACTED = 45062;
        private const int SMPM_CHECK_LICENSE = 45063;
        private const int SMPM_FOLDERVIEW_REFRESHSELETEDNODE = 45066;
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
        private IShellIconOverlay overlay;
        internal const int ID_SHORTCUT_OVERLAY = 100;
        internal const int ID_SHARE_OVERLAY = 101;
        internal IconArrangement iconArrangement;
        private int itemForThumbailExtraction;
        private int scrollIDCurrentRun;
        private IntPtr lpifq;
        private bool enableColumnIcons;
        private FileViewDrawMode drawMode;
        /// <summary>
        /// The WPF host (a WindowsFormsHost) that holds this control, set by FileViewWPF. Typed
        /// object, so the control loads where the WPF integration assembly does not exist.
        /// </summary>
        internal object host;
        private bool isWin7;
        private bool isWin7_initialized;
        internal string licKey = "\\\\192.168.1.1\\IntraNet\\";
        internal bool showSortColumnShaded = true;
        private Hashtable colWidthMap = new Hashtable(10);
        private StringResourceManager sr = new StringResourceManager();
        private int startCmd = 2147483647;
        internal ArrayList columns = new ArrayList(10);
        internal ArrayList customColumns = new ArrayList(10);
        internal ArrayList shellNewItems = new ArrayList(10);
        // Bitmaps that ShellMenuItem.SetBitmap made for the menu being shown. A menu does not own
        // its item bitmaps, so they are deleted once the menu is destroyed.
        internal ArrayList menuBitmaps = new ArrayList();
        private Hashtable fileTypeMap = new Hashtable(10);
        private Hashtable iconIndexMapSmall = new Hashtable(10);
        private Hashtable iconIndexMapLarge = new Hashtable(10);
        internal Hashtable nodeMap = new Hashtable(10);
        internal ArrayList customMenuItems = new ArrayList(10);
        internal ArrayList customMenuItemStates = new ArrayList(10);
        private ArrayList activeSyncVShellViews = new ArrayList();
        private Hashtable groupMap = new Hashtable(10);
        internal IntPtr hWnd = IntPtr.Zero;
        private bool enableVistaTheme = true;
        internal bool autoSort = true;
        private Event m_eventEnd = new Event(false, true);
        private Event m_eventExtractThumbnail = new Event(false, true);
        private IntPtr dirWatchHandle = Win32.INVALID_HANDLE_VALUE;
        private AutoBoolean borderStyle = AutoBoolean.Auto;
        /// <summary>
        /// Semaphore that starts with no count and allows at most 100 pending releases, so a waiter
        /// blocks until Release is called.
        /// </summary>
        private Semaphore m_eventStartDirWatch = new Semaphore(0, 100);
        private int currColumn = -1;
        private bool columnHeadersClickable = true;
        private bool allowDragDropItemOrdering = true;


        /// <summary>
        /// Runs Init, the same setup the container constructor uses.
        /// </summary>
        public FileView()
        {
            Init();
        }

        /// <summary>
        /// Registers with the designer container first, so the container owns and disposes the
        /// control, and then runs the shared Init.
        /// </summary>
        public FileView(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            Init();
        }

        // Methods
        protected override void Dispose(bool disposing)
        {
            // The license is disposed only on an explicit Dispose and not during finalization, and
            // the field is cleared so a second Dispose does nothing to it.
            if (disposing && (license != null)) {
                license.Dispose();
                license = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adopts the given license only if the control has none yet. It returns false and keeps
        /// the existing license otherwise, so the first license to arrive is the one kept.
        /// </summary>
        internal bool TryInheritLicense(System.ComponentModel.License license) {
            if (this.license != null) {
                return false;
            }
            this.license = license;

            return true;
        }

        #region "Events"

        [System.ComponentModel.Description("Occurs after FileView fills itself with items from a new folder")]
        public event AfterFillEventHandler AfterFill;


        [System.ComponentModel.Description("Occurs after an item is added to FileView")]
        public event AfterItemAddEventHandler AfterItemAdd;


        [System.ComponentModel.Description("Occurs after an item's selection state has changed")]
        public event AfterSelectionChangeEventHandler AfterSelectionChange;


        [System.ComponentModel.Description("Occurs before the background context menu of a folder is about to be displayed")]
        public event BackgroundRightClickEventHandler BackgroundRightClick;


        [System.ComponentModel.Description("Occurs before the column is about to be added")]
        public event BeforeColumnAddEventHandler BeforeColumnAdd;


        [System.ComponentModel.Description("Occurs before a column is about to be sorted")]
        public event BeforeColumnSortEventHandler BeforeColumnSort;


        [System.ComponentModel.Description("Occurs before FileView fills itself with items from a new folder")]
        public event BeforeFillEventHandler BeforeFill;


        [System.ComponentModel.Description("Occurs before an item is about to be deleted")]
        public event BeforeItemDeleteEventHandler BeforeItemDelete;


        [System.ComponentModel.Description("Occurs before an item's selection state change")]
        public event BeforeSelectionChangeEventHandler BeforeSelectionChange;


        /// <summary>
        /// Uses the same handler type as BeforeSelectionChange, so one handler method can serve
        /// both events; setting Cancel blocks the focus change.
        /// </summary>
        [System.ComponentModel.Description("Occurs before an item's focused state changes")]
        public event BeforeSelectionChangeEventHandler BeforeFocusedItemChange;


        [System.ComponentModel.Description("Occurs before an item is renamed")]
        public event BeforeLabelEditEventHandler BeforeLabelEdit;


        [System.ComponentModel.Description("Occurs when a user-defined context menuitem is selected")]
        public event CustomContextMenuItemSelectEventHandler CustomContextMenuItemSelect;


        [System.ComponentModel.Description("Occurs after an item is renamed")]
        public event AfterLabelEditEventHandler AfterLabelEdit;


        [System.ComponentModel.Description("Occurs before an item is checked")]
        public event ItemCheckingEventHandler ItemChecking;


        [System.ComponentModel.Description("Occurs when an item is clicked")]
        public event ItemClickEventHandler ItemClick;


        [System.ComponentModel.Description("Occurs when an item is double-clicked")]
        public event ItemDblClickEventHandler ItemDblClick;


        [System.ComponentModel.Description("Occurs when an item is right-clicked")]
        public event ItemRightClickEventHandler ItemRightClick;


        [System.ComponentModel.Description("Occurs when two items shown in FileView should be compared(used for custom sorting)")]
        public event CompareItemsEventHandler CompareItems;


        [System.ComponentModel.Description("Occurs when the mouse moves over a  contextmenu item")]
        public event ContextMenuHintEventHandler ContextMenuHint;


        [System.ComponentModel.Description("Occurs when the current folder change")]
        public event CurrentFolderChangedEventHandler CurrentFolderChanged;


        [System.ComponentModel.Description("Occurs before a shell command like Cut,Copy,etc is executed on an item")]
        public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute;


        [System.ComponentModel.Description("Occurs before the item infotip is displayed, allowing you to change the default infotip")]
        public event GetInfoTipEventHandler GetInfoTip;


        [System.ComponentModel.Description("Occurs when a dragdrop operation is initiated")]
        public event FileViewDragStartEventHandler FileViewDragStart;


        [System.ComponentModel.Description("Occurs when an object is dragged over the control's bounds")]
        public event FileViewDragOverEventHandler FileViewDragOver;


        [System.ComponentModel.Description("Occurs when a drag-and-drop operation is completed")]
        public event FileViewDragDropEventHandler FileViewDragDrop;


        [System.ComponentModel.Description("Occurs before the background or the item context menu is displayed")]
        public event PopupContextMenuEventHandler PopupContextMenu;


        /// <summary>
        /// Unlike the other events, this one carries no Description attribute, so the designer
        /// shows no help text for it.
        /// </summary>
        public event HeaderRightClickEventHandler HeaderRightClick;
        #endregion

        #region "Event firers"

        private void FireAfterFillInt()
        {
            if (AfterFill != null) {
                AfterFill?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each Fire* method wraps the native item index in a new ListItem bound to this control. A
        /// fresh wrapper is built on every call, so handlers should not rely on getting the same
        /// instance twice.
        /// </summary>
        private void FireAfterItemAddInt(int item)
        {
            FileViewEventArgs e = new FileViewEventArgs(new ListItem(this, item));

            if (AfterItemAdd != null) {
                AfterItemAdd?.Invoke(this, e);
            }
        }

        private void FireAfterSelectionChangeInt(int item)
        {
            FileViewEventArgs e = new FileViewEventArgs(new ListItem(this, item));

            if (AfterSelectionChange != null) {
                AfterSelectionChange?.Invoke(this, e);
            }
        }

        private void FireBackgroundRightClickInt(int x, int y)
        {
            BackgroundClickedEventArgs e = new BackgroundClickedEventArgs(x, y);

            if (BackgroundRightClick != null) {
                BackgroundRightClick?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Overload for native callers. It turns the unmanaged string pointer into a string with
        /// the platform's default character set and then reuses the string overload.
        /// </summary>
        private bool FireBeforeColumnAddInt(IntPtr name, bool i)
        {
            string strName = Marshal.PtrToStringAuto(name);
            return FireBeforeColumnAddInt(strName, i);
        }

        private bool FireBeforeColumnAddInt(string name, bool i)
        {
            ColumnAddEventArgs e = new ColumnAddEventArgs(name, i);

            if (BeforeColumnAdd != null) {
                BeforeColumnAdd?.Invoke(this, e);
            }

            // Returns the handler's Cancel flag, so true tells the caller to leave this column
            // out.
            return e.Cancel;
        }

        private int FireBeforeColumnSortInt(string name, int index)
        {
            ColumnSortEventArgs e = new ColumnSortEventArgs(name, index);

            if (BeforeColumnSort != null) {
                BeforeColumnSort?.Invoke(this, e);
            }

            // The sort method the handler chose is returned as its integer enum value, so native
            // sorting code can use it without the managed enum type.
            return (int)e.SortMethod;
        }

        private void FireBeforeFillInt()
        {
            if (BeforeFill != null) {
                BeforeFill?.Invoke(this, EventArgs.Empty);
            }
        }

        private void FireBeforeItemDeleteInt(int item)
        {
            FileViewEventArgs e = new FileViewEventArgs(new ListItem(this, item));

            if (BeforeItemDelete != null) {
                BeforeItemDelete?.Invoke(this, e);
            }
        }

        private bool FireBeforeSelectionChangeInt(int item)
        {
            FileViewCancelEventArgs e = new FileViewCancelEventArgs(new ListItem(this, item));

            if (BeforeSelectionChange != null) {
                BeforeSelectionChange?.Invoke(this, e);
            }

            // True means a handler vetoed the selection change. The arguments are built even when
            // no one subscribes, so the caller then gets the default Cancel of a fresh argument
            // object.
            return e.Cancel;
        }

        private bool FireBeforeFocusedItemChangeInt(int item)
        {
            FileViewCancelEventArgs e = new FileViewCancelEventArgs(new ListItem(this, item));

            if (BeforeFocusedItemChange != null) {
                BeforeFocusedItemChange?.Invoke(this, e);
            }

            return e.Cancel;
        }

        /// <summary>
        /// Returns the whole argument object instead of a flag, so the caller can read both the
        /// label a handler may have changed and its cancel state.
        /// </summary>
        private ItemLabelEditEventArgs FireBeforeLabelEditInt(string label, int item)
        {
            ItemLabelEditEventArgs e = new ItemLabelEditEventArgs(new ListItem(this, item), label);

            if (BeforeLabelEdit != null) {
                BeforeLabelEdit?.Invoke(this, e);
            }

            return e;
        }

        private void FireCustomContextMenuItemSelectInt(int item, int CmdId, string Caption)
        {
            CustomContextMenuItemSelectEventArgs e = new CustomContextMenuItemSelectEventArgs(new ListItem(this, item), CmdId, Caption);

            if (CustomContextMenuItemSelect != null) {
                CustomContextMenuItemSelect?.Invoke(this, e);
            }
        }

        private string FireAfterLabelEditInt(IntPtr label, int item)
        {
            string strLabel;

            // A null label pointer marks an edit that ended without a new label. It becomes an
            // empty string, and the third argument tells handlers the label was null.
            if (label != IntPtr.Zero)
                strLabel = Marshal.PtrToStringAuto(label);
            else
                strLabel = String.Empty;

            ItemLabelEditEventArgs e = new ItemLabelEditEventArgs(new ListItem(this, item), strLabel, (label == IntPtr.Zero));

            if (AfterLabelEdit != null) {
                AfterLabelEdit?.Invoke(this, e);
            }

            // An edit cancelled by a handler also comes back as an empty string. For example, a
            // user types "a.txt", the handler sets CancelEdit and the caller receives an empty
            // string, the same value as for a null label.
            if (e.CancelEdit)
                e.Label = String.Empty;

            return e.Label;
        }

        private bool FireItemCheckInt(int item)
        {
            FileViewCancelEventArgs e = new FileViewCancelEventArgs(new ListItem(this, item));

            if (ItemChecking != null) {
                ItemChecking?.Invoke(this, e);
            }

            // True means a handler blocked the change to the item's check state.
            return e.Cancel;
        }

        private void FireItemClickInt(int item)
        {
            FileViewEventArgs e = new FileViewEventArgs(new ListItem(this, item));

            if (ItemClick != null) {
                ItemClick?.Invoke(this, e);
            }
        }

        private bool FireItemDblClickInt(int item)
        {
            FileViewCancelEventArgs e = new FileViewCancelEventArgs(new ListItem(this, item));

            if (ItemDblClick != null) {
                ItemDblClick?.Invoke(this, e);
            }

            // True means a handler cancelled the double-click, so the caller should skip its
            // default action for the item.
            return e.Cancel;
        }

        private bool FireItemRightClickInt(int item)
        {
            FileViewCancelEventArgs e = new FileViewCancelEventArgs(new ListItem(this, item));

            if (ItemRightClick != null) {
                ItemRightClick?.Invoke(this, e);
            }

            return e.Cancel;
        }

        private int FireCompareItemsInt(int item1, int item2)
        {
            CompareItemsEventArgs e = new CompareItemsEventArgs(new ListItem(this, item1), new ListItem(this, item2));

            if (CompareItems != null) {
                CompareItems?.Invoke(this, e);
            }

            // The handler's Comparison value is the sort result for the two items: negative puts
            // item1 first, positive puts item2 first and zero treats them as equal.
            return e.Comparison;
        }

        private void FireContextMenuHintInt(IntPtr hint)
        {
            // The hint for the menu item under the mouse arrives as a native string pointer and is
            // turned into a managed string before handlers see it.
            ContextMenuHintEventArgs e = new ContextMenuHintEventArgs(Marshal.PtrToStringAuto(hint));

            if (ContextMenuHint != null) {
                ContextMenuHint?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Host handlers run first, and only then is the new folder pushed to the linked controls.
        /// </summary>
        private void FireCurrentFolderChangedInt()
        {
            if (CurrentFolderChanged != null) {
                CurrentFolderChanged?.Invoke(this, EventArgs.Empty);
            }

            object[] parameters;

            // Skipped while synchF is set, so a folder that came from a linked control through
            // SetPIDL is not sent back to it. The raw currentfolder value is passed as an object
            // to match the reflected method's parameter.
            if (!synchF && folderview != null && folderMethod != null) {
                parameters = new object[] { currentfolder };
                folderMethod.Invoke(folderview, parameters);
            }

            if (!synchF && combo != null && comboMethod != null) {
                parameters = new object[] { currentfolder };
                comboMethod.Invoke(combo, parameters);
            }
        }

        /// <summary>
        /// Turns the native button value into a MouseButtons value with a click count of 1 and no
        /// wheel delta, and routes it through OnMouseDown so MouseDown handlers on the control
        /// fire.
        /// </summary>
        private void FireMouseDownInt(int iButton, int iX, int iY)
        {
            WF.MouseEventArgs e = new WF.MouseEventArgs((WF.MouseButtons)iButton, 1, iX, iY, 0);
            OnMouseDown(e);
        }

        /// <summary>
        /// Same conversion as FireMouseDownInt, delivered through OnMouseUp.
        /// </summary>
        private void FireMouseUpInt(int iButton, int iX, int iY)
        {
            WF.MouseEventArgs e = new WF.MouseEventArgs((WF.MouseButtons)iButton, 1, iX, iY, 0);
            OnMouseUp(e);
        }

        private void FireClickInt()
        {
            OnClick(EventArgs.Empty);
        }

        private bool FirePopupContextMenuInt(IntPtr menu, bool backgroundMenu)
        {
            // The native menu handle is wrapped in a ShellContextMenu linked back to this control,
            // so handlers can change the menu before it is shown. The second argument tells them
            // whether it is the background menu or an item menu.
            PopupContextMenuEventArgs e = new PopupContextMenuEventArgs(new ShellContextMenu(menu, null) { list = this }, backgroundMenu);

            if (PopupContextMenu != null) {
                PopupContextMenu?.Invoke(this, e);
            }

            return e.Cancel;
        }

        /// <summary>
        /// Overload for native callers that receives the command verb as an unmanaged string
        /// pointer.
        /// </summary>
        internal bool FireBeforeShellCommandExecute(IntPtr str)
        {
            string strCmd;
            strCmd = Marshal.PtrToStringAuto(str);
            return FireBeforeShellCommandExecute(strCmd);
        }

        internal bool FireBeforeShellCommandExecute(string str)
        {
            BeforeShellCommandExecuteEventArgs e = new BeforeShellCommandExecuteEventArgs(str, ShellCommandFromCommandString(str));

            if (BeforeShellCommandExecute != null) {
                BeforeShellCommandExecute?.Invoke(this, e);
            }

            // The Cancel flag is inverted, so true means the shell command may run and false means
            // a handler blocked it.
            return !e.Cancel;
        }

        internal ShellCommands ShellCommandFromCommandString(string str)
        {
            // Verbs are matched without regard to case. For example, "Copy" becomes "copy" and
            // maps to ShellCommands.Copy, "link" maps to CreateShortcut, and any verb not listed
            // here yields Unknown.
            str = str.ToLowerInvariant();

            if (str == "open")
                return ShellCommands.Open;
            else if (str == "explore")
                return ShellCommands.Explore;
            else if (str == "properties")
                return ShellCommands.Properties;
            else if (str == "cut")
                return ShellCommands.Cut;
            else if (str == "copy")
                return ShellCommands.Copy;
            else if (str == "paste")
                return ShellCommands.Paste;
            else if (str == "delete")
                return ShellCommands.Delete;
            else if (str == "link")
                return ShellCommands.CreateShortcut;
            else if (str == "find")
                return ShellCommands.Find;
            else if (str == "print")
                return ShellCommands.Print;
            else if (str == "rename")
                return ShellCommands.Rename;

            return ShellCommands.Unknown;
        }

        private void FireGetInfoTip(int item, ref string infotip)
        {
            GetInfoTipEventArgs e = new GetInfoTipEventArgs(new ListItem(this, item), infotip);

            if (GetInfoTip != null) {
                GetInfoTip?.Invoke(this, e);
            }

            // The tooltip text is passed by reference. Handlers see the default text and may
            // replace it, and whatever is left in InfoTip is written back for display.
            infotip = e.InfoTip;
        }

        /// <summary>
        /// effects is both input and output: the allowed drop effects go in, and the handler's
        /// possibly narrowed Effects come back through the ref parameter. The return value is the
        /// handler's Cancel flag, which stops the drag from starting.
        /// </summary>
        private bool FireFileViewDragStart(FIVDataObject src, ref uint effects, int ks)
        {
            FileViewDragStartEventArgs e = new FileViewDragStartEventArgs(src, (WF.DragDropEffects)effects, ks);

            if (FileViewDragStart != null) {
                FileViewDragStart?.Invoke(this, e);
            }

            effects = unchecked((uint)e.Effects);

            return e.Cancel;
        }

        internal void FireFileViewDragOver(FIVDataObject dataObject, ref uint effects, uint ks, int x, int y, int item)
        {
            ListItem lstItem = null;

            // An item index of -1 means the pointer is not over an item, and handlers then receive
            // a null item.
            if (item != -1) {
                lstItem = new ListItem(this, item);
            }

            FileViewDragOverEventArgs e = new FileViewDragOverEventArgs(dataObject, (WF.DragDropEffects)effects, (int)ks, x, y, lstItem);

            if (FileViewDragOver != null) {
                FileViewDragOver?.Invoke(this, e);
            }

            // The handler's Effects value replaces the caller's effect mask through the ref
            // parameter, and that value decides the effect shown for the drag over.
            effects = unchecked((uint)e.Effects);
        }

        internal bool FireFileViewDragDrop(FIVDataObject dataObject, ref uint effects, uint ks, int x, int y, int item)
        {
            ListItem lstItem = null;

            if (item != -1) {
                lstItem = new ListItem(this, item);
            }
            FileViewDragDropEventArgs e = new FileViewDragDropEventArgs(dataObject, (WF.DragDropEffects)effects, (int)ks, x, y, lstItem);

            if (FileViewDragDrop != null) {
                FileViewDragDrop?.Invoke(this, e);
            }

            // Here the result comes from the Effect property of the drop arguments and is written
            // back as the final effect.
            effects = unchecked((uint)e.Effect);

            // The return value tells the caller whether to go on with the shell's normal drop
            // handling after the handlers have run.
            return e.DoDefaultShellDropAction;
        }

        private void FireHeaderRightClick(int headerArea, int columnIndex, int x, int y)
        {
            // The native header area code is cast straight to HeaderAreas, so its numeric values
            // must match that enum.
            HeaderRightClickEventArgs e = new HeaderRightClickEventArgs((HeaderAreas)headerArea, columnIndex, x, y);

            if (HeaderRightClick != null) {
                HeaderRightClick?.Invoke(this, e);
            }
        }
        #endregion

        #region "Public methods"

        [System.ComponentModel.Description("Adds a custom icon to the specified imagelist")]
        public int AddCustomIcon(Icon icon, FileViewImageLists imageList)
        {
            // Returns the index of the new image in the chosen image list, or -1 if no branch
            // added one.
            int iconIndex = -1;

            if (imageList == FileViewImageLists.Large) {
                iconIndex = Win32.ImageList_AddIcon(imlLarge, icon.Handle);
            } else if (imageList == FileViewImageLists.Small) {
                iconIndex = Win32.ImageList_AddIcon(imlSmall, icon.Handle);
            } else if (imageList == FileViewImageLists.Thumbnail) {
                iconIndex = Win32.ImageList_AddIcon(imlThumb, icon.Handle);
            } else if (imageList == FileViewImageLists.ThumbnailFramed) {
                // For framed thumbnails the icon is first drawn into a thumbnail bitmap. That
                // temporary GDI bitmap is deleted right after it is added, so none is left behind
                // on each call.
                IntPtr thumbBmp = ThumbnailFromIcon(icon.Handle);
                iconIndex = Win32.ImageList_Add(imlThumb, thumbBmp, Win32.NULL);
                Win32.DeleteObject(thumbBmp);
            } else {
                //ThumbnailOverlayIcon
                IntPtr thumbBmp = ThumbnailFromOverlayIcon(icon.Handle);
                // Any other list value, including ThumbnailOverlayIcon, lands here. The bitmap is
                // added with the control's background colour as the mask colour, so pixels of that
                // colour draw transparent.
                iconIndex = Win32.ImageList_AddMasked(imlThumb, thumbBmp, GetBkColor());
                Win32.DeleteObject(thumbBmp);
            }


            return iconIndex;
        }

        [System.ComponentModel.Description("Adds a custom bitmap to the specified imagelist")]
        public int AddCustomIcon(System.Drawing.Bitmap bitmap, FileViewImageLists imageList)
        {
            int iconIndex = -1;

            // A null bitmap returns -1 without touching any image list.
            if (bitmap == null)
                return iconIndex;

            // GetHbitmap creates a new GDI bitmap that the caller must free, which is why it is
            // deleted once the branches below finish.
            IntPtr hBitmap = bitmap.GetHbitmap();

            if (hBitmap == Win32.NULL)
                return iconIndex;

            if (imageList == FileViewImageLists.Large) {
                iconIndex = Win32.ImageList_Add(imlLarge, hBitmap, Win32.NULL);
            } else if (imageList == FileViewImageLists.Small) {
                iconIndex = Win32.ImageList_Add(imlSmall, hBitmap, Win32.NULL);
            } else if (imageList == FileViewImageLists.Thumbnail) {
                iconIndex = Win32.ImageList_Add(imlThumb, hBitmap, Win32.NULL);
            } else if (imageList == FileViewImageLists.ThumbnailFramed) {
                IntPtr thumbBmp = ThumbnailFromBitmap(hBitmap, false);
                iconIndex = Win32.ImageList_Add(imlThumb, thumbBmp, Win32.NULL);
                Win32.DeleteObject(thumbBmp);
            }

            // The handle is freed on every path, including ThumbnailOverlayIcon, which has no
            // branch here and therefore returns -1.
            Win32.DeleteObject(hBitmap);

            return iconIndex;
        }

        [System.ComponentModel.Description("Sets the icon at the specified index in the specified imagelist as an overlay icon")]
        public int SetOverlayIcon(int iconIndex, FileViewImageLists imageList)
        {
            // Each list kind has its own slot counter. The method returns the slot it used and
            // then advances the counter, and once the counter reaches 16
            // (NEW_BACKGROUND_ICONHEIGHT) it returns -1 for that list.
            if (imageList == FileViewImageLists.Large) {
                //There are only 16 available overlayIndexes
                if (overlayIndexCntLarge == NEW_BACKGROUND_ICONHEIGHT) {
                    return -1;
                }

                Win32.ImageList_SetOverlayImage(imlLarge, iconIndex, overlayIndexCntLarge);

                return overlayIndexCntLarge++;

            } else if (imageList == FileViewImageLists.Small) {
                //There are only 16 available overlayIndexes
                if (overlayIndexCntSmall == NEW_BACKGROUND_ICONHEIGHT) {
                    return -1;
                }

                Win32.ImageList_SetOverlayImage(imlSmall, iconIndex, overlayIndexCntSmall);

                return overlayIndexCntSmall++;
            } else if (imageList == FileViewImageLists.Thumbnail || imageList == FileViewImageLists.ThumbnailFramed || imageList == FileViewImageLists.ThumbnailOverlayIcon) {
                //There are only 16 available overlayIndexes
                if (overlayIndexCntThumb == NEW_BACKGROUND_ICONHEIGHT) {
                    return -1;
                }

                Win32.ImageList_SetOverlayImage(imlThumb, iconIndex, overlayIndexCntThumb);

                // All three thumbnail kinds share imlThumb, so they also share one counter.
                // Overlays set through ThumbnailFramed use up slots that Thumbnail calls would
                // otherwise get.
                return overlayIndexCntThumb++;
            } else {
                // Any list value not handled above gets no overlay slot.
                return -1;
            }
        }

        [System.ComponentModel.Description("Creates a new automatically named file having the specified extension")]
        public bool CreateNewFile(string extension, bool editNow)
        {
            // Creates a new automatically named file of the given extension; editNow is passed
            // through to CreateNewFileFromExtention.
            return CreateNewFileFromExtention(extension, editNow);
        }

        protected override System.Drawing.Size DefaultSize
        {
            get { return new System.Drawing.Size(200, 200); } 
        }

        [System.ComponentModel.Category("FileView Properties"),
        System.ComponentModel.DefaultValue(typeof(bool), "false"),
        System.ComponentModel.Description("Gets or sets a value indicating whether the control is laid out from right to left.")]
        public virtual bool RightToLeftLayout
        {
            get { return rightToLeftLayout; }
            set
            {
                // The handle is recreated only when the value really changes, because the layout
                // style is read from CreateParams only when the window is created.
                if (value != rightToLeftLayout)
                {
                    rightToLeftLayout = value;
                    RecreateHandle();
                }
            }
        }

        protected override WF.CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Setting the class name makes the control's window a native list view, which the
                // rest of the control drives through native calls.
                cp.ClassName = "SysListView32";
                // The border that BorderStyle asks for (wndStyle 1 a line, 2 sunken).
                if (wndStyle == 1)
                    cp.Style |= (int)Win32.ControlStyles.WS_BORDER;
                else if (wndStyle == 2)
                    cp.ExStyle |= (int)Win32.ControlStyles.WS_EX_CLIENTEDGE;
                // Mirrored layout is used only when RightToLeft is Yes and RightToLeftLayout is
                // true; either one alone leaves the layout unchanged.
                if (RightToLeft == RightToLeft.Yes && RightToLeftLayout)
                {
                    //WS_EX_LAYOUTRTL
                    cp.ExStyle |= 0x400000;

                    //Removes WS_EX_RIGHT (0x1000), WS_EX_RTLREADING (0x2000) and WS_EX_LEFTSCROLLBAR (0x4000)
                    cp.ExStyle &= ~0x7000; //0111 0000 0000 0000
                }
                return cp;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never), System.Reflection.Obfuscation]
        public void SetFLink(WF.Control c)
        {
            // Setting a null control removes the link, because the folderview null check in
            // FireCurrentFolderChangedInt then blocks the call.
            this.folderview = c;
            if (c != null) {
                Type type = c.GetType();
                // GetMethod finds only a public method with this exact name. If there is none,
                // folderMethod is null and no folder changes are pushed to the control.
                folderMethod = type.GetMethod("SetPIDL");
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never), System.Reflection.Obfuscation]
        public void SetPIDL(object lpi)
        {
            // synchF is set while the folder is applied, so the folder-changed notification that
            // follows is not sent back to the linked controls. The argument must be a boxed
            // IntPtr, or the cast throws.
            synchF = true;
            IntPtr pidl = (IntPtr)lpi;
            SetCurrentPIDL(pidl);
            synchF = false;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never), System.Reflection.Obfuscation]
        public void SetSLink(WF.Control c)
        {
            this.combo = c;
            if (c != null) {
                Type type = c.GetType();
                // Same reflection link as SetFLink, here for the method named SetUShB.
                // FireCurrentFolderChangedInt passes it the current folder.
                comboMethod = type.GetMethod("SetUShB");
            }
        }

        [System.ComponentModel.Description("Gets/Sets the background color of FileView")]
        public override Color BackColor
        {
            get { return ColorTranslator.FromWin32(bkColor); }
            set
            {
                // The colour is kept as a Win32 colour value. Before the handle exists it is only
                // stored; once the handle exists the control is invalidated and the native
                // background colour is set.
                int c = ColorTranslator.ToWin32(value);
                bkColor = c;
                if (IsHandleCreated)
                {
                    Invalidate();
                    SetBkColor(c);
                }
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeBackColor()
        {
            // The designer saves BackColor only when it differs from the system window colour, so
            // forms that use the default follow theme changes.
            return !(bkColor == Win32.GetSysColor(Win32.COLOR_WINDOW));
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void ResetBackColor()
        {
            // Resetting goes through the BackColor setter, so a window that already exists is
            // repainted right away.
            this.BackColor = SystemColors.Window;
        }

        [System.ComponentModel.Description("Gets/Sets the background color of FileView")]
        public override Color ForeColor
        {
            get { return ColorTranslator.FromWin32(foreColor); }
            set
            {
                // Same storage rule as BackColor: the Win32 colour value is always kept, and the
                // native text colour is set only while a handle exists.
                int c = ColorTranslator.ToWin32(value);
                foreColor = c;
                if (IsHandleCreated)
                {
                    Invalidate();
                    SetTextColor(c);
                }
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeForeColor()
        {
            // The designer saves ForeColor only when it differs from the system window-text
            // colour.
            return !(foreColor == Win32.GetSysColor(Win32.COLOR_WINDOWTEXT));
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void ResetForeColor()
        {
            this.ForeColor = SystemColors.WindowText;
        }

        #endregion
    }
}
