/*
 * Singleton payment backend whose PayImplement members do nothing or return fixed answers:
 * InitSuccess, an empty price and a request for the wait UI.
 */
using UnityEngine;


public class ZhongLeBinding : MBSingleton<ZhongLeBinding>, PayImplement
{

    public ZhongLeBinding()
    {
    }

    public void AddProduct(string productID)
    {
    }

    /// <summary>
    /// Public here, unlike the explicit RenewSubscriptions in the other bindings, so it can be
    /// called directly on the class.
    /// </summary>
    public  void RenewSubscriptions()
    {
    }

    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    public string GetProductPrice(string productID)
    {
        return string.Empty;
    }

    public void InitPayment()
    {
    }

    public bool IsShowWaitUI()
    {
        return true;
    }

    void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
    }

    void PayImplement.RestorePurchases()
    {
    }
}
