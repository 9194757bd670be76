/*
 * Declares a three-method COM interface whose signatures equal the first three of IGridControl;
 * each returns its HRESULT as an int.
 */
namespace Application
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000214E4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IRowHost
    {
        [PreserveSig]
        int Initialize(nint menu, int index, int firstCommand, int lastCommand, uint flags);

        [PreserveSig]
        int Release(nint command);

        [PreserveSig]
        int Paint(nint command, int flags, nint reserved, nint name, int size);
    }
}
