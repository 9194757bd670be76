/*
 * Groups a point, four separate color bytes, a packed 32-bit color and a native handle. Sequential
 * layout means the field order fixes the offsets.
 */
namespace App.Interop
{
    using System;
    
 
 

    
    internal struct DriveInfoBlock
    {
        
        public int X;
        
        public int Y;
        
        public byte Alpha;
        
        public byte Red;
        
        public byte Green;
        
        public byte Blue;
        
        public uint Color;
        
        public IntPtr Handle;
    }
}
