using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// One stage as read from its file "Resources/Stages/Stage{n}.json", and, as
/// GameLogic.PlayingStageData, the same stage while it is played (steps left, targets collected,
/// cells changed). GlobalVars.CurStageData keeps the file's values, so the heads compare the two.
/// Cells are addressed [x, y] on the 10 x 11 board, x to the right and y downward.
///
/// File fields (JSON): Type (a StageType name), StepLimit (0 = no limit), StarScore (three scores),
/// Seed (random seed, default the stage number), ColorWeights (weight of Red, Yellow, White, Blue,
/// Pink, Purple; none = the first five colours alike), Grid (up to 11 rows of up to 10 characters:
/// '.' no cell, 'o' a cell, 'j' jelly, 'J' double jelly), Blocks (rows of starting colours: r y w b
/// p u, anything else random), Cells (by "x,y": a StageBlock with Special, BlockColor,
/// TimeCountDown, PowerDown, Grid, Hp), CollectTargets (CollectData: BlockColor, CollectCount,
/// Power, CharacterId), Boss (StageBoss), Bears (BearData: StartPos, Range), Portals (Portal: from,
/// to, flag 1 = portal, above 1 = conveyor link), BigGrids (x, y, Sprite, Width, Height, Strenth).
/// </summary>
public class StageData
{
    /// <summary>Stage files shipped; a later stage number plays one of them in turn.</summary>
    private const int ShippedStageCount = 6;

    /// <summary>Targets a normal stage shows at once; the rest wait their turn.</summary>
    private const int MaxDisplayCollects = 3;

    private string m_source;
    private StageType m_stageType;

    public int StageNum { get; private set; }

    /// <summary>Seed of the stage's MyRandom: the same seed drops the same pieces.</summary>
    public int Seed { get; private set; }

    public int StepLimit { get; set; }

    /// <summary>Scores for one, two and three stars.</summary>
    public int[] StarScore { get; private set; }

    /// <summary>Weight of each piece colour from Red; empty when the stage uses the defaults.</summary>
    public List<int> ColorWeights { get; private set; }

    /// <summary>Each weighted colour repeated by its weight, to draw from.</summary>
    public List<TBlockColor> ColorWeightValues { get; private set; }

    public List<CollectData> CollectTargets { get; private set; }

    /// <summary>Targets shown in the head, by slot; a slot may be null once nothing waits for it.</summary>
    public List<CollectData> DisplayCollects { get; private set; }

    public int CollectDisplayCount { get; private set; }

    /// <summary>GridFlag bits of each cell; GridType.EMPTY where there is no cell.</summary>
    public int[,] GridData { get; private set; }

    /// <summary>PowerDownEnum of each cell.</summary>
    public int[,] PowerDownData { get; private set; }

    /// <summary>The file's cell entries: starting piece, countdown and hits.</summary>
    public StageBlock[,] StageBlocks { get; private set; }

    /// <summary>Top-left cell of each big grid (Position.ToInt) to its index in BigGrids.</summary>
    public Dictionary<int, int> BigGridsMap { get; private set; }

    public List<BigGridData> BigGrids { get; private set; }

    /// <summary>The boss of a boss stage; null on other stages.</summary>
    public StageBoss Boss { get; private set; }

    public List<BearData> BearGameList { get; private set; }

    public int BearCount
    {
        get { return BearGameList.Count; }
    }

    public int JellyCount { get; private set; }

    /// <summary>Stones and nests.</summary>
    public int StoneCount { get; private set; }

    public int WenXiangCount { get; private set; }

    /// <summary>Cream and chocolate cells, which grow.</summary>
    public int SelfGrowBlockCount { get; set; }

    public int ChocolateCount { get; set; }

    public int CreamCount { get; set; }

    public StageBlockMulti[,] FixedMultiBlock { get; set; }

    /// <summary>Portals by the cell they lead to (Position.ToInt).</summary>
    public Dictionary<int, Portal> PortalToMap { get; private set; }

