/*
 * Helpers for Windows shell interop: walking, measuring, splitting, copying and joining item ID
 * lists, getting display names and parent folders for them, running context-menu verbs, and GDI
 * icon, menu, variant and version utilities. An item ID list is a chain of items, each prefixed by
 * a 2-byte byte count, ending in a zero count. Most list routines build on Size, Next and
 * IsTerminator. ExtractFolder and SplitItemID cut a full list into a parent and a last item, which
 * GetName, GetDisplayNameFromPIDL and GetShortcutTarget then query through the parent folder.
 * Memory comes either from the IMalloc passed in or from CoTaskMem via Alloc, and ownership of
 * returned blocks passes to the caller.
 */
namespace LogicNP.FileViewControl
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Runtime.InteropServices;
   using System.Windows.Forms;
	using SHELLDLLDEFVIEWPROC = System.IntPtr;
	using ULONG = System.UInt32;

	internal partial class Helper
	{
		/// <summary>
		/// Counts items by following each 2-byte size prefix until a zero size. A list of items
		/// sized 20 and 30 bytes followed by the terminator gives 2. A null pointer counts as 0,
		/// and a bare terminator also gives 0.
		/// </summary>
		internal static int GetItemIDCount( IntPtr lpi )
		{
			if( lpi == IntPtr.Zero )
				return 0;

			int ret = 0;
			while( !IsTerminator( lpi ) )
			{
				ret++;
				lpi = Next( lpi );
			}
			return ret;
		}

		/// <summary>
		/// Writes the desktop's file system path into str via SHGetPathFromIDList and frees the
		/// desktop ID list with FreeCoTaskMem. If the location lookup fails, two zero bytes are
		/// written, so str holds an empty string in either character width.
		/// </summary>
		internal static void SHGetDesktopPath( IntPtr str, IntPtr hWnd )
		{
			IntPtr pidl = IntPtr.Zero;
			if( Win32.SHGetSpecialFolderLocation( hWnd , (int)CommonDirectory.CSIDL_DESKTOP, ref pidl ) == 0 )
			{
				Win32.SHGetPathFromIDList( pidl, str );
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem( pidl );
			}
			else
				Win32.FillMemory( str, 2, 0 ); 
		}


		/// <summary>
		/// Reads the first 2 bytes as the item size, where zero marks the end of the list. p must
		/// point to readable memory.
		/// </summary>
		internal static unsafe bool IsTerminator( IntPtr p )
		{ 
			return *(ushort*)(void*)p == (ushort)(int)0;
		}

		/// <summary>
		/// Advances by the current item's own size, which includes its 2-byte prefix: an item whose
		/// prefix reads 20 moves the pointer 20 bytes. Called on the terminator, it returns the
		/// same pointer.
		/// </summary>
		internal static unsafe IntPtr Next( IntPtr ptr )
		{
			return (IntPtr)( (byte*)(void*)ptr + Size(ptr) );
		}

		internal static unsafe int Size( IntPtr ptr )
		{
			return *(ushort*) (void*)ptr;
		}

		/// <summary>
		/// Returns the parent folder of the last item in lpifq and sets lpi to point at that last
		/// item inside lpifq, not at a copy. An empty list yields null. A single item is treated as
		/// a child of the desktop, so the desktop folder is returned and lpi is lpifq itself.
		/// </summary>
		internal static IShellFolder ExtractFolder( ref IntPtr lpi, IntPtr lpifq )
		{
			int		l,i;
			IShellFolder lpsf = null, lpsfDesktop = null;

			IntPtr lpi0,lpi1;
			short cb0;

			l = GetItemIDCount( lpifq );			/* count the items */
			i =0;
			if( l == 0 )
				return null;
			else if( l == 1 )						/* must be desktop */
			{
				lpsf = Win32.GetSHDesktop();
			
				lpi = lpifq;
				return lpsf;
			}

			// Walks past all but the last item. With items of 10, 20 and 30 bytes, two steps leave
			// lpi1 at byte offset 30, the start of the last item.
			l--;
			lpi1 = lpifq;
			for( ; l !=0; l--)
			{
				i+= Size(lpi1);
				lpi1 = Next(lpi1);
			}

			lpi = lpi1;
	
			
			// Zeroing the last item's size makes lpifq read as the parent list during the bind;
			// the original size is written back afterwards. lpifq must therefore be writable, and
			// it is unchanged on return. If the bind fails, lpsf stays null.
			cb0 = Marshal.ReadInt16(lpi1);
			Marshal.WriteInt16(lpi1, (short)0);
			lpsfDesktop = Win32.GetSHDesktop();
			Guid g = Win32.IID_IShellFolder;
			BindToObject( lpsfDesktop, lpifq, Win32.NULL, ref g, out lpsf);
			Marshal.WriteInt16(lpi1, cb0);
			return lpsf;
		}

		/// <summary>
		/// Splits lpifq into a newly allocated parent list (lpi1) and a pointer to its last item
		/// (lpi2) inside lpifq. Returns 0 for an empty list and 1 otherwise. For a single item,
		/// lpi1 is null and lpi2 is lpifq.
		/// </summary>
		internal static int SplitItemID( ref IntPtr lpi1, ref IntPtr lpi2, IntPtr lpifq, IMalloc lpMalloc )
		{
			int		l,i;

			int cb;

			l = i =0;
			lpi2 =lpi1 = lpi1 = lpi2 = Win32.NULL;
			
			
			IntPtr lpifqNext=Win32.NULL;

			l = GetItemIDCount( lpifq );			/* count the items */
			if( l == 0 )
				return 0;
			else if( l == 1 )						/* must be desktop */
			{
				lpi1 = Win32.NULL;
				lpi2 = lpifq;
				return 1;
			}

			l--;
			lpifqNext = lpifq;
			for( ; l !=0; l--)
			{
				// i sums the sizes of the skipped items, giving the byte length of the parent
				// part.
				i+= Size(lpifqNext);
				lpifqNext = Next(lpifqNext);
			}

			lpi2 = lpifqNext;
			
			// Allocates the parent bytes plus a 2-byte terminator. For items of 10, 20 and 30
			// bytes, i is 30, 32 bytes are allocated and the zero is written at offset 30. The
			// block belongs to lpMalloc's heap.
			lpi1 = lpMalloc.Alloc( i+2 );

			Win32.CopyMemory( lpi1, lpifq, i );
			IntPtr termp = Win32.AdvancePtr( lpi1, i );
			Marshal.WriteInt16( termp, (short) 0 );
			return 1;
		}


		/// <summary>
		/// Copies only the first item of ptr into a new lpMalloc block and terminates it, making a
		/// one-item list; a 24-byte item gives a 26-byte block. If ptr starts at the terminator,
		/// nothing is allocated and zero is returned.
		/// </summary>
		internal static IntPtr CopyITEMID( IMalloc lpMalloc, IntPtr ptr )
		{ 
			int i = Size(ptr);
			
			if (i == 0)
				return IntPtr.Zero;
			IntPtr localptr = lpMalloc.Alloc( i+2 );

			Win32.CopyMemory(localptr, ptr, i);
			IntPtr termp = Win32.AdvancePtr( localptr , i);
			Marshal.WriteInt16(termp, (short)0);
			return localptr;
		}

		/// <summary>
		/// Performs the same join without exposing where the second part starts.
		/// </summary>
		internal static IntPtr ConcatPidls( IntPtr ptr1, IntPtr ptr2 )
		{
			IntPtr ptr = IntPtr.Zero;
			return ConcatPidls(ptr1,ptr2,ref ptr);
		}
   
		/// <summary>
		/// Joins two lists into one CoTaskMem block from Alloc and sets ptr3 to where the second
		/// list's items begin within the result. Both null gives zero. If only ptr1 is null, the
		/// result is a copy of ptr2 and ptr3 equals it. If only ptr2 is null, the result is a copy
		/// of ptr1 and ptr3 is zero.
		/// </summary>
		internal static IntPtr ConcatPidls( IntPtr ptr1, IntPtr ptr2, ref IntPtr ptr3 )
		{
			ptr3 = IntPtr.Zero;

			if (ptr1 == IntPtr.Zero && ptr2 == IntPtr.Zero)
			{
				ptr3 = IntPtr.Zero;
				return IntPtr.Zero;
			}
			else if (ptr1 == IntPtr.Zero)
			{
				ptr3 = Copy(ptr2);
				return ptr3;
			}
			else if (ptr2 == IntPtr.Zero)
			{
				ptr3 = IntPtr.Zero;
				return Copy(ptr1);
			}
			// TotalSize counts each terminator, so one terminator's 2 bytes are dropped. A 32-byte
			// ptr1 (30 bytes of items) and a 22-byte ptr2 give 52 bytes, with ptr3 at offset 30
			// and the terminator at offset 50.
			int size1 = TotalSize(ptr1);
			int size2 = TotalSize(ptr2);
			IntPtr localptr1, localptr2 = Alloc(size1 + size2 - 2);
			localptr1 = localptr2;
			Win32.CopyMemory(localptr1, ptr1, size1 - 2);		// Don't copy terminator
			localptr1 = Win32.AdvancePtr(localptr1, size1 - 2);
			ptr3 = localptr1;
			Win32.CopyMemory(localptr1, ptr2, size2 - 2);		// Don't copy terminator
			localptr1 = Win32.AdvancePtr(localptr1, size2 - 2);		// then copy terminator
			Marshal.WriteInt16(localptr1, (short)0);
			return localptr2;
		}

		/// <summary>
		/// Compares size bytes from the last toward the first and stops at the first difference. A
		/// size of 0 or less returns true.
		/// </summary>
		internal static Boolean CompareMemory( IntPtr mem1, IntPtr mem2, int size ) 
		{
			unsafe
			{
				byte *lpMem1 = (byte *)(void *)mem1;
				byte *lpMem2 = (byte *)(void *)mem2;

				while( size-- > 0 )
					if( lpMem1[size] != lpMem2[size] )
						return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the byte length of the whole list including its 2-byte terminator. Items of 20
		/// and 30 bytes give 52, a bare terminator gives 2, and null gives 0, which lets callers
		/// tell null apart from an empty list.
		/// </summary>
		internal static int TotalSize( IntPtr ptr )
		{
			int total = 2;

			if (ptr == IntPtr.Zero )
				return 0;

			IntPtr ptrTmp = ptr;
			while (!IsTerminator(ptrTmp))
			{
				total += Size(ptrTmp);
				ptrTmp = Next(ptrTmp);
			}

			return total;
		}

		/// <summary>
		/// Duplicates the whole list, terminator included, into a CoTaskMem block; null gives zero.
		/// </summary>
		internal static IntPtr Copy( IntPtr ptr )
		{
			int total = TotalSize( ptr );
			if (total == 0)
				return IntPtr.Zero;
            IntPtr dest = Alloc( total );
			Win32.CopyMemory(dest, ptr, total);
			return dest;
		}
      
		/// <summary>
		/// Turns a failed CoTaskMem allocation into OutOfMemoryException, so callers never receive
		/// a null block.
		/// </summary>
		internal static IntPtr Alloc( int size )
		{
			IntPtr val = Marshal.AllocCoTaskMem( size );
			if( val == IntPtr.Zero )
				throw new System.OutOfMemoryException();
			return val;
		}

		/// <summary>
		/// Picks the wide or ANSI routine according to Win32.IsUnicode, so lpFriendlyName receives
		/// text in the platform's character width and must hold MAX_PATH characters. lpi is a
		/// single item relative to lpsf.
		/// </summary>
		internal static bool GetName( IShellFolder lpsf, IntPtr lpi, 
									  DisplayNameFlags dwFlags, IntPtr lpFriendlyName, 
									  IMalloc lpMalloc )
		{ 

			if (Win32.IsUnicode)
				return GetNameW( lpsf, lpi, dwFlags, lpFriendlyName, lpMalloc);
			else
				return GetNameA( lpsf, lpi, dwFlags, lpFriendlyName, lpMalloc);
		}

		internal static unsafe bool GetNameW(IShellFolder lpsf, IntPtr lpi, 
					DisplayNameFlags dwFlags, IntPtr lpFriendlyName, 
					IMalloc lpMalloc)
		{
			bool bSuccess = true;
			StrRet str = new StrRet();

			// The shell fills the StrRet on the stack. Any result other than NOERROR returns false
			// and leaves lpFriendlyName untouched.
			if (lpsf.GetDisplayNameOf( lpi, (int)dwFlags, new IntPtr(&str)) == Win32.NOERROR)
			{
				StrRetType uType = str.uType;
				switch (uType)
				{
					// The shell allocated this string, so it is freed through lpMalloc after being
					// copied.
					case StrRetType.STRRET_WSTR:
						Win32.lstrcpynW( lpFriendlyName, str.pOleStr, 
							Win32.MAX_PATH);
						lpMalloc.Free( str.pOleStr );
						break;
					// Here the union holds a byte offset into the item ID lpi, where an ANSI
					// string sits. The first 4 bytes of the union are read as that offset, and the
					// string is widened into the output.
					case StrRetType.STRRET_OFFSET:
						int nOffset = *(int *)(&str.pOleStr);
						Win32.MultiByteToWideChar( 0, Win32.MB_PRECOMPOSED,
							Win32.AdvancePtr(lpi, nOffset), -1, 
							lpFriendlyName, Win32.MAX_PATH );
						break;
                    // The ANSI characters are stored inline in the StrRet itself, starting at the
                    // pOleStr field, so that field's address is passed instead of its value.
                    case StrRetType.STRRET_CSTR:
						Win32.MultiByteToWideChar(0, Win32.MB_PRECOMPOSED,
							new System.IntPtr(&str.pOleStr), 
							-1, lpFriendlyName, Win32.MAX_PATH);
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
		/// ANSI counterpart of GetNameW, handling the same three StrRet forms. The wide form is
		/// narrowed with the system code page and then freed; the offset and inline forms are
		/// copied directly, up to MAX_PATH characters.
		/// </summary>
		internal static unsafe bool GetNameA(IShellFolder lpsf, IntPtr lpi,
					DisplayNameFlags dwFlags, IntPtr lpFriendlyName, 
					IMalloc lpMalloc)
		{ 
			bool bSuccess = true;
			StrRet str = new StrRet();
			
			if (lpsf.GetDisplayNameOf( lpi, (int)dwFlags, new IntPtr(&str)) == Win32.NOERROR)
			{ 
				StrRetType uType = str.uType;
				switch (uType)
				{
					case StrRetType.STRRET_WSTR: 
						Win32.WideCharToMultiByte( 0, 0, str.pOleStr, -1, 
							lpFriendlyName, Win32.MAX_PATH, IntPtr.Zero, 
							IntPtr.Zero );
						lpMalloc.Free( str.pOleStr );
						break;
					case StrRetType.STRRET_OFFSET:
						int nOffset = *(int *)(&str.pOleStr);
						Win32.lstrcpynA( lpFriendlyName, 
							Win32.AdvancePtr(lpi, nOffset), Win32.MAX_PATH);
						break;
					case StrRetType.STRRET_CSTR:
						Win32.lstrcpynA( lpFriendlyName, new IntPtr(&str.pOleStr), Win32.MAX_PATH);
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
		/// Chooses the wide or ANSI routine by Win32.IsUnicode, the same way GetName does, for a
		/// StrRet the caller already holds.
		/// </summary>
		internal static unsafe bool GetStrFromStrRet( IntPtr lpi, StrRet *str, 
										  IntPtr lpFriendlyName, 
										  IMalloc lpMalloc)
		{
			if( Win32.IsUnicode)
				return GetStrFromStrRetW( lpi, str, lpFriendlyName, lpMalloc);
			else
				return GetStrFromStrRetA( lpi, str, lpFriendlyName, lpMalloc);
		}
		
		/// <summary>
		/// Marshals path in the platform's default character width into CoTaskMem, lets the pointer
		/// overload parse it, then frees the copy whether or not parsing worked. The returned ID
		/// list is zero on failure.
		/// </summary>
		internal static IntPtr CreateFromPath( IntPtr hWnd, IShellFolder desktop, string path )
		{
            IntPtr localptr = Marshal.StringToCoTaskMemAuto( path );
			IntPtr pidl = CreateFromPath( hWnd, desktop, localptr );
			Marshal.FreeCoTaskMem( localptr );
			return pidl;
		}

		
		/// <summary>
		/// Parses a path into a full ID list relative to the desktop. ParseDisplayName needs a wide
		/// string, so on ANSI platforms the text is first widened into a 1000-byte stack buffer
		/// holding up to 500 wide characters.
		/// </summary>
		internal static unsafe IntPtr CreateFromPath( IntPtr hWnd, IShellFolder desktop, IntPtr path )
		{
			int eaten;
			IntPtr lpifq = IntPtr.Zero;		
			IntPtr newPath;
			
		  if( !Win32.IsUnicode)
			{
				byte* newBuff =  stackalloc byte[1000];

				Win32.MultiByteToWideChar( 0, Win32.MB_PRECOMPOSED, path, -1,
							new IntPtr(newBuff), 500 );
				   
				newPath = new IntPtr(newBuff);
			}
		  else
				newPath = path;

			// The return value is read as an HRESULT: a negative one yields zero, otherwise lpifq
			// holds the shell-allocated list.
			eaten = desktop.ParseDisplayName( hWnd, IntPtr.Zero, newPath, IntPtr.Zero,
											  new IntPtr(&lpifq), IntPtr.Zero );
			if( eaten < 0 )
				return IntPtr.Zero;
			return lpifq;
		}

		
		/// <summary>
		/// Copies the last cnt items of lpi, with terminator, into a new lpMalloc block. With 3
		/// items and cnt 1, two items are skipped and size3 + 2 bytes are copied. cnt 0 yields a
		/// bare 2-byte terminator, and a cnt larger than the item count yields zero.
		/// </summary>
		internal static IntPtr  CloneLastPart( IntPtr lpi, int cnt, IMalloc lpMalloc )
		{ 
			int i;
			IntPtr lpifqThis = IntPtr.Zero;
			IntPtr lpifqLast = IntPtr.Zero;

			int l = GetItemIDCount( lpi );
			if( l < cnt )
				return IntPtr.Zero;
			l -= cnt;
			lpifqThis = lpi;
			while(l-- != 0)
				lpifqThis = Next(lpifqThis);

			/* copy last entries to the new memory area */
			i = TotalSize( lpifqThis );
			lpifqLast = lpMalloc.Alloc( i );
			Win32.CopyMemory( lpifqLast, lpifqThis, i );
			
			return lpifqLast;
		}

		/// <summary>
		/// Runs one of twelve verbs, chosen by index no, on num items of lpsfParent through their
		/// shell context menu. Returns true only if InvokeCommand succeeds. An out-of-range index,
		/// no context menu, a failed menu build, an unmatched verb or a cancel from fileView all
		/// return false.
		/// </summary>
		internal static unsafe bool ShellExecuteHelper( IntPtr hwnd, IShellFolder lpsfParent,
									   IntPtr* lpi, int num, int no,
									   bool win2000, bool showUI, FileView fileView )
		{
			if( no < 0 || no >= 12 )
			{ 
				return false;
			}

			IContextMenu icm = null;

			int iRes;
			CMINVOKECOMMANDINFO cmi = new CMINVOKECOMMANDINFO();
			IntPtr hMenu = IntPtr.Zero;
			
#pragma warning disable 219
			// Indices into this table are the values of no. The default entry is handled through
			// FileViewVerbs.defaultVerb rather than matched by name.
			string[] cVerbs = new string[] { "open", "Explore", "properties", 
                        "cut", "copy", "paste", "delete", "link", "find",
                        "print", "rename", "default" };		

            try
			{	
				IntPtr ppcm = IntPtr.Zero;
				string lpVerb = cVerbs[no];

				iRes = lpsfParent.GetUIObjectOf( hwnd, (uint)num, lpi,
					ref Win32.IID_IContextMenu, IntPtr.Zero , &ppcm );

				if( !Win32.SUCCEEDED( iRes ) || ppcm == IntPtr.Zero )
					return false;

				// The runtime wrapper keeps its own reference, so the raw pointer from
				// GetUIObjectOf is released once it is wrapped. If the wrapper does not expose
				// IContextMenu, a ContextMenuImpl is built around it.
				object lpICommand = Marshal.GetObjectForIUnknown( ppcm );


				icm = lpICommand as IContextMenu;

				if( icm == null )
					icm = new ContextMenuImpl( lpICommand );

				Marshal.Release( ppcm );

				hMenu = Win32.CreatePopupMenu();

				if( hMenu == IntPtr.Zero )
					return false;

				uint uFlags = (uint)ContextMenuFlags.Explore;
				//IsDefault condition
				if( no == (int)FileViewVerbs.defaultVerb)
					uFlags  |= (uint)ContextMenuFlags.DefaultOnly;
				
				// Command IDs start at 1 and run to 0x7FFF, so a menu ID minus 1 is the command
				// offset that GetCommandString and InvokeCommand expect; an ID of 0 never names an
				// item.
				iRes = icm.QueryContextMenu( hMenu, 0, 1, 0x7FFF, uFlags );

				if( !Win32.SUCCEEDED( iRes ) )
					return false;

			

				//special case for IsDefault
				if( no == (int)FileViewVerbs.defaultVerb)
				{
					// For the default verb no name lookup is needed: the menu's default item ID is
					// used directly, and -1 means the menu has none.
					int iDefIndex = Win32.GetMenuDefaultItem( hMenu, 0, 1 );
					if( iDefIndex == -1 )
					{ 
						Win32.DestroyMenu( hMenu );
						hMenu = IntPtr.Zero;
						return false;
					}

					if( fileView != null )
					{
						byte* buff = stackalloc byte[1000];
						string cmd = string.Empty;
                        // The verb name is requested as Unicode first and as ANSI if that fails,
                        // and stays empty when both fail. fileView can cancel the command by
                        // returning false.
                        if (icm.GetCommandString(new IntPtr(iDefIndex - 1), (int)IContextMenuGetCommandString.GCS_UNICODE, IntPtr.Zero, new IntPtr(buff), 300) == 0)
							cmd = Marshal.PtrToStringUni( new IntPtr(buff) );
						else if( icm.GetCommandString( new IntPtr(iDefIndex - 1), (int)IContextMenuGetCommandString.GCS_ANSI, IntPtr.Zero,new IntPtr(buff), 300) == 0 )
							cmd = Marshal.PtrToStringAnsi( new IntPtr(buff) );


						if( !fileView.FireBeforeShellCommandExecute( cmd ) )
						{
							Win32.DestroyMenu( hMenu );
							hMenu = IntPtr.Zero;
							return false;
						}
					}

					//Invoke command
					cmi.cbSize = sizeof(CMINVOKECOMMANDINFO);;
					cmi.fMask = InvokeCommandMask.NONE;
					cmi.hwnd = hwnd;
					cmi.lpVerb = Win32.MAKEINTRESOURCE( iDefIndex-1 );
					cmi.lpParameters = Win32.NULL; 
					cmi.lpDirectory = Win32.NULL;
					cmi.nShow = 1;
					cmi.dwHotKey = 0;
					cmi.hIcon = IntPtr.Zero;

					iRes = icm.InvokeCommand( new IntPtr(&cmi) );

					if( !Win32.SUCCEEDED( iRes ) )
					{
						Win32.DestroyMenu( hMenu );
						hMenu = IntPtr.Zero;
						return false;
					}
					else
					{
						return true;
					}
				}

				//-------------- get the proper verb from other than IsDefault----------
				int sID = 0;
				int cnt = Win32.GetMenuItemCount( hMenu );
				byte* buff2 = stackalloc byte[1000];
			
				// Walks every non-separator item, fetches its verb name and compares it
				// case-insensitively with the requested verb; the first match wins.
				for( int i = 0; i < cnt; i++ )
				{
					if( ( Win32.GetMenuState( hMenu, i,  (int)MF.BYPOSITION ) & (int)MF.SEPARATOR) == 0 )
					{
						int itemID = Win32.GetMenuItemID( hMenu, i );
						if( itemID != -1 )
						{
							string cmd = null;
							if (icm.GetCommandString(new IntPtr(itemID - 1), (int)IContextMenuGetCommandString.GCS_UNICODE, IntPtr.Zero, new IntPtr(buff2), 300) == 0)
								cmd = Marshal.PtrToStringUni(new IntPtr(buff2));
							else if (icm.GetCommandString(new IntPtr(itemID - 1), (int)IContextMenuGetCommandString.GCS_ANSI, IntPtr.Zero, new IntPtr(buff2), 300) == 0)
								cmd = Marshal.PtrToStringAnsi(new IntPtr(buff2));
							if( string.Compare( cmd, lpVerb, true ) == 0 )
							{
								sID = itemID;
								break;
							}

						}
					}
				}

				if( sID == 0 )
					return false;

				cmi.cbSize = Marshal.SizeOf( cmi );
				// No UI is requested for open and Explore (indices 0 and 1), and for every verb
				// when showUI is false.
				cmi.fMask = no < 2 || !showUI ? 
                    InvokeCommandMask.NOUI : (InvokeCommandMask)0;
				cmi.hwnd = hwnd;
				cmi.lpVerb = Win32.MAKEINTRESOURCE( sID-1 );
				cmi.lpParameters = Win32.NULL; 
				cmi.lpDirectory = Win32.NULL;
				cmi.nShow = 1;
				cmi.dwHotKey = 0;
				cmi.hIcon = IntPtr.Zero;
				
				iRes = icm.InvokeCommand( new IntPtr(&cmi) );

				if( Win32.SUCCEEDED( iRes ) )
					return true;


			}
			finally
			{
				// Runs on every return path, including the early ones. The context-menu wrapper is
				// released, and the popup menu is destroyed unless an earlier branch already did
				// so and cleared hMenu.
				if( icm != null)
				{
					ReleaseComObject( icm );
					icm = null;
				}

				if( hMenu != IntPtr.Zero )
				{
					Win32.DestroyMenu( hMenu );
					hMenu = IntPtr.Zero;
				}
			}	  
			return false;
		}

		/// <summary>
		/// Orders two full ID lists through the desktop folder, with null sorting first. Both null
		/// give 0, only pidl1 null gives -1, and only pidl2 null gives 1.
		/// </summary>
		internal static int PIDLCompare( IShellFolder desktop, IntPtr pidl1, IntPtr pidl2 )
		{
			if( pidl1 == Win32.NULL && pidl2 == Win32.NULL )
					return 0;

			if( pidl1 == Win32.NULL || pidl2 == Win32.NULL )
					return pidl1 == Win32.NULL ? -1 : 1;

			int result  = desktop.CompareIDs( 0, pidl1, pidl2);

			// CompareIDs carries the ordering in the HRESULT's low 16 bits; casting to short
			// restores the sign, so a code of 0xFFFF becomes -1.
			return (short)Win32.HRESULT_CODE(result);
		}

		/// <summary>
		/// Builds a GDI bitmap handle from a resource embedded in this assembly. GetHbitmap creates
		/// a separate handle, so the Bitmap can be disposed before the handle is returned.
		/// </summary>
		internal static IntPtr HBitmapFromResource( string resource )
		{ 
			System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
			Bitmap bitmap = new Bitmap(stream);
			stream.Close();
			IntPtr	ptr = bitmap.GetHbitmap();
			bitmap.Dispose();
			return ptr;
		}

		/// <summary>
		/// CopyIcon makes a separate handle, so the result stays valid after the managed Icon is
		/// disposed.
		/// </summary>
		internal static IntPtr HIconFromResource( string resource )
		{
			System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
			Icon icon = new Icon(stream);
			stream.Close();
			IntPtr ptr = Win32.CopyIcon( icon.Handle, 0, 0 );
			icon.Dispose();
			return ptr;
		}


		/// <summary>
		/// Measures an icon from its color bitmap, or from its mask when there is no color bitmap.
		/// GetIconInfo creates both bitmaps, so they are deleted here.
		/// </summary>
		internal static SIZE GetIconSize( IntPtr icon )
		{ 
			ICONINFO info = new ICONINFO();
			Win32.GetIconInfo( icon, ref info );
			BITMAP bmp = new BITMAP();
			if( info.hbmColor != Win32.NULL )
				Win32.GetObject( info.hbmColor, bmp.Size, ref bmp ); 
			else if( info.hbmMask != Win32.NULL ) 
				Win32.GetObject( info.hbmMask, bmp.Size, ref bmp );
			if( info.hbmColor != Win32.NULL )
				Win32.DeleteObject( info.hbmColor );
			if( info.hbmMask != Win32.NULL )
				Win32.DeleteObject( info.hbmMask );
			SIZE size = new SIZE(bmp.bmWidth, bmp.bmHeight);
			return size;
		}

		/// <summary>
		/// Fills rect with clr by drawing no text in opaque mode, which paints the background color
		/// over the rectangle. The DC's background color is left set to clr.
		/// </summary>
		internal static void FillSolidRect( IntPtr hdc, ref RECT rect, System.UInt32 clr )
		{ 
			Win32.SetBkColor( hdc, (int)clr );
			Win32.ExtTextOut( hdc, 0, 0, (int)ETO.OPAQUE, ref rect, null, 0, Win32.NULL );
		}
      
		internal static void FillSolidRect( IntPtr hdc, int x1, int y1, int x2, int y2, System.UInt32 clr )
		{ 
			RECT rect = new RECT(x1, y1, x2, y2);
			FillSolidRect( hdc, ref rect, clr );
		}

		/// <summary>
		/// Takes ownership of hIcon: the clone is made first, then both the temporary Icon and the
		/// native handle are destroyed, so hIcon must not be used afterwards.
		/// </summary>
		internal static Icon IconFromHICON( IntPtr hIcon )
		{
			Icon icon = Icon.FromHandle( hIcon ); 
			Icon cloned = (Icon) icon.Clone();
			icon.Dispose();
			Win32.DestroyIcon( hIcon );
			return cloned;
		}

		
		

		/// <summary>
		/// Searches menu and its submenus depth-first for the item whose ID is cmdID and returns
		/// its text. The string "wajaek" is the not-found marker: any other result from a submenu
		/// ends the search, and the outermost call returns the marker when nothing matches.
		/// </summary>
		internal static unsafe string CaptionFromMenuCmdID( IntPtr menu, int cmdID )
		{ 
			int menuItemCount = Win32.GetMenuItemCount( menu );
			string text = string.Empty;

			for (int i = 0; i < menuItemCount; i++)
			{
				IntPtr submenu = Win32.GetSubMenu(menu, i);

				if (submenu != IntPtr.Zero)  		
				{
					text = CaptionFromMenuCmdID( submenu, cmdID );
					if (text != "wajaek")
						return text;
				   	
				}

				int menuItemID = Win32.GetMenuItemID( menu, i );
				if( menuItemID == cmdID )
				{
					// Up to 300 characters are read into a 1000-byte stack buffer, leaving room
					// for wide characters.
					byte* buff =  stackalloc byte[1000];
					Win32.GetMenuString( menu, i, new IntPtr(buff), 300, (int)MenuFlags.MF_BYPOSITION );
					text = Marshal.PtrToStringAuto(new IntPtr(buff));
					return text;
				}
			}
			

			return "wajaek";
		}


		//////////////////////////////////////////////////////////////////////
		// Function: GetIcons - obtains the small system icon index for a pidl.
		// Parameters: IntPtr - pidl
		// Returns: icon index for certain item.
		internal static int GetIcons( IntPtr lpifq )
		{ 
			// The index refers to the system's small-icon image list.
			int shgfi_flag = (int)(FileFlags.SHGFI_SMALLICON | FileFlags.SHGFI_PIDL | FileFlags.SHGFI_SYSICONINDEX);
			SHFILEINFO shfi = new SHFILEINFO();

			Win32.SHGetFileInfo( lpifq, 0, ref shfi, SHFILEINFO.Size, shgfi_flag );
			return shfi.iIcon;
		}

		/// <summary>
		/// Writes the desktop's display name, not its path, into path.
		/// </summary>
		internal static void GetDesktopDisplayName( IntPtr path )
		{
			IntPtr pidl = Win32.NULL;
			
			Win32.SHGetSpecialFolderLocation( Win32.NULL, 
								(int)CommonDirectory.CSIDL_DESKTOP, 
								ref pidl );

			int uType = (int)(FileFlags.SHGFI_DISPLAYNAME | FileFlags.SHGFI_PIDL);
			SHFILEINFO info = new SHFILEINFO();
			Win32.SHGetFileInfo( pidl, 0, ref info, SHFILEINFO.Size, uType );

			Win32.lstrcpy( path, info.szDisplayName );
			Marshal.FreeCoTaskMem( pidl );
		}

		/// <summary>
		/// Compares byte length, then bytes, with the desktop's own ID list. A null pidl has
		/// TotalSize 0 and so never matches, and false is returned if the desktop location cannot
		/// be obtained.
		/// </summary>
		internal static bool IsPidlDesktop( IntPtr pidl )
		{ 
			IntPtr desktop =Win32.NULL;

			if( Win32.SHGetSpecialFolderLocation( Win32.NULL, 
							(int)CommonDirectory.CSIDL_DESKTOP, 
							ref desktop ) == 0 )
			{
				bool equal;
				equal = TotalSize( pidl ) == TotalSize( desktop ) && 
				CompareMemory( pidl, desktop, TotalSize( desktop )  );
				Marshal.FreeCoTaskMem( desktop );
				return equal;
			}

			return false;
		}

		/// <summary>
		/// A null list stands for the desktop: the parsing form asks for its file system path, and
		/// any other form asks for its display name. Otherwise the parent folder and last item are
		/// split off and named, and text is left as it was if that fails.
		/// </summary>
		internal static void GetDisplayNameFromPIDL( IntPtr lpifq, DisplayNameFlags dsf, IntPtr text, IMalloc lpMalloc )
		{
			if( lpifq == Win32.NULL )
			{
				if( (dsf & DisplayNameFlags.ForParsing) != 0 )
					SHGetDesktopPath( text, IntPtr.Zero );
				else
					GetDesktopDisplayName(text);

				return;
			}
		
			IShellFolder lpsf = null;
			IntPtr lpi = Win32.NULL;
			lpsf = ExtractFolder( ref lpi, lpifq );

			if( lpsf  != null )
			{
				GetName( lpsf, lpi, dsf, text, lpMalloc );
				lpsf = null;
			}
		}

	
		
		internal static IntPtr GetIconFromExt( string extension )
		{ 
			// SHGFI_USEFILEATTRIBUTES makes the shell look up the icon by extension alone, so no
			// such file needs to exist. The returned icon handle is newly created, and ownership
			// passes to the caller.
			int flag = (int)(FileFlags.SHGFI_ICON | FileFlags.SHGFI_SMALLICON |
				FileFlags.SHGFI_USEFILEATTRIBUTES);

			SHFILEINFO info = new SHFILEINFO();
			Win32.SHGetFileInfo( extension, (int)FileAttributes.NORMAL, 
										ref info, SHFILEINFO.Size, flag );

			return info.hIcon;
              
		}



		/// <summary>
		/// Packs the version as MAKELONG(minor, major), so version 6.10 returns 0x0006000A. Any
		/// failure, including an exception from the call, returns 0.
		/// </summary>
		internal static int GetComCtl32Version( )
		{
			try
			{
				DLLVERSIONINFO dvi = new DLLVERSIONINFO();
				dvi.cbSize = Marshal.SizeOf( dvi );
				int hr = Win32.DllGetVersion( ref dvi );

				if( Win32.SUCCEEDED( hr ) )
					return Win32.MAKELONG( (ushort)(dvi.dwMinorVersion), (ushort)(dvi.dwMajorVersion) );
			}
			catch{}
		   	
			return 0;
		}

		/// <summary>
		/// Uses the same packing for shell32; 0 means the version could not be read.
		/// </summary>
		internal static int GetShell32Version( )
		{
			try
			{
				DLLVERSIONINFO dvi = new DLLVERSIONINFO();
				dvi.cbSize = Marshal.SizeOf( dvi );
				int hr = Win32.DllGetVersion_Shell32( ref dvi );

				if( Win32.SUCCEEDED( hr ) )
					return Win32.MAKELONG( (ushort)dvi.dwMinorVersion, (ushort)(dvi.dwMajorVersion) );
			}
			catch{}
		   	
			return 0;
		}

		/// <summary>
		/// Starts cmd through the shell with the open verb in a maximized window; exceptions from
		/// Process.Start reach the caller.
		/// </summary>
		internal static void  ShellExecute( string cmd )
		{ 
			System.Diagnostics.ProcessStartInfo psi=new System.Diagnostics.ProcessStartInfo( cmd ); 
			psi.UseShellExecute=true; 
			psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;
   
			psi.Verb="open"; 
 
			System.Diagnostics.Process.Start(psi); 
                   
		}
		/// <summary>
		/// Launches the browser executable named here with url as its argument, regardless of the
		/// default browser.
		/// </summary>
		internal static void OpenURL( string url )
		{ 
			System.Diagnostics.Process.Start("iexplore.exe", url);
		}


		/////////////////////////////////////////////////////////////////////////////
		// Function: GetShortcutTarget - Finds the target for shell link(shortcut)
		// Parameters: IShellFolder		- folder
		//			   IntPtr		- pidl
		// Returns: System.String		- the shortcut target
		internal static unsafe string GetShortcutTarget( IShellFolder lpsf, IntPtr lpi )
		{ 
			string strTarget = null;
			IntPtr ptrTmp = IntPtr.Zero;
			// Asks the folder for the link's ANSI interface on this single item; if none is
			// returned, the result is null.
			lpsf.GetUIObjectOf( IntPtr.Zero, 1, &lpi, ref Win32.IID_IShellLinkA, IntPtr.Zero , &ptrTmp);
			
			if(ptrTmp != IntPtr.Zero)
			{
				IShellLinkA pShellLink = Marshal.GetObjectForIUnknown( ptrTmp ) as IShellLinkA;
				if( pShellLink != null )
				{ 
					byte* buff = stackalloc byte[1000];
					IntPtr pidl = IntPtr.Zero;
					pShellLink.GetIDList( ref pidl );
					// ExtractFolder reuses the local lpi for the target's last item, so GetName
					// names it within the target's parent folder in parsing form.
					IShellFolder lpsfTarget = ExtractFolder( ref lpi, pidl );
					IMalloc lpMalloc = Win32.GetIMalloc();
					GetName( lpsfTarget, lpi, DisplayNameFlags.ForParsing, new IntPtr(buff), lpMalloc);
					
					lpMalloc.Free( pidl );
					ReleaseComObject( lpMalloc );
					lpMalloc = null;
					ReleaseComObject( lpsfTarget );
					lpsfTarget = null;
					ReleaseComObject( pShellLink );
					pShellLink = null;
				   
					// Read after the COM objects are released; the buffer still holds the name
					// GetName wrote in the platform's character width.
					strTarget = Marshal.PtrToStringAuto(new IntPtr(buff));
					
				}

				Marshal.Release( ptrTmp );
			}

			return strTarget;
		}

		/// <summary>
		/// Stretches hBmpSrc onto a new bitmap of size szDst made with the source's format. Both
		/// memory DCs are emptied and deleted, and ownership of the new bitmap passes to the
		/// caller.
		/// </summary>
		private static IntPtr ResizeBitmap( IntPtr hBmpSrc, SIZE szDst )
		{ 
			IntPtr	hBmpDst = Win32.NULL;


			// Create memory DC of the source and target
			IntPtr hdcSrc = Win32.CreateCompatibleDC( IntPtr.Zero );
			Win32.SelectObject( hdcSrc, hBmpSrc );
			hBmpDst = Win32.CreateCompatibleBitmap ( hdcSrc, szDst.cx, szDst.cy ) ;
			IntPtr hdcDst = Win32.CreateCompatibleDC( IntPtr.Zero );
			Win32.SelectObject( hdcDst, hBmpDst );

			//Prepare copy
			BITMAP	bmpSrc = new BITMAP();
			Win32.GetObject( hBmpSrc, bmpSrc.Size, ref bmpSrc );

			// copy the source bitmap to the target bitmap
			Win32.SetStretchBltMode( hdcDst, (int)StretchBltMode.STRETCH_DELETESCANS );
			Win32.StretchBlt( hdcDst, 0, 0, szDst.cx, szDst.cy, 
				hdcSrc, 0, 0, bmpSrc.bmWidth, bmpSrc.bmHeight, 
				(int)RasterOpCodes.SRCCOPY );

			// clean up
			Win32.SelectObject( hdcSrc, Win32.NULL );
			Win32.SelectObject( hdcDst, Win32.NULL );
			Win32.DeleteDC( hdcSrc );
			Win32.DeleteDC( hdcDst );

			return hBmpDst;
		}

		/// <summary>
		/// Turns a bitmap into an icon in which pixels of color tClr are transparent. A zero width
		/// or height keeps the bitmap's own size; any other size stretches a copy first. The source
		/// bitmap is not modified.
		/// </summary>
		internal static IntPtr IconFromBitmap( IntPtr hBmp, int tClr, SIZE sz )
		{ 
			//Get destination Icon size
			BITMAP bmpInfo = new BITMAP();
			Win32.GetObject( hBmp, bmpInfo.Size, ref bmpInfo);
			if( sz.cx == 0 || sz.cy == 0)
			{
				sz.cx = bmpInfo.bmWidth;
				sz.cy = bmpInfo.bmHeight;
			}	

			//create destination bitmap of Icon size
			IntPtr hBmpNew = Win32.NULL;
			if( sz.cx != bmpInfo.bmWidth || sz.cy !=	bmpInfo.bmHeight )
				hBmpNew = ResizeBitmap( hBmp, sz);	
			else
				hBmpNew = Win32.CopyImage( hBmp, 0, 0, 0, 0);

			// Create mask bitmap
			IntPtr hMaskBmp = Win32.CreateBitmap( sz.cx, sz.cy, 1, 1, Win32.NULL );

			// Create memory dc for mask bitmap creation
			IntPtr hDCMask = Win32.CreateCompatibleDC( Win32.NULL );
			IntPtr hOldMaskBmp = Win32.SelectObject( hDCMask, hMaskBmp );

			//Create memory dc for new bitmap (destination)
			IntPtr hDCNew = Win32.CreateCompatibleDC( Win32.NULL );
			// Copying the color image to the monochrome mask with background tClr sets mask bits
			// to 1 where pixels equal tClr and to 0 elsewhere. XORing the mask back turns those 1s
			// into tClr and the 0s into black, so transparent pixels become black, the form an
			// icon needs under a white mask.
			IntPtr hOldNewBmp = Win32.SelectObject( hDCNew , hBmpNew );

			// Use the transparent colour as the background of the New DC.
			Win32.SetBkColor( hDCNew, tClr );

			// Create the mask from the memory DC of the new bitmap.
			Win32.BitBlt( hDCMask, 0, 0, sz.cx, sz.cy, hDCNew, 0, 0, (int)RasterOpCodes.SRCCOPY);

			// clean up masked bits from new image
			Win32.BitBlt( hDCNew, 0, 0, sz.cx, sz.cy, hDCMask, 0, 0, (int)RasterOpCodes.SRCINVERT);
			
			// Select the mask bitmap into the mask DC.
			if( hOldMaskBmp != IntPtr.Zero )
				Win32.SelectObject( hDCMask, hOldMaskBmp );
			
			//Select the old bitmap back to the New DC. 
			if( hOldNewBmp != IntPtr.Zero )
				Win32.SelectObject( hDCNew, hOldNewBmp );
			
			
			// Fill in the Icon structure
			ICONINFO ii = new ICONINFO();
			ii.fIcon = 1;
			ii.hbmColor = hBmpNew;
			ii.hbmMask = hMaskBmp;

			//Create the icon
			IntPtr hIcon = Win32.CreateIconIndirect( ref ii );		

			// cleanup
			Win32.DeleteObject( hBmpNew );
			// CreateIconIndirect copies the bitmaps, so they and both memory DCs are released
			// here.
			Win32.DeleteObject( hMaskBmp );
			Win32.DeleteDC( hDCMask );
			Win32.DeleteDC( hDCNew );

			return hIcon;
		}

		/// <summary>
		/// Variant that uses red, RGB(255,0,0), as the transparent color and always keeps the
		/// bitmap's own size.
		/// </summary>
		internal static IntPtr IconFromBitmap( IntPtr hBmp )
		{ 
			int transparentColor = Win32.RGB(255,0,0); 
			SIZE sz = new SIZE();
			
			//Get destination Icon size
			BITMAP bmpInfo = new BITMAP();
			Win32.GetObject( hBmp, bmpInfo.Size, ref bmpInfo);
			sz.cx = bmpInfo.bmWidth;
			sz.cy = bmpInfo.bmHeight;

			//create destination bitmap 
			IntPtr hBmpNew = Win32.NULL;
			hBmpNew = Win32.CopyImage( hBmp, 0, 0, 0, 0);

			// Create mask bitmap
			IntPtr hMaskBmp = Win32.CreateBitmap( sz.cx, sz.cy, 1, 1, Win32.NULL );

			// Create memory dc for mask bitmap creation
			IntPtr hDCMask = Win32.CreateCompatibleDC( Win32.NULL );
			IntPtr hOldMaskBmp = Win32.SelectObject( hDCMask, hMaskBmp );

			//Create memory dc for new bitmap (destination)
			IntPtr hDCNew = Win32.CreateCompatibleDC( Win32.NULL );
			IntPtr hOldNewBmp = Win32.SelectObject( hDCNew , hBmpNew );

			// Draw the new bitmap transparently.
			FillSolidRect( hDCMask, 0, 0, sz.cx, sz.cy, (uint)transparentColor );
			Win32.SetBkColor( hDCNew, transparentColor );
	
			// Create the mask from the memory DC of the new bitmap.
			Win32.BitBlt( hDCMask, 0, 0, sz.cx, sz.cy, hDCNew, 0, 0, (int)RasterOpCodes.SRCCOPY);

		// clean up masked bits from new image
			Win32.BitBlt( hDCNew, 0, 0, sz.cx, sz.cy, hDCMask, 0, 0, (int)RasterOpCodes.SRCINVERT);
			
			// Select the mask bitmap into the mask DC.
			if( hOldMaskBmp != IntPtr.Zero )
				Win32.SelectObject( hDCMask, hOldMaskBmp );
			
			//Select the old bitmap back to the New DC. 
			if( hOldNewBmp != IntPtr.Zero )
				Win32.SelectObject( hDCNew, hOldNewBmp );
			
			
			// Fill in the Icon structure
			ICONINFO ii = new ICONINFO();
			ii.fIcon = 1;
			ii.hbmColor = hBmpNew;
			ii.hbmMask = hMaskBmp;

			//Create the icon
			IntPtr hIcon = Win32.CreateIconIndirect( ref ii );		

			// cleanup
			Win32.DeleteObject( hBmpNew );
			Win32.DeleteObject( hMaskBmp );
			Win32.DeleteDC( hDCMask );
			Win32.DeleteDC( hDCNew );

			return hIcon;
		}

		

		/// <summary>
		/// Rebuilds the list's last image as an icon whose red pixels are transparent and appends
		/// it, returning the new image's index. The list must already hold at least one image.
		/// </summary>
		internal static int AddTransparentImage( IntPtr iml )
		{ 
			int cx = 0, cy = 0;
			Win32.ImageList_GetIconSize( iml, ref cx, ref cy);
			
			int iCount = Win32.ImageList_GetImageCount( iml );
			IntPtr hIcon = Win32.ImageList_GetIcon( iml, iCount - 1 , ILD.NORMAL );
			
			ICONINFO info = new ICONINFO();
			Win32.GetIconInfo( hIcon, ref info );
			// Only the color bitmap is used; the bitmaps from GetIconInfo are deleted right after.
			IntPtr hIconNew = IconFromBitmap( info.hbmColor);
			Win32.DeleteObject( info.hbmColor );
			Win32.DeleteObject( info.hbmMask );
			int index = Win32.ImageList_AddIcon( iml, hIconNew );
			Win32.DestroyIcon( hIcon );
			Win32.DestroyIcon( hIconNew );
			return index;
		}

		/// <summary>
		/// Sets the text of the item whose command ID is menuitemID, not its position; the
		/// temporary string is freed right after the call.
		/// </summary>
		internal static void SetMenuItemtext( IntPtr hMenu, int menuitemID, string text)
		{ 
			IntPtr strPtr= Marshal.StringToCoTaskMemAuto( text );
			MENUITEMINFO mii = new MENUITEMINFO();
			mii.cbSize = Marshal.SizeOf( mii );
			mii.fMask = (uint)MIIM.STRING;
			mii.dwTypeData = strPtr;
			Win32.SetMenuItemInfo( hMenu, menuitemID, 0, ref mii);
			Marshal.FreeCoTaskMem( strPtr );
		  
		}

		/// <summary>
		/// Reads the InstallDir string from a fixed key under the current user's hive, creating the
		/// key if it does not exist. Returns null when the value is missing or not a string.
		/// </summary>
		internal static string GetInstallDir()
		{ 
			const string keyPath = "Software\\LogicNPSoftware\\FileViewWPF2012";
			
			string installDir = null;
			Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath);
			try
			{
				installDir = regKey.GetValue( "InstallDir" ) as string;
			}
			catch{}
			if( regKey != null )
				regKey.Close();

			return installDir;
		}

		/// <summary>
		/// Returns a variant's value as a string and clears var on every path, so the caller's
		/// variant is empty afterwards. BSTR arrays are joined, BSTRs are read directly, and other
		/// types are converted to BSTR, with a failed conversion returning null.
		/// </summary>
		internal static String VariantToString( ref VARIANT var )
		{ 
			if( var.vt == (VarType.VT_ARRAY | VarType.VT_BSTR) )			
				return BSTRArrayToString( ref var );
			
			String value = null;
			if( var.vt != VarType.VT_BSTR )
			{ 
				VARIANT newVar;
				newVar = new VARIANT();
				Win32.VariantInit( ref newVar );
				int retv = Win32.VariantChangeType( ref newVar, ref var, 0, VarType.VT_BSTR );
				if( retv == 0)
				{
					value = Marshal.PtrToStringBSTR( newVar.data1 );
					Win32.VariantClear( ref newVar );
				}
			}
			else 
				value = Marshal.PtrToStringBSTR( var.data1 );
			Win32.VariantClear( ref var );
			return value;
		}

		/// <summary>
		/// Joins the elements of a one-dimensional BSTR array with ", ", so a, b, c becomes "a, b,
		/// c"; an array with no elements gives an empty string. The data stays locked between the
		/// access and unaccess calls.
		/// </summary>
		internal static unsafe string BSTRArrayToString( ref VARIANT var )
		{ 
			string value = string.Empty ;

			IntPtr *parray;
			Win32.SafeArrayAccessData( var.data1, &parray);

			int lBound;
			Win32.SafeArrayGetLBound( var.data1, 1, &lBound );
			int uBound;
			Win32.SafeArrayGetUBound( var.data1, 1, &uBound );
			int size = uBound - lBound + 1;
			for( int i = 0; i < size; i++ )
			{ 
				string bstr = Marshal.PtrToStringBSTR( parray[i] );
				value += bstr;
				if( i < size - 1 )
					value += ", ";
			}
			Win32.SafeArrayUnaccessData( var.data1 );
			Win32.VariantClear( ref var );
			return value;
		}

		/// <summary>
		/// Binds pidl under desktop to a folder and returns the HRESULT. lpsf stays null unless the
		/// bind succeeds, and a wrapper that does not expose IShellFolder is wrapped in
		/// ShellFolderImpl. Exceptions are swallowed, leaving hr as it was.
		/// </summary>
		internal static unsafe int BindToObject(	IShellFolder desktop, IntPtr pidl, [In] IntPtr pbc,
			[In] ref Guid riid, out IShellFolder lpsf)
		{ 
			lpsf = null;
			int hr = 0;
			try
			{ 
				IntPtr ptrTmp;
				hr = desktop.BindToObject( pidl, IntPtr.Zero, ref Win32.IID_IShellFolder, &ptrTmp ); 
				if(Win32.SUCCEEDED( hr ) && ptrTmp != IntPtr.Zero )
				{ 
					object lpsfTmp = Marshal.GetObjectForIUnknown( ptrTmp );
					Marshal.Release( ptrTmp );

					lpsf = lpsfTmp as IShellFolder;
					if( lpsf == null )
						lpsf = new ShellFolderImpl( lpsfTmp );
				}
			} 
			catch{}
			return hr;
		}


		/// <summary>
		/// Decrements the runtime wrapper's reference count, except for objects whose type name
		/// ends in "Impl", such as the ContextMenuImpl and ShellFolderImpl wrappers created above.
		/// Exceptions are swallowed.
		/// </summary>
		internal static void ReleaseComObject( object o )
		{ 
			try{
				if( !o.GetType().Name.EndsWith( "Impl" ) )
					Marshal.ReleaseComObject(o); 
			}
			catch {}
		}
	}

}
