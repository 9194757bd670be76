/*
 * Declares native interop types: two COM interfaces that are bound by GUID and derive only from
 * IUnknown, a three-value enum, and a struct of eight short fields. Every interface method returns
 * its HRESULT as a plain int, so callers must check each result rather than catch exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.ComponentModel.Design;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace Application
{
    #region NativeMethods

    /// <summary>
    /// The runtime maps each method to a vtable slot in declaration order, after the three IUnknown
    /// slots. Adding, removing or reordering methods would call the wrong native entry.
    /// </summary>
    [ComImport]
    [Guid("0000000b-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INativeStorage
    {
        /// <summary>
        /// Names and output pointers are raw IntPtr values, so the caller does all marshaling. A
        /// negative return signals failure.
        /// </summary>
        [PreserveSig]
        int CreateStream(IntPtr name, uint mode, uint reserved1, uint reserved2, IntPtr stream);

        [PreserveSig]
        int OpenStream(IntPtr name, IntPtr reserved1, uint mode, uint reserved2, IntPtr stream);

        [PreserveSig]
        int CreateStorage(IntPtr name, uint mode, uint reserved1, uint reserved2, IntPtr storage);

        [PreserveSig]
        int OpenStorage(IntPtr name, IntPtr priority, uint mode, IntPtr exclude, uint reserved, IntPtr storage);

        [PreserveSig]
        int CopyTo(uint excludeCount, IntPtr excludeIds, IntPtr exclude, IntPtr destination);

        [PreserveSig]
        int MoveElementTo(IntPtr name, IntPtr destination, IntPtr newName, uint flags);

        [PreserveSig]
        int Commit(uint commitFlags);

        [PreserveSig]
        int Revert();

        [PreserveSig]
        int EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, IntPtr enumerator);

        [PreserveSig]
        int DestroyElement(IntPtr name);

        [PreserveSig]
        int RenameElement(IntPtr oldName, IntPtr newName);

        [PreserveSig]
        int SetElementTimes(IntPtr name, IntPtr creationTime, IntPtr accessTime, IntPtr modificationTime);

        [PreserveSig]
        int SetClass(IntPtr classId);

        [PreserveSig]
        int SetStateBits(uint stateBits, uint mask);

        [PreserveSig]
        int Stat(IntPtr statData, uint statFlag);
    }

    [ComImport]
    [Guid("000214EC-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INativeEnumerator
    {
        /// <summary>
        /// Unlike the IntPtr outputs above, this result comes back as a marshaled out struct.
        /// </summary>
        [PreserveSig]
        int Next(IntPtr item, int column, out ContextEntry entry);

        [PreserveSig]
        int Skip(int column);
    }

    internal enum NativeEnumKind
    {
        FirstState = 0,
        SecondState = 1,
        ThirdState = 2,
    }

    /// <summary>
    /// With the default sequential layout, the eight fields take 16 contiguous bytes, starting with
    /// Value1.
    /// </summary>
    internal struct ShortValueBlock
    {
        internal short Value1;
        internal short Value2;
        internal short Value3;
        internal short Value4;
        internal short Value5;
        internal short Value6;
        internal short Value7;
        internal short Value8;
    }

    #endregion
}
