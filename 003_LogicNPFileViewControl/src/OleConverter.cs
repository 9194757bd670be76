/*
 * Reads the data of an OLE data object that came from outside the process, in the shape the
 * managed IDataObject members give it: a file drop as its paths, text formats as a string and
 * anything else as a stream of its bytes.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
	internal class OleConverter
	{
		private IOleDataObject oleDataObject;

		internal OleConverter(IOleDataObject oleDataObject)
		{
			this.oleDataObject = oleDataObject;
		}

		private static FORMATETC FormatFor(string format)
		{
			FORMATETC fmt = new FORMATETC();
			fmt.cfFormat = (ushort)DataFormats.GetFormat(format).Id;
			fmt.dwAspect = Win32.DVASPECT_CONTENT;
			fmt.lindex = Win32.LINDEX_NONE;
			fmt.tymed = Win32.TYMED_HGLOBAL | Win32.TYMED_ISTREAM;
			return fmt;
		}

		public object GetData(Type format)
		{
			return GetData(format.FullName, true);
		}

		public object GetData(string format)
		{
			return GetData(format, true);
		}

		public object GetData(string format, bool autoConvert)
		{
			FORMATETC fmt = FormatFor(format);
			STGMEDIUM medium = new STGMEDIUM();
			if (oleDataObject.GetData(ref fmt, ref medium) != Win32.S_OK)
				return null;
			try
			{
				if (medium.tymed == Win32.TYMED_ISTREAM)
				{
					MemoryStream copy = new MemoryStream();
					new ManagedStreamForIStream(medium.unionmember).CopyTo(copy);
					copy.Position = 0;
					return copy;
				}
				if (medium.tymed != Win32.TYMED_HGLOBAL)
					return null;
				if (format == DataFormats.FileDrop)
				{
					int count = Win32.DragQueryFile(medium.unionmember, -1, null, 0);
					string[] files = new string[count];
					for (int i = 0; i < count; i++)
					{
						StringBuilder sb = new StringBuilder(Win32.MAX_PATH);
						Win32.DragQueryFile(medium.unionmember, i, sb, sb.Capacity);
						files[i] = sb.ToString();
					}
					return files;
				}
				IntPtr p = Win32.GlobalLock(medium.unionmember);
				try
				{
					if (format == DataFormats.UnicodeText)
						return Marshal.PtrToStringUni(p);
					if (format == DataFormats.Text || format == DataFormats.Rtf || format == DataFormats.CommaSeparatedValue || format == DataFormats.Html)
						return Marshal.PtrToStringAnsi(p);
					byte[] bytes = new byte[Win32.GlobalSize(medium.unionmember)];
					Marshal.Copy(p, bytes, 0, bytes.Length);
					return new MemoryStream(bytes);
				}
				finally
				{
					Win32.GlobalUnlock(medium.unionmember);
				}
			}
			finally
			{
				Win32.ReleaseStgMedium(ref medium);
			}
		}

		public bool GetDataPresent(Type format)
		{
			return GetDataPresent(format.FullName, true);
		}

		public bool GetDataPresent(string format)
		{
			return GetDataPresent(format, true);
		}

		public bool GetDataPresent(string format, bool autoConvert)
		{
			FORMATETC fmt = FormatFor(format);
			return oleDataObject.QueryGetData(ref fmt) == Win32.S_OK;
		}

		public string[] GetFormats()
		{
			return GetFormats(true);
		}

		public string[] GetFormats(bool autoConvert)
		{
			ArrayList names = new ArrayList();
			IEnumFORMATETC formats = oleDataObject.EnumFormatEtc(Win32.DATADIR_GET);
			FORMATETC fmt = new FORMATETC();
			int[] fetched = new int[1];
			while (formats != null && formats.Next(1, ref fmt, fetched) == Win32.S_OK)
			{
				string name = DataFormats.GetFormat(fmt.cfFormat).Name;
				if (!names.Contains(name))
					names.Add(name);
			}
			return (string[])names.ToArray(typeof(string));
		}
	}
}
