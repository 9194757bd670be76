namespace LogicNP.FileViewControl
{
	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing;

	/// <summary>
	/// Provides data for the FileViewDragDrop event.
	/// </summary>
	[Description("Provides data for the FileViewDragDrop event")]
	public class FileViewDragDropEventArgs : EventArgs
	{
		/// <summary>
		/// The target drop effect(s);
		/// </summary>
		[Description("Gets or sets the target drop effect in a drag-and-drop operation")]
		public System.Windows.Forms.DragDropEffects Effect;

		/// <summary>
		/// The state of the shift,control and alt keys plus mouse button.
		/// </summary>
		[Description("Gets the state of the Shift,Control and Alt keys and the mouse button")]
		public int KeyState;
		
		/// <summary>
		/// The x-coordinate of the mouse cursor, in screen coordinates
		/// </summary>
		[Description("Gets the x-coordinate of the mouse pointer, in screen coordinate")]
		public int X;
		
		/// <summary>
		/// The y-coordinate of the mouse cursor, in screen coordinates
		/// </summary>
		[Description("Gets the y-coordinate of the mouse pointer, in screen coordinates.")]
		public int Y;

		/// <summary>
		/// The item which was being dragged over at time of mouse release.
		/// </summary>
		[Description("Gets the item on which the drop occured")]
		public ListItem Item;

		/// <summary>
		/// Used to indicate whether the default shell drop action should be executed.
		/// </summary>
		[Description("Gets/sets whether the default shell drop action should be executed")]
		public bool DoDefaultShellDropAction;

		/// <summary>
		/// Used to indicate the DataObject.
		/// </summary>
		[Description("Gets the data object representing the data that is being dragged")]
		public FIVDataObject Data;

		/// <summary>
		/// Parameter order differs from field order: data comes first here but is assigned last.
		/// Item holds whatever li is passed, which is stored unchanged and may be null.
		/// </summary>
		internal FileViewDragDropEventArgs(FIVDataObject data,
											System.Windows.Forms.DragDropEffects e, 
											int ks,int x,int y, ListItem li)
		{
			// Effect is a public field, so a handler may overwrite the value copied from e.
			this.Effect		= e;
			this.KeyState	= ks;
			this.X			= x;
			this.Y			= y;
			this.Item		= li;
			// Defaults to true, so the shell's own drop handling still runs unless a handler
			// clears this flag.
			this.DoDefaultShellDropAction = true;
			this.Data = data;
		}
	}

	/// <summary>
	/// Provides data for the PopupContextMenu event.
	/// </summary>
	[Description("Provides data for the PopupContextMenu event")]
	public class PopupContextMenuEventArgs : CancelEventArgs
	{
		/// <summary>
		/// Expose the right-click context menu
		/// </summary>
		[Description("Gets the context menu which is about to be displayed")]
		public ShellContextMenu ShellMenu;
		/// <summary>
		/// True if the menu being shown is the background menu; false if it is an item's menu.
		/// </summary>
		[Description("Gets whether the context menu being shown is a background menu or the item menu")]
		public bool BackgroundMenu;

		/// <summary>
		/// BackgroundMenu is true for the background menu and false for an item's menu.
		/// </summary>
		internal PopupContextMenuEventArgs(ShellContextMenu ShellMenu, bool backgroundMenu)
		{
			this.ShellMenu = ShellMenu;
			this.BackgroundMenu = backgroundMenu;
			// Starts uncancelled, so the menu is shown unless a handler sets Cancel to true.
			this.Cancel = false;
		}
	}

	/// <summary>
	/// Provides data for the HeaderRightClick event.
	/// </summary>
	[Description("Provides data for the HeaderRightClick event")]
	public class HeaderRightClickEventArgs : EventArgs
	{
		/// <summary>
		/// The area of the header which was right-clicked
		/// </summary>
		[Description("Gets the area of the header which was right-clicked")]
		public HeaderAreas HeaderArea;
		[Description("Gets the 0-based index of the column header which was right-clicked")]
		public int ColumnIndex;
		[Description("Gets the mouse coordinates at which the right-click occurred")]
		public Point Point;

		/// <summary>
		/// ColumnIndex is stored as given, with no range check against the header's columns.
		/// </summary>
		internal HeaderRightClickEventArgs(HeaderAreas hArea, int cIndex, int x, int y)
		{
			this.HeaderArea = hArea;
			this.ColumnIndex = cIndex;
			// Point is a struct field, so its X and Y are assigned in place on this instance; the
			// point keeps the raw x and y passed in.
			this.Point.X = x;
			this.Point.Y = y;
		}
	}
	/// <summary>
	/// Provides data for the GetItemThumbnail event.
	/// </summary>
	[Description("Provides data for the HeaderRightClick event")]
	public class GetItemThumbnailEventArgs : EventArgs
	{
		///<summary>Gets the item for which the thumbnail is required</summary>
		public ListItem Item;
		///<summary>Sets the zero-based index of the image to use as the thumbnail; -1 if not set</summary>
		public int IconIndex;
		///<summary>Gets/sets whether the default thumbnail should also be shown.</summary>
		public bool ShowDefault;


		/// <summary>
		/// Starts with IconIndex at -1, meaning no thumbnail image chosen, and ShowDefault true, so
		/// an unhandled event leaves the default thumbnail in place.
		/// </summary>
		internal GetItemThumbnailEventArgs(ListItem Item)
		{
			this.Item = Item;
			ShowDefault = true;
			IconIndex = -1;
		}
	}
}
