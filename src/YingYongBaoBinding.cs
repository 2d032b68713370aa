/*
 * Payment backend whose PayImplement members do nothing or return fixed answers: it reports
 * InitSuccess, gives an empty price and asks for the wait UI.
 */
using UnityEngine;


public class YingYongBaoBinding : MonoBehaviour, PayImplement
{
    public YingYongBaoBinding()
    {
    }

    public void AddProduct(string productID)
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

    /// <summary>
    /// Explicit implementation, so a purchase can only be started through a PayImplement reference.
    /// </summary>
    void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
    }

	void PayImplement.RestorePurchases ()
	{
	}

	void PayImplement.RenewSubscriptions ()
	{
	}

}
