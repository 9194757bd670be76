/*
 * True is zero here, so a default-initialized value reads as True, not False.
 */
namespace LogicNP.ShellObjects
{
    public enum AutoBoolean
    {
        
        True = 0,
        
        False = 1,
        
        Auto = 2,
    }
}
