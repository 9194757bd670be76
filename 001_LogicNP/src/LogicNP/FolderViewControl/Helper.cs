/*
 * Walks and edits shell item ID lists in unmanaged memory. Each item starts with a 16-bit byte
 * count and the list ends with a zero count, and GetItemIDCount, Size, Next, IsTerminator and
 * TotalSize support every other routine here. ExtractFolder and SplitItemID divide a full list
 * into its parent part and last item, while ConcatPidls and Copy build new lists in COM task
 * memory. GetName and GetDisplayNameFromPIDL turn an item into text through its parent folder.
 * ShellExecuteHelper loads an item's context menu into a temporary popup, finds a verb by name or
 * the default item and invokes it, and the remaining routines handle icons, version queries,
 * process launching and releasing COM objects.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Security;
using System.Diagnostics;
using System.Security.Permissions;

namespace LogicNP.FolderViewControl {
	internal class Helper {
		#region Shell Helpers
		/// <summary>
		/// Counts items by hopping from one 16-bit size prefix to the next until a zero-size
		/// terminator. A null pointer and a list holding only the terminator both give zero.
		/// Example: items of 20 and 14 bytes followed by two zero bytes give 2.
		/// </summary>
		internal static int GetItemIDCount( IntPtr lpi ) {
			if ( lpi == IntPtr.Zero )
				return 0;

			int cnt = 0;

			while ( !IsTerminator( lpi ) ) {
				cnt ++;
				lpi = Next( lpi );
			}

			return cnt;
		}

		/// <summary>
		/// Writes the desktop's file system path into the caller's buffer str. On failure only the
		/// first two bytes are zeroed, which reads as an empty string in either character width.
		/// </summary>
		internal static void SHGetDesktopPath( IntPtr str, IntPtr hWnd ) {
			IntPtr lpi = IntPtr.Zero;
			if ( Win32.SHGetSpecialFolderLocation( hWnd, 0x0000/*CSIDL_DESKTOP*/, ref lpi ) == Win32.S_OK ) {
				Win32.SHGetPathFromIDList( lpi, str );
				Marshal.FreeCoTaskMem( lpi );
			}
			else
				Win32.FillMemory( str, 2, 0 );
		}

		/// <summary>
		/// The first two bytes are the item's size, and zero marks the end of the list, so p must
		/// point at readable memory of at least two bytes.
		/// </summary>
		internal static unsafe bool IsTerminator( IntPtr p ) {
			return *(ushort *)p == (ushort)0;
		}

		/// <summary>
		/// Steps past the current item by its own size prefix. On a terminator it returns the same
		/// pointer, so callers must check IsTerminator first or they would loop forever.
		/// </summary>
		internal static unsafe IntPtr Next( IntPtr ptr ) {
			return (IntPtr)((byte *)ptr+Size( ptr ));
		}
		
		/// <summary>
		/// The count covers the whole item including its own two-byte prefix, which is why Next can
		/// add it directly.
		/// </summary>
		internal static unsafe int Size( IntPtr ptr ) {
			return (int)(*(ushort *)ptr);
		}

		/// this function extracts the folder object from a full path pidl. KB: Q194022
		internal static IShellFolder ExtractFolder( ref IntPtr lpi, IntPtr lpifq ) {
			// Returns the parent folder of the last item and points lpi at that last item inside
			// lpifq. An empty list gives null and leaves lpi untouched.
			if ( GetItemIDCount( lpifq ) == 0 )
				return null;

			int offset;
			// A single-item list's parent is the desktop itself, and lpi becomes the whole list.
			if ( GetItemIDCount( lpifq ) == 1 ) {
				IShellFolder psfRet = Win32.GetSHDesktop();
				lpi = lpifq;
				return psfRet;
			}
			int itemidcount = GetItemIDCount( lpifq );

			offset = 0;
			itemidcount --;
			IntPtr ip = lpifq;
			// Walks count-1 items so that ip lands on the last item. Example: with items of 20, 14
			// and 30 bytes, ip ends 34 bytes in, on the 30-byte item.
			while ( itemidcount != 0 ) {
				offset += Size( ip );
				ip = Next( ip );
				itemidcount --;
			}

			IntPtr lpi2 = ip;
			lpi = lpi2;

			/// split our path and get the short id
			short si = Marshal.ReadInt16( ip );

			/// clear out the current id list, and get the folder object for this
			Marshal.WriteInt16( ip, (short)0 );

			// The list is cut short in place just before this point, so binding from the desktop
			// with lpifq resolves the parent. Nothing else may read lpifq until the saved size is
			// written back.
			IShellFolder ThisFolder = Win32.GetSHDesktop();
			IShellFolder pRetFolder = null;
			Guid riid = Win32.IID_IShellFolder;
			BindToObject( ThisFolder, lpifq, Win32.NULL, ref riid, out pRetFolder);

			/// replace the bytes so we don't actually modify the original string
			Marshal.WriteInt16( ip, (short)si );

			// Null when binding fails, because BindToObject leaves its out value null in that
			// case.
			return pRetFolder;
		}

		/// <summary>
		/// Splits lpifq into a new lpMalloc copy of everything but the last item (lpi1, which the
		/// caller frees) and a pointer to the last item inside lpifq (lpi2, not a copy). Returns 0
		/// for an empty list with both outputs null, and 1 otherwise; for a single item lpi1 stays
		/// null.
		/// </summary>
		internal static int SplitItemID( ref IntPtr lpi1, ref IntPtr lpi2, IntPtr lpifq, IMalloc lpMalloc ) {
			int itemidcount = GetItemIDCount( lpifq );
			lpi1 = lpi2 = Win32.NULL;
			IntPtr lpi = Win32.NULL;

			int offset = 0;

			if ( itemidcount == 0 )
				return 0;
			else if ( itemidcount == 1 ) {
				lpi1 = Win32.NULL;
				lpi2 = lpifq;
				return 1;
			}

			itemidcount --;
			lpi = lpifq;
			while ( itemidcount != 0 ) {
				offset += Size( lpi );
				lpi = Next( lpi );
				itemidcount --;
			}

			lpi2 = lpi;
			// The two extra bytes hold the terminator written after the copied prefix. Example:
			// items of 20 and 14 bytes copy 20 bytes and end at offset 20, for 22 bytes in all.
			lpi1 = lpMalloc.Alloc( offset+2/*really important for winnt*/ );

			Win32.CopyMemory( lpi1, lpifq, offset );

			Marshal.WriteInt16( Win32.AdvancePtr( lpi1, offset ), (short)0 );

			return 1;
		}

		/// <summary>
		/// Copies only the first item of ptr into a new lpMalloc list and adds a terminator. An
		/// empty list gives a null pointer. Example: a 20-byte item becomes a 22-byte allocation.
		/// </summary>
		internal static IntPtr CopyITEMID( IMalloc lpMalloc, IntPtr ptr ) {
			int cb = Size( ptr );
			if ( cb == 0 )
				return IntPtr.Zero;
			IntPtr lpiTemp = lpMalloc.Alloc( cb + 2 /*really important for winnt*/);

			Win32.CopyMemory( lpiTemp, ptr, cb );
			Marshal.WriteInt16( Win32.AdvancePtr( lpiTemp, cb ), (short)0 );
			return lpiTemp;
		}

		internal static IntPtr ConcatPidls( IntPtr ptr1, IntPtr ptr2 ) {
			IntPtr dummy = IntPtr.Zero;
			return ConcatPidls( ptr1, ptr2, ref dummy );
		}

		/// <summary>
		/// Joins two lists into one new CoTaskMem allocation and sets ptr3 to where the second list
		/// starts inside the result, so callers find the child part without recounting. A null
		/// input counts as an empty list. With only ptr2, the copy itself is the child part; with
		/// only ptr1, ptr3 is null.
		/// </summary>
		internal static IntPtr ConcatPidls( IntPtr ptr1, IntPtr ptr2, ref IntPtr ptr3 ) {
			if ( ptr1 == IntPtr.Zero && ptr2 == IntPtr.Zero) {
				ptr3 = IntPtr.Zero;
				return IntPtr.Zero;
			}

			if ( ptr1 == IntPtr.Zero) {
				ptr3 = Copy( ptr2 );
				return ptr3;
			}

			if ( ptr2 == IntPtr.Zero) {
				ptr3 = IntPtr.Zero;
				return Copy(ptr1);
			}

			int size1 = TotalSize( ptr1 );
			int size2 = TotalSize( ptr2 );

			// Each TotalSize includes its own terminator, but only one is kept. Example: sizes 22
			// and 16 give 36 bytes, made of 20 from the first list, 14 from the second and 2 for
			// the terminator.
			IntPtr result = Alloc(size1 + size2 - 2);
			IntPtr cur = result;

			Win32.CopyMemory( cur, ptr1, size1 - 2);
			cur = Win32.AdvancePtr( cur, size1 - 2 );

			ptr3 = cur;

			Win32.CopyMemory( cur, ptr2, size2 - 2 );
			cur = Win32.AdvancePtr( cur, size2 - 2 );

			/// final terminator
			Marshal.WriteInt16( cur, (short)0 );
					
			return result;
		}

		/// <summary>
		/// Compares size bytes from the last byte backwards and stops at the first difference. A
		/// size of zero or less compares equal.
		/// </summary>
		internal static unsafe bool CompareMemory( IntPtr mem1, IntPtr mem2, int size ) {
			byte * m1 = (byte *)mem1;
			byte * m2 = (byte *)mem2;

			while ( size -- > 0 )
				if ( m1[size] != m2[size] )
					return false;

			return true;
		}

		/// <summary>
		/// Byte length of the whole list including its two-byte terminator. An empty but non-null
		/// list gives 2, while a null pointer gives 0.
		/// </summary>
		internal static int TotalSize( IntPtr ptr ) {
			if ( ptr == IntPtr.Zero )
				return 0;

			int size = 2;
			for ( IntPtr cur = ptr; !IsTerminator( cur ); cur = Next( cur ) )
				size += Size( cur );
			return size;
		}

		/// <summary>
		/// Duplicates a list, terminator included, into CoTaskMem that the caller must free. A null
		/// pointer stays null.
		/// </summary>
		internal static IntPtr Copy( IntPtr ptr ) {
			int size = TotalSize( ptr );
			if ( size == 0 )
				return IntPtr.Zero;
			IntPtr ptr2 = Alloc( size );
			Win32.CopyMemory( ptr2, ptr, size );
			return ptr2;
		}

		/// <summary>
		/// Turns an allocation failure into an exception, so callers never receive a null buffer.
		/// </summary>
		internal static IntPtr Alloc( int size ) {
			IntPtr ptr = Marshal.AllocCoTaskMem( size );
			if ( ptr == IntPtr.Zero )
				throw new OutOfMemoryException();
			return ptr;
		}

		/// <summary>
		/// Chooses the wide or ANSI variant from Win32.IsUnicode, so lpFriendlyName must hold 260
		/// characters of that width.
		/// </summary>
		internal static bool GetName( IShellFolder lpsf, IntPtr lpi, DisplayNameFlags dwFlags, IntPtr lpFriendlyName, IMalloc lpMalloc ) {
			return Win32.IsUnicode ? GetNameW( lpsf, lpi, dwFlags, lpFriendlyName, lpMalloc ) : GetNameA( lpsf, lpi, dwFlags, lpFriendlyName, lpMalloc );
		}

		/// <summary>
		/// Asks the folder for the item's name in a STRRET on the stack and converts each of its
		/// three forms into a wide string in lpFriendlyName, capped at 260 characters. Returns
		/// false when the call fails or the form is not one of the three.
		/// </summary>
		internal static unsafe bool GetNameW( IShellFolder lpsf, IntPtr lpi, DisplayNameFlags dwFlags, IntPtr lpFriendlyName, IMalloc lpMalloc ) {
			bool bSuccess = true;
			StrRet sr = new StrRet();

			if ( lpsf.GetDisplayNameOf( lpi, (int)dwFlags, (IntPtr)(&sr) ) == Win32.S_OK ) {
				switch ( sr.uType ) {
					case StrRetType.WStr:
						Win32.lstrcpynW( lpFriendlyName, sr.pOleStr, 260 );
						// The shell allocated the WStr result, so it is freed through lpMalloc
						// after copying. The other forms live inside the item or the struct.
						lpMalloc.Free( sr.pOleStr );
						break;
					case StrRetType.Offset: {
						// For Offset, the first four bytes of the union hold a byte offset into
						// the item ID, read by reinterpreting the pointer field as an int.
						int t = *(int *)(&sr.pOleStr );
						Win32.MultiByteToWideChar( 0, 1, Win32.AdvancePtr( lpi, (int)t), -1, lpFriendlyName, 260 );
						break;
					}
					case StrRetType.CStr:
						// For CStr, the characters sit inline in the union, starting at the
						// address of pOleStr.
						Win32.MultiByteToWideChar( 0, 1, (IntPtr)(&sr.pOleStr), -1, lpFriendlyName, 260 );
						break;
					default:
						bSuccess = false;
						break;
				}
			}
			else
				bSuccess = false;

			return bSuccess;
		}

		/// <summary>
		/// Follows the same flow as GetNameW but writes an ANSI string. Wide results are narrowed
		/// and then freed, while Offset and CStr forms are copied as they are.
		/// </summary>
		internal static unsafe bool GetNameA( IShellFolder lpsf, IntPtr lpi, DisplayNameFlags dwFlags, IntPtr lpFriendlyName, IMalloc lpMalloc ) {
			bool bSuccess = true;
			StrRet sr = new StrRet();

			if ( lpsf.GetDisplayNameOf( lpi, (int)dwFlags, (IntPtr)(&sr) ) == Win32.S_OK ) {
				switch ( sr.uType ) {
					case StrRetType.WStr:
						Win32.WideCharToMultiByte( 0, 0, sr.pOleStr, -1, lpFriendlyName, 260, IntPtr.Zero, IntPtr.Zero );
						lpMalloc.Free( sr.pOleStr );
						break;
					case StrRetType.Offset: {
						int t = *(int *)(&sr.pOleStr);
						Win32.lstrcpynA( lpFriendlyName, Win32.AdvancePtr( lpi, (int)t), 260 );
						break;
					}
					case StrRetType.CStr:
						Win32.lstrcpynA( lpFriendlyName, (IntPtr)(&sr.pOleStr), 260 );
						break;
					default:
						bSuccess = false;
						break;
				}
			}
			else
				bSuccess = false;

			return bSuccess;
		}

		/// <summary>
		/// Marshals the managed path for the native call and frees it after parsing, so the
		/// returned list is the only allocation the caller must release.
		/// </summary>
		internal static IntPtr CreateFromPath( IntPtr hWnd, IShellFolder desktop, String path ) {
			IntPtr ansi_path = Marshal.StringToCoTaskMemAuto( path );
			IntPtr ret = CreateFromPath( hWnd, desktop, ansi_path );
			Marshal.FreeCoTaskMem( ansi_path );
			return ret;
		}

		/// <summary>
		/// Parses a path into a full item ID list starting from the desktop. Returns null on
		/// failure, and otherwise a shell-allocated list that the caller must free.
		/// </summary>
		internal static unsafe IntPtr CreateFromPath( IntPtr hWnd, IShellFolder desktop, IntPtr path ) {
			IntPtr pidl = IntPtr.Zero;
			IntPtr ptr = IntPtr.Zero;

			if (Win32.IsUnicode) {
				ptr = path;
			} else {
				// ParseDisplayName takes wide text only, so an ANSI path is first converted into a
				// stack buffer of 500 wide characters.
				byte * wpath = stackalloc byte[1000];
				Win32.MultiByteToWideChar( 0, 1, path, -1, (IntPtr)wpath, 500 );
				ptr = (IntPtr)wpath;
			}

			if ( desktop.ParseDisplayName( hWnd, IntPtr.Zero, ptr, IntPtr.Zero, (IntPtr)(&pidl), IntPtr.Zero ) < Win32.S_OK )
				return IntPtr.Zero;

			return pidl;
		}

		/// <summary>
		/// Copies the last cnt items of lpi, terminator included, into a new lpMalloc allocation.
		/// Returns null if the list has fewer than cnt items. Example: four items with cnt 1 skip
		/// three and copy the last item plus its terminator.
		/// </summary>
		internal static IntPtr CloneLastPart( IntPtr lpi, int cnt, IMalloc lpMalloc ) {
			IntPtr lpiTemp = IntPtr.Zero;
			int i = GetItemIDCount( lpi );
			if ( i < cnt )
				return IntPtr.Zero;
			i = i - cnt;
			lpiTemp = lpi;
			while ( i-- != 0 )
				lpiTemp = Next(lpiTemp);
			int cbTotal = TotalSize( lpiTemp );
			IntPtr lpiRes = lpMalloc.Alloc( cbTotal );
			Win32.CopyMemory( lpiRes, lpiTemp, cbTotal );
			return lpiRes;
		}

		/// <summary>
		/// Runs one shell verb on a single item through its context menu. The value of no indexes
		/// the verb table, and 11 selects the menu's default item. The menu is filled into a
		/// temporary popup so command IDs can be matched to verb names, and the finally block
		/// releases the context menu and destroys the popup on every path.
		/// </summary>
		internal static unsafe bool ShellExecuteHelper( IntPtr hwnd, IShellFolder lpsfParent, IntPtr lpi, IntPtr lpifq, int no, bool win2000, bool showUI, FolderView folderView, IntPtr hItem ) {
			// Indexes outside the twelve-entry verb table are rejected before any COM call.
			if ( no < 0 || no >= 12 )
				return false;

			IContextMenu icm = null;
			IntPtr lpcm = IntPtr.Zero;
			CMINVOKECOMMANDINFO cmi = new CMINVOKECOMMANDINFO();
			IntPtr hPopup = IntPtr.Zero;
			string [] verbArray = new string[] {"open", "Explore", "properties", "cut", "copy", "paste", "delete", "link", "find", "print", "rename", "default"};

			try {
				string cmd = verbArray[no];
				int res;

				res = lpsfParent.GetUIObjectOf( hwnd, 1, &lpi, ref Win32.IID_IContextMenu, IntPtr.Zero, &lpcm );
				if ( !Win32.SUCCEEDED( res ) )
					return false;

				if ( lpcm == IntPtr.Zero )
					return false;

				// Context menu objects that do not implement the interface are wrapped in
				// ContextMenuImpl. The raw pointer is released once the runtime wrapper holds its
				// own reference.
				Object o = Marshal.GetObjectForIUnknown( lpcm );
				icm = o as IContextMenu;
				if ( icm == null ) // Obsolete context menu object found
					icm = new ContextMenuImpl( o );
				Marshal.Release( lpcm );
				hPopup = Win32.CreatePopupMenu();
				if ( hPopup == IntPtr.Zero )
					return false;

				uint canonFlag = Win32.CMF_NORMAL | Win32.CMF_CANRENAME;
				// For the default verb, only the default item needs to be added to the menu.
				if ( no == 11 )
					canonFlag |= Win32.CMF_DEFAULTONLY;

				if ( !Win32.SUCCEEDED( icm.QueryContextMenu( hPopup, 0, Win32.CMD_MIN_ID, Win32.CMD_MAX_ID, canonFlag ) ) )
					return false;

				// On the default path, the verb name is looked up only to report it to
				// RaiseBeforeShellCommandExecute, and a false return cancels. str stays null when
				// neither lookup succeeds and is passed on as null.
				if ( no == 11 ) {
					int defID = Win32.GetMenuDefaultItem( hPopup, 0, Win32.GMDI_USEDISABLED );
					if ( defID == -1 )
						return false;

					byte * mystr = stackalloc byte[1000];
					string str = null;
					// The wide verb is tried first and the ANSI one second, both written into the
					// same 1000-byte stack buffer.
					if ( icm.GetCommandString( (IntPtr)(defID - 1) , Win32.GCS_VERBW, IntPtr.Zero, (IntPtr)mystr, 300 ) == Win32.S_OK ) {
						str = Marshal.PtrToStringUni( (IntPtr)mystr );
					} else if ( icm.GetCommandString( (IntPtr)(defID - 1) , Win32.GCS_VERBA, IntPtr.Zero, (IntPtr)mystr, 300 ) == Win32.S_OK ) {
						str = Marshal.PtrToStringAnsi( (IntPtr)mystr );
					}

					if ( folderView != null && !folderView.RaiseBeforeShellCommandExecute( str, hItem ) ) {
						return false;
					}

					cmi.cbSize = sizeof( CMINVOKECOMMANDINFO );
					cmi.fMask = InvokeCommandMask.NONE;
					cmi.hwnd = hwnd;
					cmi.lpVerb = Win32.MAKEINTRESOURCE( defID - Win32.CMD_MIN_ID );
					cmi.lpParameters = Win32.NULL;
					cmi.lpDirectory = Win32.NULL;
					cmi.nShow = Win32.SW_SHOWNORMAL;
					cmi.dwHotKey = 0;
					cmi.hIcon = Win32.NULL;

					if ( !Win32.SUCCEEDED ( icm.InvokeCommand( (IntPtr) (&cmi) ) ) )
						return false;

					return true;
				} else {
					// This case is for all the rest...
					// let systemdefault handel the rest
					int cnt, i;
					int menuid = 0;

					// Scans every item that is not a separator, reads its verb name and stops at
					// the first case-insensitive match with cmd. menuid stays 0 when nothing
					// matches, and the call then returns false.
					cnt = Win32.GetMenuItemCount( hPopup );

					byte * stdTempStr = stackalloc byte[1000];
					for ( i = 0; i < cnt; i++ ) {
						if ( ( Win32.GetMenuState ( hPopup, i, Win32.MF_BYPOSITION) & (int)Win32.MF_SEPARATOR ) == 0 ) {
							int id = Win32.GetMenuItemID( hPopup, i );
							if ( id != -1 ) {
								string str = null;
								// QueryContextMenu assigned IDs starting at CMD_MIN_ID, so
								// subtracting it gives the offset the handler expects.
								if ( icm.GetCommandString( (IntPtr)(id - Win32.CMD_MIN_ID), Win32.GCS_VERBW, IntPtr.Zero, (IntPtr)stdTempStr, 300 ) == Win32.S_OK ) {
									str = Marshal.PtrToStringUni( (IntPtr)stdTempStr );
								} else if ( icm.GetCommandString( (IntPtr)(id - Win32.CMD_MIN_ID), Win32.GCS_VERBA, IntPtr.Zero, (IntPtr)stdTempStr, 300 ) == Win32.S_OK ) {
									str = Marshal.PtrToStringAnsi( (IntPtr)stdTempStr );
								}

								if ( string.Compare( str, cmd, true ) == 0 ) {
									menuid = id;
									break;
								}
							}
						}
					}

					if ( menuid == 0 )
						return false;

					cmi.cbSize = Marshal.SizeOf( cmi );

					// UI is suppressed for open and Explore (indexes 0 and 1), and for every verb
					// when showUI is false.
					cmi.fMask = (InvokeCommandMask)(no < 2 || !showUI ? Win32.CMIC_MASK_FLAG_NO_UI : 0);

					cmi.hwnd = hwnd;
					cmi.lpVerb = Win32.MAKEINTRESOURCE( menuid - Win32.CMD_MIN_ID );
					cmi.lpParameters = Win32.NULL;
					cmi.lpDirectory = Win32.NULL;
					cmi.nShow = Win32.SW_SHOWNORMAL;
					cmi.dwHotKey = 0;
					cmi.hIcon = Win32.NULL;

					if ( Win32.SUCCEEDED( icm.InvokeCommand( (IntPtr) (&cmi) ) ) )
						return true;
				}
			} finally {
				if ( icm != null ) {
					ReleaseComObject( icm );
					icm = null;
				}
				if ( hPopup != IntPtr.Zero ) {
					Win32.DestroyMenu( hPopup );
					hPopup = IntPtr.Zero;
				}
			}

			return false;
		}

		/// <summary>
		/// Hands cmd to the shell with the open verb, so a document or URL opens in its associated
		/// program in a maximized window.
		/// </summary>
		internal static void ShellExecute( String cmd ) {
			Process.Start( new ProcessStartInfo ( cmd ) {
				UseShellExecute = true,
				Verb = "open",
				WindowStyle = ProcessWindowStyle.Maximized
			} );
		}

		internal static void OpenURL( String url ) {
			Process.Start( "iexplore.exe", url );
		}

		internal static void FillSolidRect( IntPtr hdc, ref RECT rect, int clr ) {
			Win32.SetBkColor( (IntPtr) hdc, clr );
			Win32.ExtTextOut( hdc, 0, 0, 2, ref rect, null, 0, Win32.NULL );
		}

		/// <summary>
		/// The passed handle is destroyed here, so the caller must not use or destroy hIcon
		/// afterwards. The returned Icon is the clone.
		/// </summary>
		internal static Icon IconFromHICON( IntPtr hIcon ) {
			Icon icon = Icon.FromHandle( hIcon );
			Icon res = (Icon) icon.Clone();
			icon.Dispose();

			Win32.DestroyIcon( hIcon );
			return res;
		}

		/// <summary>
		/// Returns an item's icon handle, small when it is 0 and the shell's default size
		/// otherwise. A null list stands for the desktop, whose list is fetched, used in a
		/// recursive call and then freed.
		/// </summary>
		internal static IntPtr GetShellIconFromPIDL( IntPtr lpi, int it ) {
			int flags = 0x0100 /*SHGFI_ICON*/ | 0x0008 /*SHGFI_PIDL*/;

			if ( it == 0 ) {
				flags |= 0x0001 /*SHGFI_SMALLICON*/;
			} else {
				flags |= 0;
			}

			if ( lpi == Win32.NULL ) {
				IntPtr ptr = Win32.NULL;
				Win32.SHGetSpecialFolderLocation( Win32.NULL, (int)SpecialFolders.DESKTOP, ref ptr );
				IntPtr retIcon = Helper.GetShellIconFromPIDL( ptr, it );
				Marshal.FreeCoTaskMem( ptr );
				return retIcon;
			}

			SHFILEINFO shfi = new SHFILEINFO();
			Win32.SHGetFileInfo( lpi, 0, ref shfi, SHFILEINFO.Size, flags );
			return shfi.hIcon;
		}

		/// <summary>
		/// Copies the desktop's display name into path, so the buffer must be as large as
		/// szDisplayName.
		/// </summary>
		internal static void GetDesktopDisplayName( IntPtr path ) {
			IntPtr ptr = Win32.NULL;
			Win32.SHGetSpecialFolderLocation( Win32.NULL, (int)SpecialFolders.DESKTOP, ref ptr );

			int flags = Win32.SHGFI_DISPLAYNAME | Win32.SHGFI_PIDL;
			SHFILEINFO shfi = new SHFILEINFO();
			Win32.SHGetFileInfo( ptr, 0, ref shfi, SHFILEINFO.Size, flags );
			Win32.lstrcpy( path, shfi.szDisplayName );

			Marshal.FreeCoTaskMem( ptr );
		}

		/// <summary>
		/// Resolves a shortcut item to the parsing name of its target. ExtractFolder splits the
		/// link's target list into a parent folder and last item, and GetName reads the name from
		/// that folder. Returns null when the item offers no link object.
		/// </summary>
		internal static unsafe String GetShortcutTarget( IShellFolder lpsf, IntPtr lpi ) {
			String ret = null;
			IntPtr lpcm =IntPtr.Zero;
			lpsf.GetUIObjectOf( IntPtr.Zero, 1, &lpi, ref Win32.IID_IShellLinkA, IntPtr.Zero, &lpcm );

			if ( lpcm != IntPtr.Zero ) {
				IShellLinkA link = Marshal.GetObjectForIUnknown( lpcm ) as IShellLinkA;
				if ( link != null ) {
					byte * path = stackalloc byte[1000];
					IntPtr ptr = IntPtr.Zero;
					link.GetIDList( (IntPtr) (&ptr ) );
					IShellFolder lpsf2 = ExtractFolder( ref lpi, ptr );
					IMalloc lpMalloc = Win32.GetIMalloc();
					if ( lpsf2 != null )
						GetName( lpsf2, lpi, DisplayNameFlags.ForParsing, (IntPtr)path, lpMalloc );
					// lpi now points inside the target list, so the name must be read before that
					// list is freed.
					lpMalloc.Free( ptr );
					ReleaseComObject( lpMalloc ); lpMalloc = null;
					ReleaseComObject( lpsf2 );
					ReleaseComObject( link ); link = null;
					ret = Marshal.PtrToStringAuto( (IntPtr)path );
				}
				Marshal.Release( lpcm );
			}

			return ret;
		}

		/// <summary>
		/// Writes the item's display name into text. A null list means the desktop, and its parsing
		/// form is taken as the desktop's file system path.
		/// </summary>
		internal static void GetDisplayNameFromPIDL( IntPtr lpifq, DisplayNameFlags dsf, IntPtr text, IMalloc lpMalloc ) {
			if ( lpifq == Win32.NULL ) {
				if ( (dsf & DisplayNameFlags.ForParsing ) != 0)
					SHGetDesktopPath( text, IntPtr.Zero );
				else
					GetDesktopDisplayName( text );

				return;
			}

			IShellFolder lpsf = null;
			IntPtr lpi = Win32.NULL;
			lpsf = ExtractFolder( ref lpi, lpifq );
			if ( lpsf != null ) {
				GetName( lpsf, lpi, dsf, text, lpMalloc );
				ReleaseComObject( lpsf );
				lpsf = null;
			}
		}

		/// <summary>
		/// Packs the major version into the high word and the minor version into the low word, so
		/// 6.10 gives 0x0006000A. Any failure or exception yields 0.
		/// </summary>
		internal static int GetComCtl32Version() {
			try {
				DLLVERSIONINFO dvi = new DLLVERSIONINFO();
				dvi.cbSize = Marshal.SizeOf<DLLVERSIONINFO>( dvi  );

				if ( Win32.SUCCEEDED( Win32.DllGetVersion(  ref dvi ) ) )
					return Win32.MAKELONG( (ushort)dvi.dwMinorVersion, (ushort)dvi.dwMajorVersion );
			} catch {
			}
			return 0;
		}

		/// <summary>
		/// Uses the same packing as GetComCtl32Version, queried from shell32.
		/// </summary>
		internal static int GetShell32Version() {
			try {
				DLLVERSIONINFO dvi = new DLLVERSIONINFO();
				dvi.cbSize = Marshal.SizeOf<DLLVERSIONINFO>( dvi );

				if ( Win32.SUCCEEDED( Win32.DllGetVersion_Shell32(  ref dvi ) ) )
					return Win32.MAKELONG( (ushort)dvi.dwMinorVersion, (ushort)dvi.dwMajorVersion );
			} catch {
			}

			return 0;
		}

		internal static void FillSolidRect( IntPtr hdc, int x1, int y1, int x2, int y2, int clr ) {
			RECT rect = new RECT( x1, y1, x2, y2 );
			FillSolidRect( hdc, ref rect, clr );
		}

		/// <summary>
		/// Creates a monochrome mask bitmap and a copy of hBmp, draws into both with red as the
		/// background color, and combines them with CreateIconIndirect. The original bitmap is not
		/// modified, the temporary DCs and bitmaps are deleted, and the caller owns the returned
		/// icon handle.
		/// </summary>
		internal static IntPtr IconFromBitmap( IntPtr hBmp ) {
			int clr = Win32.RGB( 0xff, 0, 0 );
			SIZE sz = new SIZE();
			BITMAP bm = new BITMAP();

			Win32.GetObject( hBmp, bm.Size, ref bm );
			sz.cx = bm.bmWidth;
			sz.cy = bm.bmHeight;

			IntPtr hMonoBitmap = Win32.NULL;
			IntPtr hIcon = Win32.NULL;
			IntPtr hOldBitmap;
			IntPtr hOldMemBitmap;
			IntPtr hDC;
			IntPtr hMemDC;

			hDC = Win32.CreateCompatibleDC( Win32.NULL );
			hMonoBitmap = Win32.CreateBitmap( sz.cx, sz.cy, 1, 1, Win32.NULL );
			hOldBitmap = Win32.SelectObject( hDC, hMonoBitmap );

			hMemDC = Win32.CreateCompatibleDC( Win32.NULL );
			hIcon = Win32.CopyImage( hBmp, Win32.IMAGE_BITMAP, 0, 0, 0 );
			hOldMemBitmap = Win32.SelectObject( hMemDC, hIcon );
			// Draw the mask
			FillSolidRect( hDC, 0, 0, sz.cx, sz.cy, clr );
			Win32.SetBkColor( hMemDC, clr );
			Win32.BitBlt( hDC, 0, 0, sz.cx, sz.cy, hMemDC, 0, 0, 0x00CC0020 /*SRCCOPY*/ );

			// Draw the icon
			Win32.BitBlt( hMemDC, 0, 0, sz.cx, sz.cy, hDC, 0, 0, Win32.SRCINVERT );

			// The previous bitmaps are selected back before deletion, because a bitmap still
			// selected into a DC cannot be deleted.
			if ( hOldBitmap != IntPtr.Zero )
				Win32.SelectObject( hDC, hOldBitmap );

			if ( hOldMemBitmap != IntPtr.Zero )
				Win32.SelectObject( hMemDC, hOldMemBitmap );

			ICONINFO ii = new ICONINFO();
			ii.fIcon = 1;
			ii.hbmColor = hIcon;
			ii.hbmMask = hMonoBitmap;

			// CreateIconIndirect copies both bitmaps, which is why they can be deleted right
			// after.
			IntPtr hNewIcon = Win32.CreateIconIndirect( ref ii );
			Win32.DeleteObject( hIcon );
			Win32.DeleteObject( hMonoBitmap );
			Win32.DeleteDC( hDC );
			Win32.DeleteDC( hMemDC );

			return hNewIcon;
		}

		/// <summary>
		/// Converts the image list's last image into a new icon through IconFromBitmap, appends it
		/// and returns its index. The list must not be empty, since count-1 is used as an index.
		/// </summary>
		internal static int AddTransparentImage( IntPtr iml ) {
			int cx = 0, cy = 0;
			Win32.ImageList_GetIconSize( iml, ref cx, ref cy );
			int count = Win32.ImageList_GetImageCount( iml );
			IntPtr hIcon = Win32.ImageList_GetIcon( iml, count-1, 0 /*ILD_NORMAL*/ );
			ICONINFO ii = new ICONINFO();
			Win32.GetIconInfo(hIcon, ref ii );
			IntPtr hNew = IconFromBitmap( ii.hbmColor );
			// GetIconInfo creates both bitmaps for the caller, so they are deleted here once the
			// new icon exists.
			Win32.DeleteObject( ii.hbmColor );
			Win32.DeleteObject( ii.hbmMask );
			Win32.DestroyIcon( hIcon );
			int index = Win32.ImageList_AddIcon( iml, hNew );
			Win32.DestroyIcon( hNew );
			return index;
		}

		/// <summary>
		/// Reads the InstallDir value under a per-user key and creates the key if it is absent.
		/// Returns null when the value is missing or is not a string.
		/// </summary>
		internal static String GetInstallDir() {
			String InstallDir = null;
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DrabeTor\FolderViewWPF2012");
			try {
				InstallDir = key.GetValue( "InstallDir" ) as String;
			} catch {

			}

			if ( key != null )
				key.Close();

			return InstallDir;
		}

		/// <summary>
		/// Binds a child folder from the given folder and returns the HRESULT, with lpsf null on
		/// failure. The folder interface is always requested and pbc and riid are ignored. Objects
		/// that do not implement the interface are wrapped in ShellFolderImpl.
		/// </summary>
		internal static unsafe int BindToObject( IShellFolder desktop, IntPtr pidl, [In] IntPtr pbc, [In] ref Guid riid, out IShellFolder lpsf ) {
			IntPtr ptr;
			lpsf = null;
			int res = desktop.BindToObject( pidl, IntPtr.Zero, ref Win32.IID_IShellFolder, (IntPtr*) (&ptr) );
			if (Win32.SUCCEEDED (res ) ) {
				Object o = Marshal.GetObjectForIUnknown( ptr );
				Marshal.Release( ptr );
				lpsf = o as IShellFolder;
				if ( lpsf == null ) // Obsolete shell folder object found
					lpsf = new ShellFolderImpl( o );
			}
			return res;
		}

		/// <summary>
		/// Releases runtime-callable wrappers only. Objects whose type name ends in Impl are the
		/// reflection wrappers, which are not COM objects, and any exception, including the one a
		/// null argument raises, is swallowed.
		/// </summary>
		internal static void ReleaseComObject( Object o ) {
			try {
				if ( !o.GetType().Name.EndsWith( "Impl" ) )
					Marshal.ReleaseComObject( o );
			} catch {
			}
		}

		#endregion
	}
}
