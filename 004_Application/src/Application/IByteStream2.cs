/*
 * Lets managed code read, write, size and position a native COM stream (the interface named in the
 * comment below) by declaring its contract.
 */
namespace Application
{
    using System;
    using System.Runtime.InteropServices;

    // IStream
    [ComImport, Guid("0000000C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IByteStream2
    {
        /// <summary>
        /// Read and Write return their HRESULT as the int result; the other members lack
        /// PreserveSig and throw on a failing HRESULT.
        /// </summary>
        [PreserveSig]
        int Read(nint buffer, int count, nint read);

        [PreserveSig]
        int Write(nint buffer, int count, nint written);

        void Seek(long offset, int origin, nint newPosition);

        void SetSize(long size);

        void CopyTo(IByteStream2 target, long count, nint read, nint written);

        void Commit(int flags);

        void Revert();

        void LockRegion(long offset, long count, int lockType);

        void UnlockRegion(long offset, long count, int lockType);

        void Stat(out System.Runtime.InteropServices.STATSTG stat, int flags);

        void Clone(out IByteStream clone);
    }
}
