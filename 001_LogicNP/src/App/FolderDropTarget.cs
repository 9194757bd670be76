/*
 * Accepts drags onto the folder browser control and passes them on to the shell object under the
 * pointer. ReadBytes wraps the incoming data object and caches the permitted effect on the
 * control. It must run before WriteBytes and SeekTo, which reuse the stored m_pDataObject.
 * WriteBytes hit-tests the tree, resolves a target for the item hit and replays ReadBytes,
 * WriteBytes and Flush on it before the control's DragOverAllowed hook adjusts the effect; SeekTo
 * does the same with TargetIDropAllowed and then calls SeekTo on the target. Flush and SeekTo
 * clear the timers and drag state shared on the control, and the optional DropHelper is told of
 * each step.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using LogicNP.FolderViewControl;

namespace App
{
	/// <summary>
	/// Handles drag&drop INTO the folder view.
	/// </summary>
	internal partial class FolderDropTarget : IByteStream
	{
		public FolderDropTarget(FolderBrowserControl control)
		{
			this.control = control;
			m_dwDropEffect = DragDropEffects.None;
			m_pDataObject = null;
		}

		internal void LoadDropHelper()
		{
			// The as cast leaves DropHelper null when the control's drop target does not implement
			// IFolderFilter; every helper call below checks for null first.
			DropHelper = control.GetDropTarget() as IFolderFilter;
		}

		internal void ReleaseDropHelper()
		{
			DropHelper = null;
		}

		#region Conversion Methods

		/// <summary>
		/// Unwraps an existing FOVDataObject where one can be found and otherwise wraps the object;
		/// returns null for any other type.
		/// </summary>
		private FOVDataObject ConvertDataObject(IntPtr pDataObject)
		{
			object pObject = Marshal.GetObjectForIUnknown(pDataObject);
			if (pObject is FOVDataObject)
				return pObject as FOVDataObject;
			else if (pObject is IDataTransfer)
				return new FOVDataObject(pObject as IDataTransfer);
			else if (pObject is System.Windows.IDataObject)
			{
				object pVal = null;
				try
				{
					// If the field is missing, field is null and the exception from GetValue is
					// swallowed, so pVal stays null and the object is simply wrapped.
					System.Reflection.FieldInfo field = pObject.GetType().GetField(StringTable.ReadPackedString(4832), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					pVal = field.GetValue(pObject);
				}
				catch { }
				if (pVal is FOVDataObject)
					return pVal as FOVDataObject;
				else
					return new FOVDataObject(pObject as System.Windows.IDataObject);
			}
			else
				return null;
		}

		#endregion

		#region Drop Target Members

		/// <summary>
		/// Starts a drag over the control by storing the converted data object and loading the
		/// helper before any early exit, so later calls can use both.
		/// </summary>
		unsafe int IByteStream.ReadBytes(IntPtr pDataObject, uint grfKeyState, BlockDescriptor pt, uint* pdwEffect)
		{
			m_pDataObject = ConvertDataObject(pDataObject);
			LoadDropHelper();

			if (DropHelper != null)
			{
				BlockDescriptor ptHelper = new BlockDescriptor();
				ptHelper.X = pt.X;
				ptHelper.Y = pt.Y;
				int dwHelperEffect = 0;
				try
				{
					// The helper gets a copy of the point and a zero effect, and its failures are
					// ignored so they cannot stop the drag.
					DropHelper.ProcessItems(control.Handle, m_pDataObject, ref ptHelper, dwHelperEffect);
				}
				catch
				{
				}
			}

			// With drag and drop disabled the source is told no effect is possible, but the helper
			// stays loaded until Flush or SeekTo.
			if (!control.AllowDragDrop)
			{
				m_dwDropEffect = DragDropEffects.None;
				*pdwEffect = 0;		// no drop
				return 0;
			}

			control.SetTimer((IntPtr)2, 75);

			control.m_pdwCachedEffect = *pdwEffect;

			// Bit 1 is tested first, so with both bits set the state is 1; with neither set the
			// previous value is kept.
			if ((grfKeyState & 1) != 0)
				control.m_nDHelpState = 1;
			else if ((grfKeyState & 2) != 0)
				control.m_nDHelpState = 2;

			// The effect offered by the source is echoed back unchanged, so entry itself never
			// narrows it.
			m_dwDropEffect = (DragDropEffects)control.m_pdwCachedEffect;
			*pdwEffect = control.m_pdwCachedEffect;

			return 0;	// success!
		}

		/// <summary>
		/// Runs on each move: hit-tests the tree, builds a fresh target for the item hit and lets
		/// it and the hook decide the effect.
		/// </summary>
		unsafe int IByteStream.WriteBytes(uint grfKeyState, BlockDescriptor pt, uint* pdwEffect)
		{
			if (DropHelper != null)
			{
				BlockDescriptor ptHelper = new BlockDescriptor();
				ptHelper.X = pt.X;
				ptHelper.Y = pt.Y;
				int dwHelperEffect = 0;
				try
				{
					DropHelper.RemoveItems(ref ptHelper, dwHelperEffect);
				}
				catch
				{
				}
			}

			// Hit-testing needs client coordinates; the child target and helper get screen
			// coordinates instead.
			NativeMethods.ScreenToClient(control.Handle, ref pt);
			ItemRecord hitInfo = new ItemRecord();
			hitInfo.Spec = pt;
			IByteStream folderDropTarget = null;
			control.GetItemStruct(ref hitInfo);

			// Timer 3 is restarted with a 2000 interval only when the pointer moves to a different
			// item, so hovering over one item lets it run out.
			if (control.m_iTVHit != hitInfo.Token)
			{
				control.KillTimer((IntPtr)3);
				control.SetTimer((IntPtr)3, 2000);
			}
			control.m_iTVHit = hitInfo.Token;
			control.GetNextVisibleItem(hitInfo.Token);

			if (hitInfo.Token != IntPtr.Zero)
			{
				ItemIdHeader* pItem = (ItemIdHeader*)control.GetItemData(hitInfo.Token);
				if (!FolderBrowserControl.IsDummyItem(pItem))
				{
					if (pItem->Pidl == IntPtr.Zero)
					{
						IntPtr pUnk = IntPtr.Zero;
						control.desktopFolder.GetAttributes(control.Handle, ref NativeMethods.GuidIDropSource2, ref pUnk);
						if (pUnk != IntPtr.Zero)
						{
							folderDropTarget = Marshal.GetObjectForIUnknown(pUnk) as IByteStream;
							Marshal.Release(pUnk);
						}
					}
					else
					{
						IntPtr pidlChild = IntPtr.Zero;
						IntPtr pUnk = IntPtr.Zero;
						IFolderCore parentFolder = PidlHelper.BindToParentFolder(ref pidlChild, pItem->Pidl);
						parentFolder.GetDisplayName(control.Handle, 1, &pidlChild, ref NativeMethods.GuidIDropSource2, IntPtr.Zero, &pUnk);
						parentFolder = null;
						if (pUnk != IntPtr.Zero)
						{
							object o1 = Marshal.GetObjectForIUnknown(pUnk);
							folderDropTarget = o1 as IByteStream;
							if (folderDropTarget == null)
								folderDropTarget = new BlockStreamProxy(o1);
							Marshal.Release(pUnk);
						}
					}
				}

				// The last drag-over effect is saved before the child or the hook changes it;
				// SeekTo reuses it when m_nDHelpState is 2.
				uint dwEffect = control.m_pdwCachedEffect;
				m_dwLastDragOverEffect = dwEffect;

				BlockDescriptor ptScreen = new BlockDescriptor();
				ptScreen.X = pt.X;
				ptScreen.Y = pt.Y;
				NativeMethods.ClientToScreen(control.Handle, ref ptScreen);

				if (folderDropTarget != null)
				{
					IntPtr pData = Marshal.GetComInterfaceForObject(m_pDataObject, typeof(IDataTransfer));
					// The child gets a full enter, move and leave sequence on every call, so it
					// holds no state between moves.
					folderDropTarget.ReadBytes(pData, grfKeyState, ptScreen, &dwEffect);
					Marshal.Release(pData);
					folderDropTarget.WriteBytes(grfKeyState, ptScreen, &dwEffect);
					folderDropTarget.Flush();
					folderDropTarget = null;
				}
				else
					dwEffect = 0;

				control.m_dwKeyState = grfKeyState;
				control.DragOverAllowed(m_pDataObject, ref dwEffect, control.m_dwKeyState, pt.X, pt.Y, hitInfo.Token);
				// Masking keeps the result within the effect cached at entry, e.g. cached 3 and
				// hook result 5 give 5 & 3 = 1.
				dwEffect &= control.m_pdwCachedEffect;
				*pdwEffect = dwEffect;
			}
			else
			{
				uint dwEffect = 0;
				// Over empty space the hook starts from a zero effect, and without
				// allowBackgroundDrop the drag is refused.
				if (control.allowBackgroundDrop)
				{
					control.m_dwKeyState = grfKeyState;
					control.DragOverAllowed(m_pDataObject, ref dwEffect, control.m_dwKeyState, pt.X, pt.Y, hitInfo.Token);
					dwEffect &= control.m_pdwCachedEffect;
				}
				*pdwEffect = dwEffect;
			}

			m_dwDropEffect = (DragDropEffects)(*pdwEffect);
			return 0;
		}

		/// <summary>
		/// Ends a drag: resets and releases the helper, stops both timers and, unless m_oInternal
		/// is set, clears the cached effect and key state.
		/// </summary>
		int IByteStream.Flush()
		{
			try
			{
				if (DropHelper != null)
				{
					try
					{
						DropHelper.Reset();
					}
					catch
					{
					}
					ReleaseDropHelper();
				}
			}
			catch
			{
			}
			control.KillTimer((IntPtr)3);
			control.KillTimer((IntPtr)2);
			control.GetNextVisibleItem(IntPtr.Zero);

			if (!control.m_oInternal)
			{
				control.m_pdwCachedEffect = 0;
				control.m_nDHelpState = 0;
				control.m_oInternal = false;
			}
			return 0;
		}

		/// <summary>
		/// Performs the drop; the helper is released here, so the Flush that may follow finds no
		/// helper.
		/// </summary>
		unsafe int IByteStream.SeekTo(IntPtr pDataObject, uint grfKeyState, BlockDescriptor pt, uint* pdwEffect)
		{
			try
			{
				if (DropHelper != null)
				{
					BlockDescriptor ptHelper = new BlockDescriptor();
					ptHelper.X = pt.X;
					ptHelper.Y = pt.Y;
					int dwHelperEffect = 0;
					try
					{
						DropHelper.AddItems(m_pDataObject, ref ptHelper, dwHelperEffect);
					}
					catch
					{
					}
					ReleaseDropHelper();
				}
			}
			catch
			{
			}

			NativeMethods.ScreenToClient(control.Handle, ref pt);
			control.KillTimer((IntPtr)3);
			control.KillTimer((IntPtr)2);
			// The cached effect is cleared before the hooks run, so nothing cached from this drag
			// carries over.
			control.m_pdwCachedEffect = 0;

			ItemRecord hitInfo = new ItemRecord();
			hitInfo.Spec = pt;
			IByteStream folderDropTarget = null;

			if (control.GetItemStruct(ref hitInfo) != IntPtr.Zero)
			{
				ItemIdHeader* pItem = (ItemIdHeader*)control.GetItemData(hitInfo.Token);
				if (!FolderBrowserControl.IsDummyItem(pItem))
				{
					IntPtr pidlChild = IntPtr.Zero;
					if (pItem->Pidl == IntPtr.Zero)
					{
						IntPtr pUnk = IntPtr.Zero;
						control.desktopFolder.GetAttributes(control.Handle, ref NativeMethods.GuidIDropSource2, ref pUnk);
						if (pUnk != IntPtr.Zero)
						{
							folderDropTarget = Marshal.GetObjectForIUnknown(pUnk) as IByteStream;
							Marshal.Release(pUnk);
						}
					}
					else
					{
						IFolderCore parentFolder = PidlHelper.BindToParentFolder(ref pidlChild, pItem->Pidl);
						IntPtr pUnk = IntPtr.Zero;
						parentFolder.GetDisplayName(control.Handle, 1, &pidlChild, ref NativeMethods.GuidIDropSource2, IntPtr.Zero, &pUnk);
						parentFolder = null;
						if (pUnk != IntPtr.Zero)
						{
							object o1 = Marshal.GetObjectForIUnknown(pUnk);
							folderDropTarget = o1 as IByteStream;
							if (folderDropTarget == null)
								folderDropTarget = new BlockStreamProxy(o1);
							Marshal.Release(pUnk);
						}
					}
				}

				// The original key state is kept for the hook, while the child gets it with bit 1
				// added for state 1 or bit 2 for any other state, including 0.
				uint dwKeyState = control.m_dwKeyState;
				if (control.m_nDHelpState == 1)
					control.m_dwKeyState |= 1;
				else
					control.m_dwKeyState |= 2;

				BlockDescriptor ptScreen = pt;
				NativeMethods.ClientToScreen(control.Handle, ref ptScreen);
				BlockDescriptor ptDrop = new BlockDescriptor();
				ptDrop.X = ptScreen.X;
				ptDrop.Y = ptScreen.Y;

				uint dwEffect = *pdwEffect;
				IntPtr pData = Marshal.GetComInterfaceForObject(m_pDataObject, typeof(IDataTransfer));
				if (folderDropTarget != null)
				{
					folderDropTarget.ReadBytes(pData, control.m_dwKeyState, ptDrop, &dwEffect);
					folderDropTarget.WriteBytes(control.m_dwKeyState, ptDrop, &dwEffect);
				}

				bool fIdropAllowed = control.TargetIDropAllowed(m_pDataObject, ref dwEffect, dwKeyState, pt.X, pt.Y, hitInfo.Token);
				// In state 2 the result from the child and the hook is replaced by the effect
				// saved at the last drag-over.
				if (control.m_nDHelpState == 2)
					dwEffect = m_dwLastDragOverEffect;

				// The child only receives the drop when the hook allows it; otherwise the effect
				// is still reported to the source.
				if (fIdropAllowed && folderDropTarget != null)
					folderDropTarget.SeekTo(pData, control.m_dwKeyState, ptDrop, &dwEffect);

				// The drag source learns the effect that the hook and the child target settled on.
				*pdwEffect = dwEffect;
				folderDropTarget = null;
				Marshal.Release(pData);
			}
			else if (control.allowBackgroundDrop)
			{
				uint dwEffect = *pdwEffect;
				// For a background drop the hook's return value is ignored and only the effect it
				// sets is reported.
				control.TargetIDropAllowed(m_pDataObject, ref dwEffect, control.m_dwKeyState, pt.X, pt.Y, hitInfo.Token);
				*pdwEffect = dwEffect;
			}

			control.GetNextVisibleItem(IntPtr.Zero);
			control.m_nDHelpState = 0;
			return 0;
		}

		#endregion

		/// <summary>
		/// Returns the attribute flags shared by the dropped paths and caches their low three bits
		/// as the allowed effect.
		/// </summary>
		internal unsafe int QueryFileDropAttributes(FOVDataObject pDataObject)
		{
			IntPtr* lppidl;
			IFolderCore pFolder = null;
			string[] lpfiles = pDataObject.GetData(DataFormats.FileDrop) as string[];

			if (lpfiles == null || lpfiles.Length == 0)
				return 0;

			int nFiles = lpfiles.Length;
			IntPtr zidl = IntPtr.Zero;

			zidl = PidlHelper.ParseDisplayName(control.showDialogs ? control.Handle : IntPtr.Zero, control.desktopFolder, lpfiles[0]);
			if (zidl == IntPtr.Zero)		// error!
				return 0;

			IntPtr rItem = IntPtr.Zero;
			// Only the first path's parent folder is bound, and the attributes of all items are
			// then queried through that folder.
			pFolder = PidlHelper.BindToParentFolder(ref rItem, zidl);

			if (pFolder == null)		// failed?
			{
				control.shellAllocator.Free(zidl);
				return 0;
			}

			lppidl = (IntPtr*)Marshal.AllocCoTaskMem(IntPtr.Size * lpfiles.Length);
			lppidl[0] = PidlHelper.GetTrailingItemId(zidl, 1, control.shellAllocator);
			control.shellAllocator.Free(zidl);

			// A path that fails to parse leaves a zero entry, so the array always holds
			// lpfiles.Length slots for the free loop.
			for (int i = 1; i < lpfiles.Length; ++i)
			{
				zidl = PidlHelper.ParseDisplayName(control.showDialogs ? control.Handle : IntPtr.Zero, control.desktopFolder, lpfiles[i]);
				if (zidl != IntPtr.Zero)
				{
					lppidl[i] = PidlHelper.GetTrailingItemId(zidl, 1, control.shellAllocator);
					control.shellAllocator.Free(zidl);
				}
				else
					lppidl[i] = IntPtr.Zero;	// safety
			}

			NodeAttributes flags = NodeAttributes.CanCopy | NodeAttributes.CanMove | NodeAttributes.CanLink;
			if (pFolder != null)
			{
				pFolder.GetNodeAttributes((uint)lpfiles.Length, (IntPtr)lppidl, ref flags);
				// Only bits 0 to 2 of the flags are kept, e.g. flags 0x27 give 0x27 & 7 = 7.
				control.m_pdwCachedEffect = (uint)flags & 7u;
				pFolder = null;
			}
			else
				control.m_pdwCachedEffect = 0;

			// Frees entries from the last index down to 0, e.g. with 3 files indexes 2, 1 and 0.
			while (nFiles-- != 0)
			{
				control.shellAllocator.Free(lppidl[nFiles]);
			}
			Marshal.FreeCoTaskMem((IntPtr)lppidl);
			return (int)flags;
		}

		/// <summary>
		/// Reads the id list stored in the data object under shellIdListFormat and returns the
		/// masked effect its items allow.
		/// </summary>
		private unsafe int QueryShellIdListAttributes(IDataTransfer pDataObject)
		{
			NativeStgMedium medium = new NativeStgMedium();
			IntPtr* lppidl;
			IFolderCore pFolder = null;
			int nItems;

			ColumnInfo fmtec = new ColumnInfo();
			fmtec.Style = (ushort)control.shellIdListFormat;
			fmtec.Order = 1;
			fmtec.MinWidth = -1;
			fmtec.MaxWidth = 1;
			pDataObject.GetData(ref fmtec, ref medium);

			// The first int of the locked block gives the item count that sizes the array.
			NativePoint* pida = (NativePoint*)NativeMethods.GlobalLock(medium.HGlobal);
			nItems = pida->X;
			lppidl = (IntPtr*)Marshal.AllocCoTaskMem(IntPtr.Size * nItems);
			for (int i = 0; i < nItems; i++)
				lppidl[i] = GetCidaItem(pida, i);

			IntPtr pidlFolder = GetCidaFolder(pida);
			// A terminator folder id means the items sit directly under the desktop folder, so no
			// bind is needed.
			if (!PidlHelper.IsTerminator(pidlFolder))
				PidlHelper.BindToFolder(control.desktopFolder, pidlFolder, NativeMethods.ZeroPointer, ref NativeMethods.GuidIShellView, out pFolder);
			else
				pFolder = control.desktopFolder;
			NativeMethods.GlobalUnlock(medium.HGlobal);

			NodeAttributes flags = NodeAttributes.CanCopy | NodeAttributes.CanMove | NodeAttributes.CanLink;
			if (pFolder != null)
			{
				pFolder.GetNodeAttributes((uint)nItems, (IntPtr)lppidl, ref flags);
				control.m_pdwCachedEffect = (uint)flags & 7u;
				pFolder = null;
			}
			else
				control.m_pdwCachedEffect = 0;

			Marshal.FreeCoTaskMem((IntPtr)lppidl);
			NativeMethods.ReleaseStgMedium(ref medium);
			return (int)control.m_pdwCachedEffect;
		}

		readonly FolderBrowserControl control;
		/// <summary>
		/// Set in WriteBytes from the cached effect and read by SeekTo.
		/// </summary>
		uint m_dwLastDragOverEffect;
		DragDropEffects m_dwDropEffect;
		/// <summary>
		/// Set by ReadBytes and shared with WriteBytes and SeekTo.
		/// </summary>
		FOVDataObject m_pDataObject;

		internal IFolderFilter DropHelper;
	}
}
