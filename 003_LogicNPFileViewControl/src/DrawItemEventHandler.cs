namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents the method that will handle the DrawItem event of the FileView control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DrawItemEventHandler(object sender, DrawItemEventArgs e);
}
