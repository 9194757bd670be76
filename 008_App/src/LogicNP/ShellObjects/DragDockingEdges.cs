/*
 * Flags for the edges allowed in drag-docking. All (31) is the OR of UnDocked and the four edges,
 * and None (0) allows no edge.
 */
namespace LogicNP.ShellObjects
{
    using System;
    
    [Flags()]
    [System.ComponentModel.Description("Specifies ShellAppBar Drag-Docking Edge")]
    public enum DragDockingEdges
    {
        
        None = 0,
        
        UnDocked = 1,
        
        Left = 2,
        
        Right = 4,
        
        Top = 8,
        
        Bottom = 16,
        
        All = 31,
    }
}
