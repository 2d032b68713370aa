/*
 * Lets the player write a comment on a level or a challenge, sends it through LevelCommentManager
 * and reports the result. Show stores the level and the two flags on the shared window instance
 * before ShowWindow, so OnShow can pick the title and hint text from them. OnShow also resets the
 * input and buttons on every display. Confirming locks the window behind a loading image until a
 * success or failure callback hides it and posts a notice. For positive prompts, showing, closing
 * and confirming each log an analytics event tagged as normal or challenge.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

#endregion

public class UILevelCommentEdit : UIWindow
{
    private UIButton m_closeBtn;
    private UIButton m_confirmCommentBtn;
    private UIInput m_commentInput;
    private UILabel m_hintTxt;
    private UILabel m_leftInputTxt;
    private Transform m_titleCommon;
    private Transform m_titleChallenge;
    private Transform m_commentBoard;
    private Transform m_loadingImg;
    private UISprite m_titleChallengeBottomBar;
    private int m_level = 0;
    private bool m_isPositive = false;
    private bool m_isChallege = false;

    public UILevelCommentEdit()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_commentInput = GetChildComponent<UIInput>("CommentInputTxt");
        m_confirmCommentBtn = GetChildComponent<UIButton>("ConfirmCommentBtn");
        m_closeBtn = GetChildComponent<UIButton>("CloseCommentBtn");
        m_hintTxt = GetChildComponent<UILabel>("HintTxt");
        m_leftInputTxt = GetChildComponent<UILabel>("LeftInputTxt");
        m_titleCommon = GetChildComponent<Transform>("TitleCommon");
        m_titleChallenge = GetChildComponent<Transform>("TitleChallenge");
        m_commentBoard = GetChildComponent<Transform>("CommentBoard");
        m_loadingImg = GetChildComponent<Transform>("LoadingImg");
        m_titleChallengeBottomBar = GetChildComponent<UISprite>("TitleChallengeBottomBar");
        AddChildComponentMouseClick("ConfirmCommentBtn", OnConfirmComment);
        AddChildComponentMouseClick("CloseCommentBtn", OnCloseComment);
        EventDelegate.Set(m_commentInput.onChange, OnCommentInputChange);
        // The layout is designed for a height of 1136 units, so screenFix converts pixels to UI
        // units. Dividing the screen width by it gives the full width in UI units: a 1080x1920
        // screen gives screenFix about 1.69 and widths of about 640, where the +1 covers
        // truncation.
        float screenFix = BaseApplication.BaseSingleton.Height / 1136.0f;
        var backgroundBottom = GetChildComponent<UISprite>("BackGroundBottom");
        var backgroundTop = GetChildComponent<UISprite>("BackGroundTop");
        backgroundBottom.width = (int) (BaseApplication.BaseSingleton.Width / screenFix + 1);
        backgroundTop.width = (int) (BaseApplication.BaseSingleton.Width / screenFix + 1);
        m_titleChallengeBottomBar.width = (int)(BaseApplication.BaseSingleton.Width / screenFix + 1);
        // anim
        var titleBar = m_titleChallenge.FindChild<UISprite>("ChallengeAnim/TitleChallengeBar");
        // Scales the whole challenge title so its animated bar spans the full screen width in UI
        // units.
        float scaleFix = BaseApplication.BaseSingleton.Width / screenFix / titleBar.width;
        m_titleChallenge.transform.localScale = new Vector3(scaleFix, scaleFix, 1.0f);
    }

    /// <summary>
    /// The fields must be assigned before ShowWindow, because OnShow reads them to choose the title
    /// and hint.
    /// </summary>
    public static void Show(int level, bool isPositive = false, bool isChallege = false)
    {
        var commentEdit = UIWindowManager.Singleton.GetUIWindow<UILevelCommentEdit>();
        commentEdit.m_level = level;
        commentEdit.m_isPositive = isPositive;
        commentEdit.m_isChallege = isChallege;
        commentEdit.ShowWindow();
        if (isPositive)
        {
            Statistics(!isChallege ? "PositiveShowInNormal" : "PositiveShowInChallenge");   
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        m_closeBtn.isEnabled = true;
        // Confirm starts disabled. The call below sets its real state and the remaining-character
        // label for the emptied input.
        m_confirmCommentBtn.isEnabled = false;
        m_commentInput.value = string.Empty;
        m_commentInput.enabled = true;
        OnCommentInputChange();
        m_titleCommon.gameObject.SetActive(false);
        m_titleChallenge.gameObject.SetActive(false);
        m_titleChallengeBottomBar.gameObject.SetActive(false);
        if (m_isPositive)
        {
            if (m_isChallege)
            {
                m_titleChallenge.gameObject.SetActive(true);
                m_titleChallengeBottomBar.gameObject.SetActive(true);
                m_hintTxt.text = Localization.Get("UILevelCommentEditHint3");
            }
            else
            {
                m_titleCommon.gameObject.SetActive(true);
                // The integer overload excludes the upper bound, so the hint shows a number from
                // 80 to 99.
                int randomNum = UnityEngine.Random.Range(0, 20);
                m_hintTxt.text = String.Format(Localization.Get("UILevelCommentEditHint2"), 80 + randomNum);
            }
        }
        else
        {
            m_hintTxt.text = Localization.Get("UILevelCommentEditHint1");
        }
        m_loadingImg.gameObject.SetActive(false);
        m_commentBoard.gameObject.SetActive(true);
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    private void OnCloseComment()
    {
        if (m_isChallege)
        {
            // Picks one of five default texts, with key suffixes 1 to 5.
            string defaultCommentText = Localization.Get("LevelCommentChallengeDefault" + UnityEngine.Random.Range(1, 6));
            // Closing a challenge prompt still posts a default comment, with empty callbacks. The
            // window then hides right away instead of waiting for the request.
            LevelCommentManager.Singleton.CommentChallenge(defaultCommentText, UIGameHeadRank.myRank, UIGameHeadRank.myScore, () =>
            {

            }, () =>
            {

            });
            // 挑战赛，小鸟出来，评论完成流程都一样
            UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>().ShowBird();
        }
        HideWindow();
        if (m_isPositive)
        {
            Statistics(!m_isChallege ? "CloseNoEditInNormal" : "CloseNoEditInChallenge");
        }
    }

    private void OnConfirmComment()
    {
        // Locks close, confirm and the input while the request is pending, so the comment cannot
        // be sent twice or edited; the loading image replaces the board.
        m_closeBtn.isEnabled = false;
        m_confirmCommentBtn.isEnabled = false;
        m_commentInput.enabled = false;
        m_loadingImg.gameObject.SetActive(true);
        m_commentBoard.gameObject.SetActive(false);
        if (m_isChallege)
        {
            // The challenge request takes a parameterless success callback, so _OnCommentSuccess
            // is passed directly. The level request returns a list, which OnCommentSuccess
            // discards.
            LevelCommentManager.Singleton.CommentChallenge(m_commentInput.value, UIGameHeadRank.myRank, UIGameHeadRank.myScore, _OnCommentSuccess, OnCommentFailed);
        }
        else
        {
            LevelCommentManager.Singleton.Comment(m_level, m_commentInput.value, OnCommentSuccess, OnCommentFailed);
        }
        if (m_isPositive)
        {
            Statistics(!m_isChallege ? "CloseInNormal" : "CloseInChallenge");
        }
    }

    private void OnCommentInputChange()
    {
        if (m_commentInput.value.Length > 0)
        {
            m_confirmCommentBtn.isEnabled = true;
        }
        else
        {
            m_confirmCommentBtn.isEnabled = false;
        }
        // Remaining count is characterLimit minus the current length; with a limit of 100 and 30
        // characters typed, the label gets 70.
        m_leftInputTxt.text = String.Format(Localization.Get("UILevelCommentEditLeft"), (m_commentInput.characterLimit - m_commentInput.value.Length));
    }

    private void OnCommentSuccess(List<CloudCommentData> data)
    {
        _OnCommentSuccess();
    }

    private void _OnCommentSuccess()
    {
        HideWindow();
        // Only the non-positive flow refreshes the level comment window.
        if (!m_isPositive)
        {
            UIWindowManager.Singleton.GetUIWindow<UILevelComment>().Refresh();    
        }
        InGameNoticeManager.Instance.AddNotice(Localization.Get("UILevelCommentSendCommentSuccess"), 1.5f);
    }

    private void OnCommentFailed()
    {
        HideWindow();
        InGameNoticeManager.Instance.AddNotice(Localization.Get("ServerTimeOut"), 1.5f);
    }

    /// <summary>
    /// Prefixes the event with the window name and sends it to each enabled analytics backend: a
    /// TalkingData mission begin and a GameAnalytics design event.
    /// </summary>
    private static void Statistics(string evt)
    {
        if (GameEnviroment.Instance.EnableTD)
        {
            TDGAMission.OnBegin("UILevelCommentEdit" + evt);
        }
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("UILevelCommentEdit" + evt);
        }
    }
}
