/*
 * A start-button window that begins the unlimited-heart timed activity, then returns the HUD to
 * the map in two half-second stages.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class UIActivityStart : UIWindow
{
    private UIButton m_startBtn;

    public override void OnCreate()
    {
        m_startBtn = GetChildComponent<UIButton>("StartBtn");
        AddChildComponentMouseClick("StartBtn", OnStart);
    }

    public override void OnShow()
    {
        m_startBtn.isEnabled = true;
        base.OnShow();
    }

    /// <summary>
    /// The window is destroyed after its hide effect completes rather than kept hidden.
    /// </summary>
    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        UIWindowManager.Singleton.DestroyWindow(this, false);
    }

    void OnStart()
    {
        // Disabled at once so a second click cannot start the activity twice; OnShow re-enables
        // it.
        m_startBtn.isEnabled = false;
        List<ActivityManager.Activity> activities = ActivityManager.Singleton.GetActivitiesData();
        // Passes the first NOLIMIT_HEART entry, or the default value when none exists.
        ActivityManager.Activity heartActivity = activities.FirstOrDefault(p => p.type == ActivityManager.ActivityType.NOLIMIT_HEART);
        ActivityManager.Singleton.InitTimeActivity(heartActivity);
        HudManager.Instance.HideAllItem(false);

		// After 0.5 s the heart display is refreshed and a single HUD item is shown. 0.5 s later
		// the popup closes and the map items return, 1 s after the click in total.
		Timer.AddDelayFunc (0.5f, delegate {
			((BirzzleHudManager)HudManager.Instance).RefreshHeartTrans();
			HudManager.Instance.SetShowItem(false, true, false, false, false, false, false);

			
			Timer.AddDelayFunc (0.5f, delegate{
				LoginState.Instance.ClosePopUpWindow(true);
				HudManager.Instance.ShowMapItems();
			});
		});
    }

}
