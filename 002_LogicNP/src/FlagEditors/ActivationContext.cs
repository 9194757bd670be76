using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace FlagEditors
{
  /// <summary>
  /// Activates a shared activation context built from a manifest in the runtime directory,
  /// typically for visual-style native controls.
  /// </summary>
  [SuppressUnmanagedCodeSecurity()]
  internal class ActivationContext : IDisposable
  {
    /// <summary>
    /// Matches the 4u flag written into the context data below.
    /// </summary>
    private const int AssemblyDirectoryValidFlag = 4;

    private static bool contextCreated;
    private IntPtr cookie;
    private static ActivationContextData activationContextData;
    private static IntPtr contextHandle;

    [DllImport("kernel32.dll")]
    private static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

    [DllImport("kernel32.dll")]
    private static extern IntPtr CreateActCtx(ref ActivationContextData pActCtx);

    [DllImport("kernel32.dll")]
    private static extern bool DeactivateActCtx(int dwFlags, IntPtr lpCookie);

    static ActivationContext()
    {
      contextCreated = false;
    }

    /// <summary>
    /// The enable argument is ignored and the activation result is not checked; activation is
    /// attempted even if creation failed.
    /// </summary>
    public ActivationContext(bool enable)
    {
      bool flag = EnsureContextCreated();
      bool flag2 = ActivateActCtx(ActivationContext.contextHandle, out cookie);
    }

    /// <summary>
    /// Empty, so the context is never deactivated and DeactivateActCtx is unused.
    /// </summary>
    private void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Builds the context at most once per process; a failed attempt is retried on the next call.
    /// </summary>
    private bool EnsureContextCreated()
    {
      // Locking the type serialises creation across all instances.
      lock (typeof(ActivationContext))
      {
        if (!ActivationContext.contextCreated)
        {
          string runtimeLocation = null;
          FileIOPermission fileIOPermission = new FileIOPermission(PermissionState.None);
          fileIOPermission.AllFiles = FileIOPermissionAccess.PathDiscovery;
          // The assert lets code without path-discovery rights read the runtime location;
          // RevertAssert in finally keeps it scoped to that read.
          fileIOPermission.Assert();
          try
          {
            runtimeLocation = typeof(object).Assembly.Location;
          }
          finally
          {
            CodeAccessPermission.RevertAssert();
          }
          string manifestPath = null;
          string runtimeDirectory = null;
          if (runtimeLocation != null)
          {
            runtimeDirectory = Path.GetDirectoryName(runtimeLocation);
            manifestPath = Path.Combine(runtimeDirectory, ResourceStringTable.ReadPackedString(1004));
          }
          if (manifestPath != null && runtimeDirectory != null)
          {
            activationContextData = default(ActivationContextData);
            // The native call requires the structure's own size in its first field.
            activationContextData.cbSize = Marshal.SizeOf(typeof(ActivationContextData));
            activationContextData.lpSource = manifestPath;
            activationContextData.lpAssemblyDirectory = runtimeDirectory;
            activationContextData.dwFlags = 4u;
            ActivationContext.contextHandle = CreateActCtx(ref activationContextData);
            // CreateActCtx returns INVALID_HANDLE_VALUE, -1, on failure.
            ActivationContext.contextCreated = (ActivationContext.contextHandle != new IntPtr(-1));
          }
        }
        return ActivationContext.contextCreated;
      }
    }

    ~ActivationContext()
    {
      Dispose(false);
    }

    void IDisposable.Dispose()
    {
      Dispose(true);
    }
  }
}
