namespace App.Interop {
internal enum ItemSize {
    Default = 0,
    Small = 1,
    Medium = 2,
    Large = 3,
    Huge = 4,
    Tiny = 5,
    Custom = 6,
    Extended = 7,
    Legacy = 8,
    Reserved = 9,
}
}
