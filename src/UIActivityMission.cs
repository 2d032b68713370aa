/*
 * Shows the mission activity, downloads its banner and claims its reward. OnCreate builds three
 * mission rows from one template and starts a coroutine that loads the banner from a configured
 * address. OnShow refreshes each row's progress, the remaining time, and the get button's
 * visibility and label. The config switches between a gift-bag reward and a phone-fare exchange.
 * OnGet follows the same switch: it pops the gift bag and records the claim locally and in the
 * cloud, or it opens the exchange window.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIActivityMission : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();

        m_getBtn = GetChildComponent<UIButton>("GetBtn");
        m_restDay = GetChildComponent<UILabel>("RestTime");
        m_title = GetChildComponent<UILabel>("TitleTxt");
        m_getBtnTxt = m_getBtn.transform.FindChild<UILabel>("GetBtnTxt");

        AddChildComponentMouseClick("GetBtn", OnGet);

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        
        // Row one comes from the layout. Rows two and three are clones placed 160 units lower
        // each, so row three sits 320 below the first. The array size of three fixes the row
        // count.
        m_items[0] = GetChildComponent<Transform>("MissionItem1");
        for (int i = 0; i < m_items.Length; i++)
        {
            var index = i;
            if (i != 0)
            {
                var go = (GameObject)GameObject.Instantiate(m_items[0].gameObject);
                go.transform.parent = m_items[0].parent;
                go.transform.localPosition = new Vector3(0, m_items[0].localPosition.y - 160 * i);
                go.transform.localScale = Vector3.one;
                go.name = "ActivityLevelItem" + (i + 1);

                m_items[i] = go.transform;
            }            
        }

        Match3Application.Singleton.StartCoroutine(LoadImage());
    }

    IEnumerator LoadImage()
    {
        // Waits one frame before finding the banner and starting the download. The texture is
        // assigned only after the request completes.
        yield return 0;
        var banner = GetChildComponent<UITexture>("ActivityBg");
        var www = new WWW("http://" + CustomConfig.ActivityMissionImgUrl);
        yield return www;

        banner.mainTexture = www.texture;
    }
    

    public override void OnShow()
    {
        base.OnShow();

        for (int i = 0; i < m_items.Length; i++)
        {
            RefreshLevelItem(m_items[i], i);
        }

        // The get button is visible only while ActivityManager reports the reward as claimable.
        m_getBtn.gameObject.SetActive(ActivityManager.Singleton.IsActivityMissionCanGetReward());

        DateTime endDate = ActivityManager.Singleton.GetTimeActivityEndDate(ActivityManager.ActivityType.MISSION);
        DateTime now = ActivityManager.Singleton.Now();
        TimeSpan ts = endDate - now;
        // Remaining time shows whole days when at least one is left, otherwise whole hours,
        // otherwise a fixed one-hour text. For example, 2 days 5 hours shows 2 days, and 0 days 3
        // hours shows 3 hours. Forty minutes or a past end date falls to the last branch.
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

        //活动奖励
        if (CustomConfig.ActivityMissionRewardOrPhoneFare == 0)
        {
            m_getBtnTxt.text = Localization.Get("UIMissionGetRewardBtn");
        }
        else//电话费
        {
            m_getBtnTxt.text = Localization.Get("UIActivityPhoneFareExchange");
        }


        m_title.text = CustomConfig.ActivityMissionTitle;
    }

    void RefreshLevelItem(Transform trans, int index)
    {
        var mission = ActivityManager.Singleton.MissionActivities[index];
        UILabel desLabel = trans.FindChild<UILabel>("DesTxt");
        UILabel progressLabel = trans.FindChild<UILabel>("ProgressTxt");
        UILabel missionIDLabel = trans.FindChild<UILabel>("MissionIdTxt");
        UIProgressBar progressBar = trans.FindChild<UIProgressBar>("ProgressBar");
        Transform finishImg = trans.FindChild("FinishImg");

        // The row index also selects the description from CustomConfig.ActivityMissionDesc, which
        // needs at least three entries.
        desLabel.text = CustomConfig.ActivityMissionDesc[index];
        int progress = ActivityManager.Singleton.GetActivityMissionProgress(index);
        int target = ActivityManager.Singleton.GetActivityMissionTargetProgress(index);
        // The text's denominator is the mission's first value. The bar and finish mark use
        // ActivityManager's target instead, so progress 3 with target 5 gives a bar of 0.6 and no
        // mark.
        progressLabel.text = string.Format("{0}/{1}", progress, mission.Values[0]);
        progressBar.value = (float)progress / (float)target;
        missionIDLabel.text = (index + 1).ToString();

        finishImg.gameObject.SetActive(progress >= target);
    }

    void OnGet()
    {
        // Checked again on click. In reward mode the claim is recorded in LocalUser and DB, and
        // uploaded, only inside the gift bag's callback.
        if(ActivityManager.Singleton.IsActivityMissionCanGetReward())
        {
            if (CustomConfig.ActivityMissionRewardOrPhoneFare == 0)
            {
                UIGetGiftBag.Pop(CustomConfig.ActivityMissionRewards, () =>
                {
                    LocalUser.Current.ActivityMissionGet = 1;
                    DB.SetInt("ActivityMissionGet", 1);
                    CloudLoginManager.Instance.UploadUserData(null, null);
                });
            }            
            else//电话费
            {
                UIActivityPhoneFareExchange.Show(true, CustomConfig.ActivityMissionPhoneFare);
            }
        }
    }

    private Transform[] m_items = new Transform[3];
    private UIButton m_getBtn;
    private UILabel m_restDay;

    private UILabel m_getBtnTxt;
    private UILabel m_title;
}
