/*
 * Managed mirror of the Win32 BITMAPINFO record: a header followed by a single colour entry.
 */
namespace LogicNP.FileViewControl
{
    internal struct BITMAPINFO
    {
        internal BITMAPINFOHEADER bmiHeader;
        internal uint bmiColors;
    }
}
