/*
 * Keeps a table of localized interface text, filled with English when constructed and switched to
 * another language by SetCulture. A culture is matched by finding a language name inside the
 * culture's lowercased English name, so IsCultureSupported and SetCulture must keep the same list,
 * in the same order.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Resources;
using System.Security.Permissions;

namespace LogicNP.FolderViewControl
{
	public class StringResourceManager
	{
		/// <summary>
		/// StringDictionary lowercases its keys, so lookups ignore case, and reading a missing key
		/// returns null.
		/// </summary>
		StringDictionary resources = new StringDictionary();

		internal StringResourceManager()
		{
			SetupEnglishStrings();
		}

		/// <summary>
		/// This value is both the lookup key and the English text.
		/// </summary>
		public static string STR_NEWFOLDER = "New folder";


		public string this[string key]
		{
			get { return resources[key]; }
			set { resources[key] = value; }
		}

		public bool IsCultureSupported(CultureInfo cultureInfo)
		{
			string s = cultureInfo.EnglishName.ToLower();
			// The first match wins. For example, "German (Switzerland)" lowercases to "german
			// (switzerland)", which contains "german".
			if (s.IndexOf("english") != -1)
				return true;
			else if (s.IndexOf("german") != -1)
				return true;
			else if (s.IndexOf("french") != -1)
				return true;
			else if (s.IndexOf("spanish") != -1)
				return true;
			else if (s.IndexOf("italian") != -1)
				return true;
			else if (s.IndexOf("portuguese") != -1)
				return true;
			else if (s.IndexOf("dutch") != -1)
				return true;
			else if (s.IndexOf("russian") != -1)
				return true;
			return false;
		}

		public bool SetCulture(CultureInfo cultureInfo)
		{
			string s = cultureInfo.EnglishName.ToLower();
			if (s.IndexOf("english") != -1)
			{
				SetupEnglishStrings();
				return true;
			}
			else if (s.IndexOf("german") != -1)
			{
				SetupGermanStrings();
				return true;
			}
			else if (s.IndexOf("french") != -1)
			{
				SetupFrenchStrings();
				return true;
			}
			else if (s.IndexOf("spanish") != -1)
			{
				SetupSpanishStrings();
				return true;
			}
			else if (s.IndexOf("italian") != -1)
			{
				SetupItalianStrings();
				return true;
			}
			else if (s.IndexOf("portuguese") != -1)
			{
				SetupPortugueseStrings();
				return true;
			}
			else if (s.IndexOf("dutch") != -1)
			{
				SetupDutchStrings();
				return true;
			}
			else if (s.IndexOf("russian") != -1)
			{
				SetupRussianStrings();
				return true;
			}
			// If no language matches, the strings loaded before stay in place.
			return false;
		}


		/// <summary>
		/// Each setup method writes the same key, so loading a language replaces the earlier value
		/// instead of adding a new entry.
		/// </summary>
		void SetupEnglishStrings()
		{
			resources[STR_NEWFOLDER] = "New folder";
		}

		void SetupGermanStrings()
		{
			resources[STR_NEWFOLDER] = "Neuer Ordner";
		}

		void SetupFrenchStrings()
		{
			resources[STR_NEWFOLDER] = "Nouveau dossier";
		}

		void SetupSpanishStrings()
		{
			resources[STR_NEWFOLDER] = "nueva carpeta";
		}

		void SetupItalianStrings()
		{
			resources[STR_NEWFOLDER] = "Nuova cartella";
		}

		void SetupPortugueseStrings()
		{
			resources[STR_NEWFOLDER] = "nova pasta";
		}

		void SetupDutchStrings()
		{
			resources[STR_NEWFOLDER] = "Nieuwe map";
		}

		void SetupRussianStrings()
		{
			resources[STR_NEWFOLDER] = "Новая папка";
		}
	}
}
