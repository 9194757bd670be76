/*
 * Connects the native list view to .NET code: it adds icons to native image lists and turns native
 * callbacks (column adds and sorts, label edits, shell commands, info tips, drag and drop, context
 * menus) into managed events. Each public event here stores its handlers in a private delegate
 * field. The private helpers build an event args object, often wrapping an item index in a
 * ListItem, invoke a delegate field, then read back Cancel, Effects, Label or similar values for
 * the caller. Native strings arrive as pointers and are converted with Marshal.PtrToStringAuto
 * before handlers see them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LogicNP.FileViewControl;

public partial class FileView : Control
{
	/// <summary>
	/// Returns the index the native image list assigns to the new image. The Large, Small and
	/// Thumbnail cases pass the icon to ImageList_AddIcon on three different image list handles.
	/// The framed and remaining cases first turn the icon into a bitmap and add that to the
	/// desktopFolder list instead.
	/// </summary>
	[Description("Adds a custom icon to the specified imagelist")]
	public int AddCustomIcon(Icon icon, FileViewImageLists imageList)
	{
		// Every branch overwrites this value, so the -1 reaches the caller only if the native add
		// call itself returns -1.
		int num = -1;
		if (imageList == FileViewImageLists.Large)
		{
			num = Application.NativeMethods.ImageList_AddIcon(editHandle, icon.Handle);
		}
		else if (imageList == FileViewImageLists.Small)
		{
			num = Application.NativeMethods.ImageList_AddIcon(folderListing, icon.Handle);
		}
		else if (imageList == FileViewImageLists.Thumbnail)
		{
			num = Application.NativeMethods.ImageList_AddIcon(desktopFolder, icon.Handle);
		}
		else if (imageList == FileViewImageLists.ThumbnailFramed)
		{
			// The framed thumbnail is built as a bitmap from the icon handle and added with a
			// color key, so pixels in DefaultMaskColor become transparent.
			IntPtr bitmap = GetFolderPidl(icon.Handle);
			num = Application.NativeMethods.ImageList_AddMasked(desktopFolder, bitmap, Application.NativeMethods.DefaultMaskColor);
			// ImageList_AddMasked copies the bitmap into the list, so the temporary GDI bitmap is
			// deleted here to avoid leaking a handle on every call.
			Application.NativeMethods.DeleteObject(bitmap);
		}
		else
		{
			// Any other enum value gets a bitmap plus a separate mask bitmap; both are copied by
			// ImageList_Add and are freed right after.
			IntPtr bitmap = CreateBitmapFromIcon(icon.Handle);
			IntPtr maskBitmap = CreateMaskBitmap();
			num = Application.NativeMethods.ImageList_Add(desktopFolder, bitmap, maskBitmap);
			Application.NativeMethods.DeleteObject(bitmap);
			Application.NativeMethods.DeleteObject(maskBitmap);
		}
		return num;
	}

	[Description("Occurs when two items shown in FileView should be compared(used for custom sorting)")]
	public event CompareItemsEventHandler CompareItems
	{
		// Synchronized on an instance accessor locks the FileView object itself, so adds and
		// removes from different threads cannot lose handlers. Every event accessor below uses the
		// same pattern.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			compareItems += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			compareItems -= value;
		}
	}

	[Description("Occurs when the mouse moves over a  contextmenu item")]
	public event ContextMenuHintEventHandler ContextMenuHint
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			contextMenuHint += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			contextMenuHint -= value;
		}
	}

	[Description("Occurs when the current folder change")]
	public event CurrentFolderChangedEventHandler CurrentFolderChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			currentFolderChanged += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			currentFolderChanged -= value;
		}
	}

	[Description("Occurs before a shell command like Cut,Copy,etc is executed on an item")]
	public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			beforeShellCommandExecute += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			beforeShellCommandExecute -= value;
		}
	}

	[Description("Occurs before the item infotip is displayed, allowing you to change the default infotip")]
	public event GetInfoTipEventHandler GetInfoTip
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			getInfoTip += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			getInfoTip -= value;
		}
	}

	[Description("Occurs when a dragdrop operation is initiated")]
	public event FileViewDragStartEventHandler FileViewDragStart
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			fileViewDragStart += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			fileViewDragStart -= value;
		}
	}

	[Description("Occurs when an object is dragged over the control's bounds")]
	public event FileViewDragOverEventHandler FileViewDragOver
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			fileViewDragOver += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			fileViewDragOver -= value;
		}
	}

	[Description("Occurs when a drag-and-drop operation is completed")]
	public event FileViewDragDropEventHandler FileViewDragDrop
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			fileViewDragDrop += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			fileViewDragDrop -= value;
		}
	}

	[Description("Occurs before the background or the item context menu is displayed")]
	public event PopupContextMenuEventHandler PopupContextMenu
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			popupContextMenu += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			popupContextMenu -= value;
		}
	}

	public event HeaderRightClickEventHandler HeaderRightClick
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			headerRightClick += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			headerRightClick -= value;
		}
	}

	/// <summary>
	/// Fires the afterFill delegate with empty args; nothing is read back.
	/// </summary>
	private void RaiseSelectionChanged()
	{
		afterFill?.Invoke(this, EventArgs.Empty);
	}

	private void RaiseItemSelected(int itemIndex)
	{
		FileViewEventArgs fileViewEventArgs = new FileViewEventArgs(new ListItem(this, itemIndex));
		afterItemAdd?.Invoke(this, fileViewEventArgs);
	}

	private void RaiseItemChanged(int itemIndex)
	{
		FileViewEventArgs fileViewEventArgs = new FileViewEventArgs(new ListItem(this, itemIndex));
		afterSelectionChange?.Invoke(this, fileViewEventArgs);
	}

	private void RaiseBackgroundClicked(int x, int y)
	{
		BackgroundClickedEventArgs backgroundClickedEventArgs = new BackgroundClickedEventArgs(x, y);
		backgroundRightClick?.Invoke(this, backgroundClickedEventArgs);
	}

	/// <summary>
	/// Overload for native callers: converts the column name pointer, then takes the same path as
	/// the string overload.
	/// </summary>
	private bool RaiseColumnAdd(IntPtr columnNamePtr, bool defaultColumn)
	{
		string columnName = Marshal.PtrToStringAuto(columnNamePtr);
		return RaiseColumnAdd(columnName, defaultColumn);
	}

	/// <summary>
	/// Returns true when a handler sets Cancel, so the caller can skip adding the column.
	/// </summary>
	private bool RaiseColumnAdd(string columnName, bool defaultColumn)
	{
		ColumnAddEventArgs columnAddEventArgs = new ColumnAddEventArgs(columnName, defaultColumn);
		beforeColumnAdd?.Invoke(this, columnAddEventArgs);
		return columnAddEventArgs.Cancel;
	}

	/// <summary>
	/// Handlers may replace SortMethod; the value left after they run is returned as an int for the
	/// native sort.
	/// </summary>
	private int RaiseColumnSort(string columnName, int sortMethod)
	{
		ColumnSortEventArgs columnSortEventArgs = new ColumnSortEventArgs(columnName, sortMethod);
		beforeColumnSort?.Invoke(this, columnSortEventArgs);
		return (int)columnSortEventArgs.SortMethod;
	}

	private void RaiseViewChanged()
	{
		beforeFill?.Invoke(this, EventArgs.Empty);
	}

	private void RaiseItemActivate(int itemIndex)
	{
		FileViewEventArgs fileViewEventArgs = new FileViewEventArgs(new ListItem(this, itemIndex));
		beforeItemDelete?.Invoke(this, fileViewEventArgs);
	}

	/// <summary>
	/// Cancel-style helpers like this one return true only if some handler set Cancel; with no
	/// subscribers the args keep their initial Cancel value.
	/// </summary>
	private bool RaiseItemOpening(int itemIndex)
	{
		FileViewCancelEventArgs fileViewCancelEventArgs = new FileViewCancelEventArgs(new ListItem(this, itemIndex));
		beforeSelectionChange?.Invoke(this, fileViewCancelEventArgs);
		return fileViewCancelEventArgs.Cancel;
	}

	private bool RaiseItemClosing(int itemIndex)
	{
		FileViewCancelEventArgs fileViewCancelEventArgs = new FileViewCancelEventArgs(new ListItem(this, itemIndex));
		beforeFocusedItemChange?.Invoke(this, fileViewCancelEventArgs);
		return fileViewCancelEventArgs.Cancel;
	}

	/// <summary>
	/// Returns the whole args object rather than a flag, so the caller can read both the possibly
	/// changed label and any cancel setting.
	/// </summary>
	private ItemLabelEditEventArgs RaiseItemLabelEditing(string label, int itemIndex)
	{
		ItemLabelEditEventArgs itemLabelEditEventArgs = new ItemLabelEditEventArgs(new ListItem(this, itemIndex), label);
		beforeLabelEdit?.Invoke(this, itemLabelEditEventArgs);
		return itemLabelEditEventArgs;
	}

	private void RaiseCustomMenuItemSelect(int itemIndex, int menuItemId, string menuItemText)
	{
		CustomContextMenuItemSelectEventArgs customContextMenuItemSelectEventArgs = new CustomContextMenuItemSelectEventArgs(new ListItem(this, itemIndex), menuItemId, menuItemText);
		customContextMenuItemSelect?.Invoke(this, customContextMenuItemSelectEventArgs);
	}

	/// <summary>
	/// A null pointer becomes an empty label, and the third constructor argument records that no
	/// text was supplied. If a handler sets CancelEdit the result is forced to an empty string;
	/// otherwise whatever Label the handlers left is returned.
	/// </summary>
	private string ResolveItemLabel(IntPtr labelPtr, int itemIndex)
	{
		string label = ((labelPtr != IntPtr.Zero) ? Marshal.PtrToStringAuto(labelPtr) : string.Empty);
		ItemLabelEditEventArgs itemLabelEditEventArgs = new ItemLabelEditEventArgs(new ListItem(this, itemIndex), label, labelPtr == IntPtr.Zero);
		afterLabelEdit?.Invoke(this, itemLabelEditEventArgs);
		if (itemLabelEditEventArgs.CancelEdit)
		{
			itemLabelEditEventArgs.Label = string.Empty;
		}
		return itemLabelEditEventArgs.Label;
	}

	private bool RaiseItemDeleting(int itemIndex)
	{
		FileViewCancelEventArgs fileViewCancelEventArgs = new FileViewCancelEventArgs(new ListItem(this, itemIndex));
		itemChecking?.Invoke(this, fileViewCancelEventArgs);
		return fileViewCancelEventArgs.Cancel;
	}

	private void RaiseItemRenamed(int itemIndex)
	{
		FileViewEventArgs fileViewEventArgs = new FileViewEventArgs(new ListItem(this, itemIndex));
		itemClick?.Invoke(this, fileViewEventArgs);
	}

	private bool RaiseItemCopying(int itemIndex)
	{
		FileViewCancelEventArgs fileViewCancelEventArgs = new FileViewCancelEventArgs(new ListItem(this, itemIndex));
		itemDblClick?.Invoke(this, fileViewCancelEventArgs);
		return fileViewCancelEventArgs.Cancel;
	}

	private bool RaiseItemMoving(int itemIndex)
	{
		FileViewCancelEventArgs fileViewCancelEventArgs = new FileViewCancelEventArgs(new ListItem(this, itemIndex));
		itemRightClick?.Invoke(this, fileViewCancelEventArgs);
		return fileViewCancelEventArgs.Cancel;
	}

	/// <summary>
	/// Backs custom sorting: the handler writes Comparison, and that integer is returned to the
	/// sort routine as the order of the first item relative to the second.
	/// </summary>
	private int CompareListItems(int firstItemIndex, int secondItemIndex)
	{
		CompareItemsEventArgs compareItemsEventArgs = new CompareItemsEventArgs(new ListItem(this, firstItemIndex), new ListItem(this, secondItemIndex));
		compareItems?.Invoke(this, compareItemsEventArgs);
		return compareItemsEventArgs.Comparison;
	}

	private void RaiseContextMenuHint(IntPtr hintPtr)
	{
		string itemString = Marshal.PtrToStringAuto(hintPtr);
		ContextMenuHintEventArgs contextMenuHintEventArgs = new ContextMenuHintEventArgs(itemString);
		contextMenuHint?.Invoke(this, contextMenuHintEventArgs);
	}

	/// <summary>
	/// After raising CurrentFolderChanged, invokes two methods through reflection, each on its own
	/// target object with ParentWindow as the only argument. Each call needs the target object, its
	/// MethodInfo and a not-disposed control.
	/// </summary>
	private void NotifyFolderChanged()
	{
		currentFolderChanged?.Invoke(this, EventArgs.Empty);
		if (!isDisposed)
		{
			object obj = parentControl;
			if (obj != null)
			{
				MethodInfo methodInfo = beforeSortMethod;
				if (methodInfo != null)
				{
					object[] parameters = new object[1] { ParentWindow };
					methodInfo.Invoke(obj, parameters);
				}
			}
		}
		// isDisposed is checked again because the event handlers or the first reflective call may
		// dispose the control.
		if (!isDisposed)
		{
			object obj = hostControl;
			if (obj != null)
			{
				MethodInfo methodInfo = afterSortMethod;
				if (methodInfo != null)
				{
					object[] parameters = new object[1] { ParentWindow };
					methodInfo.Invoke(obj, parameters);
				}
			}
		}
	}

	/// <summary>
	/// The int button is cast straight to MouseButtons, with a click count of 1 and wheel delta 0.
	/// Going through OnMouseDown runs any overrides and MouseDown subscribers as if a real press
	/// had occurred.
	/// </summary>
	private void SimulateMouseDown(int button, int x, int y)
	{
		MouseEventArgs e = new MouseEventArgs((MouseButtons)button, 1, x, y, 0);
		OnMouseDown(e);
	}

	private void SimulateMouseUp(int button, int x, int y)
	{
		MouseEventArgs e = new MouseEventArgs((MouseButtons)button, 1, x, y, 0);
		OnMouseUp(e);
	}

	private void SimulateClick()
	{
		OnClick(EventArgs.Empty);
	}

	/// <summary>
	/// Wraps the native menu handle so handlers can inspect or change the menu; ownerView links it
	/// back to this control. Returns true when a handler cancels showing the menu.
	/// </summary>
	private bool ShowShellContextMenu(IntPtr menuHandle, bool backgroundMenu)
	{
		ShellContextMenu shellContextMenu = new ShellContextMenu(menuHandle, null);
		shellContextMenu.ownerView = this;
		PopupContextMenuEventArgs popupContextMenuEventArgs = new PopupContextMenuEventArgs(shellContextMenu, backgroundMenu);
		popupContextMenu?.Invoke(this, popupContextMenuEventArgs);
		return popupContextMenuEventArgs.Cancel;
	}

	/// <summary>
	/// commandPtr must point to a string: a null string would reach ToLowerInvariant in
	/// ParseShellCommand and throw.
	/// </summary>
	internal bool CanExecuteShellCommand(IntPtr commandPtr)
	{
		string command = Marshal.PtrToStringAuto(commandPtr);
		return CanExecuteShellCommand(command);
	}

	/// <summary>
	/// Returns true, meaning go ahead, unless a handler sets Cancel. Handlers get both the raw verb
	/// and its parsed ShellCommands value.
	/// </summary>
	internal bool CanExecuteShellCommand(string command)
	{
		BeforeShellCommandExecuteEventArgs beforeShellCommandExecuteEventArgs = new BeforeShellCommandExecuteEventArgs(command, ParseShellCommand(command));
		beforeShellCommandExecute?.Invoke(this, beforeShellCommandExecuteEventArgs);
		return !beforeShellCommandExecuteEventArgs.Cancel;
	}

	/// <summary>
	/// Lowercases with the invariant culture, then compares against resource strings in a fixed
	/// order; the first match wins and any other verb yields ShellCommands.Unknown.
	/// </summary>
	internal ShellCommands ParseShellCommand(string command)
	{
		command = command.ToLowerInvariant();
		if (command == Application.ResourceStrings.GetString(988))
		{
			return ShellCommands.Open;
		}
		if (command == Application.ResourceStrings.GetString(997))
		{
			return ShellCommands.Explore;
		}
		if (command == Application.ResourceStrings.GetString(1012))
		{
			return ShellCommands.Properties;
		}
		if (command == Application.ResourceStrings.GetString(1033))
		{
			return ShellCommands.Cut;
		}
		if (command == Application.ResourceStrings.GetString(1040))
		{
			return ShellCommands.Copy;
		}
		if (command == Application.ResourceStrings.GetString(1049))
		{
			return ShellCommands.Paste;
		}
		if (command == Application.ResourceStrings.GetString(1060))
		{
			return ShellCommands.Delete;
		}
		if (command == Application.ResourceStrings.GetString(1073))
		{
			return ShellCommands.CreateShortcut;
		}
		if (command == Application.ResourceStrings.GetString(1082))
		{
			return ShellCommands.Find;
		}
		if (command == Application.ResourceStrings.GetString(1091))
		{
			return ShellCommands.Print;
		}
		if (command == Application.ResourceStrings.GetString(1102))
		{
			return ShellCommands.Rename;
		}
		return ShellCommands.Unknown;
	}

	/// <summary>
	/// The current tip text goes in through the ref parameter and the handler's InfoTip comes back
	/// through it, so with no handler the tip is unchanged.
	/// </summary>
	private void RequestInfoTip(int itemIndex, ref string infoTip)
	{
		ListItem sender = new ListItem(this, itemIndex);
		GetInfoTipEventArgs getInfoTipEventArgs = new GetInfoTipEventArgs(sender, infoTip);
		getInfoTip?.Invoke(this, getInfoTipEventArgs);
		infoTip = getInfoTipEventArgs.InfoTip;
	}

	/// <summary>
	/// Handlers may change Effects; that value is written back through dropEffect for the native
	/// drag code. Returns true if a handler cancels the drag.
	/// </summary>
	private bool BeginDragStart(FIVDataObject dataObject, ref uint dropEffect, int keyState)
	{
		FileViewDragStartEventArgs fileViewDragStartEventArgs = new FileViewDragStartEventArgs(dataObject, (DragDropEffects)dropEffect, keyState);
		fileViewDragStart?.Invoke(this, fileViewDragStartEventArgs);
		ref uint num = ref dropEffect;
		DragDropEffects effects = fileViewDragStartEventArgs.Effects;
		num = (uint)effects;
		return fileViewDragStartEventArgs.Cancel;
	}

	/// <summary>
	/// An itemIndex of -1 means the cursor is not over an item, so handlers receive a null item.
	/// The Effects they choose are written back through dropEffect.
	/// </summary>
	internal void NotifyDragOver(FIVDataObject dataObject, ref uint dropEffect, uint keyState, int x, int y, int itemIndex)
	{
		ListItem listItem = null;
		if (itemIndex != -1)
		{
			listItem = new ListItem(this, itemIndex);
		}
		FileViewDragOverEventArgs fileViewDragOverEventArgs = new FileViewDragOverEventArgs(dataObject, (DragDropEffects)dropEffect, (int)keyState, x, y, listItem);
		fileViewDragOver?.Invoke(this, fileViewDragOverEventArgs);
		ref uint num = ref dropEffect;
		DragDropEffects effects = fileViewDragOverEventArgs.Effects;
		num = (uint)effects;
	}

	/// <summary>
	/// Same item rule as NotifyDragOver. Writes back the chosen Effect and returns whether the
	/// default shell drop should still run after the handlers.
	/// </summary>
	internal bool NotifyDragDrop(FIVDataObject dataObject, ref uint dropEffect, uint keyState, int x, int y, int itemIndex)
	{
		ListItem listItem = null;
		if (itemIndex != -1)
		{
			listItem = new ListItem(this, itemIndex);
		}
		FileViewDragDropEventArgs fileViewDragDropEventArgs = new FileViewDragDropEventArgs(dataObject, (DragDropEffects)dropEffect, (int)keyState, x, y, listItem);
		fileViewDragDrop?.Invoke(this, fileViewDragDropEventArgs);
		ref uint num = ref dropEffect;
		DragDropEffects effect = fileViewDragDropEventArgs.Effect;
		num = (uint)effect;
		return fileViewDragDropEventArgs.DoDefaultShellDropAction;
	}

	/// <summary>
	/// area is cast straight to HeaderAreas, so the native caller must pass values that match that
	/// enum.
	/// </summary>
	private void RaiseHeaderRightClick(int area, int columnIndex, int x, int y)
	{
		HeaderRightClickEventArgs headerRightClickEventArgs = new HeaderRightClickEventArgs((HeaderAreas)area, columnIndex, x, y);
		headerRightClick?.Invoke(this, headerRightClickEventArgs);
	}
}
