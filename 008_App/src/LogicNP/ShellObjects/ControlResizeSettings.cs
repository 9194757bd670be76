/*
 * Flags that choose what a resize adjusts. Each setting is one bit, and All (63) is the sum 1 + 2
 * + 4 + 8 + 16 + 32 of all six.
 */
namespace LogicNP.ShellObjects
{
    using System;
    
    [System.ComponentModel.EditorAttribute(typeof(App.Interop.MonthsOfTheYearEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [System.FlagsAttribute()]
    public enum ControlResizeSettings
    {
        
        None = 0,
        
        Left = 1,
        
        Width = 2,
        
        Top = 4,
        
        Height = 8,
        
        Font = 16,
        
        Children = 32,
        
        All = 63,
    }
}
