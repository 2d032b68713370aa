using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The game's static data: the settings file "Config" (read when the instance is made, also
/// handed to CustomConfig.Init) and the tables in Resources/Config (level map, blockers, tips, gift bags,
/// items, pay and hard scores, VIP rewards). Table rows are split on tabs and spaces, except the
/// tables that hold names or texts, which are split on tabs only.
/// </summary>
public class CapsConfig
{
    /// <summary>
    /// A row of the "PayScores" or "HardScores" table.
    /// </summary>
    public class ScoreValue
    {
        public float val;
    }

    private static readonly string[] TabOnly = new string[] { "\t" };

    public static readonly string BombEffect = "BombEffect";
    public static readonly string SquareBombEffect = "SquareBombEffect";
    public static readonly string LineDir0BombEffect = "LineDir0BombEffect";
    public static readonly string LineDir1BombEffect = "LineDir1BombEffect";
    public static readonly string ResortInEffect = "ResortInEffect";

    public static CapsConfig Instance { get; private set; }

    /// <summary>
    /// Stages in the level map.
    /// </summary>
    public static int TotalStageCount { get; private set; }

    /// <summary>
    /// The StageType number of each stage (index stage - 1).
    /// </summary>
    public static int[] StageTypeArray { get; private set; }

    /// <summary>
    /// The last stage of each map area.
    /// </summary>
    public static int[] MapAreaEndStageArray { get; private set; }

    /// <summary>
    /// Where the camera stops at the end of each map area; set from "MapAreaEndPosZ" by
    /// CustomConfig.Init.
    /// </summary>
    public static float[] MapAreaEndPoszArray = new float[0];

    public static int MapStartPosZ { get; private set; }

    /// <summary>
    /// Red, green and blue of the fog over the second map area.
    /// </summary>
    public static float[] Map2FogColor { get; private set; }

    /// <summary>
    /// Seconds a flashing grid takes to fade.
    /// </summary>
    public static int GridFlashTime { get; private set; }

    public static int[] ChallengeGold499 { get; private set; }
    public static int[] ChallengeGold999 { get; private set; }
    public static int[] ChallengeGold9999 { get; private set; }
    public static int[] ChallengeGold99999 { get; private set; }

    /// <summary>
    /// Reputation for each challenge rank tier (1, 2, 3, 4, 5, 6-10, 11-20, 21-50, 51-100,
    /// 101-200, below).
    /// </summary>
    public static int[] ChallengeReputation { get; private set; }

    /// <summary>
    /// The reward for passing each challenge level.
    /// </summary>
    public static List<GameRewards> ChallengeStageRewards { get; private set; }

    public static List<BlockData> Blockers { get; private set; }

    /// <summary>
    /// The blockers of each map area, in stage order; blocker n of an area is its "Blocker" + n.
    /// </summary>
    public static List<BlockerData>[] MapBlockers { get; private set; }

    /// <summary>
    /// One tip per blocker, in the order of Blockers.
    /// </summary>
    public static List<StoryData> BlockerTips { get; private set; }

    public static List<StoryData> AreaTips { get; private set; }

    public static List<GiftBag> GiftBags { get; private set; }

    /// <summary>
    /// One entry per PurchasedItem, at the item's number.
    /// </summary>
    public static List<GameItem> GameItems { get; private set; }

    /// <summary>
    /// One entry per PurchasedItemPack, at the pack's number.
    /// </summary>
    public static List<GameItemPack> GameItemPacks { get; private set; }

    public int OpenChallengeStageNum { get; private set; }
    public int OpenActivityStageNum { get; private set; }
    public int OpenDailyRewardsStageNum { get; private set; }
    public int OpenMissionStageNum { get; private set; }

    /// <summary>
    /// 1 when the story bird tells the map area tips.
    /// </summary>
    public int OpenMapStory { get; private set; }

    public int ChallengePetOpenLevel { get; private set; }

    /// <summary>
    /// The stages each challenge level picks from.
    /// </summary>
    public List<List<int>> ChallengeLeve { get; private set; }

    /// <summary>
    /// Seconds a block takes to be eaten.
    /// </summary>
    public float EatTime { get; private set; }

    /// <summary>
    /// Seconds VIP users wait less for a heart.
    /// </summary>
    public int VipReduceGetHeartTime { get; set; }

