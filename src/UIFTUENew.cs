using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial: it shows the steps given to it (FtueData) one after the other, each with its text
/// and a hand on the object it points at; a tap on the window goes to the next step. After the
/// last step the tutorial of that stage is done (LocalUser.StageFTUEFinished), a stage in play goes
/// on and the end callback runs. It is drawn over every window shown before it.
/// </summary>
[UIWindow(UIWindowType.MAIN, "UIFTUE", UIUIInitMode.InitOnUse, UIUIMemoryMode.Reserve, UIWindowStackMode.Stack)]
public class UIFTUENew : UIWindow
{
    private UILabel m_text;
    private Transform m_hand;
    private List<FtueData> m_steps = new List<FtueData>();
    private int m_curStep;
    private Transform m_target;
    private Action m_onEnd;

    public override void OnCreate()
    {
        base.OnCreate();
        m_text = GetChildComponent<UILabel>("TipText");
        m_hand = GetChildComponent<Transform>("Hand");
        AddChildComponentMouseClick("Mask", NextStep);
        AddChildComponentMouseClick("NextBtn", NextStep);
    }

    /// <summary>
    /// The steps ShowFTUE shows next.
    /// </summary>
    public void LoadFtueData(List<FtueData> steps)
    {
        m_steps = new List<FtueData>(steps);
    }

    /// <summary>
    /// Shows the loaded steps, or else those of the current tutorial for the map or the board;
    /// onEnd runs after the last one.
    /// </summary>
    public void ShowFTUE(Action onEnd = null)
    {
        if (m_steps.Count == 0 && FtueManager.Instance.CurrentFtue != null)
        {
            m_steps = FtueManager.Instance.CurrentFtue.GetArrivedFtue();
        }
        m_onEnd = onEnd;
        m_curStep = 0;
        if (m_steps.Count == 0)
        {
            EndFTUE();
            return;
        }
        ShowWindow();
        ShowStep();
    }

    private void ShowStep()
    {
        FtueData step = m_steps[m_curStep];
        m_text.text = Localization.Get(step.text);
        GameObject target = GameObject.Find(step.target);
        m_target = target == null ? null : target.transform;
        FtueUpdate();
    }

    private void NextStep()
    {
        if (m_steps.Count == 0)
        {
            return;
        }
        m_curStep++;
        if (m_curStep < m_steps.Count)
        {
            ShowStep();
        }
        else
        {
            EndFTUE();
        }
    }

    /// <summary>
    /// Every fixed frame: the hand stays on the object the step points at, which may move.
    /// </summary>
    public void FtueUpdate()
    {
        if (!Visible)
        {
            return;
        }
        m_hand.gameObject.SetActive(m_target != null);
        if (m_target != null)
        {
            m_hand.position = m_target.position;
        }
    }

    /// <summary>
    /// Ends the tutorial: its stage counts as done, a stage in play leaves the tutorial flow, and
    /// the end callback runs.
    /// </summary>
    public void EndFTUE()
    {
        if (m_steps.Count > 0)
        {
            int stage = m_steps[m_steps.Count - 1].stage;
            if (stage > LocalUser.Current.StageFTUEFinished)
            {
                LocalUser.Current.StageFTUEFinished = stage;
                DB.SetInt("StageFTUEFinished", stage);
            }
        }
        m_steps = new List<FtueData>();
        m_target = null;
        HideWindow(true);
        if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_FTUE)
        {
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
        }
        Action onEnd = m_onEnd;
        m_onEnd = null;
        if (onEnd != null)
        {
            onEnd();
        }
    }
}
