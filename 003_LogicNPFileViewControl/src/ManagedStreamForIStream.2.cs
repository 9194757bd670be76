/*
 * Presents a native IStreamNative as a System.IO.Stream so shell data can be read, written and
 * positioned with ordinary .NET code. Every member goes through the one wrapped reference, which
 * Close releases and clears. After that, members that check it throw ObjectDisposedException and
 * the Can properties report false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace LogicNP.FileViewControl
{
				#region ManagedStreamForIStream Class

	internal class ManagedStreamForIStream : Stream
	{
		#region Private Members
		private IStreamNative	_stream;
		#endregion

		#region Constructor and Destructor
		public ManagedStreamForIStream(IStreamNative stream)
		{
			if(stream == null)
				throw new ArgumentNullException("stream");
			_stream = stream;
		}

		// This constructor is used by marshalling from unmanaged to managed signatures
		public ManagedStreamForIStream(IntPtr stream)
		{
			if(stream == IntPtr.Zero)
				throw new ArgumentNullException("stream");

			// The runtime wrapper takes its own reference to the interface, and the following
			// Release drops the one handed in, so this object ends up owning the stream.
			_stream =
		Marshal.GetObjectForIUnknown(stream) as IStreamNative;
			Marshal.Release(stream);
		}

		public override void Close()
		{
			if(_stream != null)
				Marshal.ReleaseComObject(_stream);
			_stream = null;
			base.Close();
		}

		private void ThrowIfDisposed()
		{
			if(_stream == null)
				throw new ObjectDisposedException(this.GetType().Name);
		}

		#endregion

		#region Overridden functions

		public override unsafe int Read(byte[] buffer, int offset, int count)
		{
			ThrowIfDisposed();

			if(buffer == null)
				throw new ArgumentNullException("buffer");

			if(offset < 0)
				throw new ArgumentNullException("offset");

			if(count < 0)
				throw new ArgumentNullException("count");

			int	readByteCount = 0;
			if(count > 0)
			{
				// The native call writes the number of bytes read straight into readByteCount on
				// the stack through this pointer.
				IntPtr pcbRead = new IntPtr(&readByteCount);

				if(offset == 0)
				{
					if(count > buffer.Length)
						throw new ArgumentOutOfRangeException("count");

					unsafe
					{
						fixed(byte* lpBuf = &buffer[0])
						{
							_stream.Read(new IntPtr(lpBuf), count, pcbRead);
						}
					}
				}
				else
				{
					// With a nonzero offset the data is read into a scratch array, and only the
					// bytes actually read are copied into buffer at offset.
					byte[] tempBuffer = new byte[count];

					unsafe
					{
						fixed(byte* lpBuf = &tempBuffer[0])
						{
							_stream.Read(new IntPtr(lpBuf), count, pcbRead);
						}
					}
					if(readByteCount > 0)
						Array.Copy(tempBuffer, 0, buffer, offset, readByteCount);

				}
			}
			return readByteCount;
		}

		public override bool CanRead
		{
			get{return _stream != null;}
		}

		public override bool CanSeek
		{
			get{return _stream != null;}
		}

		public override bool CanWrite
		{
			get{return _stream != null;}
		}

		public override long Length
		{
			get
			{
				ThrowIfDisposed();
				STATSTG stat;
				_stream.Stat(out stat, 1);
				return stat.cbSize;
			}
		}

		public override long Position
		{
			get
			{
				ThrowIfDisposed();
				// Seeking by zero from the current point moves nothing and returns where the
				// stream now stands.
				return Seek(0, SeekOrigin.Current);
			}

			set
			{
				ThrowIfDisposed();
				Seek(value, SeekOrigin.Begin);
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			ThrowIfDisposed();
			long position=0;
			unsafe
			{
			IntPtr pNewPosition = new IntPtr(&position);
			// The SeekOrigin value is passed by its numeric value as the native origin.
			_stream.Seek(offset, (int)origin, pNewPosition);
			}
			return position;
		}

		public override void Flush()
		{
			ThrowIfDisposed();
		}

		public override void SetLength(long value)
		{
			ThrowIfDisposed();
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			ThrowIfDisposed();
			if(count <= 0)
				return;
			unsafe
			{
			fixed(byte* lpBuf = &buffer[offset])
			{
			// No pointer is given for the written count, so how many bytes the stream accepted is
			// not reported.
			_stream.Write(new IntPtr(lpBuf), count, IntPtr.Zero);
			}
			}
		}

		#endregion
	}

			#endregion
}
