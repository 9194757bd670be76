/*
 * Declares the event-handler signatures used across the library. Each takes the sender and a
 * dedicated event-arguments type and returns void, and each is tied to its event only through that
 * arguments type. Because every delegate returns void, any result a handler reports can only
 * travel back through its arguments object.
 */
namespace LogicNP.ShellObjects
{
    public delegate void ContextMenuEventHandler(object sender, ContextMenuEventArgs e);
    
    public delegate void ContextMenuItemEventHandler(object sender, ContextMenuItemEventArgs e);
    
    public delegate void ControlResizeEventHandler(object sender, ControlResizeEventArgs e);
    
    public delegate void MouseHookEventHandler(object sender, MouseHookEventArgs e);
    
    public delegate void NewInstanceEventHandler(object sender, NewInstanceEventArgs e);
    
    public delegate void ShellPopupCancelEventHandler(object sender, ShellPopupCancelEventArgs e);
    
    public delegate void ShellPopupContextMenuEventHandler(object sender, ShellPopupContextMenuEventArgs e);
    
    public delegate void ShellPopupContextMenuItemEventHandler(object sender, ShellPopupContextMenuItemEventArgs e);
    
    public delegate void ShellPopupEventHandler(object sender, ShellPopupEventArgs e);
    
    public delegate void ShellPopupMouseEventHandler(object sender, ShellPopupMouseEventArgs e);
    
    /// <summary>
    /// Each task dialog handler has its own arguments type, so one method can serve two of these
    /// events only if its parameter accepts a base type common to both arguments types.
    /// </summary>
    public delegate void TaskDialogButtonClickEventHandler(object sender, TaskDialogButtonClickEventArgs e);
    
    public delegate void TaskDialogCheckboxCheckEventHandler(object sender, TaskDialogCheckboxCheckEventArgs e);
    
    public delegate void TaskDialogExpandoControlClickEventHandler(object sender, TaskDialogExpandoControlClickEventArgs e);
    
    public delegate void TaskDialogHyperLinkClickEventHandler(object sender, TaskDialogHyperLinkClickEventArgs e);
    
    public delegate void TaskDialogRadioButtonClickEventHandler(object sender, TaskDialogRadioButtonClickEventArgs e);
    
    public delegate void TaskDialogTimerTickEventHandler(object sender, TaskDialogTimerTickEventArgs e);
    
    public delegate void WizardPageCancelEventHandler(object sender, WizardPageCancelEventArgs e);
}
