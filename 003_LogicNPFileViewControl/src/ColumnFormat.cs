using System.ComponentModel;



namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Internal twin of ColumnTextJustificationStyles; both list Left, Right, Center in the same
    /// order, so casting between them depends on that order.
    /// </summary>
    internal enum ColumnFormat : int
    {
        Left,
        Right,
        Center
    }

    /// <summary>
    /// Specifies how the column text is justified
    /// </summary>
    [Description("Specifies how the column text is justified")]
    public enum ColumnTextJustificationStyles
    {
        /// <summary>
        /// Text is justified to the left
        /// </summary>
        Left,
        /// <summary>
        /// Text is justified to the right
        /// </summary>
        Right,
        /// <summary>
        /// Text is justified to the center
        /// </summary>
        Center
    }

}
