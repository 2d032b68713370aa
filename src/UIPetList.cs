/*
 * Drives a pet collection popup: a grid of pet cards on one side and a detail panel for the
 * selected pet on the other, with level-up and unlock actions. OnCreate builds one card per pet in
 * PetManager.PetsList, and m_petListShow holds the pets in display order, index-aligned with those
 * cards. OnShow re-sorts that list when a flag asks for it, then redraws the cards and the detail
 * panel; a card click or a purchase changes m_currentPet and repeats the redraw. Levelling up
 * spends pet points and eggs, then hides the pet body and applies the level half a second later,
 * while OnUpdate plays the level-up particle effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UIPetList : UIWindow
{
    /// <summary>
    /// Detail-panel widgets for the selected pet, all looked up once in OnCreate and shown or
    /// hidden by RefreshPet according to whether the pet is owned and at max level.
    /// </summary>
    UILabel m_petName;
    UILabel m_petLevelUpNeed;
    UILabel m_petNextSkillTxt;
    UILabel m_petCurrentLevel;

    UILabel m_levelUpTxt;
    UILabel m_petDestTxt;
    UIButton m_levelUpBtn;
    UIButton m_unlockBtn;
    UISprite m_sprBody;

    /// <summary>
    /// Card transforms in grid order; entry i shows m_petListShow[i], so both lists must stay the
    /// same length and order.
    /// </summary>
    List<Transform> m_petBtns = new List<Transform>();
    /// <summary>
    /// Pet shown in the detail panel; also decides which card RefreshSelect highlights.
    /// </summary>
    PetData m_currentPet;
    Transform m_petcard;

    ParticleSystem m_levelUpEffect;
    NumberDrawer m_levelUpGold;

    UISprite m_currentPetFightFrame;

    UISprite m_currentPetTypeIcon;

    UISprite m_currentLevelBg;

    /// <summary>
    /// Display order of pets, filled by SortPetList: pets used in the challenge, then new pets,
    /// then owned pets, then locked ones.
    /// </summary>
    List<PetData> m_petListShow = new List<PetData>();

    Transform m_upLevelTrans;
    Transform m_petMaxTrans;
    Transform m_petInfoTrans;
    UILabel m_petUnlockTxt;
    UILabel m_petUnlockConditionTxt;
    UISprite m_petMaxBg;
    /// <summary>
    /// Set by SetSortPetList, SetCurrentPet or SetShowPet and consumed on the next OnShow, so the
    /// order is rebuilt only when one of those asks for it.
    /// </summary>
    bool m_isSortPetList = false;
    /// <summary>
    /// Raised by PetLevelUp and consumed by OnUpdate, which plays the effect only while the window
    /// is in the Show state.
    /// </summary>
    bool m_isPlayLevelUpEffect = false;
    

    public override void OnCreate()
    {
        base.OnCreate();
        m_levelUpEffect = GetChildComponent<ParticleSystem>("LevelUpEffect");
        m_petName = GetChildComponent<UILabel>("PetName");
        m_petLevelUpNeed = GetChildComponent<UILabel>("PetNeedPoint");
        m_petNextSkillTxt = GetChildComponent<UILabel>("PetNextSkillTxt");
        m_sprBody = GetChildComponent<UISprite>("SpriteBody");

        m_petcard = GetChildComponent<Transform>("PetCard1");
        m_levelUpBtn = GetChildComponent<UIButton>("LevelUpBtn");
        m_levelUpTxt = m_levelUpBtn.transform.FindChild<UILabel>("LevelUpTxt");
        m_levelUpGold = GetChildComponent<NumberDrawer>("LevelUpGold");
        m_petDestTxt = GetChildComponent<UILabel>("PetDescTxt");

        m_upLevelTrans = GetChildComponent<Transform>("PetUpLevel");
        m_petMaxTrans = GetChildComponent<Transform>("PetMaxInfo");
        m_petInfoTrans = GetChildComponent<Transform>("PetInfo");
        m_petUnlockTxt = GetChildComponent<UILabel>("UnlockInfo");
        m_unlockBtn = GetChildComponent<UIButton>("UnlockBtn");
        m_petUnlockConditionTxt = GetChildComponent<UILabel>("PetUnlockConditionTxt");

        Transform petHead = GetChildComponent<Transform>("PetHead");
        m_petCurrentLevel = petHead.FindChild<UILabel>("CurrentPetLevel");
        m_currentPetFightFrame = petHead.FindChild<UISprite>("FightFrame");

        m_currentPetTypeIcon = petHead.FindChild<UISprite>("TypeIcon");
        m_petMaxBg = petHead.FindChild<UISprite>("LeveMaxFrame");
        m_currentLevelBg = petHead.FindChild<UISprite>("LevelBg");

        // The cancel button closes this popup through the current game state.
        AddChildComponentMouseClick("CancelBtn", () => { 
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("LevelUpBtn", OnLevelUpClick);
        AddChildComponentMouseClick("UnlockBtn", OnUnlockClick);

        // Default selection is the first pet of PetsList, so PetsList needs at least one entry
        // here.
        m_currentPet = PetManager.Singleton.PetsList[0];

        // tttttid equals i + 1 on every pass, so the first pass reuses the PetCard1 template from
        // the scene and each later pass clones it.
        int tttttid = 1;
        m_petcard = GetChildComponent<Transform>("PetCard1");
        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            GameObject ttt = null;
            if (tttttid == 1)
            {
                ttt = m_petcard.gameObject;
            }
            else
            {
                ttt = GameObject.Instantiate(m_petcard.gameObject);
                ttt.transform.parent = m_petcard.transform.parent;
                ttt.transform.localScale = m_petcard.transform.localScale;
                ttt.transform.localPosition = m_petcard.transform.localPosition;
                ttt.transform.name = "Pet" + tttttid;
                // Cards go in rows of three, 150 units apart across and 170 units apart down; for
                // example i = 4 lands at column 1, row 1, which is template x + 150 and template y
                // - 170.
                ttt.transform.LocalPositionX(m_petcard.transform.localPosition.x + i % 3 * 150);
                ttt.transform.LocalPositionY(m_petcard.transform.localPosition.y - i /3 * 170);
            }
            // Cards are built once per pet, so pets added to PetsList after OnCreate get no card.
            m_petBtns.Add(ttt.transform);
            tttttid++;
        }
    }

    public override void OnShow()
    {
        // Sorting must happen before RefreshPetList, because each card reads its pet from
        // m_petListShow by index.
        if(m_isSortPetList)
        {
            SortPetList(m_petListShow);
            m_isSortPetList = false;
        }
        RefreshPetList();
        RefreshPet();
        base.OnShow();
    }

    public override void OnHide()
    {
        base.OnHide();
        // When the challenge list is still open underneath, it is told to redraw its pet slots and
        // hints and to drop its dark overlay, since pets or levels may have changed here.
        if (UIWindowManager.Singleton.IsVisible<UIChallengeList>())
        {
            UIChallengeList ui = UIWindowManager.Singleton.GetUIWindow<UIChallengeList>();
            ui.RefreshPetPosition();
            ui.SetDarkPanelVisible(false);
            ui.RefreshPetHint();

            //宠物栏点击ui上的小动物就取消展示道具栏
            HudManager.Instance.HideAllItem(false);
        }
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The effect waits for the window to be fully shown, so a level-up never plays it while
        // the window is hidden or still opening.
        if(m_isPlayLevelUpEffect && uiWindowState == UIWindowStateEnum.Show)
        {
            m_isPlayLevelUpEffect = false;
            // While the effect object is still active from an earlier level-up, the new request is
            // dropped instead of restarting it; the one-second timer hides it again.
            if(!m_levelUpEffect.gameObject.activeSelf)
            {
                //宠物升级台阶特效
                m_levelUpEffect.gameObject.SetActive(true);
                m_levelUpEffect.Play();
                Timer.AddDelayFunc(1f, () => { 
                    m_levelUpEffect.gameObject.SetActive(false);
                });
            }
        }
    }
    /// <summary>
    /// Rebuilds the detail panel for m_currentPet: every optional part is hidden first, then only
    /// the parts for the owned or locked case are turned back on.
    /// </summary>
    void RefreshPet()
    {
        m_levelUpBtn.gameObject.SetActive(false);
        m_upLevelTrans.gameObject.SetActive(false);
        m_petInfoTrans.gameObject.SetActive(false);
        m_petMaxTrans.gameObject.SetActive(false);
        m_petMaxBg.gameObject.SetActive(false);
        m_petUnlockTxt.gameObject.SetActive(false);
        m_petCurrentLevel.gameObject.SetActive(false);
        m_petUnlockConditionTxt.gameObject.SetActive(false);
        m_unlockBtn.gameObject.SetActive(false);


        string strDesp;
        string nextDesp;
        // Both skill texts are fetched up front; the current one goes to the description or unlock
        // text and the next one to the next-level line.
        GetPetSkillDescription(m_currentPet.id, out strDesp, out nextDesp);

        // A null PetObj means the pet is not owned yet, which selects the unlock layout below.
        PetObj petObj = PetManager.Singleton.GetPetObj(m_currentPet.id);

        //切换身体图片
        ChangeBodyImg(m_currentPet.id);

        m_petName.text = m_currentPet.name;

        if (petObj != null)
        {
            //已解锁的宠物界面
            m_levelUpBtn.gameObject.SetActive(true);
            m_petInfoTrans.gameObject.SetActive(true);
            m_petCurrentLevel.gameObject.SetActive(true);

            m_petCurrentLevel.text = string.Format(Localization.Get("PetLevel"), petObj.level);

            if (petObj.level < PetManager.MAX_LEVEL)
            {
                //没满级
                m_levelUpTxt.text = Localization.Get("PetLevelUp");

                m_petNextSkillTxt.text = nextDesp;

                // Cost tables are indexed by level - 1, so a level 1 pet pays exps[0] pet points
                // and golds[0] eggs to reach level 2.
                int needPoint = petObj.petData.exps[petObj.level - 1];
                m_levelUpGold.SetNumberRapid(needPoint);

                int eggNum = petObj.petData.golds[petObj.level - 1];

                int haveEgg = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Egg);

                // The colour tags paint the owned egg count green when it covers the cost and red
                // when it does not; [-] ends the colour, so the "/needed" part keeps the default
                // colour.
                if (haveEgg >= eggNum)
                {
                    m_petLevelUpNeed.text = "[00ff00]" + haveEgg + "[-]/" + eggNum;
                }
                else
                {
                    m_petLevelUpNeed.text = "[ff0000]" + haveEgg + "[-]/" + eggNum;
                }

                // The cost row is shown only when the level needs eggs; a zero egg cost hides it.
                m_upLevelTrans.gameObject.SetActive(eggNum > 0);


            }
            else
            {
                //满级了
                RefreshLevelMax(strDesp);
            }

            m_petDestTxt.text = strDesp;

        }
        else
        {
            m_petCurrentLevel.gameObject.SetActive(false);
            //宠物解锁界面
            m_petUnlockTxt.gameObject.SetActive(true);

            m_petUnlockTxt.text = strDesp;

            // Pets without an unlock rule are unlocked by reaching a stage; the others show a coin
            // or pet-point unlock button, or a challenge rank requirement.
            if (m_currentPet.unlock == null)
            {
                RefreshPetUnlockInfoStage(m_currentPet.openStage);
            }
            else
            {
                switch (m_currentPet.unlock.condition)
                {
                    case PetUnlock.PetUnlockCondition.Gold:
                        RefreshPetUnlockInfoGold(m_currentPet.unlock.param);
                        break;
                    case PetUnlock.PetUnlockCondition.PetPoint:
                        RefreshPetUnlockInfoPetPoint(m_currentPet.unlock.param);
                        break;
                    case PetUnlock.PetUnlockCondition.ChallengeRank:
                        RefreshPetUnlockInfoChallengeRank(m_currentPet.unlock.param);
                        break;
                }
            }
            
        }

        // An index of -1 means the pet is not placed in the challenge; any other value shows the
        // fight frame and the fight-coloured level background.
        int petIndex = PetManager.Singleton.GetUsedIndexInChallenge(m_currentPet.id);
        m_currentPetFightFrame.gameObject.SetActive(petIndex != -1);

        // Both passive pet types use icon 1 and every other type uses icon 2, giving sprite names
        // "Pet-Type-1" or "Pet-Type-2".
        int typeIndex = 2;
        if (m_currentPet.type == PetType.PetType_Passive)
            typeIndex = 1;

        if (m_currentPet.type == PetType.PetType_PassiveInCampaign)
            typeIndex = 1;

        m_currentPetTypeIcon.spriteName = "Pet-Type-" + typeIndex;

        if (petIndex == -1)
        {
            m_currentLevelBg.spriteName = "MapBtn_txtBg";
        }
        else
        {
            m_currentLevelBg.spriteName = "MapBtn_txtBg-PetFight";
        }

        // Opening a pet's details clears its new mark, persists the change and refreshes the new
        // badges on all cards.
        if (PetManager.Singleton.NewPets.Contains(m_currentPet.id))
        {
            PetManager.Singleton.NewPets.Remove(m_currentPet.id);
            PetManager.Singleton.SaveNewPets();
            RefreshNewPetState();
        }
    }

    /// <summary>
    /// Switches the owned layout to the max-level layout: the level-up controls and info area are
    /// hidden and the skill text moves into the max-level description.
    /// </summary>
    void RefreshLevelMax(string str)
    {
        m_levelUpBtn.gameObject.SetActive(false);
        m_upLevelTrans.gameObject.SetActive(false);
        m_petInfoTrans.gameObject.SetActive(false);
        m_petUnlockTxt.gameObject.SetActive(false);
        m_petMaxTrans.gameObject.SetActive(true);
        m_petMaxBg.gameObject.SetActive(true);
        UILabel maxDes = m_petMaxTrans.FindChild<UILabel>("PetMaxDescTxt");
        maxDes.text = str;
    }

    /// <summary>
    /// Shows the stage number the player must reach, inserted into the localized template.
    /// </summary>
    void RefreshPetUnlockInfoStage(int openStage)
    {
        m_petUnlockConditionTxt.gameObject.SetActive(true);
        m_petUnlockConditionTxt.text = string.Format(Localization.Get("PetUnlockByStage"), openStage);
    }

    void RefreshPetUnlockInfoChallengeRank(int rank)
    {
        m_petUnlockConditionTxt.gameObject.SetActive(true);
        m_petUnlockConditionTxt.text = string.Format(Localization.Get("PetUnlockByChallengeRank"), rank);
    }

    /// <summary>
    /// Coin and pet-point unlocks share one button; only the price and the currency icon differ.
    /// </summary>
    void RefreshPetUnlockInfoGold(int num)
    {
        m_unlockBtn.gameObject.SetActive(true);
        NumberDrawer numUnlockNeed = m_unlockBtn.transform.FindChild<NumberDrawer>("UnlockNeed");
        numUnlockNeed.SetNumberRapid(num);
        UISprite sprIcon = m_unlockBtn.transform.FindChild<UISprite>("Icon");
        sprIcon.spriteName = "Coin";
    }
    void RefreshPetUnlockInfoPetPoint(int num)
    {
        m_unlockBtn.gameObject.SetActive(true);
        NumberDrawer numUnlockNeed = m_unlockBtn.transform.FindChild<NumberDrawer>("UnlockNeed");
        numUnlockNeed.SetNumberRapid(num);
        UISprite sprIcon = m_unlockBtn.transform.FindChild<UISprite>("Icon");
        sprIcon.spriteName = "BigPetPoint";
    }

    /// <summary>
    /// Sprite names are built from the numeric pet id, e.g. "Block3" for the id whose value is 3.
    /// </summary>
    void ChangeBodyImg(PetEnum petID)
    {
        int realID = (int)petID;
        m_sprBody.gameObject.SetActive(true);
        m_sprBody.spriteName = "Block" + realID;
        // Every pet except Pet_Muscle replays the scale tween from its start each time it is
        // shown.
        if (petID != PetEnum.Pet_Muscle)
        {
            TweenScale tweenScale = m_sprBody.GetComponent<TweenScale>();
            tweenScale.ResetToBeginning();
            tweenScale.enabled = true;
            tweenScale.PlayForward();
        }


        Transform tfLock = m_sprBody.transform.parent.FindChild("LockImg");
        // Pets missing from MyPets are drawn half-transparent black with the lock image over them.
        if (PetManager.Singleton.MyPets.ContainsKey(petID))
        {
            m_sprBody.color = Color.white;
            tfLock.gameObject.SetActive(false);
        }
        else
        {
            m_sprBody.color = new Color(0, 0, 0, 0.5f);
            tfLock.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Only flags a re-sort; it takes effect the next time OnShow runs.
    /// </summary>
    public void SetSortPetList()
    {
        m_isSortPetList = true;
    }

    /// <summary>
    /// Rebuilds the given list in place from PetManager.PetsList, in priority groups; each pass
    /// walks backwards so RemoveAt does not shift entries still to be visited.
    /// </summary>
    public static void SortPetList(List<PetData> m_petListShow)
    {
        m_petListShow.Clear();

        //逻辑：1.fight，倒序 2.new  3.解锁  4.未解锁

        List<PetData> otherPetList = new List<PetData>();
        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            otherPetList.Add(PetManager.Singleton.PetsList[i]);
        }

        // Pets used in the challenge come first, in reverse PetsList order; with PetsList [A, B,
        // C, D] where B and D fight, C is new and A is locked, this pass adds D then B.
        for (int i = otherPetList.Count - 1; i >= 0; i--)
        {
            int petIndex = PetManager.Singleton.GetUsedIndexInChallenge(otherPetList[i].id);
            if (petIndex != -1)
            {
                m_petListShow.Add(otherPetList[i]);
                otherPetList.RemoveAt(i);
            }

        }

        // New pets follow, again in reverse order; in the example this adds C.
        for (int i = otherPetList.Count - 1; i >= 0; i--)
        {
            if (PetManager.Singleton.NewPets.Contains(otherPetList[i].id))
            {
                m_petListShow.Add(otherPetList[i]);
                otherPetList.RemoveAt(i);
            }
        }

        // Owned pets that are neither fighting nor new come next, in reverse order.
        for (int i = otherPetList.Count - 1; i >= 0; i--)
        {
            if (PetManager.Singleton.MyPets.ContainsKey(otherPetList[i].id))
            {
                m_petListShow.Add(otherPetList[i]);
                otherPetList.RemoveAt(i);
            }
        }

        //剩余未解锁的
        for (int i = 0; i < otherPetList.Count; i++)
        {
            // Locked pets keep their forward PetsList order, so the example ends as [D, B, C, A].
            m_petListShow.Add(otherPetList[i]);
        }
    }
    /// <summary>
    /// Redraws every card from m_petListShow and rebinds its click handler, then refreshes the
    /// selection, new and level-up badges.
    /// </summary>
    void RefreshPetList()
    {
        for (int i = 0; i < m_petBtns.Count; i++)
        {
            Transform petcard = m_petBtns[i].transform;
            petcard.gameObject.SetActive(true);
            UISprite petIcon = petcard.FindChild<UISprite>("Icon");
            UILabel txtLevel = petcard.FindComponent<UILabel>("LevelTxt");
            Transform fightFrame = petcard.FindChild("FightFrame");
            UISprite lvFrame = petcard.FindChild<UISprite>("PetLevel");
            UIButton btnPet = petcard.GetComponent<UIButton>();
            UISprite spriteTypeIcon = petcard.FindChild<UISprite>("TypeIcon");
            UISprite lockImg = petcard.FindChild<UISprite>("LockImg");
            lvFrame.gameObject.SetActive(false);

            // Needs an m_petListShow entry for each card; SortPetList adds one per pet in
            // PetsList, the same count OnCreate used for the cards.
            PetData petData = m_petListShow[i];

            m_petBtns[i].GetComponent<UIButton>().normalSprite = "Block" + petData.id.ToInt();

            int typeIndex = 2;
            if (petData.type == PetType.PetType_Passive)
                typeIndex = 1;

            if (petData.type == PetType.PetType_PassiveInCampaign)
                typeIndex = 1;

            // Cards use the small type icons, "Pet-Type-s1" or "Pet-Type-s2", with the same
            // passive rule as the detail panel.
            spriteTypeIcon.spriteName = "Pet-Type-s" + typeIndex;
            PetObj petObj;
            PetManager.Singleton.MyPets.TryGetValue(petData.id, out petObj);
            // A locked card hides its level label and level-up badge, dims the icon and type icon,
            // and points the button tween at the hidden fight frame rather than the icon.
            if (petObj == null)
            {
                txtLevel.transform.parent.gameObject.SetActive(false);
                btnPet.tweenTarget = fightFrame.gameObject;
                petIcon.color = new Color(0, 0, 0, 0.5f);
                spriteTypeIcon.color = new Color(0, 0, 0, 0.5f);
                fightFrame.gameObject.SetActive(false);
                lockImg.gameObject.SetActive(true);
                UISprite lvUpImg = petcard.transform.FindChild<UISprite>("LevelUpImg");
                lvUpImg.gameObject.SetActive(false);
            }
            else
            {
                txtLevel.transform.parent.gameObject.SetActive(true);
                //level
                txtLevel.text = string.Format(Localization.Get("PetLevel"), petObj.level);

                btnPet.tweenTarget = petIcon.gameObject;

                petIcon.color = Color.white;
                spriteTypeIcon.color = Color.white;
                lockImg.gameObject.SetActive(false);

                int petIndex = PetManager.Singleton.GetUsedIndexInChallenge(petData.id);
                if (petIndex == -1)
                {
                    fightFrame.gameObject.SetActive(false);
                    lvFrame.spriteName = "MapBtn_txtBg";
                }
                else
                {
                    fightFrame.gameObject.SetActive(true);
                    lvFrame.spriteName = "MapBtn_txtBg-PetFight";
                }
                fightFrame.gameObject.SetActive(petIndex != -1);
            }

            // Turning the icon off and on again makes it redraw after its colour and sprite
            // changes.
            petIcon.gameObject.SetActive(false);
            petIcon.gameObject.SetActive(true);
            petcard.gameObject.AddChildComponentMouseClick(() =>
            {
				AudioController.Play("ChoosePet");
                // petData is declared inside the loop, so each click handler keeps its own card's
                // pet.
                m_currentPet = petData;
                RefreshPet();
                RefreshSelect();
            });
        }
        RefreshSelect();
        RefreshNewPetState();
        RefreshPetUpLevel();
    }

    /// <summary>
    /// A card shows the new badge only when its pet is in NewPets and not placed in the challenge.
    /// </summary>
    void RefreshNewPetState()
    {
        //清除全部newFrame
        for (int i = 0; i < m_petBtns.Count; i++)
        {
            UISprite newFrame = m_petBtns[i].transform.FindChild<UISprite>("NewFrame");
            newFrame.gameObject.SetActive(false);
            int petIndex = PetManager.Singleton.GetUsedIndexInChallenge(m_petListShow[i].id);
            if(petIndex == -1)
            {
                newFrame.gameObject.SetActive(PetManager.Singleton.NewPets.Contains(m_petListShow[i].id));
            }
        }
        
    }
    /// <summary>
    /// Marks the card whose pet id matches m_currentPet: it gets the select frame and the large
    /// "BlockBig" sprite; every other card gets the normal "Block" sprite.
    /// </summary>
    void RefreshSelect()
    {
        for (int i = 0; i < m_petBtns.Count; i++)
        {
            Transform trSelect = m_petBtns[i].transform.FindChild("SelectFrame");
            UISprite lockImg = m_petBtns[i].FindChild<UISprite>("LockImg");
            UIButton btn = m_petBtns[i].GetComponent<UIButton>();
            bool beSelect = false;
            if (m_currentPet != null)
            {
                if (m_petListShow[i].id == m_currentPet.id)
                {
                    beSelect = true;
                }
            }
            trSelect.gameObject.SetActive(beSelect);

            if(beSelect)
            {
                btn.normalSprite = "BlockBig" + m_petListShow[i].id.ToInt();
            }
            else
            {
                btn.normalSprite = "Block" + m_petListShow[i].id.ToInt();
            }

            // On a locked card, the lock image turns dark translucent while the card is selected
            // and returns to white otherwise.
            if(lockImg.gameObject.activeSelf)
            {
                if(beSelect)
                {
                    lockImg.color = new Color(0, 0, 0, 0.8f);
                }
                else
                {
                    lockImg.color = Color.white;
                }

            }

        }
    }

    /// <summary>
    /// The level-up badge on each card follows PetManager.CanLevelUpByPetPoint for that card's pet.
    /// </summary>
    void RefreshPetUpLevel()
    {
        for (int i = 0; i < m_petBtns.Count; i++)
        {
            UISprite lvUpImg = m_petBtns[i].transform.FindChild<UISprite>("LevelUpImg");
            lvUpImg.gameObject.SetActive(PetManager.Singleton.CanLevelUpByPetPoint(m_petListShow[i].id));
        }
    }
    /// <summary>
    /// Checks the cost of the next level against the player's pet points and eggs; PetLevelUp runs
    /// only after both costs are paid.
    /// </summary>
    void OnLevelUpClick()
    {
        PetObj petObj = PetManager.Singleton.GetPetObj(m_currentPet.id);
        // Nothing happens at max level; the button is hidden there anyway by RefreshLevelMax.
        if (petObj.level >= PetManager.MAX_LEVEL)
        {
            //宠物已经满级
        }
        else
        {
            //还能升级
            int needPoint = petObj.petData.exps[petObj.level - 1];
            int needEgg = petObj.petData.golds[petObj.level - 1];
            int haveEgg = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Egg);

            // Missing pet points are handled first: the buy dialog is opened for the shortfall,
            // and its callback pays and levels up only if the egg count read before the dialog
            // opened covers the cost.
            if (LocalUser.Current.PetPoint < needPoint)
            {
                UIBuyPetPoint.Show(needPoint - LocalUser.Current.PetPoint , () =>
                {
                    if (haveEgg >= needEgg)
                    {
                        PetManager.Singleton.UsePetPoint(needPoint);
                        GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Egg, needEgg);
                        PetLevelUp();
                    }
                });

                return;
            }

            // Missing eggs open a dialog that shows how many more are needed, and nothing is
            // spent.
            if (haveEgg < needEgg)
            {
                UINoMoreEgg.Show(needEgg - haveEgg);
                return;
            }

            PetManager.Singleton.UsePetPoint(needPoint);
            GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Egg, needEgg);
            PetLevelUp();
        }
    }

    /// <summary>
    /// Gives visual feedback and applies the level after a delay; costs have already been paid by
    /// the caller.
    /// </summary>
    void PetLevelUp()
    {
        // The button's previous enabled state is kept so the timer restores it, and not simply
        // true, after the half-second lockout.
        bool levelUpEnabled = m_levelUpBtn.isEnabled;
        m_levelUpBtn.isEnabled = false;

        AudioController.Play("PetLevelUp");
        m_isPlayLevelUpEffect = true;
        // The pet id is captured now, so the delayed call levels this pet even if another pet is
        // selected during the delay.
        PetEnum levelUpPetId = m_currentPet.id;
        m_sprBody.gameObject.SetActive(false);

        Timer.AddDelayFunc(0.5f, () => { 
            m_levelUpBtn.isEnabled = levelUpEnabled;
            PetManager.Singleton.LevelUpWithoutGoldOrPetPoint(levelUpPetId);
            // RefreshPet calls ChangeBodyImg, which shows the body sprite again and replays its
            // tween after it was hidden above.
            RefreshPet();

            RefreshPetList();

            MissionManager.Instance.InvokeMission(MissionManager.MissionCase.UpgragePet);

            ArchivementManager.Instance.RefreshArchivement();
        });
    }

    /// <summary>
    /// Chosen pet is shown in the details, and the list is re-sorted on the next OnShow.
    /// </summary>
    public void SetCurrentPet(PetData pet)
    {
        m_currentPet = pet;
        m_isSortPetList = true;
    }
    public  void SetShowPet(PetEnum petid)
    {
        m_currentPet = PetManager.Singleton.GetPetData(petid);
        m_isSortPetList = true;
    }

    /// <summary>
    /// Builds the localized current and next-level skill texts for a pet, from templates keyed by
    /// its numeric id; both outputs start empty so every path assigns them.
    /// </summary>
    public static void GetPetSkillDescription(PetEnum petid, out string skillcurrent, out string skillnext)
    {
        skillcurrent = string.Empty;
        skillnext = string.Empty;
        PetData pet = PetManager.Singleton.GetPetData(petid);
        // Defaults describe a locked pet as level 1; for an owned pet, petidx is level - 1,
        // clamped at zero, and petnext is one above it.
        int petidx = 0;
        int petnext = 1;
        int vPetLevel = 1;
        PetObj petobj = PetManager.Singleton.GetPetObj(petid);
        if (petobj != null)
        {
            petidx = Math.Max(0, petobj.level - 1);
            petnext = petidx + 1;
            vPetLevel = petobj.level;
        }

        //当前信息    
        string valueCurrent = Localization.Get("UIPetListInfo" + petid.ToInt());
        string valueNext = Localization.Get("UIPetListInfoNext" + petid.ToInt());


        // The goat text shows the extra challenge chances, plus one, and the extra challenge
        // score, both at the current level and at the next.
        if(petid == PetEnum.Pet_Goat)
        {
            int vPetCurrentExtraChance = PetManager.Singleton.GetPetExtraChallengeChance() + 1;  //先+1
            int vPetCurrentExtraScore = PetManager.Singleton.GetPetExtraChallengeScore(petid, vPetLevel);
            skillcurrent = string.Format(valueCurrent, vPetCurrentExtraChance, vPetCurrentExtraScore);

            int vNextPetExtraLevel = vPetLevel + 1;
            int vNextPetExtraChance = PetManager.Singleton.GetPetExtraChallengeChance(vNextPetExtraLevel) + 1; ;
            int vNextPetExtraScore = PetManager.Singleton.GetPetExtraChallengeScore(petid, vNextPetExtraLevel);
            skillnext = string.Format(valueNext, vNextPetExtraChance, vNextPetExtraScore);
        }
        else if(petid == PetEnum.Pet_Joke)
        {
            int vPetCurrentExtraStep;
            int vPetCurrentExtraCoins;
            // The output order here is coins then step, while the template receives step first and
            // coins second.
            PetManager.Singleton.GetExtraChallengeStep(vPetLevel, out vPetCurrentExtraCoins, out vPetCurrentExtraStep);
            skillcurrent = string.Format(valueCurrent, vPetCurrentExtraStep, vPetCurrentExtraCoins);
            

            int vNextPetExtraLevel = vPetLevel + 1;
            int vNextPetExtraStep;
            int vNextPetExtraCoins;
            PetManager.Singleton.GetExtraChallengeStep(vNextPetExtraLevel, out vNextPetExtraCoins, out vNextPetExtraStep);
            skillnext = string.Format(valueNext, vNextPetExtraStep, vNextPetExtraCoins);

        }
        else
        {
            int petvar0 = 0;
            int petvar1 = 0;
            switch (petid)
            {
                // Bear and Octopus show a lower power-point cost at each level, 10 less per level:
                // with needPowerPoint 50 and level 3, the current text shows 30 and the next shows
                // 20.
                case PetEnum.Pet_Bear:
                case PetEnum.Pet_Octopus:
                    petvar0 = pet.needPowerPoint - petidx * 10;
                    petvar1 = pet.needPowerPoint - petnext * 10;
                    break;
                case PetEnum.Pet_Joke:
                // Rabbit shows the level number itself: level 3 shows 3 now and 4 next.
                case PetEnum.Pet_Rabbit:
                    petvar0 = 1 + petidx;
                    petvar1 = 1 + petnext;
                    break;
                case PetEnum.Pet_Anole1:
                case PetEnum.Pet_Anole2:
                case PetEnum.Pet_Anole3:
                case PetEnum.Pet_Anole4:
                case PetEnum.Pet_Anole5:
                    petvar0 = PetManager.Singleton.GetExtraCollectScore(vPetLevel);
                    petvar1 = PetManager.Singleton.GetExtraCollectScore(vPetLevel + 1);
                    break;
                case PetEnum.Pet_ChallengeScore:
                    petvar0 = PetManager.Singleton.GetPetExtraChallengeScore(petid, vPetLevel);
                    petvar1 = PetManager.Singleton.GetPetExtraChallengeScore(petid, vPetLevel+1);
                    break;
                case PetEnum.Pet_StepScore:
                    petvar0 = PetManager.Singleton.GetExtraScorePerStep(vPetLevel);
                    petvar1 = PetManager.Singleton.GetExtraScorePerStep(vPetLevel + 1);
                    break;
                // Other pet ids format their templates with zeros.
                default:
                    break;

            }

            skillcurrent = string.Format(valueCurrent, petvar0);
            // A locked pet has no next level to preview, so its next text repeats the current one.
            if(petobj == null)
                skillnext = skillcurrent;
            else
                skillnext = string.Format(valueNext, petvar1);
        }
    }

    /// <summary>
    /// Coin and pet-point unlocks are checked as two separate conditions; a pet has only one
    /// condition, so at most one branch runs.
    /// </summary>
    void OnUnlockClick()
    {
        if (m_currentPet.unlock != null && m_currentPet.unlock.condition == PetUnlock.PetUnlockCondition.Gold)
        {
            // ConsumeCoins is treated as spending only on success; a failed purchase opens the
            // coin tab of the store, with CartType set to "UIPet" first.
            if (PaymentManager.GetInstance().ConsumeCoins(m_currentPet.unlock.param))
            {
                // When analytics are on, the spent coins are logged as a sink event tagged with
                // the pet name.
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_currentPet.unlock.param, "Pet", "Unlock" + m_currentPet.name);

                UnlockCurPet();
            }
            else
            {
				PaymentManager.GetInstance().CartType = "UIPet";
				LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        }

        if (m_currentPet.unlock != null && m_currentPet.unlock.condition == PetUnlock.PetUnlockCondition.PetPoint)
        {
            // UsePetPoint returns whether the points were spent; on failure the buy dialog is
            // opened for the shortfall and the unlock is tried again in its callback.
            if (PetManager.Singleton.UsePetPoint(m_currentPet.unlock.param))
            {
                UnlockCurPet();
            }
            else
            {
                UIBuyPetPoint.Show(m_currentPet.unlock.param - LocalUser.Current.PetPoint, () => { 
                    if(PetManager.Singleton.UsePetPoint(m_currentPet.unlock.param))
                    {
                        UnlockCurPet();
                    }
                });

            }
        }
    }

    /// <summary>
    /// After the manager unlocks the pet, the cards are redrawn before the detail panel so both
    /// show the pet as owned.
    /// </summary>
    void UnlockCurPet()
    {
        PetManager.Singleton.UnlockPet(m_currentPet.id);
        RefreshPetList();
        RefreshPet();
    }
}
