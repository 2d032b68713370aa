/*
 * Shows the player's bag items as a grid, with a pop-up board that describes a selected item and
 * can use it. RefreshItems pulls the current bag from the item manager, grows a pool of cloned
 * cells as needed, and wires each cell's button to open the board for its item. The board keeps
 * the selected item in m_currentItem, and OnUpdate uses it to tick a time-left label. Using an
 * item consumes one, adds hearts for the heart items and redraws the grid. The grid is also
 * redrawn when the manager reports timed-out items while the window is visible.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Linq;
public class UIBaggage : UIWindow {

    /// <summary>
    /// Cell pool; index 0 is the template cell from the window, and the others are clones kept
    /// between refreshes.
    /// </summary>
    List<Transform> m_items = new List<Transform>();
    UITweener m_introBoard;
    GameUserItemManager.GameUserItem m_currentItem;
    List<GameUserItemManager.GameUserItem> m_storeItems;
    UILabel m_timeCountDown;
    /// <summary>
    /// Time of the last countdown text update; OnUpdate rewrites the label at most once a second.
    /// </summary>
    float m_lastupdatetime;

    public override void OnCreate()
    {
        m_items.Add(GetChildComponent<Transform>("ItemTrans"));

        m_introBoard = GetChildComponent<UITweener>("IntroBoard");
        m_timeCountDown = GetChildComponent<UILabel>("TimeCount");

        // The manager's timeout event triggers a redraw so expired items drop out of the grid.
        GameUserItemManager.Instance.OnItemTimeOut += Instance_OnItemTimeOut;
        // Tapping the board plays its tween backwards and hides it when that finishes; old finish
        // handlers are cleared first so a forward play's handlers don't fire.
        m_introBoard.gameObject.AddChildComponentMouseClick(() =>
        {
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            EventDelegate.Set(m_introBoard.onFinished, () =>
            {
                m_introBoard.gameObject.SetActive(false);
            });
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("UseBtn", () =>
        {
            UseItem();
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            EventDelegate.Set(m_introBoard.onFinished, () =>
            {
                m_introBoard.gameObject.SetActive(false);
            });
        });
    }
    void Instance_OnItemTimeOut(List<GameUserItemManager.GameUserItem> timeOutItems)
    {
        if (!Visible) return;
        RefreshItems();
    }
    public override void OnShow()
    {
        base.OnShow();
        RefreshItems();
        // The board starts hidden each time the window opens, until a cell is tapped.
        m_introBoard.gameObject.SetActive(false);
    }

    void RefreshItems()
    {
        m_storeItems = GameUserItemManager.Instance.GetBagItems();
        // Every pooled cell is hidden first, so cells past the current item count stay hidden.
        for (int j = 0; j < m_items.Count; j++)
        {
            m_items[j].gameObject.SetActive(false);
        }

        for (int i = 0; i < m_storeItems.Count; i++)
        {
            Transform t = null;
            // A clone is added only while the pool is shorter than the bag; for example, a pool of
            // 1 with 3 items gains clones at i = 1 and i = 2.
            if (i > 0 && m_items.Count < m_storeItems.Count)
            {
                t = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                m_items.Add(t);
            }
            
            GameUserItemManager.GameUserItem item = m_storeItems[i];
            t = m_items[i];
            t.gameObject.SetActive(true);
            t.name = "Item" + i;
            // Cells form a three-column grid 160 units apart, rows 170 apart; item 4 sits in
            // column 1, row 1, at +160 x and -170 y from cell 0.
            t.LocalPositionX(m_items[0].localPosition.x + (i % 3) * 160);
            t.LocalPositionY(m_items[0].localPosition.y - (i / 3) * 170);

            UIToolkits.FindComponent<UILabel>(t, "ItemName").text = Localization.Get("ItemName" + m_storeItems[i].Item.ToInt());
            UIToolkits.FindComponent<UILabel>(t, "ItemNum").text = "x" + item.Count;
            if(item.Type == GameUserItemManager.UserItemType.Time)
            {
                UIToolkits.FindComponent<UISprite>(t, "TimeItem").gameObject.SetActive(true);
            }
            else
            {
                UIToolkits.FindComponent<UISprite>(t, "TimeItem").gameObject.SetActive(false);
            }
            var btn = UIToolkits.FindComponent<UIButton>(t, "ItemBtn");
            btn.normalSprite = m_storeItems[i].Item.ToString();
            // t and item are declared inside the loop, so each click handler holds its own cell
            // and item.
            UIToolkits.AddChildComponentMouseClick(btn.gameObject, () =>
                {
                    m_introBoard.transform.position = t.position;
                    UIToolkits.FindComponent<UILabel>(m_introBoard.transform, "ItemName").text = Localization.Get("ItemName" + item.Item.ToInt());
                    UIToolkits.FindComponent<UILabel>(m_introBoard.transform, "ItemIntro").text = Localization.Get("Intro_" + item.Item.ToString());
                    m_introBoard.gameObject.SetActive(true);

                    m_introBoard.onFinished.Clear();
                    // Resets the tween to the start and plays it forward, so the board opens in
                    // full even when a close was still running.
                    m_introBoard.direction = AnimationOrTween.Direction.Forward;
                    m_introBoard.ResetToBeginning();
                    m_introBoard.PlayForward();

                    // Zeroing the timestamp lets the next OnUpdate write the countdown at once.
                    m_lastupdatetime = 0;
                    // The countdown shows only for items with an end time and time still left.
                    if (item.EndTime != System.DateTime.MinValue && item.LeftTime > System.TimeSpan.Zero)
                    {
                        m_timeCountDown.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_timeCountDown.gameObject.SetActive(false);
                    }
                    m_currentItem = item;

                    // The use button appears only for items marked usable in the bag while hearts
                    // are below the maximum.
                    bool userBtnActive = item.ItemData.UseInBag && HeartManager.HeartCount != HeartManager.MaxHeartCount;
                    UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn").gameObject.SetActive(userBtnActive);

                    UISprite sptBg = m_introBoard.transform.FindChild<UISprite>("ContentBg");
                    // The background is taller and raised when the use button shows: height 240 at
                    // y 290, against 180 at y 230.
                    if (userBtnActive)
                    {
                        sptBg.transform.localPosition = new Vector3(0, 290, 0);
                        sptBg.height = 240;
                    }
                    else
                    {
                        sptBg.transform.localPosition = new Vector3(0, 230, 0);
                        sptBg.height = 180;
                    }
                });
        }

        // The empty-bag marker shows only when the bag holds no items.
        if (m_storeItems.Count == 0)
        {
            GetChildComponent<Transform>("Empty").gameObject.SetActive(true);
        }
        else
        {
            GetChildComponent<Transform>("Empty").gameObject.SetActive(false);
        }
    }

    void UseItem()
    {
        GGManager.Log("UIBaggage UseItem:" + m_currentItem.Item);
        // Consumes one of the selected item, then adds hearts by type: one, five, or
        // HeartManager.MaxHeartCount for the full refill item; other items add none.
        GameUserItemManager.Instance.UseItem(m_currentItem.Item, 1);
        GGManager.Log("UIBaggage UseItem2");
        AudioController.Play("Purchase");
        switch (m_currentItem.Item)
        {
            case PurchasedItem.Item_AddOneHeart:
                HeartManager.AddHeart(1);
                break;
            case PurchasedItem.Item_Add5Heart:
                HeartManager.AddHeart(5);
                break;
            case PurchasedItem.Item_Hearts:
                HeartManager.AddHeart(HeartManager.MaxHeartCount);
                break;
        }
        // Redraws the grid so the new count, or the item's removal, shows.
        RefreshItems();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if(m_currentItem != null && m_timeCountDown.gameObject.activeSelf)
        {
            // Rewrites the time-left text once a second while a board with a countdown is open.
            if (Timer.GetSysTimeSinceStartUp() - m_lastupdatetime > 1)
            {
                m_lastupdatetime = Timer.GetSysTimeSinceStartUp();
                m_timeCountDown.text = string.Format(Localization.Get("ItemTimeOut"), StringHelper.GetTimeCountDownString(m_currentItem.LeftTime));
            }
        }
    }
}
