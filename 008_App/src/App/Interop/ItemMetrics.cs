/*
 * Fields are laid out sequentially, as C# structs are by default, so their order fixes the memory
 * layout. Flags and Kind together fill one 32-bit slot.
 */
namespace App.Interop
{
    
    
    internal struct ItemMetrics
    {
        
        internal int Left;
        
        internal int Top;
        
        internal int Right;
        
        internal short Flags;
        
        internal short Kind;
        
        internal int Width;
        
        internal int Height;
        
        internal int Offset;
        
        internal int Count;
        
        internal int Capacity;
        
        internal int Stride;
        
        internal int Reserved;
    }
}
