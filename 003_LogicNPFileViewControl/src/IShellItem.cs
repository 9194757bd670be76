/*
 * Declares the first five slots of the native shell item interface. All pointers stay raw, so
 * marshaling them is the caller's job.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem
    {
        [PreserveSig]
        int BindToHandler(IntPtr pbc, IntPtr bhid, IntPtr riid, IntPtr ppv);

        [PreserveSig]
        int GetParent(IntPtr ppsi);

        /// <summary>
        /// The name comes back as a raw pointer in ppszName, which the caller converts to a managed
        /// string.
        /// </summary>
        [PreserveSig]
        int GetDisplayName(int sigdnName, ref IntPtr ppszName);

        [PreserveSig]
        int GetAttributes(int sfgaoMask, IntPtr psfgaoAttribs);

        [PreserveSig]
        int Compare(IntPtr psi, int hint, IntPtr piOrder);
    }
}
