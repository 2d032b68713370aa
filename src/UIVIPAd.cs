/*
 * Shows a VIP purchase offer. OnShow uses the preselected paymentItem, or else picks one from four
 * VIP pay indexes. The price of that item's minimum-order sub-item drives the hint texts and the
 * title sprite, and the gift bag with the same pay index fills up to three reward slots. OK buys
 * through PaymentManager. On success it starts VIP, raises the heart cap to 30 and adds two items,
 * then opens a UINewVIP window whose OK flies those rewards to the HUD. OnHide clears paymentItem
 * so the next show chooses again unless a caller sets it.
 */
using UnityEngine;
using System.Collections.Generic;


public class UIVIPAd : UIWindow {
    private UISprite m_title;
    private UILabel m_hint;
    private UILabel m_hintLianzhongOppo;

    /// <summary>
    /// Callers may set this before showing to offer a specific item; it is cleared on hide.
    /// </summary>
    public PaymentManager.PaymentItem paymentItem;
    private PaymentManager.PaymentSubItem m_paymentSubItem;
    private GiftBag m_giftbag;
    private int m_payIndex;

    public override void OnCreate()
    {
        base.OnCreate();
        m_title = GetChildComponent<UISprite>("Title");
        m_hint = GetChildComponent<UILabel>("HintText");
        m_hintLianzhongOppo = GetChildComponent<UILabel>("LianzhongOppoHintText");

        AddChildComponentMouseClick("OKBtn", OnOk);

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
        // The window is scaled against a reference screen height of 1136. For example, a height of
        // 1280 gives a scale of about 1.127.
        float windowScale = BaseApplication.BaseSingleton.Height / 1136f;
        mUIObject.transform.localScale = new Vector3(windowScale, windowScale, windowScale);
    }

