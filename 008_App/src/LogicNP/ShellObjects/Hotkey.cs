/*
 * KeyCodeMask (255) keeps the key code in the low byte, while Shift, Control, Alt and Ext occupy
 * bits 8 to 11.
 */
namespace LogicNP.ShellObjects
{
    [System.ComponentModel.Description("Specifies the border style of FolderView")]
    public enum Hotkey
    {
        
        None = 0,
        
        Shift = 256,
        
        Control = 512,
        
        Alt = 1024,
        
        Ext = 2048,
        
        KeyCodeMask = 255,
    }
}
