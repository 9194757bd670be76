// Stand-in for the Windows API under Mono: what ole32's drag loop (DoDragDrop) reads from Mono's
// own windows: the pointer, the buttons and keys as Mono's X driver knows them, and the window
// under the pointer. Not part of the product.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Win32Standin
{
    public static class Dragging
    {
        const int MK_LBUTTON = 0x1, MK_RBUTTON = 0x2, MK_SHIFT = 0x4, MK_CONTROL = 0x8, MK_MBUTTON = 0x10, MK_ALT = 0x20;

        // While the loop runs, the mouse and the keys are the drag's: their messages reach no
        // window (as with Windows' drag loop); Escape is noted.
        class Input : IMessageFilter
        {
            internal bool escape;

            public bool PreFilterMessage(ref Message m)
            {
                bool key = m.Msg >= 0x100 && m.Msg <= 0x109, mouse = m.Msg >= 0x200 && m.Msg <= 0x20E;
                if (m.Msg == 0x100 && (int)m.WParam == (int)Keys.Escape)
                    escape = true;
                return key || mouse;
            }
        }

        // Lets Mono handle what is waiting (its X events among them), then gives the pointer's
        // screen position, the MK_* key state and whether Escape was pressed; returns the
        // deepest window under the pointer (zero where none of the process's windows is).
        public static IntPtr Poll(out int x, out int y, out int keys, out bool escape)
        {
            Input input = new Input();
            Application.AddMessageFilter(input);
            try
            {
                Application.DoEvents();
            }
            finally
            {
                Application.RemoveMessageFilter(input);
            }
            Point at = Control.MousePosition;
            MouseButtons buttons = Control.MouseButtons;
            Keys modifiers = Control.ModifierKeys;
            x = at.X;
            y = at.Y;
            keys = ((buttons & MouseButtons.Left) != 0 ? MK_LBUTTON : 0) | ((buttons & MouseButtons.Right) != 0 ? MK_RBUTTON : 0)
                | ((buttons & MouseButtons.Middle) != 0 ? MK_MBUTTON : 0) | ((modifiers & Keys.Shift) != 0 ? MK_SHIFT : 0)
                | ((modifiers & Keys.Control) != 0 ? MK_CONTROL : 0) | ((modifiers & Keys.Alt) != 0 ? MK_ALT : 0);
            escape = input.escape;
            for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
            {
                Control c = Application.OpenForms[i];
                if (!c.Visible || !c.Bounds.Contains(at))
                    continue;
                for (Control child = c; child != null; child = c.GetChildAtPoint(c.PointToClient(at), GetChildAtPointSkip.Invisible))
                    c = child;
                return c.Handle;
            }
            return IntPtr.Zero;
        }

        // The clipboard format number Mono gives a file drop (CF_HDROP): the managed data objects
        // ask for a format by Mono's number.
        public static int FileDropFormat()
        {
            return DataFormats.GetFormat(DataFormats.FileDrop).Id;
        }
    }
}
