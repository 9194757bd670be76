using System;
using System.Runtime.InteropServices;
using LogicNP.ShComboBoxControl;

namespace ComInterop
{
	/// <summary>The work behind a ComboBoxItem: item index in its ShellTreeWindow.</summary>
	internal class ComboBoxItem2
	{
		internal ShellTreeWindow Owner;
		private int index;

		internal ComboBoxItem2(ShellTreeWindow owner, int index)
		{
			this.Owner = owner;
			this.index = index;
		}

		private unsafe BrowserLauncher.ShellItemNode* Node
		{
			get { return (BrowserLauncher.ShellItemNode*)this.Owner.GetNodeHandle(this.index); }
		}

		internal unsafe IntPtr GetPidl()
		{
			return this.Node->Pidl;
		}

		internal bool GetIsCustom()
		{
			return this.GetPidl() == (IntPtr)(-1);
		}

		internal int GetIndex()
		{
			return this.index;
		}

		internal int GetPrevious()
		{
			return this.index - 1;
		}

		internal int GetNext()
		{
			return this.index + 1;
		}

		internal bool IsLastItem()
		{
			return this.Owner.GetSelectedIndex() == this.index;
		}

		internal unsafe string GetPath()
		{
			if (this.GetIsCustom())
				return string.Empty;
			byte* path = stackalloc byte[NativeMethods.MaxPathBytes];
			if (NativeMethods.SHGetPathFromIDList(this.GetPidl(), (IntPtr)path) == 0)
				return string.Empty;
			return Marshal.PtrToStringAuto((IntPtr)path);
		}

		internal string GetDisplayName()
		{
			if (this.GetIsCustom())
				return this.GetText();
			NativeFindData info = default(NativeFindData);
			NativeMethods.SHGetFileInfo(this.GetPidl(), 0, ref info, Marshal.SizeOf(info), 0x0208);
			return info.Path;
		}

		internal unsafe string GetText()
		{
			byte* text = stackalloc byte[NativeMethods.MaxPathBytes];
			this.Owner.GetItemHandle(this.index, (IntPtr)text);
			return Marshal.PtrToStringAuto((IntPtr)text);
		}

		internal unsafe void SetText(string text)
		{
			ComboBoxMessage item = default(ComboBoxMessage);
			item.Mask = 1;
			item.Item = (IntPtr)this.index;
			item.Text = Marshal.StringToCoTaskMemAuto(text);
			this.Owner.SetItemInfo(&item);
			Marshal.FreeCoTaskMem(item.Text);
		}

		private unsafe ComboBoxMessage GetItem(uint mask)
		{
			ComboBoxMessage item = default(ComboBoxMessage);
			item.Mask = mask;
			item.Item = (IntPtr)this.index;
			this.Owner.GetItemInfo(&item);
			return item;
		}

		private unsafe void SetItem(ComboBoxMessage item)
		{
			item.Item = (IntPtr)this.index;
			this.Owner.SetItemInfo(&item);
		}

		/// <summary>The item's indentation.</summary>
		internal int GetItemTop()
		{
			return this.GetItem(0x10).Indent;
		}

		internal void SetItemTop(int indent)
		{
			ComboBoxMessage item = default(ComboBoxMessage);
			item.Mask = 0x10;
			item.Indent = indent;
			this.SetItem(item);
		}

		/// <summary>The item's overlay (OverlayIcons).</summary>
		internal int GetItemData()
		{
			return this.GetItem(0x8).Overlay;
		}

		internal void SetItemData(int overlay)
		{
			ComboBoxMessage item = default(ComboBoxMessage);
			item.Mask = 0x8;
			item.Overlay = overlay;
			this.SetItem(item);
		}

		/// <summary>The item's icon as an index in the system image list.</summary>
		internal int GetState()
		{
			int image = this.GetItem(0x2).Image;
			foreach (System.Collections.DictionaryEntry entry in this.Owner.iconCache)
				if ((int)entry.Value == image)
					return (int)entry.Key;
			return -1;
		}

		internal void SetState(int systemIndex)
		{
			ComboBoxMessage item = default(ComboBoxMessage);
			item.Mask = 0x6;
			item.Image = item.SelectedImage = this.Owner.GetIconIndex(systemIndex);
			this.SetItem(item);
		}

		internal object GetTag()
		{
			return this.Owner.pathCache[this.Owner.GetNodeHandle(this.index)];
		}

		internal void SetTag(object value)
		{
			this.Owner.pathCache[this.Owner.GetNodeHandle(this.index)] = value;
		}

		/// <summary>Number of items listed under this one (the following items indented deeper).</summary>
		internal int CountSameRowAfter()
		{
			int indent = this.GetItemTop();
			int count = 0;
			int total = this.Owner.GetNodeCount();
			for (int next = this.index + 1; next < total && new ComboBoxItem2(this.Owner, next).GetItemTop() > indent; next++)
				count++;
			return count;
		}

		internal unsafe uint GetAttributes(uint mask)
		{
			if (this.GetIsCustom())
				return 0;
			IntPtr parent = IntPtr.Zero, child = IntPtr.Zero;
			ComHelper.SplitPidl(ref parent, ref child, this.GetPidl());
			IShellFolder folder = this.Owner.desktopFolder;
			if (parent != IntPtr.Zero)
			{
				ComHelper.BindToFolder(this.Owner.desktopFolder, parent, IntPtr.Zero, ref NativeMethods.ShellFolderIid, out folder);
				Marshal.FreeCoTaskMem(parent);
			}
			ItemAttributes attributes = (ItemAttributes)mask;
			folder.GetAttributesOf(1u, (IntPtr)(&child), ref attributes);
			if (folder != this.Owner.desktopFolder)
				ComHelper.ReleaseComObject(folder);
			return (uint)attributes;
		}

		/// <summary>The shell folder object of the item (null for an item that is no folder).</summary>
		internal object GetUnderlyingObject()
		{
			if (this.GetIsCustom())
				return null;
			IShellFolder folder;
			ComHelper.BindToFolder(this.Owner.desktopFolder, this.GetPidl(), IntPtr.Zero, ref NativeMethods.ShellFolderIid, out folder);
			return folder;
		}
	}
}
