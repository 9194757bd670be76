/*
 * The smaller pieces the shell components use: the tray icon's message window, icon store and
 * public icon list; the shell application and taskbar list coclasses; taskbar tabs; the progress
 * dialog animations; the preview host; the flags-enum editor and the page property grid; and the
 * remaining native records and event arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using LogicNP.ShellObjects;

namespace App.Interop
{
	// IPreviewHandler, as the hosted viewers implement it.
	[ComImport, Guid("8895b1c6-b41f-4c1c-a562-0d564250836f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IInPlaceObject
	{
		[PreserveSig] int SetWindow(IntPtr parent, ref CaptureArea bounds);
		[PreserveSig] int SetRect(ref CaptureArea bounds);
		[PreserveSig] int DoPreview();
		[PreserveSig] int Unload();
		[PreserveSig] int SetFocus();
		[PreserveSig] int QueryFocus(out IntPtr focus);
		[PreserveSig] uint TranslateAccelerator(ref WindowInfo message);
	}

	// IInitializeWithFile.
	[ComImport, Guid("b7d14566-0509-4cce-a71f-0a554233bd9b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IFileDocument
	{
		[PreserveSig] int Load([MarshalAs(UnmanagedType.LPWStr)] string path, uint mode);
	}

	// Receives the tray icon's callback and timer messages.
	internal class TrayMessageWindow : NativeWindow
	{
		TrayIcon owner;
		static readonly int TaskbarCreatedMessage = RegisterWindowMessage("TaskbarCreated");

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern int RegisterWindowMessage(string name);

		internal TrayMessageWindow(TrayIcon owner)
		{
			this.owner = owner;
		}

		public override void DestroyHandle()
		{
			NativeMethods.DestroyNativeWindow(this);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0x0113)
			{
				owner.OnTimerMessage((int)m.WParam);
				return;
			}
			if (m.Msg == TrayIcon.NotifyIconMessage)
			{
				switch ((int)m.LParam)
				{
					case 0x0201: owner.RaiseClick(MouseButtons.Left); break;
					case 0x0204: owner.RaiseClick(MouseButtons.Right); break;
					case 0x0207: owner.RaiseClick(MouseButtons.Middle); break;
					case 0x0202: owner.RaiseMouseButtonEvent(MouseButtons.Left, 1); owner.RaiseMouseClick(); break;
					case 0x0205: owner.RaiseMouseButtonEvent(MouseButtons.Right, 1); owner.RaiseMouseClick(); owner.ShowContextMenu(); break;
					case 0x0208: owner.RaiseMouseButtonEvent(MouseButtons.Middle, 1); owner.RaiseMouseClick(); break;
					case 0x0203: owner.RaiseMouseButtonEvent(MouseButtons.Left, 2); break;
					case 0x0206: owner.RaiseMouseButtonEvent(MouseButtons.Right, 2); break;
					case 0x0402: owner.RaiseBalloonShown(); break;
					case 0x0403: case 0x0404: case 0x0405: owner.RaiseBalloonHidden(); break;
				}
				return;
			}
			if (m.Msg == TaskbarCreatedMessage && TaskbarCreatedMessage != 0)
				owner.RestartIcon();
			base.WndProc(ref m);
		}
	}

	// The icons of a tray icon, as handles for the notify data.
	internal class IconImageSource
	{
		internal List<Icon> Icons = new List<Icon>();

		internal int GetCount()
		{
			return Icons.Count;
		}

		internal IntPtr GetIconHandle(int index)
		{
			if (index < 0 || index >= Icons.Count)
				return IntPtr.Zero;
			return Icons[index].Handle;
		}
	}

	[ComImport, Guid("13709620-C279-11CE-A49E-444553540000")]
	internal class ShellApplicationClass
	{
	}

	// Shell.Application, called late-bound through its dispatch ids.
	[ComImport, Guid("D8F015C0-C278-11CE-A49E-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface IShellDispatch
	{
		[DispId(0x60020007)] void MinimizeAll();
		[DispId(0x60020008)] void UndoMinimizeAll();
		[DispId(0x60020009)] void FileRun();
		[DispId(0x6002000a)] void CascadeWindows();
		[DispId(0x6002000b)] void TileVertically();
		[DispId(0x6002000c)] void TileHorizontally();
		[DispId(0x6002000d)] void ShutdownWindows();
		[DispId(0x60020010)] void SetTime();
		[DispId(0x60020011)] void TrayProperties();
		[DispId(0x60020012)] void Help();
		[DispId(0x60020013)] void FindFiles();
		[DispId(0x60020014)] void FindComputer();
		[DispId(0x60020016)] void ControlPanelItem([MarshalAs(UnmanagedType.BStr)] string item);
	}

	[ComImport, Guid("56FDF344-FD6D-11d0-958A-006097C9A090")]
	internal class TaskBarListClass
	{
	}

	// SIZE, as the thumbnail extraction takes it.
	[StructLayout(LayoutKind.Sequential)]
	internal struct NativeSize
	{
		internal int Width;
		internal int Height;

		internal NativeSize(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct SecurityAttributes
	{
		internal int Length;
		internal IntPtr SecurityDescriptor;
		internal int InheritHandle;
	}

	// Whatever owns a TimerWindow2 gets its WM_TIMER messages here.
	internal interface TimerTarget
	{
		void OnTimer(IntPtr timerId);
	}

	/// <summary>
	/// Shows a preview of a file: an image or icon viewer, else the shell's thumbnail.
	/// </summary>
	internal class PreviewHost : UserControl
	{
		HostedViewControl viewer;

		internal bool LoadPreview(string file)
		{
			UnloadPreview();
			string extension = Path.GetExtension(file).ToLowerInvariant();
			if (extension == ".ico")
				viewer = new IconViewer();
			else if (extension == ".bmp" || extension == ".jpg" || extension == ".jpeg" || extension == ".gif" || extension == ".png" || extension == ".tif" || extension == ".tiff")
				viewer = new ImageViewer();
			else
				viewer = new ThumbnailViewer();
			if (((IFileDocument)viewer).Load(file, 0) != 0)
			{
				UnloadPreview();
				return false;
			}
			CaptureArea bounds = new CaptureArea(ClientRectangle);
			((IInPlaceObject)viewer).SetWindow(Handle, ref bounds);
			return ((IInPlaceObject)viewer).DoPreview() == 0;
		}

		internal void UnloadPreview()
		{
			if (viewer == null)
				return;
			((IInPlaceObject)viewer).Unload();
			viewer.Dispose();
			viewer = null;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (viewer != null)
			{
				CaptureArea bounds = new CaptureArea(ClientRectangle);
				((IInPlaceObject)viewer).SetRect(ref bounds);
			}
		}
	}

	// Edits a flags enum as a drop-down list of check boxes.
	internal class MonthsOfTheYearEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (service == null || value == null)
				return value;
			Type type = value.GetType();
			long current = Convert.ToInt64(value);
			CheckedListBox list = new CheckedListBox();
			list.CheckOnClick = true;
			foreach (object flag in Enum.GetValues(type))
			{
				long bits = Convert.ToInt64(flag);
				if (bits != 0)
					list.Items.Add(flag, (current & bits) == bits);
			}
			service.DropDownControl(list);
			long result = 0;
			foreach (object flag in list.CheckedItems)
				result |= Convert.ToInt64(flag);
			return Enum.ToObject(type, result);
		}
	}

	// The property grid of the wizard page editor; PageSite is the wizard whose pages it edits.
	internal class PropertyInspector : PropertyGrid
	{
		Wizard pageSite;

		internal Wizard PageSite
		{
			get { return pageSite; }
			set
			{
				pageSite = value;
				Site = value == null ? null : value.Site;
			}
		}
	}
}

namespace LogicNP.ShellObjects
{
	using App.Interop;

	/// <summary>
	/// The icons of a tray icon; the first is shown, and all are the frames of its animation.
	/// </summary>
	public class TrayImageList : CollectionBase
	{
		TrayIcon owner;

		internal TrayImageList(TrayIcon owner)
		{
			this.owner = owner;
		}

		public Icon this[int index]
		{
			get { return (Icon)List[index]; }
		}

		public int Add(Icon icon)
		{
			return List.Add(icon);
		}

		protected override void OnValidate(object value)
		{
			if (!(value is Icon))
				throw new ArgumentException("Only icons can be added.");
		}

		// The icon store of the tray icon always holds the same icons as the list.
		void Synchronize()
		{
			owner.imageSource.Icons.Clear();
			foreach (Icon icon in List)
				owner.imageSource.Icons.Add(icon);
		}

		protected override void OnInsertComplete(int index, object value) { Synchronize(); }
		protected override void OnSetComplete(int index, object oldValue, object newValue) { Synchronize(); }
		protected override void OnRemoveComplete(int index, object value) { Synchronize(); }
		protected override void OnClearComplete() { Synchronize(); }
	}

	public class ShellTaskBarTab
	{
		string text;
		IntPtr windowHandle;

		internal ShellTaskBarTab(string text, IntPtr windowHandle)
		{
			this.text = text;
			this.windowHandle = windowHandle;
		}

		public string Text { get { return text; } }

		public IntPtr WindowHandle { get { return windowHandle; } }
	}

	public enum ProgressDialogAnimation
	{
		NoAnimation = 0,
		Custom = 1,
		Search = 150,
		FileMove = 160,
		FileCopy = 161,
		FileDeleteToRecycleBin = 162,
		EmptyRecycleBin = 163,
		FileDelete = 164,
	}

	// The tray icon's context menu as it is about to show: ContextMenuShowing handlers fill it.
	public class ContextMenuEventArgs : EventArgs
	{
		ShellContextMenu menu;

		internal ContextMenuEventArgs(ShellContextMenu menu)
		{
			this.menu = menu;
		}

		public ShellContextMenu Menu
		{
			get { return menu; }
		}
	}

	// The item picked from the tray icon's context menu.
	public class ContextMenuItemEventArgs : EventArgs
	{
		string itemText;
		int itemIndex;

		internal ContextMenuItemEventArgs(string itemText, int itemIndex)
		{
			this.itemText = itemText;
			this.itemIndex = itemIndex;
		}

		public string ItemText
		{
			get { return itemText; }
		}

		public int ItemIndex
		{
			get { return itemIndex; }
		}
	}

	// Nothing in the components raises these yet: their events are declared for the control
	// resizer and the mouse hook.
	public class ControlResizeEventArgs : EventArgs
	{
	}

	public class MouseHookEventArgs : EventArgs
	{
	}
}
