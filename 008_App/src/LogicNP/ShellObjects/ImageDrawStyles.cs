/*
 * Stretched is zero, so an unset value draws the image stretched.
 */
namespace LogicNP.ShellObjects
{
    public enum ImageDrawStyles
    {
        
        Stretched = 0,
        
        Tiled = 1,
        
        Aligned = 2,
    }
}
