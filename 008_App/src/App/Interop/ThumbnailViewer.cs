/*
 * Shows a shell-produced picture of the file at FilePath. LoadContent parses the path through the
 * desktop folder and binds to the item's parent folder. DrawToBitmap then asks that folder for an
 * ICache object for the child item and calls Query, then Initialize, to get a native bitmap
 * handle. That handle becomes a managed Bitmap, and the handle is then deleted. Painting and
 * unloading follow the same centre-or-shrink scheme as the other viewers.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace App.Interop
{
	internal class ThumbnailViewer : HostedViewControl
	{
		private Bitmap _image;

		internal ThumbnailViewer()
		{ }

		private unsafe IntPtr DrawToBitmap(IShellFolderNative folder, IntPtr pidl)
		{
			ICache extractor = null;
			try
			{
				IntPtr nativeData = IntPtr.Zero;
				folder.GetUiObjectOf(this.Handle, 1u, ref pidl, ref NativeMethods.ComGuidF, NativeMethods.NullHandle, out nativeData);
				if (nativeData == IntPtr.Zero) return IntPtr.Zero;

				extractor = Marshal.GetObjectForIUnknown(nativeData) as ICache;
				// The wrapper holds its own reference, so the raw one from GetUiObjectOf is
				// released at once.
				int refCount = Marshal.Release(nativeData);
				if (extractor == null) return NativeMethods.NullHandle;

				IntPtr bitmap = NativeMethods.NullHandle;

				byte* path = stackalloc byte[1000];
				// The size requested is the control's size at load time. In the DoPreview path
				// that comes before OnStarted applies the host bounds, and later resizes only
				// rescale the stored bitmap.
				NativeSize size = new NativeSize(this.Width, this.Height);
				int flags = 72;
				int priority = 0;

				int hr = extractor.Query((IntPtr)path, 260u, ref priority, ref size, 24, ref flags);

				// Initialize runs only when Query returns 0 or SpecialWindowId; otherwise bitmap
				// stays NullHandle.
				if (hr == 0 || hr == NativeMethods.SpecialWindowId)
				{
					int result = extractor.Initialize(ref bitmap);
				}

				if (extractor != null) BrowserLauncher.ReleaseObject(extractor);
				extractor = null;

				return bitmap;
			}
			catch { return IntPtr.Zero; }
		}

		internal override void LoadContent()
		{
			// Any failure is swallowed and leaves _image null, so only the background is painted
			// and the caller's error text box is not shown.
			try
			{
				if (_image == null)
				{
					IShellFolderNative desktop = NativeMethods.GetDesktopFolder();

					IntPtr pidl = BrowserLauncher.ParseDisplayName(desktop, this.FilePath);
					int i = Marshal.ReleaseComObject(desktop);

					IntPtr childPidl = IntPtr.Zero;
					IShellFolderNative parent = BrowserLauncher.BindToParent(ref childPidl, pidl);
					IntPtr pCachedBitmap = DrawToBitmap(parent, childPidl);
					Marshal.ReleaseComObject(parent);
					Marshal.FreeCoTaskMem(pidl);

					if (pCachedBitmap != IntPtr.Zero)
					{
						_image = Image.FromHbitmap(pCachedBitmap);
						int result = NativeMethods.DeleteObject(pCachedBitmap);
					}
					this.Invalidate();
				}
			}
			catch
			{ }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				// Opaque windows
				e.Graphics.FillRectangle(SystemBrushes.Control, this.ClientRectangle);

				if (_image == null)
					return;

				if (_image.Width < this.Width && _image.Height < this.Height)
				{
					int x = (this.Width - _image.Width) / 2;
					int y = (this.Height - _image.Height) / 2;
					e.Graphics.DrawImage(_image, x, y, _image.Width, _image.Height);
				}
				else
				{
					// w / h = Image.w / Image.h;
					if (_image.Width * this.Height > _image.Height * this.Width)
					{
						int rw = this.Width;
						int rh = _image.Height * rw / _image.Width;
						int y = (this.Height - rh) / 2;
						int x = 0;
						e.Graphics.DrawImage(_image, x, y, rw, rh);
					}
					else
					{
						int rh = this.Height;
						int rw = _image.Width * rh / _image.Height;
						int x = (this.Width - rw) / 2;
						int y = 0;
						e.Graphics.DrawImage(_image, x, y, rw, rh);
					}
				}
			}
			catch { }
		}

		internal override void UnloadDocument()
		{
			try
			{
				if (_image != null)
				{
					_image.Dispose();
					_image = null;
				}
			}
			catch
			{ }
		}
	}
}
