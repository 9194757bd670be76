/*
 * The component's hidden string table. The strings themselves are not part of the source: each
 * lookup answers with a placeholder made from its index alone.
 */
namespace App.Interop
{
	internal static class StringTable
	{
		internal static string Get(int index)
		{
			return "#" + index;
		}

		internal static string GetString(int index)
		{
			return Get(index);
		}

		internal static string ReadString(int index)
		{
			return Get(index);
		}
	}
}

namespace AppBar
{
	internal static class StringResources
	{
		internal static string GetString(int index)
		{
			return "#" + index;
		}
	}
}
