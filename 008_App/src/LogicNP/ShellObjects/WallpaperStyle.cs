/*
 * Centered is zero and is therefore the default style.
 */
namespace LogicNP.ShellObjects
{
    public enum WallpaperStyle
    {
        
        Centered = 0,
        
        Tiled = 1,
        
        Stretched = 2,
    }
}
