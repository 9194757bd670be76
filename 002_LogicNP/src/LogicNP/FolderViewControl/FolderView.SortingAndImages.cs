/*
 * Hosts a native tree view that shows shell folders and translates its callbacks into .NET events
 * and Windows Forms input. Tree items carry NodeRecord structures holding relative and absolute
 * PIDLs. The sort callbacks and path refresh read those PIDLs through unsafe pointers. The Raise*
 * bridge methods wrap native item handles in FOVTreeNode objects, invoke the subscribed delegate
 * lists, and return cancel flags or labels to the native side. Image list setup ties the tree's
 * icon list to the system image list size, so changing ShellImageListType recreates the handle.
 */
using App;

namespace LogicNP.FolderViewControl
{
	using System;
	using System.Drawing;
	using System.Drawing.Design;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Reflection;
	using System.IO;
	using App.Interop;

	/// <summary>
	/// Provides Windows-explorer like folder/file browsing in your own application/form!
	/// </summary>
	public partial class FolderView : Control
	{
		#region Properties, Methods, Events, Delegates
		/// <summary>
		/// Gets or sets what drag over effects (drag/drop operations) are allowed.
		/// </summary>
		[EditorAttribute(typeof(DragOverEffectsEditor), typeof(UITypeEditor))]
		[DefaultValue(DragOverEffects.All)]
		public DragOverEffects DragOverEffects
		{
			get { return dragOverEffect; }
			set { dragOverEffect = value; }
		}

		/// <summary>
		/// Sends the record to the control's own window and returns the window's reply; before the
		/// handle exists it sends nothing and returns IntPtr.Zero.
		/// </summary>
		internal IntPtr SendShellMessage(ref ResultRecord record)
		{
			if (IsHandleCreated)
				return NativeMethods.SendMessage(Handle, 4373, IntPtr.Zero, ref record);
			else
				return IntPtr.Zero;
		}

		/// <summary>
		/// Sort callback whose lp1 and lp2 are the NodeRecord pointers stored as item params; order
		/// comes from the shell's CompareIDs on the relative PIDLs.
		/// </summary>
		internal unsafe int CompareItemsByName(IntPtr lp1, IntPtr lp2, IntPtr lParamSort)
		{
			NodeRecord* pNode1 = (NodeRecord*)lp1.ToPointer();
			NodeRecord* pNode2 = (NodeRecord*)lp2.ToPointer();

			if (!IsPlaceholderItem(pNode1))
			{
				if (!IsPlaceholderItem(pNode2))
					return NativeMethods.HResultCode(labelMetrics.CompareIDs(0, pNode1->lpi, pNode2->lpi));
			}

			// If either item is a placeholder, the result is always -1, so placeholders never
			// compare as equal to or greater than another item.
			return -1;
		}

		/// <summary>
		/// Sort callback that lets CompareNodes subscribers decide the order first and falls back
		/// to the shell comparison.
		/// </summary>
		internal unsafe int CompareItemsWithEvent(IntPtr lp1, IntPtr lp2, IntPtr lParamSort)
		{
			NodeRecord* pNode1 = (NodeRecord*)lp1.ToPointer();
			NodeRecord* pNode2 = (NodeRecord*)lp2.ToPointer();

			int comparison = RaiseCompareNodes(pNode1->hItem, pNode2->hItem);
			// int.MinValue means no handler supplied a comparison, so shell ordering applies, with
			// the same -1 rule for placeholders as CompareItemsByName.
			if (comparison == int.MinValue)
			{
				if (!IsPlaceholderItem(pNode1) && !IsPlaceholderItem(pNode2))
					return NativeMethods.HResultCode(labelMetrics.CompareIDs(0, pNode1->lpi, pNode2->lpi));
				return -1;
			}
			return comparison;
		}

