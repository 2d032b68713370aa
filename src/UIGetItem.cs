/*
 * A purchase popup for the in-game item named by GlobalVars.UsingItem. OnShow loads that item's
 * config, name, icon and intro, and resets the quantity to 1; the add and minus buttons keep the
 * quantity within 1 to 99, and RefreshPrice redraws the total. Confirm spends coins, logs
 * analytics, grants the items, then either returns to ReturnWindow or closes, and for in-game
 * items it also selects the item on the bottom bar. When m_payItem is set, confirming first buys
 * that coin pack and then calls Confirm(true), which trims the quantity to fit the new balance.
 * Closing resets UsingItem.
 */
using UnityEngine;

public class UIGetItem : UIWindow
{
	private UILabel m_msgLabel;

	private UILabel m_alertLabel;

	private UISprite m_itemIcon;

	private NumberDrawer m_coinDrawer;

	private UILabel m_itemCount;

	private UILabel m_payHint;

	private GameItem m_item;

	/// <summary>
	/// Coin pack to buy before spending. Only RefreshHint assigns it; while it is null, confirming
	/// spends coins straight away.
	/// </summary>
	private PaymentManager.PaymentItem m_payItem;

	private int m_num;

	/// <summary>
	/// Window to pop up after confirming or cancelling instead of closing. OnHide clears it, so a
	/// caller must set it again before each show.
	/// </summary>
	public UIWindow ReturnWindow { get; set; }

	public override void OnCreate()
	{
		base.OnCreate();
		AddChildComponentMouseClick("ConfirmBtn", new EventDelegate.Callback(OnConfirmClicked));
		AddChildComponentMouseClick("CancelBtn", new EventDelegate.Callback(OnCancleClick));
		AddChildComponentMouseClick("AddBtn", new EventDelegate.Callback(OnAddClicked));
		AddChildComponentMouseClick("MinusBtn", new EventDelegate.Callback(OnMinusClicked));
		m_msgLabel = GetChildComponent<UILabel>("IntroduceLabel");
		m_itemIcon = GetChildComponent<UISprite>("ItemIcon");
		m_coinDrawer = GetChildComponent<NumberDrawer>("CoinNumber");
		m_alertLabel = GetChildComponent<UILabel>("AlertLabel");
		m_itemCount = GetChildComponent<UILabel>("ItemCount");
		m_payHint = GetChildComponent<UILabel>("PayHint");
	}

	public override void OnShow()
	{
		base.OnShow();
		// UsingItem must be set before showing. Its numeric value indexes GameItems and builds the
		// name key, while the intro key below uses the enum name.
		m_item = CapsConfig.GameItems[(int)GlobalVars.UsingItem];
		m_msgLabel.text = Localization.Get("ItemName" + (int)GlobalVars.UsingItem);
		m_itemIcon.spriteName = m_item.Item.ToString();
		m_num = 1;
		m_alertLabel.text = Localization.Get("Intro_" + GlobalVars.UsingItem);
		RefreshPrice();
		UILabel childComponent = GetChildComponent<UILabel>("OKText");
		// Modes 0 and 1 show the buy text and mode 2 shows the confirm text. Any other value
		// leaves the label as it was.
		if (GlobalVars.VIPBtnMode == 0 || GlobalVars.VIPBtnMode == 1)
		{
			childComponent.text = Localization.Get("TxtBuy");
		}
		else if (GlobalVars.VIPBtnMode == 2)
		{
			childComponent.text = Localization.Get("Confirm");
		}
	}

	public override void OnHide()
	{
		base.OnHide();
		ReturnWindow = null;
	}

	private void OnAddClicked()
	{
		m_num++;
		// Caps the quantity at 99. Clicking add at 99 keeps 99 and redraws the same price.
		if (m_num > 99)
		{
			m_num = 99;
		}
		RefreshPrice();
	}

	private void OnMinusClicked()
	{
		m_num--;
		if (m_num < 1)
		{
			m_num = 1;
		}
		RefreshPrice();
	}

	private void RefreshPrice()
	{
		// Total is the unit price times the quantity; for example, price 30 and quantity 3 draws
		// 90. The pay hint is cleared on every redraw.
		m_coinDrawer.SetNumberRapid(m_item.Price * m_num);
		m_itemCount.text = m_num.ToString();
		m_payHint.text = string.Empty;
	}

	private void OnConfirmClicked()
	{
		if (m_payItem == null)
		{
			Confirm();
		}
		else
		{
			PaymentManager.GetInstance().PaymentPriority = PayPriority.None;
			// The callback records the coin package purchase, then confirms with adjustNum so the
			// quantity is cut down to what the new balance covers.
			PaymentManager.GetInstance().BuyCoins(m_payItem.PayIndex, PurchaseMethod.None, delegate
			{
				PaymentManager.GetInstance().OnBuyCoinPackageSuccess();
				Confirm(true);
			});
		}
	}

