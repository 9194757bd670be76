/*
 * Hidden native window that passes one kind of message on to a TimerTarget.
 */
using System;
using System.Windows.Forms;

namespace App.Interop
{
	internal class TimerWindow2 : NativeWindow
	{
		internal TimerWindow2(TimerTarget target)
		{
			this.target = target;
		}

		protected override void WndProc(ref Message m)
		{
			// Only message 275 is forwarded, together with its WParam.
			if (m.Msg == 275)
			{
				this.target.OnTimer(m.WParam);
				m.Result = IntPtr.Zero;
			}
			base.WndProc(ref m);
		}

		internal TimerTarget target;
	}
}
