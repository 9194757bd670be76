/*
 * Default is zero. The other members, numbered 1 to 9, name the edge, corner or center that a
 * slide starts from.
 */
namespace LogicNP.ShellObjects
{
    public enum SlideStyles
    {
        
        Default = 0,
        
        FromTop = 1,
        
        FromLeft = 2,
        
        FromRight = 3,
        
        FromBottom = 4,
        
        FromTopLeft = 5,
        
        FromTopRight = 6,
        
        FromBottomLeft = 7,
        
        FromBottomRight = 8,
        
        FromCenter = 9,
    }
}
