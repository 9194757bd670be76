/*
 * Groups items by the text shown in one details column: each distinct text gets the next group
 * number in the order it is first seen, and group 0 is reserved for items whose text cannot be
 * read. typeStrMap maps text to group number and typeStrArr holds the texts indexed by number, so
 * CompareCategory can order groups alphabetically by their texts.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    internal class CStrCategorizer : ICategorizer
    {
        FileView list;
        Hashtable typeStrMap = new Hashtable(10);
        ArrayList typeStrArr = new ArrayList(10);
        int currGroupID; // One up counter identifing the current group
        int iColumn;
        internal CStrCategorizer(FileView list, int iColumn)
        {
            this.list = list;
            this.iColumn = iColumn;
            currGroupID = 0;
            // Add the base category
            typeStrArr.Add("Unspecified");
            // "Unspecified" takes index 0, so the first new text gets ID 1 and the array index
            // always equals the group ID.
            currGroupID++;
        }

        #region ICategorizer Members
        public int GetDescription(IntPtr pszDesc, uint cch)
        {
            // Fill in the desciption of the group for the UI
            Win32.lstrcpyW(pszDesc, "Name");
            return 0;
        }

        public unsafe int GetCategory(int cidl, IntPtr apidl, IntPtr rgCategoryIds)
        {
            // Get the column details of the item
            SHELLDETAILS sd = new SHELLDETAILS();
            int ret = 1;
            // Uses isf2 when present, otherwise isd; ret starts at 1, so with neither available
            // the item falls into group 0. Only the first pidl in apidl is read.
            if (list.isf2 != null)
                ret = list.isf2.GetDetailsOf(*(IntPtr*)apidl, (uint)iColumn, (IntPtr)(&sd));
            else if (list.isd != null)
                ret = list.isd.GetDetailsOf(*(IntPtr*)apidl, (int)iColumn, out sd);

            // If the details aren't retrieved, revert back to the "Unspecified" category
            if (ret != 0)
            {
                // Set the category
                *(int*)rgCategoryIds = 0;
                return 0;
            }

            // Get the details of the current pidl in a string
            byte* str = stackalloc byte[1000];
            // Converts the STRRET into the stack buffer; PtrToStringAuto then reads it as a
            // Unicode string on Windows.
            Helper.GetStrFromStrRet(*(IntPtr*)apidl, &sd.str, (IntPtr)str, list.lpMalloc);
            string text = Marshal.PtrToStringAuto((IntPtr)str);

            // The category of the current item
            if (typeStrMap.ContainsKey(text))
                *(int*)rgCategoryIds = (int)typeStrMap[text];
            else
            {
                // Set the category
                *(int*)rgCategoryIds = currGroupID;

                // This category has never been encountered before. Add the new category
                typeStrMap[text] = currGroupID;
                typeStrArr.Add(text);
                currGroupID++;

            }
            return 0;
        }

        public int CompareCategory(int csfFlags, int dwCategoryId1, int dwCategoryId2)
        {
            // Compare two details and return the result as an HRESULT
            short diff = (short)String.Compare((string)typeStrArr[dwCategoryId1],
                (string)typeStrArr[dwCategoryId2]);
            return Win32.MAKE_HRESULT(0, 0, diff); ;
        }
        #endregion
    }
}
