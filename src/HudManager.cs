/*
 * Drives a game HUD built from the scene object named "UIHud". It finds its widgets by child name,
 * wires their click handlers, and slides panels in or out with position tweens. Callers request
 * visibility through SetShowItem, ShowMapItems, JustShowMainMenu or HideAllItem, and these only
 * set the m_toShow targets. Update, meant to run each frame, calls UpdateItems to play a tween
 * wherever a target differs from the matching m_bShow state; it also refreshes the counters and
 * finishes delayed hides. A main-menu toggle pauses or resumes play in game flows, and the reward
 * helpers fly coin, pet-point and item sprites to their HUD icons before crediting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;

public class HudManager
{
    /// <summary>
    /// Set only by the first constructor call; later instances leave it and all their own fields
    /// unset, and the reward and praise helpers read HUD sprites through it.
    /// </summary>
    public static HudManager Instance;
    protected GameObject mUIObject;

    /// <summary>
    /// Filled once by the constructor with every BoxCollider found under the HUD root. HideCollider
    /// and OpenCollider act on this snapshot, so colliders created afterwards are not affected.
    /// </summary>
    List<BoxCollider> m_colliderlist = new List<BoxCollider>();

    private NumberDrawer m_coinNumber;
    private NumberDrawer m_campaionPointNumber;
    private NumberDrawer m_challengecount;
    protected Transform m_maxHeart;
    protected Transform m_missionBoard;
    protected Transform m_archivementBoard;
    protected Transform m_socialBoard;
    protected Transform m_challengeBoard;
    protected Transform m_vipBoard;
    protected Transform m_dailyRewardBoard;
    protected Transform m_webBoard;
    protected Transform m_giftBoard;
    private Transform m_GoldBoard;

    protected UIButton m_bagBtn;
    protected UIButton m_helpBtn;
    protected UIButton m_musicBtn;
    protected UIButton m_soundBtn;
    protected UIButton m_outBtn;
    protected UIButton m_settingBtn;
    protected UIButton m_mainBtn;
    protected UIButton m_out1Btn;
    protected UIButton m_addCoinBtn;

    /// <summary>
    /// True while the expanded main menu is open. OnMainBtn flips it, and the hide path of
    /// UpdateItems resets it to false.
    /// </summary>
    public bool IsMainMuneShowingExtend = false;
    protected TweenPosition m_tweenHeart;
    protected TweenPosition m_tweenMap;
    protected TweenPosition m_tweenCoins;
    protected TweenPosition m_tweenCompaion;
    protected TweenPosition m_leftMenu;
    protected TweenPosition m_rightMenu;
    protected TweenPosition m_mainMenu;
    protected TweenPosition m_tweenTree;
    private TweenAlpha m_mainMask;

    protected UIButton m_achivementBtn;
    private TweenPosition m_tweenSocial;
    protected UIButton m_socialBtn;
    protected TweenPosition m_flyBag;

    public UISprite Heart;
    public UISprite PetPoint;
    public UISprite Gold;

    /// <summary>
    /// Zero means no hide is pending. Otherwise it holds the start-up time of a non-immediate
    /// HideAllItem, and Update deactivates the root one second later. SetShowItem, ShowMapItems and
    /// JustShowMainMenu reset it to zero, which cancels the hide.
    /// </summary>
    private float m_hideAllTime = 0;

    /// <summary>
    /// Day of year, mirrored in DB under "MissionBtnLastClickDay".
    /// </summary>
    private int m_lastClickMissionBtnDay;

    /// <summary>
    /// Current shown state of each panel. UpdateItems compares each flag with its m_toShow target
    /// and copies the target across after playing the tween.
    /// </summary>
    private bool m_bShowHeart = false, m_bShowCoins = false, m_bShowButtonMenu = false, m_bShowCampaionPoint = false;
    private bool m_bShowAddBtn = false;
    private bool m_bShowMapBtn = false;
    protected bool m_bShowFakeHeart = false;

    public bool m_bShowMainMenu = false;

    /// <summary>
    /// Set by SubmitRewards, then read and cleared by the next PlayFlyRewards, so analytics tagging
    /// covers only that one reward flight.
    /// </summary>
    public bool m_submitReward;
    public string m_rewardItemType;
    public string m_rewardItemName;
    /// <summary>
    /// Start-up time of the last social badge recount in Update; it limits the recount to once
    /// every three seconds.
    /// </summary>
    private float m_lastRefreshTime;

    public HudManager()
    {
        // Only the first instance initializes. InitMainMenu and InitMenu must run before
        // UpdateItems, because the forced update uses the tweens, buttons and number drawers they
        // look up.
        if (Instance == null)
        {
            Instance = this;
            mUIObject = GameObject.Find("UIHud");
            InitMainMenu();
            InitMenu();
            // All targets are still false, so forcing sends every section down its hide path. The
            // add buttons are switched off directly and the HUD main button is set active.
            UpdateItems(true);
            
            // Colliders are collected after InitMenu, so the list reflects the widget tree as it
            // was initialized.
            UIToolkits.FindComponents(mUIObject.transform, m_colliderlist);

            // On first run today's day of year is stored, so the key exists from then on.
            if (DB.HasKey("MissionBtnLastClickDay"))
            {
                m_lastClickMissionBtnDay = DB.GetInt("MissionBtnLastClickDay");
            }
            else
            {
                m_lastClickMissionBtnDay = DateTime.Now.DayOfYear;
                DB.SetInt("MissionBtnLastClickDay", m_lastClickMissionBtnDay);
            }
        }
    }

    public void HideCollider()
    {
        // The null check also skips colliders destroyed after the list was built, since destroyed
        // Unity objects compare equal to null.
        foreach (BoxCollider collider in m_colliderlist)
        {
            if(collider!=null)
                collider.enabled = false;
        }
    }
    public void OpenCollider()
    {
        foreach (BoxCollider collider in m_colliderlist)
        {
            if (collider!=null)
                collider.enabled = true;
        }
    }
    /// <summary>
    /// Requested visibility targets, written by the show and hide calls and consumed by UpdateItems
    /// on the next Update.
    /// </summary>
    private bool m_toShowCoins = false, m_toShowHeart = false, m_toShowAddBtn=false, m_toShowCampaionPoint = false, m_toShowButtonMenu = false;
    private bool m_toShowMapBtn = false;
    private bool m_toShowMainMenu = false;
    public void HideAllItem(bool immediately = false)
    {
        m_toShowCoins = false;
        m_toShowHeart = false;
        m_toShowCampaionPoint = false;
        m_toShowButtonMenu = false;
        m_toShowMapBtn = false;
        m_toShowMainMenu = false;
        // An immediate hide deactivates the root and sets the shown flags to false without tweens,
        // so the next SetShowItem sees those panels as hidden and slides each requested one in.
        // Otherwise only the targets are cleared, the panels tween out, and Update switches the
        // root off about a second later.
        if (immediately)
        {
            mUIObject.gameObject.SetActive(false);
            m_bShowAddBtn = false;
            m_bShowButtonMenu = false;
            m_bShowCampaionPoint = false;
            m_bShowCoins = false;
            m_bShowFakeHeart = false;
            m_bShowHeart = false;
            m_bShowMainMenu = false;
            m_bShowMapBtn = false;
            m_hideAllTime = 0f;
        }
        else
        {
            m_hideAllTime = Timer.GetSysTimeSinceStartUp();
        }
    }

    public Transform GetHudTransform(string componentName)
    {
        // Lookups resolve below mUIObject, so they all depend on the constructor having found
        // "UIHud".
        return UIToolkits.FindChild(mUIObject.transform, componentName);
    }

    /// <summary>
    /// Get component from HUD object.
    /// </summary>
    public T GetChildComponent<T>(string componentName) where T : Component
    {
        // InitMenu relies on this for nearly every widget it caches.
        return UIToolkits.FindComponent<T>(mUIObject.transform, componentName);
    }

    public bool AddChildComponentMouseClick(string componentName, EventDelegate.Callback callback)
    {
        return UIToolkits.AddChildComponentMouseClick(mUIObject.transform, componentName, callback);
    }


    /// <summary>
    /// Updates the two indicators on a button board. The NumberDrawer badge shows noticeCount and
    /// is hidden for zero or negative counts. The child sprite named "Aim" is shown only when
    /// collectable is true. A null board is ignored, and a board lacking either child skips that
    /// part.
    /// </summary>
    public virtual void SetHudButtonState(Transform transBoard,int noticeCount,bool collectable)
    {
        if (transBoard == null)
            return;

        NumberDrawer numberDrawer = UIToolkits.FindComponent<NumberDrawer>(transBoard);
        if(numberDrawer!=null)
        {
            if(noticeCount>0)
            {
                numberDrawer.gameObject.SetActive(true);
                numberDrawer.SetNumberRapid(noticeCount);
            }
            else
            {
                numberDrawer.gameObject.SetActive(false);
            }
        }
        
        UISprite aimSprite = UIToolkits.FindComponent<UISprite>(transBoard, "Aim");
        if(aimSprite!=null)
        {
            if(collectable)
            {
                aimSprite.gameObject.SetActive(true);
            }
            else
            {
                aimSprite.gameObject.SetActive(false);
            }
        }

    }

    public void ShowMapItems()
    {
        // Requests coins, heart, add buttons, bottom menus, map buttons and main menu, but leaves
        // the campaign point counter hidden.
        SetShowItem(true, true, true, false, true, true, true);
        m_hideAllTime = 0;
    }

    public void JustShowMainMenu()
    {
        // Only the main menu target stays true, so every other panel tweens out on the next
        // Update.
        SetShowItem(false, false, false, false, false, false, true);
        m_hideAllTime = 0;
    }

    public void SetShowItem(bool bShowCoins, bool bShowHeart,bool bShowAddBtn, bool bShowCampaionPoint, bool bShowButtonMenu, bool bShowMapBtn,bool bShowMainMenu)
    {
        // The root is reactivated at once so the tweens can play, and m_hideAllTime is cleared to
        // cancel a pending delayed hide.
        mUIObject.gameObject.SetActive(true);
        m_toShowCoins = bShowCoins;
        m_toShowHeart = bShowHeart;
        m_toShowAddBtn = bShowAddBtn;
        m_toShowCampaionPoint = bShowCampaionPoint;
        m_toShowButtonMenu = bShowButtonMenu;
        // The map button target changes only when the mini map is enabled; otherwise it keeps its
        // earlier value.
        if(GameEnviroment.Instance.useMiniMap)
            m_toShowMapBtn = bShowMapBtn;
        m_toShowMainMenu = bShowMainMenu;
        m_hideAllTime = 0;

        // Offline mode overrides the campaign point request, so the counter is never shown
        // offline.
        if (GameEnviroment.Instance.OffLineMode)
        {
            m_toShowCampaionPoint = false;
        }
    }

    /// <summary>
    /// Replaces any earlier finish handlers with one that deactivates the tweened object when it
    /// ends.
    /// </summary>
    private void HideItemAfterEffect(TweenPosition pos)
    {
        pos.onFinished.Clear();
        EventDelegate.Set(pos.onFinished, () => pos.gameObject.SetActive(false));
    }

    protected void PlayForward(TweenPosition tweenpos)
    {
        if (tweenpos == null)
            return;
        tweenpos.gameObject.SetActive(true);
        tweenpos.direction = AnimationOrTween.Direction.Forward;
        // Resetting and clearing onFinished matter because PlayReverse leaves a deactivate handler
        // on the tween. Without the clear, the panel would hide itself as soon as its forward play
        // ended.
        tweenpos.ResetToBeginning();
        tweenpos.onFinished.Clear();
        tweenpos.PlayForward();
    }

    private void PlayReverse(TweenPosition tweenpos)
    {
        if (tweenpos == null)
            return;
        tweenpos.PlayReverse();
        // The object stays active while it slides out. The finish handler deactivates it and
        // replaces any handler set earlier.
        EventDelegate.Set(tweenpos.onFinished, () => tweenpos.gameObject.SetActive(false));
    }

    protected virtual void OnShowMainView()
    {
    }

    /// <summary>
    /// Each section runs only when its target differs from the shown state or bForce is set, so
    /// calling this every frame plays each tween once per change. The order is heart, coins,
    /// campaign points, bottom menus, map buttons, main menu, then add buttons.
    /// </summary>
    public void UpdateItems(bool bForce = false)
    {
        //显示金币
        if (m_bShowHeart != m_toShowHeart || bForce)
        {
            if (m_toShowHeart)
            {
                // The heart section also sets the coin drawer from LocalUser.Current.Coins before
                // the panel slides in.
                m_coinNumber.SetNumber(LocalUser.Current.Coins, 0.1f);
                
                PlayForward(m_tweenHeart);
            }
            else
            {
                
                PlayReverse(m_tweenHeart);
            }
            m_bShowHeart = m_toShowHeart;
        }

        if (m_bShowCoins != m_toShowCoins || bForce)
        {
            if (m_toShowCoins)
            {
                PlayForward(m_tweenCoins);
            }
            else
            {
                PlayReverse(m_tweenCoins);
            }
            m_bShowCoins = m_toShowCoins;
        }

        if (m_bShowCampaionPoint != m_toShowCampaionPoint || bForce)
        {
            if (m_toShowCampaionPoint)
            {
                PlayForward(m_tweenCompaion);
            }
            else
            {
                PlayReverse(m_tweenCompaion);
            }
            m_bShowCampaionPoint = m_toShowCampaionPoint;
        }

        if (m_bShowButtonMenu != m_toShowButtonMenu || bForce)
        {
            if (m_toShowButtonMenu)
            {
                // The menus are activated before the refresh, so the refresh methods act on live
                // boards before the slide-in starts.
                m_leftMenu.gameObject.SetActive(true);
                m_rightMenu.gameObject.SetActive(true);
                //refresh
                RefreshLeftOrRightMenu();

                PlayForward(m_leftMenu);
                PlayForward(m_rightMenu);
            }
            else
            {
                PlayReverse(m_leftMenu);
                PlayReverse(m_rightMenu);
            }
            m_bShowButtonMenu = m_toShowButtonMenu;
        }

        if (m_bShowMapBtn != m_toShowMapBtn || bForce)
        {
            if (m_toShowMapBtn)
            {
                PlayForward(m_tweenMap);
                // The social board slides in only after a successful cloud login, but it is always
                // sent out on hide.
                if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                {
                    PlayForward(m_tweenSocial);
                }

                PlayForward(m_tweenTree);
            }
            else
            {
                PlayReverse(m_tweenMap);
                PlayReverse(m_tweenSocial);
                PlayReverse(m_tweenTree);
            }
            m_bShowMapBtn = m_toShowMapBtn;
        }

        if (m_bShowMainMenu != m_toShowMainMenu || bForce)
        {
            if (m_toShowMainMenu)
            {
                // Subclass hooks run first. Then the extra buttons are hidden, so the menu always
                // opens in its collapsed state.
                OnShowMainView();
                RefreshIcons();
                HideAllExtendBtn();
                PlayForward(m_mainMenu);

                // In the game state the HUD main button is swapped for the in-game one. Once the
                // slide-in finishes, a 0.2 second delay hides m_mainBtn, shows GameLogic's button
                // and wires it to OnMainBtn. The finish handler clears itself, so the swap happens
                // once per show.
                if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
                {
                    EventDelegate.Set(m_mainMenu.onFinished, () =>
                    {
                        Timer.AddDelayFunc(0.2f, () =>
                        {
                            m_mainBtn.gameObject.SetActive(false);
                            GameLogic.Singleton.m_mainBtnInGame.gameObject.SetActive(true);
                            UIToolkits.AddChildComponentMouseClick(GameLogic.Singleton.m_mainBtnInGame, OnMainBtn);
                        });
                        
                        m_mainMenu.onFinished.Clear();
                    });
                }
                else
                {
                    m_mainMenu.onFinished.Clear();
                    m_mainBtn.gameObject.SetActive(true);
                }

            }
            else
            {
                // Hiding drops any pending swap handler and restores the HUD button. The in-game
                // button is turned off when GameLogic exists.
                m_mainMenu.onFinished.Clear();
                m_mainBtn.gameObject.SetActive(true);
                if (GameLogic.Singleton != null)
                {
                    GameLogic.Singleton.m_mainBtnInGame.gameObject.SetActive(false);
                }

                // An open sub-menu is collapsed first, so its mask fade runs alongside the reverse
                // slide. The flag is then reset so the next show starts closed.
                if (IsMainMuneShowingExtend) //如果主菜单展开了，也就是子菜单显示出来了
                {
                    HideMainMenu();
                    PlayReverse(m_mainMenu);
                }
                else
                {
                    PlayReverse(m_mainMenu);
                }
                IsMainMuneShowingExtend = false;
            }
            m_bShowMainMenu = m_toShowMainMenu;
        }
        
        if (m_bShowAddBtn != m_toShowAddBtn || bForce)
        {
            if (m_toShowAddBtn)
            {
                // The add buttons are looked up by name on each change rather than cached, and are
                // toggled directly without a tween.
                this.GetChildComponent<UIButton>("AddHeartBtn").gameObject.SetActive(true);
                this.GetChildComponent<UIButton>("AddCoinBtn").gameObject.SetActive(true);
            }
            else
            {
                this.GetChildComponent<UIButton>("AddHeartBtn").gameObject.SetActive(false);
                this.GetChildComponent<UIButton>("AddCoinBtn").gameObject.SetActive(false);
            }
            m_bShowAddBtn = m_toShowAddBtn;
        }
        
    }


    private void RefreshSocialBtn()
    {
        // The social board is visible in every login state except OffLine.
        if(CloudLoginManager.Instance.CurrLoginState!=KiiLoginState.OffLine)
        {
            m_socialBoard.gameObject.SetActive(true);
        }
        else
        {
            m_socialBoard.gameObject.SetActive(false);
        }
    }

    protected virtual void RefreshLeftOrRightMenu()
    {
        RefreshSocialBtn();
        RefreshChallengeBtn();
        RefreshMissionBtn();
        RefreshDailyRewardBtn();
        RefreshRiddleBtn();
        RefreshVideoADBtn();
        
        // The VIP board gets its collectable marker only for an active VIP whose stored reward day
        // differs from today's server date. That date is encoded as two-digit year times 10000,
        // plus month times 100, plus day. The badge count is always zero here.
        if(LocalUser.Current.GetVipDays()>0)
        {
            if (LocalUser.Current.VipGetRewardDay != GlobalVars.ServerTime.Year % 100 * 10000 + GlobalVars.ServerTime.Month * 100 + GlobalVars.ServerTime.Day)
            {
                SetHudButtonState(m_vipBoard,0, true);
            }
            else
            {
                SetHudButtonState(m_vipBoard,0, false);
            }
        }
        else
        {
            SetHudButtonState(m_vipBoard,0, false);
        }
    }

    public void ShowFakeHeart(bool val)
    {
        m_bShowFakeHeart = val;
    }

    protected virtual void RefreshDailyRewardBtn()
    {
        bool haveNotice = false;

        // When the login-type phone fare activity reports true, its window is queued to pop up on
        // the map.
        if (ActivityManager.Singleton.InvokePhoneFareMission(ActivityManager.ActivityPhoneFareType.LOGIN))
        {
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIActivityPhoneFare>());
        }

        // The board stays hidden while available stages are below the configured threshold. For
        // example, with a threshold of 5, a count of 4 hides it and a count of 5 shows it.
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
        {
            m_dailyRewardBoard.gameObject.SetActive(false);
            haveNotice = false;
        }
        else
        {
            m_dailyRewardBoard.gameObject.SetActive(true);
            int curDays = 0;
            haveNotice = LocalUser.Current.CanGetDailyReward(out curDays);
        }
        

        SetHudButtonState(m_dailyRewardBoard, 0, haveNotice);
    }

    private void RefreshMissionBtn()
    {
        bool haveNotice = false;

        // This uses the same stage gate as daily rewards. The marker lights only when logged in or
        // in offline mode, and only when the current mission's progress has reached its target:
        // progress 3 of 3 lights it, 2 of 3 does not. The state is updated only while the board is
        // shown.
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenMissionStageNum)
        {
            m_missionBoard.gameObject.SetActive(false);
        }
        else
        {
            m_missionBoard.gameObject.SetActive(true);
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess || GameEnviroment.Instance.OffLineMode)
            {
                if (MissionManager.Instance.MissionAvailable())
                {
                    if(MissionManager.Instance.GetCurMissionProgress()>=MissionManager.Instance.GetCurMissionTargetProgress())
                        haveNotice = true;
                    else
                        haveNotice = false;
                }
                else
                {
                    haveNotice = false;
                }
            }
            else
            {
                haveNotice = false;
            }

            
            SetHudButtonState(m_missionBoard, 0, haveNotice);
        }
    }

    private void RefreshChallengeBtn()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            // The board is hidden when offline or when HasOpenChallenge is zero. Otherwise its
            // badge shows how many challenge items the user owns, with no collectable marker.
            if(ChallengeManager.HasOpenChallenge==0)
            {
                m_challengeBoard.gameObject.SetActive(false);
            }
            else
            {
                m_challengeBoard.gameObject.SetActive(true);

                int challengeCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
                SetHudButtonState(m_challengeBoard, challengeCount, false);
            }
        }
        else
        {
            m_challengeBoard.gameObject.SetActive(false);
        }
    }

    public virtual void OnUpdate()
    { 
    
    }

    public void Update()
    {
        // Subclass OnUpdate runs before UpdateItems, so target changes it makes take effect in the
        // same frame.
        OnUpdate();

        UpdateItems();

        // The counters refresh every frame only while their panels are shown.
        if (m_bShowHeart)
        {
            RefreshHeart();
        }

        if (m_bShowCoins)
        {
			m_coinNumber.SetNumber(LocalUser.Current.Coins, 0.2f);
        }

        if (m_bShowCampaionPoint)
        {
            m_campaionPointNumber.SetNumber(LocalUser.Current.PetPoint, 0.1f);
        }

        // The 0.1 threshold treats m_hideAllTime as a pending-hide marker. One second after
        // HideAllItem, the root is deactivated and the marker cleared.
        if (m_hideAllTime > 0.1f && Timer.GetSysTimeSinceStartUp() > m_hideAllTime + 1.0f)
        {
            mUIObject.gameObject.SetActive(false);
            m_hideAllTime = 0;
        }

        // While logged in and on the map, the social badge is recounted at most every three
        // seconds. Messages of the AgreeUnLockHelp and SendReduceRiddleTime types are left out of
        // the count.
        if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            if ((Timer.GetSysTimeSinceStartUp() - m_lastRefreshTime) > 3f)
            {
                m_lastRefreshTime = Timer.GetSysTimeSinceStartUp();

                int message = CloudLoginManager.Instance.CurrentUser.Messages.Where(
                    p =>
                        (p.MsgType != KiiMsgType.AgreeUnLockHelp) &&
                        (p.MsgType != KiiMsgType.SendReduceRiddleTime)).Count();

                SetHudButtonState(m_socialBoard, message, false);
            }
        }
    }

    /// <summary>
    /// 子类主菜单按钮组控制，根据接口参数控制
    /// </summary>
    protected virtual void OnShowMenu(bool forward)
    {
    
    }

    protected virtual void InitMenu()
    {
        // Widgets are resolved by child name, so renaming a scene child breaks the matching
        // lookup. Several lookups depend on earlier ones: PetPoint is searched under
        // m_tweenCompaion, Gold under m_GoldBoard, and the closing ImmediateUpdateCoinPetPoint
        // needs both number drawers.
        m_bagBtn = GetChildComponent<UIButton>("BagBtn");

        m_mainMenu = GetChildComponent<TweenPosition>("MainMenu");
        m_soundBtn = GetChildComponent<UIButton>("SoundBtn");
        m_musicBtn = GetChildComponent<UIButton>("MusicBtn");
        m_outBtn = GetChildComponent<UIButton>("OutBtn");
        m_settingBtn = GetChildComponent<UIButton>("SettingBtn");
        m_helpBtn = GetChildComponent<UIButton>("HelpBtn");
        m_mainMask = GetChildComponent<TweenAlpha>("BlockerBtn");
        m_out1Btn = GetChildComponent<UIButton>("OutBtn1");

        m_leftMenu = GetChildComponent<TweenPosition>("LeftMenu");
        m_rightMenu = GetChildComponent<TweenPosition>("RightMenu");
        m_tweenHeart = GetChildComponent<TweenPosition>("HeartBoard");
        m_tweenCoins = GetChildComponent<TweenPosition>("CoinsBoard");
        m_tweenCompaion = GetChildComponent<TweenPosition>("CompaionBoard");
        // The same "CoinsBoard" child is kept both as a tween and as a plain transform for the
        // Gold sprite search.
        m_GoldBoard = GetChildComponent<Transform>("CoinsBoard");
        m_achivementBtn = GetChildComponent<UIButton>("ArchivementBtn");

        
        m_webBoard = GetChildComponent<Transform>("WebBoard");
        m_missionBoard = GetChildComponent<Transform>("MissionBoard");
        m_socialBoard = GetChildComponent<Transform>("SocialBoard");
        m_challengeBoard = GetChildComponent<Transform>("ChallengeBoard");
        m_archivementBoard = GetChildComponent<Transform>("ArchivementBoard");
        m_vipBoard = GetChildComponent<Transform>("VIPBoard");
        m_dailyRewardBoard = GetChildComponent<Transform>("DailyRewardBoard");
        m_giftBoard = GetChildComponent<Transform>("GiftBagBoard");

        m_maxHeart = GetChildComponent<Transform>("HeartMax");
        AddChildComponentMouseClick("ChallengeBtn",OnChallengeBtnClick);

        m_campaionPointNumber = GetChildComponent<NumberDrawer>("CampaionPointCount");
        Heart = GetChildComponent<UISprite>("HeartBtn");
        PetPoint = UIToolkits.FindComponent<UISprite>(m_tweenCompaion.transform, "PetPointIcon");
        //补充按钮 Add Btn
        Gold = UIToolkits.FindComponent<UISprite>(m_GoldBoard, "StoreBtn");

        //地图按钮 Map Btn
        m_tweenMap = GetChildComponent<TweenPosition>("MapBtn");


        // SocialBoard is also cached as m_socialBoard for badges. This tween version is the one
        // the map button section slides in and out.
        m_tweenSocial = GetChildComponent<TweenPosition>("SocialBoard");
        m_tweenTree = GetChildComponent<TweenPosition>("TreeBoard");
        
        // Panels start inactive; PlayForward reactivates each one when it is shown. Only
        // m_tweenTree is null-checked here.
        m_tweenHeart.gameObject.SetActive(false);
        m_tweenMap.gameObject.SetActive(false);
        m_tweenCoins.gameObject.SetActive(false);
        m_tweenCompaion.gameObject.SetActive(false);

        m_leftMenu.gameObject.SetActive(false);
        m_rightMenu.gameObject.SetActive(false);
        m_mainMenu.gameObject.SetActive(false);
        if (m_tweenTree != null)
        {
            m_tweenTree.gameObject.SetActive(false);
        }

        GetChildComponent<Transform>("MyInfoBtn").gameObject.SetActive(true);
        AddChildComponentMouseClick("MyInfoBtn", OnClickMyInfo);
        
        AddChildComponentMouseClick("MissionBtn", OnMissionBtnClick);
        AddChildComponentMouseClick("DailyRewardBtn", OnDailyRewardBtnClick);
        
        // OutBtn and OutBtn1 both route to OnQuitClicked. HelpBtn opens the how-to-play window
        // through the current game state.
        AddChildComponentMouseClick("OutBtn", ()=>OnQuitClicked());
        AddChildComponentMouseClick("OutBtn1", () => OnQuitClicked());
        AddChildComponentMouseClick("HelpBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIHowToPlay>());
        });
        
        m_mainBtn = GetChildComponent<UIButton>("MainBtn");

        // Both the main button and the blocker mask toggle the main menu, so tapping the mask
        // while the menu is open closes it.
        AddChildComponentMouseClick("MainBtn", OnMainBtn);
        AddChildComponentMouseClick("BlockerBtn", OnMainBtn);

        AddChildComponentMouseClick("SettingBtn", () =>
        {
            // Settings clicks are ignored while the map head is in its FlyBird move flow.
            if (MapController.Instance != null && MapController.Instance.HeadMoveFlow == MapController.MoveFlow.FlyBird)
                return;
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.CreateWindow<UISetting>());
        });
    
        m_flyBag = GetChildComponent<TweenPosition>("FlyBag");

        // The bool cast is Unity's existence test, so a missing UserBoard is skipped.
        if(!GameEnviroment.Instance.UseChallenge && (bool)GetChildComponent<Transform>("UserBoard"))
            GetChildComponent<Transform>("UserBoard").gameObject.SetActive(false);

       
        AddChildComponentMouseClick("ArchivementBtn", OnAchievementBtnClick);
        AddChildComponentMouseClick("AddHeartBtn", OnAddHeart);


        AddChildComponentMouseClick("MapBtn", OnMapBtnClick);
        m_coinNumber = GetChildComponent<NumberDrawer>("MoneyNumber");

        m_addCoinBtn = GetChildComponent<UIButton>("AddCoinBtn");
        // When the store is hidden, the coin button shows a notice. It does nothing while another
        // popup is open. Otherwise it opens the store on its coin tab, records a pay-score event
        // and, when analytics is on, a design event.
        EventDelegate.Set(m_addCoinBtn.onClick, () =>
        {

            if (GameEnviroment.Instance.HideStore == 1)
            {
                UIMessageBox.Show(Localization.Get("StoreHided"), true, null, "UIMessageTitle");
                return;
            }
                
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null)
                return;

            PaymentManager.GetInstance().CartType = "UIStore";
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            LocalUser.Current.ChangePayScore(PayScores.OpenMall, 0);
            if (GameEnviroment.Instance.EnableGA)
                GA_Wrapper.AddDesignEvent("OpenShop:CoinBtn");
        });

        AddChildComponentMouseClick("SocialBtn", OnSocialBtnClick);
        m_socialBtn = GetChildComponent<UIButton>("SocialBtn");

        m_campaionPointNumber.SetNumberRapid(LocalUser.Current.PetPoint);

        AddChildComponentMouseClick("BagBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBaggage>());
        });
        
        // Syncs both counters to the current totals without animation.
        ImmediateUpdateCoinPetPoint();
    }
    
    private void OnMissionBtnClick()
    {
        // The click day is stored before the login check, so it is updated even when the click
        // only triggers a reconnect.
        m_lastClickMissionBtnDay = DateTime.Now.DayOfYear;

        DB.SetInt("MissionBtnLastClickDay", m_lastClickMissionBtnDay);

        // When login is neither successful nor offline, a connecting window is shown and
        // auto-login is retried. The window gets a callback that repeats this click. The daily
        // reward, social and achievement buttons use the same pattern.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(()=>OnMissionBtnClick());
            CloudLoginManager.Instance.RetryAutoLogin();
            return;
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
        }
        
    }
    protected void OnDailyRewardBtnClick()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(() => OnDailyRewardBtnClick());
            CloudLoginManager.Instance.RetryAutoLogin();
            return;
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>());
        }
    }
    public virtual void OnMapBtnClick()
    {
        if (GlobalVars.UseSFX)
            AudioController.Play("BoardIn");
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>());
    }

    public virtual void OnSocialBtnClick()
    {
		GGManager.Log ("HudManager OnSocialBtnClick");
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(()=>OnSocialBtnClick());
            CloudLoginManager.Instance.RetryAutoLogin();
            return;
        }
        UIWindowManager.Singleton.GetUIWindow<UISocial>().ShowSocialUI();
    }
    
    public virtual void OnChallengeBtnClick()
    {
        if (GameEnviroment.Instance.EnableGA)
            GA_Wrapper.AddDesignEvent("ChallengeUI:ChallengeBtnClick");
        LoginState.Instance.PopChallengeListUI();
    }

    private void OnAchievementBtnClick()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(()=>OnAchievementBtnClick());
            CloudLoginManager.Instance.RetryAutoLogin();
            return;
        }
        
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIArchivement>());
    }

    public virtual void OnClickMyInfo()
    {
        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
    }

    protected virtual void RefreshHeart()
    {
        // Update calls this every frame while the heart panel is shown.
        HeartManager.RefreshHeart();
    }

    private void InitMainMenu()
    {
        // Toggling music saves the choice under "Music" as 1 or 0. When music is turned on, the
        // map track restarts outside the three game modes; inside them, GameLogic plays its own
        // music.
        AddChildComponentMouseClick("MusicBtn", () =>
        {
            GlobalVars.UseMusic = !GlobalVars.UseMusic;
            DB.SetInt("Music", GlobalVars.UseMusic ? 1 : 0);
            AudioController.EnableMusic(GlobalVars.UseMusic);

            if (GlobalVars.UseMusic)
            {
                if ((GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal) &&
                    (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge) && (GlobalVars.CurAppFlow!=TAppFlow.GameMode_Riddle))
                {
                    AudioController.PlayMusic("MapMusic");
                }
                else
                    GameLogic.Singleton.PlayMusic();
            }

            RefreshIcons();
        });

        AddChildComponentMouseClick("SoundBtn", () =>
        {
            // Sound effects are only saved here. OnMainBtn and OnMapBtnClick read
            // GlobalVars.UseSFX each time they play a sound.
            GlobalVars.UseSFX = !GlobalVars.UseSFX;
            DB.SetInt("SFX", GlobalVars.UseSFX ? 1 : 0);

            RefreshIcons();
        });
    }

    public void HideAllExtendBtn()
    {
        // Each extra button is null-checked individually, while the blocker mask is hidden without
        // a check.
        if (m_soundBtn != null)
            m_soundBtn.gameObject.SetActive(false);
        if (m_musicBtn != null)
            m_musicBtn.gameObject.SetActive(false);
        if (m_helpBtn != null)
            m_helpBtn.gameObject.SetActive(false);
        m_mainMask.gameObject.SetActive(false);
        if (m_out1Btn!=null)
            m_out1Btn.gameObject.SetActive(false);
    }
    public void OnMainBtn()
    {
		GGManager.Log ("HudManager OnMainBtn");

        // The toggle is refused during an unfinished tutorial outside challenge mode; in normal
        // mode it is refused only on the character introduction step. It is also refused while the
        // FTUE window is visible or the map is moving.
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge &&
            FtueManager.Instance != null && FtueManager.Instance.HasFtue() &&
            LocalUser.Current.StageFTUEFinished < GlobalVars.CurStageNum)
        {
            if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal)
            {
                return;
            }
            else
            {
                if (FtueManager.Instance.CurrentFtue.ftueType == FtueManager.FtueType.Character_Introduction)
                {
                    return;
                }
            }
        }
        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
            return;

        if(MapController.Instance!=null && MapController.Instance.IsMoving())
            return;
        if (GlobalVars.UseSFX)
        {
            if (!IsMainMuneShowingExtend)
            {
                AudioController.Play("BoardIn");
            }
            else
            {
                AudioController.Play("BoardOut");
            }
        }

        // IsMainMuneShowingExtend keeps its pre-toggle value for the whole method and is flipped
        // only at the end, so every branch reads the old state.
        if (!IsMainMuneShowingExtend) //如果主菜单没有展开的话
        {

            ShowMainMenu();
            GGManager.showAD((int)MainOutType.MainMenu);
            CameraEffectManager.Singleton.BlurGameArea(true, false, true);
        }
        else
        {
            HideMainMenu();
            CameraEffectManager.Singleton.BlurGameArea(false, false, false);
        }

        // In the three game modes, opening also pauses the game and closing resumes it, provided
        // GameLogic exists.
        if(GlobalVars.CurAppFlow==TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow==TAppFlow.GameMode_Riddle)
        {
            if (GameLogic.Singleton != null)
            {
                if (!IsMainMuneShowingExtend)
                {
                    GGManager.showAD((int)MainOutType.MainMenu);
                    GameLogic.Singleton.PauseGame();
                }
                else
                    GameLogic.Singleton.ResumeGame(true);
            }
        }
        IsMainMuneShowingExtend = !IsMainMuneShowingExtend;
    }

    protected void ShowMainMenu()
    {
        // OnShowMenu lets subclasses show their buttons, and the blocker mask fades in through
        // ShowMainMenuItem.
        OnShowMenu(true);

        ShowMainMenuItem(m_mainMask);
        RefreshIcons();
    }
    protected void HideMainMenu()
    {
        OnShowMenu(false);
        HideMainMenuItem(m_mainMask);
    }

    protected virtual void RefreshIcons()
    {

    }

    protected void ShowMainMenuItem(UITweener tweener)
    {
        // This does the same reset and handler clear as PlayForward, but accepts any tweener, so
        // it also serves the alpha-faded menu items.
        tweener.gameObject.SetActive(true);
        tweener.direction = AnimationOrTween.Direction.Forward;
        tweener.ResetToBeginning();
        tweener.onFinished.Clear();
        tweener.PlayForward();
    }
//有五个按钮是用Alpha插件　Mask, OutBtn1, SoundBtn, HelpBtn, MusicBtn
    protected void HideMainMenuItem(UITweener tweener,Action callback=null)
    {
        // Unlike PlayReverse, this resets first. The finish handler runs the optional callback
        // before deactivating the object.
        tweener.direction = AnimationOrTween.Direction.Reverse;
        tweener.ResetToBeginning();
        tweener.PlayReverse();
        EventDelegate.Set(tweener.onFinished, () =>
        {
            if(callback!=null)
                callback();
            
            tweener.gameObject.SetActive(false);
        });
    }

    public void OnQuitClicked()
    {
        // Order matters: the stage editor is closed, the expanded menu collapsed through
        // OnMainBtn, and a running tutorial ended before deciding what quitting means.
        if(UIWindowManager.Singleton.IsVisible<UIStageEditor>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().HideWindow(true);
        }
        if (IsMainMuneShowingExtend)
            OnMainBtn();

        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
            UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().EndFTUE();

    	if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
                || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            // In the game modes, the quit dialog is suppressed while loading, while the back
            // button is locked, while the area tip is pending, or while the stage target window is
            // showing.
            if (GlobalVars.IsLoading)
            {
                return;
            }

            if (GlobalVars.LockBackButton)
            {
                return;
            }

            if (GlobalVars.NeedPlayArearTip == 1) //如果需不需要播放区域弹窗, 1表示需要播放区域弹窗
            {
                return;
            }
            
            if(UIWindowManager.Singleton.IsVisible<UIStageTarget>())
                return;

            if (UIWindowManager.Singleton.IsVisible<UIStageEditor>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().HideWindow(true);
            }

            GameState.Instance.PopUpQuitGameUI(true);
        }
        else if (GameEnviroment.Instance.UseSDKQuit)
        {
            // Outside the game modes, a configured SDK exit takes the place of the confirm window.
            GlobalVars.Ads.SDKExit();
        }
        else
        {
            // Without the SDK's exit dialog, the game's own window asks.
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitConfirm>());
        }
    }
        
    public void PraiseUser(string userAccount, UIButton bt, Action callback = null)
    {
        // After 0.4 seconds a single sprite flies from the button to the pet point icon, aimed 15
        // units to the right. One second later 2 pet points are added, analytics is logged when
        // enabled, and the callback runs, about 1.4 seconds after the call.
        var cam = GlobalVars.cameraUI.GetComponent<Camera>();

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Pet:GetPetPointBySentiment", 2);
        }

        Timer.AddDelayFunc(0.4f, () =>
        {
            UnityEngine.Vector3 fromPos = UIToolkits.GetUIObjectScreenPos(bt.transform, cam);
            UnityEngine.Vector3 toPos = UIToolkits.GetUIObjectScreenPos(Instance.PetPoint.transform, cam);
            toPos.x += 15;

            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, "AddPetPoint2", fromPos, toPos, 1.0f, 0f, null);

            Timer.AddDelayFunc(1.0f, () =>
            {
                PetManager.Singleton.AddPetPoint(2);

                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "PetPoint", 2, "Pet", "Like");
                }

                if (callback != null)
                {
                    callback();
                }
            });
        }
        );
    }

    public void SubmitRewards(string type, string name)
    {
        // Stores the analytics type and name for the next PlayFlyRewards call, which clears the
        // flag.
        m_rewardItemType = type;
        m_rewardItemName = name;
        m_submitReward = true;
    }
    // 申请奖励
    /// <summary>
    /// 播放金币缩小到达目标点的动画，这个接口需要APP提供put奖励的类型
    /// </summary>
	public void PlayFlyRewards(GameRewards rewards, Transform trans, Action endCb=null,float goldDelayTime=0.6f)
	{
		// Every reward item flies from the same transform. The array length equals
		// rewards.Items.Count, which the other overload indexes by position.
		Transform[] trans_b = new Transform[rewards.Items.Count];
		for (int i=0;i<trans_b.Length;i++)
		{
			trans_b[i]=trans;
		}
		PlayFlyRewards (rewards, trans_b, endCb, goldDelayTime);
		
	}
	public void PlayFlyRewards(GameRewards rewards, Transform[] trans, Action endCb=null,float goldDelayTime=0.6f)
    {
		// trans needs at least as many entries as rewards.Items. Gold and pet points fly at once
		// and are credited after goldDelayTime. Bag items are added at once and animated together
		// by PlayFlyItems.
		List<PurchasedItem> items = new List<PurchasedItem> ();
		List<Transform> transforms = new List<Transform> ();
		List<int> nums = new List<int> ();
		// The submit flag and names are copied to locals because the delayed credit callbacks run
		// after m_submitReward has been cleared at the end of this call.
		bool submitReward = m_submitReward;
		string rewardItemType = m_rewardItemType;
		string rewardItemName = m_rewardItemName;
        for (int i = 0; i < rewards.Items.Count; i++)
        {
			// Copying the loop variable gives each delayed callback its own item rather than the
			// final index.
			int index = i;

            switch (rewards.Items[i].Type)
            {
                case GameRewardType.Gold:
					Instance.PlayFlyEffect(HudFlyEffect.Gold, trans[i], rewards.Items[i].Value);
					Timer.AddDelayFunc (goldDelayTime, ()=>{
						PaymentManager.GetInstance().AddCoins(rewards.Items[index].Value, true);
						if (submitReward)
						{
							if(GameEnviroment.Instance.EnableGA)
								GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", rewards.Items[index].Value, rewardItemType, rewardItemName);
						}
					});
                    break;

                case GameRewardType.PetPoint:
					Instance.PlayFlyEffect(HudFlyEffect.PetPoint, trans[i], rewards.Items[i].Value);
					Timer.AddDelayFunc (goldDelayTime, ()=>{
						PetManager.Singleton.AddPetPoint(rewards.Items[index].Value);
						if (submitReward)
						{
							if(GameEnviroment.Instance.EnableGA)
								GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "PetPoint", rewards.Items[index].Value, rewardItemType, rewardItemName);
						}
					});
                    break;

                case GameRewardType.Item:
					// Draw-chance items are skipped entirely: they get no flight and no credit
					// here.
					if (rewards.Items[i].ItemId == PurchasedItem.ItemDrawChance)
						break;
					//Flybag任务不需要插在里面
					if (rewards.Items[i].ItemId == PurchasedItem.Item_InfiniteHeart)
					{
						// Infinite heart gets a single sprite flight to the heart icon, using the
						// enum value's name as the sprite. This branch adds nothing to the bag and
						// nothing to the PlayFlyItems list.
						Camera ui_camera = GlobalVars.cameraUI.GetComponent<Camera>();
						Vector2 vec = UIToolkits.GetUIObjectScreenPos(trans[i], ui_camera);
						Vector2 heart_vec = UIToolkits.GetUIObjectScreenPos(Heart.transform, ui_camera);
						string spriteName = PurchasedItem.Item_InfiniteHeart.ToString();

						Instance.PlayFlyEffect(
							spriteName,
							EffectSprite.UISingleSpriteOnUI,
							null,
							vec,
							heart_vec,
							1);
					}
					else
					//添加背包里的物品
	                {
						// Bag items are credited immediately with their time limit, while their
						// animation is batched.
						items.Add(rewards.Items[i].ItemId);
						transforms.Add(trans[i]);
						nums.Add(rewards.Items[i].Value);
						GameUserItemManager.Instance.AddItem(rewards.Items[i].ItemId, rewards.Items[i].Value,rewards.Items[i].TimeLimit);
					}

                    break;
            }
        }
        //一起播放背包获得物品的动画 (大概是这个样子)//
		if (items.Count > 0) 
		{
			// When any bag item was collected, endCb goes to PlayFlyItems instead of the timer.
			// The base PlayFlyItems body is empty.
			PlayFlyItems (items, transforms, nums, endCb);
		} 
		else 
		{
			
			// Without bag items, the callback is scheduled one second later.
			Timer.AddDelayFunc(1.0f, endCb);
		}
		
		m_submitReward = false;
    }


	/// <summary>
	/// 补充背包动画
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="from">From.</param>
	/// <param name="num">Number.</param>
	/// <param name="endCb">End cb.</param>
	public virtual void PlayFlyItem(PurchasedItem item,Transform from,int num,Action endCb)
	{
		// The base version only reactivates the HUD root. Its parameters are not used here.
		mUIObject.gameObject.SetActive(true);
	}

	/// <summary>
	/// 播放对行为的背包动画
	/// </summary>
	public virtual void PlayFlyItems(List<PurchasedItem> items,List<Transform> froms,List<int> nums,Action endCb)
	{
	}

	/// <summary>
	/// 拥有补充
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="from">From.</param>
	/// <param name="num">Number.</param>
	/// <param name="endCb">End cb.</param>
	public virtual void FlyItem(PurchasedItem item,Transform from,int num,Action endCb)
	{
	}

	/// <summary>
	/// 播放金币 CP点的动画提供给上面的接口使用
	/// </summary>
	/// <param name="effect"></param>
	/// <param name="from"> from</param>
	/// <param name="addnum">金币的数量</param>
    public void PlayFlyEffect(HudFlyEffect effect, UISprite from, int addnum)
    {
        // Forwards to the Transform overload with the sprite's transform.
        PlayFlyEffect(effect, from.transform, addnum);
    }

    public void PlayFlyEffect(HudFlyEffect effect, Transform from, int addnum)
    {
        Camera ui_camera = GlobalVars.cameraUI.GetComponent<Camera>();
        Vector2 vec = UIToolkits.GetUIObjectScreenPos(from, ui_camera); //vec是from(里程碑)在Camera_UI摄像机中的坐标
        
        int flyCount = 0;
        UISprite flySprite = null;
        Vector2 toPos = Vector2.zero;
        // Sprite counts scale with the amount. Gold over 100 uses addnum/10 capped at 20, so 150
        // gives 15 and 500 gives 20. Gold up to 100 uses addnum/2, so 40 gives 20 and 1 gives 0.
        // Hearts use addnum. Pet points over 100 use min(addnum/2, 20), which is 20 for any such
        // amount, and addnum/2 otherwise.
        switch (effect)
        {
            case HudFlyEffect.Gold:
                toPos = UIToolkits.GetUIObjectScreenPos(Gold.transform, ui_camera);
                flySprite = Gold;
                if (addnum >100)
                {
                    flyCount = Math.Min(addnum / 10, 20);
                }
                else
                {
                    flyCount = addnum / 2;
                }
                break;

            case HudFlyEffect.Heart:
                toPos = UIToolkits.GetUIObjectScreenPos(Heart.transform, ui_camera);
                flySprite = Heart;
                flyCount = addnum;
                break;

            case HudFlyEffect.PetPoint:
                toPos = UIToolkits.GetUIObjectScreenPos(PetPoint.transform, ui_camera);
                flySprite = PetPoint;
                if (addnum > 100)
                {
                    flyCount = Math.Min(addnum / 2, 20);
                }
                else
                {
                    flyCount = addnum / 2;
                }
                break;
        }
        string spriteName = flySprite.spriteName;
        // The flight reuses the target sprite's own image and passes the target so it can animate
        // on arrival.
        PlayFlyEffect(spriteName, EffectSprite.UIBoardSpriteOnUI, flySprite, vec, toPos, flyCount);
    }

    public void PlayFlyEffect(string spriteName, EffectSprite flyEffectCase, UISprite effectTarget, Vector2 frompos, Vector2 topos, int flyCount)
    {
        var attractorAcc = 400f;
        var gravity = 150f;

        // Starting horizontal speeds fan out across the sprites. A source right of screen centre
        // starts at its x and steps left by 500/flyCount; otherwise it starts at minus its x and
        // steps right. For 5 sprites on the left half the step is 100, giving -x, -x+100, up to
        // -x+400.
        int centerX = BaseApplication.BaseSingleton.Width / 2;
        float fromX = 0;
        float spaceX = 0;
        if (frompos.x > centerX)
        {
            fromX = frompos.x;
            spaceX = -500f;
        }
        else
        {
            fromX = -frompos.x;
            spaceX = 500f;
        }

        // With flyCount 0 this float division gives infinity, but the loop then runs zero times
        // and nothing is spawned.
        float everySpace = spaceX / flyCount;

        for (var i = 0; i < flyCount; i++)
        {
            var attractor = new FlyAttractor();
            attractor.attractor = topos;
            attractor.attractorAcc = attractorAcc;
            attractor.gravity = gravity;
            attractor.startTime = Time.realtimeSinceStartup;
            // Each sprite waits a random 0.2 to 0.4 seconds before the attractor pulls it, which
            // staggers the arrivals.
            attractor.startAttractWaitTime = UnityEngine.Random.Range(0.2f, 0.4f);
            attractor.startSpeed = new Vector2(fromX+everySpace*i, -100);
            
            FlyEffectManager.Singleton.AddFlyEffectWithAttractor(attractor, flyEffectCase, spriteName,
                frompos, delegate()
                {
                    // On arrival, the target's Animation, if it has one, is rewound and replayed,
                    // so the icon pulses once per sprite. A null target, as in the infinite heart
                    // flight, skips this.
                    if (effectTarget == null)
                    {
                        return;
                    }

                    Animation anim = effectTarget.GetComponent<Animation>();
                    if (anim != null)
                    {
                        anim.Rewind();
                        anim.Play();
                    }
                }, 1f);
        }
    }


	/// <summary>
	/// 更新背包或Cp
	/// </summary>
    public void ImmediateUpdateCoinPetPoint()
    {
        // Sets both counters with SetNumberRapid, unlike the SetNumber calls in Update.
        m_coinNumber.SetNumberRapid(LocalUser.Current.Coins);
        m_campaionPointNumber.SetNumberRapid(LocalUser.Current.PetPoint);
    }

    /// <summary>
    /// 调整HUd控件大小
    /// </summary>
    public void SetScale(float scale)
    {
        // Only the main menu is scaled, uniformly on all three axes.
        this.m_mainMenu.transform.localScale = new Vector3(scale,scale,scale);
    }

    protected virtual void RefreshRiddleBtn()
    {

    }

    protected virtual void RefreshVideoADBtn()
    {

    }

    //判断点击加心
    protected virtual void OnAddHeart()
    {
        // Ignored while a popup window is open.
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null)
            return;
        // At full hearts, the purchase popup is not opened. Instead the HeartMax marker under
        // TopLeft/HeartBoard replays its color tween from the start, and this path expects each of
        // those children to exist.
        if(HeartManager.HeartCount==HeartManager.MaxHeartCount)
        {
            Transform m_UIRarely = mUIObject.transform.Find("TopLeft");
            Transform m_boardRarely = m_UIRarely.Find("HeartBoard");
            Transform m_AIMRarely = UIToolkits.FindChild(m_boardRarely, "HeartMax");
            TweenColor m_colorTweener = m_AIMRarely.GetComponent<TweenColor>();
            m_colorTweener.enabled = true;
            m_colorTweener.ResetToBeginning();
            m_colorTweener.PlayForward();
            return;
        }

        UINoMoreHearts.ClickedStageNumber = -1;   // 加心次数代表了购买的按钮是作为游戏中断还是加心提示 对于主页的是－1
        LoginState.Instance.PopNoMoreHeart();
    }
}
