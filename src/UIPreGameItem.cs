/*
 * Lets the player pick pre-game boosters for the coming stage from three slots whose indexes match
 * itemList. OnCreate clones the first slot into the others and wires their clicks. OnItemClick
 * toggles m_itemSelected, or, when the player owns none of an item, remembers the slot in
 * m_lastSelect and opens a purchase sub-window. Refresh redraws icons, counts, locks and the step
 * sprite, and re-selects a slot whose purchase succeeded. The confirm button only sets a flag and
 * closes the popup; OnHideEffectPlayOver then consumes the selected, not yet used items through
 * UseItem, which marks them in m_itemUsed so they stay checked and disabled until Reset.
 */
using System;
using UnityEngine;

public class UIPreGameItem : UIWindow
{
	private UISprite m_restStep;

	/// <summary>
	/// Sizes the parallel arrays and the number of slots built in OnCreate; index i always refers
	/// to itemList[i], so both must stay the same length.
	/// </summary>
	private static readonly int ItemNum = 3;

	private UIButton[] m_items = new UIButton[UIPreGameItem.ItemNum];

	private bool[] m_itemSelected = new bool[UIPreGameItem.ItemNum];

	private bool[] m_itemUsed = new bool[UIPreGameItem.ItemNum];

	/// <summary>
	/// Slot that opened the purchase window, or -1 when none is pending.
	/// </summary>
	private int m_lastSelect = -1;

	public static readonly PurchasedItem[] itemList = new PurchasedItem[]
	{
		PurchasedItem.ItemPreGame_AddEatColor,
		PurchasedItem.ItemPreGame_PlusStep,
		PurchasedItem.ItemPreGame_AddBomb
	};

	private bool m_isConfirmClicked;

	/// <summary>
	/// Static so Reset works without an instance; the next OnShow consumes it and clears all
	/// selections and used marks.
	/// </summary>
	private static bool isReset;

	public static void Reset()
	{
		UIPreGameItem.isReset = true;
	}

