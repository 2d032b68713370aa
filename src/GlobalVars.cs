using System;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

/// <summary>
/// The game's shared state (where the player is, the stage being played, the player's settings,
/// the flags read from the server and the clocks) and the moves between the map and a stage.
/// </summary>
public class GlobalVars
{
    /// <summary>
    /// Seconds between two full-screen ads when the server sets no "ADInterval".
    /// </summary>
    private const int DefaultADInterval = 60;

    /// <summary>
    /// The server keeps the time of its own zone, UTC+8.
    /// </summary>
    private const int ServerUtcOffsetHours = 8;

    private static bool s_starterStepLoaded;
    private static StarterStep s_curStarterStep;

    public static TAppFlow CurAppFlow = TAppFlow.LoginScreen;
    public static int CurStageNum = 1;
    public static StageData CurStageData;
    public static int CurBlockerIndex;
    public static PurchasedItem UsingItem = PurchasedItem.None;
    public static PurchasedItem FreeStartStageItem = PurchasedItem.None;

    /// <summary>
    /// The items chosen for the start of the next stage, one per pre-game slot.
    /// </summary>
    public static readonly PurchasedItem[] StartStageItem = new PurchasedItem[3];

    public static EditStageLoadMode StageMode = EditStageLoadMode.Normal;
    public static bool EditStageMode;
    public static bool DeveloperMode;
    public static bool AutoJumpStage;
    public static bool UseFTUE = true;
    public static bool UseMusic = true;
    public static bool UseSFX = true;
    public static bool UseLevelCommmet = true;
    public static int UsePush = 1;
    public static int ABTest;
    public static AdsAdapter Ads;
    public static int ShowFullScreenADInterval = DefaultADInterval;
    public static bool InitFinished;
    public static bool DownloadConfigFinished;
    public static bool LockBackButton;
    public static bool LowMemMode;
    public static bool VersionUp;
    public static bool HasNewVersion;
    public static int NeedPlayArearTip;
    public static int NeedSaveUserInfo;
    public static int HasComment;
    public static int PlayDays;
    public static int JoinChallengeDays;
    public static int JoinChallengeTimes;
    public static int LastClientVersionNumber;
    public static int LocalTotalStageCount;
    public static int TotalFailedCount;
    public static int LoginTryCount;
    public static float LoginStartTime;
    public static GameObject cameraGame;
    public static GameObject cameraMap;
    public static GameObject cameraUI;

    /// <summary>
    /// Windows waiting to pop up on the map, shown one at a time when nothing else is open.
    /// </summary>
    public static readonly Queue<UIWindow> InMapNeedPopWindowQueue = new Queue<UIWindow>();

    /// <summary>
    /// True while the loading screen is up.
    /// </summary>
    public static bool IsLoading
    {
        get { return UIWindowManager.Singleton != null && UIWindowManager.Singleton.IsVisible<UILoading>(); }
    }

    /// <summary>
    /// A developer's stage jump: with the jump box ticked in developer mode a stage is won at once.
    /// </summary>
    public static bool JumpStageNow
    {
        get { return DeveloperMode && AutoJumpStage; }
    }

    /// <summary>
    /// Server flag "OpenWheel": 0 keeps the lucky wheel activities closed.
    /// </summary>
    public static int OpenWheel
    {
        get { return ServerFlag.Instance == null ? 0 : ServerFlag.Instance.GetIntFlag("OpenWheel"); }
    }

    /// <summary>
    /// Server flag "VIPBtnMode": which text the buy buttons show (0 and 1 "buy", 2 "confirm").
    /// </summary>
    public static int VIPBtnMode
    {
        get { return ServerFlag.Instance == null ? 0 : ServerFlag.Instance.GetIntFlag("VIPBtnMode"); }
    }

    /// <summary>
    /// The furthest step of the first session the player has reached (kept in DB "StarterStep").
    /// </summary>
    public static StarterStep m_curStarterStep
    {
        get
        {
            if (!s_starterStepLoaded)
            {
                s_curStarterStep = (StarterStep)DB.GetInt("StarterStep", (int)StarterStep.None);
                s_starterStepLoaded = true;
            }
            return s_curStarterStep;
        }
    }

