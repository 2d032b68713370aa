/// <summary>
/// Value of a cell in StageData.GridData; any other value is a set of GridFlag bits.
/// </summary>
public enum GridType
{
    EMPTY = 0,
}
