/*
 * Supplies the shell view with grouping logic through four ICategorizer implementations: by first
 * letter, by the text of a detail column, by date and by size. For each item the view calls
 * GetCategory, which reads the first item ID from apidl, computes a small integer and writes it
 * through rgCategoryIds. CompareCategory then orders those integers, and GetDescription copies a
 * heading. The categorizers get their data from the FileView they wrap: its current first
 * character, its shell-folder interfaces and its allocator.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices.ComTypes;

namespace LogicNP.FileViewControl
{
	#region CAlphabeticalCategorizer

	// For Alphabetical categorization
	internal class CAlphabeticalCategorizer : ICategorizer
	{
		FileView list;

		// Constructor
		//
		internal CAlphabeticalCategorizer(FileView list)
		{
			this.list = list;
		}

		int ICategorizer.GetDescription(IntPtr pszDesc, uint cch)
		{
			Win32.lstrcpyW(pszDesc, "Name");
			return Win32.S_OK;
		}

		unsafe int ICategorizer.GetCategory(Int32 cidl, IntPtr apidl, IntPtr rgCategoryIds)
		{
			// Letters map to ascending ids starting at 1 for 'A', so 'C' gives 3; anything that is
			// not a letter goes to id 0 and sorts before all letters.
			if (Char.IsLetter(list.currentItemFirstChar))
			{
				*((int *)(void*)rgCategoryIds) = 
					list.currentItemFirstChar - 'A' + 1;
			}
			else
			{
				*((int *)(void*)rgCategoryIds) = 0;
			}

			return Win32.S_OK;
		}

		// The heading of a group: the name is written into the inline name buffer of the
		// CATEGORY_INFO, which holds 260 characters.
		unsafe int ICategorizer.GetCategoryInfo(int dwCategoryId, CATEGORY_INFO* pci)
		{
			pci->cif = 0;
			Win32.lstrcpyW((IntPtr)(void*)&pci->wszName, (dwCategoryId > 0 ? ((char)('A' + dwCategoryId - 1)).ToString() : "Other"));
			return Win32.S_OK;
		}

		int ICategorizer.CompareCategory(int csfFlags, 
			int dwCategoryId1, int dwCategoryId2)
		{
			// The shell reads the low 16 bits of the result as a signed order, so ids 3 and 5 give
			// -2 and category 3 comes first.
			short category = (short)(dwCategoryId1 - dwCategoryId2);
			return Win32.MAKE_HRESULT(0, 0, category);
		}
	}
	#endregion

	#region CStrCategorizer

	// For the string categorizer used for "Type" column
	internal class CStrCategorizer : ICategorizer
	{
		FileView	list;
		int			currGroupID;
		int			iColumn;
		/// <summary>
		/// typeStrMap maps a column text to its group id, and typeStrArr holds that text at the
		/// index equal to the id, which CompareCategory relies on.
		/// </summary>
		Hashtable	typeStrMap = new Hashtable(10);
		ArrayList	typeStrArr = new ArrayList(10);

		internal CStrCategorizer(FileView list, int iColumn)
		{
			this.list = list;
			this.iColumn = iColumn;

			currGroupID = 0;
			// Id 0 is reserved for items whose column text cannot be read, so the first real text
			// gets id 1.
			typeStrArr.Add("Unspecified");	// Group 0
			currGroupID = 1;
		}

		// Public methods
		//
		public int GetDescription(IntPtr pszDesc, uint cch)
		{
			Win32.lstrcpyW(pszDesc, "Name");
			return Win32.S_OK;
		}

		public unsafe int GetCategory(Int32 cidl, IntPtr apidl, IntPtr rgCategoryIds)
		{
			SHELLDETAILS details = new SHELLDETAILS();

			// hr starts as a non-success value, so when neither isf2 nor isd is available the item
			// falls into group 0.
			int hr = 1;
			// Only the first pointer in apidl is read, so one item is categorized per call; isf2
			// is tried before isd.
			if(list.isf2 != null)
				hr = list.isf2.GetDetailsOf(Marshal.ReadIntPtr((IntPtr)(void*)apidl), (uint)iColumn, (IntPtr)(void*)&details);
			else if(list.isd != null)
				hr = list.isd.GetDetailsOf(Marshal.ReadIntPtr((IntPtr)(void*)apidl), iColumn, out details);

			if (hr != Win32.S_OK)
			{
				*((int *)(void*)rgCategoryIds) = 0;
				return Win32.S_OK;
			}

			unsafe
			{
				byte[]	bufStr = new byte[1000];
				fixed (byte * pBufStr = bufStr)
				{
					// The STRRET in details is passed with the item and the allocator to
					// Helper.GetStrFromStrRet, which fills bufStr; PtrToStringAuto then reads it
					// up to the first null.
					Helper.GetStrFromStrRet(Marshal.ReadIntPtr((IntPtr)(void*)apidl), &details.str, (IntPtr)(void*)pBufStr, list.lpMalloc);
					string strType = Marshal.PtrToStringAuto((IntPtr)(void*)pBufStr);

					// Ids follow first appearance: texts met in the order A, B, A get ids 1, 2, 1.
					if (typeStrMap.ContainsKey(strType))
					{
						// String exists in hash table already
						// therefore, use the existing group id
						*((int *)(void*)rgCategoryIds) = (int)typeStrMap[strType];
					}
					else
					{
						// String not in hash table
						// therefore, use make new group id
						*((int *)(void*)rgCategoryIds) = currGroupID;
						typeStrMap[strType] = currGroupID;
						typeStrArr.Add(strType);
						currGroupID++;
					}
				}
			}
			return Win32.S_OK;
		}

		// The heading of a group: the name is written into the inline name buffer of the
		// CATEGORY_INFO, which holds 260 characters.
		public unsafe int GetCategoryInfo(int dwCategoryId, CATEGORY_INFO* pci)
		{
			pci->cif = 0;
			Win32.lstrcpyW((IntPtr)(void*)&pci->wszName, (string)typeStrArr[dwCategoryId]);
			return Win32.S_OK;
		}

		public int CompareCategory(int csfFlags, int dwCategoryId1, int dwCategoryId2)
		{
			// Groups are ordered by their text through string.Compare, not by id, so the order
			// does not depend on which text was met first.
			short category = (short)string.Compare((string)typeStrArr[dwCategoryId1], (
				string)typeStrArr[dwCategoryId2]);
			return Win32.MAKE_HRESULT(0, 0, category);
		}
	}
	#endregion

	#region CDateCategorizer
	// Creates gouping categories which break up the "Date Modified" column
	// into categories ranging from "Today", "Yesterday", up to 
	// "lots of years ago"
	internal class CDateCategorizer : ICategorizer
	{
		FileView list;
		SHCOLUMNID scid;
		int iColumn;

		internal CDateCategorizer(FileView list, SHCOLUMNID scid, int iColumn)
		{
			this.list = list;
			this.scid = scid;
			this.iColumn = iColumn;
		}

		/// <summary>
		/// Category ids are these ordinals, and CompareCategory subtracts them, so groups appear in
		/// declaration order: Today first, future dates after LongTimeAgo, and Other last.
		/// </summary>
		enum DateCategory
		{
			Today,
			Yesterday,
			EarlierThisWeek,
			LastWeek,
			TwoWeeksAgo,
			EarlierThisMonth,
			LastMonth,
			TwoMonthsAgo,
			EarlierThisYear,
			LastYear ,
			TwoYearsAgo,
			LongTimeAgo,
			Tommorow ,
			TwoDaysFromNow,
			LaterThisWeek ,
			LaterThisMonth,
			NextMonth,
			LaterThisYear,
			NextYear,
			SometimeThisMillenia,
			Other
		}

		/// <summary>
		/// Entries line up with DateCategory by position.
		/// </summary>
		static string[] descriptions = 
			new string[]{"Today", "Yesterday", "Earlier this week", "Last week",
						"Two weeks ago", "Earlier this month", "Last month", 
						"Two months ago", "Earlier this year", "Last year", "Two years ago",
						 "A long time ago", "Tommorow", "Two days from now", 
						 "Later this week", "Later this month", "Next month", 
						 "Later this year", "Next year", "Sometime this millenia", 
						 "Unspecified"};


		// Public methods
		//
		int ICategorizer.GetDescription(IntPtr pszDesc, uint cch)
		{
			Win32.lstrcpyW(pszDesc, "Date");
			return Win32.S_OK;
		}

		/// <summary>
		/// Counts Sunday-started week rows in the month. i starts at the day number of the Saturday
		/// before dt's week, and each step of 7 that stays at 1 or more adds a row. For Wednesday
		/// the 10th, i starts at 6, so the result is 2.
		/// </summary>
		int GetWeekOfMonth(DateTime dt)
		{
			int week = 1; 
			for(int i=dt.Day - (int)dt.DayOfWeek - 1; i >= 1; i-= 7)
			{
				week++;
			}

			return week;
		}

		unsafe int ICategorizer.GetCategory(Int32 cidl, IntPtr apidl, IntPtr rgCategoryIds)
		{
			VARIANT variant = new VARIANT();

			unsafe
			{
				int * pIntCategort = (int *)(void*)rgCategoryIds;
			
				// We only display one item, therefore, cidl should always equals 1

				// Next, just call GetDetailsEx and go from there...
				int hr = 0;
				SHCOLUMNID scidTemp = scid;
				hr = list.isf2.GetDetailsEx(Marshal.ReadIntPtr((IntPtr)(void*)apidl), 
					(IntPtr)(void*)&scidTemp, (IntPtr)(void*)&variant);
				// A zero variant type means the value is empty, which is handled like a failed
				// call and lands in Other.
				if ((hr == Win32.S_OK) && ((ushort)variant.vt != 0))
				{
					// The value is read as an OLE Automation date, a double counting days, and
					// compared with the local current time.
					DateTime dateFile = DateTime.FromOADate(variant.GetDouble());
					DateTime currDate = DateTime.Now;

					// Tests go from coarsest to finest: year first, then month within the same
					// year, then week row, then day, so the month test never compares across
					// years.
					if (dateFile.Year != currDate.Year)
					{
						// One year back gives LastYear, two TwoYearsAgo and more LongTimeAgo; one
						// year ahead gives NextYear and more SometimeThisMillenia.
						int yearDiff = currDate.Year - dateFile.Year;

						if (yearDiff >= 0)
						{
							if (yearDiff == 1)
							{
								*pIntCategort = (int )DateCategory.LastYear;
							}
							else if (yearDiff == 2)
							{
								*pIntCategort = (int )DateCategory.TwoYearsAgo ;
							}
							else
							{
								*pIntCategort = (int )DateCategory.LongTimeAgo;
							}
						}
						else
						{
							if (yearDiff== -1)
							{
								*pIntCategort = (int )DateCategory.NextYear;
							}
							else
							{
								*pIntCategort = (int )DateCategory.SometimeThisMillenia;
							}	
						}
					}
					else if (dateFile.Month != currDate.Month)
					{
						// Both years are the same, but the months are different

						int monthDiff = currDate.Month - dateFile.Month;

						if (monthDiff >= 0)
						{
							if (monthDiff == 1)
							{
								*pIntCategort = (int )DateCategory.LastMonth;
							}
							else if(monthDiff == 2)
							{
								*pIntCategort = (int )DateCategory.TwoMonthsAgo ;
							}
							else
							{
								*pIntCategort = (int )DateCategory.EarlierThisYear;
							}
						}
						else
						{
							if(monthDiff == -1)
							{
								*pIntCategort = (int )DateCategory.NextMonth;
							}
							else
							{
								*pIntCategort = (int )DateCategory.LaterThisYear;
							}	
						}
					}
					else
					{
						// They're in the same year and month
						// Compare the number of weeks

						int weekFile = GetWeekOfMonth(dateFile);
						// Because weeks are rows of the month, a Saturday-the-6th file seen on
						// Sunday the 7th is in row 1 against row 2 and goes to LastWeek, not
						// Yesterday.
						int weekCurr = GetWeekOfMonth(currDate);

						if (weekCurr != weekFile)
						{
							// Get the weeks different
							int weekDiff = weekCurr - weekFile;

							if (weekDiff > 0)
							{
								if (weekDiff == 1)
								{
									*pIntCategort = (int )DateCategory.LastWeek;
								}
								else if (weekDiff == 2)
								{
									*pIntCategort = (int )DateCategory.TwoWeeksAgo;
								}
								else
								{
									*pIntCategort = (int )DateCategory.EarlierThisMonth;
								}
							}
							else
							{
								*pIntCategort = (int )DateCategory.LaterThisMonth ;
							}
						}
						else
						{
							// The weeks are the same; now get the days				
							int dayDiff = currDate.Day - dateFile.Day;

							// Within the same row, two or more past days give EarlierThisWeek and
							// three or more future days give LaterThisWeek.
							if(dayDiff == 0)
							{
								*pIntCategort = (int )DateCategory.Today;
							}
							else if (dayDiff > 0)
							{
								// currDate is bigger (earlier)
								if (dayDiff == 1)
								{
									*pIntCategort = (int )DateCategory.Yesterday;
								}
								else
								{
									// Has to be greater than two days
									*pIntCategort = (int )DateCategory.EarlierThisWeek;
								}
							}
							else
							{
								// dayDiff is negative
								if (dayDiff == -1)
								{
									*pIntCategort = (int )DateCategory.Tommorow;
								}
								else if (dayDiff == -2)
								{
									*pIntCategort = (int )DateCategory.TwoDaysFromNow;
								}
								else
								{
									*pIntCategort = (int )DateCategory.LaterThisWeek ;
								}
							}
						}
					}
				}
				else
				{
					// Got an error, put this dude in "Unspecified"
					*pIntCategort = (int )DateCategory.Other;
				}
			
			}
			
			return Win32.S_OK;
		}

		// The heading of a group: the name is written into the inline name buffer of the
		// CATEGORY_INFO, which holds 260 characters.
		unsafe int ICategorizer.GetCategoryInfo(int dwCategoryId, CATEGORY_INFO* pci)
		{
			pci->cif = 0;
			Win32.lstrcpyW((IntPtr)(void*)&pci->wszName, descriptions[dwCategoryId]);
			return Win32.S_OK;
		}

		int ICategorizer.CompareCategory(int csfFlags, 
			int dwCategoryId1, int dwCategoryId2)
		{
			short category = (short)(dwCategoryId1 - dwCategoryId2);
			return Win32.MAKE_HRESULT(0, 0, category);
		}
	}

	#endregion

	#region CSizeCategorizer
	// Creates gouping categories which break up the "Size" column
	// into categories ranging from "Zero" to "Gigantic"
	internal class CSizeCategorizer : ICategorizer
	{
		/// <summary>
		/// The size thresholds below are in bytes with 1024-byte units, so 30*KB is 30,720 and MB
		/// is 1,048,576.
		/// </summary>
		const ulong KB = 1024;
		const ulong MB = (KB * KB);
		const ulong GB = (KB * KB * KB);		

		/// <summary>
		/// Folder and Unspecified come last, so folders and unreadable sizes sort after every real
		/// size.
		/// </summary>
		enum SizeCategory
		{
			Zero,
			Tiny,
			Small,
			Medium,
			Large,
			Huge,
			Gigantic,
			Folder,
			Unspecified
		}

		FileView list;
		SHCOLUMNID scid;
		int iColumn;

		internal CSizeCategorizer(FileView list, SHCOLUMNID scid, int iColumn)
		{
			this.list = list;
			this.scid = scid;
			this.iColumn = iColumn;
		}


		static string[] descriptions = new string[]{"Zero", "Tiny", "Small", "Medium", "Large", 
					   "Huge", "Gigantic", "Folders", "Unspecified"};

		// Public methods
		//
		int ICategorizer.GetDescription(IntPtr pszDesc, uint cch)
		{
			Win32.lstrcpyW(pszDesc, "Size");
			return Win32.S_OK;
		}

		unsafe int ICategorizer.GetCategory(Int32 cidl, IntPtr apidl, IntPtr rgCategoryIds)
		{
			VARIANT v = new VARIANT();

			unsafe
			{
				int * pIntCategort = (int *)(void*)rgCategoryIds;
			
				// We only display one item, therefore, cidl should always equals 1
				
				// First, check and see whether this item is a folder; 
				// IF it is, put it in the "Folders" category
				ItemAttributes attributes = ItemAttributes.IsFolder | ItemAttributes.FileSystem | ItemAttributes.Stream;
				// attributes goes in as the set of flags asked for and comes back filled in for
				// the single item; list.IsFolder then decides whether it is a folder.
				list.isf2.GetAttributesOf(1,
					apidl, ref attributes);
				
				if (list.IsFolder(attributes))
				{
					*pIntCategort = (int )SizeCategory.Folder;
				}
				else
				{
					// If it isn't a folder, go ahead with the categorization

					// Next, just call GetDetailsEx and go from there...
					int hr = 0;
					SHCOLUMNID scidTemp = scid;
					hr = list.isf2.GetDetailsEx(Marshal.ReadIntPtr((IntPtr)(void*)apidl), 
						(IntPtr)(void*)&scidTemp, (IntPtr)(void*)&v);
					if ((hr == Win32.S_OK)  && ((ushort)v.vt != 0))
					{
						// Each test is an upper bound tried in order; 200,000 bytes is above
						// 130*KB (133,120) and stops at MB, giving Medium.
						ulong size = v.GetULong();
						
						if(size == 0)
						{
							// Zero size
							*pIntCategort = (int )SizeCategory.Zero;
						}
						else if (size <= 30*KB)
						{
							// Tiny
							*pIntCategort = (int )SizeCategory.Tiny;
						}
						else if (size <= 130*KB)
						{
							// Small
							*pIntCategort = (int )SizeCategory.Small;
						}
						else if (size <= MB)
						{
							// Medium
							*pIntCategort = (int )SizeCategory.Medium;
						}
						else if (size <= 20*MB)
						{
							// Large
							*pIntCategort = (int )SizeCategory.Large;
						}
						else if (size <= 500*MB)
						{
							// Huge
							*pIntCategort = (int )SizeCategory.Huge;
						}
						else
						{
							// Gigantic
							*pIntCategort = (int )SizeCategory.Gigantic;
						}					
						
					}
					else
					{
						// Got an error, put this dude in "Unspecified"
						*pIntCategort = (int )SizeCategory.Unspecified;
					}
				}
			}
			
			return Win32.S_OK;
		}

		// The heading of a group: the name is written into the inline name buffer of the
		// CATEGORY_INFO, which holds 260 characters.
		unsafe int ICategorizer.GetCategoryInfo(int dwCategoryId, CATEGORY_INFO* pci)
		{
			pci->cif = 0;
			Win32.lstrcpyW((IntPtr)(void*)&pci->wszName, descriptions[dwCategoryId]);
			return Win32.S_OK;
		}

		int ICategorizer.CompareCategory(int csfFlags, 
			int dwCategoryId1, int dwCategoryId2)
		{
			short category = (short)(dwCategoryId1 - dwCategoryId2);
			return Win32.MAKE_HRESULT(0, 0, category);
		}
	}
	#endregion
}
