// Tests of the shell components (007_LogicNP + 008_App), through their public components as a
// program uses them. The components' trial check runs where they run it.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Interop;
using LogicNP.ShellObjects;
using Xunit;

public class ShellObjectsTests : IDisposable
{
	readonly string dir;

	public ShellObjectsTests()
	{
		dir = Path.Combine(Path.GetTempPath(), "shellobjects-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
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

	[Fact]
	public void FileOperationCopiesWildcardsAndRenamesOnCollision()
	{
		MakeFile("one.log", "1");
		MakeFile("two.log", "2");
		MakeFile("keep.txt", "k");
		string target = Directory.CreateDirectory(Path.Combine(dir, "logs")).FullName;
		ShellFileOperation op = new ShellFileOperation();
		op.SourceFiles.Add(Path.Combine(dir, "*.log"));
		op.DestinationFiles.Add(target);
		Assert.True(op.CopyFiles());
		Assert.Equal(2, Directory.GetFiles(target).Length);

		op.Flags = ShellFileOperationFlags.RenameOnCollision;
		op.SourceFiles.Add(Path.Combine(dir, "one.log"));
		op.DestinationFiles.Add(target);
		Assert.True(op.CopyFiles());
		Assert.True(File.Exists(Path.Combine(target, "Copy of one.log")));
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
		}
	}

}
