namespace App.Interop
{
    using System.Runtime.InteropServices;

    internal struct WindowSettings
    {
        internal nint Handle;

        internal bool Visible;

        internal int X;

        internal int Y;

        internal int Width;

        internal int Height;

        internal bool Maximized;

        internal bool Minimized;

        internal int MinX;

        internal int MinY;

        internal int MaxX;

        internal int MaxY;

        internal int NormalLeft;

        internal int NormalTop;

        internal int NormalRight;

        internal int NormalBottom;
    }

    internal delegate nint HookProc([In] int nCode, [In] nint wParam, [In] nint lParam);

    internal delegate nint WindowProc(nint hWnd, int message, nint wParam, nint lParam);
}
