/*
 * Inbox popup that, on show, hides the NoMessage child and calls Refresh, whose body is empty, so
 * no messages are listed. m_messagelist starts out holding the template item.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIInBoxMessage : UIWindow 
{
    Transform m_messageItem;
    List<Transform> m_messagelist;
    List<CloudMessageData> m_listmsg;

    int m_startY;

    public override void OnCreate()
    {
        base.OnCreate();
        m_messageItem = GetChildComponent<Transform>("MessageItem");
        m_messagelist = new List<Transform> ();
        m_messagelist.Add (m_messageItem);
        // Cancel closes through the current game state's popup handling rather than HideWindow.
        AddChildComponentMouseClick("CancelBtn",()=>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false); 
            }
        );
    }

    void OnCancel()
    {
        HideWindow(true);
    }
    public void Refresh()
    {

    }
    public override void OnShow()
    {
        base.OnShow();
        Transform trans = GetChildComponent<Transform>("NoMessage");
        trans.gameObject.SetActive(false);
        Refresh();
    }

}
