/// <summary>
/// A blocker on the map (config table "Blockers"): the stage after which the map is blocked, and
/// the stars or friends that open it.
/// </summary>
public class BlockData
{
    public int Stage;
    public int UnLockStar;
    public int UnLockUser;
}
