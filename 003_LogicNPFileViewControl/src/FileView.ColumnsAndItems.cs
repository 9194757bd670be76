/*
 * Backs a shell-folder list view. It moves to a folder ID list, resolves header columns by name or
 * index, and sorts, checks and selects items. It also adds custom columns, menu entries and items,
 * finds items by display name, creates folders, and keeps the list in step with shell change
 * notifications. These methods share state: currentfolder with currentlpsf and desktop for ID
 * comparisons, lpMalloc for freeing ID lists, the columns list (kept in header order) with
 * customColumns and colWidthMap, and pos for selection walking. Column methods act only when
 * m_style is 1, and FirstSelectedItemInt must run before NextSelectedItemInt.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel.Design;

namespace LogicNP.FileViewControl
{
	public partial class FileView : Control
	{
		/// <summary>
		/// Does nothing without a window handle. Otherwise it compares the new ID list with
		/// currentfolder and refills only when they differ: NULL means the root, and any other
		/// value is passed through Helper.ConcatPidls with a NULL prefix.
		/// </summary>
		internal void SetCurrentPIDL(IntPtr nNewValue)
		{
			if(!this.IsHandleCreated)
				return;

			IntPtr temp;

			if(nNewValue==Win32.NULL && currentfolder!=Win32.NULL)
			{
				FillListView(Win32.NULL,true);
				
			}
			else if(nNewValue==Win32.NULL && currentfolder==Win32.NULL)
			{
			}
			else if(nNewValue!=Win32.NULL && currentfolder==Win32.NULL)
			{
				temp=Helper.ConcatPidls(Win32.NULL,nNewValue);
				FillListView(temp,true);
			}
			else
			{
				// CompareIDs returns 0 for the same folder, so setting the current folder again
				// does not reload the list.
				if(desktop.CompareIDs(0,currentfolder,nNewValue)!=0)
				{
					temp=Helper.ConcatPidls(Win32.NULL,nNewValue);
					FillListView(temp,true);
				}
			}
		}

		/// <summary>
		/// With a null or empty Name, Index is only range-checked: with 5 columns, Index 3 gives 3
		/// and Index 5 gives -1. With a Name, Index is ignored and the first header item whose text
		/// matches exactly (case-sensitive lstrcmp) wins, or -1.
		/// </summary>
		internal unsafe int ColumnIndexFromIndexAndName(IntPtr hwndHeader,string Name,int Index)
		{
			int nCount=GetItemCount(hwndHeader);
			IntPtr p=IntPtr.Zero;
			try
			{	
				if(Name==string.Empty || Name==null)
				{
					if(Index<0 || Index>=nCount)
						return -1;
					return Index;
				}
					
				HDITEM hDitem=new HDITEM();
				hDitem.mask=HDITEM.HDITEM_MASK.TEXT;
				// One buffer serves every header item, because each GetItem call overwrites the
				// text before it is compared.
				byte *pointerbuf=stackalloc byte[1000];
				hDitem.pszText=new IntPtr(pointerbuf);
				hDitem.cchTextMax=NEW_BACKGROUND_MENUHEIGHT*15;

				// This is freed in the finally block, so the early return on a match does not skip
				// the free.
				p=Marshal.StringToCoTaskMemAuto(Name);
				
				int i;
				for(i=0;i<nCount;i++)
				{
					GetItem(hwndHeader,i,ref hDitem);
					if(Win32.lstrcmp(p,hDitem.pszText)==0) 
						return i;
				}
			}
			finally
			{
				if(p!=IntPtr.Zero)
					Marshal.FreeCoTaskMem(p);
			}
			return -1;
		}

		/// <summary>
		/// SortOrder 1 sets ascending, 2 descending and 3 toggles the current direction; any other
		/// value keeps the direction and still re-sorts. Returns false when there is no header or
		/// the column is not found.
		/// </summary>
		bool SortByColumnInt(string Name, int Index, int SortOrder)
		{
			IntPtr hwndHeader=GetHeaderCtrl();
			if(hwndHeader==IntPtr.Zero)return false;

			Index=ColumnIndexFromIndexAndName(hwndHeader,Name,Index);
			if(Index==-1)
				return false;

			this.hditem=Index;

			if(SortOrder==1) //Ascending
			{
				this.des=false;
			}
			else if(SortOrder==2) //Descending
			{
				this.des=true;
			}
			else if(SortOrder==3) //Toggle
			{
				this.des=!this.des;
			}

			// Indexing columns by header position relies on AddColumns appending to columns in the
			// same order it inserts header columns.
			lastSortedColumnName=((CustomColInfo)columns[hditem]).name;

			// In group view the whole list is rebuilt; otherwise only the header arrow is redrawn
			// and the items are re-sorted.
			if(isGroupViewEnabled)
				RefreshInt();
			else
			{
				UpdateHeaderImage();
				Sort(true);
			}
			
			return true;
		}
		
		int GetColumnCount()
		{
			// Only style 1 has columns, so other styles report 0.
			if(this.m_style!=1)
				return 0;
			IntPtr hwndHeader=GetHeaderCtrl();
			if(hwndHeader==IntPtr.Zero)return 0;
			return GetItemCount(hwndHeader);
		}

		/// <summary>
		/// Does nothing unless m_scb is set. CheckType 1 checks all items, 2 unchecks all, and any
		/// other value flips each item from its current state.
		/// </summary>
		void CheckItemsInt(int CheckType)
		{
			if(!this.m_scb)
				return;
			int nCount=GetItemCount();
			int i;
			if(CheckType==1) //Check All
			{
				for(i=0;i<nCount;i++)
					SetCheck(i,true);
			}
			else if(CheckType==2) //Uncheck All
			{
				for(i=0;i<nCount;i++)
					SetCheck(i,false);
			}
			else //Invert selection
			{
				for(i=0;i<nCount;i++)
				{
					bool temp=GetCheck(i);
					SetCheck(i,!temp);
				}
			}
		}

		/// <summary>
		/// SetItemState changes only the bits in its mask, here LVIS_SELECTED. Type 1 selects all,
		/// 2 clears all, and any other value inverts each item.
		/// </summary>
		void SelectItemsInt(int SelectType)
		{
			int nCount=GetItemCount();
			int i;
			if(SelectType==1) //Select All
			{
				for(i=0;i<nCount;i++)
					SetItemState(i,Win32.LVIS_SELECTED,Win32.LVIS_SELECTED);
			}
			else if(SelectType==2)  //Unselect All
			{
				for(i=0;i<nCount;i++)
					SetItemState(i,0,Win32.LVIS_SELECTED);
			}
			else  //Invert Selection
			{
				for(i=0;i<nCount;i++)
				{
					bool state=(this.GetItemState(i,Win32.LVIS_SELECTED) & Win32.LVIS_SELECTED)==0? false : true;
					// A selected item gets 0 and an unselected one gets LVIS_SELECTED.
					this.SetItemState(i,state?0:Win32.LVIS_SELECTED,Win32.LVIS_SELECTED);
				}
			}
		}

		/// <summary>
		/// Value 0 means no border, 1 means WS_BORDER and 2 means WS_EX_CLIENTEDGE; values outside
		/// 0 to 2 are ignored. The value is stored before the handle check, so it is kept even
		/// before the window exists.
		/// </summary>
		void SetBorderStyle(short nNewValue)
		{
			if(nNewValue<0 || nNewValue>2)
				return;
			this.wndStyle=nNewValue;
			if(this.IsHandleCreated)
			{
				// Each call removes the flag that is not wanted and adds the one that is, so
				// switching from 1 to 2 drops WS_BORDER and adds the client edge.
				this.ModifyStyle(nNewValue!=1 ? (int)Win32.ControlStyles.WS_BORDER : 0,nNewValue==1 ? (int)Win32.ControlStyles.WS_BORDER : 0,0);
				this.ModifyStyleEx(nNewValue!=2 ? (int)Win32.ControlStyles.WS_EX_CLIENTEDGE : 0,nNewValue==2 ? (int)Win32.ControlStyles.WS_EX_CLIENTEDGE : 0,0);
				// SWP_FRAMECHANGED makes Windows recalculate the non-client area, so the new
				// border is drawn without moving or resizing the window.
				Win32.SetWindowPos(this.hWnd,Win32.NULL,0,0,0,0,Win32.SWP_NOSIZE | Win32.SWP_NOMOVE | Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE | Win32.SWP_FRAMECHANGED | Win32.SWP_NOOWNERZORDER);
			}
		}
		/// <summary>
		/// Returns 1 only when the extended style changed and 0 when there is no window or nothing
		/// changed. For example, removing 0x200 from a style of 0x200 changes it, but a second
		/// identical call returns 0. A nonzero nFlags adds a SetWindowPos call with those flags.
		/// </summary>
		internal int ModifyStyleEx(int dwRemove,int dwAdd,int nFlags)
		{
			if(hWnd!=IntPtr.Zero)
			{
				int style=(int)Win32.GetWindowLongInt(hWnd,Win32.GWL_EXSTYLE);
				int newstyle=(style & ~dwRemove) | dwAdd;
				if(style==newstyle)
					return 0;

				Win32.SetWindowLongInt(hWnd,Win32.GWL_EXSTYLE,(IntPtr)newstyle);
				if(nFlags!=0)
					Win32.SetWindowPos(hWnd,IntPtr.Zero,0,0,0,0,Win32.SWP_NOSIZE | Win32.SWP_NOMOVE | Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE | nFlags);
				return 1;
			}
			return 0;
		}

		unsafe string GetCurrentFolderDisplayName()
		{
			string ret;

			byte *buffer=stackalloc byte[1000];
			
			// A zero currentfolder stands for the desktop. Otherwise Helper.ExtractFolder yields a
			// folder and an item ID, and that folder is asked for the item's in-folder name.
			if(currentfolder!=IntPtr.Zero)
			{
				IShellFolder temp;
				IntPtr temp2=IntPtr.Zero;
				temp=Helper.ExtractFolder(ref temp2,currentfolder);
				Helper.GetName(temp,temp2,DisplayNameFlags.InFolder,(IntPtr)buffer,lpMalloc);
				temp=null;
			}
			else
				Helper.GetDesktopDisplayName((IntPtr)buffer);
			ret=Marshal.PtrToStringAuto((IntPtr)buffer);
			return ret;
		}

		void SetHeaderSortArrowImageStyle(int nNewValue)
		{
			// Accepts 0 to 4 and acts only on a change. The header is redrawn only in style 1 when
			// a window exists.
			if(nNewValue<0 || nNewValue>4)return;
			if(m_hsb!=nNewValue)
			{
				this.m_hsb=nNewValue;
				if(this.m_style!=1)
					return;
				if(hWnd==IntPtr.Zero)
					return;
				this.UpdateHeaderImage();
			}
		}

		/// <summary>
		/// Only records the column, with index -1. The header is not touched here; AddColumns
		/// inserts custom columns after the built-in ones. Always returns 0.
		/// </summary>
		int AddCustomColumnInt(string Name, int Justification, int Width)
		{
			CustomColInfo ci=new CustomColInfo();
			ci.cx=Width;
			ci.fmt=Justification;
			ci.name=Name;
			ci.index=-1;
			this.customColumns.Add(ci);
			return 0;
		}

		int DeleteCustomColumnInt(string Name)
		{
			// An empty name clears all custom columns. Otherwise only the first entry with that
			// name is removed, and a missing name is not an error.
			if(Name==string.Empty)
			{
				this.customColumns.Clear();
				return 0;
			}
			int i;
			CustomColInfo ci;
			for(i=0;i<this.customColumns.Count;i++)
			{
				ci=this.customColumns[i] as CustomColInfo;
				if(ci.name==Name)
				{
					this.customColumns.RemoveAt(i);
					break;
				}
			}
			return 0;
		}

		/// <summary>
		/// Text and state go into parallel lists at the same position. The result is currCmd before
		/// it is incremented, so if currCmd is 5, successive calls return 5, then 6.
		/// </summary>
		internal int AddCustomContextMenuItemInt(string Text, int State)
		{
			this.customMenuItems.Add(Text);
			this.customMenuItemStates.Add(State);
			return this.currCmd++;
		}

		/// <summary>
		/// IconIndex -1 selects the blank-document system icon and -2 is passed as -1. The item is
		/// appended at index GetItemCount(), and its lParam comes from
		/// LVITEMDATA.Create(IntPtr.Zero).
		/// </summary>
		unsafe int AddCustomItemInt(string DisplayName, int IconIndex)
		{
			LVITEMDATA* data=(LVITEMDATA*)LVITEMDATA.Create(IntPtr.Zero);
			LVITEMEX lvi=new LVITEMEX();

			lvi.cchTextMax=260;
			lvi.state=0;
			if(IconIndex== -1)
				IconIndex=utilities.GetStandardSystemIconIndex(StandardSystemIcon.BlankDocument);
			else if(IconIndex==-2)
				IconIndex= -1;
			lvi.iImage=IconIndex;
			lvi.iItem=GetItemCount();
			lvi.iSubItem=0;
			lvi.lParam=(IntPtr)data;
			IntPtr p=Marshal.StringToCoTaskMemAuto(DisplayName);
			lvi.pszText=p;
			
			lvi.mask=Win32.LVIF_TEXT | Win32.LVIF_IMAGE | Win32.LVIF_STATE | Win32.LVIF_PARAM;
			if(isGroupViewEnabled)
			{
				lvi.mask|=Win32.LVIF_GROUPID;
				lvi.iGroupId=InsertCustomItemGroup();
			}

			if(this.m_scb)
			{
				// State image 1 is the unchecked box in a checkbox list view, and the state-image
				// mask makes the state field apply.
				lvi.state|=Win32.INDEXTOSTATEIMAGEMASK(1);
				lvi.stateMask|=Win32.LVIS_STATEIMAGEMASK;					
			}
				
			this.cnt=this.InsertItem(ref lvi);
			// The list view copies the item text on insert, so the buffer can be freed
			// immediately.
			Marshal.FreeCoTaskMem(p);
			return this.cnt;
		}
		
		/// <summary>
		/// Starts a walk over selected items, storing the position in pos for NextSelectedItemInt.
		/// Returns -1 when nothing is selected.
		/// </summary>
		int FirstSelectedItemInt()
		{
			this.pos=GetFirstSelectedItemPosition();
			if(pos==0)
				return -1;
			int i=GetNextSelectedItem(ref pos);
			return i;
		}
		
		/// <summary>
		/// Continues from pos, which GetNextSelectedItem advances. Returns -1 once pos is 0, or if
		/// FirstSelectedItemInt was never called.
		/// </summary>
		int NextSelectedItemInt()
		{
			if(this.pos==0)
				return -1;
			int i=GetNextSelectedItem(ref pos);
			return i;
		}
		
		/// <summary>
		/// Custom items are matched on their column-0 text, and shell items on their in-folder
		/// display name from currentlpsf. The comparison is case-sensitive, and the first match is
		/// returned, or -1 when the loop runs to count.
		/// </summary>
		unsafe int GetItemFromNameInt(string DisplayName)
		{
			int i,count=this.GetItemCount();
			LVITEMDATA *litem;
			byte *pointerbuf=stackalloc byte[1000];

			IntPtr ptr=Marshal.StringToCoTaskMemAuto(DisplayName);
			for(i=0;i<count;i++)
			{
				litem=(LVITEMDATA*)GetItemData(i);

				if(IS_CUSTOM(litem))
				{
					GetItemText(i,0,(IntPtr)pointerbuf, 300);
					if(Win32.lstrcmp((IntPtr)pointerbuf,ptr)!=0)
						continue;
					break;
				}
				Helper.GetName(currentlpsf,litem->lpi,DisplayNameFlags.InFolder,(IntPtr)pointerbuf,lpMalloc);
				if(Win32.lstrcmp(ptr,(IntPtr)pointerbuf)==0)							
					break;
			}		
			Marshal.FreeCoTaskMem(ptr);
			if(i!=count)
				return i;
			return -1;
		}
		/// <summary>
		/// Same search as GetItemFromNameInt, but lstrcmpi makes it case-insensitive.
		/// </summary>
		unsafe int GetItemFromNameIntCaseInsensitive(string DisplayName)
		{
			int i,count=this.GetItemCount();
			LVITEMDATA *litem;
			byte *pointerbuf=stackalloc byte[1000];

			IntPtr ptr=Marshal.StringToCoTaskMemAuto(DisplayName);
			for(i=0;i<count;i++)
			{
				litem=(LVITEMDATA*)GetItemData(i);

				if(IS_CUSTOM(litem))
				{
					GetItemText(i,0,(IntPtr)pointerbuf, 300);
					if(Win32.lstrcmpi((IntPtr)pointerbuf,ptr)!=0)
						continue;
					break;
				}
				Helper.GetName(currentlpsf,litem->lpi,DisplayNameFlags.InFolder,(IntPtr)pointerbuf,lpMalloc);
				if(Win32.lstrcmpi(ptr,(IntPtr)pointerbuf)==0)							
					break;
			}		
			Marshal.FreeCoTaskMem(ptr);
			if(i!=count)
				return i;
			return -1;
		}
		/// <summary>
		/// The flags affect only shell items; custom items are always compared by their visible
		/// column-0 text. ignoreCase chooses between lstrcmpi and lstrcmp.
		/// </summary>
		unsafe int GetItemFromNameInt(string DisplayName,DisplayNameFlags flags,bool ignoreCase)
		{
			int i,count=this.GetItemCount();
			LVITEMDATA *litem;
			byte *pointerbuf=stackalloc byte[1000];

			IntPtr ptr=Marshal.StringToCoTaskMemAuto(DisplayName);
			for(i=0;i<count;i++)
			{
				litem=(LVITEMDATA*)GetItemData(i);

				if(IS_CUSTOM(litem))
				{
					GetItemText(i,0,(IntPtr)pointerbuf, 300);
					if(ignoreCase)
					{
						if(Win32.lstrcmpi((IntPtr)pointerbuf,ptr)!=0)
							continue;
						break;
					}
					if(Win32.lstrcmp((IntPtr)pointerbuf,ptr)!=0)
						continue;
					break;
				}
				Helper.GetName(currentlpsf,litem->lpi,flags,(IntPtr)pointerbuf,lpMalloc);
				if(ignoreCase)
				{
					if(Win32.lstrcmpi(ptr,(IntPtr)pointerbuf)!=0)
						continue;
					break;
				}
				if(Win32.lstrcmp(ptr,(IntPtr)pointerbuf)==0)							
					break;
			}		
			Marshal.FreeCoTaskMem(ptr);
			if(i!=count)
				return i;
			return -1;
		}

		/// <summary>
		/// Returns false when the current location has no file-system path or CreateDirectory
		/// returns 0. Otherwise it builds the full ID list and keeps only its last item ID.
		/// </summary>
		bool CreateNewFolderFromNameInt(string FolderName)
		{
			string currentpath=this.GetCurrentPath();
			if(currentpath==string.Empty)
				return false;

			string temp=Path.Combine(currentpath,FolderName);

			if(Win32.CreateDirectory(temp,Win32.NULL)==0)
				return false;
			IntPtr pidl=IntPtr.Zero;
			IntPtr pidl2=IntPtr.Zero;
			IntPtr pidl3=IntPtr.Zero;

			pidl=Helper.CreateFromPath(m_suid ? this.hWnd : IntPtr.Zero,desktop,temp);
			Helper.SplitItemID(ref pidl2,ref pidl3,pidl,lpMalloc);
			// The parent part is not needed, so it is freed right away.
			if(pidl2!=IntPtr.Zero)
				lpMalloc.Free(pidl2);

			// Report style (1) and thumbnail style (4) use their own add methods. The last ID goes
			// through Helper.CopyITEMID before the full list is freed.
			if(this.m_style==(int)Win32.ControlStyles.LVS_REPORT)
				AddItem(Helper.CopyITEMID(lpMalloc,pidl3),true);
			else if(this.m_style==4)
				AddItemThumbView(Helper.CopyITEMID(lpMalloc,pidl3));
			else
				AddItem(Helper.CopyITEMID(lpMalloc,pidl3));

			lpMalloc.Free(pidl);
			
			// Re-sorts so the new folder takes its sorted place.
			this.Sort(autoSort);

			// Tells the shell about the new directory, using the wide or ANSI path flag to match
			// Win32.IsUnicode.
			Win32.SHChangeNotify(
				Win32.SHCNE_MKDIR, 
				Win32.IsUnicode ? Win32.SHCNF_PATHW : Win32.SHCNF_PATHA,
				temp,
				Win32.NULL);
			
			return true;
		}

		bool CreateNewFolderInt(bool EditNow)
		{
			string currentpath=this.GetCurrentPath();
			if(currentpath==string.Empty)
				return false;

			// The folder name comes from CreateUniqueFolderName applied to the localized
			// new-folder string, so it does not collide with an existing entry. Unlike
			// CreateNewFolderFromNameInt, this method does not re-sort.
			string foldername=CreateUniqueFolderName(currentpath,sr[StringResourceManager.STR_NEWFOLDER]);

			string temp=Path.Combine(currentpath,foldername);

			if(Win32.CreateDirectory(temp,Win32.NULL)==0)
				return false;
			IntPtr pidl=IntPtr.Zero;
			IntPtr pidl2=IntPtr.Zero;
			IntPtr pidl3=IntPtr.Zero;

			pidl=Helper.CreateFromPath(m_suid ? this.hWnd : IntPtr.Zero,desktop,temp);
			Helper.SplitItemID(ref pidl2,ref pidl3,pidl,lpMalloc);
			if(pidl2!=IntPtr.Zero)
				lpMalloc.Free(pidl2);

			if(this.m_style==(int)Win32.ControlStyles.LVS_REPORT)
				AddItem(Helper.CopyITEMID(lpMalloc,pidl3),true);
			else if(this.m_style==4)
				AddItemThumbView(Helper.CopyITEMID(lpMalloc,pidl3));
			else
				AddItem(Helper.CopyITEMID(lpMalloc,pidl3));

			lpMalloc.Free(pidl);

			Win32.SHChangeNotify(
				Win32.SHCNE_MKDIR, 
				Win32.IsUnicode ? Win32.SHCNF_PATHW : Win32.SHCNF_PATHA,
				temp,
				Win32.NULL);
			
			// Editing happens only when both EditNow and m_sf are set. Focus is moved first, then
			// the label at the last index is edited.
			if(EditNow)
			{
				if(m_sf)
				{
					Win32.SetFocus(this.hWnd);
					EditLabel(this.GetItemCount()-1);
				}
			}
			
			return true;
		}

		/// <summary>
		/// Only the header text is changed, because the mask is TEXT. The string is freed after
		/// SetItem returns.
		/// </summary>
		void SetColumnNameInt(string ColumnName,int ColumnIndex, string lpszNewValue)
		{
			if(this.m_style!=1)
				return;
			IntPtr hwndHeader=GetHeaderCtrl();
			if(hwndHeader==IntPtr.Zero)return;
			ColumnIndex=ColumnIndexFromIndexAndName(hwndHeader,ColumnName,ColumnIndex);
			if(ColumnIndex==-1)
				return;

			HDITEM hDitem=new HDITEM();
			hDitem.mask=HDITEM.HDITEM_MASK.TEXT;
			IntPtr p=Marshal.StringToCoTaskMemAuto(lpszNewValue);
			hDitem.pszText=p;
			SetItem(hwndHeader,ColumnIndex,ref hDitem);
			Marshal.FreeCoTaskMem(p);
		}

		/// <summary>
		/// Returns an empty string for any failure: a style other than 1, no header, or a column
		/// not found.
		/// </summary>
		unsafe string GetColumnNameInt(string ColumnName,int ColumnIndex)
		{
			string ret=string.Empty;
			if(this.m_style!=1)
				return ret;
			IntPtr hwndHeader=GetHeaderCtrl();
			if(hwndHeader==IntPtr.Zero)return ret;

			int nCount=GetItemCount(hwndHeader);
			
			ColumnIndex=ColumnIndexFromIndexAndName(hwndHeader,ColumnName,ColumnIndex);
			if(ColumnIndex<0 || ColumnIndex>=nCount)
				return ret;

			byte *lpBuffer=stackalloc byte[1000];

			HDITEM hDitem=new HDITEM();
			hDitem.mask=HDITEM.HDITEM_MASK.TEXT;
			hDitem.pszText=(IntPtr)lpBuffer;
			hDitem.cchTextMax=260;
			GetItem(hwndHeader,ColumnIndex,ref hDitem);
			ret=Marshal.PtrToStringAuto((IntPtr)lpBuffer);  
			return ret;
		}

		/// <summary>
		/// Values 0, 1 and 2 match HDF_LEFT, HDF_RIGHT and HDF_CENTER. The alignment bits are
		/// cleared and the new value is ORed in, so the other format bits survive.
		/// </summary>
		void SetColumnTextJustificationInt(string ColumnName,int ColumnIndex, int nNewValue)
		{
			if(nNewValue<0 || nNewValue>2)
				return;
			if(this.m_style!=1)
				return;
			IntPtr hwndHeader=GetHeaderCtrl();
			if(hwndHeader==IntPtr.Zero)return;
			ColumnIndex=ColumnIndexFromIndexAndName(hwndHeader,ColumnName,ColumnIndex);
			if(ColumnIndex==-1)
				return;

			HDITEM hDitem=new HDITEM();
			hDitem.mask=HDITEM.HDITEM_MASK.FORMAT;
			GetItem(hwndHeader,ColumnIndex,ref hDitem);
			hDitem.fmt&=~(HDITEM.HDITEM_FMT.LEFT | HDITEM.HDITEM_FMT.RIGHT | HDITEM.HDITEM_FMT.CENTER);
			hDitem.fmt|=nNewValue;
			SetItem(hwndHeader,ColumnIndex,ref hDitem);
			// Repaints so the new alignment shows.
			Invalidate();	
		}

		/// <summary>
		/// Returns -1 on failure. Unlike the setter, it does not check m_style.
		/// </summary>
		int GetColumnTextJustificationInt(string ColumnName,int ColumnIndex)
		{
			IntPtr hwndHeader=GetHeaderCtrl();
			if(hwndHeader==IntPtr.Zero)
				return -1;
			ColumnIndex=ColumnIndexFromIndexAndName(hwndHeader,ColumnName,ColumnIndex);
			if(ColumnIndex==-1)
				return -1;

			HDITEM hDitem=new HDITEM();
			hDitem.mask=HDITEM.HDITEM_MASK.FORMAT;
			GetItem(hwndHeader,ColumnIndex,ref hDitem);
			return hDitem.fmt & (HDITEM.HDITEM_FMT.LEFT | HDITEM.HDITEM_FMT.RIGHT | HDITEM.HDITEM_FMT.CENTER);
		}

		void SetColumnWidthInt(string ColumnName,int ColumnIndex, int nNewValue)
		{
			if(this.m_style!=1)
				return; //No columns for all but the <b>DetailView</b> style.
			IntPtr hwndHeader=GetHeaderCtrl();
			if(hwndHeader==IntPtr.Zero)return;
			ColumnIndex=ColumnIndexFromIndexAndName(hwndHeader,ColumnName,ColumnIndex);
			if(ColumnIndex==-1)
				return;
			// OnColumnResize then stores the width under the column's header text, so AddColumns
			// can restore it later.
			this.SetColumnWidth(ColumnIndex,nNewValue);

			this.OnColumnResize(ColumnIndex,nNewValue);
		}

		/// <summary>
		/// Returns the header width in pixels, or -1 when there are no columns or the column is not
		/// found.
		/// </summary>
		int GetColumnWidthInt(string ColumnName,int ColumnIndex)
		{
			if(this.m_style!=1)
				return -1; //No columns for all but the <b>DetailView</b> style.
			IntPtr hwndHeader=GetHeaderCtrl();
			if(hwndHeader==IntPtr.Zero)return -1;
			ColumnIndex=ColumnIndexFromIndexAndName(hwndHeader,ColumnName,ColumnIndex);
			if(ColumnIndex==-1)
				return -1;

			HDITEM hDitem=new HDITEM();
			hDitem.mask=HDITEM.HDITEM_MASK.WIDTH;
			GetItem(hwndHeader,ColumnIndex,ref hDitem);
			return hDitem.cxy;
		}

		/// <summary>
		/// Handles a deletion notice. Only ID lists one level below the current folder
		/// (currentlevel+1 items) are considered, and the item is removed only when its parent
		/// equals currentfolder.
		/// </summary>
		unsafe void UpdateAndDelete(IntPtr lpi)
		{
			IntPtr temp1,temp2;

			int count=Helper.GetItemIDCount(lpi);
			if(count!=currentlevel+1) //Not current level
				return;

			temp1=IntPtr.Zero;
			temp2=IntPtr.Zero;

			Helper.SplitItemID(ref temp1,ref temp2,lpi,lpMalloc);
			if(temp1==currentfolder || desktop.CompareIDs(0,temp1,currentfolder)==0)
			{
				if(temp1!=IntPtr.Zero)
					lpMalloc.Free(temp1);

				int i,count2=this.GetItemCount();
				LVITEMDATA *litem;
				for(i=0;i<count2;i++)
				{
					litem=(LVITEMDATA*)GetItemData(i);
	
					if(IS_CUSTOM(litem))
						continue;
					// The child ID is compared through currentlpsf because it is relative to the
					// current folder. Custom items are skipped.
					if(this.currentlpsf.CompareIDs(0,temp2,litem->lpi)==0)
						break;
				}
	
				if(i!=count2)
					this.DeleteItem(i);
			}
			else if(temp1!=IntPtr.Zero)
				lpMalloc.Free(temp1);
		}
		
		/// <summary>
		/// Handles a creation notice with the same level and parent tests as UpdateAndDelete. It
		/// skips folders when m_sf is off, items already listed, and non-folders that fail the file
		/// pattern.
		/// </summary>
		unsafe void UpdateAndAdd(IntPtr lpi)
		{
			IntPtr temp1,temp2;
			
			int count=Helper.GetItemIDCount(lpi);
			if(count!=currentlevel+1)
				return;

			temp1=IntPtr.Zero;
			temp2=IntPtr.Zero;

			Helper.SplitItemID(ref temp1,ref temp2,lpi,lpMalloc);
			
			if(temp1==currentfolder || desktop.CompareIDs(0,temp1,currentfolder)==0)
			{
				if(temp1!=IntPtr.Zero)
					lpMalloc.Free(temp1);

				byte *test=stackalloc byte[1000];

				if(!m_sf)
				{
					ItemAttributes attrFS = (ItemAttributes)
						(ItemAttributes.Folder | 
						ItemAttributes.FileSystem |
						ItemAttributes.Stream);
					// Asks only for the folder, file-system and stream attributes.
					currentlpsf.GetAttributesOf(1,(IntPtr)(&temp2),ref attrFS);
					if(IsFolder(attrFS))
						return;
				}

				
				int i,count2=this.GetItemCount();
				LVITEMDATA *litem;
				for(i=0;i<count2;i++)
				{
					litem=(LVITEMDATA*)GetItemData(i);
	
					if(IS_CUSTOM(litem))
						continue;
					if(this.currentlpsf.CompareIDs(0,temp2,litem->lpi)==0)
						break;
				}
	
				if(i!=count2)
					return; //Already present

				IntPtr temp3,temp4;
				
				if(Win32.SHGetPathFromIDList(lpi,(IntPtr)test)==0)
				{
					//Not a file system folder.
					Helper.SplitItemID(ref temp1,ref temp2,lpi,lpMalloc);
					if(temp1!=IntPtr.Zero)
						lpMalloc.Free(temp1);
					temp3=Helper.CopyITEMID(lpMalloc,temp2);
				}
				else
				{
					// When a file-system path exists, the ID list is rebuilt from that path
					// through the desktop and only its last item ID is kept.
					temp4=Helper.CreateFromPath(m_suid ? this.hWnd : IntPtr.Zero,desktop,(IntPtr)test);
					if(temp4==IntPtr.Zero)
						return;
					Helper.SplitItemID(ref temp1,ref temp2,temp4,lpMalloc);
					if(temp1!=IntPtr.Zero)
						lpMalloc.Free(temp1);
					temp3=Helper.CopyITEMID(lpMalloc,temp2);
					lpMalloc.Free(temp4);
				}
			
				byte *szDisplayName=stackalloc byte[1000];
				Helper.GetName(currentlpsf,temp3,		
					DisplayNameFlags.InFolder | DisplayNameFlags.ForParsing,
					(IntPtr)szDisplayName,lpMalloc);

				ItemAttributes attrGA = (ItemAttributes)
					(ItemAttributes.Folder | 
					ItemAttributes.FileSystem | 
					ItemAttributes.Stream);
				
				currentlpsf.GetAttributesOf(1,(IntPtr)(&temp3),ref attrGA);
				
				// The pattern filter applies only to non-folders, and is skipped entirely when the
				// pattern is "*.*". A rejected item ID is freed in the else branch.
				if(!FilePatternSpecified || 
					Win32.PathMatchSpec((IntPtr)szDisplayName,m_filePattern) ||
					IsFolder(attrGA) )	
				{
					if(this.m_style==(int)Win32.ControlStyles.LVS_REPORT)
						AddItem(temp3,true);
					else if(this.m_style==4)
						AddItemThumbView(temp3);
					else
						AddItem(temp3);

					this.Sort(autoSort);
				}
				else
					lpMalloc.Free(temp3);
			}
			else if(temp1!=IntPtr.Zero)
				lpMalloc.Free(temp1);
		}

		bool FilePatternSpecified
		{
			get
			{
				// This is an exact, case-sensitive string comparison, so "*.*" disables filtering
				// but "*.* " does not.
				return m_filePattern!="*.*";
			}
		}
		
		/// <summary>
		/// Refreshes only when lpi names the current folder. For the desktop, lpi is compared
		/// byte-for-byte with the desktop's own ID list, checking the total size first and then the
		/// memory.
		/// </summary>
		void UpdateDir(IntPtr lpi)
		{
			bool equal=false;
			if(currentfolder==Win32.NULL) //We must be Desktop
			{
				IntPtr desktopPIDL=IntPtr.Zero;
				Win32.SHGetSpecialFolderLocation(this.hWnd,Win32.CSIDL_DESKTOP,
					ref desktopPIDL);
				if(Helper.TotalSize(desktopPIDL)==Helper.TotalSize(lpi)
					&& Helper.CompareMemory(desktopPIDL,lpi,Helper.TotalSize(lpi)))
					equal=true;
				if(desktopPIDL!=IntPtr.Zero)
					lpMalloc.Free(desktopPIDL);
			}
			else if(lpi==currentfolder || desktop.CompareIDs(0,lpi,currentfolder)==0)
				equal=true;

			if(equal)
				RefreshInt();
		}
		
		/// <summary>
		/// A saved width wins over the current one. Otherwise a current width of 0 becomes 100 and
		/// is saved. For example, ("Size",0) returns 100, and a later ("Size",80) still returns
		/// 100.
		/// </summary>
		int GetSavedColumnWidth(string colName,int currWidth)
		{
			if(this.colWidthMap.ContainsKey(colName))
				return (int)colWidthMap[colName];

			if(currWidth==0)
				currWidth=100;
			
			colWidthMap[colName]=currWidth;
			
			return currWidth;
		}

		/// <summary>
		/// A width of -1 means the width is read from the header. The map key is the header text,
		/// so columns with the same text share one saved width.
		/// </summary>
		unsafe void OnColumnResize(int iItem, int width)
		{
			byte *lpBuffer2=stackalloc byte[1000];

			HDITEM hDitem=new HDITEM();
			hDitem.mask=HDITEM.HDITEM_MASK.TEXT;
			if(width==-1)
				hDitem.mask|=HDITEM.HDITEM_MASK.WIDTH;
			hDitem.pszText=(IntPtr)lpBuffer2;
			hDitem.cchTextMax=260;
			this.GetItem(GetHeaderCtrl(),iItem,ref hDitem);

			if(width==-1)
				width=hDitem.cxy;
			this.colWidthMap[Marshal.PtrToStringAuto((IntPtr)lpBuffer2)]=width;
		}

		/// <summary>
		/// The pidl must be relative to the current folder, since currentlpsf compares it. Custom
		/// items are skipped, and -1 means no match.
		/// </summary>
		unsafe int GetitemFromPidl(IntPtr pidl)
		{
			int nCount=this.GetItemCount();
			LVITEMDATA *litem;
			int i;
			for(i=0;i<nCount;i++)
			{
				litem=(LVITEMDATA*)GetItemData(i);
				if(IS_CUSTOM(litem))
					continue;
				if(currentlpsf.CompareIDs(0,litem->lpi,pidl)==0)
					break;
			}
			if(i==nCount) //Not present
				return -1; 
			return i;
		}

		/// <summary>
		/// Loads the shortcut file that lpiLnk points to and resolves it with no search and no UI.
		/// It returns the target's ID list only when the target is a folder; on success the list is
		/// not freed here.
		/// </summary>
		unsafe IntPtr GetTargetFolderForShortcut(IntPtr lpiLnk)
		{
			int hr;
			IShellLinkA psl=null;
			IPersistFile ppf=null;
			IntPtr lpifq=Win32.NULL;
			SHFILEINFO sfi = new SHFILEINFO();
			ItemAttributes attrGA;

			try
			{
				psl = new CLSID_ShellLink() as IShellLinkA;
				if(psl==null)return Win32.NULL;
				ppf=psl as IPersistFile;
				if(ppf==null)return Win32.NULL;

				byte *buffer=stackalloc byte[1000];

				if(Win32.SHGetPathFromIDList(lpiLnk,(IntPtr)buffer)==0)
					return IntPtr.Zero;
			
				hr=ppf.Load(Marshal.PtrToStringAuto((IntPtr)buffer),0);

				if(!Win32.SUCCEEDED(hr))
					return IntPtr.Zero;

				hr=psl.Resolve(this.hWnd,(uint)(Win32.LinkFlags.SLR_NOSEARCH | Win32.LinkFlags.SLR_NO_UI));

				if(!Win32.SUCCEEDED(hr))
					return IntPtr.Zero;

				hr=psl.GetIDList(ref lpifq);

				if(!Win32.SUCCEEDED(hr))
					return IntPtr.Zero;
			
				attrGA = (ItemAttributes)
					(ItemAttributes.Folder | 
					ItemAttributes.FileSystem | 
					ItemAttributes.Stream);
			
				// With ATTR_SPECIFIED, SHGetFileInfo asks only for the attributes preset in
				// dwAttributes.
				sfi.dwAttributes=(uint)attrGA;

				Win32.SHGetFileInfo(lpifq,0, ref sfi, 
					SHFILEINFO.Size, 
					(SHGFI.PIDL | SHGFI.ATTRIBUTES | SHGFI.ATTR_SPECIFIED));
				
				attrGA = (ItemAttributes)sfi.dwAttributes;
				// A target that is not a folder is freed and NULL is returned.
				if( !IsFolder(attrGA) )
				{
					lpMalloc.Free(lpifq);					
					lpifq=Win32.NULL;
				}
			}
			finally
			{
				ppf=null;
				psl=null;
			}
			
			return lpifq;
		}

		/// <summary>
		/// Lists non-directory files in the current path that match any ';'-separated, trimmed
		/// pattern. Hidden files are included only when m_shi is set. For "*.txt; *.doc", the
		/// folder is scanned once for each pattern.
		/// </summary>
		void AddPatternFiles()
		{
			this.dofiltering=false;
			IntPtr handle=IntPtr.Zero;
			WIN32_FIND_DATA data=new WIN32_FIND_DATA();
			string cpath=GetCurrentPath();
			if(cpath==string.Empty)return;
			
			Hashtable sc=new Hashtable(20);
			
			string[] fpsplit=m_filePattern.Split(';');
			string fp;
			foreach(string pattern in fpsplit)
			{
				fp=pattern.Trim();

				bool bZipFile=false;
				// With allowZipFolders set, a pattern ending in ".zip" (case-sensitive) sets
				// bZipFile, which keeps that pattern from adding any files.
				if(this.allowZipFolders && fp.EndsWith(".zip"))
					bZipFile=true;

				string temp=Path.Combine(cpath,"*.*");

				handle=Win32.FindFirstFile(temp,ref data);

				if(handle!=Win32.INVALID_HANDLE_VALUE)
				{
					do
					{
						if( (data.dwFileAttributes & (int)FileAttributes.Directory)==0 &&
							(m_shi || (data.dwFileAttributes & (int)FileAttributes.Hidden) ==0 ) )
						{
							// sc records names already added, so a file that matches two patterns
							// appears once.
							if(!sc.ContainsKey(data.cFileName) && Win32.PathMatchSpec(data.cFileName,fp) && !bZipFile)
							{
								IntPtr temp2=Helper.CreateFromPath(m_suid ? this.hWnd : IntPtr.Zero,currentlpsf,data.cFileName);
								if(temp2!=IntPtr.Zero)
								{
									if(this.m_style==(int)Win32.ControlStyles.LVS_REPORT)
										AddItem(temp2,filesystem);
									else if(this.m_style==4)
										AddItemThumbView(temp2);
									else
										AddItem(temp2);
								
									sc[data.cFileName]=null;
								}
							}							
						}
					}
					while(Win32.FindNextFile(handle,ref data)!=0);

					Win32.FindClose(handle);
				}
			}
		}

		/// <summary>
		/// Rebuilds the header by deleting every existing column and refilling columns from the
		/// first source that succeeds: IShellFolder2, then IShellDetails, then the fallback. Custom
		/// columns are appended last.
		/// </summary>
		void AddColumns()
		{
			int i=this.columns.Count+this.customColumns.Count;
			// Deleting from the highest index down keeps each remaining index valid.
			while(i--!=0)
				this.DeleteColumn(i);

			this.columns.Clear();

			if(!AddColumnsFromIShellFolder2())
				if(!AddColumnsFromIShellDetails())
					AddColumnsAdHoc();

			// Add custom columns
			for(int j=0;j<this.customColumns.Count;j++)
			{
				int k=this.columns.Count;
				CustomColInfo c=this.customColumns[j] as CustomColInfo;

				int width = GetSavedColumnWidth(c.name, c.cx);

				// Each custom column is inserted at columns.Count and added to columns, keeping
				// columns in header order for SortByColumnInt.
				InsertColumn(k++,c.name,c.fmt,width,-1);
				
				this.columns.Add(c);
			}
		} 
	}//end class
}//end namespace
