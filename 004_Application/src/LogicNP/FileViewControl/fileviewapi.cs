using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace LogicNP.FileViewControl {
	/// <summary>
	/// Provides data for the ColumnAdd event
	/// </summary>
	[Description("Provides data for the ColumnAdd event")]
	public class ColumnAddEventArgs: EventArgs {
		/// <summary>
		/// Gets the name of the column
		/// </summary>
		[Description("Gets the name of the column")]
		public string ColumnName;
		/// <summary>
		/// Gets/sets whether the event should be cancelled
		/// </summary>
		[Description("Gets/sets whether the event should be cancelled")]
		public bool Cancel;
		internal ColumnAddEventArgs( string ColumnName, bool Cancel) {
			this.ColumnName=ColumnName;
			this.Cancel=Cancel;
		}
	}
	/// <summary>
	/// Provides data for the ColumnSort event
	/// </summary>
	[Description("Provides data for the ColumnSort event")]
	public class ColumnSortEventArgs: EventArgs {
		/// <summary>
		/// Gets the name of the column which is being sorted
		/// </summary>
		[Description("Gets the name of the column which is being sorted")]
		public string ColumnName;
		/// <summary>
		/// Gets the 0-based index of the column which is being sorted
		/// </summary>
		[Description("Gets the 0-based index of the column which is being sorted")]
		public int ColumnIndex;
		/// <summary>
		/// Gets/sets the type of sorting to be performed on the column
		/// </summary>
		[Description("Gets/sets the type of sorting to be performed on the column")]
		public SortMethods SortMethod;
		internal ColumnSortEventArgs(string ColumnName, int ColumnIndex) {
			this.ColumnName=ColumnName;
			this.ColumnIndex=ColumnIndex;
			this.SortMethod=SortMethods.DefaultSorting;
		}
	}
	/// <summary>
	/// Provides data for the CompareItems event
	/// </summary>
	[Description("Provides data for the CompareItems event")]
	public class CompareItemsEventArgs: EventArgs {
		/// <summary>
		/// Gets the first item to be compared
		/// </summary>
		[Description("Gets the first item to be compared")]
		public ListItem Item1;
		/// <summary>
		/// Gets the second item to be compared
		/// </summary>
		[Description("Gets the second item to be compared")]
		public ListItem Item2;
		/// <summary>
		/// Gets/Sets the result of the comparison
		/// </summary>
		[Description("Gets/Sets the result of the comparison")]
		public int Comparison;
		internal CompareItemsEventArgs(ListItem Item1, ListItem Item2) {
			this.Item1=Item1;
			this.Item2=Item2;
			this.Comparison=-1;
		}
	}
	/// <summary>
	/// Provides data for the GetInfoTip event
	/// </summary>
	[Description("Provides data for the GetInfoTip event")]
	public class GetInfoTipEventArgs: EventArgs {
		/// <summary>
		/// Gets the item for which the infotip is being displayed
		/// </summary>
		[Description("Gets the item for which the infotip is being displayed")]
		public ListItem Item;
		/// <summary>
		/// Gets/sets the infotip of the item
		/// </summary>
		[Description("Gets/sets the infotip of the item")]
		public string InfoTip;
		internal GetInfoTipEventArgs(ListItem Item,string InfoTip) {
			this.Item=Item;
			this.InfoTip=InfoTip;
		}
	}
	/// <summary>
	/// Provides data for the FileViewDragStart event
	/// </summary>
	[Description("Provides data for the FileViewDragStart event")]
	public class FileViewDragStartEventArgs: EventArgs {
		/// <summary>
		/// Gets/sets the allowed effects for the dragdrop operation
		/// </summary>
		[Description("Gets/sets the allowed effects for the dragdrop operation")]
		public System.Windows.Forms.DragDropEffects Effects;
		/// <summary>
		/// Gets the state of the Shift,Control and Alt keys and the mouse button
		/// </summary>
		[Description("Gets the state of the Shift,Control and Alt keys and the mouse button")]
		public int KeyState;
		/// <summary>
		/// Gets/sets whether the dragdrop operation should be cancelled
		/// </summary>
		[Description("Gets/sets whether the dragdrop operation should be cancelled")]
		public bool Cancel;
		/// <summary>
		/// Gets the data object representing the data that is being dragged
		/// </summary>
		[Description("Gets the data object representing the data that is being dragged")]
		public FileViewControl.FIVDataObject Data;
		internal FileViewDragStartEventArgs(FIVDataObject Data, System.Windows.Forms.DragDropEffects Effects, int KeyState) {
			this.Effects=Effects;
			this.KeyState=KeyState;
			this.Cancel=false;
			this.Data=Data;
		}
	}
	/// <summary>
	/// Provides data for the FileViewDragOver event
	/// </summary>
	[Description("Provides data for the FileViewDragOver event")]
	public class FileViewDragOverEventArgs: EventArgs {
		/// <summary>
		/// Gets/sets the target drop effect in a dragdrop operation
		/// </summary>
		[Description("Gets/sets the target drop effect in a dragdrop operation")]
		public System.Windows.Forms.DragDropEffects Effects;
		/// <summary>
		/// Gets the state of the Shift,Control and Alt keys and the mouse button
		/// </summary>
		[Description("Gets the state of the Shift,Control and Alt keys and the mouse button")]
		public int KeyState;
		/// <summary>
		/// Gets the x-coordinate of the mouse pointer, in screen coordinate
		/// </summary>
		[Description("Gets the x-coordinate of the mouse pointer, in screen coordinate")]
		public int X;
		/// <summary>
		/// Gets the y-coordinate of the mouse pointer, in screen coordinate
		/// </summary>
		[Description("Gets the y-coordinate of the mouse pointer, in screen coordinate")]
		public int Y;
		/// <summary>
		/// Gets the item currently under the mouse pointer
		/// </summary>
		[Description("Gets the item currently under the mouse pointer")]
		public ListItem Item;
		/// <summary>
		/// Gets the data object representing the data that is being dragged
		/// </summary>
		[Description("Gets the data object representing the data that is being dragged")]
		public FileViewControl.FIVDataObject Data;
		internal FileViewDragOverEventArgs(FIVDataObject Data,
            System.Windows.Forms.DragDropEffects Effects, 
			int KeyState,int X, int Y, ListItem Item) {
			this.Effects=Effects;
			this.KeyState=KeyState;
			this.X=X;
			this.Y=Y;
			this.Item=Item;
			this.Data=Data;
		}
	}
	/// <summary>
	/// Provides data for the FileViewDragDrop event
	/// </summary>
	[Description("Provides data for the FileViewDragDrop event")]
	public class FileViewDragDropEventArgs: EventArgs {
		/// <summary>
		/// Gets or sets the target drop effect in a drag-and-drop operation
		/// </summary>
		[Description("Gets or sets the target drop effect in a drag-and-drop operation")]
		public System.Windows.Forms.DragDropEffects Effect;
		/// <summary>
		/// Gets the state of the Shift,Control and Alt keys and the mouse button
		/// </summary>
		[Description("Gets the state of the Shift,Control and Alt keys and the mouse button")]
		public int KeyState;
		/// <summary>
		/// Gets the x-coordinate of the mouse pointer, in screen coordinate
		/// </summary>
		[Description("Gets the x-coordinate of the mouse pointer, in screen coordinate")]
		public int X;
		/// <summary>
		/// Gets the y-coordinate of the mouse pointer, in screen coordinates.
		/// </summary>
		[Description("Gets the y-coordinate of the mouse pointer, in screen coordinates.")]
		public int Y;
		/// <summary>
		/// Gets the item on which the drop occured
		/// </summary>
		[Description("Gets the item on which the drop occured")]
		public ListItem Item;
		/// <summary>
		/// Gets/sets whether the default shell drop action should be executed
		/// </summary>
		[Description("Gets/sets whether the default shell drop action should be executed")]
		public bool DoDefaultShellDropAction;
		/// <summary>
		/// Gets the data object representing the data that is being dragged
		/// </summary>
		[Description("Gets the data object representing the data that is being dragged")]
		public FileViewControl.FIVDataObject Data;
		internal FileViewDragDropEventArgs(FIVDataObject Data, System.Windows.Forms.DragDropEffects Effect, int KeyState,int X, int Y, ListItem Item) {
			this.Effect=Effect;
			this.KeyState=KeyState;
			this.X=X;
			this.Y=Y;
			this.Item=Item;
			this.DoDefaultShellDropAction=true;
			this.Data=Data;
		}
	}
	/// <summary>
	/// Provides data for the PopupContextMenu event
	/// </summary>
	[Description("Provides data for the PopupContextMenu event")]
	public class PopupContextMenuEventArgs: CancelEventArgs {
		/// <summary>
		/// Gets the context menu which is about to be displayed
		/// </summary>
		[Description("Gets the context menu which is about to be displayed")]
		public ShellContextMenu ShellMenu;
		/// <summary>
		/// Gets whether the context menu being shown is a background menu or the item menu
		/// </summary>
		[Description("Gets whether the context menu being shown is a background menu or the item menu")]
		public bool BackgroundMenu;
		internal PopupContextMenuEventArgs(ShellContextMenu ShellMenu, bool BackgroundMenu) {
			this.ShellMenu=ShellMenu;
			this.BackgroundMenu=BackgroundMenu;
			this.Cancel=false;
		}
	}
	/// <summary>
	/// Provides data for the HeaderRightClick event
	/// </summary>
	[Description("Provides data for the HeaderRightClick event")]
	public class HeaderRightClickEventArgs: EventArgs  {
		/// <summary>
		/// Gets the area of the header which was right-clicked
		/// </summary>
		[Description("Gets the area of the header which was right-clicked")]
		public HeaderAreas HeaderArea;
		/// <summary>
		/// Gets the 0-based index of the column header which was right-clicked
		/// </summary>
		[Description("Gets the 0-based index of the column header which was right-clicked")]
		public int ColumnIndex;
		/// <summary>
		/// Gets the mouse coordinates at which the right-click occurred
		/// </summary>
		[Description("Gets the mouse coordinates at which the right-click occurred")]
		public System.Drawing.Point Point;
		internal HeaderRightClickEventArgs(HeaderAreas HeaderArea,int ColumnIndex,
			int X,int Y) {
			this.HeaderArea=HeaderArea;
			this.ColumnIndex=ColumnIndex;
			this.Point.X=X;
			this.Point.Y=Y;
		}
	}
	/// <summary>
	/// Provides data for the Initialize event
	/// </summary>
	[Description("Provides data for the Initialize event")]
	public class InitializeEventArgs: EventArgs {
		/// <summary>
		/// Gets the starting/initial path of FileView
		/// </summary>
		[Description("Gets the starting/initial path of FileView")]
        public string Path=null;
		/// <summary>
		/// Gets the starting/initial PIDL of FileView
		/// </summary>
		[Description("Gets the starting/initial PIDL of FileView")]
        public PIDL PIDL=null;
		internal InitializeEventArgs() {}
        internal PIDL ResolvePidl(IShellFolder desktop) {
            if (Path != null) {
                IntPtr absolutePIDL=Helper.CreateFromPath(IntPtr.Zero, desktop, Path);

                if (absolutePIDL!=IntPtr.Zero)
                    return new PIDL(absolutePIDL);
            }
			return this.PIDL;
		}
	}
	/// <summary>
	/// Provides data for the HeaderRightClick event
	/// </summary>
    [Description("Provides data for the HeaderRightClick event")]
    public class GetItemThumbnailEventArgs : EventArgs {
        public ListItem Item;
        public int IconIndex;
        public bool ShowDefault;

        internal GetItemThumbnailEventArgs(ListItem Item) {
            this.Item=Item;
            this.ShowDefault=true;
            this.IconIndex=-1;
        }
    }
	public class DrawItemEventArgs: EventArgs  {
        IntPtr hDC;
        internal ListItem item;
        internal Font font;
        internal bool drawDefault;

        internal DrawItemEventArgs(ListItem Item, IntPtr hDC) {
            drawDefault=true;
            this.item=Item;
            this.hDC=hDC;
        }

        public ListItem Item {
            get { return item; }
        }

        public bool DrawDefault {
            get { return drawDefault; }
            set { drawDefault=value; }
        }

        public Font Font {
            get { return font; }
            set { 
                if (font!=null)
                    font.Dispose();

                font=value; 
            }
        }
    }
}
