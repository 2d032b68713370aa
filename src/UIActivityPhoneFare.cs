/*
 * Runs the phone-fare mission ladder, with one row per phone-fare activity cloned from a template.
 * A separate active row stands in for the mission currently in progress. OnShow refreshes the
 * login mission and finishes any completed missions, uploading data when one did. It then restyles
 * and positions the rows and shows the time left and the total earned. After the show animation,
 * OnShowEffectPlayOver flies a token from the newest finished row to the total, which updates on
 * arrival. Cancel can queue the stage-info window for the map while a tutorial step is unfinished.
 */
using System;
using UnityEngine;

public class UIActivityPhoneFare : UIWindow
{

	// Use this for initialization
	public override void OnCreate () {
		base.OnCreate();

        m_restDay = GetChildComponent<UILabel>("RestDayTxt");
        m_item = GetChildComponent<Transform>("Item");
        m_itemActive = GetChildComponent<Transform>("ItemActive");
        m_phoneFareTotal = GetChildComponent<UILabel>("PhoneFareTotal");

        AddChildComponentMouseClick("ConfirmBtn", ()=>
        {
            // Each completed mission is worth 6 units of credit, so progress 3 shows 18.
            // Progress beyond the ladder length marks an exchange that has already been made.
            int progress = LocalUser.Current.ActivityPhoneFareProgress;
            if (progress > m_items.Length) return;
            UIActivityPhoneFareExchange.Show(false, progress * 6);
        });
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            // OnShow sets this static flag when a tutorial step is unfinished. Cancel then queues
            // the stage-info window before closing and clears the flag.
            if (isPopUpStageInfo)
            {
                GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            }
            Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false);
            isPopUpStageInfo = false;    
        });

        // The array is sized from the activity list and slot zero reuses the template, so at least
        // one activity is required. Clones start at the origin until ResetItemsPosition lays them
        // out.
        m_items = new Transform[ActivityManager.Singleton.PhoneFareActivities.Count];
        m_items[0] = m_item;
        m_items[0].name = "Item1";
        for (int i = 1; i < ActivityManager.Singleton.PhoneFareActivities.Count; i++)
        {
            var go = (GameObject)GameObject.Instantiate(m_item.gameObject);
            go.transform.parent = m_item.parent;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            m_items[i] = go.transform;
            m_items[i].name = "Item" + (i + 1);
        }
	}

    public override void OnShow()
    {
        base.OnShow();

        if (FtueManager.Instance.CurrentFtue != null && !FtueManager.Instance.CurrentFtue.finished)
        {
            isPopUpStageInfo = true;
        }

        InitActivity();

        ActivityManager.Singleton.RefreshPhoneFareMissionLogin();
        // Progress captured before pending missions are finished. Rows from here up to the new
        // progress count as newly completed.
        m_lastProgress = LocalUser.Current.ActivityPhoneFareProgress;
        var finishFlag = false;
        // Called until it returns false. Any true return uploads user data and targets the fly
        // effect at the row just below the new progress, so progress 3 gives row index 2.
        while (ActivityManager.Singleton.PhoneFareMissionFinish())
        {
            finishFlag = true;
        }
        if(finishFlag)
        {
            CloudLoginManager.Instance.UploadUserData(null, null);
            m_flyEffectIndex = LocalUser.Current.ActivityPhoneFareProgress - 1;
        }

        RefreshItems();
        ResetItemsPosition();

        DateTime endDate = ActivityManager.Singleton.GetTimeActivityEndDate(ActivityManager.ActivityType.PHONE_FARE);
        DateTime now = ActivityManager.Singleton.Now();
        TimeSpan ts = endDate - now;
        if (ts.Days > 0)
        {
            m_restDay.text = Localization.Get("UIActivityPhoneFareRestDay") + ts.Days + Localization.Get("TxtDays");
        }
        else if (ts.Hours > 0)
        {
            m_restDay.text = Localization.Get("UIActivityPhoneFareRestDay") + ts.Hours + Localization.Get("TxtHours");
        }
        else
        {
            m_restDay.text = Localization.Get("Txt1Hour");
        }

        // The total uses the earlier progress capped at the row count, so new credit appears only
        // when the fly effect lands. For example, going from 2 to 3 shows 12 first, then 18.
        m_phoneFareTotal.text = (Mathf.Min(m_lastProgress, m_items.Length) * 6).ToString();
    }

    public override void OnHide()
    {
        base.OnHide();
        // Clearing the index stops an effect that never played from firing on a later show.
        m_flyEffectIndex = -1;
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        // Runs after the show animation so the token starts from the row's final position.
        if (m_flyEffectIndex != -1)
        {
            PlayFlyEffect(m_flyEffectIndex);
            m_flyEffectIndex = -1;
        }
    }

    void RefreshItems()
    {
        for (int i = 0; i < m_items.Length; i++)
        {
            // The row at the current progress is drawn into the shared active item, and
            // ResetItemsPosition hides that row's own slot. Once progress reaches the row count,
            // the active item is hidden and every row uses the finished style.
            if (i == LocalUser.Current.ActivityPhoneFareProgress)
                RefreshItem(m_itemActive, i);
            else
                RefreshItem(m_items[i], i);
        }

        m_itemActive.gameObject.SetActive(LocalUser.Current.ActivityPhoneFareProgress < m_items.Length);
    }

    void RefreshItem(Transform trans, int index)
    {
        UISprite BG = trans.FindChild<UISprite>("BG");
        UISprite missionImg = trans.FindChild<UISprite>("MissionImg");
        UILabel missionIDLabel = trans.FindChild<UILabel>("MissionIdTxt");
        UILabel desLabel = trans.FindChild<UILabel>("DesTxt");
        UILabel lockedTxt = trans.FindChild<UILabel>("LockedTxt");
        Transform finishImg = trans.FindChild("FinishImg");
        Transform finishEffect = trans.FindChild("FinishEffect");
        // Not every row needs this child, so it is checked before being hidden.
        if (finishEffect != null)
        {
            finishEffect.gameObject.SetActive(false);
        }

        missionIDLabel.text = (index + 1).ToString();
        desLabel.text = Localization.Get("UIActivityPhoneFareMissionDes" + (index + 1));
        // Finished rows get the finished palette, the finish mark and a hidden lock text. Rows
        // finished since m_lastProgress also turn on their effect after half a second.
        if (index < LocalUser.Current.ActivityPhoneFareProgress)
        {
            BG.color = NGUIMath.HexToColor(0xa5904dffu);
            missionImg.color = NGUIMath.HexToColor(0xfeeebbffu);
            lockedTxt.color = NGUIMath.HexToColor(0xfeeebbffu);
            desLabel.color = NGUIMath.HexToColor(0xfeeebbffu);
            missionIDLabel.color = NGUIMath.HexToColor(0xfeeebbffu);
            finishImg.gameObject.SetActive(true);
            lockedTxt.gameObject.SetActive(false);
            if (index >= m_lastProgress)
            {
                Timer.AddDelayFunc(0.5f, ()=>
                {
                    finishEffect.gameObject.SetActive(true); 
                });
            }
        }
        else if (index == LocalUser.Current.ActivityPhoneFareProgress)
        {
            UILabel progressLabel = trans.FindChild<UILabel>("ProgressTxt");
            UISprite progressImg = trans.FindChild<UISprite>("ProgressImg");

            var activity = ActivityManager.Singleton.CurrentPhoneFareActivity;
            int target = 0;
            // Stage, star and login missions take their target from the activity's param;
            // challenge rank gets a target of 0.
            switch (activity.type)
            {
                case ActivityManager.ActivityPhoneFareType.STAGE:
                case ActivityManager.ActivityPhoneFareType.STAR:
                case ActivityManager.ActivityPhoneFareType.LOGIN:
                    target = activity.param;
                    break;
                case ActivityManager.ActivityPhoneFareType.CHALLENGE_RANK:
                    target = 0;
                    break;
            }

            int progress = ActivityManager.Singleton.GetCurrentPhoneFareMissionProgress();
            // Fill is progress over target, so 2 of 5 gives 0.4.
            progressImg.fillAmount = (float)progress / (float)target;
            
            progressLabel.text = string.Format("{0}/{1}", progress, target);
        }
        else
        {
            // Locked rows get the grey palette, show the lock text and clear the description.
            BG.color = NGUIMath.HexToColor(0x95908cffu);
            missionImg.color = NGUIMath.HexToColor(0xe2e2e2ffu);
            lockedTxt.color = NGUIMath.HexToColor(0xe2e2e2ffu);
            missionIDLabel.color = NGUIMath.HexToColor(0xe2e2e2ffu);
            finishImg.gameObject.SetActive(false);
            lockedTxt.gameObject.SetActive(true);
            desLabel.text = string.Empty;
        }
    }

    void ResetItemsPosition()
    {
        // Rows step 75 units down. The current row's slot is hidden and the active item placed
        // there, and every later row moves a further 85 down. With progress 1 the rows sit at 0,
        // -75 (active) and -235.
        var offset = 0;
        for (int i = 0; i < m_items.Length; i++)
        {
            m_items[i].LocalPositionY(-75 * i + offset);
            if (i == LocalUser.Current.ActivityPhoneFareProgress)
            {
                m_items[i].gameObject.SetActive(false);
                m_itemActive.localPosition = m_items[i].localPosition;
                offset = -85;
            }
            else
            {
                m_items[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Initializes every open phone-fare activity. Being static, it can run before the window is
    /// shown.
    /// </summary>
    public static void InitActivity()
    {
        var activities = ActivityManager.Singleton.GetActivitiesData();
        for (int i = 0; i < activities.Count; i++)
        {
            var activity = activities[i];
            if (activity.type == ActivityManager.ActivityType.PHONE_FARE && activity.isOpen)
            {
                ActivityManager.Singleton.InitTimeActivity(activity);
            }
        }
    }

    void PlayFlyEffect(int index)
    {
        // Flies from the row's FlyTag to the Tag under the total label. The particle and the
        // sprite share one attractor. On arrival, the sprite's callback sets the total to progress
        // × 6 and plays a splash.
        var item = m_items[index].FindChild("FlyTag");
        var toTag = m_phoneFareTotal.transform.FindChild("Tag");
        Vector2 fromPos = UIToolkits.GetUIObjectScreenPos(item, CurCamera);
        Vector2 toPos = UIToolkits.GetUIObjectScreenPos(toTag, CurCamera);
        FlyAttractor attractor = new FlyAttractor();
        attractor.attractor = toPos;
        attractor.attractorAcc = 200;
        attractor.gravity = 50f;
        attractor.startTime = Time.realtimeSinceStartup;
        attractor.startSpeed = new Vector2(-200, 500);
        FlyEffectManager.Singleton.AddFlyPartileWithAttractorReverse(attractor, "StarDropEffect", fromPos, null);
        FlyEffectManager.Singleton.AddFlyEffectWithAttractorReverse(attractor, EffectSprite.UIBoardSpriteOnUI, "FlyPhoneFare", fromPos, () =>
        {
            m_phoneFareTotal.text = (LocalUser.Current.ActivityPhoneFareProgress * 6).ToString();
            FlyEffectManager.Singleton.AddPartile("StarSplashEffect", null, 0, 0, toTag, 0f, 1);
        }, true);
    }

    private Transform[] m_items;
    private Transform m_item;
    private Transform m_itemActive;
    private UILabel m_restDay;

    private UILabel m_phoneFareTotal;

    private int m_flyEffectIndex = -1;
    private int m_lastProgress;

    public static bool isPopUpStageInfo = false;
}
