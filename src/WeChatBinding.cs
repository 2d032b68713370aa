/*
 * Singleton payment backend whose PayImplement members do nothing or return fixed answers:
 * InitSuccess, an empty price and a request for the wait UI.
 */
using UnityEngine;

public class WeChatBinding : MBSingleton<WeChatBinding>, PayImplement
{

    public WeChatBinding()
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

    void PayImplement.RestorePurchases()
    {
    }

    public bool IsShowWaitUI()
    {
        return true;
    }

	void PayImplement.RenewSubscriptions ()
	{
	}

	/// <summary>
	/// The default arguments apply only to calls made on a WeChatBinding reference, not through
	/// PayImplement.
	/// </summary>
	public void Purchase(string productID, PurchaseMethod payType = PurchaseMethod.None, string sdkPayType = "")
    {
    }

}
