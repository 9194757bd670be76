/*
 * Implements the OLE drop target for the folder tree. On each drag-over it hit-tests the item
 * under the pointer, finds the shell's own drop target for that folder, and runs it through a
 * throwaway enter/over/leave to learn which effects it would accept; the FolderView drag-over
 * event can then change the result. DragEnter must run first: it resolves and caches the data
 * object, records the source's allowed effects in tree.dragItemAttribs and the mouse button in
 * tree.dragmode, and every later result is masked by those effects. Drop repeats the lookup,
 * replays enter/over and calls the shell's Drop only if the drag-drop event allows it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.Shared;

namespace LogicNP.FolderViewControl {
	internal partial class DropTargetImpl : IOleDropTarget {
		private FolderView tree;
		/// <summary>
		/// Copy of tree.dragItemAttribs taken in DragOver, because Drop clears that field before a
		/// right-button drop needs it again.
		/// </summary>
		private uint lastDragOverEffects;
		private DragDropEffects lastEffect;
		/// <summary>
		/// Resolved once in DragEnter and reused by DragOver, which receives no data, and by Drop,
		/// which ignores its own data argument.
		/// </summary>
		private FOVDataObject lastDataObject;
		/// <summary>
		/// Shell drag-image helper; null before CreateTarget and after DestroyTarget, and every
		/// call on it is wrapped in try/catch so its failures never stop the drop.
		/// </summary>
		internal IDropTargetHelper pdth;

		internal DropTargetImpl(FolderView tree) {
			this.tree = tree;
			this.lastEffect = 0;
			this.lastDataObject = null;
		}

		internal void CreateTarget() {
			// The cast yields null when the created object lacks the interface, and the helper
			// calls are then skipped.
			this.pdth = this.tree.CreateDragDropHelper() as IDropTargetHelper;
		}

		internal void DestroyTarget() {
			this.pdth = null;
		}

		/// <summary>
		/// Returns the existing FOVDataObject when the drag comes from one, wraps plain OLE and WPF
		/// data objects, and returns null for anything else.
		/// </summary>
		FOVDataObject DataObjectFromUnk(IntPtr unk) {
			Object o = Marshal.GetObjectForIUnknown(unk);
			if (o is FOVDataObject)
				return o as FOVDataObject;
			if (o is IOleDataObject)
				return new FOVDataObject(o as IOleDataObject);
			if (o is System.Windows.IDataObject) {
				//for WPF drop operation we have to obtain the wrapped data object by using reflection
				System.Windows.IDataObject dataObject = o as System.Windows.IDataObject;
				Object innerData = null;
				try {
					// Reads the WPF object's private _innerData field; if the field is absent,
					// GetField returns null, the exception is swallowed, and the WPF object itself
					// gets wrapped below.
					innerData = dataObject.GetType().GetField("_innerData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dataObject);
				} catch {
				}
				if (innerData is FOVDataObject)
					return innerData as FOVDataObject;
				return new FOVDataObject(o as System.Windows.IDataObject);
			}
			return null;
		}

		unsafe int IOleDropTarget.DragEnter(IntPtr data, uint dwKeyState, POINT point, uint* pdwEffect) {
			this.lastDataObject = DataObjectFromUnk(data);
			this.CreateTarget();
			if (this.pdth != null) {
				POINT p;
				p.x = point.x;
				p.y = point.y;
				int effect = 0;
				try {
					this.pdth.DragEnter(this.tree.Handle, this.lastDataObject, ref p, effect);
				} catch {}
			}
			// When m_add is false the drop is refused: the effect is none and the timer and
			// attribute setup below are skipped.
			if (!this.tree.m_add) {
				lastEffect = 0;
				*pdwEffect = 0;
				return 0;
			}
			// Timer 2 runs at 75 ms for the length of the drag; DragLeave and Drop both kill it.
			tree.SetTimer(2, 75);
			// Saves the source's offered effects, e.g. 5 for copy|link, as the upper bound for
			// every later DragOver and Drop result.
			tree.dragItemAttribs = *pdwEffect;
			// Left button (bit 1) gives dragmode 1, right button (bit 2) gives dragmode 2; with
			// neither bit set, dragmode keeps its old value.
			if ((dwKeyState & 1u) != 0)
				tree.dragmode = 1;
			else
				if ((dwKeyState & 2u) != 0)
					tree.dragmode = 2;
			lastEffect = (DragDropEffects)tree.dragItemAttribs;
			*pdwEffect = tree.dragItemAttribs;
			return Win32.S_OK;
		}

		int IOleDropTarget.DragLeave() {
			try {
				if (this.pdth != null) {
					try {
						this.pdth.DragLeave();
					} catch {}
					this.DestroyTarget();
				}
			} catch {}
			tree.KillTimer(3);
			tree.KillTimer(2);
			tree.SelectDropTarget(IntPtr.Zero);
			// Drag state is reset only for drags that did not start inside this tree.
			if (!tree.@internal) {
				tree.dragItemAttribs = 0;
				tree.dragmode = 0;
				tree.@internal = false;
			}
			return Win32.S_OK;
		}

		/// <summary>
		/// Derives the effects shared by dropped file paths. Every path is converted to a pidl but
		/// only its last part is kept, and all of them are queried against the folder of the first
		/// path.
		/// </summary>
		internal unsafe int GetAttribFromHDropFormat(FOVDataObject pDataObject) {
			IntPtr key;
			IShellFolder folder = null;
			int i;
			string[] strings = pDataObject.GetData(DataFormats.FileDrop) as string[];
			if (strings == null || strings.Length == 0)
				return 0;
			i = strings.Length;
			key = Helper.CreateFromPath(tree.m_suid ? tree.Handle : IntPtr.Zero, tree.desktop, strings[0]);
			if(key == IntPtr.Zero)
				return 0;
			IntPtr pv = IntPtr.Zero;
			folder = Helper.ExtractFolder(ref pv, key);
			if(folder == null) {
				tree.lpMalloc.Free(key);
				return 0;
			}
			// One slot per path; paths that cannot be resolved leave a NULL slot, so indexes stay
			// aligned with strings.
			IntPtr* pidls = (IntPtr*)Marshal.AllocCoTaskMem(strings.Length * IntPtr.Size);
			pidls[0] = Helper.CloneLastPart(key, 1, tree.lpMalloc);
			tree.lpMalloc.Free(key);

			for (int j = 1; j < strings.Length; j++) {
				key = Helper.CreateFromPath(tree.m_suid ? tree.Handle : IntPtr.Zero, tree.desktop, strings[j]);
				if(key == IntPtr.Zero) {
					pidls[j] = Win32.NULL;
					continue;
				}
				pidls[j] = Helper.CloneLastPart(key, 1, tree.lpMalloc);
				tree.lpMalloc.Free(key);
			}
			// In-out mask: GetAttributesOf clears any of these bits that not every item supports.
			NodeAttributes attribs = NodeAttributes.CanCopy | NodeAttributes.CanMove | NodeAttributes.CanLink;
			if (folder != null) {
				folder.GetAttributesOf((uint)strings.Length, (IntPtr)pidls, ref attribs);
				// Only the low three bits are stored as the allowed effects; the return value
				// below is the unmasked attribs.
				this.tree.dragItemAttribs = (uint)attribs & 0x7;
				folder = null;
			}
			else
				this.tree.dragItemAttribs = 0;
			// Frees each cloned pidl (NULL slots included) before the array itself.
			while (i-- != 0)
				tree.lpMalloc.Free(pidls[i]);
			Marshal.FreeCoTaskMem((IntPtr)pidls);
			return (int)attribs;
		}

		/// <summary>
		/// Same derivation for a shell ID-list clipboard format read from an HGLOBAL medium.
		/// </summary>
		unsafe int GetAttribFromPidlFormat(IOleDataObject pDataObject) {
			STGMEDIUM med = new STGMEDIUM();
			IShellFolder folder = null;
			FORMATETC format = new FORMATETC();
			format.cfFormat = (ushort)tree.shellPidlFormat;
			format.dwAspect = Win32.DVASPECT_CONTENT;
			format.lindex = -1;
			format.tymed = Win32.TYMED_HGLOBAL;
			pDataObject.GetData(ref format, ref med);
			IDA* lpida = (IDA*)Win32.GlobalLock(med.unionmember);
			int i = lpida->cidl;
			IntPtr* pidls = (IntPtr*)Marshal.AllocCoTaskMem(IntPtr.Size * i);
			// These entries point into the locked medium, so only the array holding them is freed;
			// ReleaseStgMedium frees the medium.
			for (int j = 0; j < i; j++)
				pidls[j] = HIDA_GetPIDLItem(lpida, j);
			IntPtr lpv = HIDA_GetPIDLFolder(lpida);
			// A terminator pidl for the parent means the items sit directly under the desktop.
			if (!Helper.IsTerminator(lpv))
				Helper.BindToObject(tree.desktop, lpv, Win32.NULL, ref Win32.IID_IShellFolder, out folder);
			else
				folder = tree.desktop;
			Win32.GlobalUnlock(med.unionmember);
			NodeAttributes attribs = NodeAttributes.CanCopy | NodeAttributes.CanMove | NodeAttributes.CanLink;
			if (folder != null) {
				folder.GetAttributesOf((uint)i, (IntPtr)pidls, ref attribs);
				this.tree.dragItemAttribs = (uint)attribs & 0x7;
				folder = null;
			}
			else
				this.tree.dragItemAttribs = 0;
			Marshal.FreeCoTaskMem((IntPtr)pidls);
			Win32.ReleaseStgMedium(ref med);
			// Unlike the file-drop variant, this returns the masked three-bit value.
			return (int)this.tree.dragItemAttribs;
		}
	}
}
