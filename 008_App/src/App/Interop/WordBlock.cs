using System.Runtime.InteropServices;
namespace App.Interop {
[StructLayout(LayoutKind.Sequential)]
internal struct WordBlock {
    public ushort First;
    public ushort Second;
    public ushort Third;
    public ushort Fourth;
    public ushort Fifth;
    public ushort Sixth;
    public ushort Seventh;
    public ushort Eighth;
}
}