    private int m_heartInterval;

    /// <summary>
    /// Seconds until the next heart; shorter while the user is VIP.
    /// </summary>
    public int GetHeartInterval
    {
        get
        {
            if (LocalUser.Current.GetVipDays() >= 0)
            {
                return m_heartInterval - VipReduceGetHeartTime;
            }
            return m_heartInterval;
        }
    }

    public Dictionary<PayScores, ScoreValue> PayScoresMap { get; private set; }

    public Dictionary<HardScores, ScoreValue> HardScoresMap { get; private set; }

    /// <summary>
    /// The reward of each VIP day; a VIP purchase lasts as many days as the table has rows.
    /// </summary>
    public List<GameRewards> VipRewardsMap { get; private set; }

    /// <summary>
    /// Reads the settings and the level map; the stage count is needed while the saved user is
    /// loaded, before the loading steps reload the map.
    /// </summary>
    public CapsConfig()
    {
        Instance = this;

        ConfigOperator config = new ConfigOperator("Config");
        config.Read();
        OpenChallengeStageNum = config.GetIntValue("OpenChallengeStageNum");
        OpenActivityStageNum = config.GetIntValue("OpenActivityStageNum");
        OpenDailyRewardsStageNum = config.GetIntValue("OpenDailyRewardsStageNum");
        OpenMissionStageNum = config.GetIntValue("OpenMissionStageNum");
        OpenMapStory = config.GetIntValue("OpenMapStory");
        ChallengePetOpenLevel = config.GetIntValue("ChallengePetOpenLevel");
        EatTime = config.GetFloatValue("EatTime");
        m_heartInterval = config.GetIntValue("GetHeartInterval");
        MapStartPosZ = config.GetIntValue("MapStartPosZ");
        GridFlashTime = config.GetIntValue("GridFlashTime");
        Map2FogColor = ParseStringToFloatArray(config.GetStringValue("Map2FogColor"));
        ChallengeGold499 = LoadConfigArray(config, "ChallengeGold499");
        ChallengeGold999 = LoadConfigArray(config, "ChallengeGold999");
        ChallengeGold9999 = LoadConfigArray(config, "ChallengeGold9999");
        ChallengeGold99999 = LoadConfigArray(config, "ChallengeGold99999");
        ChallengeReputation = LoadConfigArray(config, "ChallengeReputation");

        ChallengeLeve = new List<List<int>>();
        foreach (string pool in config.GetStringValue("ChallengeLevel").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
        {
            ChallengeLeve.Add(new List<int>(ParseStringToIntArray(pool)));
        }

        ChallengeStageRewards = new List<GameRewards>();
        foreach (string rewards in config.GetStringValue("ChallengeStageRewards").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
        {
            ChallengeStageRewards.Add(TranslateStrToRewards(rewards));
        }

        CustomConfig.Init(config);
        LoadLevelMap();
    }

    #region tables

    /// <summary>
    /// Calls onRow with the columns of each row of the table Resources/Config/&lt;name&gt;; columns are
    /// split on tabs and spaces unless other separators are given.
    /// </summary>
    public static void LoadConfigFile(string name, Action<string[]> onRow, string[] separators = null)
    {
        ForEachRow(ConfigOperator.LoadText(name), separators, onRow);
    }

    private static void ForEachRow(string text, string[] separators, Action<string[]> onRow)
    {
        List<string[]> rows = new ConfigOperator().ReadTextTable(text, separators ?? new string[] { "\t", " " });
        foreach (string[] row in rows)
        {
            onRow(row);
        }
    }

    /// <summary>
    /// "LevelMap" rows: stage, StageType name, map area (from 1).
    /// </summary>
    public void LoadLevelMap()
    {
        List<int> types = new List<int>();
        List<int> areaEnds = new List<int>();
        LoadConfigFile("LevelMap", (values) =>
        {
            int stage = ParseInt(values[0]);
            int area = ParseInt(values[2]);
            types.Add((int)(StageType)Enum.Parse(typeof(StageType), values[1]));
            while (areaEnds.Count < area)
            {
                areaEnds.Add(stage);
            }
            areaEnds[area - 1] = Math.Max(areaEnds[area - 1], stage);
        });
        StageTypeArray = types.ToArray();
        MapAreaEndStageArray = areaEnds.ToArray();
        TotalStageCount = StageTypeArray.Length;
    }

    /// <summary>
    /// "Blockers" rows: stage after which the map is blocked, stars needed, friends needed.
    /// </summary>
    public void LoadBlockerDatas()
    {
        List<BlockData> blockers = new List<BlockData>();
        LoadConfigFile("Blockers", (values) =>
        {
            blockers.Add(new BlockData
            {
                Stage = ParseInt(values[0]),
                UnLockStar = ParseInt(values[1]),
                UnLockUser = ParseInt(values[2]),
            });
        });
        blockers.Sort((a, b) => a.Stage.CompareTo(b.Stage));

        List<BlockerData>[] mapBlockers = new List<BlockerData>[MapAreaEndStageArray.Length];
        for (int i = 0; i < mapBlockers.Length; i++)
        {
            mapBlockers[i] = new List<BlockerData>();
        }
        foreach (BlockData blocker in blockers)
        {
            int area = Array.FindIndex(MapAreaEndStageArray, end => blocker.Stage <= end);
            if (area >= 0)
            {
                mapBlockers[area].Add(new BlockerData { Stage = blocker.Stage });
            }
        }
        Blockers = blockers;
        MapBlockers = mapBlockers;
    }

    /// <summary>
    /// "BlockerTips" rows (tab separated): blocker stage, text.
    /// </summary>
    public void LoadBlockerTips()
    {
        BlockerTips = LoadStories("BlockerTips");
    }

    /// <summary>
    /// "AreaTips" rows (tab separated): map area (from 1), text; an area may have several.
    /// </summary>
    public void LoadAreaTips()
    {
        AreaTips = LoadStories("AreaTips");
    }

    private static List<StoryData> LoadStories(string name)
    {
        List<StoryData> stories = new List<StoryData>();
        LoadConfigFile(name, (values) =>
        {
            stories.Add(new StoryData { BlockStage = ParseInt(values[0]), Content = values[1] });
        }, TabOnly);
        return stories;
    }

    /// <summary>
    /// The story told after the blocker at the stage is passed, or null if it has none.
    /// </summary>
    public static StoryData GetAfterBlockData(int stage)
    {
        if (BlockerTips == null)
        {
            return null;
        }
        return BlockerTips.Find(p => p.BlockStage == stage);
    }

    /// <summary>
    /// "GiftBags" rows (tab separated): Id, Name, type, PayType, PayIndex, Price, PayPrice,
    /// Discount (comma list), BuyCount, Order, rewards. Reads the given text instead of the
    /// shipped table when it is not null.
    /// </summary>
    public void LoadGiftBag(string text)
    {
        List<GiftBag> bags = new List<GiftBag>();
        ForEachRow(text ?? ConfigOperator.LoadText("GiftBags"), TabOnly, (values) =>
        {
            bags.Add(new GiftBag
            {
                Id = ParseInt(values[0]),
                Name = values[1],
                type = ParseInt(values[2]),
                PayType = ParseInt(values[3]),
                PayIndex = ParseInt(values[4]),
                Price = ParseFloat(values[5]),
                PayPrice = ParseFloat(values[6]),
                Discount = ParseStringToFloatArray(values[7]),
                BuyCount = ParseInt(values[8]),
                Order = ParseInt(values[9]),
                Rewards = TranslateStrToRewards(values[10]),
            });
        });
        GiftBags = bags;
    }

    /// <summary>
    /// "GameItems" rows: item name, price, unlock stage, in store (0/1), store order, usable in
    /// the bag (0/1); "GameItemPacks" rows: pack name, coins, pay index, price, rewards. Items
    /// without a row get an entry that costs nothing and is always unlocked.
    /// </summary>
    public void LoadItems()
    {
        GameItem[] items = new GameItem[(int)PurchasedItem.ENUM_END];
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = new GameItem { Item = (PurchasedItem)i };
        }
        LoadConfigFile("GameItems", (values) =>
        {
            PurchasedItem item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), values[0]);
            items[(int)item] = new GameItem
            {
                Item = item,
                Price = ParseInt(values[1]),
                UnLockStage = ParseInt(values[2]),
                IsStore = values[3] == "1",
                StoreOrder = ParseInt(values[4]),
                UseInBag = values[5] == "1",
            };
        });
        GameItems = new List<GameItem>(items);

