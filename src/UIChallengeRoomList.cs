/*
 * Lists the challenge rooms the player can switch to and fills a header for the player's own room.
 * OnShow takes the rooms from ChallengeManager, rebuilds the clone rows with refreshData and fills
 * the header from RankManager's rank list. Each row's join button leads to ChangeRoom. ChangeRoom
 * asks CloudStore to switch rooms, reloads the challenge list, and waits for RankManager's load to
 * end before refreshing that window. OnShow always resets the filter to Recomanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIChallengeRoomList : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        m_curFilter = FilterType.Recomanded;
        // RoomItem1 is only a hidden template; the visible rows are clones of it.
        m_roomItem = GetChildComponent<Transform>("RoomItem1").gameObject;
        m_roomItem.SetActive(false);

        // Scales the whole UI by screen height over 1136, so a height of 1920 gives a ratio of
        // about 1.69.
        float ratio = BaseApplication.BaseSingleton.Height / 1136f;
        mUIObject.transform.localScale = new Vector3(ratio, ratio, 1f);

        m_myRoomItem = UIToolkits.FindChild(mUIObject.transform, "RankHead");
        m_noRoomLabel = GetChildComponent<UILabel>("NoRoomLabel");

        AddChildComponentMouseClick("CloseBtn", ()=>            
        {
            AudioController.Play("UIClose");
            HideWindow(true);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        m_curFilter = FilterType.Recomanded;
        m_noRoomLabel.gameObject.SetActive(false);
        m_roomList = ChallengeManager.ChallengeRooms;
        refreshData(m_curFilter);
        RefreshMyItem(m_myRoomItem);
    }

    /// <summary>
    /// Fills the header from the first three entries of the rank list. Slots past the end of the
    /// list, or with an empty name, are hidden.
    /// </summary>
    private void RefreshMyItem(Transform roomTran)
    {
        UILabel roomName = UIToolkits.FindComponent<UILabel>(roomTran, "RoomName");
        roomName.text = CloudStore.Instance.CurrentUser.ChallengeRoomId.ToString();
        for (int i = 0; i < 3; i++)
        {
            SocialHeadTexture icon = UIToolkits.FindComponent<SocialHeadTexture>(roomTran, "SocialHead" + (i + 1));
            UILabel name = UIToolkits.FindComponent<UILabel>(roomTran, "PlayerName" + (i + 1));
            List<CloudChallenge> myroomlist = RankManager.Singleton.GetRankList();

            if (myroomlist.Count <= i)
            {
                name.gameObject.SetActive(false);
                icon.gameObject.SetActive(false);
                continue;
            }

            if (!myroomlist[i].ChallengeName.Equals(string.Empty))
            {
                name.gameObject.SetActive(true);
                icon.gameObject.SetActive(true);
                icon.TryDisplayHead(myroomlist[i].HeadUrl);
                name.text = myroomlist[i].ChallengeName;
            }
            else
            {
                name.gameObject.SetActive(false);
                icon.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The current popup is closed and loading is shown before the request. If the request fails,
    /// loading is hidden and a join-failed message appears.
    /// </summary>
    private void ChangeRoom(int roomID)
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();

        UILoading.ShowLoading();

        CloudStore.Instance.ChangeChallengeRoom(roomID, () =>
        {
            HideWindow(true);
            // The rank cache is cleared before UIChallengeList.InitCloudData starts loading for
            // the new room.
            RankManager.Singleton.ClearCache();
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().InitCloudData();
            // Loading stays visible until the wait ends. The list window is refreshed even when
            // the load ended in Failed.
            Timer.AddDelayFunc(() =>
            {
                // The wait ends on Succeed or Failed, and every other state keeps it
                // waiting.
                if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Succeed)
                {
                    return true;
                }
                else
                {
                    if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Failed)
                    {
                        return true;
                    }

                    return false;
                }
            }, () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().ShowWindowRefresh();
                UILoading.HideLoading();
            });
        }, () =>
        {
            UILoading.HideLoading();
            UIMessageBox.Show(Localization.Get("TxtJoinRoomFailed"));
        });
    }

    /// <summary>
    /// Fills one row with the room id, a busy sprite chosen by EmptyPosition, the join handler, and
    /// up to three top players from room.Top3.
    /// </summary>
    private void RefreshItem(Transform roomTran,CloudRoom room)
    {        
        UILabel roomName = UIToolkits.FindComponent<UILabel>(roomTran, "RoomName");
        roomName.text = room.RoomId.ToString();
        // The room is captured in a local for the click lambda below.
        var curRoom = room;
        for (int i = 0; i < 3; i++)
        {
            SocialHeadTexture icon = UIToolkits.FindComponent<SocialHeadTexture>(roomTran, "SocialHead" + (i + 1));
            UILabel name = UIToolkits.FindComponent<UILabel>(roomTran, "PlayerName" + (i + 1));
            UIButton join = UIToolkits.FindComponent<UIButton>(roomTran, "JoinBtn");
            UISprite isBusy = UIToolkits.FindComponent<UISprite>(roomTran, "RoomBusyStatus");
            // With EmptyPosition above 500 the -g sprite is used, from 201 to 500 the -y sprite,
            // and 200 or less the -r sprite. For example, 350 picks -y.
            if (room.EmptyPosition > 500)
            {
                isBusy.spriteName = "WT_Room_color-g";
            }
            else if (room.EmptyPosition > 200)
            {
                isBusy.spriteName = "WT_Room_color-y";
            }
            else
            {
                isBusy.spriteName = "WT_Room_color-r";
            }
            // This sits inside the three-player loop, so the click handler is added only on the
            // first pass.
            if (i == 0) UIToolkits.AddChildComponentMouseClick(join.gameObject, () =>
            {
                // If the player has already challenged today, a confirmation appears first. Cancel
                // closes the popup and OK switches rooms.
                if (ChallengeManager.HasChallengeToday())
                {
                    UIMessageBox.MessageMode = UIMessageBox.ButtonMode.LeftCancel_RightOK;
                    UIMessageBox.ShowConfirm(Localization.Get("ChangeRoomWarning"), true, () =>
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                    }, () =>
                    {
                       ChangeRoom(curRoom.RoomId);
                    });
                }
                else
                {
                   ChangeRoom(curRoom.RoomId);
                }
            });
            // room.Top3 is indexed 0 to 2, so it must hold at least three entries. Head URLs get a
            // "Head" prefix here, unlike in RefreshMyItem.
            if (!room.Top3[i].ChallengeName.Equals(string.Empty))
            {
                icon.TryDisplayHead("Head" + room.Top3[i].HeadUrl);
                name.text = room.Top3[i].ChallengeName;
            }
            else
            {
                name.gameObject.SetActive(false);
                icon.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Holds the clones made by refreshData, which destroys them all and rebuilds the list on each
    /// call.
    /// </summary>
    List<Transform> m_roomItemList = new List<Transform>();

    private void refreshData(FilterType filter)
    {
        for (int i = 0; i < m_roomItemList.Count; i++)
        {
            GameObject.Destroy(m_roomItemList[i].gameObject);
        }
        m_roomItemList.Clear();
        int addCount = 0;
        // Rooms with the most EmptyPosition come first, and the sorted order is stored back into
        // m_roomList.
        m_roomList = m_roomList.OrderByDescending(p => p.EmptyPosition).ToList();
        for (int i = 0; i < m_roomList.Count; i++)
        {
            var curRoom = m_roomList[i];
            // The player's current room and rooms whose State is 0 get no row.
            if (curRoom.RoomId == CloudStore.Instance.CurrentUser.ChallengeRoomId)
            {
                continue;
            }
            if (curRoom.State == 0)
            {
                continue;
            }
            // Star1, Star2 and Star3 keep only rooms with Area 0, 1 and 2; Recomanded keeps every
            // area.
            if (filter!=FilterType.Recomanded)
            {
                if (filter == FilterType.Star1 && curRoom.Area != 0)
                {
                    continue;
                }
                if (filter == FilterType.Star2 && curRoom.Area != 1)
                {
                    continue;
                }
                if (filter == FilterType.Star3 && curRoom.Area != 2)
                {
                    continue;
                }
            }
            GameObject roomItem = GameObject.Instantiate(m_roomItem) as GameObject;
            m_roomItemList.Add(roomItem.transform);
            roomItem.transform.parent = m_roomItem.transform.parent;
            roomItem.transform.localScale = m_roomItem.transform.localScale;
            // Rows stack 190 units apart downward from y 313, so the third row (addCount 2) sits
            // at 313 - 380 = -67.
            roomItem.transform.localPosition = new Vector3(0, 313 - addCount * 190, 0);
            roomItem.SetActive(true);
            RefreshItem(roomItem.transform, curRoom);
            addCount++;
        }
        // The label shows when no row was added, either because the list was empty or because
        // every room was skipped.
        if (addCount == 0)
        {
            m_noRoomLabel.gameObject.SetActive(true);
        }
        else
        {
            m_noRoomLabel.gameObject.SetActive(false);
        }       
    }

    private GameObject m_roomItem;
    private Transform m_myRoomItem;
    private List<CloudRoom> m_roomList;
    private FilterType m_curFilter;
    private UILabel m_noRoomLabel;
}
