/*
 * Shows the current mission from MissionManager as a popup with its title, text, one or two reward
 * slots and a progress bar. The OK button becomes claim, go-to or plain OK depending on progress
 * and jump target. Claiming reports gold to analytics, plays a flash and a fly-reward animation,
 * advances to the next mission and uploads user data. Both buttons stay disabled until the
 * animation callback re-enables them and redraws the window with the new mission. An unfinished
 * mission with a jump target closes the popup and half a second later opens the challenge, user
 * info or a map stage.
 */
using System;
using UnityEngine;

public class UIMission : UIWindow
{
    private UILabel m_missionTitle;
    private UILabel m_missionContent;
    private UILabel m_missionDiscribe;
    /// <summary>
    /// Refresh lays out one or two reward items in these slots, and PlayRewardAnimation flies
    /// rewards from them.
    /// </summary>
    private Transform[] m_reward = new Transform[2];
    /// <summary>
    /// Reward of the mission on screen or just claimed. Refresh and OnOk both reload it from
    /// MissionManager.
    /// </summary>
    private GameRewards m_missionRewards;
    private UIButton m_okBtn;
    private UIButton m_cancelBtn;
    private Transform m_rewardTrans;
    private Transform m_missionBoard;
    private Transform m_finishBoard;

    public override void OnCreate()
    {
        base.OnCreate();
        this.m_missionTitle = GetChildComponent<UILabel>("MissionTitle");
        this.m_missionContent = GetChildComponent<UILabel>("MissionContent");
        this.m_missionDiscribe = GetChildComponent<UILabel>("MissionDiscribe");
        this.m_reward[0] = GetChildComponent<Transform>("Reward0");
        this.m_reward[1] = GetChildComponent<Transform>("Reward1");
        this.m_okBtn = GetChildComponent<UIButton>("OKBtn");
        this.m_cancelBtn = GetChildComponent<UIButton>("CancelBtn");
        this.m_rewardTrans = GetChildComponent<Transform>("MissionRewardBoard");
        this.m_finishBoard = GetChildComponent<Transform>("FinishBoard");
        this.m_missionBoard = GetChildComponent<Transform>("MissionBoard");
        AddChildComponentMouseClick("CancelBtn", delegate {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        AddChildComponentMouseClick("OKBtn", () => OnOk());
    }

    private void OnOk()
    {
        AudioController.Play("Button");
        // Three cases: with no mission left the popup closes, a complete mission is claimed, and
        // otherwise the popup closes and any jump target is opened.
        if (!MissionManager.Instance.MissionAvailable())
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        }
        else if (MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
        {
            // Claiming needs a network connection unless offline mode is on.
            if ((Application.internetReachability == NetworkReachability.NotReachable) && !GameEnviroment.Instance.OffLineMode)
            {
                InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"), 1.5f);
            }
            else
            {
                GGManager.Log("领取任务奖励");
                GGManager.showAD(5);
                // The reward is read, reported and animated before StartNewMission. This way the
                // reward and the mission ID submitted by PlayRewardAnimation belong to the claimed
                // mission, not the next one.
                this.m_missionRewards = MissionManager.Instance.GetCurMissionReward();
                this.GetMissionRewards(this.m_missionRewards);
                this.ShowFlash();
                this.PlayRewardAnimation();
                MissionManager.Instance.StartNewMission();
                CloudLoginManager.Instance.UploadUserData(null, null);
                // Both buttons stay disabled until OnGetRewardAnimationFinished, which keeps a
                // second claim from starting mid-animation.
                this.m_okBtn.isEnabled = false;
                this.m_cancelBtn.isEnabled = false;
            }
        }
        else
        {
            int stageNumber = 0;
            MissionManager.MissionJumpTo jumpto = MissionManager.Instance.GetCurMissionJumpTo(out stageNumber);
            if (jumpto != MissionManager.MissionJumpTo.None)
            {
                // The jump runs 0.5 seconds later, after the popup has been closed on the line
                // below.
                Timer.AddDelayFunc(0.5f, delegate {
                    if (jumpto == MissionManager.MissionJumpTo.Challenge)
                    {
                        HudManager.Instance.OnChallengeBtnClick();
                    }
                    else if (jumpto == MissionManager.MissionJumpTo.UserInfo)
                    {
                        HudManager.Instance.OnClickMyInfo();
                    }
                    else if (jumpto == MissionManager.MissionJumpTo.Stage)
                    {
                        MapController.Instance.ClickStage(stageNumber);
                    }
                });
            }
            LoginState.Instance.ClosePopUpWindow(true, false);
        }
    }

    private void OnGetRewardAnimationFinished()
    {
        this.m_okBtn.isEnabled = true;
        this.m_cancelBtn.isEnabled = true;
        // Redraws the window, which by now shows the mission started during the claim.
        this.Refresh();
    }

    private void PlayRewardAnimation()
    {
        HudManager.Instance.SubmitRewards("Mission", "Mission" + MissionManager.Instance.GetCurMissionID());
        // Rewards fly from the two slot transforms, and the finish callback fires when the HUD
        // animation completes.
        HudManager.Instance.PlayFlyRewards(this.m_missionRewards, this.m_reward, new Action(this.OnGetRewardAnimationFinished), 0.6f);
    }

    private void ShowFlash()
    {
        // Both flash tweens replay from their start values and are switched off again after one
        // second.
        TweenAlpha flash1 = GetChildComponent<TweenAlpha>("Flash1");
        flash1.gameObject.SetActive(true);
        flash1.ResetToBeginning();
        flash1.PlayForward();
        TweenAlpha flash2 = GetChildComponent<TweenAlpha>("Flash2");
        flash2.gameObject.SetActive(true);
        flash2.ResetToBeginning();
        flash2.PlayForward();
        Timer.AddDelayFunc(1f, delegate {
            flash1.gameObject.SetActive(false);
            flash2.gameObject.SetActive(false);
        });
    }

    private void GetMissionRewards(GameRewards reward)
    {
        // Only gold items are reported, each one second later. Because rewardvalue is declared
        // inside the loop, each delayed report uses its own item's value.
        for (int i = 0; i < reward.Items.Count; i++)
        {
            GameRewards.RewardValue rewardvalue = reward.Items[i];
            if (rewardvalue.Type == GameRewardType.Gold)
            {
                Timer.AddDelayFunc(1f, delegate {
                    if (GameEnviroment.Instance.EnableTD)
                    {
                        TDGAVirtualCurrency.OnReward((double) rewardvalue.Value, "Mission");
                    }
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Mission", (float) rewardvalue.Value);
                    }
                });
            }
        }
    }

    private void Refresh()
    {
        UILabel okBtnLabel = GetChildComponent<UILabel>("OKBtnLabel");
        // With no mission left, the finish board replaces the mission and reward boards and the
        // button reads plain OK.
        if (!MissionManager.Instance.MissionAvailable())
        {
            this.m_missionTitle.text = Localization.Get("TxtMissionFinishedTitle");
            this.m_rewardTrans.gameObject.SetActive(false);
            this.m_finishBoard.gameObject.SetActive(true);
            okBtnLabel.text = Localization.Get("UIMissionOKBtn");
            this.m_missionBoard.gameObject.SetActive(false);
        }
        else
        {
            this.m_missionTitle.text = MissionManager.Instance.GetCurMissionTitle();
            this.m_missionContent.text = MissionManager.Instance.GetCurMissionContent();
            this.m_missionDiscribe.text = MissionManager.Instance.GetCurMissionDiscribe();
            this.m_missionRewards = MissionManager.Instance.GetCurMissionReward();
            this.m_rewardTrans.gameObject.SetActive(true);
            this.m_finishBoard.gameObject.SetActive(false);
            this.m_missionBoard.gameObject.SetActive(true);
            // One reward is placed at x -20, and two rewards at -119 and 95. Any other count
            // leaves the slots as they were.
            if (this.m_missionRewards.Items.Count == 1)
            {
                this.m_reward[0].gameObject.SetActive(true);
                this.m_reward[0].LocalPositionX(-20f);
                this.m_reward[1].gameObject.SetActive(false);
                RefreshReward(this.m_reward[0], this.m_missionRewards.Items[0], true);
            }
            else if (this.m_missionRewards.Items.Count == 2)
            {
                this.m_reward[0].gameObject.SetActive(true);
                this.m_reward[0].LocalPositionX(-119f);
                RefreshReward(this.m_reward[0], this.m_missionRewards.Items[0], true);
                this.m_reward[1].gameObject.SetActive(true);
                this.m_reward[1].LocalPositionX(95f);
                RefreshReward(this.m_reward[1], this.m_missionRewards.Items[1], true);
            }
            UILabel progressLabel = GetChildComponent<UILabel>("ProgressLabel");
            progressLabel.text = MissionManager.Instance.GetCurMissionProgress().ToString() + "/" + MissionManager.Instance.GetCurMissionTargetProgress();
            UISprite curComponent = GetChildComponent<UISprite>("ProgressBar");
            // Fill is progress divided by target as floats, so progress 3 of 5 gives 0.6.
            curComponent.fillAmount = ((float) MissionManager.Instance.GetCurMissionProgress()) / ((float) MissionManager.Instance.GetCurMissionTargetProgress());
            // Label choice: a complete mission shows the claim text. Otherwise the label shows the
            // go-to text when a jump target exists and plain OK when it does not.
            if (MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
            {
                okBtnLabel.text = Localization.Get("UIMissionGetRewardBtn");
            }
            else
            {
                int num;
                if (MissionManager.Instance.GetCurMissionJumpTo(out num) == MissionManager.MissionJumpTo.None)
                {
                    okBtnLabel.text = Localization.Get("UIMissionOKBtn");
                }
                else
                {
                    okBtnLabel.text = Localization.Get("UIMissionGotoBtn");
                }
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        this.Refresh();
    }

    /// <summary>
    /// Static, taking the slot transform explicitly. The icon follows the reward type: coin, pet,
    /// or the item ID's string form. A NumberDrawer under CountLabel is used when present,
    /// otherwise a UILabel shows x plus the value, such as x3. LimitTimeImg shows only when
    /// TimeLimit is positive.
    /// </summary>
    public static void RefreshReward(Transform trans, GameRewards.RewardValue rewardvalue, bool makePixelPerfect = true)
    {
        UISprite component = UIToolkits.FindComponent<UISprite>(trans, "RewardIcon");
        if (rewardvalue.Type == GameRewardType.Gold)
        {
            component.spriteName = "Item_Coin";
        }
        if (rewardvalue.Type == GameRewardType.PetPoint)
        {
            component.spriteName = "Item_Pet";
        }
        if (rewardvalue.Type == GameRewardType.Item)
        {
            // English uses its own sprite for the infinite-heart item, and every other language
            // uses the ID-based name.
            if ((GameEnviroment.Instance.CurLanguage == Language.English) && (rewardvalue.ItemId == PurchasedItem.Item_InfiniteHeart))
            {
                component.spriteName = "Item_InfiniteHeartEn";
            }
            else
            {
                component.spriteName = rewardvalue.ItemId.ToString();
            }
        }
        if (makePixelPerfect)
        {
            component.MakePixelPerfect();
        }
        NumberDrawer num = UIToolkits.FindComponent<NumberDrawer>(trans, "CountLabel");
        if (num != null)
        {
            num.SetNumberX(rewardvalue.Value);
        }
        else
        {
            UILabel label = UIToolkits.FindComponent<UILabel>(trans, "CountLabel");
            label.text = "x" + rewardvalue.Value;
        }
        trans.FindChild("LimitTimeImg").gameObject.SetActive(rewardvalue.TimeLimit > 0);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}
