/*
 * Welcome is zero, so an unset page type reads as Welcome.
 */
namespace LogicNP.ShellObjects
{
    public enum WizardPageType
    {
        
        Welcome = 0,
        
        Inner = 1,
        
        Finish = 2,
    }
}
