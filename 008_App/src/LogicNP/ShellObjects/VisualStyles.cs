namespace LogicNP.ShellObjects
{
    
    
    /// <summary>
    /// Specifies the visual styles of shell popup window
    /// </summary>
    public enum VisualStyles
    {
        
        /// <summary>
        /// MSN replacement visual style
        /// </summary>
        MSN,
        
        /// <summary>
        /// Office 2003 replacement visual style
        /// </summary>
        Office2003,
    }
}
