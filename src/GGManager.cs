using System;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

/// <summary>
/// The game's side of the ad network (GlobalVars.Ads): full-screen ads at places of the UI, spaced
/// by GlobalVars.ShowFullScreenADInterval and kept off during a stage (canShow), the reward video
/// of the map, the banner; and the game's trace log.
/// </summary>
public class GGManager
{
    /// <summary>
    /// Coins the map's video button gives for a watched video.
    /// </summary>
    private const int VideoRewardCoins = 20;

    private static GGManager s_instance;
    private static float s_lastADTime = -1f;

    /// <summary>
    /// False while a stage is played: no full-screen ad then.
    /// </summary>
    public static bool canShow = true;

    /// <summary>
    /// Starts the ad side once the game runs (the app calls it shortly after starting); no
    /// full-screen ad shows before.
    /// </summary>
    public static void GetInstance()
    {
        if (s_instance == null)
        {
            s_instance = new GGManager();
            Log("GGManager started");
        }
    }

    public static void Log(string message)
    {
        Debug.Log("[GG] " + message);
    }

    /// <summary>
    /// Asks for a full-screen ad at place (a MainOutType or the place's number). None shows before
    /// the ad side started, while a stage is played or sooner than the interval after the last one.
    /// </summary>
    public static void showAD(int place)
    {
        Log("showAD " + place);
        if (s_instance == null || !canShow)
        {
            return;
        }
        float now = Timer.GetSysTimeSinceStartUp();
        if (s_lastADTime >= 0f && now - s_lastADTime < GlobalVars.ShowFullScreenADInterval)
        {
            return;
        }
        if (GlobalVars.Ads.ShowFullScreenAD(FullScreenADPos.Main))
        {
            s_lastADTime = now;
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Ads:Place" + place);
            }
        }
    }

    /// <summary>
    /// The map's video button: plays a reward video if one is ready; watching it gives coins.
    /// </summary>
    public static void showVideo()
    {
        if (!GlobalVars.Ads.CanPlayVideo())
        {
            Log("showVideo: no video ready");
            return;
        }
        LocalUser.Current.LastWatchFreeCoinsVideoTick = DateTime.Now.Ticks;
        DB.SetLong("LastWatchFreeCoinsVideoTickL", LocalUser.Current.LastWatchFreeCoinsVideoTick);
        GlobalVars.Ads.PlayVideo(() =>
        {
            PaymentManager.GetInstance().AddCoins(VideoRewardCoins);
            HudManager.Instance.ImmediateUpdateCoinPetPoint();
        });
    }

    public static void hideBanner()
    {
        GlobalVars.Ads.HideBanner();
    }

    /// <summary>
    /// Puts the texts of the labels under root in the current language: a label still holding a
    /// text key gets the key's text.
    /// </summary>
    public static void changeText(GameObject root)
    {
        foreach (UILabel label in root.transform.GetComponentsInChildren<UILabel>(true))
        {
            string text = Localization.Get(label.text);
            if (text != label.text)
            {
                label.text = text;
            }
        }
    }
}
