using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using ComInterop;

namespace LogicNP.ShComboBoxControl
{
	/// <summary>
	/// A drive-selection combo box like the one of Windows Explorer: the desktop, its children and the
	/// drives, and the chain of folders down to the selected one.
	/// </summary>
	[LicenseProvider(typeof(TrialLicenseProvider))]
	public class ComboBoxControl : Control
	{
		internal static string LicenseKey;
		private License license;
		internal ShellTreeWindow treeWindow;
		private BorderStyles borderStyle = BorderStyles.Sunken;
		private SpecialFolders specialFolder = SpecialFolders.DESKTOP;
		private bool mirrorLayout;
		private Control folderLink;
		private MethodInfo folderLinkMethod;

		public event ItemAddedHandler ItemAdded;
		public event ItemDeletingHandler ItemDeleting;
		public event ItemSelectedHandler ItemSelected;
		public event ListClosedHandler ListClosed;
		public event ListDropDownHandler ListDropDown;
		public event SelectionChangedHandler SelectionChanged;

		public ComboBoxControl()
		{
			this.license = LicenseManager.Validate(typeof(ComboBoxControl), this);
			TrialLicenseProvider.CheckTrialStatus(LicenseKey);
			this.treeWindow = new ShellTreeWindow(null);
			this.treeWindow.owner = this;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.license != null)
			{
				this.license.Dispose();
				this.license = null;
			}
			base.Dispose(disposing);
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				if (this.borderStyle == BorderStyles.Flat) createParams.Style |= 0x800000; // WS_BORDER
				else if (this.borderStyle == BorderStyles.Sunken) createParams.ExStyle |= 0x200; // WS_EX_CLIENTEDGE
				return createParams;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			NativeMethods.InitCommonControlsEx(new CommonControlsInitInfo { Classes = 0x200/*ICC_USEREX_CLASSES*/ });
			this.treeWindow.CreateTreeView(this.Handle);
			this.treeWindow.handleReleased = false;
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			// A window that CreateTreeView did not finish is left alone.
			if (this.treeWindow.Handle != IntPtr.Zero && !this.treeWindow.handleReleased) this.treeWindow.DestroyHandle();
			base.OnHandleDestroyed(e);
		}

		internal bool IsInDesignMode()
		{
			return this.DesignMode;
		}

		[Category("Appearance"), DefaultValue(false), Description("Whether the combo box is laid out right to left when RightToLeft is Yes.")]
		public bool MirrorLayout
		{
			get { return this.mirrorLayout; }
			set { this.mirrorLayout = value; this.RecreateHandleIfCreated(); }
		}

		[Category("Appearance"), DefaultValue(BorderStyles.Sunken), Description("The border of the control.")]
		public BorderStyles BorderStyle
		{
			get { return this.borderStyle; }
			set { this.borderStyle = value; this.RecreateHandleIfCreated(); }
		}

		[Category("Behavior"), DefaultValue(TooltipTypes.Both), Description("What the tooltip of the selected item shows.")]
		public TooltipTypes TooltipType
		{
			get { return (TooltipTypes)this.treeWindow.displayMode; }
			set { this.treeWindow.displayMode = (int)value; this.RecreateHandleIfCreated(); }
		}

		[Category("Behavior"), DefaultValue(true), Description("Whether a path can be typed into the combo box.")]
		public bool Editable
		{
			get { return this.treeWindow.borderEnabled; }
			set { this.treeWindow.borderEnabled = value; this.RecreateHandleIfCreated(); }
		}

		[Category("Behavior"), DefaultValue(false), Description("Whether the list holds only the root drives.")]
		public bool Compact
		{
			get { return this.treeWindow.compactMode; }
			set { this.treeWindow.compactMode = value; this.RecreateHandleIfCreated(); }
		}

		[Category("Behavior"), DefaultValue(SpecialFolders.DESKTOP), Description("Selects a special folder.")]
		public SpecialFolders SpecialFolder
		{
			get { return this.specialFolder; }
			set { if (this.treeWindow.SelectItemByFlag((short)value)) this.specialFolder = value; }
		}

		[Browsable(false), Description("Returns the selected item. (Read-only)")]
		public ComboBoxItem SelectedItem
		{
			get
			{
				int index = this.treeWindow.Handle == IntPtr.Zero ? -1 : this.treeWindow.GetSelectedIndex();
				return index == -1 ? null : new ComboBoxItem(this.treeWindow, index);
			}
		}

