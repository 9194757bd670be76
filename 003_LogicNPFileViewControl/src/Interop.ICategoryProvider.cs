/*
 * COM interface through which a folder reports which columns can be used for grouping and supplies
 * ICategorizer objects. Each method returns its HRESULT unchanged. GetCategoryName writes into a
 * caller-supplied buffer of cch characters.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace LogicNP.FileViewControl
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("9af64809-5864-4c26-a720-c1f78c086ee3")]
    internal interface ICategoryProvider
    {
        [PreserveSig]
        int CanCategorizeOnSCID(ref SHCOLUMNID pscid);
        [PreserveSig]
        int GetDefaultCategory(ref Guid pguid, ref SHCOLUMNID pscid);
        [PreserveSig]
        int GetCategoryForSCID(ref SHCOLUMNID pscid, ref Guid pguid);
        [PreserveSig]
        int EnumCategories(out IntPtr penum);
        [PreserveSig]
        int GetCategoryName(ref Guid pguid, IntPtr pszName, uint cch);
        /// <summary>
        /// The ppv parameter, passed by ref, receives the categorizer created for the given
        /// category guid.
        /// </summary>
        [PreserveSig]
        int CreateCategory(ref Guid pguid, ref Guid riid, ref ICategorizer ppv);
    }
}
