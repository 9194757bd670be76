/*
 * Keeps UI strings in a StringDictionary that starts with the English set. SetCulture overwrites
 * it key by key when another language is picked. SetCulture and IsCultureSupported both lowercase
 * the culture's English name and test the same substrings in the same order, so the two lists must
 * be kept in step.
 */
using System;


using System.Collections.Specialized;

using System.Globalization;



namespace LogicNP.FolderViewControl

{
	public class StringResourceManager

	{

		private System.Collections.Specialized.StringDictionary sd = new System.Collections.Specialized.StringDictionary();



		internal StringResourceManager()

		{

			LoadEnglishStrings();

		}



		/// <summary>
		/// StringDictionary keys are case-insensitive, and a key never set reads as null. A value
		/// set here is overwritten by a later SetCulture for any key that language loads.
		/// </summary>
		public string this[string key]

		{

			get { return sd[key]; }

			set { sd[key] = value; }

		}



		public bool IsCultureSupported(System.Globalization.CultureInfo cultureInfo)

		{

			string culture = cultureInfo.EnglishName.ToLower();



			if (culture.IndexOf("english") != -1)

				return true;



			if (culture.IndexOf("german") != -1)

				return true;



			if (culture.IndexOf("italian") != -1)

				return true;



			if (culture.IndexOf("polish") != -1)

				return true;



			if (culture.IndexOf("norwegian") != -1)

				return true;



			if (culture.IndexOf("spanish") != -1)

				return true;



			if (culture.IndexOf("french") != -1)

				return true;



			if (culture.IndexOf("dutch") != -1)

				return true;



	       	 	return false;

		}



		/// <summary>
		/// The first substring hit wins: "German (Switzerland)" becomes "german (switzerland)",
		/// contains "german" and loads the German text. An unmatched culture returns false and
		/// leaves the current strings in place.
		/// </summary>
		public bool SetCulture(System.Globalization.CultureInfo cultureInfo)

		{

			string culture = cultureInfo.EnglishName.ToLower();



			if (culture.IndexOf("english") != -1)

			{

				LoadEnglishStrings();

				return true;

			}



			if (culture.IndexOf("german") != -1)

			{

				LoadGermanStrings();

				return true;

			}



			if (culture.IndexOf("italian") != -1)

			{

				LoadItalianStrings();

				return true;

			}



			if (culture.IndexOf("polish") != -1)

			{

				LoadPolishStrings();

				return true;

			}



			if (culture.IndexOf("norwegian") != -1)

			{

				LoadNorwegianStrings();

				return true;

			}



			if (culture.IndexOf("spanish") != -1)

			{

				LoadSpanishStrings();

				return true;

			}



			if (culture.IndexOf("french") != -1)

			{

				LoadFrenchStrings();

				return true;

			}



			if (culture.IndexOf("dutch") != -1)

			{

				LoadDutchStrings();

				return true;

			}



			return false;

		}



		/// <summary>
		/// The key every loader writes; callers read the localized new-folder caption through it.
		/// </summary>
		public static string         STR_NEWFOLDER                = "STR_NEWFOLDER";



		private void LoadEnglishStrings()

		{

			sd[STR_NEWFOLDER]					= "New Folder";

		}



		private void LoadFrenchStrings()

		{

			sd[STR_NEWFOLDER]					= "Nouveau dossier";

		}



		private void LoadSpanishStrings()

		{

			sd[STR_NEWFOLDER]					= "Nueva carpeta";

		}



		private void LoadGermanStrings()

		{

			sd[STR_NEWFOLDER]					= "Neuer Ordner";

		}



		private void LoadItalianStrings()

		{

			sd[STR_NEWFOLDER]					= "Nuova Cartella";

		}



		private void LoadPolishStrings()

		{

			sd[STR_NEWFOLDER]					= "Nowy Folder";

		}



		private void LoadNorwegianStrings()

		{

			sd[STR_NEWFOLDER]					= "Ny Mappe";

		}



		private void LoadDutchStrings()

		{

			sd[STR_NEWFOLDER]					= "Nieuwe map";

		}

	}

}
