using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using App.Interop;
using LogicNP.ShellObjects;

namespace LogicNP.ShellObjects
{
	/// <summary>
	/// Represents a trigger with more month customizations.
	/// </summary>
	public class MonthlyTrigger : Trigger
	{
		/// <summary>
		/// Initializes a new instance of the MonthlyTrigger class.
		/// </summary>
		public MonthlyTrigger()
		{
			StartDateTime = DateTime.Now;
			_trigger.Type = Weekday.MonthlyDate;
			_trigger.TriggerDefinition.MonthlyTrigger.MonthsOfYear = (ushort) MonthsOfTheYear.AllMonths;
			_trigger.TriggerDefinition.MonthlyTrigger.DaysOfMonth = (uint) DaysOfTheMonth.Day01;
		}

		/// <summary>
		/// Initializes a new instance of the MonthlyTrigger class.
		/// </summary>
		/// <param name="runDateTime">What time the job will be launched.</param>
		/// <param name="daysOfMonth">Day of the month the job will be launched.</param>
		/// <param name="months">Which months the job will be launched.</param>
		public MonthlyTrigger(DateTime runDateTime, int daysOfMonth, MonthsOfTheYear months) : base()
		{
			StartDateTime = runDateTime;
			_trigger.Type = Weekday.MonthlyDate;
			_trigger.TriggerDefinition.MonthlyTrigger.MonthsOfYear = (ushort) months;
			_trigger.TriggerDefinition.MonthlyTrigger.DaysOfMonth = (uint) daysOfMonth;
		}

		/// <summary>
		/// Initializes a new instance of the MonthlyTrigger class.
		/// </summary>
		/// <param name="runDateTime">What time the job will be launched.</param>
		/// <param name="daysOfMonth">Day of the month the job will be launched.</param>
		public MonthlyTrigger(DateTime runDateTime, int daysOfMonth) : this(runDateTime, daysOfMonth, MonthsOfTheYear.AllMonths) { }

		internal MonthlyTrigger(TriggerInfo iTrigger) : base(iTrigger) { }

		/// <summary>
		/// Gets or sets which months the job will be launched.
		/// </summary>
		[Editor(typeof(MonthsOfTheYearEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public MonthsOfTheYear MonthsOfTheYear
		{
			get { return (MonthsOfTheYear) _trigger.TriggerDefinition.MonthlyTrigger.MonthsOfYear; }
			set { _trigger.TriggerDefinition.MonthlyTrigger.MonthsOfYear = (ushort) value; property_changed(); }
		}

		/// <summary>
		/// Gets or sets which days of the month the job will be launched.
		/// </summary>
		public DaysOfTheMonth DaysOfTheMonth
		{
			get { return (DaysOfTheMonth) _trigger.TriggerDefinition.MonthlyTrigger.DaysOfMonth; }
			set { _trigger.TriggerDefinition.MonthlyTrigger.DaysOfMonth = (uint) value; property_changed(); }
		}
	}
}

namespace App.Interop
{
	/// <summary>
	/// Controls the Windows Task Scheduler service.
	/// </summary>
	[Description("Control the Windows Task Scheduler service and create, delete and modify tasks.")]
	[Designer("LogicNP.ShellObjects.Design.TaskSchedulerDesigner, LogicNP.ShellObjects.Design")]
	public class TaskSchedulerComponent : System.ComponentModel.Component
	{
		private ITaskService _scheduler;

		private License _license;

		/// <summary>
		/// Interface id of a registered task.
		/// </summary>
		internal static Guid RegisteredTaskInterfaceId = Marshal.GenerateGuidForType(typeof(IItemStore));

		/// <summary>
		/// Interface id of a task folder.
		/// </summary>
		internal static Guid TaskFolderInterfaceId = Marshal.GenerateGuidForType(typeof(ITaskFolder));

		/// <summary>
		/// Initializes a new instance of the TaskSchedulerComponent class.
		/// </summary>
		public TaskSchedulerComponent()
		{
			try
			{
				_scheduler = new TaskServiceClass() as ITaskService;
				_license = null;
			}
			catch (Exception e)
			{				
				System.Windows.Forms.MessageBox.Show(e.ToString());
				throw;
			}
		}

		/// <summary>
		/// Newly create a job and return the Task instance.
		/// </summary>
		/// <param name="task">Name of the task (job) to create.</param>
		public Task CreateTask(string task)
		{
			TrialLicenseProvider.CheckTrial(typeof(TaskSchedulerComponent), 5);

			Task tempTask = GetTask(task);
			if (tempTask != null)
			{
				tempTask.Close();
				throw new ArgumentException();
			}

			try
			{
				object u;
				_scheduler.NewWorkItem(task, ref TaskFolderInterfaceId, ref RegisteredTaskInterfaceId, out u);
				IItemStore retTask = (IItemStore) u;
				return new Task(retTask, task);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Open a job and return a Task instance.
		/// </summary>
		/// <param name="task">Name of the task (job) to open.</param>
		public Task GetTask(string task)
		{
			TrialLicenseProvider.CheckTrial(typeof(TaskSchedulerComponent), 5);

			try
			{
				object o;
				_scheduler.Activate(task, ref RegisteredTaskInterfaceId, out o);
				IItemStore activateTask = (IItemStore) o;
				return new Task(activateTask, task);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Delete a job.
		/// </summary>
		/// <param name="task">Name of the task (job) to delete.</param>
		/// <returns>true if delete was successful, false otherwise.</returns>
		public bool DeleteTask(string task)
		{
			TrialLicenseProvider.CheckTrial(typeof(TaskSchedulerComponent), 5);

			try
			{
				_scheduler.Delete(task);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the names of all tasks.
		/// </summary>
		public string[] GetTaskNames()
		{
			TrialLicenseProvider.CheckTrial(typeof(TaskSchedulerComponent), 5);

			const int maxCount = 20;
			string[] totalNames = new string[0];
			int totalIndex = 0;

			IItemEnumerator ewi;
			_scheduler.Enum(out ewi);

			IntPtr itemPtrs;
			uint returnCount;

			while ((ewi.Next(maxCount, out itemPtrs, out returnCount) >= 0) && (returnCount > 0))
			{
				totalNames = AddArrayEntries(totalNames, returnCount);

				IntPtr itemPtr;
				while (returnCount > 0)
				{
					itemPtr = Marshal.ReadIntPtr(itemPtrs, (int) (--returnCount) * IntPtr.Size);
					totalNames[totalIndex++] = Marshal.PtrToStringUni(itemPtr);
					Marshal.FreeCoTaskMem(itemPtr);
				}

				Marshal.FreeCoTaskMem(itemPtrs);
			}

			return totalNames;
		}

		private string[] AddArrayEntries(string[] originalArray, uint additionalCount)
		{
			string[] newArray = new string[originalArray.Length + additionalCount];

			for (int i=0; i<originalArray.Length; i++)
				newArray[i] = originalArray[i];

			return newArray;
		}

		/// <summary>
		/// Gets or sets the folder name.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string FolderName
		{
			get
			{
				IntPtr temp;
				_scheduler.GetTargetComputer(out temp);
				return NativeStrings.PtrToString(temp);
			}

			set { _scheduler.SetTargetComputer(value); }
		}

		protected override void Dispose(bool disposing)
		{
			if (_scheduler != null)
			{
				Marshal.ReleaseComObject(_scheduler);
				_scheduler = null;
			}

			if (disposing)
			{
				if (_license != null)
				{
					_license.Dispose();
					_license = null;
				}
			}

			base.Dispose( disposing );
		}
	}
}
