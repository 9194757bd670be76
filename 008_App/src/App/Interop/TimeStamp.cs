/*
 * Holds a time as whole seconds plus a 16-bit milliseconds part.
 */
namespace App.Interop
{
    internal struct TimeStamp
    {
        public uint Seconds;
        
        public ushort Milliseconds;
    }
}
