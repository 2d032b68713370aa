/// <summary>
/// Saved as its number. The order matters: merges keep the higher state, so Collecting is lowest
/// and Finished highest.
/// </summary>
public enum ArchivementState
{
    Collecting = 0,
    CanGetReward = 1,
    Finished = 2,
}
