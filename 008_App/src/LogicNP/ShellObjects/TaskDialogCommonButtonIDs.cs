namespace LogicNP.ShellObjects
{
	/// <summary>
	/// Common Button IDs that can be used as TaskDialog's DefaultButton
	/// </summary>
	public class TaskDialogCommonButtonIDs
	{
		/// <summary>
		/// IDOK 
		/// </summary>
		public const int IDOK = 1;
		/// <summary>
		/// IDCANCEL 
		/// </summary>
		public const int IDCANCEL = 2;
		/// <summary>
		/// IDABORT 
		/// </summary>
		public const int IDABORT = 3;
		/// <summary>
		/// IDRETRY
		/// </summary>
		public const int IDRETRY = 4;
		/// <summary>
		/// IDIGNORE
		/// </summary>
		public const int IDIGNORE = 5;
		/// <summary>
		/// IDYES
		/// </summary>
		public const int IDYES = 6;
		/// <summary>
		/// IDNO
		/// </summary>
		public const int IDNO = 7;
	}
}
