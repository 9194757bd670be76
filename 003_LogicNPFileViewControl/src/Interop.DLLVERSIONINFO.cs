/*
 * Holds version numbers filled by a DLL's DllGetVersion export, which is called through the
 * DllGetVersionProc delegate with cbSize preset.
 */
namespace LogicNP.FileViewControl
{
    internal struct DLLVERSIONINFO
    {
        internal int cbSize;
        internal int dwMajorVersion;
        internal int dwMinorVersion;
        internal int dwBuildNumber;
        internal int dwPlatformID;
    }

    internal delegate int DllGetVersionProc(ref DLLVERSIONINFO dvi);
}
