using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Linq;
using System.Threading;
using BestHTTP;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Timer = UtilityScipts.Timer;

public class Match3Application : BaseApplication
{
    private GameObject m_gameArea;
    public GameObject m_loadingHead;
    public UISprite m_loadingBar;
    public GameObject m_firstTimeLabel;
    public GameObject ClipRoot;

    public bool SkipNextAdPop = false;

    protected bool m_bLoadingFinished;
    private int loadLocalDataStep;
    protected static int loadingTick;

    public Match3Application()
    {
        if (Singleton == null)
        {
            Singleton = this;
        }
        else
        {
            throw new Exception();
        }

        CalcWH();
    }

    public static Match3Application Singleton { get; private set; }

    public static float LoadingProgress { get; set; }

    public bool LoadingFinished
    {
        get { return m_bLoadingFinished; }
        private set { }
    }

    protected override State DoCreateState(int statEnum)
    {
        switch ((StateEnum) statEnum)
        {
            case StateEnum.Login:
                return new LoginStateDefaultImpl();
            case StateEnum.Game:
                return new GameStateDefaultImpl();
            default:
                return null;
        }
    }

    protected virtual void ExceptionProcessor(Exception e)
    {
        Debug.LogError("[Application Update] " + e.Message + " " + e.StackTrace);
    }

    public override void Init()
    {
        base.Init();
        
        var loadingPanel = GameObject.Find("LoadingPanel");
        var scale = BaseSingleton.Height / 1136.0f;
        loadingPanel.transform.localScale = new Vector3(scale, scale, 1);
        
        Application.runInBackground = true;

        new UIWindowManager();
        new TextTable();
        new UIDrawer();

        m_loadingHead = GameObject.Find("LoadingHead");
        m_loadingBar = GameObject.Find("LoadingBar").GetComponent<UISprite>();
        
        GameEnviroment.Instance.ChannelName = GameEnviroment.Instance.GetChannelName();

        Debug.Log("ChannelName = " + GameEnviroment.Instance.ChannelName);
        Debug.Log("Sys Mem = " + SystemInfo.systemMemorySize);

        m_startAppTime = Time.realtimeSinceStartup;

        DB.InitEncryptionField("Coins", "StageAvailableCount", "FinishedStageCount", "PetPoint", "CurMission",
            "CurMissionProgress");

        StartCoroutine(LoadingRes("a", "b"));

         ClipRoot = Instantiate(Resources.Load("StartObjects/NGUIClip")) as GameObject;
         var rootGameArea = GameObject.Find("NGUIRootGameArea").GetComponent<UIRoot>();
         var rootClip = ClipRoot.GetComponent<UIRoot>();
         rootClip.manualHeight = rootGameArea.manualHeight;
         rootClip.maximumHeight = rootGameArea.maximumHeight;
         rootClip.minimumHeight = rootGameArea.minimumHeight;

        StartCoroutine(budan());

    }

    public virtual void OnInit()
    {
    }

    public virtual void EnterLoading()
    {
        var uiAnchor = GameObject.Find("NGUIRootUI/CenterAnchor");

        var prefabMask = Resources.Load("StartObjects/ColorMaskSprite") as GameObject;
        var colorMaskSprite = (Instantiate(prefabMask) as GameObject);
        colorMaskSprite.transform.parent = uiAnchor.transform;
        colorMaskSprite.transform.localPosition = new Vector3(0, 0, 0);
        colorMaskSprite.transform.localScale = new Vector3(1, 1, 1);
        colorMaskSprite.name = "ColorMaskSprite";

        CameraEffectManager.Singleton.SetColorMask(colorMaskSprite.GetComponent<UISprite>());

        var prefabHud = Resources.Load("UIPerfab/UIHud") as GameObject;
        var uiHud = (Instantiate(prefabHud) as GameObject);
        uiHud.transform.parent = uiAnchor.transform;
        uiHud.transform.localPosition = new Vector3(0, 0, 0);
        uiHud.transform.localScale = new Vector3(1, 1, 1);
        uiHud.name = "UIHud";
    }

    protected override void DoFixedUpdate()
    {
        base.DoFixedUpdate();

        if (!m_bLoadingFinished)
        {
            return;
        }

        GameUserItemManager.Instance.Update();
        if (CloudStore.Instance != null)
        {
            CloudStore.Instance.Update();
        }
        if (ArchivementManager.Instance != null)
        {
            ArchivementManager.Instance.Update();
        }

        InGameNoticeManager.Instance.Update();
        if (RankManager.Singleton != null)
        {
            RankManager.Singleton.Update();
        }
        WindowHelper.Update();

        if (SocialLoginManager.Instance != null)
        {
            SocialLoginManager.Instance.Update();
        }

        if (HudManager.Instance != null)
            HudManager.Instance.Update();
    }

    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
        if (!GlobalVars.InitFinished) return;
        if (HeartManager.HeartCount == 0)
        {
            LocalUser.Current.ChangePayScore(PayScores.NoHeartQuit, 0);
            if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 ||
                GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
            {
                LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart++;
            }
            else
            {
                if (LocalUser.Current.Coins >
                    GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price)
                {
                    LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart++;
                }
            }
        }

