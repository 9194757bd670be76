using System;
using System.Runtime.InteropServices;

namespace ComInterop
{
	/// <summary>
	/// The combo box's tooltip window: one tool per window (the combo and its edit child), whose
	/// mouse messages ShellTreeWindow relays to it.
	/// </summary>
	internal class ComboBoxHostWindow : System.Windows.Forms.NativeWindow
	{
		internal bool CreateHostWindow(IntPtr ownerHandle)
		{
			System.Windows.Forms.CreateParams createParams = new System.Windows.Forms.CreateParams();
			createParams.ClassName = "tooltips_class32";
			createParams.Caption = string.Empty;
			createParams.Style = unchecked((int)0x80000000) /*WS_POPUP*/ | 0x1 /*TTS_ALWAYSTIP*/;
			createParams.Parent = ownerHandle;
			this.CreateHandle(createParams);
			return this.Handle != IntPtr.Zero;
		}

		/// <summary>Released before DestroyWindow, which Mono refuses for a NativeWindow that is no Control.</summary>
		public override void DestroyHandle()
		{
			IntPtr handle = this.Handle;
			this.ReleaseHandle();
			NativeMethods.DestroyWindow(handle);
		}

		internal void SetHostVisible(bool active)
		{
			NativeMethods.SendMessage(this.Handle, 0x401/*TTM_ACTIVATE*/, active, IntPtr.Zero);
		}

		/// <summary>Sets the widest a tip may get before it wraps; returns the former width.</summary>
		internal int GetTrackingValue(int width)
		{
			return (int)NativeMethods.SendMessage(this.Handle, NativeMethods.TTM_SETMAXTIPWIDTH, IntPtr.Zero, (IntPtr)width);
		}

		/// <summary>Gives the tool window toolHandle the tip text (in the system's character width).</summary>
		internal unsafe void UpdateToolTip(IntPtr toolHandle, IntPtr text)
		{
			this.RemoveToolTip(toolHandle);
			NativeItemData info = this.GetToolInfo(toolHandle);
			info.Right = text;
			NativeMethods.SendMessage(this.Handle, NativeMethods.TTM_ADDTOOL, IntPtr.Zero, &info);
		}

		internal unsafe void RemoveToolTip(IntPtr toolHandle)
		{
			NativeItemData info = this.GetToolInfo(toolHandle);
			NativeMethods.SendMessage(this.Handle, NativeMethods.TTM_DELTOOL, IntPtr.Zero, &info);
		}

		private NativeItemData GetToolInfo(IntPtr toolHandle)
		{
			NativeItemData info = default(NativeItemData);
			info.Size = Marshal.SizeOf(info);
			info.Id = 0x1; // TTF_IDISHWND
			info.Handle = NativeMethods.GetParent(toolHandle);
			info.Context = toolHandle;
			return info;
		}
	}
}
