/*
 * Ad adapter that drives MBSingleton<TelviDor>.Instance. Init registers the app id and the four ad
 * unit ids from GameEnviroment for the upltv platform, then calls the singleton's Init and
 * subscribes to click events. Each show or hide override runs the base implementation first and
 * then the matching TelviDor call. Readiness checks ask whether the matching ad type is in the
 * Loaded state.
 */
using UnityEngine;

public class LandeTroAdapter : AdsAdapter
{
	public override void Init()
	{
		base.Init();
		// The app id and all four ad ids are set before the singleton's Init call below.
		MBSingleton<TelviDor>.Instance.SetAppId(TelviDor.AdPlatform.upltv, "null", string.Empty);
		MBSingleton<TelviDor>.Instance.SetAdvertisementId(TelviDor.AdPlatform.upltv, TelviDor.AdType.Insert, GameEnviroment.Instance.AD_InsertId);
		MBSingleton<TelviDor>.Instance.SetAdvertisementId(TelviDor.AdPlatform.upltv, TelviDor.AdType.Video,  GameEnviroment.Instance.AD_VideoId);
		MBSingleton<TelviDor>.Instance.SetAdvertisementId(TelviDor.AdPlatform.upltv, TelviDor.AdType.Native, GameEnviroment.Instance.AD_NativeId);
		MBSingleton<TelviDor>.Instance.SetAdvertisementId(TelviDor.AdPlatform.upltv, TelviDor.AdType.Banner, GameEnviroment.Instance.AD_BannerId);
		MBSingleton<TelviDor>.Instance.Init();
		// Subscribed on every Init call, so calling Init again adds another handler.
		MBSingleton<TelviDor>.Instance.OnClick += new System.Action<TelviDor.AdPlatform, TelviDor.AdType>(Instance_OnClick);
	}

	/// <summary>
	/// Empty click handler; it exists only as the subscription target.
	/// </summary>
	void Instance_OnClick(TelviDor.AdPlatform sdk,TelviDor.AdType adtype)
	{
	}

	public override void PlayVideo(System.Action callBack)
	{
		base.PlayVideo(callBack);
		MBSingleton<TelviDor>.Instance.ShowVideoAd();
	}

	public override bool GetNativeAdLoaded()
	{
		return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Native, TelviDor.AdState.Loaded);
	}

	public override void ShowBanner()
	{
		base.ShowBanner();
		MBSingleton<TelviDor>.Instance.ShowBannerAd();
	}

	public override bool ShowFullScreenADStep1(FullScreenADPos pos)
	{
		// The base result is discarded, and true is returned for every position, since all
		// positions share one interstitial call.
		base.ShowFullScreenADStep1(pos);
		MBSingleton<TelviDor>.Instance.ShowInterstitialAd();
		return true;
	}

	public override void ShowFullScreenADStep2()
	{
		base.ShowFullScreenADStep2();
	}

	public override void HideBanner()
	{
		base.HideBanner();
		MBSingleton<TelviDor>.Instance.HideBannerAd();
	}

	public override void HideNativeAD()
	{
		base.HideNativeAD();
		MBSingleton<TelviDor>.Instance.HideNativeAd();
	}

	public override void ShowNativeAD()
	{
		base.ShowNativeAD();
		MBSingleton<TelviDor>.Instance.ShowNativeAd();
	}

	public override void ShowGiftAd(System.Action callBack)
	{
		base.ShowGiftAd(callBack);
		// Gift ads are shown through the video slot, which DoIsGiftAdAvailable also checks.
		MBSingleton<TelviDor>.Instance.ShowVideoAd();
	}

	public override void SetResumeAdOff()
	{
		base.SetResumeAdOff();
	}

	public override void SDKExit()
	{
		base.SDKExit();
	}

	public override bool IsFullScreenADReady(FullScreenADPos pos)
	{
		// Ignores pos: every position is answered by the single Insert slot.
		return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Insert, TelviDor.AdState.Loaded);
	}

	public override bool DoIsGiftAdAvailable()
	{
		return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Video, TelviDor.AdState.Loaded);
	}

	public override bool DoCanPlayVideo()
	{
		// Same query as DoIsGiftAdAvailable, so gift and video availability always agree.
		return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Video, TelviDor.AdState.Loaded);
	}


	public bool TestAD(TelviDor.AdPlatform sdk, TelviDor.AdType adtype)
	{
		return MBSingleton<TelviDor>.Instance.TestAD(sdk,adtype);
	}
}
