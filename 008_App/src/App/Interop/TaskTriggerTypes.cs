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
        public ushort TriggerSize;

        public ushort Reserved1;

        public ushort BeginYear;

        public ushort BeginMonth;

        public ushort BeginDay;

        public ushort EndYear;

        public ushort EndMonth;

        public ushort EndDay;

        public ushort StartHour;

        public ushort StartMinute;

        public uint MinutesDuration;

        public uint MinutesInterval;

        public uint TriggerFlags;

        public Weekday Type;

        public ItemUnion TriggerDefinition;

        public ushort Reserved2;

        public ushort RandomMinutesInterval;
    }

    internal enum Weekday : int
    {
        Once = 0,
        Daily = 1,
        Weekly = 2,
        MonthlyDate = 3,
        MonthlyDayOfWeek = 4,
        OnIdle = 5,
        AtSystemStart = 6,
        AtLogon = 7,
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

    internal enum StyleKind : int
    {
        Stretched = 0,
        Tiled = 1,
        Normal = 2,
    }
}
