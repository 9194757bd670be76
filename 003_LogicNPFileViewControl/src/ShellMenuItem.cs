/*
 * Exposes one entry of a native popup menu, identified only by the owning ShellContextMenu's hMenu
 * handle and a zero-based position, so every property reads or writes the live Win32 item instead
 * of caching it. Getters fill a MENUITEMINFO whose fMask selects just the needed fields and query
 * by position. Setters read those same fields first, change only the relevant bits and write them
 * back, so unrelated flags survive. The command properties go through the parent's list object to
 * turn the item's ID into a command string and then a ShellCommands value. Because only the
 * position is stored, inserting, removing or moving other items can make a wrapper refer to a
 * different entry.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    public class ShellMenuItem
    {
        /// <summary>
        /// Zero-based position in the parent menu; every Win32 call here addresses the item by
        /// position, never by command ID.
        /// </summary>
        private int index;
        /// <summary>
        /// Owning wrapper; its hMenu is the handle all calls act on, and its list resolves command
        /// strings.
        /// </summary>
        private ShellContextMenu menu;

        /// <summary>
        /// The index is stored as given and is not checked against the item count.
        /// </summary>
        internal ShellMenuItem(ShellContextMenu menu, int index) 
        {            
            this.menu = menu;
            this.index = index;
        }

        public string Caption
        {
            get
            {
                unsafe
                {
                    // With two-byte characters, 600 bytes hold the 300 characters allowed below,
                    // so the caption is cut at 299 characters plus the terminator.
                    byte* pszCaption =  stackalloc byte[ 600 ];
                    Win32.GetMenuString(menu.hMenu,
                                        index,
                                        new IntPtr(pszCaption),
                                        300,
                                        Win32.MF_BYPOSITION);
                    // The buffer is stack memory, so the text is copied into a managed string
                    // before the unsafe block ends.
                    return Marshal.PtrToStringAuto(new IntPtr(pszCaption));
                }
                
            }
            set
            {
                // The text is copied to unmanaged memory because MENUITEMINFO carries a pointer;
                // SetMenuItemInfo copies it into the menu, so the block can be freed right after
                // the call.
                IntPtr sz = Marshal.StringToCoTaskMemAuto(value);
                MENUITEMINFO mItem = new MENUITEMINFO();
                
                mItem.cbSize = Marshal.SizeOf(mItem);
                mItem.fMask = 0x40; // MIIM_STRING
                mItem.dwTypeData = sz;
                // The 1 marks index as a position rather than a command ID; every GetMenuItemInfo
                // and SetMenuItemInfo call below passes the same flag.
                Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref mItem);
                Marshal.FreeCoTaskMem(sz);
            }
        }

        public string CommandStr
        {
            get
            {
                // Without a parent or its list there is nothing to resolve the ID with, so an
                // empty string is returned.
                if (menu == null || menu.list == null)
                {
                    return String.Empty;
                }

                // GetMenuItemID yields -1 for an item that opens a submenu, so submenu entries
                // also return an empty string.
                int id = Win32.GetMenuItemID(menu.hMenu, index);
                if (id == -1)
                {
                    return String.Empty;
                }

                // Separators carry no command, so they return an empty string too.
                if ((Win32.GetMenuState(menu.hMenu, index, Win32.MF_BYPOSITION) & Win32.MFT_SEPARATOR) != 0)
                {
                    return String.Empty;
                }

                // When neither lpcm nor lpcm2 is set, the raw ID and menu handle go to the list's
                // background-menu path; otherwise ID is used, which rereads the same wID through
                // GetMenuItemInfo.
                if (menu.list.lpcm == null && menu.list.lpcm2 == null)
                {
                    return menu.list.GetBackMenuCommandString(menu.hMenu, id);
                }
                else
                {
                    return menu.list.GetCommandString(this.ID);
                }
            }
        }

        public ShellCommands Command
        {
            get
            {
                // Read first, so the empty string CommandStr returns for a missing parent, a
                // submenu or a separator is what gets mapped.
                string command = this.CommandStr;

                if (menu != null && menu.list != null )
                {
                    return menu.list.ShellCommandFromCommandString(command);
                }

                // Reached only when there is no parent or list to map the string with.
                return ShellCommands.Unknown;
            }
        }

        public bool HasSubMenu
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_SUBMENU;

                Win32.GetMenuItemInfo(menu.hMenu,index,1,ref item);
                // Any non-zero submenu handle counts, whether or not that submenu has items.
                return item.hSubMenu != (IntPtr)0;
            }
            set
            {
                MENUITEMINFO item = new MENUITEMINFO(); 
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_SUBMENU;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                IntPtr pMenu = item.hSubMenu;
                // Nothing changes when the item already matches, so setting true twice does not
                // replace an existing submenu with a new empty one.
                if (value == (pMenu != (IntPtr)0))
                {
                    return;
                }

                if (value)
                {
                    // A new empty popup menu is attached; items are added later through SubMenu.
                    item.hSubMenu = Win32.CreatePopupMenu();
                }
                else
                {
                    item.hSubMenu = (IntPtr)0;
                    // The old submenu and its items are destroyed before the detach is written, so
                    // any ShellContextMenu obtained from SubMenu for it is left holding a dead
                    // handle.
                    Win32.DestroyMenu(pMenu);
                }

                Win32.SetMenuItemInfo(menu.hMenu,index,1,ref item);
            }
        }

        public ShellContextMenu SubMenu
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_SUBMENU;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);

                IntPtr pMenu = item.hSubMenu;
                if (pMenu == (IntPtr)0)
                {
                    return null;
                }
                else
                {
                    // Each call builds a new wrapper around the same handle, passing this item's
                    // parent as the second argument.
                    return new ShellContextMenu(pMenu,this.menu);
                }
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                if (value == index)
                {
                    return;
                }

                // Targets outside 0 to count-1 are ignored without any error, as is a move to the
                // current position.
                int count = menu.ItemCount;
                if (value < 0 || value >= count)
                {
                    return;
                }

                unsafe
                {
                    byte* pszString = stackalloc byte[600];
                    MENUITEMINFO mItem = new MENUITEMINFO();
                    mItem.cbSize = Marshal.SizeOf(mItem);
                    mItem.cch = 300;
                    mItem.dwTypeData = new IntPtr(pszString);
                    // Every field that defines the item is requested so the removed entry can be
                    // rebuilt exactly; cch and dwTypeData point at the 600-byte stack buffer,
                    // enough for 300 two-byte characters.
                    mItem.fMask = (int)(Win32.MIIM_DATA |
                                          Win32.MIIM_ID | Win32.MIIM_STATE | Win32.MIIM_SUBMENU |
                                          Win32.MIIM_FTYPE | 0x40 /* MIIM_STRING */ | 0x80 /* MIIM_BITMAP */);
                    Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref mItem);
                    // RemoveMenu detaches the entry without destroying its submenu, so the handle
                    // in mItem stays valid for the reinsert. Example with five items, moving 1 to
                    // 3: after removal old items 2, 3, 4 sit at 1, 2, 3, and inserting at 3 places
                    // this item before old item 4.
                    Win32.RemoveMenu(menu.hMenu, index, Win32.MF_BYPOSITION);
                    Win32.InsertMenuItem(menu.hMenu, (uint)value, 1, ref mItem);
                    // Only this wrapper's index changes; other wrappers whose positions lay
                    // between the old and new index now address a neighbouring item.
                    index = value;
                }
            }
        }

        public int ID
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_ID;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                // wID is unsigned in the struct and is cast to int here.
                return (int)item.wID;
            }
        }

        public bool Enabled
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_STATE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                // Either flag alone makes the item count as disabled.
                return (item.fState & (Win32.MFS_GRAYED | Win32.MFS_DISABLED)) == 0;
            }
            set
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_STATE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                if (value)
                {
                    item.fState &= ~(Win32.MFS_GRAYED | Win32.MFS_DISABLED);
                }
                else
                {
                    // Both flags are set together, and clearing above removes both, so the two
                    // always move as a pair from this setter.
                    item.fState |= (Win32.MFS_GRAYED | Win32.MFS_DISABLED);
                }

                Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref item);
            }
        }

        public bool Checked
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_STATE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                return (item.fState & Win32.MFS_CHECKED) != 0;
            }
            set
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_STATE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                if (value)
                {
                    item.fState |= Win32.MFS_CHECKED;
                }
                else
                {
                    item.fState &= ~Win32.MFS_CHECKED;
                }

                Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref item);
            }
        }

        public bool RadioChecked
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_FTYPE | Win32.MIIM_STATE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                // True only when the item is checked and draws its mark as a radio bullet; a plain
                // check mark gives false here but true from Checked.
                return (item.fType & Win32.MFT_RADIOCHECK) != 0 && (item.fState & Win32.MFS_CHECKED) != 0;
            }
            set
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_FTYPE | Win32.MIIM_STATE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                if (value)
                {
                    item.fState |= Win32.MFS_CHECKED;
                    item.fType |= Win32.MFT_RADIOCHECK;
                }
                else
                {
                    item.fState &= ~Win32.MFS_CHECKED;
                    // Clearing removes both the radio style and the check state, so Checked also
                    // becomes false.
                    item.fType &= ~Win32.MFT_RADIOCHECK;
                }

                Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref item);
            }
        }

        public bool Break
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_FTYPE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);

                // MFT_MENUBREAK starts a new column at this item without a dividing line.
                return (item.fType & Win32.MFT_MENUBREAK) != 0;
            }
            set
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_FTYPE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);

                if (value)
                {
                    item.fType |= Win32.MFT_MENUBREAK;
                }
                else
                {
                    item.fType &= ~Win32.MFT_MENUBREAK;
                }

                Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref item);
            }
        }

        public bool BarBreak
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_FTYPE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);

                // MFT_MENUBARBREAK also starts a new column but draws a vertical line between
                // columns.
                return (item.fType & Win32.MFT_MENUBARBREAK) != 0;
            }
            set
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_FTYPE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);

                if (value)
                {
                    item.fType |= Win32.MFT_MENUBARBREAK;
                }
                else
                {
                    item.fType &= ~Win32.MFT_MENUBARBREAK;
                }

                Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref item);
            }
        }

        public bool DefaultItem
        {
            get
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_STATE;

                Win32.GetMenuItemInfo(menu.hMenu,index,1,ref item);

                return (item.fState & Win32.MFS_DEFAULT) != 0;
            }
            set
            {
                // Default is menu-wide: true makes this position the single default, and false
                // passes -1, which clears the default whichever item holds it.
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
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_FTYPE;

                Win32.GetMenuItemInfo(menu.hMenu,index,1,ref item);
                // Tested on the type bits, the same flag CommandStr checks through GetMenuState.
                return (item.fType & Win32.MFT_SEPARATOR) != 0;
            }
            set
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(item);
                item.fMask = Win32.MIIM_FTYPE;

                Win32.GetMenuItemInfo(menu.hMenu, index, 1, ref item);
                if (value)
                {
                    // OR keeps the item's other type bits intact.
                    item.fType |= Win32.MFT_SEPARATOR;
                }
                else
                {
                    item.fType &= ~Win32.MFT_SEPARATOR;
                }

                Win32.SetMenuItemInfo(menu.hMenu, index, 1, ref item);
            }
        }
        
        public void SetBitmap(
                        System.Drawing.Bitmap bitmap)
        {
            // A null bitmap is ignored and leaves any existing bitmap in place.
            if (bitmap == null)
            {
                return;
            }

            uint itemPos = (uint)index;
            // GetHbitmap makes a new GDI handle on each call; it is passed as the unchecked
            // bitmap, and the zero checked bitmap means nothing is drawn while the item is
            // checked. The list deletes the handle once the menu is destroyed.
            IntPtr bitmapHandle = bitmap.GetHbitmap();
            Win32.SetMenuItemBitmaps( menu.hMenu, itemPos, Win32.MF_BYPOSITION, bitmapHandle, IntPtr.Zero);
            menu.list.menuBitmaps.Add(bitmapHandle);
        }
        
    }
}
