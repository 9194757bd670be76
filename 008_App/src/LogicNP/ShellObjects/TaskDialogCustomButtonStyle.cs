/*
 * Values start at 1, so zero matches no style.
 */
namespace LogicNP.ShellObjects
{
    public enum TaskDialogCustomButtonStyle
    {
        
        Normal = 1,
        
        CommandLinkWithoutIcon = 2,
        
        CommandLinkWithIcon = 3,
    }
}
