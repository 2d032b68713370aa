/*
 * Runs the 3D level-select map. It loads a shared map root plus one area prefab at a time, and
 * lays out stage buttons, blockers, portals, reward boards and friend heads for that area. What is
 * shown comes from LocalUser.Current's StageAvailableCount and FinishedStageCount checked against
 * the CapsConfig stage tables. Init must run once before anything else, because it resolves the
 * scene objects every other method uses and then builds the first area through ChangeMapArea.
 * HeadMoveToStage or UnlockBlocker arm a head move; Update, which uses Time.deltaTime and so
 * expects a per-frame call, eases the camera and animates that move. OnMoveHeadEnd then acts on
 * the recorded MoveFlow, and ActiveMap and DeActiveMap attach and detach the EasyTouch handlers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using HedgehogTeam.EasyTouch;
using UnityEngine;

/// <summary>
/// Plain class rather than a component, so nothing here runs by itself; callers must invoke Init,
/// Update and the touch handlers.
/// </summary>
public class MapController
{
    /// <summary>
    /// Set by the constructor, so the most recently constructed controller wins.
    /// </summary>
    public static MapController Instance;
    /// <summary>
    /// TweenPosition found on the camera target in Init; only BirdFly plays it.
    /// </summary>
    private TweenPosition m_camMoveTween;

    /// <summary>
    /// Stage the pending head move ends on; -1 when no move is pending (Init, DeActiveMap and
    /// OnMoveHeadEnd reset it).
    /// </summary>
    private int m_newStageNumber;
    /// <summary>
    /// Start timestamp of the head move. Any value above zero means a move is running, and
    /// OnMoveHeadEnd writes 0 to stop Update's animation.
    /// </summary>
    private float m_newStageMoveStartTime;
    private bool m_prepareStageMove;
    /// <summary>
    /// Lower bound of the camera target's local z. ChangeMapArea recomputes it and OnDrag and
    /// CameraMoveTo clamp to it.
    /// </summary>
    private float m_startPos = -150;
    /// <summary>
    /// Upper bound of the camera target's local z; 240 is the fallback when the area has no entry
    /// in MapAreaEndPoszArray.
    /// </summary>
    private float m_endPos = 240;
    /// <summary>
    /// Local z the camera target eases toward in Update; drags and CameraMoveTo write it.
    /// </summary>
    private float m_targetZ = 61;
    /// <summary>
    /// Passed to RefreshCurrentBlocker by RefreshBlocker, by comparing the blocker's stage with
    /// StageAvailableCount: above it is UnReached, equal is Available, below is Passed.
    /// </summary>
    protected enum BlockerState 
    {
        UnReached,
        Available,
        Passed,
    }
    /// <summary>
    /// Start point of the head move. Update re-reads it every frame and adds the head offsets, so
    /// the transform must stay alive until the move ends.
    /// </summary>
    Transform moveFrom;
    /// <summary>
    /// End point of the head move; Update throws if it is null while a move is running.
    /// </summary>
    protected Transform moveTo;

    /// <summary>
    /// Only MoveToStage's same-area branch adds this, and CameraMoveTo reads only z, so the effect
    /// is to aim the camera 25 units further along z than the stage.
    /// </summary>
    readonly Vector3 MAP_CAMERA_OFFSET = new Vector3 (0, 0, 25);
    Transform m_bird;
    /// <summary>
    /// What the current head or camera move is doing. OnMoveHeadEnd picks its follow-up from it,
    /// and tap and drag input is ignored unless it is None.
    /// </summary>
    public enum MoveFlow {
        None,
        MoveToStage,
        MoveToBlocker,
        MoveToPortal,
        StartMapFtue,
        FlyBird,
    }
    MoveFlow m_moveToType = MoveFlow.None;

    TweenAlpha m_mapNearTweener;
    TweenAlpha m_mapFogTweener;

    /// <summary>
    /// Duration of a head move in seconds; Update triggers the stage display effect at 70% of it
    /// (0.7 s).
    /// </summary>
    static readonly float HeadMoveTime = 1.0f;

    /// <summary>
    /// Rewards parsed from the LevelRewards text, keyed by stage number; blocker rewards are read
    /// under the blocker's stage plus 1000.
    /// </summary>
    Dictionary<int,LevelRewards> m_levelRewardsMap = new Dictionary<int, LevelRewards>();
    /// <summary>
    /// Reward board objects already spawned, under the same keys as m_levelRewardsMap. They are
    /// parented to the area object, so ChangeMapArea clears the map after destroying the area.
    /// </summary>
    Dictionary<int,GameObject> m_levelRewardsObjMap = new Dictionary<int, GameObject>();
    /// <summary>
    /// Time-stage gift boards by stage number; OnMoveHeadEnd destroys the one at the head's
    /// destination.
    /// </summary>
    Dictionary<int,GameObject> m_timeStageObjMap = new Dictionary<int, GameObject>();

    Animation m_birdAnim;

    /// <summary>
    /// Added to every head, help-particle and friend-head position so the marker sits above the
    /// stage point rather than on it.
    /// </summary>
    protected float HeadYOffset = 2.54f;
    protected float HeadZOffset = 0.25f;
    protected float HeadXOffset = 0f;

    GameObject m_levelRewardsObjInstance; 
    protected Transform m_currentBlockerTrans;

    /// <summary>
    /// Friend-head group per stage number, reused by RefreshFriendHeads and cleared whenever the
    /// area changes.
    /// </summary>
    Dictionary<int,Transform> m_SocialHeadsMap = new Dictionary<int,Transform>();

    MapUI m_mapUI ;
    /// <summary>
    /// Guards ActiveMap and DeActiveMap so the EasyTouch handlers are added and removed at most
    /// once per activation.
    /// </summary>
    bool bActive = false;

    bool m_waittingFtue = false;

    protected GameObject m_helpParticle;
    /// <summary>
    /// Stage buttons of the current area by position within the area: element 0 is the child named
    /// Stage1, whatever its global stage number.
    /// </summary>
    protected Transform[] m_mapStages;
    Transform m_portalToNextArea;
    Transform m_portalToNextAreaEffect;
    Transform m_portalToLastArea;
    protected GameObject m_map3DObj;
    Transform m_stageBtnsTrans;
    Transform m_socialHeadsTrans;
    Transform m_socialHeadItem;
    public Camera m_camera3D;
    Camera m_cameraUI;
    Transform m_headTrans;
    MeshAtlas m_headCloud;
    MeshAtlas m_headPlayer;
    Transform cameraTarget;
    AnimationCurve m_stageAnim;
    protected GameObject m_curMapAreaObj;
    protected int m_curMapIndex;
    int m_curMapSize;
    /// <summary>
    /// Set by StartMapFtue and consumed on the next Update that isn't blocked by loading or a
    /// popup, which then calls PopMapFtue.
    /// </summary>
    bool m_startFtue;
    /// <summary>
    /// Ensures PlayStageDisplayEffect fires once per head move; OnMoveHeadEnd clears it for stage
    /// and FTUE moves.
    /// </summary>
    bool m_hasplayStageEffect;

    /// <summary>
    /// Only registers the instance, hooks head downloads and creates the MapUI; Init must still be
    /// called before the map can be used.
    /// </summary>
    public MapController ()
    {
        Instance = this;

        if (CloudLoginManager.Instance != null) {
            CloudLoginManager.Instance.OnDownloadHead += new Action(Instance_OnDownloadHead);
        }
        m_mapUI = MapUI.Create ();
    }

    /// <summary>
    /// Cloud avatar download finished, so the player's head marker is switched to the downloaded
    /// image.
    /// </summary>
    void Instance_OnDownloadHead()
    {
        RefreshMySocialHead();
    }

    /// <summary>
    /// True while a head move is armed, from HeadMoveToStage or SetNewStageMoveStart until
    /// OnMoveHeadEnd.
    /// </summary>
    public bool IsMoving()
    {
        return m_newStageMoveStartTime > 0;
    }

    /// <summary>
    /// Returns the first area whose last stage is at or above the given stage. With end stages {30,
    /// 60}, stage 30 gives 0 and stage 31 gives 1; a stage past every end value keeps the default
    /// 0.
    /// </summary>
    public int GetMapAreaIndex(int stage) {
        int newIndex = 0;
        for (int i = 0; i < CapsConfig.MapAreaEndStageArray.Length; ++i) {
            if (stage <= CapsConfig.MapAreaEndStageArray[i]) {
                newIndex = i;
                break;
            }
        }
        return newIndex;
    }

    /// <summary>
    /// -1 between the start of Init and its first ChangeMapArea call.
    /// </summary>
    public int CurrentMapIndex
    {
        get {
            return m_curMapIndex;
        }
    }

    //激活当前场景使得是3D场景而不是UI相机角度
	public void Show()
	{
        // Switches rendering to the map camera and hides the game/UI camera object before the map
        // root is activated.
        if (GlobalVars.cameraMap != null)
        {
            GlobalVars.cameraMap.GetComponent<Camera>().enabled = true;
        }

        GlobalVars.cameraGame.gameObject.SetActive(false);
	
	    // Hooks input and shows the map root, then fades in the near and fog overlays.
	    if (Instance != null) {
    	    Instance.ActiveMap ();
    		Instance.ShowMapObj ();
    	}

        Instance.OpenFog(true);
	}

    /// <summary>
    /// Opening always activates both overlays and optionally fades them in. Closing with animation
    /// only plays the fades backward and leaves the objects active; closing without it deactivates
    /// them at once.
    /// </summary>
    public void OpenFog(bool open, bool playAnim = true)
    {
        if (open)
        {
            m_mapNearTweener.gameObject.SetActive(true);
            m_mapFogTweener.gameObject.SetActive(true);
            if (playAnim)
            {
                m_mapNearTweener.PlayForward();
                m_mapFogTweener.PlayForward();
            }
        }
        else 
        {
            if (playAnim)
            {
                m_mapNearTweener.PlayReverse();
                m_mapFogTweener.PlayReverse();
            }
            else 
            {
                m_mapNearTweener.gameObject.SetActive(false);
                m_mapFogTweener.gameObject.SetActive(false);
            }
        }
    }

	public void Init()
	{
        // No area has index -1, so the ChangeMapArea call at the end of Init always builds the
        // starting area instead of returning early.
        m_curMapIndex = -1 ;

        // Named Map3D after cloning so the GameObject.Find calls below resolve this instance.
        GameObject map3D = Resources.Load("StartObjects/Map3D") as GameObject;
        GameObject map3DObj = UnityEngine.Object.Instantiate(map3D) as GameObject;
        map3DObj.name = "Map3D";

        // Found by its full hierarchy path inside the map just created, which is why this runs
        // after the instantiate.
        GlobalVars.cameraMap = GameObject.Find("Map3D/StageObjs/CameraTarget/Camera3D");
        CameraEffectManager.Singleton.m_map3DCamera = GlobalVars.cameraMap.GetComponent<Camera>();

        GameObject UIRoot = GameObject.Find("NGUIRootUI/CenterAnchor");
        // Mask overlay under the UI center anchor, reset to zero offset and unit scale after
        // reparenting.
        map3D = Resources.Load("StartObjects/MapMask") as GameObject;
        map3DObj = UnityEngine.Object.Instantiate(map3D) as GameObject;
        map3DObj.name = "MapMask";

        map3DObj.transform.parent = UIRoot.transform;
        map3DObj.transform.localPosition = new Vector3(0, 0, 0);
        map3DObj.transform.localScale = new Vector3(1, 1, 1);

        this.m_camera3D = GlobalVars.cameraMap.GetComponent<Camera>();
        this.m_cameraUI = GlobalVars.cameraGame.GetComponent<Camera>();

        m_map3DObj = GameObject.Find("Map3D");
        this.m_headTrans = m_map3DObj.transform.FindComponent<Transform>("HeadObj");
        m_headCloud = m_headTrans.Find("CloudHead").GetComponent<MeshAtlas>();
        m_headPlayer = this.m_headTrans.FindChild<MeshAtlas>("CloudHeadPlayer");
        m_socialHeadsTrans = m_map3DObj.transform.FindComponent<Transform>("SocialHeads");
        m_socialHeadItem = m_map3DObj.transform.FindComponent<Transform>("StageObjSocial");

        // The camera hangs under this target; only its local z is driven afterwards, by Update,
        // OnDrag and CameraMoveTo.
        cameraTarget = GameObject.Find("CameraTarget").gameObject.transform;

        m_camMoveTween = cameraTarget.GetComponent<TweenPosition>();

        // Template cloned for every reward board; it is never shown itself.
        m_levelRewardsObjInstance = m_map3DObj.transform.FindComponent<Transform>("StageReward").gameObject;

        var uiRoot = GameObject.Find("NGUIRootUI").transform;
        m_mapNearTweener = uiRoot.FindComponent<TweenAlpha>("MapNear");
        // Sampling at 0 puts both overlays at the start of their alpha tween until OpenFog plays
        // them.
        m_mapNearTweener.Sample(0, false);

        m_mapFogTweener = uiRoot.FindComponent<TweenAlpha>("MapFog");
        m_mapFogTweener.Sample (0, false);

        // The bird is optional; a missing object just leaves m_bird null until BirdFly creates
        // one.
        GameObject flybird = GameObject.Find("FlyBird");
        if (flybird != null) {
            m_bird = flybird.transform;
            m_bird.gameObject.SetActive(false);
            m_birdAnim = m_bird.GetComponent<Animation>();
        }
        

        m_newStageNumber = -1;
        // The starting area is the one holding the player's next playable stage.
        int areaIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        // Pop-in curve for stage buttons: it overshoots to 1.12 at 45% of the tween, dips to 0.924
        // at 71.6% and settles at 1. HideAreaStages applies it to a 0 to 2.5 scale tween, so a
        // button briefly reaches 2.8.
        Keyframe[] keys = new Keyframe[4];
        keys[0] = new Keyframe(0f,0f);
        keys[1] = new Keyframe(0.45f,1.12f);
        keys[2] = new Keyframe(0.716f,0.924f);
        keys[3] = new Keyframe(1f,1f);
        m_stageAnim = new AnimationCurve(keys);

        // Must come before ChangeMapArea, because RefreshStage and RefreshBlocker read
        // m_levelRewardsMap while the area is built.
        LoadLevelReward();

        // Both avatar objects stay hidden until SetMySocialHead receives a texture.
        m_headTrans.FindComponent<Component>("MySocialHead").gameObject.SetActive(false);
        m_headTrans.FindComponent<Component>("SocialHead3d").gameObject.SetActive(false);

        // Subclass hook that runs after every field is resolved but before the first area exists.
        OnInit();

        ChangeMapArea ( areaIndex );
	}

    public virtual void OnInit()
    {
    }

    /// <summary>
    /// Each line holds a stage number, a sprite name, a description key and optionally a rewards
    /// string, separated by tabs or spaces. Lines starting with // and empty lines are skipped, and
    /// an empty file leaves the map empty.
    /// </summary>
    void LoadLevelReward()
    {
        string LevelRewardsString = ResourceManager.Singleton.LoadTextFile("LevelRewards");
        if (LevelRewardsString != string.Empty) {
            using (StringReader reader = new StringReader(LevelRewardsString)) {
                String line = reader.ReadLine();
                while (line != null) {
                    if (line.StartsWith("//")) {
                        line = reader.ReadLine();
                        continue;
                    }

                    if (string.IsNullOrEmpty (line)) {
                        line = reader.ReadLine();
                        continue;
                    }

                    // Example: "12 RewardGift DescKey" yields stage 12 with no reward list. A
                    // stage listed twice makes Dictionary.Add throw and ends the parse.
                    string[] splits = line.Split(new string[]{"\t"," "},StringSplitOptions.RemoveEmptyEntries);
                    if (splits.Length > 0) {
                        LevelRewards tmpLevelRewards= new LevelRewards();
                        int stage =  Convert.ToInt32(splits[0]);
                        tmpLevelRewards.spriteName = splits[1];
                        tmpLevelRewards.describe = splits[2];
                        if (splits.Length > 3) {
                            tmpLevelRewards.rewards = CapsConfig.TranslateStrToRewards(splits[3]);
                        }
                        bool add = true;
                        // Phone-fare rewards are only kept while that activity is open and a
                        // current activity object exists.
                        if (tmpLevelRewards.spriteName.Equals("RewardPhoneFare")) {
                            if (!ActivityManager.IsZalrerelParamPhoneFareActivityOpen() ||
                                ActivityManager.Singleton.CurrentPhoneFareActivity == null)
                            {
                                add = false;
                            }
                        }
                        if (add) {
                            m_levelRewardsMap.Add(stage, tmpLevelRewards);
                        }
                    }
                    line = reader.ReadLine();
                }
            }
        }
    }

    public virtual void OnChangeMapArea(int index)
    {
    }

    protected virtual void OnUpdate()
    {
    }

    public virtual void RefreshStageSprites(int stageNum, Transform stageTrans)
    {

    }


    public MoveFlow HeadMoveFlow =>  m_moveToType;

    /// <summary>
    /// Replaces the displayed area. It builds the new prefab, recomputes the scroll range, destroys
    /// the old area and refreshes everything placed on the map. Pass bforce to rebuild the area
    /// already shown.
    /// </summary>
    public void ChangeMapArea(int index, bool bforce = false)
    {
        if (index == m_curMapIndex && !bforce)
            return;

        // Refreshing the player avatar here also covers a head that finished downloading while the
        // map was inactive.
        RefreshMySocialHead();

        // A fresh help particle is cloned for each area and parented under it, so it is destroyed
        // together with the old area.
        m_helpParticle = (GameObject)GameObject.Instantiate(m_map3DObj.transform.FindComponent<Transform>("LevelHelpEffect").gameObject);
        m_helpParticle.SetActive(false);

        // The old area is held back and destroyed only after the new one is built and the camera
        // range is clamped.
        var objTemp = m_curMapAreaObj;
        // Area index 0 loads MapArea1, index 1 loads MapArea2, and so on.
        object obj = Resources.Load( "MapArea" + (index+1));
        m_curMapAreaObj = UnityEngine.Object.Instantiate((UnityEngine.Object)obj) as GameObject;
        m_helpParticle.transform.parent = m_curMapAreaObj.transform;
        m_curMapAreaObj.transform.parent = m_map3DObj.transform;
        m_curMapAreaObj.transform.localPosition = Vector3.zero;
        m_curMapIndex = index;

        m_stageBtnsTrans = m_curMapAreaObj.transform.FindComponent<Transform>("StageButtons");
        // Sized by the prefab's children, which can exceed m_curMapSize; RefreshMapStages hides
        // the extra buttons.
        m_mapStages = new Transform[m_stageBtnsTrans.childCount];

        // Stage count of the area. With end stages {30, 60}, area 1 holds 60 - 30 = 30 stages.
        if (index > 0) {
            m_curMapSize = CapsConfig.MapAreaEndStageArray[index] - CapsConfig.MapAreaEndStageArray[index-1];
        } else {
            m_curMapSize = CapsConfig.MapAreaEndStageArray[0];
        }

        for (int i = 0; i < m_mapStages.Length; ++i) {
            // Buttons are looked up by name, Stage1 to StageN, so element i always matches local
            // position i.
            m_mapStages[i] = m_stageBtnsTrans.Find("Stage" + (i+1));
        }

        if (GameEnviroment.Instance.EnableRiddleStage && RiddleManager.Singleton != null)
        {
            RiddleManager.Singleton.InitCurrentMap(m_curMapAreaObj.transform);
        }

        // A blocker's child name is its 1-based position in this area's MapBlockers list, for
        // example Blocker2 for the second entry.
        if (IsHeadStopInBlocker()) {
            int blockerIndex = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == LocalUser.Current.FinishedStageCount) + 1;
            m_currentBlockerTrans = m_curMapAreaObj.transform.FindComponent<Transform>("Blocker" + blockerIndex);
        }

        // Portal visibility is re-evaluated against the newly set m_curMapIndex.
        RefreshPortals ();

        //迷雾重置
        if (index == 1)
        {
            // Area index 1 tints the fog with Map2FogColor, and other areas use white. A RESTART
            // flow starts the fog fully transparent.
            if (GlobalVars.CurAppFlow == START_FLOW.RESTART) {
                m_mapFogTweener.GetComponent<UISprite>().color = new Color(CapsConfig.Map2FogColor[0],CapsConfig.Map2FogColor[1],CapsConfig.Map2FogColor[2],0);
            }
            else {
                m_mapFogTweener.GetComponent<UISprite>().color = new Color(CapsConfig.Map2FogColor[0],CapsConfig.Map2FogColor[1],CapsConfig.Map2FogColor[2]);
            }
        } else {
            if (GlobalVars.CurAppFlow == START_FLOW.RESTART) {
                m_mapFogTweener.GetComponent<UISprite>().color = new Color(1,1,1,0);
            } else {
                m_mapFogTweener.GetComponent<UISprite>().color = new Color(1,1,1);
            }
        }

        // Areas past the end of MapAreaEndPoszArray fall back to 240.
        if (m_curMapIndex >= CapsConfig.MapAreaEndPoszArray.Length) {
            m_endPos = 240;
        } else {
            m_endPos = CapsConfig.MapAreaEndPoszArray[m_curMapIndex];
        }

        // Wide screens get a longer scroll range: 4 units lower at the start and 12 higher at the
        // end.
        if (BaseApplication.BaseSingleton.IsWideMode)
        {
            m_startPos = CapsConfig.MapStartPosZ - 4;
            m_endPos = m_endPos + 12;
        }
        else
        {
            m_startPos = CapsConfig.MapStartPosZ;
        }

        // Areas after the first begin 10 units further back, presumably to leave room for the
        // portal back to the previous area.
        if ( index > 0 )
            m_startPos = m_startPos - 10;

        // The camera target is snapped into the new range at once, so it doesn't ease in from a
        // position belonging to the old area.
        if ( 
            cameraTarget.localPosition.z <
                m_startPos ){
            m_targetZ = m_startPos;
            cameraTarget.LocalPositionZ ( m_startPos);
        }

        if ( cameraTarget.localPosition.z >  m_endPos) {
            m_targetZ = m_endPos;
            cameraTarget.LocalPositionZ ( m_endPos);
        }

        // DestroyImmediate removes the old area and everything parented to it at once, including
        // reward boards, friend heads and the help particle. The dictionaries holding those
        // objects are emptied right after.
        GameObject.DestroyImmediate(objTemp);

        m_SocialHeadsMap.Clear();

        m_levelRewardsObjMap.Clear();
        m_timeStageObjMap.Clear();

        // Looked up after the old area is gone, so a search by name can't return the previous
        // area's portals.
        m_portalToNextArea = m_map3DObj.transform.FindComponent<Transform>("PortalToNextArea");
        m_portalToNextAreaEffect = m_map3DObj.transform.FindComponent<Transform>("PortalToNextAreaEffect");
        m_portalToLastArea = m_map3DObj.transform.FindComponent<Transform>("PortalToLastArea");

        // Order matters: stages are refreshed before they are hidden for the intro, and blockers
        // before the head, since the head may be placed on a blocker.
        SetStageHelp(true);

        RefreshMapStages();
        HideAreaStages();
        RefreshBlocker();
        RefreshMyHead();

        OnChangeMapArea(index);
    }

    /// <summary>
    /// Only scrolls when the player's next stage lies in the displayed area; otherwise nothing
    /// happens.
    /// </summary>
    public void TryMoveToArrivedStage()
    {
        int newIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        if (newIndex == m_curMapIndex)
        {
            MoveToStage(LocalUser.Current.StageAvailableCount);
        }
    }

    /// <summary>
    /// Handles only blockers in the displayed area. An unreached one is shown without a collider
    /// and gets a reward board (key stage + 1000) once; the one at StageAvailableCount is shown and
    /// tappable; passed ones are left to the subclass hook.
    /// </summary>
    public void RefreshBlocker()
    {
        foreach (var blockStage in CapsConfig.Blockers) {
            //只有有关卡的blocker才会显示
            if (blockStage.Stage > CapsConfig.TotalStageCount) continue;

            Transform blocker = null;
            int blockerMapIndex = GetMapAreaIndex(blockStage.Stage);
            if (blockerMapIndex == m_curMapIndex) {
                // Converts the blocker's global stage into its 1-based child name within this
                // area, as ChangeMapArea does.
                int blockerIndex = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == blockStage.Stage) + 1;
                blocker = m_curMapAreaObj.transform.FindComponent<Transform>("Blocker" + blockerIndex);
                if (blockStage.Stage > LocalUser.Current.StageAvailableCount) {
                    blocker.gameObject.SetActive(true);
                    blocker.GetComponent<BoxCollider>().enabled = false;
                    RefreshCurrentBlocker(blocker, blockStage.Stage, BlockerState.UnReached);

                    LevelRewards tempRewards = null;
                    // Blocker rewards live under stage + 1000 so they don't clash with the reward
                    // of the stage that has the same number.
                    m_levelRewardsMap.TryGetValue(blockStage.Stage + 1000, out tempRewards);
                    GameObject o = null;
                    m_levelRewardsObjMap.TryGetValue(blockStage.Stage + 1000, out o);

                    if (tempRewards != null && o == null && blockStage.Stage > LocalUser.Current.StageAvailableCount) {

                        o = UIToolkits.Instantiate(m_levelRewardsObjInstance);
                        o.gameObject.SetActive(true);
                        o.transform.parent = m_curMapAreaObj.transform;
                        o.transform.position = blocker.transform.position;
                        o.name = "Reward" + (blockStage.Stage + 1000);

                        m_levelRewardsObjMap.Add(blockStage.Stage + 1000, o);

                        MeshAtlas rewardType = o.transform.FindComponent<MeshAtlas>("StageRewardBoard");
                        rewardType.spriteName = tempRewards.spriteName;
                    }
                } else if (blockStage.Stage == LocalUser.Current.StageAvailableCount) {
                    blocker.gameObject.SetActive(true);
                    blocker.GetComponent<BoxCollider>().enabled = true;
                    RefreshCurrentBlocker(blocker, blockStage.Stage, BlockerState.Available);
                } else {
                    RefreshCurrentBlocker(blocker, blockStage.Stage, BlockerState.Passed);
                }
            }
        }
    }

    protected virtual void RefreshCurrentBlocker(Transform blocktrans, int blockStage, BlockerState state)
    {
    }

	/// <summary>
	/// Intro flight, only in the first area. The FlyBird flow makes Update lock the back button and
	/// skip its camera easing while the camera tween plays. The bird effect runs, the hidden stages
	/// pop in, and 0.7 s after the tween finishes BirdFlyFinished takes over.
	/// </summary>
	public void BirdFly()
	{
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true,false);

        if (m_curMapIndex == 0)
        {
            m_moveToType = MoveFlow.FlyBird;
            m_camMoveTween.PlayForward();

            UnityEngine.Object obj = Resources.Load("Effects/Exploremap");
            GameObject objBird = UnityEngine.Object.Instantiate(obj) as GameObject;
            m_bird = objBird.transform;

            GameObject UIRoot = GameObject.Find("NGUIRootUI/CenterAnchor");
            objBird.transform.parent = UIRoot.transform;
            objBird.transform.localPosition = Vector3.zero;
            objBird.transform.localScale = Vector3.one;

            objBird.GetComponent<Animation>().Play();

            // Clearing before Set leaves this delayed finish as the tween's only callback, even
            // when BirdFly runs again.
            m_camMoveTween.onFinished.Clear();
            EventDelegate.Set(m_camMoveTween.onFinished, delegate() {
                Timer.AddDelayFunc(0.7f, BirdFlyFinished);
            });

            for (int i = 0; i < m_curMapSize; ++i) {

                // m_curMapIndex is 0 here, so this reads as stage i + 1 past the total. Stage 1 (i
                // = 0) is skipped because HideAreaStages left it visible.
                if (m_curMapIndex*m_curMapSize + i + 1 > CapsConfig.TotalStageCount) {
                    m_mapStages[i].gameObject.SetActive(false);
                } else if (i > 0) {
                    m_mapStages[i].gameObject.SetActive(true);
                    TweenScale tweenScale = m_mapStages[i].gameObject.GetComponent<TweenScale>();
                    if (tweenScale != null) {
                        tweenScale.enabled = true;
                        tweenScale.PlayForward();
                    }

                }
            }
        }
	}

    /// <summary>
    /// Hides the bird and eases the camera to the first stage. If only stage 1 is finished
    /// (available count 2), the head walks to stage 2 after 0.5 s; otherwise the back button is
    /// released here.
    /// </summary>
    void BirdFlyFinished()
    {
        m_bird.gameObject.SetActive(false);

        CameraMoveTo(m_mapStages[0].transform.localPosition, true);

        if (LocalUser.Current.StageAvailableCount == 2)
        {
            Timer.AddDelayFunc (0.5f, () => {
                HeadMoveToStage(LocalUser.Current.StageAvailableCount);
            });
        } else {
            GlobalVars.LockBackButton = false;
        }
    }

	/// <summary>
	/// Prepares the first-area intro when the area tip is pending and map story is enabled. Stage 1
	/// stays visible; every later stage is hidden at zero scale with a disabled TweenScale whose
	/// delay grows with i (0.08 × 5 = 0.4 s for the sixth). BirdFly later enables and plays those
	/// tweens.
	/// </summary>
	public void HideAreaStages()
	{
        if (m_curMapIndex == 0 && GlobalVars.NeedPlayArearTip == 1 && CapsConfig.Instance.OpenMapStory == 1)
        {
            float delay = 0;
            float duration = 0.2f;
            for (int i = 0; i < m_curMapSize; ++i) {
                if (GetStageNumFromIndex(i) > CapsConfig.TotalStageCount) {
                    m_mapStages[i].gameObject.SetActive(false);
                    continue;
                }
                if (i == 0)
                {
                    m_mapStages[i].gameObject.SetActive(true);
                    continue;
                }
                // The delay is per index, so stages appear one after another in map order.
                delay = GetStageShowDelay() * i;
                m_mapStages[i].gameObject.SetActive(false);

                m_mapStages[i].localScale = new Vector3(0,0,0);

                TweenScale scale = m_mapStages[i].gameObject.GetComponent<TweenScale>();
                if (scale == null)
                {
                    scale = m_mapStages[i].gameObject.AddComponent<TweenScale>();
                }

                scale.enabled = false;
                scale.delay = delay;
                scale.duration = duration;
                scale.animationCurve = m_stageAnim;
                scale.from = new Vector3(0,0,0);
                scale.to = new Vector3(2.5f,2.5f,1);
            }
        }
	}

    /// <summary>
    /// Stagger between stage pop-ins in seconds; subclasses may override it.
    /// </summary>
    protected virtual float GetStageShowDelay()
    {
        return 0.08f;
    }

	/// <summary>
	/// Hooks touch input, shows the help particle and map HUD, and starts a pending head move.
	/// </summary>
	public void ActiveMap()
	{
        if (bActive)
            return;

        bActive = true;

		EasyTouch.On_SimpleTap += OnTap;
		EasyTouch.On_Swipe += OnDrag;
		EasyTouch.On_SwipeStart += OnDragStart;

        SetStageHelp(true);
        LoginState.Instance.RefreshColorMask ();

		CameraEffectManager.Singleton.EndBlurRapid ();

		HudManager.Instance.ShowMapItems();

        // After a version upgrade the head is forced to walk again. Unless it is parked at a
        // blocker, the next stage is recomputed as finished + 1, and the flag is persisted.
        if (GlobalVars.VersionUp)
        {
            GlobalVars.VersionUp = false;
            LocalUser.Current.NeedMoveHeadToNextStage = 1;

            if (!IsHeadStopInBlocker()) {
                LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount + 1;
            }

            DB.SetInt("NeedMoveHeadToNextStage", 1);
        }

		// The flag also persists across sessions, so a head move interrupted earlier resumes on
		// activation.
		if ( LocalUser.Current.NeedMoveHeadToNextStage == 1) {

			HeadMoveToStage ( LocalUser.Current.StageAvailableCount );
		}
	}

	/// <summary>
	/// The mirror of ActiveMap. It also forgets the pending target stage so a later move starts
	/// cleanly.
	/// </summary>
	public void DeActiveMap()
	{
        if (!bActive)
            return;

        bActive = false;

		EasyTouch.On_SimpleTap -= OnTap;
		EasyTouch.On_Swipe -= OnDrag;
		EasyTouch.On_SwipeStart -= OnDragStart;
        m_newStageNumber = -1;

        SetStageHelp(false);
	}

	public void HideMapObj()
	{
		m_map3DObj.SetActive ( false );
	}

	public void ShowMapObj()
	{
		m_map3DObj.SetActive ( true );
	}

    /// <summary>
    /// Sets one stage button to locked or unlocked, spawns its reward board if it needs one, and
    /// refreshes the friend heads standing on it.
    /// </summary>
    public void RefreshStage(int stageNum)
	{
        int stageAvailableCount = LocalUser.Current.StageAvailableCount;
        // While the area tip is pending, only stage 1 counts as open, so the intro shows every
        // other stage locked.
        if ( GlobalVars.NeedPlayArearTip == 1) {
            stageAvailableCount = 1;
        }

        // The stage must belong to the displayed area; any other stage number gives an index
        // outside m_mapStages and throws.
        int stageIndex = GetIndexFromStageNum(stageNum);
        if (stageIndex < 0 || stageIndex >= m_mapStages.Length)
            throw new Exception("MapController.RefreshStage, stage=" + stageNum + ",index=" + stageIndex);

        Transform trans = m_mapStages[stageIndex];
        MeshAtlas tempPoint = trans.FindComponent<MeshAtlas>("Point");
        MeshAtlas tempStar = trans.FindComponent<MeshAtlas>("Star");
        Collider tempCollider = trans.GetComponent<Collider>();
        StageNumber3D stageNumber = trans.FindComponent<StageNumber3D>("Number");

        //计时关
        GameObject starReward = null;
        // Time-limited stages always get a gift board at the button, named Reward plus the stage
        // number so OnTap can read the stage back.
        if (TimeStageManager.Instance.IsTimeStage(stageNum)) {
            starReward = UIToolkits.Instantiate(m_levelRewardsObjInstance);
            starReward.gameObject.SetActive(true);
            starReward.transform.parent = m_curMapAreaObj.transform;
            starReward.transform.position = trans.transform.position;
            starReward.name = "Reward" + stageNum;

            if (!m_timeStageObjMap.ContainsKey(stageNum))
                m_timeStageObjMap.Add(stageNum,starReward);

            MeshAtlas rewardType = starReward.transform.FindComponent<MeshAtlas>("StageRewardBoard");
            rewardType.spriteName = "RewardGift";
        } else {
            LevelRewards tempRewards = null;
            m_levelRewardsMap.TryGetValue(stageNum, out tempRewards);
            m_levelRewardsObjMap.TryGetValue(stageNum, out starReward);
            // A regular reward board is spawned only for stages that have a reward, are still
            // locked and have no board yet.
            if (tempRewards != null && starReward == null && stageNum > LocalUser.Current.StageAvailableCount) {

                starReward = UIToolkits.Instantiate(m_levelRewardsObjInstance);
                starReward.gameObject.SetActive(true);
                starReward.transform.parent = m_curMapAreaObj.transform;
                starReward.transform.position = trans.transform.position;
                starReward.name = "Reward" + stageNum;

                if (!m_levelRewardsObjMap.ContainsKey(stageNum))
                    m_levelRewardsObjMap.Add(stageNum,starReward);

                MeshAtlas rewardType = starReward.transform.FindComponent<MeshAtlas>("StageRewardBoard");
                rewardType.spriteName = tempRewards.spriteName;
            }
        }

        tempPoint.gameObject.SetActive(true);

        // Locked stages (ignored in developer mode) lose their number and star, show the not-open
        // point and drop their collider so taps pass through. Unlocked stages hide any reward
        // board and defer their sprites to the subclass.
        if (!GlobalVars.DeveloperMode && stageNum > stageAvailableCount) {

            if (tempStar != null) {
                tempStar.gameObject.SetActive(false);
            }

            stageNumber.gameObject.SetActive(false);

            tempPoint.spriteName = "MapPoint_NotOpen";
            tempCollider.enabled = false;

        } else {
            if (starReward != null) {
                starReward.gameObject.SetActive(false);
            }

            stageNumber.gameObject.SetActive(true);
            stageNumber.SetStageNumber((stageNum));

            RefreshStageSprites(stageNum,trans);

            tempCollider.enabled = true;
        }


        RefreshFriendHeads(stageNum);
	}

	/// <summary>
	/// The next-area portal appears once the player's next stage lies beyond this area. With end
	/// stage 30, available 31 shows it and 30 hides it. Developer mode always shows it.
	/// </summary>
	public void RefreshPortals()
	{
        if (LocalUser.Current.StageAvailableCount > CapsConfig.MapAreaEndStageArray[m_curMapIndex] || GlobalVars.DeveloperMode) {
            if (m_portalToNextArea != null) {
                m_portalToNextArea.gameObject.SetActive(true);
            }

            if (m_portalToNextAreaEffect != null) {
                m_portalToNextAreaEffect.gameObject.SetActive(true);
            }
        } else {
            if (m_portalToNextArea != null) {
                m_portalToNextArea.gameObject.SetActive(false);
            }

            if (m_portalToNextAreaEffect != null) {
                m_portalToNextAreaEffect.gameObject.SetActive(false);
            }
        }
	}

	public void OnPortalToNextArea()
	{
        // Friend data is re-synced only when the head walked into the portal, not when the portal
        // was tapped.
        if (m_moveToType == MoveFlow.MoveToPortal) {
            CloudStore.Instance.SyncFriendsDatas();
        }

		AudioController.Play ("Button");
        // The area switch and the snap to the new first stage happen behind the loading screen.
        // The intro FTUE and map story start only after loading hides, 0.5 s later.
        UILoading.ShowLoading(delegate
        {
            ChangeMapArea(m_curMapIndex + 1);
            CameraMoveTo(m_mapStages[0].localPosition, false);
            Timer.AddDelayFunc(0.5f, delegate
            {
                UILoading.HideLoading(delegate
                {
                    StartMapFtue();
                    m_mapUI.ShowMapStory();
                });
            });
        });
	}

	public void OnPortalToLastArea()
	{
		AudioController.Play ("Button");

        UILoading.ShowLoading(delegate
        {
            ChangeMapArea(m_curMapIndex - 1 );
            // Read after ChangeMapArea, so this is the previous area's forward portal, which lands
            // the camera at the end of that area.
            CameraMoveTo((m_portalToNextArea).transform.localPosition, false);
            Timer.AddDelayFunc(0.5f, delegate
            {
                UILoading.HideLoading(null);
            });
        });
	}

    public virtual void TapOnMap(string objName, GameObject obj)
    {
    }

	/// <summary>
	/// Tap dispatch by the name of the collider hit by a ray from the map camera. Taps are ignored
	/// during a scripted camera move, while the screen is blurred or while any MoveFlow is active.
	/// </summary>
	public void OnTap(Gesture gesture)
	{

        if (m_moveToCallback != null) {
            return;
        }

        if (CameraEffectManager.Singleton.Blured || m_moveToType != MoveFlow.None) return;
	
		Ray ray = m_camera3D.ScreenPointToRay(gesture.position);
		RaycastHit hit;
		
		if ( Physics.Raycast(ray, out hit, float.MaxValue) == true) {

			string hitGameObject = hit.collider.gameObject.name;
			// Checked before the Stage prefix, since StageRewardBoard also starts with Stage. The
			// parent is named Reward plus its key, so Substring(6) turns Reward1012 into 1012.
			if (hitGameObject.Equals("StageRewardBoard")) {
                if (hit.collider.gameObject.transform.parent.name.Length >= 6) {
                    string stageNum = hit.collider.gameObject.transform.parent.name.Substring(6);
                    OnClickReward(Convert.ToInt32(stageNum));
                }
            }
			else if (hitGameObject.Length >= 5 && hitGameObject.Substring(0,5).Equals("Stage")) {
                // The number in StageN is 1-based within the area. With end stages {30, 60} and
                // area 1 shown, Stage3 becomes stage 33.
                string stageNum= hit.collider.gameObject.name.Substring(5);
                OnStageClicked(GetStageNumFromIndex(Convert.ToInt32(stageNum) -1));
				return;
			}

            if (GameEnviroment.Instance.EnableRiddleStage && hitGameObject.Length >= 6 && hitGameObject.Substring(0, 6).Equals("Riddle"))
            {
                // RiddleN is a 1-based index into the riddles registered for the displayed area,
                // not a global riddle number.
                string stageNum = hitGameObject.Substring(6);
                var riddleNumber = Convert.ToInt32(stageNum);
                var riddleList = RiddleManager.m_datas.Where(p => p.mapIndex == m_curMapIndex).ToList();
                OnRiddleClicked(riddleList[riddleNumber-1].level);
            }

            // Requires at least one character after Blocker. The tapped blocker isn't used;
            // OnBlockerClicked works on m_currentBlockerTrans.
            if (hit.collider.gameObject.name.Length > 7 && hit.collider.gameObject.name.Substring(0,7).Equals("Blocker")) {
                OnBlockerClicked();
                return;
			}

			if ( hit.collider.gameObject.name.Equals("PortalToNextArea") ) {
				OnPortalToNextArea();
				return;
			}
			
			if ( hit.collider.gameObject.name.Equals("PortalToLastArea")) {
				OnPortalToLastArea();
				return;
            }
            // Tapping the front head of a friend group replays the position tweens of the other
            // active heads, SocialHead1 to SocialHead8.
            if (hit.collider.gameObject.name == "SocialHead0")
            {
                for (int i = 1; i < 9; i++)
                {
                   TweenPosition tp = hit.collider.gameObject.transform.parent.FindComponent<TweenPosition>("SocialHead" + i);
                   if (tp.gameObject.activeSelf)
                   {
                       tp.ResetToBeginning();
                       tp.PlayForward();
                   }
                }
            }

            // Friend heads carry their CloudFriendData; the notice shows TotalStars, or the sum of
            // per-stage stars when TotalStars isn't positive.
            if (hit.collider.gameObject.name.Contains("SocialHead"))
            {
                CloudFriendData cloudFriendData = TransformDataManager.Instance.GetTransData<CloudFriendData>(hit.collider.gameObject.transform);
                if (cloudFriendData == null) return;
                InGameNoticeManager.Instance.AddNotice(string.Format(Localization.Get("NoticeFriendInMap"), cloudFriendData.DisplayName, cloudFriendData.AvailabeStage,(cloudFriendData.TotalStars <= 0 ? cloudFriendData.Stars.Sum():cloudFriendData.TotalStars)), 3f);
            }

            // Subclass hook, reached for every hit that none of the returning branches handled.
            TapOnMap(hit.collider.gameObject.name, hit.collider.gameObject);
        }
	}

    /// <summary>
    /// True when the player has just unlocked the first stage of an area. In the first area that
    /// means an available count of 2; elsewhere it means available minus 1 equals some area's end
    /// stage (with ends {30, 60}, 31 or 61).
    /// </summary>
    public bool IsAreaFirstStage()
    {
        if (LocalUser.Current.StageAvailableCount > 1 && CapsConfig.Instance.OpenMapStory == 1) {
            if (m_curMapIndex == 0) {
                if (LocalUser.Current.StageAvailableCount == 2) {
                    return true;
                }
                return false;
            }

            if (Array.IndexOf(CapsConfig.MapAreaEndStageArray,LocalUser.Current.StageAvailableCount - 1) > -1)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Local button index to global stage number for the displayed area. With end stages {30, 60}
    /// and area 1 shown, index 2 gives 30 + 2 + 1 = 33.
    /// </summary>
    public int GetStageNumFromIndex(int index) {
        if (m_curMapIndex > 0) {
            return CapsConfig.MapAreaEndStageArray[m_curMapIndex-1] + index + 1;
        } else {
            return index + 1;
        }
    }

    /// <summary>
    /// The inverse of GetStageNumFromIndex, but it uses the stage's own area rather than the
    /// displayed one. Stage 33 gives 33 - 30 - 1 = 2.
    /// </summary>
    public int GetIndexFromStageNum(int num) {
        int mapIndex = GetMapAreaIndex(num);
        if (mapIndex > 0) {
            return num - CapsConfig.MapAreaEndStageArray[mapIndex-1] - 1;
        } else {
            return num - 1;
        }
    }

	/// <summary>
	/// Completes a head move. It removes the board at the destination, snaps the head there, clears
	/// the persisted move flag and stops Update's animation. After a delay it runs the follow-up
	/// chosen by m_moveToType.
	/// </summary>
	public void OnMoveHeadEnd(int stageNum)
	{
        int moveToStageNum = stageNum;
        if (m_moveToType == MoveFlow.MoveToBlocker) {
            // Blocker rewards are keyed by stage + 1000, so arriving at a blocker clears the
            // blocker's board, not the stage's.
            moveToStageNum += 1000;
        }

        GameObject temp = null;
        if (m_levelRewardsObjMap.TryGetValue(moveToStageNum, out temp)) {
            GameObject.DestroyImmediate(temp);
            m_levelRewardsObjMap.Remove(moveToStageNum);
        }

        if (m_timeStageObjMap.TryGetValue(moveToStageNum, out temp)) {
            GameObject.DestroyImmediate(temp);
            m_timeStageObjMap.Remove(moveToStageNum);
        }

        if (moveTo != null) {
            m_headTrans.position = moveTo.position;
        } else {
            Debug.LogError("moveTo is null");
        }
        m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z + HeadZOffset);

        // The flag is cleared in memory, on the cloud user object and in local storage, so the
        // move isn't replayed on the next launch. It is uploaded only when logged in.
        LocalUser.Current.NeedMoveHeadToNextStage = 0;

        CloudLoginManager.Instance.CurrentUser["NeedMoveHeadToNextStage"] = 0;
        DB.SetInt("NeedMoveHeadToNextStage", 0);
        
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            CloudLoginManager.Instance.UploadUserData();
        }

        // Captured before the reset below, because the delayed follow-up still needs the stage
        // number.
        int curStageNum = m_newStageNumber;

        m_newStageNumber = -1;
        m_newStageMoveStartTime = 0;

        // Any flow other than MoveToBlocker ends up at 1 s, overriding the 0.5 s set for stage and
        // FTUE moves; only a blocker arrival waits 0.3 s.
        float delay = 0.3f;
        if (m_moveToType == MoveFlow.MoveToStage || m_moveToType == MoveFlow.StartMapFtue)
        {
            m_currentBlockerTrans = null;
            delay = 0.5f;
            m_hasplayStageEffect = false;
        }

        if (m_moveToType != MoveFlow.MoveToBlocker) {
            delay = 1f;
        }

        //check if pop RatePOP
        if ( m_mapUI.CheckRatePop(curStageNum)){
            m_moveToType = MoveFlow.None;
        }

        TimeStageManager.Instance.Finished(curStageNum);

        // Stage arrival starts the time stage and opens the stage info unless a reward or
        // challenge notice pops first. Blocker arrival opens the blocker window. Portal arrival
        // changes area only when no popups are queued.
        Timer.AddDelayFunc(delay, () =>
        {
            if (m_moveToType == MoveFlow.MoveToStage) {
                LevelRewards tempRewards = null;
                m_levelRewardsMap.TryGetValue(moveToStageNum, out tempRewards);
                TimeStageManager.Instance.StartTimeStage();
                if (!m_mapUI.CheckMapRewardPop(tempRewards ) && !m_mapUI.CheckChallengeNoticePop()) {
                    OnStageClicked(curStageNum);
                }
            }
            else if (m_moveToType == MoveFlow.MoveToBlocker) {
                OnBlockerClicked();
            } 
            else if (m_moveToType == MoveFlow.MoveToPortal) {
                if (GlobalVars.InMapNeedPopWindowQueue.Count == 0) {
                    OnPortalToNextArea();
                }
            }
            else if (m_moveToType == MoveFlow.StartMapFtue) {
                StartMapFtue();
            }

            // Clearing the endpoints, flow and locks last keeps taps, drags and the back button
            // disabled until the follow-up has run.
            moveFrom = null;
            moveTo = null;

            if (!m_helpParticle.gameObject.activeSelf)
            {
                SetStageHelp(true);
            }

            m_moveToType = MoveFlow.None;

            GlobalVars.LockBackButton = false;

            HudManager.Instance.OpenCollider();
        });
	}

    public virtual void OpenBlock()
    {
    }

    /// <summary>
    /// Without a downloaded cloud avatar the numbered local head sprite is shown; otherwise the
    /// texture replaces it.
    /// </summary>
    public void RefreshMySocialHead()
    {
        if (CloudLoginManager.Instance == null)
            return;

        //使用手机上的头像
        if (CloudLoginManager.Instance.MyHeadImg == null) {
            m_headPlayer.gameObject.SetActive(true);
            m_headPlayer.spriteName = "Head" + LocalUser.Current.LocalHead;
        } else { //使用云端头像
            SetMySocialHead(CloudLoginManager.Instance.MyHeadImg);
            m_headPlayer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each early return skips the rest of the frame: loading, a missing login state or an open
    /// popup freeze everything. The challenge list freezes camera and head, while the FTUE window
    /// and blocker UI only stop the head move and idle checks.
    /// </summary>
    public void Update()
	{
        if (GlobalVars.IsLoading)
            return;

        if (LoginState.Instance == null)
        {
            Debug.LogError("LoginState.Instance == null");
            return;
        }

		if (LoginState.Instance.GetPopUpWindow()!= null) {
			return;
		}

        // Deferred here so the FTUE only appears once no popup window is open.
        if (m_startFtue) {
			m_startFtue = false;
			PopMapFtue ();
		}

        if (UIWindowManager.Singleton.IsVisible("UIChallengeList"))
        {
            return;
        }

        // During the bird flight the TweenPosition owns the camera, so the easing below is
        // skipped.
        if (m_moveToType == MoveFlow.FlyBird) {
            GlobalVars.LockBackButton = true;
        } else {
            // Moves a fraction deltaTime × 5 of the remaining gap each frame, about 8% at 60 fps,
            // so the camera slows as it nears m_targetZ.
            cameraTarget.LocalPositionZ(Mathf.Lerp(cameraTarget.localPosition.z, m_targetZ, Time.deltaTime * 5));
            var temp = (int)Mathf.Abs(cameraTarget.localPosition.z - m_targetZ);
            // The gap is truncated to an integer, so the pending MoveToStage callback fires once
            // the camera is within 3 units, and only once.
            if (m_moveToCallback != null && temp < 3)
            {
                m_moveToCallback();
                m_moveToCallback = null;
            }
        }

        if (UIWindowManager.Singleton.IsVisible("UIFTUENew"))
        {
            return;
        }

        if (m_mapUI.UpdateBlocker())
        {
            return;    
        }

        //检测船是否在移动
		if (m_newStageMoveStartTime > 0) {
            // During a move the help particle, back button and HUD colliders are disabled;
            // OnMoveHeadEnd restores them.
            SetStageHelp(false);
			float deltaTime =  Timer.GetSysTimeSinceStartUp() - m_newStageMoveStartTime;

            GlobalVars.LockBackButton = true;

            if (HudManager.Instance != null) {
                HudManager.Instance.HideCollider();
            }

            // At 70% of the move (0.7 s) the arrival effect plays once, and only for stage and
            // FTUE moves.
            if (!m_hasplayStageEffect && deltaTime > HeadMoveTime * 0.7f)
            {
                if (m_moveToType == MoveFlow.MoveToStage ||  m_moveToType == MoveFlow.StartMapFtue)
                {
                    PlayStageDisplayEffect(m_newStageNumber);
                }
            }

            // Movement is linear in elapsed real time: 0.5 s into the 1 s move the head is halfway
            // between the offset endpoints.
            if (deltaTime > HeadMoveTime) {
				OnMoveHeadEnd ( m_newStageNumber);
			} else {
				//move from moveFrom to to 
                if (moveTo == null)
                    throw new Exception("moveTo is Null,stage=" + GlobalVars.CurStageNum);

                Vector3 to = new Vector3(moveTo.position.x + HeadXOffset, moveTo.position.y + HeadYOffset, moveTo.position.z + HeadZOffset);
                Vector3 from = new Vector3(moveFrom.position.x + HeadXOffset, moveFrom.position.y + HeadYOffset, moveFrom.position.z + HeadZOffset);
                m_headTrans.position = Vector3.Lerp(from, to, deltaTime / HeadMoveTime);
			}
            return; //再点击移动地图的时候，就不要处理headMove了。否则可能会中断道具预览。
		} else {
            // Popup checks and the subclass update run only when no head move is in progress.
            m_mapUI.CheckPopUpWindow(m_moveToType);
            OnUpdate();
        }
          
	}

    /// <summary>
    /// Loads the map FTUE when FTUE is enabled, then sets m_startFtue only if steps are pending;
    /// the next unblocked Update shows them.
    /// </summary>
    public void StartMapFtue()
    {
        if (FtueManager.Instance == null) {
            return;
        }

        if (GlobalVars.UseFTUE) {
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }

        var hasFtue = FtueManager.Instance != null && FtueManager.Instance.HasFtue();

        if (hasFtue)
        {
            m_startFtue = true;
        }
        else
        {
            m_startFtue = false;
        }
    }

    /// <summary>
    /// Shows the FTUE steps already reached. If the last of them asks for it, the current stage is
    /// opened once the FTUE closes.
    /// </summary>
    void PopMapFtue()
    {
        if (FtueManager.Instance.CurrentFtue == null)
            return;

        var arrivedFtues = FtueManager.Instance.CurrentFtue.GetArrivedFtue();
        if (arrivedFtues != null && arrivedFtues.Count > 0)
        {
            var stageFtue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            if (stageFtue == null) {
                stageFtue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            }

            FtueManager.Instance.ChangeUIParent();

            stageFtue.LoadFtueData(arrivedFtues);
            if (arrivedFtues[arrivedFtues.Count - 1].camMoveBackOpenStage)
            {
                stageFtue.ShowFTUE(() =>
                {
                    ClickStage(LocalUser.Current.StageAvailableCount);
                });
            }
            else 
            {
                stageFtue.ShowFTUE();
            }
            

           HudManager.Instance.ShowMapItems();
        }
    }

    /// <summary>
    /// Base version only marks the effect as played; overrides should still set the flag, or Update
    /// would call this every frame for the rest of the move.
    /// </summary>
    protected virtual void PlayStageDisplayEffect(int stage)
    {
        m_hasplayStageEffect = true;
    }

    /// <summary>
    /// Scrolls the camera to a stage, switching areas behind the loading screen if needed. The
    /// optional callback runs from Update when the camera arrives, and tap and drag input is
    /// ignored until then.
    /// </summary>
    public void MoveToStage(int stageNum, Action callback = null)
    {
        int targetIndex = GetIndexFromStageNum(stageNum);
        m_moveToCallback = callback;

        // In the same-area branch the camera aims 25 units past the stage; after an area switch it
        // aims at the stage itself.
        int destMapArea = GetMapAreaIndex(stageNum);
        if (destMapArea != m_curMapIndex)
        {
            UILoading.ShowLoading(delegate
                {
                    ChangeMapArea(destMapArea);
                    Vector3 stagePos = m_mapStages[targetIndex].localPosition;
                    CameraMoveTo(stagePos, true);

                    Timer.AddDelayFunc(0.5f, delegate
                        {
                            UILoading.HideLoading(null);
                        });
                }
           );
        }
        else
        {
            Vector3 stagePos = m_mapStages[targetIndex].localPosition;
            CameraMoveTo(stagePos + MAP_CAMERA_OFFSET, true);
        }
    }

    /// <summary>
    /// Advances past the current blocker, persists the new count and prepares a head move from the
    /// blocker to the next stage, or to the next-area portal if the blocker ended the area. The
    /// move starts only once SetNewStageMoveStart is called.
    /// </summary>
    public void UnlockBlocker()
    {
        LocalUser.Current.StageAvailableCount++;
        DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
        m_newStageNumber = LocalUser.Current.StageAvailableCount;

        m_mapUI.SetBlockerHidePointStart();

        // With area end 30, a blocker on stage 30 makes the new stage 31, so the head heads for
        // the portal instead of a stage in another area.
        if (m_newStageNumber - 1  != CapsConfig.MapAreaEndStageArray[m_curMapIndex]) {
            moveFrom = m_currentBlockerTrans;
            moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
            m_moveToType = MoveFlow.MoveToStage;
        } else {
            moveFrom = m_currentBlockerTrans;
            moveTo = m_portalToNextArea.transform;
            m_moveToType = MoveFlow.MoveToPortal;
        }
    }

	/// <summary>
	/// Arms a head move toward stageNum, starting immediately in Update. The source and target
	/// depend on whether the head stops at a blocker, leaves through the portal, arrives from the
	/// previous area's portal or simply walks from the previous stage.
	/// </summary>
	public void HeadMoveToStage(int stageNum)
	{
        if (stageNum == -1) {
            Debug.LogError("HeadMoveToStage: Stage num = -1");
        }

        m_helpParticle.SetActive(false);
		m_newStageNumber = stageNum;
		m_newStageMoveStartTime = Timer.GetSysTimeSinceStartUp ();

        // At a blocker the available stage equals the blocker stage, so the head walks from that
        // stage's button onto the blocker.
        if (IsHeadStopInBlocker())
        {
            int blockerIndex = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == LocalUser.Current.FinishedStageCount) + 1;
            m_currentBlockerTrans = m_curMapAreaObj.transform.FindComponent<Transform>("Blocker" + blockerIndex);
            RefreshBlocker();
            moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
            moveTo = m_currentBlockerTrans;
            m_moveToType = MoveFlow.MoveToBlocker;
		} else if (m_newStageNumber - 1  == CapsConfig.MapAreaEndStageArray[m_curMapIndex]) {
            moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber-1)];
			moveTo = m_portalToNextArea.transform;
			m_moveToType = MoveFlow.MoveToPortal;
		} else {
            if (m_curMapIndex > 0)
            {
                //move from portal to last area
                if (m_newStageNumber - CapsConfig.MapAreaEndStageArray[m_curMapIndex-1] == 1)
                {
                    moveFrom = m_portalToLastArea.transform;
                    moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
                }
                else {
                    moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber-1)];
                    moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
                }
            } 
            else
            {
                moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber - 1)];
                moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
            }

            // If FTUE steps are pending, the arrival runs StartMapFtue instead of opening the
            // stage.
            if (FtueManager.Instance != null && FtueManager.Instance.CurrentFtue != null && FtueManager.Instance.CurrentFtue.GetArrivedFtue().Count > 0)
            {
                m_moveToType = MoveFlow.StartMapFtue;
            }
            else {
                m_moveToType = MoveFlow.MoveToStage;
            }
		}

        CloudLoginManager.Instance.RefreshFriendsNomination();
	}

    public virtual void OnHeadMoveToStage()
    {
    }

	/// <summary>
	/// Buttons beyond the area's stage count are hidden; the rest are refreshed by global stage
	/// number.
	/// </summary>
	public void RefreshMapStages()
	{
		RefreshPortals ();
		for (int i = 0; i < m_mapStages.Length; ++i) {
			if (i >= m_curMapSize) {
                m_mapStages[i].gameObject.SetActive(false);
                
            } else {
                m_mapStages[i].gameObject.SetActive(true);
                RefreshStage(GetStageNumFromIndex(i));
			}
		}

        if (GameEnviroment.Instance.EnableRiddleStage && RiddleManager.Singleton != null)
        {
            RiddleManager.Singleton.RefreshStages();
        }
	}

    /// <summary>
    /// Places the player's head, or hides it when the player's next stage is in another area. A
    /// pending move starts from the previous stage with the camera snapped there. Otherwise the
    /// head sits on the blocker or the available stage, and the camera snaps to it.
    /// </summary>
    public void RefreshMyHead()
    {
        int headMapIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        if (m_curMapIndex != headMapIndex) {
            m_headTrans.gameObject.SetActive(false);
            return;
        } else {
            m_headTrans.gameObject.SetActive(true);
        }

        if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
        {
            int stageIndex = GetIndexFromStageNum(LocalUser.Current.StageAvailableCount - 1);
            CameraMoveTo(m_mapStages[stageIndex].localPosition, false);
            HeadMoveToStage(LocalUser.Current.StageAvailableCount );
            return;
        }

        if (IsHeadStopInBlocker()) {
            m_headTrans.position = m_currentBlockerTrans.position;
            m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z + HeadZOffset);
        } else {
            int stageIndex = GetIndexFromStageNum(LocalUser.Current.StageAvailableCount);
            m_headTrans.position = m_mapStages[stageIndex].position;
            m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z + HeadZOffset);
            // With every stage finished the head is lifted 5 units up and 5 forward from the last
            // stage.
            if (LocalUser.Current.FinishedStageCount == CapsConfig.TotalStageCount)
            {
                m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x, m_headTrans.localPosition.y+ 5, m_headTrans.localPosition.z + 5);
            }
        }

        CameraMoveTo(m_headTrans.localPosition, false);

	}

	/// <summary>
	/// The help particle shows only in the player's area and not while the head is parked at a
	/// blocker; it sits on the available stage, shifted by the head's X offset.
	/// </summary>
	public void SetStageHelp(bool vis)
	{
        if (vis && GetMapAreaIndex(LocalUser.Current.StageAvailableCount) == m_curMapIndex && !IsHeadStopInBlocker()) {
            m_helpParticle.SetActive(true);
            m_helpParticle.transform.position = m_mapStages[GetIndexFromStageNum(LocalUser.Current.StageAvailableCount)].position;
            m_helpParticle.transform.LocalPositionX(m_helpParticle.transform.localPosition.x + HeadXOffset);
            m_helpParticle.transform.localScale = new Vector3(1,1,1);
            PlayLevelHelpParticle(true);
        } else {
            PlayLevelHelpParticle(false);
            m_helpParticle.SetActive(false);
        }
	}

    /// <summary>
    /// Attaches an unlock effect to a stage button; its x and y scale follow the device's 3D
    /// factor, and z is fixed at 200.
    /// </summary>
    public void AddStagePartile(int stageNumber)
    {
        UnityEngine.Object obj = Resources.Load("Effects/LevelOpenedEffect");
        GameObject stageEffect = UnityEngine.Object.Instantiate(obj) as GameObject;
        stageEffect.transform.parent = m_mapStages[GetIndexFromStageNum(stageNumber)];
        stageEffect.transform.localPosition = Vector3.zero;
        stageEffect.transform.localScale = new Vector3(580f * BaseApplication.BaseSingleton.Factor3D, 580f * BaseApplication.BaseSingleton.Factor3D, 200f);
        stageEffect.GetComponent<ParticleSystem>().Play(true);
    }

    public void OnRiddleClicked(int riddleNumber)
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Button");
        }

        if (GameEnviroment.Instance.EnableRiddleStage)
        {
            RiddleManager.Singleton.OnRiddleStageClick(riddleNumber);
        }
    }

    /// <summary>
    /// Time stages have no description, so their boards show nothing. Keys above 1000 are blocker
    /// rewards and use the blocker wording; others include the stage number.
    /// </summary>
    public void OnClickReward(int stageNum) {
        //如果是时限奖励，不显示
        if (TimeStageManager.Instance.IsTimeStage(stageNum)) {
            return;
        }

        LevelRewards temp;
        if (m_levelRewardsMap.TryGetValue(stageNum, out temp)) {
            if (stageNum > 1000) {
                InGameNoticeManager.Instance.AddNotice( Localization.Get("RewardDescribeBlocker") + Localization.Get(temp.describe),1.5f);
            } else {
                InGameNoticeManager.Instance.AddNotice( string.Format(Localization.Get("RewardDescribeStage"), stageNum) + " " + Localization.Get(temp.describe),1.5f);
            }
        }
    }

	/// <summary>
	/// A stage number of 0 means the player's available stage. Without hearts the clicked stage is
	/// remembered for the no-hearts popup and the camera doesn't move.
	/// </summary>
	public void OnStageClicked(int stageNum = 0)
	{
		AudioController.Play ("Button");

        if (stageNum == 0) {
            GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
        } else {
            GlobalVars.CurStageNum = stageNum;
        }

		if (!HeartManager.CanUseHeart()) {
			UINoMoreHearts.ClickedStageNumber = GlobalVars.CurStageNum;
			LoginState.Instance.PopNoMoreHeart();
            return;
        } 
        
        LoginState.Instance.PopUpStageInfo ();
        MoveToStage(GlobalVars.CurStageNum);
    }

	/// <summary>
	/// Switches to the stage's area first (a no-op if already shown), then opens the stage info and
	/// eases the camera to it. Without hearts it stops after the area switch.
	/// </summary>
	public void ClickStage( int stageNumber )
	{
		if (GlobalVars.UseSFX) {
			AudioController.Play ("Button");
		}

        ChangeMapArea(GetMapAreaIndex(stageNumber));

		if (!HeartManager.CanUseHeart()) {		
            LoginState.Instance.PopNoMoreHeart();
			return;
		}

		GlobalVars.CurStageNum = stageNumber;

        LoginState.Instance.PopUpStageInfo ();

        int stageIndex = GetIndexFromStageNum(stageNumber);
		CameraMoveTo(m_mapStages[stageIndex].localPosition, true);
	}

    /// <summary>
    /// Acts on the blocker the head is parked at. The stars summed over the first
    /// StageAvailableCount stages are compared with the blocker's unlock cost: needing 60 with 55
    /// shows UIBlocker, with 60 or more UIBlockComplete.
    /// </summary>
    public void OnBlockerClicked()
    {
        if (m_currentBlockerTrans == null) {
            return;
        }

        // Substring(7) strips Blocker, leaving the 1-based position in this area's MapBlockers
        // list; that entry's stage identifies the blocker globally.
        int blockerChildNum = Convert.ToInt32(m_currentBlockerTrans.name.Substring(7));
        BlockerData tempBlockData = CapsConfig.MapBlockers[m_curMapIndex][blockerChildNum-1];
        GlobalVars.CurBlockerIndex = CapsConfig.Blockers.FindIndex(p => p.Stage == tempBlockData.Stage);
        GlobalVars.CurStageNum = CapsConfig.Blockers[GlobalVars.CurBlockerIndex].Stage;

        AudioController.Play ("Button");
        CameraMoveTo(m_currentBlockerTrans.localPosition, true);

        if (LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum() < CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar)
		{
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIBlocker>());
        }
		else
		{
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIBlockComplete>());
        }
    }

    /// <summary>
    /// Shows the downloaded avatar on the head marker and hides its loading indicator.
    /// </summary>
    public void SetMySocialHead(Texture2D texture)
    {
        m_headTrans.FindComponent<Component>("MySocialHead").gameObject.SetActive(true);
        m_headTrans.FindComponent<Component>("Headloading").gameObject.SetActive(false);
        var m_socialHead =  m_headTrans.FindComponent<Component>("SocialHead3d").gameObject;
        m_socialHead.SetActive(true);
        m_socialHead.GetComponent<UnityEngine.Renderer>().material.mainTexture = texture;
    }

    /// <summary>
    /// Target z and finger y captured at swipe start; OnDrag measures the whole swipe from them.
    /// </summary>
    float startZ = 0;
    float fingerStartY = 0;

    /// <summary>
    /// Non-null while a MoveToStage scroll is in progress; Update invokes and clears it on arrival,
    /// and tap and drag input is ignored meanwhile.
    /// </summary>
    Action m_moveToCallback = null;

    public void OnDragStart(Gesture gesture)
    {
        if (m_moveToCallback != null) {
            return;
        }
        startZ = m_targetZ;
        fingerStartY = gesture.position.y;
    }

	/// <summary>
	/// Converts finger travel to design-height units, scales it by 0.4 and subtracts it from the
	/// start z, clamped to the area range. If Height were 1280 on a 1920-pixel screen, a 300-pixel
	/// upward swipe gives 200, then 80, lowering z by 80.
	/// </summary>
	public void OnDrag(Gesture gesture)
	{
        if (m_moveToCallback != null)
        {
            return;
        }

        if (CameraEffectManager.Singleton.Blured || m_moveToType != MoveFlow.None) return;

        float deltaY = gesture.position.y - fingerStartY;
        //换算成无缩放值
        deltaY = deltaY * BaseApplication.BaseSingleton.Height / Screen.height;

        deltaY *= 0.4f;

        float zpos = startZ - deltaY;

        if (zpos > m_endPos) {
            zpos = m_endPos;
        }

        if (zpos < m_startPos) {
            zpos = m_startPos;
        }

        m_targetZ = zpos;
	}

    /// <summary>
    /// Only the z component matters, clamped to the area range. With bLerp false the camera jumps;
    /// otherwise Update eases toward the target.
    /// </summary>
    public void CameraMoveTo(Vector3 pos, bool bLerp)
    {
        float temp = pos.z;
        if (temp > m_endPos) {
            temp = m_endPos;
        }

        if (temp < m_startPos) {
            temp = m_startPos;
        }
        m_targetZ = temp;
        if (!bLerp) {
            cameraTarget.LocalPositionZ(m_targetZ);
        }
    }

    /// <summary>
    /// True only when the player's area is shown, the finished count equals a blocker stage and no
    /// further stage is unlocked yet, unless that stage is the last one. A blocker on 40 with
    /// finished and available both 40 gives true; after UnlockBlocker makes available 41 it gives
    /// false.
    /// </summary>
    public bool IsHeadStopInBlocker() 
    {
        int headMapIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        // not current map
        if (headMapIndex != m_curMapIndex) return false;

        bool b = false;
        for (int i = 0;i < CapsConfig.Blockers.Count;i++) {
            if (LocalUser.Current.FinishedStageCount == CapsConfig.Blockers[i].Stage) {
                b = true;
                break;
            }
        }

        if (!b) return false;

        return LocalUser.Current.FinishedStageCount == LocalUser.Current.StageAvailableCount
                        && LocalUser.Current.FinishedStageCount != CapsConfig.TotalStageCount;
    }


    public static bool IsBlockerLevel(int buttonStageNum)
    {
        return CapsConfig.Blockers.FindIndex(p => p.Stage == buttonStageNum) > -1;
    }

    /// <summary>
    /// Shows up to nine friend heads above a stage for friends whose available stage is this stage.
    /// It needs a successful login and at least one friend, and never shows a group on the player's
    /// own current stage.
    /// </summary>
    public void RefreshFriendHeads(int stage)
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }

        if (CloudLoginManager.Instance.CurrentUser.Friends.Count == 0)
        {
            return;
        }
        // current stage
        if (stage == LocalUser.Current.StageAvailableCount)
        {
            if (m_SocialHeadsMap.ContainsKey(stage))
            {
                m_SocialHeadsMap[stage].gameObject.SetActive(false);
            }
            return;
        }

        List<CloudFriendData> friends = CloudLoginManager.Instance.CurrentUser.Friends.Where(p => p.AvailabeStage == stage ).ToList();

        if (friends.Count == 0)
        {
            if (m_SocialHeadsMap.ContainsKey(stage))
            {
                m_SocialHeadsMap[stage].gameObject.SetActive(false);
            }
            return;
        }

        Transform temp = null;  
        Vector3 socialPos = Vector3.zero; 

        socialPos = m_mapStages[GetIndexFromStageNum(stage)].position;

        // Groups are reused per stage, so refreshing a stage updates its existing group rather
        // than cloning another.
        if (m_SocialHeadsMap.ContainsKey(stage))
        {
            temp = m_SocialHeadsMap[stage];
        } else {
           
            temp = UIToolkits.Instantiate(m_socialHeadItem.gameObject).transform;
            temp.gameObject.SetActive(true);
            temp.parent = m_curMapAreaObj.transform;
            m_SocialHeadsMap.Add(stage,temp);
        }
        temp.gameObject.SetActive(true);
        temp.position = socialPos;
        // Placed like the player's head but 2.5 units higher and further along z.
        temp.localPosition = new Vector3(temp.localPosition.x + HeadXOffset, temp.localPosition.y + HeadYOffset + 2.5f, temp.localPosition.z + HeadZOffset + 2.5f);

        int itemCount = friends.Count <= 9 ? friends.Count : 9;
        for (int i = 0; i < 9; i++)
        {
            Transform headItem = temp.FindComponent<Transform>("SocialHead" + i);
            if (i < itemCount)
            {
                TransformDataManager.Instance.SetTransData(headItem,friends[i]);
                headItem.LocalPositionX(headItem.localPosition.x + i*0.3f);
                headItem.gameObject.SetActive(true);
                Transform headIcon = headItem.FindComponent<Transform>("SocialHead3d");
                Transform headLoading = headItem.FindComponent<Transform>("HeadLoading");
                MeshAtlas tempHead = headItem.FindComponent<MeshAtlas>("CloudHead");
                var friend = friends[i];
                //本地头像
                Renderer material = headIcon.GetComponent<UnityEngine.Renderer>();
                int mapIndex = this.CurrentMapIndex;
                // Only HeadUrl values containing http are downloaded; others are used as a local
                // head number.
                if (!string.IsNullOrEmpty(friend.HeadUrl) && friend.HeadUrl.Contains("http") )//預設 HeadUrl 是寫死整數 ,必須防止 error in web: not support string cast to ToInt32
                {
                    headIcon.gameObject.SetActive(true);
                    headLoading.gameObject.SetActive(true);
                    //网络头像
                    CloudLoginManager.Instance.DownLoadHead(friend.HeadUrl, img =>
                    {
                        // The area index is captured before the download, so a texture that
                        // arrives after an area switch isn't applied to destroyed objects.
                        if (mapIndex == this.CurrentMapIndex)
                        {
                            headLoading.gameObject.SetActive(false);
                            material.material.mainTexture = img;
                        }
                    });
                }
                else
                {
                    tempHead.gameObject.SetActive(true);
                    headLoading.gameObject.SetActive(false);

                    // A local head number selects the HeadN sprite; an empty value falls back to
                    // Head1.
                    if (!string.IsNullOrEmpty(friend.HeadUrl))
                         tempHead.spriteName = "Head" + friend.HeadUrl;
                    else 
                        tempHead.spriteName = "Head1";
                    material.material.mainTexture = null;
                }
          
            }
            else
            {
                headItem.gameObject.SetActive(false);
            }

        }

    }

    public virtual void ShowStageEffect(int num)
    {
    }

    /// <summary>
    /// Base version only clears the riddle's children and returns no number object.
    /// </summary>
    public virtual TimeNumber3D RefreshRiddleStage(Transform parent, int level)
    {
        NGUITools.DestroyChildren(parent);
        return null;
    }

    public virtual void RefreshRiddleFTUE(Transform riddle, int stage)
    {
    }

    protected virtual void PlayLevelHelpParticle(bool b)
    {
        if (b) {
            m_helpParticle.GetComponent<ParticleSystem>().Play(true);
        } else {
            m_helpParticle.GetComponent<ParticleSystem>().Stop();
        }
        
    }

    /// <summary>
    /// Starts Update's head animation for a move already prepared, as UnlockBlocker does.
    /// </summary>
    public void SetNewStageMoveStart()
    {
        m_newStageMoveStartTime = Timer.GetSysTimeSinceStartUp();
    }

}
