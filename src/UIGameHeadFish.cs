/*
 * Drives the header of a fish-collecting stage: it shows how many fish are still needed, plays a
 * Spine cat whose animations chain into each other, and tweens the fish target and the cat board.
 * OnCreate caches the child components and subscribes OnCatAnimEvent to the cat's Spine events.
 * Each known event becomes the next PlayCatAnim call, which drops some transitions depending on
 * the animation already playing and sets GameFlyEffect.Instance.Waitting when the cat eats. Reset
 * plays Jump, and the jumpend event from that animation then brings in the target.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Spine.Unity;

public class UIGameHeadFish : GameHead.UIGameHead, IGameHeadFish
{
    public UIGameHeadFish()
    {
    }
    /// <summary>
    /// PlayCatAnim lowercases the string EnumHelper.GetEnumStr gives for a member and plays the
    /// Spine animation of that name. Its gating compares against the same lowercased names, so
    /// members must match the skeleton's animation names.
    /// </summary>
    public enum CatAnimState
    {
        Eat1,
        Eat2,
        Failed,
        Idle1,
        Idle2,
        Idle3,
        Idle4,
        Idle5,
        Idle6,
        Jump,
        Victory1
    }
    GameObject m_table;
    UILabel m_fishCount;
    TweenScale m_fishScale;
    TweenPosition m_fishPosition;
    Transform m_fishTrans;
    Transform m_catBoard;
    Transform m_catToFlyTrans;
    TweenPosition m_fishboardEnd;
    SkeletonAnimation m_catAnim;
    Animation m_fishAnim;
    UIPanel m_fishTargetPanel;
    /// <summary>
    /// Game time when CatEatFish1 last played, starting at 0; PlayCatAnim plays that sound at most
    /// once per 4 seconds.
    /// </summary>
    float lastEatFishTime;
    System.Random m_seed = new System.Random();

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return Anchor.Top;
    }
    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        m_table = UIToolkits.FindChild(mUIObject.transform, "Table").gameObject;
        m_fishCount = GetChildComponent<UILabel>("CollectFish");
        m_fishTrans = GetChildComponent<Transform>("Fish");
        m_fishScale = m_fishTrans.GetComponent<TweenScale>();
        m_fishPosition = m_fishTrans.GetComponent<TweenPosition>();
        m_catBoard = GetChildComponent<Transform>("CatBoard");
        m_fishboardEnd = GetChildComponent<TweenPosition>("CatBoard");
        m_catAnim = GetChildComponent<SkeletonAnimation>("Cat");
        m_catAnim.state.Event += OnCatAnimEvent;
        m_catToFlyTrans = GetChildComponent<Transform>("CatToFly");
        m_fishAnim = GetChildComponent<Animation>("Fish");
        m_fishTargetPanel = GetChildComponent<UIPanel>("Panel");
    }

    public override void OnShow()
    {
        base.OnShow();
        DisplayTarget();
    }

    /// <summary>
    /// 刷新目标数据 
    /// </summary>
    public override void DisplayTarget()
    {
        // Remaining is the stage's required count minus the count already shown, taken from the
        // first collect target only; e.g. 20 required and 7 shown gives 13.
        int target = GlobalVars.CurStageData.CollectTargets[0].CollectCount - GameLogic.Singleton.PlayingStageData.CollectTargets[0].UICount;
        m_fishCount.text = target.ToString();
    }

    void OnEat2End()
    {
        m_fishCount.gameObject.SetActive(false);
        TweenScale tweenScale = UIToolkits.FindComponent<TweenScale>(m_fishTrans, "Finished");
        tweenScale.gameObject.SetActive(true);
        ParticleSystem ps = UIToolkits.FindComponent<ParticleSystem>(m_fishTrans, "CollectFinish");
        ps.Play();

        //播放动画
        tweenScale.enabled = true;
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
        // The fish target scales 0.3 seconds after the badge tween starts, so the two effects are
        // staggered.
        Timer.AddDelayFunc(0.3f, () =>
        {
            m_fishScale.gameObject.SetActive(true);
            m_fishScale.enabled = true;
            m_fishScale.ResetToBeginning();
            m_fishScale.PlayForward();
        });
    }

    void ShowCatCollectTarget()
    {

        m_fishTrans.FindChild("Finished").gameObject.SetActive(false);
        m_fishTrans.FindChild("CollectFish").gameObject.SetActive(false);

        // The panel's sorting order is raised to 500 so the moving target draws above other panels
        // during the tween; ShowCatCollectTargetEnd puts it back to 0 and shows the number again.
        m_fishTargetPanel.sortingOrder = 500;
        m_fishPosition.gameObject.SetActive(true);
        m_fishPosition.enabled = true;
        m_fishPosition.ResetToBeginning();
        m_fishPosition.PlayForward();
        EventDelegate.Set(m_fishPosition.onFinished, ShowCatCollectTargetEnd);
    }


    void ShowCatCollectTargetEnd()
    {
        m_fishTargetPanel.sortingOrder = 0;
        m_fishTrans.FindChild("CollectFish").gameObject.SetActive(true);
    }

    /// <summary>
    /// 恢复初始状态
    /// </summary>
    public override void Reset()
    {
        // Returns the board to its start at (0,-15,0), undoing the tween PlayFishEndAnim plays.
        // That tween is disabled and its onFinished cleared so a pending HideTable callback cannot
        // fire after reset.
        m_catBoard.localPosition = new Vector3(0, -15, 0);
        m_fishboardEnd.enabled = false;
        m_fishboardEnd.onFinished.Clear();

        m_fishTrans.gameObject.SetActive(false);
        m_catAnim.Skeleton.SetToSetupPose();
        PlayCatAnim(CatAnimState.Jump, false);
        m_catBoard.gameObject.SetActive(true);
        m_catBoard.gameObject.SetActive(true);
        m_fishCount.gameObject.SetActive(true);
        UIToolkits.FindComponent<Transform>(m_fishTrans, "Finished").gameObject.SetActive(false);
        DisplayTarget();
    }

    void OnCatAnimEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (!Visible)
        {
            return;
        }
        string eventName = e.Data.name;
        // idle1end and idle2end share case 1, and idle3end and idle5end both lead to Idle4. A null
        // name or a name not in the map does nothing.
        System.Collections.Generic.Dictionary<string, int> eventIndexMap = new System.Collections.Generic.Dictionary<string, int>(9)
            {
                {  "eat2end",0 },
                {  "idle1end",1 },
                {  "idle2end",1 },
                {  "idle3end",2 },
                {  "idle5end",3 },
                {  "idle6end",4 },
                {  "jumpend",  5 },
                {  "jumpaudio",6 },
                {  "failedend",7 }
            };
        int eventIndex;
        if (eventName != null && eventIndexMap.TryGetValue(eventName, out eventIndex))
        {
            switch (eventIndex)
            {
                case 0:
                    // Acts only when no fly effects are pending; otherwise the cat keeps its
                    // current animation.
                    if (GameFlyEffect.Instance.GetWaittingCount() == 0)
                    {
                        // Victory needs a finished stage and a remaining count of zero, computed
                        // as in DisplayTarget. E.g. 20 required and 20 shown gives 0, which plays
                        // the finished badge and a looped Victory1.
                        if (GameUtil.IsStageFinish() && GlobalVars.CurStageData.CollectTargets[0].CollectCount - GameLogic.Singleton.PlayingStageData.CollectTargets[0].UICount == 0)
                        {
                            OnEat2End();
                            PlayCatAnim(CatAnimState.Victory1, true);
                        }
                        else
                        {
                            PlayCatAnim(CatAnimState.Idle1, true);
                        }
                    }
                    break;
                case 1:
                    // Next(1, 4) returns 1, 2 or 3, so Idle1 is chosen one time in three and Idle2
                    // otherwise.
                    if (m_seed.Next(1, 4) == 1)
                    {
                        PlayCatAnim(CatAnimState.Idle1, true);
                    }
                    else
                    {
                        PlayCatAnim(CatAnimState.Idle2, true);
                    }
                    break;
                case 2:
                    PlayCatAnim(CatAnimState.Idle4, true);
                    break;
                case 3:
                    PlayCatAnim(CatAnimState.Idle4, true);
                    break;
                case 4:
                    // Sets the hide wait to 1 before Eat1. PlayCatAnim raises it to 2 only when
                    // idle4 is playing, and here idle6 is the current animation.
                    GameFlyEffect.fishToHideWaitTime = 1;
                    PlayCatAnim(CatAnimState.Eat1, true);
                    break;
                case 5:
                    ShowCatCollectTarget();
                    PlayCatAnim(CatAnimState.Idle1, true);
                    break;
                case 6:
                    AudioController.Play("CatPlayIn");
                    break;
                case 7:
                    break;
            }
        }
    }

    public void PlayFishEndAnim(Action callback)
    {
        m_fishboardEnd.enabled = true;
        m_fishboardEnd.ResetToBeginning();
        m_fishboardEnd.PlayForward();
        m_fishboardEnd.onFinished.Clear();
        // The callback is nulled after its first run, so a repeated onFinished cannot call it
        // twice; a null callback is allowed.
        EventDelegate.Set(m_fishboardEnd.onFinished, () =>
        {
            if (callback != null)
            {
                callback();
            }
            callback = null;
        });
    }

    public void PlayCatAnim(CatAnimState state, bool loop = true)
    {
        string crutAnim = string.Empty;
        if (m_catAnim.state != null)
        {
            crutAnim = m_catAnim.AnimationName;
        }
        string animname = EnumHelper.GetEnumStr(state).ToLower();
        // Idle5 may only follow idle4, and Idle4 may only follow idle3 or idle5; other requests
        // for them return with nothing changed. If the cat has no state, crutAnim stays empty, so
        // both are dropped.
        if (state == CatAnimState.Idle5)
        {
            if (crutAnim != "idle4")
            {
                return;
            }
        }
        if (state == CatAnimState.Idle4)
        {
            if (crutAnim != "idle3" && crutAnim != "idle5")
            {
                return;
            }
        }
        if (state == CatAnimState.Eat1)
        {
            // Eating while idle4 plays switches to the idle6 animation with a hide wait of 2. The
            // state stays Eat1, so Waitting and the eat sound still apply, and idle6end later
            // requests Eat1 again.
            if (crutAnim == "idle4")
            {
                 GameFlyEffect.fishToHideWaitTime = 2;
                animname = EnumHelper.GetEnumStr(CatAnimState.Idle6).ToLower();
            }
        }
        if (state == CatAnimState.Idle3 && crutAnim == "idle4")
        {
            return;
        }
        if (state == CatAnimState.Eat1)
        {
            GameFlyEffect.Instance.Waitting = true;
        }
        else if (state == CatAnimState.Eat2)
        {
            GameFlyEffect.Instance.Waitting = false;
        }
        if (state == CatAnimState.Victory1)
        {
            m_catAnim.timeScale =1.5f;
        }
        else
        {
            m_catAnim.timeScale = 1;
        }
        // Resets skin and pose and clears track 0 so the new animation starts from the setup pose;
        // Update then applies it at once.
        m_catAnim.Skeleton.SetSkin("default");
        m_catAnim.Skeleton.SetToSetupPose();
        m_catAnim.state.ClearTrack(0);
        m_catAnim.state.SetAnimation(0, animname, loop);
        m_catAnim.Update();
        
        //音效
        if (state == CatAnimState.Failed)
        {
            AudioController.Play("CatFaile");
        }
        else if (state == CatAnimState.Idle3)
        {
            AudioController.Play("CatIdle");
        }
        else if (state == CatAnimState.Idle5)
        {
            AudioController.Play("CatLookGame");
        }
        else if (state == CatAnimState.Eat1)
        {
            // E.g. with the last eat sound at 10.0s, an eat at 13.5s is silent, while one at 14.5s
            // plays the sound and becomes the new mark.
            if (Timer.GetGameTimeSinceStartUp() - lastEatFishTime > 4)
            {
                AudioController.Play("CatEatFish1");
                lastEatFishTime = Timer.GetGameTimeSinceStartUp();
            }
        }
    }

    public override void RestAnimToIdel()
    {
        PlayCatAnim(CatAnimState.Idle1, true);
    }

    public override void HideTable(Action callback = null)
    {
        PlayFishEndAnim(callback);
    }

    public override void SetTableY(float y)
    {
        m_table.LocalPositionY(y);
        // When |y| is at most 180 the cat board shrinks to 0.7 and the partial end animation
        // loads; otherwise the board is full size and the full one loads. E.g. y = -150 picks the
        // partial set and y = -200 the full set.
        if (Math.Abs(y) <= 180)
        {
            m_catBoard.localScale = new Vector3(0.7f, 0.7f, 1f);
            UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().LoadPartAnim();
        }
        else
        {
            m_catBoard.localScale = new Vector3(1f, 1f, 1f);
            UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().LoadFullAnim();

        }
    }

    public override bool PlayFailedAnim()
    {
        PlayCatAnim(CatAnimState.Failed, false);
        return true;
    }

    public Transform GetFishTrans()
    {
        return m_catToFlyTrans;
    }

    public void PlayFishAnim()
    {
        // Rewinds first so the clip restarts from its beginning even if it is still playing.
        m_fishAnim.Rewind();
        m_fishAnim.Play();
    }

    public GameHead.UIGameHead GetUIWindow()
    {
        return this;
    }
}
