namespace LogicNP.ShellObjects
{
    /// <summary>
    /// Specifies the determinates where the user can clicked on the popup window 
    /// </summary>
    public enum ShellPopupAreas
    {
        
        /// <summary>
        /// Indicates that the options button is clicked
        /// </summary>
        OptionsButton,
        
        /// <summary>
        /// Indicates that the close button is clicked
        /// </summary>
        CloseButton,
        
        /// <summary>
        /// Indicates that the link area is clicked
        /// </summary>
        Link,
        
        /// <summary>
        /// Indicates that the text area is clicked
        /// </summary>
        Text,
        
        /// <summary>
        /// Indicates that the logo image area is clicked
        /// </summary>
        LogoImage,
        
        /// <summary>
        /// Indicates that the back image is clicked
        /// </summary>
        BackImage,
        
        /// <summary>
        /// Indicates that the background area is clicked
        /// </summary>
        Background,
        
        /// <summary>
        /// Indicates that the Office 2003 gripper is clicked
        /// </summary>
        Office2003Gripper,
    }
}
