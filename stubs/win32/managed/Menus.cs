// Stand-in for the Windows API under Mono: TrackPopupMenu's popup, the menu model of user32.c
// shown as a plain context menu through Mono's own windows. Not part of the product.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Win32Standin
{
    public static class Menus
    {
        // A popup is up: its modal loop takes the keys.
        internal static bool Tracking;

        // MENUITEMINFO as user32.c lays it out.
        [StructLayout(LayoutKind.Sequential)]
        struct MenuItemInfo
        {
            public int Size, Mask, Type, State, Id;
            public IntPtr SubMenu, Checked, Unchecked, Data, Text;
            public int TextMax;
            public IntPtr Bitmap;
        }

        [DllImport("win32stub")]
        static extern int GetMenuItemCount(IntPtr menu);
        [DllImport("win32stub")]
        static extern int GetMenuItemInfo(IntPtr menu, int item, int byPosition, ref MenuItemInfo info);

        const int MFT_SEPARATOR = 0x800, MFT_RADIOCHECK = 0x200, MFS_DISABLED = 0x3, MFS_CHECKED = 0x8, MFS_DEFAULT = 0x1000;

        // The menu at the screen point x, y over the owner window, modal until an item is picked
        // (its id) or the menu is dismissed (0).
        public static int Track(IntPtr menu, IntPtr owner, int x, int y)
        {
            Control control = Control.FromChildHandle(owner);
            int chosen = 0;
            if (control == null)
                return 0;
            using (ContextMenu popup = new ContextMenu())
            {
                Fill(popup, menu, id => chosen = id);
                Tracking = true;
                try
                {
                    popup.Show(control, control.PointToClient(new Point(x, y)));
                }
                finally
                {
                    Tracking = false;
                }
            }
            return chosen;
        }

        // Owner-drawn items show the text they have.
        static void Fill(Menu into, IntPtr menu, Action<int> pick)
        {
            int count = GetMenuItemCount(menu);
            for (int i = 0; i < count; i++)
            {
                MenuItemInfo info = new MenuItemInfo();
                info.Size = Marshal.SizeOf(typeof(MenuItemInfo));
                info.Mask = 0x1 | 0x2 | 0x4 | 0x40 | 0x100; // MIIM_STATE | ID | SUBMENU | STRING | FTYPE
                info.TextMax = 1024;
                info.Text = Marshal.AllocHGlobal(info.TextMax);
                GetMenuItemInfo(menu, i, 1, ref info);
                string text = Marshal.PtrToStringAnsi(info.Text);
                Marshal.FreeHGlobal(info.Text);

                MenuItem item = new MenuItem((info.Type & MFT_SEPARATOR) != 0 ? "-" : text);
                item.Enabled = (info.State & MFS_DISABLED) == 0;
                item.Checked = (info.State & MFS_CHECKED) != 0;
                item.RadioCheck = (info.Type & MFT_RADIOCHECK) != 0;
                item.DefaultItem = (info.State & MFS_DEFAULT) != 0;
                int id = info.Id;
                if (info.SubMenu != IntPtr.Zero)
                    Fill(item, info.SubMenu, pick);
                else
                    item.Click += delegate { pick(id); };
                into.MenuItems.Add(item);
            }
        }
    }
}
