/*
 * Declares the managed shapes of native records and flag sets: plain structs of handles, counts
 * and bounds, two flag enums, and a few types whose marshalling is fixed by attributes. Field
 * order is what native code reads, so reordering or inserting fields changes the layout it sees.
 */
using System;
using System.Runtime.InteropServices;

namespace ComInterop
{
	internal struct NativeItemInfo
	{
		internal IntPtr Handle;
		internal int Flags;
		internal IntPtr Parent;
		internal IntPtr Pointer;
		internal int Width;
		internal int Height;
		internal int Count;
	}

	/// <summary>
	/// Flags lets values combine bitwise, e.g. Extended | Cached gives 4096 + 32768 = 36864.
	/// </summary>
	[Flags]
	internal enum ItemFlags : int
	{
		None = 0,
		Flagged = 1,
		Extended = 4096,
		Deferred = 16384,
		Cached = 32768,
	}

	/// <summary>
	/// CharSet.Auto picks the platform's character width for string fields; this struct holds none,
	/// so only its sequential field order matters.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct NativeItemData
	{
		internal int Size;
		internal int Id;
		internal IntPtr Handle;
		internal IntPtr Context;
		internal BoundsRect Attributes;
		internal IntPtr Left;
		internal IntPtr Right;
		internal IntPtr Parent;
	}

	internal struct BoundsRect
	{
		internal int Left;
		internal int Top;
		internal int Right;
		internal int Bottom;

		/// <summary>
		/// Width and height are plain differences, e.g. Left 10 and Right 110 give 100; a reversed
		/// rectangle gives a negative value and nothing clamps it.
		/// </summary>
		internal int GetWidth() { return Right - Left; }
		internal int GetHeight() { return Bottom - Top; }
	}

	[StructLayout(LayoutKind.Sequential)]
	internal class CommonControlsInitInfo
	{
		/// <summary>
		/// Each new instance is created already holding its own marshalled byte count, so callers
		/// don't have to fill Size before passing it.
		/// </summary>
		internal int Size = Marshal.SizeOf(typeof(CommonControlsInitInfo));
		internal int Classes;
	}

	internal struct NativeRange
	{
		internal IntPtr First;
		internal IntPtr Last;
	}

	internal struct NativeItemSlim
	{
		internal int Size;
		internal int Id;
		internal IntPtr Handle;
		internal int Context;
		internal BoundsRect Attributes;
		internal IntPtr Left;
		internal IntPtr Right;
	}

	/// <summary>
	/// Size = 264 pads the struct to 264 bytes whatever its two fields occupy, leaving room that
	/// native code may write past Buffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 264)]
	internal struct NativePathBuffer
	{
		internal int Length;
		internal IntPtr Buffer;
	}

	internal struct NativeHandlePair
	{
		internal IntPtr Handle;
		internal int Count;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct NativeFindData
	{
		internal IntPtr Reserved;
		internal int Flags;
		internal uint Size;
		/// <summary>
		/// ByValTStr marshals the string inline as a fixed 260-character array, so longer values
		/// are cut to fit and the width follows CharSet.Auto.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		internal string Path;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		internal string AlternatePath;
	}

	internal struct NativeColumnData
	{
		internal int Size;
		internal int Columns;
		internal int Width;
		internal int Height;
		internal int Order;
	}

	[Flags]
	internal enum ItemOptions : int
	{
		Option32 = 32,
		Option64 = 64,
		Option128 = 128,
		Option2048 = 2048,
	}
}
