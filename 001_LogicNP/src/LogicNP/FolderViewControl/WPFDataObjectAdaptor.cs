/*
 * Lets a Windows Forms data object serve where a WPF data object is expected, by forwarding each
 * WPF call to the wrapped object. DataFormatEnumerator turns format names into FORMATETC records,
 * one per name, and adds the entries that a wrapped shell data object enumerates itself. It hands
 * them out one at a time through a cursor that Next advances, Reset sets to zero and Skip moves
 * forward.
 */
using System;
using System.Collections;

namespace LogicNP.FolderViewControl
{
	// wraps WinForm data object and convert it to a WPF data object
	class WPFDataObjectAdaptor : System.Windows.IDataObject
	{
		System.Windows.Forms.IDataObject ido;

		internal WPFDataObjectAdaptor(System.Windows.Forms.IDataObject ido)
		{
			this.ido = ido;
		}

		object System.Windows.IDataObject.GetData(string format, bool autoConvert)
		{
			return ido.GetData(format, autoConvert);
		}
		object System.Windows.IDataObject.GetData(Type format)
		{
			return ido.GetData(format);
		}
		object System.Windows.IDataObject.GetData(string format)
		{
			return ido.GetData(format);
		}
		bool System.Windows.IDataObject.GetDataPresent(string format, bool autoConvert)
		{
			return ido.GetDataPresent(format, autoConvert);
		}
		bool System.Windows.IDataObject.GetDataPresent(Type format)
		{
			return ido.GetDataPresent(format);
		}
		bool System.Windows.IDataObject.GetDataPresent(string format)
		{
			return ido.GetDataPresent(format);
		}
		string[] System.Windows.IDataObject.GetFormats(bool autoConvert)
		{
			return ido.GetFormats(autoConvert);
		}
		string[] System.Windows.IDataObject.GetFormats()
		{
			return ido.GetFormats();
		}
		void System.Windows.IDataObject.SetData(string format, object data, bool autoConvert)
		{
			// The Windows Forms overload takes autoConvert before the data, so the arguments are
			// reordered here.
			ido.SetData(format, autoConvert, data);
		}
		void System.Windows.IDataObject.SetData(Type format, object data)
		{
			ido.SetData(format, data);
		}
		void System.Windows.IDataObject.SetData(string format, object data)
		{
			ido.SetData(format, data);
		}
		void System.Windows.IDataObject.SetData(object data)
		{
			ido.SetData(data);
		}

	}

	class DataFormatEnumerator : IEnumFORMATETC
	{
		internal int current;

		internal ArrayList formats;

		internal System.Windows.IDataObject parent;

		/// <summary>
		/// Enumerates every format the parent data object reports.
		/// </summary>
		internal DataFormatEnumerator(System.Windows.IDataObject parent) : this(parent, parent.GetFormats())
		{
		}

		internal DataFormatEnumerator(System.Windows.IDataObject parent, string[] formats)
		{

			this.parent = null;
			this.formats = new ArrayList();

			current = 0;
			this.parent = parent;
			this.formats.Clear();
			FORMATETC formatetc;
			string cf_BITMAP = System.Windows.Forms.DataFormats.Bitmap;
			string cf_METAFILEPICT = System.Windows.Forms.DataFormats.EnhancedMetafile;
			string cf_TEXT = System.Windows.Forms.DataFormats.Text;
			string cf_UNICODETEXT = System.Windows.Forms.DataFormats.UnicodeText;
			string cf_PNG = System.Windows.Forms.DataFormats.StringFormat;
			string cf_JPEG = System.Windows.Forms.DataFormats.StringFormat;
			if (formats != null)
			{
				for (int i = 0; i < formats.Length; i++)
				{
					string format = (string)formats[i];

					formatetc = new FORMATETC();
					// The format name is looked up or registered as a clipboard format, and its id
					// is cut to the 16 bits that FORMATETC holds.
					formatetc.cfFormat = (ushort)System.Windows.Forms.DataFormats.GetFormat(format).Id;
					formatetc.dwAspect = (int)DVASPECT.DVASPECT_CONTENT;
					formatetc.ptd = IntPtr.Zero;
					formatetc.lindex = -1;
					// Bitmaps get the GDI medium and enhanced metafiles the metafile medium; every
					// other name, listed or not, gets global memory.
					if (format.Equals(cf_BITMAP))
					{
						formatetc.tymed = (int)TYMED.TYMED_GDI;
					}
					else if (format.Equals(cf_METAFILEPICT))
					{
						formatetc.tymed = (int)TYMED.TYMED_ENHMF;
					}
					else if (format.Equals(cf_TEXT) || format.Equals(cf_UNICODETEXT) || format.Equals(cf_PNG)
						|| format.Equals(cf_JPEG) || format.Equals(System.Windows.Forms.DataFormats.Rtf) || format.Equals(System.Windows.Forms.DataFormats.CommaSeparatedValue) || format.Equals(System.Windows.Forms.DataFormats.FileDrop)
						|| format.Equals(FOVDataObject.CF_DEPRECATED_FILENAME) || format.Equals(FOVDataObject.CF_DEPRECATED_FILENAMEW))
					{
						formatetc.tymed = (int)TYMED.TYMED_HGLOBAL;
					}
					else
					{
						formatetc.tymed = (int)TYMED.TYMED_HGLOBAL;
					}

					if (formatetc.tymed > 0)
					{
						this.formats.Add(formatetc);
					}
				}
			}

			// Entries from the wrapped shell object are copied as given, with their own aspect and
			// medium, until its enumerator returns anything other than S_OK.
			FOVDataObject fovd = parent as FOVDataObject;
			// gets formats defined for ShellIDList
			if (fovd != null && fovd.WrappedDataObject != null)
			{
				IEnumFORMATETC enumFormat = fovd.WrappedDataObject.EnumFormatEtc((int)DATADIR.DATADIR_GET);
				int[] fetched = new int[1];
				while (true)
				{
					formatetc = new FORMATETC();
					int res = enumFormat.Next(1, ref formatetc, fetched);
					if (res != OLE.S_OK)
					{
						break;
					}

					this.formats.Add(formatetc);
				}
			}


		}


		public virtual int Clone(IEnumFORMATETC[] ppenum)
		{
			FORMATETC[] res = new FORMATETC[formats.Count];
			formats.CopyTo(res, 0);

			return 0;
		}

		/// <summary>
		/// Hands out one entry per call whatever celt asks for, resetting aspect, device and index;
		/// it returns S_OK with a count of 1, or S_FALSE with 0 once the cursor passes the end.
		/// </summary>
		public virtual int Next(int celt, ref FORMATETC rgelt, int[] pceltFetched)
		{
			if (current < formats.Count)
			{
				FORMATETC formatetc = (FORMATETC)formats[current];
				rgelt.cfFormat = formatetc.cfFormat;
				rgelt.tymed = formatetc.tymed;
				rgelt.dwAspect = (int)DVASPECT.DVASPECT_CONTENT;
				rgelt.ptd = IntPtr.Zero;
				rgelt.lindex = -1;
				if (pceltFetched != null)
				{
					pceltFetched[0] = 1;
				}
				current++;
				return 0;
			}
			else
			{
				if (pceltFetched != null)
				{
					pceltFetched[0] = 0;
				}
				return OLE.S_FALSE;
			}
		}

		public virtual int Reset()
		{
			current = 0;
			return 0;
		}

		public virtual int Skip(int celt)
		{
			// No bound is checked here; a cursor moved past the end simply makes Next return
			// S_FALSE.
			current += celt;
			return 0;
		}
	}
}
