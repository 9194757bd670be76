using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Loads and saves an object, such as a shell link, from a file; slot order follows the COM
	/// vtable and every call returns its HRESULT.
	/// </summary>
	[ComImport]
	[Guid("0000010b-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IPersistFile
	{
		[PreserveSig]
		int GetClassID(out Guid pClassID);

		[PreserveSig]
		int IsDirty();

		[PreserveSig]
		int Load([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, int dwMode);

		[PreserveSig]
		int Save([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, bool fRemember);

		[PreserveSig]
		int SaveCompleted([MarshalAs(UnmanagedType.LPWStr)] string pszFileName);

		[PreserveSig]
		int GetCurFile(out IntPtr ppszFileName);
	}

	/// <summary>
	/// The shell link object; new creates it through CoCreateInstance.
	/// </summary>
	[ComImport]
	[Guid("00021401-0000-0000-C000-000000000046")]
	internal class CLSID_ShellLink
	{
	}
}
