/*
 * Exposes a shell combo box entry as a public object whose properties and methods each delegate to
 * a private ComboBoxItem2 built from the owning ShellTreeWindow and an item index. Nothing is
 * cached here: every read goes back through that helper, so values reflect the control's current
 * state. Neighbour navigation builds fresh ComboBoxItem wrappers on the same owner and returns
 * null at either end of the list.
 */
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows;
using ComInterop;



namespace LogicNP.ShComboBoxControl
{	
	public class ComboBoxItem
	{

		[DescriptionAttribute("Returns the full path of a ComboBoxItem. (Read-only)")]
		public string Path { get { return IShellItemProxyHandle.GetPath(); } }

		[DescriptionAttribute("Returns the display name of a ComboBoxItem as it is in the ShComboBox. (Read only)")]
		public string DisplayName { get { return IShellItemProxyHandle.GetDisplayName(); } }

		[DescriptionAttribute("Returns the index of an item in the ShComboBox. (Read-Only)")]
		public int ItemIndex { get { return IShellItemProxyHandle.GetIndex(); } }

		[DescriptionAttribute("Returns/Sets the indentation of a ComboBoxItem in the ShComboBox.")]
		public int ItemIndent { get { return IShellItemProxyHandle.GetItemTop(); } set { IShellItemProxyHandle.SetItemTop(value); } }

		[DescriptionAttribute("Returns a boolean value that specifies whether the ComboBoxItem is selected. (Read-Only)")]
		public bool Selected { get { return IShellItemProxyHandle.IsLastItem(); } }

		/// <summary>
		/// A new PIDL wrapper is built around the helper's value on every read.
		/// </summary>
		[DescriptionAttribute("Returns a pointer to a fully qualified ItemIDList of a ComboBoxItem. (Read-Only)")]
		public PIDL Pidl { get { return new PIDL(IShellItemProxyHandle.GetPidl()); } }

		/// <summary>
		/// A previous index of -1 means no earlier entry and yields null; otherwise a fresh wrapper
		/// is made on the same owner, so two reads give distinct objects.
		/// </summary>
		[DescriptionAttribute("Returns the previously listed ComboBoxItem of a ComboBoxItem. (Read-Only)")]
		public ComboBoxItem PreviousItem { get { int index = IShellItemProxyHandle.GetPrevious(); if (index == -1) return null; return new ComboBoxItem(IShellItemProxyHandle.Owner, index); } }

		/// <summary>
		/// The end is detected by comparing the next index with the owner's node count, e.g. in a
		/// list of five nodes indexed 0 to 4, a next index of 5 yields null.
		/// </summary>
		[DescriptionAttribute("Returns the next listed ComboBoxItem of a ComboBoxItem. (Read-only)")]
		public ComboBoxItem NextItem { get { int index = IShellItemProxyHandle.GetNext(); if (index == IShellItemProxyHandle.Owner.GetNodeCount()) return null; return new ComboBoxItem(IShellItemProxyHandle.Owner, index); } }

		[DescriptionAttribute("Returns/Sets a user-defined data for the ComboBoxItem.")]
		public object UserData { get { return IShellItemProxyHandle.GetTag(); } set { IShellItemProxyHandle.SetTag(value); } }

		[DescriptionAttribute("Returns/Sets the text of the ComboBoxItem.")]
		public string Text { get { return IShellItemProxyHandle.GetText(); } set { IShellItemProxyHandle.SetText(value); } }

		[DescriptionAttribute("Returns/Sets the icon index of the ComboBoxItem in the system image list.")]
		public int IconIndex { get { return IShellItemProxyHandle.GetState(); } set { IShellItemProxyHandle.SetState(value); } }

		[DescriptionAttribute("Returns the number of children of an ComboBoxItem. (Read only)")]
		public int Children { get { return IShellItemProxyHandle.CountSameRowAfter(); } }
		
		/// <summary>
		/// The overlay is stored as the helper's int item data and cast both ways, so an int
		/// matching no OverlayIcons name still comes back unchanged.
		/// </summary>
		[DescriptionAttribute("Returns/Sets the overlay icon index (for eg : shortcut) of the ComboBoxItem.")]
		public OverlayIcons OverlayIconIndex { get { return (OverlayIcons)IShellItemProxyHandle.GetItemData(); } set { IShellItemProxyHandle.SetItemData((int)value); } }

		/// <summary>
		/// Only the Folder bit is requested and tested, so any other bits the helper returns don't
		/// affect the answer.
		/// </summary>
		public bool IsFolder() { return ((GetAttributes(ItemAttributes.Folder) & ItemAttributes.Folder) != 0); }

		[DescriptionAttribute("Returns the attributes of the ComboBoxItem.")]
		public ItemAttributes GetAttributes(ItemAttributes Attribs) { return (ItemAttributes)IShellItemProxyHandle.GetAttributes((uint)Attribs); }

		[DescriptionAttribute("Returns whether the ComboBoxItem is a custom item.")]
		public bool IsCustom { get { return IShellItemProxyHandle.GetIsCustom(); } }

		public object GetUnderlyingObject() { return IShellItemProxyHandle.GetUnderlyingObject(); }
		/// <summary>
		/// The only state in the class, assigned once in the constructor; every member goes through
		/// it.
		/// </summary>
		private ComboBoxItem2 IShellItemProxyHandle;
		/// <summary>
		/// Internal, so code outside the assembly cannot create items directly.
		/// </summary>
		internal ComboBoxItem(ShellTreeWindow cParent, int iIndex)
		{
			IShellItemProxyHandle = new ComboBoxItem2(cParent, iIndex);
		}
	}
}
