/*
 * Turns the format names of a WPF data object into a list of ColumnInfo records and serves them
 * through a cursor-based enumerator. The constructor fills Formats, first from the given names and
 * then, for an FOVDataObject wrapping a native object, from that object's own enumerator. Next,
 * Reset and Skip then share the Position cursor into that list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using LogicNP.FolderViewControl;
 
namespace App
{
	internal class FormatEnumerator : INativeUnknown
	{
		internal int Position;
		internal ArrayList Formats;
		internal System.Windows.IDataObject DataObject;
 
		/// <summary>
		/// Takes the format list from the data object itself, so a null dataObject throws before
		/// the main constructor runs.
		/// </summary>
		internal FormatEnumerator(System.Windows.IDataObject dataObject) : this(dataObject, dataObject.GetFormats())
		{
		}
 
		internal FormatEnumerator(System.Windows.IDataObject dataObject, string[] formats)
		{
			this.DataObject = null;
			this.Formats = new ArrayList();
			Position = 0;
			this.DataObject = dataObject;
			this.Formats.Clear();
			ColumnInfo info;
			string bitmap = DataFormats.Bitmap;
			string enhancedMetafile = DataFormats.EnhancedMetafile;
			string text = DataFormats.Text;
			string unicodeText = DataFormats.UnicodeText;
			string stringFormat = DataFormats.StringFormat;
			string stringFormat2 = DataFormats.StringFormat;
			int index;
			string format;
			if (formats != null)
			{
				for (index = 0; index < formats.Length; index++)
				{
					format = formats[index];
					info = new ColumnInfo();
					// Style holds the registered clipboard format id, cut to 16 bits.
					info.Style = (ushort)DataFormats.GetFormat(format).Id;
					info.Order = 1;
					info.Data = IntPtr.Zero;
					info.MinWidth = -1;
 
					// MaxWidth is chosen by format: 16 for Bitmap, 64 for EnhancedMetafile and 1
					// for the rest. None of these is zero, so the check below keeps every name.
					if (format.Equals(bitmap)) info.MaxWidth = 16;
					else if (format.Equals(enhancedMetafile)) info.MaxWidth = 64;
					else if
					(
						format.Equals(text) || 
						format.Equals(unicodeText) || 
						format.Equals(stringFormat) || 
						format.Equals(stringFormat2) || 
						format.Equals(DataFormats.Rtf) || 
						format.Equals(DataFormats.CommaSeparatedValue) || 
						format.Equals(DataFormats.FileDrop) || 
						format.Equals(FOVDataObject.InternalFormat) || 
						format.Equals(FOVDataObject.ShellItemsFormat)
					)
						info.MaxWidth = 1;
					else info.MaxWidth = 1;
 
					if (info.MaxWidth != 0) this.Formats.Add(info);
				}
			}
 
			FOVDataObject fovDataObject;
			INativeUnknown enumerator;
			int[] fetched;
			if ((fovDataObject = dataObject as FOVDataObject) != null && fovDataObject.NativeDataObject != null)
			{
				// Native entries are appended after the named ones. The loop stops at the first
				// Next call that returns nonzero, so an item is added only after a successful
				// fetch.
				enumerator = fovDataObject.NativeDataObject.EnumFormats(1);
				fetched = new int[1];
				INativeUnknown source = enumerator;
				ColumnInfo item;
				while (true)
				{
					item = new ColumnInfo();
					if (source.Next(1, ref item, fetched) != 0) { break; }
					int added = this.Formats.Add(item);
				}
			}
 
		}
 
		public virtual int Clone(INativeUnknown[] clones)
		{
			ColumnInfo[] items = new ColumnInfo[Formats.Count];
			Formats.CopyTo(items, 0);
			return 0;
		}
 
		/// <summary>
		/// Copies the one entry at Position and advances the cursor, whatever count asks for, then
		/// returns 0. Past the end it returns 1 and sets fetched[0] to 0. For example, with 2
		/// entries the third call returns 1.
		/// </summary>
		public virtual int Next(int count, ref ColumnInfo format, int[] fetched)
		{
			if (Position < Formats.Count)
			{
				ColumnInfo info = (ColumnInfo)Formats[Position];
				format.Style = info.Style;
				format.MaxWidth = info.MaxWidth;
				format.Order = 1;
				format.Data = IntPtr.Zero;
				format.MinWidth = -1;
 
				if (fetched != null)
					fetched[0] = 1;
 
				Position++;
				return 0;
			}
 
			if (fetched != null)
				fetched[0] = 0;
 
			return 1;
		}
 
		public virtual int Reset()
		{
			// The next Next call returns the first entry again.
			Position = 0;
			return 0;
		}
 
		public virtual int Skip(int count)
		{
			// Once Position reaches or passes Count, Next returns 1.
			Position += count;
			return 0;
		}
	}
}
