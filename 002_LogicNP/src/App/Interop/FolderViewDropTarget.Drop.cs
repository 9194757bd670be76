/*
 * The drag-over and drop slots of FolderViewDropTarget. Both hit-test the point, highlight the node
 * under it and ask that item's own shell drop target which effects it accepts, limited to the
 * effects the dropped items allow (ownerView.flagsValue, set on DragEnter). The FolderViewDragOver
 * and FolderViewDragDrop events can change the result, and Drop hands the data to the shell's drop
 * target only when FolderViewDragDrop allows it. A drop below the last node is offered to the
 * events only with AllowDropOnBackground.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.FolderViewControl;

namespace App.Interop {
	internal partial class FolderViewDropTarget {
		/// <summary>
		/// The node last dragged over; timer 3 expands it (windowHandle) when the pointer stays.
		/// </summary>
		private IntPtr lastDragItem;

		unsafe int IFormatReader.WriteSection(uint keyState, DragPoint point, uint* effect) {
			if (dropHelper != null) {
				DragPoint helperPoint = point;
				try {
					dropHelper.SkipItems(ref helperPoint, (int)*effect);
				}
				catch {
				}
			}

			NativeMethods.ScreenToClient(ownerView.Handle, ref point);
			PointerRecord hit = new PointerRecord();
			hit.Reference = point;
			ownerView.HitTest(ref hit);
			if (hit.Cursor != lastDragItem) {
				ownerView.GetItemState(new IntPtr(3));
				ownerView.windowHandle = hit.Cursor;
				if (hit.Cursor != IntPtr.Zero)
					ownerView.GetItemField(new IntPtr(3), 2000);
			}
			lastDragItem = hit.Cursor;
			ownerView.SetDropHighlight(hit.Cursor);

			uint effects = 0;
			if (hit.Cursor != IntPtr.Zero) {
				effects = ownerView.flagsValue;
				IFormatReader target = GetShellDropTarget(hit.Cursor);
				if (target != null) {
					DragPoint screen = point;
					NativeMethods.ClientToScreen(ownerView.Handle, ref screen);
					IntPtr data = Marshal.GetComInterfaceForObject(currentDataObject, typeof(IComDataObject));
					target.ReadSection(data, keyState, screen, &effects);
					target.WriteSection(keyState, screen, &effects);
					target.Flush();
					Marshal.Release(data);
				}
				else
					effects = 0;
				ownerView.RaiseDragOver(currentDataObject, ref effects, keyState, point.X, point.Y, hit.Cursor);
				effects &= ownerView.flagsValue;
			}
			else if (ownerView.AllowDropOnBackground) {
				ownerView.RaiseDragOver(currentDataObject, ref effects, keyState, point.X, point.Y, IntPtr.Zero);
				effects &= ownerView.flagsValue;
			}
			*effect = effects;
			currentEffect = (DragDropEffects)(int)effects;
			return 0;
		}

		unsafe int IFormatReader.ReadAll(IntPtr dataObjectPtr, uint keyState, DragPoint point, uint* effect) {
			if (dropHelper != null) {
				DragPoint helperPoint = point;
				try {
					dropHelper.CopyItems(currentDataObject, ref helperPoint, (int)*effect);
				}
				catch {
				}
				ReleaseDropHelper();
			}

			NativeMethods.ScreenToClient(ownerView.Handle, ref point);
			ownerView.GetItemState(new IntPtr(3));
			ownerView.GetItemState(new IntPtr(2));
			PointerRecord hit = new PointerRecord();
			hit.Reference = point;
			ownerView.HitTest(ref hit);

			uint effects = *effect & ownerView.flagsValue;
			if (hit.Cursor != IntPtr.Zero) {
				IFormatReader target = GetShellDropTarget(hit.Cursor);
				// The button that started the drag is kept in lastErrorCode (1 left, 2 right).
				uint dropKeys = keyState | (ownerView.lastErrorCode == 1 ? 1u : 2u);
				DragPoint screen = point;
				NativeMethods.ClientToScreen(ownerView.Handle, ref screen);
				IntPtr data = Marshal.GetComInterfaceForObject(currentDataObject, typeof(IComDataObject));
				if (target != null) {
					target.ReadSection(data, dropKeys, screen, &effects);
					target.WriteSection(dropKeys, screen, &effects);
				}
				if (ownerView.RaiseDragDrop(currentDataObject, ref effects, keyState, point.X, point.Y, hit.Cursor) && target != null)
					target.ReadAll(data, dropKeys, screen, &effects);
				else if (target != null)
					target.Flush();
				Marshal.Release(data);
			}
			else if (ownerView.AllowDropOnBackground)
				ownerView.RaiseDragDrop(currentDataObject, ref effects, keyState, point.X, point.Y, IntPtr.Zero);

			*effect = effects;
			ownerView.SetDropHighlight(IntPtr.Zero);
			ownerView.flagsValue = 0;
			ownerView.lastErrorCode = 0;
			lastDragItem = IntPtr.Zero;
			return 0;
		}

		/// <summary>
		/// The shell's drop target of the item shown by the node, or null for a node that stands
		/// for no shell item or an item that takes no drops.
		/// </summary>
		private unsafe IFormatReader GetShellDropTarget(IntPtr hItem) {
			NodeRecord* record = (NodeRecord*)ownerView.GetItemParam(hItem).ToPointer();
			if (record == null || FolderView.IsPlaceholderItem(record))
				return null;

			IntPtr unknown = IntPtr.Zero;
			if (record->lpifq == IntPtr.Zero)
				ownerView.RootFolder2.CreateViewObject(ownerView.Handle, ref NativeMethods.DropTargetInterfaceId, ref unknown);
			else {
				IntPtr lastItem = IntPtr.Zero;
				IShellFolder parent = Helper.ExtractFolder(ref lastItem, record->lpifq);
				if (parent != null) {
					parent.GetUIObjectOf(ownerView.Handle, 1, &lastItem, ref NativeMethods.DropTargetInterfaceId, IntPtr.Zero, &unknown);
					Helper.ReleaseComObject(parent);
				}
			}
			if (unknown == IntPtr.Zero)
				return null;
			IFormatReader target = Marshal.GetObjectForIUnknown(unknown) as IFormatReader;
			Marshal.Release(unknown);
			return target;
		}

		/// <summary>
		/// The i-th item of a shell ID list array, relative to its parent (offsets follow the count).
		/// </summary>
		private unsafe IntPtr GetItemPidl(ItemArrayHeader* header, int i) {
			int* offsets = &header->aoffset;
			return new IntPtr((byte*)header + offsets[i + 1]);
		}
	}
}
