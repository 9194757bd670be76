/*
 * Probes once whether a COM object can be created, caching the result in shared fields that every
 * later call returns.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using FlagEditors;

namespace LogicNP.FolderViewControl
{
	public partial class FolderView : System.Windows.Forms.Control
	{
		internal bool CheckComAvailability()
		{
			if(availabilityChecked == false)
			{
				try
				{
					IntPtr instance = IntPtr.Zero;
					int ret = NativeMethods.CoCreateInstance(ref NativeMethods.ClassId, NativeMethods.OuterUnknown, 1, ref NativeMethods.InterfaceId, ref instance);
					if(instance != IntPtr.Zero)
					{
						// The probe instance is released immediately, since only whether creation
						// succeeded matters.
						int refCount = Marshal.Release(instance);
						isAvailable = true;
					}
					else
						isAvailable = false;
				}
				catch
				{
				}
				// Set even after an exception, so a failed probe is never retried and isAvailable
				// keeps its prior value.
				availabilityChecked = true;
			}
			return(isAvailable);
		}
	}
}
