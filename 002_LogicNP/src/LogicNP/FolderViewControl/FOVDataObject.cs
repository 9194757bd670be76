using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using FlagEditors;

namespace LogicNP.FolderViewControl
{
	public class FOVDataObject : IDataObject, IComDataObject
	{
		private const int TYMED_HGLOBAL=1;
		private const int TYMED_ISTREAM=4;
		private const int TYMED_ISTORAGE=8;
		private const int TYMED_GDI=16;
		private const int TYMED_MFPICT=32;
		private const int TYMED_ENHMF=64;
		private const int DVASPECT_CONTENT=1;
		private const int GMEM_MOVEABLE=0x0002;
		private const int GMEM_ZEROINIT=0x0040;
		private const int GMEM_DDESHARE=0x2000;
		private const int S_FALSE=1;
		private const int E_FAIL=unchecked((int)0x80004005);
		private const int E_INVALIDARG=unchecked((int)0x80070057);
		private const int E_OUTOFMEMORY=unchecked((int)0x8007000E);
		private const int DV_E_FORMATETC=unchecked((int)0x80040064);
		private const int DV_E_TYMED=unchecked((int)0x80040069);
		private const int DV_E_DVASPECT=unchecked((int)0x8004006B);
		private const int DATA_S_SAMEFORMATETC=0x00040130;
    
		internal const string ShellIdListFormat="Shell IDList Array";
		public const string CFSTR_FILEDESCRIPTORW="FileGroupDescriptorW";
        public const string CFSTR_FILEDESCRIPTORA="FileGroupDescriptor";
		public const string CFSTR_FILECONTENTS="FileContents";
		public const string CF_DEPRECATED_FILENAME="FileName";
		public const string CF_DEPRECATED_FILENAMEW="FileNameW";

		internal IDataObject SystemDataObject;
		internal IComDataObject WrappedDataObject;
		private static readonly int[] expectedTymeds = new int[]{TYMED_HGLOBAL, TYMED_ISTREAM, TYMED_ENHMF, TYMED_MFPICT, TYMED_GDI};
		// Read where an object is serialized: its GUID is a hidden string, so the data object
		// still loads where only that placeholder is to be had.
		internal static byte[] SerializationMarkerBytes { get { return new Guid(ResourceStringTable.ReadPackedString(3486)).ToByteArray(); } }
		internal static readonly string FileGroupDescriptorAnsiFormat = ResourceStringTable.ReadPackedString(3559);
		internal static readonly string FileGroupDescriptorWideFormat = ResourceStringTable.ReadPackedString(3576);
    
		internal FOVDataObject()
		{
			this.SystemDataObject = new DataObject();
			this.WrappedDataObject = null;
        }

		internal FOVDataObject(IComDataObject data)
		{
			this.SystemDataObject = new DataObject();
			this.WrappedDataObject = data;
		}

		internal FOVDataObject(IDataObject data)
		{
			this.SystemDataObject = data;
			this.WrappedDataObject = null;
		}

		// respect the TYMED flags
		private bool IsValidTYMED(int tymed) {
			for (int i = 0; i < expectedTymeds.Length; i++)
				if ((tymed & expectedTymeds[i]) != 0) return true;
			return false;    	
		}

