/*
 * Auto is zero and is the default. Each other member pairs a starting corner with the corner it
 * moves toward, as in TopLeftToBottomLeft.
 */
namespace LogicNP.ShellObjects
{
    public enum AutoPositioningDirections
    {
        
        Auto = 0,
        
        TopLeftToBottomLeft = 1,
        
        TopLeftToTopRight = 2,
        
        TopRightToBottomRight = 3,
        
        TopRightToTopLeft = 4,
        
        BottomLeftToTopLeft = 5,
        
        BottomLeftToBottomRight = 6,
        
        BottomRightToTopRight = 7,
        
        BottomRightToBottomLeft = 8,
    }
}
