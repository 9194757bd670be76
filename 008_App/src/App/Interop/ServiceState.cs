namespace App.Interop {
internal enum ServiceState {
    Idle = 0,
    Starting = 1,
    Running = 2,
    Pausing = 3,
    Paused = 4,
    Resuming = 5,
    Stopping = 6,
    Stopped = 7,
    Faulted = 8,
}
}
