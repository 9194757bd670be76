/*
 * Names each of the low sixteen bits on its own, from Bit0 = 1 to Bit15 = 32768. Values can be
 * combined with OR even though the enum has no Flags attribute.
 */
namespace App.Interop
{
    internal enum ItemFlags
    {
        NoBits = 0,
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
        Bit3 = 8,
        Bit4 = 16,
        Bit5 = 32,
        Bit6 = 64,
        Bit7 = 128,
        Bit8 = 256,
        Bit9 = 512,
        Bit10 = 1024,
        Bit11 = 2048,
        Bit12 = 4096,
        Bit13 = 8192,
        Bit14 = 16384,
        Bit15 = 32768,
    }
}
