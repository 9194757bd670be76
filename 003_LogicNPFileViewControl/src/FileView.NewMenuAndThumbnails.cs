/*
 * Builds the shell context menu for list items and runs the chosen command, collects the "New"
 * file types from the registry's ShellNew entries, and produces fixed-size thumbnails for the list
 * view. ShowMenu asks the parent IShellFolder for an IContextMenu, fills a popup menu, lets
 * handlers add or cancel, then invokes the chosen verb or reports a custom item. FillShellNewItems
 * walks the extension keys and calls ProbeExtensionKey and then ProbeShellNewKey, passing context
 * through the shared fields currExtension, currExtensionDesc and currExtensionShellNewKeyPath. The
 * thumbnail path uses IShellItemImageFactory where it can and otherwise IExtractImage or system
 * icons. Each image is centred on a thumbCX by thumbCY bitmap and added to imlThumb, with one
 * entry reused per system icon index through fileTypeMap.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// FileView control.
	/// </summary>
	public partial class FileView : Control
	{
		// shows the context menu
		/// <summary>
		/// Shows the menu.
		/// </summary>
		/// <param name="lpsfParent">Lpsf parent.</param>
		/// <param name="lpi">Lpi.</param>
		/// <param name="lppt">Lppt.</param>
		/// <param name="num">Number.</param>
		unsafe void ShowMenu(IShellFolder lpsfParent, IntPtr* lpi, ref POINT lppt, int num, int clickedItem)
		{
			// hr starts at 0 so that, when no items are passed and no shell query runs, startCmd
			// below works out to MENUID_FIRST and every command in the menu counts as custom.
			int		hr = 0;
			CMINVOKECOMMANDINFO	lpcmi = new CMINVOKECOMMANDINFO();
			uint	flags;
			POINT	pt;
			int		cmd;
			IntPtr	hmenu = Win32.NULL;
			string	item = string.Empty;
			bool	bLabelEdit = false;

			// lpcm and lpcm2 are instance fields. They are cleared here and again in the finally
			// block, so they refer to a menu handler only while this call is running.
			lpcm = null;
			lpcm2 = null;
            
			// The menu handle is destroyed in the finally block on every exit path after this
			// point, including the early returns.
			hmenu = Win32.CreatePopupMenu();

			if(hmenu == IntPtr.Zero)
				return;
			try
			{
				// A null item array skips the shell query, leaving an empty menu that only the
				// popup handlers can fill.
				if(lpi != (IntPtr*)0)
				{
					IntPtr lpcmT = IntPtr.Zero;
			
					// Obtain the interface
					if(Win32.SUCCEEDED(lpsfParent.GetUIObjectOf(hWnd, (uint)num, lpi, 
						ref Win32.IID_IContextMenu, IntPtr.Zero, &lpcmT)) == false)
					{
						return;
					}

					// The raw interface pointer is wrapped as a runtime object and then released
					// once, so the wrapper holds the only remaining reference. Objects that do not
					// cast to IContextMenu are wrapped in ContextMenuImpl.
					if(lpcmT != IntPtr.Zero)
					{
						object obj = Marshal.GetObjectForIUnknown(lpcmT);
						lpcm = obj as IContextMenu;

						if(lpcm == null)
						{
							lpcm = new ContextMenuImpl(obj);
						}

						Marshal.Release(lpcmT);
					}

					if(lpcm == null)
						return;

					// IContextMenu2 is used when available; otherwise the plain interface is used
					// for both the query and the invoke.
					lpcm2 = lpcm as IContextMenu2;
					flags = Win32.CMF_EXPLORE;

					// Extended verbs are added depending on the Shift key state, and rename is
					// offered only when m_ale is set.
					if((Win32.GetKeyState(Win32.VK_SHIFT) & 0x8000) != 0)
						flags |= Win32.CMF_EXTENDEDVERBS;

					if(m_ale)
						flags |= Win32.CMF_CANRENAME;

					if(lpcm2 == null)
						hr = lpcm.QueryContextMenu(hmenu, 0,
							Win32.MENUID_FIRST, END_CMDID, flags);
					else
						hr = lpcm2.QueryContextMenu(hmenu, 0,
							Win32.MENUID_FIRST, END_CMDID, flags);
					
					if(Win32.SUCCEEDED(hr) == false)
					{
						return;
					}
				}

				// Show menu
				startCmd = currCmd =  Win32.HRESULT_CODE(hr) + Win32.MENUID_FIRST;

        		// A true return from the popup handler cancels the menu before it is shown; the
        		// finally block still cleans up.
        		if (FirePopupContextMenuInt(hmenu, false) == true)
					return;

				pt = lppt;

				// With TPM_RETURNCMD the selected id is returned rather than posted, and 0 means
				// the menu was dismissed.
				cmd = Win32.TrackPopupMenu(hmenu, (uint)(Win32.TPM_LEFTALIGN | Win32.TPM_RETURNCMD |
					Win32.TPM_RIGHTBUTTON), pt.x, pt.y, 0, hWnd, Win32.NULL);
				
				if(cmd == 0)
					return;

				if(cmd >= startCmd)
				{
					string cmdCaption = Helper.CaptionFromMenuCmdID( hmenu, cmd );
					FireCustomContextMenuItemSelectInt( clickedItem, cmd, cmdCaption );
				}
				else
				{
					// The verb name comes from GetCommandString. If that is empty, the menu text
					// is read instead, so the name passed to FireBeforeShellCommandExecute may be
					// a caption rather than a verb.
					item = GetCommandString(cmd);

					if(item == null || item.Length == 0)
					{
						IntPtr pszName = Marshal.AllocHGlobal(1000);

						Win32.GetMenuString(hmenu, cmd, pszName, 300, 0);
						item = Marshal.PtrToStringAuto(pszName);
						Marshal.FreeHGlobal(pszName);
					}
        			if (FireBeforeShellCommandExecute(item) == false)
						return;

					// Rename is not invoked through the shell. It only sets a flag, and the label
					// edit starts in the finally block after the menu and handler have been
					// released.
					if(item == "rename")
					{
						bLabelEdit = true;
						return;
					}

					if(cmd != 0)
					{
						lpcmi.cbSize = Marshal.SizeOf(lpcmi);
						lpcmi.fMask = InvokeCommandMask.NONE;
						lpcmi.hwnd = hWnd;
						// The verb is passed as an id offset from MENUID_FIRST, matching the
						// idCmdFirst given to QueryContextMenu.
						lpcmi.lpVerb = Win32.MAKEINTRESOURCE(cmd - Win32.MENUID_FIRST);
						lpcmi.lpParameters = Win32.NULL;
						lpcmi.lpDirectory = Win32.NULL;
						lpcmi.nShow = Win32.SW_SHOWNORMAL;
						lpcmi.dwHotKey = 0;
						lpcmi.hIcon = Win32.NULL;

						// Execute the command
						if(lpcm2 == null)
							hr = lpcm.InvokeCommand((IntPtr)(&lpcmi));
						else
							hr = lpcm2.InvokeCommand((IntPtr)(&lpcmi));
					
						if(Win32.SUCCEEDED(hr) == false)
						{
							return;
						}

						// After a successful cut, a clipboard viewer is installed and the selected
						// items are ghosted so the view reflects the pending move.
						if(item == "cut")
						{
							InstallCBViewer();
							SetItemsGhosted();
						}
					}
				}
			}
			finally
			{
				if(hmenu != IntPtr.Zero)
				{
					Win32.DestroyMenu(hmenu);
				}
				DeleteMenuBitmaps();

				if(lpcm != null && Marshal.IsComObject(lpcm))
					Helper.ReleaseComObject(lpcm);
				lpcm = null;
				lpcm2 = null;

				// For rename, every selected item is deselected first and then the label of
				// clickedItem is edited, so only the clicked item stays in edit mode.
				if(bLabelEdit)
				{
					int		pos;
					int		i;
					pos = GetFirstSelectedItemPosition();
					while(pos != 0)
					{
						i = GetNextSelectedItem(ref pos);
						SetItemState(i, 0, Win32.LVIS_SELECTED);
					}
					EditLabel(clickedItem);
				}
			}
		}
		//
		// Get ShellNewItems if it exists
		// based on "Open With" DDK Winbase sample
		//
		unsafe void FillShellNewItems()
		{
			// Union holds the buffer size in characters for each RegEnumKeyEx call. The call
			// overwrites it with the name length, so it is reset to 300 on every pass.
			int		Union = 0;
			int		index = 0;
			
			FILETIME time = new FILETIME();
			const int MAXBUF = 1000;

			int     nRet;
			// This single stack buffer holds the templates folder path first and then each
			// enumerated key name.
			byte*	buffer = stackalloc byte[MAXBUF];
			IntPtr	pszExtKeyName = (IntPtr)buffer;
			IntPtr	pidlTemplates = Win32.NULL;

			Win32.SHGetSpecialFolderLocation(hWnd, Win32.CSIDL_TEMPLATES, ref pidlTemplates);
			Win32.SHGetPathFromIDList(pidlTemplates, pszExtKeyName);
			lpMalloc.Free(pidlTemplates);
			// templateDir always ends in a backslash, so ProbeShellNewKey can append a bare
			// template file name to it.
			templateDir = Marshal.PtrToStringAuto(pszExtKeyName);
			templateDir += "\\";
			while( true )
			{
				//
				// Enumerate the keys beneath HKEY_CLASSES_ROOT
				// 
				Union = 300;

				nRet = Win32.RegEnumKeyEx(Win32.HKEY_CLASSES_ROOT,       // handle of key to enumerate
					index,							// index of subkey to enumerate
					pszExtKeyName,					// address of buffer for subkey name
					ref Union,							// address for size of subkey buffer
					Win32.NULL,                            // reserved
					Win32.NULL,                            // address of buffer for class string
					IntPtr.Zero,                            // address for size of class buffer
					ref time);							// address for time key last written to

				// The index advances even when the call fails with an error other than
				// ERROR_NO_MORE_ITEMS, so such a key is skipped instead of retried forever.
				index += 1;

				if( nRet == Win32.ERROR_NO_MORE_ITEMS)
				{
					return;
				}
				else if( nRet == Win32.ERROR_SUCCESS )
				{
					// Only keys starting with "." are file extensions. currExtension is set before
					// probing because ProbeExtensionKey and ProbeShellNewKey read it.
					if(Marshal.PtrToStringAuto(pszExtKeyName).StartsWith("."))
					{
						IntPtr	hkResult = IntPtr.Zero;

						// returns valid reg key for file type.  Next probe for shellnew key
						if(Win32.RegOpenKeyEx(
							Win32.HKEY_CLASSES_ROOT,  
							pszExtKeyName,
							0,            
							Win32.KEY_READ,         
							ref hkResult) == Win32.ERROR_SUCCESS)
						{
							currExtension = Marshal.PtrToStringAuto(pszExtKeyName);
							ProbeExtensionKey(hkResult);
							Win32.RegCloseKey(hkResult);
						}
					}
				}
			}
		}

		/// <summary>
		/// Follows an extension key to its file-type key and finds its ShellNew subkey. Any failed
		/// lookup returns without adding an item.
		/// </summary>
		unsafe void ProbeExtensionKey(IntPtr extKey)
		{
			FILETIME time = new FILETIME();
			int Union = 0;
			int		index = 0;
			byte*	buffer = stackalloc byte[1000];
			IntPtr	pszValueName = (IntPtr)buffer;
			int		dwValueNameSize = 1000;
			string	unqKeyPath;
			IntPtr	unqKey = IntPtr.Zero;
			string	keyPath;
			IntPtr	subkey = IntPtr.Zero;

			//
			// check for sanity's sake that the reg key has some value
			//
			if(Win32.RegQueryValueEx(extKey, Win32.NULL, Win32.NULL, Win32.NULL, pszValueName, ref dwValueNameSize) != Win32.ERROR_SUCCESS) return;

			//
			// probe unq file-description key
			//
			unqKeyPath = Marshal.PtrToStringAuto(pszValueName);

			if(Win32.RegOpenKeyEx(
				Win32.HKEY_CLASSES_ROOT,  
				pszValueName,
				0,            
				Win32.KEY_READ,         
				ref unqKey) != Win32.ERROR_SUCCESS)
			return;

			// The size is reset because the previous query overwrote it with the length of the
			// data it returned.
			dwValueNameSize = 1000;
			if(Win32.RegQueryValueEx(unqKey, Win32.NULL, Win32.NULL, Win32.NULL, pszValueName, ref dwValueNameSize) != Win32.ERROR_SUCCESS)
			{
				Win32.RegCloseKey(unqKey);
				return;
			}
    
			// The file-type key's default value is the fallback description used when
			// GetFriendlyTypeName returns null. Types with an empty description are skipped.
			currExtensionDesc = Marshal.PtrToStringAuto(pszValueName);
			if(currExtensionDesc == null || currExtensionDesc.Length == 0)
			{
				Win32.RegCloseKey(unqKey);
				return;
			}

			index = 0;
			Union = 500;
			// The enumeration only checks that the file-type key has at least one subkey; a type
			// key with none is skipped. Union is reused here to hold the result code.
			if((Union = Win32.RegEnumKeyEx(
				unqKey,   // handle of key to enumerate
				index,        // index of subkey to enumerate
				pszValueName,      // address of buffer for subkey name
				ref Union,       // address for size of subkey buffer
				Win32.NULL,           // reserved
				Win32.NULL,                            // address of buffer for class string
				Win32.NULL,                           // address for size of class buffer
				ref time)) == Win32.ERROR_NO_MORE_ITEMS)			// address for time key last written to
			{
				Win32.RegCloseKey(unqKey);
				return;
			}
			Win32.RegCloseKey(unqKey);
			keyPath = unqKeyPath + "\\ShellNew";

			// ShellNew is looked for first under extension\type\ShellNew and then directly under
			// extension\ShellNew. currExtensionShellNewKeyPath records whichever path is used,
			// relative to HKEY_CLASSES_ROOT, for items of the Data type.
			if(Win32.RegOpenKeyEx(
				extKey,  
				keyPath,
				0,            
				Win32.KEY_READ,         
				ref subkey) == Win32.ERROR_SUCCESS)
			{
				currExtensionShellNewKeyPath = currExtension + "\\" + keyPath;
				ProbeShellNewKey(subkey);
				Win32.RegCloseKey(subkey);
			}
			else
			{
				currExtensionShellNewKeyPath = currExtension + "\\ShellNew";
				IntPtr	subkey2 = IntPtr.Zero;
				if(Win32.RegOpenKeyEx(extKey, "ShellNew" ,
					0, Win32.KEY_READ, 
					ref subkey2) == Win32.ERROR_SUCCESS)
				{
					ProbeShellNewKey(subkey2);
					Win32.RegCloseKey(subkey2);
				}
			} 
		}

		/// <summary>
		/// Returns null when AssocCreate cannot be loaded, when the object cannot be created, or
		/// when the friendly name query fails. Callers then fall back to currExtensionDesc.
		/// </summary>
		unsafe string GetFriendlyTypeName(string extension)
		{
			string typeName = null;
			IQueryAssociations qasscs;
			IntPtr lpqasscs;
			IntPtr pszOut;
			uint cchOut = 300;

			// AssocCreateFP is resolved lazily. A value of -1 means it has not been looked up yet,
			// and IntPtr.Zero means it is unavailable, so the lookup runs at most once.
			if(AssocCreateFP == new IntPtr(-1))
			{
				AssocCreateFP = Win32.LoadProc("shlwapi.dll", "AssocCreate");
			}

			if(AssocCreateFP == IntPtr.Zero)
				return null;

			lpqasscs = IntPtr.Zero;
			
			Win32.AssocCreate(Win32.CLSID_QueryAssociations, ref Win32.IID_IQueryAssociations, ref lpqasscs);

			if(lpqasscs != IntPtr.Zero)
			{
				qasscs = Marshal.GetObjectForIUnknown(lpqasscs) as IQueryAssociations;
				Marshal.Release(lpqasscs);

				if(qasscs != null)
				{
					qasscs.Init(0, extension, IntPtr.Zero, IntPtr.Zero);
					// The output buffer holds 300 UTF-16 characters, matching cchOut, so it is 600
					// bytes.
					pszOut = Marshal.AllocHGlobal(300 * 2);

					if(qasscs.GetString(0, ASSOCSTR.FRIENDLYDOCNAME, IntPtr.Zero, pszOut, ref cchOut) == 0)
					{
						typeName = Marshal.PtrToStringUni(pszOut);
					}

					Marshal.FreeHGlobal(pszOut);
					Helper.ReleaseComObject(qasscs);
				}
			}

			return typeName;
		}

		/// <summary>
		/// Checks the ShellNew values in a fixed order: NullFile, FileName, Command, then Data. The
		/// first value found decides the item type and the method returns. Every path frees
		/// pszContentW before leaving.
		/// </summary>
		unsafe void ProbeShellNewKey(IntPtr key)
		{
			string pszContent;
			IntPtr	pszContentW = Marshal.AllocHGlobal(1000);
			int		dwContentSize = 1000;
			int		Type = 0;
			ShellNewItem  sni;

			//
			// check for NullFile
			//
			if (Win32.RegQueryValueEx(key, "NullFile", Win32.NULL, ref Type, pszContentW, ref dwContentSize) == 0) 
			{
				// A NullFile value of any other type ends the probe without trying the later value
				// names.
				if (Type != Win32.REG_SZ)
				{
					Marshal.FreeHGlobal(pszContentW);
					return;
				}

				sni = new ShellNewItem();
				sni.extension = currExtension;
				sni.type = ShellNewType.NullFile;
				if((sni.extensionDesc = GetFriendlyTypeName(currExtension)) == null)
					sni.extensionDesc = currExtensionDesc;
				shellNewItems.Add(sni);
				Marshal.FreeHGlobal(pszContentW);
				return;
			}

			//
			// check for Template ("FileName" is the value name by which templates are
			// wired up)
			//
			dwContentSize = 1000;
			if (Win32.RegQueryValueEx(key, "FileName", Win32.NULL, ref Type, pszContentW, ref dwContentSize) == 0) 
			{	
				pszContent = Marshal.PtrToStringAuto(pszContentW);

				// A drive letter in the second character marks an absolute path, which is used
				// only if the file exists. Any other name is treated as a bare file name and
				// resolved below.
				if (pszContent[1] == ':')
				{
					// we need to make sure the file exists
					if (!FileExists(pszContent))
					{
						Marshal.FreeHGlobal(pszContentW);
						return;
					}

					// if we're here, it means the file exists
					sni = new ShellNewItem();
					sni.templatePath = pszContent;						
				}
				else
				{
					IntPtr	winDir = Marshal.AllocHGlobal(1000);

					//
					// we look in 2 places for the template
					//
					// - windows\shellnew\filename
					// - templates folder\filename
					//
					Win32.GetWindowsDirectory(winDir,260);
					// The lookup tries the Windows directory's ShellNew folder first and then the
					// user templates folder. templatePath keeps the first location where the file
					// is found.
					Win32.lstrcat(winDir, "\\ShellNew\\");
					Win32.lstrcat(winDir, pszContentW);

					if (!FileExists(winDir))
					{
						Win32.lstrcpy(winDir, templateDir);
						Win32.lstrcat(winDir, pszContentW);

						if (!FileExists(winDir))
						{		
							Marshal.FreeHGlobal(winDir);
							Marshal.FreeHGlobal(pszContentW);
							return;
						}
					}

					// if we're here, it means the file exists
					sni = new ShellNewItem();
					sni.templatePath = Marshal.PtrToStringAuto(winDir);
					Marshal.FreeHGlobal(winDir);
				}

				sni.type = ShellNewType.Template;
				sni.extension = currExtension;
				if((sni.extensionDesc = GetFriendlyTypeName(currExtension)) == null)
					sni.extensionDesc = currExtensionDesc;
				shellNewItems.Add(sni);
				Marshal.FreeHGlobal(pszContentW);
				return;
			}

			//
			// check for 'command'
			//
			dwContentSize = 1000;
			if (Win32.RegQueryValueEx(key, "Command", Win32.NULL, ref Type, pszContentW, ref dwContentSize) == 0) 
			{
				// Shortcut files are never offered as a command-based New item.
				if(currExtension == ".lnk") // we don't allow this
				{
					Marshal.FreeHGlobal(pszContentW);
					return;
				}
				
				sni = new ShellNewItem();
				sni.type = ShellNewType.Command;
				sni.extension = currExtension;
				if((sni.extensionDesc = GetFriendlyTypeName(currExtension)) == null)
					sni.extensionDesc = currExtensionDesc;
				//
				// the executable is the text before the first space; the
				// parameters after it must contain "%1"
				//
				string pszContentExpanded = Marshal.PtrToStringAuto(pszContentW);
				string surfExe, surfParams;
				// The command is split at the first space. "%SystemRoot%\app.exe /new %1" gives
				// the exe "%SystemRoot%\app.exe" and the parameters " /new %1", and the leading
				// space is kept. Without "%1" in the parameters the entry is dropped.
				int index = pszContentExpanded.IndexOf(' ');
				if(index == -1)
				{
					surfExe = pszContentExpanded;
					surfParams = string.Empty;
				}
				else
				{
					surfParams = pszContentExpanded.Substring(index);
					surfExe = pszContentExpanded.Substring(0, index);
				}

				if(surfParams.IndexOf("%1") == -1) 
				{
					Marshal.FreeHGlobal(pszContentW);
					return;
				}

				dwContentSize = 1000;
				// Environment variables in the exe path are expanded before the existence check,
				// so the check sees the real path.
				Win32.ExpandEnvironmentStrings(surfExe, pszContentW, dwContentSize);

				// make sure the exe file specified exists
				if (!FileExists(pszContentW))
				{
					Marshal.FreeHGlobal(pszContentW);
					return;
				}

				sni.exePath = Marshal.PtrToStringAuto(pszContentW);

				dwContentSize = 1000;
				Win32.ExpandEnvironmentStrings(surfParams, pszContentW, dwContentSize);
				sni.exeParams = Marshal.PtrToStringAuto(pszContentW);

				// if we've gotten this far, everything checks out
				shellNewItems.Add(sni);

				Marshal.FreeHGlobal(pszContentW);
				return;
			}

			//
			// check for 'data' type. At this point we can't verify if the
			// "Data" value is actually valid. This is because we're delaying 
			// decoding it until we're ready to create the file. 
			//
			dwContentSize = 1000;
			// Only the presence and size of Data are queried, with no buffer. The value is read
			// later through regKeyNameShellNew when the file is created.
			if (Win32.RegQueryValueEx(key, "Data", Win32.NULL, ref Type, Win32.NULL, ref dwContentSize) == 0) 
			{
				sni = new ShellNewItem();
				sni.extension = currExtension;
				sni.type = ShellNewType.Data;
				if((sni.extensionDesc = GetFriendlyTypeName(currExtension)) == null)
					sni.extensionDesc = currExtensionDesc;
				sni.regKeyNameShellNew = currExtensionShellNewKeyPath;
				shellNewItems.Add(sni);
			}

			Marshal.FreeHGlobal(pszContentW);
		}

		/// <summary>
		/// FindFirstFile also matches directories, so this reports true for folders as well, which
		/// CreateUniqueFolderName relies on.
		/// </summary>
		bool FileExists(string file)
		{
			// we find the handle of the specified file
			WIN32_FIND_DATA w_file_data = new WIN32_FIND_DATA();
			IntPtr hfile = Win32.FindFirstFile(file, ref w_file_data);

			if (hfile == Win32.INVALID_HANDLE_VALUE)
				return false;

			Win32.FindClose(hfile);
			return true;
		}

		/// <summary>
		/// Same check as the string overload, for a native string already held in unmanaged memory.
		/// </summary>
		bool FileExists(IntPtr file)
		{
			// we find the handle of the specified file
			WIN32_FIND_DATA w_file_data = new WIN32_FIND_DATA();
			IntPtr hfile = Win32.FindFirstFile(file, ref w_file_data);

			if (hfile == Win32.INVALID_HANDLE_VALUE)
				return false;

			Win32.FindClose(hfile);
			return true;
		}		

		/// <summary>
		/// A trailing backslash is stripped so the path never gets a doubled separator. For
		/// "C:\Docs\", "New Text" and ".txt" the first candidate is "C:\Docs\New Text.txt".
		/// </summary>
		string CreateUniqueFileName(string path, string baseName, string extension)
		{
			// first we try to create a file without (n) -- e.g. "Bitmap Image.bmp"
			if(path.EndsWith("\\"))
				path = path.Substring(0, path.Length - 1);
			string tmp = path + "\\" + baseName + extension;
			if (FileExists(tmp))
			{
				const int N_RETRIES = 50;
				// if the above didn't work, we're going to have to do the "while loop"
				// thing. We need to start at int i = 1 because of the way Windows
				// does the naming -- i.e. for the New Bitmap Image: 
				//
				// New Bitmap Image.bmp
				// New Bitmap Image (2).bmp
				// New Bitmap Image (3).bmp..
				for (int i = 1; i <= N_RETRIES; i++)
				{
					// first we create the new string
					tmp = path + "\\" + baseName + " (" + (i+1) + ")" + extension;

					// then we check if it works
					if (!FileExists(tmp))
					{
						return tmp;
					}				
				}

				return string.Empty;
			}

			return tmp;
		}

		string CreateUniqueFolderName(string path, string baseName)
		{
			// first we try to create a file without (n) -- e.g. "New Folder"
			string tmp = Path.Combine(path, baseName);
			if (FileExists(tmp))
			{
				const int N_RETRIES = 50;

				// if the above didn't work, we're going to have to do the "while loop"
				// thing. We need to start at int i = 1 because of the way Windows
				// does the naming -- i.e. for the New Folder: 
				//
				// New Folder
				// New Folder (2)
				// New Folder (3)..
				for (int i = 1; i <= N_RETRIES; i++)
				{
					// first we create the new string
					tmp = Path.Combine(path, baseName + " (" + (i+1).ToString() + ")");

					// then we check if it works
					if (!FileExists(tmp))
					{
						return tmp;
					}				
				}

				return string.Empty;
			}

			return tmp;
		}

		/// <summary>
		/// Gets a bitmap for an absolute PIDL through IShellItemImageFactory at the current
		/// thumbnail size, falling back to IExtractImage when the factory is unavailable. Any
		/// exception is swallowed and yields whatever handle has been set, possibly zero.
		/// </summary>
		unsafe IntPtr GetThumbnailVista(IntPtr lpifq)
		{
			IntPtr	hBmp = IntPtr.Zero;
			IShellItemImageFactory psiif = null;

			try
			{
				IntPtr	psiifPtr = IntPtr.Zero;

				Win32.SHCreateItemFromIDList(lpifq, ref Win32.IID_IShellItemImageFactory, ref psiifPtr);

				if(psiifPtr != IntPtr.Zero)
				{
					psiif = Marshal.GetObjectForIUnknown(psiifPtr) as IShellItemImageFactory;
					Marshal.Release(psiifPtr);
				}

				if(psiif == null)
					return GetThumbnail(lpifq);

				SIZE size = new SIZE(thumbCX, thumbCY);
				psiif.GetImage(size, 0x00000008, ref hBmp);
				Helper.ReleaseComObject(psiif);
				psiif = null;
			}
			catch{}

			return hBmp;
		}

		IntPtr GetThumbnail(IntPtr lpifq)
		{
			IntPtr	hBmp = IntPtr.Zero;
			IntPtr	lpiItemLast = IntPtr.Zero;
			// Helper.ExtractFolder splits the absolute PIDL into its parent folder and the last
			// item, which is what GetUIObjectOf below expects.
			IShellFolder lpsfParent = Helper.ExtractFolder(ref lpiItemLast, lpifq);

			if(lpsfParent != null)
			{
				hBmp = GetThumbnail(lpsfParent, lpiItemLast);
				Helper.ReleaseComObject(lpsfParent);
				lpsfParent = null;
			}

			return hBmp;
		}

		unsafe IntPtr GetThumbnail(IShellFolder lpsf, IntPtr lpi)
		{
			IExtractImage lpxi = null;
			IntPtr	lpxiPtr = IntPtr.Zero;
   
			// If the folder provides no extractor, zero is returned. The interface pointer is
			// wrapped and then released once.
			lpsf.GetUIObjectOf(hWnd, 1, &lpi,
				ref Win32.IID_IExtractImage, Win32.NULL, &lpxiPtr);

			if(lpxiPtr == IntPtr.Zero)
				return IntPtr.Zero;

			lpxi = Marshal.GetObjectForIUnknown(lpxiPtr) as IExtractImage;

			Marshal.Release(lpxiPtr);

			if(lpxi == null)
				return Win32.NULL;

			IntPtr	hBmp = Win32.NULL;
			IntPtr	pszPathName = Marshal.AllocHGlobal(1000);
			SIZE	size = new SIZE(thumbCX, thumbCY);
			int		dwDepth = 72;
			int		dwFlags = 0;
			
			int		res;

			res = lpxi.GetLocation(pszPathName, 260,
				ref dwFlags, ref size, 0x00000018, ref dwDepth);

			// Extraction runs when GetLocation succeeds or reports E_PENDING. Any other result
			// returns a zero handle.
			if(res == Win32.NOERROR || res == Win32.E_PENDING)
			{
				lpxi.Extract(ref hBmp);
			}

			Marshal.FreeHGlobal(pszPathName);
			if(lpxi != null)
				Helper.ReleaseComObject(lpxi);
			lpxi = null;

			return hBmp;
		}

		/// <summary>
		/// Adds one shell item to the list. The method takes ownership of lpi: it frees lpi on each
		/// filtered-out path, and otherwise stores it in the item's LVITEMDATA.
		/// </summary>
		unsafe void AddItemThumbView(IntPtr lpi)
		{
			LVITEMEX		lvi;
			ItemAttributes	attrib;
			IntPtr			pszName;
			byte*			nameBuffer = stackalloc byte[1000];

			pszName = (IntPtr)nameBuffer;

			lvi = new LVITEMEX();

			attrib = ItemAttributes.Stream | ItemAttributes.Folder |
				ItemAttributes.FileSys | ItemAttributes.FilesysAncestor |
				ItemAttributes.Link | ItemAttributes.Share | ItemAttributes.Ghosted;

			// The attribute mask is both input and output. Only the flags requested here are
			// tested below, and they are stored in ulAttribs.
			currentlpsf.GetAttributesOf(1, (IntPtr)(&lpi), ref attrib);

			// file/folder filtering
			if(IsFolder(attrib))
			{
        		// Folders are shown only when m_sf is set. Any non-folder is dropped whenever
        		// dofiltering is set.
        		if (m_sf == false)
				{
					lpMalloc.Free(lpi);
					return;
				}
			}
			else if(dofiltering)
			{
				lpMalloc.Free(lpi);
				return;
			}
			
			// system filtering
			if(m_ssf == false && (attrib & ItemAttributes.FileSys) == 0 &&
				(attrib & ItemAttributes.FilesysAncestor) == 0)
			{
				lpMalloc.Free(lpi);
				return;
			}

			// Get the pointer to the data
			LVITEMDATA* lvidata = (LVITEMDATA*)LVITEMDATA.Create(lpi);
			lvidata->ulAttribs = (int)attrib;	// Save on a speed later

			Helper.GetName(currentlpsf, lpi, DisplayNameFlags.InFolder,  pszName, lpMalloc);
			lvi.pszText = pszName;
			lvi.cchTextMax = 260;
			lvi.mask = Win32.LVIF_TEXT | Win32.LVIF_IMAGE | Win32.LVIF_PARAM;
			lvi.iItem = GetItemCount();
			lvi.iSubItem = 0;
			lvi.iImage = -1;//Call back
			lvi.lParam = (IntPtr)lvidata;
			
			// currentItemFirstChar is set to the upper-cased first character of the display name
			// before GroupFromItem is called for the group id.
			if(isGroupViewEnabled)
			{
				lvi.mask |= Win32.LVIF_GROUPID;
				currentItemFirstChar = Marshal.PtrToStringAuto(lvi.pszText)[0];
				currentItemFirstChar = Char.ToUpper(currentItemFirstChar);
				lvi.iGroupId = GroupFromItem(lpi);
			}

			lvi.mask |= Win32.LVIF_STATE;
			lvi.stateMask = 0;
			lvi.state = 0;

			int	overlayIndex = 0;
			
			// The overlay object decides overlays when present. Otherwise links get the overlay
			// mapped from system index 100 and shares get ID_SHARE_OVERLAY, with link taking
			// priority over share.
			if(overlay != null)
			{
				if(overlay.GetOverlayIndex(lpi, out overlayIndex) == Win32.S_OK)
				{
					overlayIndex = RealOverlayIndexFromSysIndex(overlayIndex);
					lvi.state |= Win32.INDEXTOOVERLAYMASK(overlayIndex);
					lvi.stateMask |= Win32.LVIS_OVERLAYMASK;
				}
			}
			else
			{
				if((attrib & ItemAttributes.Link) != 0)
				{
					overlayIndex = RealOverlayIndexFromSysIndex(100);
					lvi.state |= Win32.INDEXTOOVERLAYMASK(overlayIndex);
					lvi.stateMask |= Win32.LVIS_OVERLAYMASK;
				}
				else if((attrib & ItemAttributes.Share) != 0)
				{
					overlayIndex = RealOverlayIndexFromSysIndex(ID_SHARE_OVERLAY);
					lvi.state |= Win32.INDEXTOOVERLAYMASK(overlayIndex);
					lvi.stateMask |= Win32.LVIS_OVERLAYMASK;
				}
			}

			if((attrib & ItemAttributes.Ghosted) != 0)
			{
				lvi.state |= Win32.LVIS_CUT;
				lvi.stateMask |= Win32.LVIS_CUT;
			}
			// When m_scb is set, every item starts with state image 1.
			if(m_scb)
			{
				lvi.state |= Win32.INDEXTOSTATEIMAGEMASK(1);
				lvi.stateMask |= Win32.LVIS_STATEIMAGEMASK;
			}

			// cnt keeps the index at which the list inserted the item, and that index is what the
			// after-add event receives.
			cnt = InsertItem(ref lvi);
			FireAfterItemAddInt(cnt);
		}

		/// <summary>
		/// Renders hBmp centred on a new thumbCX by thumbCY bitmap filled with the control's
		/// background color. The caller owns the returned bitmap, while hBmp itself is not deleted
		/// here.
		/// </summary>
		unsafe IntPtr ThumbnailFromBitmap (IntPtr hBmp, bool doAlphaBlend)
		{
			IntPtr		hDC = Win32.GetWindowDC(Win32.NULL);
			BITMAPINFO	bi = new BITMAPINFO();
			bool		hasAlpha = false;
			bool		shouldFree = false;
			uint		*bits = null;
            
			bi.bmiHeader.biSize = (uint)Marshal.SizeOf(bi);

			// Called with zero scan lines and no buffer, GetDIBits only fills in the header,
			// giving the size and bit depth used below.
			Win32.GetDIBits(hDC, hBmp, 0, 0, Win32.NULL, ref bi, 0);

			// When SHCreateItemFromIDListFP is zero and the source is 32-bit bitfields, the pixels
			// are read as BI_RGB and every alpha byte is forced to opaque before drawing with
			// SetDIBitsToDevice.
			if(SHCreateItemFromIDListFP == IntPtr.Zero && 
				bi.bmiHeader.biBitCount == 32 && 
				bi.bmiHeader.biCompression == Win32.BI_BITFIELDS)
			{
				shouldFree = true;
				bi.bmiHeader.biCompression = Win32.BI_RGB;
				int numBytes = bi.bmiHeader.biWidth * bi.bmiHeader.biHeight * (bi.bmiHeader.biBitCount / 8);
 				bits = (uint*)Marshal.AllocHGlobal(numBytes);
 				Win32.GetDIBits(hDC, hBmp, 0, (uint)bi.bmiHeader.biHeight, (IntPtr)bits, ref bi, 0);
 				// Dividing the byte count by 4 gives the pixel count at 32 bits per pixel. A 64 by
 				// 64 image is 16384 bytes, or 4096 pixels.
 				numBytes /= 4;
				for(int i = 0; i < numBytes; i++)
				{
					*(bits + i)  |= 0xFF000000;
				}
			}
			else if(doAlphaBlend)
			{
				uint	*pixels = null;
				 				
				if(bi.bmiHeader.biBitCount == 32)
				{
					bi.bmiHeader.biCompression = Win32.BI_RGB;
					int numBytes = bi.bmiHeader.biWidth * bi.bmiHeader.biHeight * (bi.bmiHeader.biBitCount / 8);
 					pixels = (uint*)Marshal.AllocHGlobal(numBytes);
 					Win32.GetDIBits(hDC, hBmp, 0, (uint)bi.bmiHeader.biHeight, (IntPtr)pixels, ref bi, 0);
 					numBytes /= 4;
					// The scan stops at the first pixel with a non-zero alpha byte. Only then is
					// AlphaBlend tried below, because an image whose alpha bytes are all zero
					// would blend as fully transparent.
					for(int i = 0; i < numBytes; i++)
					{
						if((pixels[i] & 0xFF000000) != 0)
						{
							hasAlpha = true;
							break;
						}
					}
					if(pixels != (uint*)0)
						Marshal.FreeHGlobal((IntPtr)pixels);
				}
			}

			IntPtr	hDest = Win32.CreateCompatibleBitmap(hDC, thumbCX, thumbCY);
			IntPtr	hDestDC = Win32.CreateCompatibleDC(hDC);
			IntPtr	hOldDest = Win32.SelectObject(hDestDC, hDest);

			Win32.SetMapMode(hDestDC, Win32.MM_TEXT);

			Helper.FillSolidRect(hDestDC, 0, 0, thumbCX, thumbCY, GetBkColor());

			IntPtr	hMemDC = Win32.CreateCompatibleDC(hDC);
			Win32.SelectObject(hMemDC, hBmp);

			BITMAP	bmp = new BITMAP();

			Win32.GetObject(hBmp, bmp.Size, ref bmp);

			// The source is centred, so a 64-pixel bitmap in a 96-pixel thumbnail starts at 16. A
			// source larger than the thumbnail gets a negative offset and is cropped on both
			// sides.
			int	left = (thumbCX - bmp.bmWidth) / 2;
			int top = (thumbCY - bmp.bmHeight) / 2;

			if(shouldFree)
			{
				Win32.SetDIBitsToDevice(hDestDC, left, top, (uint)bi.bmiHeader.biWidth, (uint)bi.bmiHeader.biHeight, 0, 0, 
					0, (uint)bi.bmiHeader.biHeight, (IntPtr)bits, ref bi, 0);
				Marshal.FreeHGlobal((IntPtr)bits);
			}
			else
			{
				BLENDFUNCTION	bfn = new BLENDFUNCTION();

				bfn.SourceConstantAlpha = 255;
				bfn.AlphaFormat = Win32.AC_SRC_ALPHA;

				// BitBlt is the fallback whenever alpha blending is off, finds no alpha, or
				// AlphaBlend fails.
				bool	bitBltDone = true;
				if(doAlphaBlend)
				{
					if(hasAlpha && (Win32.AlphaBlend(hDestDC, left, top, bmp.bmWidth, bmp.bmHeight, hMemDC, 
						0, 0, bmp.bmWidth, bmp.bmHeight, bfn) != 0))
					{
						bitBltDone = false;
					}
				}
				if(bitBltDone)
				{
					Win32.BitBlt(hDestDC, left, top, bmp.bmWidth, bmp.bmHeight, hMemDC, 0, 0, 13369376);
				}
			}

			// Draw border
			if(IS_COMCTL6 == false || selectedItemHasBorder == false)
			{
				IntPtr	hBorderBrush = Win32.CreateSolidBrush(Win32.GetSysColor(Win32.COLOR_3DFACE));
				RECT	bRect = new RECT(0, 0, thumbCX, thumbCY);

				Win32.FrameRect(hDestDC, ref bRect, hBorderBrush);
				Win32.DeleteObject(hBorderBrush);
			}

			// The original bitmap is selected back into the DC before the DC is deleted, so hDest
			// is free to return and add to an image list.
			Win32.SelectObject(hDestDC, hOldDest);
			Win32.DeleteDC(hDestDC);
			Win32.DeleteDC(hMemDC);
			Win32.ReleaseDC(Win32.NULL, hDC);

			return hDest;
		}

		/// <summary>
		/// Returns an imlThumb index for the item. A supplied bitmap is used first, custom items
		/// get 0, and otherwise the item factory supplies a thumbnail or a type icon.
		/// LoadItemThumbnail handles the case where no factory is available.
		/// </summary>
		unsafe int LoadItemThumbnailVista(int item, bool extractThumbnail, IntPtr hBmp)
		{
			int		thumbnailIndex = -1;
			IntPtr	thumbBit;

			// load thumb
			if(hBmp != IntPtr.Zero)
			{
				// The bitmap passed in is consumed: it is converted, deleted, and its handle is
				// cleared so the later steps extract a fresh one.
				thumbBit = ThumbnailFromBitmap(hBmp, true);
				Win32.DeleteObject(hBmp);
				hBmp = IntPtr.Zero;
				thumbnailIndex = Win32.ImageList_Add(imlThumb, thumbBit, Win32.NULL);
				Win32.DeleteObject(thumbBit);
				if(thumbnailIndex != -1)
				{
					return thumbnailIndex;
				}
			}

			LVITEMDATA	*lvid = (LVITEMDATA*)GetItemData(item);
			if(IS_CUSTOM(lvid))
			{
				return 0;
			}

			// Instead of using the horribly expensive GetThumbnail() call,
			// use IShellItemImageFactory if the system has it. The results
			// are cached and fast! :)
			SIZE	size = new SIZE(thumbCX, thumbCY);
			IShellItemImageFactory	psiif = null;
			// The item's relative PIDL is joined to the current folder. The finally block frees
			// the result on every path, including the early returns.
			IntPtr pidl = Helper.ConcatPidls(currentfolder, lvid->lpi);

			try
			{
				IntPtr	psiifPtr = IntPtr.Zero;

				Win32.SHCreateItemFromIDList(pidl, ref Win32.IID_IShellItemImageFactory, ref psiifPtr);

				if(psiifPtr != IntPtr.Zero)
				{
					psiif = Marshal.GetObjectForIUnknown(psiifPtr) as IShellItemImageFactory;
					Marshal.Release(psiifPtr);
				}

				if(psiif == null)
					return LoadItemThumbnail(item, extractThumbnail, hBmp);

				// A real thumbnail is requested only when extractThumbnail is set. Otherwise the
				// method goes straight to the icon path.
				if(extractThumbnail && hBmp == IntPtr.Zero)
				{
					psiif.GetImage(size, 0x00000008, ref hBmp);
				}
 				
				if(hBmp != IntPtr.Zero)
				{
					thumbBit = ThumbnailFromBitmap(hBmp, true);
					Win32.DeleteObject(hBmp);
					hBmp = IntPtr.Zero;
					thumbnailIndex = Win32.ImageList_Add(imlThumb, thumbBit, Win32.NULL);
					Win32.DeleteObject(thumbBit);
					if(thumbnailIndex != -1)
					{
						return thumbnailIndex;
					}
				}
 				
				// need to do icon thumb
				SHFILEINFO  shfiInfo = new SHFILEINFO();
				Win32.SHGetFileInfo(pidl, 0, ref shfiInfo, SHFILEINFO.Size, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_PIDL);
				// Thumbnails for a system icon index are cached in fileTypeMap, so items of the
				// same type share one image list entry.
				if(fileTypeMap.ContainsKey(shfiInfo.iIcon))
				{
					thumbnailIndex = (int)fileTypeMap[shfiInfo.iIcon];
				}
				else
				{
					psiif.GetImage(size, 0x00000004, ref hBmp);

					// If the factory returns no icon image either, the legacy IExtractImage and
					// system icon path is used instead.
					if(hBmp == Win32.NULL)
					{
						return LoadItemThumbnail(item, extractThumbnail, hBmp);
					}
					thumbBit = this.ThumbnailFromBitmap(hBmp, true);
					Win32.DeleteObject(hBmp);
					thumbnailIndex = Win32.ImageList_Add(imlThumb, thumbBit, Win32.NULL);
					fileTypeMap[shfiInfo.iIcon] = thumbnailIndex;
					Win32.DeleteObject(thumbBit);
				}
			}
			finally
			{
				if(psiif != null)
				{
					Helper.ReleaseComObject(psiif);
					psiif = null;
				}

				Marshal.FreeCoTaskMem(pidl);
			}

			return thumbnailIndex;
		}

		/// <summary>
		/// The legacy path first tries IExtractImage, skipping alpha blending, and then falls back
		/// to the extra-large system icon for the item's type. Both results go into imlThumb, and
		/// the icon case is cached through fileTypeMap.
		/// </summary>
		unsafe int LoadItemThumbnail (int item, bool extractThumbnail, IntPtr hBmp)
		{
			BITMAP	bm;
			int		thumbnailIndex = 0;
			LVITEMDATA	*lvid = (LVITEMDATA*)GetItemData(item);

			if(IS_CUSTOM(lvid))
			{
				return 0;
			}

			if(extractThumbnail && hBmp == IntPtr.Zero)
			{
				hBmp = GetThumbnail(currentlpsf, lvid->lpi);
			}

			if(hBmp != IntPtr.Zero)
			{
				bm = new BITMAP();
				// GetObject returning 0 means the handle did not describe a bitmap, and the method
				// moves on to the icon fallback.
				int numBytes = Win32.GetObject(hBmp, bm.Size, ref bm);
				if(numBytes != 0)
				{
					IntPtr thumbBit;

					thumbBit =  ThumbnailFromBitmap(hBmp, false);
					Win32.DeleteObject(hBmp);
					thumbnailIndex = Win32.ImageList_Add(imlThumb, thumbBit, Win32.NULL);
					Win32.DeleteObject(thumbBit);
					if(thumbnailIndex != -1)
					{
						return thumbnailIndex;
					}
				}
			}

			// need to do icon thumb
			IntPtr pidl = Helper.ConcatPidls(currentfolder, lvid->lpi);
			SHFILEINFO  shfiInfo = new SHFILEINFO();
			Win32.SHGetFileInfo(pidl, 0, ref shfiInfo, SHFILEINFO.Size, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_PIDL);
			Marshal.FreeCoTaskMem(pidl);
			if(fileTypeMap.ContainsKey(shfiInfo.iIcon))
			{
				thumbnailIndex = (int)fileTypeMap[shfiInfo.iIcon];
			}
			else
			{
				IntPtr bigIcon = Win32.ImageList_ExtractIcon(IntPtr.Zero, hImgExtraLargeSys, shfiInfo.iIcon);
				IntPtr thumbBit = ThumbnailFromIcon(bigIcon);
				thumbnailIndex = Win32.ImageList_Add(imlThumb, thumbBit, Win32.NULL);
				fileTypeMap[shfiInfo.iIcon] = thumbnailIndex;
				Win32.DestroyIcon(bigIcon);
				Win32.DeleteObject(thumbBit);
			}
			return thumbnailIndex;
		}

		void LoadImageLists()
		{
			// When m_style is 4 only imlThumb is attached, as the normal image list. Every other
			// style attaches imlSmall and imlLarge.
			if(m_style == 4)
			{
				SetImageList(imlThumb, Win32.LVSIL_NORMAL);
			}
			else
			{
				SetImageList(imlSmall, Win32.LVSIL_SMALL);
				SetImageList(imlLarge, Win32.LVSIL_NORMAL);
			}
		}

		/// <summary>
		/// Draws an icon centred on a thumbnail-sized bitmap with the same background and border
		/// rules as ThumbnailFromBitmap. The caller keeps ownership of the icon and must delete the
		/// returned bitmap.
		/// </summary>
		internal IntPtr ThumbnailFromIcon(IntPtr icon)
		{
			IntPtr hDC = Win32.GetWindowDC(Win32.NULL);
			IntPtr	hDest = IntPtr.Zero;

			hDest = Win32.CreateCompatibleBitmap(hDC, thumbCX, thumbCY);

			IntPtr	hDestDC = Win32.CreateCompatibleDC(hDC);
			IntPtr	hOldDest = Win32.SelectObject(hDestDC, hDest);

			Win32.SetMapMode(hDestDC, Win32.MM_TEXT);

			Helper.FillSolidRect(hDestDC, 0, 0, thumbCX, thumbCY, GetBkColor());

			// Draw border
			if(IS_COMCTL6 == false || selectedItemHasBorder == false)
			{
				IntPtr	hBorderBrush = Win32.CreateSolidBrush(Win32.GetSysColor(Win32.COLOR_3DFACE));
				RECT	bRect = new RECT(0, 0, thumbCX, thumbCY);

				Win32.FrameRect(hDestDC, ref bRect, hBorderBrush);
				Win32.DeleteObject(hBorderBrush);
			}

			int cx = 0, cy = 0;

			// Centering uses the icon size of the extra-large system list, which is where
			// LoadItemThumbnail takes its icons from.
			Win32.ImageList_GetIconSize(hImgExtraLargeSys, ref cx, ref cy);
			int left	= (thumbCX - cx)/2;
			int top		= (thumbCY - cy)/2;

			// Width and height of 0 make DrawIconEx draw the icon at its own size.
			Win32.DrawIconEx(hDestDC, left, top, icon, 0, 0, 
				0, IntPtr.Zero, Win32.DI_NORMAL);

			Win32.SelectObject(hDestDC, hOldDest);
			Win32.DeleteDC(hDestDC);
			Win32.ReleaseDC(Win32.NULL, hDC);

			return hDest;
		}
	}
}
