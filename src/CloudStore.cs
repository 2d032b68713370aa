using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's data on its server besides sign-in: friends, messages, comments, world rankings,
/// challenge rooms and rankings, notices and phone-fare prizes. Every request goes out through
/// Send and answers on a later frame, as a network reply would.
/// </summary>
public class CloudStore
{
    /// <summary>Seconds between checks for new messages and friends while signed in.</summary>
    private const float RefreshInterval = 30f;
    private const string NoticeKey = "ServerNotice";

    private static readonly List<Action> s_incoming = new List<Action>();
    private static readonly List<Action> s_due = new List<Action>();
    private static CloudRequestRunner s_runner;

    private List<CloudFriendNomination> m_nominations;
    private readonly Dictionary<string, CloudGameUser> m_otherUsers = new Dictionary<string, CloudGameUser>();
    private int m_monthRankMonth;
    private int m_monthRankScore;
    private float m_lastRefreshTime;

    public CloudStore()
    {
        Instance = this;
        CurrLevelChallengeRankList = new List<CloudChallenge>();
        LocalNotice = LoadLocalNotice();
        isInitFinished = true;
    }

    public static CloudStore Instance { get; private set; }

    /// <summary>Set once the saved notices are loaded; the game's loading waits for it.</summary>
    public static bool isInitFinished { get; private set; }

    public CloudGameUser CurrentUser
    {
        get { return CloudLoginManager.Instance.CurrentUser; }
    }

    /// <summary>Server notices with their read flags, kept in DB between runs.</summary>
    public List<NoticeItem> LocalNotice { get; private set; }

    /// <summary>The challengers of the player's room still ahead of the player (see GetChallengeLevelScoreRankList).</summary>
    public List<CloudChallenge> CurrLevelChallengeRankList { get; private set; }

    #region requests
    /// <summary>Runs the request on a later frame (the next frame's Update).</summary>
    public static void Send(Action request)
    {
        if (s_runner == null)
        {
            s_runner = new GameObject("CloudRequests").AddComponent<CloudRequestRunner>();
        }
        s_incoming.Add(request);
    }

    /// <summary>Delivers the requests: those sent during a frame run in the next frame's Update.</summary>
    private class CloudRequestRunner : MonoBehaviour
    {
        void Update()
        {
            Action[] due = s_due.ToArray();
            s_due.Clear();
            for (int i = 0; i < due.Length; i++)
            {
                try
                {
                    due[i]();
                }
                catch (Exception e)
                {
                    Debug.LogError("[Cloud] " + e);
                }
            }
        }

        void LateUpdate()
        {
            s_due.AddRange(s_incoming);
            s_incoming.Clear();
        }
    }

    /// <summary>Checks for new messages and friends every RefreshInterval seconds while signed in.</summary>
    public void Update()
    {
        if (!CloudLoginManager.IsOnline || Time.realtimeSinceStartup - m_lastRefreshTime < RefreshInterval)
        {
            return;
        }
        m_lastRefreshTime = Time.realtimeSinceStartup;
        Send(() =>
        {
            if (CloudLoginManager.IsOnline)
            {
                LoadFriends();
                LoadMessages();
            }
        });
    }

    private static string Today
    {
        get { return TypeExtend.ToChallengeDay(GlobalVars.ServerTime); }
    }

    /// <summary>Name of a world-ranking table: prefix ("" or "Riddle") and stage.</summary>
    public static string LevelTable(string prefix, int stage)
    {
        return prefix + "Stage" + stage;
    }
    #endregion

    #region account data (run inside a request)
    /// <summary>After sign-in: friends, messages, rooms and notices.</summary>
    public void LoadUserDatas()
    {
        m_nominations = null;
        m_otherUsers.Clear();
        m_lastRefreshTime = Time.realtimeSinceStartup;
        LoadFriends();
        LoadMessages();
        LoadRooms();
        LoadNotices();
    }

