/*
 * Shell helpers of a FileView that need the control's own image lists.
 */
using System;

namespace LogicNP.FileViewControl
{
	public class Utilities
	{
		private FileView fileView;

		internal Utilities(FileView fileView)
		{
			this.fileView = fileView;
		}

		/// <summary>
		/// The index, in the control's image list, of a standard shell icon. The icon comes from
		/// asking the shell about a made-up name with the attributes of that kind of item, so no
		/// real file is needed; -1 for an unknown icon.
		/// </summary>
		public int GetStandardSystemIconIndex(StandardSystemIcon icon)
		{
			SHFILEINFO shFileInfo = new SHFILEINFO();
			int flags = Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_SMALLICON | Win32.SHGFI_USEFILEATTRIBUTES;
			if (icon == StandardSystemIcon.BlankDocument)
				Win32.SHGetFileInfo("test.66890", Win32.FILE_ATTRIBUTE_NORMAL, ref shFileInfo, SHFILEINFO.Size, flags);
			else if (icon == StandardSystemIcon.Application)
				Win32.SHGetFileInfo("test.exe", Win32.FILE_ATTRIBUTE_NORMAL, ref shFileInfo, SHFILEINFO.Size, flags);
			else if (icon == StandardSystemIcon.ClosedFolder)
				Win32.SHGetFileInfo("test", Win32.FILE_ATTRIBUTE_DIRECTORY, ref shFileInfo, SHFILEINFO.Size, flags);
			else if (icon == StandardSystemIcon.OpenFolder)
				Win32.SHGetFileInfo("test", Win32.FILE_ATTRIBUTE_DIRECTORY, ref shFileInfo, SHFILEINFO.Size, flags | Win32.SHGFI_OPENICON);
			else
				return -1;

			return fileView.RealIndexFromSysIndex(shFileInfo.iIcon);
		}
	}
}
