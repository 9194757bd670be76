using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace App.Interop {
[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000109-0000-0000-C000-000000000046")]
internal interface IStreamPersistence {
    void GetClassId(out Guid pClassID);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int IsDirty();
    void Load([In][MarshalAs(UnmanagedType.Interface)] IComStream pStm);
    void Save([In][MarshalAs(UnmanagedType.Interface)] IComStream pStm, [In][MarshalAs(UnmanagedType.Bool)] bool fClearDirty);
    [return: MarshalAs(UnmanagedType.I8)]
    long GetSizeMax();
}
}
