/*
 * Values start at 5, so zero and 1 through 4 match no member.
 */
namespace LogicNP.ShellObjects
{
    public enum EventType
    {
        
        OnIdle = 5,
        
        OnSystemStart = 6,
        
        OnLogon = 7,
    }
}
