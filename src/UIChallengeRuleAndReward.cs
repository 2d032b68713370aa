/*
 * Shows the challenge reward table, one row per rank bracket, with gold and pet-point amounts that
 * ChallengeManager computes for the current player count. ShowReward runs on every show. The first
 * run uses item1 and clones it for the other brackets; later runs reuse the rows kept in m_list.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIChallengeRuleAndReward : UIWindow
{
    /// <summary>
    /// Each entry is the upper rank of a bracket; for example, 10 covers ranks 6 to 10. The label
    /// texts below are tied to these entries by index.
    /// </summary>
    int[] m_reward = new int[] { 1, 2, 3, 4, 5, 10, 20, 50, 100, 200, 99999 };
    List<Transform> m_list=new List<Transform>();
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CancelBtn", () =>            
        {
            AudioController.Play("UIClose");
            HideWindow(true);
        });
    }
    public override void OnShow()
    {
        base.OnShow();
        ShowReward();
    }

    public void ShowReward()
    {
        bool needSetPosition=false;
        for (int i = 0; i < m_reward.Length; i++)
        {
            Transform curItem = null;
            // A row is created only when m_list has none at index i, so repeated shows reuse the
            // rows instead of adding more.
            if (m_list.Count <=i)
            {
                if (i > 0)
                {
                    curItem = GetChildComponent<Transform>("item1");
                    Transform item = GameObject.Instantiate(curItem) as Transform;
                    item.parent = curItem.parent;
                    item.localPosition = curItem.localPosition;
                    item.localScale = curItem.localScale;
                    // Clones are spaced 60 units below the first row, so i = 3 sits 180 below it.
                    item.LocalPositionY(m_list[0].localPosition.y -60*i);
                    curItem = item;
                }
                else
                {
                    curItem = GetChildComponent<Transform>("item" + (i + 1));
                }
                m_list.Add(curItem);
            }
            else
            {
                curItem = m_list[i];
            }
            
            int gold;int petPoint;int nextRank;int nextGold;int nextPetPoint;
            // Each bracket's reward is looked up with its upper bound as the rank.
            ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, m_reward[i], out gold, out petPoint,out nextRank,out nextGold,out nextPetPoint);
            UIToolkits.FindComponent<UILabel>(curItem, "GoldTxt").text = gold.ToString();
            UIToolkits.FindComponent<UILabel>(curItem, "ReputationTxt").text = petPoint.ToString();
            UIToolkits.FindComponent<UILabel>(curItem, "PetPointTxt").text = petPoint.ToString();
            // Odd rows hide their background, so the rows alternate.
            if (i % 2 == 1)
            {
                UIToolkits.FindChild(curItem, "bg").gameObject.SetActive(false);
            }
            if (!needSetPosition)
            {
                if (RankManager.Singleton.MyRank <= m_reward[i] && RankManager.Singleton.MyRank > 0)
                {
                    needSetPosition = true;
                }
            }
            UILabel codeLabel = UIToolkits.FindComponent<UILabel>(curItem, "code");
            // The first five rows name single ranks and the rest name ranges, each matching its
            // m_reward entry.
            if (i < 5)
            {
                codeLabel.text = "No." + (i + 1);
            }
            else if (i == 5)
            {
                codeLabel.text = "No.6~10";
            }
            else if (i == 6)
            {
                codeLabel.text = "No.11~20";
            }
            else if (i == 7)
            {
                codeLabel.text = "No.21~50";
            }
            else if (i == 8)
            {
                codeLabel.text = "No.51~100";
            }
            else if (i == 9)
            {
                codeLabel.text = "No.101~200";
            }
            else if (i == 10)
            {
                codeLabel.text = "No.>200";
            }
        }
    }
}
