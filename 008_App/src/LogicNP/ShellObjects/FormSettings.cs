/*
 * Flags for what a form saves or adjusts. All (7) is SavePosition | SaveSize |
 * ResizeOnResolutionChange.
 */
namespace LogicNP.ShellObjects
{
    using System;
    
    [System.FlagsAttribute()]
    [System.ComponentModel.EditorAttribute(typeof(App.Interop.MonthsOfTheYearEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum FormSettings
    {
        
        None = 0,
        
        SavePosition = 1,
        
        SaveSize = 2,
        
        ResizeOnResolutionChange = 4,
        
        All = 7,
    }
}
