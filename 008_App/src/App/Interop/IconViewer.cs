/*
 * Shows an icon file. LoadContent opens it from FilePath once, and OnPaint fills the background
 * and draws it centred, shrinking it to fit when needed. UnloadDocument disposes it, so the next
 * load reopens it.
 */
using System.Drawing;
using System.Windows.Forms;

using System.Runtime.InteropServices.ComTypes;

namespace App.Interop
{
	internal class IconViewer : HostedViewControl
	{
		private Icon _image;

		internal IconViewer()
		{ }

		internal override void LoadContent()
		{
			if (_image == null)
			{
				_image = new Icon(this.FilePath);
				this.Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				// Opaque windows
				e.Graphics.FillRectangle(SystemBrushes.Control, this.ClientRectangle);

				if (_image == null)
					return;

				// Natural size is used only when the icon is strictly smaller in both dimensions;
				// an equal width goes to the scaling branch.
				if (_image.Width < this.Width && _image.Height < this.Height)
				{
					int x = (this.Width - _image.Width) / 2;
					int y = (this.Height - _image.Height) / 2;

					e.Graphics.DrawIcon(_image, new Rectangle(x, y, _image.Width, _image.Height));
				}
				else
				{
					// w / h = Image.w / Image.h;
					if ((_image.Width * this.Height) > (_image.Height * this.Width))
					{
						// A relatively wider icon fills the width: a 64x32 icon in a 48x48 control
						// gives rh 24 and y 12.
						int rw = this.Width;
						int rh = _image.Height * rw / _image.Width;
						int y = (this.Height - rh) / 2;
						int x = 0;
						e.Graphics.DrawIcon(_image, new Rectangle(x, y, rw, rh));
					}
					else
					{
						int rh = this.Height;
						int rw = _image.Width * rh / _image.Height;
						int x = (this.Width - rw) / 2;
						int y = 0;
						e.Graphics.DrawIcon(_image, new Rectangle(x, y, rw, rh));
					}
				}
			}
			catch
			{ }
		}

		internal override void UnloadDocument()
		{
			if (_image != null)
			{
				_image.Dispose();
				_image = null;
			}
		}
	}
}
