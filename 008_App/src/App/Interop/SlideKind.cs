namespace App.Interop {
internal enum SlideKind {
    Default = 0,
    FromTop = 1,
    FromLeft = 2,
    FromRight = 3,
    FromBottom = 4,
    FromTopLeft = 5,
    FromTopRight = 6,
    FromBottomLeft = 7,
    FromBottomRight = 8,
    FromCenter = 9,
}
}
