// Stand-in for the Windows API under Mono: the screen's pixels, as Mono reads them from the X
// server, for BitBlt from the screen's device context. Not part of the product.
using System;
using System.Drawing;

namespace Win32Standin
{
    public static class Screens
    {
        // Copies the screen's pixels at (sx, sy) into the libgdiplus graphics that dc is (a
        // Graphics' GetHdc under Mono) at (x, y); rop is the raster operation, whose codes the
        // copy's operations take.
        public static void Copy(IntPtr dc, int x, int y, int w, int h, int sx, int sy, int rop)
        {
            using (Graphics graphics = Graphics.FromHdc(dc))
                graphics.CopyFromScreen(sx, sy, x, y, new Size(w, h), (CopyPixelOperation)rop);
        }
    }
}
