/*
 * Wraps a shell item ID list pointer and orders two such pointers by asking the desktop shell
 * folder to compare them, releasing the folder after the call. AreEqual reduces that ordering to
 * equality.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ComInterop;

namespace LogicNP.ShComboBoxControl
{
    [Description("Represents a PIDL in the shell's namespace")]
    public class PIDL
    {
        internal nint Pointer;

        public PIDL()
        {
            Pointer = IntPtr.Zero;
        }

        public PIDL(nint i)
        {
            Pointer = i;
        }

        public nint LPI { get => Pointer; }

        public static int Compare(IntPtr LPI1, IntPtr LPI2)
        {
            // Two null pointers count as equal without a shell call.
            if (LPI1 == NativeMethods.NullHandle)
                if (LPI2 == NativeMethods.NullHandle)
                    return 0;

            IShellFolder objFolder = NativeMethods.GetDesktopFolder();
            if (objFolder == null)
                return 0;
            int h = objFolder.CompareIDs(0, LPI1, LPI2);
            ComHelper.ReleaseComObject(objFolder);
            objFolder = null;
            // The ordering sits in the low 16 bits, so a low word of 0xFFFF becomes -1.
            return (short)NativeMethods.GetLoWord(h);
        }
        
        public static bool AreEqual(nint LPI1, nint LPI2)
        {
            return Compare(LPI1, LPI2) == 0;
        }
    }
}
