/*
 * Native structures and callbacks of the shell components that no first-commit file declares:
 * the rectangle and point the windows, popups and captures share, the bitmap and icon records,
 * the tray icon's notify data, animation info and taskbar data.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace App.Interop
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct CaptureArea
	{
		internal int Left;
		internal int Top;
		internal int Right;
		internal int Bottom;

		internal CaptureArea(int left, int top, int right, int bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		internal CaptureArea(Rectangle r) : this(r.Left, r.Top, r.Right, r.Bottom) { }

		internal void SetRect(int left, int top, int right, int bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		internal void Offset(int dx, int dy)
		{
			Left += dx; Right += dx; Top += dy; Bottom += dy;
		}

		internal int Width() { return Right - Left; }
		internal int Height() { return Bottom - Top; }
		internal int getWidth() { return Width(); }
		internal int getHeight() { return Height(); }
		internal bool IsRectEmpty() { return Right <= Left || Bottom <= Top; }
		internal CoordinatePair ToArea() { return new CoordinatePair(Left, Top); }
		internal Rectangle ToRectangle() { return Rectangle.FromLTRB(Left, Top, Right, Bottom); }
		internal static Rectangle ToRectangle(CaptureArea r) { return r.ToRectangle(); }
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CoordinatePair
	{
		internal int X;
		internal int Y;

		internal CoordinatePair(int x, int y) { X = x; Y = y; }
	}

	// BITMAP, as GetObject fills it for a bitmap handle.
	[StructLayout(LayoutKind.Sequential)]
	internal struct BitmapInfo
	{
		internal int Type;
		internal int Width;
		internal int Height;
		internal int WidthBytes;
		internal short Planes;
		internal short BitsPixel;
		internal IntPtr Bits;

		internal int Size { get { return Marshal.SizeOf(typeof(BitmapInfo)); } }
	}

	// ICONINFO, as CreateIconIndirect takes it.
	[StructLayout(LayoutKind.Sequential)]
	internal struct BlendFunction
	{
		internal int IsIcon;
		internal int HotspotX;
		internal int HotspotY;
		internal IntPtr MaskBitmap;
		internal IntPtr ColorBitmap;
	}

	// ANIMATIONINFO (SPI_GETANIMATION).
	[StructLayout(LayoutKind.Sequential)]
	internal struct AppBarData
	{
		internal int StructSize;
		internal int MinAnimate;

		internal int MarshalSize { get { return Marshal.SizeOf(typeof(AppBarData)); } }
	}

	// APPBARDATA (ABM_GETTASKBARPOS): the taskbar's edge and bounds.
	[StructLayout(LayoutKind.Sequential)]
	internal struct MonitorInfo
	{
		internal int StructSize;
		internal IntPtr Window;
		internal int CallbackMessage;
		internal int Edge;
		internal CaptureArea Bounds;
		internal IntPtr Param;
	}

	internal delegate bool WindowProcHandler(IntPtr childHandle, ref CaptureArea trayRect);
}
