/*
 * Values start at 1, so a zero default names no position.
 */
namespace LogicNP.ShellObjects
{
    public enum TaskDialogExpandedTextPosition
    {
        
        BelowContentText = 1,
        
        BelowFooterText = 2,
    }
}
