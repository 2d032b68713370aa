/*
 * Help window with seven pages. Next cycles through them, and each refresh activates only the Help
 * child for the current page and marks its page indicator. Every show starts again at the first
 * page, and closing goes through the game state or the login state depending on the current flow.
 */
using UnityEngine;
 

public class UIHowToPlay : UIWindow
{
    /// <summary>
    /// The length must match PAGE_COUNT.
    /// </summary>
    private UISprite[] m_pages = new UISprite[7];
    private int m_curPicNum = 0;
    private const int PAGE_COUNT = 7;

    public override void OnCreate()
    {
        base.OnCreate();
        UnityEngine.Transform m_pagesTrans = GetChildComponent<UnityEngine.Transform>("Pages");
        for (int i = 0; i < PAGE_COUNT; i++) 
        {
            m_pages[i] = m_pagesTrans.FindChild<UISprite>("Page" + (i + 1));
            m_pages[i].MakePixelPerfect();
        }

        AddChildComponentMouseClick("CloseBtn", OnClose);
        AddChildComponentMouseClick("NextBtn", Next);
    }

    public override void OnShow()
    {
        base.OnShow();
        m_curPicNum = 0;
        Refresh();
    }

    public void OnClose()
    {
        // The three game modes close the popup through the game state; any other flow uses the
        // login state.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal||GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) 
        {
            GameState.Instance.ClosePopUpWindow(true, false);
        } 
        else 
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        }

    }

    void Next()
    {        
        // Wraps around: after index 6 it returns to 0.
        m_curPicNum = (m_curPicNum + 1) % PAGE_COUNT;
        Refresh();
    }

    void Refresh()
    {
        for (int i = 0; i < PAGE_COUNT; ++i)
        {
            // Looked up by name on each refresh, so Help1..Help7 must exist under the window root.
            Transform helpTrans = UIToolkits.FindChild(mUIObject.transform, "Help" + (i + 1));

            if (i == m_curPicNum)
            {
                helpTrans.gameObject.SetActive(true);
                m_pages[i].spriteName = "HelpPageActive";
            }
            else
            {
                helpTrans.gameObject.SetActive(false);
                m_pages[i].spriteName = "HelpPage";
            }
        }
    }
}
