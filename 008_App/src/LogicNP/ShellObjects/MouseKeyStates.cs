/*
 * Flags for pressed buttons and keys. No member is zero, so an empty state has no name, and
 * LeftButton | ControlKey is 9.
 */
namespace LogicNP.ShellObjects
{
    using System;
    
    [Flags()]
    public enum MouseKeyStates
    {
        
        LeftButton = 1,
        
        RightButton = 2,
        
        ShiftKey = 4,
        
        ControlKey = 8,
        
        MiddleButton = 16,
        
        XButton1 = 32,
        
        XButton2 = 64,
    }
}
