/*
 * Shows a bottom-anchored five-star rating popup. Star clicks record the chosen index, OK submits
 * it once, and after a half-second delay OnUpdate runs a timed sequence from loading to complete
 * to closing. Submitting stores HasComment in DB, and a five-star choice also opens the rating
 * URL.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIComment : UIWindow
{
    private UILabel m_commentInfo;
    private UISprite m_loading;
    private UISprite m_complete;
    private UISprite m_loadingBg;
    private Transform m_starsTran;
    private List<UIButton> m_stars;
    private float m_startTime;
    private bool m_click;
    /// <summary>
    /// Index of the chosen star, 0 to 4; -1 means none chosen yet and blocks OK.
    /// </summary>
    private int m_index = -1;
    
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_commentInfo = GetChildComponent<UILabel>("CommentInfoTxt");
        m_loading = GetChildComponent<UISprite>("Loading");
        m_complete = GetChildComponent<UISprite>("Complete");
        m_starsTran = GetChildComponent<Transform>("Comment");
        m_loadingBg = GetChildComponent<UISprite>("LoadingBg");

        m_stars = new List<UIButton>();
        for (int i = 0; i < 5; i++)
        {
            m_stars.Add(GetChildComponent<UIButton>("Star" + (i + 1)));
            AddChildComponentMouseClick("Star" + (i + 1),OnStarClick);
        }

        AddChildComponentMouseClick("OKBtn", delegate()
        {
            // Ignored before a star is chosen or once the sequence has started; the button is also
            // disabled here, so it cannot be clicked again during the half second before m_click
            // is set.
            if (m_index == -1) return;
            if (m_click) return;
            this.GetChildComponent<UIButton>("OKBtn").isEnabled = false;
            // Only index 4, five stars, opens the rate URL; every rating shows the same thank-you
            // text and logs an event named with the star count, e.g. "Social:Rate Stars5".
            if (m_index == 4)
            {                
                m_commentInfo.text = Localization.Get("UICommentInfo2");
                Application.OpenURL(GameEnviroment.Instance.RateUrl);
            }
            else
            {                
                m_commentInfo.text = Localization.Get("UICommentInfo2");
            }
            if(GameEnviroment.Instance.EnableGA)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Rate Stars" + (m_index + 1), 1.0f);
            GlobalVars.HasComment = 1;
            DB.SetInt("HasComment",GlobalVars.HasComment);
            Timer.AddDelayFunc(0.5f, () =>
            {
                m_startTime = Timer.GetSysTimeSinceStartUp();
                m_click = true;
                m_starsTran.gameObject.SetActive(false);
            });
        });
    }

    private void OnStarClick()
    {
        // Stars up to and including the clicked one get the lit sprite; e.g. clicking Star3 gives
        // index 2, lighting stars 1 to 3 and dimming 4 and 5.
        m_index = m_stars.IndexOf(UIButton.current);
        for (int i = 0; i < 5; i++)
        {
            if (i <= m_index)
            {
                m_stars[i].normalSprite = "starComment";
            }
            else
            {
                m_stars[i].normalSprite = "starComment1";
            }
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_click)
        {
            // Timed from m_startTime: under 1 second shows loading, 1 to 2 seconds shows complete,
            // nothing changes from 2 to 3, and after 3 the popup closes. Setting m_startTime to -1
            // fails the > 0 checks, so the close runs only once.
            if (Timer.GetSysTimeSinceStartUp() - m_startTime < 1 && m_startTime > 0)
            {
                m_loadingBg.gameObject.SetActive(true);
                m_loading.gameObject.SetActive(true);
            }
            else if (Timer.GetSysTimeSinceStartUp() - m_startTime < 2 && m_startTime > 0)
            {
                m_loading.gameObject.SetActive(false);
                m_loadingBg.gameObject.SetActive(false);
                m_complete.gameObject.SetActive(true);
            }
            else if (Timer.GetSysTimeSinceStartUp() - m_startTime > 3 && m_startTime > 0)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                m_startTime = -1;
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        AudioController.Play("BoardIn");
        m_click = false;
        m_commentInfo.text = Localization.Get("UICommentInfo1");
        m_loading.gameObject.SetActive(false);
        m_loadingBg.gameObject.SetActive(false);
        m_complete.gameObject.SetActive(false);
        m_starsTran.gameObject.SetActive(true);
        for (int i = 0; i < 5; i++)
        {
            m_stars[i].isEnabled = true;
        }
        // Clearing the index means a reopened popup needs a new star choice before OK does
        // anything.
        m_index = -1;
        this.GetChildComponent<UIButton>("OKBtn").isEnabled = true;
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
    }
}
