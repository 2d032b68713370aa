/// <summary>
/// Animation states of a piece; Count sizes the name table of GameEnumHelper.
/// </summary>
public enum BlockAnimState
{
    Still,
    Count
}
