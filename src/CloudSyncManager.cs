using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the player's progress in step between this device (LocalUser and DB) and the saved values
/// of the cloud account. Progress only grows, so on either side the larger value wins.
/// </summary>
public class CloudSyncManager
{
    private class SyncValue
    {
        public string Key;
        public Func<int> GetLocal;
        public Action<int> SetLocal;
    }

    private readonly List<SyncValue> m_values = new List<SyncValue>();

    public CloudSyncManager()
    {
        Instance = this;
    }

    public static CloudSyncManager Instance { get; private set; }

    /// <summary>
    /// Names the local values that travel with the account. Each key is both the DB key and the
    /// key of the account's saved value.
    /// </summary>
    public void InitCustomerSyncMethod()
    {
        m_values.Clear();
        AddValue("StageAvailableCount", () => LocalUser.Current.StageAvailableCount, v => LocalUser.Current.StageAvailableCount = v);
        AddValue("FinishedStageCount", () => LocalUser.Current.FinishedStageCount, v => LocalUser.Current.FinishedStageCount = v);
        AddValue("StageFTUEFinished", () => LocalUser.Current.StageFTUEFinished, v => LocalUser.Current.StageFTUEFinished = v);
        AddValue("NeedMoveHeadToNextStage", () => LocalUser.Current.NeedMoveHeadToNextStage, v => LocalUser.Current.NeedMoveHeadToNextStage = v);
        AddValue("Reputation", () => LocalUser.Current.Reputation, v => LocalUser.Current.Reputation = v);
    }

    private void AddValue(string key, Func<int> getLocal, Action<int> setLocal)
    {
        m_values.Add(new SyncValue { Key = key, GetLocal = getLocal, SetLocal = setLocal });
    }

    /// <summary>
    /// Local to cloud, before an upload: a saved value is raised to the local one, and a value the
    /// account doesn't hold (new account, or cleared) takes the local one as it is.
    /// </summary>
    public void WriteLocalData(CloudGameUser user)
    {
        for (int i = 0; i < m_values.Count; i++)
        {
            int local = m_values[i].GetLocal();
            if (!user.HasCustomerData(m_values[i].Key) || local > user[m_values[i].Key])
            {
                user[m_values[i].Key] = local;
            }
        }
    }

    /// <summary>
    /// Cloud to local, after sign-in: takes each value that is ahead on the account, and per stage
    /// the better score and stars. Returns whether the local progress changed.
    /// </summary>
    public bool ReadCloudData(CloudGameUser user)
    {
        bool changed = false;
        for (int i = 0; i < m_values.Count; i++)
        {
            SyncValue value = m_values[i];
            if (user.HasCustomerData(value.Key) && user[value.Key] > value.GetLocal())
            {
                value.SetLocal(user[value.Key]);
                DB.SetInt(value.Key, user[value.Key]);
                changed = true;
            }
        }
        if (MergeStages(user.Scores, LocalUser.Current.StageScores, "StageScores"))
        {
            changed = true;
        }
        if (MergeStages(user.Stars.ToArray(), LocalUser.Current.StageStars, "StageStars"))
        {
            changed = true;
        }
        if (changed)
        {
            LocalUser.Current.SumStars();
        }
        return changed;
    }

    private static bool MergeStages(int[] cloud, int[] local, string key)
    {
        if (cloud == null || local == null)
        {
            return false;
        }
        bool changed = false;
        for (int i = 0; i < cloud.Length && i < local.Length; i++)
        {
            if (cloud[i] > local[i])
            {
                local[i] = cloud[i];
                changed = true;
            }
        }
        if (changed)
        {
            DB.SetIntArray(key, local);
        }
        return changed;
    }
}
