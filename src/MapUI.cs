/*
 * Runs the timed sequence that plays after the player passes a map blocker, and decides which
 * pop-up windows the map shows. SetBlockerHidePointStart starts the sequence, and UpdateBlocker
 * must then be polled. Each poll advances only the first phase whose start time is non-zero: a
 * pause, then a flash-in, then a flash-out, and finally the map moves to the new stage.
 * CheckPopUpWindow either shows one window from GlobalVars.InMapNeedPopWindowQueue or runs the
 * throttled periodic checks. Those checks are the notification, the new-version check and the
 * daily-reward check, and they feed the same queue through GlobalVars.SetPopWindowInMap.
 */
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;

using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;

/// <summary>
/// this class manage map ui: blocker unlock sequence and the popups shown on the map.
/// </summary>
public class MapUI
{
	#region const
    /// <summary>
    /// Durations of the three pass-blocker phases, compared against differences of
    /// Timer.GetSysTimeSinceStartUp readings: the pause before the flash, the flash-in, and the
    /// flash-out before the map moves on.
    /// </summary>
    private static readonly float HidePointTime = 1.0f;
    private static readonly float FlashInTime = 0.3f;
    private static readonly float FlashOutTime = 1.2f;
	#endregion const

    /// <summary>
    /// Set by the constructor, so it refers to the most recently created MapUI; Create builds a
    /// BirzzleMapUI, which goes through this constructor.
    /// </summary>
    public static MapUI Instance;

    protected MapUI()
    {
        Instance = this;
    }

    public static MapUI Create()
    {
        return new BirzzleMapUI();
    }
	
	#region blocker
    /// <summary>
    /// Start times of the three phases; a value of 0 marks a phase as idle, and UpdateBlocker runs
    /// only the first non-zero one.
    /// </summary>
    private float m_passBlocker_HidePointStartTime = 0.0f;
    private float m_passBlocker_FlashInStartTime = 0.0f;
    private float m_passBlocker_FlashOutStartTime = 0.0f;
/// <summary>
/// Returns true while a phase is pending and false when idle. Each phase keeps the back button
/// locked while it waits and unlocks it when it hands off. On the story path all three times are 0
/// while the story shows, so this returns false until the story's callback starts the flash-in.
/// </summary>
public bool UpdateBlocker()
		{
		if (m_passBlocker_HidePointStartTime > 0.0f)
		{
			float waitTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_HidePointStartTime;
			GlobalVars.LockBackButton = true;
			if (waitTime > HidePointTime)
			{
				// Cleared before the next phase is chosen, so this branch fires once per sequence.
				m_passBlocker_HidePointStartTime = 0.0f;
                
                BlockData blockData = CapsConfig.Blockers[GlobalVars.CurBlockerIndex];
                // A story tied to the passed blocker's stage delays the flash: the flash-in timer,
                // OpenBlock and the back-button unlock happen only in the story's completion
                // callback.
                StoryData storyData = CapsConfig.GetAfterBlockData(blockData.Stage);
                if(storyData != null)
                {
                    UIStory uiStory = UIWindowManager.Singleton.CreateWindow<UIStory>();
                    BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(uiStory);
                    uiStory.ShowBlockText(storyData,()=>{
                        m_passBlocker_FlashInStartTime = Timer.GetSysTimeSinceStartUp();
                        MapController.Instance.OpenBlock();
                        GlobalVars.LockBackButton = false;
                    });
                }
                else
                {
                    // Without a story the flash window opens now and the flash-in phase is timed
                    // from this moment.
                    m_passBlocker_FlashInStartTime = Timer.GetSysTimeSinceStartUp();
                    UIWindow flash = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFlash", UIWindowManager.Anchor.Center, false, true);
                    flash.ShowWindow();
                    GlobalVars.LockBackButton = false;
                }

			}
			return true;
		}
		if (m_passBlocker_FlashInStartTime > 0.0f)
		{
			float waitTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_FlashInStartTime;
			GlobalVars.LockBackButton = true;
			
			if (waitTime > FlashInTime)
			{
				// refresh map
				MapController.Instance.RefreshBlocker();
				m_passBlocker_FlashInStartTime = 0.0f;
				
				// Starting the flash-out timer here means the next poll goes straight to the third
				// phase.
				m_passBlocker_FlashOutStartTime = Timer.GetSysTimeSinceStartUp();
				
				UIWindow flash = UIWindowManager.Singleton.CreateWindow("UIFlash", UIWindowManager.Anchor.Center, false, true);
                flash.HideWindow(true);
                GlobalVars.LockBackButton = false;
			}

			return true;
		}
		if (m_passBlocker_FlashOutStartTime > 0.0f)
		{
			float waitTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_FlashOutStartTime;
			GlobalVars.LockBackButton = true;
			if (waitTime > FlashOutTime)
			{
				m_passBlocker_FlashOutStartTime=0.0f;
                // The map starts moving to the new stage only after the full flash-out delay,
                // which ends the sequence.
                MapController.Instance.SetNewStageMoveStart();
				GlobalVars.LockBackButton = false;
			}
			
			return true;
		}
		return false;
		}
	#endregion blocker
	#region Virtual funcs
    /// <summary>
    /// A queued map pop-up is shown once the map's head rests (no move under way), with no tutorial
    /// active and no other pop-up up. Only one is dequeued per call, and it replaces the periodic checks for that
    /// call.
    /// </summary>
    public virtual void CheckPopUpWindow(MapController.MoveFlow moveToType)
    {
		// A missing FtueManager skips the queue entirely and goes straight to the periodic checks.
		if (FtueManager.Instance != null && !FtueManager.Instance.HasFtue())
		{
			//the logic for map
			if(GlobalVars.InMapNeedPopWindowQueue.Count > 0 && moveToType == MapController.MoveFlow.None && LoginState.Instance.GetPopUpWindow() == null)
			{
				    LoginState.Instance.PopUpWindow(GlobalVars.InMapNeedPopWindowQueue.Dequeue());
				return;
			}
		}
		
		// Reached whenever nothing was dequeued, including while a tutorial runs, the head is
		// moving or another pop-up is up.
		CheckPopUpWindow();


    }