		int IComDataObject.GetData(ref FormatEtc formatetcIn, ref StgMedium medium)
		{
			String strFormat=DataFormats.GetFormat((int)formatetcIn.cfFormat).Name;
			int returnCode = 0;

			if (null!=this.WrappedDataObject)
			{
				// The wrapped object is asked first. When it fails, its return code is passed back
				// unchanged unless this object holds the format itself, in which case the request
				// falls through to the local data.
				returnCode=this.WrappedDataObject.GetData(ref formatetcIn, ref medium);
				if (0==returnCode) return returnCode;

				if (!this.SystemDataObject.GetDataPresent(strFormat)) 
					return returnCode;
				
			}
			
			// At least one of the bits in expectedTymeds must be set, otherwise the caller gets
			// DV_E_TYMED. A request asking only for TYMED_ISTORAGE is therefore refused here.
			if (!IsValidTYMED(formatetcIn.tymed))
				return DV_E_TYMED;
	
			// HGLOBAL is tested before ISTREAM, so a request that allows both always gets an
			// HGLOBAL medium.
			if ((formatetcIn.tymed & TYMED_HGLOBAL)!=0)
			{
				medium.tymed=TYMED_HGLOBAL;
				// A 1-byte zeroed block is only a starting handle. GetDataHere and the
				// CopyToHGLOBAL helpers resize it with GlobalReAlloc to the real size, so this
				// size is not the final one.
				medium.unionmember=NativeMethods.GlobalAlloc(GMEM_MOVEABLE | GMEM_ZEROINIT | GMEM_DDESHARE, 1);
				medium.pUnkForRelease=IntPtr.Zero;
				if (medium.unionmember==IntPtr.Zero) return E_OUTOFMEMORY;

				int hr=((IComDataObject)this).GetDataHere(ref formatetcIn, ref medium);
				// Only a negative HRESULT frees the block. S_FALSE and other success codes hand
				// the handle to the caller, who then owns it.
				if (hr<0)
				{
					// The handle may have been replaced by a reallocation inside GetDataHere,
					// which is why medium.unionmember is freed here rather than a local copy made
					// before the call.
					NativeMethods.GlobalFree(new HandleRef(medium, medium.unionmember));
					medium.unionmember=IntPtr.Zero;
				}
				return hr;
			}else if ((formatetcIn.tymed & TYMED_ISTREAM)!=0)
			{
				medium.tymed=TYMED_ISTREAM;
				medium.pUnkForRelease=IntPtr.Zero;
				Object data=this.GetData(strFormat);

				if (null==data) return NativeMethods.DATA_E_FORMATETC; //can't get data.

				// This branch expects the stored data to be a byte array, such as the arrays that
				// SetData stores for incoming HGLOBAL and stream media.
				byte[] bytes=data as byte[];
				if (null==bytes) return DV_E_TYMED;
				IntPtr ptr=NativeMethods.GlobalAlloc(GMEM_MOVEABLE | GMEM_ZEROINIT | GMEM_DDESHARE, bytes.Length);
				IntPtr newPtr=NativeMethods.GlobalLock(new HandleRef(null, ptr));
				System.Runtime.InteropServices.Marshal.Copy(bytes,0, newPtr, bytes.Length);
				bool success=NativeMethods.GlobalUnlock(new HandleRef(null, ptr));
				IntPtr stream=IntPtr.Zero;
				// Passing true lets the stream own ptr and free it when the stream is released, so
				// ptr must not be freed here.
				int result=NativeMethods.CreateStreamOnHGlobal(ptr, true, ref stream);
				medium.unionmember=stream;
				return 0;
			}

			// Only reached for enhanced metafile, metafile picture or GDI requests.
			// GetDataHereCore answers those with DV_E_TYMED, because it only serves HGLOBAL.
			medium.tymed=formatetcIn.tymed;
			return ((IComDataObject)this).GetDataHere(ref formatetcIn, ref medium);
		}

		/// <summary>
		/// Writes the data into the HGLOBAL of the medium according to its format.
		/// </summary>
		private int SaveDataToHGLOBAL(Object data, String format, ref StgMedium medium)
		{
			int hr=E_FAIL;

			// A stream is copied as raw bytes whatever the format. CopyToHGLOBAL resizes the block
			// in the medium to the stream's size.
			if (data is System.IO.Stream)
				return this.CopyToHGLOBAL(ref medium.unionmember, (System.IO.Stream)data);

			// Bytes stored through SetData are handed back as they are, whatever the format.
			if (data is byte[])
				return this.SaveObjectToHGLOBAL(ref medium.unionmember, data);

			if (format.Equals(DataFormats.Text) || format.Equals(DataFormats.Rtf) || format.Equals(DataFormats.Html) || format.Equals(DataFormats.OemText))
				return this.CopyToHGLOBAL(medium.unionmember, data.ToString(), false);

			if (format.Equals(DataFormats.UnicodeText))
				return this.CopyToHGLOBAL(medium.unionmember, data.ToString(), true);

			if (format.Equals(DataFormats.FileDrop))
				return this.CopyToHGLOBAL(medium.unionmember, (String[])data);

			// Only the first name in the array is written, as a string rather than a descriptor
			// structure.
			if (format.Equals(FileGroupDescriptorAnsiFormat))
			{
				String[] names=(String[])data;
				return this.CopyToHGLOBAL(medium.unionmember, names[0], false);
			}

			if (format.Equals(FileGroupDescriptorWideFormat))
			{
				String[] names=(String[])data;
				return this.CopyToHGLOBAL(medium.unionmember, names[0], true);
			}

			// Images requested as DIB get DV_E_TYMED instead of falling through to serialization.
			if (format.Equals(DataFormats.Dib) && data is System.Drawing.Image)
				return DV_E_TYMED;

			// Anything that is neither requested as Serializable, nor ISerializable, nor of a
			// [Serializable] type gets E_FAIL. Null data also fails here unless the Serializable
			// format was requested.
			if (!format.Equals(DataFormats.Serializable) && !(data is System.Runtime.Serialization.ISerializable) && (null==data || !data.GetType().IsSerializable))
				return hr;

			return this.SaveObjectToHGLOBAL(ref medium.unionmember, data);
		}

		/// <summary>
		/// Copies a byte array, or else the serialized object, into an HGLOBAL memory block.
		/// </summary>
		private int SaveObjectToHGLOBAL(ref IntPtr pHandle, Object data)
		{
			byte[] bytes=data as byte[];
			if (null!=bytes)
			{
				// The byte array replaces the block contents exactly. The block is resized to
				// bytes.Length without zero-initialisation, so nothing past the array is written.
				pHandle=NativeMethods.GlobalReAlloc(new HandleRef(null, pHandle), bytes.Length, GMEM_MOVEABLE | GMEM_DDESHARE);
				IntPtr newPtr=NativeMethods.GlobalLock(new HandleRef(null, pHandle));
				System.Runtime.InteropServices.Marshal.Copy(bytes,0, newPtr, bytes.Length);
				bool success=NativeMethods.GlobalUnlock(new HandleRef(null, pHandle));
				return 0;
			}

			System.IO.Stream strm=new System.IO.MemoryStream();
			System.IO.BinaryWriter writer=new System.IO.BinaryWriter(strm);

			// The marker bytes go before the BinaryFormatter payload so that a reader can tell a
			// serialized object from raw bytes. The marker is derived from a resource string, and
			// writer and reader must both use the same one.
			writer.Write(SerializationMarkerBytes);
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			bf.Serialize(strm, data);

			return this.CopyToHGLOBAL(ref pHandle, strm);
		}

