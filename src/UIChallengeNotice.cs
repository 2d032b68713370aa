/*
 * A challenge notice popup. OK closes the popup, opens the challenge list, logs an analytics event
 * when analytics is enabled, and advances the starter step. Close only closes the popup. When the
 * window closes, BackWindow is popped up again if it is set and is then cleared. The window is
 * destroyed once its hide effect has finished.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class UIChallengeNotice : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", delegate()
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
            LoginState.Instance.PopChallengeListUI();
            if (GameEnviroment.Instance.EnableGA)
                GA_Wrapper.AddDesignEvent("ChallengeUI:ChallengeNoticeClick");
            GlobalVars.InvokeStarterStep(StarterStep.ClickNoticeBtn);
        });
        AddChildComponentMouseClick("CloseBtn", delegate()
            {
                LoginState.Instance.ClosePopUpWindow(true, false);
            });
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        if (BackWindow != null)
        {
            LoginState.Instance.PopUpWindow(BackWindow);
        }
        // BackWindow is cleared so that a later close does not reopen the same window again.
        BackWindow = null;
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        UIWindowManager.Singleton.DestroyWindow(this);
    }

    public override void OnShow()
    {
        base.OnShow();
        if (GameEnviroment.Instance.EnableGA)
            GA_Wrapper.AddDesignEvent("ChallengeUI:ShowChallengeNotice");
    }

    public UIWindow BackWindow
    {
        get;
        set;
    }
}
