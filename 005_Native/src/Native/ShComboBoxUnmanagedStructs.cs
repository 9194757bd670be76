/*
 * Declares managed copies of native structures, flag sets and COM interfaces for shell interop;
 * none of it runs code itself. The structs hold only fields, so their order and types fix the
 * memory layout that native code reads and writes. Each interface binds to a COM object by its
 * GUID, with its methods matched to native functions by declaration order. Warning 649, about
 * fields never assigned in managed code, is turned off for the whole file.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using LogicNP.ShComboBoxControl;
#pragma warning disable 649
namespace Native
{
	//Structures
	internal struct ColumnInfo
	{
		public Int32 Id;
		public Int32 Format;
		public Int32 Width;
		public Int32 Alignment;
		public Int32 Sort;
	}

	/// <summary>
	/// Same field order as ShellBrowseInfo, except that Title is an Int32 rather than an IntPtr and
	/// there is no trailing Cookie, so on 64-bit every offset after Title differs and the two
	/// structs are not interchangeable.
	/// </summary>
	internal struct ShellItemInfo
	{
		public Int32 Size;
		public Int32 Mask;
		public IntPtr Owner;
		public Int32 Title;
		public ItemBuffer Extra;
		public IntPtr Root;
		public IntPtr Callback;
	}

	/// <summary>
	/// Sequential layout keeps fields in declaration order, so inserting or reordering a field
	/// shifts every later offset that native code sees.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct ShellBrowseInfo
	{
		public Int32 Size;
		public Int32 Mask;
		public IntPtr Owner;
		public IntPtr Title;
		public ItemBuffer Extra;
		public IntPtr Root;
		public IntPtr Callback;
		public IntPtr Cookie;
	}

	//Structure
	internal struct ItemCounts
	{
		public Int32 Total;
		public Int32 Folders;
		public Int32 Files;
		public Int32 Hidden;
		public Int32 Links;
	}

	internal struct HandleCountPair
	{
		public IntPtr Handle;
		public Int32 Count;
	}

	//Structure
	[StructLayout(LayoutKind.Sequential, Size = 264)]
	internal struct FixedBuffer264
	{
		/// <summary>
		/// Size = 264 pads the struct to 264 bytes whatever its fields need: on 64-bit, Length (4
		/// bytes), 4 bytes of alignment and Data (8 bytes) take 16, leaving 248 trailing bytes.
		/// </summary>
		public Int32 Length;
		public IntPtr Data;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct Win32FindData
	{
		public IntPtr Reserved;
		public Int32 Flags;
		public UInt32 Size;
		/// <summary>
		/// ByValTStr stores the name inline as a fixed block of 260 characters, which with
		/// CharSet.Auto on Windows are two-byte characters (520 bytes); a longer string is cut to
		/// fit, leaving room for the terminating null.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public String FileName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		public String AlternateFileName;
	}

	internal struct PointerPair
	{
		public IntPtr First;
		public IntPtr Second;
	}

	internal struct FolderInfo
	{
		public UInt32 Attributes;
		public IntPtr Parent;
		public IntPtr Target;
		public Int32 Width;
		public Int32 Height;
		public Int32 Order;
		public Int32 Index;
		public Int32 Visible;
		public IntPtr Cookie;
	}

	internal struct ShellRecord
	{
		public IntPtr Handle;
		public Int32 Flags;
		public IntPtr Reserved;
		public IntPtr Cookie;
		public Int32 Width;
		public Int32 Height;
		public Int32 Depth;
	}

	//Enumerations
	[Flags]
	internal enum ShellFlags
	{
		/// <summary>
		/// Values are zero or distinct powers of two, so they can be OR-ed together; Default adds
		/// no bits.
		/// </summary>
		Default = 0,
		Extended = 1,
		Compact = 4096,
		Deferred = 16384,
		Transient = 32768
	}

	[Flags]
	internal enum ItemAttributeFlags
	{
		/// <summary>
		/// Used as the flags argument of IShellNamespaceFolder.EnumObjects; each value is a
		/// separate bit.
		/// </summary>
		Shared = 32,
		Pinned = 64,
		Locked = 128,
		Archived = 2048
	}

	//Interfaces
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("000214EE-0000-0000-C000-000000000046")]
	internal interface INativeShellCommands
	{
		/// <summary>
		/// Slots follow IUnknown's three methods in declaration order, so adding, removing or
		/// reordering a member here calls the wrong native function.
		/// </summary>
		[PreserveSig]
		Int32 Execute(IntPtr buffer, Int32 bufferSize, IntPtr findData, UInt32 flags);
		[PreserveSig]
		Int32 ReleaseHandle(IntPtr itemIdList);
		[PreserveSig]
		Int32 Retain(IntPtr itemIdList);
		[PreserveSig]
		Int32 SetOption(IntPtr buffer, Int32 bufferSize);
		[PreserveSig]
		Int32 GetOption(IntPtr buffer);
		[PreserveSig]
		Int32 SetState(IntPtr buffer, Int32 bufferSize);
		[PreserveSig]
		Int32 GetState(IntPtr buffer);
		[PreserveSig]
		Int32 SetFlags(IntPtr buffer, Int32 bufferSize);
		[PreserveSig]
		Int32 GetFlags(IntPtr buffer);
		[PreserveSig]
		Int32 Remove(IntPtr value);
		[PreserveSig]
		Int32 SetPriority(Int16 value);
		[PreserveSig]
		Int32 Attach(IntPtr value);
		[PreserveSig]
		Int32 SetMode(Int32 mode);
		[PreserveSig]
		Int32 Insert(IntPtr buffer, Int32 bufferSize, IntPtr index);
		[PreserveSig]
		Int32 Lookup(IntPtr buffer, Int32 index);
		[PreserveSig]
		Int32 Rename(IntPtr path, UInt32 reserved);
		[PreserveSig]
		Int32 Resize(IntPtr owner, UInt32 flags);
		[PreserveSig]
		Int32 Close(IntPtr path);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("00021500-0000-0000-C000-000000000046")]
	internal interface IShellMemoryQuery
	{
		[PreserveSig]
		unsafe Int32 QueryRange(UInt32 flags, IntPtr* result);
		[PreserveSig]
		unsafe Int32 QueryCount(UInt32* count);
	}

	[ComImport]
	[Guid("00000002-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IMemoryAllocator
	{
		/// <summary>
		/// PreserveSig makes the runtime return these values as they are instead of reading them as
		/// HRESULTs.
		/// </summary>
		[PreserveSig]
		IntPtr Allocate(Int32 size);
		[PreserveSig]
		IntPtr Reallocate(IntPtr block, Int32 size);
		[PreserveSig]
		void Deallocate(IntPtr block);
		[PreserveSig]
		Int32 GetBlockSize(IntPtr block);
		[PreserveSig]
		Int32 IsAllocated(IntPtr block);
		[PreserveSig]
		void Minimize();
	}

	[ComImport]
	[Guid("000214E6-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IShellNamespaceFolder
	{
		[PreserveSig]
		Int32 ParseDisplayName(IntPtr owner, [In] IntPtr bindContext, IntPtr displayName, [In] IntPtr eaten, IntPtr itemIdList, [In] IntPtr attributes);
		[PreserveSig]
		Int32 EnumObjects(IntPtr owner, [In] ItemAttributeFlags flags, [MarshalAs(UnmanagedType.Interface)] out IItemIdEnumerator enumerator);
		[PreserveSig]
		unsafe Int32 BindToObject(IntPtr itemIdList, [In] IntPtr bindContext, [In] ref Guid interfaceId, IntPtr* result);
		[PreserveSig]
		Int32 BindToStorage(IntPtr itemIdList, IntPtr bindContext, [In] ref Guid interfaceId, out IntPtr result);
		[PreserveSig]
		Int32 CompareIds([In] Int32 cookie, IntPtr first, IntPtr second);
		[PreserveSig]
		Int32 CreateViewObject(IntPtr owner, [In] ref Guid interfaceId, ref IntPtr result);
		/// <summary>
		/// Passed in and out by reference, so it must be set before the call and holds the callee's
		/// answer afterwards.
		/// </summary>
		[PreserveSig]
		Int32 GetAttributesOf([In] UInt32 count, IntPtr itemIdList, [In, Out] ref ItemAttributes attributes);
		[PreserveSig]
		unsafe Int32 GetUIObjectOf(IntPtr owner, [In] UInt32 count, IntPtr* itemIdLists, [In] ref Guid interfaceId, [In, Out] IntPtr reserved, IntPtr* result);
		[PreserveSig]
		Int32 GetDisplayNameOf(IntPtr itemIdList, [In] Int32 flags, IntPtr name);
		[PreserveSig]
		Int32 SetNameOf(IntPtr owner, IntPtr itemIdList, [In, MarshalAs(UnmanagedType.LPWStr)] String name, [In] Int32 flags, IntPtr newItemIdList);
	}

	[ComImport]
	[Guid("000214F2-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IItemIdEnumerator
	{
		/// <summary>
		/// Next returns its status code as an Int32, while Skip, Reset and Clone lack PreserveSig,
		/// so a failing HRESULT from any of those three is thrown as an exception.
		/// </summary>
		[PreserveSig]
		unsafe Int32 Next(UInt32 count, IntPtr* items, IntPtr fetched);
		void Skip([In] UInt32 count);
		void Reset();
		void Clone(out IItemIdEnumerator enumerator);
	}
}
