namespace LogicNP.ShellObjects
{
    using Microsoft.Win32;
    
    /// <summary>
    /// Specifies the registry root key
    /// </summary>
    public enum RootKey
    {
        
        /// <summary>
        /// Corresponds <see cref="Registry.ClassesRoot" />
        /// </summary>
        ClassesRoot,
        
        /// <summary>
        /// Corresponds <see cref="Registry.CurrentUser" />
        /// </summary>
        CurrentUser,
        
        /// <summary>
        /// Corresponds <see cref="Registry.LocalMachine" />
        /// </summary>
        LocalMachine,
    }
}
