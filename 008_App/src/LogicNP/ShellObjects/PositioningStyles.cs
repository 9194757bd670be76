namespace LogicNP.ShellObjects
{
    
    
    /// <summary>
    /// Specifies positioning styles
    /// </summary>
    public enum PositioningStyles
    {
        
        /// <summary>
        /// Popup window will be positioned automatically
        /// </summary>
        Auto,
        
        /// <summary>
        /// Popup window will be positioned at <see cref="ShellPopupWindow.CustomPosition" />
        /// </summary>
        Custom,
    }
}
