/*
 * A picker that assigns one of the player's challenge-eligible pets to a challenge slot. SetIndex
 * chooses the slot. OnShow rebuilds a three-column grid from pets whose canUseInChallenge is 1 and
 * preselects the first one. Clicking an item sets the selection, and the Select button writes it
 * into PetsUsedInChallenge at that slot, saves, and refreshes the challenge list window. Cancel
 * only refreshes the hint and closes the picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class UIChallengePet : UIWindow
{
    UILabel m_skillcontent;
    int m_curSelectPetPosition;
    PetEnum m_curSelectPetID;
    UIButton m_petitem;
    UIChallengeList m_uiChallengeList;
    UIButton m_petSelectBtn;
    List<PetData> m_petList = new List<PetData>();
    List<UIButton> m_listItems = new List<UIButton>();
    
    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_petitem = GetChildComponent<UIButton>("PetItem");
        m_skillcontent = GetChildComponent<UILabel>("SkillContent");
        m_petSelectBtn = GetChildComponent<UIButton>("SelectPetBtn");
        m_uiChallengeList = UIWindowManager.Singleton.GetUIWindow<UIChallengeList>();
        AddChildComponentMouseClick("SelectPetBtn",delegate()
        {
            HideSelectPetPanel();
            // A pet already used in another slot is not written again, but the picker still closes
            // and the list still refreshes.
            if (!PetManager.Singleton.PetsUsedInChallenge.Contains(m_curSelectPetID))
            {
                PetManager.Singleton.PetsUsedInChallenge[m_curSelectPetPosition] = m_curSelectPetID;
                PetManager.Singleton.Save();
            }            
            m_uiChallengeList.RefreshPetPosition();
            m_uiChallengeList.RefreshPetHint();
        });

        AddChildComponentMouseClick("CancelPetBtn", delegate()
        {
            m_uiChallengeList.RefreshPetHint();
            HideSelectPetPanel();
        });
    }

    public void SetIndex(int index)
    {
        m_curSelectPetPosition = index;
    }

    private void HideSelectPetPanel()
    {
        m_uiChallengeList.SetDarkPanelVisible(false);
        HideWindow(true);
    }

    /// <summary>
    /// Grid items are created only when the list grows and are reused on later refreshes. Every
    /// existing item is hidden first, so items beyond the current pet count stay hidden. The
    /// PetItem template is cloned and then hidden at the end.
    /// </summary>
    public void RefreshSelectPetPanel()
    {
        m_petitem.gameObject.SetActive(true);
        for(int i = 0; i < m_listItems.Count; i++)
        {
            m_listItems[i].gameObject.SetActive(false);
        }

        m_petList.Clear();
        foreach(KeyValuePair<PetEnum,PetObj> pair in PetManager.Singleton.MyPets)
        {
            if (pair.Value.petData.canUseInChallenge == 1)
            {
                m_petList.Add(pair.Value.petData);
            }
        }
        UIButton item;
        for (int i = 0; i < m_petList.Count; i++)
        {
            if (i >= m_listItems.Count)
            {
                var go = GameObject.Instantiate(m_petitem.gameObject) as GameObject;
                go.transform.parent = m_petitem.transform.parent;
                go.transform.localScale = m_petitem.transform.localScale;
                go.transform.localPosition = m_petitem.transform.localPosition;
                item = go.GetComponent<UIButton>();
                int index = i;
                // The click handler is attached only when an item is created. Its captured index
                // equals the item's position, so it stays correct when the item is reused.
                go.AddChildComponentMouseClick(delegate ()
                    {
                        OnPetClick(index);
                    });
                m_listItems.Add(item);
            }
            else
            {
                item = m_listItems[i];
            }

            var background = UIToolkits.FindComponent<UISprite>(item.transform, "Background");
            item.gameObject.SetActive(true);
            var levelupbutton = UIToolkits.FindComponent<UIButton>(item.transform, "PetLevel");
            // Items are laid out in three columns 170 apart and rows 150 apart. Item 4 lands in
            // column 1, row 1: x plus 170, y minus 150.
            item.transform.LocalPositionX( m_petitem.transform.localPosition.x + (int)(i % 3) * 170);
            item.transform.LocalPositionY(m_petitem.transform.localPosition.y - (int)(i / 3) * 150 );            
            var petObj = PetManager.Singleton.GetPetObj(m_petList[i].id);
            int needPetPoint, needGoldCoin, needPetCard;
            PetManager.Singleton.GetLevelUpNeed(m_petList[i].id, out needPetCard, out needGoldCoin, out needPetPoint);
            background.spriteName = "Block" + (int)petObj.petData.id;
            var levelTxt = UIToolkits.FindComponent<UILabel>(item.transform, "PetLevelTxt");
            levelTxt.text = string.Format(Localization.Get("PetLevel"), petObj.level);
            var petName = item.transform.FindChild<UILabel>("Name");
            petName.text = petObj.petData.name;
            // The level-up button is enabled only when the player has enough pet points and the
            // level-up needs a positive amount of them.
            if (LocalUser.Current.PetPoint >= needPetPoint && needPetPoint > 0)
            {
                levelupbutton.isEnabled = true;
                UIToolkits.FindComponent<UISprite>(levelupbutton.transform, "LevelUp").gameObject.SetActive(true);
                int tmpindex = i;
                // Opens the pet list on this pet as a sub-window and hides the picker, turning the
                // challenge list's dark panel back on.
                levelupbutton.gameObject.AddChildComponentMouseClick(delegate ()
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIPetList>().SetShowPet(m_petList[tmpindex].id);
                        LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
                        HideSelectPetPanel();
                        m_uiChallengeList.SetDarkPanelVisible(true);
                    });
            }
            else
            {
                levelupbutton.isEnabled = false;
                UIToolkits.FindComponent<UISprite>(levelupbutton.transform, "LevelUp").gameObject.SetActive(false);
            }

        }
        m_petitem.gameObject.SetActive(false);
    }

    /// <summary>
    /// Highlights only the clicked item. The Select button is disabled when that pet is already in
    /// a challenge slot. The label shows the skill name, or a prompt for the None pet.
    /// </summary>
    private void OnPetClick(int index)
    {
        m_curSelectPetID = m_petList[index].id;
        for(int i = 0; i < m_listItems.Count; i++)
        {
            var selected = UIToolkits.FindComponent<UISprite>(m_listItems[i].transform, "Select");
            selected.gameObject.SetActive(index == i);
        }
        m_petSelectBtn.isEnabled = !PetManager.Singleton.PetsUsedInChallenge.Contains(m_petList[index].id);
        if (m_curSelectPetID == PetEnum.None)
        {
            m_skillcontent.gameObject.SetActive(true);
            m_skillcontent.text = Localization.Get("ChoosePetForFight");
        }
        else
        {
            string skillName = string.Empty;
            string skillDesp = string.Empty;
            UIPetList.GetPetSkillDescription(m_curSelectPetID, out skillName, out skillDesp);
            m_skillcontent.gameObject.SetActive(true);
            m_skillcontent.text = skillName;
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshSelectPetPanel();
        // The first pet is preselected, when the player has a pet allowed in challenges.
        if (m_petList.Count > 0)
        {
            OnPetClick(0);
        }
    }
}