    public override void OnShow()
    {
        base.OnShow();
        if (paymentItem == null)
        {
            var payIndexes = new PayIndex[] { PayIndex.Pay_VIP15, PayIndex.Pay_VIP10, PayIndex.Pay_VIP8, PayIndex.Pay_VIP20 };
            paymentItem = PaymentManager.GetInstance().GetMinOrderItem(payIndexes);
        }
        if (paymentItem != null)
        {
            m_paymentSubItem = paymentItem.GetMinOrderSubItem();
        }

        var lbl = GetChildComponent<UILabel>("OKText");

        lbl.text = "88元";
        m_payIndex = paymentItem.PayIndex;
        // The SMS hint appears only when the item pays through the LianZhong SMS method. The
        // "oppo" channel gets its own hint label instead of the normal one.
        if (CheckIsSms(m_payIndex))
        {
            var isOppoChannel = GameEnviroment.Instance.ChannelName == "oppo";
            m_hint.gameObject.SetActive(!isOppoChannel);
            m_hintLianzhongOppo.gameObject.SetActive(isOppoChannel);
        }
        else
        {
            m_hint.gameObject.SetActive(false);
            m_hintLianzhongOppo.gameObject.SetActive(false);
        }

        // The rewards shown come from the gift bag configured for the same pay index.
        m_giftbag = CapsConfig.GiftBags.Find(p=> { return p.PayIndex == m_payIndex; });

        int price = 0;
        if (m_paymentSubItem != null)
        {
            // The price is cast to int, so 15.0 becomes 15 and selects the title sprite
            // "VipTitle15". With no sub-item the price stays 0.
            price = (int)m_paymentSubItem.Price;
        }
        m_hint.text = string.Format( Localization.Get("UIVipAddHint"), price);
        m_hintLianzhongOppo.text = string.Format(Localization.Get("UIVipAddHintOppo"), price);
        m_title.spriteName = "VipTitle" + price;
        // There are exactly three reward slots. Slots without a gift reward are hidden, and
        // rewards after the third are not shown.
        for (int i = 0; i < 3; i++)
        {
            var rewardItem = GetChildComponent<Transform>("RewardItem" + (i + 1));
            if (i < m_giftbag.Rewards.Items.Count)
            {
                rewardItem.gameObject.SetActive(true);
                var spIcon = rewardItem.FindChild<UISprite>("RewardIcon");
                switch (m_giftbag.Rewards.Items[i].Type)
                {
                    case GameRewardType.Gold:
                        spIcon.spriteName = "Coin";
                        break;
                    case GameRewardType.PetPoint:
                        spIcon.spriteName = "BigPetPoint";
                        break;
                    case GameRewardType.Item:
                        // Item rewards use the ItemId enum name as the icon sprite.
                        spIcon.spriteName = m_giftbag.Rewards.Items[i].ItemId.ToString();
                        break;
                }
                // The limited-time badge appears only for rewards with a positive TimeLimit.
                rewardItem.FindChild("LimitTimeImg").gameObject.SetActive(m_giftbag.Rewards.Items[i].TimeLimit > 0);
                rewardItem.FindChild<UILabel>("Num").text = "X" + m_giftbag.Rewards.Items[i].Value;
            }
            else
            {
                rewardItem.gameObject.SetActive(false);
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        paymentItem = null;
    }

    /// <summary>
    /// Returns false when the pay index has no payment item or the item has no minimum-order
    /// sub-item.
    /// </summary>
    public static bool CheckIsSms(int index)
    {
        PaymentManager.PaymentItem item = PaymentManager.GetInstance().GetPaymentItemByIndex(index);
        if (item == null)
            return false;
        var subItem = item.GetMinOrderSubItem();
        if (subItem == null)
            return false;

        return subItem.PayType == PurchaseMethod.LianZhong_SDK_SMS;
    }

    void OnOk()
    {
        // Sets SMS-first priority on the shared PaymentManager before the purchase.
        PaymentManager.GetInstance().PaymentPriority = PayPriority.SmsFirst;
        PaymentManager.GetInstance().BuyItem(paymentItem.PayIndex, () =>
        {
            LocalUser.Current.StartVIP();
            // The new heart cap is set in memory and also persisted under "MaxHeartCount" so it
            // holds after a restart.
            HeartManager._MaxHeartCount = 30;
            DB.SetInt("MaxHeartCount", 30);
            GameUserItemManager.Instance.AddItem(PurchasedItem.Item_Hearts, 1);
            GameUserItemManager.Instance.AddItem(PurchasedItem.ItemAfterGame_PlusStep, 1);
            // The offer popup is closed before the celebration window is created and shown.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            var window = UIWindowManager.Singleton.CreateWindow("UINewVIP", UIWindowManager.Anchor.Center, false, true);
            window.ShowWindow();
            HudManager.Instance.SetShowItem(false, false, false, false, false, false, false);
            var okBtn = window.GetChildComponent<UIButton>("OKBtn");
            okBtn.isEnabled = true;
            window.AddChildComponentMouseClick("OKBtn", () =>
            {
                var rewardList = new List<PurchasedItem>();
                rewardList.Add(PurchasedItem.Item_Hearts);
                rewardList.Add(PurchasedItem.ItemAfterGame_PlusStep);
                var reardDom = new List<Transform>();
                reardDom.Add(UIToolkits.FindChild(window.mUIObject.transform, "Item1"));
                reardDom.Add(UIToolkits.FindChild(window.mUIObject.transform, "Item2"));
                var rewardNumList = new List<int>();
                rewardNumList.Add(1);
                rewardNumList.Add(1);
                // OK is disabled so the fly animation cannot start twice. The window hides and the
                // map HUD returns when the animation completes.
                okBtn.isEnabled = false;
                // The three lists are parallel: reward i flies from transform i with count i.
                HudManager.Instance.PlayFlyItems(rewardList, reardDom, rewardNumList, () =>
                {
                    window.HideWindow();
                    HudManager.Instance.ShowMapItems();
                });
            });

        }, m_paymentSubItem.PayType);
    }
}
