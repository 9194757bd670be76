namespace App.Interop
{
    using System.Runtime.InteropServices;

    internal struct UintPair
    {
        internal uint Low;
        internal uint High;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ProcessStartInfoNative
    {
        internal uint Size;

        internal nint Reserved;

        internal nint Desktop;

        internal int X;

        internal int Y;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Title;

        internal nint Handle;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Caption;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Label;

        internal uint Flags;

        internal nint StdInput;

        internal int ShowState;

        internal uint Reserved2;

        internal nint StdOutput;

        internal int Width;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Height;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Username;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Password;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Domain;

        internal nint StdError;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Arguments;

        internal SecurityAttributes SecurityInfo;

        internal nint Token;

        internal uint Priority;
    }

    internal struct TimeRecord
    {
        public ushort Year;

        public ushort Month;

        public ushort DayOfWeek;

        public ushort Day;

        public ushort Hour;

        public ushort Minute;

        public ushort Second;

        public ushort Millisecond;

        public ushort Offset;

        public ushort Flags;

        public uint Ticks;

        public uint Length;

        public uint Reserved;

        public Weekday Day1Kind;

        public ItemUnion Day2Kind;

        public ushort Bias;

        public ushort Shift;
    }

    internal enum Weekday : int
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Holiday = 7,
    }

    internal struct ShortValue
    {
        public ushort Value;
    }

    internal struct ColorTriple
    {
        public ushort Red;

        public ushort Green;

        public ushort Blue;
    }

    internal enum ResultCode : int
    {
        Success = 0,
        Warning = 1,
        Failure = 2,
    }
}
