/*
 * Lists up to 20 friends whose request wait has run out and lets the player pick which of them to
 * ask for hearts or, by type, for help opening a blocker. ShowFriendRequestUI sets the request
 * type and pops the window up. OnShow selects every slot and calls RefreshFriends, which filters
 * the current user's friends by the wait time for that type and fills the head slots. Head clicks
 * toggle a slot's entry in m_select. SendBtn then walks m_select in step with m_listFriendData, so
 * slot i always stands for friend i of the last refresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIFriendsRequest : UIWindow
{
    /// <summary>
    /// One flag per head slot, indexed like m_listTrans and m_listFriendData; its length of 20
    /// matches the slot count built in OnCreate.
    /// </summary>
    bool[] m_select = new bool[20];
    UISprite m_empty;
    UILabel m_infoTxt;
    List<Transform> m_listTrans = new List<Transform>();
    List<CloudFriendData> m_listFriendData;
    int m_type = 0; 

    /// <summary>
    /// Values of m_type: 0 asks friends for hearts, UnLockBomber asks them to help open a blocker.
    /// </summary>
    public static class FriendsRequestType
    {
        public const int UnLockBomber = 1;
    }
    public override void OnCreate()
    {
        base.OnCreate();
        Transform head = GetChildComponent<Transform>("Head1");
        m_empty = GetChildComponent<UISprite>("EmptyImg");
        m_empty.transform.parent.gameObject.SetActive(false);

        m_infoTxt = GetChildComponent<UILabel>("IntroText0");

        // Builds 20 head slots by reusing the Head1 template as slot 0 and cloning it for the
        // rest, laid out four to a row.
        for (int i = 0;i < 20;i++)
        {
            Transform temp = null;
            if(i > 0)
            {
                temp = UIToolkits.Instantiate(head.gameObject).transform;
            }
            else
            {
                temp = head;
            }

            // Columns are 120 apart and rows 135 apart, for example slot 6 is column 2 and row 1,
            // so it sits at +240 across and -135 down from Head1.
            temp.localPosition = new Vector3(head.transform.localPosition.x + i % 4 * 120, head.transform.localPosition.y - i / 4 * 135,0) ;
            temp.gameObject.SetActive(false);
            // The click goes to the object holding the UIButton, and OnHeadClick looks that
            // transform up in m_listTrans to find its slot.
            UIToolkits.AddChildComponentMouseClick(temp.GetComponent<UIButton>().gameObject,OnHeadClick);
            m_listTrans.Add(temp);
        }

        AddChildComponentMouseClick("CloseBtn", () => 
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("AddFriendBtn", () => 
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
        });

        // Sends one request per selected slot; the confirmation box shows once if anything was
        // selected, without waiting for the saves to finish.
        AddChildComponentMouseClick("SendBtn", () => 
        {
            bool isSend = false;
            for(int i = 0;i < m_select.Length;i++)
            {
                if(m_select[i])
                {
                    CloudFriendData fd = m_listFriendData[i];
                    // Sets a 24-hour wait (86400 seconds) before this friend shows up again, on
                    // the wait time that matches the request type.
                    if (m_type == 1)
                    {
                        fd.RequestHelpTime = GlobalVars.ServerTime.AddSeconds(86400);
                    }
                    else
                    {
                        fd.RequestHeartTime = GlobalVars.ServerTime.AddSeconds(86400);
                    }
                    // The message goes out only after the new wait time has been saved; the help
                    // request carries the current stage number as its text.
                    fd.Save((d, state) =>
                    {
                        if (state.ResponseSuccess)
                        {
                            if (m_type == 0)
                            {
                                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskHeart, null, null, string.Empty);
                            }
                            else if (m_type == 1)
                            {
                                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskUnLockHelp, null, null, GlobalVars.CurStageNum.ToString());
                            }
                        }
                    });
                    isSend = true;
                }
            }

            if(isSend)
            {
                UIMessageBox.Show(Localization.Get("UIAskFriendHeartSuccess"), false, null, "UIMessageTitle");
            }
        });
    }

    void OnHeadClick()
    {
        // Finds which slot was clicked and flips its selection, then redraws so the checkbox
        // sprite matches.
        int index = m_listTrans.IndexOf(UIButton.current.transform);
        m_select[index] = !m_select[index];
        RefreshFriends();
    }

    public override void OnShow()
    {
        base.OnShow();

        // Every slot starts selected; RefreshFriends then clears the slots beyond the friend
        // count.
        for (int i = 0; i < m_select.Length; i++)
        {
            m_select[i] = true;
        }

        RefreshFriends();
    }

    public void RefreshFriends()
    {
        //刷新好友头像
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            // Without a login there is nothing to list; the slots keep their last look, but
            // nothing stays selected.
            for (int i = 0; i < m_select.Length; i++)
            {
                m_select[i] = false;
            }
            return;
        }

        
        // Only friends whose wait time for this request type has already passed are listed,
        // because the difference to the server time must be zero or less.
        WindowHelper.LoadingData(this);
        if (m_type == 0)
        {
            m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends.Where((p) => { return (p.RequestHeartTime - GlobalVars.ServerTime).TotalSeconds <= 0; }).ToList();
        }
        else if (m_type == 1)
        {
            m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends.Where((p) => { return (p.RequestHelpTime - GlobalVars.ServerTime).TotalSeconds <= 0; }).ToList();
        }

        for (int i = 0; i < 20;i++)
        {
            if(i < m_listFriendData.Count)
            {
                m_listTrans[i].gameObject.SetActive(true);
                UIButton btn = m_listTrans[i].GetComponent<UIButton>();
                //头像
                SocialHeadTexture tt = UIToolkits.FindComponent<SocialHeadTexture>(m_listTrans[i], "SocialHead");
                tt.TryDisplayHead(m_listFriendData[i].HeadUrl);
                //名字
                UILabel nameLabel = UIToolkits.FindComponent<UILabel>(m_listTrans[i], "NameLabel");
                nameLabel.text = m_listFriendData[i].DisplayName;

                // A selected slot shows the ticked checkbox sprite and an unselected one shows the
                // empty box.
                if(m_select[i])
                {
                    btn.normalSprite = "CheckBox";
                }
                else
                {
                    btn.normalSprite = "CheckBoxBg";
                }
            }
            else
            {
                m_listTrans[i].gameObject.SetActive(false);
                // Clearing unused slots keeps SendBtn from reading past the end of
                // m_listFriendData.
                m_select[i] = false;
            }
        }


        // With no friend to list, the empty panel replaces the Body panel.
        if (m_listFriendData.Count == 0)
        {
            m_empty.transform.parent.gameObject.SetActive(true);
            GetChildComponent<Transform>("Body").gameObject.SetActive(false);
        }
        else
        {
            m_empty.transform.parent.gameObject.SetActive(false);
            GetChildComponent<Transform>("Body").gameObject.SetActive(true);
        }
    }

    public void ShowFriendRequestUI(int type = 0)
    {
        WindowHelper.LoadingData(this,true);
        // The type is set before the window is shown because RefreshFriends reads it to choose
        // which wait time to filter on.
        m_type = type;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);

        if(type == 0)
        {
            m_infoTxt.text = Localization.Get("UIAskAllHeartTxt");
        }
        else
        {
            m_infoTxt.text = Localization.Get("UIAskAllHelpTxt");
        }
    }

}