    /// <summary>Conveyor links by the cell they start from.</summary>
    public Dictionary<int, Portal> TransporterFromMap { get; private set; }

    /// <summary>Conveyor links by the cell they lead to.</summary>
    public Dictionary<int, Portal> TransporterToMap { get; private set; }

    public StageType GetStageType()
    {
        return m_stageType;
    }

    /// <summary>
    /// Reads stage num. In the TestB mode a "StageB{num}" file is read where one is shipped.
    /// </summary>
    public static StageData LoadStageData(int num)
    {
        TextAsset asset = null;
        if (GlobalVars.StageMode == EditStageLoadMode.TestB)
        {
            asset = Resources.Load("Stages/StageB" + num) as TextAsset;
        }
        if (asset == null)
        {
            asset = Resources.Load("Stages/Stage" + num) as TextAsset;
        }
        if (asset == null)
        {
            asset = Resources.Load("Stages/Stage" + ((num - 1) % ShippedStageCount + 1)) as TextAsset;
        }
        return Parse(asset.text, num);
    }

    /// <summary>
    /// A fresh copy of this stage to play on: nothing collected yet, every cell as in the file.
    /// </summary>
    public StageData CreatePlayingData()
    {
        StageData playing = Parse(m_source, StageNum);
        for (int i = 0; i < playing.CollectTargets.Count; i++)
        {
            playing.CollectTargets[i].CollectCount = 0;
        }
        return playing;
    }

    /// <summary>
    /// A fish stage has one target, counting its fish.
    /// </summary>
    public void CheckFish()
    {
        if (m_stageType != StageType.Fish)
        {
            return;
        }
        if (CollectTargets.Count == 0)
        {
            CollectTargets.Add(new CollectData());
        }
        CollectTargets[0].CollectCount = BearGameList.Count;
    }

    public bool CheckGridFlag(int x, int y, GridFlag flag)
    {
        return (GridData[x, y] & (int)flag) != 0;
    }

    public void AddFlag(int x, int y, GridFlag flag)
    {
        GridData[x, y] |= (int)flag;
    }

    public void RemoveFlag(int x, int y, GridFlag flag)
    {
        GridData[x, y] &= ~(int)flag;
    }

    public PowerDownEnum GetPowerDown(int x, int y)
    {
        return (PowerDownEnum)PowerDownData[x, y];
    }

    public void SetPowerDown(int x, int y, PowerDownEnum powerDown)
    {
        PowerDownData[x, y] = (int)powerDown;
    }

    /// <summary>
    /// Power-downs that fill their cell, so it holds no piece: stones, nests, dirt, cream,
    /// chocolate, flowers, big grids and factories.
    /// </summary>
    public static bool IsFillingPowerDown(PowerDownEnum powerDown)
    {
        switch (powerDown)
        {
            case PowerDownEnum.None:
            case PowerDownEnum.Cage:
            case PowerDownEnum.CageDouble:
            case PowerDownEnum.MultiColor:
            case PowerDownEnum.TimeBomb:
                return false;
        }
        return true;
    }

    private static StageData Parse(string json, int num)
    {
        JObject root = JObject.Parse(json);
        StageData data = new StageData();
        data.m_source = json;
        data.StageNum = num;
        data.Seed = root["Seed"] != null ? (int)root["Seed"] : num;
        data.m_stageType = root["Type"] != null ? root["Type"].ToObject<StageType>() : StageType.Normal;
        data.StepLimit = root["StepLimit"] != null ? (int)root["StepLimit"] : 0;
        data.StarScore = root["StarScore"] != null ? root["StarScore"].ToObject<int[]>() : new int[3];

        data.ColorWeights = root["ColorWeights"] != null ? root["ColorWeights"].ToObject<List<int>>() : new List<int>();
        data.ColorWeightValues = new List<TBlockColor>();
        for (int i = 0; i < data.ColorWeights.Count; i++)
        {
            for (int w = 0; w < data.ColorWeights[i]; w++)
            {
                data.ColorWeightValues.Add((TBlockColor)(i + (int)TBlockColor.Red));
            }
        }

        data.ReadCells(root);
        data.ReadLinks(root);

        data.CollectTargets = root["CollectTargets"] != null ? root["CollectTargets"].ToObject<List<CollectData>>() : new List<CollectData>();
        data.Boss = root["Boss"] != null ? root["Boss"].ToObject<StageBoss>() : null;
        data.BearGameList = root["Bears"] != null ? root["Bears"].ToObject<List<BearData>>() : new List<BearData>();
        data.CheckFish();
        data.SetupCollects();
        return data;
    }

