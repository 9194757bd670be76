/*
 * Wraps a native popup menu handle so callers can read and edit context menu items.
 * ShellContextMenu does the list work and hands out ShellMenuItem objects that hold only the menu
 * and a position. Every item property therefore re-reads or rewrites the native item by position.
 * New items take command IDs from the FolderView's currCmd counter, which submenu wrappers inherit
 * from their parent.
 */
using System;

using System.Windows.Forms;


using System.Runtime.InteropServices;



namespace LogicNP.FolderViewControl

{
	public class ShellContextMenu

	{

		internal IntPtr hMenu;				// handle to the menu

		internal ShellContextMenu parent;	// hold the parent menu, so that the item can detach itself from

		                              	// the parent

		internal FolderView tree;

		/// <summary>
		/// Copies tree from the parent when there is one. A top-level wrapper keeps tree null until
		/// the owning code sets it, and AddItem and InsertItem read tree.currCmd.
		/// </summary>
		internal ShellContextMenu(IntPtr hMenu, ShellContextMenu parent)

		{

			this.hMenu = hMenu;

			this.parent = parent;



			if (parent != null)

				tree = parent.tree;

		}



		/// <summary>
		/// Queried on every call, so it reflects changes made by any code. Win32 returns -1 for a
		/// bad handle, and then GetItem and RemoveItem reject every index.
		/// </summary>
		public int ItemCount

		{

			get

			{

				return Win32.GetMenuItemCount(hMenu);

			}

		}



		public ShellContextMenu Parent

		{

			get

			{

				return parent;

			}

		}



		/// <summary>
		/// Returns null outside 0..ItemCount-1. The wrapper stores a position, not the item: after
		/// GetItem(3) then RemoveItem(1), the wrapper names what was item 4.
		/// </summary>
		public ShellMenuItem GetItem(int index)

		{

			int count = ItemCount;



			if (index < 0 || index >= count)

				return null;



			return new ShellMenuItem(this, index);

		}



		public void RemoveItem(int index)

		{

			int count = ItemCount;



			if (index < 0 || index >= count)

				return;



			// The submenu handle must be read before removal, since afterwards the position names
			// another item. RemoveMenu detaches the popup without freeing it, so DestroyMenu below
			// releases it.
			IntPtr subMenu = Win32.GetSubMenu(hMenu, index);



			Win32.RemoveMenu(hMenu, index, Win32.MF_BYPOSITION);



			if (subMenu != IntPtr.Zero)

				Win32.DestroyMenu(subMenu);



		}



	       public ShellMenuItem AddItem(string caption)

	       {

			// The current count is the appended item's position. Example: with 4 items and currCmd
			// at 100, the new item lands at position 4 with ID 100, and currCmd becomes 101.
			int index = ItemCount;



			IntPtr str = Marshal.StringToCoTaskMemAuto(caption);



			Win32.AppendMenu(hMenu, 0, (IntPtr)tree.currCmd++, str);



			// AppendMenu copies the text into the menu, so the unmanaged buffer can be freed at
			// once.
			Marshal.FreeCoTaskMem(str);



			return new ShellMenuItem(this, index);

	       }



	       public ShellMenuItem InsertItem(string caption, int index)

	       {

			int	count = ItemCount;



			// Inserting at the count is an append, so the range check below only rejects negative
			// indexes and indexes past the end.
			if (count == index) 

				return AddItem(caption);



			if (index < 0 || index > count)

				return null;



			// Items at index and after move down one place, so wrappers already pointing there now
			// name the next item.
			Win32.InsertMenu(hMenu, index, Win32.MF_BYPOSITION, tree.currCmd++, caption);



			return new ShellMenuItem(this, index);

	       }



	       public unsafe ShellMenuItem FindItem(string caption)

	       {

			int	count = ItemCount;

			// 600 bytes hold the 300 characters passed as the limit, at two bytes per character.
			byte* str = stackalloc byte[600];



			// A case-insensitive substring test in which only the menu text loses its & markers,
			// so "open" matches "&Open With...". The first hit from the top wins.
			caption = caption.ToLower();



			for (int i = 0; i < count; i++)

			{

				if (Win32.GetMenuString(hMenu, i, (IntPtr)str, 300, Win32.MF_BYPOSITION) != 0)

				{

					if(Marshal.PtrToStringAuto((IntPtr)str).ToLower().Replace("&", string.Empty).IndexOf(caption) != -1)

						return new ShellMenuItem(this, i);

				}

			}



			return null;

	       }



	       public void Clear()

	       {

			int	count = ItemCount;



			// Walking from the last position backwards keeps the positions still to visit
			// unchanged. Each submenu is fetched before its item is removed and then destroyed, as
			// in RemoveItem.
			for (int i = count -1; i >= 0 ; i--)

			{

				IntPtr subMenu = Win32.GetSubMenu(hMenu, i);

				Win32.RemoveMenu(hMenu, i, Win32.MF_BYPOSITION);



				if (subMenu != IntPtr.Zero)

					Win32.DestroyMenu(subMenu);

			}

		}

	}



