namespace App.Interop {
internal enum AutoDirection {
    Auto = 0,
    TopLeftDown = 1,
    TopLeftRight = 2,
    TopRightDown = 3,
    TopRightLeft = 4,
    BottomLeftUp = 5,
    BottomLeftRight = 6,
    BottomRightUp = 7,
    BottomRightLeft = 8,
}
}
