/*
 * A confirmation popup buys pet points with coins. The static Show stores the amount and the
 * callback on the window instance held by UIWindowManager and then pops it. OnShow draws the
 * amount. Confirm consumes the coins, adds the same number of pet points, reports analytics, runs
 * the callback and closes. If coins are short, confirm sends the player to a top-up screen
 * instead.
 */
using UnityEngine;

public class UIBuyPetPoint : UIWindow
{
    private NumberDrawer m_coinDrawer;
    private int m_coin;
    private System.Action m_cb;

    public UIBuyPetPoint()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("ConfirmBtn", OnConfirmClicked);
        AddChildComponentMouseClick("CancelBtn", OnCancleClick);

        m_coinDrawer = GetChildComponent<NumberDrawer>("CoinNumber");
    }

    public override void OnShow()
    {
        base.OnShow();

        m_coinDrawer.SetNumberRapid(m_coin);
    }

    private void OnConfirmClicked()
    {
        if (PaymentManager.GetInstance().ConsumeCoins(m_coin))
        {
            // Pet points are granted one for one with the coins spent.
            PetManager.Singleton.AddPetPoint(m_coin);
            if (GameEnviroment.Instance.EnableTD)
            {
                TDGAItem.OnPurchase("PetPoint", 1, m_coin);
                TDGAItem.OnUse("PetPoint", 1);
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_coin, "Pet", "BuyPetPoint");
            }
            // The callback runs before the popup closes. It is cleared afterwards so a later
            // confirm cannot run it again.
            if (m_cb != null)
                m_cb();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            m_cb = null;
        }
        else
        {
            if (GameEnviroment.Instance.CurLanguage == Language.JSON)
            {
                // OnConfirmClicked is passed as the retry, so the purchase can be retried with the
                // same m_coin, and m_cb is still set.
                UINoMoreCoin.Pop(m_coin, "PetPoint", OnConfirmClicked);
            }
            else
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        }
    }

    private void OnCancleClick()
    {
        m_cb = null;
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
    }

    public static void Show(int coin, System.Action cb)
    {
        UIBuyPetPoint window = UIWindowManager.Singleton.GetUIWindow<UIBuyPetPoint>();
        // Both fields are set before PopUpSubWindow because OnShow reads m_coin.
        window.m_coin = coin;
        window.m_cb = cb;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(window);
    }
}
