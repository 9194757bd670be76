namespace App.Interop {
internal enum AnimationKind {
    None = 0,
    Slide = 1,
    Fade = 2,
    SlideAndFade = 3,
}
}
