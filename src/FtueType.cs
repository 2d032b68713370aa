/// <summary>
/// Short name for the tutorial kinds used outside FtueManager.
/// </summary>
public static class FtueType
{
    public const FtueManager.FtueType Map = FtueManager.FtueType.Map;
}
