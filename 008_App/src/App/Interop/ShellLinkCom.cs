/*
 * The shell's link objects as the link components create and query them: the shell link (.lnk)
 * and internet shortcut (.url) coclasses, the file persistence, property set and unknown
 * interfaces, and the property value the property storage reads into.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace App.Interop
{
	[ComImport, Guid("00021401-0000-0000-C000-000000000046")]
	internal class ShellLinkCoClass
	{
	}

	[ComImport, Guid("FBF23B40-E3F0-101B-8488-00AA003E56F8")]
	internal class ShellLinkObject
	{
	}

	[ComImport, Guid("00000000-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IComObject
	{
	}

	// IPersistFile: paths are wide strings.
	[ComImport, Guid("0000010b-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IFileLoader
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetClassID(out Guid classId);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int IsDirty();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Load([MarshalAs(UnmanagedType.LPWStr)] string fileName, int mode);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Save([MarshalAs(UnmanagedType.LPWStr)] string fileName, [MarshalAs(UnmanagedType.Bool)] bool remember);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SaveCompleted([MarshalAs(UnmanagedType.LPWStr)] string fileName);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetCurFile(out IntPtr fileName);
	}

	// IPropertySetStorage: Open hands out the property storage of one format id.
	[ComImport, Guid("0000013A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IFileResolver
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Create(ref Guid formatId, IntPtr classId, int flags, int mode, out INativeStream storage);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Open(ref Guid formatId, int mode, out INativeStream storage);
	}

	// PROPVARIANT: the type tag, then the value or the pointer to it.
	[StructLayout(LayoutKind.Sequential)]
	internal struct ComVariant
	{
		internal ushort vt;
		internal ushort reserved1;
		internal ushort reserved2;
		internal ushort reserved3;
		internal IntPtr ptr;
		internal IntPtr extra;
	}
}
