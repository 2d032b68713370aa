/*
 * Shows the challenge progress map in one of three layouts: stage entry, game end, or game end
 * with a gift. Each layout turns on one of three map panels and moves the shared map transform
 * into it. OnCreate builds five stage markers, each with a reward slot, from a single template.
 * OnShow and Refresh then set flags, rewards and the head marker from ChallengeManager and config.
 * DisplayFlagAndRoad runs a chain of tweens: the flag drops, the reward flies if one was earned,
 * the road fades in, and the head moves to the current stage. Every tween started is recorded in
 * m_anims so OnHide can stop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;


public class UIChallengeMap : UIWindow 
{
    private SocialHeadTexture m_MapHead;
    private bool m_hasGetRankDataFromServer;

    private UIPanel m_mapPanel;
    private UIPanel m_mapPanelBig;
    private UIPanel m_mapPanelFull;
    private UIPanel m_uiPanel;
    private Transform m_body;
    private Transform m_bottomBg;
    private Transform m_map;
    private Vector3 m_originMapPosition;
    private Vector3 m_originBodyPosition;

    private UILabel m_rankHint;
    private UILabel m_rank;

    /// <summary>
    /// Map Y positions, indexed by challenge progress minus one and clamped to 0..4 in
    /// ShowGameEndGift. For example, progress 3 gives index 2, so y is -80.
    /// </summary>
    private readonly int[] RANK_MAP_POS = new int[5] {-5,-5,-80,-220,-220};

	private TweenPosition m_bodyMove;

	private Transform[] m_rewardTrans = new Transform[5];
    private UISprite[] m_stages = new UISprite[5];
    private UIChallengeStage m_uiChallengeStage;
    /// <summary>
    /// Tweens started by this window. OnHide disables every entry and then clears the list, so no
    /// animation keeps running after the window is hidden.
    /// </summary>
    private List<UITweener> m_anims = new List<UITweener>();

    public override void OnCreate()
    {
        base.OnCreate();

        m_MapHead = GetChildComponent<SocialHeadTexture>("MapHead");
		var body = GetChildComponent<Transform> ("Body");
		// Stretches the body vertically by the ratio of screen height to 1136. A height of 568
		// gives a scale of 0.5, and a height of 1136 leaves the scale at 1.
		var ratey = BaseApplication.BaseSingleton.Height / 1136f;
		body.localScale = new Vector3(1,ratey,1);

		// Only Stage1 exists in the layout. The loop below clones it into Stage2..Stage5 at the
		// positions of StageTag2..StageTag5, which fills all five stage and reward slots that the
		// other methods index.
		m_stages [0] = GetChildComponent<UISprite>("Stage1");
		m_rewardTrans [0] = m_stages [0].transform.FindChild<Transform>("Reward");
		for (int i = 1; i < 5; i++) {
			var tag = GetChildComponent<Transform>("StageTag"+(i + 1));
			GameObject go = GameObject.Instantiate(m_stages[0].gameObject) as GameObject;
			// Setting the parent keeps the world transform, so local scale is reset to one
			// afterwards to match the template.
			go.transform.parent = m_stages[0].transform.parent;
			go.transform.localPosition = tag.localPosition;
			go.transform.localScale = Vector3.one;
			go.name = "Stage" + (i + 1);
			m_stages[i] = go.GetComponent<UISprite>();
			m_rewardTrans[i] = m_stages[i].transform.FindChild<Transform>("Reward");
		}

        m_mapPanel = GetChildComponent<UIPanel>("MapPanel");
        m_mapPanelBig = GetChildComponent<UIPanel>("MapPanelBig");
        m_mapPanelFull = GetChildComponent<UIPanel>("MapPanelFull");
        m_uiPanel = GetChildComponent<UIPanel>("UIPanel");
        m_body = GetChildComponent<Transform>("Body");
        m_bottomBg = GetChildComponent<Transform>("BottomBg");
        m_map = GetChildComponent<Transform>("map");

        m_rankHint = GetChildComponent<UILabel>("RankHint");
        m_rank = GetChildComponent<UILabel>("RankTxt");

		m_bodyMove = body.GetComponent<TweenPosition> ();
		// The original map and body positions are saved here so that ResetMapPanel and the
		// game-end layouts can restore them after another layout has moved them.
		m_originMapPosition = m_map.transform.localPosition;
        m_originBodyPosition = body.localPosition;

        // Fetched once. DisplayGoldFly uses this window as the target of the reward flight and to
        // refresh the displayed gold.
        m_uiChallengeStage = UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>();

    }

    /// <summary>
    /// Stage-entry layout: uses the full-size panel, hides the UI panel, and places the body at a
    /// fixed y of 30 without playing the body tween.
    /// </summary>
    public void ShowChallengeStage()
    {
        ResetMapPanel(m_mapPanelFull);
        m_uiPanel.gameObject.SetActive(false);
        m_body.localPosition = new Vector3(0, 30, 0);
        ShowWindow();
    }

    /// <summary>
    /// Game-end layout: uses the big panel and starts the body tween after 0.25 seconds.
    /// </summary>
    public void ShowGameEnd()
    {
        ResetMapPanel(m_mapPanelBig);
        m_uiPanel.gameObject.SetActive(true);
        m_body.localPosition = m_originBodyPosition;
        m_bottomBg.localPosition = new Vector3(0, -350, 0);
        m_mapPanel.transform.localPosition = Vector3.zero;

        MoveMap(0.25f);
        ShowWindow();
    }

    /// <summary>
    /// Game-end-with-gift layout: uses the normal panel, starts the body tween after 0.7 seconds,
    /// and places the map at a height chosen by progress.
    /// </summary>
    public void ShowGameEndGift()
    {
        ResetMapPanel(m_mapPanel);
        m_uiPanel.gameObject.SetActive(true);
        m_body.localPosition = m_originBodyPosition;
        m_bottomBg.localPosition = new Vector3(0, -250, 0);
        m_mapPanel.transform.localPosition = new Vector3(0, 100, 0);
        MoveMap(0.7f);
        ShowWindow();
        // Clamps progress into the table range. Progress 0 becomes index 0, and progress 7 gives
        // 6, which is clamped to 4.
        int curMapPos = ChallengeManager.CurrChallengeProgress - 1;
        if (curMapPos < 0)
            curMapPos = 0;
        if (curMapPos >= RANK_MAP_POS.Length)
            curMapPos = RANK_MAP_POS.Length - 1;
        m_map.LocalPositionY(RANK_MAP_POS[curMapPos]);
    }

    /// <summary>
    /// Restarts the body tween from its beginning, playing forward after the given delay, and
    /// records it so OnHide can stop it.
    /// </summary>
    private void MoveMap(float delay)
    {
        m_bodyMove.delay = delay;
        m_bodyMove.direction = AnimationOrTween.Direction.Forward;
        m_bodyMove.ResetToBeginning();
        m_bodyMove.PlayForward();
        m_anims.Add(m_bodyMove);
    }

    /// <summary>
    /// Turns all three panels off and then turns the chosen one on. Moving the map under it keeps
    /// its world position, so the saved local position has to be restored afterwards.
    /// </summary>
    private void ResetMapPanel(UIPanel panel)
    {
        m_mapPanel.gameObject.SetActive(false);
        m_mapPanelBig.gameObject.SetActive(false);
        m_mapPanelFull.gameObject.SetActive(false);
        panel.gameObject.SetActive(true);
        m_map.parent = panel.transform;
        m_map.localPosition = m_originMapPosition;
    }

    /// <summary>
    /// Stage i is shown as passed when i is less than progress minus one. With progress 3, stages 0
    /// and 1 are passed and stages 2 to 4 are not. Reward labels and icons come from the first item
    /// of each stage's configured reward, which requires at least five reward entries.
    /// </summary>
    public override void OnShow()
    {
        for (int i = 0; i < m_stages.Length; i++)
        {
            var flagPass = m_stages[i].transform.FindChild("FlagPass");
            var flagNotPass = m_stages[i].transform.FindChild("FlagNotPass");

            if (i < ChallengeManager.CurrChallengeProgress - 1)
            {
                flagPass.gameObject.SetActive(true);
                flagNotPass.gameObject.SetActive(false);
            }
            else
            {
                flagPass.gameObject.SetActive(false);
                flagNotPass.gameObject.SetActive(true);
            }


        }
        for (int i = 0; i < m_rewardTrans.Length; i++)
        {
            m_rewardTrans[i].FindChild<NumberDrawer>("RewardNum").SetNumberRapid(CapsConfig.ChallengeStageRewards[i].Items[0].Value);
            var icon = m_rewardTrans[i].FindComponent<UISprite>("RewardIcon");
            var rewardValue = CapsConfig.ChallengeStageRewards[i].Items[0];
            // Gold rewards use the Coin sprite, and every other reward type uses BigPetPoint.
            if (rewardValue.Type == GameRewardType.Gold)
                icon.spriteName = "Coin";
            else
                icon.spriteName = "BigPetPoint";
        }
        base.OnShow();
    }

    public override void OnHide()
    {
        base.OnHide();
        for (int i = 0; i < m_anims.Count; i++)
        {
            m_anims[i].enabled = false;
        }
        m_anims.Clear();
    }

    /// <summary>
    /// A stored rank of 0 falls back to the challenge user count, and then to 1. The displayed rank
    /// adds the length of the rank list to that base. It changes only when the list is not empty,
    /// so the "up" text shows the list count. For example, base 20 with 3 entries gives 23 and
    /// shows 3.
    /// </summary>
    public void RefreshRank()
    {
        int myRank = RankManager.Singleton.MyRank;
        if (myRank == 0)
        {
            myRank = RankManager.Singleton.CurrChallengeUserCount;
            if (myRank == 0)
            {
                myRank = 1;
            }
        }
        var data = CloudStore.Instance.CurrLevelChallengeRankList;
        //玩家自己上次的排名 + 玩家与全服务器最后10名哪些排名新的玩家数
        //不可以直接用玩家曾经最高排名+ 全服务器最后10名哪些排名新的玩家数 
        int rank = myRank + data.Count;
        // A total under 10 shows the absolute rank, whether or not it changed.
        if (rank < 10)
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRank");
            m_rank.text = string.Format(Localization.Get("ChallengeRank1"), rank);
        }
        else if (rank != myRank)
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRankUp");
            m_rank.text = string.Format(Localization.Get("ChallengeRank2"), rank - myRank);
        }
        else
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRankNoChange");
            m_rank.text = string.Empty;
        }
    }

    /// <summary>
    /// A reward slot is visible only while its entry in CanGetChallengeRewardLevelToday is 0. At
    /// progress 0, the tweened parts of the four roads between stages are hidden so that
    /// DisplayFlagAndRoad can reveal them.
    /// </summary>
    public void Refresh(bool playRoadAnim = true)
    {
		for (int i = 0; i < 5; i++) {
            if (ChallengeManager.CanGetChallengeRewardLevelToday[i] == 0)
            {
                m_rewardTrans[i].gameObject.SetActive(true);
            }
            else
            {
                m_rewardTrans[i].gameObject.SetActive(false);
            }

            if (ChallengeManager.CurrChallengeProgress == 0 && i < 4)
            {
                var road = GetChildComponent<Transform>("Road" + (i + 1));
                List<TweenAlpha> comps = new List<TweenAlpha>();
                UIToolkits.FindComponents(road, comps);
                for (int k = 0; k < comps.Count; k++)
                {
                    comps[k].gameObject.SetActive(false);
                }
            }
        }

        // The head is placed on the current stage only when progress is a valid stage index from 0
        // to 4. Its tween's start point is set to that spot, and the tween is left disabled until
        // a road animation enables it.
        if (ChallengeManager.CurrChallengeProgress >= 0
            && ChallengeManager.CurrChallengeProgress < m_stages.Count())
        {
            m_MapHead.transform.localPosition = m_stages[ChallengeManager.CurrChallengeProgress].transform.localPosition;
            var comp = m_MapHead.GetComponent<TweenPosition>();
            comp.from = m_MapHead.transform.localPosition;
            comp.enabled = false;
        }

        m_MapHead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());
    }

    /// <summary>
    /// The number of flying icons is the amount gained since oldNum divided by 5. A gain of 53
    /// gives 10 icons, and a gain under 5 gives none. oldNum must be read before the reward is
    /// applied.
    /// </summary>
    private void DisplayGoldFly(int levelIndex, int oldNum)
    {
        var rewardTrans = m_rewardTrans[levelIndex];
        rewardTrans.gameObject.SetActive(false);
        var rewardIcon = rewardTrans.FindComponent<UISprite>("RewardIcon");
        Vector2 iconScreenPos = UIToolkits.GetUIObjectScreenPos(rewardIcon.transform, CurCamera);
        Transform toTrans;
        int addNum;
        string atlasName;
        var rewardValue = CapsConfig.ChallengeStageRewards[levelIndex].Items[0];
        if (rewardValue.Type == GameRewardType.Gold)
        {
            int newNum = LocalUser.Current.Coins;
            int diffNum = newNum - oldNum;
            addNum = diffNum / 5;
            toTrans = m_uiChallengeStage.GetGoldTrans();
            atlasName = "Coin";
        }
        else  
        {
            int newNum = LocalUser.Current.PetPoint;
            int diffNum = newNum - oldNum;
            addNum = diffNum / 5;            
            toTrans = m_uiChallengeStage.GetPetPointTrans();
            atlasName = "BigPetPoint";
        }
        Vector2 toTransScreenPos = UIToolkits.GetUIObjectScreenPos(toTrans, CurCamera);
        int halfScreenWidth = BaseApplication.BaseSingleton.Width / 2;
        float deltaSpeed = 0;
        float startSpeed = 0;
        // Icons from the right half of the screen start moving left, and icons from the left half
        // start moving right. Each later icon starts 20 faster, so the speeds run 100, 120, 140
        // and so on.
        if (iconScreenPos.x > halfScreenWidth)
        {
            startSpeed = -100;
            deltaSpeed = -20;
        }
        else
        {
            startSpeed = 100;
            deltaSpeed = 20;
        }

        for (int j = 0; j < addNum; j++)
        {
            FlyAttractor flyAttractor = new FlyAttractor();
            flyAttractor.attractor = toTransScreenPos;
            flyAttractor.attractorAcc = 400;
            flyAttractor.gravity = 150;
            flyAttractor.startTime = Time.realtimeSinceStartup;
            // Icons take off in a stagger: each waits a random 0.1 to 0.2 seconds plus 0.05
            // seconds per index.
            flyAttractor.startAttractWaitTime = UnityEngine.Random.Range(0.1f, 0.2f) + 0.05f * j;
            // Copies j into index so that each callback compares against its own icon number
            // instead of the final loop value.
            int index = j;
            flyAttractor.startSpeed = new Vector2(startSpeed + deltaSpeed * j, -100);

            FlyEffectManager.Singleton.AddFlyEffectWithAttractorOnUI(flyAttractor, atlasName,
                iconScreenPos, () =>
                    {
                        // Every arriving icon replays the target's animation. Only the last one
                        // triggers RefreshGold, so the displayed total updates once.
                        var toTransAnim = toTrans.GetComponent<Animation>();
                        toTransAnim.Rewind();
                        toTransAnim.Play();
                        if (index == addNum - 1)
                        {
                            m_uiChallengeStage.RefreshGold();
                        }
                    }, true);
        }
    }

    /// <summary>
    /// When the flag tween of the finished stage ends, the reward flight runs if a reward was
    /// earned, and the road to the next stage fades in (there is no road after stage index 4). When
    /// the last road tween ends, the head tweens to the current stage.
    /// </summary>
    public void DisplayFlagAndRoad(int levelIndex, bool getReward, int oldNum)
    {
        var flagNotPass = m_stages[levelIndex].transform.FindChild("FlagNotPass");
        var comp = flagNotPass.GetComponent<TweenPosition>();
        comp.enabled = true;
        comp.ResetToBeginning();
        comp.PlayForward();
        m_anims.Add(comp);
        EventDelegate.Set(comp.onFinished, delegate()
            {
                if (getReward)
                    DisplayGoldFly(levelIndex, oldNum);
                if (levelIndex < 4)
                {
                    var road = GetChildComponent<Transform>("Road" + (levelIndex + 1));
                    road.gameObject.SetActive(true);

                    List<TweenAlpha> comps = new List<TweenAlpha>();
                    UIToolkits.FindComponents(road, comps);
                    for (int i = 0; i < comps.Count; i++)
                    {
                        comps[i].gameObject.SetActive(true);
						comps[i].ResetToBeginning();
                        comps[i].PlayForward();
                        m_anims.Add(comps[i]);
                        if (i == comps.Count - 1)
                        {
                            EventDelegate.Set(comps[i].onFinished,
                            delegate ()
                            {
                                // Guards the stage index, since progress 5 or more has no stage to
                                // move the head to.
                                if (ChallengeManager.CurrChallengeProgress < 5)
                                {
                                    
                                    var tween = m_MapHead.GetComponent<TweenPosition>();
                                    tween.to = m_stages[ChallengeManager.CurrChallengeProgress].transform.localPosition;
                                    tween.ResetToBeginning();
                                    tween.enabled = true;
                                    m_anims.Add(tween);
                                    
                                }
                            });
                        }
                    }
                }
            });
    }
}
