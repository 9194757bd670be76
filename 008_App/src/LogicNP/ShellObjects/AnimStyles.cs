/*
 * SlideAndFade (3) equals Slide | Fade numerically, although the enum has no Flags attribute.
 */
namespace LogicNP.ShellObjects
{
    public enum AnimStyles
    {
        
        None = 0,
        
        Slide = 1,
        
        Fade = 2,
        
        SlideAndFade = 3,
    }
}
