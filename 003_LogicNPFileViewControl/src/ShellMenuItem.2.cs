/*
 * Reads and changes one item of a native Win32 menu, always addressing it by its zero-based
 * position in the owning ShellContextMenu's hMenu. Most properties follow one pattern: fill a
 * MENUITEMINFO with cbSize and a mask naming the wanted fields, call GetMenuItemInfo, test or flip
 * bits in fState or fType, then write the same structure back with SetMenuItemInfo so the other
 * bits survive. Command lookups go through the parent menu's list, and Index is the only member
 * that changes the stored position.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using LogicNP.FileViewControl;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents a ContextMenu item.
    /// </summary>
    public class ShellMenuItem
    {
        /// <summary>
        /// Zero-based position of the item in menu.hMenu. Every Win32 call here passes it by
        /// position, so it points at a different item if items before it are inserted or removed
        /// through other objects.
        /// </summary>
        private int index;
        private ShellContextMenu menu;

        internal ShellMenuItem(ShellContextMenu menu, int index)
        {
            this.menu = menu;
            this.index = index;
        }

        /// <summary>
        /// Caption of the menu item
        /// </summary>
        public string Caption
		{
			get
			{
                unsafe
				{
					// 600 bytes hold the 300 UTF-16 characters allowed by the count argument; 1024
					// is MF_BYPOSITION, so index is read as a position.
					byte* p = stackalloc byte[600];
					Win32.GetMenuString(menu.hMenu, index, (IntPtr)p, 300, 1024);
					return Marshal.PtrToStringAuto((IntPtr)p);
				}
			}
			set
			{
				// The string lives in COM task memory only for the SetMenuItemInfo call, which
				// copies it into the menu, and is freed right after.
				IntPtr lpMem = Marshal.StringToCoTaskMemAuto(value);
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.DataStr;
				mif.dwTypeData = lpMem;
				Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				Marshal.FreeCoTaskMem(lpMem);
			}
		}

        /// <summary>
        /// String that identifies the command represent by the menu item
        /// </summary>
        public string CommandStr
        {
            get
            {
                // An empty string means the item has no command: there is no parent list, the item
                // opens a submenu (GetMenuItemID gives -1), or it is a separator (state bit 2048,
                // MF_SEPARATOR).
                if (this.menu == null || this.menu.list == null)
                {
                    return string.Empty;
                }
                int commandNumber = Win32.GetMenuItemID(menu.hMenu, index);
                if (commandNumber == -1)
                {
                    return string.Empty;
                }
                if ((Win32.GetMenuState(menu.hMenu, index, 1024) & 2048) != 0)
                {
                    return string.Empty;
                }
                // With neither lpcm nor lpcm2 present, the lookup goes by menu handle and command
                // number; otherwise it goes by the item's ID.
                if (menu.list.lpcm == null && menu.list.lpcm2 == null)
                {
                    return menu.list.GetBackMenuCommandString(menu.hMenu, commandNumber);
                }
                else
                {
                    return menu.list.GetCommandString(this.ID);
                }
			}
		}
		
		/// <summary>
        /// Command Type of the menu item
		/// </summary>
        public ShellCommands Command
		{
			get
			{
				// The string, possibly empty, is mapped by the parent's list; without a parent or
				// list the result is ShellCommands.Unknown.
				string commandString = this.CommandStr;
                if (this.menu != null && this.menu.list != null)
                {
                    return menu.list.ShellCommandFromCommandString(commandString);
                }
                else
                {
                    return ShellCommands.Unknown;
                }
			}
		}
		
		/// <summary>
        /// Specify whether current menu item has a submenu attached
		/// </summary>
		public bool HasSubMenu
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.SubMenu;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				return mif.hSubMenu != IntPtr.Zero;
			}
			set
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.SubMenu;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				IntPtr oldMenuHandle = mif.hSubMenu;
				// Nothing happens if the item already has, or already lacks, a submenu. True
				// attaches a new empty popup; false detaches and destroys the old one, so a
				// ShellContextMenu taken earlier from SubMenu then wraps a destroyed handle.
				if (value == (oldMenuHandle != IntPtr.Zero))
					return;
				if (value)
					mif.hSubMenu = Win32.CreatePopupMenu();
				else
				{
					mif.hSubMenu = IntPtr.Zero;
					Win32.DestroyMenu(oldMenuHandle);
				}
				Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mif);
			}
		}
		
		/// <summary>
        /// Retrieve the submenu attached to the menu item. Null is returned if the current item has no submenu.
		/// </summary>
        public ShellContextMenu SubMenu
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.SubMenu;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				if (mif.hSubMenu == IntPtr.Zero)
					return null;
                // Each call wraps the same handle in a new ShellContextMenu whose parent is this
                // item's menu.
                ShellContextMenu childMenu = new ShellContextMenu(mif.hSubMenu, this.menu);
				return childMenu;
			}
		}

        /// <summary>
        /// Specify the menu item's position of the menu
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
				if (value == index)
					return;
				// Unchanged or out-of-range positions are ignored without any error.
				int MenuItemCount = menu.ItemCount;
				if (value <0 || value >= MenuItemCount)
					return;
				unsafe
				{
					byte* p = stackalloc byte[600];
					MENUITEMINFO mif = new MENUITEMINFO();
					mif.cbSize = Marshal.SizeOf(mif);
					mif.cch = 300u;
					mif.dwTypeData = (IntPtr)p;
					// 0x1E7 fetches state, ID, submenu, item data, string, bitmap and fType, so
					// the reinserted item keeps them; the caption is copied into the 300-character
					// stack buffer.
					mif.fMask = 0x1E7u;
					Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
					// RemoveMenu detaches the item without destroying its submenu. Inserting at
					// value after the removal leaves the item exactly there: moving position 1 to
					// 3 in a 5-item menu leaves 4 items, and inserting before position 3 puts it
					// at 3.
					Win32.RemoveMenu(menu.hMenu, index, 1024);
					Win32.InsertMenuItem(menu.hMenu, (uint)value, 1, ref mif);
					index = value;
				}
            }
        }

		/// <summary>
        /// Command ID of the menu item.
		/// </summary>
		public int ID
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.ID;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				// Read by position each time; CommandStr passes this ID to GetCommandString.
				return (int)mif.wID;
			}
		}
		
		/// <summary>
        /// Specify whether current menu item is enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.State;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				// Either Disabled or Grayed makes the item count as disabled, and the setter sets
				// or clears both bits together.
				return (mif.fState & ((uint)MenuItemState.Disabled | (uint)MenuItemState.Grayed)) == 0;
			}
			set
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.State;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				if (value)
					mif.fState = mif.fState & ~(uint)(MenuItemState.Disabled | MenuItemState.Grayed);
				else
					mif.fState = mif.fState | (uint)(MenuItemState.Disabled | MenuItemState.Grayed);
				Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mif);
			}
		}
		
		/// <summary>
        /// Specify whether current menu item is checked
		/// </summary>
		public bool Checked
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.State;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				return (mif.fState & (uint)MenuItemState.Checked) != 0;
			}
			set
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.State;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				if (value)
					mif.fState = mif.fState | (uint)MenuItemState.Checked;
				else
					mif.fState = mif.fState & ~(uint)MenuItemState.Checked;
				Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mif);
			}
		}
		
		/// <summary>
        /// Specify whether current menu item has radio option checked
		/// </summary>
		public bool RadioChecked
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				// 0x100 (MIIM_FTYPE) adds fType to the fetched fields, because radio style is a
				// type bit while checking is a state bit.
				mif.fMask = (uint)MenuItemInfoFlags.State | 0x100u;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				// True only when both bits are set. Setting false clears Checked as well, so a
				// plain checked item becomes unchecked.
				return ((mif.fType & (uint)MenuItemType.Radio) != 0)
					&& ((mif.fState & (uint)MenuItemState.Checked) != 0);
			}
			set
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.State | 0x100u;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				if (value)
				{
					mif.fState = mif.fState | (uint)MenuItemState.Checked;
					mif.fType = mif.fType | (uint)MenuItemType.Radio;
				}
				else
				{
					mif.fState = mif.fState & ~(uint)MenuItemState.Checked;
					mif.fType = mif.fType & ~(uint)MenuItemType.Radio;
				}
				Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mif);
			}
		}
		
		/// <summary>
        /// Specify whether current menu item breaks the column
		/// </summary>
		public bool Break
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				// MenuBreak starts a new column without a divider line; BarBreak below also draws
				// one.
				mif.fMask = 0x100u;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				return (mif.fType & (uint)MenuItemType.MenuBreak) != 0;
			}
			set
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = 0x100u;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				if (value)
					mif.fType = mif.fType | (uint)MenuItemType.MenuBreak;
				else
					mif.fType = mif.fType & ~(uint)MenuItemType.MenuBreak;
				Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mif);
			}
		}
		
		/// <summary>
        /// Specify whether current menu item breaks the column, a vertical line will separate between two columns
		/// </summary>
		public bool BarBreak
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = 0x100u;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				return (mif.fType & (uint)MenuItemType.MenuBarBreak) != 0;
			}
			set
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = 0x100u;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				if (value)
					mif.fType = mif.fType | (uint)MenuItemType.MenuBarBreak;
				else
					mif.fType = mif.fType & ~(uint)MenuItemType.MenuBarBreak;
				Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mif);
			}
		}
		
		/// <summary>
        /// Specify whether current menu item is the default.
		/// </summary>
		public bool DefaultItem
		{
			get
			{
				MENUITEMINFO mif = new MENUITEMINFO();
				mif.cbSize = Marshal.SizeOf(mif);
				mif.fMask = (uint)MenuItemInfoFlags.State;
				Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
				return (mif.fState & (uint)MenuItemState.Default) != 0;
			}
			set
			{
				// The default is kept per menu, not per item: false passes -1, which clears the
				// default even when a different item holds it.
				Win32.SetMenuDefaultItem(menu.hMenu, value ? index : -1, 1);
			}
		}

        /// <summary>
        /// Retrieve the parent menu of the menu item
        /// </summary>
        public ShellContextMenu Parent
        {
            get { return this.menu; }
        }

        /// <summary>
        /// Specify whether current menu item is a separator
        /// </summary>
        public bool Separator
        {
            get
            {
                MENUITEMINFO mif = new MENUITEMINFO();
                mif.cbSize = Marshal.SizeOf(mif);
                mif.fMask = 0x100u;
                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
                return (mif.fType & (uint)MenuItemType.Separator) != 0;
            }
            set
            {
                MENUITEMINFO mif = new MENUITEMINFO();
                mif.cbSize = Marshal.SizeOf(mif);
                mif.fMask = 0x100u;
                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mif);
                // Only the type bit changes; the caption and other fields are not touched.
                if (value)
                    mif.fType = mif.fType | (uint)MenuItemType.Separator;
                else
                    mif.fType = mif.fType & ~(uint)MenuItemType.Separator;
                Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mif);
            }
        }

		/// <summary>
        /// Specify bitmap associated with current menu item
		/// </summary>
		/// <param name="bitmap">Bitmap to be associated with current menu item</param>
		public void SetBitmap(Bitmap bitmap)
		{
            // A null bitmap is ignored. Each call creates a new HBITMAP with GetHbitmap and sets
            // it as the unchecked-state image only, with no image for the checked state; the list
            // deletes it once the menu is destroyed.
            if (bitmap == null)
                return;
            IntPtr bitmapHandle = bitmap.GetHbitmap();
            Win32.SetMenuItemBitmaps(menu.hMenu, (uint)index, (uint)MenuFlags.ByPosition, bitmapHandle, IntPtr.Zero);
            menu.list.menuBitmaps.Add(bitmapHandle);

		}
	}
}
