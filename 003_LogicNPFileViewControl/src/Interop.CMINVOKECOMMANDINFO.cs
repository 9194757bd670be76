/*
 * Mirrors the command-invocation record passed by reference to IContextMenu3.InvokeCommand; cbSize
 * carries the record's byte size, as the Win32 API expects.
 */
using System;

namespace LogicNP.FileViewControl
{
    internal struct CMINVOKECOMMANDINFO
    {
        internal int cbSize;
        internal InvokeCommandMask fMask;
        internal IntPtr hwnd;
        internal IntPtr lpVerb;
        internal IntPtr lpParameters;
        internal IntPtr lpDirectory;
        internal int nShow;
        internal int dwHotKey;
        internal IntPtr hIcon;
    }
}
