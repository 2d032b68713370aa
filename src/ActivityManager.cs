/*
 * Reads the activity configuration tables once and keeps each player's activity state in DB keys.
 * That state covers the seven-day stage rewards, timed activities, the daily challenge, the
 * lucky-draw wheel, the phone fare steps and the activity missions. The constructor registers the
 * single instance and runs OnCreate. OnCreate reads every config table before restoring saved
 * state, because several saved arrays are sized from config counts. Timed activities become
 * visible to the IsTimeActivityAvailable family only after InitTimeActivity has registered them in
 * m_timeActivities. Every time check uses the server time returned by Now().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// 活动管理器。
/// </summary>
public class ActivityManager : BaseManager
{
    /// <summary>
    /// One progress counter per activity mission, matched to MissionActivities by index. OnCreate
    /// replaces this array with the one saved under "ActivityMissionProgress", asking for three
    /// slots.
    /// </summary>
    public int[] ActivityMissionProgress = new int[3];

    /// <summary>
    /// Only one instance may exist: a second construction throws while Singleton is still set.
    /// Reload clears Singleton first so that a fresh instance can register.
    /// </summary>
    public ActivityManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Builds a replacement instance that becomes Singleton through the constructor. The new
    /// instance re-reads all config files and saved state; this instance's lists are left behind.
    /// </summary>
    public override void Reload()
    {
        Singleton = null;
        new ActivityManager();
    }

    public static ActivityManager Singleton
    {
        get;
        private set;
    }
    /// <summary>
    /// Total draws ever made, persisted under "ActivityLuckyDrawTimes". It is compared against gift
    /// thresholds and is not reset in this class.
    /// </summary>
    public int LuckyDrawTimes { get; private set; }
    /// <summary>
    /// Paid draws made today. CheckLuckyDrawActivityDate resets it on a new day, and LuckyDraw uses
    /// it to index the coin price table.
    /// </summary>
    public int LukyDrawPayedTimes { get; private set; }
    /// <summary>
    /// Free draws waiting to be used. A new day adds one without clearing the old ones, and a "draw
    /// again" slot also adds one.
    /// </summary>
    public int LuckyDrawFreeChance { get; private set; }
    public int LuckyDrawFriendHelpCount { get; private set; }
    /// <summary>
    /// Activities in config row order. Lookups by id use id - 1 as the index, so they only find the
    /// right entry when row n carries id n.
    /// </summary>
    private List<Activity> m_activities = new List<Activity>();
    /// <summary>
    /// One entry per day of the seven-day reward; day n is stored at index n - 1.
    /// </summary>
    private List<ActivityLevel> m_levelActivities = new List<ActivityLevel>();
    /// <summary>
    /// Daily challenge definitions keyed by their config id. m_dailyActivities maps a short date
    /// string to one of these ids.
    /// </summary>
    private Dictionary<int, ActivityDailyData> m_dailyActivityDatas = new Dictionary<int, ActivityDailyData>();
    private Dictionary<string, int> m_dailyActivities = new Dictionary<string, int>();
    private List<ActivityLuckyDrawReward> m_luckyDrawRewards = new List<ActivityLuckyDrawReward>();
    private List<ActivityLuckyDrawGift> m_luckyDrawGifts = new List<ActivityLuckyDrawGift>();
    private List<ActivityLuckyDrawRand> m_luckyDrawRand = new List<ActivityLuckyDrawRand>();
    /// <summary>
    /// Reference date for ActivityLevelStartTime. That value is stored as whole seconds counted
    /// from this date.
    /// </summary>
    private readonly string startTime = "2000-1-1";
    /// <summary>
    /// Activity id to the end time given to this player when the activity was first seen running.
    /// Persisted by SaveActivityTimeData under "ActivityTimeDate".
    /// </summary>
    private Dictionary<int, System.DateTime> m_timeActivityDate = new Dictionary<int, DateTime>();
    /// <summary>
    /// Filled only by InitTimeActivity. Because it is keyed by type, a later activity of the same
    /// type replaces an earlier one.
    /// </summary>
    private Dictionary<ActivityType, ActivityTime> m_timeActivities = new Dictionary<ActivityType, ActivityTime>();   // key是类型
    public List<ActivityPhoneFare> PhoneFareActivities { get; private set; }
    public List<MissionManager.MissionData> MissionActivities { get; private set; }
    public int PhoneFareActivityChallengeRank { get; set; }
    /// <summary>
    /// Slot count requested for the saved seven-day arrays.
    /// </summary>
    public static readonly int MAX_LEVEL = 7;
    /// <summary>
    /// 1 when that day was bought back with coins. A bought-back day stays claimable and viewable
    /// after it has passed.
    /// </summary>
    private int[] m_levelRestart;
    /// <summary>
    /// 1 when that day's reward is unlocked and not yet claimed. Claiming sets it back to 0.
    /// </summary>
    private int[] m_levelCanGet;

    // 记录幸运转盘礼品领取状态
    private int[] m_luckyDrawGiftState;

    // 当前幸运转盘里的随机序号
    private int m_luckyDrawRandIndex;

    // 当前幸运转盘第二次随机的序号
    private int m_luckyDrawRandSecIndex;

    /// <summary>
    /// Exposes the predefined lucky-draw sequences that LuckyDrawRand walks through.
    /// </summary>
    public List<ActivityLuckyDrawRand> LuckyDrawRandSec
    {
        get { return m_luckyDrawRand; }
        private set { }
    }

    // 活动执行到
    public ActivityPhoneFare CurrentPhoneFareActivity
    {
        // Returns the step at the player's saved progress index. For example, with three
        // configured steps and progress 3 it returns null, as it also does when the phone fare
        // activity is closed in config.
        get
        {
            if (false == IsPhoneFareActivityOpen)
            {
                return null;
            }
            if (LocalUser.Current.ActivityPhoneFareProgress >= PhoneFareActivities.Count)
            {
                return null;
            }
            var cur = PhoneFareActivities[LocalUser.Current.ActivityPhoneFareProgress];
            return cur;
        }
        private set { }
    }
    /// <summary>
    /// Set from the isOpen flag of the PHONE_FARE row in ReadConfig. If several such rows exist,
    /// the last one read wins.
    /// </summary>
    public bool IsPhoneFareActivityOpen
    {
        get;
        private set;
    }

    /// <summary>
    /// One flag per activity: 0 means the player has not yet seen it, 1 means seen. Indexed by id -
    /// 1.
    /// </summary>
    private int[] m_newActivityState;

    /// <summary>
    /// The order matters. Config lists must exist before RefreshLevelState walks m_levelActivities,
    /// before the gift state array is sized from m_luckyDrawGifts.Count, and before the new-state
    /// array is sized from m_activities.Count.
    /// </summary>
    public void OnCreate()
    {
        ReadConfig();
        ReadLevelConfig();
        ReadDailyConfig();
        ReadLuckyDrawConfig();
        ReadPhoneFareConfig();
        ReadMissionConfig();

        // 7天登陆奖励相关
        LocalUser.Current.ActivityLevelStartTime = DB.GetInt("ActivityLevelStartTime");
        LocalUser.Current.ActivityLevelRewardGet = DB.GetIntArray("ActivityLevelRewardGet", 0, MAX_LEVEL);
        m_levelRestart = DB.GetIntArray("ActivityLevelRestart", 0, MAX_LEVEL);
        m_levelCanGet = DB.GetIntArray("ActivityLevelCanGet", 0, MAX_LEVEL);
        // Needs both level arrays loaded first. It indexes them for every configured day, so they
        // need at least as many slots as there are level rows.
        RefreshLevelState();

        // 通用时间活动
        LocalUser.Current.ActivityPhoneFareProgress = DB.GetInt("ActivityPhoneFareProgress");
        LocalUser.Current.OpenActivityPhoneFare = DB.GetInt("OpenActivityPhoneFare");
        // Only restores the saved end times. m_timeActivities stays empty until InitTimeActivity
        // is called for each activity.
        InitTimeActivities();

        // 每日活动
        InitDailyActivityData();

        // 幸运活动
        InitLukyDrawActivityData();

        // 新活动
        m_newActivityState = DB.GetIntArray("ActivityNewState", 0, m_activities.Count);

        // 活动任务活动
        LocalUser.Current.ActivityMissionGet = DB.GetInt("ActivityMissionGet");
        ActivityMissionProgress = DB.GetIntArray("ActivityMissionProgress", 0, 3);

    }
    /// <summary>
    /// Re-evaluates seven-day unlocks; for example, a finished stage can start the clock or unlock
    /// today's reward.
    /// </summary>
    public void GetNewProgress()
    {
        RefreshLevelState();
    }

    /// <summary>
    /// Whole seconds between startTime and the given time, cast to int. For example, one day after
    /// the reference date gives 86400.
    /// </summary>
    private int TimeToSec(DateTime now)
    {
        var start = System.DateTime.Parse(startTime);
        // 当前的秒数见于起始.
        var sec = (int)(now - start).TotalSeconds;
        return sec;
    }

    #region 读取配置

    /// <summary>
    /// Columns are read as follows. 0 is the id. 1 is the open flag "1". 2 is "1" for a texture
    /// icon, otherwise a sprite. 3 is the type number. 4 is the icon path and 5 the image path. 6
    /// is "start|end|minutes". 7 is the optional "preshow begin|preshow image". Underscores in
    /// dates become spaces so that a date and a time fit in one token.
    /// </summary>
    void ReadConfig()
    {
        CapsConfig.LoadConfigFile("Activity",
            (values) =>
            {
                var activity = new Activity();
                activity.id = TypeExtend.ToInt(values[0]);
                activity.isOpen = "1".Equals(values[1]);
                activity.iconType = IconType.SPRITE;
                if ("1".Equals(values[2]))
                {
                    activity.iconType = IconType.TEXTURE;
                }
                if (values.Length > 3)
                {
                    activity.type = (ActivityType)int.Parse(values[3]);
                }
                if (values.Length > 4)
                {
                    activity.iconPath = values[4];
                }
                if (values.Length > 5)
                {
                    activity.imgPath = values[5];
                }
                // Only these types get a time window, and for them column 6 must be present.
                // Without a third field, lastTime stays 0, which makes InitTimeActivity use the
                // window's end date.
                if (activity.type == ActivityType.NOLIMIT_CHALLENGE || activity.type == ActivityType.NOLIMIT_HEART
                 || activity.type == ActivityType.LUCKY_DRAW || activity.type == ActivityType.PHONE_FARE
                 || activity.type == ActivityType.MISSION)
                {
                    activity.timeParam = new ActivityTimeParam();
                    string[] _strs = values[6].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    activity.timeParam.startDate = System.DateTime.Parse(_strs[0].Replace('_', ' '));
                    activity.timeParam.endDate = System.DateTime.Parse(_strs[1].Replace('_', ' '));
                    if (_strs.Length > 2)
                    {
                        activity.timeParam.lastTime = TypeExtend.ToInt(_strs[2]);
                    }
                    // 活动预先显示时间
                    if (values.Length > 7 && !string.IsNullOrEmpty(values[7]))
                    {
                        activity.preshowParam = new ActivityPreshowParam();
                        _strs = values[7].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        activity.preshowParam.preshowBeginDate = System.DateTime.Parse(_strs[0].Replace('_', ' '));
                        activity.preshowParam.preshowImgPath = _strs[1];
                    }
                }

                // The phone fare open state is kept on its own because CurrentPhoneFareActivity
                // checks it without looking up the activity row.
                if (activity.type == ActivityType.PHONE_FARE)
                {
                    IsPhoneFareActivityOpen = activity.isOpen;
                }
                m_activities.Add(activity);
            });
    }

    /// <summary>
    /// Row order is day order. Column 0 is not read. level is the finished-stage count needed to
    /// unlock the day, and restartGold is the coin price to buy a missed day back.
    /// </summary>
    void ReadLevelConfig()
    {
        CapsConfig.LoadConfigFile("ActivityLevel",
            (values) =>
            {
                var actLevel = new ActivityLevel();
                actLevel.level = values[1].ToInt();
                actLevel.restartGold = values[2].ToInt();
                actLevel.rewards = CapsConfig.TranslateStrToRewards(values[3]);
                m_levelActivities.Add(actLevel);
            });
    }

    /// <summary>
    /// Mode codes 1, 2 and 3 map to normal, challenge and riddle; any other code is ignored. nums
    /// lists progress thresholds, and column 4 holds one reward set per threshold, separated by
    /// "|". A repeated id makes Dictionary.Add throw.
    /// </summary>
    void ReadDailyConfig()
    {
        CapsConfig.LoadConfigFile("ActivityDailyData",
            (values) =>
            {
                var data = new ActivityDailyData();
                data.id = TypeExtend.ToInt(values[0]);
                var modes = CapsConfig.ParseStringToIntArray(values[1]);
                for (int i = 0; i < modes.Length; ++i)
                {
                    if (modes[i] == 1)
                    {
                        data.gameModes.Add(TAppFlow.GameMode_Normal);
                    }
                    else if (modes[i] == 2)
                    {
                        data.gameModes.Add(TAppFlow.GameMode_Challenge);
                    }
                    else if (modes[i] == 3)
                    {
                        data.gameModes.Add(TAppFlow.GameMode_Riddle);
                    }
                }
                data.color = (TBlockColor)TypeExtend.ToInt(values[2]);
                data.nums = CapsConfig.ParseStringToIntArray(values[3]);
                var rewardsStr = values[4].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var rewardStr in rewardsStr)
                {
                    var rewards = CapsConfig.TranslateStrToRewards(rewardStr);
                    data.rewards.Add(rewards);
                }
                m_dailyActivityDatas.Add(data.id, data);
            });
        // Schedule rows map a date to a daily id. Keys are stored with ToShortDateString so that
        // GetCurrentDailyActivity can match today in the same format. A repeated date throws.
        CapsConfig.LoadConfigFile("ActivityDaily",
            (values) =>
            {
                var date = System.DateTime.Parse(values[0]);
                var id = TypeExtend.ToInt(values[1]);
                m_dailyActivities.Add(date.ToShortDateString(), id);
            });
    }

    /// <summary>
    /// Reward rows carry a relative weight. A reward text starting with "again" marks a free redraw
    /// slot with no rewards and no path. Gift rows give the total draw count needed. Rand rows hold
    /// a fixed sequence of slot numbers, and LuckyDrawRand subtracts one from each value it
    /// returns.
    /// </summary>
    void ReadLuckyDrawConfig()
    {
        CapsConfig.LoadConfigFile("ActivityLuckyDrawReward",
            (values) =>
            {
                var data = new ActivityLuckyDrawReward();
                data.weight = TypeExtend.ToInt(values[0]);
                if (values[1].StartsWith("again"))
                {
                    data.isDrawAgain = true;
                }
                else
                {
                    data.rewards = CapsConfig.TranslateStrToRewards(values[1]);
                    if (values.Length > 2)
                    {
                        data.path = values[2];
                    }
                }
                m_luckyDrawRewards.Add(data);
            });
        CapsConfig.LoadConfigFile("ActivityLuckyDrawGift",
            (values) =>
            {
                var data = new ActivityLuckyDrawGift();
                data.time = TypeExtend.ToInt(values[0]);
                data.rewards = CapsConfig.TranslateStrToRewards(values[1]);
                m_luckyDrawGifts.Add(data);
            });
        CapsConfig.LoadConfigFile("ActivityLuckyDrawRand",
            (values) =>
            {
                var data = new ActivityLuckyDrawRand();
                data.sec = CapsConfig.ParseStringToIntArray(values[0]);
                m_luckyDrawRand.Add(data);
            });
    }
    /// <summary>
    /// Rows are completed in file order, with ActivityPhoneFareProgress as the index of the current
    /// one. Column 1 is the step type and column 2 its target, or the maximum rank for
    /// CHALLENGE_RANK.
    /// </summary>
    void ReadPhoneFareConfig()
    {
        PhoneFareActivities = new List<ActivityPhoneFare>();
        CapsConfig.LoadConfigFile("ActivityPhoneFare",
            (values) =>
            {
                var act = new ActivityPhoneFare();
                act.type = (ActivityPhoneFareType)TypeExtend.ToInt(values[1]);
                act.param = TypeExtend.ToInt(values[2]);
                PhoneFareActivities.Add(act);
            });
    }

    /// <summary>
    /// Row i pairs with ActivityMissionProgress[i], which OnCreate loads with three slots.
    /// </summary>
    void ReadMissionConfig()
    {
        MissionActivities = new List<MissionManager.MissionData>();
        CapsConfig.LoadConfigFile("ActivityMission",
            (values) =>
            {
                var mission = MissionManager.ReadMissionData(values);
                MissionActivities.Add(mission);
            });
    }
    public enum ActivityType
    {
        LEVEL,                  // 7天登陆奖励
        NOLIMIT_HEART,          // 无限体力
        NOLIMIT_CHALLENGE,      // 免费挑战
        DAILY,                  // 每日限时挑战
        LUCKY_DRAW,             // 幸运转盘
        PHONE_FARE,             // 话费挑战
        MISSION,                // 挑战任务
    }
    public enum ActivityPhoneFareType
    {
        STAGE,          // 通关关卡数
        STAR,           // 收集星星数
        LOGIN,          // 登陆天数
        CHALLENGE_RANK, // 挑战赛排名
    }
    public enum IconType
    {
        SPRITE,
        TEXTURE,
    }

    /// <summary>
    /// lastTime is a length in minutes counted from the player's first sighting; 0 means the
    /// window's endDate is used instead.
    /// </summary>
    public class ActivityTimeParam
    {
        public System.DateTime startDate;
        public System.DateTime endDate;
        public int lastTime;
    }

    public class ActivityPreshowParam
    {
        public System.DateTime preshowBeginDate;
        public string preshowImgPath;
    }

    /// <summary>
    /// timeParam is set only for the timed types listed in ReadConfig. preshowParam is set only
    /// when timeParam is also set.
    /// </summary>
    public class Activity
    {
        public int id;
        public bool isOpen;
        public IconType iconType;
        public ActivityType type;
        public string iconPath;
        public string imgPath;
        public ActivityTimeParam timeParam;
        public ActivityPreshowParam preshowParam;
    }

    /// <summary>
    /// hasGot mirrors LocalUser.Current.ActivityLevelRewardGet and is refreshed by
    /// RefreshLevelState and by GetLevelReward.
    /// </summary>
    public class ActivityLevel
    {
        public int level;
        public GameRewards rewards;
        public int restartGold;
        public bool hasGot;
    }

    /// <summary>
    /// endDate is this player's personal end time, not necessarily the configured window end.
    /// </summary>
    public class ActivityTime
    {
        public ActivityType type;
        public System.DateTime endDate;
    }

    /// <summary>
    /// nums[i] is the progress needed to claim rewards[i]. Claims go in order, tracked by
    /// m_dailyActivityRewardGetProgress.
    /// </summary>
    public class ActivityDailyData
    {
        public int id;
        public TBlockColor color;
        public int[] nums;
        public HashSet<TAppFlow> gameModes = new HashSet<TAppFlow>();
        public List<GameRewards> rewards = new List<GameRewards>();
    }

    /// <summary>
    /// weight is relative to the sum of all weights. isDrawAgain rows have no rewards.
    /// </summary>
    public class ActivityLuckyDrawReward
    {
        public int weight;
        public GameRewards rewards;
        public string path;
        public bool isDrawAgain;
    }

    /// <summary>
    /// time is the total number of draws, LuckyDrawTimes, needed to claim this gift.
    /// </summary>
    public class ActivityLuckyDrawGift
    {
        public int time;
        public GameRewards rewards;
    }

    public class ActivityLuckyDrawRand
    {
        public int[] sec;
    }

    public class ActivityPhoneFare
    {
        public ActivityPhoneFareType type;
        public int param;
    }

    /// <summary>
    /// 需要日期切换的通用限时活动
    /// </summary>
    public void InitTimeActivities()
    {
        // Parses the "id,date|id,date|" text written by SaveActivityTimeData, skipping the empty
        // piece after the trailing "|". Both sides use the current culture's date format. A
        // repeated id throws from Add.
        if (DB.HasKey("ActivityTimeDate"))
        {
            var datesStr = DB.GetString("ActivityTimeDate");
            var dateIdStrs = datesStr.Split('|');
            for (int i = 0; i < dateIdStrs.Length; i++)
            {
                if (!string.IsNullOrEmpty(dateIdStrs[i]))
                {
                    var dateIdStr = dateIdStrs[i].Split(',');
                    var id = TypeExtend.ToInt(dateIdStr[0]);
                    var date = System.DateTime.Parse(dateIdStr[1]);
                    m_timeActivityDate.Add(id, date);
                }
            }
        }
    }

    /// <summary>
    /// Gives a player a personal end time the first time the activity is seen inside its
    /// start-to-end window, then persists it. For example, with lastTime 120, first seen at 10:00,
    /// it ends at 12:00 even if the window runs longer. An id that already has a time is never
    /// given a new one, so an expired personal window does not reopen. Any activity with a time is
    /// then registered by type.
    /// </summary>
    public void InitTimeActivity(Activity activity)
    {
        var now = Now();
        if (activity.isOpen && activity.timeParam != null)
        {
            var timeParam = activity.timeParam;
            if (false == m_timeActivityDate.ContainsKey(activity.id) && now.CompareTo(timeParam.startDate) >= 0 && now.CompareTo(timeParam.endDate) <= 0)
            {
                if (timeParam.lastTime == 0)
                {
                    m_timeActivityDate[activity.id] = timeParam.endDate;
                }
                else
                {
                    m_timeActivityDate[activity.id] = now.AddMinutes(timeParam.lastTime);
                }
                SaveActivityTimeData();
            }
            if (m_timeActivityDate.ContainsKey(activity.id))
            {
                var actTime = new ActivityTime();
                actTime.type = activity.type;
                actTime.endDate = m_timeActivityDate[activity.id];
                m_timeActivities[actTime.type] = actTime;
            }
        }
    }

    /// <summary>
    /// True only for an open timed activity the player hasn't started yet, while now is inside its
    /// window. Phone fare also requires FinishedStageCount to reach
    /// CustomConfig.OpenActivityPhoneFareStage.
    /// </summary>
    public bool IsTimeActivityCanStart(Activity activity)
    {
        var now = Now();
        if (activity.isOpen && activity.timeParam != null)
        {
            if (activity.type == ActivityType.PHONE_FARE && LocalUser.Current.FinishedStageCount < CustomConfig.OpenActivityPhoneFareStage)
            {
                return false;
            }

            if (false == m_timeActivityDate.ContainsKey(activity.id) && now.CompareTo(activity.timeParam.startDate) >= 0 && now.CompareTo(activity.timeParam.endDate) <= 0)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region 每日活动相关
    /// <summary>
    /// Today's daily challenge progress. It is reset to 0 when the day changes.
    /// </summary>
    private int m_dailyActivityProgress;
    /// <summary>
    /// Short date string of the day the progress belongs to; compared against today by
    /// CheckDailyActivityDate.
    /// </summary>
    private string m_dailyActivityDate;

    /// <summary>
    /// Index of the next daily reward to claim, which is also the count already claimed today.
    /// </summary>
    private int m_dailyActivityRewardGetProgress;

    /// <summary>
    /// Restores the saved values, then CheckDailyActivityDate clears them if they belong to an
    /// earlier day.
    /// </summary>
    private void InitDailyActivityData()
    {
        if (DB.HasKey("ActivityDailyProgress"))
        {
            m_dailyActivityProgress = DB.GetInt("ActivityDailyProgress");
        }
        if (DB.HasKey("ActivityDailyDate"))
        {
            m_dailyActivityDate = DB.GetString("ActivityDailyDate");
        }
        if (DB.HasKey("ActivityRewardGetProgress"))
        {
            m_dailyActivityRewardGetProgress = DB.GetInt("ActivityRewardGetProgress");
        }
        CheckDailyActivityDate();
    }
    /// <summary>
    /// 检查幸运礼包当天，每天至少送一次
    /// </summary>
    public void CheckLuckyDrawActivityDate()
    {
        // When lucky draw isn't registered or the wheel switch GlobalVars.OpenWheel is 0, it
        // returns without reading or writing anything, so no daily chance is granted.
        if (false == IsTimeActivityAvailable(ActivityType.LUCKY_DRAW))
        {
            return;
        }
        if (DB.HasKey("ActivityLuckyDrawChance"))
        {
            LuckyDrawFreeChance = DB.GetInt("ActivityLuckyDrawChance");
        }
        // Dates are compared as short date strings. On a new day, or with no saved date, one free
        // chance is added on top of any left over, and the paid count returns to 0 so prices start
        // again from the first entry.
        var now = Now().ToShortDateString();
        {
            var date = DB.GetString("ActivityLuckyDrawDate");
            if (string.IsNullOrEmpty(date) || !now.Equals(date))
            {
                ++LuckyDrawFreeChance;
                DB.SetInt("ActivityLuckyDrawChance", LuckyDrawFreeChance);
                LukyDrawPayedTimes = 0;
                DB.SetInt("ActivityLuckyDrawPayedTimes", LukyDrawPayedTimes);
            }
            DB.SetString("ActivityLuckyDrawDate", now);
        }
    }

    /// <summary>
    /// A missing index key becomes -1, meaning no predefined sequence is in progress, so the next
    /// LuckyDrawRand call picks a new one.
    /// </summary>
    private void InitLukyDrawActivityData()
    {
        CheckLuckyDrawActivityDate();
        m_luckyDrawGiftState = DB.GetIntArray("ActivityLuckyDrawGiftState", 0, m_luckyDrawGifts.Count);
        if (DB.HasKey("ActivityLukyDrawRandIndex"))
        {
            m_luckyDrawRandIndex = DB.GetInt("ActivityLukyDrawRandIndex");
        }
        else
        {
            m_luckyDrawRandIndex = -1;
        }
        if (DB.HasKey("ActivityLukyDrawRandSecIndex"))
        {
            m_luckyDrawRandSecIndex = DB.GetInt("ActivityLukyDrawRandSecIndex");
        }
        else
        {
            m_luckyDrawRandSecIndex = -1;
        }
        LukyDrawPayedTimes = DB.GetInt("ActivityLuckyDrawPayedTimes");
        LuckyDrawTimes = DB.GetInt("ActivityLuckyDrawTimes");
    }

    /// <summary>
    /// Rewrites every assigned end time as "id,date|" using the default DateTime text.
    /// InitTimeActivities reads this format back.
    /// </summary>
    private void SaveActivityTimeData()
    {
        var writeStr = new System.Text.StringBuilder();
        foreach (var pair in m_timeActivityDate)
        {
            writeStr.Append(pair.Key.ToString());
            writeStr.Append(",");
            writeStr.Append(pair.Value.ToString());
            writeStr.Append("|");
        }
        DB.SetString("ActivityTimeDate", writeStr.ToString());
    }
    #endregion

    #region 访问活动数据接口
    /// <summary>
    /// Builds the list for the activity panel. Phone fare and mission entries are skipped, and so
    /// is lucky draw while the wheel switch is 0. Untimed activities always appear. Timed ones
    /// appear from their preshow begin, or from their start when there is no preshow, until their
    /// end date inclusive.
    /// </summary>
    public List<Activity> GetOpenedActivitiesData()
    {
        var now = Now();
        var availableActivities = new List<Activity>();
        for (int i = 0; i < m_activities.Count; ++i)
        {
            var activity = m_activities[i];
            if (activity.isOpen)
            {
                //预显示入口转移到GameScene菜单栏
                if (activity.type == ActivityType.PHONE_FARE || activity.type == ActivityType.MISSION)
                {
                    continue;
                }

                if (activity.type == ActivityType.LUCKY_DRAW && GlobalVars.OpenWheel == 0)
                {
                    continue;
                }
                if (activity.timeParam == null)
                {
                    availableActivities.Add(activity);
                }
                else
                {
                    if (now.CompareTo(activity.timeParam.endDate) <= 0)
                    {
                        if (activity.preshowParam != null)
                        {
                            if (now.CompareTo(activity.preshowParam.preshowBeginDate) >= 0)
                            {
                                availableActivities.Add(activity);
                            }
                        }
                        else if (now.CompareTo(activity.timeParam.startDate) >= 0)
                        {
                            availableActivities.Add(activity);
                        }
                    }
                }
            }
        }
        return availableActivities;
    }

    /// <summary>
    /// day is 1-based; anything outside 1 to the number of level rows gives null.
    /// </summary>
    public ActivityLevel GetLevelData(int day)
    {
        if (day <= 0 || day > m_levelActivities.Count)
        {
            return null;
        }
        return m_levelActivities[day - 1];
    }
    /// <summary>
    /// All activity timing uses server time, not the device clock.
    /// </summary>
    public DateTime Now()
    {
        var now = GlobalVars.ServerTime;
        return now;
    }

    /// <summary>
    /// Time left until the next server midnight, as hh:mm:ss. For example, at 22:30:15 it returns
    /// 01:29:45.
    /// </summary>
    public string GetLevelTimeRest()
    {
        var now = Now();
        var today = new System.DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
        var nextDay = today.AddDays(1);
        var rest = nextDay - now;
        return string.Format("{0:D2}:{1:D2}:{2:D2}", rest.Hours, rest.Minutes, rest.Seconds);
    }

    /// <summary>
    /// A start time of 0 means the seven-day clock hasn't started. It starts once
    /// FinishedStageCount reaches CapsConfig.Instance.OpenActivityStageNum. Before that, the
    /// current day counts from the reference date and matches no configured day.
    /// </summary>
    public void RefreshLevelState()
    {
        //开始七天活动的计时
        if (LocalUser.Current.FinishedStageCount >= CapsConfig.Instance.OpenActivityStageNum && LocalUser.Current.ActivityLevelStartTime == 0)
        {
            LocalUser.Current.ActivityLevelStartTime = TimeToSec(Now());
            DB.SetInt("ActivityLevelStartTime", LocalUser.Current.ActivityLevelStartTime);
        }

        var day = GetLevelCurrentDay();
        // Only today's entry and bought-back entries are evaluated. An unlock flag already at 1 is
        // left alone until claimed, and a past day that wasn't bought back keeps whatever flag it
        // had.
        for (int i = 0; i < m_levelActivities.Count; ++i)
        {
            m_levelActivities[i].hasGot = LocalUser.Current.ActivityLevelRewardGet[i] == 1;

            //计算每一天是否可以领取
            if (i + 1 == day || m_levelRestart[i] == 1)
            {
                //初次解锁
                if (m_levelCanGet[i] == 0)
                {
                    // Unlocks when FinishedStageCount has reached the day's level. For example,
                    // level 20 with 18 finished stages leaves the flag at 0 for now, and a later
                    // refresh on the same day can set it.
                    m_levelCanGet[i] = LocalUser.Current.FinishedStageCount < m_levelActivities[i].level ? 0 : 1;
                }
            }
        }

        //存储领取情况
        DB.SetIntArray("ActivityLevelCanGet", m_levelCanGet);
    }

    /// <summary>
    /// Refuses out-of-range days, claimed days, and days that are neither unlocked nor bought back.
    /// A bought-back day passes even while its unlock flag is 0. The claim is saved and uploaded
    /// before the fly animation, which receives cb.
    /// </summary>
    public bool GetLevelReward(int day, Transform trans, Action cb)
    {
        if (day <= 0 || day > m_levelActivities.Count)
        {
            return false;
        }
        if (m_levelActivities[day - 1].hasGot)
        {
            return false;
        }
        if (m_levelCanGet[day - 1] != 1 && m_levelRestart[day - 1] != 1)
        {
            return false;
        }

        GameRewards item = m_levelActivities[day - 1].rewards;
        LocalUser.Current.ActivityLevelRewardGet[day - 1] = 1;
        m_levelCanGet[day - 1] = 0;
        m_levelActivities[day - 1].hasGot = true;
        DB.SetIntArray("ActivityLevelRewardGet", LocalUser.Current.ActivityLevelRewardGet);
        DB.SetIntArray("ActivityLevelCanGet", m_levelCanGet);
        CloudLoginManager.Instance.UploadUserData();
        HudManager.Instance.SubmitRewards("Activity", "Level");
        HudManager.Instance.PlayFlyRewards(item, trans, cb);
        return true;
    }

    /// <summary>
    /// Only a past day, earlier than the current day, that is still unclaimed can be bought back;
    /// other calls return false without cost.
    /// </summary>
    public bool LevelRestart(int day)
    {
        if (day <= 0 || day > m_levelRestart.Length)
        {
            return false;
        }

        var today = GetLevelCurrentDay();
        if (day >= today)
        {
            return false;
        }

        if (LocalUser.Current.ActivityLevelRewardGet[day - 1] == 0)
        {
            var actLevel = m_levelActivities[day - 1];
            // On success the day is flagged, saved and refreshed so RefreshLevelState can unlock
            // it. When coins are short, the no-coin popup is shown with a retry of this same call
            // as its callback, and this call returns false.
            if (PaymentManager.GetInstance().ConsumeCoins(actLevel.restartGold))
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", actLevel.restartGold, "Activity", "Restart");
                }
                m_levelRestart[day - 1] = 1;
                DB.SetIntArray("ActivityLevelRestart", m_levelRestart);
                RefreshLevelState();
                return true;
            }
            PaymentManager.GetInstance().CartType = "UIActivity";
            UINoMoreCoin.Pop(actLevel.restartGold, "ActivityLevelRestart", () =>
            {
                LevelRestart(day);
            });
        }
        return false;
    }

    /// <summary>
    /// Both times are cut to midnight by a short-date round trip, so the count is in calendar days.
    /// For example, a start at 23:50 and now at 00:10 on the next day gives day 2; the start day
    /// itself is day 1.
    /// </summary>
    public int GetLevelCurrentDay()
    {
        var now = Now();
        string today = now.ToShortDateString();
        now = System.DateTime.Parse(today);
        var sec = LocalUser.Current.ActivityLevelStartTime;
        var start = System.DateTime.Parse(startTime).AddSeconds(sec);
        string startDay = start.ToShortDateString();
        start = System.DateTime.Parse(startDay);
        var rest = now - start;
        return (int)rest.TotalDays + 1;
    }

    // 某一天是否是可以查询的, 对应的
    public bool IsLevelAvailabelByDay(int day)
    {
        if (day <= 0 || day > m_levelRestart.Length)
        {
            return false;
        }

        // A day can be viewed when it is today or when it has been bought back.
        var current = GetLevelCurrentDay();
        if (day == current)
        {
            return true;
        }

        if (m_levelRestart[day - 1] == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts days that are unlocked and not yet claimed.
    /// </summary>
    public int GetRewardCount()
    {
        int count = 0;
        for (int i = 0; i < m_levelActivities.Count; ++i)
        {
            if (m_levelCanGet[i] == 1 && false == m_levelActivities[i].hasGot)
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Reads only the unlock flag; GetLevelReward clears that flag when the day is claimed.
    /// </summary>
    public bool CanGetRewardByDay(int day)
    {
        if (day <= 0 || day > m_levelCanGet.Length)
        {
            return false;
        }
        return m_levelCanGet[day - 1] == 1;
    }

    public bool IsNoLimitHeartAvailable()
    {
        return IsTimeActivityAvailable(ActivityType.NOLIMIT_HEART);
    }

    public bool IsNoLimitChallengeAvailable()
    {
        return IsTimeActivityAvailable(ActivityType.NOLIMIT_CHALLENGE);
    }
    /// <summary>
    /// True when the type is registered, the wheel switch allows lucky draw, and now is at or
    /// before the personal end time. Start isn't checked here because registration only happens
    /// after the start.
    /// </summary>
    public bool IsTimeActivityAvailable(ActivityType type)
    {
        var now = Now();
        if (false == m_timeActivities.ContainsKey(type))
        {
            return false;
        }

        if (type == ActivityType.LUCKY_DRAW && GlobalVars.OpenWheel == 0)
        {
            return false;
        }

        if (now.CompareTo(m_timeActivities[type].endDate) <= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gives default(DateTime) when the type isn't registered.
    /// </summary>
    public DateTime GetTimeActivityEndDate(ActivityType type)
    {
        if (false == m_timeActivities.ContainsKey(type))
        {
            return new DateTime();
        }
        return m_timeActivities[type].endDate;
    }

    /// <summary>
    /// id is 1-based. It is true from the preshow begin until the start date, both ends included.
    /// timeParam is non-null here because ReadConfig only sets preshowParam inside the timed
    /// branch.
    /// </summary>
    public bool IsTimeActivityPreshow(int id)
    {
        if (id < 1 || id > m_activities.Count)
        {
            return false;
        }
        var activity = m_activities[id - 1];
        if (activity.preshowParam == null)
        {
            return false;
        }

        if (activity.type == ActivityType.LUCKY_DRAW && GlobalVars.OpenWheel == 0)
        {
            return false;
        }

        var now = Now();
        if (now.CompareTo(activity.preshowParam.preshowBeginDate) >= 0 && now.CompareTo(activity.timeParam.startDate) <= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the live list, so callers share the instance's entries.
    /// </summary>
    public List<Activity> GetActivitiesData()
    {
        return m_activities;
    }

    public Activity GetActivityData(int id)
    {
        if (id <= 0 || id > m_activities.Count)
        {
            return null;
        }
        return m_activities[id - 1];
    }

    public List<ActivityLuckyDrawGift> GetLuckyDrawGiftData()
    {
        return m_luckyDrawGifts;
    }
    public List<ActivityLuckyDrawReward> GetLuckyDrawRewardData()
    {
        return m_luckyDrawRewards;
    }

    /// <summary>
    /// Looks up today's schedule row by short date. It returns null when no row exists for today or
    /// its id has no definition.
    /// </summary>
    public ActivityDailyData GetCurrentDailyActivity()
    {
        var now = Now();
        string shortDateStr = now.ToShortDateString();
        if (m_dailyActivities.ContainsKey(shortDateStr))
        {
            int id = m_dailyActivities[shortDateStr];
            if (m_dailyActivityDatas.ContainsKey(id))
            {
                return m_dailyActivityDatas[id];
            }
        }
        return null;
    }

    public int DailyActivityProgress
    {
        get { return m_dailyActivityProgress; }
    }

    public int DailyActivityRewardProgress
    {
        get { return m_dailyActivityRewardGetProgress; }
    }

    /// <summary>
    /// Rolls the day over first. It then checks the next unclaimed threshold: for example, nums
    /// {10, 30}, one reward claimed and progress 35 gives nums[1] = 30 ≤ 35, so true.
    /// </summary>
    public bool IsDailyActivityRewardAvailable()
    {
        CheckDailyActivityDate();
        var data = GetCurrentDailyActivity();
        // 未领取进度奖励
        if (data != null && m_dailyActivityRewardGetProgress < data.nums.Length && data.nums[m_dailyActivityRewardGetProgress] <= m_dailyActivityProgress)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A day with no daily challenge counts as finished; otherwise the day is finished once every
    /// reward has been claimed.
    /// </summary>
    public bool IsDailyActivityFinished()
    {
        var current = GetCurrentDailyActivity();
        if (null == current)
        {
            return true;
        }
        return m_dailyActivityRewardGetProgress == GetCurrentDailyActivity().rewards.Count;
    }

    /// <summary>
    /// Plays the reward at the current claim index, then advances and persists the index, so each
    /// threshold is claimed once per day.
    /// </summary>
    public bool GetDailyActivityReward(Transform[] trans, Action endCb)
    {
        if (false == IsDailyActivityRewardAvailable())
        {
            return false;
        }
        var data = GetCurrentDailyActivity();
        HudManager.Instance.SubmitRewards("Activity", "Daily");
        HudManager.Instance.PlayFlyRewards(data.rewards[m_dailyActivityRewardGetProgress], trans, endCb);
        ++m_dailyActivityRewardGetProgress;
        DB.SetInt("ActivityRewardGetProgress", m_dailyActivityRewardGetProgress);
        return true;
    }

    public void AddEatBlock(TBlockColor color, int count)
    {

    }

    /// <summary>
    /// After saving it re-checks the date. CheckDailyActivityDate calls back here only when the
    /// date differs and has already stored today, so this loops at most once.
    /// </summary>
    public void SaveDailyActivityProgress()
    {
        DB.SetInt("ActivityDailyProgress", m_dailyActivityProgress);
        DB.SetString("ActivityDailyDate", m_dailyActivityDate);
        CheckDailyActivityDate();
    }

    /// <summary>
    /// A new day clears progress and the claim index and stores today as the progress date.
    /// </summary>
    private void CheckDailyActivityDate()
    {
        var now = Now();
        string shortDateStr = now.ToShortDateString();
        if (false == shortDateStr.Equals(m_dailyActivityDate))
        {
            m_dailyActivityProgress = 0;
            m_dailyActivityDate = shortDateStr;
            m_dailyActivityRewardGetProgress = 0;
            SaveDailyActivityProgress();
        }
    }

    /// <summary>
    /// The last gift row's threshold, so gift rows are expected in ascending order. At least one
    /// gift row must exist.
    /// </summary>
    public int GetLuckyDrawTotalProgress()
    {
        var gift = m_luckyDrawGifts[m_luckyDrawGifts.Count - 1];
        return gift.time;
    }

    /// <summary>
    /// Out-of-range indexes read as not claimed.
    /// </summary>
    public bool IsLukyDrawGiftGet(int index)
    {
        if (index < 0 || index >= m_luckyDrawGiftState.Length)
        {
            return false;
        }
        return m_luckyDrawGiftState[index] == 1;
    }
    /// <summary>
    /// Weighted pick over reward slots. For example, weights 5, 3, 2 give a total of 10, and a roll
    /// of 6 falls in 5 to 7, so index 1. Random.Range with ints excludes the upper bound. A total
    /// weight of 0 rolls 0, matches nothing and returns 0.
    /// </summary>
    public int LuckyDrawRandCooky()
    {
        int weight = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; ++i)
        {
            weight += m_luckyDrawRewards[i].weight;
        }
        var rand = UnityEngine.Random.Range(0, weight);

        weight = 0;
        int index = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; ++i)
        {
            if (rand >= weight && rand < weight + m_luckyDrawRewards[i].weight)
            {
                index = i;
                break;
            }
            weight += m_luckyDrawRewards[i].weight;
        }
        return index;
    }

    /// <summary>
    /// Walks a predefined sequence instead of a weighted roll. With none active, a random sequence
    /// is picked; each call returns its next entry minus one, and both indexes are saved so the
    /// sequence resumes after a restart. For example, {3, 1} returns 2, then 0, after which the
    /// next call picks a new sequence.
    /// </summary>
    public int LuckyDrawRand()
    {
        if (m_luckyDrawRandIndex == -1)
        {
            m_luckyDrawRandIndex = UnityEngine.Random.Range(0, m_luckyDrawRand.Count);
            m_luckyDrawRandSecIndex = 0;
        }
        int ret = m_luckyDrawRand[m_luckyDrawRandIndex].sec[m_luckyDrawRandSecIndex];
        ++m_luckyDrawRandSecIndex;
        if (m_luckyDrawRandSecIndex >= m_luckyDrawRand[m_luckyDrawRandIndex].sec.Length)
        {
            m_luckyDrawRandIndex = -1;
        }
        DB.SetInt("ActivityLukyDrawRandIndex", m_luckyDrawRandIndex);
        DB.SetInt("ActivityLukyDrawRandSecIndex", m_luckyDrawRandSecIndex);

        return ret - 1;
    }

    /// <summary>
    /// Spends a free chance first. Otherwise the price comes from CustomConfig.LukyDrawGold by
    /// today's paid count, held at the last entry: with {10, 20, 50}, the fourth paid draw costs
    /// 50. Both paths add one to LuckyDrawTimes. When coins are short, nothing changes and it
    /// returns false. The reward itself is granted separately by GetLuckyDrawReward.
    /// </summary>
    public bool LuckyDraw()
    {
        if (LuckyDrawFreeChance > 0)
        {
            --LuckyDrawFreeChance;
            DB.SetInt("ActivityLuckyDrawChance", LuckyDrawFreeChance);
            AddLuckyDrawTimes();
            return true;
        }

        int cost;
        if (LukyDrawPayedTimes < CustomConfig.LukyDrawGold.Length)
        {
            cost = CustomConfig.LukyDrawGold[LukyDrawPayedTimes];
        }
        else
        {
            cost = CustomConfig.LukyDrawGold[CustomConfig.LukyDrawGold.Length - 1];
        }
        if (PaymentManager.GetInstance().ConsumeCoins(cost))
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", cost, "Activity", "LuckyDraw");
            }
            ++LukyDrawPayedTimes;
            DB.SetInt("ActivityLuckyDrawPayedTimes", LukyDrawPayedTimes);
            AddLuckyDrawTimes();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Persisted right away so that gift thresholds survive a restart.
    /// </summary>
    private void AddLuckyDrawTimes()
    {
        ++LuckyDrawTimes;
        DB.SetInt("ActivityLuckyDrawTimes", LuckyDrawTimes);
    }

    /// <summary>
    /// A redraw slot adds one free chance. Any other slot is granted directly through
    /// AddRewardItem, without the fly animation used for gifts.
    /// </summary>
    public bool GetLuckyDrawReward(int index)
    {
        if (index < 0 || index >= m_luckyDrawRewards.Count)
        {
            return false;
        }
        if (m_luckyDrawRewards[index].isDrawAgain)
        {
            ++LuckyDrawFreeChance;
            DB.SetInt("ActivityLuckyDrawChance", LuckyDrawFreeChance);
            return true;
        }
        AddRewardItem(m_luckyDrawRewards[index].rewards);
        return true;
    }

    /// <summary>
    /// Claimable once the total draw count reaches the gift's threshold and the gift's state is
    /// still 0.
    /// </summary>
    public bool CanGetLuckyDrawGift(int index)
    {
        if (index < 0 || index >= m_luckyDrawGifts.Count)
        {
            return false;
        }

        if (LuckyDrawTimes >= m_luckyDrawGifts[index].time && m_luckyDrawGiftState[index] == 0)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// The state flag is set and saved after the fly animation starts, which keeps
    /// CanGetLuckyDrawGift false for later calls.
    /// </summary>
    public bool GetLuckyDrawGift(int index, Transform[] trans, Action endCb)
    {
        if (CanGetLuckyDrawGift(index))
        {
            HudManager.Instance.SubmitRewards("Activity", "LuckyDraw");
            HudManager.Instance.PlayFlyRewards(m_luckyDrawGifts[index].rewards, trans, endCb);
            m_luckyDrawGiftState[index] = 1;
            DB.SetIntArray("ActivityLuckyDrawGiftState", m_luckyDrawGiftState);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Grants each item by type. Coins and pet points are logged to analytics with the "LuckyDraw"
    /// label. Gift items are looked up by id in CapsConfig.GiftBags and expanded recursively. Any
    /// other type is ignored.
    /// </summary>
    private void AddRewardItem(GameRewards rewards)
    {
        for (int i = 0; i < rewards.Items.Count; ++i)
        {
            var type = rewards.Items[i].Type;
            switch (type)
            {
                case GameRewardType.Gold:
                    {
                        PaymentManager.GetInstance().AddCoins(rewards.Items[i].Value, true);
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", rewards.Items[i].Value, "Activity", "LuckyDraw");
                        }
                    }
                    break;
                case GameRewardType.PetPoint:
                    {
                        PetManager.Singleton.AddPetPoint(rewards.Items[i].Value);
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", rewards.Items[i].Value, "Activity", "LuckyDraw");
                        }
                    }
                    break;
                case GameRewardType.Item:
                    {
                        GameUserItemManager.Instance.AddItem(rewards.Items[i].ItemId, rewards.Items[i].Value, rewards.Items[i].TimeLimit);
                    }
                    break;
                case GameRewardType.Gift:
                    {
                        var bag = CapsConfig.GiftBags.Find(p => p.Id == rewards.Items[i].Value);
                        AddRewardItem(bag.Rewards);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Checks only the activities GetOpenedActivitiesData would show, using id - 1 into the seen
    /// flags.
    /// </summary>
    public bool HasNewActivity()
    {
        var data = GetOpenedActivitiesData();
        for (int i = 0; i < data.Count; ++i)
        {
            if (m_newActivityState[data[i].id - 1] == 0)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Out-of-range ids read as not new.
    /// </summary>
    public bool IsNewActivity(int id)
    {
        if (id < 1 || id > m_newActivityState.Length)
        {
            return false;
        }
        return m_newActivityState[id - 1] == 0;
    }

    /// <summary>
    /// Writes to DB only when the flag actually changes from 0 to 1.
    /// </summary>
    public void SetActivityNotNew(int id)
    {
        if (id < 1 || id > m_newActivityState.Length)
        {
            return;
        }
        if (m_newActivityState[id - 1] == 0)
        {
            m_newActivityState[id - 1] = 1;
            DB.SetIntArray("ActivityNewState", m_newActivityState);
        }
    }

    /// <summary>
    /// True only when the player has opened phone fare, the current step is of the given type and
    /// that step is finished. It doesn't advance the progress; PhoneFareMissionFinish does.
    /// </summary>
    public bool InvokePhoneFareMission(ActivityPhoneFareType type)
    {
        var cur = CurrentPhoneFareActivity;
        if (LocalUser.Current.OpenActivityPhoneFare == 0)
        {
            return false;
        }
        if (cur == null)
        {
            return false;
        }
        if (cur.type != type)
        {
            return false;
        }

        if (IsCurrentPhoneFareMissionFinished())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Advances to the next step only when the current one is finished. A stored challenge rank is
    /// cleared when a rank step ends, so that rank can't complete a following rank step.
    /// </summary>
    public bool PhoneFareMissionFinish()
    {
        if (IsCurrentPhoneFareMissionFinished())
        {
            if (CurrentPhoneFareActivity.type == ActivityPhoneFareType.CHALLENGE_RANK)
            {
                PhoneFareActivityChallengeRank = 0;
            }
            ++LocalUser.Current.ActivityPhoneFareProgress;
            DB.SetInt("ActivityPhoneFareProgress", LocalUser.Current.ActivityPhoneFareProgress);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refreshes the login streak first, so LOGIN progress reflects today. A rank step is finished
    /// when its progress is 1; the other types need progress to reach param.
    /// </summary>
    public bool IsCurrentPhoneFareMissionFinished()
    {
        var cur = CurrentPhoneFareActivity;
        if (cur == null)
        {
            return false;
        }

        RefreshPhoneFareMissionLogin();
        if (cur.type == ActivityPhoneFareType.CHALLENGE_RANK)
        {
            return GetCurrentPhoneFareMissionProgress() == 1;
        }
        return GetCurrentPhoneFareMissionProgress() >= cur.param;
    }

    /// <summary>
    /// The total shown for the current step; a rank step always shows 1.
    /// </summary>
    public int GetCurrentPhoneFareMissionTotalProgress()
    {
        var cur = CurrentPhoneFareActivity;
        if (cur == null)
        {
            return 0;
        }

        if (cur.type == ActivityPhoneFareType.CHALLENGE_RANK)
        {
            return 1;
        }
        return cur.param;
    }

    /// <summary>
    /// STAGE and STAR use the player's overall totals, not counts since the step began.
    /// </summary>
    public int GetCurrentPhoneFareMissionProgress()
    {
        var cur = CurrentPhoneFareActivity;
        if (cur == null)
        {
            return 0;
        }
        switch (cur.type)
        {
            case ActivityPhoneFareType.STAGE:
                {
                    return LocalUser.Current.FinishedStageCount;
                }
            case ActivityPhoneFareType.STAR:
                {
                    return LocalUser.Current.TotalStar;
                }
            // Days since the streak start date, plus one. For example, a streak that began two
            // days ago gives 3. The value is 0 before RefreshPhoneFareMissionLogin has stored a
            // start date.
            case ActivityPhoneFareType.LOGIN:
                {
                    if (false == DB.HasKey("ActivityPhoneFareLoginDate"))
                    {
                        return 0;
                    }
                    var date = System.DateTime.Parse(DB.GetString("ActivityPhoneFareLoginDate"));
                    var now = Now();
                    var diff = now - date;
                    return diff.Days + 1;
                }
            // 1 when a rank has been recorded (nonzero) and is within param. For example, param 10
            // and rank 7 give 1.
            case ActivityPhoneFareType.CHALLENGE_RANK:
                {
                    if (PhoneFareActivityChallengeRank != 0 && PhoneFareActivityChallengeRank <= cur.param)
                    {
                        return 1;
                    }
                    return 0;
                }
        }
        return 0;
    }

    /// <summary>
    /// Keeps a streak start date and the last counted day offset, and works only while the current
    /// step is LOGIN. The stored date is a short date, so the difference counts whole days from
    /// that midnight.
    /// </summary>
    public void RefreshPhoneFareMissionLogin()
    {
        var cur = CurrentPhoneFareActivity;
        if (cur == null)
        {
            return;
        }
        if (cur.type == ActivityPhoneFareType.LOGIN)
        {
            var now = Now();
            if (false == DB.HasKey("ActivityPhoneFareLoginDate"))
            {
                DB.SetString("ActivityPhoneFareLoginDate", now.ToShortDateString());
                DB.SetInt("ActivityPhoneFareLoginDay", 0);
            }
            var lastDate = System.DateTime.Parse(DB.GetString("ActivityPhoneFareLoginDate"));
            var lastDay = DB.GetInt("ActivityPhoneFareLoginDay");
            var diff = now - lastDate;

            // 一天一次登陆
            if (diff.Days == lastDay + 1)
            {
                var temp = diff.Days;
                lastDay = temp;
                DB.SetInt("ActivityPhoneFareLoginDay", lastDay);
            }
            // 隔了两天的登陆, 重新开始累积
            if (diff.Days > lastDay + 1)
            {
                DB.SetString("ActivityPhoneFareLoginDate", now.ToShortDateString());
                DB.SetInt("ActivityPhoneFareLoginDay", 0);
            }
        }
    }

    /// <summary>
    /// The static window used by IsZalrerelParamPhoneFareActivityOpen; that check is active only
    /// while this flag is true.
    /// </summary>
    public static bool HasZalrerelActiviyPhoneFareParam;
    public static DateTime ZalrerelActiviyPhoneFareStart;
    public static DateTime ZalrerelActiviyPhoneFareEnd;
    /// <summary>
    /// True when the flag is set and now lies between the static start and end, both included. It
    /// reads the time through Singleton, so an instance must exist.
    /// </summary>
    public static bool IsZalrerelParamPhoneFareActivityOpen()
    {
        if (HasZalrerelActiviyPhoneFareParam)
        {
            var now = ActivityManager.Singleton.Now();
            if (now.CompareTo(ZalrerelActiviyPhoneFareStart) >= 0 && now.CompareTo(ZalrerelActiviyPhoneFareEnd) <= 0)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Out-of-range indexes give 0. Otherwise MissionManager.GetMissionProgress converts the raw
    /// counter for mission index.
    /// </summary>
    public int GetActivityMissionProgress(int index)
    {
        if (index < 0 || index >= ActivityMissionProgress.Length)
        {
            return 0;
        }
        return MissionManager.GetMissionProgress(MissionActivities[index], ActivityMissionProgress[index]);
    }

    /// <summary>
    /// The mission's target as reported by MissionManager; 0 for an out-of-range index.
    /// </summary>
    public int GetActivityMissionTargetProgress(int index)
    {
        if (index < 0 || index >= MissionActivities.Count)
        {
            return 0;
        }
        return MissionManager.GetMissionTargetProgress(MissionActivities[index]);
    }

    // 判断挑战活动是否激活
    public bool IsActivityMissionOpen()
    {
        // Once the mission reward has been taken (ActivityMissionGet 1), the activity counts as
        // closed.
        if (LocalUser.Current.ActivityMissionGet == 1)
        {
            return false;
        }
        // Open while MISSION is registered and its personal end is still in the future.
        if (m_timeActivities.ContainsKey(ActivityType.MISSION))
        {
            var endDate = GetTimeActivityEndDate(ActivityType.MISSION);
            if ((endDate - Now()).TotalSeconds > 0)
            {
                return true;
            }
        }
        return false;
    }

    // 活动挑战是否完成，知否可以领取奖励
    public bool IsActivityMissionCanGetReward()
    {
        // Requires the reward not yet taken, the activity open, and every mission at or past its
        // target.
        if (LocalUser.Current.ActivityMissionGet == 1)
        {
            return false;
        }
        if (!IsActivityMissionOpen())
        {
            return false;
        }

        bool res = true;
        // One mission below target makes the result false. With no missions configured, an open
        // activity returns true.
        for (int i = 0; i < Singleton.MissionActivities.Count; i++)
        {
            int current = Singleton.GetActivityMissionProgress(i);
            int target = Singleton.GetActivityMissionTargetProgress(i);
            if (current < target)
            {
                res = false;
                break;
            }
        }

        return res;
    }

    // 活动挑战竞速进度排名
    public void InvokeChallengeRankMission(int rank)
    {
        // Each ChallengeRankByDay mission whose Values[1] is at least the rank gains one. For
        // example, Values[1] = 3 and rank 2 adds one. This path doesn't go through
        // IsActivityMissionProgressRecord or the open check.
        for (int i = 0; i < MissionActivities.Count; i++)
        {
            var mission = MissionActivities[i];
            if (mission.Type == (int)MissionManager.MissionCase.ChallengeRankByDay)
            {
                if (rank <= mission.Values[1])
                {
                    ActivityMissionProgress[i]++;
                    DB.SetIntArray("ActivityMissionProgress", ActivityMissionProgress);
                }
            }
        }
    }

    // 挑战任务进度是一次性的, 一般传入这个case.
    public void InvokeActivityMissionOnce(MissionManager.MissionCase invokeCase, int count, int value1, int value2)
    {
        // Only recorded mission cases count, and progress keeps the best single result. For
        // example, saved 5 and count 3 leave 5. Progress is recorded whether or not the activity
        // is currently open.
        if (!IsActivityMissionProgressRecord(invokeCase))
        {
            return;
        }

        for (int i = 0; i < MissionActivities.Count; ++i)
        {
            var mission = MissionActivities[i];
            if (MissionManager.IsMatchMission(mission, invokeCase, value1, value2))
            {
                ActivityMissionProgress[i] = Math.Max(count, ActivityMissionProgress[i]);
                DB.SetIntArray("ActivityMissionProgress", ActivityMissionProgress);
            }
        }
    }

    // 挑战任务进度是累计的
    public void InvokeMissionActivityCumulative(MissionManager.MissionCase invokeCase, int count, int value1, int value2)
    {
        // Same matching as InvokeActivityMissionOnce, but count is added. For example, saved 5
        // plus count 3 gives 8.
        if (!IsActivityMissionProgressRecord(invokeCase))
        {
            return;
        }
        for (int i = 0; i < MissionActivities.Count; ++i)
        {
            var mission = MissionActivities[i];
            if (MissionManager.IsMatchMission(mission, invokeCase, value1, value2))
            {
                ActivityMissionProgress[i] += count;
                DB.SetIntArray("ActivityMissionProgress", ActivityMissionProgress);
            }
        }
    }

    /// <summary>
    /// Lists the mission cases whose events count toward activity missions; all other cases are
    /// dropped.
    /// </summary>
    private bool IsActivityMissionProgressRecord(MissionManager.MissionCase invokeCase)
    {
        switch (invokeCase)
        {
            case MissionManager.MissionCase.CollectColorsInStage:
            case MissionManager.MissionCase.CollectColors:
            case MissionManager.MissionCase.UseItem:
            case MissionManager.MissionCase.Challenge:
            case MissionManager.MissionCase.FinishChallengeStage:
            case MissionManager.MissionCase.UsePetSkill:
            case MissionManager.MissionCase.ChallengeRankByDay:
                return true;
        }
        return false;
    }

    #endregion
}
