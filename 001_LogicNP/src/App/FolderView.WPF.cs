using System;
using System.IO;
namespace App {
	/// <summary>
	/// Constants used by the build and licensing code; the values are read as given and not checked
	/// here.
	/// </summary>
	internal class BuildInfo {
		internal const string BuildLabel = "Build : 632004";
		internal const int ReleaseLevel = 5;
		internal const string LicenseeName = "Alex Sample";
		internal const string ThreadingModel = "ThreadingModel70";
		internal const string LicenseValueName = "License";
		internal const string UnusedValue = null;
		internal const string OrderUrl = "http://www.vendor.example/megapack/order_wpf.htm";
		internal const string ProductId = "FolderView.WPF";
		internal const string PublicKeyResource = "LogicNP.FolderViewControl.FolderViewWPFPublicKey.key";
		internal const string RegistryKeyPath = "Software\\LogicNPSoftware\\FolderViewWPF2012";
	}
	/// <summary>
	/// The constructor argument is not stored, so this attribute carries no readable data at
	/// runtime.
	/// </summary>
	public class AssemblyInfoAttribute : Attribute {
		public AssemblyInfoAttribute(string str) {
		}
	}
}
namespace LogicNP.FolderViewControl {
	/// <summary>
	/// Provides data for FolderView event handlers.
	/// </summary>
	public class FolderViewEventArgs : EventArgs {
		/// <summary>
		/// The node associated with the event.
		/// </summary>
		public FOVTreeNode Node;
		internal FolderViewEventArgs(FOVTreeNode node) {
			Node = node;
		}
	}
	/// <summary>
	/// Provides data for the BrowsePath event.
	/// </summary>
	public class FolderViewCancelEventArgs : System.ComponentModel.CancelEventArgs {
		/// <summary>
		/// The node associated with the event.
		/// </summary>
		public FOVTreeNode Node;
		internal FolderViewCancelEventArgs(FOVTreeNode node) {
			Node = node;
			// Cancel is reset here explicitly, so the event starts out allowed regardless of the
			// base class default.
			Cancel = false;
		}
	}
	/// <summary>
	/// Provides data for the BeforeShellCommandExecute event.
	/// </summary>
	public class BeforeShellCommandExecuteEventArgs : System.ComponentModel.CancelEventArgs {
		/// <summary>
		/// This is a string type of ShellCommand
		/// </summary>
		public string CommandStr;
		/// <summary>
		/// The ShellCommand to be executed.
		/// </summary>
		public ShellCommands Command;
		/// <summary>
		/// The node on which the command is executed.
		/// </summary>
		public FOVTreeNode Node;
		internal BeforeShellCommandExecuteEventArgs(string commandStr, ShellCommands sc, FOVTreeNode node) {
			CommandStr = commandStr;
			Command = sc;
			Node = node;
			// Command and CommandStr are given separately by the caller and are not checked
			// against each other here.
			Cancel = false;
		}
	}
	/// <summary>
	/// Provides data for the CustomContextMenuItemSelect event.
	/// </summary>
	public class FolderViewCustomContextMenuItemSelectEventArgs : EventArgs {
		/// <summary>
		/// The node associated with the event.
		/// </summary>
		public FOVTreeNode Node;
		/// <summary>
		/// Custom Item ID.
		/// </summary>
		public int CmdId;
		/// <summary>
		/// Custom Item caption.
		/// </summary>
		public string Caption;
		/// <summary>
		/// The id and caption identify which custom menu item was chosen; they are stored exactly
		/// as given.
		/// </summary>
		internal FolderViewCustomContextMenuItemSelectEventArgs(FOVTreeNode node, int id, string s) {
			Node = node;
			CmdId = id;
			Caption = s;
		}
	}
	/// <summary>
	/// Provides data for the FolderViewNodeLabelEdit event.
	/// </summary>
	public class FolderViewNodeLabelEditEventArgs : EventArgs {
		/// <summary>
		/// The node associated with the event.
		/// </summary>
		public FOVTreeNode Node;
		/// <summary>
		/// The label of the tree node.
		/// </summary>
		public string Label;
		/// <summary>
		/// Specifies whether or not to cancel the rename.
		/// </summary>
		public bool CancelEdit;
		internal FolderViewNodeLabelEditEventArgs(FOVTreeNode node, string s) {
			Node = node;
			Label = s;
			CancelEdit = false;
		}
		