		/// <summary>
		/// Copies data stored in the stream to an HGLOBAL memory block.
		/// </summary>
		/// <param name="pHandle">A reference to an HGLOBAL pointer.</param>
		/// <param name="dataObject">Stream that is to be copied into the memory block.</param>
		/// <returns> Success (0) or failure (E_OUTOFMEMORY).</returns>
		int CopyToHGLOBAL(ref IntPtr pHandle, System.IO.Stream dataObject){

			// The stream length is cast to int, and the whole stream is copied from position 0
			// whatever its current position.
			int totSize=(int)dataObject.Length;

			// The incoming block, the preallocated one or the caller's, is resized in place; a new
			// block is allocated only when none is given.
			IntPtr newHandle=(pHandle != IntPtr.Zero)
				? NativeMethods.GlobalReAlloc(new HandleRef(null, pHandle), totSize, GMEM_MOVEABLE | GMEM_DDESHARE)
				: NativeMethods.GlobalAlloc((GMEM_MOVEABLE | GMEM_DDESHARE),totSize );
			if (newHandle == IntPtr.Zero) return E_OUTOFMEMORY;
			pHandle=newHandle;

			IntPtr dest=NativeMethods.GlobalLock(new HandleRef(null, pHandle));
			if (dest == IntPtr.Zero) return E_OUTOFMEMORY;

			try
			{
				byte[] inBytes=new byte[totSize];

				dataObject.Position=0;
				int len=dataObject.Read(inBytes, 0, totSize);

				System.Runtime.InteropServices.Marshal.Copy(inBytes,0,dest, totSize);
			}finally
			{
				bool success=NativeMethods.GlobalUnlock(new HandleRef(null, pHandle));
			}
			return 0;
		}

		int CopyToHGLOBAL(IntPtr pHandle, String pszStr, bool unicode)
		{
			if (pHandle == IntPtr.Zero) return E_INVALIDARG;

			IntPtr pStr = IntPtr.Zero;
			
			if (unicode)
			{
				// UTF-16 needs 2 bytes per char plus a 2-byte terminator. For example, "abc" takes
				// 3*2+2=8 bytes, and GMEM_ZEROINIT supplies the trailing zero.
				int len=pszStr.Length*2+2;
				pStr=NativeMethods.GlobalReAlloc(new HandleRef(null, pHandle), len, GMEM_MOVEABLE | GMEM_ZEROINIT | GMEM_DDESHARE);
				
				if (pStr == IntPtr.Zero) return E_OUTOFMEMORY;
       
				IntPtr pLockedStr =NativeMethods.GlobalLock(new HandleRef(null, pStr));
				if (pLockedStr == IntPtr.Zero) return E_OUTOFMEMORY;
        
          
				char[] chars=pszStr.ToCharArray(0, pszStr.Length );
				NativeMethods.Copy(pLockedStr, chars, chars.Length*2);
			}else
			{
				// The first call with a null buffer only measures the ANSI byte count in the
				// system code page, and the second call converts into a buffer of that size.
				int len=NativeMethods.WideCharToMultiByteEx(0, 0, pszStr, pszStr.Length, null, 0, IntPtr.Zero, IntPtr.Zero);
				byte[] bytes=new byte[len];
				int len2=NativeMethods.WideCharToMultiByteEx(0, 0, pszStr, pszStr.Length, bytes, bytes.Length, IntPtr.Zero, IntPtr.Zero);
     
				// One extra byte is added for the terminator, which is written explicitly after
				// the copied bytes.
				pStr = NativeMethods.GlobalReAlloc(new HandleRef(null, pHandle), len+1, GMEM_MOVEABLE | GMEM_ZEROINIT | GMEM_DDESHARE);
				if (pStr == IntPtr.Zero) return E_OUTOFMEMORY;

				IntPtr pLockedStr = NativeMethods.GlobalLock(new HandleRef(null, pStr));
				if (pLockedStr == IntPtr.Zero) return E_OUTOFMEMORY;

				NativeMethods.memcpy(pLockedStr,bytes, len);

				byte[] nullByte=new byte[1];
				System.Runtime.InteropServices.Marshal.Copy(nullByte,0,(IntPtr)((long)pLockedStr+len), 1);
			}

			if (pStr != IntPtr.Zero)
			{
				bool result = NativeMethods.GlobalUnlock(new HandleRef(null, pStr));
			}

			return 0;
		}

