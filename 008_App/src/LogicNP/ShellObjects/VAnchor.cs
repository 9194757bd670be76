/*
 * Top anchoring is zero and is the default; Stretch (3) is a value of its own.
 */
namespace LogicNP.ShellObjects
{
    public enum VAnchor
    {
        
        VAnchorTop = 0,
        
        VAnchorCenter = 1,
        
        VAnchorBottom = 2,
        
        VAnchorStretch = 3,
    }
}
