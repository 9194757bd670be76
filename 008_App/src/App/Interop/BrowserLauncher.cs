/*
 * Helpers of the shell components: opening web pages, mail addresses, help and folders; item
 * identifier lists (copy, parse, bind to the parent folder); bitmaps drawn into a device context
 * (plain, stretched, tiled, aligned) and the taskbar edge.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace App.Interop
{
	internal static class BrowserLauncher
	{
		internal static void OpenUrl(string url)
		{
			using (Process.Start(url)) { }
		}

		internal static void OpenAddress(string address)
		{
			using (Process.Start(address.IndexOf(':') < 0 ? "mailto:" + address : address)) { }
		}

		internal static void OpenFolder(string path)
		{
			using (Process.Start(path)) { }
		}

		internal static void Open(string topic)
		{
			Help.ShowHelp(null, Path.Combine(GetInstallDirectory(), "ShellObjects.hlp"), HelpNavigator.Topic, topic);
		}

		internal static string GetInstallDirectory()
		{
			return Path.GetDirectoryName(typeof(BrowserLauncher).Assembly.Location);
		}

		internal static Bitmap GetBitmap(string name)
		{
			foreach (string resource in typeof(BrowserLauncher).Assembly.GetManifestResourceNames())
				if (resource.EndsWith(name, StringComparison.OrdinalIgnoreCase))
					return new Bitmap(typeof(BrowserLauncher).Assembly.GetManifestResourceStream(resource));
			return null;
		}

		internal static IntPtr CreateHBitmap(Bitmap bitmap)
		{
			return bitmap.GetHbitmap();
		}

		internal static PlacementMode GetTaskbarEdge()
		{
			MonitorInfo data = new MonitorInfo();
			data.StructSize = Marshal.SizeOf(data);
			if (NativeMethods.SHAppBarMessage(5, ref data) == IntPtr.Zero)
				return PlacementMode.Bottom;
			return (PlacementMode)data.Edge;
		}

		internal static void ReleaseObject(object comObject)
		{
			if (Marshal.IsComObject(comObject))
				Marshal.ReleaseComObject(comObject);
		}

		// Size in bytes of an item identifier list without its terminating zero.
		static int GetItemIdListSize(IntPtr pidl)
		{
			int size = 0;
			int cb;
			while ((cb = (ushort)Marshal.ReadInt16(pidl, size)) != 0)
				size += cb;
			return size;
		}

		internal static IntPtr CloneItemIdList(IMemoryAllocator allocator, IntPtr pidl)
		{
			if (pidl == IntPtr.Zero)
				return IntPtr.Zero;
			int size = GetItemIdListSize(pidl);
			IntPtr copy = allocator.Alloc(size + 2);
			byte[] bytes = new byte[size];
			Marshal.Copy(pidl, bytes, 0, size);
			Marshal.Copy(bytes, 0, copy, size);
			Marshal.WriteInt16(copy, size, 0);
			return copy;
		}

		internal static IntPtr ParseDisplayName(IShellFolderNative folder, string path)
		{
			IntPtr name = Marshal.StringToCoTaskMemUni(path);
			try
			{
				IntPtr pidl = IntPtr.Zero;
				if (folder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, name, IntPtr.Zero, ref pidl, IntPtr.Zero) != 0)
					return IntPtr.Zero;
				return pidl;
			}
			finally
			{
				Marshal.FreeCoTaskMem(name);
			}
		}

		internal static IntPtr GetItemIdList(IShellFolderNative folder, string path)
		{
			return ParseDisplayName(folder, path);
		}

		// Binds to the folder that holds the last item of pidl; childPidl points at that item.
		internal static IShellFolderNative BindToParent(ref IntPtr childPidl, IntPtr pidl)
		{
			IShellFolderNative desktop = NativeMethods.GetDesktopFolder();
			int offset = 0, last = 0, cb;
			while ((cb = (ushort)Marshal.ReadInt16(pidl, offset)) != 0)
			{
				last = offset;
				offset += cb;
			}
			childPidl = NativeMethods.OffsetPointer(pidl, last);
			if (last == 0)
				return desktop;
			IntPtr parent = Marshal.AllocCoTaskMem(last + 2);
			try
			{
				byte[] bytes = new byte[last];
				Marshal.Copy(pidl, bytes, 0, last);
				Marshal.Copy(bytes, 0, parent, last);
				Marshal.WriteInt16(parent, last, 0);
				Guid iid = typeof(IShellFolderNative).GUID;
				IShellFolderNative folder;
				if (desktop.BindToObject(parent, IntPtr.Zero, ref iid, out folder) != 0)
					return null;
				return folder;
			}
			finally
			{
				Marshal.FreeCoTaskMem(parent);
			}
		}

		static BitmapInfo GetBitmapInfo(IntPtr bitmap)
		{
			BitmapInfo info = default(BitmapInfo);
			NativeMethods.GetObject(bitmap, info.Size, ref info);
			return info;
		}

		static void Blit(IntPtr hdc, IntPtr bitmap, CaptureArea target, Rectangle source)
		{
			IntPtr memoryDc = NativeMethods.CreateCompatibleDC(hdc);
			IntPtr old = NativeMethods.SelectObject(memoryDc, bitmap);
			NativeMethods.StretchBlt(hdc, target.Left, target.Top, target.Width(), target.Height(),
				memoryDc, source.Left, source.Top, source.Width, source.Height, 0x00CC0020);
			NativeMethods.SelectObject(memoryDc, old);
			NativeMethods.DeleteDC(memoryDc);
		}

		internal static void DrawBitmap(IntPtr hdc, IntPtr bitmap, CoordinatePair location)
		{
			BitmapInfo info = GetBitmapInfo(bitmap);
			Blit(hdc, bitmap, new CaptureArea(location.X, location.Y, location.X + info.Width, location.Y + info.Height),
				new Rectangle(0, 0, info.Width, info.Height));
		}

		internal static void DrawBitmap(IntPtr hdc, IntPtr bitmap, CaptureArea bounds)
		{
			BitmapInfo info = GetBitmapInfo(bitmap);
			Blit(hdc, bitmap, bounds, new Rectangle(0, 0, info.Width, info.Height));
		}

		internal static void DrawBitmap(IntPtr hdc, IntPtr bitmap, CaptureArea bounds, Rectangle source)
		{
			Blit(hdc, bitmap, bounds, source);
		}

		internal static void TileBitmap(IntPtr hdc, IntPtr bitmap, CaptureArea bounds)
		{
			BitmapInfo info = GetBitmapInfo(bitmap);
			if (info.Width <= 0 || info.Height <= 0)
				return;
			for (int y = bounds.Top; y < bounds.Bottom; y += info.Height)
				for (int x = bounds.Left; x < bounds.Right; x += info.Width)
				{
					int width = Math.Min(info.Width, bounds.Right - x);
					int height = Math.Min(info.Height, bounds.Bottom - y);
					Blit(hdc, bitmap, new CaptureArea(x, y, x + width, y + height), new Rectangle(0, 0, width, height));
				}
		}

		// Keeps bounds inside the image's own extent placed at the top-left of bounds.
		internal static void ClipRectangles(ref CaptureArea bounds, ref CaptureArea source)
		{
			if (bounds.Width() > source.Width())
				bounds.Right = bounds.Left + source.Width();
			if (bounds.Height() > source.Height())
				bounds.Bottom = bounds.Top + source.Height();
		}

		// Places an image of source's size inside bounds by the alignments; bounds becomes the
		// target and source the part of the image that fits.
		internal static void AlignRectangles(ref CaptureArea bounds, ref CaptureArea source, HAlignment hAlign, VAlignment vAlign)
		{
			int width = source.Width(), height = source.Height();
			int x = bounds.Left, y = bounds.Top;
			if (hAlign == HAlignment.Center) x = bounds.Left + (bounds.Width() - width) / 2;
			else if (hAlign == HAlignment.Right) x = bounds.Right - width;
			if (vAlign == VAlignment.Center) y = bounds.Top + (bounds.Height() - height) / 2;
			else if (vAlign == VAlignment.Bottom) y = bounds.Bottom - height;
			CaptureArea target = new CaptureArea(Math.Max(x, bounds.Left), Math.Max(y, bounds.Top),
				Math.Min(x + width, bounds.Right), Math.Min(y + height, bounds.Bottom));
			source = new CaptureArea(target.Left - x, target.Top - y, target.Left - x + target.Width(), target.Top - y + target.Height());
			bounds = target;
		}
	}
}
