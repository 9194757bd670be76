/*
 * Members cover the consecutive range 267008 to 267016, but they are declared out of that order,
 * so declaration order is not numeric order.
 */
namespace LogicNP.ShellObjects
{
    public enum TaskStatus
    {
        
        Ready = 267008,
        
        Running = 267009,
        
        NotScheduled = 267013,
        
        NeverRun = 267011,
        
        Disabled = 267010,
        
        NoMoreRuns = 267012,
        
        Terminated = 267014,
        
        NoTriggers = 267015,
        
        NoTriggerTime = 267016,
    }
}
