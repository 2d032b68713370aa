/*
 * Routes the game's ad requests to the component returned by GPPluginNewBinding.GetInstance and
 * maps each FullScreenADPos to its own interstitial call. Most calls sit in try/catch blocks. An
 * exception from the binding is logged and becomes false or a skipped show instead of reaching the
 * caller. Banner, interstitial and native show calls are skipped when HasBuyRemoveAds is set. Two
 * flags make the video and gift availability checks send their failure analytics event at most
 * once per adapter instance.
 */
using UnityEngine;
using System;

public class GPNewADSAdapter : AdsAdapter
{
    /// <summary>
    /// Set once the video failure design event has been sent. It is only set when GA is enabled, so
    /// with GA off each failed check repeats the test and sends nothing.
    /// </summary>
    bool hasSubmitNoVideo = false;
    /// <summary>
    /// One-shot guard for the gift availability failure event, used the same way.
    /// </summary>
    bool hasSubmitNoGift = false;

	public override bool DoCanPlayVideo()
	{
		bool rew = GPPluginNewBinding.GetInstance().CanPlayVideo();
		if(rew)
		{
			return true;
		}
		else
		{
			if(!hasSubmitNoVideo)
			{
				if (GameEnviroment.Instance.EnableGA)
				{
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ADData:Reqeust Video Failed");
					hasSubmitNoVideo = true;
				}
			}
		}
		return false;
	}


	public override void PlayVideo(System.Action  callBack)
    {
		GPPluginNewBinding.GetInstance().PlayVideo(callBack);
		// Resume ads are turned off after the video request. The binding's PlayVideo may already
		// have run callBack synchronously by this point.
		SetResumeAdOff();
	}

	public override bool IsFullScreenADReady(FullScreenADPos pos)
	{
		switch ( pos )
		{
			case FullScreenADPos.Win:
				return GPPluginNewBinding.GetInstance().IsInterstitialWinReady();
			case FullScreenADPos.Failed:
				return GPPluginNewBinding.GetInstance().IsInterstitialFailedReady();
			case FullScreenADPos.Main:
				return GPPluginNewBinding.GetInstance().IsInterstitialMainReady();
		}
		// Pause and SwithIn have no readiness query of their own, so they fall through to the base
		// class answer.
		return base.IsFullScreenADReady(pos);
	}

    public override bool ShowFullScreenADStep1(FullScreenADPos pos)
    {
        try
        {
            // Checked before the switch, so a remove-ads purchase blocks every position and the
            // method returns false as if nothing was shown.
            if (HasBuyRemoveAds)
            {
                return false;
            }

            switch (pos)
            {
                case FullScreenADPos.Win:
                    GPPluginNewBinding.GetInstance().ShowInterstitialWin();
                    // True means the show call was issued, not that an ad appeared. The binding
                    // only logs and returns when its plugin is missing.
                    return true;
                case FullScreenADPos.Failed:
                    GPPluginNewBinding.GetInstance().ShowInterstitialFail();
                    return true;
                case FullScreenADPos.Main:
                    GPPluginNewBinding.GetInstance().ShowInterstitialMain();
                    return true;
                case FullScreenADPos.Pause:
                    GPPluginNewBinding.GetInstance().ShowInterstitialPause();
                    return true;
                case FullScreenADPos.SwithIn:
                    GPPluginNewBinding.GetInstance().ShowInterstitialSwichIn();
                    return true;
            }
        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when call ad " + pos.ToString() + " : " + exp.ToString());
        }
        // Reached for positions without a case and after a caught exception.
        return false;
    }

    public override void ShowFullScreenADStep2()
    {
    }


    public override void ShowBanner()
    {
        if (HasBuyRemoveAds)
        {
            return;
        }

        try {
            GPPluginNewBinding.GetInstance().ShowBanner();
        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when ShowBanner : " + exp.ToString());
        }
    }

    public override void HideBanner()
    {
        try
        {
            GPPluginNewBinding.GetInstance().HideBanner();

        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when HideBanner : " + exp.ToString());
        }
    }

	public override void SetResumeAdOff()
	{
		try
		{
			GPPluginNewBinding.GetInstance().SetResumeAdOff();
			
		}
		catch (Exception exp)
		{
			Debug.LogError("Exp when HideBanner : " + exp.ToString());
		}
	}

    public override bool DoIsGiftAdAvailable()
    {
        try
        {
			// An available ad returns true at once; only an unavailable result goes through the
			// one-shot analytics path below.
			if(GPPluginNewBinding.GetInstance().IsGiftAdAvailable())
			{
				return true;
			}
			else
			{
				if(!hasSubmitNoGift)
				{
					if (GameEnviroment.Instance.EnableGA)
					{
						GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ADData:Reqeust Gift Failed");
						hasSubmitNoGift = true;
					}
				}
				return false;
			}
        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when IsGiftAdAvailable : " + exp.ToString());
            return false;
        }
	}

	public override void ShowGiftAd(System.Action callBack)
    {
        try
        {
            GPPluginNewBinding.GetInstance().ShowGiftAd();
			// The callback runs as soon as the show request returns and does not wait for the ad
			// to finish. If ShowGiftAd throws, the callback is skipped.
			callBack();
        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when ShowGiftAd : " + exp.ToString());
        }
    }

    public override bool GetNativeAdLoaded()
    {
        try
        {
            return GPPluginNewBinding.GetInstance().GetNativeAdLoaded();
        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when GetNativeAdLoaded : " + exp.ToString());
            return false;
        }
    }

    public override void ShowNativeAD()
    {
        // Uses this adapter's own GetNativeAdLoaded, so an exception from the binding there
        // already counts as not loaded.
        if (!GetNativeAdLoaded() || HasBuyRemoveAds)
        {
            return;
        }

        try
        {
            GPPluginNewBinding.GetInstance().ShowNativeAD();
        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when ShowNativeAD : " + exp.ToString());
        }
    }

    public override void HideNativeAD()
    {
        try
        {
            GPPluginNewBinding.GetInstance().HideNativeAD();
        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when HideNativeAD : " + exp.ToString());
        }
    }

    public override void SDKExit()
    {
        try
        {
            GPPluginNewBinding.GetInstance().SDKExit();
        }
        catch (Exception exp)
        {
            Debug.LogError("Exp when SDKExit : " + exp.ToString());
        }
    }

	public override void SetLevel(int level)
	{
		GPPluginNewBinding.GetInstance().SetLevel(level);
	}
}