		/// <summary>
		///   Gets the length of a string without the trailing null:
		///   in characters on a Unicode system, in bytes otherwise.
		/// </summary> 
		internal static int CountStringChars(String szText)
		{
			if (null==szText) return 0;

			// When the default char size is 2 the length is UTF-16 code units. Otherwise it is the
			// ANSI byte count, which can exceed Length for multibyte code pages.
			if (Marshal.SystemDefaultCharSize==2)
				return szText.Length;
			else
			{
				if (0==szText.Length) return 0;	// Empty string?

				// Strings with embedded nulls are measured piece by piece, because the conversion
				// helper is only given whole strings.
				if (szText.IndexOf('\0')>-1)
					return GetMultiTextLength(szText);	// SZ style.
				return NativeMethods.WideCharToMultiByte(szText);
			}       
		}

		static int GetMultiTextLength(String szText)
		{
			int index= szText.IndexOf('\0');
			if(index>-1)
			{ 
				String szText1= szText.Substring(0, index);
				String szText2=szText.Substring(index+1);

				// Each embedded null counts as 1 byte. For example, "ab\0c" gives 2+1+1=4 under a
				// single-byte code page.
				return CountStringChars(szText1)+GetMultiTextLength(szText2)+1;
			}else return CountStringChars(szText);
		}

		int CopyToHGLOBAL(IntPtr pHandle, String[]  ppszFileList)
		{
			if (ppszFileList!=null)
			{
			// A null or empty list writes nothing and still reports success, leaving the handle as
			// allocated.
			if (ppszFileList.Length <=0 ) return 0;

			if (pHandle == IntPtr.Zero) return E_INVALIDARG;
			IntPtr dest=IntPtr.Zero;
			byte[] bytes;
			bool unicode = (Marshal.SystemDefaultCharSize!=1);

			// This is the 20-byte DROPFILES header: five ints, where the first is the offset to
			// the name list and the last is the wide-character flag.
			int headerSize=20;
			int total= headerSize;

			if (unicode)
			{
				for (int i=0; i<ppszFileList.Length; i++) 
					total+=(ppszFileList[i].Length+1)*2;
				// Each name is followed by its own null, and the list ends with one more null. For
				// example, {"a","bc"} as Unicode takes 20+4+6+2=32 bytes.
				total+=2; // nulls
			}else
			{
				for (int i=0; i<ppszFileList.Length; i++) 
					total+=FOVDataObject.CountStringChars(ppszFileList[i])+1; 
				
				total++; // 1 null
			}
       
			IntPtr pStr=NativeMethods.GlobalReAlloc(new HandleRef(null, pHandle), total, (GMEM_MOVEABLE | GMEM_DDESHARE));
			if (pStr == IntPtr.Zero) return E_OUTOFMEMORY;

			IntPtr pLockedStr=NativeMethods.GlobalLock(new HandleRef(null, pStr));
			if (pLockedStr == IntPtr.Zero) return E_OUTOFMEMORY;
      
			dest=pLockedStr;

			int[] header= new int[]  {headerSize, 0,0,0,0};
			if (unicode)
				header[4]=-1;// wide characters
       
			Marshal.Copy(header,0, dest, header.Length );
			// The names start right after the header, matching the offset of 20 stored in
			// header[0].
			dest = (IntPtr)((long)dest + headerSize); //move the pointer 

			for ( int i = 0; i < ppszFileList.Length; i++)
			{
				if (unicode)
				{ 
					NativeMethods.Copy(dest, ppszFileList[i], ppszFileList[i].Length*2); // copy the string
					dest = (IntPtr)((long)dest + ppszFileList[i].Length*2);// move the pointer
					bytes=new byte[2];
					Marshal.Copy(bytes, 0, dest, 2); //write the null
					dest= (IntPtr)((long)dest+2); // move the pointer
				}else
				{
					int len =FOVDataObject.CountStringChars(ppszFileList[i]);
					// The size given counts the null too (the copy stops one short of it).
					NativeMethods.CopyAnsiString(dest, ppszFileList[i], len + 1);
					dest = (IntPtr)((long)dest+ len); // move the pointer
					bytes=new byte[1];
					Marshal.Copy(bytes, 0, dest, 1); //write the null
					dest= (IntPtr)((long)dest+1); // move the pointer
				}
			}

			// write termination null character
			if (unicode)
			{
				char[] nullChar=new char[1];
				// Marshal.Copy of one char writes 2 bytes, which gives the final UTF-16 null of
				// the double-null terminator.
				Marshal.Copy(nullChar, 0, dest, 1);
				dest= (IntPtr)((long)dest+2); // move the pointer
			}else
			{
				bytes=new byte[1];
				Marshal.Copy(bytes, 0, dest, 1);
				dest= (IntPtr)((long)dest+1); // move the pointer
			}
      

			NativeMethods.GlobalUnlock(new HandleRef(null, pStr));
    
			}
			return 0;
		}

