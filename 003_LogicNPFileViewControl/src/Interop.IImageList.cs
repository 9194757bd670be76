/*
 * Declares two raw COM interfaces: the common-controls image list and the COM task allocator.
 * Every method has PreserveSig. The IImageList methods return void, so managed code receives
 * results only through pointer out-parameters such as pi, cx, cy and pclr. Methods are listed in
 * native vtable order, so adding, removing or reordering a line shifts every later call onto a
 * different slot.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace LogicNP.FileViewControl
{
    [ComImport, Guid("46EB5926-582E-4017-9FDF-E8998DAA0950"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IImageList
    {
        /// <summary>
        /// pi points to an int that receives the index of the newly added image.
        /// </summary>
        [PreserveSig] unsafe void Add(IntPtr hbmImage, IntPtr hbmMask, int* pi);
        [PreserveSig] unsafe void ReplaceIcon(int i, IntPtr hicon, int* pi);
        [PreserveSig] void SetOverlayImage(int iImage, int iOverlay);
        [PreserveSig] void Replace(int i, IntPtr hbmImage, IntPtr hbmMask);
        [PreserveSig] unsafe void AddMasked(IntPtr hbmImage, int crMask, int* pi);
        [PreserveSig] void Draw(IntPtr pimldp);
        [PreserveSig] void Remove(int i);
        [PreserveSig] void GetIcon(int i, uint flags, IntPtr picon);
        [PreserveSig] void GetImageInfo(int i, IntPtr pImageInfo);
        [PreserveSig] void Copy(int iDst, IntPtr punkSrc, int iSrc, uint uFlags);
        [PreserveSig] void Merge(int i1, IntPtr punk2, int i2, int dx, int dy, IntPtr riid, IntPtr ppv);
        [PreserveSig] void Clone(IntPtr riid, IntPtr ppv);
        [PreserveSig] void GetImageRect(int i, IntPtr prc);
        [PreserveSig] unsafe void GetIconSize(int* cx, int* cy);
        [PreserveSig] void SetIconSize(int cx, int cy);
        /// <summary>
        /// pi receives the number of images; for example, after three Add calls on an empty list
        /// that each yield an index, it holds 3.
        /// </summary>
        [PreserveSig] unsafe void GetImageCount(int* pi);
        [PreserveSig] void SetImageCount(uint uNewCount);
        /// <summary>
        /// pclr receives the background colour that was in effect before this call.
        /// </summary>
        [PreserveSig] unsafe void SetBkColor(int clrBk, int* pclr);
        [PreserveSig] unsafe void GetBkColor(int* pclr);
        [PreserveSig] void BeginDrag(int iTrack, int dxHotspot, int dyHotspot);
        [PreserveSig] void EndDrag();
        [PreserveSig] void DragEnter(IntPtr hwndLock, int x, int y);
        [PreserveSig] void DragLeave(IntPtr hwndLock);
        [PreserveSig] void DragMove(int x, int y);
        [PreserveSig] void SetDragCursorImage(IntPtr punk, int iDrag, int dxHotspot, int dyHotspot);
        [PreserveSig] void DragShowNolock(int fShow);
        [PreserveSig] void GetDragImage(IntPtr ppt, IntPtr pptHotspot, IntPtr riid, IntPtr ppv);
        [PreserveSig] void GetItemFlags(int i, IntPtr dwFlags);
        /// <summary>
        /// iOverlay is the overlay number, and piIndex receives the image index that was assigned
        /// to it through SetOverlayImage.
        /// </summary>
        [PreserveSig] unsafe void GetOverlayImage(int iOverlay, int* piIndex);
    }

    /// <summary>
    /// The COM task allocator: blocks obtained from Alloc or Realloc are released with Free, and
    /// GetSize reports the size of a block in bytes.
    /// </summary>
    [ComImport, Guid("00000002-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMalloc
    {
        [PreserveSig] IntPtr Alloc(int cb);
        [PreserveSig] IntPtr Realloc(IntPtr pv, int cb);
        [PreserveSig] void Free(IntPtr pv);
        [PreserveSig] int GetSize(IntPtr pv);
        [PreserveSig] int DidAlloc(IntPtr pv);
        [PreserveSig] void HeapMinimize();
    }
}
