using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Riddle stages on the map: the "Riddle" table, the riddle objects of the shown map area
/// ("Riddle1", "Riddle2"... in table order within the area) and a tap on one of them.
/// </summary>
public class RiddleManager
{
    private static List<RiddleData> s_datas;

    private List<KeyValuePair<Transform, RiddleData>> m_curRiddles = new List<KeyValuePair<Transform, RiddleData>>();

    /// <summary>
    /// Only one instance may exist.
    /// </summary>
    public RiddleManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
        }
        else
        {
            throw new Exception();
        }
    }

    public static RiddleManager Singleton { get; private set; }

    /// <summary>
    /// The table, read on first use; saved riddle data is sized from it before the manager exists.
    /// </summary>
    public static List<RiddleData> m_datas
    {
        get
        {
            if (s_datas == null)
            {
                s_datas = LoadRiddleTable();
            }
            return s_datas;
        }
    }

    public static int MAX_LEVEL
    {
        get { return m_datas.Count; }
    }

    /// <summary>
    /// Finds the riddle objects of the map area just shown and refreshes them.
    /// </summary>
    public void InitCurrentMap(Transform mapArea)
    {
        m_curRiddles.Clear();
        List<RiddleData> riddles = m_datas.Where(p => p.mapIndex == MapController.Instance.CurrentMapIndex).ToList();
        for (int i = 0; i < riddles.Count; i++)
        {
            Transform riddle = mapArea.Find("Riddle" + (i + 1));
            if (riddle != null)
            {
                m_curRiddles.Add(new KeyValuePair<Transform, RiddleData>(riddle, riddles[i]));
            }
        }
        RefreshStages();
    }

    /// <summary>
    /// A riddle shows once its opening stage is finished; the map then draws it and its tutorial.
    /// </summary>
    public void RefreshStages()
    {
        foreach (KeyValuePair<Transform, RiddleData> pair in m_curRiddles)
        {
            bool opened = IsOpened(pair.Value);
            pair.Key.gameObject.SetActive(opened);
            if (opened)
            {
                MapController.Instance.RefreshRiddleStage(pair.Key, pair.Value.level);
                MapController.Instance.RefreshRiddleFTUE(pair.Key, pair.Value.openStage);
            }
        }
    }

    /// <summary>
    /// Plays the riddle's stage as a map stage does: a life is needed, then the stage window opens.
    /// </summary>
    public void OnRiddleStageClick(int level)
    {
        RiddleData riddle = m_datas.Find(p => p.level == level);
        if (riddle == null)
        {
            return;
        }
        if (!IsOpened(riddle))
        {
            InGameNoticeManager.Instance.AddNotice(string.Format(Localization.Get("RiddleLocked"), riddle.openStage), 2f);
            return;
        }
        GlobalVars.CurStageNum = riddle.stage;
        if (!HeartManager.CanUseHeart())
        {
            UINoMoreHearts.ClickedStageNumber = riddle.stage;
            LoginState.Instance.PopNoMoreHeart();
            return;
        }
        LoginState.Instance.PopUpStageInfo();
    }

    private static bool IsOpened(RiddleData riddle)
    {
        return LocalUser.Current.FinishedStageCount >= riddle.openStage;
    }

    /// <summary>
    /// Rows: level mapIndex openStage stage.
    /// </summary>
    private static List<RiddleData> LoadRiddleTable()
    {
        List<RiddleData> list = new List<RiddleData>();
        CapsConfig.LoadConfigFile("Riddle", (values) =>
        {
            RiddleData data = new RiddleData();
            data.level = int.Parse(values[0]);
            data.mapIndex = int.Parse(values[1]);
            data.openStage = int.Parse(values[2]);
            data.stage = int.Parse(values[3]);
            list.Add(data);
        });
        return list;
    }
}
