// Tests of the shell components (007_LogicNP + 008_App), through their public components as a
// program uses them. The components' trial check runs where they run it.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using App.Interop;
using LogicNP.ShellObjects;
using Xunit;

public class ShellObjectsTests : IDisposable
{
	readonly string dir;
	// The trial check shows its reminder as a modal form now and then; it is closed as a user would.
	readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 300 };

	public ShellObjectsTests()
	{
		dir = Path.Combine(Path.GetTempPath(), "shellobjects-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		closer.Tick += delegate
		{
			foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
				if (form.GetType().Name == "PropertiesForm")
					form.Close();
		};
		closer.Start();
	}

	public void Dispose()
	{
		closer.Dispose();
		Directory.Delete(dir, true);
	}

	string MakeFile(string name, string text)
	{
		string path = Path.Combine(dir, name);
		File.WriteAllText(path, text);
		return path;
	}

	static bool Pump(Func<bool> done, int milliseconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done() && watch.ElapsedMilliseconds < milliseconds)
		{
			System.Windows.Forms.Application.DoEvents();
			Thread.Sleep(10);
		}
		return done();
	}

	[Fact]
	public void FileOperationCopiesMovesRenamesAndDeletes()
	{
		string a = MakeFile("a.txt", "alpha"), b = MakeFile("b.txt", "beta");
		string target = Path.Combine(dir, "target");
		ShellFileOperation op = new ShellFileOperation();
		op.Flags = ShellFileOperationFlags.NoConfirmation | ShellFileOperationFlags.NoErrorUI;

		op.SourceFiles.Add(a);
		op.SourceFiles.Add(b);
		op.DestinationFiles.Add(target);
		Assert.True(op.CopyFiles());
		Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
		Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "b.txt")));
		Assert.True(File.Exists(a));
		Assert.Equal(0, op.SourceFiles.Count);

		op.SourceFiles.Add(a);
		op.DestinationFiles.Add(Path.Combine(dir, "moved.txt"));
		Assert.True(op.MoveFiles());
		Assert.False(File.Exists(a));
		Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "moved.txt")));

		op.SourceFiles.Add(Path.Combine(dir, "moved.txt"));
		op.DestinationFiles.Add(Path.Combine(dir, "renamed.txt"));
		Assert.True(op.RenameFiles());
		Assert.True(File.Exists(Path.Combine(dir, "renamed.txt")));

		op.SourceFiles.Add(target);
		op.SourceFiles.Add(Path.Combine(dir, "renamed.txt"));
		Assert.True(op.DeleteFiles());
		Assert.False(Directory.Exists(target));
		Assert.False(File.Exists(Path.Combine(dir, "renamed.txt")));
		Assert.False(op.Aborted);
		Assert.Equal(0, op.ErrorCode);
	}

	[Fact]
	public void FileOperationReportsAMissingSourceAndClearsItsLists()
	{
		ShellFileOperation op = new ShellFileOperation();
		op.SourceFiles.Add(Path.Combine(dir, "missing.txt"));
		op.DestinationFiles.Add(Path.Combine(dir, "copy.txt"));
		Assert.False(op.CopyFiles());
		Assert.Equal(2, op.ErrorCode);
		Assert.Equal(0, op.SourceFiles.Count);
		Assert.False(File.Exists(Path.Combine(dir, "copy.txt")));

		op.AutoClear = false;
		op.SourceFiles.Add(Path.Combine(dir, "missing.txt"));
		Assert.False(op.DeleteFiles());
		Assert.Equal(1, op.SourceFiles.Count);
	}

	[StructLayout(LayoutKind.Sequential)]
	struct CopyData
	{
		public IntPtr Info;
		public int Size;
		public IntPtr Data;
	}

	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	static extern IntPtr FindWindow(string className, string caption);
	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref CopyData data);

	// What a second start does, played on this thread: under Mono a named mutex is process-local
	// and a message sent to another thread's window comes back before it is handled.
	static int SendSecondStart(object data)
	{
		IntPtr window = FindWindow(null, SingleInstanceComponent.ApplicationID);
		Assert.NotEqual(IntPtr.Zero, window);
		MemoryStream stream = new MemoryStream();
		new BinaryFormatter().Serialize(stream, data);
		byte[] buffer = stream.ToArray();
		GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
		try
		{
			CopyData message = new CopyData { Size = buffer.Length, Data = pin.AddrOfPinnedObject() };
			return SendMessage(window, 0x4A, IntPtr.Zero, ref message);
		}
		finally
		{
			pin.Free();
		}
	}

	[Fact]
	public void ShellLinkSavesAndLoadsAShortcut()
	{
		string target = MakeFile("target.txt", "x"), lnk = Path.Combine(dir, "target.lnk");
		using (ShellLink link = new ShellLink())
		{
			Assert.Throws<InvalidOperationException>(() => link.TargetPath);
			Assert.False(link.SaveToFile(lnk));
			link.TargetPath = target;
			Assert.Equal(target, link.TargetPath);
			link.Arguments = "-v file";
			link.Description = "The target";
			link.WorkingDirectory = dir;
			link.IconIndex = 2;
			link.ShowCommand = ShowCommand.ShowMaximized;
			Assert.True(link.SaveToFile(lnk));
		}
		using (ShellLink link = new ShellLink())
		{
			Assert.True(link.LoadFromFile(lnk, ShellLinkLoadFlags.NoUserInterface));
			Assert.Equal(target, link.TargetPath);
			Assert.Equal("-v file", link.Arguments);
			Assert.Equal("The target", link.Description);
			Assert.Equal(dir, link.WorkingDirectory);
			Assert.Equal(target, link.IconFile);
			Assert.Equal(2, link.IconIndex);
			Assert.Equal(ShowCommand.ShowMaximized, link.ShowCommand);
			Assert.False(link.LoadFromFile(Path.Combine(dir, "missing.lnk")));
			Assert.Throws<InvalidOperationException>(() => link.Arguments);
		}
	}

	[Fact]
	public void ShellLinkSavesATargetGivenByItsIdentifierList()
	{
		string target = MakeFile("target.txt", "x"), first = Path.Combine(dir, "first.lnk"), second = Path.Combine(dir, "second.lnk");
		IntPtr pidl;
		using (ShellLink link = new ShellLink())
		{
			link.TargetPath = target;
			Assert.True(link.SaveToFile(first));
			Assert.True(link.LoadFromFile(first));
			pidl = link.PIDL;
			Assert.NotEqual(IntPtr.Zero, pidl);
		}
		using (ShellLink link = new ShellLink())
		{
			link.PIDL = pidl;
			Marshal.FreeCoTaskMem(pidl);
			Assert.Equal(target, link.TargetPath);
			Assert.True(link.SaveToFile(second));
			Assert.True(link.LoadFromFile(second));
			Assert.Equal(target, link.TargetPath);
		}
	}

	[Fact]
	public void UrlLinkSavesAndLoadsAnInternetShortcut()
	{
		string url = Path.Combine(dir, "site.url");
		// Mono resolves ole32 for `new` of a [ComImport] class through the stand-in only once the
		// stand-in is loaded (stubs/win32/mono.c); a shell link's construction loads it.
		new ShellLink().Dispose();
		using (UrlLink link = new UrlLink())
		{
			Assert.Throws<InvalidOperationException>(() => link.SaveTo(url));
			link.Url = "http://www.example.com/";
			link.Description = "Example";
			link.IconPath = "/usr/share/icons/example.ico";
			link.IconIndex = 1;
			Assert.True(link.SaveTo(url));
		}
		using (UrlLink link = new UrlLink())
		{
			Assert.True(link.LoadFrom(url));
			Assert.Equal("http://www.example.com/", link.Url);
			Assert.Equal("Example", link.Description);
			Assert.Equal("/usr/share/icons/example.ico", link.IconPath);
			Assert.Equal(1, link.IconIndex);
		}
	}

	[Fact]
	public void ProgressDialogShowsProgressAndCloses()
	{
		using (ShellProgressDialog dialog = new ShellProgressDialog())
		{
			dialog.Title = "Copying";
			dialog.Show();
			dialog.Line1 = "one.txt";
			dialog.SetProgress(25L, 100L);
			dialog.Close();
		}
	}

	[Fact]
	public void TaskSchedulerCreatesListsFindsAndDeletesTasks()
	{
		new ShellLink().Dispose(); // loads the stand-in, through which Mono creates COM classes
		string name = "shellobjects-" + Guid.NewGuid().ToString("N");
		using (TaskSchedulerComponent scheduler = new TaskSchedulerComponent())
		{
			Assert.Null(scheduler.GetTask(name));
			Task task = scheduler.CreateTask(name);
			Assert.NotNull(task);
			// Nothing in the component saves a new task: its caller saves it through the task object.
			Assert.DoesNotContain(name + ".job", scheduler.GetTaskNames());
			Assert.True(task.Save());
			task.Close();
			Assert.Contains(name + ".job", scheduler.GetTaskNames());
			Assert.Throws<ArgumentException>(() => scheduler.CreateTask(name));
			scheduler.GetTask(name).Close();
			Assert.True(scheduler.DeleteTask(name));
			Assert.False(scheduler.DeleteTask(name));
			Assert.DoesNotContain(name + ".job", scheduler.GetTaskNames());
			Assert.StartsWith("\\\\", scheduler.FolderName);
		}
	}

	[Fact]
	public void TaskSavesWhatItRunsAndItsMonthlyTrigger()
	{
		new ShellLink().Dispose(); // loads the stand-in, through which Mono creates COM classes
		string name = "shellobjects-" + Guid.NewGuid().ToString("N");
		DateTime start = new DateTime(2030, 5, 6, 7, 8, 0);
		using (TaskSchedulerComponent scheduler = new TaskSchedulerComponent())
		{
			Task task = scheduler.CreateTask(name);
			task.ApplicationName = "/usr/bin/backup";
			task.Parameters = "--all";
			MonthlyTrigger trigger = new MonthlyTrigger();
			task.AddTrigger(trigger);
			// A trigger's settings changed after it was added are the task's too.
			trigger.StartDateTime = start;
			trigger.DaysOfTheMonth = DaysOfTheMonth.Day15;
			trigger.MonthsOfTheYear = MonthsOfTheYear.January | MonthsOfTheYear.July;
			Assert.True(task.Save());
			task.Close();

			task = scheduler.GetTask(name);
			try
			{
				Assert.Equal("/usr/bin/backup", task.ApplicationName);
				Assert.Equal("--all", task.Parameters);
				MonthlyTrigger saved = Assert.IsType<MonthlyTrigger>(Assert.Single(task.Triggers));
				Assert.Equal(start, saved.StartDateTime);
				Assert.Equal(DaysOfTheMonth.Day15, saved.DaysOfTheMonth);
				Assert.Equal(MonthsOfTheYear.January | MonthsOfTheYear.July, saved.MonthsOfTheYear);
			}
			finally
			{
				task.Close();
				scheduler.DeleteTask(name);
			}
		}
	}

	[Fact]
	public void TaskBarManagerAddsActivatesAndRemovesTabs()
	{
		new ShellLink().Dispose(); // loads the stand-in, through which Mono creates COM classes
		using (Form form = new Form())
		using (ShellTaskBarManager manager = new ShellTaskBarManager())
		{
			form.Show();
			manager.AddTab(form.Handle);
			manager.SetActiveTab(form.Handle);
			manager.RemoveTab(form.Handle);
		}
	}

	// Xvfb has no window manager, so windows cannot be minimized there; they can be arranged.
	[Fact]
	public void ShellHelperTilesTheDesktopWindows()
	{
		new ShellLink().Dispose(); // loads the stand-in, through which Mono creates COM classes
		using (Form left = new Form(), right = new Form())
		using (ShellHelper helper = new ShellHelper())
		{
			left.Show();
			right.Show();
			Pump(() => false, 200);
			helper.TileWindowsVertically();
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			Assert.True(Pump(() => left.Height == area.Height && right.Height == area.Height && left.Width == area.Width / 2, 3000));
			Assert.NotEqual(left.Left, right.Left);
			helper.CascadeAllWindows();
			Assert.True(Pump(() => Math.Abs(left.Top - right.Top) == 24, 3000));
			helper.ToggleDesktop();
			helper.ToggleDesktop();
		}
	}

	[Fact]
	public void ShellHelperCapturesWhatAControlShows()
	{
		using (Form form = new Form { BackColor = Color.FromArgb(40, 160, 90), ClientSize = new Size(120, 80) })
		using (ShellHelper helper = new ShellHelper())
		{
			form.Show();
			Pump(() => false, 300);
			using (Bitmap shot = helper.CaptureControl(form, true))
			{
				Assert.Equal(form.ClientSize, shot.Size);
				Assert.Equal(form.BackColor.ToArgb(), shot.GetPixel(60, 40).ToArgb());
			}
		}
	}

	[Fact]
	public void SingleInstanceHearsOfASecondStart()
	{
		SingleInstanceComponent.ApplicationID = "shellobjects-test-" + Guid.NewGuid().ToString("N");
		object received = null;
		bool allow = false;
		NewInstanceEventHandler handler = delegate (object sender, NewInstanceEventArgs e)
		{
			received = e.Data;
			e.AllowInstance = allow;
		};
		SingleInstanceComponent.NewInstance += handler;
		try
		{
			Assert.True(SingleInstanceComponent.NotifyExistingInstance(null));
			Pump(() => false, 100);
			Assert.Equal(0, SendSecondStart(new string[] { "second", "start" }));
			Assert.Equal(new string[] { "second", "start" }, received);
			allow = true;
			Assert.Equal(1, SendSecondStart(42));
			Assert.Equal(42, received);
		}
		finally
		{
			SingleInstanceComponent.NewInstance -= handler;
			SingleInstanceComponent.InstanceExit();
		}
		Assert.True(Pump(() => FindWindow(null, SingleInstanceComponent.ApplicationID) == IntPtr.Zero, 2000));
	}

	[Fact]
	public void TrayIconAnimatesItsIconsAndStops()
	{
		using (TrayIcon tray = new TrayIcon())
		{
			tray.Icons.Add(System.Drawing.SystemIcons.Information);
			tray.Icons.Add(System.Drawing.SystemIcons.Warning);
			int started = 0, completed = 0;
			tray.AnimationStarted += delegate { started++; };
			tray.AnimationCompleted += delegate { completed++; };
			tray.AnimationFrameInterval = 20;
			tray.AnimationRepeatCount = 2;
			tray.AnimationEnabled = true;
			tray.Visible = true;
			Assert.Equal(1, started);
			Assert.True(Pump(() => completed == 1, 5000));
		}
	}

	[Fact]
	public void IdleMonitorGoesIdleWithoutInput()
	{
		IdleMonitor monitor = new IdleMonitor();
		int idle = 0, ticks = 0;
		monitor.Idle += delegate { idle++; };
		monitor.Tick += delegate { ticks++; };
		monitor.IdleTimeout = 100;
		try
		{
			Assert.True(Pump(() => idle > 0, 5000));
			Assert.True(ticks > 0);
			Assert.True(monitor.ElapsedIdleTime >= 100);
			monitor.Enabled = false;
			int before = ticks;
			Pump(() => false, 300);
			Assert.Equal(before, ticks);
		}
		finally
		{
			monitor.Dispose();
		}
	}

	static Wizard MakeWizard(Form form, params WizardPageType[] types)
	{
		Wizard wizard = new Wizard();
		form.Controls.Add(wizard);
		foreach (WizardPageType type in types)
		{
			WizardPage page = new WizardPage();
			page.PageType = type;
			wizard.Pages.Add(page);
		}
		form.Show();
		return wizard;
	}

	[Fact]
	public void WizardNavigatesForwardAndBack()
	{
		using (Form form = new Form())
		{
			Wizard wizard = MakeWizard(form, WizardPageType.Welcome, WizardPageType.Inner, WizardPageType.Finish);
			Assert.Equal(0, wizard.SelectedPageIndex);
			Assert.False(wizard.BackButton.Enabled);
			Assert.False(wizard.FinishButton.Visible);

			wizard.PerformNextButtonClick();
			wizard.PerformNextButtonClick();
			Assert.Equal(2, wizard.SelectedPageIndex);
			Assert.True(wizard.FinishButton.Visible);
			Assert.False(wizard.NextButton.Visible);
			Assert.True(wizard.Pages[2].Visible);
			Assert.False(wizard.Pages[1].Visible);

			wizard.PerformBackButtonClick();
			Assert.Equal(1, wizard.SelectedPageIndex);
			wizard.PerformFinishButtonClick();
			Assert.Equal(DialogResult.OK, form.DialogResult);
		}
	}

	[Fact]
	public void WizardPageEventsCancelOrRedirectNavigation()
	{
		using (Form form = new Form())
		{
			Wizard wizard = MakeWizard(form, WizardPageType.Welcome, WizardPageType.Inner, WizardPageType.Inner, WizardPageType.Finish);
			WizardPage first = wizard.Pages[0];
			first.NextButtonClick += delegate (object sender, WizardPageCancelEventArgs e) { e.NewPage = wizard.Pages[3]; };
			wizard.PerformNextButtonClick();
			Assert.Equal(3, wizard.SelectedPageIndex);

			// Back returns along the pages actually visited.
			wizard.PerformBackButtonClick();
			Assert.Equal(0, wizard.SelectedPageIndex);

			wizard.Pages.Remove(first);
			Assert.Equal(3, wizard.Pages.Count);
			Assert.Equal(0, wizard.SelectedPageIndex);
			Assert.False(first.Visible);

			wizard.Pages[1].BeforeShow += delegate (object sender, WizardPageCancelEventArgs e) { e.Cancel = true; };
			wizard.PerformNextButtonClick();
			Assert.Equal(0, wizard.SelectedPageIndex);

			// A help click that the wizard's handler cancels does not reach the page.
			bool pageHelped = false;
			wizard.Pages[0].HelpButtonClick += delegate { pageHelped = true; };
			wizard.HelpButtonClick += delegate (object sender, System.ComponentModel.CancelEventArgs e) { e.Cancel = true; };
			wizard.PerformHelpButtonClick();
			Assert.False(pageHelped);
		}
	}

	[Fact]
	public void PopupShowsRaisesItsEventsAndCloses()
	{
		using (ShellPopupNotification notification = new ShellPopupNotification())
		{
			notification.PositioningStyle = PositioningStyles.Custom;
			notification.AnimationStyle = AnimStyles.None;
			notification.ActiveShowTime = 200;
			notification.LinkString = "iiiiiiiiii";
			notification.LinkFontName = "DejaVu Sans Mono";
			string events = "";
			notification.BeforePopup += delegate { events += "before-popup "; };
			notification.AfterPopup += delegate { events += "after-popup "; };
			notification.BeforeClose += delegate { events += "before-close "; };
			notification.AfterClose += delegate { events += "after-close"; };

			ShellPopup popup = notification.ShowPopup();
			Assert.Equal(new System.Drawing.Rectangle(100, 100, 170, 170), popup.Bounds);
			Assert.Equal(ShellPopupAreas.CloseButton, popup.HitTest(new System.Drawing.Point(160, 10)));
			Assert.Equal(ShellPopupAreas.Background, popup.HitTest(new System.Drawing.Point(3, 160)));
			// The right-aligned link reaches this far left only in the wider monospaced font.
			Assert.Equal(ShellPopupAreas.Link, popup.HitTest(new System.Drawing.Point(110, 28)));
			Assert.True(Pump(() => events.EndsWith("after-close"), 5000));
			Assert.Equal("before-popup after-popup before-close after-close", events);
			Assert.True(popup.IsDisposed);
		}
	}

	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

	static void Click(Control control, int x, int y)
	{
		IntPtr position = (IntPtr)((y << 16) | x);
		SendMessage(control.Handle, 0x0201, (IntPtr)1, position);
		SendMessage(control.Handle, 0x0202, IntPtr.Zero, position);
	}

	[Fact]
	public void PopupClicksRaiseTheirEventsAndTheCloseButtonCloses()
	{
		using (ShellPopupNotification notification = new ShellPopupNotification())
		{
			notification.PositioningStyle = PositioningStyles.Custom;
			notification.AnimationStyle = AnimStyles.None;
			notification.ActiveShowTime = 0;
			notification.LinkString = "More";
			notification.LinkHAlign = HAlignments.Left;
			string events = "";
			bool cancelClose = true;
			notification.LinkClick += delegate { events += "link "; };
			notification.TextClick += delegate { events += "text "; };
			notification.CloseButtonClick += delegate (object sender, ShellPopupCancelEventArgs e) { events += "close "; e.Cancel = cancelClose; };
			notification.AfterClose += delegate { events += "closed"; };
			ShellPopup popup = notification.ShowPopup();
			Pump(() => false, 100);

			Click(popup, 10, 28);
			Click(popup, 85, 100);
			Click(popup, 160, 10);
			Assert.Equal("link text close ", events);
			Assert.False(popup.IsDisposed);
			cancelClose = false;
			Click(popup, 160, 10);
			Assert.True(Pump(() => events.EndsWith("closed"), 3000));
			Assert.Equal("link text close close closed", events);
		}
	}

	[Fact]
	public void TrayIconShowsItsBalloon()
	{
		using (TrayIcon tray = new TrayIcon())
		{
			tray.Icons.Add(System.Drawing.SystemIcons.Information);
			int shown = 0;
			tray.BalloonShown += delegate { shown++; };
			tray.BalloonStyle = true;
			tray.BalloonText = "Hello";
			tray.Visible = true;
			Assert.True(Pump(() => shown > 0, 5000));
		}
	}
}
