/// <summary>
/// A blocker inside one map area (CapsConfig.MapBlockers): the stage after which it stands.
/// </summary>
public class BlockerData
{
    public int Stage;
}
