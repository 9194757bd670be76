/*
 * Declares the invoke-command flag bits, the tree-view item comparison callback signature used in
 * TVSORTCB, and a five-int record of a day, month, year and two further values.
 */
using System;

namespace LogicNP.FolderViewControl
{
    #region Constants, Flags, Enums

    /// <summary>
    /// Values are single bits combined with |, and NONE means no flags.
    /// </summary>
    [FlagsAttribute()]
    internal enum InvokeCommandMask : int
    {
        NONE = 0,
        CMIC_MASK_HOTKEY = 0x00000020,
        CMIC_MASK_ICON = 0x00000010,
        CMIC_MASK_FLAG_NO_UI = 0x00000400,
        CMIC_MASK_UNICODE = 0x00004000,
        CMIC_MASK_NO_CONSOLE = 0x00008000,
        CMIC_MASK_ASYNCOK = 0x00100000,
        CMIC_MASK_PTINVOKE = 0x20000000,
        CMIC_MASK_SHIFT_DOWN = 0x10000000,
        CMIC_MASK_CONTROL_DOWN = 0x40000000
    }

    #endregion

    #region Delegates used in COM stuff

    // declaration for a method to compare tree items
    internal delegate int TreeViewCompareProc(IntPtr lParam1, IntPtr lParam2, IntPtr lParamSort);

    #endregion

    #region Decoding trial status

    internal struct TrialRecord
    {
        internal int day;
        internal int month;
        internal int year;
        internal int res1;
        internal int res2;
    }
    #endregion

}
