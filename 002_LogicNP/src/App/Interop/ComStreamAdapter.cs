/*
 * Wraps a COM stream so .NET code can use it as a Stream. The adapter holds one reference to the
 * COM object, which Close releases. Once the field is null, the Can properties report false and
 * every member that checks the field throws ObjectDisposedException. Length comes from the
 * stream's statistics, Position is read and set through Seek, and Write pins the caller's buffer
 * and passes its address straight to the COM stream.
 */
namespace App.Interop{
	using System;
	using System.Runtime.InteropServices;
	using System.IO;

	internal partial class ComStreamAdapter : Stream
	{
		#region Private members
		// The wrapped COM stream we are adapting to a .NET interface
		IComStream2	comIStream;
		#endregion


		// Constructors
		#region Constructors
		public ComStreamAdapter(IComStream2 comStream)
		{
			if(comStream==null) throw new System.ArgumentNullException(PackedStringTable.ReadPackedString(3632));
			this.comIStream = comStream;
		}

		public ComStreamAdapter(IntPtr comStream)
		{
			if(comStream==IntPtr.Zero) throw new System.ArgumentNullException(PackedStringTable.ReadPackedString(3632));
			// GetObjectForIUnknown gives a wrapper with its own reference, so the pointer's
			// reference that was passed in is released and the wrapper alone keeps the object
			// alive.
			this.comIStream = Marshal.GetObjectForIUnknown(comStream) as IComStream2;
			Marshal.Release(comStream);
		}
		#endregion

		#region Destructors
		public override void Close()
		{
			if(this.comIStream != null) Marshal.ReleaseComObject(this.comIStream);
			this.comIStream = null;
			base.Close ();
		}
		#endregion

		// Used to ensure the stream has not been closed
		private void VerifyStreamIsNotDisposed()
		{
			if(this.comIStream == null)
			{
				// ObjectDisposedException takes in the name of the exact type being disposed
				throw new System.ObjectDisposedException(this.GetType().Name);
			}
		}

		#region Stream overrides
		public override bool CanRead
		{ 
			get
			{
				return this.comIStream != null; 
			}
		}
		public override bool CanSeek
		{ 
			get
			{
				return this.comIStream != null; 
			}
		}
		public override bool CanWrite
		{ 
			get
			{
				return this.comIStream != null; 
			}
		}
		public override long Length
		{ 
			get
			{
				VerifyStreamIsNotDisposed();
				System.Runtime.InteropServices.ComTypes.STATSTG stat;
				comIStream.Stat(out stat, 1);
				return (long) stat.cbSize;
			}
		}
		public override long Position
		{ 
			get
			{
				VerifyStreamIsNotDisposed();
				// Seeking zero bytes from the current position leaves the position unchanged and
				// returns its offset.
				return Seek(0, SeekOrigin.Current);
			}
			set
			{
				VerifyStreamIsNotDisposed();
				Seek(value, SeekOrigin.Begin);
			}
		}
		public override void Flush()
		{
			VerifyStreamIsNotDisposed();
		}
		public override void SetLength(long value)
		{
			VerifyStreamIsNotDisposed();
			throw new System.NotSupportedException();
		}


		public unsafe override void Write(byte[] buffer, int offset, int count)
		{
			VerifyStreamIsNotDisposed();
			if(count <= 0) return;

			// Pin the buffer and retrieve the address of the data to write
			fixed(byte *pBuffer = &buffer[offset])
			{
				// The fixed block pins the array so the garbage collector cannot move it while COM
				// reads it; the zero third argument means the written byte count is not returned.
				comIStream.Write(new IntPtr(pBuffer), count, IntPtr.Zero);
			}
		}
		#endregion
	}
}
