using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace App.Interop {
[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("148BD524-A2AB-11CE-B11F-00AA00530503")]
internal interface IItemStore {
    void GetItemInfo(out ushort index, [MarshalAs(UnmanagedType.Interface)] out TriggerInfo trigger);
    void SetItemMode([In] ushort index);
    void GetItemMode(out ushort value);
    void BindItem([In] ushort index, [MarshalAs(UnmanagedType.Interface)] out TriggerInfo trigger);
    void ResolveItem([In] ushort index, out IntPtr item);
    void CompareItems([In] [MarshalAs(UnmanagedType.Struct)] ref WordBlock first, [In] [MarshalAs(UnmanagedType.Struct)] ref WordBlock second, ref ushort value, out IntPtr result);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int QueryItemState([In] [Out] [MarshalAs(UnmanagedType.Struct)] ref WordBlock state);
    void SetItemPair([In] ushort first, [In] ushort second);
    void GetItemPair(out ushort first, out ushort second);
    void Refresh();
    void Reset();
    void SetRange([In] uint start, [In] uint end);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int FetchStats([In] [Out] [MarshalAs(UnmanagedType.Struct)] ref WordBlock stats);
    void GetErrorCode([MarshalAs(UnmanagedType.Error)] out int errorCode);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int GetFlags(out uint flags);
    void SetTitle([In] [MarshalAs(UnmanagedType.LPWStr)] string title);
    void GetTitle(out IntPtr title);
    void SetName([In] [MarshalAs(UnmanagedType.LPWStr)] string name);
    void GetName(out IntPtr name);
    void SetBuffer([In] ushort size, [In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 0)] byte[] buffer);
    void GetBuffer(out ushort size, out IntPtr buffer);
    void SetSlot([In] ushort slot);
    void GetSlot(out ushort slot);
    void SetIndex([In] ushort position);
    void GetIndex(out ushort position);
    void SetLimit([In] uint count);
    void GetLimit(out uint count);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int Connect([In] [MarshalAs(UnmanagedType.LPWStr)] string session, [In] [MarshalAs(UnmanagedType.LPWStr)] string arguments);
    [MethodImpl(MethodImplOptions.PreserveSig)][PreserveSig]
    int ReadSession(out IntPtr session);
    void SetPath([In] [MarshalAs(UnmanagedType.LPWStr)] string path);
    void GetPath(out IntPtr path);
    void SetOwner([In] [MarshalAs(UnmanagedType.LPWStr)] string owner);
    void GetOwner(out IntPtr owner);
    void SetLabel([In] [MarshalAs(UnmanagedType.LPWStr)] string label);
    void GetLabel(out IntPtr label);
    void SetTimeout([In] uint timeout);
    void GetTimeout(out uint timeout);
    void SetRetryCount([In] uint count);
    void GetRetryCount(out uint count);
    void SetCapacity([In] uint capacity);
    void GetCapacity(out uint capacity);
}
}
