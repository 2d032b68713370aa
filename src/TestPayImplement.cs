/*
 * Acts as a payment backend without an SDK: initialization reports success at once, purchases only
 * log, prices come back empty, and product, restore and renewal calls do nothing.
 */
using UnityEngine;

public class TestPayImplement : PayImplement
{
    public TestPayImplement()
    {
    }
	
	/// <summary>
    /// 初始化第三方支付SDK
	/// </summary>
	public void InitPayment()
    {
		Debug.Log("Paying in test payment");
	}

    public bool IsShowWaitUI()
    {
        Debug.Log("Paying in test payment");
        return true;
    }

    /// <summary>
    /// This is implemented explicitly, so it and the other PayImplement-prefixed members can be
    /// called only through a PayImplement reference.
    /// </summary>
    string PayImplement.GetProductPrice(string productID)
    {
        return string.Empty;
    }

    /// <summary>
    /// 添加商品ID
    /// </summary>
    /// <param name="productID"></param>
    void PayImplement.AddProduct(string productID)
    {

    }

    void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
		Debug.Log("Paying in test payment");

    }

    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    void PayImplement.RestorePurchases()
    {

    }



    void PayImplement.RenewSubscriptions()
    {

    }


}
