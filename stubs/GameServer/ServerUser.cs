// Stands in for the game's server: one player's account as the server keeps it (identity, progress, public profile, challenge record).
using System.Collections.Generic;

namespace GameServer
{
    public class ServerUser
    {
        public string UserId;
        /// <summary>The short id players type to add a friend; numbers start above 10000.</summary>
        public int NumberId;
        public string DeviceId;
        public string Token;
        /// <summary>The game's own account kind, kept as the number the game sends.</summary>
        public int UserType;
        public string DisplayName = "User";
        public string HeadUrl = string.Empty;

        /// <summary>The player's own saved values ("customer data"), by key.</summary>
        public Dictionary<string, int> CustomerData = new Dictionary<string, int>();

        // Public profile, read by friends, rankings and other players' info windows.
        public int AvailabeStage;
        public int FinishedStageCount;
        public int[] Scores = new int[0];
        public int[] Stars = new int[0];
        public string Pets = string.Empty;
        public int Sentiment;

        // Hearts taken from and sent to friends on the day kept in CustomerData.
        public int FriendHeart;
        public int SendFriendHeart;

        // Challenge record: ChallengeScore packs the finished level at 10,000,000 per level.
        public int ChallengeRoomId;
        public string ChallengeDay = string.Empty;
        public int ChallengeLevel = -1;
        public int ChallengeScore;
        public int ChallengeRank;
        public int ChallengeCount;
        public int ChallengeReputation;
        public int ChallengeFriendPoint;
        public int PeriodRankScore;

        /// <summary>Puts progress, profile numbers and the challenge record back to a new account's.</summary>
        internal void ClearData()
        {
            CustomerData.Clear();
            AvailabeStage = 0;
            FinishedStageCount = 0;
            Scores = new int[0];
            Stars = new int[0];
            Pets = string.Empty;
            FriendHeart = 0;
            SendFriendHeart = 0;
            ChallengeDay = string.Empty;
            ChallengeLevel = -1;
            ChallengeScore = 0;
            ChallengeRank = 0;
            ChallengeCount = 0;
            ChallengeReputation = 0;
            ChallengeFriendPoint = 0;
            PeriodRankScore = 0;
        }
    }
}
