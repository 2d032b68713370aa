using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using HedgehogTeam.EasyTouch;
using UnityEngine;

/// <summary>
/// The rules of a stage: the board of pieces (CapBlock) and cells (GridData), the player's swaps,
/// matches of three or more, special pieces and their effects, blockers, drops and refills, steps,
/// score and stars, collect targets, the boss, fish and fruit, time bombs, items, and the end of the
/// stage. Everything random comes from one MyRandom seeded by the stage, so a stage plays the same
/// way for the same moves.
///
/// A move runs in phases, one Update (frame) after another: Swap (the two pieces change places),
/// Eat (matched pieces shrink away), Drop (pieces fall and new ones come in), then again Eat if the
/// drop made matches, until the board settles; then the step ends (time bombs, boss, cream) and
/// the stage is checked for its end.
///
/// Input: a swipe on a piece object "Block(x,y)" (EasyTouch swipe; the piece is found by a raycast
/// from the game camera) swaps it with its neighbour in that direction; a tap selects a piece and a
/// tap on a neighbour swaps the two; while an item is chosen a tap goes to UIGameBottom.SelectTarget.
/// The views (GameZone, GameHead, UIGameBottom, ...) are driven from here.
/// </summary>
public class GameLogic : MonoBehaviour
{
    private const float SwapTime = 0.2f;
    private const float DropTimePerCell = 0.08f;
    private const float ShowTimeInterval = 0.1f;
    private const float HelpDelay = 5f;
    private const float PulseTime = 0.6f;
    private const float WinWindowTime = 2f;
    private const float FailWindowTime = 2.3f;
    private const float TimeBombBombedTime = 1f;
    private const float SwipeMinDistance = 1f;
    private const int ScorePerBlock = 10;
    private const int ScorePerSpecial = 50;
    private const int ScorePerBlocker = 20;
    private const int ScorePerLeftStep = 100;
    private const int PreGamePlusStep = 5;
    private const int BossTimeBombSteps = 5;
    private const int ResortTries = 20;

    private enum Phase
    {
        /// <summary>No stage on the board.</summary>
        None,
        /// <summary>Waiting for the player.</summary>
        Idle,
        Swap,
        SwapBack,
        /// <summary>The pieces move to their shuffled cells.</summary>
        Shuffle,
        Eat,
        Drop,
        /// <summary>Won: the steps left turn into score.</summary>
        ShowTime,
        /// <summary>Lost for now: the game-end window offers to play on.</summary>
        WaitEnd,
        /// <summary>The stage is over.</summary>
        End,
    }

    /// <summary>A piece sliding from one place to another in a swap or a drop.</summary>
    private class BlockMove
    {
        public CapBlock block;
        public Vector3 from;
        public Vector3 to;
        public float duration;
        public float time;
    }

    /// <summary>Pieces of one colour matched together: one or more crossing runs.</summary>
    private class MatchGroup
    {
        public List<Position> cells = new List<Position>();
        public int longestRow;
        public int longestColumn;
        public Position cross = Position.UnAvailablePos;
    }

    private static readonly Regex CellName = new Regex(@"\((\d+),(\d+)\)$");
    private static readonly TDirection[] Sides = { TDirection.EDir_Up, TDirection.EDir_Right, TDirection.EDir_Down, TDirection.EDir_Left };

    private static GameLogic s_singleton;

    private GamePool m_gamePool;
    private GameTransporter m_transporter;
    private GameObject m_gridInstance;
    private GameObject m_mainBtn;
    private bool m_zoneReady;
    private bool m_boardBuilt;

    private CapBlock[,] m_blocks;
    private GridData[,] m_gridDatas;
    private GridSprites[,] m_gridBackImage;

    private MyRandom m_random;
    private Phase m_phase = Phase.None;
    private float m_phaseTime;
    private bool m_paused;
    private TGameFlow m_gameFlow = TGameFlow.EGameState_Playing;
    private TGameFailReason m_failReason = TGameFailReason.None;
    private float m_boardLeft;
    private float m_boardTop;

    private int m_score;
    private int m_cascade;
    private int m_roundScore;
    private int m_roundBossDamage;
    private bool m_stepPending;
    private bool m_growBlockHit;
    private bool m_bossSkillPending;
    /// <summary>Set once this play of the stage was offered five free steps (UIFreeAddStep).</summary>
    private bool m_freeStepsOffered;
    private bool m_inputBound;

    private Position m_swapA = Position.UnAvailablePos;
    private Position m_swapB = Position.UnAvailablePos;
    private bool m_swapByItem;
    private Action m_swapCallback;
    private Position m_selected = Position.UnAvailablePos;
    private Position m_exchangeFirst = Position.UnAvailablePos;
    private Position m_swipeStart = Position.UnAvailablePos;
    private Vector2 m_swipeDelta;
    private bool m_swipeHandled;

    private List<Position> m_eating = new List<Position>();
    private Dictionary<int, CapBlock> m_newSpecials = new Dictionary<int, CapBlock>();
    private HashSet<int> m_damagedCells = new HashSet<int>();
    private HashSet<BigGridData> m_damagedBigGrids = new HashSet<BigGridData>();
    private List<int> m_changedTargets = new List<int>();
    private int m_fruitsCollected;
    private float m_eatDuration;
    private List<BlockMove> m_moves = new List<BlockMove>();
    private Dictionary<TBlockColor, List<int>> m_collectKeys = new Dictionary<TBlockColor, List<int>>();

    private List<CapBlock> m_pulseBlocks = new List<CapBlock>();
    private float m_pulseTime;
    private float m_idleTime;
    private bool m_helpShown;

    /// <summary>
    /// The game logic; made on first use, on an object of its own, and kept for every stage.
    /// </summary>
    public static GameLogic Singleton
    {
        get
        {
            if (s_singleton == null)
            {
                new GameObject("GameLogic").AddComponent<GameLogic>();
            }
            return s_singleton;
        }
    }

    /// <summary>Scale of a piece-sized sprite at the board's piece size.</summary>
    public static float BlockScaleX { get; private set; } = 1f;

    public static float BlockScaleY { get; private set; } = 1f;

    /// <summary>The menu button shown in place of the HUD's while a stage is played.</summary>
    public GameObject m_mainBtnInGame
    {
        get
        {
            if (m_mainBtn == null)
            {
                m_mainBtn = GameObject.Find("NGUIRootGameArea/MainBtnInGame");
            }
            return m_mainBtn;
        }
    }

    /// <summary>The stage as it is being played; GlobalVars.CurStageData keeps the file's values.</summary>
    public StageData PlayingStageData { get; private set; }

    /// <summary>First and last column and row that hold cells (inclusive).</summary>
    public int BlockXStart { get; private set; }

    public int BlockXEnd { get; private set; }

    public int BlockYStart { get; private set; }

    public int BlockYEnd { get; private set; }

    public float CurBlockWidth { get; private set; }

    public float CurBlockHeight { get; private set; }

    /// <summary>True while the steps left of a won stage turn into score.</summary>
    public bool IsShowTime { get; private set; }

    /// <summary>Cell (Position.ToInt) of the last piece that scored; stars fly from there.</summary>
    public int LastGetProgressPos { get; private set; }

    private void Awake()
    {
        s_singleton = this;
        m_gamePool = new GamePool();
        m_blocks = new CapBlock[GameUtil.BlockCountX, GameUtil.BlockCountY];
        m_gridDatas = new GridData[GameUtil.BlockCountX, GameUtil.BlockCountY];
        m_gridBackImage = new GridSprites[GameUtil.BlockCountX, GameUtil.BlockCountY];
    }

    private void OnDestroy()
    {
        UnbindInput();
        if (s_singleton == this)
        {
            s_singleton = null;
        }
    }

    #region Start and end of a stage

