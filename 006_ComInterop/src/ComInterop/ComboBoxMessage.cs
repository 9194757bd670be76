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
        
        internal uint Mask;
        
        internal System.IntPtr Item;
        
        internal System.IntPtr Text;
        
        internal int TextMax;
        
        internal int Image;
        
        internal int SelectedImage;
        
        internal int Overlay;
        
        internal int Indent;
        
        internal System.IntPtr Param;
    }
}