		/// <summary>
		/// Occurs when two nodes shown in FolderView should be compared(used for custom sorting)
		/// </summary>
		[Description("Occurs when two nodes shown in FolderView should be compared(used for custom sorting)")]
		public event CompareNodesEventHandler CompareNodes
		{
			// Synchronized add and remove lock on this instance, so concurrent subscriptions
			// cannot lose a handler from the delegate list.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { compareNodesHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { compareNodesHandlers -= value; }
		}

		/// <summary>
		/// Returns whatever Comparison the handlers left in the args; with no subscribers this is
		/// the args' initial value, which the caller checks against int.MinValue.
		/// </summary>
		private int RaiseCompareNodes(IntPtr lp1, IntPtr lp2)
		{
			CompareNodesEventArgs args = new CompareNodesEventArgs(new FOVTreeNode(this, lp1), new FOVTreeNode(this, lp2));
			if (compareNodesHandlers != null)
				compareNodesHandlers(this, args);

			return args.Comparison;
		}

		/// <summary>
		/// The three Send* helpers fill only the TreeItem fields named by the mask and route them
		/// through SetItem; each returns IntPtr.Zero before the handle exists.
		/// </summary>
		internal IntPtr SendTreeItemCommand(IntPtr item, IntPtr lParam)
		{
			if (IsHandleCreated)
			{
				TreeItem tvi = new TreeItem();
				tvi.mask = 20;	// TVIF_HANDLE | TVIF_PARAM
				tvi.hItem = item;
				tvi.lParam = lParam;

				return SetItem(ref tvi);
			}
			return IntPtr.Zero;
		}

		internal IntPtr SendTreeItemStyle(IntPtr item, int state, int stateMask)
		{
			if (IsHandleCreated)
			{
				TreeItem tvi = new TreeItem();
				tvi.hItem = item;
				tvi.mask = 24;	// TVIF_HANDLE | TVIF_STATE
				tvi.state = state;
				tvi.stateMask = stateMask;

				return SetItem(ref tvi);
			}
			return IntPtr.Zero;
		}

