/*
 * Pairs a grid cell, given as 16-bit row, column and spans, with two native window handles.
 */
namespace App.Interop
{
    using System;
    
    internal struct WindowRegionInfo
    {
        internal short Row;
        
        internal short Column;
        
        internal short RowSpan;
        
        internal short ColumnSpan;
        
        internal IntPtr Parent;
        
        internal IntPtr Child;
    }
}
