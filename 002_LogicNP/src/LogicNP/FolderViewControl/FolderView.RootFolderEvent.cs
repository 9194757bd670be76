/*
 * Exposes a hook that selects the root folder, and checks once whether a COM object can be
 * created, caching the answer in two fields.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Interop;

namespace LogicNP.FolderViewControl
{
    public partial class FolderView : System.Windows.Forms.Control
    {

#region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnRootFolder()
        {
            SelectRootFolder();
        }

#endregion

#region Private Methods

        internal bool IsShellLibraryAvailable()
        {
            if (!checkCompleted)
            {
                try
                {
                    IntPtr instance = IntPtr.Zero;
                    // The HRESULT is not read; success is judged only by a non-null pointer.
                    NativeMethods.CoCreateInstance(ref NativeMethods.LibraryClassId, NativeMethods.OuterUnknown, 1, ref NativeMethods.LibraryInterfaceId, ref instance);
                    if (instance != IntPtr.Zero)
                    {
                        // Released at once, since only availability is kept.
                        Marshal.Release(instance);
                        hasInstance = true;
                    }
                    else
                        hasInstance = false;
                }
                catch { }
                // Set even after an exception, so creation is never retried.
                checkCompleted = true;
            }
            return hasInstance;
        }

#endregion
    }
}
