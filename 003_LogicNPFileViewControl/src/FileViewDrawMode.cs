using System;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies how items in FileView are drawn
    /// </summary>
    public enum FileViewDrawMode
    {
        /// <summary>
        /// Specifies the system default mode in which items are drawn
        /// </summary>
        Normal = 0x0000,
        /// <summary>
        /// Specifies that items are manually drawn. DrawItem EventHandler is raised
        /// </summary>
        OwnerDraw = 0x0020
    }
}
