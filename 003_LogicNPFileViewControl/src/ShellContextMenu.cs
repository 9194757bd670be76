/*
 * A native popup menu of a FileView, handed to PopupContextMenu handlers; its items are read and
 * changed through ShellMenuItem. It holds the menu handle only, so it reflects the menu as it is.
 */
using System;

namespace LogicNP.FileViewControl
{
	public class ShellContextMenu
	{
		internal IntPtr hMenu;
		internal ShellContextMenu parent;
		internal FileView list;

		/// <summary>
		/// A submenu takes the list of its parent; a top-level menu gets it from its creator.
		/// </summary>
		internal ShellContextMenu(IntPtr hMenu, ShellContextMenu parent)
		{
			this.hMenu = hMenu;
			this.parent = parent;
			if (parent != null)
				list = parent.list;
		}

		public int ItemCount
		{
			get { return Win32.GetMenuItemCount(hMenu); }
		}

		public ShellContextMenu Parent
		{
			get { return parent; }
		}

		/// <summary>
		/// Returns null outside 0..ItemCount-1.
		/// </summary>
		public ShellMenuItem GetItem(int index)
		{
			if (index < 0 || index >= ItemCount)
				return null;
			return new ShellMenuItem(this, index);
		}
	}
}
