using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.ShComboBoxControl;
using Xunit;

namespace ShComboBoxTests
{
    /// <summary>The combo box in a form with its handle created, as a program hosts it.</summary>
    sealed class Host : IDisposable
    {
        internal readonly Form Form;
        internal readonly ComboBoxControl Combo;
        internal static int TrialNotices;

        internal Host(Action<ComboBoxControl> setUp = null)
        {
            // The shell objects are released by their finalizers when the test domain unloads,
            // not through the forms' synchronization context.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            Form = new Form();
            // The control's creation runs the trial check; now and then it shows its notice as a
            // modal dialog, which is closed here as a user would close it.
            var closer = new Timer { Interval = 50 };
            closer.Tick += (s, e) =>
            {
                foreach (Form notice in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "TrialNoticeForm").ToList())
                {
                    TrialNotices++;
                    notice.Close();
                }
            };
            closer.Start();
            Combo = new ComboBoxControl();
            closer.Dispose();
            setUp?.Invoke(Combo);
            Form.Controls.Add(Combo);
            Form.CreateControl();
            IntPtr handle = Combo.Handle;
            Assert.True(Combo.IsHandleCreated);
        }

        internal List<ComboBoxItem> Items()
        {
            var items = new List<ComboBoxItem>();
            ComboBoxItem item = Combo.SelectedItem;
            while (item.PreviousItem != null) item = item.PreviousItem;
            for (; item != null; item = item.NextItem) items.Add(item);
            return items;
        }

        /// <summary>The extended combo box window inside the control, to send it the user's keys.</summary>
        internal IntPtr ComboWindow => ((NativeWindow)typeof(ComboBoxControl).GetField("treeWindow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Combo)).Handle;

        /// <summary>Types path into the edit child and presses Enter, as a user selects a folder.</summary>
        internal void TypePath(string path)
        {
            IntPtr edit = SendMessage(ComboWindow, 0x407 /*CBEM_GETEDITCONTROL*/, IntPtr.Zero, IntPtr.Zero);
            SendMessage(edit, 0xC /*WM_SETTEXT*/, IntPtr.Zero, path);
            SendMessage(edit, 0x100 /*WM_KEYDOWN*/, (IntPtr)0x0D /*VK_RETURN*/, IntPtr.Zero);
        }

        internal string SelectedPath => Combo.SelectedItem.Path;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("shell32.dll")]
        internal static extern int SHGetSpecialFolderLocation(IntPtr owner, int folder, out IntPtr pidl);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern bool SHGetPathFromIDList(IntPtr pidl, System.Text.StringBuilder path);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        public void Dispose() => Form.Dispose();
    }

    public class ShComboBoxTests : IDisposable
    {
        static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        readonly List<string> made = new List<string>();

        public void Dispose()
        {
            foreach (string path in made) Directory.Delete(path, true);
        }

