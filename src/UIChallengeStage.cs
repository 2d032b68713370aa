/*
 * Runs the result screen shown after each challenge stage and decides whether the player
 * continues, quits or collects a reward; a progress value of 5 is treated as the final stage.
 * Refresh adds score bonuses, settles win or loss, claims the stage's daily reward and asks
 * CloudStore for the player's rank. While that is pending, m_QuitBlock stops the back button from
 * doing anything. OnUpdate animates the bird and watches the daily countdown, and it lifts the
 * block when the rank reply arrives or 5 seconds pass; after a loss, a 2-second timer lifts it
 * instead. OnConfirm either loads the next stage or quits. State is shared through the static
 * fields of ChallengeManager, UIGameHeadRank and GlobalVars.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
public class UIChallengeStage : UIWindow
{
    /// <summary>
    /// Set in Refresh. It chooses which board is shown, what OnConfirm and OnBack do, and whether
    /// the bird falls.
    /// </summary>
    private bool m_bWin;

    private NumberDrawer m_currGoldNum;
    private NumberDrawer m_currPetPointNum;

    private NumberDrawer m_highestScore;
    private NumberDrawer m_finishGoldReward;
    private NumberDrawer m_finishReputaion;
    private TweenScale m_confirmBtnAnim;
    private UIButton m_confirmBtn;

    /// <summary>
    /// While true, OnBack ignores input. Refresh sets it; the 2-second loss timer, the rank reply
    /// or the 5-second fallback in OnUpdate clears it.
    /// </summary>
    private bool m_QuitBlock = false;

    private int m_userCount;
    /// <summary>
    /// Time the rank request was sent. Zero means no request is pending, which stops OnUpdate from
    /// firing the 5-second fallback again.
    /// </summary>
    private float m_startGetRankTime = 0f;

    /// <summary>
    /// Latches once the daily countdown reaches zero, so the timeout handling in OnUpdate runs once
    /// per showing. OnShow resets it.
    /// </summary>
    private bool m_IsChallengeTimeOut = false;

    private Transform m_rewardTrans;
    private Transform m_noRewardTrans;
    private Transform m_finishTrans;

    /// <summary>
    /// Set by the CloudStore callback and consumed on the next OnUpdate frame, so the button, rank
    /// and name work happens in the update loop.
    /// </summary>
    bool m_hasGetRankDataFromServer = false;
    private SkeletonAnimation m_flybird;
    /// <summary>
    /// Once true, OnUpdate stops moving the bird.
    /// </summary>
    private bool m_bBirdFall;

    UILabel m_challengeResult;
    UILabel m_curRank;
    UILabel m_curScore;
    UILabel m_hasGotRewardInfo;
    UILabel m_passStageTitle;
    UILabel m_finishTitle;

    /// <summary>
    /// Fetched once in OnCreate. The map is shown with this window in OnShow and hidden with it in
    /// OnHide.
    /// </summary>
    private UIChallengeMap m_map;

    public override void OnCreate()
    {
        base.OnCreate();

        m_confirmBtnAnim = GetChildComponent<TweenScale>("ConfirmBtn");
        m_confirmBtn = GetChildComponent<UIButton>("ConfirmBtn");

        m_rewardTrans = GetChildComponent<Transform>("RewardTrans");
        m_noRewardTrans = GetChildComponent<Transform>("NoRewardTrans");

        m_currGoldNum = GetChildComponent<NumberDrawer>("CurrGoldNum");
        m_currPetPointNum = GetChildComponent<NumberDrawer>("CurrPetPointNum");
 
        m_flybird = GetChildComponent<SkeletonAnimation>("FlyBird");

        m_challengeResult = GetChildComponent<UILabel>("ChallengeResultTxt");
        m_curRank = GetChildComponent<UILabel>("CurRank");
        m_curScore = GetChildComponent<UILabel>("CurScore");
        m_hasGotRewardInfo = GetChildComponent<UILabel>("HasGotRewardTxt");
        m_highestScore = GetChildComponent<NumberDrawer>("HighestScore");

        m_finishTrans = GetChildComponent<Transform>("FinishTrans");
        m_finishGoldReward = GetChildComponent<NumberDrawer>("FinishGoldReward");
        m_finishReputaion = GetChildComponent<NumberDrawer>("FinishPetPointReward");
        m_passStageTitle = GetChildComponent<UILabel>("PassStageTitle");
        m_finishTitle = GetChildComponent<UILabel>("FinishTitle");

        // Stretches the body vertically against a 1136-unit reference height; for example, a
        // height of 1280 gives a scale of about 1.127.
        float scale = BaseApplication.BaseSingleton.Height / 1136f;
        this.GetChildComponent<Transform>("Body").localScale = new Vector3(1f, scale, 1f);

        AddChildComponentMouseClick("CancelBtn", OnBack);
        AddChildComponentMouseClick("ConfirmBtn", OnConfirm);

        m_map = UIWindowManager.Singleton.GetUIWindow<UIChallengeMap>();
    }

    /// <summary>
    /// index is the zero-based stage just cleared (progress minus 1). A flag value of 0 means
    /// today's reward for that stage is unclaimed. The reward is then granted, the flag set to 1
    /// and the whole array saved.
    /// </summary>
    private void GetReward(int index)
    {
        UISprite rewardSprite = m_rewardTrans.FindChild<UISprite>("RewardIconImg");
        NumberDrawer rewardCount = rewardSprite.transform.FindChild<NumberDrawer>("RankReward");
        if (ChallengeManager.CanGetChallengeRewardLevelToday[index] == 0)
        {
            // Only the first configured item is used. A type other than Gold or PetPoint grants
            // nothing but still marks the reward as claimed, with leftNum left at 0.
            var reward = CapsConfig.ChallengeStageRewards[index].Items[0];
            int leftNum = 0;
            if (reward.Type == GameRewardType.Gold)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:GetChallengeFreeCoins", reward.Value);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", reward.Value, "Challenge", "Stage");
                }
                if (GameEnviroment.Instance.EnableTD)
                {
                    TDGAVirtualCurrency.OnReward(reward.Value, "GetChallengeFreeCoins");
                }
                // The balance is captured before the coins are added, and it is passed to the
                // map's DisplayFlagAndRoad.
                leftNum = LocalUser.Current.Coins;
                int totalValue = reward.Value;
                if (PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Anole5))
                {
                    // The pet adds 20% per level; for example, a value of 100 with a level-3 pet
                    // gives 100 + (int)(100 * 3 * 0.2) = 160. The analytics calls above log the
                    // base value.
                    totalValue += (int)((float)totalValue * PetManager.Singleton.MyPets[PetEnum.Pet_Anole5].level * 0.2f);
                }
                PaymentManager.GetInstance().AddCoins(totalValue, true);
                
                rewardSprite.spriteName = "Coin";
                rewardCount.SetNumberRapid(totalValue);
            }

            if (reward.Type == GameRewardType.PetPoint)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:GetChallengeFreePetPoint", reward.Value);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", reward.Value, "Challenge", "Stage");
                }
                if (GameEnviroment.Instance.EnableTD)
                {
                    TDGAVirtualCurrency.OnReward(reward.Value, "GetChallengeFreePetPoint");
                }
                leftNum = LocalUser.Current.PetPoint;
                PetManager.Singleton.AddPetPoint(reward.Value);
                rewardSprite.spriteName = "BigPetPoint";
                rewardCount.SetNumberRapid(reward.Value);
            }

            ChallengeManager.CanGetChallengeRewardLevelToday[index] = 1;
            // Saving the whole array keeps the claim across restarts, so the reward cannot be
            // taken twice in one day.
            DB.SetIntArray("CanGetChallengeRewardLevelToday", ChallengeManager.CanGetChallengeRewardLevelToday);
            m_map.DisplayFlagAndRoad(index, true, leftNum);
            m_hasGotRewardInfo.gameObject.SetActive(false);
        }
        else
        {
            // Already claimed today. The notice is not shown at progress 5.
            if (ChallengeManager.CurrChallengeProgress != 5)
            {
                m_hasGotRewardInfo.gameObject.SetActive(true);
            }
            m_map.DisplayFlagAndRoad(index, false, 0);
        }
    }
	
	public void OnBack()
	{
		if(!m_QuitBlock)
		{
            // A loss or a finished final stage quits at once. A win partway through the run asks
            // for confirmation, and passes false once the day has timed out.
            bool bQuit = !m_bWin || ChallengeManager.CurrChallengeProgress == 5;
            if (bQuit)
            {
				QuitChallenge();
            }
		 	else
            {    
				GameState.Instance.PopUpQuitGameUI(!m_IsChallengeTimeOut);
            }
		}
	}

	/// <summary>
	/// Clears temporary pet items, ends the local or online challenge, closes popups and clears the
	/// game, then returns to the map. With poplist true the challenge list is reopened; otherwise
	/// the map is reached through the loading screen with a delay of 0.
	/// </summary>
	private void QuitChallenge(bool poplist = true){
        GameUserItemManager.Instance.ClearTemporaryPetItem();
		if(UIChallengeList.isLocalChallenge){
			RankManager.Singleton.QuitLocalChallenge();
        }else{
            RankManager.Singleton.QuitChallenge();
		}

        GameState.Instance.ClosePopUpWindow(true, false);
        GameLogic.Singleton.ClearGame();
		if(poplist)
		{
            GameState.Instance.BackToMap();
            LoginState.Instance.PopChallengeListUI();
		}
        else
        {
		    UILoading.ShowLoading(()=>{
                GameState.Instance.BackToMap();
                UILoading.HideLoading();
            },0);
        }
	}

    public override void OnShow()
    {
        // Resets the bird to x = 0 on a looping "fly" animation. Refresh moves it to -263 and
        // stops the flag from pausing animation.
        m_hasSharedScreenClip = false;
        m_map.ShowChallengeStage();
        m_flybird.transform.LocalPositionX(0);
        m_flybird.Skeleton.SetToSetupPose();
        m_flybird.state.ClearTrack(0);
        m_flybird.state.SetAnimation(0, "fly", true);
        m_bBirdFall = false;
        m_IsChallengeTimeOut = false;

        // A rank of 0 means no rank yet, shown as "None". Otherwise the label stays blank until
        // the rank callback in Refresh fills it.
        if (UIGameHeadRank.myRank == 0)
        {
            m_curRank.text = Localization.Get("None");
        }
        else
        {
            m_curRank.text = string.Empty;
        }

        base.OnShow();

        if (GlobalVars.Ads.ShowFullScreenAD(FullScreenADPos.Main) && GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:ShowGameAD in chanllenge");
        }
    }

    public override void OnHide()
    {
        m_map.HideWindow();
        base.OnHide();
    }

    public void Refresh()
    {
        // The tree bonus is a percentage of myScore. The pet bonuses are taken from
        // CurrChallengeScore, the stored score before this call. For example, myScore 1000 with a
        // tree bonus of 10 becomes 1100; CurrChallengeScore 500 with a goat bonus of 20 adds 100,
        // giving 1200, before the pass-stage bonus.
        int addRateByTree = TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.PlusChallengeScore);
        UIGameHeadRank.myScore += (UIGameHeadRank.myScore * addRateByTree) / 100;
        int addValueByPet = ChallengeManager.CurrChallengeScore * PetManager.Singleton.GetPetExtraChallengeScore(PetEnum.Pet_Goat) / 100;
        UIGameHeadRank.myScore += addValueByPet;
        addValueByPet = ChallengeManager.CurrChallengeScore * PetManager.Singleton.GetPetExtraChallengeScore(PetEnum.Pet_ChallengeScore) / 100;
        UIGameHeadRank.myScore += addValueByPet;
        // Indexed by progress before the increment below, so clearing the first stage reads entry
        // 0.
        int passStageScore = CustomConfig.ChallengeScorePassStage[ChallengeManager.CurrChallengeProgress];
        UIGameHeadRank.myScore += passStageScore;

        // The total is stored back, so the next stage's pet bonuses are based on it.
        ChallengeManager.CurrChallengeScore = UIGameHeadRank.myScore;
        m_curScore.text = UIGameHeadRank.myScore.ToString();
        m_map.Refresh();
        
        m_hasGotRewardInfo.gameObject.SetActive(false);
        m_rewardTrans.gameObject.SetActive(false);
        m_noRewardTrans.gameObject.SetActive(false);
        m_finishTrans.gameObject.SetActive(false);
        m_passStageTitle.gameObject.SetActive(true);
        m_finishTitle.gameObject.SetActive(false);
        m_flybird.gameObject.SetActive(true);
        m_flybird.transform.LocalPositionX(-263);
        m_currGoldNum.SetNumberRapid(LocalUser.Current.Coins);
        m_currPetPointNum.SetNumberRapid(LocalUser.Current.PetPoint);
        m_confirmBtnAnim.gameObject.SetActive(false);
        m_confirmBtn.normalSprite = "ButtonNext";

        if (RankManager.Singleton.MyRank == 0)
        {
            m_userCount = RankManager.Singleton.CurrChallengeUserCount+1;
        }
        else
        {
            m_userCount = RankManager.Singleton.CurrChallengeUserCount;
        }
        // At the start of a run, the rank and rank-change values from the previous run are
        // cleared.
        if (ChallengeManager.CurrChallengeProgress == 0)
        {
            m_QuitBlock = false;
            ChallengeManager.CurrChallengeRank = 0;
            ChallengeManager.CurrChallengeRankChange = 0;
        }
        // A win needs the stage to be finished and a lose reason of FINISH; anything else is a
        // loss.
        if (GameUtil.IsStageFinish() && GameLogic.Singleton.GetFailReason() == LoseReason.FINISH)
        {
            m_bWin = true;
            // Progress advances only while CurStageNum is nonzero, and clearing it here stops a
            // second Refresh from advancing it again. OnConfirm sets the next stage number.
            if (GlobalVars.CurStageNum > 0)
            {
                GlobalVars.CurStageNum = 0;
                ChallengeManager.CurrChallengeProgress++;
                MissionManager.Instance.InvokeMissionOnce(MissionManager.MissionCase.FinishChallengeStage, ChallengeManager.CurrChallengeProgress, 0, 0);
            }
            m_startGetRankTime = Timer.GetSysTimeSinceStartUp();
            // The callback only sets a flag and the rank text; OnUpdate does the rest on the next
            // frame.
            CloudStore.Instance.GetMyChallengeRankByScore(ChallengeManager.CurrChallengeProgress,
                                                          ChallengeManager.CurrChallengeScore,
                                                          delegate
            {
                m_hasGetRankDataFromServer = true;
                m_curRank.text = ChallengeManager.CurrChallengeRank.ToString();
            });

            if (ChallengeManager.CurrChallengeProgress == 5)
            {
                PetManager.Singleton.UnLoadPetsForGame();
                CheckCommentPop();
            }
            // Stays blocked until the rank reply or the 5-second fallback in OnUpdate.
            m_QuitBlock = true;
        }
        else
        {
            // After a loss, input is blocked for 2 seconds while the bird falls. Then the bird is
            // hidden and the confirm button pops in.
            m_QuitBlock = true;
            m_bWin = false;
            m_confirmBtnAnim.gameObject.SetActive(false);
            Timer.AddDelayFunc(2f, delegate {
                m_QuitBlock = false;
                m_flybird.gameObject.SetActive(false);
                m_confirmBtnAnim.gameObject.SetActive(true);
                m_confirmBtnAnim.ResetToBeginning();
                m_confirmBtnAnim.PlayForward();
                CheckCommentPop();
            });
        }

        if (m_bWin)
        {
            m_challengeResult.text = Localization.Get("UIChallengeLevelFinishedInfo");
        }
        else
        {
            m_challengeResult.text = Localization.Get("UIChallengeStageFailed");
        }

        // Shows the progress after any increment, so clearing stage 1 displays 1.
        GetChildComponent<UILabel>("LastStage").text = ChallengeManager.CurrChallengeProgress.ToString() + Localization.Get("Level"); 

        GameLogic.Singleton.ClearGame();

        // A loss shows the failed board and a finished final stage shows the finish board. A win
        // partway through shows the reward panel only if today's reward for that stage is
        // unclaimed.
        if (!m_bWin)
        {
            RefreshFailedBoard();
        }
        else if (m_bWin && ChallengeManager.CurrChallengeProgress == 5)
        {
            RefreshFinishBoard();
        }
        else if (ChallengeManager.CanGetChallengeRewardLevelToday[ChallengeManager.CurrChallengeProgress - 1] == 0)
        {
            m_rewardTrans.gameObject.SetActive(true);
        }

        if (m_bWin)
        {
            GetReward(ChallengeManager.CurrChallengeProgress - 1);
        }

        // Requests the rank list for the next level, using the current score.
        CloudStore.Instance.GetChallengeLevelScoreRankList(ChallengeManager.CurrChallengeProgress+1, ChallengeManager.CurrChallengeScore, true);
    }

    private void RefreshFailedBoard()
    {
        m_confirmBtn.normalSprite = "ButtonOK";
        // Scoring below the stored best shows that best with the no-reward panel; matching or
        // beating it shows the rank reward panel.
        if (UIGameHeadRank.myScore < CloudStore.Instance.CurrentUser.ChallengeScore)
        {
            m_highestScore.SetNumberRapid(CloudStore.Instance.CurrentUser.ChallengeScore);
            m_noRewardTrans.gameObject.SetActive(true);
        }
        else
        {
            RefreshFinishInfo();
        }
    }

    private void RefreshFinishBoard()
    {
        m_confirmBtn.normalSprite = "ButtonOK";
        // Swaps the pass-stage title for the finish title; otherwise this matches
        // RefreshFailedBoard.
        m_passStageTitle.gameObject.SetActive(false);
        m_finishTitle.gameObject.SetActive(true);

        if (UIGameHeadRank.myScore < CloudStore.Instance.CurrentUser.ChallengeScore)
        {
            m_highestScore.SetNumberRapid(CloudStore.Instance.CurrentUser.ChallengeScore);
            m_noRewardTrans.gameObject.SetActive(true);
        }
        else
        {
            RefreshFinishInfo();
        }
    }

    private void RefreshFinishInfo()
    {
        m_finishTrans.gameObject.SetActive(true);
        int levelRewardGold;
        int levelRewardPetpoint;
        int missionRewardGold;
        int missionRewardPetpoint;
        int missionRewardPetEgg;
        // The rewards depend on the player count and myRank. Only the level gold and pet-point
        // amounts are displayed.
        ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, UIGameHeadRank.myRank, out levelRewardGold, out levelRewardPetpoint, out missionRewardGold, out missionRewardPetpoint, out missionRewardPetEgg);
        m_finishGoldReward.SetNumberRapid(levelRewardGold);
        m_finishReputaion.SetNumberRapid(levelRewardPetpoint);
    }

    private void ShowRankChangeInfo()
    {
        if (ChallengeManager.CurrChallengeRankChange > 0 && ChallengeManager.CurrChallengeProgress < 5 && m_bWin)
        {
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate ();
        long leftTimeLong;
        bool isTodayEnd = false;
        // leftTimeLong is the time left in the day, and 0 means the day has ended.
        string countdownStr = StringHelper.GetTimeCountDownString(out leftTimeLong, out isTodayEnd);
        if (m_flybird.gameObject.activeSelf)
        {
            // After a loss the bird flies right at 150 units per second. When it passes x = 0 it
            // snaps there and plays "fall1" once; starting from -263, that takes about 1.75
            // seconds, just inside the 2-second loss timer.
            if (true == !m_bWin &&false==m_bBirdFall)
            {
               Vector3 pos = m_flybird.transform.localPosition;
                if (pos.x > 0)
                {
                    m_flybird.transform.LocalPositionX(0);
                    m_flybird.Skeleton.SetToSetupPose();
                    m_flybird.state.ClearTrack(0);
                    m_flybird.state.SetAnimation(0, "fall1", false);
                    m_bBirdFall = true;
                }
            }
            if (!m_bBirdFall)
            {
                m_flybird.transform.LocalPositionX(Time.deltaTime * 150f + m_flybird.transform.localPosition.x);
            }
            // After a win the bird keeps flying and is hidden past x = 450, about 4.75 seconds
            // from -263 (713 / 150).
            if (m_flybird.transform.localPosition.x > 450f)
            {
                m_flybird.gameObject.SetActive(false);
            }
        }
        // At day end this runs once: OnBack is tried, which does nothing while blocked. If the
        // player holds a rank, the reward window opens 2 seconds later.
        if (leftTimeLong == 0)
        {
            if (!m_IsChallengeTimeOut)
            {
                m_IsChallengeTimeOut = true;
                OnBack();
                if (RankManager.Singleton.MyRank > 0)
                {
                    Timer.AddDelayFunc(2f,()=>{
                        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
                    });
                }
            }
        }
        else
        {
            float curTime = Timer.GetSysTimeSinceStartUp();
            // Fallback if no rank reply comes within 5 seconds of the request. The > 0 check skips
            // it when nothing is pending.
            if (curTime - m_startGetRankTime > 5f && m_startGetRankTime > 0)
            {
                m_startGetRankTime = 0;
                m_confirmBtnAnim.gameObject.SetActive(true);
                m_confirmBtnAnim.ResetToBeginning();
                m_confirmBtnAnim.PlayForward();
                m_QuitBlock = false;
            }
            // Handles the rank reply: it shows the button if the fallback has not already done so,
            // and it cancels the pending fallback.
            if (m_hasGetRankDataFromServer)
            {
                m_hasGetRankDataFromServer = false;
                m_startGetRankTime = 0;
                if (!m_confirmBtnAnim.gameObject.activeSelf)
                {
                    m_confirmBtnAnim.gameObject.SetActive(true);
                    m_confirmBtnAnim.ResetToBeginning();
                    m_confirmBtnAnim.PlayForward();
                }
                ShowRankChangeInfo();
                ShowOtherPlayerHeads();
                m_QuitBlock = false;
            }
        }
    }

    /// <summary>
    /// 展示超过关卡的玩家头像
    /// </summary>
    public void ShowOtherPlayerHeads()
    {
        // Keeps entries at the previous level, or entries whose ChallengeScore is below progress *
        // 10000000 + score; for example, progress 2 and score 3500 give 20003500. The first two
        // names fill the Pass1 and Pass2 labels, and a label is hidden when it has no name.
        List<CloudChallenge> notAheadPeoples = CloudStore.Instance.CurrLevelChallengeRankList.Where(p => p.ChallengeLevel == ChallengeManager.CurrChallengeProgress - 1 || p.ChallengeScore < ChallengeManager.CurrChallengeProgress * 10000000 + ChallengeManager.CurrChallengeScore).ToList();

        UILabel label1 = m_rewardTrans.FindChild<UILabel>("Pass1");
        label1.gameObject.SetActive(notAheadPeoples.Count >= 1);
        if (notAheadPeoples.Count >= 1)
        {
            label1.text = string.Format(Localization.Get("UIChallengeStageExceed"), notAheadPeoples[0].ChallengeName);
        }

        UILabel label2 = m_rewardTrans.FindChild<UILabel>("Pass2");
        label2.gameObject.SetActive(notAheadPeoples.Count >= 2);
        if (notAheadPeoples.Count >= 2)
        {
            label2.text = string.Format(Localization.Get("UIChallengeStageExceed"), notAheadPeoples[1].ChallengeName);
        }
    }

    public Transform GetGoldTrans()
    {
		return GetChildComponent<Transform>("CurrentGold");
    }

    public Transform GetPetPointTrans()
    {
        
        return GetChildComponent<Transform>("PetPointIcon");
    }

    public void RefreshGold()
    {
        m_currGoldNum.SetNumber(LocalUser.Current.Coins);
        m_currPetPointNum.SetNumber(LocalUser.Current.PetPoint);
    }

    private void CheckCommentPop()
    {
        // Offers the comment editor only to players ranked 1 to 10; 0 means unranked.
        if (UIGameHeadRank.myRank != 0 && UIGameHeadRank.myRank <= 10)
        {
            UILevelCommentEdit.Show(0);
        }
    }

    public void ShowBird()
    {
        m_flybird.gameObject.SetActive(true);
    }

	private void OnConfirm()
	{
        // A win partway through the run loads the next stage in place. A local challenge takes it
        // from a fixed table indexed by progress, and an online one from ChallengeManager. Setting
        // a nonzero CurStageNum lets the next Refresh advance progress.
        if (m_bWin)
        {
            if (ChallengeManager.CurrChallengeProgress == 5)
            {
                QuitChallenge();
            }
            else
            {
                GameLogic.Singleton.ClearGame();
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(false);
                if (UIChallengeList.isLocalChallenge)
                {
                    GlobalVars.CurStageNum = CustomConfig.LocalChallengeStage[ChallengeManager.CurrChallengeProgress];
                }
                else
                {
                    GlobalVars.CurStageNum = ChallengeManager.GetChallengStage();
                }
                // Clears any item carried over from the stage before the game is set up again.
                GlobalVars.UsingItem = PurchasedItem.None;
                GameLogic.Singleton.Init();
                GameLogic.Singleton.PlayStartEffect();
            }
        }
        else
        {
            QuitChallenge();
        }
	}


    /// <summary>
    /// Set when sharing succeeds and reset in OnShow.
    /// </summary>
    bool m_hasSharedScreenClip = false;

    private void Share()
    {
    }

    private void OnShareSuccess(bool success)
    {
        m_hasSharedScreenClip = true;
        m_confirmBtn.normalSprite = "ButtonOK";
    }

}
