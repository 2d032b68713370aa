using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// The player on this device. The fields are filled from DB by the loading code (mostly
/// Match3Application.LoadLocalData) and written back under the same keys by the code that
/// changes them; the methods here keep the values they own (scores, daily flags, VIP, statistics)
/// in DB themselves.
/// </summary>
public class LocalUser
{
    public static LocalUser Current { get; private set; } = new LocalUser();

    public string DisplayName;
    public string LocalHead;
    public int Coins;
    public int PetPoint;
    public int Reputation;
    public int Sentiment;
    public int SentimentChance;

    public int StageAvailableCount;
    public int FinishedStageCount;
    public int CurStageNum;
    public int StageFTUEFinished;
    public int NeedMoveHeadToNextStage;
    public int[] StageStars;
    public int[] StageScores;
    public int[] StageEggState;
    public int[] RiddleStars;
    public int[] RiddleScores;
    public int TotalStep;

    public int CurMission;
    public int CurMissionProgress;
    public int[] GuildRewardState;
    public int[] MapGuildRewardState;
    public int[] HasBuyGiftBags;
    public int[] HasPassedChallenge;
    public int ChallengeTakePetCount;
    public int LastClickChallengeStartDay;
    public int LastOpenChallengeUIDay;

    public int LastLoginDay;
    public int LastLoginToServerDay;
    public int LoginCountToday;
    public int ContinuousLoginCount;

    /// <summary>
    /// Date stamp (yyMMdd) of the last daily reward claimed, 0 before the first.
    /// </summary>
    public int DailyGetRewardDay;

    /// <summary>
    /// Number of the day last claimed in the daily reward run (0 for the first day).
    /// </summary>
    public int DailyRewardedDay;

    /// <summary>
    /// Day number (days since year 1) the VIP purchase started, 0 when never bought.
    /// </summary>
    public int VipStartDay;
    public int VipRewardedDay;
    public int VipGetRewardDay;

    public long LastWatchChallengeVideoTick;
    public long LastWatchFreeCoinsVideoTick;
    public long LastWatchGiftTick;
    public long LastWatchHeartVideoTick;

    /// <summary>
    /// The free items as saved under "FreeItems"; GameUserItemManager reads and writes it.
    /// </summary>
    public string FreeItems;

    public float HardScore;
    public int[] HardScoresCountArray;
    public float PayScore;
    public int[] PayScoresCountArray;

    public int IAPTest_UseCoinsIn1_15;
    public int IAPTest_UseCoinsIn16_30;
    public int IAPTest_UseCoinsIn31_40;
    public int IAPTest_FailedCount1_15;
    public int IAPTest_FailedCount16_30;
    public int IAPTest_StepChange;
    public bool IAPTest_HideAd;

    public int ActivityLevelStartTime;
    public int[] ActivityLevelRewardGet;
    public int ActivityMissionGet;
    public int ActivityPhoneFareProgress;
    public int OpenActivityPhoneFare;

    public int TreeCurrentLayer;
    public int[] TreeSelectedState;
    public int[] TreeRebirthState;
    public string TreeRewardState;
    public string TreeRewardTime;
    public string TreeFunctionState;

    /// <summary>
    /// Set by InitStatisticsData; null until the saved statistics are read.
    /// </summary>
    public GameStatistics GameStatistics { get; private set; }

    /// <summary>
    /// Stars of all stages, as counted by the last SumStars.
    /// </summary>
    public int TotalStar { get; private set; }

    /// <summary>
    /// Sub-levels passed in each riddle level (each has three, kept in RiddleStars).
    /// </summary>
    public int[] RiddleProgress
    {
        get
        {
            return SumRiddles(star => star > 0 ? 1 : 0);
        }
    }

    /// <summary>
    /// Stars won in each riddle level; its reward boxes open as these grow.
    /// </summary>
    public int[] RiddleRewardProgress
    {
        get
        {
            return SumRiddles(star => star);
        }
    }

