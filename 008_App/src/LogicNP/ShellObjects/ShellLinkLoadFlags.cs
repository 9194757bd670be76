/*
 * Flags combined with OR; for example, NoUserInterface | NoSearch is 17. The bits 2 and 4 have no
 * member.
 */
namespace LogicNP.ShellObjects
{
    using System;
    
    [Flags()]
    public enum ShellLinkLoadFlags
    {
        
        None = 0,
        
        NoUserInterface = 1,
        
        NoUpdate = 8,
        
        NoSearch = 16,
        
        NoTracking = 32,
        
        NoLinkInfo = 64,
    }
}
