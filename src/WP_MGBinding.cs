/*
 * Payment backend that hands purchases to the OnWPPay delegate. Results come back through
 * OnPaySuc, OnPayFailed, OnPayCanceled and SDK_Inited, which forward them to PaymentManager or
 * close the wait window. GetInstance creates the shared instance on first use, and the constructor
 * also records itself there.
 */
using UnityEngine;
using System;

public class WP_MGBinding : PayImplement
{
	private static WP_MGBinding _instance;


	public Action<string> ShowAds;
	public Action HideAds;
	public Action ShowScoreWall;

	public Action<string> OnWPPay;

	public WP_MGBinding()
	{
		_instance = this;
	}


	public static WP_MGBinding GetInstance()
	{
		if(_instance == null)
		{
			_instance = new WP_MGBinding();
		}

		return _instance;
	}

	void PayImplement.AddProduct(string productID)
	{

	}
	

	void PayImplement.InitPayment()
	{
		PaymentManager.GetInstance().PayingMethod = PurchaseMethod.WP_MG;

	}

	void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
	{
		// OnWPPay must be assigned before any purchase, because it is invoked directly.
		OnWPPay(productID);
	}
	
	string PayImplement.GetProductPrice(string productID)
	{
		return string.Empty;
	}
	
	bool PayImplement.IsShowWaitUI()
	{
		return true;
	}

	void PayImplement.RestorePurchases()
	{
	}

	public void OnPaySuc(string productID)
	{
		PaymentManager.GetInstance().OnPurchased(productID, string.Empty);
	}
		
	public void OnPayFailed()
	{
		PaymentManager.GetInstance().OnPurchaseFailed(string.Empty);
	}
	
	public void OnPayCanceled()
	{
		UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
	}

	public PayImplementState GetInitState()
	{
		return PayImplementState.InitSuccess;
	}

	void PayImplement.RenewSubscriptions ()
	{
	}

	public void SDK_Inited(bool suc)
	{
		if(suc)
		{
			// A false result leaves the flag unchanged rather than clearing it.
			PaymentManager.GetInstance().InitPaymentSDKResult = true;
		}
	}
}
