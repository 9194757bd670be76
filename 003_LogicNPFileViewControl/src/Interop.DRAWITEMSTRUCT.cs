/*
 * Managed view of the Win32 owner-draw record: the control and item to draw, the requested action
 * and state, the device context and the item's bounding rectangle.
 */
using System;

namespace LogicNP.FileViewControl
{
    internal struct DRAWITEMSTRUCT
    {
        internal int CtlType;
        internal int CtlID;
        internal int itemID;
        internal int itemAction;
        internal int itemState;
        internal IntPtr hwndItem;
        internal IntPtr hDC;
        internal RECT rcItem;
        internal IntPtr itemData;
    }
}
