/*
 * One type under two names: the list control and the Application folder name the same native
 * structures and interfaces differently. Each name below points at the one type that is built.
 */

// Names the Application folder uses for the list control's types.
global using ComObject = LogicNP.FileViewControl.POINT;
global using IconSize = LogicNP.FileViewControl.SIZE;
global using ClientRect = LogicNP.FileViewControl.RECT;
global using ItemRectInfo = LogicNP.FileViewControl.HDITEM;
global using FileTime = LogicNP.FileViewControl.FILETIME;
global using ItemKind = LogicNP.FileViewControl.ShellNewType;
global using ItemHost = LogicNP.FileViewControl.IEnumIDList;
global using IDataTransfer2 = LogicNP.FileViewControl.IOleDataObject;
global using FileTypeInfo = LogicNP.FileViewControl.CATEGORY_INFO;

// Names the list control uses for types the Application folder holds.
global using LVITEMDATA = Application.NativeBuffer;
global using VARIANT = Application.VariantCell;
global using SYSTEMTIME = Application.ShortValueBlock;
global using LOGFONT = Application.FileInfoRecord;
global using SCROLLINFO = Application.LayoutMetrics;
global using IShellIcon = Application.IItemIterator;
global using IShellItemImageFactory = Application.IDataTransfer;
global using IShellExtInit = Application.IItemNotify;
global using IMallocImpl = Application.CoTaskMemAllocator;
global using Event = Application.NativeEvent;
global using Semaphore = Application.NativeSemaphore;
global using ItemsEnumerator = Application.ItemEnumerator;
global using SelectedItemsEnumerator = Application.SelectedItemEnumerator;
global using IStreamNative = Application.IByteStream2;
global using STATSTG = System.Runtime.InteropServices.STATSTG;
global using AboutDlg = Application.AboutForm;
global using NativeMethods = LogicNP.FileViewControl.Win32;
global using ShellHelper = LogicNP.FileViewControl.Helper;