		internal IntPtr SendTreeItemLookup(IntPtr item, IntPtr text)
		{
			if (IsHandleCreated)
			{
				TreeItem tvi = new TreeItem();
				tvi.mask = 17;	// TVIF_HANDLE | TVIF_TEXT
				tvi.hItem = item;
				tvi.pszText = text;

				return SetItem(ref tvi);
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Builds the item's text from its node label, lets GetInfoTip handlers replace it, and
		/// turns null at either step into an empty string. It then copies the result into the
		/// native buffer, limited to cchTextMax.
		/// </summary>
		internal unsafe void FillItemText(ItemTextInfo* info, ref IntPtr result)
		{
			string s = GetItemText(info->hItem);
			if (s == null)
				s = string.Empty;

			s = RaiseGetInfoTip(info->hItem, s);
			if (s == null)
				s = string.Empty;

			NativeMethods.CopyStringToBuffer(s, info->pszText, info->cchTextMax);
		}

		private bool CanExpandItem(IntPtr nodeHandle)
		{
			return true;
		}

		/// <summary>
		/// Walks every descendant depth-first and rebuilds each item's absolute PIDL from its
		/// parent's absolute PIDL plus its own relative PIDL.
		/// </summary>
		private unsafe void SortTreeNodes(IntPtr node, IntPtr parentPidl)
		{
			for (IntPtr nd = GetChildItem(node); nd != IntPtr.Zero; nd = GetNextSiblingItem(nd))
			{
				NodeRecord* pNodeData = (NodeRecord*)GetItemParam(nd).ToPointer();

				// Placeholder items carry no PIDL to combine, so they are skipped along with their
				// subtrees.
				if (IsPlaceholderItem(pNodeData))
					continue;

				IntPtr pidlIn = pNodeData->lpi;
				// CombinePidls may also update the relative PIDL through the ref argument, so the
				// old value is kept in pidlIn first.
				IntPtr pidlOut = Helper.ConcatPidls(parentPidl, pidlIn, ref pNodeData->lpi);

				// The previous absolute PIDL is owned by the record and must be freed before it is
				// overwritten.
				PidlAllocator.Free(pNodeData->lpifq);
				pNodeData->lpifq = pidlOut;

				// Writes the updated record pointer back as the item's lParam.
				SendTreeItemCommand(nd, new IntPtr(pNodeData));

				// Recursion uses the freshly built absolute PIDL, so children are combined against
				// their parent's new path.
				SortTreeNodes(nd, pNodeData->lpifq);
			}
		}

		private void ReservedNodeHook(IntPtr node, IntPtr parentPidl)
		{
		}

		/// <summary>
		/// Creates the shell COM object in-process and returns its runtime wrapper; on a failed
		/// creation or any exception the result is null.
		/// </summary>
		internal object GetDesktopFolderObject()
		{
			try
			{
				if (NativeMethods.IsShellAvailable() && NativeMethods.IsShellAvailable())
				{
					IntPtr unknown = IntPtr.Zero;
					int hr = NativeMethods.CoCreateInstance(ref NativeMethods.ShellObjectClsid, NativeMethods.NullHandle, 1 /*CLSCTX_INPROC_SERVER*/, ref NativeMethods.ShellObjectIid, ref unknown);
					if (unknown != IntPtr.Zero)
					{
						object folder = Marshal.GetObjectForIUnknown(unknown);
						// GetObjectForIUnknown keeps its own reference, so the raw reference
						// returned by CoCreateInstance is released here.
						Marshal.Release(unknown);
						return folder;
					}
				}
			}
			catch
			{
			}
			return null;
		}

		internal void RaiseQueryContinueDrag(QueryContinueDragEventArgs e)
		{
			// Gives the drag machinery access to the protected OnQueryContinueDrag, so
			// QueryContinueDrag subscribers see the event.
			OnQueryContinueDrag(e);
		}

		/// <summary>
		/// Gets/sets whether to allow the control to receive drop events(always returns false)
		/// </summary>
		/// <returns>always False</returns>
		/// <remarks>Setting AllowDrop always causes a System.InvalidOperationException</remarks>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool AllowDrop
		{
			get { return false; }
			// Any assignment throws, including from the designer, which is why the property is
			// hidden and not serialized.
			set { throw new InvalidOperationException(PackedStringTable.ReadPackedString(1485)); }
		}

		/// <summary>
		/// IDropTargetHelper.Show(false/true) hides the drag image while the control paints and
		/// shows it again afterwards, so painting does not leave drag image artifacts.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (dragController.dropHelper != null)
				dragController.dropHelper.Show(0);

			base.OnPaint(e);

			if (dragController.dropHelper != null)
				dragController.dropHelper.Show(1);
		}

		/// <summary>
		/// Returns a copy of an embedded icon's handle; the copy outlives the disposed Icon, and
		/// the caller owns it.
		/// </summary>
		private IntPtr LoadIconHandle(string resourceName)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			Icon ic = new Icon(stream);
			stream.Close();

			IntPtr pIcon = NativeMethods.CopyIconHandle(ic.Handle, 0, 0);
			ic.Dispose();
			return pIcon;
		}

		/// <summary>
		/// Gets or sets which system image list supplies the icons of the nodes. Defaults to Small.
		/// </summary>
		[DefaultValue(typeof(ShellImageListType), "Small")]
		public ShellImageListType ShellImageListType
		{
			// smallImageListType stores the value that was requested, while largeImageListType
			// stores the list that is actually used.
			get { return smallImageListType; }
			set
			{
				// Values outside 0..2 are ignored silently, not rejected with an exception.
				if ((int)value < 0 || (int)value > 2)
					return;

				if (smallImageListType != value)
				{
					smallImageListType = value;
					// On systems before XP, ExtraLarge falls back to Large. If the list in use is
					// already Large, only the requested value changes and the handle is not
					// recreated.
					if (value == ShellImageListType.ExtraLarge && !NativeMethods.IsWindowsXPOrLater())
						value = ShellImageListType.Large;

					if (largeImageListType != value)
					{
						largeImageListType = value;
						// Recreating the handle rebuilds the tree so it picks up the new image
						// list size.
						if (IsHandleCreated)
							RecreateHandle();
					}
				}
			}
		}

