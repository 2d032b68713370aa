/*
 * Adds this game's map visuals and taps on top of the shared map controller. When an area loads or
 * the head moves, it finds the lantern, a cloned arrival effect and the blocker's Spine skeleton.
 * It then sets each stage's star and point sprites and runs the lantern and cloud taps. When a
 * stage is revealed, it moves that single effect clone under moveTo and replays it. m_block is
 * reassigned from the Block child in three places: area change, head move and blocker refresh.
 */
using System.Linq;
using UnityEngine;
using System;

public class BirzzleMapController : MapController {

    private Spine.Unity.SkeletonAnimation m_block;
    private ParticleSystem m_lantern;
    private bool m_clickLantern = false;

    private GameObject m_stageBrokeEffect;

    public override void OnChangeMapArea(int index)
    {
        base.OnChangeMapArea(index);
        // The lantern particle system is looked up only in area 0, so m_lantern keeps its earlier
        // value when any other area loads.
        if (index == 0)
            m_lantern = m_curMapAreaObj.transform.FindComponent<Transform>("Lantern").GetComponent<ParticleSystem>();

        // Clones the template effect so the copy can be reparented and replayed without moving the
        // template itself; the copy stays hidden until a stage is revealed.
        m_stageBrokeEffect = (GameObject)GameObject.Instantiate(m_map3DObj.transform.FindComponent<Transform>("ArriveStageEffect").gameObject);
        m_stageBrokeEffect.SetActive(false);

        //HACK: 加载场景后如发现Blocker，需要取出其中用来做动画的骨骼
        if (IsHeadStopInBlocker())
        {
            m_block = m_currentBlockerTrans.transform.FindChild("Block").GetComponent<Spine.Unity.SkeletonAnimation>();
        }
    }

    public override void RefreshStageSprites(int stageNum, Transform stageTrans)
    {
        MeshAtlas point = stageTrans.FindComponent<MeshAtlas>("Point");
        MeshAtlas star = stageTrans.FindComponent<MeshAtlas>("Star");

        // Stage numbers are 1-based while StageStars is 0-based; e.g. stage 3 with 2 stars reads
        // index 2 and shows StageStar2, while 0 stars hides the star.
        if (LocalUser.Current.StageStars[stageNum - 1] > 0)
        {
            star.gameObject.SetActive(true);
            star.spriteName = "StageStar" + LocalUser.Current.StageStars[stageNum - 1];
        }
        else
        {
            star.gameObject.SetActive(false);
        }

        // The newest stage shows the not-open point while the head still has to move to it, unless
        // a blocker holds the head; other stages use their type sprite from
        // CapsConfig.StageTypeArray, also indexed by stageNum - 1.
        if (stageNum == LocalUser.Current.StageAvailableCount &&      //最新关卡
            LocalUser.Current.NeedMoveHeadToNextStage == 1 && !IsHeadStopInBlocker())  //关卡未打开，且不在Blocker
        {
            point.spriteName = "MapPoint_NotOpen";
        }
        else
        {
            point.spriteName = "Stage" + CapsConfig.StageTypeArray[stageNum - 1];
        }
    }

    public override void TapOnMap(string objName, GameObject obj)
    {
        base.TapOnMap(objName, obj);

        if (objName.Contains("cloud"))
        {
            var cm = obj.GetComponent<CloudMovement>();
            if (cm != null)
            {
                cm.PlayCloudAnim();
            }
        }

        // m_clickLantern ignores repeat taps until one second after the scale tween ends; the
        // finish handler raises emission to 30, then the delayed call restores 5 and clears the
        // flag.
        if (objName == "LanternImg" && !m_clickLantern)
        {
            m_clickLantern = true;
            var ts = m_lantern.transform.parent.GetComponent<TweenScale>();
            ts.enabled = true;
            ts.direction = AnimationOrTween.Direction.Forward;
            ts.ResetToBeginning();
            ts.PlayForward();
            // Handlers left from earlier taps are removed before the new finish handler is set.
            ts.onFinished.Clear();
            AudioController.Play("Button");
            EventDelegate.Set(ts.onFinished, delegate ()
            {
                // em is the particle system's emission module, and setting its rate changes the
                // live system, including from the delayed closure.
                var em = m_lantern.emission;
                em.rate = 30;
                AudioController.Play("Lantern");
                Timer.AddDelayFunc(1.0f, ()=>
                {
                    m_clickLantern = false;
                    em.rate = 5;
                });
            });
        }
    }

