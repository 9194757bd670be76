/*
 * Declares the handler signature for the GetItemThumbnail event, which receives
 * GetItemThumbnailEventArgs.
 */
namespace LogicNP.FileViewControl
{
    public delegate void GetItemThumbnailEventHandler(object sender, GetItemThumbnailEventArgs e);
}
