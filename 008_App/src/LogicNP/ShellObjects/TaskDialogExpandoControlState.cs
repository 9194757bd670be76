/*
 * Values start at 1, so zero is neither Expanded nor Collapsed.
 */
namespace LogicNP.ShellObjects
{
    public enum TaskDialogExpandoControlState
    {
        
        Expanded = 1,
        
        Collapsed = 2,
    }
}
