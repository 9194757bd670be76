/*
 * Font style flags in which each style has its own bit, so Bold | Italic is 3 and Regular (0)
 * means no style bit is set.
 */
namespace LogicNP.ShellObjects
{
    using System;
    
    [System.FlagsAttribute()]
    [System.ComponentModel.EditorAttribute(typeof(App.Interop.MonthsOfTheYearEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum FontStyles
    {
        
        Regular = 0,
        
        Bold = 1,
        
        Italic = 2,
        
        Underline = 4,
        
        StrikeOut = 8,
    }
}
