/*
 * Shows players' comments for one stage, page by page. Refresh clears everything and asks for the
 * first 10 comments. OnMoreComment asks for the current count plus 5, and _AppendCommentList keeps
 * only the part of the reply not shown yet. Items are cloned from two templates, one for the
 * player's own comments and one for others, and stacked 160 units apart below the template.
 * m_refreshSerial lets replies from an outdated request be ignored. Only players who have finished
 * the stage may write a comment.
 */
using System.Collections.Generic;
using UnityEngine;

public class UILevelComment : UIWindow 
{
    UIButton m_nextLevelBtn;
    UIButton m_prevLevelBtn;

    UILabel m_nextLevelTxt;
    UILabel m_prevLevelTxt;

    Transform m_item;
    Transform m_myItem;
    /// <summary>
    /// m_items and m_comments run in parallel: entry i of each is the same comment, which
    /// OnSentiment relies on.
    /// </summary>
    List<Transform> m_items = new List<Transform>();

    UILabel m_title;
    UILabel m_noComment;

    UIButton m_commentBtn;

    Transform m_loading;

    UIButton m_moreCommentBtn;

    UIScrollView m_list;
    UILabel m_hint;

    int m_level;
    List<CloudCommentData> m_comments = new List<CloudCommentData>();

    /// <summary>
    /// How many new comments the current request should add: 10 on a refresh, 5 on "more".
    /// </summary>
    int m_pageNum;
    /// <summary>
    /// Raised on every Refresh, so each reply can tell whether its request is still current.
    /// </summary>
    int m_refreshSerial;

