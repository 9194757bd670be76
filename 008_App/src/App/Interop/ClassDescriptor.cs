namespace App.Interop
{
    internal enum PositioningKind : int
    {
        Auto = 0,
        Custom = 1,
    }

    internal struct ClassDescriptor
    {
        internal nint Owner;

        internal uint Function;

        internal nint From;

        internal nint To;

        internal ushort Flags;

        internal int AnyOperationsAborted;

        internal nint NameMappings;

        internal nint ProgressTitle;
    }
}