		private IntPtr GetImageListHandle(ShellImageListType whichList)
		{
			if (whichList == ShellImageListType.Small)
			{
				ShellFileInfo shfi = new ShellFileInfo();
				// With SHGFI_SYSICONINDEX, SHGetFileInfo returns the handle of the system image
				// list itself, not an icon.
				return NativeMethods.SHGetFileInfo(PackedStringTable.ReadPackedString(1623), 128/*FILE_ATTRIBUTE_NORMAL*/, ref shfi, Marshal.SizeOf(shfi), 0x4011/*SHGFI_SYSICONINDEX|SHGFI_USEFILEATTRIBUTES|SHGFI_SMALLICON*/);
			}
			if (whichList == ShellImageListType.Large)
			{
				ShellFileInfo shfi = new ShellFileInfo();
				return NativeMethods.SHGetFileInfo(PackedStringTable.ReadPackedString(1623), 128/*FILE_ATTRIBUTE_NORMAL*/, ref shfi, Marshal.SizeOf(shfi), 0x4010/*SHGFI_SYSICONINDEX|SHGFI_USEFILEATTRIBUTES*/);
			}
			if (whichList == ShellImageListType.ExtraLarge)
			{
				try
				{
					IntPtr iml = IntPtr.Zero;
					// A zero result means S_OK; a nonzero result, or an exception from the call,
					// falls through to IntPtr.Zero.
					if (NativeMethods.SHGetImageList(2 /*SHIL_EXTRALARGE*/, ref NativeMethods.IID_IImageList, ref iml) == 0)
						return iml;
				} 
				catch 
				{
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Causes FV to reconstruct the custom icon image list and apply it again.
		/// </summary>
		internal void ResetImageList()
		{
			// Without a window there is no tree to attach a list to, so nothing is rebuilt.
			if (!IsHandleCreated)
				return;

			// Detaches the list from the tree before destroying it, so the tree never references a
			// destroyed image list.
			SetImageList(NativeMethods.NullHandle, 0);
			NativeMethods.ImageListDestroy(CustomIconListHandle);
			CustomIconListHandle = IntPtr.Zero;

			// rootPidl caches the system image list handle on first use; the custom list copies
			// its icon size.
			if (rootPidl == IntPtr.Zero)
				rootPidl = GetImageListHandle(largeImageListType);

			IntPtr himlIcons = NativeMethods.NullHandle;
			if (himlIcons == NativeMethods.NullHandle)
			{
				int width = 0, height = 0;

				NativeMethods.ImageListGetIconSize(rootPidl, ref width, ref height);

				int flags = 33;	// ILC_COLOR32 | ILC_MASK
				// Mirroring is applied only when RightToLeftLayout is true and RightToLeft is Yes;
				// otherwise the flags stay 33.
				int mirror = (!RightToLeftLayout || RightToLeft != RightToLeft.Yes) ? 0 : 8192 /*ILC_MIRROR*/;
				// The new list starts empty and grows five images at a time.
				himlIcons = NativeMethods.ImageListCreate(width, height, flags | mirror, 0, 5);
			}

			CustomIconListHandle = himlIcons;
			// Indexes cached for the old list are invalid in the new list, so the overlay count
			// and the icon cache are reset together.
			OverlayIconCount = 1;
			iconCache.Clear();

			SetImageList(CustomIconListHandle, 0);
		}
		#endregion

		#region FV->Component Bridge implementation
		/// <summary>
		/// Each bridge method wraps the native item handle in an FOVTreeNode and invokes its
		/// delegate list only when that list has subscribers.
		/// </summary>
		private void RaiseNodeSelected(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewEventArgs fcea = new FolderViewEventArgs(ftn);

			if (afterCheckHandlers != null)
				afterCheckHandlers(this, fcea);
		}

		private void RaiseNodeActivated(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewEventArgs fcea = new FolderViewEventArgs(ftn);

			if (afterExpandHandlers != null)
				afterExpandHandlers(this, fcea);
		}

		private void RaiseNodeDoubleClicked(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewEventArgs fcea = new FolderViewEventArgs(ftn);

			if (afterCollapseHandlers != null)
				afterCollapseHandlers(this, fcea);
		}
		
		private void RaiseNodeRightClicked(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewEventArgs fcea = new FolderViewEventArgs(ftn);

			if (nodeAddHandlers != null)
				nodeAddHandlers(this, fcea);
		}

		private void RaiseNodeHovered(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewEventArgs fcea = new FolderViewEventArgs(ftn);

			if (nodeDeleteHandlers != null)
				nodeDeleteHandlers(this, fcea);
		}

		private void RaiseNodeChanged(IntPtr node, IntPtr pidl, bool notifyFileView, bool notifyLink)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewEventArgs fcea = new FolderViewEventArgs(ftn);

			if (afterSelectHandlers != null)
				afterSelectHandlers(this, fcea);

			if (notifyFileView)
			{
				// The file view is driven by reflection and is notified only when both the target
				// control and its method are known. PidlHandle is then updated from FindLastPidl
				// for the same node.
				if (fileViewControl != null && fileViewMethod != null)
				{
					fileViewMethod.Invoke(fileViewControl, new object[] { pidl });
					PidlHandle = FindLastPidl(node);
				}
			}

			// The linked control is reached the same way, with the same PIDL.
			if (notifyLink && linkControl != null && fallbackMethod != null)
			{
				fallbackMethod.Invoke(linkControl, new object[] { pidl });
			}
		}
		
		/// <summary>
		/// The Before* methods return the handlers' Cancel flag; true tells the native caller to
		/// stop the operation, and with no subscribers the result is false.
		/// </summary>
		private bool RaiseNodeBeforeExpand(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewCancelEventArgs fcea = new FolderViewCancelEventArgs(ftn);		

			if (beforeCheckHandlers != null)
				beforeCheckHandlers(this, fcea);

			return fcea.Cancel;
		}

		private bool RaiseNodeBeforeCollapse(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewCancelEventArgs fcea = new FolderViewCancelEventArgs(ftn);		

			if (beforeExpandHandlers != null)
				beforeExpandHandlers(this, fcea);

			return fcea.Cancel;
		}

		private bool RaiseNodeBeforeSelect(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewCancelEventArgs fcea = new FolderViewCancelEventArgs(ftn);			

			if (beforeCollapseHandlers != null)
				beforeCollapseHandlers(this, fcea);

			return fcea.Cancel;
		}

		private bool RaiseNodeBeforeDelete(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewCancelEventArgs fcea = new FolderViewCancelEventArgs(ftn);

			if (nodeRightClickHandlers != null)
				nodeRightClickHandlers(this, fcea);

			return fcea.Cancel;
		}
		
		private bool RaiseNodeBeforeRename(IntPtr node)
		{
			FOVTreeNode ftn = new FOVTreeNode(this, node);
			FolderViewCancelEventArgs fcea = new FolderViewCancelEventArgs(ftn);			

			if (beforeSelectHandlers != null)
				beforeSelectHandlers(this, fcea);
			
			return fcea.Cancel;
		}

		private string RaiseNodeLabelEdit(IntPtr nodeToLabelEdit, IntPtr textPtr)
		{
			string txtSource = null;
			// A null text pointer becomes an empty label, and the third argument records that no
			// text arrived.
			if (textPtr != IntPtr.Zero)
				txtSource = Marshal.PtrToStringAuto(textPtr);
			else
				txtSource = string.Empty;

			FOVTreeNode ftn = new FOVTreeNode(this, nodeToLabelEdit);
			FolderViewNodeLabelEditEventArgs fvnleea = new FolderViewNodeLabelEditEventArgs(ftn, txtSource, textPtr == IntPtr.Zero);

			if (afterLabelEditHandlers != null)
				afterLabelEditHandlers(this, fvnleea);

			// For example, if a handler sets CancelEdit, the method returns an empty string even
			// if it also changed Label.
			if (fvnleea.CancelEdit)
				fvnleea.Label = string.Empty;	// an empty label tells the caller that the edit was cancelled

			return fvnleea.Label;
		}

		/// <summary>
		/// Returns the args themselves, so the caller can read back the label and any changes the
		/// handlers made.
		/// </summary>
		private FolderViewNodeLabelEditEventArgs RaiseNodeLabelEdited(string newLabel, IntPtr nodeLabelEdited)
		{
			string emptyTxtSource = string.Empty;
			FOVTreeNode ftn = new FOVTreeNode(this, nodeLabelEdited);
			FolderViewNodeLabelEditEventArgs fvnleea = new FolderViewNodeLabelEditEventArgs(ftn, emptyTxtSource);
			fvnleea.Label = newLabel;

			if (beforeLabelEditHandlers != null)
				beforeLabelEditHandlers(this, fvnleea);

			return fvnleea;
		}

		private void RaiseContextMenuHint(IntPtr pszHint)
		{
			// Converts the native hint text into a string for ContextMenuHint subscribers.
			string s = Marshal.PtrToStringAuto(pszHint);
			FolderViewContextMenuHintEventArgs fvcmhea = new FolderViewContextMenuHintEventArgs(s);

			if (contextMenuHintHandlers != null)
				contextMenuHintHandlers(this, fvcmhea);
		}

		private void RaiseCustomContextMenuItemSelect(IntPtr nodeOfConcern, int command, IntPtr contextString)
		{
			// Converts the native context string and passes it, together with the command id and
			// the node, to the custom menu item handlers.
			string s = Marshal.PtrToStringAuto(contextString);
			FOVTreeNode ftn = new FOVTreeNode(this, nodeOfConcern);
			FolderViewCustomContextMenuItemSelectEventArgs fvcmise = new FolderViewCustomContextMenuItemSelectEventArgs(ftn, command, s);

			if (customMenuItemSelectHandlers != null)
				customMenuItemSelectHandlers(this, fvcmise);
		}

		private bool RaisePopupContextMenu(IntPtr parentFolder, IntPtr node)
		{
			ShellContextMenu pop;
			// The menu is built for the parent folder, and tree links it back to this
			// control.
			pop = new ShellContextMenu(parentFolder, null);
			pop.tree = this;

			// Trigger an event here that allows the program to show a custom shell context menu instead
			FOVTreeNode ftn = new FOVTreeNode(this, node);				
			PopupContextMenuEventArgs popArgs = new PopupContextMenuEventArgs(pop, ftn);

			if (popupContextMenuHandlers != null)
				popupContextMenuHandlers(this, popArgs);

			// Returns the Cancel flag set by the subscribers; with no subscribers it is false.
			return popArgs.Cancel;
		}

		private void SimulateMouseDown(int buttons, int x, int y)
		{
			// The int is cast directly to MouseButtons, so callers must pass Windows Forms button
			// values. Each simulated event reports one click and no wheel delta.
			MouseEventArgs mea = new MouseEventArgs((MouseButtons)buttons, /* clicks */ 1, x, y, 0);
			this.OnMouseDown(mea);
		}

		private void SimulateMouseUp(int buttons, int x, int y)
		{
			MouseEventArgs mea = new MouseEventArgs((MouseButtons)buttons, /* clicks */ 1, x, y, 0);
			this.OnMouseUp(mea);
		}

		private void SimulateClick()
		{
			// Raises the control's Click event with empty arguments, so Click subscribers see
			// input the native tree handled.
			OnClick(EventArgs.Empty);
		}
		#endregion
	}
}
