/*
 * MonoBehaviour that the ad adapter reaches through GetInstance; the constructor stores the most
 * recently created component in the static _instance. Interstitial show and readiness calls
 * forward by method name to the Java object in _plugin. When _plugin is null they log and return,
 * or report false. In the Windows editor, the Main, Win and Failed interstitials always count as
 * ready. PlayVideo stores the callback, calls the plugin, then calls OnGetVideoReward at once,
 * which runs the stored callback and clears it. Several other members only log or return fixed
 * values.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GPPluginNewBinding : MonoBehaviour
{

    /// <summary>
    /// Java-side plugin object. The interstitial and video methods check it for null and log
    /// instead of calling it.
    /// </summary>
    private static AndroidJavaObject _plugin;
    private static GPPluginNewBinding _instance;
    private static List<string> m_points;

    string nickName;

    /// <summary>
    /// Callback held between PlayVideo and OnGetVideoReward. It is cleared after it runs, so each
    /// PlayVideo delivers one reward.
    /// </summary>
    private System.Action m_playVideoCallback;

    public GPPluginNewBinding()
    {
		_instance = this;
    }

	public static GPPluginNewBinding GetInstance()
	{
		return _instance;
	}

	public void Init ()
	{
	}

	public bool CanPlayVideo()
	{
		GGManager.Log("CanPlayVideo");
		return true;
	}

	public bool GetNativeAdLoaded ()
	{
		GGManager.Log("GetNativeAdLoaded");
		return false;
	}

	public void ShowInterstitialHome()
	{
		if (_plugin == null) {
			Debug.Log("_plugin not found");
			return;
		}

		_plugin.Call("ShowInterstitialHome");
		Debug.Log("ShowInterstitialHome called");
	}

	/// <summary>
	/// 失败插屏
	/// </summary>
	public void ShowInterstitialFail()
	{	
		if (_plugin == null) {
			Debug.Log("_plugin not found");
			return;
		}
		
		_plugin.Call("ShowInterstitialFail");
		Debug.Log("ShowInterstitialFail called");
	}

	/// <summary>
	/// 暂停界面插屏
	/// </summary>
	public void ShowInterstitialPause()
	{
		if (_plugin == null) {
			Debug.Log("_plugin not found");
			return;
		}
		
		_plugin.Call("ShowInterstitialPause");
		Debug.Log("ShowInterstitialPause called");
	}

	/// <summary>
	/// 成功界面的插屏
	/// </summary>
	public void ShowInterstitialWin()
	{	
		if (_plugin == null) {
			Debug.Log("_plugin not found");
			return;
		}
		
		_plugin.Call("ShowInterstitialWin");
		Debug.Log("ShowInterstitialWin called");
	}


	/// <summary>
	/// 等待界面和主界面插屏
	/// </summary>
	public void ShowInterstitialMain()
	{
		if (_plugin == null) {
			Debug.Log("_plugin not found");
			return;
		}
		
		_plugin.Call("ShowInterstitialMain");
		Debug.Log("ShowInterstitialMain called");
	}

	/// <summary>
	/// 等待界面和主界面插屏
	/// </summary>
	public bool IsInterstitialMainReady()
	{
		// Short-circuits: in the Windows editor the plugin is not consulted, and elsewhere a null
		// plugin gives false without a Java call.
		return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor || (_plugin != null && _plugin.Call<bool>("IsInterstitialMainReady"));
	}

	/// <summary>
	/// 成功界面的插屏
	/// </summary>
	public bool IsInterstitialWinReady()
	{
		return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor || (_plugin != null && _plugin.Call<bool>("IsInterstitialWinReady"));
	}

	/// <summary>
	/// 失败界面的插屏
	/// </summary>
	public bool IsInterstitialFailedReady()
	{
		return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor || (_plugin != null && _plugin.Call<bool>("IsInterstitialFailedReady"));
	}

	/// <summary>
	/// 立即吃糖果回流插屏
	/// </summary>
	public void ShowInterstitialSwichIn()
	{
		if (_plugin == null) {
			Debug.Log("_plugin not found");
			return;
		}
		
		_plugin.Call("ShowInterstitialSwichIn");
		Debug.Log("ShowInterstitialSwichIn called");
	}

	/// <summary>
	/// 原生广告
	/// </summary>
	public void ShowNativeAD ()	
	{
		GGManager.Log("ShowNativeAD");
	}


	public void Track (string str)
	{
	}

	/// <summary>
	/// 隐藏原生广告
	/// </summary>
	public void HideNativeAD ()	
	{
		GGManager.Log("ShowNativeAD");
	}
	
	public bool IsGiftAdAvailable()
	{
		return false;
	}
	
	public void ShowGiftAd()
	{
	}

	public void SetResumeAdOff()
	{
	}

	public void PlayVideo(System.Action callBack)
	{
		if (_plugin == null) {
			Debug.Log("_plugin not found");
			return;
		}

		// Stored only after the null check, so with no plugin the callback is dropped and not run.
		m_playVideoCallback = callBack;
		_plugin.Call("PlayVideo");
		// The reward is granted as soon as the Java call returns, without waiting for any playback
		// result.
		OnGetVideoReward();
	}
	

	public void ShowBanner ()
	{
	}

	public void HideBanner ()
	{
	}

	public void SetLevel(int level)
	{
	}

	public void TrackRevenue (string str, float price)
	{
	}

	/// <summary>
	/// Raises the get video reward event.
	/// 支线调用这个接口
	/// </summary>
	public void OnGetVideoReward()
	{
		if (m_playVideoCallback != null)
		{
			m_playVideoCallback();
		}
		
		// Cleared even when it was already null, so a second OnGetVideoReward call does nothing.
		m_playVideoCallback = null;
	}

	/// <summary>
	/// 退出SDK
	/// </summary>
	public void SDKExit()
	{
		GGManager.Log("SDKExit");
		// Passes the current Unity activity to the bridge's static exit method. Unlike the calls
		// above, this does not depend on _plugin.
		AndroidJavaObject bridge = new AndroidJavaClass("org.roid.sharp.ILBridge");
		AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		bridge.CallStatic("exit", currentActivity);
	}

	/// <summary>
	/// 退出UNITY
	/// </summary>
	public void UnityExit()
	{
		GGManager.Log("UnityExit");
		UnityEngine.Application.Quit();
	}

	public void SelectLocalHeadSuccess(string path)
	{
	}
}
