/*
 * Puts a Windows Forms file list inside a WPF element by hosting one private FileView instance and
 * passing nearly every property, method and event straight through to it. The constructor checks
 * the licence, creates the inner control's window handle and installs the control as the host's
 * child. The first Loaded event then asks the inner control for a starting folder and either
 * navigates there or shows the list as it is. Events use custom add and remove accessors, so
 * handler lists live on the inner control rather than on the wrapper. Overrides for drag querying
 * and focus connect WPF input handling to the hosted control. Static EventHandler-shaped helpers
 * open the About, registration, help, samples and ordering pages.
 */
using System;
using System.ComponentModel;

namespace LogicNP.FileViewControl
{
  /// <summary>
  /// Wrapper whose state lives almost entirely in the hosted fileView. Each member reads or writes
  /// the matching member of that control on every call and keeps no copy, so values stay in step
  /// with changes made through InnerControl. The DefaultValue attributes below only tell the
  /// designer which value to leave out of generated code and show unbolded. They never set the
  /// inner control's starting value, so each must be kept equal to the default FileView really
  /// starts with.
  /// </summary>
  [DefaultEvent("AfterSelectionChange")]
  [LicenseProvider(typeof(SSLicenseProvider))]
  [Description("Windows-Explorer like folder/file browsing functionality in your own form!")]
  public class FileViewWPF : ScrollableWindowsFormsHost
  {
    static FileViewWPF()
    {
      // Overriding DefaultStyleKey in the static constructor makes WPF look up a style keyed by
      // this type instead of the base host type's style. It runs once per AppDomain, before the
      // first instance is built.
      System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FileViewWPF), new System.Windows.FrameworkPropertyMetadata(typeof(FileViewWPF)));
    }

    /// <summary>
    /// Created together with the wrapper and never replaced, so every forwarded member and
    /// InnerControl refer to the same inner control for the wrapper's whole life.
    /// </summary>
    private FileView fileView = new FileView();

    public FileViewWPF()
    {
      // Validation comes first, so a failing licence check throws from the constructor before any
      // inner window or child hosting is set up.
      LicenseManager.Validate(typeof(FileViewWPF), this);
      // Gives the inner control a back-reference to this host, which its own code can use. It is
      // set before the handle exists, so code that runs while the window is created can already
      // reach it.
      fileView.host = this;
      // Reading Control.Handle makes Windows Forms create the native window at once. The list
      // therefore exists before it is parented as Child and before any property set from XAML
      // reaches it. The local variable itself is not used again.
      IntPtr handle = fileView.Handle;
      // Assigning Child makes the inner control the content that WindowsFormsHost sizes, draws and
      // routes input to.
      Child = fileView;
      // Initial navigation is put off until Loaded, when the element is in a visual tree and the
      // host can show the child window.
      this.Loaded += new System.Windows.RoutedEventHandler(FileViewWPF_Loaded);
    }

    private void FileViewWPF_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      // The handler removes itself on its first run, because WPF raises Loaded again each time the
      // element is put back into a tree. Without this, a reparented control would run
      // initialisation again and reset its folder. A new delegate instance can remove the old one
      // because delegates compare equal by target and method.
      this.Loaded -= new System.Windows.RoutedEventHandler(FileViewWPF_Loaded);
      // FireInitialize gives the inner control a chance to supply a starting folder. A null result
      // means none was chosen, so the list is shown as it stands and no navigation is done.
      PIDL initialPIDL = fileView.FireInitialize();
      if (initialPIDL == null)
      {
        fileView.ShowList();
        return;
      }
      // Only the lpi member of the returned PIDL is passed on when navigating.
      fileView.SetCurrentPIDL(initialPIDL.lpi);
    }

    /// <summary>
    /// Gives the raw Windows Forms control for features the wrapper does not forward. Changes made
    /// through it act on the same state this wrapper reads.
    /// </summary>
    public System.Windows.Forms.Control InnerControl
    {
      get { return fileView; }
    }

    /// <summary>
    /// Like every event below, the accessors store handlers on the inner control's event.
    /// Subscribing here and unsubscribing through InnerControl therefore act on one and the same
    /// handler list.
    /// </summary>
    [Description("Occurs after FileView fills itself with items from a new folder")]
    public event AfterFillEventHandler AfterFill
    {
      add { fileView.AfterFill += value; }
      remove { fileView.AfterFill -= value; }
    }

    [Description("Occurs after an item is added to FileView")]
    public event AfterItemAddEventHandler AfterItemAdd
    {
      add { fileView.AfterItemAdd += value; }
      remove { fileView.AfterItemAdd -= value; }
    }

    /// <summary>
    /// AfterSelectionChange is the default event named in the class attribute, so a designer
    /// double-click on the control wires a handler to it.
    /// </summary>
    [Description("Occurs after an item's selection state has changed")]
    public event AfterSelectionChangeEventHandler AfterSelectionChange
    {
      add { fileView.AfterSelectionChange += value; }
      remove { fileView.AfterSelectionChange -= value; }
    }

    [Description("Occurs before the background context menu of a folder is about to be displayed")]
    public event BackgroundRightClickEventHandler BackgroundRightClick
    {
      add { fileView.BackgroundRightClick += value; }
      remove { fileView.BackgroundRightClick -= value; }
    }

    [Description("Occurs before the column is about to be added")]
    public event BeforeColumnAddEventHandler BeforeColumnAdd
    {
      add { fileView.BeforeColumnAdd += value; }
      remove { fileView.BeforeColumnAdd -= value; }
    }

    [Description("Occurs before a column is about to be sorted")]
    public event BeforeColumnSortEventHandler BeforeColumnSort
    {
      add { fileView.BeforeColumnSort += value; }
      remove { fileView.BeforeColumnSort -= value; }
    }

    [Description("Occurs before FileView fills itself with items from a new folder")]
    public event BeforeFillEventHandler BeforeFill
    {
      add { fileView.BeforeFill += value; }
      remove { fileView.BeforeFill -= value; }
    }

    [Description("Occurs before an item is about to be deleted")]
    public event BeforeItemDeleteEventHandler BeforeItemDelete
    {
      add { fileView.BeforeItemDelete += value; }
      remove { fileView.BeforeItemDelete -= value; }
    }

    /// <summary>
    /// BeforeSelectionChange and BeforeFocusedItemChange share one delegate type, so one handler
    /// method can serve both.
    /// </summary>
    [Description("Occurs before an item's selection state change")]
    public event BeforeSelectionChangeEventHandler BeforeSelectionChange
    {
      add { fileView.BeforeSelectionChange += value; }
      remove { fileView.BeforeSelectionChange -= value; }
    }

    [Description("Occurs before an item's focused state changes")]
    public event BeforeSelectionChangeEventHandler BeforeFocusedItemChange
    {
      add { fileView.BeforeFocusedItemChange += value; }
      remove { fileView.BeforeFocusedItemChange -= value; }
    }

    [Description("Occurs before an item is renamed")]
    public event BeforeLabelEditEventHandler BeforeLabelEdit
    {
      add { fileView.BeforeLabelEdit += value; }
      remove { fileView.BeforeLabelEdit -= value; }
    }

    [Description("Occurs when a user-defined context menuitem is selected")]
    public event CustomContextMenuItemSelectEventHandler CustomContextMenuItemSelect
    {
      add { fileView.CustomContextMenuItemSelect += value; }
      remove { fileView.CustomContextMenuItemSelect -= value; }
    }

    [Description("Occurs after an item is renamed")]
    public event AfterLabelEditEventHandler AfterLabelEdit
    {
      add { fileView.AfterLabelEdit += value; }
      remove { fileView.AfterLabelEdit -= value; }
    }

    [Description("Occurs before an item is checked")]
    public event ItemCheckingEventHandler ItemChecking
    {
      add { fileView.ItemChecking += value; }
      remove { fileView.ItemChecking -= value; }
    }

    [Description("Occurs when an item is clicked")]
    public event ItemClickEventHandler ItemClick
    {
      add { fileView.ItemClick += value; }
      remove { fileView.ItemClick -= value; }
    }

    [Description("Occurs when an item is double-clicked")]
    public event ItemDblClickEventHandler ItemDblClick
    {
      add { fileView.ItemDblClick += value; }
      remove { fileView.ItemDblClick -= value; }
    }

    [Description("Occurs when an item is right-clicked")]
    public event ItemRightClickEventHandler ItemRightClick
    {
      add { fileView.ItemRightClick += value; }
      remove { fileView.ItemRightClick -= value; }
    }

    /// <summary>
    /// Handlers attached here are kept on the inner control, which raises the event whenever it
    /// needs two items compared while sorting.
    /// </summary>
    [Description("Occurs when two items shown in FileView should be compared(used for custom sorting)")]
    public event CompareItemsEventHandler CompareItems
    {
      add { fileView.CompareItems += value; }
      remove { fileView.CompareItems -= value; }
    }

    [Description("Occurs when the mouse moves over a  contextmenu item")]
    public event ContextMenuHintEventHandler ContextMenuHint
    {
      add { fileView.ContextMenuHint += value; }
      remove { fileView.ContextMenuHint -= value; }
    }

    [Description("Occurs when the current folder change")]
    public event CurrentFolderChangedEventHandler CurrentFolderChanged
    {
      add { fileView.CurrentFolderChanged += value; }
      remove { fileView.CurrentFolderChanged -= value; }
    }

    [Description("Occurs before a shell command like Cut,Copy,etc is executed on an item")]
    public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute
    {
      add { fileView.BeforeShellCommandExecute += value; }
      remove { fileView.BeforeShellCommandExecute -= value; }
    }

    [Description("Occurs before the item infotip is displayed, allowing you to change the default infotip")]
    public event GetInfoTipEventHandler GetInfoTip
    {
      add { fileView.GetInfoTip += value; }
      remove { fileView.GetInfoTip -= value; }
    }

    [Description("Occurs when a dragdrop operation is initiated")]
    public event FileViewDragStartEventHandler FileViewDragStart
    {
      add { fileView.FileViewDragStart += value; }
      remove { fileView.FileViewDragStart -= value; }
    }

    [Description("Occurs when an object is dragged over the control's bounds")]
    public event FileViewDragOverEventHandler FileViewDragOver
    {
      add { fileView.FileViewDragOver += value; }
      remove { fileView.FileViewDragOver -= value; }
    }

    [Description("Occurs when a drag-and-drop operation is completed")]
    public event FileViewDragDropEventHandler FileViewDragDrop
    {
      add { fileView.FileViewDragDrop += value; }
      remove { fileView.FileViewDragDrop -= value; }
    }

    [Description("Occurs before the background or the item context menu is displayed")]
    public event PopupContextMenuEventHandler PopupContextMenu
    {
      add { fileView.PopupContextMenu += value; }
      remove { fileView.PopupContextMenu -= value; }
    }

    /// <summary>
    /// This event has no Description attribute, so the designer shows no help text for it.
    /// </summary>
    public event HeaderRightClickEventHandler HeaderRightClick
    {
      add { fileView.HeaderRightClick += value; }
      remove { fileView.HeaderRightClick -= value; }
    }

    /// <summary>
    /// Both overloads return whatever int the inner control's matching overload gives back for the
    /// icon or bitmap added to the chosen image list.
    /// </summary>
    [Description("Adds a custom icon to the specified imagelist")]
    public int AddCustomIcon(System.Drawing.Icon icon, FileViewImageLists imageList)
    {
      return fileView.AddCustomIcon(icon, imageList);
    }

    [Description("Adds a custom bitmap to the specified imagelist")]
    public int AddCustomIcon(System.Drawing.Bitmap bitmap, FileViewImageLists imageList)
    {
      return fileView.AddCustomIcon(bitmap, imageList);
    }

    /// <summary>
    /// The index passed in is handed unchanged to the inner control together with the chosen image
    /// list.
    /// </summary>
    [Description("Sets the icon at the specified index in the specified imagelist as an overlay icon")]
    public int SetOverlayIcon(int iconIndex, FileViewImageLists imageList)
    {
      return fileView.SetOverlayIcon(iconIndex, imageList);
    }

    /// <summary>
    /// The editNow flag and the bool result pass through unchanged to and from the inner control.
    /// </summary>
    [Description("Creates a new automatically named file having the specified extension")]
    public bool CreateNewFile(string extension, bool editNow)
    {
      return fileView.CreateNewFile(extension, editNow);
    }

    /// <summary>
    /// Accepts an untyped object and is hidden from IntelliSense. Callers must pass whatever the
    /// inner control's SetPIDL accepts, because no type check is made here.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SetPIDL(object lpi)
    {
      fileView.SetPIDL(lpi);
    }

    /// <summary>
    /// This is a System.Drawing.Color that applies only to the hosted control. It is separate from
    /// WPF brush properties such as Background, which color the host element and not the list.
    /// </summary>
    [Description("Gets/Sets the background color of FileView")]
    public System.Drawing.Color BackColor
    {
      get { return fileView.BackColor; }
      set { fileView.BackColor = value; }
    }

    /// <summary>
    /// Follows the ResetPropertyName pattern that the Windows Forms designer finds by reflection to
    /// reset BackColor. It is hidden from IntelliSense because it is meant for the designer.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetBackColor()
    {
      fileView.ResetBackColor();
    }

    /// <summary>
    /// Reads and writes the inner control's ForeColor, a System.Drawing.Color like BackColor above.
    /// </summary>
    [Description("Gets/Sets the background color of FileView")]
    public System.Drawing.Color ForeColor
    {
      get { return fileView.ForeColor; }
      set { fileView.ForeColor = value; }
    }

    /// <summary>
    /// Designer reset method for ForeColor, found by the same naming pattern as ResetBackColor.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetForeColor()
    {
      fileView.ResetForeColor();
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "false")]
    [Description("Gets/Sets whether gridlines are shown in report view")]
    public bool ShowGridLines
    {
      get { return fileView.ShowGridLines; }
      set { fileView.ShowGridLines = value; }
    }

    [DefaultValue(typeof(bool), "false")]
    [Category("FileView Properties")]
    [Description("Gets/Sets whether check boxes are shown next to each item")]
    public bool ShowCheckBoxes
    {
      get { return fileView.ShowCheckBoxes; }
      set { fileView.ShowCheckBoxes = value; }
    }

    [DefaultValue(typeof(bool), "false")]
    [Description("Gets/Sets whether an item can be selected by clicking on any position in its row in report view")]
    [Category("FileView Properties")]
    public bool FullRowSelect
    {
      get { return fileView.FullRowSelect; }
      set { fileView.FullRowSelect = value; }
    }

    [Category("FileView Properties")]
    [Description("Gets/Sets whether an item can be selected by simple hovering the mouse over it")]
    [DefaultValue(typeof(bool), "false")]
    public bool TrackSelect
    {
      get { return fileView.TrackSelect; }
      set { fileView.TrackSelect = value; }
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "false")]
    [Description("Gets/Sets whether the text of an item under the mouse cursor is underlined")]
    public bool HotTracking
    {
      get { return fileView.HotTracking; }
      set { fileView.HotTracking = value; }
    }

    /// <summary>
    /// Unlike its neighbours, this property reads and writes a field of the inner control directly.
    /// No property setter runs on the inner side, so setting it causes nothing to happen at once.
    /// </summary>
    [DefaultValue(false)]
    [Category("FileView Properties")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool DragItemsInPositionalOrder
    {
      get { return fileView.dragItemsInPositionalOrder; }
      set { fileView.dragItemsInPositionalOrder = value; }
    }

    /// <summary>
    /// The string "0" is turned into a ViewStyles value by the enum's type converter. The designer
    /// compares against it only to decide what to serialise.
    /// </summary>
    [DefaultValue(typeof(ViewStyles), "0")]
    [Category("FileView Properties")]
    [Description("Gets/Sets the current viewstyle(icon,list,report or smallicon) of FileView")]
    public ViewStyles ViewStyle
    {
      get { return fileView.ViewStyle; }
      set { fileView.ViewStyle = value; }
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "true")]
    [Description("Gets/Sets whether double-clicking on a file opens it")]
    public bool AllowFileExecution
    {
      get { return fileView.AllowFileExecution; }
      set { fileView.AllowFileExecution = value; }
    }

    [Description("Gets/Sets whether double-clicking on a folder shows the contents of that folder")]
    [DefaultValue(typeof(bool), "true")]
    [Category("FileView Properties")]
    public bool AllowDiveIntoFolders
    {
      get { return fileView.AllowDiveIntoFolders; }
      set { fileView.AllowDiveIntoFolders = value; }
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "true")]
    [Description("Gets/Sets whether more than one item can be selected")]
    public bool AllowMultipleSelection
    {
      get { return fileView.AllowMultipleSelection; }
      set { fileView.AllowMultipleSelection = value; }
    }

    [Category("FileView Properties")]
    [Description("Gets/Sets whether shell contextmenus are show when the user right-clicks on items")]
    [DefaultValue(typeof(bool), "true")]
    public bool ShowContextMenus
    {
      get { return fileView.ShowContextMenus; }
      set { fileView.ShowContextMenus = value; }
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "true")]
    [Description("Gets/Sets whether special(virtual) folders like Control Panel are shown")]
    public bool ShowSpecialFolders
    {
      get { return fileView.ShowSpecialFolders; }
      set { fileView.ShowSpecialFolders = value; }
    }

    [Description("Gets/Sets whether hidden items are shown by FileView")]
    [DefaultValue(typeof(bool), "true")]
    [Category("FileView Properties")]
    public bool ShowHiddenItems
    {
      get { return fileView.ShowHiddenItems; }
      set { fileView.ShowHiddenItems = value; }
    }

    [Description("Gets/Sets whether folders are shown by FileView")]
    [DefaultValue(typeof(bool), "true")]
    [Category("FileView Properties")]
    public bool ShowFolders
    {
      get { return fileView.ShowFolders; }
      set { fileView.ShowFolders = value; }
    }

    /// <summary>
    /// Read-only, hidden from the property grid and never written into designer code. The count is
    /// taken from the inner control each time it is read.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Returns the number of items in FileView")]
    [Browsable(false)]
    public int ItemCount
    {
      get { return fileView.ItemCount; }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Returns the number of selected items in FileView")]
    public int SelectedCount
    {
      get { return fileView.SelectedCount; }
    }

    /// <summary>
    /// Hidden and not serialised, because the folder is set at run time. A value given here goes
    /// straight to the inner control's CurrentFolder.
    /// </summary>
    [Description("Gets/Sets the full path of the folder which FileView is currently displaying")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string CurrentFolder
    {
      get { return fileView.CurrentFolder; }
      set { fileView.CurrentFolder = value; }
    }

    /// <summary>
    /// Every column helper takes both a name and an index and hands both to the inner control.
    /// Which one decides the column is chosen there, not in the wrapper.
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

    /// <summary>
    /// Stored only on the inner control. The wrapper does no notification work of its own.
    /// </summary>
    [DefaultValue(typeof(bool), "true")]
    [Category("FileView Properties")]
    [Description("Gets/Sets whether changes made to the shell's namespace are automatically reflected in FileView")]
    public bool AutoUpdate
    {
      get { return fileView.AutoUpdate; }
      set { fileView.AutoUpdate = value; }
    }

    [Description("Gets/Sets whether scroll bars are drawn using a flat style")]
    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "false")]
    public bool FlatScrollBar
    {
      get { return fileView.FlatScrollBar; }
      set { fileView.FlatScrollBar = value; }
    }

    /// <summary>
    /// Gets and sets the PIDL object itself, unlike SetPIDL, which takes an untyped value.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Specifies the fully qualified PIDL of the folder which FileView is currently displaying")]
    [Browsable(false)]
    public PIDL CurrentPIDL
    {
      get { return fileView.CurrentPIDL; }
      set { fileView.CurrentPIDL = value; }
    }

    [DefaultValue(typeof(bool), "true")]
    [Description("Gets/Sets whether standard keystrokes like Ctrl-X,Ctrl-C,etc are handled by FileView like Windows Explorer")]
    [Category("FileView Properties")]
    public bool DefaultKeyHandling
    {
      get { return fileView.DefaultKeyHandling; }
      set { fileView.DefaultKeyHandling = value; }
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "true")]
    [Description("Gets/Sets whether items can be renamed")]
    public bool AllowItemRenaming
    {
      get { return fileView.AllowItemRenaming; }
      set { fileView.AllowItemRenaming = value; }
    }

    [Category("FileView Properties")]
    [Description("Gets/Sets whether a infotip is shown for an item when the mouse is over it")]
    [DefaultValue(typeof(bool), "true")]
    public bool ShowInfoTips
    {
      get { return fileView.ShowInfoTips; }
      set { fileView.ShowInfoTips = value; }
    }

    /// <summary>
    /// The designer default is the pattern "*.*". The text is passed unchanged to the inner
    /// control's FilePattern.
    /// </summary>
    [DefaultValue("*.*")]
    [Category("FileView Properties")]
    [Description("Gets/Sets the currently applied pattern used for filtering files")]
    public string FilePattern
    {
      get { return fileView.FilePattern; }
      set { fileView.FilePattern = value; }
    }

    [DefaultValue(typeof(bool), "true")]
    [Description("Gets/Sets whether drag-drop operations are allowed")]
    [Category("FileView Properties")]
    public bool AllowDragDrop
    {
      get { return fileView.AllowDragDrop; }
      set { fileView.AllowDragDrop = value; }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets the number of columns in FileView")]
    public int ColumnCount
    {
      get { return fileView.ColumnCount; }
    }

    /// <summary>
    /// The designer default is given as the string "2", which BorderStyles' converter turns into
    /// the matching enum value.
    /// </summary>
    [Description("Gets/Sets the borderstyle for FileView Control")]
    [DefaultValue(typeof(BorderStyles), "2")]
    public BorderStyles BorderStyle
    {
      get { return fileView.BorderStyle; }
      set { fileView.BorderStyle = value; }
    }

    [Description("Returns the displayname of the current folder")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string CurrentFolderDisplayName
    {
      get { return fileView.CurrentFolderDisplayName; }
    }

    [DefaultValue(typeof(bool), "true")]
    [Description("Gets/Sets whether the background menu is shown when the user right-clicks on the background")]
    [Category("FileView Properties")]
    public bool ShowBackgroundMenu
    {
      get { return fileView.ShowBackgroundMenu; }
      set { fileView.ShowBackgroundMenu = value; }
    }

    [Description("Gets/Sets whether the sort arrow image is shown in column headers in report view")]
    [Category("FileView Properties")]
    [DefaultValue(typeof(HeaderSortArrowImageStyles), "Default")]
    public HeaderSortArrowImageStyles HeaderSortArrowImageStyle
    {
      get { return fileView.HeaderSortArrowImageStyle; }
      set { fileView.HeaderSortArrowImageStyle = value; }
    }

    /// <summary>
    /// Hidden and not serialised, so the drag-drop settings have to be set in code at run time.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("Gets/Sets which types of drag-drop operations are allowed")]
    public DragDropSettings DragDropSetting
    {
      get { return fileView.DragDropSetting; }
      set { fileView.DragDropSetting = value; }
    }

    /// <summary>
    /// Hidden from both the property grid and IntelliSense, yet still passed through to the inner
    /// StartingPIDL when used.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public PIDL StartingPIDL
    {
      get { return fileView.StartingPIDL; }
      set { fileView.StartingPIDL = value; }
    }

    /// <summary>
    /// Returns the inner control's own Utilities object, not a copy made by the wrapper.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public Utilities Utilities
    {
      get { return fileView.Utilities; }
    }

    [DefaultValue(typeof(bool), "false")]
    [Category("FileView Properties")]
    [Description("Gets/Sets whether column header dragdrop reordering is allowed in report view")]
    public bool AllowColumnHeaderDragdrop
    {
      get { return fileView.AllowColumnHeaderDragdrop; }
      set { fileView.AllowColumnHeaderDragdrop = value; }
    }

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

    [Description("Causes FileView to display the contents of the Desktop")]
    public void ResetToDesktop()
    {
      fileView.ResetToDesktop();
    }

    /// <summary>
    /// The index is passed unchanged, so its range and what happens when it is out of range are set
    /// by the inner control.
    /// </summary>
    [Description("Returns the item at the specified index")]
    public ListItem GetListItem(int index)
    {
      return fileView.GetListItem(index);
    }

    /// <summary>
    /// FirstSelectedItem and NextSelectedItem are both getters that ask the inner control afresh on
    /// each read. The wrapper keeps no enumeration position of its own.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets the first selected item in FileView")]
    [Browsable(false)]
    public ListItem FirstSelectedItem
    {
      get { return fileView.FirstSelectedItem; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets the next selected item in FileView")]
    [Browsable(false)]
    public ListItem NextSelectedItem
    {
      get { return fileView.NextSelectedItem; }
    }

    /// <summary>
    /// Unlike the other collections, this one carries no designer attributes. It only forwards the
    /// inner enumerable.
    /// </summary>
    public System.Collections.IEnumerable CheckedItems
    {
      get { return fileView.CheckedItems; }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets the focused item in FileView")]
    public ListItem FocusedItem
    {
      get { return fileView.FocusedItem; }
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "true")]
    [Description("Gets/Sets whether system UI dialogs are shown or supressed")]
    public bool ShowUIDialogs
    {
      get { return fileView.ShowUIDialogs; }
      set { fileView.ShowUIDialogs = value; }
    }

    /// <summary>
    /// ExecuteCmdForAllSelected acts on the current selection and ExecuteCmdForFolder on the folder
    /// being shown. Both pass the ShellCommands value unchanged.
    /// </summary>
    [Description("Executes a shell command on all selected items")]
    public void ExecuteCmdForAllSelected(ShellCommands cmd)
    {
      fileView.ExecuteCmdForAllSelected(cmd);
    }

    [Description("Executes a shell command on the current folder")]
    public void ExecuteCmdForFolder(ShellCommands cmd)
    {
      fileView.ExecuteCmdForFolder(cmd);
    }

    [Description("Causes FileView to display the contents of one of the many special folders defined by Windows")]
    public void SetToSpecialFolder(SpecialFolders folder)
    {
      fileView.SetToSpecialFolder(folder);
    }

    [Description("Causes FileView to reload items in the current folder")]
    public void RefreshView()
    {
      fileView.RefreshView();
    }

    /// <summary>
    /// Three overloads forward to the inner overload with the same parameters, so defaults for case
    /// and name flags come from the inner control.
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

    /// <summary>
    /// CreateNewFolder hands the editNow flag on, and CreateNewFolderFromName hands on a given
    /// name. Each returns the inner bool result.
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
    /// The name, index and order all go to the inner sort. Its bool result is returned unchanged.
    /// </summary>
    [Description("Sorts items by the specified column(Name,Size,etc)")]
    public bool SortByColumn(string columnName, int columnIndex, SortOrders sortOrder)
    {
      return fileView.SortByColumn(columnName, columnIndex, sortOrder);
    }

    /// <summary>
    /// htInfo is passed by reference, so the inner control can fill it in along with returning the
    /// item at the given point.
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

    [Description("Checks or unchecks all items in FileView")]
    public void SelectItems(SelectTypes selectType)
    {
      fileView.SelectItems(selectType);
    }

    /// <summary>
    /// AddCustomColumn and DeleteCustomColumn return the inner control's int results unchanged.
    /// Columns are matched by name when deleting.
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
    /// Adds an item by display name and icon index, where the index refers to the inner control's
    /// image lists, such as one returned by AddCustomIcon.
    /// </summary>
    [Description("Adds a custom item to FileView")]
    public ListItem AddCustomItem(string displayName, int iconIndex)
    {
      return fileView.AddCustomItem(displayName, iconIndex);
    }

    [Description("Resets FileView to display the starting folder set at design-time")]
    public void ResetToStartingFolder()
    {
      fileView.ResetToStartingFolder();
    }

    [Description("Sets the background image to display in FileView")]
    public bool SetBackgroundImage(string bitmapPath, bool tile)
    {
      return fileView.SetBackgroundImage(bitmapPath, tile);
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

    /// <summary>
    /// The strip bitmap, per-box width and transparent color are handed on without checks.
    /// Splitting the strip into boxes is done by the inner control.
    /// </summary>
    [Description("Allows custom bitmaps to be used as the bitmap for check boxes.")]
    public void SetCheckBoxBitmaps(System.Drawing.Bitmap checkBoxStrip, int checkBoxWidth, System.Drawing.Color transparentColor)
    {
      fileView.SetCheckBoxBitmaps(checkBoxStrip, checkBoxWidth, transparentColor);
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "false")]
    [Description("Gets/Sets whether zip files are allowed to behave as folders on Windows XP")]
    public bool AllowZipFolders
    {
      get { return fileView.AllowZipFolders; }
      set { fileView.AllowZipFolders = value; }
    }

    [DefaultValue(typeof(bool), "false")]
    [Description("Gets/Sets whether the selected items remains highlighted even when FileView has lost the focus.")]
    [Category("FileView Properties")]
    public bool HideSelection
    {
      get { return fileView.HideSelection; }
      set { fileView.HideSelection = value; }
    }

    /// <summary>
    /// Hidden from the property grid, yet still given a category and a default for designers that
    /// read those attributes.
    /// </summary>
    [Description("Gets/Sets whether GroupView is enabled.")]
    [Category("FileView Properties")]
    [Browsable(false)]
    [DefaultValue(typeof(bool), "false")]
    public bool EnableGroupView
    {
      get { return fileView.EnableGroupView; }
      set { fileView.EnableGroupView = value; }
    }

    /// <summary>
    /// Not serialised, so a thumbnail size has to be applied in code at run time.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("Gets/Sets the size of thumbnails in Thumbnail view.")]
    [Category("FileView Properties")]
    public System.Drawing.Size ThumbnailSize
    {
      get { return fileView.ThumbnailSize; }
      set { fileView.ThumbnailSize = value; }
    }

    /// <summary>
    /// The point is a System.Drawing.Point passed unchanged. WPF coordinates must be converted by
    /// the caller before calling.
    /// </summary>
    [Description("Displays the background menu for the current folder")]
    public void DisplayBackgroundMenu(System.Drawing.Point pt)
    {
      fileView.DisplayBackgroundMenu(pt);
    }

    /// <summary>
    /// Passes the caller's array of ListItem objects and the point to the inner control as they
    /// are.
    /// </summary>
    [Description("Displays the shell context menu for the specified items")]
    public void DisplayShellMenuForItems(ListItem[] items, System.Drawing.Point pt)
    {
      fileView.DisplayShellMenuForItems(items, pt);
    }

    [Description("Sets the the spacing between items in icon and thumbnail mode")]
    public void SetIconSpacing(System.Drawing.Size spacing)
    {
      fileView.SetIconSpacing(spacing);
    }

    /// <summary>
    /// BeginUpdate and EndUpdate are forwarded one to one and meant to be called as a pair around
    /// bulk changes. The wrapper itself does not count or check nesting.
    /// </summary>
    public void BeginUpdate()
    {
      fileView.BeginUpdate();
    }

    /// <summary>
    /// The invalidate flag is handed on, so the inner control decides whether to redraw when the
    /// update ends.
    /// </summary>
    public void EndUpdate(bool invalidate)
    {
      fileView.EndUpdate(invalidate);
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public StringResourceManager StringResources
    {
      get { return fileView.StringResources; }
    }

    /// <summary>
    /// Keeps DesignerSerializationVisibility.Hidden but not Browsable(false), so it can still show
    /// in the property grid while never being written to designer code.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public System.Collections.IEnumerable Items
    {
      get { return fileView.Items; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public System.Collections.IEnumerable SelectedItems
    {
      get { return fileView.SelectedItems; }
    }

    public bool SetColumnDisplayIndex(string columnName, int columnIndex, int displayIndex)
    {
      return fileView.SetColumnDisplayIndex(columnName, columnIndex, displayIndex);
    }

    public int GetColumnDisplayIndex(string columnName, int columnIndex)
    {
      return fileView.GetColumnDisplayIndex(columnName, columnIndex);
    }

    /// <summary>
    /// Initialize is the event raised through FireInitialize in the Loaded handler. To affect the
    /// starting folder, handlers must be attached before the element first loads.
    /// </summary>
    public event InitializeEventHandler Initialize
    {
      add { fileView.Initialize += value; }
      remove { fileView.Initialize -= value; }
    }

    [Description("Gets/Sets whether items are automatically sorted in FileView")]
    [Category("FileView Properties")]
    [DefaultValue(typeof(bool), "true")]
    public bool AutoSort
    {
      get { return fileView.AutoSort; }
      set { fileView.AutoSort = value; }
    }

    /// <summary>
    /// Returns the inner control's summary of how all items are checked, in the AllItemsCheckState
    /// type.
    /// </summary>
    public AllItemsCheckState GetAllItemsCheckState()
    {
      return fileView.GetAllItemsCheckState();
    }

    [Category("FileView Properties")]
    [Description("Gets/Sets whether column headers are hidden in Details View")]
    [DefaultValue(typeof(bool), "false")]
    public bool HideColumnHeaders
    {
      get { return fileView.HideColumnHeaders; }
      set { fileView.HideColumnHeaders = value; }
    }

    /// <summary>
    /// The index refers to the inner control's image list. The returned Icon comes straight from
    /// it.
    /// </summary>
    public System.Drawing.Icon GetImageListIcon(int index)
    {
      return fileView.GetImageListIcon(index);
    }

    [Description("Gets/Sets whether selected items are drawn with a border")]
    [Category("FileView Properties")]
    [DefaultValue(typeof(AutoBoolean), "Auto")]
    public AutoBoolean SelectedItemHasBorder
    {
      get { return fileView.SelectedItemHasBorder; }
      set { fileView.SelectedItemHasBorder = value; }
    }

    /// <summary>
    /// RefreshViewFast and RefreshView are separate inner methods. The wrapper adds nothing to
    /// either.
    /// </summary>
    public void RefreshViewFast()
    {
      fileView.RefreshViewFast();
    }

    /// <summary>
    /// guid and pid are passed by reference so the inner control can write the column's identifier
    /// into them. The bool result comes from that lookup.
    /// </summary>
    public bool GetColumndIDFromColumn(string columnName, int columnIndex, ref Guid guid, ref int pid)
    {
      return fileView.GetColumndIDFromColumn(columnName, columnIndex, ref guid, ref pid);
    }

    [DefaultValue(typeof(bool), "true")]
    [Category("FileView Properties")]
    [Description("Gets/Sets whether column headers act like buttons.")]
    public bool ColumnHeadersClickable
    {
      get { return fileView.ColumnHeadersClickable; }
      set { fileView.ColumnHeadersClickable = value; }
    }

    [Category("FileView Properties")]
    [DefaultValue(typeof(ItemUnderliningStyle), "NoUnderlines")]
    [Description("Gets/Sets the underlining style of items")]
    public ItemUnderliningStyle ItemUnderliningStyle
    {
      get { return fileView.ItemUnderliningStyle; }
      set { fileView.ItemUnderliningStyle = value; }
    }

    [Description("Gets/Sets the activation style of items")]
    [Category("FileView Properties")]
    [DefaultValue(typeof(ItemActivationStyle), "NoActivation")]
    public ItemActivationStyle ItemActivationStyle
    {
      get { return fileView.ItemActivationStyle; }
      set { fileView.ItemActivationStyle = value; }
    }

    [Description("Gets/Sets the direction in which icons are arranged.")]
    [DefaultValue(typeof(IconArrangement), "TopToBottom")]
    [Category("FileView Properties")]
    public IconArrangement IconArrangement
    {
      get { return fileView.IconArrangement; }
      set { fileView.IconArrangement = value; }
    }

    /// <summary>
    /// GetItemThumbnail and DrawItem keep their handlers on the inner control, like the other
    /// events.
    /// </summary>
    public event GetItemThumbnailEventHandler GetItemThumbnail
    {
      add { fileView.GetItemThumbnail += value; }
      remove { fileView.GetItemThumbnail -= value; }
    }

    [DefaultValue(false)]
    [Description("Gets/Sets whether icons are displayed for columns(sub-items).")]
    [Category("FileView Properties")]
    public bool EnableColumnIcons
    {
      get { return fileView.EnableColumnIcons; }
      set { fileView.EnableColumnIcons = value; }
    }

    /// <summary>
    /// DrawMode decides, inside the inner control, when DrawItem handlers are used for drawing.
    /// </summary>
    [DefaultValue(typeof(FileViewDrawMode), "Normal")]
    public FileViewDrawMode DrawMode
    {
      get { return fileView.DrawMode; }
      set { fileView.DrawMode = value; }
    }

    public event DrawItemEventHandler DrawItem
    {
      add { fileView.DrawItem += value; }
      remove { fileView.DrawItem -= value; }
    }

    /// <summary>
    /// WPF asks this on each step of a drag started from the element. The method returns Continue
    /// unless Escape or the release of the button in use ends the drag. Example: when dragmode is 2
    /// and the right button is released while the left is up, Drop is returned. When dragmode is 1
    /// and the left button is still held, Continue is returned.
    /// </summary>
    protected override void OnQueryContinueDrag(System.Windows.QueryContinueDragEventArgs e)
    {
      // Continue is the starting value, so any case not handled below keeps the drag going.
      e.Action = System.Windows.DragAction.Continue;
      // The left-button bit of KeyStates is clear when that button is up. Both drop branches below
      // are reached only when this holds.
      bool leftButtonUp = (e.KeyStates & System.Windows.DragDropKeyStates.LeftMouseButton) == 0;
      // Escape is checked first, so it cancels the drag even when a button release would also
      // count as a drop.
      if (e.EscapePressed)
      {
        e.Action = System.Windows.DragAction.Cancel;
      }
      else if (leftButtonUp)
      {
        // dragmode 1 is matched with the left button and 2 with the right. Any other dragmode
        // value never drops here and goes on until Escape is pressed.
        if ((fileView.dragmode == 1u && (e.KeyStates & System.Windows.DragDropKeyStates.LeftMouseButton) == 0) ||
          (fileView.dragmode == 2u && (e.KeyStates & System.Windows.DragDropKeyStates.RightMouseButton) == 0))
        {
          e.Action = System.Windows.DragAction.Drop;
        }
      }
      // Marking the event handled stops later handlers on the route from changing the chosen
      // action, unless they registered to see handled events.
      e.Handled = true;
      base.OnQueryContinueDrag(e);
    }

    /// <summary>
    /// Each static helper below matches the EventHandler signature, so it can be wired straight to
    /// a menu item or verb. The sender and arguments are not used.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OnAbout(object sender, EventArgs e)
    {
      // The dialog is shown modally with fixed descriptive text, so the caller waits until it is
      // closed.
      AboutDlg dialog = new AboutDlg("FileView Control allows you to add a Windows-Explorer-like listview to your application, showing all the files and folders in the system exactly as Windows Explorer does. It mimics all aspects of the filelist used by Windows Explorer, right from Thumbnail, Details and GroupView, displaytexts, icons and overlayicons to contextmenus, dragdrop, AutoUpdate, infotips, renaming, virtual folders and much more.");
      dialog.ShowDialog();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OnRegister(object sender, EventArgs e)
    {
      // Shows the registration dialog modally. Nothing is done with its result here.
      LicenseActivator activator = new LicenseActivator();
      activator.ShowDialog();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OnContact(object sender, EventArgs e)
    {
      // Opens a fixed support page address through Helper.OpenURL.
      Helper.OpenURL("http://www.vendor.example/support.htm");
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OnOpenHelp(object sender, EventArgs e)
    {
      // With no install directory found, the method returns at once and nothing opens.
      string installDir = Helper.GetInstallDir();
      if (string.IsNullOrEmpty(installDir))
        return;
      // The help file name is joined to the install directory with Path.Combine. No check is made
      // that the file exists before it is opened.
      string helpPath = System.IO.Path.Combine(installDir, "LogicNP.Fileview.WPF.chm");
      // Helper.ShellExecute is given the help file path to open.
      Helper.ShellExecute(helpPath);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OnOpenSamples(object sender, EventArgs e)
    {
      // Same install-directory check as OnOpenHelp: an empty or null result means nothing is
      // opened.
      string installDir = Helper.GetInstallDir();
      if (string.IsNullOrEmpty(installDir))
        return;
      // Joins the fixed "Samples" folder name to the install directory and hands that path to
      // Helper.ShellExecute.
      string samplesPath = System.IO.Path.Combine(installDir, "Samples");
      Helper.ShellExecute(samplesPath);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void OnViewOrderInfo(object sender, EventArgs e)
    {
      // Opens a fixed ordering page address through Helper.OpenURL.
      Helper.OpenURL("http://www.vendor.example/megapack/order_wpf.htm");
    }

    /// <summary>
    /// Returns the icon size of the chosen inner image list as a System.Drawing.Size.
    /// </summary>
    public System.Drawing.Size GetImageListIconSize(FileViewImageLists imageList)
    {
      return fileView.GetImageListIconSize(imageList);
    }

    [Description("Gets/Sets whether the sorted column is shown shaded (only applies when themes are enabled)")]
    [DefaultValue(typeof(bool), "true")]
    [Category("FileView Properties")]
    public bool ShowSortColumnShaded
    {
      get { return fileView.ShowSortColumnShaded; }
      set { fileView.ShowSortColumnShaded = value; }
    }

    [Category("FileView Properties")]
    [Description("Gets/Sets whether items can be reordered by drag-dropping.")]
    [DefaultValue(true)]
    public bool AllowDragDropItemOrdering
    {
      get { return fileView.AllowDragDropItemOrdering; }
      set { fileView.AllowDragDropItemOrdering = value; }
    }

    /// <summary>
    /// Hidden and not serialised. Returns the inner control's PositionalItems enumerable unchanged.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public System.Collections.IEnumerable PositionalItems
    {
      get { return fileView.PositionalItems; }
    }

    [DefaultValue(typeof(bool), "true")]
    [Category("FileView Properties")]
    [Description("Gets/Sets whether Vista-style look is enabled when running on Vista or higher.")]
    public bool EnableVistaTheme
    {
      get { return fileView.EnableVistaTheme; }
      set { fileView.EnableVistaTheme = value; }
    }

    /// <summary>
    /// When the WPF host gets focus, it passes keyboard focus on to the hosted control. Without
    /// this, keystrokes and default key handling would not reach the list. The base handler runs
    /// afterwards.
    /// </summary>
    protected override void OnGotFocus(System.Windows.RoutedEventArgs e)
    {
      fileView.Focus();
      base.OnGotFocus(e);
    }

    /// <summary>
    /// The reverse of GetColumndIDFromColumn: a format id and property id go in, and the inner
    /// control's column index comes back.
    /// </summary>
    public int GetColumnIndexFromColumndID(Guid fmtid, int pid)
    {
      return fileView.GetColumnIndexFromColumndID(fmtid, pid);
    }

    /// <summary>
    /// Passes the clear request straight to the inner control. The wrapper has no item state of its
    /// own to reset.
    /// </summary>
    public void DeleteAllItems()
    {
      fileView.DeleteAllItems();
    }
  }
}
