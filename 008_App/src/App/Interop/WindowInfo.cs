namespace App.Interop
{
    using System.Runtime.InteropServices;

    internal struct WindowInfo
    {
        internal nint Handle;

        internal int Style;

        internal nint Parent;

        internal nint Menu;

        internal int Width;

        internal int Height;

        internal int Extra;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct DeviceInfoBlock
    {
        internal int Size;

        internal int Type;

        internal int Flags;

        internal int Mask;

        internal int Reserved;

        internal byte Red;

        internal byte Green;

        internal byte Blue;

        internal byte Alpha;

        internal byte Style;

        internal byte Weight;

        internal byte Italic;

        [MarshalAs(UnmanagedType.I1)]
        internal byte Underline;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        internal string FaceName;
    }

    internal enum DisplayAction : int
    {
        Show = 1,
        Hide = 2,
    }

    internal enum GradientMode : int
    {
        Vertical = 0,
        Horizontal = 1,
    }
}
