/*
 * Payment backend whose PayImplement members do nothing or return fixed answers: it reports
 * InitSuccess, gives an empty price and asks for the wait UI.
 */
using UnityEngine;


public class AiBeiBinding : MonoBehaviour, PayImplement
{
    public AiBeiBinding()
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
	/// Explicit implementation, so it can only be called through a PayImplement reference.
	/// </summary>
	void PayImplement.RenewSubscriptions ()
	{
	}

	public void Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
    }

    void PayImplement.RestorePurchases()
    {
    }
}
