/*
 * Horizontal is zero and is the default; the values run consecutively from 0 to 5.
 */
namespace LogicNP.ShellObjects
{
    public enum HatchStyles
    {
        
        Horizontal = 0,
        
        Vertical = 1,
        
        ForwardDiagonal = 2,
        
        Diagonal = 3,
        
        Cross = 4,
        
        DiagonalCross = 5,
    }
}
