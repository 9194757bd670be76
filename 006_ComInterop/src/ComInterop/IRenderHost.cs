/*
 * Declares a COM interface that the runtime binds to a native object by the GUID below. Calls go
 * through the vtable in declared member order, so that order, not the names, decides which native
 * function each member reaches. Members must not be reordered, inserted or removed. Every member
 * uses PreserveSig, so it returns the raw HRESULT as an int instead of throwing, and callers must
 * check it themselves.
 */
namespace ComInterop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The interface derives from IUnknown. The runtime supplies QueryInterface, AddRef and its own
    /// Release ahead of these slots, so they are not declared here.
    /// </summary>
    [GuidAttribute("000214EE-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImportAttribute()]
    internal interface IRenderHost
    {
        
        /// <summary>
        /// The int result is an HRESULT: zero or positive means success and negative means failure,
        /// so test it with less than zero or pass it to Marshal.ThrowExceptionForHR.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Paint(System.IntPtr handle, int value, System.IntPtr data, uint flags);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Show(System.IntPtr handle);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Hide(System.IntPtr handle);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Resize(System.IntPtr handle, int size);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Focus(System.IntPtr handle);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetOpacity(System.IntPtr handle, int value);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Enable(System.IntPtr handle);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Move(System.IntPtr handle, int value);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Release(System.IntPtr handle);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Activate(System.IntPtr handle);
        
        /// <summary>
        /// order is a 16-bit short, not an int. The declared width must match the native parameter,
        /// or the arguments are misread.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetZOrder(short order);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Minimize(System.IntPtr handle);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetMode(int mode);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Connect(System.IntPtr owner, int index, System.IntPtr data);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetOwner(System.IntPtr owner, int flags);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Translate(System.IntPtr message, uint flags);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int MapPoint(System.IntPtr point, uint flags);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int Refresh(System.IntPtr handle);
    }
}