    private void ReadCells(JObject root)
    {
        int countX = GameUtil.BlockCountX;
        int countY = GameUtil.BlockCountY;
        GridData = new int[countX, countY];
        PowerDownData = new int[countX, countY];
        StageBlocks = new StageBlock[countX, countY];

        JArray rows = (JArray)root["Grid"];
        for (int y = 0; y < rows.Count && y < countY; y++)
        {
            string row = (string)rows[y];
            for (int x = 0; x < row.Length && x < countX; x++)
            {
                GridData[x, y] = GridFlagsOf(row[x]);
                StageBlocks[x, y] = new StageBlock();
            }
        }

        JArray blockRows = (JArray)root["Blocks"];
        if (blockRows != null)
        {
            for (int y = 0; y < blockRows.Count && y < countY; y++)
            {
                string row = (string)blockRows[y];
                for (int x = 0; x < row.Length && x < countX; x++)
                {
                    if (StageBlocks[x, y] != null)
                    {
                        StageBlocks[x, y].BlockColor = ColorOf(row[x]);
                    }
                }
            }
        }

        JObject cells = (JObject)root["Cells"];
        if (cells != null)
        {
            foreach (KeyValuePair<string, JToken> cell in cells)
            {
                string[] parts = cell.Key.Split(',');
                int x = int.Parse(parts[0]);
                int y = int.Parse(parts[1]);
                StageBlock block = cell.Value.ToObject<StageBlock>();
                if (block.BlockColor == TBlockColor.None && StageBlocks[x, y] != null)
                {
                    block.BlockColor = StageBlocks[x, y].BlockColor;
                }
                StageBlocks[x, y] = block;
                GridData[x, y] |= (int)(block.Grid | GridFlag.Grid);
                PowerDownData[x, y] = (int)block.PowerDown;
            }
        }

        for (int x = 0; x < countX; x++)
        {
            for (int y = 0; y < countY; y++)
            {
                if (GridData[x, y] == (int)GridType.EMPTY)
                {
                    continue;
                }
                CountCell(x, y);
            }
        }
    }

    private void CountCell(int x, int y)
    {
        if (CheckGridFlag(x, y, GridFlag.Jelly) || CheckGridFlag(x, y, GridFlag.JellyDouble))
        {
            JellyCount++;
        }
        PowerDownEnum powerDown = GetPowerDown(x, y);
        if (IsFillingPowerDown(powerDown))
        {
            RemoveFlag(x, y, GridFlag.GenerateCap);
            AddFlag(x, y, GridFlag.NotGenerateCap);
        }
        if ((powerDown >= PowerDownEnum.Stone1 && powerDown <= PowerDownEnum.Stone6)
            || (powerDown >= PowerDownEnum.Nest && powerDown <= PowerDownEnum.Nest_6))
        {
            StoneCount++;
        }
        if (powerDown == PowerDownEnum.Cream1)
        {
            CreamCount++;
            SelfGrowBlockCount++;
        }
        if (powerDown == PowerDownEnum.Chocolate1 || powerDown == PowerDownEnum.Chocolate2)
        {
            ChocolateCount++;
            SelfGrowBlockCount++;
        }
        if (StageBlocks[x, y].Special == TSpecialBlock.WenXiang)
        {
            WenXiangCount++;
        }
    }