        string NewFolders(params string[] names)
        {
            string path = Path.Combine(Path.GetTempPath(), "shcombo-" + Guid.NewGuid().ToString("N"));
            made.Add(path);
            foreach (string name in names) path = Path.Combine(path, name);
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void DropDownHoldsTheDesktopItsChildrenAndTheDrives()
        {
            using (var host = new Host())
            {
                List<ComboBoxItem> items = host.Items();
                Assert.Equal(0, items[0].ItemIndex);
                Assert.Equal(0, items[0].ItemIndent);
                Assert.True(items[0].Selected);
                ComboBoxItem root = items.Single(i => i.Path == "/");
                Assert.Equal(1, root.ItemIndent);
                Assert.Contains(items, i => i.Path == Home && i.ItemIndent == 1);
                string[] drives = Directory.GetDirectories("/").OrderBy(d => d, StringComparer.Ordinal).ToArray();
                Assert.Equal(drives, items.Skip(root.ItemIndex + 1).Take(drives.Length).Select(i => i.Path).OrderBy(d => d, StringComparer.Ordinal));
                Assert.All(items.Skip(root.ItemIndex + 1).Take(drives.Length), i => Assert.Equal(2, i.ItemIndent));
                Assert.Equal(drives.Length, root.Children);
            }
        }
    
        [Fact]
        public void SelectingAPathListsItsAncestorChain()
        {
            string deep = NewFolders("a", "b");
            string other = NewFolders("c");
            using (var host = new Host())
            {
                int drives = host.Items().Count;
                host.TypePath(deep);
                Assert.Equal(deep, host.SelectedPath);
                List<ComboBoxItem> items = host.Items();
                // Under the drive that holds it, each folder down to the selected one, one level deeper each.
                var chain = new List<string>();
                for (string p = deep; Path.GetDirectoryName(p) != "/"; p = Path.GetDirectoryName(p)) chain.Insert(0, p);
                ComboBoxItem drive = items.Single(i => i.Path == Path.GetDirectoryName(chain[0]) && i.ItemIndent == 2);
                Assert.Equal(chain, items.Skip(drive.ItemIndex + 1).Take(chain.Count).Select(i => i.Path));
                Assert.Equal(Enumerable.Range(3, chain.Count), items.Skip(drive.ItemIndex + 1).Take(chain.Count).Select(i => i.ItemIndent));
                Assert.Equal(drives + chain.Count, items.Count);

                host.TypePath(other);
                items = host.Items();
                Assert.Equal(drives + chain.Count - 1, items.Count);
                Assert.DoesNotContain(items, i => i.Path == deep);
                Assert.True(items.Single(i => i.Path == other).Selected);
            }
        }
    
        [Fact]
        public void PickingAnItemFromTheDroppedListSelectsIt()
        {
            string folder = NewFolders("a");
            using (var host = new Host())
            {
                var seen = new List<string>();
                host.Combo.ListDropDown += (s, e) => seen.Add("dropdown");
                host.Combo.ListClosed += (s, e) => seen.Add("closed");
                host.Combo.ItemSelected += (s, e) => seen.Add("selected " + host.SelectedPath);
                host.TypePath(folder);
                Host.SendMessage(host.ComboWindow, 0x14F /*CB_SHOWDROPDOWN*/, (IntPtr)1, IntPtr.Zero);
                Host.SendMessage(host.ComboWindow, 0x100 /*WM_KEYDOWN*/, (IntPtr)0x26 /*VK_UP*/, IntPtr.Zero);
                Host.SendMessage(host.ComboWindow, 0x100 /*WM_KEYDOWN*/, (IntPtr)0x0D /*VK_RETURN*/, IntPtr.Zero);
                string parent = Path.GetDirectoryName(folder);
                Assert.Equal(new[] { "dropdown", "selected " + parent, "closed" }, seen);
                Assert.DoesNotContain(host.Items(), i => i.Path == folder);
            }
        }

        [Fact]
        public void APathTypedIntoTheEditChildIsSelected()
        {
            string folder = NewFolders("a");
            using (var host = new Host())
            {
                host.TypePath(folder);
                Assert.Equal(folder, host.SelectedPath);

                // A path that is not there leaves the selection and the list as they were, unannounced.
                int count = host.Items().Count, changes = 0;
                host.Combo.SelectionChanged += (s, e) => changes++;
                host.TypePath(folder + "-missing");
                Assert.Equal(folder, host.SelectedPath);
                Assert.Equal(count, host.Items().Count);
                Assert.Equal(0, changes);
            }
        }

        [Fact]
        public void ASpecialFolderIsSelectedByItsId()
        {
            using (var host = new Host())
            {
                host.Combo.SpecialFolder = SpecialFolders.PROFILE;
                Assert.Equal(Home, host.SelectedPath);
                Assert.Equal(SpecialFolders.PROFILE, host.Combo.SpecialFolder);
            }
        }

        /// <summary>A folder tree as the combo box sees it: a control with SetPIDLS.</summary>
        public class LinkedTree : Control
        {
            public readonly List<string> Paths = new List<string>();
            public void SetPIDLS(object pidl)
            {
                var path = new System.Text.StringBuilder(260);
                Host.SHGetPathFromIDList((IntPtr)pidl, path);
                Paths.Add(path.ToString());
            }
        }

        [Fact]
        public void LinkedControlsFollowEachOther()
        {
            string folder = NewFolders("a");
            using (var host = new Host())
            {
                var tree = new LinkedTree();
                host.Combo.SetFLink(tree);
                host.TypePath(folder);
                Assert.Equal(new[] { folder }, tree.Paths);

                // A folder set by a linked control (the file list calls SetUShB) is not sent back.
                Host.SHGetSpecialFolderLocation(IntPtr.Zero, 0x28 /*CSIDL_PROFILE*/, out IntPtr home);
                typeof(ComboBoxControl).GetMethod("SetUShB").Invoke(host.Combo, new object[] { home });
                Marshal.FreeCoTaskMem(home);
                Assert.Equal(Home, host.SelectedPath);
                Assert.Single(tree.Paths);
            }
        }

        [Fact]
        public void CustomItemsAreListedUnderTheirParentAndRemovedByName()
        {
            using (var host = new Host())
            {
                var added = new List<string>();
                var deleting = new List<string>();
                host.Combo.ItemAdded += (s, e) => added.Add(e.Item.Text);
                host.Combo.ItemDeleting += (s, e) => deleting.Add(e.Item.Text);
                ComboBoxItem underDesktop = host.Combo.AddCustomItem("Mine", 0, CustomItemParents.Desktop);
                ComboBoxItem atEnd = host.Combo.AddCustomItem("Last", 0, CustomItemParents.None);
                List<ComboBoxItem> items = host.Items();
                Assert.True(underDesktop.IsCustom);
                Assert.Equal(string.Empty, underDesktop.Path);
                Assert.Equal(1, underDesktop.ItemIndent);
                Assert.Equal(items.Count - 2, underDesktop.ItemIndex);
                Assert.Equal(items.Count - 1, atEnd.ItemIndex);
                Assert.Equal(0, atEnd.ItemIndent);
                Assert.Equal(items.Count - 2, items[0].Children);
                Assert.Equal(new[] { "Mine", "Last" }, added);

                // A custom item picked from the list is selected alone.
                Host.SendMessage(host.ComboWindow, 0x14F /*CB_SHOWDROPDOWN*/, (IntPtr)1, IntPtr.Zero);
                foreach (ComboBoxItem item in items)
                    Host.SendMessage(host.ComboWindow, 0x100 /*WM_KEYDOWN*/, (IntPtr)0x28 /*VK_DOWN*/, IntPtr.Zero);
                Host.SendMessage(host.ComboWindow, 0x100 /*WM_KEYDOWN*/, (IntPtr)0x0D /*VK_RETURN*/, IntPtr.Zero);
                Assert.True(host.Combo.SelectedItem.IsCustom);
                Assert.Equal("Last", host.Combo.SelectedItem.Text);

                Assert.True(host.Combo.RemoveCustomItem("Mine"));
                Assert.False(host.Combo.RemoveCustomItem("Mine"));
                Assert.Equal(new[] { "Mine" }, deleting);
                Assert.Equal(items.Count - 1, host.Items().Count);
            }
        }

        [Fact]
        public void AComboBoxThatIsNotEditableHasNoEditChild()
        {
            using (var host = new Host(c => c.Editable = false))
                Assert.Equal(IntPtr.Zero, Host.SendMessage(host.ComboWindow, 0x407 /*CBEM_GETEDITCONTROL*/, IntPtr.Zero, IntPtr.Zero));
        }
    }
}
