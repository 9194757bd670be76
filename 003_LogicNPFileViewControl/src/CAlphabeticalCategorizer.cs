/*
 * Groups list items by the first letter of their name, with one group per letter and group 0 for
 * everything else; groups sort by their numeric IDs.
 */
using System;

namespace LogicNP.FileViewControl
{
    #region Alphabetical Categorizer

    internal class CAlphabeticalCategorizer : ICategorizer
    {
        FileView list;

        internal CAlphabeticalCategorizer(FileView list)
        {
            this.list = list;
        }

        int ICategorizer.GetDescription(IntPtr pszDesc, uint cch)
        {
            Win32.lstrcpyW(pszDesc, "Name");
            return 0;
        }

        /// <summary>
        /// Takes the character from list.currentItemFirstChar, not from apidl, so that field must
        /// hold the current item's first character before each call. Example: 'C' gives 'C' - 'A' +
        /// 1 = 3.
        /// </summary>
        unsafe int ICategorizer.GetCategory(int cidl, IntPtr apidl, IntPtr rgCategoryIds)
        {
            // We are categorizing based off the first char of the name, so
            // each group is based off a letter and the group for non alphabetical
            // chars is "Unspecified"
            if (Char.IsLetter(list.currentItemFirstChar))
                *(int*)rgCategoryIds = list.currentItemFirstChar - 'A' + 1;
            else
                *(int*)rgCategoryIds = 0;
            return 0;
        }

        int ICategorizer.CompareCategory(int csfFlags, int dwCategoryId1, int dwCategoryId2)
        {
            // The ID difference, truncated to a short, becomes the code part of the HRESULT, so
            // group 0 sorts before every letter.
            short iSign = (short)(dwCategoryId1 - dwCategoryId2);
            return Win32.MAKE_HRESULT(0, 0, iSign);
        }
    }

    #endregion
}
