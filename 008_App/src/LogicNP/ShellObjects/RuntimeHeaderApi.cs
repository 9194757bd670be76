/*
 * Defines read-only event argument classes for task dialog notifications. Each one wraps a single
 * value (tick count, button or radio button ID, checkbox state, expanded state or link text)
 * passed to its internal constructor. Only code in this assembly can create them, while handlers
 * read the value through a get-only property.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace LogicNP.ShellObjects
{
	// TaskDialog timer tick event
	public class TaskDialogTimerTickEventArgs : EventArgs
	{
		internal int ticks;
		
		internal TaskDialogTimerTickEventArgs(int ticks)
		{
			this.ticks = ticks;
		}
		public int Ticks
		{
			get
			{
				return ticks;
			}
		}
	}

	// TaskDialog button click event
	public class TaskDialogButtonClickEventArgs : System.ComponentModel.CancelEventArgs
	{
		internal int buttonId;

		/// <summary>
		/// Cancel starts false explicitly; a handler may set it to true, and the code raising the
		/// event can read it back after the handlers return.
		/// </summary>
		internal TaskDialogButtonClickEventArgs(int buttonID)
		{
			this.Cancel = false;
			this.buttonId = buttonID;
		}
		public int ButtonID
		{
			get
			{
				return buttonId;
			}
		}
	}

	// TaskDialog radio button click event
	public class TaskDialogRadioButtonClickEventArgs : EventArgs
	{
		internal int radioButtonId;

		internal TaskDialogRadioButtonClickEventArgs(int radioButtonID)
		{
			radioButtonId = radioButtonID;
		}
		public int RadioButtonID
		{
			get
			{
				return radioButtonId;
			}
		}
	}

	// TaskDialog checkbox event
	public class TaskDialogCheckboxCheckEventArgs : EventArgs
	{
		internal bool isChecked;
		
		internal TaskDialogCheckboxCheckEventArgs(bool isChecked)
		{
			this.isChecked = isChecked;
		}
		public bool Checked
		{
			get
			{
				return isChecked;
			}
		}
	}

	// TaskDialog expando control click event
    public class TaskDialogExpandoControlClickEventArgs : EventArgs
    {
		internal bool isExpanded;
		
		internal TaskDialogExpandoControlClickEventArgs(bool expanded)
		{
			isExpanded = expanded;
		}
		public bool Expanded
		{
			get
			{
				return isExpanded;
			}
		}
    }

	// TaskDialog hyperlink click event
    public class TaskDialogHyperLinkClickEventArgs : EventArgs
    {
		internal string link;
		
		internal TaskDialogHyperLinkClickEventArgs(string link)
		{
			this.link = link;
		}
		public string Link
		{
			get
			{
				return link;
			}
		}
    }
}
