/*
 * Holds a callback delegate, plain value structs and two flag enums for exchanging data with
 * native code. C# structs without an explicit layout are still sequential, so field order fixes
 * their memory layout and must not change.
 */
namespace Application
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The record is passed by reference, so changes the callback makes are visible to the caller.
    /// </summary>
    internal delegate int ItemCallback(ref ItemDetails dvi);

    internal struct ItemDetails
    {
        internal int Id;
        internal int Width;
        internal int Height;
        internal int Depth;
        internal int Flags;
    }

    /// <summary>
    /// On 64-bit, Handle sits at offset 16, after three ints and four padding bytes; on 32-bit it
    /// sits at offset 12.
    /// </summary>
    internal struct WindowBounds
    {
        internal int Left;
        internal int Top;
        internal int Right;
        internal nint Handle;
        internal nint Parent;
    }

    /// <summary>
    /// Pack = 1 removes padding, so the four channels occupy exactly four bytes in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct Rgba
    {
        internal byte Red;
        internal byte Green;
        internal byte Blue;
        internal byte Alpha;
    }

    internal struct FileDetails2
    {
        internal uint Serial;
        internal int Links;
        internal int Mode;
        internal ushort MajorVersion;
        internal ushort MinorVersion;
        internal uint Created;
        internal uint Accessed;
        internal int Level;
        internal int Depth;
        internal uint LowPart;
        internal uint HighPart;
    }

    /// <summary>
    /// Buffer is an unmanaged pointer, so reading it needs unsafe code, and the garbage collector
    /// does not track what it points to.
    /// </summary>
    internal struct PointerEntry
    {
        internal StreamSlot Id;
        internal int Index;
        internal int Count;
        internal unsafe ItemRectInfo* Buffer;
    }

    internal struct ItemRecord2
    {
        internal ComObject Owner;
        internal int Index;
        internal int Flags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct NativeHeader
    {
        internal StreamSlot Id;
        internal int Count;
        internal nint Buffer;
        internal int Offset;
        internal int Length;
        internal int Version;
        internal nint Pointer;
    }

    internal struct ContextEntry
    {
        internal NativeEnumKind Handle;
        internal int Slot;
        internal PathBuffer Context;
    }

    internal struct Metrics
    {
        internal uint Width;
        internal uint Height;
        internal int Index;
        internal uint Weight;
    }

    internal struct VersionedItem
    {
        internal FileDetails2 Details;
        internal uint Version;
    }

    internal struct NativeRecord
    {
        internal StreamSlot Key;
        internal uint Mask;
        internal nint Data;
        internal ClientRect Name;
        internal nint Context;
        internal uint Extra;
        internal nint Tag;
    }

    internal struct KeyedEntry
    {
        /// <summary>
        /// On 64-bit, Handle follows Code at offset 8, leaving six padding bytes after the two-byte
        /// Code.
        /// </summary>
        internal ushort Code;
        internal nint Handle;
        internal int Tag;
        internal int Rank;
        internal int Weight;
    }

    internal struct FileEntry
    {
        internal uint Attributes;
        internal Guid ClassId;
        internal IconSize Source;
        internal ComObject Owner;
        internal uint Reserved;
        internal FileTime Created;
        internal FileTime Accessed;
        internal FileTime Modified;
        internal uint SizeHigh;
        internal uint SizeLow;

        /// <summary>
        /// Marshals as an inline fixed buffer of 260 characters including the terminating null, so
        /// longer names are cut to 259.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string FileName;
    }

    /// <summary>
    /// Flags lets values combine with |; because None is zero, HasFlag(None) is true for every
    /// value.
    /// </summary>
    [Flags()]
    internal enum ItemFlags
    {
        Device = 0x00000040,
        None = 0x00000000,
        Normal = 0x00000080,
        Archive = 0x00000020,
        Offline = 0x00001000,
        Compressed = 0x00000800
    }

    internal struct ItemSize
    {
        public uint Width;
        public uint Height;
    }

    [Flags()]
    internal enum ViewFlags
    {
        Selected = 0x00000020,
        None = 0x00000000,
        Focused = 0x00000010,
        Hot = 0x00000400,
        Bordered = 0x00004000,
        Transparent = 0x00008000,
        Wrapped = 0x00100000,
        Disabled = 0x10000000,
        Hidden = 0x20000000,
        /// <summary>
        /// Shares Hidden's value, so a test for either name matches both, and ToString shows only
        /// one of them.
        /// </summary>
        Concealed = 0x20000000
    }
}
