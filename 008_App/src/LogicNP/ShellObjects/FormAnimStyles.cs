/*
 * On is zero, so an unset value turns animation on rather than deferring to SystemDefault.
 */
namespace LogicNP.ShellObjects
{
    [System.ComponentModel.Description("Specifies the animation style to be used for form animation when minimizing or maximizing the form")]
    public enum FormAnimStyles
    {
        
        On = 0,
        
        Off = 1,
        
        SystemDefault = 2,
    }
}
