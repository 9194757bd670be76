/*
 * A native popup menu of a FileView, handed to PopupContextMenu handlers; its items are read and
 * changed through ShellMenuItem, and added, found and removed here. It holds the menu handle only,
 * so it reflects the menu as it is.
 */
using System;
using System.Runtime.InteropServices;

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

		public void RemoveItem(int index)
		{
			if (index < 0 || index >= ItemCount)
				return;

			// The submenu handle is read before the removal, after which the position names
			// another item; RemoveMenu detaches the popup without freeing it.
			IntPtr subMenu = Win32.GetSubMenu(hMenu, index);
			Win32.RemoveMenu(hMenu, index, Win32.MF_BYPOSITION);
			if (subMenu != IntPtr.Zero)
				Win32.DestroyMenu(subMenu);
		}

		/// <summary>
		/// Appends an item whose ID is the list's next custom command ID, so picking it raises
		/// CustomContextMenuItemSelect.
		/// </summary>
		public ShellMenuItem AddItem(string caption)
		{
			int index = ItemCount;
			Win32.AppendMenu(hMenu, Win32.MF_STRING, (IntPtr)list.AddCustomContextMenuItemInt(caption, 0), caption);
			return new ShellMenuItem(this, index);
		}

		/// <summary>
		/// Inserting at the count appends; returns null for an index below 0 or past the end.
		/// </summary>
		public ShellMenuItem InsertItem(string caption, int index)
		{
			int count = ItemCount;
			if (count == index)
				return AddItem(caption);
			if (index < 0 || index > count)
				return null;

			Win32.InsertMenu(hMenu, index, Win32.MF_BYPOSITION, list.AddCustomContextMenuItemInt(caption, 0), caption);
			return new ShellMenuItem(this, index);
		}

		/// <summary>
		/// The first item from the top whose text, without its &amp; markers, holds caption, in
		/// any case; null when none does.
		/// </summary>
		public unsafe ShellMenuItem FindItem(string caption)
		{
			int count = ItemCount;
			byte* str = stackalloc byte[600];
			caption = caption.ToLower();
			for (int i = 0; i < count; i++)
			{
				if (Win32.GetMenuString(hMenu, i, (IntPtr)str, 300, Win32.MF_BYPOSITION) != 0 &&
					Marshal.PtrToStringAuto((IntPtr)str).ToLower().Replace("&", string.Empty).IndexOf(caption) != -1)
					return new ShellMenuItem(this, i);
			}
			return null;
		}

		/// <summary>
		/// Removes every item from the last up, destroying their submenus as RemoveItem does.
		/// </summary>
		public void Clear()
		{
			for (int i = ItemCount - 1; i >= 0; i--)
				RemoveItem(i);
		}
	}
}
