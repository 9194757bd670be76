/*
 * The public settings of FileView. Each is kept in the control's own field; settings that the
 * list view window holds as a style are applied to the window at once while the handle exists,
 * and by UpdateListStyles when the handle is created.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
	public partial class FileView : Control
	{
		/// <summary>
		/// The licence key a licence provider read for this control type; the run-time check of
		/// SMPM_CHECK_LICENSE verifies it.
		/// </summary>
		internal static string networkPath;
		private int itemPos;

		/// <summary>
		/// Writes the window styles and the extended list view styles that the settings stand for.
		/// </summary>
		internal void UpdateListStyles()
		{
			if (!IsHandleCreated)
				return;
			int type = m_style == 4 ? Win32.LVS_ICON : m_style;
			int add = type | Win32.LVS_SHAREIMAGELISTS | Win32.LVS_AUTOARRANGE;
			if (m_ale)
				add |= Win32.LVS_EDITLABELS;
			if (!hs)
				add |= Win32.LVS_SHOWSELALWAYS;
			if (!m_ams)
				add |= Win32.LVS_SINGLESEL;
			if (hideColumnHeaders)
				add |= Win32.LVS_NOCOLUMNHEADER;
			if (!columnHeadersClickable)
				add |= Win32.LVS_NOSORTHEADER;
			ModifyStyle(Win32.LVS_TYPEMASK | Win32.LVS_EDITLABELS | Win32.LVS_SHOWSELALWAYS | Win32.LVS_SINGLESEL |
				Win32.LVS_NOCOLUMNHEADER | Win32.LVS_NOSORTHEADER | Win32.LVS_ALIGNMASK, add | (int)iconArrangement, 0);

			int mask = Win32.LVS_EX_FULLROWSELECT | Win32.LVS_EX_GRIDLINES | Win32.LVS_EX_INFOTIP | Win32.LVS_EX_HEADERDRAGDROP |
				Win32.LVS_EX_TRACKSELECT | Win32.LVS_EX_FLATSB | Win32.LVS_EX_SUBITEMIMAGES | Win32.LVS_EX_ONECLICKACTIVATE |
				Win32.LVS_EX_TWOCLICKACTIVATE | Win32.LVS_EX_UNDERLINEHOT | Win32.LVS_EX_UNDERLINECOLD | Win32.LVS_EX_BORDERSELECT;
			int ex = (int)itemUnderliningStyle;
			if (m_frs)
				ex |= Win32.LVS_EX_FULLROWSELECT;
			if (m_sgl)
				ex |= Win32.LVS_EX_GRIDLINES;
			if (m_sit)
				ex |= Win32.LVS_EX_INFOTIP;
			if (m_hdd)
				ex |= Win32.LVS_EX_HEADERDRAGDROP;
			if (m_ts || hotTracking)
				ex |= Win32.LVS_EX_TRACKSELECT;
			if (m_fsb)
				ex |= Win32.LVS_EX_FLATSB;
			if (enableColumnIcons)
				ex |= Win32.LVS_EX_SUBITEMIMAGES;
			if (selectedItemHasBorder)
				ex |= Win32.LVS_EX_BORDERSELECT;
			if (itemActivationStyle == ItemActivationStyle.OneClickActivation)
				ex |= Win32.LVS_EX_ONECLICKACTIVATE;
			else if (itemActivationStyle == ItemActivationStyle.TwoClickActivation)
				ex |= Win32.LVS_EX_TWOCLICKACTIVATE;
			Win32.SendMessage(hWnd, Win32.LVM_SETEXTENDEDLISTVIEWSTYLE, (IntPtr)mask, (IntPtr)ex);
		}

		internal int ModifyStyle(int dwRemove, int dwAdd, int nFlags)
		{
			if (hWnd == IntPtr.Zero)
				return 0;
			int style = (int)Win32.GetWindowLongInt(hWnd, Win32.GWL_STYLE);
			int newstyle = (style & ~dwRemove) | dwAdd;
			if (style == newstyle)
				return 0;
			Win32.SetWindowLongInt(hWnd, Win32.GWL_STYLE, (IntPtr)newstyle);
			if (nFlags != 0)
				Win32.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, Win32.SWP_NOSIZE | Win32.SWP_NOMOVE | Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE | nFlags);
			return 1;
		}

		private void SetStyleFlag(ref bool field, bool value)
		{
			if (field == value)
				return;
			field = value;
			UpdateListStyles();
		}

		/// <summary>
		/// Sets a flag that decides which items the list holds, and fills the list again.
		/// </summary>
		private void SetFillFlag(ref bool field, bool value)
		{
			if (field == value)
				return;
			field = value;
			RefreshInt();
		}

		[Category("FileView Properties"), DefaultValue(ViewStyles.LargeIcon), Description("Gets/Sets the view style of FileView")]
		public ViewStyles ViewStyle
		{
			get { return (ViewStyles)m_style; }
			set { SetViewStyle(value); }
		}

		[Category("FileView Properties"), DefaultValue("*.*"), Description("Gets/Sets the pattern of the files shown, such as *.txt;*.doc")]
		public string FilePattern
		{
			get { return m_filePattern; }
			set
			{
				string pattern = (value == null || value.Trim().Length == 0) ? "*.*" : value;
				if (pattern == m_filePattern)
					return;
				m_filePattern = pattern;
				RefreshInt();
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Gets/Sets the file system path of the folder shown; an empty string for a folder outside the file system")]
		public string CurrentFolder
		{
			get { return GetCurrentPath(); }
			set
			{
				IntPtr pidl = Helper.CreateFromPath(m_suid ? hWnd : IntPtr.Zero, desktop, value);
				if (pidl == IntPtr.Zero)
					return;
				// Before the handle exists the folder becomes the one shown first.
				if (!IsHandleCreated)
				{
					if (startingfolder != IntPtr.Zero)
						lpMalloc.Free(startingfolder);
					startingfolder = pidl;
					return;
				}
				SetCurrentPIDL(pidl);
				lpMalloc.Free(pidl);
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string CurrentFolderDisplayName
		{
			get { return GetCurrentFolderDisplayName(); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PIDL CurrentPIDL
		{
			get { return new PIDL(currentfolder); }
			set { SetCurrentPIDL(value == null ? IntPtr.Zero : value.lpi); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PIDL StartingPIDL
		{
			get { return new PIDL(startingfolder); }
			set
			{
				if (startingfolder != IntPtr.Zero)
					lpMalloc.Free(startingfolder);
				startingfolder = Helper.ConcatPidls(Win32.NULL, value == null ? IntPtr.Zero : value.lpi);
			}
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether folders are shown")]
		public bool ShowFolders
		{
			get { return m_sf; }
			set { SetFillFlag(ref m_sf, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether hidden items are shown")]
		public bool ShowHiddenItems
		{
			get { return m_shi; }
			set { SetFillFlag(ref m_shi, value); }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether items outside the file system are shown")]
		public bool ShowSpecialFolders
		{
			get { return m_ssf; }
			set { SetFillFlag(ref m_ssf, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether zip files are shown as folders")]
		public bool AllowZipFolders
		{
			get { return allowZipFolders; }
			set { SetFillFlag(ref allowZipFolders, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether items show checkboxes")]
		public bool ShowCheckBoxes
		{
			get { return m_scb; }
			set { SetFillFlag(ref m_scb, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether items are shown in groups")]
		public bool EnableGroupView
		{
			get { return enabledGroupView; }
			set { SetFillFlag(ref enabledGroupView, value); }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether the items are sorted when they are added")]
		public bool AutoSort
		{
			get { return autoSort; }
			set
			{
				autoSort = value;
				Sort(autoSort);
			}
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether FileView follows changes in the folder shown")]
		public bool AutoUpdate
		{
			get { return m_au; }
			set
			{
				if (m_au == value)
					return;
				m_au = value;
				RegisterChangeNotify();
			}
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether items can be renamed")]
		public bool AllowItemRenaming
		{
			get { return m_ale; }
			set { SetStyleFlag(ref m_ale, value); }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether more than one item can be selected")]
		public bool AllowMultipleSelection
		{
			get { return m_ams; }
			set { SetStyleFlag(ref m_ams, value); }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether the selection is hidden while FileView has no focus")]
		public bool HideSelection
		{
			get { return hs; }
			set { SetStyleFlag(ref hs, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether the column headers are hidden")]
		public bool HideColumnHeaders
		{
			get { return hideColumnHeaders; }
			set { SetStyleFlag(ref hideColumnHeaders, value); }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether the column headers can be clicked")]
		public bool ColumnHeadersClickable
		{
			get { return columnHeadersClickable; }
			set { SetStyleFlag(ref columnHeadersClickable, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether the whole row of a selected item is highlighted")]
		public bool FullRowSelect
		{
			get { return m_frs; }
			set { SetStyleFlag(ref m_frs, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether grid lines are shown in the details view")]
		public bool ShowGridLines
		{
			get { return m_sgl; }
			set { SetStyleFlag(ref m_sgl, value); }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether infotips are shown")]
		public bool ShowInfoTips
		{
			get { return m_sit; }
			set { SetStyleFlag(ref m_sit, value); }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether columns can be reordered by dragging their headers")]
		public bool AllowColumnHeaderDragdrop
		{
			get { return m_hdd; }
			set { SetStyleFlag(ref m_hdd, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether an item is selected when the mouse rests on it")]
		public bool TrackSelect
		{
			get { return m_ts; }
			set { SetStyleFlag(ref m_ts, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether the item under the mouse is highlighted")]
		public bool HotTracking
		{
			get { return hotTracking; }
			set { SetStyleFlag(ref hotTracking, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether the scroll bars are flat")]
		public bool FlatScrollBar
		{
			get { return m_fsb; }
			set { SetStyleFlag(ref m_fsb, value); }
		}

		[Category("FileView Properties"), DefaultValue(false), Description("Gets/Sets whether icons are displayed for columns(sub-items).")]
		public bool EnableColumnIcons
		{
			get { return enableColumnIcons; }
			set { SetStyleFlag(ref enableColumnIcons, value); }
		}

		[Category("FileView Properties"), DefaultValue(AutoBoolean.False), Description("Gets/Sets whether selected items are drawn with a border")]
		public AutoBoolean SelectedItemHasBorder
		{
			get { return selectedItemHasBorder ? AutoBoolean.True : AutoBoolean.False; }
			set
			{
				bool border = value == AutoBoolean.True || (value == AutoBoolean.Auto && IS_COMCTL6);
				SetStyleFlag(ref selectedItemHasBorder, border);
			}
		}

		[Category("FileView Properties"), DefaultValue(ItemActivationStyle.NoActivation), Description("Gets/Sets the activation style of items")]
		public ItemActivationStyle ItemActivationStyle
		{
			get { return itemActivationStyle; }
			set
			{
				if (itemActivationStyle == value)
					return;
				itemActivationStyle = value;
				UpdateListStyles();
			}
		}

		[Category("FileView Properties"), DefaultValue(ItemUnderliningStyle.NoUnderlines), Description("Gets/Sets how item labels are underlined")]
		public ItemUnderliningStyle ItemUnderliningStyle
		{
			get { return itemUnderliningStyle; }
			set
			{
				if (itemUnderliningStyle == value)
					return;
				itemUnderliningStyle = value;
				UpdateListStyles();
			}
		}

		[Category("FileView Properties"), DefaultValue(IconArrangement.TopToBottom), Description("Gets/Sets the direction in which icons are arranged.")]
		public IconArrangement IconArrangement
		{
			get { return iconArrangement; }
			set
			{
				if (iconArrangement == value)
					return;
				iconArrangement = value;
				UpdateListStyles();
				if (IsHandleCreated)
					Win32.SendMessage(hWnd, Win32.LVM_ARRANGE, IntPtr.Zero, IntPtr.Zero);
			}
		}

		[Category("FileView Properties"), DefaultValue(FileViewDrawMode.Normal), Description("Gets/Sets whether DrawItem is raised for each item")]
		public FileViewDrawMode DrawMode
		{
			get { return drawMode; }
			set
			{
				if (drawMode == value)
					return;
				drawMode = value;
				Invalidate();
			}
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether items can be reordered by drag-dropping.")]
		public bool AllowDragDropItemOrdering
		{
			get { return allowDragDropItemOrdering; }
			set { allowDragDropItemOrdering = value; }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether folders open in FileView when double-clicked")]
		public bool AllowDiveIntoFolders
		{
			get { return m_adif; }
			set { m_adif = value; }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether files are opened when double-clicked")]
		public bool AllowFileExecution
		{
			get { return m_afe; }
			set { m_afe = value; }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether the shell context menus are shown")]
		public bool ShowContextMenus
		{
			get { return m_scm; }
			set { m_scm = value; }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether the background context menu is shown")]
		public bool ShowBackgroundMenu
		{
			get { return m_sbm; }
			set { m_sbm = value; }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether the shell may show dialogs")]
		public bool ShowUIDialogs
		{
			get { return m_suid; }
			set { m_suid = value; }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether keys such as Enter, Delete, F2 and Backspace act on the items")]
		public bool DefaultKeyHandling
		{
			get { return m_dkh; }
			set { m_dkh = value; }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether the sorted column is shaded")]
		public bool ShowSortColumnShaded
		{
			get { return showSortColumnShaded; }
			set
			{
				showSortColumnShaded = value;
				Invalidate();
			}
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether the list uses the system theme")]
		public bool EnableVistaTheme
		{
			get { return enableVistaTheme; }
			set
			{
				if (enableVistaTheme == value)
					return;
				enableVistaTheme = value;
				if (IsHandleCreated)
					Win32.SetWindowTheme(hWnd, value ? "explorer" : null, IntPtr.Zero);
			}
		}

		[Category("FileView Properties"), DefaultValue(DragDropSettings.UnRestricted), Description("Gets/Sets where items may be dragged and dropped")]
		public DragDropSettings DragDropSetting
		{
			get { return (DragDropSettings)dda; }
			set { dda = (int)value; }
		}

		[Category("FileView Properties"), DefaultValue(true), Description("Gets/Sets whether drag and drop is allowed")]
		public bool AllowDragDrop
		{
			get { return m_add; }
			set
			{
				if (m_add == value)
					return;
				m_add = value;
				RegisterDropTarget();
			}
		}

		[Category("FileView Properties"), DefaultValue(BorderStyles.Sunken), Description("Gets/Sets the border of FileView")]
		public BorderStyles BorderStyle
		{
			get { return (BorderStyles)wndStyle; }
			set { SetBorderStyle((short)value); }
		}

		[Category("FileView Properties"), DefaultValue(HeaderSortArrowImageStyles.Default), Description("Gets/Sets how the sorted column is marked in the header")]
		public HeaderSortArrowImageStyles HeaderSortArrowImageStyle
		{
			get { return (HeaderSortArrowImageStyles)m_hsb; }
			set { SetHeaderSortArrowImageStyle((int)value); }
		}

		[Category("FileView Properties"), Description("Gets/Sets the size of the thumbnails")]
		public Size ThumbnailSize
		{
			get { return new Size(thumbCX, thumbCY); }
			set
			{
				if (value.Width == thumbCX && value.Height == thumbCY)
					return;
				thumbCX = value.Width;
				thumbCY = value.Height;
				if (!IsHandleCreated)
					return;
				if (imlThumb != IntPtr.Zero)
					Win32.ImageList_Destroy(imlThumb);
				imlThumb = Win32.ImageList_Create(thumbCX, thumbCY, Win32.ILC_COLOR32 | Win32.ILC_MASK, 0, 5);
				fileTypeMap.Clear();
				if (m_style == 4)
				{
					LoadImageLists();
					RefreshInt();
				}
			}
		}

		[Browsable(false)]
		public Utilities Utilities
		{
			get { return utilities; }
		}

		[Browsable(false)]
		public int ItemCount
		{
			get { return GetItemCount(); }
		}

		[Browsable(false)]
		public int SelectedCount
		{
			get { return GetSelectedCount(); }
		}

		[Browsable(false)]
		public int ColumnCount
		{
			get { return GetColumnCount(); }
		}

		[Browsable(false)]
		public ListItem FirstSelectedItem
		{
			get { return GetListItem(FirstSelectedItemInt()); }
		}

		[Browsable(false)]
		public ListItem NextSelectedItem
		{
			get { return GetListItem(NextSelectedItemInt()); }
		}

		[Browsable(false)]
		public ListItem FocusedItem
		{
			get { return GetListItem(GetNextItem(-1, Win32.LVNI_FOCUSED)); }
		}

		[Browsable(false)]
		public IEnumerable CheckedItems
		{
			get
			{
				ArrayList items = new ArrayList();
				int count = GetItemCount();
				for (posChecked = 0; posChecked < count; posChecked++)
					if (GetCheck(posChecked))
						items.Add(new ListItem(this, posChecked));
				return items;
			}
		}

		[Browsable(false), Description("Enumerates items in the order that they are visible")]
		public IEnumerable PositionalItems
		{
			get
			{
				ArrayList items = new ArrayList();
				int count = GetItemCount();
				for (int i = 0; i < count; i++)
					items.Add(new ListItem(this, i));
				if (m_style != 1 && m_style != 3)
				{
					// Icon views place items freely: order them top to bottom, then left to right.
					items.Sort(new PositionComparer(this));
				}
				return items;
			}
		}

		private class PositionComparer : IComparer
		{
			private FileView list;

			internal PositionComparer(FileView list)
			{
				this.list = list;
			}

			public int Compare(object a, object b)
			{
				RECT ra = new RECT(), rb = new RECT();
				list.GetItemRect(((ListItem)a).index, ref ra, 0);
				list.GetItemRect(((ListItem)b).index, ref rb, 0);
				if (ra.top != rb.top)
					return ra.top.CompareTo(rb.top);
				return ra.left.CompareTo(rb.left);
			}
		}

		public ListItem GetListItem(int index)
		{
			if (index < 0 || index >= GetItemCount())
				return null;
			return new ListItem(this, index);
		}

		internal ListItem GetFirstItem()
		{
			itemPos = 0;
			return GetNextItem();
		}

		internal ListItem GetNextItem()
		{
			return GetListItem(itemPos++);
		}
	}
}
