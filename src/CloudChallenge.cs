using GameServer;

/// <summary>
/// A player's entry in a challenge ranking. ChallengeScore packs the finished level at
/// 10,000,000 per level in front of the points.
/// </summary>
public class CloudChallenge
{
    public CloudChallenge()
    {
        UserId = string.Empty;
        ChallengeName = string.Empty;
        HeadUrl = string.Empty;
        ChallengeLevel = -1;
    }

    public string UserId { get; private set; }
    public string ChallengeName { get; set; }
    public string HeadUrl { get; set; }
    public int ChallengeLevel { get; private set; }
    public int ChallengeScore { get; set; }

    public static CloudChallenge From(ServerUser user)
    {
        return new CloudChallenge
        {
            UserId = user.UserId,
            ChallengeName = user.DisplayName,
            HeadUrl = user.HeadUrl,
            ChallengeLevel = user.ChallengeLevel,
            ChallengeScore = user.ChallengeScore,
        };
    }
}
