/*
 * Adapts a managed Stream to IComStream, turning pointer-based reads and writes into byte-array
 * calls on the wrapped stream. A seek that lands past the current end is held in
 * pendingSeekPosition, and the next Read, Write or Commit applies it, growing the stream with
 * SetLength first. Clone and Revert throw a not-supported ExternalException, and Close or Dispose
 * closes the wrapped stream and drops the reference.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace App
{
    internal class ComStream : IComStream, IDisposable
    {
        protected Stream BaseStream;
        /// <summary>
        /// Target of a deferred seek beyond the stream end, or -1 when none is pending; Seek sets
        /// it and ApplyPendingSeek clears it.
        /// </summary>
        long pendingSeekPosition;
        protected ComStream()
        {
            pendingSeekPosition = -1;
        }
        public ComStream(Stream BaseStream)
        {
            pendingSeekPosition = -1;
            this.BaseStream = BaseStream;
        }
        public IComStream Clone()
        {
            ThrowNotSupported();
            return null;
        }
        public void Commit(int commitFlags)
        {
            BaseStream.Flush();
            // Applying the pending seek here makes a seek past the end grow the stream on commit
            // even if nothing was written.
            ApplyPendingSeek();
        }
        public long CopyTo(IComStream target, long byteCount, long[] bytesCopied)
        {
            // Copies through one 4096-byte unmanaged buffer, each chunk capped at the bytes still
            // wanted: for byteCount 10000 the reads ask for 4096, 4096 and 1808. A zero-byte read
            // ends the copy early, and a short write on the target raises a COM error.
            const int bufferSize = 4096;

            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            if (buffer == IntPtr.Zero)
                throw new System.OutOfMemoryException();

            long copied = 0;
            try
            {
                while (copied < byteCount)
                {
                    int chunk = bufferSize;
                    if (copied + chunk > byteCount)
                        chunk = (int)(byteCount - copied);

                    int read = Read(buffer, chunk);
                    if (read == 0) break;

                    if (target.Write(buffer, read) != read)
                    {
                        ThrowComError(StringTable.ReadPackedString(1267));
                    }

                    copied += read;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            // bytesCopied is optional; only its first element receives the total.
            if (bytesCopied != null && bytesCopied.Length > 0)
                bytesCopied[0] = copied;

            return copied;
        }
        protected static void ThrowComError(string message)
        {
            ExternalException exception = new ExternalException(message, -2147467259);
            throw exception;
        }
        void ApplyPendingSeek()
        {
            // If a seek happened before the write, do it now

            if (pendingSeekPosition != -1)
            {
                // With length 100 and pending 150, SetLength(150) runs before Position is set to
                // 150, so the gap exists before the write.
                if (pendingSeekPosition > BaseStream.Length)
                    BaseStream.SetLength(pendingSeekPosition);
                BaseStream.Position = pendingSeekPosition;
                pendingSeekPosition = -1;
            }
        }
        public void LockRegion(
            long offset,
            long byteCount,
            int lockType)
        {
        }
        protected static void ThrowNotSupported()
        {
            ExternalException exception = new ExternalException(StringTable.ReadPackedString(1334), -2147467263);
            throw exception;
        }
        public int Read(IntPtr buffer, int count)
        {
            byte[] managed = new byte[count];
            int read = Read(managed, count);
            Marshal.Copy(managed, 0, buffer, count);
            return read;
        }
        public int Read(byte[] buffer, int count)
        {
            ApplyPendingSeek();
            return BaseStream.Read(buffer, 0, count);
        }
        public void Revert()
        {
            ThrowNotSupported();
        }
        public long Seek(long offset, int origin)
        {
            // Relative seeks start from the pending position when there is one, so seeks past the
            // end accumulate: pending 150 followed by Seek(10, 1) gives 160.
            long position = pendingSeekPosition;
            if (pendingSeekPosition == -1)
                position = BaseStream.Position;
            long length = BaseStream.Length;

            switch (origin)
            {
                // Origin 0 is absolute, 1 relative to the current position, 2 relative to the end;
                // any other origin moves nothing and just reports the position.
                case 0:
                    if (offset > length)
                        pendingSeekPosition = offset;
                    else
                    {
                        BaseStream.Position = offset;
                        pendingSeekPosition = -1;
                    }
                    break;
                case 1:
                    if (offset + position > length)
                        pendingSeekPosition = offset + position;
                    else
                    {
                        BaseStream.Position = position + offset;
                        pendingSeekPosition = -1;
                    }
                    break;
                case 2:
                    // From the end, a positive offset always lies beyond the stream and is
                    // deferred; zero or negative offsets are applied at once.
                    if (offset > 0)
                        pendingSeekPosition = length + offset;
                    else
                    {
                        BaseStream.Position = length + offset;
                        pendingSeekPosition = -1;
                    }
                    break;
            }
            if (pendingSeekPosition != -1)
                return pendingSeekPosition;
            return BaseStream.Position;
        }
        public void SetSize(long newSize)
        {
            BaseStream.SetLength(newSize);
        }
        /// <summary>
        /// statFlag is ignored; only the type, current length and lock type are filled in.
        /// </summary>
        public void Stat(out STATSTG statistics, int statFlag)
        {
            statistics = new STATSTG();
            statistics.type = 2;    // STGTY_STREAM
            statistics.cbSize = BaseStream.Length;
            statistics.grfLocksSupported = 2;    // LOCK_EXCLUSIVE
        }
        public void UnlockRegion(
            long offset,
            long byteCount,
            int lockType)
        {
        }
        public int Write(IntPtr buffer, int count)
        {
            byte[] managed = new byte[count];

            Marshal.Copy(buffer, managed, 0, count);
            return Write(managed, count);
        }
        public int Write(byte[] buffer, int count)
        {
            ApplyPendingSeek();
            BaseStream.Write(buffer, 0, count);
            // Reports the full count, since Stream.Write either writes every byte or throws.
            return count;
        }
        internal void Close()
        {
            // Clearing BaseStream makes a second Close or Dispose do nothing; other members must
            // not be called afterwards, as they dereference it.
            if (BaseStream != null)
            {
                BaseStream.Close();
                BaseStream = null;
            }
        }
        void IDisposable.Dispose()
        {
            Close();
        }
    }
}
