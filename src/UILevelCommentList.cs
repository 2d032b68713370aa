/*
 * Presents levels in groups of 20 as an accordion: one header row per group, with a 4-by-5 grid of
 * level buttons shown below the selected header. OnCreate clones the first header and the first
 * level item from the layout as often as needed, wires click handlers by captured index and
 * stretches backgrounds to the screen width. Refresh places the headers above and below the grid,
 * relabels the grid for the selected group and turns each header's arrow. Picking a level or
 * pressing back hides this window and opens UILevelComment.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class UILevelCommentList : UIWindow
{
    private const int LEVEL_LIST_H = 50;
    private const int LEVEL_BOARD_Y = 435;
    private const int LEVEL_BOARD_H = 395;
    private Transform m_levelBoard;
    private UILabel m_backTxt;
    private int m_level;
    private int m_curLevelListSel;
    private List<Transform> m_levelListItems = new List<Transform>();
    private List<Transform> m_levelItems = new List<Transform>();

    public UILevelCommentList()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        float screenFix = BaseApplication.BaseSingleton.Height / 1136.0f;
        mUIObject.transform.localScale = new Vector3(screenFix, screenFix, screenFix);
        m_levelBoard = GetChildComponent<Transform>("LevelBoard");
        m_backTxt = GetChildComponent<UILabel>("BackTxt");
        AddChildComponentMouseClick("BackBtn", () =>
        {
            HideWindow();
            UILevelComment.Show(m_level);
        });
        var firstItem = this.GetChildComponent<Transform>("LevelListItem1");
        m_levelListItems.Add(firstItem);
        // Ceiling division: 45 stages gives 45/20 = 2 with a remainder, so 3 headers.
        var levelListCount = CapsConfig.TotalStageCount % 20 != 0 ? CapsConfig.TotalStageCount / 20 + 1 : CapsConfig.TotalStageCount / 20;
        for (int i = 0; i < levelListCount; i++)
        {
            if (i > 0)
            {
                var item = GameObject.Instantiate(firstItem.gameObject);
                item.transform.parent = firstItem.parent;
                item.transform.localScale = Vector3.one;
                m_levelListItems.Add(item.transform);
            }
            // The for-loop variable is shared across iterations, so each click closure captures
            // this copy instead.
            int index = i;
            UIToolkits.AddChildComponentMouseClick(m_levelListItems[i].gameObject, () =>
            {
                OnLevelListSel(index);
            });
            RefreshLevelListItem(m_levelListItems[i], i);
            var itemBg = m_levelListItems[i].FindChild<UISprite>("ItemBg");
            itemBg.width = (int) (BaseApplication.BaseSingleton.Width / screenFix + 1);
        }
        var firstLevelItem = this.GetChildComponent<Transform>("LevelItem1");
        m_levelItems.Add(firstLevelItem);
        for (int i = 0; i < 20; i++)
        {
            if (i > 0)
            {
                var item = GameObject.Instantiate(firstLevelItem.gameObject);
                item.transform.parent = firstLevelItem.parent;
                item.transform.localScale = Vector3.one;
                m_levelItems.Add(item.transform);
            }
            // Columns 0 to 3 give x = -225, -75, 75 and 225. Rows are 70 units apart, shifted down
            // 30.
            var x = (i % 4 - 2) * 150 + 75;
            var y = i / 4 * 70;
            m_levelItems[i].transform.localPosition = new Vector3(x, -y - 30);
            int index = i;
            UIToolkits.AddChildComponentMouseClick(m_levelItems[i].gameObject, () =>
            {
                OnLevelSel(index);
            });
        }
        var bgTop = this.GetChildComponent<UISprite>("BackGroundTop");
        var bgBottom = this.GetChildComponent<UISprite>("BackGroundBottom");
        bgTop.width = (int) (BaseApplication.BaseSingleton.Width / screenFix + 1);
        bgBottom.width = (int) (BaseApplication.BaseSingleton.Width / screenFix + 1);
    }

    public static void Show(int level)
    {
        var list = UIWindowManager.Singleton.GetUIWindow<UILevelCommentList>();
        list.m_level = level;
        list.ShowWindow();
    }

    public override void OnShow()
    {
        base.OnShow();
        m_curLevelListSel = 0;
        m_backTxt.text = String.Format(Localization.Get("UILevelCommentBack"), m_level);
        Refresh();
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    // 关卡列表，收起其他的
    private void OnLevelListSel(int index)
    {
        m_curLevelListSel = index;
        Refresh();
    }

    private void OnLevelSel(int index)
    {
        HideWindow();
        // Converts group and slot to an absolute level: group index 1 with slot index 2 gives
        // 1*20+2+1 = 23.
        UILevelComment.Show(m_curLevelListSel * 20 + index + 1);
    }

    private void RefreshLevelListItem(Transform trans, int index)
    {
        var itemText = trans.FindChild<UILabel>("LevelTxt");
        // Group index 2 gives the range "41-60".
        var levelRange = String.Format("{0}-{1}", index * 20 + 1, (index + 1) * 20);
        itemText.text = String.Format(Localization.Get("UILevel"), levelRange);
    }

    private void Refresh()
    {
        // Headers up to the selected one stack down from y=435, 50 apart, and the board sits under
        // the selected header. Later headers restart from y=40. With selection 1, headers 0 and 1
        // sit at 435 and 385, the board at 335 and header 2 at -60.
        for (int i = 0; i <= m_curLevelListSel; i++)
        {
            m_levelListItems[i].localPosition = new Vector3(0, LEVEL_BOARD_Y - (LEVEL_LIST_H * i));
        }
        for (int i = m_curLevelListSel + 1; i < m_levelListItems.Count; i++)
        {
            m_levelListItems[i].localPosition = new Vector3(0, 40 - (LEVEL_LIST_H * i));
        }
        m_levelBoard.localPosition = new Vector3(0, LEVEL_BOARD_Y - (LEVEL_LIST_H) * (m_curLevelListSel + 1));
        for (int i = 0; i < m_levelItems.Count; i++)
        {
            var itemText = m_levelItems[i].FindChild<UILabel>("Text");
            // All 20 buttons are relabelled with the absolute level numbers of the selected group.
            itemText.text = String.Format(Localization.Get("UILevel"), m_curLevelListSel * 20 + i + 1);
        }
        for (int i = 0; i < m_levelListItems.Count; i++)
        {
            var arrow = m_levelListItems[i].FindChild("StateImg");
            // An arrow at 0 degrees marks the expanded group; the others are turned 90 degrees.
            if (m_curLevelListSel == i)
            {
                arrow.localRotation = Quaternion.Euler(0f, 0f, 0f);
            }
            else
            {
                arrow.localRotation = Quaternion.Euler(0f, 0f, 90f);
            }
        }
    }
}
