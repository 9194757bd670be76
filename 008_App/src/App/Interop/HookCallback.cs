using System;
namespace App.Interop {
internal delegate IntPtr HookCallback(int code, IntPtr wParam, IntPtr lParam);
}
