/*
 * Drives Android ad SDKs through a Java plugin class and turns its status strings into C# events.
 * Callers register app ids and ad ids per platform with SetAppId and SetAdvertisementId, then call
 * Init, which sends one JSON config array, together with the current activity, to the plugin.
 * Status messages come back as '|'-separated strings in InitCallback and AdCallback. These update
 * a per-platform, per-type AdParameter and raise the public events. All load requests pass through
 * LoadAd, which uses the Requesting and Loaded states to suppress duplicates. Show calls pick the
 * first platform in m_sdklist whose ad of that type is Loaded.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class TelviDor : MBSingleton<TelviDor>
{
    /// <summary>
    /// Each event is raised only from its private On... handler, after the slot's state has already
    /// been updated, and only when it has subscribers.
    /// </summary>
    public event Action<AdPlatform> OnInitSuccess;

    public event Action<AdPlatform> OnInitError;

    public event Action<AdPlatform, AdType> OnLoaded;

    public event Action<AdPlatform, AdType> OnPlayed;

    public event Action<AdPlatform, AdType> OnError;

    public event Action<AdPlatform, AdType> OnCancel;

    public event Action<AdPlatform, AdType> OnClick;

    public event Action<AdPlatform, AdType> OnReward;

    /// <summary>
    /// Platform values are parsed by exact name from plugin messages with Enum.Parse and sent back
    /// with ToString, so renaming a member changes the strings exchanged with Java. none is the
    /// "nothing available" result of GetPriority.
    /// </summary>
    public enum AdPlatform
    {
        none,
        upltv,
        Max
    }

    /// <summary>
    /// AdCallback casts the integer second field to this enum, so member order (Insert=0, Banner=1,
    /// Video=2, Native=3) is part of the message format. Init also uses the lowercase names as JSON
    /// keys.
    /// </summary>
    public enum AdType
    {
        Insert,
        Banner,
        Video,
        Native
    }

    /// <summary>
    /// Requesting is set only by LoadAd, and None is the initial value and the timeout reset. Every
    /// other state comes from an AdCallback code.
    /// </summary>
    public enum AdState
    {
        None,
        Loaded,
        Click,
        Played,
        Cancel,
        Error,
        Reward,
        Requesting
    }

    /// <summary>
    /// One slot per platform and ad type, created once in SetAdvertisementId. It carries the id
    /// sent to the plugin at Init and the load state that LoadAd and GetPriority consult.
    /// </summary>
    private class AdParameter
    {
        public AdType type { get; set; }

        public AdState state { get; set; }

        public float requestStartTime { get; set; }

        public string AdId { get; set; }


        /// <summary>
        /// Incremented on every Error callback and not reset anywhere in this class.
        /// </summary>
        public float errorCount { get; set; }
    }

    /// <summary>
    /// hasinit is written only by InitCallback. GetPriority skips platforms where it is false.
    /// </summary>
    private class SdkParameter
    {
        public AdPlatform platform { get; set; }

        public string appid { get; set; }

        public string appkey { get; set; }

        public bool hasinit { get; set; }
    }

    /// <summary>
    /// Assigned in Init once currentActivity is found. Most public methods return silently while it
    /// is null, and a non-null value makes later Init calls only log.
    /// </summary>
    private AndroidJavaClass m_plugin;

    /// <summary>
    /// List order is the priority order used by GetPriority. It is empty until Init replaces it
    /// with a single-entry list, so FindState and Dump report nothing before then.
    /// </summary>
    private List<AdPlatform> m_sdklist = new List<AdPlatform>();

    /// <summary>
    /// Filled only by SetAppId. An existing entry is never replaced, so the first registration for
    /// a platform wins.
    /// </summary>
    private Dictionary<AdPlatform, SdkParameter> m_sdkParameters = new Dictionary<AdPlatform, SdkParameter>();


    /// <summary>
    /// Filled only by SetAdvertisementId. Code that indexes m_adParameters[platform] directly
    /// requires the platform to have at least one ad id registered.
    /// </summary>
    private Dictionary<AdPlatform, Dictionary<AdType, AdParameter>> m_adParameters = new Dictionary<AdPlatform, Dictionary<AdType, AdParameter>>();

    /// <summary>
    /// Expects "platform|code|..." with at least three fields. Code 10000 sets hasinit and starts
    /// loading, 10001 clears it, and any other code changes nothing. The platform must have been
    /// registered with SetAppId, because the dictionary is indexed directly.
    /// </summary>
    private void InitCallback(string result)
    {
        string[] array = result.Split('|');
        AdPlatform adPlatform = (AdPlatform)Enum.Parse(typeof(AdPlatform), array[0]);
        string text = array[1];
        string text2 = array[2];
        if (!(text == "10000"))
        {
            if (text == "10001")
            {
                m_sdkParameters[adPlatform].hasinit = false;
                OnSdkInitFailed(adPlatform);
            }
        }
        else
        {
            m_sdkParameters[adPlatform].hasinit = true;
            OnSdkInitSuccess(adPlatform);
        }
    }

    /// <summary>
    /// Expects "platform|type|code|..." with at least four fields. For example, "upltv|2|10002|x"
    /// parses to Video and marks that slot Loaded before raising OnLoaded. Unknown codes fall
    /// through unchanged, and the slot must exist from SetAdvertisementId.
    /// </summary>
    private void AdCallback(string result)
    {
        string[] array = result.Split('|');
        AdPlatform adPlatform = (AdPlatform)Enum.Parse(typeof(AdPlatform), array[0]);
        AdType adType = (AdType)array[1].ToInt();
        string text = array[2];
        string text2 = array[3];
        // The state is written before each handler runs, so handlers see it. OnAdCancel and
        // OnAdError call LoadAd while the state is Cancel or Error rather than Requesting, which
        // lets their reload go out.
        switch (text)
        {
            case "10002":
                m_adParameters[adPlatform][adType].state = AdState.Loaded;
                OnAdLoaded(adPlatform, adType);
                break;
            case "10003":
                m_adParameters[adPlatform][adType].state = AdState.Click;
                OnAdClick(adPlatform, adType);
                break;
            case "10004":
                m_adParameters[adPlatform][adType].state = AdState.Played;
                OnAdPlayed(adPlatform, adType);
                break;
            case "10005":
                m_adParameters[adPlatform][adType].state = AdState.Cancel;
                OnAdCancel(adPlatform, adType);
                break;
            case "10006":
                m_adParameters[adPlatform][adType].state = AdState.Error;
                OnAdError(adPlatform, adType);
                break;
            // The Reward code records the state and calls OnAdReward, so OnReward subscribers
            // are notified from this path.
            case "10007":
                m_adParameters[adPlatform][adType].state = AdState.Reward;
                OnAdReward(adPlatform, adType);
                break;
        }
    }

    private void OnSdkInitFailed(AdPlatform sdk)
    {
        Debug.Log(sdk + " init failed!");
        if (this.OnInitError != null)
        {
            OnInitError(sdk);
        }
    }

    /// <summary>
    /// Requests all four ad types as soon as a platform reports init. LoadAd skips any type that
    /// has no registered id.
    /// </summary>
    private void OnSdkInitSuccess(AdPlatform sdk)
    {
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + " Init");
        Debug.Log(sdk + " init success try load ads!");
        LoadAd(sdk, AdType.Banner);
        LoadAd(sdk, AdType.Insert);
        LoadAd(sdk, AdType.Native);
        LoadAd(sdk, AdType.Video);
        if (this.OnInitSuccess != null)
        {
            OnInitSuccess(sdk);
        }
    }

    private void OnAdLoaded(AdPlatform sdk, AdType type)
    {
        Debug.Log(sdk + " " + type + " loaded!");
        if (this.OnLoaded != null)
        {
            OnLoaded(sdk, type);
        }
    }

    private void OnAdPlayed(AdPlatform sdk, AdType type)
    {
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + " Played_" + type);
        Debug.Log(sdk + " " + type + " played!");
        if (this.OnPlayed != null)
        {
            OnPlayed(sdk, type);
        }
    }

    /// <summary>
    /// Retries run for errors one through nine; the tenth error makes the count 10, which is not
    /// below 10, so that error and later ones only notify. The retry is sent before subscribers
    /// run, so a subscriber reading the state sees Requesting.
    /// </summary>
    private void OnAdError(AdPlatform sdk, AdType type)
    {
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + " Error_" + type);
        Debug.Log(sdk + " " + type + " error!");
        m_adParameters[sdk][type].errorCount += 1f;
        if (m_adParameters[sdk][type].errorCount < 10f)
        {
            LoadAd(sdk, type);
        }

        if (this.OnError != null)
        {
            OnError(sdk, type);
        }
    }

    /// <summary>
    /// Reloads after every cancel, with no counter, unlike errors.
    /// </summary>
    private void OnAdCancel(AdPlatform sdk, AdType type)
    {
        Debug.Log(sdk + " " + type + " cancel!");
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + " Cancel_" + type);
        LoadAd(sdk, type);
        if (this.OnCancel != null)
        {
            OnCancel(sdk, type);
        }
    }

    private void OnAdClick(AdPlatform sdk, AdType type)
    {
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + " Clicked_" + type);
        Debug.Log(sdk + " " + type + " clicked!");
        if (this.OnClick != null)
        {
            OnClick(sdk, type);
        }
    }

    /// <summary>
    /// Neither reward nor played triggers a reload. The next GetPriority call for the type does,
    /// because the state is no longer Loaded.
    /// </summary>
    private void OnAdReward(AdPlatform sdk, AdType type)
    {
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + " Reward_" + type);
        Debug.Log(sdk + " " + type + " clicked!");
        if (this.OnReward != null)
        {
            OnReward(sdk, type);
        }
    }

    /// <summary>
    /// Walks m_sdklist in order and returns the first initialized platform whose slot is Loaded.
    /// Each platform passed over on the way gets a LoadAd call, so a show attempt also refills.
    /// Example: with list [A, B], A Requesting and B Loaded, it returns B and calls LoadAd on A,
    /// which LoadAd then skips.
    /// </summary>
    private AdPlatform GetPriority(AdType adtype)
    {
        string key = "Ads" + adtype.ToString();
        List<AdPlatform> list = new List<AdPlatform>();
        AdPlatform result = AdPlatform.none;
        // If no platform has initialized, it returns none at once without requesting any loads.
        if (m_sdkParameters.Values.Count((SdkParameter p) => p.hasinit) == 0)
        {
            Debug.LogError("No adsdk init success please check it!");
            return result;
        }
        list = m_sdklist;
        foreach (AdPlatform item in list)
        {
            if (m_sdkParameters.ContainsKey(item) && m_sdkParameters[item].hasinit && m_adParameters[item].ContainsKey(adtype))
            {
                if (m_adParameters[item][adtype].state == AdState.Loaded)
                {
                    result = item;
                    break;
                }

                Debug.Log("GetPriority:" + item + "  " + adtype + "  " + m_adParameters[item][adtype].state);
                LoadAd(item, adtype);
            }
        }

        return result;
    }

    /// <summary>
    /// All load requests pass through here. The time and the Requesting state are stamped before
    /// the plugin call, so a repeated call before any answer is skipped. m_adParameters[sdk] is
    /// indexed directly, so the platform needs registered ad ids.
    /// </summary>
    private void LoadAd(AdPlatform sdk, AdType adtype)
    {
        if (m_sdkParameters.ContainsKey(sdk) && m_adParameters[sdk].ContainsKey(adtype))
        {
            // A request that has gone more than 30 seconds without an answer is treated as lost:
            // its state drops back to None so a new load can be sent. Example: request sent at
            // 100s, checked at 131s, 31 > 30, so it reloads. A Loaded state is kept however old
            // it is.
            if (m_adParameters[sdk][adtype].state == AdState.Requesting && Timer.GetSysTimeSinceStartUp() - m_adParameters[sdk][adtype].requestStartTime > 30f)
            {
                m_adParameters[sdk][adtype].state = AdState.None;
            }

            // A load after None, Click, Played, Cancel, Error or Reward does go out.
            if (m_adParameters[sdk][adtype].state == AdState.Requesting || m_adParameters[sdk][adtype].state == AdState.Loaded)
            {
                Debug.Log("LoadAD:" + sdk + "  " + adtype + "  " + m_adParameters[sdk][adtype].state);
                return;
            }

            Debug.Log("tyr load " + sdk + " " + adtype);
            m_adParameters[sdk][adtype].requestStartTime = Timer.GetSysTimeSinceStartUp();
            m_adParameters[sdk][adtype].state = AdState.Requesting;
            if (adtype == AdType.Banner)
            {
                m_plugin.CallStatic("LoadBanner", sdk.ToString());
            }
            else if (adtype == AdType.Insert)
            {
                m_plugin.CallStatic("LoadInterstitial", sdk.ToString());
            }
            else if (adtype == AdType.Native)
            {
                m_plugin.CallStatic("LoadNative", sdk.ToString());
            }
            else if (adtype == AdType.Video)
            {
                m_plugin.CallStatic("LoadVideo", sdk.ToString());
            }
        }
    }

    /// <summary>
    /// True if any platform in m_sdklist has this type in the given state. It is always false
    /// before Init, because the list is empty then.
    /// </summary>
    public bool FindState(AdType adtype, AdState state)
    {
        foreach (AdPlatform key in m_sdklist)
        {
            if (m_adParameters.ContainsKey(key) && m_adParameters[key].ContainsKey(adtype) && m_adParameters[key][adtype].state == state)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks a single platform with no hasinit check.
    /// </summary>
    private bool FindState(AdPlatform platform, AdType adtype, AdState state)
    {
        if (m_adParameters.ContainsKey(platform) && m_adParameters[platform].ContainsKey(adtype) && m_adParameters[platform][adtype].state == state)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs only on Android and only while m_plugin is null, and it fixes the platform list to one
    /// entry regardless of what was registered. It throws unless both setters were called first.
    /// Each platform found in both dictionaries becomes one JSON object holding appid, appkey, the
    /// lowercase sdk name, a debug flag from ServerFlag, and one lowercase ad-type key per
    /// registered id.
    /// </summary>
    public void Init()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (m_plugin == null)
            {
                this.m_sdklist = new List<AdPlatform>
                {
                    AdPlatform.upltv
                };
                if (m_sdklist.Count > 0)
                {
                    if (m_sdkParameters.Count == 0)
                    {
                        throw new Exception("landetro ads need set appid please call TelviDor.Instance.SetAppId");
                    }

                    if (m_adParameters.Count == 0)
                    {
                        throw new Exception("landetro ads need set advertisement id please call TelviDor.Instance.SetAdvertisementId");
                    }

                    JArray jArray = new JArray();
                    foreach (AdPlatform item in m_sdklist)
                    {
                        if (m_sdkParameters.ContainsKey(item) && m_adParameters.ContainsKey(item))
                        {
                            JObject jObject = new JObject();
                            jObject["appid"] = m_sdkParameters[item].appid;
                            jObject["appkey"] = m_sdkParameters[item].appkey;
                            jObject["sdk"] = item.ToString().ToLower();
                            jObject["debug"] = ServerFlag.Instance.GetStringFlag("AdsDebug");
                            foreach (AdType key in m_adParameters[item].Keys)
                            {
                                jObject[key.ToString().ToLower()] = m_adParameters[item][key].AdId;
                            }

                            jArray.Add(jObject);
                        }
                    }

                    // If currentActivity is null, or a Java class fails before m_plugin is
                    // assigned, m_plugin stays null and Init can be called again. If the plugin's
                    // own Init throws, m_plugin is already set, so later Init calls only log.
                    try
                    {
                        AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
                        if (androidJavaObject != null)
                        {
                            m_plugin = new AndroidJavaClass("com.landetro.ads.ADManager");
                            m_plugin.CallStatic("Init", androidJavaObject, jArray.ToString(Newtonsoft.Json.Formatting.None));
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:Init Start");
                        }
                        else
                        {
                            Debug.LogError("TelviDor Init Error! currentActivity = null");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("TelviDor Init Error!" + e.Message);
                    }
                }
                else
                {
                    Debug.LogWarning("landetro ads is not open!");
                }

                return;
            }

            Debug.LogError("landetro ads has inited!");
        }
    }

    /// <summary>
    /// Null or empty ids are ignored, so that type is never configured or loaded. The first id for
    /// a platform and type pair wins, and it must be set before Init to be included in the JSON.
    /// </summary>
    public void SetAdvertisementId(AdPlatform sdk, AdType type, string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            if (!m_adParameters.ContainsKey(sdk))
            {
                m_adParameters.Add(sdk, new Dictionary<AdType, AdParameter>());
            }

            if (!m_adParameters[sdk].ContainsKey(type))
            {
                m_adParameters[sdk].Add(type, new AdParameter
                {
                    AdId = id,
                    type = type
                });
            }
        }
    }

    /// <summary>
    /// The first call per platform wins, and appkey defaults to an empty string. It must be called
    /// before Init.
    /// </summary>
    public void SetAppId(AdPlatform sdk, string appId, string appkey = "")
    {
        if (!m_sdkParameters.ContainsKey(sdk))
        {
            m_sdkParameters.Add(sdk, new SdkParameter
            {
                platform = sdk,
                appid = appId,
                appkey = appkey,
                hasinit = false
            });
        }
    }

    /// <summary>
    /// Requests a load on every platform in m_sdklist that has an app id. LoadAd's state gate
    /// decides whether a request is actually sent.
    /// </summary>
    public void LoadInterstitialAd()
    {
        if (!(this.m_plugin == null))
        {
            foreach (AdPlatform item in m_sdklist)
            {
                if (m_sdkParameters.ContainsKey(item))
                {
                    LoadAd(item, AdType.Insert);
                }
            }
        }
    }

    public void LoadBannerAd()
    {
        if (!(this.m_plugin == null))
        {
            foreach (AdPlatform item in m_sdklist)
            {
                if (m_sdkParameters.ContainsKey(item))
                {
                    LoadAd(item, AdType.Banner);
                }
            }
        }
    }

    public void LoadNativeAd()
    {
        if (!(this.m_plugin == null))
        {
            foreach (AdPlatform item in m_sdklist)
            {
                if (m_sdkParameters.ContainsKey(item))
                {
                    LoadAd(item, AdType.Native);
                }
            }
        }
    }

    public void LoadVideoAd()
    {
        if (!(this.m_plugin == null))
        {
            foreach (AdPlatform item in m_sdklist)
            {
                if (m_sdkParameters.ContainsKey(item))
                {
                    LoadAd(item, AdType.Video);
                }
            }
        }
    }

    /// <summary>
    /// Showing does not change the state, which stays Loaded until the plugin reports Played,
    /// Cancel or Error. So two quick calls both pick the same platform. When nothing is loaded
    /// nothing is shown, but GetPriority has already queued loads.
    /// </summary>
    public void ShowInterstitialAd()
    {
        if (!(this.m_plugin == null))
        {
            AdPlatform priority = GetPriority(AdType.Insert);
            Debug.Log("show " + priority + " InterstitialAd");
            if (priority != AdPlatform.none)
            {
                m_plugin.CallStatic("ShowInterstitial", priority.ToString());
            }
        }
    }

    public void ShowBannerAd()
    {
        if (!(this.m_plugin == null))
        {
            AdPlatform priority = GetPriority(AdType.Banner);
            Debug.Log("show " + priority + " Banner");
            if (priority != AdPlatform.none)
            {
                m_plugin.CallStatic("ShowBanner", priority.ToString());
            }
        }
    }

    /// <summary>
    /// Sends a hide to every platform with an app id, because which platform showed the banner is
    /// not recorded.
    /// </summary>
    public void HideBannerAd()
    {
        if (!(this.m_plugin == null))
        {
            foreach (AdPlatform key in m_sdkParameters.Keys)
            {
                m_plugin.CallStatic("HideBanner", key.ToString());
            }
        }
    }

    public void ShowVideoAd()
    {
        if (!(this.m_plugin == null))
        {
            AdPlatform priority = GetPriority(AdType.Video);
            Debug.Log("show " + priority + " Video");
            if (priority != AdPlatform.none)
            {
                m_plugin.CallStatic("ShowRewardVideo", priority.ToString());
            }
        }
    }

    /// <summary>
    /// Shows one chosen platform's ad directly, bypassing list order and the hasinit check. It
    /// returns true once the show call is made, not when the ad plays. If the ad is not Loaded, it
    /// requests one and returns false.
    /// </summary>
    public bool TestAD(AdPlatform platform, AdType adtype)
    {
        if (FindState(platform, adtype, AdState.Loaded))
        {
            if (adtype == AdType.Banner)
            {
                m_plugin.CallStatic("ShowBanner", platform.ToString());
            }
            else if (adtype == AdType.Insert)
            {
                m_plugin.CallStatic("ShowInterstitial", platform.ToString());
            }
            else if (adtype == AdType.Native)
            {
                m_plugin.CallStatic("ShowNative", platform.ToString());
            }
            else if (adtype == AdType.Video)
            {
                m_plugin.CallStatic("ShowRewardVideo", platform.ToString());
            }
            return true;
        }

        LoadAd(platform, adtype);
        return false;
    }

    public void ShowNativeAd()
    {
        if (!(this.m_plugin == null))
        {
            AdPlatform priority = GetPriority(AdType.Native);
            Debug.Log("show " + priority + " Native");
            if (priority != AdPlatform.none)
            {
                m_plugin.CallStatic("ShowNative", priority.ToString());
            }
        }
    }

    /// <summary>
    /// Like HideBannerAd, it hides on every registered platform.
    /// </summary>
    public void HideNativeAd()
    {
        if (!(this.m_plugin == null))
        {
            foreach (AdPlatform key in m_sdkParameters.Keys)
            {
                m_plugin.CallStatic("HideNative", key.ToString());
            }
        }
    }

    /// <summary>
    /// These lifecycle methods forward to the plugin under the exact method names given and do
    /// nothing before Init.
    /// </summary>
    public void onPause()
    {
        if (!(this.m_plugin == null))
        {
            m_plugin.CallStatic("onPause");
        }
    }

    public void onResume()
    {
        if (!(this.m_plugin == null))
        {
            m_plugin.CallStatic("onResume");
        }
    }

    public void onDestory()
    {
        if (!(this.m_plugin == null))
        {
            m_plugin.CallStatic("onDestory");
        }
    }

    /// <summary>
    /// Logs each registered slot's type and current state, grouped per platform in m_sdklist order.
    /// It logs only blank lines before Init.
    /// </summary>
    public void Dump()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(string.Empty);
        foreach (AdPlatform item in m_sdklist)
        {
            if (m_sdkParameters.ContainsKey(item) && m_adParameters.ContainsKey(item))
            {
                stringBuilder.AppendLine("-------------" + item + "--------------");
                foreach (KeyValuePair<AdType, AdParameter> item2 in m_adParameters[item])
                {
                    stringBuilder.AppendLine(item2.Value.type.ToString() + "    " + item2.Value.state);
                }
            }
        }

        stringBuilder.AppendLine(string.Empty);
        Debug.Log(stringBuilder.ToString());
    }
}
