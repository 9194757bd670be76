/*
 * Sorts items into relative date groups by comparing one date property of each item with the
 * current local time. GetCategory reads the property through GetDetailsEx with the stored column
 * ID. It decides by calendar year first, then by month, then by week of the month, and only within
 * the same week by day number. The group ID is the DateCategory ordinal, and CompareCategory
 * orders groups by that number.
 */
using System;

namespace LogicNP.FileViewControl
{
    #region Date Categorizer

    internal class CDateCategorizer : ICategorizer
    {
        /// <summary>
        /// The ordinals are the group IDs and set the group order; descriptions follows the same
        /// order, so each ID indexes its text, with Other mapping to "Unspecified".
        /// </summary>
        private enum DateCategory
        {
            Today, Yesterday, EarlierThisWeek, LastWeek, TwoWeeksAgo, EarlierThisMonth,
            LastMonth, TwoMonthsAgo, EarlierThisYear, LastYear, TwoYearsAgo,
            LongTimeAgo, Tommorow, TwoDaysFromNow, LaterThisWeek, LaterThisMonth, NextMonth,
            LaterThisYear, NextYear, SometimeThisMillenia, Other
        };


        private static String[] descriptions =
            {
            "Today", "Yesterday", "Earlier this week", "Last week", "Two weeks ago",
            "Earlier this month", "Last month", "Two months ago", "Earlier this year",
            "Last year", "Two years ago", "A long time ago", "Tommorow", "Two days from now",
            "Later this week", "Later this month", "Next month", "Later this year",
            "Next year", "Sometime this millenia", "Unspecified"
            };

        FileView list;
        SHCOLUMNID scid;
        int iColumn;

        internal CDateCategorizer(FileView list, SHCOLUMNID scid, int iColumn)
        {
            this.list = list;
            this.scid = scid;
            this.iColumn = iColumn;
        }

        int ICategorizer.GetDescription(IntPtr pszDesc, uint cch)
        {
            Win32.lstrcpyW(pszDesc, "Date");
            return 0;
        }

        /// <summary>
        /// Counts weeks starting on Sunday, with the partial first week as week 1: the loop starts
        /// at the last day of the previous week and counts earlier weeks that still hold a day of
        /// this month. Example: the 17th on a Wednesday gives 17 - 3 - 1 = 13, then 6, so week 3.
        /// </summary>
        int GetWeekOfMonth(DateTime dt)
        {
            int iRet = 1;
            for (int i = (dt.Day - (int)dt.DayOfWeek) - 1; i >= 1; i -= 7)
                iRet++;
            return iRet;
        }

        // Determines the category of a file based off the timestamp
        unsafe int ICategorizer.GetCategory(int cidl, IntPtr apidl, IntPtr rgCategoryIds)
        {
            // Attempt to get a timstamp
            VARIANT variant = new VARIANT();
            int* cat = (int*)rgCategoryIds;
            SHCOLUMNID s = scid;
            // A failed call or an empty VARIANT, whose type is read from its first short, puts the
            // item in Other.
            if (list.isf2.GetDetailsEx(*(IntPtr*)apidl, (IntPtr)(&s), (IntPtr)(&variant)) != 0
                || *(short*)&variant == (short)VarEnum.VT_EMPTY)
            {
                *cat = (int)DateCategory.Other;
                return 0;
            }

            // We got a timstamp, let's categorize it
            DateTime dt = DateTime.FromOADate(variant.GetDouble());
            DateTime now = DateTime.Now;

            // Categorize on the year
            if (dt.Year != now.Year)
            {
                int diffYear = now.Year - dt.Year;
                if (diffYear >= 0)
                {
                    if (diffYear == 1)
                        *cat = (int)DateCategory.LastYear;
                    else if (diffYear == 2)
                        *cat = (int)DateCategory.TwoYearsAgo;
                    else
                        *cat = (int)DateCategory.LongTimeAgo;
                }
                else
                {
                    // Any year beyond next year goes to SometimeThisMillenia.
                    if (diffYear == -1)
                        *cat = (int)DateCategory.NextYear;
                    else
                        *cat = (int)DateCategory.SometimeThisMillenia;
                }
            }

                // Categorize off the month, same year
            else if (dt.Month != now.Month)
            {
                // Same year only. Example: now in March and the item in January gives 3 - 1 = 2,
                // so TwoMonthsAgo.
                int diffMonth = now.Month - dt.Month;
                if (diffMonth >= 0)
                {
                    if (diffMonth == 1)
                        *cat = (int)DateCategory.LastMonth;
                    else if (diffMonth == 2)
                        *cat = (int)DateCategory.TwoMonthsAgo;
                    else
                        *cat = (int)DateCategory.EarlierThisYear;
                }
                else
                {
                    if (diffMonth == -1)
                        *cat = (int)DateCategory.NextMonth;
                    else
                        *cat = (int)DateCategory.LaterThisYear;
                }
            }

                // Categorize off the week, same year and month
            else
            {
                // Same year and month: an item from a Saturday is LastWeek when today is the
                // following Sunday, since the week numbers differ by one.
                int diffWeek = GetWeekOfMonth(now) - GetWeekOfMonth(dt);
                if (diffWeek != 0)
                {
                    if (diffWeek > 0)
                    {
                        if (diffWeek == 1)
                            *cat = (int)DateCategory.LastWeek;
                        else if (diffWeek == 2)
                            *cat = (int)DateCategory.TwoWeeksAgo;
                        else
                            *cat = (int)DateCategory.EarlierThisMonth;
                    }
                    else // Future week
                        *cat = (int)DateCategory.LaterThisMonth;
                }
                else
                {
                    // Same week: the day numbers decide Today, Yesterday or an earlier or later
                    // day in this week.
                    int diffDay = now.Day - dt.Day;
                    if (diffDay == 0)
                        *cat = (int)DateCategory.Today;
                    else if (diffDay > 0)
                    {
                        if (diffDay == 1)
                            *cat = (int)DateCategory.Yesterday;
                        else
                            *cat = (int)DateCategory.EarlierThisWeek;
                    }
                    else // Future day ...
                    {
                        if (diffDay == -1)
                            *cat = (int)DateCategory.Tommorow;
                        else if (diffDay == -2)
                            *cat = (int)DateCategory.TwoDaysFromNow;
                        else
                            *cat = (int)DateCategory.LaterThisWeek;
                    }
                }
            }
            return 0;
        }

        int ICategorizer.CompareCategory(int csfFlags, int dwCategoryId1, int dwCategoryId2)
        {
            // Orders groups by ordinal difference, truncated to a short, in the code part of the
            // HRESULT, so Today sorts first and every future group sorts after LongTimeAgo.
            short iSign = (short)(dwCategoryId1 - dwCategoryId2);
            return Win32.MAKE_HRESULT(0, 0, iSign);
        }
    }

    #endregion
}
