// Stand-in for the Windows API under Mono: the shell's progress dialog (IProgressDialog in
// shellobjects.c) as a plain window through Mono's own windows. Not part of the product.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Win32Standin
{
    public static class Progress
    {
        // The dialog runs on a thread of its own, as the shell's does, so that it paints and takes
        // its Cancel click while the caller works. flags are StartProgressDialog's; the window's
        // handle is returned.
        public static IntPtr Show(int flags)
        {
            IntPtr handle = IntPtr.Zero;
            using (ManualResetEvent created = new ManualResetEvent(false))
            {
                Thread thread = new Thread(delegate ()
                {
                    ProgressWindow window = new ProgressWindow(flags);
                    handle = window.Handle;
                    created.Set();
                    Application.Run(window);
                });
                thread.IsBackground = true;
                thread.Start();
                created.WaitOne();
                ((ProgressWindow)Control.FromHandle(handle)).Thread = thread;
            }
            return handle;
        }

        // The title, the three lines (UTF-8) and the progress, as the dialog's object holds them.
        public static void Update(IntPtr window, IntPtr title, IntPtr line1, IntPtr line2, IntPtr line3, long completed, long total)
        {
            ProgressWindow form = (ProgressWindow)Control.FromHandle(window);
            string[] text = { Marshal.PtrToStringAnsi(title), Marshal.PtrToStringAnsi(line1), Marshal.PtrToStringAnsi(line2), Marshal.PtrToStringAnsi(line3) };
            int value = total > 0 ? (int)(1000.0 * completed / total) : 0;
            form.BeginInvoke((MethodInvoker)delegate { form.SetState(text, value); });
        }

        public static int Cancelled(IntPtr window)
        {
            return ((ProgressWindow)Control.FromHandle(window)).Cancelled ? 1 : 0;
        }

        public static void Close(IntPtr window)
        {
            ProgressWindow form = (ProgressWindow)Control.FromHandle(window);
            form.Invoke((MethodInvoker)form.Close);
            form.Thread.Join();
        }

        class ProgressWindow : Form
        {
            readonly Label[] lines = { new Label(), new Label(), new Label() };
            readonly ProgressBar bar = new ProgressBar();
            internal volatile bool Cancelled;
            internal Thread Thread;

            internal ProgressWindow(int flags)
            {
                Button cancel = new Button();
                ClientSize = new Size(360, 140);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = MaximizeBox = false;
                for (int i = 0; i < 3; i++)
                    lines[i].SetBounds(8, 8 + 20 * i, 344, 18);
                bar.SetBounds(8, 72, 344, 16);
                bar.Maximum = 1000;
                bar.Visible = (flags & 0x10) == 0; // PROGDLG_NOPROGRESSBAR
                if ((flags & 0x20) != 0) // PROGDLG_MARQUEEPROGRESS
                    bar.Style = ProgressBarStyle.Marquee;
                cancel.Text = "Cancel";
                cancel.SetBounds(277, 104, 75, 26);
                cancel.Visible = (flags & 0x40) == 0; // PROGDLG_NOCANCEL
                cancel.Click += delegate { Cancelled = true; };
                Controls.AddRange(lines);
                Controls.AddRange(new Control[] { bar, cancel });
            }

            internal void SetState(string[] text, int value)
            {
                Text = text[0];
                for (int i = 0; i < 3; i++)
                    lines[i].Text = text[i + 1];
                bar.Value = value;
            }
        }
    }
}
