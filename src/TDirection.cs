/// <summary>
/// The eight directions on the board, clockwise from up; up is the row above (y - 1).
/// </summary>
public enum TDirection
{
    EDir_Up,
    EDir_UpRight,
    EDir_Right,
    EDir_DownRight,
    EDir_Down,
    EDir_LeftDown,
    EDir_Left,
    EDir_LeftUp,
}
