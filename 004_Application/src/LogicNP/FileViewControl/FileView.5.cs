/*
 * Wraps the native list view behind FileView. Most members send a window message to ControlHandle
 * and, when no handle exists yet, return false, zero or IntPtr.Zero without sending anything.
 * NavigateTo turns a path into an item id and hands a copy of its child part to an add method
 * chosen by LayoutMode. ResolveItemNode and CreateItemNode pick a categorizer or enumerator for an
 * entry of columns2, which FindItemIndex and FindItemByIdentity search in order. PaintItem
 * rebuilds the image list held in imageListHandle2 and attaches it to the control.
 */
using Application;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LogicNP.FileViewControl {
	/// <summary>
	/// Implements a Windows Explorer-like Folder/File browsing functionality.
	/// </summary>
	public partial class FileView : Control {

		/// <summary>
		/// Sends LVM_GETITEM synchronously with message passed by reference, so the control's
		/// answer is written back into the caller's structure; the return value is ignored.
		/// </summary>
		internal void PostNativeMessage(ref NativeMessage message) {
			NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_GETITEM, IntPtr.Zero, ref message);
		}

		internal void SetItemCount(int count) {
			NativeMethods.SendMessage(ControlHandle, 4138,
				new IntPtr(count), IntPtr.Zero);
		}

		/// <summary>
		/// ulFlags starts at 2 and gains the CheckBoxesStyle bits when flagged is true. cchImageMax
		/// counts the terminating null, so "abc" gives 4, and both offsets are reset to zero.
		/// </summary>
		private bool SetItemText(string text, bool flagged) {
			TextItemInfo info = new TextItemInfo();
			info.ulFlags = 2;
			if (flagged)
				info.ulFlags |= CheckBoxesStyle;
			info.pszImage = text;
			info.cchImageMax = text.Length + 1;
			info.xOffsetPercent = 0;
			info.yOffsetPercent = 0;
			return SetItemText(ref info);
		}

		/// <summary>
		/// Sends LVM_SETBKIMAGE with info and treats any nonzero reply as success.
		/// </summary>
		private bool SetItemText(ref TextItemInfo info) {
			if (IsHandleCreated) {
				return NativeMethods.SendMessage(ControlHandle, NativeMethods.LVM_SETBKIMAGE,
					IntPtr.Zero, ref info) != IntPtr.Zero;
			}
			return false;
		}

		/// <summary>
		/// Starts a timer on the control window through SetTimer, with message as the timer
		/// identifier and index as the interval.
		/// </summary>
		internal IntPtr QueryItemHandle(IntPtr message, int index) {
			if (IsHandleCreated) {
				return NativeMethods.SetTimer(ControlHandle, message, index, IntPtr.Zero);
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Stops the timer whose identifier is message through KillTimer and returns its
		/// nonzero-on-success result.
		/// </summary>
		internal int CountItems(IntPtr message) {
			if (IsHandleCreated) {
				return NativeMethods.KillTimer(ControlHandle, message);
			}
			return 0;
		}

		/// <summary>
		/// Count goes in wParam and the raw address in lParam, so buffer must stay valid for the
		/// whole synchronous send.
		/// </summary>
		private unsafe bool GetItemBuffer(int* buffer, int count) {
			if (IsHandleCreated) {
				return NativeMethods.SendMessage(ControlHandle, 4155,
					new IntPtr(count), new IntPtr(buffer)) != IntPtr.Zero;
			}
			return false;
		}

		/// <summary>
		/// Uses the same argument layout as GetItemBuffer but a different message.
		/// </summary>
		private unsafe bool SetItemBuffer(int count, int* buffer) {
			if (IsHandleCreated) {
				return NativeMethods.SendMessage(ControlHandle, 4154,
					new IntPtr(count), new IntPtr(buffer)) != IntPtr.Zero;
			}
			return false;
		}

		/// <summary>
		/// Also returns 0 before the handle exists, so a caller cannot tell an empty list from a
		/// missing window.
		/// </summary>
		internal int GetItemTotal() {
			if (IsHandleCreated) return (int) NativeMethods.SendMessage(ControlHandle, 4100, IntPtr.Zero, IntPtr.Zero);
			return 0;
		}

		/// <summary>
		/// Redraw is passed through unchanged as wParam; DeleteAllItems passes 0 before its clear
		/// and 1 after it.
		/// </summary>
		internal void SetRedraw(int redraw) 
		{
			if (IsHandleCreated) {
				IntPtr result = NativeMethods.SendMessage(ControlHandle, 11, new IntPtr(redraw), IntPtr.Zero);
            }
		}

		/// <summary>
		///   Removes all items from the View.<br /><br />
		/// </summary>
		/// <returns>
		///   True if the Folder/File listing was cleared, false otherwise.<br /><br />
		/// </returns>
		public bool DeleteAllItems() {
			if (IsHandleCreated) {
				// The second SetRedraw call runs whatever the clear returned, so a failed clear
				// never leaves redraw switched off.
				SetRedraw(0);
				bool cleared = NativeMethods.SendMessage(ControlHandle, 4105, IntPtr.Zero, IntPtr.Zero) != IntPtr.Zero;
				SetRedraw(1);
				return cleared;
			}
			return false;
		}

		/// <summary>
		/// size.cx travels in wParam and size.cy in lParam; a nonzero reply means success.
		/// </summary>
		internal bool SetItemPosition(IconSize size) {
			if (IsHandleCreated) {
				return NativeMethods.SendMessage(ControlHandle, 4116,
					new IntPtr(size.cx), new IntPtr(size.cy)) != IntPtr.Zero;
			}
			return false;
		}

		internal void UpdateItemLayout() {
			if (IsHandleCreated) {
				IntPtr result = NativeMethods.SendMessage(ControlHandle, 4256, IntPtr.Zero, IntPtr.Zero);
			}
		}

		internal void SetExtendedStyle(bool enable) {
			if (IsHandleCreated) {
				IntPtr result = NativeMethods.SendMessage(ControlHandle, 4253, new IntPtr(enable ? 1 : 0), IntPtr.Zero);
			}
		}

		/// <summary>
		/// Compares Path with ordinal string equality and returns the first match, or -1 when
		/// nothing matches or the list is empty.
		/// </summary>
		private int FindItemIndex(string path) {
			int count = columns2.Count;
			for (int index = 0; index < count; index++)
				if ((columns2[index] as FileDetails).Path == path)
					return index;
			return -1;
		}

		/// <summary>
		/// Acts only when folder exposes IPersistable and its class id equals CLSID_MobileDevice;
		/// otherwise the call has no effect.
		/// </summary>
		internal void SetRootFolder(IShellFolder folder) {
			IPersistable persistable = folder as IPersistable;
			if (persistable != null) {
				Guid classId;
				int hr = persistable.GetClassId(out classId);
				if (classId.Equals(NativeMethods.CLSID_MobileDevice)) {
					IntPtr punk = IntPtr.Zero;
					int queryResult = folder.Query(ControlHandle, ref NativeMethods.IID_IShellView, ref punk);
					if (punk != IntPtr.Zero) {
						IClipboardAccess access = Marshal.GetObjectForIUnknown(punk) as IClipboardAccess;
						// The managed wrapper keeps its own reference, so the raw pointer returned
						// by Query is released right after wrapping.
						Marshal.Release(punk);
						if (access != null) {
							ClientRect rect = new ClientRect();
							IntPtr handle = IntPtr.Zero;
							ItemSize size = new ItemSize();
							EnumCallbackSink sink = new EnumCallbackSink(this);
							int accessResult = access.Query(IntPtr.Zero, ref size, 
								sink, ref rect, ref handle);
							// Storing the wrapper in history keeps it reachable after this method
							// returns, together with the EnumCallbackSink bound to this control.
							int position = history.Add(access);
						}
					}
				}
			}
		}

		private void NavigateTo(string path) {
			IntPtr pidl = IntPtr.Zero;
			IntPtr parentPidl = IntPtr.Zero;
			IntPtr childPidl = IntPtr.Zero;
			// UseRootHandle chooses between ControlHandle and IntPtr.Zero as the first argument of
			// the parse.
			pidl = ShellHelper.CreateFromPath(UseRootHandle ? ControlHandle : IntPtr.Zero, Navigator, path);
			int result = ShellHelper.SplitItemID(ref parentPidl, ref childPidl, 
				pidl, dragDropHelper);
			if (parentPidl != IntPtr.Zero)
				dragDropHelper.Free(parentPidl);
			// LayoutMode 1 calls the two-argument AddItem with true, 4 takes the thumbnail path,
			// and any other value uses plain AddItem. Each add receives a fresh CopyITEMID copy,
			// and pidl is freed only afterward.
			if (LayoutMode == 1)
				AddItem(ShellHelper.CopyITEMID(dragDropHelper, childPidl), true);
			else if (LayoutMode == 4)
				AddItemThumbView(ShellHelper.CopyITEMID(dragDropHelper, childPidl));
			else
				AddItem(ShellHelper.CopyITEMID(dragDropHelper, childPidl));
			dragDropHelper.Free(pidl);

			// The shell notification for path is sent after the add; its second argument depends
			// on NativeMethods.IsUnicode.
			NativeMethods.SHChangeNotify(2, NativeMethods.IsUnicode ?
				5 : 1, path, NativeMethods.NULL);
		}

		/// <summary>
		/// Non-folders are never navigable. A folder with both CanMoniker and FileSys is navigable
		/// on XP or later only while isCapturing is set; every other folder returns true.
		/// </summary>
		internal bool IsNavigableFolder(ItemAttributes attributes) {
			if ((attributes & ItemAttributes.Folder) != 0) {
				if ((attributes & ItemAttributes.CanMoniker) != 0 && (attributes & ItemAttributes.FileSys) != 0)
					if (NativeMethods.IS_WINXP_OR_HIGHER()) {
						if (isCapturing)
							return true;
						else
							return false;
					}
				return true;
			}
			return false;
		}

		private void PaintItem(System.IntPtr image, int imageWidth, uint maskColor) {
			if (!IsHandleCreated)
				return;
			// With custom draw off, slot 2 of the image list is detached and nothing else changes.
			if (!CustomDrawEnabled) {
				IntPtr previous = SetImageList(NativeMethods.NULL, 2);
				return;
			}

			int clientWidth, clientHeight;
			BitmapInfoHeader header = new BitmapInfoHeader();

			if (image == NativeMethods.NULL) {
				if (IsDrawingEnabled)
					image = CreateCheckBoxStripBitmap();
				// Reached when visual styles are off or no strip was generated; the resource
				// bitmap is then used with fixed sizes and white as the mask colour.
				if (image == IntPtr.Zero)
					image = ShellHelper.HBitmapFromResource(ResourceStrings.c47c07faa149539febe2a8e1f978fa8dd(2027));
				imageWidth = 18;
				clientHeight = 14;
				clientWidth = 25;
				maskColor = (uint) NativeMethods.RGB(255,
					255,
					255);
			} else {
				// Only bmHeight is read from the header; the caller's imageWidth and maskColor are
				// kept.
				int result = NativeMethods.GetObject(image,
					header.Size, ref header);
				clientHeight = header.bmHeight;
				clientWidth = 33;
			}

			// The old list is detached before it is destroyed. The new one is created with
			// imageWidth by clientHeight, clientWidth as the third argument, 4 initial images and
			// growth 1.
			IntPtr previousList = SetImageList(NativeMethods.NULL, 2);
			IntPtr destroyResult = NativeMethods.ImageList_Destroy(imageListHandle2);
			imageListHandle2 = NativeMethods.ImageList_Create(imageWidth, clientHeight, clientWidth, 4, 1);

			IntPtr source = image;
			int addResult = NativeMethods.ImageList_AddMasked(imageListHandle2, source, maskColor);
			// ImageList_AddMasked copies the bitmap, so the source is deleted here. This includes
			// a caller-supplied image, whose ownership passes to this method.
			int deleteResult = NativeMethods.DeleteObject(image);
			IntPtr oldList = SetImageList(imageListHandle2, 2);
		}

		/// <summary>
		/// Asks shellBinder, or else itemCallback, for an IID_ICategoryProvider object. Without
		/// one, a negative index becomes 0. With one, a negative index becomes
		/// GetDefaultCategoryColumn's answer. Index is by ref, so the caller sees the column
		/// actually used.
		/// </summary>
		private IObjectRegistry ResolveItemNode(ref int index) {
			IItemCollection collection = null;
			IntPtr punk = IntPtr.Zero;
			if (shellBinder != null)
				shellBinder.Query(ControlHandle, ref NativeMethods.IID_ICategoryProvider, ref punk);
			else if (itemCallback != null)
				itemCallback.Query(ControlHandle, ref NativeMethods.IID_ICategoryProvider, ref punk);
			if (punk != IntPtr.Zero) {
				collection = Marshal.GetObjectForIUnknown(punk) as IItemCollection;
				Marshal.Release(punk);
            }

            IObjectRegistry node = null;
            if (collection == null) {
                if (index < 0)
                    index = 0;
                node = CreateItemNode(null, (columns2[index] as FileDetails));
				return node;
            }

            Guid itemId = new Guid();
            if (index < 0)
                index = (int) GetDefaultCategoryColumn(collection);
			FileDetails details = columns2[index] as FileDetails;

            // A nonzero SetItemInfo result falls back to CreateItemNode. Otherwise the filled
            // itemId is passed to QueryItems, falling back again if that returns nonzero.
            if (collection.SetItemInfo(ref details.Category, ref itemId) != 0)
                node = CreateItemNode(collection, details);
			else if (collection.QueryItems(ref itemId, ref NativeMethods.IID_ICategorizer, ref node) != 0)
                node = CreateItemNode(collection, details);
            collection = null;
			return node;
        }

        /// <summary>
        /// Chooses by the two low bits of details.Size. With both set, it tries
        /// CLSID_TimeCategorizer, then FolderEnumerator. Value 2 alone tries CLSID_SizeCategorizer,
        /// then FileEnumerator; for example, Size 6 gives 6 &amp; 3 = 2. With neither bit set, it
        /// uses RootEnumerator for zero Attributes and ChildEnumerator otherwise. The first two
        /// branches return null when no collection result exists and shellBinder is null.
        /// </summary>
        private IObjectRegistry CreateItemNode(IItemCollection collection, FileDetails details) {
            IObjectRegistry node = null;
			Guid iid;
			if ((details.Size & 3) == 3) {
				if (collection != null) {
					iid = NativeMethods.CLSID_TimeCategorizer;
					int result = collection.QueryItems(ref iid, ref NativeMethods.IID_ICategorizer, ref node);
                }
                if (node == null && shellBinder != null)
					node = new FolderEnumerator(this, details.Category, details.Attributes);
			} else if ((details.Size & 2) != 0) {
				if (collection != null) {
					iid = NativeMethods.CLSID_SizeCategorizer;
					collection.QueryItems(ref iid, ref NativeMethods.IID_ICategorizer, ref node);
				}
				if (node == null && shellBinder != null)
					node = new FileEnumerator(this, details.Category, details.Attributes);
			} else if (details.Attributes == 0) {
				RootEnumerator rootEnumerator = new RootEnumerator(this);
				node = rootEnumerator;
			} else {
				ChildEnumerator childEnumerator = new ChildEnumerator(this, details.Attributes);
				node = childEnumerator;
			}
			return node;
		}

		/// <summary>
		/// An entry matches only when both Category.Key and Category.Version are equal; returns the
		/// first match or -1.
		/// </summary>
		private int FindItemByIdentity(ref ItemIdentity identity) {
			int count = columns2.Count;
			for (int index = 0; index < count; index++) {
				FileDetails details = columns2[index] as FileDetails;
				if (details.Category.Key == identity.Key &&
				        details.Category.Version == identity.Version)
					return index;
			}
			return -1;
		}

		internal bool IsDrawingEnabled {
			get {
				// The answer is cached in a static field, where -1 means not yet computed, and
				// shared by all instances.
				if (NativeMethods.visualStylesEnabled == -1)
					NativeMethods.visualStylesEnabled = NativeMethods.VisualStylesEnabled() ? 1 : 0;
				return NativeMethods.visualStylesEnabled != 0;
			}
		}

		internal bool SupportsItemFlags {
			get {
				// Uses the same -1-means-unknown cache pattern as IsDrawingEnabled.
				if (NativeMethods.isComctl6Vista == -1)
					NativeMethods.isComctl6Vista = NativeMethods.IsComctl6Vista() ? 1 : 0;
				return NativeMethods.isComctl6Vista != 0;
			}
		}

		/// <summary>
		/// Ignores result and returns 1 in every case.
		/// </summary>
		private int CheckCallbackResult(uint result) {
			return 1;
		}

		private unsafe int GetThemeKey() {
			// A ThemeCacheKey entry in sortTable marks the group as already inserted, so the group
			// is added at most once.
			if (sortTable.ContainsKey(ThemeCacheKey))
				return ThemeCacheKey;
			ColumnInfo column = new ColumnInfo();
			column.cbSize = sizeof (ColumnInfo);
			column.mask = 17u;
			IntPtr text = Marshal.StringToCoTaskMemUni(ResourceStrings.c47c07faa149539febe2a8e1f978fa8dd(2108));
			column.pszHeader = text;
			column.cchHeader = 260;
			column.iGroupId = ThemeCacheKey;

			InsertGroup(-1, ref column);

			// The header string lives in COM task memory only for the InsertGroup call; the null
			// marker is stored afterward.
			Marshal.FreeCoTaskMem(text);
			sortTable[ThemeCacheKey] = null;
			return ThemeCacheKey;
		}

		private void SetUseCustomDraw(bool value) {
			// An unchanged value returns early without a refresh; a changed value triggers a
			// refresh only once the handle exists.
			if (headerVisible == value)
				return;
			headerVisible = value;
			if (IsHandleCreated)
				RefreshInt();
		}
	}
}
