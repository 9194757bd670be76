/*
 * Uses sequential layout, so fields sit in declared order to match a native structure. IntPtr
 * fields change size between 32- and 64-bit processes, which changes the total size.
 */
namespace ComInterop
{
    using System;
    using System.Runtime.InteropServices;
    
    
    [StructLayoutAttribute(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    internal struct ComboBoxMessage
    {
        
        internal uint Attributes;
        
        internal System.IntPtr Handle;
        
        internal System.IntPtr Parent;
        
        internal int Width;
        
        internal int Height;
        
        internal int X;
        
        internal int Y;
        
        internal int Flags;
        
        internal System.IntPtr Cookie;
    }
}
