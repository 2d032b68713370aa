// Stands in for the game's server: the small records it keeps besides accounts (friend links, messages, comments, level scores, rooms, notices).
using System;
using System.Collections.Generic;

namespace GameServer
{
    /// <summary>One direction of a friendship: OwnerId's entry for FriendId.</summary>
    public class ServerFriend
    {
        public string OwnerId;
        public string FriendId;
        public DateTime RequestHeartTime;
        public DateTime RequestHelpTime;
    }

    public class ServerMessage
    {
        public string Id;
        public string FromUserId;
        public string ToUserId;
        public int Type;
        public string Data = string.Empty;
        public bool IsRead;
        public bool IsFinished;
    }

    /// <summary>A comment under a topic (a stage, or a challenge room's day).</summary>
    public class ServerComment
    {
        public string Id;
        public string Topic;
        public string UserId;
        public string DisplayName;
        public string HeadUrl;
        public string Text;
        public int Sentiment;
        public int Score;
        public int Rank;
        public DateTime CreateTime;
    }

    /// <summary>A player's best result in one score table.</summary>
    public class ServerLevelScore
    {
        public string UserId;
        public int Score;
        public int Star;
    }

    public class ServerRoom
    {
        public int RoomId;
        public int Area;
        /// <summary>0 = closed to joining.</summary>
        public int State = 1;
        public int Capacity = 1000;
        public List<string> Members = new List<string>();
    }

    public class ServerNotice
    {
        public string Name;
        /// <summary>"word" or "pic".</summary>
        public string DialogType;
        public string DialogContent;
        /// <summary>"url", "ui" or empty.</summary>
        public string OKType;
        public string OKContent;
        /// <summary>1 = shown again each day.</summary>
        public int Frequency;
    }

    public class ServerPhoneFareReward
    {
        public string UserId;
        public string PhoneNumber;
        public int Money;
        public DateTime CreateTime;
    }
}
