using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The tutorial (FTUE): reads the "Ftue" step table while the game loads, keeps the tutorial of
/// the current kind and moves the tutorial window between the UI and the game layer.
/// </summary>
public class FtueManager
{
    public enum FtueType
    {
        Map,
        Character_Introduction,
    }

    private List<FtueData> m_datas = new List<FtueData>();
    private bool m_loaded;
    private bool m_loadFailed;

    /// <summary>
    /// Only one instance may exist; it starts reading the step table at once.
    /// </summary>
    public FtueManager()
    {
        if (Instance == null)
        {
            Instance = this;
            InitFtue();
        }
        else
        {
            throw new Exception();
        }
    }

    public static FtueManager Instance { get; private set; }

    /// <summary>
    /// Null until a kind with steps has been loaded.
    /// </summary>
    public FtueProgress CurrentFtue { get; private set; }

    /// <summary>
    /// The game's loading waits on this.
    /// </summary>
    public static bool IsLoadingFinished()
    {
        return Instance != null && Instance.m_loaded;
    }

    /// <summary>
    /// True after a read of the step table failed; the loader then calls InitFtue again.
    /// </summary>
    public static bool IsNeedReload()
    {
        return Instance != null && Instance.m_loadFailed;
    }

    /// <summary>
    /// Reads the table off the main thread; IsLoadingFinished turns true when it is parsed.
    /// </summary>
    public void InitFtue()
    {
        m_loaded = false;
        m_loadFailed = false;
        string content = ResourceManager.Singleton.LoadTextFile("Ftue");
        List<FtueData> datas = null;
        BaseApplication.BaseSingleton.RunAsync(() =>
        {
            try
            {
                datas = ParseFtue(content);
            }
            catch (Exception e)
            {
                Debug.LogError("FtueManager: bad Ftue table " + e.Message);
            }
        }, () =>
        {
            if (datas == null)
            {
                m_loadFailed = true;
                return;
            }
            m_datas = datas;
            m_loaded = true;
        });
    }

    /// <summary>
    /// Makes the given kind current. A kind without any step in the table leaves no tutorial.
    /// </summary>
    public void LoadStageFtue(FtueManager.FtueType type)
    {
        List<FtueData> steps = m_datas.Where(p => p.type == type).ToList();
        CurrentFtue = steps.Count > 0 ? new FtueProgress(type, steps) : null;
    }

    public bool HasFtue()
    {
        return CurrentFtue != null && !CurrentFtue.finished;
    }

    /// <summary>
    /// Puts the tutorial window under the UI anchor, above the open windows, when it points into a
    /// window; else under the game anchor, with the map and the board it points into.
    /// </summary>
    public void ChangeUIParent(bool overWindow = false)
    {
        UIFTUENew ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
        Transform ftueObject = ftueWindow.mUIObject.transform;
        if (overWindow)
        {
            ftueObject.parent = UIWindowManager.Singleton.UIAnchorObject[1].transform;
        }
        else
        {
            ftueObject.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
        }
        ftueObject.localPosition = Vector3.zero;
        ftueObject.localScale = Vector3.one;
    }

    /// <summary>
    /// Rows: stage, kind, window ("-" for none), target, text key, camera-back flag (0 or 1).
    /// </summary>
    private static List<FtueData> ParseFtue(string content)
    {
        List<FtueData> datas = new List<FtueData>();
        foreach (string[] values in new ConfigOperator().ReadTextTable(content, new string[] { "\t", " " }))
        {
            FtueData data = new FtueData();
            data.stage = int.Parse(values[0]);
            data.type = (FtueType)Enum.Parse(typeof(FtueType), values[1]);
            data.window = values[2] == "-" ? string.Empty : values[2];
            data.target = values[3];
            data.text = values[4];
            data.camMoveBackOpenStage = values[5] == "1";
            datas.Add(data);
        }
        return datas;
    }
}
