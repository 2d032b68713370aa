/*
 * Runs the boss-stage header: an HP bar with a percentage, a Spine boss animation, pooled hit
 * effects and up to four collect-target icons. Reset sets up the board and starts PlayIn, and from
 * then on Spine events (such as "HitToCryEnd") reach OnBossState_Event, which picks the next
 * animation and so keeps the chain going. OnUpdate eases the displayed HP toward the boss's real
 * HP every frame. PlayBossHertEffect takes hit effects from a pool that refills when each effect's
 * track ends, and OnHide destroys the whole pool.
 */
using UnityEngine;
using Spine;
using Animation = UnityEngine.Animation;
using System;
using System.Collections.Generic;
using Random = System.Random;
using Object = UnityEngine.Object;
using System.Linq;
using static GameHead;
using Spine.Unity;

public class UIGameHeadBoss : UIGameHeadBossBase, IGameHeadBoss
{
    /// <summary>
    /// One flag per hit direction (0 left, 1 front, 2 mirrored left), marking directions already
    /// used while effects play; cleared when the last active effect ends and on hide.
    /// </summary>
    private bool[] m_randBossHitPosition = new bool[3];
    /// <summary>
    /// One generator shared by the idle choice and the hit effect's scale, direction and offset.
    /// </summary>
    private Random m_seed = new Random();

    private UISprite[] m_bossCollects = new UISprite[4];

    /// <summary>
    /// Names double as Spine animation names through GetEnumStr and as event names with "End"
    /// removed, so renaming a member breaks both lookups.
    /// </summary>
    public enum BossAnimState
    {
        CryToIdle,  //CryToIdle->Idle1
        Die,
        Failed,
        Fire,
        HitToCry, //HitToCry->CryToIdle
        HitToMegrim, //HitToMegrim->MegrimIdle
        Idle1,
        Idle2,
        MegrimIdle,
        MegrimToIdle,
        PlayIn, //PlayIn->idle
        Sing,
        UseSkill,
        UseSkillImg,
    }

    Transform m_bossBoard;
    Transform m_bossHpTrans;
    Transform m_bossToFlyTrans;
    TweenPosition m_bossboardEnd;
    UISprite m_bossHp;
    SkeletonAnimation m_bossSpAnim;
    UILabel m_hpPercent;
    GameObject m_table;

    ParticleSystem m_bossHitEffect1;
    SkeletonAnimation m_bossHitEffect2;
    Animation m_bossAnim;
    
    /// <summary>
    /// Cloned hit effects move from the in-use list to the available list when their track ends;
    /// the template m_bossHitEffect2 is in neither list.
    /// </summary>
    List<SkeletonAnimation> m_usingBossHitEffect = new List<SkeletonAnimation>();
    List<SkeletonAnimation> m_availableBossHitEffect = new List<SkeletonAnimation>();

    /// <summary>
    /// Displayed HP, eased toward the boss's real HP in OnUpdate.
    /// </summary>
    float m_bossCurHp;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        m_table = UIToolkits.FindChild(mUIObject.transform, "Table").gameObject;
        m_bossBoard = GetChildComponent<Transform>("BossBoard");
        m_bossboardEnd = GetChildComponent<TweenPosition>("BossBoard");
        m_bossHpTrans = GetChildComponent<Transform>("HpTrans");
        m_bossHp = GetChildComponent<UISprite>("BossHp");
        m_bossSpAnim = GetChildComponent<SkeletonAnimation>("Boss");
        // The event handler drives every automatic animation transition.
        m_bossSpAnim.state.Event += OnBossState_Event;
        m_hpPercent = GetChildComponent<UILabel>("HpPercent");
        m_hpPercent.text = "100%";

        m_bossskillImg = GetChildComponent<TweenAlpha>("BossSkillImg");

        m_bossToFlyTrans = GetChildComponent<Transform>("BossToFly");
        
        m_bossHitEffect1 = GetChildComponent<ParticleSystem>("BossHitEffect");
        m_bossHitEffect2 = GetChildComponent<SkeletonAnimation>("BossHitEffect2");
        // The template stays hidden; only clones made in GetBossHitBombEffect are played.
        m_bossHitEffect2.gameObject.SetActive(false);

