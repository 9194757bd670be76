/*
 * Vertical is zero and is therefore the default direction.
 */
namespace LogicNP.ShellObjects
{
    public enum GradientModes
    {
        
        Vertical = 0,
        
        Horizontal = 1,
    }
}
