/*
 * Left is zero, so it is the default alignment.
 */
namespace LogicNP.ShellObjects
{
    public enum HAlignments
    {
        
        Left = 0,
        
        Center = 1,
        
        Right = 2,
    }
}
