/*
 * Describes one data format: format id, target device, aspect, index and storage medium kind.
 */
using System;

namespace LogicNP.FileViewControl
{
    internal struct FORMATETC
    {
        internal ushort cfFormat;
        internal IntPtr ptd;
        internal int dwAspect;
        internal int lindex;
        internal int tymed;
    }
}
