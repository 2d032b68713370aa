using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Local notifications. When the game closes it schedules a "lives are full" notice and the
/// comeback notices of the "Notification" table; the list is kept in DB "LocalNotifications". At
/// the next start the notices that fired meanwhile tell that the player came back through one
/// (counted once), and those with a reward give it on the map.
/// </summary>
public class NotificationManager
{
    public enum NotificationType
    {
        None,
        HeartFull,
        ComeBack,
    }

    private const string SaveKey = "LocalNotifications";

    private List<NotificationItem> m_items;

    /// <summary>
    /// Only one instance may exist; it reads the saved list.
    /// </summary>
    public NotificationManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            m_items = LoadItems();
        }
        else
        {
            throw new Exception();
        }
    }

    public static NotificationManager Singleton { get; private set; }

    /// <summary>
    /// Kind of the latest notice that fired and has not been counted yet, or None.
    /// </summary>
    public NotificationType GetPushType()
    {
        NotificationItem latest = GetFired().Where(p => !p.Counted).OrderBy(p => p.FireTime).LastOrDefault();
        return latest == null ? NotificationType.None : latest.Type;
    }

    /// <summary>
    /// Marks the fired notices as counted, so one comeback is reported once.
    /// </summary>
    public void RemovePushBackFlag()
    {
        foreach (NotificationItem item in GetFired())
        {
            item.Counted = true;
        }
        Save();
    }

    /// <summary>
    /// Cancels the notices that have not fired; fired ones wait for their reward.
    /// </summary>
    public void RemoveAllLocalNotifications()
    {
        DateTime now = GlobalVars.TimeNow;
        m_items.RemoveAll(p => p.FireTime > now || p.Gold <= 0);
        Save();
    }

    /// <summary>
    /// Schedules the notices for a closing game, replacing those not fired yet.
    /// </summary>
    public void PushNotification()
    {
        DateTime now = GlobalVars.TimeNow;
        m_items.RemoveAll(p => p.FireTime > now);

        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            double secondsToFull = (double)(HeartManager.MaxHeartCount - HeartManager.HeartCount) * HeartManager.GetHeartInterval()
                - (GlobalVars.TimeUtcNow - HeartManager.GetHeartTime).TotalSeconds;
            NotificationItem heartFull = new NotificationItem();
            heartFull.Type = NotificationType.HeartFull;
            heartFull.FireTime = now.AddSeconds(Math.Max(0, secondsToFull));
            heartFull.Message = "PushHeartFull";
            m_items.Add(heartFull);
        }

        foreach (NotificationItem comeBack in LoadComeBackTable(now))
        {
            m_items.Add(comeBack);
        }

        foreach (NotificationItem item in m_items.Where(p => p.FireTime > now))
        {
            Debug.Log("NotificationManager: schedule " + item.Type + " at " + item.FireTime + " " + Localization.Get(item.Message));
        }
        Save();
        DB.Save();
    }

    /// <summary>
    /// On the map: gives the reward of the first fired notice that has one, and drops it.
    /// </summary>
    public void PopNotification()
    {
        NotificationItem item = GetFired().FirstOrDefault(p => p.Gold > 0);
        if (item == null)
        {
            return;
        }
        m_items.Remove(item);
        Save();
        DoPopNotification(item);
    }

    /// <summary>
    /// Records the reward of the notice; subclasses show it.
    /// </summary>
    protected virtual void DoPopNotification(NotificationItem item)
    {
        Debug.Log("NotificationManager: reward of " + item.Type + " notice, " + item.Gold + " coins");
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("PushBackReward:" + item.Type);
        }
    }

    private List<NotificationItem> GetFired()
    {
        DateTime now = GlobalVars.TimeNow;
        return m_items.Where(p => p.FireTime <= now).ToList();
    }

    private void Save()
    {
        DB.SetString(SaveKey, JsonConvert.SerializeObject(m_items));
    }

    private static List<NotificationItem> LoadItems()
    {
        string saved = DB.GetString(SaveKey);
        if (string.IsNullOrEmpty(saved))
        {
            return new List<NotificationItem>();
        }
        return JsonConvert.DeserializeObject<List<NotificationItem>>(saved);
    }

    /// <summary>
    /// Rows: hours after closing, text key, coins given on coming back.
    /// </summary>
    private static List<NotificationItem> LoadComeBackTable(DateTime closeTime)
    {
        List<NotificationItem> list = new List<NotificationItem>();
        CapsConfig.LoadConfigFile("Notification", (values) =>
        {
            NotificationItem item = new NotificationItem();
            item.Type = NotificationType.ComeBack;
            item.FireTime = closeTime.AddHours(int.Parse(values[0]));
            item.Message = values[1];
            item.Gold = int.Parse(values[2]);
            list.Add(item);
        });
        return list;
    }
}
