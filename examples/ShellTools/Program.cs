using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Interop;
using LogicNP.ShellObjects;

namespace ShellTools
{
	// A console host of the shell components: the first argument names one job, the rest are its
	// input. It does the host's part only; the components do the work, behind their own trial
	// checks (their reminder shows now and then, and the user closes it).
	public static class Program
	{
		const string Usage = "usage: ShellTools link TARGET FILE.lnk | url URL FILE.url | copy|move|delete SOURCE... [DESTINATION]\n"
			+ "                  | popup TITLE TEXT | tray TEXT | task NAME PROGRAM";

		[STAThread]
		public static int Main(string[] args)
		{
			string job = args.Length > 0 ? args[0] : "";
			string[] input = args.Skip(1).ToArray();
			switch (job + " " + Math.Min(input.Length, 2))
			{
				case "link 2": return Link(input[0], input[1]);
				case "url 2": return Url(input[0], input[1]);
				case "copy 2": case "move 2": case "delete 1": case "delete 2": return FileOperation(job, input);
				case "popup 2": return Popup(input[0], input[1]);
				case "tray 1": return Tray(input[0]);
				case "task 2": return Task(input[0], input[1]);
			}
			Console.Error.WriteLine(Usage);
			return 2;
		}

		static int Failed(string what)
		{
			Console.Error.WriteLine("failed: " + what);
			return 1;
		}

		static int Link(string target, string file)
		{
			using (ShellLink link = new ShellLink())
			{
				link.TargetPath = target;
				if (!link.SaveToFile(file))
					return Failed("saving " + file);
			}
			using (ShellLink link = new ShellLink())
			{
				if (!link.LoadFromFile(file))
					return Failed("loading " + file);
				Console.WriteLine("target: " + link.TargetPath);
				Console.WriteLine("arguments: " + link.Arguments);
			}
			return 0;
		}

		static int Url(string url, string file)
		{
			using (UrlLink link = new UrlLink())
			{
				link.Url = url;
				if (!link.SaveTo(file))
					return Failed("saving " + file);
			}
			using (UrlLink link = new UrlLink())
			{
				if (!link.LoadFrom(file))
					return Failed("loading " + file);
				Console.WriteLine("url: " + link.Url);
			}
			return 0;
		}

		// copy and move take the last path as the destination; delete takes every path as a source.
		static int FileOperation(string job, string[] paths)
		{
			using (ShellFileOperation operation = new ShellFileOperation())
			{
				int sources = job == "delete" ? paths.Length : paths.Length - 1;
				for (int i = 0; i < sources; i++)
					operation.SourceFiles.Add(paths[i]);
				if (job != "delete")
					operation.DestinationFiles.Add(paths[paths.Length - 1]);
				bool done = job == "copy" ? operation.CopyFiles() : job == "move" ? operation.MoveFiles() : operation.DeleteFiles();
				Console.WriteLine(job + ": " + (done ? "done" : "failed") + ", ErrorCode " + operation.ErrorCode);
				return done ? 0 : 1;
			}
		}

		// The popup's link line holds the title, above its text.
		static int Popup(string title, string text)
		{
			using (ShellPopupNotification notification = new ShellPopupNotification())
			{
				notification.LinkString = title;
				notification.TextString = text;
				notification.AfterClose += delegate { Application.ExitThread(); };
				notification.ShowPopup();
				Application.Run();
			}
			return 0;
		}

		static int Tray(string text)
		{
			using (TrayIcon tray = new TrayIcon())
			{
				tray.Icons.Add(SystemIcons.Information);
				tray.BalloonStyle = true;
				tray.BalloonText = text;
				tray.BalloonTimeout = 10000;
				tray.BalloonHidden += delegate { Application.ExitThread(); };
				tray.Visible = true;
				Application.Run();
			}
			return 0;
		}

		// Creates and saves a task that runs the program monthly, prints it as read back, deletes it.
		static int Task(string name, string program)
		{
			using (TaskSchedulerComponent scheduler = new TaskSchedulerComponent())
			{
				LogicNP.ShellObjects.Task task = scheduler.CreateTask(name);
				if (task == null)
					return Failed("creating task " + name);
				task.ApplicationName = program;
				task.AddTrigger(new MonthlyTrigger());
				bool saved = task.Save();
				task.Close();
				if (!saved)
					return Failed("saving task " + name);
				task = scheduler.GetTask(name);
				Console.WriteLine("task: " + name);
				Console.WriteLine("program: " + task.ApplicationName);
				foreach (MonthlyTrigger trigger in task.Triggers)
					Console.WriteLine("monthly trigger: from " + trigger.StartDateTime + " on " + trigger.DaysOfTheMonth + " of " + trigger.MonthsOfTheYear);
				task.Close();
				scheduler.DeleteTask(name);
			}
			return 0;
		}
	}
}
