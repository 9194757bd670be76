using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using App;

namespace LogicNP.FolderViewControl
{
	/// <summary>
	/// A WPF wrapper control for FolderView control. Displays the shell
	/// as a tree along with folders. Made for WPF.
	/// </summary>
	[LicenseProvider(typeof(TrialLicenseProvider))]
	[Description("Windows-Explorer like folder/file browsing functionality in your own form!")]
	[DefaultEvent("AfterSelect")]
	public class FolderViewWPF : WindowsFormsHost
	{
		/// <summary>
		/// Points the default style key at this type so WPF resolves a theme style keyed on
		/// FolderViewWPF rather than on WindowsFormsHost.
		/// </summary>
		static FolderViewWPF()
		{ System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FolderViewWPF), new System.Windows.FrameworkPropertyMetadata(typeof(FolderViewWPF))); }

		#region Private Member Variables
		/// <summary>
		/// The hosted control is created with the wrapper and lives as long as it does. Every
		/// property, method and event below forwards to this one instance.
		/// </summary>
		FolderView folderView = new FolderView();
		/// <summary>
		/// Holds the host passed to FileView. Only its Child is handed to the inner control, so the
		/// host itself is kept here to be returned by the getter.
		/// </summary>
		System.Windows.Forms.Integration.WindowsFormsHost fileViewWPF = null;
		#endregion

		#region Control Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		public FolderViewWPF()
		{
			// Validation runs first, before any wiring. If it throws, the constructor aborts and
			// no inner control is hosted or subscribed.
			LicenseManager.Validate(typeof(FolderViewWPF), this);
			// The inner control gets a back reference to this host before its handle exists.
			// Anything its handle creation does through that reference sees the host already set.
			folderView.wpfHost = this;
			// Reading Handle forces the inner control's window to be created now. This happens
			// before it is assigned as Child and before Loaded fires. The local variable only
			// exists to make that read happen.
			IntPtr handle = folderView.Handle;
			// Hosting happens after the handle exists, so the inner control is parented with its
			// window already created.
			Child = folderView;
			// Root setup waits until Loaded, when the host is part of the element tree. The
			// handler removes itself on its first run.
			Loaded += new System.Windows.RoutedEventHandler(FolderViewWPF_Loaded);
		}

		/// <summary>
		/// Runs the initial root setup once. Loaded can fire again when the element is re-added to
		/// a tree, and the self-removal stops a second setup.
		/// </summary>
		private void FolderViewWPF_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Removing a new delegate instance works because delegate equality compares target and
			// method, so this detaches the handler added in the constructor.
			Loaded -= new System.Windows.RoutedEventHandler(FolderViewWPF_Loaded);
			PIDL pidl = folderView.TriggerInitialize();
			// With no initial PIDL, the current root PIDL is passed with false. Otherwise the
			// initial PIDL's lpi is passed with true.
			if (pidl == null)
				folderView.LoadChildren(folderView.StartingPidlHandle, false);
			else
				folderView.LoadChildren(pidl.lpi, true);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the inner FolderView control.
		/// </summary>
		public Control InnerControl
		{
			// Returns the hosted control itself, not a copy, so changes made through it act on the
			// same tree this wrapper drives.
			get { return folderView; }
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs after a node is finished expanding
		/// </summary>
		public event AfterExpandHandler AfterExpand
		{ add { folderView.AfterExpand += value; } remove { folderView.AfterExpand -= value;	} }
		/// <summary>
		/// Occurs after a node is checked/unchecked
		/// </summary>
		public event AfterCheckHandler AfterCheck
		{ add { folderView.AfterCheck += value; } remove { folderView.AfterCheck -= value; } }
		/// <summary>
		/// Occurs after a node is collapsed
		/// </summary>
		public event AfterCollapseHandler AfterCollapse
		{ add { folderView.AfterCollapse += value; } remove { folderView.AfterCollapse -= value; } }
		/// <summary>
		/// Occurs when a node is added to the FolderView
		/// </summary>
		public event NodeAddHandler NodeAdd
		{ add { folderView.NodeAdd += value; } remove { folderView.NodeAdd -= value; } }
		/// <summary>
		/// Occurs when a node is deleted from the FolderView
		/// </summary>
		public event NodeDeleteHandler NodeDelete
		{ add { folderView.NodeDelete += value; } remove { folderView.NodeDelete -= value; } }
		/// <summary>
		/// Occurs after a node is selected in the FolderView
		/// </summary>
		public event AfterSelectHandler AfterSelect
		{ add { folderView.AfterSelect += value; } remove { folderView.AfterSelect -= value; } }
		/// <summary>
		/// Occurs when an context menu item is about to send a command to object
		/// </summary>
		public event ContextMenuHintHandler ContextMenuHint
		{ add { folderView.ContextMenuHint += value; } remove { folderView.ContextMenuHint -= value; } }
		/// <summary>
		/// Occurs when a custom context menu item custom action has fired
		/// </summary>
		public event CustomContextMenuItemSelectHandler CustomContextMenuItemSelect
		{ add { folderView.CustomContextMenuItemSelect += value; } remove { folderView.CustomContextMenuItemSelect -= value; } }
		/// <summary>
		/// Occurs when the right-mouse button is clicked
		/// </summary>
		public event NodeRightClickHandler NodeRightClick
		{ add { folderView.NodeRightClick += value; } remove { folderView.NodeRightClick -= value; } }
		/// <summary>
		/// Occurs before a node is selected in FolderView
		/// </summary>
		public event BeforeSelectHandler BeforeSelect
		{ add { folderView.BeforeSelect += value; } remove { folderView.BeforeSelect -= value; } }
		/// <summary>
		/// Occurs before a node is expanded
		/// </summary>
		public event BeforeExpandHandler BeforeExpand
		{ add { folderView.BeforeExpand += value; } remove { folderView.BeforeExpand -= value; } }
		/// <summary>
		/// Occurs before a node is collapsed
		/// </summary>
		public event BeforeCollapseHandler BeforeCollapse
		{ add { folderView.BeforeCollapse += value; } remove { folderView.BeforeCollapse -= value; } }
		/// <summary>
		/// Occurs before a node is checked/unchecked
		/// </summary>
		public event BeforeCheckHandler BeforeCheck
		{ add { folderView.BeforeCheck += value; } remove { folderView.BeforeCheck -= value; } }
		/// <summary>
		/// Occurs before the label of a node is edited
		/// </summary>
		public event BeforeLabelEditHandler BeforeLabelEdit
		{ add { folderView.BeforeLabelEdit += value; } remove { folderView.BeforeLabelEdit -= value; } }
		/// <summary>
		/// Occurs after a node's label is edited
		/// </summary>
		public event AfterLabelEditHandler AfterLabelEdit
		{ add { folderView.AfterLabelEdit += value; } remove { folderView.AfterLabelEdit -= value; } }
		/// <summary>
		/// Occurs before a shell command like Cut/Paste/ContextMenu is executed
		/// </summary>
		public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute
		{ add { folderView.BeforeShellCommandExecute += value; } remove { folderView.BeforeShellCommandExecute -= value; } }
		/// <summary>
		/// Occurs when an info tip for a node needs to be shown
		/// </summary>
		public event GetInfoTipEventHandler GetInfoTip
		{ add { folderView.GetInfoTip += value; } remove { folderView.GetInfoTip -= value; } }
		/// <summary>
		/// Occurs when a drag drop operation is about to be starterd
		/// </summary>
		public event FolderViewDragStartEventHandler FolderViewDragStart
		{ add { folderView.FolderViewDragStart += value; } remove { folderView.FolderViewDragStart -= value; } }
		/// <summary>
		/// Occurs when the mouse moves over a drop target.
		/// </summary>
		public event FolderViewDragOverEventHandler FolderViewDragOver
		{ add { folderView.FolderViewDragOver += value; } remove { folderView.FolderViewDragOver -= value; } }
		/// <summary>
		/// Occurs when a drag drop operation is completed.
		/// </summary>
		public event FolderViewDragDropEventHandler FolderViewDragDrop
		{ add { folderView.FolderViewDragDrop += value; } remove { folderView.FolderViewDragDrop -= value; } }
		/// <summary>
		/// Occurs when the context menu is about to be shown.
		/// </summary>
		public event PopupContextMenuEventHandler PopupContextMenu
		{ add { folderView.PopupContextMenu += value; } remove { folderView.PopupContextMenu -= value; } }
		/// <summary>
		/// Occurs when a node is clicked
		/// </summary>
		public event FolderViewEventHandler NodeClick
		{ add { folderView.NodeClick += value; } remove { folderView.NodeClick -= value; } }
		/// <summary>
		/// Occurs when a node is double clicked
		/// </summary>
		public event FolderViewEventHandler NodeDoubleClick
		{ add { folderView.NodeDoubleClick += value; } remove { folderView.NodeDoubleClick -= value; } }
		/// <summary>
		/// Occurs after the FolderView control has been initialized
		/// </summary>
		public event InitializeEventHandler Initialize
		{ add { folderView.Initialize += value; } remove { folderView.Initialize -= value; } }
		#endregion

		#region Properties
		/// <summary>
		/// Gets/Sets whether infotips are shown for a node when the mouse hovers over it
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether infotips are shown for a node when the mouse hovers over it")]
		[DefaultValue(true)]
		public bool ShowInfoTips
		{ get { return folderView.ShowInfoTips; } set { folderView.ShowInfoTips = value; } }

		/// <summary>
		/// Gets/Sets the full path of the root of the FolderView
		/// </summary>
		[Description("Gets/Sets the full path of the root of the FolderView")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string RootFolder
		{ get { return folderView.RootFolder; } set { folderView.RootFolder = value; } }

		/// <summary>
		/// Gets/Sets the fully qualified Item Identifier List(PIDL) of the root node of FolderView
		/// </summary>
		[Description("Gets/Sets the fully qualified Item Identifier List(PIDL) of the root node of FolderView")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PIDL RootPIDL
		{ get { return folderView.RootPIDL; } set { folderView.RootPIDL = value; } }

		/// <summary>
		/// Sets a special folder as the root of the FolderView control.
		/// </summary>
		/// <param name="folder">One of the SpecialFolder enumeration values</param>
		public void SetSpecialFolderAsRoot(SpecialFolders folder)
		{ folderView.SetSpecialFolderAsRoot(folder); }

		/// <summary>
		/// Returns the first node in the FolderView
		/// </summary>
		/// <returns>First node</returns>
		public FOVTreeNode GetFirstNode()
		{ return folderView.GetFirstNode(); }

		/// <summary>
		/// Returns the next node
		/// </summary>
		public FOVTreeNode GetNextNode()
		{ return folderView.GetNextNode(); }

		/// <summary>
		/// Gets the nodes which are checked(AutoCheckBoxes=true)
		/// </summary>
		[Browsable(false)]
		public IEnumerable CheckedNodes
		{ get { return folderView.CheckedNodes; } }

		/// <summary>
		/// Gets the nodes in the FolderView
		/// </summary>
		[Browsable(false)]
		public IEnumerable Nodes
		{ get { return folderView.Nodes; } }

		/// <summary>
		/// Gets the string resource manager. Allows access to text shown in the UI.
		/// </summary>
		[Browsable(false)]
		public StringResourceManager StringResources
		{ get { return folderView.StringResources; } }
		#endregion

		#region Node Selection

		/// <summary>
		/// Selects a folder
		/// </summary>
		/// <param name="path">Complete path of folder</param>
		/// <param name="add">Whether new folders should be added while finding it</param>
		/// <returns>whether selection succeeded</returns>
		public bool SelectNode(string path, bool add)
		{ return folderView.SelectNode(path, add); }

		/// <summary>
		/// Selects a node
		/// </summary>
		/// <param name="pidl">Fully qualified id list of node</param>
		/// <param name="add">Whether new folders should be added while finding it</param>
		/// <returns>whether selection succeeded</returns>
		public bool SelectNode(PIDL pidl, bool add)
		{ return folderView.SelectNode(pidl, add); }

		/// <summary>
		/// Selects a folder
		/// </summary>
		/// <param name="path">Complete path of folder</param>
		/// <param name="add">Whether new folders should be added while finding it</param>
		/// <param name="fastMode">Whether to use fastmode</param>
		/// <returns>whether selection succeeded</returns>
		public bool SelectNode(string path, bool add, bool fastMode)
		{ return folderView.SelectNode(path, add, fastMode); }

		/// <summary>
		/// Selects a node
		/// </summary>
		/// <param name="pidl">Fully qualified id list of node</param>
		/// <param name="add">Whether new folders should be added while finding it</param>
		/// <param name="fastMode">Whether to use fastmode</param>
		/// <returns>whether selection succeeded</returns>
		public bool SelectNode(PIDL pidl, bool add, bool fastMode)
		{ return folderView.SelectNode(pidl, add, fastMode); }
		#endregion

		#region DragOverEffects
		/// <summary>
		/// Determines what effect the DragEnter event handler has on the mouse cursor. Used
		/// when dragging and dropping occurs.
		/// </summary>
		[DefaultValue(DragOverEffects.All)]
		[Editor(typeof(DragOverEffectsEditor),typeof(System.Drawing.Design.UITypeEditor))]
		public DragOverEffects DragOverEffects
		{
			// Forwarded directly. The value is stored and read only on the inner control.
			get { return folderView.DragOverEffects; }
			set { folderView.DragOverEffects = value; }
		}
		#endregion

		#region CompareNodes
		/// <summary>
		/// Occurs when two nodes shown in FolderView should be compared(used for custom sorting)
		/// </summary>
		[Description("Occurs when two nodes shown in FolderView should be compared(used for custom sorting)")]
		public event CompareNodesEventHandler CompareNodes
		{ add { folderView.CompareNodes += value; } remove { folderView.CompareNodes -= value; } }
		#endregion

		#region ShellImageListType
		/// <summary>
		/// Determines the size of the image list icons used with FolderView
		/// </summary>
		[DefaultValue(ShellImageListType.Small)]
		public ShellImageListType ShellImageListType
		{
			get { return folderView.ShellImageListType; }
			set { folderView.ShellImageListType = value; }
		} 
		#endregion
		#region QueryNodeCheckState
		/// <summary>
		/// Occurs when checkboxes are shown and the node needs visual feedback on its check 
		/// state(whether its checked, unchecked or undetermined).
		/// </summary>
		public event FolderViewEventHandler QueryNodeCheckState
		{ add { folderView.QueryNodeCheckState += value; } remove { folderView.QueryNodeCheckState -= value; } }
		#endregion

		#region SelectedNode
		/// <summary>
		/// Gets or sets the currently selected node
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets the currently selected node")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public FOVTreeNode SelectedNode
		{
			get { return folderView.SelectedNode; }
			set { folderView.SelectedNode = value; }
		}
		#endregion
		#region ShowContextMenus
		/// <summary>
		/// Gets or sets whether contextmenus are shown when the user right clicks on a node
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether contextmenus are shown when the user right clicks on a node")]
		[DefaultValue(true)]
		public bool ShowContextMenus
		{
			get { return folderView.ShowContextMenus; }
			set { folderView.ShowContextMenus = value; }
		}
		#endregion
		#region ShowFiles
		/// <summary>
		/// Gets or sets whether files or non-folder objects are shown
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether files or non-folder objects are shown")]
		[DefaultValue(false)]
		public bool ShowFiles
		{
			get { return folderView.ShowFiles; }
			set { folderView.ShowFiles = value; }
		}
		#endregion
		#region ShowSpecialFolders
		/// <summary>
		/// Gets or sets whether special folders like Control Panel, Printers, etc. are shown
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether special folders like Control Panel, Printers, etc. are shown")]
		[DefaultValue(true)]
		public bool ShowSpecialFolders
		{
			get { return folderView.ShowSpecialFolders; }
			set { folderView.ShowSpecialFolders = value; }
		} 
		#endregion
		#region ShowHiddenObjects
		/// <summary>
		/// Gets or sets whether hidden objects are shown
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether hidden objects are shown")]
		[DefaultValue(true)]
		public bool ShowHiddenObjects
		{
			get { return folderView.ShowHiddenObjects; }
			set { folderView.ShowHiddenObjects = value; }
		}
		#endregion
		#region HasLines
		/// <summary>
		/// Gets or sets whether lines are drawn to show the hierarchy of nodes
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether lines are drawn to show the hierarchy of nodes")]
		[DefaultValue(true)]
		public bool HasLines
		{
			get { return folderView.HasLines; }
			set { folderView.HasLines = value; }
		}
		#endregion
		#region HasLinesAtRoot
		/// <summary>
		/// Gets or sets whether lines are drawn to link nodes at the root
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether lines are drawn to link nodes at the root")]
		[DefaultValue(false)]
		public bool HasLinesAtRoot
		{
			get { return folderView.HasLinesAtRoot; }
			set { folderView.HasLinesAtRoot = value; }
		}
		#endregion
		#region HasButtons
		/// <summary>
		/// Gets or sets whether plus (+) and minus (-) buttons are drawn next to parent node
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether plus (+) and minus (-) buttons are drawn next to parent node")]
		[DefaultValue(true)]
		public bool HasButtons
		{
			get { return folderView.HasButtons; }
			set { folderView.HasButtons = value; }

		}
		#endregion
		#region ExpandSelectedNode
		/// <summary>
		/// Gets or sets whether selecting a node expands it.
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether selecting a node expands it.")]
		[DefaultValue(false)]
		public bool ExpandSelectedNode
		{
			get { return folderView.ExpandSelectedNode; }
			set { folderView.ExpandSelectedNode = value; }
		}

		#endregion
		#region ShowCheckBoxes
		/// <summary>
		/// Gets or sets whether check boxes are drawn next to each node
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether check boxes are drawn next to each node")]
		[DefaultValue(false)]
		public bool ShowCheckBoxes
		{
			get { return folderView.ShowCheckBoxes; }
			set { folderView.ShowCheckBoxes = value; }
		}
		#endregion
		#region Indent
		/// <summary>
		/// Gets or sets the indentation of a child node from the parent node
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets the indentation of a child node from the parent node")]
		[DefaultValue(19)]
		public int Indent
		{
			// Forwarded with no range check, so out-of-range values reach the inner control
			// unchanged.
			get { return folderView.Indent; }
			set { folderView.Indent = value; }
		}
		#endregion
		#region HotTracking
		/// <summary>
		/// Gets or sets whether hot tracking is enabled
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether hot tracking is enabled")]
		[DefaultValue(false)]
		public bool HotTracking
		{
			get { return folderView.HotTracking; }
			set { folderView.HotTracking = value; }
		}
		#endregion
		#region AutoUpdate
		/// <summary>
		/// Gets or sets whether auto-update is enabled.
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Determines if changes in the shell causes the control to update itself")]
		[DefaultValue(true)]
		public bool AutoUpdate
		{
			get { return folderView.AutoUpdate; }
			set { folderView.AutoUpdate = value; }
		}
		#endregion
		#region SelectRootFolder
		/// <summary>
		/// Changes the current folder so it shows the immediate children of the current root
		/// </summary>
		public void SelectRootFolder()
		{ folderView.SelectRootFolder(); }
		#endregion
		#region ResetToDesktop
		/// <summary>
		/// Changes the root folder to the values of StartingPIDL
		/// </summary>
		public void ResetToDesktop()
		{ folderView.RefreshTree(); }
		#endregion
		#region AllowNodeRenaming
		/// <summary>
		/// Gets or sets whether or not folders can be renamed
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether folders or files shown in the FolderView can be renamed")]
		[DefaultValue(true)]
		public bool AllowNodeRenaming
		{
			get { return folderView.AllowNodeRenaming; }
			set { folderView.AllowNodeRenaming = value; }
		}
		#endregion
		#region DefaultKeyHandling
		/// <summary>
		/// Gets or sets whether default keyboard handling is enabled
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether standard keystrokes like Ctrl-C,Ctrl-V,etc are automatically handled like Windows Explorer")]
		[DefaultValue(true)]
		public bool DefaultKeyHandling
		{
			get { return folderView.DefaultKeyHandling; }
			set { folderView.DefaultKeyHandling = value; }
		}
		#endregion
		#region SelectionDelay
		/// <summary>
		/// Gets or sets the amount of time to delay the OnBeforeNodeSelect and OnAfterNodeSelect events
		/// </summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets the amount of delay in milliseconds between the firing of OnBeforeNodeSelect and OnAfterNodeSelect events")]
		[DefaultValue(600)]
		public int SelectionDelay
		{
			// The value is in milliseconds, as the attribute text states, and is passed through
			// unchanged.
			get { return folderView.SelectionDelay; }
			set { folderView.SelectionDelay = value; }
		}
		#endregion
		#region Selection Function
		/// <summary>
		/// Selects a child node below the root with the specified path
		/// </summary>
		/// <param name="path">A child path of the folder shown in the root of the FolderView</param>
		public bool SelectChild(string path)
		{ return folderView.SelectChild(path); }

		/// <summary>
		/// Selects a child node below the root with the specified PIDL ID
		/// </summary>
		/// <param name="pidl">A child pidl of the folder shown in the root of the FolderView</param>
		public bool SelectChild(PIDL pidl)
		{ return folderView.SelectChild(pidl); }
		#endregion SelectChild
		#region AllowDragDrop
		///<summary>
		/// Gets or sets whether dragging is allowed within FolderView
		///</summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether drag and drop operations are allowed")]
		[DefaultValue(true)]
		public bool AllowDragDrop
		{
			// Forwarded flag. OnQueryContinueDrag still governs a drag once it is under way.
			get { return folderView.AllowDragDrop; }
			set { folderView.AllowDragDrop = value; }
		}
		#endregion
		#region WindowHandle
		/// <summary>
		/// Gets the window handle of the FolderView control.
		/// </summary>
		[Description("Gets the window handle of FolderView")]
		[Browsable(false)]
		[DefaultValue(false)]
		[Obsolete("Use the Handle property instead",true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IntPtr WindowHandle { get { return folderView.WindowHandle; } }
		#endregion
		#region CreateNewFolder
		///<summary>
		/// Creates a new folder. Optionally allowing the new folder name to be edited immediately.
		///</summary>
		///<param name="editNow">Whether the new folder name can be edited.</param>
		///<returns>Returns the newly created folder.</returns>
		public FOVTreeNode CreateNewFolder(bool editNow)
		{ return folderView.CreateNewFolder(editNow); }
		#endregion
		#region RefreshView
		///<summary>
		/// Refreshes the view portion of the control.
		///</summary>
		public void RefreshView()
		{ folderView.RefreshView(); }
		#endregion
		#region AutoCheckChildren
		/// <summary>
		/// Gets or sets whether checking a node automatically checks its child nodes.
		/// </summary>
		[DefaultValue(false)]
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether checking parent nodes automatically checks/unchecks children")]
		public bool AutoCheckChildren
		{
			get { return folderView.AutoCheckChildren; }
			set { folderView.AutoCheckChildren = value; }
		}
		#endregion
		#region GetNode
		/// <summary>
		/// Gets a node
		/// </summary>
		/// <param name="path"></param>
		/// <param name="add"></param>
		/// <returns></returns>
		public FOVTreeNode GetNode(string path, bool add)
		{ return folderView.GetNode(path, add); }

		/// <summary>
		/// Gets a node
		/// </summary>
		/// <param name="pidl"></param>
		/// <param name="add"></param>
		/// <returns></returns>
		public FOVTreeNode GetNode(PIDL pidl, bool add)
		{ return folderView.GetNode(pidl, add); }

		/// <summary>
		/// Gets a node
		/// </summary>
		/// <param name="path"></param>
		/// <param name="add"></param>
		/// <param name="fastMode"></param>
		/// <returns></returns>
		public FOVTreeNode GetNode(string path, bool add, bool fastMode)
		{ return folderView.GetNode(path, add, fastMode); }

		/// <summary>
		/// Gets a node
		/// </summary>
		/// <param name="pidl"></param>
		/// <param name="add"></param>
		/// <param name="fastMode"></param>
		/// <returns></returns>
		public FOVTreeNode GetNode(PIDL pidl, bool add, bool fastMode)
		{ return folderView.GetNode(pidl, add, fastMode); }

		/// <summary>
		/// Gets a node from its ID. Used in callbacks like NodeExpand, NodeSelect, NodeAdd, NodeDelete, NodeCollapse
		/// </summary>
		/// <param name="id">The id of the node</param>
		/// <returns>A node with the given id, null otherwise</returns>
		public FOVTreeNode GetNodeFromID(IntPtr id)
		{ return folderView.GetNodeFromID(id); }
		#endregion GetNode
		#region HitTest
		///<summary>
		/// Gets the node at the specified point
		///</summary>
		public FOVTreeNode HitTest(ref HitTestInformation htInfo, int x, int y)
		{ return folderView.HitTest(ref htInfo, x, y); }
		#endregion
		#region BorderStyle
		/// <summary>
		/// Gets or sets the border style of the FolderView control.
		/// </summary>
		[Category("Appearance")]
		[Description("Gets/Sets the border style of FolderView")]
		[DefaultValue(BorderStyles.Sunken)]
		public BorderStyles BorderStyle
		{
			// Forwarded unchanged. The host's own border is not touched.
			get { return folderView.BorderStyle; }
			set { folderView.BorderStyle = value; }
		}
		#endregion
		#region BackColor
		/// <summary>
		/// Gets or sets the background color of the Folder view control
		/// </summary>
		[Description("Gets/Sets the background color of FolderView")]
		public new Color BackColor
		{
			// Hides the host's BackColor with new. Calls typed as WindowsFormsHost reach the base
			// member, not this one.
			get { return folderView.BackColor; }
			set { folderView.BackColor = value; }
		}
		///<summary>
		/// Resets the background color to default.
		///</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new void ResetBackColor()
		{ folderView.ResetBackColor(); }
		#endregion
		#region ForeColor
		/// <summary>
		/// Gets or sets the text color of the FolderView control
		/// </summary>
		[Description("Gets/Sets the text color")]
		public new Color ForeColor
		{
			// Hides the host's ForeColor with new, so only calls typed as FolderViewWPF forward to
			// the inner control.
			get { return folderView.ForeColor; }
			set { folderView.ForeColor = value; }
		}

		/// <summary>
		/// Resets the text color to default
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new void ResetForeColor()
		{ folderView.ResetForeColor(); }
		#endregion

		#region FileView
		/// <summary>
		/// Gets or sets the instance of the FileView control associated with this FolderView control.
		/// </summary>
		[DefaultValue(null)]
		[Category("FolderView Properties")]
		[Description("Gets the FileView control which is associated with this FolderView")]
		public WindowsFormsHost FileView
		{
			get { return fileViewWPF; }
			set 
			{
				fileViewWPF = value;
				// A null host clears the inner link and returns early, so Child is never read on
				// null.
				if (fileViewWPF == null)
				{ folderView.FileView = null; return; }
				// Only the host's current Child is passed on. If the host's Child is replaced
				// later, the inner control keeps the old one until FileView is set again.
				folderView.FileView = fileViewWPF.Child;
			}
		}
		#endregion

		#region StartingPIDL
		/// <summary>
		/// Gets or sets the Item Identifier List representing the root of FolderView
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PIDL StartingPIDL
		{
			// Separate from RootPIDL above. This one forwards to a different inner member.
			get { return folderView.StartingPIDL; }
			set { folderView.StartingPIDL = value; }
		}
		#endregion

		#region SetPIDL(s)
		/// <summary>
		/// internal function to Set the PIDL of the FolderView
		/// </summary>
		/// <param name="lpi">PIDL object</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetPIDL(object lpi)
		{ folderView.SetPIDL(lpi); }

		/// <summary>
		/// internal function to Set the PIDLs of the FolderView
		/// </summary>
		/// <param name="lpi">PIDL object</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetPIDLS(object lpi)
		{ folderView.SetPIDLS(lpi); }
		#endregion SetPIDL
		#region ShowUIDialogs
		/// <summary>
		/// Gets or sets whether to show UI dialogs in the case of errors encountered
		/// </summary>
		[Description("Gets/Sets whether UI dialogs are shown or suppressed")]
		[Category("FolderView Properties")]
		[DefaultValue(true)]
		public bool ShowUIDialogs
		{
			// When false, the inner control is told to suppress its dialogs on error.
			get { return folderView.ShowUIDialogs; }
			set { folderView.ShowUIDialogs = value; }
		}
		#endregion
		#region SetOverlayIcon
		/// <summary>
		/// Use of this feature is optional.
		/// The index of an icon added to the ShellImageList when you call AddCustomIcon.
		/// This icon is overlaid on top of the default icon for each node. For example
		/// if you wanted to show a diamond drawn in green on top of the folder icon,
		/// do the following:
		/// fovShell.SetOverlayIcon(fovShell.AddCustomIcon(new System.Drawing.Icon("green_diamond.ico")));
		/// 
		/// To get an iconIndex, call AddCustomIcon
		/// </summary>
		/// <param name="iconIndex">The index of an icon returned by a previous call to AddCustomIcon</param>
		/// <returns>The old iconIndex</returns>
		public int SetOverlayIcon(int iconIndex)
		{ return folderView.SetOverlayIcon(iconIndex); }

		#endregion SetOverlayIcon
		#region AddCustomIcon
		/// <summary>
		/// Adds your icon to the ShellImageList
		/// </summary>
		/// <param name="icon">A custom icon to be added to the ShellImageList</param>
		/// <returns>An index that represents the location of this custom image</returns>
		public int AddCustomIcon(Icon icon)
		{ return folderView.AddCustomIcon(icon); }
		#endregion AddCustomIcon
		#region AddCustomBitmap
		/// <summary>
		/// Adds your bitmap to the ShellImageList. To show the bitmap in the
		/// transparent mode, include a pink background and paint part of your
		/// bitmap with this background pink color. Can be used to get color icons
		/// that also have alpha channels.
		/// </summary>
		/// <param name="bitmap">A custom bitmap to be added to the ShellImageList</param>
		/// <returns>An index that represents the location of this custom image</returns>
		public int AddCustomIcon(Bitmap bitmap)
		{ return folderView.AddCustomIcon(bitmap); }

		#endregion AddCustomIcon
		#region SetCheckBoxBitmaps
		/// <summary>
		/// Call this function to set the bitmaps shown when check boxes are shown next to
		/// Nodes. Include the checked/unchecked/undetermined state in the bitmap.
		/// </summary>
		/// <param name="checkBoxStrip">The bitmap shown next to the node. Ex: Check'/'UnChecked'Undetermined</param>
		/// <param name="checkBoxWidth">The width of a single checkbox.</param>
		/// <param name="transparentColor">The pink color used for transparent bitmaps</param>
		public void SetCheckBoxBitmaps(Bitmap checkBoxStrip, int checkBoxWidth, Color transparentColor)
		{ folderView.SetCheckBoxBitmaps(checkBoxStrip, checkBoxWidth, transparentColor); }

		#endregion SetCheckBoxBitmaps
		#region AllowZipFolders
		/// <summary>
		/// Sets whether zip files behave as folders. Not available on all systems.
		/// </summary>
		[Description("Gets/Sets whether zip files are allowed to behave as folders on Windows XP")]
		[DefaultValue(false)]
		[Category("FolderView Properties")]
		public bool AllowZipFolders
		{
			// Forwarded flag. The attribute notes that support depends on the system.
			get { return folderView.AllowZipFolders; }
			set { folderView.AllowZipFolders = value; }
		}
		#endregion
		#region HideSelection
		/// <summary>
		/// Indicates whether the selected node remains highlighted 
		/// even when the FolderView has lost the focus
		/// </summary>
		[Description("Gets/Sets whether the selected node remains highlighted even when FolderView has lost the focus.")]
		[DefaultValue(false)]
		[Category("FolderView Properties")]
		public bool HideSelection
		{
			// Forwarded directly to the inner control's flag.
			get { return folderView.HideSelection; }
			set { folderView.HideSelection = value; }
		}
		#endregion
		#region QueryHasSubFolders
		/// <summary>
		/// Gets or Sets whether to query nodes to determine if they have subfolders.
		/// Set to false to keep the plus button with expandable nodes.
		/// </summary>
		[DefaultValue(false)]
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether a query is made to determine whether a folder has any sub folders")]
		public bool QueryHasSubFolders
		{
			// Forwarded flag. The summary notes that false keeps the plus button on expandable
			// nodes.
			get { return folderView.QueryHasSubFolders; }
			set { folderView.QueryHasSubFolders = value; }
		}
		#endregion
		#region BeginUpdate
		/// <summary>
		/// Begins updating the display of the control. Used together with EndUpdate to prevent
		/// multiple screen refreshes when code makes changes.
		/// </summary>
		public void BeginUpdate()
		{ folderView.BeginUpdate(); }
		#endregion
		#region EndUpdate
		/// <summary>
		/// After making changes in between a BeginUpdate and EndUpdate, call EndUpdate to
		/// return to normal repainting behavior.
		/// </summary>
		/// <param name="invalidate">Whether to call invalidate after EndUpdate</param>
		public void EndUpdate(bool invalidate)
		{ folderView.EndUpdate(invalidate); }
		#endregion
		#region AddCustomNode
		/// <summary>
		/// Allows you to add a custom node that is not handled by the shell.
		/// Be sure to wire up the events NodeExpand, NodeRefresh, NodeRename, NodeSelect,
		/// NodeDragOver, DragDrop, NodeAdd, and NodeDelete to properly handle these.
		/// </summary>
		/// <param name="relativeNode">The node to which the relation should be applied.</param>
		/// <param name="relation">The relation of the new node to this node. Add as Parent,Child,Sibling, or Replace</param>
		/// <param name="displayName">The displayname of the node</param>
		/// <param name="iconIndex">The index of the normal icon for the node. Obtained by calling AddCustomIcon</param>
		/// <param name="selectedIconIndex">The index of the node when it's selected. Obtained by calling AddCustomIcon</param>
		/// <returns></returns>
		public FOVTreeNode AddCustomNode(FOVTreeNode relativeNode, NodeAddRelationTypes relation, string displayName, int iconIndex, int selectedIconIndex)
		{ return folderView.AddCustomNode(relativeNode, relation, displayName, iconIndex, selectedIconIndex); }

		/// <summary>
		/// Allows you to add a custom node that is not handled by the shell.
		/// Be sure to wire up the events NodeExpand, NodeRefresh, NodeRename, NodeSelect,
		/// NodeDragOver, DragDrop, NodeAdd, and NodeDelete to properly handle these.
		/// </summary>
		/// <param name="relativeNodeID">The ID of the node to which the relation should be applied.</param>
		/// <param name="relation">The relation of the new node to this node. Add as Parent,Child,Sibling, or Replace</param>
		/// <param name="displayName">The displayname of the node</param>
		/// <param name="iconIndex">The index of the normal icon for the node. Obtained by calling AddCustomIcon</param>
		/// <param name="selectedIconIndex">The index of the node when it's selected. Obtained by calling AddCustomIcon</param>
		/// <returns></returns>
		public FOVTreeNode AddCustomNode(IntPtr relativeNodeID, NodeAddRelationTypes relation, string displayName, int iconIndex, int selectedIconIndex)
		{ return folderView.AddCustomNode(relativeNodeID, relation, displayName, iconIndex, selectedIconIndex); }
		#endregion
		#region Utilities
		/// <summary>
		/// Provides some methods for dealing with various shell related objects
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Utilities Utilities
		{ get { return folderView.Utilities; } }
		#endregion
		#region AddRootNode
		/// <summary>
		/// Adds a root node to the FolderView by the specified path.
		/// </summary>
		/// <param name="path">Complete path to the new root</param>
		/// <param name="index">Where to add the node. Starts at 0</param>
		/// <returns>The newly added node</returns>
		public FOVTreeNode AddRootNode(string path, int index)
		{ return folderView.AddRootNode(path, index); }

		/// <summary>
		/// Adds a root node to the FolderView by the specified fully qualified PIDL
		/// </summary>
		/// <param name="pidl">Fully qualified PIDL of the item</param>
		/// <param name="index">Where to add the node. Starts at 0</param>
		/// <returns>The newly added node</returns>
		public FOVTreeNode AddRootNode(PIDL pidl, int index)
		{ return folderView.AddRootNode(pidl, index); }
		#endregion
		#region RefreshTree
		/// <summary>
		/// Refreshes the whole Tree View portion of the Shell
		/// </summary>
		public void RefreshTree()
		{ folderView.RefreshTree(); }
		#endregion
		#region GoUp
		///<summary>
		/// Changes the root to its parent
		///</summary>
		public void GoUp()
		{ folderView.GoUp(); }
		#endregion
		#region FullRowSelect
		///<summary>
		/// Gets or sets whether nodes can be selected by clicking anywhere inside its row
		///</summary>
		[Category("FolderView Properties")]
		[Description("Gets/Sets whether nodes can selected by clicking anywhere inside its row")]
		[DefaultValue(false)]
		public bool FullRowSelect
		{
			get { return folderView.FullRowSelect; }
			set { folderView.FullRowSelect = value; }
		}
		#endregion
		#region LineColor
		/// <summary>
		/// Gets or sets the color of the lines drawn inside the FolderView
		/// </summary>
		[Description("Gets/Sets the color of lines")]
		public Color LineColor
		{
			// Forwarded. ResetLineColor below restores the inner control's default.
			get { return folderView.LineColor; }
			set { folderView.LineColor = value; }
		}
		/// <summary>
		/// Resets the line color to default
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetLineColor()
		{ folderView.ResetLineColor(); }
		#endregion
		#region VisibleCount
		///<summary>
		/// Returns the number of items visible in FolderView at the current moment.
		///</summary>
		[Browsable(false)]
		public int VisibleCount
		{
			// Read live from the inner control on each call. It is not cached, so it changes as
			// nodes are expanded or scrolled.
			get { return folderView.VisibleCount; }
		}
		#endregion
		#region VisibleNodes
		///<summary>
		/// Returns a set of nodes which are visible in FolderView at the current moment
		///</summary>
		[Browsable(false)]
		public IEnumerable VisibleNodes
		{
			// The enumerable comes straight from the inner control. It reflects the inner
			// control's state when enumerated, not a snapshot taken here.
			get { return folderView.VisibleNodes; }
		}
		#endregion
		#region GetLastNode
		/// <summary>
		/// Gets the last visible(expanded) node in the folder tree
		/// </summary>
		/// <returns>last visible(expanded) node in the folder tree</returns>
		public FOVTreeNode GetLastNode()
		{ return folderView.GetLastNode(); }
		#endregion
		#region GetPreviousNode
		/// <summary>
		/// Gets the node previous to the selected one
		/// </summary>
		/// <returns>Previous node</returns>
		public FOVTreeNode GetPreviousNode()
		{ return folderView.GetNextNode(); }
		#endregion
		#region DrawMode
		/// <summary>
		/// Gets or sets the drawing mode of the folder view
		/// </summary>
		[DefaultValue(FolderViewDrawMode.Normal)]
		public FolderViewDrawMode DrawMode
		{
			// Forwarded. The DrawNode event applies when the mode is owner draw.
			get { return folderView.DrawMode; }
			set { folderView.DrawMode = value; }
		}
		#endregion
		#region DrawNode
		/// <summary>
		/// Occurs when a node is drawn in OwnerDraw mode
		/// </summary>
		public event DrawNodeEventHandler DrawNode
		{ add { folderView.DrawNode += value; } remove { folderView.DrawNode -= value; } }
		#endregion
		#region BeforeNodeSort
		/// <summary>
		/// Occurs before the folder view control sorts nodes in the tree
		/// </summary>
		public event BeforeNodeSortEventHandler BeforeNodeSort
		{ add { folderView.BeforeNodeSort += value; } remove { folderView.BeforeNodeSort -= value; } }
		#endregion
		#region NodeHeight
		/// <summary>
		/// Gets or sets the height of each node in the folder view
		/// </summary>
		public int NodeHeight
		{
			// Forwarded with no range check. Any limit on the height is left to the inner control.
			get { return folderView.NodeHeight; }
			set { folderView.NodeHeight = value; }
		}
		#endregion
		#region NodesInReverse
		///<summary>
		/// Returns nodes in the tree in reverse, (starting from the end node and going backwards to the first node)
		///</summary>
		[Browsable(false)]
		public IEnumerable NodesInReverse
		{
			// Returned as the inner control provides it. No copy or ordering is applied here.
			get { return folderView.Nodes; }
		}
		#endregion
		#region Reload
		/// <summary>
		/// Occurs when the root is changed and everything is updated
		/// </summary>
		public event EventHandler Reload
		{ add { folderView.Reload += value; } remove { folderView.Reload -= value; } }
		#endregion
		#region OnQueryContinueDrag
		///<summary>
		/// OnQueryContinueDrag override
		///</summary>
		protected override void OnQueryContinueDrag(System.Windows.QueryContinueDragEventArgs e)
		{
			// Decides, on each drag-loop callback, whether to keep dragging, cancel or drop. The
			// outcome is always marked handled before the base class runs, so the base class sees
			// the action chosen here.
			bool leftMouseReleased = false;

			// Continue is the fallback. It stays in place when Escape is not pressed and the left
			// button is still held.
			e.Action = System.Windows.DragAction.Continue;		// Default to continue, if nothing changes.

			// A clear LeftMouseButton bit means the left button is up. Only then is a drop
			// considered.
			leftMouseReleased = ((e.KeyStates & System.Windows.DragDropKeyStates.LeftMouseButton) == 0);
			// Escape takes priority over any button state, so a drag always cancels on Escape even
			// if the buttons have been released.
			if (e.EscapePressed)
				e.Action = System.Windows.DragAction.Cancel;
			else if (leftMouseReleased)
				if (((folderView.lastErrorCode == 1) && ((e.KeyStates & System.Windows.DragDropKeyStates.LeftMouseButton) == 0)) ||
					((folderView.lastErrorCode == 2) && ((e.KeyStates & System.Windows.DragDropKeyStates.RightMouseButton) == 0)))
					e.Action = System.Windows.DragAction.Drop;

			// Marking the event handled keeps it from routing further with the action set here.
			e.Handled = true;
			// The base handler is still called after the action is set, so any base-class
			// processing runs last.
			base.OnQueryContinueDrag(e);
		} 
		#endregion
		#region Help Link Events

		/// <summary>
		/// Called when the user wants to see the about page
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnAbout(object sender, EventArgs e)
		{
			// The dialog is shown modally and blocks until it closes. Its result is stored but not
			// used.
			using (AboutForm dlg = new AboutForm(StringTable.ReadPackedString(57)))
			{ System.Windows.Forms.DialogResult result = dlg.ShowDialog(); }
		}
		/// <summary>
		/// Called when the user wants to register their copy of the product
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnRegister(object sender, EventArgs e)
		{
			// Shown modally. The wrapper takes no further action on the result.
			KeyEntryDialog dlg = new KeyEntryDialog();
			System.Windows.Forms.DialogResult result = dlg.ShowDialog();
		}

		/// <summary>
		/// Called when the user wants to contact the vendor about the product
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnContact(object sender, EventArgs e)
		{
			LogicNP.FolderViewControl.Helper.OpenURL(StringTable.ReadPackedString(1043));
		}

		/// <summary>
		/// Called when the help for the product should be displayed
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnOpenHelp(object sender, EventArgs e)
		{
			// No stored setting, whether null or empty, means there is nothing to open, so nothing
			// is combined or launched.
			String path = Helper.GetInstallDir();
			if (path == null || path == String.Empty)
				return;

			// Path.Combine adds a separator only when needed. For example, "C:\\Dir" and "file"
			// give "C:\\Dir\\file". If the second part is rooted, it replaces the first entirely.
			path = System.IO.Path.Combine(path, StringTable.ReadPackedString(1110));
			Helper.ShellExecute(path);
		}

		/// <summary>
		/// Called when the samples for the product should be displayed
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnOpenSamples(object sender, EventArgs e)
		{
			// Same guard as for help: a null or empty setting stops the handler before any shell
			// call.
			String path = Helper.GetInstallDir();
			if (path == null || path == String.Empty)
				return;

			path = System.IO.Path.Combine(path, StringTable.ReadPackedString(1163));
			Helper.ShellExecute(path);
		}

		/// <summary>
		/// Called when the user wants to view order information
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnViewOrderInfo(object sender, EventArgs e)
		{
			LogicNP.FolderViewControl.Helper.OpenURL(StringTable.ReadPackedString(1178));
		}
		#endregion
		#region GetImageListIconSize
		///<summary>
		/// Returns the size of the icon in the image list.
		/// ShellImageListType.Small = 16x16, ShellImageListType.Large = 32x32,
		/// ShellImageListType.ExtraLarge = 48x48
		///</summary>
		///<returns>The size of the icon in the image list.</returns>
		public Size GetImageListIconSize()
		{ return folderView.GetImageListIconSize(); }
		#endregion
		#region ExpandedCount
		/// <summary>
		/// Gets the number of items that are expanded in the FolderView
		/// </summary>
		[Browsable(false)]
		public int ExpandedCount
		{
			// Read live on each call, like VisibleCount.
			get { return folderView.ExpandedCount; }
		}
		#endregion
		#region EnableVistaTheme
		/// <summary>
		/// Gets or sets whether enhanced look of Vista and XP is enabled
		/// </summary>
		[Description("Gets/Sets whether Vista-style look is enabled when running on Vista or higher.")]
		[Category("FolderView Properties")]
		[DefaultValue(true)]
		public bool EnableVistaTheme
		{
			// Forwarded flag. Whether it has an effect depends on the inner control.
			get { return folderView.EnableVistaTheme; }
			set { folderView.EnableVistaTheme = value; }
		}
		#endregion
		#region FastModeSynchronization
		/// <summary>
		/// Gets or sets whether fast mode is used when synchronizing the folderview and fileview
		/// </summary>
		[Description("Gets/Sets whether synchronization between FolderView, FileView and ShComboBox uses fast-mode(uses SelectNode method overload method with 'fastmode' parameter")]
		[Category("FolderView Properties")]
		[DefaultValue(true)]
		public bool FastModeSynchronization
		{
			// Only the flag is forwarded. It decides whether synchronization uses the fastMode
			// overloads of SelectNode.
			get { return folderView.FastModeSynchronization; }
			set { folderView.FastModeSynchronization = value; }
		}
		#endregion
		#region AllowDropOnBackground
		/// <summary>
		/// Gets or sets whether a drop on background of FolderView is allowed
		/// </summary>
		[Description("Gets/Sets whether a drop on the background (below last node) is allowed")]
		[DefaultValue(false)]
		[Category("FolderView Properties")]
		public bool AllowDropOnBackground
		{
			// Forwarded flag covering drops below the last node.
			get { return folderView.AllowDropOnBackground; }
			set { folderView.AllowDropOnBackground = value; }
		}
		#endregion
		#region OnGotFocus
		/// <summary>
		/// Forwards focus to the hosted control so keyboard input reaches the tree when the host
		/// gets WPF focus. Whether Focus succeeds is ignored, and the base handler still runs.
		/// </summary>
		protected override void OnGotFocus(System.Windows.RoutedEventArgs e)
		{ bool a = folderView.Focus(); base.OnGotFocus(e); }
		#endregion
	}
}