        if (GlobalVars.UsePush == 1)
        {
            if (NotificationManager.Singleton != null)
            {
                NotificationManager.Singleton.PushNotification();
            }
        }

        if (LocalUser.Current != null && LocalUser.Current.GameStatistics != null)
        {
            LocalUser.Current.GameStatistics.Save();
        }

        if (GlobalVars.Ads is LandeTroAdapter)
        {
            TelviDor.Instance.onDestory();
        }
    }

    public override void OnApplicationPause(bool bPause)
    {
        base.OnApplicationPause(bPause);
        if (!GlobalVars.InitFinished) return;

        Debug.Log("App Paused = " + bPause);

        if (bPause)
        {
            if (GlobalVars.Ads is LandeTroAdapter)
            {
                TelviDor.Instance.onPause();
            }

            LocalUser.Current.GameStatistics.Save();
            AudioController.PauseAll(1);

            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.OnPause();
            }
        }
        else
        {
            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.OnResume();
            }
            AudioController.UnpauseAll(1);
            if (GlobalVars.Ads is LandeTroAdapter)
            {
                TelviDor.Instance.onResume();
            }
        }
    }

    public void SubmitUseItemData(string itemName)
    {
        if (itemName == "None")
        {
            Debug.LogError("Item None");
            return;
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            var stage = string.Format("{0}Stage", GlobalVars.CurStageNum);
            var usedItem = DB.GetInt("UsedItemCount",0);
            if (usedItem==0)
            {
                GA_Wrapper.AddDesignEvent("FirstUseItem:" + stage, GetPlayTime());
            }
            DB.SetInt("UsedItemCount", usedItem+1);
            
        }
    }

    public virtual void LoadLocalData()
    {
        GGManager.Log("初始化游戏数据");
        
        int localTotalStageCount;
        try
        {
            new ServerFlag();
        }
        catch (Exception e)
        {
            Debug.LogError("1:" + e.ToString());
        }
        if (LocalUser.Current==null)
        {
            Debug.LogError("2:LocalUser.Current is null");
        }
        if (DB.HasKey("kiitoken") && CloudInitializing.Instance != null && DB.GetString("kiitoken").Length < 60 &&
            CloudInitializing.Instance.ServerType == CloudServerType.LandeTro)
        {
            DB.SetString("savedtoken", DB.GetString("kiitoken"));
            DB.DeleteKey("kiitoken");
            CloudInitializing.Instance.Token = null;
        }

        loadLocalDataStep = 1;
        if (!DB.HasKey("HasBuyStartPack"))
        {
            DB.SetInt("HasBuyStartPack", 0);
        }

        if (!DB.HasKey("HasBuySalePackage"))
        {
            DB.SetInt("HasBuySalePackage", 0);
        }

        if (!DB.HasKey("LastShowSalePackageDay"))
        {
            DB.SetInt("LastShowSalePackageDay", 0);
        }

        if (!DB.HasKey("LastConfigDownloadDay"))
        {
            DB.SetInt("LastConfigDownloadDay", 0);
        }

        if (!DB.HasKey("UsePush"))
        {
            DB.SetInt("UsePush", 1);
        }

        if (!DB.HasKey("HasGiveFacebookGold"))
        {
            DB.SetInt("HasGiveFacebookGold", 0);
        }

        if (!DB.HasKey("StageAvailableCount"))
        {
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
        }

        if (!DB.HasKey("HasPay5MoreStepWithMoney"))
        {
            DB.SetInt("HasPay5MoreStepWithMoney", 0);
        }

        if (!DB.HasKey("ChallengeDay"))
        {
            DB.SetInt("ChallengeDay", 0);
        }

        if (!DB.HasKey("Reputation"))
        {
            DB.SetInt("Reputation", 0);
        }

        if (!DB.HasKey("PetPoint"))
        {
            DB.SetInt("PetPoint", 0);
        }

        if (!DB.HasKey("Sentiment"))
        {
            DB.SetInt("Sentiment", 0);
        }

        if (!DB.HasKey("DisplayName"))
        {
            DB.SetString("DisplayName", "User");
        }

        if (!DB.HasKey("LocalHead"))
        {
            DB.SetInt("LocalHead", 1);
        }

        if (!DB.HasKey("ChallengeTakePetCount"))
        {
            DB.SetInt("ChallengeTakePetCount", 1);
        }

        if (!DB.HasKey("NeedSaveUserInfo"))
        {
            DB.SetInt("NeedSaveUserInfo", 0);
        }

        if (!DB.HasKey("GameStatistics"))
        {
            DB.SetString("GameStatistics", string.Empty);
        }

        if (!DB.HasKey("SentimentChance"))
        {
            DB.SetInt("SentimentChance", 3);
        }

        if (!DB.HasKey("RollbackVersion"))
        {
            DB.SetInt("RollbackVersion", CustomConfig.clientVersionNumber);
        }

        if (!DB.HasKey("GuideRewardLevel"))
        {
            DB.SetInt("GuideRewardLevel", 0);
        }

        localTotalStageCount = DB.GetInt("LocalTotalStageCount", 110);

        loadLocalDataStep = 2;
        LocalUser.Current.StageAvailableCount = DB.GetInt("StageAvailableCount");
        LocalUser.Current.FinishedStageCount = DB.GetInt("FinishedStageCount");
        GlobalVars.TotalFailedCount = DB.GetInt("TotalFailedCount");

        loadLocalDataStep = 3;
        if (LocalUser.Current.StageAvailableCount == 0)
        {
            LocalUser.Current.StageAvailableCount = 1;
        }
        if (LocalUser.Current.StageAvailableCount > CapsConfig.TotalStageCount)
        {
            LocalUser.Current.StageAvailableCount = CapsConfig.TotalStageCount;
        }
        loadLocalDataStep = 4;
        GlobalVars.LocalTotalStageCount = localTotalStageCount;

        if (LocalUser.Current.FinishedStageCount == localTotalStageCount)
        {
            if (CapsConfig.TotalStageCount > localTotalStageCount)
            {
                GlobalVars.VersionUp = true;
            }
        }

        LocalUser.Current.CurStageNum = LocalUser.Current.StageAvailableCount;
        PaymentManager.PurchaseInTotal = DB.GetFloat("PurchaseInTotal");
        LocalUser.Current.StageStars = DB.GetIntArray("StageStars", 0, CapsConfig.TotalStageCount);
        LocalUser.Current.RiddleStars = DB.GetIntArray("RiddleStars", 0, RiddleManager.MAX_LEVEL * 3);
        LocalUser.Current.RiddleScores = DB.GetIntArray("RiddleScores", 0, RiddleManager.MAX_LEVEL * 3);
        loadLocalDataStep = 5;
        LocalUser.Current.SumStars();
        LocalUser.Current.StageScores = DB.GetIntArray("StageScores", 0, CapsConfig.TotalStageCount);
        LocalUser.Current.HasBuyGiftBags = DB.GetIntArray("HasBuyGiftBags", 0, 100);

        LocalUser.Current.StageEggState = DB.GetIntArray("StageEggState", 0, CapsConfig.TotalStageCount * 2 + 2);
        LocalUser.Current.GuildRewardState = DB.GetIntArray("GuildRewardState", 0, 10);
        int mapGuildRewardStateCount = CapsConfig.TotalStageCount/ 20;
        if (mapGuildRewardStateCount % 3 != 0)
        {
            mapGuildRewardStateCount = (mapGuildRewardStateCount) / 3*3+3;
        }
        LocalUser.Current.MapGuildRewardState = DB.GetIntArray("MapGuildRewardState", 0, mapGuildRewardStateCount);

        loadLocalDataStep = 6;
        LocalUser.Current.NeedMoveHeadToNextStage = DB.GetInt("NeedMoveHeadToNextStage");
        LocalUser.Current.CurMissionProgress = DB.GetInt("CurMissionProgress");
        LocalUser.Current.StageFTUEFinished = DB.GetInt("StageFTUEFinished");
        LocalUser.Current.Reputation = DB.GetInt("Reputation");
        LocalUser.Current.Sentiment = DB.GetInt("Sentiment");
        LocalUser.Current.PetPoint = DB.GetInt("PetPoint");
        LocalUser.Current.DisplayName = DB.GetString("DisplayName");
        LocalUser.Current.LocalHead = DB.GetString("LocalHead", "1");
        LocalUser.Current.LastWatchChallengeVideoTick = DB.GetLong("LastWatchChallengeVideoTickL",0);
        LocalUser.Current.LastWatchGiftTick = DB.GetLong("LastWatchGiftTickL",0);
        LocalUser.Current.LastWatchFreeCoinsVideoTick = DB.GetLong("LastWatchFreeCoinsVideoTickL",0);
        LocalUser.Current.LastWatchHeartVideoTick = DB.GetLong("LastWatchHeartVideoTickL",0);

        try
        {
            if (!LocalUser.Current.LocalHead.Contains("http"))
            {
                LocalUser.Current.LocalHead = Math.Min(6, LocalUser.Current.LocalHead.ToInt()) + "";
            }
        }
        catch (Exception e)
        {
            Debug.LogError("3:" + e.ToString());
        }

        loadLocalDataStep = 7;
        LocalUser.Current.ChallengeTakePetCount = DB.GetInt("ChallengeTakePetCount");
        LocalUser.Current.SentimentChance = DB.GetInt("SentimentChance");

        LocalUser.Current.Coins = DB.GetInt("Coins");
        LocalUser.Current.FreeItems = DB.GetString("FreeItems");
        LocalUser.Current.VipStartDay = DB.GetInt("VipStartDay");
        LocalUser.Current.VipRewardedDay = DB.GetInt("VipRewardedDay");
        LocalUser.Current.VipGetRewardDay = DB.GetInt("VipGetRewardDay");
        LocalUser.Current.DailyGetRewardDay = DB.GetInt("DailyGetRewardDay");
        LocalUser.Current.DailyRewardedDay = DB.GetInt("DailyRewardedDay");
        
        loadLocalDataStep = 8;
        LocalUser.Current.HardScore = DB.GetFloat("HardScore", 15f);
        if (GameEnviroment.Instance.ABTestIncreaseIAP)
        {
            LocalUser.Current.IAPTest_UseCoinsIn1_15 = DB.GetInt("IAPTest_UseCoinsIn1_15", 0);
            LocalUser.Current.IAPTest_UseCoinsIn16_30 = DB.GetInt("IAPTest_UseCoinsIn16_30", 0);
            LocalUser.Current.IAPTest_UseCoinsIn31_40 = DB.GetInt("IAPTest_UseCoinsIn31_40", 0);
            LocalUser.Current.IAPTest_FailedCount1_15 = DB.GetInt("IAPTest_FailedCount1_15", 0);
            LocalUser.Current.IAPTest_FailedCount16_30 = DB.GetInt("IAPTest_FailedCount16_30", 0);
            LocalUser.Current.IAPTest_StepChange = DB.GetInt("IAPTest_StepChange", 0);
            LocalUser.Current.IAPTest_HideAd = DB.GetInt("IAPTest_HideAd", 0) == 1;
        }

        LocalUser.Current.TotalStep = DB.GetInt("TotalStep", 0);
        LocalUser.Current.HardScoresCountArray = DB.GetIntArray("HardScoresCountArray", 0, 25);

        LocalUser.Current.PayScore = DB.GetFloat("PayScore", 15f);
        LocalUser.Current.PayScoresCountArray = DB.GetIntArray("PayScoresCountArray", 0, 25);
        LocalUser.Current.HasPassedChallenge = DB.GetIntArray("HasPassedChallenge", 0, 5);

        loadLocalDataStep = 9;
        if (!GameEnviroment.Instance.UseChallenge)
        {
            ChallengeManager.HasOpenChallenge = 0;
        }
        else
        {
            ChallengeManager.HasOpenChallenge = DB.GetInt("HasOpenChallenge");
            if (ChallengeManager.HasOpenChallenge == 0 &&
                LocalUser.Current.StageAvailableCount >= CapsConfig.Instance.OpenChallengeStageNum)
            {
                ChallengeManager.HasOpenChallenge = 1;
                DB.SetInt("HasOpenChallenge", 1);
            }
        }
        loadLocalDataStep = 10;
        GameEnviroment.Instance.UseShaderEffects = DB.GetInt("MoreEffect") > 0;

        ChallengeManager.CanGetChallengeRewardLevelToday = DB.GetIntArray("CanGetChallengeRewardLevelToday", 0, 5);

        GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
        loadLocalDataStep = 11;

        if (!DB.HasKey("FinishedStageCount"))
        {
            LocalUser.Current.FinishedStageCount =
                Array.FindLastIndex(LocalUser.Current.StageScores, score => score > 0) + 1;
            DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
            GlobalVars.NeedSaveUserInfo++;
            DB.SetInt("NeedSaveUserInfo", GlobalVars.NeedSaveUserInfo);
        }
        loadLocalDataStep = 12;
        GlobalVars.NeedPlayArearTip = DB.GetInt("NeedPlayArearTip");
        GlobalVars.UsePush = DB.GetInt("UsePush");
        GlobalVars.NeedSaveUserInfo = DB.GetInt("NeedSaveUserInfo");
        GlobalVars.HasComment = DB.GetInt("HasComment", 1);
        GlobalVars.ABTest = DB.GetInt("ABTest");
        LocalUser.Current.LastLoginDay = DB.GetInt("LastLoginDay", 0);
        LocalUser.Current.LastLoginToServerDay = DB.GetInt("LastLoginToServerDay", 0);
        LocalUser.Current.LastOpenChallengeUIDay = DB.GetInt("LastOpenChallengeUIDay", -1);
        LocalUser.Current.LastClickChallengeStartDay = DB.GetInt("LastClickChallengeStartDay", -1);
        GlobalVars.JoinChallengeDays = DB.GetInt("JoinChallengeDays");
        GlobalVars.JoinChallengeTimes = DB.GetInt("JoinChallengeTimes");

        DB.SetInt("LocalTotalStageCount", CapsConfig.TotalStageCount);
        GlobalVars.RefreshADInterval();
    }

    public virtual void OnLoadingSteps(int step)
    {
    }

    private IEnumerator LoadingRes(string id, string url)
    {
        SetLoadingProgress(0);
        yield return 0;

        string statistics = DB.GetString("GameStatistics");
        BaseApplication.BaseSingleton.RunAsync(() =>
        {
            LocalUser.Current.InitStatisticsData(statistics);
        }, () =>
        {
            //完成后
        });
        HTTPUpdateDelegator.CheckInstance();
        HTTPManager.KeepAliveDefaultValue = true;//设置HttpKeepAlive属性为true
        SetLoadingProgress(1);
        yield return 0;
        InitAnalytics();
        SetLoadingProgress(5);
        yield return 0;

        if (SystemInfo.systemMemorySize < 600)
        {
            GlobalVars.LowMemMode = true;
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Mem Not Enough");
            }
        }

        Debug.Log("SystemInfo.systemMemorySize = " + SystemInfo.systemMemorySize);

        if (SystemInfo.systemMemorySize < 600)
        {
            GameEnviroment.Instance.EffectLevel = 0;
            Debug.Log("GameEnviroment.Instance.EffectLevel = 0");
        }
        else
        {
            GameEnviroment.Instance.EffectLevel = 1;
            Debug.Log("GameEnviroment.Instance.EffectLevel = 1");
        }

        if (!GameEnviroment.Instance.FastEnter)
        {
            Initor.InitPayment();
            PaymentManager.GetInstance().Init();
        }

        SetLoadingProgress(7);
        yield return 0;

        SetLoadingProgress(15);
        yield return 0;

        if (!GameEnviroment.Instance.FastEnter)
        {
            new CloudStore();
            new CloudLoginManager();
            new CloudSyncManager();
            SetLoadingProgress(20);
            yield return 0;
        }

        Debug.Log("Cur client version = " + CustomConfig.clientVersionNumber +
                      " Last client version = " + DB.GetInt("LastClientVersion"));
        if (CustomConfig.clientVersionNumber != DB.GetInt("ClientVersion"))
        {
            GlobalVars.LastClientVersionNumber = DB.GetInt("ClientVersion");
            if (GlobalVars.LastClientVersionNumber == 0)
            {
                GlobalVars.LastClientVersionNumber = CustomConfig.clientVersionNumber;
            }

            DB.SetInt("LastClientVersion", GlobalVars.LastClientVersionNumber);

            DB.SetInt("RollbackVersion", DB.GetInt("ClientVersion"));
            DB.SetInt("ClientVersion", CustomConfig.clientVersionNumber);

            DB.DeleteKey("DownloadedConfigVersion");
            DB.DeleteKey("DownloadedConfigContent");
            DB.DeleteKey("DownloadedNetResource");
        }
        else
        {
            GlobalVars.LastClientVersionNumber = DB.GetInt("LastClientVersion");
        }

        if (!GameEnviroment.Instance.FastEnter)
        {
            CloudLoginManager.Instance.LoadDownloadConfig();
        }

        new CapsConfig();
        CapsConfig.Instance.LoadGiftBag(null);
        CapsConfig.Instance.LoadItems();
        SetLoadingProgress(26);
        yield return 0;
        try
        {
            LoadLocalData();
        }
        catch (Exception e)
        {
            GA_Wrapper.AddDesignEvent("Init crash at LoadLocalData "+ loadLocalDataStep);
            Debug.LogError(e.ToString());
        }

        OnLoadingSteps(1);

        //新手在线推送检测
        NotificationManager.NotificationType notificationFrom = NotificationManager.Singleton.GetPushType();
        if (notificationFrom!=NotificationManager.NotificationType.None)
        {
            Debug.Log("notice success!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            if (GameEnviroment.Instance.EnableGA)
            {
                var curPlayDays = (GlobalVars.ServerTime.DayOfYear - LocalUser.Current.LastLoginDay + 365) % 365;
                var name = string.Format("PushBackClick:Day{0:D3}_"+(int)notificationFrom,
                    curPlayDays);
                GA_Wrapper.AddDesignEvent(name);
                name = string.Format("PushBackClick:Day{0:D3}",
                    curPlayDays);
                GA_Wrapper.AddDesignEvent(name);
            }
            NotificationManager.Singleton.RemovePushBackFlag();
        }

        CheckFirstRun();

        m_playTime = DB.GetFloat("PlayTime");

        if (!GameEnviroment.Instance.FastEnter)
        {
            RefreshLoginCount();

            SocialLoginManager.Init();
            CloudSyncManager.Instance.InitCustomerSyncMethod();
        }

        SetLoadingProgress(30);
        yield return 0;
        if (!GameEnviroment.Instance.FastEnter)
        {
            TryToLogin();
            SetLoadingProgress(40);
            yield return 0;
        }

        OnLoadingSteps(2);
        GlobalVars.cameraGame = GameObject.Find("NGUIRootGameArea/Camera");
        GlobalVars.cameraUI = GameObject.Find("NGUIRootUI/CameraUI");
        GlobalVars.InvokeStarterStep(StarterStep.GameInited);
        try
        {
            GPPluginNewBinding.GetInstance().Init();
            GlobalVars.Ads = new GPNewADSAdapter();
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
        Debug.Log("------------------" + GlobalVars.Ads + "-------------------");
        if (DB.GetInt("AdsRemoved") == 1 || PaymentManager.PurchaseInTotal > 4.8f)
        {
            GlobalVars.Ads.HasBuyRemoveAds = true;
        }
        else
        {
            GlobalVars.Ads.HasBuyRemoveAds = false;
        }

        SetLoadingProgress(48);
        yield return 0;

        OnLoadingSteps(4);
        if (!GameEnviroment.Instance.FastEnter)
        {
            new RiddleManager();
            new ActivityManager();
            SetLoadingProgress(56);
            yield return 0;
            new LevelCommentManager();
            new ArchivementManager();
            new TreeManager();
            new TimeStageManager();
            SetLoadingProgress(60);
            yield return 0;
        }
        new InGameNoticeManager();
        new CameraEffectManager();
        new FilterWord();
        new GameUserItemManager();
        SetLoadingProgress(64);
        yield return 0;
        if (!GameEnviroment.Instance.FastEnter)
        {
            new PetManager();
            Initor.InitPetScoreColor();
            new RankManager();
            SetLoadingProgress(72);
            yield return 0;
        }

        new MissionManager();
        OnLoadingSteps(3);
        SetLoadingProgress(80);
        yield return 0;

        UIWindowManager.Singleton.CreateWindow<UILoading>();
        NotificationManager.Singleton.RemoveAllLocalNotifications();
        SetLoadingProgress(82);
        yield return 0;

        if (GameEnviroment.Instance.UseShaderEffects)
        {
            Debug.Log("Cache shader effects...");
            CameraEffectManager.Singleton.AddShpereEffect(10000, 10000);
            CameraEffectManager.Singleton.AddShockWavesEffect(10000, 10000);
        }
        OnLoadingSteps(5);
        SetLoadingProgress(84);
        yield return 0;

        CapsConfig.Instance.LoadBlockerTips();
        CapsConfig.Instance.LoadBlockerDatas();
        SetLoadingProgress(90);
        yield return 0;

        int step = 90;
        var timer = Time.realtimeSinceStartup;

        //Prerun完成后进行的操作
        while (!CheckLoadingFinished() ||
               LocalUser.Current.GameStatistics == null ||
               !(GameEnviroment.Instance.FastEnter || (CloudStore.isInitFinished && ArchivementManager.isInitFinished && FilterWord.isInitFinished)))
        {
            if (FtueManager.Instance != null && FtueManager.IsNeedReload())
            {
                FtueManager.Instance.InitFtue();
            }

            if (LocalUser.Current.GameStatistics == null)
            {
                Debug.Log("LocalUser.Current.GameStatistics == null");
            }

            Debug.Log("************** wait async loading ServerManager.isInitFinished = " +
                          CloudStore.isInitFinished +
                          " ArchivementManager.isInitFinished = " + ArchivementManager.isInitFinished +
                          " FilterWord.isInitFinished = " + FilterWord.isInitFinished);
           
            if (Time.realtimeSinceStartup - timer>0.05f)
            {
                if (step<96)
                {
                    step += 2;
                }
            
                timer = Time.realtimeSinceStartup;
            }
            SetLoadingProgress(step);
            yield return new WaitForEndOfFrame();
        }

        OnLoadingSteps(6);
        if (!GameEnviroment.Instance.FastEnter)
        {
            LocalUser.Current.GameStatistics.Init();
            ArchivementManager.Instance.RefreshArchivement();
        }
        SubmitUserDescribe();
        SetLoadingProgress(98);
        yield return 0;

        ChangeState((int) StateEnum.Login);
        SetLoadingProgress(100);
        yield return 0;

        GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
        if (LocalUser.Current.StageAvailableCount == 1 || GameEnviroment.Instance.EffectLevel == 0 ||
            !GameEnviroment.Instance.useLoginUI)
        {
            GlobalVars.InitFinished = true;
            UILogin.EnterGame(null);
        }
        else
        {
            var uiLogin = UIWindowManager.Singleton.GetUIWindow<UILogin>();
            uiLogin.ShowWindow();

            if (GlobalVars.UseMusic)
            {
                AudioController.PlayMusic("MapMusic");
            }
        }

        if (PetManager.Singleton != null)
        {
            PetManager.Singleton.InitStage2();
        }
        LoadServerLocalization();
        m_bLoadingFinished = true;
    }

    public virtual bool CheckLoadingFinished()
    {
        return true;
    }

    public void LoadLevel(string levelName)
    {
        StartCoroutine(LoadLevelEnumerator(levelName));
    }

    public IEnumerator LoadLevelEnumerator(string levelName)
    {
        var op = SceneManager.LoadSceneAsync(levelName);

        yield return op;

        Debug.Log("Loading complete");
        mCurGameState.OnLoadLevel();
    }

    protected void TryToLogin() //try to login kii before load scene0
    {
        try
        {
            GGManager.Log("Match3Application TryToLogin:" + GameEnviroment.Instance.OffLineMode);
            if (GameEnviroment.Instance.OffLineMode)
            {
                CloudLoginManager.Instance.OffLineMode();
                return;
            }

            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                GlobalVars.LoginTryCount++;
                GlobalVars.LoginStartTime = Timer.GetSysTimeSinceStartUp();

                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("LoginTrack:TryTo Login");
                }

                if (UIWindowManager.Singleton != null)
                    UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().ShowWifiState();

                CloudLoginManager.SetupDeviceId();
                CloudLoginManager.Instance.AutoLogin();
                if (SocialLoginManager.Instance.HasLogined())
                {
                    SocialLoginManager.Instance.Login(null, null, -1);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Can't connect to Kii Cloud" + ex.Message + "  " + ex.StackTrace);
        }
    }

    protected void CheckFirstRun()
    {
        try
        {
            if (!DB.HasKey("PlayTime"))
            {
                DB.SetString("StartDate", Convert.ToString(DateTime.Now));
                Debug.Log("Shader Level = " + SystemInfo.graphicsShaderLevel);
                if (SystemInfo.graphicsShaderLevel >= 30 && GameEnviroment.Instance.EffectLevel == 1)
                {
                    Debug.Log("Open Shader Effects");
                    GameEnviroment.Instance.UseShaderEffects = true;
                    DB.SetInt("MoreEffect", 1);
                }
                else
                {
                    Debug.Log("Close Shader Effects");
                    GameEnviroment.Instance.UseShaderEffects = false;
                    DB.SetInt("MoreEffect", 0);
                }

                DB.SetFloat("PlayTime", 0);
            }
            else if (DB.HasKey("StartDate"))
            {
                string firstDate = DB.GetString("StartDate");
                DateTime date1 = Convert.ToDateTime(firstDate);
                TimeSpan ts = DateTime.Now.Subtract(date1).Duration();
                GlobalVars.PlayDays = (int)ts.TotalDays;
            }
        }
        catch (Exception msge)
        {
            Debug.Log(msge.Message);
        }

        if (!DB.HasKey("Music"))
        {
            DB.SetInt("Music", 1);
            DB.SetInt("SFX", 1);
            GlobalVars.UseMusic = true;
            GlobalVars.UseSFX = true;
        }
        else
        {
            GlobalVars.UseMusic = DB.GetInt("Music") == 1;
            GlobalVars.UseSFX = DB.GetInt("SFX") == 1;
        }

        if (!DB.HasKey("UseLevelCommmet"))
        {
            GlobalVars.UseLevelCommmet = true;
        }
        else
        {
            GlobalVars.UseLevelCommmet = !(DB.GetInt("UseLevelCommmet") == 0);
        }
    }

    public GameObject LoadGameArea()
    {
        if (m_gameArea != null)
        {
            return m_gameArea;
        }

        var gameArea = Instantiate(Resources.Load("StartObjects/GameArea")) as GameObject;
        gameArea.transform.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
        gameArea.name = "GameArea";
        gameArea.SetActive(true);
        gameArea.transform.localPosition = Vector3.zero;
        gameArea.transform.localScale = Vector3.one;
        m_gameArea = gameArea;
        return gameArea;
    }

    protected void SetLoadingProgress(float progress)
    {
        LoadingProgress = progress;
        m_loadingBar.fillAmount = progress / 100;
        if (m_loadingHead != null)
        {
            var x = m_loadingBar.transform.localPosition.x;
            x += m_loadingBar.transform.localScale.x * m_loadingBar.width * progress / 100;
            m_loadingHead.LocalPositionX(x);
        }

        OnProgressed(progress);
    }

    protected virtual void OnProgressed(float progress)
    {
    }

    protected void RefreshLoginCount()
    {
        DB.SetInt("OpenGameCount", DB.GetInt("OpenGameCount", 0) + 1);
        int lastLoginTime = LocalUser.Current.LastLoginDay;
        var time = GlobalVars.TimeNow;
        if (time.DayOfYear == LocalUser.Current.LastLoginDay)
        {
            LocalUser.Current.LoginCountToday = DB.GetInt("LoginCountToday");
            LocalUser.Current.LoginCountToday++;
            DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
        }
        else
        {
            LocalUser.Current.LastLoginDay = GlobalVars.TimeNow.DayOfYear;
            LocalUser.Current.LoginCountToday = 0;
            DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
            DB.SetInt("LastLoginDay", LocalUser.Current.LastLoginDay);
        }
        if (lastLoginTime!= LocalUser.Current.LastLoginDay)
        {
            DB.DeleteKey("EveryDayFlag");
        }

        if (LocalUser.Current.CheckEveryDayFlag("ContinuousLogin"))
        {
            if (lastLoginTime + 1 == LocalUser.Current.LastLoginDay)
            {
                LocalUser.Current.ContinuousLoginCount++;
                DB.SetInt("ContinuousLoginCount", LocalUser.Current.ContinuousLoginCount);
            }
            else
            {
                LocalUser.Current.ContinuousLoginCount = 0;
                DB.SetInt("ContinuousLoginCount", LocalUser.Current.ContinuousLoginCount);
            }
        }
    }

    public void SubmitUserDescribe()
    {
        if (GlobalVars.PlayDays > 0 && LocalUser.Current.StageAvailableCount > 20)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                if (LocalUser.Current.GameStatistics.NoHeartWithCoinsCount >= LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart && LocalUser.Current.GameStatistics.NoHeartWithCoinsCount>10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseCoinsRateWhenNoHeart:{0:N1}",
                        1f - (float) LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart/(float) LocalUser.Current.GameStatistics.NoHeartWithCoinsCount));
                }
                if (LocalUser.Current.GameStatistics.NoHeartWithItemCount >= LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart && LocalUser.Current.GameStatistics.NoHeartWithItemCount>10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseItemRateWhenNoHeart:{0:N1}",
                        1f - (float) LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart/(float) LocalUser.Current.GameStatistics.NoHeartWithItemCount));
                }
                if (LocalUser.Current.GameStatistics.Failed3TimesWithItemCount >= LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times && LocalUser.Current.GameStatistics.Failed3TimesWithItemCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseItemWhenFailed3:{0:N1}", (float) LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times/(float) LocalUser.Current.GameStatistics.Failed3TimesWithItemCount));
                }
                if (LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount >= LocalUser.Current.GameStatistics.UseGoldAfterFail3Times && LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseGoldWhenFailed3:{0:N1}",(float)LocalUser.Current.GameStatistics.UseGoldAfterFail3Times/(float)LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount));
                }
                if (LocalUser.Current.GameStatistics.UsedItems != null && LocalUser.Current.GameStatistics.UsedItems.Sum() == 0)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:NeverUseItem:");
                }
            }
            if (GetPlayTime() / GlobalVars.PlayDays > 6000)
            {
                LocalUser.Current.ChangeHardScore(HardScores.HaveyUser);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:100Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 !=
                            GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:100Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 4800)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:80Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 !=
                            GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:80Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 3600)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:60Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 !=
                            GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:60Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 2400)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:40Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 !=
                            GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:40Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 1800)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:30Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 !=
                            GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:30Mins User");
                        }
                    }
                }

            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 1200)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:20Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 !=
                            GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:20Mins User");
                        }
                    }
                }

            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 600)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:10Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 !=
                            GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:10Mins User");
                        }
                    }
                }
            }
            else
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:Short User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 !=
                            GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:Short User");
                        }
                    }
                }
            }
        }
    }

    public static string GetStreamingAssetsPath()
    {
        string url = "file://" + Application.streamingAssetsPath;
#if UNITY_ANDROID
        url = "jar:file://" + Application.dataPath + "!/assets";
#endif

        Debug.Log("**************base_path=" + url);
        return url;
    }

    protected void InitAnalytics()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
        }
    }

    //检查服务器 Localization 重置当前使用的Localization
    protected void LoadServerLocalization()
    {
        string content;

        if (CloudLoginManager.Instance.GetConfigString(Localization.language, out content))
        {
            byte[] newTxt = Encoding.UTF8.GetBytes(content);
            Localization.Set(Localization.language, newTxt);
        }
    }

    IEnumerator budan()
    {
        yield return new WaitForSeconds(2.0f);

        GGManager.GetInstance();
    }


}
