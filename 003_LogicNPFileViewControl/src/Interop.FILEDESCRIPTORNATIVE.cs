/*
 * Two marshalling layouts of the shell's file descriptor record that differ only in character set.
 * The A variant has no StructLayout CharSet, so the default Ansi applies and cFileName uses
 * single-byte characters; the W variant declares CharSet.Unicode, so cFileName is UTF-16. Each
 * variant carries flags, attributes, three timestamps and a 64-bit size that is split into two
 * halves.
 */
using System;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
    internal struct FILEDESCRIPTORNATIVEA
    {
        internal uint dwFlags;
        internal Guid clsid;
        internal SIZE size;
        internal POINT point;
        internal uint dwFileAttributes;
        internal FILETIME ftCreationTime;
        internal FILETIME ftLastAccessTime;
        internal FILETIME ftLastWriteTime;
        /// <summary>
        /// The full size is (nFileSizeHigh &lt;&lt; 32) | nFileSizeLow; for example, high 1 and low
        /// 0 give 4,294,967,296 bytes.
        /// </summary>
        internal uint nFileSizeHigh;
        internal uint nFileSizeLow;
        /// <summary>
        /// ByValTStr with SizeConst 260 stores the name inline as a fixed 260-character buffer, not
        /// as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string cFileName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct FILEDESCRIPTORNATIVEW
    {
        internal uint dwFlags;
        internal Guid clsid;
        internal SIZE size;
        internal POINT point;
        internal uint dwFileAttributes;
        internal FILETIME ftCreationTime;
        internal FILETIME ftLastAccessTime;
        internal FILETIME ftLastWriteTime;
        internal uint nFileSizeHigh;
        internal uint nFileSizeLow;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string cFileName;
    }
}
