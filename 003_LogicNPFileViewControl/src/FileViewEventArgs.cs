/*
 * Event data for the item events of FileView, in the style of the other event-data classes: public
 * fields the handler reads and, where the caller acts on the result, writes back.
 */
using System;
using System.ComponentModel;

namespace LogicNP.FileViewControl
{
	[Description("Provides data for the item events of FileView")]
	public class FileViewEventArgs : EventArgs
	{
		[Description("Gets the item on which the event occurred")]
		public ListItem Item;

		internal FileViewEventArgs(ListItem Item)
		{
			this.Item = Item;
		}
	}

	[Description("Provides data for the cancelable item events of FileView")]
	public class FileViewCancelEventArgs : FileViewEventArgs
	{
		[Description("Gets/sets whether the default action should be cancelled")]
		public bool Cancel;

		internal FileViewCancelEventArgs(ListItem Item) : base(Item)
		{
			this.Cancel = false;
		}
	}

	[Description("Provides data for the BeforeLabelEdit and AfterLabelEdit events")]
	public class ItemLabelEditEventArgs : FileViewEventArgs
	{
		[Description("Gets/sets the label of the item")]
		public string Label;
		[Description("Gets/sets whether the label edit should be cancelled")]
		public bool CancelEdit;
		[Description("Gets whether the edit ended without a new label")]
		public bool IsLabelNull;

		internal ItemLabelEditEventArgs(ListItem Item, string Label) : this(Item, Label, false)
		{
		}

		internal ItemLabelEditEventArgs(ListItem Item, string Label, bool IsLabelNull) : base(Item)
		{
			this.Label = Label;
			this.IsLabelNull = IsLabelNull;
			this.CancelEdit = false;
		}
	}

	[Description("Provides data for the ContextMenuHint event")]
	public class ContextMenuHintEventArgs : EventArgs
	{
		[Description("Gets the help string of the context menu item under the mouse")]
		public string Hint;

		internal ContextMenuHintEventArgs(string Hint)
		{
			this.Hint = Hint;
		}
	}

	[Description("Provides data for the CustomContextMenuItemSelect event")]
	public class CustomContextMenuItemSelectEventArgs : FileViewEventArgs
	{
		[Description("Gets the command id of the selected custom menu item")]
		public int CmdID;
		[Description("Gets the caption of the selected custom menu item")]
		public string Caption;

		internal CustomContextMenuItemSelectEventArgs(ListItem Item, int CmdID, string Caption) : base(Item)
		{
			this.CmdID = CmdID;
			this.Caption = Caption;
		}
	}

	[Description("Provides data for the BeforeShellCommandExecute event")]
	public class BeforeShellCommandExecuteEventArgs : EventArgs
	{
		[Description("Gets the verb of the shell command")]
		public string Verb;
		[Description("Gets the shell command")]
		public ShellCommands Command;
		[Description("Gets/sets whether the shell command should be cancelled")]
		public bool Cancel;

		internal BeforeShellCommandExecuteEventArgs(string Verb, ShellCommands Command)
		{
			this.Verb = Verb;
			this.Command = Command;
			this.Cancel = false;
		}
	}
}
