using GameServer;

/// <summary>A player suggested as a new friend (near the signed-in player's stage).</summary>
public class CloudFriendNomination
{
    public string UserId { get; private set; }
    public string DisplayName { get; private set; }
    public string HeadUrl { get; private set; }
    public int AvailabeStage { get; private set; }
    public int TotalStar { get; private set; }
    /// <summary>Whether the player already asked this one to be friends.</summary>
    public bool HasSendRequest { get; set; }

    public static CloudFriendNomination From(ServerUser user, bool hasSendRequest)
    {
        int totalStar = 0;
        for (int i = 0; i < user.Stars.Length; i++)
        {
            totalStar += user.Stars[i];
        }
        return new CloudFriendNomination
        {
            UserId = user.UserId,
            DisplayName = user.DisplayName,
            HeadUrl = user.HeadUrl,
            AvailabeStage = user.AvailabeStage,
            TotalStar = totalStar,
            HasSendRequest = hasSendRequest,
        };
    }
}