	public override void OnCreate()
	{
		base.OnCreate();
		this.m_restStep = this.GetChildComponent<UISprite>("RestStepTxt");
		// Item1 in the prefab is slot 0 and the template the other slots are cloned from.
		this.m_items[0] = this.mUIObject.transform.FindChild<UIButton>("Body/List/Item1");
		for (int i = 0; i < UIPreGameItem.ItemNum; i++)
		{
			// Copies the loop counter so each click delegate captures its own slot index instead
			// of the single shared for-loop variable.
			int index = i;
			if (i != 0)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_items[0].gameObject);
				gameObject.transform.parent = this.m_items[0].transform.parent;
				// Each clone sits 120 units lower per step at x 0, so slot 2 is placed at the
				// template's y minus 240.
				gameObject.transform.localPosition = new Vector3(0f, this.m_items[0].transform.localPosition.y - 120 * i);
				gameObject.transform.localScale = Vector3.one;
				gameObject.name = "Item" + (i + 1);
				this.m_items[i] = gameObject.transform.GetComponent<UIButton>();
			}
			UIToolkits.AddChildComponentMouseClick(this.m_items[i].gameObject, delegate()
			{
				this.OnItemClick(index);
			});
		}
		this.AddChildComponentMouseClick("ConfirmBtn", new EventDelegate.Callback(this.OnConfirmClick));
	}

	public override void OnShow()
	{
		base.OnShow();
		if (UIPreGameItem.isReset)
		{
			for (int i = 0; i < this.m_itemSelected.Length; i++)
			{
				this.m_itemSelected[i] = false;
			}
			for (int j = 0; j < this.m_itemUsed.Length; j++)
			{
				this.m_itemUsed[j] = false;
			}
			UIPreGameItem.isReset = false;
		}
		this.Refresh();
	}

	public override void OnHideEffectPlayOver()
	{
		base.OnHideEffectPlayOver();
		if (this.m_isConfirmClicked)
		{
			for (int i = 0; i < this.m_itemSelected.Length; i++)
			{
				// The used check keeps an item from being consumed twice when the window is shown
				// again without Reset.
				if (this.m_itemSelected[i] && !this.m_itemUsed[i])
				{
					this.UseItem(UIPreGameItem.itemList[i]);
				}
			}
		}
		// Cleared on every hide so a later close that did not come from the confirm button
		// consumes nothing.
		this.m_isConfirmClicked = false;
	}

	/// <summary>
	/// Finds the item's slot by comparing with itemList, deducts one from the inventory, applies
	/// the item to the running game and clears the GlobalVars.UsingItem that OnItemClick may have
	/// set.
	/// </summary>
	public void UseItem(PurchasedItem item)
	{
		for (int i = 0; i < UIPreGameItem.itemList.Length; i++)
		{
			if (item == UIPreGameItem.itemList[i])
			{
				this.m_itemUsed[i] = true;
			}
		}
		GameUserItemManager.Instance.UseItem(item, 1, false);
		GameLogic.Singleton.UsePreGameItem(item);
		GlobalVars.UsingItem = PurchasedItem.None;
	}

	private void Refresh()
	{
		// After a purchase attempt, the remembered slot is selected only if the player now owns at
		// least one; the marker is cleared either way.
		if (this.m_lastSelect != -1)
		{
			if (GameUserItemManager.Instance.GetItemCount(UIPreGameItem.itemList[this.m_lastSelect]) > 0)
			{
				this.m_itemSelected[this.m_lastSelect] = true;
			}
			this.m_lastSelect = -1;
		}
		for (int i = 0; i < this.m_items.Length; i++)
		{
			int unLockStage = GameUserItemManager.Instance.GetItem(UIPreGameItem.itemList[i]).ItemData.UnLockStage;
			UISprite uisprite = this.m_items[i].transform.FindChild<UISprite>("ItemIcon");
			UILabel uilabel = this.m_items[i].transform.FindChild<UILabel>("DesTxt");
			UILabel uilabel2 = this.m_items[i].transform.FindChild<UILabel>("LockedTxt");
			UILabel uilabel3 = uisprite.transform.FindChild<UILabel>("ItemNum");
			// An item unlocks once the finished stage count reaches UnLockStage - 1, e.g.
			// UnLockStage 8 opens after 7 finished stages.
			if (LocalUser.Current.FinishedStageCount >= unLockStage - 1)
			{
				uisprite.spriteName = UIPreGameItem.itemList[i].ToString();
				uilabel.gameObject.SetActive(true);
				uilabel.text = Localization.Get("Intro_" + UIPreGameItem.itemList[i].ToString(), true);
				uilabel2.gameObject.SetActive(false);
				uilabel3.gameObject.SetActive(true);
				uilabel3.text = GameUserItemManager.Instance.GetItemCount(UIPreGameItem.itemList[i]).ToString();
				this.m_items[i].isEnabled = true;
			}
			else
			{
				uilabel3.gameObject.SetActive(false);
				uisprite.spriteName = "ItemLocked";
				uilabel.gameObject.SetActive(false);
				uilabel2.gameObject.SetActive(!this.m_itemUsed[i]);
				uilabel2.text = string.Format(Localization.Get("PetUnlockLevel", true), unLockStage);
				this.m_items[i].isEnabled = false;
			}
			// Used slots stay disabled even when unlocked.
			this.m_items[i].isEnabled &= !this.m_itemUsed[i];
		}
		this.m_restStep.spriteName = "PreGameStepNum" + UIPreGameItem.RestStep();
		this.RefreshSelect();
	}

	/// <summary>
	/// Redraws only the check marks, shown for selected or used slots and never for locked ones.
	/// </summary>
	private void RefreshSelect()
	{
		for (int i = 0; i < this.m_items.Length; i++)
		{
			int unLockStage = GameUserItemManager.Instance.GetItem(UIPreGameItem.itemList[i]).ItemData.UnLockStage;
			UISprite uisprite = this.m_items[i].transform.FindChild<UISprite>("CheckImg");
			if (LocalUser.Current.FinishedStageCount >= unLockStage - 1)
			{
				uisprite.gameObject.SetActive(this.m_itemSelected[i] || this.m_itemUsed[i]);
			}
			else
			{
				uisprite.gameObject.SetActive(false);
			}
		}
	}

	private void OnConfirmClick()
	{
		// No item is consumed here; the flag tells OnHideEffectPlayOver to do it once the hide
		// effect ends.
		this.m_isConfirmClicked = true;
		GameState.Instance.ClosePopUpWindow(true, false);
	}

	private void OnItemClick(int index)
	{
		if (this.m_itemSelected[index])
		{
			this.m_itemSelected[index] = false;
		}
		else if (GameUserItemManager.Instance.GetItemCount(UIPreGameItem.itemList[index]) > 0)
		{
			this.m_itemSelected[index] = true;
		}
		else
		{
			// Not owned: open the purchase window and return without redrawing; a later Refresh
			// selects the slot if buying succeeded.
			PaymentManager.GetInstance().CartType = "UIPreGame";
			this.m_lastSelect = index;
			GlobalVars.UsingItem = UIPreGameItem.itemList[index];
			GameState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
			return;
		}
		this.RefreshSelect();
	}

	/// <summary>
	/// Takes the playing stage's step limit, removes the tree PlusStep bonus in normal mode, and
	/// adds 5 minus the configured limit. With a configured limit of 20, a playing limit of 22 and
	/// a bonus of 2, the result is 5 - 20 + 20 = 5; three more playing steps make it 8.
	/// </summary>
	public static int RestStep()
	{
		int num = GameLogic.Singleton.PlayingStageData.StepLimit;
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
		{
			int functionEffect = TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.PlusStep);
			num -= functionEffect;
		}
		return 5 - GlobalVars.CurStageData.StepLimit + num;
	}
}
