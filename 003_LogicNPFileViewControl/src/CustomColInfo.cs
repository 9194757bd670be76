namespace LogicNP.FileViewControl
{
	/// <summary>
	/// A column of the details view: its header text, format and width, and index, the shell
	/// column it shows (-1 for a custom column, whose cells the host fills), with scid, the
	/// property that column stands for.
	/// </summary>
	internal class CustomColInfo
	{
		internal string name;
		internal int fmt;
		internal int cx;
		internal int index;
		internal SHCOLUMNID scid;
	}
}
