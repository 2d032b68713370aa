/// <summary>
/// Whether a piece may move: a piece under a cage is Locked.
/// </summary>
public enum BlockState
{
    Normal,
    Locked,
}
