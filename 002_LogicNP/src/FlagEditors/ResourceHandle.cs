using System;

namespace FlagEditors
{
  /// <summary>
  /// Plain holder for a handle, a kind code and a reserved pointer.
  /// </summary>
  internal class ResourceHandle
  {
    internal IntPtr Handle = IntPtr.Zero;
    /// <summary>
    /// -1 is the kind before the constructor assigns one.
    /// </summary>
    internal int Kind = -1;
    internal IntPtr Reserved = IntPtr.Zero;

    internal ResourceHandle(IntPtr handle, int kind, IntPtr reserved)
    {
      Handle = handle;
      Kind = kind;
      Reserved = reserved;
    }
  }
}
