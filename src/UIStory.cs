/*
 * A popup dialog shows a queue of story tips one at a time in a typewriter label and closes the
 * popup once the queue is empty. A caller's callback runs once, after the hide effect finishes.
 * Tips come either from one block story or from the area tips matching the player's current map
 * area.
 */
using UnityEngine;
using System;
using Spine.Unity;
using System.Collections.Generic;
using System.Linq;

public class UIStory : UIWindow {
    TypewriterEffect m_dialogTypeWriter;
    UILabel m_dialogLabel;
    SkeletonAnimation m_birdAnim;
    Action m_afterDialogFunc;
    List<StoryData> m_Tips;

    public override void OnShow() {
        base.OnShow();
    }

    public override void OnHide() {
        base.OnHide();
        // Unread tips are dropped so they do not carry over to the next showing.
        m_Tips.Clear();
    }

    public void OnDialogClick() {
        if (m_Tips!=null && m_Tips.Count > 0) {
            m_dialogLabel.text = m_Tips[0].Content;
            m_dialogTypeWriter.ResetToBeginning();
            m_Tips.RemoveAt(0);
        } else {
            LoginState.Instance.ClosePopUpWindow(true, false);
        }
    }

    public override void OnHideEffectPlayOver() {
        base.OnHideEffectPlayOver();
        // The field is cleared before the call, so the callback runs only once even if it reopens
        // this window.
        Action func = m_afterDialogFunc;
        m_afterDialogFunc = null;
        if (func != null) func();
    }

    public void ShowBlockText(StoryData story,Action func) {
        m_Tips.Add(story);
        m_afterDialogFunc = func;
        EventDelegate.Set(m_dialogTypeWriter.onFinished, delegate {
        });
        OnDialogClick();
    }

    public void ShowAreaText(Action func) {
        // Adding 1 means a returned area index of 0 selects tips whose BlockStage is 1.
        int mapArea = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount) + 1;
        m_Tips = CapsConfig.AreaTips.Where(p => p.BlockStage == mapArea).ToList();
        m_afterDialogFunc = func;
        EventDelegate.Set(m_dialogTypeWriter.onFinished, delegate {
        });
        // With no matching tips the label is left as it was, and the first click closes the popup.
        if (m_Tips.Count > 0)
            OnDialogClick();
    }

    public override void OnCreate() {
        base.OnCreate();
        CapsConfig.Instance.LoadAreaTips();
        m_Tips = new List<StoryData>();
        m_dialogTypeWriter = GetChildComponent<TypewriterEffect>("DialogContent");
        m_dialogLabel = GetChildComponent<UILabel>("DialogContent");
        m_birdAnim = GetChildComponent<SkeletonAnimation>("BirdSpineAnim");
        AddChildComponentMouseClick("Dialog", OnDialogClick);
        m_birdAnim.state.Event += Animation_Event;
    }

    /// <summary>
    /// Any Spine event resets the bird and loops "map1" on track 0.
    /// </summary>
    void Animation_Event(Spine.AnimationState state, int trackIndex, Spine.Event e) {
        m_birdAnim.Skeleton.SetToSetupPose();
        m_birdAnim.state.ClearTrack(0);
        m_birdAnim.state.SetAnimation(0, "map1", true);
    }
}
