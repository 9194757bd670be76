/*
 * The popup notification's internal settings: alignments, font flags, fill and visual styles, the
 * colour scaling of the Office 2003 defaults and the per-popup copy of the settings (PopupState).
 */
using System;
using System.Windows.Forms;

namespace App.Interop
{
	internal enum HAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	[Flags]
	internal enum FontFlags
	{
		None = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		StrikeOut = 8,
	}

	internal enum FillStyle
	{
		Solid = 0,
		Gradient = 1,
		Hatched = 2,
	}

	internal enum VisualKind
	{
		Msn = 0,
		Office2003 = 1,
	}

	// A Win32 colour made lighter (towards white) or darker (towards black) by a fraction.
	internal struct ScaledValue
	{
		internal int Color;

		internal ScaledValue(int color)
		{
			Color = color;
		}

		static int Scale(int color, int shift, float toward, float fraction)
		{
			int c = (color >> shift) & 0xFF;
			return (int)(c + (toward - c) * fraction) << shift;
		}

		internal int Lighten(float fraction)
		{
			return Scale(Color, 0, 255, fraction) | Scale(Color, 8, 255, fraction) | Scale(Color, 16, 255, fraction);
		}

		internal int Darken(float fraction)
		{
			return Scale(Color, 0, 0, fraction) | Scale(Color, 8, 0, fraction) | Scale(Color, 16, 0, fraction);
		}
	}

	// The settings one popup was created with, and its place on the screen.
	internal class PopupState
	{
		internal int Left;
		internal int Top;
		internal int Right;
		internal int Bottom;
		// Cursor of each LogicNP.ShellObjects.ShellPopupAreas value.
		internal IntPtr[] Cursors;

		internal string mHyperlink;
		internal string mText;
		internal int mBackColor;
		internal int mBackColor2;
		internal FillStyle mBackFillStyle;
		internal HatchStyle mBackHatchStyle;
		internal GradientMode mBackGradientMode;
		internal int mGripperColor;
		internal int mGripperColor2;
		internal GradientMode mGripperGradientMode;
		internal int mBorderColor;
		internal int mBorderColor3D;
		internal BorderKind mBorderStyle;
		internal string mTextFontName;
		internal int mTextFontSize;
		internal HAlignment mTextHAlign;
		internal VAlignment mTextVAlign;
		internal FontFlags mTextFontStyle;
		internal int mTextColor;
		internal FontFlags mTextFontStyleHot;
		internal int mTextColorHot;
		internal string mHyperlinkFontName;
		internal int mHyperlinkFontSize;
		internal HAlignment mHyperlinkHAlign;
		internal VAlignment mHyperlinkVAlign;
		internal FontFlags mHyperlinkFontStyle;
		internal int mHyperlinkColor;
		internal FontFlags mHyperlinkFontStyleHot;
		internal int mHyperlinkColorHot;
		internal LayeredSurface mLogoImage = new LayeredSurface();
		internal HAlignment mLogoImageHAlign;
		internal VAlignment mLogoImageVAlign;
		internal bool mLogoImageIsTransparent;
		internal int mLogoImageTransparentColor;
		internal LayeredSurface mBackImage = new LayeredSurface();
		internal StyleKind mBackImageStyle;
		internal HAlignment mBackImageHAlign;
		internal VAlignment mBackImageVAlign;
		internal bool mBackImageIsTransparent;
		internal int mBackImageTransparentColor;
		internal bool mShowCloseWindow;
		internal bool mShowMenuItem;
		internal AnimationKind mAnimStyle;
		internal int mMaxOpacity;
		internal SlideKind mSlideStyle;
		internal VisualKind mVisualStyle;
		internal int mAnimationTime;
		internal int mActiveShowTime;
		internal bool mAllowDrag;
		internal string mySoundFile;

		internal PopupState()
		{
			Cursors = new IntPtr[8];
			for (int i = 0; i < Cursors.Length; i++)
				Cursors[i] = System.Windows.Forms.Cursors.Default.Handle;
			Cursors[2] = Cursors[3] = System.Windows.Forms.Cursors.Hand.Handle;
		}

		internal System.Drawing.Rectangle Bounds
		{
			get { return System.Drawing.Rectangle.FromLTRB(Left, Top, Right, Bottom); }
		}

		internal bool Intersects(CoordinatePair point)
		{
			return point.X >= Left && point.X < Right && point.Y >= Top && point.Y < Bottom;
		}
	}
}
