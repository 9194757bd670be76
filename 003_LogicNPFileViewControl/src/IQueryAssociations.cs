/*
 * Declares the native association-query interface, with slots in declaration order. Strings the
 * callee fills are passed as raw pointers, so the caller owns the buffers and converts the
 * results.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [Guid("c46ca590-3c3f-11d2-bee6-0000f805ca57"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    interface IQueryAssociations
    {
        /// <summary>
        /// Only the association string is marshaled automatically, as a null-terminated UTF-16
        /// string; the key and window handles pass through unchanged.
        /// </summary>
        [PreserveSig]
        int Init(
            uint flags,
            [MarshalAs(UnmanagedType.LPWStr)] string pwszAssoc,
            IntPtr hkProgid,
            IntPtr hwnd);

        /// <summary>
        /// The output buffer is a caller-supplied pointer, and its size goes in and comes back
        /// through the ref count.
        /// </summary>
        [PreserveSig]
        int GetString(
            uint flags,
            int str,
            IntPtr pwszExtra,
            IntPtr pwszOut,
            ref uint pcchOut);

        [PreserveSig]
        int GetKey(
            uint flags,
            int key,
            IntPtr pwszExtra,
            out IntPtr phkeyOut);

        [PreserveSig]
        int GetData(
            uint flags,
            int data,
            IntPtr pwszExtra,
            out IntPtr pvOut,
            ref uint pcbOut);

        [PreserveSig]
        int GetEnum(
            uint flags,
            int assocenum,
            IntPtr pszExtra,
            ref Guid riid,
            IntPtr ppvOut);
    }
}