		/// <summary>
		/// This overload lets the caller start with the edit already cancelled; the two-argument
		/// overload always starts with CancelEdit false.
		/// </summary>
		internal FolderViewNodeLabelEditEventArgs(FOVTreeNode node, string s, bool cancel) {
			Node = node;
			Label = s;
			CancelEdit = cancel;
		}
	}
	/// <summary>
	/// Provides data for the FolderViewContextMenuHint event.
	/// </summary>
	public class FolderViewContextMenuHintEventArgs : EventArgs {
		/// <summary>
		/// The hint to display.
		/// </summary>
		public string Hint;
		internal FolderViewContextMenuHintEventArgs(string s) {
			Hint = s;
		}
	}
	/// <summary>
	/// Provides data for the FolderViewDragStart event.
	/// </summary>
	public class FolderViewDragStartEventArgs : EventArgs {
		/// <summary>
		/// Specifies the drop effects. See System.Windows.Forms.DragDropEffects for the description for each of the drop effects.
		/// </summary>
		public System.Windows.Forms.DragDropEffects Effects;
		/// <summary>
		/// Can be MK_SHIFT, MK_CONTROL, or MK_ALT, or the result of a bitwise operation performed between them.
		/// </summary>
		public int KeyState;
		/// <summary>
		/// Specifies whether or not cancel drag.
		/// </summary>
		public bool Cancel;
		/// <summary>
		/// The folder node that's dragged.
		/// </summary>
		public FOVTreeNode Node;
		/// <summary>
		/// The data object that will be used as data for the drag-drop operation.   See FOVDataObject for more details.
		/// </summary>
		public FOVDataObject Data;
		/// <summary>
		/// The starting effects and key state come from the caller; a handler may narrow Effects or
		/// set Cancel to stop the drag before it begins.
		/// </summary>
		internal FolderViewDragStartEventArgs(FOVDataObject dataObject, System.Windows.Forms.DragDropEffects effects, int keyState, FOVTreeNode node) {
			Effects = effects;
			KeyState = keyState;
			Cancel = false;
			Node = node;
			Data = dataObject;
		}
	}
	/// <summary>
	/// Provides data for the FolderViewDragOver event.
	/// </summary>
	public class FolderViewDragOverEventArgs : EventArgs {
		/// <summary>
		/// Specifies the drop effects. See System.Windows.Forms.DragDropEffects for the description for each of the drop effects.
		/// </summary>
		public System.Windows.Forms.DragDropEffects Effects;
		/// <summary>
		/// Can be MK_SHIFT, MK_CONTROL, or MK_ALT, or the result of a bitwise operation performed between them.
		/// </summary>
		public int KeyState;
		/// <summary>
		/// The x position of the mouse cursor.
		/// </summary>
		public int X;
		/// <summary>
		/// The y position of the mouse cursor.
		/// </summary>
		public int Y;
		/// <summary>
		/// The folder node that the mouse cursor is over.
		/// </summary>
		public FOVTreeNode Node;
		/// <summary>
		/// The data object that's dragged.   See FOVDataObject for more details.
		/// </summary>
		public FOVDataObject Data;
		/// <summary>
		/// Unlike the drag-start and drop args, this type has no cancel or default-action flag; a
		/// handler affects the outcome only through Effects.
		/// </summary>
		internal FolderViewDragOverEventArgs(FOVDataObject dataObject, System.Windows.Forms.DragDropEffects effects, int keyState, int x, int y, FOVTreeNode node) {
			Effects = effects;
			KeyState = keyState;
			X = x;
			Y = y;
			Node = node;
			Data = dataObject;
		}
	}
	/// <summary>
	/// Provides data for the FolderViewDragDrop event.
	/// </summary>
	public class FolderViewDragDropEventArgs : EventArgs {
		/// <summary>
		/// Specifies the drop effects. See System.Windows.Forms.DragDropEffects for the description for each of the drop effects.
		/// </summary>
		public System.Windows.Forms.DragDropEffects Effect;
		/// <summary>
		/// Can be MK_SHIFT, MK_CONTROL, or MK_ALT, or the result of a bitwise operation performed between them.
		/// </summary>
		public int KeyState;
		/// <summary>
		/// The x position of the mouse cursor.
		/// </summary>
		public int X;
		/// <summary>
		/// The y position of the mouse cursor.
		/// </summary>
		public int Y;
		/// <summary>
		/// The folder node over which the mouse cursor was dropped.
		/// </summary>
		public FOVTreeNode Node;
		/// <summary>
		/// Specifies whether or not to do the system default action based on the left/right drag.
		/// </summary>
		public bool DoDefaultShellDropAction;
		/// <summary>
		/// The data object that's dragged.   See FOVDataObject for more details.
		/// </summary>
		public FOVDataObject Data;
		internal FolderViewDragDropEventArgs(FOVDataObject dataObject, System.Windows.Forms.DragDropEffects effect, int keyState, int x, int y, FOVTreeNode node) {
			Effect = effect;
			KeyState = keyState;
			X = x;
			Y = y;
			Node = node;
			Data = dataObject;
			// A drop performs the default shell action unless a handler clears this flag, so
			// handlers that only inspect the drop do not suppress the normal copy or move.
			DoDefaultShellDropAction = true;
		}
	}
	/// <summary>
	/// Provides data for the PopupContextMenu event.
	/// </summary>
	public class PopupContextMenuEventArgs : System.ComponentModel.CancelEventArgs {
		/// <summary>
		/// The shell context menu object that will be displayed upon the right-click event on a folder node. You can customize it.
		/// </summary>
		public ShellContextMenu ShellMenu;
		/// <summary>
		/// The folder node associated with the event.
		/// </summary>
		public FOVTreeNode Node;
		/// <summary>
		/// The shell menu is handed over before it is shown, so a handler can change its items or
		/// cancel the popup.
		/// </summary>
		internal PopupContextMenuEventArgs(ShellContextMenu menu, FOVTreeNode node) {
			ShellMenu = menu;
			Cancel = false;
			Node = node;
		}
	}
}
namespace LogicNP.FolderViewControl {
	#region Events
	/// <summary>
	/// Provides data for the GetInfoTip event.
	/// </summary>
	[System.ComponentModel.Description("Provides data for the GetInfoTip event")]
	public class GetInfoTipEventArgs : EventArgs {
		/// <summary>
		/// Gets the node for which the infotip is being displayed.
		/// </summary>
		[System.ComponentModel.Description("Gets the node for which the infotip is being displayed")]
		public FOVTreeNode Node;
		/// <summary>
		/// Gets/Sets the infotip of the node.
		/// </summary>
		[System.ComponentModel.Description("Gets/sets the infotip of the node")]
		public string InfoTip;
		/// <summary>
		/// The info tip passed in is what is shown if no handler changes InfoTip; it may be null.
		/// </summary>
		internal GetInfoTipEventArgs(FOVTreeNode node, string sInfoTip) {
			Node = node;
			InfoTip = sInfoTip;
		}
	}
	/// <summary>
	/// Provides data for the Initialize event.
	/// </summary>
	[System.ComponentModel.Description("Provides data for the Initialize event")]
	public class InitializeEventArgs : EventArgs {
		/// <summary>
		/// Gets the starting path of FileView.
		/// </summary>
		[System.ComponentModel.Description("Gets the starting/initial path of FileView")]
		public string Path;
		/// <summary>
		/// Gets the starting PIDL of Fileview.
		/// </summary>
		[System.ComponentModel.Description("Gets the starting/initial PIDL of FileView")]
		public PIDL PIDL;
		/// <summary>
		/// Both Path and PIDL start out null, so ResolvePidl returns null until a handler sets one
		/// of them.
		/// </summary>
		internal InitializeEventArgs() {
		}
		
