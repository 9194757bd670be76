/*
 * Handles drops onto the folder view through the IFormatReader interface and works out which copy,
 * move or link effects the shell allows for the dropped items. ReadSection wraps the incoming data
 * object, passes it to the desktop-folder helper when there is one, and writes the owner view's
 * flagsValue back as the effect. Flush releases the helper and clears the view's drop state.
 * DropFileList and GetShellIdListEffects both turn the dropped items into pidls relative to one
 * parent folder and ask that folder which attributes the items share. The owner view's flagsValue,
 * lastErrorCode and isDragging fields carry state between these calls.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using LogicNP.FolderViewControl;

namespace App.Interop {
	/// <summary>
	/// Handles drag and drop of shell items onto the folder view
	/// </summary>
	internal partial class FolderViewDropTarget : IFormatReader {
		private FolderView			ownerView;
		/// <summary>
		/// Copy of ownerView.flagsValue taken in WriteSection (drag over), because ReadAll (drop)
		/// clears that field before a right-button drop needs it again.
		/// </summary>
		private uint				lastKeyState;
		/// <summary>
		/// Effect last set by ReadSection; it is None when the view's handle was not ready.
		/// </summary>
		private DragDropEffects		currentEffect;
		/// <summary>
		/// Wrapped data object of the current drag, replaced on every ReadSection call; may be
		/// null.
		/// </summary>
		private FOVDataObject		currentDataObject;
		/// <summary>
		/// Desktop folder object as IBufferQueue; null when that object lacks the interface or
		/// after Flush.
		/// </summary>
		internal IBufferQueue		dropHelper = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ownerView">folder view that receives the drop</param>
		internal FolderViewDropTarget(FolderView ownerView) {
			this.ownerView		= ownerView;
			currentEffect		= DragDropEffects.None;
			currentDataObject	= null;
		}

		internal void UpdateDropHelper() {
			// The as-cast leaves dropHelper null instead of throwing, and every user checks for
			// null.
			dropHelper = ownerView.GetDesktopFolderObject() as IBufferQueue;
		}

		internal void ReleaseDropHelper() {
			dropHelper = null;
		}

		/// <summary>
		/// An FOVDataObject is returned unchanged, COM and Windows Forms data objects are wrapped,
		/// and anything else gives null.
		/// </summary>
		private FOVDataObject GetDataObject(IntPtr dataObjectPtr) {
			object dataObject = Marshal.GetObjectForIUnknown(dataObjectPtr);
			if (dataObject is FOVDataObject)
				return dataObject as FOVDataObject;
			if (dataObject is IComDataObject)
				return new FOVDataObject(dataObject as IComDataObject);
			if (dataObject is System.Windows.Forms.IDataObject)
				return new FOVDataObject(dataObject as System.Windows.Forms.IDataObject);
			return null;
		}

		/// <summary>
		/// The helper sees the point and data object first, and any exception it throws is
		/// swallowed so the drop goes on. Because flagsValue is copied from *effect after
		/// SetTimer, the effect written back is the one passed in. Always returns 0.
		/// </summary>
		unsafe int IFormatReader.ReadSection(IntPtr dataObjectPtr, uint keyState, DragPoint point, uint* effect) {
			currentDataObject = GetDataObject(dataObjectPtr);
			UpdateDropHelper();
			if (dropHelper != null) {
				// DragEnter takes the point by ref, so it gets a separate copy and point is left
				// unchanged.
				DragPoint helperPoint = new DragPoint();
				helperPoint.X = point.X;
				helperPoint.Y = point.Y;
				int helperEffect = 0;
				try {
					dropHelper.DragEnter(ownerView.Handle, currentDataObject, ref helperPoint, helperEffect);
				}
				catch {
				}
			}
			// Without a ready handle the drop is refused, and both the stored and returned effects
			// become zero.
			if (!ownerView.isHandleReady) {
				currentEffect = DragDropEffects.None;
				*effect = 0;
				return 0;
			}
			ownerView.SetTimer(new IntPtr(2), 75);
			ownerView.flagsValue = *effect;
			// Bit 1 is checked before bit 2, so only one of them is recorded; with neither set,
			// lastErrorCode keeps its old value.
			if ((keyState & 1) != 0)
				ownerView.lastErrorCode = 1;
			else if ((keyState & 2) != 0)
				ownerView.lastErrorCode = 2;
			currentEffect = (DragDropEffects)(int)ownerView.flagsValue;
			*effect = ownerView.flagsValue;
			return 0;
		}

		/// <summary>
		/// Resetting and releasing the helper are each wrapped so that a failing call is ignored,
		/// and the view's drop highlight is then cleared. Always returns 0.
		/// </summary>
		int IFormatReader.Flush() {
			try {
				if (dropHelper != null) {
					try {
						dropHelper.DragLeave();
					}
					catch {
					}
					ReleaseDropHelper();
				}
			}
			catch {
			}
			ownerView.KillTimer(new IntPtr(3));
			ownerView.KillTimer(new IntPtr(2));
			ownerView.SetDropHighlight(IntPtr.Zero);
			if (!ownerView.isDragging) {
				ownerView.flagsValue		= 0;
				ownerView.lastErrorCode		= 0;
				ownerView.isDragging		= false;
			}
			return 0;
		}

		/// <summary>
		/// Determines the allowed drop effects for a list of dropped files
		/// </summary>
		/// <param name="dataObject">dropped data</param>
		/// <returns>attributes of the dropped items</returns>
		internal unsafe int DropFileList(FOVDataObject dataObject) {
			// Only the FileDrop format is read; a missing or empty list returns 0 and leaves
			// flagsValue untouched.
			string[] files = dataObject.GetData(DataFormats.FileDrop) as string[];
			if (files == null || files.Length == 0)
				return 0;

			int count = files.Length;
			// The first path picks the parent folder for the whole list, and the view's handle is
			// passed only when UiDialogsEnabled is set.
			IntPtr pidl = Helper.CreateFromPath(ownerView.UiDialogsEnabled ? ownerView.Handle : IntPtr.Zero, ownerView.RootFolder2, files[0]);
			if (pidl == IntPtr.Zero)
				return 0;

			IntPtr childPidl = IntPtr.Zero;
			IShellFolder parentFolder = Helper.ExtractFolder(ref childPidl, pidl);
			// When binding fails, the full pidl is freed before returning, so nothing leaks.
			if (parentFolder == null) {
				ownerView.PidlAllocator.Free(pidl);
				return 0;
			}

			// One slot per path. Each full pidl is freed once its relative copy is stored, and a
			// path that cannot be resolved leaves a zero slot.
			IntPtr* pidls = (IntPtr*)Marshal.AllocCoTaskMem(files.Length * IntPtr.Size).ToPointer();
			pidls[0] = Helper.CloneLastPart(pidl, 1, ownerView.PidlAllocator);
			ownerView.PidlAllocator.Free(pidl);
			for (int i = 1; i < files.Length; i++) {
				pidl = Helper.CreateFromPath(ownerView.UiDialogsEnabled ? ownerView.Handle : IntPtr.Zero, ownerView.RootFolder2, files[i]);
				if (pidl != IntPtr.Zero) {
					pidls[i] = Helper.CloneLastPart(pidl, 1, ownerView.PidlAllocator);
					ownerView.PidlAllocator.Free(pidl);
				}
				else
					pidls[i] = IntPtr.Zero;
			}

			// All three action flags start set, and GetAttributesOf clears those that some item
			// lacks. flagsValue keeps only the low three bits, while the method returns the full
			// attribute set.
			NodeAttributes attributes = NodeAttributes.CanCopy | NodeAttributes.CanMove | NodeAttributes.CanLink;
			if (parentFolder != null) {
				parentFolder.GetAttributesOf((uint)files.Length, new IntPtr(pidls), ref attributes);
				ownerView.flagsValue = (uint)attributes & 7u;
				parentFolder = null;
			}
			else
				ownerView.flagsValue = 0;

			// count still equals the number of files here, so every slot is freed, from the last
			// one down.
			while (count != 0) {
				count--;
				ownerView.PidlAllocator.Free(pidls[count]);
			}
			Marshal.FreeCoTaskMem(new IntPtr(pidls));
			return (int)attributes;
		}

		private unsafe IntPtr GetParentPidl(ItemArrayHeader* header) {
			// The parent pidl begins FirstOffset bytes after the start of the header block.
			return new IntPtr((byte*)header + header->aoffset);
		}

		/// <summary>
		/// Asks for the format whose number is the view's scrollOffset, reads the item array while
		/// the block is locked, and gets the attributes that all items share. The return value is
		/// flagsValue, already masked to three bits, unlike DropFileList's unmasked result.
		/// </summary>
		private unsafe int GetShellIdListEffects(IComDataObject dataObject) {
			StorageMedium medium = new StorageMedium();
			ViewportRecord format = new ViewportRecord();
			format.cfFormat		= (ushort)ownerView.scrollOffset;
			format.dwAspect	= 1;
			format.lindex	= -1;
			format.tymed	= 1;
			dataObject.GetData(ref format, ref medium);

			IntPtr locked = NativeMethods.GlobalLock(medium.unionmember);
			ItemArrayHeader* header = (ItemArrayHeader*)locked.ToPointer();
			int count = header->cidl;
			IntPtr* pidls = (IntPtr*)Marshal.AllocCoTaskMem(IntPtr.Size * count).ToPointer();
			for (int i = 0; i < count; i++)
				pidls[i] = GetItemPidl(header, i);

			IntPtr parentPidl = GetParentPidl(header);
			IShellFolder parentFolder = null;
			// An empty parent pidl means the items are relative to RootFolder2 itself, so no bind
			// is needed.
			if (!Helper.IsTerminator(parentPidl))
				Helper.BindToObject(ownerView.RootFolder2, parentPidl, NativeMethods.EmptyBindContext, ref NativeMethods.ShellFolderGuid, out parentFolder);
			else
				parentFolder = ownerView.RootFolder2;
			NativeMethods.GlobalUnlock(medium.unionmember);

			NodeAttributes attributes = NodeAttributes.CanCopy | NodeAttributes.CanMove | NodeAttributes.CanLink;
			if (parentFolder != null) {
				parentFolder.GetAttributesOf((uint)count, new IntPtr(pidls), ref attributes);
				ownerView.flagsValue = (uint)attributes & 7u;
				parentFolder = null;
			}
			else
				ownerView.flagsValue = 0;

			// Only the pointer array is freed here; the storage medium is released separately by
			// ReleaseStgMedium.
			Marshal.FreeCoTaskMem(new IntPtr(pidls));
			NativeMethods.ReleaseStgMedium(ref medium);
			return (int)ownerView.flagsValue;
		}
	}
}