    /// <summary>
    /// Starts at 0, so the first periodic check runs once the startup clock passes 1.0.
    /// </summary>
    protected float LastCheckPopTime;

    /// <summary>
    /// Per-instance flags: the notification pop and the daily-reward evaluation each happen at most
    /// once in the life of this MapUI.
    /// </summary>
    private bool m_isPopedDailyReward = false;
    private bool m_hasCheckedPopNotification = false;
    protected virtual void CheckPopUpWindow()
    {
        // Throttle: calls at 5.2, 5.9 and 6.3 run the checks at 5.2 and 6.3 only, since 5.9 is
        // just 0.7 after the last run.
        if ((Timer.GetSysTimeSinceStartUp() - LastCheckPopTime) > 1.0)
        {
            if(!m_hasCheckedPopNotification)
            {
                NotificationManager.Singleton.PopNotification();
                m_hasCheckedPopNotification = true;
            }
			CheckNewVersionPopUp();
            CheckDailyRewardPop();
            LastCheckPopTime = Timer.GetSysTimeSinceStartUp();
        }
    }
    #endregion

    #region UI window managerment
    /// <summary>
    /// Queues UINewVersion when a newer client is recorded; when that happens it returns before the
    /// server-notice check.
    /// </summary>
    public virtual void CheckNewVersionPopUp()
    {
		// Skipped while a message box is showing, which also skips the server notice for this
		// call.
		if(UIWindowManager.Singleton.IsVisible<UIMessageBox>())
		{
			return;
		}
        try
        {
            int newVersionNumber = 0;
            int oldVersionNumber = 0;
            bool forceUpdate = DB.GetInt("ForceUpdate") > 0;
            if (DB.HasKey("NewVersion"))
            {
                oldVersionNumber = CustomConfig.clientVersionNumber;

                // Convert.ToInt32 throws on a non-numeric stored string; the catch below logs it
                // and control continues to the server-notice check.
                newVersionNumber = System.Convert.ToInt32(DB.GetString("NewVersion"));
                int lastShowDay = -1;
                if (DB.HasKey("LastShowNewVersionDay"))
                {
                    lastShowDay = DB.GetInt("LastShowNewVersionDay");
                }
                bool popNewVersion = true;
                // Order of the decision: an up-to-date client never pops. Otherwise HasNewVersion
                // is set and a forced update always pops. An unforced update never pops offline,
                // and is held back when LastShowNewVersionDay equals today's DayOfYear. Example:
                // client 105, NewVersion "107", online, unforced, last shown on day 40 and today
                // day 41 gives a pop.
                if(oldVersionNumber >= newVersionNumber)
                {
                    popNewVersion = false;
                }
                else
                {
                    GlobalVars.HasNewVersion = true;
                    if (forceUpdate)
                    {
                        popNewVersion = true;
                    }
                    else if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        //if has no internet, don't show it  everytime.
                        popNewVersion = false;
                    }
                    else if (lastShowDay == System.DateTime.Today.DayOfYear)
                    {
                        popNewVersion = false;
                    }
                    else
                    {
                        popNewVersion = true;
                    }
                }
                if (popNewVersion)
                {
                    UINewVersion newVersionWindow = UIWindowManager.Singleton.GetUIWindow<UINewVersion>();

                    newVersionWindow.SetNewVersion(newVersionNumber, oldVersionNumber);
                    GlobalVars.SetPopWindowInMap(newVersionWindow);
                    return;
                }
            }
        }
        catch (Exception E)
        {
            UnityEngine.Debug.LogError(E.ToString());
        }
		// Runs when no version window was queued: any unread local notice opens the server-notice
		// window directly, not through the map queue.
		if(CloudStore.Instance != null && CloudStore.Instance.LocalNotice.Count(p=>(p.IsRead ==false)) > 0)
		{
            UIServerNotice serverNoticeWindow = UIWindowManager.Singleton.CreateWindow<UIServerNotice>();
            serverNoticeWindow.ShowNotice(true);
		}
    }

    public void ShowMapStory()
    {
        GGManager.Log("MapUI ShowMapStory");

        // Set before the tutorial check, so it holds even when the tutorial window cuts the rest
        // short.
        GGManager.canShow = true;

        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
            return;

        // Exactly two available stages fires the SawMap starter step; any other count skips it.
        if (LocalUser.Current.StageAvailableCount == 2)
            GlobalVars.InvokeStarterStep(StarterStep.SawMap);
		
			if(GlobalVars.NeedPlayArearTip == 1)
			{
				// Cleared before the story window opens, so later calls in this run do not show
				// the area text again.
				GlobalVars.NeedPlayArearTip = 0;
				DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
				LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStory>());
				UIWindowManager.Singleton.GetUIWindow<UIStory>().ShowAreaText(MapController.Instance.BirdFly);
			}
    }

    public bool PopRate()
    {
        return false;
    }

    /// <summary>
    /// 弹出thanks for raing对话框
    /// </summary>
    public bool CheckRatePop(int newStageNumber)
    {
        // Asks only when HasComment is 0 and only at stage 23, 42, 82 or 122; for example 42
        // queues UIComment and returns true, while 43 returns false.
        if (GlobalVars.HasComment == 0)
        {

            switch (newStageNumber)
            {
                case 23:
                case 42:
                case 82:
                case 122:
                    break;
                default:
                    return false;

            }
            UIComment commentWindow = UIWindowManager.Singleton.GetUIWindow<UIComment>();
            GlobalVars.SetPopWindowInMap(commentWindow);
            return true;
        }
        return false;
    }

    public virtual bool CheckMapRewardPop(LevelRewards rewardData)
    {
		// Returns true whenever rewards exist. A Gift as the first item opens the gift pack with
		// its value and ignores any further items. Anything else, including an empty item list,
		// queues UIUnlockItem with the whole reward set.
		if(rewardData != null && rewardData.rewards != null)
		{
			if(rewardData.rewards.Items.Count>0 && rewardData.rewards.Items[0].Type == GameRewardType.Gift)
			{
				UIGiftPack.Show(rewardData.rewards.Items[0].Value);
			}
			else
			{
				UIUnlockItem unlockUI = UIWindowManager.Singleton.CreateWindow<UIUnlockItem>();
				unlockUI.SetRewards(rewardData.rewards);
				GlobalVars.SetPopWindowInMap(unlockUI);
			}
			return true;
		}
		return false;
    }
    
    public virtual bool CheckChallengeNoticePop()
    {
        // Fires only when the available stage count equals OpenChallengeStageNum exactly, in
        // online mode with challenges on; the notice returns to the stage-info window and
        // HasOpenChallenge becomes 1.
        if (LocalUser.Current.StageAvailableCount == CapsConfig.Instance.OpenChallengeStageNum && !GameEnviroment.Instance.OffLineMode && GameEnviroment.Instance.UseChallenge)
        {
            UIChallengeNotice commentWindow = UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>();
            
            commentWindow.BackWindow = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
            GlobalVars.SetPopWindowInMap(commentWindow);
            ChallengeManager.HasOpenChallenge = 1;
            DB.SetInt("HasOpenChallenge", 1);
            return true;
        }
        return false;
    }
    #endregion
    #region pass blocker
    /// <summary>
    /// Starts the blocker sequence that UpdateBlocker drives; the first phase begins on the next
    /// poll.
    /// </summary>
    public void SetBlockerHidePointStart()
    {
        m_passBlocker_HidePointStartTime = Timer.GetSysTimeSinceStartUp();
    }
    
    public virtual bool CheckDailyRewardPop()
    {
        // Once the flag is set this returns false for the life of the instance. The login and
        // stage-count gates return before setting it, so those calls try again on the next check.
        if(m_isPopedDailyReward)
        {
            return false;
        }
        if (!GameEnviroment.Instance.OffLineMode)
        {
            if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            {
                return false;
            }
        }
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
        {
            return false;
        }

        int clickedDay = 0;
        bool bCanGetReward = LocalUser.Current.CanGetDailyReward(out clickedDay);

        if (bCanGetReward)
        {
            UIDailyRewards rewardNoticeWindow = UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>();
            GlobalVars.SetPopWindowInMap(rewardNoticeWindow);
            m_isPopedDailyReward = true;
        }
        
        // Set whether or not a reward was available, so CanGetDailyReward is consulted at most
        // once per instance.
        m_isPopedDailyReward = true;
        return bCanGetReward;

    }

    #endregion
}
