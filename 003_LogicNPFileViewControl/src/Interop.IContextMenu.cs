/*
 * Declares the three versions of the shell context-menu COM interface, together with a flag set
 * for enumerating a folder's children. IContextMenu adds commands to a menu and runs them.
 * IContextMenu2 adds HandleMenuMsg for messages aimed at owner-drawn submenus, and IContextMenu3
 * adds HandleMenuMsg2, which also returns a result. Each interface redeclares the earlier methods
 * in the same order, because a COM import maps methods to vtable slots by their declaration order.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// The values combine with |; for example, Folders | NonFolders gives 0x60, which requests both
    /// kinds of child.
    /// </summary>
    [Flags]
    internal enum ChildrenType
    {
        None = 0,
        Folders = 0x0020,
        NonFolders = 0x0040,
        Hidden = 0x0080,
        Storage = 0x0800,
        NAVIGATE_ENUM = 0x1000
    } 
    
    [Guid("bcfce0a0-ec17-11d0-8d10-00a0c90f2719"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComImport]
    internal interface IContextMenu3
    {

        /// <summary>
        /// The handler may assign only command ids from idCmdFirst to idCmdLast, and it inserts its
        /// items starting at menu position indexMenu.
        /// </summary>
        [PreserveSig]
        int QueryContextMenu(IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, int uFlags);
        /// <summary>
        /// IContextMenu3 takes the invoke record by ref, while IContextMenu and IContextMenu2 take
        /// a raw IntPtr that the caller must marshal itself.
        /// </summary>
        [PreserveSig]
        int InvokeCommand(ref CMINVOKECOMMANDINFO lpici);
        [PreserveSig]
        int GetCommandString(IntPtr idCmd, int uType, IntPtr pwReserved, IntPtr pszName, int cchMax);
        [PreserveSig]
        int HandleMenuMsg(int uMsg, IntPtr wParam, IntPtr lParam);
        // IContextMenu3
        [PreserveSig]
        int HandleMenuMsg2(int uMsg, IntPtr wParam, IntPtr lParam, ref IntPtr lResult);
    }

    [Guid("000214E4-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComImport]
    internal interface IContextMenu
    {

        [PreserveSig]
        int QueryContextMenu(IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, uint uFlags);
        [PreserveSig]
        int InvokeCommand(IntPtr lpici);
        [PreserveSig]
        int GetCommandString(IntPtr idCmd, int uType, IntPtr pwReserved, IntPtr pszName, int cchMax);
    }

    [Guid("000214F4-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComImport]
    internal interface IContextMenu2
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, uint uFlags);
        [PreserveSig]
        int InvokeCommand(IntPtr lpici);
        [PreserveSig]
        int GetCommandString(IntPtr idCmd, int uType, IntPtr pwReserved, IntPtr pszName, int cchMax);
        [PreserveSig]
        int HandleMenuMsg(int uMsg, IntPtr wParam, IntPtr lParam);
    }
}
