/*
 * Declares managed mirrors of native structures and the COM interfaces, identified by their GUIDs,
 * through which the application calls native objects. Each interface derives from IUnknown, so the
 * runtime binds methods by their position in the native vtable, and declaration order is part of
 * the contract. Methods marked PreserveSig hand back the raw HRESULT or native return value, so
 * callers must check it themselves. IByteStream omits that marking, so a failing HRESULT surfaces
 * there as an exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Application
{
	/// <summary>
	/// The explicit Size pins the marshaled struct at 264 bytes whatever the pointer width, leaving
	/// the bytes after Flags and Handle as padding; MaxPathLength is 260, four less than that size.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 264)]
	internal struct PathBuffer
	{
		internal const int MaxPathLength = 260;

		internal int Flags;

		internal IntPtr Handle;
	}

	/// <summary>
	/// COM calls methods by vtable slot, so inserting, removing or reordering members here makes
	/// every later call land on the wrong native method.
	/// </summary>
	[ComImport]
	[Guid("9af64809-5864-4c26-a720-c1f78c086ee3")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IItemCollection
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetItemInfo(ref ItemIdentity identity);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetItemName(ref Guid id, ref ItemIdentity identity);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetItemInfo(ref ItemIdentity identity, ref Guid id);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetHandle(out IntPtr handle);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int LookupItem(ref Guid id, IntPtr item, uint flags);

		/// <summary>
		/// The registry goes by ref, so the callee can replace the reference the caller passed in.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int QueryItems(ref Guid id, ref Guid interfaceId, ref IObjectRegistry registry);
	}

	internal struct HandlePair
	{
		internal IntPtr First;

		internal IntPtr Second;
	}

	[ComImport]
	[Guid("00000122-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IDragDropTarget
	{
		/// <summary>
		/// The effect pointer is read and written in place, so callers must supply valid storage
		/// from an unsafe context.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		unsafe int DragEnter(IntPtr dataObject, uint keyState, ComObject point, uint* effect);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		unsafe int DragOver(uint keyState, ComObject point, uint* effect);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int DragLeave();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		unsafe int Drop(IntPtr dataObject, uint keyState, ComObject point, uint* effect);
	}

	internal struct ItemIdentity
	{
		internal Guid Key;

		internal uint Version;
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("a3b14589-9174-49a8-89a3-06a1ae2b9ba7")]
	internal interface IObjectRegistry
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int RemoveHandle(IntPtr handle, uint flags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetSlot(int index, IntPtr first, IntPtr second);

		/// <summary>
		/// The callee fills the FileTypeInfo the pointer names; the caller owns that storage and
		/// must keep it fixed during the call.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		unsafe int GetSlot(int index, FileTypeInfo* info);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetFlags(int index, int mask, int value);
	}

	/// <summary>
	/// Structs default to sequential layout, so field order and types must match the native
	/// structure exactly; reordering shifts every later offset.
	/// </summary>
	internal struct LayoutMetrics
	{
		internal uint Left;

		internal uint Top;

		internal int Width;

		internal int Height;

		internal uint Stride;

		internal int OffsetX;

		internal int OffsetY;
	}

	/// <summary>
	/// The four 16-bit fields put data1 right after an 8-byte header, where the native union value
	/// begins.
	/// </summary>
	internal struct VariantCell
	{
		[MarshalAs(UnmanagedType.I2)]
		internal LogicNP.FileViewControl.VarType vt;

		[MarshalAs(UnmanagedType.I2)]
		internal short Scale;

		[MarshalAs(UnmanagedType.I2)]
		internal short Precision;

		[MarshalAs(UnmanagedType.I2)]
		internal short Hint;

		internal IntPtr data1;

		internal IntPtr data2;

		// The union read as the VT_R8 or VT_DATE value.
		internal double GetDouble()
		{
			// Only the bits are reinterpreted, not converted: data1 holding 0x3FF0000000000000
			// yields 1.0.
			return BitConverter.Int64BitsToDouble((long)data1);
		}

		// The union read as the VT_UI8 value.
		internal ulong GetULong()
		{
			// The cast through long keeps the bit pattern, so a data1 of -1 reads as
			// 18446744073709551615.
			return (ulong)(long)data1;
		}
	}

	/// <summary>
	/// Without PreserveSig, each int or long return stands for the native method's trailing
	/// out-parameter, such as bytes read or written. A failing HRESULT is thrown as COMException
	/// rather than returned.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("0000000C-0000-0000-C000-000000000046")]
	internal interface IByteStream
	{
		int Read(IntPtr buffer, int count);

		int Write(IntPtr buffer, int count);

		[return: MarshalAs(UnmanagedType.I8)]
		long Seek([In] [MarshalAs(UnmanagedType.I8)] long offset, int origin);

		void SetSize([In] [MarshalAs(UnmanagedType.I8)] long newSize);

		/// <summary>
		/// The bytesRead array receives the native out-count, so callers must pass an array with
		/// room for it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.I8)]
		long CopyTo([In] [MarshalAs(UnmanagedType.Interface)] IByteStream target, [In] [MarshalAs(UnmanagedType.I8)] long count, [Out] [MarshalAs(UnmanagedType.LPArray)] long[] bytesRead);

		void Commit(int commitFlags);

		void Revert();

		void LockRegion([In] [MarshalAs(UnmanagedType.I8)] long offset, [In] [MarshalAs(UnmanagedType.I8)] long count, int lockType);

		void UnlockRegion([In] [MarshalAs(UnmanagedType.I8)] long offset, [In] [MarshalAs(UnmanagedType.I8)] long count, int lockType);

		void Stat(out System.Runtime.InteropServices.STATSTG statistics, int statFlag);

		[return: MarshalAs(UnmanagedType.Interface)]
		IByteStream Clone();
	}

	internal struct StreamSlot
	{
		internal IntPtr Primary;

		internal IntPtr Secondary;

		internal int Count;
	}

	internal struct ShellTextData
	{
		internal string DisplayName;

		internal string ParsingName;

		internal string Comment;

		internal ItemKind Metadata;

		internal string Tooltip;

		internal string InfoTip;

		internal string Label;
	}

	internal struct SortRecord
	{
		internal NativeRecord Column;

		internal int Direction;

		internal int Priority;

		internal int SortFlags;
	}

	internal struct Dimensions
	{
		internal int Width;

		internal int Height;
	}

	/// <summary>
	/// Handles are IntPtr, so this struct's size follows the process bitness and the native side
	/// must agree.
	/// </summary>
	internal struct ItemRecord
	{
		internal int Kind;

		internal ViewFlags Status;

		internal IntPtr Owner;

		internal IntPtr Parent;

		internal IntPtr Child;

		internal IntPtr Sibling;

		internal int Index;

		internal int ItemCount;

		internal IntPtr Cookie;
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("000214ee-0000-0000-c000-000000000046")]
	internal interface IShellNamespace
	{
		/// <summary>
		/// The caller owns buffer and passes its capacity in size; the callee writes into it in
		/// place.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int ParseName(IntPtr item, int flags, IntPtr buffer, uint size);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetDefaultHandle(ref IntPtr handle);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetDefaultHandle(IntPtr handle);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int RemoveHandle(IntPtr handle, int flags);

		/// <summary>
		/// LPStr marshals the name as single-byte ANSI text in the system code page, so characters
		/// outside that page may not survive.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int FindByName([MarshalAs(UnmanagedType.LPStr)] string name);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetAttributes(IntPtr attributes, int flags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int FindAttributesByName([MarshalAs(UnmanagedType.LPStr)] string name);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetAttributes(IntPtr attributes, int flags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int FindAttributesByPath([MarshalAs(UnmanagedType.LPStr)] string path);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetFlags(ref short flags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetFlagsValue(short flags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetCount(ref int count);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetCount(int count);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetItemAttributes(IntPtr item, int flags, ref int attributes);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int ResolveItem([MarshalAs(UnmanagedType.LPStr)] string item, int flags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetItemsByHandle(IntPtr handle, uint flags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int RemoveItems(IntPtr owner, uint size);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int FindByPath([MarshalAs(UnmanagedType.LPStr)] string path);
	}

	[ComImport]
	[Guid("000214E5-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IItemIterator
	{
		/// <summary>
		/// fetched is updated in place with how many entries were written to the memory at handle,
		/// up to count.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Fetch(IntPtr handle, int count, ref int fetched);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("00000002-0000-0000-C000-000000000046")]
	internal interface IMemoryAllocator
	{
		/// <summary>
		/// With PreserveSig these return the allocator's native results directly; no HRESULT is
		/// checked.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		IntPtr Alloc(int count);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		IntPtr Realloc(IntPtr memory, int count);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		void Free(IntPtr memory);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetSize(IntPtr memory);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int DidAlloc(IntPtr memory);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		void HeapMinimize();
	}

	[ComImport]
	[Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IFieldQuery
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int QueryFields(IntPtr buffer, uint size, ref int priority, ref IconSize iconSize, int depth, ref int flags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetHandle(ref IntPtr handle);
	}

	/// <summary>
	/// CharSet.Auto selects the character width used to marshal Description.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct FileInfoRecord
	{
		internal int Attributes;

		internal int Size;

		internal int Reserved;

		internal int Timestamp;

		internal int Checksum;

		internal byte Marker1;

		internal byte Marker2;

		internal byte Marker3;

		internal byte Marker4;

		internal byte Marker5;

		internal byte Marker6;

		internal byte Marker7;

		internal byte Marker8;

		/// <summary>
		/// ByValTStr stores the text inline in a fixed 32-character field; longer strings are cut
		/// to fit, keeping room for the terminator.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		internal string Description;
	}

	internal struct BoundsRecord
	{
		internal int Left;

		internal int Top;

		internal int Right;

		internal int Bottom;

		internal int Margin;

		internal IntPtr Owner;
	}

	[ComImport]
	[Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IDataTransfer
	{
		/// <summary>
		/// result is passed by ref, so the callee writes the produced handle back into the caller's
		/// variable; the int return is the status to check before using it.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetImage(IconSize iconSize, int count, ref IntPtr result);
	}
}
