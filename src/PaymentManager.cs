/*
 * Keeps the game's catalogue of purchasable items and the player's coin balance, and sends
 * purchases through a pay backend (an IAPManager created in Init). Items are registered with
 * AddPaymentItem before Init, because Init hands every registered product id to the backend and
 * then starts it unless DelayInit is set. The Buy methods check that the store is shown and ready,
 * then call Pay, which records the item, sub item and callback currently being bought. Backend
 * results come back through OnPurchased, OnPurchaseFailed and OnPurchaseCanceled. Successes are
 * queued and handled later in Update, which looks up the sub item, updates statistics and spend
 * totals, and invokes the stored callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;
using UnityEngine.Purchasing;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json.Linq;

public class PaymentManager
{
	public enum PaymentGiveType
	{
		Gold = 0, HeartLimit = 3
	}
	
	/// <summary>
	/// Set by the constructor, so any newly built PaymentManager replaces the shared instance.
	/// </summary>
	private static PaymentManager m_instance = null;
	public bool InitPaymentSDKResult = false;
	public string CartType;

	public static bool DelayInit = false;

	private PayImplement m_payImplement = null;
	/// <summary>
	/// Coin balance held as an anti-cheat ObscuredInt, persisted under the "Coins" key and copied
	/// into LocalUser.Current.Coins after every change.
	/// </summary>
	private ObscuredInt m_coinCount = 0;
	
	public long CurPurchasingOrder = 0;
	private PurchaseMethod m_payingMethod = PurchaseMethod.None;
	public PayPriority PaymentPriority;
	
	/// <summary>
	/// Success callback for the purchase started by the latest Pay; Update invokes it once and then
	/// clears it. Restore clears it, so restored products fall back to m_defaultCallBackMap.
	/// </summary>
	private System.Action m_buyCallback = null;
	private System.Action m_subscriptionCallback = null;
	private System.Action m_subscriptionCancelCallback = null;
	
	private PaymentItem m_currentPayingItem = null;
	private PaymentSubItem m_currentPayingSubItem = null;
	private List<PaymentItem> PaymentItems = new List<PaymentItem>();
	private Dictionary<int, System.Action> m_defaultCallBackMap = new Dictionary<int, System.Action>();
	
	/// <summary>
	/// Running total of purchase prices, added to in Update and saved as "PurchaseInTotal";
	/// compared with 4.99 to decide ad removal.
	/// </summary>
	public static float PurchaseInTotal = 0f;
	
	/// <summary>
	/// One store product for one purchase method: its id, display and numeric price, coins granted,
	/// optional max-heart raise, and the Order rank written by RefreshAvailableProducts.
	/// </summary>
	public class PaymentSubItem
	{
		public string ProductId { get; set; }
		public string PriceStr { get; set; }
		public float Price { get; set; }
		public PurchaseMethod PayType { get; set; }
		public int GiveCoins { get; set; }
		public int AddMaxHeartCount = 0;
		public int Order { get; set; }
		public string SdkPayType { get; set; }
		public PaymentItem PayItem;
	}
	
	/// <summary>
	/// A logical shop item identified by PayIndex, holding at most one sub item per PurchaseMethod.
	/// </summary>
	public class PaymentItem
	{
		public int PayIndex { get; set; }
		public string ItemName { get; set; }
		public Dictionary<PurchaseMethod, PaymentSubItem> SubItems { get; set; }
		public bool CoinPackage { get; set; }
		
		public PaymentItem()
		{
			SubItems = new Dictionary<PurchaseMethod, PaymentSubItem>();
		}
		
		/// <summary>
		/// Dictionary.Add throws ArgumentException if this item already has a sub item for payType.
		/// </summary>
		public PaymentSubItem AddPaymentSubItem(string productId, string priceStr, float price, PurchaseMethod payType, int coins)
		{
			PaymentSubItem item = new PaymentSubItem();
			item.ProductId  = productId;
			item.PriceStr   = priceStr;
			item.Price      = price;
			item.GiveCoins  = coins;
			item.PayItem    = this;
			item.PayType    = payType;
			
			SubItems.Add(payType, item);
			
			return item;
		}
		
		/// <summary>
		/// Uses the manager's current PayingMethod as the key and throws KeyNotFoundException when
		/// this item has no sub item for it.
		/// </summary>
		public PaymentSubItem GetDefaultSubItem()
		{
			return SubItems[PaymentManager.GetInstance().PayingMethod];
		}
		
		/// <summary>
		/// Returns the sub item with the lowest Order, keeping the first one seen on ties, or null
		/// when SubItems is empty.
		/// </summary>
		public PaymentSubItem GetMinOrderSubItem()
		{
			PaymentSubItem min = null;
			
			foreach (var itemPair in SubItems.Values)
			{
				if (min == null)
				{
					min = itemPair;
				}
				else if (itemPair.Order < min.Order)
				{
					min = itemPair;
				}
			}			
			
			return min;
		}
		
		/// <summary>
		/// Returns 9999 for an item with no sub items, so such items lose every comparison in
		/// GetMinOrderItem.
		/// </summary>
		public int GetMinSubOrder()
		{
			int min = 9999;
			
			foreach (var itemPair in SubItems.Values)
			{
				if (itemPair.Order < min)
				{
					min = itemPair.Order;
				}
			}
			
			return min;
		}
	}
	
	public PaymentManager()
	{
		m_instance = this;
	}

	/// <summary>
	/// Creates the instance lazily; the constructor assigns m_instance itself, which is why the
	/// result of new is not stored here.
	/// </summary>
	public static PaymentManager GetInstance()
	{
		if (m_instance == null)
		{
			new PaymentManager();	
		}
		
		return m_instance;
	}

	public void RenewSubscriptions()
	{
		m_payImplement.RenewSubscriptions();
	}
	
	public PurchaseMethod PayingMethod
	{
		get { return m_payingMethod; }
		set { 
			m_payingMethod = value;
			Debug.Log ("[Payment]-------------------------------------- PayingMethod = " + value);
		}
		
	}
	
	/// <summary>
	/// True once cumulative spend reaches 4.99; for example, two purchases of 2.99 give 5.98 and
	/// pass.
	/// </summary>
	public static bool PurchaseCloseAd()
	{
		return PurchaseInTotal >= 4.99f;
	}
	
	
	/// <summary>
	/// Drops sub items whose ProductId is missing from productsMap and copies each mapped value
	/// into Order. Removing from a collection invalidates its foreach enumerator, so each removal
	/// breaks out and the method calls itself again to rescan from the start. Example: with map
	/// {"a": 2}, an item holding products a and b loses b, the pass recurses, and the second pass
	/// sets a.Order to 2 without removing anything. An item left with no sub items is removed from
	/// PaymentItems the same way.
	/// </summary>
	public void RefreshAvailableProducts(Dictionary<string, int> productsMap)
	{
		bool refresh = false;
		foreach(var item in PaymentItems)
		{
			foreach(var subItem in item.SubItems)
			{
				int order = 0;
				if (productsMap.TryGetValue(subItem.Value.ProductId, out order) == false)
				{
					item.SubItems.Remove(subItem.Key);
					refresh = true;
					break;
				}
				
				// Only the sub item object changes here, not the dictionary, so the enumeration
				// can continue.
				item.SubItems[subItem.Key].Order = order;
			}
			
			if (item.SubItems.Count == 0)
			{
				PaymentItems.Remove(item);
				refresh = true;
				break;
			}
		}
		
		if (refresh)
		{
			RefreshAvailableProducts(productsMap);
		}
	}
	
	/// <summary>
	/// Products must already be registered, since AddProductsToPayImplement only passes on what
	/// PaymentItems holds at this point; with DelayInit set, the backend starts later through
	/// Reconnect or Pay.
	/// </summary>
	public void Init()
	{
		m_coinCount = DB.GetInt("Coins");
		
		LocalUser.Current.Coins = (int)m_coinCount;

		m_payImplement = new IAPManager();

		AddProductsToPayImplement();

		if (null != m_payImplement && !DelayInit)
		{
			m_payImplement.InitPayment();
		}
	}
	
	/// <summary>
	/// Replaces each configured price string with the one reported by the backend, keeping the
	/// configured string when the backend returns an empty one.
	/// </summary>
	public void OnInitSucceed()
	{
		foreach (var item in PaymentItems)
		{
			foreach (var kp in item.SubItems)
			{
				string realPriceStr = m_payImplement.GetProductPrice(kp.Value.ProductId);
				if (realPriceStr != string.Empty)
				{
					kp.Value.PriceStr = realPriceStr;
				}
			}
		}			
	}
	
	private void AddProductsToPayImplement()
	{
		foreach (var item in PaymentItems)
		{
			foreach (var kp in item.SubItems)
			{
				m_payImplement.AddProduct(kp.Value.ProductId);
			}
		}
	}
	
	public PayImplement CurremtPayImplement
	{
		get { return m_payImplement; }
	}



	/// <summary>
	/// Adds a sub item to the item with this payindex, creating the item if needed.
	/// PurchaseMethod.None means the current PayingMethod. The loop does not break, so if several
	/// items share the index, the last one wins. CoinPackage is set only when the item is created,
	/// from whether the first sub item grants coins.
	/// </summary>
	public PaymentItem AddPaymentItem(int payindex, string itemName, string productId, string priceStr, 
	                                         float price, int coins, PurchaseMethod payType = PurchaseMethod.None)
	{
		if (payType == PurchaseMethod.None)
		{
			payType = PayingMethod;
		}
									   
		PaymentItem item = null;
		
		int index = 0;
		for (index = 0; index < PaymentItems.Count; index++)
		{
			if (PaymentItems[index].PayIndex == payindex)
			{
				item = PaymentItems[index];
			}
		}
		
		PaymentSubItem subItem = null;		
		
		if (item == null)
		{
			PaymentItems.Add(new PaymentItem { ItemName = itemName, 
				PayIndex = payindex, CoinPackage = (coins > 0) });
			
			item = PaymentItems[PaymentItems.Count - 1];
		}
		
		subItem = item.AddPaymentSubItem(productId, priceStr, price, payType, coins);
		subItem.PayItem = item;
		
		return item;
	}
	
	/// <summary>
	/// Unlike the overload above, this one refuses an existing payindex and creates an item with no
	/// sub items.
	/// </summary>
	public PaymentItem AddPaymentItem(int payindex, string itemName, bool showInStore = false)
	{
		if (PaymentItems.Count(p => p.PayIndex == payindex) > 0)
		{
			throw new Exception ("duplicate payindex!");
		}	
		
		PaymentItems.Add(new PaymentItem { ItemName = itemName, PayIndex = payindex,
			CoinPackage = showInStore });
		
		return PaymentItems[PaymentItems.Count - 1];
	}
	
	public PaymentItem GetPaymentItemByIndex(int payindex)
	{
		int i = 0;
		for (i = 0; i < PaymentItems.Count; i++)
		{
			if (PaymentItems[i].PayIndex == payindex)
			{
				return PaymentItems[i];
			}
		}
		
		return null;
	}
	
	public PaymentItem GetPaymentItemByName(string name)
	{
		int i = 0;
		for (i = 0; i < PaymentItems.Count; i++)
		{
			if (PaymentItems[i].ItemName.Equals(name))
			{
				return PaymentItems[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns null when the item is missing or has no sub item for the current PayingMethod,
	/// instead of throwing as GetDefaultSubItem does.
	/// </summary>
	public PaymentSubItem GetPaymentSubItem(int payindex)
	{
		return PaymentItems.Where(p => p.PayIndex == payindex && p.SubItems.ContainsKey(PayingMethod)).
			Select(p => p.SubItems[PayingMethod]).FirstOrDefault();
	}
	
	public PaymentSubItem GetPaymentSubItem(int payindex, PurchaseMethod payMethod)
	{
		PaymentItem item = PaymentItems.Where(p => p.PayIndex == payindex).FirstOrDefault();
		
		if (item == null)
		{
			return null;
		}
		
		if (item.SubItems.ContainsKey(payMethod))
		{
			return item.SubItems[payMethod];
		}
		
		return null;
	}
	
	/// <summary>
	/// Linear search over every sub item of every item; returns the first whose ProductId matches,
	/// or null.
	/// </summary>
	public PaymentSubItem GetPaymentItemProductID(string id)
	{
		foreach (var item in PaymentItems)
		{
			foreach (var subItem in item.SubItems)
			{
				if (subItem.Value.ProductId == id)
				{
					return subItem.Value;
				}
			}
		}
		
		return null;
	}
	
	public void Reconnect()
	{
		if (m_payImplement != null)
		{
			m_payImplement.InitPayment();
		}
	}
	
	public void ReloadCoins()
	{
		m_coinCount = DB.GetInt("Coins");
		LocalUser.Current.Coins = (int)m_coinCount;
	}
	
	/// <summary>
	/// Zero or negative counts are ignored. Unlike ConsumeCoins, this calls DB.Save. Rising above
	/// 100 clears the low-coins timestamp that ConsumeCoins sets.
	/// </summary>
	public void AddCoins(int count, bool bPlaySound = true)
	{
		if (count < 1) return;
		
		if (GlobalVars.UseSFX)
		{
			if (bPlaySound)
				AudioController.Play("Purchase");
		}
		
		m_coinCount += count;
		DB.SetInt("Coins", (int)m_coinCount);
		DB.Save();
		LocalUser.Current.Coins = (int)m_coinCount;

		if ((int)m_coinCount > 100)
		{
			DB.DeleteKey("LowCoinsTime");
		}
	}
	
	/// <summary>
	/// Fails without change when count is not positive, when the balance is above 100000000, or
	/// when the balance is below count. On success it records the spend and stores the new balance
	/// with SetInt but no Save. The first drop below 100 stamps "LowCoinsTime"; a balance of
	/// exactly 100 neither sets nor clears it.
	/// </summary>
	public bool ConsumeCoins(int count)
	{
		if (count <= 0) return false;
		
		if ((int)m_coinCount > 100000000)
		{
			if (GameEnviroment.Instance.EnableGA) Debug.LogError("Coins Error!!!");
			return false;
		}
		
		if ((int)m_coinCount >= count)
		{
			m_coinCount -= count;
			LocalUser.Current.GameStatistics.TotalCostGold += count;
			DB.SetInt("Coins", (int)m_coinCount);
			LocalUser.Current.Coins = (int)m_coinCount;
			
			if ((int)m_coinCount < 100 && !DB.HasKey("LowCoinsTime"))
			{
				DB.SetLong("LowCoinsTime", GlobalVars.TimeNow.Ticks);
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// When the store is hidden or the payment SDK is not ready, shows a message and does not buy.
	/// In a game mode, closing the not-ready box shows the end UI if the stage has no step limit
	/// and failed on step limit, and otherwise resumes the game. Without a callback, the coin
	/// package reward is granted through OnBuyCoinPackageSuccess.
	/// </summary>
	public void BuyCoins(int index, PurchaseMethod payType = PurchaseMethod.None, System.Action callback = null)
	{
		GGManager.Log("PaymentManager BuyCoins:" + index);

		if (GameEnviroment.Instance.HideStore == 1)
		{
			UIMessageBox.Show(Localization.Get("StoreHided"));
			return;
		}

		if (!InitPaymentSDKResult)
		{
			UIMessageBox.Show(Localization.Get("PaymentNotReady"), true, delegate() {
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
				{
					if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 
						&& GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
					{
						GameState.Instance.PopUpGameEndUI();
					}
					else
					{
						GameLogic.Singleton.ResumeGame();
					}
				}
			});

			return;
		}

		if (callback == null)
		{
			callback = OnBuyCoinPackageSuccess;
		} 

		Pay(index, callback, payType);
	}
	
	/// <summary>
	/// Same checks as BuyCoins, but a null callback stays null, so Update then looks for a default
	/// callback instead.
	/// </summary>
	public void BuyItem(int index, System.Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
	{
		GGManager.Log("PaymentManager BuyItem:" + index);

		if (GameEnviroment.Instance.HideStore == 1)
		{
			UIMessageBox.Show(Localization.Get("StoreHided"));
			return;
		}

		if (!InitPaymentSDKResult)
		{
			UIMessageBox.Show(Localization.Get("PaymentNotReady"),  true, delegate() {
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
				{
					if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 
						&& GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
					{
						GameState.Instance.PopUpGameEndUI();
					}
					else
					{
						GameLogic.Singleton.ResumeGame();
					}	
				}
			});

			return;
		}



		Pay(index, callback, payType);
	}
	
	public void BuyGiftBag(int index, System.Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
	{
		GGManager.Log("PaymentManager BuyGiftBag:" + index);

		if (GameEnviroment.Instance.HideStore == 1)
		{
			UIMessageBox.Show(Localization.Get("StoreHided"));
			return;
		}

		if (!InitPaymentSDKResult)
		{
			UIMessageBox.Show(Localization.Get("PaymentNotReady"), true, delegate() {
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
				{
					if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 
						&& GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
					{
						GameState.Instance.PopUpGameEndUI();
					}
					else
					{
						GameLogic.Singleton.ResumeGame();
					}	
				}
			});

			return;
		}
		
		Pay(index, callback, payType);
	}
	
	/// <summary>
	/// Clearing m_buyCallback makes Update treat restored products as purchases without a pending
	/// callback.
	/// </summary>
	public void Restore()
	{
		m_buyCallback = null;
		m_payImplement.RestorePurchases();
	}
	
	public void RegisterSubscriptionCallBack(System.Action sucCallBack, System.Action cancelCallBack)
	{
		Debug.Log("RegisterSubscriptionCallBack");
		m_subscriptionCallback = sucCallBack;
		m_subscriptionCancelCallback = cancelCallBack;
	}
	
	public bool CheckBook(int index, System.Action callback = null)
	{
		return false;
	}

	public void RegisterDefaultCallBack(int index, System.Action callback)
	{
	}

	/// <summary>
	/// A backend whose init failed is restarted instead of buying, and one still initializing
	/// ignores the request, so the caller must try again in either case. If the item lacks the
	/// requested method, whichever sub item the dictionary enumerates first is used, and its own
	/// PayType goes to the backend. The chosen item and sub item stay in fields read by Update,
	/// OnBuyCoinPackageSuccess and PaymentSuccessStatistics.
	/// </summary>
	public void Pay(int index, System.Action callback = null, PurchaseMethod payMethod = PurchaseMethod.None)
	{
		if (m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.InitFailue)
		{
			m_payImplement.InitPayment();
			
			return;
		}
	
		// 如果正在初始化/正在购买，则不允许再次购买
		if (m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.Initing)
		{
			return;
		}
	
		m_currentPayingItem = GetPaymentItemByIndex(index);
		
		if (payMethod == PurchaseMethod.None)
		{
			payMethod = PayingMethod;
		}
		
		if (m_currentPayingItem.SubItems.TryGetValue(payMethod, out m_currentPayingSubItem) == false)
		{
			Debug.Log("PayingMethod " + payMethod.ToString() + "  in " + m_currentPayingItem.ItemName + "  is not available!");
			
			if (m_currentPayingItem.SubItems.Count > 0)
			{
				m_currentPayingSubItem = m_currentPayingItem.SubItems.Values.FirstOrDefault();
			}
			else
			{
				return;
			}
			
			Debug.Log("Change to " + m_currentPayingSubItem.PayType.ToString());
		}

		Debug.Log("[Payment] index = " + index + "  itemName = " + m_currentPayingItem.ItemName + "  payindex = " + m_currentPayingItem.PayIndex);
		m_buyCallback = callback;
		
		if (m_currentPayingItem == null)
		{
			throw new Exception("Payment method =" + PayingMethod.ToString() +  " index=" + index + "  not found");
		}

		if (GameEnviroment.Instance.EnableGA) 
			GA_Wrapper.AddDesignEvent("WantToPurchase", m_currentPayingSubItem.Price);
		
		if (m_payImplement.IsShowWaitUI())
		{
			// A wait overlay of up to 60 seconds, closed by the success, failure, cancel or
			// subscription handlers.
			UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(60f, Localization.Get("UIPayWait"), null);
		}
		GlobalVars.Ads.SetResumeAdOff();
		m_payImplement.Purchase(m_currentPayingSubItem.ProductId, m_currentPayingSubItem.PayType, string.Empty);
	}
	
	/// <summary>
	/// Only coin-package items that have a sub item for the current PayingMethod are listed.
	/// </summary>
	public List<PaymentSubItem> GetShopStoreCoinsPackage()
	{
		return PaymentItems.Where(p => p.CoinPackage == true).Where(p => p.SubItems.ContainsKey(PayingMethod)).Select(p=>p.SubItems[PayingMethod]).ToList();		
	}
	
	public List<PaymentSubItem> GetShopStoreCoinsPackage(PurchaseMethod method)
	{
		return PaymentItems.Where(p => p.CoinPackage == true).Where(p => p.SubItems.ContainsKey(method)).
			Select(p => p.SubItems[method]).ToList();		
	}
	
	/// <summary>
	/// Picks the largest value of GiveCoins minus the truncated Price times 10; for example, 100
	/// coins at 1.99 gives 100 - 19 = 81. Returns 0 when no package exists for the method.
	/// </summary>
	public int GetMaxGiveGold(PurchaseMethod method)
	{
		var subs = GetShopStoreCoinsPackage(method);
		
		if (subs.Count > 0)
		{
			return subs.Max(p => p.GiveCoins - (int)(p.Price * 10));
		}
		
		return 0;
	}
	
	/// <summary>
	/// Counts coin-package items whatever their purchase methods, so this can exceed the length of
	/// the list above.
	/// </summary>
	public int GetShopStoreCoinsPackageCount()
	{
		return PaymentItems.Where(p => p.CoinPackage == true).Count();		
	}
	
	/// <summary>
	/// Only queues the product id and receipt; all reward and statistics work happens in Update.
	/// </summary>
	public void OnPurchased(string productID, string receipt = "")
	{
		GGManager.Log("PaymentManager OnPurchased:" + productID);
		m_purchaseSucceedList.Add(productID, receipt);
	}
	
	/// <summary>
	/// Callbacks from RegisterSubscriptionCallBack must be set beforehand, or the Invoke calls
	/// throw NullReferenceException. The checks run in order: a cancel date past the year
	/// threshold, then an expiry in the past while GetVipDays is at least 0, then negative vip days
	/// counting as active. Returns false when none of these applies.
	/// </summary>
	public bool OnUpdateSubscriptionDate(DateTime expiredDate, DateTime cancelDate)
	{
		Debug.Log("OnUpdateSubscriptionDate + ex=" + expiredDate.ToString() + " cancel = " + cancelDate.ToString());
		UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
		
		// 已退订
		if (cancelDate.Year >= 2017)
		{
			m_subscriptionCancelCallback.Invoke();
			return true;
		}	

		// 已过期
		if (expiredDate < DateTime.Now && LocalUser.Current.GetVipDays() > -1)
		{
			m_subscriptionCancelCallback.Invoke();
			return true;
		}
		
		if (LocalUser.Current.GetVipDays() < 0)
		{ m_subscriptionCallback.Invoke();
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Unlike OnPurchaseCanceled, the game resume, pay score update and failure ad run only after
	/// the player closes the message box.
	/// </summary>
	public void OnPurchaseFailed(string productID)
	{
		UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();

		UIMessageBox.Show(Localization.Get("PurchaseFailed"), true, delegate() {
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
			{
				if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 
					&& GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
				{
					GameState.Instance.PopUpGameEndUI();
				}
				else
				{
					GameLogic.Singleton.ResumeGame();
				}
			}
			
			LocalUser.Current.ChangePayScore(PayScores.TryToBuy, 0);

			if (GlobalVars.Ads.ShowFullScreenAD(FullScreenADPos.Failed, false) &&
				GameEnviroment.Instance.EnableGA)
				GA_Wrapper.AddDesignEvent("Ads:PurchaseFailed"); 
			
		});
	}
	
	public void OnPurchaseCanceled()
	{
		UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();

		UIMessageBox.Show(Localization.Get("PurchaseCancelled"));

		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
		{
			if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 
				&& GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
			{
				GameState.Instance.PopUpGameEndUI();
			}
			else
			{
				GameLogic.Singleton.ResumeGame();
			}	
		}

		LocalUser.Current.ChangePayScore(PayScores.TryToBuy, 0);

		if (GlobalVars.Ads.ShowFullScreenAD(FullScreenADPos.Failed, false) &&
			GameEnviroment.Instance.EnableGA)
			GA_Wrapper.AddDesignEvent("Ads:PurchaseCancel"); 
	}
	
	public void OnBuyCoinPackageSuccess()
	{
		OnBuyCoinPackageSuccess(true);
	}
	/// <summary>
	/// Grants coins and raises the stored max heart count only when it is lower than the sub item's
	/// AddMaxHeartCount and the environment allows it. Relies on m_currentPayingSubItem, so it
	/// assumes Pay chose the item just bought.
	/// </summary>
	public void OnBuyCoinPackageSuccess(bool isShowMessage)
	{
		int coins = 0;

		AddCoins(m_currentPayingSubItem.GiveCoins);
		coins += m_currentPayingSubItem.GiveCoins;

		int addHeartCount = 0;
		if (m_currentPayingSubItem.AddMaxHeartCount > 0 && GameEnviroment.Instance.PurchaseExtraHeart && HeartManager.MaxHeartCount < m_currentPayingSubItem.AddMaxHeartCount)
		{
			HeartManager._MaxHeartCount = m_currentPayingSubItem.AddMaxHeartCount;
			addHeartCount = m_currentPayingSubItem.AddMaxHeartCount;
			DB.SetInt("MaxHeartCount", HeartManager._MaxHeartCount);
		}

		if (isShowMessage)
		{
			if (addHeartCount > 0)
			{
				UIMessageBox.Show(string.Format(Localization.Get("PurchaseSucceedAndAddHeardTo6"), coins), false);
			}
			else
			{
				UIMessageBox.Show(string.Format(Localization.Get("PurchaseSucceed"), coins), false);
			}
		}
	}

	public PaymentItem GetCurrentPaymentItem()
	{
		return m_currentPayingItem;
	}
	
	public PaymentSubItem GetCurrentPaymentSubItem()
	{
		return m_currentPayingSubItem;
	}
	
	private Dictionary<string, string> m_purchaseSucceedList = new Dictionary<string, string>();
	
	

	/// <summary>
	/// Handles the queued successes. A product that matches the sub item being paid for uses it
	/// directly; any other product is looked up by id. Each entry runs inside its own try, so an
	/// exception is logged and the remaining entries still run; the queue is then cleared. Ids with
	/// no matching sub item are skipped.
	/// </summary>
	public void Update()
	{
		if (m_purchaseSucceedList.Count > 0)
		{
			GGManager.Log("PaymentManager Update1");
			UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();

			GGManager.Log("PaymentManager Update2");
			foreach (var p in m_purchaseSucceedList)
			{
				GGManager.Log("PaymentManager Update3");
				try
				{
					GGManager.Log("PaymentManager Update4");
					PaymentSubItem subItem2 = null;
					if (m_currentPayingSubItem != null)
					{
						if (m_currentPayingSubItem.ProductId == p.Key)
						{
							GGManager.Log("PaymentManager Update5");
							subItem2 = m_currentPayingSubItem;
						}
						else
						{
							GGManager.Log("PaymentManager Update6");
							subItem2 = GetPaymentItemProductID(p.Key);
						}
					}
					else
					{
						GGManager.Log("PaymentManager Update6");
						subItem2 = GetPaymentItemProductID(p.Key);
					}
					
					if (subItem2 != null)
					{
						GGManager.Log("PaymentManager Update7");
						
						if (LocalUser.Current.GameStatistics != null)
						{
							GGManager.Log("PaymentManager Update8");
							LocalUser.Current.GameStatistics.HasPayment = true;
							LocalUser.Current.GameStatistics.PayGetGolds(subItem2.PayItem.PayIndex, subItem2.GiveCoins);

							if (subItem2.Price > LocalUser.Current.GameStatistics.MaxPurchase)
							{
								LocalUser.Current.GameStatistics.MaxPurchase = subItem2.Price;
							}
						}
						
						if (null != m_buyCallback)
						{
							GGManager.Log("PaymentManager Update9");
							// Spend is added and saved only for purchases with a pending callback,
							// which also triggers the success analytics and ad removal.
							PurchaseInTotal += subItem2.Price;
							DB.SetFloat("PurchaseInTotal", PurchaseInTotal);
							PaymentSuccessStatistics(p.Value);
							
							if (PurchaseInTotal >= 4.99f)
							{
								GlobalVars.Ads.HasBuyRemoveAds = true;
							}
							
							m_buyCallback.Invoke();
							m_buyCallback = null;
						}
						else
						{
							GGManager.Log("PaymentManager Update10");
							System.Action callback = null;
							
							// m_defaultCallBackMap is keyed by PayIndex, so a restored or
							// unexpected purchase runs the callback registered for its item, if
							// any.
							if (m_defaultCallBackMap.TryGetValue(subItem2.PayItem.PayIndex, out callback))
							{
								GGManager.Log("PaymentManager Update11");
								callback.Invoke();
							}
						}
						
						GGManager.Log("PaymentManager Update12");
						LocalUser.Current.ChangePayScore(PayScores.Buy, (int)subItem2.Price);
						
						GGManager.Log("PaymentManager Update13");
						if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
						{
							GGManager.Log("PaymentManager Update14");
							GameLogic.Singleton.ResumeGame();
						}
					}
				}
				catch(System.Exception e)
				{
					GGManager.Log("PaymentManager Update15");
					Debug.LogError(e.ToString());
				}
			}
			m_purchaseSucceedList.Clear();
		}
	}
	
	/// <summary>
	/// Increments the saved payment counter and, when analytics are on, sends business and design
	/// events for the item being paid for. A non-empty receipt is parsed as JSON with a "Payload"
	/// string holding "json" and "signature" for a Google Play business event; a parse failure is
	/// logged and that event is skipped. The amount is the price times 100, truncated to int.
	/// </summary>
	private void PaymentSuccessStatistics(string receipt = "")
	{
		DB.SetInt("PaymentCount", DB.GetInt("PaymentCount", 0) + 1);
		
		// Formats the available stage count to three digits, for example 7 becomes "Stage007".
		string strStage = string.Format("Stage{0:D3}", LocalUser.Current.StageAvailableCount);
		string itemType;
		if (m_currentPayingItem.CoinPackage)
		{
			itemType = "CoinPack";
		}
		else
		{
			itemType = "GiftBag";
		}
		
		if (GameEnviroment.Instance.EnableGA)
		{
			if (!string.IsNullOrEmpty(receipt))
			{
				Debug.Log("receipt = " + receipt);
				try{
					JObject receiptObj = JObject.Parse(receipt);
					JObject payload = JObject.Parse(receiptObj["Payload"].ToString());
					Debug.Log("json = " + payload["json"].ToString());
					Debug.Log("signature = " + payload["signature"].ToString());
					GameAnalytics.NewBusinessEventGooglePlay(GameEnviroment.Instance.Currency, (int)(m_currentPayingSubItem.Price * 100), 
					                              itemType, m_currentPayingItem.ItemName, CartType, payload["json"].ToString(), payload["signature"].ToString());
				}catch(Exception)
				{
					Debug.LogError("receipt parse error, receipt = " + receipt);
				}
			}
			else
			{
				GameAnalytics.NewBusinessEvent(GameEnviroment.Instance.Currency, (int)(m_currentPayingSubItem.Price * 100), 
				                    itemType, m_currentPayingItem.ItemName, CartType);
			}

			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
			{
				GA_Wrapper.AddDesignEvent("BuyCoins:Challenge" + ChallengeManager.CurrChallengeProgress, m_currentPayingSubItem.Price);
			}
			else 
			{
				GA_Wrapper.AddDesignEvent("BuyCoins:" + strStage, m_currentPayingSubItem.Price);
			}

			// The first-pay events are sent only while PurchaseInTotal is below 0.01.
			if (PurchaseInTotal < 0.01f)
			{
				GA_Wrapper.AddDesignEvent("FirstPay");
				GA_Wrapper.AddDesignEvent("FirstBuyPlayTime:" + m_currentPayingItem.ItemName, (float)BaseApplication.BaseSingleton.GetPlayTime());
				GA_Wrapper.AddDesignEvent("FirstBuyStageCount:" + strStage);
				
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
				{
					GA_Wrapper.AddDesignEvent("Challenge:FirstPay");
				}

				GA_Wrapper.AddDesignEvent("TimeStage:FirstPay" + GlobalVars.ABTest);
			}
			
			GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", m_currentPayingSubItem.GiveCoins, "Purchase", "goldPack");
			GA_Wrapper.AddDesignEvent("TimeStage:Pay" + GlobalVars.ABTest);
		}
	}
	
	/// <summary>
	/// Ignores indexes that have no item and returns the item whose cheapest sub item Order is
	/// lowest, keeping the earlier item on ties; null when none is found.
	/// </summary>
	public PaymentItem GetMinOrderItem(PayIndex[] indexes)
	{
		List<PaymentItem> items = new List<PaymentItem>();
		
		int i = 0;
		for (i = 0; i < indexes.Length; i ++)
		{
			PaymentItem item = GetPaymentItemByIndex((int)indexes[i]);
			
			if (item != null)
			{
				items.Add(item);
			}
		}
		
		PaymentItem min = null;
		
		foreach (var item in items)
		{
			if (min == null)
			{
				min = item;
			}
			else if (item.GetMinSubOrder() < min.GetMinSubOrder())
			{
				min = item;
			}
		}

		return min;
	}

	/// <summary>
	/// Same selection as the PayIndex[] overload, taking plain int indexes.
	/// </summary>
	public PaymentItem GetMinOrderItem(List<int> indexes)
	{
		List<PaymentItem> items = new List<PaymentItem>();
		
		int i = 0;
		for (i = 0; i < indexes.Count; i ++)
		{
			PaymentItem item = GetPaymentItemByIndex(indexes[i]);
			
			if (item != null)
			{
				items.Add(item);
			}
		}
		
		PaymentItem min = null;
		
		foreach (var item in items)
		{
			if (min == null)
			{
				min = item;
			}
			else if (item.GetMinSubOrder() < min.GetMinSubOrder())
			{
				min = item;
			}
		}
		
		return min;
	}

	/// <summary>
	/// Walks a language-dependent list of coin packs and returns the first with sub items whose
	/// lowest-Order sub item grants at least price coins. If none qualifies, it returns the last
	/// pack checked that had sub items, or null. Example: if only the first two packs exist,
	/// granting 60 and 1200 coins, price 100 returns the second; price 5000 also returns the
	/// second, as the last one found.
	/// </summary>
	public PaymentItem GetMinBuyCoinPack(int price)
	{
		PaymentItem minItem = null;

		PayIndex[] checkPayIndexes = null;
		if ((int)GameEnviroment.Instance.CurLanguage == (int)Language.zh_cn)
		{
			checkPayIndexes = new PayIndex[] {PayIndex.Pay_Coin6, PayIndex.Pay_Coin10, PayIndex.Pay_Coin15, PayIndex.Pay_Coin30, PayIndex.Pay_Coin60, PayIndex.Pay_Coin120};
		}
		else
		{
			checkPayIndexes = new PayIndex[] {PayIndex.Pay_Coin6, PayIndex.Pay_Coin120, PayIndex.Pay_Coin10, PayIndex.Pay_Coin12, PayIndex.Pay_Coin15, PayIndex.Pay_Coin30, PayIndex.Pay_Coin60};
		}

		for (int i = 0; i < checkPayIndexes.Length; ++i)
		{
			PaymentItem item = GetInstance().GetPaymentItemByIndex((int)checkPayIndexes[i]);
			if (item != null && item.SubItems.Count > 0)
			{
				minItem = item;
				PaymentManager.PaymentSubItem subItem = item.GetMinOrderSubItem();
				if (subItem.GiveCoins >= price)
				{
					return minItem;
				}
			}
		}

		return minItem;
	}
}
