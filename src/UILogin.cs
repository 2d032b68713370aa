/*
 * Runs the login screen. When created, it wires up the child buttons. When shown, it plays a
 * two-stage Spine intro, and the animation's events reveal the play button. A play click copies
 * the debug toggles into GlobalVars and hands control to the static EnterGame. EnterGame opens the
 * comic popup when only one stage is available, and otherwise shows a loading screen that sets up
 * the map. In the editor, or when the environment enables it, debug buttons let a tester rewrite
 * stage progress, add coins or hearts, and wipe local or cloud data. Static helpers grant
 * per-stage egg rewards, guild rewards and timed activities, and flag each one as granted so it is
 * not given twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class UILogin : UIWindow
{
    private UIToggle m_developerMode;
    private UIToggle m_jumpStage;
    private UIToggle m_useFTUE;
    private GameObject m_debugBoard;
    private GameObject m_startBoard;
    /// <summary>
    /// Counts taps on DebugBtn. It only ever increases, so every tap from the third on shows the
    /// debug board.
    /// </summary>
    private int m_clickDebugCount;
    private bool m_hasSyncProgressDialogPopup;
    private ShowSimpleUIEffect m_loginBtnEffect;
    /// <summary>
    /// True until the first OnShow, which loads VIP days once and then clears this flag.
    /// </summary>
    private bool m_bFirstLogin = true;
    /// <summary>
    /// Cleared by OnUpdate once the referenced window becomes inactive.
    /// </summary>
    private UIWindow m_popWindow;
    private UIButton m_socialLoginBtn;
    private UIButton m_playBtn;
    private UIButton m_commonPlayBtn;
    private SkeletonAnimation m_login;
    private Transform m_qqGroup;

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return UIWindow.WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_login = GetChildComponent<SkeletonAnimation>("LoginAnim");
        m_loginBtnEffect = GetChildComponent<ShowSimpleUIEffect>("StartBoard");
        // Both PlayBtn and CommonPlayBtn lead to OnPlayBtnClick, which ignores clicks while
        // loading or while another popup is open.
        AddChildComponentMouseClick("PlayBtn", () => OnPlayBtnClick());
        AddChildComponentMouseClick("CommonPlayBtn", delegate {
            OnPlayBtnClick();
        });
        m_playBtn = GetChildComponent<UIButton>("PlayBtn");
        m_qqGroup = GetChildComponent<Transform>("QQGroup");
        // The QQGroup stays hidden until OnUpdate sees at least 20 finished stages.
        m_qqGroup.gameObject.SetActive(false);
        AddChildComponentMouseClick("StoreBtn", delegate {
            // A HideStore value of 1 shows a localized message box instead of opening the store.
            if (GameEnviroment.Instance.HideStore == 1)
            {
                UIMessageBox.Show(Localization.Get("StoreHided"), true, null, "UIMessageTitle");
            }
            else
            {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStore>());
            }
        });
        // Debug handlers are attached only in the Windows or macOS editor, or on devices when
        // OpenDevModeOnMobile is set.
        if ((Application.platform == RuntimePlatform.WindowsEditor) || (Application.platform == RuntimePlatform.OSXEditor) || GameEnviroment.Instance.OpenDevModeOnMobile)
        {
            this.OpenDebugMode();
        }
        // The debug board starts hidden and is revealed only by the DebugBtn tap counter.
        this.m_debugBoard = mUIObject.transform.FindChild("DebugBoard").gameObject;
        this.m_debugBoard.SetActive(false);
        this.m_startBoard = mUIObject.transform.FindChild("StartBoard").gameObject;
        this.m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
        this.m_commonPlayBtn = GetChildComponent<UIButton>("CommonPlayBtn");
        // All three entry buttons start hidden. Only the login1btn animation event turns the play
        // button on again.
        this.m_playBtn.gameObject.SetActive(false);
        this.m_socialLoginBtn.gameObject.SetActive(false);
        this.m_commonPlayBtn.gameObject.SetActive(false);
        this.m_hasSyncProgressDialogPopup = false;
        UIToolkits.AddChildComponentMouseClick(this.m_socialLoginBtn.gameObject, delegate {
            this.OnSocialBtnClick();
        });
    }

    private void OnSocialBtnClick()
    {
        // With no network reachability, a 1.5-second notice is shown instead of starting social
        // login.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"), 1.5f);
        }
        else
        {
            SocialLoginManager.Instance.Login(null, null, -1);
        }
    }

    private void LoginAnim_Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        // Returns early when the UI object is null, so no child component is touched after the
        // window's object is gone.
        if (mUIObject == null)
        {
            return;
        }
        // When login1end arrives with an int of 1, track 0 is reset to the setup pose and switched
        // to the looping login2 animation. The Update call applies the change immediately.
        if ((e.Data.name == "login1end") && (e.Int == 1))
        {
            m_login.Skeleton.SetSkin("default");
            m_login.Skeleton.SetToSetupPose();
            m_login.state.ClearTrack(0);
            m_login.state.SetAnimation(0, "login2", true);
            m_login.Update();
        }
        else if ((e.Data.name == "login1btn") && (e.Int == 1))
        {
            m_socialLoginBtn.gameObject.SetActive(true);
            m_playBtn.gameObject.SetActive(true);
            m_loginBtnEffect.ShowEffect(null);
            // Tween targets are set 0.35 seconds after the reveal effect starts. The play button's
            // target is assigned only if a Background child is found.
            Timer.AddDelayFunc(0.35f, () => {
                Transform curComponent = UIToolkits.FindComponent<Transform>(this.m_playBtn.transform, "Background");
                if (curComponent != null)
                {
                    this.m_playBtn.tweenTarget = curComponent.gameObject;
                }
                this.m_socialLoginBtn.tweenTarget = UIToolkits.FindComponent<Transform>(this.m_socialLoginBtn.transform, "Background").gameObject;

            });
        }
        // Runs after every Spine event, including events neither branch matches. It ends with the
        // social login button hidden and scaled to zero, even right after the login1btn branch
        // switched it on.
        this.RefreshLoginUI(SocialLoginManager.Instance.CurrentLoginState);
    }

    private void OpenDebugMode()
    {
        // Rewrites progress so that stage N, capped at the total stage count, is the highest
        // available. For input 10: the finished count and FTUE-finished count become 9, indices 0
        // to 8 get 3 stars and a fixed score, and indices 9 and up are zeroed.
        AddChildComponentMouseClick("JumpToBtn", () => {
            int num = GetChildComponent<UIInput>("JumpToInput").value.ToInt();
            if (num > CapsConfig.TotalStageCount)
            {
                num = CapsConfig.TotalStageCount;
            }
            LocalUser.Current.StageFTUEFinished = num - 1;
            LocalUser.Current.StageAvailableCount = num;
            LocalUser.Current.FinishedStageCount = num - 1;
            ActivityManager.Singleton.RefreshLevelState();
            // Challenge mode and the phone-fare activity are switched on only when the new
            // available count exceeds their configured thresholds. Smaller jumps leave both flags
            // as they were.
            if (LocalUser.Current.StageAvailableCount > CapsConfig.Instance.OpenChallengeStageNum)
            {
                ChallengeManager.HasOpenChallenge = 1;
            }
            if (LocalUser.Current.StageAvailableCount > CustomConfig.OpenActivityPhoneFareStage)
            {
                LocalUser.Current.OpenActivityPhoneFare = 1;
            }
            for (int i = 0; i < CapsConfig.TotalStageCount; i++)
            {
                if (i < LocalUser.Current.FinishedStageCount)
                {
                    LocalUser.Current.StageScores[i] = 0x1869f;
                    LocalUser.Current.StageStars[i] = 3;
                }
                else
                {
                    LocalUser.Current.StageScores[i] = 0;
                    LocalUser.Current.StageStars[i] = 0;
                }
            }
            // Star totals, pet unlocks and achievements are recomputed from the rewritten arrays
            // before the values are persisted and uploaded.
            LocalUser.Current.SumStars();
            PetManager.Singleton.UnlockNormalPet();
            ArchivementManager.Instance.RefreshArchivement();
            DB.SetIntArray("StageScores", LocalUser.Current.StageScores);
            DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
            DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
            DB.SetInt("StageFTUEFinished", LocalUser.Current.StageFTUEFinished);
            CloudLoginManager.Instance.UploadUserData(null, null);
        });
        AddChildComponentMouseClick("JumpMissionBtn", () => {
            // Reuses the JumpToInput field, reading its text as a mission ID.
            int missionID = GetChildComponent<UIInput>("JumpToInput").value.ToInt();
            MissionManager.Instance.ChangeMission(missionID);
        });
        // Removes every key in local DB storage.
        AddChildComponentMouseClick("ClearBtn", () => DB.DeleteAll());
        AddChildComponentMouseClick("RecoverHeartBtn", () => HeartManager.AddHeart(5));
        // Adds 100 coins and records the grant. The TD event is skipped when running in either
        // editor.
        AddChildComponentMouseClick("AddCoinBtn", () => {
            PaymentManager.GetInstance().AddCoins(100, true);
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GetFreeCoins:Debug", 100f);
            }
            if (GameEnviroment.Instance.EnableTD && ((Application.platform != RuntimePlatform.WindowsEditor) && (Application.platform != RuntimePlatform.OSXEditor)))
            {
                TDGAVirtualCurrency.OnReward(100.0, "Debug");
            }
        });
        AddChildComponentMouseClick("DebugBtn", () => {
            this.m_clickDebugCount++;
            // Uses >= so the third and every later tap open the board.
            if (this.m_clickDebugCount >= 3)
            {
                this.m_debugBoard.SetActive(true);
            }
        });
        AddChildComponentMouseClick("ClearCloud", () => {
            // Cancel just closes the popup. Confirm shows a wait indicator with a 30-second limit
            // while the cloud user data is cleared, then hides the indicator and closes the popup
            // in the completion callback.
            UIMessageBox.MessageMode = UIMessageBox.ButtonMode.LeftCancel_RightOK;
            UIMessageBox.ShowConfirm("删除远程进度?", true, () => LoginState.Instance.ClosePopUpWindow(true, false), delegate {
                UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWaitWithoutPop(30f, Localization.Get("ServerWait"), null, null);
                CloudStore.Instance.CurrentUser.Clear(() => {
                    UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWaitWithoutPop();
                    LoginState.Instance.ClosePopUpWindow(true, false);
                }, null);
            }, string.Empty, string.Empty, "UIMessageTitle");
        });
        // The toggles are found and reset to off only here. When debug mode is not opened they
        // stay null, and OnPlayBtnClick leaves the matching GlobalVars flags untouched.
        this.m_developerMode = UIToolkits.FindComponent<UIToggle>(mUIObject.transform, "DeveloperCheck");
        this.m_jumpStage = UIToolkits.FindComponent<UIToggle>(mUIObject.transform, "JumpStageCheck");
        this.m_useFTUE = UIToolkits.FindComponent<UIToggle>(mUIObject.transform, "FTUECheck");
        this.m_developerMode.value = false;
        this.m_jumpStage.value = false;
        this.m_useFTUE.value = false;
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        if (HudManager.Instance != null)
        {
            HudManager.Instance.HideAllItem(true);
        }
        // Moves the start board down by half the application height, for example to -640 when
        // Height is 1280.
        this.m_startBoard.transform.LocalPositionY(-(float) BaseApplication.BaseSingleton.Height / 2f);
        // InitFinished becomes true only once the show effect has finished playing.
        GlobalVars.InitFinished = true;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Drops the popup reference once that window is inactive, so a stale window is not kept.
        if ((this.m_popWindow != null) && (this.m_popWindow.uiWindowState == WindowState.InActive))
        {
            this.m_popWindow = null;
        }
        // Checked every frame until it succeeds. Once 20 stages are finished the group is shown,
        // and nothing in this class hides it again.
        if ((!this.m_qqGroup.gameObject.activeSelf && (LocalUser.Current != null)) && (LocalUser.Current.FinishedStageCount >= 20))
        {
            this.m_qqGroup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The state argument is not read. The social manager refreshes the button's appearance, after
    /// which the button is hidden and given zero scale.
    /// </summary>
    public void RefreshLoginUI(SocialLoginState state = SocialLoginState.UnLogin)
    {
        GGManager.Log("UILogin RefreshLoginUI");
        SocialLoginManager.Instance.RefreshLoginBtn(m_socialLoginBtn.gameObject);
        m_socialLoginBtn.gameObject.SetActive(false);
        m_socialLoginBtn.transform.localScale = Vector3.zero;
    }

    public override void OnPreShow()
    {
        base.OnPreShow();
    }

    /// <summary>
    /// Restarts the non-looping login1 intro from the setup pose. Its events reach LoginAnim_Event,
    /// which later switches to login2.
    /// </summary>
    public void PlayLoginAnim()
    {
        m_login.Skeleton.SetSkin("default");
        m_login.Skeleton.SetToSetupPose();
        m_login.state.ClearTrack(0);
        m_login.state.SetAnimation(0, "login1", false);
        m_login.Update();
    }

    /// <summary>
    /// Set on the first low-memory warning, so the warning appears at most once per window
    /// instance.
    /// </summary>
    bool checkMem;
    public override void OnShow()
    {
        base.OnShow();
        // Unity reports systemMemorySize in megabytes, so devices under 600 MB get the warning.
        if (!checkMem && (SystemInfo.systemMemorySize < 600))
        {
            checkMem = true;
            UIMessageBox.Show(Localization.Get("MemFailed"), true, null, "UIMessageTitle");
        }
        GlobalVars.InvokeStarterStep(StarterStep.ShowLogin);
        if (GameEnviroment.Instance.EnableTD)
        {
            TDGAMission.OnBegin("StartTest:ShowLogin");
            TDGAMission.OnCompleted("StartTest:ShowLogin");
        }
        // On the first show only, VIP days are loaded and the popup reference is cleared.
        if (this.m_bFirstLogin)
        {
            LocalUser.Current.GetVipDays();
            this.m_bFirstLogin = false;
            this.m_popWindow = null;
        }
        // Outside one specific channel, when ABTest is 1 and the starter step is still ShowLogin,
        // the intro is skipped and play starts at once.
        if ((GameEnviroment.Instance.ChannelName != "yxhuawei") && (GlobalVars.ABTest == 1) && (GlobalVars.m_curStarterStep == StarterStep.ShowLogin))
        {
            this.OnPlayBtnClick();
        }
        else
        {
            // Removing the handler before adding it keeps exactly one subscription across repeated
            // shows, so each Spine event is handled once.
            m_login.state.Event -= LoginAnim_Event;
            m_login.state.Event += LoginAnim_Event;
            PlayLoginAnim();
        }
    }

    private void OnPlayBtnClick()
    {
        // Clicks during loading, or while LoginState already holds a popup, do nothing.
        if (!GlobalVars.IsLoading)
        {
            if (LoginState.Instance.GetPopUpWindow() != null)
            {
                return;
            }
            AudioController.Play("Button");
            // Debug toggle values reach GlobalVars only when OpenDebugMode has looked them up.
            if (this.m_developerMode != null)
            {
                GlobalVars.DeveloperMode = this.m_developerMode.value;
                // The map is redrawn only when a map controller exists and it is not on an area's
                // first stage.
                if ((MapController.Instance != null) && !MapController.Instance.IsAreaFirstStage())
                {
                    MapController.Instance.RefreshMapStages();
                    MapController.Instance.RefreshMyHead();
                }
            }
            if (this.m_jumpStage != null)
            {
                GlobalVars.AutoJumpStage = this.m_jumpStage.value;
            }
            // A read notice with Frequency 1 becomes unread again unless the date stored under
            // ServerNotice_ plus its name equals today's short date. This makes daily notices show
            // again each day.
            for (int i = 0; i < CloudStore.Instance.LocalNotice.Count; i++)
            {
                NoticeItem item = CloudStore.Instance.LocalNotice[i];
                if (item.IsRead && (item.Frequency == 1))
                {
                    string str = DB.GetString("ServerNotice_" + item.Name);
                    if (!DateTime.Today.ToShortDateString().Equals(str))
                    {
                        item.IsRead = false;
                    }
                }
            }
            if (this.m_useFTUE != null)
            {
                GlobalVars.UseFTUE = this.m_useFTUE.value;
            }
            if (GlobalVars.DeveloperMode)
            {
                ChallengeManager.HasOpenChallenge = 1;
            }
            if (GameEnviroment.Instance.EnableTD)
            {
                TDGAMission.OnBegin("StartTest:ClickPB");
                TDGAMission.OnCompleted("StartTest:ClickPB");
            }
            // Guild rewards are granted before entering. The callback hides and destroys this
            // window from inside the loading step.
            CheckGuildReward();
            EnterGame(() => {
                this.HideWindow(true);
                UIWindowManager.Singleton.DestroyWindow(this, false);
            });
        }
    }

    /// <summary>
    /// Static, so it can run without a login instance. With exactly one available stage it opens
    /// the comic popup, destroys a visible login window and never calls OnEnter. Otherwise it
    /// continues through the loading screen.
    /// </summary>
    public static void EnterGame(Action OnEnter = null)
    {
        if (LocalUser.Current.StageAvailableCount == 1)
        {
            GlobalVars.InvokeStarterStep(StarterStep.ClickPlayBtn);
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIComic>());
            if (UIWindowManager.Singleton.IsVisible<UILogin>())
            {
                UIWindowManager.Singleton.DestroyWindow(UIWindowManager.Singleton.GetUIWindow<UILogin>());
            }
        }
        else
        {
            // Timed activities are checked only once FinishedStageCount reaches
            // OpenActivityStageNum.
            if (LocalUser.Current.FinishedStageCount >= CapsConfig.Instance.OpenActivityStageNum)
            {
                CheckActivityStart();
            }
            // Inside the loading callback the order is: egg rewards, analytics, map initialization
            // in two steps, then OnEnter, so the caller's window is destroyed only after the map
            // is set up. FTUE starts after the loading screen hides, and only when UseFTUE is on.
            UILoading.ShowLoading(delegate {
                CheckStageEgg();
                if (GameEnviroment.Instance.EnableUMeng)
                {
                    if (LocalUser.Current.FinishedStageCount >= CustomConfig.OpenTreeStage)
                    {
                        Umeng.Analytics.Event("OpenTreeUserLogin");
                    }
                }
                Match3Application.Singleton.EnterLoading();
                GlobalVars.CurAppFlow = TAppFlow.Map;
                Initor.CheckMapInit();
                GlobalVars.EnterToMapStep1();
                GlobalVars.EnterToMapStep2();
                if (OnEnter != null)
                {
                    OnEnter();
                }
                UILoading.HideLoading(delegate {
                    if (GlobalVars.UseFTUE)
                    {
                        MapController.Instance.StartMapFtue();
                    }
                });
            }, 0f, null);
        }
        // Runs on both paths. A stored maximum heart count of 6 is rewritten to 30 in memory and
        // in storage, any other stored value is used unchanged, and then the heart count is read.
        if (DB.HasKey("MaxHeartCount"))
        {
            HeartManager._MaxHeartCount = DB.GetInt("MaxHeartCount");
            if (HeartManager._MaxHeartCount == 6)
            {
                HeartManager._MaxHeartCount = 30;
                DB.SetInt("MaxHeartCount", 30);
            }
        }
        HeartManager.ReadHeart();
    }

    /// <summary>
    /// StageEggState holds two flags per stage: index 2i for the first-clear egg and 2i+1 for the
    /// three-star egg, so stage index 2 uses flags 4 and 5. Stages are visited up to the smaller of
    /// the finished count and the first-clear config length. Each unset flag becomes 1 even in
    /// offline mode, where no eggs are added, so that reward is not granted later.
    /// </summary>
    public static void CheckStageEgg()
    {
        if ((LocalUser.Current.StageEggState != null) && (CustomConfig.FirstPassStageGetEggNum != null))
        {
            int finishedStageCount = LocalUser.Current.FinishedStageCount;
            for (int i = 0; i < finishedStageCount; i++)
            {
                if (i >= CustomConfig.FirstPassStageGetEggNum.Length)
                {
                    break;
                }
                if (LocalUser.Current.StageEggState[i * 2] == 0)
                {
                    LocalUser.Current.StageEggState[i * 2] = 1;
                    if ((CustomConfig.FirstPassStageGetEggNum[i] > 0) && !GameEnviroment.Instance.OffLineMode)
                    {
                        GameUserItemManager.Instance.AddItem(PurchasedItem.Item_Egg, CustomConfig.FirstPassStageGetEggNum[i], 0);
                    }
                }
                if ((LocalUser.Current.StageEggState[(i * 2) + 1] == 0) && (LocalUser.Current.StageStars[i] == 3))
                {
                    LocalUser.Current.StageEggState[(i * 2) + 1] = 1;
                    if ((CustomConfig.First3StarStageGetEggNum[i] > 0) && !GameEnviroment.Instance.OffLineMode)
                    {
                        GameUserItemManager.Instance.AddItem(PurchasedItem.Item_Egg, CustomConfig.First3StarStageGetEggNum[i], 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reward slot i unlocks at 4*(i+1) finished stages: slot 0 at 4, slot 2 at 12. Each unlocked
    /// pending slot is flagged and its gold, pet points and items are granted. Types outside the
    /// switch are skipped, and the state array is saved only if some slot changed.
    /// </summary>
    public void CheckGuildReward()
    {
        bool flag = false;
        for (int i = 0; i < CustomConfig.GuildReward.Length; i++)
        {
            if ((LocalUser.Current.GuildRewardState[i] == 0) && (LocalUser.Current.FinishedStageCount >= (4 * (i + 1))))
            {
                flag = true;
                LocalUser.Current.GuildRewardState[i] = 1;
                GameRewards rewards = CustomConfig.GuildReward[i];
                for (int j = 0; j < CustomConfig.GuildReward[i].Items.Count; j++)
                {
                    switch (CustomConfig.GuildReward[i].Items[j].Type)
                    {
                        case GameRewardType.Gold:
                            PaymentManager.GetInstance().AddCoins(rewards.Items[j].Value, true);
                            break;

                        case GameRewardType.PetPoint:
                            PetManager.Singleton.AddPetPoint(rewards.Items[j].Value);
                            break;

                        case GameRewardType.Item:
                            GameUserItemManager.Instance.AddItem(rewards.Items[j].ItemId, rewards.Items[j].Value, rewards.Items[j].TimeLimit);
                            break;
                    }
                }
            }
        }
        if (flag)
        {
            DB.SetIntArray("GuildRewardState", LocalUser.Current.GuildRewardState);
        }
    }

    /// <summary>
    /// Unlimited-heart activities that can start now are queued to show the activity-start window
    /// on the map. All other activities, and unlimited-heart ones that cannot start, are
    /// initialized directly.
    /// </summary>
    public static void CheckActivityStart()
    {
        List<ActivityManager.Activity> activitiesData = ActivityManager.Singleton.GetActivitiesData();
        for (int i = 0; i < activitiesData.Count; i++)
        {
            ActivityManager.Activity activity = activitiesData[i];
            if (activity.type == ActivityManager.ActivityType.NOLIMIT_HEART)
            {
                if (ActivityManager.Singleton.IsTimeActivityCanStart(activity))
                {
                    GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UIActivityStart>());
                }
                else
                {
                    ActivityManager.Singleton.InitTimeActivity(activity);
                }
            }
            else
            {
                ActivityManager.Singleton.InitTimeActivity(activity);
            }
        }
    }
}
