using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using LogicNP.ShComboBoxControl;

namespace ComInterop
{
	/// <summary>
	/// PIDL, shell folder and item helpers of the combo box. A PIDL is a chain of items, each led by
	/// its 16-bit size, ended by a zero size; copies made here are CoTaskMem that the caller frees.
	/// </summary>
	internal class ComHelper
	{
		/// <summary>Number of items in the chain; a null pointer and the empty (desktop) chain give 0.</summary>
		internal static unsafe int GetPidlItemCount(IntPtr pidl)
		{
			if (pidl == IntPtr.Zero)
				return 0;
			int count = 0;
			for (byte* item = (byte*)pidl; *(ushort*)item != 0; item += *(ushort*)item)
				count++;
			return count;
		}

		/// <summary>Byte length of the chain with its terminator; 0 for a null pointer.</summary>
		internal static unsafe int GetPidlSize(IntPtr pidl)
		{
			if (pidl == IntPtr.Zero)
				return 0;
			int size = 2;
			for (byte* item = (byte*)pidl; *(ushort*)item != 0; item += *(ushort*)item)
				size += *(ushort*)item;
			return size;
		}

		/// <summary>Copy of the whole chain; a null pointer stays null.</summary>
		internal static IntPtr ClonePidl(IntPtr pidl)
		{
			int size = GetPidlSize(pidl);
			if (size == 0)
				return IntPtr.Zero;
			IntPtr copy = Marshal.AllocCoTaskMem(size);
			NativeMethods.CopyMemory(copy, pidl, size);
			return copy;
		}

		/// <summary>
		/// head becomes a copy of the first count items of pidl and tail points at the rest inside
		/// pidl (not a copy).
		/// </summary>
		internal static unsafe void TruncatePidl(ref IntPtr head, ref IntPtr tail, IntPtr pidl, int count)
		{
			byte* item = (byte*)pidl;
			for (int i = 0; i < count && *(ushort*)item != 0; i++)
				item += *(ushort*)item;
			int offset = (int)(item - (byte*)pidl);
			head = Marshal.AllocCoTaskMem(offset + 2);
			NativeMethods.CopyMemory(head, pidl, offset);
			Marshal.WriteInt16(head, offset, 0);
			tail = (IntPtr)item;
		}

		/// <summary>partial becomes a copy of the first count items of pidl.</summary>
		internal static void TruncatePidl(ref IntPtr partial, IntPtr pidl, int count)
		{
			IntPtr rest = IntPtr.Zero;
			TruncatePidl(ref partial, ref rest, pidl, count);
		}

		/// <summary>
		/// Splits pidl into a copy of all but its last item (parent, which the caller frees) and a
		/// pointer to the last item inside pidl (child). A single item gives a null parent; an empty
		/// chain gives two nulls.
		/// </summary>
		internal static void SplitPidl(ref IntPtr parent, ref IntPtr child, IntPtr pidl)
		{
			int count = GetPidlItemCount(pidl);
			parent = child = IntPtr.Zero;
			if (count == 0)
				return;
			if (count == 1)
			{
				child = pidl;
				return;
			}
			TruncatePidl(ref parent, ref child, pidl, count - 1);
		}

		/// <summary>New chain holding first followed by second; null counts as empty.</summary>
		internal static IntPtr CombinePidls(IntPtr first, IntPtr second)
		{
			if (first == IntPtr.Zero)
				return ClonePidl(second);
			if (second == IntPtr.Zero)
				return ClonePidl(first);
			int firstSize = GetPidlSize(first) - 2;
			int secondSize = GetPidlSize(second);
			IntPtr result = Marshal.AllocCoTaskMem(firstSize + secondSize);
			NativeMethods.CopyMemory(result, first, firstSize);
			NativeMethods.CopyMemory(NativeMethods.OffsetPointer(result, firstSize), second, secondSize);
			return result;
		}

		internal static IntPtr ParseDisplayName(IShellFolder desktop, string path)
		{
			IntPtr text = Marshal.StringToCoTaskMemAuto(path);
			IntPtr pidl = ParseDisplayName(desktop, text);
			Marshal.FreeCoTaskMem(text);
			return pidl;
		}

		/// <summary>
		/// Parses a path (in the system's character width) into a full PIDL from the desktop; null on
		/// failure, else a list the caller frees.
		/// </summary>
		internal static unsafe IntPtr ParseDisplayName(IShellFolder desktop, IntPtr path)
		{
			IntPtr pidl = IntPtr.Zero;
			IntPtr widePath = path;
			byte* buffer = stackalloc byte[1040];
			if (!NativeMethods.IsUnicodeSystem)
			{
				NativeMethods.MultiByteToWideChar(0, 1, path, -1, (IntPtr)buffer, 520);
				widePath = (IntPtr)buffer;
			}
			if (desktop.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, widePath, IntPtr.Zero, (IntPtr)(&pidl), IntPtr.Zero) < 0)
				return IntPtr.Zero;
			return pidl;
		}

