using System;
using System.Windows;
using System.Windows.Controls;


namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Provides additional information used for the BeforeColumnAdd event of FileView
    /// </summary>
    public class ColumnAddEventArgs : EventArgs
    {
        string header;
        int property;
        /// <summary>
        /// Holds every header caption joined with tab characters, as returned by
        /// TabSeparatedHeaderCaptions.
        /// </summary>
        string tabSeparatedHeaders;

        public ColumnAddEventArgs(string Header, int Property, string TabSeparatedHeaders)
        {
            this.header = Header;
            this.property = Property;
            this.tabSeparatedHeaders = TabSeparatedHeaders;
        }

        /// <summary>
        /// Gets or sets the caption name for the added column
        /// </summary>
        public string Header
        {
            get { return this.header; }
            set { this.header = value; }
        }

        /// <summary>
        /// Wrapper function around the FileView shell property index returned by Windows
        /// </summary>
        /// <param name="Index">Specifies which property to get e.g., 0 - Name, 1 - Size etc.,</param>
        /// <returns>Returns the shell property's property key</returns>
        public string GetShellPropertyKey(FileViewShellProperties Index)
        {
            string shellPropertyKey;
            // The enum value is cast to int, so the enum order must match the index order
            // PropertyKeyFromIndex expects.
            shellPropertyKey = FileView.PropertyKeyFromIndex((int)Index);
            return shellPropertyKey;
        }

        /// <summary>
        /// Wrapper function around the FileView shell property index returned by Windows
        /// </summary>
        /// <param name="Index">Specifies which property to get e.g., 0 - Name, 1 - Size etc.,</param>
        /// <returns>Returns the shell property's display name</returns>
        public string GetShellPropertyDisplayName(FileViewShellProperties Index)
        {
            string shellPropertyName;
            shellPropertyName = FileView.PropertyNameFromIndex((int)Index);
            return shellPropertyName;
        }

        /// <summary>
        /// Gets which Windows Shell property is chosen to be displayed when the add/remove column UI is shown
        /// </summary>
        public int Property
        {
            get { return this.property; }
            set { this.property = value; }
        }

        /// <summary>
        /// Gets all the Windows Shell properties chosen to be displayed when the add/remove column UI is shown
        /// </summary>
        /// <returns>Returns a tab-separated list, e.g., "Column 0"+"\t"+"Column 1"+"\t"+"Column 2"</returns>
        public string TabSeparatedHeaderCaptions()
        {
            return this.tabSeparatedHeaders;
        }
    }
}
