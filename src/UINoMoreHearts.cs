/*
 * Popup for running low on hearts. It shows the current and maximum heart counts, a countdown to
 * the next heart, and buttons to use or buy one, five or full hearts, buy a starter pack, ask
 * friends, or play. OnShow refreshes the ad flag and the button states before the base show.
 * OnUpdate redraws the countdown and counts every frame. Each buy handler changes hearts, items or
 * coins and then calls RefreshHeartDisplay. The static ClickedStageNumber and ClickedByHud are set
 * outside this class and steer the Play button and analytics. After the hide effect ends, a gift
 * package may be offered.
 */
using UnityEngine;
using System;

public class UINoMoreHearts : UIWindowDelayShow
{
    /// <summary>
    /// Stage chosen on the map before the popup opened; -1 means none. Outside the game state, Play
    /// then clicks this stage.
    /// </summary>
    public static int ClickedStageNumber = -1;
    private UILabel m_MessageLabel;
    private UILabel m_CountDown;
    private UIButton m_buyPack1Btn;
    private NumberDrawer m_heartNum;
    private NumberDrawer m_heartNumMax;
    private UIButton m_playBtn;
    private UIButton m_askFriendHeartBtn;
    private UIButton m_1HeartBtn;
    private UIButton m_5HeartBtn;
    private UIButton m_fullHeartBtn;
    private Transform m_heartRecoveringBoard;
    private Transform m_heartMaxBoard;
    private UILabel m_smsHint;

    /// <summary>
    /// Set by RefreshADBtn and read only by the analytics conditions in OnShow.
    /// </summary>
    bool m_showAD = false;
    /// <summary>
    /// Decides in OnShow whether the starter pack button is visible.
    /// </summary>
    bool m_buy1Mode = false;

    /// <summary>
    /// When true, OnShow skips the mission and design analytics events; OnHide resets it to false.
    /// </summary>
    public static bool ClickedByHud = false;

