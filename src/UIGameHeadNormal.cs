/*
 * Drives the head panel for Normal stages, where collect-target characters walk into display
 * slots, sit while their targets are collected, celebrate, leave, and are replaced from the
 * waiting pool. LoadCharacter binds each of the twelve slots to stage collect data and registers
 * OnPigStateEnd and CharacterAnim_OnPassCardPoint as animation callbacks. StartMoveCharacter and
 * MoveCharacter fill m_moveQueue, which TrunToCharacter drains from the pass-card-point callback
 * and from OnUpdate. The move queue, m_characterCount, m_passCardPointCount and
 * m_canCharacterMoving are shared across these callbacks, and Reset clears them. Live progress
 * comes from GameLogic.Singleton.PlayingStageData and required counts from
 * GlobalVars.CurStageData, indexed in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGameHeadNormal : GameHead.UIGameHead, IGameHeadNormal
{
    /// <summary>
    /// Maps a collect target's CharacterId to a NormalAnimType value, filled in OnCreate;
    /// LoadCharacter falls back to Monkey for ids not in the map.
    /// </summary>
    private Dictionary<int, int> charAniReflection = new Dictionary<int, int>();
    /// <summary>
    /// One entry per slot, where the list index equals the index into CollectTargets; OnCreate
    /// creates twelve, and slots past CollectTargets.Count are hidden by LoadCharacter.
    /// </summary>
    private List<GameHeadNormalCollectTarget> m_uiCollectTargets = new List<GameHeadNormalCollectTarget>();

    /// <summary>
    /// Same NormalBoard object as m_normalBoard, played by PlayNormalEnd and disabled again by
    /// Reset.
    /// </summary>
    private TweenPosition m_normalboardEnd;
    private GameObject m_table;

    private Transform m_normalBoard;
    private Transform m_characterTrans;

    /// <summary>
    /// Slot positions used when DisplayCollects has three entries; TrunToCharacter indexes them by
    /// display slot.
    /// </summary>
    private Vector3[] m_3characterPos = new[]
    {
        new Vector3(-200, -30, 0),
        new Vector3(-30, -30, 0),
        new Vector3(140, -30, 0)
    };

    /// <summary>
    /// Slot positions used when DisplayCollects has two entries.
    /// </summary>
    private Vector3[] m_2characterPos = new[]
    {
        new Vector3(-90, -30, 0),
        new Vector3(110, -30, 0)
    };

    /// <summary>
    /// Used by TrunToCharacter for any display count other than two or three.
    /// </summary>
    private Vector3[] m_1characterPos = new[]
    {
        new Vector3(0, -30, 0)
    };

    /// <summary>
    /// Pending slot moves: x is the display slot index and y the entrance speed, 400 for the
    /// opening entry and 500 for replacements.
    /// </summary>
    private Queue<Vector2> m_moveQueue = new Queue<Vector2>();

    /// <summary>
    /// Counts pass-card-point events; TrunToWait fires only when it equals exactly 3, and each
    /// finished Walk2 lowers it by one.
    /// </summary>
    private int m_passCardPointCount;
    /// <summary>
    /// Number of seated characters: raised when a display character's Sit ends, lowered after
    /// Walk2; OnUpdate starts queued moves only while it is below CollectDisplayCount.
    /// </summary>
    private int m_characterCount;

    /// <summary>
    /// Set when a display character's SitMid ends and cleared by TrunToCharacter, so OnUpdate
    /// starts one queued move per seated arrival.
    /// </summary>
    private bool m_canCharacterMoving;

    /// <summary>
    /// Reset sets this to zero; nothing else in this class changes it.
    /// </summary>
    public int WaittingNormalAnimCount;

    public UIGameHeadNormal()
    {
        
    }

    /// <summary>
    /// No bounds check here, so collectindex must be within the twelve slots.
    /// </summary>
    public void CollectFlyToDestination(int collectindex, string spriteName)
    {
        m_uiCollectTargets[collectindex].FlyToDestination(collectindex, spriteName);
    }

    /// <summary>
    /// Returns early while the panel is hidden, for an out-of-range or null slot, or when the
    /// character has played its failed animation.
    /// </summary>
    public void PlayNormalCollectAnim(int collectindex)
    {
        if (!Visible)
        {
            return;
        }
        if (collectindex < 0 || collectindex >= m_uiCollectTargets.Count || m_uiCollectTargets[collectindex] == null)
        {
            return;
        }
        if (m_uiCollectTargets[collectindex].characterAnim != null && m_uiCollectTargets[collectindex].characterAnim.IsPlayedFailed())
        {
            return;
        }
        m_uiCollectTargets[collectindex].PlayCollectAnim();

        // When the collected UI count reaches the required count (e.g. UICount 5 against
        // CollectCount 5), the finish animation plays as well.
        CollectData collectData = GameLogic.Singleton.PlayingStageData.CollectTargets[collectindex];
        
        if (collectData.UICount >= GlobalVars.CurStageData.CollectTargets[collectindex].CollectCount)
        {
            m_uiCollectTargets[collectindex].PlayCollectFinishAnim();
        }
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
        // NormalBoard supplies both the Transform for scaling and the TweenPosition for the end
        // animation.
        m_table = UIToolkits.FindChild(mUIObject.transform, "Table").gameObject;
        m_normalBoard = GetChildComponent<Transform>("NormalBoard");
        m_normalboardEnd = GetChildComponent<TweenPosition>("NormalBoard");
        m_characterTrans = GetChildComponent<Transform>("Character");
 
        // All twelve targets share this single sprite as their fly object.
        var flyObj = GetChildComponent<UISprite>("NextCollect1");

        for (int i = 0; i < 12; i++)
        {
            var collectTarget = new GameHeadNormalCollectTarget(m_characterTrans, i, flyObj);
            m_uiCollectTargets.Add(collectTarget);
        }

        // Keys are CharacterId values and values are cast to NormalAnimType in LoadCharacter.
        charAniReflection.Add(1, 0);
        charAniReflection.Add(3, 3);
        charAniReflection.Add(7, 1);
        charAniReflection.Add(5, 2);
        charAniReflection.Add(4, 4);
        charAniReflection.Add(8, 5);
    }

    /// <summary>
    /// Only Normal stages do anything; for other stage types the callback is never invoked.
    /// </summary>
    public override void HideTable(Action callback = null)
    {
        StageType stageType = GameLogic.Singleton.PlayingStageData.GetStageType();
        switch (stageType)
        {
            case StageType.Normal:
                PlayNormalEnd(callback);
                break;
        }
    }

    public void PlayNormalEnd(Action callback)
    {
        m_normalboardEnd.enabled = true;
        m_normalboardEnd.ResetToBeginning();
        m_normalboardEnd.PlayForward();
        // EventDelegate.Set replaces any earlier handlers; the handler clears onFinished and nulls
        // the captured callback so it runs at most once.
        EventDelegate.Set(m_normalboardEnd.onFinished, () =>
        {
            m_normalboardEnd.onFinished.Clear();
            if (callback != null)
            {
                callback();
            }
            callback = null;
        });
    }

    /// <summary>
    /// The absolute y picks the layout: y = -150 gives a 0.7 board scale and the part end
    /// animation, y = -200 gives 1.05 and the full one.
    /// </summary>
    public override void SetTableY(float y)
    {
        m_table.LocalPositionY(y);

        if (Math.Abs(y) <= 180)
        {
            m_normalBoard.localScale = new Vector3(0.7f, 0.7f, 1f);
            UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().LoadPartAnim();
        }
        else
        {
            m_normalBoard.localScale = new Vector3(1.05f, 1.05f, 1.05f);
            UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().LoadFullAnim();
        }
    }

    /// <summary>
    /// Normal stages only; every slot gets a descending sort value (-1 for slot 0 down to -12 for
    /// slot 11) before unused slots are deactivated.
    /// </summary>
    public void LoadCharacter()
    {
        StageType stageType = GameLogic.Singleton.PlayingStageData.GetStageType();
        switch (stageType)
        {
            case StageType.Normal:
            {
                var varias = GameLogic.Singleton.PlayingStageData.CollectTargets;

                for (int i = 0; i < m_uiCollectTargets.Count; i++)
                {
                    m_uiCollectTargets[i].SetSort(-i - 1);
                    if (i >= GameLogic.Singleton.PlayingStageData.CollectTargets.Count)
                    {
                        m_uiCollectTargets[i].trans.gameObject.SetActive(false);
                        continue;
                    }

                    var animtype = GameHeadNormalCharacter.NormalAnimType.Monkey;
                    if (charAniReflection.ContainsKey(varias[i].CharacterId))
                    {
                        animtype = (GameHeadNormalCharacter.NormalAnimType)charAniReflection[varias[i].CharacterId];
                    }

                    // Block color comes from GlobalVars.CurStageData at the same index as the
                    // PlayingStageData target.
                    var varia = GlobalVars.CurStageData.CollectTargets[i].BlockColor;

                    m_uiCollectTargets[i].LoadCharacter(i,
                        animtype,
                        varia);
                    // Animation end and pass-card-point events from each character are routed back
                    // to OnPigStateEnd and CharacterAnim_OnPassCardPoint.
                    m_uiCollectTargets[i].SetStateEnd(OnPigStateEnd, CharacterAnim_OnPassCardPoint);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Tip images are placed from x 212, stepping down one per active target, at y = 290 - 5 *
    /// target count; with 4 targets y is 270 and x runs 212, 211, 210, 209.
    /// </summary>
    public void ResetCollectTipImg()
    {
        var x = 212;
        var y = 290 - GameLogic.Singleton.PlayingStageData.CollectTargets.Count * 5;

        // The score progress background position is handed to every active tip image.
        var scoreTrans = GameHead.Instance.Progress.GetScoreProgressBg();
        for (int i = 0; i < 12; i++)
        {
            // On any non-Normal stage all twelve tip images are hidden.
            if (GameLogic.Singleton.PlayingStageData.GetStageType() != StageType.Normal)
            {
                m_uiCollectTargets[i].SetCollectTargetImgActive(false);
                continue;
            }
            if (GameLogic.Singleton.PlayingStageData.CollectTargets.Count > i)
            {
                m_uiCollectTargets[i].ResetCollectTipImg(x, y, scoreTrans.position);

                x = x - 1;
            }
            else
            {
                m_uiCollectTargets[i].SetCollectTargetImgActive(false);
            }
        }
    }

    /// <summary>
    /// Waits 0.7 s for each display slot short of three before moving: one display collect waits
    /// 1.4 s, three or more move at once.
    /// </summary>
    public void StartMoveCharacter()
    {
        int displaycount = GameLogic.Singleton.PlayingStageData.DisplayCollects.Count;

        if (displaycount >= 3)
        {
            MoveCharacter();
        }
        else
        {
            float delaytime = 0.7f;
            Timer.AddDelayFunc(delaytime * (3 - displaycount), MoveCharacter);
        }
    }

    /// <summary>
    /// Slot 0 starts walking immediately and slots 1 onward are queued at speed 400, to be started
    /// by pass-card-point events or OnUpdate.
    /// </summary>
    public void MoveCharacter()
    {
        if (GameLogic.Singleton.PlayingStageData.GetStageType() != StageType.Normal)
        {
            return;
        }

        for (int i = 1; i < GameLogic.Singleton.PlayingStageData.DisplayCollects.Count; i++)
        {
            m_moveQueue.Enqueue(new Vector2(i, 400));
        }

        TrunToCharacter(0, 400);
    }

    /// <summary>
    /// Each pass-card-point event starts the next queued move; on the third event a waiting
    /// character is also sent to the wait point.
    /// </summary>
    void CharacterAnim_OnPassCardPoint(int characterIndex, float moveSpeed)
    {
        m_passCardPointCount++;
        if (m_moveQueue.Count > 0)
        {
            var index = m_moveQueue.Dequeue();
            TrunToCharacter((int)index.x, index.y);
        }

        if (m_passCardPointCount == 3)
        {
            TrunToWait(moveSpeed);
        }
    }

    /// <summary>
    /// Reacts to the end of each character animation to advance that slot's state; characters
    /// walking to the wait point skip most steps.
    /// </summary>
    void OnPigStateEnd(GameHeadNormalCharacter animitem, GameHeadNormalCharacter.CharacterAnimState endState)
    {
        if (!Visible)
        {
            return;
        }

        // OrderIndex indexes both the slot list and CollectTargets.
        var target = m_uiCollectTargets[animitem.OrderIndex];

        var collectData = GameLogic.Singleton.PlayingStageData.CollectTargets[animitem.OrderIndex];
        
        if (endState == GameHeadNormalCharacter.CharacterAnimState.Sit)
        {
            // A character at the wait point only restores its sort order; a display character
            // becomes Sit and counts as seated.
            if (target.state == GameHeadNormalCharacter.UICharacterState.WalkToWaitPoint)
            {
                target.ResetSort();
            }
            else
            {
                target.state = GameHeadNormalCharacter.UICharacterState.Sit;
                target.ResetSort();
                m_characterCount++;
            }

            if (target.characterAnim != null)
            {
                target.characterAnim.PlayAnim(GameHeadNormalCharacter.CharacterAnimState.Idle1);
            }
        }
        else if (endState == GameHeadNormalCharacter.CharacterAnimState.FlyTag)
        {
            // FlyTag end: display characters launch their collect target fly.
            if (target.state != GameHeadNormalCharacter.UICharacterState.WalkToWaitPoint)
            {
                target.CollectTargetFly();
            }
        }
        else if (endState == GameHeadNormalCharacter.CharacterAnimState.SitMid)
        {
            // SitMid end: shows the count label and collect image, scales the image in, and lets
            // OnUpdate start the next queued move.
            if (target.state != GameHeadNormalCharacter.UICharacterState.WalkToWaitPoint)
            {
                ScreenObjects.Instance.MoveIn(target.numIndex);
                TweenScale ts = target.uiCollectImg.gameObject.GetComponent<TweenScale>();
                ts.enabled = true;
                ts.direction = AnimationOrTween.Direction.Forward;
                ts.ResetToBeginning();
                ts.PlayForward();
                ScreenObjects.Instance.MoveIn(target.uiCollectImgIndex);
                m_canCharacterMoving = true;
            }
        }
        else if (endState == GameHeadNormalCharacter.CharacterAnimState.Walk1)
        {
            if (target.state != GameHeadNormalCharacter.UICharacterState.WalkToWaitPoint)
            {
                // Only targets with CollectIndex 3 or higher get canCollect here, and they also
                // clear GameFlyEffect's waiting flag.
                if (collectData.CollectIndex > 2)
                {
                    target.canCollect = true;
                    GameFlyEffect.Instance.Waitting = false;
                }
            }
        }
        else if (endState == GameHeadNormalCharacter.CharacterAnimState.Victory)
        {
            // Victory chains straight into Walk2, whose end frees the display slot below.
            animitem.PlayAnim(GameHeadNormalCharacter.CharacterAnimState.Walk2);
        }
        else if (endState == GameHeadNormalCharacter.CharacterAnimState.Walk2)
        {
            target.state = GameHeadNormalCharacter.UICharacterState.Finished;
            target.BringToBack();

            //replace waitting
            StageData data = GameLogic.Singleton.PlayingStageData;
            // The first WaitToCollect target takes over the freed display slot; if none exists the
            // slot becomes null, which TrunToCharacter skips.
            data.DisplayCollects[collectData.DisplayIndex] =
                data.CollectTargets.FirstOrDefault(p => p.State == CollectState.WaitToCollect);
            if (data.DisplayCollects[collectData.DisplayIndex] != null)
            {
                // The replacement is marked Collecting, takes the slot index, starts unable to
                // collect, and is queued to walk in at speed 500.
                data.DisplayCollects[collectData.DisplayIndex].State = CollectState.Collecting;
                data.DisplayCollects[collectData.DisplayIndex].DisplayIndex = collectData.DisplayIndex;
                m_uiCollectTargets[data.DisplayCollects[collectData.DisplayIndex].CollectIndex].canCollect = false;
                m_moveQueue.Enqueue(new Vector2(collectData.DisplayIndex, 500));
            }

            // Block collect flags are refreshed after the display slots change.
            GameLogic.Singleton.RefreshBlockCollectFlag();

            // FinishedWalk overwrites Finished set above, and the collect image is scaled back
            // out.
            target.state = GameHeadNormalCharacter.UICharacterState.FinishedWalk;
            TweenScale ts = target.uiCollectImg.GetComponent<TweenScale>();
            ts.PlayReverse();

            if (GameUtil.IsStageFinish())
            {
                // The end window opens only when the stage is finished and this was the last
                // seated character, counted before the decrement below.
                if (m_characterCount == 1)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().ShowWindow();
                }
            }

            m_characterCount--;
            // Lowering the pass count lets later pass-card-point events reach 3 again and bring in
            // another waiting character.
            m_passCardPointCount--;
        }
        else if (endState == GameHeadNormalCharacter.CharacterAnimState.Failed)
        {
        }
    }

    public GameHeadNormalCharacter.UICharacterState GetCharacterAnimState(int collectindex)
    {
        return m_uiCollectTargets[collectindex].state;
    }

    /// <summary>
    /// Blocks further OnUpdate moves until the next SitMid, then places the character for one
    /// display slot using the layout for the current display count.
    /// </summary>
    public void TrunToCharacter(int emptyindex, float movespeed)
    {
        m_canCharacterMoving = false;

        StageData data = GameLogic.Singleton.PlayingStageData;

        int displaycount = data.DisplayCollects.Count;
        Vector3[] posOrDer = null;
        if (displaycount == 3)
        {
            posOrDer = m_3characterPos;
        }
        else if (displaycount == 2)
        {
            posOrDer = m_2characterPos;
        }
        else
        {
            posOrDer = m_1characterPos;
        }

        GameHeadNormalCollectTarget target = null;

        CollectData emptydata = data.DisplayCollects[emptyindex];
        // Empty or already collected slots are skipped, so a null replacement from OnPigStateEnd
        // does nothing.
        if (emptydata != null && emptydata.State != CollectState.Collected)
        {
            target = m_uiCollectTargets[emptydata.CollectIndex];
            target.trans.gameObject.SetActive(true);
            target.trans.LocalPositionY(posOrDer[emptyindex].y);
            if (target.state == GameHeadNormalCharacter.UICharacterState.None)
            {
                // A character that has not appeared yet starts off-screen, 200 units past half the
                // screen width.
                target.trans.LocalPositionX(BaseApplication.BaseSingleton.Width/2 + 200);
            }

            // Speed and Walk state are applied only when SetMoveToCollect accepts the move.
            if (target.characterAnim != null && target.characterAnim.SetMoveToCollect(posOrDer[emptyindex], emptyindex))
            {
                target.characterAnim.entranceSpeed = movespeed;
                target.state = GameHeadNormalCharacter.UICharacterState.Walk;
                target.BringToBack();
            }   
        }
    }

    /// <summary>
    /// Sends the first WaitToCollect target, if it has not appeared yet, from off-screen to the
    /// wait point at x 290 with slot index -1.
    /// </summary>
    void TrunToWait(float moveSpeed)
    {
        StageData data = GameLogic.Singleton.PlayingStageData;

        var endata = data.CollectTargets.FirstOrDefault(p => p.State == CollectState.WaitToCollect);

        if (endata != null && endata.State != CollectState.Collected)
        {
            GameHeadNormalCollectTarget target = m_uiCollectTargets[endata.CollectIndex];

            if (target.state == GameHeadNormalCharacter.UICharacterState.None)
            {
                target.trans.gameObject.SetActive(true);
                target.trans.LocalPositionX(BaseApplication.BaseSingleton.Width/2 + 200);
                target.trans.LocalPositionY(-30);
                if (
                    target.characterAnim != null && target.characterAnim.SetMoveToWait(new Vector3(290, -30, 0), -1))
                {
                    target.characterAnim.entranceSpeed = moveSpeed;
                    target.state = GameHeadNormalCharacter.UICharacterState.WalkToWaitPoint;
                    target.BringToBack();
                }
            }
        }
    }

    /// <summary>
    /// Normal stages only; every slot unloads its character, whether used or not.
    /// </summary>
    public void UnloadCharacter()
    {
        if (GameLogic.Singleton.PlayingStageData.GetStageType() != StageType.Normal)
        {
            return;
        }
        for (int i = 0; i < m_uiCollectTargets.Count; i++)
        {
            m_uiCollectTargets[i].UnloadCharacter();
        }
    }

    /// <summary>
    /// Each label shows the remaining count, CollectCount minus UICount (e.g. 5 - 2 shows "3"); the
    /// loop stops at the first index missing from either list.
    /// </summary>
    public override void DisplayTarget()
    {
        StageType stageType = GameLogic.Singleton.PlayingStageData.GetStageType();
        switch (stageType)
        {
            case StageType.Normal:
                for (int i = 0; i < m_uiCollectTargets.Count; i++)
                {
                    if (i < GameLogic.Singleton.PlayingStageData.CollectTargets.Count &&
                        i < GlobalVars.CurStageData.CollectTargets.Count)
                    {
                        var num = GlobalVars.CurStageData.CollectTargets[i].CollectCount -
                                  GameLogic.Singleton.PlayingStageData.CollectTargets[i].UICount;
                        m_uiCollectTargets[i].num.text = num.ToString();
                    }
                    else
                    {
                        break;
                    }
                }
                break;
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        DisplayTarget();

    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // No character updates or moves while the retry or stage info window is visible.
        if (UIRetry.IsVisible)
        {
            return;
        }
        if (UIStageInfo.IsVisible)
        {
            return;
        }

        StageType stageType = GameLogic.Singleton.PlayingStageData.GetStageType();
        switch (stageType)
        {
            case StageType.Normal:
                for (int i = 0; i < m_uiCollectTargets.Count; i++)
                {
                    if (i >= GameLogic.Singleton.PlayingStageData.CollectTargets.Count)
                    {
                        break;
                    }
                    
                    var collectTarget = m_uiCollectTargets[i];
                    if (collectTarget != null && collectTarget.characterAnim != null)
                    {
                        var data = GameLogic.Singleton.PlayingStageData.CollectTargets[i];

                        // A character that has finished its exit and waited for the board drop to
                        // end queues its display slot's replacement at speed 500, once.
                        if (collectTarget.state == GameHeadNormalCharacter.UICharacterState.FinishedWalk && collectTarget.WaittingDropEnd &&
                            GameLogic.Singleton.IsDropAnimEnd())
                        {
                            collectTarget.WaittingDropEnd = false;
                            m_moveQueue.Enqueue(new Vector2(data.DisplayIndex, 500));
                        }
                        if (collectTarget.characterAnim != null)
                        {
                            collectTarget.characterAnim.Update();
                        }
                    }
                }

                // At most one queued move starts per frame, and only while fewer characters sit
                // than CollectDisplayCount and the last arrival has reached SitMid.
                if (m_characterCount < GameLogic.Singleton.PlayingStageData.CollectDisplayCount &&
                    m_moveQueue.Count > 0 &&
                    m_canCharacterMoving)
                {
                    var index = m_moveQueue.Dequeue();
                    TrunToCharacter((int) index.x, index.y);
                }
                break;
        }
        
    }
    public override void Reset()
    {
        //重置相关运行时状态数据
        m_canCharacterMoving = false;
        WaittingNormalAnimCount = 0;

        m_moveQueue.Clear();
        m_characterCount = 0;
        m_passCardPointCount = 0;

        //重置界面动画
        m_normalboardEnd.enabled = false;//关闭结束动画
        m_normalboardEnd.onFinished.Clear();

        m_normalBoard.gameObject.SetActive(true);//显示
        m_normalBoard.localPosition = new Vector3(0f, 0f, 0f);//位置归0

        //界面显示变更 
        for (int i = 0; i < m_uiCollectTargets.Count; i++)
        {
            var item = m_uiCollectTargets[i];

            // All twelve slots, used or not, have their count label moved in and collect image
            // moved out and hidden; DisplayTarget then rewrites the labels.
            ScreenObjects.Instance.MoveIn(item.numIndex);
            ScreenObjects.Instance.MoveOut(item.uiCollectImgIndex);
            item.uiCollectFinished.gameObject.SetActive(false);
            item.SetCollectTargetImgActive(false);
        }

        DisplayTarget();
    }

    public override bool PlayFailedAnim()
    {
        return PlayNormalAnimFailed();
    }

    /// <summary>
    /// Returns false when victory/fail animations are disabled; otherwise plays Failed on each
    /// seated, collect-enabled character and returns true if any played.
    /// </summary>
    public bool PlayNormalAnimFailed()
    {
        if (!GameEnviroment.Instance.VictoryFailAnimation)
        {
            return false;
        }
        var flag = false;
        var varias = GameLogic.Singleton.PlayingStageData.CollectTargets;
        for (int i = 0; i < varias.Count && i < m_uiCollectTargets.Count; i++)
        {
            var varia = m_uiCollectTargets[i];

            if (varia.canCollect &&
                varia.state == GameHeadNormalCharacter.UICharacterState.Sit)
            {
                varia.characterAnim.PlayAnim(GameHeadNormalCharacter.CharacterAnimState.Failed);
                flag = true;
            }
        }
        return flag;
    }

    /// <summary>
    /// Every target flies in with the same -600 rotation and descending image depth (500, 499,
    /// ...); only target 0 carries the end callback, so tip images are re-laid out once when it
    /// lands.
    /// </summary>
    public override void FlyTarget()
    {
        ResetCollectTipImg();
        
		float rotateAngel = -600;
        int depth = 500;

        for (int index = 0; index < GameLogic.Singleton.PlayingStageData.CollectTargets.Count; index++)
        {

            Action endcall = FlyTargetEnd;

            m_uiCollectTargets[index].FlyFormStageTarget(rotateAngel, index == 0 ? endcall : null);

            m_uiCollectTargets[index].SetCollectTargetImgDepth(depth);
            depth--;
        }
    }
    void FlyTargetEnd()
    {
        ResetCollectTipImg();
    }

    public GameHead.UIGameHead GetUIWindow()
    {
        return this;
    }

    /// <summary>
    /// No bounds check: index must be one of the twelve slots.
    /// </summary>
    public bool CanCollect(int index)
    {
        return m_uiCollectTargets[index].canCollect;
    }

    /// <summary>
    /// Returns the slot's fly destination; index must be one of the twelve slots.
    /// </summary>
    public Transform GetAnimTrans(int index)
    {
        return m_uiCollectTargets[index].GetFlyTargetTrans();
    }
}
