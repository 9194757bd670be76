/*
 * Declares managed views of native COM interfaces, plus the plain structs and enums passed to
 * them, so calls can cross into unmanaged code without hand-written marshaling. Each ComImport
 * interface is bound by its GUID and called through the object's vtable, so its methods must stay
 * in declared order. Adding, removing or reordering one shifts every later slot. Methods marked
 * PreserveSig hand the raw HRESULT back as an int for the caller to test, while unmarked ones
 * raise an exception on failure. The structs use C#'s default sequential layout, and their nint
 * fields make their sizes differ between 32-bit and 64-bit processes.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;

namespace App {
    /// <summary>
    /// Slot order here is the native vtable order after the three IUnknown slots. Every method
    /// returns its HRESULT as an int, so callers must check for negative values themselves.
    /// </summary>
    [ComImport]
    [GuidAttribute("000214E2-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface INativeSession {
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int GetHandle(out nint handle);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetVisible(bool visible);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetPosition(
                    nint window, 
                    nint position);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetBounds(
                    nint window, 
                    nint bounds, 
                    nint clip);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Attach(
            nint window);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetTitle(
            string title);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetEnabled(bool enabled);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetStyle(nint value, short flags);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetFlags(
            nint value, 
            uint flags);
        /// <summary>
        /// item is passed by ref: the caller's value goes in, and whatever the native side writes
        /// comes back in the same variable.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int QueryItem(
            uint id, 
            ref nint item);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int QueryFormat(
            uint format, 
            ref nint handle);
        /// <summary>
        /// result is written back through the ref parameter, separately from the HRESULT the method
        /// returns.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Render(
            uint format,
            uint message,
            nint wParam,
            nint lParam,
            ref int result);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Release(
            nint item);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Detach(
            nint item);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Invoke(
            nint target, 
            int index, 
            uint flags);
    }
    /// <summary>
    /// With no StructLayout attribute the fields stay in declared order with natural alignment. On
    /// 64-bit the five uints fill 20 bytes, StartAddress is padded to offset 24, Stride lands at 64
    /// and Cookie at 72, for 80 bytes in total. On 32-bit the same struct is 48 bytes.
    /// </summary>
    struct NativeMetrics {
        public uint Version;
        public uint Size;
        public uint Length;
        public uint Offset;
        public uint Flags;
        public nint StartAddress;
        public nint EndAddress;
        public nint Handle;
        public nint Context;
        public nint State;
        public uint Stride;
        public nint Cookie;
    }
    /// <summary>
    /// The values are sparse: there is no 4, and 255, 4096 and 8192 jump ahead. A cast from an int
    /// outside this list still produces a RenderMode that matches no named member.
    /// </summary>
    enum RenderMode {
        Option0 = 0,
        Option1 = 1,
        Option2 = 2,
        Option3 = 3,
        Option5 = 5,
        Option6 = 6,
        Option255 = 255,
        Option4096 = 4096,
        Option8192 = 8192,
    }
    /// <summary>
    /// Only Read and Write are PreserveSig. The remaining methods turn a failing HRESULT into an
    /// exception, and their nint arguments carry raw pointers rather than managed out parameters.
    /// </summary>
    [ComImport]
    [GuidAttribute("0000000c-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IStreamAccess {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Read(nint buffer, int count, nint bytesRead);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Write(nint buffer, int count, nint bytesWritten);
        void Seek(long offset, int origin, nint newPosition);
        void SetSize(long size);
        void CopyTo(IStreamAccess target, long count, nint bytesRead, nint bytesWritten);
        void Commit(int flags);
        void Revert();
        void LockRegion(long offset, long count, int lockType);
        void UnlockRegion(long offset, long count, int lockType);
        void Stat(out STATSTG stat, int flags);
        void Clone(out IStreamAccess clone);
    }
    /// <summary>
    /// All three methods return HRESULTs as ints, so a failed Draw, Present or Copy raises nothing
    /// on the managed side.
    /// </summary>
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("000214E4-0000-0000-C000-000000000046")]
    interface INativeSurface {
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Draw(
            nint context, 
            int x, 
            int y, 
            int index, 
            uint flags);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Present(nint context);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Copy(
            nint source, 
            int code,
            nint first, 
            nint second, 
            int count);
    }
    /// <summary>
    /// Because Info is a NativeBuffer fixed at 264 bytes, this struct is 272 bytes: Index and Count
    /// take 8, and Info follows at offset 8.
    /// </summary>
    struct SizedEntry {
        public int Index;
        public int Count;
        public NativeBuffer Info;
    }
    struct NativePointPair {
        public nint First;
        public nint Second;
    }
    /// <summary>
    /// CharSet Unicode makes Path marshal as an inline buffer of 260 UTF-16 characters (520 bytes),
    /// and a longer string is truncated on the way out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    struct NativeFileInfo {
        public uint Attributes;
        public System.Guid ClassId;
        public NativeSize Dimensions;
        public BlockDescriptor CreationTime;
        public uint Reserved;
        public FileTime AccessTime;
        public FileTime WriteTime;
        public FileTime ChangeTime;
        /// <summary>
        /// The file size is split across two fields, and the full value is ((ulong)SizeHigh
        /// &lt;&lt; 32) | SizeLow. For example, SizeHigh 1 with SizeLow 0 means 4294967296 bytes.
        /// </summary>
        public uint SizeLow;
        public uint SizeHigh;
        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst=260)]
        public string Path;
    }
    /// <summary>
    /// PreserveSig passes these native return values straight through, so Alloc and Realloc hand
    /// back raw pointers. Memory obtained from them is released with Free on the same allocator.
    /// </summary>
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("00000002-0000-0000-C000-000000000046")]
    interface IAllocator {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        nint Alloc(int size);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        nint Realloc(nint pointer, int size);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void Free(nint pointer);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSize(nint pointer);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DidAlloc(nint pointer);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void HeapMinimize();
    }
    /// <summary>
    /// Size=264 reserves 264 bytes for the struct, even though the two named fields occupy at most
    /// 16. Any copy to or from unmanaged memory therefore moves the trailing unnamed bytes as well.
    /// </summary>
    [StructLayoutAttribute(LayoutKind.Sequential, Size=264)]
    struct NativeBuffer {
        public int Code;
        public nint Data;
    }
    /// <summary>
    /// EnumFormatEtc is the one method here without PreserveSig: a failing HRESULT becomes an
    /// exception, and the returned interface pointer is wrapped as a managed object. Its direction
    /// argument goes across as an unsigned 32-bit value.
    /// </summary>
    [ComImport]
    [GuidAttribute("0000010e-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IDataTransfer {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetData(ref ColumnInfo formatIn, ref NativeStgMedium medium);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetDataHere(ref ColumnInfo format, ref NativeStgMedium medium);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int QueryGetData(ref ColumnInfo format);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetCanonicalFormatEtc(ref ColumnInfo formatIn, ref ColumnInfo formatOut);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetData(ref ColumnInfo format, ref NativeStgMedium medium, bool release);
        [return: MarshalAsAttribute(UnmanagedType.Interface)]
        INativeUnknown EnumFormatEtc([In] [MarshalAsAttribute(UnmanagedType.U4)] int direction);
        /// <summary>
        /// connection is a pure out value and is the handle later passed to DUnadvise.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DAdvise(ref ColumnInfo format, uint advise, nint sink, out uint connection);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DUnadvise(uint connection);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int EnumDAdvise(ref nint enumerator);
    }
    struct NativeSize {
        public int Width;
        public int Height;
    }
    struct NativeRange {
        public NativeBox Origin;
        public NativeExtent Extent;
    }
    struct NativePoint {
        public int X;
        public int Y;
    }
    /// <summary>
    /// On 64-bit this is 24 bytes: two 8-byte pointers, the int, then 4 bytes of padding. On 32-bit
    /// it is 12 bytes.
    /// </summary>
    struct NativeBox {
        public nint Start;
        public nint End;
        public int Kind;
    }
    /// <summary>
    /// Next is declared unsafe and takes a raw pointer array, so callers need an unsafe context and
    /// a buffer with room for at least count entries. Skip, Reset and Clone lack PreserveSig and
    /// throw on failure.
    /// </summary>
    [ComImport]
    [GuidAttribute("000214F2-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IStorageCursor {
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        unsafe int Next(
            [InAttribute()] uint count, 
            nint* items,
            [InAttribute()] nint fetched);
        void Skip([InAttribute()] uint count);
        void Reset();
        void Clone(out IStorageCursor clone);
    }
    struct NativeStorageEntry {
        public NativeBox Range;
        public uint Mode;
        public nint Handle;
        public ItemBounds Attributes;
        public nint Token;
        public uint Flags;
        public nint Cookie;
    }
    /// <summary>
    /// These are the same fields as NativeFileInfo, but no CharSet is given, so ByValTStr uses the
    /// default ANSI char set. Path therefore becomes 260 single-byte characters, and the two
    /// structs differ in size and string encoding.
    /// </summary>
    struct NativeFileDetails {
        public uint Attributes;
        public System.Guid ClassId;
        public NativeSize Dimensions;
        public BlockDescriptor CreationTime;
        public uint Reserved;
        public FileTime AccessTime;
        public FileTime WriteTime;
        public FileTime ChangeTime;
        public uint SizeLow;
        public uint SizeHigh;
        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst=260)]
        public string Path;
    }
    /// <summary>
    /// Every method returns an HRESULT as an int, and GetOutput writes its result back through the
    /// ref output parameter.
    /// </summary>
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    interface INativeBitmapFilter {
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Initialize(
            nint source, 
            nint target, 
            nint context,
            nint options);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Dispose(nint context);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int GetOutput(int index, ref nint output);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetInput(int index, nint input);
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Process(
            nint input, 
            int count, 
            nint output);
    }
    /// <summary>
    /// Members are single bits meant to be combined with |. Flag536870912Alias shares its value
    /// with Flag536870912, so ToString on that bit may print either name, and the enum holds eight
    /// distinct bits besides None.
    /// </summary>
    [FlagsAttribute()]
    enum AccessFlags {
        None = 0,
        Flag32 = 32,
        Flag16 = 16,
        Flag1024 = 1024,
        Flag16384 = 16384,
        Flag32768 = 32768,
        Flag1048576 = 1048576,
        Flag536870912 = 536870912,
        Flag268435456 = 268435456,
        Flag536870912Alias = 536870912,
    }
    /// <summary>
    /// Five ints with no padding make this 20 bytes on every platform.
    /// </summary>
    struct NativeCounters {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
        public int Extra;
    }
}
