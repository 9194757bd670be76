/*
 * Declares COM interfaces, enumerations and structures that let managed code call native shell
 * objects; nothing here runs logic of its own. The runtime matches each interface to a native
 * object by its Guid and calls its methods by vtable position, so the order in which methods are
 * declared is part of the contract. Structures go to native code as raw memory in field order, so
 * their fields must not be reordered. PreserveSig is used throughout, so native result codes come
 * back to the caller instead of being raised as exceptions, and every caller must check them.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Interop
{
    #region Interfaces

    /// <summary>
    /// The interface derives only from IUnknown, so the runtime supplies the first three slots and
    /// the declared methods fill the next ones in order. ReadBlock is slot 3 and CommitHandle is
    /// slot 20. Inserting or removing a member would send every later call to the wrong native
    /// method.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214EE-0000-0000-C000-000000000046")]
    internal interface IHandleCollection
    {
        /// <summary>
        /// A negative return is a failure code that is returned, not thrown. The buffer must point
        /// to at least size bytes of memory that the caller owns.
        /// </summary>
        [PreserveSig]
        int ReadBlock(IntPtr buffer, int size, IntPtr data, uint flags);
        [PreserveSig]
        int ReleaseHandle(IntPtr handle);
        [PreserveSig]
        int CloseHandle(IntPtr handle);
        [PreserveSig]
        int SetHandleState(IntPtr state, int value);
        [PreserveSig]
        int GetHandleState(IntPtr state);
        [PreserveSig]
        int SetHandleName(IntPtr name, int size);
        [PreserveSig]
        int GetHandleName(IntPtr name);
        [PreserveSig]
        int SetHandleFlags(IntPtr handleFlags, int size);
        [PreserveSig]
        int GetHandleFlags(IntPtr handleFlags);
        [PreserveSig]
        int ResetHandle(IntPtr handle);
        [PreserveSig]
        int SetPriority(short priority);
        [PreserveSig]
        int GetPriority(IntPtr priority);
        [PreserveSig]
        int SetCapacity(int capacity);
        [PreserveSig]
        int CopyHandle(IntPtr source, int index, IntPtr target);
        [PreserveSig]
        int DuplicateHandle(IntPtr source, int index);
        [PreserveSig]
        int LockRegion(IntPtr region, uint lockFlags);
        [PreserveSig]
        int UnlockRegion(IntPtr context, uint flags);
        [PreserveSig]
        int CommitHandle(IntPtr buffer);
    }

    [ComImport]
    [Guid("000214EA-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IClassIdentity
    {
        /// <summary>
        /// The Guid is only meaningful after the returned code has been checked and found not
        /// negative.
        /// </summary>
        [PreserveSig]
        int GetIdentity(out Guid identity);
        [PreserveSig]
        int GetOwner(IntPtr handle);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4657278B-411B-11d2-839A-00C04FD918D0")]
    internal interface IBufferQueue
    {
        /// <summary>
        /// The point is passed by reference, so the callee may change the caller's copy during the
        /// call.
        /// </summary>
        [PreserveSig]
        int DragEnter(IntPtr window, IComDataObject dataObject, ref DragPoint point, int effect);
        [PreserveSig]
        int DragLeave();
        [PreserveSig]
        int DragOver(ref DragPoint point, int effect);
        [PreserveSig]
        int Drop(IComDataObject dataObject, ref DragPoint point, int effect);
        [PreserveSig]
        int Show(int value);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000122-0000-0000-C000-000000000046")]
    internal interface IFormatReader
    {
        /// <summary>
        /// The callee both reads and writes through the effect pointer, so it must point to a
        /// valid, writable uint for the whole call.
        /// </summary>
        [PreserveSig]
        unsafe int ReadSection(IntPtr data, uint keyState, DragPoint point, uint* effect);
        [PreserveSig]
        unsafe int WriteSection(uint keyState, DragPoint point, uint* effect);
        [PreserveSig]
        int Flush();
        [PreserveSig]
        unsafe int ReadAll(IntPtr data, uint keyState, DragPoint point, uint* effect);
    }

    /// <summary>
    /// Seventeen methods fill slots 3 through 19. Only SetFormat takes arguments, and it receives
    /// ConnectionInfo by value.
    /// </summary>
    [ComImport]
    [Guid("11a66efa-382e-451a-9234-1e0e12ef3085")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStateMachine
    {
        [PreserveSig]
        int SetFormat(ConnectionInfo info, int flags);
        [PreserveSig]
        int Begin();
        [PreserveSig]
        int End();
        [PreserveSig]
        int Pause();
        [PreserveSig]
        int Resume();
        [PreserveSig]
        int Stop();
        [PreserveSig]
        int Seek();
        [PreserveSig]
        int Rewind();
        [PreserveSig]
        int Tick();
        [PreserveSig]
        int Advance();
        [PreserveSig]
        int Peek();
        [PreserveSig]
        int Suspend();
        [PreserveSig]
        int Step();
        [PreserveSig]
        int Reverse();
        [PreserveSig]
        int Wait();
        [PreserveSig]
        int Cancel();
        [PreserveSig]
        int Finish();
    }

    /// <summary>
    /// These methods are declared void, so no result code reaches the caller and no failure becomes
    /// an exception. Outputs come back only through the int pointers. The 29 methods occupy slots 3
    /// through 31. The declared Release is its own slot here, separate from the IUnknown release
    /// that the runtime handles.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("46EB5926-582E-4017-9FDF-E8998DAA0950")]
    internal interface IRenderTarget
    {
        [PreserveSig]
        unsafe void QueryRange(IntPtr start, IntPtr end, int* result);
        [PreserveSig]
        unsafe void SetRange(int index, IntPtr range, int* result);
        [PreserveSig]
        void SetSize(int width, int count);
        [PreserveSig]
        void MoveRegion(int index, IntPtr start, IntPtr end);
        [PreserveSig]
        unsafe void GetRange(IntPtr start, int length, int* result);
        [PreserveSig]
        void Detach(IntPtr target);
        [PreserveSig]
        void Release(int index);
        [PreserveSig]
        void Attach(int index, uint mask, IntPtr target);
        [PreserveSig]
        void Bind(int index, IntPtr source);
        [PreserveSig]
        void Copy(int count, IntPtr source, int offset, uint flags);
        [PreserveSig]
        void BlitRegion(int mode, IntPtr source, int x, int y, int width, IntPtr left, IntPtr right);
        [PreserveSig]
        void Swap(IntPtr left, IntPtr right);
        [PreserveSig]
        void Fill(int index, IntPtr brush);
        [PreserveSig]
        unsafe void Compare(int* first, int* second);
        [PreserveSig]
        void Exchange(int first, int second);
        [PreserveSig]
        unsafe void Measure(int* result);
        [PreserveSig]
        void Enable(uint flags);
        [PreserveSig]
        unsafe void Query(int key, int* value);
        [PreserveSig]
        unsafe void Sample(int* value);
        [PreserveSig]
        void Interpolate(int mode, int x, int y);
        [PreserveSig]
        void Clear();
        [PreserveSig]
        void Draw(IntPtr surface, int x, int y);
        [PreserveSig]
        void Flush(IntPtr surface);
        [PreserveSig]
        void Update(int x, int y);
        [PreserveSig]
        void Transform(IntPtr source, int length, int x, int y);
        [PreserveSig]
        void Apply(int value);
        [PreserveSig]
        void Combine(IntPtr point, IntPtr other, IntPtr left, IntPtr right);
        [PreserveSig]
        void Reset(int index, IntPtr value);
        [PreserveSig]
        unsafe void Sort(int count, int* items);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F4-0000-0000-C000-000000000046")]
    internal interface IRegionLookup
    {
        [PreserveSig]
        int Lookup(IntPtr menu, int index, int first, int last, uint flags);
        [PreserveSig]
        int Remove(IntPtr handle);
        /// <summary>
        /// name and length together describe one buffer that the caller owns, so length must not
        /// exceed what was allocated for it.
        /// </summary>
        [PreserveSig]
        int Insert(IntPtr command, int flags, IntPtr reserved, IntPtr name, int length);
        [PreserveSig]
        int Search(int message, IntPtr parameter, IntPtr cookie);
    }

    #endregion

    #region Structures

    /// <summary>
    /// Header is embedded inline rather than held by pointer, so its full size sits between Handle
    /// and Cookie and sets Cookie's offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct ResultRecord
    {
        internal IntPtr Handle;
        internal ItemDescriptor Header;
        internal IntPtr Cookie;
    }

    /// <summary>
    /// Members combine bitwise: Readonly | Hidden is 0x0060. Zero has no name and means that no
    /// flag is set. The order of declaration does not affect the values.
    /// </summary>
    [Flags]
    internal enum AccessFlags : int
    {
        Readonly = 0x0020,
        Hidden = 0x0040,
        SystemOwned = 0x0080,
        Compressed = 0x0800,
        Temporary = 0x2000,
        Sparse = 0x1000,
    }

    /// <summary>
    /// This is not a flags enum. Closed (3) has the same bits as Active (1) and Pending (2)
    /// combined, so states must be compared for equality, not tested with bit masks.
    /// </summary>
    internal enum ItemState
    {
        Idle = 0x0000,
        Active = 0x0001,
        Pending = 0x0002,
        Closed = 0x0003,
    }

    /// <summary>
    /// Without a StructLayout attribute, a C# struct still marshals sequentially. On 64-bit, Handle
    /// takes 8 bytes and Value takes 4, and the struct is padded to 16 bytes. On 32-bit, the struct
    /// is 8 bytes.
    /// </summary>
    internal struct HandlePair
    {
        internal IntPtr Handle;
        internal int Value;
    }

    internal struct ViewportRecord
    {
        /// <summary>
        /// After the 2-byte cfFormat, padding aligns ptd to pointer size, placing it at offset 8 on
        /// 64-bit and offset 4 on 32-bit.
        /// </summary>
        internal ushort cfFormat;
        internal IntPtr ptd;
        internal int dwAspect;
        internal int lindex;
        internal int tymed;
    }

    internal struct FrameDescriptor
    {
        /// <summary>
        /// Source and Target are embedded by value, so the size of this struct grows with the size
        /// of RegionBounds.
        /// </summary>
        internal ColorFormat Format;
        internal int Id;
        internal RegionBounds Source;
        internal RegionBounds Target;
        internal int X;
        internal int Y;
    }

    internal struct ControlBlock
    {
        internal int Flags;
        /// <summary>
        /// Info is embedded inline, so its size determines the offset of every pointer field after
        /// it.
        /// </summary>
        internal ControlInfo Info;
        internal IntPtr Context;
        internal IntPtr Parent;
        internal IntPtr Owner;
        internal IntPtr Buffer;
        internal int Length;
        internal int Offset;
        internal IntPtr Token;
    }

    internal struct PointerRecord
    {
        /// <summary>
        /// Reference is embedded by value at offset 0. Index follows it, and Cursor is then aligned
        /// to pointer size.
        /// </summary>
        internal DragPoint Reference;
        internal int Index;
        internal IntPtr Cursor;
    }

    #endregion

}
