/*
 * Locates the taskbar's button toolbar by walking four levels of child windows down from the
 * desktop. It then reads each button out of the toolbar's owning process: a buffer is allocated
 * inside that process, the toolbar writes the button and its text into it, and ReadProcessMemory
 * copies them back. The toolbar handle and the COM object opened at construction are shared by
 * every later call, and Dispose releases the COM object. Add, remove and activate go through that
 * COM object, while RefreshTabs hides and then reshows windows with pauses in between.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using LogicNP.ShellObjects;

namespace App.Interop
{
	[Description("Organize, re-order, delete or add tabs in the Windows TaskBar.")]
	[Designer("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
	public class ShellTaskBarManager : System.ComponentModel.Component
	{
		#region Internal Properties

		/// <summary>
		/// Standard Win32 toolbar message ids and the free type for VirtualFreeEx.
		/// </summary>
		private const uint TB_GETBUTTON = 1047;
		private const uint TB_BUTTONCOUNT = 1048;
		private const uint MEM_RELEASE = 0x8000;
		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;

		private IContainer components;
		private System.ComponentModel.License licenseContext;
		/// <summary>
		/// The same COM object as inew, seen through IResourceLock; ReleaseTaskBar releases each
		/// reference separately.
		/// </summary>
		private IResourceLock taskbarList;
		private TaskBarListClass inew;
		/// <summary>
		/// Found once at construction; it stays zero in design mode or when the lookup fails, and
		/// then GetTabCount and GetTab throw.
		/// </summary>
		private IntPtr handle;

		#endregion

		#region Constructors and Destructors

		public ShellTaskBarManager()
		{
			InitializeTaskBar();
			InitializeComponent();
		}

		public ShellTaskBarManager(IContainer container)
		{
			// Registering with the container means the container's disposal also disposes this
			// component.
			container.Add(this);
			InitializeTaskBar();
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
 
				if(licenseContext != null)
				{
					licenseContext.Dispose();
					licenseContext = null;
				}

				ReleaseTaskBar();
			}

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{	
		}

		#endregion

		#region Shellink Methods

		private void InitializeTaskBar()
		{
			// The zero-handle check keeps a repeated call from creating and opening a second COM
			// object.
			if( !DesignMode )
				if( handle == IntPtr.Zero )
				{
					handle = FindTaskBarToolbar();
					
					inew = new TaskBarListClass();
					taskbarList = inew as IResourceLock;
					taskbarList.Open();
				}
		}

		private void ReleaseTaskBar()
		{
			// The fields are cleared even if a release throws, so a second Dispose finds nulls and
			// does nothing.
			try 
			{
				if(taskbarList != null)
					Marshal.ReleaseComObject(taskbarList);
				
				if(inew != null) 
				{
					int count = Marshal.ReleaseComObject(inew);
				}
			}
			finally
			{
				taskbarList = null;
				inew = null;
			}
		}
		
		private IntPtr FindTaskBarToolbar()
		{
			IntPtr result = IntPtr.Zero;

			try 
			{
				// Each FindWindowEx looks among the previous window's children for a class name
				// read from the string table; any exception yields zero.
				IntPtr hDesktopListView = NativeMethods.GetDesktopWindow();

				IntPtr result1 = NativeMethods.FindWindowEx(hDesktopListView, IntPtr.Zero, StringTable.ReadString(1625), null);
				IntPtr result2 = NativeMethods.FindWindowEx(result1, IntPtr.Zero, StringTable.ReadString(2434), null);
				IntPtr result3 = NativeMethods.FindWindowEx(result2, IntPtr.Zero, StringTable.ReadString(2461), null);
				result = NativeMethods.FindWindowEx(result3, IntPtr.Zero, StringTable.ReadString(2490), null);
			}
			catch
			{
				result = IntPtr.Zero;
			}
			
			return result;
		}

		internal int GetTabCount()
		{
			int count = NativeMethods.SendMessage(handle, TB_BUTTONCOUNT, IntPtr.Zero, IntPtr.Zero);

			// A zero handle means the toolbar was never found.
			if( handle == IntPtr.Zero )
				throw new InvalidProgramException(StringTable.ReadString(2521));

			return count;
		}

		public ShellTaskBarTab[] GetTabs()
		{	
			// The trial check runs before any toolbar access, and GetActiveTab and AddAllTabs also
			// go through it because they call GetTabs.
			TrialLicenseProvider.CheckTrial(typeof(ShellTaskBarManager), 0xa);

			ArrayList returnArray = new ArrayList();
			
			int count = GetTabCount();
			
			for( int n = 0; n < count; n++ ) 
			{
				ShellTaskBarTab item = GetTab(n);
				
				// Buttons that fail to read or have no window handle are dropped, so array
				// positions need not match toolbar indexes.
				if( item != null )
					if( item.WindowHandle != IntPtr.Zero ) 
						returnArray.Add( item );
			}

			return (ShellTaskBarTab[]) returnArray.ToArray( typeof( ShellTaskBarTab ));
		}

		public ShellTaskBarTab GetActiveTab()
		{	
			// Returns null when the foreground window has no listed button.
			IntPtr hWnd = NativeMethods.GetForegroundWindow();
			
			foreach( ShellTaskBarTab item in GetTabs() )
				if( item.WindowHandle == hWnd )
					return item;
			
			return null;
		}
		
		private unsafe ShellTaskBarTab GetTab( int index )
		{
			if( handle == IntPtr.Zero )
				throw new InvalidProgramException(StringTable.ReadString(2521));

			DriveInfoBlock tbButton = new DriveInfoBlock();
			// The same buffer is reused, first for the text and then for the 4-byte handle.
			byte[] ptrByteArray = new byte[4096];
			uint pdwProcessId = 0;
			
			uint dwThreadId = NativeMethods.GetWindowThreadProcessId(handle, out pdwProcessId);
			IntPtr hProcess = NativeMethods.OpenProcess(2035711, 0, pdwProcessId);
			
			if( hProcess == IntPtr.Zero ) 
				return null;
			
			// One 4096-byte page is committed in the owning process as the target of each message,
			// because a pointer into this process means nothing there.
			IntPtr lpBaseAddress = NativeMethods.VirtualAllocEx(hProcess, IntPtr.Zero, new UIntPtr(4096u), 0x1000, 0x04);
			
			if( lpBaseAddress == IntPtr.Zero ) 
			{
				NativeMethods.CloseHandle(hProcess);
				return null;
			}
			
			try
			{
				IntPtr pTbButton = new IntPtr( &tbButton );
					
				// The toolbar writes the structure for this index into the remote page; a zero
				// result means there is no such button.
				int b = NativeMethods.SendMessage(handle, TB_GETBUTTON, (IntPtr) index, lpBaseAddress );
				if( b == 0 ) 
					return null;

				int bytesRead = 0;
				
				if( NativeMethods.ReadProcessMemory(hProcess, lpBaseAddress, pTbButton, new UIntPtr((uint) sizeof(DriveInfoBlock)), (IntPtr) (&bytesRead)) == false ) 
					return null;
				
				string text = null;

				IntPtr userlParam = IntPtr.Zero;
				
				fixed( byte* localTextBufferPt = ptrByteArray )
				{
					// Y is sent as the button id, and the text is written over the same remote
					// page; the result is its character count, or -1 on failure.
					int textPtr = NativeMethods.SendMessage(handle, NativeMethods.CharSizeOffset, (IntPtr) tbButton.Y, lpBaseAddress);
					
					if( textPtr == -1 ) 
						return null;
					
					if( NativeMethods.ReadProcessMemory(hProcess, lpBaseAddress, (IntPtr) localTextBufferPt, new UIntPtr(4096u), (IntPtr) (&bytesRead)) == false ) 
						return null;
					
					text = Marshal.PtrToStringAuto( (IntPtr) localTextBufferPt, textPtr);
					
					// Text equal to string-table entry 2606 is reported as empty.
					if( text == StringTable.ReadString(2606) )
						text = string.Empty;
				}
				
				fixed( byte* localDataBufferPt = ptrByteArray )
				{
					// Color holds an address in the owning process, and the first 4 bytes there
					// are taken as the window handle.
					IntPtr extraDataPtr = new IntPtr( (long) tbButton.Color );
					
					if( NativeMethods.ReadProcessMemory(hProcess, extraDataPtr, (IntPtr) localDataBufferPt, new UIntPtr(4u), (IntPtr) (&bytesRead)) == false ) 
						return null;

					if( bytesRead != 4 ) 
						return null;

					int windowHandle = BitConverter.ToInt32( ptrByteArray, 0 );
					
					if( windowHandle == -1 ) 
						return null;
					
					userlParam = new IntPtr(windowHandle);
				}

				return new ShellTaskBarTab(text, userlParam);
			}
			finally
			{
				// This runs after every return that follows the allocation, including the null
				// ones, so the remote page and the process handle are always freed.
				NativeMethods.VirtualFreeEx(hProcess, lpBaseAddress, UIntPtr.Zero, MEM_RELEASE );
				
				bool removeResult = NativeMethods.CloseHandle(hProcess);
			}
		}
		
		public void AddTab( ShellTaskBarTab shellTaskBarTab )
		{
			// Only the window handle is passed; the tab's text plays no part.
			taskbarList.Attach( shellTaskBarTab.WindowHandle );
		}
		
		public void AddTab( IntPtr hWnd )
		{	
			taskbarList.Attach( hWnd );
		}
		
		public void RemoveTab( IntPtr hWnd )
		{
			taskbarList.Detach( hWnd );
		}

		public void SetActiveTab( ShellTaskBarTab shellTaskBarTab )
		{
			taskbarList.Acquire( shellTaskBarTab.WindowHandle );
		}

		public void SetActiveTab( IntPtr hWnd )
		{
			taskbarList.Acquire( hWnd );
		}
		
		public void AddAllTabs()
		{
			// Runs the trial check and a full read of the toolbar, then passes each listed handle
			// to AddTab.
			ShellTaskBarTab[] shellTaskBarTabs = GetTabs();
			
			foreach( ShellTaskBarTab shellTaskBarTab  in shellTaskBarTabs )
				AddTab( shellTaskBarTab );
		}

		public void RefreshTabs( IntPtr[] hWnds )
		{
			// All windows are hidden, then after 500 ms all are shown, followed by another 500 ms
			// wait, so the caller blocks about one second whatever the array length.
			foreach( IntPtr hWnd in hWnds )
				NativeMethods.ShowWindow(hWnd, SW_HIDE);

			Thread.Sleep(0x1f4);
			
			foreach( IntPtr hWnd in hWnds )
				NativeMethods.ShowWindow(hWnd, SW_SHOW);
			
			Thread.Sleep(0x1f4);
		}

		public void RefreshTabs( ShellTaskBarTab[] shellTaskBarTabs )
		{
			// This is the same sequence as the handle overload, applied to each tab's
			// WindowHandle.
			foreach( ShellTaskBarTab shellTaskBarTab in shellTaskBarTabs )
				NativeMethods.ShowWindow(shellTaskBarTab.WindowHandle, SW_HIDE);
			
			Thread.Sleep(0x1f4);
			
			foreach( ShellTaskBarTab shellTaskBarTab in shellTaskBarTabs )
				NativeMethods.ShowWindow(shellTaskBarTab.WindowHandle, SW_SHOW);
			
			Thread.Sleep(0x1f4);
		}
		#endregion
	}
}
