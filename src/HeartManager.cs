using System;

/// <summary>
/// Lives: the count, the cap, the refill timer and timed free lives. Times are GlobalVars.TimeUtcNow
/// values. DB keeps "HeartCount", "HeartTime" (ticks of the moment the running refill interval
/// started) and "FreeHeartEndTime" (ticks of the moment free lives end); the cap is stored by its
/// callers under "MaxHeartCount" and handed in through _MaxHeartCount.
/// </summary>
public class HeartManager
{
    /// <summary>
    /// The cap without the tree's perk. Login reads it back from DB, purchases and VIP raise it.
    /// </summary>
    public static int _MaxHeartCount = 5;

    private static bool s_loaded;
    private static int s_heartCount;
    private static TimeSpan s_heartTime;
    private static TimeSpan s_freeHeartEndTime;

    public static int MaxHeartCount
    {
        get { return _MaxHeartCount + TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.PlusHeartLimit); }
    }

    public static int HeartCount
    {
        get
        {
            CheckRead();
            return s_heartCount;
        }
    }

    /// <summary>
    /// Start of the running refill interval: the next life comes GetHeartInterval() seconds after
    /// it.
    /// </summary>
    public static TimeSpan GetHeartTime
    {
        get
        {
            CheckRead();
            return s_heartTime;
        }
    }

    /// <summary>
    /// A first run starts with full lives. Lives that refilled while the game was closed are added
    /// at once.
    /// </summary>
    public static void ReadHeart()
    {
        TimeSpan now = GlobalVars.TimeUtcNow;
        s_heartCount = DB.HasKey("HeartCount") ? DB.GetInt("HeartCount") : MaxHeartCount;
        s_heartTime = new TimeSpan(DB.GetLong("HeartTime", now.Ticks));
        s_freeHeartEndTime = new TimeSpan(DB.GetLong("FreeHeartEndTime", 0));
        s_loaded = true;
        RefreshHeart();
    }

    /// <summary>
    /// Seconds per life: the configured interval shortened by the tree's perk and by pets.
    /// </summary>
    public static int GetHeartInterval()
    {
        int interval = CapsConfig.Instance.GetHeartInterval - TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.ReduceHeartTime);
        if (PetManager.Singleton != null)
        {
            interval -= PetManager.Singleton.GetReduceHeartInterval();
        }
        return interval;
    }

    /// <summary>
    /// Adds one life per whole interval passed since the heart time and moves the heart time on by
    /// as many intervals, so the part of an interval already waited is kept. At the cap the timer
    /// stops.
    /// </summary>
    public static void RefreshHeart()
    {
        CheckRead();
        if (s_heartCount >= MaxHeartCount)
        {
            return;
        }

        TimeSpan now = GlobalVars.TimeUtcNow;
        if (now < s_heartTime)
        {
            // The clock went back: the interval restarts from now rather than waiting for the old
            // start to come round again.
            s_heartTime = now;
            Save();
            return;
        }

        int interval = GetHeartInterval();
        int gained = interval > 0 ? (int)((now - s_heartTime).TotalSeconds / interval) : MaxHeartCount;
        if (gained <= 0)
        {
            return;
        }

        s_heartCount = Math.Min(MaxHeartCount, s_heartCount + gained);
        if (s_heartCount >= MaxHeartCount)
        {
            s_heartTime = now;
        }
        else
        {
            s_heartTime += TimeSpan.FromSeconds((double)gained * interval);
        }
        Save();
    }

    /// <summary>
    /// Lives never go above the cap; reaching it stops the timer.
    /// </summary>
    public static void AddHeart(int count)
    {
        CheckRead();
        s_heartCount = Math.Min(MaxHeartCount, s_heartCount + count);
        if (s_heartCount >= MaxHeartCount)
        {
            s_heartTime = GlobalVars.TimeUtcNow;
        }
        Save();
    }

    /// <summary>
    /// A stage can start with a life in hand, during free lives, or while the no-limit-lives
    /// activity runs.
    /// </summary>
    public static bool CanUseHeart()
    {
        return HeartCount > 0 || IsFreeHeart() || IsNoLimitHeart();
    }

    /// <summary>
    /// Spends one life for the stage being started, except during free lives or the no-limit
    /// activity. Dropping below the cap starts the refill timer from now.
    /// </summary>
    public static void EnterStage()
    {
        RefreshHeart();
        if (IsFreeHeart() || IsNoLimitHeart())
        {
            return;
        }
        if (s_heartCount <= 0)
        {
            return;
        }
        if (s_heartCount >= MaxHeartCount)
        {
            s_heartTime = GlobalVars.TimeUtcNow;
        }
        s_heartCount--;
        Save();
    }

    public static bool IsFreeHeart()
    {
        CheckRead();
        return GlobalVars.TimeUtcNow < s_freeHeartEndTime;
    }

    /// <summary>
    /// Free lives for the given minutes. Free time still running is extended rather than replaced.
    /// </summary>
    public static void StartFreeHeart(int minutes)
    {
        CheckRead();
        TimeSpan now = GlobalVars.TimeUtcNow;
        TimeSpan start = s_freeHeartEndTime > now ? s_freeHeartEndTime : now;
        s_freeHeartEndTime = start + TimeSpan.FromMinutes(minutes);
        Save();
    }

    /// <summary>
    /// Free time left as HH:MM:SS, with hours past a day kept in the hours; 00:00:00 once it ended.
    /// </summary>
    public static string GetFreeHeartRestTimeStr()
    {
        CheckRead();
        TimeSpan rest = s_freeHeartEndTime - GlobalVars.TimeUtcNow;
        if (rest < TimeSpan.Zero)
        {
            rest = TimeSpan.Zero;
        }
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)rest.TotalHours, rest.Minutes, rest.Seconds);
    }

    private static bool IsNoLimitHeart()
    {
        return ActivityManager.Singleton != null && ActivityManager.Singleton.IsNoLimitHeartAvailable();
    }

    private static void CheckRead()
    {
        if (!s_loaded)
        {
            ReadHeart();
        }
    }

    private static void Save()
    {
        DB.SetInt("HeartCount", s_heartCount);
        DB.SetLong("HeartTime", s_heartTime.Ticks);
        DB.SetLong("FreeHeartEndTime", s_freeHeartEndTime.Ticks);
    }
}
