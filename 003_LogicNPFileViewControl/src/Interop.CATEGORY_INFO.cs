/*
 * Fixed 524-byte block filled by ICategorizer.GetCategoryInfo; only cif at offset 0 and wszName at
 * offset 4 are mapped.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace LogicNP.FileViewControl
{
    [StructLayout(LayoutKind.Explicit, Size = 524)]
    internal struct CATEGORY_INFO
    {
        [FieldOffset(0)]
        internal int cif;
        [FieldOffset(0 + 4)]
        internal IntPtr wszName;

    }
}
