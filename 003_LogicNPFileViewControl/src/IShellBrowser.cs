/*
 * Declares the native browser-host interface that a shell view calls back into, in vtable slot
 * order. Every method returns its result code and leaves most arguments as raw handles or
 * pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    [ComImport]
    [Guid("000214E2-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellBrowser
    {
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);

        /// <summary>
        /// The bool parameters are marshaled as 4-byte Win32 BOOL values, which keeps the slot's
        /// stack layout intact.
        /// </summary>
        [PreserveSig]
        int ContextSensitiveHelp(bool fEnterMode);

        [PreserveSig]
        int InsertMenusSB(IntPtr hmenuShared, IntPtr lpMenuWidths);

        [PreserveSig]
        int SetMenuSB(IntPtr hmenuShared, IntPtr holemenuRes, IntPtr hwndActiveObject);

        [PreserveSig]
        int RemoveMenusSB(IntPtr hmenuShared);

        [PreserveSig]
        int SetStatusTextSB(string pszStatusText);

        [PreserveSig]
        int EnableModelessSB(bool fEnable);

        [PreserveSig]
        int TranslateAcceleratorSB(IntPtr pmsg, short wID);

        /// <summary>
        /// The item identifier list goes in as a raw pointer, so its lifetime stays with the caller
        /// across the call.
        /// </summary>
        [PreserveSig]
        int BrowseObject(IntPtr pidl, uint wFlags);

        [PreserveSig]
        int GetViewStateStream(uint grfMode, ref IntPtr ppStrm);

        [PreserveSig]
        int GetControlWindow(uint id, ref IntPtr phwnd);

        [PreserveSig]
        int SendControlMsg(uint id, uint uMsg, IntPtr wParam, IntPtr lParam, ref int pret);

        [PreserveSig]
        int QueryActiveShellView(IntPtr ppshv);

        [PreserveSig]
        int OnViewWindowActive(IntPtr pshv);

        [PreserveSig]
        int SetToolbarItems(IntPtr lpButtons, int nButtons, uint uFlags);
    }
}
