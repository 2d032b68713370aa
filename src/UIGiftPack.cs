/*
 * Shows a closed gift pack that opens on tap: the prize button starts the opening effect, and one
 * second later OpenGift hides the window. Depending on m_needBuy, OpenGift then either offers the
 * bag for sale through UIGift2 or grants its rewards directly through UIGetGiftBag. Show(id) sets
 * up the free path. CheckPopGiftBagFinishStages sets up the paid path for Indonesian players when
 * the current stage is in the configured list.
 */
using System;
using UnityEngine;

public class UIGiftPack : UIWindow
{
	private UIGift.Type m_curType;

	private UIButton m_prizeBtn;

	private Transform m_rewardBoard;

	private Transform m_openGiftEffect;

	/// <summary>
	/// When true, opening leads to a purchase offer; when false, the rewards are granted directly.
	/// </summary>
	private bool m_needBuy;

	public UIGiftPack()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		this.m_rewardBoard = this.GetChildComponent<Transform>("RewardBoard");
		this.m_prizeBtn = this.m_rewardBoard.FindChild<UIButton>("PrizeBtn");
		this.m_openGiftEffect = this.GetChildComponent<Transform>("OpenGift");
		this.AddChildComponentMouseClick("PrizeBtn", new EventDelegate.Callback(this.OnPrizeBtn));
	}

	/// <summary>
	/// Resets the closed state so the pack can be opened again after an earlier open.
	/// </summary>
	public override void OnShow()
	{
		base.OnShow();
		this.m_openGiftEffect.gameObject.SetActive(false);
		this.m_prizeBtn.gameObject.SetActive(true);
		this.m_rewardBoard.gameObject.SetActive(true);
	}

	public override void OnHide()
	{
		base.OnHide();
	}

	private void OnPrizeBtn()
	{
		this.m_openGiftEffect.gameObject.SetActive(true);
		this.m_prizeBtn.gameObject.SetActive(false);
		// The one-second delay lets the opening effect play before the window is swapped out.
		Timer.AddDelayFunc(1f, new Action(this.OpenGift));
	}

	private void OpenGift()
	{
		this.m_rewardBoard.gameObject.SetActive(false);
		this.HideWindow(true);
		if (this.m_needBuy)
		{
			UIGift2.Show(this.m_curType, "PopGiftBagFinishStages");
		}
		else
		{
			GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) => p.Id == this.m_curType.ToInt());
			UIGetGiftBag.Pop(bag.Rewards, null);
		}
	}

	public static void Show(int id)
	{
		UIGiftPack currWindow = UIWindowManager.Singleton.GetUIWindow<UIGiftPack>();
		currWindow.m_curType = (UIGift.Type)id;
		currWindow.m_needBuy = false;
		currWindow.ShowWindow();
	}

	public static void CheckPopGiftBagFinishStages()
	{
		if (GameEnviroment.Instance.CurLanguage != LanguageType.Indonesian)
		{
			return;
		}
		// Each list entry equal to CurStageNum shows the window. If no payment item is found, that
		// entry is skipped, and the matched bag must exist.
		for (int i = 0; i < CustomConfig.PopGiftBagFinishStages.Length; i++)
		{
			if (GlobalVars.CurStageNum == CustomConfig.PopGiftBagFinishStages[i])
			{
				PayIndex[] indexes = new PayIndex[]
				{
					PayIndex.Pay_PopPack14,
					PayIndex.Pay_PopPack15,
					PayIndex.Pay_PopPack16,
					PayIndex.Pay_PopPack17,
					PayIndex.Pay_PopPack18
				};
				PaymentManager.PaymentItem item = PaymentManager.GetInstance().GetMinOrderItem(indexes);
				if (item == null)
				{
					continue;
				}
				GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) => p.PayIndex == item.PayIndex);
				UIGiftPack currWindow = UIWindowManager.Singleton.GetUIWindow<UIGiftPack>();
				currWindow.m_curType = (UIGift.Type)bag.Id;
				currWindow.m_needBuy = true;
				currWindow.ShowWindow();
			}
		}
	}
}
