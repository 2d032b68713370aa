/*
 * Shows a purchase window for one gift bag from CapsConfig.GiftBags, chosen by m_curType, whose
 * integer value is matched against GiftBag.Id. Static entry points pick a bag (at random, by
 * lowest PayPrice, or by the minimum-order payment item) and then show the window at once (Show),
 * queue it for the map (PopInMap) or hand it to the current game state (Pop); some pay indexes
 * open UIVIPAd instead. OnShow fills the labels and up to six reward slots. On confirm the bag is
 * paid for with coins or through PaymentManager, and ProcessBuyGiftBag records the purchase count,
 * saves and uploads it, closes the window and pops UIGetGiftBag with the rewards. A static
 * callback set by PopFailedGiftBag is passed to UIGetGiftBag after a purchase, or run in OnHide if
 * it is still set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGift : UIWindow
{
    /// <summary>
    /// Only one board is active at a time: RewardBoard2 when a bag has exactly two rewards,
    /// RewardBoard otherwise.
    /// </summary>
    private Transform m_rewardBoard;
    private Transform m_rewardBoard2;
    private UILabel m_hint;
    private UILabel m_mmHint;
    private UILabel m_discount;
    private UILabel m_discountEn1;
    private UILabel m_discountEn2;
    private UILabel m_value;
    private UILabel m_valueEn;
    private UISprite m_title;
    private UILabel m_titleEn;
    private UISprite m_limitImg;
    private UISprite m_bg;
    private UISprite m_noMoreAds;

    /// <summary>
    /// Values are compared with GiftBag.Id and cast to and from int, so each value must match a bag
    /// entry. GetImageByType builds title sprite names from the member names, so renaming a member
    /// changes which sprite is loaded.
    /// </summary>
    public enum Type
    {
        None,
        FirstRecharge = 6, // 首充礼包
        ValuableGift = 7,
        LevelPass = 8, // 过关优惠警报
        NewPlayer = 9, // 新手超值礼包
        Unused = 10,
        TimeLimit = 11, // 限时礼包
        Festival = 12, // 节日礼包

        SpecialPrice = 13, // 特惠礼包
        Luky = 14, // 幸运礼包
        Elite = 15, // 精英礼包
        Star = 16, // 星星礼包
        Level = 17, // 等级礼包
        Luxury = 18, // 豪华礼包
        /// <summary>
        /// The Pop_ and Quit_ variants share title sprites with their plain counterparts, because
        /// GetImageByType strips those prefixes.
        /// </summary>
        Pop_Luky = 19, // 幸运礼包
        Pop_Elite = 20, // 精英礼包
        Pop_Star = 21, // 星星礼包
        Pop_Level = 22, // 等级礼包
        Pop_Luxury = 23, // 豪华礼包

        NewPlayer6 = 28, // VIP10礼包
        NewPlayer10 = 29, // VIP15礼包
        NewPlayer15 = 30, // VIP20礼包
        NewPlayer20 = 31, // VIP30礼包
        NewPlayer30 = 32, // VIP50礼包

        Quit_Luky = 37, // 幸运礼包
        Quit_Elite = 38, // 精英礼包
        Quit_Star = 39, // 星星礼包
        Quit_Level = 40, // 等级礼包
        Quit_Luxury = 41, // 豪华礼包

    }

    /// <summary>
    /// Set by the static entry points before the window is shown. OnShow, OnConfirm and the
    /// analytics event names read it.
    /// </summary>
    private UIGift.Type m_curType;

    /// <summary>
    /// True when the window was shown through the game state's popup path, so OnBack closes it with
    /// ClosePopUpWindow. Show sets it to false and OnHide sets it back to true.
    /// </summary>
    private bool m_isPop = true;
    /// <summary>
    /// Placement tag added to the analytics event names. OnHide clears it.
    /// </summary>
    private string m_position;

    public UIGift()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_hint = GetChildComponent<UILabel>("HintTxt");
        m_mmHint = GetChildComponent<UILabel>("MMHintTxt");
        m_title = GetChildComponent<UISprite>("Title");
        m_titleEn = GetChildComponent<UILabel>("TitleEn");
        m_limitImg = GetChildComponent<UISprite>("BuyLimit");
        m_discount = GetChildComponent<UILabel>("DiscountTxt");
        m_discountEn1 = GetChildComponent<UILabel>("DiscountEn1");
        m_discountEn2 = GetChildComponent<UILabel>("DiscountEn2");
        m_value = GetChildComponent<UILabel>("ValueTxt");
        m_valueEn = GetChildComponent<UILabel>("ValueEn");
        m_bg = GetChildComponent<UISprite>("BG");
        m_rewardBoard = GetChildComponent<Transform>("RewardBoard");
        m_rewardBoard2 = GetChildComponent<Transform>("RewardBoard2");
        m_noMoreAds = GetChildComponent<UISprite>("NoMoreAds");
        AddChildComponentMouseClick("ConfirmBtn", OnConfirm);
        AddChildComponentMouseClick("CancelBtn", OnBack);
        // Scales the whole window by screen height against a 1136 reference, so a height of 568
        // gives a scale of 0.5.
        float scale = BaseApplication.BaseSingleton.Height/1136f;
		mUIObject.transform.localScale=new Vector3(scale,scale,scale);
    }

    /// <summary>
    /// On the popup path the game state does the closing. On the direct path the map HUD items
    /// hidden by Show are restored, the window is hidden and, in the map flow, the camera blur is
    /// ended.
    /// </summary>
    public void OnBack()
    {
        if (this.m_isPop)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            return;
        }
        HudManager.Instance.ShowMapItems();
        HideWindow(true);
        if (GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            CameraEffectManager.Singleton.EndBlurRapid();
        }
    }

    /// <summary>
    /// Shows the window immediately with m_isPop false, so OnBack takes the direct path that
    /// restores the HUD items hidden here.
    /// </summary>
    public static void Show(UIGift.Type type, string position)
    {
        UIGift currWindow = UIWindowManager.Singleton.GetUIWindow<UIGift>();
        currWindow.m_curType = type;
        currWindow.ShowWindow();
        currWindow.m_isPop = false;
        currWindow.m_position = position;
        HudManager.Instance.HideAllItem(false);
        UIGift.StatisticsShow(position, (int)type);
    }

    /// <summary>
    /// Enqueues the window for the map instead of showing it. The show analytics event is sent now,
    /// when the window is queued, not when it appears.
    /// </summary>
    public static void PopInMap(UIGift.Type type, string position)
    {
        UIGift currWindow = UIWindowManager.Singleton.GetUIWindow<UIGift>();
        currWindow.m_curType = type;
        currWindow.m_position = position;
        GlobalVars.InMapNeedPopWindowQueue.Enqueue(currWindow);
        UIGift.StatisticsShow(position, (int)type);
    }

    /// <summary>
    /// Passes the window to the current game state's popup handling. m_isPop keeps its value, which
    /// is true unless a Show call has not yet been followed by a hide.
    /// </summary>
    public static void Pop(UIGift.Type type, string position)
    {
        UIGift currWindow = UIWindowManager.Singleton.GetUIWindow<UIGift>();
        currWindow.m_curType = type;
        currWindow.m_position = position;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(currWindow);
        UIGift.StatisticsShow(position, (int)type);
    }

    /// <summary>
    /// Builds the event name from position and type number; for example, position "Map" with
    /// NewPlayer (9) gives "GiftBag:Pop_Map_9". Nothing is sent when GA is disabled.
    /// </summary>
    public static void StatisticsShow(string position, int curType)
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GiftBag:Pop_" + position + "_" + curType);
        }
    }

    public override void OnShow()
    {
        GGManager.changeText(mUIObject);

        base.OnShow();
        // The bag is used with no null check from here on, so every type passed to the entry
        // points needs a matching GiftBag entry.
        GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) => { return p.Id == this.m_curType.ToInt(); });
        UILabel okTxt = this.GetChildComponent<UILabel>("OKText");
        okTxt.text = string.Format(Localization.Get("PriceFormat"), bag.Price);
        // The plain hint shows only for Indonesian and the MM hint stays hidden.
        m_hint.gameObject.SetActive(true);
        m_mmHint.gameObject.SetActive(false);
        m_hint.text = string.Format(Localization.Get("UIGiftHint"), bag.Price);
        if (GameEnviroment.Instance.CurLanguage != LanguageType.Indonesian)
        {
            m_hint.gameObject.SetActive(false);
        }
        m_title.spriteName = "GiftBG_" + this.GetImageByType();
        // A bag of type 2 shows the buy-limit image in place of the background sprite.
        m_limitImg.gameObject.SetActive(bag.type == 2);
        m_bg.gameObject.SetActive(!(bag.type == 2));

        // Only the first Discount element is used, so Discount must have at least one entry.
        m_discount.text = string.Format(Localization.Get("UIGiftDiscount"), bag.Discount[0], bag.Price);
        m_value.text = "50" + "%";

        m_valueEn.text = "50" + "%";
        m_discountEn1.text = string.Format(Localization.Get("UIGiftDiscount1"), bag.Price);
        m_discountEn2.text = string.Format(Localization.Get("UIGiftDiscount2"), bag.Discount[0]);
        m_titleEn.text = bag.Name;

        Transform rewardBoard = null;
        // A bag with exactly two rewards uses the second board; any other count uses the first.
        if (bag.Rewards.Items.Count == 2)
        {
            rewardBoard = m_rewardBoard2;
            m_rewardBoard.gameObject.SetActive(false);
            m_rewardBoard2.gameObject.SetActive(true);
        }
        else
        {
            rewardBoard = m_rewardBoard;
            m_rewardBoard.gameObject.SetActive(true);
            m_rewardBoard2.gameObject.SetActive(false);
        }
        // Slots are named RewardItem1 to RewardItem6, so a bag with more than six rewards shows
        // only the first six. Used slots must exist. Unused slots are hidden only if they are
        // found, so a board may have fewer slots than six.
        for (int i = 0; i < 6; i++)
        {
            Transform item = rewardBoard.FindChild("RewardItem" + (i + 1));
            if (i < bag.Rewards.Items.Count)
            {
                item.gameObject.SetActive(true);
                UISprite icon = item.FindChild<UISprite>("RewardIcon");
                // Other reward types leave the icon with whatever sprite name it had before.
                switch (bag.Rewards.Items[i].Type)
                {
                    case GameRewardType.Gold:
                        icon.spriteName = "Coin";
                        break;
                    case GameRewardType.PetPoint:
                        icon.spriteName = "BigPetPoint";
                        break;
                    case GameRewardType.Item:
                        icon.spriteName = bag.Rewards.Items[i].ItemId.ToString();
                        break;
                }
                // The time-limit badge shows when TimeLimit is above zero. The count label reads,
                // for example, "X3" for a Value of 3.
                item.FindChild("LimitTimeImg").gameObject.SetActive(bag.Rewards.Items[i].TimeLimit > 0);
                item.FindChild<UILabel>("Num").text = "X" + bag.Rewards.Items[i].Value;
            }
            else
            {
                if (item != null)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        if (PaymentManager.PurchaseInTotal < 4.99f && bag.Price + PaymentManager.PurchaseInTotal >= 4.99f)
        {
            m_noMoreAds.gameObject.SetActive(false);
        }
        else
        {
            m_noMoreAds.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Also stops pending network image loads. The static callback runs once and is cleared. After
    /// a purchase it is already null, because ProcessBuyGiftBag moves it to UIGetGiftBag before
    /// hiding.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        m_isPop = true;
        m_position = string.Empty;
        NetResourceManager.Singleton.StopLoadNetImage();
        if (callback != null)
        {
            callback();
            callback = null;
        }
    }

    /// <summary>
    /// Strips a leading Pop_ or Quit_ from the enum name; for example, Quit_Elite becomes Elite,
    /// which OnShow turns into the sprite name GiftBG_Elite.
    /// </summary>
    string GetImageByType()
    {
        string res = m_curType.ToString();
        if (res.StartsWith("Pop_"))
        {
            res = res.Substring(4);
        }
        if (res.StartsWith("Quit_"))
        {
            res = res.Substring(5);
        }
        return res;
    }

    /// <summary>
    /// One shared generator for GetRandomGiftBag.
    /// </summary>
    private static System.Random m_seed = new System.Random();
    /// <summary>
    /// Static, so it is shared across every use of the window. PopFailedGiftBag sets it, and OnHide
    /// or ProcessBuyGiftBag consumes it.
    /// </summary>
    private static System.Action callback;

    /// <summary>
    /// Bags with PayType 0 cost coins: the price is cut to an int (49.9 becomes 49) and taken
    /// before the grant. If ConsumeCoins returns false, the cart is tagged UIGift and the coin
    /// store tab opens. Other pay types go to BuyGiftBag for external payment. If no bag matches,
    /// nothing happens.
    /// </summary>
    void OnConfirm()
    {
        GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) => { return p.Id == m_curType.ToInt(); });

        if (bag != null)
        {
            if (bag.PayType == 0)
            {
                if (PaymentManager.GetInstance().ConsumeCoins((int)bag.Price))
                {
                    BuyGiftBag(bag);
                }
                else
                {
                    PaymentManager.GetInstance().CartType = "UIGift";
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                }
            }
            else
            {
                BuyGiftBag(bag);
            }
        }
    }

    /// <summary>
    /// For coin bags, the caller must already have taken the coins: the bag is granted right away
    /// and TD and GA sink events are recorded. Other bags start an external payment with SMS first,
    /// and the grant happens only in the success delegate.
    /// </summary>
    public void BuyGiftBag(GiftBag bag)
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GiftBag:TryToBuy_" + string.Format("{0}_{1}", m_position, (int)m_curType));
        }

        if (bag.PayType == 0)
        {
            ProcessBuyGiftBag(bag);
            if (!GlobalVars.DeveloperMode && (bool)GameEnviroment.Instance.EnableTD)
            {
                TDGAItem.OnPurchase(bag.Name, 1, bag.Price);
                TDGAItem.OnUse(bag.Name, 1);
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", bag.Price, "Purchase", bag.Name);
            }
            if (GlobalVars.UseSFX)
            {
                AudioController.Play("Purchase");
            }
        }
        else
        {
            PaymentManager.GetInstance().CartType = "UIGift";
            PaymentManager.GetInstance().PaymentPriority = PayPriority.SmsFirst;
            PaymentManager.GetInstance().BuyGiftBag(bag.PayIndex, delegate
            {
                ProcessBuyGiftBag(bag);
            }, PurchaseMethod.None);
        }

    }

    /// <summary>
    /// The NewPlayer bag also starts free hearts. HasBuyGiftBags is indexed by bag Id, so it must
    /// be long enough for the largest Id (41 for Quit_Luxury).
    /// </summary>
    public void ProcessBuyGiftBag(GiftBag bag)
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GiftBag:Buy_" + string.Format("{0}_{1}", m_position, (int)m_curType));
        }
        if (bag.Id == UIGift.Type.NewPlayer.ToInt())
        {
            HeartManager.StartFreeHeart(CustomConfig.NewPlayerGiftFreeHeartTime);
        }
        // The callback is taken and cleared before HideWindow so that OnHide does not run it. It
        // goes to UIGetGiftBag instead.
        System.Action tempAction = callback;
        callback = null;

        LocalUser.Current.HasBuyGiftBags[bag.Id]++;

        DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
        CloudLoginManager.Instance.UploadUserData(null, null);
        HideWindow(true);
        LoginState.Instance.ClosePopUpWindow(true, false);
        UIGetGiftBag.callback = tempAction;
        UIGetGiftBag.Pop(bag.Rewards,null);
        
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Purchase");
        }
    }

    /// <summary>
    /// Requires the gift feature and at least OpenGiftStage finished stages. When GetVipDays is
    /// below zero, the draw is from the normal and VIP lists combined; otherwise it is from the
    /// normal list only. An id that appears in both lists is twice as likely to be drawn.
    /// </summary>
    public static void PopLoginGiftBag(string position)
    {
        if (!GameEnviroment.Instance.OpenGift)
        {
            return;
        }
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenGiftStage)
        {
            return;
        }

        int[] bags;
        if (LocalUser.Current.GetVipDays() < 0)
        {
            bags = CustomConfig.GiftBagNormal.Concat(CustomConfig.GiftBagVIP).ToArray();
        }
        else
        {
            bags = CustomConfig.GiftBagNormal;
        }
        PopLocalGiftBag(GetRandomGiftBag(bags), position);
    }

    /// <summary>
    /// Uses the same selection as the login bag but skips the OpenGift check.
    /// </summary>
    public static void PopQuitGiftBag(string position)
    {
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenGiftStage)
        {
            return;
        }

        int[] bags;
        if (LocalUser.Current.GetVipDays() < 0)
        {
            bags = CustomConfig.GiftBagNormal.Concat(CustomConfig.GiftBagVIP).ToArray();
        }
        else
        {
            bags = CustomConfig.GiftBagNormal;
        }
        // 退出时弹出的礼包
        PopLocalGiftBag(GetRandomGiftBag(bags), position);
    }

    public static void CheckQuitGiftBag(string position)
    {
    }

    /// <summary>
    /// Returns true once the stage gate is met if bag 28 (NewPlayer6 in Type) is available, or if
    /// any new-player bag still has purchases left. A BuyCount of -1 means unlimited; otherwise the
    /// bought count must be below BuyCount. Bag 28 must exist, while new-player ids with no entry
    /// are skipped.
    /// </summary>
    public static bool IsLocalSuperValuableAvailable()
    {
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenGiftStage)
        {
            return false;
        }
        GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) =>
        {
            return p.Id == 28;
        });
        if (bag.IsAvailable())
        {
            return true;
        }
        // new player bag
        for (int i = 0; i < CustomConfig.GiftBagNewPlayer.Length; i++)
        {
            bag = CapsConfig.GiftBags.Find((GiftBag p) =>
            {
                return p.Id == CustomConfig.GiftBagNewPlayer[i];
            });
            if (bag == null)
            {
                continue;
            }
            if (bag.BuyCount == -1 || bag.GetHasBuyCount() < bag.BuyCount)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Needs OpenGift, a nonzero PopSortedNewPlayerGiftBag and the stage gate, then queues the
    /// cheapest new-player bag that can still be bought.
    /// </summary>
    public static void PopNewPlayerGiftBag(string position)
    {
        if (!GameEnviroment.Instance.OpenGift)
        {
            return;
        }
        if (CustomConfig.PopSortedNewPlayerGiftBag == 0)
        {
            return;
        }

        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenGiftStage)
        {
            return;
        }
        PopLocalGiftBag(GetPriceOrderGiftBag(CustomConfig.GiftBagNewPlayer), position);
    }

    /// <summary>
    /// Uses the minimum-order payment item among indexes. VIP indexes open a queued UIVIPAd, and
    /// any other index queues the bag with the same PayIndex, which must exist. In the condition,
    /// &amp;&amp; binds tighter than ||, so the last two comparisons together form the quit VIP
    /// range.
    /// </summary>
    public static void PopSortedGiftBag(string position,PayIndex[] indexes)
    {
        PaymentManager.PaymentItem item = PaymentManager.GetInstance().GetMinOrderItem(indexes);
        if (item == null)
        {
            return;
        }
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenGiftStage)
        {
            return;
        }
        if (item.PayIndex == PayIndex.Pay_VIP20.ToInt() 
            || item.PayIndex == PayIndex.Pay_VIP10.ToInt() 
            || item.PayIndex == PayIndex.Pay_VIP15.ToInt()
            || item.PayIndex == PayIndex.Pay_VIP8.ToInt()
            || item.PayIndex >= PayIndex.Pay_VIP8_Quit.ToInt() && item.PayIndex <= PayIndex.Pay_VIP20_Quit.ToInt())
        {
            UIVIPAd vipAd = UIWindowManager.Singleton.GetUIWindow<UIVIPAd>();
            vipAd.paymentItem = item;
            GlobalVars.InMapNeedPopWindowQueue.Enqueue(vipAd);
            return;
        }
        GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) =>
        {
            return p.PayIndex == item.PayIndex;
        });
        PopInMap((UIGift.Type)bag.Id, position);
    }

    /// <summary>
    /// Next(0, Length) gives an index from 0 to Length-1, so bags must not be empty. Returns null
    /// when the drawn id has no GiftBag entry.
    /// </summary>
    public static GiftBag GetRandomGiftBag(int[] bags)
    {
        int id = bags[m_seed.Next(0, bags.Length)];
        return CapsConfig.GiftBags.Find((GiftBag p) =>
        {
            return p.Id == id;
        });
    }

    /// <summary>
    /// Keeps the bags that can still be bought and returns the one with the lowest PayPrice, or
    /// null if none remain. OrderBy is stable, so for PayPrices 6, 3, 3 the first 3 in the given
    /// order wins. Every id must exist in GiftBags.
    /// </summary>
    public static GiftBag GetPriceOrderGiftBag(int[] bags)
    {
        GiftBag bag = null;
        List<GiftBag> bagList = new List<GiftBag>();
        for (int i = 0; i < bags.Length; i++)
        {
            bag = CapsConfig.GiftBags.Find((GiftBag p) =>
            {
                return p.Id == bags[i];
            });
            if (bag.BuyCount == -1 || bag.GetHasBuyCount() < bag.BuyCount)
            {
                bagList.Add(bag);
            }
        }
        if (bagList.Count <= 0)
        {
            return null;
        }
        if (bagList.Count == 1)
        {
            bag = bagList[0];
        }
        else
        {
            bagList = bagList.OrderBy((GiftBag p) => p.PayPrice).ToList();
            bag = bagList[0];
        }

        return bag;
    }

    /// <summary>
    /// Returns false for a null bag, an unmet stage gate or an unknown pay index (which is logged).
    /// Pay indexes 13, 15, 16, 25 and 3001 to 3004 queue UIVIPAd with the payment item; all other
    /// indexes queue this window. Returns true whenever something was queued.
    /// </summary>
    public static bool PopLocalGiftBag(GiftBag bag, string position)
    {
        if (bag == null)
        {
            return false;
        }
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenGiftStage)
        {
            return false;
        }
        PaymentManager.PaymentItem paymentItem = PaymentManager.GetInstance().GetPaymentItemByIndex(bag.PayIndex);
        if (paymentItem == null)
        {
            Debug.LogError("pop gift bag can't find pay index = " + bag.PayIndex);
            return false;
        }
        if (paymentItem.PayIndex == 13 || paymentItem.PayIndex == 15 || paymentItem.PayIndex == 16 || paymentItem.PayIndex == 25
            || (paymentItem.PayIndex >= 3001 && paymentItem.PayIndex <= 3004))
        {
            UIVIPAd vipAd = UIWindowManager.Singleton.GetUIWindow<UIVIPAd>();
            vipAd.paymentItem = PaymentManager.GetInstance().GetPaymentItemByIndex(bag.PayIndex);
            GlobalVars.InMapNeedPopWindowQueue.Enqueue(vipAd);
            return true;
        }
        PopInMap((UIGift.Type)bag.Id, position);

        return true;
    }

    /// <summary>
    /// Shows the window immediately instead of queuing it. If bag 28 (NewPlayer6) was never bought
    /// it is offered; otherwise the cheapest purchasable normal bag is offered. cb replaces any
    /// earlier callback and is stored after Show, so it is consumed only at the next hide or
    /// purchase.
    /// </summary>
    public static bool PopFailedGiftBag(string position, System.Action cb)
    {
        if (!GameEnviroment.Instance.OpenGift)
        {
            return false;
        }
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenGiftStage)
        {
            return false;
        }
        if (LocalUser.Current.HasBuyGiftBags[28] == 0)
        {
            Show(Type.NewPlayer6, position);
            callback = cb;
            return true;
        }
        callback = cb;
        GiftBag bag = GetPriceOrderGiftBag(CustomConfig.GiftBagNormal);
        Show((UIGift.Type)bag.Id, position);

        return true;
    }
}
