namespace App.Interop {
internal enum PlacementMode {
    Left = 0,
    Top = 1,
    Right = 2,
    Bottom = 3,
}
}
