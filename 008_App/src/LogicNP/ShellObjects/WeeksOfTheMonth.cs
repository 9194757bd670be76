/*
 * Stored as a 16-bit short. Weeks count from 1, so zero names no week.
 */
namespace LogicNP.ShellObjects
{
    public enum WeeksOfTheMonth : short
    {
        
        FirstWeek = 1,
        
        SecondWeek = 2,
        
        ThirdWeek = 3,
        
        FourthWeek = 4,
        
        LastWeek = 5,
    }
}