        m_bossAnim = GetChildComponent<Animation>("Boss");

        for (int i = 0; i < 4; ++i)
        {
            m_bossCollects[i] = GetChildComponent<UISprite>("BossCollect"+(i + 1));
        }
    }
    
    public override void OnShow()
    {
        base.OnShow();
        DisplayTarget();

        // Icons stay hidden until FlyTarget's flights reach them.
        for (int i = 0; i < 4; ++i)
        {
            m_bossCollects[i].gameObject.SetActive(false);
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // While any of these windows is visible, both the HP easing and UpdateTimeBomb are skipped
        // for the frame.
        if (UIWindowManager.Singleton.IsVisible("UIRetry"))
            return;

        if (UIWindowManager.Singleton.IsVisible("UIStageInfo"))
            return;

        if (UIBirdHat.IsVisible())
        {
            return;
        }

        if (GlobalVars.CurStageData.Boss != null)
        {
            var boss = GameLogic.Singleton.PlayingStageData.Boss; 
            var curHp = boss.BossHp;
            // Moves a fraction deltaTime*5 of the gap each frame: with a displayed 100, a real 60
            // and a deltaTime of 0.02, the result is 100 + (60-100)*0.1 = 96.
            m_bossCurHp = Mathf.Lerp(m_bossCurHp, boss.BossHp, Time.deltaTime * 5);

            // The bar is updated only while the displayed value differs from the real one and the
            // boss has lost HP against the stage's starting HP.
            if (m_bossCurHp != curHp && boss.BossHp != GlobalVars.CurStageData.Boss.BossHp)
            {
                // Fraction of the stage's starting HP; Mathf.Lerp(0,1,f) clamps it to 0..1 for the
                // fill.
                var bossF = m_bossCurHp / GlobalVars.CurStageData.Boss.BossHp;
                if (m_bossHp != null)
                {
                    m_bossHp.fillAmount = Mathf.Lerp(0,1, bossF);
                    var percent = (m_bossCurHp / GlobalVars.CurStageData.Boss.BossHp * 100).ToInt();
					// Keeps 1% on screen while the boss still has HP left, so a nearly beaten boss
					// does not read 0%.
					if (percent == 0 && boss.BossHp > 0)
						percent = 1;
                    m_hpPercent.text = percent + "%";
                }
            }
        }

        UpdateTimeBomb();
    }

    public override void OnHide()
    {
        base.OnHide();
        HideSkillImg();

        // Destroys every clone, both in use and available, and empties both lists so the next show
        // builds a fresh pool; the template is not destroyed.
        for (int i = 0; i < m_usingBossHitEffect.Count; i++)
        {
            Object.Destroy(m_usingBossHitEffect[i].gameObject); 
        }

        for (int i = 0; i < m_availableBossHitEffect.Count; i++)
        {
            Object.Destroy(m_availableBossHitEffect[i].gameObject);
        }

        m_usingBossHitEffect.Clear();
        m_availableBossHitEffect.Clear();

        for (int i = 0; i < m_randBossHitPosition.Length; i++)
        {
            m_randBossHitPosition[i] = false;
        }
    }

    public override void Reset()
    {
        m_isBossUseTimeBomb = false;
        m_hpPercent.text = "100%";
        m_bossHp.fillAmount = 1;
        // DisplayTarget, called from OnShow, overwrites this with the boss's actual HP.
        m_bossCurHp = 100;
        m_bossBoard.localPosition = new Vector3(0, 0, 0);
        m_bossboardEnd.enabled = false;
        m_bossboardEnd.onFinished.Clear();
        m_bossHpTrans.gameObject.SetActive(true);
        m_bossBoard.gameObject.SetActive(true);
        m_bossHp.fillAmount = 1;

        for (int i = 0; i < 4; ++i)
        {
            // Only slots below the collect-target count get a sprite name; later slots keep
            // whatever they had.
            if (i < GameLogic.Singleton.PlayingStageData.CollectTargets.Count)
            {
                m_bossCollects[i].spriteName = "Collectccard" + GameLogic.Singleton.PlayingStageData.CollectTargets[i].BlockColor.ToInt();
            }
        }

        // Starts the chain PlayIn → Idle1 → random idles through the event handler.
        PlayBossAnim(BossAnimState.PlayIn);
    }

    public override void SetTableY(float y)
    {
        m_table.LocalPositionY(y);

        // For |y| up to 180 the board shrinks to 0.7 and the end window is told to load its part
        // animation; beyond that it gets full scale and the full animation.
        if (System.Math.Abs(y) <= 180)
        {
            m_bossBoard.localScale = new Vector3(0.7f, 0.7f, 1);
            UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().LoadPartAnim();
        }
        else
        {
            m_bossBoard.localScale = new Vector3(1, 1, 1);
            UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().LoadFullAnim();
        }
    }
    //播放Boss死亡动画
    public void PlayBossDeadAnim(Action callback)
    {
        // Hides the HP bar and replays the board tween from its start.
        m_bossHpTrans.gameObject.SetActive(false);

        m_bossboardEnd.enabled = true;
        m_bossboardEnd.ResetToBeginning();
        m_bossboardEnd.PlayForward();

        // Clearing, then Set, leaves exactly this handler; nulling the captured callback
        // afterwards means a later finish of the same tween does not call it again.
        m_bossboardEnd.onFinished.Clear();
        EventDelegate.Set(m_bossboardEnd.onFinished, () =>
        {
            if (callback != null)
                callback(); callback = null;
        });
    }

    public override void HideTable(Action callback = null)
    {
        // If the boss is already Dead, nothing plays and the callback is not invoked.
        if (GameLogic.Singleton.PlayingStageData.Boss.State != BossState.Dead)
        {
            PlayBossDeadAnim(callback);
        }
    }

    void OnBossState_Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        var boss = GameLogic.Singleton.PlayingStageData.Boss;
        // Strips "End" from the event name, so "HitToCryEnd" becomes HitToCry.
        BossAnimState eventState = EnumHelper.GetEnum<BossAnimState>(e.Data.Name.Replace("End", string.Empty));
        switch(eventState)
        {
            case BossAnimState.CryToIdle:
                {
                    // After crying the boss returns to looping Idle1, unless it has died
                    // meanwhile.
                    if (GameLogic.Singleton.PlayingStageData.Boss.State != BossState.Dead)
                    {
                        PlayBossAnim(BossAnimState.Idle1, true);
                    }

                    break;
                }
            case BossAnimState.Die:
                {
                    // Slides the board out first, then opens the end animation window.
                    PlayBossDeadAnim(() =>
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().ShowWindow();
                    });
                    break;
                }
            case BossAnimState.Failed:
                {
                    break;
                }
            case BossAnimState.Fire:
                {
                    if (e.Data.name == "FireEnd1")
                    {
                        PlayBossAnim(BossAnimState.Idle1, true);
                    }
                    else if (e.Data.name == "FireEnd")
                    {
                        // "FireEnd" plays the skill sound and fades the skill image back out; once
                        // the fade finishes, the image is hidden and the game applies the boss
                        // skill.
                        AudioController.Play("BossUseSkill");
                        m_bossskillImg.PlayReverse();
                        EventDelegate.Set(m_bossskillImg.onFinished, () =>
                        {
                            m_bossskillImg.gameObject.SetActive(false);
                            GameLogic.Singleton.BossUseSkill();
                        });
                    }

                    break;
                }
            case BossAnimState.UseSkillImg:
                {
                        SetBossSkillImage(boss);
                        break;
                    
                }
            case BossAnimState.HitToCry:
                {
                    // Ends the hit reaction and releases the Hitting state so the boss counts as
                    // Normal again.
                    PlayBossAnim(BossAnimState.CryToIdle);

                    BossState state1 = GameLogic.Singleton.PlayingStageData.Boss.State;
                    if (state1 == BossState.Hitting)
                    {
                        GameLogic.Singleton.PlayingStageData.Boss.State = BossState.Normal;
                    }

                    break;
                }
            case BossAnimState.HitToMegrim:
                {
                    PlayBossAnim(BossAnimState.MegrimIdle, true);
                    break;
                }
            case BossAnimState.Idle1:
            case BossAnimState.Idle2:
                {
                    // Next(1,4) yields 1, 2 or 3, so Idle1 is chosen one time in three and Idle2
                    // two times in three on each idle end event.
                    if (m_seed.Next(1, 4) == 1)
                        PlayBossAnim(BossAnimState.Idle1, true);
                    else
                        PlayBossAnim(BossAnimState.Idle2, true);

                    break;
                }
            case BossAnimState.MegrimIdle:
                {

                    break;
                }
            case BossAnimState.MegrimToIdle:
                {

                    break;
                }
            case BossAnimState.PlayIn:
                {
                    PlayBossAnim(BossAnimState.Idle1);
                    break;
                }
            case BossAnimState.Sing:
                {

                    break;
                }
            case BossAnimState.UseSkill:
            	{
            		PlayBossAnim(BossAnimState.Sing, true);
                    break;
                }
        }
    }
    //播放动画
    public void PlayBossAnim(BossAnimState state, bool loop = false)
    {
        // Every change resets the skin, setup pose and track 0, so nothing from the previous
        // animation remains; Update applies the new pose at once.
        m_bossSpAnim.Skeleton.SetSkin("default");
        m_bossSpAnim.Skeleton.SetToSetupPose();
        m_bossSpAnim.state.ClearTrack(0);
        m_bossSpAnim.state.SetAnimation(0, state.GetEnumStr(), loop);
        m_bossSpAnim.Update();

        // Only these states play a sound; Sing, like the states not listed, plays none.
        switch(state)
        {
            case BossAnimState.PlayIn:
                {
                    AudioController.Play("BossPlayIn");
                    break;
                }
            case BossAnimState.Die:
                {
                    AudioController.Play("BossDead");
                    break;
                }
            case BossAnimState.Failed:
                {
                    AudioController.Play("BossFaile");
                    break;
                }
            case BossAnimState.HitToMegrim:
                {
                    AudioController.Play("BossMegrim");
                    break;
                }
            case BossAnimState.UseSkill:
                {
                    AudioController.Play("BossSing");
                    break;
                }
            case BossAnimState.Sing:
                {
                    break;
                }
        }
    }

    public override void RestAnimToIdel()
    {
        PlayBossAnim(BossAnimState.Idle1);
    }

    public override bool PlayFailedAnim()
    {
        PlayBossAnim(BossAnimState.Failed);
        return true;
    }
     
    public override void DisplayTarget()
    {
        m_bossCurHp = GameLogic.Singleton.PlayingStageData.Boss.BossHp;
    }

    public Transform GetBossTrans()
    {
        return m_bossToFlyTrans;
    }

    public Transform GetBossSkillTrans()
    {
        return m_bossToFlyTrans;
    }

    SkeletonAnimation GetBossHitBombEffect()
    {
        // Reuses the first pooled effect when one exists; otherwise it clones the template under
        // the same parent with the same scale and position.
        if (m_availableBossHitEffect.Count > 0)
        {
            SkeletonAnimation skeletonAnimation = m_availableBossHitEffect[0];
            skeletonAnimation.gameObject.SetActive(true);
            m_availableBossHitEffect.Remove(skeletonAnimation);
            m_usingBossHitEffect.Add(skeletonAnimation);
            return skeletonAnimation;
        }
        else
        {
            GameObject go = Object.Instantiate(m_bossHitEffect2.gameObject) as GameObject;
            go.transform.name = m_bossHitEffect2.ToString();
            go.transform.parent = m_bossHitEffect2.transform.parent;
            go.transform.localScale = m_bossHitEffect2.transform.localScale;
            go.transform.localPosition = m_bossHitEffect2.transform.localPosition;
            SkeletonAnimation animation = go.GetComponent<SkeletonAnimation>();
            m_usingBossHitEffect.Add(animation);
            animation.gameObject.SetActive(true);
            // Hooked once per clone at creation, so reused clones still return to the pool when
            // their track ends; when none remain in use, the direction flags are cleared.
            animation.state.End += (state, trackIndex) =>
            {
                animation.gameObject.SetActive(false);
                m_usingBossHitEffect.Remove(animation);
                m_availableBossHitEffect.Add(animation);

                if (m_usingBossHitEffect.Count == 0)
                {
                    for (int i = 0; i < m_randBossHitPosition.Count(); i++)
                    {
                        m_randBossHitPosition[i] = false;
                    }
                }
            };
            return animation;
        }
    }


    public void PlayBossHertEffect(float dmg)
    {
        //伤害5的时候播一个简单的粒子效果和音效
        if( Mathf.Abs(dmg - 5) < 0.01f )
        {
            AudioController.Play("BossHit");
            m_bossHitEffect1.Play();
        }
        else //否则播放一个特效，随机一个方向，随机一组缩放，缩放*修正参数
        {
            AudioController.Play("BossHit1");
            SkeletonAnimation effect = GetBossHitBombEffect();
            effect.enabled = true;
            effect.Skeleton.SetToSetupPose();
            effect.state.ClearTrack(0);

            // Next(41) is 0..40, so the factor is 0.8..1.2 and the scale falls between 24 and 36.
            float scale = (1 + ((m_seed.Next(41) - 20)) / 100.0f) * 30.0f;
            Vector3 pos = new Vector3(30, -100, 0);
            
            // A direction already in use gets one more random pick, which is neither checked nor
            // marked and so may repeat.
            var num = m_seed.Next(3);
            if (m_randBossHitPosition[num])
            {
                num = m_seed.Next(3);
            }
            else
            {
                m_randBossHitPosition[num] = true;
            }
            // From a base x of 30: left gives -60, front stays 30, and mirrored left (negative x
            // scale) gives 60.
            switch (num)
            {
                case 0:
                    {
                        effect.state.SetAnimation(0, "left", false);
                        effect.transform.localScale = new Vector3(scale, scale, scale);
                        pos.x += -90.0f;
                        break;
                    }
                case 1:
                    {
                        effect.state.SetAnimation(0, "front", false);
                        effect.transform.localScale = new Vector3(scale, scale, scale);
                        break;
                    }
                case 2:
                    {
                        effect.state.SetAnimation(0, "left", false);
                        effect.transform.localScale = new Vector3(-scale, scale, scale);
                        pos.x += +30.0f;
                        break;
                    }
            }
            // Each axis is jittered by ±20%: left's x of -60 with a factor of 1.1 becomes -66, and
            // the base y of -100 with 0.9 becomes -90.
            float xRandom = 1 + ((m_seed.Next(41) - 20)) / 100.0f;
            float yRandom = 1 + ((m_seed.Next(41) - 20)) / 100.0f;
            pos.x *= xRandom;
            pos.y *= yRandom;
            effect.transform.localPosition = pos;
            effect.Update();
        }
    }

    //震动
    public void PlayBossHertAnim()
    {
        // Rewind restarts the shake from its first frame even while it is still playing.
        m_bossAnim.Rewind();
        m_bossAnim.Play();
    }

    public override void FlyTarget()
    {
        for (int i = 0; i < 4; ++i)
        {
            // Copies i so each completion callback reveals its own slot rather than the loop's
            // final value.
            var index = i;
            if (i < GameLogic.Singleton.PlayingStageData.CollectTargets.Count)
            {
                // Every flight starts at the screen centre (Width/2, with Height/2 negated for y)
                // and ends at the icon's screen position, keeping the icon's own scale.
                var screenPos = new Vector2(BaseApplication.BaseSingleton.Width >> 1, -(BaseApplication.BaseSingleton.Height >> 1));
                var targetPos = m_bossCollects[i].transform.GetUIObjectScreenPos(CurCamera);
                var trans = m_bossCollects[i].transform;
                var v2 = (Vector2)trans.localScale;

                FlyEffectManager.Singleton.AddFlyEffectWithScale(EffectSprite.UISingleSpriteOnUI, m_bossCollects[i].spriteName, screenPos, targetPos, v2, v2, 1, 1, 0.5f, 0, () =>
                {
                    m_bossCollects[index].gameObject.SetActive(true);
                });
            }
            else
            {
                // Slots beyond the collect-target count are hidden.
                m_bossCollects[i].gameObject.SetActive(false);
            }
        }

    }

    public GameHead.UIGameHead GetUIWindow()
    {
        return this;
    }
}
