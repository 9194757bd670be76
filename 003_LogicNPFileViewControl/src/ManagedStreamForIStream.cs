/*
 * Exposes a COM IStream, held as IStreamNative, as a System.IO.Stream so managed code can read,
 * write and seek it. Every member forwards to the COM stream after ThrowIfDisposed, which treats a
 * null reference as the closed state. Close releases the COM object and nulls the field; after
 * that every member except the Can* properties throws ObjectDisposedException, and those report
 * false. Reads and writes pin the managed array and pass its address, and counts and positions
 * come back through pointers to locals. Nothing is buffered here, so the position lives only in
 * the COM stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;



namespace LogicNP.FileViewControl
{
    class ManagedStreamForIStream : System.IO.Stream
    {
        #region Member Variables

        // Reference to the wrapped COM IStream.
        private IStreamNative _stream;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedStreamForIStream"/> class.
        /// </summary>
        /// <param name="stream">The <see cref="IStreamNative"/> used to store items from our 
        /// class into a COM storage.</param>
        public ManagedStreamForIStream(IStreamNative stream)
        {
            if (null == stream)
            {
                throw new ArgumentNullException("stream");
            }

            _stream = stream;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedStreamForIStream"/> class.
        /// </summary>
        /// <param name="stream">A <see cref="System.IntPtr"/> that supports IStream.</param>
        public ManagedStreamForIStream(IntPtr stream)
        {
            if (IntPtr.Zero == stream)
            {
                throw new ArgumentNullException("stream");
            }

            // GetObjectForIUnknown returns a runtime callable wrapper that holds its own
            // reference, so the reference passed in is released next; the constructor takes
            // ownership of it. If the cast fails, _stream stays null and the object behaves as
            // closed.
            _stream = Marshal.GetObjectForIUnknown(stream) as IStreamNative;
            Marshal.Release(stream);
        }
        /// <summary>
        /// Releases the hande to the current IStream
        /// </summary>
        public override void Close()
        {
            // Release the COM object.
            if (null != _stream)
            {
                Marshal.ReleaseComObject(_stream);
            }
            // Clearing the field is what makes ThrowIfDisposed and the Can* properties see the
            // stream as closed.
            _stream = null;

            // Lets the base Stream run its own close and dispose handling.
            base.Close();
        }

        /// <summary>
        /// Throws an <see cref="System.ObjectDisposedException"/> if the 
        /// stream is disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (null == _stream)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }
        #endregion

        #region System.IO.Stream overrides

        /// <summary>
        /// Reads a sequence of bytes from the current stream and advances the position 
        /// within the stream by the number of bytes read.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte 
        /// array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read 
        /// from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes 
        /// requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
        public unsafe override int Read(byte[] buffer, int offset, int count)
        {
            // The COM Read writes the byte count into this local through its address; it stays 0
            // when count is 0, because the stream is not called then.
            int iRead = 0;
            ThrowIfDisposed();

            if (null == buffer)
            {
                throw new ArgumentNullException("buffer");
            }
            if (offset < 0)
            {
                throw new ArgumentNullException("offset");
            }
            if (count < 0)
            {
                throw new ArgumentNullException("count");
            }

            // A zero count returns 0 without touching the COM stream.
            if (count > 0)
            {
                // Read directly into the caller's buffer when offset is 0;
                // otherwise read into a scratch array and copy.
                IntPtr pcbReadOfST = new IntPtr(&iRead);
                // With offset 0 the data lands straight in the caller's array, pinned by fixed for
                // the duration of the call; count may not exceed the array length, so the COM side
                // cannot write past its end.
                if (0 == offset)
                {
                    if (count > buffer.Length) //avoids overflow
                        throw new ArgumentOutOfRangeException("count");

                    fixed(byte* pByteArry = &buffer[0])
                    {
                        _stream.Read((IntPtr)pByteArry, count, pcbReadOfST);
                    }
                }
                else
                {
                    // Example: offset 10 and count 100 with 40 bytes delivered fills 40 bytes of a
                    // 100-byte scratch array, copies them to buffer[10] through buffer[49] and
                    // returns 40.
                    byte[] scratch = new byte[count];
                    fixed(byte* pByteArry = &scratch[0])
                    {
                        _stream.Read((IntPtr)pByteArry, count, pcbReadOfST);
                    }
                        
                    // Nothing is copied when the stream returned no data, as at its end.
                    if (iRead > 0)
                    {
                        Array.Copy(scratch, 0, buffer, offset, iRead);
                    }
                }
            }

            return iRead;
        }


        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current 
        /// stream supports reading.
        /// </summary>
        public override bool CanRead
        {
            // The three Can* properties only report whether a stream is still held; they do not
            // ask the COM stream what it supports.
            get { return (null != _stream); }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current 
        /// stream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get { return (null != _stream); }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream 
        /// supports writing.
        /// </summary>
        public override bool CanWrite
        {
            get { return (null != _stream); }
        }

        /// <summary>
        /// When overridden in a derived class, gets the length in bytes of the stream.
        /// </summary>
        public override Int64 Length
        {
            get
            {
                ThrowIfDisposed();

                STATSTG st;
                // STATFLAG_NONAME asks Stat not to return the stream name, so no name string is
                // allocated and freed; only cbSize is used.
                _stream.Stat(out st, (int)StatFlag.STATFLAG_NONAME);
                return (Int64)st.cbSize;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets or sets the position within the current stream.
        /// </summary>
        public override Int64 Position
        {
            get
            {
                ThrowIfDisposed();
                // Seeking zero bytes from the current position moves nothing and returns where the
                // stream stands.
                return Seek(0, SeekOrigin.Current);
            }

            set
            {
                ThrowIfDisposed();
                // The new position is measured from the start of the stream; the returned position
                // is discarded.
                Seek(value, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
        /// <returns>The new position within the current stream.</returns>
        public override unsafe Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            ThrowIfDisposed();

            // The COM Seek writes the resulting absolute position into pos through its address;
            // SeekOrigin's values match the IStream seek origins, so the cast passes them through
            // unchanged.
            Int64 pos = 0;
            IntPtr p = new IntPtr(&pos);
            _stream.Seek(offset, (int)origin, p);
            return pos;
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and 
        /// causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
            // Writes go straight to the COM stream, so there is nothing to flush; only the
            // disposal check runs.
            ThrowIfDisposed();
        }

        /// <summary>
        /// When overridden in a derived class, sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value)
        {
            ThrowIfDisposed();

            // The length cannot be changed through this wrapper, even while it is open.
            throw new NotSupportedException();
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream 
        /// and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override unsafe void Write(byte[] buffer, int offset, int count)
        {
            ThrowIfDisposed();

            // A zero or negative count writes nothing and never reaches the COM stream.
            if (count <= 0)
                return;

            // Pins the array at offset so the COM stream reads count bytes from there; IntPtr.Zero
            // for the written count means the number actually written is not reported back.
            fixed (byte* pWrite = &buffer[offset])
            {
                _stream.Write((IntPtr)pWrite, count, IntPtr.Zero);
            }
        }

        #endregion
    }
}
