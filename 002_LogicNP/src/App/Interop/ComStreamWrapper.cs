/*
 * Adapts a managed Stream to the COM-style IComStream interface so native callers can read, write,
 * seek and copy through it. A seek past the current end is not applied at once. The target is kept
 * in currentLocation, and the private Seek() applies it before the next Read, Write or Commit,
 * growing the stream with SetLength first. Clone and Revert throw an ExternalException carrying
 * E_NOTIMPL. CloseStream, also reached through Dispose, closes the wrapped stream and drops it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Interop
{
	internal class ComStreamWrapper : IComStream, IDisposable
	{
		protected Stream					baseStream;
		/// <summary>
		/// Pending position beyond the end of baseStream, or -1 when the wrapped stream's own
		/// Position is current.
		/// </summary>
		private long						currentLocation		= -1;

		protected ComStreamWrapper()
			: base()
		{}

		public ComStreamWrapper(Stream stream)
			: this()
		{
			if (stream == null)
				throw new System.ArgumentNullException ("stream");

			this.baseStream = stream;
		}

		/// <summary>
		/// Applies a deferred seek: it extends the stream if the target is past Length, moves
		/// Position there and resets the marker so this runs only once.
		/// </summary>
		private void Seek()
		{
			if (currentLocation != -1)
			{
				if (currentLocation > baseStream.Length)
					baseStream.SetLength(currentLocation);
				baseStream.Position = currentLocation;
				currentLocation = -1;
			}
		}

		public IComStream Clone()
		{
			ThrowNotSupported();
			return null;
		}

		public void Commit(int grfCommitFlags)
		{
			baseStream.Flush();
			this.Seek();
		}

		public long CopyTo(IComStream pstm, long cb, long[] pcbRead)
		{
			const int BUFFER_SIZE		= 4096; // 4K buffer
			IntPtr ptr;
			long totalBytesRead			= 0;

			// Do the unmanaged memory alloc
			ptr = Marshal.AllocHGlobal(BUFFER_SIZE);
			
			if (ptr == IntPtr.Zero)
				throw new OutOfMemoryException();

			try{
				// Example: cb = 10000 gives chunks of 4096, 4096 and 1808 bytes; a zero-byte read
				// ends the loop early.
				while (totalBytesRead < cb)
				{
					int bytesToRead = BUFFER_SIZE;
					if ((totalBytesRead + bytesToRead) > cb)
						bytesToRead = (int) (cb - totalBytesRead);

					int bytesRead = this.Read(ptr, bytesToRead);
					// don't write more than what we read, otherwise we
					// may run into an infinite loop (and the stream barfs)
					if (bytesRead == 0) break;

					totalBytesRead += bytesRead;
					if (pstm.Write(ptr, bytesRead) != bytesRead)
						throw CreateComException ("Wrote an incorrect number of bytes");
				}
			}
			finally	{
				// Free memory
				Marshal.FreeHGlobal(ptr);
			}

			// Only the first slot of pcbRead receives the total, and only when the array is not
			// empty.
			if (pcbRead != null && pcbRead.Length > 0)
				pcbRead[0] = totalBytesRead;

			return totalBytesRead;
		}
			
		protected static ExternalException CreateComException(string message)
		{
			ExternalException e = new ExternalException(message, unchecked((int)0x80004005));
			throw e;
		}

		public Stream GetBaseStream()
		{
			return baseStream;
		}

		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
		}


		protected static void ThrowNotSupported()
		{
			ExternalException e = new ExternalException("Not supported", unchecked((int) 0x80004001));
			throw e;
		}

		public int Read(IntPtr pv, int cb)
		{
			byte[] buffer = new byte[cb];
			int tmp = this.Read(buffer, cb);
			Marshal.Copy(buffer, 0, pv, cb);
			return tmp;
		}

		public int Read(byte[] pv, int cb)
		{
			Seek();
			return baseStream.Read(pv, 0, cb);
		}

		public void Revert()
		{
			ThrowNotSupported();
		}

		public long Seek(long dlibMove, int dwOrigin)
		{
			// Starting point for STREAM_SEEK_CUR: the deferred target if one exists, otherwise the
			// real position.
			long lStreamSize = currentLocation;

			if (currentLocation == -1)
				lStreamSize = baseStream.Position;
			
			long length =  baseStream.Length;
				
			switch(dwOrigin)
			{
				case 0/*STREAM_SEEK_SET*/:
					// Example: with length 10, Seek(20, 0) stores 20 and returns it without
					// touching baseStream; the next Write first extends the stream to 20.
					if (dlibMove > length)
						currentLocation = dlibMove;
					else
					{
						baseStream.Position = dlibMove;
						currentLocation = -1;
					}
					break;
				case 1/*STREAM_SEEK_CUR*/:
					if ((dlibMove + lStreamSize) > length)
						currentLocation = dlibMove + lStreamSize;
					else
					{
						baseStream.Position = lStreamSize + dlibMove;
						currentLocation = -1;
					}
					break;
				case 2/*STREAM_SEEK_END*/:
					// A positive offset from the end always lies past Length, so it is always
					// deferred.
					if (dlibMove > 0)
						currentLocation = (length + dlibMove);
					else
					{
						baseStream.Position = length + dlibMove;
						currentLocation = -1;
					}
					break;
			}
			
			// The logical position is reported, whether it is still pending or already applied.
			if (currentLocation != -1)
				return currentLocation;
			else
				return baseStream.Position;
		}

		public void SetSize(long value)
		{
			this.baseStream.SetLength(value);
		}

		public void Stat(out System.Runtime.InteropServices.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.STATSTG();
			pstatstg.type = 2; // Stream
			pstatstg.cbSize = baseStream.Length;
			pstatstg.grfLocksSupported = 2; // LOCK_EXCLUSIVE
		}

		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
		}

		public int Write(IntPtr pv, int cb)
		{
			byte[] buffer = new byte[cb];
			Marshal.Copy(pv, buffer, 0, cb);
			return this.Write(buffer, cb);
		}

		public int Write(byte[] pv, int cb)
		{
			// The pending seek must be applied first, so that the data lands at the requested
			// offset.
			this.Seek();
			baseStream.Write(pv, 0, cb);
			return cb;
		}

		internal void CloseStream()
		{
			if (baseStream != null)
			{
				// Setting the field to null turns a second close, or Dispose after CloseStream,
				// into a no-op.
				baseStream.Close();
				baseStream = null;
			}
		}

		void IDisposable.Dispose()
		{
			CloseStream();
		}
	}
}