    public void LoadFriends()
    {
        CloudGameUser user = CurrentUser;
        List<CloudFriendData> friends = new List<CloudFriendData>();
        foreach (ServerFriend link in Server.GetFriends(user.UserId))
        {
            ServerUser friend = Server.GetUser(link.FriendId);
            if (friend != null)
            {
                friends.Add(CloudFriendData.From(link, friend));
            }
        }
        user.Friends.Clear();
        user.Friends.AddRange(friends);
    }

    public void LoadMessages()
    {
        CloudGameUser user = CurrentUser;
        List<CloudMessageData> messages = Server.GetMessages(user.UserId)
            .Select(m => CloudMessageData.From(m, Server.GetUser(m.FromUserId)))
            .ToList();
        user.Messages.Clear();
        user.Messages.AddRange(messages);
    }

    private void LoadRooms()
    {
        string today = Today;
        ChallengeManager.ChallengeRooms = Server.GetRooms().Select(r => CloudRoom.From(r, today)).ToList();
    }

    /// <summary>Takes the server's notices; a notice seen before keeps its read flag.</summary>
    private void LoadNotices()
    {
        List<NoticeItem> notices = new List<NoticeItem>();
        foreach (ServerNotice notice in Server.Notices)
        {
            NoticeItem item = JsonConvert.DeserializeObject<NoticeItem>(JsonConvert.SerializeObject(notice));
            NoticeItem seen = LocalNotice.Find(n => Equals(n.Name, item.Name));
            if (seen != null)
            {
                item.IsRead = seen.IsRead;
            }
            notices.Add(item);
        }
        LocalNotice.Clear();
        LocalNotice.AddRange(notices);
        DB.SetString(NoticeKey, ZipHelper.GZipCompressString(JsonConvert.SerializeObject(LocalNotice)));
    }

    private static List<NoticeItem> LoadLocalNotice()
    {
        string saved = DB.GetString(NoticeKey);
        if (string.IsNullOrEmpty(saved))
        {
            return new List<NoticeItem>();
        }
        return JsonConvert.DeserializeObject<List<NoticeItem>>(ZipHelper.GZipDecompressString(saved)) ?? new List<NoticeItem>();
    }
    #endregion

    #region friends and messages
    /// <summary>Reloads the friends' profiles (stages, scores) from the server.</summary>
    public void SyncFriendsDatas()
    {
        if (CloudLoginManager.IsOnline)
        {
            Send(LoadFriends);
        }
    }

    /// <summary>The player's friend with that id, or null.</summary>
    public CloudFriendData GetFriend(string userId)
    {
        return CurrentUser.Friends.Find(f => f.FriendUserId == userId);
    }

    /// <summary>Takes the player off the former friend's list (the player's own entry goes with CloudFriendData.Delete).</summary>
    public void DeleteFriend(string friendUserId)
    {
        if (!CloudLoginManager.IsOnline)
        {
            return;
        }
        string myId = CurrentUser.UserId;
        Send(() => Server.RemoveFriend(friendUserId, myId));
    }

    /// <summary>
    /// Sends a friend request to the player with that number id; fail gets the text to show
    /// (unknown id, already friends, a full friend list or a request already waiting).
    /// </summary>
    public void SendAddGameFriendRequest(int numberId, Action success, Action<string> fail)
    {
        bool online = CloudLoginManager.IsOnline;
        string myId = CurrentUser.UserId;
        int friendCount = CurrentUser.Friends.Count;
        Send(() =>
        {
            ServerUser target = online ? Server.GetUserByNumber(numberId) : null;
            if (!online)
            {
                fail(Localization.Get("ServerTimeOut"));
            }
            else if (target == null)
            {
                fail(Localization.Get("AddFriendMsg3"));
            }
            else if (Server.GetFriend(myId, target.UserId) != null)
            {
                fail(Localization.Get("AddFriendMsg5"));
            }
            else if (friendCount >= Server.MaxFriends || Server.GetFriends(target.UserId).Count >= Server.MaxFriends)
            {
                fail(Localization.Get("MessageFriendsCountLimit"));
            }
            else if (Server.HasOpenMessage(myId, target.UserId, (int)KiiMsgType.SendFriendRequest))
            {
                fail(Localization.Get("AddFriendMsg6"));
            }
            else
            {
                Server.SendMessage(myId, target.UserId, (int)KiiMsgType.SendFriendRequest, string.Empty);
                success();
            }
        });
    }

