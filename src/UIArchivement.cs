/*
 * Lists the game's achievements in two tabs, normal type and every other type, and lets the player
 * claim each one's reward. OnCreate builds a shared pool of list rows, and OnShow re-reads both
 * lists with claimable entries first. Tab buttons then fill those rows from one list, and
 * ChangeTab records which list is current. A row's claim button looks up its entry through the
 * current tab and the row index, grants the reward, and redraws that row and the tab badges.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIArchivement : UIWindowDelayShow
{
    UIScrollView m_scrollview;
    /// <summary>
    /// Rows in the list view map to entries of these lists by index, so OnShow must rebuild them
    /// before any row is drawn or clicked.
    /// </summary>
    List<ArchivementData> m_listNormal;
    List<ArchivementData> m_listSpecial;

    /// <summary>
    /// One row per index, shared by both tabs; unused rows are hidden rather than destroyed.
    /// </summary>
    List<Transform> m_listItems = new List<Transform>();
    Transform m_tab1;
    Transform m_tab2;

    UILabel m_count1;
    UILabel m_count2;

    /// <summary>
    /// Holds 1 or 2 and decides which list a claim click indexes into.
    /// </summary>
    int m_curTab;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }
    public override void OnCreate()
    {
        base.OnCreate();
        m_scrollview = GetChildComponent<UIScrollView>("List");
        m_tab1 = GetChildComponent<Transform>("Tab1");
        m_tab2 = GetChildComponent<Transform>("Tab2");
        m_count1 = GetChildComponent<UILabel>("Count1");
        m_count2 = GetChildComponent<UILabel>("Count2");
        SetShowEffect(mUIObject.transform.FindChild("Body"));

        // These unsorted lists only size the row pool here; OnShow replaces them with sorted
        // copies.
        m_listNormal = ArchivementManager.Instance.ArchivementList.Where(p => (p.type == ArchivementType.Normal)).ToList();
        m_listSpecial = ArchivementManager.Instance.ArchivementList.Where(p => (p.type != ArchivementType.Normal)).ToList();

        // The pool is as long as the longer list, so one set of rows can show either tab.
        int i = m_listNormal.Count;
        if(i<m_listSpecial.Count)
        {
            i = m_listSpecial.Count;
        }

        Transform item0 = null;
        for (int j = 0; j < i; j++)
        {
            Transform item = null;
            // Rows already named Item0, Item1 and so on in the scroll view are reused; a missing
            // row is cloned from Item0, so Item0 must exist in the window.
            item = m_scrollview.transform.FindChild("Item" + j);
            if (item != null && j == 0)
            {
                item0 = item;
            }
            if (item == null)
            {
                item = GameObject.Instantiate(item0.gameObject).transform;
                item.parent = item0.parent;
                item.localScale = item0.localScale;
                item.localPosition = item0.localPosition;

                // Each clone sits 113 units lower per index below Item0; for example, j = 3 is
                // placed 339 units below it.
                item.LocalPositionY(item0.localPosition.y - 113 * j);
            }
           
            // Odd rows hide their ItemBg sprite, so rows alternate in look.
            if (j % 2 == 1)
            {
                UISprite sprite = item.transform.FindChild<UISprite>("ItemBg");
                sprite.gameObject.SetActive(false);
            }

            UIButton btn = item.transform.FindChild<UIButton>("GetRewardBtn");
            // Copies j so each closure keeps its own row index; the tab is read from m_curTab only
            // at click time, so the same row claims from whichever list is shown.
            int index = j;
            btn.gameObject.AddChildComponentMouseClick(() => 
            {
                OnGetReward(m_curTab, index);
            });
            m_listItems.Add(item);
        }

        AddChildComponentMouseClick("CancelBtn", () => 
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        AddChildComponentMouseClick("TabBtn1", OnTap1);
        AddChildComponentMouseClick("TabBtn2", OnTap2);
    }

    void OnTap1()
    {
		// Scrolls back to the top, marks tab 1, then shows one row per normal entry and hides the
		// rest of the pool.
		m_scrollview.ResetPosition();
        ChangeTab(1);
        for (int i = 0; i < m_listItems.Count; i++)
        {
            if (m_listNormal.Count > i)
            {
                m_listItems[i].gameObject.SetActive(true);
                RefreshItem(m_listNormal[i], m_listItems[i]);   
            }
            else
            {
                m_listItems[i].gameObject.SetActive(false);
            }
        }

    }

    void OnTap2()
    {
		// Same as tab 1 but fills the rows from the non-normal list.
		m_scrollview.ResetPosition();
        ChangeTab(2);
        for (int i = 0; i < m_listItems.Count; i++)
        {
            if (m_listSpecial.Count > i)
            {
                m_listItems[i].gameObject.SetActive(true);
                RefreshItem(m_listSpecial[i], m_listItems[i]);
            }
            else
            {
                m_listItems[i].gameObject.SetActive(false);
            }
        }
    }

    public override void OnShow()
    {
        HudManager.Instance.HideAllExtendBtn();
        // OrderByDescending on a bool puts claimable entries first, and LINQ's stable sort keeps
        // the manager's order within each group.
        m_listNormal = ArchivementManager.Instance.ArchivementList.Where(p => (p.type == ArchivementType.Normal)).
                                            OrderByDescending(p => (p.state == ArchivementState.CanGetReward)).ToList();
        m_listSpecial = ArchivementManager.Instance.ArchivementList.Where(p => (p.type != ArchivementType.Normal)).
                                            OrderByDescending(p => (p.state == ArchivementState.CanGetReward)).ToList();
        // Fills tab 1 before the base show, so the window always opens on the normal tab.
        OnTap1();

        base.OnShow();
        RefreshCount();
    }

    void OnGetReward(int tab, int index)
    {
        ArchivementData data;
        if(tab == 1)
        {
            data = m_listNormal[index];
        }
        else
        {
            data = m_listSpecial[index];
        }
        // Unless the game is in offline mode, claiming needs a successful cloud login; otherwise
        // the click is ignored with no message.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && ! GameEnviroment.Instance.OffLineMode)
        {
            return;
        }
        // With no network and no offline mode, shows a notice for 1.5 seconds and grants nothing.
        if (Application.internetReachability == NetworkReachability.NotReachable && !GameEnviroment.Instance.OffLineMode)
        {
            InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"), 1.5f);
            return;
		}
        GGManager.Log("领取金牌奖励");
        GGManager.showAD(5);
        // The row is found as the parent of the clicked button, so the fly effect starts from that
        // row's reward image.
        Transform item = UIButton.current.transform.parent;
        GameRewards.RewardValue value;
        ArchivementManager.Instance.GetArchivementReward(data.id, out value);
        UISprite imgSprite = UIToolkits.FindComponent<UISprite>(item, "RewardImg");
        // Only gold and pet point rewards get a fly effect; other reward types are granted without
        // one.
        if (value.Type == GameRewardType.Gold)
            HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, imgSprite, value.Value);
        if (value.Type == GameRewardType.PetPoint)
            HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, imgSprite, value.Value);

        // Redraws just this row and the tab badges; list order stays as it is until the window is
        // shown again.
        RefreshItem(data, item);

        RefreshCount();
    }

    /// <summary>
    /// Draws one entry into a row: tier stars, claim button state, description, progress and the
    /// reward for the current tier.
    /// </summary>
    void RefreshItem(ArchivementData data, Transform item)
    {
        item.gameObject.SetActive(true);
        // A row has five star slots, and one is shown for each target tier.
        for (int i = 0; i < 5; i++)
        {
            #region 星
            UISprite star = UIToolkits.FindComponent<UISprite>(item, "star" + (i + 1));
            star.spriteName = "starComment1";
            if (data.targets.Count > i)
            {
                star.gameObject.SetActive(true);
                // With several tiers, star i is lit when currentProgress is above i, and the last
                // star is also lit once the final tier is Finished; for example, with 3 targets,
                // progress 1 lights star 0 only, while progress 2 and Finished lights all three.
                if (data.targets.Count > 1)
                {
                    if (data.currentProgress > i)
                    {
                        star.spriteName = "starComment";
                    }
                    else if (data.currentProgress == data.targets.Count - 1 && data.state == ArchivementState.Finished)
                    {
                        star.spriteName = "starComment";
                    }
                    else
                    {
                        star.spriteName = "starComment1";
                    }
                }
                else
                {
                    // A single-tier entry lights its one star only once Finished.
                    if(data.state != ArchivementState.Finished)
                    {
                        star.spriteName = "starComment1";
                    }
                    else
                        star.spriteName = "starComment";
                }
            }
            else
            {
                star.gameObject.SetActive(false);
            }
            #endregion
        }

        UIButton button = UIToolkits.FindComponent<UIButton>(item, "GetRewardBtn");

        // Unfinished entries show the claim label, and the button is enabled only in the
        // CanGetReward state; Finished entries show the claimed label with the button disabled.
        if (data.state != ArchivementState.Finished)//未完成
        {
            var label = button.transform.Find("Label").GetComponent<UILabel>();
            label.text = Localization.Get("ArchivementGet");
            if (data.state == ArchivementState.CanGetReward)
            {
                button.isEnabled = true;
            }
            else
            {
                button.isEnabled = false;
            }
        }
        else if (data.state == ArchivementState.Finished) //已完成
        {
            var label = button.transform.Find("Label").GetComponent<UILabel>();
            label.text = Localization.Get("ArchivementGotten");
            button.isEnabled = false;
        }
        UILabel labelTarget = UIToolkits.FindComponent<UILabel>(item, "TargetCount");
        labelTarget.gameObject.SetActive(true);
        // The description is a localized format string keyed by the entry id, filled with the
        // target of the current tier.
        UIToolkits.FindComponent<UILabel>(item, "CollectInfo").text = string.Format(Localization.Get("Archivement" + data.id.ToInt()), data.targets[data.currentProgress]);
        UISprite progress = UIToolkits.FindComponent<UISprite>(item, "AchievementProgress");
        if (data.showProgress)
        {
            if(data.state == ArchivementState.CanGetReward)
            {
                labelTarget.text = data.getNum + "/" + data.targets[data.currentProgress];
            }else
            {
                //HACK 制空误判为3
                System.Int32 getnum = data.getNum;
                // Outside the claimable state the count is capped at the target; for example,
                // getNum 7 against target 5 reads 5/5.
                if (getnum > data.targets[data.currentProgress]) getnum = data.targets[data.currentProgress];
                labelTarget.text = getnum + "/" + data.targets[data.currentProgress];
            }
            progress.gameObject.SetActive(true);
            // The bar uses the uncapped getNum divided by the current target.
            progress.fillAmount = (float)data.getNum / data.targets[data.currentProgress];
        }
        else
        {
            // Entries without a number show a full bar only when claimable, and otherwise no bar
            // or count.
            if (data.state == ArchivementState.CanGetReward)
            {
                progress.gameObject.SetActive(true);
                progress.fillAmount = 1;
            }
            else
            {
                progress.gameObject.SetActive(false);
            }
            labelTarget.gameObject.SetActive(false);
        }

        // The shown reward belongs to the current tier; for types other than gold and pet points,
        // the image and count keep whatever the row last showed.
        GameRewards.RewardValue value = data.rewards.Items[data.currentProgress];
        switch (value.Type)
        {
            case GameRewardType.Gold:
                UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = "Coin";
                UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = (value.Value).ToString() ;
                break;
            case GameRewardType.PetPoint:
                UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = "BigPetPoint";
                UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = (value.Value).ToString();
                break;
        }
    }

    /// <summary>
    /// Only values 1 and 2 switch the tab highlight; any other value just sets m_curTab.
    /// </summary>
    void ChangeTab(int tab)
    {
        m_curTab = tab;
        if (tab == 1)
        {
            m_tab1.gameObject.SetActive(true);
            m_tab2.gameObject.SetActive(false);
        }
        if (tab == 2)
        {
            m_tab1.gameObject.SetActive(false);
            m_tab2.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Counts claimable entries in each list and shows a tab's badge only when its count is above
    /// zero.
    /// </summary>
    void RefreshCount()
    {
        int c1 = 0;
        int c2 = 0;
        for (int i = 0; i < m_listNormal.Count; i++)
        {
            if(m_listNormal[i].state == ArchivementState.CanGetReward)
            {
                c1++;
            }
        }
        for (int i = 0; i < m_listSpecial.Count; i++)
        {
            if (m_listSpecial[i].state == ArchivementState.CanGetReward)
            {
                c2++;
            }
        }
        m_count1.gameObject.SetActive(c1 > 0);
        m_count2.gameObject.SetActive(c2 > 0);
        m_count1.text = c1.ToString();
        m_count2.text = c2.ToString();
    }
}