    public static DateTime TimeNow
    {
        get { return DateTime.Now; }
    }

    /// <summary>
    /// The UTC clock as a span since year 1, for timers kept as ticks.
    /// </summary>
    public static TimeSpan TimeUtcNow
    {
        get { return new TimeSpan(DateTime.UtcNow.Ticks); }
    }

    /// <summary>
    /// The time on the server's clock: days change at the server's midnight.
    /// </summary>
    public static DateTime ServerTime
    {
        get { return DateTime.UtcNow.AddHours(ServerUtcOffsetHours); }
    }

    /// <summary>
    /// Records that the player reached step of the first session. Only a step further than the
    /// ones reached before counts: it is kept and reported to analytics once.
    /// </summary>
    public static void InvokeStarterStep(StarterStep step)
    {
        if (step <= m_curStarterStep)
        {
            return;
        }
        s_curStarterStep = step;
        DB.SetInt("StarterStep", (int)step);
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("StarterStep:" + (int)step + "_" + step);
        }
    }

    /// <summary>
    /// Takes the time between full-screen ads from the server flag "ADInterval", else the default.
    /// </summary>
    public static void RefreshADInterval()
    {
        if (ServerFlag.Instance != null && ServerFlag.Instance.ContainsKey("ADInterval"))
        {
            ShowFullScreenADInterval = ServerFlag.Instance.GetIntFlag("ADInterval");
        }
        else
        {
            ShowFullScreenADInterval = DefaultADInterval;
        }
    }

    /// <summary>
    /// Pops window on the map now if the map is up with nothing open over it, else queues it for
    /// the map's next free moment. A window already shown or queued is not added again.
    /// </summary>
    public static void SetPopWindowInMap(UIWindow window)
    {
        if (window.Visible || InMapNeedPopWindowQueue.Contains(window))
        {
            return;
        }
        if (CurAppFlow == TAppFlow.Map && !IsLoading && LoginState.Instance != null &&
            BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Login && LoginState.Instance.GetPopUpWindow() == null)
        {
            LoginState.Instance.PopUpWindow(window);
        }
        else
        {
            InMapNeedPopWindowQueue.Enqueue(window);
        }
    }

    /// <summary>
    /// Called as a stage starts loading (the game state comes next frame): the map stops taking
    /// input and hides, and the game camera takes over.
    /// </summary>
    public static void EnterGame()
    {
        if (MapController.Instance != null)
        {
            MapController.Instance.DeActiveMap();
            MapController.Instance.HideMapObj();
        }
        if (cameraMap != null)
        {
            cameraMap.GetComponent<Camera>().enabled = false;
        }
        if (cameraGame != null)
        {
            cameraGame.SetActive(true);
        }
    }

    /// <summary>
    /// The challenge list is open over the map: the map stops taking input.
    /// </summary>
    public static void EnterChallengeScreen()
    {
        CurAppFlow = TAppFlow.ChallengeScreen;
        if (MapController.Instance != null)
        {
            MapController.Instance.DeActiveMap();
        }
    }

    /// <summary>
    /// Back to the map from a stage, the challenge list or the tree: the login state is entered if
    /// a stage was being played, the map is made if it was not yet, and shown.
    /// </summary>
    public static void BackToMap()
    {
        CurAppFlow = TAppFlow.Map;
        if (BaseApplication.BaseSingleton.CurStateEnum != StateEnum.Login)
        {
            BaseApplication.BaseSingleton.ChangeState((int)StateEnum.Login);
        }
        Initor.CheckMapInit();
        EnterToMapStep1();
        EnterToMapStep2();
    }

    /// <summary>
    /// First step onto the map: the map camera, the map taking input and the map's HUD.
    /// </summary>
    public static void EnterToMapStep1()
    {
        CurAppFlow = TAppFlow.Map;
        MapController.Instance.Show();
    }

    /// <summary>
    /// Second step onto the map, once it is shown: the view goes to the player's stage, ads may
    /// show again (and a due area story plays) and the map music plays.
    /// </summary>
    public static void EnterToMapStep2()
    {
        MapController.Instance.TryMoveToArrivedStage();
        MapUI.Instance.ShowMapStory();
        if (UseMusic)
        {
            AudioController.PlayMusic("MapMusic");
        }
    }
}
