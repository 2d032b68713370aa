using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;

/// <summary>
/// A player's account on the game's server: the signed-in player (CloudLoginManager.CurrentUser,
/// with friends, messages and saved values) or another player looked up for the info window.
/// ChallengeScore packs the finished challenge level at 10,000,000 per level.
/// </summary>
public class CloudGameUser
{
    private Dictionary<string, int> m_customerData = new Dictionary<string, int>();

    public CloudGameUser()
    {
        UserId = string.Empty;
        DisplayName = string.Empty;
        HeadUrl = string.Empty;
        Pets = string.Empty;
        ChallengeDay = string.Empty;
        ChallengeLevel = -1;
        Stars = new List<int>();
        Scores = new int[0];
        Friends = new List<CloudFriendData>();
        Messages = new List<CloudMessageData>();
        PublicData = new CloudPublicData();
    }

    public string UserId { get; set; }
    public int NumberId { get; set; }
    public UserType UserType { get; set; }
    public string DisplayName { get; set; }
    /// <summary>A head number ("3") or the address of an uploaded picture.</summary>
    public string HeadUrl { get; set; }

    public int AvailabeStage { get; set; }
    public int FinishedStageCount { get; set; }
    public List<int> Stars { get; set; }
    public int[] Scores { get; set; }
    public string Pets { get; set; }
    /// <summary>The part of the account other players may change (their likes).</summary>
    public CloudPublicData PublicData { get; private set; }
    public int Sentiment
    {
        get { return PublicData.Sentiment; }
    }

    /// <summary>Hearts taken from friends' messages today (at most 5).</summary>
    public int FriendHeart { get; set; }
    /// <summary>Hearts sent to friends today (at most 10).</summary>
    public int SendFriendHeart { get; set; }

    public int ChallengeRoomId { get; set; }
    public string ChallengeDay { get; set; }
    public int ChallengeLevel { get; set; }
    public int ChallengeScore { get; set; }
    public int ChallengeRank { get; set; }
    public int ChallengeCount { get; set; }
    public int ChallengeReputation { get; set; }
    public int ChallengeFriendPoint { get; set; }
    public int PeriodRankScore { get; set; }

    public List<CloudFriendData> Friends { get; private set; }
    public List<CloudMessageData> Messages { get; private set; }

    /// <summary>A saved value of the player (0 when never set).</summary>
    public int this[string key]
    {
        get
        {
            int value;
            return m_customerData.TryGetValue(key, out value) ? value : 0;
        }
        set { m_customerData[key] = value; }
    }

    public bool HasCustomerData(string key)
    {
        return m_customerData.ContainsKey(key);
    }

    /// <summary>
    /// Forgets the saved values, so the next upload takes the local ones as they are. With
    /// saveNow the server's copy is emptied at once too.
    /// </summary>
    public void ClearCustomerData(bool saveNow)
    {
        m_customerData.Clear();
        if (saveNow && CloudLoginManager.IsOnline)
        {
            string userId = UserId;
            CloudStore.Send(() =>
            {
                ServerUser record = Server.GetUser(userId);
                if (record != null)
                {
                    record.CustomerData.Clear();
                }
            });
        }
    }

    /// <summary>
    /// Wipes the player's progress on the server (account, friends and messages stay), then
    /// clears the local copy and calls success; fail when the server can't be reached.
    /// </summary>
    public void Clear(Action success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        string userId = UserId;
        CloudStore.Send(() =>
        {
            if (!online || !Server.ClearUser(userId))
            {
                if (fail != null)
                {
                    fail();
                }
                return;
            }
            ReadFrom(Server.GetUser(userId));
            if (success != null)
            {
                success();
            }
        });
    }

    /// <summary>Takes the account's values from the server's record.</summary>
    public void ReadFrom(ServerUser record)
    {
        UserId = record.UserId;
        NumberId = record.NumberId;
        UserType = (UserType)record.UserType;
        DisplayName = record.DisplayName;
        HeadUrl = record.HeadUrl;
        AvailabeStage = record.AvailabeStage;
        FinishedStageCount = record.FinishedStageCount;
        Stars = record.Stars.ToList();
        Scores = (int[])record.Scores.Clone();
        Pets = record.Pets;
        PublicData.UserId = record.UserId;
        PublicData.Sentiment = record.Sentiment;
        FriendHeart = record.FriendHeart;
        SendFriendHeart = record.SendFriendHeart;
        ChallengeRoomId = record.ChallengeRoomId;
        ChallengeDay = record.ChallengeDay;
        ChallengeLevel = record.ChallengeLevel;
        ChallengeScore = record.ChallengeScore;
        ChallengeRank = record.ChallengeRank;
        ChallengeCount = record.ChallengeCount;
        ChallengeReputation = record.ChallengeReputation;
        ChallengeFriendPoint = record.ChallengeFriendPoint;
        PeriodRankScore = record.PeriodRankScore;
        m_customerData = new Dictionary<string, int>(record.CustomerData);
    }

    /// <summary>Writes the signed-in player's values into the server's record (likes are left to PublicData).</summary>
    public void WriteTo(ServerUser record)
    {
        record.UserType = (int)UserType;
        record.DisplayName = DisplayName;
        record.HeadUrl = HeadUrl;
        record.AvailabeStage = AvailabeStage;
        record.FinishedStageCount = FinishedStageCount;
        record.Stars = Stars.ToArray();
        record.Scores = (int[])Scores.Clone();
        record.Pets = Pets;
        record.FriendHeart = FriendHeart;
        record.SendFriendHeart = SendFriendHeart;
        record.ChallengeRoomId = ChallengeRoomId;
        record.ChallengeDay = ChallengeDay;
        record.ChallengeLevel = ChallengeLevel;
        record.ChallengeScore = ChallengeScore;
        record.ChallengeRank = ChallengeRank;
        record.ChallengeCount = ChallengeCount;
        record.ChallengeReputation = ChallengeReputation;
        record.ChallengeFriendPoint = ChallengeFriendPoint;
        record.PeriodRankScore = PeriodRankScore;
        foreach (KeyValuePair<string, int> pair in m_customerData)
        {
            record.CustomerData[pair.Key] = pair.Value;
        }
    }

    /// <summary>Takes name, head and stage progress from the player's local data.</summary>
    public void CopyLocalProgress()
    {
        LocalUser local = LocalUser.Current;
        DisplayName = local.DisplayName;
        if (!HeadUrl.Contains("http"))
        {
            HeadUrl = local.LocalHead;
        }
        AvailabeStage = local.StageAvailableCount;
        FinishedStageCount = local.FinishedStageCount;
        Stars = local.StageStars == null ? new List<int>() : local.StageStars.ToList();
        Scores = local.StageScores == null ? new int[0] : (int[])local.StageScores.Clone();
        Pets = DB.GetString("Pets");
    }
}

/// <summary>
/// The part of a player's account that other players may change: the likes (Sentiment) given on
/// the info window.
/// </summary>
public class CloudPublicData : CloudObject
{
    public string UserId { get; set; }
    public int Sentiment { get; set; }

    protected override bool SaveToServer()
    {
        ServerUser record = Server.GetUser(UserId);
        if (record == null)
        {
            return false;
        }
        record.Sentiment = Sentiment;
        return true;
    }
}
