/*
 * Holds the file view's menu and column captions as a key-to-text dictionary and switches them
 * among eight languages at runtime. The constructor fills the dictionary with English text.
 * SetCulture picks a language by searching the culture's lowercased English name for a language
 * word, then calls the matching loader, which overwrites the captions. IsCultureSupported runs the
 * same search without changing anything, so the two word lists must stay in the same order and
 * content. Callers read and write captions through the string indexer, using the public static key
 * fields as keys.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Collections.Specialized;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Provides support for retrieving string resources at runtime for
	/// supported cultures (other than the default).
	/// </summary>
	public class StringResourceManager
	{
		/// <summary>
		/// Shared by the indexer and every loader. A StringDictionary compares keys
		/// case-insensitively, so "str_view" and "STR_VIEW" reach the same entry.
		/// </summary>
		private StringDictionary	sd		= new StringDictionary();

		/// <summary>
		/// Creates an instance of the object with the English strings loaded.
		/// </summary>
		internal StringResourceManager()
		{
			// Loading English here means a lookup never returns null for a built-in key, even if
			// SetCulture is never called or is called with an unsupported culture.
			LoadEnglishStrings();
		}

		/// <summary>
		/// Reads or replaces one caption by key. A get with a key that was never stored returns
		/// null rather than throwing. A set adds or overwrites the entry. The next SetCulture
		/// overwrites any caption the loaders cover, but an extra key added here survives culture
		/// changes.
		/// </summary>
		public string this[string key]
		{
			get
			{
				return sd[key];
			}
			set
			{
				sd[key] = value;
			}
		}

		/// <summary>
		/// Answers whether SetCulture would accept the culture, without touching the stored
		/// captions. It matches substrings of the English name, so region variants pass. For
		/// example, "French (Canada)" lowercases to "french (canada)", which contains "french" and
		/// returns true. A culture whose English name has none of the eight words, such as the
		/// invariant culture, returns false. A null argument throws before any test.
		/// </summary>
		public bool IsCultureSupported(CultureInfo cultureInfo)
		{
			string	en	= cultureInfo.EnglishName.ToLower();
	
			// The order of these tests mirrors SetCulture. Adding a language means adding the same
			// word here and a matching branch and loader there.
			if (en.IndexOf("english") != -1)
				return true;

			if (en.IndexOf("german") != -1)
				return true;

			if (en.IndexOf("italian") != -1)
				return true;

			if (en.IndexOf("polish") != -1)
				return true;

			if (en.IndexOf("norwegian") != -1)
				return true;

			if (en.IndexOf("spanish") != -1)
				return true;

			if (en.IndexOf("french") != -1)
				return true;

			if (en.IndexOf("dutch") != -1)
				return true;

			return false;
		}

		/// <summary>
		/// Replaces the captions with those of the first language word found in the lowercased
		/// English name, and returns true. Returns false and leaves the current captions in place
		/// when no word matches. For example, "German (Switzerland)" lowercases to "german
		/// (switzerland)", which matches the second test, so the German loader runs.
		/// </summary>
		public bool SetCulture(CultureInfo cultureInfo)
		{
			string	en	= cultureInfo.EnglishName.ToLower();
	
			// The tests run in a fixed order and the first match wins. That only matters if an
			// English name contained two of these words.
			if (en.IndexOf("english") != -1)
			{
				LoadEnglishStrings();
				return true;
			}

			if (en.IndexOf("german") != -1)
			{
				LoadGermanStrings();
				return true;
			}

			if (en.IndexOf("italian") != -1)
			{
				LoadItalianStrings();
				return true;
			}

			if (en.IndexOf("polish") != -1)
			{
				LoadPolishStrings();
				return true;
			}

			if (en.IndexOf("norwegian") != -1)
			{
				LoadNorwegianStrings();
				return true;
			}

			if (en.IndexOf("spanish") != -1)
			{
				LoadSpanishStrings();
				return true;
			}

			if (en.IndexOf("french") != -1)
			{
				LoadFrenchStrings();
				return true;
			}

			if (en.IndexOf("dutch") != -1)
			{
				LoadDutchStrings();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each loader assigns the same 28 keys, one per static key field. Switching cultures
		/// therefore replaces every built-in caption and leaves no text from the previous language
		/// behind. A new key must be added to all eight loaders, or it keeps whatever text the last
		/// loader to set it left.
		/// </summary>
		private void LoadEnglishStrings()
		{
			// An ampersand marks the following letter as the Windows Forms access key for menu
			// text, so "&View" shows View with V as the mnemonic.
			sd[STR_VIEW] = "&View";
			sd[STR_ASWEBSITE] = "As &Web Page";
			sd[STR_THUMBNAILS] = "&Thumbnails";
			sd[STR_LARGEICONS] = "Icons";
			sd[STR_SMALLICONS] = "S&mall Icons";
			sd[STR_LIST] = "&List";
			sd[STR_DETAILS] = "&Details";
			sd[STR_TILES] = "Tiles";
			sd[STR_ARRANGEICONS] = "Arrange &Icons By";
			sd[STR_NAME] = "By &Name";
			sd[STR_TYPE] = "By &Type";
			sd[STR_SIZE] = "By Si&ze";
			sd[STR_DATE] = "By &Date";
			sd[STR_AUTOARRANGE] = "&Auto Arrange";
			sd[STR_LINEUPICONS] = "Line &Up Icons";
			sd[STR_REFRESH] = "Re&fresh";
			sd[STR_PASTE] = "&Paste";
			sd[STR_PASTESHORTCUT] = "Paste &Shortcut";
			sd[STR_NEW] = "New";
			sd[STR_FOLDER] = "Folder";
			sd[STR_SHORTCUT] = "Shortcut";
			sd[STR_PROPERTIES] = "P&roperties";
			sd[STR_SHOWINGROUPS] = "Show in Groups";
			sd[STR_COLUMNNAME_NAME] = "Name";
			sd[STR_COLUMNNAME_SIZE] = "Size";
			sd[STR_COLUMNNAME_TYPE] = "Type";
			sd[STR_COLUMNNAME_DATEMODIFIED] = "Date Modified";
			sd[STR_NEWFOLDER] = "New Folder";
		}

		/// <summary>
		/// Unlike the English set, these captions carry no ampersands, so the menu items get no
		/// access-key letters.
		/// </summary>
		private void LoadFrenchStrings()
		{
			sd[STR_VIEW] = "Affichage";
			sd[STR_ASWEBSITE] = "En tant que page Web";
			sd[STR_THUMBNAILS] = "Miniatures";
			sd[STR_LARGEICONS] = "Icônes";
			sd[STR_SMALLICONS] = "Petites icônes";
			sd[STR_LIST] = "Liste";
			sd[STR_DETAILS] = "Détails";
			sd[STR_TILES] = "Mosaïques";
			sd[STR_ARRANGEICONS] = "Réorganiser les icônes par";
			sd[STR_NAME] = "Nom";
			sd[STR_TYPE] = "Type";
			sd[STR_SIZE] = "Taille";
			sd[STR_DATE] = "Modifié le";
			sd[STR_AUTOARRANGE] = "Réorganisation automatique";
			sd[STR_LINEUPICONS] = "Line Up Icônes";
			sd[STR_REFRESH] = "Actualiser";
			sd[STR_PASTE] = "Coller";
			sd[STR_PASTESHORTCUT] = "Coller le raccourci";
			sd[STR_NEW] = "Nouveau";
			sd[STR_FOLDER] = "Dossier";
			sd[STR_SHORTCUT] = "Raccourci";
			sd[STR_PROPERTIES] = "Propriétés";
			sd[STR_SHOWINGROUPS] = "Afficher par groupe";
			sd[STR_COLUMNNAME_NAME] = "Nom";
			sd[STR_COLUMNNAME_SIZE] = "Taille";
			sd[STR_COLUMNNAME_TYPE] = "Type";
			sd[STR_COLUMNNAME_DATEMODIFIED] = "Date de modification";
			sd[STR_NEWFOLDER] = "Nouveau dossier";
		}

		/// <summary>
		/// Like the French set, these captions have no access-key ampersands.
		/// </summary>
		private void LoadSpanishStrings()
		{
			sd[STR_VIEW] = "Ver";
			sd[STR_ASWEBSITE] = "Como página web";
			sd[STR_THUMBNAILS] = "Vista en miniatura";
			sd[STR_LARGEICONS] = "Iconos";
			sd[STR_SMALLICONS] = "Iconos pequeños";
			sd[STR_LIST] = "Lista";
			sd[STR_DETAILS] = "Detalles";
			sd[STR_TILES] = "Mosaicos";
			sd[STR_ARRANGEICONS] = "Organizar iconos";
			sd[STR_NAME] = "Nombre";
			sd[STR_TYPE] = "Tipo";
			sd[STR_SIZE] = "Tamaño";
			sd[STR_DATE] = "Modificado";
			sd[STR_AUTOARRANGE] = "Organización automática";
			sd[STR_LINEUPICONS] = "Línea de iconos";
			sd[STR_REFRESH] = "Actualizar";
			sd[STR_PASTE] = "Pegar";
			sd[STR_PASTESHORTCUT] = "Pegar acceso directo";
			sd[STR_NEW] = "Nuevo";
			sd[STR_FOLDER] = "Carpeta";
			sd[STR_SHORTCUT] = "Acceso directo";
			sd[STR_PROPERTIES] = "Propiedades";
			sd[STR_SHOWINGROUPS] = "Mostrar en grupos";
			sd[STR_COLUMNNAME_NAME] = "Nombre";
			sd[STR_COLUMNNAME_SIZE] = "Tamaño";
			sd[STR_COLUMNNAME_TYPE] = "Tipo";
			sd[STR_COLUMNNAME_DATEMODIFIED] = "Fecha de modificación";
			sd[STR_NEWFOLDER] = "Nueva carpeta";
		}

		/// <summary>
		/// Some values here, such as the tiles and show-in-groups captions, are the same text as
		/// the English ones.
		/// </summary>
		private void LoadGermanStrings()
		{
			sd[STR_VIEW] = "Ansicht";
			sd[STR_ASWEBSITE] = "Als Webseite";
			sd[STR_THUMBNAILS] = "Miniaturansicht";
			sd[STR_LARGEICONS] = "Symbole";
			sd[STR_SMALLICONS] = "Kleine Symbole";
			sd[STR_LIST] = "Liste";
			sd[STR_DETAILS] = "Details";
			sd[STR_TILES] = "Tiles";
			sd[STR_ARRANGEICONS] = "Symbole anordnen nach";
			sd[STR_NAME] = "Name";
			sd[STR_TYPE] = "Typ";
			sd[STR_SIZE] = "Größe";
			sd[STR_DATE] = "Änderungsdatum";
			sd[STR_AUTOARRANGE] = "Automatisch anordnen";
			sd[STR_LINEUPICONS] = "Symbole ausrichten";
			sd[STR_REFRESH] = "Aktualisieren";
			sd[STR_PASTE] = "Einfügen";
			sd[STR_PASTESHORTCUT] = "Verknüpfung einfügen";
			sd[STR_NEW] = "Neu";
			sd[STR_FOLDER] = "Ordner";
			sd[STR_SHORTCUT] = "Verknüpfung";
			sd[STR_PROPERTIES] = "Eigenschaften";
			sd[STR_SHOWINGROUPS] = "Show in Groups";
			sd[STR_COLUMNNAME_NAME] = "Name";
			sd[STR_COLUMNNAME_SIZE] = "Größe";
			sd[STR_COLUMNNAME_TYPE] = "Typ";
			sd[STR_COLUMNNAME_DATEMODIFIED] = "Änderungsdatum";
			sd[STR_NEWFOLDER] = "Neuer Ordner";
		}

		private void LoadItalianStrings()
		{
			sd[STR_VIEW] = "Visualizza";
			sd[STR_ASWEBSITE] = "Come pagina web";
			sd[STR_THUMBNAILS] = "Anteprima";
			sd[STR_LARGEICONS] = "Icone";
			sd[STR_SMALLICONS] = "Icone piccole";
			sd[STR_LIST] = "Elenco";
			sd[STR_DETAILS] = "Dettagli";
			sd[STR_TILES] = "Tiles";
			sd[STR_ARRANGEICONS] = "Disponi icone per";
			sd[STR_NAME] = "Nome";
			sd[STR_TYPE] = "Tipo";
			sd[STR_SIZE] = "Dimensione";
			sd[STR_DATE] = "Ultima modifica";
			sd[STR_AUTOARRANGE] = "Disposizione automatica";
			sd[STR_LINEUPICONS] = "Allinea icone";
			sd[STR_REFRESH] = "Aggiorna";
			sd[STR_PASTE] = "Incolla";
			sd[STR_PASTESHORTCUT] = "Incolla collegamento";
			sd[STR_NEW] = "Nuovo";
			sd[STR_FOLDER] = "Cartella";
			sd[STR_SHORTCUT] = "Collegamento";
			sd[STR_PROPERTIES] = "Proprietà";
			sd[STR_SHOWINGROUPS] = "Show in Groups";
			sd[STR_COLUMNNAME_NAME] = "Nome";
			sd[STR_COLUMNNAME_SIZE] = "Dimensione";
			sd[STR_COLUMNNAME_TYPE] = "Tipo";
			sd[STR_COLUMNNAME_DATEMODIFIED] = "Ultima modifica";
			sd[STR_NEWFOLDER] = "Nuova Cartella";
		}

		/// <summary>
		/// The ampersand positions here differ from the English set because they follow the Polish
		/// words.
		/// </summary>
		private void LoadPolishStrings()
		{
			// "W&idok" makes i the access key rather than the first letter.
			sd[STR_VIEW] = "W&idok";
			sd[STR_ASWEBSITE] = "Jako stronę sieci Web";
			sd[STR_THUMBNAILS] = "&Miniatury";
			sd[STR_LARGEICONS] = "&Ikony";
			sd[STR_SMALLICONS] = "M&ałe ikony";
			sd[STR_LIST] = "&Lista";
			sd[STR_DETAILS] = "&Szczegóły";
			sd[STR_TILES] = "&Kafelki";
			sd[STR_ARRANGEICONS] = "&Rozmieść ikony według";
			sd[STR_NAME] = "&Nazwa";
			sd[STR_TYPE] = "&Typ";
			sd[STR_SIZE] = "&Rozmiar";
			sd[STR_DATE] = "&Zmodyfikowany";
			sd[STR_AUTOARRANGE] = "&Autorozmieszczanie";
			sd[STR_LINEUPICONS] = "Szereguj i&kony";
			sd[STR_REFRESH] = "&Odśwież";
			sd[STR_PASTE] = "Wkl&ej";
			sd[STR_PASTESHORTCUT] = "Wklej &skrót";
			sd[STR_NEW] = "Nowy";
			sd[STR_FOLDER] = "&Folder";
			sd[STR_SHORTCUT] = "&Skrót";
			sd[STR_PROPERTIES] = "&Właściwości";
			sd[STR_SHOWINGROUPS] = "&Pokaż w grupach";
			sd[STR_COLUMNNAME_NAME] = "Nazwa";
			sd[STR_COLUMNNAME_SIZE] = "Rozmiar";
			sd[STR_COLUMNNAME_TYPE] = "Typ";
			sd[STR_COLUMNNAME_DATEMODIFIED] = "Data modyfikacji";
			sd[STR_NEWFOLDER] = "Nowy Folder";
		}

		/// <summary>
		/// The Norwegian set also places its own ampersands. Some keys, such as the list and new
		/// captions, have none.
		/// </summary>
		private void LoadNorwegianStrings()
		{
			sd[STR_VIEW] = "&Vis som";
			sd[STR_ASWEBSITE] = "&Webside";
			sd[STR_THUMBNAILS] = "Miniatyr&bilde";
			sd[STR_LARGEICONS] = "&Side ved side";
			sd[STR_SMALLICONS] = "Ikon&er";
			sd[STR_LIST] = "Liste";
			sd[STR_DETAILS] = "&Detaljer";
			sd[STR_TILES] = "Tiles";
			sd[STR_ARRANGEICONS] = "Ordne &Ikoner etter";
			sd[STR_NAME] = "&Navn";
			sd[STR_TYPE] = "&Type";
			sd[STR_SIZE] = "Stø&rrelse";
			sd[STR_DATE] = "Dat&o";
			sd[STR_AUTOARRANGE] = "Ordne &Automatisk";
			sd[STR_LINEUPICONS] = "&Juster til rutenett";
			sd[STR_REFRESH] = "O&ppdater";
			sd[STR_PASTE] = "&Lim inn";
			sd[STR_PASTESHORTCUT] = "Lim inn Snarvei";
			sd[STR_NEW] = "Ny";
			sd[STR_FOLDER] = "&Mappe";
			sd[STR_SHORTCUT] = "Snarvei";
			sd[STR_PROPERTIES] = "E&genskaper";
			sd[STR_SHOWINGROUPS] = "Vis i grupper";
			sd[STR_COLUMNNAME_NAME] = "Navn";
			sd[STR_COLUMNNAME_SIZE] = "Størrelse";
			sd[STR_COLUMNNAME_TYPE] = "Type";
			sd[STR_COLUMNNAME_DATEMODIFIED] = "Endret dato";
			sd[STR_NEWFOLDER] = "Ny Mappe";
		}

		/// <summary>
		/// The view caption here is the same text as the English one without an ampersand. Most
		/// other captions carry their own access keys.
		/// </summary>
		private void LoadDutchStrings()
		{
			sd[STR_VIEW] = "View";
			sd[STR_ASWEBSITE] = "Als &Web Pagina";
			sd[STR_THUMBNAILS] = "Miniatuu&rweergaven";
			sd[STR_LARGEICONS] = "Gr&ote pictogrammen";
			sd[STR_SMALLICONS] = "&Kleine pictogrammen";
			sd[STR_LIST] = "&Lijst";
			sd[STR_DETAILS] = "D&etails";
			sd[STR_TILES] = "Tegels";
			sd[STR_ARRANGEICONS] = "&Pictogrammen schikken";
			sd[STR_NAME] = "Op &naam";
			sd[STR_TYPE] = "Op &type";
			sd[STR_SIZE] = "Op g&rootte";
			sd[STR_DATE] = "Op &datum";
			sd[STR_AUTOARRANGE] = "Automatisch sc&hikken";
			sd[STR_LINEUPICONS] = "Pictogrammen &uitlijnen op raster";
			sd[STR_REFRESH] = "&Vernieuwen";
			sd[STR_PASTE] = "&Plakken";
			sd[STR_PASTESHORTCUT] = "Snelkoppeling plakken";
			sd[STR_NEW] = "Nieuw";
			sd[STR_FOLDER] = "Map";
			sd[STR_SHORTCUT] = "Snelkoppeling";
			sd[STR_PROPERTIES] = "Eigenschappen";
			sd[STR_SHOWINGROUPS] = "In groepen weergeven";
			sd[STR_COLUMNNAME_NAME] = "Naam";
			sd[STR_COLUMNNAME_SIZE] = "Grootte";
			sd[STR_COLUMNNAME_TYPE] = "Type";
			sd[STR_COLUMNNAME_DATEMODIFIED] = "Gewijzigd op";
			sd[STR_NEWFOLDER] = "Nieuwe map";
		}

		/// <summary>
		/// Each key field's value equals its own name, and that value is the dictionary key every
		/// loader writes and callers pass to the indexer. The fields are public, static and not
		/// readonly, so reassigning one makes later lookups through it miss the stored caption and
		/// return null.
		/// </summary>
		static public string STR_VIEW	= "STR_VIEW";
		static public string STR_ASWEBSITE	= "STR_ASWEBSITE";
		static public string STR_THUMBNAILS	= "STR_THUMBNAILS";
		static public string STR_LARGEICONS	= "STR_LARGEICONS";
		static public string STR_SMALLICONS	= "STR_SMALLICONS";
		static public string STR_LIST		= "STR_LIST";
		static public string STR_DETAILS	= "STR_DETAILS";
		static public string STR_ARRANGEICONS	= "STR_ARRANGEICONS";
		static public string STR_NAME		= "STR_NAME";
		static public string STR_TYPE		= "STR_TYPE";
		static public string STR_SIZE		= "STR_SIZE";
		static public string STR_DATE		= "STR_DATE";
		static public string STR_AUTOARRANGE	= "STR_AUTOARRANGE";
		static public string STR_LINEUPICONS	= "STR_LINEUPICONS";
		static public string STR_REFRESH		= "STR_REFRESH";
		static public string STR_PASTE		= "STR_PASTE";
		static public string STR_PASTESHORTCUT	= "STR_PASTESHORTCUT";
		static public string STR_NEW			= "STR_NEW";
		static public string STR_FOLDER		= "STR_FOLDER";
		static public string STR_SHORTCUT		= "STR_SHORTCUT";
		static public string STR_PROPERTIES	= "STR_PROPERTIES";
		static public string STR_SHOWINGROUPS	= "STR_SHOWINGROUPS";
		/// <summary>
		/// The column-name keys are separate from the menu keys such as STR_NAME. The same word can
		/// therefore appear on a sort menu item with an access key, like "By &amp;Name", and as a
		/// column header without one, like "Name".
		/// </summary>
		static public string STR_COLUMNNAME_NAME = "STR_COLUMNNAME_NAME";
		static public string STR_COLUMNNAME_TYPE = "STR_COLUMNNAME_TYPE";
		static public string STR_COLUMNNAME_SIZE = "STR_COLUMNNAME_SIZE";
		static public string STR_COLUMNNAME_DATEMODIFIED = "STR_COLUMNNAME_DATEMODIFIED";
		static public string STR_TILES		= "STR_TILES";
		/// <summary>
		/// This key is the last one every loader assigns.
		/// </summary>
		static public string STR_NEWFOLDER		= "STR_NEWFOLDER";
	}
}
