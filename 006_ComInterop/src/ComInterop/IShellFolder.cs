/*
 * Imports a ten-method COM interface by GUID. Item ID lists and bind contexts pass as raw
 * pointers, EnumObjects hands back an IEnumIdList enumerator, and GetAttributesOf reads and writes
 * an ItemAttributes value by reference. All members keep PreserveSig, so each returns an HRESULT
 * that callers must check. Outputs arrive through out or ref parameters, or through raw pointers
 * that need unsafe code. Member order defines the vtable slots and must match the native layout.
 */
namespace ComInterop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [GuidAttribute("000214E6-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImportAttribute()]
    internal interface IShellFolder
    {
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int ParseDisplayName(System.IntPtr owner, [InAttribute()] System.IntPtr bindContext, System.IntPtr displayName, [InAttribute()] System.IntPtr eaten, System.IntPtr idList, [InAttribute()] System.IntPtr attributes);

        /// <summary>
        /// The runtime wraps the returned interface pointer as an IEnumIdList. When the HRESULT is
        /// a failure the out value may be null, so check the result before using the enumerator.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int EnumObjects(System.IntPtr owner, [InAttribute()] ItemOptions options, [OutAttribute()] [MarshalAs(UnmanagedType.Interface)] out IEnumIdList enumerator);

        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        unsafe int BindToObject(System.IntPtr idList, [InAttribute()] System.IntPtr bindContext, [InAttribute()] ref Guid riid, System.IntPtr* result);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int BindToStorage(System.IntPtr idList, System.IntPtr bindContext, [InAttribute()] ref Guid riid, out IntPtr result);

        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int CompareIDs([InAttribute()] int cookie, System.IntPtr first, IntPtr second);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int CreateViewObject(System.IntPtr owner, [InAttribute()] ref System.Guid riid, ref System.IntPtr result);
        
        /// <summary>
        /// The caller's ItemAttributes value is sent to native code and then overwritten with
        /// whatever the native side writes back.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int GetAttributesOf([InAttribute()] uint count, System.IntPtr idList, [InAttribute()] [OutAttribute()] ref LogicNP.ShComboBoxControl.ItemAttributes attributes);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        unsafe int GetUIObjectOf(System.IntPtr owner, [InAttribute()] uint count, System.IntPtr* idLists, [InAttribute()] ref Guid riid, [InAttribute()] [OutAttribute()] System.IntPtr reserved, System.IntPtr* result);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int GetDisplayNameOf(System.IntPtr idList, [InAttribute()] int flags, System.IntPtr name);
        
        /// <summary>
        /// name is marshaled as a null-terminated UTF-16 string that exists only for the duration
        /// of the call.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetNameOf(System.IntPtr owner, System.IntPtr idList, [InAttribute()] [MarshalAs(UnmanagedType.LPWStr)] string name, [InAttribute()] int flags, System.IntPtr newIdList);
    }
}
