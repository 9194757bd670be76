/*
 * Pairs BeginPaint in the constructor with EndPaint in Release, keeping the window handle, the
 * returned device context and the paint structure that both calls share.
 */
namespace App.Interop {
    using System;
    internal class WindowCanvas {
        internal IntPtr WindowHandle;
        internal IntPtr DeviceContext;
        internal WindowSettings Bounds = default(WindowSettings);
        internal WindowCanvas(IntPtr hwnd) {
            WindowHandle = hwnd;
            DeviceContext = NativeMethods.BeginPaint(hwnd, ref Bounds);
        }
        internal void Release() {
            NativeMethods.EndPaint(WindowHandle, ref Bounds);
        }
        public static IntPtr ToDeviceContext(WindowCanvas canvas) => canvas.DeviceContext;
    }
}
