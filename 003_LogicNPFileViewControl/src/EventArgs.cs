/*
 * Event-data classes carry details from the file list control to the host's handlers. Each is
 * created only through an internal constructor, so outside code receives instances but cannot
 * build them. Handlers read and write plain public fields. The writable results a handler may
 * change are the drop effect, DoDefaultShellDropAction, Cancel, IconIndex and ShowDefault, and
 * each starts from a value set in its constructor.
 */
using System;
using System.ComponentModel;
namespace LogicNP.FileViewControl
{
	#region FileViewDragOverEventArgs

	/// <summary>
	/// Represents the method that will handle the FileViewDragOver event
	/// </summary>
	public delegate void FileViewDragOverEventHandler(object sender, FileViewDragOverEventArgs e);

	/// <summary>
	/// Effects starts as the effect passed in, and a handler may overwrite it because it is a
	/// public field rather than a read-only property.
	/// </summary>
	[Description("Provides data for the FileViewDragOver event")]
	public class FileViewDragOverEventArgs : EventArgs
	{
		[Description("Gets/sets the target drop effect in a dragdrop operation")]
		public System.Windows.Forms.DragDropEffects Effects;
		[Description("Gets the state of the Shift,Control and Alt keys and the mouse button")]
		public int KeyState;
		[Description("Gets the x-coordinate of the mouse pointer, in screen coordinate")]
		public int X;
		[Description("Gets the y-coordinate of the mouse pointer, in screen coordinate")]
		public int Y;
		[Description("Gets the item currently under the mouse pointer")]
		public ListItem Item;
		[Description("Gets the data object representing the data that is being dragged")]
		public FIVDataObject Data;
		/// <summary>
		/// Copies each argument into its field with no checks, so a null item or data object passes
		/// straight through to handlers.
		/// </summary>
		internal FileViewDragOverEventArgs(FIVDataObject data, System.Windows.Forms.DragDropEffects e, int ks, int x, int y, ListItem li)
		{
			Effects = e;
			KeyState = ks;
			X = x;
			Y = y;
			Item = li;
			Data = data;
		}
	}
	#endregion

	#region FileViewDragDropEventArgs

	/// <summary>
	/// Represents the method that will handle the FileViewDragDrop event
	/// </summary>
	public delegate void FileViewDragDropEventHandler(object sender, FileViewDragDropEventArgs e);
	/// <summary>
	/// Has the same shape as the drag-over data, but names its effect field Effect rather than
	/// Effects and adds the shell-drop switch.
	/// </summary>
	[Description("Provides data for the FileViewDragDrop event")]
	public class FileViewDragDropEventArgs : EventArgs
	{
		[Description("Gets or sets the target drop effect in a drag-and-drop operation")]
		public System.Windows.Forms.DragDropEffects Effect;
		[Description("Gets the state of the Shift,Control and Alt keys and the mouse button")]
		public int KeyState;
		[Description("Gets the x-coordinate of the mouse pointer, in screen coordinate")]
		public int X;
		[Description("Gets the y-coordinate of the mouse pointer, in screen coordinates.")]
		public int Y;
		[Description("Gets the item on which the drop occured")]
		public ListItem Item;
		[Description("Gets/sets whether the default shell drop action should be executed")]
		public bool DoDefaultShellDropAction;
		[Description("Gets the data object representing the data that is being dragged")]
		public FIVDataObject Data;
		internal FileViewDragDropEventArgs(FIVDataObject data, System.Windows.Forms.DragDropEffects e, int ks, int x, int y, ListItem li)
		{
			Effect = e;
			KeyState = ks;
			X = x;
			Y = y;
			Item = li;
			// Defaults to true, so a handler that leaves it untouched keeps the default shell
			// drop; only an explicit false opts out.
			DoDefaultShellDropAction = true;
			Data = data;
		}
	}
	#endregion

	#region PopupContextMenuEventArgs

	/// <summary>
	/// Represents the method that will handle the PopupContextMenu event.
	/// </summary>
	public delegate void PopupContextMenuEventHandler(object sender, PopupContextMenuEventArgs e);

	/// <summary>
	/// Inherits Cancel from CancelEventArgs; a handler sets it to true to ask that the menu not be
	/// shown.
	/// </summary>
	[Description("Provides data for the PopupContextMenu event")]
	public class PopupContextMenuEventArgs : CancelEventArgs
	{
		[Description("Gets the context menu which is about to be displayed")]
		public ShellContextMenu ShellMenu;
		[Description("Gets whether the context menu being shown is a background menu or the item menu")]
		public bool BackgroundMenu;

		internal PopupContextMenuEventArgs(ShellContextMenu ShellMenu, bool backgroundMenu)
		{
			// The parameter shares the field's name, so the this qualifier is what makes this
			// assign the field; without it the parameter would be assigned to itself.
			this.ShellMenu = ShellMenu;
			BackgroundMenu = backgroundMenu;
			// CancelEventArgs already starts Cancel as false; this line restates that default.
			Cancel = false;
		}
	}
	#endregion

	#region HeaderRightClickEventArgs

	/// <summary>
	/// Represents the method that will handle the HeaderRightClick event.
	/// </summary>
	public delegate void HeaderRightClickEventHandler(object sender, HeaderRightClickEventArgs e);

	[Description("Provides data for the HeaderRightClick event")]
	public class HeaderRightClickEventArgs : EventArgs
	{
		[Description("Gets the area of the header which was right-clicked")]
		public HeaderAreas HeaderArea;
		[Description("Gets the 0-based index of the column header which was right-clicked")]
		public int ColumnIndex;
		[Description("Gets the mouse coordinates at which the right-click occurred")]
		public System.Drawing.Point Point;

		internal HeaderRightClickEventArgs(HeaderAreas hArea, int cIndex, int x, int y)
		{
			HeaderArea = hArea;
			ColumnIndex = cIndex;
			// Point is a struct stored in a field, so its X and Y can be set in place; through a
			// property this would only change a copy and would not compile. It starts at (0,0)
			// before both are set.
			Point.X = x;
			Point.Y = y;
		}
	}
	#endregion

	#region ItemThumbnailEventArgs

	/// <summary>
	/// Represents the method that will handle the GetItemThumbnail event.
	/// </summary>
	public delegate void GetItemThumbnailEventHandler(object sender, GetItemThumbnailEventArgs e);

	[Description("Provides data for the HeaderRightClick event")]
	public class GetItemThumbnailEventArgs : EventArgs
	{
		public ListItem Item;
		/// <summary>
		/// Starts at -1, which is not a valid 0-based index, and that marks that no icon index has
		/// been chosen.
		/// </summary>
		public int IconIndex;
		/// <summary>
		/// Starts as true; a handler clears it to take over from the default thumbnail.
		/// </summary>
		public bool ShowDefault;

		internal GetItemThumbnailEventArgs(ListItem Item)
		{
			this.Item = Item;
			ShowDefault = true;
			IconIndex = -1;
		}
	}
	#endregion
}
