using System.Runtime.InteropServices;
namespace App.Interop {
[StructLayout(LayoutKind.Sequential)]
internal struct GeometryRecord {
    internal int Width;
    internal int Height;
    internal int Depth;
    internal int Pitch;
    internal int Offset;
    internal int Stride;
    internal int Margin;
    internal int Padding;
    internal int Spacing;
    internal int Scale;
    internal int Rotation;
}
}
