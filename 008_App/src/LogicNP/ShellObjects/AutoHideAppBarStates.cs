/*
 * Two states of an auto-hidden app bar; the zero default is Visible.
 */
namespace LogicNP.ShellObjects
{
    [System.ComponentModel.Description("Specifies whether the ShellAppBar is hidden or visible when in AutoHide mode")]
    public enum AutoHideAppBarStates
    {
        
        Visible = 0,
        
        Hidden = 1,
    }
}
