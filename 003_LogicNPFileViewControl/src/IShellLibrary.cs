/*
 * Declares the native library interface, with placeholder members that hold vtable positions so
 * that the two members in use land on their correct slots.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("11a66efa-382e-451a-9234-1e0e12ef3085")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellLibrary
    {
        [PreserveSig]
        int LoadLibraryFromItem(IShellItem psiLibrary, int grfMode);

        /// <summary>
        /// The Unused members only keep slot positions and must stay, in order, even though they
        /// are never called with meaningful arguments.
        /// </summary>
        [PreserveSig]
        int Unused_1();

        [PreserveSig]
        int Unused_2();

        [PreserveSig]
        int Unused_3();

        [PreserveSig]
        int Unused_4();

        [PreserveSig]
        int Unused_5();

        /// <summary>
        /// The default save folder interface pointer is written through ppv, and the requested
        /// interface is named by riid.
        /// </summary>
        [PreserveSig]
        unsafe int GetDefaultSaveFolder(uint dsft, ref Guid riid, IntPtr* ppv);

        [PreserveSig]
        int Unused_7();

        [PreserveSig]
        int Unused_8();

        [PreserveSig]
        int Unused_9();

        [PreserveSig]
        int Unused_10();

        [PreserveSig]
        int Unused_11();

        [PreserveSig]
        int Unused_12();

        [PreserveSig]
        int Unused_13();

        [PreserveSig]
        int Unused_14();

        [PreserveSig]
        int Unused_15();

        [PreserveSig]
        int Unused_16();
    }
}
