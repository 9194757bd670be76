/*
 * Left anchoring is zero and is the default. Stretch (3) is a separate value, not a combination of
 * other members.
 */
namespace LogicNP.ShellObjects
{
    public enum HAnchor
    {
        
        HAnchorLeft = 0,
        
        HAnchorCenter = 1,
        
        HAnchorRight = 2,
        
        HAnchorStretch = 3,
    }
}
