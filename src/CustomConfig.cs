/// <summary>
/// Holds game-wide tuning values as statics and fills them from configuration in Init. Init reads
/// scalar values from the passed config, and activity-mission values from its own ConfigOperator
/// for the "ActivityMissionConfig" source. Array and reward lists come through CapsConfig helpers
/// and LoadRewards. Init also writes outside this class, setting
/// CapsConfig.Instance.VipReduceGetHeartTime, CapsConfig.MapAreaEndPoszArray and the GameUtil block
/// sizes, so those hold config values only after Init has run. Fields with initializers keep them
/// until Init overwrites them, and fields Init never assigns keep them for good.
/// </summary>
public class CustomConfig
{
	public static int clientVersionNumber = 263151;

	public static string VersionString = 263151.ToString();

	public static string GAVersion = "2.6.3151";

	public static string ProjectCode = "birdmatch";

	public static float CreateBlockInterval = 0.23f;

	/// <summary>
	/// Init does not read DragFailedAnimTime, AutoMoveDuration or the three effect timing fields
	/// below, so these initializers are their values.
	/// </summary>
	public static float DragFailedAnimTime = 0.58f;

	public static float AutoMoveDuration = 0.4f;

	public static float BirdScale = 1f;

	public static float CreamScale = 1f;

	public static int BirdHatLevel = 999;

	public static int Add5StepStageNum = 0;

	public static int Add5StepTime = 0;

	public static int PreGameItemHintLevelFailTime;

	public static float Line_BingBomb_EffectInterval = 0.05f;

	public static float EffectSquareDirBigTime = 0.9f;

	public static float SquareBombEffectInterval = 0.1f;

	/// <summary>
	/// This is the prefix of the per-color eat effect. GameEffect.InitRes pools it as this name
	/// plus a color number, such as "EatEffectColor3".
	/// </summary>
	public static readonly string EatEffect = "EatEffectColor";

	public static readonly string EatEffectExploded = "EatEffectBlack";

	public static int[] ChallengeScorePassStage;

	public static int[] LevelPassGiftStage;

	public static int NewPlayerGiftFreeHeartTime;

	public static int[] FirstPassStageGetEggNum;

	public static int[] First3StarStageGetEggNum;

	public static int[] LukyDrawGold;

	public static int LukyDrawStartSpeed;

	public static int LuckyDrawAccelerate;

	public static int OpenGiftStage;

	public static int[] LocalChallengeStage;

	public static int OpenLevelCommentStage = 0;

	public static int PositiveLevelCommentStage;

	public static int GuildRewardEndStage;

	public static GameRewards[] GuildReward;

	public static int[] MapGuildRewardStars;

	/// <summary>
	/// Starts null and stays so until Init fills it from the "MapGuildReward" key.
	/// </summary>
	public static GameRewards[] MapGuildReward = null;

	public static int OpenQuitGameSecondConfirmStage;

	public static int OpenTreeStage;

	public static int TreeWateringCost;

	public static int TreeWateringGoldBottleRate;

	public static float TreeWateringGoldBottleExistTime;

	public static float TreeWateringItemExistTime;

	public static int TreeWateringOperationTime;

	public static int TreeWateringBottleReduceTime;

	public static int TreeRebirthCost;

	public static int[] PopGiftBagFinishStages;

	public static int[] PopSortedGiftBagStage;

	public static int PopSortedNewPlayerGiftBag;

	public static int OpenActivityPhoneFareStage;

	public static int OpenHudMapButtonStage;

	public static int[] GiftBagNewPlayer;

	public static int[] GiftBagNormal;

	public static int[] GiftBagVIP;

	public static GameRewards ActivityMissionRewards;

	public static int ActivityMissionRewardOrPhoneFare;

	public static int ActivityMissionPhoneFare;

	public static string ActivityMissionTitle;

	public static string[] ActivityMissionDesc;

	public static string ActivityMissionImgUrl;

