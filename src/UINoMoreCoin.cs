/*
 * Offers the smallest coin pack that covers a coin shortfall. The static Pop and Show methods
 * store the required total, the callback and the display mode on the one shared window instance,
 * then display it. Pop shows it as a game-state popup and Show shows it as a plain window. OnShow
 * picks the pack and fills the labels, and OnBuy buys it, closing the window and running the
 * callback only from the purchase success callback. m_isPop decides how OnClose dismisses the
 * window, so every way of opening it must set that flag first.
 */
using UnityEngine;
using System;

public class UINoMoreCoin : UIWindow
{
    private UISprite m_coinIcon;
    private NumberDrawer m_coinNum;
    private UILabel m_coinPrice;
    private UILabel m_payHint;

    /// <summary>
    /// Chosen in OnShow. It is null when no pack covers the shortfall, and in that case only the
    /// hint label is cleared.
    /// </summary>
    PaymentManager.PaymentItem m_payItem;
    System.Action m_callback = null;
    string m_position;
    /// <summary>
    /// The total coins needed, not the missing amount; OnShow subtracts the player's current
    /// balance from it.
    /// </summary>
    int m_coin;
    /// <summary>
    /// Pop sets this to true and Show sets it to false. OnClose uses it to pick the matching way to
    /// close.
    /// </summary>
    bool m_isPop = false;

    public override void OnCreate()
    {
        m_coinIcon = this.GetChildComponent<UISprite>("CoinIcon");
        m_coinNum = this.GetChildComponent<NumberDrawer>("CoinNumber");
        m_coinPrice = this.GetChildComponent<UILabel>("CoinPrice");
        m_payHint = this.GetChildComponent<UILabel>("PayHint");

        AddChildComponentMouseClick("CloseBtn", OnClose);
        // The window is closed before the store is popped, so the store replaces it rather than
        // stacking on top of it.
        AddChildComponentMouseClick("OtherPayBtn", () =>
        {
            var storeUI = UIWindowManager.Singleton.GetUIWindow<UIStore>();
            storeUI.SetTab(UIStore.StoreTab.COIN);
            OnClose();
            Match3Application.Singleton.mCurGameState.PopUpWindow(storeUI);
        });
        AddChildComponentMouseClick("BuyBtn", OnBuy);
    }

    public override void OnShow()
    {
        base.OnShow();

        // For example, m_coin 150 with a balance of 100 asks for the cheapest pack that gives at
        // least 50 coins.
        int coins = m_coin - LocalUser.Current.Coins;
        m_payItem = PaymentManager.GetInstance().GetMinBuyCoinPack(coins);
        // The early return skips the price, the coin number and the OK text, so they keep the
        // values from the previous show.
        if (m_payItem == null)
        {
            m_payHint.text = string.Empty;
            return;
        }

        var min = m_payItem.GetMinOrderSubItem();
        m_coinPrice.text = min.PriceStr;
        m_coinNum.SetNumberRapid(min.GiveCoins);

        UILabel ok = this.GetChildComponent<UILabel>("OKText");
        // VIPBtnMode 0 or 1 shows the buy text and 2 shows the confirm text; any other value
        // leaves the label as it was.
        if (GlobalVars.VIPBtnMode == 0 || GlobalVars.VIPBtnMode == 1)
        {
            ok.text = Localization.Get("TxtBuy");
        }
        else if (GlobalVars.VIPBtnMode == 2)
        {
            ok.text = Localization.Get("Confirm");
        }

        // SMS payment uses its own hint template; both templates are given the price string and
        // the coin count.
        if (min.PayType == PurchaseMethod.LianZhong_SDK_SMS)
        {
            m_payHint.text = string.Format(Localization.Get("UIGetItemPayHintSMS"), min.PriceStr, min.GiveCoins);
        }
        else
        {
            m_payHint.text = string.Format(Localization.Get("UIGetItemPayHint"), min.PriceStr, min.GiveCoins);
        }
    }


    public override void OnHide()
    {
        base.OnHide();
        m_position = string.Empty;
    }

    public static void Pop(int coin, string position, System.Action callback)
    {
        var nocoin = UIWindowManager.Singleton.GetUIWindow<UINoMoreCoin>();
        nocoin.m_coin = coin;
        nocoin.m_callback = callback;
        nocoin.m_isPop = true;
        nocoin.m_position = position;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(nocoin);
    }

    public static void Show(int coin, string position, System.Action callback)
    {
        var nocoin = UIWindowManager.Singleton.GetUIWindow<UINoMoreCoin>();
        nocoin.m_coin = coin;
        nocoin.m_callback = callback;
        nocoin.m_isPop = false;
        nocoin.m_position = position;
        nocoin.ShowWindow();
    }

    void OnBuy()
    {
        PaymentManager.GetInstance().PaymentPriority = PayPriority.None;
        // m_payItem is the pack chosen by the latest OnShow. The success callback closes this
        // window before invoking m_callback, so the caller's code runs with the window already
        // dismissed.
        PaymentManager.GetInstance().BuyCoins(m_payItem.PayIndex, PurchaseMethod.None, () =>
        {
            PaymentManager.GetInstance().OnBuyCoinPackageSuccess(false);
            OnClose();
            if (m_callback != null)
            {
                m_callback();
            }
        });
    }

    void OnClose()
    {
        // A window opened by Pop sits on the game state's popup stack and must be closed there;
        // one opened by Show is simply hidden.
        if (m_isPop)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        }
        else
        {
            HideWindow(true);
        }
    }
}
