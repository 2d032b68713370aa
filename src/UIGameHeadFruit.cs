/*
 * Drives the header of a fruit-collecting stage with a Spine bear: it shows how many gifts are
 * still needed, slides the bear in, reacts to collected items and tweens the target and the board.
 * OnCreate caches the children, places the bear off-screen to the right and subscribes
 * OnBearAnimEvent. OnUpdate then walks the bear to x = 0, and animation events chain Walk2, Walk3
 * and the reveal of the target. Callers add to m_eatfruitCount with IncreaseFruitCount, and each
 * Collect1 event spends one. PlayBearAnim raises or lowers GameFlyEffect.Instance.Waitting around
 * collecting, and Reset restores the entry state.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Spine.Unity;

public class UIGameHeadFruit : GameHead.UIGameHead, IGameHeadFruit
{
    public UIGameHeadFruit()
    {
    }
    public enum BearAnimState
    {
        Collect1,
        Collect2,
        Collect3,
        Failed,
        Idle1,
        Idle2,
        Victory1,
        Victory2,
        Walk1,
        Walk2,
        Walk3
    }
    GameObject m_table;
    UILabel m_giftCount;
    TweenPosition m_giftboardEnd;
    Animation m_bearCollectAnim;
    SkeletonAnimation m_bearAnim;
    Transform m_bearBoard;
    Transform m_bearToFlyTrans;
    TweenScale m_fruitTarget;
    /// <summary>
    /// Items still to be eaten: IncreaseFruitCount adds one, each Collect1 event removes one, and
    /// Reset sets it to zero.
    /// </summary>
    public int m_eatfruitCount = 0;
    System.Random m_seed = new System.Random();
    /// <summary>
    /// Set once the entry sound has played, so OnUpdate plays it only once per entry; Reset clears
    /// it.
    /// </summary>
    bool m_haplayBearInAudio = false;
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
        m_giftCount = GetChildComponent<UILabel>("CollectGift");
        m_bearCollectAnim = GetChildComponent<Animation>("Gift");
        m_fruitTarget = GetChildComponent<TweenScale>("Gift");
        m_bearBoard = GetChildComponent<Transform>("BearBoard");
        m_giftboardEnd = GetChildComponent<TweenPosition>("BearBoard");
        m_bearToFlyTrans = GetChildComponent<Transform>("BearToFly");
        m_bearAnim = GetChildComponent<SkeletonAnimation>("Bear");
        m_bearAnim.state.Event += OnBearAnimEvent;
        // Places the bear 200 units past half the screen width, off to the right, which is where
        // OnUpdate slides it in from.
        m_bearAnim.transform.LocalPositionX(BaseApplication.BaseSingleton.Width / 2 + 200);
    }

    public override void OnShow()
    {
        base.OnShow();
        DisplayTarget();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The bear stays where it is while a retry, stage info or bird hat window is visible.
        if (UIWindowManager.Singleton.IsVisible<UIRetry>())
        {
            return;
        }
        if (UIWindowManager.Singleton.IsVisible<UIStageInfo>())
        {
            return;
        }
        if (UIBirdHat.IsVisible())
        {
            return;
        }
        float posx = m_bearAnim.transform.localPosition.x;
        if (posx > 0)
        {
            // Moves the bear left at 300 units per second and clamps at 0. At 60 fps that is about
            // 5 units a frame, so from x = 560 it arrives in under 2 seconds.
            float x = Mathf.Max(m_bearAnim.transform.localPosition.x - 300 * Time.deltaTime, 0f);
            m_bearAnim.transform.LocalPositionX(x);
            // Because of the clamp, x lands exactly on 0, so Walk2 starts once; after that posx is
            // no longer above 0 and this block stops running.
            if (m_bearAnim.transform.localPosition.x == 0)
            {
                PlayBearAnim(BearAnimState.Walk2);
            }
            // Plays the entry sound once the bear is within 250 units of its spot.
            if (x.ToInt() < 250 && !m_haplayBearInAudio)
            {
                AudioController.Play("BearPlayIn");
                m_haplayBearInAudio = true;
            }
        }
    }

    public void PlayBearAnim()
    {
        // Plays the legacy Animation on the Gift object; the Spine bear is driven by the overload
        // that takes a state.
        m_bearCollectAnim.Rewind();
        m_bearCollectAnim.Play();
    }

    public Transform GetBearTrans()
    {
        return m_bearToFlyTrans;
    }

    public void PlayBearEndAnim(Action callback)
    {
        m_giftboardEnd.enabled = true;
        m_giftboardEnd.enabled = true;
        m_giftboardEnd.ResetToBeginning();
        m_giftboardEnd.PlayForward();
        UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().StopFruit();
        EventDelegate.Set(m_giftboardEnd.onFinished, () =>
        {
            // The handler clears itself and nulls the callback, so the callback runs at most once;
            // a null callback is allowed.
            m_giftboardEnd.onFinished.Clear();
            if (callback != null)
            {
                callback();
            }
            callback = null;
        });
    }

    public override void HideTable(Action callback = null)
    {
        PlayBearEndAnim(callback);
    }

    /// <summary>
    /// 刷新目标数据
    /// </summary>
    public override void DisplayTarget()
    {
        int target = GlobalVars.CurStageData.CollectTargets[0].CollectCount - (GameLogic.Singleton.PlayingStageData.CollectTargets[0]).UICount;
        m_giftCount.text = target.ToString();
        // At zero remaining (e.g. 15 required and 15 shown), the number is hidden and the Finished
        // badge pops with its particle burst.
        if (target == 0)
        {
            m_giftCount.gameObject.SetActive(false);
            TweenScale tweenScale = UIToolkits.FindComponent<TweenScale>(m_fruitTarget.transform, "Finished");
            tweenScale.gameObject.SetActive(true);
            ParticleSystem ps = UIToolkits.FindComponent<ParticleSystem>(m_fruitTarget.transform, "CollectFinish");
            ps.Play();
            tweenScale.enabled = true;
            tweenScale.ResetToBeginning();
            tweenScale.PlayForward();
        }
    }

    void ShowBearCollectTarget(bool bshow)
    {
        float delayTime = 0;
        if (!bshow)
        {
            // Hiding plays the badge effect, then shrinks the target from full size to zero after
            // 0.3 seconds. Showing hides the badge and grows the target from zero to full at once.
            m_fruitTarget.from = new Vector3(1, 1, 1);
            m_fruitTarget.to = new Vector3(0, 0, 0);
            TweenScale tweenScale = UIToolkits.FindComponent<TweenScale>(m_fruitTarget.transform, "Finished");
            tweenScale.gameObject.SetActive(true);
            ParticleSystem ps = UIToolkits.FindComponent<ParticleSystem>(m_fruitTarget.transform, "CollectFinish");
            ps.Play();
            tweenScale.enabled = true;
            tweenScale.ResetToBeginning();
            tweenScale.PlayForward();
            delayTime = 0.3f;
        }
        else
        {
            m_fruitTarget.from = new Vector3(0, 0, 1);
            m_fruitTarget.to = new Vector3(1, 1, 1);
            UIToolkits.FindComponent<Transform>(m_fruitTarget.transform, "Finished").gameObject.SetActive(false);
        }
        if (delayTime > 0)
        {
            Timer.AddDelayFunc(delayTime, () =>
            {
                m_fruitTarget.gameObject.SetActive(true);
                m_fruitTarget.direction = AnimationOrTween.Direction.Forward;
                m_fruitTarget.ResetToBeginning();
                m_fruitTarget.enabled = true;
                m_fruitTarget.PlayForward();
                // Both paths end by asking GameLogic to scale the blocks of gift color.
                GameLogic.Singleton.PlayScaleBlockByColor(TBlockColor.Gift);
            });
        }
        else
        {
            m_fruitTarget.gameObject.SetActive(true);
            m_fruitTarget.direction = AnimationOrTween.Direction.Forward;
            m_fruitTarget.ResetToBeginning();
            m_fruitTarget.enabled = true;
            m_fruitTarget.PlayForward();
            GameLogic.Singleton.PlayScaleBlockByColor(TBlockColor.Gift);
        }
    }
    /// <summary>
    /// 恢复初始状态
    /// </summary>
    public override void Reset()
    {
        m_haplayBearInAudio = false;
        m_eatfruitCount = 0;
        m_eatfruitCount = 0;
        // Returns the board to the origin, disables its leave tween and clears its handler so an
        // earlier HideTable callback cannot fire.
        m_bearBoard.localPosition = new Vector3(0, 0, 0);
        m_giftboardEnd.enabled = false;
        m_giftboardEnd.onFinished.Clear();
        m_bearBoard.gameObject.SetActive(true);
        m_giftCount.gameObject.SetActive(true);
        DisplayTarget();

        // Restarts the entry with a looped Walk1 at the off-screen x, and hides the target until
        // the Walk3 event shows it.
        PlayBearAnim(BearAnimState.Walk1, true);
        m_bearAnim.transform.LocalPositionX(BaseApplication.BaseSingleton.Width / 2 + 200);
        m_fruitTarget.gameObject.SetActive(false);
    }

    void OnBearAnimEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (!Visible)
        {
            return;
        }
        try
        {
            // Switches on the name of the animation now on the track, not on the event's own name.
            // The first letter is uppercased to match a member, e.g. collect2 becomes Collect2.
            // Anything thrown here is caught and ignored.
            string eventName = TypeExtend.ToFirstUper(state.GetCurrent(trackIndex).Animation.name);
            switch (EnumHelper.GetEnum<BearAnimState>(eventName))
            {
                case BearAnimState.Collect1:
                    {
                        // E.g. with two items counted, the first Collect1 event leaves 1 and plays
                        // Collect3, and the next leaves 0 and plays Collect2.
                        m_eatfruitCount--;
                        if (m_eatfruitCount == 0)
                        {
                            PlayBearAnim(BearAnimState.Collect2);
                        }
                        else
                        {
                            PlayBearAnim(BearAnimState.Collect3);
                        }

                    }
                    break;
                case BearAnimState.Collect2:
                    {
                        PlayBearAnim(BearAnimState.Idle1, true);
                    }
                    break;
                case BearAnimState.Idle1:
                case BearAnimState.Idle2:
                    {
                        // Next(1, 4) yields 1, 2 or 3, so Idle1 is picked one time in three.
                        if (m_seed.Next(1, 4) == 1)
                        {
                            PlayBearAnim(BearAnimState.Idle1, true);
                        }
                        else
                        {
                            PlayBearAnim(BearAnimState.Idle2, true);
                        }
                    }
                    break;
                case BearAnimState.Failed:
                    break;
                case BearAnimState.Walk2:
                    {
                        // Walk2 leads to Walk3, and Walk3 then shows the target and settles the
                        // bear into Idle1.
                        PlayBearAnim(BearAnimState.Walk3);
                    }
                    break;
                case BearAnimState.Walk3:
                    {
                        ShowBearCollectTarget(true);
                        PlayBearAnim(BearAnimState.Idle1);
                    }
                    break;
                case BearAnimState.Victory1:
                    {
                       
                        ShowBearCollectTarget(false);
                        PlayBearAnim(BearAnimState.Victory2, true);
                    }
                    break;
            }
        }
        catch (Exception)
        {

        }
    }

    public void PlayBearAnim(BearAnimState state, bool loop = false)
    {
        if (state == BearAnimState.Walk1)
        {
            // Walk1, the slide-in walk, plays at double speed; every other state plays at normal
            // speed.
            m_bearAnim.timeScale = 2;
        }
        else
        {
            m_bearAnim.timeScale = 1;
        }
        string animname = EnumHelper.GetEnumStr(state).ToLower();
        // Resets skin, pose and track 0 before setting the new animation, and Update applies it at
        // once. Loop defaults to false, so most states play once.
        m_bearAnim.Skeleton.SetSkin("default");
        m_bearAnim.Skeleton.SetToSetupPose();
        m_bearAnim.state.ClearTrack(0);
        m_bearAnim.state.SetAnimation(0, animname, loop);
        m_bearAnim.Update();
        if (state == BearAnimState.Collect1)
        {
            AudioController.Play("CollectFruit1");
            // Waitting is raised for Collect1 and lowered by Collect2, Collect3 and Idle1.
            GameFlyEffect.Instance.Waitting = true;
        }
        else if (state == BearAnimState.Collect2)
        {
            GameFlyEffect.Instance.Waitting = false; 
            // The finishing sound plays only when no fly effects are still pending.
            if(GameFlyEffect.Instance.GetWaittingCount()==0)
            { 
                AudioController.Play("CollectFruit2");
            }
           
        }
        else if (state == BearAnimState.Collect3)
        {
            GameFlyEffect.Instance.Waitting = false;
        }
        else if (state == BearAnimState.Idle1)
        {
            GameFlyEffect.Instance.Waitting = false;
        }
        else if (state == BearAnimState.Victory2)
        {
            AudioController.Play("BearWin");
        }
        else if (state == BearAnimState.Failed)
        {
            AudioController.Play("BearFaile");
        }
    }

    public override bool PlayFailedAnim()
    {
        PlayBearAnim(BearAnimState.Failed);
        return true;
    }

    public override void RestAnimToIdel()
    {
        PlayBearAnim(BearAnimState.Idle1);
    }

    public override void SetTableY(float y)
    {
        m_table.LocalPositionY(y);
        // The end animation is partial when |y| is at most 180 (e.g. y = -120) and full beyond
        // that (e.g. y = -240).
        if (Math.Abs(y) <= 180)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().LoadPartAnim();
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().LoadFullAnim();
        }
    }

    public GameHead.UIGameHead GetUIWindow()
    {
        return this;
    }

    public void IncreaseFruitCount()
    {
        m_eatfruitCount++;
    }
}
