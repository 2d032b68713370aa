/*
 * Drives a game HUD: it finds its widgets by child name once in InitMenu, then keeps them in step
 * with user, heart, VIP, gift and activity state each time the base class calls one of the
 * overridden refresh hooks. The main menu uses a rotation tween inside the challenge, normal and
 * riddle game modes and a scale tween everywhere else. RefreshLeftOrRightMenu first decides which
 * side-menu boards are visible and then stacks the visible ones at fixed spacing, sizing a
 * background behind them. Two flight sequences animate collected items into the bag button and a
 * board's button into the main button. Both set m_isFlying, which blocks bag and daily-reward
 * clicks until a delayed callback clears it, and m_flyingTrans keeps refreshes away from a button
 * that is in flight.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;


/// <summary>
/// Concrete HUD that layers menu tweens, side-menu layout, heart countdowns and flight effects on
/// top of HudManager's hooks.
/// </summary>
public class BirzzleHudManager : HudManager
{
    /// <summary>
    /// Scale tween over the map-mode main menu items; its duration plus delay is also how long
    /// FlyItem waits before ending a flight.
    /// </summary>
    TweenScale m_mainueItems;
    /// <summary>
    /// Rotation tween over the main menu items shown in the game modes.
    /// </summary>
    TweenRotation m_mainueItemsGame;

    /// <summary>
    /// Minutes and seconds of the countdown to the next heart, filled by RefreshHudHeart.
    /// </summary>
    NumberDrawer m_minutes;
    NumberDrawer m_seconds;

    /// <summary>
    /// Parent of the countdown digits; hidden once the displayed heart count reaches the maximum.
    /// </summary>
    Transform m_timeTrans;
    NumberDrawer m_heartNum;

    UISprite m_mainmenuBoard;
    UIButton m_vipBtn;
    UIButton m_vipBtn2;
    UIButton m_myInfoBtn;
    UIButton m_dailyRewardBtn;

    UIButton m_blockerBtn;

    UIButton m_dailyRewardBtn2;
    UIButton m_addHeartBtn;

    UIButton m_missionBtn;
    UIButton m_challengeBtn;
    UIButton m_storeBtn2;

    UIButton m_levelCommentBtn;
    UIButton m_phoneFareBtn;
    UIButton m_activityMissionBtn;


    NumberDrawer m_achievementCount;
    /// <summary>
    /// Button currently waiting to fly: FlyButton sets it and clears it 0.4 s later, RefreshVIPBtn
    /// and RefreshDailyRewardBtn return early while it matches their button, and SetHudButtonState
    /// keeps a matching board active.
    /// </summary>
    Transform m_flyingTrans;

    UISprite m_leftMenuBg;
    UISprite m_rightMenuBg;

    Transform m_activityBoard;
    Transform m_eliteGiftBoard;
    Transform m_specialPriceGiftBoard;
    Transform m_festivalGiftBoard;
    Transform m_timeLimitGiftBoard;
    Transform m_phoneFareBoard;
    Transform m_activityMissionBoard;

    Transform m_treeBtn;
    Transform m_mapBoard;

    UIButton m_videoADBtn;
    Transform m_videoADBoard;

    Transform m_heartTrans;
    Transform m_freeHeartTrans;
    UILabel m_freeHeartTime;

    /// <summary>
    /// Slot 0 holds VIP button 2's original local position and slot 1 daily reward button 2's, both
    /// captured at the end of InitMenu; when the VIP button is hidden, the daily reward button
    /// moves up into slot 0.
    /// </summary>
    private Vector3[] m_dynamicPositions = new Vector3[2];
    /// <summary>
    /// True while an item or button flight runs; the bag and daily-reward click handlers ignore
    /// clicks while it is set.
    /// </summary>
    bool m_isFlying = false;

    /// <summary>
    /// Request to play the infinite-life effect; RefreshHeartTrans consumes it only when the
    /// free-heart panel is visible, so it can stay pending across refreshes.
    /// </summary>
    public bool ShowInfiniteLifeEffect = false;
    /// <summary>
    /// Time of the last full heart refresh, used to limit RefreshHeart to one run per second.
    /// </summary>
    private float m_lastRefreshTime;

    /// <summary>
    /// Runs the base handling first, then picks the in-game menu for the challenge, normal and
    /// riddle flows and the map menu for any other flow.
    /// </summary>
    protected override void OnShowMenu(bool forward)
    {
        base.OnShowMenu(forward);

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal  || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            ShowMenuGame(forward);
        }
        else
        {
            ShowMenuMap(forward);
        }
    }

    /// <summary>
    /// Opening restarts the scale tween from its beginning and clears onFinished so that callbacks
    /// left from an earlier play cannot fire.
    /// </summary>
    void ShowMenuMap(bool forward)
    {
        m_mainueItemsGame.gameObject.SetActive(false);

        if (forward)
        {
            m_mainueItems.gameObject.SetActive(true);
            m_mainueItems.onFinished.Clear();
            m_mainueItems.direction = AnimationOrTween.Direction.Forward;
            m_mainueItems.ResetToBeginning();
            m_mainueItems.PlayForward();

            // The achievement badge stays hidden while the menu is open; closing calls
            // RefreshAchievementCount, which shows it again when rewards are waiting.
            m_achievementCount.gameObject.SetActive(false);
        }
        else
        {
            m_mainueItems.PlayReverse();

            RefreshAchievementCount();
        }
    }

    /// <summary>
    /// Sound, music and help buttons are forced visible in game mode whichever direction the tween
    /// plays.
    /// </summary>
    void ShowMenuGame(bool forward)
    {
        m_mainueItems.gameObject.SetActive(false);
        m_soundBtn.gameObject.SetActive(true);
        m_musicBtn.gameObject.SetActive(true);
        m_helpBtn.gameObject.SetActive(true);
        if (forward)
        {
            m_mainueItemsGame.gameObject.SetActive(true);
            m_mainueItemsGame.onFinished.Clear();
            m_mainueItemsGame.direction = AnimationOrTween.Direction.Forward;
            m_mainueItemsGame.ResetToBeginning();
            m_mainueItemsGame.PlayForward();
        }
        else
        {
            m_mainueItemsGame.PlayReverse();

            // Set replaces any delegates already in the list; the callback clears the list itself
            // so that a later forward play does not hide the menu again when it finishes.
            EventDelegate.Set(m_mainueItemsGame.onFinished, delegate ()
            {
                m_mainueItemsGame.gameObject.SetActive(false);
                m_mainueItemsGame.onFinished.Clear();
            });
        }
    }

    /// <summary>
    /// Scans only direct children and returns the NumberDrawer of the first whose name contains
    /// "Count"; returns null when no child matches.
    /// </summary>
    private NumberDrawer GetCount(Transform parent)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);

            if (child.name.IndexOf("Count") != -1)
            {
                return child.GetComponent<NumberDrawer>();
            }
        }

        return null;
    }

    /// <summary>
    /// The notice badge is looked for under the board's first child, so the board must have at
    /// least one child; the badge shows only for counts above zero, and the "Aim" child mirrors
    /// collectable. Unlike SetHudButtonState, this leaves the board's Animator alone.
    /// </summary>
    void SetHudButtonStateBase(Transform transBoard, int noticeCount, bool collectable)
    {
        NumberDrawer NoticeCount = GetCount(transBoard.GetChild(0));

        if (NoticeCount != null)
        {
            if (noticeCount > 0)
            {
                NoticeCount.gameObject.SetActive(true);
                NoticeCount.SetNumberRapid(noticeCount);
            }
            else
            {
                NoticeCount.gameObject.SetActive(false);
            }
        }

        Transform aim = UIToolkits.FindChild(transBoard, "Aim");
        if (aim != null)
        {
            if (collectable)
            {
                aim.gameObject.SetActive(true);
            }
            else
            {
                aim.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs every frame from OnUpdate while the video button is active: it shows the board,
    /// re-enables the button, resets it to the Normal color state and sets its label to the
    /// localized free-coins text.
    /// </summary>
    protected override void RefreshVideoADBtn()
    {
        // The label is found by name under the button on each call.
        UILabel title = m_videoADBtn.transform.FindChild("ContentLabel").GetComponent<UILabel>();

        float currentPayScore = LocalUser.Current.PayScore;
        float nessaryPayScore = CapsConfig.Instance.PayScoresMap[PayScores.MiserScore].val;
        long lastTime = (System.DateTime.Now.Ticks - LocalUser.Current.LastWatchFreeCoinsVideoTick) / 10000000;

        m_videoADBoard.gameObject.SetActive(true);
        m_videoADBtn.enabled = true;
        m_videoADBtn.SetState(UIButtonColor.State.Normal, false);
        title.text = Localization.Get("TextFreeCoins");

    }



    /// <summary>
    /// Base update first; the video button is refreshed only while its own GameObject is active.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        if(m_videoADBtn.gameObject.activeSelf)
        {
            RefreshVideoADBtn();
        }
    }

    /// <summary>
    /// Adds animation to SetHudButtonStateBase: a collectable board plays the "collectable"
    /// Animator state and any other board has its Animator stopped. A null board is ignored.
    /// </summary>
    public override void SetHudButtonState(Transform transBoard, int noticeCount, bool collectable)
    {
        if (transBoard == null)
        {
            return;
        }
        SetHudButtonStateBase(transBoard, noticeCount, collectable);
        Animator animator = transBoard.GetComponent<Animator>();
        if (collectable)
        {
            if (animator != null)
            {
                animator.Play("collectable");
            }
        }
        else
        {
            if (animator != null)
            {
                animator.Stop();
            }
        }

        // With Simplified Chinese, the daily reward board is visible only while it is collectable;
        // RefreshDailyRewardBtn2 then shows the menu version of the button whenever this board is
        // hidden.
        if (m_dailyRewardBoard == transBoard && GameEnviroment.Instance.CurLanguage == Language.ChineseSimplified)
        {
            m_dailyRewardBoard.gameObject.SetActive(collectable);
        }

        // A board matching the transform currently in flight is kept active whatever its
        // collectable state.
        if (transBoard == m_flyingTrans)
        {
            transBoard.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Base setup runs first, then every widget is cached by its child name. Several results are
    /// used right away (the achievement counter, the elite gift board, the free-heart label, the
    /// activity mission board), so a renamed child makes this method throw.
    /// </summary>
    protected override void InitMenu()
    {
        base.InitMenu();

        m_mainueItems = this.GetChildComponent<TweenScale>("MainMenuItems");
        // Disabling the tween keeps it from playing until ShowMenuMap starts it.
        m_mainueItems.enabled = false;
        m_mainueItemsGame = this.GetChildComponent<TweenRotation>("MainMenuItemsInGame");

        m_minutes = this.GetChildComponent<NumberDrawer>("Minutes");
        m_seconds = this.GetChildComponent<NumberDrawer>("Seconds");

        m_timeTrans = this.GetChildComponent<Transform>("Time");
        m_heartNum = this.GetChildComponent<NumberDrawer>("HeartNum");
        m_myInfoBtn = this.GetChildComponent<UIButton>("MyInfoBtn");
        m_dailyRewardBtn = this.GetChildComponent<UIButton>("DailyRewardBtn");
        m_blockerBtn = this.GetChildComponent<UIButton>("BlockerBtn");

        m_addHeartBtn = this.GetChildComponent<UIButton>("AddHeartBtn");
        m_missionBtn = this.GetChildComponent<UIButton>("MissionBtn");
        m_challengeBtn = this.GetChildComponent<UIButton>("ChallengeBtn");
        m_storeBtn2 = this.GetChildComponent<UIButton>("StoreBtn2");
        m_phoneFareBtn = this.GetChildComponent<UIButton>("PhoneFareBtn");

        m_videoADBtn = this.GetChildComponent<UIButton>("VideoADBtn");
        m_videoADBoard = this.GetChildComponent<Transform>("VideoADBoard");

        m_vipBtn = this.GetChildComponent<UIButton>("VIPBtn");
        m_vipBtn2 = this.GetChildComponent<UIButton>("VIPBtn2");
        m_dailyRewardBtn2 = this.GetChildComponent<UIButton>("DailyRewardBtn2");

        m_mainmenuBoard = m_mainueItems.transform.FindChild<UISprite>("BackBoard");

        m_achievementCount = m_mainMenu.transform.FindChild<NumberDrawer>("AchievementCount");
        m_achievementCount.gameObject.SetActive(false);

        m_leftMenuBg = m_leftMenu.transform.FindChild<UISprite>("BG");
        m_rightMenuBg = m_rightMenu.transform.FindChild<UISprite>("BG");

        m_activityBoard = m_rightMenu.transform.FindChild("AcitivityBoard");
        m_eliteGiftBoard = m_leftMenu.transform.FindChild("EliteGiftBoard");
        // The elite gift board starts hidden.
        m_eliteGiftBoard.gameObject.SetActive(false);
        m_specialPriceGiftBoard = m_leftMenu.transform.FindChild("SpecialPriceGiftBoard");
        m_festivalGiftBoard = m_rightMenu.transform.FindChild("FestivalGiftBoard");
        m_timeLimitGiftBoard = m_rightMenu.transform.FindChild("TimeLimitGiftBoard");

        m_heartTrans = m_tweenHeart.transform.FindChild("Common");
        m_freeHeartTrans = m_tweenHeart.transform.FindChild("Free");
        m_freeHeartTime = m_freeHeartTrans.transform.FindChild<UILabel>("FreeTimeTxt");

        m_levelCommentBtn = this.GetChildComponent<UIButton>("CommentBtn");
        m_treeBtn = this.GetChildComponent<Transform>("TreeBtn");
        m_phoneFareBoard = m_leftMenu.transform.FindChild("PhoneFareBoard");
        m_activityMissionBoard = m_leftMenu.transform.FindChild("ActivityMissionBoard");
        // This button lives under its own board, so its click is wired on the button object
        // directly rather than by name from the HUD root.
        m_activityMissionBtn = m_activityMissionBoard.FindChild<UIButton>("ActivityMissionBtn");

        m_mapBoard = this.GetChildComponent<Transform>("MapBoard");

        m_activityMissionBoard.gameObject.SetActive(false);

        AddChildComponentMouseClick("VIPBtn", OnVIPBtnClick);
        AddChildComponentMouseClick("VIPBtn2", OnVIPBtnClick);
        AddChildComponentMouseClick("StoreBtn2", OnStoreBtnClick);
        AddChildComponentMouseClick("DailyRewardBtn2", OnDailyRewardBtnClick);
        AddChildComponentMouseClick("EliteGiftBtn", OnEliteGiftBtnClick);
        AddChildComponentMouseClick("SpecialPriceGiftBtn", OnSpecialPriceGiftBtnClick);
        AddChildComponentMouseClick("FestivalGiftBtn", OnFestivalGiftBtnClick);
        AddChildComponentMouseClick("TimeLimitGiftBtn", OnTimeLimitGiftBtnClick);
        AddChildComponentMouseClick("PhoneFareBtn",OnPhoneFareBtnClick);
        UIToolkits.AddChildComponentMouseClick(m_activityMissionBtn.gameObject, OnActivityMissionBtnClick);
        AddChildComponentMouseClick("Out2Btn", delegate ()
        {
            OnQuitClicked();
        });

        // Bag clicks are ignored while a flight is running, so the baggage window cannot open in
        // the middle of an item animation.
        AddChildComponentMouseClick("BagBtn", delegate()
        {
            if(m_isFlying)
            {
                return;
            }

            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBaggage>());
        });

        AddChildComponentMouseClick("ActivityBtn", OnActivityBtnClick);
        AddChildComponentMouseClick("CommentBtn", OnCommentBtn);
        AddChildComponentMouseClick("TreeBtn", OnTreeBtn);

        AddChildComponentMouseClick("VideoADBtn", delegate ()
        {
            GGManager.showVideo();
            return;
        });

        // Must run after the two buttons are looked up; RefreshLeftOrRightMenu places them back at
        // these captured positions.
        m_dynamicPositions[0] = m_vipBtn2.transform.localPosition;
        m_dynamicPositions[1] = m_dailyRewardBtn2.transform.localPosition;

    }

    /// <summary>
    /// A negative VIP day count opens the VIP advertisement window; zero or more opens the VIP
    /// rewards window.
    /// </summary>
    public void OnVIPBtnClick()
    {
        if (LocalUser.Current.GetVipDays() < 0)
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIVIPAd>());
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIVipRewards>());
        }
    }

    /// <summary>
    /// Opens the store on its gift tab, then records the click through the analytics helper.
    /// </summary>
    void OnStoreBtnClick()
    {
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.GIFT);
        StatisticsBtnClick("OnStoreBtnClick");
    }


    /// <summary>
    /// Ignored while a flight runs; otherwise it defers to the base daily reward handling.
    /// </summary>
    void OnDailyRewardBtnClick()
    {
        if (m_isFlying)
        {
            return;
        }

        base.OnDailyRewardBtnClick();
    }

    /// <summary>
    /// Throttled to one run per second: with the last refresh at 10.2 s, a call at 10.9 s returns
    /// at once and a call at 11.2 s refreshes. RefreshHudHeart itself is not throttled and resets
    /// the timestamp.
    /// </summary>
    protected override void RefreshHeart()
    {
        if (Timer.GetSysTimeSinceStartUp() - m_lastRefreshTime < 1.0f)
        {
            return;
        }
        RefreshHudHeart();
    }

    /// <summary>
    /// Shows the heart count together with either a "max" marker or a countdown to the next heart,
    /// then updates the free or unlimited-heart time label.
    /// </summary>
    public void RefreshHudHeart()
    {
       m_lastRefreshTime = Timer.GetSysTimeSinceStartUp();
        base.RefreshHeart();

        int iDisplayHeartNum = HeartManager.HeartCount;
        // A pending fake heart adds one to the shown count, which can be enough to reach the
        // maximum and hide the countdown.
        if (m_bShowFakeHeart)
        {
            iDisplayHeartNum++;
        }
        m_heartNum.SetNumberRapid(iDisplayHeartNum);
        if (iDisplayHeartNum >= HeartManager.MaxHeartCount)
        {
            m_timeTrans.gameObject.SetActive(false);
            m_maxHeart.gameObject.SetActive(true);
        }
        else
        {
            int heartInterval = HeartManager.GetHeartInterval();

            m_timeTrans.gameObject.SetActive(true);
            m_maxHeart.gameObject.SetActive(false);

            // Remaining time is the heart interval minus the seconds since the last heart time:
            // with an interval of 1800 s and 725 s elapsed, 1075 s remain, shown as 17 minutes and
            // 55 seconds.
            TimeSpan restSpan = GlobalVars.TimeUtcNow - HeartManager.GetHeartTime;
            int iRestSeconds = heartInterval - (int)restSpan.TotalSeconds;
            int minutes = iRestSeconds / 60;
            int seconds = iRestSeconds % 60;

            m_minutes.SetNumberRapid(minutes);
            m_seconds.SetNumberRapid(seconds);
        }

        // Both branches write the same label; free hearts use HeartManager's text and otherwise
        // the unlimited-heart activity's end time is used.
        if (HeartManager.IsFreeHeart())
        {
            RefreshFreeHeartTime();
        }
        else
        {
            RefreshNolLimitHeartTime();
        }
    }

    /// <summary>
    /// Chooses sprites from the current flags: music and sound on or off, a pause button in the
    /// game modes and a menu button elsewhere, and the level-comment state.
    /// </summary>
    protected override void RefreshIcons()
    {
        base.RefreshIcons();

        if (GlobalVars.UseMusic)
        {
            m_musicBtn.normalSprite = "MusicOn";
        }
        else
        {
            m_musicBtn.normalSprite = "MusicOff";
        }

        if (GlobalVars.UseSFX)
        {
            m_soundBtn.normalSprite = "SoundOn";
        }
        else
        {
            m_soundBtn.normalSprite = "SoundOff";
        }

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            m_mainBtn.normalSprite = "PauseBtn";
        }
        else
        {
            m_mainBtn.normalSprite = "MenuBtn";
        }

        if(GlobalVars.UseLevelCommmet)
        {
            m_levelCommentBtn.normalSprite = "LevelComment2";
        }
        else
        {
            m_levelCommentBtn.normalSprite = "LevelComment3";
        }

        // When UIBlockerSelector.Calc returns true, the map tween shows its gift object and the
        // alternate blocker selector sprite.
        Transform obj = m_tweenMap.transform.FindChild("GiftObj");
        if (UIBlockerSelector.Calc())
        {
            obj.gameObject.SetActive(true);
            m_tweenMap.GetComponent<UIButton>().normalSprite = "BlockerSelectorBtn2";
        }
        else
        {
            obj.gameObject.SetActive(false);
            m_tweenMap.GetComponent<UIButton>().normalSprite = "BlockerSelectorBtn";
        }
    }

    /// <summary>
    /// Board visibility is decided first and the layout afterwards, so the stacking below only sees
    /// the final set of active children. The order matters: RefreshDailyRewardBtn2 runs before
    /// RefreshVIPBtn, which reads the daily reward button's state to size the main menu board.
    /// </summary>
    protected override void RefreshLeftOrRightMenu()
    {
        base.RefreshLeftOrRightMenu();

        RefreshDailyRewardBtn2();

        RefreshVIPBtn();
        RefreshActivityBtn();
        RefreshGiftBtns();
        RefreshHeartTrans();
        RefreshTreeBtn();
        // The phone fare board appears only when all five activity, progress, stage and switch
        // conditions hold at once.
        if (ActivityManager.Singleton.IsTimeActivityAvailable(ActivityManager.ActivityType.PHONE_FARE) &&
            LocalUser.Current.ActivityPhoneFareProgress != 9999 &&
            LocalUser.Current.FinishedStageCount >= CustomConfig.OpenActivityPhoneFareStage &&
            LocalUser.Current.OpenActivityPhoneFare != 0 && ActivityManager.Singleton.IsPhoneFareActivityOpen)
        {
            m_phoneFareBoard.gameObject.SetActive(true);
        }
        else
        {
            m_phoneFareBoard.gameObject.SetActive(false);
        }

        m_activityMissionBoard.gameObject.SetActive(ActivityManager.Singleton.IsActivityMissionOpen());

        // Each active child of the left menu except "BG" is placed at x 60 and 110 units lower
        // than the one before: three active boards land at y -150, -260 and -370.
        int count = 0;
        Transform menu = mUIObject.transform.FindChild("TopLeft/LeftMenu");
        for (int i = 0; i < menu.childCount; ++i)
        {
            Transform child = menu.GetChild(i);
            if (child.gameObject.activeSelf && child.name != "BG")
            {
                child.transform.localPosition = new Vector3(60, -150 - 110 * count, 0);
                ++count;
            }
        }

        // An active phone fare board is moved 50 units further down and is left out of the
        // background's count; with it as the only board, the count becomes 0 and the background is
        // hidden.
        if (m_phoneFareBoard.gameObject.activeSelf)
        {
            m_phoneFareBoard.LocalPositionY(m_phoneFareBoard.transform.localPosition.y - 50);
            RefreshSideBg(m_leftMenuBg, count - 1);
        }
        else
        {
            RefreshSideBg(m_leftMenuBg, count);
        }

        count = 0;
        // The right menu is laid out the same way, mirrored to x -60.
        Transform menu2 = GetHudTransform("TopRight/RightMenu");
        for (int i = 0; i < menu2.childCount; ++i)
        {
            Transform child = menu2.GetChild(i);
            if (child.gameObject.activeSelf && child.name != "BG")
            {
                child.transform.localPosition = new Vector3(-60, -150 - 110 * count, 0);
                ++count;
            }
        }

        // An active VIP board gets the same extra 50-unit drop and is left out of the right
        // background's count.
        if (m_vipBoard.gameObject.activeSelf)
        {
            m_vipBoard.LocalPositionY(m_vipBoard.transform.localPosition.y - 50);
            RefreshSideBg(m_rightMenuBg, count - 1);
        }
        else
        {
            RefreshSideBg(m_rightMenuBg, count);
        }

        //// archievement
        count = ArchivementManager.Instance.CanGetRewardAchivementCount;
        // The number of claimable achievements is both the badge number and the collectable flag
        // (any count above zero).
        SetHudButtonState(m_archivementBoard, ArchivementManager.Instance.CanGetRewardAchivementCount, count > 0);
        RefreshAchievementCount();

        // With VIP button 2 visible, both buttons keep their original slots; otherwise the daily
        // reward button takes the VIP button's slot so no gap is left.
        if (m_vipBtn2.gameObject.activeSelf)
        {
            m_vipBtn2.transform.localPosition = m_dynamicPositions[0];
            m_dailyRewardBtn2.transform.localPosition = m_dynamicPositions[1];
        }
        else
        {
            m_dailyRewardBtn2.transform.localPosition = m_dynamicPositions[0];
        }

        // The map board appears once the available stage count reaches the configured threshold.
        m_mapBoard.gameObject.SetActive((LocalUser.Current.StageAvailableCount >= CustomConfig.OpenHudMapButtonStage));
    }

    /// <summary>
    /// Outside Simplified Chinese, and below the stage threshold, this button stays hidden;
    /// otherwise it is shown exactly when the daily reward side board is hidden, so only one of the
    /// two is visible. It depends on the board's state having been set before it runs.
    /// </summary>
    void RefreshDailyRewardBtn2()
    {
        if (GameEnviroment.Instance.CurLanguage != Language.ChineseSimplified)
        {
            m_dailyRewardBtn2.gameObject.SetActive(false);
        }
        else
        {
            if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
            {
                m_dailyRewardBtn2.gameObject.SetActive(false);
            }
            else
            {
                m_dailyRewardBtn2.gameObject.SetActive(!m_dailyRewardBoard.gameObject.activeSelf);
            }
        }
    }

    /// <summary>
    /// The badge appears only with rewards waiting and outside the game modes. Its number is
    /// updated only for counts above zero, so a hidden badge keeps the last value it showed.
    /// </summary>
    public void RefreshAchievementCount()
    {
        int count = ArchivementManager.Instance.CanGetRewardAchivementCount;
        if (count > 0 && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal  && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
        {
            m_achievementCount.gameObject.SetActive(true);
        }
        else
        {
            m_achievementCount.gameObject.SetActive(false);
        }
        if (count > 0)
        {
            m_achievementCount.SetNumberRapid(count);
        }
    }

    /// <summary>
    /// Skipped while the VIP button is in flight; with no purchasable VIP item among the four
    /// offers, or one without sub-items, both VIP entries are hidden.
    /// </summary>
    void RefreshVIPBtn()
    {
        if (m_flyingTrans == m_vipBtn.transform)
        {
            return;
        }

        PayIndex[] vips = new PayIndex[] {
            PayIndex.Pay_VIP15,
            PayIndex.Pay_VIP10,
            PayIndex.Pay_VIP8,
            PayIndex.Pay_VIP20,
        };

        PaymentManager.PaymentItem p = PaymentManager.GetInstance().GetMinOrderItem(vips);
        if (p == null || p.SubItems.Count == 0)
        {
            m_vipBtn2.gameObject.SetActive(false);
            m_vipBoard.gameObject.SetActive(false);
            return;
        }

        // Packs the server date as a two-digit year followed by two-digit month and day, matching
        // the form stored in VipGetRewardDay.
        int iDate = (GlobalVars.ServerTime.Year % 100) * 10000 + GlobalVars.ServerTime.Month * 100 + GlobalVars.ServerTime.Day;
        // Non-VIP users, and VIP users who have not claimed today, see the side board; it is
        // marked collectable only in the second case. VIP users who claimed today get the button
        // inside the main menu instead.
        if (LocalUser.Current.GetVipDays() < 0 || LocalUser.Current.VipGetRewardDay != iDate)
        {
            if (LocalUser.Current.GetVipDays() >= 0 && LocalUser.Current.VipGetRewardDay != iDate)
            {
                SetHudButtonStateBase(m_vipBoard, 0, true);
            }
            else
            {
                SetHudButtonStateBase(m_vipBoard, 0, false);
            }

            m_vipBoard.gameObject.SetActive(true);
            m_vipBtn2.gameObject.SetActive(false);
            // The main menu backboard is 196 high when neither menu button is shown and 302 when
            // at least one of them is.
            if (!m_dailyRewardBtn2.gameObject.activeSelf)
            {
                m_mainmenuBoard.height = 196;
            }
            else
            {
                m_mainmenuBoard.height = 302;
            }
        }
        else
        {
            SetHudButtonState(m_vipBoard, 0, false);
            m_vipBoard.gameObject.SetActive(false);
            m_vipBtn2.gameObject.SetActive(true);
            m_mainmenuBoard.height = 302;
        }
    }

    /// <summary>
    /// Each gift board follows GiftBag availability for its id; the special price board's
    /// visibility is then overwritten by UIGift's check, so the later call decides.
    /// </summary>
    void RefreshGiftBtns()
    {
        SetGiftBagState(m_specialPriceGiftBoard, 13);
        SetGiftBagState(m_festivalGiftBoard, 12);
        SetGiftBagState(m_timeLimitGiftBoard, 11);

        m_specialPriceGiftBoard.gameObject.SetActive(UIGift.IsLocalSuperValuableAvailable());
    }

    /// <summary>
    /// Priority order: free hearts, then the unlimited-heart activity, then the common heart
    /// display; the first two share the free-heart panel and its time label.
    /// </summary>
    public void RefreshHeartTrans()
    {
        if (HeartManager.IsFreeHeart())
        {
            m_heartTrans.gameObject.SetActive(false);
            m_freeHeartTrans.gameObject.SetActive(true);
            RefreshFreeHeartTime();
        }
        else if (ActivityManager.Singleton.IsNoLimitHeartAvailable())
        {
            m_heartTrans.gameObject.SetActive(false);
            m_freeHeartTrans.gameObject.SetActive(true);
            RefreshNolLimitHeartTime();
        }
        else
        {
            m_heartTrans.gameObject.SetActive(true);
            m_freeHeartTrans.gameObject.SetActive(false);
        }
        // The effect is shown for 1.8 s and the flag is reset at once, so later refreshes during
        // that time do not restart it.
        if (m_freeHeartTrans.gameObject.activeSelf && ShowInfiniteLifeEffect)
        {
            var infinitetrans = m_freeHeartTrans.FindChild("InfinitelifeGet");
            infinitetrans.gameObject.SetActive(true);
            Timer.AddDelayFunc(1.8f, () =>
            {
                infinitetrans.gameObject.SetActive(false);
            });
            ShowInfiniteLifeEffect = false;//只播动画一次
        }
    }
    private void SetGiftBagState(Transform board, int id)
    {
        board.gameObject.SetActive(GiftBag.IsGiftBagAvailable(id));
    }

    /// <summary>
    /// Launches num icons, each with a star particle, from the source's screen position toward a
    /// fixed attractor near the bag. Sources more than 10 pixels right of the screen center launch
    /// leftwards and higher: horizontal speed is 200 + 50·i, so icon 2 starts at 300, negated on
    /// the right side, and vertical speed is 300 instead of 200.
    /// </summary>
    public override void FlyItem(PurchasedItem item, Transform from, int num, Action endCb)
    {
        base.FlyItem(item, from, num, endCb);

        Camera mainCam = UIWindowManager.Singleton.GetUIWindow<UIArchivement>().CurCamera;
        Vector2 start = UIToolkits.GetUIObjectScreenPos(from, mainCam);
        Vector2 attractor = Vector2.zero;
        float param = 1.0f;
        float up = 200;
        int offset = BaseApplication.BaseSingleton.Width / 2;
        attractor = new Vector3(173, -BaseApplication.BaseSingleton.Height + 170);
        if (start.x > (offset + 10))
        {
            up = 300;
            param = -1.0f;
        }

        for (int i = 0; i < num; i++)
        {
            FlyAttractor assistEffect = new FlyAttractor();
            assistEffect.attractor = attractor;
            assistEffect.attractorAcc = 500;
            assistEffect.gravity = 100;
            assistEffect.startTime = Time.realtimeSinceStartup;
            assistEffect.startAttractWaitTime = UnityEngine.Random.Range(0.2f, 0.4f); ;
            assistEffect.startSpeed = new Vector2((200 + 50 * i) * param, up);

            // A copy of the loop index is taken because the callback runs later; every lambda
            // would otherwise share the one loop variable and see its final value, num.
            int end = i;

            FlyEffectManager.Singleton.AddFlyPartileWithAttractorReverse(assistEffect, "StarDropEffect", start, null);
            // Every arrival replays the bag's background animation and collect particles. The
            // callback for index num - 1 closes the map menu 0.6 s later, and when endCb is given
            // it waits the tween's duration plus delay before re-enabling the menu buttons,
            // calling endCb, clearing m_isFlying and restoring the main menu's visibility.
            FlyEffectManager.Singleton.AddFlyEffectWithAttractorOnUISingleReverse(assistEffect, GameEnum.GetPurchasedItemName(item), start, delegate ()
            {
                Animation backgroundAnamation = m_bagBtn.transform.FindChild<Animation>("Background");
                backgroundAnamation.Rewind();
                backgroundAnamation.Play();

                ParticleSystem partical = m_bagBtn.transform.FindChild<ParticleSystem>("CollectFinish");
                partical.gameObject.SetActive(true);
                partical.Play();

                if (end == num - 1)
                {
                    Timer.AddDelayFunc(0.6f, delegate ()
                    {
                        if (endCb != null)
                        {
                            Timer.AddDelayFunc(m_mainueItems.duration + m_mainueItems.delay, delegate ()
                            {
                                EnableMainmenuBtns(true);
                                endCb();

                                m_isFlying = false;

                                m_mainMenu.gameObject.SetActive(m_bShowMainMenu);
                            });
                        }

                        ShowMenuMap(false);

                        partical.gameObject.SetActive(false);
                    });
                }
            }, false);
        }
    }

    /// <summary>
    /// Wraps the single item, source and count into one-element lists and goes through
    /// PlayFlyItems.
    /// </summary>
    public override void PlayFlyItem(PurchasedItem item, Transform from, int num, Action endCb)
    {
        base.PlayFlyItem(item, from, num, endCb);
        List<PurchasedItem> items = new List<PurchasedItem>();
        items.Add(item);
        List<Transform> froms = new List<Transform>();
        froms.Add(from);
        List<int> nums = new List<int>();
        nums.Add(num);
        PlayFlyItems(items, froms, nums, endCb);
    }

    /// <summary>
    /// The three lists are parallel and must hold at least one entry. Only the first item receives
    /// endCb, so only its last arrival ends the flight and clears m_isFlying; the other items fly
    /// with no end callback.
    /// </summary>
    public override void PlayFlyItems(List<PurchasedItem> items, List<Transform> froms, List<int> nums, Action endCb)
    {
        base.PlayFlyItems(items, froms, nums, endCb);

        // Waiting for mainmenu animation end
        EnableMainmenuBtns(false);
        // The bag stays enabled even though the other menu buttons are disabled.
        m_bagBtn.isEnabled = true;
        PlayForward(m_mainMenu);
        m_isFlying = true;

        ShowMenuMap(true);

        FlyItem(items[0], froms[0], nums[0], endCb);

        for (int i = 1; i < items.Count; i++)
        {
            FlyItem(items[i], froms[i], nums[i], null);
        }
    }


    /// <summary>
    /// Toggles the buttons inside the main menu, which are locked during item flights.
    /// </summary>
    private void EnableMainmenuBtns(bool b)
    {
        m_mainBtn.isEnabled = b;

        m_vipBtn2.isEnabled = b;
        m_myInfoBtn.isEnabled = b;

        m_outBtn.isEnabled = b;
        m_settingBtn.isEnabled = b;
        m_achivementBtn.isEnabled = b;

        m_dailyRewardBtn2.isEnabled = b;
        m_blockerBtn.isEnabled = b;

        m_bagBtn.isEnabled = b;
    }

    /// <summary>
    /// Toggles the HUD buttons outside the main menu, which are locked during button flights.
    /// </summary>
    private void EnableHudBtns(bool b)
    {
        m_mainBtn.isEnabled = b;

        m_addHeartBtn.isEnabled = b;
        m_addCoinBtn.isEnabled = b;
        m_socialBtn.isEnabled = b;

        m_missionBtn.isEnabled = b;
        m_challengeBtn.isEnabled = b;
        m_storeBtn2.isEnabled = b;
        m_vipBtn.isEnabled = b;
        m_dailyRewardBtn.isEnabled = b;
    }

    /// <summary>
    /// Stops the board's Animator so the collectable animation does not run during the flight, then
    /// flies the daily reward sprite to the main button.
    /// </summary>
    public void FlyDailyRewardBtn()
    {
        Animator animator = m_dailyRewardBoard.GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = false;
        }

        FlyButton(m_dailyRewardBtn.transform, m_dailyRewardBoard, m_mainBtn.transform, "DailyRewardBtn");
    }

    /// <summary>
    /// Same as FlyDailyRewardBtn for the VIP board, using the "VipBtn2" sprite.
    /// </summary>
    public void FlyVipBtn()
    {
        Animator animator = m_vipBoard.GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = false;
        }

        FlyButton(m_vipBtn.transform, m_vipBoard, m_mainBtn.transform, "VipBtn2");
    }

    /// <summary>
    /// Marks the button as in flight and locks the HUD except that button. 0.4 s later it
    /// reactivates the button and clears m_flyingTrans before PlayFlyButton, because PlayFlyButton
    /// refreshes the side menus and the VIP and daily-reward refreshes skip a button still marked
    /// as flying.
    /// </summary>
    void FlyButton(Transform flyTrans, Transform from, Transform to, string spriteName)
    {
        m_flyingTrans = flyTrans;
        EnableHudBtns(false);
        flyTrans.GetComponent<UIButton>().isEnabled = true;
        m_isFlying = true;

        Timer.AddDelayFunc(0.4f, delegate ()
        {
            flyTrans.gameObject.SetActive(true);
            m_flyingTrans = null;

            PlayFlyButton(from, to, spriteName);
        });
    }

    /// <summary>
    /// Refreshes the side menus, then flies the sprite between the screen positions of from and to,
    /// measured with the achievement window's camera. On arrival the main button animates, the bag
    /// particles play, and 1 s later the HUD is unlocked and m_isFlying is cleared.
    /// </summary>
    void PlayFlyButton(Transform from, Transform to, string spriteName)
    {
        RefreshLeftOrRightMenu();

        Camera mainCam = UIWindowManager.Singleton.GetUIWindow<UIArchivement>().CurCamera;
        Vector2 start = UIToolkits.GetUIObjectScreenPos(from, mainCam);
        Vector2 end = UIToolkits.GetUIObjectScreenPos(to, mainCam);

        FlyAttractor assistEffect = new FlyAttractor();
        assistEffect.attractor = end;
        assistEffect.attractorAcc = 500;
        assistEffect.gravity = 600;
        assistEffect.startTime = Time.realtimeSinceStartup;
        assistEffect.startAttractWaitTime = UnityEngine.Random.Range(0.2f, 0.4f); ;
        assistEffect.startSpeed = new Vector2(-300, 300);

        FlyEffectManager.Singleton.AddFlyPartileWithAttractorReverse(assistEffect, "StarDropEffect", start, null);
        FlyEffectManager.Singleton.AddFlyEffectWithAttractorOnUIReverse(assistEffect, spriteName, start, delegate ()
        {
            m_mainBtn.transform.GetComponent<Animation>().Play();

            ParticleSystem partical = m_bagBtn.transform.FindChild<ParticleSystem>("CollectFinish");
            partical.gameObject.SetActive(true);
            partical.Play();

            Timer.AddDelayFunc(1.0f, delegate ()
            {
                EnableHudBtns(true);
                m_isFlying = false;

                partical.gameObject.SetActive(false);
            });
        }, true);
    }

    /// <summary>
    /// Leaves the daily reward button as it is while it is in flight; otherwise the base refresh
    /// runs.
    /// </summary>
    protected override void RefreshDailyRewardBtn()
    {
        if (m_flyingTrans == m_dailyRewardBtn.transform)
        {
            return;
        }

        base.RefreshDailyRewardBtn();
    }

    void OnActivityBtnClick()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIActivity>());
    }

    /// <summary>
    /// Hides the activity board on every side-menu refresh.
    /// </summary>
    void RefreshActivityBtn()
    {
        m_activityBoard.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shown from the configured finished-stage count on; the fruit child and the "TreeBtn2"
    /// background mark a pending tree reward.
    /// </summary>
    void RefreshTreeBtn()
    {
        if (LocalUser.Current.FinishedStageCount >= CustomConfig.OpenTreeStage)
        {
            m_treeBtn.gameObject.SetActive(true);
            Transform fruit = m_treeBtn.transform.FindChild("Fruit");
            UISprite m_treeBtn_BG = m_treeBtn.transform.FindChild<UISprite>("Background");

            if (TreeManager.Singleton.HasGetRewardSelectLeafWartering())
            {
                fruit.gameObject.SetActive(true);

                m_treeBtn_BG.spriteName = "TreeBtn2";
            }
            else
            {
                fruit.gameObject.SetActive(false);
                m_treeBtn_BG.spriteName = "TreeBtn";
            }
        }
        else
        {
            m_treeBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Heights by entry count: 1 → 150, 2 → 270, 3 → 380, 4 → 490, 5 → 600, and any other count,
    /// including 6 or more, → 710. A count of 0 hides the background, although its height is still
    /// set to 710.
    /// </summary>
    void RefreshSideBg(UISprite bg, int count)
    {
        bg.gameObject.SetActive(count != 0);

        if (count == 1)
        {
            bg.height = 150;
        }
        else if (count == 2)
        {
            bg.height = 270;
        }
        else if (count == 3)
        {
            bg.height = 380;
        }
        else if (count == 4)
        {
            bg.height = 490;
        }
        else if (count == 5)
        {
            bg.height = 600;
        }
        else
        {
            bg.height = 710;
        }
    }

    void OnEliteGiftBtnClick()
    {
        UIGift.Pop(UIGift.Type.Elite, "Hud");
    }

    /// <summary>
    /// Chooses between the NewPlayer6 gift and the new-player gift bag popup depending on an entry
    /// in the purchase record.
    /// </summary>
    void OnSpecialPriceGiftBtnClick()
    {
        GGManager.Log("BirzzleHudManager OnSpecialPriceGiftBtnClick");
        if (LocalUser.Current.HasBuyGiftBags[28] == 0)
        {
            UIGift.Pop(UIGift.Type.NewPlayer6, "Hud");
        }
        else
        {
            UIGift.PopNewPlayerGiftBag("Hud");
        }
    }

    void OnTimeLimitGiftBtnClick()
    {
        UIGift.Pop(UIGift.Type.TimeLimit, "Hud");
    }

    void OnFestivalGiftBtnClick()
    {
        UIGift.Pop(UIGift.Type.Festival, "Hud");
    }

    public void RefreshFreeHeartTime()
    {
        m_freeHeartTime.text = HeartManager.GetFreeHeartRestTimeStr();
    }

    /// <summary>
    /// TimeSpan.Hours is only the hours part, so a span of 1 day 2 h 5 min 3 s shows as "02:05:03".
    /// Once the end time has passed, RefreshHeartTrans chooses the heart panel again.
    /// </summary>
    public void RefreshNolLimitHeartTime()
    {
        DateTime now = ActivityManager.Singleton.Now();
        DateTime freeTime = ActivityManager.Singleton.GetTimeActivityEndDate(ActivityManager.ActivityType.NOLIMIT_HEART);
        TimeSpan span = freeTime - now;
        string str = string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
        m_freeHeartTime.text = str;

        if (freeTime.CompareTo(now) < 0)
        {
            RefreshHeartTrans();
        }
    }

    /// <summary>
    /// The flag is set before the base handler runs, so the no-more-hearts window can tell that the
    /// HUD opened it.
    /// </summary>
    protected override void OnAddHeart()
    {
        UINoMoreHearts.ClickedByHud = true;
        base.OnAddHeart();
    }

    public override void OnClickMyInfo()
    {
        // Empty strings for all three arguments request the details view with no specific user id.
        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// Toggles the level comment setting, stores it as 1 or 0 under "UseLevelCommmet", refreshes
    /// the button sprite, and updates the game progress window's button if that window is visible.
    /// </summary>
    void OnCommentBtn()
    {
        GlobalVars.UseLevelCommmet = !GlobalVars.UseLevelCommmet;

        DB.SetInt("UseLevelCommmet", GlobalVars.UseLevelCommmet ? 1 : 0);

        RefreshIcons();

        if(UIWindowManager.Singleton.IsVisible<UIGameProgress>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameProgress>().RefreshLevelCommentBtnState();
        }
    }

    /// <summary>
    /// Requests an ad and shows the tree window at once. One second later, if a tutorial is running
    /// and has steps for the tree window's prefab at index 0, those steps are loaded into the
    /// tutorial window and shown.
    /// </summary>
    void OnTreeBtn()
    {
        GGManager.Log("世界树");
        GGManager.showAD(4);
        var pWindow = UIWindowManager.Singleton.GetUIWindow<UITree>();
        Timer.AddDelayFunc(1, () =>
        {
            if (FtueManager.Instance != null && FtueManager.Instance.HasFtue())
            {
                var datas = FtueManager.Instance.CurrentFtue.GetWindowFtue(pWindow.prefabName, 0);
                if (datas.Count > 0)
                {
                    FtueManager.Instance.ChangeUIParent(true);
                    UIFTUENew ui = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
                    ui.LoadFtueData(datas);
                    ui.ShowFTUE();
                }
            }
        });
        pWindow.ShowWindow();
    }

    public override void OnChallengeBtnClick()
    {
        base.OnChallengeBtnClick();
        StatisticsBtnClick("OnChallengeBtnClick");
    }

    public override void OnSocialBtnClick()
    {
        base.OnSocialBtnClick();
        StatisticsBtnClick("OnSocialBtnClick");
    }

    public override void OnMapBtnClick()
    {
        base.OnMapBtnClick();
        StatisticsBtnClick("OnMapBtnClick");
    }

    /// <summary>
    /// Sends the same event name to each analytics backend that is enabled; with both enabled it
    /// goes to both, and with neither it is dropped.
    /// </summary>
    public static void StatisticsBtnClick(string evt)
    {
        if (GameEnviroment.Instance.EnableTD)
        {
            TDGAMission.OnBegin(evt);
        }
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(evt);
        }
    }

    /// <summary>
    /// Opens the phone fare activity window through the login state's popup handling.
    /// </summary>
    public void OnPhoneFareBtnClick()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIActivityPhoneFare>());
    }


    /// <summary>
    /// Opens the activity mission window, wired directly on its button in InitMenu.
    /// </summary>
    void OnActivityMissionBtnClick()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIActivityMission>());
    }
}
