/*
 * Adds shell items to the native list view, and builds, shows and carries out the background
 * context menu for the folder being shown, along with refresh, go-up, browse-for-folder and
 * command-string helpers. AddItem filters each child pidl by its attributes, then either frees it
 * or hands it to the item's LVITEMDATA. ShowViewMenu builds a popup from fixed entries, column
 * names, registered background handlers (gathered into backMenuExtensions by AddExtensionItems)
 * and shellNewItems. It raises the popup event, tracks the menu, turns the chosen id into a string
 * with GetBackMenuCommandString and dispatches it. Handler ids sit in contiguous ranges ended by
 * lastCmdID, and each exit after the menu is built releases the handlers with
 * CleanupExtensionItems.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    public partial class FileView : Control
    {		
        /// <summary>
        /// Takes ownership of the child pidl lpi. Each filter branch frees it through lpMalloc and
        /// returns, and a kept item stores it inside the LVITEMDATA attached as the item's lParam.
        /// The item is always appended at the end, its index lands in the shared cnt field, and the
        /// after-add event is raised with that index.
        /// </summary>
        void AddItem(IntPtr lpi)
        {
            unsafe
            {
                byte *name = stackalloc byte[1000];
                LVITEMEX lvi = new LVITEMEX();
                // IShellFolder.GetAttributesOf treats the incoming value as the set of attributes
                // to ask about and writes back those that apply, so this starting mask decides
                // which bits the checks below can ever see.
                ItemAttributes dwAttributes = unchecked((ItemAttributes)0x70438000);

                // The address of the local lpi acts as a one-element pidl array, matching the
                // count of 1.
                currentlpsf.GetAttributesOf(1, (IntPtr)(&lpi), ref dwAttributes);
                // Folders are kept only when m_sf is true, and non-folders are dropped whenever
                // dofiltering is true; a dropped pidl must be freed here because nothing else owns
                // it yet.
                if(IsFolder(dwAttributes))
                {
                    if(this.m_sf == false)
                    {
                        lpMalloc.Free(lpi);
                        return;
                    }
                }
                else
                {
                    if(this.dofiltering == true)
                    {
                        lpMalloc.Free(lpi);
                        return;
                    }
                }

                // When m_ssf is false, items that are neither file-system objects nor ancestors of
                // file-system objects are dropped.
                if(this.m_ssf == false && (dwAttributes & ItemAttributes.FileSys) == 0 && (dwAttributes & ItemAttributes.FilesysAncestor) == 0)
                {
                    lpMalloc.Free(lpi);
                    return;
                }
                // From here the pidl belongs to the item data reached through lParam, so the
                // early-free paths above must stay ahead of this line.
                LVITEMDATA *itemdata = (LVITEMDATA *)LVITEMDATA.Create(lpi);
                itemdata->ulAttribs = (int)dwAttributes;

                // The display name is written into the 1000-byte stack buffer, which outlives
                // InsertItem because both happen in this same scope.
                Helper.GetName(currentlpsf, lpi, DisplayNameFlags.InFolder, (IntPtr)name, lpMalloc);
                lvi.pszText = (IntPtr)name;
                lvi.cchTextMax = 260;
                lvi.mask = (int)(Win32.ListViewItemFlags.LVIF_TEXT | Win32.ListViewItemFlags.LVIF_PARAM | Win32.ListViewItemFlags.LVIF_IMAGE);
                lvi.iItem = GetItemCount();
                lvi.iSubItem = 0;
                // -1 is the list view's I_IMAGECALLBACK value, so the icon is asked for later
                // through a display-info notification instead of being set here.
                lvi.iImage = -1;
                lvi.lParam = (IntPtr)itemdata;

                if(this.isGroupViewEnabled)
                {
                    lvi.mask |= (int)(Win32.ListViewItemFlags.LVIF_GROUPID);
                    // Stores the upper-cased first character of the display name in a shared field
                    // before the group id is chosen; for example "readme.txt" gives 'R'.
                    currentItemFirstChar = Marshal.PtrToStringAuto(lvi.pszText)[0];
                    currentItemFirstChar = Char.ToUpper(currentItemFirstChar);
                    lvi.iGroupId = GroupFromItem(lpi);
                }
                // LVIF_STATE is always requested with an empty mask, so the branches below only
                // need to OR in their bits; with no bits set the item's state is left unchanged.
                lvi.mask |= (int)Win32.ListViewItemFlags.LVIF_STATE;

                lvi.stateMask = 0x0;
                lvi.state     = 0x0;

                int iOverlayIndex = 0; // will hold the index to the image list

                // An overlay object takes precedence over the link and share attributes, which are
                // consulted only when overlay is null. A return of 0 (S_OK) means an index was
                // supplied. INDEXTOOVERLAYMASK shifts the mapped index into bits 8 to 11, for
                // example index 2 becomes 0x200.
                if(this.overlay != null)
                {
                    if(this.overlay.GetOverlayIndex(lpi, out iOverlayIndex) == 0)
                    {
                        iOverlayIndex = RealOverlayIndexFromSysIndex(iOverlayIndex);
                        lvi.state     |= (int)Win32.INDEXTOOVERLAYMASK(iOverlayIndex);
                        lvi.stateMask |= (int)0x0F00; // overlay index is contained in 0x0F00
                    }
                }
                else if((dwAttributes & ItemAttributes.Link) != 0)
                {
                    iOverlayIndex = RealOverlayIndexFromSysIndex(100);
                    lvi.state |= (int)Win32.INDEXTOOVERLAYMASK(iOverlayIndex);
                    lvi.stateMask |= (int)0x0F00;
                }
                else if((dwAttributes & ItemAttributes.Share) != 0)
                {
                    iOverlayIndex = RealOverlayIndexFromSysIndex(ID_SHARE_OVERLAY);
                    lvi.state     |= (int)Win32.INDEXTOOVERLAYMASK(iOverlayIndex);
                    lvi.stateMask |= (int)0x0F00;
                }
                // 0x4 is LVIS_CUT, which draws ghosted items in the dimmed cut style.
                if((dwAttributes & ItemAttributes.Ghosted) != 0)
                {
                    lvi.state |= (int)0x4;
                    lvi.stateMask |= (int)0x4;
                }
                // INDEXTOSTATEIMAGEMASK(1) puts state image 1 into bits 12 to 15, giving 0x1000.
                if(this.m_scb)
                {
                    lvi.state |= (int)Win32.INDEXTOSTATEIMAGEMASK(1);
                    lvi.stateMask |= (int)0xF000; // state image is contained in 0xF000
                }

                cnt = InsertItem(ref lvi);
                FireAfterItemAddInt(cnt);
            }
        }


        /// <summary>
        /// Exposes the string table used for every caption in ShowViewMenu, and is hidden from the
        /// designer and from serialization.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public StringResourceManager StringResources
        {
            get { return this.sr; }
        }

        /// <summary>
        /// Walks positions from last to first and removes the later of any two adjacent plain
        /// separators. Going backwards keeps the positions of items not yet visited valid after
        /// RemoveMenu. Masking with MF_POPUP as well keeps a submenu's state, which carries other
        /// bits, from being read as a separator. Example: [Refresh, sep, sep, Paste] at i=2 sees
        /// separators at 1 and 2, removes position 2 and leaves [Refresh, sep, Paste].
        /// </summary>
        void RemoveConsecutiveSeparators(IntPtr menu)
        {
            int count = Win32.GetMenuItemCount(menu);
            const int MF_POPUP = 0x00000010;
            const int MF_SEPARATOR = 0x00000800;
            const int MF_BYPOSITION =	0x00000400;
            for(int i=count-1; i>=0; i--)
            {
				int curr = Win32.GetMenuState(menu, i-1, MF_BYPOSITION);
				int next = Win32.GetMenuState(menu, i, MF_BYPOSITION);
				if((curr & (MF_POPUP|MF_SEPARATOR))==MF_SEPARATOR 
				 && (next & (MF_POPUP|MF_SEPARATOR))==MF_SEPARATOR)
				{
					Win32.RemoveMenu(menu, i, MF_BYPOSITION);
				}
            }
        }


        /// <summary>
        /// Enumerates the handler subkeys under the Directory background ContextMenuHandlers key
        /// and reads each subkey's default value as a CLSID. Each handler is created in-process,
        /// initialised with lpifq (or currentfolder as a fallback), and asked to append its items
        /// to the end of menu. Each handler that adds items gets the next block of ids, and its
        /// CONTEXTMENUINFO records the block's last id. Example: starting at S, a handler returning
        /// 3 uses S to S+2 and the next starts at S+3.
        /// </summary>
        unsafe void AddExtensionItems(IntPtr menu, IntPtr lpifq)
        {
            int dwIndex = 0;
            FILETIME time = new FILETIME();
            int result;
            byte *szCLSID = stackalloc byte[1000];
            int iSize;
            int iCmdID = MENUID_EXTENSION_START;
            IntPtr hKeyMenuHandlers = Win32.NULL;
            const int KEY_READ = 0x00020019;
            string key = @"Directory\Background\shellex\ContextMenuHandlers\";

            // The list is recreated on each call and set back to null by CleanupExtensionItems, so
            // it only holds handlers for the menu being shown.
            this.backMenuExtensions = new ArrayList();
            // If the key cannot be opened, the list stays empty and the menu gets no handler
            // items.
            if(Win32.RegOpenKeyEx(Win32.HKEY_CLASSES_ROOT, key, 0, KEY_READ, ref hKeyMenuHandlers) != Win32.ERROR_SUCCESS)
                return;
            do
            {
                // RegEnumKeyEx overwrites the size with the name length, so it is reset before
                // every call.
                iSize = 300;
                // Post-incrementing the index means an entry that fails with anything but
                // ERROR_NO_MORE_ITEMS is skipped rather than retried forever.
                result = Win32.RegEnumKeyEx(hKeyMenuHandlers, dwIndex++,	(IntPtr) szCLSID, ref iSize,	
                    Win32.NULL, Win32.NULL, IntPtr.Zero, ref time );
                // Only ERROR_NO_MORE_ITEMS ends the loop; a continue in this do-while(true) moves
                // on to the next index.
                if(result == Win32.ERROR_NO_MORE_ITEMS)
                    break;
                else if(result != Win32.ERROR_SUCCESS)
                    continue;
                IntPtr hSubKey = Win32.NULL;
                string subKey = key + Marshal.PtrToStringAuto((IntPtr) szCLSID);
                if(Win32.RegOpenKeyEx(Win32.HKEY_CLASSES_ROOT, subKey,
                    0, KEY_READ, ref hSubKey) == Win32.ERROR_SUCCESS)
                {
                    string subk;
                    int dwType = 0;
                    iSize = 300;
                    // A null value name reads the subkey's default value, reusing the same buffer
                    // and a freshly reset size.
                    result = Win32.RegQueryValueEx(hSubKey, Win32.NULL, Win32.NULL, (IntPtr) (&dwType),(IntPtr) szCLSID, ref iSize);
                    // The subkey is closed right after the read, so no registry handle stays open
                    // while the COM object is created.
                    Win32.RegCloseKey(hSubKey);
                    if(result == Win32.ERROR_SUCCESS)
                    {
                        IShellExtInit objShellExtInit;
                        IContextMenu objContextMenu = null;
                        subk = Marshal.PtrToStringAuto((IntPtr) szCLSID);
                        Guid iid;
                        // Values that do not parse as a GUID are skipped.
                        if (!Guid.TryParse(subk, out iid))
                            continue;
                        if(iid.Equals(Win32.CLSID_NewMenu))
                            continue;
                        // continue if this is the new menu handler object...we already dealt with it earlier
                        try
                        {
                            IntPtr unknown = IntPtr.Zero;
                            // The HRESULT is not examined; a zero interface pointer afterwards is
                            // what marks failure.
                            Win32.CoCreateInstance(ref iid,
                                Win32.NULL, Win32.CLSCTX_INPROC_SERVER,
                                ref Win32.IID_IShellExtInit, ref unknown);
                            if(unknown == IntPtr.Zero)
                                continue;
                            // The runtime callable wrapper keeps its own reference to the object,
                            // so the raw reference from CoCreateInstance is released right away.
                            objShellExtInit = Marshal.GetObjectForIUnknown(unknown)  as IShellExtInit;
                            Marshal.Release(unknown);
                            if(objShellExtInit == null)
                                continue;
                            // A negative HRESULT means failure, and the handler is then given
                            // currentfolder instead of the pidl built from the path.
                            int hRes = objShellExtInit.Initialize(lpifq, IntPtr.Zero, Win32.NULL);
                            if(hRes < 0)
                                hRes = objShellExtInit.Initialize(this.currentfolder, IntPtr.Zero, Win32.NULL);
                            if(Win32.SUCCEEDED(hRes))
                            {
                                objContextMenu = objShellExtInit as IContextMenu;
                                if(objContextMenu != null)
                                {
                                    // Items go in at the current end of the menu, with ids from
                                    // iCmdID up to MENUID_EXTENSION_END and flags 0 (CMF_NORMAL).
                                    hRes = objContextMenu.QueryContextMenu(menu,
                                        Win32.GetMenuItemCount(menu), iCmdID, MENUID_EXTENSION_END, 0);
                                    if(Win32.SUCCEEDED(hRes) && hRes > 0)
                                    {
                                        // The low 16 bits of the result give how many ids the
                                        // handler used. For example, 3 moves iCmdID from S to S+3
                                        // and makes lastCmdID S+2.
                                        iCmdID += (short)hRes;
                                        CONTEXTMENUINFO ctxi = new CONTEXTMENUINFO();
                                        ctxi.ctxMenu = objContextMenu;
                                        ctxi.lastCmdID = iCmdID - 1;
                                        ctxi.ctxMenu2 = null;
                                        ctxi.ctxMenu3 = null;
                                        // IContextMenu3 is kept when available; IContextMenu2 is
                                        // looked up only when it is not.
                                        ctxi.ctxMenu3 = objShellExtInit as IContextMenu3;
                                        if(ctxi.ctxMenu3 == null)
                                            ctxi.ctxMenu2 = objShellExtInit as IContextMenu2;

                                        this.backMenuExtensions.Add(ctxi);
                                    }
                                }
                            }
                        }
                        catch {}
                    }
                }
            }while(true);

			// Reached only through the break on ERROR_NO_MORE_ITEMS; the early return above had no
			// key open.
			Win32.RegCloseKey(hKeyMenuHandlers);
        }

        /// <summary>
        /// Deletes every GDI bitmap collected in menuBitmaps and empties the list. ShowViewMenu
        /// calls it after DestroyMenu.
        /// </summary>
        void DeleteMenuBitmaps()
        {
            foreach(IntPtr bitmap in this.menuBitmaps)
                Win32.DeleteObject(bitmap);
            this.menuBitmaps.Clear();
        }

        /// <summary>
        /// Releases each handler's COM object and sets the list to null, so a second call finds
        /// nothing to do.
        /// </summary>
        void CleanupExtensionItems()
        {
            if(this.backMenuExtensions != null)
            {
                foreach(CONTEXTMENUINFO ctxi in this.backMenuExtensions)
                {
                    Helper.ReleaseComObject(ctxi.ctxMenu);
                }
                this.backMenuExtensions = null;
            }
        }
        
        /// <summary>
        /// Turns a background-menu command id into the string passed to events. Fixed ids give
        /// fixed strings, and ids in the new-item range give that item's description. Ids in the
        /// extension range are asked of the owning handler, first as a Unicode verb (GCS_VERBW, 4)
        /// and then as an ANSI verb (GCS_VERBA, 0). Any other id falls back to the menu caption, so
        /// this must run before the menu is destroyed.
        /// </summary>
        internal unsafe string GetBackMenuCommandString(IntPtr hMenu, int cmdID)
        {
            string retVal = string.Empty;
            if(cmdID == MENUID_NEW_FOLDER)
            {
                retVal = "New Folder";
            }
            else if(cmdID == MENUID_NEW_SHORTCUT)
            {
                retVal = "New Shortcut";
            }
            else if(cmdID == MENUID_PROPERTIES)
            {
                retVal = "properties";
            }	
            else if(cmdID == 10)// paste
            {
                retVal = "paste";
            }	
            else if(cmdID == 11)// link
            {
                retVal = "link";
            }
            else if(cmdID >= MENUID_NEW_ITEMSTART
                && cmdID < MENUID_NEW_ITEMSTART + this.shellNewItems.Count)
            {
                retVal = ((ShellNewItem)this.shellNewItems[cmdID - MENUID_NEW_ITEMSTART]).extensionDesc;
            }
            else if(cmdID >= MENUID_EXTENSION_START
                && cmdID <= MENUID_EXTENSION_END)
            {
                try
                {
                    // Walks the handler blocks in insertion order, carrying each block's first id
                    // in startID. Example: blocks S to S+2 and S+3 to S+4; cmdID S+4 passes the
                    // first block, startID becomes S+3, and the second handler is asked about
                    // offset 1.
                    int startID = MENUID_EXTENSION_START;
                    foreach(CONTEXTMENUINFO ctxi in this.backMenuExtensions)
                    {
                        if(cmdID <= ctxi.lastCmdID)
                        {
                            int virtID = cmdID - startID;
                            byte *pstr = stackalloc byte[1000];
                            if(ctxi.ctxMenu.GetCommandString((IntPtr)virtID,
                                4, // Unicode
                                Win32.NULL, (IntPtr)pstr, 260) == Win32.NOERROR)
                            {
                                retVal = Marshal.PtrToStringUni((IntPtr)pstr);
                                break;
                            }
                            else if(ctxi.ctxMenu.GetCommandString((IntPtr) virtID,
                                0, // ANSI
                                Win32.NULL,
                                (IntPtr)pstr, 260) == Win32.NOERROR)
                            {
                                retVal = Marshal.PtrToStringAnsi((IntPtr)pstr);
                                break;
                            }
                            // If neither call succeeds, the search stops at the owning handler and
                            // the result stays empty.
                            break;
                        }
                        startID = ctxi.lastCmdID+1;
                    }
                }
                catch {}
            }
            else
            {
                // Flag 0 is MF_BYCOMMAND, so the caption is found by command id; it may still
                // contain '&' markers, which ShowViewMenu strips.
                byte* pstr = stackalloc byte[1000];
                Win32.GetMenuString(hMenu, cmdID, (IntPtr)pstr,
                    300, 0);
                retVal = Marshal.PtrToStringAuto((IntPtr)pstr);
            }
            return retVal;
        }

        /// <summary>
        /// Builds the background menu at the client point pt, raises the popup event (which can
        /// cancel it), tracks it and runs the chosen command. View and arrange ids are small fixed
        /// numbers, columns use 100 plus their index, and new items, handlers and custom items have
        /// their own ranges. clipString, the current path or empty when it is not an existing
        /// directory, controls whether handlers and the New submenu appear and where new files go.
        /// </summary>
        unsafe void ShowViewMenu(POINT pt)
        {		
            const int MF_GRAYED = 0x00000001;
            const int MF_OWNERDRAW = 0x00000100;
            const int MIIM_FTYPE = 0x00000100;

            // Shell-new entries are loaded only once, the first time the menu is shown.
            if(this.shellNewItemsFilled == false)
            {
                FillShellNewItems();
                this.shellNewItemsFilled = true;
            }

            IntPtr menu = Win32.CreatePopupMenu();
            // TrackPopupMenu takes screen coordinates, while pt arrives relative to the control.
            Win32.ClientToScreen(this.hWnd, ref pt);

            // view submenu
            IntPtr viewSubMenu = Win32.CreatePopupMenu();
            Win32.AppendMenu(menu, Win32.MF_POPUP, viewSubMenu, this.sr[StringResourceManager.STR_VIEW]);
            // Before Windows XP the View submenu also gets a grayed website entry and Small Icons;
            // from XP on both are left out.
            if(Win32.IS_WINXP_OR_HIGHER() == false)
            {
                Win32.AppendMenu(viewSubMenu, MF_GRAYED, (IntPtr)1, this.sr[StringResourceManager.STR_ASWEBSITE]);
                Win32.AppendMenu(viewSubMenu, Win32.MF_SEPARATOR, (IntPtr)0, IntPtr.Zero);
            }
            Win32.AppendMenu(viewSubMenu, Win32.MF_STRING, (IntPtr)2, this.sr[StringResourceManager.STR_THUMBNAILS]);
            Win32.AppendMenu(viewSubMenu, Win32.MF_STRING, (IntPtr)3, this.sr[StringResourceManager.STR_LARGEICONS]);
            if(Win32.IS_WINXP_OR_HIGHER() == false)
            {
                Win32.AppendMenu(viewSubMenu, Win32.MF_STRING, (IntPtr)4, this.sr[StringResourceManager.STR_SMALLICONS]);
            }
            Win32.AppendMenu(viewSubMenu, Win32.MF_STRING, (IntPtr)5, this.sr[StringResourceManager.STR_LIST]);
            Win32.AppendMenu(viewSubMenu, Win32.MF_STRING, (IntPtr)6, this.sr[StringResourceManager.STR_DETAILS]);

            // Maps m_style to the View entry that gets the radio check: 0 gives id 3 (Large
            // Icons), 1 gives 6 (Details), 2 gives 4, 3 gives 5 and 4 gives 2 (Thumbnails). The 0
            // passed to GetMenuItemInfo selects by command id.
            int[] checkItems = {3, 6, 4, 5, 2};
            MENUITEMINFO mii = new MENUITEMINFO();
            mii.cbSize = (int)MENUITEMINFO.Size;
            mii.fMask = (int)(Win32.MIIM_STATE | MIIM_FTYPE);
            Win32.GetMenuItemInfo(viewSubMenu, checkItems[m_style], 0, ref mii);
            mii.fState |= (int)(Win32.MFS_CHECKED);
            mii.fType |= (int)(Win32.MFT_RADIOCHECK);
            Win32.SetMenuItemInfo(viewSubMenu, checkItems[m_style], 0, ref mii);

            Win32.AppendMenu(menu, Win32.MF_SEPARATOR, (IntPtr)0, (IntPtr)0);

            // arrange submenu
            IntPtr arrangeIcons = Win32.CreatePopupMenu();
            Win32.AppendMenu(menu, Win32.MF_POPUP, arrangeIcons, this.sr[StringResourceManager.STR_ARRANGEICONS]);
            int i;
            // Each column becomes entry 100 plus its index; the dispatch below turns the id back
            // into that index.
            for(i=0; i<this.columns.Count; i++)
            {
                Win32.AppendMenu(arrangeIcons, Win32.MF_STRING, (IntPtr)(100+i),
                    (this.columns[i] as CustomColInfo).name);
            }
            Win32.AppendMenu(arrangeIcons, Win32.MF_SEPARATOR, (IntPtr)0, (IntPtr)0);
            // Show in Groups needs XP or later with common controls version 6, and it is checked
            // while group view is on.
            if(Win32.IS_WINXP_OR_HIGHER() && IS_COMCTL6)		
            {
                Win32.AppendMenu(arrangeIcons, Win32.MF_STRING, (IntPtr)MENUID_SHOWINGROUPS, this.sr[StringResourceManager.STR_SHOWINGROUPS]);
                if(this.isGroupViewEnabled)
                {
                    mii = new MENUITEMINFO();
                    mii.cbSize = (int)MENUITEMINFO.Size;
                    mii.fMask = (int)(Win32.MIIM_STATE);
                    Win32.GetMenuItemInfo(arrangeIcons, MENUID_SHOWINGROUPS, 0, ref mii);
                    mii.fState |= (int)(Win32.MFS_CHECKED);
                    Win32.SetMenuItemInfo(arrangeIcons, MENUID_SHOWINGROUPS, 0, ref mii);
                }
            }
            Win32.AppendMenu(arrangeIcons, MF_GRAYED, (IntPtr)7, this.sr[StringResourceManager.STR_AUTOARRANGE]);
            if(Win32.IS_WINXP_OR_HIGHER() == false)
            {
                Win32.AppendMenu(menu, MF_GRAYED, (IntPtr)20, this.sr[StringResourceManager.STR_LINEUPICONS]);
                Win32.AppendMenu(menu, Win32.MF_SEPARATOR, (IntPtr)0, IntPtr.Zero);
            }
            Win32.AppendMenu(menu, Win32.MF_STRING, (IntPtr)9, this.sr[StringResourceManager.STR_REFRESH]);
            Win32.AppendMenu(menu, Win32.MF_SEPARATOR, (IntPtr)0, (IntPtr)0);

            // An empty clipString turns off handler items and the New submenu below, and is also
            // used as the target folder for new files and shortcuts.
            string clipString = GetCurrentPath();
            if(!Directory.Exists(clipString))
            {
                clipString = "";
            }

            int menusta = 0;
            if(IsDropEffectSupportedForClipboardData(3) == false) // copy | move
                menusta |= MF_GRAYED;
            Win32.AppendMenu(menu, menusta, (IntPtr)10, this.sr[StringResourceManager.STR_PASTE]);

            menusta = 0;
            if(IsDropEffectSupportedForClipboardData(4) == false) // link
                menusta |= MF_GRAYED;
            Win32.AppendMenu(menu, menusta, (IntPtr)11, this.sr[StringResourceManager.STR_PASTESHORTCUT]);

            if(clipString != string.Empty)
            {
                IntPtr lpifq;
                try
                {
                    // The pidl built from the path is used only to initialise handlers and is
                    // freed right after. If building it throws, no handler items are added.
                    lpifq = Helper.CreateFromPath(Win32.NULL, this.desktop, clipString);
                    AddExtensionItems(menu, lpifq);
                    this.lpMalloc.Free(lpifq);
                }
                catch
                {
                }

                // The New submenu is added only when the path's attributes include the directory
                // bit. Its entries are owner-drawn, and entry i of shellNewItems gets id
                // MENUID_NEW_ITEMSTART plus i.
                int fileAttrib = Win32.GetFileAttributes(clipString);
                if((int)(fileAttrib & Win32.FILE_ATTRIBUTE_DIRECTORY) != 0)
                {
                    Win32.AppendMenu(menu, Win32.MF_SEPARATOR, (IntPtr)0, IntPtr.Zero);
                    IntPtr newSubMenu = Win32.CreatePopupMenu();
                    Win32.AppendMenu(menu,
                        Win32.MF_POPUP, newSubMenu, this.sr[StringResourceManager.STR_NEW]);
                    Win32.AppendMenu(newSubMenu, MF_OWNERDRAW, (IntPtr)MENUID_NEW_FOLDER, IntPtr.Zero);
                    Helper.SetMenuItemtext(newSubMenu, MENUID_NEW_FOLDER, 
                        this.sr[StringResourceManager.STR_FOLDER]);
                    Win32.AppendMenu(newSubMenu, MF_OWNERDRAW, (IntPtr)MENUID_NEW_SHORTCUT, IntPtr.Zero);
                    Helper.SetMenuItemtext(newSubMenu, MENUID_NEW_SHORTCUT, 
                        this.sr[StringResourceManager.STR_SHORTCUT]);
                    Win32.AppendMenu(newSubMenu, Win32.MF_SEPARATOR, (IntPtr)0, 
                        (IntPtr)0);
                    for(i=0; i<this.shellNewItems.Count; i++)
                    {
                        ShellNewItem item = (ShellNewItem)this.shellNewItems[i];
                        Win32.AppendMenu(newSubMenu, MF_OWNERDRAW, (IntPtr)(MENUID_NEW_ITEMSTART + i),
                            item.extensionDesc);
                    }
                }
            }

            // Properties is shown unless the current folder reports no property sheet. With no
            // current folder it is always shown.
            bool hasProperties = true;
            if(hasProperties && this.currentfolder != IntPtr.Zero)
            {
                IShellFolder lpsf;
                IntPtr temp = IntPtr.Zero;
                lpsf = Helper.ExtractFolder(ref temp, this.currentfolder);
                ItemAttributes dwAttributes = ItemAttributes.HasPropsheet;
                // Only HasPropsheet is asked about, for the id that Helper.ExtractFolder wrote
                // into temp.
                lpsf.GetAttributesOf(1, (IntPtr)(&temp), ref dwAttributes);
                lpsf = null;
                if((dwAttributes & ItemAttributes.HasPropsheet) == 0)
                    hasProperties = false;
            }
            if(hasProperties)
            {
                Win32.AppendMenu(menu, Win32.MF_SEPARATOR, (IntPtr)0, IntPtr.Zero);
                Win32.AppendMenu(menu, Win32.MF_STRING, (IntPtr)MENUID_PROPERTIES, this.sr[StringResourceManager.STR_PROPERTIES]);
            }

            // The shared command counter restarts at MENUID_CUSTOM_START before the popup event
            // runs; any chosen id at or above it is routed to the custom-item event.
            this.currCmd = MENUID_CUSTOM_START;

            // A true result from the event cancels the menu, and everything built so far is
            // released.
            if(FirePopupContextMenuInt(menu, true) == true)
            {
                Win32.DestroyMenu(menu);
                DeleteMenuBitmaps();
                CleanupExtensionItems();
                return;
            }
            // Separators are collapsed after the event, so entries the event added or removed do
            // not leave doubled separators.
            RemoveConsecutiveSeparators(menu);
            // TPM_RETURNCMD makes the chosen id the return value instead of a posted WM_COMMAND; 0
            // means the menu was dismissed.
            int iCmd = Win32.TrackPopupMenu(menu, Win32.TPM_RETURNCMD | 0x0002, // TPM_RIGHTBUTTON
                pt.x, pt.y, 0, this.hWnd, IntPtr.Zero);
            if(iCmd == 0)
            {
                Win32.DestroyMenu(menu);
                DeleteMenuBitmaps();
                CleanupExtensionItems();
                return;
            }
            
            // The string must be read before DestroyMenu, because its fallback reads the caption
            // from this menu handle.
            string cmdString = GetBackMenuCommandString(menu, iCmd);
            Win32.DestroyMenu(menu);
            DeleteMenuBitmaps();
            // A command string equal to this fixed value ends handling here without raising any
            // event.
            if(cmdString == "wajaek")
            {
                CleanupExtensionItems();
                return;
            }
            // Accelerator markers are removed, so "&Refresh" becomes "Refresh".
            cmdString = cmdString.Replace("&", string.Empty);
            // Custom ids are handled before the before-execute event, so that event only sees
            // built-in and handler commands.
            if(iCmd >= MENUID_CUSTOM_START)
            {
                FireCustomContextMenuItemSelectInt(0, iCmd, cmdString);
                CleanupExtensionItems();
                return;
            }
            
            // A false result from the event cancels the command.
            if(FireBeforeShellCommandExecute(cmdString) == false)
            {
                CleanupExtensionItems();
                return;
            }

            if(iCmd == MENUID_PROPERTIES)
            {
                ExeCmdForFolderInt(2);
            }
            else if(iCmd == 9)//refresh
            {
                RefreshView();
            }
            else if(iCmd == MENUID_NEW_FOLDER)
            {
                CreateNewFolder(true);
            }
            else if(iCmd == MENUID_NEW_SHORTCUT)
            {
                // rundll32 is looked for in the system directory and then in the Windows
                // directory; if it is in neither, the command is dropped.
                string sysDir = Environment.SystemDirectory;
                sysDir = Path.Combine(sysDir, "rundll32.exe");
                if(!FileExists(sysDir))
                {
                    sysDir = Path.Combine(Win32.GetWindowsDirectory(), "rundll32.exe");
                    if(!FileExists(sysDir))
                    {
                        CleanupExtensionItems();
                        return;
                    }
                }
                // On Vista and later, an empty uniquely named .lnk file is created first
                // (CREATE_NEW, FILE_ATTRIBUTE_NORMAL) and its path is passed to
                // appwiz.cpl,NewLinkHere. Earlier systems get the folder path with a trailing
                // backslash instead. The handle is closed at once because only the file's creation
                // matters.
                if(Win32.IsVistaOrHigher)
                {
                    string strNewShortcutName = sr[StringResourceManager.STR_NEW] + " " + sr[StringResourceManager.STR_SHORTCUT];
                    const string ext = ".lnk";
                    string fullPath = CreateUniqueFileName(clipString, strNewShortcutName, ext);
                    if(fullPath != String.Empty)
                    {
                        unsafe
                        {
                            IntPtr fHandle = Win32.CreateFile(fullPath, 0, 0, Win32.NULL, 1,
                                128, Win32.NULL);
                            if(fHandle != Win32.INVALID_HANDLE_VALUE)
                                Win32.CloseHandle(fHandle);
                        }
                        string args = "appwiz.cpl,NewLinkHere " + fullPath;
                        Win32.ShellExecute(Win32.NULL, "open", sysDir,
                            args, clipString, Win32.SW_NORMAL);
                    }
                }
                else
                {
                    if(!clipString.EndsWith(@"\"))
                        clipString += @"\";
                    string args = "appwiz.cpl,NewLinkHere " + clipString;
                    Win32.ShellExecute(Win32.NULL, "open", sysDir,
                        args, clipString, Win32.SW_NORMAL);
                }
            }
            // new items
            else if(iCmd >= MENUID_NEW_ITEMSTART && iCmd <= MENUID_NEW_ITEMEND)
            {
                // The offset from MENUID_NEW_ITEMSTART indexes shellNewItems, and the entry's type
                // picks one of four ways to make the file.
                int i2 = iCmd - MENUID_NEW_ITEMSTART;
                ShellNewItem item = (ShellNewItem)this.shellNewItems[i2];
                // Creates an empty file with a unique name. When no file pattern is set or the
                // name matches it, the file is added to the list and label editing starts on the
                // last item.
                if(item.type == ShellNewType.NullFile)
                {
                    string newName = sr[StringResourceManager.STR_NEW] + " " + item.extensionDesc;
                    string ext = item.extension;
                    string fullPath = CreateUniqueFileName(clipString, newName, ext);
                    if(fullPath != String.Empty)
                    {
                        unsafe
                        {
                            IntPtr fHandle = Win32.CreateFile(fullPath, 0, 0, Win32.NULL, 1,
                                128, Win32.NULL);
                            if(fHandle != Win32.INVALID_HANDLE_VALUE)
                                Win32.CloseHandle(fHandle);
                        }
                        if(!FilePatternSpecified || Win32.PathMatchSpec(fullPath, m_filePattern))
                        {
                            CreateNewItem(fullPath);
                            Win32.SetFocus(this.hWnd);
                            EditLabel(GetItemCount() - 1);
                        }
                    }
                }
                else if(item.type == ShellNewType.Template)
                {
                    string newName = sr[StringResourceManager.STR_NEW] + " " + item.extensionDesc;
                    string ext = item.extension;
                    string fullPath = CreateUniqueFileName(clipString, newName, ext);
                    // Copies the template to a unique name and goes on only if the copy succeeded
                    // and the file now exists.
                    if(fullPath != string.Empty
                        && Win32.CopyFile(item.templatePath, fullPath, false)
                        && File.Exists(fullPath))
                    {
                        if(!FilePatternSpecified || Win32.PathMatchSpec(fullPath, m_filePattern))
                        {
                            CreateNewItem(fullPath);
                            Win32.SetFocus(this.hWnd);
                            EditLabel(GetItemCount() - 1);
                        }
                    }

                }
                else if(item.type == ShellNewType.Command)
                {
                    // Every "%1" in the command's parameters is replaced with the folder path
                    // before the command is launched in that folder.
                    string exeParams = item.exeParams.Replace("%1", clipString);
                    Win32.ShellExecute(Win32.NULL, "open", item.exePath,
                        exeParams, clipString, Win32.SW_NORMAL);
                    SetTimer((IntPtr)10, 200);
                }
                else if(item.type == ShellNewType.Data)
                {
                    // Reads the registry "Data" value in two passes: the first, with no buffer,
                    // gets its size in bytes, and the second fills a buffer of exactly that size.
                    // Each failing step closes the key, frees the buffer if it exists and releases
                    // the handlers. Example: a 12-byte value yields a 12-byte buffer, and 12 bytes
                    // are written to the new file.
                    const int KEY_READ = 0x00020019;
                    IntPtr hkey = IntPtr.Zero;
                    if(Win32.RegOpenKeyEx(Win32.HKEY_CLASSES_ROOT,
                        item.regKeyNameShellNew, 0, KEY_READ,
                        ref hkey) != Win32.ERROR_SUCCESS)
                    {
                        // This early return also runs CleanupExtensionItems, like the other exits
                        // here.
                        CleanupExtensionItems();
                        return;
                    }
                    int type = 0, size = 0;
                    if(Win32.RegQueryValueEx(hkey, "Data", Win32.NULL, 
                        ref type, Win32.NULL, ref size) != Win32.ERROR_SUCCESS)
                    {
                        Win32.RegCloseKey(hkey);
                        CleanupExtensionItems();
                        return;
                    }
                    IntPtr nameString = Marshal.AllocCoTaskMem(size);
                    if(nameString == Win32.NULL)
                    {
                        Win32.RegCloseKey(hkey);
                        CleanupExtensionItems();
                        return;
                    }
                    unsafe
                    {
                        if(Win32.RegQueryValueEx(hkey, "Data", Win32.NULL, 
                            ref type, nameString, ref size) != Win32.ERROR_SUCCESS)
                        {
                            Win32.RegCloseKey(hkey);
                            Marshal.FreeCoTaskMem(nameString);
                            CleanupExtensionItems();
                            return;
                        }
                    }
                    Win32.RegCloseKey(hkey);
                    string newName = sr[StringResourceManager.STR_NEW] + " " + item.extensionDesc;
                    string ext = item.extension;
                    string fullPath = CreateUniqueFileName(clipString, newName, ext);
                    if(fullPath == string.Empty)
                    {
                        Marshal.FreeCoTaskMem(nameString);
                        CleanupExtensionItems();
                        return;
                    }
                    unsafe
                    {
                        // Opened for writing with CREATE_NEW, so an existing file of the same name
                        // makes this fail instead of overwriting it.
                        IntPtr fHandle = Win32.CreateFile(fullPath,
                            Win32.GENERIC_WRITE, 0, Win32.NULL, 1,
                            128, Win32.NULL);
                        if(fHandle == Win32.INVALID_HANDLE_VALUE)
                        {
                            Marshal.FreeCoTaskMem(nameString);
                            CleanupExtensionItems();
                            return;
                        }
                        int len = 0;
                        Win32.WriteFile(fHandle, nameString, size, ref len, Win32.NULL);
                        Win32.CloseHandle(fHandle);
                        Marshal.FreeCoTaskMem(nameString);
                        if(!FilePatternSpecified || Win32.PathMatchSpec(fullPath, m_filePattern))
                        {
                            CreateNewItem(fullPath);
                            Win32.SetFocus(this.hWnd);
                            EditLabel(GetItemCount() - 1);
                        }
                    }
                }
            }
            else if(iCmd == 3)//largeicons
            {
                // Ids 2 through 6 match the View submenu entries and the checkItems mapping above.
                SetViewStyle(ViewStyles.LargeIcon);
            }
            else if(iCmd == 4)//smallicons
            {
                SetViewStyle(ViewStyles.Smallicon);
            }
            else if(iCmd == 5)//list
            {
                SetViewStyle(ViewStyles.List);
            }
            else if(iCmd == 6)//details
            {
                SetViewStyle(ViewStyles.Report);
            }
            else if(iCmd == 2)//as Thumbnails
            {
                SetViewStyle(ViewStyles.Thumbnails);
            }
            else if(iCmd == 10)//Paste
            {
                ExeCmdForFolderInt(5);
            }
            else if(iCmd == 11)//Paste Shortcut
            {
                DoPasteShortcut();
            }
            else if(iCmd >= 100 && iCmd <= MENUID_ARRANGEICONS_END)
            {
                // The id minus 100 gives the column index, so 102 picks column 2. Choosing the
                // column already sorted on does nothing. A new one resets to ascending and records
                // the column name, then either rebuilds the view (needed so groups are recomputed)
                // or updates the header arrow and re-sorts.
                int newItemIndex = iCmd - 100;
                if(newItemIndex != this.hditem)
                {
                    this.hditem = newItemIndex;
                    this.lastSortedColumnName = (columns[this.hditem] as CustomColInfo).name;
                    this.des = false;
                    if(this.isGroupViewEnabled)
                    {
                        RefreshView();
                    }
                    else
                    {
                        UpdateHeaderImage();
        				Sort(true);
                    }
                }
            }
            else if(iCmd == MENUID_SHOWINGROUPS)
            {
                // Toggling goes through the EnableGroupView property rather than the field, so
                // whatever that setter does also runs.
                this.EnableGroupView = !this.isGroupViewEnabled;
            }
            else if(iCmd >= MENUID_EXTENSION_START && iCmd <= MENUID_EXTENSION_END)
            {
                try
                {
                    // Finds the owning handler with the same block walk as
                    // GetBackMenuCommandString. The verb is MAKEINTRESOURCE of the offset within
                    // that handler's block, since each handler numbers its commands from its own
                    // first id.
                    int startID = MENUID_EXTENSION_START;
                    foreach(CONTEXTMENUINFO ctxi in this.backMenuExtensions)
                    {
                        if(iCmd <= ctxi.lastCmdID)
                        {
                            int virtID = iCmd - startID;
                            CMINVOKECOMMANDINFO ici = new CMINVOKECOMMANDINFO();
                            ici.cbSize = sizeof(CMINVOKECOMMANDINFO);
                            ici.fMask = InvokeCommandMask.NONE;
                            ici.hwnd = this.hWnd;
                            ici.lpVerb = (IntPtr)Win32.MAKEINTRESOURCE(virtID);
                            ici.lpParameters = Win32.NULL;
                            ici.lpDirectory = Win32.NULL;
                            ici.nShow = Win32.SW_NORMAL;
                            ici.dwHotKey = 0;
                            ici.hIcon = Win32.NULL;
                            ctxi.ctxMenu.InvokeCommand((IntPtr)(&ici));
                            break;
                        }
                        startID = ctxi.lastCmdID+1;
                    }
                }
                catch {}
            }
            // Handlers are released only after dispatch, because invoking a handler command needs
            // the object still alive.
            CleanupExtensionItems();
        }
        void ResetToDesktopInt()
        {
            SetCurrentPIDL(IntPtr.Zero);
        }
        /// <summary>
        /// Shows the shell folder browser, and a cancel returns with nothing changed. The choice is
        /// compared with the desktop pidl (CSIDL 0) by length and bytes; if they match it is freed
        /// and replaced by zero. When set is true, startingfolder is replaced with a copy. The
        /// result goes to FillListView only when the window exists, and is freed here otherwise.
        /// </summary>
        internal void SelectCurrentFolderInt(bool set)
        {
            BROWSEINFO bi = new BROWSEINFO();
            bi.hwndOwner = this.hWnd;
            bi.lpszTitle = "Select a folder";
            bi.pidlRoot = Win32.NULL;
            bi.lpfn = Win32.NULL;
            bi.ulFlags = (int)BrowseInfoFlags.None;
            IntPtr lpifq = Win32.SHBrowseForFolder(ref bi);
            if(lpifq == Win32.NULL)
                return;
            IntPtr mydoc = IntPtr.Zero;
            IntPtr item = IntPtr.Zero;
            Win32.SHGetSpecialFolderLocation(this.hWnd, 0, ref item);
            if(Helper.TotalSize(lpifq) == Helper.TotalSize(item) &&
                Helper.CompareMemory(lpifq,
                item, Helper.TotalSize(item)))
            {
                this.lpMalloc.Free(lpifq);
                lpifq = Win32.NULL;
            }
            mydoc = lpifq;
            this.lpMalloc.Free(item);
            if(set)
            {
                this.lpMalloc.Free(this.startingfolder);
                this.startingfolder = Helper.ConcatPidls(Win32.NULL, mydoc);
            }
            if(Win32.IsWindow(this.hWnd) != 0)
            {
                FillListView(mydoc, true);
            }
            else
            {
                if(lpifq != IntPtr.Zero)
                    this.lpMalloc.Free(lpifq);
            }
        }
        /// <summary>
        /// Remembers the selection as copies of each selected item's pidl, taken before
        /// FillListView rebuilds the list from a copy of currentfolder. Each saved pidl that still
        /// maps to an item is selected again with state 2 (LVIS_SELECTED), and every copy is freed.
        /// </summary>
        unsafe void RefreshInt()
        {
            if(IsHandleCreated == false)
                return;
            int selCount = GetSelectedCount();

            IntPtr[] selPidls = null;
            if(selCount > 0)
            {
                int cnt = 0, iSelected;
                selPidls = new IntPtr[selCount];
                int lvitem;
                LVITEMDATA *lvid;
                lvitem = GetFirstSelectedItemPosition();
                // The position returned by GetNextSelectedItem becomes 0 after the last selected
                // item, which ends the loop.
                while(lvitem != 0)
                {
                    iSelected = GetNextSelectedItem(ref lvitem);
                    lvid = (LVITEMDATA *)GetItemData(iSelected);
                    if(lvid != null && lvid->lpi != IntPtr.Zero)
                    {
                        selPidls[cnt++] = Helper.CopyITEMID(this.lpMalloc, lvid->lpi);
                    }
                    else
                    {
                        // Items without data keep a null slot so the count stays aligned with
                        // selCount; null slots are skipped when restoring.
                        selPidls[cnt++] = Win32.NULL;
                    }
                }
            }
            IntPtr mypidl = Helper.ConcatPidls(Win32.NULL, this.currentfolder);
            FillListView(mypidl, false);
            for(int i=0; i<selCount; i++)
            {
                if(selPidls[i] != Win32.NULL)
                {
                    int item = GetitemFromPidl(selPidls[i]);
                    if(item != -1)
                    {
                        SetItemState(item, 2, 2);
                    }
                    this.lpMalloc.Free(selPidls[i]);
                }
            }
        }
        /// <summary>
        /// Splits currentfolder into its parent and its last id and shows the parent. It does
        /// nothing without a window handle or when currentfolder is zero.
        /// </summary>
        void GoUpInt()
        {
            if(IsHandleCreated == false)
                return;
            if(this.currentfolder == Win32.NULL)
                return;
            IntPtr parentpf = IntPtr.Zero;
            IntPtr entry = IntPtr.Zero;
            Helper.SplitItemID(ref parentpf, ref entry,
                this.currentfolder, this.lpMalloc);
            FillListView(parentpf, true);
        }
        /// <summary>
        /// The first time the handle is created, startingfolder is shown if set; later calls show
        /// currentfolder. If filling fails, it falls back to a zero pidl.
        /// </summary>
        internal void ShowList()
        {
            IntPtr mypidl = Win32.NULL;
            if(this.startingfolder != IntPtr.Zero && !handleCreatedOnce)
                mypidl = Helper.ConcatPidls(Win32.NULL, this.startingfolder);
            else
                mypidl = Helper.ConcatPidls(Win32.NULL, this.currentfolder);
            if(!FillListView(mypidl, true))
                FillListView(IntPtr.Zero, true);
            handleCreatedOnce = true;
        }

        /// <summary>
        /// Looks up the verb for a command in the item context menu held in lpcm, or in lpcm2 when
        /// that is set. Ids in that menu begin at 10, so id 15 is offset 5 to the handler. It tries
        /// the Unicode verb, then the ANSI verb, and returns an empty string when both fail.
        /// </summary>
        internal unsafe string GetCommandString(int cmdID)
        {
            byte* pstr = stackalloc byte[1000];
            string retVal = null;
            if(this.lpcm2 == null)
            {
                if(this.lpcm.GetCommandString((IntPtr)(cmdID - 10),
                    4, // UNICODE
                    IntPtr.Zero,
                    (IntPtr)pstr, 300) == Win32.NOERROR)
                {
                    retVal = Marshal.PtrToStringUni((IntPtr)pstr);
                }
                else if(this.lpcm.GetCommandString((IntPtr)(cmdID - 10),
                    0, // ANSI
                    IntPtr.Zero,
                    (IntPtr)pstr, 300) == Win32.NOERROR)
                {
                    retVal = Marshal.PtrToStringAnsi((IntPtr)pstr);
                }
                else
                {
                    retVal = string.Empty;
                }
            }
            else
            {
                if(this.lpcm2.GetCommandString((IntPtr)(cmdID - 10),
                    4, // UNICODE
                    IntPtr.Zero,
                    (IntPtr)pstr, 300) == Win32.NOERROR)
                {
                    retVal = Marshal.PtrToStringUni((IntPtr)pstr);
                }
                else if(this.lpcm2.GetCommandString((IntPtr)(cmdID - 10),
                    0, // ANSI
                    IntPtr.Zero,
                    (IntPtr)pstr, 300) == Win32.NOERROR)
                {
                    retVal = Marshal.PtrToStringAnsi((IntPtr)pstr);
                }
                else
                {
                    retVal = string.Empty;
                }
            }
            return retVal;
        }
    }
}
