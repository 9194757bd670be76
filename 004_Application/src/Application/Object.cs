using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Application
{
	class NativeEvent
	{
		internal IntPtr Handle;
		internal NativeEvent(bool manualReset, bool state)
		{
			Handle = NativeMethods.CreateEvent(IntPtr.Zero, (state ? 1 : 0), (manualReset ? 1 : 0), IntPtr.Zero);
		}

		internal void Close()
		{
			int ret = NativeMethods.CloseHandle(Handle);
		}

		internal void ResetEvent()
		{
			int ret = NativeMethods.ResetEvent(Handle);
		}

		internal void SetEvent()
		{
			NativeMethods.SetEvent(Handle);
		}

		internal bool IsSignaled
		{
			get
			{
				return (NativeMethods.WaitForSingleObject(Handle, 0) == 0);
			}
		}
	}

	class CoTaskMemAllocator : IMemoryAllocator
	{
		public CoTaskMemAllocator() {}
		#region IMemoryAllocator Members

		IntPtr IMemoryAllocator.Alloc(int cb) { return Marshal.AllocCoTaskMem(cb); }
		IntPtr IMemoryAllocator.Realloc(IntPtr pv, int cb) { return Marshal.ReAllocCoTaskMem(pv, cb);	}
		void IMemoryAllocator.Free(IntPtr pv) { Marshal.FreeCoTaskMem(pv); }
		int IMemoryAllocator.GetSize(IntPtr pv) { return NativeMethods.S_OK; }
		int IMemoryAllocator.DidAlloc(IntPtr pv) { return NativeMethods.S_OK; }
		void IMemoryAllocator.HeapMinimize() { }
		#endregion
	}


	class NativeSemaphore
	{
		internal IntPtr Handle;
		internal NativeSemaphore(int initialCount, int maximumCount)
		{
			Handle = NativeMethods.CreateSemaphore(IntPtr.Zero, initialCount, maximumCount, IntPtr.Zero);
		}

		internal void Release()
		{
			IntPtr ret = NativeMethods.ReleaseSemaphore(Handle, 1, IntPtr.Zero);
		}

		internal void Close()
		{
			int ret = NativeMethods.CloseHandle(Handle);
		}

		internal bool IsSignaled
		{
			get
			{
				return (NativeMethods.WaitForSingleObject(Handle, 0) == 0);
			}
		}
	}
}
