/*
 * Holds the control's localizable strings in a StringDictionary keyed by names such as
 * STR_NEWFOLDER. The constructor fills it with English text. SetCulture picks a language by
 * searching the lower-cased English name of the culture for a language word, then overwrites the
 * entry with that language's text. IsCultureSupported runs the same tests without changing
 * anything. Both return false for other cultures, and the current strings stay in place.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;

namespace LogicNP.FolderViewControl
{
	public class StringResourceManager
	{
		private StringDictionary			strings					= new StringDictionary();

		internal StringResourceManager()
		{
			SetDefaultLanguage();
		}

		/// <summary>
		/// Key under which every Set…Language method stores the new-folder label.
		/// </summary>
		public static string STR_NEWFOLDER		=       "NEWFOLDER";

		/// <summary>
		/// Reads and writes go straight to the dictionary, so callers can override or add entries.
		/// StringDictionary lower-cases keys, so lookup ignores case, and a missing key yields
		/// null.
		/// </summary>
		public string this [string key]
		{
			get
			{
				return strings[key];
			}
			set
			{
				strings[key] = value;
			}
		}
	
		public bool IsCultureSupported(CultureInfo cultureInfo)
		{
			string s = cultureInfo.EnglishName.ToLower();

            if (s.IndexOf("english") != -1)
				return true;
			if (s.IndexOf("korean") != -1)
				return true;
			if (s.IndexOf("japanese") != -1)
				return true;
			if (s.IndexOf("chinese (traditional)") != -1)
				return true;
			if (s.IndexOf("chinese (simplified)") != -1)
				return true;
			if (s.IndexOf("french") != -1)
				return true;
			if (s.IndexOf("dutch") != -1)
				return true;
            if (s.IndexOf("german") != -1)
				return true;

			return false;
		}

		public bool SetCulture(CultureInfo cultureInfo)
		{
			string s = cultureInfo.EnglishName.ToLower();

            // Tests run in this order and the first match wins; for example "English (United
            // States)" contains "english" and restores the default text.
            if (s.IndexOf("english") != -1)
			{
				SetDefaultLanguage();
				return true;
			}
			if (s.IndexOf("korean") != -1)
			{
				SetKoreanLanguage();
				return true;
			}
			if (s.IndexOf("japanese") != -1)
			{
				SetJapaneseLanguage();
				return true;
			}
			if (s.IndexOf("chinese (traditional)") != -1)
			{
				SetZh_TWLanguage();
				return true;
			}
			if (s.IndexOf("chinese (simplified)") != -1)
			{
				SetZh_CNLanguage();
				return true;
			}
			if (s.IndexOf("french") != -1)
			{
				SetFrenchLanguage();
				return true;
			}
			if (s.IndexOf("dutch") != -1)
			{
				SetDutchLanguage();
				return true;
			}
            if (s.IndexOf("german") != -1)
			{
				SetGermanLanguage();
				return true;
			}

			return false;
		}

        private void SetDefaultLanguage()
        {
            strings[STR_NEWFOLDER] = "New Folder";
        }

        private void SetGermanLanguage()
        {
            strings[STR_NEWFOLDER] = "Neuer Ordner";
        }

		private void SetDutchLanguage()
		{
			strings[STR_NEWFOLDER] = "Nieuwe Map";
		}

		private void SetZh_CNLanguage()
		{
			strings[STR_NEWFOLDER] = "新文件夹";
		}

		private void SetZh_TWLanguage()
		{
			strings[STR_NEWFOLDER] = "新文件夾";
		}

		private void SetJapaneseLanguage()
		{
			strings[STR_NEWFOLDER] = "新規フォルダ";
		}

		private void SetKoreanLanguage()
		{
			strings[STR_NEWFOLDER] = "새 폴더";
		}

		private void SetFrenchLanguage()
		{
			strings[STR_NEWFOLDER] = "Nouveau dossier";
		}
	}
}