		private int GetDataHereCore(ref FormatEtc formatetc, ref StgMedium medium)
		{
			if (IsValidTYMED(formatetc.tymed)) // valid tymed flags...
			{
				if (IsValidTYMED(medium.tymed))  //valid return tymed flags
				{
					String format=DataFormats.GetFormat((int)formatetc.cfFormat).Name;
					// The format must be present locally or in the wrapped object before GetData
					// is called, so a missing format reports DV_E_FORMATETC rather than passing
					// null data on.
					if (!GetDataPresent(format)) return DV_E_FORMATETC;

					Object data=GetData(format);

					// Only HGLOBAL is produced here. Any other valid TYMED ends in DV_E_TYMED.
					if ((formatetc.tymed&TYMED_HGLOBAL)!=0)
						return SaveDataToHGLOBAL(data, format, ref medium);

					return DV_E_TYMED;
				}
			}

			return DV_E_TYMED;
		}

		int IComDataObject.GetDataHere(ref FormatEtc format, ref StgMedium medium)
		{
			int result=0;
			if (null!=WrappedDataObject)
			{
				result=WrappedDataObject.GetDataHere(ref format, ref medium);
				if (0==result) return result;
			}

			return GetDataHereCore(ref format, ref medium);
		}

		int IComDataObject.SetData(ref FormatEtc formatetc, ref StgMedium medium, bool release)
		{
			String format=DataFormats.GetFormat((int)formatetc.cfFormat).Name;

			//make sure they're the same.
			if (formatetc.tymed!=medium.tymed) return S_FALSE;

			// if it's an HGLOBAL we need to copy the memory
			if ((formatetc.tymed&TYMED_HGLOBAL)!=0)
			{
				// get data
				int size=NativeMethods.GlobalSize(new HandleRef(null, medium.unionmember));
				// The whole HGLOBAL is copied, including any padding GlobalSize reports beyond the
				// meaningful data. When the release flag is set, the medium is released after
				// its contents have been stored.
				IntPtr dataPointer=NativeMethods.GlobalLock(new HandleRef(null, medium.unionmember));
					
				byte[] bytes=new byte[size];
				Marshal.Copy(dataPointer, bytes, 0, size);

				// set the clipboard data with the new content
				SystemDataObject.SetData(format, bytes);
				bool success=NativeMethods.GlobalUnlock(new HandleRef(null, medium.unionmember));
			}else if ((formatetc.tymed&TYMED_ISTREAM)!=0)
			{
				object strmOnHGLOBAL=Marshal.GetObjectForIUnknown(medium.unionmember);
				UCOMIStream stm=strmOnHGLOBAL as UCOMIStream;
				
				System.Runtime.InteropServices.STATSTG statstg;
				statstg=new System.Runtime.InteropServices.STATSTG();
				stm.Stat(out statstg, 1);
				
				byte[] bytes=new byte[statstg.cbSize];
				// The stream is read from its current seek position for its full reported size,
				// and the byte count actually read is not checked.
				stm.Read(bytes, (int)statstg.cbSize, IntPtr.Zero);
				
				// set the clipboard data with the new content
				SystemDataObject.SetData(format, bytes);
			}

			if (release) NativeMethods.ReleaseStgMedium(ref medium);

			return 0;
		}

		int IComDataObject.QueryGetData(ref FormatEtc formatetc)
		{
			int result=0;
			if (null!=WrappedDataObject)
			{
				result=WrappedDataObject.QueryGetData(ref formatetc);
				if (0==result) return result;
			}

			if (formatetc.dwAspect==DVASPECT_CONTENT)
			{
				if (!IsValidTYMED(formatetc.tymed)) return DV_E_TYMED; // invalid TYMED

				// A zero clipboard format is answered with S_FALSE before the name lookup is made.
				if (formatetc.cfFormat==0) return S_FALSE;
      
				if (!SystemDataObject.GetDataPresent(DataFormats.GetFormat((int)formatetc.cfFormat).Name)) return DV_E_FORMATETC;

				return 0;
			}

			return DV_E_DVASPECT;
		}

		int IComDataObject.GetCanonicalFormatEtc(ref FormatEtc formatIn, ref FormatEtc formatOut)
		{
			// Every format is reported as already canonical, and formatOut is left unchanged.
			return DATA_S_SAMEFORMATETC;
		}

		IFormatEtcEnumerator IComDataObject.EnumFormatEtc(int direction)
		{
			// Enumeration goes through the managed IDataObject view of this object, so it follows
			// what GetFormats reports.
			return new FormatEtcEnumerator((IDataObject)this);
		}

		int IComDataObject.DAdvise(ref FormatEtc pFormatetc, uint advf, IntPtr pAdvSink, out uint pdwConnection)
		{
			pdwConnection=0;
			return NativeMethods.E_NOTIMPL;
		}

		int IComDataObject.DUnadvise(uint connection)
		{
			return NativeMethods.E_NOTIMPL;		
		}

		int IComDataObject.EnumDAdvise(ref IntPtr enumAdvise)
		{
			return NativeMethods.E_NOTIMPL;		
		}
		#region IDataObject interface implementation
		/// <summary>
		/// Retrieves the data associated with the specified class type format.
		/// </summary>
		/// <param name="format"></param>
		/// <returns>Returns an object that represents the data associated with the specified 
		///  class format, or null if the data cannot be converted to the specified format.
		/// </returns>
		public Object GetData(Type format) 
		{
			Object data=null;
			data=SystemDataObject.GetData(format);
			
			if(null==data)
			{
				if (null!=WrappedDataObject)
				{
					// The local store always wins. The wrapped COM object is consulted only when
					// the local lookup returned null.
					ForwardingDataObject dataObject=new ForwardingDataObject(WrappedDataObject);
					data=dataObject.GetData(format);
				}
			}
			return data;
		}

