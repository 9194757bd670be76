namespace LogicNP.ShellObjects
{
    using System;
    
    
    /// <summary>
    /// Specifies the page navigation type
    /// </summary>
    [Flags()]
    public enum WizardNavigationType
    {
        
        /// <summary>
        /// Indicates that the page is not being navigated.  This is the default value.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Indicates that the user navigated back through mouse.
        /// </summary>
        NavigateBackUI = 1,
        
        /// <summary>
        /// Indicates that the code navigated back.
        /// </summary>
        NavigateBackCode = 2,
        
        /// <summary>
        /// Indicates that navigated back.
        /// </summary>
        NavigateBack = (NavigateBackUI | NavigateBackCode),
        
        /// <summary>
        /// Indicates that the user navigated forward through mouse.
        /// </summary>
        NavigateNextUI = 4,
        
        /// <summary>
        /// Indicates that the code navigated forward.
        /// </summary>
        NavigateNextCode = 8,
        
        /// <summary>
        /// Indicates that navigated forward.
        /// </summary>
        NavigateNext = (NavigateNextUI | NavigateNextCode),
        
        /// <summary>
        /// Indicates that some other method navigated to this page.
        /// </summary>
        Other = 16,
    }
}