		/// <summary>
		/// Adds an item with no shell item behind it, listed last under parent (the desktop, My
		/// Computer, or none: at the end); iconIndex is in the system image list.
		/// </summary>
		public unsafe ComboBoxItem AddCustomItem(string text, int iconIndex, CustomItemParents parent)
		{
			ShellTreeWindow window = this.treeWindow;
			ComboBoxItem selected = this.SelectedItem;
			IntPtr selectedPidl = selected == null || selected.IsCustom ? IntPtr.Zero : ComHelper.ClonePidl(selected.Pidl.LPI);
			window.ClearNodes();
			int index = window.GetNodeCount(), indent = 0;
			if (parent != CustomItemParents.None)
			{
				IntPtr parentPidl = IntPtr.Zero;
				NativeMethods.SHGetSpecialFolderLocation(window.Handle, parent == CustomItemParents.Desktop ? 0 : 17, ref parentPidl);
				for (int i = 0; i < index; i++)
				{
					ComboBoxItem item = new ComboBoxItem(window, i);
					if (!item.IsCustom && PIDL.AreEqual(item.Pidl.LPI, parentPidl))
					{
						indent = item.ItemIndent + window.indentWidth;
						index = i + 1 + item.Children;
						break;
					}
				}
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(parentPidl);
			}
			BrowserLauncher.ShellItemNode* node = (BrowserLauncher.ShellItemNode*)System.Runtime.InteropServices.Marshal.AllocCoTaskMem(sizeof(BrowserLauncher.ShellItemNode));
			node->Pidl = (IntPtr)(-1);
			ComboBoxMessage entry = default(ComboBoxMessage);
			entry.Mask = 0x3F;
			entry.Item = (IntPtr)index;
			entry.Text = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAuto(text);
			entry.Image = entry.SelectedImage = window.GetIconIndex(iconIndex);
			entry.Indent = indent;
			entry.Param = (IntPtr)node;
			int position = window.InsertItem(&entry);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(entry.Text);
			this.OnItemAdded(window, position);
			if (selectedPidl != IntPtr.Zero)
			{
				window.SelectPidl(selectedPidl);
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(selectedPidl);
			}
			return new ComboBoxItem(window, position);
		}

		/// <summary>Removes the first item that shows text.</summary>
		public bool RemoveCustomItem(string text)
		{
			IntPtr name = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAuto(text);
			bool removed = this.treeWindow.SelectItemByName(name);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(name);
			return removed;
		}

		private void RecreateHandleIfCreated()
		{
			if (this.IsHandleCreated) this.RecreateHandle();
		}

		/// <summary>Links the folder tree that follows the selection of this combo box.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetFLink(Control control)
		{
			this.folderLink = control;
			if (control != null) this.folderLinkMethod = control.GetType().GetMethod("SetPIDLS");
		}

		/// <summary>Selects the folder of a linked control (a boxed PIDL) without sending it back.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetUShB(object lpi)
		{
			this.treeWindow.suppressRedraw = true;
			this.treeWindow.SelectPidl((IntPtr)lpi);
			this.treeWindow.suppressRedraw = false;
		}

		internal void OnPathChanged(IntPtr pidl)
		{
			if (this.folderLink != null && this.folderLinkMethod != null)
				this.folderLinkMethod.Invoke(this.folderLink, new object[] { pidl });
		}

		internal unsafe void OnSelectionChanged()
		{
			ShellTreeWindow window = this.treeWindow;
			int selected = window.GetSelectedIndex();
			if (selected != -1 && window.displayMode != 0 && window.toolTip != null && window.toolTip.Handle != IntPtr.Zero)
			{
				ComboBoxItem item = new ComboBoxItem(window, selected);
				string text = window.displayMode == 1 || window.displayMode == 3 ? item.Text : string.Empty;
				if (!item.IsCustom) text += window.GetDisplayPath(item.Pidl.LPI);
				IntPtr tip = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAuto(text);
				window.toolTip.UpdateToolTip(window.GetRootHandle(), tip);
				if (window.listWindow != null && window.listWindow.Handle != IntPtr.Zero) window.toolTip.UpdateToolTip(window.listWindow.Handle, tip);
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(tip);
			}
			if (this.SelectionChanged != null) this.SelectionChanged(this, EventArgs.Empty);
		}

		internal void OnItemAdded(ShellTreeWindow window, int index)
		{
			if (this.ItemAdded != null) this.ItemAdded(this, new ItemAddedEventArgs(new ComboBoxItem(window, index)));
		}

		internal void OnItemRemoving(ShellTreeWindow window, int index)
		{
			if (this.ItemDeleting != null) this.ItemDeleting(this, new ItemDeletingEventArgs(new ComboBoxItem(window, index)));
		}

		internal void OnItemSelected()
		{
			if (this.ItemSelected != null) this.ItemSelected(this, EventArgs.Empty);
		}

		internal void OnListDropDown()
		{
			if (this.ListDropDown != null) this.ListDropDown(this, EventArgs.Empty);
		}

		internal void OnListClosed()
		{
			if (this.ListClosed != null) this.ListClosed(this, EventArgs.Empty);
		}
	}

	/// <summary>Provides data for the ItemAdded event.</summary>
	public class ItemAddedEventArgs : EventArgs
	{
		public ItemAddedEventArgs(ComboBoxItem item) { this.Item = item; }

		/// <summary>The item that was added.</summary>
		public ComboBoxItem Item { get; }
	}

	/// <summary>Provides data for the ItemDeleting event.</summary>
	public class ItemDeletingEventArgs : EventArgs
	{
		public ItemDeletingEventArgs(ComboBoxItem item) { this.Item = item; }

		/// <summary>The item about to be deleted.</summary>
		public ComboBoxItem Item { get; }
	}
}
