namespace LogicNP.ShellObjects
{
    /// <summary>
    /// Specifies the border style of the popup window
    /// </summary>
    public enum BorderStyles
    {
        
        /// <summary>
        /// Solid border style
        /// </summary>
        Solid,
        
        /// <summary>
        /// Specifies <see cref="System.Drawing.Drawing2D.DashStyle.Dash" />
        /// </summary>
        Dashed,
        
        /// <summary>
        /// Specifies <see cref="System.Drawing.Drawing2D.DashStyle.Dot" />
        /// </summary>
        Dotted,
        
        /// <summary>
        /// Specifies <see cref="System.Drawing.Drawing2D.DashStyle.DashDot" />
        /// </summary>
        DashDotted,
        
        /// <summary>
        /// Specifies <see cref="System.Drawing.Drawing2D.DashStyle.DashDotDot" />
        /// </summary>
        DashDotDotted,
        
        /// <summary>
        /// Specifies <see cref="System.Windows.Forms.Border3DStyle.SunkenOuter" />
        /// </summary>
        Sunken,
        
        /// <summary>
        /// Specifies <see cref="System.Windows.Forms.Border3DStyle.RaisedInner" />
        /// </summary>
        Raised,
        
        /// <summary>
        /// Specifies <see cref="System.Windows.Forms.Border3DStyle.RaisedOuter" />
        /// </summary>
        RaisedSoft,
        
        /// <summary>
        /// Specifies <see cref="System.Windows.Forms.Border3DStyle.Raised" />
        /// </summary>
        RaisedHeavy,
        
        /// <summary>
        /// Specifies <see cref="System.Windows.Forms.Border3DStyle.SunkenInner" />
        /// </summary>
        SunkenSoft,
        
        /// <summary>
        /// Specifies <see cref="System.Windows.Forms.Border3DStyle.Etched" />
        /// </summary>
        Etched,
        
        /// <summary>
        /// No border
        /// </summary>
        None,
    }
}
