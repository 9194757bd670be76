using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Collections.Generic;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// DataObject allows data (clipboard or drag/drop) transfers between FIV Controls.
	/// </summary>
	public class FIVDataObject : IOleDataObject, System.Windows.Forms.IDataObject
	{
		internal const string CFSTR_SHELLIDLIST = "Shell IDList Array";
		public const string CFSTR_FILEDESCRIPTORW = "FileGroupDescriptorW";
		public const string CFSTR_FILEDESCRIPTORA = "FileGroupDescriptor";
		public const string CFSTR_FILECONTENTS = "FileContents";

		internal System.Windows.Forms.IDataObject dataObject;
		internal IOleDataObject oleDataObject;

		/// <summary>
		/// These 16 bytes are written ahead of every BinaryFormatter payload in SaveObjectToHandle
		/// so that the stored bytes can be recognised as a serialized object.
		/// </summary>
		internal static readonly byte[] serializedObjectID = new Guid("FD9EA796-3B13-4370-A679-56106BB288FB").ToByteArray();
		internal static readonly string CF_DEPRECATED_FILENAME = "FileName";
		internal static readonly string CF_DEPRECATED_FILENAMEW = "FileNameW";

		#region Constructors
		internal FIVDataObject()
		{
			this.dataObject = new System.Windows.Forms.DataObject();
			this.oleDataObject = null;
		}

		internal FIVDataObject(IOleDataObject odo)
		{
			this.dataObject = new System.Windows.Forms.DataObject();
			this.oleDataObject = odo;	
		}

		internal FIVDataObject(System.Windows.Forms.IDataObject odo)
		{
			this.dataObject = odo;
			this.oleDataObject = null;
		}
		#endregion

		#region IOleDataObject Implementation
		/// <summary>
		/// Any medium that overlaps one of these bits passes GetTymedUseable. TYMED_ISTORAGE and
		/// TYMED_FILE are not in the list, so a request for only those gets DV_E_TYMED.
		/// </summary>
		private static readonly int[] ALLOWED_TYMEDS = new int[] 
			{
				NativeMethods.TYMED_HGLOBAL,
				NativeMethods.TYMED_ISTREAM,
				NativeMethods.TYMED_ENHMF,
				NativeMethods.TYMED_MFPICT,
				NativeMethods.TYMED_GDI
			};

		private bool GetTymedUseable(int tymed)
		{
			for (int i = 0; i < ALLOWED_TYMEDS.Length; i++)
			{
				if ( (tymed & ALLOWED_TYMEDS[i]) != 0)
					return true;
			}
	
			return false;
		}

		/// <summary>
		/// The wrapped OLE object is asked first. If it fails, the managed store is used only for a
		/// format the store already holds; otherwise the OLE error is returned unchanged.
		/// </summary>
		int IOleDataObject.GetData(ref FORMATETC formatetc, ref STGMEDIUM medium)
		{
			string format = System.Windows.Forms.DataFormats.GetFormat((int)formatetc.cfFormat).Name;

			int hr = 0;
			if (this.oleDataObject != null)
			{
				hr = this.oleDataObject.GetData(ref formatetc, ref medium);
				if (hr == NativeMethods.S_OK)
					return hr;

				if (!this.dataObject.GetDataPresent(format))
					return hr;
			}
			

			if (!GetTymedUseable(formatetc.tymed))
				return NativeMethods.DV_E_TYMED;

			if ((formatetc.tymed & NativeMethods.TYMED_HGLOBAL) != 0)
			{
				medium.tymed = NativeMethods.TYMED_HGLOBAL;

				// The block starts as a single byte and is grown with GlobalReAlloc by the
				// Save*ToHandle helpers once the real size is known.
				medium.unionmember = Win32.GlobalAlloc(Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE | Win32.GMEM_ZEROINIT, 1);

				medium.pUnkForRelease = IntPtr.Zero;

				if (medium.unionmember == IntPtr.Zero)
					return NativeMethods.E_OUTOFMEMORY;

				hr = ((IOleDataObject)this).GetDataHere(ref formatetc, ref medium);
				// On failure the block allocated here is freed, so the caller never receives a
				// handle it has to release.
				if (!NativeMethods.SUCCEEDED(hr))
				{
					Win32.GlobalFree(new HandleRef(medium, medium.unionmember));
					medium.unionmember = IntPtr.Zero;
				}

				return hr;
			}

			// This branch expects the stored data to be a byte[]. The HGLOBAL is created with
			// fDeleteOnRelease = true, so releasing the stream also frees the memory.
			if ((formatetc.tymed & NativeMethods.TYMED_ISTREAM) != 0)
			{
				medium.tymed = NativeMethods.TYMED_ISTREAM;
				medium.pUnkForRelease = IntPtr.Zero;

				object data = GetData(format);
				if (data == null)
					return Win32.DV_E_FORMATETC;

				byte[] dataBytes = data as byte[]; 
				if (dataBytes == null)
					return NativeMethods.DV_E_TYMED;
				IntPtr hglobal = Win32.GlobalAlloc(Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE | Win32.GMEM_ZEROINIT, dataBytes.Length);
				IntPtr pdata = Win32.GlobalLock(new HandleRef(null, hglobal));
				System.Runtime.InteropServices.Marshal.Copy(dataBytes, 0, pdata, dataBytes.Length);
				Win32.GlobalUnlock(new HandleRef(null, hglobal));

				IntPtr stream = IntPtr.Zero;
				Win32.CreateStreamOnHGlobal(hglobal, true, ref stream);

				medium.unionmember = stream;
				
				return NativeMethods.S_OK;
			}

			// Any other medium falls through to GetDataHere, which accepts only HGLOBAL and
			// otherwise returns DV_E_TYMED.
			medium.tymed = formatetc.tymed;
			return ((IOleDataObject)this).GetDataHere(ref formatetc, ref medium);
		}
		
		/// <summary>
		/// Streams, text, file lists and serializable objects are written into medium.unionmember.
		/// The checks run in order: Stream first, then raw bytes, then format names, then serializability.
		/// </summary>
		private int SaveDataToHandle(object data, string format, ref STGMEDIUM medium)
		{
			int hr = NativeMethods.E_FAIL;

			// use the format to check what type of format it is, we want to store it as:
			// STRING, UNICODETEXT, BINARY, BITMAP, ENHMETAFILE
			//
			if(data is System.IO.Stream)
				return SaveStreamToHandle(ref medium.unionmember, (System.IO.Stream)data);

			if (data is byte[])
				return SaveObjectToHandle(ref medium.unionmember, data);
			
			if (format.Equals(System.Windows.Forms.DataFormats.Text) || 
				format.Equals(System.Windows.Forms.DataFormats.Rtf) ||
				format.Equals(System.Windows.Forms.DataFormats.Html) ||
				format.Equals(System.Windows.Forms.DataFormats.OemText))
			{
				return SaveStringToHandle(medium.unionmember, data.ToString(), false);
			}
			else if (format.Equals(System.Windows.Forms.DataFormats.UnicodeText))
			{
				return SaveStringToHandle(medium.unionmember, data.ToString(), true);
			}
			else if (format.Equals(System.Windows.Forms.DataFormats.FileDrop))
			{
				return SaveFileListToHandle(medium.unionmember, (string[])data); 
			}
			else if (format.Equals(CF_DEPRECATED_FILENAME))
			{
				// FileName and FileNameW carry only the first path. An empty array throws
				// IndexOutOfRangeException here.
				string[] str = (string[])data;
				return SaveStringToHandle(medium.unionmember, str[0], false);
			}
			else if(format.Equals(CF_DEPRECATED_FILENAMEW))
			{
				string[] str = (string[])data;
				return SaveStringToHandle(medium.unionmember, str[0], true);
			}
			else if (format.Equals(System.Windows.Forms.DataFormats.Dib))
			{
				// An Image stored as Dib is refused, so it is never passed on to binary
				// serialization.
				if (data is System.Drawing.Image)
					return NativeMethods.DV_E_TYMED;
			}

			// Data is rejected with E_FAIL unless the format is Serializable, or the data
			// implements ISerializable or is marked serializable.
			if (!format.Equals(System.Windows.Forms.DataFormats.Serializable) && 
				!(data is System.Runtime.Serialization.ISerializable))
			{
				if (data == null || !data.GetType().IsSerializable)
					return hr;
			}

			return SaveObjectToHandle(ref medium.unionmember, data);
		}

		/// <summary>
		/// A byte[] is copied as it stands. Any other object is written as the 16-byte marker
		/// followed by its BinaryFormatter output.
		/// </summary>
		private int SaveObjectToHandle(ref IntPtr handle, object data)
		{
			byte[] buffer = data as byte[]; 
			if (buffer != null)
			{
				handle = Win32.GlobalReAlloc(new HandleRef(null, handle), buffer.Length, Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE);
				IntPtr ptr = Win32.GlobalLock(new HandleRef(null, handle));
				System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, buffer.Length);
				Win32.GlobalUnlock(new HandleRef(null, handle));
			}
			else
			{
				// save the class ID so we can reconstruct it later
				//
				Stream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write(serializedObjectID);
				BinaryFormatter formatter = new BinaryFormatter(); 
				formatter.Serialize(stream, data); 

				return SaveStreamToHandle(ref handle, stream);
			}

			return NativeMethods.S_OK;
		}

		/// <summary>
		/// This resizes the handle passed in, or allocates one if it is zero. Because the allocation
		/// here has no GMEM_ZEROINIT, the bytes are exactly the stream contents from position 0.
		/// </summary>
		private int SaveStreamToHandle(ref IntPtr handle, Stream stream)
		{
			// make sure the handle is big enough...
			//
			int size = (int)stream.Length;
			IntPtr newHandle = (handle == IntPtr.Zero) ?
				Win32.GlobalAlloc(Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE, size) :
				Win32.GlobalReAlloc(new HandleRef(null, handle), size, Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE);
			if (newHandle == IntPtr.Zero)
				return NativeMethods.E_OUTOFMEMORY;
			handle = newHandle;

			// get a pointer to the raw memory
			// 
			IntPtr ptr = Win32.GlobalLock(new HandleRef(null, handle));
			if (ptr == IntPtr.Zero)
				return NativeMethods.E_OUTOFMEMORY;

			try
			{
				byte[] buffer = new byte[size];
				stream.Position = 0;
				stream.Read(buffer, 0, size); 
              
				// copy the buffer into the unmanaged memory
				//
				System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, size);
			}
			finally
			{
				Win32.GlobalUnlock(new HandleRef(null, handle));
			}
			
			return NativeMethods.S_OK;
		}

		/// <summary>
		/// Writes a null-terminated string, either UTF-16 or in the ANSI code page. Example: "abc"
		/// as Unicode takes 3*2+2 = 8 bytes. Zero-init supplies the final null.
		/// </summary>
		private int SaveStringToHandle(IntPtr handle, String str, bool unicode)
		{
			if (handle == IntPtr.Zero)
				return NativeMethods.E_INVALIDARG;

			// we can just ReAlloc the buffer as the new one if bigger, and if it's smaller it doesn't matter...
			//
			IntPtr newPointer = IntPtr.Zero;

			if (unicode)
			{
				// 2=1*2+2=sizeof(char)*Length+sizeof(termination char)  
				int size = str.Length * 2 + 2; 

				newPointer = Win32.GlobalReAlloc(new HandleRef(null, handle), size, Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE | Win32.GMEM_ZEROINIT);
				if (newPointer == IntPtr.Zero)
					return NativeMethods.E_OUTOFMEMORY;

				IntPtr pointer = Win32.GlobalLock(new HandleRef(null, newPointer));
				if (pointer == IntPtr.Zero)
					return NativeMethods.E_OUTOFMEMORY;

				// copy memory pulls from pointer1 the number of bytes you specify
				//
				char[] chars = str.ToCharArray(0, str.Length);
				Win32.CopyMemoryW(pointer, chars, chars.Length * 2);
			}
			else
			{
				// The first call, with a null buffer, only measures the ANSI byte count; the
				// second call performs the conversion.
				int count = Win32.WideCharToMultiByte(Win32.CP_ACP, 0, str, str.Length, null, 0, IntPtr.Zero, IntPtr.Zero);

				byte[] bytes = new byte[count];
				int converted = Win32.WideCharToMultiByte(Win32.CP_ACP, 0, str, str.Length, bytes, bytes.Length, IntPtr.Zero, IntPtr.Zero);

				newPointer = Win32.GlobalReAlloc(new HandleRef(null, handle), count + 1, Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE | Win32.GMEM_ZEROINIT);
				if (newPointer == IntPtr.Zero)
					return NativeMethods.E_OUTOFMEMORY;

				IntPtr pointer = Win32.GlobalLock(new HandleRef(null, newPointer));
				if (pointer == IntPtr.Zero)
					return NativeMethods.E_OUTOFMEMORY;

				// copy memory pulls from pointer1 the number of bytes you specify
				//
				Win32.CopyMemory(pointer, bytes, count);
				// need a terminating null character
				byte[] terminator = new byte[1];
				// Writes the terminating zero byte just past the converted bytes, inside the count
				// + 1 allocation.
				Marshal.Copy(terminator, 0, (IntPtr)((long)(IntPtr)pointer + count), 1);

			}

			// unlock the memory handle...
			//
			if (newPointer != IntPtr.Zero)
				Win32.GlobalUnlock(new HandleRef(null, newPointer));
			
			return NativeMethods.S_OK;
		}

		// Utility method to get Length of a string when it is converted to 
		// ASCII by the marhsaller
		internal static int GetPInvokeStringLength(string s)
		{
			if (s == null)
			{
				return 0;
			}
			else if (Marshal.SystemDefaultCharSize == 2)
			{
				return s.Length;
			}
			else
			{
				if (s.Length == 0)
					return 0;
				else if (s.IndexOf('\0') > -1)
				{
					return GetEmbededNullStringLengthAnsi(s);
				}
				else
				{
					return Win32.lstrlen(s);
				}
			}
		}
	 
		/// <summary>
		/// Splits at each embedded null, since lstrlen would stop at the first one. The +1 counts
		/// the removed null. Example: "ab\0c" gives 2+1+1 = 4.
		/// </summary>
		private static int GetEmbededNullStringLengthAnsi(string s)
		{
			int embededNullIndex = s.IndexOf('\0'); 
			if (embededNullIndex > -1)
			{
				string s1 = s.Substring(0, embededNullIndex);
				string s2 = s.Substring(embededNullIndex + 1);
				// Length of s1 + '\0' + Length of s2
				return GetPInvokeStringLength(s1) + GetEmbededNullStringLengthAnsi(s2) + 1;
			}
			else
			{	
				return GetPInvokeStringLength(s);
			}
		}

		/// <summary>
		/// Builds a CF_HDROP block: a 20-byte DROPFILES header followed by a list of paths, each
		/// ending in a null, with one more null closing the list. A null or empty array returns
		/// S_OK and writes nothing.
		/// </summary>
		private int SaveFileListToHandle(IntPtr handle, string[] files)
		{
			// special case: 0 files is allowed...just return S_OK
			//
			if (files != null)
			{
				if (files.Length < 1)
					return NativeMethods.S_OK;
				else if (handle == IntPtr.Zero)
					return NativeMethods.E_INVALIDARG;

				byte[] buffer;
				bool wideOS = Marshal.SystemDefaultCharSize != 1;
			
				IntPtr pointer = IntPtr.Zero;
				IntPtr pointer1 = IntPtr.Zero;
				IntPtr newPointer = IntPtr.Zero;

				// the DROPFILES struct consists of a 32-bit offset to the start
				// of the double-NULL terminated list of files + a POINT which is 2 32-bit ints...
				//
				int structSize = 20;
				int size = structSize;

				if (wideOS)
				{
					for (int i = 0; i < files.Length; i++)
					{
						// add one for the null termination
						size += (files[i].Length + 1) * 2; 
					}

					// Account for last empty null string
					size += 2; 
				}
				else
				{
                    for (int i = 0; i < files.Length; ++i)
                    {
                        size += GetPInvokeStringLength(files[i]) + 1;
                    }
					size++;
				}

				newPointer = Win32.GlobalReAlloc(new HandleRef(null, handle), size, Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE);
				if (newPointer == IntPtr.Zero)
					return NativeMethods.E_OUTOFMEMORY;

				pointer = Win32.GlobalLock(new HandleRef(null, newPointer));
				if (pointer == IntPtr.Zero)
					return NativeMethods.E_OUTOFMEMORY;

				// create th DROPFILES struct...
				//
				pointer1 = pointer; 

				// The header is five ints: pFiles, pt.x, pt.y, fNC and fWide. Setting fWide to -1
				// marks the list as UTF-16.
				int[] dropFilesMembers = new int[5];
				// pFiles
				dropFilesMembers[0] = structSize;
				// pt.x = pt.y = 0; fNC = FALSE;
				//
				if (wideOS)
					dropFilesMembers[4] = -1;

				// copy the data into unmanaged memory
				//
				Marshal.Copy(dropFilesMembers, 0, pointer1, dropFilesMembers.Length);

				// P/Invoke handles marshalling c# strings to old-style C strings
				// for us....but we have to marshal one string at a time...	
				// take into consideration embedded nulls...
				pointer1 = Win32.AdvancePtr(pointer1, structSize);
				for (int j = 0; j < files.Length; j++)
				{
					if (wideOS)
					{	
						// (unmangaged memory block, managed memory block, number of bytes to copy) 
						Win32.CopyMemoryW(pointer1, files[j], files[j].Length * 2);
						pointer1 = Win32.AdvancePtr(pointer1, (files[j].Length) * 2);

						buffer = new byte[2];
						// terminate with a null
						Marshal.Copy(buffer, 0, pointer1, 2);
						pointer1 = Win32.AdvancePtr(pointer1, 2);
					}
					else
					{
						int tempLength = GetPInvokeStringLength(files[j]);
						Win32.CopyMemoryA(pointer1, files[j], tempLength);
						pointer1 = Win32.AdvancePtr(pointer1, tempLength);

						buffer = new byte[1];
						Marshal.Copy(buffer, 0, pointer1, 1);
						pointer1 = Win32.AdvancePtr(pointer1, 1);
					}
				}

				// need one more null termination for the end of the list... 
				if (wideOS)
				{
					char[] buff = new char[1];
					Marshal.Copy(buff, 0, pointer1, 1);
					pointer1 = Win32.AdvancePtr(pointer1, 2);
				}
				else
				{
					buffer = new byte[1];
					Marshal.Copy(buffer, 0, pointer1, 1);
					pointer1 = Win32.AdvancePtr(pointer1, 1);
				}
 
				// unlock the memory handle...
				//
				Win32.GlobalUnlock(new HandleRef(null, newPointer));
			}

			return NativeMethods.S_OK;
		}
		
		#endregion

		#region IOleDataObject Methods implementation
		/// <summary>
		/// Backs GetDataHere by writing into the caller's medium, and only for HGLOBAL. Both the
		/// requested tymed and the medium's tymed must pass GetTymedUseable.
		/// </summary>
		private int GetDataIntoOleStructs(ref FORMATETC formatetc, ref STGMEDIUM medium)
		{
			if (!GetTymedUseable(formatetc.tymed))
				return NativeMethods.DV_E_TYMED;

			if (!GetTymedUseable(medium.tymed))
				return NativeMethods.DV_E_TYMED;

			// get the clipboard format name from the formatetc structure
			//
			string format = System.Windows.Forms.DataFormats.GetFormat((int)formatetc.cfFormat).Name;
	
			if (!GetDataPresent(format))
				return NativeMethods.DV_E_FORMATETC;
				
			// Get() the data in the DataStore from our GetData...
			//
			object data = GetData(format);

			if ((formatetc.tymed & NativeMethods.TYMED_HGLOBAL) != 0)
				return SaveDataToHandle(data, format, ref medium);
			else
				return NativeMethods.DV_E_TYMED;
		}

		int IOleDataObject.GetDataHere(ref FORMATETC pformatetc, ref STGMEDIUM pmedium)
		{
			int hr = 0;
			if (this.oleDataObject != null)
			{
				hr = this.oleDataObject.GetDataHere(ref pformatetc, ref pmedium);
				if (hr == NativeMethods.S_OK)
					return hr;
			}

			return GetDataIntoOleStructs(ref pformatetc, ref pmedium);
		}

		int IOleDataObject.QueryGetData(ref FORMATETC formatetc)
		{
			int hr = 0;
			if (this.oleDataObject != null)
			{
				hr = this.oleDataObject.QueryGetData(ref formatetc);
				if (hr == NativeMethods.S_OK)
					return hr;
			}

			if (formatetc.dwAspect != NativeMethods.DVASPECT_CONTENT)
				return NativeMethods.DV_E_DVASPECT;

			if (!GetTymedUseable(formatetc.tymed))
				return NativeMethods.DV_E_TYMED;

			// cfFormat 0 has no format name to look up, so it is answered with S_FALSE and not
			// treated as an error.
			if (formatetc.cfFormat == 0) 
				return NativeMethods.S_FALSE;

			if (!dataObject.GetDataPresent(System.Windows.Forms.DataFormats.GetFormat((int)formatetc.cfFormat).Name))
				return NativeMethods.DV_E_FORMATETC;
  
			return NativeMethods.S_OK;
		}

		int IOleDataObject.GetCanonicalFormatEtc(ref FORMATETC pformatectIn, ref FORMATETC pformatetcOut)
		{
			// we don't currently provide different FORMATETCs for any reason...therefore...
			//
			return NativeMethods.DATA_S_SAMEFORMATETC; 
		}

		/// <summary>
		/// Incoming data is stored as a raw byte[] under the format's name. If the FORMATETC and
		/// STGMEDIUM tymeds differ, the call returns S_FALSE and stores nothing.
		/// </summary>
		int IOleDataObject.SetData(ref FORMATETC pformatetc, ref STGMEDIUM pmedium, bool fRelease)
		{
			// get the clipboard format name from the formatetc structure
			//
			string format = System.Windows.Forms.DataFormats.GetFormat((int)pformatetc.cfFormat).Name;

			if (pformatetc.tymed != pmedium.tymed)
				return NativeMethods.S_FALSE;

			if ((pformatetc.tymed & NativeMethods.TYMED_HGLOBAL) != 0)
			{	
				// use GlobalLock and GlobalSize to get the managed object that the STGMEDIUM holds
				// 
				int size = Win32.GlobalSize(new HandleRef(null, pmedium.unionmember));
				IntPtr ptr = Win32.GlobalLock(new HandleRef(null, pmedium.unionmember));

				// then convert that piece of memory into an object,
				//
				byte[] buffer = new byte[size];	
				Marshal.Copy(ptr, buffer, 0, size);
               
				Object data = buffer;

				// and then call our SetData function,
				//
				dataObject.SetData(format, data);
               
				// also release the global lock
				//
				Win32.GlobalUnlock(new HandleRef(null, pmedium.unionmember));
			}
			else if ((pformatetc.tymed & NativeMethods.TYMED_ISTREAM) != 0)
			{
				// Reads the whole stream, using the size reported by Stat (flag 1 omits the name).
				object obj = Marshal.GetObjectForIUnknown(pmedium.unionmember);
				System.Runtime.InteropServices.ComTypes.IStream istream = obj as System.Runtime.InteropServices.ComTypes.IStream; 
				System.Runtime.InteropServices.ComTypes.STATSTG stat = new System.Runtime.InteropServices.ComTypes.STATSTG();
				istream.Stat(out stat, 1); 
				byte[] result = new byte[stat.cbSize];
				istream.Read(result, (int)stat.cbSize, IntPtr.Zero);

				dataObject.SetData(format, result);
			}

			if (fRelease)
				Win32.ReleaseStgMedium(ref pmedium);

			return NativeMethods.S_OK;
		}

		IEnumFORMATETC IOleDataObject.EnumFormatEtc(int dwDirection)
		{
			// delegates this stuff to another class, which
			// just makes a copy of the formats of its parent...
			//
			return new DataFormatEnumerator(this);
		}

		int IOleDataObject.DAdvise(ref FORMATETC pformatetc, uint advf, IntPtr pAdvSink, out uint pdwConnection)
		{
			// we'd need to implement an interface to store the IAdviseSink we're handed...
			// which we don't do.
			pdwConnection = 0;
			return Win32.E_NOTIMPL;
		}

		int IOleDataObject.DUnadvise(uint dwConnection) 
		{
			return Win32.E_NOTIMPL;
		}

		int IOleDataObject.EnumDAdvise(ref IntPtr ppenumAdvise)
		{
			return Win32.E_NOTIMPL;
		}	
		#endregion

		#region IFIWDataObject Members
		
		 
		/// <summary>
		/// The managed store answers first. The wrapped OLE object is converted only when the store
		/// returns null.
		/// </summary>
		public object GetData(System.Type format)
		{ 
			object data = null;
			data = this.dataObject.GetData(format);
			if(data == null && this.oleDataObject != null)
			{ 
				OleConverter converter = new OleConverter(this.oleDataObject);
				data = converter.GetData(format);
			}
			return data;
		}

		public object GetData(string format)
		{ // just wrap "ourselves" and call that GetData function
			object data = null;
			data = dataObject.GetData(format);
			if(data == null && this.oleDataObject != null)
			{ 
				OleConverter converter = new OleConverter(this.oleDataObject);
				data = converter.GetData(format);
			}
			return data;
		}

		public object GetData(string format, bool autoConvert)
		{ // just wrap "ourselves" and call that GetData function
			object data = null;
			data = dataObject.GetData(format, autoConvert);
			if(data == null && this.oleDataObject != null)
			{
				OleConverter converter = new OleConverter(this.oleDataObject);
				data = converter.GetData(format, autoConvert);
			}
			return data;
		}

		public bool GetDataPresent(System.Type format)
		{
			bool found = false;
			found = this.dataObject.GetDataPresent(format); 
			if(!found && this.oleDataObject !=null)
			{
				OleConverter converter = new OleConverter(this.oleDataObject);
				found = converter.GetDataPresent(format);
			}
			return found;
		}

		public bool GetDataPresent(string format)
		{// just wrap "ourselves" and call that GetDataPresent function
			bool found = false;
			found = this.dataObject.GetDataPresent(format);
			if(!found && this.oleDataObject != null)
			{
				OleConverter converter = new OleConverter(this.oleDataObject);
				found = converter.GetDataPresent(format); 
			}
			return found;
		}

		public bool GetDataPresent(string format, bool autoConvert)
		{// just wrap "ourselves" and call that GetDataPresent function
			bool found = false;
			found = dataObject.GetDataPresent(format, autoConvert);
			if(!found && this.oleDataObject != null)
			{
				OleConverter converter = new OleConverter(this.oleDataObject);
				found = converter.GetDataPresent(format, autoConvert);
			}
			return found;
		}

		/// <summary>
		/// Concatenates the managed formats and the OLE formats. A format present in both appears
		/// twice.
		/// </summary>
		public string[] GetFormats()
		{// just wrap "ourselves" and call that GetFormats function 
			string[] ourFormats = this.dataObject.GetFormats();
			string[] oleFormats = null;
			if(this.oleDataObject != null)
			{
				OleConverter converter = new OleConverter(this.oleDataObject);
				oleFormats = converter.GetFormats();
			}
			int numFormats = 0;
			numFormats += (ourFormats == null) ? 0 : ourFormats.Length;
			numFormats += (oleFormats == null) ? 0 : oleFormats.Length; 
			string[] result = new string[numFormats];
			if(ourFormats != null)
				ourFormats.CopyTo(result, 0); 
			if(oleFormats != null)
				oleFormats.CopyTo(result, ourFormats.Length);
			return result;
		}

		public string[] GetFormats(bool autoConvert)
		{// just wrap "ourselves" and call that GetFormats function 
			string[] ourFormats = this.dataObject.GetFormats(autoConvert);
			string[] oleFormats = null;
			if(this.oleDataObject != null)
			{
				OleConverter converter = new OleConverter(this.oleDataObject);
				oleFormats = converter.GetFormats(autoConvert);
			}
			int numFormats = 0;
			numFormats += (ourFormats == null) ? 0 : ourFormats.Length;
			numFormats += (oleFormats == null) ? 0 : oleFormats.Length; 
			string[] result = new string[numFormats];
			if(ourFormats != null)
				ourFormats.CopyTo(result, 0);
			if(oleFormats != null)
				oleFormats.CopyTo(result, ourFormats.Length);
			return result;
		}

		public void SetData(object data)
		{// just wrap "ourselves" and call that SetData function
			dataObject.SetData(data);
		}

		public void SetData(System.Type format, object data)
		{// just wrap "ourselves" and call that SetData function
			dataObject.SetData(format, data);
		}

		public void SetData(string format, object data)
		{// just wrap "ourselves" and call that SetData function
			dataObject.SetData(format, data);
		}

		public void SetData(string format, object data, bool autoConvert)
		{// just wrap "ourselves" and call that SetData function
			dataObject.SetData(format, autoConvert, data);
		}
		#endregion

		#region Deprecated from the FIWDataObject inteface
		[Obsolete("", true)]
		public void Empty()
		{
		}

		[Obsolete("Use FIVDataObject.GetData(DataFormats.GetFormat(format).Name); instead", true)]
		public byte[] GetBinary(int format)
		{
			return new byte[0];
		}

		[Obsolete("Use FIVDataObject.GetData(DataFormats.Bitmap); instead", true)]
		public System.Drawing.Bitmap GetBitmap()
		{
			return null;
		}

		[Obsolete("Use FIVDataObject.GetDataPresent(DataFormats.GetFormat(format).Name); instead", true)]
		public bool GetDataPresent(int format)
		{
			return false;
		}

		[Obsolete("Use FIVDataObject.GetData(DataFormats.Text); instead", true)]
		public string GetText()
		{
			return string.Empty;
		}

		[Obsolete("Use FIVDataObject.SetData(DataFormats.GetFormat(format).Name,buff); instead", true)]
		public void SetBinary(byte[] data, int format)
		{
		}

		[Obsolete("Use FIVDataObject.SetData(DataFormats.Bitmap,bmp); instead", true)]
		public void SetBitmap(System.Drawing.Bitmap bmp)
		{
		}

		[Obsolete("Use FIVDataObject.SetData(DataFormats.Text,text); instead", true)]
		public void SetText(string Text)
		{
		}

		[Obsolete("Use FIVDataObject.SetData(DataFormats.FileDrop); instead", true)]
		public string[] Files
		{
			get
			{
				return new string[0];
			}
			set
			{
			}
		}
		#endregion

		#region storage medium formats / IStream

		/// <summary>
		/// Gets all the file descriptors, as a FileDescriptor[] array, from the FileGroupDescriptor clipboard format.
		/// </summary>
		public FileDescriptor[] GetFileDescriptors()
		{
			// Only data received from native OLE can carry descriptors; for any other source this
			// returns null.
			if (this.oleDataObject == null)
				return null;

			try
			{
				bool wide = true;

				//first try with the wide format
				FORMATETC formatetc = new FORMATETC();
				formatetc.cfFormat = (ushort)System.Windows.Forms.DataFormats.GetFormat(CFSTR_FILEDESCRIPTORW).Id;
				formatetc.tymed = NativeMethods.TYMED_HGLOBAL;
				formatetc.dwAspect = NativeMethods.DVASPECT_CONTENT;
				STGMEDIUM medium = new STGMEDIUM();

				int hr = this.oleDataObject.GetData(ref formatetc, ref medium);
				if (hr != NativeMethods.S_OK)
				{
					//...and then with the ANSI format
					formatetc.cfFormat = (ushort)System.Windows.Forms.DataFormats.GetFormat(CFSTR_FILEDESCRIPTORA).Id;
					formatetc.tymed = NativeMethods.TYMED_HGLOBAL;
					formatetc.dwAspect = NativeMethods.DVASPECT_CONTENT;
					medium = new STGMEDIUM();
					hr = this.oleDataObject.GetData(ref formatetc, ref medium);
					if (hr != NativeMethods.S_OK)
						return null;
					
					wide = false;
				}

				//lock the global handle
				IntPtr hGlobal = Win32.GlobalLock(medium.unionmember);
				int globalSize = Win32.GlobalSize(new HandleRef(null, medium.unionmember));
				int descriptorSize = wide ? Marshal.SizeOf(typeof(FILEDESCRIPTORNATIVEW)) : Marshal.SizeOf(typeof(FILEDESCRIPTORNATIVEA));

				// The block has to hold at least the 4-byte count before anything else is read.
				if (hGlobal == IntPtr.Zero || globalSize < 4)
				{
					Win32.GlobalUnlock(medium.unionmember);
					Win32.ReleaseStgMedium(ref medium);
					return null;
				}

				//read the first int - the file count...
				int fileCount = Marshal.ReadInt32(hGlobal);

				//the descriptors must fit inside the global memory block
				if (fileCount < 0 || fileCount > (globalSize - 4) / descriptorSize)
				{
					Win32.GlobalUnlock(medium.unionmember);
					Win32.ReleaseStgMedium(ref medium);
					return null;
				}

				FileDescriptor[] fileDescriptors = new FileDescriptor[fileCount];

				//and move on to the array of FILEDESCRIPTORW/FILEDESCRIPTORA structs...
				for (int i = 0; i < fileCount; ++i)
				{
					if (wide)
					{
						IntPtr p = Win32.AdvancePtr(hGlobal, 4 + Marshal.SizeOf(typeof(FILEDESCRIPTORNATIVEW)) * i);  //first four bytes is the "count"!

						//now cast that pointer to a FILEDESCRIPTORW
						FILEDESCRIPTORNATIVEW descriptorW = (FILEDESCRIPTORNATIVEW)Marshal.PtrToStructure(p, typeof(FILEDESCRIPTORNATIVEW));

						fileDescriptors[i] = new FileDescriptor(ref descriptorW);

					}
					else
					{
						IntPtr p = Win32.AdvancePtr(hGlobal, 4 + Marshal.SizeOf(typeof(FILEDESCRIPTORNATIVEA)) * i); //first four bytes is the "count"!

						//now cast that pointer to a FILEDESCRIPTORA
						FILEDESCRIPTORNATIVEA descriptorA = (FILEDESCRIPTORNATIVEA)Marshal.PtrToStructure(p, typeof(FILEDESCRIPTORNATIVEA));

						fileDescriptors[i] = new FileDescriptor(ref descriptorA);
					}
				}

				Win32.GlobalUnlock(medium.unionmember);
				Win32.ReleaseStgMedium(ref medium);

				return fileDescriptors;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the file content for the item of index -index- in the FileContents clipboard format, or null if an error occurs.
		/// </summary>
		public object GetFileContent(int index)
		{
			if (this.oleDataObject == null)
				return null;

			try
			{
				FORMATETC formatetc = new FORMATETC();
				formatetc.cfFormat = (ushort)System.Windows.Forms.DataFormats.GetFormat(CFSTR_FILECONTENTS).Id;
				// Any of these three media is accepted, and lindex picks which file in the
				// descriptor list is meant.
				formatetc.tymed = NativeMethods.TYMED_ISTREAM | NativeMethods.TYMED_HGLOBAL | NativeMethods.TYMED_ISTORAGE;
				formatetc.dwAspect = NativeMethods.DVASPECT_CONTENT;
				formatetc.lindex = index;

				STGMEDIUM medium = new STGMEDIUM();

				int hr = this.oleDataObject.GetData(ref formatetc, ref medium);
				if (hr != NativeMethods.S_OK)
					return null;

				object result = null;
				// The medium is returned wrapped, not copied or released, so the caller owns its
				// lifetime.
				if ((medium.tymed & NativeMethods.TYMED_ISTREAM) != 0)
					result = new ManagedStreamForIStream(medium.unionmember);
				else if ((medium.tymed & NativeMethods.TYMED_HGLOBAL) != 0)
					result = new HandleRef(null, medium.unionmember);
				else if ((medium.tymed & NativeMethods.TYMED_ISTORAGE) != 0)
					result = medium.unionmember;

				return result;
			}
			catch
			{
				return null;
			}
		}
		#endregion

		#region IDataObject (winforms) Members
		object System.Windows.Forms.IDataObject.GetData(Type format)
		{
			return this.GetData(format);
		}

		object System.Windows.Forms.IDataObject.GetData(string format)
		{
			return this.GetData(format);
		}

		object System.Windows.Forms.IDataObject.GetData(string format, bool autoConvert)
		{
			return this.GetData(format, autoConvert);
		}

		bool System.Windows.Forms.IDataObject.GetDataPresent(Type format)
		{
			return this.GetDataPresent(format);
		}

		bool System.Windows.Forms.IDataObject.GetDataPresent(string format)
		{
			return this.GetDataPresent(format);
		}

		bool System.Windows.Forms.IDataObject.GetDataPresent(string format, bool autoConvert)
		{
			return this.GetDataPresent(format, autoConvert);
		}

		string[] System.Windows.Forms.IDataObject.GetFormats()
		{
			return this.GetFormats();
		}

		string[] System.Windows.Forms.IDataObject.GetFormats(bool autoConvert)
		{
			return this.GetFormats(autoConvert);
		}

		void System.Windows.Forms.IDataObject.SetData(object data)
		{
			this.SetData(data);
		}

		void System.Windows.Forms.IDataObject.SetData(Type format, object data)
		{
			this.SetData(format, data);
		}

		void System.Windows.Forms.IDataObject.SetData(string format, object data)
		{
			this.SetData(format, data);
		}

		void System.Windows.Forms.IDataObject.SetData(string format, bool autoConvert, object data)
		{
			this.SetData(format, data, autoConvert);
		}
		#endregion
	}

	#region type DataFormatEnumerator
	/// <summary>
	/// A snapshot of the parent's formats at construction time, with a FORMATETC for each, followed
	/// by whatever the parent's OLE object lists.
	/// </summary>
	internal class DataFormatEnumerator : IEnumFORMATETC
	{
		// list of FORMATETC that the DataFormatEnumerator stores
		internal int current; 
		internal ArrayList formats;
		internal System.Windows.Forms.IDataObject parent;

		internal DataFormatEnumerator(System.Windows.Forms.IDataObject parent) : this(parent, parent.GetFormats())
		{
		}

		internal DataFormatEnumerator(System.Windows.Forms.IDataObject parent, string[] formats)
		{
			// need to save our data that we're enumerating
			this.parent = null;
			this.formats = new ArrayList();
			this.current = 0;
			this.parent = parent;

			// empty the list
			this.formats.Clear();

			FORMATETC ourfmt;

			// The "standard" formats...
			//
			string _FORMAT_BITMAP = System.Windows.Forms.DataFormats.Bitmap;
			string _FORMAT_ENHMF = System.Windows.Forms.DataFormats.EnhancedMetafile;
			string _FORMAT_RTF  = System.Windows.Forms.DataFormats.Rtf;
			string _FORMAT_TEXT = System.Windows.Forms.DataFormats.Text;
			string _FORMAT_UTEXT= System.Windows.Forms.DataFormats.UnicodeText;
			string _FORMAT_WAVE = System.Windows.Forms.DataFormats.StringFormat;
			string _FORMAT_CSV = System.Windows.Forms.DataFormats.CommaSeparatedValue;
			string _FORMAT_COUNT = System.Windows.Forms.DataFormats.StringFormat;

			if (formats != null)
			{
				for (int i=0; i < formats.Length; i++)
				{
					string id = formats[i];
					ourfmt = new FORMATETC();
					ourfmt.cfFormat = (ushort)System.Windows.Forms.DataFormats.GetFormat(id).Id;
					ourfmt.dwAspect = NativeMethods.DVASPECT_CONTENT;
					ourfmt.ptd      = IntPtr.Zero;
					ourfmt.lindex   = NativeMethods.LINDEX_NONE; 
					if (id.Equals(_FORMAT_BITMAP)) 
					{ // should be ANSI CF_BITMAP
						ourfmt.tymed    = NativeMethods.TYMED_GDI;
					} 
					else if (id.Equals(_FORMAT_ENHMF)) 
					{ // should be ANSI CF_ENHMETAFILE
						ourfmt.tymed    = NativeMethods.TYMED_ENHMF;
					} 
					else if (id.Equals(_FORMAT_TEXT) ||
						id.Equals(_FORMAT_UTEXT) ||
						id.Equals(_FORMAT_WAVE) ||
						id.Equals(_FORMAT_COUNT) ||
						id.Equals(_FORMAT_RTF) ||
						id.Equals(_FORMAT_CSV) ||
						id.Equals(System.Windows.Forms.DataFormats.FileDrop) ||
						id.Equals(FIVDataObject.CF_DEPRECATED_FILENAME) ||
						id.Equals(FIVDataObject.CF_DEPRECATED_FILENAMEW)) 
					{
						// All these are string types, and so can be handled as HGLOBALs
						//
						ourfmt.tymed    = NativeMethods.TYMED_HGLOBAL;
					} 
					else 
					{
						// if we're here, we have a OLE Object, or a COM object, which is also stored as an HGLOBAL
						//
						ourfmt.tymed    = NativeMethods.TYMED_HGLOBAL;
					}
					
					// Every branch above sets a nonzero tymed, so every format is added.
					if(ourfmt.tymed != 0)
						this.formats.Add(ourfmt);
				}
			}

			// also add the formats of the wrapped OLE data object, if any
			// 

			FIVDataObject fivOld = parent as FIVDataObject;
			if (fivOld != null && fivOld.oleDataObject != null)
			{
				IEnumFORMATETC enumFormatEtc = fivOld.oleDataObject.EnumFormatEtc(NativeMethods.DATADIR_GET);

				int[] fetched1 = new int[1];
				// The OLE formats are copied across one at a time until Next stops returning S_OK.
				while (true)
				{
					ourfmt = new FORMATETC();
					if (enumFormatEtc.Next(1, ref ourfmt, fetched1) != NativeMethods.S_OK)
						break;

					this.formats.Add(ourfmt);
				}
			}
		}

		#region IEnumFormatEtc Members

		public virtual int Clone(IEnumFORMATETC[] ppenum)
		{
			FORMATETC[] formatArray = new FORMATETC[this.formats.Count];
			this.formats.CopyTo(formatArray,0);
			return NativeMethods.S_OK;
		}
		
		/// <summary>
		/// Returns at most one element per call, whatever celt is, and resets aspect, ptd and
		/// lindex to their defaults.
		/// </summary>
		public virtual int Next(int celt, ref FORMATETC rgelt, int[] pceltFetched)
		{
			if (this.current < this.formats.Count)
			{
				// copy our stored FORMATETC into the next elements of the array
				//
				FORMATETC ourfmt = (FORMATETC) this.formats[current]; 
				rgelt.cfFormat = ourfmt.cfFormat;
				rgelt.tymed    = ourfmt.tymed;
				rgelt.dwAspect = NativeMethods.DVASPECT_CONTENT;
				rgelt.ptd      = IntPtr.Zero;
				rgelt.lindex   = NativeMethods.LINDEX_NONE;
 
				if (pceltFetched != null)
					pceltFetched[0] = 1;

				this.current++;
				return NativeMethods.S_OK;
			}
			else
			{
				// we are done...return S_FALSE
				//
				if (pceltFetched != null)
					pceltFetched[0] = 0;

				return NativeMethods.S_FALSE;
			}
		}

		public virtual int Reset()
		{
			this.current = 0;
			return NativeMethods.S_OK;
		}

		/// <summary>
		/// Skipping past the end is allowed: Next then returns S_FALSE.
		/// </summary>
		public virtual int Skip(int celt)  
		{
			this.current += celt;
			return NativeMethods.S_OK;
		}   
		#endregion
	}
	#endregion
}
