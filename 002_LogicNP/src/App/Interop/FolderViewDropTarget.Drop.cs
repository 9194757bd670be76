/*
 * The drag-over and drop slots of FolderViewDropTarget: the first-commit bodies of DropTargetImpl's
 * DragOver and Drop (001 DropTargetImpl.cs), under FolderView's names. Both hit-test the point,
 * highlight the node under it and run the item's own shell drop target through enter/over to learn
 * the effects it accepts, limited to the effects the dropped items allow (ownerView.flagsValue, set
 * on DragEnter). The FolderViewDragOver and FolderViewDragDrop events can change the result, and
 * Drop hands the data to the shell's drop target only when FolderViewDragDrop allows it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.FolderViewControl;

namespace App.Interop {
	internal partial class FolderViewDropTarget {
		unsafe int IOleDropTarget.WriteSection(uint dwKeyState, POINT point, uint* pdwEffect) {
			if (this.dropHelper != null) {
				POINT p;
				p.x = point.x;
				p.y = point.y;
				int effect = 0;
				try {
					this.dropHelper.DragOver(ref p, effect);
				} catch {}
			}
			// The helper got screen coordinates; the tree hit test needs client coordinates.
			Win32.ScreenToClient(ownerView.Handle, ref point);
			PointerRecord hitTestInfo = new PointerRecord();
			hitTestInfo.Reference = point;
			IOleDropTarget dropTarget = null;
			ownerView.HitTest(ref hitTestInfo);
			// Timer 3 restarts whenever the hovered item changes, so it only fires after the
			// pointer rests 2000 ms on one item.
			if (ownerView.dragHoverItem != hitTestInfo.Cursor) {
				ownerView.KillTimer(new IntPtr(3));
				ownerView.SetTimer(new IntPtr(3), 2000);
			}
			ownerView.dragHoverItem = hitTestInfo.Cursor;
			ownerView.SetDropHighlight(hitTestInfo.Cursor);
			if (hitTestInfo.Cursor != IntPtr.Zero) {
				// Custom items get no shell drop target, so their effects start at 0 and only the
				// event handler can allow a drop.
				TVITEMDATA* lpData = (TVITEMDATA*)ownerView.GetItemParam(hitTestInfo.Cursor).ToPointer();
				uint effects;
				if (!FolderView.IsPlaceholderItem(lpData)) {
					// An item without a pidl stands for the desktop, whose drop target comes from
					// its view object.
					if (lpData->lpifq == IntPtr.Zero) {
						IntPtr lpv = IntPtr.Zero;
						ownerView.RootFolder2.CreateViewObject(ownerView.Handle, ref Win32.IID_IDropTarget, ref lpv);
						if (lpv != IntPtr.Zero) {
							dropTarget = Marshal.GetObjectForIUnknown(lpv) as IOleDropTarget;
							Marshal.Release(lpv);
						}
					}
					else {
						IntPtr pv = IntPtr.Zero;
						IntPtr lpv = IntPtr.Zero;
						// ExtractFolder returns the parent folder and puts the item's relative
						// pidl in pv, which GetUIObjectOf asks about as a single item.
						Helper.ExtractFolder(ref pv, lpData->lpifq).GetUIObjectOf(ownerView.Handle, 1, &pv, ref Win32.IID_IDropTarget, IntPtr.Zero, &lpv);
						if (lpv != IntPtr.Zero) {
							object obj = Marshal.GetObjectForIUnknown(lpv);
							dropTarget = obj as IOleDropTarget;
							// A returned object that does not implement the COM interface is
							// driven through DropTargetReflectionImpl instead.
							if (dropTarget == null)
								dropTarget = new DropTargetReflectionImpl(obj);
							Marshal.Release(lpv);
						}
					}
				}
				effects = ownerView.flagsValue;
				lastKeyState = effects;
				POINT ppoint = new POINT();
				ppoint.x = point.x;
				ppoint.y = point.y;
				// Shell drop targets expect screen coordinates, so the point is converted back.
				Win32.ClientToScreen(ownerView.Handle, ref ppoint);
				POINT point2 = new POINT();
				point2.x = ppoint.x;
				point2.y = ppoint.y;
				// Enter, over, leave on a fresh target only probes the accepted effects; no drop
				// is started and the target is not kept between calls.
				if (dropTarget != null) {
					IntPtr obj = Marshal.GetComInterfaceForObject(currentDataObject, typeof(IOleDataObject));
					dropTarget.ReadSection(obj, dwKeyState, point2, &effects);
					Marshal.Release(obj);
					dropTarget.WriteSection(dwKeyState, point2, &effects);
					dropTarget.Flush();
					dropTarget = null;
				}
				else
					effects = 0;
				ownerView.styleBits = dwKeyState;
				// The event gets client coordinates and can change effects, but the mask below
				// keeps the result within what the source offered, e.g. 3 & 5 = 1 (copy).
				ownerView.RaiseDragOver(currentDataObject, ref effects, ownerView.styleBits, point.x, point.y, hitTestInfo.Cursor);
				effects &= ownerView.flagsValue;
				*pdwEffect = effects;
			}
			else {
				uint effect = 0;
				// Over empty background a drop is possible only when AllowDropOnBackground
				// (isCustomDraw) is set and the handler grants an effect.
				if (ownerView.isCustomDraw) {
					ownerView.styleBits = dwKeyState;
					ownerView.RaiseDragOver(currentDataObject, ref effect, ownerView.styleBits, point.x, point.y, hitTestInfo.Cursor);
					effect &= ownerView.flagsValue;
				}
				*pdwEffect = effect;
			}
			currentEffect = (DragDropEffects)(*pdwEffect);
			return Win32.S_OK;
		}

		unsafe int IOleDropTarget.ReadAll(IntPtr data, uint grfKeyState, POINT point, uint* dropEffect) {
			try {
				if (this.dropHelper != null) {
					POINT p;
					p.x = point.x;
					p.y = point.y;
					int effect = 0;
					try {
						this.dropHelper.Drop(this.currentDataObject, ref p, effect);
					} catch {}
					this.ReleaseDropHelper();
				}
			} catch {}
			// Converted only after the helper call, which needs the original screen point.
			Win32.ScreenToClient(ownerView.Handle, ref point);
			ownerView.KillTimer(new IntPtr(3));
			ownerView.KillTimer(new IntPtr(2));
			// Cleared here, which is why the right-button case below falls back to
			// lastKeyState.
			ownerView.flagsValue = 0;
			PointerRecord hitTestInfo = new PointerRecord();
			hitTestInfo.Reference = point;
			IOleDropTarget dropTarget = null;
			if (ownerView.HitTest(ref hitTestInfo) != IntPtr.Zero) {
				TVITEMDATA* lpData = (TVITEMDATA *)ownerView.GetItemParam(hitTestInfo.Cursor).ToPointer();
				if (!FolderView.IsPlaceholderItem(lpData)) {
					IntPtr pv = IntPtr.Zero;
					if (lpData->lpifq == IntPtr.Zero) {
						IntPtr lpv = IntPtr.Zero;
						ownerView.RootFolder2.CreateViewObject(ownerView.Handle, ref Win32.IID_IDropTarget, ref lpv);
						if (lpv != IntPtr.Zero) {
							dropTarget = Marshal.GetObjectForIUnknown(lpv) as IOleDropTarget;
							Marshal.Release(lpv);
						}
					}
					else {
						IShellFolder folder = Helper.ExtractFolder(ref pv, lpData->lpifq);
						IntPtr lpv = IntPtr.Zero;
						folder.GetUIObjectOf(ownerView.Handle, 1, &pv, ref Win32.IID_IDropTarget, IntPtr.Zero, &lpv);
						if (lpv != IntPtr.Zero) {
							object obj = Marshal.GetObjectForIUnknown(lpv);
							dropTarget = obj as IOleDropTarget;
							if (dropTarget == null)
								dropTarget = new DropTargetReflectionImpl(obj);
							Marshal.Release(lpv);
						}
					}
				}
				// The button is released at drop time, so the bit recorded in DragEnter is added
				// back for the shell target; the event still receives the unmodified oldKeyState.
				uint oldKeyState = ownerView.styleBits;
				if (ownerView.lastErrorCode == 1)
					ownerView.styleBits |= 1u;
				else
					ownerView.styleBits |= 2u;
				POINT ppoint = point;
				Win32.ClientToScreen(ownerView.Handle, ref ppoint);
				POINT point2 = new POINT();
				point2.x = ppoint.x;
				point2.y = ppoint.y;
				// Starts from the effects OLE passes to Drop, which the shell target and the
				// handler can narrow.
				uint dropEffects = *dropEffect;
				IntPtr pv1 = Marshal.GetComInterfaceForObject(currentDataObject, typeof(IOleDataObject));
				if (dropTarget != null) {
					dropTarget.ReadSection(pv1, (uint)ownerView.styleBits, point2, &dropEffects);
					dropTarget.WriteSection((uint)ownerView.styleBits, point2, &dropEffects);
				}
				bool startDrop = ownerView.RaiseDragDrop(currentDataObject, ref dropEffects, oldKeyState, point.x, point.y, hitTestInfo.Cursor);
				// For a right-button drop the shell target gets the full effects offered during
				// drag-over.
				if (ownerView.lastErrorCode == 2)
					dropEffects = lastKeyState;
				// The shell performs the drop only if the drag-drop event allowed it.
				if (startDrop) {
					if (dropTarget != null)
						dropTarget.ReadAll(pv1, (uint)ownerView.styleBits, point2, &dropEffects);
				}
				// The drag source learns the effect that the handler and the shell target settled on.
				*dropEffect = dropEffects;
				dropTarget = null;
				Marshal.Release(pv1);
			}
			else {
				if (ownerView.isCustomDraw) {
					uint dropEffects = *dropEffect;
					ownerView.RaiseDragDrop(currentDataObject, ref dropEffects, ownerView.styleBits, point.x, point.y, hitTestInfo.Cursor);
					*dropEffect = dropEffects;
				}
			}
			ownerView.SetDropHighlight(IntPtr.Zero);
			ownerView.lastErrorCode = 0;
			return Win32.S_OK;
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
