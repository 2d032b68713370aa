/*
 * Offers a gift bag for purchase on top of UIGetGiftBag's reward display: Show copies the bag's
 * rewards into the inherited m_rewards before showing the window. Confirming pays with coins or
 * through external payment, and ProcessBuyGiftBag records, saves and uploads the purchase count,
 * then calls the inherited OnOk. m_isAnimating becomes true at that point and blocks both buttons
 * until the next OnShow.
 */
using System;

public class UIGift2 : UIGetGiftBag
{
	private UILabel m_hint;

	private UIGift.Type m_curType;

	private string m_position;

	private bool m_isAnimating;

	public UIGift2()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		this.m_hint = this.GetChildComponent<UILabel>("HintTxt");
		this.AddChildComponentMouseClick("ConfirmBtn", new EventDelegate.Callback(this.OnConfirm));
		// Cancel is ignored while m_isAnimating is true, so the window stays open after a purchase
		// until OnOk's sequence ends.
		this.AddChildComponentMouseClick("CancelBtn", () => {
			if (this.m_isAnimating)
			{
				return;
			}
			this.HideWindow(true);
		});
	}

	public override void OnShow()
	{
		base.OnShow();
		this.m_isAnimating = false;
		UILabel childComponent = this.GetChildComponent<UILabel>("OKText");
		// VIPBtnMode values 0, 1 and 2 choose the button text; any other value leaves the label as
		// it was.
		if (GlobalVars.VIPBtnMode == 0)
		{
			childComponent.text = Localization.Get("TxtBuy");
		}
		else if (GlobalVars.VIPBtnMode == 1)
		{
			childComponent.text = Localization.Get("TxtGet");
		}
		else if (GlobalVars.VIPBtnMode == 2)
		{
			childComponent.text = Localization.Get("Confirm");
		}
		GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) => p.Id == this.m_curType.ToInt());
		this.m_hint.text = string.Format(Localization.Get("UIGiftHint"), bag.Price);
	}

	/// <summary>
	/// Hides the base Show. Rewards are copied before ShowWindow, and the bag for type must exist.
	/// </summary>
	public new static void Show(UIGift.Type type, string position)
	{
		UIGift2 currWindow = UIWindowManager.Singleton.GetUIWindow<UIGift2>();
		currWindow.m_curType = type;
		currWindow.m_position = position;
		GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) => p.Id == type.ToInt());
		currWindow.m_rewards = bag.Rewards;
		currWindow.ShowWindow();
	}

	private void OnConfirm()
	{
		if (this.m_isAnimating)
		{
			return;
		}
		GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) => p.Id == this.m_curType.ToInt());
		if (bag != null)
		{
			if (bag.PayType == 0)
			{
				// Coin price is cut to an int. If ConsumeCoins returns false, the coin store opens
				// and nothing is granted.
				if (PaymentManager.GetInstance().ConsumeCoins((int)bag.Price))
				{
					this.BuyGiftBag(bag);
				}
				else
				{
					LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
				}
			}
			else
			{
				this.BuyGiftBag(bag);
			}
		}
	}

	public void BuyGiftBag(GiftBag bag)
	{
		if (bag.PayType == 0)
		{
			this.ProcessBuyGiftBag(bag);
			if (!GlobalVars.DeveloperMode && GameEnviroment.Instance.EnableTD)
			{
				TDGAItem.OnPurchase(bag.Name, 1, bag.Price);
				TDGAItem.OnUse(bag.Name, 1);
			}
			if (GameEnviroment.Instance.EnableGA)
			{
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", bag.Price, "Purchase", bag.Name);
			}
			if (GlobalVars.UseSFX)
			{
				AudioController.Play("Purchase");
			}
		}
		else
		{
			PaymentManager.GetInstance().PaymentPriority = PayPriority.SmsFirst;
			PaymentManager.GetInstance().BuyGiftBag(bag.PayIndex, delegate
			{
				this.ProcessBuyGiftBag(bag);
			}, PurchaseMethod.None);
		}
	}

	/// <summary>
	/// Unlike UIGift, this does not close the window or send an analytics event: it sets
	/// m_isAnimating and passes control to OnOk.
	/// </summary>
	public void ProcessBuyGiftBag(GiftBag bag)
	{
		if (bag.Id == UIGift.Type.NewPlayer.ToInt())
		{
			HeartManager.StartFreeHeart(CustomConfig.NewPlayerGiftFreeHeartTime);
		}
		LocalUser.Current.HasBuyGiftBags[bag.Id]++;
		DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
		CloudLoginManager.Instance.UploadUserData(null, null);
		this.m_isAnimating = true;
		this.OnOk();
		if (GlobalVars.UseSFX)
		{
			AudioController.Play("Purchase");
		}
	}
}