    public override void OnHeadMoveToStage()
    {
        base.OnHeadMoveToStage();

        if (IsHeadStopInBlocker())
        {
            //HACK: 加载场景后如发现Blocker，需要取出其中用来做动画的骨骼
            m_block = m_currentBlockerTrans.transform.FindChild("Block").GetComponent<Spine.Unity.SkeletonAnimation>();
        }
    }

    protected override void PlayStageDisplayEffect(int stage)
    {
        //方便GA统计
        if (GameEnviroment.Instance.EnableGA && stage < 0)
        {
            string Error = "PlayStageDisplayEffect:Stage Num < 0";
            throw new Exception(Error);
        }

        base.PlayStageDisplayEffect(stage);
        // Each reveal places the effect under moveTo at a fixed local offset and unit scale, then
        // plays it from the start.
        m_stageBrokeEffect.transform.parent = moveTo;
        m_stageBrokeEffect.transform.localPosition = new Vector3(-0.3f, 0, -5.0f);
        m_stageBrokeEffect.transform.localScale = new Vector3(1, 1, 1);
        m_stageBrokeEffect.gameObject.SetActive(true);
        m_stageBrokeEffect.GetComponent<ParticleSystem>().Play();

        // The stage's position tween is reset and its object dropped to local y -10. After 0.5 s
        // the tween is enabled to run forward, the stage is refreshed and its help is shown.
        TweenPosition pos = moveTo.FindComponent<TweenPosition>();
        pos.transform.LocalPositionY(-10);
        pos.transform.localScale = new Vector3(1, 1, 1);
        pos.onFinished.Clear();
        pos.direction = AnimationOrTween.Direction.Forward;
        pos.ResetToBeginning();

        Timer.AddDelayFunc(0.5f, () =>
        {
            pos.enabled = true;
            AudioController.Play("BoardOut");
            RefreshStage(stage);
            SetStageHelp(true);
        });
    }

    protected override void RefreshCurrentBlocker(Transform blocktrans, int blockStage, BlockerState state)
    {
        base.RefreshCurrentBlocker(blocktrans, blockStage, state);

        if (state == BlockerState.Available)
        {
            //HACK: 加载场景后如发现Blocker，需要取出其中用来做动画的骨骼
            m_block = blocktrans.transform.FindChild("Block").GetComponent<Spine.Unity.SkeletonAnimation>();
        }

        // A passed blocker is snapped open: the skeleton is reset to its setup pose, the
        // non-looping open animation goes on track 0, and Update() applies it at once. Its
        // collider is then disabled so taps no longer hit it.
        if (state == BlockerState.Passed)
        {
            //这个阻隔物直接OK掉
            m_block = blocktrans.transform.FindChild("Block").GetComponent<Spine.Unity.SkeletonAnimation>();
            m_block.enabled = true;
            m_block.Skeleton.SetToSetupPose();

            m_block.state.ClearTrack(0);
            m_block.state.SetAnimation(0, "open", false);
            m_block.Update();
            
            blocktrans.GetComponent<BoxCollider>().enabled = false;
        }
    }

    protected override float GetStageShowDelay()
    {
        return 0.11f;
    }

    protected override void PlayLevelHelpParticle(bool b)
    {
        if (b)
        {
            // Play(true) also starts the child particle systems under Effect.
            m_helpParticle.transform.FindChild<ParticleSystem>("Effect").Play(true);
        }
        else
        {
            m_helpParticle.transform.FindChild<ParticleSystem>("Effect").Stop();
        }
    }
}
