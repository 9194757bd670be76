// Stand-in for the Windows API under Mono: the common controls on screen. Joins the stand-in's
// control models (treeview.c, listview.c, comboex.c) to Mono's own windows: a model attaches
// its window (Attach), whose Control then hands its paint, mouse, keys, scroll bar and size to the
// model's C functions (controls.c); the model draws back through Fill, Frame, Line and Text and
// opens the label edit box (Edit), a lasting text box (Box) and a popup window (Popup). A window
// that is no Control is shown through a Control of the stand-in in its place (Stand). Not part
// of the product.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Win32Standin
{
    public static class Controls
    {
        [DllImport("win32stub")] static extern void win32_control_paint(IntPtr hwnd);
        [DllImport("win32stub")] static extern void win32_control_mouse(IntPtr hwnd, int msg, int keys, int x, int y);
        [DllImport("win32stub")] static extern void win32_control_key(IntPtr hwnd, int vk);
        [DllImport("win32stub")] static extern void win32_control_scroll(IntPtr hwnd, int pos);
        [DllImport("win32stub")] static extern void win32_control_edit_end(IntPtr hwnd, string text);
        [DllImport("win32stub")] static extern void win32_control_size(IntPtr hwnd);
        [DllImport("win32stub")] static extern int win32_mono_window_pos(IntPtr hwnd, out int x, out int y, out int w, out int h, out int cw, out int ch);
        [DllImport("win32stub")] static extern IntPtr GetParent(IntPtr hwnd);

        const TextFormatFlags TextFlags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix |
            TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;

        static readonly Dictionary<IntPtr, Joined> joined = new Dictionary<IntPtr, Joined>();
        // The paint in progress, which Fill, Frame, Line and Text draw on.
        static Graphics graphics;
        static Font font;

        // A window joined to its model: its Control's events go to the model until the handle goes.
        sealed class Joined
        {
            readonly IntPtr hwnd;
            internal readonly Control control;
            VScrollBar bar;
            // Set while the model takes a mouse event or a key: the mouse events that the control
            // raises itself from the notifications the model sends are not new input.
            bool busy;

            internal Joined(IntPtr hwnd, Control control)
            {
                this.hwnd = hwnd;
                this.control = control;
                control.Paint += OnPaint;
                control.MouseDown += OnMouseDown;
                control.MouseMove += OnMouseMove;
                control.MouseUp += OnMouseUp;
                control.MouseWheel += OnMouseWheel;
                control.PreviewKeyDown += OnPreviewKeyDown;
                control.KeyDown += OnKeyDown;
                control.SizeChanged += OnSizeChanged;
                control.HandleDestroyed += OnHandleDestroyed;
            }

            void OnHandleDestroyed(object sender, EventArgs e)
            {
                control.Paint -= OnPaint;
                control.MouseDown -= OnMouseDown;
                control.MouseMove -= OnMouseMove;
                control.MouseUp -= OnMouseUp;
                control.MouseWheel -= OnMouseWheel;
                control.PreviewKeyDown -= OnPreviewKeyDown;
                control.KeyDown -= OnKeyDown;
                control.SizeChanged -= OnSizeChanged;
                control.HandleDestroyed -= OnHandleDestroyed;
                joined.Remove(hwnd);
            }

            void OnPaint(object sender, PaintEventArgs e)
            {
                graphics = e.Graphics;
                font = control.Font;
                try
                {
                    win32_control_paint(hwnd);
                }
                finally
                {
                    graphics = null;
                    font = null;
                }
            }

            void OnMouseDown(object sender, MouseEventArgs e)
            {
                int msg = e.Button == MouseButtons.Left ? 0x201 : e.Button == MouseButtons.Right ? 0x204 : 0;
                // WM_LBUTTONDBLCLK and WM_RBUTTONDBLCLK follow their button's down message.
                Mouse(msg != 0 && e.Clicks > 1 ? msg + 2 : msg, e, 0);
            }

            void OnMouseUp(object sender, MouseEventArgs e)
            {
                Mouse(e.Button == MouseButtons.Left ? 0x202 : e.Button == MouseButtons.Right ? 0x205 : 0, e, 0);
            }

            void OnMouseMove(object sender, MouseEventArgs e)
            {
                Mouse(0x200, e, 0);
            }

            void OnMouseWheel(object sender, MouseEventArgs e)
            {
                Mouse(0x20A, e, e.Delta << 16);
            }

            void Mouse(int msg, MouseEventArgs e, int wheel)
            {
                if (msg == 0 || busy)
                    return;
                MouseButtons buttons = Control.MouseButtons;
                Keys modifiers = Control.ModifierKeys;
                int keys = ((buttons & MouseButtons.Left) != 0 ? 0x1 : 0) | ((buttons & MouseButtons.Right) != 0 ? 0x2 : 0) |
                    ((modifiers & Keys.Shift) != 0 ? 0x4 : 0) | ((modifiers & Keys.Control) != 0 ? 0x8 : 0) |
                    ((buttons & MouseButtons.Middle) != 0 ? 0x10 : 0);
                busy = true;
                try
                {
                    win32_control_mouse(hwnd, msg, keys | wheel, e.X, e.Y);
                }
                finally
                {
                    busy = false;
                }
            }

            // The arrow keys are the control's own, as a common control's WM_GETDLGCODE says;
            // while a popup menu is up they are the menu's.
            void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
            {
                if (!Menus.Tracking && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right))
                    e.IsInputKey = true;
            }

            void OnKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Handled || busy)
                    return;
                busy = true;
                try
                {
                    win32_control_key(hwnd, (int)e.KeyCode);
                }
                finally
                {
                    busy = false;
                }
            }

            void OnSizeChanged(object sender, EventArgs e)
            {
                win32_control_size(hwnd);
            }

            internal void Invalidate()
            {
                control.Invalidate();
            }

            internal void ScrollBar(int total, int page, int pos)
            {
                if (total <= page)
                {
                    // The paint in progress is lost when the bar goes: the control is painted again.
                    if (bar != null && bar.Visible)
                    {
                        bar.Visible = false;
                        control.Invalidate();
                    }
                    return;
                }
                if (bar == null)
                {
                    bar = new VScrollBar();
                    bar.Dock = DockStyle.Right;
                    bar.Scroll += (sender, e) => win32_control_scroll(hwnd, e.NewValue);
                    control.Controls.Add(bar);
                }
                bar.Maximum = total - 1;
                bar.LargeChange = page;
                bar.Value = Math.Max(0, Math.Min(pos, total - page));
                bar.Visible = true;
            }
        }

        // A window that is no Control (a NativeWindow of the control's own): Mono's X11 driver
        // neither moves nor maps it (it looks the window's Control up and throws), so a Control of
        // the stand-in shows it, at its place in the Control that holds it. The window's
        // WM_WINDOWPOSCHANGED, which Mono sends once it has recorded a new place, moves it along.
        sealed class Stand : NativeWindow
        {
            readonly Control face = new Control();

            Stand(IntPtr hwnd, Control holder)
            {
                AssignHandle(hwnd);
                Place();
                holder.Controls.Add(face);
                holder.HandleDestroyed += OnHolderDestroyed;
            }

            internal static Control In(IntPtr hwnd)
            {
                Control holder = Control.FromHandle(GetParent(hwnd));
                return holder == null ? null : new Stand(hwnd, holder).face;
            }

            void Place()
            {
                int x, y, w, h, cw, ch;
                if (win32_mono_window_pos(Handle, out x, out y, out w, out h, out cw, out ch) != 0)
                    face.SetBounds(x, y, w, h);
            }

            // The control destroys its window when its holder's window goes.
            void OnHolderDestroyed(object sender, EventArgs e)
            {
                ((Control)sender).HandleDestroyed -= OnHolderDestroyed;
                ReleaseHandle();
                face.Dispose();
            }

            // The control's own window procedure, first in Mono's list, has answered the message.
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 0x47) // WM_WINDOWPOSCHANGED
                    Place();
            }
        }

        // A text box of a model, which takes Enter and Escape as its own keys.
        class EditBox : TextBox
        {
            protected override bool IsInputKey(Keys keyData)
            {
                return keyData == Keys.Enter || keyData == Keys.Escape || base.IsInputKey(keyData);
            }
        }

        // The label edit box: Enter keeps the text typed, Escape cancels, and leaving the box
        // keeps it, as the common controls' edit box does; the model then closes it.
        sealed class LabelEdit : EditBox
        {
            readonly IntPtr owner;
            bool closed;

            internal LabelEdit(IntPtr owner)
            {
                this.owner = owner;
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
                {
                    e.Handled = true;
                    End(e.KeyCode == Keys.Enter ? Text : null);
                }
                else
                    base.OnKeyDown(e);
            }

            protected override void OnLostFocus(EventArgs e)
            {
                base.OnLostFocus(e);
                End(Text);
            }

            void End(string text)
            {
                if (!closed)
                    win32_control_edit_end(owner, text);
            }

            // Hidden at once, gone once the message that closed it is over.
            internal void Close()
            {
                if (closed)
                    return;
                closed = true;
                bool focused = Focused;
                Hide();
                if (focused && Parent != null)
                    Parent.Focus();
                BeginInvoke((MethodInvoker)Dispose);
            }
        }

        // A window over all others (a combo box's dropped list). While it is open, a press
        // elsewhere in the program is its own, outside its client area, and goes no further, as
        // the common controls' dropped lists hold the mouse.
        sealed class PopupWindow : Control, IMessageFilter
        {
            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    cp.Style = cp.Style & ~0x40000000 | unchecked((int)0x80000000); // WS_POPUP, not WS_CHILD
                    cp.ExStyle |= 0x88; // WS_EX_TOPMOST | WS_EX_TOOLWINDOW
                    return cp;
                }
            }

            // WM_LBUTTONDOWN, WM_RBUTTONDOWN and their non-client forms.
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != 0x201 && m.Msg != 0x204 && m.Msg != 0xA1 && m.Msg != 0xA4)
                    return false;
                Control target = ControlOf(m.HWnd);
                if (target == this || Contains(target))
                    return false;
                Point p = PointToClient(MousePosition);
                OnMouseDown(new MouseEventArgs(m.Msg == 0x201 || m.Msg == 0xA1 ? MouseButtons.Left : MouseButtons.Right, 1, p.X, p.Y, 0));
                return true;
            }

            protected override void OnHandleDestroyed(EventArgs e)
            {
                Application.RemoveMessageFilter(this);
                base.OnHandleDestroyed(e);
            }
        }

        public static void Attach(IntPtr hwnd)
        {
            if (joined.ContainsKey(hwnd))
                return;
            Control control = ControlOf(hwnd) ?? Stand.In(hwnd);
            if (control != null)
                joined[hwnd] = new Joined(hwnd, control);
        }

        // The Control that shows hwnd: its own, or the stand-in's in its place.
        static Control Shown(IntPtr hwnd)
        {
            Joined j;
            return joined.TryGetValue(hwnd, out j) ? j.control : ControlOf(hwnd);
        }

        // The window's Control; none for a window that is no Control, for which Control.FromHandle
        // throws (it takes the window's NativeWindow for a Control's).
        static Control ControlOf(IntPtr hwnd)
        {
            try
            {
                return Control.FromHandle(hwnd);
            }
            catch (InvalidCastException)
            {
                return null;
            }
        }

        public static void Invalidate(IntPtr hwnd)
        {
            Joined j;
            if (joined.TryGetValue(hwnd, out j))
                j.Invalidate();
        }

        public static void ScrollBar(IntPtr hwnd, int total, int page, int pos)
        {
            Joined j;
            if (joined.TryGetValue(hwnd, out j))
                j.ScrollBar(total, page, pos);
        }

        public static IntPtr Edit(IntPtr hwnd, int x, int y, int w, int h, IntPtr text)
        {
            LabelEdit box = new LabelEdit(hwnd);
            box.BorderStyle = BorderStyle.FixedSingle;
            box.Text = Marshal.PtrToStringAnsi(text);
            if (!Put(hwnd, box, x, y, w, h))
                return IntPtr.Zero;
            box.SelectAll();
            box.Focus();
            return box.Handle;
        }

        public static IntPtr Box(IntPtr hwnd, int x, int y, int w, int h)
        {
            EditBox box = new EditBox();
            box.BorderStyle = BorderStyle.None;
            return Put(hwnd, box, x, y, w, h) ? box.Handle : IntPtr.Zero;
        }

        // A text box over the window that shows hwnd, in its font.
        static bool Put(IntPtr hwnd, TextBox box, int x, int y, int w, int h)
        {
            Control owner = Shown(hwnd);
            if (owner == null)
                return false;
            box.Font = owner.Font;
            box.SetBounds(x, y, w, h);
            owner.Controls.Add(box);
            box.BringToFront();
            return true;
        }

        public static IntPtr Popup(IntPtr hwnd, int x, int y, int w, int h)
        {
            Control owner = Shown(hwnd);
            if (owner == null)
                return IntPtr.Zero;
            PopupWindow popup = new PopupWindow();
            popup.Bounds = new Rectangle(owner.PointToScreen(new Point(x, y)), new Size(w, h));
            popup.Show();
            Application.AddMessageFilter(popup);
            return popup.Handle;
        }

        // Hidden at once, gone once the message that closed it is over.
        public static void ClosePopup(IntPtr handle)
        {
            PopupWindow popup = Control.FromHandle(handle) as PopupWindow;
            if (popup == null)
                return;
            Application.RemoveMessageFilter(popup);
            popup.Hide();
            popup.BeginInvoke((MethodInvoker)popup.Dispose);
        }

        public static void CloseEdit(IntPtr box)
        {
            LabelEdit edit = Control.FromHandle(box) as LabelEdit;
            if (edit != null)
                edit.Close();
        }

        // WM_SETTEXT to a label edit box: true when box is one.
        public static bool SetEditText(IntPtr box, IntPtr text)
        {
            LabelEdit edit = Control.FromHandle(box) as LabelEdit;
            if (edit != null)
                edit.Text = Marshal.PtrToStringAnsi(text);
            return edit != null;
        }

        public static void Fill(int x, int y, int w, int h, int color)
        {
            using (SolidBrush brush = new SolidBrush(ColorTranslator.FromWin32(color)))
                graphics.FillRectangle(brush, x, y, w, h);
        }

        public static void Frame(int x, int y, int w, int h, int color)
        {
            using (Pen pen = new Pen(ColorTranslator.FromWin32(color)))
                graphics.DrawRectangle(pen, x, y, w - 1, h - 1);
        }

        public static void Line(int x1, int y1, int x2, int y2, int color)
        {
            using (Pen pen = new Pen(ColorTranslator.FromWin32(color)))
                graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        public static void Text(int x, int y, int w, int h, IntPtr text, int color)
        {
            TextRenderer.DrawText(graphics, Marshal.PtrToStringAnsi(text), font, new Rectangle(x, y, w, h), ColorTranslator.FromWin32(color), TextFlags);
        }

        public static int TextWidth(IntPtr hwnd, IntPtr text)
        {
            Control control = Control.FromHandle(hwnd);
            return control == null ? -1 : TextRenderer.MeasureText(Marshal.PtrToStringAnsi(text), control.Font, Size.Empty, TextFlags).Width;
        }
    }
}
