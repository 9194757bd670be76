/*
 * Event data for the folder view: a node for plain events, a node for cancelable events, and for a
 * shell command about to run the command, its parameter string and its target node. The
 * constructors are internal, so only this assembly creates these objects.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using LogicNP.FolderViewControl;

namespace LogicNP.FolderViewControl {
	/// <summary>
	/// Provides data for a FolderView event.
	/// </summary>
	public class FolderViewEventArgs : EventArgs {
		/// <summary>
		/// Node that event occurred on
		/// </summary>
		public FOVTreeNode	Node;

		/// <summary>
		/// Constructor for child class
		/// </summary>
		/// <param name="node">node</param>
		internal FolderViewEventArgs(FOVTreeNode node) {
			Node	= node;
		}
	}
	
	
	/// <summary>
	/// Provides data for a cancelable FolderView event.
	/// </summary>
	public class FolderViewCancelEventArgs : CancelEventArgs {
		/// <summary>
		/// Node that event has occurred on
		/// </summary>
		public FOVTreeNode	Node;

		/// <summary>
		/// Constructor for child class
		/// </summary>
		/// <param name="node">node</param>
		internal FolderViewCancelEventArgs(FOVTreeNode node) {
			Node	= node;
			// Cancel is set to false explicitly, which is already the value given by
			// CancelEventArgs' parameterless constructor.
			this.Cancel = false;
		}
	}
	
	
	/// <summary>
	/// Provides data for the BeforeShellCommandExecute event.
	/// </summary>
	public class BeforeShellCommandExecuteEventArgs : CancelEventArgs {
		/// <summary>
		/// parameter string passed to command
		/// </summary>
		public	string			CommandStr;
		/// <summary>
		/// command being invoked
		/// </summary>
		public	ShellCommands	Command;
		/// <summary>
		/// node that command is applied to
		/// </summary>
		public	FOVTreeNode		Node;

		/// <summary>
		/// Constructor of child class
		/// </summary>
		/// <param name="cmdStr">string for command</param>
		/// <param name="command">command being invoked</param>
		/// <param name="node">node for command</param>
		internal BeforeShellCommandExecuteEventArgs(string cmdStr, ShellCommands command, FOVTreeNode node) {
			// The fields are public and writable, so event handlers can change the command string,
			// the command or the node.
			CommandStr	= cmdStr;
			Command		= command;
			Node		= node;
			this.Cancel	= false;
		}
	}
}
