namespace LogicNP.ShellObjects
{
    
    
    /// <summary>
    /// Provides methods to paint the Wizard pages
    /// </summary>
    public interface IWizardPainter
    {
        
        /// <summary>
        /// Paints page header.  This is invoked if page style is set to Inner or Finish.
        /// </summary>
        void PaintPageHeader(WizardPaintEventArgs e);
        
        /// <summary>
        /// Paints page sidebar.
        /// </summary>
        void PaintPageSideBar(WizardPaintEventArgs e);
        
        /// <summary>
        /// Paints the button container.
        /// </summary>
        void PaintButtonContainer(WizardPaintEventArgs e);
        
        /// <summary>
        /// Paints the page.
        /// </summary>
        void PaintPage(WizardPaintEventArgs e);
        
        /// <summary>
        /// Paints the button.
        /// </summary>
        void PaintButton(WizardPaintButtonEventArgs e);
    }
}
