/*
 * Removes the minimize and maximize buttons from a WPF window by editing its native window style.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace App {
	internal static class WindowStyleHelper {
		#region Dll Imports
		[DllImport("user32.dll")]
		internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		[DllImport("user32.dll")]
		internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		#endregion

		internal static void RemoveMinimizeMaximizeBoxes(this Window window) {
			System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(window);
			IntPtr hWnd = wndHelper.Handle;
			const int GWL_STYLE = -16;
			const long WS_MAXIMIZEBOX = 0x00010000L;
			const int WS_MINIMIZEBOX = 0x00020000;
			// The window needs a native handle, which exists by the time Loaded runs; the style is
			// read, both box bits are cleared, and the result is written back as an int.
			long style = GetWindowLong(hWnd, GWL_STYLE);
			SetWindowLong(hWnd, GWL_STYLE, (int) (style & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
		}
	}
}
