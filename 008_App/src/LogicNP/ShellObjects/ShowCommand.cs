/*
 * Values are sparse (1, 3 and 7), so casting any other integer yields a value with no named
 * member.
 */
namespace LogicNP.ShellObjects
{
    /// <summary>
    /// Specifies the state of menu item
    /// </summary>
    [System.ComponentModel.Description("Specifies the state of menu item")]
    public enum ShowCommand
    {
        
        ShowNormal = 1,
        
        ShowMaximized = 3,
        
        ShowMinimized = 7,
    }
}
