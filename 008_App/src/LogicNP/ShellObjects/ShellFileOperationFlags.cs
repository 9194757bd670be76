/*
 * Flags for a shell file operation, combined with OR; for example, AllowUndo | NoConfirmation is
 * 80. Members are listed out of numeric order, and the bits 1, 2, 32 and 8192 have no member.
 */
namespace LogicNP.ShellObjects
{
    using System;
    
    [Flags()]
    public enum ShellFileOperationFlags
    {
        
        None = 0,
        
        AllowUndo = 64,
        
        FilesOnly = 128,
        
        NoConfirmation = 16,
        
        NoMakeDirConfirmation = 512,
        
        NoCopySecurityAttributes = 2048,
        
        NoErrorUI = 1024,
        
        NoRecursion = 4096,
        
        RenameOnCollision = 8,
        
        NoProgressDialog = 4,
        
        SimpleProgressDialog = 256,
        
        DeleteConfirmation = 16384,
    }
}