    public override void OnCreate()
    {
        base.OnCreate();

        m_item = GetChildComponent<Transform>("CommentItem");
        m_myItem = GetChildComponent<Transform>("MyCommentItem");
        m_nextLevelBtn = GetChildComponent<UIButton>("NextLevelBtn");
        m_prevLevelBtn = GetChildComponent<UIButton>("PreLevelBtn");
        m_nextLevelTxt = m_nextLevelBtn.transform.FindChild<UILabel>("Label");
        m_prevLevelTxt = m_prevLevelBtn.transform.FindChild<UILabel>("Label");
        m_title = GetChildComponent<UILabel>("TitleTxt");
        m_noComment = GetChildComponent<UILabel>("NoCommentTxt");
        m_commentBtn = GetChildComponent<UIButton>("CommentBtn");
        m_loading = GetChildComponent<Transform>("ListLoading");
        m_list = GetChildComponent<UIScrollView>("List");
        m_hint = GetChildComponent<UILabel>("HintTxt");
        m_moreCommentBtn = GetChildComponent<UIButton>("MoreCommentBtn");

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            HideWindow(true);
        });

        AddChildComponentMouseClick("LevelListBtn", () =>
        {
            HideWindow(true);
            UILevelCommentList.Show(m_level);
        });

        AddChildComponentMouseClick("CommentBtn", OnComment);
        AddChildComponentMouseClick("PreLevelBtn", OnPrevLevel);
        AddChildComponentMouseClick("NextLevelBtn", OnNextLevel);
        AddChildComponentMouseClick("MoreCommentBtn", OnMoreComment);

        m_item.gameObject.SetActive(false);
        m_myItem.gameObject.SetActive(false);
        m_moreCommentBtn.gameObject.SetActive(false);

        // Scales the window to the screen height against a 1136 design height, then widens the
        // backgrounds to the screen width in unscaled units. For a 640×1136 screen the scale is 1
        // and the width is 641.
        float scale = BaseApplication.BaseSingleton.Height / 1136f;
        mUIObject.transform.localScale = new Vector3(scale, scale, scale);

        UISprite backgroudTop = GetChildComponent<UISprite>("BackGroundTop");
        UISprite backgroudBttom = GetChildComponent<UISprite>("BackGroundBottom");

        backgroudTop.width = (int)(BaseApplication.BaseSingleton.Width / scale + 1);
        backgroudBttom.width = (int)(BaseApplication.BaseSingleton.Width / scale + 1);
    }

    public static void Show(int level)
    {
        var commentWnd = UIWindowManager.Singleton.GetUIWindow<UILevelComment>();
        // The level is set before ShowWindow so that the Refresh run by OnShow uses it.
        commentWnd.m_level = level;
        commentWnd.ShowWindow();
    }

    public override void OnShow()
    {
        base.OnShow();
        Refresh();
    }

    public override void OnHide()
    {
        base.OnHide();
        // Only the clones are destroyed; the hidden templates stay for reuse.
        ReleaseItems();
    }

    private void ReleaseItems()
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            Object.Destroy(m_items[i].gameObject);
        }

        m_items.Clear();
    }

    public void Refresh()
    {
        ReleaseItems();
        m_comments.Clear();

        m_noComment.gameObject.SetActive(false);
        m_loading.gameObject.SetActive(true);

        // At level 1 the previous button is disabled and its text blanked, and the next button
        // likewise at TotalStageCount. This keeps OnPrevLevel and OnNextLevel in range.
        if(m_level > 1)
        {
            m_prevLevelBtn.isEnabled = true;
            m_prevLevelTxt.text = string.Format(Localization.Get("UILevel"), m_level - 1);
        }
        else
        {
            m_prevLevelBtn.isEnabled = false;
            m_prevLevelTxt.text = string.Empty;
        }

        if(m_level < CapsConfig.TotalStageCount)
        {
            m_nextLevelBtn.isEnabled = true;
            m_nextLevelTxt.text = string.Format(Localization.Get("UILevel"), m_level + 1);
        }
        else
        {
            m_nextLevelBtn.isEnabled = false;
            m_nextLevelTxt.text = string.Empty;
        }

        // The hint depends on whether the player has passed this level.
        if(m_level <= LocalUser.Current.FinishedStageCount)
        {
            m_hint.text = Localization.Get("UILevelCommentHint1");
        }
        else
        {
            m_hint.text = Localization.Get("UILevelCommentHint2");
        }

        m_title.text = string.Format(Localization.Get("UILevel"), m_level);

        m_pageNum = 10;
        // The captured serial is compared in the callback, so after quick level switches only the
        // latest reply is shown.
        int serial = ++m_refreshSerial;
        LevelCommentManager.Singleton.GetCommentList(m_level, m_pageNum, comments =>
        {
            // A reply from an earlier refresh is dropped.
            if (serial == m_refreshSerial)
            {
                RefreshCommentList(comments);
            }
        });
        m_list.ResetPosition();
    }

    private void RefreshCommentList(List<CloudCommentData> comments)
    {
        _AppendCommentList(comments, false);
        m_list.ResetPosition();
    }

    private void AppendCommentList(List<CloudCommentData> comments)
    {
        _AppendCommentList(comments, true);
    }

    /// <summary>
    /// The reply lists comments from the start up to the requested count. This keeps at most
    /// m_pageNum entries beyond those already shown. Example: 10 are shown, m_pageNum is 5 and the
    /// reply has 13, so pageNum becomes 3 and entries 10..12 are added. With a reply of 10, pageNum
    /// is 0: nothing is added, and "no more" is shown only when appending.
    /// </summary>
    private void _AppendCommentList(List<CloudCommentData> comments, bool isAppend)
    {
        // A null reply is treated as an empty list.
        if (comments == null)
        {
            comments = new List<CloudCommentData>();
        }

        int pageNum = m_pageNum;
        if (m_comments.Count + pageNum > comments.Count)
        {
            pageNum = comments.Count - m_comments.Count;
        }

        if (pageNum > 0)
        {
            comments = comments.GetRange(m_comments.Count, pageNum);
        }
        else
        {
            if (isAppend)
            {
                InGameNoticeManager.Instance.AddNotice(Localization.Get("UILevelCommentNoMore"), 1.5f);
            }

            comments.Clear();
        }

        for (int i = 0; i < comments.Count; ++i)
        {
            // The position in the whole list sets both the item's height and the index OnSentiment
            // uses.
            int index = m_comments.Count + i;

            GameObject commentObj;
            // The player's own comments use the other template, which has no sentiment button.
            if(comments[i].UserId == CloudLoginManager.Instance.CurrentUser.UserId)
            {
                commentObj = Object.Instantiate<GameObject>(m_myItem.gameObject);
            }
            else
            {
                commentObj = Object.Instantiate<GameObject>(m_item.gameObject);
            }

            commentObj.transform.parent = m_item.parent;
            commentObj.transform.localScale = Vector3.one;
            // Example: the third comment (index 2) sits 320 units below the template.
            commentObj.transform.localPosition = new Vector3(0, m_item.localPosition.y - (160 * (index)), 0);
            commentObj.SetActive(true);
            m_items.Add(commentObj.transform);

            if (comments[i].UserId == CloudLoginManager.Instance.CurrentUser.UserId)
            {
                RefreshMyItem(commentObj.transform, comments[i], index);
            }
            else
            {
                RefreshItem(commentObj.transform, comments[i], index);
            }
        }

        // The "no comment" text shows only when nothing at all is listed.
        m_noComment.gameObject.SetActive(m_comments.Count + comments.Count == 0);

        // The sprite only signals whether commenting is allowed; OnComment checks the same
        // condition again.
        if (LocalUser.Current.FinishedStageCount >= m_level)
        {
            m_commentBtn.normalSprite = "Button";
        }
        else
        {
            m_commentBtn.normalSprite = "ButtonDisable";
        }

        m_loading.gameObject.SetActive(false);

        // Added after the loop because each item's index is based on the count before this batch.
        m_comments.AddRange(comments);
        // The "more" button goes just below the last item and is shown even when the reply added
        // nothing.
        m_moreCommentBtn.transform.localPosition = new Vector3(0, m_item.localPosition.y - (160 * m_comments.Count));
        m_moreCommentBtn.gameObject.SetActive(true);
    }

    private void RefreshItem(Transform trans, CloudCommentData comment, int index)
    {
        UILabel nameTxt = trans.FindChild<UILabel>("Name");
        UILabel timeTxt = trans.FindChild<UILabel>("Time");
        UILabel commentTxt = trans.FindChild<UILabel>("Comment");
        UILabel sentimentTxt = trans.FindChild<UILabel>("SentimentNum");
        SocialHeadTexture headTexture = trans.FindChild<SocialHeadTexture>("SocialHead");
        UIButton sentimentBtn = trans.FindChild<UIButton>("SentimentBtn");

        nameTxt.text = comment.DisplayName;
        // Month-day hour:minute with two-digit minutes, for example 3-7 9:05.
        timeTxt.text = string.Format("{0}-{1} {2}:{3:D2}", comment.CreateTime.Month, comment.CreateTime.Day, comment.CreateTime.Hour, comment.CreateTime.Minute);
        commentTxt.text = FilterWord.Instance.ReplaceBadWord(comment.Comment, '*');
        // Only the remainder modulo 10,000,000 is displayed.
        sentimentTxt.text = (comment.Sentiment % 10000000).ToString();
        headTexture.TryDisplayHead(comment.HeadUrl);

        // The button is disabled for comments this player has already given a sentiment to.
        sentimentBtn.isEnabled = !LevelCommentManager.Singleton.IsSentimented(comment.Id);
        UIToolkits.AddChildComponentMouseClick(sentimentBtn.gameObject, () =>
        {
            OnSentiment(sentimentBtn, index);
        });
    }

    private void RefreshMyItem(Transform trans, CloudCommentData comment, int index)
    {
        UILabel timeTxt = trans.FindChild<UILabel>("Time");
        UILabel commentTxt = trans.FindChild<UILabel>("Comment");
        UILabel sentimentTxt = trans.FindChild<UILabel>("SentimentNum");
        SocialHeadTexture headTexture = trans.FindChild<SocialHeadTexture>("SocialHead");

        timeTxt.text = string.Format("{0}-{1} {2}:{3:D2}", comment.CreateTime.Month, comment.CreateTime.Day, comment.CreateTime.Hour, comment.CreateTime.Minute);
        commentTxt.text = FilterWord.Instance.ReplaceBadWord(comment.Comment, '*');
        headTexture.TryDisplayHead(comment.HeadUrl);
        // The player's own count goes through a localized format instead of the bare number.
        sentimentTxt.text = string.Format(Localization.Get("SentimentNum"), (comment.Sentiment % 10000000));
    }

    private void OnSentiment(UIButton btn, int index)
    {
        // The button is disabled, the sentiment is sent, and the shown count is raised by one
        // locally by parsing the label. This works only while the label holds a bare number, as
        // RefreshItem writes it.
        btn.isEnabled = false;
        LevelCommentManager.Singleton.Sentiment(m_level, m_comments[index].Id);

        UILabel sentimentTxt = m_items[index].FindChild<UILabel>("SentimentNum");
        int sentimentNum = TypeExtend.ToInt(sentimentTxt.text);
        sentimentTxt.text = (sentimentNum + 1).ToString();
    }

    void OnPrevLevel()
    {
        m_level--;
        Refresh();
    }

    void OnNextLevel()
    {
        m_level++;
        Refresh();
    }

    void OnComment()
    {
        if (LocalUser.Current.FinishedStageCount >= m_level)
        {
            UILevelCommentEdit.Show(m_level, false, false);
        }
        else
        {
            InGameNoticeManager.Instance.AddNotice(Localization.Get("UILevelCommentForbid"), 1.5f);
        }
    }

    void OnMoreComment()
    {
        // The request asks for everything shown plus 5; _AppendCommentList cuts off the part
        // already listed.
        m_pageNum = 5;
        // The serial is read, not raised, so only a later Refresh makes this reply outdated.
        int serial = m_refreshSerial;
        LevelCommentManager.Singleton.GetCommentList(m_level, m_comments.Count + m_pageNum, comments =>
        {
            // A reply that comes after a refresh to another level is dropped.
            if (serial == m_refreshSerial)
            {
                AppendCommentList(comments);
            }
        });
    }
}
