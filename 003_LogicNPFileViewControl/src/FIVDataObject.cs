/*
 * Exchanges drag-and-drop and clipboard data between managed code and COM/OLE callers, serving WPF
 * and Windows Forms through one object. FIVDataObject keeps a managed store and may also hold a
 * native OLE source. Managed reads try the store first and convert the native source only when the
 * store has nothing. OLE GetData calls go the other way: the native source answers first, then
 * stored values are written into global memory or a stream. DataFormatEnumerator lists both sets
 * of formats for OLE, and DropSource turns the drag loop's key state into drop, cancel or continue
 * after the FileView may change the choice.
 */
namespace LogicNP.FileViewControl
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows.Forms;

    // Custom IDataObject implementation
    internal class WPFDataObjectAdaptor : System.Windows.IDataObject
    {
        /// <summary>
        /// The wrapped Windows Forms object; every member forwards to it, so format names and
        /// conversions follow its rules.
        /// </summary>
        private System.Windows.Forms.IDataObject ido = null;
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
        /// <summary>
        /// The Windows Forms SetData overload takes autoConvert before data, so the arguments are
        /// put in that order here.
        /// </summary>
        void System.Windows.IDataObject.SetData(string format, object data, bool autoConvert)
        {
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

   
    /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject"]/*' />
    public class FIVDataObject : IOleDataObject, System.Windows.IDataObject, System.Windows.Forms.IDataObject
    {

        /// <summary>
        /// Managed store that holds everything set through SetData or OLE SetData and from which
        /// OLE GetData writes its output; every constructor assigns it.
        /// </summary>
        internal System.Windows.IDataObject dataObject = null;
        /// <summary>
        /// Native data object from another program, or null when the data starts here; when set,
        /// OLE requests are offered to it first and managed reads fall back to it.
        /// </summary>
        internal IOleDataObject oleDataObject = null;


        /// <summary>
        /// Used when this control is the drag source: an empty WPF store and no native object.
        /// </summary>
        internal FIVDataObject()
        {
            dataObject = new System.Windows.DataObject();
            oleDataObject = null;
        }

         /// <summary>
         /// Wraps incoming native data: the native object answers first, while a fresh empty store
         /// can still take data set locally or pushed in through OLE SetData.
         /// </summary>
         internal FIVDataObject(IOleDataObject odo)
        {
            dataObject = new System.Windows.DataObject();
            oleDataObject = odo;
        }

        internal FIVDataObject(System.Windows.IDataObject odo)
        {
            dataObject = odo;
            oleDataObject = null;
        }

        /// <summary>
        /// Windows Forms objects reach the store through the adaptor, so the same WPF-typed calls
        /// work on them.
        /// </summary>
        internal FIVDataObject(System.Windows.Forms.IDataObject odo)
        {
            dataObject = new WPFDataObjectAdaptor(odo);
            oleDataObject = null;
        }

        internal const string CFSTR_SHELLIDLIST = "Shell IDList Array";

        /// <summary>
        /// COM HRESULT values handed back to OLE callers; failure codes are negative, which is what
        /// GetData tests with hr &lt; 0.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_OUTOFMEMORY = unchecked((int)0x8007000E);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        /// <summary>
        /// Returned by GetCanonicalFormatEtc to say that every format is already canonical.
        /// </summary>
        private const int DATA_S_SAMEFORMATETC = 0x00040130;

        /// <summary>
        /// Storage kinds this object will consider; a request is useable if it asks for at least
        /// one of them.
        /// </summary>
        private static readonly int[] ALLOWED_TYMEDS = new int[] { Win32.TYMED_HGLOBAL,
                                                                   Win32.TYMED_ISTREAM,
                                                                   Win32.TYMED_ENHMF,
                                                                   Win32.TYMED_MFPICT,
                                                                   Win32.TYMED_GDI };

        /// <summary>
        /// Written at the start of every serialized object block in SaveObjectToHandle, ahead of
        /// the formatter output.
        /// </summary>
        internal static readonly byte[] serializedObjectID = new System.Guid("FD9EA796-3B13-4370-A679-56106BB288FB").ToByteArray();
        /// <summary>
        /// Older single-name formats; SaveDataToHandle writes only the first path of the stored
        /// string array for them.
        /// </summary>
        internal static readonly string CF_DEPRECATED_FILENAME = "FileName";
        internal static readonly string CF_DEPRECATED_FILENAMEW = "FileNameW";

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.InDataObject.CFSTR_FILEDESCRIPTORW"]/*' />
        public const string CFSTR_FILEDESCRIPTORW = "FileGroupDescriptorW";

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.InDataObject.CFSTR_FILEDESCRIPTORA"]/*' />
        public const string CFSTR_FILEDESCRIPTORA = "FileGroupDescriptor";

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.InDataObject.CFSTR_FILECONTENTS"]/*' />
        public const string CFSTR_FILECONTENTS = "FileContents";

        /// <summary>
        /// Tymed is a bit mask, so any one allowed bit is enough. A request for TYMED_HGLOBAL |
        /// TYMED_ISTORAGE passes on its HGLOBAL bit, while a mask that holds only bits outside the
        /// list returns false.
        /// </summary>
        private bool GetTymedUseable(int tymed)
        {
            for (int i = 0; i < ALLOWED_TYMEDS.Length; i++)
            {
                if ((tymed & ALLOWED_TYMEDS[i]) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// OLE entry point. It looks up the registered name of the numeric format, lets the native
        /// source answer first, then writes out the stored value. For HGLOBAL it makes a small
        /// placeholder block and fills it through GetDataHere. For ISTREAM it copies stored bytes
        /// into a stream. Other kinds go to GetDataHere with the caller's tymed.
        /// </summary>
        int IOleDataObject.GetData(ref FORMATETC formatetc, ref STGMEDIUM medium)
        {
            string format = DataFormats.GetFormat((int)formatetc.cfFormat).Name;
            
            int hr = 0;

            if (oleDataObject != null)
            {
                // The native object may hold formats the store lacks, so it is asked first and a
                // success is returned as is.
                hr = oleDataObject.GetData(ref formatetc, ref medium);
		
                if (hr == Win32.S_OK)
                    return hr;
		
                // If the native object failed and the store lacks the format too, the native error
                // code goes back to the caller rather than a local one.
                if (!dataObject.GetDataPresent(format))
                    return hr;
            }

            // Requests for storage kinds outside ALLOWED_TYMEDS are refused before any memory is
            // allocated.
            if (!GetTymedUseable(formatetc.tymed))
                return Win32.DV_E_TYMED;


            // When the caller accepts several kinds, HGLOBAL wins because it is tested first.
            if ((formatetc.tymed & Win32.TYMED_HGLOBAL) != 0 )
            {
                medium.tymed = Win32.TYMED_HGLOBAL;
                // One byte is enough: the save helpers resize or replace the block to the real
                // size. It must not be null, because SaveStringToHandle and SaveFileListToHandle
                // reject a zero handle.
                medium.unionmember = Win32.GlobalAlloc(Win32.GMEM_MOVEABLE | Win32.GMEM_ZEROINIT | Win32.GMEM_DDESHARE, 1);
                medium.pUnkForRelease = IntPtr.Zero;
		
                if (medium.unionmember == IntPtr.Zero)
                    return E_OUTOFMEMORY;

                // Fills the block through the same path an OLE GetDataHere caller uses, so the
                // native source is tried again before the store.
                hr = ((IOleDataObject)this).GetDataHere(ref formatetc, ref medium);
                // On failure the block is freed and the handle cleared, so the caller gets no
                // handle to memory that is already freed.
                if (hr < 0)
                {
                    Win32.GlobalFree(new HandleRef(medium,medium.unionmember));
                    medium.unionmember = IntPtr.Zero;
                }
                return hr;
            }
            else if ((formatetc.tymed & Win32.TYMED_ISTREAM) != 0)
            {
                // The stream path expects the stored value to be a byte array, which is how OLE
                // SetData stores data.
                medium.tymed = Win32.TYMED_ISTREAM;
                medium.pUnkForRelease = IntPtr.Zero;

                // we need to unpack in the structure we stored the data earlier.
                object data = GetData(format);

                if (data == null)
                    return Win32.DV_E_FORMATETC;

		byte[] buff = data as byte[];
		if (buff == null)
		    return Win32.DV_E_TYMED;
		IntPtr allocMemory = Win32.GlobalAlloc(Win32.GMEM_MOVEABLE | Win32.GMEM_ZEROINIT | Win32.GMEM_DDESHARE, buff.Length);
                IntPtr locked = Win32.GlobalLock(new HandleRef(null, allocMemory));

				Marshal.Copy(buff, 0, locked, buff.Length);
				Win32.GlobalUnlock(new HandleRef(null, allocMemory));

				IntPtr stream = IntPtr.Zero;
				// fDeleteOnRelease is true, so the stream owns the global block and releasing the
				// stream frees it.
				Win32.CreateStreamOnHGlobal(allocMemory, true, ref stream);
                medium.unionmember = stream;

                return Win32.S_OK;
            }
            else
            {
                // Metafile and GDI requests reach GetDataHere with the caller's tymed; the store
                // path there writes only HGLOBAL and otherwise returns DV_E_TYMED.
                medium.tymed = formatetc.tymed;
                return ((IOleDataObject)this).GetDataHere(ref formatetc, ref medium);
            }
        }

        /// <summary>
        /// Picks an encoding from the value's type and the format name. Streams are copied raw,
        /// text formats become null-terminated ANSI or UTF-16, FileDrop becomes a DROPFILES block,
        /// the old name formats take the first path, and serializable values go to
        /// SaveObjectToHandle. Order matters: strings are serializable, so without the earlier text
        /// checks they would be serialized.
        /// </summary>
        private int SaveDataToHandle(object data, string format, ref STGMEDIUM medium)
        {
            int hr = E_FAIL;

            if (data is Stream)
            {
                // Streams are checked before format names, so a stream stored under Text is copied
                // byte for byte, not converted.
                return SaveStreamToHandle(ref medium.unionmember, (Stream)data);
            }
            else if (data is byte[])
            {
                return SaveObjectToHandle(ref medium.unionmember, data);
            }
            else if (format.Equals(DataFormats.Text) || format.Equals(DataFormats.Rtf) || format.Equals(DataFormats.Html) || format.Equals(DataFormats.OemText))
            {
                // Rtf, Html and OemText share the ANSI path with Text and are converted through
                // the system code page.
                return SaveStringToHandle(medium.unionmember, data.ToString(), false);
            }
            else if (format.Equals(DataFormats.UnicodeText))
            {
                return SaveStringToHandle(medium.unionmember, data.ToString(), true);
            }
            else if (format.Equals(DataFormats.FileDrop))
            {
                return SaveFileListToHandle(medium.unionmember, (string[])data);
            }
            else if (format.Equals(CF_DEPRECATED_FILENAME))
            {
                string[] fileName = (string[])data;
                return SaveStringToHandle(medium.unionmember, fileName[0], false);
            }
            else if (format.Equals(CF_DEPRECATED_FILENAMEW))
            {
                string[] fileName = (string[])data;
                return SaveStringToHandle(medium.unionmember, fileName[0], true);
            }
            else if (format.Equals(DataFormats.Dib) && data is Image)
            {
                // An Image under Dib is refused with DV_E_TYMED; without this branch it would be
                // serialized by the next one.
                return Win32.DV_E_TYMED;
            }
            else if (format.Equals(DataFormats.Serializable) || data is System.Runtime.Serialization.ISerializable || (data != null && data.GetType().IsSerializable))
            {
                return SaveObjectToHandle(ref medium.unionmember, data);
            }
            return hr;
        }

        /// <summary>
        /// Byte arrays are written as they are, resizing the existing block to fit. Other objects
        /// are serialized into memory behind serializedObjectID and copied by SaveStreamToHandle,
        /// which resizes the existing block or allocates one.
        /// </summary>
        private int SaveObjectToHandle(ref IntPtr handle, object data)
        {
	    	byte[] buf = data as byte[];
            if (buf != null) {
	    		// Reallocation keeps the handle from GetData and only changes its size, so the
	    		// caller's medium still points at the right block.
	    		handle = Win32.GlobalReAlloc(new HandleRef(null, handle), buf.Length, Win32.GMEM_MOVEABLE | Win32.GMEM_DDESHARE);
				IntPtr ptr = Win32.GlobalLock(new HandleRef(null, handle));
				Marshal.Copy(buf, 0, ptr, buf.Length);
    			Win32.GlobalUnlock(new HandleRef(null, handle));
	    		return Win32.S_OK;
            }

            Stream stream = new MemoryStream();
            // The 16 bytes of the Guid come first, so the block holds the id followed by the
            // formatter output.
            new BinaryWriter(stream).Write(serializedObjectID);
            BinaryFormatter formatter =new BinaryFormatter();
            formatter.Serialize(stream, data);

            return SaveStreamToHandle(ref handle, stream);
        }

        /// <summary>
        /// Copies the whole stream from position 0, wherever it was, into the given block resized
        /// to fit, or into a new block when none is given. The handle is passed back through the
        /// ref argument.
        /// </summary>
        private int SaveStreamToHandle(ref IntPtr handle, Stream stream)
        {
            // Length is cast to int, so streams are limited to int.MaxValue bytes.
            int size = (int)stream.Length;
            IntPtr newHandle = handle != IntPtr.Zero
                ? Win32.GlobalReAlloc(new HandleRef(null, handle), size, Win32.GMEM_MOVEABLE | Win32.GMEM_DDESHARE)
                : Win32.GlobalAlloc(Win32.GMEM_MOVEABLE | Win32.GMEM_DDESHARE, size);
		
            if (newHandle == IntPtr.Zero)
                return E_OUTOFMEMORY;
            handle = newHandle;

            IntPtr ptr = Win32.GlobalLock( new HandleRef(null, handle));
		
            if (ptr == IntPtr.Zero)
                return E_OUTOFMEMORY;

            // Unlock sits in finally, so the block is unlocked even if the read or the copy
            // throws.
            try
            {
                byte[] bytes = new byte[size];
                stream.Position = 0;
                stream.Read(bytes, 0, size);
			
                Marshal.Copy(bytes, 0, ptr, size);
            }
            finally
            {
                Win32.GlobalUnlock(new HandleRef(null, handle));
            }
            return Win32.S_OK;
        }
		
        /// <summary>
        /// Resizes the given block and writes the string plus a null terminator, either as UTF-16
        /// or as ANSI in the system code page. Example: "ab" in Unicode needs 2*2+2 = 6 bytes. Only
        /// 4 are copied, and the last two stay zero because GMEM_ZEROINIT zero-fills the growth.
        /// </summary>
        private int SaveStringToHandle(IntPtr handle, string str, bool unicode)
        {
            // The method only resizes an existing block, so callers must allocate first, as
            // GetData does.
            if (handle == IntPtr.Zero)
                return E_INVALIDARG;

            IntPtr bufferPtr = IntPtr.Zero;
		
            if (unicode)
            {
                int charLength = str.Length * 2 + 2; // Unicode chars plus null terminator
			
                bufferPtr = Win32.GlobalReAlloc(new HandleRef(null, handle), charLength, Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE | Win32.GMEM_ZEROINIT);
			
                if (bufferPtr == IntPtr.Zero)
                    return E_OUTOFMEMORY;

                IntPtr ptr = Win32.GlobalLock(new HandleRef(null,bufferPtr));
			
                if (ptr == IntPtr.Zero)
                    return E_OUTOFMEMORY;
			
                char[] chars = str.ToCharArray(0, str.Length);

                Win32.CopyMemoryW(ptr, chars, chars.Length * 2);
            }
            else
            {
                // The first call asks only for the byte count and the second converts. Because
                // str.Length is passed instead of -1, the count has no terminator in it.
                int bytesRequired = Win32.WideCharToMultiByte(Win32.CP_ACP, 0, str, str.Length, null, 0, IntPtr.Zero, IntPtr.Zero);
                byte[] bytes = new byte[bytesRequired];
                Win32.WideCharToMultiByte(Win32.CP_ACP, 0, str, str.Length, bytes, bytes.Length, IntPtr.Zero, IntPtr.Zero);

                // One extra byte is reserved for the terminator written below.
                bufferPtr = Win32.GlobalReAlloc(new HandleRef(null, handle), bytesRequired + 1, Win32.GMEM_DDESHARE | Win32.GMEM_MOVEABLE | Win32.GMEM_ZEROINIT);
			
                if (bufferPtr == IntPtr.Zero)
                    return E_OUTOFMEMORY;

                IntPtr ptr = Win32.GlobalLock(new HandleRef(null,bufferPtr));

                if (ptr == IntPtr.Zero)
                    return E_OUTOFMEMORY;
			
                Win32.CopyMemory(ptr, bytes, bytesRequired);
                // Writes the single zero byte right after the converted text, at offset
                // bytesRequired.
                Marshal.Copy(new byte[1] { 0 }, 0, new IntPtr((long)ptr + bytesRequired), 1);
            }

            if (bufferPtr != IntPtr.Zero)
            {
                Win32.GlobalUnlock(new HandleRef(null,bufferPtr));
            }

            return Win32.S_OK;
        }

        // Emulating COM behavior - this method is different from the Marshal.SizeOf() -  
        // always converts to ANSI before figuring out the size which is is incorrect for "\0" embedded
        // in strings.
        internal static int GetPInvokeStringLength(string s)
        {
            // A null string counts as 0.
            if (s == null)
            {
                return 0;
            }
		
            // With a two-byte default char size the length is the char count. Otherwise the ANSI
            // byte length is measured, and because lstrlen stops at the first null, strings
            // holding nulls are measured piece by piece.
            if (Marshal.SystemDefaultCharSize == 2)
            {
                return s.Length;
            }
		
            if (s.Length == 0)
            {
                return 0;
            }
		
            if (s.IndexOf('\0') > -1)
            {
                return GetEmbededNullStringLengthAnsi(s);
            }

            return Win32.lstrlen(s);
        }

        /// <summary>
        /// Splits at each null, measures the parts and adds one byte per null. Example: "a\0bc"
        /// gives 1 + 2 + 1 = 4.
        /// </summary>
        private static int GetEmbededNullStringLengthAnsi(string s)
        {
            int index = s.IndexOf('\0');
            if (index > -1)
            {
                string leftPart = s.Substring(0, index);
                string rightPart = s.Substring(index + 1);

                return GetPInvokeStringLength(leftPart) + GetEmbededNullStringLengthAnsi(rightPart) + 1;
            }
            return GetPInvokeStringLength(s);
        }

    /// <summary>
    /// Builds a CF_HDROP block: a 20-byte DROPFILES header, then each path null-terminated, then
    /// one more terminator. Example in Unicode with "ab" and "c": 20 + (2+1)*2 + (1+1)*2 + 2 = 32
    /// bytes.
    /// </summary>
    private int SaveFileListToHandle(IntPtr handle, string[] files)
        {
            // A null array writes nothing, and an empty one returns 0, which is S_OK; in both
            // cases the placeholder block is left unchanged.
            if (files != null)
            {
                if (files.Length < 1)
                    return 0;
		
                if (handle == IntPtr.Zero)
                    return E_INVALIDARG;
                // Width follows the platform's default char size, which is two bytes on Windows,
                // so the Unicode path is the one normally taken.
                bool unicode = Marshal.SystemDefaultCharSize != 1;

                IntPtr ip = IntPtr.Zero;
                // Size of DROPFILES: a list offset, a two-field point and two BOOL flags, each
                // field four bytes.
                int dropFilesSize = 20;

                // set up the length of the buffer needed
                int allocatedSize = dropFilesSize;
                if (unicode)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        allocatedSize += (files[i].Length + 1) * 2;
                    }
                    // termination
                    allocatedSize += 2;
                }
                else
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        allocatedSize += GetPInvokeStringLength(files[i]) + 1;
                    }
                    // termination
                    allocatedSize++;
                }
                // realloc the buffer so that it can fit all the strings
                IntPtr newHandle = Win32.GlobalReAlloc(new HandleRef(null, handle), allocatedSize, Win32.GMEM_MOVEABLE | Win32.GMEM_DDESHARE);
                if (newHandle == IntPtr.Zero)
                    return E_OUTOFMEMORY;

                IntPtr dataPtr = Win32.GlobalLock(new HandleRef(null,newHandle));
		
                if (dataPtr == IntPtr.Zero)
                    return E_OUTOFMEMORY;
		
                ip = dataPtr;

                // set up the DROPFILESTRUCT
                int[] data = new int[] { dropFilesSize, 0, 0, 0, 0 };
                // The first field is the list offset (20, right after the header); the point and
                // the non-client flag stay zero; a nonzero last field marks the names as wide
                // characters.
                if (unicode)
                    data[4] = -1;
                Marshal.Copy(data, 0, ip, data.Length);

                // Moves past the header to where the first name goes, matching the offset just
                // written.
                ip = (IntPtr)((long)ip + dropFilesSize);
		
                for (int i = 0; i < files.Length; i++)
                {
                    if (unicode)
                    {
                        Win32.CopyMemoryW(ip, files[i], files[i].Length * 2);
                        ip = (IntPtr)((long)ip + (files[i].Length * 2));
                        Marshal.Copy(new byte[] { 0, 0 }, 0, ip, 2);
                        ip = (IntPtr)((long)ip + 2);
                    }
                    else
                    {
                        int charSize = GetPInvokeStringLength(files[i]);
                        // Copies the measured ANSI byte count; the null after each name is written
                        // separately.
                        Win32.CopyMemoryA(ip, files[i], charSize);
                        ip = (IntPtr)((long)ip + charSize);
                        Marshal.Copy(new byte[] { 0 }, 0, ip, 1);
                        ip = (IntPtr)((long)ip + 1);
                    }
                }

                // The extra terminator after the last name ends the list with the double null that
                // readers stop at.
                if (unicode)
                {
                    // One char is two bytes, matching the two bytes counted for termination.
                    Marshal.Copy(new char[1] { '\0' }, 0, ip, 1);
                    ip = (IntPtr)((long)ip + 2);
                }
                else
                {
                    Marshal.Copy(new byte[1] { 0 }, 0, ip, 1);
                    ip = (IntPtr)((long)ip + 1);
                }

                Win32.GlobalUnlock(new HandleRef(null,newHandle));
            }
            return Win32.S_OK;
        }

        /// <summary>
        /// Store side of GetDataHere. Both the requested and the supplied tymed must be allowed and
        /// the format must be present. Only HGLOBAL is actually filled; other kinds get DV_E_TYMED.
        /// </summary>
        private int GetDataIntoOleStructs(ref FORMATETC formatetc, ref STGMEDIUM medium)
        {
            if (GetTymedUseable(formatetc.tymed) && GetTymedUseable(medium.tymed))
            {
                string format = DataFormats.GetFormat((int)formatetc.cfFormat).Name;
                // GetDataPresent also asks the native source, so a format found only there still
                // reaches SaveDataToHandle through GetData's fallback.
                if (!GetDataPresent(format))
                {
                    return Win32.DV_E_FORMATETC;
                }

                object data = GetData(format);
			
                if ((formatetc.tymed & Win32.TYMED_HGLOBAL) != 0)
                {
                    return SaveDataToHandle(data, format, ref medium); 
                }
                else
                {
                    return Win32.DV_E_TYMED;
                }
            }
            return Win32.DV_E_TYMED;
        }

        /// <summary>
        /// Native source first, then the store; a native failure is not returned, but replaced by
        /// the store's result.
        /// </summary>
        int IOleDataObject.GetDataHere(ref FORMATETC pformatetc, ref STGMEDIUM pmedium)
        {
            int hr = 0;
	    
            if (oleDataObject != null)
            {
                hr = oleDataObject.GetDataHere(ref pformatetc, ref pmedium);

                if (hr == Win32.S_OK)
                    return hr;
            }
		
            return GetDataIntoOleStructs(ref pformatetc, ref pmedium);
        }



        /// <summary>
        /// Tells whether GetData could succeed, without making any data. The native source is asked
        /// first; then only the content aspect, an allowed tymed and a nonzero format that the
        /// store holds lead to S_OK.
        /// </summary>
        int IOleDataObject.QueryGetData(ref FORMATETC formatetc)
        {
            int hr = 0;

            if (oleDataObject != null)
            {
                hr = oleDataObject.QueryGetData(ref formatetc);

                if (hr == Win32.S_OK)
                    return hr;
            }

	        if (formatetc.dwAspect == Win32.DVASPECT_CONTENT)
            {
                if (!GetTymedUseable(formatetc.tymed))
                    return Win32.DV_E_TYMED;
		    
                // Format 0 has no name to look up, so S_FALSE is returned instead of an error.
                if (formatetc.cfFormat == 0)
                    return Win32.S_FALSE;
		    
                string format = DataFormats.GetFormat((int)formatetc.cfFormat).Name;

    		    // Only the store is asked here, because the native source already answered above.
    		    if (!dataObject.GetDataPresent(format))
                    return Win32.DV_E_FORMATETC;
		    
                return Win32.S_OK;
            }
		
            return Win32.DV_E_DVASPECT;
        }

         /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.IOleDataObject.GetCanonicalFormatEtc"]/*' />
        int IOleDataObject.GetCanonicalFormatEtc(ref FORMATETC pformatectIn, ref FORMATETC pformatetcOut)
        {
            return DATA_S_SAMEFORMATETC;
        }

        /// <summary>
        /// Takes data pushed in by OLE callers. The medium's bytes are copied into a managed byte
        /// array and stored under the format's name, so later reads get a byte[] and not the
        /// original object. A format tymed that differs from the medium's is turned away with
        /// S_FALSE.
        /// </summary>
        int IOleDataObject.SetData(ref FORMATETC pformatetc, ref STGMEDIUM pmedium, bool fRelease)
        {
            string format = DataFormats.GetFormat((int)pformatetc.cfFormat).Name;

            if (pformatetc.tymed != pmedium.tymed)
            {		
                return Win32.S_FALSE;
            }
		
            if ((pformatetc.tymed & Win32.TYMED_HGLOBAL) != 0)
            {
                // GlobalSize can exceed what the caller wrote, so the array holds the whole
                // allocation, padding included.
                int size = Win32.GlobalSize(new HandleRef(null,pmedium.unionmember));
                IntPtr pointer = Win32.GlobalLock(new HandleRef(null,pmedium.unionmember));
                byte[] bytes = new byte[size];
                Marshal.Copy(pointer, bytes, 0, size);
                dataObject.SetData(format, bytes);
                Win32.GlobalUnlock(new HandleRef(null, pmedium.unionmember));
            }
            else if ((pformatetc.tymed & Win32.TYMED_ISTREAM) != 0)
            {
                // The stream is sized with Stat and read in one call of cbSize bytes.
                System.Runtime.InteropServices.ComTypes.IStream pStream = Marshal.GetObjectForIUnknown(pmedium.unionmember) as System.Runtime.InteropServices.ComTypes.IStream;

                System.Runtime.InteropServices.ComTypes.STATSTG sstg = new System.Runtime.InteropServices.ComTypes.STATSTG();

                pStream.Stat(out sstg, Win32.STATFLAG_NONAME);

                byte[] bytes = new byte[sstg.cbSize];
                pStream.Read(bytes, (int)sstg.cbSize, IntPtr.Zero);
                dataObject.SetData(format, bytes);
		   }
            // Other storage kinds are accepted but not stored.
            if (fRelease)
                Win32.ReleaseStgMedium(ref pmedium);
            return 0;
        }

        /// <summary>
        /// The enumerator copies the formats at call time, from the store and the native source;
        /// dwDirection is not read.
        /// </summary>
        IEnumFORMATETC IOleDataObject.EnumFormatEtc(int dwDirection)
        {
            return new DataFormatEnumerator(this);
        }

        /// <summary>
        /// Advisory connections aren't supported, so OLE clients never get change notices.
        /// </summary>
        int IOleDataObject.DAdvise(ref FORMATETC pformatetc, uint advf, IntPtr pAdvSink, out uint pdwConnection)
        {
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

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetData6"]/*' />
        public object GetData(Type format)
        {
            object data = null;
            // Store first; the native source is converted only when the store returns null, so a
            // local value hides native data of the same format. The other GetData and
            // GetDataPresent overloads follow the same order.
            data = dataObject.GetData(format);
            if (data == null && oleDataObject != null)
                data = new OleConverter(oleDataObject).GetData(format);
            return data;
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetData3"]/*' />
        public object GetData(string format)
        {
            object data = null;
            data = dataObject.GetData(format);
            // Each fallback builds a new OleConverter, so nothing is cached between reads.
            if (data == null && oleDataObject != null)
                data = new OleConverter(oleDataObject).GetData(format);
            return data;
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetData1"]/*' />
        public object GetData(string format, bool autoConvert)
        {
            object data = null;
            data = dataObject.GetData(format, autoConvert);
            if (data == null && oleDataObject != null)
                data = new OleConverter(oleDataObject).GetData(format, autoConvert);
            return data;
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetDataPresent3"]/*' />
        public bool GetDataPresent(Type format)
        {
            bool present = false;
            present = dataObject.GetDataPresent(format);
            if(!present && oleDataObject != null)
                present = new OleConverter(oleDataObject).GetDataPresent(format);
            return present;
        }
        
        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetDataPresent"]/*' />
        public bool GetDataPresent(string format)
        {
            bool present = false;
            present = dataObject.GetDataPresent(format);
            if(!present && oleDataObject != null)
                present = new OleConverter(oleDataObject).GetDataPresent(format);
            return present;
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetDataPresent1"]/*' />
        public bool GetDataPresent(string format, bool autoConvert)
        {
            bool present = false;
            present = dataObject.GetDataPresent(format, autoConvert);
            if(!present && oleDataObject != null)
                present = new OleConverter(oleDataObject).GetDataPresent(format, autoConvert);
            return present;
        }
        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetFormats"]/*' />
        public string[] GetFormats()
        {
            // Store formats come first, then native ones, with no duplicate removal, so a format
            // held by both appears twice.
            string[] nativeFormats = dataObject.GetFormats();
            string[] oleFormats = null;
            if(oleDataObject != null)
                oleFormats = new OleConverter(oleDataObject).GetFormats();

            // A null list counts as empty in the total.
            string[] formats = new string[0 + (nativeFormats == null ? 0 : nativeFormats.Length)
                                            + (oleFormats == null ? 0 : oleFormats.Length)];
            if (nativeFormats != null) 
                nativeFormats.CopyTo(formats, 0);
            if (oleFormats != null) 
                oleFormats.CopyTo(formats, nativeFormats.Length);
            return formats;
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetFormats1"]/*' />
        public string[] GetFormats(bool autoConvert)
        {
            // Same merge as GetFormats(), with autoConvert passed to both sides.
            string[] nativeFormats = dataObject.GetFormats(autoConvert);
            string[] oleFormats = null;

            if (oleDataObject != null)
                oleFormats = new OleConverter(oleDataObject).GetFormats(autoConvert);

            string[] formats = new string[0 + (nativeFormats == null ? 0 : nativeFormats.Length)
                                           + (oleFormats == null ? 0 : oleFormats.Length)];
            if (nativeFormats != null)
                nativeFormats.CopyTo(formats, 0);
            if (oleFormats != null)
                oleFormats.CopyTo(formats, nativeFormats.Length);

            return formats;
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.SetData3"]/*' />
        public void SetData(object data)
        {
            // Writes go only to the store; the native source is never changed.
            dataObject.SetData(data);
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.SetData1"]/*' />
        public void SetData(Type format, object data)
        {
            dataObject.SetData(format, data);
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.SetData"]/*' />
        public void SetData(string format, object data)
        {
            dataObject.SetData(format, data);
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.SetData4"]/*' />
        public void SetData(string format, object data, bool autoConvert)
        {
            dataObject.SetData(format, data, autoConvert);
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.Empty"]/*' />
        [Obsolete("", true)]
        public void Empty()
        {}

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetBinary"]/*' />
        [Obsolete("Use FIVDataObject.GetData(DataFormats.GetFormat(format).Name); instead", true)]
        public byte[] GetBinary(int format)
        {
            // Like the other members marked Obsolete with error set, any direct call fails to
            // compile, so this placeholder result is not used by compiled callers.
            return new byte[0];
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetBitmap"]/*' />
        [Obsolete("Use FIVDataObject.GetData(DataFormats.Bitmap); instead", true)]
        public Bitmap GetBitmap()
        {
            return null;
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetDataPresent"]/*' />
        [Obsolete("Use FIVDataObject.GetDataPresent(DataFormats.GetFormat(format).Name); instead", true)]
        public bool GetDataPresent(int format)
        {
            return false;
        }
        
        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.GetText"]/*' />
        [Obsolete("Use FIVDataObject.GetData(DataFormats.Text); instead", true)]
        public string GetText()
        {
            return string.Empty;
        }

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.SetData2"]/*' />
        [Obsolete("Use FIVDataObject.SetData(DataFormats.GetFormat(format).Name,buff); instead", true)]
        public void SetBinary(byte[] data, int format)
        {}

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.SetBitmap"]/*' />
        [Obsolete("Use FIVDataObject.SetData(DataFormats.Bitmap,bmp); instead", true)]
        public void SetBitmap(Bitmap bmp)
        {}

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.SetText"]/*' />
        [Obsolete("Use FIVDataObject.SetData(DataFormats.Text,text); instead", true)]
        public void SetText(string Text)
        {}

        /// <include file='doc\DataObject.uex' path='docs/doc[@for="DataObject.Files"]/*' />
        [Obsolete("Use FIVDataObject.SetData(DataFormats.FileDrop); instead", true)]
        public string[] Files
        {
            get
            {
                return new string[]{};
            }

            set
            {}
        }


        /// <summary>
        /// Reads virtual-file descriptions from the native source, trying FileGroupDescriptorW
        /// first and then the ANSI FileGroupDescriptor. The block is a four-byte count followed by
        /// fixed-size records. The count is checked against the block size before any record is
        /// read. Example: a 600-byte block with 300-byte records fits (600-4)/300 = 1 record, so a
        /// count of 2 returns null.
        /// </summary>
        public FileDescriptor[] GetFileDescriptors()
        {
            // Locally created data has no native source, so there is nothing to read.
            if (oleDataObject == null)
                return null;

            try {
                    bool unicode = true;

                    FORMATETC formatetc = new FORMATETC();

                    formatetc.cfFormat = (ushort)DataFormats.GetFormat( CFSTR_FILEDESCRIPTORW).Id;
                    formatetc.tymed =Win32.TYMED_HGLOBAL;
                    formatetc.dwAspect = Win32.DVASPECT_CONTENT;

                    STGMEDIUM stgmedium = new STGMEDIUM();

                    int result = oleDataObject.GetData(ref formatetc, ref stgmedium);

                    // Any result other than S_OK, S_FALSE included, means the wide format is
                    // missing.
                    if (result != 0) // S_OK
                    {
                        formatetc.cfFormat = (ushort)DataFormats.GetFormat( CFSTR_FILEDESCRIPTORA).Id;
                        formatetc.tymed =Win32.TYMED_HGLOBAL;
                        formatetc.dwAspect = Win32.DVASPECT_CONTENT;

                        stgmedium = new STGMEDIUM();

                        result = oleDataObject.GetData(ref formatetc, ref stgmedium);

                        if (result != 0) // S_OK
                            return null;
                        // Records and their names are read in the ANSI layout from here on.
                        unicode = false;
                    }

                    IntPtr ptr = Win32.GlobalLock(stgmedium.unionmember);

                    int size = Win32.GlobalSize(new HandleRef(null, stgmedium.unionmember));
                    int structSize = unicode ? Marshal.SizeOf(typeof(FILEDESCRIPTORNATIVEW)) : Marshal.SizeOf(typeof(FILEDESCRIPTORNATIVEA));

                    // A failed lock, or a block too small for the count, gives -1 so the check
                    // below rejects it.
                    int fileCount = (ptr != IntPtr.Zero && size >= 4) ? Marshal.ReadInt32(ptr) : -1;

                    // Dividing keeps the bound inside int range; a count above the records the
                    // block can hold is refused before any read.
                    if (fileCount < 0 || fileCount > (size - 4) / structSize)
                    {
                        Win32.GlobalUnlock(stgmedium.unionmember);
                        Win32.ReleaseStgMedium(ref stgmedium);
                        return null;
                    }

                    FileDescriptor[] fds = new FileDescriptor[fileCount];


                    for(int i = 0; i < fileCount; i++){
                        if (unicode) {
                            // Record i starts at 4 + i * record size. Each one is copied into a
                            // managed FileDescriptor, so nothing points into native memory after
                            // release.
                            FILEDESCRIPTORNATIVEW native = (FILEDESCRIPTORNATIVEW)Marshal.PtrToStructure(Win32.AdvancePtr(ptr, 4 + Marshal.SizeOf(typeof(FILEDESCRIPTORNATIVEW)) * i), typeof(FILEDESCRIPTORNATIVEW));
                            fds[i] = new FileDescriptor(ref native);
                        }
                        else {
                             FILEDESCRIPTORNATIVEA native = (FILEDESCRIPTORNATIVEA)Marshal.PtrToStructure(Win32.AdvancePtr(ptr, 4 + Marshal.SizeOf(typeof(FILEDESCRIPTORNATIVEA)) * i), typeof(FILEDESCRIPTORNATIVEA));
                            fds[i] = new FileDescriptor(ref native);
                        }
                    }

                    // Unlock comes before release, and release happens only after every record is
                    // copied.
                    Win32.GlobalUnlock(stgmedium.unionmember);
                    Win32.ReleaseStgMedium(ref stgmedium);
                    return fds;
            }
            catch {
                // Any exception, from marshalling or the native call, becomes null, the same
                // answer as having no descriptors.
                return null;
            }
        }

        /// <summary>
        /// Asks the native source for the contents of one virtual file, accepting a stream, global
        /// memory or storage. The result is a ManagedStreamForIStream, a HandleRef to the global
        /// block, or the raw storage pointer. The medium is not released here, so whoever uses the
        /// result owns it.
        /// </summary>
        public object GetFileContent(int index)
        {
            if (oleDataObject == null)
                return null;

            try {
                FORMATETC formatetc = new FORMATETC();

                formatetc.cfFormat = (ushort)DataFormats.GetFormat( CFSTR_FILECONTENTS).Id;
                formatetc.tymed = Win32.TYMED_ISTREAM | Win32.TYMED_HGLOBAL | Win32.TYMED_ISTORAGE;
                formatetc.dwAspect = Win32.DVASPECT_CONTENT;
                // lindex picks the file by its position in the list from GetFileDescriptors.
                formatetc.lindex = index;

                STGMEDIUM stgmedium = new STGMEDIUM();

                int result = oleDataObject.GetData(ref formatetc, ref stgmedium);
                if (result != 0) // != S_OK
                    return null;

                object data = null;

                // The tymed the source chose picks the wrapper; stream is tested first when more
                // than one bit is set.
                if ( (stgmedium.tymed & Win32.TYMED_ISTREAM) != 0 ) {
                    data = new ManagedStreamForIStream(stgmedium.unionmember);
                }
                else if ( (stgmedium.tymed & Win32.TYMED_HGLOBAL) != 0 ) {
                    data = new HandleRef(null, stgmedium.unionmember);
                }
                else if ( (stgmedium.tymed & Win32.TYMED_ISTORAGE) != 0 ) {
                    data = stgmedium.unionmember;
                }

                return data;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// The Windows Forms members forward to the public methods above, so both interfaces share
        /// one lookup and fallback path.
        /// </summary>
        object System.Windows.Forms.IDataObject.GetData(Type format){
            return GetData(format);
        }

        object System.Windows.Forms.IDataObject.GetData(string format){
            return GetData(format);
        }

        object System.Windows.Forms.IDataObject.GetData(string format, bool autoConvert){
            return GetData(format,autoConvert);
        }

        bool System.Windows.Forms.IDataObject.GetDataPresent(Type format){
            return GetDataPresent(format);
        }

        bool System.Windows.Forms.IDataObject.GetDataPresent(string format){
            return GetDataPresent(format);
        }

        bool System.Windows.Forms.IDataObject.GetDataPresent(string format, bool autoConvert){
            return GetDataPresent(format, autoConvert);
        }

        string[] System.Windows.Forms.IDataObject.GetFormats(){
            return GetFormats();
        }

        string[] System.Windows.Forms.IDataObject.GetFormats(bool autoConvert){
            return GetFormats(autoConvert);
        }

        void System.Windows.Forms.IDataObject.SetData(object data){
            SetData(data);
        }

        void System.Windows.Forms.IDataObject.SetData(Type format, object data){
            SetData(format, data);
        }

        void System.Windows.Forms.IDataObject.SetData(string format, object data){
            SetData(format, data);
        }

        void System.Windows.Forms.IDataObject.SetData(string format, bool autoConvert, object data){
            SetData(format, data, autoConvert);
        }

    }

    /// <summary>
    /// Turns format names into FORMATETC records for OLE enumeration, with the read position kept
    /// in current. Named formats come first with a chosen tymed, then the native source's own
    /// records are appended as the source reported them.
    /// </summary>
    internal class DataFormatEnumerator : IEnumFORMATETC {

        internal int current;
        internal ArrayList formats;
        internal System.Windows.IDataObject parent;

        /// <summary>
        /// Uses the parent's current format list, which already merges store and native names.
        /// </summary>
        internal DataFormatEnumerator(System.Windows.IDataObject parent) : this(parent, parent.GetFormats()) {}

        internal DataFormatEnumerator(System.Windows.IDataObject parent, string[] formats) {
            this.parent = null;
            this.formats = new ArrayList();
            current = 0;

            this.parent = parent;
            this.formats.Clear();

            FORMATETC formatetc;

            string strBitmapFormat = System.Windows.Forms.DataFormats.Bitmap;
            string strEnhancedMetafileFormat = System.Windows.Forms.DataFormats.EnhancedMetafile;
            string strTextFormat = System.Windows.Forms.DataFormats.Text;
            string strUnicodeTextFormat = System.Windows.Forms.DataFormats.UnicodeText;
            string strStringFormat = System.Windows.Forms.DataFormats.StringFormat;
            string strRTFFormat = System.Windows.Forms.DataFormats.StringFormat;

            if(formats != null) {
                for(int i = 0; i < formats.Length; i++) {

                    string strFormat = formats[i];

                    formatetc = new FORMATETC();
                    formatetc.cfFormat =(ushort) System.Windows.Forms.DataFormats.GetFormat(strFormat).Id;
                    formatetc.dwAspect = Win32.DVASPECT_CONTENT;
                    formatetc.ptd = IntPtr.Zero;
                    formatetc.lindex = -1;

                    // Bitmaps are offered as GDI handles and enhanced metafiles as ENHMF; every
                    // other name, text and file lists included, gets HGLOBAL.
                    if(strFormat.Equals(strBitmapFormat)) {
                        formatetc.tymed = Win32.TYMED_GDI;
                    }
                    else if(strFormat.Equals(strEnhancedMetafileFormat)) {
                        formatetc.tymed = Win32.TYMED_ENHMF;
                    }
                    else if(strFormat.Equals(strTextFormat)
                            || strFormat.Equals(strUnicodeTextFormat)
                            || strFormat.Equals(strStringFormat)
                            || strFormat.Equals(strRTFFormat)
                            || strFormat.Equals(DataFormats.Rtf)
                            || strFormat.Equals(DataFormats.CommaSeparatedValue)
                            || strFormat.Equals(DataFormats.FileDrop)
                            || strFormat.Equals(FIVDataObject.CF_DEPRECATED_FILENAME)
                            || strFormat.Equals(FIVDataObject.CF_DEPRECATED_FILENAMEW)) {
                        formatetc.tymed = Win32.TYMED_HGLOBAL;
                    }
                    else {
                        // we'll just try an HGLOBAL for anything else they
                        // put in.
                        formatetc.tymed = Win32.TYMED_HGLOBAL;
                    }
                    if (formatetc.tymed != 0)
                        this.formats.Add(formatetc);
                }
            }

            // clone any native formats;
            FIVDataObject fdo = parent as FIVDataObject;
            // The native source's records come from its own enumerator, so their tymeds are kept
            // as that source stated them.
            if(fdo != null && fdo.oleDataObject != null){
                IEnumFORMATETC clonedEnum= fdo.oleDataObject.EnumFormatEtc(Win32.DATADIR_GET);
                int[] fetched = new int[1];
                while(true) {
                    formatetc = new FORMATETC();
                    // Next returns nonzero (S_FALSE) once the native list runs out, which ends the
                    // copy.
                    if(clonedEnum.Next(1, ref formatetc, fetched) != 0)
                        break;
                    this.formats.Add(formatetc);
                }
            }
        }

        /// <internalonly/>
        public virtual int Clone(IEnumFORMATETC[] ppenum) {
            // well, all we really need this for is ole-initiated paste, which we dont support.
            FORMATETC[] f = new FORMATETC[formats.Count];
            formats.CopyTo(f,0);
            return Win32.S_OK;
        }

        /// <internalonly/>
        public virtual int Next(int celt, ref FORMATETC rgelt, int[] pceltFetched) {
            // Hands out at most one record per call, whatever celt asks for. It fills rgelt from
            // the stored entry and sets content aspect, no target device and lindex -1.
            if(current < formats.Count) {
                FORMATETC nativeFormat = (FORMATETC)(formats[current]);
                rgelt.cfFormat = nativeFormat.cfFormat;
                rgelt.tymed = nativeFormat.tymed;
                rgelt.dwAspect = Win32.DVASPECT_CONTENT;
                rgelt.ptd = IntPtr.Zero;
                rgelt.lindex = -1;

                if(pceltFetched != null)
                    pceltFetched[0] = 1;
                current++;
                return Win32.S_OK;
            }
            else {

                // we didn't consume the requisite number
                // of items.
                if(pceltFetched != null)
                    pceltFetched[0] = 0;
                // S_FALSE with a zero count tells the caller the list has run out.
                return Win32.S_FALSE;
            }
        }

        /// <internalonly/>
        public virtual int Reset() {
            current = 0;
            return Win32.S_OK;
        }

        /// <internalonly/>
        public virtual int Skip(int celt) {
            // The position may move past the end; Next then returns S_FALSE.
            current += celt;
            return Win32.S_OK;
        }
    }

    /// <summary>
    /// Answers the OLE drag loop's callbacks for a drag started from the FileView.
    /// </summary>
    internal class DropSource : IOleDropSource {

        private const int MK_LBUTTON = 0x0001;
        private const int MK_RBUTTON = 0x0002;
        private const int MK_MBUTTON = 0x0010;

        private FileView peer;

        public DropSource(FileView peer) {
            this.peer = peer;
        }

        public int OleGiveFeedback(int dwEffect) {
            // The system's default drag cursors are always used.
            return Win32.DRAGDROP_S_USEDEFAULTCURSORS;
        }

        /// <summary>
        /// Picks an action from the keys, lets the FileView change it, then maps it to an OLE code.
        /// Example: escape not pressed and grfKeyState 0 gives Drop; the right button alone held
        /// down (0x0002) gives Continue; escape gives Cancel whatever the buttons are.
        /// </summary>
        public int OleQueryContinueDrag(int fEscapePressed, int grfKeyState) {
            QueryContinueDragEventArgs e = null;
            bool escapePressed = fEscapePressed != 0;

            DragAction result = DragAction.Continue;
            if (escapePressed) {
                result = DragAction.Cancel;
            }
            else if ((grfKeyState & MK_LBUTTON) == 0 && (grfKeyState & MK_RBUTTON) == 0 && (grfKeyState & MK_MBUTTON) == 0) {
                result = DragAction.Drop;
            }
		
            e = new QueryContinueDragEventArgs(grfKeyState, escapePressed, result);
            // The handler may change e.Action, for example turning a proposed drop into a cancel.
            peer.OnQueryContinueDragInt(e);

            switch (e.Action) {
            case DragAction.Drop:
                return Win32.DRAGDROP_S_DROP;

            case DragAction.Cancel:
                return Win32.DRAGDROP_S_CANCEL;
            }
		
            // Continue, or any other action the handler sets, maps to S_OK so the drag goes on.
            return Win32.S_OK;
        }
    }

}// namespace LogicNP.FileViewControl
