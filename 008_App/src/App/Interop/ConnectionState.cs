namespace App.Interop {
internal enum ConnectionState {
    Idle = 0,
    Connecting = 1,
    Connected = 2,
    Closed = 3,
}
}
