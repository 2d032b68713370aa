using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;

/// <summary>
/// A friend of the signed-in player: the friend's public profile and the player's own entry for
/// them (when hearts or unlock help were last asked of them).
/// </summary>
public class CloudFriendData : CloudObject
{
    public CloudFriendData()
    {
        FriendUserId = string.Empty;
        DisplayName = string.Empty;
        HeadUrl = string.Empty;
        Stars = new List<int>();
        Scores = new int[0];
    }

    public string FriendUserId { get; set; }
    public string DisplayName { get; set; }
    public string HeadUrl { get; set; }
    public int AvailabeStage { get; set; }
    public int FinishedStage { get; set; }
    /// <summary>Best score per stage (index = stage - 1).</summary>
    public int[] Scores { get; set; }
    /// <summary>Stars per stage (index = stage - 1).</summary>
    public List<int> Stars { get; set; }
    public int TotalStars
    {
        get { return Stars.Sum(); }
    }
    /// <summary>Until this time the friend can't be asked for a heart again.</summary>
    public DateTime RequestHeartTime { get; set; }
    /// <summary>Until this time the friend can't be asked for unlock help again.</summary>
    public DateTime RequestHelpTime { get; set; }

    /// <summary>Builds the entry from the player's link to the friend and the friend's account.</summary>
    public static CloudFriendData From(ServerFriend link, ServerUser friend)
    {
        return new CloudFriendData
        {
            FriendUserId = friend.UserId,
            DisplayName = friend.DisplayName,
            HeadUrl = friend.HeadUrl,
            AvailabeStage = friend.AvailabeStage,
            FinishedStage = friend.FinishedStageCount,
            Scores = (int[])friend.Scores.Clone(),
            Stars = friend.Stars.ToList(),
            RequestHeartTime = link.RequestHeartTime,
            RequestHelpTime = link.RequestHelpTime,
        };
    }

    /// <summary>Removes the friend from the player's friend list on the server.</summary>
    public void Delete(Action<CloudObject, CloudRequestState> callback)
    {
        string ownerId = CloudLoginManager.Instance.CurrentUser.UserId;
        CloudStore.Send(() => Reply(callback, CloudLoginManager.IsOnline && Server.RemoveFriend(ownerId, FriendUserId)));
    }

    protected override bool SaveToServer()
    {
        return Server.UpdateFriend(CloudLoginManager.Instance.CurrentUser.UserId, FriendUserId, RequestHeartTime, RequestHelpTime);
    }
}
