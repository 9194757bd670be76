namespace App.Interop {
internal enum BorderKind {
    Flat = 0,
    Dashed = 1,
    Dotted = 2,
    DashDotted = 3,
    DashDotDotted = 4,
    Sunken = 5,
    Raised = 6,
    RaisedSoft = 7,
    RaisedHeavy = 8,
    SunkenSoft = 9,
    Etched = 10,
    None = 11,
}
}
