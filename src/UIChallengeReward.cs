/*
 * Shows the previous challenge day's rank reward and lets the player claim it. OnShow writes the
 * date label and starts loading rank data. RankManager then calls OnLoadRankFinished, which
 * computes the gold and pet-point rewards into fields and shows them together with the world
 * progress and the rank list. The confirm handler uses those fields: it snapshots and clears the
 * stored challenge result, adds the reward to the cloud user and uploads it. On success
 * OnGetRewardSuccess grants the rewards locally; on failure the snapshot is written back. Each
 * frame OnUpdate keeps the player's own rank row inside the visible clip area.
 */
using UnityEngine;
using System;

public class UIChallengeReward : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            // The button is disabled first so a second claim cannot start while the upload is
            // pending. Only the failure callback or the next OnShow enables it again.
            GetChildComponent<UIButton>("ConfirmBtn").isEnabled = false;
            // When no reward can be claimed, the button just closes the popup.
            if (ChallengeManager.CanGetChallengeReward())
            {
                // activity
                ActivityManager.Singleton.PhoneFareActivityChallengeRank = RankManager.Singleton.MyRank;
                // When the phone-fare mission fires, its window is queued in
                // GlobalVars.InMapNeedPopWindowQueue instead of being shown here.
                if (ActivityManager.Singleton.InvokePhoneFareMission(ActivityManager.ActivityPhoneFareType.CHALLENGE_RANK))
                {
                    GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UIActivityPhoneFare>());
                }
                // These seven values are captured before any field of the user record changes, so
                // the upload failure callback can restore each one exactly.
                int score = CloudStore.Instance.CurrentUser.ChallengeScore; // last day's challenge score
                int level = CloudStore.Instance.CurrentUser.ChallengeLevel; // last day's challenge rank index
                int rank = CloudStore.Instance.CurrentUser.ChallengeRank; // last day's challenge rank
                string day = CloudStore.Instance.CurrentUser.ChallengeDay; // last day
                int reputation = CloudStore.Instance.CurrentUser.ChallengeReputation; // last day's challenge reputation
                int petpoint = CloudStore.Instance.CurrentUser.ChallengeFriendPoint; // last day's challenge petpoint
                int reputation1 = CloudStore.Instance.CurrentUser.PeriodRankScore; // last day's period challenge reputation

                CloudStore.Instance.CurrentUser.ChallengeScore = 0; // clear challenge data
                CloudStore.Instance.CurrentUser.ChallengeLevel = -1;
                CloudStore.Instance.CurrentUser.ChallengeRank = 0;
                // The stored day uses underscores, which are swapped for dashes so
                // Convert.ToDateTime can parse it. The parse must run before ChallengeDay is
                // overwritten two lines below.
                DateTime dt = Convert.ToDateTime(CloudStore.Instance.CurrentUser.ChallengeDay.Replace("_", "-"));
                int oldMonth = dt.Month;
                int currMonth = GlobalVars.ServerTime.Month;
                CloudStore.Instance.CurrentUser.ChallengeDay = GlobalVars.ServerTime.ToChallengeDay();
                // reputationReward is set by OnLoadRankFinished and is added to both the
                // reputation and the friend-point totals. If the ranks have not loaded, the field
                // still holds its default of 0.
                CloudStore.Instance.CurrentUser.ChallengeReputation += reputationReward;
                CloudStore.Instance.CurrentUser.ChallengeFriendPoint += reputationReward;

                // PeriodRankScore accumulates while the server month matches the claimed day's
                // month. Otherwise it restarts at the reward; for example, a day in month 3
                // claimed in month 4 sets it to exactly reputationReward.
                if (oldMonth == currMonth)
                {
                    CloudStore.Instance.CurrentUser.PeriodRankScore += reputationReward;
                }
                else
                {
                    CloudStore.Instance.CurrentUser.PeriodRankScore = reputationReward;
                }

                // The upload commits all the changes above. The failure lambda restores every
                // snapshotted field, shows a network-error message and enables the button again so
                // the player can retry.
                CloudLoginManager.Instance.UploadUserData(OnGetRewardSuccess, () =>
                {
                    CloudStore.Instance.CurrentUser.ChallengeScore = score;
                    CloudStore.Instance.CurrentUser.ChallengeLevel = level;
                    CloudStore.Instance.CurrentUser.ChallengeRank = rank;
                    CloudStore.Instance.CurrentUser.ChallengeDay = day;
                    CloudStore.Instance.CurrentUser.ChallengeReputation = reputation;
                    CloudStore.Instance.CurrentUser.ChallengeFriendPoint = petpoint; ;
                    CloudStore.Instance.CurrentUser.PeriodRankScore = reputation1;
                    UIMessageBox.Show("网络连接出错,请重试!");
                    GetChildComponent<UIButton>("ConfirmBtn").isEnabled = true;
                });

                // This runs right after the upload starts, without waiting for its result, and
                // uses the rank snapshotted before the reset.
                ActivityManager.Singleton.InvokeChallengeRankMission((int)rank);
            }
            else
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            }
        });
        // init rank item
        GameObject rankItemTemp = GetChildComponent<Transform>("RankItem1").gameObject;
        // RankItem1 serves as the template. Copies RankItem2 to RankItem20 are made under the same
        // parent, scale and position, which gives the 20 named rows that OnUpdate looks up.
        for (int i = 2; i <= 20; i++)
        {
            GameObject rankItem = GameObject.Instantiate(rankItemTemp) as GameObject;
            rankItem.transform.parent = rankItemTemp.transform.parent;
            rankItem.transform.localScale = rankItemTemp.transform.localScale;
            rankItem.transform.localPosition = rankItemTemp.transform.localPosition;
            rankItem.name = "RankItem" + i;
        }

        m_myRankItem = this.GetChildComponent<Transform>("RankItemMySelf");
        m_clipPanel = this.GetChildComponent<Transform>("ClipPanel");
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        UIWindowManager.Singleton.DestroyWindow(this);
    }

    /// <summary>
    /// Runs only after a successful upload. It reports analytics if enabled, adds the gold and pet
    /// points, plays fly effects from the reward icons, saves local reputation, closes the popup
    /// after a 2 second delay and refreshes the month data.
    /// </summary>
    void OnGetRewardSuccess()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:GetPetPointByChallenge", reputationReward);
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:GetChallengeRankCoins", goldReward);
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:GetChallengeRankReputation", reputationReward);
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", goldReward, "Challenge", "RankRewardGold");
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", reputationReward, "Challenge", "RankRewardCampPoint");
        }
        if (GameEnviroment.Instance.EnableTD)
        {
            TDGAVirtualCurrency.OnReward(goldReward, "GetChallengeRankCoins");
        }
        RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;
        PaymentManager.GetInstance().AddCoins(goldReward);
        PetManager.Singleton.AddPetPoint(reputationReward);
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, GetChildComponent<UISprite>("GoldImg"), goldReward);
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, GetChildComponent<UISprite>("ReputationImg"), reputationReward);
        // Local reputation gets the same increase as the cloud ChallengeReputation and is saved
        // under the "Reputation" key.
        LocalUser.Current.Reputation += reputationReward;
        DB.SetInt("Reputation", LocalUser.Current.Reputation);
        Timer.AddDelayFunc(2, () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        // The month challenge data is uploaded only after the rank for the current server month
        // has been fetched.
        CloudStore.Instance.GetChallengeWeekRank(GlobalVars.ServerTime.Month, () =>
        {
            CloudStore.Instance.UploadMonthChallengeData();
        });
    }

    /// <summary>
    /// goldReward and reputationReward are filled by OnLoadRankFinished and read by the confirm
    /// handler and OnGetRewardSuccess. nextRank, nextGold and nextRaputation only receive the out
    /// values.
    /// </summary>
    int goldReward;
    int nextRank;
    int reputationReward;
    int nextGold;
    int nextRaputation;
    /// <summary>
    /// m_myRankItem is the player's own row, positioned by OnUpdate. m_clipPanel is the clipped
    /// panel that holds the RankItem rows.
    /// </summary>
    Transform m_myRankItem;
    Transform m_clipPanel;

    /// <summary>
    /// This callback is passed to RankManager.InitChallengeData in OnShow.
    /// </summary>
    public void OnLoadRankFinished()
    {
        // progress bar
        var rate = 1 - (double)RankManager.Singleton.MyRank / RankManager.Singleton.CurrChallengeUserCount - 0.001;
        // rate is the share of players ranked below the player, minus 0.001. For example, rank 10
        // of 1000 gives 1 - 0.01 - 0.001 = 0.989, which P1 shows as 98.9%. Rank 1000 of 1000 gives
        // -0.001, which is clamped to 0.
        if (rate < 0d) rate = 0d;
        string rateText = rate.ToString("P1");

        UILabel lb = GetChildComponent<UILabel>("WorldProgress");
        if (lb != null)
        {
            lb.text = string.Format(Localization.Get("UIChallengeWorldProgress"), rateText);
        }

        // reward
        ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount,
            CloudStore.Instance.CurrentUser.ChallengeRank,
            out goldReward, out reputationReward, out nextRank, out nextGold, out nextRaputation);

        // A positive tree effect multiplies the pet-point reward, so a PlusRate of 2 turns 50 into
        // 100. This is applied before the labels, so the shown and claimed amounts match.
        int PlusRate = TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.PlusChallengePetpointReward);
        if (PlusRate > 0)
        {
            reputationReward = PlusRate * reputationReward;
        }

        lb = GetChildComponent<UILabel>("RankGold");
        if (lb != null) lb.text = goldReward.ToString();

        lb = GetChildComponent<UILabel>("RankReputation");
        if (lb != null) lb.text = reputationReward.ToString();

        // rank list
        UIChallengeList.DisplayList(RankManager.Singleton.GetRankList(), m_myRankItem, m_clipPanel);

        // Ends the loading state that OnShow began.
        WindowHelper.LoadingData(this, false);
    }

    public override void OnShow()
    {
        base.OnShow();
        // Enabled on every show, because the confirm handler disables it.
        GetChildComponent<UIButton>("ConfirmBtn").isEnabled = true;
        // If writing the day label throws, for example because ChallengeDay is null, the stored
        // result is reset. The popup then closes after 2 seconds and no ranks are loaded.
        try
        {
            GetChildComponent<UILabel>("TimeTxt").text = CloudStore.Instance.CurrentUser.ChallengeDay.Replace("_", ".");
        }
        catch
        {
            CloudStore.Instance.CurrentUser.ChallengeRank = 0;
            CloudStore.Instance.CurrentUser.ChallengeReputation = 0;
            CloudStore.Instance.CurrentUser.ChallengeLevel = -1;
            CloudStore.Instance.CurrentUser.ChallengeScore = 0;
            CloudStore.Instance.CurrentUser.ChallengeDay = string.Empty;
            Timer.AddDelayFunc(2f, () =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            });
            return;
        }
        
        // Starts the loading state with a callback that shows ChallengeNetError and closes the
        // popup once the message is confirmed.
        WindowHelper.LoadingData(this, true, () =>
        {
            UIMessageBox.Show(Localization.Get("ChallengeNetError"), true, () =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            });
        });
        RankManager.Singleton.InitChallengeData(OnLoadRankFinished, false);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // A MyRank of -1 means no rank is known yet, so the row is not moved.
        if (RankManager.Singleton.MyRank > -1)
        {
            int thisChallengeItemIndex = RankManager.Singleton.MyRank;
            // Ranks above 20 have no row of their own, so RankItem16 is used as the anchor. For
            // example, rank 57 follows row 16 and is then clamped into view.
            if (RankManager.Singleton.MyRank > 20)
                thisChallengeItemIndex = 16;
            // This is the assumed row height. Half of it is trimmed from each edge of the view so
            // the whole row stays visible.
            float rankitemHeight = 80;
            UIPanel rankClipPanel = m_clipPanel.GetComponent<UIPanel>();
            Transform thisChallengeItem = m_clipPanel.transform.FindChild("RankItem" + thisChallengeItemIndex);
            float thisChallengeItemPos = m_clipPanel.localPosition.y;
            if (thisChallengeItem != null) thisChallengeItemPos += thisChallengeItem.transform.localPosition.y;
            // These are the top and bottom of the visible clip window, inset by half a row.
            // Clamping between them makes the player row track its list row while that row is in
            // view and stick to the nearer edge otherwise. If the row is not found, the panel's
            // own y is used.
            float clipPanelScreenTopPos = m_clipPanel.localPosition.y + rankClipPanel.GetViewSize().y / 2 + rankClipPanel.clipOffset.y - rankitemHeight / 2;
            float clipPanelScreenBottomPos = m_clipPanel.localPosition.y - rankClipPanel.GetViewSize().y / 2 + rankClipPanel.clipOffset.y + rankitemHeight / 2;
            if (thisChallengeItemPos > clipPanelScreenTopPos) thisChallengeItemPos = clipPanelScreenTopPos;
            if (thisChallengeItemPos < clipPanelScreenBottomPos) thisChallengeItemPos = clipPanelScreenBottomPos;
            m_myRankItem.LocalPositionY(thisChallengeItemPos);
        }
    }
}