		/// <summary>
		/// Binds the folder of pidl under desktop and returns the HRESULT, with folder null on failure.
		/// The folder interface is always asked for; an object that doesn't give it is wrapped in
		/// ComProxy.
		/// </summary>
		internal static unsafe int BindToFolder(IShellFolder desktop, IntPtr pidl, IntPtr bindContext, ref Guid riid, out IShellFolder folder)
		{
			IntPtr pointer;
			Guid folderIid = typeof(IShellFolder).GUID;
			folder = null;
			int result = desktop.BindToObject(pidl, IntPtr.Zero, ref folderIid, &pointer);
			if (result >= 0)
			{
				object target = Marshal.GetObjectForIUnknown(pointer);
				Marshal.Release(pointer);
				folder = target as IShellFolder;
				if (folder == null)
					folder = new ComProxy(target);
			}
			return result;
		}

		/// <summary>Releases runtime-callable wrappers only; the reflection proxies are no COM objects.</summary>
		internal static void ReleaseComObject(object target)
		{
			try
			{
				if (!target.GetType().Name.EndsWith("Proxy"))
					Marshal.ReleaseComObject(target);
			}
			catch
			{
			}
		}

		internal static void OpenUrl(string url)
		{
			Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
		}

		/// <summary>Hands a mouse message of a tooltip's tool window to the tooltip (TTM_RELAYEVENT).</summary>
		internal static unsafe void RelayToolTipMessage(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ComboBoxHostWindow toolTip)
		{
			if (toolTip == null || toolTip.Handle == IntPtr.Zero)
				return;
			System.Windows.Forms.Message msg = System.Windows.Forms.Message.Create(hWnd, message, wParam, lParam);
			IntPtr* native = stackalloc IntPtr[7];
			native[0] = msg.HWnd;
			native[1] = (IntPtr)msg.Msg;
			native[2] = msg.WParam;
			native[3] = msg.LParam;
			native[4] = native[5] = native[6] = IntPtr.Zero;
			NativeMethods.SendMessage(toolTip.Handle, 0x407/*TTM_RELAYEVENT*/, IntPtr.Zero, (IntPtr)native);
		}

		internal static int AddComboItem(IntPtr pidl, int index, int indent, ShellTreeWindow window)
		{
			return AddComboItem(pidl, index, indent, window, false);
		}

		/// <summary>
		/// Inserts pidl (taken over by the item) at index (-1: at the end) with the shell's name, icon,
		/// open icon and overlay for it; fullPath shows the item's file system path instead of its
		/// name. Returns the new item's index.
		/// </summary>
		internal static unsafe int AddComboItem(IntPtr pidl, int index, int indent, ShellTreeWindow window, bool fullPath)
		{
			BrowserLauncher.ShellItemNode* node = (BrowserLauncher.ShellItemNode*)Marshal.AllocCoTaskMem(sizeof(BrowserLauncher.ShellItemNode));
			node->Pidl = pidl;
			NativeFindData info = default(NativeFindData);
			int size = Marshal.SizeOf(info);
			NativeMethods.SHGetFileInfo(pidl, 0, ref info, size, 0x4000/*SYSICONINDEX*/ | 0x800/*ATTRIBUTES*/ | 0x200/*DISPLAYNAME*/ | 0x8/*PIDL*/ | 0x1/*SMALLICON*/);
			string text = info.Path;
			int image = window.GetIconIndex(info.Flags);
			ItemAttributes attributes = (ItemAttributes)info.Size;
			NativeMethods.SHGetFileInfo(pidl, 0, ref info, size, 0x4000/*SYSICONINDEX*/ | 0x8/*PIDL*/ | 0x2/*OPENICON*/ | 0x1/*SMALLICON*/);
			if (fullPath)
			{
				byte* path = stackalloc byte[NativeMethods.MaxPathBytes];
				if (NativeMethods.SHGetPathFromIDList(pidl, (IntPtr)path) != 0)
					text = Marshal.PtrToStringAuto((IntPtr)path);
			}
			ComboBoxMessage item = default(ComboBoxMessage);
			item.Mask = 0x3F; // text, image, selected image, overlay, indent, data
			item.Item = (IntPtr)index;
			item.Text = Marshal.StringToCoTaskMemAuto(text);
			item.TextMax = text.Length;
			item.Image = image;
			item.SelectedImage = window.GetIconIndex(info.Flags);
			if ((attributes & ItemAttributes.Link) != 0)
				item.Overlay = (int)OverlayIcons.OverlayIconShortcut;
			else if ((attributes & ItemAttributes.Share) != 0)
				item.Overlay = (int)OverlayIcons.OverlayIconShare;
			item.Indent = indent;
			item.Param = (IntPtr)node;
			int position = window.InsertItem(&item);
			Marshal.FreeCoTaskMem(item.Text);
			window.owner.OnItemAdded(window, position);
			return position;
		}
	}
}
