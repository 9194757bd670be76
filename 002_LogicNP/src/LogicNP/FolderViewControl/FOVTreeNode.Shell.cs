/*
 * The node's shell-item members: its display names, its file-system path, renaming it, creating a
 * sub-folder under it and the shell object behind it. Each one reads the node's NodeRecord and
 * works through the item's parent folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LogicNP.FolderViewControl
{
	public partial class FOVTreeNode
	{
		private string Name()
		{
			return GetDispName(DisplayNameFlags.Normal);
		}

		/// <summary>
		/// The item's name as its parent folder gives it under flags; a node that stands for no
		/// shell item gives its text.
		/// </summary>
		internal unsafe string GetDispName(DisplayNameFlags flags)
		{
			NodeRecord* record = (NodeRecord*)OwnerView.GetItemParam(NodeHandle).ToPointer();
			if (record == null || FolderView.IsPlaceholderItem(record))
				return OwnerView.GetItemText(NodeHandle);
			return OwnerView.Utilities.GetDisplayNameFromPIDL(new PIDL(record->lpifq), flags);
		}

		/// <summary>
		/// The file-system path of the item, or an empty string when it has none.
		/// </summary>
		private unsafe string Path0()
		{
			NodeRecord* record = (NodeRecord*)OwnerView.GetItemParam(NodeHandle).ToPointer();
			if (record == null || FolderView.IsPlaceholderItem(record))
				return string.Empty;
			string path = OwnerView.Utilities.PathFromPIDL(new PIDL(record->lpifq));
			return path ?? string.Empty;
		}

		/// <summary>
		/// Renames the shell item through its parent folder and shows the new name; the node's
		/// record takes the item's new PIDL. False when the item cannot be renamed.
		/// </summary>
		internal unsafe bool SetName(string name)
		{
			NodeRecord* record = (NodeRecord*)OwnerView.GetItemParam(NodeHandle).ToPointer();
			if (record == null || record->lpifq == IntPtr.Zero || name == null || name.Length == 0)
				return false;

			IntPtr lastItem = IntPtr.Zero;
			IShellFolder parent = Helper.ExtractFolder(ref lastItem, record->lpifq);
			if (parent == null) return false;
			IntPtr newItem = IntPtr.Zero;
			int hr = parent.SetNameOf(OwnerView.UiDialogsEnabled ? OwnerView.Handle : IntPtr.Zero, lastItem, name, (int)DisplayNameFlags.InFolder, new IntPtr(&newItem));
			Helper.ReleaseComObject(parent);
			if (!NativeMethods.SUCCEEDED(hr) || newItem == IntPtr.Zero)
				return false;

			// The new full PIDL is the old parent part followed by the new item.
			IntPtr parentPidl = IntPtr.Zero;
			Helper.SplitItemID(ref parentPidl, ref lastItem, record->lpifq, OwnerView.PidlAllocator);

			IntPtr oldPidl = record->lpifq;
			record->lpifq = Helper.ConcatPidls(parentPidl, newItem, ref record->lpi);
			OwnerView.PidlAllocator.Free(oldPidl);
			if (parentPidl != IntPtr.Zero) OwnerView.PidlAllocator.Free(parentPidl);
			OwnerView.PidlAllocator.Free(newItem);

			IntPtr text = Marshal.StringToCoTaskMemAuto(GetDispName(DisplayNameFlags.Normal));
			OwnerView.SendTreeItemLookup(NodeHandle, text);
			Marshal.FreeCoTaskMem(text);
			return true;
		}

		/// <summary>
		/// Creates a folder in the node's file-system folder, named folderName (or the first free
		/// name made from the view's STR_NEWFOLDER string when zero), adds its node and returns it; with editNow its label is
		/// put in edit mode. Zero when the node has no file-system path or the folder cannot be
		/// made.
		/// </summary>
		private IntPtr CreateFolderItem(IntPtr folderName, bool editNow)
		{
			string parentPath = Path0();
			if (parentPath.Length == 0) return IntPtr.Zero;

			string name = folderName != IntPtr.Zero ? Marshal.PtrToStringAuto(folderName) : null;
			string path;
			if (name != null)
				path = System.IO.Path.Combine(parentPath, name);
			else
			{
				string newFolder = OwnerView.stringResources[StringResourceManager.STR_NEWFOLDER];
				path = System.IO.Path.Combine(parentPath, newFolder);
				for (int i = 2; Directory.Exists(path) || File.Exists(path); i++)
					path = System.IO.Path.Combine(parentPath, newFolder + " (" + i + ")");
			}

			if (NativeMethods.CreateDirectory(path, IntPtr.Zero) == 0)
				return IntPtr.Zero;

			FOVTreeNode node = OwnerView.GetNode(path, true);
			if (node == null) return IntPtr.Zero;
			if (editNow)
			{
				NativeMethods.SetFocus(OwnerView.Handle);
				OwnerView.EditLabel(node.NodeHandle);
			}
			return node.NodeHandle;
		}

		/// <summary>
		/// The shell folder object of the item, or null when it is not a folder or stands for no
		/// shell item.
		/// </summary>
		private unsafe object GetItemObject()
		{
			NodeRecord* record = (NodeRecord*)OwnerView.GetItemParam(NodeHandle).ToPointer();
			if (record == null || FolderView.IsPlaceholderItem(record))
				return null;
			if (record->lpifq == IntPtr.Zero)
				return OwnerView.RootFolder2;

			IShellFolder folder;
			if (NativeMethods.SUCCEEDED(Helper.BindToObject(OwnerView.RootFolder2, record->lpifq, IntPtr.Zero, ref NativeMethods.IID_IShellFolder, out folder)))
				return folder;
			return null;
		}
	}
}
