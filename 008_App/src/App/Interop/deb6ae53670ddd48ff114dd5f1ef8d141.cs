namespace App.Interop
{
    internal enum Toggle : int
    {
        Off = 0,
        On = 1,
    }

    internal struct ClassDescriptor
    {
        internal nint Handle;

        internal uint Style;

        internal nint Icon;

        internal nint Cursor;

        internal ushort Atom;

        internal int ExtraBytes;

        internal nint Background;

        internal nint MenuName;
    }
}
