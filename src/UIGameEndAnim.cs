/*
 * Shows the end-of-stage animation on the game camera, anchored to the top of the screen. OnCreate
 * caches the bear, the bird, the bird's Spine "victory" animation, its position tween and the
 * bear's FruitMove children, so it must run before OnShow. OnShow shows the bear with its fruit
 * for Gift stages and the looping bird victory animation for every other stage. HidelAnim closes
 * the window: for stages other than Gift and Fish it first slides the bird out, and otherwise it
 * hides at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;

public class UIGameEndAnim: UIWindow
{
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    private TweenPosition m_tweenpos;
    private Transform m_bear;
    private Transform m_bird;
    private SkeletonAnimation m_victoryAnim;
    private List<FruitMove> m_listfruits = new List<FruitMove>();

    public override void OnCreate()
    {
        base.OnCreate();
        m_bear = GetChildComponent<Transform>("Bear");
        m_bird = GetChildComponent<Transform>("Bird");
        m_victoryAnim = m_bird.FindChild<SkeletonAnimation>("victory");
        m_tweenpos = m_bird.GetComponent<TweenPosition>();
        // Gathers every FruitMove under the bear and calls Start on each one once, so PlayFruit
        // can later restart them with Restart.
        UIToolkits.FindComponents(m_bear, m_listfruits);
        for (int i = 0; i < m_listfruits.Count; i++)
        {
            m_listfruits[i].Start(); 
        }
    }

    public void LoadFullAnim()
    {
    }

    public void LoadPartAnim()
    {

    }
    public override void OnShow()
    {
        base.OnShow();
        // Both figures are hidden first, so exactly one of them ends up visible for the current
        // stage type.
        m_bear.gameObject.SetActive(false);
        m_bird.gameObject.SetActive(false);
        if (GameLogic.Singleton.PlayingStageData.GetStageType() == StageType.Gift)
        {
            m_bear.gameObject.SetActive(true);
            PlayFruit();
        }
        else
        {
            m_bird.gameObject.SetActive(true);
            // Undoes a slide-out left by an earlier HidelAnim: the tween is stopped, its hide
            // handler removed and the bird put back at the origin.
            m_tweenpos.enabled = false;
            m_tweenpos.onFinished.Clear();

            m_bird.localPosition = new Vector3(0,0,0);
            // Resets the skeleton pose and track 0 before looping "victory", and calls Update so
            // the first rendered frame already shows the new pose.
            m_victoryAnim.Skeleton.SetToSetupPose();
        	m_victoryAnim.state.ClearTrack(0);
            m_victoryAnim.state.SetAnimation(0, "victory", true);
            m_victoryAnim.Update();   
        }
    }
    public void PlayFruit()
    {
        for (int i = 0; i < m_listfruits.Count; i++)
        {
            m_listfruits[i].Restart(); 
        }
    }
    public void StopFruit()
    {
        for (int i = 0; i < m_listfruits.Count; i++)
        {
            // Only sets each fruit's stopWhenEnd flag; the fruit are not stopped here.
            m_listfruits[i].stopWhenEnd = true; 
        }
    }
    public void HidelAnim()
    {
        if (GameLogic.Singleton.PlayingStageData.GetStageType() != StageType.Gift && GameLogic.Singleton.PlayingStageData.GetStageType() != StageType.Fish)
        {
            m_tweenpos.enabled = true;
            m_tweenpos.ResetToBeginning();
            m_tweenpos.PlayForward();
            // EventDelegate.Set replaces any earlier onFinished handlers, so the window hides
            // once, after the bird's slide finishes.
            EventDelegate.Set(m_tweenpos.onFinished, () =>
            {
                HideWindow(true); 
            });
        }
        else
        {
            HideWindow(true);
        }
    }
}
