/*
 * Builds and updates the background visuals of a match-3 board: a per-cell stack of sprites (grid
 * tile, flash overlay, jelly layer, and a layer1 obstacle such as a nest, stone, cream, chocolate,
 * cage or factory), the border pieces drawn around playable cells, flash fades and highlight
 * depths. Scene objects are looked up once when the lazy singleton is built. InitSingleton and
 * InitLogic must run before ProcessGridSprites, because that method uses m_gridInstance,
 * m_gameLogic and PlayingStageData. InitBackImages must run before ProcessGridSprites, because
 * cells without a GridSprites entry are skipped. The class is not a MonoBehaviour, so its owner
 * has to call Update every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameZone
{
    /// <summary>
    /// Created on the first read of Singleton and reused after that, so the constructor's scene
    /// lookups happen only once.
    /// </summary>
    private static GameZone singleton;
    private UISprite m_angleImg;
    private UISprite m_gridImg;
    /// <summary>
    /// Per-cell sprite stacks. This is the same array object the caller passes to InitSingleton, so
    /// entries created in InitBackImages or nulled in ReleaseGridBackImage are also seen by the
    /// caller. A null entry marks a cell with no background, and most methods here skip such cells.
    /// </summary>
    private GridSprites[,] m_gridBackImage;
    private GameObject m_gridFlashInstance;
    private GameObject m_PowerDownInstance;
    /// <summary>
    /// m_creamInstance, m_flowerInstance and m_chocolateInstance start null. Each is loaded from
    /// Resources the first time a cell needs it and stays cached for later cells and later calls.
    /// </summary>
    private GameObject m_creamInstance;
    private GameObject m_flowerInstance;
    private GameObject m_chocolateInstance;
    /// <summary>
    /// Template for multicolor blocks, found as a sibling of the power-down template;
    /// UpdateMultiColor clones it once per cell.
    /// </summary>
    private Transform m_multiColorInstance;
    /// <summary>
    /// Its parent is where flash overlays and big-grid sprites are placed, and its localScale is
    /// copied onto layer0 and flash clones so they match the block size.
    /// </summary>
    private GameObject m_gridInstance;
    /// <summary>
    /// Empty GameObject used as the layer0 template for cells whose x+y is odd, so those cells get
    /// a placeholder layer instead of a visible grid tile.
    /// </summary>
    private GameObject m_gridEmptyInstance;

    /// <summary>
    /// Every border sprite made by ProcessAngles4Dir is recorded here so that ReleaseAngles can
    /// destroy them all.
    /// </summary>
    private List<UISprite> m_gridAngles = new List<UISprite>();
    private List<UISprite> m_gridSprites = new List<UISprite>();
    private StageData PlayingStageData;
    private GameLogic m_gameLogic;
    private GridData[,] m_gridDatas;
    private CapBlock[,] m_blocks;

    /// <summary>
    /// Cell types of the playing stage. Every HasGrid* check compares against GridType.EMPTY here,
    /// so these values decide where borders are drawn.
    /// </summary>
    private int[,] m_grids;
    private Transform m_gridPanel;
    private Transform m_zoneClipPanel;
    private UIPanel m_gridBgPanel;
    /// <summary>
    /// Scale multiplier applied on top of the angle template scale to layer1 sprites placed through
    /// the four-argument SetGridLayer1Parent, to multicolor blocks and in ResetScale.
    /// </summary>
    public float BirdScale = 1.0f;

    /// <summary>
    /// Flashes waiting to start or still fading. Each entry holds a cell and a start time that may
    /// lie in the future when a delay was given.
    /// </summary>
    private List<ShowingGridFlash> m_showingGridFlashLish = new List<ShowingGridFlash>();
    
    private bool[,] m_fishGrids;
    /// <summary>
    /// Numeric suffix appended to every border and fill sprite name, so each stage type can use its
    /// own sprite set. Example: with m_type 0 a fill quarter uses "ZoneFill0".
    /// </summary>
    private int m_type;

    /// <summary>
    /// The objects CapsPool, GridPool, GridBgPanel and GameZoneClipPanel must already exist under
    /// GameArea when Singleton is first read. Without them the lookups below return null and the
    /// later dereferences throw.
    /// </summary>
    private GameZone()
    {
        Transform capsPool = GameState.Instance.GameArea.transform.FindChild("CapsPool");
        Transform gridPool = GameState.Instance.GameArea.transform.FindChild("GridPool");
        m_gridBgPanel = GameState.Instance.GameArea.transform.FindChild<UIPanel>("GridBgPanel");
        m_angleImg = gridPool.FindChild<UISprite>("GameZoneAngle");
        m_angleImg = gridPool.FindChild<UISprite>("AnglesAndGrid/GameZoneAngle");
        // The template stays inactive so it is never drawn itself. ProcessAngles4Dir turns it on
        // while cloning, because Instantiate copies the active state and the clones must start
        // visible.
        m_angleImg.gameObject.SetActive(false);
        m_gridImg = m_gridBgPanel.transform.FindChild<UISprite>("GameZoneGrid");
        m_gridFlashInstance = gridPool.FindChild("GridFlashInstance").gameObject;
        m_PowerDownInstance = capsPool.FindChild("PowerDownInstance").gameObject;
        // The power-down template is hidden; each clone made from it is turned on by
        // SetGridLayer1Parent.
        m_PowerDownInstance.SetActive(false);
        m_multiColorInstance = m_PowerDownInstance.transform.parent.FindChild("MultiColor");
        // With render-texture support, border sprites go under ClipRoot's Root so
        // PrepareBackground can capture them into one texture. Otherwise they are placed straight
        // into GameArea's GridPanel.
        if (RenderTex.IsSuppoort())
        {
            m_gridPanel = Match3Application.Singleton.ClipRoot.transform.FindChild("Root");
        }
        else
        {
            m_gridPanel = GameState.Instance.GameArea.transform.FindChild("GridPanel");
        }

        m_zoneClipPanel = GameState.Instance.GameArea.transform.FindChild("GameZoneClipPanel");
    }

    /// <summary>
    /// Reading this creates the instance on first use. The private setter has an empty body, so
    /// assignments through it are ignored.
    /// </summary>
    public static GameZone Singleton
    {
        get
        {
            if (GameZone.singleton == null)
            {
                GameZone.singleton = new GameZone();
            }
            return singleton;
        }
        private set { }
    }

    /// <summary>
    /// Stores references rather than copies of the arrays. Each call also creates a fresh empty
    /// GameObject under gridInstance's parent, to serve as the odd-cell layer0 template.
    /// </summary>
    public void InitSingleton(GameObject gridInstance, GridData[,] gridDatas, CapBlock[,] blocks, GridSprites[,] gridBackImage)
    {
        m_gridInstance = gridInstance;
        this.m_gameLogic = GameLogic.Singleton;
        this.m_gridDatas = gridDatas;
        this.m_blocks = blocks;
        this.m_gridBackImage = gridBackImage;
        this.m_gridEmptyInstance = new GameObject();
        this.m_gridEmptyInstance.transform.parent = m_gridInstance.transform.parent;
    }

    /// <summary>
    /// The angle template's scale set here is later copied to every border sprite, every layer1
    /// obstacle (times a scale factor) and every multicolor block. MakePixelPerfect resizes the
    /// widget to its sprite's pixel size first, but only when render textures are unsupported.
    /// </summary>
    public void InitRes(float xScale, float yScale)
    {
        if (!RenderTex.IsSuppoort())
        {
            m_angleImg.MakePixelPerfect();
        }
        m_angleImg.transform.localScale = new Vector3(xScale, yScale, 1);
    }

    
    public void InitLogic()
    {
        // Must run after GameLogic has its PlayingStageData for the stage, because the border
        // checks, jelly flags and power-downs all read from it.
        PlayingStageData = GameLogic.Singleton.PlayingStageData;
        m_grids = PlayingStageData.GridData;
        m_showingGridFlashLish.Clear();

        // BirdScale runs from 1.12 to 1.04 as StageAvailableCount goes from 5 to 20. Example: a
        // count of 12.5 gives Lerp(1.12, 1.04, 0.5) = 1.08. Counts below 5 give 1.12 and counts
        // above 20 give 1.04.
        if (LocalUser.Current.StageAvailableCount < 5)
        {
            BirdScale = 1.12f;
        }
        else if (LocalUser.Current.StageAvailableCount > 20)
        {
            BirdScale = 1.04f;

        }
        else
        {
            BirdScale = Mathf.Lerp(1.12f, 1.04f, (LocalUser.Current.StageAvailableCount - 5) / 15f);
        }
        Debug.Log("BirdScale = "+BirdScale);
        this.m_type = (int)PlayingStageData.GetStageType();
        // Cream maps reuse the default sprite set, so no sprite names with the cream type's number
        // are ever requested.
        if (m_type == (int)MapType.MAP_CREAM)
        {
            m_type = (int)MapType.MAP_DEFAULT;
        }

        // m_fishGrids is allocated only when the stage has bears. On other stages it is null,
        // so code that reads it must check for null
        // first.
        m_fishGrids = null;
        if (PlayingStageData.BearCount > 0)
        {
            m_fishGrids = new bool[m_grids.GetLength(0), m_grids.GetLength(1)];
            // One Position is reused for every packed cell value. FromInt overwrites x and y on
            // each pass before they are used as indices.
            Position pos = new Position();
            for (int i = 0; i < PlayingStageData.BearGameList.Count; i++)
            {
                BearData bearData = PlayingStageData.BearGameList[i];
                for (int j = 0; j < bearData.LeftUpsideBlock.Count; j++)
                {
                    pos.FromInt(bearData.LeftUpsideBlock[j]);
                    m_fishGrids[pos.x, pos.y] = true;
                }
            }
        }
        
        // Lets GridBgPanel update for the next two Update calls before updates are turned off
        // again. This gives the freshly built background time to be drawn once.
        m_updateGridBgPanel = 2;
        m_gridBgPanel.disableUpdate = false;
    }
    
    /// <summary>
    /// Goes through every bear not yet collected and removes the packed (x, y) from its
    /// LeftUpsideBlock. The fish flag at (x, y) is cleared on any bear that still had cells, even
    /// if that cell was not among them. A bear whose list is empty after this step is marked
    /// collected and the fish sprite at its StartPos is hidden. If several bears finish in one
    /// call, the last one is returned; if none finish, null is returned.
    /// </summary>
    public BearData TryCollectFish(int x, int y)
    {
        BearData collectedFish = null;
        if (PlayingStageData.BearCount > 0)
        {
            for (int i = 0; i < PlayingStageData.BearGameList.Count; i++)
            {
                BearData bearData = PlayingStageData.BearGameList[i];
                if (bearData.IsCollect)
                {
                    continue;
                }
                
                if (bearData.LeftUpsideBlock.Count > 0)
                {
                    // Position.ToInt packs the coordinates into the same integer form that is
                    // stored in LeftUpsideBlock, so List.Remove can match it. Removing a value
                    // that is not in the list does nothing.
                    bearData.LeftUpsideBlock.Remove(Position.ToInt(x, y));
                    m_fishGrids[x, y] = false;
                }
                if (bearData.LeftUpsideBlock.Count == 0)
                {
                    bearData.IsCollect = true;
                    collectedFish = bearData;
                    m_gridBackImage[bearData.StartPos.x, bearData.StartPos.y].layerFish.gameObject.SetActive(false);
                }
            }
        }
        return collectedFish;
    }
    
    public void Update()
    {
        // Each entry moves through three stages. While the start time is still in the future it
        // waits. Once started it is shown and fades. After more than one second past its start it
        // is hidden and removed.
        if (m_showingGridFlashLish.Count > 0)
        {
            float curTime = Timer.GetGameTimeSinceStartUp();
            // The list is walked from the end so that RemoveAt does not shift entries that have
            // not been visited yet.
            for (int i = m_showingGridFlashLish.Count - 1; i >= 0; i--)
            {
                ShowingGridFlash gridFlash = m_showingGridFlashLish[i];
                GridSprites gridBg = m_gridBackImage[gridFlash.pos.x, gridFlash.pos.y];

                if (curTime - gridFlash.startTime > 1f)
                {
                    gridBg.layerFlash.gameObject.SetActive(false);
                    m_showingGridFlashLish.RemoveAt(i);
                }
                else if(curTime > gridFlash.startTime)
                {
                    if (!gridBg.layerFlash.gameObject.activeSelf)
                    {
                        gridBg.layerFlash.gameObject.SetActive(true);
                    }

                    // Alpha falls linearly from 0.5 as time passes since the start. Example: with
                    // a GridFlashTime of 1 and 0.25 s elapsed, alpha is 0.5 * (1 - 0.25) = 0.375.
                    gridBg.layerFlash.color = new Color(1, 1, 1, 0.5f * (1 - (Timer.GetGameTimeSinceStartUp() - gridFlash.startTime) / CapsConfig.GridFlashTime));
                    // NGUI needs MarkAsChanged to rebuild the widget after its color has been set
                    // directly.
                    gridBg.layerFlash.MarkAsChanged();
                }
            }
        }

        // Countdown started by InitLogic. Example: from 2, this Update leaves the panel updating
        // and drops the count to 1. The next Update drops it to 0 and sets disableUpdate, which
        // freezes the panel until InitLogic runs again.
        if (m_updateGridBgPanel > 0)
        {
            m_gridBgPanel.disableUpdate = false;
            m_updateGridBgPanel--;
            if (m_updateGridBgPanel <= 0)
            {
                m_gridBgPanel.disableUpdate = true;
            }
        }
    }

    /// <summary>
    /// Inclusive cell bounds of the board region, stored by InitBackImages. ProcessAngles4Dir scans
    /// one cell beyond them on every side.
    /// </summary>
    private int m_blockXStart;
    private int m_blockXEnd;
    private int m_blockYStart;
    private int m_blockYEnd;
    private int m_updateGridBgPanel;

    /// <summary>
    /// Creates an empty GridSprites for each nonzero cell of GlobalVars.CurStageData in the
    /// inclusive range. Cells with value 0 keep a null entry, so ProcessGridSprites and
    /// AddGridFlash skip them later. The array itself must already be allocated by the caller.
    /// </summary>
    public void InitBackImages(int blockXStart, int blockXEnd, int blockYStart, int blockYEnd)
    {
        this.m_blockXStart = blockXStart;
        this.m_blockXEnd = blockXEnd;
        this.m_blockYStart = blockYStart;
        this.m_blockYEnd = blockYEnd;
        for (int i = m_blockXStart; i <= m_blockXEnd; i++)
        {
            for (int j = m_blockYStart; j <= m_blockYEnd; j++)
            {
                if (GlobalVars.CurStageData.GridData[i, j] == 0)
                {
                    continue;
                }

                m_gridBackImage[i, j] = new GridSprites();
            }
        }
    }
    
    /// <summary>
    /// Rebuilds one cell's background from current stage data. Any existing layer0, layer1, flash
    /// and jelly objects are destroyed first, so calling this again on a cell replaces its sprites
    /// instead of stacking copies. The multicolor object is not part of this clean-up:
    /// UpdateMultiColor reuses it.
    /// </summary>
    public void ProcessGridSprites(int x, int y)
    {
        if (m_gridBackImage[x, y] == null)
        {
            return;
        }

        GameObject obj = null;
        if (m_gridBackImage[x, y].layer0 != null)
        {
            GridSpriteLayer.Destroy(m_gridBackImage[x, y].layer0);
            m_gridBackImage[x, y].layer0 = null;
        }
        if (m_gridBackImage[x, y].layer1 != null)
        {
            GridSpriteLayer.Destroy(m_gridBackImage[x, y].layer1);
            m_gridBackImage[x, y].layer1 = null;
        }
        if (m_gridBackImage[x, y].layerFlash != null)
        {
            GameObject.Destroy(m_gridBackImage[x, y].layerFlash.gameObject);
            m_gridBackImage[x, y].layerFlash = null;
        }
        if (m_gridBackImage[x, y].layerIce != null)
        {
            GridSpriteLayer.Destroy(m_gridBackImage[x, y].layerIce);
            m_gridBackImage[x, y].layerIce = null;
        }

        // layer0 was just cleared above, so this block runs on every call that gets this far.
        if (m_gridBackImage[x, y].layer0 == null)
        {
            // Cells whose x + y is odd get the disabled empty layer, and even-sum cells get a
            // visible grid tile. Example: (1, 2) sums to 3 and stays blank, while (2, 2) gets a
            // tile, which gives an alternating pattern.
            if ((x % 2 == 0 && y % 2 != 0) || (x % 2 != 0 && y % 2 == 0))
            {
                m_gridBackImage[x, y].layer0 = new GridSpriteLayer(m_gridEmptyInstance, "Grid(" + x + "," + y + ")");
                m_gridBackImage[x, y].layer0.enabled = false;
            }
            else
            {
                m_gridBackImage[x, y].layer0 = new GridSpriteLayer(m_gridImg.gameObject, "Grid(" + x + "," + y + ")");
                m_gridBackImage[x, y].layer0.transform.localScale = m_gridInstance.transform.localScale;
                m_gridBackImage[x, y].layer0.gameObject.SetActive(true);
            }

            if (m_gridBackImage[x, y].layerFlash == null)
            {
                // The flash overlay is centred on the cell beside the grid layers. Update turns it
                // on and off while it fades.
                obj = GameObject.Instantiate(m_gridFlashInstance) as GameObject;
                m_gridBackImage[x, y].layerFlash = obj.GetComponent<UISprite>();
                m_gridBackImage[x, y].layerFlash.transform.parent = m_gridInstance.transform.parent;
                m_gridBackImage[x, y].layerFlash.transform.localScale = m_gridInstance.transform.localScale;
                m_gridBackImage[x, y].layerFlash.transform.localPosition = new Vector3(m_gameLogic.GetXPosF(x), -m_gameLogic.GetYPosF(x, y), 0);
                m_gridBackImage[x, y].layerFlash.spriteName = "GridFlash";
                m_gridBackImage[x, y].layerFlash.name = "GridFlash";
            }
        }

        // Jelly is checked before JellyDouble, so a cell carrying both flags gets the single-jelly
        // sprite. Fish cells get "Jellyblue" through GetIceBlockSpriteName.
        if (PlayingStageData.CheckGridFlag(x, y, GridFlag.Jelly))
        {
            if (m_gridBackImage[x, y].layerIce == null)
            {
                m_gridBackImage[x, y].layerIce = new GridSpriteLayer(m_gridInstance, "GridIce(" + x + "," + y + ")");
                m_gridBackImage[x, y].layerIce.spriteName = GetIceBlockSpriteName(x, y);
                if (PlayingStageData.BearGameList.Count > 0)
                {
                    for (int i = 0; i < PlayingStageData.BearGameList.Count; i++)
                    {
                        BearData bearData = PlayingStageData.BearGameList[i];
                        if (bearData.LeftUpsideBlock.Contains(Position.ToInt(x, y)))
                        {  
                            m_gridBackImage[x, y].layerIce.spriteName = GetIceBlockSpriteName(x, y);
                        }
                    }
                }
                m_gridBackImage[x, y].layerIce.MakePixelPerfect();
                // Depth 4 puts the jelly above layer0, which is set to depth 1 below.
                SetGridIceParam(x, y, 4);
            }
        }
        else if (PlayingStageData.CheckGridFlag(x, y, GridFlag.JellyDouble))
        {
            if (m_gridBackImage[x, y].layerIce == null)
            {
                m_gridBackImage[x, y].layerIce = new GridSpriteLayer(m_gridInstance, "GridIce(" + x + "," + y + ")");
                m_gridBackImage[x, y].layerIce.spriteName = "JellyDouble";
                m_gridBackImage[x, y].layerIce.MakePixelPerfect();
                SetGridIceParam(x, y, 4);
            }
        }
        else
        {
            if (m_gridBackImage[x, y].layerIce != null)
            {
                m_gridBackImage[x, y].layerIce.gameObject.SetActive(false);
            }
        }

        //与grid对齐
        if (m_gridBackImage[x, y].layer0 != null)
        {
            m_gridBackImage[x, y].layer0.transform.localPosition = new Vector3(m_gameLogic.GetXPosF(x), -m_gameLogic.GetYPosF(x, y), 0);
            // Depth 1 is also the value HideHightLight restores after a highlight.
            m_gridBackImage[x, y].layer0.depth = 1;
        }

        // The cream, flower and chocolate prefabs are loaded only when a cell first shows one of
        // those power-downs, so stages without them never load these resources.
        PowerDownEnum pd = PlayingStageData.GetPowerDown(x, y);
        if (m_creamInstance == null)
        {
            if (pd == PowerDownEnum.Cream1)
            {
                m_creamInstance = Resources.Load("Effects/Cream") as GameObject;
            }
        }
        if (m_flowerInstance == null)
        {
            if (pd == PowerDownEnum.Flower)
            {
                m_flowerInstance = Resources.Load("Effects/Flower") as GameObject;
            }
        }
        if (m_chocolateInstance == null)
        {
            if (pd == PowerDownEnum.Chocolate1 || pd == PowerDownEnum.Chocolate2)
            {
                m_chocolateInstance = Resources.Load("Effects/Chocolate") as GameObject;
            }
        }

        //鸟巢
        if (pd >= PowerDownEnum.Quilt && pd <= PowerDownEnum.Bird3)
        {
            // The Quilt..Bird3 range check and this subtraction depend on those enum members being
            // consecutive. Subtracting two enum values gives an int. Example: pd = Quilt + 1 with
            // HP 2 gives "Stone2HP2".
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_PowerDownInstance, "Stone(" + x + "," + y + ")");
            string spirteName = "Stone" + (pd - PowerDownEnum.Quilt + 1) + "HP" +m_gridDatas[x,y].HP;
            m_gridBackImage[x, y].layer1.spriteName = spirteName;
            // Depth 5 + y * 10 puts obstacles on row y beneath those of later rows. Example: y = 3
            // gives 35, and y = 4 gives 45.
            SetGridLayer1Parent(x, y, m_gridInstance.transform.parent, 5 + y * 10);
        }
        else if (pd == PowerDownEnum.Flower)
        {
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_flowerInstance, "Flower(" + x + "," + y + ")");
            m_gridBackImage[x, y].layer1.spriteName = "Cow";
            SetGridLayer1Parent(x, y, m_gridInstance.transform.parent, 5 + y * 10, CustomConfig.CreamScale);
            m_gridBackImage[x, y].layer1.MakePixelPerfect();
        }
        //鸟窝
        else if (pd >= PowerDownEnum.Nest && pd <= PowerDownEnum.Nest_6)
        {
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_PowerDownInstance, "Nest(" + x + "," + y + ")");
            // Same naming as stones. Example: pd = Nest with HP 3 gives "Nest1HP3".
            string spirteName = "Nest" + (pd - PowerDownEnum.Nest + 1) + "HP" + m_gridDatas[x, y].HP;
            m_gridBackImage[x, y].layer1.spriteName = spirteName;
            SetGridLayer1Parent(x, y, m_gridInstance.transform.parent, 5 + y * 10);
        }
        else if (pd == PowerDownEnum.Cream1)
        {
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_creamInstance, "Cream1(" + x + "," + y + ")");
            m_gridBackImage[x, y].layer1.spriteName = "Cream1";
            SetGridLayer1Parent(x, y, m_gridInstance.transform.parent, 5 + y * 10, CustomConfig.CreamScale);
            m_gridBackImage[x, y].layer1.MakePixelPerfect();
        }
        else if (pd == PowerDownEnum.Chocolate1)
        {
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_chocolateInstance, "Chocolate1(" + x + "," + y + ")");
            m_gridBackImage[x, y].layer1.spriteName = "Chocolate1";
            SetGridLayer1Parent(x, y, m_gridInstance.transform.parent, 5 + y * 10, CustomConfig.CreamScale);
            m_gridBackImage[x, y].layer1.MakePixelPerfect();
            // Animator state 1 and 2 select the resting chocolate levels. CreateChocolate uses 3
            // and 4 for its own chocolate animations.
            Animator ma = m_gridBackImage[x, y].layer1.gameObject.GetComponent<Animator>();
            ma.SetInteger("state", 1);
        }
        else if (pd == PowerDownEnum.Chocolate2)
        {
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_chocolateInstance, "Chocolate2(" + x + "," + y + ")");
            m_gridBackImage[x, y].layer1.spriteName = "Chocolate2";
            SetGridLayer1Parent(x, y, m_gridInstance.transform.parent, 5 + y * 10, CustomConfig.CreamScale);
            m_gridBackImage[x, y].layer1.MakePixelPerfect();
            Animator ma = m_gridBackImage[x, y].layer1.gameObject.GetComponent<Animator>();
            ma.SetInteger("state", 2);
        }
        else if (pd == PowerDownEnum.CageDouble)
        {
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_PowerDownInstance, "Cage2(" + x + "," + y + ")");
            m_gridBackImage[x, y].layer1.spriteName = "CageDouble";
            // Cages go under the parent of the block template with depth 150 + y, which puts them
            // above the 5 + y * 10 obstacle band for every row up to 14.
            SetGridLayer1Parent(x, y, CapBlock.m_capInstance.parent, 150 + y);
            SetCageTimeBomb(x, y,this.m_gridBackImage[x,y].layer1.gameObject);
            m_gridBackImage[x, y].layer1.MakePixelPerfect();
        }
        else if (pd == PowerDownEnum.Cage)
        {
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_PowerDownInstance, "Cage(" + x + "," + y + ")");
            m_gridBackImage[x, y].layer1.spriteName = "Cage";
            SetGridLayer1Parent(x, y, CapBlock.m_capInstance.parent, 150 + y);
            SetCageTimeBomb(x, y, this.m_gridBackImage[x, y].layer1.gameObject);
            m_gridBackImage[x, y].layer1.MakePixelPerfect();
        }
        else if (pd == PowerDownEnum.MultiColor)
        {
            // Multicolor blocks use their own layerMultiColor object, so layer1 stays null for
            // this cell.
            UpdateMultiColor(x,y);
        }
        else if (pd == PowerDownEnum.MushroomCreator)
        {
            //巨蘑工厂  奶油工厂
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_PowerDownInstance, "MushroomCreator(" + x + "," + y + ")");
            // Both factory kinds share the object name "MushroomCreator(x,y)"; only the sprite
            // differs.
            m_gridBackImage[x, y].layer1.spriteName = "CreamFactory";
            SetGridLayer1Parent(x, y, CapBlock.m_capInstance.parent, 5 + y * 10);
            m_gridBackImage[x, y].layer1.MakePixelPerfect();
        }
        else if (pd == PowerDownEnum.MushroomCreator2)
        {
            //巨蘑工厂  巧克力工厂
            m_gridBackImage[x, y].layer1 = new GridSpriteLayer(m_PowerDownInstance, "MushroomCreator(" + x + "," + y + ")");
            m_gridBackImage[x, y].layer1.spriteName = "ChocolateFactory";
            SetGridLayer1Parent(x, y, CapBlock.m_capInstance.parent, 5 + y * 10);
            m_gridBackImage[x, y].layer1.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Destroys the multicolor object and clears the reference, so the next UpdateMultiColor for
    /// this cell builds a new one.
    /// </summary>
    public void RemoveMultiColor(int x, int y)
    {
        if (m_gridBackImage[x, y].layerMultiColor != null)
        {
            GameObject.Destroy(m_gridBackImage[x, y].layerMultiColor.gameObject);
            m_gridBackImage[x, y].layerMultiColor = null;
        }
    }

    /// <summary>
    /// Creates the multicolor object for a cell on first use and keeps it afterwards. On every call
    /// it moves the object to the cell centre and sets its colored pieces from
    /// PlayingStageData.FixedMultiBlock. The template must have at least three child sprites plus a
    /// child named "Frame".
    /// </summary>
    public void UpdateMultiColor(int x, int y)
    {
        if (m_gridBackImage[x, y].layerMultiColor == null)
        {
            GameObject multiColorObj = GameObject.Instantiate(m_multiColorInstance.gameObject) as GameObject;
            multiColorObj.transform.parent = CapBlock.m_capInstance.parent;
            multiColorObj.transform.localScale = m_angleImg.transform.localScale * Singleton.BirdScale;
            multiColorObj.SetActive(true);
            m_gridBackImage[x, y].layerMultiColor = multiColorObj.transform;
        }
        Transform multiColor = m_gridBackImage[x, y].layerMultiColor;
        multiColor.localPosition = new Vector3(m_gameLogic.GetXPosF(x), -m_gameLogic.GetYPosF(x, y), 0);
        UISprite frame = multiColor.FindChild<UISprite>("Frame");
        List<UISprite> spList = new List<UISprite>();
        for (int i = 0; i < 3; i++)
        {
            spList.Add(multiColor.GetChild(i).GetComponent<UISprite>());
            // Pieces sit one step above the frame, and both stay inside row y's band of ten
            // depths. Example: y = 2 gives frame 25 and pieces 26.
            spList[i].depth = y * 10 + 6;
            frame.depth = y * 10 + 5;
        }
        // Missing data, for a null table or a null cell entry, is handed to
        // GameUtil.InitMultiBlock before the entry is read on the next line.
        if (PlayingStageData.FixedMultiBlock == null || PlayingStageData.FixedMultiBlock[x, y] == null)
        {
            GameUtil.InitMultiBlock(x, y);
        }
        StageBlockMulti multiBlock = PlayingStageData.FixedMultiBlock[x, y];

        // One piece per color, up to three. Pieces beyond the color count are hidden. The sprite
        // name ends with the color's integer value.
        for (int i = 0; i < spList.Count; i++)
        {
            if (i < multiBlock.colors.Count)
            {
                spList[i].gameObject.SetActive(true);
                spList[i].spriteName = "MultiColor3_" + multiBlock.colors[i].ToInt();
            }
            else
            {
                spList[i].gameObject.SetActive(false);
            }
        }
        // Three colors: each piece fills a third, and the second and third are turned by -120 and
        // 120 degrees so the thirds sit 120 degrees apart. Two colors: halves, with the second
        // turned 180 degrees and flipped. Otherwise the first piece fills completely.
        if (multiBlock.colors.Count == 3)
        {
            for (int i = 0; i < spList.Count; i++)
            {
                spList[i].fillAmount = 0.333333f;
            }
            spList[1].transform.localRotation = Quaternion.Euler(0, 0, -120);
            spList[1].flip = UIBasicSprite.Flip.Nothing;
            spList[2].transform.localRotation = Quaternion.Euler(0, 0, 120);
        }
        else if (multiBlock.colors.Count == 2)
        {
            for (int i = 0; i < 2; i++)
            {
                spList[i].fillAmount = 0.5f;
            }
            spList[1].transform.localRotation = Quaternion.Euler(0, 0, 180);
            spList[1].flip = UIBasicSprite.Flip.Vertically;
        }
        else
        {
            spList[0].fillAmount = 1;
        }
    }

    /// <summary>
    /// Only cages holding a time bomb get extra sprites: a frame plus one or two digit sprites for
    /// the block's HP, all cloned from the cage and drawn above it. Example: HP 12 gives "BombNum1"
    /// at x -8 and "BombNum2" at x 8. HP 7 gives a single "BombNum7". The names HP1 and HP2 let
    /// UpdateCageTimeBomb find the digits again.
    /// </summary>
    private void SetCageTimeBomb(int x, int y, GameObject layer)
    {
        if (!IsCageBomb(x, y))
        {
            return;
        }

        CapBlock capBlock = m_blocks[x, y];
        UISprite cageSprite = layer.GetComponent<UISprite>();
        UISprite frame = CopySprite(layer);
        frame.gameObject.name = "TimeBombFrame";
        frame.spriteName = "TimeBombFrame";
        frame.MakePixelPerfect();
        frame.depth = cageSprite.depth + 1;
        frame.transform.LocalPositionY(-8);
        //bomb num
        if (capBlock.Hp < 10)
        {
            UISprite numSprite = CopySprite(layer);
            numSprite.gameObject.name = "HP1";
            numSprite.spriteName = "BombNum" + capBlock.Hp;
            numSprite.MakePixelPerfect();
            numSprite.depth = cageSprite.depth + 2;
            capBlock.SetHPColor(numSprite);
            numSprite.transform.LocalPositionY(-8);
        }
        else
        {
            UISprite numSprite1 = CopySprite(layer);
            numSprite1.gameObject.name = "HP1";
            numSprite1.spriteName = "BombNum" + (capBlock.Hp / 10);
            numSprite1.MakePixelPerfect();
            numSprite1.depth = cageSprite.depth + 2;
            capBlock.SetHPColor(numSprite1);
            numSprite1.transform.LocalPositionX(-8);
            UISprite numSprite2 = CopySprite(layer);
            numSprite2.gameObject.name = "HP2";
            numSprite2.spriteName = "BombNum" + (capBlock.Hp % 10);
            numSprite2.MakePixelPerfect();
            numSprite2.depth = cageSprite.depth + 2;
            capBlock.SetHPColor(numSprite2);
            numSprite2.transform.LocalPositionX(8);
            numSprite1.transform.LocalPositionY(-8);
            numSprite2.transform.LocalPositionY(-8);
        }
    }

    /// <summary>
    /// Refreshes the digits of a time-bomb cage after its HP changes. When HP drops below 10 while
    /// two digits exist, the second digit is hidden and the first is moved to the centre and shows
    /// the single digit. Example: HP 10 → 9 hides "HP2" and sets "HP1" to "BombNum9".
    /// </summary>
    public void UpdateCageTimeBomb(int x, int y)
    {
        if (!IsCageBomb(x, y))
        {
            return;
        }
        CapBlock capBlock = m_blocks[x, y];
        GameObject layer = this.m_gridBackImage[x, y].layer1.gameObject;
        UISprite numSprite1 = layer.transform.FindChild<UISprite>("HP1");
        UISprite numSprite2 = layer.transform.FindChild<UISprite>("HP2");
        if (capBlock.Hp < 10)
        {
            if (numSprite2 == null)
            {
                numSprite1.spriteName = "BombNum" + capBlock.Hp;
            }
            else
            {
                numSprite2.gameObject.SetActive(false);
                numSprite1.spriteName = "BombNum" + capBlock.Hp;
                numSprite1.LocalPositionX(0);
            }
        }
        else
        {
            if (numSprite1 != null)
            {
                numSprite1.spriteName = "BombNum" + (capBlock.Hp / 10);
            }
            if (numSprite2 != null)
            {
                numSprite2.spriteName = "BombNum" + (capBlock.Hp % 10);
            }
        }
    }

    /// <summary>
    /// True only when a block exists at the cell, that block is a TimeBomb, and the cell's
    /// power-down is Cage or CageDouble.
    /// </summary>
    private bool IsCageBomb(int x, int y)
    {
        CapBlock capBlock = m_blocks[x, y];
        if (capBlock == null)
        {
            return false;
        }
        if (capBlock.special != TSpecialBlock.TimeBomb)
        {
            return false;
        }
        PowerDownEnum pd = PlayingStageData.GetPowerDown(x, y);
        switch (pd)
        {
            case PowerDownEnum.Cage:
            case PowerDownEnum.CageDouble:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Instantiate copies the whole hierarchy, including frame and digit children already added to
    /// the cage. Destroying the clone's children leaves it as a single sprite. The clone is
    /// parented to the source at zero offset and unit scale.
    /// </summary>
    private UISprite CopySprite(GameObject copyObj)
    {
        GameObject obj = GameObject.Instantiate(copyObj) as GameObject;
        obj.transform.parent = copyObj.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        NGUITools.DestroyChildren(obj.transform);
        return obj.GetComponent<UISprite>();
    }

    /// <summary>
    /// Draws the board border. Every cell in the region plus a one-cell margin is split into four
    /// quarters, where (m, n) picks the quarter. Filled cells go through ProcessGrid. Empty cells
    /// try line, inner-corner, outer-corner and outer-border pieces in that order. Each helper
    /// passes on a non-null result unchanged, so the first match wins.
    /// </summary>
    public void ProcessAngles4Dir()
    {
        m_angleImg.gameObject.SetActive(true);
        UISprite obj = null;

        for (int i = m_blockXStart - 1; i <= m_blockXEnd + 1; i++)
        {
            for (int j = m_blockYStart - 1; j <= m_blockYEnd + 1; j++)
            {
                for (int m = 0; m < 2; m++)
                {
                    for (int n = 0; n < 2; n++)
                    {
                        if (HasGrid(i, j))
                        {
                            obj = ProcessGrid(obj, i, j, m, n);
                        }
                        else
                        {
                            obj = ProcessAnglesLine(obj, i, j, m, n);
                            obj = ProcessAnglesInner(obj, i, j, m, n);
                            obj = ProcessAnglesOuter(obj, i, j, m, n);
                            obj = ProcessAnglesOuterBoader(obj, i, j, m, n);
                        }
                        if (obj != null)
                        {
                            InitSpriteObject(obj, i, j, m, n);
                        }
                        // Cleared so that the next quarter starts without a sprite and the helper
                        // chain runs fresh.
                        obj = null;
                    }
                }
            }
        }

        m_angleImg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Places a border quarter inside its cell. Example: with a block width of 80, m = 0 puts it at
    /// GetXPosF(i) - 20 and m = 1 at GetXPosF(i) + 20. In the same way n = 0 raises it by a quarter
    /// block height and n = 1 lowers it by the same amount.
    /// </summary>
    private void InitSpriteObject(UISprite newObj, int i, int j, int m, int n)
    {
        newObj.transform.parent = this.m_gridPanel;
        newObj.transform.localScale = m_angleImg.transform.localScale;

        float x = m_gameLogic.GetXPosF(i) - GameLogic.Singleton.CurBlockWidth / 4f + GameLogic.Singleton.CurBlockWidth / 2f * m;
        float y = -m_gameLogic.GetYPosF(i, j) + GameLogic.Singleton.CurBlockHeight / 4f - GameLogic.Singleton.CurBlockHeight / 2f * n;

        newObj.transform.localPosition = new Vector3(x, y);
        newObj.name = string.Format("ZoneGrid({0},{1},{2},{3})", i, j, m, n);
        if (newObj != null)
            m_gridAngles.Add(newObj);
    }

    /// <summary>
    /// For a filled cell, a quarter gets an outer-corner piece when the two side neighbours and the
    /// diagonal on that quarter's side are all empty. Otherwise it gets the plain "ZoneFill" piece.
    /// Example: quarter (0, 0) with cells (i, j-1), (i-1, j) and (i-1, j-1) empty gets
    /// "ZoneOuterLTRB" plus m_type.
    /// </summary>
    private UISprite ProcessGrid(UISprite obj, int i, int j, int m, int n)
    {
        obj = ProcessAnglesOuterGridLT(obj, i, j, m, n);
        obj = ProcessAnglesOuterGridLB(obj, i, j, m, n);
        obj = ProcessAnglesOuterGridRT(obj, i, j, m, n);
        obj = ProcessAnglesOuterGridRB(obj, i, j, m, n);

        if (obj == null)
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneFill" + m_type;
        }
        return obj;
    }

    /// <summary>
    /// Each ProcessAnglesOuterGrid* helper serves a single quarter and returns null for the others.
    /// The quarter and neighbour offsets differ from one helper to the next.
    /// </summary>
    private UISprite ProcessAnglesOuterGridLT(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 0 || n != 0)
        {
            return null;
        }

        if (!HasGridT(i, j) && !HasGridL(i, j) && !HasGridLT(i, j))
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneOuterLTRB" + m_type;
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterGridLB(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 0 || n != 1)
        {
            return null;
        }

        if (!HasGridB(i, j) && !HasGridL(i, j) && !HasGridLB(i, j))
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneOuterLBRT" + m_type;
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterGridRT(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 1 || n != 0)
        {
            return null;
        }

        if (!HasGridT(i, j) && !HasGridR(i, j) && !HasGridRT(i, j))
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneOuterRTLB" + m_type;
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterGridRB(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 1 || n != 1)
        {
            return null;
        }

        if (!HasGridB(i, j) && !HasGridR(i, j) && !HasGridRB(i, j))
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneOuterRBLT" + m_type;
        }
        return obj;
    }

    /// <summary>
    /// Empty cell with two side neighbours filled at right angles. The quarter between them gets an
    /// inner-corner piece. The next quarter may get a straight line when the diagonal beyond it is
    /// filled but the side next to it is empty, so the edge continues.
    /// </summary>
    private UISprite ProcessAnglesInner(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }

        obj = ProcessAnglesInnerLT(obj, i, j, m, n);
        obj = ProcessAnglesInnerLB(obj, i, j, m, n);
        obj = ProcessAnglesInnerRT(obj, i, j, m, n);
        obj = ProcessAnglesInnerRB(obj, i, j, m, n);
        return obj;
    }

    /// <summary>
    /// Needs cells (i-1, j) and (i, j-1) filled. Quarter (1, 0) gets a BOTTOM line when (i+1, j-1)
    /// is filled and (i+1, j) is empty. Quarter (0, 1) gets a RIGHT line when (i-1, j+1) is filled
    /// and (i, j+1) is empty.
    /// </summary>
    private UISprite ProcessAnglesInnerLT(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }

        if (HasGridL(i, j) && HasGridT(i, j))
        {
            if (m == 0 && n == 0)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneInnerLT" + m_type;

            }
            else if (m == 1 && n == 0 && HasGridRT(i, j) && !HasGridR(i, j))
            {
                obj = GetLineSprite(LineSpriteType.BOTTOM);
            }
            else if (m == 0 && n == 1 && HasGridLB(i, j) && !HasGridB(i, j))
            {
                obj = GetLineSprite(LineSpriteType.RIGHT);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesInnerLB(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }

        if (HasGridL(i, j) && HasGridB(i, j))
        {
            if (m == 0 && n == 1)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneInnerLB" + m_type;
            }
            else if (m == 1 && n == 1 && HasGridRB(i, j) && !HasGridR(i, j))
            {
                obj = GetLineSprite(LineSpriteType.TOP);
            }
            else if (m == 0 && n == 0 && HasGridLT(i, j) && !HasGridT(i, j))
            {
                obj = GetLineSprite(LineSpriteType.RIGHT);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesInnerRT(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }

        if (HasGridR(i, j) && HasGridT(i, j))
        {
            if (m == 1 && n == 0)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneInnerRT" + m_type;
            }
            else if (m == 0 && n == 0 && HasGridLT(i, j) && !HasGridL(i, j))
            {
                obj = GetLineSprite(LineSpriteType.BOTTOM);
            }
            else if (m == 1 && n == 1 && HasGridRB(i, j) && !HasGridB(i, j))
            {
                obj = GetLineSprite(LineSpriteType.LEFT);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesInnerRB(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }

        if (HasGridR(i, j) && HasGridB(i, j))
        {
            if (m == 1 && n == 1)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneInnerRB" + m_type;
            }
            else if (m == 0 && n == 1 && HasGridLB(i, j) && !HasGridL(i, j))
            {
                obj = GetLineSprite(LineSpriteType.TOP);
            }
            else if (m == 1 && n == 0 && HasGridRT(i, j) && !HasGridT(i, j))
            {
                obj = GetLineSprite(LineSpriteType.LEFT);
            }
        }
        return obj;
    }

    /// <summary>
    /// Empty cell next to the end of a filled run. One side neighbour is filled, but the cells just
    /// past the run's end on this cell's side are empty. A border cap goes in the matching quarter,
    /// and the opposite quarter may get a line continuing the edge.
    /// </summary>
    private UISprite ProcessAnglesOuterBoader(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }

        obj = ProcessAnglesOuterBoaderLTR(obj, i, j, m, n);
        obj = ProcessAnglesOuterBoaderLTB(obj, i, j, m, n);
        obj = ProcessAnglesOuterBoaderLBR(obj, i, j, m, n);
        obj = ProcessAnglesOuterBoaderLBT(obj, i, j, m, n);
        obj = ProcessAnglesOuterBoaderRTL(obj, i, j, m, n);
        obj = ProcessAnglesOuterBoaderRTB(obj, i, j, m, n);
        obj = ProcessAnglesOuterBoaderRBT(obj, i, j, m, n);
        obj = ProcessAnglesOuterBoaderRBL(obj, i, j, m, n);
        return obj;
    }

    /// <summary>
    /// Only column m = 0. Needs (i-1, j) filled with (i, j+1) and (i-1, j+1) empty. Quarter n = 1
    /// gets "ZoneOuterRBT". Quarter n = 0 gets a RIGHT line if (i, j-1) is empty and (i-1, j-1) is
    /// filled.
    /// </summary>
    private UISprite ProcessAnglesOuterBoaderRBT(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 0)
        {
            return null;
        }

        if (HasGridL(i, j) && !HasGridB(i, j) && !HasGridLB(i, j))
        {
            if (n == 1)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneOuterRBT" + m_type;
            }
            else if (!HasGridT(i, j) && HasGridLT(i, j))
            {
                obj = GetLineSprite(LineSpriteType.RIGHT);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterBoaderRBL(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (n != 0)
        {
            return null;
        }

        if (!HasGridR(i, j) && HasGridT(i, j) && !HasGridRT(i, j))
        {
            if (m == 1)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneOuterRBL" + m_type;
            }
            else if (!HasGridL(i, j) && HasGridLT(i, j))
            {
                obj = GetLineSprite(LineSpriteType.BOTTOM);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterBoaderRTL(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (n != 1)
        {
            return null;
        }

        if (!HasGridR(i, j) && HasGridB(i, j) && !HasGridRB(i, j))
        {
            if (m == 1)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneOuterRTL" + m_type;
            }
            else if (!HasGridL(i, j) && HasGridLB(i, j))
            {
                obj = GetLineSprite(LineSpriteType.TOP);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterBoaderRTB(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 0)
        {
            return null;
        }

        if (HasGridL(i, j) && !HasGridT(i, j) && !HasGridLT(i, j))
        {
            if (n == 0)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneOuterRTB" + m_type;
            }
            else if (!HasGridB(i, j) && HasGridLB(i, j))
            {
                obj = GetLineSprite(LineSpriteType.RIGHT);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterBoaderLTR(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (n != 1)
        {
            return null;
        }

        if (!HasGridL(i, j) && HasGridB(i, j) && !HasGridLB(i, j))
        {
            if (m == 0)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneOuterLTR" + m_type;
            }
            else if (!HasGridR(i, j) && HasGridRB(i, j))
            {
                obj = GetLineSprite(LineSpriteType.TOP);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterBoaderLTB(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 1)
        {
            return null;
        }

        if (HasGridR(i, j) && !HasGridT(i, j) && !HasGridRT(i, j))
        {
            if (n == 0)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneOuterLTB" + m_type;
            }
            else if (!HasGridB(i, j) && HasGridRB(i, j))
            {
                obj = GetLineSprite(LineSpriteType.LEFT);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterBoaderLBR(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (n != 0)
        {
            return null;
        }

        if (!HasGridL(i, j) && HasGridT(i, j) && !HasGridLT(i, j))
        {
            if (m == 0)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneOuterLBR" + m_type;
            }
            else if (!HasGridR(i, j) && HasGridRT(i, j))
            {
                obj = GetLineSprite(LineSpriteType.BOTTOM);
            }
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterBoaderLBT(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 1)
        {
            return null;
        }

        if (HasGridR(i, j) && !HasGridB(i, j) && !HasGridRB(i, j))
        {
            if (n == 1)
            {
                obj = GameObject.Instantiate(m_angleImg) as UISprite;
                obj.spriteName = "ZoneOuterLBT" + m_type;
            }
            else if (!HasGridT(i, j) && HasGridRT(i, j))
            {
                obj = GetLineSprite(LineSpriteType.LEFT);
            }
        }
        return obj;
    }

    /// <summary>
    /// Empty cell whose only filled neighbour near a quarter is diagonal. That quarter gets an
    /// outer-corner piece.
    /// </summary>
    private UISprite ProcessAnglesOuter(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }

        obj = ProcessAnglesOuterLT(obj, i, j, m, n);
        obj = ProcessAnglesOuterLB(obj, i, j, m, n);
        obj = ProcessAnglesOuterRT(obj, i, j, m, n);
        obj = ProcessAnglesOuterRB(obj, i, j, m, n);
        return obj;
    }

    /// <summary>
    /// Quarter (1, 1) only. Needs (i+1, j+1) filled while (i, j+1) and (i+1, j) are both empty.
    /// </summary>
    private UISprite ProcessAnglesOuterLT(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 1 || n != 1)
        {
            return null;
        }

        if (!HasGridB(i, j) && !HasGridR(i, j) && HasGridRB(i, j))
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneOuterLT" + m_type;
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterLB(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 1 || n != 0)
        {
            return null;
        }

        if (!HasGridT(i, j) && !HasGridR(i, j) && HasGridRT(i, j))
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneOuterLB" + m_type;
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterRT(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 0 || n != 1)
        {
            return null;
        }

        if (!HasGridL(i, j) && !HasGridB(i, j) && HasGridLB(i, j))
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneOuterRT" + m_type;
        }
        return obj;
    }

    private UISprite ProcessAnglesOuterRB(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m != 0 || n != 0)
        {
            return null;
        }

        if (!HasGridL(i, j) && !HasGridT(i, j) && HasGridLT(i, j))
        {
            obj = GameObject.Instantiate(m_angleImg) as UISprite;
            obj.spriteName = "ZoneOuterRB" + m_type;
        }
        return obj;
    }

    /// <summary>
    /// Straight-edge pieces for an empty cell lying along a filled row or column. These are tried
    /// first, so a line wins over any other piece that would also fit the same quarter.
    /// </summary>
    private UISprite ProcessAnglesLine(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }

        obj = ProcessAnglesLineTop(obj, i, j, m, n);
        obj = ProcessAnglesLineBottom(obj, i, j, m, n);
        obj = ProcessAnglesLineLeft(obj, i, j, m, n);
        obj = ProcessAnglesLineRight(obj, i, j, m, n);
        return obj;
    }

    private UISprite ProcessAnglesLineTop(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        // Only the n = 1 quarters can carry a top line. The cell needs its three neighbours at j+1
        // filled and both side neighbours at j empty.
        if (n == 0)
        {
            return null;
        }

        if (!HasGridL(i, j) && !HasGridR(i, j) && HasGridB(i, j) && HasGridLB(i, j) && HasGridRB(i, j))
        {
            obj = GetLineSprite(LineSpriteType.TOP);
        }
        return obj;
    }

    private UISprite ProcessAnglesLineBottom(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (n == 1)
        {
            return null;
        }
        if (!HasGridL(i, j) && !HasGridR(i, j) && HasGridT(i, j) && HasGridLT(i, j) && HasGridRT(i, j))
        {
            obj = GetLineSprite(LineSpriteType.BOTTOM);
        }
        return obj;
    }

    private UISprite ProcessAnglesLineLeft(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m == 0)
        {
            return null;
        }

        if (HasGridR(i, j) && !HasGridT(i, j) && !HasGridB(i, j) && HasGridRT(i, j) && HasGridRB(i, j))
        {
            obj = GetLineSprite(LineSpriteType.LEFT);
        }
        return obj;
    }

    private UISprite ProcessAnglesLineRight(UISprite obj, int i, int j, int m, int n)
    {
        if (obj != null)
        {
            return obj;
        }
        if (m == 1)
        {
            return null;
        }

        if (HasGridL(i, j) && !HasGridT(i, j) && !HasGridB(i, j) && HasGridLT(i, j) && HasGridLB(i, j))
        {
            obj = GetLineSprite(LineSpriteType.RIGHT);
        }
        return obj;
    }

    /// <summary>
    /// Cells outside the board count as empty, so the margin scan in ProcessAngles4Dir can ask
    /// about them without going out of the array's range.
    /// </summary>
    private bool HasGrid(int i, int j)
    {
        if (IsOutBoader(i, j))
        {
            return false;
        }

        return m_grids[i, j] != (int) GridType.EMPTY;
    }

    /// <summary>
    /// Each HasGrid* helper checks one neighbour of (i, j) at a fixed offset, here (i-1, j).
    /// Off-board neighbours report false.
    /// </summary>
    private bool HasGridL(int i, int j)
    {
        if (i <= 0)
        {
            return false;
        }

        if (IsOutBoader(i - 1, j))
        {
            return false;
        }

        return m_grids[i - 1, j] != (int) GridType.EMPTY;
    }

    private bool HasGridR(int i, int j)
    {
        if (i >= GameUtil.BlockCountX - 1)
        {
            return false;
        }

        if (IsOutBoader(i + 1, j))
        {
            return false;
        }

        return m_grids[i + 1, j] != (int) GridType.EMPTY;
    }

    private bool HasGridT(int i, int j)
    {
        if (j <= 0)
        {
            return false;
        }

        if (IsOutBoader(i, j - 1))
        {
            return false;
        }

        return m_grids[i, j - 1] != (int) GridType.EMPTY;
    }

    private bool HasGridB(int i, int j)
    {
        if (j >= GameUtil.BlockCountY - 1)
        {
            return false;
        }

        if (IsOutBoader(i, j + 1))
        {
            return false;
        }

        return m_grids[i, j + 1] != (int) GridType.EMPTY;
    }

    private bool HasGridLT(int i, int j)
    {
        if (i <= 0 || j <= 0)
        {
            return false;
        }

        if (IsOutBoader(i - 1, j - 1))
        {
            return false;
        }

        return m_grids[i - 1, j - 1] != (int) GridType.EMPTY;
    }

    private bool HasGridLB(int i, int j)
    {
        if (i <= 0 || j >= GameUtil.BlockCountY - 1)
        {
            return false;
        }

        if (IsOutBoader(i - 1, j + 1))
        {
            return false;
        }

        return m_grids[i - 1, j + 1] != (int) GridType.EMPTY;
    }

    private bool HasGridRT(int i, int j)
    {
        if (i >= GameUtil.BlockCountX - 1 || j <= 0)
        {
            return false;
        }

        if (IsOutBoader(i + 1, j - 1))
        {
            return false;
        }

        return m_grids[i + 1, j - 1] != (int) GridType.EMPTY;
    }

    private bool HasGridRB(int i, int j)
    {
        if (i >= GameUtil.BlockCountX - 1 || j >= GameUtil.BlockCountY - 1)
        {
            return false;
        }

        if (IsOutBoader(i + 1, j + 1))
        {
            return false;
        }

        return m_grids[i + 1, j + 1] != (int) GridType.EMPTY;
    }

    /// <summary>
    /// Bounds come from GameUtil.BlockCountX/Y, not from m_grids, so m_grids must be at least that
    /// large.
    /// </summary>
    private bool IsOutBoader(int i, int j)
    {
        if (i < 0 || i >= GameUtil.BlockCountX || j < 0 || j >= GameUtil.BlockCountY)
        {
            return true;
        }

        return false;
    }

    private UISprite GetLineSprite(LineSpriteType rot)
    {
        UISprite obj = GameObject.Instantiate(m_angleImg) as UISprite;
        switch (rot)
        {
            case LineSpriteType.TOP:
                obj.spriteName = "ZoneLineTop" + m_type;
                break;
            case LineSpriteType.LEFT:
                obj.spriteName = "ZoneLineLeft" + m_type;
                break;
            case LineSpriteType.BOTTOM:
                obj.spriteName = "ZoneLineBottom" + m_type;
                break;
            case LineSpriteType.RIGHT:
                obj.spriteName = "ZoneLineRight" + m_type;
                break;
        }
        return obj;
    }

    private enum LineSpriteType
    {
        TOP = 0,
        LEFT,
        BOTTOM,
        RIGHT,
    }

    /// <summary>
    /// Moves a cell's layer1 under the given parent and centres it on the cell. Its scale becomes
    /// the angle template scale times scale. Example: template 0.9 and scale 1.08 give 0.972. The
    /// widget is forced to 68 by 68, given the depth and turned on. A null layer1 is ignored.
    /// </summary>
    private void SetGridLayer1Parent(int x, int y, Transform parent, int depth, float scale)
    {
        if (m_gridBackImage[x, y].layer1 != null)
        {
            m_gridBackImage[x, y].layer1.transform.parent = parent;
            m_gridBackImage[x, y].layer1.transform.localPosition = new Vector3(m_gameLogic.GetXPosF(x), -m_gameLogic.GetYPosF(x, y), 0);
            m_gridBackImage[x, y].layer1.transform.localScale = m_angleImg.transform.localScale * scale;
            m_gridBackImage[x, y].layer1.width = 68;
            m_gridBackImage[x, y].layer1.height = 68;
            m_gridBackImage[x, y].layer1.depth = depth;
            m_gridBackImage[x, y].layer1.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Centres the jelly layer and scales it by the ratio of the current block width to
    /// GameUtil.BlockWidth, so it matches the on-screen cell size.
    /// </summary>
    private void SetGridIceParam(int x, int y, int depth)
    {
        float scale = GameLogic.Singleton.CurBlockWidth / GameUtil.BlockWidth;
        m_gridBackImage[x, y].layerIce.depth = depth;
        m_gridBackImage[x, y].layerIce.transform.localPosition = new Vector3(m_gameLogic.GetXPosF(x), -m_gameLogic.GetYPosF(x, y), 0);
        m_gridBackImage[x, y].layerIce.transform.localScale = new Vector3(scale, scale, 1f);
    }
    /// <summary>
    /// Uses BirdScale as the scale factor for every obstacle placed through this overload.
    /// </summary>
    private void SetGridLayer1Parent(int x, int y, Transform parent, int depth)
    {
        SetGridLayer1Parent(x, y, parent, depth, Singleton.BirdScale);
    }

    /// <summary>
    /// Tears down every cell's sprites in GameLogic's block range and nulls each entry.
    /// ProcessGridSprites then skips those cells until InitBackImages runs again. Portal and
    /// fruit-exit objects are destroyed here separately from DestoryLayers.
    /// </summary>
    public void ReleaseGridBackImage()
    {
        for (int i = m_gameLogic.BlockXStart; i <= m_gameLogic.BlockXEnd; i++)
        {
            for (int j = m_gameLogic.BlockYStart; j <= m_gameLogic.BlockYEnd; j++)
            {
                if (m_gridBackImage[i, j] != null)
                {
                    m_gridBackImage[i, j].DestoryLayers();
                    if (m_gridBackImage[i, j].portal != null)
                    {
                        GameObject.Destroy(m_gridBackImage[i, j].portal);
                    }
                    if (m_gridBackImage[i, j].portal2 != null)
                    {
                        GameObject.Destroy(m_gridBackImage[i, j].portal2);
                    }
                    if (m_gridBackImage[i, j].fruitExit != null)
                    {
                        GameObject.Destroy(m_gridBackImage[i, j].fruitExit);
                        m_gridBackImage[i, j].fruitExit = null;
                    }
                    m_gridBackImage[i, j] = null;
                }
            }
        }

    }
    /// <summary>
    /// Destroys every recorded border sprite. PrepareBackground also calls this once the borders
    /// are held in the captured texture.
    /// </summary>
    public void ReleaseAngles()
    {
        for (int i = 0; i < m_gridAngles.Count; i++)
        {
            GameObject.Destroy(m_gridAngles[i].gameObject);
        }
        m_gridAngles.Clear();

        for (int i = 0; i < m_gridSprites.Count; i++)
        {
            GameObject.Destroy(m_gridSprites[i].gameObject);
        }
        m_gridSprites.Clear();
    }
    /// <summary>
    /// Gives a transform the same scale as obstacles placed with BirdScale.
    /// </summary>
    public void ResetScale(Transform trans)
    {
        trans.localScale = m_angleImg.transform.localScale * Singleton.BirdScale;
    }

    /// <summary>
    /// Turns a cell into cream. The old layer1 is replaced, the block is hidden and its sprite
    /// freed, and GenerateCap is swapped for NotGenerateCap so no new pieces spawn there. The
    /// power-down becomes Cream1 and both counters go up by one. It uses a fixed depth of 150,
    /// where ProcessGridSprites uses 5 + y * 10. The cell must have a GridSprites entry and a
    /// block.
    /// </summary>
    public void CreateCream(Position newPos)
    {
        GridSpriteLayer.Destroy(m_gridBackImage[newPos.x, newPos.y].layer1);
        if (m_creamInstance == null)
        {
            m_creamInstance = Resources.Load("Effects/Cream") as GameObject;
        }
        m_gridBackImage[newPos.x, newPos.y].layer1 = new GridSpriteLayer(m_creamInstance, "Cream_" + newPos.x + "_" + newPos.y);
        m_gridBackImage[newPos.x, newPos.y].layer1.spriteName = "Cream1";
        SetGridLayer1Parent(newPos.x, newPos.y, CapBlock.m_capInstance.parent, 150 ,CustomConfig.CreamScale);
        m_gridBackImage[newPos.x, newPos.y].layer1.MakePixelPerfect();
        m_blocks[newPos.x, newPos.y].SetActive(false);
        m_gameLogic.MakeSpriteFree(newPos.x, newPos.y);

        PlayingStageData.RemoveFlag(newPos.x, newPos.y, GridFlag.GenerateCap);
        PlayingStageData.AddFlag(newPos.x, newPos.y, GridFlag.NotGenerateCap);
        PlayingStageData.SetPowerDown(newPos.x, newPos.y, PowerDownEnum.Cream1);
        PlayingStageData.SelfGrowBlockCount++;
        PlayingStageData.CreamCount += 1;
        m_gridBackImage[newPos.x, newPos.y].layer1.gameObject.SetActive(true);

        AudioController.Play("CreateCream");
        // The "born" flag on the cream prefab's Animator plays its appearance.
        Animator ma = m_gridBackImage[newPos.x, newPos.y].layer1.gameObject.GetComponent<Animator>();
        ma.SetBool("born", true);
    }

    /// <summary>
    /// Chocolate1 converts a cell the same way CreateCream does, with flags, counters and a freed
    /// block. Any other pd only changes the power-down to Chocolate2 and the sprite, leaving flags
    /// and counters as they were. Animator state 3 or 4 picks the matching growth animation.
    /// </summary>
    public void CreateChocolate(PowerDownEnum pd, Position newPos)
    {
        GridSpriteLayer.Destroy(m_gridBackImage[newPos.x, newPos.y].layer1);
        string name = "";
        string spriteName = "";
        if (pd == PowerDownEnum.Chocolate1)
        {
            m_blocks[newPos.x, newPos.y].SetActive(false);
            name = "Chocolate1_" + newPos.x + "_" + newPos.y;
            m_gameLogic.MakeSpriteFree(newPos.x, newPos.y);

            PlayingStageData.RemoveFlag(newPos.x, newPos.y, GridFlag.GenerateCap);
            PlayingStageData.AddFlag(newPos.x, newPos.y, GridFlag.NotGenerateCap);
            PlayingStageData.SetPowerDown(newPos.x, newPos.y, PowerDownEnum.Chocolate1);
            spriteName = "Chocolate1";
            PlayingStageData.SelfGrowBlockCount++;
            PlayingStageData.ChocolateCount += 1;
        }
        else
        {
            name = "Chocolate2_" + newPos.x + "_" + newPos.y;
            PlayingStageData.SetPowerDown(newPos.x, newPos.y, PowerDownEnum.Chocolate2);
            spriteName = "Chocolate2";
        }

        if (m_chocolateInstance == null)
        {
            m_chocolateInstance = Resources.Load("Effects/Chocolate") as GameObject;
        }
        m_gridBackImage[newPos.x, newPos.y].layer1 = new GridSpriteLayer(m_chocolateInstance, name);
        m_gridBackImage[newPos.x, newPos.y].layer1.spriteName = spriteName;
        SetGridLayer1Parent(newPos.x, newPos.y, CapBlock.m_capInstance.parent, 150, CustomConfig.CreamScale);
        m_gridBackImage[newPos.x, newPos.y].layer1.MakePixelPerfect();
        m_gridBackImage[newPos.x, newPos.y].layer1.gameObject.SetActive(true);

        AudioController.Play("CreateCream");
        Animator ma = m_gridBackImage[newPos.x, newPos.y].layer1.gameObject.GetComponent<Animator>();
        if (pd == PowerDownEnum.Chocolate1)
        {
            ma.SetInteger("state", 3);
        }
        else
        {
            ma.SetInteger("state", 4);
        }
    }

    /// <summary>
    /// Returns the first layer present, checked in this order: layer0, layer1, jelly, fish,
    /// transporter. Returns null when none exists. The cell's GridSprites entry must not be null.
    /// </summary>
    public Transform GetBackImage(Position pos)
    {
        if (m_gridBackImage[pos.x, pos.y].layer0 != null)
        {
            return m_gridBackImage[pos.x, pos.y].layer0.transform;
        }
        else if (m_gridBackImage[pos.x, pos.y].layer1 != null)
        {
            return m_gridBackImage[pos.x, pos.y].layer1.transform;
        }
        else if (m_gridBackImage[pos.x, pos.y].layerIce != null)
        {
            return m_gridBackImage[pos.x, pos.y].layerIce.transform;
        }
        else if (m_gridBackImage[pos.x, pos.y].layerFish != null)
        {
            return m_gridBackImage[pos.x, pos.y].layerFish.transform;
        }
        else if (m_gridBackImage[pos.x, pos.y].layerTranspoter != null)
        {
            return m_gridBackImage[pos.x, pos.y].layerTranspoter.transform;
        }
        return null;
    }

    /// <summary>
    /// Scans the whole board. portal2 is destroyed only on cells that also have a portal.
    /// </summary>
    public void ClearPortalGameObject()
    {
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                if (m_gridBackImage[i, j] != null && m_gridBackImage[i, j].portal != null)
                {
                    GameObject.Destroy(m_gridBackImage[i, j].portal);
                    m_gridBackImage[i, j].portal = null;
                    GameObject.Destroy(m_gridBackImage[i, j].portal2);
                    m_gridBackImage[i, j].portal2 = null;
                }
            }
        }
    }

    /// <summary>
    /// Queues a flash for Update, which starts it after delay seconds. Off-board cells, cells
    /// without a background and JellyDouble cells are ignored. Adding the same cell twice creates
    /// two separate entries.
    /// </summary>
    public void AddGridFlash(Position pos, float delay = 0)
    {
        if (pos.x >= GameUtil.BlockCountX || pos.y >= GameUtil.BlockCountY || pos.x < 0 || pos.y < 0)
        {
            return;
        }
        if (m_gridBackImage[pos.x, pos.y] == null)
        {
            return;
        }
        if (PlayingStageData.CheckGridFlag(pos.x, pos.y, GridFlag.JellyDouble))
        {
            return;
        }
        ShowingGridFlash gridFlash = new ShowingGridFlash();
        gridFlash.pos = pos;
        gridFlash.startTime = Timer.GetGameTimeSinceStartUp() + delay;
        m_showingGridFlashLish.Add(gridFlash);
    }

    public void DestoryFruitExitSprites()
    {
        for (int i = m_gameLogic.BlockXStart; i <= m_gameLogic.BlockXEnd; i++)
        {
            for (int j = m_gameLogic.BlockYStart; j <= m_gameLogic.BlockYEnd; j++)
            {
                if (m_gridBackImage[i, j] != null)
                {
                    if (m_gridBackImage[i, j].fruitExit != null)
                    {
                        GameObject.Destroy(m_gridBackImage[i, j].fruitExit);
                        m_gridBackImage[i, j].fruitExit = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one prefab per big-grid entry and skips cells that already have one. The sprite is
    /// moved from the anchor cell's centre by half of (size - 1) blocks on each axis. Example: a
    /// 2×2 sprite with blockWidth 80 moves 40 right and 40 down. blockWidth is used for both axes.
    /// </summary>
    public void RefreshBigGrids(float blockWidth)
    {
        foreach (KeyValuePair<int,int> pair in PlayingStageData.BigGridsMap)
        {
            Position curpos = Position.CreatePosition(pair.Key);
            if (m_gridBackImage[curpos.x, curpos.y].bigGrid != null)
            {
                continue;
            }
            UnityEngine.Object bigGridRes = Resources.Load(m_gridDatas[curpos.x, curpos.y].bigGridData.SpriteName);
            GameObject sprite = GameObject.Instantiate(bigGridRes) as GameObject;
            m_gridBackImage[curpos.x, curpos.y].bigGrid = sprite.transform;
            m_gridBackImage[curpos.x, curpos.y].bigGrid.parent = this.m_gridInstance.transform.parent;
            m_gridBackImage[curpos.x, curpos.y].bigGrid.transform.localScale = new Vector3(1f, 1f, 1f);
            m_gridBackImage[curpos.x, curpos.y].bigGrid.transform.localPosition = new Vector3(m_gameLogic.GetXPosF(curpos.x) + (m_gridDatas[curpos.x, curpos.y].bigGridData.SpriteSize.x - 1) * blockWidth/2f, -(m_gameLogic.GetYPosF(curpos.x, curpos.y) + (m_gridDatas[curpos.x, curpos.y].bigGridData.SpriteSize.y - 1) * blockWidth / 2f), 0);
            m_gridBackImage[curpos.x, curpos.y].SetBigGrid(m_gridBackImage[curpos.x, curpos.y].bigGrid, m_gridDatas[curpos.x, curpos.y].bigGridData.Strenth);
        }
    }

    public void SetHighLight(Position p, int lightType)
    {
        SetHighLight(p.x, p.y, lightType);
    }

    /// <summary>
    /// lightType 1 raises the cell's background, 0 raises only the block, and 2 does both. For type
    /// 2 the second branch runs last, so the block ends at depth 410. Example for the background at
    /// y = 2: layer0 420, layer1 and fish 421, jelly 422, transporter 423.
    /// </summary>
    public void SetHighLight(int x, int y, int lightType)
    {
        if (lightType == 1 || lightType == 2)
        {
            if (m_blocks[x, y] != null)
            {
                m_blocks[x, y].SetBaseDepth(110);
                m_blocks[x, y].IsHighLight = true;
                m_blocks[x, y].m_addColorSprite.alpha = 0;
                m_blocks[x, y].m_addColorSprite.gameObject.SetActive(false);
            }
            if (m_gridBackImage[x, y] != null)
            {
                m_gridBackImage[x, y].IsHighLight = true;
                if (PlayingStageData.CheckGridFlag(x, y, GridFlag.Jelly))
                {
                    if (!m_gridBackImage[x, y].hasFish)
                    {
                        m_gridBackImage[x, y].layerIce.spriteName = GetIceBlockSpriteName(x, y);
                    }
                    else
                    {
                        m_gridBackImage[x, y].layerIce.spriteName = GetIceBlockSpriteName(x, y);
                    }
                    m_gridBackImage[x, y].layerIce.MakePixelPerfect();
                }
                else if (PlayingStageData.CheckGridFlag(x, y, GridFlag.JellyDouble))
                {
                    m_gridBackImage[x, y].layerIce.spriteName = "JellyDouble";
                    m_gridBackImage[x, y].layerIce.MakePixelPerfect();
                }
                else
                {
                    // Picks "Grid0" or "Grid1" from the cell's coordinates. Example: x = 3, y = 4
                    // gives (4 + 1) % 2 = 1, so "Grid1".
                    m_gridBackImage[x, y].layer0.spriteName = "Grid" + ((y + x % 2) % 2);
                }
            }

            // This return only skips the depth changes. The sprite changes above are already
            // guarded by their own null check.
            if (m_gridBackImage[x, y] == null)
            {
                return;
            }
            if (m_gridBackImage[x, y].layer0 != null && m_gridBackImage[x, y].layer0.gameObject.activeSelf)
            {
                m_gridBackImage[x, y].layer0.depth = y * 10 + 400;
            }
            if (m_gridBackImage[x, y].layer1 != null && m_gridBackImage[x, y].layer1.gameObject.activeSelf)
            {
                m_gridBackImage[x, y].layer1.depth = y * 10 + 401;
            }
            if (m_gridBackImage[x, y].layerIce != null && m_gridBackImage[x, y].layerIce.gameObject.activeSelf)
            {
                m_gridBackImage[x, y].layerIce.depth = y * 10 + 402;
            }
            if (m_gridBackImage[x, y].layerTranspoter != null && m_gridBackImage[x, y].layerTranspoter.gameObject.activeSelf)
            {
                m_gridBackImage[x, y].layerTranspoter.depth = y * 10 + 403;
            }
            if (m_gridBackImage[x, y].layerFish != null && m_gridBackImage[x, y].layerFish.gameObject.activeSelf)
            {
                m_gridBackImage[x, y].layerFish.depth = y * 10 + 401;
            }
        }
        if (lightType == 0 || lightType == 2)
        {
            if (m_blocks[x, y] != null)
            {
                m_blocks[x, y].IsHighLight = true;
                m_blocks[x, y].SetBaseDepth(410);
                m_blocks[x, y].m_addColorSprite.alpha = 0;
                m_blocks[x, y].m_addColorSprite.gameObject.SetActive(false);
                // A locked block's layer1 is raised to 430, above the block's 410, so the lock
                // stays drawn on top. This assumes the cell has both a GridSprites entry and a
                // layer1.
                if (m_blocks[x, y].CurState == BlockState.Locked)
                {
                    m_gridBackImage[x, y].IsHighLight = true;
                    m_gridBackImage[x, y].layer1.depth = 430;
                }
            }
        }
    }

    /// <summary>
    /// Undoes SetHighLight on every flagged cell in GameLogic's range. Blocks go back to their row
    /// depth, and the background gets its resting depths: layer0 1, jelly and transporter 3, fish
    /// 2. layer1 goes to 150 under a locked block and to y * 10 + 2 otherwise. Jelly sprite names
    /// are refreshed only when layer0 exists.
    /// </summary>
    public void HideHightLight()
    {
        for (int x = m_gameLogic.BlockXStart; x <= m_gameLogic.BlockXEnd; x++)
        {
            for (int y = m_gameLogic.BlockYStart; y <= m_gameLogic.BlockYEnd; y++)
            {
                if (m_blocks[x, y] != null && m_blocks[x, y].IsHighLight)
                {
                    m_blocks[x, y].m_addColorSprite.alpha = 0;
                    m_blocks[x, y].m_addColorSprite.gameObject.SetActive(false);
                    m_blocks[x, y].IsHighLight = false;
                    m_blocks[x, y].SetDepthByPosition(y);
                }

                if (m_gridBackImage[x, y] != null && m_gridBackImage[x, y].IsHighLight)
                {
                    m_gridBackImage[x,y].IsHighLight = false;
                    if (m_gridBackImage[x, y].layer0 != null)
                    {
                        m_gridBackImage[x, y].layer0.depth = 1;
                        if (PlayingStageData.CheckGridFlag(x, y, GridFlag.Jelly))
                        {
                            if (!m_gridBackImage[x, y].hasFish)
                            {
                                m_gridBackImage[x, y].layerIce.spriteName = GetIceBlockSpriteName(x, y);
                            }
                            else
                            {
                                m_gridBackImage[x, y].layerIce.spriteName = GetIceBlockSpriteName(x, y);
                            }
                            m_gridBackImage[x, y].layerIce.MakePixelPerfect();
                        }
                        else if (PlayingStageData.CheckGridFlag(x, y, GridFlag.JellyDouble))
                        {
                            m_gridBackImage[x, y].layerIce.spriteName = "JellyDouble";
                        }
                        else
                        {
                            m_gridBackImage[x, y].layer0.spriteName = "Grid" + ((y + x % 2) % 2);
                        }
                    }
                    if (m_gridBackImage[x, y].layer1 != null)
                    {
                        if (m_blocks[x, y] != null && m_blocks[x, y].CurState == BlockState.Locked)
                        {
                            m_gridBackImage[x, y].layer1.depth = 150;
                        }
                        else
                        {
                            m_gridBackImage[x, y].layer1.depth = (y * 10 + 2);
                        }
                    }
                    if (m_gridBackImage[x, y].layerIce != null)
                    {
                        m_gridBackImage[x, y].layerIce.depth = 3;
                    }
                    if (m_gridBackImage[x, y].layerTranspoter != null)
                    {
                        m_gridBackImage[x, y].layerTranspoter.depth = 3;
                    }
                    if (m_gridBackImage[x, y].layerFish != null)
                    {
                        m_gridBackImage[x, y].layerFish.depth = 2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only runs with render-texture support. The camera captures the clip root into a texture, and
    /// the callback shows that texture centred on the screen (half width, minus half height). The
    /// callback then destroys the individual border sprites, since the texture now holds their
    /// image.
    /// </summary>
    public void PrepareBackground()
    {
        if (!RenderTex.IsSuppoort())
        {
            return;
        }
        RenderTex rt = Match3Application.Singleton.ClipRoot.transform.FindChild<RenderTex>("Camera");
        rt.Clip(() =>
        {
            UITexture clipTexture = m_zoneClipPanel.transform.FindChild<UITexture>("ZoneClip");
            clipTexture.mainTexture = rt.Screen;
            clipTexture.LocalPositionX(BaseApplication.BaseSingleton.Width / 2);
            clipTexture.LocalPositionY(-BaseApplication.BaseSingleton.Height / 2);
            clipTexture.MakePixelPerfect();
            ReleaseAngles();
        });
    }

    /// <summary>
    /// Fish cells use the "Jellyblue" sprite and other cells use "Jelly". The null check covers
    /// stages without bears, where m_fishGrids is never allocated.
    /// </summary>
    public string GetIceBlockSpriteName(int x, int y)
    {
        if (m_fishGrids != null && m_fishGrids[x, y])
        {
            return "Jellyblue";
        }
        return "Jelly";
    }
}