    /// <summary>
    /// Sets up stage GlobalVars.CurStageNum: reads its file if GlobalVars.CurStageData holds another
    /// stage, builds the board and resets the game windows. PlayStartEffect then shows them.
    /// </summary>
    public void Init()
    {
        ClearGame();
        if (GlobalVars.CurStageData == null || GlobalVars.CurStageData.StageNum != GlobalVars.CurStageNum)
        {
            GlobalVars.CurStageData = StageData.LoadStageData(GlobalVars.CurStageNum);
        }
        // The comic counts the play it starts: a new player's first stage, before any map is made.
        bool countedByComic = PlayingStageData == null && MapController.Instance == null;
        PlayingStageData = GlobalVars.CurStageData.CreatePlayingData();
        m_random = new MyRandom(PlayingStageData.Seed);
        if (PlayingStageData.StepLimit > 0)
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                PlayingStageData.StepLimit += TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.PlusStep);
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                PlayingStageData.StepLimit += TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.PlusChallengeStep);
            }
        }

        m_score = 0;
        m_cascade = 0;
        m_stepPending = false;
        m_growBlockHit = false;
        m_bossSkillPending = false;
        m_freeStepsOffered = false;
        m_paused = false;
        m_failReason = TGameFailReason.None;
        m_gameFlow = TGameFlow.EGameState_Playing;
        IsShowTime = false;
        m_swapA = Position.UnAvailablePos;
        m_swapB = Position.UnAvailablePos;
        m_exchangeFirst = Position.UnAvailablePos;
        m_selected = Position.UnAvailablePos;
        m_pulseBlocks.Clear();
        m_pulseTime = 0;

        InitBoss();
        InitGeometry();
        BuildBoard();
        RefreshBlockCollectFlag();
        InitWindows();
        BindInput();
        if (!countedByComic)
        {
            LocalUser.Current.GameStatistics.GetStageStatistics().StartPlay();
        }
        m_idleTime = 0;
        m_phase = Phase.Idle;
    }

    /// <summary>
    /// Shows the game windows for the stage Init set up and the HUD's menu, starts its music and the
    /// first-time hints.
    /// </summary>
    public void PlayStartEffect()
    {
        UIGameBackground background = UIWindowManager.Singleton.GetUIWindow<UIGameBackground>();
        background.ShowWindow();
        background.SetSplitPos(m_boardTop);

        GameHead.Instance.SetTableY(-m_boardTop);
        GameHead.Instance.ShowWindow();
        GameHead.Instance.FlyTarget();
        UIGameHeadNormal normalHead = GameHead.Instance.Normal as UIGameHeadNormal;
        if (normalHead != null && PlayingStageData.GetStageType() == StageType.Normal && PlayingStageData.CollectTargets.Count > 0)
        {
            normalHead.LoadCharacter();
            normalHead.StartMoveCharacter();
        }
        GameHead.Instance.Progress.OnChangeStep(PlayingStageData.StepLimit);
        // The free item an ad gave on the stage info is applied once, as a bought pre-game item is.
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None)
        {
            UsePreGameItem(GlobalVars.FreeStartStageItem);
            GlobalVars.FreeStartStageItem = PurchasedItem.None;
        }

        UIGameBottom bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
        bottom.ShowWindow();
        bottom.AlertTimeOutItem();
        HudManager.Instance.JustShowMainMenu();

        PlayMusic();
        UIBirdHat.HideHatBlock();
        if (!UIBirdHat.CheckHat())
        {
            CheckFTUE();
        }
    }

    /// <summary>
    /// Removes the board and stops listening to input; the stage data stays for the windows still
    /// reading it.
    /// </summary>
    public void ClearGame()
    {
        UnbindInput();
        ClearHelpPoint();
        Deselect();
        StopPulse();
        m_moves.Clear();
        m_eating.Clear();
        m_newSpecials.Clear();
        if (m_boardBuilt)
        {
            for (int x = BlockXStart; x <= BlockXEnd; x++)
            {
                for (int y = BlockYStart; y <= BlockYEnd; y++)
                {
                    FreeBlock(new Position(x, y));
                }
            }
            m_gamePool.DeactiveAllSprite();
            GameZone.Singleton.ReleaseGridBackImage();
            GameZone.Singleton.ReleaseAngles();
            m_transporter.Clear();
            m_boardBuilt = false;
        }
        IsShowTime = false;
        m_phase = Phase.None;
    }

    /// <summary>
    /// Tutorial check after the start effects: the stage's tutorial becomes the current one, and a
    /// stage with a tutorial runs in the tutorial flow.
    /// </summary>
    public void CheckFTUE()
    {
        FtueManager.Instance.LoadStageFtue(FtueManager.FtueType.Character_Introduction);
        if (GameUtil.CheckNeedFTUE())
        {
            m_gameFlow = TGameFlow.EGameState_FTUE;
            UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().ShowFTUE();
        }
        else
        {
            m_gameFlow = TGameFlow.EGameState_Playing;
        }
    }

    public TGameFlow GetGameFlow()
    {
        return m_gameFlow;
    }

    /// <summary>
    /// Going back to playing after the game-end window (more steps or bomb time bought) lets the
    /// player move again.
    /// </summary>
    public void SetGameFlow(TGameFlow flow)
    {
        m_gameFlow = flow;
        if (flow == TGameFlow.EGameState_Playing && m_phase == Phase.WaitEnd)
        {
            WaitForMove();
        }
    }

    public TGameFailReason GetFailReason()
    {
        return m_failReason;
    }

    public void SetGameFailReason(TGameFailReason reason)
    {
        m_failReason = reason;
    }

    /// <summary>
    /// The stage is lost for good: its popups (the end-of-steps window) close, the head plays its
    /// failed animation and the board takes no more input.
    /// </summary>
    public void ChangeGameFailedState(TGameFailReason reason)
    {
        GameState.Instance.ClosePopUpWindow(true, true);
        m_failReason = reason;
        m_phase = Phase.End;
        UnbindInput();
        ClearHelpPoint();
        Deselect();
        GameHead.Instance.PlayFailedAnim();
        UIGameProgress progress = GameHead.Instance.Progress as UIGameProgress;
        if (progress != null)
        {
            progress.RefreshFailTime(false);
        }
    }

    /// <summary>
    /// The player gives up after no move was left, or after a stage without targets ended short of
    /// its first star score.
    /// </summary>
    public void EndGameCannotResort()
    {
        GameState.Instance.ClosePopUpWindow(true, false);
        ChangeGameFailedState(m_failReason);
        Timer.AddDelayFunc(FailWindowTime, () =>
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                GameState.Instance.PopUpChallengeStageUI(true);
            }
            else
            {
                GameState.Instance.PopUpRetryUI(true);
            }
        });
    }

    public void PauseGame()
    {
        m_paused = true;
        ClearHelpPoint();
        Deselect();
    }

    /// <summary>
    /// Plays on after PauseGame; with resetHelp the move hint waits its full delay again.
    /// </summary>
    public void ResumeGame(bool resetHelp = false)
    {
        m_paused = false;
        if (resetHelp)
        {
            m_idleTime = 0;
        }
    }

    /// <summary>
    /// Clears what the board shows for the player (hint, selection, swap item) before another
    /// window opens over it.
    /// </summary>
    public void HideUI()
    {
        ClearHelpPoint();
        Deselect();
        CancelExchangeBlock();
    }

    public void PlayMusic()
    {
        if (!GlobalVars.UseMusic)
        {
            return;
        }
        if (PlayingStageData != null && PlayingStageData.GetStageType() == StageType.Boss)
        {
            AudioController.PlayMusic("BossMusic");
        }
        else
        {
            AudioController.PlayMusic("GameMusic");
        }
    }

    /// <summary>
    /// Moving is possible when the board is at rest and waits for the player. With checkFtue the
    /// tutorial flow counts as not movable.
    /// </summary>
    public bool IsMoveAble(bool checkFtue = true)
    {
        if (m_phase != Phase.Idle || m_paused)
        {
            return false;
        }
        return !checkFtue || m_gameFlow != TGameFlow.EGameState_FTUE;
    }

    /// <summary>
    /// True when no piece is swapping, being eaten or falling.
    /// </summary>
    public bool IsDropAnimEnd()
    {
        return m_phase != Phase.Swap && m_phase != Phase.SwapBack && m_phase != Phase.Shuffle && m_phase != Phase.Eat && m_phase != Phase.Drop;
    }

    #endregion

    #region Board geometry

    /// <summary>
    /// Board x of column x (a cell's centre; the board origin is its top left, y growing down). A
    /// packed position (Position.ToInt) gives its column.
    /// </summary>
    public float GetXPos(int x)
    {
        return Mathf.Round(GetXPosF(x % GameUtil.BlockCountX));
    }

    public float GetXPosF(int x)
    {
        return m_boardLeft + (x - BlockXStart + 0.5f) * CurBlockWidth;
    }

    /// <summary>
    /// Board y (downward) of the centre of cell (x, y), rounded to whole units.
    /// </summary>
    public float GetYPos(int x, int y)
    {
        return Mathf.Round(GetYPosF(x, y));
    }

    /// <summary>
    /// Board y of a packed position (Position.ToInt).
    /// </summary>
    public float GetYPos(int pos)
    {
        Position p = Position.CreatePosition(pos);
        return GetYPos(p.x, p.y);
    }

    public float GetYPosF(int x, int y)
    {
        return m_boardTop + (y - BlockYStart + 0.5f) * CurBlockHeight;
    }

    public CapBlock GetBlock(Position pos)
    {
        if (!GameUtil.CheckPosAvailable(pos))
        {
            return null;
        }
        return m_blocks[pos.x, pos.y];
    }

    private Vector3 CellPosition(int x, int y)
    {
        return new Vector3(GetXPosF(x), -GetYPosF(x, y), 0);
    }

    /// <summary>
    /// Bounds of the cells, the piece size for that width (config BlockWidth for up to eight
    /// columns, BlockWidth9 and BlockWidth10 for wider boards) and the board's place, centred.
    /// </summary>
    private void InitGeometry()
    {
        BlockXStart = GameUtil.BlockCountX;
        BlockYStart = GameUtil.BlockCountY;
        BlockXEnd = -1;
        BlockYEnd = -1;
        for (int x = 0; x < GameUtil.BlockCountX; x++)
        {
            for (int y = 0; y < GameUtil.BlockCountY; y++)
            {
                if (PlayingStageData.GridData[x, y] == (int)GridType.EMPTY)
                {
                    continue;
                }
                BlockXStart = Mathf.Min(BlockXStart, x);
                BlockXEnd = Mathf.Max(BlockXEnd, x);
                BlockYStart = Mathf.Min(BlockYStart, y);
                BlockYEnd = Mathf.Max(BlockYEnd, y);
            }
        }

        int columns = BlockXEnd - BlockXStart + 1;
        int rows = BlockYEnd - BlockYStart + 1;
        if (columns >= 10)
        {
            CurBlockWidth = GameUtil.BlockWidth10;
            CurBlockHeight = GameUtil.BlockHeight10;
        }
        else if (columns == 9)
        {
            CurBlockWidth = GameUtil.BlockWidth9;
            CurBlockHeight = GameUtil.BlockHeight9;
        }
        else
        {
            CurBlockWidth = GameUtil.BlockWidth;
            CurBlockHeight = GameUtil.BlockHeight;
        }
        BlockScaleX = GameUtil.BlockWidth > 0 ? CurBlockWidth / GameUtil.BlockWidth : 1f;
        BlockScaleY = GameUtil.BlockHeight > 0 ? CurBlockHeight / GameUtil.BlockHeight : 1f;
        m_boardLeft = (BaseApplication.BaseSingleton.Width - columns * CurBlockWidth) / 2f;
        m_boardTop = (BaseApplication.BaseSingleton.Height - rows * CurBlockHeight) / 2f;
    }

    #endregion

    #region Building the board

    private void BuildBoard()
    {
        if (!m_zoneReady)
        {
            m_gridInstance = GameState.Instance.GameArea.transform.FindChild("GridPool/GridInstance").gameObject;
            GameZone.Singleton.InitSingleton(m_gridInstance, m_gridDatas, m_blocks, m_gridBackImage);
            m_transporter = new GameTransporter(m_gridBackImage, m_gridInstance);
            m_zoneReady = true;
        }
        m_gridInstance.transform.localScale = new Vector3(BlockScaleX, BlockScaleY, 1f);
        m_gamePool.CheckFreeCapBlock();

        GameZone zone = GameZone.Singleton;
        zone.InitRes(BlockScaleX, BlockScaleY);
        zone.InitLogic();
        zone.InitBackImages(BlockXStart, BlockXEnd, BlockYStart, BlockYEnd);

        CreateCellsAndBlocks();
        if (!HasPossibleMove() && Resort())
        {
            // Before the first frame the pieces go straight to their shuffled cells.
            for (int i = 0; i < m_moves.Count; i++)
            {
                m_moves[i].block.m_blockTransform.localPosition = m_moves[i].to;
            }
            m_moves.Clear();
        }

        GameUtil.InitMultiColor();
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                zone.ProcessGridSprites(x, y);
            }
        }
        InitFish();
        InitFruitExits();
        zone.ProcessAngles4Dir();
        zone.RefreshBigGrids(CurBlockWidth);
        zone.PrepareBackground();

        m_transporter.InitLogic();
        m_transporter.GeneratePortalGameObject();
        new GameEffect(CapBlock.m_capInstance.parent).InitRes(m_blocks, PlayingStageData);
        m_boardBuilt = true;
    }

    /// <summary>
    /// Cells get their hits from the file, big grids their cells, and every cell that holds a
    /// piece gets one: the file's, or a random colour that makes no line of three.
    /// </summary>
    private void CreateCellsAndBlocks()
    {
        for (int y = 0; y < GameUtil.BlockCountY; y++)
        {
            for (int x = 0; x < GameUtil.BlockCountX; x++)
            {
                m_gridDatas[x, y] = null;
                if (!IsGridCell(x, y))
                {
                    continue;
                }
                StageBlock stageBlock = PlayingStageData.StageBlocks[x, y];
                GridData gridData = new GridData();
                gridData.Life = Mathf.Max(1, stageBlock.Hp);
                m_gridDatas[x, y] = gridData;
            }
        }
        for (int i = 0; i < PlayingStageData.BigGrids.Count; i++)
        {
            BigGridData bigGrid = PlayingStageData.BigGrids[i];
            for (int x = bigGrid.Anchor.x; x < bigGrid.Anchor.x + (int)bigGrid.SpriteSize.x; x++)
            {
                for (int y = bigGrid.Anchor.y; y < bigGrid.Anchor.y + (int)bigGrid.SpriteSize.y; y++)
                {
                    m_gridDatas[x, y].bigGridData = bigGrid;
                }
            }
        }

        for (int y = 0; y < GameUtil.BlockCountY; y++)
        {
            for (int x = 0; x < GameUtil.BlockCountX; x++)
            {
                if (!HoldsBlock(x, y))
                {
                    continue;
                }
                StageBlock stageBlock = PlayingStageData.StageBlocks[x, y];
                TSpecialBlock special = stageBlock.Special;
                TBlockColor color = stageBlock.BlockColor;
                if (special == TSpecialBlock.Gift || special == TSpecialBlock.WenXiang || special == TSpecialBlock.EatAColor)
                {
                    color = TBlockColor.None;
                }
                else if (special == TSpecialBlock.Nut)
                {
                    color = TBlockColor.Nut;
                }
                else if (color == TBlockColor.None)
                {
                    color = StartColor(x, y);
                }
                CapBlock block = NewBlock(color, special);
                if (special == TSpecialBlock.TimeBomb)
                {
                    block.Hp = stageBlock.TimeCountDown;
                }
                else if (special == TSpecialBlock.Nut || special == TSpecialBlock.WenXiang)
                {
                    block.Hp = Mathf.Max(1, stageBlock.Hp);
                }
                PowerDownEnum powerDown = PlayingStageData.GetPowerDown(x, y);
                if (powerDown == PowerDownEnum.Cage || powerDown == PowerDownEnum.CageDouble)
                {
                    block.CurState = BlockState.Locked;
                }
                PlaceBlock(block, x, y);
                block.m_blockTransform.localPosition = CellPosition(x, y);
            }
        }
    }

    private TBlockColor StartColor(int x, int y)
    {
        TBlockColor color = GetRandomColor();
        for (int i = 0; i < 10 && (MakesLineLeft(x, y, color) || MakesLineUp(x, y, color)); i++)
        {
            color = GetRandomColor();
        }
        return color;
    }

    private bool MakesLineLeft(int x, int y, TBlockColor color)
    {
        return x >= 2 && ColorAt(x - 1, y) == color && ColorAt(x - 2, y) == color;
    }

    private bool MakesLineUp(int x, int y, TBlockColor color)
    {
        return y >= 2 && ColorAt(x, y - 1) == color && ColorAt(x, y - 2) == color;
    }

    private TBlockColor ColorAt(int x, int y)
    {
        CapBlock block = m_blocks[x, y];
        return block == null ? TBlockColor.None : block.color;
    }

    /// <summary>
    /// Fish hide under the cells of their bear area; the sprite of a fish sits in its first cell.
    /// </summary>
    private void InitFish()
    {
        if (PlayingStageData.BearCount == 0)
        {
            return;
        }
        Transform fishTemplate = GameState.Instance.GameArea.transform.FindChild("GridPool/FishInstance");
        for (int i = 0; i < PlayingStageData.BearGameList.Count; i++)
        {
            BearData bear = PlayingStageData.BearGameList[i];
            bear.IsCollect = false;
            bear.Refresh();
            for (int x = bear.StartPos.x; x < bear.StartPos.x + bear.Range.x; x++)
            {
                for (int y = bear.StartPos.y; y < bear.StartPos.y + bear.Range.y; y++)
                {
                    if (m_gridBackImage[x, y] != null)
                    {
                        m_gridBackImage[x, y].hasFish = true;
                    }
                }
            }
            GameObject fish = Instantiate(fishTemplate.gameObject) as GameObject;
            fish.transform.parent = m_gridInstance.transform.parent;
            fish.transform.localScale = m_gridInstance.transform.localScale;
            Vector3 first = CellPosition(bear.StartPos.x, bear.StartPos.y);
            fish.transform.localPosition = first + new Vector3((bear.Range.x - 1) * CurBlockWidth / 2f, -(bear.Range.y - 1) * CurBlockHeight / 2f, 0);
            fish.SetActive(true);
            UISprite sprite = fish.GetComponent<UISprite>();
            sprite.spriteName = "Fish" + bear.BearSize;
            sprite.depth = 2;
            m_gridBackImage[bear.StartPos.x, bear.StartPos.y].layerFish = sprite;
        }
    }

    /// <summary>
    /// On a fruit stage, the bottom cell of each column shows where fruit leaves the board.
    /// </summary>
    private void InitFruitExits()
    {
        if (PlayingStageData.GetStageType() != StageType.Gift)
        {
            return;
        }
        GameObject exitRes = Resources.Load("Effects/FruitExit") as GameObject;
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                if (!IsFruitExit(x, y))
                {
                    continue;
                }
                GameObject exit = Instantiate(exitRes) as GameObject;
                exit.transform.parent = m_gridInstance.transform.parent;
                exit.transform.localScale = m_gridInstance.transform.localScale;
                exit.transform.localPosition = CellPosition(x, y) + new Vector3(0, -CurBlockHeight / 2f, 0);
                exit.SetActive(true);
                m_gridBackImage[x, y].fruitExit = exit;
            }
        }
    }

    private void InitBoss()
    {
        StageBoss boss = PlayingStageData.Boss;
        if (boss == null)
        {
            return;
        }
        boss.BossHp1 = boss.BossHp;
        boss.State = BossState.Normal;
        boss.DmgInStep = 0;
        boss.LastStateChangeLeftStep = PlayingStageData.StepLimit;
        boss.SkillStepCD = boss.SkillStep;
        boss.ChangeBlockCount = Mathf.Max(1, boss.SkillDmg);
        boss.UsePowerDown = boss.SkillType == BossSkillType.TimeBomb ? PowerDownEnum.TimeBomb : PowerDownEnum.Stone1;
    }

    private void InitWindows()
    {
        if (GameHead.Instance == null)
        {
            new GameHead();
        }
        GameHead.Instance.Init(PlayingStageData);
        GameHead.Instance.Reset();
        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().Reset();
        UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().Reset();
        UIBirdHat.Reset();
    }

    /// <summary>
    /// Shows every piece again at its cell, as the stage editor needs them.
    /// </summary>
    public void SetBlockActive()
    {
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block == null)
                {
                    continue;
                }
                block.SetActive(true);
                block.SetVisible(true);
                block.SetScale(Vector3.one);
                block.m_blockTransform.localPosition = CellPosition(x, y);
            }
        }
    }

    #endregion

    #region Cells and pieces

    private bool IsGridCell(int x, int y)
    {
        if (x < 0 || x >= GameUtil.BlockCountX || y < 0 || y >= GameUtil.BlockCountY)
        {
            return false;
        }
        return PlayingStageData.GridData[x, y] != (int)GridType.EMPTY;
    }

    private bool IsGridCell(Position p)
    {
        return IsGridCell(p.x, p.y);
    }

    /// <summary>
    /// A board cell that nothing fills, so it holds a piece.
    /// </summary>
    private bool HoldsBlock(int x, int y)
    {
        return IsGridCell(x, y) && !StageData.IsFillingPowerDown(PlayingStageData.GetPowerDown(x, y));
    }

    /// <summary>
    /// A piece the player may swap: not caged, and not a nut or a stick of incense.
    /// </summary>
    private bool CanMove(Position p)
    {
        CapBlock block = GetBlock(p);
        if (block == null || block.CurState != BlockState.Normal)
        {
            return false;
        }
        return block.special != TSpecialBlock.Nut && block.special != TSpecialBlock.WenXiang;
    }

    /// <summary>
    /// Pieces of one of the six colours, except the colour bomb, line up in matches.
    /// </summary>
    private static bool IsMatchable(CapBlock block)
    {
        return block != null && block.IsColorBlock() && block.special != TSpecialBlock.EatAColor;
    }

    /// <summary>
    /// A plain piece that boss skills, cream, and pre-game items may take over.
    /// </summary>
    private bool IsPlainBlock(int x, int y)
    {
        CapBlock block = m_blocks[x, y];
        return block != null && block.special == TSpecialBlock.Normal && block.IsColorBlock()
            && block.CurState == BlockState.Normal && PlayingStageData.GetPowerDown(x, y) == PowerDownEnum.None;
    }

    private static bool IsNeighbour(Position a, Position b)
    {
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y) == 1;
    }

    /// <summary>
    /// Random colour of a new piece: from the stage's weights, else one of the first five colours.
    /// </summary>
    public TBlockColor GetRandomColor()
    {
        List<TBlockColor> weighted = PlayingStageData.ColorWeightValues;
        if (weighted.Count == 0)
        {
            return (TBlockColor)m_random.Next((int)TBlockColor.Red, (int)TBlockColor.Pink + 1);
        }
        return weighted[m_random.Next(0, weighted.Count)];
    }

    private CapBlock NewBlock(TBlockColor color, TSpecialBlock special)
    {
        CapBlock block = m_gamePool.GetFreeCapBlock();
        block.SetBlock(color, special);
        block.Hp = 0;
        block.CurState = BlockState.Normal;
        block.SetScale(Vector3.one);
        return block;
    }

    private void PlaceBlock(CapBlock block, int x, int y)
    {
        m_blocks[x, y] = block;
        block.m_blockTransform.name = "Block(" + x + "," + y + ")";
        block.SetDepthByPosition(y);
    }

    private void FreeBlock(Position p)
    {
        CapBlock block = m_blocks[p.x, p.y];
        if (block == null)
        {
            return;
        }
        m_blocks[p.x, p.y] = null;
        // Renamed at once, so a new piece in the cell is the only "Block(x,y)".
        block.m_blockTransform.name = "BlockFree";
        m_gamePool.MakeSpriteFree(block);
    }

    /// <summary>
    /// Takes the piece off cell (x, y), e.g. when cream grows over it.
    /// </summary>
    public void MakeSpriteFree(int x, int y)
    {
        FreeBlock(new Position(x, y));
    }

    #endregion

    #region Input

    private void BindInput()
    {
        if (m_inputBound)
        {
            return;
        }
        EasyTouch.On_SimpleTap += OnTap;
        EasyTouch.On_SwipeStart += OnSwipeStart;
        EasyTouch.On_Swipe += OnSwipe;
        m_inputBound = true;
    }

    private void UnbindInput()
    {
        if (!m_inputBound)
        {
            return;
        }
        EasyTouch.On_SimpleTap -= OnTap;
        EasyTouch.On_SwipeStart -= OnSwipeStart;
        EasyTouch.On_Swipe -= OnSwipe;
        m_inputBound = false;
    }

    /// <summary>
    /// The cell under the finger: the raycast from the game camera hits a piece "Block(x,y)" or a
    /// cell sprite named "...(x,y)", or something under one of them.
    /// </summary>
    private bool GetTouchedCell(Gesture gesture, out Position pos)
    {
        pos = Position.UnAvailablePos;
        Camera camera = GlobalVars.cameraGame.GetComponent<Camera>();
        Ray ray = camera.ScreenPointToRay(gesture.position);
        RaycastHit hit;
        if (!Physics.Raycast(ray, out hit, float.MaxValue))
        {
            return false;
        }
        for (Transform t = hit.collider.transform; t != null; t = t.parent)
        {
            Match match = CellName.Match(t.name);
            if (match.Success)
            {
                pos = new Position(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
                return IsGridCell(pos);
            }
        }
        return false;
    }

    /// <summary>
    /// A logic whose object is gone (its scene was dropped) stops listening to the gestures.
    /// </summary>
    private bool IsGone()
    {
        if (this != null)
        {
            return false;
        }
        UnbindInput();
        return true;
    }

    private void OnTap(Gesture gesture)
    {
        if (IsGone())
        {
            return;
        }
        Position pos;
        if (!IsMoveAble(false) || !GetTouchedCell(gesture, out pos))
        {
            return;
        }
        ClearHelpPoint();
        if (GlobalVars.UsingItem != PurchasedItem.None)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().SelectTarget(pos);
            return;
        }
        if (m_selected.IsAvailable() && IsNeighbour(m_selected, pos))
        {
            Position first = m_selected;
            Deselect();
            TrySwap(first, pos);
        }
        else if (m_selected.IsAvailable() && m_selected.Equals(pos))
        {
            Deselect();
        }
        else if (CanMove(pos))
        {
            Deselect();
            Select(pos);
        }
    }

    private void OnSwipeStart(Gesture gesture)
    {
        if (IsGone())
        {
            return;
        }
        m_swipeHandled = false;
        m_swipeDelta = Vector2.zero;
        if (!GetTouchedCell(gesture, out m_swipeStart))
        {
            m_swipeStart = Position.UnAvailablePos;
        }
    }

    /// <summary>
    /// Once the finger has moved, the piece under the swipe's start swaps with its neighbour in
    /// the main direction of the move (screen up is the row above).
    /// </summary>
    private void OnSwipe(Gesture gesture)
    {
        if (IsGone())
        {
            return;
        }
        if (m_swipeHandled || !m_swipeStart.IsAvailable())
        {
            return;
        }
        if (GlobalVars.UsingItem != PurchasedItem.None || !IsMoveAble(false))
        {
            return;
        }
        m_swipeDelta += gesture.deltaPosition;
        float dx = m_swipeDelta.x;
        float dy = m_swipeDelta.y;
        if (Mathf.Abs(dx) < SwipeMinDistance && Mathf.Abs(dy) < SwipeMinDistance)
        {
            return;
        }
        m_swipeHandled = true;
        TDirection direction;
        if (Mathf.Abs(dx) >= Mathf.Abs(dy))
        {
            direction = dx > 0 ? TDirection.EDir_Right : TDirection.EDir_Left;
        }
        else
        {
            direction = dy > 0 ? TDirection.EDir_Up : TDirection.EDir_Down;
        }
        ClearHelpPoint();
        Deselect();
        TrySwap(m_swipeStart, GameUtil.GoTo(m_swipeStart, direction, 1));
    }

    private void Select(Position pos)
    {
        m_selected = pos;
        ShowSelection(pos, true);
    }

    private void Deselect()
    {
        if (m_selected.IsAvailable())
        {
            ShowSelection(m_selected, false);
        }
        m_selected = Position.UnAvailablePos;
    }

    private void ShowSelection(Position pos, bool show)
    {
        CapBlock block = GetBlock(pos);
        if (block == null)
        {
            return;
        }
        block.m_addColorSprite.gameObject.SetActive(show);
        block.m_addColorSprite.alpha = show ? 0.6f : 0f;
    }

    /// <summary>
    /// First piece for the swap item.
    /// </summary>
    public void SelectFirstExchangeBlock(Position pos)
    {
        CancelExchangeBlock();
        if (!CanMove(pos))
        {
            return;
        }
        m_exchangeFirst = pos;
        ShowSelection(pos, true);
    }

    /// <summary>
    /// Second piece for the swap item: the two swap wherever they are, at no step, and
    /// onSwapped runs once they have changed places. A piece that cannot move is ignored.
    /// </summary>
    public void SelectSecondExchangeBlock(Position pos, Action onSwapped)
    {
        if (!m_exchangeFirst.IsAvailable() || !CanMove(pos) || pos.Equals(m_exchangeFirst) || m_phase != Phase.Idle)
        {
            return;
        }
        Position first = m_exchangeFirst;
        CancelExchangeBlock();
        StartSwap(first, pos, true, onSwapped);
    }

    public void CancelExchangeBlock()
    {
        if (m_exchangeFirst.IsAvailable())
        {
            ShowSelection(m_exchangeFirst, false);
        }
        m_exchangeFirst = Position.UnAvailablePos;
    }

    #endregion

    #region Swapping

    private bool TrySwap(Position a, Position b)
    {
        if (!IsGridCell(a) || !IsGridCell(b) || !IsNeighbour(a, b) || !CanMove(a) || !CanMove(b))
        {
            return false;
        }
        StartSwap(a, b, false, null);
        return true;
    }

    private void StartSwap(Position a, Position b, bool byItem, Action onSwapped)
    {
        m_swapA = a;
        m_swapB = b;
        m_swapByItem = byItem;
        m_swapCallback = onSwapped;
        ExchangeBlocks(a, b, SwapTime);
        m_phase = Phase.Swap;
    }

    private void ExchangeBlocks(Position a, Position b, float duration)
    {
        CapBlock blockA = m_blocks[a.x, a.y];
        CapBlock blockB = m_blocks[b.x, b.y];
        PlaceBlock(blockB, a.x, a.y);
        PlaceBlock(blockA, b.x, b.y);
        AddMove(blockA, CellPosition(b.x, b.y), duration);
        AddMove(blockB, CellPosition(a.x, a.y), duration);
    }

    private void OnSwapDone()
    {
        if (m_swapCallback != null)
        {
            Action callback = m_swapCallback;
            m_swapCallback = null;
            callback();
        }
        m_cascade = 1;
        if (TryStartSpecialExchange(m_swapA, m_swapB))
        {
            UseStepOfSwap();
            return;
        }
        List<MatchGroup> groups = FindMatches();
        if (groups.Count > 0)
        {
            UseStepOfSwap();
            BeginEat(groups, null, null, null);
            return;
        }
        if (m_swapByItem)
        {
            Settle();
            return;
        }
        ExchangeBlocks(m_swapA, m_swapB, SwapTime);
        m_phase = Phase.SwapBack;
    }

    /// <summary>
    /// Swapping a colour bomb with a coloured piece eats that colour; two colour bombs eat the
    /// board; two bombs both go off.
    /// </summary>
    private bool TryStartSpecialExchange(Position a, Position b)
    {
        CapBlock blockA = m_blocks[a.x, a.y];
        CapBlock blockB = m_blocks[b.x, b.y];
        if (!GameUtil.CanSpecialExchange(blockA.special, blockB.special))
        {
            return false;
        }
        bool colorA = blockA.special == TSpecialBlock.EatAColor;
        bool colorB = blockB.special == TSpecialBlock.EatAColor;
        List<Position> hits = new List<Position>();
        HashSet<int> spent = new HashSet<int>();
        if (colorA && colorB)
        {
            hits.AddRange(AllBlockCells(TBlockColor.None));
            spent.Add(a.ToInt());
            spent.Add(b.ToInt());
        }
        else if (colorA && blockB.IsColorBlock())
        {
            hits.Add(a);
            hits.AddRange(AllBlockCells(blockB.color));
            spent.Add(a.ToInt());
        }
        else if (colorB && blockA.IsColorBlock())
        {
            hits.Add(b);
            hits.AddRange(AllBlockCells(blockA.color));
            spent.Add(b.ToInt());
        }
        else if (GameUtil.IsBombSpecial(blockA.special) && GameUtil.IsBombSpecial(blockB.special))
        {
            hits.Add(a);
            hits.Add(b);
        }
        else
        {
            return false;
        }
        BeginEat(null, hits, null, spent);
        return true;
    }

    /// <summary>
    /// Cells holding a piece of color; every piece for None.
    /// </summary>
    private List<Position> AllBlockCells(TBlockColor color)
    {
        List<Position> cells = new List<Position>();
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && (color == TBlockColor.None || block.color == color))
                {
                    cells.Add(new Position(x, y));
                }
            }
        }
        return cells;
    }

    private void UseStepOfSwap()
    {
        if (m_swapByItem)
        {
            return;
        }
        if (GlobalVars.CurStageData.StepLimit > 0 && PlayingStageData.StepLimit > 0)
        {
            PlayingStageData.StepLimit--;
            GameHead.Instance.Progress.OnChangeStep(PlayingStageData.StepLimit);
        }
        m_stepPending = true;
    }

    /// <summary>
    /// Adds steps, e.g. bought after the steps ran out.
    /// </summary>
    public void AddStep(int step)
    {
        PlayingStageData.StepLimit += step;
        GameHead.Instance.Progress.OnChangeStep(PlayingStageData.StepLimit);
    }

    #endregion

    #region Matches

    /// <summary>
    /// Every line of three or more pieces of one colour in a row or a column; lines that share a
    /// piece form one group.
    /// </summary>
    private List<MatchGroup> FindMatches()
    {
        List<MatchGroup> groups = new List<MatchGroup>();
        for (int y = BlockYStart; y <= BlockYEnd; y++)
        {
            int x = BlockXStart;
            while (x <= BlockXEnd)
            {
                int length = RunLength(x, y, 1, 0);
                if (length >= 3)
                {
                    AddRun(groups, x, y, 1, 0, length);
                }
                x += Mathf.Max(1, length);
            }
        }
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            int y = BlockYStart;
            while (y <= BlockYEnd)
            {
                int length = RunLength(x, y, 0, 1);
                if (length >= 3)
                {
                    AddRun(groups, x, y, 0, 1, length);
                }
                y += Mathf.Max(1, length);
            }
        }
        return groups;
    }

    /// <summary>
    /// Pieces of the colour at (x, y) in a row from it in direction (dx, dy); 0 if it holds no
    /// matchable piece.
    /// </summary>
    private int RunLength(int x, int y, int dx, int dy)
    {
        CapBlock first = m_blocks[x, y];
        if (!IsMatchable(first))
        {
            return 0;
        }
        int length = 1;
        int cx = x + dx;
        int cy = y + dy;
        while (cx < GameUtil.BlockCountX && cy < GameUtil.BlockCountY && IsMatchable(m_blocks[cx, cy]) && m_blocks[cx, cy].color == first.color)
        {
            length++;
            cx += dx;
            cy += dy;
        }
        return length;
    }

    private void AddRun(List<MatchGroup> groups, int x, int y, int dx, int dy, int length)
    {
        List<Position> run = new List<Position>();
        for (int i = 0; i < length; i++)
        {
            run.Add(new Position(x + dx * i, y + dy * i));
        }
        MatchGroup group = null;
        for (int g = groups.Count - 1; g >= 0; g--)
        {
            Position shared = SharedCell(groups[g].cells, run);
            if (!shared.IsAvailable())
            {
                continue;
            }
            if (group == null)
            {
                group = groups[g];
                group.cross = shared;
            }
            else
            {
                // The run joins two groups: they become one.
                for (int i = 0; i < groups[g].cells.Count; i++)
                {
                    if (SharedCell(group.cells, new List<Position> { groups[g].cells[i] }).IsAvailable() == false)
                    {
                        group.cells.Add(groups[g].cells[i]);
                    }
                }
                group.longestRow = Mathf.Max(group.longestRow, groups[g].longestRow);
                group.longestColumn = Mathf.Max(group.longestColumn, groups[g].longestColumn);
                groups.RemoveAt(g);
            }
        }
        if (group == null)
        {
            group = new MatchGroup();
            groups.Add(group);
        }
        for (int i = 0; i < run.Count; i++)
        {
            if (!SharedCell(group.cells, new List<Position> { run[i] }).IsAvailable())
            {
                group.cells.Add(run[i]);
            }
        }
        if (dx == 1)
        {
            group.longestRow = Mathf.Max(group.longestRow, length);
        }
        else
        {
            group.longestColumn = Mathf.Max(group.longestColumn, length);
        }
    }

    private static Position SharedCell(List<Position> cells, List<Position> others)
    {
        for (int i = 0; i < cells.Count; i++)
        {
            for (int j = 0; j < others.Count; j++)
            {
                if (cells[i].Equals(others[j]))
                {
                    return cells[i];
                }
            }
        }
        return Position.UnAvailablePos;
    }

    /// <summary>
    /// The special a group makes: five in a line a colour bomb, a cross of six or more a square
    /// bomb, of five a bomb, four in a row a column line, four in a column a row line.
    /// </summary>
    private static TSpecialBlock SpecialOfGroup(MatchGroup group)
    {
        if (group.longestRow >= 5 || group.longestColumn >= 5)
        {
            return TSpecialBlock.EatAColor;
        }
        if (group.longestRow >= 3 && group.longestColumn >= 3)
        {
            return group.cells.Count >= 6 ? TSpecialBlock.SquareBomb : TSpecialBlock.Bomb;
        }
        if (group.longestRow == 4)
        {
            return TSpecialBlock.EatLineDir1;
        }
        if (group.longestColumn == 4)
        {
            return TSpecialBlock.EatLineDir0;
        }
        return TSpecialBlock.Normal;
    }

    /// <summary>
    /// Where a group's special appears: at the swapped piece if it is in the group, else where the
    /// lines cross, else the second piece; only on a plain piece.
    /// </summary>
    private Position SpecialCellOfGroup(MatchGroup group)
    {
        List<Position> choices = new List<Position>();
        if (m_cascade == 1)
        {
            choices.Add(m_swapA);
            choices.Add(m_swapB);
        }
        choices.Add(group.cross);
        choices.Add(group.cells[1]);
        choices.AddRange(group.cells);
        for (int i = 0; i < choices.Count; i++)
        {
            Position p = choices[i];
            if (!p.IsAvailable() || !SharedCell(group.cells, new List<Position> { p }).IsAvailable())
            {
                continue;
            }
            CapBlock block = m_blocks[p.x, p.y];
            if (block.special == TSpecialBlock.Normal && block.CurState == BlockState.Normal && !m_newSpecials.ContainsKey(p.ToInt()))
            {
                return p;
            }
        }
        return Position.UnAvailablePos;
    }

    private bool HasMatchAt(Position p)
    {
        CapBlock block = m_blocks[p.x, p.y];
        if (!IsMatchable(block))
        {
            return false;
        }
        return LineThrough(p, 1, 0, block.color) >= 3 || LineThrough(p, 0, 1, block.color) >= 3;
    }

    private int LineThrough(Position p, int dx, int dy, TBlockColor color)
    {
        int length = 1;
        for (int side = -1; side <= 1; side += 2)
        {
            int cx = p.x + dx * side;
            int cy = p.y + dy * side;
            while (IsGridCell(cx, cy) && IsMatchable(m_blocks[cx, cy]) && m_blocks[cx, cy].color == color)
            {
                length++;
                cx += dx * side;
                cy += dy * side;
            }
        }
        return length;
    }

    /// <summary>
    /// Whether some swap of two neighbouring pieces makes a match or a special exchange; the
    /// first one found, scanning from the top left.
    /// </summary>
    private bool HasPossibleMove(out Position first, out Position second)
    {
        for (int y = BlockYStart; y <= BlockYEnd; y++)
        {
            for (int x = BlockXStart; x <= BlockXEnd; x++)
            {
                Position p = new Position(x, y);
                if (!CanMove(p))
                {
                    continue;
                }
                for (int side = 0; side < 2; side++)
                {
                    Position q = side == 0 ? new Position(x + 1, y) : new Position(x, y + 1);
                    if (!IsGridCell(q) || !CanMove(q))
                    {
                        continue;
                    }
                    if (IsSwapUseful(p, q))
                    {
                        first = p;
                        second = q;
                        return true;
                    }
                }
            }
        }
        first = Position.UnAvailablePos;
        second = Position.UnAvailablePos;
        return false;
    }

    private bool HasPossibleMove()
    {
        Position first;
        Position second;
        return HasPossibleMove(out first, out second);
    }

    private bool IsSwapUseful(Position p, Position q)
    {
        CapBlock a = m_blocks[p.x, p.y];
        CapBlock b = m_blocks[q.x, q.y];
        if ((a.special == TSpecialBlock.EatAColor && (b.IsColorBlock() || b.special == TSpecialBlock.EatAColor))
            || (b.special == TSpecialBlock.EatAColor && a.IsColorBlock())
            || (GameUtil.IsBombSpecial(a.special) && GameUtil.IsBombSpecial(b.special)))
        {
            return true;
        }
        m_blocks[p.x, p.y] = b;
        m_blocks[q.x, q.y] = a;
        bool useful = HasMatchAt(p) || HasMatchAt(q);
        m_blocks[p.x, p.y] = a;
        m_blocks[q.x, q.y] = b;
        return useful;
    }

    /// <summary>
    /// Shuffles the movable pieces until no line stands and a move exists; false if no order was
    /// found.
    /// </summary>
    private bool Resort()
    {
        List<Position> cells = new List<Position>();
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                Position p = new Position(x, y);
                if (CanMove(p) && m_blocks[x, y].special != TSpecialBlock.Gift)
                {
                    cells.Add(p);
                }
            }
        }
        for (int tries = 0; tries < ResortTries; tries++)
        {
            for (int i = cells.Count - 1; i > 0; i--)
            {
                int j = m_random.Next(0, i + 1);
                Position a = cells[i];
                Position b = cells[j];
                CapBlock blockA = m_blocks[a.x, a.y];
                CapBlock blockB = m_blocks[b.x, b.y];
                PlaceBlock(blockB, a.x, a.y);
                PlaceBlock(blockA, b.x, b.y);
            }
            if (FindMatches().Count == 0 && HasPossibleMove())
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    AddMove(m_blocks[cells[i].x, cells[i].y], CellPosition(cells[i].x, cells[i].y), SwapTime);
                }
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Eating

    /// <summary>
    /// One round of eating: matched groups (their specials appear, their neighbours take a hit),
    /// hit cells (explosions and items; specials hit go off in turn), and direct cells (fruit at
    /// the exit). Specials in spent do not go off.
    /// </summary>
    private void BeginEat(List<MatchGroup> groups, List<Position> hits, List<Position> direct, HashSet<int> spent)
    {
        m_eating.Clear();
        m_newSpecials.Clear();
        m_damagedCells.Clear();
        m_damagedBigGrids.Clear();
        m_changedTargets.Clear();
        m_roundScore = 0;
        m_roundBossDamage = 0;
        m_fruitsCollected = 0;
        if (spent == null)
        {
            spent = new HashSet<int>();
        }
        HashSet<int> visited = new HashSet<int>();
        Queue<Position> queue = new Queue<Position>();

        if (groups != null)
        {
            for (int g = 0; g < groups.Count; g++)
            {
                MatchGroup group = groups[g];
                TSpecialBlock special = SpecialOfGroup(group);
                if (special != TSpecialBlock.Normal)
                {
                    Position at = SpecialCellOfGroup(group);
                    if (at.IsAvailable())
                    {
                        m_newSpecials[at.ToInt()] = m_blocks[at.x, at.y];
                        TBlockColor color = special == TSpecialBlock.EatAColor ? TBlockColor.None : m_blocks[at.x, at.y].color;
                        m_blocks[at.x, at.y].SetBlock(color, special);
                        AddScore(ScorePerSpecial, at);
                    }
                }
                for (int i = 0; i < group.cells.Count; i++)
                {
                    HitCell(group.cells[i], queue, visited, spent);
                }
                for (int i = 0; i < group.cells.Count; i++)
                {
                    HitNeighbours(group.cells[i], queue, visited, spent);
                }
            }
        }
        if (hits != null)
        {
            for (int i = 0; i < hits.Count; i++)
            {
                queue.Enqueue(hits[i]);
            }
        }
        while (queue.Count > 0)
        {
            HitCell(queue.Dequeue(), queue, visited, spent);
        }
        if (direct != null)
        {
            for (int i = 0; i < direct.Count; i++)
            {
                // Fruit leaves the board at once instead of shrinking away.
                m_blocks[direct[i].x, direct[i].y].PlayEatEffectImmediately = true;
                m_eating.Add(direct[i]);
            }
        }

        m_eatDuration = 0;
        for (int i = 0; i < m_eating.Count; i++)
        {
            CapBlock block = m_blocks[m_eating[i].x, m_eating[i].y];
            if (!block.PlayEatEffectImmediately)
            {
                m_eatDuration = Mathf.Max(m_eatDuration, block.EatDuration);
            }
            ApplyEat(m_eating[i]);
        }
        ShowRoundResult();

        m_phaseTime = m_eatDuration;
        m_phase = Phase.Eat;
    }

    /// <summary>
    /// A hit on a cell: a filling blocker takes damage, a cage breaks a level, a nut loses a hit,
    /// any other piece but fruit is eaten, and a special eaten goes off.
    /// </summary>
    private void HitCell(Position p, Queue<Position> queue, HashSet<int> visited, HashSet<int> spent)
    {
        int key = p.ToInt();
        if (!IsGridCell(p) || !visited.Add(key))
        {
            return;
        }
        PowerDownEnum powerDown = PlayingStageData.GetPowerDown(p.x, p.y);
        if (StageData.IsFillingPowerDown(powerDown))
        {
            DamagePowerDown(p.x, p.y);
            return;
        }
        CapBlock block = m_blocks[p.x, p.y];
        if (block == null || m_newSpecials.ContainsKey(key))
        {
            return;
        }
        if (powerDown == PowerDownEnum.Cage || powerDown == PowerDownEnum.CageDouble)
        {
            DamageCage(p.x, p.y);
            return;
        }
        if (block.special == TSpecialBlock.Gift)
        {
            return;
        }
        if (block.special == TSpecialBlock.Nut || block.special == TSpecialBlock.WenXiang)
        {
            block.Hp--;
            if (block.Hp > 0)
            {
                return;
            }
        }
        m_eating.Add(p);
        if (!spent.Contains(key))
        {
            GoOff(p, block, queue);
        }
    }

    /// <summary>
    /// A matched piece hits the blockers, nuts and incense beside it.
    /// </summary>
    private void HitNeighbours(Position p, Queue<Position> queue, HashSet<int> visited, HashSet<int> spent)
    {
        for (int i = 0; i < Sides.Length; i++)
        {
            Position n = GameUtil.GoTo(p, Sides[i], 1);
            if (!IsGridCell(n))
            {
                continue;
            }
            if (StageData.IsFillingPowerDown(PlayingStageData.GetPowerDown(n.x, n.y)))
            {
                DamagePowerDown(n.x, n.y);
                continue;
            }
            CapBlock block = m_blocks[n.x, n.y];
            if (block != null && (block.special == TSpecialBlock.Nut || block.special == TSpecialBlock.WenXiang))
            {
                HitCell(n, queue, visited, spent);
            }
        }
    }

    /// <summary>
    /// A special's effect: the cells it hits join the round.
    /// </summary>
    private void GoOff(Position p, CapBlock block, Queue<Position> queue)
    {
        switch (block.special)
        {
            case TSpecialBlock.EatLineDir0:
                for (int x = BlockXStart; x <= BlockXEnd; x++)
                {
                    queue.Enqueue(new Position(x, p.y));
                }
                PlayEffect(CapsConfig.LineDir0BombEffect, p);
                break;
            case TSpecialBlock.EatLineDir1:
                for (int y = BlockYStart; y <= BlockYEnd; y++)
                {
                    queue.Enqueue(new Position(p.x, y));
                }
                PlayEffect(CapsConfig.LineDir1BombEffect, p);
                break;
            case TSpecialBlock.Bomb:
                EnqueueSquare(p, 1, queue);
                PlayEffect(CapsConfig.BombEffect, p);
                break;
            case TSpecialBlock.SquareBomb:
                EnqueueSquare(p, 2, queue);
                PlayEffect(CapsConfig.SquareBombEffect, p);
                break;
            case TSpecialBlock.XBomb:
                for (int d = -GameUtil.BlockCountY; d <= GameUtil.BlockCountY; d++)
                {
                    queue.Enqueue(new Position(p.x + d, p.y + d));
                    queue.Enqueue(new Position(p.x + d, p.y - d));
                }
                PlayEffect(CapsConfig.BombEffect, p);
                break;
            case TSpecialBlock.EatAColor:
                List<Position> cells = AllBlockCells(MostCommonColor());
                for (int i = 0; i < cells.Count; i++)
                {
                    queue.Enqueue(cells[i]);
                }
                PlayEffect("EatColorImpactEffect", p);
                break;
        }
    }

    private void EnqueueSquare(Position p, int radius, Queue<Position> queue)
    {
        for (int x = p.x - radius; x <= p.x + radius; x++)
        {
            for (int y = p.y - radius; y <= p.y + radius; y++)
            {
                queue.Enqueue(new Position(x, y));
            }
        }
    }

    private TBlockColor MostCommonColor()
    {
        int[] counts = new int[(int)TBlockColor.Purple + 1];
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && block.IsColorBlock())
                {
                    counts[(int)block.color]++;
                }
            }
        }
        TBlockColor best = TBlockColor.Red;
        for (TBlockColor c = TBlockColor.Red; c <= TBlockColor.Purple; c++)
        {
            if (counts[(int)c] > counts[(int)best])
            {
                best = c;
            }
        }
        return best;
    }

    /// <summary>
    /// What an eaten piece counts for: score, its collect key, the jelly and colour ring under it.
    /// </summary>
    private void ApplyEat(Position p)
    {
        CapBlock block = m_blocks[p.x, p.y];
        // The tree's perks raise the base score of every colour and of the piece's own colour.
        int score = ScorePerBlock + TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.PlusScore) + TreeManager.Singleton.GetFunctionPlusColorScoreEffect(block.color);
        AddScore(score * Mathf.Max(1, m_cascade), p);
        TBlockColor key = GameUtil.FindCollectColor(block);
        Collect(key);
        if (block.special == TSpecialBlock.Gift)
        {
            m_fruitsCollected++;
        }
        if (block.IsColorBlock())
        {
            m_gamePool.AddEatBlock(block.color);
            m_gamePool.AddPartile(m_gamePool.GetEatEffectName((int)block.color - 1), (int)GetXPos(p.x), (int)GetYPos(p.x, p.y), CapBlock.m_capInstance.parent);
            // In a challenge, each piece eaten charges the pet of its colour; the head gives the
            // pet's item when the charge is full.
            PetObj pet = GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ? PetManager.Singleton.GetInGamePetByColor(block.color) : null;
            if (pet != null)
            {
                pet.collectPower++;
            }
        }

        if (PlayingStageData.CheckGridFlag(p.x, p.y, GridFlag.JellyDouble))
        {
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.JellyDouble);
            PlayingStageData.AddFlag(p.x, p.y, GridFlag.Jelly);
            GameZone.Singleton.ProcessGridSprites(p.x, p.y);
        }
        else if (PlayingStageData.CheckGridFlag(p.x, p.y, GridFlag.Jelly))
        {
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.Jelly);
            GameZone.Singleton.ProcessGridSprites(p.x, p.y);
            GameZone.Singleton.AddGridFlash(p);
            CheckFishCell(p.x, p.y);
        }

        if (PlayingStageData.GetPowerDown(p.x, p.y) == PowerDownEnum.MultiColor)
        {
            StageBlockMulti ring = PlayingStageData.FixedMultiBlock[p.x, p.y];
            ring.colors.Remove(block.color);
            if (ring.colors.Count == 0)
            {
                PlayingStageData.SetPowerDown(p.x, p.y, PowerDownEnum.None);
                GameZone.Singleton.RemoveMultiColor(p.x, p.y);
            }
            else
            {
                GameZone.Singleton.UpdateMultiColor(p.x, p.y);
            }
        }
    }

    /// <summary>
    /// A blocker filling cell (x, y) takes one hit (once a round); one that breaks frees the cell
    /// for pieces.
    /// </summary>
    private void DamagePowerDown(int x, int y)
    {
        if (!m_damagedCells.Add(Position.ToInt(x, y)))
        {
            return;
        }
        PowerDownEnum powerDown = PlayingStageData.GetPowerDown(x, y);
        GridData gridData = m_gridDatas[x, y];
        bool broken = false;
        if ((powerDown >= PowerDownEnum.Stone1 && powerDown <= PowerDownEnum.Stone6)
            || (powerDown >= PowerDownEnum.Nest && powerDown <= PowerDownEnum.Nest_6)
            || powerDown == PowerDownEnum.Flower)
        {
            gridData.Life--;
            broken = gridData.Life <= 0;
            if (broken && powerDown == PowerDownEnum.Flower)
            {
                Collect(TBlockColor.Flower);
            }
        }
        else if (powerDown > PowerDownEnum.DirtBlock1 && powerDown <= PowerDownEnum.DirtBlock6)
        {
            PlayingStageData.SetPowerDown(x, y, powerDown - 1);
        }
        else if (powerDown == PowerDownEnum.Chocolate2)
        {
            PlayingStageData.SetPowerDown(x, y, PowerDownEnum.Chocolate1);
            m_growBlockHit = true;
        }
        else if (powerDown == PowerDownEnum.Cream1 || powerDown == PowerDownEnum.Chocolate1)
        {
            broken = true;
            m_growBlockHit = true;
            PlayingStageData.SelfGrowBlockCount--;
            if (powerDown == PowerDownEnum.Cream1)
            {
                PlayingStageData.CreamCount--;
            }
            else
            {
                PlayingStageData.ChocolateCount--;
            }
        }
        else if (powerDown == PowerDownEnum.DirtBlock1)
        {
            broken = true;
        }
        else if (powerDown == PowerDownEnum.BigBlock)
        {
            DamageBigGrid(gridData.bigGridData);
            return;
        }
        else
        {
            // Factories cannot be broken.
            return;
        }
        AddScore(ScorePerBlocker, new Position(x, y));
        if (broken)
        {
            OpenCell(x, y);
        }
        GameZone.Singleton.ProcessGridSprites(x, y);
        if (broken)
        {
            CheckFishCell(x, y);
        }
    }

    private void OpenCell(int x, int y)
    {
        PlayingStageData.SetPowerDown(x, y, PowerDownEnum.None);
        PlayingStageData.RemoveFlag(x, y, GridFlag.NotGenerateCap);
        PlayingStageData.AddFlag(x, y, GridFlag.GenerateCap);
        m_gridDatas[x, y].Life = 1;
    }

    private void DamageBigGrid(BigGridData bigGrid)
    {
        if (!m_damagedBigGrids.Add(bigGrid))
        {
            return;
        }
        bigGrid.Strenth--;
        AddScore(ScorePerBlocker, bigGrid.Anchor);
        if (bigGrid.Strenth > 0)
        {
            return;
        }
        PlayingStageData.BigGridsMap.Remove(bigGrid.Anchor.ToInt());
        GridSprites anchorSprites = m_gridBackImage[bigGrid.Anchor.x, bigGrid.Anchor.y];
        if (anchorSprites.bigGrid != null)
        {
            Destroy(anchorSprites.bigGrid.gameObject);
            anchorSprites.bigGrid = null;
        }
        for (int x = bigGrid.Anchor.x; x < bigGrid.Anchor.x + (int)bigGrid.SpriteSize.x; x++)
        {
            for (int y = bigGrid.Anchor.y; y < bigGrid.Anchor.y + (int)bigGrid.SpriteSize.y; y++)
            {
                m_gridDatas[x, y].bigGridData = null;
                OpenCell(x, y);
                GameZone.Singleton.ProcessGridSprites(x, y);
                CheckFishCell(x, y);
            }
        }
    }

    /// <summary>
    /// A double cage becomes a cage; a cage breaks and frees its piece.
    /// </summary>
    private void DamageCage(int x, int y)
    {
        if (!m_damagedCells.Add(Position.ToInt(x, y)))
        {
            return;
        }
        if (PlayingStageData.GetPowerDown(x, y) == PowerDownEnum.CageDouble)
        {
            PlayingStageData.SetPowerDown(x, y, PowerDownEnum.Cage);
        }
        else
        {
            PlayingStageData.SetPowerDown(x, y, PowerDownEnum.None);
            m_blocks[x, y].CurState = BlockState.Normal;
        }
        AddScore(ScorePerBlocker, new Position(x, y));
        GameZone.Singleton.ProcessGridSprites(x, y);
    }

    /// <summary>
    /// A fish is freed once no jelly or blocker is left over its area.
    /// </summary>
    private void CheckFishCell(int x, int y)
    {
        if (PlayingStageData.BearCount == 0 || IsFishCovered(x, y))
        {
            return;
        }
        int before = CollectedFishCount();
        GameZone.Singleton.TryCollectFish(x, y);
        int freed = CollectedFishCount() - before;
        if (freed <= 0 || PlayingStageData.CollectTargets.Count == 0)
        {
            return;
        }
        CollectData target = PlayingStageData.CollectTargets[0];
        target.CollectCount = Mathf.Min(target.CollectCount + freed, GlobalVars.CurStageData.CollectTargets[0].CollectCount);
        MarkTargetChanged(0);
    }

    private bool IsFishCovered(int x, int y)
    {
        PowerDownEnum powerDown = PlayingStageData.GetPowerDown(x, y);
        return PlayingStageData.CheckGridFlag(x, y, GridFlag.Jelly)
            || PlayingStageData.CheckGridFlag(x, y, GridFlag.JellyDouble)
            || powerDown == PowerDownEnum.BigBlock
            || powerDown == PowerDownEnum.Cream1
            || powerDown == PowerDownEnum.Chocolate1
            || powerDown == PowerDownEnum.Chocolate2
            || (powerDown >= PowerDownEnum.Stone1 && powerDown <= PowerDownEnum.Stone6);
    }

    private int CollectedFishCount()
    {
        int count = 0;
        for (int i = 0; i < PlayingStageData.BearGameList.Count; i++)
        {
            if (PlayingStageData.BearGameList[i].IsCollect)
            {
                count++;
            }
        }
        return count;
    }

    private void AddScore(int score, Position p)
    {
        m_score += score;
        m_roundScore += score;
        LastGetProgressPos = p.ToInt();
    }

    private void OnEatDone()
    {
        for (int i = 0; i < m_eating.Count; i++)
        {
            FreeBlock(m_eating[i]);
        }
        m_eating.Clear();
        m_newSpecials.Clear();
        StartDrop();
    }

    private void ShowRoundResult()
    {
        if (m_roundScore > 0)
        {
            UIGameProgress progress = GameHead.Instance.Progress as UIGameProgress;
            if (progress != null)
            {
                progress.OnChangeProgress(m_roundScore);
            }
            UIGameProgressChallenge challengeProgress = GameHead.Instance.Progress as UIGameProgressChallenge;
            if (challengeProgress != null)
            {
                challengeProgress.OnChangeProgress(m_roundScore);
            }
        }
        if (m_changedTargets.Count > 0)
        {
            ShowCollects();
        }
        if (m_roundBossDamage > 0)
        {
            ShowBossHit();
        }
    }

    #endregion

    #region Collect targets

    /// <summary>
    /// Which targets count which collect key: the targets being collected now. Called again when a
    /// head brings a waiting target in.
    /// </summary>
    public void RefreshBlockCollectFlag()
    {
        m_collectKeys.Clear();
        if (PlayingStageData.GetStageType() == StageType.Fish)
        {
            // The fish target counts freed fish, not pieces.
            return;
        }
        List<CollectData> targets = PlayingStageData.CollectTargets;
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i].State != CollectState.Collecting)
            {
                continue;
            }
            List<int> indexes;
            if (!m_collectKeys.TryGetValue(targets[i].BlockColor, out indexes))
            {
                indexes = new List<int>();
                m_collectKeys.Add(targets[i].BlockColor, indexes);
            }
            indexes.Add(i);
        }
    }

    /// <summary>
    /// One piece (or blocker) of key is taken: the targets collecting it count it up to what the
    /// stage asks, and a boss's collect colours hurt it.
    /// </summary>
    private void Collect(TBlockColor key)
    {
        List<int> indexes;
        if (key == TBlockColor.None || !m_collectKeys.TryGetValue(key, out indexes))
        {
            return;
        }
        bool finished = false;
        for (int i = 0; i < indexes.Count; i++)
        {
            CollectData target = PlayingStageData.CollectTargets[indexes[i]];
            if (PlayingStageData.Boss != null)
            {
                DamageBoss(target.Power);
            }
            int need = GlobalVars.CurStageData.CollectTargets[indexes[i]].CollectCount;
            if (target.CollectCount >= need)
            {
                continue;
            }
            target.CollectCount++;
            target.LastCollectStep = PlayingStageData.StepLimit;
            MarkTargetChanged(indexes[i]);
            if (target.CollectCount >= need)
            {
                target.State = CollectState.Collected;
                finished = true;
            }
        }
        if (finished)
        {
            RefreshBlockCollectFlag();
        }
    }

    private void MarkTargetChanged(int index)
    {
        if (!m_changedTargets.Contains(index))
        {
            m_changedTargets.Add(index);
        }
    }

    /// <summary>
    /// The head shows the targets counted this round.
    /// </summary>
    private void ShowCollects()
    {
        for (int i = 0; i < m_changedTargets.Count; i++)
        {
            CollectData target = PlayingStageData.CollectTargets[m_changedTargets[i]];
            target.UICount = target.CollectCount;
        }
        GameHead.Instance.DisplayTarget();

        UIGameHeadNormal normalHead = GameHead.Instance.Normal as UIGameHeadNormal;
        UIGameHeadChallenge challengeHead = GameHead.Instance.Normal as UIGameHeadChallenge;
        switch (PlayingStageData.GetStageType())
        {
            case StageType.Normal:
                for (int i = 0; i < m_changedTargets.Count; i++)
                {
                    int index = m_changedTargets[i];
                    if (normalHead != null)
                    {
                        normalHead.PlayNormalCollectAnim(index);
                    }
                    if (challengeHead != null)
                    {
                        challengeHead.CollectFlyToDestination(index, CapBlock.CollectColorToIcon(PlayingStageData.CollectTargets[index].BlockColor));
                    }
                }
                break;
            case StageType.Gift:
                UIGameHeadFruit fruitHead = GameHead.Instance.Fruit as UIGameHeadFruit;
                if (fruitHead != null)
                {
                    for (int i = 0; i < m_fruitsCollected; i++)
                    {
                        fruitHead.IncreaseFruitCount();
                    }
                    fruitHead.PlayBearAnim();
                }
                break;
            case StageType.Fish:
                UIGameHeadFish fishHead = GameHead.Instance.Fish as UIGameHeadFish;
                if (fishHead != null)
                {
                    fishHead.PlayFishAnim();
                }
                break;
        }
        m_changedTargets.Clear();
    }

    /// <summary>
    /// Pieces of a collect key pulse for a moment, showing where to collect.
    /// </summary>
    public void PlayScaleBlockByColor(TBlockColor color)
    {
        StopPulse();
        if (m_phase != Phase.Idle)
        {
            return;
        }
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && GameUtil.FindCollectColor(block) == color)
                {
                    m_pulseBlocks.Add(block);
                }
            }
        }
        m_pulseTime = m_pulseBlocks.Count > 0 ? PulseTime : 0;
    }

    private void UpdatePulse(float deltaTime)
    {
        if (m_pulseTime <= 0)
        {
            return;
        }
        m_pulseTime -= deltaTime;
        if (m_pulseTime <= 0 || m_phase != Phase.Idle)
        {
            StopPulse();
            return;
        }
        float scale = 1f + 0.2f * Mathf.Sin((1f - m_pulseTime / PulseTime) * Mathf.PI);
        for (int i = 0; i < m_pulseBlocks.Count; i++)
        {
            m_pulseBlocks[i].SetScale(new Vector3(scale, scale, 1f));
        }
    }

    private void StopPulse()
    {
        for (int i = 0; i < m_pulseBlocks.Count; i++)
        {
            m_pulseBlocks[i].SetScale(Vector3.one);
        }
        m_pulseBlocks.Clear();
        m_pulseTime = 0;
    }

    #endregion

    #region Boss

    private void DamageBoss(int damage)
    {
        StageBoss boss = PlayingStageData.Boss;
        if (boss.State == BossState.Dead)
        {
            return;
        }
        boss.BossHp1 -= damage;
        boss.BossHp = Mathf.Max(0, boss.BossHp1);
        boss.DmgInStep += damage;
        m_roundBossDamage += damage;
        if (boss.BossHp1 <= 0)
        {
            boss.State = BossState.Dead;
        }
        else if (boss.MegrimDmg > 0 && boss.DmgInStep >= boss.MegrimDmg)
        {
            boss.State = BossState.Megrim;
        }
        else if (boss.State != BossState.Megrim)
        {
            boss.State = BossState.Hitting;
        }
    }

    private void ShowBossHit()
    {
        UIGameHeadBoss bossHead = GameHead.Instance.Boss as UIGameHeadBoss;
        if (bossHead == null)
        {
            return;
        }
        bossHead.PlayBossHertEffect(m_roundBossDamage);
        bossHead.PlayBossHertAnim();
        switch (PlayingStageData.Boss.State)
        {
            case BossState.Dead:
                bossHead.PlayBossAnim(UIGameHeadBoss.BossAnimState.Die);
                break;
            case BossState.Megrim:
                bossHead.PlayBossAnim(UIGameHeadBoss.BossAnimState.HitToMegrim);
                break;
            default:
                bossHead.PlayBossAnim(UIGameHeadBoss.BossAnimState.HitToCry);
                break;
        }
    }

    /// <summary>
    /// Every SkillStep steps the boss uses its skill, unless it is dizzy: then it only wakes up.
    /// </summary>
    private void BossStepEnd()
    {
        StageBoss boss = PlayingStageData.Boss;
        if (boss == null || boss.State == BossState.Dead)
        {
            return;
        }
        boss.DmgInStep = 0;
        if (boss.SkillStep <= 0)
        {
            return;
        }
        int used = boss.LastStateChangeLeftStep - PlayingStageData.StepLimit;
        boss.SkillStepCD = boss.SkillStep - used;
        if (used < boss.SkillStep)
        {
            return;
        }
        boss.LastStateChangeLeftStep = PlayingStageData.StepLimit;
        boss.SkillStepCD = boss.SkillStep;
        if (boss.State == BossState.Megrim)
        {
            boss.State = BossState.Normal;
            return;
        }
        m_bossSkillPending = true;
        UIGameHeadBoss bossHead = GameHead.Instance.Boss as UIGameHeadBoss;
        if (bossHead != null)
        {
            bossHead.PlayBossAnim(UIGameHeadBoss.BossAnimState.UseSkill);
        }
        BossUseSkill();
    }

    /// <summary>
    /// The boss's skill, when one is due: ChangeBlockCount plain pieces become stones or time
    /// bombs. A call with no skill due does nothing.
    /// </summary>
    public void BossUseSkill()
    {
        if (!m_bossSkillPending)
        {
            return;
        }
        m_bossSkillPending = false;
        StageBoss boss = PlayingStageData.Boss;
        List<Position> plain = new List<Position>();
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                if (IsPlainBlock(x, y))
                {
                    plain.Add(new Position(x, y));
                }
            }
        }
        for (int n = 0; n < boss.ChangeBlockCount && plain.Count > 0; n++)
        {
            int index = m_random.Next(0, plain.Count);
            Position p = plain[index];
            plain.RemoveAt(index);
            if (boss.UsePowerDown == PowerDownEnum.TimeBomb)
            {
                CapBlock block = m_blocks[p.x, p.y];
                block.SetBlock(block.color, TSpecialBlock.TimeBomb);
                block.Hp = BossTimeBombSteps;
            }
            else
            {
                FreeBlock(p);
                PlayingStageData.SetPowerDown(p.x, p.y, boss.UsePowerDown);
                PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.GenerateCap);
                PlayingStageData.AddFlag(p.x, p.y, GridFlag.NotGenerateCap);
                m_gridDatas[p.x, p.y].Life = 1;
                GameZone.Singleton.ProcessGridSprites(p.x, p.y);
            }
        }
    }

    #endregion

    #region Dropping

    /// <summary>
    /// Pieces fall into the empty cells below them (through portals too); where nothing can fall
    /// in, new pieces come in from above the top of the column.
    /// </summary>
    private void StartDrop()
    {
        int[] spawned = new int[GameUtil.BlockCountX];
        bool changed = true;
        for (int pass = 0; changed && pass < GameUtil.BlockCountY * 2; pass++)
        {
            changed = false;
            for (int y = BlockYEnd; y >= BlockYStart; y--)
            {
                for (int x = BlockXStart; x <= BlockXEnd; x++)
                {
                    if (!HoldsBlock(x, y) || m_blocks[x, y] != null)
                    {
                        continue;
                    }
                    FillCell(x, y, spawned);
                    changed = true;
                }
            }
        }
        m_phase = Phase.Drop;
        if (m_moves.Count == 0)
        {
            OnDropDone();
        }
    }

    private void FillCell(int x, int y, int[] spawned)
    {
        Position cell = new Position(x, y);
        Position top = cell;
        Position source = SourceOf(cell);
        int distance = 1;
        while (source.IsAvailable())
        {
            CapBlock above = m_blocks[source.x, source.y];
            if (above != null)
            {
                if (above.CurState != BlockState.Normal)
                {
                    break;
                }
                m_blocks[source.x, source.y] = null;
                PlaceBlock(above, x, y);
                AddMove(above, CellPosition(x, y), distance * DropTimePerCell);
                return;
            }
            top = source;
            source = SourceOf(source);
            distance++;
        }
        // Nothing above can fall in: a new piece comes in above the top of the column.
        spawned[top.x]++;
        CapBlock block = NewBlock(TBlockColor.None, TSpecialBlock.Normal);
        if (ShouldSpawnFruit())
        {
            block.SetBlock(TBlockColor.None, TSpecialBlock.Gift);
        }
        else
        {
            block.SetBlock(GetRandomColor(), TSpecialBlock.Normal);
        }
        PlaceBlock(block, x, y);
        Vector3 start = CellPosition(top.x, top.y) + new Vector3(0, CurBlockHeight * spawned[top.x], 0);
        block.m_blockTransform.localPosition = start;
        AddMove(block, CellPosition(x, y), (distance + spawned[top.x] - 1) * DropTimePerCell);
    }

    /// <summary>
    /// The cell a piece falls into cell from: a portal's start, or the cell above if it holds
    /// pieces.
    /// </summary>
    private Position SourceOf(Position cell)
    {
        Portal portal;
        if (PlayingStageData.PortalToMap.TryGetValue(cell.ToInt(), out portal))
        {
            return HoldsBlock(portal.from.x, portal.from.y) ? portal.from : Position.UnAvailablePos;
        }
        if (HoldsBlock(cell.x, cell.y - 1))
        {
            return new Position(cell.x, cell.y - 1);
        }
        return Position.UnAvailablePos;
    }

    /// <summary>
    /// On a fruit stage a new fruit comes in while none is on the board and more are needed.
    /// </summary>
    private bool ShouldSpawnFruit()
    {
        if (PlayingStageData.GetStageType() != StageType.Gift || PlayingStageData.CollectTargets.Count == 0)
        {
            return false;
        }
        CollectData target = PlayingStageData.CollectTargets[0];
        if (target.CollectCount >= GlobalVars.CurStageData.CollectTargets[0].CollectCount)
        {
            return false;
        }
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                if (m_blocks[x, y] != null && m_blocks[x, y].special == TSpecialBlock.Gift)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private bool IsFruitExit(int x, int y)
    {
        if (!HoldsBlock(x, y) || IsGridCell(x, y + 1))
        {
            return false;
        }
        foreach (Portal portal in PlayingStageData.PortalToMap.Values)
        {
            if (portal.from.x == x && portal.from.y == y)
            {
                return false;
            }
        }
        return true;
    }

    private void OnDropDone()
    {
        List<Position> fruits = new List<Position>();
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && block.special == TSpecialBlock.Gift && IsFruitExit(x, y))
                {
                    fruits.Add(new Position(x, y));
                }
            }
        }
        if (fruits.Count > 0)
        {
            BeginEat(null, null, fruits, null);
            return;
        }
        List<MatchGroup> groups = FindMatches();
        if (groups.Count > 0)
        {
            m_cascade++;
            if (m_cascade >= 4)
            {
                UIBloomingTime blooming = UIWindowManager.Singleton.GetUIWindow<UIBloomingTime>();
                blooming.ShowBlooming(m_cascade);
                Timer.AddDelayFunc(1.5f, () => blooming.HideWindow(true));
            }
            BeginEat(groups, null, null, null);
            return;
        }
        Settle();
    }

    private void AddMove(CapBlock block, Vector3 to, float duration)
    {
        BlockMove move = new BlockMove();
        move.block = block;
        move.from = block.m_blockTransform.localPosition;
        move.to = to;
        move.duration = Mathf.Max(duration, 0.01f);
        m_moves.Add(move);
    }

    /// <summary>
    /// Moves the sliding pieces on; true once all have arrived.
    /// </summary>
    private bool UpdateMoves(float deltaTime)
    {
        bool done = true;
        for (int i = 0; i < m_moves.Count; i++)
        {
            BlockMove move = m_moves[i];
            move.time = Mathf.Min(move.time + deltaTime, move.duration);
            move.block.m_blockTransform.localPosition = Vector3.Lerp(move.from, move.to, move.time / move.duration);
            if (move.time < move.duration)
            {
                done = false;
            }
        }
        if (done)
        {
            m_moves.Clear();
        }
        return done;
    }

    #endregion

    #region Step end and stage end

    /// <summary>
    /// The board is at rest: a step that was used ends, then the stage may be won or lost, and
    /// a board without moves is shuffled.
    /// </summary>
    private void Settle()
    {
        m_swapA = Position.UnAvailablePos;
        m_swapB = Position.UnAvailablePos;
        if (m_stepPending)
        {
            m_stepPending = false;
            EndStep();
        }

        bool scoreStage = PlayingStageData.GetStageType() == StageType.Normal && GlobalVars.CurStageData.CollectTargets.Count == 0;
        bool stepsOut = GameUtil.CheckLimit();
        if (!scoreStage && GameUtil.IsStageFinish())
        {
            StartShowTime();
            return;
        }
        if (scoreStage && stepsOut)
        {
            if (m_score >= PlayingStageData.StarScore[0])
            {
                StartShowTime();
            }
            else
            {
                FailSpecial(TGameFailReason.ScoreNotEnough);
            }
            return;
        }
        bool bombed = HasBombedTimeBomb();
        if (bombed || stepsOut)
        {
            if (bombed && stepsOut)
            {
                m_failReason = TGameFailReason.StepLimitAndTimeBombIsBombed;
            }
            else if (bombed)
            {
                m_failReason = TGameFailReason.TimeBombIsBombed;
            }
            else
            {
                m_failReason = TGameFailReason.StepLimit;
            }
            Deselect();
            m_phase = Phase.WaitEnd;
            // On the configured stage, the first time the steps run out in a play the five steps
            // are offered free; later the game-end window sells them.
            if (m_failReason == TGameFailReason.StepLimit && GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                && GlobalVars.CurStageNum == CustomConfig.Add5StepStageNum && !m_freeStepsOffered)
            {
                m_freeStepsOffered = true;
                GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIFreeAddStep>());
                return;
            }
            GameState.Instance.PopUpGameEndUI();
            return;
        }
        WaitForMove();
    }

    /// <summary>
    /// The board waits for the player; one without a move is shuffled first, or fails if it
    /// cannot be.
    /// </summary>
    private void WaitForMove()
    {
        if (!HasPossibleMove())
        {
            if (Resort())
            {
                m_phase = Phase.Shuffle;
                return;
            }
            FailSpecial(TGameFailReason.CanNotResort);
            return;
        }
        m_idleTime = 0;
        m_phase = Phase.Idle;
    }

    private void FailSpecial(TGameFailReason reason)
    {
        m_failReason = reason;
        m_phase = Phase.WaitEnd;
        GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEndSpecial>());
    }

    /// <summary>
    /// After a move: time bombs count down, the boss may act, and cream or chocolate grows if none
    /// was broken.
    /// </summary>
    private void EndStep()
    {
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && block.special == TSpecialBlock.TimeBomb && block.Hp > 0)
                {
                    block.Hp--;
                    GameZone.Singleton.UpdateCageTimeBomb(x, y);
                }
            }
        }
        BossStepEnd();
        if (m_growBlockHit)
        {
            m_growBlockHit = false;
        }
        else
        {
            Grow();
        }
    }

    /// <summary>
    /// One cream, chocolate or factory spreads onto a plain piece beside it.
    /// </summary>
    private void Grow()
    {
        List<Position> sources = new List<Position>();
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                if (IsGrowing(PlayingStageData.GetPowerDown(x, y)) && PlainNeighbours(new Position(x, y)).Count > 0)
                {
                    sources.Add(new Position(x, y));
                }
            }
        }
        if (sources.Count == 0)
        {
            return;
        }
        Position source = sources[m_random.Next(0, sources.Count)];
        List<Position> targets = PlainNeighbours(source);
        Position target = targets[m_random.Next(0, targets.Count)];
        PowerDownEnum powerDown = PlayingStageData.GetPowerDown(source.x, source.y);
        if (powerDown == PowerDownEnum.Cream1 || powerDown == PowerDownEnum.MushroomCreator)
        {
            GameZone.Singleton.CreateCream(target);
        }
        else
        {
            GameZone.Singleton.CreateChocolate(PowerDownEnum.Chocolate1, target);
        }
        m_gridDatas[target.x, target.y].Life = 1;
    }

    private static bool IsGrowing(PowerDownEnum powerDown)
    {
        return powerDown == PowerDownEnum.Cream1 || powerDown == PowerDownEnum.Chocolate1 || powerDown == PowerDownEnum.Chocolate2
            || powerDown == PowerDownEnum.MushroomCreator || powerDown == PowerDownEnum.MushroomCreator2;
    }

    private List<Position> PlainNeighbours(Position p)
    {
        List<Position> cells = new List<Position>();
        for (int i = 0; i < Sides.Length; i++)
        {
            Position n = GameUtil.GoTo(p, Sides[i], 1);
            if (IsGridCell(n) && IsPlainBlock(n.x, n.y))
            {
                cells.Add(n);
            }
        }
        return cells;
    }

    /// <summary>
    /// Won: the steps left turn into score one by one (show time), then the stage ends.
    /// </summary>
    private void StartShowTime()
    {
        Deselect();
        m_failReason = LoseReason.FINISH;
        IsShowTime = true;
        m_phaseTime = ShowTimeInterval;
        m_phase = Phase.ShowTime;
    }

    private void ShowTimeTick()
    {
        if (GlobalVars.CurStageData.StepLimit > 0 && PlayingStageData.StepLimit > 0)
        {
            PlayingStageData.StepLimit--;
            GameHead.Instance.Progress.OnChangeStep(PlayingStageData.StepLimit);
            m_roundScore = 0;
            AddScore(ScorePerLeftStep, Position.CreatePosition(LastGetProgressPos));
            UIGameProgress progress = GameHead.Instance.Progress as UIGameProgress;
            if (progress != null)
            {
                progress.OnChangeProgress(ScorePerLeftStep);
            }
            m_phaseTime = ShowTimeInterval;
            return;
        }
        FinishWin();
    }

    /// <summary>
    /// The stage is won: stars and score are saved and the next stage opens, the victory shows,
    /// then the map (or the challenge's stage window) comes back.
    /// </summary>
    private void FinishWin()
    {
        IsShowTime = false;
        m_phase = Phase.End;
        UnbindInput();
        int stars = CountStars();
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            SaveWin(stars);
        }
        UIGameProgress progress = GameHead.Instance.Progress as UIGameProgress;
        if (progress != null)
        {
            progress.RefreshFailTime(true);
        }
        m_gamePool.DealAllAchivementBlock();
        UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().ShowWindow();
        Timer.AddDelayFunc(WinWindowTime, () =>
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                GameState.Instance.PopUpChallengeStageUI(true);
            }
            else
            {
                GameState.Instance.BackToMap();
            }
        });
    }

    /// <summary>
    /// Stars by score: one for finishing, up to three by the stage's star scores.
    /// </summary>
    private int CountStars()
    {
        int stars = 1;
        for (int i = 0; i < PlayingStageData.StarScore.Length; i++)
        {
            if (m_score >= PlayingStageData.StarScore[i])
            {
                stars = i + 1;
            }
        }
        return stars;
    }

    /// <summary>
    /// Best stars and score of the stage; a first win finishes it and opens the next one, unless a
    /// blocker stands after it, and the map's head walks on.
    /// </summary>
    private void SaveWin(int stars)
    {
        LocalUser user = LocalUser.Current;
        int stage = GlobalVars.CurStageNum;
        int index = stage - 1;
        user.StageStars[index] = Mathf.Max(user.StageStars[index], stars);
        user.StageScores[index] = Mathf.Max(user.StageScores[index], m_score);
        user.SumStars();
        DB.SetIntArray("StageStars", user.StageStars);
        DB.SetIntArray("StageScores", user.StageScores);
        if (stage > user.FinishedStageCount)
        {
            user.FinishedStageCount = stage;
            DB.SetInt("FinishedStageCount", stage);
            bool blocked = CapsConfig.Blockers.FindIndex(p => p.Stage == stage) >= 0;
            if (stage == user.StageAvailableCount && stage < CapsConfig.TotalStageCount && !blocked)
            {
                user.StageAvailableCount = stage + 1;
                DB.SetInt("StageAvailableCount", user.StageAvailableCount);
                // An area's first stage opened plays the area story on the map; a new player's first
                // win comes before the map is made, and opens stage 2, the first area's first stage.
                if (MapController.Instance == null || MapController.Instance.IsAreaFirstStage())
                {
                    GlobalVars.NeedPlayArearTip = 1;
                    DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
                }
            }
            user.NeedMoveHeadToNextStage = 1;
            DB.SetInt("NeedMoveHeadToNextStage", 1);
            if (stage >= CustomConfig.OpenActivityPhoneFareStage)
            {
                user.OpenActivityPhoneFare = 1;
                DB.SetInt("OpenActivityPhoneFare", 1);
            }
        }
        if (user.StageFTUEFinished < stage)
        {
            user.StageFTUEFinished = stage;
            DB.SetInt("StageFTUEFinished", stage);
        }
        DB.Save();
    }

    #endregion

    #region Items

    /// <summary>
    /// The hammer hits one cell: its piece is eaten (a special goes off) or its blocker takes a
    /// hit. No step is used.
    /// </summary>
    public void HammerEat(Position pos)
    {
        if (m_phase != Phase.Idle)
        {
            return;
        }
        ClearHelpPoint();
        Deselect();
        m_cascade = 1;
        BeginEat(null, new List<Position> { pos }, null, null);
    }

    /// <summary>
    /// The rainbow item eats every piece of color. No step is used.
    /// </summary>
    public void RanbowItemUsed(TBlockColor color, Position pos)
    {
        if (m_phase != Phase.Idle)
        {
            return;
        }
        ClearHelpPoint();
        Deselect();
        m_cascade = 1;
        List<Position> hits = AllBlockCells(color);
        hits.Insert(0, pos);
        BeginEat(null, hits, null, null);
    }

    /// <summary>
    /// Items taken before (or bought after) the start: more steps, a colour bomb or a bomb on a
    /// random plain piece.
    /// </summary>
    public void UsePreGameItem(PurchasedItem item)
    {
        switch (item)
        {
            case PurchasedItem.ItemPreGame_PlusStep:
                AddStep(PreGamePlusStep);
                break;
            case PurchasedItem.ItemPreGame_AddEatColor:
                PutSpecialOnPlainBlock(TSpecialBlock.EatAColor);
                break;
            case PurchasedItem.ItemPreGame_AddBomb:
                PutSpecialOnPlainBlock((TSpecialBlock)m_random.Next((int)TSpecialBlock.Bomb, (int)TSpecialBlock.XBomb));
                break;
        }
    }

    private void PutSpecialOnPlainBlock(TSpecialBlock special)
    {
        List<Position> plain = new List<Position>();
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                if (IsPlainBlock(x, y))
                {
                    plain.Add(new Position(x, y));
                }
            }
        }
        if (plain.Count == 0)
        {
            return;
        }
        Position p = plain[m_random.Next(0, plain.Count)];
        CapBlock block = m_blocks[p.x, p.y];
        block.SetBlock(special == TSpecialBlock.EatAColor ? TBlockColor.None : block.color, special);
        m_gamePool.AddPartile("AddSpecialEffect", (int)GetXPos(p.x), (int)GetYPos(p.x, p.y), CapBlock.m_capInstance.parent);
    }

    #endregion

    #region Time bombs

    private bool HasBombedTimeBomb()
    {
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && block.special == TSpecialBlock.TimeBomb && block.Hp <= 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Bought bomb time: every time bomb gets step more steps.
    /// </summary>
    public void AddTimeBombCountDownStep(int step)
    {
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && block.special == TSpecialBlock.TimeBomb)
                {
                    block.Hp += step;
                }
            }
        }
    }

    /// <summary>
    /// Redraws the countdown of every time bomb, on the piece and on its cage.
    /// </summary>
    public void UpdateTimeBombCountDown()
    {
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && block.special == TSpecialBlock.TimeBomb)
                {
                    block.Hp = block.Hp;
                    GameZone.Singleton.UpdateCageTimeBomb(x, y);
                }
            }
        }
    }

    /// <summary>
    /// The time bombs at zero explode; returns how long that takes.
    /// </summary>
    public float PlayTimeBombBombedAnimation()
    {
        float time = 0;
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                CapBlock block = m_blocks[x, y];
                if (block != null && block.special == TSpecialBlock.TimeBomb && block.Hp <= 0)
                {
                    PlayEffect("BigBombEffect", new Position(x, y));
                    m_gamePool.PlaySoundNextFrame("TimeBombBomb");
                    time = TimeBombBombedTime;
                }
            }
        }
        return time;
    }

    #endregion

    #region Help

    private void UpdateHelp(float deltaTime)
    {
        m_idleTime += deltaTime;
        if (m_helpShown || m_idleTime < HelpDelay || m_gameFlow == TGameFlow.EGameState_FTUE)
        {
            return;
        }
        Position first;
        Position second;
        if (HasPossibleMove(out first, out second))
        {
            GameZone.Singleton.SetHighLight(first, 0);
            GameZone.Singleton.SetHighLight(second, 0);
            m_helpShown = true;
        }
    }

    /// <summary>
    /// Hides the move hint; it shows again after the player has been idle a while.
    /// </summary>
    public void ClearHelpPoint()
    {
        m_idleTime = 0;
        if (m_helpShown)
        {
            m_helpShown = false;
            GameZone.Singleton.HideHightLight();
        }
    }

    #endregion

    private void PlayEffect(string effect, Position p)
    {
        m_gamePool.AddPartile(effect, (int)GetXPos(p.x), (int)GetYPos(p.x, p.y), CapBlock.m_capInstance.parent);
    }

    private void Update()
    {
        if (m_phase == Phase.None)
        {
            return;
        }
        m_gamePool.Update();
        GameZone.Singleton.Update();
        if (m_paused)
        {
            return;
        }
        float deltaTime = Time.deltaTime;
        UpdatePulse(deltaTime);
        switch (m_phase)
        {
            case Phase.Idle:
                UpdateHelp(deltaTime);
                break;
            case Phase.Swap:
                if (UpdateMoves(deltaTime))
                {
                    OnSwapDone();
                }
                break;
            case Phase.SwapBack:
            case Phase.Shuffle:
                if (UpdateMoves(deltaTime))
                {
                    m_idleTime = 0;
                    m_phase = Phase.Idle;
                }
                break;
            case Phase.Eat:
                m_phaseTime -= deltaTime;
                float shrink = m_eatDuration > 0 ? Mathf.Clamp01(m_phaseTime / m_eatDuration) : 0f;
                for (int i = 0; i < m_eating.Count; i++)
                {
                    CapBlock eaten = m_blocks[m_eating[i].x, m_eating[i].y];
                    float scale = eaten.PlayEatEffectImmediately ? 0f : shrink;
                    eaten.SetScale(new Vector3(scale, scale, 1f));
                }
                if (m_phaseTime <= 0)
                {
                    OnEatDone();
                }
                break;
            case Phase.Drop:
                if (UpdateMoves(deltaTime))
                {
                    OnDropDone();
                }
                break;
            case Phase.ShowTime:
                m_phaseTime -= deltaTime;
                if (m_phaseTime <= 0)
                {
                    ShowTimeTick();
                }
                break;
        }
    }
}
