/*
 * Solid is zero and is therefore the default fill.
 */
namespace LogicNP.ShellObjects
{
    public enum FillStyles
    {
        
        Solid = 0,
        
        Gradient = 1,
        
        Hatched = 2,
    }
}
