using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using Xunit;

// The file list (FileView) hosted in a Form under Mono, over the shell stand-in's view of a
// folder each test makes.
public class FileViewTests : IDisposable
{
    readonly string dir;
    Form form;

    public FileViewTests()
    {
        dir = Path.Combine(Path.GetTempPath(), "fileview-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "b.txt"), "bbbb");
        File.WriteAllText(Path.Combine(dir, "a.doc"), "a");
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
    }

    public void Dispose()
    {
        if (form != null)
            form.Dispose();
        Directory.Delete(dir, true);
    }

    // Shows a FileView in a form and lets its posted messages run. The licence check posted at
    // handle creation shows the trial about box now and then; it is closed as a user would.
    FileView Show(Action<FileView> setup)
    {
        // The shell objects the view holds are released by finalizers, not through the forms'
        // synchronization context.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        form = new Form();
        FileView view = new FileView();
        view.Dock = DockStyle.Fill;
        if (setup != null)
            setup(view);
        form.Controls.Add(view);
        Timer closer = new Timer { Interval = 300 };
        closer.Tick += delegate {
            foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                if (f.GetType().Name == "AboutForm")
                    f.Close();
        };
        closer.Start();
        form.CreateControl();
        IntPtr handle = view.Handle;
        Pump();
        closer.Stop();
        return view;
    }

    static void Pump()
    {
        for (int i = 0; i < 10; i++)
            System.Windows.Forms.Application.DoEvents();
    }

    static List<string> Names(FileView view)
    {
        return view.Items.Cast<ListItem>().Select(i => i.DisplayName).ToList();
    }

    [Fact]
    public void ListsOneItemPerEntryOfTheFolder()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        Assert.Equal(new[] { "a.doc", "b.txt", "sub" }, Names(view).OrderBy(n => n));
        Assert.Equal(dir, view.CurrentFolder);
    }
}
