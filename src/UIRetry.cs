using UnityEngine;

/// <summary>
/// The window after a stage was lost: the stage, its best stars and its comments, and a choice
/// between playing it again (through the stage info) and going back to the map. A full-screen ad
/// may show with it unless SkipAd was set for this time. In the guild reward stages the guild
/// reward bar shows under it; when the stage count just reached a gift, the window is locked
/// (Lock) until the bar has given it.
/// </summary>
public class UIRetry : UIWindow
{
    private UILabel m_stageNumberTxt;
    private UIButton m_levelCommentBtn;
    private UILabel m_levelCommentNum;
    private UIGuildRewardBottom m_guildRewardBottom;

    /// <summary>
    /// Set to skip the full-screen ad at the next showing, e.g. when a gift bag was offered instead.
    /// </summary>
    public static bool SkipAd;

    public static bool IsVisible
    {
        get { return UIWindowManager.Singleton.IsVisible<UIRetry>(); }
    }

    /// <summary>
    /// While true the buttons do nothing: the guild reward bar is giving its gift.
    /// </summary>
    public bool Lock { get; set; }

    public override void OnCreate()
    {
        base.OnCreate();
        m_stageNumberTxt = GetChildComponent<UILabel>("LevelNumber");
        m_levelCommentBtn = GetChildComponent<UIButton>("LevelCommentBtn");
        m_levelCommentNum = GetChildComponent<UILabel>("LevelCommentNum");
        AddChildComponentMouseClick("RetryBtn", OnRetryClicked);
        AddChildComponentMouseClick("CloseBtn", OnCloseClicked);
        AddChildComponentMouseClick("LevelCommentBtn", () => UILevelComment.Show(GlobalVars.CurStageNum));
    }

    public override void OnShow()
    {
        base.OnShow();
        m_stageNumberTxt.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
        for (int i = 0; i < 3; i++)
        {
            UISprite star = GetChildComponent<UISprite>("Star" + (i + 1));
            star.gameObject.SetActive(LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1] > i);
        }
        RefreshLevelCommentBtn(m_levelCommentBtn, m_levelCommentNum);
        Lock = false;
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && LocalUser.Current.FinishedStageCount <= CustomConfig.GuildRewardEndStage)
        {
            Lock = TakeDueGuildReward();
            m_guildRewardBottom = UIWindowManager.Singleton.GetUIWindow<UIGuildRewardBottom>();
            m_guildRewardBottom.ShowWindow();
        }
        if (!SkipAd)
        {
            GlobalVars.Ads.ShowFullScreenAD(FullScreenADPos.Failed);
        }
        SkipAd = false;
    }

    public override void OnHide()
    {
        base.OnHide();
        if (m_guildRewardBottom != null)
        {
            m_guildRewardBottom.HideWindow();
            m_guildRewardBottom = null;
        }
    }

    /// <summary>
    /// A gift is due when the finished stages just filled a block of four whose gift was not given
    /// yet; it is marked given, as the guild reward bar gives it now.
    /// </summary>
    private static bool TakeDueGuildReward()
    {
        int finished = LocalUser.Current.FinishedStageCount;
        int index = finished / 4 - 1;
        if (finished == 0 || finished % 4 != 0 || index >= LocalUser.Current.GuildRewardState.Length || LocalUser.Current.GuildRewardState[index] != 0)
        {
            return false;
        }
        LocalUser.Current.GuildRewardState[index] = 1;
        DB.SetIntArray("GuildRewardState", LocalUser.Current.GuildRewardState);
        return true;
    }

    private void OnRetryClicked()
    {
        if (Lock)
        {
            return;
        }
        AudioController.Play("Button");
        // As on the map, a stage starts only with a life to spend; without one the lives window
        // opens, and its Play brings the stage info back once a life is had.
        if (!HeartManager.CanUseHeart())
        {
            GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
            return;
        }
        GameState.Instance.PopUpStageInfo();
    }

    private void OnCloseClicked()
    {
        if (Lock)
        {
            return;
        }
        AudioController.Play("Button");
        UILoading.ShowLoading(() =>
        {
            GameState.Instance.BackToMap();
            Timer.AddDelayFunc(0.5f, () => UILoading.HideLoading(null));
        });
    }

    /// <summary>
    /// Shows the comment button of stage GlobalVars.CurStageNum while the stage comments are open
    /// (signed in to the server), and its comment count once the server told it.
    /// </summary>
    public static void RefreshLevelCommentBtn(UIButton btn, UILabel numLabel)
    {
        bool open = LevelCommentManager.Singleton != null &&
            CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess &&
            LevelCommentManager.Singleton.CheckCommentOpen();
        btn.gameObject.SetActive(open);
        numLabel.text = string.Empty;
        if (!open)
        {
            return;
        }
        int level = GlobalVars.CurStageNum;
        LevelCommentManager.Singleton.GetCommentNum(level, (int count) =>
        {
            if (level == GlobalVars.CurStageNum)
            {
                numLabel.text = count.ToString();
            }
        });
    }
}