    /// <summary>Sends a message of that kind to another player; msgData travels with it (e.g. a stage number).</summary>
    public void UploadGameMessage(string toUserId, KiiMsgType msgType, Action success = null, Action fail = null, string msgData = "")
    {
        bool online = CloudLoginManager.IsOnline;
        string myId = CurrentUser.UserId;
        Send(() =>
        {
            if (online && Server.SendMessage(myId, toUserId, (int)msgType, msgData) != null)
            {
                if (success != null)
                {
                    success();
                }
            }
            else if (fail != null)
            {
                fail();
            }
        });
    }

    /// <summary>Suggested new friends; the list is kept until the player's stage changes (RefreshFriendsNomination).</summary>
    public void GetNominationFriends(Action<List<CloudFriendNomination>> success, Action fail)
    {
        if (m_nominations != null && CloudLoginManager.IsOnline)
        {
            List<CloudFriendNomination> nominations = m_nominations;
            Send(() => success(nominations));
            return;
        }
        LoadNominations(success, fail);
    }

    public void LoadNominations(Action<List<CloudFriendNomination>> success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        string myId = CurrentUser.UserId;
        Send(() =>
        {
            if (!online)
            {
                if (fail != null)
                {
                    fail();
                }
                return;
            }
            m_nominations = Server.GetNominations(myId, 10)
                .Select(u => CloudFriendNomination.From(u, Server.HasOpenMessage(myId, u.UserId, (int)KiiMsgType.SendFriendRequest)))
                .ToList();
            if (success != null)
            {
                success(m_nominations);
            }
        });
    }

    /// <summary>Another player's account; refresh fetches it again instead of the copy fetched before. No answer for an unknown player.</summary>
    public void GetOtherUserInfo(string userId, bool refresh, Action<CloudGameUser> callback)
    {
        CloudGameUser cached;
        if (!refresh && m_otherUsers.TryGetValue(userId, out cached))
        {
            Send(() => callback(cached));
            return;
        }
        bool online = CloudLoginManager.IsOnline;
        Send(() =>
        {
            ServerUser record = online ? Server.GetUser(userId) : null;
            if (record == null)
            {
                Debug.LogWarning("[Cloud] no player " + userId);
                return;
            }
            CloudGameUser other = new CloudGameUser();
            other.ReadFrom(record);
            m_otherUsers[userId] = other;
            callback(other);
        });
    }
    #endregion

    #region stage comments and rankings
    private static string StageTopic(int level)
    {
        return "Stage" + level;
    }

    /// <summary>The stage's first count comments, newest first (null when the server can't be reached).</summary>
    public void GetStageComment(int level, int count, Action<List<CloudCommentData>> callback)
    {
        bool online = CloudLoginManager.IsOnline;
        Send(() => callback(online ? Server.GetComments(StageTopic(level)).Take(count).Select(CloudCommentData.From).ToList() : null));
    }

    public void GetAllStageComment(int level, Action<List<CloudCommentData>> success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        Send(() =>
        {
            if (online)
            {
                success(Server.GetComments(StageTopic(level)).Select(CloudCommentData.From).ToList());
            }
            else if (fail != null)
            {
                fail();
            }
        });
    }

    public void GetStageCommentCount(int level, Action<int> success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        Send(() =>
        {
            if (online)
            {
                success(Server.GetComments(StageTopic(level)).Count);
            }
            else if (fail != null)
            {
                fail();
            }
        });
    }

    /// <summary>Posts the player's comment on the stage; success gets the stage's comments with it.</summary>
    public void UploadStageComment(string comment, int level, Action<List<CloudCommentData>> success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        string myId = CurrentUser.UserId;
        Send(() =>
        {
            if (online && Server.AddComment(StageTopic(level), myId, comment, 0, 0) != null)
            {
                success(Server.GetComments(StageTopic(level)).Select(CloudCommentData.From).ToList());
            }
            else if (fail != null)
            {
                fail();
            }
        });
    }

