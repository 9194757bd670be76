/*
 * The OLE drop target of the file list. Over an item that is a folder the drop goes to that
 * folder's shell drop target, elsewhere to the current folder's; FileViewDragOver and
 * FileViewDragDrop handlers see the drag first and may change the effect or stop the shell's
 * own drop. Effects are masked by what the source offered in DragEnter (list.dragItemAttribs).
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
	internal class DropTargetImpl : IOleDropTarget
	{
		private FileView list;
		private FIVDataObject lastDataObject;

		internal DropTargetImpl(FileView list)
		{
			this.list = list;
		}

		FIVDataObject DataObjectFromUnk(IntPtr unk)
		{
			object o = Marshal.GetObjectForIUnknown(unk);
			if (o is FIVDataObject)
				return o as FIVDataObject;
			if (o is IOleDataObject)
				return new FIVDataObject(o as IOleDataObject);
			if (o is System.Windows.Forms.IDataObject)
				return new FIVDataObject(o as System.Windows.Forms.IDataObject);
			return null;
		}

		/// <summary>
		/// The shell drop target of the item at the client point (a folder item) or of the
		/// current folder; the item index is returned through item, -1 for the background.
		/// </summary>
		unsafe IOleDropTarget TargetAt(POINT client, out int item)
		{
			LVHITTESTINFO info = new LVHITTESTINFO();
			info.pt = client;
			item = list.HitTest(ref info);
			IntPtr lpv = IntPtr.Zero;
			if (item != -1)
			{
				LVITEMDATA* data = (LVITEMDATA*)list.GetItemData(item);
				if (FileView.IS_CUSTOM(data) || !list.IsFolder((ItemAttributes)data->ulAttribs))
					item = -1;
				else
				{
					IntPtr pidl = data->lpi;
					list.currentlpsf.GetUIObjectOf(list.hWnd, 1, &pidl, ref Win32.IID_IDropTarget, IntPtr.Zero, &lpv);
				}
			}
			if (item == -1)
				list.currentlpsf.CreateViewObject(list.hWnd, ref Win32.IID_IDropTarget, ref lpv);
			if (lpv == IntPtr.Zero)
				return null;
			IOleDropTarget target = Marshal.GetObjectForIUnknown(lpv) as IOleDropTarget;
			Marshal.Release(lpv);
			return target;
		}

		unsafe int IOleDropTarget.DragEnter(IntPtr data, uint grfKeyState, POINT pt, uint* pdwEffect)
		{
			lastDataObject = DataObjectFromUnk(data);
			if ((list.dda & FileView.DD_DROP_FROM_EXTERNAL) == 0 && !list.@internal)
			{
				*pdwEffect = 0;
				return Win32.S_OK;
			}
			list.dragItemAttribs = *pdwEffect;
			if ((grfKeyState & 1u) != 0)
				list.dragmode = 1;
			else if ((grfKeyState & 2u) != 0)
				list.dragmode = 2;
			return Win32.S_OK;
		}

		unsafe int IOleDropTarget.DragOver(uint grfKeyState, POINT pt, uint* pdwEffect)
		{
			POINT client = pt;
			Win32.ScreenToClient(list.hWnd, ref client);
			int item;
			IOleDropTarget target = TargetAt(client, out item);
			if (list.itemOld != item)
			{
				if (list.itemOld != -1)
					list.SetItemState(list.itemOld, 0, Win32.LVIS_DROPHILITED);
				if (item != -1)
					list.SetItemState(item, Win32.LVIS_DROPHILITED, Win32.LVIS_DROPHILITED);
				list.itemOld = item;
			}
			uint effects = list.dragItemAttribs;
			if (target != null && lastDataObject != null)
			{
				IntPtr obj = Marshal.GetComInterfaceForObject(lastDataObject, typeof(IOleDataObject));
				target.DragEnter(obj, grfKeyState, pt, &effects);
				target.DragOver(grfKeyState, pt, &effects);
				target.DragLeave();
				Marshal.Release(obj);
			}
			else
				effects = 0;
			list.keyState = grfKeyState;
			list.FireFileViewDragOver(lastDataObject, ref effects, grfKeyState, client.x, client.y, item);
			*pdwEffect = effects & list.dragItemAttribs;
			return Win32.S_OK;
		}

		int IOleDropTarget.DragLeave()
		{
			if (list.itemOld != -1)
				list.SetItemState(list.itemOld, 0, Win32.LVIS_DROPHILITED);
			list.itemOld = -1;
			if (!list.@internal)
			{
				list.dragItemAttribs = 0;
				list.dragmode = 0;
			}
			return Win32.S_OK;
		}

		unsafe int IOleDropTarget.Drop(IntPtr data, uint grfKeyState, POINT pt, uint* pdwEffect)
		{
			POINT client = pt;
			Win32.ScreenToClient(list.hWnd, ref client);
			int item;
			IOleDropTarget target = TargetAt(client, out item);
			if (list.itemOld != -1)
				list.SetItemState(list.itemOld, 0, Win32.LVIS_DROPHILITED);
			list.itemOld = -1;
			// The button is up at drop time; the one that started the drag is given back to the
			// shell target, which decides between moving and asking from it.
			uint keyState = grfKeyState | (list.dragmode == 2 ? 2u : 1u);
			uint effects = *pdwEffect & list.dragItemAttribs;
			list.dragItemAttribs = 0;
			if (lastDataObject != null && list.FireFileViewDragDrop(lastDataObject, ref effects, grfKeyState, client.x, client.y, item) && target != null)
			{
				IntPtr obj = Marshal.GetComInterfaceForObject(lastDataObject, typeof(IOleDataObject));
				target.DragEnter(obj, keyState, pt, &effects);
				target.DragOver(keyState, pt, &effects);
				target.Drop(obj, keyState, pt, &effects);
				Marshal.Release(obj);
			}
			*pdwEffect = effects;
			list.dragmode = 0;
			return Win32.S_OK;
		}
	}
}
