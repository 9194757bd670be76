/*
 * Fills and keeps in step a native Win32 list-view of shell items for the current folder, using
 * list-view and header messages and the shell's IShellFolder interfaces. Shell items are added
 * through AddItem or AddItemThumbView with an LVITEMDATA block in lParam that holds the item's ID
 * list. Custom items carry a block created with no ID list and are skipped or matched by text
 * wherever IS_CUSTOM is checked. Shell change notices reach UpdateDir, UpdateAndAdd and
 * UpdateAndDelete, which compare the notice's ID list against currentfolder and currentlevel
 * before changing the list. Column settings go through the header control and widths are
 * remembered by caption in colWidthMap. Background context-menu handlers are created, queried into
 * a menu and held in backMenuExtensions until CleanupExtensionItems releases them.
 */
using LogicNP.FileViewControl.Design;
using LogicNP.FileViewControl.Properties;
using Microsoft.Win32;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// <c>FileView</c> provides Windows-Explorer like folder/file browsing in your own form!
	/// </summary>
	internal partial class FileView : System.Windows.Forms.Control
	{
		#region Custom Code

		/// <summary>
		/// Select all, none, or reverse selections.
		/// </summary>
		/// <param name="SelectType">
		/// <c>1</c>, Select all files.
		/// <c>2</c>, Deselect all files.
		/// Any other value, Reverse Selection.
		/// </param>
		private void SelectItemsInt(int SelectType) {
			// Walks every item by index. The mode is compared as an int against SelectItemsType,
			// so any value other than All or None falls through to inverting the selection.
			int i, cnt = GetItemCount();

			if (SelectType==(int)SelectItemsType.All) {
				for (i=0; i<cnt; i++) {
					// The state mask limits the change to the selected bit, so focus and other
					// state bits are left untouched.
					SetItemState(i, Win32.LVIS_SELECTED, Win32.LVIS_SELECTED);
				}
			}
			else if (SelectType==(int)SelectItemsType.None) {
				for (i=0; i<cnt; i++) {
					SetItemState(i, 0, Win32.LVIS_SELECTED);
				}
			}
			else {
				for (i=0; i<cnt; i++) {
					// Reads only the selected bit, then writes its opposite under the same mask,
					// so items that were selected become unselected and the reverse.
					bool b = ((GetItemState(i, Win32.LVIS_SELECTED)&
						Win32.LVIS_SELECTED)!=0);

					SetItemState(i, (b?0:Win32.LVIS_SELECTED),
						Win32.LVIS_SELECTED);
				}
			}
		}

		/// <summary>
		/// Control windows styles.
		/// </summary>
		/// <param name="nNewValue"><c>0</c>None, <c>1</c>FixedSingle,
		/// <c>2</c>Fixed3D</param>
		private void SetBorderStyle(short nNewValue) {
			// Out-of-range values are ignored and leave wndStyle unchanged. The value is stored
			// even when no handle exists yet, but the window styles are only touched when
			// IsHandleCreated.
			if (nNewValue>=(short)BorderStyle.None
				&& nNewValue<=(short)BorderStyle.Fixed3D) {
				wndStyle = nNewValue;

				// FixedSingle maps to WS_BORDER and Fixed3D to WS_EX_CLIENTEDGE. Each call removes
				// its bit unless its own style is chosen, so None clears both and switching styles
				// never leaves both set.
				if (IsHandleCreated) {
				// Change window styles.
					ModifyStyle(nNewValue!=(short)BorderStyle.FixedSingle?
						Win32.WS_BORDER : 0,
						nNewValue==(short)BorderStyle.FixedSingle?
						Win32.WS_BORDER : 0, 0);
					ModifyStyleEx(nNewValue!=(short)BorderStyle.Fixed3D?
						Win32.WS_EX_CLIENTEDGE : 0,
						nNewValue==(short)BorderStyle.Fixed3D?
						Win32.WS_EX_CLIENTEDGE : 0, 0);

					// Windows caches the frame, so SWP_FRAMECHANGED makes it recalculate the
					// non-client area with the new styles while the other flags keep position,
					// size and z-order as they are.
					Win32.SetWindowPos( hWnd, Win32.NULL, 0, 0, 0, 0,
						Win32.SWP_FRAMECHANGED | Win32.SWP_NOSIZE |
						Win32.SWP_NOMOVE | Win32.SWP_NOZORDER |
						Win32.SWP_NOACTIVATE | Win32.SWP_NOOWNERZORDER );
				}
			}
		}

		/// <summary>
		/// Little wrapper for Win32.SetWindowLong.
		/// </summary>
		/// <param name="dwRemove">Bits to turn off.</param>
		/// <param name="dwAdd">Bits to turn on.</param>
		/// <param name="nFlags">Zero for none.</param>
		/// <returns>Returns nonzero if success.</returns>
		internal int ModifyStyleEx(int dwRemove, int dwAdd, int nFlags ) {
			// With no window handle there is nothing to change, and 0 is returned.
			if (hWnd!=IntPtr.Zero) {
				int old = (int)Win32.GetWindowLongInt(hWnd, Win32.GWL_EXSTYLE);
				// Clears the removal bits first, then sets the added ones, so a bit named in both
				// ends up set. Example: old 0x300, remove 0x200, add 0x10 gives 0x110.
				int style = old&~(dwRemove) | dwAdd;
				// Returns 0 without touching the window when nothing would change, so a caller can
				// tell a real change from a no-op.
				if (old == style)
					return 0;

				Win32.SetWindowLongInt(hWnd, Win32.GWL_EXSTYLE, style);

				// A nonzero nFlags is passed to SetWindowPos along with the no-move, no-size and
				// no-reorder flags, for example SWP_FRAMECHANGED. SetBorderStyle passes 0 and
				// makes that call itself.
				if (nFlags!=0) {
					Win32.SetWindowPos( hWnd, IntPtr.Zero, 0, 0, 0, 0,
						Win32.SWP_NOSIZE|Win32.SWP_NOMOVE|Win32.SWP_NOZORDER
						|Win32.SWP_NOACTIVATE|nFlags );
				}

				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Return the display name of the current folder.
		/// </summary>
		/// <returns>Display path name.</returns>
		private string GetCurrentFolderDisplayName() {
			unsafe {
				// One 1000-byte stack buffer receives the name from whichever branch runs, and is
				// then read back as a platform string.
				byte *lpName = stackalloc byte[1000];
				// A zero currentfolder is handled as the desktop. Otherwise Helper.ExtractFolder
				// fills pidlFolder, and its result is the folder GetName queries for the name as
				// shown inside its parent.
				if (currentfolder!=IntPtr.Zero) {
					IntPtr pidlFolder = IntPtr.Zero;

					Helper.GetName( Helper.ExtractFolder(
						ref pidlFolder, currentfolder), pidlFolder,
						DisplayNameFlags.InFolder, (IntPtr)lpName,
						lpMalloc);
				}
				else {
					Helper.GetDesktopDisplayName( (IntPtr)lpName );
				}
				return Marshal.PtrToStringAuto( (IntPtr)lpName );
			}
		}

		/// <summary>
		/// Header image styles.
		/// </summary>
		/// <param name="nNewValue">
		/// Header image position relative to header's text.
		/// <c>0</c>, <c>1</c>, <c>2</c>, <c>3</c>, <c>4</c>.
		/// </param>
		private void SetHeaderSortArrowImageStyle(int nNewValue) {
			// Just needs to save off the new value
			if (nNewValue>=(int)HeaderSortArrowStyles.None
				&& nNewValue<=(int)HeaderSortArrowStyles.RightToSortAlignment) {
				// Only a real change is stored. The header image is redrawn only in report view
				// with a live window, since the header is only shown in report view.
				if (m_hsb!=nNewValue) {
					m_hsb = nNewValue;
					// If the current style isn't report or there is no window,
					// we don't want to do anything
					if (m_style!=(int)ViewStyles.Report
						|| hWnd == IntPtr.Zero)
						return;

					// Show the new header image
					UpdateHeaderImage();
				}
			}
		}

		/// <summary>
		/// Only records the column definition; it reaches the header when AddColumns rebuilds the
		/// columns. Its index starts at -1, duplicate names are not checked, and 0 is always
		/// returned.
		/// </summary>
		private int AddCustomColumnInt(string Name, int Justification,
			int Width) {
			CustomColInfo ci = new CustomColInfo();
			ci.cx	 = Width;
			ci.fmt	 = Justification;
			ci.name = Name;

			ci.index = -1;

			customColumns.Add(ci);

			return 0;
		}

		private int DeleteCustomColumnInt(string Name) {
			// An empty name removes every custom column. Otherwise only the first column whose
			// name matches exactly is removed, and a name that is not found is ignored. This
			// method does not touch the header itself.
			if (Name == string.Empty) {
				customColumns.Clear();

				return 0;
			}
			else {
				for (int i = 0; i<customColumns.Count; i++ ) {
					if ((customColumns[i] as CustomColInfo).name==Name) {
						customColumns.RemoveAt(i);
						break;
					}
				}
			}
			return 0;
		}

		private int AddCustomContextMenuItemInt( string Text, int State ) {
			// Text and state are kept in two parallel lists that must stay the same length. The
			// returned id is currCmd before the increment, so successive calls hand out
			// consecutive ids.
			customMenuItems.Add( Text );
			customMenuItemStates.Add( State );
			return currCmd ++;
		}

		private int AddCustomItemInt( string DisplayName, int IconIndex ) {
			unsafe {
				// The data block is created with no ID list, unlike shell items, which pass theirs
				// to LVITEMDATA.Create.
				LVITEMDATA *lvid =
					(LVITEMDATA *)LVITEMDATA.Create(
						IntPtr.Zero);

				LVITEMEX lvItem = new LVITEMEX();

				lvItem.cchTextMax = 260;
				lvItem.state = 0;

				// IconIndex -1 picks the system blank-document icon and -2 leaves the icon to the
				// list's image callback. Any other value is used directly as an image index.
				if ( IconIndex == -1 )
				{
					// Use document icon as standard icon.
					IconIndex = utilities.GetStandardSystemIconIndex(
						StandardSystemIcon.BlankDocument );
				}
				else if ( IconIndex == -2 )
				{
					// Icon is supplied on demand.
					IconIndex = I_IMAGECALLBACK;
				}

				lvItem.iImage = IconIndex;
				// Using the current count as the index appends the item at the end of the list.
				lvItem.iItem = GetItemCount();
				lvItem.iSubItem = 0;
				lvItem.lParam = (IntPtr)lvid;

				// The text is copied to unmanaged memory only for the insert and freed right
				// after, because the list view keeps its own copy of item text.
				IntPtr pszText = Marshal.StringToCoTaskMemAuto( DisplayName );

				lvItem.pszText = pszText;

				lvItem.mask = Win32.LVIF_STATE | Win32.LVIF_TEXT
					| Win32.LVIF_PARAM | Win32.LVIF_IMAGE;

				// Group ID and group view
				if (isGroupViewEnabled)
				{
					lvItem.mask |= Win32.LVIF_GROUPID;
					// In group view the custom item is placed in the group returned by
					// InsertCustomItemGroup.
					lvItem.iGroupId = InsertCustomItemGroup();
				}

				// When m_scb is set the item gets state image 1, and the state mask makes the list
				// view apply it.
				if(m_scb)
				{
					lvItem.state |= Win32.INDEXTOSTATEIMAGEMASK( 1 );
					lvItem.stateMask |= Win32.LVIS_STATEIMAGEMASK;
				}

				// The shared cnt field receives the new item's index, which is also returned. The
				// list view gives -1 when the insert fails.
				cnt = InsertItem(ref lvItem);

				Marshal.FreeCoTaskMem(pszText);

				return cnt;
			}
		}

		private int FirstSelectedItemInt() {
			// Starts a walk over the selected items and keeps the cursor in the shared pos field.
			// NextSelectedItemInt continues from that cursor, so the two must be called in this
			// order. A zero position means nothing is selected and gives -1.
			pos = GetFirstSelectedItemPosition();
			if (pos==0) return -1;
			return GetNextSelectedItem( ref pos );
		}

		private int NextSelectedItemInt() {
			// Returns -1 once the cursor has reached zero, that is, after the last selected item.
			if (pos == 0) return -1;
			return GetNextSelectedItem( ref pos );
		}


		/// <summary>
		/// Get list position of the corresponding item.
		/// </summary>
		/// <param name="DisplayName">Item's display name.</param>
		/// <returns>
		/// List position, -1 if not found.
		/// </returns>
		private int GetItemFromNameInt(string DisplayName) {
			// Linear search. Custom items are compared by their displayed text and shell items by
			// the in-folder display name fetched from currentlpsf. The first exact, case-sensitive
			// match wins.
			unsafe {
				int i = 0;
				int cnt = GetItemCount();
				LVITEMDATA *lvid;

				byte *lpName = stackalloc byte[1000];

				// The search string is copied once to unmanaged memory so lstrcmp can compare it
				// with the name buffer. It is freed after the loop.
				IntPtr parsename = Marshal.StringToCoTaskMemAuto(DisplayName);
				bool found = false;
				for (i = 0; i<cnt; i++ ) {

					lvid = (LVITEMDATA *)GetItemData(i);
					if (IS_CUSTOM(lvid)) {
						// The 300-character limit keeps even two-byte text within the 1000-byte
						// buffer.
						GetItemText(
							i, 0, (IntPtr)lpName, 300 );
						found = Win32.lstrcmp( (IntPtr)lpName,
							parsename ) == 0;
					}
					else {
						Helper.GetName( currentlpsf, ((*lvid).lpi),
							DisplayNameFlags.InFolder, (IntPtr)lpName,
							lpMalloc );
						found = Win32.lstrcmp( parsename,
							(IntPtr)lpName )==0;
					}

					if (found ) {
						break;
					}
				}
				Marshal.FreeCoTaskMem(parsename);

				// The loop leaves i equal to cnt only when no item matched, which includes an
				// empty list, and then -1 is returned.
				if ( i != cnt ) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Get list position of the corresponding item with case insensitive search.
		/// </summary>
		/// <param name="DisplayName">Item's display name.</param>
		/// <returns>List position, -1 if not found.</returns>
		private int GetItemFromNameIntCaseInsensitive( string DisplayName )
		{
			// Same search as GetItemFromNameInt, but lstrcmpi ignores case. When two items differ
			// only in case, the one with the lower index is returned.
			unsafe {
				int i = 0;
				int cnt = GetItemCount();
				LVITEMDATA *lvid;

				byte *lpName = stackalloc byte[1000];

				IntPtr parsename = Marshal.StringToCoTaskMemAuto( DisplayName );
				bool found = false;
				for (i = 0; i<cnt; i++ ) {

					lvid = (LVITEMDATA *)GetItemData(i);
					if (IS_CUSTOM(lvid)) {
						GetItemText(
							i, 0, (IntPtr)lpName, 300 );
						found = Win32.lstrcmpi( (IntPtr)lpName,
							parsename ) == 0;
					}
					else {
						Helper.GetName( currentlpsf, ((*lvid).lpi),
							DisplayNameFlags.InFolder, (IntPtr)lpName,
							lpMalloc );
						found = Win32.lstrcmpi( parsename,
							(IntPtr)lpName )==0;
					}

					if (found ) {
						break;
					}
				}
				Marshal.FreeCoTaskMem(parsename);

				if ( i != cnt ) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Get list position of the corresponding item.
		/// </summary>
		/// <param name="DisplayName">Item's display name.</param>
		/// <returns>
		/// List position, -1 if not found.
		/// </returns>
		private int GetItemFromNameInt(string DisplayName,
			DisplayNameFlags flags, bool ignoreCase) {
			// Covers both searches above. For shell items, flags choose which form of the name is
			// compared, such as a parsing name instead of the in-folder name. ignoreCase picks
			// lstrcmpi or lstrcmp. Custom items are always matched on their displayed text,
			// whatever the flags.
			unsafe {
				int i = 0;
				int cnt = GetItemCount();
				LVITEMDATA *lvid;

				byte *lpName = stackalloc byte[1000];

				IntPtr parsename = Marshal.StringToCoTaskMemAuto(DisplayName);
				bool found = false;
				for (i = 0; i<cnt; i++ ) {

					lvid = (LVITEMDATA *)GetItemData(i);
					if (IS_CUSTOM(lvid)) {
						GetItemText( i, 0, (IntPtr)lpName, 300 );
						found = ignoreCase?
							Win32.lstrcmpi( (IntPtr)lpName, parsename ) == 0:
							Win32.lstrcmp( (IntPtr)lpName, parsename ) == 0;
					}
					else {
						Helper.GetName( currentlpsf, ((*lvid).lpi), flags,
							(IntPtr)lpName, lpMalloc );
						found = ignoreCase?
							Win32.lstrcmpi( parsename, (IntPtr)lpName )==0 :
							Win32.lstrcmp( parsename, (IntPtr)lpName )==0;
					}

					if (found ) {
						break;
					}
				}
				Marshal.FreeCoTaskMem(parsename);

				if ( i != cnt ) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Creates the directory on disk, adds it to the list in the current view style, re-sorts,
		/// then notifies the shell. No item is added when CreateDirectory fails, for example
		/// because the name already exists.
		/// </summary>
		private bool CreateNewFolderFromNameInt( string FolderName ) {
			// Make sure the current path exists.
			string path = GetCurrentPath();

			// An empty result from GetCurrentPath stops the call with false before anything is
			// created.
			if (path == string.Empty)
				return false;

			// Create the new folder under the current directory regardless of its shell
			// folder status.
			string folderPath = Path.Combine( path, FolderName );

			if (Win32.CreateDirectory(folderPath, Win32.NULL) == 0) {
				// No success.
				return false;
			}

			// Successful. Add the new item.
			// The call to CreateFromPath does not need GetFolder because it does not
			// extract any lists from inside the folder. It finds the parent shell folder
			// IShellFolder, and binds the folder with the parent to return in lpi.
			IntPtr pNewEntry = IntPtr.Zero;
			IntPtr pidlFolder = IntPtr.Zero;
			IntPtr pidlItem = IntPtr.Zero;

			// We need to know about the folder and its content.
			pNewEntry = Helper.CreateFromPath(
				m_suid ? hWnd : IntPtr.Zero, desktop, folderPath);
			// The full ID list is split into a parent part, which is freed at once, and the item
			// part. Only a copy of the item part is added, because list items hold ID lists that
			// are relative to currentlpsf.
			Helper.SplitItemID( ref pidlFolder, ref pidlItem,
				pNewEntry, lpMalloc);

			if (pidlFolder!=IntPtr.Zero)
				lpMalloc.Free( pidlFolder );

			// Add the item according to the view style.
			if (m_style==(int)ViewStyles.Report)
				AddItem( Helper.CopyITEMID(lpMalloc, pidlItem), true );
			else if (m_style == (int)ViewStyles.Thumbnail)				
				AddItemThumbView( Helper.CopyITEMID(lpMalloc, pidlItem) );
			else
				AddItem( Helper.CopyITEMID(lpMalloc, pidlItem) );

			// The add methods own the copy they are given, and AddItem frees it itself if it
			// rejects the item. Only the ID list from CreateFromPath is freed here.
			lpMalloc.Free( pNewEntry );

			// Bubble the new item up.
			Sort(autoSort);

			// Tell the shell to update the view.
			Win32.SHChangeNotify(Win32.SHCNE_MKDIR, (Win32.IsUnicode? 
				Win32.SHCNF_PATHW : Win32.SHCNF_PATHA), folderPath,
				Win32.NULL);

			return true;
		}

		/// <summary>
		/// Works like CreateNewFolderFromNameInt, but takes a unique name built from the localized
		/// new-folder string. It does not sort, so the new item stays last, which is what lets
		/// EditLabel target GetItemCount()-1.
		/// </summary>
		private bool CreateNewFolderInt( bool EditNow ) {
			// Make sure the current path exists.
			string path = GetCurrentPath();

			if (path == string.Empty)
				return false;

			// Get a unique folder name.
			string newFolderName = CreateUniqueFolderName(path,
				sr[StringResourceManager.STR_NEWFOLDER]);

			// Create the new folder under the current directory regardless of its shell
			// folder status.
			string folderPath = Path.Combine( path, newFolderName );

			if (Win32.CreateDirectory(folderPath, Win32.NULL) == 0) {
				// No success.
				return false;
			}

			// Successful. Add the new item.
			// The call to CreateFromPath does not need GetFolder because it does not
			// extract any lists from inside the folder. It finds the parent shell folder
			// IShellFolder, and binds the folder with the parent to return in lpi.
			IntPtr pNewEntry = IntPtr.Zero;
			IntPtr pidlFolder = IntPtr.Zero;
			IntPtr pidlItem = IntPtr.Zero;

			// We need to know about the folder and its content.
			pNewEntry = Helper.CreateFromPath(m_suid ? hWnd : IntPtr.Zero,
				desktop, folderPath);
			Helper.SplitItemID(ref pidlFolder, ref pidlItem,
				pNewEntry, lpMalloc );

			if (pidlFolder!=IntPtr.Zero)
				lpMalloc.Free( pidlFolder );

			// Add the item according to the view style.
			if (m_style==(int)ViewStyles.Report)
				AddItem( Helper.CopyITEMID(lpMalloc, pidlItem), true );
			else if (m_style == (int)ViewStyles.Thumbnail)
				AddItemThumbView( Helper.CopyITEMID(lpMalloc, pidlItem) );
			else
				AddItem( Helper.CopyITEMID(lpMalloc, pidlItem) );

			lpMalloc.Free( pNewEntry );

			// Tell the shell to update the view.
			Win32.SHChangeNotify(Win32.SHCNE_MKDIR,
				(Win32.IsUnicode? Win32.SHCNF_PATHW : Win32.SHCNF_PATHA),
				folderPath, Win32.NULL);

			// If we need to edit the name now, then put the focus to the window,
			// and edit the label.
			if (EditNow && m_sf) {
				// Label editing happens only when m_sf is set. Focus is moved to the list first,
				// and the last index is used because the item was appended and no sort followed.
				Win32.SetFocus(hWnd);
				EditLabel(GetItemCount()-1);
			}
			return true;
		}

		private void SetColumnNameInt(string ColumnName, int ColumnIndex,
			string lpszNewValue) {
			// Every column accessor here works only in report view with a header. Each one
			// resolves the column by name or index through ColumnIndexFromIndexAndName and returns
			// quietly when that gives -1.
			if (m_style!=(int)ViewStyles.Report)
				return;

			IntPtr hHeader = GetHeaderCtrl();
			if (hHeader == IntPtr.Zero)
				return;
			ColumnIndex = ColumnIndexFromIndexAndName( hHeader, ColumnName, ColumnIndex );
			if (ColumnIndex == -1)
				return;
			// Only HDI_TEXT is set, so the header takes the new caption and leaves width and
			// format alone. The unmanaged copy is freed once SetItem returns.
			HDITEM hdi = new HDITEM();
			hdi.mask = Win32.HDI_TEXT;
			IntPtr pszText = Marshal.StringToCoTaskMemAuto( lpszNewValue );
			hdi.pszText = pszText;

			SetItem( hHeader, ColumnIndex, ref hdi );

			Marshal.FreeCoTaskMem(pszText);
		}

		private string GetColumnNameInt(string ColumnName,
			int ColumnIndex ) {

			// Like the setters, this getter resolves the column by name or index and checks the
			// index against the header's item count. An out-of-range index or any view other than
			// report gives an empty string.
			string retval = string.Empty;
			if (m_style!=(int)ViewStyles.Report)
				return retval;

			IntPtr hHeader = GetHeaderCtrl();
			if (hHeader == IntPtr.Zero)
				return retval;

			int itemCount = GetItemCount(hHeader);
			ColumnIndex = ColumnIndexFromIndexAndName( hHeader, ColumnName, ColumnIndex );
			if (ColumnIndex<0 || ColumnIndex>=itemCount)
				return retval;

			unsafe {
				byte *name = stackalloc byte[1000];
				HDITEM hdi = new HDITEM();
				hdi.mask = Win32.HDI_TEXT;
				hdi.pszText = (IntPtr)name;
				// 260 characters fit in the 1000-byte buffer even when each character takes two
				// bytes.
				hdi.cchTextMax = 260;

				GetItem( hHeader, ColumnIndex, ref hdi);
	
				retval = Marshal.PtrToStringAuto( (IntPtr)name );
			}
			return retval;
		}

		private void SetColumnTextJustificationInt(string ColumnName,
			int ColumnIndex, int nNewValue) {
			// Only 0, 1 or 2 are accepted. These are the HDF_LEFT, HDF_RIGHT and HDF_CENTER values
			// held in the low two format bits.
			if (nNewValue<0
				|| nNewValue>2)
				return;

			if (m_style!=(int)ViewStyles.Report)
				return;

			IntPtr hHeader = GetHeaderCtrl();
			if (hHeader == IntPtr.Zero)
				return;
			ColumnIndex = ColumnIndexFromIndexAndName( hHeader, ColumnName, ColumnIndex );
			if (ColumnIndex == -1)
				return;
				
			HDITEM hdi = new HDITEM();
			hdi.mask = Win32.HDI_FORMAT;

			// The current format is read first so that the bits for sort arrows, images and the
			// rest survive when only the alignment is replaced. Example: fmt 0x4001 with value 2
			// becomes 0x4002.
			GetItem( hHeader, ColumnIndex, ref hdi );

			hdi.fmt &= ~3;  //Reset all alignment bits
			hdi.fmt |= nNewValue;	// Set the alignment
			
			SetItem( hHeader, ColumnIndex, ref hdi );
			Invalidate();
		}

		private int GetColumnTextJustificationInt(string ColumnName,
			int ColumnIndex) {
			// Unlike the other column accessors, this one does not require report view. It returns
			// -1 when there is no header or no such column.
			IntPtr hHeader = GetHeaderCtrl();
			if (hHeader == IntPtr.Zero)
				return -1;
			ColumnIndex = ColumnIndexFromIndexAndName( hHeader, ColumnName, ColumnIndex );
			if (ColumnIndex == -1)
				return -1;
				
			HDITEM hdi = new HDITEM();
			hdi.mask = Win32.HDI_FORMAT;

			GetItem( hHeader, ColumnIndex, ref hdi );

			return hdi.fmt & 3;  // mask out the other format bits
		}

		private void SetColumnWidthInt(string ColumnName, int ColumnIndex,
			int nNewValue ) {
			if (m_style!=(int)ViewStyles.Report)
				return;

			IntPtr hHeader = GetHeaderCtrl();
			if (hHeader == IntPtr.Zero)
				return;
			ColumnIndex = ColumnIndexFromIndexAndName( hHeader, ColumnName, ColumnIndex );
			if (ColumnIndex == -1)
				return;
				
			// OnColumnResize then stores the new width under the column's caption in colWidthMap,
			// so GetSavedColumnWidth returns it when the columns are rebuilt.
			SetColumnWidth(ColumnIndex, nNewValue);
			OnColumnResize( ColumnIndex, nNewValue );
		}

		private int GetColumnWidthInt(string ColumnName, int ColumnIndex ) {
			if (m_style!=(int)ViewStyles.Report)
				return -1;
	
			IntPtr hHeader = GetHeaderCtrl();
			if (hHeader == IntPtr.Zero)
				return -1;
			ColumnIndex = ColumnIndexFromIndexAndName( hHeader, ColumnName, ColumnIndex );
			if (ColumnIndex == -1)
				return -1;

			// HDI_WIDTH asks the header for the column width in pixels, returned in cxy.
			HDITEM hdi = new HDITEM();
			hdi.mask = Win32.HDI_WIDTH;
			
			GetItem( hHeader, ColumnIndex, ref hdi );

			return hdi.cxy;
		}
		
		private void UpdateAndDelete( IntPtr lpi ) {
			// Change notices carry fully qualified ID lists, and only one exactly one level deeper
			// than the current folder can name a direct child, so all others are ignored. Example:
			// with currentlevel 2, only a three-part ID list is considered.
			if ( Helper.GetItemIDCount( lpi ) != currentlevel + 1 )
				return;
				
			IntPtr lpfirst = IntPtr.Zero;
			IntPtr lpnext = IntPtr.Zero;
			Helper.SplitItemID( ref lpfirst, ref lpnext, lpi, lpMalloc );

			// The parent part is compared by pointer and also through the desktop's CompareIDs,
			// since the same folder can arrive as a different ID list. A zero result means the two
			// are equal.
			if ( lpfirst == currentfolder ||
				desktop.CompareIDs(0, lpfirst, currentfolder) == 0 ) {
				// lpfirst is freed on both branches once the comparison is done.
				if ( lpfirst != IntPtr.Zero )
					lpMalloc.Free( lpfirst );

				int i;
				int cnt = GetItemCount();
				unsafe {
					LVITEMDATA * lvid;
					// Custom items have no ID list and are skipped. The first shell item whose ID
					// equals lpnext is removed, and nothing happens when none matches.
					for (i = 0; i<cnt; i++ ) {
						lvid = (LVITEMDATA *)GetItemData(i);

						if (IS_CUSTOM(lvid)) {
							continue;
						}

						if ( currentlpsf.CompareIDs(0, lpnext, ((*lvid).lpi) ) == 0 )
							break;
					}
				}

				if ( i != cnt )
					// Got it.
					DeleteItem( i );
            }
			else {
				// Not for us.
				if ( lpfirst != IntPtr.Zero )
					lpMalloc.Free( lpfirst );
			}
		}

		private void UpdateAndAdd( IntPtr lpi ) {
			// Uses the same depth and parent checks as UpdateAndDelete before anything is added.
			if ( Helper.GetItemIDCount( lpi ) != currentlevel + 1 )
				return;
				
			IntPtr lpfirst = IntPtr.Zero;
			IntPtr lpnext = IntPtr.Zero;
			Helper.SplitItemID( ref lpfirst, ref lpnext, lpi, lpMalloc );

			if ( lpfirst == currentfolder ||
				desktop.CompareIDs(0, lpfirst, currentfolder) == 0 ) {

				if ( lpfirst != IntPtr.Zero )
					lpMalloc.Free( lpfirst );

				unsafe {
					int i;
					byte *lsz = stackalloc byte[1000];
					int cnt;
					LVITEMDATA * lvid;

					// Ignore this change if we are not showing folders,
					// and the add is for a folder.
					if (!m_sf) {
						// When m_sf is false, folders are dropped here before any list work. Only
						// Folder, FileSys and Stream are requested, since IsFolder needs nothing
						// else.
						ItemAttributes Ulatt =
							ItemAttributes.Folder
							| ItemAttributes.FileSys
							| ItemAttributes.Stream;
						currentlpsf.GetAttributesOf(
							1, (IntPtr)(&lpnext), ref Ulatt );

						if ( IsFolder( Ulatt ) ) {
							return;
						}
					}

					cnt = GetItemCount();
					// Make sure that the item is unique.
					for (i = 0; i<cnt; i++ ) {
						lvid = (LVITEMDATA *)GetItemData(i);
						if (IS_CUSTOM(lvid)) {
							continue;
						}

						if ( currentlpsf.CompareIDs(0, lpnext, (*lvid).lpi) == 0 )
							break;
					}

					if ( i != cnt ) {
						// Item already exists.
						return;
					}

					IntPtr lpnew;

					// Items without a file-system path keep the last part of the notice's own ID
					// list. Items with a path are parsed again from that path through the desktop,
					// and the last part of the new list is used.
					if (Win32.SHGetPathFromIDList(lpi, (IntPtr)lsz ) == 0) {
						// Non filesystem stuff.
						Helper.SplitItemID( ref lpfirst, ref lpnext, lpi, lpMalloc );

						if ( lpfirst != IntPtr.Zero ) {
							lpMalloc.Free( lpfirst );
						}

						lpnew = Helper.CopyITEMID( lpMalloc, lpnext );
					}
					else {
						// Has path, file system stuff.
						IntPtr n1 = Helper.CreateFromPath(
							m_suid ? hWnd : IntPtr.Zero, 
							desktop, (IntPtr)lsz);

						if (n1==IntPtr.Zero)
							// Previous SHGetPathFromIDList call
							// isn't always right, use this routine
							// to return us the proper path to file.
							return;

						Helper.SplitItemID( ref lpfirst, ref lpnext,
							n1, lpMalloc );
						if ( lpfirst != IntPtr.Zero )
							lpMalloc.Free( lpfirst );

						lpnew = Helper.CopyITEMID( lpMalloc, lpnext );
						lpMalloc.Free( n1 );
					}

					byte *lpName = stackalloc byte[1000];

					// The parsing name, not the display name, is matched against the pattern, so
					// the match still sees a file extension that is hidden from display.
					Helper.GetName( currentlpsf, lpnew,
						DisplayNameFlags.InFolder |
						DisplayNameFlags.ForParsing, (IntPtr)lpName,
						lpMalloc);

					ItemAttributes uFlags =
						ItemAttributes.Folder |
						ItemAttributes.FileSys |
						ItemAttributes.Stream;

					currentlpsf.GetAttributesOf( 1, (IntPtr)(&lpnew), ref uFlags );

					// Folders always pass. Files are added only when no pattern is set or
					// PathMatchSpec accepts their name, and the list is re-sorted after each add.
					if (!FilePatternSpecified
						|| Win32.PathMatchSpec((IntPtr)lpName, m_filePattern)
						|| IsFolder(uFlags)) {
						if (m_style==(int)ViewStyles.Report)
							AddItem(lpnew, true);
						else if (m_style == (int)ViewStyles.Thumbnail)				
							AddItemThumbView(lpnew);
						else
							AddItem(lpnew);
						Sort(autoSort);
					}
					else {
						lpMalloc.Free( lpnew );
					}
				} // unsafe
			}
			else {
				// Not for us.
				if ( lpfirst != IntPtr.Zero )
					lpMalloc.Free( lpfirst );
			}
		}

		private bool FilePatternSpecified
		{
			get
			{
				// Only the exact string "*.*" means no pattern. Anything else, including several
				// patterns joined by ';', counts as a filter.
				return m_filePattern != "*.*";
			}
		}

		// Update whatever directory corresponds with lpi.
		private void UpdateDir( IntPtr lpi ) {
			bool bFlag = false;

			// A zero currentfolder stands for the desktop, so the notice is matched against the
			// desktop's own ID list byte for byte: equal total size first, then equal memory.
			if (currentfolder == Win32.NULL) {
				// Need to accomodate for virtual desktop.
				IntPtr pidlAppData = IntPtr.Zero;
				Win32.SHGetSpecialFolderLocation( hWnd,
					Win32.CSIDL_DESKTOP, ref pidlAppData );

				if ( Helper.TotalSize( pidlAppData ) ==
					Helper.TotalSize( lpi ) &&
					Helper.CompareMemory( pidlAppData, lpi, (int)Helper.TotalSize( lpi ) ) ) {
					bFlag = true;
				}

				if ( pidlAppData != IntPtr.Zero )
					lpMalloc.Free( pidlAppData );
            }
			else if (lpi == currentfolder
				|| desktop.CompareIDs(0, lpi, currentfolder) == 0) {
				bFlag = true;
			}

			if (bFlag) {
				RefreshInt();
			}
		}

		/// <summary>
		/// Get the saved column width, and apply user preset.
		/// </summary>
		private int GetSavedColumnWidth( string colName, int currWidth ) {
			// The first width seen for a name is remembered and wins. Later calls return the
			// stored width and ignore currWidth. Example: a first call with ("Size", 0) stores and
			// returns 100, and a later ("Size", 80) still returns 100 unless OnColumnResize
			// changed it.
			if (colWidthMap.ContainsKey(colName) ) {
				// Preset with user specified.
				return (int)colWidthMap[colName];
			}
			else {
				if (currWidth==0) {
					// No width, preset with 100
					currWidth = 100;
				}

				// Save column width setting.
				colWidthMap[colName] = currWidth;

				return currWidth;
			}
		}

		/// <summary>
		/// On Column Resized.
		/// </summary>
		/// <param name="iItem">Column index</param>
		/// <param name="width">New column width, or -1 to retrieve width.</param>
		private void OnColumnResize(int iItem, int width)
		{
			unsafe {
				byte *name = stackalloc byte[1000];
				HDITEM hdi = new HDITEM();
				hdi.mask = Win32.HDI_TEXT;
				// With width -1 the header's current width is also requested and then stored. Any
				// other width is stored as given.
				if (width==-1)
					hdi.mask |= Win32.HDI_WIDTH;

				hdi.pszText = (IntPtr)name;
				hdi.cchTextMax = 260;
	
				GetItem( GetHeaderCtrl(), iItem, ref hdi);

				if (width==-1)
					width = hdi.cxy;

				// Widths are keyed by the column's caption, not its position. A column renamed
				// through SetColumnNameInt is stored under its new caption, and columns sharing a
				// caption share one entry.
				colWidthMap[Marshal.PtrToStringAuto((IntPtr)name)] = width;
			}
		}

		private int GetitemFromPidl( IntPtr pidl ) {
			unsafe {
				LVITEMDATA * lvid;
				// Linear scan returning the first item whose ID list compares equal under
				// currentlpsf, or -1 when none does. pidl must therefore be relative to the
				// current folder.
				int cnt = GetItemCount();
				for (int i = 0; i<cnt; i++) {
					lvid = (LVITEMDATA *)GetItemData(i);

					if (IS_CUSTOM(lvid)) {
						continue;
					}

					if (currentlpsf.CompareIDs(0, (*lvid).lpi, pidl) == 0 )
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Attempts to retrieve a target folder given an ID list of a shortcut.
		/// </summary>
		/// <param name="lpiLnk">
		/// Fully qualified PIDL of a shortcut. This routine will retrieve
		/// the target of this shortcut even if it was on removable storage.
		/// </param>
		/// <returns>Fully qualified PIDL to the target folder or Win32.NULL.</returns>
		private IntPtr GetTargetFolderForShortcut(IntPtr lpiLnk) {
			// The shortcut file is loaded from its path and resolved without UI or searching. Its
			// target is kept only if the shell reports it as a folder.
			unsafe {
				IShellLinkA psl = null;
				IPersistFile ppf = null;
				IntPtr pidl = Win32.NULL;
				SHFILEINFO psfi = new SHFILEINFO();

				try {
					psl = Activator.CreateInstance(
						typeof(LogicNP.FileViewControl.CLSID_ShellLink))
						as IShellLinkA;
					if (psl == null)
						return Win32.NULL;

					ppf = psl as IPersistFile;
					if (ppf == null)
						// NULL
						return Win32.NULL;

					byte *szGotPath = stackalloc byte[1000];
					// A shortcut with no file-system path cannot be loaded through IPersistFile,
					// so zero is returned.
					if (Win32.SHGetPathFromIDList(lpiLnk, (IntPtr)szGotPath) == 0) {
						return IntPtr.Zero;
					}

					if (Win32.SUCCEEDED(ppf.Load(
						Marshal.PtrToStringAuto((IntPtr)szGotPath), 0))) {
						// SLR_NO_UI keeps Resolve from showing dialogs and SLR_NOSEARCH stops it
						// looking for a moved target, so a missing target simply fails here.
						if (Win32.SUCCEEDED(psl.Resolve(hWnd,
							Win32.SLR_NO_UI | Win32.SLR_NOSEARCH))) {
							if (Win32.SUCCEEDED(psl.GetIDList(ref pidl))) {

								// With SHGFI_ATTR_SPECIFIED, SHGetFileInfo fills only the
								// attributes preset in dwAttributes.
								psfi.dwAttributes =
									(uint)(ItemAttributes.Folder
									| ItemAttributes.FileSys
									| ItemAttributes.Stream);

								Win32.SHGetFileInfo(pidl, 0, ref psfi, SHFILEINFO.Size,
									Win32.SHGFI_ATTRIBUTES | Win32.SHGFI_PIDL
									| Win32.SHGFI_ATTR_SPECIFIED);

								// A target that is not a folder is freed and zero is returned. Any
								// nonzero result is an ID list from GetIDList that the caller
								// receives.
								if (!(IsFolder((ItemAttributes)
									(int)psfi.dwAttributes))) {
									// NULL -> not folder.
									lpMalloc.Free(pidl);
									pidl = Win32.NULL;
								}
							}
						}
					}
				}
				finally {
					ppf = null;
					psl = null;
				}
				return pidl;
			}
		}

		/// <summary>Add file(s) based on file pattern.</summary>
		private void AddPatternFiles()
		{
			// Filtering is turned off so AddItem accepts the files matched here. Then, for each
			// ';'-separated pattern, the whole folder is enumerated and each matching name is
			// added once.
			dofiltering = false;

			IntPtr hFind = IntPtr.Zero;
			WIN32_FIND_DATA finddata = new WIN32_FIND_DATA();
			string currentPath = GetCurrentPath();

			if (currentPath == string.Empty)
				return;

			// The hashtable records names already added, so a file matching several patterns is
			// listed only once.
			Hashtable hashFileNames = new Hashtable( NEW_BACKGROUND_MENUHEIGHT );
			foreach( string aPattern in m_filePattern.Split(new char[]{';'}) )
			{
				string sPattern = aPattern.Trim();
				bool skipZip = false;
				// When allowZipFolders is set, a pattern ending in ".zip" is still enumerated, but
				// skipZip blocks every add for it.
				if (allowZipFolders && sPattern.EndsWith(".zip"))
				{
					skipZip = true;
				}
				// Each pattern enumerates every entry with "*.*" and tests the entry's own name
				// with PathMatchSpec.
				hFind = Win32.FindFirstFile( Path.Combine(currentPath, "*.*"), ref finddata);
				if (hFind != (IntPtr)(-1))
				{
					do
					{	// process individual files and directories!
						// Entries whose attributes share any bit with NEW_BACKGROUND_ICONHEIGHT
						// are skipped. Hidden entries are skipped unless m_shi is set.
						if ( (finddata.dwFileAttributes & NEW_BACKGROUND_ICONHEIGHT) == 0)
						{
							if (m_shi || ((finddata.dwFileAttributes & (int)FileAttributes.Hidden) == 0))
							{
								if( !hashFileNames.ContainsKey(finddata.cFileName) && Win32.PathMatchSpec(finddata.cFileName, sPattern) )
								{
									if (!skipZip)
									{
										// The file name is parsed relative to currentlpsf, giving
										// an ID list that the add methods take over. A name that
										// cannot be parsed is skipped.
										IntPtr pidl = Helper.CreateFromPath( m_suid ? hWnd : IntPtr.Zero, currentlpsf, finddata.cFileName );
										if( pidl != IntPtr.Zero )
										{
											if (m_style==(int)ViewStyles.Report)
												AddItem( pidl, filesystem );
											else if (m_style == (int)ViewStyles.Thumbnail)				
												AddItemThumbView( pidl );
											else
												AddItem( pidl );

											// Save filenames in hash.
											hashFileNames[finddata.cFileName] = null;
										}
									}
								}
							}
						}
					} while (Win32.FindNextFile(hFind, ref finddata) != 0);
					// The find handle is closed after the last entry, and only when FindFirstFile
					// succeeded.
					Win32.FindClose(hFind);
				}
			}
		}

		void AddColumns() {
			// Delete all existing columns.
			int i = columns.Count + customColumns.Count;
			while (i-- != 0 )
				DeleteColumn(i);
		
			// Make "Windows XP" style columns.
			columns.Clear();
			// Built-in columns come from the first source that succeeds: IShellFolder2, then
			// IShellDetails, then a fixed set.
			if (!AddColumnsFromIShellFolder2()) {
				if (!AddColumnsFromIShellDetails()) {
					AddColumnsAdHoc();
				}
			}
		
			// Make user defined coulumns.
			for (i = 0; i<customColumns.Count; i++ ) {
				// Each custom column is appended after the built-in ones at the current end, and
				// then added to columns so its count keeps pace with the header.
				int j = columns.Count;
				CustomColInfo ci = (customColumns[i] as CustomColInfo);

				// Retrieves user setting column width.
				int cx = GetSavedColumnWidth(ci.name, ci.cx);

				InsertColumn( j++, ci.name, ci.fmt, cx, -1 );
				columns.Add( ci );
			}
		}

		/// <summary>
		/// Inserts the item.
		/// </summary>
		/// <param name="lpi">Fully qualified pointer to an ID list.</param>
		private void AddItem( IntPtr lpi ) {
			unsafe {
				byte *lpName = stackalloc byte[1000];

				// Only the attributes read by the checks below are requested. GetAttributesOf
				// clears any of these that the item lacks.
				ItemAttributes uFlags = ItemAttributes.Folder
					| ItemAttributes.FileSys
					| ItemAttributes.FilesysAncestor
					| ItemAttributes.Stream
					| ItemAttributes.Share
					| ItemAttributes.Link
					| ItemAttributes.Ghosted;

				currentlpsf.GetAttributesOf( 1, (IntPtr)(&lpi), ref uFlags );

				// Every rejected item has its ID list freed here, so the caller hands over
				// ownership whether or not an item is added.
				if (IsFolder(uFlags)) {
					if (!m_sf) {
						// Folder not forced on client's screen.
						lpMalloc.Free( lpi );
						return;
					}
				}
				else {
					// Is a file!
					if (dofiltering) {
						// Fails filter test.
						lpMalloc.Free( lpi );
						return;
					}
				}

				// When m_ssf is false, items outside the file system, with neither FileSys nor
				// FilesysAncestor, are dropped.
				if (!m_ssf && (uFlags & ItemAttributes.FileSys) == 0
					&& (uFlags & ItemAttributes.FilesysAncestor) == 0) {
					// Not showing namespace stuff.
					lpMalloc.Free( lpi );
					return;
				}

				LVITEMEX lvItem = new LVITEMEX();
				// The data block keeps lpi and the attributes with the list item through lParam.
				LVITEMDATA * lvid = (LVITEMDATA *)LVITEMDATA.Create( lpi );

				(*lvid).ulAttribs = (int)uFlags;

				Helper.GetName( currentlpsf, lpi, DisplayNameFlags.InFolder,
					(IntPtr)lpName, lpMalloc);

				// The name lives in a stack buffer, and the list view copies the text during
				// InsertItem.
				lvItem.pszText = (IntPtr)lpName;
				lvItem.cchTextMax = 260;

				lvItem.mask = Win32.LVIF_TEXT | Win32.LVIF_IMAGE
					| Win32.LVIF_PARAM;
				lvItem.iItem = GetItemCount();
				lvItem.iSubItem = 0;

				// The icon is supplied later through the image callback instead of being looked up
				// during the insert.
				lvItem.iImage	= I_IMAGECALLBACK; // Faster
				lvItem.lParam = (IntPtr)lvid;

				if (isGroupViewEnabled)
				{
					lvItem.mask |= Win32.LVIF_GROUPID;
					// The uppercased first character of the name is kept in the shared
					// currentItemFirstChar field just before GroupFromItem is called.
					currentItemFirstChar = Marshal.PtrToStringAuto( lvItem.pszText ) [0];
					currentItemFirstChar = Char.ToUpper(currentItemFirstChar);

					lvItem.iGroupId = GroupFromItem( lpi );
				}

				//IShellIconOverlay overlay handling
				lvItem.mask |= Win32.LVIF_STATE;
				lvItem.stateMask = 0;
				lvItem.state = 0;

				// When an overlay provider is present, it alone decides the overlay. Without one,
				// links get the link overlay and shared items the share overlay, and link wins
				// when both apply.
				int overlayIndex = 0;
				if(overlay != null)
				{
					//Get the overlay and set the overlay state image
					if(overlay.GetOverlayIndex(lpi, out overlayIndex) == 0)
					{
						overlayIndex = RealOverlayIndexFromSysIndex( overlayIndex );
						// INDEXTOOVERLAYMASK shifts the index into the overlay bits of the state,
						// and LVIS_OVERLAYMASK tells the list view to apply those bits.
						lvItem.state |= Win32.INDEXTOOVERLAYMASK(overlayIndex);
						lvItem.stateMask |= Win32.LVIS_OVERLAYMASK;
					}
				}
				else if( ( uFlags & ItemAttributes.Link ) != 0 )
				{
					// Set the link overlay
					overlayIndex = RealOverlayIndexFromSysIndex( 100 );
					lvItem.state |= Win32.INDEXTOOVERLAYMASK(overlayIndex);
					lvItem.stateMask |= Win32.LVIS_OVERLAYMASK;
				}
				else if( ( uFlags & ItemAttributes.Share ) != 0 )
				{
					// Set the share overlay
					overlayIndex = RealOverlayIndexFromSysIndex( ID_SHARE_OVERLAY );
					lvItem.state |= Win32.INDEXTOOVERLAYMASK(overlayIndex);
					lvItem.stateMask |= Win32.LVIS_OVERLAYMASK;
				}
				// Ghosted items are shown in the cut state, whatever their overlay.
				if ((uFlags & ItemAttributes.Ghosted) != 0) {
					lvItem.state |= Win32.LVIS_CUT;
					lvItem.stateMask |= Win32.LVIS_CUT;
				}

				if(m_scb)
				{
					lvItem.state |= Win32.INDEXTOSTATEIMAGEMASK( 1 );
					lvItem.stateMask |= Win32.LVIS_STATEIMAGEMASK;
				}

				// The new index goes into the shared cnt field and is then reported through
				// FireAfterItemAddInt.
				cnt = InsertItem(ref lvItem);

				FireAfterItemAddInt( cnt );
			}

		}

/////////////////////////////////////////////////////////////////////////////
// Control module specific common code among all the files included in the control.
/////////////////////////////////////////////////////////////////////////////
#region Common Code
		[
			Browsable( false ),
			DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
		]
		public StringResourceManager StringResources {
			// Exposes the control's string table. It is hidden from the designer and not
			// serialized.
			get {
				return sr;
			}
		}
#endregion

		// Remove consecutive separators in the context menu.
		private void RemoveConsecutiveSeparators( IntPtr menu ) {
			int cnt = Win32.GetMenuItemCount(menu); 

			// Walks backward so a removal does not shift the positions still to be checked. An
			// item is removed when both it and the one before it are plain separators and not
			// submenus, so each run of separators shrinks to one.
			for (int i = cnt - 1; i>=0; i--) {
				int m2 = Win32.GetMenuState(menu, i-1, Win32.MF_BYPOSITION);
				int m1 = Win32.GetMenuState(menu, i, Win32.MF_BYPOSITION);

				if ( (m2 & (Win32.MF_SEPARATOR | Win32.MF_POPUP)) == Win32.MF_SEPARATOR
					&& (m1 & (Win32.MF_SEPARATOR | Win32.MF_POPUP)) == Win32.MF_SEPARATOR )
					Win32.RemoveMenu( menu, i, Win32.MF_BYPOSITION );
			}
		}

		private void AddExtensionItems( IntPtr menu,
			IntPtr lpifq ) {

			// The handler list is rebuilt from scratch on each call. CleanupExtensionItems
			// releases the handlers it holds.
			backMenuExtensions = new ArrayList();

			int i = 0;
			IntPtr hkey;

			// Enumerate the keys look for the context menu handlers
			FILETIME ft = new FILETIME();

			// Handlers are read from the folder-background context-menu handler keys under
			// HKEY_CLASSES_ROOT, one subkey per handler.
			string keyName = "Directory\\Background\\shellex\\ContextMenuHandlers\\";

			int ret;
			unsafe {
				byte *name = stackalloc byte[1000];
				int width;
				// Each handler starts at the next free command id, and after it adds hr items the
				// next one starts hr ids later, so the ranges never overlap. Example: a handler
				// adding 3 items takes MENUID_EXTENSION_START through MENUID_EXTENSION_START+2.
				int nextcmd = MENUID_EXTENSION_START;
				IntPtr k = Win32.NULL;

				if (Win32.RegOpenKeyEx( Win32.HKEY_CLASSES_ROOT, keyName, 0, (int)(Win32.KEY_READ), ref k) != Win32.ERROR_SUCCESS)
					return;

				do {
					// The size is reset on each pass because RegEnumKeyEx overwrites it with the
					// length of the name it returned.
					width = 300;
					ret = Win32.RegEnumKeyEx(k, i++, (IntPtr)name, ref width, Win32.NULL,
						Win32.NULL, IntPtr.Zero, ref ft);

					if( ret != Win32.ERROR_NO_MORE_ITEMS )
						if (ret == Win32.ERROR_SUCCESS) {// Check to see what the default value of the key
							// is (The CLSID of the context menu handler)
							hkey = Win32.NULL;

							string keyname = keyName + Marshal.PtrToStringAuto( (IntPtr)name );
							// A subkey that cannot be opened is skipped. continue jumps to the
							// loop test, where ret is still ERROR_SUCCESS, so enumeration goes on.
							if (Win32.RegOpenKeyEx( Win32.HKEY_CLASSES_ROOT, keyname, 0, (int)((Win32.KEY_READ)),
								ref hkey) != Win32.ERROR_SUCCESS)
								continue;

							int ix = 0;
							width = 300;
							// The handler key's default value holds the handler's CLSID as text. A
							// value that is not a valid GUID is skipped.
							ret = Win32.RegQueryValueEx(hkey, Win32.NULL, Win32.NULL, (IntPtr)(&ix),
								(IntPtr)name, ref width);

							Win32.RegCloseKey(hkey);

							if (ret==Win32.ERROR_SUCCESS) {
							// Create the extension and initialize it...
								IShellExtInit lpExt;
								IContextMenu lpCtxExt = null;
								string s = Marshal.PtrToStringAuto( (IntPtr)name );
								Guid guid;
								if (!Guid.TryParse( s, out guid ))
									continue;

								// The shell's New menu handler is left out.
								if (!(guid==Win32.CLSID_NewMenu)) {
									try {
										IntPtr obj = IntPtr.Zero;
										Win32.CoCreateInstance( ref guid,
											Win32.NULL, Win32.CLSCTX_INPROC_SERVER, ref Win32.IID_IShellExtInit,
											ref obj );

										// A class that cannot be created yields no object and is
										// skipped. The raw pointer is released once the runtime
										// wrapper holds its own reference.
										if (obj == IntPtr.Zero)	{
											continue;
										}

										lpExt = Marshal.GetObjectForIUnknown(obj) as IShellExtInit;
										Marshal.Release(obj);
										if (lpExt == null)
											continue;

										// Initialization is tried with lpifq first and, if that
										// fails, with currentfolder.
										int hr = lpExt.Initialize( lpifq, IntPtr.Zero, Win32.NULL );
										
										if (hr<0) {
											// Retry with the current folder.
											hr = lpExt.Initialize( currentfolder, IntPtr.Zero, Win32.NULL );
										}

										if (Win32.SUCCEEDED(hr)) {
											lpCtxExt = lpExt as IContextMenu;

											if (lpCtxExt != null ) {
												// Items are inserted at the end of the menu, with
												// ids limited to the range up to
												// MENUID_EXTENSION_END.
												hr = lpCtxExt.QueryContextMenu( menu,
													Win32.GetMenuItemCount( menu ),
													nextcmd, MENUID_EXTENSION_END, 0 );
														
												// A successful HRESULT from QueryContextMenu carries
												// the number of ids used. A handler that adds
												// nothing is dropped and does not advance the id
												// range.
												if ( Win32.SUCCEEDED(hr) && hr > 0 ) {
													nextcmd += (short)hr;

													CONTEXTMENUINFO ctxInfo = new CONTEXTMENUINFO();
													ctxInfo.ctxMenu = lpCtxExt;
													// last command ID used by this handler
													ctxInfo.lastCmdID = nextcmd -1;

													// default clearing
													ctxInfo.ctxMenu2 = null;
													ctxInfo.ctxMenu3 = null;

													// required interface or nothing
													ctxInfo.ctxMenu3 = lpExt as IContextMenu3;

													if (ctxInfo.ctxMenu3 == null)
														ctxInfo.ctxMenu2 = lpExt as IContextMenu2;

													// Entries are added in id order, and each records
													// the last id of its range, so together they split
													// the ids that start at MENUID_EXTENSION_START.
													backMenuExtensions.Add( ctxInfo );
												}
											}
										}
									}
									catch {}
								}
							}
						}
				} while( ret != Win32.ERROR_NO_MORE_ITEMS);
				// The root key is closed only after enumeration reaches ERROR_NO_MORE_ITEMS.
				Win32.RegCloseKey(k);
			}
		}

		private void CleanupExtensionItems() {
			// Releases the COM handler held in each entry and drops the list. A null list makes
			// this a no-op, so calling it twice does nothing more.
			if ( backMenuExtensions != null ) {
				foreach ( object ii in backMenuExtensions ) {
					Helper.ReleaseComObject( ((CONTEXTMENUINFO)ii).ctxMenu );
				}
				backMenuExtensions = null;
			}
		}

#endregion
	}
}