	/// <summary>
	/// Each property acts on whatever item sits at index at call time. The 1 passed to
	/// GetMenuItemInfo and SetMenuItemInfo makes index a position, not a command ID.
	/// </summary>
	public class ShellMenuItem

	{

		private int	index;



		private ShellContextMenu	menu;



		internal ShellMenuItem(ShellContextMenu menu, int index)
		{

			this.menu = menu;

			this.index = index;

		}



		public unsafe string Caption

		{

			get

			{

				byte* str = stackalloc byte[600];

				Win32.GetMenuString(menu.hMenu, index, (IntPtr)str, 300, Win32.MF_BYPOSITION);

				return Marshal.PtrToStringAuto((IntPtr)str);

			}

			// MIIM_STRING limits the change to the text, so state, ID and submenu are untouched.
			// The menu keeps its own copy, which is why the buffer is freed straight after.
			set

			{

				IntPtr str = Marshal.StringToCoTaskMemAuto(value);



				MENUITEMINFO mi = new MENUITEMINFO();

				mi.cbSize = (uint)Marshal.SizeOf(mi);

				mi.fMask = Win32.MIIM_STRING;

				mi.dwTypeData = str;



				Win32.SetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);

				Marshal.FreeCoTaskMem(str);

			}

		}



		/// <summary>
		/// Empty without a tree, when GetMenuItemID gives -1 (as Win32 does for an item that opens
		/// a submenu), or for a separator. Otherwise the tree maps the item's ID to its string.
		/// </summary>
		public string CommandStr

		{ 

			get

			{



				if (menu == null || menu.tree == null)

					return string.Empty;



				if (Win32.GetMenuItemID(menu.hMenu, index) == -1)

					return string.Empty;



		       		if ((Win32.GetMenuState(menu.hMenu, index, Win32.MF_BYPOSITION) & Win32.MF_SEPARATOR) != 0)

					return string.Empty;



				return menu.tree.GetCommandString(ID);

			}

		}



		public ShellCommands Command

		{ 

			get

			{

		       		string str = CommandStr;



				if (menu != null && menu.tree != null)

					return menu.tree.ParseShellCommand(str);



				return ShellCommands.Unknown;

			}

		}



		public bool HasSubMenu

