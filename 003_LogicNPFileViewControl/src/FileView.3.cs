/*
 * Reads the registry values under a file type's ShellNew key and turns them into ShellNewItem
 * entries, builds thumbnail-sized bitmaps for list items, maps system image-list indexes into the
 * control's own small and large lists, and creates new files and folders with unique names.
 * ProbeShellNewKey reads the shared currExtension, currExtensionDesc and
 * currExtensionShellNewKeyPath fields, so those must be set before it runs, and it appends to
 * shellNewItems. Thumbnail loading tries an IShellItemImageFactory first and falls back to
 * LoadItemThumbnail, which uses IExtractImage and then the system icon. Every path draws onto a
 * thumbCX by thumbCY canvas through ThumbnailFromBitmap or ThumbnailFromIcon and adds the result
 * to imlThumb. fileTypeMap keeps one icon thumbnail per system icon index, so each file type's
 * icon is added to imlThumb only once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    internal partial class FileView : System.Windows.Forms.Control
    {
        /// <summary>
        /// Probes the NullFile, FileName, Command and Data values in that order, and the first one
        /// found decides the kind of item. At most one ShellNewItem is appended per call, and each
        /// kind returns without adding anything when its own check fails. All reads share one
        /// 1000-byte stack buffer.
        /// </summary>
        private unsafe void ProbeShellNewKey(IntPtr key /* HKEY */)
        {
            /* unsigned char */
            byte* buf = stackalloc byte[1000];
            // The length is passed in as the buffer capacity and RegQueryValueEx overwrites it
            // with the size of the data, which is why it is reset before every later query.
            int len = 1000;
            int type = 0;
            // A return value of zero means the value exists, so even a NullFile with empty data
            // counts.
            if (Win32.RegQueryValueEx(key, "NullFile", Win32.NULL, ref type, (IntPtr)buf, ref len) == 0)
            {
                // New item defined as NullFile

                if (type != 1 /* REG_SZ */)
                {
                    // A NullFile value of any other registry type is ignored, and the remaining
                    // values are not tried either, because they sit in the else branches.
                    return;
                }

                // A NullFile item carries only the extension and its description, because the new
                // file is created empty.
                ShellNewItem item = new ShellNewItem();
                item.extension = currExtension;
                item.type = ShellNewType.NullFile;
                if ((item.extensionDesc = GetFriendlyTypeName(currExtension)) == null)
                {
                    item.extensionDesc = currExtensionDesc;
                }
                shellNewItems.Add(item);
            }
            else
            {
                // This branch is reached only when NullFile is absent. FileName holds the name of
                // a template file whose contents are copied when the new file is made.
                len = 1000;
                if (Win32.RegQueryValueEx(key, "FileName", Win32.NULL, ref type, (IntPtr)buf, ref len) == 0)
                {
                    // New item defined as FileName

                    ShellNewItem item = new ShellNewItem();
                    // The buffer holds the returned string data, which is read here as a native
                    // null-terminated string.
                    string templatePath = Marshal.PtrToStringAuto((IntPtr)buf);
                    // A colon in the second character marks a drive-qualified path such as
                    // "D:\Templates\a.doc", which is checked and used as it is.
                    if (templatePath[1] == ':')
                    {
                        // absolute path - we're set
                        if (!FileExists(templatePath))
                        {
                            // A template that cannot be found means no menu item is added for this
                            // extension.
                            return;
                        }
                        item.templatePath = templatePath;
                    }
                    else
                    {
                        // relative path
                        byte[] temp = new byte[1000];
                        // The managed array is pinned so its address stays valid across the Win32
                        // string calls that build the candidate path inside it.
                        fixed (byte* ptemp = temp)
                        {
                            // The first candidate is the Windows directory followed by
                            // "\ShellNew\" and the registry file name.
                            Win32.GetWindowsDirectory((IntPtr)ptemp, Win32.MAX_PATH);
                            Win32.lstrcat((IntPtr)ptemp, "\\ShellNew\\");
                            Win32.lstrcat((IntPtr)ptemp, (IntPtr)buf);
                                if (!FileExists((IntPtr)ptemp))
                                {
                                    // The second candidate is templateDir with the file name
                                    // appended directly, so templateDir must already end with a
                                    // separator.
                                    Win32.lstrcpy((IntPtr)ptemp, templateDir);
                                    Win32.lstrcat((IntPtr)ptemp, (IntPtr)buf);
                                    if (!FileExists((IntPtr)ptemp))
                                    {
                                        return;
                                    }
                                }
                            // The template path is copied from whichever candidate was found,
                            // while the buffer is still pinned.
                            item.templatePath = Marshal.PtrToStringAuto((IntPtr)ptemp);
                        } //fixed
                    }
                    // Kind, extension and description are filled in only after the template has
                    // been resolved, so any early return above leaves nothing half-built.
                    item.type = ShellNewType.Template;
                    item.extension = currExtension;
                    if ((item.extensionDesc = GetFriendlyTypeName(currExtension)) == null)
                    {
                        item.extensionDesc = currExtensionDesc;
                    }
                    shellNewItems.Add(item);
                }
                else
                {
                    // Command is tried only when neither NullFile nor FileName exists.
                    len = 1000;
                    if (Win32.RegQueryValueEx(key, "Command", Win32.NULL, ref type, (IntPtr)buf, ref len) == 0)
                    {
                        // New item defined as Command

                        // We don't support commands associated with the .lnk file type
                        if (currExtension == ".lnk")
                        {
                            // A Command under .lnk produces no item, and the Data value is not
                            // checked for it.
                            return;
                        }

                        ShellNewItem item = new ShellNewItem();
                        item.type = ShellNewType.Command;
                        item.extension = currExtension;
                        if ((item.extensionDesc = GetFriendlyTypeName(currExtension)) == null)
                        {
                            item.extensionDesc = currExtensionDesc;
                        }

                        // The command line is split at its first space. For example,
                        // "%ProgramFiles%\tool.exe /new %1" gives exePath
                        // "%ProgramFiles%\tool.exe" and exeParams " /new %1", with the leading
                        // space kept.
                        string temp = Marshal.PtrToStringAuto((IntPtr)buf);

                        string exePath, exeParams;
                        int index = temp.IndexOf(' ');
                        if (index == -1)
                        {
                            exePath = temp;
                            exeParams = string.Empty;
                        }
                        else
                        {
                            exeParams = temp.Substring(index);
                            exePath = temp.Substring(0, index);
                        }
                        // The parameters must contain the "%1" placeholder, so a command without
                        // one, or a command with no space at all, adds no item.
                        if (exeParams.IndexOf("%1") == -1)
                        {
                            return;
                        }

                        len = 1000;
                        // Environment variables in the executable path are expanded into the
                        // shared buffer. The expanded path must exist, and that expanded form is
                        // what gets stored.
                        Win32.ExpandEnvironmentStrings(exePath, (IntPtr)buf, len);
                        if (!FileExists((IntPtr)buf))
                        {
                            return;
                        }
                        item.exePath = Marshal.PtrToStringAuto((IntPtr)buf);

                        len = 1000;
                        // The buffer is reused for the expanded parameters, which is safe because
                        // exePath was already copied out as a managed string.
                        Win32.ExpandEnvironmentStrings(exeParams, (IntPtr)buf, len);
                        item.exeParams = Marshal.PtrToStringAuto((IntPtr)buf);

                        shellNewItems.Add(item);
                    }
                    else
                    {
                        len = 1000;
                        // A null data pointer only tests whether Data exists. Its contents are not
                        // read here, and the item instead records the ShellNew key path so the
                        // data can be fetched later.
                        if (Win32.RegQueryValueEx(key, "Data", Win32.NULL, ref type, Win32.NULL, ref len) == 0)
                        {
                            // New item defined as Data
                            ShellNewItem item = new ShellNewItem();
                            item.extension = currExtension;
                            item.type = ShellNewType.Data;
                            if ((item.extensionDesc = GetFriendlyTypeName(currExtension)) == null)
                            {
                                item.extensionDesc = currExtensionDesc;
                            }
                            item.regKeyNameShellNew = currExtensionShellNewKeyPath;

                            shellNewItems.Add(item);
                        }
                    }
                }
            }
        }

        // Helper Methods

        private bool FileExists(string file)
        {
            // FindFirstFile matches directories as well as files, so this reports true for either.
            // Any handle it opens is closed again before returning.
            WIN32_FIND_DATA wfd = new WIN32_FIND_DATA();
            IntPtr hFind = Win32.FindFirstFile(file, ref wfd);
            if (hFind == Win32.INVALID_HANDLE_VALUE)
            {
                return false;
            }
            else
            {
                Win32.FindClose(hFind);
                return true;
            }
        }

        /// <summary>
        /// This overload does the same check for a path that already sits in a native,
        /// null-terminated buffer, which avoids converting it to a managed string first.
        /// </summary>
        private bool FileExists(IntPtr file)
        {
            WIN32_FIND_DATA wfd = new WIN32_FIND_DATA();
            IntPtr hFind = Win32.FindFirstFile(file, ref wfd);
            if (hFind == Win32.INVALID_HANDLE_VALUE)
            {
                return false;
            }
            else
            {
                Win32.FindClose(hFind);
                return true;
            }
        }

        /// <summary>
        /// Returns a full path in path that does not exist yet, or string.Empty after 50 failed
        /// tries. A trailing backslash is removed first so the joined path never gets a doubled
        /// separator.
        /// </summary>
        private string CreateUniqueFileName(string path, string baseName, string extension)
        {
            if (path.EndsWith("\\"))
            {
                path = path.Substring(0, path.Length - 1);
            }
            string file = path + "\\" + baseName + extension;
            if (FileExists(file))
            {
                // Numbering starts at 2, matching Explorer. For example, when "New Text
                // Document.txt" exists, i = 1 tries "New Text Document (2).txt", and the last try
                // is "(51)".
                for (int i = 1; i <= 50; i++)
                {
                    string s = path + "\\" + baseName + " (" + (i + 1).ToString() + ")" + extension;
                    if (!FileExists(s))
                    {
                        return s;
                    }
                }
                return string.Empty;
            }
            else
            {
                return file;
            }
        }

        /// <summary>
        /// Works like CreateUniqueFileName, and an existing file or directory with the same name
        /// makes a candidate be skipped.
        /// </summary>
        private string CreateUniqueFolderName(string path, string baseName)
        {
            string file = Path.Combine(path, baseName);
            if (FileExists(file))
            {
                for (int i = 1; i <= 50; i++)
                {
                    string s = Path.Combine(path, baseName + " (" + (i + 1).ToString() + ")");
                    if (!FileExists(s))
                    {
                        return s;
                    }
                }
                return string.Empty;
            }
            else
            {
                return file;
            }
        }

        /// <summary>
        /// Returns a thumbnail bitmap for an absolute item ID list, or IntPtr.Zero. It hands off to
        /// GetThumbnail(IntPtr) when no image factory can be created, and any exception is caught
        /// so the handle obtained so far is returned.
        /// </summary>
        private IntPtr GetThumbnailVista(IntPtr lpifq)
        {
            IntPtr hBmp = IntPtr.Zero;

            IShellItemImageFactory factory = null;

            try
            {
                IntPtr ptrShellItem = IntPtr.Zero;
                Win32.SHCreateItemFromIDList(lpifq, ref Win32.IID_IShellItemImageFactory, ref ptrShellItem);
                if (ptrShellItem != IntPtr.Zero)
                {
                    // The raw interface pointer is wrapped in a runtime-callable wrapper and then
                    // released once, leaving only the wrapper's own reference.
                    factory = Marshal.GetObjectForIUnknown(ptrShellItem) as IShellItemImageFactory;
                    System.Runtime.InteropServices.Marshal.Release(ptrShellItem);
                }
                if (factory == null)
                {
                    return this.GetThumbnail(lpifq);
                }
                SIZE size = new SIZE(thumbCX, thumbCY);
                // The caller owns the returned bitmap handle and has to delete it.
                factory.GetImage(size, 8, ref hBmp);
                Helper.ReleaseComObject(factory);
                factory = null;
            }
            catch
            {
            }
            return hBmp;
        }

        /// <summary>
        /// Uses Helper.ExtractFolder to get an IShellFolder and fill lpi from the absolute ID list,
        /// then delegates to the two-argument overload. The folder is released before returning,
        /// and IntPtr.Zero is returned when no folder is obtained.
        /// </summary>
        private IntPtr GetThumbnail(IntPtr lpifq)
        {
            IntPtr hBmp = IntPtr.Zero;
            IntPtr lpi = IntPtr.Zero;
            IShellFolder lpsf = Helper.ExtractFolder(ref lpi, lpifq);

            if (lpsf != null)
            {
                hBmp = GetThumbnail(lpsf, lpi);
                Helper.ReleaseComObject(lpsf);
                lpsf = null;
            }
            return hBmp;
        }

        /// <summary>
        /// Extracts the thumbnail bitmap of an item
        /// </summary>
        /// <param name="lpsf">reference to the item's IShellFolder interface</param>
        /// <param name="lpi">reference to the item's ShellFolder idlist</param>
        /// <returns>returns the thumbnail as a bitmap</returns>
        private unsafe IntPtr GetThumbnail(IShellFolder lpsf, IntPtr lpi)
        {
            // The item's IExtractImage is requested through GetUIObjectOf with a count of one, so
            // the address of lpi acts as a one-element array.
            IExtractImage pIExtract = null;
            IntPtr hBmp = IntPtr.Zero;

            IntPtr ptr = IntPtr.Zero;

            // pass the address of "lpi" to GetUIObjectOf()
            lpsf.GetUIObjectOf(hWnd, 1, &lpi, ref Win32.IID_IExtractImage, Win32.NULL, &ptr);

            // A null output pointer means the item offers no extractor, so no thumbnail is
            // available.
            if (ptr == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            object obj2 = Marshal.GetObjectForIUnknown(ptr);
            System.Runtime.InteropServices.Marshal.Release(ptr);
            pIExtract = obj2 as IExtractImage;
            if (pIExtract == null)
            {
               return Win32.NULL;
            }

            IntPtr ipBmp = Win32.NULL;
            // unsigned char
            byte* path = stackalloc byte[1000];
            SIZE rgSize = new SIZE(thumbCX, thumbCY);
            // unsigned int
            int rgFlagsTemp = 72;
            int priority = 0;
            // GetLocation tells the extractor the requested thumbCX by thumbCY size. Extract is
            // then called only on success or E_PENDING, and any other result returns IntPtr.Zero.
            int res = pIExtract.GetLocation((IntPtr)path, 260, ref priority, ref rgSize, 24, ref rgFlagsTemp);
            if (res == Win32.NOERROR || res == Win32.E_PENDING)
            {
                pIExtract.Extract(ref ipBmp);
            }

            if (pIExtract != null)
            {
                Helper.ReleaseComObject(pIExtract);
            }
            pIExtract = null;
            // The extractor is released before returning, and the caller owns the returned bitmap.
            return ipBmp;
        }

        /// <summary>
        /// Builds and inserts one list-view item for the child ID list lpi and takes ownership of
        /// it. lpi is freed on every early return and is otherwise stored in the new LVITEMDATA, so
        /// the caller must not free it.
        /// </summary>
        private unsafe void AddItemThumbView(IntPtr lpi)
        {
            /* unsigned char */
            fixed (byte* name = new byte[1000])
            {
                LVITEMEX item = new LVITEMEX();
                // These flags are the attributes being asked for, and GetAttributesOf replaces
                // them with the ones the item actually has.
                ItemAttributes lpifqAttribs =
                    ItemAttributes.Folder |
                    ItemAttributes.Link |
                    ItemAttributes.Share |
                    ItemAttributes.Readonly |
                    ItemAttributes.System |
                    ItemAttributes.FileSys |
                    ItemAttributes.FilesysAncestor |
                    ItemAttributes.Ghosted;

                // get all attribs
                currentlpsf.GetAttributesOf(1, (IntPtr)(&lpi), ref lpifqAttribs);

                // is it a folder?
                if (IsFolder(lpifqAttribs))
                {
                    // Skip folders
                    if (!m_sf)
                    {
                        // Folders are listed only when m_sf is set.
                        lpMalloc.Free(lpi);
                        return;
                    }
                }
                else if (dofiltering)
                {
                    // A non-folder is dropped whenever dofiltering is set.
                    lpMalloc.Free(lpi);
                    return;
                }

                // Skip non filesystem folders and files
                if (!m_ssf &&
                    ((lpifqAttribs & ItemAttributes.FileSys) == 0 &&
                        (lpifqAttribs & ItemAttributes.FilesysAncestor) == 0)
                    )
                {
                    // Items that are neither file-system objects nor file-system ancestors are
                    // dropped unless m_ssf is set.
                    lpMalloc.Free(lpi);
                    return;
                }

                // create a new item
                LVITEMDATA* pItemData = (LVITEMDATA*)LVITEMDATA.Create(lpi);

                // store the attributes
                (*pItemData).ulAttribs = (int)lpifqAttribs;

                // The display name is written into the pinned 1000-byte buffer, which stays valid
                // until InsertItem has copied the text.
                Helper.GetName(currentlpsf, lpi, DisplayNameFlags.InFolder, (IntPtr)name, lpMalloc);

                item.pszText = (IntPtr)name;
                item.cchTextMax = Win32.MAX_PATH;
                item.mask = 7;
                // The index equals the current count, so the item is appended at the end of the
                // list.
                item.iItem = GetItemCount();
                item.iSubItem = 0;
                // The item is inserted with an image index of -1 and gets no image here.
                item.iImage = -1;
                item.lParam = (IntPtr)pItemData;

                // group view code
                if (isGroupViewEnabled)
                {
                    item.mask |= 256;
                    // The upper-cased first character of the display name is stored in
                    // currentItemFirstChar before GroupFromItem is called.
                    currentItemFirstChar = Marshal.PtrToStringAuto(item.pszText)[0];
                    currentItemFirstChar = System.Char.ToUpper(currentItemFirstChar);
                    item.iGroupId = GroupFromItem(lpi);
                }

                item.mask |= 8;
                // clear out the state
                item.stateMask = 0;
                item.state = 0;
                int iIndex = 0;
                // get the overlay
                if (overlay != null)
                {
                    // An overlay provider, when present, takes priority over the Link and Share
                    // attributes. Its system overlay index is mapped to this control's index,
                    // moved into the state bits by INDEXTOOVERLAYMASK, and the matching mask bits
                    // are set so the list view applies it.
                    if (overlay.GetOverlayIndex(lpi, out iIndex) == Win32.S_OK)
                    {
                        iIndex = RealOverlayIndexFromSysIndex(iIndex);
                        item.state |= Win32.INDEXTOOVERLAYMASK(iIndex);
                        item.stateMask |= 3840;
                    }
                }
                else if ((lpifqAttribs & ItemAttributes.Link) != 0)
                {
                    // With no overlay provider, links and shared items get fixed system overlay
                    // indexes, mapped the same way. A link that is also shared shows only the link
                    // overlay.
                    iIndex = RealOverlayIndexFromSysIndex(0x64);
                    item.state |= Win32.INDEXTOOVERLAYMASK(iIndex);
                    item.stateMask |= 3840;
                }
                else if ((lpifqAttribs & ItemAttributes.Share) != 0)
                {
                    iIndex = RealOverlayIndexFromSysIndex(101);
                    item.state |= Win32.INDEXTOOVERLAYMASK(iIndex);
                    item.stateMask |= 3840;
                }

                // Ghosted items, such as hidden ones, get an extra state bit so they are drawn in
                // the ghosted style.
                if ((lpifqAttribs & ItemAttributes.Ghosted) != 0)
                {
                    item.state |= 4;
                    item.stateMask |= 4;
                }

                // When m_scb is set, every new item starts with state image 1 in the state image
                // mask.
                if (m_scb)
                {
                    item.state |= Win32.INDEXTOSTATEIMAGEMASK(1);
                    item.stateMask |= 61440;
                }

                // insert the new item
                cnt = InsertItem(ref item);

                // fire the item added event
                FireAfterItemAddInt(cnt);
            }
        }

        /// <summary>
        /// Draws hBmp centred on a new thumbCX by thumbCY bitmap filled with the list background,
        /// and returns that new bitmap, which the caller must delete. hBmp itself is not deleted
        /// here.
        /// </summary>
        private unsafe IntPtr ThumbnailFromBitmap(IntPtr hBmp, bool doAlphaBlend)
        {
            BITMAPINFO bmi = new BITMAPINFO();
            // This first GetDIBits call passes no bit buffer and zero scan lines, so it fills in
            // only the header fields (width, height, bit count, compression) that the code below
            // tests.
            bmi.bmiHeader.biSize = (uint)Marshal.SizeOf(typeof(BITMAPINFO));

            bool alpha = false;
            bool pAlpha32 = false;
            uint* pAlpha32Bits = null;

            IntPtr hWndScreen = Win32.GetWindowDC(Win32.NULL);
            Win32.GetDIBits(hWndScreen, hBmp, 0, 0, Win32.NULL, ref bmi, 0);
            // xp is true when SHCreateItemFromIDListFP is zero. In that case a 32-bit BI_BITFIELDS
            // bitmap has its pixels rewritten with a fully opaque alpha byte before drawing.
            bool xp = (SHCreateItemFromIDListFP == IntPtr.Zero);
            if (xp && bmi.bmiHeader.biBitCount == 32 && bmi.bmiHeader.biCompression == Win32.BI_BITFIELDS)
            {
                pAlpha32 = true;
                bmi.bmiHeader.biCompression = Win32.BI_RGB;
                // The buffer is sized as width times height times bytes per pixel. For example, 96
                // x 96 at 32 bits is 36864 bytes, which is 9216 pixels after dividing by 4.
                int num = bmi.bmiHeader.biWidth * bmi.bmiHeader.biHeight * (bmi.bmiHeader.biBitCount / 8);
                pAlpha32Bits = (uint*)Marshal.AllocHGlobal(num);
                Win32.GetDIBits(hWndScreen, hBmp, 0, (uint)bmi.bmiHeader.biHeight, (IntPtr)pAlpha32Bits, ref bmi, Win32.DIB_RGB_COLORS);
                num = num / 4;
                for (int px = 0; px < num; px++)
                {
                    uint* pAlpha = pAlpha32Bits + px;
                    *pAlpha = *pAlpha | 0xff000000;
                }
            }
            else if (doAlphaBlend)
            {
                // check if we need to alpha blend
                uint* pBits = null;
                // For a 32-bit bitmap, alpha blending is used only if at least one pixel has a
                // nonzero alpha byte. All-zero alpha would make AlphaBlend draw nothing visible.
                // The buffer is used only for this test and is freed at once.
                if (bmi.bmiHeader.biBitCount == 32)
                {
                    bmi.bmiHeader.biCompression = Win32.BI_RGB;
                    int num = bmi.bmiHeader.biWidth * bmi.bmiHeader.biHeight * (bmi.bmiHeader.biBitCount / 8);
                    pBits = (uint*)Marshal.AllocHGlobal(num);
                    Win32.GetDIBits(hWndScreen, hBmp, 0, (uint)bmi.bmiHeader.biHeight, (IntPtr)pBits, ref bmi, Win32.DIB_RGB_COLORS);
                    num = num / 4;
                    for (int px = 0; px < num; px++)
                    {
                        if ((pBits[px] & 0xff000000) != 0)
                        {
                            alpha = true;
                            break;
                        }
                    }

                    if ((nuint)(nint)pBits != 0)
                    {
                        Marshal.FreeHGlobal((IntPtr)pBits);
                    }
                }
            }

            // create a new thumbnail to copy bitmap into
            IntPtr hBmpThumb = Win32.CreateCompatibleBitmap(hWndScreen, thumbCX, thumbCY);
            IntPtr hDCThumb = Win32.CreateCompatibleDC(hWndScreen);
            IntPtr hOldBmp = Win32.SelectObject(hDCThumb, hBmpThumb);
            Win32.SetMapMode(hDCThumb, 1);

            // fill the background with the listview background color
            Helper.FillSolidRect(hDCThumb, 0, 0, thumbCX, thumbCY, GetBkColor());

            // copy bitmap bits to thumbnail
            IntPtr hDCBmp = Win32.CreateCompatibleDC(hWndScreen);
            Win32.SelectObject(hDCBmp, hBmp);
            BITMAP infoBmp = new BITMAP();
            Win32.GetObject(hBmp, infoBmp.Size, ref infoBmp);
            // Centring offsets are half the size difference. A 96-wide thumbnail and an 80-wide
            // bitmap give PosX 8, and a bitmap larger than the thumbnail gets a negative offset
            // and is cropped evenly on both sides.
            int PosX = (thumbCX - infoBmp.bmWidth) / 2;
            int py = (thumbCY - infoBmp.bmHeight) / 2;

            if (pAlpha32)
            {
                // The opaque copy is drawn straight from the rewritten pixel buffer rather than
                // from hDCBmp, and the buffer is freed right after.
                Win32.SetDIBitsToDevice(hDCThumb, PosX, py, (uint)bmi.bmiHeader.biWidth, (uint)bmi.bmiHeader.biHeight,
                    0, 0, 0, (uint)bmi.bmiHeader.biHeight, (IntPtr)pAlpha32Bits, ref bmi, Win32.DIB_RGB_COLORS);

                Marshal.FreeHGlobal((IntPtr)pAlpha32Bits);
            }
            else
            {
                BLENDFUNCTION blend = new BLENDFUNCTION();
                blend.SourceConstantAlpha = 255; // 255 == opaque
                blend.AlphaFormat = Win32.AC_SRC_ALPHA;

                bool useBitBlt = true;
                if (doAlphaBlend && alpha)
                {
                    // AlphaBlend returns zero on failure, and then the BitBlt below copies the
                    // bitmap unblended.
                    if (Win32.AlphaBlend(hDCThumb, PosX, py, infoBmp.bmWidth, infoBmp.bmHeight, hDCBmp, 0, 0, infoBmp.bmWidth, infoBmp.bmHeight, blend) != 0)
                    {
                        useBitBlt = false;
                    }
                }
                if (useBitBlt)
                {
                    Win32.BitBlt(hDCThumb, PosX, py, infoBmp.bmWidth, infoBmp.bmHeight, hDCBmp, 0, 0, Win32.SRCCOPY);
                }

            }

            // if we are not using comctl v6 or the selected item has no border then border it ourselves
            if (!IS_COMCTL6 || !selectedItemHasBorder)
            {
                // The frame is drawn here only when the control does not rely on the common
                // controls border for the selected item.
                IntPtr hPen = Win32.CreateSolidBrush(Win32.GetSysColor(15));
                RECT rect = new RECT(0, 0, thumbCX, thumbCY);
                Win32.FrameRect(hDCThumb, ref rect, hPen);
                Win32.DeleteObject(hPen);
            }

            // Clean up and exit
            Win32.SelectObject(hDCThumb, hOldBmp);
            Win32.DeleteDC(hDCThumb);
            Win32.DeleteDC(hDCBmp);
            Win32.ReleaseDC(Win32.NULL, hWndScreen);

            // return thumbnail bitmap
            return hBmpThumb;
        }

        /// <summary>
        /// Get the Thumbnail Image Vista For Item
        /// </summary>
        /// <param name="item">item index</param>
        /// <param name="extractThumbnail">whether to extract the thumbnail</param>
        /// <param name="hBmp">thumbnail already extracted, if any</param>
        /// <returns>index of the image in the thumbnail image list</returns>
        private unsafe int LoadItemThumbnailVista(int item, bool extractThumbnail, IntPtr hBmp)
        {
            // Returns an index into imlThumb, or 0 for custom items. Bitmaps are deleted right
            // after ImageList_Add because the image list keeps its own copy.
            int Image = -1;

            // cast to LVITEMDATA
            LVITEMDATA* pItemData;

            // A bitmap passed in by the caller is used first, and the shell is not asked again
            // when it goes in.
            if (hBmp != IntPtr.Zero)
            {
                // convert to 32 bit ARGB bitmap
                IntPtr hBmpThumb = ThumbnailFromBitmap(hBmp, true);
                Win32.DeleteObject(hBmp);
                hBmp = IntPtr.Zero;

                // then add it to the imagelist
                Image = Win32.ImageList_Add(imlThumb, hBmpThumb, Win32.NULL);
                Win32.DeleteObject(hBmpThumb);

                if (Image != -1)
                {
                    return Image;
                }
            }

            // get the data
            pItemData = (LVITEMDATA*)GetItemData(item);

            // Is it a custom item?
            if (IS_CUSTOM(pItemData))
            {
                // Custom items always get image 0.
                return 0;
            }

            SIZE size = new SIZE(thumbCX, thumbCY);

            IShellItemImageFactory factory = null;

            // get the absolute pidl of the item
            IntPtr ptrID = Helper.ConcatPidls(currentfolder, (*pItemData).lpi);

            try
            {
                IntPtr ptrShellItem = IntPtr.Zero;
                Win32.SHCreateItemFromIDList(ptrID, ref Win32.IID_IShellItemImageFactory, ref ptrShellItem);
                if (ptrShellItem != IntPtr.Zero)
                {
                    factory = Marshal.GetObjectForIUnknown(ptrShellItem) as IShellItemImageFactory;
                    Marshal.Release(ptrShellItem);
                }

                // fall back to the shell folder thumbnail
                if (factory == null)
                {
                    // Without an image factory the older IShellFolder and IExtractImage path is
                    // used. The same arguments are passed on, so extraction still follows
                    // extractThumbnail.
                    return LoadItemThumbnail(item, extractThumbnail, hBmp);
                }

                // A new image is requested only when the caller asked for extraction and supplied
                // no bitmap.
                if (extractThumbnail && hBmp == IntPtr.Zero)
                {
                    factory.GetImage(size, 8, ref hBmp);
                }

                if (hBmp != IntPtr.Zero)
                {
                    // convert to 32 bit ARGB bitmap
                    IntPtr hBmpThumb = ThumbnailFromBitmap(hBmp, true);
                    Win32.DeleteObject(hBmp);
                    hBmp = IntPtr.Zero;

                    // then add it to the imagelist
                    Image = Win32.ImageList_Add(imlThumb, hBmpThumb, Win32.NULL);
                    Win32.DeleteObject(hBmpThumb);

                    if (Image != -1)
                    {
                        return Image;
                    }
                }

                // attempt to get the file type icon
                SHFILEINFO info = new SHFILEINFO();
                // The system icon index of the item's type is the key to fileTypeMap. For example,
                // all items sharing icon 3 reuse the first imlThumb entry made for 3.
                Win32.SHGetFileInfo(ptrID, 0, ref info, SHFILEINFO.Size, SHGFI_what.SHGFI_PIDL | SHGFI_what.SHGFI_SYSICONINDEX);

                // check if we've already added this file type icon and use it
                if (fileTypeMap.ContainsKey(info.iIcon))
                {
                    Image = (int)fileTypeMap[info.iIcon];
                }
                else
                {
                    // On a cache miss the factory is asked for an image with different flags than
                    // the thumbnail request above. If it yields nothing, the older path is tried,
                    // and the result is cached under the icon index.
                    factory.GetImage(size, 4, ref hBmp);
                    if (hBmp == Win32.NULL)
                    {
                        return LoadItemThumbnail(item, extractThumbnail, hBmp);
                    }

                    // convert to 32 bit ARGB bitmap
                    IntPtr icon = ThumbnailFromBitmap(hBmp, true);
                    Win32.DeleteObject(hBmp);

                    // add it to the imagelist
                    Image = Win32.ImageList_Add(imlThumb, icon, Win32.NULL);

                    // add it to our cache
                    fileTypeMap[info.iIcon] = Image;

                    // no longer need some GDI objects
                    Win32.DeleteObject(icon);
                }

            }
            finally
            {
                // The factory is released on every exit path, including exceptions, which still
                // propagate to the caller.
                if (factory != null)
                {
                    Helper.ReleaseComObject(factory);
                    factory = null;
                }
                Marshal.FreeCoTaskMem(ptrID);
            }

            return Image;
        }

        /// <summary>
        /// Load Cached Thumbnail from Item Index
        /// </summary>
        /// <param name="item">item index</param>
        /// <param name="extractThumbnail">whether to extract the thumbnail</param>
        /// <param name="hBmp">thumbnail already extracted, if any</param>
        /// <returns>index of the image in the thumbnail image list</returns>
        private unsafe int LoadItemThumbnail(int item, bool extractThumbnail, IntPtr hBmp)
        {
            // cast to Item
            LVITEMDATA* pItemData;

            // get the data
            pItemData = (LVITEMDATA*)GetItemData(item);

            if (IS_CUSTOM(pItemData))
            {
                return 0;
            }

            // Image starts at 0, so a failed icon path still yields index 0 rather than -1.
            int Image = 0;

            // extract thumbnail first
            if (extractThumbnail && hBmp == IntPtr.Zero)
            {
                // This path uses the current folder's IShellFolder with the item's relative ID
                // list.
                hBmp = GetThumbnail(currentlpsf, (*pItemData).lpi);
            }

            // if we got a thumbnail then proceed
            if (hBmp != IntPtr.Zero)
            {
                // Gets the width and height of a bitmap
                BITMAP info = new BITMAP();
                // GetObject returning nonzero confirms the handle is a readable bitmap before it
                // is converted. Alpha blending is off on this path.
                if (Win32.GetObject(hBmp, info.Size, ref info) != 0)
                {
                    // convert to 32 bit ARGB bitmap
                    IntPtr hBmpThumb = ThumbnailFromBitmap(hBmp, false);
                    Win32.DeleteObject(hBmp);

                    // then add it to the imagelist
                    Image = Win32.ImageList_Add(imlThumb, hBmpThumb, Win32.NULL);
                    Win32.DeleteObject(hBmpThumb);

                    // If ImageList_Add fails, the method continues to the icon fallback rather
                    // than returning -1.
                    if (Image != -1)
                    {
                        return Image;
                    }
                }
            }

            // extract the item's icon rather then the default thumbnail icon
            // because the item is not a picture or is not compatible with the current codecs installed

            IntPtr ptrID = Helper.ConcatPidls(currentfolder, (*pItemData).lpi);

            SHFILEINFO sinfo = new SHFILEINFO();
            Win32.SHGetFileInfo(ptrID, 0, ref sinfo, SHFILEINFO.Size, SHGFI_what.SHGFI_PIDL | SHGFI_what.SHGFI_SYSICONINDEX);
            // The absolute ID list is needed only for SHGetFileInfo and is freed immediately
            // after.
            Marshal.FreeCoTaskMem(ptrID);
            if (fileTypeMap.ContainsKey(sinfo.iIcon))
            {
                Image = (int)fileTypeMap[sinfo.iIcon];
            }
            else
            {
                // The icon is taken from the extra-large system list and drawn onto a thumbnail,
                // and its imlThumb index is cached per system icon index. Both the icon and the
                // drawn bitmap are released after ImageList_Add has copied them.
                IntPtr icon = Win32.ImageList_ExtractIcon(IntPtr.Zero, hImgExtraLargeSys, sinfo.iIcon);
                IntPtr thumb = ThumbnailFromIcon(icon);
                Image = Win32.ImageList_Add(imlThumb, thumb, Win32.NULL);
                fileTypeMap[sinfo.iIcon] = Image;
                Win32.DestroyIcon(icon);
                Win32.DeleteObject(thumb);
            }
            return Image;
        }

        /// <summary>
        /// Sets the image lists of the view
        /// </summary>
        private void LoadImageLists()
        {
            // only add thumbnail icon imagelist
            if (m_style == 4)
            {
                SetImageList(imlThumb, Win32.LVSIL_NORMAL);
            }
            else // add small and large icon imagelists
            {
                SetImageList(imlSmall, Win32.LVSIL_SMALL);
                SetImageList(imlLarge, Win32.LVSIL_NORMAL);
            }
        }

        /// <summary>
        /// Draws an icon centred on a new thumbCX by thumbCY bitmap with the list background and an
        /// optional frame, and returns the bitmap for the caller to delete. The icon is not
        /// destroyed here.
        /// </summary>
        internal IntPtr ThumbnailFromIcon(IntPtr icon)
        {
            IntPtr hWndScreen = Win32.GetWindowDC(Win32.NULL);
            IntPtr hBmp = IntPtr.Zero;
            hBmp = Win32.CreateCompatibleBitmap(hWndScreen, thumbCX, thumbCY);
            IntPtr hDC = Win32.CreateCompatibleDC(hWndScreen);
            IntPtr hOldBmp = Win32.SelectObject(hDC, hBmp);

            Win32.SetMapMode(hDC, Win32.MM_TEXT);

            // fill the background with the listview background color
            Helper.FillSolidRect(hDC, 0, 0, thumbCX, thumbCY, GetBkColor());

            // if were not using comctl v 6, or the item is not selected, then add the shaddow border anyway
            if ((!IS_COMCTL6) || (!selectedItemHasBorder))
            {
                // mimic the comctl v6 border by drawing it ourselves
                IntPtr hPen = Win32.CreateSolidBrush(Win32.GetSysColor(15));
                RECT rect = new RECT(0, 0, thumbCX, thumbCY);
                Win32.FrameRect(hDC, ref rect, hPen);
                Win32.DeleteObject(hPen);
            }

            int cxicon = 0, cyicon = 0;
            // The centring uses the extra-large system list's icon size, so the icon passed in is
            // expected to come from that list.
            Win32.ImageList_GetIconSize(hImgExtraLargeSys, ref cxicon, ref cyicon);

            // center the icon
            int PosX = (thumbCX - cxicon) / 2;
            // With a 96 x 96 thumbnail and a 48 x 48 icon, the icon is drawn at 24, 24.
            int PosY = (thumbCY - cyicon) / 2;

            // Zero width and height make DrawIconEx use the icon's own size, so the icon is not
            // stretched.
            Win32.DrawIconEx(hDC, PosX, PosY, icon, 0, 0, 0, IntPtr.Zero, Win32.DI_NORMAL);

            // clean up
            Win32.SelectObject(hDC, hOldBmp);
            Win32.DeleteDC(hDC);
            Win32.ReleaseDC(Win32.NULL, hWndScreen);
            return hBmp;
        }

        /// <summary>
        /// Maps a system image list index to the index of the icon in our own image list
        /// </summary>
        /// <param name="index">system image list index</param>
        /// <returns>index in our own image list</returns>
        internal int RealIndexFromSysIndex(int index)
        {
            object cached;
            IntPtr hIcon = IntPtr.Zero;

            int real_index;
            // m_style 0 fills the large list and every other style fills the small list.
            if (m_style == 0)
            {
                // The index maps are indexed by the system index. A non-null entry means the icon
                // was already copied into this control's own image list.
                cached = iconIndexMapLarge[index];
                // we have this icon registered

                if (cached != null)
                {
                    return (int)cached;
                }
                // On a miss the icon is copied from the system list, added to the control's list,
                // and destroyed, since ImageList_AddIcon keeps its own copy. For example, system
                // index 37 added at position 5 stores 37 → 5, and later calls return 5 directly.
                hIcon = Win32.ImageList_GetIcon(hImgLargeSys, index, 0);

                // add this new icon to our mapped imagelist
                real_index = Win32.ImageList_AddIcon(imlLarge, hIcon);
                Win32.DestroyIcon(hIcon);
                iconIndexMapLarge[index] = real_index;
            }
            else
            {
                cached = iconIndexMapSmall[index];
                // we have this icon registered
                if (cached != null)
                {
                    return (int)cached;
                }
                hIcon = Win32.ImageList_GetIcon(hImgSmallSys, index, 0);
                // add this new icon to our mapped imagelist
                real_index = Win32.ImageList_AddIcon(imlSmall, hIcon);
                Win32.DestroyIcon(hIcon);
                iconIndexMapSmall[index] = real_index;
            }
            // return the real index of the image
            return real_index;
        }

        /// <summary>
        /// Creates an empty file in the current folder and adds it to the view when it matches the
        /// file pattern. It returns true once the file has been created, even if the file is not
        /// shown.
        /// </summary>
        private bool CreateNewFileFromExtention(string extension, bool editNow)
        {
            string path = GetCurrentPath();
            if (path == string.Empty)
            {
                return false;
            }
            string f;
            // A leading dot means a type extension. The name is "New " plus the type's display
            // name, such as "New Text Document.txt", made unique with "(2)" and onward. Any other
            // argument is used as the whole file name without a uniqueness check.
            if (extension[0] == '.')
            {
                SHFILEINFO info = new SHFILEINFO();
                Win32.SHGetFileInfo(extension, Win32.FILE_ATTRIBUTE_NORMAL, ref info, SHFILEINFO.Size, SHGFI_what.SHGFI_USEFILEATTRIBUTES | SHGFI_what.SHGFI_TYPENAME);
                string baseName = "New ";
                baseName += info.szTypeName;
                string ext = extension;

                f = CreateUniqueFileName(path, baseName, ext);
            }
            else
            {
                f = Path.Combine(path, extension); 
            }
            // string.Empty from CreateUniqueFileName means all 51 names were taken.
            if (f == string.Empty)
            {
                return false;
            }
            // CREATE_NEW makes creation fail when the file already exists, so an existing file is
            // never overwritten and the method returns false.
            IntPtr hFile = Win32.CreateFile(f, 0, 0, Win32.NULL, Win32.CREATE_NEW, Win32.FILE_ATTRIBUTE_NORMAL, Win32.NULL);
            if (hFile == Win32.INVALID_HANDLE_VALUE)
            {
                return false;
            }
            Win32.CloseHandle(hFile);
            if ((!FilePatternSpecified) || Win32.PathMatchSpec(f, m_filePattern))
            {
                CreateNewItem(f);
                if (editNow)
                {
                    Win32.SetFocus(hWnd);
                    // Label editing is started on the last item, which relies on CreateNewItem
                    // appending the new file at the end of the list.
                    EditLabel(GetItemCount() - 1);
                }
            }
            return true;
        }
    }
}
