/*
 * Plays a comment as a banner that slides across the game camera. A head board, a text board and a
 * score board, joined by two lines, move together under one TweenPosition, and the window hides
 * itself when the tween finishes. ShowCommon and ShowChallenge store the data, callback and mode,
 * then start ShowCoroutine. Over several frames, the coroutine activates either the common board
 * or a challenge board loaded once from resources, rebinds every part field to it, sets the
 * filtered text and head, then shows the window. OnShow lays out the boards from the printed text
 * width and sets the tween target and duration. The next OnUpdate starts the tween, later updates
 * keep the lines attached, and the stored callback runs at the end.
 */
#region Namespaces

using System;
using System.Collections;
using UnityEngine;

#endregion

public class UILevelCommentShow : UIWindow
{
    private Transform m_commonBoard;
    private Transform m_challengeBoard;
    private UISprite m_commentBg;
    private UILabel m_comment;
    private UILabel m_score;
    private UILabel m_sentiment;
    private TweenPosition m_anim;
    private UISprite m_line1;
    private UISprite m_line2;
    private UISprite m_board1;
    private UISprite m_board2;
    private UISprite m_board3;
    private Transform m_point1;
    private Transform m_point21;
    private Transform m_point22;
    private Transform m_point3;
    private SocialHeadTexture m_head;
    private UISprite m_bird;
    private UISprite m_wing;
    private UISprite m_crown;
    private CloudCommentData m_data;
    private Action m_cb;
    private bool m_isShow;
    private bool m_isChallenge = false;

    public UILevelCommentShow()
    {
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_commonBoard = this.GetChildComponent<Transform>("CommonBoard");
    }

    /// <summary>
    /// The two boards have separate children, so every part field is rebound to the given board on
    /// each display. EventDelegate.Set replaces any earlier onFinished handler with AnimEnd.
    /// </summary>
    private void InitComponent(Transform parent)
    {
        m_anim = parent.GetComponent<TweenPosition>();
        m_bird = parent.FindChild<UISprite>("Bird");
        m_wing = m_bird.transform.FindChild<UISprite>("Wing");
        m_board1 = parent.FindChild<UISprite>("Board1");
        m_board2 = parent.FindChild<UISprite>("Board2");
        m_board3 = parent.FindChild<UISprite>("Board3");
        m_comment = m_board2.transform.FindChild<UILabel>("Comment");
        m_head = m_board1.transform.FindChild<SocialHeadTexture>("SocialHead");
        m_sentiment = m_board3.transform.FindChild<UILabel>("Sentiment");
        m_score = m_board3.transform.FindChild<UILabel>("Score");
        m_line1 = parent.FindChild<UISprite>("Line1");
        m_line2 = parent.FindChild<UISprite>("Line2");
        m_point1 = m_board1.transform.FindChild("Point");
        m_point21 = m_board2.transform.FindChild("Point1");
        m_point22 = m_board2.transform.FindChild("Point2");
        m_point3 = m_board3.transform.FindChild("Point");
        m_commentBg = m_board2.GetComponent<UISprite>();
        m_crown = m_board1.transform.FindChild<UISprite>("Crown");
        EventDelegate.Set(m_anim.onFinished, AnimEnd);
    }

    public static void ShowCommon(CloudCommentData data, Action cb = null)
    {
        var show = UIWindowManager.Singleton.GetUIWindow<UILevelCommentShow>();
        show.m_data = data;
        show.m_cb = cb;
        show.m_isChallenge = false;
        Match3Application.Singleton.StartCoroutine(show.ShowCoroutine());
    }

    public static void ShowChallenge(CloudCommentData data, Action cb = null)
    {
        var show = UIWindowManager.Singleton.GetUIWindow<UILevelCommentShow>();
        show.m_data = data;
        show.m_cb = cb;
        show.m_isChallenge = true;
        Match3Application.Singleton.StartCoroutine(show.ShowCoroutine());
    }

