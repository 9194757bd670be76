/*
 * The string table of the Application forms. Its text is hidden from a reader of the source, so
 * each string stands as a placeholder made from its index alone.
 */
namespace Application
{
	internal static class ResourceStrings
	{
		internal static string GetString(int index)
		{
			return "#" + index;
		}
	}
}