		/// <summary>
		/// Prefers Path over the PIDL field: when Path is non-null and parses to a non-zero PIDL,
		/// that parsed PIDL is returned and the PIDL field is ignored. If Path is null or fails to
		/// parse (zero pointer), the PIDL field is returned as is, which may itself be null.
		/// </summary>
		internal PIDL ResolvePidl(App.IFolderCore folderCore) {
			if(Path != null) {
				// A zero owner window handle is passed, so any UI raised while parsing has no
				// parent window.
				IntPtr pidl = App.PidlHelper.ParseDisplayName(System.IntPtr.Zero, folderCore, Path);
				if(pidl != System.IntPtr.Zero) return new PIDL(pidl);
			}
			return PIDL;
		}
	}
	/// <summary>
	/// Provides data for the DrawNode event.
	/// </summary>
	public class DrawNodeEventArgs : EventArgs {
		internal FOVTreeNode drawnNode;
		private IntPtr hdc;
		internal System.Drawing.Font fontOverride;
		internal bool drawDefaultValue;
		/// <summary>
		/// The device context handle is stored privately and no member exposes it.
		/// </summary>
		internal DrawNodeEventArgs(FOVTreeNode node, IntPtr hdc) {
			drawnNode = node;
			// Default drawing starts enabled, so a handler that does nothing leaves the node drawn
			// normally; setting DrawDefault to false is an explicit opt-out.
			drawDefaultValue = true;
			this.hdc = hdc;
		}
		/// <summary>
		/// Gets the node to be drawn.
		/// </summary>
		public FOVTreeNode Node {
			// The node is read-only from the handler's side; only the control sets it at
			// construction.
			get {return drawnNode ;}
		}
		/// <summary>
		/// Gets/sets the font of the node.
		/// </summary>
		public System.Drawing.Font Font {
			get { return fontOverride; }
			set {
				// The setter disposes the previously assigned font before replacing it, so a font
				// handed to this property is owned by these args from then on. Reassigning the
				// same instance disposes it and then stores the disposed object; assign a fresh
				// font each time.
				if(fontOverride != null) fontOverride.Dispose();
				fontOverride = value;
			}
		}
		/// <summary>
		/// Gets/sets whether or not to draw the node in default.
		/// </summary>
		public bool DrawDefault {
			get { return drawDefaultValue; }
			set { drawDefaultValue = value; }
		}
	}
	/// <summary>
	/// Provides data for the CompareNodes event.
	/// </summary>
	public class CompareNodesEventArgs : EventArgs {
		/// <summary>
		/// Gets the first node that is being compared.
		/// </summary>
		public FOVTreeNode Node1;
		/// <summary>
		/// Gets the second node that is being compared.
		/// </summary>
		public FOVTreeNode Node2;
		/// <summary>
		/// Gets/sets the comparison results.
		/// </summary>
		public int Comparison;
		internal CompareNodesEventArgs(FOVTreeNode node1, FOVTreeNode node2) {
			Node1 = node1;
			Node2 = node2;
			// int.MinValue serves as the initial value, which a handler overwrites to give its own
			// ordering. Normal comparison results (negative, zero, positive) should avoid exactly
			// int.MinValue, since that would read the same as leaving the value untouched.
			Comparison = int.MinValue;
		}
	}
	/// <summary>
	/// Provides data for the BeforeNodeSort event.
	/// </summary>
	public class BeforeNodeSortEventArgs : EventArgs {
		/// <summary>
		/// Gets the parent node to be sorted.
		/// </summary>
		public FOVTreeNode Node;
		/// <summary>
		/// Gets the field with which to sort.
		/// </summary>
		public SortMethods SortMethod;
		internal BeforeNodeSortEventArgs(FOVTreeNode node) {
			Node = node;
			// Sorting uses the default method unless a handler selects another before the sort
			// runs.
			SortMethod = SortMethods.Default;
		}
	}
	#endregion
}
