// The folder tree's table of hidden strings, which its files read as StringTable,
// PackedStringTable, ResourceStringTable and ResourceStrings. The packed text is not part of the
// repository: each string is given as a placeholder made from its index alone.
namespace LogicNP.FolderViewControl
{
	internal static class StringTable
	{
		internal static string ReadPackedString(int index)
		{
			return "#" + index;
		}
	}
}
