namespace App.Interop
{
    internal enum PositioningKind : int
    {
        Auto = 0,
        Custom = 1,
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
