/*
 * The WPF element that hosts a Windows Forms control for the WPF wrappers of the list control.
 */
using System.Windows.Forms.Integration;

namespace LogicNP.FileViewControl
{
	public class ScrollableWindowsFormsHost : WindowsFormsHost
	{
	}
}
