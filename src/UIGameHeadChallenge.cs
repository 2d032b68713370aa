/*
 * Drives the top-of-screen head panel for challenge stages, serving boss, fish, fruit (gift) and
 * normal collect-goal layouts from one window. Reset picks the layout by stage type, rebuilds the
 * goal widgets by cloning a template, sets up the three pet slots and arms a short delay before
 * pet bars may fill. Each frame, unless a blocking window is visible or the game is loading,
 * OnUpdate mirrors boss HP, fills pet charge bars, launches fly-to-button effects and takes at
 * most one finished goal off a queue. Finished goals enter that queue through
 * CollectFlyToDestination, and MoveNextCollect swaps in the next waiting goal, with
 * m_bMovingTarget keeping swaps to one at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements the normal, boss, fish and fruit head interfaces so game logic can drive any
/// challenge stage type through this one window.
/// </summary>
public class UIGameHeadChallenge : GameHead.UIGameHeadBossBase, IGameHeadNormal, IGameHeadBoss, IGameHeadFish, IGameHeadFruit
{
    private Transform m_trans;
    private Transform m_bossBoard;
    private TweenScale m_petitem;
    private UILabel m_bossHp;
    private UISprite m_bossHpProgress;
    private UISprite m_bossSkillLight;
    private TweenRotation m_bossSkillRotate;
    private UILabel m_fishCount;
    private UILabel m_giftCount;
    private Transform m_collectTrans;
    private Transform m_waitCollectTag;
    private Transform m_moveToWaitCollectTag;
    private TweenScale m_finishedAnim;
    /// <summary>
    /// Boss HP last shown; OnUpdate redraws the bar only when the live value differs from this.
    /// </summary>
    private int m_bossCurHp;
    /// <summary>
    /// The rotation tween's duration as authored, captured in OnCreate so the megrim state can
    /// double it and the idle and reset paths can restore it.
    /// </summary>
    private float m_bossSkillRotateDuration;
    /// <summary>
    /// Absolute game time after which OnUpdate starts filling pet bars; zero means no delay has
    /// been armed yet.
    /// </summary>
    private float m_waitTime;
    /// <summary>
    /// True while a goal swap is animating; while set, the finished-goal queue is not drained.
    /// </summary>
    private bool m_bMovingTarget;
    /// <summary>
    /// One slot per entry of PetManager.Singleton.PetsUsedInChallenge; slot 0 is the scene's Pet1
    /// and slots 1 and 2 are clones made in OnCreate.
    /// </summary>
    private Transform[] m_pets = new Transform[3];
    /// <summary>
    /// Cloned goal widgets, indexed like PlayingStageData.CollectTargets; filled by InitTargets and
    /// emptied by ReleaseTargets.
    /// </summary>
    private List<Transform> m_collectTargets = new List<Transform>();
    private UISprite[] m_petprogress = new UISprite[3];
    private UISprite[] m_petimg = new UISprite[3];
    /// <summary>
    /// FIFO of goal indices whose finish effect has played and that now wait for MoveNextCollect.
    /// </summary>
    private List<int> m_finishedTargetList = new List<int>();

    public UIGameHeadChallenge()
    {
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return UIWindow.WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        // Pet1 is the template, and also the slot-0 widget itself.
        this.m_pets[0] = base.GetChildComponent<Transform>("Pet1");
        for (int i = 0; i < 3; i++)
        {
            if (i != 0)
            {
                // Slots 1 and 2 take their positions from the PetTag2 and PetTag3 markers, but
                // their parent and scale from the template.
                Transform t = base.GetChildComponent<Transform>("PetTag" + (i + 1));
                GameObject pet = UnityEngine.Object.Instantiate(m_pets[0].gameObject) as GameObject;
                pet.transform.parent = m_pets[0].parent;
                pet.transform.localPosition = t.localPosition;
                pet.transform.localScale = m_pets[0].localScale;
                this.m_pets[i] = pet.transform;
            }

            // Looked up per slot after cloning, so each entry refers to that clone's own children
            // rather than the template's.
            this.m_petprogress[i] = this.m_pets[i].FindChild<UISprite>("Progress");
            this.m_petimg[i] = this.m_pets[i].FindChild<UISprite>("Icon");
        }

        m_trans = base.GetChildComponent<Transform>("BG");
        m_petitem = base.GetChildComponent<TweenScale>("PetItem");
        m_bossHp = base.GetChildComponent<UILabel>("BossHpTxt");
        m_bossHpProgress = base.GetChildComponent<UISprite>("BossHpProgress");
        m_bossBoard = base.GetChildComponent<Transform>("BossBoard");
        m_bossskillImg = base.GetChildComponent<TweenAlpha>("BossSkillImg");
        m_bossSkillLight = base.GetChildComponent<UISprite>("BossSkillBg");
        m_bossSkillRotate = base.GetChildComponent<TweenRotation>("BossSkillBg");
        // This second lookup overwrites the one two lines up, so m_bossSkillLight refers to
        // BossHpProgressLight.
        m_bossSkillLight = base.GetChildComponent<UISprite>("BossHpProgressLight");

        m_waitCollectTag = base.GetChildComponent<Transform>("WaitCollectTag");
        m_collectTrans = base.GetChildComponent<Transform>("Collect");
        m_moveToWaitCollectTag = base.GetChildComponent<Transform>("MoveToWaitCollectTag");

        // Read before any state changes the duration, so this holds the authored value.
        m_bossSkillRotateDuration = m_bossSkillRotate.duration;
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Boss HP, pet bars and the goal queue stay frozen while the retry, stage-info or
        // stage-target window is up, or while loading.
        if (UIWindowManager.Singleton.IsVisible<UIRetry>())
            return;
        if (UIWindowManager.Singleton.IsVisible<UIStageInfo>())
            return;
        if (UIWindowManager.Singleton.IsVisible<UIStageTarget>())
            return;
        if (GlobalVars.IsLoading)
            return;

        // The configured boss decides whether this runs, but the live HP comes from
        // PlayingStageData.
        if (GlobalVars.CurStageData.Boss != null)
        {
            StageBoss sb = GameLogic.Singleton.PlayingStageData.Boss;
            if (m_bossCurHp != sb.BossHp)
            {
                m_bossCurHp = sb.BossHp;

                // Fraction of the configured maximum, e.g. 30 of 120 gives 0.25, shown as 25%.
                float hp = (float)m_bossCurHp / (float)GlobalVars.CurStageData.Boss.BossHp;
                if (m_bossHp != null)
                {
                    // Mathf.Lerp clamps its third argument to 0..1, so the fill stays in range
                    // even if HP goes above the maximum or below zero.
                    m_bossHpProgress.fillAmount = Mathf.Lerp(0, 1, hp);
                    int percent = (hp * 100.0f).ToInt();
                    // If the conversion gives 0 while the boss still has HP, 1% is shown instead,
                    // so 0% appears only once the boss is at zero.
                    if (percent == 0 && sb.BossHp > 0)
                    {
                        percent = 1;
                    }
                    m_bossHp.text = percent + "%";
                }
            }

            UpdateTimeBomb();
        }


        // Runs only after SetChallengePetWaitTime has set m_waitTime and that moment has passed.
        if (m_waitTime > 0 && Timer.GetGameTimeSinceStartUp() - m_waitTime > 0)
        {
            for (int i = 0; i < 3; i++)
            {
                PetEnum used = PetManager.Singleton.PetsUsedInChallenge[i];
                // Empty slots hide their bar and are never filled.
                if (used == PetEnum.None)
                {
                    this.m_petprogress[i].gameObject.SetActive(false);
                    continue;
                }

                PetObj petobj = PetManager.Singleton.GetPetObj(used);
                // The default of 1 covers pets with no power requirement and bomb-colour pets, so
                // their bars show full.
                float percent = 1;

                int needPower = PetManager.Singleton.GetNeedPower(petobj);
                if (needPower > 0 && petobj.petData.collectColor != TBlockColor.Bomb)
                {
                    // E.g. collectPower 6 and needPower 8 give a target of 0.75.
                    percent = (float)petobj.collectPower / (float)needPower;
                }

                if (m_petprogress[i].fillAmount == percent)
                    continue;
                // The bar only grows, at 3 per second, so empty to full takes about a third of a
                // second. If the target is below the current fill, this step overshoots and the
                // clamp below snaps the bar straight down to the target.
                m_petprogress[i].fillAmount += Time.deltaTime * 3f;
                if (m_petprogress[i].fillAmount > percent)
                {
                    m_petprogress[i].fillAmount = percent;
                }
                // A full bar makes the joke pet fly extra steps and any other pet fly to its item
                // button.
                if (m_petprogress[i].fillAmount >= 1)
                {
                    if (used == PetEnum.Pet_Joke)
                    {
                        FlyJokeAnim();
                    }
                    else
                    {
                        FlyPetAnim(i, used);
                    }
                }
            }
        }

        // Only one queued index is handled per frame, and only when no swap is running; the flag
        // is set inside MoveNextCollect when a swap starts.
        if (!m_bMovingTarget && m_finishedTargetList.Count > 0)
        {
            MoveNextCollect(m_finishedTargetList[0]);
            m_finishedTargetList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Row is goal count minus one and column is the widget's slot; e.g. three goals use row 2 and
    /// sit at x = -100, 0 and 100. Only the four-goal row uses all columns.
    /// </summary>
    private readonly float[,] m_targetPosition =
    {
        { 0, 0, 0, 0 },
        { -60, 60, 0, 0 },
        { -100, 0, 100, 0 },
        { -120, -40, 40, 120 }
    };

    /// <summary>
    /// Called when a collected piece reaches goal collectindex. It replays the goal image
    /// animation, then compares the live UICount with the configured count. Reaching the count
    /// hides the number, plays the Finished badge, particles and a sound, and queues the index one
    /// second later; otherwise it only refreshes the counts.
    /// </summary>
    public void CollectFlyToDestination(int collectindex, string spriteName)
    {
        // A hidden window neither animates nor queues the goal.
        if (!this.Visible)
            return;

        //rotation img anim
        var imgAnim = m_collectTargets[collectindex].FindChild<Animation>("CollectImg");
        imgAnim.Rewind();
        imgAnim.Play();

        var collect = GameLogic.Singleton.PlayingStageData.CollectTargets[collectindex];
        //check state
        if (collect.UICount >= GlobalVars.CurStageData.CollectTargets[collectindex].CollectCount)
        {
            //finished
            m_collectTargets[collectindex].FindChild("CollectNum").gameObject.SetActive(false);
            var trans = m_collectTargets[collectindex].FindChild("Finished");
            trans.gameObject.SetActive(true);
            var tween = trans.GetComponent<TweenScale>();
            tween.ResetToBeginning();
            tween.PlayForward();
            var effect = UIToolkits.FindComponent<ParticleSystem>(trans, "CollectFinish");
            effect.Play();

            AudioController.Play("GetReward", 1.0f, 0.3f, 0);
            // The one-second delay lets the badge tween and particles play before the goal can be
            // swapped out.
            Timer.AddDelayFunc(1.0f, () =>
            {
                AddNextCollect(collectindex);
            });
        }
        else
        {
            //reduce num
            DisplayTarget();
        }
    }

    /// <summary>
    /// Queues the finished index only when some goal is still waiting to be collected; with none
    /// waiting it does nothing.
    /// </summary>
    private void CollectFinishAnim(int finishedIndex)
    {
        int nextIndex = -1;
        List<CollectData> collectList = GameLogic.Singleton.PlayingStageData.CollectTargets;
        for (int i = 0; i < collectList.Count; ++i)
        {
            if (collectList[i].State == CollectState.WaitCollecting)
            {
                nextIndex = i;
                break;
            }
        }

        if (nextIndex == -1)
            return;

        AddNextCollect(finishedIndex);
    }

    /// <summary>
    /// Takes the first goal still waiting in CollectTargets. With none waiting it returns without
    /// setting m_bMovingTarget, so the dequeued index is simply dropped. Otherwise it plays the
    /// scale tween of both the finished and the next goal, swaps them via NextCollectAnim once the
    /// next goal's tween ends, and slides any further waiting goal into the waiting spot.
    /// </summary>
    private void MoveNextCollect(int finishedIndex)
    {
        int nextIndex = -1;
        List<CollectData> collectList = GameLogic.Singleton.PlayingStageData.CollectTargets;
        for (int i = 0; i < collectList.Count; ++i)
        {
            if (collectList[i].State == CollectState.WaitCollecting)
            {
                nextIndex = i;
                break;
            }
        }

        if (nextIndex == -1)
            return;

        // Set before any tween starts; cleared only by one of the two callbacks below, which lets
        // OnUpdate take the next queued index.
        m_bMovingTarget = true;

        // Both tweens are reset and played forward together, so the finished and incoming widgets
        // animate in step.
        var tween = this.m_collectTargets[finishedIndex].GetComponent<TweenScale>();
        tween.direction = AnimationOrTween.Direction.Forward;
        tween.ResetToBeginning();
        tween.PlayForward();

        tween = this.m_collectTargets[nextIndex].GetComponent<TweenScale>();
        tween.direction = AnimationOrTween.Direction.Forward;
        tween.ResetToBeginning();
        tween.PlayForward();

        // Uses the incoming goal's tween duration; the Visible check skips the swap if the window
        // closed meanwhile.
        Timer.AddDelayFunc(tween.duration, () =>
        {
            if (Visible)
            {
                NextCollectAnim(finishedIndex, nextIndex);
            }
        });

        // Finds a second waiting goal, skipping the one that is about to become active.
        int nextWaitCollectAnimIndex = -1;
        for (int i = 0; i < collectList.Count; ++i)
        {
            if (i == nextIndex)
                continue;
            if (collectList[i].State == CollectState.WaitCollecting)
            {
                nextWaitCollectAnimIndex = i;
                break;
            }
        }

        // With no further waiting goal there is no slide tween to end, so the queue is released
        // after the swap has run.
        if (nextWaitCollectAnimIndex == -1)
        {
            Timer.AddDelayFunc(tween.duration, () =>
            {
                m_bMovingTarget = false;
            });
            return;
        }

        // Slides that goal forward, presumably from the MoveToWaitCollectTag spot toward the
        // waiting spot set in InitTargets.
        var tween1 = m_collectTargets[nextWaitCollectAnimIndex].GetComponent<TweenPosition>();
        tween1.PlayForward();
        // EventDelegate.Set replaces any earlier handlers, so repeated swaps do not pile up
        // callbacks on the same tween.
        EventDelegate.Set(tween1.onFinished, () =>
        {
            m_bMovingTarget = false;
        });
    }

    private void AddNextCollect(int finishedIndex)
    {
        m_finishedTargetList.Add(finishedIndex);
    }

    /// <summary>
    /// Hides the finished widget and puts the incoming one at its position, then reverses the
    /// incoming scale tween. It also updates the data: the incoming goal takes the finished goal's
    /// DisplayIndex entry in DisplayCollects and becomes Collecting. finish.DisplayIndex is read
    /// before next.DisplayIndex is written, and RefreshBlockCollectFlag runs last so the board sees
    /// the new active goal.
    /// </summary>
    private void NextCollectAnim(int finishedIndex, int nextIndex)
    {
        m_collectTargets[finishedIndex].gameObject.SetActive(false);
        m_collectTargets[nextIndex].localPosition = m_collectTargets[finishedIndex].localPosition;
        var tween = m_collectTargets[nextIndex].GetComponent<TweenScale>();
        tween.PlayReverse();
        StageData playingStageData = GameLogic.Singleton.PlayingStageData;
        CollectData finish = playingStageData.CollectTargets[finishedIndex];
        CollectData next = playingStageData.CollectTargets[nextIndex];
        playingStageData.DisplayCollects[finish.DisplayIndex] = next;
        next.State = CollectState.Collecting;
        next.DisplayIndex = finish.DisplayIndex;
        GameLogic.Singleton.RefreshBlockCollectFlag();
    }

    public override void HideTable(Action callback = null)
    {

    }

    public override void SetTableY(float y)
    {

    }

    private void InitTargets()
    {
        // Works on a copy, so removing entries below never changes the live CollectTargets.
        var collectList = new List<CollectData>();
        for (int i = 0; i < GameLogic.Singleton.PlayingStageData.CollectTargets.Count; ++i)
        {
            collectList.Add(GameLogic.Singleton.PlayingStageData.CollectTargets[i]);
        }

        // The template is shown only while cloning, so the clones start active while the template
        // itself stays hidden.
        m_collectTrans.gameObject.SetActive(true);
        for (int i = 0; i < collectList.Count; ++i)
        {
            var obj = UnityEngine.Object.Instantiate(m_collectTrans.gameObject) as GameObject;
            obj.transform.parent = m_collectTrans.parent;
            // Clones start at the origin; the layout below moves them.
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = m_collectTrans.localScale;
            m_collectTargets.Add(obj.transform);
            SetCollectTargetInfo(m_collectTargets[i], collectList[i]);
        }
        m_collectTrans.gameObject.SetActive(false);

        // Needs at least one goal; with an empty list, index 0 is out of range. Fish and gift
        // counts both use the first widget's label.
        m_fishCount = m_collectTargets[0].transform.FindChild<UILabel>("CollectNum");
        m_giftCount = m_fishCount;
        if (GlobalVars.CurStageData.Boss == null)
        {
            m_fishCount.gameObject.SetActive(true);
        }
        m_finishedAnim = m_collectTargets[0].transform.FindChild<TweenScale>("Finished");

        var collectingList = new List<CollectData>();
        // In normal stages, goals already Collecting are laid out in the row and the rest count as
        // waiting. In other stage types every goal is laid out in the row.
        if (GameLogic.Singleton.PlayingStageData.GetStageType() == StageType.Normal)
        {
            for (int i = 0; i < collectList.Count; ++i)
            {
                if (collectList[i].State == CollectState.Collecting)
                {
                    collectingList.Add(collectList[i]);
                }
            }
            for (int i = collectList.Count - 1; i >= 0; --i)
            {
                if (collectList[i].State == CollectState.Collecting)
                {
                    collectList.RemoveAt(i);
                }
            }
        }
        else
        {
            for (int i = 0; i < collectList.Count; ++i)
            {
                collectingList.Add(collectList[i]);
            }
            collectList.Clear();
        }

        // Widgets are placed by their position in the list, not by which goal they show. With more
        // than four in the row no offsets are applied and they stay at x = 0.
        if (collectingList.Count >= 1 && collectingList.Count <= 4)
        {
            for (int i = 0; i < collectingList.Count; ++i)
            {
                m_collectTargets[i].LocalPositionX(m_targetPosition[collectingList.Count - 1, i]);
            }
        }
        if (collectList.Count > 0)
        {
            // E.g. two in the row and three waiting: widget 2 goes to WaitCollectTag, and widgets
            // 3 and 4 go to MoveToWaitCollectTag.
            m_collectTargets[collectingList.Count].localPosition = m_waitCollectTag.localPosition;
        }
        for (int i = 1; i < collectList.Count; ++i)
        {
            m_collectTargets[collectingList.Count + i].localPosition = m_moveToWaitCollectTag.localPosition;
        }
    }

    /// <summary>
    /// Fills one goal widget. The Finished badge is hidden, the number's border colour depends on
    /// stage type, boss stages hide the count, and the image name comes from the block colour's
    /// integer value.
    /// </summary>
    private void SetCollectTargetInfo(Transform trans, CollectData collectData)
    {
        var num = trans.FindChild<UILabel>("CollectNum");
        var numboder = num.transform.FindChild<UILabel>("CollectNum_boder");
        var img = trans.FindChild<UISprite>("CollectImg");
        var finished = trans.FindChild<Transform>("Finished");
        finished.gameObject.SetActive(false);

        if (GlobalVars.CurStageData.GetStageType() == StageType.Fish)
        {
            numboder.color = NGUIMath.HexToColor(0x0DF3FFFF);
        }
        if (GlobalVars.CurStageData.GetStageType() == StageType.Gift)
        {
            numboder.color = NGUIMath.HexToColor(0xFFAE00FF);
        }

        if (GlobalVars.CurStageData.Boss != null)
        {
            num.gameObject.SetActive(false);
        }
        else
        {
            num.gameObject.SetActive(true);
            num.text = collectData.CollectCount.ToString();
            // In normal stages this later call sets the border colour again, now from the goal's
            // block colour.
            GameHeadNormalCollectTarget.SetBoarderColor(numboder, collectData.BlockColor);
        }

        img.spriteName = "Collectccard" + collectData.BlockColor.ToInt();
    }

    public void LoadCharacter()
    {
        ReleaseTargets();
        InitTargets();
    }

    public void StartMoveCharacter()
    {
    }

    public void UnloadCharacter()
    {
        ReleaseTargets();
    }

    private void ReleaseTargets()
    {
        // Destroys from the end, so each RemoveAt drops the last element.
        while (m_collectTargets.Count > 0)
        {
            UnityEngine.Object.Destroy(m_collectTargets[m_collectTargets.Count - 1].gameObject);
            m_collectTargets.RemoveAt(m_collectTargets.Count - 1);
        }
    }

    /// <summary>
    /// Clears the goal queue and swap flag first, so nothing left from the previous play can start
    /// a swap. Then it sets up each pet slot from PetsUsedInChallenge and builds the stage-specific
    /// layout.
    /// </summary>
    public override void Reset()
    {
        m_bMovingTarget = false;
        m_finishedTargetList.Clear();

        m_petitem.gameObject.SetActive(false);

        for (int i = 0; i < 3; i++)
        {
            PetEnum used = PetManager.Singleton.PetsUsedInChallenge[i];
            if (used == PetEnum.None)
            {
                this.m_pets[i].gameObject.SetActive(false);
                // Bars always restart empty, so OnUpdate refills them from zero.
                this.m_petprogress[i].fillAmount = 0f;
                continue;
            }

            this.m_pets[i].gameObject.SetActive(true);
            PetData petData = PetManager.Singleton.GetPetData(used);

            this.m_petprogress[i].fillAmount = 0f;
            // Bomb-colour pets get the sprite name "None" for the bar; OnUpdate treats them as
            // always full.
            if (petData.collectColor == TBlockColor.Bomb)
            {
                this.m_petprogress[i].spriteName = "None";
            }
            else
            {
                this.m_petprogress[i].spriteName = "WT-Friends-Slot-Fg-" + petData.collectColor.ToString();
            }

            this.m_pets[i].gameObject.SetActive(true);
            this.m_petimg[i].spriteName = "Block" + petData.id.ToInt();
            // Active pets show a charge bar and campaign-passive pets hide it; any other type
            // leaves the bar's visibility unchanged.
            if (petData.type == PetType.PetType_Active)
            {
                this.m_petprogress[i].gameObject.SetActive(true);
            }
            else if (petData.type == PetType.PetType_PassiveInCampaign)
            {
                this.m_petprogress[i].gameObject.SetActive(false);
            }
        }

        switch (GameLogic.Singleton.PlayingStageData.GetStageType())
        {
            case StageType.Boss:
                {
                    this.m_bossBoard.gameObject.SetActive(true);
                    InitBoss();
                    // Every branch arms the same 0.1 s delay; outside the challenge app flow the
                    // call does nothing, so bars never start filling there.
                    this.SetChallengePetWaitTime(0.10f);
                }
                break;
            case StageType.Fish:
                {
                    this.m_bossBoard.gameObject.SetActive(false);
                    InitFish();
                    this.SetChallengePetWaitTime(0.10f);
                }
                break;
            case StageType.Gift:
                {
                    this.m_bossBoard.gameObject.SetActive(false);
                    InitFruit();
                    this.SetChallengePetWaitTime(0.10f);
                }
                break;
            default:
                {
                    this.m_bossBoard.gameObject.SetActive(false);
                    this.SetChallengePetWaitTime(0.10f);
                }
                break;
        }
    }

    private void InitBoss()
    {
        ReleaseTargets();
        InitTargets();
        m_bossHp.text = "100%";
        m_bossHpProgress.fillAmount = 1;
        // Starting at 100 makes OnUpdate redraw on the first frame whenever the live boss HP is
        // not exactly 100.
        m_bossCurHp = 100;
        m_bossskillImg.gameObject.SetActive(false);
        // Also resets m_isBossUseTimeBomb, presumably read by the time-bomb display in
        // UpdateTimeBomb.
        m_isBossUseTimeBomb = false;
        m_bossSkillRotate.duration = m_bossSkillRotateDuration;
        m_bossSkillLight.gameObject.SetActive(false);
    }

    private void InitFish()
    {
        ReleaseTargets();
        InitTargets();
        // Shows the remaining count straight after the widgets are built.
        DisplayTarget();
    }

    private void InitFruit()
    {
        ReleaseTargets();
        InitTargets();
        DisplayTarget();
    }

    public override bool PlayFailedAnim()
    {
        return false;
    }

    public override void FlyTarget()
    {
    }

    /// <summary>
    /// Normal stages write the remaining count into every widget and stop at the first index past
    /// either list. Fish and gift stages use only the first goal, swapping its count for the
    /// Finished badge once nothing remains. Other stage types change nothing.
    /// </summary>
    public override void DisplayTarget()
    {
        StageType type = GameLogic.Singleton.PlayingStageData.GetStageType();
        switch (type)
        {
            case StageType.Normal:
                {
                    for (int i = 0; i < this.m_collectTargets.Count; i++)
                    {
                        if (i < GameLogic.Singleton.PlayingStageData.CollectTargets.Count && i < GlobalVars.CurStageData.CollectTargets.Count)
                        {
                            var target = m_collectTargets[i].FindChild<UILabel>("CollectNum");
                            // Remaining is the configured count minus the live UICount, e.g. 20 -
                            // 7 shows 13.
                            int num = GlobalVars.CurStageData.CollectTargets[i].CollectCount - GameLogic.Singleton.PlayingStageData.CollectTargets[i].UICount;
                            target.text = num.ToString();
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            case StageType.Fish:
                {
                    int num = GlobalVars.CurStageData.CollectTargets[0].CollectCount - GameLogic.Singleton.PlayingStageData.CollectTargets[0].UICount;
                    m_fishCount.text = num.ToString();
                    // At zero or below, the count is hidden and the badge tween restarts from the
                    // beginning.
                    if (num <= 0)
                    {
                        m_fishCount.gameObject.SetActive(false);
                        m_finishedAnim.gameObject.SetActive(true);
                        m_finishedAnim.ResetToBeginning();
                        m_finishedAnim.PlayForward();
                    }
                    break;
                }
            case StageType.Gift:
                {
                    int num = GlobalVars.CurStageData.CollectTargets[0].CollectCount - GameLogic.Singleton.PlayingStageData.CollectTargets[0].UICount;
                    m_giftCount.text = num.ToString();
                    if (num <= 0)
                    {
                        m_giftCount.gameObject.SetActive(false);
                        m_finishedAnim.gameObject.SetActive(true);
                        m_finishedAnim.ResetToBeginning();
                        m_finishedAnim.PlayForward();
                    }
                    break;
                }
        }
    }

    public GameHead.UIGameHead GetUIWindow()
    {
        return this;
    }

    /// <summary>
    /// The index must be within the live CollectTargets; only goals in the Collecting state accept
    /// pieces.
    /// </summary>
    public bool CanCollect(int index)
    {
        List<CollectData> collectList = GameLogic.Singleton.PlayingStageData.CollectTargets;
        return collectList[index].State == CollectState.Collecting;
    }

    public Transform GetAnimTrans(int index)
    {
        return this.m_collectTargets[index].transform;
    }

    /// <summary>
    /// UseSkill plays a sound and shows the skill image. Fire plays that image's tween in reverse
    /// and, only once it finishes, hides the image and applies the skill through GameLogic.
    /// HitToMegrim doubles the rotation duration, so the ring spins at half speed, and sets the
    /// boss state; MegrimToIdle restores the speed.
    /// </summary>
    public void PlayBossAnim(UIGameHeadBoss.BossAnimState state, bool loop = false)
    {
        switch (state)
        {
            case UIGameHeadBoss.BossAnimState.UseSkill:
                {
                    AudioController.Play("BossSing");
                    this.SetBossSkillImage(GameLogic.Singleton.PlayingStageData.Boss);
                }
                break;
            case UIGameHeadBoss.BossAnimState.Fire:
                {
                    AudioController.Play("BossUseSkill");
                    this.m_bossskillImg.PlayReverse();
                    EventDelegate.Set(m_bossskillImg.onFinished, () =>
                    {
                        m_bossskillImg.gameObject.SetActive(false);
                        GameLogic.Singleton.BossUseSkill();
                    });
                }
                break;

            case UIGameHeadBoss.BossAnimState.HitToMegrim:
                {
                    this.m_bossSkillRotate.duration = m_bossSkillRotateDuration * 2.0f;
                    m_bossSkillLight.gameObject.SetActive(true);
                    GameLogic.Singleton.PlayingStageData.Boss.State = BossState.Megrim;
                }
                break;

            case UIGameHeadBoss.BossAnimState.MegrimToIdle:
                {
                    this.m_bossSkillRotate.duration = m_bossSkillRotateDuration;
                    m_bossSkillLight.gameObject.SetActive(false);
                }
                break;

            case UIGameHeadBoss.BossAnimState.PlayIn:
                {
                    //unused
                }
                break;

            case UIGameHeadBoss.BossAnimState.Sing:
                {
                    //unused
                }
                break;
        }
    }

    public void PlayBossHertEffect(float dmg)
    {

    }

    public Transform GetBossTrans()
    {
        return this.m_trans;
    }

    public Transform GetBossSkillTrans()
    {
        return this.m_bossskillImg.transform;
    }

    public void PlayBossHertAnim()
    {

    }

    public Transform GetFishTrans()
    {
        return this.m_trans;
    }

    public void PlayCatAnim(UIGameHeadFish.CatAnimState state, bool loop = true)
    {

    }

    public void PlayFishAnim()
    {

    }

    public Transform GetBearTrans()
    {
        return this.m_trans;
    }

    public void PlayBearAnim(UIGameHeadFruit.BearAnimState state, bool loop = false)
    {

    }

    public void PlayBearAnim()
    {

    }

    public void IncreaseFruitCount()
    {

    }

    /// <summary>
    /// Stores an absolute time, now plus the delay; outside the challenge app flow it returns early
    /// and leaves m_waitTime unchanged.
    /// </summary>
    public void SetChallengePetWaitTime(float waitDtime = 0.0f)
    {
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge)
        {
            return;
        }

        m_waitTime = Timer.GetGameTimeSinceStartUp() + waitDtime;
    }

    /// <summary>
    /// Finds the slot by the pet's position in PetsUsedInChallenge, so the pet for that colour must
    /// be one of the three in use.
    /// </summary>
    public Transform GetPetCollectImgTrans(TBlockColor color)
    {
        var pet = PetManager.Singleton.GetInGamePetByColor(color);
        int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        return m_pets[index];
    }

    /// <summary>
    /// Flies extra steps only when minStep is positive and the next challenge progress value stays
    /// within maxStep, e.g. progress 4 with maxStep 5 passes. A minStep of 1, 2 or 3 picks the
    /// sprite; any other value flies nothing.
    /// </summary>
    private void FlyJokeAnim()
    {
        int minStep;
        int maxStep;
        var joke = PetManager.Singleton.GetPetObj(PetEnum.Pet_Joke);
        PetManager.Singleton.GetExtraChallengeStep(out minStep, out maxStep);
        if (ChallengeManager.CurrChallengeProgress + 1 <= maxStep && minStep > 0)
        {
            switch (minStep)
            {
                case 1:
                    FlyPetEffectAnim(joke, "ItemPreGame_PlusStep1", minStep);
                    return;
                case 2:
                    FlyPetEffectAnim(joke, "ItemPreGame_PlusStep2", minStep);
                    return;
                case 3:
                    FlyPetEffectAnim(joke, "ItemPreGame_PlusStep", minStep);
                    return;
            }
        }
    }

    /// <summary>
    /// Maps a block colour to its pet's slot and flies that pet's item; if the pet isn't among
    /// those in use, nothing happens.
    /// </summary>
    public void FlyItem(TBlockColor color)
    {
        var pet = PetManager.Singleton.GetInGamePetByColor(color);
        for (int i = 0; i < PetManager.Singleton.PetsUsedInChallenge.Count; ++i)
        {
            if (pet.petData.id == PetManager.Singleton.PetsUsedInChallenge[i])
            {
                FlyPetAnim(i, pet.petData.id);
                break;
            }
        }
    }

    /// <summary>
    /// Moves the shared m_petitem under the pet's slot and reads its screen position before the
    /// scale tween plays. The target is the step counter for the joke pet, or the matching bottom
    /// item button otherwise. When the tween ends, the sprite flies; on arrival the joke pet adds
    /// addStep to both the configured and the live step limit, and the step display refreshes 0.1 s
    /// later.
    /// </summary>
    private void FlyPetEffectAnim(PetObj pet, string itemName, int addStep)
    {
        int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        m_petitem.transform.parent = m_pets[index];
        Vector3 from = UIToolkits.GetUIObjectScreenPos(m_petitem.transform, CurCamera);
        Vector3 to = Vector3.zero;
        UIGameProgressChallenge uiProgress = UIWindowManager.Singleton.GetUIWindow<UIGameProgressChallenge>();
        if (pet.petData.id == PetEnum.Pet_Joke)
        {
            to = UIToolkits.GetUIObjectScreenPos(uiProgress.GetMoveStepTrans(), CurCamera);
        }
        else
        {
            to = UIToolkits.GetUIObjectScreenPos(UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().GetItemTransByIndex(index).transform, CurCamera);
        }

        m_petitem.gameObject.SetActive(true);
        // Clearing the handlers before Set makes sure only this flight's callback runs, even
        // though the one m_petitem is reused for every pet.
        m_petitem.onFinished.Clear();
        m_petitem.direction = AnimationOrTween.Direction.Forward;
        m_petitem.ResetToBeginning();
        m_petitem.PlayForward();
        EventDelegate.Set(m_petitem.onFinished, delegate ()
        {
            m_petitem.gameObject.SetActive(false);
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, itemName,
                from, to, 1.0f, 0.0f, delegate ()
                {
                    if (pet.petData.id == PetEnum.Pet_Joke)
                    {
                        GlobalVars.CurStageData.StepLimit += addStep;
                        GameLogic.Singleton.AddStep(addStep);
                        Timer.AddDelayFunc(0.1f, () =>
                        {
                            uiProgress.OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
                        });
                    }
                });
        });
        // Runs at once, without waiting for the tween or the flight.
        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().UpdateItemButtons();
    }

    /// <summary>
    /// Flies a colour sprite from pet slot i to the bottom button of the item tied to that pet. It
    /// returns early if the pet has no item or the button can't be found, and refreshes the buttons
    /// when the sprite arrives.
    /// </summary>
    private void FlyPetAnim(int i, PetEnum petid)
    {
        var item = PetManager.Singleton.GetItemByPet(petid);
        if (item == PurchasedItem.None)
        {
            return;
        }

        var gameBottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
        var itemButtonTrans = gameBottom.GetItemTransByItem(item);
        if (itemButtonTrans == null)
        {
            return;
        }

        Vector3 from = UIToolkits.GetUIObjectScreenPos(m_pets[i], CurCamera);
        Vector3 to = UIToolkits.GetUIObjectScreenPos(itemButtonTrans, CurCamera);
        TBlockColor color = PetManager.Singleton.GetPetData(petid).collectColor;
        string spriteName = "PetPrepared" + color.ToString();
        FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, spriteName,
            from, to, 1.0f, 0.0f, () =>
            {
                gameBottom.UpdateItemButtons();
            });
    }
}
