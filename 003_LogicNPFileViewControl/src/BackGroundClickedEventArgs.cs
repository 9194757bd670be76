using System;
using System.Windows;
using System.Windows.Controls;


namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies click coordinates in FileView
    /// </summary>
    public class BackgroundClickedEventArgs : EventArgs
    {
        private int x;
        /// <summary>
        /// The coordinates are stored as given; nothing here says which element they are relative
        /// to.
        /// </summary>
        private int y;

        public BackgroundClickedEventArgs(int X, int Y)
        {
            x = X;
            y = Y;
        }

        /// <summary>
        /// Specifies x coordinate
        /// </summary>
        public int X
        {
            get { return x; }
        }

        /// <summary>
        /// Specifies y coordinate
        /// </summary>
        public int Y
        {
            get { return y; }
        }
    }
}
