using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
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
    int aboutBoxes;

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
        if (form != null)
            form.Dispose();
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
                {
                    aboutBoxes++;
                    f.Close();
                }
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

    [DllImport("user32.dll", EntryPoint = "SendMessageA")]
    static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, IntPtr lp);

    [DllImport("user32.dll", EntryPoint = "SendMessageA")]
    static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, string lp);

    [DllImport("shell32.dll")]
    static extern void SHChangeNotify(int eventId, int flags, string item1, IntPtr item2);

    const int LVM_GETEDITCONTROL = 0x1018, LVM_GETGROUPCOUNT = 0x1098;
    const int WM_SETTEXT = 0x000C, WM_KEYDOWN = 0x0100, VK_RETURN = 0x0D, VK_ESCAPE = 0x1B;
    const int SHCNE_CREATE = 0x2, SHCNE_DELETE = 0x4, SHCNF_PATHA = 0x1;

    [Fact]
    public void FilePatternListsMatchingFilesAndAllFolders()
    {
        FileView view = Show(v => { v.FilePattern = "*.txt"; v.CurrentFolder = dir; });
        Assert.Equal(new[] { "b.txt", "sub" }, Names(view).OrderBy(n => n));

        view.FilePattern = "*.doc; *.txt";
        Assert.Equal(new[] { "a.doc", "b.txt", "sub" }, Names(view).OrderBy(n => n));
    }

    [Fact]
    public void SortByColumnOrdersByNameAndBySize()
    {
        FileView view = Show(v => { v.ViewStyle = ViewStyles.Report; v.CurrentFolder = dir; });
        Assert.Equal(4, view.ColumnCount);

        Assert.True(view.SortByColumn(null, 0, SortOrders.Ascending));
        List<string> ascending = Names(view);
        Assert.True(view.SortByColumn("Name", -1, SortOrders.Descending));
        Assert.Equal(Enumerable.Reverse(ascending), Names(view));

        Assert.True(view.SortByColumn("Size", -1, SortOrders.Ascending));
        List<string> bySize = Names(view);
        Assert.True(bySize.IndexOf("a.doc") < bySize.IndexOf("b.txt"));
        Assert.False(view.SortByColumn("No such column", -1, SortOrders.Ascending));
    }

    [StructLayout(LayoutKind.Sequential)]
    struct NMLISTVIEW
    {
        public NMHDR hdr;
        public int iItem, iSubItem, uNewState, uOldState, uChanged, x, y;
        public IntPtr lParam;
    }

    [DllImport("user32.dll", EntryPoint = "SendMessageA")]
    static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, ref NMLISTVIEW lp);

    [Fact]
    public void ClickingAColumnHeaderSortsByItAndAgainReverses()
    {
        FileView view = Show(v => { v.ViewStyle = ViewStyles.Report; v.CurrentFolder = dir; });
        NMLISTVIEW click = new NMLISTVIEW { hdr = new NMHDR { hwndFrom = view.Handle, code = -108 }, iItem = -1, iSubItem = 1 }; // LVN_COLUMNCLICK on Size
        SendMessage(view.Handle, 0x204E, IntPtr.Zero, ref click);
        Assert.True(Names(view).IndexOf("a.doc") < Names(view).IndexOf("b.txt"));
        SendMessage(view.Handle, 0x204E, IntPtr.Zero, ref click);
        Assert.True(Names(view).IndexOf("a.doc") > Names(view).IndexOf("b.txt"));
    }

    [Fact]
    public void CustomIconsAndOverlaysGoIntoTheViewsImageLists()
    {
        FileView view = Show(v => { v.ViewStyle = ViewStyles.Smallicon; v.CurrentFolder = dir; });
        int icon = view.AddCustomIcon(System.Drawing.SystemIcons.Application, FileViewImageLists.Small);
        Assert.True(icon >= 0, "icon " + icon);
        Assert.Equal(icon, ImageOf(view, view.AddCustomItem("Custom", icon).Index));
        // Overlay slots run 1 to 15.
        for (int slot = 1; slot <= 15; slot++)
            Assert.Equal(slot, view.SetOverlayIcon(icon, FileViewImageLists.Small));
        Assert.Equal(-1, view.SetOverlayIcon(icon, FileViewImageLists.Small));
    }

    [Fact]
    public void CustomSortingAsksCompareItems()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        view.BeforeColumnSort += (s, e) => e.SortMethod = SortMethods.CustomSorting;
        // Longest name first.
        view.CompareItems += (s, e) => e.Comparison = e.Item2.DisplayName.Length - e.Item1.DisplayName.Length;
        view.SortByColumn(null, 0, SortOrders.Ascending);
        Assert.Equal("sub", Names(view).Last());
    }

    [Fact]
    public void RenamingAnItemRenamesTheFile()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        string before = null, after = null;
        view.BeforeLabelEdit += (s, e) => before = e.Label;
        view.AfterLabelEdit += (s, e) => after = e.Label;
        ListItem item = view.GetItemFromName("b.txt");

        PressKey(view, "b.txt", Keys.F2);
        IntPtr edit = SendMessage(view.Handle, LVM_GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);
        Assert.NotEqual(IntPtr.Zero, edit);
        SendMessage(edit, WM_SETTEXT, IntPtr.Zero, "c.txt");
        SendMessage(edit, WM_KEYDOWN, (IntPtr)VK_RETURN, IntPtr.Zero);

        Assert.Equal("b.txt", before);
        Assert.Equal("c.txt", after);
        Assert.True(File.Exists(Path.Combine(dir, "c.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "b.txt")));
        Assert.Equal("c.txt", view.GetListItem(item.Index).DisplayName);
        Assert.Equal(Path.Combine(dir, "c.txt"), view.GetListItem(item.Index).Path);
    }

    [Fact]
    public void RenameIsRefusedWhenCancelledOrNotAllowed()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        view.AfterLabelEdit += (s, e) => e.CancelEdit = true;
        ListItem item = view.GetItemFromName("b.txt");
        PressKey(view, "b.txt", Keys.F2);
        IntPtr edit = SendMessage(view.Handle, LVM_GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);
        SendMessage(edit, WM_SETTEXT, IntPtr.Zero, "c.txt");
        SendMessage(edit, WM_KEYDOWN, (IntPtr)VK_RETURN, IntPtr.Zero);
        Assert.True(File.Exists(Path.Combine(dir, "b.txt")));

        view.AllowItemRenaming = false;
        item.Edit();
        Assert.Equal(IntPtr.Zero, SendMessage(view.Handle, LVM_GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero));
    }

    [Fact]
    public void CreateNewFolderMakesAndListsIt()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        Assert.True(view.CreateNewFolder(false));
        Assert.True(view.CreateNewFolder(false));
        Assert.True(Directory.Exists(Path.Combine(dir, "New Folder")));
        Assert.True(Directory.Exists(Path.Combine(dir, "New Folder (2)")));
        Assert.Equal(5, view.ItemCount);
        File.WriteAllText(Path.Combine(dir, "New Folder (3)"), "");
        Assert.True(view.CreateNewFolder(false));
        Assert.True(Directory.Exists(Path.Combine(dir, "New Folder (4)")));
        Assert.True(view.CreateNewFolderFromName("named"));
        Assert.False(view.CreateNewFolderFromName("named"));
        Assert.Contains("named", Names(view));
    }

    [StructLayout(LayoutKind.Sequential)]
    struct NMHDR
    {
        public IntPtr hwndFrom, idFrom;
        public int code;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct NMLVKEYDOWN
    {
        public NMHDR hdr;
        public short wVKey;
        public int flags;
    }

    [DllImport("user32.dll", EntryPoint = "SendMessageA")]
    static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, ref NMLVKEYDOWN lp);

    // A key pressed in the list (with the named item focused): LVN_KEYDOWN, reflected to the
    // control.
    static void PressKey(FileView view, string name, Keys key)
    {
        LVITEM focus = new LVITEM { state = 1, stateMask = 1 }; // LVIS_FOCUSED
        if (name != null)
            SendMessage(view.Handle, 0x102B, (IntPtr)view.GetItemFromName(name).Index, ref focus); // LVM_SETITEMSTATE
        NMLVKEYDOWN nm = new NMLVKEYDOWN { hdr = new NMHDR { hwndFrom = view.Handle, code = -155 }, wVKey = (short)key };
        SendMessage(view.Handle, 0x204E, IntPtr.Zero, ref nm);
        Pump();
    }

    [Fact]
    public void CheckBoxesCheckAndSpaceAsksItemCheckingOnce()
    {
        FileView view = Show(v => { v.ShowCheckBoxes = true; v.CurrentFolder = dir; });
        Assert.Equal(AllItemsCheckState.AllUnchecked, view.GetAllItemsCheckState());
        view.CheckItems(CheckTypes.All);
        Assert.Equal(AllItemsCheckState.AllChecked, view.GetAllItemsCheckState());

        List<string> asked = new List<string>();
        view.ItemChecking += (s, e) => { asked.Add(e.Item.DisplayName); e.Cancel = e.Item.DisplayName == "a.doc"; };
        PressKey(view, "a.doc", Keys.Space);
        PressKey(view, "b.txt", Keys.Space);

        Assert.Equal(new[] { "a.doc", "b.txt" }, asked);
        Assert.Equal(AllItemsCheckState.SomeChecked, view.GetAllItemsCheckState());
        Assert.Equal(new[] { "a.doc", "sub" }, view.CheckedItems.Cast<ListItem>().Select(i => i.DisplayName).OrderBy(n => n));
    }

    [Fact]
    public void GroupViewGroupsByTheCategorizerOfTheSortColumn()
    {
        FileView view = Show(v => { v.ViewStyle = ViewStyles.Report; v.EnableGroupView = true; v.CurrentFolder = dir; });
        // By name: one group per first letter.
        Assert.Equal(3, (int)SendMessage(view.Handle, LVM_GETGROUPCOUNT, IntPtr.Zero, IntPtr.Zero));

        // By size: the two small files and the folders.
        view.SortByColumn("Size", -1, SortOrders.Ascending);
        Assert.Equal(2, (int)SendMessage(view.Handle, LVM_GETGROUPCOUNT, IntPtr.Zero, IntPtr.Zero));
        Assert.Equal(3, view.ItemCount);

        // By type: one group per type text; by date: all made today.
        view.SortByColumn("Type", -1, SortOrders.Ascending);
        Assert.Equal(3, (int)SendMessage(view.Handle, LVM_GETGROUPCOUNT, IntPtr.Zero, IntPtr.Zero));
        view.SortByColumn("Date Modified", -1, SortOrders.Ascending);
        Assert.Equal(1, (int)SendMessage(view.Handle, LVM_GETGROUPCOUNT, IntPtr.Zero, IntPtr.Zero));
    }

    [Fact]
    public void ShellNoticesAddAndRemoveItems()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        string path = Path.Combine(dir, "new.txt");
        File.WriteAllText(path, "n");
        SHChangeNotify(SHCNE_CREATE, SHCNF_PATHA, path, IntPtr.Zero);
        Pump();
        Assert.Contains("new.txt", Names(view));

        File.Delete(path);
        SHChangeNotify(SHCNE_DELETE, SHCNF_PATHA, path, IntPtr.Zero);
        Pump();
        Assert.DoesNotContain("new.txt", Names(view));
        Assert.Equal(3, view.ItemCount);
    }

    [Fact]
    public void NavigatesIntoAFolderAndUp()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        int changed = 0;
        view.CurrentFolderChanged += (s, e) => changed++;
        File.WriteAllText(Path.Combine(dir, "sub", "inner.txt"), "i");

        view.CurrentFolder = Path.Combine(dir, "sub");
        Assert.Equal(new[] { "inner.txt" }, Names(view));
        PressKey(view, null, Keys.Back);
        Assert.Equal(dir, view.CurrentFolder);
        Assert.Equal(3, view.ItemCount);
        Assert.Equal(2, changed);

        // A path that does not exist leaves the folder as it is.
        view.CurrentFolder = Path.Combine(dir, "missing");
        Assert.Equal(dir, view.CurrentFolder);
        Assert.Equal(2, changed);
    }

    [Fact]
    public void DeleteKeyRunsTheShellVerbOnTheSelectedItems()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        string deleted = null;
        view.BeforeItemDelete += (s, e) => deleted = e.Item.DisplayName;
        view.GetItemFromName("b.txt").Selected = true;
        Assert.Equal(1, view.SelectedCount);

        PressKey(view, "b.txt", Keys.Delete);

        Assert.Equal("b.txt", deleted);
        Assert.False(File.Exists(Path.Combine(dir, "b.txt")));
        Assert.Equal(new[] { "a.doc", "sub" }, Names(view).OrderBy(n => n));
    }

    [DllImport("kernel32.dll")]
    static extern ushort FindAtom(string name);

    [Fact]
    public void TrialReminderShowsAtMostOnTheSessionsFirstStart()
    {
        // No licence key is stored, so each start is a trial start. The first start of the
        // session marks it with the global atom, and may show the reminder (one start in five,
        // by the tick count); no later start of the session shows it.
        bool marked = FindAtom("Uttappa") != 0;
        Show(null);
        int first = aboutBoxes;
        for (int i = 0; i < 5; i++)
            Show(null);
        Assert.NotEqual(0, FindAtom("Uttappa"));
        Assert.Equal(first, aboutBoxes);
        Assert.True(first <= (marked ? 0 : 1));
    }

    [Fact]
    public void InitializeHandlerChoosesTheFirstFolder()
    {
        FileView view = Show(v => v.Initialize += (s, e) => e.Path = Path.Combine(dir, "sub"));
        Assert.Equal(Path.Combine(dir, "sub"), view.CurrentFolder);
        Assert.Equal(0, view.ItemCount);
    }

    [Fact]
    public void CustomItemsAndColumnsJoinTheShellOnes()
    {
        FileView view = Show(v => { v.ViewStyle = ViewStyles.Report; v.CurrentFolder = dir; });
        ListItem custom = view.AddCustomItem("Custom", -2);
        Assert.Equal(custom.Index, view.GetItemFromName("custom", true).Index);
        Assert.Equal(4, view.ItemCount);

        view.AddCustomColumn("Notes", ColumnTextJustificationStyles.Left, 80);
        view.RefreshView();
        Assert.Equal(5, view.ColumnCount);
        view.DeleteCustomColumn("Notes");
        view.RefreshView();
        Assert.Equal(4, view.ColumnCount);
    }

    [Fact]
    public void SelectionChangesAskBeforeAndTellAfter()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        List<string> selected = new List<string>();
        view.AfterSelectionChange += (s, e) => selected.Add(e.Item.DisplayName);
        view.BeforeSelectionChange += (s, e) => e.Cancel = e.Item.DisplayName == "sub";

        view.SelectItems(SelectTypes.All);

        Assert.Equal(new[] { "a.doc", "b.txt" }, view.SelectedItems.Cast<ListItem>().Select(i => i.DisplayName).OrderBy(n => n));
        Assert.Equal(new[] { "a.doc", "b.txt" }, selected.OrderBy(n => n));
        Assert.Equal(2, view.SelectedCount);
    }

    [StructLayout(LayoutKind.Sequential)]
    struct LVITEM
    {
        public int mask, iItem, iSubItem, state, stateMask;
        public IntPtr pszText;
        public int cchTextMax, iImage;
        public IntPtr lParam;
        public int iIndent, iGroupId, cColumns;
        public IntPtr puColumns;
    }

    [DllImport("user32.dll", EntryPoint = "SendMessageA")]
    static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, ref LVITEM lp);

    static int ImageOf(FileView view, int index)
    {
        LVITEM item = new LVITEM { mask = 0x2, iItem = index }; // LVIF_IMAGE
        SendMessage(view.Handle, 0x1005, IntPtr.Zero, ref item); // LVM_GETITEMA
        return item.iImage;
    }

    [Fact]
    public void ItemImagesAreAskedForWhenTheListNeedsThem()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        int icon = ImageOf(view, 0);
        Assert.True(icon >= 0, "icon " + icon);
        Assert.Equal(icon, ImageOf(view, 0));

        FileView thumbs = Show(v => { v.ViewStyle = ViewStyles.Thumbnails; v.CurrentFolder = dir; });
        Assert.Equal(new[] { "a.doc", "b.txt", "sub" }, Names(thumbs).OrderBy(n => n));
        thumbs.GetItemThumbnail += (s, e) => { e.ShowDefault = e.Item.DisplayName != "a.doc"; e.IconIndex = 7; };
        Assert.Equal(7, ImageOf(thumbs, thumbs.GetItemFromName("a.doc").Index));
        int thumb = ImageOf(thumbs, thumbs.GetItemFromName("b.txt").Index);
        Assert.True(thumb >= 0, "thumb " + thumb);
        // Another view style fills the list again.
        thumbs.ViewStyle = ViewStyles.List;
        Assert.Equal(new[] { "a.doc", "b.txt", "sub" }, Names(thumbs).OrderBy(n => n));
    }

    [Fact]
    public void PicturesGetThumbnailsOfTheirOwn()
    {
        using (System.Drawing.Bitmap picture = new System.Drawing.Bitmap(40, 20))
        {
            picture.Save(Path.Combine(dir, "one.png"));
            picture.Save(Path.Combine(dir, "two.png"));
        }
        FileView view = Show(v => { v.ViewStyle = ViewStyles.Thumbnails; v.CurrentFolder = dir; });
        int one = ImageOf(view, view.GetItemFromName("one.png").Index);
        int two = ImageOf(view, view.GetItemFromName("two.png").Index);
        Assert.True(one >= 0 && two >= 0, one + " " + two);
        // Without a picture, both would show the one image of their file type.
        Assert.NotEqual(one, two);
    }

    static List<string> Commands(ShellContextMenu menu)
    {
        List<string> commands = new List<string>();
        for (int i = 0; i < menu.ItemCount; i++)
            commands.Add(menu.GetItem(i).CommandStr);
        return commands;
    }

    [Fact]
    public void ContextMenusAreShownToPopupContextMenuHandlers()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        List<string> itemCommands = null;
        bool? background = null;
        view.PopupContextMenu += (s, e) =>
        {
            background = e.BackgroundMenu;
            if (!e.BackgroundMenu)
                itemCommands = Commands(e.ShellMenu);
            e.Cancel = true;
        };

        view.DisplayShellMenuForItems(new[] { view.GetItemFromName("b.txt") }, new System.Drawing.Point(5, 5));
        Assert.False(background);
        Assert.Contains("delete", itemCommands);
        Assert.Contains("rename", itemCommands);

        view.DisplayBackgroundMenu(new System.Drawing.Point(5, 5));
        Assert.True(background);
    }

    [DllImport("user32.dll")]
    private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wp, IntPtr lp);

    [Fact]
    public void ItemsAddedToTheMenuRaiseCustomContextMenuItemSelect()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        int id = 0;
        CustomContextMenuItemSelectEventArgs selected = null;
        view.CustomContextMenuItemSelect += (s, e) => selected = e;
        view.PopupContextMenu += (s, e) =>
        {
            ShellMenuItem added = e.ShellMenu.AddItem("Custom command");
            id = added.ID;
            Assert.Equal(id, e.ShellMenu.FindItem("custom").ID);
            // The menu pops up next, modal; the user picks its last item, the one added.
            PostMessage(view.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)0x26 /* VK_UP */, IntPtr.Zero);
            PostMessage(view.Handle, 0x100, (IntPtr)0x0D /* VK_RETURN */, IntPtr.Zero);
        };

        view.DisplayBackgroundMenu(new System.Drawing.Point(5, 5));
        Assert.Equal(id, selected.CmdID);
        Assert.Equal("Custom command", selected.Caption);
    }

    [Fact]
    public void CopyAndPasteGoThroughTheShellVerbs()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        view.GetItemFromName("b.txt").Selected = true;
        view.ExecuteCmdForAllSelected(ShellCommands.Copy);

        view.CurrentFolder = Path.Combine(dir, "sub");
        view.ExecuteCmdForFolder(ShellCommands.Paste);
        Pump();

        Assert.True(File.Exists(Path.Combine(dir, "sub", "b.txt")));
        Assert.Equal(new[] { "b.txt" }, Names(view));
    }

    [Fact]
    public void CreateNewFileMakesAnEmptyFile()
    {
        FileView view = Show(v => v.CurrentFolder = dir);
        Assert.True(view.CreateNewFile("plain.txt", false));
        Assert.True(File.Exists(Path.Combine(dir, "plain.txt")));
        Assert.False(view.CreateNewFile("plain.txt", false));

        Assert.True(view.CreateNewFile(".txt", false));
        Assert.Single(Directory.GetFiles(dir, "New *.txt"));
        Assert.Equal(5, view.ItemCount);
    }
}
