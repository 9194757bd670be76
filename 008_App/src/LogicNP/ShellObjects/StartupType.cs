/*
 * Each member pairs LocalMachine or CurrentUser with Run or RunOnce; LocalMachineRun (0) is the
 * default.
 */
namespace LogicNP.ShellObjects
{
    public enum StartupType
    {
        
        LocalMachineRun = 0,
        
        CurrentUserRun = 1,
        
        LocalMachineRunOnce = 2,
        
        CurrentUserRunOnce = 3,
    }
}