		/// <summary>
		/// Retrieves the data associated with the specified data format.
		/// </summary>
		/// <param name="format"></param>
		/// <returns>The data associated with the specified format, or null.
		/// </returns>
		public Object GetData(String format) 
		{
			Object data=null;
			data=SystemDataObject.GetData(format);
			
			if(null==data)
			{
				if (null!=WrappedDataObject)
				{
					ForwardingDataObject dataObject=new ForwardingDataObject(WrappedDataObject);
					data=dataObject.GetData(format);
				}
			}
			return data;
		}

		/// <summary>
		/// Retrieves the data associated with the specified data format, using a Boolean to determine 
		/// whether to convert the data to the format.
		/// </summary>
		/// <param name="format"></param>
		/// <param name="autoConvert"></param>
		/// <returns>The data associated with the specified format, or null.
		/// </returns>
		public Object GetData(String format, bool autoConvert)
		{
			Object data=null;
			data=SystemDataObject.GetData(format, autoConvert);
			
			if(null==data)
			{
				if (null!=WrappedDataObject)
				{
					ForwardingDataObject dataObject=new ForwardingDataObject(WrappedDataObject);
					data=dataObject.GetData(format, autoConvert);
				}
			}
			return data;
		}

		/// <summary>
		/// Determines whether data stored in this instance is associated with, 
		/// or can be converted to, the specified format.
		/// </summary>
		/// <param name="format"></param>
		/// <returns>true if data stored in this instance is associated with, 
		/// or can be converted to, the specified format; otherwise, false.
		/// </returns>
		public bool GetDataPresent(Type format)
		{
			bool present=false;
			present=SystemDataObject.GetDataPresent(format);
			if(!present)
			{
				if (null!=WrappedDataObject)
				{
					ForwardingDataObject dataObject=new ForwardingDataObject(WrappedDataObject);
					present=dataObject.GetDataPresent(format);
				}
			}
			return present;
		}

		/// <summary>
		/// Determines whether data stored in this instance is associated with, 
		/// or can be converted to, the specified format.
		/// </summary>
		/// <param name="format"></param>
		/// <returns>true if data stored in this instance is associated with, 
		/// or can be converted to, the specified format; otherwise, false.
		/// </returns>
		public bool GetDataPresent(String format)
		{
			bool present=false;
			present=SystemDataObject.GetDataPresent(format);
			if(!present)
			{
				if (null!=WrappedDataObject)
				{
					ForwardingDataObject dataObject=new ForwardingDataObject(WrappedDataObject);
					present=dataObject.GetDataPresent(format);
				}
			}
			return present;
		}

		/// <summary>
		/// Determines whether data stored in this instance is associated with, 
		/// or can be converted to, the specified format, using a Boolean to 
		/// determine whether to convert the data to the format.
		/// </summary>
		/// <param name="format"></param>
		/// <param name="autoConvert"></param>
		/// <returns>true if data stored in this instance is associated with, 
		/// or can be converted to, the specified format; otherwise, false.
		/// </returns>
		public bool GetDataPresent(String format, bool autoConvert)
		{	bool present=false;
			present=SystemDataObject.GetDataPresent(format, autoConvert);
			if(!present)
			{
				if (null!=WrappedDataObject)
				{
					ForwardingDataObject dataObject=new ForwardingDataObject(WrappedDataObject);
					present=dataObject.GetDataPresent(format, autoConvert);
				}
			}
			return present;
		}

		/// <summary>
		/// Retrieves a list of all formats that data stored in this instance is associated with, 
		/// or can be converted to.
		/// </summary>
		/// <returns>An array of all the formats that data stored in this instance is associated 
		/// with, or can be converted to.
		/// </returns>
		public String[] GetFormats()
		{
			String[] formats=SystemDataObject.GetFormats();
			String[] formats2=null;
			if(null!=WrappedDataObject)
			{	
				ForwardingDataObject dataObject=new ForwardingDataObject(WrappedDataObject);
				formats2=dataObject.GetFormats();
			}

			// The local formats come first and the wrapped ones are appended without removing
			// duplicates, so a name can appear twice.
			int length=formats==null? 0: formats.Length;
			length+=(formats2==null? 0: formats2.Length);
			String[] totalFormats= new String[length];

			if(null!=formats) formats.CopyTo(totalFormats, 0);
			// A non-null formats2 with a null formats would throw here, because formats.Length is
			// used as the offset.
			if(null!=formats2) formats2.CopyTo(totalFormats, formats.Length);

			return  totalFormats;

		}

