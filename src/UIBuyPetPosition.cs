/*
 * Popup that unlocks a pet slot for either coins or pet points at one shared price. BuyPosition
 * stores which slot item is being bought and opens the popup. OnShow prices it and enables the pet
 * point button only when the balance covers it. Each buy path unlocks the slot, uploads, closes
 * the popup and refreshes the challenge list.
 */
using UnityEngine;

public class UIBuyPetPosition : UIWindow
{
    /// <summary>
    /// Read in OnShow; the pet point cost is set to the same value.
    /// </summary>
    private int m_price;
    private int m_petPoint;
    private NumberDrawer m_needGoldNum;
    private NumberDrawer m_needPetPoint;
    PurchasedItem m_item;

    public override void OnCreate()
    {
        base.OnCreate();

        m_needGoldNum = GetChildComponent<NumberDrawer>("PositionGoldNum");
        m_needPetPoint = GetChildComponent<NumberDrawer>("PositionPetPointNum");

        AddChildComponentMouseClick("CancelPositionBtn", ()=>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("BuyPositionGoldBtn",OnBuyPositionGold);

        AddChildComponentMouseClick("BuyPositionPetPointBtn", ()=>
        {
            AudioController.Play("Button");
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:" + m_item.ToString() + "_PetPoint");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "PetPoint", m_petPoint, "Pet", m_item.ToString());
            }
            // No balance check here; OnShow disables this button when pet points fall short.
            PetManager.Singleton.UsePetPoint(m_petPoint);
            PetManager.Singleton.UnlockPetPosition();
            CloudLoginManager.Instance.UploadUserData(null, null);
            LoginState.Instance.ClosePopUpWindow(true, false);
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
        });
    }

    public void BuyPosition(int index)
    {
        // Any index other than 1 or 2 leaves the item at None.
        m_item = PurchasedItem.None;
        if (index == 1)
        {
            m_item = PurchasedItem.Item_PetPosition1;
        }
        if (index == 2)
        {
            m_item = PurchasedItem.Item_PetPosition2;
        }
        LoginState.Instance.PopUpWindow(this);
    }

    public override void OnShow()
    {
        base.OnShow();
        m_price = CapsConfig.GetItemPrice(m_item);
        m_petPoint = m_price;
        m_needGoldNum.SetNumberRapid(m_price);
        m_needPetPoint.SetNumberRapid(m_price);
        if (LocalUser.Current.PetPoint < m_price)
        {
            GetChildComponent<UIButton>("BuyPositionPetPointBtn").isEnabled = false;
        }
        else
        {
            GetChildComponent<UIButton>("BuyPositionPetPointBtn").isEnabled = true;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Refreshes the challenge list's pet hint on every close, whether bought or cancelled.
        UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetHint();
    }

    void OnBuyPositionGold()
    {
        // When coins fall short, the Chinese language offers UINoMoreCoin with this method as the
        // retry callback; other languages open the coin store tab.
        if (PaymentManager.GetInstance().ConsumeCoins(m_price))
        {
            AudioController.Play("Purchase");
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:" + m_item.ToString() + "_Gold");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_price, "Pet", m_item.ToString());
            }
            PetManager.Singleton.UnlockPetPosition();
            CloudLoginManager.Instance.UploadUserData(null, null);
            LoginState.Instance.ClosePopUpWindow(true, false);
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
        }
        else
        {
            AudioController.Play("Button");
            PaymentManager.GetInstance().CartType = "UIChallenge";
            if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
            {
                UINoMoreCoin.Pop(m_price, "PetPosition", OnBuyPositionGold);
            }
            else
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        }
    }
}
