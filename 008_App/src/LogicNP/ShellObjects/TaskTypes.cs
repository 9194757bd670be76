/*
 * The Task Scheduler 1.0 objects behind TaskSchedulerComponent: the scheduler coclass and its
 * interface, the task and trigger interfaces, the months of a monthly trigger, and the managed
 * Task and Trigger that wrap a scheduled work item and one of its triggers.
 */
using System;
using System.Runtime.InteropServices;
using App.Interop;

namespace LogicNP.ShellObjects
{
	[Flags]
	public enum MonthsOfTheYear
	{
		January = 0x1,
		February = 0x2,
		March = 0x4,
		April = 0x8,
		May = 0x10,
		June = 0x20,
		July = 0x40,
		August = 0x80,
		September = 0x100,
		October = 0x200,
		November = 0x400,
		December = 0x800,
		AllMonths = 0xFFF,
	}

	/// <summary>
	/// A scheduled task, as TaskSchedulerComponent creates or opens it.
	/// </summary>
	public class Task
	{
		internal IItemStore iTask;
		string name;

		internal Task(IItemStore iTask, string name)
		{
			this.iTask = iTask;
			this.name = name;
		}

		delegate void TextGetter(out IntPtr text);

		static string ReadText(TextGetter get)
		{
			IntPtr text;
			get(out text);
			return NativeStrings.PtrToString(text);
		}

		/// <summary>
		/// Gets or sets the program the task runs.
		/// </summary>
		public string ApplicationName
		{
			get { return ReadText(iTask.GetPath); }
			set { iTask.SetPath(value); }
		}

		/// <summary>
		/// Gets or sets the command line parameters of the program.
		/// </summary>
		public string Parameters
		{
			get { return ReadText(iTask.GetOwner); }
			set { iTask.SetOwner(value); }
		}

		/// <summary>
		/// Gets or sets the folder the program starts in.
		/// </summary>
		public string WorkingDirectory
		{
			get { return ReadText(iTask.GetLabel); }
			set { iTask.SetLabel(value); }
		}

		/// <summary>
		/// Gets or sets the comment of the task.
		/// </summary>
		public string Comment
		{
			get { return ReadText(iTask.GetTitle); }
			set { iTask.SetTitle(value); }
		}

		/// <summary>
		/// Gets the triggers of the task: those of a monthly type as MonthlyTrigger; the task has no
		/// class for the others.
		/// </summary>
		public Trigger[] Triggers
		{
			get
			{
				ushort count;
				iTask.GetItemMode(out count);
				System.Collections.Generic.List<Trigger> triggers = new System.Collections.Generic.List<Trigger>();
				for (ushort i = 0; i < count; i++)
				{
					TriggerInfo info;
					iTask.BindItem(i, out info);
					MonthlyTrigger trigger = new MonthlyTrigger(info);
					// Type 3 (MonthlyDate) is the monthly one, as MonthlyTrigger sets it.
					if (trigger._trigger.Type == Weekday.MonthlyDate)
						triggers.Add(trigger);
				}
				return triggers.ToArray();
			}
		}

		/// <summary>
		/// Adds a trigger to the task: the trigger's settings, now and when they change, are the task's.
		/// </summary>
		public void AddTrigger(Trigger trigger)
		{
			ushort index;
			iTask.GetItemInfo(out index, out trigger.iTrigger);
			trigger.property_changed();
		}

		/// <summary>
		/// Saves the task to the scheduler's tasks folder.
		/// </summary>
		/// <returns>true if the task was saved, false otherwise.</returns>
		public bool Save()
		{
			return ((IFileLoader)iTask).Save(null, true) == 0;
		}

		/// <summary>
		/// Releases the task's scheduler object.
		/// </summary>
		public void Close()
		{
			if (iTask != null)
			{
				Marshal.ReleaseComObject(iTask);
				iTask = null;
			}
		}
	}

	/// <summary>
	/// One trigger of a task: its settings, written back to the task's trigger when they change.
	/// </summary>
	public abstract class Trigger
	{
		internal TimeRecord _trigger;
		internal TriggerInfo iTrigger;

		protected Trigger()
		{
			_trigger.TriggerSize = (ushort)Marshal.SizeOf(typeof(TimeRecord));
		}

		internal Trigger(TriggerInfo iTrigger) : this()
		{
			this.iTrigger = iTrigger;
			iTrigger.GetTrigger(ref _trigger);
		}

		public DateTime StartDateTime
		{
			get { return new DateTime(_trigger.BeginYear, _trigger.BeginMonth, _trigger.BeginDay, _trigger.StartHour, _trigger.StartMinute, 0); }
			set
			{
				_trigger.BeginYear = (ushort)value.Year;
				_trigger.BeginMonth = (ushort)value.Month;
				_trigger.BeginDay = (ushort)value.Day;
				_trigger.StartHour = (ushort)value.Hour;
				_trigger.StartMinute = (ushort)value.Minute;
				property_changed();
			}
		}

		internal void property_changed()
		{
			if (iTrigger != null)
				iTrigger.SetTrigger(ref _trigger);
		}
	}
}

namespace App.Interop
{
	[ComImport, Guid("148BD52A-A2AB-11CE-B11F-00AA00530503")]
	internal class TaskServiceClass
	{
	}

	// ITaskScheduler.
	[ComImport, Guid("148BD527-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITaskService
	{
		void SetTargetComputer([MarshalAs(UnmanagedType.LPWStr)] string computer);
		void GetTargetComputer(out IntPtr computer);
		void Enum(out IItemEnumerator enumerator);
		void Activate([MarshalAs(UnmanagedType.LPWStr)] string name, ref Guid iid, [MarshalAs(UnmanagedType.IUnknown)] out object task);
		void Delete([MarshalAs(UnmanagedType.LPWStr)] string name);
		void NewWorkItem([MarshalAs(UnmanagedType.LPWStr)] string name, ref Guid classId, ref Guid iid, [MarshalAs(UnmanagedType.IUnknown)] out object task);
	}

	// The task coclass: NewWorkItem takes its class id.
	[ComImport, Guid("148BD520-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITaskFolder
	{
	}

	// ITaskTrigger.
	[ComImport, Guid("148BD52B-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface TriggerInfo
	{
		void SetTrigger(ref TimeRecord trigger);
		void GetTrigger(ref TimeRecord trigger);
	}

	internal struct SecondaryValue
	{
		public ushort WeeksInterval;
		public ushort DaysOfTheWeek;
	}

	internal struct TertiaryValue
	{
		public uint DaysOfMonth;
		public ushort MonthsOfYear;
	}

	internal static class NativeStrings
	{
		// Takes a string the scheduler allocated and frees it.
		internal static string PtrToString(IntPtr text)
		{
			if (text == IntPtr.Zero)
				return null;
			string result = Marshal.PtrToStringUni(text);
			Marshal.FreeCoTaskMem(text);
			return result;
		}
	}
}
