namespace App.Interop {
internal enum Phase {
    Pending = 0,
    Active = 1,
    Paused = 2,
    Done = 3,
}
}
