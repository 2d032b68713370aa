/*
 * Shows a strip of four consecutive stages, each marked as passed or not, and can then play a
 * reward sequence for finishing a block of four. OnCreate finds the child objects and sets up the
 * prize button's tweens so the button flies and grows from the prize image on the fourth slot to
 * its own laid-out spot. OnShow resets every visual and arms m_isShowRewardAnim when the retry
 * window is locked. OnUpdate acts on that flag, and on ShowPassEffect, once and then clears it.
 * Tapping the prize opens the gift, and closing the gift bag unlocks the retry window.
 */
using System;
using UnityEngine;

public class UIGuildRewardBottom : UIWindow
{
    private Transform m_levelBoard;
    private Transform m_rewardBoard;

    private Transform m_prizeImg;
    private UIButton m_prizeBtn;

    private Transform m_hand;
    private Transform m_mask;
    private Transform m_openGiftEffect;
    private Transform m_flyEffect;

    private bool m_isShowRewardAnim;

    /// <summary>
    /// All four arrays are indexed by slot 0..3 and filled from the children Level1..Level4. OnShow
    /// loops over a fixed 4, so the lengths must stay 4.
    /// </summary>
    private Transform[] m_levels = new Transform[4];
    private Transform[] m_passEffect1 = new Transform[4];
    private Transform[] m_passEffect2 = new Transform[4];
    private Animation[] m_passAnim = new Animation[4];

    /// <summary>
    /// Slot index 0..3 whose pass effect OnUpdate plays once on its next frame; -1 means nothing is
    /// pending. Any other value makes the array lookups in OnUpdate throw.
    /// </summary>
    public int ShowPassEffect = -1;

    public override void OnCreate()
    {
        base.OnCreate();

        m_levelBoard = this.GetChildComponent<Transform>("LevelBoard");
        m_rewardBoard = this.GetChildComponent<Transform>("RewardBoard");
        m_prizeBtn = m_rewardBoard.FindChild<UIButton>("PrizeBtn");
        m_hand = m_rewardBoard.FindChild("Hand");
        m_mask = this.GetChildComponent<Transform>("Mask");
        m_openGiftEffect = m_rewardBoard.FindChild("OpenGift");
        m_flyEffect = m_prizeBtn.transform.FindChild("FlyGift");

        for(int i = 0; i < m_levels.Length; ++i)
        {
            m_levels[i] = this.GetChildComponent<Transform>("Level" + (i+1));
            m_passEffect1[i] = m_levels[i].transform.FindChild("Pass/Stagepass");
            m_passEffect2[i] = m_levels[i].transform.FindChild("Pass/GetStar");
            m_passAnim[i] = m_levels[i].transform.FindChild<Animation>("Pass/PassBg");
        }

        // The prize image on the fourth slot is the starting point of the prize button's fly-in.
        m_prizeImg = m_levels[3].FindChild("Prize");

        AddChildComponentMouseClick("PrizeBtn", OnPrizeBtn);
        // The order matters: tp.to is read while the button still sits at its laid-out position.
        // The button is then moved onto the prize image so that its new localPosition becomes
        // tp.from. It stays there until the tween is played.
        var tp = m_prizeBtn.GetComponent<TweenPosition>();
        tp.to = tp.transform.localPosition;
        tp.transform.position = m_prizeImg.transform.position;
        tp.from = tp.transform.localPosition;
        // Scale grows from the prize image's scale to the button's own.
        var ts = m_prizeBtn.GetComponent<TweenScale>();
        ts.from = m_prizeImg.transform.localScale;
        ts.to = ts.transform.localScale;

        // When the fly-in ends, PrizeAnimEnd shows the hand and starts the button's idle
        // animation.
        EventDelegate.Set(tp.onFinished, () =>
        {
            PrizeAnimEnd();
        });
    }

    public override void OnShow()
    {
        base.OnShow();

        m_prizeBtn.gameObject.SetActive(true);
        m_hand.gameObject.SetActive(false);
        m_rewardBoard.gameObject.SetActive(false);
        m_mask.gameObject.SetActive(false);
        m_prizeImg.gameObject.SetActive(true);
        m_openGiftEffect.gameObject.SetActive(false);
        m_flyEffect.gameObject.SetActive(false);
        m_prizeBtn.GetComponent<Animation>().enabled = false;

        int startStage = GetStartStage();

        for(int i = 0; i < 4; ++i)
        {
            RefreshLevel(m_levels[i], startStage + i);
            // Element 3 of all UILabels under the slot, inactive ones included, gets fixed text,
            // so this depends on the children's order.
            m_levels[i].GetComponentsInChildren<UILabel>(true)[3].text = "等级";
            m_passEffect1[i].gameObject.SetActive(false);
            m_passEffect2[i].gameObject.SetActive(false);
            m_passAnim[i].enabled = false;
        }

        // A locked retry window means a reward is pending. OpenGift's closing callback sets Lock
        // back to false, so the next show does not replay the reward.
        if (UIWindowManager.Singleton.GetUIWindow<UIRetry>().Lock)
        {
            m_isShowRewardAnim = true;
        }
        else
        {
            m_isShowRewardAnim = false;
        }
    }

