/*
 * Runs a timed challenge in which the player must clear a short list of target stages within two
 * days to earn rewards. Init reads saved progress from DB and resets it once the end time has
 * passed. It then parses the TimeStage table into reward lists keyed by trigger number and calls
 * StartTimeStage, which either begins a new run or restores the saved one. Finished records
 * progress on a cleared target, and CanCollect with CollectRewards hand out rewards in order, with
 * each step writing its index back to DB.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class TimeStageManager : BaseManager
{

    /// <summary>
    /// Only one instance may exist, and a second construction throws. Reload therefore clears
    /// Instance before building a replacement, which runs Init again.
    /// </summary>
    public TimeStageManager()
    {
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else
        {

            throw new Exception("重复的单例!");
        }
    }
    public override void Reload()
    {
        Instance = null;
        new TimeStageManager();
    }

    public class TimeStage
    {

        public int Stage { get; set; }
        public GameRewards Rewards { get; set; }

    }

    public enum TimeStageType
    {
        None = 0,
        Random = 1,
        Design = 2
    }

    Dictionary<int, List<TimeStage>> m_timeStageMap;

    void Init()
    {
        if (!GameEnviroment.Instance.OpenTimeStage)
        {

            return;
        }

        m_stageType = (TimeStageType)DB.GetInt("TimeStageType", (int)TimeStageType.None);
        m_targetRewards = new List<TimeStage>();
        // With nothing stored, the end time defaults to DateTime.MinValue, which is always at or
        // before now. A first run therefore also goes through the reset below, and all three
        // indices start at -1.
        m_endTime = new DateTime(DB.GetLong("TimeStageEndTime", DateTime.MinValue.Ticks));

        //到时间
        if (m_endTime <= GlobalVars.TimeNow)
        {

            m_endTime = DateTime.MinValue;
            DB.SetLong("TimeStageEndTime", DateTime.MinValue.Ticks);
            m_stageType = TimeStageType.None;
            DB.SetInt("TimeStageRewardIndex", -1);
            DB.SetInt("TimeStageFinishedIndex", -1);
            DB.SetInt("TimeStageCurrentIndex", -1);

            DB.DeleteKey("TimeStages");
        }

        int[] array = DB.GetIntArray("TimeStages");
        if (array != null)
        {
            m_targetStages = new List<int>(array);
        }
        else
        {
            m_targetStages = new List<int>();
        }


        m_timeStageMap = new Dictionary<int, List<TimeStage>>();
        string file = ResourceManager.Singleton.LoadTextFile("TimeStage");
        ConfigOperator cfg = new ConfigOperator();
        // Each row is split on tabs and spaces. Column 0 is the trigger key, and columns 1 to 3
        // each hold "stage|rewards", which gives exactly three TimeStage entries per key.
        List<string[]> lines = cfg.ReadTextTable(file, new string[] { "\t", " " });

        foreach (string[] line in lines)
        {

            List<TimeStage> rewards = new List<TimeStage>();

            for (int i = 0; i < 3; i++)
            {

                TimeStage reward = new TimeStage();
                string[] vals = (line[i + 1] as string).Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    // A bad reward string is logged and leaves Rewards null. The cell and stage
                    // field are read outside the try, so a short row or an empty cell throws out
                    // of Init.
                    reward.Rewards = CapsConfig.TranslateStrToRewards(vals[1]);
                }
                catch
                {
                    Debug.Log("TimeStage:" + line[0] + "配置错误!");
                }
                reward.Stage = (vals[0] as string).ToInt();


                rewards.Add(reward);
            }
            // A repeated trigger key makes Dictionary.Add throw.
            m_timeStageMap.Add((line[0] as string).ToInt(), rewards);
        }

        StartTimeStage();
    }

    public static TimeStageManager Instance;


    TimeStageType m_stageType;

    public TimeStageType StageType
    {
        get
        {
            return m_stageType;
        }
    }


    DateTime m_endTime;

    public DateTime EndTime
    {
        get
        {
            return m_endTime;
        }
    }



    /// <summary>
    /// m_targetStages holds the stage numbers and m_targetRewards the matching entries at the same
    /// positions. CurrentIndex, FinishedStageIndex and RewardIndex all index into these lists.
    /// </summary>
    List<int> m_targetStages { get; set; }

    List<TimeStage> m_targetRewards { get; set; }

    public List<TimeStage> TargetStages
    {
        get
        {
            return m_targetRewards;
        }
    }


    bool m_active;
    public bool Active
    {
        get
        {
            // The feature switch, the internal flag and GlobalVars.ABTest being 1 must all hold
            // together.
            return GameEnviroment.Instance.OpenTimeStage && m_active && GlobalVars.ABTest == 1;
        }
    }


    /// <summary>
    /// This is the index of the last collected reward, or -1 when none has been collected.
    /// </summary>
    public int RewardIndex { get; private set; }

    public int CurrentIndex { get; private set; }

    public int FinishedStageIndex { get; private set; }



    /// <summary>
    /// This is set when the last target is finished, and it is kept only in memory, not in DB.
    /// </summary>
    public bool StageClear { get; private set; }

    public bool FirstActivite { get; set; }


    public void StartTimeStage()
    {
        if (!GameEnviroment.Instance.OpenTimeStage)
        {

            return;
        }
        // A new run starts only when more than 29 stages are available and no unexpired run
        // exists. An expired run was already reset to MinValue by Init.
        if (LocalUser.Current.StageAvailableCount > 29 && EndTime == DateTime.MinValue)
        {
            m_active = true;

            //付费用户
            if (LocalUser.Current.PayScore > CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
            {

                // Paying players get a Design run only when the table has a row keyed by their
                // exact available-stage count. The trigger is saved so that a reload can find that
                // row again.
                if (m_timeStageMap.ContainsKey(LocalUser.Current.StageAvailableCount))
                {

                    m_targetStages.Clear();
                    m_targetRewards = m_timeStageMap[LocalUser.Current.StageAvailableCount];
                    m_targetStages = new List<int>(m_targetRewards.Select(p => p.Stage));
                    m_stageType = TimeStageType.Design;
                    DB.SetInt("TimeStageType", m_stageType.ToInt());
                    CurrentIndex = 0;
                    DB.SetInt("TimeStageTrigger", LocalUser.Current.StageAvailableCount);
                    DB.SetInt("TimeStageCurrentIndex", CurrentIndex);
                    m_endTime = GlobalVars.TimeNow.AddDays(2);
                    DB.SetLong("TimeStageEndTime", m_endTime.Ticks);

                    FirstActivite = true;

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:PaymentUserStart");

                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:PaymentUserStart" + LocalUser.Current.StageAvailableCount);

                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:TotalStart");
                    }
                }
                else
                {

                    m_active = false;
                }
            }
            else //随机
            {
                m_active = false;
                // For other players, the window runs from Friday 15:00 through Sunday 15:59.
                // DayOfWeek numbers Sunday as 0, so Sunday needs its own test, and TestTimeStage
                // overrides the window.
                if (GlobalVars.TimeNow.DayOfWeek.ToInt() >= DayOfWeek.Friday.ToInt() || GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Sunday)
                {

                    m_active = true;

                    if (GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Friday && GlobalVars.TimeNow.Hour < 15)
                        m_active = false;
                    if (GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Sunday && GlobalVars.TimeNow.Hour > 15)
                        m_active = false;
                }

                if(GameEnviroment.Instance.TestTimeStage)
                {
                    m_active = true;
                }

                // A random run also needs more than 10 stages left beyond the player's available
                // count.
                if (CapsConfig.TotalStageCount - LocalUser.Current.StageAvailableCount > 10 && m_active)
                {
                    m_targetStages.Clear();

                    System.Random r = new System.Random(GlobalVars.TimeNow.Millisecond);
                    int temp = LocalUser.Current.StageAvailableCount + 2;
                    // Each target is 2 or 3 above the previous one, chosen by a coin flip. With 40
                    // stages available, temp starts at 42, and flips of high, low, high give the
                    // targets 42, 45 and 47.
                    while (m_targetStages.Count < 3)
                    {

                        if (r.NextDouble() >= 0.5)
                        {

                            m_targetStages.Add(temp);
                        }
                        else
                        {
                            temp++;

                            m_targetStages.Add(temp);

                        }

                        temp += 2;

                    }

                    DB.SetIntArray("TimeStages", m_targetStages.ToArray());
                    m_stageType = TimeStageType.Random;

                    // The row keyed 99999 supplies the rewards. Its Stage fields are overwritten
                    // in place with the random targets, so the loop expects that row to have no
                    // more entries than the three targets.
                    m_targetRewards = m_timeStageMap[99999];


                    for (int i = 0; i < m_targetRewards.Count; i++)
                    {
                        m_targetRewards[i].Stage = m_targetStages[i];

                    }

                    DB.SetInt("TimeStageType", m_stageType.ToInt());

                    CurrentIndex = 0;

                    DB.SetInt("TimeStageCurrentIndex", CurrentIndex);

                    m_endTime = GlobalVars.TimeNow.AddDays(2);
                    DB.SetLong("TimeStageEndTime", m_endTime.Ticks);

                    FirstActivite = true;

                    if (GameEnviroment.Instance.EnableGA)
                    {

                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:FreeUserStart");


                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:TotalStart");
                    }
                }
                else
                {
                    m_active = false;
                }
            }

        }
        else
        {
            
            //loading
            if (m_stageType == TimeStageType.Random)
            {
                // On reload, the saved random targets are written back into the 99999 row. Design
                // runs instead rebuild their targets from the row of the saved trigger.
                m_targetRewards = m_timeStageMap[99999];


                for (int i = 0; i < m_targetRewards.Count; i++)
                {
                    m_targetRewards[i].Stage = m_targetStages[i];

                }

                m_active = true;
            }
            else if (m_stageType == TimeStageType.Design)
            {
                m_targetStages.Clear();
                m_targetRewards = m_timeStageMap[DB.GetInt("TimeStageTrigger")];

                m_targetStages = new List<int>(m_targetRewards.Select(p => p.Stage));

                m_active = true;
            }
        }

        // Both branches end by rereading progress from DB. For a new run, CurrentIndex reads back
        // the 0 just stored, and the other two read the -1 left by the reset.
        RewardIndex = DB.GetInt("TimeStageRewardIndex", -1);

        FinishedStageIndex = DB.GetInt("TimeStageFinishedIndex", -1);

        CurrentIndex = DB.GetInt("TimeStageCurrentIndex", -1);

        // An unexpired run whose last reward has already been collected stays inactive.
        if (m_active && m_endTime > GlobalVars.TimeNow && RewardIndex == m_targetStages.Count - 1)
        {
            m_active = false;
        }
    }

    /// <summary>
    /// Only a target later than the last finished one qualifies. With targets 42, 45 and 47 and
    /// FinishedStageIndex 0, stages 45 and 47 return true but 42 does not.
    /// </summary>
    public bool IsTimeStage(int stageNum)
    {
        if (TargetStages == null)
        {
            return false;
        }

        int index = TargetStages.FindIndex(p => p.Stage == stageNum);

        return Active && TargetStages != null && !StageClear && index != -1&& index>FinishedStageIndex;


    }

    /// <summary>
    /// Stages that are not targets are ignored. Finishing a target counts it and all earlier
    /// targets as finished, even when it is done out of order. Finishing the last target sets
    /// CurrentIndex to the count (3) and sets StageClear.
    /// </summary>
    public void Finished(int stage)
    {
        if (!GameEnviroment.Instance.OpenTimeStage)
        {

            return;
        }
        int index = m_targetStages.IndexOf(stage);

        if (index == -1)
        {
            return;
        }

        if (index == m_targetStages.Count - 1)
        {

            CurrentIndex = m_targetStages.Count;
            FinishedStageIndex = m_targetRewards.Count - 1;
            StageClear = true;
        }
        else if (index!=-1)
        {

            CurrentIndex = index + 1;
            FinishedStageIndex = index;
        }
        else
        {
            CurrentIndex = -1;
            FinishedStageIndex = -1;
        }

        DB.SetInt("TimeStageCurrentIndex", CurrentIndex);

        DB.SetInt("TimeStageFinishedIndex", FinishedStageIndex);
    }

    public void CloseTimeStage()
    {
        m_active = false;
    }


    /// <summary>
    /// Rewards are collected one per finished target, in order. While RewardIndex is -1, at least
    /// one target must be finished; after that, a reward is due while RewardIndex trails
    /// FinishedStageIndex. For example, finished 1 and collected 0 returns true. Index 2 is the
    /// last one in the three-entry reward rows.
    /// </summary>
    public bool CanCollect()
    {

        if (!GameEnviroment.Instance.OpenTimeStage)
        {

            return false;
        }

        if (CurrentIndex == -1)
        {
            return false;
        }

        if (RewardIndex == 2)
        {
            return false;
        }

        bool result = false;

        if (RewardIndex == -1)
        {
            result = FinishedStageIndex > -1;
        }
        else if (RewardIndex >= 0 && RewardIndex < FinishedStageIndex)
        {
            result = true;
        }

        return result;
    }


    public bool CollectRewards(Transform[] items, Action callback = null)
    {

        if (!GameEnviroment.Instance.OpenTimeStage)
        {

            return false;
        }

        GameRewards reward = null;
        if (CanCollect())
        {
            // RewardIndex is advanced and saved before the reward is checked, so an entry with
            // null Rewards is used up but returns false.
            RewardIndex++;
            reward = m_targetRewards[RewardIndex].Rewards;
            DB.SetInt("TimeStageRewardIndex", RewardIndex);

            if (reward != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }


    }


}
