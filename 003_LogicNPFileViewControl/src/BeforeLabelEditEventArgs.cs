using System.ComponentModel;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents the method that will handle the BeforeLabelEdit event of the FileView control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Description("Represents the method that will handle the BeforeLabelEdit event of the FileView control")]
    public delegate void BeforeLabelEditEventHandler(object sender, ItemLabelEditEventArgs e);
}
