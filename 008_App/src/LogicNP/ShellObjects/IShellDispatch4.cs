/*
 * A late-bound dispatch interface: calls go through IDispatch using the DispId on each member, so
 * those ids matter, not declaration order.
 */
namespace LogicNP.ShellObjects
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport()]
    [Guid("EFD84B2D-4BCF-4298-BE25-EB542A59FBDA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface IShellDispatch4
    {
        [DispId(0x60050000)]
        void WindowsSecurity();
        
        [DispId(0x60050001)]
        void ToggleDesktop();
    }
}
