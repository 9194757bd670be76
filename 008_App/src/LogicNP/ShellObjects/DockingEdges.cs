/*
 * Each edge uses the same single-bit value as in DragDockingEdges, and no member is zero.
 */
namespace LogicNP.ShellObjects
{
    [System.ComponentModel.Description("Specifies ShellAppBar Docking Edge")]
    public enum DockingEdges
    {
        
        UnDocked = 1,
        
        Left = 2,
        
        Right = 4,
        
        Top = 8,
        
        Bottom = 16,
    }
}
