/*
 * Reads data out of a native COM data object and turns it into .NET values, and lists the formats
 * it offers. FormatEnumerator builds a fixed list of format records from format names and appends
 * any records from a wrapped object's own enumerator, then hands them out one at a time through a
 * cursor. DataObjectWrapper sends every read and query to the native object it is given at
 * construction. For each read it tries a GDI request, then an HGLOBAL request, then an IStream
 * request, and decodes the memory by format name. Conversion groups let a request for one text,
 * file or bitmap name be met by a related name.
 */
using System ;
using System.Collections ;
using System.IO ;
using System.Runtime.InteropServices ;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using LogicNP.FolderViewControl ;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace App.Interop
{
	/// <summary>
	/// Records are built once in the constructor and not rebuilt later; currentIndex is the cursor
	/// that Next and Skip advance and Reset sets back to zero.
	/// </summary>
	internal class FormatEnumerator : IFormatEnumerator 
	{
		internal int currentIndex = 0;
		internal ArrayList formats = null;
		internal IDataObject dataObject;

        /// <summary>
        /// Takes the format names from the source's own GetFormats result.
        /// </summary>
        internal FormatEnumerator(IDataObject source) : this(source, source.GetFormats())
        {
        }

		/// <summary>
		/// For each name the record gets its clipboard id, the content aspect, no target device and
		/// lindex -1. The medium is GDI for Bitmap, enhanced metafile for EnhancedMetafile, and
		/// HGLOBAL for every other name.
		/// </summary>
		internal FormatEnumerator(IDataObject source, string[] formatList) 
		{
			this.dataObject = null;

			this.formats = new ArrayList();
			this.currentIndex = 0;
			this.dataObject = source;

			this.formats.Clear();
			if (formatList != null)
			{
				for (int i = 0; i < formatList.Length; i++)
				{
					String strFormatName = formatList[i];
					ViewportRecord formatetc = new ViewportRecord();

					// DataFormats.GetFormat registers a name it does not know, so every name gets
					// an id; the cast keeps the low 16 bits.
					formatetc.cfFormat = (ushort)DataFormats.GetFormat(strFormatName).Id;
					formatetc.dwAspect = (int)ComTypes.DVASPECT.DVASPECT_CONTENT;
					formatetc.ptd = IntPtr.Zero;
					formatetc.lindex = -1;

	                if (strFormatName.Equals(DataFormats.Bitmap))
	                    formatetc.tymed = (int)ComTypes.TYMED.TYMED_GDI;
	                else if (strFormatName.Equals(DataFormats.EnhancedMetafile))
	                    formatetc.tymed = (int)ComTypes.TYMED.TYMED_ENHMF;
	                else if (strFormatName.Equals(DataFormats.Text) ||
	                    strFormatName.Equals(DataFormats.UnicodeText) ||
	                    strFormatName.Equals(DataFormats.StringFormat) ||
	                    strFormatName.Equals(DataFormats.Rtf) ||
	                    strFormatName.Equals(DataFormats.CommaSeparatedValue) ||
	                    strFormatName.Equals(DataFormats.FileDrop) ||
	                    strFormatName.Equals(DataObjectWrapper.FolderItemFormat) ||
	                    strFormatName.Equals(DataObjectWrapper.FolderItemListFormat))
	                    formatetc.tymed = (int)ComTypes.TYMED.TYMED_HGLOBAL;
	                else
	                    formatetc.tymed = (int)ComTypes.TYMED.TYMED_HGLOBAL;

	                // Every branch above sets a nonzero medium, so each name in the list is added.
	                if (formatetc.tymed != (int)0)
	                    this.formats.Add(formatetc);
	            }
			}

            // When the source wraps another data object, that object's enumerator is drained and
            // its records are appended after the named ones.
            FOVDataObject dataObj = source as FOVDataObject;
            if (dataObj != null && dataObj.WrappedDataObject != null)
            {
                IFormatEnumerator customEnum = dataObj.WrappedDataObject.EnumFormatEtc(1);

                System.Int32[] retrieved = new System.Int32[1];
                while (true)
                {
                    ViewportRecord formatetc = new ViewportRecord();
                    // The first nonzero result from Next ends the loop and the constructor.
                    // Appended records keep the medium the wrapped object reported.
                    if (0 != customEnum.Next(1, ref formatetc, retrieved))
                        return;

                    this.formats.Add(formatetc);
                }
            }

		}
		public virtual int Clone(IFormatEnumerator[] ppEnumFormatEtc)
		{
            ViewportRecord[] entries = new ViewportRecord[this.formats.Count];
            formats.CopyTo(entries, 0);
			return 0;
		}
		/// <summary>
		/// Returns at most one record per call, whatever celt is. It returns 0 and a fetched count
		/// of 1 while records remain, and 1 and a count of 0 at the end. Aspect, target device and
		/// lindex are written as fixed values, not copied from the stored record.
		/// </summary>
		public virtual int Next(int celt, ref ViewportRecord rgelt, int[] pceltFetched)
		{
            if (this.currentIndex < this.formats.Count)
            {
                ViewportRecord formatetc = (ViewportRecord)this.formats[currentIndex];
                rgelt.cfFormat = formatetc.cfFormat;
                rgelt.tymed = formatetc.tymed;
                rgelt.dwAspect = (int)ComTypes.DVASPECT.DVASPECT_CONTENT;
                rgelt.ptd = IntPtr.Zero;
                rgelt.lindex = -1;
                if (pceltFetched != null) pceltFetched[0] = 1;
                this.currentIndex++;
                return 0;
            }
            else 
            {
                if (pceltFetched != null) pceltFetched[0] = 0;
                return 1;
            }
		}
		public virtual int Reset()
		{
			this.currentIndex = 0;
			return 0;
		}
		/// <summary>
		/// If the cursor moves past the last record, the following Next call reports the end.
		/// </summary>
		public virtual int Skip(int celt)
		{
			this.currentIndex = this.currentIndex+celt;
			return 0;
		}

	}//class FormatEnumerator 


	/// <summary>
	/// Implements native IDataObject methods for transferring data between applications.
	/// </summary>
	internal class DataObjectWrapper : IDataObject 
	{
		/// <summary>
		/// Source for every GetData, QueryGetData and EnumFormatEtc call in this class; set only by
		/// the constructor.
		/// </summary>
		internal IComDataObject nativeDataObject = null;

		/// <summary>
		/// The two custom format names are read from the packed string table. They select the
		/// HGLOBAL medium in enumeration, the string decoders in GetDataFromHGLOBLAL and the file
		/// conversion group.
		/// </summary>
		internal static readonly string FolderItemFormat = PackedStringTable.ReadPackedString(3559);
		internal static readonly string FolderItemListFormat = PackedStringTable.ReadPackedString(3576);

		/// <summary>
		/// QueryDataPresent ORs these five media together, so a query accepts any of them.
		/// </summary>
		private static readonly int[] formattags = new int[]
		{(int)ComTypes.TYMED.TYMED_HGLOBAL, (int)ComTypes.TYMED.TYMED_ISTREAM, 
		 (int)ComTypes.TYMED.TYMED_ENHMF, (int)ComTypes.TYMED.TYMED_MFPICT, 
		 (int)ComTypes.TYMED.TYMED_GDI};
		
		// Read where a serialized object is read: its GUID is a hidden string, so the wrapper
		// still loads where only that placeholder is to be had.
		private static byte[] bytesStreamLayoutStorage {
			// Each read builds a new 16-byte array from the GUID. GetDataStreamFromHGLOBAL
			// compares it against the start of a memory block.
			get { return new Guid(PackedStringTable.ReadPackedString(3486)).ToByteArray(); }
		}


		public DataObjectWrapper(IComDataObject dataSource) 
		{
			this.nativeDataObject = dataSource ;
		}

		public virtual object GetData(String format) 
		{
			return this.GetData(format, true);
		}

		public virtual object GetData(Type format) 
		{
			return this.GetData(format.FullName);
		}

		/// <summary>
		/// Tries the exact format first. If autoConvert is set and the result is null or a raw
		/// MemoryStream, it walks the conversion group, skipping the format itself, and stops at
		/// the first non-null result that is not a stream. For example, "Text" gives the group
		/// StringFormat, UnicodeText, Text: StringFormat is tried, then UnicodeText.
		/// </summary>
		public virtual object GetData(String format, bool autoConvert) 
		{
			object singledata = this.GetDataFromSource(format);
			object originalData = singledata;

			// If we couldn't get the data or only got a raw memory stream,
			// try the conversion formats.
			if (autoConvert)
			{
				if (singledata == null || singledata is MemoryStream) 
				{
					String[] formats = GetConversionFormats(format);
					if (formats != null) 
					{
						for (int i = 0; i < formats.Length; i++) 
						{
							if (!format.Equals(formats[i])) 
							{
								singledata = this.GetDataFromSource(formats[i]);
								if (singledata != null && singledata is MemoryStream == false)
								{
									// Clearing the first result makes the converted value win at
									// the return. If no conversion succeeds, the first result is
									// returned when it is not null, so a MemoryStream is kept over
									// nothing.
									originalData = null; // discard memorystream type
									break;
								}
							}
						}
					}
				}
			}

			if (originalData != null)
				return originalData;
			
			return singledata;
		}

		
		/// <summary>
		/// The order is the GDI path (only for Bitmap and EnhancedMetafile), then HGLOBAL, then
		/// IStream. Any exception is caught and the value found so far is returned, which may be
		/// null.
		/// </summary>
		private object GetDataFromSource(String formatName) 
		{
			object data = null;

			try {

				data = GetDataPrimary(formatName);
				if (data == null) 
				{
					data = GetDataHGlobal(formatName);
				}
				if (data == null)
					data = GetDataStream(formatName);

			}
			catch (Exception) 
			{
			}

			return data;
		}


		/// <summary>
		/// Text, Rtf, Html and OemText are read as ANSI strings and UnicodeText as UTF-16. FileDrop
		/// becomes a file list. The first custom format becomes a one-element array holding an ANSI
		/// string and the list format a one-element array holding a UTF-16 string. Every other name
		/// goes through the serializable path.
		/// </summary>
		private object GetDataFromHGLOBLAL(String formatName, IntPtr hglobal) 
		{
            object data = null;

			if (hglobal != IntPtr.Zero)
			{
                if (formatName.Equals(DataFormats.Text) ||
                    formatName.Equals(DataFormats.Rtf) ||
                    formatName.Equals(DataFormats.Html) ||
                    formatName.Equals(DataFormats.OemText))
                    data = PtrToStringAnsi(hglobal, false);
                else if (formatName.Equals(DataFormats.UnicodeText))
                    data = PtrToStringAnsi(hglobal, true);
                else if (formatName.Equals(DataFormats.FileDrop))
                    data = GetFilenamesFromHDROP(hglobal);
                else if (formatName.Equals(FolderItemFormat))
                {
                    String[] cfiles = new String[1];
                    cfiles[0] = PtrToStringAnsi(hglobal, false);
                    data = cfiles;
                }
                else if (formatName.Equals(FolderItemListFormat))
                {
                    String[] cfiles = new String[1];
                    cfiles[0] = PtrToStringAnsi(hglobal, true);
                    data = cfiles;
                }
                else
                    data = GetDataFromHGLOBLALAsSerializable(hglobal);
            }
			return data;
		}


		/// <summary>
		/// Success is judged by a nonzero handle in the returned medium. The medium is released
		/// only after decoding, because the decoders read from the handle while it is still owned.
		/// </summary>
		private object GetDataHGlobal(String formatName) 
		{
			ViewportRecord formatetc = new ViewportRecord();

			StorageMedium medium	 = new StorageMedium();

			formatetc.cfFormat = (ushort)DataFormats.GetFormat(formatName).Id;
			formatetc.dwAspect = (int)ComTypes.DVASPECT.DVASPECT_CONTENT;
			formatetc.lindex   = -1;
			formatetc.tymed	   = (int)ComTypes.TYMED.TYMED_HGLOBAL;
			medium.tymed = (int)ComTypes.TYMED.TYMED_HGLOBAL;

			object data = null;
			int hResult = nativeDataObject.GetData(ref formatetc, ref medium);

			if(medium.unionmember != IntPtr.Zero) 
			{
				// Found the data, now extract it
				data = GetDataFromHGLOBLAL(formatName, medium.unionmember);
				
				// Release the memory
				NativeMethods.ReleaseStgMedium(ref medium);
			}

			return data;
		}

		
		/// <summary>
		/// The stream's content is copied into a new HGLOBAL sized from Stat's cbSize, so the same
		/// HGLOBAL decoder serves both paths. The finally block frees that HGLOBAL once decoding is
		/// done.
		/// </summary>
		private object GetDataStream(String formatName) 
		{
			ViewportRecord formatetc = new ViewportRecord();

			StorageMedium medium	 = new StorageMedium();

			formatetc.cfFormat = (ushort)DataFormats.GetFormat(formatName).Id;
			formatetc.dwAspect = (int)ComTypes.DVASPECT.DVASPECT_CONTENT;
			formatetc.lindex   = -1;
			formatetc.tymed	   = (int)ComTypes.TYMED.TYMED_ISTREAM;
			medium.tymed = (int)ComTypes.TYMED.TYMED_ISTREAM;

			if(nativeDataObject.GetData(ref formatetc, ref medium) == 0 && medium.unionmember != IntPtr.Zero) 
			{
				IComStream dataStream = (IComStream)Marshal.GetObjectForIUnknown(medium.unionmember);
				// The runtime wrapper keeps the stream alive, so the reference held by the medium
				// is released at once.
				Marshal.Release(medium.unionmember);

				// Allocate an HGLOBAL big enough for the stream
				STATSTG stats;
				dataStream.Stat(out stats, 0);

				int bytearraysize = (int) stats.cbSize;

				IntPtr hglobal = NativeMethods.GlobalAlloc(0x2042 /*GMEM_SHARE | GMEM_ZEROINIT | GMEM_MOVEABLE*/, bytearraysize);
				IntPtr pointer = NativeMethods.GlobalLock(hglobal);

				// Load the stream into an HGLOBAL and extract the data from it
				int bytesread = dataStream.Read(pointer, bytearraysize);
				NativeMethods.GlobalUnlock(hglobal);

				try
				{
					return GetDataFromHGLOBLAL(formatName, hglobal);
				}
				finally
				{
					NativeMethods.GlobalFree(new HandleRef(null, hglobal));
				}
			}
				
			return null;
		}

		
		/// <summary>
		/// Names other than Bitmap and EnhancedMetafile return null at once, so GetDataFromSource
		/// moves on to HGLOBAL. Only Bitmap turns the handle into an Image. Image.FromHbitmap
		/// copies the bitmap, so releasing the medium afterwards leaves the Image usable.
		/// </summary>
		private object GetDataPrimary(String formatName) 
		{
			ViewportRecord formatetc = new ViewportRecord();

			StorageMedium medium	 = new StorageMedium();

			int reqdTymed = 0;
			if (formatName.Equals(DataFormats.Bitmap))
				reqdTymed = (int)ComTypes.TYMED.TYMED_GDI;
			else if (formatName.Equals(DataFormats.EnhancedMetafile))
				reqdTymed = (int)ComTypes.TYMED.TYMED_ENHMF;

			if (reqdTymed == 0)
				return null;

			formatetc.cfFormat = (ushort)DataFormats.GetFormat(formatName).Id;
			formatetc.dwAspect = (int)ComTypes.DVASPECT.DVASPECT_CONTENT;
			formatetc.lindex   = -1;
			formatetc.tymed	   = reqdTymed;
			medium.tymed = reqdTymed;

			object data = null;
            try
            {
			    // Exceptions from the native call are swallowed; the handle check below decides
			    // the outcome.
			    int hResult = nativeDataObject.GetData(ref formatetc, ref medium);
		    }
		    catch (Exception)
            { }

			if(medium.unionmember != IntPtr.Zero) 
			{
				if (formatName.Equals(DataFormats.Bitmap))
					data = Image.FromHbitmap(medium.unionmember);

				NativeMethods.ReleaseStgMedium(ref medium);
			}

			return data;
		}

		public virtual bool GetDataPresent(String format) 
		{
			return this.GetDataPresent(format, true);
		}
		
		public virtual bool GetDataPresent(Type format) 
		{
			return this.GetDataPresent(format.FullName);
		}

		/// <summary>
		/// Works the same way as the conversion walk in GetData but uses QueryGetData, and returns
		/// true at the first related format the source offers.
		/// </summary>
		public virtual bool GetDataPresent(String format, bool autoConvert) 
		{
			bool found = QueryDataPresent(format);
			if (!found) 
			{
				if (autoConvert) 
				{
					String[] formats = GetConversionFormats(format);
					if (formats == null)
						return found;

					for (int i = 0; i < formats.Length; i++) 
					{
						if (!format.Equals(formats[i])) 
						{
							found = QueryDataPresent(formats[i]);
							if (found)
								return found;
						}
					}
				}
			}

			return found;

		}

		/// <summary>
		/// The query asks for all five media at once, so the answer is yes if the format is
		/// available in any of them.
		/// </summary>
		private bool QueryDataPresent(String format) 
		{
			ViewportRecord formatetc = new ViewportRecord();

			formatetc.cfFormat = (ushort)DataFormats.GetFormat(format).Id;
			formatetc.dwAspect = (int)ComTypes.DVASPECT.DVASPECT_CONTENT;
			formatetc.lindex   = -1;
			for (int i = 0; i < formattags.Length; i++)
				formatetc.tymed = formatetc.tymed | formattags[i];
			
			return nativeDataObject.QueryGetData(ref formatetc) == 0;
		}

		public virtual string[] GetFormats() 
		{
			return this.GetFormats(true);
		}

		/// <summary>
		/// Each native format id is mapped to a name. With autoConvert, each name is expanded to
		/// its conversion group; duplicates are then removed, keeping first-seen order. For
		/// example, a source offering UnicodeText and Text yields StringFormat, UnicodeText, Text
		/// once each.
		/// </summary>
		public virtual string[] GetFormats(bool autoConvert) 
		{
            IFormatEnumerator fenum = null;
			ArrayList formatList = new ArrayList();
            try
            {
                fenum = nativeDataObject.EnumFormatEtc(1 /* DATADIR_GET*/);
            }
            catch (Exception)
            { }

			if (fenum != null) 
			{
				int hr2 = fenum.Reset();
				ViewportRecord fmtetc = new ViewportRecord();

				int[] retrieved = new int[1];
				// Seeding 1 makes the loop run once. Each pass sets it back to 0 before Next, so a
				// thrown call ends the loop.
				retrieved[0] = 1;
				while (retrieved[0] > 0) 
				{
					retrieved[0] = 0;
					try
					{
					    int hr = fenum.Next(1, ref fmtetc, retrieved);
					}
					catch (Exception)
					{ }
					if (retrieved[0] > 0)
					{
						// GetFormat by id always returns a format object, so even an unregistered
						// id gets a name.
						String strRetrFormatName =
								DataFormats.GetFormat((int)fmtetc.cfFormat).Name;

						if (autoConvert) 
						{
							String[] addFormats = GetConversionFormats(strRetrFormatName);

							for (int f2 = 0; f2 < addFormats.Length; f2++)
								formatList.Add(addFormats[f2]);
						}
						else 
						{
							formatList.Add(strRetrFormatName);
						}
					} 

				}
			}
			
			// copy to the array
			String[] formats = new String[formatList.Count];
			formatList.CopyTo(formats, 0);

			return DistinctFormats(formats);
		}

		/// <summary>
		/// Keeps the first occurrence of each name in input order; an empty input gives an empty
		/// array.
		/// </summary>
		private static String[] DistinctFormats(String[] formats) 
		{
			ArrayList readFormats = new ArrayList();
			for (int i = 0; i < formats.Length; i++) 
			{
				String strFormatName = formats[i];
				if (!readFormats.Contains(strFormatName))
						readFormats.Add(strFormatName);
			}
			String[] returnFormats = new String[readFormats.Count];
			readFormats.CopyTo(returnFormats, 0);

			return returnFormats;
		}

        /// <summary>
        /// Copies the whole global block as sized by GlobalSize. If the block is longer than the 16
        /// marker bytes and starts with them, custOffset is set and the stream starts after them.
        /// For example, a 100-byte block with the marker gives an 84-byte stream at offset 16. A
        /// failed lock throws before anything is read.
        /// </summary>
        private Stream GetDataStreamFromHGLOBAL(IntPtr pointer, out bool custOffset)
        {
            IntPtr qq = NativeMethods.GlobalLock(pointer);
            if (qq == IntPtr.Zero)
                throw new ExternalException("", unchecked((int)0x8007000E));

            try
            {
                int sz = NativeMethods.GlobalSize(pointer);
                byte[] b = new byte[sz];

                Marshal.Copy(qq, b, 0, sz);

                int offset = 0;
                // The test is strictly greater, so a block exactly as long as the marker is
                // treated as plain data.
                if (sz > bytesStreamLayoutStorage.Length)
                {
                    custOffset = true;
                    for (int i = 0; i < bytesStreamLayoutStorage.Length; i++)
                    {
                        if (bytesStreamLayoutStorage[i] != b[i])
                        {
                            custOffset = false;
                            break;
                        }
                    }
                    if (custOffset)
                        offset = (int)bytesStreamLayoutStorage.Length;
                }
                else
                    custOffset = false;

                Stream readStream = new MemoryStream(b, offset, b.Length - offset);
                return readStream;
            }
            finally
            {
                NativeMethods.GlobalUnlock(pointer);
            }
        }

		/// <summary>
		/// DragQueryFile with index -1 returns the file count. Each name is read into a
		/// 260-character buffer and cut to the length returned. A failed permission demand throws
		/// and stops the whole list. With no files the result is null.
		/// </summary>
		private String[] GetFilenamesFromHDROP(IntPtr hdrop) 
		{
			String[] fileDrops = null;

			// Determine how many files to extract
			//
            StringBuilder sb = new StringBuilder(260);
            int fileCount = NativeMethods.DragQueryFile(hdrop, -1, null, 0);

            if (fileCount > 0)
            {
                fileDrops = new String[fileCount];

                // Extract the files
                //
                for (int i = 0; i < fileCount; i++)
                {
                    int charactersCopied = NativeMethods.DragQueryFile(hdrop, i, sb, sb.Capacity);
                    String fileName = sb.ToString();
                    if (fileName.Length > charactersCopied)
                        fileName = fileName.Substring(0, charactersCopied);

                    // Demand to access this file.
                    //
                    new FileIOPermission(FileIOPermissionAccess.AllAccess, fileName).Demand();
                    fileDrops[i] = fileName;
                }
            }
			return fileDrops;
		}

		/// <summary>
		/// Only marker-prefixed blocks are deserialized, using DataBinder as the binder. Otherwise
		/// the raw MemoryStream is returned, which GetData treats as a reason to try conversion
		/// formats.
		/// </summary>
		private object GetDataFromHGLOBLALAsSerializable(IntPtr hglobal) 
		{
            bool cuttype;
			Stream dataStream = GetDataStreamFromHGLOBAL(hglobal, out cuttype);
            if (cuttype)
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new DataBinder();
                return formatter.Deserialize(dataStream);
            }

            return dataStream;
		}

        /// <summary>
        /// With isunicode set, the text is read as UTF-16 up to the first null character; otherwise
        /// it is read as ANSI. The block is unlocked in the finally block even when reading throws.
        /// </summary>
        private String PtrToStringAnsi(IntPtr pointer, bool isunicode)
        {
            String text = null;
            IntPtr qq = NativeMethods.GlobalLock(pointer);

            try
            {
                if (isunicode)
                    return Marshal.PtrToStringUni(qq);

                text = Marshal.PtrToStringAnsi(qq);
            }
            finally
            {
                NativeMethods.GlobalUnlock(pointer);
            }
            return text;
        }

		/// <summary>
		/// ISerializable objects are stored under the Serializable format and others under their
		/// type's full name. Every overload ends in the three-argument SetData.
		/// </summary>
		public virtual void SetData(object data) 
		{
			if (data is ISerializable) 
				SetData(DataFormats.Serializable, data);
			else 
				SetData(data.GetType(), data);
		}


		public virtual void SetData(String format, object data) 
		{
			SetData(format, true, data);
		}

		public virtual void SetData(Type format, object data) 
		{
			SetData(format.FullName, data);
		}

		public virtual void SetData(String format, bool autoConvert, object data) 
		{
		}

		/// <summary>
		/// A null format gives null. Text names map to StringFormat, UnicodeText, Text. FileDrop
		/// and the two custom names map to FileDrop, the list format, then the single format.
		/// Bitmap or the Bitmap type name maps to the type name, then Bitmap. Any other name maps
		/// to itself alone. The order sets which alternative GetData tries first.
		/// </summary>
		private static String[] GetConversionFormats(String format) 
		{
			if (format == null)
				return null;

			if (format.Equals(DataFormats.Text) ||
					format.Equals(DataFormats.UnicodeText) ||
					format.Equals(DataFormats.StringFormat)) 
			{
				String[] texts = new String[3];
				texts[0] = DataFormats.StringFormat;
				texts[1] = DataFormats.UnicodeText;
				texts[2] = DataFormats.Text;
				return texts;
			}

            if (format.Equals(DataFormats.FileDrop) ||
                    format.Equals(DataObjectWrapper.FolderItemFormat) ||
                    format.Equals(DataObjectWrapper.FolderItemListFormat))
            {
                String[] texts = new String[3];
                texts[0] = DataFormats.FileDrop;
                texts[1] = DataObjectWrapper.FolderItemListFormat;
                texts[2] = DataObjectWrapper.FolderItemFormat;
                return texts;
            }

            if (format.Equals(DataFormats.Bitmap) || format.Equals(typeof(Bitmap).FullName))
            {
                String[] texts = new String[2];
				texts[0] = typeof(Bitmap).FullName;
				texts[1] = DataFormats.Bitmap;
				return texts;
			}
			
			String[] generic = new String[1];
			generic[0] = format;
			return generic;

		}

	}//class DataObjectWrapper 
}//namespace App.Interop
