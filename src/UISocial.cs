/*
 * Runs a social popup with two tabs: a friend leaderboard and a message inbox. ShowSocialUI loads
 * the inbox and opens the message tab if it has any messages, otherwise the friend tab. ChangeTab
 * redraws the chosen tab from the cached lists m_friendData and m_msgData. Rows for both tabs are
 * pooled: the scene template becomes the first row, later rows are clones, and rows beyond the
 * data are hidden. Reading messages applies the heart limits and the 20-friend limit and sets
 * m_sync, so OnCloseWindow uploads user data. Delete mode and the ask-heart countdowns work on the
 * same friend rows, matched to m_friendData by row index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UISocial : UIWindow
{
    UIScrollView m_friendList;
    /// <summary>
    /// One flag per friend row, indexed like m_friendItems. OnGotoDelFriend allocates it,
    /// OnDelFriendCheck toggles it and OnCancleDelFriend sets it to null.
    /// </summary>
    bool[] m_friendSelects;

    /// <summary>
    /// Scene templates; AddFriendItem and AddMessageItem reuse each one as row 0 and clone it for
    /// later rows.
    /// </summary>
    Transform m_friendItem, m_messageItem;
    Transform m_tab1, m_tab2;

    Transform m_friend, m_message;
    Transform m_btnGroup1, m_btnGroup2, m_btnGroup3;
    /// <summary>
    /// Friend requests accepted whose Read callback has not returned yet; it is added to
    /// Friends.Count when checking the 20-friend limit, so requests in flight also count.
    /// </summary>
    public static int PendingFriendCount { get; set; }


    #region Friends
    
    /// <summary>
    /// Row pools that only grow; a row at index i shows m_friendData[i] or m_msgData[i] and is
    /// hidden when that index is past the data.
    /// </summary>
    List<Transform> m_friendItems = new List<Transform>();
    List<Transform> m_messageItems = new List<Transform>();
    #endregion

    #region Messages
    List<CloudMessageData> m_msgData = new List<CloudMessageData>();
    List<CloudFriendData> m_friendData = new List<CloudFriendData>();

    /// <summary>
    /// Parallel lists: m_updateLbls[i] counts down to m_sendLifeTime[i]. RefreshHeartTimeCount
    /// fills them, RefreshFriends clears them and OnUpdate reads them.
    /// </summary>
    List<UILabel> m_updateLbls = new List<UILabel>();
    List<DateTime> m_sendLifeTime = new List<DateTime>();
    UILabel m_emptyTxt;
    UISprite m_emptyImg;
    #endregion

    UIButton m_onekeyBtn;
    UIButton m_cancleBtn;
    /// <summary>
    /// True while a heart is flying to the HUD; OnReadMessage ignores clicks until the fly callback
    /// clears it.
    /// </summary>
    bool m_isFlyingHeart;
    /// <summary>
    /// Set whenever FriendHeart or SendFriendHeart changes, so OnCloseWindow knows to upload user
    /// data.
    /// </summary>
    bool m_sync;
    /// <summary>
    /// -1 means no tab is selected, 0 is friends and 1 is messages; OnShow re-applies this value
    /// and OnUpdate only runs the countdowns for 0.
    /// </summary>
    int m_curTab = -1;
    public override void OnCreate()
    {
        // Caches the child widgets and wires the static buttons; per-row buttons are wired later,
        // in AddFriendItem and AddMessageItem.
        base.OnCreate();
        m_friendList = GetChildComponent<UIScrollView>("FriendList");
        m_friend = GetChildComponent<Transform>("Friend");
        m_message = GetChildComponent<Transform>("Message");
        m_friendItem = GetChildComponent<Transform>("FriendItem");
        m_messageItem = GetChildComponent<Transform>("MessageItem");
        m_btnGroup1 = GetChildComponent<Transform>("BtnGroup1");
        m_btnGroup2 = GetChildComponent<Transform>("BtnGroup2");
        m_btnGroup3 = GetChildComponent<Transform>("BtnGroup3");
        m_emptyImg = GetChildComponent<UISprite>("EmptyImg");
        m_emptyTxt = GetChildComponent<UILabel>("EmptyMsg");
        m_tab1 = GetChildComponent<Transform>("Tab1");
        m_tab2 = GetChildComponent<Transform>("Tab2");
        m_onekeyBtn = GetChildComponent<UIButton>("OneKeyBtn");
        m_cancleBtn = GetChildComponent<UIButton>("CancelBtn");

        AddChildComponentMouseClick("CancelBtn", OnCancle);
        AddChildComponentMouseClick("AddFriendBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
        });
        AddChildComponentMouseClick("AddFriendBtn1", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
        });

        AddChildComponentMouseClick("DelFriendBtn", OnGotoDelFriend);
        AddChildComponentMouseClick("DelBtn1", OnDelFriend);
        AddChildComponentMouseClick("DelBtn2", OnCancleDelFriend);
        AddChildComponentMouseClick("OneKeyBtn", OnOneKeyDeal);
        AddChildComponentMouseClick("TabBtn1", () =>
        {
            ChangeTab(0);
        });
        AddChildComponentMouseClick("TabBtn2", () =>
        {
            ChangeTab(1);
        });
    }

    /// <summary>
    /// Stores the tab before redrawing it; any value other than 0 or 1 only stores it, so -1 leaves
    /// the current panels as they are.
    /// </summary>
    void ChangeTab(int tab)
    {
        m_curTab = tab;
        if (tab == 0)
        {
            m_tab1.gameObject.SetActive(true);
            m_tab2.gameObject.SetActive(false);
            RefreshFriends();
            // Runs after RefreshFriends so the delete checkboxes stay hidden on rows that were
            // just activated.
            SetDelFriendCheckVisible(false);
        }
        if (tab == 1)
        {
            m_tab1.gameObject.SetActive(false);
            m_tab2.gameObject.SetActive(true);
            RefreshMessages();
        }
    }
    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    #region Friends
    /// <summary>
    /// Refreshs the friends.
    /// </summary>
    void RefreshFriends()
    {
        // These two calls act only on rows that are active before this refresh, restoring the
        // heart and countdown widgets and the info slide left by delete mode.
        SetTimeCountAskHeartVisible(true);
        ResetFriendInfo();
        WindowHelper.LoadingData(this,false);
        m_sendLifeTime.Clear();
        m_updateLbls.Clear();
        m_friend.gameObject.SetActive(true);
        m_friendList.gameObject.SetActive(true);
        m_message.gameObject.SetActive(false);
        m_btnGroup3.gameObject.SetActive(false);
        m_friendData.Clear();
        // Takes the 19 friends with the highest AvailabeStage and adds the current user, so the
        // board shows at most 20 rows. For example, 25 friends give 19 friends plus the user.
        m_friendData = CloudLoginManager.Instance.CurrentUser.Friends.OrderByDescending(p => p.AvailabeStage).Take(19).ToList();
        m_friendData.Add(new CloudFriendData()
        {
            FriendUserId = CloudLoginManager.Instance.CurrentUser.UserId,
            Stars = CloudLoginManager.Instance.CurrentUser.Stars,
            AvailabeStage = CloudLoginManager.Instance.CurrentUser.AvailabeStage,
            DisplayName = CloudLoginManager.Instance.CurrentUser.DisplayName,
            HeadUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl
        });
        // Sorts again so the user's own entry is ranked among the friends by stage.
        m_friendData = m_friendData.OrderByDescending(p => p.AvailabeStage).ToList();
        // Keeps the normal button group hidden while the delete-mode group is showing.
        m_btnGroup1.gameObject.SetActive(!m_btnGroup2.gameObject.activeSelf);
        m_emptyImg.transform.parent.gameObject.SetActive(false);
        // Runs to the larger of the pool size and the data count, adding rows as needed, so
        // leftover rows from a longer earlier list are hidden by RefreshFriendItem.
        for (int i = 0; i < m_friendItems.Count || i < m_friendData.Count; i++)
        {
            if (i >= m_friendItems.Count)
            {
                AddFriendItem();
            }
            RefreshFriendItem(i);
        }

        // A count of 1 means only the user's own entry exists, so the empty-state image is shown
        // instead of the list.
        if (m_friendData.Count == 1)
        {
            m_friendList.gameObject.SetActive(false);
            m_btnGroup1.gameObject.SetActive(false);
            m_btnGroup2.gameObject.SetActive(false);
            m_btnGroup3.gameObject.SetActive(true);
            m_emptyImg.transform.parent.gameObject.SetActive(true);
            m_emptyImg.spriteName = "dog";
            m_emptyTxt.text = Localization.Get("FriendEmpty");
        }

        m_friend.FindChild("SplitT").gameObject.SetActive(m_friendData.Count != 1);
        m_friend.FindChild("SplitB").gameObject.SetActive(m_friendData.Count != 1);

        // Must run after the rows are refreshed, because it reads m_friendData through the active
        // rows and rebuilds the countdown lists cleared above.
        RefreshHeartTimeCount();
    }



    /// <summary>
    /// Assumes i is inside m_friendItems; an index past m_friendData hides the row. Rows are spaced
    /// 96 units below row 0, so row 3 sits at y0 - 288 and shows rank 4.
    /// </summary>
    public void RefreshFriendItem(int i)
    {
        Transform friendItem = m_friendItems[i];
        if (i < m_friendData.Count)
        {
            CloudFriendData data = m_friendData[i];
            if (!friendItem.gameObject.activeSelf)
            {
                friendItem.gameObject.SetActive(true);
            }
            friendItem.LocalPositionY(m_friendItems[0].transform.localPosition.y - i * 96);
            SocialHeadTexture head = UIToolkits.FindComponent<SocialHeadTexture>(friendItem, "SocialHead");
            UIToolkits.FindComponent<UILabel>(friendItem, "StageNum").text = data.AvailabeStage.ToString();
            // Shows the total of all entries in Stars.
            UIToolkits.FindComponent<UILabel>(friendItem, "StarNum").text = data.Stars.Sum().ToString();
            UIToolkits.FindComponent<UILabel>(friendItem, "UserName").text = data.DisplayName;
            UIToolkits.FindComponent<NumberDrawer>(friendItem, "Rank").SetNumberRapid(i + 1);
            head.TryDisplayHead(data.HeadUrl);
        }
        else
        {
            friendItem.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the inbox from the cached m_msgData; messages removed from the cache stay removed
    /// until it is emptied.
    /// </summary>
    public void RefreshMessages()
    {
        WindowHelper.LoadingData(this, false);
        m_friend.gameObject.SetActive(false);
        m_message.gameObject.SetActive(true);

        // Reloads only when the cache is empty, skipping AgreeUnLockHelp messages and keeping at
        // most 50.
        if (m_msgData.Count == 0)
            m_msgData = CloudStore.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp).Take(50).ToList();
        m_emptyImg.transform.parent.gameObject.SetActive(false);
        GetChildComponent<Transform>("OneKeyBtn").gameObject.SetActive(true);
        // Same grow-then-hide loop as the friend list, so stale message rows beyond the data are
        // hidden.
        for (int i = 0; i < m_messageItems.Count || i < m_msgData.Count; i++)
        {
            if (i >= m_messageItems.Count)
            {
                AddMessageItem();
            }
            RefreshMessageItem(i);
        }
        m_message.FindChild("SplitT").gameObject.SetActive(m_msgData.Count != 0);
        m_message.FindChild("SplitB").gameObject.SetActive(m_msgData.Count != 0);
        // With no messages the one-key button is hidden again after being shown above.
        if (m_msgData.Count == 0)
        {
            m_emptyImg.transform.parent.gameObject.SetActive(true);
            m_emptyImg.spriteName = "dog";
            m_emptyTxt.text = Localization.Get("MsgEmpty");
            GetChildComponent<Transform>("OneKeyBtn").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Draws message row i from m_msgData[i], 135 units below row 0, so row 2 sits at y0 - 270. The
    /// type sets the icon and text; the read state then decides which buttons show.
    /// </summary>
    void RefreshMessageItem(int i)
    {
        if (i < m_msgData.Count)
        {
            var msgData = m_msgData[i];

            UIButton btn1 = null, btn2 = null;
            UILabel content = null;
            SocialHeadTexture head = null;
            m_messageItems[i].gameObject.SetActive(true);
            m_messageItems[i].LocalPositionY(m_messageItems[0].localPosition.y - 135 * i);
            btn1 = UIToolkits.FindComponent<UIButton>(m_messageItems[i], "Btn1");
            btn1.gameObject.SetActive(true);
            btn2 = UIToolkits.FindComponent<UIButton>(m_messageItems[i], "Btn2");
            btn2.gameObject.SetActive(false);
            content = UIToolkits.FindComponent<UILabel>(m_messageItems[i], "Content");
            head = UIToolkits.FindComponent<SocialHeadTexture>(m_messageItems[i], "SocialHead");
            UIToolkits.FindComponent<UILabel>(m_messageItems[i], "UserName").text = msgData.DisplayName;
            UISprite delete = UIToolkits.FindComponent<UISprite>(m_messageItems[i], "State");
            UISprite wait = UIToolkits.FindComponent<UISprite>(m_messageItems[i], "Waitting");
            UISprite icon = UIToolkits.FindComponent<UISprite>(m_messageItems[i], "Icon");
            delete.gameObject.SetActive(false);
            btn2.gameObject.SetActive(true);

            // The text key is "MessageType" followed by the numeric type, so each message type
            // needs its own localized entry.
            content.text = Localization.Get("MessageType" + msgData.MsgType.ToInt());

            if (msgData.MsgType == KiiMsgType.SendGiftHeart || msgData.MsgType == KiiMsgType.SendAskHeart)
            {
                btn2.gameObject.SetActive(false);
                icon.spriteName = "Heart";
            }
            else if (msgData.MsgType == KiiMsgType.AskUnLockHelp)
            {
                // For unlock-help requests the localized text is a format string whose first
                // placeholder takes MsgData.
                content.text = string.Format(content.text, msgData.MsgData);
                btn2.gameObject.SetActive(false);
                icon.spriteName = "level";
            }
            else if (msgData.MsgType == KiiMsgType.AskHeart)
            {
                icon.spriteName = "Heart";
            }
            else
            {
                icon.spriteName = "None";
            }
            // Finished rows show only the delete state, read rows show the waiting sprite, and
            // unread rows show both buttons. This block sets the final visibility of Btn2,
            // replacing what the type checks above set.
            if (msgData.IsFinished)
            {
                btn1.gameObject.SetActive(false);
                btn2.gameObject.SetActive(false);
                wait.gameObject.SetActive(false);
                delete.gameObject.SetActive(true);
            }
            else if (msgData.IsRead)
            {
                btn1.gameObject.SetActive(false);
                btn2.gameObject.SetActive(false);
                wait.gameObject.SetActive(true);
                delete.gameObject.SetActive(false);
            }
            else
            {
                btn1.gameObject.SetActive(true);
                btn2.gameObject.SetActive(true);
                wait.gameObject.SetActive(false);
                delete.gameObject.SetActive(false);
            }
            head.TryDisplayHead(msgData.HeadUrl);
        }
        else
        {
            m_messageItems[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Btn2 handler: the clicked row's position in m_messageItems gives the matching m_msgData
    /// entry. The message is removed from the user's list, deleted and dropped from the cache
    /// before the inbox is redrawn.
    /// </summary>
    void OnReadMessage1()
    {
        var removeMsgdata = m_msgData[m_messageItems.IndexOf(UIButton.current.transform.parent)];
        CloudLoginManager.Instance.CurrentUser.Messages.Remove(removeMsgdata);
        removeMsgdata.Delete();
        m_msgData.Remove(removeMsgdata);
        RefreshMessages();
    }
    /// <summary>
    /// Btn1 handler; index was captured when the row was created and equals the row's position.
    /// Each limit check returns before anything changes, so a rejected message stays unread.
    /// </summary>
    void OnReadMessage(int index)
    {
        if (m_isFlyingHeart)
            return;
        var removeMsgdata = m_msgData[m_messageItems.IndexOf(UIButton.current.transform.parent)];

        // Pending requests count toward the cap; for example, 18 friends and 2 pending requests
        // reach 20, so a third request is refused.
        if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest && CloudLoginManager.Instance.CurrentUser.Friends.Count + PendingFriendCount >= 20)
        {
            UIMessageBox.Show(Localization.Get("MessageFriendsCountLimit"), true);
            return;
        }

        // Accepting a gift or returned heart raises FriendHeart, capped at 5. The fly animation
        // disables the one-key and close buttons until its callback runs.
        if (removeMsgdata.MsgType == KiiMsgType.SendGiftHeart || removeMsgdata.MsgType == KiiMsgType.SendAskHeart)
        {
            if (CloudLoginManager.Instance.CurrentUser.FriendHeart >= 5)
            {
                UIMessageBox.Show(Localization.Get("MessageGetHeartLimit"), true);
                return;
            }

            CloudLoginManager.Instance.CurrentUser.FriendHeart += 1;
            m_sync = true;
            m_onekeyBtn.isEnabled = false;
            m_cancleBtn.isEnabled = false;
            m_isFlyingHeart = true;
            HudManager.Instance.PlayFlyItem(PurchasedItem.Item_AddOneHeart, UIButton.current.transform, 1, () =>
            {
                m_onekeyBtn.isEnabled = true;
                m_cancleBtn.isEnabled = true;
                m_isFlyingHeart = false;
            });
        }

        if (removeMsgdata.MsgType == KiiMsgType.AskHeart)
        {
            // Answering a heart request raises SendFriendHeart, capped at 10.
            if (CloudLoginManager.Instance.CurrentUser.SendFriendHeart >= 10)
            {
                UIMessageBox.Show(Localization.Get("MessageHeartLimit"), true);
                return;
            }
            m_sync = true;
            CloudLoginManager.Instance.CurrentUser.SendFriendHeart += 1;
        }

        if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest)
        {
            // Counted before Read so a second click during the request sees it. Both callbacks
            // below decrement it again.
            PendingFriendCount++;
        }

        // The first callback is the success path: accepted friend requests refresh the map, the
        // inbox and, on the friend tab, the board before the row is redrawn. The second is the
        // failure path: it reopens the row when the friend cap is the cause.
        removeMsgdata.Read(() =>
        {
            if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest)
            {
                MapController.Instance.RefreshMapStages();
                RefreshMessages();
                if (m_curTab == 0)
                    RefreshFriends();
                PendingFriendCount--;
            }
            RefreshMessageItem(index);
        }, () =>
        {
            if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest)
            {
                PendingFriendCount--;
            }
            if (CloudLoginManager.Instance.CurrentUser.Friends.Count >= 20)
            {
                UIMessageBox.Show(Localization.Get("MessageFriendsCountLimit"), true);
                removeMsgdata.IsRead = false;
                RefreshMessageItem(index);
            }
        });
        // The message leaves the user's list at once but stays in m_msgData, so its row remains
        // and shows its new read state.
        CloudLoginManager.Instance.CurrentUser.Messages.Remove(removeMsgdata);
        RefreshMessages();

        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Fill A Heart From Inbox");
        }
    }

    public void ShowSocialUI()
    {
        // Set to -1 so any ChangeTab(m_curTab) before the tab choice below selects no tab.
        m_curTab = -1;
        Match3Application.Singleton.mCurGameState.PopUpWindow(this);

        m_friend.gameObject.SetActive(false);
        m_message.gameObject.SetActive(false);
        m_emptyImg.transform.parent.gameObject.SetActive(false);

        // Loaded here so the first tab can be chosen by whether the inbox has messages; the same
        // filter and 50-item cap as RefreshMessages apply.
        m_msgData = CloudStore.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp).Take(50).ToList();
        if (m_msgData.Count > 0)
        {
            ChangeTab(1);
            return;
        }

        ChangeTab(0);
    }

    public override void OnHide()
    {
        base.OnHide();
    }
    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        // Leaves delete mode's button group so the window reopens with the normal buttons.
        m_btnGroup2.gameObject.SetActive(false);
        m_btnGroup1.gameObject.SetActive(true);
    }
    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Uploads only when a heart counter changed; public data is refreshed on every close.
        if (m_sync)
            CloudLoginManager.Instance.UploadUserData();
        CloudLoginManager.Instance.RefreshMyPublicData();
        // Clearing the caches makes the next RefreshMessages reload the inbox from the store.
        m_friendData.Clear();
        m_msgData.Clear();
        m_sync = false;
    }
    public override void OnShow()
    {
        base.OnShow();
        // Re-enables the buttons and clears the flying flag in case a heart animation ended
        // without its callback, then redraws the current tab.
        m_onekeyBtn.isEnabled = true;
        m_cancleBtn.isEnabled = true;
        m_isFlyingHeart = false;
        ChangeTab(m_curTab);
    }
    /// <summary>
    /// Each frame on the friend tab, updates the ask-heart countdowns. When one expires, the board
    /// is rebuilt and the same index is checked again in the new lists.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_curTab == 0)
        {
            for (int i = 0; i < m_updateLbls.Count; i++)
            {
                TimeSpan ts = m_sendLifeTime[i] - GlobalVars.ServerTime;
                if (ts.TotalSeconds > 0f)
                {
                    // Keeps the first 8 characters of TimeSpan text, hh:mm:ss; a fresh
                    // 86400-second wait shows about 23:59:59.
                    m_updateLbls[i].text = ts.ToString().Substring(0, 8);
                }
                else
                {
                    RefreshFriends();
                    // RefreshFriends rebuilt the lists without the expired entry, so stepping back
                    // rechecks the entry that moved into this index.
                    i--;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Empties both caches so the next showing reloads from the user data, then closes this popup.
    /// </summary>
    void OnCancle()
    {
        m_msgData.Clear();
        m_friendData.Clear();
        Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false);
    }

    /// <summary>
    /// Processes every unread cached message under the same limits as OnReadMessage. A message over
    /// a cap is skipped, and only the last limit warning in info is shown.
    /// </summary>
    void OnOneKeyDeal()
    {
        bool flag = false;
        string info = string.Empty;
        
        if (m_msgData != null && m_msgData.Count > 0)
        {
            for (int i = 0; i < m_msgData.Count; i++)
            {
                var data = m_msgData[i];
                if (data.IsRead)
                    continue;
                if (data.MsgType == KiiMsgType.SendGiftHeart || data.MsgType == KiiMsgType.SendAskHeart)
                {
                    // For example, with FriendHeart at 4 and two unread gifts, the first raises it
                    // to 5 and the second is skipped with the limit warning.
                    if (CloudLoginManager.Instance.CurrentUser.FriendHeart >= 5)
                    {
                        info = Localization.Get("MessageGetHeartLimit");
                        continue;
                    }

                    m_sync = true;
                    CloudLoginManager.Instance.CurrentUser.FriendHeart += 1;
                }

                if (data.MsgType == KiiMsgType.AskHeart)
                {
                    if (CloudLoginManager.Instance.CurrentUser.SendFriendHeart >= 10)
                    {
                        info = Localization.Get("MessageHeartLimit");
                        continue;
                    }
                    m_sync = true;
                    CloudLoginManager.Instance.CurrentUser.SendFriendHeart += 1;
                }

                if (data.MsgType == KiiMsgType.SendFriendRequest)
                {
                    if (CloudLoginManager.Instance.CurrentUser.Friends.Count + PendingFriendCount >= 20)
                    {
                        info = Localization.Get("MessageFriendsCountLimit");
                        continue;
                    }
                    PendingFriendCount++;
                    // Friend requests use the callback form of Read to keep PendingFriendCount
                    // balanced and refresh the map; other types use the plain call.
                    data.Read(() =>
                    {
                        MapController.Instance.RefreshMapStages();
                        RefreshMessages();
                        PendingFriendCount--;
                    },()=>
                    {
                        PendingFriendCount--;
                    });
                }
                else
                {
                    data.Read();
                }
                flag = true;
            }
            // Once the friend cap is reached, friend requests still flagged unread are removed and
            // deleted. The loop runs backwards so RemoveAt does not shift entries it has not
            // checked yet.
            if (CloudLoginManager.Instance.CurrentUser.Friends.Count + PendingFriendCount >= 20)
            {
                for (int i = m_msgData.Count - 1; i >= 0; i--)
                {
                    var data = m_msgData[i];
                    if (data.MsgType == KiiMsgType.SendFriendRequest && !data.IsRead)
                    {
                        CloudLoginManager.Instance.CurrentUser.Messages.Remove(data);
                        m_msgData.RemoveAt(i);
                        data.Delete();
                        flag = true;
                    }
                }
            }
            if (flag)
            {
                RefreshMessages();
            }
            // Shows only one warning, for the last limit that was hit.
            if (!string.IsNullOrEmpty(info))
            {
                UIMessageBox.Show(info, true);
            }
        }
    }

    #region del 

    /// <summary>
    /// Enters delete mode by swapping button groups, showing checkboxes, sliding the row info aside
    /// and hiding heart widgets. Selections are sized to the row pool and start cleared.
    /// </summary>
    void OnGotoDelFriend()
    {
        m_btnGroup2.gameObject.SetActive(true);
        m_btnGroup1.gameObject.SetActive(false);

        SetDelFriendCheckVisible(true);

        MoveFriendInfo(true);
        SetTimeCountAskHeartVisible(false);

        m_friendSelects = new bool[m_friendItems.Count];
        for (int i = 0; i < m_friendItems.Count && i < m_friendData.Count; i++)
        {
            Transform checkBtn = m_friendItems[i].transform.FindChild("State");
            if (m_friendItems[i].gameObject.activeSelf)
            {
                SetCheckState(checkBtn, false);
            }
            // The user's own row gets no checkbox, so it can never be selected for deletion.
            if (m_friendData[i].FriendUserId == CloudLoginManager.Instance.CurrentUser.UserId)
            {
                checkBtn.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Does nothing when no row is selected. Otherwise it asks for confirmation; cancel closes the
    /// top popup and confirm runs the deletion.
    /// </summary>
    void OnDelFriend()
    {
        int delcount = m_friendSelects.Count(p => p);
        if (delcount == 0)
        {
            return;
        }
        UIMessageBox.MessageMode = UIMessageBox.ButtonMode.LeftCancel_RightOK;
        UIMessageBox.ShowConfirm(Localization.Get("DeleteFriendAlert"), true, () =>
        {
            Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false);
        }, () =>
        {
            OnDelFriendConfirm(delcount);
        }, Localization.Get("Cancel"), Localization.Get("Confirm"));

    }

    /// <summary>
    /// Deletes each selected friend by row index, both remotely and from the store. On a successful
    /// delete it refreshes the map and deletes that user's messages. The row index matches
    /// m_friendData because both come from the same refresh.
    /// </summary>
    void OnDelFriendConfirm(int delcount)
    {
        LocalUser.Current.GameStatistics.DeleteFriendCount += delcount;

        for (int i = 0; i < m_friendData.Count; i++)
        {
            if (m_friendSelects[i])
            {
                CloudLoginManager.Instance.CurrentUser.Friends.Remove(m_friendData[i]);
                // Captured in a local so the callback uses this friend even if m_friendData is
                // rebuilt by RefreshFriends before the callback runs.
                var fd = m_friendData[i];
                m_friendData[i].Delete((CloudObject d, CloudRequestState state) =>
                {
                    if (state.ResponseSuccess)
                    {
                        MapController.Instance.RefreshMapStages();
                        foreach (var msg in CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.FromUserId == fd.FriendUserId))
                        {
                            msg.Delete();
                        }
                    }
                });
                CloudStore.Instance.DeleteFriend(m_friendData[i].FriendUserId);
                m_friendList.ResetPosition();
            }
        }

        // Clears the selections before leaving delete mode so a later visit starts empty.
        for (int i = 0; i < m_friendSelects.Length; i++)
        {
            m_friendSelects[i] = false;
        }

        m_btnGroup2.gameObject.SetActive(false);
        m_btnGroup1.gameObject.SetActive(true);

        // Closes the confirmation popup and then rebuilds the board without the deleted friends.
        Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false);
        RefreshFriends();
        SetDelFriendCheckVisible(false);
    }

    /// <summary>
    /// Leaves delete mode without deleting. It slides the info back and shows each row's heart
    /// button or countdown again.
    /// </summary>
    void OnCancleDelFriend()
    {
        m_friendSelects = null;
        m_btnGroup2.gameObject.SetActive(false);
        m_btnGroup1.gameObject.SetActive(true);

        SetDelFriendCheckVisible(false);
        MoveFriendInfo(false);
        RefreshHeartTimeCount();
    }

    void OnDelFriendCheck(UIButton checkBtn)
    {
        // The clicked check button's parent is the row, so its position in the pool picks the flag
        // to toggle.
        int friendIndex = m_friendItems.IndexOf(UIButton.current.transform.parent);
        m_friendSelects[friendIndex] = !m_friendSelects[friendIndex];
        SetCheckState(checkBtn.transform, m_friendSelects[friendIndex]);
    }

    /// <summary>
    /// Asks a friend for a heart. It shows a waiting sprite and sets a 24-hour (86400 s) cooldown,
    /// then saves. The AskHeart message is sent only if the save succeeds.
    /// </summary>
    void OnAskHeart(GameObject item)
    {
        var fd = m_friendData[m_friendItems.IndexOf(UIButton.current.transform.parent)];
        UIButton.current.gameObject.SetActive(false);
        var waitSpr = UIToolkits.FindComponent<UISprite>(item.transform, "WaittingHeart");
        waitSpr.gameObject.SetActive(true);
        fd.RequestHeartTime = GlobalVars.ServerTime.AddSeconds(86400);
        fd.Save((d, state) =>
        {
            if (state.ResponseSuccess)
            {
                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskHeart);
            }
            // Runs on success or failure: the rebuild shows the countdown for the saved time, and
            // the TimeCount tweens restart so the countdown animates in.
            RefreshFriends();

            var timecount = item.transform.FindChild("TimeCount");

            var alpha = timecount.GetComponent<TweenAlpha>();
            alpha.ResetToBeginning();
            alpha.enabled = true;

            var scl = timecount.GetComponent<TweenScale>();
            scl.ResetToBeginning();
            scl.enabled = true;

            waitSpr.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Plays each active row's Info slide forward to make room for the checkbox, or in reverse to
    /// put it back.
    /// </summary>
    void MoveFriendInfo(bool forward)
    {
        for (int i = 0; i < m_friendItems.Count; i++)
        {
            if (m_friendItems[i].gameObject.activeSelf)
            {
                var tween = m_friendItems[i].transform.FindChild<TweenPosition>("Info");
                tween.enabled = true;
                if (forward)
                {
                    tween.PlayForward();
                }
                else
                {
                    tween.PlayReverse();
                }
            }
        }
    }

    /// <summary>
    /// Snaps each active row's Info slide back to its start position and stops it, with no
    /// animation.
    /// </summary>
    void ResetFriendInfo()
    {
        for (int i = 0; i < m_friendItems.Count; i++)
        {
            if (m_friendItems[i].gameObject.activeSelf)
            {
                var tween = m_friendItems[i].transform.FindChild<TweenPosition>("Info");
                tween.ResetToBeginning();
                tween.transform.localPosition = tween.from;
                tween.enabled = false;
            }
        }
    }

    void SetTimeCountAskHeartVisible(bool v)
    {
        for (int i = 0; i < m_friendItems.Count; i++)
        {
            if (m_friendItems[i].gameObject.activeSelf)
            {
                Transform p = m_friendItems[i].transform.FindChild("TimeCount");
                p.gameObject.SetActive(v);
                p = m_friendItems[i].transform.FindChild("HeartBtn");
                p.gameObject.SetActive(v);
            }
        }
    }
    void SetDelFriendCheckVisible(bool v)
    {
        for (int i = 0; i < m_friendItems.Count; i++)
        {
            if (m_friendItems[i].gameObject.activeSelf)
            {
                Transform p = m_friendItems[i].transform.FindChild("State");
                p.gameObject.SetActive(v);
            }
        }
    }
    /// <summary>
    /// Sets the heart widgets for each active row from the friend at the same index. The user's own
    /// row shows neither, a running cooldown shows its countdown, and otherwise the heart button is
    /// enabled.
    /// </summary>
    void RefreshHeartTimeCount()
    {
        for (int i = 0; i < m_friendItems.Count; i++)
        {
            Transform p = m_friendItems[i];
            if (p.gameObject.activeSelf)
            {
                var fd = m_friendData[i];
                var heartBtn = UIToolkits.FindComponent<UIButton>(p, "HeartBtn");
                var timeCount = UIToolkits.FindComponent<UILabel>(p, "TimeCount");
                if (fd.FriendUserId != CloudLoginManager.Instance.CurrentUser.UserId)
                {
                    heartBtn.gameObject.SetActive(true);
                    if ((fd.RequestHeartTime - GlobalVars.ServerTime).TotalSeconds > 0)
                    {
                        // Registers the label with its end time so OnUpdate ticks it down.
                        m_sendLifeTime.Add(fd.RequestHeartTime);
                        m_updateLbls.Add(timeCount);
                        heartBtn.gameObject.SetActive(false);
                        timeCount.gameObject.SetActive(true);
                    }
                    else
                    {
                        heartBtn.gameObject.SetActive(true);
                        timeCount.gameObject.SetActive(false);
                        heartBtn.isEnabled = true;
                    }
                }
                else
                {
                    timeCount.gameObject.SetActive(false);
                    heartBtn.gameObject.SetActive(false);
                }
            }
        }
    }

    void SetCheckState(Transform checkBtn, bool b)
    {
        Transform p = checkBtn.FindChild("Check");
        p.gameObject.SetActive(b);
    }

    #endregion

    /// <summary>
    /// Adds one friend row, using the template for the first row and a clone after that. The click
    /// handlers look up the row's index at click time.
    /// </summary>
    void AddFriendItem()
    {
        GameObject item;
        if (m_friendItems.Count == 0)
        {
            item = m_friendItem.gameObject;
        }
        else
        {
            item = UIToolkits.Instantiate(m_friendItem.gameObject);
        }
        item.gameObject.SetActive(false);

        UIButton heartBtn = UIToolkits.FindComponent<UIButton>(item.transform, "HeartBtn");
        UIToolkits.AddChildComponentMouseClick(heartBtn.gameObject, () =>
        {
            OnAskHeart(item);
        });

        UIButton checkBtn = UIToolkits.FindComponent<UIButton>(item.transform, "State");
        UIToolkits.AddChildComponentMouseClick(checkBtn.gameObject, () =>
        {
            OnDelFriendCheck(checkBtn);
        });

        UIToolkits.AddChildComponentMouseClick(item.gameObject, () =>
        {
            int index = m_friendItems.IndexOf(UIButton.current.transform);
            // A click on the row opens that friend's profile, found through the row's position in
            // the pool.
            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_friendData[index].FriendUserId, string.Empty, string.Empty);
        });
        m_friendItems.Add(item.transform);
    }

    /// <summary>
    /// Adds one message row. Its position is captured for Btn1, while Btn2 looks up its row at
    /// click time in OnReadMessage1.
    /// </summary>
    void AddMessageItem()
    {
        GameObject item;
        switch (m_messageItems.Count)
        {
            case 0:
                item = m_messageItem.gameObject;
                break;
            default:
                {
                    item = UIToolkits.Instantiate(m_messageItem.gameObject);
                }
                break;
        }
        item.gameObject.SetActive(false);
        item.gameObject.SetActive(true);
        int index = m_messageItems.Count;
        UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(item.transform, "Btn1").gameObject, () =>
        {
            OnReadMessage(index);
        });
        UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(item.transform, "Btn2").gameObject, OnReadMessage1);
        m_messageItems.Add(item.transform);
    }
}