    private IEnumerator ShowCoroutine()
    {
        // Each yield return 0 waits one frame, spreading the setup over frames before ShowWindow.
        yield return 0;
        m_commonBoard.gameObject.SetActive(false);
        if (m_challengeBoard != null)
        {
            m_challengeBoard.gameObject.SetActive(false);
        }
        m_isShow = true;
        if (m_isChallenge)
        {
            if (m_challengeBoard == null)
            {
                // The challenge board is created only on its first use and then reused, parented
                // next to the common board.
                var boardPrefab = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("UIPerfab/UILevelCommentShowChallenge")) as GameObject;
                m_challengeBoard = boardPrefab.transform;
                m_challengeBoard.parent = m_commonBoard.parent;
                m_challengeBoard.localPosition = Vector3.zero;
                m_challengeBoard.localScale = Vector3.one;
            }
            m_challengeBoard.gameObject.SetActive(true);
            InitComponent(m_challengeBoard);
            RefreshChallengeBoard();
        }
        else
        {
            m_commonBoard.gameObject.SetActive(true);
            InitComponent(m_commonBoard);
        }
        var sayText = m_isChallenge ? Localization.Get("UILevelCommentSayChallenge") : Localization.Get("UILevelCommentSay");
        // Bad words in the comment are masked with '*' before it is put into the localized
        // sentence.
        var say = string.Format(sayText, m_data.DisplayName, FilterWord.Instance.ReplaceBadWord(m_data.Comment, '*'));
        yield return 0;
        m_comment.text = say;
        m_head.TryDisplayHead(m_data.HeadUrl);
        yield return 0;
        ShowWindow();
    }

    public override void OnShow()
    {
        base.OnShow();
        var printSize = m_comment.printedSize;
        // The background is the printed text width plus the label's x offset on both sides: text
        // 300 wide at x=20 gives 340.
        m_commentBg.width = (int) (printSize.x + m_comment.transform.localPosition.x * 2);
        if (m_sentiment != null)
        {
            // Keeps only the last seven digits: 123456789 shows as 3456789.
            m_sentiment.text = (m_data.Sentiment % 10000000).ToString();
        }
        if (m_score != null)
        {
            m_score.text = m_data.Score.ToString();
        }
        // Boards are chained left to right with a gap of 15 in normal mode or 20 in challenge
        // mode. Board2 starts after board1's width, and board3 starts after the text background.
        var interval = !m_isChallenge ? 15 : 20;
        // 动画位置
        ResetTweenPosition(m_board1.transform);
        m_board2.transform.localPosition = m_board1.transform.localPosition + new Vector3(m_board1.width + interval, 0);
        ResetTweenPosition(m_board2.transform);
        // The right connection point sits 14 units inside the text background's right edge.
        m_point22.transform.localPosition = new Vector3(m_commentBg.width - 14, 0);
        m_board3.transform.localPosition = m_board2.transform.localPosition + new Vector3(m_commentBg.width + interval, 0);
        ResetTweenPosition(m_board3.transform);
        // The banner ends fully off the left edge: past half the screen width, the text width and
        // a further 200 units.
        m_anim.to = new Vector3(-m_commentBg.width - 200 - BaseApplication.BaseSingleton.Width / 2, 0, 0);
        const float speed = 140.0f;
        // Duration is distance divided by 140, which keeps the speed constant: moving from x=540
        // to -1080 takes 1620/140, about 11.6 seconds.
        m_anim.duration = Mathf.Abs((m_anim.from.x - m_anim.to.x) / speed);
    }

    private void RefreshChallengeBoard()
    {
        // Challenge progress plus one, capped at 3, picks sprite set 1, 2 or 3.
        int challengeRank = ChallengeManager.CurrChallengeProgress + 1;
        if (challengeRank > 3)
        {
            challengeRank = 3;
        }
        m_bird.spriteName = "LevelCommentBirdChallenge" + challengeRank;
        m_bird.MakePixelPerfect();
        m_wing.spriteName = "LevelCommentWingChallenge" + challengeRank;
        m_board1.spriteName = "LevelCommentChallengeBg" + challengeRank;
        m_board2.spriteName = "LevelCommentChallengeBg" + challengeRank;
        m_board3.spriteName = "LevelCommentChallengeBg" + challengeRank;
        m_line1.spriteName = "LevelCommentChallengeCircle" + challengeRank;
        m_line2.spriteName = "LevelCommentChallengeCircle" + challengeRank;
        m_crown.spriteName = "LevelCommentChallengeCrown" + challengeRank;
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // m_isShow is set by ShowCoroutine, so the first update after a display restarts the tween
        // from its start exactly once.
        if (m_isShow)
        {
            m_anim.enabled = true;
            m_anim.direction = AnimationOrTween.Direction.Forward;
            m_anim.ResetToBeginning();
            m_anim.PlayForward();
            m_isShow = false;
        }
        if (m_isChallenge)
        {
            FloatBoard(m_line1.transform, m_board1.transform, m_board2.transform, m_point1, m_point21);
            FloatBoard(m_line2.transform, m_board2.transform, m_board3.transform, m_point22, m_point3);
        }
        else
        {
            ConnectBoard(m_line1, m_board1.transform, m_board2.transform, m_point1, m_point21);
            ConnectBoard(m_line2, m_board2.transform, m_board3.transform, m_point22, m_point3);
        }
    }

    // 计算两个localPosition平面上相交的线
    private void ConnectBoard(UISprite line, Transform board1, Transform board2, Transform point1, Transform point2)
    {
        line.transform.position = point1.position;
        var pos1 = board1.localPosition + point1.localPosition;
        var pos2 = board2.localPosition + point2.localPosition;
        var next = pos1 - pos2;
        var len = Mathf.Sqrt(next.x * next.x + next.y * next.y);
        line.width = (int) len;
        line.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan(next.y / next.x) * 180.0f / Mathf.PI);
    }

    private void FloatBoard(Transform line, Transform board1, Transform board2, Transform point1, Transform point2)
    {
        // Centers the line on the midpoint of the two points: (0,10) and (100,30) give (50,20).
        var pos1 = board1.localPosition + point1.localPosition;
        var pos2 = board2.localPosition + point2.localPosition;
        line.localPosition = new Vector3((pos1.x + pos2.x) / 2, (pos1.y + pos2.y)/2);
    }
    
    // 动画结束关闭窗口
    private void AnimEnd()
    {
        HideWindow();
        if (m_cb != null)
        {
            m_cb();
        }
    }

    /// <summary>
    /// Sets this board's own tween endpoints to its newly laid-out x, keeping their y. Any motion
    /// from that tween then changes only y.
    /// </summary>
    private void ResetTweenPosition(Transform board)
    {
        var anim = board.GetComponent<TweenPosition>();
        anim.from = new Vector3(board.transform.localPosition.x, anim.from.y);
        anim.to = new Vector3(board.transform.localPosition.x, anim.to.y);
    }
}