		/// <summary>
		/// Retrieves a list of all formats that data stored in this instance is associated with, 
		/// or can be converted to, using a Boolean to determine whether to retrieve all formats 
		/// that data is capable of being converted to, or only native data formats.
		/// </summary>
		/// <param name="autoConvert"></param>
		/// <returns>An array of all the formats that data stored in this instance is associated 
		/// with, or can be converted to.
		/// </returns>
		public String[] GetFormats(bool autoConvert)
		{
			String[] formats=SystemDataObject.GetFormats(autoConvert);
			String[] formats2=null;
			if(null!=WrappedDataObject)
			{	
				
				ForwardingDataObject dataObject=new ForwardingDataObject(WrappedDataObject);
				formats2=dataObject.GetFormats(autoConvert);

			}

			int length=0;
			length+=(formats==null? 0: formats.Length);
			length+=(formats2==null? 0: formats2.Length);
			String[] totalFormats= new String[length];

			if(null!=formats) formats.CopyTo(totalFormats, 0);
			if(null!=formats2) formats2.CopyTo(totalFormats, formats.Length);

			return  totalFormats;
		}

		/// <summary>
		/// Stores the specified data and its associated class type in this instance.
		/// </summary>
		/// <param name="data"></param>
		public void SetData(Object data)
		{
			SystemDataObject.SetData(data);
		}

		/// <summary>
		/// Stores the specified data and its associated class type in this instance.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="format"></param>
		public void SetData(Type format, Object data)
		{
			SystemDataObject.SetData(format, data);
		}

		/// <summary>
		/// Stores the specified data and its associated format in this instance.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="format"></param>
		public void SetData(string format, Object data)
		{  
			SystemDataObject.SetData(format, data);
		}

		/// <summary>
		/// Stores the specified data and its associated format in this instance, using 
		/// a Boolean to indicate whether the data can be converted to another format.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="format"></param>
		/// <param name="autoConvert"></param>
		public void SetData(String format, bool autoConvert, Object data)
		{	
			SystemDataObject.SetData(format, autoConvert, data);
		}

		#endregion

        #region DataObject method stubs
        [Obsolete("", true)]
        public void Empty()
		{
		}
 
		[Obsolete("Use FOVDataObject.GetData(DataFormats.GetFormat(format).Name); instead", true)]
		public byte[] GetBinary(int format)
		{
			return new byte[0];
		}

		[Obsolete("Use FOVDataObject.GetData(DataFormats.Bitmap); instead", true)]
		public System.Drawing.Bitmap GetBitmap()
		{
			return null;
		}
		
		[Obsolete("Use FOVDataObject.GetDataPresent(DataFormats.GetFormat(format).Name); instead", true)]
		public bool GetDataPresent(int format)
		{
			return false;
		}

		[Obsolete("Use FOVDataObject.GetData(DataFormats.Text); instead", true)]
		public string GetText()
		{
			return string.Empty;
		}


		[Obsolete("Use FOVDataObject.SetData(DataFormats.GetFormat(format).Name,buff); instead", true)]
		public void SetBinary(byte[] data, int format)
		{
		}
		
		[Obsolete("Use FOVDataObject.SetData(DataFormats.Bitmap,bmp); instead", true)]
		public void SetBitmap(System.Drawing.Bitmap bmp)
		{
		}

		[Obsolete("Use FOVDataObject.SetData(DataFormats.Text,text); instead", true)]
		public void SetText(string Text)
		{
		}
        #endregion DataObject method stubs

        #region DataObject Property stubs

        /// <summary>
        /// Use FOVDataObject.SetData(DataFormats.FileDrop)
        /// </summary>
        [Obsolete("Use FOVDataObject.SetData(DataFormats.FileDrop); instead", true)]
		public string[] Files
		{
			get{return new string[0];}
			set{}
		}

		#endregion

