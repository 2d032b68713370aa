/*
 * A friend-adding popup with two tabs: a list of suggested players fetched from CloudStore, and a
 * field for sending a request by numeric ID. OnCreate builds a fixed pool of 20 row objects once,
 * reusing the template row as the first. Its click handlers find their row by its position in
 * m_list, and that position is also the index into m_friendNominations. ShowAddFriendUI fetches
 * the suggestions, then opens the list tab on success or the ID tab on failure. Requests from the
 * list go through OnAddFriend, which checks the friend limit and the account name before sending.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class UIAddFriend : UIWindow
{
    Transform m_tab1;
    Transform m_tab2;
    UIButton m_addBtn;
    UIButton m_oneKeyBtn;
    private Transform m_item;
    private UILabel m_userId;
    private UIInput m_numberIdTxt;
    private Transform m_addFrientTrnas;
    private Transform m_userTrans;


    /// <summary>
    /// Row pool in display order. A row's index here is also its suggestion index.
    /// </summary>
    private List<Transform> m_list = new List<Transform>();
    public override void OnCreate()
    {
        base.OnCreate();
        m_userTrans = GetChildComponent<Transform>("Users");
        m_item = GetChildComponent<Transform>("MessageItem");
        m_tab1 = GetChildComponent<Transform>("Tab1");
        m_tab2 = GetChildComponent<Transform>("Tab2");
        m_numberIdTxt = GetChildComponent<UIInput>("NumberIdTxt");
        m_userId=GetChildComponent<UILabel>("UserID");
		m_addFrientTrnas = GetChildComponent<Transform>("AddFriend");
        m_addBtn=GetChildComponent<UIButton>("AddBtn");
        m_oneKeyBtn = GetChildComponent<UIButton>("OneKeyBtn");
        // The template itself becomes row 0 and copies fill rows 1 to 19. Every row starts hidden
        // until a refresh shows it.
        for(int i=0;i<20;i++)
        {
            GameObject itemObject=null;
            if(i==0)
            {
                itemObject = m_item.gameObject;
            }
            else
            {
                itemObject = UIToolkits.Instantiate(m_item.gameObject);
            }
            itemObject.gameObject.SetActive(false);
            UIButton headBtn = UIToolkits.FindComponent<UIButton>(itemObject.transform, "HeartBtn");
            UIToolkits.AddChildComponentMouseClick(headBtn.gameObject, delegate
                                 {
                                    // The heart button's parent is taken as the row. This relies
                                    // on HeartBtn being a direct child of the row object;
                                    // otherwise IndexOf gives -1.
                                    int buttonIndex = m_list.IndexOf(UIButton.current.transform.parent);
                                     OnAddFriend(buttonIndex);
                                 });
            UIToolkits.AddChildComponentMouseClick(itemObject.gameObject, delegate
                                   {
                                       int buttonIndex = m_list.IndexOf(UIButton.current.transform);
                                       // Only rows whose index is below the suggestion count are
                                       // visible, so a clicked row's index falls inside the list.
                                       UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_friendNominations[buttonIndex].UserId, string.Empty, string.Empty);
                                   });
            m_list.Add(itemObject.transform);
        }
        AddChildComponentMouseClick("CancelBtn",delegate
                                                {
                                                    Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true);
                                                });

        AddChildComponentMouseClick("AddBtn",delegate
                                                {
                                                    // Accepted IDs are integers above 10000. A
                                                    // non-number such as "abc", or 10000 itself, ends in
                                                    // the AddFriendMsg4 notice and sends nothing.
                                                    int index=-1;
                                                    if(int.TryParse(m_numberIdTxt.value,out index))
                                                    {
                                                        if(index > 10000)
                                                        {
                                                            InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg1"), 1.5f);
                                                            // The button is locked while the request is pending.
                                                            // It is unlocked in both callbacks, and also when
                                                            // the ID is the player's own, which is refused
                                                            // without a request.
                                                            m_addBtn.isEnabled = false;
                                                                if(CloudStore.Instance.CurrentUser.NumberId == index)
                                                            {
                                                                    InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg7"), 1.5f);
                                                                m_addBtn.isEnabled =true;
                                                                return;
                                                            }
                                                            CloudStore.Instance.SendAddGameFriendRequest(index, delegate
                                                            {
                                                                m_numberIdTxt.value = string.Empty;
                                                                InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg2"), 1.5f);
                                                                m_addBtn.isEnabled =true;
                                                            },delegate(string errmsg){
                                                                // On failure, the server's error text is shown
                                                                // unchanged.
                                                                m_numberIdTxt.value = string.Empty;
                                                                InGameNoticeManager.Instance.AddNotice(errmsg, 1.5f);
                                                                m_addBtn.isEnabled = true;
                                                            });
                                                        }
                                                        else
                                                             InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg4"), 1.5f);
                                                     }
                                                     else
                                                     {
                                                         InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg4"), 1.5f);
                                                     }
                                                        });

        AddChildComponentMouseClick("TabBtn1", delegate
                                                {
                                                    ChangeTab(0);
                                                });


        AddChildComponentMouseClick("TabBtn2", delegate
                                                {
                                                    ChangeTab(1);
                                                });

        AddChildComponentMouseClick("OneKeyBtn", OnOneKeyBtn);
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        CloudLoginManager.Instance.RefreshMyPublicData();
    }

    /// <summary>
    /// Only 0 and 1 do anything. Each shows its tab root and redraws that tab's content.
    /// </summary>
    void ChangeTab(int tab)
    {
        if(tab == 0)
        {
            m_tab1.gameObject.SetActive(true);
            m_tab2.gameObject.SetActive(false);
            RefreshNominationFriends();
        }
        if(tab == 1)
        {
            m_tab1.gameObject.SetActive(false);
			m_tab2.gameObject.SetActive(true);
            RefreshAddFriend();
        }
    }

    /// <summary>
    /// Shows the list tab from the suggestions already held, without fetching them again.
    /// </summary>
    public void ShowFriendUI(int tabindex=0)
    {
        ChangeTab(0);
        Match3Application.Singleton.mCurGameState.PopUpWindow(this);
    }

    private void RefreshAddFriend()
    {
        m_userTrans.gameObject.SetActive(false);
        m_addFrientTrnas.gameObject.SetActive(true);
        m_userId.text = "ID:"+CloudLoginManager.Instance.CurrentUser.NumberId.ToString();
        m_numberIdTxt.value = string.Empty;

    }


    public override void OnShow()
    {
        base.OnShow();
    }
    /// <summary>
    /// Both content groups stay hidden while the loading indicator runs, so nothing old shows
    /// before the fetch ends.
    /// </summary>
    public void ShowAddFriendUI()
    {
        m_numberIdTxt.value=string.Empty;
        m_addBtn.isEnabled = true;
        m_userTrans.gameObject.SetActive(false);
        m_addFrientTrnas.gameObject.SetActive(false);
        WindowHelper.LoadingData(this,true);
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
        CloudStore.Instance.GetNominationFriends(delegate(List<CloudFriendNomination> list)
                                                 {
                                                     m_friendNominations=list;
                                                        WindowHelper.LoadingData(this, false);
                                                     ChangeTab(0);
                                                 },
                                                delegate{
                                                    WindowHelper.LoadingData(this, false);
                                                    ChangeTab(1);
                                                });
    }

    /// <summary>
    /// Starts empty, so the list tab shows no rows until a fetch succeeds.
    /// </summary>
    private List<CloudFriendNomination> m_friendNominations = new List<CloudFriendNomination>();
    
    private void RefreshNominationFriends()
    {
        m_userTrans.gameObject.SetActive(true);
        m_addFrientTrnas.gameObject.SetActive(false);
        // At most 10 of the 20 pooled rows are laid out, and rows past the suggestion count are
        // hidden. With 3 suggestions, rows 0, 1 and 2 land at offsets 0, -110 and -220 from row 0,
        // and rows 3 to 9 are hidden.
        for(int i=0;i<10;i++)
        {
            Transform itemObject=m_list[i];
            if(i < m_friendNominations.Count)
            {
                itemObject.gameObject.SetActive(true);
                CloudFriendNomination nom = m_friendNominations[i];
                // Row 0 is placed at its own y, so the base position read from it stays fixed
                // across refreshes.
                itemObject.LocalPositionY( m_list[0].transform.localPosition.y - i * 110);

                SocialHeadTexture icon = UIToolkits.FindComponent<SocialHeadTexture>(itemObject, "SocialHead");
                UIToolkits.FindComponent<UILabel>(itemObject, "StageNum").text = nom.AvailabeStage.ToString();
                UIToolkits.FindComponent<UILabel>(itemObject, "StarNum").text = nom.TotalStar.ToString();
                UIToolkits.FindComponent<UILabel>(itemObject, "UserName").text = nom.DisplayName;
                UIToolkits.FindComponent<UILabel>(itemObject,"Rank").text = (i+1) + ".";
                // A row that has already been requested shows the state sprite instead of the
                // heart button, so it cannot be clicked again.
                if(nom.HasSendRequest)
                {
                    UIToolkits.FindComponent<UISprite>(itemObject, "State").gameObject.SetActive(true);
                    UIToolkits.FindComponent<UIButton>(itemObject, "HeartBtn").gameObject.SetActive(false);
                }
                else
                {
                    UIToolkits.FindComponent<UISprite>(itemObject, "State").gameObject.SetActive(false);
                    UIToolkits.FindComponent<UIButton>(itemObject, "HeartBtn").gameObject.SetActive(true);
                }

				icon.TryDisplayHead(nom.HeadUrl);

            }
            else
            {
                itemObject.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns false when the request is refused, which stops the one-key loop. The limit counts
    /// current friends plus UISocial.PendingFriendCount, so with 18 friends and 2 pending nothing
    /// is sent.
    /// </summary>
    bool OnAddFriend(int index)
    {
		AudioController.Play("Button");

        if(CloudLoginManager.Instance.CurrentUser.Friends.Count + UISocial.PendingFriendCount >=20 )
        {
            UIMessageBox.Show(Localization.Get("MessageFriendsCountLimit"), true);
            return false;
        }
        
		// A default-type account, or one whose display name contains "user" in any letter case, is
		// sent to the rename window first.
		if(CloudLoginManager.Instance.CurrentUser.UserType == UserType.Default || CloudLoginManager.Instance.CurrentUser.DisplayName.ToLower().IndexOf("user") > -1)
		{
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIChangeName>());
            return false;
		}

        CloudFriendNomination nom = m_friendNominations[index];
        // The flag is set locally before the upload, so the row switches to its sent state at
        // once, whatever the upload result.
        nom.HasSendRequest = true;

        CloudStore.Instance.UploadGameMessage(nom.UserId, KiiMsgType.SendFriendRequest, null);
        RefreshNominationFriends();

        return true;
    }

    /// <summary>
    /// Sends to each suggestion in order and stops at the first refusal, such as reaching the
    /// limit. The button is disabled even when the loop stopped early.
    /// </summary>
    void OnOneKeyBtn()
    {
        for(int i=0;i<m_friendNominations.Count;i++)
        {
           bool ok =  OnAddFriend(i);
            if(!ok)
                break;

        }
        RefreshNominationFriends();
         m_oneKeyBtn.isEnabled = false;
    }
}
