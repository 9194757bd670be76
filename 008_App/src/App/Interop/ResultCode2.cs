namespace App.Interop {
internal enum ResultCode2 {
    Ok = 0,
    Pending = 1,
    Cancelled = 2,
    Timeout = 3,
    Denied = 4,
    Failed = 5,
    Busy = 6,
    Aborted = 7,
}
}
