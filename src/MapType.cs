/// <summary>
/// Border sprite set of the board, numbered as StageType; extra stages are drawn with the default
/// set.
/// </summary>
public enum MapType
{
    MAP_DEFAULT = 0,
    MAP_CREAM = 5,
}
