using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// What the player has done over all play (for achievements and analytics), kept as JSON under
/// "GameStatistics" (LocalUser.InitStatisticsData reads it, Save writes it).
/// </summary>
public class GameStatistics
{
    /// <summary>
    /// Challenge levels at which the list below is counted (index = level).
    /// </summary>
    private const int ChallengeLevelCount = 6;

    /// <summary>
    /// Blocks eaten of each colour (index = colour number - 1).
    /// </summary>
    public List<int> TotalEatSomeBlocks = new List<int>();

    /// <summary>
    /// Challenges finished at each challenge level.
    /// </summary>
    public List<int> ChallengeStageFinished = new List<int>();

    /// <summary>
    /// Times each item was used (index = item number).
    /// </summary>
    public List<int> UsedItems = new List<int>();

    /// <summary>
    /// Statistics of each stage played, by stage number.
    /// </summary>
    public Dictionary<int, StageStatistics> Stages = new Dictionary<int, StageStatistics>();

    /// <summary>
    /// The longest run of daily logins.
    /// </summary>
    public int ContinuousLoginCount;

    /// <summary>
    /// The sum of the levels of the player's pets.
    /// </summary>
    public int PetTotalLevel;

    public int MaxCombo;
    public int MaxOneStepEatBottle;
    public int MaxOneStepEatCage;
    public int MaxOneStepEatColorBomb;
    public int MaxOneStepEatCream;
    public int MaxOneStepEatIce;
    public int MaxOneStepEatTimeBomb;
    public int LeftZeroStepInGame;
    public int MaxUseHammerInGame;
    public int MaxUse5MoreStepInGame;

    public int TotalCostGold;
    public int TotalSentiment;
    public int DeleteFriendCount;

    public int NoHeartWithCoinsCount;
    public int NoHeartWithItemCount;
    public int DontUseGoldWhenNoHeart;
    public int DontUseHeartItemWhenNoHeart;
    public int Failed3TimesWithGoldCount;
    public int Failed3TimesWithItemCount;
    public int UseGoldAfterFail3Times;
    public int UseAddStepItemAfterFail3Times;

    public bool HasPayment;
    public float MaxPurchase;

    /// <summary>
    /// Coins bought with money, and how many purchases brought them.
    /// </summary>
    public int PayGoldTotal;
    public int PayGoldCount;

    public GameStatistics()
    {
        GrowLists();
    }

    /// <summary>
    /// Run once the game has loaded: takes over the login run and the pet levels of the user.
    /// </summary>
    public void Init()
    {
        GrowLists();
        ContinuousLoginCount = Math.Max(ContinuousLoginCount, LocalUser.Current.ContinuousLoginCount);
        if (PetManager.Singleton != null)
        {
            int levels = 0;
            foreach (PetObj pet in PetManager.Singleton.MyPets.Values)
            {
                levels += pet.level;
            }
            PetTotalLevel = levels;
        }
    }

    /// <summary>
    /// Gives the lists an entry for every challenge level and item (saves from older versions may
    /// have fewer).
    /// </summary>
    private void GrowLists()
    {
        Grow(ChallengeStageFinished, ChallengeLevelCount);
        Grow(UsedItems, (int)PurchasedItem.ENUM_END);
    }

    private static void Grow(List<int> list, int count)
    {
        while (list.Count < count)
        {
            list.Add(0);
        }
    }

    public void AddEatBlock(TBlockColor color, int count)
    {
        int index = (int)color - 1;
        Grow(TotalEatSomeBlocks, index + 1);
        TotalEatSomeBlocks[index] += count;
    }

    public void PayGetGolds(int payIndex, int coins)
    {
        PayGoldTotal += coins;
        PayGoldCount++;
    }

    /// <summary>
    /// The statistics of the stage being played (GlobalVars.CurStageNum).
    /// </summary>
    public StageStatistics GetStageStatistics()
    {
        StageStatistics stage;
        if (!Stages.TryGetValue(GlobalVars.CurStageNum, out stage))
        {
            stage = new StageStatistics();
            Stages.Add(GlobalVars.CurStageNum, stage);
        }
        stage.Owner = this;
        return stage;
    }

    public void Save()
    {
        DB.SetString("GameStatistics", JsonConvert.SerializeObject(this));
    }
}
