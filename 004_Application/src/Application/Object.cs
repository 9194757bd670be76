/*
 * Wraps Win32 event and semaphore handles in small classes and supplies an IMalloc implementation
 * backed by the COM task allocator. Each wrapper creates its kernel object in its constructor and
 * keeps the raw handle in a field, and only Close releases that handle. The return codes of the
 * native calls are ignored.
 */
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
				// A zero-timeout wait returns 0 only when the event is signaled; for an auto-reset
				// event, this check also consumes the signal.
				return (NativeMethods.WaitForSingleObject(Handle, 0) == 0);
			}
		}
	}

	class CoTaskMemAllocator : LogicNP.FileViewControl.IMalloc
	{
		public CoTaskMemAllocator() {}
		#region IMalloc Members

		/// <summary>
		/// Alloc, Realloc and Free all go through the COM task allocator, so memory from here can
		/// be freed with Marshal.FreeCoTaskMem elsewhere.
		/// </summary>
		IntPtr LogicNP.FileViewControl.IMalloc.Alloc(int cb) { return Marshal.AllocCoTaskMem(cb); }
		IntPtr LogicNP.FileViewControl.IMalloc.Realloc(IntPtr pv, int cb) { return Marshal.ReAllocCoTaskMem(pv, cb);	}
		void LogicNP.FileViewControl.IMalloc.Free(IntPtr pv) { Marshal.FreeCoTaskMem(pv); }
		int LogicNP.FileViewControl.IMalloc.GetSize(IntPtr pv) { return NativeMethods.S_OK; }
		int LogicNP.FileViewControl.IMalloc.DidAlloc(IntPtr pv) { return NativeMethods.S_OK; }
		void LogicNP.FileViewControl.IMalloc.HeapMinimize() { }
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
				// A successful zero-timeout wait decrements the semaphore count, so each true read
				// of this property takes one slot.
				return (NativeMethods.WaitForSingleObject(Handle, 0) == 0);
			}
		}
	}
}
