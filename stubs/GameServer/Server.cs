// Stands in for the game's server: keeps accounts, their public data, friends, messages, comments, level scores and rooms in memory in this process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>
    /// The server the game's cloud layer talks to. Each call does its work at once on the data kept
    /// here; the game delivers the answers on a later frame as a network reply would arrive.
    /// </summary>
    public static class Server
    {
        public const int MaxFriends = 20;

        private static readonly List<ServerUser> s_users = new List<ServerUser>();
        private static readonly List<ServerFriend> s_friends = new List<ServerFriend>();
        private static readonly List<ServerMessage> s_messages = new List<ServerMessage>();
        private static readonly List<ServerComment> s_comments = new List<ServerComment>();
        private static readonly Dictionary<string, List<ServerLevelScore>> s_levelScores = new Dictionary<string, List<ServerLevelScore>>();
        private static readonly Dictionary<string, byte[]> s_headImages = new Dictionary<string, byte[]>();
        private static readonly Dictionary<string, int> s_monthScores = new Dictionary<string, int>();
        private static readonly List<ServerPhoneFareReward> s_phoneFareRewards = new List<ServerPhoneFareReward>();
        private static readonly List<ServerRoom> s_rooms = new List<ServerRoom>
        {
            new ServerRoom { RoomId = 1, Area = 0 },
            new ServerRoom { RoomId = 2, Area = 0 },
            new ServerRoom { RoomId = 3, Area = 1 },
            new ServerRoom { RoomId = 4, Area = 1 },
            new ServerRoom { RoomId = 5, Area = 2 },
            new ServerRoom { RoomId = 6, Area = 2 },
        };
        private static int s_nextNumberId = 10001;
        private static int s_nextId = 1;

        /// <summary>Notices shown to players when they sign in.</summary>
        public static readonly List<ServerNotice> Notices = new List<ServerNotice>();

        /// <summary>Texts the game may download in place of its shipped ones (keyed, e.g. by language).</summary>
        public static readonly Dictionary<string, string> Config = new Dictionary<string, string>();

        /// <summary>Version of Config; a client downloads Config when this differs from the version it holds.</summary>
        public static int ConfigVersion;

        /// <summary>
        /// Start of the addresses the server hands out (uploaded head pictures): the environment
        /// variable GAME_SERVER_URL, else this machine.
        /// </summary>
        private static string BaseUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
                if (string.IsNullOrEmpty(url))
                {
                    url = "http://localhost/";
                }
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        #region accounts
        /// <summary>
        /// Signs in with the token from an earlier sign-in, else with the device id; a device seen
        /// for the first time gets a new account. Null when neither is given.
        /// </summary>
        public static ServerUser Login(string deviceId, string token)
        {
            ServerUser user = null;
            if (!string.IsNullOrEmpty(token))
            {
                user = s_users.Find(u => u.Token == token);
            }
            if (user == null && !string.IsNullOrEmpty(deviceId))
            {
                user = s_users.Find(u => u.DeviceId == deviceId);
            }
            if (user == null)
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    return null;
                }
                user = new ServerUser
                {
                    UserId = Guid.NewGuid().ToString("N"),
                    NumberId = s_nextNumberId++,
                    DeviceId = deviceId,
                };
                s_users.Add(user);
            }
            if (string.IsNullOrEmpty(user.Token))
            {
                user.Token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            }
            return user;
        }

        public static ServerUser GetUser(string userId)
        {
            return s_users.Find(u => u.UserId == userId);
        }

        public static ServerUser GetUserByNumber(int numberId)
        {
            return s_users.Find(u => u.NumberId == numberId);
        }

        /// <summary>Players who are neither the user nor a friend, nearest in stage first.</summary>
        public static List<ServerUser> GetNominations(string userId, int count)
        {
            ServerUser me = GetUser(userId);
            if (me == null)
            {
                return new List<ServerUser>();
            }
            return s_users.Where(u => u != me && GetFriend(userId, u.UserId) == null)
                .OrderBy(u => Math.Abs(u.AvailabeStage - me.AvailabeStage))
                .Take(count)
                .ToList();
        }

        /// <summary>Wipes the account's progress; the account, its friends and messages stay.</summary>
        public static bool ClearUser(string userId)
        {
            ServerUser user = GetUser(userId);
            if (user == null)
            {
                return false;
            }
            user.ClearData();
            foreach (List<ServerLevelScore> table in s_levelScores.Values)
            {
                table.RemoveAll(s => s.UserId == userId);
            }
            return true;
        }

        /// <summary>Keeps the picture and returns the address it can be fetched from.</summary>
        public static string PutHeadImage(string userId, byte[] data)
        {
            string url = BaseUrl + "heads/" + userId + "/" + (s_nextId++) + ".png";
            s_headImages[url] = data;
            return url;
        }

        /// <summary>The picture kept under that address, or null.</summary>
        public static byte[] GetHeadImage(string url)
        {
            byte[] data;
            return url != null && s_headImages.TryGetValue(url, out data) ? data : null;
        }
        #endregion

        #region friends
        public static List<ServerFriend> GetFriends(string userId)
        {
            return s_friends.Where(f => f.OwnerId == userId).ToList();
        }

        public static ServerFriend GetFriend(string ownerId, string friendId)
        {
            return s_friends.Find(f => f.OwnerId == ownerId && f.FriendId == friendId);
        }

        /// <summary>Makes the two players friends of each other; false if either list is full or they already are.</summary>
        public static bool AddFriends(string userId, string otherId)
        {
            if (userId == otherId || GetUser(userId) == null || GetUser(otherId) == null || GetFriend(userId, otherId) != null)
            {
                return false;
            }
            if (GetFriends(userId).Count >= MaxFriends || GetFriends(otherId).Count >= MaxFriends)
            {
                return false;
            }
            s_friends.Add(new ServerFriend { OwnerId = userId, FriendId = otherId });
            if (GetFriend(otherId, userId) == null)
            {
                s_friends.Add(new ServerFriend { OwnerId = otherId, FriendId = userId });
            }
            return true;
        }

        public static bool UpdateFriend(string ownerId, string friendId, DateTime requestHeartTime, DateTime requestHelpTime)
        {
            ServerFriend friend = GetFriend(ownerId, friendId);
            if (friend == null)
            {
                return false;
            }
            friend.RequestHeartTime = requestHeartTime;
            friend.RequestHelpTime = requestHelpTime;
            return true;
        }

        /// <summary>Removes ownerId's entry for friendId (one direction).</summary>
        public static bool RemoveFriend(string ownerId, string friendId)
        {
            return s_friends.RemoveAll(f => f.OwnerId == ownerId && f.FriendId == friendId) > 0;
        }
        #endregion

        #region messages
        /// <summary>Null when the receiver doesn't exist.</summary>
        public static ServerMessage SendMessage(string fromUserId, string toUserId, int type, string data)
        {
            if (GetUser(fromUserId) == null || GetUser(toUserId) == null)
            {
                return null;
            }
            ServerMessage message = new ServerMessage
            {
                Id = "m" + (s_nextId++),
                FromUserId = fromUserId,
                ToUserId = toUserId,
                Type = type,
                Data = data ?? string.Empty,
            };
            s_messages.Add(message);
            return message;
        }

        /// <summary>Messages to the user, newest first.</summary>
        public static List<ServerMessage> GetMessages(string userId)
        {
            List<ServerMessage> messages = s_messages.Where(m => m.ToUserId == userId).ToList();
            messages.Reverse();
            return messages;
        }

        /// <summary>Whether fromUserId has a message of this type to toUserId that is not answered yet.</summary>
        public static bool HasOpenMessage(string fromUserId, string toUserId, int type)
        {
            return s_messages.Exists(m => m.FromUserId == fromUserId && m.ToUserId == toUserId && m.Type == type && !m.IsFinished);
        }

        /// <summary>Marks the message read and answered.</summary>
        public static bool FinishMessage(string messageId)
        {
            ServerMessage message = s_messages.Find(m => m.Id == messageId);
            if (message == null)
            {
                return false;
            }
            message.IsRead = true;
            message.IsFinished = true;
            return true;
        }

        public static bool DeleteMessage(string messageId)
        {
            return s_messages.RemoveAll(m => m.Id == messageId) > 0;
        }
        #endregion

        #region comments
        /// <summary>The writer's name and head are taken from the account at this moment.</summary>
        public static ServerComment AddComment(string topic, string userId, string text, int score, int rank)
        {
            ServerUser user = GetUser(userId);
            if (user == null || string.IsNullOrEmpty(text))
            {
                return null;
            }
            ServerComment comment = new ServerComment
            {
                Id = "c" + (s_nextId++),
                Topic = topic,
                UserId = userId,
                DisplayName = user.DisplayName,
                HeadUrl = user.HeadUrl,
                Text = text,
                Score = score,
                Rank = rank,
                CreateTime = DateTime.Now,
            };
            s_comments.Add(comment);
            return comment;
        }

        /// <summary>Comments under the topic, newest first.</summary>
        public static List<ServerComment> GetComments(string topic)
        {
            List<ServerComment> comments = s_comments.Where(c => c.Topic == topic).ToList();
            comments.Reverse();
            return comments;
        }

        public static bool LikeComment(string topic, string commentId)
        {
            ServerComment comment = s_comments.Find(c => c.Topic == topic && c.Id == commentId);
            if (comment == null)
            {
                return false;
            }
            comment.Sentiment++;
            return true;
        }
        #endregion

        #region level scores
        /// <summary>Keeps the better of the stored and the given result (stars first, then score).</summary>
        public static void SetLevelScore(string table, string userId, int score, int star)
        {
            List<ServerLevelScore> scores;
            if (!s_levelScores.TryGetValue(table, out scores))
            {
                scores = new List<ServerLevelScore>();
                s_levelScores[table] = scores;
            }
            ServerLevelScore entry = scores.Find(s => s.UserId == userId);
            if (entry == null)
            {
                scores.Add(new ServerLevelScore { UserId = userId, Score = score, Star = star });
            }
            else if (star > entry.Star || (star == entry.Star && score > entry.Score))
            {
                entry.Score = score;
                entry.Star = star;
            }
        }

        /// <summary>The best results of the table, at most count of them.</summary>
        public static List<ServerLevelScore> GetLevelScores(string table, int count)
        {
            List<ServerLevelScore> scores;
            if (!s_levelScores.TryGetValue(table, out scores))
            {
                return new List<ServerLevelScore>();
            }
            return scores.OrderByDescending(s => s.Star).ThenByDescending(s => s.Score).Take(count).ToList();
        }
        #endregion

        #region challenge rooms
        public static List<ServerRoom> GetRooms()
        {
            return new List<ServerRoom>(s_rooms);
        }

        /// <summary>
        /// Moves the player into the room (0 = the open room with most free places) and returns it;
        /// null when the room is closed, full or unknown.
        /// </summary>
        public static ServerRoom JoinRoom(string userId, int roomId)
        {
            ServerUser user = GetUser(userId);
            if (user == null)
            {
                return null;
            }
            ServerRoom room;
            if (roomId == 0)
            {
                room = s_rooms.Where(r => r.State != 0 && r.Members.Count < r.Capacity)
                    .OrderByDescending(r => r.Capacity - r.Members.Count).FirstOrDefault();
            }
            else
            {
                room = s_rooms.Find(r => r.RoomId == roomId);
            }
            if (room == null || room.State == 0 || (room.Members.Count >= room.Capacity && !room.Members.Contains(userId)))
            {
                return null;
            }
            foreach (ServerRoom other in s_rooms)
            {
                other.Members.Remove(userId);
            }
            room.Members.Add(userId);
            user.ChallengeRoomId = room.RoomId;
            return room;
        }

        public static List<ServerUser> GetRoomMembers(int roomId)
        {
            ServerRoom room = s_rooms.Find(r => r.RoomId == roomId);
            if (room == null)
            {
                return new List<ServerUser>();
            }
            return room.Members.Select(GetUser).Where(u => u != null).ToList();
        }

        /// <summary>The player's score in the month's challenge ranking (0 when none).</summary>
        public static int GetMonthScore(string userId, int month)
        {
            int score;
            return s_monthScores.TryGetValue(userId + ":" + month, out score) ? score : 0;
        }

        public static void SetMonthScore(string userId, int month, int score)
        {
            s_monthScores[userId + ":" + month] = score;
        }
        #endregion

        /// <summary>Records a phone-fare prize to be paid out; false for an unknown player, empty number or no money.</summary>
        public static bool AddPhoneFareReward(string userId, string phoneNumber, int money)
        {
            if (GetUser(userId) == null || string.IsNullOrEmpty(phoneNumber) || money <= 0)
            {
                return false;
            }
            s_phoneFareRewards.Add(new ServerPhoneFareReward { UserId = userId, PhoneNumber = phoneNumber, Money = money, CreateTime = DateTime.Now });
            return true;
        }
    }
}
