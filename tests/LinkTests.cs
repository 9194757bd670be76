using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using LogicNP.FolderViewControl;
using Xunit;

// The folder tree and the file list linked as the example host links them: a folder chosen in
// either one is shown by the other.
public class LinkTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "link-" + Guid.NewGuid().ToString("N"));

    public LinkTests()
    {
        Directory.CreateDirectory(Path.Combine(dir, "one", "deep"));
        Directory.CreateDirectory(Path.Combine(dir, "two"));
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    static void Pump()
    {
        for (int i = 0; i < 10; i++)
            System.Windows.Forms.Application.DoEvents();
    }

    [Fact]
    public void TreeAndListFollowEachOther()
    {
        WindowsFormsSynchronizationContext.AutoInstall = false;
        using (Form form = new Form())
        {
            FolderView tree = new FolderView();
            FileView list = new FileView();
            form.Controls.Add(tree);
            form.Controls.Add(list);
            Timer closer = new Timer { Interval = 300 };
            closer.Tick += delegate {
                foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "AboutForm")
                        f.Close();
            };
            closer.Start();
            form.CreateControl();
            IntPtr treeHandle = tree.Handle, listHandle = list.Handle;
            Pump();
            tree.FileView = list;
            list.SetFLink(tree);
            tree.RootFolder = dir;

            Assert.True(tree.SelectNode(Path.Combine(dir, "two"), true));
            Pump();
            Assert.Equal(Path.Combine(dir, "two"), list.CurrentFolder);

            list.CurrentFolder = Path.Combine(dir, "one", "deep");
            Pump();
            Assert.Equal(Path.Combine(dir, "one", "deep"), tree.SelectedNode.Path);
            closer.Stop();
        }
    }
}
