/*
 * Manages the native tree window behind the folder browser. OnHandleCreated turns the option
 * fields into style bits, builds image lists and colors, registers drag-drop, a clipboard format
 * and shell change monitoring, and picks the root PIDL. OnHandleDestroyed releases the node hosts,
 * leaves the clipboard viewer chain, revokes drag-drop, destroys the image lists and frees the
 * root PIDL. Properties such as ShowInfoTips and VistaStyleEnabled store their value and touch the
 * window only when a handle exists, so OnHandleCreated is what applies them to a new window. Most
 * other methods wrap tree messages and return IntPtr.Zero without a handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace App {

internal partial class FolderBrowserControl : System.Windows.Forms.Control
{
	/// <summary>
	/// Without a handle nothing is sent; OnHandleCreated later resends treeTextColor, as it does
	/// indentWidth for SetTreeMessage.
	/// </summary>
	internal IntPtr QueryTreeMessage(int value) 
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, 4382, IntPtr.Zero, (IntPtr)value); // TVM_SETTEXTCOLOR
		return IntPtr.Zero;;
	}
	internal void SetTreeMessage(int indent)
	{
		if (IsHandleCreated)
			NativeMethods.SendMessage(Handle, 4359, (IntPtr)indent, IntPtr.Zero); // TVM_SETINDENT
	}
	/// <summary>
	/// Clean up
	/// </summary>
	protected override void OnHandleDestroyed(EventArgs e)
	{
		// Each host is refreshed before its COM reference is released, and the list is then
		// cleared so no released object stays reachable through nodeList.
		foreach (IFolderViewHost tn in nodeList)
		{
			tn.Refresh();
			PidlHelper.ReleaseComObjectSafely(tn);
		}
		nodeList.Clear();

		if (nextClipboardViewer != IntPtr.Zero)
		{
			// Passing the next viewer lets Windows relink the clipboard viewer chain around this
			// window; zeroing the field stops a repeated destroy from unlinking twice.
			NativeMethods.ChangeClipboardChain(Handle, nextClipboardViewer);
			nextClipboardViewer = IntPtr.Zero;
		}

		IntPtr imageList = GetSelectedItem();
		// ZeroPointer goes to SetTreeImageList for indexes 0 and 2 before the lists behind
		// bitmapHandle and MenuHandle are destroyed further down.
		IntPtr textBrush = SetTreeImageList(NativeMethods.ZeroPointer, 0);
		IntPtr bkBrush = SetTreeImageList(NativeMethods.ZeroPointer, 2);

		NativeMethods.RevokeDragDrop(Handle);

		if (shellNotifyId != 0)
		{
			NativeMethods.ShellOrdinal4(shellNotifyId);
			shellNotifyId = 0;
		}

		base.OnHandleDestroyed (e);

		// The image lists are destroyed only after base.OnHandleDestroyed has run; ImageListHandle
		// is zeroed without a destroy call of its own.
		if ( bitmapHandle != IntPtr.Zero)
		{
			IntPtr res = NativeMethods.ImageListDestroy(bitmapHandle);
			bitmapHandle = IntPtr.Zero;

		}
		if ( MenuHandle != IntPtr.Zero)
		{
			IntPtr resBk = NativeMethods.ImageListDestroy(MenuHandle);
			MenuHandle = IntPtr.Zero;
		}
		ImageListHandle = IntPtr.Zero;

		iconMap.Clear();
		IconCache.Clear();


		// Zeroing matters because OnHandleCreated then passes IntPtr.Zero to SetRootPidl unless an
		// Initialize2 handler supplies a root.
		if (rootPidl != IntPtr.Zero)
		{
			shellAllocator.Free(rootPidl);
			rootPidl = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Initialize
	/// </summary>
	protected override void OnHandleCreated(EventArgs e)
	{
		// base initialization
		base.OnHandleCreated (e);

		// Window message 0x2007 is CCM_SETVERSION; sending it here sets the common-controls version
		// of the newly created tree before its style bits are set.
		IntPtr style = NativeMethods.SendMessage(Handle, 0x2007, (IntPtr)5, (IntPtr)0);
		// Starts from 8 and ORs in one bit per option. For example, with
		// highlightSelectionWithoutFocus, showLines and showPlusMinus true and the rest false,
		// flags is 8 | 2 | 1 = 11. highlightSelectionWithoutFocus adds 32 only when it is false.
		int flags = 8;
		if (!highlightSelectionWithoutFocus)
			flags |= 32;
		if (showLines)
			flags |= 2;
		if (showRootLines)
			flags |= 4;
		if (showPlusMinus)
			flags |= 1;
		if (singleExpand)
			flags |= 1024;
		if (hotTracking)
			flags |= 512;
		if (showInfoTips)
			flags |= 2048;
		if (fullRowSelect)
			flags |= 4096;

		// Zero goes first and the flags second, the same shape ShowInfoTips uses when switching
		// its 2048 bit on.
		int res = UpdateWindowStyle(0, flags, 0);

		// -1 means no height was stored, so the tree keeps its own item height.
		if (cachedItemHeight != -1)
		{
			IntPtr resFirst = NativeMethods.SendMessage(Handle, 4379, (IntPtr)cachedItemHeight, IntPtr.Zero); // TVM_SETITEMHEIGHT
		}

		// create image lists
		RecreateImageList();
		SetTransparentImage (null, 0, Color.Empty);

		// A disabled control gets the system Control color as a Win32 color value. The same value
		// goes to the image list behind MenuHandle, so both share one background.
		int clrBk = Enabled ? treeBackColor : ColorTranslator.ToWin32(SystemColors.Control);
		IntPtr imageList = SetTreeBackColor(clrBk);
		IntPtr resBk = NativeMethods.ImageListSetBkColor(MenuHandle, clrBk);

		QueryTreeMessage(treeTextColor);
		SetTreeMessage(indentWidth);
		// OleRequired initializes OLE on this thread, which RegisterDragDrop needs before it can
		// register dropTarget.
		ApartmentState state = System.Windows.Forms.Application.OleRequired();
		// COM drag-drop
		int regRes = NativeMethods.RegisterDragDrop(Handle, dropTarget);

		// RegisterClipboardFormat returns the same id for the same name across processes, so
		// clipboardFormat matches data from other windows.
		clipboardFormat = NativeMethods.RegisterClipboardFormat(StringTable.ReadPackedString(5665));

		// CachedIntA is static, so every instance writes the shell version into the same field.
		NativeMethods.CachedIntA = PidlHelper.GetShellVersion();

		// When no handler yields a PIDL, the existing rootPidl is reapplied with false instead of
		// true.
		LogicNP.FolderViewControl.PIDL piRoot = GetInitialPidl();
		if (piRoot != null)
		{
			int resRoot = SetRootPidl(piRoot.lpi, true);
		}
		else
		{
			int resRoot = SetRootPidl(rootPidl, false);
		}

		// set line color
		if (defaultBackColor != -0x1000000)
		{
			IntPtr resClr = NativeMethods.SendMessage(Handle, 4392, IntPtr.Zero, (IntPtr)defaultBackColor);
		}

		// Setting Width to 0 and back drives the control through two real size changes even though
		// its final width is unchanged.
		int curWidth = Width;
		Width = 0;
		Width = curWidth;
		// Shell change monitoring is never registered in the designer.
		if (!DesignMode && monitorShellChanges)
			RegisterShellNotify(true);
		// Because the message is posted rather than sent, ShellNotifyMove is handled from the
		// queue after OnHandleCreated returns.
		IntPtr resLoad = NativeMethods.PostMessage(Handle, ShellNotifyMove, IntPtr.Zero, IntPtr.Zero);

		// Setup Vista-like look
		ApplyVistaStyle();
	}

	/// <summary>
	/// Backed by autoExpand. An unchanged value returns early, and a change made before the handle
	/// exists takes effect when OnHandleCreated calls ApplyVistaStyle.
	/// </summary>
	[Category("FolderView Properties")]
	[DefaultValue(true)]
	[Description("Gets/Sets whether Vista-style look is enabled when running on Vista or higher.")]
	public bool VistaStyleEnabled
	{
		get {return autoExpand;}
		set {
			if (autoExpand == value)
				return;

			autoExpand = value;
			ApplyVistaStyle();
		}
	}

	/// <summary>
	/// Does nothing without a handle, without theming or in design mode. Both branches send 4396
	/// with 68 first and either 68 or zero second, so they set and clear the same bits.
	/// </summary>
	private void ApplyVistaStyle()
	{
		if (IsHandleCreated && NativeMethods.IsThemedAlt() && !DesignMode)
		{
			if (autoExpand)
			{
				int setTheme = NativeMethods.SetWindowTheme(Handle, StringTable.ReadPackedString(5702), IntPtr.Zero);

				// Explorer style
				IntPtr setStyle = NativeMethods.SendMessage(Handle, 4396, (IntPtr)68, (IntPtr)68);
			}
			else 
			{
				NativeMethods.SetWindowTheme(Handle, string.Empty, IntPtr.Zero);
	
				// No Vista-like look
				IntPtr resetStyle = NativeMethods.SendMessage(Handle, 4396, (IntPtr)68, IntPtr.Zero);
			}
		}
	}

	/// <summary>
	/// IsLicenseValid runs outside the try, so only failures in building or writing the trace line
	/// are swallowed.
	/// </summary>
	private void TraceState()
	{
		bool isValid = TrialLicenseProvider.IsLicenseValid(DefaultTag);

		try
		{
			System.Diagnostics.Trace.WriteLine(StringTable.ReadPackedString(5719) + isValid.ToString());
		}
		catch 
		{}
	}
	/// <summary>
	/// Helper function that raises the initialize event
	/// </summary>
	internal LogicNP.FolderViewControl.PIDL GetInitialPidl()
	{
		// Fresh arguments are built on each call and resolved against desktopFolder even with no
		// handler attached; the result may be null.
		LogicNP.FolderViewControl.InitializeEventArgs e = new LogicNP.FolderViewControl.InitializeEventArgs();

		if (initializeHandler != null)
			initializeHandler(this, e);

		return e.ResolvePidl(desktopFolder);
	}

	/// <summary>
	/// This event is raised when FolderView is initialized
	/// </summary>
	public event LogicNP.FolderViewControl.InitializeEventHandler Initialize2
	{
		// Synchronized on an instance accessor locks the control itself, so concurrent add and
		// remove calls do not lose each other's delegates.
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		add{initializeHandler += value;}
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		remove{initializeHandler -= value;}
	}
	[Description("Gets/Sets whether infotips are shown for a node when the mouse hovers over it")]
	[Category("FolderView Properties")]
	[DefaultValue(false)]
	public bool ShowInfoTips
	{
		get
		{
			return showInfoTips;
		}
		set
		{
			if (showInfoTips != value)
			{
				showInfoTips = value;

				if (IsHandleCreated)
				{
					// Turning tips on passes (0, 2048) and turning them off passes (2048, 0).
					// Without a handle only the field changes, and OnHandleCreated adds 2048
					// later.
					int res = UpdateWindowStyle(value?0:2048, value?2048:0, 0);
				}
			}	
		}
	}
	/// <summary>
	/// Gets/Sets the full path of the root of the FolderView
	/// </summary>
	[Browsable(false)]
	[Description("Gets/Sets the full path of the root of the FolderView")]
	[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
	public unsafe string RootPath
	{
		get 
		{
			// 600 bytes hold 300 UTF-16 characters, enough for a 260-character MAX_PATH path plus
			// its terminator.
			byte *r = stackalloc byte [600];
			if (rootPidl == System.IntPtr.Zero)
			{
				PidlHelper.SendPidlToWindow((IntPtr)r, Handle);
			}
			else
			{
				// Puts a null character first, so PtrToStringAuto stops at once if neither lookup
				// writes the buffer.
				NativeMethods.FillMemory((IntPtr)r, 2, 0);

				// SHGetPathFromIDList fails for items with no file-system path; the parsing
				// display name then goes into the same buffer.
				if (NativeMethods.SHGetPathFromIDList(rootPidl, (IntPtr)r) == 0)
				{
					bool b = PidlHelper.TryGetDisplayName(desktopFolder, rootPidl, LogicNP.FolderViewControl.DisplayNameFlags.ForParsing, (IntPtr)r, shellAllocator);
				}
			}

			return Marshal.PtrToStringAuto((IntPtr)r);
		}
		set 
		{
			// Reading Handle creates the window if it does not exist yet.
			IntPtr hWnd = Handle;
			// The owner window is passed only when showDialogs is set; a zero parse result leaves
			// the root unchanged.
			IntPtr res = PidlHelper.ParseDisplayName(showDialogs?Handle:IntPtr.Zero, desktopFolder, value);
			if (res != IntPtr.Zero)
				SetRootPidl(res, true);
		}
	}

	/// <summary>
	/// Gets/Sets the fully qualified Item Identifier List(PIDL) of the root node of FolderView
	/// </summary>
	[Browsable(false)]
	[Description("Gets/Sets the fully qualified Item Identifier List(PIDL) of the root node of FolderView")]
	[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
	public LogicNP.FolderViewControl.PIDL RootPidl
	{
		get 
		{
			return new LogicNP.FolderViewControl.PIDL(rootPidl);
		}
		set 
		{
			// A null value throws. A zero lpi goes to ClearRootPidl, which attaches desktopFolder
			// to a fresh root item.
			if (value == null)
				throw new ArgumentNullException();

			IntPtr hWnd = Handle;

			if (value.lpi != IntPtr.Zero)
			{
				IntPtr ret = IntPtr.Zero;				
				// The root becomes what CombineItemIdLists returns, not value.lpi itself.
				IntPtr res = PidlHelper.CombineItemIdLists(value.lpi, IntPtr.Zero, ref ret);
				SetRootPidl(res, true);
			}
			else
				ClearRootPidl();
		}
	}

	/// <summary>
	/// Shell special folders
	/// </summary>
	public void SelectSpecialFolder(LogicNP.FolderViewControl.SpecialFolders folder)
	{
		if ((int)folder == 0)
		{
			int res = SetRootPidl(IntPtr.Zero, true);
			return;
		}

		IntPtr res1 = IntPtr.Zero;
		// A nonzero HRESULT or a zero PIDL leaves the root unchanged.
		if (NativeMethods.SHGetSpecialFolderLocation(Handle, (int)folder, ref res1) != 0)
			return;
		
		if (res1 != System.IntPtr.Zero)
		{
			int res = SetRootPidl(res1, true);
		}
	}

	/// <summary>
	/// A non-empty name is compared with each child's text. An empty name instead compares each
	/// child's relative PIDL with pidl through the folder interface. A match is selected with 9u,
	/// and the loop breaks with pAlloc nonzero.
	/// </summary>
	private unsafe bool FindChildNode(string name, IntPtr pidl)
	{
		IntPtr pAlloc = GetContextItem();
		ShellItemData *fd = (ShellItemData *)(void *)(IntPtr) GetItemData(pAlloc);

		IFolderCore fi = null;
		bool hasName = name != string.Empty;

		// fi is set and read only in PIDL mode. It is desktopFolder when AbsolutePidl is zero and
		// is bound otherwise; a negative HRESULT returns false.
		if (!hasName)
			if ((*fd).AbsolutePidl == IntPtr.Zero)
				fi = desktopFolder;
			else if (NativeMethods.IsNegative(PidlHelper.BindToFolder(desktopFolder, (*fd).AbsolutePidl, IntPtr.Zero, ref NativeMethods.GuidIShellView, out fi)))
				return false;
			
		// The same GetNextItem call with code 2 that ClearRootPidl makes on a new root, issued
		// before the children are read.
		IntPtr resFirst = GetNextItem(pAlloc, 2);

		pAlloc = GetFirstChild(pAlloc);
		while(pAlloc != IntPtr.Zero)
		{
			string thisName;
			if (hasName)
			{
				thisName = GetItemText(pAlloc);

				if (name == thisName)
				{
					bool res = SelectTreeItem(pAlloc, 9u);
					break;
				}
			}
			else
			{
				fd = (ShellItemData *)(void *)(IntPtr) GetItemData(pAlloc);

				// Placeholder children are stepped over without a comparison.
				if (IsPlaceholderItem(fd))
				{
					pAlloc = GetNextTreeItem(pAlloc, 1u);
					continue;
				}

				// compare each PIDL
				if (fi.SetNameMode(0, (*fd).RelativePidl, pidl) == 0)
				{
					bool res = SelectTreeItem(pAlloc, 9u);
					break;
				}
			}

			pAlloc = GetNextTreeItem(pAlloc, 1u);
		}
		// True only after a break; running past the last sibling leaves zero.
		return pAlloc != IntPtr.Zero;
	}
	/// <summary>
	/// Root node
	/// </summary>
	public LogicNP.FolderViewControl.FOVTreeNode GetRootNode2()
	{
		// currentNodeHandle is a shared cursor. Call this first, then GetNextSiblingNode until it
		// returns null; it keeps returning null until this restarts the walk.
		currentNodeHandle = GetRootItem();

		if (currentNodeHandle == IntPtr.Zero)
			return null;

		return new LogicNP.FolderViewControl.FOVTreeNode(this, currentNodeHandle);
	}

	/// <summary>
	/// Next node
	/// </summary>
	public LogicNP.FolderViewControl.FOVTreeNode GetNextSiblingNode()
	{
		if (currentNodeHandle == IntPtr.Zero)
			return null;

		currentNodeHandle = GetNextNodeHandle(currentNodeHandle);

		if (currentNodeHandle == IntPtr.Zero)
			return null;

		return new LogicNP.FolderViewControl.FOVTreeNode(this, currentNodeHandle);
	}

	internal LogicNP.FolderViewControl.FOVTreeNode GetFirstMatchingNode()
	{
		// Same cursor pattern on matchNodeHandle, skipping nodes that fail IsNodeMatching. Two
		// interleaved searches on one control disturb each other.
		matchNodeHandle = GetRootItem();

		while(matchNodeHandle != IntPtr.Zero)
		{
			if(IsNodeMatching(matchNodeHandle))
				break;

			matchNodeHandle = GetNextNodeHandle(matchNodeHandle);
		}

		if (matchNodeHandle == IntPtr.Zero)
			return null;

		return new LogicNP.FolderViewControl.FOVTreeNode(this, matchNodeHandle);

	}

	internal LogicNP.FolderViewControl.FOVTreeNode GetNextMatchingNode()
	{
		if (matchNodeHandle == IntPtr.Zero)
			return null;
		
		matchNodeHandle = GetNextNodeHandle(matchNodeHandle);

		while(matchNodeHandle != IntPtr.Zero)
		{
			if(IsNodeMatching(matchNodeHandle))
				break;

			matchNodeHandle = GetNextNodeHandle(matchNodeHandle);
		}

		if (matchNodeHandle == IntPtr.Zero)
			return null;

		return new LogicNP.FolderViewControl.FOVTreeNode(this, matchNodeHandle);
	}

	[Browsable(false)]
	public System.Collections.IEnumerable TopLevelNodes
	{
		get { return new FirstLevelEnumerator(this);}
	}

	[Browsable(false)]
	public System.Collections.IEnumerable AllNodes
	{
		get { return new SelectedNodeEnumerator(this);}
	}

	[Browsable(false)]
	public LogicNP.FolderViewControl.StringResourceManager StringResources 
	{
		get {return stringResources;}
	}

	/// <summary>
	/// Helper function to suspend drawing
	/// </summary>
	internal void SetRedraw(int redraw)
	{
		if (IsHandleCreated)
		{
			IntPtr resLoad = NativeMethods.SendMessage(Handle, 11, (IntPtr)redraw, IntPtr.Zero); // WM_SETREDRAW
		}
	}
	/// <summary>
	/// Sends 4353 with the fixed MinusSixtyFiveK, where SetSelectedItem sends the same message with
	/// a caller-supplied item.
	/// </summary>
	internal IntPtr GetSelectedItem()
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, 4353, IntPtr.Zero, NativeMethods.MinusSixtyFiveK);

		return IntPtr.Zero;
	}
	internal IntPtr SetSelectedItem(IntPtr item)
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, 4353, IntPtr.Zero, item);

		return IntPtr.Zero;
	}

	/// <summary>
	/// A zero reply cannot be told apart from a missing window.
	/// </summary>
	internal IntPtr GetNextItem(IntPtr item, int code)
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, 4354, (IntPtr)code, item);

		return IntPtr.Zero;
	}

	/// <summary>
	/// Helper function to get root HTREEITEM
	/// </summary>
	internal IntPtr GetRootItem()
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, 4362, (IntPtr)0, IntPtr.Zero);

		return IntPtr.Zero;
	}

	/// <summary>
	/// Helper function to move around items.
	/// </summary>
	internal IntPtr GetChildItem( IntPtr item)
	{

		// Equivalent to GetRelativeItem(item, 9); GetNextVisibleItem uses code 8.
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, 4363, (IntPtr)9, item);

		return IntPtr.Zero;
	}

	internal IntPtr GetSiblingItem(IntPtr item)
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, NativeMethods.MetricsIndexM, IntPtr.Zero, item);

		return IntPtr.Zero;
	}
	/// <summary>
	/// Helper function to move around items.
	/// </summary>
	internal IntPtr GetRelativeItem( IntPtr item, int code)
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, 4363, (IntPtr)code, item);

		return IntPtr.Zero;
	}

	internal IntPtr GetNextVisibleItem
	(IntPtr item)
	{ return GetRelativeItem (item, 8);}


	internal int ClearRootPidl()
	{
		// Returns 1 without freeing or clearing rootPidl.
		if (!IsHandleCreated)
			return 1;

		if ((System.IntPtr)rootPidl != NativeMethods.ZeroPointer)
			shellAllocator.Free(rootPidl);

		rootPidl = NativeMethods.ZeroPointer;

		// no redraw
		SetRedraw(0);

		IntPtr imageList = GetSelectedItem();

		// The new root becomes both pidlHandle and lastExpandedNode. afterSelectHandler2 is raised
		// while redraw is still off, and every path returns 1.
		IntPtr root = InsertRootItem();
		pidlHandle = lastExpandedNode =  root;

		AttachFolderData(desktopFolder, NativeMethods.ZeroPointer, root);

		GetNextItem(root, 2);

		IntPtr toRedraw = GetChildItem(root);

		if (afterSelectHandler2!= null)
			afterSelectHandler2(this, System.EventArgs.Empty);

		// back to redraw
		SetRedraw(1);
		
		return 1;
	}

	internal IntPtr SendTreeItemRequest(ref TreeViewItem item)
	{

		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, NativeMethods.MetricsIndexB, IntPtr.Zero, ref item);

		return IntPtr.Zero;
	}

	internal IntPtr GetItemStruct
	(ref ItemRecord record)
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, 4369, IntPtr.Zero, ref record);

		return IntPtr.Zero;

	}

	/// <summary>
	/// Without a handle the record is untouched, so state becomes 0.
	/// </summary>
	internal IntPtr GetItemState
	(BlockDescriptor spec, ref uint state)
	{
		ItemRecord item;
		item = new ItemRecord();
		item.Spec = spec;

		IntPtr res = GetItemStruct(ref item);
		state = (uint)item.Kind;
		return res;
	}

	/// <summary>
	/// Helper function to get item (folder/file) information
	/// </summary>
	internal IntPtr SendTreeNodeRequest(ref TreeViewItem item)
	{
		if (IsHandleCreated)
			return NativeMethods.SendMessage(Handle, NativeMethods.MetricsIndexC, IntPtr.Zero, ref item);

		return IntPtr.Zero;
	}

	/// <summary>
	/// Mask 64 asks for the child count. A missing handle leaves ChildCount at 0, so the result is
	/// false.
	/// </summary>
	bool HasChildren(IntPtr item)
	{
		// queried for child nodes
		TreeViewItem tvi;
		tvi = new TreeViewItem();
			tvi.ItemHandle = item;
		tvi.Mask = 64;
		SendTreeNodeRequest(ref tvi);

		return (tvi.ChildCount != 0);
	}
}
}
