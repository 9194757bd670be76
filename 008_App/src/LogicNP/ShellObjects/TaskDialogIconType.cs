/*
 * None is zero and Custom is 1, while the stock icons take negative values from -1 to -4.
 */
namespace LogicNP.ShellObjects
{
    public enum TaskDialogIconType
    {
        
        Custom = 1,
        
        None = 0,
        
        Warning = -1,
        
        Error = -2,
        
        Information = -3,
        
        Shield = -4,
    }
}
