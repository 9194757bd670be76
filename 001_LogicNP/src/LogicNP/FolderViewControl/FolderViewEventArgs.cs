/*
 * Event data for the folder tree. Each class is filled by an internal constructor and exposes
 * public fields; handlers can write some of them back to steer the raiser: Cancel, Effects,
 * Comparison, SortMethod, InfoTip, DoDefaultShellDropAction and DrawDefault. Cancelable arguments
 * start uncanceled and drag-drop arguments start with the default shell action enabled. It also
 * defines the list item used by the flag-enum editor, which treats a single bit as a flag.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace LogicNP.FolderViewControl {
	// FolderViewEventArgs
	public class FolderViewEventArgs : EventArgs {
		public FOVTreeNode Node;

		internal FolderViewEventArgs(FOVTreeNode node) {
			this.Node = node;
		}
	}

	// FolderViewCancelEventArgs
	public class FolderViewCancelEventArgs : CancelEventArgs {
		public FOVTreeNode Node;

		internal FolderViewCancelEventArgs(FOVTreeNode node) {
			this.Node = node;
			this.Cancel = false;
		}
	}

	// BeforeShellCommandExecuteEventArgs
	public class BeforeShellCommandExecuteEventArgs : CancelEventArgs {
		public string CommandStr;
		public ShellCommands Command;
		public FOVTreeNode Node;

		internal BeforeShellCommandExecuteEventArgs(string cmdStr, ShellCommands Command, FOVTreeNode node) {
			this.CommandStr = cmdStr;
			this.Command = Command;
			this.Node = node;
			this.Cancel = false;
		}
	}

	// FolderViewCustomContextMenuItemSelectEventArgs
	public class FolderViewCustomContextMenuItemSelectEventArgs : EventArgs {
		public FOVTreeNode Node;
		public int CmdId;
		public string Caption;

		internal FolderViewCustomContextMenuItemSelectEventArgs(FOVTreeNode iNode, int iCmdId, string Caption) {
			this.Node = iNode;
			this.CmdId = iCmdId;
			this.Caption = Caption;
		}
	}

	// FolderViewNodeLabelEditEventArgs
	public class FolderViewNodeLabelEditEventArgs : EventArgs {
		public FOVTreeNode Node;
		public string Label;
		/// <summary>
		/// Starts false unless the three-argument constructor passes a value.
		/// </summary>
		public bool CancelEdit;

		internal FolderViewNodeLabelEditEventArgs(FOVTreeNode iNode, string iLabel) {
			this.Node = iNode;
			this.Label = iLabel;
			this.CancelEdit = false;
		}

		internal FolderViewNodeLabelEditEventArgs(FOVTreeNode iNode, string iLabel, bool iCancel) {
			this.Node = iNode;
			this.Label = iLabel;
			this.CancelEdit = iCancel;
		}
	}

	// FolderViewContextMenuHintEventArgs
	public class FolderViewContextMenuHintEventArgs : EventArgs {
		public string Hint;

		internal FolderViewContextMenuHintEventArgs(string iHint) {
			this.Hint = iHint;
		}
	}

	// FolderViewDragStartEventArgs
	public class FolderViewDragStartEventArgs : EventArgs {
		public DragDropEffects Effects;
		public int KeyState;
		public bool Cancel;
		public FOVTreeNode Node;
		public FOVDataObject Data;

		internal FolderViewDragStartEventArgs(FOVDataObject data, DragDropEffects e, int ks, FOVTreeNode node) {
			this.Effects = e;
			this.KeyState = ks;
			this.Cancel = false;
			this.Node = node;
			this.Data = data;
		}
	}

	// FolderViewDragOverEventArgs
	public class FolderViewDragOverEventArgs : EventArgs {
		public DragDropEffects Effects;
		public int KeyState;
		public int X;
		public int Y;
		public FOVTreeNode Node;
		public FOVDataObject Data;

		internal FolderViewDragOverEventArgs(FOVDataObject data, DragDropEffects e, int ks, int x, int y, FOVTreeNode node) {
			this.Effects = e;
			this.KeyState = ks;
			this.X = x;
			this.Y = y;
			this.Node = node;
			this.Data = data;
		}
	}

	// FolderViewDragDropEventArgs
	public class FolderViewDragDropEventArgs : EventArgs {
		public DragDropEffects Effect;
		public int KeyState;
		public int X;
		public int Y;
		public FOVTreeNode Node;
		/// <summary>
		/// Starts true, so the shell drop runs unless a handler turns it off.
		/// </summary>
		public bool DoDefaultShellDropAction;
		public FOVDataObject Data;

		internal FolderViewDragDropEventArgs(FOVDataObject data, DragDropEffects e, int ks, int x, int y, FOVTreeNode node) {
			this.Effect = e;
			this.KeyState = ks;
			this.X = x;
			this.Y = y;
			this.Node = node;
			this.Data = data;
			this.DoDefaultShellDropAction = true;
		}
	}

	// PopupContextMenuEventArgs
	public class PopupContextMenuEventArgs : CancelEventArgs {
		public ShellContextMenu ShellMenu;
		public FOVTreeNode Node;

		internal PopupContextMenuEventArgs(ShellContextMenu ShellMenu, FOVTreeNode node) {
			this.ShellMenu = ShellMenu;
			this.Cancel = false;
			this.Node = node;
		}
	}

	[	Description("Provides data for the GetInfoTip event")]
	public class GetInfoTipEventArgs : EventArgs {
		[Description("Gets the node for which the infotip is being displayed")]
		public FOVTreeNode Node;
		[Description("Gets/sets the infotip of the node")]
		public string InfoTip;

		internal GetInfoTipEventArgs(FOVTreeNode node, string tip) {
			this.Node = node;
			this.InfoTip = tip;
		}
	}

	[	Description("Provides data for the Initialize event")]
	public class InitializeEventArgs : EventArgs {
		[Description("Gets the starting/initial path of FileView")]
		public string Path;
		[Description("Gets the starting/initial PIDL of FileView")]
		public PIDL PIDL;

		internal InitializeEventArgs() {
		}

		/// <summary>
		/// Path takes precedence when it resolves to a pidl; an unresolvable or null Path falls
		/// back to PIDL, which may itself be null.
		/// </summary>
		internal PIDL GetPIDL(IShellFolder desktop) {
				if(this.Path != null) {
					IntPtr key = Helper.CreateFromPath(IntPtr.Zero, desktop, this.Path);
					if (key != IntPtr.Zero)
						return new PIDL(key);
			}
				return this.PIDL;
		}
	}

	// DrawNodeEventArgs
	public class DrawNodeEventArgs : EventArgs {
		internal FOVTreeNode node;
		internal Font font;
		internal bool drawDefault;
		IntPtr pNMHDR;

		internal DrawNodeEventArgs(FOVTreeNode node, IntPtr pNMHDR) {
			this.node = node;
			this.drawDefault = true;
			this.pNMHDR = pNMHDR;
		}

		public FOVTreeNode Node {
			get {
				return this.node;
			}
		}

		public Font Font {
			get {
				return this.font;
			}
			// Replacing the font disposes the previous one, so a font assigned here must not be
			// used elsewhere after it is replaced.
			set {
				if(this.font != null)
					this.font.Dispose();
				this.font = value;
			}
		}

		public bool DrawDefault {
			get {
				return this.drawDefault;
			}
			set {
				this.drawDefault = value;
			}
		}
	}

	// CompareNodesEventArgs
	public class CompareNodesEventArgs : EventArgs {
		public FOVTreeNode Node1;
		public FOVTreeNode Node2;
		public int Comparison;

		internal CompareNodesEventArgs(FOVTreeNode Node1, FOVTreeNode Node2) {
			this.Node1 = Node1;
			this.Node2 = Node2;
			// Int32.MinValue is never the result of an ordinary -1/0/1 comparison, so an untouched
			// field stays recognisable.
			this.Comparison = Int32.MinValue;
		}
	}

	// BeforeNodeSortEventArgs
	public class BeforeNodeSortEventArgs : EventArgs {
		public FOVTreeNode Node;
		public SortMethods SortMethod;

		internal BeforeNodeSortEventArgs(FOVTreeNode Node) {
			this.Node = Node;
			this.SortMethod = SortMethods.Default;
		}
	}

	internal class FlagCheckedListBoxItem {
		internal int value;
		internal string caption;

		internal FlagCheckedListBoxItem(int v, string c) {
			this.value = v;
			this.caption = c;
		}

		public override string ToString() {
			return caption;
		}

		internal bool IsFlag {
			get {
				// True when at most one bit is set: 4 & 3 = 0 counts, 6 & 5 = 4 does not; 0 also
				// counts.
				return (this.value & (this.value - 1)) == 0;
			}
		}

		internal bool IsMemberFlag(FlagCheckedListBoxItem composite) {
			// A single-bit item belongs to a composite when all its bits appear there, e.g. 4 in
			// 6; a zero item belongs to every composite.
			return IsFlag && (this.value & composite.value) == this.value;
		}
	}


}