    public static int GetStartStage()
    {
        // Returns the first stage of the four-stage block to display. Outside normal mode one more
        // stage is counted. Examples: count 5 gives 5/4*4+1 = 5, showing 5–8. Count 8 gives 9, but
        // 8 % 4 == 0 and 9 > 4, so it drops to 5 and the block just finished stays shown. Count 4
        // gives 5, then 1. Count 0 and count 3 both give 1.
        int count = GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ? LocalUser.Current.FinishedStageCount : LocalUser.Current.FinishedStageCount + 1;
        int startStage = count / 4 * 4 + 1;
        if (count % 4 == 0 && startStage > 4)
        {
            startStage -= 4;
        }
        return startStage;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (m_isShowRewardAnim)
        {
            // The flag is cleared right after scheduling, so the delayed step is registered once
            // per show. After 2.5 s it hides the retry window, shows the mask and board, swaps the
            // static prize image for the flying button and replays both tweens from their start.
            Timer.AddDelayFunc(2.5f, delegate
            {
                UIWindowManager.Singleton.GetUIWindow<UIRetry>().mUIObject.SetActive(false);
                m_mask.gameObject.SetActive(true);
                m_rewardBoard.gameObject.SetActive(true);
                m_prizeImg.gameObject.SetActive(false);
                m_flyEffect.gameObject.SetActive(true);
                m_prizeBtn.GetComponent<TweenPosition>().ResetToBeginning();
                m_prizeBtn.GetComponent<TweenPosition>().PlayForward();
                m_prizeBtn.GetComponent<TweenScale>().ResetToBeginning();
                m_prizeBtn.GetComponent<TweenScale>().PlayForward();
            });
            m_isShowRewardAnim = false;
        }

        if (ShowPassEffect != -1)
        {
            m_passEffect1[ShowPassEffect].gameObject.SetActive(true);
            m_passEffect2[ShowPassEffect].gameObject.SetActive(true);
            m_passAnim[ShowPassEffect].enabled = true;
            // The clip is rewound to time 0 and sampled so its first frame is applied before
            // playing, even if it played before.
            m_passAnim[ShowPassEffect]["GiftrewardStagepass"].time = 0;
            m_passAnim[ShowPassEffect].Sample();
            m_passAnim[ShowPassEffect].Play("GiftrewardStagepass");
            ShowPassEffect = -1;
        }
    }

    private void RefreshLevel(Transform trans, int level)
    {
        var pass = trans.FindChild("Pass");
        var notPass = trans.FindChild("NotPass");

        UISprite stageType = trans.FindChild<UISprite>("StageType");

        UILabel stageNum = notPass.FindChild<UILabel>("StageNum");
        Transform label1 = notPass.FindChild("Label1");
        Transform label2 = notPass.FindChild("Label2");

        // Pass and NotPass are complementary; a level equal to the finished count counts as
        // passed.
        pass.gameObject.SetActive(level <= LocalUser.Current.FinishedStageCount);
        notPass.gameObject.SetActive(level > LocalUser.Current.FinishedStageCount);

        // level must be in 1..StageTypeArray.Length or this throws. The Pass/NotPass toggle above
        // has already been applied by then.
        if(level - 1 < 0 ||  level - 1 >= CapsConfig.StageTypeArray.Length)
        {
            throw new Exception("UIGuildRewardBottom.RefreshLevel, level=" + level);
        }

        // The StageType sprite is optional on a slot.
        if (stageType != null)
        {
            stageType.spriteName = "Stage" + CapsConfig.StageTypeArray[level - 1];
        }

        stageNum.text = level.ToString();
        // Two-digit stage numbers push the side labels out to ±40 instead of ±30.
        if (level >= 10)
        {
            label1.LocalPositionX(-40);
            label2.LocalPositionX(40);
        }
        else
        {
            label1.LocalPositionX(-30);
            label2.LocalPositionX(30);
        }
    }

    private void OnPrizeBtn()
    {
        GGManager.Log("UIGuildRewardBottom OnPrizeBtn");
        GGManager.showAD(5);

        m_openGiftEffect.gameObject.SetActive(true);
        m_prizeBtn.gameObject.SetActive(false);
        // The 1 s delay lets the open-gift effect play before the board is hidden.
        Timer.AddDelayFunc(1f, OpenGift);
    }

    private void OpenGift()
    {
        m_rewardBoard.gameObject.SetActive(false);

        // The reward index comes from the finished count: 4 gives 0 and 8 gives 1.
        int level = LocalUser.Current.FinishedStageCount / 4 - 1;
        // For any count but 4 the HUD items are shown, and the fourth flag is set only online. At
        // exactly 4 the HUD is left alone, and free hearts are started in the closing callback
        // instead.
        if (LocalUser.Current.FinishedStageCount != 4)
        {
            if (GameEnviroment.Instance.OffLineMode)
            {
                HudManager.Instance.SetShowItem(true, false, false, false, false, false, false);
            }
            else
            {
                HudManager.Instance.SetShowItem(true, false, false, true, false, false, false);
            }
        }

        // Runs when the gift bag closes. It brings back the retry window, clears its Lock and
        // removes the mask.
        UIGetGiftBag.Show(CustomConfig.GuildReward[level], delegate
        {
            UIWindowManager.Singleton.GetUIWindow<UIRetry>().mUIObject.SetActive(true);
            UIWindowManager.Singleton.GetUIWindow<UIRetry>().Lock = false;
            m_mask.gameObject.SetActive(false);

            if (LocalUser.Current.FinishedStageCount == 4)
            {
                HeartManager.StartFreeHeart(60);
                ((BirzzleHudManager)HudManager.Instance).ShowInfiniteLifeEffect = true;
                ((BirzzleHudManager)HudManager.Instance).RefreshHeartTrans();
            }
        });
    }

    private void PrizeAnimEnd()
    {
        m_hand.gameObject.SetActive(true);
        m_flyEffect.gameObject.SetActive(false);
        m_prizeBtn.GetComponent<Animation>().enabled = true;
    }
}
