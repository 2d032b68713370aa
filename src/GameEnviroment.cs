/*
 * Scene component that holds build and runtime configuration, read by other code through the
 * static Instance. It covers ad unit ids, SDK keys and switches, and feature toggles. The
 * constructor sets Instance and forces OffLineMode to true, and Start sets it to true again, so
 * the inspector value does not survive. OnValidate derives LibPath and ProjectPath from the data
 * path when the component is edited. The SDK and channel helpers at the end return empty strings
 * or false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
/// <summary>
/// 这个脚本 手动生成
/// </summary>
public class GameEnviroment : MonoBehaviour 
{
	/// <summary>
	/// Set in the constructor, so it points at the most recently constructed component, even before
	/// Unity calls Awake or Start.
	/// </summary>
	public static GameEnviroment Instance;
	[NonSerialized] private string m_languageStr;
	public int EffectLevel = 1;
	public bool UseUnityAds = true;

    /// 发布游戏的时候 把这个key配置成假key
    public string AD_VideoId;
    public string AD_BannerId;
    public string AD_InsertId;
    public string AD_NativeId;

    public Language CurLanguage;
	public bool UseRewardCode = false;
	public string TA_AppId;
	public string KochavaAppKey;
	public string AppUrl;
	public string FbUrl;
	public string FbAppLink;
	public string RateUrl;
	public string AppsFlyerKey;
	public string AdjustId = string.Empty;
	public bool AdjustProductionMode = true;
	public string FacebookHeartId;
	public bool UseShaderEffects = false;
	public bool OpenDevModeOnMobile = false;
	public bool DisableRandom = false;
	public bool UseChallenge = true;
	public string BuildName;
	public string ServerName;
	public string GA_GameKey;
	public string GA_SecretKey;
	public string LibPath = string.Empty;
	public string ProjectPath = string.Empty;
	public int AddExtraSteps = 0;
	public bool EnableGA;
	public bool EnableTD = false;
	public bool EnableUMeng;
	public bool EnableAdjust;
	public bool EnableRecordInit;
	public bool BirdFlyAnimation = true;

	public bool UseSms;

	public bool TestAD = false;
	public bool FastEnter = false;
	public bool EnableBugly;
	public string BuglyKey;
	public string UMengAppKey;
	public string ChannelName;
	public bool VictoryFailAnimation;
	public bool EnableFreeHeart;
	public bool EnableRiddleStage = false;
	public int TestRiddleStage = 0;
	public bool TestTimeStage = false;
	public int TestVersionStageCount = 0;
	public int HideStore = 0; // 0:UI 1:Win 2:Match

	public bool PaymentPointUploadToServer = false;
	
	public bool OpenBigBlockGame = false; // 开启大块的整局游戏
	public bool UseSDKQuit = false; // 开启SDK退出游戏框 关闭这个就用游戏内窗口
	public SkinName CurSkin; //皮肤的类型

	public bool EnableAsyncOperation = true; // 开启异步下载
	
	
	/// <summary>
	/// 0119 新增
	/// 是否离线挑战模式
	/// </summary>
	public bool OffLineMode;

	/// 添加第五步
	public bool OpenAddOneStep = false;

	public string Currency = "CNY";
	public List<string> ChannelPaymentIds = new List<string>();
	/// <summary>
	/// 大图原生广告的开关
	/// </summary>
	public bool useLoginUI = true;

	/// <summary>
	/// 大图流程的开关
	/// </summary>
	public bool useComic = true;

	public bool OpenGiftGuide = false;

	public bool OpenTimeStage = false;
	public bool OpenGift = true;

	public bool useMiniMap = true;
	public float PurchaseRemoveAds = 4.99f;
	public bool PurchaseExtraHeart = true;
	
	public bool EnableStarterPack = true;

    public bool EnableMoveWhenDroping = true;

	public bool ABTestIncreaseIAP = false;

        
	public int BlockerSelectorWidth;

	public GameEnviroment()
	{
		Instance = this;
		// Set right after Instance so the flag is already true before Start runs; Start sets it
		// again later.
		Instance.OffLineMode = true;
	}

	public void OnValidate() 
	{
		// Removes "ClientProject/Assets" from the data path. For example,
		// C:/Work/ClientProject/Assets becomes C:/Work/, which gives LibPath C:/Work/Libs\. If
		// that text is absent, the full data path is kept.
		string str = Application.dataPath.Replace("ClientProject/Assets", string.Empty);
		LibPath = str + "Libs\\";
		ProjectPath = str;
	}

	void Start()
	{
        Instance.OffLineMode = true;
	}

	#region 基础方法
	[HideInInspector]
	public string LanguageStr
	{
		get
		{
			// Lazy cache: the first read stores CurLanguage's name. Later changes to CurLanguage
			// are not seen until the setter is given null or an empty string.
			if(string.IsNullOrEmpty(m_languageStr))
			{
				m_languageStr = CurLanguage.ToString();
			}
			
			return m_languageStr;
		}
		
		set
		{
			m_languageStr = value;
		}
	}
    #endregion

    public void OpenMarket()
    {
		GGManager.Log("OpenMarket");
	}
	public string GetChannelName()
	{
		return "";
	}
	public bool CheckIsSDK(string sdk)
	{
		// Compares against GetSDKName; a null sdk argument gives false, because Equals with null
		// returns false.
		return GetSDKName().Equals(sdk);
	}
	public string GetSDKName()
	{
		return "";
	}
	

	public bool IsSmsMode()
	{	
		return false;
	}

	public string GetMetaStringAndroid(string key)
	{
		return "";
	}
}
