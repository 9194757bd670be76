/*
 * Shows shell folders as nodes of a native tree view window, and keeps those nodes in step with
 * the shell. InsertRootNode adds a top-level node. RefreshTree and RefreshBranch walk down the
 * tree into TraverseNodes, which binds the node's shell folder, collects child pidls, removes
 * stale children, inserts the rest through UseStateImage and sorts them with the comparer
 * GetNodeSortComparer chooses. The fields desktopPidl, labelMetrics and columnSettings pass state
 * between these calls; the last two are set only while an insertion and sort run. Properties such
 * as FullRowSelect, LineColor and NodeHeight keep their value in fields and send it to the window
 * only once its handle exists.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.IO;
using App.Interop;

namespace LogicNP.FolderViewControl
{
	public partial class FolderView : System.Windows.Forms.Control
	{
		#region internal constants

		// Some internal constants

		protected const int TVM_FIRST =  0x1100;

		/// <summary>
		/// Window style bit that FullRowSelect adds or removes through ModifyStyle.
		/// </summary>
		protected const int TVS_FULLROWSELECT		= 0x1000;

		protected const int TVIF_STATE = 0x0008;
		protected const int TVIF_CHILDREN		   = 0x0040;

		/// <summary>
		/// With TVIF_STATE, a stateMask picks which state bits a SetItem call changes.
		/// </summary>
		protected const int TVIS_CUT = 0x0004;
		protected const int TVIS_EXPANDED  = 0x0020;
		/// <summary>
		/// The state image index lives in bits 12 to 15, which is why UseStateImage shifts by 12; a
		/// state of 0x4000 gives index 4.
		/// </summary>
		protected const int TVIS_STATEIMAGEMASK = 0xF000;

		/// <summary>
		/// Message ids are offsets from TVM_FIRST, so TVM_SETLINECOLOR is 0x1100 + 40 = 0x1128.
		/// </summary>
		protected const int TVM_GETVISIBLECOUNT       =(TVM_FIRST + 16);
		protected const int TVM_SETITEMHEIGHT       =(TVM_FIRST + 27);
		protected const int TVM_GETITEMHEIGHT       =(TVM_FIRST + 28);
		protected const int TVM_SETLINECOLOR        =(TVM_FIRST + 40);

		protected const int TVGN_CARET        = 9;

		const int CDDS_PREPAINT = 0x00000001;
		/// <summary>
		/// The item prepaint stage is the prepaint value 1 combined with the item flag 0x10000.
		/// </summary>
		const int CDDS_ITEMPREPAINT = 0x00010001;

		/// <summary>
		/// Reply flags to custom draw; OnCustomDraw ORs CDRF_NEWFONT with one of the other two.
		/// </summary>
		const int CDRF_DODEFAULT = 0;
		const int CDRF_NEWFONT = 2;
		const int CDRF_SKIPDEFAULT = 4;

		#endregion

		#region Custom managed methods

		/// <summary>
		/// Inserts a top-level node for the specified pidl at the specified position (-1 appends) and fills in its children
		/// </summary>
		private IntPtr InsertRootNode(IntPtr pidl, int position)
		{
			IntPtr retNode = IntPtr.Zero;
			// Without a window handle there is no tree to insert into, so zero is returned before
			// any pidl is split or allocated.
			if(!IsHandleCreated) return IntPtr.Zero;

			// desktopPidl first serves as the insertion anchor: TVI_FIRST for position 0, and
			// TVI_LAST for -1, which skips the loop below.
			desktopPidl = NativeMethods.TVI_FIRST;
			if(position == -1)
				desktopPidl = NativeMethods.TVI_LAST;

			// For position 2, the first step replaces TVI_FIRST with the first root node and the
			// second step moves to its next sibling, so the anchor ends on the second top-level
			// node. Running out of siblings returns zero and inserts nothing.
			for(int i = 0; i < position; i++)
			{
				if(desktopPidl == NativeMethods.TVI_FIRST)
					desktopPidl = GetRootItem();
				else
					desktopPidl = GetNextSiblingItem(desktopPidl);
				if(desktopPidl == NativeMethods.NullHandle) return IntPtr.Zero;
			}

			// A null pidl stands for the desktop, whose children come from RootFolder2 with a null
			// parent pidl.
			if(pidl == NativeMethods.NullHandle)
			{
				retNode = InsertDesktopItem();
				PopulateChildren(RootFolder2, NativeMethods.NullHandle, retNode);
			}
			else
			{
				IShellFolder parentFolder;
				IntPtr pidlParent = IntPtr.Zero;
				IntPtr pidlChild = IntPtr.Zero;
				// InsertChildItem takes a parent folder plus a single relative child pidl, so the
				// full pidl is split into its parent and last item first.
				parentFolder = Helper.ExtractFolder(ref pidlParent, pidl);
				Helper.SplitItemID(ref pidlParent, ref pidlChild, pidl, PidlAllocator);
				// The clone of the child is freed below with PidlAllocator, together with
				// pidlParent.
				pidlChild = Helper.CopyITEMID(PidlAllocator, pidlChild);
				InsertChildItem(parentFolder, pidlParent, pidlChild, NativeMethods.TVI_ROOT);
				// The parent folder and both pidls are released right after the insert; the
				// parentFolder variable is then reused for the folder of pidl itself.
				Helper.ReleaseComObject(parentFolder);
				parentFolder = null;
				PidlAllocator.Free(pidlParent);
				PidlAllocator.Free(pidlChild);

				// The new node is read from desktopPidl as InsertChildItem leaves it.
				retNode = desktopPidl;
				// Binding to pidl gives the folder whose items become the children of the new
				// node.
				Helper.BindToObject(RootFolder2, pidl, NativeMethods.NullHandle, ref NativeMethods.IID_IShellFolder, out parentFolder);
				PopulateChildren(parentFolder, pidl, desktopPidl);
			}
			return retNode;
		}

		/// <summary>
		/// Sets or clears the cut (ghosted) state of the specified node
		/// </summary>
		internal void SetItemCut(IntPtr hItem, bool bState)
		{
			TreeItem ExternItemEx;
			ExternItemEx = new TreeItem();
			ExternItemEx.hItem = hItem;
			ExternItemEx.mask = TVIF_STATE;
			// Only the cut bit changes because of stateMask, so expanded and other state bits
			// stay; false writes 0 into that bit.
			ExternItemEx.state = bState ? TVIS_CUT : 0;
			ExternItemEx.stateMask = TVIS_CUT;

			SetItem(ref ExternItemEx);
		}

		/// <summary>
		/// Forces the control window to repaint immediately
		/// </summary>
		internal void UpdateControlWindow()
		{
			// isDropHighlighted is raised only while UpdateWindow runs, and UpdateWindow paints
			// synchronously. The UpdateWindow result is kept in overlayHandle.
			isDropHighlighted = true;
			overlayHandle = NativeMethods.UpdateWindow(this.Handle);
			isDropHighlighted = false;
		}

	   /// <summary>
        /// Finds the position of a pidl in a sorted list of pidls.
        /// </summary>
        /// <param name="lstNodes">Sorted list of pidls</param>
        /// <param name="pidl">Pidl to look up</param>
        /// <param name="comparer">Shell folder used to compare the pidls</param>
		/// <param name="bSuccess">Flag whether the pidl was found</param>
        /// <returns>The index of the pidl, or the index to insert it at</returns>
        private int fnBinarySearch(
            System.Collections.ArrayList lstNodes,
            IntPtr pidl,
            IShellFolder comparer, 
            ref bool bSuccess)
        {
            // lstNodes must already be sorted in the order CompareIDs of the given folder gives.
            // An empty list returns 0 at once.
            bSuccess = false;
            // Start at beginning of list.
            int nLow = 0;

            // Last possible index of list
            int nHigh = lstNodes.Count - 1;

            // Start searching in entire list
            while (nLow <= nHigh) 
            {
                int nCur = (nLow + nHigh) / 2; 
                int nComp =
                    comparer.CompareIDs(
                        0,
                        pidl,
                        (IntPtr)lstNodes[nCur]);

                // The result code sits in the HRESULT's low word; the cast to short turns a code
                // of 0xFFFF into -1, so a smaller-than result stays negative.
                int nNComp = (short)NativeMethods.HResultCode(nComp);

                if (nNComp == 0) 
                {
                    // Pidl already contained
                    bSuccess = true;
                    // Traced on three entries, for a pidl that sorts after all of them: low 0 and
                    // high 2 test index 1, then low 2 tests index 2, then low becomes 3 and the
                    // loop ends. The method returns 3 with bSuccess false, which is the append
                    // position.
                    return nCur;
                } 
                else if (nNComp < 0) 
                {
                    // Continue with left part.
                    nHigh = nCur - 1;
                } 
                else 
                {
                    // Continue with right part.
                    nLow = nCur + 1;
                }
            }
            // Pidl does not exist yet, insert it at nLow
            return nLow;
        }

		/// <summary>
		/// Re-reads the children of the specified node from the shell and updates the tree accordingly
		/// </summary>
		internal unsafe void TraverseNodes(IntPtr hItem)
		{
			ArrayList lstNodes = new ArrayList();
			// The node's item parameter is a pointer to its NodeRecord, which holds the node's
			// absolute pidl.
			NodeRecord *tvitem = (NodeRecord *)(void*)GetItemParam(hItem);

			if(IsPlaceholderItem(tvitem)) return;

			// An empty record stands for the desktop, so RootFolder2 is used directly; every other
			// node binds its own folder.
			IShellFolder comp = null;

			// Get the folder of the node
			if(IsEmptyItem(tvitem))
				comp = RootFolder2;
			else
				Helper.BindToObject(
					RootFolder2,
					(*tvitem).lpifq,
					NativeMethods.NullHandle,
					ref NativeMethods.IID_IShellFolder,
					out comp);
			// If binding fails, comp stays null and the node is left unchanged.
			if(comp == null) return;

			CollectChildPidls(comp, lstNodes);

			RemoveStaleChildren(hItem, comp, lstNodes);

			// The same lstNodes list passes through all three calls. After UseStateImage every
			// pidl in it has been freed.
			UseStateImage(hItem, comp, lstNodes);

			comp = null;

			// While hasFocusPending is set, check state is recomputed for this node and then each
			// ancestor, up to and including the top-level node, whose parent is null.
			if(hasFocusPending)
			{
				IntPtr hParent = hItem;
				IntPtr hTemp;
				do
				{
					UpdateParentCheckState(hParent);
					hTemp = GetParentItem(hParent);
					hParent = hTemp;
				} while(hTemp != NativeMethods.NullHandle); 
			}

			// The expand button follows whether a child exists after the refresh, so a folder that
			// lost its last subfolder also loses its button.
			bool bShouldExpand = (GetChildItem(hItem) != NativeMethods.NullHandle);

			SetNodeExpandable(hItem, bShouldExpand);
		}

		/// <summary>
		/// Inserts the new child items of the specified node and sorts its children
		/// </summary>
        private unsafe void UseStateImage(
            IntPtr hItem,
            IShellFolder comparer,
            ArrayList lstNodes)
        {
            int count = lstNodes.Count;
			// With nothing collected, nothing is inserted and the children are not re-sorted.
			if(count == 0) return;

            desktopPidl = NativeMethods.NullHandle;
			NodeRecord *tvitem = (NodeRecord *)(void*)GetItemParam(hItem);
			// columnSettings is set only for nodes other than the desktop. The "as" cast leaves it
			// null when comparer is not a ColumnLayout.
			if((*tvitem).lpifq != IntPtr.Zero)
				columnSettings = comparer as ColumnLayout;
			
            int nType = GetItemStateFlags(hItem, TVIS_STATEIMAGEMASK) >> 12;
            // isAutoSized takes checkPropagation only for state image index 2 or 4; for every
            // other index it is false.
            isAutoSized = (nType == 2 || nType == 4) ? checkPropagation : false;
               
			int i;
			IntPtr hTemp;
			// Each pidl is inserted under hItem, relative to the node's pidl, and freed right
			// away, so the caller's list ends up holding freed pointers.
			for(i = 0; i < count; i++)
			{
				hTemp = (IntPtr)lstNodes[i];
				InsertChildItem(
				comparer,
				(*tvitem).lpifq,
				hTemp,
				hItem);
				PidlAllocator.Free(hTemp);
			}

			// Sort the children of the node
			ResultRecord sortInfo = new ResultRecord();
			sortInfo.Handle = hItem;
			// labelMetrics holds the comparer only for the length of the sort message and is
			// cleared after it.
			labelMetrics = comparer;
			sortInfo.Header = GetNodeSortComparer(hItem);
			// A null comparer from GetNodeSortComparer leaves the children in insertion order.
			if(sortInfo.Header != null)
				SendShellMessage(ref sortInfo);
			labelMetrics = null;

			// columnSettings is released and cleared, so it never outlives one call.
			if(columnSettings != null)
			{
				Helper.ReleaseComObject(columnSettings);
				columnSettings = null;
			}
		}

		/// <summary> Refreshes the children of the specified node and of all its descendants </summary> 
		internal void RefreshBranch(IntPtr hItem)
		{
			// A node without children needs no refresh
			IntPtr ptrChild = GetChildItem(hItem);
			// A node without children has nothing to refresh, which also ends the recursion at
			// leaf nodes.
			if(ptrChild == IntPtr.Zero) return;

            TraverseNodes(hItem);
            
			// Restart from the beginning
			ptrChild = GetChildItem(hItem);
			while(ptrChild != IntPtr.Zero)
			{
				// Depth first: each child's whole subtree is refreshed before its next sibling.
				RefreshBranch(ptrChild);
				ptrChild = GetNextSiblingItem(ptrChild);		
			}
		}

		/// <summary>
		/// Sets whether the specified node shows an expand button
		/// </summary>
		private void SetNodeExpandable(IntPtr hItem, bool bExpandable)
		{
			TreeItem item = new TreeItem();
			item.hItem = hItem;
			// A cChildren of 1 only shows the button; the child nodes themselves are inserted
			// separately.
			item.cChildren = bExpandable ? 1 : 0;
			item.mask = TVIF_CHILDREN;
			SetItem(ref item);
		}

		/// <summary>
		/// Fills in whether the node described by the item shows an expand button
		/// </summary>
		private void SetNodeExpandable(ref TreeItem item, bool bExpandable)
		{
			// This overload only fills the struct; the caller must still send it with SetItem.
			item.cChildren = bExpandable ? 1 : 0;
			item.mask = TVIF_CHILDREN;
		}

		/// <summary>
		/// Refreshes the children of all top-level nodes
		/// </summary>
		public void RefreshTree()
		{
			for(IntPtr hItem = GetRootItem(); hItem != IntPtr.Zero; hItem = GetNextSiblingItem(hItem))
				RefreshBranch(hItem);
		}

        /// <summary>
        /// Selects the parent of the selected node
        /// </summary>
        public void GoUp()
        {
			if(IsHandleCreated)
			{
				// Get the parent node of the selected node
				IntPtr Parent = GetParentItem(GetSelectedItem());
				// A top-level node has no parent, so selecting from it does nothing.
				if(Parent != IntPtr.Zero)
				{
					// Set the parent node as selected node
					bool Ret = SelectItem(Parent, TVGN_CARET);
				}
			}
        }

		#endregion

		#region Public properties

		/// <summary>
		/// Gets/Sets whether nodes can selected by clicking anywhere inside its row
		/// </summary>
		[CategoryAttribute("FolderView Properties"), 
		DescriptionAttribute("Gets/Sets whether nodes can selected by clicking anywhere inside its row"),
		DefaultValue(typeof(bool), "false")]
		public bool FullRowSelect
		{
			set
			{
				// The flag is stored in isHovering. The style is changed only on a real change,
				// and only when the window exists.
				if(isHovering != value)
				{
					isHovering = value;
					if(IsHandleCreated)
						SetStyleBits(value ? 0 : TVS_FULLROWSELECT, 
							value ? TVS_FULLROWSELECT : 0,
							0);
				}
			}
			get { return isHovering; }
		}

		/// <summary>
		/// Gets/Sets the color of lines
		/// </summary>
		[DescriptionAttribute("Gets/Sets the color of lines")]
		public Color LineColor
		{
			set
			{
				int bgrNewLineColor = value.ToArgb();
				// Opaque black (ARGB 0xFF000000) is stored unchanged as the default marker; other
				// colours become Win32 COLORREFs, so Color.Red is stored as 0x000000FF.
				if(bgrNewLineColor != unchecked((int)0xFF000000))
					bgrNewLineColor  = ColorTranslator.ToWin32(value);
				
				backgroundFlags              = bgrNewLineColor;
				if(IsHandleCreated)
					NativeMethods.SendMessage(this.Handle,
						TVM_SETLINECOLOR, 
						IntPtr.Zero, 
						(IntPtr)backgroundFlags);
			}
			get 
			{
				return (ColorTranslator.FromWin32(backgroundFlags));
			}
		}

		/// <summary>
		/// Internal method used by designer
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeLineColor() 
		{ 
			// The designer writes LineColor only when it differs from the default marker that
			// ResetLineColor restores.
			return (backgroundFlags != unchecked((int)0xFF000000));
		}

		/// <summary>
		/// Internal method used by designer
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetLineColor() 
		{ 
			LineColor = System.Drawing.Color.FromArgb(unchecked((int)0xFF000000)); 
		}

		/// <summary>
		/// Gets the number of fully visible nodes
		/// </summary>
		[BrowsableAttribute(false)]
		public int VisibleCount
		{
			get
			{
				int iReturn = 0;
				// Before the handle exists, the count is 0.
				if(IsHandleCreated)
					iReturn = (int)NativeMethods.SendMessage(this.Handle,
						TVM_GETVISIBLECOUNT, IntPtr.Zero, IntPtr.Zero);
				return (iReturn);
			}
		}

		/// <summary>
		/// Gets an IEnumerable of visible nodes
		/// </summary>
		[BrowsableAttribute(false)]
		public IEnumerable VisibleNodes
		{
			get
			{
				return (
					new VisibleNodeEnumerator(this)
					);
			}
		}
		/// <summary>
		/// Gets the last fully visible node
		/// </summary>
		public FOVTreeNode GetLastNode()
		{
            // The handle is kept in clipboardPidl as a cursor; GetPreviousNode steps backward from
            // it, so GetLastNode must be called first.
            clipboardPidl = GetLastDescendant(IntPtr.Zero);
			if (clipboardPidl == IntPtr.Zero) 
				return (null); 
			else
				return (new FOVTreeNode(this, clipboardPidl));         
		}

		/// <summary>
		/// Gets the previous fully visible node
		/// </summary>
		public FOVTreeNode GetPreviousNode()
		{
			// With no cursor, null is returned. Each call moves the cursor one step, and it
			// becomes zero once ResolveItemHandle finds no earlier node.
			if (clipboardPidl == IntPtr.Zero)
				return (null);
			clipboardPidl = ResolveItemHandle(clipboardPidl);
			if (clipboardPidl == IntPtr.Zero) 
				return (null); 
			else
				return (new FOVTreeNode(this, clipboardPidl));
		}

		[DefaultValueAttribute(typeof(FolderViewDrawMode), "Normal")]
		public FolderViewDrawMode DrawMode
		{
			get    
			{
				return (drawMode);   
			}
			set  
			{
				// Invalidate runs only on a real change, so the control repaints in the new mode.
				if(drawMode != value)
				{
					drawMode = value;
					Invalidate();
				}  
			}
		}
		/// <summary>
		/// Occurs whenever a node is drawn (if DrawMode is OwnerDrawText or OwnerDrawAll)
		/// </summary>
		public event DrawNodeEventHandler DrawNode
		{
			add { drawNodeHandlers += value; }
			remove { drawNodeHandlers -= value; }
		}

		/// <summary>
		/// Font handle last selected for a handler font during custom draw; it is deleted once a
		/// later font has replaced it in the device context.
		/// </summary>
		private IntPtr customDrawHFont = IntPtr.Zero;

		/// <summary>
		/// Internal method called when CustomDraw event is on
		/// Handler for NM_CUSTOMDRAW notification
		/// </summary>
		private unsafe void OnCustomDraw(CustomDrawInfo* nmcd, ref IntPtr lngReturn)
		{
			if((*nmcd).nmcd.dwDrawStage == CDDS_PREPAINT)
			{
				// The DrawMode enum's numeric value is the reply to the prepaint stage, so its
				// values are what the tree view receives as flags.
				lngReturn = (IntPtr)(int)DrawMode;
			}
			else if((*nmcd).nmcd.dwDrawStage == CDDS_ITEMPREPAINT)
			{
				if(drawNodeHandlers != null)
				{					
					// Handlers get the node and the raw custom draw structure pointer, so they can
					// paint into its device context.
					DrawNodeEventArgs e = new DrawNodeEventArgs(new FOVTreeNode(
						this, 
						(*nmcd).nmcd.dwItemSpec),
						new IntPtr(nmcd));
					drawNodeHandlers(this, e);

					// A handler font is selected into the item's hdc and the reply adds
					// CDRF_NEWFONT; with DrawDefault false the reply is 4 | 2 = 6.
					if(e.Font != null)
					{
						IntPtr hCurFont = e.Font.ToHfont();
						IntPtr hOldFont = NativeMethods.SelectObject(
							(*nmcd).nmcd.hdc, 
							hCurFont); // hdc
						if(customDrawHFont != IntPtr.Zero)
							NativeMethods.DeleteObject(customDrawHFont);
						customDrawHFont = hCurFont;
						lngReturn = (IntPtr)((e.DrawDefault ? CDRF_DODEFAULT : CDRF_SKIPDEFAULT) | CDRF_NEWFONT);
					}
					else
						lngReturn = (IntPtr)(e.DrawDefault ? CDRF_DODEFAULT : CDRF_SKIPDEFAULT);
				}
				else lngReturn = (IntPtr)CDRF_DODEFAULT;
			}
			else
				lngReturn = (IntPtr)CDRF_DODEFAULT;
		}

		/// <summary>
		/// Occurs when a node is about to be sorted (but not compared to eachother, see SortCompare-event)
		/// </summary>
		public event BeforeNodeSortEventHandler BeforeNodeSort
		{
			add { beforeNodeSortHandlers += value; }
			remove { beforeNodeSortHandlers -= value; }
		}

		internal ItemDescriptor GetNodeSortComparer(IntPtr hItem)
		{
			if(beforeNodeSortHandlers != null)
			{
				BeforeNodeSortEventArgs e = new BeforeNodeSortEventArgs(new FOVTreeNode(this, hItem));
				beforeNodeSortHandlers(this, e);

				// Custom selects reverseSortComparer and Default selects sortComparer; any other
				// method returns null, which UseStateImage treats as no sorting.
				if(e.SortMethod == SortMethods.Custom) return (reverseSortComparer);
				else if(e.SortMethod == SortMethods.Default) return sortComparer;
				else return (null);
			}
			else
				return sortComparer;
		}
		
		/// <summary>
		/// Internal method used by the designer
		/// </summary>
		private bool ShouldSerializeNodeHeight() 
		{ 
			// -1 marks the default height, so only a set height is serialized.
			return (focusedIndex != -1);
		}

		/// <summary>
		/// Internal method used by the designer
		/// </summary>
		private void ResetNodeHeight() 
		{ 
			NodeHeight = -1; 
		}

		/// <summary>
		/// Gets/Sets height of each item in the TreeView
		/// </summary>
		public int NodeHeight
		{
			get
			{
				// At the default, the window reports the height; before the handle exists,
				// FontHeight + 3 is an estimate.
				if(focusedIndex == -1)
				{
					if(IsHandleCreated)
						return (int)NativeMethods.SendMessage(this.Handle,
							TVM_GETITEMHEIGHT, IntPtr.Zero, IntPtr.Zero);
					return FontHeight + 3;
				}
				return focusedIndex;
			}
			set
			{
				if(focusedIndex != value)
				{
					focusedIndex = value;
					if(IsHandleCreated)
					{
						IntPtr lResult = NativeMethods.SendMessage(this.Handle,
							TVM_SETITEMHEIGHT, (IntPtr)value, IntPtr.Zero);
						// After a non-default set, the height the window actually applied is read
						// back, so the stored value can differ from the one requested.
						if(focusedIndex != -1)
							focusedIndex  = (int)NativeMethods.SendMessage(this.Handle,
								TVM_GETITEMHEIGHT, IntPtr.Zero, IntPtr.Zero);
					}
				}
			}
		}

		/// <summary>
		/// Gets an IEnumerable of all visible nodes in reverse order
		/// </summary>
		[BrowsableAttribute(false)]
		public IEnumerable NodesInReverse
		{
			get
			{
				return (
					new ReverseNodeEnumerator(this)
					);
			}
		}

		/// <summary>
		/// Fired when the contents of the FolderView are completely refreshed
		/// </summary>
		public event System.EventHandler Reload
		{
			// Handlers are kept in afterSelectHandler.
			add { afterSelectHandler += value; }
			remove { afterSelectHandler -= value; }
		}

		/// <summary>
		/// Gets the number of expanded nodes
		/// </summary>
		internal int CountExpandedNodes(IntPtr hItem)
		{
            // The node counts itself, and an expanded node adds its descendants recursively. An
            // expanded node with three collapsed children gives 1 + 3 = 4.
            int ExpandedCount = 1;

			if((GetItemStateFlags(hItem, TVIS_EXPANDED) & TVIS_EXPANDED) != 0)
			{
				for(IntPtr hChild = GetChildItem(hItem);
					hChild != IntPtr.Zero;)
				{
					ExpandedCount += CountExpandedNodes(hChild);
					IntPtr hNext = GetNextSiblingItem(hChild);
					hChild = hNext;
				}
			}

			return (ExpandedCount);
		}
        
		/// <summary>
		/// Gets the number of total expanded nodes in the tree
		/// </summary>
		[BrowsableAttribute(false)]
		public int ExpandedCount
		{
			get
			{
				// Before the handle exists, the count is 0.
				if(IsHandleCreated == false) return (0);
				int iCount = 0;
				for(IntPtr hRoot = GetRootItem(); hRoot != IntPtr.Zero; hRoot = GetNextSiblingItem(hRoot))
					iCount += CountExpandedNodes(hRoot);
				return iCount;
			}
		}

		/// <summary> Gets the size of an individual slot in the image list control. </summary> 
		/// <returns>The size.</returns> 
		public System.Drawing.Size GetImageListIconSize()
		{
			int iwidth = 0, iheight = 0;
			// If the call fills nothing, both sizes stay 0 and an empty Size is returned.
			NativeMethods.ImageList_GetIconSize(CustomIconListHandle, 
				ref iwidth, ref iheight);
			return new Size(iwidth, iheight);
		}

		/// <summary>
        /// Gets/Sets whether synchronization between FolderView, FileView and ShComboBox uses fast-mode(uses SelectNode method overload method with 'fastmode' parameter
		/// </summary>
		[CategoryAttribute("FolderView Properties"), 
		DescriptionAttribute("Gets/Sets whether synchronization between FolderView, FileView and ShComboBox uses fast-mode(uses SelectNode method overload method with 'fastmode' parameter"),
		DefaultValue(typeof(bool), "true")]
        public bool FastModeSynchronization
        {
            // The value is kept in SilentNavigation.
            get {return SilentNavigation;}
            set { SilentNavigation = value;}
        }

		/// <summary>
		/// Gets/Sets whether a drop on the background (below last node) is allowed
		/// </summary>
		[DescriptionAttribute("Gets/Sets whether a drop on the background (below last node) is allowed")]
		[DefaultValue(typeof(bool), "false")]
		[CategoryAttribute("FolderView Properties")]
		public bool AllowDropOnBackground
        {
            // The value is kept in isCustomDraw.
            get {return isCustomDraw;}
            set { isCustomDraw = value;}
        }

		/// <summary>
		/// raises the VisibleChanged event
		/// </summary>
        protected override void OnVisibleChanged(System.EventArgs e)
        {
			base.OnVisibleChanged(e);
        }

		#endregion
		#region Menu handlers

		/// <summary>
		/// Display an about dialog of FolderView
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnAbout(object sender, System.EventArgs e)
		{
			// The dialog text is read from PackedStringTable by its index and shown modally.
			using (App.AboutForm dlg = new App.AboutForm(PackedStringTable.ReadPackedString(2288)))
			{
				DialogResult eResult = dlg.ShowDialog();
			}
		}

		/// <summary>
		/// Display a Register dialog of FolderView
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnRegister(object sender, System.EventArgs e)
		{
			RegisterForm dlg = new RegisterForm();
			DialogResult eResult = dlg.ShowDialog();
		}

		/// <summary>
		/// Open the contact page of FolderView
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnContact(object sender, System.EventArgs e)
		{
			// The page to open is read from PackedStringTable.
			Helper.OpenURL(PackedStringTable.ReadPackedString(461));
		}

		/// <summary>
		/// Open the Help documentation of FolderView
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnOpenHelp(object sender, System.EventArgs e)
		{
			string strFilePath = Helper.GetInstallDir();
			// Without an install folder nothing is opened; otherwise the file name from
			// PackedStringTable is joined to that folder.
			if(strFilePath == null || strFilePath == string.Empty) return;
			strFilePath = System.IO.Path.Combine(strFilePath, PackedStringTable.ReadPackedString(3274));
			Helper.ShellExecute(strFilePath);
		}

		/// <summary>
		/// Open a Samples folder of FolderView
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnOpenSamples(object sender, System.EventArgs e)
		{
			string strFilePath = Helper.GetInstallDir();
			// Same guard as OnOpenHelp, with a different PackedStringTable entry for the path
			// inside the install folder.
			if(strFilePath == null || strFilePath == string.Empty) return;
			strFilePath = System.IO.Path.Combine(strFilePath, PackedStringTable.ReadPackedString(3319));
			Helper.ShellExecute(strFilePath);
		}

		/// <summary>
		/// View the Order information regarding FolderView
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void OnViewOrderInfo(object sender, System.EventArgs e)
		{
			// The page to open is read from PackedStringTable.
			Helper.OpenURL(PackedStringTable.ReadPackedString(886));
		}

		#endregion
	}
}