    /// <summary>Likes a comment of the stage.</summary>
    public void SentimentComment(int level, string commentId)
    {
        if (CloudLoginManager.IsOnline)
        {
            Send(() => Server.LikeComment(StageTopic(level), commentId));
        }
    }

    /// <summary>The stage's world ranking (best 20); prefix "Riddle" reads the riddle stages' table.</summary>
    public void GetLevelScoreData(int stage, string prefix, Action<List<CloudLevelData>> success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        Send(() =>
        {
            if (online)
            {
                success(Server.GetLevelScores(LevelTable(prefix, stage), 20).Select(s => CloudLevelData.From(s, Server.GetUser(s.UserId))).ToList());
            }
            else if (fail != null)
            {
                fail();
            }
        });
    }
    #endregion

    #region challenge
    private static string ChallengeTopic(int roomId)
    {
        return "Challenge" + roomId + "_" + Today;
    }

    /// <summary>
    /// Today's comments of the room, best-ranked writers first, kept in ChallengeManager.Comments.
    /// Without the server the comments kept there are handed back.
    /// </summary>
    public void GetChallangeComments(int roomId, Action<List<CloudCommentData>> callback)
    {
        bool online = CloudLoginManager.IsOnline;
        Send(() =>
        {
            if (online)
            {
                ChallengeManager.Comments = Server.GetComments(ChallengeTopic(roomId)).OrderBy(c => c.Rank).Select(CloudCommentData.From).ToList();
            }
            callback(ChallengeManager.Comments);
        });
    }

    /// <summary>Posts the player's comment in the room with the run's rank and score; it goes first in ChallengeManager.Comments.</summary>
    public void UploadChallangeComment(string comment, int roomId, int rank, int score, Action success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        string myId = CurrentUser.UserId;
        Send(() =>
        {
            ServerComment posted = online ? Server.AddComment(ChallengeTopic(roomId), myId, comment, score, rank) : null;
            if (posted == null)
            {
                if (fail != null)
                {
                    fail();
                }
                return;
            }
            ChallengeManager.Comments.Insert(0, CloudCommentData.From(posted));
            if (success != null)
            {
                success();
            }
        });
    }

    /// <summary>Puts the player into the open room with most free places.</summary>
    public void AutoJoinRoom(Action success, Action fail)
    {
        JoinRoom(0, success, fail);
    }

    /// <summary>Moves the player to another room; a run played today doesn't count in the new room.</summary>
    public void ChangeChallengeRoom(int roomId, Action success, Action fail)
    {
        JoinRoom(roomId, success, fail);
    }

    private void JoinRoom(int roomId, Action success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        CloudGameUser user = CurrentUser;
        Send(() =>
        {
            ServerRoom room = online ? Server.JoinRoom(user.UserId, roomId) : null;
            if (room == null)
            {
                if (fail != null)
                {
                    fail();
                }
                return;
            }
            if (user.ChallengeRoomId != room.RoomId && user.ChallengeDay == Today)
            {
                user.ChallengeLevel = -1;
                user.ChallengeScore = 0;
                user.ChallengeRank = 0;
            }
            user.ChallengeRoomId = room.RoomId;
            user.WriteTo(Server.GetUser(user.UserId));
            LoadRooms();
            if (success != null)
            {
                success();
            }
        });
    }

    /// <summary>
    /// The room's ranking on the player's challenge day (the day of the player's last result, else
    /// today): everyone in the room with a result that day, the player too once it has one.
    /// </summary>
    public void GetChallengeRoomRankList(int roomId, Action<List<CloudChallenge>> success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        CloudGameUser user = CurrentUser;
        Send(() =>
        {
            if (!online || roomId == 0)
            {
                if (fail != null)
                {
                    fail();
                }
                return;
            }
            string day = string.IsNullOrEmpty(user.ChallengeDay) ? Today : user.ChallengeDay;
            success(Server.GetRoomMembers(roomId)
                .Where(u => u.ChallengeDay == day && u.ChallengeLevel > -1)
                .Select(CloudChallenge.From)
                .ToList());
        });
    }