    private void ReadLinks(JObject root)
    {
        PortalToMap = new Dictionary<int, Portal>();
        TransporterFromMap = new Dictionary<int, Portal>();
        TransporterToMap = new Dictionary<int, Portal>();
        if (root["Portals"] != null)
        {
            List<Portal> portals = root["Portals"].ToObject<List<Portal>>();
            for (int i = 0; i < portals.Count; i++)
            {
                Portal portal = portals[i];
                if (portal.flag == 1)
                {
                    PortalToMap[portal.to.ToInt()] = portal;
                }
                else
                {
                    TransporterFromMap[portal.from.ToInt()] = portal;
                    TransporterToMap[portal.to.ToInt()] = portal;
                }
            }
        }

        BigGridsMap = new Dictionary<int, int>();
        BigGrids = new List<BigGridData>();
        JArray bigGrids = (JArray)root["BigGrids"];
        if (bigGrids == null)
        {
            return;
        }
        foreach (JToken item in bigGrids)
        {
            BigGridData bigGrid = new BigGridData();
            bigGrid.Anchor = new Position((int)item["x"], (int)item["y"]);
            bigGrid.SpriteName = (string)item["Sprite"];
            bigGrid.SpriteSize = new Vector2((int)item["Width"], (int)item["Height"]);
            bigGrid.Strenth = (int)item["Strenth"];
            BigGridsMap[bigGrid.Anchor.ToInt()] = BigGrids.Count;
            BigGrids.Add(bigGrid);
            for (int x = bigGrid.Anchor.x; x < bigGrid.Anchor.x + (int)bigGrid.SpriteSize.x; x++)
            {
                for (int y = bigGrid.Anchor.y; y < bigGrid.Anchor.y + (int)bigGrid.SpriteSize.y; y++)
                {
                    PowerDownData[x, y] = (int)PowerDownEnum.BigBlock;
                    RemoveFlag(x, y, GridFlag.GenerateCap);
                    AddFlag(x, y, GridFlag.NotGenerateCap);
                }
            }
        }
    }

    /// <summary>
    /// Numbers the targets and picks the ones shown first: three at most on a normal stage, all of
    /// them on other stages. The others wait in list order.
    /// </summary>
    private void SetupCollects()
    {
        CollectDisplayCount = m_stageType == StageType.Normal
            ? Mathf.Min(MaxDisplayCollects, CollectTargets.Count)
            : CollectTargets.Count;
        CollectState waiting = GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
            ? CollectState.WaitCollecting
            : CollectState.WaitToCollect;
        DisplayCollects = new List<CollectData>();
        for (int i = 0; i < CollectTargets.Count; i++)
        {
            CollectData target = CollectTargets[i];
            target.CollectIndex = i;
            target.UICount = 0;
            if (target.Power <= 0)
            {
                target.Power = 1;
            }
            if (i < CollectDisplayCount)
            {
                target.State = CollectState.Collecting;
                target.DisplayIndex = i;
                DisplayCollects.Add(target);
            }
            else
            {
                target.State = waiting;
            }
        }
    }

    private static int GridFlagsOf(char c)
    {
        switch (c)
        {
            case 'o':
                return (int)(GridFlag.Grid | GridFlag.GenerateCap);
            case 'j':
                return (int)(GridFlag.Grid | GridFlag.GenerateCap | GridFlag.Jelly);
            case 'J':
                return (int)(GridFlag.Grid | GridFlag.GenerateCap | GridFlag.JellyDouble);
        }
        return (int)GridType.EMPTY;
    }

    private static TBlockColor ColorOf(char c)
    {
        switch (c)
        {
            case 'r':
                return TBlockColor.Red;
            case 'y':
                return TBlockColor.Yellow;
            case 'w':
                return TBlockColor.White;
            case 'b':
                return TBlockColor.Blue;
            case 'p':
                return TBlockColor.Pink;
            case 'u':
                return TBlockColor.Purple;
        }
        return TBlockColor.None;
    }
}
