using Application;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LogicNP.FileViewControl {
	/// <summary>
	/// Implements a Windows Explorer-like Folder/File browsing functionality.
	/// </summary>
	public partial class FileView : Control {

		internal void PostNativeMessage(ref NativeMessage message) {
			NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, NativeMethods.cb06bbf548dd417b2f5eca559f9497669, IntPtr.Zero, ref message);
		}

		internal void SetItemCount(int count) {
			NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 4138,
				new IntPtr(count), IntPtr.Zero);
		}

		private bool SetItemText(string text, bool flagged) {
			TextItemInfo info = new TextItemInfo();
			info.ce82ce948fa9af4dc39b7370f51785375 = 2;
			if (flagged)
				info.ce82ce948fa9af4dc39b7370f51785375 |= CheckBoxesStyle;
			info.c1e816d19076b92977006d2b5a7b57f0d = text;
			info.c141c2dacbb12aeb935da22091b7c29d4 = text.Length + 1;
			info.c405d6ed50d43995ca09c35e738139251 = 0;
			info.c9b387d72df14978adab4c204cfb68f24 = 0;
			return SetItemText(ref info);
		}

		private bool SetItemText(ref TextItemInfo info) {
			if (IsHandleCreated) {
				return NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, NativeMethods.cb0f500ec0169b9da499c3ea5ed5cc551,
					IntPtr.Zero, ref info) != IntPtr.Zero;
			}
			return false;
		}

		internal IntPtr QueryItemHandle(IntPtr message, int index) {
			if (IsHandleCreated) {
				return NativeMethods.cd5b2993f2cac36ebc1270cfc5deb7f0f(ControlHandle, message, index, IntPtr.Zero);
			}
			return IntPtr.Zero;
		}

		internal int CountItems(IntPtr message) {
			if (IsHandleCreated) {
				return NativeMethods.ca3dca83d6198a1d485108cfab2fbc689(ControlHandle, message);
			}
			return 0;
		}

		private unsafe bool SetItemBuffer(int* buffer, int count) {
			if (IsHandleCreated) {
				return NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 4155,
					new IntPtr(count), new IntPtr(buffer)) != IntPtr.Zero;
			}
			return false;
		}

		private unsafe bool GetItemBuffer(int count, int* buffer) {
			if (IsHandleCreated) {
				return NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 4154,
					new IntPtr(count), new IntPtr(buffer)) != IntPtr.Zero;
			}
			return false;
		}

		internal int GetItemTotal() {
			if (IsHandleCreated) return (int) NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 4100, IntPtr.Zero, IntPtr.Zero);
			return 0;
		}

		internal void SetRedraw(int redraw) 
		{
			if (IsHandleCreated) {
				IntPtr result = NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 11, new IntPtr(redraw), IntPtr.Zero);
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
				SetRedraw(0);
				bool cleared = NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 4105, IntPtr.Zero, IntPtr.Zero) != IntPtr.Zero;
				SetRedraw(1);
				return cleared;
			}
			return false;
		}

		internal bool SetItemPosition(IconSize size) {
			if (IsHandleCreated) {
				return NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 4116,
					new IntPtr(size.c39bb92e7d9a4474d0cfa024da5c84e79), new IntPtr(size.c265290d5204f868b3cb868a0b148c9ae)) != IntPtr.Zero;
			}
			return false;
		}

		internal void UpdateItemLayout() {
			if (IsHandleCreated) {
				IntPtr result = NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 4256, IntPtr.Zero, IntPtr.Zero);
			}
		}

		internal void SetExtendedStyle(bool enable) {
			if (IsHandleCreated) {
				IntPtr result = NativeMethods.cce2ade4fe1cffb4be0de406189c8e4d1(ControlHandle, 4253, new IntPtr(enable ? 1 : 0), IntPtr.Zero);
			}
		}

		private int FindItemIndex(string path) {
			int count = columns2.Count;
			for (int index = 0; index < count; index++)
				if ((columns2[index] as FileDetails).Path == path)
					return index;
			return -1;
		}

		internal void SetRootFolder(IShellFolder folder) {
			IPersistable persistable = folder as IPersistable;
			if (persistable != null) {
				Guid classId;
				int hr = persistable.GetClassId(out classId);
				if (classId.Equals(NativeMethods.c0d665e396c7241f6834cfe579f3ca880)) {
					IntPtr punk = IntPtr.Zero;
					int queryResult = folder.Query(ControlHandle, ref NativeMethods.c4fff1baca880add4e47575320b7d7504, ref punk);
					if (punk != IntPtr.Zero) {
						IClipboardAccess access = Marshal.GetObjectForIUnknown(punk) as IClipboardAccess;
						Marshal.Release(punk);
						if (access != null) {
							ClientRect rect = new ClientRect();
							IntPtr handle = IntPtr.Zero;
							ItemSize size = new ItemSize();
							EnumCallbackSink sink = new EnumCallbackSink(this);
							int accessResult = access.Query(IntPtr.Zero, ref size, 
								sink, ref rect, ref handle);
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
			pidl = ShellHelper.c58af2f2118153483d233f6c88413160e(UseRootHandle ? ControlHandle : IntPtr.Zero, Navigator, path);
			int result = ShellHelper.c54f484843084689142b427dce570aeeb(ref parentPidl, ref childPidl, 
				pidl, dragDropHelper);
			if (parentPidl != IntPtr.Zero)
				dragDropHelper.Free(parentPidl);
			if (LayoutMode == 1)
				cd620010657ba5b1f1f96d05ad8cdf325(ShellHelper.cf4d901a43ceda1199cd7ce76ef67da51(dragDropHelper, childPidl), true);
			else if (LayoutMode == 4)
				ccdb4b3f6c0e293df5e69ba96e3067aa8(ShellHelper.cf4d901a43ceda1199cd7ce76ef67da51(dragDropHelper, childPidl));
			else
				cd620010657ba5b1f1f96d05ad8cdf325(ShellHelper.cf4d901a43ceda1199cd7ce76ef67da51(dragDropHelper, childPidl));
			dragDropHelper.Free(pidl);

			NativeMethods.ce4ba91cae7358f2ec7be2be722ea80e5(2, NativeMethods.c27ecc5137714e064cdea70dd9ef75bdb ?
				5 : 1, path, NativeMethods.c09cebff002d11977a8794109d04285fa);
		}

		internal bool IsNavigableFolder(ItemAttributes attributes) {
			if ((attributes & ItemAttributes.Folder) != 0) {
				if ((attributes & ItemAttributes.CanMoniker) != 0 && (attributes & ItemAttributes.FileSys) != 0)
					if (NativeMethods.cd2f922be5fa29ed283898ba5f3affd4a()) {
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
			if (!CustomDrawEnabled) {
				IntPtr previous = c7b422f97d2ee97383140fad48ab98a72(NativeMethods.c09cebff002d11977a8794109d04285fa, 2);
				return;
			}

			int clientWidth, clientHeight;
			BitmapInfoHeader header = new BitmapInfoHeader();

			if (image == NativeMethods.c09cebff002d11977a8794109d04285fa) {
				if (IsDrawingEnabled)
					image = c2f67fdd780e7c470367480544b280f37();
				if (image == IntPtr.Zero)
					image = ShellHelper.c01663ead8e0ca90a064b61b3a72b991a(ResourceStrings.c47c07faa149539febe2a8e1f978fa8dd(2027));
				imageWidth = 18;
				clientHeight = 14;
				clientWidth = 25;
				maskColor = (uint) NativeMethods.ccd15011553cfeda5fdd3c03b5d470d89(255,
					255,
					255);
			} else {
				int result = NativeMethods.cd778f7843cf211aa1ec5b4e3a3390ef3(image,
					header.c241d931e53517984a7aa46d6b7dcd29a, ref header);
				clientHeight = header.c700070e16416a08732107aa17ae838c2;
				clientWidth = 33;
			}

			IntPtr previousList = c7b422f97d2ee97383140fad48ab98a72(NativeMethods.c09cebff002d11977a8794109d04285fa, 2);
			IntPtr destroyResult = NativeMethods.cc062ad2698dfd10c7dc3b462d80bf581(imageListHandle2);
			imageListHandle2 = NativeMethods.c954ef98182770fe3e19a52730f44d712(imageWidth, clientHeight, clientWidth, 4, 1);

			IntPtr source = image;
			int addResult = NativeMethods.cc18697f763c6cd4444a408a812345d15(imageListHandle2, source, maskColor);
			int deleteResult = NativeMethods.c844fa640a77e496a6bc0993c6e97f021(image);
			IntPtr oldList = c7b422f97d2ee97383140fad48ab98a72(imageListHandle2, 2);
		}

		private IObjectRegistry ResolveItemNode(ref int index) {
			IItemCollection collection = null;
			IntPtr punk = IntPtr.Zero;
			if (shellBinder != null)
				shellBinder.Query(ControlHandle, ref NativeMethods.c20a783b633ca67fbb574c318ca85dd32, ref punk);
			else if (itemCallback != null)
				itemCallback.Query(ControlHandle, ref NativeMethods.c20a783b633ca67fbb574c318ca85dd32, ref punk);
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
                index = (int) c20f8592699cb8f6401cde3f41c3b2830(collection);
			FileDetails details = columns2[index] as FileDetails;

            if (collection.SetItemInfo(ref details.Category, ref itemId) != 0)
                node = CreateItemNode(collection, details);
			else if (collection.QueryItems(ref itemId, ref NativeMethods.c314b770a3679e57d5cb4e37831a43792, ref node) != 0)
                node = CreateItemNode(collection, details);
            collection = null;
			return node;
        }

        private IObjectRegistry CreateItemNode(IItemCollection collection, FileDetails details) {
            IObjectRegistry node = null;
			Guid iid;
			if ((details.Size & 3) == 3) {
				if (collection != null) {
					iid = NativeMethods.c5e7188ed667526454fe954c88834d441;
					int result = collection.QueryItems(ref iid, ref NativeMethods.c314b770a3679e57d5cb4e37831a43792, ref node);
                }
                if (node == null && shellBinder != null)
					node = new FolderEnumerator(this, details.Category, details.Attributes);
			} else if ((details.Size & 2) != 0) {
				if (collection != null) {
					iid = NativeMethods.caa294278423a60497bebbdf51319cd14;
					collection.QueryItems(ref iid, ref NativeMethods.c314b770a3679e57d5cb4e37831a43792, ref node);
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
				if (NativeMethods.c2273886809b6cf70e7078411d8dc378a == -1)
					NativeMethods.c2273886809b6cf70e7078411d8dc378a = NativeMethods.c56fbf7f9591d1f6ac75bc2734fbee84d() ? 1 : 0;
				return NativeMethods.c2273886809b6cf70e7078411d8dc378a != 0;
			}
		}

		internal bool SupportsItemFlags {
			get {
				if (NativeMethods.cd32fb6a9ccaaa21527b7e4af603bf69e == -1)
					NativeMethods.cd32fb6a9ccaaa21527b7e4af603bf69e = NativeMethods.ca79a7691ff39bee281e681311ed0653c() ? 1 : 0;
				return NativeMethods.cd32fb6a9ccaaa21527b7e4af603bf69e != 0;
			}
		}

		private int CheckCallbackResult(uint result) {
			return 1;
		}

		private unsafe int GetThemeKey() {
			if (sortTable.ContainsKey(ThemeCacheKey))
				return ThemeCacheKey;
			ColumnInfo column = new ColumnInfo();
			column.cbSize = sizeof (ColumnInfo);
			column.ca2960dc02a2b84cbcd04452d635543bb = 17u;
			IntPtr text = Marshal.StringToCoTaskMemUni(ResourceStrings.c47c07faa149539febe2a8e1f978fa8dd(2108));
			column.c6de7621fa1b2c1df4ef6f57bff322fd7 = text;
			column.cc0690a8bfa58fe413d977ff14e0d0e9f = 260;
			column.cee442ca7b55041c77be3bcd883ea684d = ThemeCacheKey;

			cb7d4408ed1f566793b01df29658a1d30(-1, ref column);

			Marshal.FreeCoTaskMem(text);
			sortTable[ThemeCacheKey] = null;
			return ThemeCacheKey;
		}

		private void SetUseCustomDraw(bool value) {
			if (headerVisible == value)
				return;
			headerVisible = value;
			if (IsHandleCreated)
				c3198881f46567314abea6b1e2e82620d();
		}
	}
}