		{

			get

			{

		       		MENUITEMINFO mi = new MENUITEMINFO();

		       		mi.cbSize = (uint)Marshal.SizeOf(mi);

		       		mi.fMask = Win32.MIIM_SUBMENU;

		       		Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		       		return mi.hSubMenu != IntPtr.Zero;

			}

			// Does nothing when the item already matches value. Adding attaches a new empty popup;
			// removing destroys the old popup and clears the item's handle.
			set

			{

				MENUITEMINFO mi = new MENUITEMINFO();

		       		mi.cbSize = (uint)Marshal.SizeOf(mi);

		       		mi.fMask = Win32.MIIM_SUBMENU;

		       		Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



				IntPtr subMenu = mi.hSubMenu;



				if (value == (subMenu != IntPtr.Zero))

					return;



				if (value)  // About to add a sub menu

				{

					mi.hSubMenu = Win32.CreatePopupMenu();

				}

				else // removing a submenu

				{

					mi.hSubMenu = IntPtr.Zero;

					Win32.DestroyMenu(subMenu);

				}



				Win32.SetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);

			}

		}



		/// <summary>
		/// Builds a new wrapper on each call, parented to this item's menu, so it shares that
		/// menu's tree and command-ID counter.
		/// </summary>
		public ShellContextMenu SubMenu

		{

			get

			{

		       		MENUITEMINFO mi = new MENUITEMINFO();

		       		mi.cbSize = (uint)Marshal.SizeOf(mi);

		       		mi.fMask = Win32.MIIM_SUBMENU;

		       		Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



				if (mi.hSubMenu == IntPtr.Zero)

					return null;



				return new ShellContextMenu(mi.hSubMenu, menu);

			}

		}



		public unsafe int Index

		{

			get

			{

				return index;

			}

			// Moves the item by reading its text, state, ID, submenu, data, bitmap and type,
			// removing it and inserting the copy at value. Out-of-range targets are ignored.
			// Example: A B C D with A moved to 2 gives B C D, then B C A D.
			set

			{

				if (value == index) 

					return;



				int	count = menu.ItemCount;



				if (value < 0 || value >= count)

					return;



				byte* str = stackalloc byte[600];  // max menu item length is 255

				MENUITEMINFO	mi = new MENUITEMINFO();



				mi.cbSize = (uint)Marshal.SizeOf(mi);

				mi.cch = 300;

				mi.dwTypeData = (IntPtr)str;

				mi.fMask = Win32.MIIM_STATE        |

			       		   Win32.MIIM_ID           |

			       		   Win32.MIIM_SUBMENU      |

			       		   Win32.MIIM_DATA         |

			       		   Win32.MIIM_STRING       |

			       		   Win32.MIIM_BITMAP       |

			       		   Win32.MIIM_FTYPE;



			       	        // first get all the item info from the original item

			       		Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		       		        // next remove the original item

			       		Win32.RemoveMenu(menu.hMenu, index, Win32.MF_BYPOSITION);



		       		        // then insert it back into the new position

			       		Win32.InsertMenuItem(menu.hMenu, (uint)value, 1, ref mi);



			       		// Only this wrapper learns the new position. Wrappers for items between
			       		// the old and new positions now point one place off.
			       		index = value;	

			}

		}



		public int ID

		{

			get

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_ID;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		               	return (int)mi.wID;

			}

		}



		public bool Enabled

		{

			get

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_STATE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		               	// Enabled only when neither the grayed nor the disabled bit is set; the
		               	// setter sets or clears both together.
		               	return (mi.fState & (Win32.MFS_GRAYED | Win32.MFS_DISABLED)) == 0;

			}

			set

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_STATE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



				if (value)

		              		mi.fState &= ~(Win32.MFS_GRAYED | Win32.MFS_DISABLED);

		              	else

		              		mi.fState |= (Win32.MFS_GRAYED | Win32.MFS_DISABLED);



		               	Win32.SetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);

			}

		}



		public bool Checked

		{

			get

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_STATE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		               	return (mi.fState & Win32.MFS_CHECKED) != 0;

			}

			set

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_STATE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



				if (value)

					mi.fState |= Win32.MFS_CHECKED;

				else

					mi.fState &= ~Win32.MFS_CHECKED;



				Win32.SetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);

			}

		}



		public bool RadioChecked

		{

			get

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_STATE | Win32.MIIM_FTYPE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		               	// Needs both the radio-check type and the checked state. Setting false
		               	// clears both, so the item also loses a plain check mark.
		               	return (mi.fType & Win32.MFT_RADIOCHECK) != 0 && (mi.fState & Win32.MFS_CHECKED) != 0;

			}

			set

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_STATE | Win32.MIIM_FTYPE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



				if (value)

				{

					mi.fState |= Win32.MFS_CHECKED;

					mi.fType  |= Win32.MFT_RADIOCHECK;

				}

				else

				{

					mi.fState &= ~Win32.MFS_CHECKED;

					mi.fType &= ~Win32.MFT_RADIOCHECK;

				}



				Win32.SetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);

			}

		}



		public bool Break

		{

			get

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_FTYPE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		               	return (mi.fType & Win32.MFT_MENUBREAK) != 0;

			}

			set

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_FTYPE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



				if (value)

					mi.fType |= Win32.MFT_MENUBREAK;

				else

					mi.fType &= ~Win32.MFT_MENUBREAK;



				Win32.SetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);

			}

		}



		public bool BarBreak

		{

			get

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_FTYPE;

		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		               	return (mi.fType & Win32.MFT_MENUBARBREAK) != 0;

			}

			set

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_FTYPE;



		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



				if (value)

					mi.fType |= Win32.MFT_MENUBARBREAK;

				else

					mi.fType &= ~Win32.MFT_MENUBARBREAK;



				Win32.SetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);

			}

		}



		public bool DefaultItem

		{

			get

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_STATE;

				Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		               	return (mi.fState & Win32.MFS_DEFAULT) != 0;

			}

			set

			{

				// Passing -1 clears the default for the whole menu, so setting false removes it
				// even when another item was the default.
				Win32.SetMenuDefaultItem(menu.hMenu, value ? index : -1, 1);

			}

		}



		public ShellContextMenu Parent

		{

			get

			{

				return menu;

			}

		}



		public bool Separator

		{

			get

			{

		       		MENUITEMINFO mi = new MENUITEMINFO();

		       		mi.cbSize = (uint)Marshal.SizeOf(mi);

		       		mi.fMask = Win32.MIIM_FTYPE;

		       		Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



		       		return (mi.fType & Win32.MFT_SEPARATOR) != 0;

			}

			set

			{

				MENUITEMINFO	mi = new MENUITEMINFO();

		               	mi.cbSize = (uint)Marshal.SizeOf(mi);

		               	mi.fMask = Win32.MIIM_FTYPE;

		               	Win32.GetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);



				if (value)

					mi.fType |= Win32.MFT_SEPARATOR;

				else

					mi.fType &= ~Win32.MFT_SEPARATOR;



				Win32.SetMenuItemInfo(menu.hMenu, (uint)index, 1, ref mi);

			}

		}



		public void SetBitmap(System.Drawing.Bitmap bitmap)
		{

			if (bitmap == null)
				return;



			// GetHbitmap makes a new GDI bitmap from the managed Bitmap on every call. The menu
			// shows that handle for the unchecked state, with no checked-state bitmap; the tree
			// deletes it once the menu is destroyed.
			IntPtr hbitmap = bitmap.GetHbitmap();
			Win32.SetMenuItemBitmaps(menu.hMenu, (uint)index, Win32.MF_BYPOSITION, hbitmap, IntPtr.Zero);
			menu.tree.menuBitmaps.Add(hbitmap);

		}

	}

}