        GameItemPack[] packs = new GameItemPack[(int)PurchasedItemPack.None];
        LoadConfigFile("GameItemPacks", (values) =>
        {
            PurchasedItemPack pack = (PurchasedItemPack)Enum.Parse(typeof(PurchasedItemPack), values[0]);
            packs[(int)pack] = new GameItemPack
            {
                Coin = ParseInt(values[1]),
                PayIndex = ParseInt(values[2]),
                Price = ParseFloat(values[3]),
                items = TranslateStrToRewards(values[4]),
            };
        });
        GameItemPacks = new List<GameItemPack>(packs);
    }

    public static int GetItemPrice(PurchasedItem item)
    {
        return GameItems[(int)item].Price;
    }

    /// <summary>
    /// "PayScores" rows: PayScores name, value.
    /// </summary>
    public void LoadPayScores()
    {
        PayScoresMap = LoadScores<PayScores>("PayScores");
    }

    /// <summary>
    /// "HardScores" rows: HardScores name, value.
    /// </summary>
    public void LoadHardScores()
    {
        HardScoresMap = LoadScores<HardScores>("HardScores");
    }

    private static Dictionary<T, ScoreValue> LoadScores<T>(string name) where T : struct
    {
        Dictionary<T, ScoreValue> map = new Dictionary<T, ScoreValue>();
        LoadConfigFile(name, (values) =>
        {
            map[(T)Enum.Parse(typeof(T), values[0])] = new ScoreValue { val = ParseFloat(values[1]) };
        });
        return map;
    }

    /// <summary>
    /// "VipRewards" rows: day (from 1), rewards.
    /// </summary>
    public void LoadVIPRewardsMap()
    {
        List<GameRewards> rewards = new List<GameRewards>();
        LoadConfigFile("VipRewards", (values) =>
        {
            int day = ParseInt(values[0]);
            while (rewards.Count < day)
            {
                rewards.Add(new GameRewards());
            }
            rewards[day - 1] = TranslateStrToRewards(values[1]);
        });
        VipRewardsMap = rewards;
    }

    #endregion

    #region parsing

    /// <summary>
    /// The comma-separated numbers of the setting, e.g. "1,5,10".
    /// </summary>
    public static int[] LoadConfigArray(ConfigOperator config, string key)
    {
        return ParseStringToIntArray(config.GetStringValue(key));
    }

    /// <summary>
    /// "1,5,10" gives {1, 5, 10}; an empty string gives an empty array.
    /// </summary>
    public static int[] ParseStringToIntArray(string text)
    {
        return Array.ConvertAll(SplitList(text), ParseInt);
    }

    private static float[] ParseStringToFloatArray(string text)
    {
        return Array.ConvertAll(SplitList(text), ParseFloat);
    }

    private static string[] SplitList(string text)
    {
        return text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static int ParseInt(string text)
    {
        return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
    }

    private static float ParseFloat(string text)
    {
        return float.Parse(text.Trim(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads rewards written as comma-separated entries: "Gold:100", "PetPoint:5", "Gift:28"
    /// (a gift bag id) or "Item:ItemInGame_Hammer:2", optionally with the hours the item lasts
    /// ("Item:ItemInGame_Hammer:2:24"). An empty string gives no rewards; a malformed entry
    /// throws.
    /// </summary>
    public static GameRewards TranslateStrToRewards(string text)
    {
        GameRewards rewards = new GameRewards();
        foreach (string entry in SplitList(text))
        {
            string[] parts = entry.Trim().Split(':');
            GameRewards.RewardValue value = new GameRewards.RewardValue();
            value.Type = (GameRewardType)Enum.Parse(typeof(GameRewardType), parts[0]);
            if (value.Type == GameRewardType.Item)
            {
                value.ItemId = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), parts[1]);
                value.Value = ParseInt(parts[2]);
                if (parts.Length > 3)
                {
                    value.TimeLimit = ParseInt(parts[3]);
                }
            }
            else
            {
                value.Value = ParseInt(parts[1]);
            }
            rewards.Items.Add(value);
        }
        return rewards;
    }

    #endregion
}