		/// <summary>
		/// Gets an array of all the FileDescriptors that are presented in the DataObject.
		/// </summary>
		/// <returns>An array of FileDescriptors that the Data object contains.</returns>
		public FileDescriptor[] GetFileDescriptors(){
			// File descriptors exist only on data dragged in from another program, so an object
			// built without a wrapped COM object always returns null.
			if(null==WrappedDataObject) return null;

			try
			{
				//First, try FileGroupDescriptorW format, which is Unicode.
				bool ascii=false;

				FormatEtc formatetc=new FormatEtc();
				formatetc.cfFormat=(ushort)DataFormats.GetFormat("FileGroupDescriptorW").Id;
				formatetc.tymed=TYMED_HGLOBAL;
				formatetc.dwAspect=DVASPECT_CONTENT;

				StgMedium stgmedium=new StgMedium();
				int hr = WrappedDataObject.GetData(ref formatetc, ref stgmedium);

				// The Unicode descriptor format is tried first, and ascii is set only when the
				// fallback to the ANSI name succeeds.
				if(0!=hr){
					formatetc.cfFormat=(ushort)DataFormats.GetFormat("FileGroupDescriptor").Id;
					formatetc.tymed=TYMED_HGLOBAL;
					formatetc.dwAspect=DVASPECT_CONTENT;

					stgmedium=new StgMedium();
					hr = WrappedDataObject.GetData(ref formatetc, ref stgmedium);
					if(0!=hr){
						return null;
					}
					ascii=true;
				}

				int memSize=NativeMethods.GlobalSize(new HandleRef(null, stgmedium.unionmember));
				IntPtr mem=NativeMethods.GlobalLock(stgmedium.unionmember);
				// The element size comes from FileDescriptorAnsi when ascii is true and from
				// FileDescriptorWide otherwise, and the loop below reads with the same pairing, so
				// the bound check and the reads stay in step. Change both places together or
				// neither.
				int structSize=ascii ? Marshal.SizeOf(typeof(FileDescriptorAnsi)) : Marshal.SizeOf(typeof(FileDescriptorWide));
				// A block smaller than 4 bytes cannot even hold the count, so it is released and
				// null is returned before anything is read.
				if(mem==IntPtr.Zero || memSize<4){
					NativeMethods.GlobalUnlock(stgmedium.unionmember);
					NativeMethods.ReleaseStgMedium(ref stgmedium);
					return null;
				}
				int fileCount = Marshal.ReadInt32(mem);
				// The count is read from the first 4 bytes of the block and trusted only if that
				// many descriptors fit in the rest of it. For example, a 4-byte count plus 2
				// structs of 100 bytes needs a block of at least 204 bytes, and a larger claimed
				// count returns null instead of reading past the end.
				if(fileCount<0 || fileCount>(memSize-4)/structSize){
					NativeMethods.GlobalUnlock(stgmedium.unionmember);
					NativeMethods.ReleaseStgMedium(ref stgmedium);
					return null;
				}
				// The first 4bytes of the memory block is used for fileCount, so,
				// the real file descriptor block begins from mem+4.
				
				FileDescriptor[] descriptors=new FileDescriptor[fileCount];

				for(int i=0;i<fileCount;i++){
					// calc the start pointer of the ith descriptor. 
					// The result = begining + 4 + structSize*i
					if(ascii){
						// Descriptor i starts at mem + 4 + structSize*i. With a 100-byte struct,
						// descriptor 2 starts at offset 204.
						IntPtr fileDescriptorPointer=NativeMethods.IncreasePointer(mem, 4+Marshal.SizeOf(typeof(FileDescriptorAnsi))*i);
						FileDescriptorAnsi structFData=(FileDescriptorAnsi)Marshal.PtrToStructure(fileDescriptorPointer, typeof(FileDescriptorAnsi));
						descriptors[i]=new FileDescriptor(ref structFData);
					}else{
						// if the FileGroupDescriptorW format data is asked and the FileGroupDescriptor format data is returned, treat it.
						IntPtr fileDescriptorPointer=NativeMethods.IncreasePointer(mem, 4+Marshal.SizeOf(typeof(FileDescriptorWide))*i);
						FileDescriptorWide structFData=(FileDescriptorWide)Marshal.PtrToStructure(fileDescriptorPointer, typeof(FileDescriptorWide));
						descriptors[i]=new FileDescriptor(ref structFData);
					}
				}
				// unlock mem
				NativeMethods.GlobalUnlock(stgmedium.unionmember);
				// The medium is released only after every struct has been copied out with
				// PtrToStructure, so the array does not depend on the native block.
				NativeMethods.ReleaseStgMedium(ref stgmedium);
		
				// Finally compose all the information into an array
				return descriptors;
			}catch{
			}
			return null;

		}

		/// <summary>
		/// Gets the nth file's content. Where n=the index parameter.
		/// </summary>
		/// <param name="index"> Index=0 returns the first file content in the DataObject.; Index=1 returns the second file content......</param>
		/// <returns>An object that represents the file content, or null.
		/// A stream medium is returned as a stream wrapper, an HGLOBAL medium as a HandleRef
		/// and a storage medium as the raw pointer.
		/// </returns>
		public Object GetFileContent(int index){
			if(null==WrappedDataObject) return null;

			try
			{
				FormatEtc formatetc=new FormatEtc();
				formatetc.cfFormat=(ushort)DataFormats.GetFormat("FileContents").Id;
				// All three media are allowed, and the branches below test the returned tymed to
				// decide how the result is wrapped.
				formatetc.tymed=TYMED_HGLOBAL | TYMED_ISTREAM | TYMED_ISTORAGE;
				formatetc.dwAspect=DVASPECT_CONTENT;
				// lindex selects which file's contents to return and follows the order of the
				// descriptors from GetFileDescriptors.
				formatetc.lindex=index;

				StgMedium stgmedium=new StgMedium();
				int hr = WrappedDataObject.GetData(ref formatetc, ref stgmedium);

				if(0!=hr){					
					return null;
				}

				Object retObj=null;
				if((stgmedium.tymed&TYMED_ISTREAM)!=0){
					retObj=new App.Interop.ComStreamAdapter(stgmedium.unionmember);
				}else if((stgmedium.tymed&TYMED_HGLOBAL)!=0){
					// The medium is not released here. The returned handle or pointer stays valid
					// until the caller frees it.
					retObj=new HandleRef(null, stgmedium.unionmember);
				}else if((stgmedium.tymed&TYMED_ISTORAGE)!=0){
					// ISTORAGE is not wrapped.
					retObj = stgmedium.unionmember; 
				}
				return retObj;
				
			}catch{
			}
			return null;
		}
	}
}
