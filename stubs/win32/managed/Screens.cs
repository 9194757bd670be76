// Stand-in for the Windows API under Mono: the screen's pixels, as Mono reads them from the X
// server, for BitBlt from the screen's device context. Not part of the product.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Win32Standin
{
    public static class Screens
    {
        // Copies the screen's pixels at (sx, sy) into the libgdiplus graphics that dc is (a
        // Graphics' GetHdc under Mono) at (x, y), as far as the area lies on the screen; rop is
        // the raster operation, whose codes the copy's operations take.
        public static void Copy(IntPtr dc, int x, int y, int w, int h, int sx, int sy, int rop)
        {
            Rectangle from = Rectangle.Intersect(new Rectangle(sx, sy, w, h), SystemInformation.VirtualScreen);
            if (from.IsEmpty)
                return;
            using (Graphics graphics = Graphics.FromHdc(dc))
                graphics.CopyFromScreen(from.X, from.Y, x + from.X - sx, y + from.Y - sy, from.Size, (CopyPixelOperation)rop);
        }
    }
}
