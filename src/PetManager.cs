using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Pets: the "Pet" table, the pets the player owns and their levels, the new-pet marks, the three
/// challenge slots, pet points, the pets' skills, and the power the challenge pets charge in a
/// game. DB keeps "Pets" ("id,level,id,level..."), "NewPets" ("id,id..."), "PetsUsedInChallenge"
/// and "PetPoint".
/// </summary>
public class PetManager
{
    public const int MAX_LEVEL = 5;

    private const int ChallengeSlotCount = 3;
    private const int PowerDownPerLevel = 10;

    private List<PetObj> m_inGamePets = new List<PetObj>();

    /// <summary>
    /// Only one instance may exist. It reads the table and the saved pets at once.
    /// </summary>
    public PetManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            PetsList = LoadPetTable();
            LoadSave();
        }
        else
        {
            throw new Exception();
        }
    }

    public static PetManager Singleton { get; private set; }

    /// <summary>
    /// Every pet of the table, in table order.
    /// </summary>
    public List<PetData> PetsList { get; private set; }

    public Dictionary<PetEnum, PetObj> MyPets { get; private set; }

    /// <summary>
    /// Unlocked pets the player has not looked at yet.
    /// </summary>
    public List<PetEnum> NewPets { get; private set; }

    /// <summary>
    /// One entry per challenge slot; None for an empty slot.
    /// </summary>
    public List<PetEnum> PetsUsedInChallenge { get; private set; }

    /// <summary>
    /// Runs when the game has finished loading, after the cloud data came in: pets whose stage has
    /// been reached are unlocked, and slots holding a pet no longer owned are emptied.
    /// </summary>
    public void InitStage2()
    {
        UnlockNormalPet();
        for (int i = 0; i < PetsUsedInChallenge.Count; i++)
        {
            if (PetsUsedInChallenge[i] != PetEnum.None && !MyPets.ContainsKey(PetsUsedInChallenge[i]))
            {
                PetsUsedInChallenge[i] = PetEnum.None;
            }
        }
        Save();
    }

    public PetData GetPetData(PetEnum id)
    {
        return PetsList.Find(p => p.id == id);
    }

    /// <summary>
    /// Null when the pet is not owned.
    /// </summary>
    public PetObj GetPetObj(PetEnum id)
    {
        PetObj pet;
        MyPets.TryGetValue(id, out pet);
        return pet;
    }

    /// <summary>
    /// Slot of the pet in the challenge lineup, or -1.
    /// </summary>
    public int GetUsedIndexInChallenge(PetEnum id)
    {
        if (id == PetEnum.None)
        {
            return -1;
        }
        return PetsUsedInChallenge.IndexOf(id);
    }

    public void AddPetPoint(int count)
    {
        LocalUser.Current.PetPoint += count;
        DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
    }

    /// <summary>
    /// Spends the points only when there are enough.
    /// </summary>
    public bool UsePetPoint(int count)
    {
        if (LocalUser.Current.PetPoint < count)
        {
            return false;
        }
        LocalUser.Current.PetPoint -= count;
        DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
        return true;
    }

    /// <summary>
    /// A newly unlocked pet starts at level 1 and is marked new.
    /// </summary>
    public void UnlockPet(PetEnum id)
    {
        PetData data = GetPetData(id);
        if (data == null || MyPets.ContainsKey(id))
        {
            return;
        }
        MyPets.Add(id, new PetObj(data, 1));
        AddStatisticsLevel();
        if (!NewPets.Contains(id))
        {
            NewPets.Add(id);
        }
        SaveNewPets();
        Save();
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.InvokeMission(MissionManager.MissionCase.UnlockPet);
        }
    }

    /// <summary>
    /// Unlocks every pet that comes with a stage (no other unlock condition) once that stage is
    /// available.
    /// </summary>
    public void UnlockNormalPet()
    {
        foreach (PetData data in PetsList)
        {
            if (data.unlock == null && data.openStage <= LocalUser.Current.StageAvailableCount)
            {
                UnlockPet(data.id);
            }
        }
    }

    /// <summary>
    /// Opens the next challenge slot, up to three.
    /// </summary>
    public void UnlockPetPosition()
    {
        if (LocalUser.Current.ChallengeTakePetCount >= ChallengeSlotCount)
        {
            return;
        }
        LocalUser.Current.ChallengeTakePetCount++;
        DB.SetInt("ChallengeTakePetCount", LocalUser.Current.ChallengeTakePetCount);
    }

    /// <summary>
    /// Cost of the next level: pet points and eggs from the table. The table has no card cost, so
    /// needPetCard is 0. All three are 0 for a pet not owned or at the top level.
    /// </summary>
    public void GetLevelUpNeed(PetEnum id, out int needPetCard, out int needGoldCoin, out int needPetPoint)
    {
        needPetCard = 0;
        needGoldCoin = 0;
        needPetPoint = 0;
        PetObj pet = GetPetObj(id);
        if (pet == null || pet.level >= MAX_LEVEL)
        {
            return;
        }
        needGoldCoin = pet.petData.golds[pet.level - 1];
        needPetPoint = pet.petData.exps[pet.level - 1];
    }

    /// <summary>
    /// The pet is owned, below the top level, and the player has the pet points for the next one.
    /// </summary>
    public bool CanLevelUpByPetPoint(PetEnum id)
    {
        PetObj pet = GetPetObj(id);
        if (pet == null || pet.level >= MAX_LEVEL)
        {
            return false;
        }
        return LocalUser.Current.PetPoint >= pet.petData.exps[pet.level - 1];
    }

    public bool HasCanLevelUpPet()
    {
        return MyPets.Keys.Any(CanLevelUpByPetPoint);
    }

    /// <summary>
    /// Raises the level; the caller has already paid.
    /// </summary>
    public void LevelUpWithoutGoldOrPetPoint(PetEnum id)
    {
        PetObj pet = GetPetObj(id);
        if (pet == null || pet.level >= MAX_LEVEL)
        {
            return;
        }
        pet.level++;
        AddStatisticsLevel();
        Save();
    }

    public void Save()
    {
        DB.SetString("Pets", string.Join(",", MyPets.Values.Select(p => (int)p.petData.id + "," + p.level).ToArray()));
        DB.SetIntArray("PetsUsedInChallenge", PetsUsedInChallenge.Select(p => (int)p).ToArray());
    }

    public void SaveNewPets()
    {
        DB.SetString("NewPets", string.Join(",", NewPets.Select(p => ((int)p).ToString()).ToArray()));
    }

    /// <summary>
    /// Gives a score pet the block colour it scores for (set up at start by Initor).
    /// </summary>
    public void AddPetScoreColorMapping(TBlockColor color, PetEnum id)
    {
        PetData data = GetPetData(id);
        if (data != null)
        {
            data.collectColor = color;
        }
    }

    /// <summary>
    /// Takes the owned pets of the challenge lineup into the game with no power charged.
    /// </summary>
    public void LoadPetsForGame()
    {
        m_inGamePets.Clear();
        foreach (PetEnum id in PetsUsedInChallenge)
        {
            PetObj pet = GetPetObj(id);
            if (pet != null)
            {
                pet.collectPower = 0;
                m_inGamePets.Add(pet);
            }
        }
    }

    public void UnLoadPetsForGame()
    {
        foreach (PetObj pet in m_inGamePets)
        {
            pet.collectPower = 0;
        }
        m_inGamePets.Clear();
    }

    /// <summary>
    /// The pet in the game that charges from the colour: an active pet of that colour, or the
    /// score pet mapped to it. Null when none.
    /// </summary>
    public PetObj GetInGamePetByColor(TBlockColor color)
    {
        return m_inGamePets.FirstOrDefault(p => p.petData.collectColor == color);
    }

    /// <summary>
    /// Power a pet needs before it gives its item: the table value, 10 less per level above 1.
    /// </summary>
    public int GetNeedPower(PetObj pet)
    {
        if (pet.petData.needPowerPoint <= 0)
        {
            return 0;
        }
        return Math.Max(1, pet.petData.needPowerPoint - (pet.level - 1) * PowerDownPerLevel);
    }

    public PurchasedItem GetItemByPet(PetEnum id)
    {
        PetData data = GetPetData(id);
        return data == null ? PurchasedItem.None : data.item;
    }

    /// <summary>
    /// The owned pet that gives the item, or null.
    /// </summary>
    public PetObj GetPetByItem(PurchasedItem item)
    {
        if (item == PurchasedItem.None)
        {
            return null;
        }
        return MyPets.Values.FirstOrDefault(p => p.petData.item == item);
    }

    /// <summary>
    /// True when a pet in the game gives the item and has charged its full power.
    /// </summary>
    public bool CanUseCollectedPowerInGameByItemId(PurchasedItem item)
    {
        PetObj pet = GetInGamePetByItem(item);
        if (pet == null)
        {
            return false;
        }
        int needPower = GetNeedPower(pet);
        return needPower > 0 && pet.collectPower >= needPower;
    }

    /// <summary>
    /// Spends the charge of the pet that gave the item; it starts charging again from zero.
    /// </summary>
    public void UseCollectedPowerInGame(PurchasedItem item)
    {
        PetObj pet = GetInGamePetByItem(item);
        if (pet != null)
        {
            pet.collectPower = 0;
        }
    }

    /// <summary>
    /// Seconds the refill of a life is shortened by the rabbit's level.
    /// </summary>
    public int GetReduceHeartInterval()
    {
        return GetOwnedSkill(PetEnum.Pet_Rabbit, false);
    }

    /// <summary>
    /// Extra challenge chances a day from the goat the player owns.
    /// </summary>
    public int GetPetExtraChallengeChance()
    {
        return GetOwnedSkill(PetEnum.Pet_Goat, true);
    }

    /// <summary>
    /// Extra challenge chances the goat gives at the given level.
    /// </summary>
    public int GetPetExtraChallengeChance(int level)
    {
        return GetSkill(GetPetData(PetEnum.Pet_Goat), level, true);
    }

    /// <summary>
    /// Percent added to the challenge score by the pet when it is in the challenge lineup.
    /// </summary>
    public int GetPetExtraChallengeScore(PetEnum id)
    {
        if (GetUsedIndexInChallenge(id) == -1)
        {
            return 0;
        }
        return GetOwnedSkill(id, false);
    }

    /// <summary>
    /// Percent the pet adds to the challenge score at the given level.
    /// </summary>
    public int GetPetExtraChallengeScore(PetEnum id, int level)
    {
        return GetSkill(GetPetData(id), level, false);
    }

    /// <summary>
    /// Moves the joke pet adds when charged, and the last challenge stage it adds them in, for the
    /// joke the player owns.
    /// </summary>
    public void GetExtraChallengeStep(out int addStep, out int maxProgress)
    {
        PetObj joke = GetPetObj(PetEnum.Pet_Joke);
        if (joke == null)
        {
            addStep = 0;
            maxProgress = 0;
            return;
        }
        GetExtraChallengeStep(joke.level, out addStep, out maxProgress);
    }

    public void GetExtraChallengeStep(int level, out int addStep, out int maxProgress)
    {
        PetData joke = GetPetData(PetEnum.Pet_Joke);
        addStep = GetSkill(joke, level, false);
        maxProgress = GetSkill(joke, level, true);
    }

    /// <summary>
    /// Extra score per block of its colour a score pet of the given level gives.
    /// </summary>
    public int GetExtraCollectScore(int level)
    {
        return GetSkill(GetPetData(PetEnum.Pet_Anole1), level, false);
    }

    /// <summary>
    /// Extra score per unused move the step-score pet of the given level gives.
    /// </summary>
    public int GetExtraScorePerStep(int level)
    {
        return GetSkill(GetPetData(PetEnum.Pet_StepScore), level, false);
    }

    /// <summary>
    /// Keeps the statistics' pet level total (the sum of all owned pets' levels) up to date for the
    /// pet achievement.
    /// </summary>
    private static void AddStatisticsLevel()
    {
        if (LocalUser.Current.GameStatistics != null)
        {
            LocalUser.Current.GameStatistics.PetTotalLevel++;
        }
    }

    private PetObj GetInGamePetByItem(PurchasedItem item)
    {
        if (item == PurchasedItem.None)
        {
            return null;
        }
        return m_inGamePets.FirstOrDefault(p => p.petData.item == item);
    }

    private int GetOwnedSkill(PetEnum id, bool second)
    {
        PetObj pet = GetPetObj(id);
        if (pet == null)
        {
            return 0;
        }
        return GetSkill(pet.petData, pet.level, second);
    }

    /// <summary>
    /// A level past the top reads the top level's value, so "next level" texts at the top repeat
    /// it.
    /// </summary>
    private static int GetSkill(PetData data, int level, bool second)
    {
        int[] values = data == null ? null : (second ? data.skill2 : data.skill);
        if (values == null || values.Length == 0)
        {
            return 0;
        }
        int index = Math.Min(Math.Max(level, 1), values.Length) - 1;
        return values[index];
    }

    private void LoadSave()
    {
        MyPets = new Dictionary<PetEnum, PetObj>();
        int[] pets = ParseInts(DB.GetString("Pets"));
        for (int i = 0; i + 1 < pets.Length; i += 2)
        {
            PetData data = GetPetData((PetEnum)pets[i]);
            if (data != null && !MyPets.ContainsKey(data.id))
            {
                MyPets.Add(data.id, new PetObj(data, Math.Min(Math.Max(pets[i + 1], 1), MAX_LEVEL)));
            }
        }

        NewPets = ParseInts(DB.GetString("NewPets")).Select(p => (PetEnum)p).ToList();
        PetsUsedInChallenge = DB.GetIntArray("PetsUsedInChallenge", 0, ChallengeSlotCount).Select(p => (PetEnum)p).ToList();
    }

    private static int[] ParseInts(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return new int[0];
        }
        return text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p)).ToArray();
    }

    /// <summary>
    /// Rows: id name type collectColor needPowerPoint openStage canUseInChallenge item unlock
    /// unlockParam exps golds skill skill2, "-" for an empty unlock or list.
    /// </summary>
    private static List<PetData> LoadPetTable()
    {
        List<PetData> list = new List<PetData>();
        CapsConfig.LoadConfigFile("Pet", (values) =>
        {
            PetData data = new PetData();
            data.id = (PetEnum)Enum.Parse(typeof(PetEnum), values[0]);
            data.name = values[1];
            data.type = (PetType)Enum.Parse(typeof(PetType), values[2]);
            data.collectColor = (TBlockColor)Enum.Parse(typeof(TBlockColor), values[3]);
            data.needPowerPoint = int.Parse(values[4]);
            data.openStage = int.Parse(values[5]);
            data.canUseInChallenge = int.Parse(values[6]);
            data.item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), values[7]);
            if (values[8] != "-")
            {
                data.unlock = new PetUnlock();
                data.unlock.condition = (PetUnlock.PetUnlockCondition)Enum.Parse(typeof(PetUnlock.PetUnlockCondition), values[8]);
                data.unlock.param = int.Parse(values[9]);
            }
            data.exps = ParseList(values[10]);
            data.golds = ParseList(values[11]);
            data.skill = ParseList(values[12]);
            data.skill2 = ParseList(values[13]);
            list.Add(data);
        });
        return list;
    }

    private static int[] ParseList(string text)
    {
        return text == "-" ? new int[0] : ParseInts(text);
    }
}
