/*
 * COM interface that assigns shell items to categories. GetCategory maps item ids to category ids,
 * GetCategoryInfo fills a CATEGORY_INFO for one id, and CompareCategory orders two ids. Because of
 * PreserveSig, every method returns its HRESULT directly instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace LogicNP.FileViewControl
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("a3b14589-9174-49a8-89a3-06a1ae2b9ba7")]
    internal interface ICategorizer
    {
        [PreserveSig]
        int GetDescription(
            IntPtr pszDesc,
            uint cch
            );

        [PreserveSig]
        int GetCategory(
            int cidl,
            IntPtr apidl,
            IntPtr rgCategoryIds // out DWORD - array must be pre-allocated with cidl elements
            );

        /// <summary>
        /// The raw pointer lets a caller pass the address of a stack CATEGORY_INFO directly, so any
        /// call must be made from an unsafe context.
        /// </summary>
        [PreserveSig]
        unsafe int GetCategoryInfo(
            int dwCategoryId,
            CATEGORY_INFO* pci
            );

        [PreserveSig]
        int CompareCategory(
            int csfFlags,
            int dwCategoryId1,
            int dwCategoryId2
            );
    }
}
