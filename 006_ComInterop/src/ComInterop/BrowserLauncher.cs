using System;

namespace ComInterop
{
	internal class BrowserLauncher
	{
		/// <summary>
		/// The record behind each combo box item, kept in CoTaskMem as the item's data: the item's
		/// fully qualified PIDL, or -1 for a custom item.
		/// </summary>
		internal struct ShellItemNode
		{
			internal IntPtr Pidl;
		}
	}
}
