/*
 * Builds the square images a shell file list shows for its items and caches their image-list
 * positions. Each picture (a thumbnail, an image from a shell factory object, or a system icon) is
 * drawn centred on a client-sized bitmap filled with the background colour, then added to the
 * image list held in desktopFolder. folderTable maps system icon indices to those image-list
 * indices, so each shell icon is rendered once. GetIconIndex tries a caller bitmap, then the shell
 * factory, and hands off to GetIconIndexFallback, which ends with GetFolderPidl drawing an
 * extracted icon. GetImageIndex copies icons between image-list pairs chosen by LayoutMode, and
 * TrySelectPath creates a new file in the current folder and navigates to it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Application;

namespace LogicNP.FileViewControl
{
    public partial class FileView : System.Windows.Forms.Control
    {
        /// <summary>
        /// Returns a new clientWidth by clientHeight bitmap with hBitmap centred on the background
        /// colour; the caller must delete it, and hBitmap itself is left for the caller to free.
        /// </summary>
        private unsafe IntPtr GetAbsolutePidl(IntPtr hBitmap, bool bCheckAlpha)
        {
            // The screen DC serves as the reference for every compatible DC and bitmap made below
            // and is released at the end.
            IntPtr ipScreenDC = NativeMethods.GetDC(NativeMethods.NullHandle);

            VersionedItem bmpInfo = new VersionedItem();
            // The header size must be set before GetDIBits so the call knows which header layout
            // to fill; with zero scan lines and no buffer it only reports width, height, bit depth
            // and compression.
            bmpInfo.Details.Size = (uint)Marshal.SizeOf(bmpInfo);
            NativeMethods.GetDIBits(ipScreenDC, hBitmap, 0, 0, NativeMethods.NullHandle, ref bmpInfo, 0);

            bool bHasTransparentPixels = false;
            bool bForceOpaque = false;
            uint* ipBitMapData = null;
            int iArraySize;

            // A 32-bit bitfield bitmap, while defaultHandle2 is unset, has its pixels read out and
            // its alpha bytes forced to full, so it is later copied opaque rather than blended.
            if (defaultHandle2 == IntPtr.Zero && bmpInfo.Details.BitCount == 32 && bmpInfo.Details.Compression == 3u)
            {
                bForceOpaque = true;

                // Reading as compression 0 returns plain 32-bit pixels into the buffer, which is
                // width times height times 4 bytes: for 48 by 48, 9216 bytes.
                bmpInfo.Details.Compression = 0;
                iArraySize = bmpInfo.Details.Width * bmpInfo.Details.Height * (bmpInfo.Details.BitCount / 8);
                ipBitMapData = (uint*)Marshal.AllocHGlobal(iArraySize).ToPointer();
                NativeMethods.GetDIBits(ipScreenDC, hBitmap, 0, (uint)bmpInfo.Details.Height, (IntPtr)ipBitMapData, ref bmpInfo, 0);

                // Bytes become a pixel count (9216 / 4 = 2304), so the loop walks one uint per
                // pixel.
                iArraySize /= 4;
                for (int i = 0; i < iArraySize; i++)
                {
                    uint* iRGB = ipBitMapData + i;
                    *iRGB = *iRGB | 0xFF000000;
                }
            }
            else if (bCheckAlpha)
            {
                //See if the bitmap is truely transparent (has alpha channel)
                if (bmpInfo.Details.BitCount == 32)
                {
                    // Alpha check: the bitmap is treated as carrying alpha if any pixel's top byte
                    // is nonzero, and the scan stops at the first such pixel.
                    bmpInfo.Details.Compression = 0;
                    iArraySize = bmpInfo.Details.Width * bmpInfo.Details.Height * (bmpInfo.Details.BitCount / 8);
                    uint* ipTestData = (uint*)Marshal.AllocHGlobal(iArraySize).ToPointer();
                    NativeMethods.GetDIBits(ipScreenDC, hBitmap, 0, (uint)bmpInfo.Details.Height, (IntPtr)ipTestData, ref bmpInfo, 0);

                    iArraySize /= 4;
                    for (int i = 0; i < iArraySize; i++)
                    {
                        if ((ipTestData[i] & 0xFF000000) != 0)
                        {
                            bHasTransparentPixels = true;
                            break;
                        }
                    }
                    // The test buffer is only needed for this scan, so it is freed here rather
                    // than at the end.
                    if (ipTestData != null)
                    {
                        Marshal.FreeHGlobal((IntPtr)ipTestData);
                    }
                }
            }

            // The canvas uses the control's client size, so every image added to the list has the
            // same dimensions.
            IntPtr hNewBitmap = NativeMethods.CreateCompatibleBitmap(ipScreenDC, clientWidth, clientHeight);
            IntPtr hMemoryDC = NativeMethods.CreateCompatibleDC(ipScreenDC);
            IntPtr hOldBitmap = NativeMethods.SelectObject(hMemoryDC, hNewBitmap);
            // Mode 1 is set before filling and drawing on the memory DC.
            NativeMethods.SetBkMode(hMemoryDC, 1);
            ShellHelper.FillBackground(hMemoryDC, 0, 0, clientWidth, clientHeight, GetBackgroundColor());

            // The source bitmap is selected into its own DC so BitBlt and AlphaBlend can read from
            // it.
            IntPtr imageDC = NativeMethods.CreateCompatibleDC(ipScreenDC);
            NativeMethods.SelectObject(imageDC, hBitmap);

            BitmapInfoHeader bmp = new BitmapInfoHeader();
            NativeMethods.GetObject(hBitmap, bmp.SizeInBytes, ref bmp);
            // Centring offsets: a 64 by 48 bitmap on a 96 by 96 client lands at (16, 24); a source
            // larger than the client gives negative offsets and is cropped.
            int iXPos = (clientWidth - bmp.Width) / 2;
            int iYPos = (clientHeight - bmp.Height) / 2;

            // The forced-opaque path draws from the rewritten pixel buffer, not from imageDC, and
            // frees that buffer afterwards.
            if (bForceOpaque)
            {
                NativeMethods.SetDIBitsToDevice(hMemoryDC, iXPos, iYPos, (uint)bmpInfo.Details.Width, (uint)bmpInfo.Details.Height,
                    0, 0, 0, (uint)bmpInfo.Details.Height, (IntPtr)ipBitMapData, ref bmpInfo, 0);

                Marshal.FreeHGlobal((IntPtr)ipBitMapData);
            }
            else
            {
                Rgba blenfunct = new Rgba();
                blenfunct.Blue = 255;
                blenfunct.Alpha = 1;

                bool bUseBitBlt = true;
                // AlphaBlend is tried only when the scan found alpha; a zero return counts as
                // failure and the code falls back to a straight BitBlt.
                if (bCheckAlpha && bHasTransparentPixels)
                {
                    if (NativeMethods.AlphaBlend(hMemoryDC, iXPos, iYPos, bmp.Width, bmp.Height,
                        imageDC, 0, 0, bmp.Width, bmp.Height, blenfunct) != 0)
                    {
                        bUseBitBlt = false;
                    }
                }

                if (bUseBitBlt)
                {
                    NativeMethods.BitBlt(hMemoryDC, iXPos, iYPos, bmp.Width, bmp.Height,
                        imageDC, 0, 0, 0x00CC0020);
                }
            }

            // When drawing is disabled or dropping is not allowed, a frame in system colour 15 is
            // drawn over the edge of the finished image.
            if (!IsDrawingEnabled || !isAllowDrop)
            {
                IntPtr hBrush = NativeMethods.CreateSolidBrush(NativeMethods.GetSysColor(15));
                ClientRect rt = new ClientRect(0, 0, clientWidth, clientHeight);
                NativeMethods.FrameRect(hMemoryDC, ref rt, hBrush);
                NativeMethods.DeleteObject(hBrush);
            }

            // The original bitmap is reselected before the DC is deleted so hNewBitmap is no
            // longer held by a DC when returned.
            NativeMethods.SelectObject(hMemoryDC, hOldBitmap);
            NativeMethods.DeleteDC(hMemoryDC);
            NativeMethods.DeleteDC(imageDC);
            NativeMethods.ReleaseDC(NativeMethods.NullHandle, ipScreenDC);

            return hNewBitmap;
        }

        /// <summary>
        /// Returns the image-list index for an item. Order: a bitmap passed in, a thumbnail from
        /// the shell factory, the cached index for the item's system icon, then an icon-sized image
        /// from the factory. Anything unavailable hands off to GetIconIndexFallback.
        /// </summary>
        private unsafe int GetIconIndex(int iItem, bool bAllowThumbnail, IntPtr hBitmap)
        {
            int iIndex = -1;

            // A supplied bitmap is consumed: it is deleted after centring, as is the centred copy
            // once added to desktopFolder.
            if (hBitmap != IntPtr.Zero)
            {
                IntPtr hCentered = GetAbsolutePidl(hBitmap, true);
                NativeMethods.DeleteObject(hBitmap);
                iIndex = NativeMethods.ImageList_Add(desktopFolder, hCentered, NativeMethods.NullHandle);
                NativeMethods.DeleteObject(hCentered);
                if (iIndex != -1)
                {
                    return iIndex;
                }
            }

            // Item data is a pointer to the item's native record; an invalid item maps to index 0.
            NativeBuffer* pItem = (NativeBuffer*)GetItemData(iItem).ToPointer();
            if (IsInvalidItem(pItem))
            {
                return 0;
            }

            IconSize size = new IconSize(clientWidth, clientHeight);
            IDataTransfer imageFactory = null;
            // The absolute item ID list is freed in the finally block, so every return below,
            // including the fallback calls, releases it.
            IntPtr ipAbsolutePidl = ShellHelper.CombinePidls(ParentWindow, pItem->Handle);
            try
            {
                IntPtr ipUnknown = IntPtr.Zero;
                // The raw interface pointer is released once wrapped; the runtime wrapper keeps
                // the object alive until ReleaseComObject in the finally.
                NativeMethods.CreateItemFromIDList(ipAbsolutePidl, ref NativeMethods.ImageFactoryGuid, ref ipUnknown);
                if (ipUnknown != IntPtr.Zero)
                {
                    imageFactory = Marshal.GetObjectForIUnknown(ipUnknown) as IDataTransfer;
                    Marshal.Release(ipUnknown);
                }

                if (imageFactory == null)
                {
                    return GetIconIndexFallback(iItem, bAllowThumbnail, hBitmap);
                }

                // With option 8 the factory is asked for an image only when thumbnails are allowed
                // and no bitmap arrived.
                if (bAllowThumbnail && hBitmap == IntPtr.Zero)
                {
                    imageFactory.Transfer(size, 8, ref hBitmap);
                }

                if (hBitmap != IntPtr.Zero)
                {
                    IntPtr hThumbnail = GetAbsolutePidl(hBitmap, true);
                    NativeMethods.DeleteObject(hBitmap);
                    iIndex = NativeMethods.ImageList_Add(desktopFolder, hThumbnail, NativeMethods.NullHandle);
                    NativeMethods.DeleteObject(hThumbnail);
                    if (iIndex != -1)
                    {
                        return iIndex;
                    }
                }

                PathBuffer2 shFileInfo = new PathBuffer2();
                // Flags 16392 fill shFileInfo.IconIndex, the key for folderTable; items sharing a
                // system icon share one image-list entry.
                NativeMethods.SHGetFileInfo(ipAbsolutePidl, 0, ref shFileInfo, PathBuffer2.SizeInBytes, 16392);

                if (folderTable.ContainsKey(shFileInfo.IconIndex))
                {
                    iIndex = (int)folderTable[shFileInfo.IconIndex];
                }
                else
                {
                    // Option 4 asks the factory for an image; a null result sends the item to the
                    // fallback path.
                    imageFactory.Transfer(size, 4, ref hBitmap);
                    if (hBitmap == NativeMethods.NullHandle)
                    {
                        return GetIconIndexFallback(iItem, bAllowThumbnail, hBitmap);
                    }

                    IntPtr hIconBitmap = GetAbsolutePidl(hBitmap, true);
                    NativeMethods.DeleteObject(hBitmap);
                    iIndex = NativeMethods.ImageList_Add(desktopFolder, hIconBitmap, NativeMethods.NullHandle);
                    // The new index is cached under the system icon index so later items with the
                    // same icon skip rendering.
                    folderTable[shFileInfo.IconIndex] = iIndex;
                    NativeMethods.DeleteObject(hIconBitmap);
                }
            }
            finally
            {
                if (imageFactory != null)
                {
                    ShellHelper.ReleaseComObject(imageFactory);
                    imageFactory = null;
                }
                Marshal.FreeCoTaskMem(ipAbsolutePidl);
            }

            return iIndex;
        }

        /// <summary>
        /// Same goal as GetIconIndex without the shell factory: a thumbnail from
        /// GetThumbnailBitmap, else the system image-list icon rendered by GetFolderPidl. It
        /// returns 0 for invalid items.
        /// </summary>
        private unsafe int GetIconIndexFallback(int iItem, bool bAllowThumbnail, IntPtr hBitmap)
        {
            NativeBuffer* pItem = (NativeBuffer*)GetItemData(iItem).ToPointer();
            if (IsInvalidItem(pItem))
            {
                return 0;
            }

            int iIndex = 0;
            // A thumbnail is fetched only when allowed and the caller gave no bitmap.
            if (bAllowThumbnail && hBitmap == IntPtr.Zero)
            {
                hBitmap = GetThumbnailBitmap(itemCallback, pItem->Handle);
            }

            if (hBitmap != IntPtr.Zero)
            {
                BitmapInfoHeader bmp = new BitmapInfoHeader();
                // GetObject returns 0 when hBitmap is not a usable bitmap; then the thumbnail is
                // skipped and the icon path runs.
                int iCount = NativeMethods.GetObject(hBitmap, bmp.SizeInBytes, ref bmp);
                if (iCount != 0)
                {
                    // No alpha scan here (false), so unless the forced-opaque case applies the
                    // bitmap is copied with BitBlt.
                    IntPtr hCentered = GetAbsolutePidl(hBitmap, false);
                    NativeMethods.DeleteObject(hBitmap);
                    iIndex = NativeMethods.ImageList_Add(desktopFolder, hCentered, NativeMethods.NullHandle);
                    NativeMethods.DeleteObject(hCentered);
                    if (iIndex != -1)
                    {
                        return iIndex;
                    }
                }
            }

            IntPtr ipAbsolutePidl = ShellHelper.CombinePidls(ParentWindow, pItem->Handle);
            PathBuffer2 shFileInfo = new PathBuffer2();
            NativeMethods.SHGetFileInfo(ipAbsolutePidl, 0, ref shFileInfo, PathBuffer2.SizeInBytes, 16392);
            // The ID list is only needed for SHGetFileInfo, so it is freed at once.
            Marshal.FreeCoTaskMem(ipAbsolutePidl);

            if (folderTable.ContainsKey(shFileInfo.IconIndex))
            {
                iIndex = (int)folderTable[shFileInfo.IconIndex];
            }
            else
            {
                // On a cache miss the icon at the shell's index is extracted from systemImageList
                // and drawn onto a client-sized canvas, then added and cached.
                IntPtr hIcon = NativeMethods.ImageList_ExtractIcon(IntPtr.Zero, systemImageList, shFileInfo.IconIndex);
                IntPtr hIconBitmap = GetFolderPidl(hIcon);
                iIndex = NativeMethods.ImageList_Add(desktopFolder, hIconBitmap, NativeMethods.NullHandle);
                folderTable[shFileInfo.IconIndex] = iIndex;
                // Both the extracted icon and the rendered bitmap are temporary and are freed once
                // added.
                NativeMethods.DestroyIcon(hIcon);
                NativeMethods.DeleteObject(hIconBitmap);
            }

            return iIndex;
        }

        /// <summary>
        /// LayoutMode 4 rebuilds only desktopFolder; any other mode rebuilds folderListing with
        /// argument 1 and editHandle with 0.
        /// </summary>
        private void RefreshNavigation()
        {
            if (LayoutMode == 4)
            {
                RecreateListView(desktopFolder, 0);
            }
            else
            {
                RecreateListView(folderListing, 1);
                IntPtr ipRetVal = RecreateListView(editHandle, 0);
            }
        }

        /// <summary>
        /// Draws hIcon centred on a new client-sized background bitmap and returns it; the caller
        /// deletes the bitmap and still owns hIcon.
        /// </summary>
        internal IntPtr GetFolderPidl(IntPtr hIcon)
        {
            IntPtr ipScreenDC = NativeMethods.GetDC(NativeMethods.NullHandle);
            IntPtr hNewBitmap = IntPtr.Zero;
            hNewBitmap = NativeMethods.CreateCompatibleBitmap(ipScreenDC, clientWidth, clientHeight);
            IntPtr hMemoryDC = NativeMethods.CreateCompatibleDC(ipScreenDC);
            IntPtr hOldBitmap = NativeMethods.SelectObject(hMemoryDC, hNewBitmap);
            NativeMethods.SetBkMode(hMemoryDC, 1);
            ShellHelper.FillBackground(hMemoryDC, 0, 0, clientWidth, clientHeight, GetBackgroundColor());

            // The frame is drawn before the icon here, so the icon paints over it where they
            // overlap.
            if (!IsDrawingEnabled || !isAllowDrop)
            {
                IntPtr hBrush = NativeMethods.CreateSolidBrush(NativeMethods.GetSysColor(15));
                ClientRect rt = new ClientRect(0, 0, clientWidth, clientHeight);
                NativeMethods.FrameRect(hMemoryDC, ref rt, hBrush);
                NativeMethods.DeleteObject(hBrush);
            }

            int iIconWidth = 0;
            int iIconHeight = 0;
            // Centring uses systemImageList's icon size, so hIcon should come from that list; a 32
            // by 32 icon on a 96 by 96 client sits at (32, 32).
            NativeMethods.ImageList_GetIconSize(systemImageList, ref iIconWidth, ref iIconHeight);
            int iXPos = (clientWidth - iIconWidth) / 2;
            int iYPos = (clientHeight - iIconHeight) / 2;
            NativeMethods.DrawIconEx(hMemoryDC, iXPos, iYPos, hIcon, 0, 0, 0, IntPtr.Zero, 3);

            NativeMethods.SelectObject(hMemoryDC, hOldBitmap);
            NativeMethods.DeleteDC(hMemoryDC);
            NativeMethods.ReleaseDC(NativeMethods.NullHandle, ipScreenDC);

            return hNewBitmap;
        }

        /// <summary>
        /// Copies an icon from one image list to another on first request and caches the target
        /// index by source index. LayoutMode 0 copies displayNameHandle to editHandle through
        /// imageIndexCache; other modes copy nameAccessor to folderListing through iconTable.
        /// </summary>
        internal int GetImageIndex(int iSourceIndex)
        {
            object oIndex = null;
            IntPtr hIcon = NativeMethods.NullHandle;
            int iIndex;

            if (LayoutMode == 0)
            {
                // A missing key reads as null, meaning this source index has not been copied yet.
                oIndex = imageIndexCache[iSourceIndex];
                if (oIndex != null)
                {
                    return (int)oIndex;
                }

                hIcon = NativeMethods.ImageList_GetIcon(displayNameHandle, iSourceIndex, 0);
                iIndex = NativeMethods.ImageList_AddIcon(editHandle, hIcon);
                // The icon is only a transfer object between lists and is destroyed right after
                // the add.
                NativeMethods.DestroyIcon(hIcon);
                imageIndexCache[iSourceIndex] = iIndex;
            }
            else
            {
                oIndex = iconTable[iSourceIndex];
                if (oIndex != null)
                {
                    return (int)oIndex;
                }

                hIcon = NativeMethods.ImageList_GetIcon(nameAccessor, iSourceIndex, 0);
                iIndex = NativeMethods.ImageList_AddIcon(folderListing, hIcon);
                NativeMethods.DestroyIcon(hIcon);
                iconTable[iSourceIndex] = iIndex;
            }

            return iIndex;
        }

        /// <summary>
        /// Creates a new empty file in the current folder and navigates to it. A name starting with
        /// '.' is taken as an extension and gets a generated unique name; other names are combined
        /// with the folder as given. Returns false when there is no current folder, no path, or the
        /// file cannot be created.
        /// </summary>
        private bool TrySelectPath(string szName, bool bBeginEdit)
        {
            string szFolder = GetCurrentPath();
            if (szFolder == string.Empty) return false;

            string szNewPath;
            // szName must be non-empty, since its first character is read without a length check.
            if (szName[0] == '.')
            {
                PathBuffer2 shFileInfo = new PathBuffer2();
                // Flags 1040 with attribute 128 ask for the type name of the extension alone; the
                // new name is resource string 2011 followed by that type name.
                NativeMethods.SHGetFileInfo(szName, 128, ref shFileInfo, PathBuffer2.SizeInBytes, 1040);
                string szBaseName = ResourceStrings.GetString(2011);
                szBaseName += shFileInfo.TypeName;
                string szExtension = szName;
                szNewPath = GenerateUniqueName(szFolder, szBaseName, szExtension);
            }
            else
            {
                szNewPath = Path.Combine(szFolder, szName);
            }

            if (szNewPath == string.Empty) return false;

            // Disposition 1 is passed to CreateFile; an invalid handle returns false without
            // navigating.
            IntPtr hFile = NativeMethods.CreateFile(szNewPath, 0, 0, NativeMethods.NullHandle, 1, 128, NativeMethods.NullHandle);
            if (hFile == NativeMethods.InvalidHandleValue)
            {
                return false;
            }
            // Only the file's existence is needed, so the handle is closed at once.
            NativeMethods.CloseHandle(hFile);

            // If a filter is active and the new path does not match fileFilter, the file stays
            // created but is not navigated to, and the method still returns true.
            if (!FilterEnabled || NativeMethods.PathMatchSpec(szNewPath, fileFilter))
            {
                NavigateTo(szNewPath);
                if (bBeginEdit)
                {
                    NativeMethods.SetFocus(ControlHandle);
                    // Editing starts on the last item, which relies on NavigateTo leaving the new
                    // file at the end of the list.
                    BeginEditItem(GetItemTotal() - 1);
                }
            }
            return true;
        }
    }
}
