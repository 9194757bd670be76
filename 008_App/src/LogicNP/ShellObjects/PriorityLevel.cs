/*
 * Numeric order does not follow priority order: Idle (64) is larger than Normal (32).
 */
namespace LogicNP.ShellObjects
{
    public enum PriorityLevel
    {
        
        High = 128,
        
        Idle = 64,
        
        Normal = 32,
        
        RealTime = 256,
    }
}
