namespace ComInterop
{
	/// <summary>
	/// The control's string table. Its strings are hidden from a reader, so each one stands here as a
	/// placeholder made from its index alone: the index as 32 hex digits, the one form that the
	/// GUIDs read from this table in NativeMethods' static constructor can parse.
	/// </summary>
	internal class StringResources
	{
		internal static string ReadString(int index)
		{
			return index.ToString("x32");
		}
	}
}
