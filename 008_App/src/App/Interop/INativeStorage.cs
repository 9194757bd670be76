namespace App.Interop
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INativeStorage
    {
        [PreserveSig]
        int Initialize(nint source, int count, nint target, uint flags);

        [PreserveSig]
        int Next(ref nint item);

        [PreserveSig]
        int Skip(nint handle);

        [PreserveSig]
        int Reset(nint name, int count);

        [PreserveSig]
        int Clone(nint name);

        [PreserveSig]
        int Insert(nint item, int count);

        [PreserveSig]
        int Remove(nint item);

        [PreserveSig]
        int Rename(nint target, int count);

        [PreserveSig]
        int Lock(nint target);

        [PreserveSig]
        int ReadShort(ref short value);

        [PreserveSig]
        int WriteShort(short value);

        [PreserveSig]
        int ReadInt(ref int value);

        [PreserveSig]
        int WriteInt(int value);

        [PreserveSig]
        int ReadBlock(nint buffer, int count, ref int read);

        [PreserveSig]
        int WriteBlock(nint buffer, int count);

        [PreserveSig]
        int SetSize(nint handle, uint size);

        [PreserveSig]
        int Stat(nint handle, uint flags);

        [PreserveSig]
        int Commit(nint source);
    }
}
