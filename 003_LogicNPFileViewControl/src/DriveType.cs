using System.Windows;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies various possible drive types
    /// </summary>
    public enum DriveType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// The path is not at the root level of the drive
        /// </summary>
        NotRootDirectory,
        /// <summary>
        /// Removable media
        /// </summary>
        Removable,
        /// <summary>
        /// Fixed or hard drive
        /// </summary>
        Fixed,
        /// <summary>
        /// Network drives
        /// </summary>
        Remote,
        /// <summary>
        /// CDROM drives
        /// </summary>
        CDROM,
        /// <summary>
        /// RAMDisk drives
        /// </summary>
        RAMDisk
    }
}
