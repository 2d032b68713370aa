/*
 * A popup for the current blocker, found by GlobalVars.CurBlockerIndex in CapsConfig.Blockers,
 * offers three ways to unlock it: enough friends agreeing to help, using an owned unlock item or
 * paying coins, or a direct unlock button. OnCreate binds the widgets and click handlers once.
 * OnShow fills the star and price labels. When the cloud login has succeeded, OnShow also collects
 * the matching help messages into m_listmsg. The AskBtn handler and UnlockLevelAndGoToMap both
 * read that list later. Every unlock path ends in UnlockLevelAndGoToMap, which unlocks the map
 * blocker, uploads user data and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIBlocker : UIWindow
{
    /// <summary>
    /// Three friend-head slots, filled from the children Head1 to Head3. RefreshBlocker shows only
    /// the first UnLockUser of them.
    /// </summary>
    private UnityEngine.Transform[] m_socialHeads = new UnityEngine.Transform[3];

    private UILabel m_needStar;
    private UILabel m_leftStar;
    private UILabel m_goldCost;
    private UILabel m_starCount;
    private UIButton m_askbtn;
    /// <summary>
    /// Starts empty and is replaced only by RefreshBlocker on a successful login. Until then the
    /// AskBtn check compares the required count against zero messages.
    /// </summary>
    private List<CloudMessageData> m_listmsg;
    private NumberDrawer m_goldcost;
    private UnityEngine.Transform m_body;
    private UnityEngine.Transform m_socialTrans;
    private UnityEngine.Transform m_headTrans;

    public UIBlocker()
    {

    }
    public override void OnCreate()
    {
        base.OnCreate();
        m_body = GetChildComponent<UnityEngine.Transform>("Facebook");
        m_body.gameObject.SetActive(true);

        m_headTrans = m_body.FindComponent<UnityEngine.Transform>("HeadTrans");
        for (int i = 0; i < 3; i++)
        {
            // The child names are 1-based, so i = 0 binds "Head1".
            m_socialHeads[i] = m_body.FindComponent<UnityEngine.Transform>("Head" + (i + 1));
        }
        m_needStar = m_body.FindComponent<UILabel>("CollectNeedLabel");
        m_leftStar = m_body.FindComponent<UILabel>("CollectLeftLabel");
        m_goldCost = m_body.FindComponent<UILabel>("CostGoldLabel");
        m_goldcost = m_body.FindComponent<NumberDrawer>("GoldCost");
        m_starCount = m_body.FindComponent<UILabel>("StarCountLabel");
        m_askbtn = m_body.FindComponent<UIButton>("AskBtn");

        m_listmsg = new List<CloudMessageData>();

        m_socialTrans = GetChildComponent<UnityEngine.Transform>("UnLockForFacebook");

        // Loaded once at creation so that LoadTips can index CapsConfig.BlockerTips each time the
        // popup is shown.
        CapsConfig.Instance.LoadBlockerTips();

        this.AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });

        this.AddChildComponentMouseClick("CollectStar", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGetMoreStar>());
        });

        m_body.AddChildComponentMouseClick("AskBtn", () =>
        {
            // With too few agreeing friends, the friend request window opens; otherwise the level
            // unlocks at once. For example, if UnLockUser is 3 and two messages were collected,
            // the request window opens.
            if (m_listmsg.Count < CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser)
            {
                UIFriendsRequest friendrequest = UIWindowManager.Singleton.CreateWindow<UIFriendsRequest>();
                friendrequest.ShowFriendRequestUI(UIFriendsRequest.FriendsRequestType.UnLockBomber);
            }
            else
            {
                UnlockLevelAndGoToMap();
            }
        });

        m_body.AddChildComponentMouseClick("BuyBtn", () =>
        {
            var item = PurchasedItem.ItemPreGame_UnlockLevel;
            // An owned unlock item is spent first. Coins are charged only when UseItem fails.
            if (GameUserItemManager.Instance.UseItem(item, 1))
            {
                UnlockLevelAndGoToMap();
            }
            else
            {
                int itemPrice = CapsConfig.GetItemPrice(item);
                // Coins are consumed only after this balance check, so an unaffordable unlock
                // never charges anything.
                if (LocalUser.Current.Coins >= itemPrice)
                {
                    PaymentManager.GetInstance().ConsumeCoins(itemPrice);
                    if (GlobalVars.UseSFX)
                        AudioController.Play("Purchase");

                    if (GameEnviroment.Instance.EnableTD)
                    {
                        // When TD analytics is enabled, the coin unlock is reported as one
                        // purchase and one immediate use of the item.
                        TDGAItem.OnPurchase(item.ToString(), 1, itemPrice);
                        TDGAItem.OnUse(item.ToString(), 1);
                    }
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", itemPrice, "Func", "UnlockBlocker");
                    }

                    UnlockLevelAndGoToMap();
                }
                else
                {
                    // CartType is set before the coin store opens, tagging the store visit with
                    // this window's name.
                    PaymentManager.GetInstance().CartType = "UIBlocker";
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                }
            }
        });

        m_body.AddChildComponentMouseClick("UnlockBtn", () =>
        {
            UnlockLevelAndGoToMap();
        });
    }
    private void UnlockLevelAndGoToMap()
    {
        // The area check runs before UnlockBlocker, so it sees the map state as it was before the
        // unlock. The flag is saved through DB so it persists.
        if (MapController.Instance.IsAreaFirstStage())
        {
            GlobalVars.NeedPlayArearTip = 1;
            DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
        }

        MapController.Instance.UnlockBlocker();
        MapController.Instance.RefreshPortals();
        CloudLoginManager.Instance.UploadUserData();

        // Read is called on every collected help message once the blocker has been unlocked with
        // them.
        for (int i = 0; i < m_listmsg.Count; i++)
        {
            m_listmsg[i].Read();
        }
        CloudLoginManager.Instance.UploadUserData();
        LoginState.Instance.ClosePopUpWindow();
    }

    public override void OnShow()
    {
        base.OnShow();
        LoadTips();
        RefreshBlocker();
    }

    private void LoadTips()
    {
        if (CapsConfig.BlockerTips != null)
        {
            StoryData storyData = CapsConfig.BlockerTips[GlobalVars.CurBlockerIndex];
            if (storyData != null)
            {
            }
        }
    }

    public void RefreshBlocker()
    {
        int star = LocalUser.Current.TotalStar;
        m_needStar.text = string.Format(Localization.Get("UIUnlockCollectStars"), CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar);
        // Nothing clamps this value, so it goes negative when the player has more stars than
        // needed. For example, needing 30 with 35 in hand shows -5.
        m_leftStar.text = string.Format(Localization.Get("UIUnlockStillNeedStars"), CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar - star);
        m_goldCost.text = string.Format(Localization.Get("UIUnlockCostGold"), CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_goldcost.SetNumberRapid(CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));

        // Shown as collected over required, for example "35/30".
        m_starCount.text = star + "/" +
            CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar;

        // The loading indicator is turned on first and cleared only inside the login-success
        // branch. Without a successful login the social section is left as it was.
        WindowHelper.LoadingData(this, true);
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            WindowHelper.LoadingData(this, false);

            m_socialTrans.gameObject.SetActive(true);
            int needAskFriendCount = CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser;

            m_askbtn.gameObject.SetActive(true);
            m_askbtn.isEnabled = true;

            // MsgData is compared with the current stage number as text, so stage 45 matches only
            // messages whose MsgData is "45".
            m_listmsg = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType == KiiMsgType.AgreeUnLockHelp && p.MsgData == GlobalVars.CurStageNum.ToString()).ToList();

            if (m_listmsg.Count >= needAskFriendCount)
            {
            }
            for (var i = 0; i < 3; i++)
            {
                var headTransform = m_socialHeads[i].transform;
                var headTexture = headTransform.FindComponent<SocialHeadTexture>("SocialHead");
                if (i < needAskFriendCount)
                {
                    // Each needed slot overwrites this x, so the last one wins. Needing 1 friend
                    // ends at 100, 2 ends at 50 and 3 ends at 0, which shifts the head row by the
                    // number of slots in use.
                    UI_Extensions.LocalPositionX(m_headTrans, (2 - i) * 50);
                    // Slot i shows the head of the friend who sent the i-th message. A slot
                    // without a message yet has its image hidden.
                    if (m_listmsg.Count > i)
                    {
                        CloudFriendData friend = CloudStore.Instance.GetFriend((m_listmsg[i]).FromUserId);
                        headTexture.TryDisplayHead(friend.HeadUrl);
                    }
                    else
                    {
                        headTexture.HideImg();
                    }
                }
                else
                {
                    headTransform.gameObject.SetActive(false);
                }
            }
        }
    }
}
