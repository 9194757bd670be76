/*
 * A WinForms control that a native host drives through three interfaces. IFileDocument.Load stores
 * the path, and SetWindow and SetRect store the parent window and the bounds. DoPreview, Unload
 * and SetFocus move their work onto the control's thread with Invoke. DoPreview sets
 * _LayeredWindow, runs the subclass LoadContent, then reparents and positions the control. While
 * that flag is set, each later SetWindow or SetRect repositions the control at once. Unload clears
 * the flag before it hides the control and releases the content.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace App.Interop
{
	internal class HostedViewControl : UserControl, IInPlaceObject, IWindowHost, IFileDocument
	{
		/// <summary>
		/// Set by DoPreview and cleared by Unload; it decides whether stored bounds and parent are
		/// applied to the window.
		/// </summary>
		private bool _LayeredWindow;
		private IntPtr _Handle;
		private Rectangle _Bounds;
		private string _html;

		internal HostedViewControl()
		{
			this.InitializeComponent();

			this.ResizeRedraw = true;
			this.Size = new System.Drawing.Size(350, 450);
			// Reading Handle creates the native window now, which the Invoke calls coming from
			// host threads need.
			IntPtr h = this.Handle;
			this.BackColor = SystemColors.Window;
		}

		private void InitializeComponent()
		{
			this.Name = StringTable.GetString(2389);
			this.Size = new System.Drawing.Size(240, 200);
		}

		private void OnStarted()
		{
			IntPtr hWnd = NativeMethods.SetParent(this.Handle, _Handle);
			this.Bounds = _Bounds;
			this.Visible = true;
		}

		private void OnRaiseStarted()
		{
			if (_LayeredWindow)
				this.Invoke(new MethodInvoker(this.OnStarted));
		}

		int IInPlaceObject.SetWindow(IntPtr hWndParent, ref CaptureArea lprcPosRect)
		{
			_Handle = hWndParent;
			_Bounds = CaptureArea.ToRectangle(lprcPosRect);
			this.OnRaiseStarted();
			return 0;
		}

		int IInPlaceObject.SetRect(ref CaptureArea lprcPosRect)
		{
			_Bounds = CaptureArea.ToRectangle(lprcPosRect);
			this.OnRaiseStarted();
			return 0;
		}

		private void OnInvokeThread()
		{
			try
			{
				this.LoadContent();
			}
			catch (Exception ex)
			{
				// If loading fails, the content is replaced by a read-only text box that shows the
				// exception, and the control is still shown below.
				this.Controls.Clear();
				TextBox msg = new TextBox();
				msg.ReadOnly = true;
				msg.Multiline = true;
				msg.Dock = DockStyle.Fill;
				msg.Text = ex.ToString();
				this.Controls.Add(msg);
			}
			this.OnRaiseStarted();
		}

		int IInPlaceObject.DoPreview()
		{
			_LayeredWindow = true;
			this.Invoke(new MethodInvoker(this.OnInvokeThread));
			return 0;
		}

		private void OnFinish()
		{
			this.Visible = false;
			this.UnloadDocument();
		}

		int IInPlaceObject.Unload()
		{
			_LayeredWindow = false;
			this.Invoke(new MethodInvoker(this.OnFinish));
			return 0;
		}

		private void OnFocusAcquired()
		{
			bool c = this.Focus();
		}

		int IInPlaceObject.SetFocus()
		{
			this.Invoke(new MethodInvoker(this.OnFocusAcquired));
			return 0;
		}

		private IntPtr OnGetWindow()
		{
			return NativeMethods.GetFocus();
		}

		internal void SetForeColor(int color)
		{
			// Takes red from the low byte, green from the next byte and blue from the third, so
			// 0x0000FF gives pure red; the top byte is ignored.
			Color c = Color.FromArgb(color & 0xFF, (color & 0xFF00) >> 8, (color & 0xFF0000) >> 16);
			this.ForeColor = c;
		}

		internal void SetFont(ref DeviceInfoBlock plf)
		{
			Font c = Font.FromLogFont(plf);
			this.Font = c;
		}

		int IInPlaceObject.QueryFocus(out IntPtr phWnd)
		{
			phWnd = IntPtr.Zero;
			phWnd = (IntPtr)this.Invoke(new GetWindowDelegate(this.OnGetWindow));
			// When the control's thread has no focused window, a non-zero code is returned instead
			// of 0.
			if (phWnd == IntPtr.Zero)
				return NativeMethods.SystemIdMinimum;
			return 0;
		}

		uint IInPlaceObject.TranslateAccelerator(ref WindowInfo pmsg)
		{
			return 1u;
		}

		int IWindowHost.GetWindow(ref IntPtr phWnd)
		{
			phWnd = IntPtr.Zero;
			phWnd = this.Handle;
			return 0;
		}

		int IWindowHost.SetContextHelpMode(int enterMode)
		{
			return NativeMethods.SystemIdMinimum;
		}

		protected virtual bool CanLoadDocument()
		{
			return true;
		}

		internal virtual void UnloadDocument()
		{ }

		internal virtual void LoadContent()
		{ }

		internal string FilePath { get { return _html; } }

		int IFileDocument.Load(string html, uint cSize)
		{
			_html = html;
			// The path is kept even when CanLoadDocument refuses; the base class accepts every
			// file.
			if (this.CanLoadDocument())
				return 0;
			return NativeMethods.SystemIdBase;
		}

		internal delegate IntPtr GetWindowDelegate();
		internal delegate void ChangeBackgroundDelegate(int color);
		internal delegate void ChangeForegroundDelegate(int color);
		internal delegate void ChangePointLogFontDelegate(ref DeviceInfoBlock plf);
	}
}
