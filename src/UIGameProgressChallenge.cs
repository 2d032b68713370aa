/*
 * Challenge-mode HUD with the same IGameProgress calls as the normal one, showing moves, running
 * score, rank and a level label from ChallengeManager.CurrChallengeProgress plus one. Score
 * changes are applied at once, with no easing, and each delta goes on to the head rank display.
 * Reset fetches the challenge comment, and CheckLevelComment does nothing here.
 */
using UnityEngine;

public class UIGameProgressChallenge : UIWindow, IGameProgress
{
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return UIWindow.WindowCamera.GameCamera;
    }

    private NumberDrawer m_moveStepNum;
    private NumberDrawer m_scoreNum;
    private NumberDrawer m_rankNum;
    private UILabel m_levelTxt;

    private int m_currentScore = 0;
    private int m_currentRank;

    public override void OnCreate()
    {
        m_moveStepNum = GetChildComponent<NumberDrawer>("MoveStep");
        m_scoreNum = GetChildComponent<NumberDrawer>("ScoreNum");
        m_rankNum = GetChildComponent<NumberDrawer>("RankNum");
        m_levelTxt = GetChildComponent<UILabel>("LevelTxt");
    }

    public override void OnShow()
    {
        // Hides the star flight object used by the normal HUD, which has no use in this mode.
        var CapInstance = GameObject.Find("GetStarEffect");
        if (CapInstance != null)
            CapInstance.SetActive(false);

        m_levelTxt.text = string.Format(Localization.Get("UILevel"), ChallengeManager.CurrChallengeProgress + 1);

        m_currentScore = 0;
        m_scoreNum.SetNumberRapid(0);
    }

    public void Reset()
    {
        m_currentScore = 0;
        m_scoreNum.SetNumber(0, 0.1f);
        m_scoreNum.SetNumberRapid(0);

        // Shows the challenge comment only when one comes back; no failure callback is given.
        LevelCommentManager.Singleton.GetChallengeComment(ChallengeManager.CurrChallengeProgress, (CloudCommentData data) =>
        {
            if (data != null)
            {
                UILevelCommentShow.ShowChallenge(data, null);
            }
        });
    }

    public Transform GetMoveStepTrans()
    {
        return m_moveStepNum.transform;
    }

    public void OnChangeProgress(int progress)
    {
        m_currentScore += progress;
        m_scoreNum.SetNumber(m_currentScore, 0.1f);

        // The rank display receives the delta, not the new total.
        GameHead.Instance.Rank.OnChangeProgress(progress);
    }

    public void OnChangeRank(int rank)
    {
        m_currentRank = rank;
        m_rankNum.SetNumberRapid(m_currentRank);
    }

    public void OnChangeStep(int curStep)
    {
        m_moveStepNum.SetNumberRapid(curStep);
    }

    public Transform GetScoreProgressBg()
    {
        return GetChildComponent<Transform>("ScoreProgressBg");
    }

    public UIWindow GetUIWindow()
    {
        return this;
    }

    public void PlayAddStepAnim(string spriteName, System.Action cb)
    {
        UIGameProgress.PlayAddStepAnim(spriteName, cb, this.mUIObject.transform, GetMoveStepTrans(), CurCamera);
    }

    public void CheckLevelComment()
    {
    }
}
