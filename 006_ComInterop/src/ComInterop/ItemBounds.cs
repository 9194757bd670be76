/*
 * Five sequential ints (20 bytes) in declared order to match a native structure; reordering the
 * fields breaks interop.
 */
namespace ComInterop
{
    using System.Runtime.InteropServices;
    
    
    [StructLayoutAttribute(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    internal struct ItemBounds
    {
        
        internal int Left;
        
        internal int Top;
        
        internal int Right;
        
        internal int Bottom;
        
        internal int Mode;
    }
}
