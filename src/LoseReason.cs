/// <summary>
/// Fail reasons named by how the stage ended.
/// </summary>
public static class LoseReason
{
    /// <summary>A stage that was finished has no fail reason.</summary>
    public static readonly TGameFailReason FINISH = TGameFailReason.None;
}
