using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.FolderViewControl;
using Xunit;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    // The folder tree as a program uses it: a FolderView hosted on a form whose handle is
    // created, over a directory the test makes. The licence checks in the constructor and in the
    // message posted at handle creation run as they do in the program.
    public class FolderViewTests : IDisposable
    {
        private readonly string dir;

        // The folder tree draws its check-box strip with the visual style (it has no other strip
        // to show), so the test assembly starts Windows Forms with visual styles on, as the program
        // does, before any test shows a control. Mono's visual styles on Linux are its GTK+
        // engine, which Windows Forms chooses once, from MONO_VISUAL_STYLES.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseVisualStyles()
        {
            if (Environment.GetEnvironmentVariable("MONO_VISUAL_STYLES") == null)
                Environment.SetEnvironmentVariable("MONO_VISUAL_STYLES", "gtkplus");
            System.Windows.Forms.Application.EnableVisualStyles();
        }

        public FolderViewTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "fvtest-" + Guid.NewGuid().ToString("N"));
            foreach (string sub in new[] { "beta", "alpha", Path.Combine("gamma", "inner"), ".secret" })
                Directory.CreateDirectory(Path.Combine(dir, sub));
            File.WriteAllText(Path.Combine(dir, "file.txt"), "x");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string At(string name)
        {
            return Path.Combine(dir, name);
        }

        private static void Run(Action<FolderView> body)
        {
            // The shell objects the view holds are released by their finalizers when the test
            // domain unloads, after the forms are gone, so they are not tied to the forms'
            // synchronization context.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            using (Form form = new Form())
            using (CloseAboutBoxes())
            {
                FolderView view = new FolderView();
                view.Dock = DockStyle.Fill;
                form.Controls.Add(view);
                form.CreateControl();
                IntPtr handle = view.Handle;
                for (int i = 0; i < 5; i++)
                    System.Windows.Forms.Application.DoEvents();
                body(view);
            }
        }

        // The licence check shows the trial about box now and then; it is closed as a user would.
        private static System.Windows.Forms.Timer CloseAboutBoxes()
        {
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (sender, e) =>
            {
                foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "AboutForm")
                        f.Close();
            };
            closer.Start();
            return closer;
        }

        private static List<string> Children(FOVTreeNode node)
        {
            return node.GetChildNodes(true).Cast<FOVTreeNode>().Select(n => n.Text).ToList();
        }

        [Fact]
        public void RootFolderShowsOneNodePerSubFolder()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                FOVTreeNode root = view.GetFirstNode();
                Assert.Equal(dir, root.Path);
                Assert.Equal(new[] { ".secret", "alpha", "beta", "gamma" }, Children(root));
                System.Collections.IEnumerator walk = root.GetChildNodes(true).GetEnumerator();
                while (walk.MoveNext()) { }
                Assert.False(walk.MoveNext());
            });
        }

        [Fact]
        public void ResetToDesktopShowsTheDesktopWithTheFileSystemRoot()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.ResetToDesktop();
                FOVTreeNode desktop = view.GetFirstNode();
                Assert.Contains("/", desktop.GetChildNodes(true).Cast<FOVTreeNode>().Select(n => n.Path));
            });
        }

        [Fact]
        public void AutoUpdateShowsARenameMadeThroughTheShellInAnotherView()
        {
            Run(view =>
            {
                FolderView other = new FolderView();
                view.Parent.Controls.Add(other);
                IntPtr handle = other.Handle;
                view.RootFolder = dir;
                other.RootFolder = dir;
                view.ShowHiddenObjects = other.ShowHiddenObjects = false;

                view.GetNode(At("beta"), true).DisplayName = "delta";
                for (int i = 0; i < 5; i++)
                    System.Windows.Forms.Application.DoEvents();

                Assert.True(other.AutoUpdate);
                Assert.Equal(new[] { "alpha", "delta", "gamma" }, Children(other.GetFirstNode()));
            });
        }

        [Fact]
        public void AutoUpdateShowsAFolderMadeOnDisk()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.ShowHiddenObjects = false;

                Directory.CreateDirectory(At("delta"));
                // The file system's notice comes from the stand-in's watcher thread.
                for (int i = 0; i < 300 && Children(view.GetFirstNode()).Count < 4; i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }

                Assert.Equal(new[] { "alpha", "beta", "delta", "gamma" }, Children(view.GetFirstNode()));
            });
        }

        [Fact]
        public void ExecuteShellCommandDeletesTheFolderAndItsNodeGoes()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.ShowHiddenObjects = false;

                Assert.True(view.GetNode(At("beta"), true).ExecuteShellCommand(ShellCommands.Delete));
                for (int i = 0; i < 5; i++)
                    System.Windows.Forms.Application.DoEvents();

                Assert.False(Directory.Exists(At("beta")));
                Assert.Equal(new[] { "alpha", "gamma" }, Children(view.GetFirstNode()));
            });
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wp, IntPtr lp);

        [Fact]
        public void PopupContextMenuOffersTheShellVerbsOfTheNode()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                List<string> verbs = null;
                string node = null;
                view.PopupContextMenu += (sender, e) =>
                {
                    node = e.Node.Path;
                    verbs = Enumerable.Range(0, e.ShellMenu.ItemCount).Select(i => e.ShellMenu.GetItem(i).CommandStr).ToList();
                    // The menu pops up next, modal; the user dismisses it with Escape.
                    PostMessage(view.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)0x1B /* VK_ESCAPE */, IntPtr.Zero);
                };

                view.GetNode(At("alpha"), true).DisplayShellMenu(new System.Drawing.Point(1, 1));

                Assert.Equal(At("alpha"), node);
                Assert.Contains("delete", verbs);
                Assert.Contains("rename", verbs);
            });
        }

        [Fact]
        public void FolderBrowserDialogReturnsThePathSelectedInIt()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            using (LogicNP.FolderViewControl.FolderBrowserDialog dialog = new LogicNP.FolderViewControl.FolderBrowserDialog())
            using (System.Windows.Forms.Timer ok = new System.Windows.Forms.Timer())
            using (CloseAboutBoxes())
            {
                dialog.RootFolderPath = dir;
                ok.Interval = 200;
                ok.Tick += (sender, e) =>
                {
                    ok.Stop();
                    dialog.FolderView.SelectNode(Path.Combine(dir, "gamma", "inner"), true);
                    ((FolderBrowserDialogForm)dialog.FolderBrowserDialogForm).btnOK.PerformClick();
                };
                ok.Start();

                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Equal(Path.Combine(dir, "gamma", "inner"), dialog.SelectedPath);
            }
        }

        [Fact]
        public void SelectNodeSelectsANestedPathAndRaisesAfterSelect()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                string selected = null;
                view.AfterSelect += (sender, e) => selected = e.Node.Path;

                Assert.True(view.SelectNode(Path.Combine(dir, "gamma", "inner"), true));
                Assert.Equal(Path.Combine(dir, "gamma", "inner"), view.SelectedNode.Path);
                Assert.Equal(Path.Combine(dir, "gamma", "inner"), selected);
                Assert.Equal(At("gamma"), view.SelectedNode.Parent.Path);
            });
        }

        [Fact]
        public void GoUpSelectsTheParentOfTheSelectedNodeAndStopsAtTheRoot()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.SelectNode(Path.Combine(dir, "gamma", "inner"), true);

                view.GoUp();
                Assert.Equal(At("gamma"), view.SelectedNode.Path);
                view.GoUp();
                view.GoUp();
                Assert.Equal(dir, view.SelectedNode.Path);
            });
        }

        [Fact]
        public void SetSpecialFolderAsRootShowsTheSpecialFolder()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.SetSpecialFolderAsRoot(SpecialFolders.PROFILE);
                Assert.Equal(Environment.GetEnvironmentVariable("HOME"), view.GetFirstNode().Path);
            });
        }

        [Fact]
        public void DeleteTakesTheNodeOutAndLeavesTheFolder()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                FOVTreeNode gamma = view.GetNode(At("gamma"), true);

                view.GetNode(Path.Combine(dir, "gamma", "inner"), true).Delete();

                Assert.Empty(Children(gamma));
                Assert.False(gamma.HasChildren);
                Assert.True(Directory.Exists(Path.Combine(dir, "gamma", "inner")));
            });
        }

        [Fact]
        public void BeforeSelectAndBeforeExpandHandlersCancel()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.BeforeSelect += (sender, e) => e.Cancel = true;
                view.BeforeExpand += (sender, e) => e.Cancel = e.Node.Path == At("gamma");
                FOVTreeNode gamma = view.GetNode(At("gamma"), true);

                gamma.Selected = true;
                gamma.Expanded = true;

                Assert.Equal(dir, view.SelectedNode.Path);
                Assert.False(gamma.Expanded);
            });
        }

        [Fact]
        public void NodesVisibleNodesAndHitTestWalkTheTreeInDisplayOrder()
        {
            Run(view =>
            {
                view.ShowHiddenObjects = false;
                view.RootFolder = dir;
                view.GetNode(At("gamma"), true).Expanded = true;
                string root = Path.GetFileName(dir);

                Assert.Equal(new[] { root, "alpha", "beta", "gamma", "inner" }, view.VisibleNodes.Cast<FOVTreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { root, "alpha", "beta", "gamma", "inner" }, view.Nodes.Cast<FOVTreeNode>().Select(n => n.Text));
                Assert.Equal("inner", view.GetLastNode().Text);

                HitTestInformation where = 0;
                int rowHeight = view.NodeHeight;
                Assert.Equal("gamma", view.HitTest(ref where, 60, 3 * rowHeight + 2).Text);
                Assert.Null(view.HitTest(ref where, 60, 40 * rowHeight));
            });
        }

        [Fact]
        public void PathsOutsideTheRootOrMissingAreNotFound()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                Assert.False(view.SelectNode(Path.GetTempPath(), true));
                Assert.Null(view.GetNode(At("missing"), true));
                Assert.Null(view.Utilities.GetShellIconFromPath(At("missing"), ShellIconTypes.Small));
                Assert.Throws<ArgumentNullException>(() => view.SelectNode((PIDL)null, true));
            });
        }

        [Fact]
        public void ShowFilesAndShowHiddenObjectsFilterTheChildren()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.ShowFiles = true;
                Assert.Equal(new[] { ".secret", "alpha", "beta", "gamma", "file.txt" }, Children(view.GetFirstNode()));
                view.ShowFiles = false;
                view.ShowHiddenObjects = false;
                Assert.Equal(new[] { "alpha", "beta", "gamma" }, Children(view.GetFirstNode()));
            });
        }

        [Fact]
        public void CompareNodesOrdersTheChildrenWhenBeforeNodeSortAsksForIt()
        {
            Run(view =>
            {
                view.ShowHiddenObjects = false;
                view.BeforeNodeSort += (sender, e) => e.SortMethod = SortMethods.Custom;
                view.CompareNodes += (sender, e) => e.Comparison = -string.Compare(e.Node1.Text, e.Node2.Text);
                view.RootFolder = dir;
                Assert.Equal(new[] { "gamma", "beta", "alpha" }, Children(view.GetFirstNode()));
            });
        }

        [Fact]
        public void LabelEditRenamesTheFolderToTheLabelAfterLabelEditLeavesOnlyWithAllowNodeRenaming()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.AfterLabelEdit += (sender, e) => e.Label = "delta";
                FOVTreeNode beta = view.GetNode(At("beta"), true);

                view.AllowNodeRenaming = false;
                beta.BeginLabelEdit();
                beta.EndLabelEdit(false);
                Assert.True(Directory.Exists(At("beta")));

                view.AllowNodeRenaming = true;
                beta.BeginLabelEdit();
                beta.EndLabelEdit(false);

                Assert.True(Directory.Exists(At("delta")));
                Assert.False(Directory.Exists(At("beta")));
                Assert.Equal("delta", beta.Text);
                Assert.Equal(At("delta"), beta.Path);
            });
        }

        [Fact]
        public void CheckingANodeChecksItsChildrenWithAutoCheckChildrenAndUncheckingClearsThem()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.ShowCheckBoxes = true;
                view.AutoCheckChildren = true;
                FOVTreeNode gamma = view.GetNode(At("gamma"), true);
                FOVTreeNode inner = view.GetNode(Path.Combine(dir, "gamma", "inner"), true);

                gamma.Checked = true;

                Assert.Equal(NodeCheckStates.Checked, gamma.CheckState);
                Assert.True(inner.Checked);

                gamma.Checked = false;

                Assert.Equal(NodeCheckStates.UnChecked, gamma.CheckState);
                Assert.False(inner.Checked);
            });
        }

        [Fact]
        public void CreateNewFolderMakesTheFolderAndItsNodeUnderTheGivenOrTheViewsNewFolderName()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                FOVTreeNode made = view.GetFirstNode().CreateNewFolder("made", false);
                Assert.True(Directory.Exists(At("made")));
                Assert.Equal(At("made"), made.Path);

                Assert.Equal(At("New folder"), view.GetFirstNode().CreateNewFolder(null, false).Path);
                Assert.Equal(At("New folder (2)"), view.GetFirstNode().CreateNewFolder(null, false).Path);
                Assert.True(view.StringResources.SetCulture(new System.Globalization.CultureInfo("de-DE")));
                Assert.Equal(At("Neuer Ordner"), view.GetFirstNode().CreateNewFolder(null, false).Path);
            });
        }

        [Fact]
        public void CustomNodeStandsBesideTheShellNodes()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                view.ShowHiddenObjects = false;
                FOVTreeNode custom = view.AddCustomNode(view.GetFirstNode(), NodeAddRelationTypes.AddAsLastChild, "Custom", 0, 0);
                Assert.Equal(dir, custom.Parent.Path);
                Assert.Equal(new[] { "alpha", "beta", "gamma", "Custom" }, Children(view.GetFirstNode()));
                Assert.Equal(string.Empty, custom.Path);

                // A second top-level node counts in ExpandedCount; with none left, nothing does
                // and no node is selected.
                int expanded = view.ExpandedCount;
                view.AddCustomNode(view.GetFirstNode(), NodeAddRelationTypes.AddAsLastSibling, "Second", 0, 0);
                Assert.Equal(expanded + 1, view.ExpandedCount);
                view.GetFirstNode().NextSibling.Delete();
                view.GetFirstNode().Delete();
                Assert.Equal(0, view.ExpandedCount);
                Assert.Null(view.SelectedNode);
            });
        }

        // Painted into a bitmap: the owner-drawn nodes are each handed to DrawNode in the order
        // they show, and the one whose handler leaves DrawDefault off is left to it.
        [Fact]
        public void PaintingRaisesDrawNodeForEachVisibleNodeAndSkipsTheNodesItDraws()
        {
            Run(view =>
            {
                view.ShowHiddenObjects = false;
                view.RootFolder = dir;
                List<string> drawn = new List<string>();
                view.DrawMode = FolderViewDrawMode.OwnerDraw;
                view.DrawNode += (sender, e) =>
                {
                    drawn.Add(e.Node.Text);
                    e.DrawDefault = e.Node.Text != "beta";
                };

                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(view.Width, view.Height))
                {
                    view.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, view.Width, view.Height));

                    Assert.Equal(new[] { Path.GetFileName(dir), "alpha", "beta", "gamma" }, drawn);
                    Assert.True(Colours(bitmap, view.GetNode(At("alpha"), true).GetBounds(true)) > 1);
                    Assert.Equal(1, Colours(bitmap, view.GetNode(At("beta"), true).GetBounds(false)));
                }
            });
        }

        private static int Colours(System.Drawing.Bitmap bitmap, System.Drawing.Rectangle area)
        {
            HashSet<int> colours = new HashSet<int>();
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    colours.Add(bitmap.GetPixel(x, y).ToArgb());
            return colours.Count;
        }

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, IntPtr lp);

        // A click as the window gets it, WM_LBUTTONDOWN then WM_LBUTTONUP on a node's label.
        [Fact]
        public void AClickOnANodeSelectsIt()
        {
            Run(view =>
            {
                view.RootFolder = dir;
                string selected = null;
                view.AfterSelect += (sender, e) => selected = e.Node.Path;
                System.Drawing.Rectangle label = view.GetNode(At("beta"), true).GetBounds(true);
                IntPtr at = (IntPtr)((label.Top + 2) << 16 | (label.Left + 2));

                SendMessage(view.Handle, 0x201, (IntPtr)1, at);
                SendMessage(view.Handle, 0x202, IntPtr.Zero, at);

                Assert.Equal(At("beta"), view.SelectedNode.Path);
                Assert.Equal(At("beta"), selected);
            });
        }
    }
}
