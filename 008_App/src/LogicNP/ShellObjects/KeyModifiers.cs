/*
 * Modifier keys as flags; for example, Control | Shift is 6.
 */
namespace LogicNP.ShellObjects
{
    using System;
    
    [Flags()]
    public enum KeyModifiers
    {
        
        None = 0,
        
        Alt = 1,
        
        Control = 2,
        
        Shift = 4,
        
        Win = 8,
    }
}
