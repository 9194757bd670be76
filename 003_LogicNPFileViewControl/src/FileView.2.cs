/*
 * Builds the right-click menus for the file list and carries out whichever command the user picks.
 * ShowViewMenu handles the folder background: it assembles view, arrange, paste, New and
 * Properties entries, merges in background extension items, tracks the popup, and dispatches the
 * returned id. ShowMenu handles selected items: it asks the parent IShellFolder for an
 * IContextMenu and keeps it in the lpcm/lpcm2 fields so GetCommandString can read verbs while the
 * menu is live. FillShellNewItems, ProbeExtensionKey and GetFriendlyTypeName read the registry to
 * build the New template list. RefreshInt, GoUpInt, ShowList and SelectCurrentFolderInt all change
 * or reload the shown folder through FillListView.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
	internal partial class FileView : Control
	{
		/// <summary>
		/// Command ids decide the action: small fixed ids for built-in entries, 100 plus a column
		/// index for sort columns, and named ranges for templates, extensions and custom items.
		/// Every exit after the menu exists goes through CleanupExtensionItems.
		/// </summary>
		private unsafe void ShowViewMenu(POINT pt)
		{
			// Get all template files so we have menu item text and size
			if (!shellNewItemsFilled) 
			{
				// The template list is filled on first use only; later menus reuse shellNewItems
				// and their ids.
				FillShellNewItems();
				shellNewItemsFilled = true;
			}

			uint wFlags; 
			int id; 
			nint hMenu = Win32.CreatePopupMenu(); 

			MENUITEMINFO mii; 
			Win32.ClientToScreen( hWnd, ref pt ); 

			nint hview = Win32.CreatePopupMenu(); 
			Win32.AppendMenu( hMenu, Win32.MF_POPUP, hview, sr[StringResourceManager.STR_VIEW] ); 

			if ( !Win32.IS_WINXP_OR_HIGHER ()) 
			{
				Win32.AppendMenu( hview, Win32.MF_GRAYED, 1, 
					sr[StringResourceManager.STR_ASWEBSITE] ); 
				Win32.AppendMenu( hview, Win32.MF_SEPARATOR, 0, IntPtr.Zero ); 
			}
			Win32.AppendMenu( hview, Win32.MF_STRING, 2, 
				sr[StringResourceManager.STR_THUMBNAILS] ); 
			Win32.AppendMenu( hview, Win32.MF_STRING, 3, 
				sr[StringResourceManager.STR_LARGEICONS] ); 
			if ( !Win32.IS_WINXP_OR_HIGHER () ) 
			{
				Win32.AppendMenu( hview, Win32.MF_STRING, 4, 
					sr[StringResourceManager.STR_SMALLICONS] ); 
			}
			Win32.AppendMenu( hview, Win32.MF_STRING, 5, 
				sr[StringResourceManager.STR_LIST] ); 
			Win32.AppendMenu( hview, Win32.MF_STRING, 6, 
				sr[StringResourceManager.STR_DETAILS] ); 
			// Maps m_style to the id of its view entry: style 0 gives id 3 (Large Icons), 1 gives
			// 6 (Details), 2 gives 4 (Small Icons), 3 gives 5 (List) and 4 gives 2 (Thumbnails).
			// This matches the SetViewStyle calls in the dispatch below.
			int[] iar = new int[] {3, 6, 4, 5, 2}; 

			// Create the MENUITEMINFO struct
			mii = new MENUITEMINFO();

			mii.cbSize = MENUITEMINFO.Size; 
			mii.fMask = Win32.MIIM_STATE | Win32.MIIM_FTYPE; 
			// The existing state and type are read first so the check and radio flags are ORed
			// onto them rather than replacing them.
			Win32.GetMenuItemInfo(hview, iar[m_style], 0, ref mii);

			// Set the radio bullet to the checked menu item
			mii.fState |= Win32.MFS_CHECKED; 
			mii.fType |= Win32.MFT_RADIOCHECK; 
			Win32.SetMenuItemInfo(hview, iar[m_style], 0, ref mii);

			Win32.AppendMenu( hMenu, Win32.MF_SEPARATOR, 0, IntPtr.Zero ); 

			nint harrange = Win32.CreatePopupMenu(); 
			Win32.AppendMenu( hMenu, Win32.MF_POPUP, harrange, sr[StringResourceManager.STR_ARRANGEICONS] ); 

			int i2; 
			for (i2 = 0; i2 < columns.Count; i2++) 
			{
				// Column i2 gets id 100 + i2, so the third column gets 102; the Arrange branch
				// subtracts 100 to get the column back.
				Win32.AppendMenu(  harrange, Win32.MF_STRING, 100+i2, 
					(((CustomColInfo)  (columns[i2])).name));
			}
			Win32.AppendMenu( harrange, Win32.MF_SEPARATOR, 0, IntPtr.Zero ); 

			// Show in groups
			if ( ( Win32.IS_WINXP_OR_HIGHER () ) && IS_COMCTL6 )
			{
				// This entry is added only on Windows XP or later with common controls 6, and is
				// checked when group view is on.
				Win32.AppendMenu( harrange, Win32.MF_STRING, 
					MENUID_SHOWINGROUPS, sr[StringResourceManager.STR_SHOWINGROUPS] ); 
				if ( this.isGroupViewEnabled ) 
				{
					// Create the MENUITEMINFO struct
					mii = new MENUITEMINFO();

					mii.cbSize = MENUITEMINFO.Size; 
					mii.fMask = Win32.MIIM_STATE; 
					Win32.GetMenuItemInfo(harrange, MENUID_SHOWINGROUPS, 0, ref mii);

					mii.fState |= Win32.MFS_CHECKED; 
					Win32.SetMenuItemInfo(harrange, MENUID_SHOWINGROUPS, 0, ref mii);
				}
			}

			Win32.AppendMenu( harrange, Win32.MF_GRAYED, 
				7, sr[StringResourceManager.STR_AUTOARRANGE] ); 
			if ( !Win32.IS_WINXP_OR_HIGHER () ) 
			{
				Win32.AppendMenu( hMenu, Win32.MF_GRAYED, NEW_BACKGROUND_MENUHEIGHT, 
					sr[StringResourceManager.STR_LINEUPICONS] ); 
				Win32.AppendMenu( hMenu, Win32.MF_SEPARATOR, 0, IntPtr.Zero ); 
			}
			Win32.AppendMenu( hMenu, Win32.MF_STRING, 9,  
				sr[StringResourceManager.STR_REFRESH] ); 
			Win32.AppendMenu( hMenu, Win32.MF_SEPARATOR, 0, IntPtr.Zero ); 
			string currentPath = GetCurrentPath();
			// A path that is not an existing directory, such as a virtual folder, is blanked. That
			// skips the extension items and the whole New submenu below.
			if ( !Directory.Exists( currentPath ) )
			{
				currentPath = "";
			}

			wFlags = Win32.MF_STRING;
			// Paste is grayed unless the clipboard data allows copy or move. Paste Shortcut is
			// grayed unless it allows link.
			if ( !IsDropEffectSupportedForClipboardData( DropEffectObject.DROPEFFECT_COPY | DropEffectObject.DROPEFFECT_MOVE ) ) 
			{
				wFlags |= Win32.MF_GRAYED;
			}
			Win32.AppendMenu( hMenu, ( int )wFlags, 10, 
				sr[StringResourceManager.STR_PASTE] ); 
			
			wFlags = Win32.MF_STRING; 

			if ( !IsDropEffectSupportedForClipboardData( 
				DropEffectObject.DROPEFFECT_LINK ) ) 
			{
				wFlags |= Win32.MF_GRAYED;
			}
			Win32.AppendMenu( hMenu, ( int )wFlags, 11, 
				sr[StringResourceManager.STR_PASTESHORTCUT] ); 

			// When the FileView is a folder we need to implement the new 
			// background implementation of the contex menu (No selected 
			// items =& background context menu)
			// Call back ContextMenu implementation on the shell if there 
			// is one
			nint pidl; 
			if ( currentPath != string.Empty ) 
			{
				try
				{
					// The pidl is built only to let AddExtensionItems query background extensions,
					// and is freed right after. Any failure here leaves the menu without extension
					// items instead of aborting it.
					pidl = Helper.CreateFromPath ( Win32.NULL, 
						desktop, currentPath ); 

					AddExtensionItems ( hMenu, pidl ); 
					lpMalloc.Free ( pidl ); 
				}
				catch 
				{
				}
			
				// Add New->extFolder/Shortcut/shellnew item stuff
				if (( Win32.GetFileAttributes ( currentPath ) & 
					( int )Attribs.DIRECTORY ) != 0) 
				{
					Win32.AppendMenu( hMenu, Win32.MF_SEPARATOR, 0, IntPtr.Zero ); 
					nint hnew = Win32.CreatePopupMenu();
					Win32.AppendMenu( hMenu, Win32.MF_POPUP, hnew, 
						sr[StringResourceManager.STR_NEW] );

					// The Folder and Shortcut entries are owner-drawn; their captions are attached
					// afterwards through Helper.SetMenuItemtext.
					Win32.AppendMenu( hnew, Win32.MF_OWNERDRAW, 
						MENUID_NEW_FOLDER, IntPtr.Zero ); 

					Helper.SetMenuItemtext( hnew, 
						MENUID_NEW_FOLDER, sr[StringResourceManager.STR_FOLDER] );

					Win32.AppendMenu( hnew, Win32.MF_OWNERDRAW, 
						MENUID_NEW_SHORTCUT, IntPtr.Zero ); 
				
					Helper.SetMenuItemtext( hnew, 
						 MENUID_NEW_SHORTCUT, sr[StringResourceManager.STR_SHORTCUT] ); 

					Win32.AppendMenu( hnew, Win32.MF_SEPARATOR, 0, IntPtr.Zero ); 
					for ( int i = 0; i < shellNewItems.Count; i++ ) 
					{
						string extDesc = ( ( ShellNewItem )shellNewItems[ i ] )
							.extensionDesc;
					
						// Template i gets id MENUID_NEW_ITEMSTART + i, with its extensionDesc as
						// the item data. The handler below subtracts the same base to find the
						// ShellNewItem again.
						Win32.AppendMenu( hnew, Win32.MF_OWNERDRAW, 
							 MENUID_NEW_ITEMSTART + i, extDesc ); 
					}
				}
			}

			// Only add the properties verb if the current folder has a 
			// property sheet
			bool showProperties = true;

			if ( showProperties && currentfolder != IntPtr.Zero )
			{
				unsafe
				{
					nint tmpPidl = IntPtr.Zero;
					// ExtractFolder yields the parent folder and puts the current folder's last
					// item id in tmpPidl. GetAttributesOf then asks whether that single item has a
					// property sheet.
					IShellFolder folder = Helper.ExtractFolder( ref tmpPidl, 
						currentfolder );

					ItemAttributes rgfInOut = 
						ItemAttributes.HasPropsheet;

					nint bogus = tmpPidl;
					// GetAttributesOf takes an array of item ids, so the address of the local copy
					// serves as a one-element array.
					folder.GetAttributesOf( 1, 
						( IntPtr )( &bogus ), ref rgfInOut );

					if ( ( rgfInOut & 
						ItemAttributes.HasPropsheet ) == 0 )
					{
						showProperties = false;
					}
				}
			}

			if ( showProperties ) 
			{
				Win32.AppendMenu( hMenu, Win32.MF_SEPARATOR, 0, IntPtr.Zero ); 
				Win32.AppendMenu( hMenu, Win32.MF_STRING, MENUID_PROPERTIES, 
					sr[StringResourceManager.STR_PROPERTIES] ); 
			}
		
			// The dispatch below sends ids at or above MENUID_CUSTOM_START to
			// FireCustomContextMenuItemSelectInt; currCmd is reset to that start before the popup
			// event.
			currCmd = MENUID_CUSTOM_START;

			// A true return from the popup event cancels the menu, so it is destroyed without
			// being shown.
			if ( this.FirePopupContextMenuInt( hMenu, true ) ) 
			{
				// Developer indicated that the context menu should not show
				Win32.DestroyMenu ( hMenu ); 
				this.CleanupExtensionItems ( ); 
				return; 
			}

			// We might have separators at the end, so we need to remove those
			this.RemoveConsecutiveSeparators ( hMenu ); 

			// With TPM_RETURNCMD the chosen id is returned instead of posted as WM_COMMAND, so all
			// handling happens inline below.
			id = Win32.TrackPopupMenu( hMenu, 
				Win32.TPM_RETURNCMD | Win32.TPM_RIGHTBUTTON, pt.x, pt.y, 0, hWnd, Win32.NULL ); 

			// If specified id was 0, they clicked somewhere on the 
			// context menu but not on an item 
			if ( id == 0 ) 
			{
				Win32.DestroyMenu( hMenu ); 
				this.CleanupExtensionItems ( ); 
				return; 
			}

			// The caption has to be read while the menu still exists, because the default branch
			// of GetBackMenuCommandString reads the menu's own text.
			string caption = GetBackMenuCommandString( hMenu, id ); 

			Win32.DestroyMenu( hMenu ); 

			// Bail out here on cancel or some other "uncommand" for which
			// no menu item string may exist
			if ( caption == "wajaek" ) 
			{
				this.CleanupExtensionItems ( ); 
				return; 
			}

			// Stripping ampersands turns an accelerator caption such as "&Paste" into "Paste"
			// before it is passed to FireBeforeShellCommandExecute.
			string cmdName = caption.Replace ( "&", string.Empty ); 

			if ( id >= MENUID_CUSTOM_START ) 
			{
				FireCustomContextMenuItemSelectInt ( 0, id, caption ); 
			}
			else if ( FireBeforeShellCommandExecute( cmdName ) ) 
			{
				if ( id == MENUID_PROPERTIES ) 
				{
					ExeCmdForFolderInt ( 2 ); // Properties verb
				}
				else if ( id == 9 ) // Refresh 
				{
					this.RefreshView(); 
				}
				else if ( id == MENUID_NEW_FOLDER ) // create new folder
				{
					this.CreateNewFolder ( true );
				}
				else if ( id == MENUID_NEW_SHORTCUT ) 
				{ 
					// New shortcut moniker dialog
					string rundll32path = Environment.SystemDirectory;
					// rundll32.exe is looked for in the system directory first and then in the
					// Windows directory. If it is in neither, the command is dropped.
					rundll32path = Path.Combine ( rundll32path, 
						"rundll32.exe" );

					// If we cannot find the file, use the windows 
					// directory route
					if ( !FileExists ( rundll32path ) )
					{
						rundll32path = Path.Combine ( 
							Win32.GetWindowsDirectory(), "rundll32.exe" );
						if ( !FileExists ( rundll32path ) ) 
						{
							this.CleanupExtensionItems ( ); 
							return; 
						}
					}

					if ( Win32.IsVistaOrHigher ) 
					{
						// This path works a little differently since the 
						// New dialog box takes extra parameters.
						string text = sr[StringResourceManager.STR_NEW] 
							+ " " + sr[StringResourceManager.STR_SHORTCUT]; 
						string ext = ".lnk"; 
						string newfilename; 
						// On Vista or later an empty .lnk with a unique name is created first, and
						// the NewLinkHere wizard is pointed at that file. The older branch passes
						// the folder path with a trailing backslash instead.
						newfilename = CreateUniqueFileName( 
							currentPath, text, ext );

						if ( newfilename != string.Empty ) 
						{
							// CREATE_NEW never overwrites an existing file. A failure is ignored
							// here and the wizard is launched anyway.
							nint hFile = Win32.CreateFile(
								newfilename, 0, 0, Win32.NULL, 
								Win32.CREATE_NEW, 
								Win32.FILE_ATTRIBUTE_NORMAL, Win32.NULL);

							if (hFile != Win32.INVALID_HANDLE_VALUE) 
								Win32.CloseHandle(hFile);

							string rundllparams = 
								"appwiz.cpl,NewLinkHere " + newfilename;
							Win32.ShellExecute( Win32.NULL, "open", 
								rundll32path, rundllparams, currentPath, 
								Win32.SW_SHOWNORMAL );
						}
					}
					else 
					{
						if ( !currentPath.EndsWith( "\\" ) ) 
						{
							currentPath += "\\";  
						}

						string rundllparams = 
							"appwiz.cpl,NewLinkHere " + currentPath;
						Win32.ShellExecute( Win32.NULL, "open", 
							rundll32path, rundllparams, currentPath, 
							Win32.SW_SHOWNORMAL );
					}
				}
				// ShellNewItem Item types
				else if ( id >= MENUID_NEW_ITEMSTART && 
					id <= MENUID_NEW_ITEMEND ) 
				{
					// Get the index for the item so we can refer to the 
					// name and templatepath string
					int iFile      = id - MENUID_NEW_ITEMSTART;
					ShellNewItem sni = 
						( ( ShellNewItem )shellNewItems[ iFile ] );

					if ( sni.type == ShellNewType.NullFile ) 
					{
						string text = sr[StringResourceManager.STR_NEW] + " " + 
							sni.extensionDesc; 
						string ext = sni.extension; 
						string newfilename;
						newfilename = CreateUniqueFileName( currentPath, 
							text, ext );

						if ( newfilename != string.Empty ) 
						{
							// Create file at the current folder
							nint hFile = Win32.CreateFile(newfilename, 0, 
								0, Win32.NULL, Win32.CREATE_NEW, 
								Win32.FILE_ATTRIBUTE_NORMAL, Win32.NULL);

							if (hFile != Win32.INVALID_HANDLE_VALUE) 
								Win32.CloseHandle(hFile);

							// The new file is added to the view only when no file pattern is set
							// or the name matches it. Otherwise the file exists on disk but stays
							// hidden.
							if ( !FilePatternSpecified ||
								( Win32.PathMatchSpec ( newfilename, 
								m_filePattern ) ) ) 
							{
								CreateNewItem ( newfilename ); 

								// Edit the label of the last item 
								// (starting from 0)
								Win32.SetFocus( hWnd ); 
								// Label editing starts on the last index, so with 5 items after
								// the add, item 4 is edited.
								EditLabel( GetItemCount() - 1 );

							}

						}
					}
					else if ( sni.type == ShellNewType.FileCopy ) 
					{
						// ShellNew item which is a file copy
						string text = sr[StringResourceManager.STR_NEW] + " " + 
							sni.extensionDesc; 

						string ext = sni.extension; 
						string newfilename;
						newfilename = CreateUniqueFileName( currentPath, 
							text, ext );

						if ( newfilename != string.Empty ) 
						{
							// Copy the template file to the new filename; 
							// return true if successful
							if ( Win32.CopyFile( sni.templatePath, 
								newfilename, false ) && 
								System.IO.File.Exists (newfilename))
							{
								if ( !FilePatternSpecified || 
									Win32.PathMatchSpec ( newfilename, 
									m_filePattern ) ) 
								{
									CreateNewItem ( newfilename ); 

									// Edit the label of the last item 
									// (starting from 0)
									Win32.SetFocus( hWnd ); 
									EditLabel( GetItemCount() - 1 );
								}
							}
						}
					}
					else if ( sni.type == ShellNewType.Command ) 
					{
						// ShellNew item which is a command to execute
						// Extra params hint = "C:\path\to\folder\%1"
						string exeParams = sni.exeParams.Replace( 
							"%1" , currentPath );

						Win32.ShellExecute( Win32.NULL, "open", 
							sni.exePath, exeParams, currentPath, 
							Win32.SW_SHOWNORMAL );

						// Collect any changes, but wait until the other
						// applicaiton is finished with the new file
						SetTimer ( 10, 200 ); 
					}
					else if ( sni.type == ShellNewType.Data ) 
					{
						// ShellNew item with a data component which is a 
						// byte array
						nint hKeyExt = System.IntPtr.Zero; 
						// The Data bytes come from the ShellNew key path recorded for this
						// template, opened under HKEY_CLASSES_ROOT.
						if ( Win32.RegOpenKeyEx( Win32.HKEY_CLASSES_ROOT, 
							sni.regKeyNameShellNew, 0, 
							Win32.KEY_READ | Win32.KEY_QUERY_VALUE, 
							ref hKeyExt ) != Win32.ERROR_SUCCESS ) 
						{
							this.CleanupExtensionItems ( ); 
							return; 
						}

						int Type = 0; 
						int cbData = 0; 

						// Figure out how much space for a pointer we need 
						if ( Win32.RegQueryValueEx( hKeyExt , "Data", 
							Win32.NULL , ref Type, Win32.NULL, ref cbData ) 
							!= Win32.ERROR_SUCCESS ) 
						{
							Win32.RegCloseKey( hKeyExt ); 
							this.CleanupExtensionItems ( ); 
							return; 
						}

						nint bits = Marshal.AllocCoTaskMem ( cbData ); 
						if ( bits == Win32.NULL ) 
						{
							Win32.RegCloseKey( hKeyExt ); 
							this.CleanupExtensionItems ( ); 
							return; 
						}

						if ( Win32.RegQueryValueEx( hKeyExt, "Data", 
							Win32.NULL, ref Type, bits, ref cbData ) != 
							Win32.ERROR_SUCCESS ) 
						{
							Win32.RegCloseKey( hKeyExt ); 
							Marshal.FreeCoTaskMem ( bits ); 
							this.CleanupExtensionItems ( ); 
							return; 
						}

						// If no errors, then close the RegKey
						Win32.RegCloseKey( hKeyExt ); 

						// Create our new file, overwriting nothing
						string text = sr[StringResourceManager.STR_NEW] + 
							" " + sni.extensionDesc; 
						string ext = sni.extension; 
						string newfilename;
						newfilename = CreateUniqueFileName( currentPath, 
							text, ext );

						if ( newfilename == string.Empty ) 
						{
							Marshal.FreeCoTaskMem ( bits ); 
							this.CleanupExtensionItems ( ); 
							return; 
						}

						// Create file for writing
						nint hFile = Win32.CreateFile( newfilename, 
							Win32.GENERIC_WRITE, 0, Win32.NULL, 
							Win32.CREATE_NEW, Win32.FILE_ATTRIBUTE_NORMAL, 
							Win32.NULL );

						if ( hFile == Win32.INVALID_HANDLE_VALUE) 
						{
							Marshal.FreeCoTaskMem ( bits ); 
							this.CleanupExtensionItems ( ); 
							return; 
						}

						int cbWritten = 0; 

						// The raw registry bytes become the file's whole content; for example, a
						// 12-byte Data value yields a 12-byte file.
						Win32.WriteFile( hFile, bits, cbData, 
							ref cbWritten, Win32.NULL ); 

						Win32.CloseHandle( hFile ); 
						Marshal.FreeCoTaskMem ( bits );
						
						if ( !FilePatternSpecified || 
							Win32.PathMatchSpec ( newfilename, 
							m_filePattern ) ) 
						{
							CreateNewItem ( newfilename ); 

							// Edit the label of the last item (starting 
							// from 0)
							Win32.SetFocus( hWnd ); 
							EditLabel( GetItemCount() - 1 );
						}
					}
				}

				else if ( id == 3 ) // Large Icons
				{
					SetViewStyle( 0 );
				}
				else if ( id == 4 ) // Small Icons
				{
					SetViewStyle( 2 );
				}
				else if ( id == 5 ) // List
				{
					SetViewStyle( 3 );
				}
				else if ( id == 6 ) // Details
				{
					SetViewStyle( 1 );
				}
				else if ( id == 2 ) // Thumbnails
				{
					SetViewStyle( 4 );
				}
				else if ( id == 10 )  // Paste 
				{
					this.ExeCmdForFolderInt ( 5 ); 
				} 
				else if ( id == 11 ) // Paste Shortcut
				{
					this.DoPasteShortcut ( ); 
				} 
				// Arrange Menu Items
				else if ( id >= 100 && id <= MENUID_ARRANGEICONS_END ) 
				{
					// Picking the column already sorted on does nothing. A new column clears des
					// and either refreshes in group view or updates the header image and re-sorts.
					int item = id - 100; 
					if ( item != hditem ) 
					{
						hditem = item;
						lastSortedColumnName = 
							(((CustomColInfo) (columns[hditem])).name);
						des = false; 
						if ( isGroupViewEnabled ) 
						{
							RefreshView ( ); 
						}
						else 
						{
							UpdateHeaderImage ( ); 
							Sort ( true ); 
						}
					}
				}
				else if ( id == MENUID_SHOWINGROUPS ) 
				{
					// This toggles the current group view state through the public property.
					this.EnableGroupView = !this.isGroupViewEnabled;
				}
				// menu id within the background extension range
				else if ( id >= MENUID_EXTENSION_START && 
					id <= MENUID_EXTENSION_END ) 
				{
					// Need to send the message to a background context
					// menu extension
					try
					{
						// Extensions occupy consecutive id blocks, each ending at its lastCmdID.
						// If the first ends at L and id is L + 2, startID becomes L + 1 and the
						// command offset is 1 in the second extension.
						int startID = MENUID_EXTENSION_START;
						foreach ( CONTEXTMENUINFO cm in backMenuExtensions ) 
						{
							// Make sure the cmd ID specified is within the
							// range of the current context menu extension
							if ( id <= cm.lastCmdID )
							{
								int selectionID = id - startID;
									
								CMINVOKECOMMANDINFO cmi = 
									new CMINVOKECOMMANDINFO ();

								cmi.cbSize = Marshal.SizeOf ( cmi );
								cmi.fMask = InvokeCommandMask.NONE;
								cmi.hwnd = hWnd;
								// The offset is sent as an integer verb, so the extension receives
								// its own zero-based command number and not the menu id.
								cmi.lpVerb = Win32.MAKEINTRESOURCE ( 
									selectionID );
								cmi.lpParameters = Win32.NULL;
								cmi.lpDirectory = Win32.NULL;
								cmi.nShow = Win32.SW_SHOWNORMAL;
								cmi.dwHotKey = 0;
								cmi.hIcon = Win32.NULL;
									
								cm.ctxMenu.InvokeCommand ( ( IntPtr )( &cmi ));
								break;
							}
							else 
							{
								// Make sure we go to the next extension
								startID = cm.lastCmdID + 1;
							}
						}
					}
					catch 
					{
					}
				}
			}
			// We always need to clean up our template file list and 
			// the background extensions
			this.CleanupExtensionItems ( ); 

		}
		/// <summary>
		/// Produces the command name passed to FireBeforeShellCommandExecute. Fixed ids get fixed
		/// captions, template ids get their type description, extension ids get the extension's
		/// verb, and any other id gets the menu text.
		/// </summary>
		internal string GetBackMenuCommandString ( nint hMenu, int cmdID ) 
		{
			// Special case logic for .txt, .doc types
			unsafe
			{
				string caption = string.Empty; 
				// Check the id to see if it is a myhmenu, otherwise, defer
				// to Win32 API
				if ( cmdID == MENUID_NEW_FOLDER) 
				{
					caption = "New Folder"; 
				}
				else if ( cmdID == MENUID_NEW_SHORTCUT ) 
				{
					caption = "New Shortcut"; 
				}
				else if ( cmdID == 12 ) // Properties
				{
					caption = "properties"; 
				}
				else if ( cmdID == 10 ) // paste
				{
					caption = "paste"; 
				}
				else if ( cmdID == 11 ) // link
				{
					caption = "link"; 
				}
				// "New" file templates ( .txt, .doc, etc. )
				else if ( cmdID >= MENUID_NEW_ITEMSTART && 
					cmdID < MENUID_NEW_ITEMSTART + shellNewItems.Count ) 
				{
					// Return the exactly-worded string that Win32 would 
					// return, such as "wordpad document"
					caption = ( ( ShellNewItem )shellNewItems[ 
						cmdID - MENUID_NEW_ITEMSTART ] ).extensionDesc; 

				}
				// Background menu extension range
				else if ( cmdID >= MENUID_EXTENSION_START && 
					cmdID <= MENUID_EXTENSION_END ) 
				{
					// Return the caption of the background menu extension
					try 
					{

						int startID = MENUID_EXTENSION_START; 
						foreach ( CONTEXTMENUINFO cm in 
							backMenuExtensions ) 
						{
							if ( cmdID <= cm.lastCmdID )
							{
								int selectionID = cmdID - startID;
									
								// The Unicode verb is tried first, then the ANSI verb. If both
								// fail, the caption stays empty.
								byte* szpVerb = stackalloc byte[
									1000];
								if ( cm.ctxMenu.GetCommandString( 
									( int )selectionID, 
									( int )GCS.VERBW, 
									Win32.NULL, 
									( IntPtr ) szpVerb, 
									260 ) == Win32.S_OK ) 
								{
									caption = Marshal.PtrToStringUni( 
										( IntPtr ) szpVerb ); 
								}
								else if ( cm.ctxMenu.GetCommandString( 
									( int )selectionID,
									( int )GCS.VERBA,
									Win32.NULL, 
									( IntPtr ) szpVerb, 
									260) == Win32.S_OK) 
								{	
									caption = Marshal.PtrToStringAnsi ( 
										( IntPtr ) szpVerb );
								}
								break; 
							}
							else 
							{
								// Make sure we go to the next extension
								startID = cm.lastCmdID + 1;
							}
						}
					}
					catch 
					{
					}
				}
				else 
				{
				    // Fallback for the view, arrange and refresh entries: the text is read from
				    // the menu itself, which is why the menu must still be alive.
				    byte* buffer = stackalloc byte[1000]; 
					Win32.GetMenuString(hMenu, cmdID, ( IntPtr ) buffer, 
						300, Win32.MF_BYCOMMAND); 
					caption = Marshal.PtrToStringAuto( ( IntPtr ) buffer ); 
				}
				return caption; 
			}
		}
		// Navigates to the desktop folder
		private void ResetToDesktopInt()
		{
			this.SetCurrentPIDL ( Win32.NULL );

		}
		// Allows the user to select a folder from a folder selection dialog
		internal void SelectCurrentFolderInt ( bool set )
		{
			// With a null root and no callback, the dialog starts at the shell's own default root.
			BROWSEINFO binfo = new BROWSEINFO();
			binfo.hwndOwner = hWnd;
			binfo.lpszTitle = "Select a folder";
			binfo.pidlRoot = Win32.NULL;
			binfo.lpfn = Win32.NULL;
			binfo.ulFlags = 0;

			nint newFolder = Win32.SHBrowseForFolder( ref binfo );
			if ( newFolder == Win32.NULL )
			{return ;}

			nint tabledFolder = IntPtr.Zero;
			nint myComputerFolder = IntPtr.Zero;
			// The chosen item is compared byte-for-byte with the location returned for folder id
			// 0. On a match the selection is freed and replaced with null before FillListView is
			// called.
			Win32.SHGetSpecialFolderLocation(hWnd, 0, ref myComputerFolder);
			if( Helper.TotalSize( newFolder ) == 
				Helper.TotalSize( myComputerFolder ) && 
				Helper.CompareMemory( newFolder, myComputerFolder, 
				Helper.TotalSize( myComputerFolder ) ) )
			{
				lpMalloc.Free( newFolder );
				newFolder = Win32.NULL;
			}

			tabledFolder = newFolder;
			lpMalloc.Free( myComputerFolder );

			if ( set )
			{
				// With set, the previous starting folder is freed and replaced by a copy of the
				// choice, so later calls to ShowList before the first handle creation start there.
				lpMalloc.Free ( startingfolder );
				startingfolder = Helper.ConcatPidls ( Win32.NULL, 
					tabledFolder );
			}

			if ( Win32.IsWindow (hWnd) != 0 )
			{
				FillListView ( tabledFolder, true );
			}
			else 
			{
				// The chosen pidl is freed here only when the window no longer exists; otherwise
				// it is handed to FillListView.
				if ( newFolder != IntPtr.Zero )
				{
					lpMalloc.Free ( newFolder ); 
				}
			}

		}

		// Refills the view with the current folder and restores the selection
		private unsafe void RefreshInt ( )
		{
			// Without a window handle there is no list to read the selection from or to refill.
			if ( !IsHandleCreated )
			{
				return;
			}

			int selCount = GetSelectedCount ( );
			nint[] selPidls = null;
			if ( selCount > 0 )
			{
				int n = 0;
				selPidls = new nint[ selCount ];
				int pos = GetFirstSelectedItemPosition ( );
				while ( pos != 0 )
				{
					int index = GetNextSelectedItem ( ref pos );
					LVITEMDATA* data = ( LVITEMDATA* )GetItemData ( index );
					if ( data != null && data->lpi != IntPtr.Zero )
					{
						// Each selected item's id is copied with lpMalloc. Items without data keep
						// a null slot, so indexes still line up with selCount.
						selPidls[ n++ ] = Helper.CopyITEMID ( lpMalloc, data->lpi );
					}
					else
					{
						selPidls[ n++ ] = Win32.NULL;
					}
				}
			}

			nint folderPidl = Helper.ConcatPidls ( Win32.NULL, currentfolder );
			// The view is refilled from a fresh copy of currentfolder, with false as the second
			// argument, unlike the navigation calls.
			FillListView ( folderPidl, false );

			for ( int i = 0; i < selCount; i++ )
			{
				if ( selPidls[ i ] != Win32.NULL )
				{
					// Items that still exist after the refill are reselected by matching id.
					// Copies whose items vanished are only freed.
					int item = GetitemFromPidl ( selPidls[ i ] );
					if ( item != -1 )
					{
						SetItemState ( item, Win32.LVIS_SELECTED, Win32.LVIS_SELECTED );
					}
					lpMalloc.Free ( selPidls[ i ] );
				}
			}
		}

		// Shows the parent of the current folder
		private void GoUpInt ( )
		{
			if ( IsHandleCreated )
			{
				// A null currentfolder is the root, which has no parent to go to.
				if ( currentfolder == Win32.NULL )
				{
					return;
				}
				nint parentPidl = IntPtr.Zero;
				nint childPidl = IntPtr.Zero;
				// Only the parent half of the split is used for the refill.
				Helper.SplitItemID ( ref parentPidl, ref childPidl, currentfolder, lpMalloc );
				FillListView ( parentPidl, true );
			}
		}

		internal unsafe void ShowList ( ) 
		{

			// Set the root using currentfolder
			nint tpidl = Win32.NULL;
			// startingfolder is used only before the first handle creation. Later recreations
			// reopen currentfolder, so the user's place is kept.
			if ( startingfolder != IntPtr.Zero && !this.handleCreatedOnce )
			{ 
				tpidl = Helper.ConcatPidls ( Win32.NULL, startingfolder ); 
			}
			else 
			{
				tpidl = Helper.ConcatPidls ( Win32.NULL, currentfolder ); 
			}

			// If the chosen folder cannot be shown, the view falls back to IntPtr.Zero, the same
			// value ResetToDesktopInt uses.
			if (!this.FillListView ( tpidl, true ))
			{
				this.FillListView ( IntPtr.Zero, true ); 
			}
			this.handleCreatedOnce = true; 

		}

		// Necessary to pull commandids directly for extension menu items
		internal unsafe string GetCommandString(int cmdID) 
		{
			// Subtracting 10 undoes the idCmdFirst of 10 given to QueryContextMenu in ShowMenu.
			// lpcm2 is preferred when it exists, and an empty string is returned when neither verb
			// form is available.
			byte* szpVerb = stackalloc byte[1000]; 
			string sVerb = null; 
						
			if ( lpcm2 == null ) 
			{		
				if ( lpcm.GetCommandString( cmdID - 10, 
					( uint )GCS.VERBW, IntPtr.Zero, 
					( IntPtr ) szpVerb, 300 ) == 0 ) 
				{
					sVerb = Marshal.PtrToStringUni( ( IntPtr ) szpVerb ); 
				}
				else if ( lpcm.GetCommandString( cmdID - 10, 
					( uint )GCS.VERBA, IntPtr.Zero, 
					( IntPtr ) szpVerb, 300 ) == 0 ) 
				{
					sVerb = Marshal.PtrToStringAnsi( ( IntPtr ) szpVerb ); 
				}
				else 
				{
					sVerb = string.Empty; 
				}
			}
			else 
			{
				if ( lpcm2.GetCommandString ( cmdID - 10, 
					( uint )GCS.VERBW, IntPtr.Zero, 
					( IntPtr ) szpVerb, 300 ) == 0 ) 
				{
					sVerb = Marshal.PtrToStringUni( ( IntPtr ) szpVerb );
				}
				else if ( lpcm2.GetCommandString ( cmdID - 10, 
					( uint )GCS.VERBA, IntPtr.Zero, 
					( IntPtr ) szpVerb, 300 ) == 0 ) 
				{
					sVerb = Marshal.PtrToStringAnsi( ( IntPtr ) szpVerb ); 
				}
				else 
				{
					sVerb = string.Empty; 
				}
			}
			return sVerb; 
		}

		/// <summary>
		/// Shows the shell context menu for num item ids under lpsfParent. A null lpi gives a menu
		/// with no shell items, so only custom items added by the popup event can appear.
		/// </summary>
		private unsafe void ShowMenu(IShellFolder lpsfParent, nint* lpi, 
			ref POINT lppt, int num, int clickedItem)
		{
			unsafe 
			{
				int nRet = 0; 
				CMINVOKECOMMANDINFO cmi = new CMINVOKECOMMANDINFO ( );
				nint hMenu = Win32.NULL; 
				int result;
				bool rename = false; 

				// Both interfaces are kept in fields so GetCommandString can reach them during
				// this call. The finally block clears them again.
				lpcm = null; 
				lpcm2 = null; 

				//create a popup menu
				hMenu = Win32.CreatePopupMenu(); 
				if ( hMenu == System.IntPtr.Zero ) 
				{
					return;
				}
				try
				{
					// Provide a null IShellFolder as an "empty context 
					// menu" placeholder on the listview background
					if ( (nuint)(lpi) != 0) 
					{
						nint pici = System.IntPtr.Zero; 
						// A failed request returns early; the finally block still destroys the
						// empty menu.
						if ( lpsfParent.GetUIObjectOf( hWnd, ( uint )num, 
							lpi, ref Win32.IID_IContextMenu, 
							System.IntPtr.Zero, 
							&pici ) != Win32.S_OK )
						{
							return;
						}

						if ( pici != System.IntPtr.Zero ) 
						{
							object obj2 = Marshal.GetObjectForIUnknown ( 
								pici ); 

							lpcm = ( obj2 as LogicNP.FileViewControl.
								FileView.IContextMenu ); 

							if ( lpcm == null ) 
							{
								// Objects that do not cast to the IContextMenu interface are
								// wrapped in ContextMenuImpl.
								lpcm = new ContextMenuImpl ( obj2 ); 
							}

							// The runtime wrapper holds its own reference, so the raw pointer from
							// GetUIObjectOf is released here.
							Marshal.Release ( pici ); 
						}

						if ( lpcm == null )
						{
							return;
						}
						lpcm2 = ( lpcm as IContextMenu2 );
						uint flags = ( uint )Win32.CMF_EXPLORE;

						// The high bit of GetKeyState means the key named by
						// NEW_BACKGROUND_ICONHEIGHT is held down, which adds extended verbs.
						if ( ( Win32.GetKeyState( 
							NEW_BACKGROUND_ICONHEIGHT ) & 0x8000 ) != 0 )
						{
							flags |= Win32.CMF_EXTENDEDVERBS;
						}

						if ( m_ale ) 
						{
							flags |= Win32.CMF_CANRENAME; 
						}

						if ( lpcm2 == null ) 
						{
							// Shell items get ids from 10 up to END_CMDID; ids below 10 stay free.
							nRet = lpcm.QueryContextMenu( hMenu, 0, 
								10, END_CMDID, flags );
						}
						else 
						{
							nRet = lpcm2.QueryContextMenu( hMenu, 0, 10, 
								END_CMDID, flags );
						}

						if ( !Win32.SUCCEEDED( nRet ) ) 
						{
							return;
						}
					}
					
					// The low word of a successful result is the count of ids the shell used. For
					// example, 25 gives startCmd 35, and a background menu with nRet 0 gives 10.
					// Anything at or above startCmd therefore came from the popup event.
					startCmd = currCmd = Win32.HRESULT_CODE( nRet ) + 
						10;

							// Context menu requested
					if ( FirePopupContextMenuInt ( hMenu, false ) ) 
					{
						return;
					}

					result = Win32.TrackPopupMenu ( hMenu, 
						Win32.TPM_RETURNCMD | 
						Win32.TPM_RIGHTBUTTON, 
						lppt.x, 
						lppt.y, 0, hWnd , Win32.NULL );

					// If specified id was 0, they clicked somewhere on 
					// the context menu but not on an item 
					if ( result == 0 ) 
					{
						return; 
					}

					// Custom "my" context menu item commands
					if ( result >= startCmd ) 
					{
						string caption = Helper.CaptionFromMenuCmdID ( 
							hMenu, result ); 

						FireCustomContextMenuItemSelectInt ( 
							clickedItem, result, caption );

					} 
					// Standard context menu item commands
					else 
					{
						// Get the command name (i.e. copy, cut, paste
						string name = GetCommandString ( result ); 
						// An empty verb falls back to the item's menu text.
						if ( name == null || name.Length == 0 ) 
						{
							byte* bytes = 
								stackalloc byte[1000];
							Win32.GetMenuString( hMenu, result, 
								( IntPtr ) bytes, 300, 
								Win32.MF_BYCOMMAND );
							name = Marshal.PtrToStringAuto( ( IntPtr ) 
								bytes );
						}

						// Check if the name happens to be "rename" in which
						// case we need to convert it to EditLabel manually
						if ( !FireBeforeShellCommandExecute( name ) ) return;

						// Rename is not invoked through the shell. The flag makes the finally
						// block start in-place label editing instead.
						if ( name == "rename" ) 
						{
							rename = true; 
						}
						else if ( result != 0 ) 
						{
							cmi.cbSize = 
								Marshal.SizeOf<CMINVOKECOMMANDINFO>( cmi );

							cmi.fMask = InvokeCommandMask.NONE;
							cmi.hwnd = hWnd;
							// The shell expects the zero-based offset, so id 10 becomes verb 0.
							cmi.lpVerb = Win32.MAKEINTRESOURCE( result - 10 );
							cmi.lpParameters = Win32.NULL;
							cmi.lpDirectory = Win32.NULL;
							cmi.nShow = Win32.SW_SHOWNORMAL;
							cmi.dwHotKey = 0;
							cmi.hIcon = Win32.NULL;

							if ( lpcm2 == null ) 
							{
								nRet = lpcm.InvokeCommand( ( IntPtr )( &cmi ) );
							}
							else 
							{
								nRet = lpcm2.InvokeCommand ( ( IntPtr ) 
									( &cmi ) );
							}

							if ( !Win32.SUCCEEDED( nRet ) ) 
							{
								return;
							}

							if ( name == "cut" ) 
							{
								// After a successful cut, the clipboard is watched and the cut
								// items are drawn ghosted.
								InstallCBViewer(); 
								SetItemsGhosted();
							}
						}
					}

				}
				finally // Control may fall through exceptions so we clean up context menu stuff
				{
					// Destroy the menu and cleanup 
					if ( hMenu != IntPtr.Zero )
					{
						Win32.DestroyMenu ( hMenu );
					}
					if ( lpcm != null && Marshal.IsComObject ( lpcm ) )
						Helper.ReleaseComObject ( lpcm );
					lpcm = null; 
					lpcm2 = null; 
					// All items are deselected before editing clickedItem. This runs after the
					// menu is destroyed and the interfaces are cleared.
					if ( rename ) 
					{
						int iLV = GetFirstSelectedItemPosition(); 
						while ( iLV != 0 ) 
						{
							int index = GetNextSelectedItem( ref iLV ); 
						
							SetItemState( index, 0, Win32.LVIS_SELECTED ); 
						}
						EditLabel( clickedItem );
					}
				}
			}
		}

		/// <summary>
		/// Fills the ArrayList with shellNewItems
		/// </summary>
		private void FillShellNewItems()
		{
			// Local Variables
			FILETIME ft = new FILETIME();
			// Fills shellNewItems from the registry for every extension key that has a usable
			// description and ShellNew data. templateDir and currExtension are set along the way
			// for ProbeExtensionKey to use.
			int cbSubKeyName;
			int r;
			int iSubKey = 0;

			unsafe
			{
				byte* bytes = stackalloc byte[1000]; 

				// SHGetSpecialFolderLocation of template folder (CSIDL_TEMPLATES)
				nint templatePidl = Win32.NULL; 
				Win32.SHGetSpecialFolderLocation ( hWnd, 
					21, ref templatePidl ); 
				Win32.SHGetPathFromIDList ( templatePidl, ( IntPtr ) bytes ); 
				lpMalloc.Free ( templatePidl ); 

				// File paths from this path will always be joined with
				// Explorer's dir, which is where the template files are 
				// stored on the user's drive.
				templateDir = Marshal.PtrToStringAuto ( ( IntPtr ) bytes);
				// A trailing backslash is added so that template file names can be appended
				// directly.
				templateDir = templateDir + "\\"; 

				// Get a list of the ShellNewItems.
				while ( true ) 
				{
					// The length is reset on every pass because RegEnumKeyEx overwrites it with
					// the name length it returned.
					cbSubKeyName = 300;
					r = Win32.RegEnumKeyEx( Win32.HKEY_CLASSES_ROOT, 
						iSubKey, 
						( IntPtr )bytes, 
						ref cbSubKeyName, 
						Win32.NULL, 
						Win32.NULL, 
						System.IntPtr.Zero, 
						ref ft);

					// The index advances before the result is checked, so a key that fails to
					// enumerate is skipped instead of retried forever.
					iSubKey++;
					if ( r == Win32.ERROR_NO_MORE_ITEMS ) break;
					if ( r == Win32.ERROR_SUCCESS ) 
					{
						string s = Marshal.PtrToStringAuto( ( IntPtr ) bytes);
						// Only extension keys, those starting with a dot, are probed; class keys
						// are skipped.
						if ( s.StartsWith ( "." ) ) 
						{
							nint hKeyExtension = System.IntPtr.Zero; 
							if ( Win32.RegOpenKeyEx( Win32.HKEY_CLASSES_ROOT, 
								( IntPtr )bytes, 0, Win32.KEY_READ | 
								Win32.KEY_QUERY_VALUE, 
								ref hKeyExtension ) == Win32.ERROR_SUCCESS ) 
							{
								currExtension = Marshal.PtrToStringAuto( 
									( IntPtr )bytes ); 
								ProbeExtensionKey( hKeyExtension );
								Win32.RegCloseKey ( hKeyExtension ); 
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the ShellNew items under this type and the type description.
		/// </summary>
		private void ProbeExtensionKey( nint extensionKey)
		{
			// Local Variables
			FILETIME extKeyContentsTime = new FILETIME();
			// Reads the extension's default value as a type name, then that type's default value
			// as the description. Empty descriptions and type keys without subkeys are skipped,
			// and any ShellNew key found is passed on to ProbeShellNewKey.
			unsafe
			{
				byte* bytes = stackalloc byte[1000];
				int nbytes = 1000; 

				// Get the extension type name default value of this extension key.
				// The actual extension type key will be different from the 
				// extension (i.e. .doc (extension) might point to "Word.Document.6" (type))
				if ( Win32.RegQueryValueEx( extensionKey, Win32.NULL, 
					Win32.NULL, Win32.NULL, 
					( IntPtr )bytes, 
					ref nbytes ) != Win32.ERROR_SUCCESS ) 
				{
					return;
				}
				string extensionType = Marshal.PtrToStringAuto( ( IntPtr )bytes);

				nint hKeyExtensionType = System.IntPtr.Zero; 
				if ( Win32.RegOpenKeyEx( Win32.HKEY_CLASSES_ROOT, 
					( IntPtr )bytes, 0, Win32.KEY_READ | 
					Win32.KEY_QUERY_VALUE, ref hKeyExtensionType ) != 
					Win32.ERROR_SUCCESS ) 
				{
					return;
				}
				nbytes = 1000; 
				if ( Win32.RegQueryValueEx( hKeyExtensionType, Win32.NULL, 
					Win32.NULL, Win32.NULL,
					( IntPtr ) bytes, ref nbytes ) != 
					Win32.ERROR_SUCCESS ) 
				{
					Win32.RegCloseKey ( hKeyExtensionType ); 
					return;
				}
				currExtensionDesc = Marshal.PtrToStringAuto( ( IntPtr )bytes);
				if ( currExtensionDesc == null || 
					currExtensionDesc.Length == 0 ) 
				{
					Win32.RegCloseKey ( hKeyExtensionType ); 
					return;
				} 

				// Look in the extension type for ShellNew (File or Copy) or subfolders
				// Such keys are marked in the ExtensionType (extKeyType) key.
				int iSubKey = 0; 
				// Only the first subkey is enumerated, and only to learn whether the type key has
				// any subkeys at all.
				nbytes = 500; 
				int r = Win32.RegEnumKeyEx( hKeyExtensionType, 
					iSubKey, ( IntPtr ) bytes, 
					ref nbytes, Win32.NULL, 
					Win32.NULL, Win32.NULL, ref extKeyContentsTime );

				Win32.RegCloseKey ( hKeyExtensionType ); 
				if ( r == Win32.ERROR_NO_MORE_ITEMS ) 
				{
					return;
				}  

				// ShellNew file or copy sub key?
				extensionType += "\\ShellNew"; 
				nint hShellNewKey = System.IntPtr.Zero; 
				// This path is opened relative to the extension key. For ".abc" with default value
				// "abcfile", it opens ".abc\abcfile\ShellNew".
				if ( Win32.RegOpenKeyEx( extensionKey, extensionType, 0, 
					Win32.KEY_READ | Win32.KEY_QUERY_VALUE, 
					ref hShellNewKey ) == Win32.ERROR_SUCCESS )
				{
					currExtensionShellNewKeyPath = 
						currExtension + "\\" + extensionType; 
					ProbeShellNewKey( hShellNewKey ); 
					Win32.RegCloseKey ( hShellNewKey ); 
					return;
				}

				// Maybe the ShellNew key is in the main/first extension?
				// i.e .lnk has it under .lnk\ShellNew, not in the class
				// name like .doc
				currExtensionShellNewKeyPath = currExtension + "\\ShellNew"; 
				nint hShellNewMainKey = System.IntPtr.Zero; 
				if ( Win32.RegOpenKeyEx( extensionKey, "ShellNew", 0, 
					Win32.KEY_READ | Win32.KEY_QUERY_VALUE,
					ref hShellNewMainKey ) == Win32.ERROR_SUCCESS ) 
				{
					ProbeShellNewKey( hShellNewMainKey ); 
					Win32.RegCloseKey ( hShellNewMainKey ); 
					return;
				} 
			} 
		}

		/// <summary>
		/// Get the "friendly" type name for this type, i.e. "Text" for .txt
		/// this is unlike currExtensionDesc, which is the type description
		/// </summary>
		private string GetFriendlyTypeName ( string extension )
		{
			// AssocCreate is looked up in shlwapi.dll only once: -1 means not yet looked up, and
			// zero means unavailable, in which case null is returned. Otherwise the friendly
			// document name is requested through IQueryAssociations, and null is returned if that
			// request fails.
			unsafe
			{
				string value = null; 

				if ( FileView.AssocCreateFP == ( IntPtr )( -1 ) ) 
				{
					FileView.AssocCreateFP = Win32.LoadProc( "shlwapi.dll", 
						"AssocCreate" );
				}

				if ( FileView.AssocCreateFP == System.IntPtr.Zero ) 
				{
					return null; 
				}

				nint queryAssociations = System.IntPtr.Zero; 
				
				Win32.AssocCreate( Win32.CLSID_QueryAssociations, 
					ref Win32.IID_IQueryAssociations, 
					ref queryAssociations );

				if ( queryAssociations != System.IntPtr.Zero ) 
				{
					object obj = Marshal.GetObjectForIUnknown( 
						queryAssociations );

					FileView.IQueryAssociations res = 
						( obj as 
						LogicNP.FileViewControl.FileView.IQueryAssociations ); 

					Marshal.Release(queryAssociations); 

					if ( res != null ) 
					{
						res.Init ( ( uint ) HQF.NONE, extension, 
							System.IntPtr.Zero, System.IntPtr.Zero ); 
						// The size is counted in characters: 300 UTF-16 characters fill the
						// 600-byte buffer.
						uint bytesize = 300; 

						byte* moo = stackalloc byte[600]; 
						if ( res.GetString( ( uint )HQF.NONE, 
							( int )ASTR.FRIENDLYDOCNAME, System.IntPtr.Zero, 
							( IntPtr )moo, ref bytesize )
							== Win32.S_OK ) 
						{
							value = Marshal.PtrToStringUni( ( IntPtr ) moo );
						} 
						// The runtime wrapper is released explicitly once the string has been
						// read.
						Helper.ReleaseComObject ( res );  
					} 
				}
				return value; 
			}
		}
	}
}
