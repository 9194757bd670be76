/*
 * Sorts items into size groups: folders get their own group, and for other items the size read
 * through GetDetailsEx with the stored column ID is compared with fixed byte limits. Items whose
 * size cannot be read fall into Unspecified. The group ID is the SizeCategory ordinal, which also
 * sets the group order.
 */
using System;

namespace LogicNP.FileViewControl
{
    #region Size Categorizer

    internal class CSizeCategorizer : ICategorizer
    {
        /// <summary>
        /// Ordinals are the group IDs; descriptions follows the same order, with "Folders" for
        /// Folder.
        /// </summary>
        private enum SizeCategory
        {
            Zero, Tiny, Small, Medium, Large, Huge, Gigantic, Folder, Unspecified
        }

        static String[] descriptions =
            {
            "Zero", "Tiny", "Small", "Medium", "Large", "Huge", "Gigantic",
            "Folders", "Unspecified"
            };

        const ulong KB = 1024;
        const ulong MB = 1024 * 1024;
        const ulong GB = 1024 * 1024 * 1024;

        FileView list;
        SHCOLUMNID scid;
        int iColumn;
        internal CSizeCategorizer(FileView list, SHCOLUMNID scid, int iColumn)
        {
            this.list = list;
            this.scid = scid;
            this.iColumn = iColumn;
        }

        int ICategorizer.GetDescription(IntPtr pszDesc, uint cch)
        {
            Win32.lstrcpyW(pszDesc, "Size");
            return 0;
        }

        unsafe int ICategorizer.GetCategory(int cidl, IntPtr apidl, IntPtr rgCategoryIds)
        {
            // Try to get a VARIANT containing the size of the item
            VARIANT variant = new VARIANT();
            int* cat = (int*)rgCategoryIds;

            ItemAttributes atts = ItemAttributes.SFGAO_FOLDER | ItemAttributes.SFGAO_STREAM |
                ItemAttributes.SFGAO_FILESYSTEM;
            // Asks for the attributes of the first pidl in apidl only; list.IsFolder decides from
            // the attributes returned.
            list.isf2.GetAttributesOf(1, apidl, ref atts);

            // If this is a folder, mark it as thus
            if (list.IsFolder(atts))
                *cat = (int)SizeCategory.Folder;
            else
            {
                // It's not a folder, try to get the file size
                SHCOLUMNID s = scid;
                if (list.isf2.GetDetailsEx(*(IntPtr*)apidl, (IntPtr)(&s), (IntPtr)(&variant)) != 0
                    || *(short*)&variant == (short)VarEnum.VT_EMPTY)
                {
                    // Not a folder and can't access the size, it's unspecified ...
                    *cat = (int)SizeCategory.Unspecified;
                    return 0;
                }

                // Example: 100,000 bytes exceeds 30 KB (30,720) but not 130 KB (133,120), so it is
                // Small; each limit is inclusive, so exactly 1,048,576 bytes is Medium.
                ulong size = variant.GetULong();

                // size isn't empty
                if (size == 0)
                    *cat = (int)SizeCategory.Zero;
                else if (size <= 30 * KB)
                    *cat = (int)SizeCategory.Tiny;
                else if (size <= 130 * KB)
                    *cat = (int)SizeCategory.Small;
                else if (size <= MB)
                    *cat = (int)SizeCategory.Medium;
                else if (size <= 20 * MB)
                    *cat = (int)SizeCategory.Large;
                else if (size <= 500 * MB)
                    *cat = (int)SizeCategory.Huge;
                else
                    *cat = (int)SizeCategory.Gigantic;
            }
            return 0;
        }

        int ICategorizer.CompareCategory(int csfFlags, int dwCategoryId1, int dwCategoryId2)
        {
            // Groups sort by ordinal difference, so Zero comes first and Folder and Unspecified
            // come last.
            short iSign = (short)(dwCategoryId1 - dwCategoryId2);
            return Win32.MAKE_HRESULT(0, 0, iSign);
        }
    }

    #endregion
}
