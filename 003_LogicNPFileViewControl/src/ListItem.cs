/*
 * One item of a FileView, known by its index in the list. It reads and changes the item through
 * the control, so it holds no copy of the item's state and follows the list as it is now.
 */
using System;
using System.ComponentModel;

namespace LogicNP.FileViewControl
{
	[Description("Represents an item of FileView")]
	public class ListItem
	{
		internal FileView fileView;
		internal int index;

		internal ListItem(FileView fileView, int index)
		{
			this.fileView = fileView;
			this.index = index;
		}

		[Description("Gets the 0-based index of the item")]
		public int Index
		{
			get { return index; }
		}

		[Description("Gets the display name of the item")]
		public string DisplayName
		{
			get { return fileView.GetItemText(index, 0); }
		}

		[Description("Gets the full path of the item, or an empty string for items outside the file system")]
		public string Path
		{
			get { return fileView.GetItemPath(index); }
		}

		[Description("Gets whether the item is a custom item")]
		public unsafe bool IsCustomItem
		{
			get { return FileView.IS_CUSTOM((LVITEMDATA*)fileView.GetItemData(index)); }
		}

		[Description("Gets/sets whether the item is selected")]
		public bool Selected
		{
			get { return (fileView.GetItemState(index, Win32.LVIS_SELECTED) & Win32.LVIS_SELECTED) != 0; }
			set { fileView.SetItemState(index, value ? Win32.LVIS_SELECTED : 0, Win32.LVIS_SELECTED); }
		}

		[Description("Gets/sets whether the item is checked")]
		public bool Checked
		{
			get { return fileView.GetCheck(index); }
			set { fileView.SetCheck(index, value); }
		}

		[Description("Begins editing the label of the item")]
		public void Edit()
		{
			fileView.EditLabel(index);
		}
	}
}