    public override void OnCreate()
    {
        base.OnCreate();
        base.SetShowEffect(mUIObject.transform.FindChild("Sprite"));
        // Scales the whole window by screen height over 1136; a height of 960 gives a scale of
        // about 0.845.
        var size = BaseApplication.BaseSingleton.Height / 1136f;
        mUIObject.transform.localScale = new Vector3(size, size, size);

        m_MessageLabel = this.GetChildComponent<UILabel>("MessageLabel");
        m_CountDown = this.GetChildComponent<UILabel>("CountLabel");
        m_askFriendHeartBtn = this.GetChildComponent<UIButton>("AskFriendHeartBtn");
        m_heartNum = this.GetChildComponent<NumberDrawer>("HeartNum");
        m_heartNumMax = this.GetChildComponent<NumberDrawer>("HeartNumMax");
        m_buyPack1Btn = this.GetChildComponent<UIButton>("StarterPackBtn");
        m_playBtn = this.GetChildComponent<UIButton>("PlayBtn");
        m_1HeartBtn = this.GetChildComponent<UIButton>("Buy1HeartBtn");
        m_5HeartBtn = this.GetChildComponent<UIButton>("Buy5HeartBtn");
        m_fullHeartBtn = this.GetChildComponent<UIButton>("BuyFullHeartBtn");
        m_heartRecoveringBoard = this.GetChildComponent<Transform>("HeartRecovering");
        m_heartMaxBoard = this.GetChildComponent<Transform>("HeartMax");
        m_smsHint = this.GetChildComponent<UILabel>("SMSHint");

        AddChildComponentMouseClick("PlayBtn", () =>
        {
            // The popup is closed first. In the game state the stage info pops again; otherwise
            // the remembered stage is clicked, if there is one.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
            {
                GameState.Instance.PopUpStageInfo();
            }
            else if (ClickedStageNumber > -1)
            {
                MapController.Instance.ClickStage(ClickedStageNumber);
            }
        });

        AddChildComponentMouseClick("AskFriendHeartBtn", () =>
        {
            AudioController.Play("Button");
            UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().ShowFriendRequestUI(0);
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("StarterPackBtn", () =>
        {
            // Outside the game state this popup is closed before the gift bag purchase starts; in
            // game it stays open.
            if (BaseApplication.BaseSingleton.CurStateEnum != StateEnum.Game)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(0, () => { }, true);

        });

        AddChildComponentMouseClick("Buy5HeartBtn", On5Heart);
        AddChildComponentMouseClick("Buy1HeartBtn", On1Heart);
        AddChildComponentMouseClick("BuyFullHeartBtn", OnFullHeart);

    }

    public override void OnHide()
    {
        base.OnHide();
        ClickedByHud = false;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Remaining seconds are the heart interval minus the pet reduction minus the seconds since
        // the heart time. For example, 1800 − 300 − 1000 = 500, which shows as "08:20".
        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            int heartInterval = CapsConfig.Instance.GetHeartInterval;
            heartInterval -= PetManager.Singleton.GetReduceHeartInterval();

            TimeSpan ts = GlobalVars.TimeUtcNow - HeartManager.GetHeartTime;
            int ts2 = heartInterval - (int)ts.TotalSeconds;
            int minutes = ts2 / 60;
            int seconds = ts2 % 60;
            m_CountDown.text = minutes.ToString("D2") + ":" + seconds.ToString("D2");
            m_MessageLabel.text = string.Format(Localization.Get("NoMoreHeart"));
        }
        else
        {
            m_CountDown.text = string.Empty;
            m_MessageLabel.text = string.Format(Localization.Get("HeartIsFull"));
        }
        // The counts are redrawn every frame whether or not hearts are full.
        m_heartNum.SetNumberRapid(HeartManager.HeartCount);
        m_heartNumMax.SetNumberRapid(HeartManager.MaxHeartCount);
    }

    private void On5Heart()
    {
        UseHeartItem(PurchasedItem.Item_Add5Heart, PayIndex.Pay_Buy5Heart, 5);
    }

    private void OnFullHeart()
    {
        UseHeartItem(PurchasedItem.Item_Hearts, PayIndex.Pay_BuyFullHeart, HeartManager.MaxHeartCount);
    }

    private void On1Heart()
    {
        // Hearts are added and the display refreshed only when UseItem reports success.
        if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_AddOneHeart, 1))
        {
            HeartManager.AddHeart(1);
            RefreshButton(m_1HeartBtn, PurchasedItem.Item_AddOneHeart);
            ((BirzzleHudManager)HudManager.Instance).RefreshHudHeart();
            RefreshHeartDisplay();
        }
    }

    /// <summary>
    /// There are three paths. An owned item is spent and addHeart hearts are added. Without the
    /// item, enough coins pays the item price: hearts are added if below max, and otherwise the
    /// purchase becomes one stored item. With too few coins, the coin store opens. Every path ends
    /// with RefreshHeartDisplay.
    /// </summary>
    private void UseHeartItem(PurchasedItem itemId, PayIndex payIndex, int addHeart)
    {
        var item = GameUserItemManager.Instance.GetItem(itemId);
        if (item.Count > 0)
        {
            GameUserItemManager.Instance.UseItem(itemId, 1);
            AudioController.Play("Purchase");
            HeartManager.AddHeart(addHeart);
            ((BirzzleHudManager)HudManager.Instance).RefreshHudHeart();
        }
        else if (LocalUser.Current.Coins >= item.ItemData.Price)
        {
            PaymentManager.GetInstance().ConsumeCoins(item.ItemData.Price);
            AudioController.Play("Purchase");
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", item.ItemData.Price, "Game", itemId.ToString());
            }
            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                HeartManager.AddHeart(addHeart);
                if (GameEnviroment.Instance.EnableTD)
                {
                    PurchasedItem itemType = item.Item;
                    TDGAItem.OnPurchase(itemType.ToString(), 1, item.ItemData.Price);
                }
                Match3Application.Singleton.SubmitUseItemData(item.Item.ToString());
                ((BirzzleHudManager)HudManager.Instance).RefreshHudHeart();
            }
            else
            {
                // At full hearts the coins are already spent, so the player keeps one unit of the
                // item instead of wasting it.
                GameUserItemManager.Instance.AddItem(itemId, 1);
            }
        }
        else
        {
            // Tags the store visit with this window's name before the coin store opens.
            PaymentManager.GetInstance().CartType = "UINoMoreHeart";
            // The game modes open the game state's store; any other flow opens the login state's
            // store.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
            else
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        }
        RefreshHeartDisplay();
    }

    void RefreshHeartDisplay()
    {
        // Play appears only in the game state or when a map stage was remembered, and only if a
        // heart can be used. Otherwise the ask-friend button replaces it, except in offline mode.
        if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game || ClickedStageNumber > -1)
        {
            if (HeartManager.CanUseHeart())
            {
                m_playBtn.gameObject.SetActive(true);
                m_askFriendHeartBtn.gameObject.SetActive(false);
            }
            else
            {

                m_playBtn.gameObject.SetActive(false);
                if (GameEnviroment.Instance.OffLineMode)
                {
                    m_askFriendHeartBtn.gameObject.SetActive(false);
                }
                else
                {
                    m_askFriendHeartBtn.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            m_playBtn.gameObject.SetActive(false);
            if (GameEnviroment.Instance.OffLineMode)
            {
                m_askFriendHeartBtn.gameObject.SetActive(false);
            }
            else
            {
                m_askFriendHeartBtn.gameObject.SetActive(true);
            }
        }

        // The recovering board shows while below max and the max board shows when hearts are full.
        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            m_heartMaxBoard.gameObject.SetActive(false);
            m_heartRecoveringBoard.gameObject.SetActive(true);
        }
        else
        {
            m_heartMaxBoard.gameObject.SetActive(true);
            m_heartRecoveringBoard.gameObject.SetActive(false);
        }

        bool canBuy1 = RefreshButton(m_1HeartBtn, PurchasedItem.Item_AddOneHeart);
        bool canBuyFull = RefreshButton(m_fullHeartBtn, PurchasedItem.Item_Hearts);
        bool canBuy5 = RefreshButton(m_5HeartBtn, PurchasedItem.Item_Add5Heart);

        m_smsHint.gameObject.SetActive(false);
    }

    /// <summary>
    /// An owned item, or the one-heart item, shows the Use face with its count; any other item
    /// shows its coin price from CapsConfig with the store sprite.
    /// </summary>
    private bool RefreshButton(UIButton button, PurchasedItem item)
    {
        bool canBuy = false;
        var use = UIToolkits.FindChild(button.transform, "Use");
        var buyWithGold = UIToolkits.FindComponent<NumberDrawer>(button.transform, "BuyWithGold");
        var buyWithCash = UIToolkits.FindChild(button.transform, "BuyWithCash");
        var itemNum = button.transform.FindChild<UILabel>("Item/ItemNum");
        int count = GameUserItemManager.Instance.GetItemCount(item);
        // The one-heart item always gets the Use face, even at count 0; isEnabled = count > 0 then
        // disables it.
        if (count > 0 || item == PurchasedItem.Item_AddOneHeart)
        {
            use.gameObject.SetActive(true);
            buyWithGold.gameObject.SetActive(false);
            buyWithCash.gameObject.SetActive(false);
            // At full hearts the button is faded to alpha 0.5 and its component disabled.
            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(button.transform, 1);
                button.enabled = true;
            }
            else
            {
                button.enabled = false;
                SetButtonAlpha(button.transform, 0.5f);
            }

            itemNum.text = count.ToString();
            itemNum.gameObject.SetActive(true);
            button.normalSprite = "Button";
            button.isEnabled = count > 0;
        }
        else
        {
            use.gameObject.SetActive(false);
            buyWithGold.SetNumberRapid(CapsConfig.GetItemPrice(item));
            buyWithGold.gameObject.SetActive(true);
            buyWithCash.gameObject.SetActive(false);
            itemNum.gameObject.SetActive(false);
            button.normalSprite = "StoreBtn";
        }
        return canBuy;
    }

    /// <summary>
    /// Applies alpha to every UIWidget found under trans, so the whole button fades together.
    /// </summary>
    private void SetButtonAlpha(Transform trans, float alpha)
    {
        var list = new System.Collections.Generic.List<UIWidget>();
        UIToolkits.FindComponents<UIWidget>(trans, list);
        for (int i = 0; i < list.Count; i++)
        {
            list[i].alpha = alpha;
        }
    }

    private void RefreshADBtn()
    {
        m_showAD = false;

        // No ad is offered at full hearts or while a full-heart item is owned. Otherwise it needs
        // a playable video, a pay score below the normal threshold, and more than 1800 seconds
        // since the last heart video. DateTime ticks are 100 ns, so dividing by 10,000,000 gives
        // seconds.
        if (HeartManager.HeartCount == HeartManager.MaxHeartCount || GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
        {
            m_showAD = false;
        }
        else if (GlobalVars.Ads.CanPlayVideo() && LocalUser.Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
        {
            var ticks = (DateTime.Now.Ticks - LocalUser.Current.LastWatchHeartVideoTick) / 10000000;
            if (ticks > 1800)
            {
                m_showAD = true;
            }
            else
            {
                m_showAD = false;
            }
        }
    }

    public override void OnShow()
    {
        // The ad flag and buttons are refreshed before base.OnShow so the window shows in its
        // correct state.
        RefreshADBtn();
        RefreshHeartDisplay();

        base.OnShow();

        m_buy1Mode = false;
        // The starter pack shows only in English, when gift bag 0 has never been bought, no
        // plus-step item is owned, and coins are under 90.
        if (GameEnviroment.Instance.CurLanguage == Language.English && LocalUser.Current.HasBuyGiftBags[0] == 0 &&
            GameUserItemManager.Instance.GetItem(PurchasedItem.ItemAfterGame_PlusStep).Count == 0 &&
            LocalUser.Current.Coins < 90)
        {
            m_buy1Mode = true;
        }

        if (m_buy1Mode)
        {
            m_buyPack1Btn.gameObject.SetActive(true);
        }
        else
        {
            m_buyPack1Btn.gameObject.SetActive(false);
        }

        // The entry events are logged only when the popup was not opened from the HUD.
        if (ClickedByHud == false)
        {
            if (GameEnviroment.Instance.EnableTD)
            {
                TDGAMission.OnBegin("UINoMoreHearts" + LocalUser.Current.FinishedStageCount);
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UINoMoreHearts", LocalUser.Current.FinishedStageCount);
            }
        }

        // With zero hearts a pop event is logged. A second event is logged when no ad is offered,
        // coins are under 20, and no one-heart or full-heart items are owned.
        if (HeartManager.HeartCount == 0)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UI:NoMoreHeart Pop");
            }
            if (GameEnviroment.Instance.EnableGA && !m_showAD && LocalUser.Current.Coins < 20)
            {
                int heartCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
                heartCount += GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
                if (heartCount == 0)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UI:MoreHeart Pop and No Coins and Items");
                }
            }
        }
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        // The heart package offer applies only to English.
        if (GameEnviroment.Instance.CurLanguage != Language.English)
        {
            return;
        }

        int lastPopHeartPackageDay = DB.GetInt("LastPopHeartPackageDay");
        // Requires a successful cloud login, more than 20 available stages, under 20 coins, no
        // usable heart, and no past payment.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess &&
            LocalUser.Current.StageAvailableCount > 20 &&
            LocalUser.Current.Coins < 20 &&
            !HeartManager.CanUseHeart() &&
            !LocalUser.Current.GameStatistics.HasPayment)
        {
            var currTime = DateTime.Now;
            // The day-of-year gap must exceed 1: a last day of 100 passes on day 102 but not on
            // day 101. No heart items may be owned.
            if (currTime.DayOfYear - lastPopHeartPackageDay > 1 &&
                GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) == 0 &&
                GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) == 0)
            {
                UIGift.Show(UIGift.Type.NewPlayer, "UINoMoreHearts");
                DB.SetInt("LastPopHeartPackageDay", GlobalVars.ServerTime.DayOfYear);
            }
        }
    }
}
