/*
 * Keeps a GDI bitmap and, for layered surfaces, a monochrome mask built from a transparent color,
 * and draws them onto a device context at native size, stretched, tiled or aligned, or turns them
 * into an icon. SetSurface fills the handles that the Paint methods, PaintTiled, PaintWithOptions
 * and CreateIcon read, so it has to run first. Layered drawing always blits the mask before the
 * image onto the target, while plain surfaces hand ImageBitmap to BrowserLauncher helpers.
 * ReleaseHandles deletes whichever handles are set.
 */
namespace App.Interop {
    using System;
    internal class LayeredSurface {
        /// <summary>
        /// When true, SetSurface builds MaskBitmap and every drawing method takes the two-pass mask
        /// path instead of the BrowserLauncher helpers.
        /// </summary>
        internal bool IsLayered;
        /// <summary>
        /// Holds the handle passed to SetSurface, which is deleted by the next SetSurface or by
        /// ReleaseHandles, and is the value IsEmpty tests.
        /// </summary>
        internal IntPtr SourceBitmap;
        /// <summary>
        /// Holds the handle returned by CopyImage from the source bitmap; on layered surfaces the
        /// second mask blit in SetSurface rewrites it in place.
        /// </summary>
        internal IntPtr ImageBitmap;
        /// <summary>
        /// Set only for layered surfaces; otherwise it stays zero.
        /// </summary>
        internal IntPtr MaskBitmap;
        internal LayeredSurface() {
        }
        /// <summary>
        /// Deletes each nonzero handle and skips zero ones, so a surface that was never set can
        /// still be released.
        /// </summary>
        internal void ReleaseHandles() {
            if (SourceBitmap != IntPtr.Zero) {
                NativeMethods.DeleteObject(SourceBitmap);
            }
            if (ImageBitmap != IntPtr.Zero) {
                NativeMethods.DeleteObject(ImageBitmap);
            }
            if (MaskBitmap != IntPtr.Zero) {
                NativeMethods.DeleteObject(MaskBitmap);
            }
        }
        internal bool IsEmpty() => SourceBitmap == NativeMethods.NullHandle;
        internal IntPtr CreateIcon() {
            BlendFunction info;
            info = default(BlendFunction);
            // The icon flag is set to 1 and paired with the current color and mask bitmaps; on a
            // plain surface MaskBitmap is still zero when it is passed.
            info.IsIcon = 1;
            info.ColorBitmap = ImageBitmap;
            info.MaskBitmap = MaskBitmap;
            return NativeMethods.CreateIconIndirect(ref info);
        }
        internal void SetSurface(bool isLayered, IntPtr bitmap, int transparentColor) {
            IsLayered = isLayered;
            // Earlier handles are deleted before the new ones are stored, so from here on the
            // surface deletes the bitmap it was given.
            NativeMethods.DeleteObject(ImageBitmap);
            NativeMethods.DeleteObject(MaskBitmap);
            NativeMethods.DeleteObject(SourceBitmap);
            ImageBitmap = IntPtr.Zero;
            MaskBitmap = IntPtr.Zero;
            SourceBitmap = bitmap;
            // A zero bitmap leaves the surface with no image and no mask, though IsLayered has
            // already been updated.
            if (bitmap == IntPtr.Zero) return;
            bitmap = NativeMethods.CopyImage(bitmap, 0, 0, 0, 0);
            if (IsLayered) {
                ImageBitmap = bitmap;
                BitmapInfo info;
                info = default(BitmapInfo);
                NativeMethods.GetObject(ImageBitmap, info.Size, ref info);
                IntPtr imageDc, maskDc;
                IntPtr oldImage = NativeMethods.NullHandle;
                IntPtr oldMask = NativeMethods.NullHandle;
                imageDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldImage = NativeMethods.SelectObject(imageDc, ImageBitmap);
                // One plane at one bit per pixel gives a monochrome bitmap the same size as the
                // image.
                MaskBitmap = NativeMethods.CreateBitmap(info.Width, info.Height, 1, 1, NativeMethods.NullHandle);
                maskDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldMask = NativeMethods.SelectObject(maskDc, MaskBitmap);
                // In a color-to-monochrome blit, pixels that match the source DC's background
                // color become 1 in the mask, so transparentColor decides which pixels the mask
                // marks.
                NativeMethods.SetBkColor(imageDc, transparentColor);
                NativeMethods.BitBlt(maskDc, 0, 0, info.Width, info.Height, imageDc, 0, 0, 13369376);
                // The mask is then blitted back onto the image itself, so ImageBitmap is already
                // altered by the mask before it is ever painted.
                NativeMethods.BitBlt(imageDc, 0, 0, info.Width, info.Height, maskDc, 0, 0, 6684742);
                // The original objects are selected back into each DC before DeleteDC, so neither
                // bitmap is still held by a DC that is being destroyed.
                if (oldMask != IntPtr.Zero) {
                    NativeMethods.SelectObject(maskDc, oldMask);
                }
                if (oldImage != IntPtr.Zero) {
                    NativeMethods.SelectObject(imageDc, oldImage);
                }
                NativeMethods.DeleteDC(maskDc);
                NativeMethods.DeleteDC(imageDc);
                return;
            }
            // Plain surfaces keep the CopyImage result as the image and have no mask.
            ImageBitmap = bitmap;
        }
        internal void SetSurface(bool isLayered, int resourceId, int transparentColor) {
        }
        internal void Paint(IntPtr hdc, CoordinatePair location) {
            if (IsLayered) {
                IntPtr imageDc, maskDc;
                IntPtr oldImage = NativeMethods.NullHandle;
                IntPtr oldMask = NativeMethods.NullHandle;
                BitmapInfo info;
                info = default(BitmapInfo);
                NativeMethods.GetObject(ImageBitmap, info.Size, ref info);
                maskDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldMask = NativeMethods.SelectObject(maskDc, MaskBitmap);
                // A white background and black text on the target fix how the mask's 1 and 0 bits
                // turn into colors when the monochrome mask is blitted onto a color device
                // context.
                NativeMethods.SetBkColor(hdc, NativeMethods.ColorToWin32(255, 255, 255));
                NativeMethods.SetTextColor(hdc, NativeMethods.ColorToWin32(0, 0, 0));
                // The mask pass runs first and the image pass second, so the image is combined
                // with whatever the mask pass left on the target.
                NativeMethods.BitBlt(hdc, location.X, location.Y, info.Width, info.Height, maskDc, 0, 0, 8913094);
                imageDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldImage = NativeMethods.SelectObject(imageDc, ImageBitmap);
                NativeMethods.BitBlt(hdc, location.X, location.Y, info.Width, info.Height, imageDc, 0, 0, 15597702);
                if (oldMask != IntPtr.Zero) {
                    NativeMethods.SelectObject(maskDc, oldMask);
                }
                if (oldImage != IntPtr.Zero) {
                    NativeMethods.SelectObject(imageDc, oldImage);
                }
                NativeMethods.DeleteDC(maskDc);
                NativeMethods.DeleteDC(imageDc);
                return;
            }
            // Plain surfaces draw only ImageBitmap through BrowserLauncher, with no mask pass.
            BrowserLauncher.DrawBitmap(hdc, ImageBitmap, location);
        }
        internal void Paint(IntPtr hdc, CaptureArea bounds) {
            if (bounds.IsRectEmpty()) return;
            BitmapInfo info;
            info = default(BitmapInfo);
            NativeMethods.GetObject(ImageBitmap, info.Size, ref info);
            CaptureArea source = new CaptureArea(0, 0, info.Width, info.Height);
            // ClipRectangles takes both rectangles by reference, so bounds may change here before
            // it becomes the stretch target.
            BrowserLauncher.ClipRectangles(ref bounds, ref source);
            if (IsLayered) {
                IntPtr imageDc, maskDc;
                IntPtr oldImage = NativeMethods.NullHandle;
                IntPtr oldMask = NativeMethods.NullHandle;
                maskDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldMask = NativeMethods.SelectObject(maskDc, MaskBitmap);
                NativeMethods.SetBkColor(hdc, NativeMethods.ColorToWin32(255, 255, 255));
                NativeMethods.SetTextColor(hdc, NativeMethods.ColorToWin32(0, 0, 0));
                // The full info.Width by info.Height bitmap is mapped onto bounds in both passes,
                // so the mask and the image scale the same way.
                NativeMethods.StretchBlt(hdc, bounds.Left, bounds.Top, bounds.Width(), bounds.Height(), maskDc, 0, 0, info.Width, info.Height, 8913094);
                imageDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldImage = NativeMethods.SelectObject(imageDc, ImageBitmap);
                NativeMethods.StretchBlt(hdc, bounds.Left, bounds.Top, bounds.Width(), bounds.Height(), imageDc, 0, 0, info.Width, info.Height, 15597702);
                if (oldMask != IntPtr.Zero) {
                    NativeMethods.SelectObject(maskDc, oldMask);
                }
                if (oldImage != IntPtr.Zero) {
                    NativeMethods.SelectObject(imageDc, oldImage);
                }
                NativeMethods.DeleteDC(maskDc);
                NativeMethods.DeleteDC(imageDc);
                return;
            }
            BrowserLauncher.DrawBitmap(hdc, ImageBitmap, bounds);
        }
        /// <summary>
        /// Fills bounds with repeated copies of the bitmap, starting at the top-left corner of
        /// bounds.
        /// </summary>
        internal void PaintTiled(IntPtr hdc, CaptureArea bounds) {
            if (bounds.IsRectEmpty()) return;
            if (IsLayered) {
                IntPtr oldImage = NativeMethods.NullHandle;
                IntPtr oldMask = NativeMethods.NullHandle;
                BitmapInfo info;
                info = default(BitmapInfo);
                NativeMethods.GetObject(ImageBitmap, info.Size, ref info);
                IntPtr maskDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldMask = NativeMethods.SelectObject(maskDc, MaskBitmap);
                IntPtr imageDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldImage = NativeMethods.SelectObject(imageDc, ImageBitmap);
                NativeMethods.SetBkColor(hdc, NativeMethods.ColorToWin32(255, 255, 255));
                NativeMethods.SetTextColor(hdc, NativeMethods.ColorToWin32(0, 0, 0));
                int x = bounds.Left;
                int y = bounds.Top;
                // A zero width or height would never advance x or y, so in that case the loop is
                // skipped entirely.
                while (y < bounds.Bottom && info.Width > 0 && info.Height > 0) {
                    while (x < bounds.Right) {
                        int tileWidth = info.Width;
                        // Edge tiles are cut to fit: with a 32x32 bitmap and bounds from Left 0 to
                        // Right 80, the tiles drawn are 32, 32 and then 80 - 64 = 16 wide.
                        if (x + tileWidth > bounds.Right) tileWidth = bounds.Right - x;
                        int tileHeight = info.Height;
                        if (y + tileHeight > bounds.Bottom) tileHeight = bounds.Bottom - y;
                        NativeMethods.BitBlt(hdc, x, y, tileWidth, tileHeight, maskDc, 0, 0, 8913094);
                        NativeMethods.BitBlt(hdc, x, y, tileWidth, tileHeight, imageDc, 0, 0, 15597702);
                        x += info.Width;
                    }
                    y += info.Height;
                    x = bounds.Left;
                }
                if (oldMask != IntPtr.Zero) {
                    NativeMethods.SelectObject(maskDc, oldMask);
                }
                if (oldImage != IntPtr.Zero) NativeMethods.SelectObject(imageDc, oldImage);
                NativeMethods.DeleteDC(maskDc);
                NativeMethods.DeleteDC(imageDc);
                return;
            }
            BrowserLauncher.TileBitmap(hdc, ImageBitmap, bounds);
        }
        /// <summary>
        /// Places the bitmap in bounds by the given horizontal and vertical alignment and returns
        /// bounds as AlignRectangles left it.
        /// </summary>
        internal CaptureArea PaintWithOptions(IntPtr hdc, CaptureArea bounds, HAlignment options, VAlignment priority) {
            // Empty bounds come back unchanged and nothing is drawn.
            if (bounds.IsRectEmpty()) return bounds;
            BitmapInfo info;
            info = default(BitmapInfo);
            NativeMethods.GetObject(ImageBitmap, info.Size, ref info);
            CaptureArea source = new CaptureArea(0, 0, info.Width, info.Height);
            // AlignRectangles adjusts both rectangles by reference, and the blits then copy a
            // bounds-sized area that starts at source.Left and source.Top in the bitmap.
            BrowserLauncher.AlignRectangles(ref bounds, ref source, options, priority);
            if (IsLayered) {
                IntPtr imageDc, maskDc;
                IntPtr oldImage = NativeMethods.NullHandle;
                IntPtr oldMask = NativeMethods.NullHandle;
                maskDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldMask = NativeMethods.SelectObject(maskDc, MaskBitmap);
                NativeMethods.SetBkColor(hdc, NativeMethods.ColorToWin32(255, 255, 255));
                NativeMethods.SetTextColor(hdc, NativeMethods.ColorToWin32(0, 0, 0));
                NativeMethods.BitBlt(hdc, bounds.Left, bounds.Top, bounds.Width(), bounds.Height(), maskDc, source.Left, source.Top, 8913094);
                imageDc = NativeMethods.CreateCompatibleDC(NativeMethods.NullHandle);
                oldImage = NativeMethods.SelectObject(imageDc, ImageBitmap);
                NativeMethods.BitBlt(hdc, bounds.Left, bounds.Top, bounds.Width(), bounds.Height(), imageDc, source.Left, source.Top, 15597702);
                if (oldMask != IntPtr.Zero) {
                    NativeMethods.SelectObject(maskDc, oldMask);
                }
                if (oldImage != IntPtr.Zero) {
                    NativeMethods.SelectObject(imageDc, oldImage);
                }
                NativeMethods.DeleteDC(maskDc);
                NativeMethods.DeleteDC(imageDc);
            } else BrowserLauncher.DrawBitmap(hdc, ImageBitmap, bounds, source.ToRectangle());
            return bounds;
        }
    }
}
