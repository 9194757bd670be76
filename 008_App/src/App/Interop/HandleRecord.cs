using System;
namespace App.Interop {
internal struct HandleRecord {
    internal IntPtr Target;
    internal int Mode;
    internal IntPtr Extra;
}
}
