using System;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using Microsoft.Win32;
using System.Runtime.InteropServices;
namespace Application
{
internal struct NativeBuffer
{
	internal System.IntPtr lpi;
	internal System.Int32 ulAttribs;
	internal static System.Int32 SizeInBytes;
	static NativeBuffer()
	{
		SizeInBytes = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeBuffer));
	}
	internal static unsafe System.IntPtr Create(System.IntPtr handle)
	{
		System.IntPtr memory = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(SizeInBytes);
		NativeBuffer *buffer = (NativeBuffer*)(void*) memory;
		buffer->lpi = handle;
		return memory;
	}
}
}
