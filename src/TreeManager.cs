/*
 * Runs a layered upgrade tree. On each layer the player picks leaf 0 or 1 once total stars reach
 * 50 per layer, and each leaf lists 1-based ids of functions from the "Tree" config. Passive
 * functions are tallied when the leaf is picked and summed into effect values that callers query.
 * GetItem and TimedItem slots are claimed later, and timed ones can be claimed again after a
 * cooldown. Claimed slots, claim times and tallies live in a set and dictionaries, are mirrored as
 * comma strings in LocalUser and DB, and are rebuilt from those strings by RefreshState.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System;

public class TreeManager
{
    /// <summary>
    /// The numeric values are the indexes ReadConfig walks. Max is the count of real types and is
    /// never mapped from a config name.
    /// </summary>
    public enum TreeFunctionType
    {
        TimedItem = 0,			// 定时获得化妆品
        ReduceHeartTime = 1,	// 减少体力领取时间
        PlusHeartLimit = 2,		// 增加体力上限
        PlusScore = 3,			// 增加所有颜色基础得分
        PlusChallengeScore = 4,	// 挑战关额外奖励的得分和联动得分
        WateringChance = 5,		// 增加浇水机会
        ReduceRewardTime = 6,	// 减少等待时间
        TreeStage = 7,			// 增加树龄
        PlusChallengeStep = 8,	// 增加新挑战关卡步数
        PlusStep = 9,			// 提升开局步数
        PlusColorScore = 10,	// 增加某颜色方块得分
        PlusChallengePetpointReward = 11,	// 增加新挑战关卡的收集的萌宠奖励
        GetItem = 12,			// 一次性获得化妆品
        PlusAddStep = 13,		// 付费达到0不出炸弹行动后增加步数
        GenerateBombAfterBombItemUsed = 14,	//大炸弹道具使用后生成一个三消大炸弹
        Max = 15,
    }

    /// <summary>
    /// Length of the selected and rebirth arrays loaded from DB, so it bounds the layer numbers
    /// those arrays can index.
    /// </summary>
    public const int STATE_MAX = 30;

    /// <summary>
    /// Position in this list follows config row order. Leaf reward ids are 1-based positions here,
    /// so id 1 is element 0.
    /// </summary>
    private List<TreeFunction> m_treeFunctions = new List<TreeFunction>();
    public List<TreeFunction> TreeFunctions { get { return m_treeFunctions; } private set { } }

    /// <summary>
    /// One entry per "TreeReward" row, indexed by layer; [0] holds the function ids of leaf 0 and
    /// [1] those of leaf 1.
    /// </summary>
    private List<int[][]> m_treeRewards = new List<int[][]>();
    public List<int[][]> TreeRewards { get { return m_treeRewards; } private set { } }

    /// <summary>
    /// Claimed slots, stored as flattened keys from GetRewardStateIndex. Passive slots are added at
    /// selection, item slots when claimed.
    /// </summary>
    private HashSet<int> m_rewardState = new HashSet<int>();
    /// <summary>
    /// Last claim time per slot key, used as the start of a timed item's cooldown.
    /// </summary>
    private Dictionary<int, DateTime> m_rewardTime = new Dictionary<int, DateTime>();
    /// <summary>
    /// Maps a zero-based function index to the number of times it was gained; this is the only
    /// input RefreshFunctionEffects sums.
    /// </summary>
    private Dictionary<int, int> m_functionState = new Dictionary<int, int>();

    /// <summary>
    /// Summed effect per function type, rebuilt from m_functionState. Types never gained are absent
    /// and read as 0.
    /// </summary>
    private Dictionary<TreeFunctionType, int> m_functionEffect = new Dictionary<TreeFunctionType, int>();

    public struct SPlushChallengeStep
    {
        public int stage;
        public int step;
    }

    /// <summary>
    /// Not summed: RefreshFunctionEffects sets it from a gained PlusChallengeStep function, so with
    /// several, the last one enumerated wins.
    /// </summary>
    public SPlushChallengeStep PlusChallengeStep = new SPlushChallengeStep();

    /// <summary>
    /// Extra score per block color, indexed by color value minus 1.
    /// </summary>
    private int[] m_plusColorScore = new int[6];

    public bool IsGenerateBombAfterBombItemUsed { get; private set; }
     
    /// <summary>
    /// One config row. Its type decides how param is read, e.g. TimedItem uses param[0] as cooldown
    /// hours and param[1] as the repeat claim amount.
    /// </summary>
    public struct TreeFunction
    {
        public TreeFunctionType type;
        public int[] param;
        public GameRewards rewards;
    }

    /// <summary>
    /// A weighted entry for the watering draw; reward stays null when the config names "none".
    /// </summary>
    private struct WarteringItem
    {
        public int rate;
        public GameRewards reward;
    }

    private List<WarteringItem> m_warteringItems = new List<WarteringItem>();
    /// <summary>
    /// Sum of all rates, used as the exclusive upper bound of the random draw.
    /// </summary>
    private int m_warteringItemRateTotal;

    public static TreeManager Singleton { get; private set; }

    /// <summary>
    /// Clearing Singleton first lets the constructor accept the new instance, which reloads config
    /// and saved state from scratch.
    /// </summary>
    public static void ReLoad()
    {
        Singleton = null;
        new TreeManager();
    }

    /// <summary>
    /// The instance registers itself before OnCreate, so OnCreate can already call through
    /// Singleton. A second construction without ReLoad throws.
    /// </summary>
    public TreeManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        {
            throw new System.Exception();
        }
    }

    public int CurrentLayer { get { return LocalUser.Current.TreeCurrentLayer; } }

    public int FreeWateringCount { get; private set; }

    private void OnCreate()
    {
        // Config must load first, because RefreshFunctionEffects indexes TreeFunctions with the
        // saved function ids.
        ReadConfig();
        LocalUser.Current.TreeCurrentLayer = DB.GetInt("TreeCurrentLayer");

        LocalUser.Current.TreeSelectedState = DB.GetIntArray("TreeSelectedState", 0, STATE_MAX);
        LocalUser.Current.TreeRebirthState = DB.GetIntArray("TreeRebirthState", 0, STATE_MAX);

        // Strings are copied into LocalUser before RefreshState, which parses them from there.
        LocalUser.Current.TreeRewardState = DB.GetString("TreeRewardState");
        LocalUser.Current.TreeRewardTime = DB.GetString("TreeRewardTime");
        LocalUser.Current.TreeFunctionState = DB.GetString("TreeFunctionState");
        RefreshState();

        // Must follow RefreshState, because it reads the tallies RefreshState rebuilt.
        RefreshFunctionEffects();

        FreeWateringCount = DB.GetInt("TreeFreeWateringCount");
        string last_date = DB.GetString("TreeWateringLastDate");
        // A day change is judged on the short date string of Now(). A new day sets the count to 1
        // plus the WateringChance effect, e.g. effect 2 gives 3 free waterings.
        string t_today = Now().ToShortDateString();
        if (!t_today.Equals(last_date))
        {
            FreeWateringCount = Singleton.GetFunctionEffect(TreeFunctionType.WateringChance) + 1;
            DB.SetString("TreeWateringLastDate", t_today);
            DB.SetInt("TreeFreeWateringCount", FreeWateringCount);
        }
    }


    private void ReadConfig()
    {
        Dictionary<string, TreeFunctionType> typeMap = new Dictionary<string, TreeFunctionType>();

        // Maps each enum name to its value so config rows can name types as text.
        for (int i = 0; i < (int)TreeFunctionType.Max; ++i)
        {
            TreeFunctionType type = (TreeFunctionType)i;
            typeMap.Add(type.ToString(), type);
        }

        CapsConfig.LoadConfigFile("Tree", (values) =>
        {
            TreeFunction tf = new TreeFunction();
            // An unknown name leaves type at its default, TimedItem, because TryGetValue writes
            // the default on failure.
            typeMap.TryGetValue(values[1], out tf.type);

            if (values.Length > 2)
            {
                // The third column is a comma list of ints; a non-number throws from int.Parse and
                // stops the load.
                string[] t_params = values[2].Split(',');
                tf.param = new int[t_params.Length];
                for (int i = 0; i < t_params.Length; ++i)
                {
                    tf.param[i] = int.Parse(t_params[i]);
                }
            }
            if (values.Length > 3)
            {
                tf.rewards = CapsConfig.TranslateStrToRewards(values[3]);
            }
            m_treeFunctions.Add(tf);
        }, null);

        CapsConfig.LoadConfigFile("TreeReward", (values) =>
        {
            // Columns 1 and 2 are the id lists for leaf 0 and leaf 1; row order gives the layer.
            int[][] rewards = new int[2][];
            rewards[0] = CapsConfig.ParseStringToIntArray(values[1]);
            rewards[1] = CapsConfig.ParseStringToIntArray(values[2]);
            m_treeRewards.Add(rewards);
        }, null);

        CapsConfig.LoadConfigFile("TreeWarteringItem", (values) =>
        {
            WarteringItem item = new WarteringItem();
            // Column 0 is the weight, and the running total feeds GetRandWarteringItem.
            item.rate = int.Parse(values[0]);
            if (!values[1].Equals("none"))
            {
                item.reward = CapsConfig.TranslateStrToRewards(values[1]);
            }
            m_warteringItemRateTotal += item.rate;
            m_warteringItems.Add(item);
        }, null);
    }

    /// <summary>
    /// Reads GlobalVars.ServerTime; every cooldown, claim stamp and the daily reset in this class
    /// use this clock.
    /// </summary>
    public System.DateTime Now()
    {
        DateTime dt = GlobalVars.ServerTime;
        return dt;
    }

    /// <summary>
    /// Flattens a slot to one key, e.g. layer 2, leaf 1, index 1 gives 8 + 2 + 1 = 11.
    /// </summary>
    private int GetRewardStateIndex(int layer, int leaf, int index)
    {
        return layer * 4 + leaf * 2 + index;
    }

    /// <summary>
    /// Picks a leaf for CurrentLayer only and then advances the layer, so each layer is picked
    /// once.
    /// </summary>
    public bool SelectLeaf(int leaf)
    {
        if (leaf != 0 && leaf != 1)
        {
            return false;
        }
        // Needs 50 stars per layer counted from 1, e.g. layer 0 needs 50 and layer 3 needs 200.
        int need_star = (CurrentLayer + 1) * 50;
        if (LocalUser.Current.TotalStar < need_star)
        {
            return false;
        }
        LocalUser.Current.TreeSelectedState[CurrentLayer] = leaf;
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        DB.SetIntArray("TreeSelectedState", LocalUser.Current.TreeSelectedState);


        int[] rewardIds = TreeRewards[CurrentLayer][leaf];
        for (int i = 0; i < rewardIds.Length; i++)
        {
            TreeFunction func = TreeFunctions[rewardIds[i] - 1];
            // Passive functions take effect now and their slot is marked claimed. Item slots are
            // left for GetItemReward.
            if (func.type != TreeFunctionType.GetItem && func.type != TreeFunctionType.TimedItem)
            {
                GetFunction(rewardIds[i] - 1);
                SaveRewardState(GetRewardStateIndex(CurrentLayer, leaf, i));
            }
            // Watering chances also go straight into today's free count, since the daily reset
            // adds the effect only on the next new day.
            if (func.type == TreeFunctionType.WateringChance)
            {
                FreeWateringCount += func.param[0];
                DB.SetInt("TreeFreeWateringCount", FreeWateringCount);
            }
        }

        // Advancing after the loop keeps CurrentLayer pointing at the picked layer while its slots
        // are keyed.
        LocalUser.Current.TreeCurrentLayer++;
        DB.SetInt("TreeCurrentLayer", CurrentLayer);

        CloudLoginManager.Instance.UploadUserData(null, null);

        return true;
    }

    /// <summary>
    /// Allowed once per passed layer. The flag lets GetItemReward and CanGetReward treat the
    /// unpicked leaf's item slots as claimable.
    /// </summary>
    public bool RebirthLeaf(int layer)
    {
        if (layer >= CurrentLayer || LocalUser.Current.TreeRebirthState[layer] == 1)
        {
            return false;
        }
        LocalUser.Current.TreeRebirthState[layer] = 1;
        DB.SetIntArray("TreeRebirthState", LocalUser.Current.TreeRebirthState);
        CloudLoginManager.Instance.UploadUserData(null, null);
        return true;
    }

    public int GetTreeSelectedState(int layer)
    {
        return LocalUser.Current.TreeSelectedState[layer];
    }

    public bool GetTreeRebirth(int layer)
    {
        return LocalUser.Current.TreeRebirthState[layer] == 1;
    }

    public bool GetItemReward(Transform trans, int layer, int leaf, int index)
    {
        // Checks run in order: the layer is passed, the leaf was picked or the layer reborn, and
        // the slot is not yet claimed.
        if (CurrentLayer <= layer)
        {
            return false;
        }
        if (LocalUser.Current.TreeSelectedState[layer] != leaf && LocalUser.Current.TreeRebirthState[layer] == 0)
        {
            return false;
        }
        if (m_rewardState.Contains(GetRewardStateIndex(layer, leaf, index)))
        {
            return false;
        }
        int[] rewardIds = TreeRewards[layer][leaf];
        TreeFunction func = TreeFunctions[rewardIds[index] - 1];
        // Only GetItem and TimedItem slots grant anything here.
        if (func.type == TreeFunctionType.GetItem || func.type == TreeFunctionType.TimedItem)
        {
            // The UI refresh runs as the callback so that it follows the claim, which is delayed
            // for pet points.
            GetReward(trans, func.type, func.rewards, GetRewardStateIndex(layer, leaf, index), ()=> {
                UITree.instance.RefreshReward(layer, leaf, index);
            } );
            CloudLoginManager.Instance.UploadUserData(null, null);
        }
        return true;
    }

    /// <summary>
    /// Repeat claim of a timed item. It copies the id, time limit and type of the configured first
    /// reward but pays param[1] as the amount.
    /// </summary>
    public bool GetTimedReward(Transform trans, int layer, int leaf, int index)
    {
        if (IsTimedRewardCanGet(layer, leaf, index))
        {
            int[] rewardIds = TreeRewards[layer][leaf];
            TreeFunction func = TreeFunctions[rewardIds[index] - 1];

            GameRewards.RewardValue fromValue = func.rewards.Items[0];
            GameRewards rwd = new GameRewards();
            GameRewards.RewardValue value = new GameRewards.RewardValue();
            value.ItemId = fromValue.ItemId;
            value.TimeLimit = fromValue.TimeLimit;
            value.Type = fromValue.Type;
            value.Value = func.param[1];

            rwd.Items.Add(value);

            GetReward(trans, TreeFunctionType.TimedItem, rwd, GetRewardStateIndex(layer, leaf, index), () => {
                UITree.instance.RefreshReward(layer, leaf, index);
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pet point rewards mark the slot, and the claim time for timed items, before a 0.5 s delay,
    /// so a repeat call during the delay already sees the slot claimed. Other rewards are handled
    /// at once.
    /// </summary>
    private void GetReward(Transform trans, TreeFunctionType type, GameRewards reward, int rewardStateIndex, Action cb)
    {
        if (reward.Items.Count > 0 && reward.Items[0].Type == GameRewardType.PetPoint)
        {
            HudManager.Instance.SetShowItem(false, false, false, true, false, false, false);
            SaveRewardState(rewardStateIndex);
            if (type == TreeFunctionType.TimedItem) SaveRewardTime(rewardStateIndex);
            Timer.AddDelayFunc(0.5f, ()=> {
                _GetReward(trans, type, reward,  rewardStateIndex);
                cb();
            });
        }
        else
        {
            _GetReward(trans, type, reward, rewardStateIndex);
            cb();
        }
    }

    /// <summary>
    /// Starts the fly animation, hides HUD items 1 s after it ends, then records the slot. Types
    /// other than GetItem and TimedItem only upload.
    /// </summary>
    private void _GetReward(Transform trans, TreeFunctionType type, GameRewards reward, int rewardStateIndex)
    {
        if (type == TreeFunctionType.GetItem)
        {
            HudManager.Instance.PlayFlyRewards(reward, trans, ()=> {
                Timer.AddDelayFunc(1, () => {
                    HudManager.Instance.HideAllItem(false);
                });
            }, 0.6f);
            SaveRewardState(rewardStateIndex);
        }
        else if (type == TreeFunctionType.TimedItem)
        {
            HudManager.Instance.PlayFlyRewards(reward, trans, () => {
                Timer.AddDelayFunc(1, () => {
                    HudManager.Instance.HideAllItem(false);
                });
            }, 0.6f);
            SaveRewardState(rewardStateIndex);
            SaveRewardTime(rewardStateIndex);
        }
        CloudLoginManager.Instance.UploadUserData(null, null);
    }

    /// <summary>
    /// Tallies the function, persists it, recomputes effects and uploads, so effects reflect the
    /// gain immediately.
    /// </summary>
    private void GetFunction(int functionId)
    {
        if (m_functionState.ContainsKey(functionId))
        {
            m_functionState[functionId]++;
        }
        else
        {
            m_functionState.Add(functionId, 1);
        }
        SaveFunctionState();
        RefreshFunctionEffects();

        CloudLoginManager.Instance.UploadUserData(null, null);
    }

    /// <summary>
    /// Unclaimed slots report the current time.
    /// </summary>
    public DateTime GetRewardTime(int layer, int leaf, int index)
    {
        int key = GetRewardStateIndex(layer, leaf, index);
        if (m_rewardTime.ContainsKey(key))
        {
            return m_rewardTime[key];
        }
        else
        {
            return Now();
        }
    }

    /// <summary>
    /// Rewrites the whole set as a comma list in set enumeration order, e.g. {0,3,5} gives "0,3,5".
    /// LocalUser and DB get the same string.
    /// </summary>
    private void SaveRewardState(int rewardIndex)
    {
        m_rewardState.Add(rewardIndex);
        int[] ints = new int[m_rewardState.Count];
        int i = 0;
        foreach (int k in m_rewardState)
        {
            ints[i] = k;
            ++i;
        }

        StringBuilder sb = new StringBuilder();
        for (i = 0; i < ints.Length; ++i)
        {
            sb.Append(ints[i]);
            if (i != ints.Length - 1)
            {
                sb.Append(',');
            }
        }

        LocalUser.Current.TreeRewardState = sb.ToString();
        DB.SetString("TreeRewardState", sb.ToString());
    }

    private void SaveRewardTime(int rewardIndex)
    {
        if (m_rewardTime.ContainsKey(rewardIndex))
        {
            m_rewardTime[rewardIndex] = Now();
        }
        else
        {
            m_rewardTime.Add(rewardIndex, Now());
        }
        SaveRewardTime();
    }

    /// <summary>
    /// Writes key,time pairs with a trailing comma, e.g. "3,&lt;time&gt;,", and RefreshState's pair
    /// loop skips the empty last element. Times are written with DateTime.ToString and read back
    /// with DateTime.Parse.
    /// </summary>
    private void SaveRewardTime()
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<int, DateTime> kvp in m_rewardTime)
        {
            sb.Append(kvp.Key);
            sb.Append(",");
            sb.Append(kvp.Value.ToString());
            sb.Append(",");
        }
        LocalUser.Current.TreeRewardTime = sb.ToString();
        DB.SetString("TreeRewardTime", sb.ToString());
    }

    /// <summary>
    /// Uses the same pair format, e.g. function 4 gained twice gives "4,2,".
    /// </summary>
    private void SaveFunctionState()
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<int, int> kvp in m_functionState)
        {
            sb.Append(kvp.Key);
            sb.Append(",");
            sb.Append(kvp.Value);
            sb.Append(",");
        }
        LocalUser.Current.TreeFunctionState = sb.ToString();
        DB.SetString("TreeFunctionState", sb.ToString());
    }

    public bool HasGotReward(int layer, int leaf, int index)
    {
        return m_rewardState.Contains(GetRewardStateIndex(layer, leaf, index));
    }

    /// <summary>
    /// True only for a TimedItem claimed before. The ready time is the last claim plus param[0]
    /// hours minus the ReduceRewardTime effect, e.g. a claim at 10:00 with 8 hours and a reduction
    /// of 2 is ready at 16:00.
    /// </summary>
    public bool IsTimedRewardCanGet(int layer, int leaf, int index)
    {
        int key = GetRewardStateIndex(layer, leaf, index);
        int[] rewardIds = Singleton.TreeRewards[layer][leaf];
        int functionIndex = rewardIds[index];
        TreeFunction func = TreeFunctions[functionIndex - 1];
        if (func.type == TreeFunctionType.TimedItem)
        {
            if (m_rewardState.Contains(key) && m_rewardTime.ContainsKey(key))
            {
                DateTime time = m_rewardTime[key].AddHours(TreeFunctions[functionIndex - 1].param[0]);
                int reduceHour = GetFunctionEffect(TreeFunctionType.ReduceRewardTime);
                if (reduceHour > 0)
                {
                    time = time.AddHours(-reduceHour);
                }

                if (Now().CompareTo(time) >= 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rebuilds from scratch, so it can run after any tally change without double counting.
    /// </summary>
    private void RefreshFunctionEffects()
    {
        m_functionEffect.Clear();
        PlusChallengeStep.stage = 0;
        PlusChallengeStep.step = 0;
        m_plusColorScore = new int[6];
        IsGenerateBombAfterBombItemUsed = false;
        foreach (KeyValuePair<int, int> kvp in m_functionState)
        {
            // Keys are 0-based indexes into TreeFunctions.
            TreeFunction func = TreeFunctions[kvp.Key];
            if (!m_functionEffect.ContainsKey(func.type))
            {
                m_functionEffect.Add(func.type, 0);
            }
            switch (func.type)
            {
                case TreeFunctionType.ReduceHeartTime:
                case TreeFunctionType.PlusScore:
                case TreeFunctionType.PlusChallengeScore:
                case TreeFunctionType.PlusHeartLimit:
                case TreeFunctionType.WateringChance:
                case TreeFunctionType.ReduceRewardTime:
                case TreeFunctionType.PlusChallengePetpointReward:
                case TreeFunctionType.PlusAddStep:
                    // Additive types add param[0] once per gain, e.g. param 1 gained twice adds 2.
                    m_functionEffect[func.type] += func.param[0] * kvp.Value;
                    break;
                case TreeFunctionType.PlusChallengeStep:
                    PlusChallengeStep.stage = func.param[0];
                    PlusChallengeStep.step = func.param[1];
                    break;
                case TreeFunctionType.PlusColorScore:
                    // param[0] is a 1-based color and param[1] the score added per gain.
                    m_plusColorScore[func.param[0] - 1] += func.param[1] * kvp.Value;
                    break;
                case TreeFunctionType.PlusStep:
                    m_functionEffect[func.type] += func.param[0] * kvp.Value;
                    break;
                case TreeFunctionType.GenerateBombAfterBombItemUsed:
                    IsGenerateBombAfterBombItemUsed = true;
                    break;
                default: break;
            }
        }
    }

    public int GetFunctionEffect(TreeFunctionType type)
    {
        if (m_functionEffect.ContainsKey(type))
        {
            return m_functionEffect[type];
        }
        return 0;
    }

    public int GetFunctionPlusColorScoreEffect(TBlockColor color)
    {
        // Colors 1 to 6 map to slots 0 to 5; any other value yields 0.
        int idx = (int)color - 1;
        if (idx >= 0 && idx < m_plusColorScore.Length)
        {
            return m_plusColorScore[idx];
        }
        return 0;
    }

    // 浇水
    public void Wartering()
    {
        // Uses one free watering and persists it; at zero nothing changes.
        if (FreeWateringCount > 0)
        {
            FreeWateringCount -= 1;

            DB.SetInt("TreeFreeWateringCount", FreeWateringCount);
        }
    }

    public GameRewards GetRandWarteringItem()
    {
        // Weighted draw: picks the first entry whose running weight sum exceeds a roll in [0,
        // total), e.g. weights 50, 30, 20 and a roll of 65 give the second. Returns null for
        // "none" entries and for an empty list.
        int rd = UnityEngine.Random.Range(0, m_warteringItemRateTotal);
        int t_rate = 0;
        GameRewards item = null;
        for (int i = 0; i < m_warteringItems.Count; ++i)
        {
            WarteringItem tt = m_warteringItems[i];
            item = tt.reward;
            t_rate += m_warteringItems[i].rate;
            if (t_rate > rd) break;
        }
        return item;
    }

    /// <summary>
    /// Moves every stored claim time back by sec seconds, so every timed cooldown ends sec seconds
    /// sooner.
    /// </summary>
    public void ReduceRewardTime(int sec)
    {
        // Keys are copied first so values are not reassigned while the dictionary is being
        // enumerated.
        int[] keys = new int[m_rewardTime.Count];
        int i = 0;
        foreach (KeyValuePair<int, DateTime> kvp in m_rewardTime)
        {
            keys[i] = kvp.Key;

            ++i;
        }
        for (i = 0; i < keys.Length; ++i)
        {
            m_rewardTime[keys[i]] = m_rewardTime[keys[i]].AddSeconds(-sec);
        }
        SaveRewardTime();
        CloudLoginManager.Instance.UploadUserData(null, null);
    }

    /// <summary>
    /// Rebuilds the three collections from the LocalUser strings; null or empty strings leave them
    /// empty.
    /// </summary>
    public void RefreshState()
    {
        m_rewardState.Clear();
        if (LocalUser.Current.TreeRewardState != null && LocalUser.Current.TreeRewardState.Length > 0)
        {
            string[] str = LocalUser.Current.TreeRewardState.Split(',');

            for (int i = 0; i < str.Length; ++i)
            {
                m_rewardState.Add(int.Parse(str[i]));
            }
        }
        m_rewardTime.Clear();
        if (LocalUser.Current.TreeRewardTime != null && LocalUser.Current.TreeRewardTime.Length > 0)
        {
            string[] str = LocalUser.Current.TreeRewardTime.Split(',');

            // Steps through pairs and stops before a lone trailing element.
            for (int i = 0; i + 1 < str.Length; i += 2)
            {
                int key = int.Parse(str[i]);
                DateTime value = DateTime.Parse(str[i + 1]);

                m_rewardTime.Add(key, value);
            }
        }
        m_functionState.Clear();
        if (LocalUser.Current.TreeFunctionState != null && LocalUser.Current.TreeFunctionState.Length > 0)
        {
            string[] str = LocalUser.Current.TreeFunctionState.Split(',');
            for (int i = 0; i + 1 < str.Length; i += 2)
            {
                int key = int.Parse(str[i]);
                int value = int.Parse(str[i + 1]);
                m_functionState.Add(key, value);
            }
        }
    }

    public bool IsEnoughStar(int layer)
    {
        // Uses the same threshold as SelectLeaf.
        return LocalUser.Current.TotalStar >= ((layer + 1) * 50);
    }

    /// <summary>
    /// True if any slot of the leaf is either a claimed timed item past its cooldown or an
    /// unclaimed item slot on the picked or reborn leaf. Callers in this class pass only layers
    /// below CurrentLayer.
    /// </summary>
    public bool CanGetReward(int layer, int leaf)
    {
        int[] rewardIds = TreeRewards[layer][leaf];
        for (int i = 0; i < rewardIds.Length; ++i)
        {
            TreeFunction func = TreeFunctions[rewardIds[i]-1];
            if (HasGotReward(layer, leaf, i))
            {
                if(func.type == TreeFunctionType.TimedItem)
                {
                    if(Singleton.IsTimedRewardCanGet(layer, leaf, i))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if(func.type == TreeFunctionType.GetItem || func.type == TreeFunctionType.TimedItem)
                {
                    if(GetTreeSelectedState(layer) == leaf || GetTreeRebirth(layer))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Scans passed layers from the bottom, checking leaf 0 before leaf 1. Returns -1 with leaf 0
    /// when nothing is claimable.
    /// </summary>
    public int GetMinCanGetRewardLayer(out int leaf)
    {
        for(int i=0; i< CurrentLayer; ++i)
        {
            if(CanGetReward(i, 0))
            {
                leaf = 0;
                return i;
            }
            if (CanGetReward(i, 1))
            {
                leaf = 1;
                return i;
            }
        }
        leaf = 0;
        return -1;
    }

    /// <summary>
    /// True when the player has anything to do: a free watering, enough stars for the next pick, or
    /// a claimable reward.
    /// </summary>
    public bool HasGetRewardSelectLeafWartering()
    {
        if (FreeWateringCount > 0)
        {
            return true;
        }
        if(IsEnoughStar(CurrentLayer))
        {
            return true;
        }

        for(int i=0; i<CurrentLayer; ++i)
        {
            if (CanGetReward(i, 0))
            {
                return true;
            }
            if (CanGetReward(i, 1))
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Replaces the picked-leaf array wholesale and persists it; the layer, claims and tallies are
    /// left as they are.
    /// </summary>
    public void SyncSelectStateToClient(int[] data)
    {
        LocalUser.Current.TreeSelectedState = data;
        DB.SetIntArray("TreeSelectedState", LocalUser.Current.TreeSelectedState);
    }
}
