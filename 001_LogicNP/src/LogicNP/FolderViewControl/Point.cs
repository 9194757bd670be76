/*
 * A mutable value type whose two int fields are set either directly or from the two halves of one
 * native-sized parameter; neither constructor checks or clamps the values.
 */
namespace LogicNP.FolderViewControl;

/// <summary>
/// Defines the x and y coordinates of a point.
/// </summary>
internal struct POINT {
    /// <summary>
    /// Specifies the x-coordinate of the point.
    /// </summary>
    internal int x;

    /// <summary>
    /// Specifies the y-coordinate of the point.
    /// </summary>
    internal int y;

    internal int X { get { return x; } set { x = value; } }

    internal int Y { get { return y; } set { y = value; } }

    /// <summary>
    /// Provides constructors for initializing the members of the structure.
    /// </summary>
    internal POINT(nint lParam) {
        // The low half gives x and the high half gives y, so swapping these helpers would swap the
        // axes.
        this.x = (int)Win32.LOWORD(lParam);
        this.y = (int)Win32.HIWORD(lParam);
    }

    /// <param name="x">the x coodinate.</param>
    /// <param name="y">the y coodinate.</param>
    internal POINT(int x, int y) {
        // Values are stored as given, including negative ones.
        this.x = x;
        this.y = y;
    }
}
