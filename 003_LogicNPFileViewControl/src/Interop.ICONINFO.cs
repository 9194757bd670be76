/*
 * Describes an icon or cursor: a type flag, the hotspot, and the mask and colour bitmaps.
 */
using System;

namespace LogicNP.FileViewControl
{
    internal struct ICONINFO
    {
        internal int fIcon;
        internal int xHotspot;
        internal int yHotspot;
        internal IntPtr hbmMask;
        internal IntPtr hbmColor;
    }
}
