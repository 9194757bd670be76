/*
 * The shell-browser side that AttachShellObject hands to a folder's view object: the view reaches
 * the tree's window through it and browses by asking the tree to select an item. The tree has no
 * menu bar, status bar, toolbar or view-state stream to offer, so those requests answer E_NOTIMPL.
 */
using System;

namespace LogicNP.FolderViewControl
{
	internal class ShellEnumCallback : IShellBrowser
	{
		private const int E_NOTIMPL = unchecked((int)0x80004001);
		private const int E_FAIL = unchecked((int)0x80004005);
		private readonly FolderView view;

		internal ShellEnumCallback(FolderView view)
		{
			this.view = view;
		}

		// GetWindow
		public int GetHandle(out nint handle)
		{
			handle = view.Handle;
			return NativeMethods.S_OK;
		}

		// ContextSensitiveHelp
		public int SetVisible(bool visible) { return E_NOTIMPL; }
		// InsertMenusSB
		public int SetPosition(nint window, nint position) { return E_NOTIMPL; }
		// SetMenuSB
		public int SetBounds(nint window, nint bounds, nint clip) { return E_NOTIMPL; }
		// RemoveMenusSB
		public int Attach(nint window) { return E_NOTIMPL; }
		// SetStatusTextSB
		public int SetTitle(string title) { return E_NOTIMPL; }
		// EnableModelessSB
		public int SetEnabled(bool enabled) { return E_NOTIMPL; }
		// TranslateAcceleratorSB
		public int SetStyle(nint value, short flags) { return E_NOTIMPL; }

		// BrowseObject: the item is selected in the tree.
		public int SetFlags(nint value, uint flags)
		{
			return view.SelectNodeCore(string.Empty, value, true, view.GetRootItem(), false) ? NativeMethods.S_OK : E_FAIL;
		}

		// GetViewStateStream
		public int QueryItem(uint id, ref nint item) { return E_NOTIMPL; }
		// GetControlWindow
		public int QueryFormat(uint format, ref nint handle) { return E_NOTIMPL; }
		// SendControlMsg
		public int Render(uint format, uint message, nint wParam, nint lParam, ref int result) { return E_NOTIMPL; }
		// QueryActiveShellView
		public int Release(nint item) { return E_NOTIMPL; }
		// OnViewWindowActive
		public int Detach(nint item) { return E_NOTIMPL; }
		// SetToolbarItems
		public int Invoke(nint target, int index, uint flags) { return E_NOTIMPL; }
	}
}
