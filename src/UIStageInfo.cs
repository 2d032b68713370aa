/*
 * Shows the pre-stage popup with the stage number, stage-type badge, earned stars, a bottom bar
 * (friends rank or guild reward) and an optional gift-ad button. OnCreate looks up the child
 * widgets once and wires the buttons, and OnShow rebuilds every view from GlobalVars and LocalUser
 * for GlobalVars.CurStageNum each time the popup opens. Play and Close share m_bInvokedAnyButton,
 * which OnShow resets, so each showing runs at most one of them past its guard. m_hasClickPlay
 * then decides whether closing during a game mode sends the player back to the map. ShowUnlockPet
 * only has an effect if it is called before OnShow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIStageInfo : UIWindowDelayShow
{
        public UIStageInfo()
    {
    }
    private UILabel m_stageNumberTxt;
    /// <summary>
    /// One slot per stage type value; OnShow activates the slot whose index equals the current
    /// stage's entry in CapsConfig.StageTypeArray.
    /// </summary>
    private Transform[] m_stageTypeTrans = new Transform[4];
    private bool m_hasClickPlay;
    /// <summary>
    /// Set by ShowUnlockPet; OnShow moves it into m_bShowPetUnlockOnClose so the Close button can
    /// raise the pet popup, and both are cleared on hide and close.
    /// </summary>
    private bool m_bShowPetUnlock;
    private bool m_bShowPetUnlockOnClose;
    private bool m_bInvokedAnyButton;
    private UIRankBottom m_rankBottom;
    private UILabel m_levelCommentNum;
    private UIButton m_levelCommentBtn;
    private UIGuildRewardBottom m_guildRewardBottom;
    /// <summary>
    /// Defaults to 0, so the first Play press on any stage resets the failure count.
    /// </summary>
    private int m_lastClickStage;

    public override void OnCreate()
    {
        base.OnCreate();
        m_stageNumberTxt = GetChildComponent<UILabel>("LevelNumber");
        m_levelCommentNum = GetChildComponent<UILabel>("LevelCommentNum");
        m_levelCommentBtn = GetChildComponent<UIButton>("LevelCommentBtn");
        SetShowEffect(mUIObject.transform.FindChild("StageBoard"));
        for (int i = 0; i < 4; i++)
        {
            m_stageTypeTrans[i] = GetChildComponent<Transform>("StageType" + i);
        }
        AddChildComponentMouseClick("FaceBookBtn", new EventDelegate.Callback(() =>
        {
            Social.Instance.CurrentPlatform.LoginToSocial(null);
        }));

        AddChildComponentMouseClick("CloseBtn", new EventDelegate.Callback(() =>
        {
            // This runs before the m_bInvokedAnyButton guard, so repeated Close presses can each
            // request the pet popup.
            if (GameEnviroment.Instance.UseChallenge && m_bShowPetUnlockOnClose && !GameEnviroment.Instance.OffLineMode)
            {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIUnlockPet>());
            }
            if (m_bInvokedAnyButton)
            {
                return;
            }
            m_bInvokedAnyButton = true;
            AudioController.Play("Button");
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                // In a game mode where Play was not pressed, closing goes through the loading
                // screen and hides it 0.5 seconds after the popup closes.
                if (!m_hasClickPlay)
                {
                    UILoading.ShowLoading(delegate
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                        Timer.AddDelayFunc(0.5f, delegate
                        {
                            UILoading.HideLoading(null);
                        });
                    }, 0f, null);
                    UIGift.CheckQuitGiftBag("UIStageInfo");
                    return;
                }
            }
            // Reached on the map flow, or in a game mode after Play was pressed.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            UIGift.CheckQuitGiftBag("UIStageInfo");

        }));

        AddChildComponentMouseClick("PlayBtn", new EventDelegate.Callback(OnPlayClicked));
        m_adBtn = GetChildComponent<UIButton>("AdBtn");
        m_giftTips = GetChildComponent<Transform>("GiftTips");
        m_giftCountDown = GetChildComponent<UILabel>("GiftCountDown");
        AddChildComponentMouseClick("AdBtn", new EventDelegate.Callback(AdBtnClicked));
        AddChildComponentMouseClick("LevelCommentBtn", new EventDelegate.Callback(OnLevelCommentClicked));
        // m_rankBottom stays null offline, which is why every later use repeats the OffLineMode
        // check.
        if (!GameEnviroment.Instance.OffLineMode)
        {
            m_rankBottom = UIWindowManager.Singleton.GetUIWindow<UIRankBottom>();

        }
        // Fetched here only while guild rewards can still apply; OnShow fetches it lazily if it is
        // still null.
        if (LocalUser.Current.FinishedStageCount <= CustomConfig.GuildRewardEndStage)
        {
            m_guildRewardBottom = UIWindowManager.Singleton.GetUIWindow<UIGuildRewardBottom>();
        }

    }

    private UIButton m_adBtn;
    /// <summary>
    /// Minimum seconds between gift-ad views, set by RefreshGiftAD.
    /// </summary>
    private int m_adInterval;
    private Transform m_giftTips;
    private UILabel m_giftCountDown;

    private void AdBtnClicked()
    {
        // The watch time is kept in ticks both in memory and in DB so that RefreshGiftAD can
        // measure the interval after a restart.
        LocalUser.Current.LastWatchGiftTick = DateTime.Now.Ticks;
        DB.SetLong("LastWatchGiftTickL", LocalUser.Current.LastWatchGiftTick);
        GlobalVars.Ads.ShowGiftAd(delegate
        {
        });
        // Picks one of the first three pre-game items. If that item is still locked, for example
        // CurStageNum 10 against UnLockStage 12 (10 < 13), the first unlocked item of the three is
        // used instead; if none is unlocked, the random pick stays.
        int itemIndex = UnityEngine.Random.Range(0, 3);

        if (GlobalVars.CurStageNum < CapsConfig.GameItems[(int)UIPreGameItem.itemList[itemIndex]].UnLockStage + 1)
        {
            for (int i = 0; i < 3; i++)
            {
                GameItem itemConfig = CapsConfig.GameItems[(int)UIPreGameItem.itemList[i]];
                if (GlobalVars.CurStageNum >= itemConfig.UnLockStage + 1)
                {
                    itemIndex = i;
                    break;
                }
            }
        }
        UIMessageBox.Show(string.Format(Localization.Get("TxtGetFreeItemByAD"), Localization.Get("ItemName" + (int)UIPreGameItem.itemList[itemIndex])), true, delegate
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:Watch GiftVideo");
            }
            // The reward is applied only when the message box callback runs, and it clears any
            // purchased item in the same slot.
            GlobalVars.FreeStartStageItem = UIPreGameItem.itemList[itemIndex];
            GlobalVars.StartStageItem[itemIndex] = PurchasedItem.None;
            LocalUser.Current.ChangePayScore(PayScores.WatchGiftVideo);
        }, "UIMessageTitle");
    }

    private void RefreshGiftAD()
    {
        m_adBtn.gameObject.SetActive(false);
        m_giftTips.gameObject.SetActive(false);
        // The thresholds are tested top down and the first match wins: above NormalScore gives 10
        // minutes, above PayTrendScore 30 minutes, at or below MiserScore 0, and anything else 3
        // minutes.
        if (LocalUser.Current.PayScore > CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
        {
            m_adInterval = 10 * 60;
        }
        else if (LocalUser.Current.PayScore > CapsConfig.Instance.PayScoresMap[PayScores.PayTrendScore].val)
        {
            m_adInterval = 30 * 60;
        }
        else if (LocalUser.Current.PayScore <= CapsConfig.Instance.PayScoresMap[PayScores.MiserScore].val)
        {
            m_adInterval = 0;
        }
        else
        {
            m_adInterval = 3 * 60;
        }
        // The ad is offered only on the map, when no free item is pending, and past stage 14.
        if (GlobalVars.CurAppFlow == TAppFlow.Map && GlobalVars.FreeStartStageItem == PurchasedItem.None && GlobalVars.CurStageNum > 14)
        {
            if (GlobalVars.Ads.IsGiftAdAvailable())
            {
                if (LocalUser.Current.PayScore <= CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
                {
                    DateTime now = DateTime.Now;
                    // Ticks are 100 ns, so dividing by 10,000,000 gives whole seconds; 25 minutes
                    // since the last view is 1500 s, which is above a 600 s interval and shows the
                    // button. While waiting, this branch shows the tips instead.
                    if ((now.Ticks - LocalUser.Current.LastWatchGiftTick) / 10000000 > m_adInterval)
                    {
                        m_adBtn.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_giftTips.gameObject.SetActive(true);
                        m_adBtn.gameObject.SetActive(false);
                    }
                }
                else
                    if ((DateTime.Now.Ticks - LocalUser.Current.LastWatchGiftTick) / 10000000 > m_adInterval)
                    {
                        // Players above NormalScore get no tips while the interval has not passed.
                        m_adBtn.gameObject.SetActive(true);
                    }
            }
        }

    }

    /// <summary>
    /// Static so that other code can tell whether the popup is open without holding an instance.
    /// </summary>
    public static bool IsVisible = false;
    public override void OnShow()
    {
        GGManager.Log("UIStageInfo OnShow");
        GlobalVars.Ads.HideBanner();
        RefreshGiftAD();
        IsVisible = true;
        // Fires the tutorial step when exactly two stages are available.
        if (LocalUser.Current.StageAvailableCount == 2)
        {
            GlobalVars.InvokeStarterStep(StarterStep.Stage2Clicked);
        }
        m_bInvokedAnyButton = false;
        if (m_bShowPetUnlock)
        {
            m_bShowPetUnlockOnClose = true;
        }
        m_bShowPetUnlock = false;

        m_hasClickPlay = false;
        m_stageNumberTxt.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
        // In developer mode the stage data is reloaded from disk on every showing, and fish stages
        // are checked after loading.
        if (GlobalVars.DeveloperMode)
        {
            GlobalVars.CurStageData = StageData.LoadStageData(GlobalVars.CurStageNum);
            if (GlobalVars.CurStageData.GetStageType() == StageType.Fish)
            {
                GlobalVars.CurStageData.CheckFish();
            }
        }
        for (int i = 0; i < 4; i++)
        {
            Transform trans = m_stageTypeTrans[i];
            // StageTypeArray is zero-based, so stage 1 reads element 0. Boss and Gift badges also
            // restart their tweens from the beginning.
            if (CapsConfig.StageTypeArray[GlobalVars.CurStageNum - 1] == i)
            {
                trans.gameObject.SetActive(true);
                if (CapsConfig.StageTypeArray[GlobalVars.CurStageNum - 1] == TypeExtend.ToInt(StageType.Boss) || CapsConfig.StageTypeArray[GlobalVars.CurStageNum - 1] == TypeExtend.ToInt(StageType.Gift))
                {
                    List<UITweener> list = new List<UITweener>();
                    UIToolkits.FindComponents(trans, list);
                    for (int idx = 0; idx < list.Count; idx++)
                    {
                        var comp = list[idx];
                        comp.direction = AnimationOrTween.Direction.Forward;
                        comp.ResetToBeginning();
                        comp.PlayForward();
                    }
                }
            }
            else
            {
                trans.gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < 3; i++)
        {
            UISprite star = GetChildComponent<UISprite>("Star" + (i + 1));
            // A stage with 2 stars shows Star1 and Star2 and hides Star3.
            if (LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1] > i)
                star.gameObject.SetActive(true);
            else
                star.gameObject.SetActive(false);
        }

        // The guild bar is shown only when the finished count and the stage are both at or below
        // GuildRewardEndStage and the stage is at least the start stage; otherwise the rank bar is
        // shown online, and nothing is shown offline.
        if (LocalUser.Current.FinishedStageCount > CustomConfig.GuildRewardEndStage || GlobalVars.CurStageNum > CustomConfig.GuildRewardEndStage || GlobalVars.CurStageNum < UIGuildRewardBottom.GetStartStage())
        {
            if (!GameEnviroment.Instance.OffLineMode)
            {
                m_rankBottom.ShowWindow();
            }
        }
        else
        {
            if (m_guildRewardBottom == null)
            {
                m_guildRewardBottom = UIWindowManager.Singleton.GetUIWindow<UIGuildRewardBottom>();
            }
            m_guildRewardBottom.ShowWindow();
        }
        UIRetry.RefreshLevelCommentBtn(m_levelCommentBtn, m_levelCommentNum);
        base.OnShow();
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Closing in a game mode without pressing Play returns to the map.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            if (!m_hasClickPlay)
            {
                GlobalVars.BackToMap();
            }
        }
        m_bShowPetUnlockOnClose = false;
        m_bShowPetUnlock = false;
    }


    private void OnPlayClicked()
    {
        if (m_hasClickPlay)
        {
            return;
        }
        if (m_bInvokedAnyButton)
        {
            return;
        }
        m_bInvokedAnyButton = true;
        m_hasClickPlay = true;

        // The popup is closed before loading starts.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);

        AudioController.Play("Button");
        HeartManager.EnterStage();

        // Coming from the map, this fades the music out over 1 second, hides the HUD and loads the
        // game through the loading screen; the flow is switched to GameMode_Normal right after the
        // load is requested.
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
        {
            AudioController.StopMusic(1f);
            HudManager.Instance.HideAllItem();
            UILoading.ShowLoading(delegate
            {
                BaseApplication.BaseSingleton.ChangeStateNextFrame((int)CapsGameState.Map);
                CameraEffectManager.Singleton.EndBlurRapid();
                GlobalVars.EnterGame();
            }, 0f, null);
            GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
            GlobalVars.UsingItem = PurchasedItem.None;
        }
        else
        {
            // Already inside a game mode, the stage restarts in place by re-initialising GameLogic
            // behind the loading screen.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(false, false);
            UILoading.ShowLoading(delegate
            {
                GlobalVars.UsingItem = PurchasedItem.None;
                GameLogic.Singleton.Init();
                GameLogic.Singleton.PlayStartEffect();
                UILoading.HideLoading(null);
            }, 0f, null);
        }
        // The failure count carries over only while the same stage is replayed.
        if (m_lastClickStage != GlobalVars.CurStageNum)
        {
            UIGameEnd.m_failedCount = 0;
            m_lastClickStage = GlobalVars.CurStageNum;
        }

    }

    public override void OnHide()
    {
        base.OnHide();
        IsVisible = false;
        if (!GameEnviroment.Instance.OffLineMode)
        {
            m_rankBottom.HideWindow();
        }
        // Checked through the window manager because m_guildRewardBottom may be null.
        if (UIWindowManager.Singleton.IsVisible<UIGuildRewardBottom>())
        {
            m_guildRewardBottom.HideWindow();
        }

        m_bShowPetUnlockOnClose = false;
        m_bShowPetUnlock = false;
    }

    public void ShowUnlockPet()
    {
        m_bShowPetUnlock = true;
    }

    /// <summary>
    /// Does nothing offline, where m_rankBottom is null.
    /// </summary>
    public void RefreshFriendsRank()
    {
        if (!GameEnviroment.Instance.OffLineMode)
        {
            m_rankBottom.RefreshFriendsRank();
        }
    }

    private void OnLevelCommentClicked()
    {
        UILevelComment.Show(GlobalVars.CurStageNum);
        // The click is reported to each analytics service that is enabled.
        if (GameEnviroment.Instance.EnableTD)
        {
            TDGAMission.OnBegin("LevelCommentBtnClickInStageInfo");
        }
        if (GameEnviroment.Instance.EnableGA)
        {

            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LevelCommentBtnClickInStageInfo");

        }
    }
}
