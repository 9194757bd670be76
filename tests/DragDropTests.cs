using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using LogicNP.FolderViewControl;
using Xunit;

namespace Tests
{
    // Drags between the folder tree and the file list, shown side by side on one form as the
    // example shows them, made as a user makes them: the pointer and the button are the X
    // server's own (the X test extension), the drag starts when the held button moves past the
    // drag threshold, and the stand-in's drag loop follows the pointer onto the other window
    // until the button is released.
    public class DragDropTests : IDisposable
    {
        private readonly string dir;

        public DragDropTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "dragtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(At("alpha"));
            Directory.CreateDirectory(At("beta"));
            Directory.CreateDirectory(At("files"));
            File.WriteAllText(Path.Combine(At("alpha"), "in.txt"), "x");
            File.WriteAllText(Path.Combine(At("files"), "a.txt"), "a");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string At(string name)
        {
            return Path.Combine(dir, name);
        }

        private static void Pump()
        {
            for (int i = 0; i < 20; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // The tree (over the test folder) left of the list (over its "files" folder) on a shown
        // form; the licence checks' about boxes are closed as a user would.
        private void Run(Action<FolderView, FileView> body)
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            using (Form form = new Form { ClientSize = new Size(600, 400) })
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                closer.Tick += (sender, e) =>
                {
                    foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                        if (f.GetType().Name == "AboutForm")
                            f.Close();
                };
                closer.Start();
                FolderView tree = new FolderView { Dock = DockStyle.Left, Width = 250 };
                FileView list = new FileView { Dock = DockStyle.Fill };
                form.Controls.Add(list);
                form.Controls.Add(tree);
                form.Show();
                tree.RootFolder = dir;
                list.CurrentFolder = At("files");
                for (int i = 0; i < 5; i++)
                    Pump();
                body(tree, list);
            }
        }

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")]
        static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")]
        static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libX11.so.6")]
        static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")]
        static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child, out int rootX, out int rootY, out int x, out int y, out uint mask);
        [DllImport("libXtst.so.6")]
        static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
        [DllImport("libXtst.so.6")]
        static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, IntPtr delay);
        [DllImport("libXtst.so.6")]
        static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, IntPtr delay);

        // The left button pressed at from, the pointer moved onto to in steps (the control starts
        // the drag once it passes the threshold, in this thread's message loop) and the button
        // released there; then the pointer goes back where it was. A drag loop still running 20 s
        // after the release is ended with Escape and fails the test; one that does not end then
        // either ends the run.
        private static void Drag(Point from, Point to)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero), root, child;
            int x, y, unused;
            uint mask;
            XQueryPointer(display, XDefaultRootWindow(display), out root, out child, out x, out y, out unused, out unused, out mask);
            XTestFakeMotionEvent(display, -1, from.X, from.Y, IntPtr.Zero);
            XTestFakeButtonEvent(display, 1, true, IntPtr.Zero);
            XFlush(display);
            for (int i = 0; i < 200 && Control.MouseButtons != MouseButtons.Left; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            bool late = false, released = false;
            using (ManualResetEvent over = new ManualResetEvent(false))
            {
                Thread user = new Thread(() =>
                {
                    for (int i = 1; i <= 10; i++)
                    {
                        Thread.Sleep(50);
                        XTestFakeMotionEvent(display, -1, from.X + (to.X - from.X) * i / 10, from.Y + (to.Y - from.Y) * i / 10, IntPtr.Zero);
                        XFlush(display);
                    }
                    Thread.Sleep(300);
                    XTestFakeButtonEvent(display, 1, false, IntPtr.Zero);
                    XFlush(display);
                    released = true;
                    if (over.WaitOne(20000))
                        return;
                    late = true;
                    uint escape = XKeysymToKeycode(display, (IntPtr)0xFF1B);
                    XTestFakeKeyEvent(display, escape, true, IntPtr.Zero);
                    XTestFakeKeyEvent(display, escape, false, IntPtr.Zero);
                    XFlush(display);
                    if (!over.WaitOne(10000))
                        Environment.Exit(1);
                });
                user.Start();
                while (!released)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(10);
                }
                over.Set();
                user.Join();
            }
            XTestFakeMotionEvent(display, -1, x, y, IntPtr.Zero);
            XCloseDisplay(display);
            Pump();
            Assert.False(late, "the drag loop did not end when the button was released");
        }

        [DllImport("user32.dll")]
        static extern IntPtr GetFocus();

        // A right click at the point, made as a user makes it; then the pointer goes back where it
        // was, as after a drag.
        private static void RightClick(Point at)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero), root, child;
            int x, y, unused;
            uint mask;
            XQueryPointer(display, XDefaultRootWindow(display), out root, out child, out x, out y, out unused, out unused, out mask);
            XTestFakeMotionEvent(display, -1, at.X, at.Y, IntPtr.Zero);
            XTestFakeButtonEvent(display, 3, true, IntPtr.Zero);
            XTestFakeButtonEvent(display, 3, false, IntPtr.Zero);
            XFlush(display);
            Pump();
            XTestFakeMotionEvent(display, -1, x, y, IntPtr.Zero);
            XCloseDisplay(display);
            Pump();
        }

        private static Point Middle(Control control, Rectangle bounds)
        {
            return control.PointToScreen(new Point(bounds.Left + 10, bounds.Top + bounds.Height / 2));
        }

        const int LVM_GETITEMRECT = 0x100E;

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, ref Rectangle lp);

        // The screen point on the list's item of that name.
        private static Point ItemPoint(FileView list, string name)
        {
            Rectangle r = new Rectangle(); // RECT: left, top, right, bottom (LVIR_BOUNDS)
            SendMessage(list.Handle, LVM_GETITEMRECT, (IntPtr)list.GetItemFromName(name).Index, ref r);
            return Middle(list, new Rectangle(r.X, r.Y, r.Width - r.X, r.Height - r.Y));
        }

        [Fact]
        public void AFolderNodeDraggedOntoAnotherNodeMovesThereWhenTheDropHandlerAsksForAMove()
        {
            Run((tree, list) =>
            {
                string started = null, over = null, dropped = null;
                tree.FolderViewDragStart += (sender, e) => started = e.Node.Path;
                tree.FolderViewDragOver += (sender, e) => over = e.Node == null ? over : e.Node.Path;
                tree.FolderViewDragDrop += (sender, e) =>
                {
                    dropped = e.Node.Path;
                    e.Effect = DragDropEffects.Move;
                };
                Point from = Middle(tree, tree.GetNode(At("alpha"), true).GetBounds(true));
                Point to = Middle(tree, tree.GetNode(At("beta"), true).GetBounds(true));

                Drag(from, to);

                Assert.Equal(At("alpha"), started);
                Assert.Equal(At("beta"), over);
                Assert.Equal(At("beta"), dropped);
                Assert.True(File.Exists(Path.Combine(At("beta"), "alpha", "in.txt")));
                Assert.False(Directory.Exists(At("alpha")));
            });
        }

        [Fact]
        public void FilesDraggedFromTheListOntoATreeNodeAreCopiedIntoThatFolder()
        {
            Run((tree, list) =>
            {
                string[] formats = null;
                list.FileViewDragStart += (sender, e) => formats = e.Data.GetFormats();
                list.GetItemFromName("a.txt").Selected = true;
                Point from = ItemPoint(list, "a.txt");
                Point to = Middle(tree, tree.GetNode(At("beta"), true).GetBounds(true));

                Drag(from, to);

                Assert.Contains(DataFormats.FileDrop, formats);
                Assert.True(File.Exists(Path.Combine(At("beta"), "a.txt")));
                Assert.True(File.Exists(Path.Combine(At("files"), "a.txt")));
            });
        }

        [Fact]
        public void AFolderNodeDraggedOntoTheListIsCopiedIntoTheListsFolder()
        {
            Run((tree, list) =>
            {
                bool over = false, dropped = false;
                list.FileViewDragOver += (sender, e) => over = true;
                list.FileViewDragDrop += (sender, e) => dropped = true;
                Point from = Middle(tree, tree.GetNode(At("alpha"), true).GetBounds(true));
                Point to = list.PointToScreen(new Point(list.ClientSize.Width / 2, list.ClientSize.Height - 20));

                Drag(from, to);

                Assert.True(over);
                Assert.True(dropped);
                Assert.True(File.Exists(Path.Combine(At("files"), "alpha", "in.txt")));
                Assert.True(Directory.Exists(At("alpha")));
                Assert.Contains("alpha", list.Items.Cast<ListItem>().Select(i => i.DisplayName));
            });
        }

        [Fact]
        public void ARightClickGivesTheTreeOrTheListTheFocus()
        {
            Run((tree, list) =>
            {
                int menus = 0;
                tree.PopupContextMenu += (sender, e) => { menus++; e.Cancel = true; };
                list.PopupContextMenu += (sender, e) => { menus++; e.Cancel = true; };
                tree.Focus();
                RightClick(ItemPoint(list, "a.txt"));
                Assert.Equal(list.Handle, GetFocus());
                RightClick(Middle(tree, tree.GetNode(At("beta"), true).GetBounds(true)));
                Assert.Equal(tree.Handle, GetFocus());
                Assert.Equal(2, menus);
            });
        }
    }
}
