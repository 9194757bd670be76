/*
 * Resolves, enumerates and edits items and columns through a wide COM interface. Every member has
 * PreserveSig, so failures arrive as returned HRESULTs and never as exceptions.
 */
namespace Application
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("93F2F68C-1D1B-11d3-A30E-00C04F79ABD1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IViewCallbacks
    {
        [PreserveSig]
        int Compose(nint owner, [In] nint item, nint context, [In] nint source, nint target, [In] nint data);

        /// <summary>
        /// The out interface pointer comes back wrapped as a managed ItemHost object.
        /// </summary>
        [PreserveSig]
        int Lookup(nint owner, [In] ItemFlags flags, [Out, MarshalAs(UnmanagedType.Interface)] out ItemHost host);

        /// <summary>
        /// riid is passed by reference, so the native side receives a pointer to the GUID.
        /// </summary>
        [PreserveSig]
        unsafe int Resolve(nint item, [In] nint context, [In] ref Guid riid, nint* result);

        [PreserveSig]
        int Locate(nint item, nint context, [In] ref Guid riid, out nint result);

        [PreserveSig]
        int Convert([In] int value, nint first, nint second);

        [PreserveSig]
        int Query(nint owner, [In] ref Guid riid, ref nint result);

        /// <summary>
        /// attributes is copied in and back out, so the native side can both read and update the
        /// caller's value.
        /// </summary>
        [PreserveSig]
        int Fetch([In] uint count, nint item, [In, Out] ref LogicNP.FileViewControl.ItemAttributes attributes);

        [PreserveSig]
        unsafe int Enumerate(nint owner, [In] uint count, nint* items, [In] ref Guid riid, [In, Out] nint reserved, nint* result);

        [PreserveSig]
        int Remove(nint item, [In] int flags, nint name);

        /// <summary>
        /// name is marshaled as a null-terminated UTF-16 string for the duration of the call.
        /// </summary>
        [PreserveSig]
        int Replace(nint owner, nint item, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [In] int flags, nint result);

        [PreserveSig]
        int Identify(ref Guid guid);

        [PreserveSig]
        int Disconnect(nint handle);

        [PreserveSig]
        unsafe int Map(uint column, uint* flags, uint* state);

        [PreserveSig]
        unsafe int Measure(uint column, int* state);

        [PreserveSig]
        int Insert(nint item, nint column, nint value);

        [PreserveSig]
        int Update(nint item, uint column, nint details);

        [PreserveSig]
        int Delete(uint column, nint value);
    }
}
