// The reading and seeking half of ComStreamAdapter: the Stream overrides that the other part leaves
// to it, over the same COM stream.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Interop
{
	internal partial class ComStreamAdapter
	{
		public unsafe override int Read(byte[] buffer, int offset, int count)
		{
			VerifyStreamIsNotDisposed();
			int read = 0;
			fixed (byte* pBuffer = &buffer[offset])
			{
				comIStream.Read(new IntPtr(pBuffer), count, new IntPtr(&read));
			}
			return read;
		}

		public unsafe override long Seek(long offset, SeekOrigin origin)
		{
			VerifyStreamIsNotDisposed();
			long position = 0;
			comIStream.Seek(offset, (int)origin, new IntPtr(&position));
			return position;
		}
	}
}
