/*
 * StackBased is zero, which makes it the default back-tracking style.
 */
namespace LogicNP.ShellObjects
{
    public enum WizardPageBackTrackingStyle
    {
        
        StackBased = 0,
        
        Sequential = 1,
    }
}
