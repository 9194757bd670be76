/*
 * Declares the extended native folder interface. COM interop does not take vtable slots from an
 * inherited C# interface, so every IShellFolder method is declared again in the same order before
 * the extra column and search members. Adding, dropping or reordering any member shifts every
 * later slot and calls the wrong native function.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("93F2F68C-1D1B-11D3-A30E-00C04F79ABD1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolder2
    {
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd,
            [In] IntPtr pbc,
            IntPtr pwszDisplayName,
            [In] IntPtr pchEaten,
            IntPtr ppidl,
            [In] IntPtr attrs);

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

        [PreserveSig]
        int GetAttributesOf([In] uint cidl,
            IntPtr pidl,
            [In, Out] ref ItemAttributes rgfInOut);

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

        [PreserveSig]
        int GetDefaultSearchGUID(ref Guid pqguid);

        [PreserveSig]
        int EnumSearches(IntPtr ppenum);

        /// <summary>
        /// The default sort and display column indexes are written through the two pointers, so the
        /// call must be made in an unsafe context.
        /// </summary>
        [PreserveSig]
        unsafe int GetDefaultColumn(uint dwRes, uint* pSort, uint* pDisplay);

        [PreserveSig]
        unsafe int GetDefaultColumnState(uint iColumn, int* pcsFlags);

        [PreserveSig]
        int GetDetailsEx(IntPtr pidl, IntPtr pscid, IntPtr pv);

        /// <summary>
        /// Unlike the IShellDetails version, the column index here is unsigned and the details
        /// structure is a raw pointer that the caller must allocate and read.
        /// </summary>
        [PreserveSig]
        int GetDetailsOf(IntPtr pidl, uint iColumn,
            IntPtr psd);

        [PreserveSig]
        int MapColumnToSCID(uint iColumn, IntPtr pscid);
    }
}