    private int[] SumRiddles(Func<int, int> countStar)
    {
        if (RiddleStars == null)
        {
            return null;
        }
        int[] sums = new int[RiddleStars.Length / 3];
        for (int i = 0; i < sums.Length; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                sums[i] += countStar(RiddleStars[i * 3 + j]);
            }
        }
        return sums;
    }

    public void SumStars()
    {
        TotalStar = StageStars == null ? 0 : StageStars.Sum();
    }

    /// <summary>
    /// Reads the statistics saved as JSON under "GameStatistics"; empty text starts new ones.
    /// </summary>
    public void InitStatisticsData(string json)
    {
        GameStatistics statistics = null;
        if (!string.IsNullOrEmpty(json))
        {
            statistics = JsonConvert.DeserializeObject<GameStatistics>(json,
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        }
        GameStatistics = statistics ?? new GameStatistics();
    }

    /// <summary>
    /// True while today's daily reward is not claimed. day is the number of the day in the run:
    /// the one to claim now, or the one claimed today.
    /// </summary>
    public bool CanGetDailyReward(out int day)
    {
        DateTime today = GameEnviroment.Instance.OffLineMode ? GlobalVars.TimeNow : GlobalVars.ServerTime;
        int todayStamp = today.Year % 100 * 10000 + today.Month * 100 + today.Day;
        if (DailyGetRewardDay == todayStamp)
        {
            day = DailyRewardedDay;
            return false;
        }
        day = DailyGetRewardDay == 0 ? 0 : DailyRewardedDay + 1;
        return true;
    }

    /// <summary>
    /// True the first time a flag is checked on a day (the flags are kept under "EveryDayFlag",
    /// which the login code deletes on a new day), false after.
    /// </summary>
    public bool CheckEveryDayFlag(string flag)
    {
        if (HasEveryDayFlag(flag))
        {
            return false;
        }
        List<string> flags = new List<string>(DB.GetStringArray("EveryDayFlag"));
        flags.Add(flag);
        DB.SetStringArray("EveryDayFlag", flags.ToArray());
        return true;
    }

    private bool HasEveryDayFlag(string flag)
    {
        return Array.IndexOf(DB.GetStringArray("EveryDayFlag"), flag) >= 0;
    }

    /// <summary>
    /// The user may like another user once a day.
    /// </summary>
    public bool CanSentiment(string userId)
    {
        return !HasEveryDayFlag("Sentiment" + userId);
    }

    public void SaveSentimentRecord(string userId)
    {
        CheckEveryDayFlag("Sentiment" + userId);
    }

    public void ChangeHardScore(HardScores reason)
    {
        CapsConfig.ScoreValue score;
        if (CapsConfig.Instance.HardScoresMap.TryGetValue(reason, out score))
        {
            HardScore += score.val;
        }
        HardScoresCountArray[(int)reason]++;
        DB.SetFloat("HardScore", HardScore);
        DB.SetIntArray("HardScoresCountArray", HardScoresCountArray);
    }

    /// <summary>
    /// Adds the reason's value to PayScore, once per unit of amount when one is given (the money
    /// paid for Buy).
    /// </summary>
    public void ChangePayScore(PayScores reason, int amount = 0)
    {
        CapsConfig.ScoreValue score;
        if (CapsConfig.Instance.PayScoresMap.TryGetValue(reason, out score))
        {
            PayScore += score.val * Math.Max(1, amount);
        }
        PayScoresCountArray[(int)reason]++;
        DB.SetFloat("PayScore", PayScore);
        DB.SetIntArray("PayScoresCountArray", PayScoresCountArray);
    }

    /// <summary>
    /// VIP days left after today (0 on the last day), or -1 when the user is not VIP. A purchase
    /// lasts one day per row of the VIP rewards table.
    /// </summary>
    public int GetVipDays()
    {
        if (VipStartDay == 0 || CapsConfig.Instance == null || CapsConfig.Instance.VipRewardsMap == null)
        {
            return -1;
        }
        int left = VipStartDay + CapsConfig.Instance.VipRewardsMap.Count - 1 - Today();
        return left >= 0 ? left : -1;
    }

    /// <summary>
    /// Starts (or restarts) the VIP days from today.
    /// </summary>
    public void StartVIP()
    {
        VipStartDay = Today();
        VipRewardedDay = 0;
        DB.SetInt("VipStartDay", VipStartDay);
        DB.SetInt("VipRewardedDay", VipRewardedDay);
    }

    private static int Today()
    {
        return (int)(GlobalVars.ServerTime.Date.Ticks / TimeSpan.TicksPerDay);
    }
}
