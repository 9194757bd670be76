using System;

namespace LogicNP.FolderViewControl {

    /// <summary>
    /// Provides data for the CustomContextMenuItemSelect event
    /// </summary>
    public class FolderViewCustomContextMenuItemSelectEventArgs : System.EventArgs {
        /// <summary>
        /// Node
        /// </summary>
        public FOVTreeNode Node;
        /// <summary>
        /// Command id
        /// </summary>
        public int CmdId;
        /// <summary>
        /// Command caption
        /// </summary>
        public string Caption;

        /// <summary>
        /// Node, command id and caption of the chosen item are handed over as they come; nothing
        /// here checks them.
        /// </summary>
        internal FolderViewCustomContextMenuItemSelectEventArgs (FOVTreeNode node, int cmdId, string caption) {
            Node = node;
            CmdId = cmdId;
            Caption = caption;
        }
    };

    /// <summary>
    /// Provides data for the NodeLabelEdit event
    /// </summary>
    public class FolderViewNodeLabelEditEventArgs : System.EventArgs {
        /// <summary>
        /// Node whose label has been edited
        /// </summary>
        public FOVTreeNode Node;
        /// <summary>
        /// New label of the node whose label has been edited
        /// </summary>
        public string Label;
        /// <summary>
        /// True if the operation is to be cancelled, false otherwise (initial value: false)
        /// </summary>
        public bool CancelEdit;

        internal FolderViewNodeLabelEditEventArgs (FOVTreeNode node, string label) {
            Node = node;
            Label = label;
            // CancelEdit starts false, so the new label is kept unless a handler sets it to true.
            CancelEdit = false;
        }

        internal FolderViewNodeLabelEditEventArgs (FOVTreeNode node, string label, bool cancelEdit) {
            Node = node;
            Label = label;
            CancelEdit = cancelEdit;
        }
    };

    /// <summary>
    /// Provides data for the ContextMenuHint event
    /// </summary>
    public class FolderViewContextMenuHintEventArgs : System.EventArgs {
        /// <summary>
        /// Currently selected hint in the shell ancestor's context menu
        /// </summary>
        public string Hint;

        internal FolderViewContextMenuHintEventArgs (string hint) {
            Hint = hint;
        }
    }

    /// <summary>
    /// Provides data for the DragStart event
    /// </summary>
    public class FolderViewDragStartEventArgs : System.EventArgs {
        /// <summary>
        /// DragDropEffects
        /// </summary>
        public System.Windows.Forms.DragDropEffects Effects;
        /// <summary>
        /// KeyState
        /// </summary>
        public int KeyState;
        /// <summary>
        /// Gets/sets whether to cancel the operation or not (initial value = false)
        /// </summary>
        public bool Cancel;
        /// <summary>
        /// Node
        /// </summary>
        public FOVTreeNode Node;
        /// <summary>
        /// Data being dragged
        /// </summary>
        public FOVDataObject Data;

        internal FolderViewDragStartEventArgs (FOVDataObject data, System.Windows.Forms.DragDropEffects effects, int keyState, FOVTreeNode node) {
            Effects = effects;
            KeyState = keyState;
            // Cancel starts false, so the drag goes ahead unless a handler sets it.
            Cancel = false;
            Node = node;
            Data = data;
        }
    };

    /// <summary>
    /// Provides data for the DragOver event
    /// </summary>
    public class FolderViewDragOverEventArgs : System.EventArgs {
        /// <summary>
        /// DragDropEffects
        /// </summary>
        public System.Windows.Forms.DragDropEffects Effects;
        /// <summary>
        /// KeyState
        /// </summary>
        public int KeyState;
        /// <summary>
        /// X
        /// </summary>
        public int X;
        /// <summary>
        /// Y
        /// </summary>
        public int Y;
        /// <summary>
        /// Node
        /// </summary>
        public FOVTreeNode Node;
        /// <summary>
        /// Data being dragged
        /// </summary>
        public FOVDataObject Data;

        internal FolderViewDragOverEventArgs (FOVDataObject data, System.Windows.Forms.DragDropEffects effects, int keyState, int x, int y, FOVTreeNode node) {
            Effects = effects;
            KeyState = keyState;
            X = x;
            Y = y;
            Node = node;
            Data = data;
        }
    };

    /// <summary>
    /// Provides data for the DragDrop event
    /// </summary>
    public class FolderViewDragDropEventArgs : System.EventArgs {
        /// <summary>
        /// DragDropEffects
        /// </summary>
        public System.Windows.Forms.DragDropEffects Effect;
        /// <summary>
        /// KeyState
        /// </summary>
        public int KeyState;
        /// <summary>
        /// X
        /// </summary>
        public int X;
        /// <summary>
        /// Y
        /// </summary>
        public int Y;
        /// <summary>
        /// Node
        /// </summary>
        public FOVTreeNode Node;
        /// <summary>
        /// Gets/sets whether to do the default action for drop operation
        /// </summary>
        public bool DoDefaultShellDropAction;
        /// <summary>
        /// Data being dragged
        /// </summary>
        public FOVDataObject Data;

        /// <summary>
        /// DoDefaultShellDropAction starts true, so the default shell drop runs unless a handler
        /// sets it to false.
        /// </summary>
        internal FolderViewDragDropEventArgs (FOVDataObject data, System.Windows.Forms.DragDropEffects effect, int keyState, int x, int y, FOVTreeNode node) {
            Effect = effect;
            KeyState = keyState;
            X = x;
            Y = y;
            Node = node;
            Data = data;
            DoDefaultShellDropAction = true;
        }
    };

