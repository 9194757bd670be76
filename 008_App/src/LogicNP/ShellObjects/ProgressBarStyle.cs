/*
 * Values start at 1, so a zero default matches no member.
 */
namespace LogicNP.ShellObjects
{
    public enum ProgressBarStyle
    {
        
        None = 1,
        
        Normal = 2,
        
        Marquee = 3,
    }
}
