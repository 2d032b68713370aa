using GameServer;

/// <summary>
/// One row of a stage's world ranking. Score packs the stars at 10,000,000 per star in front of
/// the points, so sorting by Score ranks stars first.
/// </summary>
public class CloudLevelData
{
    public string UserId { get; private set; }
    public string DisplayName { get; private set; }
    public string Head { get; private set; }
    public int Score { get; private set; }
    public int Star { get; private set; }

    public static CloudLevelData From(ServerLevelScore score, ServerUser user)
    {
        return new CloudLevelData
        {
            UserId = score.UserId,
            DisplayName = user == null ? string.Empty : user.DisplayName,
            Head = user == null ? string.Empty : user.HeadUrl,
            Score = score.Star * 10000000 + score.Score,
            Star = score.Star,
        };
    }
}