	private void Confirm(bool adjustNum = false)
	{
		if (adjustNum)
		{
			// Lowers the quantity one step at a time until the total fits. For example, price 30,
			// quantity 5 and 100 coins goes 150, 120, 90, so 3 are bought.
			while (m_item.Price * m_num > LocalUser.Current.Coins)
			{
				m_num--;
			}
		}
		int num = m_item.Price * m_num;
		// The else branch treats a false result as not enough money and sends the player to the
		// coin store.
		if (PaymentManager.GetInstance().ConsumeCoins(num))
		{
			HudManager.Instance.ImmediateUpdateCoinPetPoint();
			AudioController.Play("Purchase");
			if (GameEnviroment.Instance.EnableGA)
			{
				// Challenge purchases add to CostCoinsInChallenge and are logged against progress
				// plus one; other flows are logged against the current stage number.
				if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge)
				{
					string eventID = string.Format("{0}Stage", GlobalVars.CurStageNum);
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:" + GlobalVars.UsingItem.ToString(), num);
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:" + eventID, num);
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", num, "Game", GlobalVars.UsingItem.ToString());
				}
				else
				{
					ChallengeManager.CostCoinsInChallenge += num;
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + GlobalVars.UsingItem.ToString(), num);
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), num);
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", num, "Challenge", GlobalVars.UsingItem.ToString());
				}
			}
			GameUserItemManager.Instance.AddItem(m_item.Item, m_num, 0);
			if (GameEnviroment.Instance.EnableTD)
			{
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
				{
					// num / m_num gives back the unit price that is passed as the per-item cost.
					TDGAItem.OnPurchase("Challenge_" + GlobalVars.UsingItem.ToString(), m_num, num / m_num);
				}
				else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
				{
					TDGAItem.OnPurchase("Riddle_" + GlobalVars.UsingItem.ToString(), m_num, num / m_num);
				}
				else
				{
					TDGAItem.OnPurchase(GlobalVars.UsingItem.ToString(), m_num, num / m_num);
				}
			}
			// This either returns to ReturnWindow or closes the popup. It comes first, as closing
			// clears GlobalVars.UsingItem.
			OnCancleClick();
			// m_item is a field, so it still holds the bought item after OnCancleClick. Only these
			// six items refresh the bottom bar, and only when it is visible.
			switch (m_item.Item)
			{
			case PurchasedItem.ItemInGame_Resort:
			case PurchasedItem.ItemInGame_Hammer:
			case PurchasedItem.ItemInGame_ChocoStoper:
			case PurchasedItem.ItemInGame_TimeStoper:
			case PurchasedItem.ItemInGame_Exchange:
			case PurchasedItem.ItemInGame_Rainbow:
			{
				UIGameBottom uIWindow = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
				if (uIWindow != null && uIWindow.Visible)
				{
					uIWindow.UpdateItemButtons();
					uIWindow.ChooseUseItem(m_item.Item);
				}
				break;
			}
			}
		}
		else
		{
			if (GameEnviroment.Instance.EnableGA)
			{
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");
			}
			// The coin store opens through the game state during play and through the login state
			// otherwise.
			if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
			{
				GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
			}
			else
			{
				LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
			}
		}
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
		GlobalVars.UsingItem = PurchasedItem.None;
	}

	private void OnCancleClick()
	{
		// Both cancel and a successful confirm go through this method.
		if (ReturnWindow != null)
		{
			BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(ReturnWindow);
		}
		else
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		}
	}

	/// <summary>
	/// Computes the coin shortfall, asks PaymentManager for the smallest pack covering it, and
	/// shows that pack's price and coins. SMS payment uses its own hint text, and no shortfall or
	/// no pack leaves the hint empty.
	/// </summary>
	private void RefreshHint()
	{
		int cost = m_item.Price * m_num;
		// Reset on every call so that an affordable quantity confirms directly.
		m_payItem = null;
		if (cost > LocalUser.Current.Coins)
		{
			m_payItem = PaymentManager.GetInstance().GetMinBuyCoinPack(cost - LocalUser.Current.Coins);
			if (m_payItem != null)
			{
				PaymentManager.PaymentSubItem minOrderSubItem = m_payItem.GetMinOrderSubItem();
				if (minOrderSubItem == null)
				{
					m_payHint.text = string.Empty;
				}
				else if (minOrderSubItem.PayType == PurchaseMethod.LianZhong_SDK_SMS)
				{
					m_payHint.text = string.Format(Localization.Get("UIGetItemPayHintSMS"), minOrderSubItem.Price, minOrderSubItem.GiveCoins);
				}
				else
				{
					m_payHint.text = string.Format(Localization.Get("UIGetItemPayHint"), minOrderSubItem.Price, minOrderSubItem.GiveCoins);
				}
			}
			else
			{
				m_payHint.text = string.Empty;
			}
		}
		else
		{
			m_payHint.text = string.Empty;
		}
	}
}
