/*
 * Adapts a .NET Stream to a COM-style stream interface. A seek past the current end is not applied
 * at once: it is stored in pendingPosition, and the next Read, Write or Commit grows the stream to
 * that offset and moves to it. CopyTo moves data through a native buffer by calling this wrapper's
 * Read and the target's Write.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Interop
{
    internal partial class ComStreamWrapper : IComStream, IDisposable {
    private const int STGTY_STREAM = 2;
    private const int LOCK_EXCLUSIVE = 2;

    protected Stream BaseStream;
    /// <summary>
    /// Holds a deferred seek target beyond the stream's end, or -1 when none is pending.
    /// </summary>
    private long pendingPosition;
    protected ComStreamWrapper() { pendingPosition = -1L; }

    public ComStreamWrapper(Stream baseStream) {
      pendingPosition = -1L;
      if (baseStream == null) throw new ArgumentNullException(StringTable.ReadString(1463));
      this.BaseStream = baseStream;
    }

    /// <summary>
    /// With length 100 and a pending 150, the stream is first grown to 150 and then positioned
    /// there, so the next write lands at offset 150.
    /// </summary>
    private void ApplyPendingPosition() {
      if (pendingPosition != -1L) {
        if (pendingPosition > BaseStream.Length) BaseStream.SetLength(pendingPosition);
        BaseStream.Position = pendingPosition;
        pendingPosition = -1L;
      }
    }

    public void Commit(int flags) {
      BaseStream.Flush();
      ApplyPendingPosition();
    }

    public long CopyTo(IComStream target, long count, long[] written) {
    // Copies in chunks of at most 4096 bytes: a count of 10000 goes as 4096, 4096 and 1808. It
    // stops early when Read returns 0.
    int bufferSize = 4096;
    IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
    if (buffer == IntPtr.Zero) throw new OutOfMemoryException();
    long total = 0L;
    try {
      while (total < count) {
        int chunk = bufferSize;
        if (total + chunk > count) chunk = (int)(count - total);
        int read = Read(buffer, chunk); if (read == 0) break;
        // CreateExternalException throws its exception itself, so a short write ends the copy
        // there.
        if (target.Write(buffer, read) != read) throw CreateExternalException(StringTable.ReadString(1361));
        total += read;
      }
    } finally {
      Marshal.FreeHGlobal(buffer);
    }
    // The total is also given through the optional first element of written.
    if (written != null && written.Length > 0) written[0] = total;
    return total;
    }

    protected static ExternalException CreateExternalException(string message) {
      ExternalException exception = new ExternalException(message, -2147467259);
      throw exception;
    }

    public Stream GetBaseStream() {
      return BaseStream;
    }

    public void LockRegion(long offset, long count, int lockType) {}

    protected static void ThrowNotSupported() {
      ExternalException exception = new ExternalException(StringTable.ReadString(1430), -2147467263);
      throw exception;
    }

    public int Read(IntPtr destination, int count) {
      byte[] data = new byte[count];
      int read = Read(data, count); Marshal.Copy(data, 0, destination, count);
      return read;
    }
    public int Read(byte[] buffer, int count) {
      ApplyPendingPosition();
      return BaseStream.Read(buffer, 0, count);
    }

    public void Revert() {ThrowNotSupported();}

    public long Seek(long offset, int origin) {
      // A relative seek starts from the deferred target when one is pending, so consecutive seeks
      // past the end add up.
      long current = pendingPosition; if (pendingPosition == -1L) current = BaseStream.Position;
      long length = BaseStream.Length;
      switch (origin) {
        case (int)System.IO.SeekOrigin.Begin:
          if (offset > length) pendingPosition = offset;
          else {
            BaseStream.Position = offset; pendingPosition = -1L;
          }
          break;
        case (int)System.IO.SeekOrigin.Current:
          if (offset + current > length) pendingPosition = offset + current;
          else {
            BaseStream.Position = current + offset; pendingPosition = -1L;
          }
          break;
        case (int)System.IO.SeekOrigin.End:
          // From the end, a positive offset is deferred: with length 100 and offset 20, 120 is
          // stored and returned.
          if (offset > 0L) pendingPosition = length + offset;
          else {
            BaseStream.Position = length + offset;
            pendingPosition = -1L;
          }
          break;
      }
      // Callers see the logical position, including a deferred one.
      if (pendingPosition != -1L) return pendingPosition;
      return BaseStream.Position;
    }

    public void SetSize(long newSize) {BaseStream.SetLength(newSize);}

    public void Stat(out STATSTG statistics, int flags) {
      statistics = new STATSTG();
      statistics.type = STGTY_STREAM;
      statistics.cbSize = BaseStream.Length;
      // Only the type, the size and the lock flags are filled in.
      statistics.grfLocksSupported = LOCK_EXCLUSIVE;
    }
    public void UnlockRegion(long offset, long count, int lockType) {}

    public int Write(IntPtr source, int count) {
      byte[] data = new byte[count]; Marshal.Copy(source, data, 0, count);
      return Write(data, count);
    }
    public int Write(byte[] buffer, int count) {
      ApplyPendingPosition();
      BaseStream.Write(buffer, 0, count);
      return count;
    }
    /// <summary>
    /// Setting BaseStream to null makes a second Close, or Dispose after Close, do nothing.
    /// </summary>
    internal void Close() {
      if (BaseStream != null) {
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
