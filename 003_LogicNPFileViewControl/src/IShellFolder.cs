/*
 * Declares the native folder interface used to enumerate, bind to, compare, name and query items,
 * with slots in declaration order. Item identifier lists travel as raw IntPtr values, so
 * allocation and release stay with the calling code, and every result code is returned rather than
 * thrown.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("000214E6-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolder
    {
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd,
            [In] IntPtr pbc,
            IntPtr pwszDisplayName,
            [In] IntPtr pchEaten,
            IntPtr ppidl,
            [In] IntPtr attrs);

        /// <summary>
        /// The enumerator is marshaled to a managed interface, so check the returned code before
        /// using ppenumIDList.
        /// </summary>
        [PreserveSig]
        int EnumObjects(IntPtr hwnd,
            [In] ChildrenType grfFlags,
            [Out, MarshalAs(UnmanagedType.Interface)] out IEnumIDList ppenumIDList);

        [PreserveSig]
        unsafe int BindToObject(IntPtr pidl,
            [In] IntPtr pbc,
            [In] ref Guid riid,
            IntPtr* ppv);

        [PreserveSig]
        int BindToStorage(IntPtr pidl,
            IntPtr pbc,
            [In] ref Guid riid,
            out IntPtr ppv);

        [PreserveSig]
        int CompareIDs([In] int lParam,
            IntPtr pidl1,
            IntPtr pidl2);

        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner,
            [In] ref Guid riid,
            ref IntPtr ppv);

        /// <summary>
        /// The attribute value goes both ways: the caller passes the bits it asks about and the
        /// callee writes the result into the same variable.
        /// </summary>
        [PreserveSig]
        int GetAttributesOf([In] uint cidl,
            IntPtr pidl,
            [In, Out] ref ItemAttributes rgfInOut);

        /// <summary>
        /// apidl points to an array of cidl item pointers, and the requested interface pointer is
        /// written through ppv.
        /// </summary>
        [PreserveSig]
        unsafe int GetUIObjectOf(IntPtr hwndOwner,
            [In] uint cidl,
            IntPtr* apidl,
            [In] ref Guid riid,
            [In, Out] IntPtr rgfReserved,
            IntPtr* ppv);

        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl,
            [In] int uFlags,
            IntPtr pName);

        [PreserveSig]
        int SetNameOf(IntPtr hwnd,
            IntPtr pidl,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszName,
            [In] int uFlags,
            IntPtr ppidlOut);
    }
}