    /// <summary>
    /// Fills CurrLevelChallengeRankList with today's challengers of the room still ahead of a
    /// player who reached level with score (their packed score is higher), lowest first;
    /// nearestOnly keeps the 10 closest.
    /// </summary>
    public void GetChallengeLevelScoreRankList(int level, int score, bool nearestOnly)
    {
        bool online = CloudLoginManager.IsOnline;
        CloudGameUser user = CurrentUser;
        Send(() =>
        {
            if (!online)
            {
                return;
            }
            int packed = (level - 1) * 10000000 + score;
            string today = Today;
            List<CloudChallenge> ahead = Server.GetRoomMembers(user.ChallengeRoomId)
                .Where(u => u.UserId != user.UserId && u.ChallengeDay == today && u.ChallengeLevel > -1 && u.ChallengeScore > packed)
                .OrderBy(u => u.ChallengeScore)
                .Select(CloudChallenge.From)
                .ToList();
            if (nearestOnly && ahead.Count > 10)
            {
                ahead = ahead.Take(10).ToList();
            }
            CurrLevelChallengeRankList.Clear();
            CurrLevelChallengeRankList.AddRange(ahead);
        });
    }

    /// <summary>
    /// Records the run (progress levels finished, score) as today's result when it is the best,
    /// sets ChallengeManager.CurrChallengeRank to the run's rank in the room, then calls back.
    /// </summary>
    public void GetMyChallengeRankByScore(int progress, int score, Action callback)
    {
        bool online = CloudLoginManager.IsOnline;
        CloudGameUser user = CurrentUser;
        Send(() =>
        {
            ServerUser record = online ? Server.GetUser(user.UserId) : null;
            if (record == null)
            {
                return;
            }
            string today = Today;
            if (user.ChallengeDay != today)
            {
                user.ChallengeDay = today;
                user.ChallengeCount++;
                user.ChallengeLevel = -1;
                user.ChallengeScore = 0;
            }
            int packed = progress * 10000000 + score;
            if (user.ChallengeLevel < 0 || packed > user.ChallengeScore)
            {
                user.ChallengeLevel = progress;
                user.ChallengeScore = packed;
            }
            List<ServerUser> others = Server.GetRoomMembers(user.ChallengeRoomId)
                .Where(u => u.UserId != user.UserId && u.ChallengeDay == today && u.ChallengeLevel > -1)
                .ToList();
            user.ChallengeRank = 1 + others.Count(u => u.ChallengeScore > user.ChallengeScore);
            ChallengeManager.CurrChallengeRank = 1 + others.Count(u => u.ChallengeScore > packed);
            user.WriteTo(record);
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>Reads the player's entry in the month's challenge ranking, then calls back.</summary>
    public void GetChallengeWeekRank(int month, Action callback)
    {
        bool online = CloudLoginManager.IsOnline;
        string myId = CurrentUser.UserId;
        Send(() =>
        {
            if (!online)
            {
                return;
            }
            m_monthRankMonth = month;
            m_monthRankScore = Server.GetMonthScore(myId, month);
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>Writes the player's period score into the month's ranking read by GetChallengeWeekRank, when it changed.</summary>
    public void UploadMonthChallengeData()
    {
        if (!CloudLoginManager.IsOnline || m_monthRankMonth == 0)
        {
            return;
        }
        CloudGameUser user = CurrentUser;
        Send(() =>
        {
            if (user.PeriodRankScore != m_monthRankScore)
            {
                Server.SetMonthScore(user.UserId, m_monthRankMonth, user.PeriodRankScore);
                m_monthRankScore = user.PeriodRankScore;
            }
        });
    }
    #endregion

    /// <summary>Asks for a phone-fare prize of money to be paid to the phone number.</summary>
    public void UploadPhoneFareReward(string phoneNumber, int money, Action success, Action fail)
    {
        bool online = CloudLoginManager.IsOnline;
        string myId = CurrentUser.UserId;
        Send(() =>
        {
            if (online && Server.AddPhoneFareReward(myId, phoneNumber, money))
            {
                if (success != null)
                {
                    success();
                }
            }
            else if (fail != null)
            {
                fail();
            }
        });
    }
}
