using System;
using System.Collections.Generic;

/// <summary>
/// The loading screen put over a change of screen. ShowLoading runs its callback once the screen
/// covers everything; HideLoading runs its callback once the screen is gone. A screen shown with a
/// time-out takes itself away if nobody hid it in time. It is drawn over every window shown before.
/// </summary>
[UIWindow(UIWindowType.POPUP, "UILoading", UIUIInitMode.InitOnUse, UIUIMemoryMode.Reserve, UIWindowStackMode.Stack)]
public class UILoading : UIWindow
{
    private List<Action> m_onShown = new List<Action>();
    private List<Action> m_onHidden = new List<Action>();
    private int m_showCount;

    public override void OnCreate()
    {
        base.OnCreate();
        GetChildComponent<UILabel>("TipText").text = Localization.Get("LoadingHint") + Localization.Get("SingleTip" + UnityEngine.Random.Range(1, 7));
    }

    /// <summary>
    /// Puts the loading screen up; onShown runs once it covers the screen (at once if it is up
    /// already). With a timeOut above 0 the screen goes away after that many seconds unless hidden
    /// before, and onTimeOut runs then.
    /// </summary>
    public static void ShowLoading(Action onShown = null, float timeOut = 0f, Action onTimeOut = null)
    {
        UILoading loading = UIWindowManager.Singleton.GetUIWindow<UILoading>();
        loading.m_showCount++;
        if (timeOut > 0f)
        {
            int showCount = loading.m_showCount;
            Timer.AddDelayFunc(timeOut, () =>
            {
                if (loading.m_showCount == showCount && loading.Visible)
                {
                    HideLoading(onTimeOut);
                }
            });
        }
        if (loading.uiWindowState == UIWindowStateEnum.Show)
        {
            if (onShown != null)
            {
                onShown();
            }
            return;
        }
        if (onShown != null)
        {
            loading.m_onShown.Add(onShown);
        }
        loading.ShowWindow();
    }

    /// <summary>
    /// Takes the loading screen away; onHidden runs once it is gone (at once if it is not up).
    /// </summary>
    public static void HideLoading(Action onHidden = null)
    {
        UILoading loading = UIWindowManager.Singleton.GetUIWindow<UILoading>();
        if (!loading.Visible)
        {
            if (onHidden != null)
            {
                onHidden();
            }
            return;
        }
        if (onHidden != null)
        {
            loading.m_onHidden.Add(onHidden);
        }
        loading.HideWindow(true);
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        RunAll(m_onShown);
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        RunAll(m_onHidden);
    }

    private static void RunAll(List<Action> actions)
    {
        Action[] current = actions.ToArray();
        actions.Clear();
        foreach (Action action in current)
        {
            action();
        }
    }
}
