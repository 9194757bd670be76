using System;
using System.Runtime.InteropServices;

namespace FlagEditors
{
  /// <summary>
  /// Layout is marshalled to native memory, so field order must stay Source, Target, Extra.
  /// </summary>
  internal struct NativeBuffer
  {
    internal IntPtr Source;
    internal IntPtr Target;
    internal IntPtr Extra;

    internal static int StructSize;

    static NativeBuffer()
    {
      StructSize = Marshal.SizeOf(typeof(NativeBuffer));
    }

    /// <summary>
    /// Returns CoTaskMem the caller must free with Marshal.FreeCoTaskMem; Extra is left
    /// uninitialised.
    /// </summary>
    internal unsafe static IntPtr AllocateBuffer(IntPtr source, IntPtr target)
    {
      IntPtr val = Marshal.AllocCoTaskMem(NativeBuffer.StructSize);
      NativeBuffer* ptr = (NativeBuffer*)val;
      (*ptr).Source = source;
      (*ptr).Target = target;
      return val;
    }
  }
}
