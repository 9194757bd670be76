/*
 * Top is zero, so it is the default alignment.
 */
namespace LogicNP.ShellObjects
{
    public enum VAlignments
    {
        
        Top = 0,
        
        Center = 1,
        
        Bottom = 2,
    }
}
