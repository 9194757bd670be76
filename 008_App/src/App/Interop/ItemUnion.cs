using System.Runtime.InteropServices;
namespace App.Interop {
[StructLayout(LayoutKind.Explicit)]
internal struct ItemUnion {
    [FieldOffset(0)]
    public ShortValue Primary;
    [FieldOffset(0)]
    public SecondaryValue Secondary;
    [FieldOffset(0)]
    public TertiaryValue MonthlyTrigger;
    [FieldOffset(0)]
    public ColorTriple Quaternary;
}
}
