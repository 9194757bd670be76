/*
 * Builds a table of display strings keyed by 28 static key strings. Every key and every value
 * comes from Native.ResourceStrings.GetString with an integer id. The constructor fills the table
 * through SetDefaultStrings. SetCulture later lowercases a CultureInfo's English name, tests it
 * for eight substrings in a fixed order, and calls one of eight Set*Strings methods. Each of those
 * methods rewrites all 28 entries, so no value from the previous choice survives for these keys.
 * IsCultureSupported runs the same eight tests without touching the table, and the indexer lets
 * callers read any entry or replace and add entries between switches.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Only code inside the assembly can create instances, because the constructor is internal.
	/// Each instance owns its own table, while the key fields are static and shared by all
	/// instances.
	/// </summary>
	public class StringResourceManager
	{
		#region String Constants

		/// <summary>
		/// These public static fields are the keys of _dict, not display text; a caller reads a
		/// display string with manager[StringResourceManager.STR_VIEW]. C# runs these initializers
		/// in textual order before any instance is built, so SetDefaultStrings always finds them
		/// set. They are not readonly. If one is reassigned after a table is filled, lookups with
		/// the new value miss the entry stored under the old value until the next Set*Strings call
		/// writes it again.
		/// </summary>
		public static string STR_VIEW = Native.ResourceStrings.GetString(15115);
		public static string STR_ASWEBSITE = Native.ResourceStrings.GetString(15132);
		public static string STR_THUMBNAILS = Native.ResourceStrings.GetString(15159);
		public static string STR_LARGEICONS = Native.ResourceStrings.GetString(15188);
		public static string STR_SMALLICONS = Native.ResourceStrings.GetString(15217);
		public static string STR_LIST = Native.ResourceStrings.GetString(15246);
		public static string STR_DETAILS = Native.ResourceStrings.GetString(15263);
		public static string STR_ARRANGEICONS = Native.ResourceStrings.GetString(15286);
		public static string STR_NAME = Native.ResourceStrings.GetString(15319);
		public static string STR_TYPE = Native.ResourceStrings.GetString(15336);
		public static string STR_SIZE = Native.ResourceStrings.GetString(15353);
		public static string STR_DATE = Native.ResourceStrings.GetString(15370);
		public static string STR_AUTOARRANGE = Native.ResourceStrings.GetString(15387);
		public static string STR_LINEUPICONS = Native.ResourceStrings.GetString(15418);
		public static string STR_REFRESH = Native.ResourceStrings.GetString(15449);
		public static string STR_PASTE = Native.ResourceStrings.GetString(15472);
		public static string STR_PASTESHORTCUT = Native.ResourceStrings.GetString(15491);
		public static string STR_NEW = Native.ResourceStrings.GetString(15526);
		public static string STR_FOLDER = Native.ResourceStrings.GetString(15541);
		public static string STR_SHORTCUT = Native.ResourceStrings.GetString(15562);
		public static string STR_PROPERTIES = Native.ResourceStrings.GetString(15587);
		public static string STR_SHOWINGROUPS = Native.ResourceStrings.GetString(15616);
		public static string STR_COLUMNNAME_NAME = Native.ResourceStrings.GetString(15649);
		public static string STR_COLUMNNAME_TYPE = Native.ResourceStrings.GetString(15688);
		public static string STR_COLUMNNAME_SIZE = Native.ResourceStrings.GetString(15727);
		public static string STR_COLUMNNAME_DATEMODIFIED = Native.ResourceStrings.GetString(15766);
		/// <summary>
		/// STR_TILES is declared after the column-name keys, but every Set*Strings method assigns
		/// it right after STR_DETAILS; the order of assignments has no effect on the table.
		/// </summary>
		public static string STR_TILES = Native.ResourceStrings.GetString(15821);
		public static string STR_NEWFOLDER = Native.ResourceStrings.GetString(15840);

		#endregion

		#region StringDictionary

		/// <summary>
		/// StringDictionary lowercases its keys, so two key constants that differ only in case
		/// would share one entry. A key that has no entry reads back as null instead of throwing.
		/// </summary>
		private StringDictionary _dict = new StringDictionary();

		#endregion

		#region Constructor

		/// <summary>
		/// The table is full before the constructor returns, so a new instance answers all 28 keys
		/// without any call to SetCulture.
		/// </summary>
		internal StringResourceManager()
		{
			SetDefaultStrings();
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Reads and writes go straight to _dict with no check against the 28 known keys, so the
		/// setter can add extra entries. No Set*Strings method and no SetCulture call touches those
		/// extra entries. A value written here for one of the 28 keys lasts only until the next
		/// SetCulture call that matches, which overwrites it.
		/// </summary>
		public string this[string key]
		{
			get
			{
				// A null key throws ArgumentNullException from StringDictionary; a key with no
				// entry returns null.
				return _dict[key];
			}

			set
			{
				// Replaces any existing entry whose key matches case-insensitively; otherwise adds
				// a new one.
				_dict[key] = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns true exactly when SetCulture would return true for the same culture, because
		/// both methods test the same eight ids in the same order. An id added to or removed from
		/// one method must be mirrored in the other to keep them in step. This method never changes
		/// the table.
		/// </summary>
		public bool IsCultureSupported(CultureInfo cultureInfo)
		{
			// A null cultureInfo throws NullReferenceException here. The name is lowercased so the
			// plain IndexOf tests below can match regardless of how EnglishName is cased, as long
			// as the strings behind the ids are lowercase themselves.
			string	culture	= cultureInfo.EnglishName.ToLower();

			// Each test is a substring search, not an equality check, so a name that contains the
			// looked-up text anywhere matches. The method returns at the first match and skips the
			// remaining tests.
			if(culture.IndexOf(Native.ResourceStrings.GetString(10585)) != -1) return true;
			if(culture.IndexOf(Native.ResourceStrings.GetString(10600)) != -1) return true;
			if(culture.IndexOf(Native.ResourceStrings.GetString(10613)) != -1) return true;
			if(culture.IndexOf(Native.ResourceStrings.GetString(10628)) != -1) return true;
			if(culture.IndexOf(Native.ResourceStrings.GetString(10641)) != -1) return true;
			if(culture.IndexOf(Native.ResourceStrings.GetString(10660)) != -1) return true;
			if(culture.IndexOf(Native.ResourceStrings.GetString(10675)) != -1) return true;
			if(culture.IndexOf(Native.ResourceStrings.GetString(10688)) != -1) return true;

			// Reached only when none of the eight substrings occurs in the name.
			return false;
		}

		/// <summary>
		/// On a match, calls exactly one Set*Strings method and returns true. When no test matches,
		/// it returns false and leaves every entry as it was, so the last successfully chosen table
		/// (or the defaults) stays in use.
		/// </summary>
		public bool SetCulture(CultureInfo cultureInfo)
		{
			// A null cultureInfo throws here before _dict is touched, so a failed call leaves the
			// table unchanged.
			string	culture	= cultureInfo.EnglishName.ToLower();

			// Order settles overlaps. If a lowercased name contained both the 10585 text and the
			// 10600 text, only this first branch would run and SetDefaultStrings would be chosen.
			// Moving a branch changes which table such a name gets, and IsCultureSupported would
			// need the same move.
			if(culture.IndexOf(Native.ResourceStrings.GetString(10585)) != -1)
			{
				// Uses the same method as the constructor, so afterwards the 28 keys hold the same
				// values as in a newly built instance; entries added through the indexer stay.
				SetDefaultStrings();
				return true;
			}

			if(culture.IndexOf(Native.ResourceStrings.GetString(10600)) != -1)
			{
				SetSpanishStrings();
				return true;
			}
		
			if(culture.IndexOf(Native.ResourceStrings.GetString(10613)) != -1)
			{
				SetItalianStrings();
				return true;
			}
		
			if(culture.IndexOf(Native.ResourceStrings.GetString(10628)) != -1)
			{
				SetPortugueseStrings();
				return true;
			}
		
			if(culture.IndexOf(Native.ResourceStrings.GetString(10641)) != -1)
			{
				SetDutchStrings();
				return true;
			}
		
			if(culture.IndexOf(Native.ResourceStrings.GetString(10660)) != -1)
			{
				SetGermanStrings();
				return true;
			}
		
			if(culture.IndexOf(Native.ResourceStrings.GetString(10675)) != -1)
			{
				SetFrenchStrings();
				return true;
			}
		
			if(culture.IndexOf(Native.ResourceStrings.GetString(10688)) != -1)
			{
				// Last of the eight tests; if it fails, control falls through to return false.
				SetChineseStrings();
				return true;
			}

			// Nothing has been written to _dict on this path.
			return false;
		}

		#endregion

		#region SetDefaultStrings

		/// <summary>
		/// Called from the constructor and from the first branch of SetCulture, so it both fills an
		/// empty table and restores the default values over another table's values. Like every
		/// Set*Strings method, it writes all 28 keys. If any of these methods left a key out, that
		/// key would keep the previous table's value after a switch, or would read as null on a new
		/// instance.
		/// </summary>
		private void SetDefaultStrings()
		{
			_dict[STR_VIEW]						=	Native.ResourceStrings.GetString(10699);
			_dict[STR_ASWEBSITE]				=	Native.ResourceStrings.GetString(10710);
			_dict[STR_THUMBNAILS]				=	Native.ResourceStrings.GetString(10735);
			_dict[STR_LARGEICONS]				=	Native.ResourceStrings.GetString(10758);
			_dict[STR_SMALLICONS]				=	Native.ResourceStrings.GetString(10769);
			_dict[STR_LIST]						=	Native.ResourceStrings.GetString(10794);
			_dict[STR_DETAILS]					=	Native.ResourceStrings.GetString(10805);
			_dict[STR_TILES]					=	Native.ResourceStrings.GetString(10822);
			_dict[STR_ARRANGEICONS]				=	Native.ResourceStrings.GetString(10833);
			_dict[STR_NAME]						=	Native.ResourceStrings.GetString(10868);
			_dict[STR_TYPE]						=	Native.ResourceStrings.GetString(10885);
			_dict[STR_SIZE]						=	Native.ResourceStrings.GetString(10902);
			_dict[STR_DATE]						=	Native.ResourceStrings.GetString(10919);
			_dict[STR_AUTOARRANGE]				=	Native.ResourceStrings.GetString(10936);
			_dict[STR_LINEUPICONS]				=	Native.ResourceStrings.GetString(10963);
			_dict[STR_REFRESH]					=	Native.ResourceStrings.GetString(10992);
			_dict[STR_PASTE]					=	Native.ResourceStrings.GetString(11009);
			_dict[STR_PASTESHORTCUT]			=	Native.ResourceStrings.GetString(11022);
			_dict[STR_NEW]						=	Native.ResourceStrings.GetString(11053);
			_dict[STR_FOLDER]					=	Native.ResourceStrings.GetString(11060);
			_dict[STR_SHORTCUT]					=	Native.ResourceStrings.GetString(11073);
			_dict[STR_PROPERTIES]				=	Native.ResourceStrings.GetString(11090);
			_dict[STR_SHOWINGROUPS]				=	Native.ResourceStrings.GetString(11113);
			// Ids 3956, 4550 and 1654 lie outside the run of ids used by the rest of this method.
			// SetSpanishStrings also uses 3956, so changing what that id returns changes both
			// tables.
			_dict[STR_COLUMNNAME_NAME]			=	Native.ResourceStrings.GetString(3956);
			_dict[STR_COLUMNNAME_SIZE]			=	Native.ResourceStrings.GetString(4550);
			_dict[STR_COLUMNNAME_TYPE]			=	Native.ResourceStrings.GetString(11142);
			_dict[STR_COLUMNNAME_DATEMODIFIED]	=	Native.ResourceStrings.GetString(11151);
			_dict[STR_NEWFOLDER]				=	Native.ResourceStrings.GetString(1654);
		}

		#endregion

		#region SetFrenchStrings

		/// <summary>
		/// Writes the same 28 keys. Ids 11399 and 11406 each fill two keys here. Id 11142 also
		/// fills STR_TYPE here and is shared with SetDefaultStrings, SetDutchStrings and
		/// SetChineseStrings, so changing what it returns reaches all four tables.
		/// </summary>
		private void SetFrenchStrings()
		{
			_dict[STR_VIEW]						=	Native.ResourceStrings.GetString(11178);
			_dict[STR_ASWEBSITE]				=	Native.ResourceStrings.GetString(11197);
			_dict[STR_THUMBNAILS]				=	Native.ResourceStrings.GetString(11238);
			_dict[STR_LARGEICONS]				=	Native.ResourceStrings.GetString(11259);
			_dict[STR_SMALLICONS]				=	Native.ResourceStrings.GetString(11272);
			_dict[STR_LIST]						=	Native.ResourceStrings.GetString(11301);
			_dict[STR_DETAILS]					=	Native.ResourceStrings.GetString(11312);
			_dict[STR_TILES]					=	Native.ResourceStrings.GetString(11327);
			_dict[STR_ARRANGEICONS]				=	Native.ResourceStrings.GetString(11346);
			_dict[STR_NAME]						=	Native.ResourceStrings.GetString(11399);
			_dict[STR_TYPE]						=	Native.ResourceStrings.GetString(11142);
			_dict[STR_SIZE]						=	Native.ResourceStrings.GetString(11406);
			_dict[STR_DATE]						=	Native.ResourceStrings.GetString(11419);
			_dict[STR_AUTOARRANGE]				=	Native.ResourceStrings.GetString(11440);
			_dict[STR_LINEUPICONS]				=	Native.ResourceStrings.GetString(11493);
			_dict[STR_REFRESH]					=	Native.ResourceStrings.GetString(11522);
			_dict[STR_PASTE]					=	Native.ResourceStrings.GetString(11543);
			_dict[STR_PASTESHORTCUT]			=	Native.ResourceStrings.GetString(11556);
			_dict[STR_NEW]						=	Native.ResourceStrings.GetString(11595);
			_dict[STR_FOLDER]					=	Native.ResourceStrings.GetString(11610);
			_dict[STR_SHORTCUT]					=	Native.ResourceStrings.GetString(11625);
			_dict[STR_PROPERTIES]				=	Native.ResourceStrings.GetString(11644);
			_dict[STR_SHOWINGROUPS]				=	Native.ResourceStrings.GetString(11665);
			_dict[STR_COLUMNNAME_NAME]			=	Native.ResourceStrings.GetString(11399);
			_dict[STR_COLUMNNAME_SIZE]			=	Native.ResourceStrings.GetString(11406);
			_dict[STR_COLUMNNAME_TYPE]			=	Native.ResourceStrings.GetString(11142);
			_dict[STR_COLUMNNAME_DATEMODIFIED]	=	Native.ResourceStrings.GetString(11704);
			_dict[STR_NEWFOLDER]				=	Native.ResourceStrings.GetString(11745);
		}

		#endregion

		#region SetGermanStrings

		/// <summary>
		/// Ids 11973, 11995 and 11986 each fill both a plain key and the matching column-name key.
		/// SetItalianStrings also uses 11986, so the two tables share that value.
		/// </summary>
		private void SetGermanStrings()
		{
			_dict[STR_VIEW]						=	Native.ResourceStrings.GetString(11776);
			_dict[STR_ASWEBSITE]				=	Native.ResourceStrings.GetString(11783);
			_dict[STR_THUMBNAILS]				=	Native.ResourceStrings.GetString(11814);
			_dict[STR_LARGEICONS]				=	Native.ResourceStrings.GetString(11851);
			_dict[STR_SMALLICONS]				=	Native.ResourceStrings.GetString(11864);
			_dict[STR_LIST]						=	Native.ResourceStrings.GetString(11895);
			_dict[STR_DETAILS]					=	Native.ResourceStrings.GetString(11906);
			_dict[STR_TILES]					=	Native.ResourceStrings.GetString(11923);
			_dict[STR_ARRANGEICONS]				=	Native.ResourceStrings.GetString(11940);
			_dict[STR_NAME]						=	Native.ResourceStrings.GetString(11973);
			_dict[STR_TYPE]						=	Native.ResourceStrings.GetString(11986);
			_dict[STR_SIZE]						=	Native.ResourceStrings.GetString(11995);
			_dict[STR_DATE]						=	Native.ResourceStrings.GetString(12008);
			_dict[STR_AUTOARRANGE]				=	Native.ResourceStrings.GetString(12029);
			_dict[STR_LINEUPICONS]				=	Native.ResourceStrings.GetString(12076);
			_dict[STR_REFRESH]					=	Native.ResourceStrings.GetString(12107);
			_dict[STR_PASTE]					=	Native.ResourceStrings.GetString(12128);
			_dict[STR_PASTESHORTCUT]			=	Native.ResourceStrings.GetString(12139);
			_dict[STR_NEW]						=	Native.ResourceStrings.GetString(12180);
			_dict[STR_FOLDER]					=	Native.ResourceStrings.GetString(12191);
			_dict[STR_SHORTCUT]					=	Native.ResourceStrings.GetString(12206);
			_dict[STR_PROPERTIES]				=	Native.ResourceStrings.GetString(12235);
			_dict[STR_SHOWINGROUPS]				=	Native.ResourceStrings.GetString(12258);
			_dict[STR_COLUMNNAME_NAME]			=	Native.ResourceStrings.GetString(11973);
			_dict[STR_COLUMNNAME_SIZE]			=	Native.ResourceStrings.GetString(11995);
			_dict[STR_COLUMNNAME_TYPE]			=	Native.ResourceStrings.GetString(11986);
			_dict[STR_COLUMNNAME_DATEMODIFIED]	=	Native.ResourceStrings.GetString(12293);
			_dict[STR_NEWFOLDER]				=	Native.ResourceStrings.GetString(12336);
		}

		#endregion

		#region SetSpanishStrings

		/// <summary>
		/// Borrows more ids from other tables than any other method does: 11301 (also in
		/// SetFrenchStrings and SetDutchStrings), 10822 (also in SetDefaultStrings,
		/// SetItalianStrings and SetDutchStrings), 3956 and 11113 (also in SetDefaultStrings), and
		/// 12536 (also in SetPortugueseStrings). Ids 3956, 12536, 12543 and 12554 each fill two
		/// keys.
		/// </summary>
		private void SetSpanishStrings()
		{
			_dict[STR_VIEW]						=	Native.ResourceStrings.GetString(12363);
			_dict[STR_ASWEBSITE]				=	Native.ResourceStrings.GetString(12378);
			_dict[STR_THUMBNAILS]				=	Native.ResourceStrings.GetString(12403);
			_dict[STR_LARGEICONS]				=	Native.ResourceStrings.GetString(12434);
			_dict[STR_SMALLICONS]				=	Native.ResourceStrings.GetString(12449);
			// Id 11301 is read from the run of ids used by SetFrenchStrings, so this entry changes
			// whenever that id changes.
			_dict[STR_LIST]						=	Native.ResourceStrings.GetString(11301);
			_dict[STR_DETAILS]					=	Native.ResourceStrings.GetString(12478);
			_dict[STR_TILES]					=	Native.ResourceStrings.GetString(10822);
			_dict[STR_ARRANGEICONS]				=	Native.ResourceStrings.GetString(12493);
			_dict[STR_NAME]						=	Native.ResourceStrings.GetString(3956);
			_dict[STR_TYPE]						=	Native.ResourceStrings.GetString(12536);
			_dict[STR_SIZE]						=	Native.ResourceStrings.GetString(12543);
			_dict[STR_DATE]						=	Native.ResourceStrings.GetString(12554);
			_dict[STR_AUTOARRANGE]				=	Native.ResourceStrings.GetString(12583);
			_dict[STR_LINEUPICONS]				=	Native.ResourceStrings.GetString(12624);
			_dict[STR_REFRESH]					=	Native.ResourceStrings.GetString(12661);
			_dict[STR_PASTE]					=	Native.ResourceStrings.GetString(12688);
			_dict[STR_PASTESHORTCUT]			=	Native.ResourceStrings.GetString(12705);
			_dict[STR_NEW]						=	Native.ResourceStrings.GetString(12746);
			_dict[STR_FOLDER]					=	Native.ResourceStrings.GetString(12753);
			_dict[STR_SHORTCUT]					=	Native.ResourceStrings.GetString(12766);
			_dict[STR_PROPERTIES]				=	Native.ResourceStrings.GetString(12789);
			// Id 11113 is the same value that SetDefaultStrings and SetItalianStrings store under
			// STR_SHOWINGROUPS.
			_dict[STR_SHOWINGROUPS]				=	Native.ResourceStrings.GetString(11113);
			_dict[STR_COLUMNNAME_NAME]			=	Native.ResourceStrings.GetString(3956);
			_dict[STR_COLUMNNAME_SIZE]			=	Native.ResourceStrings.GetString(12543);
			_dict[STR_COLUMNNAME_TYPE]			=	Native.ResourceStrings.GetString(12536);
			_dict[STR_COLUMNNAME_DATEMODIFIED]	=	Native.ResourceStrings.GetString(12554);
			_dict[STR_NEWFOLDER]				=	Native.ResourceStrings.GetString(12816);
		}

		#endregion

		#region SetItalianStrings

		/// <summary>
		/// Borrows 10822, 11113 and 11986 from other tables. Ids 13015, 13024 and 13045 each fill
		/// both a plain key and its column-name key.
		/// </summary>
		private void SetItalianStrings()
		{
			_dict[STR_VIEW]						=	Native.ResourceStrings.GetString(12841);
			_dict[STR_ASWEBSITE]				=	Native.ResourceStrings.GetString(12862);
			_dict[STR_THUMBNAILS]				=	Native.ResourceStrings.GetString(12893);
			_dict[STR_LARGEICONS]				=	Native.ResourceStrings.GetString(12912);
			_dict[STR_SMALLICONS]				=	Native.ResourceStrings.GetString(12923);
			_dict[STR_LIST]						=	Native.ResourceStrings.GetString(12950);
			_dict[STR_DETAILS]					=	Native.ResourceStrings.GetString(12963);
			_dict[STR_TILES]					=	Native.ResourceStrings.GetString(10822);
			_dict[STR_ARRANGEICONS]				=	Native.ResourceStrings.GetString(12980);
			_dict[STR_NAME]						=	Native.ResourceStrings.GetString(13015);
			_dict[STR_TYPE]						=	Native.ResourceStrings.GetString(11986);
			_dict[STR_SIZE]						=	Native.ResourceStrings.GetString(13024);
			_dict[STR_DATE]						=	Native.ResourceStrings.GetString(13045);
			_dict[STR_AUTOARRANGE]				=	Native.ResourceStrings.GetString(13076);
			_dict[STR_LINEUPICONS]				=	Native.ResourceStrings.GetString(13123);
			_dict[STR_REFRESH]					=	Native.ResourceStrings.GetString(13150);
			_dict[STR_PASTE]					=	Native.ResourceStrings.GetString(13167);
			_dict[STR_PASTESHORTCUT]			=	Native.ResourceStrings.GetString(13182);
			_dict[STR_NEW]						=	Native.ResourceStrings.GetString(13223);
			_dict[STR_FOLDER]					=	Native.ResourceStrings.GetString(13234);
			_dict[STR_SHORTCUT]					=	Native.ResourceStrings.GetString(13251);
			_dict[STR_PROPERTIES]				=	Native.ResourceStrings.GetString(13276);
			_dict[STR_SHOWINGROUPS]				=	Native.ResourceStrings.GetString(11113);
			_dict[STR_COLUMNNAME_NAME]			=	Native.ResourceStrings.GetString(13015);
			_dict[STR_COLUMNNAME_SIZE]			=	Native.ResourceStrings.GetString(13024);
			_dict[STR_COLUMNNAME_TYPE]			=	Native.ResourceStrings.GetString(11986);
			_dict[STR_COLUMNNAME_DATEMODIFIED]	=	Native.ResourceStrings.GetString(13045);
			_dict[STR_NEWFOLDER]				=	Native.ResourceStrings.GetString(13295);
		}

		#endregion

		#region SetPortugueseStrings

		/// <summary>
		/// Every id here is used only by this method except 12536, which SetSpanishStrings also
		/// uses. Here the plain keys and the column-name keys get separate ids.
		/// </summary>
		private void SetPortugueseStrings()
		{
			_dict[STR_VIEW]						=	Native.ResourceStrings.GetString(13324);
			_dict[STR_ASWEBSITE]				=	Native.ResourceStrings.GetString(13337);
			_dict[STR_THUMBNAILS]				=	Native.ResourceStrings.GetString(13380);
			_dict[STR_LARGEICONS]				=	Native.ResourceStrings.GetString(13401);
			_dict[STR_SMALLICONS]				=	Native.ResourceStrings.GetString(13414);
			_dict[STR_LIST]						=	Native.ResourceStrings.GetString(13437);
			_dict[STR_DETAILS]					=	Native.ResourceStrings.GetString(13450);
			_dict[STR_TILES]					=	Native.ResourceStrings.GetString(13471);
			_dict[STR_ARRANGEICONS]				=	Native.ResourceStrings.GetString(13488);
			_dict[STR_NAME]						=	Native.ResourceStrings.GetString(13533);
			_dict[STR_TYPE]						=	Native.ResourceStrings.GetString(13546);
			_dict[STR_SIZE]						=	Native.ResourceStrings.GetString(13555);
			_dict[STR_DATE]						=	Native.ResourceStrings.GetString(13572);
			_dict[STR_AUTOARRANGE]				=	Native.ResourceStrings.GetString(13601);
			_dict[STR_LINEUPICONS]				=	Native.ResourceStrings.GetString(13640);
			_dict[STR_REFRESH]					=	Native.ResourceStrings.GetString(13671);
			_dict[STR_PASTE]					=	Native.ResourceStrings.GetString(13688);
			_dict[STR_PASTESHORTCUT]			=	Native.ResourceStrings.GetString(13701);
			_dict[STR_NEW]						=	Native.ResourceStrings.GetString(13726);
			_dict[STR_FOLDER]					=	Native.ResourceStrings.GetString(13735);
			_dict[STR_SHORTCUT]					=	Native.ResourceStrings.GetString(13750);
			_dict[STR_PROPERTIES]				=	Native.ResourceStrings.GetString(13763);
			_dict[STR_SHOWINGROUPS]				=	Native.ResourceStrings.GetString(13788);
			_dict[STR_COLUMNNAME_NAME]			=	Native.ResourceStrings.GetString(13821);
			_dict[STR_COLUMNNAME_SIZE]			=	Native.ResourceStrings.GetString(13832);
			// Id 12536 is shared with SetSpanishStrings, which stores it under both STR_TYPE and
			// STR_COLUMNNAME_TYPE.
			_dict[STR_COLUMNNAME_TYPE]			=	Native.ResourceStrings.GetString(12536);
			_dict[STR_COLUMNNAME_DATEMODIFIED]	=	Native.ResourceStrings.GetString(13847);
			_dict[STR_NEWFOLDER]				=	Native.ResourceStrings.GetString(13880);
		}

		#endregion

		#region SetDutchStrings

		/// <summary>
		/// Borrows 11301, 10822 and 11142 from other tables. The other keys, including the
		/// column-name keys, get ids used only here.
		/// </summary>
		private void SetDutchStrings()
		{
			_dict[STR_VIEW]						=	Native.ResourceStrings.GetString(13903);
			_dict[STR_ASWEBSITE]				=	Native.ResourceStrings.GetString(13920);
			_dict[STR_THUMBNAILS]				=	Native.ResourceStrings.GetString(13937);
			_dict[STR_LARGEICONS]				=	Native.ResourceStrings.GetString(13966);
			_dict[STR_SMALLICONS]				=	Native.ResourceStrings.GetString(13995);
			_dict[STR_LIST]						=	Native.ResourceStrings.GetString(11301);
			_dict[STR_DETAILS]					=	Native.ResourceStrings.GetString(14010);
			_dict[STR_TILES]					=	Native.ResourceStrings.GetString(10822);
			_dict[STR_ARRANGEICONS]				=	Native.ResourceStrings.GetString(14029);
			_dict[STR_NAME]						=	Native.ResourceStrings.GetString(14068);
			_dict[STR_TYPE]						=	Native.ResourceStrings.GetString(14079);
			_dict[STR_SIZE]						=	Native.ResourceStrings.GetString(14090);
			_dict[STR_DATE]						=	Native.ResourceStrings.GetString(14111);
			_dict[STR_AUTOARRANGE]				=	Native.ResourceStrings.GetString(14122);
			_dict[STR_LINEUPICONS]				=	Native.ResourceStrings.GetString(14157);
			_dict[STR_REFRESH]					=	Native.ResourceStrings.GetString(14198);
			_dict[STR_PASTE]					=	Native.ResourceStrings.GetString(14217);
			_dict[STR_PASTESHORTCUT]			=	Native.ResourceStrings.GetString(14234);
			_dict[STR_NEW]						=	Native.ResourceStrings.GetString(14265);
			_dict[STR_FOLDER]					=	Native.ResourceStrings.GetString(14270);
			_dict[STR_SHORTCUT]					=	Native.ResourceStrings.GetString(14283);
			_dict[STR_PROPERTIES]				=	Native.ResourceStrings.GetString(14298);
			_dict[STR_SHOWINGROUPS]				=	Native.ResourceStrings.GetString(14321);
			_dict[STR_COLUMNNAME_NAME]			=	Native.ResourceStrings.GetString(14348);
			_dict[STR_COLUMNNAME_SIZE]			=	Native.ResourceStrings.GetString(14357);
			_dict[STR_COLUMNNAME_TYPE]			=	Native.ResourceStrings.GetString(11142);
			_dict[STR_COLUMNNAME_DATEMODIFIED]	=	Native.ResourceStrings.GetString(14376);
			_dict[STR_NEWFOLDER]				=	Native.ResourceStrings.GetString(14399);
		}

		#endregion

		#region SetChineseStrings

		/// <summary>
		/// Id 11142 for STR_COLUMNNAME_TYPE is the only id this method shares with another table;
		/// every other id here is used only here.
		/// </summary>
		private void SetChineseStrings()
		{
			_dict[STR_VIEW]						=	Native.ResourceStrings.GetString(14416);
			_dict[STR_ASWEBSITE]				=	Native.ResourceStrings.GetString(14425);
			_dict[STR_THUMBNAILS]				=	Native.ResourceStrings.GetString(14456);
			_dict[STR_LARGEICONS]				=	Native.ResourceStrings.GetString(14495);
			_dict[STR_SMALLICONS]				=	Native.ResourceStrings.GetString(14534);
			_dict[STR_LIST]						=	Native.ResourceStrings.GetString(14575);
			_dict[STR_DETAILS]					=	Native.ResourceStrings.GetString(14588);
			_dict[STR_TILES]					=	Native.ResourceStrings.GetString(14605);
			_dict[STR_ARRANGEICONS]				=	Native.ResourceStrings.GetString(14618);
			_dict[STR_NAME]						=	Native.ResourceStrings.GetString(14663);
			_dict[STR_TYPE]						=	Native.ResourceStrings.GetString(14680);
			_dict[STR_SIZE]						=	Native.ResourceStrings.GetString(14697);
			_dict[STR_DATE]						=	Native.ResourceStrings.GetString(14720);
			_dict[STR_AUTOARRANGE]				=	Native.ResourceStrings.GetString(14739);
			_dict[STR_LINEUPICONS]				=	Native.ResourceStrings.GetString(14782);
			_dict[STR_REFRESH]					=	Native.ResourceStrings.GetString(14849);
			_dict[STR_PASTE]					=	Native.ResourceStrings.GetString(14872);
			_dict[STR_PASTESHORTCUT]			=	Native.ResourceStrings.GetString(14889);
			_dict[STR_NEW]						=	Native.ResourceStrings.GetString(14932);
			_dict[STR_FOLDER]					=	Native.ResourceStrings.GetString(14943);
			_dict[STR_SHORTCUT]					=	Native.ResourceStrings.GetString(14950);
			_dict[STR_PROPERTIES]				=	Native.ResourceStrings.GetString(14977);
			_dict[STR_SHOWINGROUPS]				=	Native.ResourceStrings.GetString(15004);
			_dict[STR_COLUMNNAME_NAME]			=	Native.ResourceStrings.GetString(15045);
			_dict[STR_COLUMNNAME_SIZE]			=	Native.ResourceStrings.GetString(15054);
			// Same id that SetDefaultStrings, SetFrenchStrings and SetDutchStrings store under
			// this key.
			_dict[STR_COLUMNNAME_TYPE]			=	Native.ResourceStrings.GetString(11142);
			_dict[STR_COLUMNNAME_DATEMODIFIED]	=	Native.ResourceStrings.GetString(15069);
			_dict[STR_NEWFOLDER]				=	Native.ResourceStrings.GetString(15094);
		}

		#endregion
	}
}