	public static void Init(ConfigOperator config)
	{
		// Activity-mission values come from this separate source, and Read is called before any of
		// its Get calls.
		ConfigOperator configOperator = new ConfigOperator("ActivityMissionConfig");
		configOperator.Read();
		CreateBlockInterval = config.GetFloatValue("CreateBlockInterval");
		BirdScale = config.GetFloatValue("BirdScale");
		CreamScale = config.GetFloatValue("CreamScale");
		BirdHatLevel = config.GetIntValue("BirdHatLevel");
		Add5StepStageNum = config.GetIntValue("Add5StepStageNum");
		Add5StepTime = config.GetIntValue("Add5StepTime");
		PreGameItemHintLevelFailTime = config.GetIntValue("PreGameItemHintLevelFailTime");
		NewPlayerGiftFreeHeartTime = config.GetIntValue("NewPlayerGiftFreeHeartTime");
		// Array-valued keys go through CapsConfig.LoadConfigArray, which turns one config entry
		// into an int array.
		FirstPassStageGetEggNum = CapsConfig.LoadConfigArray(config, "FirstPassStageGetEggNum");
		First3StarStageGetEggNum = CapsConfig.LoadConfigArray(config, "First3StarStageGetEggNum");
		LukyDrawGold = CapsConfig.LoadConfigArray(config, "LukyDrawGold");
		LukyDrawStartSpeed = config.GetIntValue("LukyDrawStartSpeed");
		LuckyDrawAccelerate = config.GetIntValue("LuckyDrawAccelerate");
		OpenGiftStage = config.GetIntValue("OpenGiftStage");
		OpenLevelCommentStage = config.GetIntValue("OpenLevelCommentStage");
		PositiveLevelCommentStage = config.GetIntValue("PositiveLevelCommentStage");
		GuildRewardEndStage = config.GetIntValue("GuildRewardEndStage");
		MapGuildRewardStars = CapsConfig.LoadConfigArray(config, "MapGuildRewardStars");
		OpenQuitGameSecondConfirmStage = config.GetIntValue("OpenQuitGameSecondConfirmStage");
		OpenTreeStage = config.GetIntValue("OpenTreeStage");
		TreeWateringCost = config.GetIntValue("TreeWateringCost");
		TreeWateringGoldBottleRate = config.GetIntValue("TreeWateringGoldBottleRate");
		TreeWateringGoldBottleExistTime = config.GetFloatValue("TreeWateringGoldBottleExistTime");
		TreeWateringItemExistTime = config.GetFloatValue("TreeWateringItemExistTime");
		TreeWateringOperationTime = config.GetIntValue("TreeWateringOperationTime");
		TreeWateringBottleReduceTime = config.GetIntValue("TreeWateringBottleReduceTime");
		TreeRebirthCost = config.GetIntValue("TreeRebirthCost");
		// This value is stored on the CapsConfig instance rather than here.
		CapsConfig.Instance.VipReduceGetHeartTime = config.GetIntValue("VipReduceGetHeartTime");
		PopGiftBagFinishStages = CapsConfig.LoadConfigArray(config, "PopGiftBagFinishStages");
		PopSortedGiftBagStage = CapsConfig.LoadConfigArray(config, "PopSortedGiftBagStage");
		PopSortedNewPlayerGiftBag = config.GetIntValue("PopSortedNewPlayerGiftBag");
		OpenActivityPhoneFareStage = config.GetIntValue("OpenActivityPhoneFareStage");
		OpenHudMapButtonStage = config.GetIntValue("OpenHudMapButtonStage");
		ActivityMissionRewardOrPhoneFare = configOperator.GetIntValue("ActivityMissionRewardOrPhoneFare");
		ActivityMissionPhoneFare = configOperator.GetIntValue("ActivityMissionPhoneFare");
		ActivityMissionTitle = configOperator.GetStringValue("ActivityMissionTitle");
		ActivityMissionImgUrl = configOperator.GetStringValue("ActivityMissionImgUrl");
		// Block dimensions go straight into GameUtil, with separate pairs under the keys ending in
		// 9 and 10.
		GameUtil.BlockWidth = config.GetFloatValue("BlockWidth");
		GameUtil.BlockHeight = config.GetFloatValue("BlockHeight");
		GameUtil.BlockWidth9 = config.GetFloatValue("BlockWidth9");
		GameUtil.BlockHeight9 = config.GetFloatValue("BlockHeight9");
		GameUtil.BlockWidth10 = config.GetFloatValue("BlockWidth10");
		GameUtil.BlockHeight10 = config.GetFloatValue("BlockHeight10");
		ChallengeScorePassStage = CapsConfig.LoadConfigArray(config, "ChallengeScorePassStage");
		LevelPassGiftStage = CapsConfig.LoadConfigArray(config, "LevelPassGiftStage");
		LocalChallengeStage = CapsConfig.LoadConfigArray(config, "LocalChallengeStage");
		GiftBagNewPlayer = CapsConfig.LoadConfigArray(config, "GiftBagNewPlayer");
		GiftBagNormal = CapsConfig.LoadConfigArray(config, "GiftBagNormal");
		GiftBagVIP = CapsConfig.LoadConfigArray(config, "GiftBagVIP");
		GuildReward = LoadRewards(config, "GuildReward");
		MapGuildReward = LoadRewards(config, "MapGuildReward");
		// The activity reward string is converted with the same TranslateStrToRewards used for
		// each piece in LoadRewards.
		ActivityMissionRewards = CapsConfig.TranslateStrToRewards(configOperator.GetStringValue("ActivityMissionRewards"));
		// A comma-separated list such as "1.5,3,7.25" becomes {1.5, 3, 7.25}. An empty or null
		// value leaves the existing array untouched.
		string stringValue = config.GetStringValue("MapAreaEndPosZ");
		if (!string.IsNullOrEmpty(stringValue))
		{
			string[] array = stringValue.Split(',');
			CapsConfig.MapAreaEndPoszArray = new float[array.Length];
			for (int i = 0; i < CapsConfig.MapAreaEndPoszArray.Length; i++)
			{
				// Parsed with the invariant culture, so '.' is the decimal separator.
				CapsConfig.MapAreaEndPoszArray[i] = System.Convert.ToSingle(array[i], System.Globalization.CultureInfo.InvariantCulture);
			}
		}
		// There are always three entries, read from the keys ActivityMissionDesc1 to
		// ActivityMissionDesc3.
		ActivityMissionDesc = new string[3];
		for (int j = 0; j < 3; j++)
		{
			ActivityMissionDesc[j] = configOperator.GetStringValue("ActivityMissionDesc" + (j + 1));
		}
	}

	/// <summary>
	/// Splits the value at '|' and converts each piece with CapsConfig.TranslateStrToRewards,
	/// keeping order. "a|b" yields two rewards, and a value without '|' yields one.
	/// </summary>
	private static GameRewards[] LoadRewards(ConfigOperator config, string key)
	{
		string[] array = config.GetStringValue(key).Split('|');
		GameRewards[] array2 = new GameRewards[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array2[i] = CapsConfig.TranslateStrToRewards(array[i]);
		}
		return array2;
	}
}
