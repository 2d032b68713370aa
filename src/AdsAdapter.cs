using System;
using UnityEngine;

/// <summary>
/// Places in the game where a full-screen ad may be shown.
/// </summary>
public enum FullScreenADPos
{
    Main,
    Win,
    Failed,
    Pause,
    SwithIn,
}

/// <summary>
/// The game's view of an ad network (GlobalVars.Ads). The adapters (GPNewADSAdapter,
/// LandeTroAdapter) override the Do*/Show*/Hide* members with their SDK calls. This base has no
/// network behind it: nothing is ever loaded, so it reports nothing ready and shows nothing.
/// </summary>
public class AdsAdapter
{
    /// <summary>Set once the player bought "remove ads"; full-screen ads and banners stay off then.</summary>
    public bool HasBuyRemoveAds { get; set; }

    public virtual void Init()
    {
        Debug.Log("[Ads] " + GetType().Name + " init");
    }

    /// <summary>Whether a reward video is ready. An exception from the network counts as "not ready".</summary>
    public bool CanPlayVideo()
    {
        return AskNetwork(DoCanPlayVideo, "CanPlayVideo");
    }

    public virtual bool DoCanPlayVideo()
    {
        // No network: no video is ever loaded.
        return false;
    }

    /// <summary>Plays a reward video; callBack runs once the player has watched it.</summary>
    public virtual void PlayVideo(Action callBack)
    {
        Debug.Log("[Ads] " + GetType().Name + ": no video to play");
    }

    /// <summary>Whether a gift ad is ready. An exception from the network counts as "not ready".</summary>
    public bool IsGiftAdAvailable()
    {
        return AskNetwork(DoIsGiftAdAvailable, "IsGiftAdAvailable");
    }

    public virtual bool DoIsGiftAdAvailable()
    {
        // No network: no gift ad is ever loaded.
        return false;
    }

    /// <summary>Shows a gift ad; callBack runs when the gift is earned.</summary>
    public virtual void ShowGiftAd(Action callBack)
    {
        Debug.Log("[Ads] " + GetType().Name + ": no gift ad to show");
    }

    public virtual bool IsFullScreenADReady(FullScreenADPos pos)
    {
        // No network: no full-screen ad is ever loaded.
        return false;
    }

    /// <summary>
    /// Shows a full-screen ad at pos and tells whether one was shown. Nothing is shown after
    /// "remove ads" was bought. With checkReady the ad must be loaded already; without it the
    /// network is asked to show whatever it has (used after a failed purchase).
    /// </summary>
    public bool ShowFullScreenAD(FullScreenADPos pos, bool checkReady = true)
    {
        if (HasBuyRemoveAds)
        {
            return false;
        }
        if (checkReady && !IsFullScreenADReady(pos))
        {
            return false;
        }
        if (!ShowFullScreenADStep1(pos))
        {
            return false;
        }
        ShowFullScreenADStep2();
        return true;
    }

    /// <summary>Asks the network to show the ad for pos; true when it did.</summary>
    public virtual bool ShowFullScreenADStep1(FullScreenADPos pos)
    {
        Debug.Log("[Ads] " + GetType().Name + ": no full-screen ad for " + pos);
        return false;
    }

    /// <summary>Runs after an ad was shown (networks that need a second call use it).</summary>
    public virtual void ShowFullScreenADStep2()
    {
        Debug.Log("[Ads] " + GetType().Name + ": full-screen ad shown");
    }

    public virtual void ShowBanner()
    {
        Debug.Log("[Ads] " + GetType().Name + ": no banner to show");
    }

    public virtual void HideBanner()
    {
        Debug.Log("[Ads] " + GetType().Name + ": hide banner");
    }

    public virtual bool GetNativeAdLoaded()
    {
        // No network: no native ad is ever loaded.
        return false;
    }

    public virtual void ShowNativeAD()
    {
        Debug.Log("[Ads] " + GetType().Name + ": no native ad to show");
    }

    public virtual void HideNativeAD()
    {
        Debug.Log("[Ads] " + GetType().Name + ": hide native ad");
    }

    /// <summary>Keeps the network from showing an ad when the app comes back (after a video or a purchase).</summary>
    public virtual void SetResumeAdOff()
    {
        Debug.Log("[Ads] " + GetType().Name + ": resume ad off");
    }

    /// <summary>Tells the network the player's level, for its targeting.</summary>
    public virtual void SetLevel(int level)
    {
        Debug.Log("[Ads] " + GetType().Name + ": level " + level);
    }

    /// <summary>Lets the network show its exit dialog when the game quits.</summary>
    public virtual void SDKExit()
    {
        Debug.Log("[Ads] " + GetType().Name + ": exit");
    }

    /// <summary>Asks the network a yes/no question; an exception from it counts as "no".</summary>
    private static bool AskNetwork(Func<bool> ask, string what)
    {
        try
        {
            return ask();
        }
        catch (Exception e)
        {
            Debug.LogError("[Ads] " + what + ": " + e);
            return false;
        }
    }
}