    /// <summary>
    /// Provides data for the PopupContextMenu event
    /// </summary>
    public class PopupContextMenuEventArgs : System.ComponentModel.CancelEventArgs {
        /// <summary>
        /// The context menu
        /// </summary>
        public ShellContextMenu ShellMenu;
        /// <summary>
        /// The node for whom the context menu will be shown
        /// </summary>
        public FOVTreeNode Node;

        /// <summary>
        /// Cancel starts false, so the menu is shown unless a handler cancels it.
        /// </summary>
        internal PopupContextMenuEventArgs (ShellContextMenu shellMenu, FOVTreeNode node) {
            ShellMenu = shellMenu;
            Cancel = false;
            Node = node;
        }
    };

    /// <summary>
    /// Provides data for the GetInfoTip event
    /// </summary>
    [System.ComponentModel.Description("Provides data for the GetInfoTip event")]
	public class GetInfoTipEventArgs : System.EventArgs {
        /// <summary>
        /// The node for whom the infotip will be shown
        /// </summary>
        [System.ComponentModel.Description("Gets the node for which the infotip is being displayed")]
		public FOVTreeNode Node;
        /// <summary>
        /// The infotip
        /// </summary>
        [System.ComponentModel.Description("Gets/sets the infotip of the node")]
		public string InfoTip;

		/// <summary>
		/// InfoTip arrives already set, so a handler may read it, change it, or leave it as it is.
		/// </summary>
		internal GetInfoTipEventArgs(FOVTreeNode node, string infoTip) {
			Node = node;
			InfoTip = infoTip;
		}
	};

	/// <summary>
	/// Provides data for the Initialize event
	/// </summary>
    [System.ComponentModel.Description("Provides data for the Initialize event")]
	public class InitializeEventArgs : System.EventArgs {
		/// <summary>
		/// Path
		/// </summary>
        [System.ComponentModel.Description("Gets the starting/initial path of FileView")]
		public string Path = null;
		/// <summary>
		/// PIDL
		/// </summary>
        [System.ComponentModel.Description("Gets the starting/initial PIDL of FileView")]
		public PIDL PIDL = null;

		internal InitializeEventArgs() {
		}

		
		/// <summary>
		/// A non-null Path is tried first and wins over PIDL; if Path is null or ILCreateFromPath
		/// returns a zero pointer, the PIDL field is returned as is, which may be null.
		/// </summary>
		internal PIDL ResolvePidl(IShellFolder desktopFolder) {
			if (Path != null) {
				// The result is a newly created item id list relative to the given desktop folder;
				// only a non-zero pointer is wrapped in a PIDL.
				System.IntPtr pidl = Helper.CreateFromPath(System.IntPtr.Zero, desktopFolder, Path);
				if (pidl != System.IntPtr.Zero)
					return new PIDL(pidl);
			}
			return PIDL;

		}
		
	};


	/// <summary>
	/// Provides data for the DrawNode event
	/// </summary>
	public class DrawNodeEventArgs : System.EventArgs
	{
		/// <summary>
		/// Raw pointer to the notification header that came with the draw request; it is stored but
		/// not exposed here.
		/// </summary>
		private System.IntPtr _pNMHDR;
		internal FOVTreeNode node;
		internal System.Drawing.Font	font;
		internal bool drawDefault;

		internal DrawNodeEventArgs(FOVTreeNode node, System.IntPtr pNMHDR)
		{
			this.node = node;
			// DrawDefault starts true, so default drawing is done unless a handler turns it off.
			drawDefault = true;
			_pNMHDR = pNMHDR;		
		}
		/// <summary>
		/// The node for whom redrawing is needed
		/// </summary>
		public FOVTreeNode Node { get { return node; } }
		/// <summary>
		/// Gets/sets the font for the node
		/// </summary>
		public System.Drawing.Font Font
		{
			get { return font; }
			set 
			{
				// Setting a new font disposes the previous one, so each font handed to this
				// property is owned by these args from then on. Assigning the same instance twice
				// disposes the font that is then stored.
				if (font != null)
					font.Dispose();
				font = value;
			}
		}

		/// <summary>
		/// Gets/sets whether default drawing has to be done
		/// </summary>
		public bool DrawDefault
		{
			get { return drawDefault; }
			set { drawDefault = value; }
		}

	};

	/// <summary>
	/// Provides data for the CompareNodes event
	/// </summary>
	public class CompareNodesEventArgs : System.EventArgs
	{
		/// <summary>
		/// First node
		/// </summary>
		public FOVTreeNode Node1;
		/// <summary>
		/// Second node
		/// </summary>
		public FOVTreeNode Node2;
		/// <summary>
		/// Result of comparison. This should be between -1 to 1.
		/// -1 - Node 1 &lt; Node 2
		///  0 - Node 1 = Node 2
		///  1 - Node 1 > Node 2
		/// </summary>
		public int Comparison;

		internal CompareNodesEventArgs(FOVTreeNode node1, FOVTreeNode node2)
		{
			Node1 = node1;
			Node2 = node2;
			// Int32.MinValue lies outside the -1..1 range a handler is asked to return, so it
			// marks a comparison no handler has filled in.
			Comparison = System.Int32.MinValue;
		}
	};


	/// <summary>
	/// Provides data for the BeforeNodeSort event
	/// </summary>
	public class BeforeNodeSortEventArgs : System.EventArgs
	{
		/// <summary>
		/// Node for whom the nodes have to be sorted. It may be null.
		/// </summary>
		public FOVTreeNode Node;

		/// <summary>
		/// Preferred algorithm to use for sorting. Setting this value has the effects of
		/// comparing nodes according to specified criteria.
		/// </summary>
		public SortMethods SortMethod;

		internal BeforeNodeSortEventArgs(FOVTreeNode node)
		{
			Node = node;
			// Default stays in force unless a handler picks another SortMethods value.
			SortMethod = SortMethods.Default;
		}


	};
}
