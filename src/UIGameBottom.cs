/*
 * Drives the bottom bar of the in-game screen: three item buttons (hammer, rainbow, exchange), a
 * timed tip bubble, and the flow that arms an item, waits for a board tap and consumes the item.
 * Reset builds the list of shown items and OnShow lays the buttons out and resets state. A click
 * goes through OnChooseUseItem and ChooseUseItem, which checks the item with CheckUseItemState and
 * slides the buttons into use mode. SelectTarget then applies the item to a tapped board position,
 * UseItem consumes it, and HideUseItemState restores the bar. The item being armed is shared with
 * game logic through GlobalVars.UsingItem.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class UIGameBottom : UIWindow
{
	public bool IsItemShown { get; set; }
	public bool IsFreeItemUsed { get; set; }


	/// <summary>
	/// Tip bubble lifecycle: ShowTip sets SHOWING, a timer moves it to SHOW after TIP_DURATION, and
	/// HideTip passes through HIDING back to NONE; clicks are ignored during both transitions.
	/// </summary>
	private enum TipState
	{
		NONE,
		SHOWING,
		SHOW,
		HIDING
	}

	/// <summary>
	/// Result of CheckUseItemState; callers arm the item only on Success, while BuyItem means the
	/// purchase popup has already been opened.
	/// </summary>
	private enum UseItemResult
	{
		BlockMoving,//不能移动，比如Board没有滑到位置，或者结算界面出来了
		NotEnoughMoney,
		Success,
		BuyItem,
	}
	UIButton m_lastPressBtn, m_currentUseItemBtn;

	UILabel m_ItemText;
	TweenPosition m_textBoard;
	/// <summary>
	/// Board position of the first exchange pick; UnAvailablePos means no first block has been
	/// picked yet.
	/// </summary>
	Position m_exchangeFirstPos;
	Transform m_itemBoard;
	Transform m_moveTarget;
	Transform m_tipBoard;
	Transform m_timeTrans;
	UILabel m_tipTxt;
	UILabel m_timeTip;
	/// <summary>
	/// Slot i of each three-element array belongs to canShowItem[i], as wired in OnCreate.
	/// </summary>
	UIButton[] m_itemBtn = new UIButton[3];
	UISprite[] m_typeicon = new UISprite[3];
	Transform[] m_itemFrames = new Transform[3];
	Transform[] m_freeIcon = new Transform[3];
	NumberDrawer[] m_freeItemLabel = new NumberDrawer[3];
	NumberDrawer[] m_itemBoxItemLabel = new NumberDrawer[3];
	TweenPosition[] m_btTweenPosion = new TweenPosition[3];
	/// <summary>
	/// Tween endpoints as authored, captured once in OnCreate, because ShowTip and
	/// ChangeToUseItemState overwrite from and to and OnShow restores them.
	/// </summary>
	Vector3[] m_btFrom = new Vector3[3];
	Vector3[] m_btTo = new Vector3[3];

	/// <summary>
	/// Items unlocked for this stage, rebuilt by Reset in canShowItem order, which may hold fewer
	/// than three entries.
	/// </summary>
	List<PurchasedItem> m_showitems = new List<PurchasedItem>();
	readonly PurchasedItem[] canShowItem = new PurchasedItem[] { PurchasedItem.ItemInGame_Hammer, PurchasedItem.ItemInGame_Rainbow, PurchasedItem.ItemInGame_Exchange };
	UISprite[] itemicon = new UISprite[3];
	Transform[] m_tipTags = new Transform[3];
	readonly float TIP_DURATION = 0.3f;

	TipState m_tipState = TipState.NONE;
	/// <summary>
	/// Slot index of the current or last tip, or -1 after Reset; that slot's frame stays visible
	/// when UpdateItemButtons runs.
	/// </summary>
	int m_showingTip;

	/// <summary>
	/// Set once an item's effect starts, so further taps in SelectTarget are ignored until
	/// ChangeToUseItemState arms an item again.
	/// </summary>
	bool m_isItemUsed;

	/// <summary>
	/// Held true while an exchange swap animation runs, so HideUseItemState refuses to leave use
	/// mode partway through.
	/// </summary>
	bool m_isLockItemUseBoard;

	public UIGameBottom()
    {
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
		base.OnCreate ();
        // The captured loop variable item keeps each click handler bound to its own slot's item
        // rather than to the final value of i.
        for(int i = 0; i != 3; ++i) {
		    m_itemBtn[i] = GetChildComponent<UIButton>("UseItem" + (i + 1) + "Btn");
			m_btTweenPosion[i] = m_itemBtn[i].GetComponent<TweenPosition>();
			m_btFrom[i] = m_btTweenPosion[i].from;
			m_btTo[i] = m_btTweenPosion[i].to;
            m_freeItemLabel[i] = GetChildComponent<NumberDrawer>("FreeItem" + (i + 1));
			m_itemBoxItemLabel[i] = GetChildComponent<NumberDrawer>("RandBoxItem" + (i + 1));
			m_itemBtn[i].gameObject.SetActive(false);
			itemicon[i] = UIToolkits.FindComponent<UISprite>(m_itemBtn[i].transform, "ItemIcon");
            m_typeicon[i] = UIToolkits.FindComponent<UISprite>(m_itemBtn[i].transform, "TypeIcon");
			m_freeIcon[i] = m_itemBtn[i].transform.FindChild("FreeIcon");
            m_itemFrames[i] = GetChildComponent<Transform>("PetFrame" + (i + 1));
			var item = canShowItem[i];
			UIToolkits.AddChildComponentMouseClick (m_itemBtn [i].gameObject, () => {
				OnChooseUseItem(item);
			});
			m_tipTags[i] = GetChildComponent<Transform>("TipTag" + (i + 1));
		}
		// Cancel does nothing during the tutorial flow, and the button references are cleared only
		// when HideUseItemState actually left use mode.
		AddChildComponentMouseClick ("CancelBtn", () => {
			if(GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_FTUE)
				return;
			if(HideUseItemState())
			{
				m_currentUseItemBtn = null;
				m_lastPressBtn = null;
			}
		});
		
		m_textBoard = GetChildComponent<TweenPosition>("ItemAlertBoard");
		m_ItemText = GetChildComponent<UILabel>("ItemText");

		AddChildComponentMouseClick("SettingBtn", () => {
			GameState.Instance.PopUpQuitGameUI(true);
		});

		m_itemBoard = GetChildComponent<Transform>("ItemBoard");
		m_moveTarget = GetChildComponent<Transform>("MoveTarget");
		m_tipBoard = GetChildComponent<Transform>("TipBoard");
		m_tipTxt = GetChildComponent<UILabel> ("ItemTip");

		m_timeTrans = GetChildComponent<Transform> ("Time");
		m_timeTip = GetChildComponent<UILabel> ("TimeTip");
	}

    /// <summary>
    /// Clears any armed item and deactivates effects still waiting for their three-second destroy
    /// timer.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        m_lastPressBtn = null;
        m_currentUseItemBtn = null;
        GlobalVars.UsingItem = PurchasedItem.None;
        for(int i = 0; i < m_effectObjects.Count; ++i)
        {
            m_effectObjects[i].SetActive(false);
        }
    }
	
	/// <summary>
	/// Refuses when the board cannot accept a move. In challenge mode a ready pet power counts as
	/// owning the item. With no stock, it hides the game UI, records the wanted item, tags the cart
	/// and opens the get-item popup, so callers must not open it again.
	/// </summary>
	UseItemResult CheckUseItemState(PurchasedItem item)
	{

		if(GameLogic.Singleton.IsMoveAble(false) == false)
		{
			return UseItemResult.BlockMoving;
		}

		int count = GameUserItemManager.Instance.GetItemCount(item);

		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			if (PetManager.Singleton.CanUseCollectedPowerInGameByItemId(item))
			{
				return UseItemResult.Success;
			}
			else if(count > 0)
			{
				return UseItemResult.Success;
			}
			else
			{
				GameLogic.Singleton.HideUI();
				GlobalVars.UsingItem = item;

				PaymentManager.GetInstance().CartType = "InGame";
				GameState.Instance.PopUpGetItemUI();

				return UseItemResult.BuyItem;
			}
		}
		else
		{
			if(count > 0)
			{
				return UseItemResult.Success;
			}
			else
			{
				GameLogic.Singleton.HideUI();
				GlobalVars.UsingItem = item;

				PaymentManager.GetInstance().CartType = "InChallenge";
				GameState.Instance.PopUpGetItemUI();

				return UseItemResult.BuyItem;
			}
		}
	}

	/// <summary>
	/// Must run before OnShow, since OnShow lays out and refreshes buttons from m_showitems.
	/// </summary>
	public void Reset()
	{
		IsFreeItemUsed = false;
		m_showingTip = -1;
		m_showitems.Clear ();
		for (int i = 0; i < canShowItem.Length; i++) {
			//修改时同时修改PetHudTop-GetSystemUnlockStatus
			var itemdata=GameUserItemManager.Instance.GetItem(canShowItem[i]).ItemData;
			// An item shows once FinishedStageCount reaches UnLockStage minus one, so UnLockStage
			// 5 shows it after 4 finished stages; challenge mode shows every item.
			if(LocalUser.Current.FinishedStageCount >= itemdata.UnLockStage - 1 || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
			{
				m_showitems.Add(canShowItem[i]);
			}
		}
	}

	public override void OnShow()
    {
		base.OnShow ();
		// Restores the authored tween endpoints that the tip and use-mode animations may have
		// changed during the previous game.
		for (int i = 0; i < m_btTweenPosion.Length; i++) {
            m_btTweenPosion[i].from = m_btFrom[i];
            m_btTweenPosion[i].to = m_btTo[i];
        }

		int fromX = -160;//备用，在用道具会改变
		int cTotalCount = m_showitems.Count;
		for (int i = 0; i < m_showitems.Count; ++i) {
			// Buttons sit 100 units apart starting at x -160, so three shown items land at -160,
			// -60 and 40.
			m_itemBtn[i].transform.localPosition = new Vector3 (fromX + i * 100, 38f);
			m_btTweenPosion[i].direction = AnimationOrTween.Direction.Forward;
			m_btTweenPosion[i].ResetToBeginning();
			m_btTweenPosion[i].onFinished.Clear();

		}

		// The board shifts left by 100 for each extra item, matching the button spacing, so one
		// item sits at 420 and three sit at 220.
		if (cTotalCount == 0) {
			m_itemBoard.gameObject.SetActive(false);
		} else if (cTotalCount == 1) {
			m_itemBoard.gameObject.SetActive(true);
			m_itemBoard.LocalPositionX(420);
		} else if (cTotalCount == 2) {
			m_itemBoard.gameObject.SetActive(true);
			m_itemBoard.LocalPositionX(320);
		} else if (cTotalCount == 3) {
			m_itemBoard.gameObject.SetActive(true);
			m_itemBoard.LocalPositionX(220);
		} else {
			m_itemBoard.gameObject.SetActive(true);
			m_itemBoard.LocalPositionX(235);
		}


		m_textBoard.transform.localPosition = new Vector3(0, 50f);
		m_textBoard.gameObject.SetActive(false);
		m_textBoard.direction = AnimationOrTween.Direction.Forward;
		m_textBoard.ResetToBeginning();

		UpdateItemButtons ();

		m_tipBoard.gameObject.SetActive (false);
		m_tipState = TipState.NONE;
		m_isItemUsed = false;
		m_isLockItemUseBoard = false;
		m_timeTrans.gameObject.SetActive (false);
	}

	/// <summary>
	/// Reverses every button tween and the tip tween, then after TIP_DURATION shows the tip slot's
	/// frame, returns to NONE and refreshes the buttons.
	/// </summary>
	public void HideTip ()
	{
		m_tipState = TipState.HIDING;
		m_tipBoard.gameObject.SetActive (false);

		for (int i = 0; i < m_btTweenPosion.Length; i++) {
			m_btTweenPosion[i].PlayReverse();
		}

        for(int i = 0; i != this.m_itemBtn.Length; ++i)
        {
			m_itemBtn[i].defaultColor = Color.white;
		}

		TweenPosition tw=m_tipBoard.GetComponent<TweenPosition>();
		tw.PlayReverse ();
		Timer.AddDelayFunc (TIP_DURATION,()=>{
			m_itemFrames[m_showingTip].gameObject.SetActive(true);
			m_tipState = TipState.NONE;
			UpdateItemButtons();
		});
	}

	/// <summary>
	/// Picks the item that suits the stage: exchange for gift stages, rainbow for colour stages,
	/// otherwise hammer, and only if that item is shown. If none qualifies, no tip appears.
	/// </summary>
	public void ShowTip()
    {
		PurchasedItem drawItem = PurchasedItem.None;
		StageType type = GameLogic.Singleton.PlayingStageData.GetStageType();
		if (type == StageType.Gift && IsItemUnlocked(PurchasedItem.ItemInGame_Exchange))
		{
			drawItem = PurchasedItem.ItemInGame_Exchange;
		}
		else if (type == StageType.Colour && IsItemUnlocked(PurchasedItem.ItemInGame_Rainbow))
		{
			drawItem = PurchasedItem.ItemInGame_Rainbow;
		}
		else if (IsItemUnlocked(PurchasedItem.ItemInGame_Hammer))
		{
			drawItem = PurchasedItem.ItemInGame_Hammer;
		}

		switch (drawItem)
		{
			case PurchasedItem.ItemInGame_Hammer:
				ShowTip (1);
				break;
			case PurchasedItem.ItemInGame_Rainbow:
				ShowTip (2);
				break;
			case PurchasedItem.ItemInGame_Exchange:
				ShowTip (3);
            break;
		}

	}

	bool IsItemUnlocked(PurchasedItem item)
	{
		for (int i = 0; i<m_showitems.Count; i++)
			if (m_showitems[i] == item)
				return true;
		return false;
	}

	//TIPTYPE: 1-ItemInGame_Hammer;2-ItemInGame_Rainbow;3-ItemInGame_Exchange
	void ShowTip(int id)
	{
		// The id is one-based and is used directly as a slot index into m_showitems and m_tipTags.
		m_showingTip = id - 1;
		
		m_tipBoard.gameObject.SetActive (true);
		m_tipBoard.localPosition = m_tipTags[id-1].localPosition;
		m_tipTxt.text = string.Format(Localization.Get ("UIGameBottomItemTip"),Localization.Get("ItemName"+m_showitems[id-1].ToInt()));

		// Buttons from slot 0 up to the tipped slot slide 200 units left to make room for the
		// bubble; for id 2 (rainbow), slots 0 and 1 move.
		for (int i = 0; i < id; i++) {
			TweenPosition tw = m_btTweenPosion [i];
			tw.from = m_itemBtn [i].transform.localPosition;
			Vector3 targetPos = new Vector3 (-200, 0, 0);
			targetPos += tw.from;
			tw.to = targetPos;
			tw.delay = 0;
			tw.duration = TIP_DURATION;
			tw.direction = AnimationOrTween.Direction.Forward;
			tw.ResetToBeginning();
			tw.PlayForward ();
			tw.onFinished.Clear();
		}

		// Every button except the tipped one drops to half alpha; HideTip restores white.
		for (int i = 0; i < m_itemBtn.Length; i++) {
			if(i!=id-1){
				m_itemBtn[i].defaultColor=new Color(1,1,1,0.5f);
			}
		}

		// The bubble rises into place from 100 units below its tag position.
		TweenPosition tip_tw = m_tipBoard.GetComponent<TweenPosition>();
		tip_tw.to = m_tipBoard.localPosition;
		tip_tw.duration = TIP_DURATION;

		Vector3 offset = new Vector3 (0, -100, 0);
		offset += tip_tw.to;

		tip_tw.from = offset;

		tip_tw.direction = AnimationOrTween.Direction.Forward;
		tip_tw.ResetToBeginning ();
		tip_tw.PlayForward ();

		m_tipState = TipState.SHOWING;
		Timer.AddDelayFunc (TIP_DURATION, () => {
			m_tipState = TipState.SHOW;
		});

		// Auto-hides three seconds after the bubble settles, unless it has already been hidden.
		Timer.AddDelayFunc (TIP_DURATION + 3, () => {
			if (m_tipState == TipState.SHOWING || m_tipState == TipState.SHOW)
			{
				HideTip ();
			}
		});
	}
	/// <summary>
	/// Returns true only when it actually leaves use mode, which needs the last pressed button to
	/// match the armed one. It cancels any pending exchange pick, reverses the text board and
	/// active buttons, clears UsingItem, and restores the background light, head window and main
	/// menu.
	/// </summary>
	public bool HideUseItemState()
	{
		if(m_isLockItemUseBoard)
		{
			return false;
		}
		// Runs before the button check, so a pending exchange pick is cancelled even when use mode
		// is not exited.
		if(GlobalVars.UsingItem==PurchasedItem.ItemInGame_Exchange){
			GameLogic.Singleton.CancelExchangeBlock();
		}

		if (m_lastPressBtn == m_currentUseItemBtn && m_currentUseItemBtn != null)
		{
			m_textBoard.PlayReverse();
			m_textBoard.onFinished.Set(() => m_textBoard.gameObject.SetActive(false));
			for (int i = 0; i < m_btTweenPosion.Length; i++)
			{
				var tween = m_btTweenPosion[i];
				if(tween.gameObject.activeSelf)
				{
					tween.PlayReverse();
				}
			}
			
			m_lastPressBtn = null;

			var pos = m_currentUseItemBtn.GetComponent<TweenPosition>();
			// After the reverse slide, the armed button's tween is reset to a quick undelayed one
			// for its next run.
			pos.onFinished.Set(() => {
				pos.duration = 0.1f;
				pos.delay = 0;
			});
			
			GlobalVars.UsingItem = PurchasedItem.None;
			UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowLight();

			GameHead.Instance.ShowWindow();
			HudManager.Instance.JustShowMainMenu();
			this.IsItemShown = false;

            return true;
		}

        return false;
	}

	/// <summary>
	/// Expects m_currentUseItemBtn and GlobalVars.UsingItem to be set, as ChooseUseItem does first.
	/// </summary>
	public void ChangeToUseItemState()
	{
		m_ItemText.text = Localization.Get ("Use_" + GlobalVars.UsingItem);

		// m_moveTarget is parented under the item board only long enough to read its x in the
		// buttons' coordinate space, then goes back under the text board.
		m_moveTarget.parent = m_itemBoard;
		for (int i = 0; i < m_btTweenPosion.Length; i++)
		{
			var btpos = m_btTweenPosion[i];

			Vector3 from = m_btFrom[i];
			// The chosen button slides sideways to the target x after 0.1 s, while the others drop
			// 150 units in 0.1 s; when the slide ends, the text board appears.
			if(btpos.transform == m_currentUseItemBtn.transform)
			{
				btpos.from = from;
				btpos.to = new Vector3(m_moveTarget.localPosition.x, from.y, from.z);
				btpos.delay = 0.1f;
				btpos.duration = 0.3f;
				btpos.onFinished.Set(() => {
					btpos.delay = 0;
					for (int j = 0; j < this.m_btTweenPosion.Length; j++)
					{
						var btp = this.m_btTweenPosion[j];
						if(btp.transform != btpos.transform)
						{
							// Giving the other buttons a 0.1 s delay makes their reverse slide on
							// exit wait for the chosen button to start returning.
							btp.delay = 0.1f;
						}
					}
					m_textBoard.transform.gameObject.SetActive(true);
					m_textBoard.onFinished.Clear();
					m_textBoard.PlayForward();
					btpos.onFinished.Clear();
				});
			}
			else
			{
				btpos.from = from;
				btpos.to = new Vector3(from.x, from.y - 150, from.z);
				btpos.duration = 0.1f;
				btpos.delay = 0;
			}
			
			btpos.PlayForward();
		}
		UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowDark();

		// 冻结上面的Item
		HudManager.Instance.HideAllItem (false);
		this.IsItemShown = true;

		m_moveTarget.parent = m_textBoard.transform;

		m_isItemUsed = false;
	}
	
	/// <summary>
	/// While a tip is settled, the item is checked first so a failed check leaves the tip in place.
	/// The use-mode switch waits until the tip has fully hidden, 0.1 s after TIP_DURATION.
	/// </summary>
	void OnChooseUseItem(PurchasedItem item)
	{
		
		if (m_tipState == TipState.SHOWING || m_tipState == TipState.HIDING)
			return;

		if (m_tipState == TipState.SHOW)
		{
			var r0 = CheckUseItemState (item);
			if(r0 != UseItemResult.Success)
				return;
			HideTip ();
            Timer.AddDelayFunc(TIP_DURATION + 0.1f, () => {
				m_tipState = TipState.NONE;
				ChooseUseItem (item);
			});
		}
		else
		{
			ChooseUseItem(item);
		}
	}

	/// <summary>
	/// The armed button is set before the check and cleared again on any result other than Success,
	/// so a purchase popup leaves no half-armed state.
	/// </summary>
	public void ChooseUseItem(PurchasedItem item)
	{
		int target = IndexOf (m_showitems, item);
		m_currentUseItemBtn = m_itemBtn[target];

		m_exchangeFirstPos = Position.UnAvailablePos;
		
		var r = CheckUseItemState(item);

		
		if(r != UseItemResult.Success)
		{
			m_currentUseItemBtn = null;
			m_lastPressBtn = null;
			return;
		}

		GlobalVars.UsingItem = item;
		m_lastPressBtn = m_currentUseItemBtn;
		
		ChangeToUseItemState();
	}

	/// <summary>
	/// 道具飞到的目标
	/// </summary>
	/// <returns>飞行目标.</returns>
	/// <param name="item">Item.</param>
	public Transform GetItemTransByItem(PurchasedItem item)
	{
		int target = IndexOf (m_showitems, item);
		if (target == -1)
			return null;
		return m_itemBtn [target].transform.FindChild ("TypeIcon");
	}

	public Transform GetItemTransByIndex(int index)
	{
		return m_itemBtn [index].transform;
	}

	/// <summary>
	/// Walks the three candidate items, hides slots whose item is not shown, and styles each shown
	/// slot by its stock type: counted normal items, free box items with a free icon, time-limited
	/// items with a clock icon, and pet items with the pet's colour icon.
	/// </summary>
	public void UpdateItemButtons()
	{
		for(int j = 0; j < canShowItem.Length; ++j)
		{
			var cid = IndexOf(m_showitems, canShowItem[j]);
			if (cid == -1)
			{
				this.m_itemBtn[j].transform.gameObject.SetActive(false);
			}
			else
			{
				m_itemBtn[j].normalSprite = GameEnum.GetPurchasedItemName(m_showitems[j]);
				this.m_itemBtn[j].gameObject.SetActive(true);
				m_itemBoxItemLabel[j].gameObject.SetActive(false);
				var zeroBg = UIToolkits.FindComponent<UISprite>(m_itemBtn[j].transform, "ItemZeroNumBg");
				zeroBg.gameObject.SetActive(false);

				m_freeIcon[j].gameObject.SetActive (false);

				var userItem = GameUserItemManager.Instance.GetItem (m_showitems[j]);
				if (userItem.Type == GameUserItemManager.UserItemType.Normal)
				{
					if(j!=m_showingTip){
						m_itemFrames[j].gameObject.SetActive(false);
					}

					int itemNum = GameUserItemManager.Instance.GetItemCount(userItem.Item);
					// Zero stock swaps the count label for the empty-count background.
					if(itemNum == 0)
					{
						m_freeItemLabel[j].gameObject.SetActive(false);
						zeroBg.gameObject.SetActive(true);
					}
					else
					{
						m_freeItemLabel[j].gameObject.SetActive(true);
						m_freeItemLabel[j].SetNumberRapid(GameUserItemManager.Instance.GetItemCount(userItem.Item));
					}
					m_typeicon[j].gameObject.SetActive(false);
				}
				else if (userItem.Type == GameUserItemManager.UserItemType.FreeBox)
				{
					m_itemFrames[j].gameObject.SetActive(false);
					m_freeItemLabel[j].gameObject.SetActive(false);
					m_itemBoxItemLabel[j].gameObject.SetActive(true);

					m_itemFrames[j].gameObject.SetActive(true);
					m_freeIcon[j].gameObject.SetActive (true);
                    m_itemBoxItemLabel[j].SetNumberRapid(GameUserItemManager.Instance.GetItemCountByItemType(userItem.Item, GameUserItemManager.UserItemType.FreeBox));
				}
				else if (userItem.Type == GameUserItemManager.UserItemType.Time)
				{
					if(j!=m_showingTip){
						m_itemFrames[j].gameObject.SetActive(false);
					}
					m_typeicon[j].gameObject.SetActive(true);
					m_typeicon[j].spriteName = "ItemLimitedTime";
					m_typeicon[j].MakePixelPerfect();

					m_freeItemLabel[j].gameObject.SetActive(true);
					m_freeItemLabel[j].SetNumberRapid(GameUserItemManager.Instance.GetItemCountByItemType(userItem.Item, GameUserItemManager.UserItemType.Time));
				}
                else if (userItem.Type == GameUserItemManager.UserItemType.PetItem)
                {
                    m_typeicon[j].gameObject.SetActive(true);
                    PetObj pet = PetManager.Singleton.GetPetByItem(userItem.Item);
                    m_typeicon[j].spriteName = "PetPrepared" + pet.petData.collectColor;
                    m_typeicon[j].MakePixelPerfect();
                    m_freeItemLabel[j].gameObject.SetActive(false);

                    m_itemFrames[j].gameObject.SetActive(true);
                }
				m_typeicon[j].MakePixelPerfect();
			}
		}
	}

	/// <summary>
	/// Ignored while an effect is pending or without stock. Hammer and rainbow play an effect,
	/// consume the item right away, and apply it to the board 0.5 s later before leaving use mode.
	/// Exchange needs two taps: tapping the same block again cancels, and a different block starts
	/// a locked swap whose callback consumes the item.
	/// </summary>
	public void SelectTarget(Position pos)
	{
		if(m_isItemUsed){
			return;
		}

		var userItem = GameUserItemManager.Instance.GetItem(GlobalVars.UsingItem);

		if (userItem.Count > 0)
		{
			GameLogic.Singleton.ClearHelpPoint();
			if(GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer)
			{
				if (GameUtil.CanHammerEat(pos))
				{
					var block=GameLogic.Singleton.GetBlock(pos);
					if(block!=null){
						// The effect is placed on the block, or on the cell's background when the
						// cell has no block.
						AddEffect("Effects/itembomb", block.m_blockTransform.position, true);
					}
					else{
						var backTrans=GameZone.Singleton.GetBackImage(pos);
						if(backTrans!=null){
							AddEffect("Effects/itembomb", backTrans.position, true);
						}
					}

					m_isItemUsed = true;
					UseItem(userItem);
					Timer.AddDelayFunc(0.5f, () => {
						GameLogic.Singleton.HammerEat(pos);
						HideUseItemState();
					});
				}
			}
			else if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Rainbow)
			{
				var block = GameLogic.Singleton.GetBlock(pos);
				if (block != null && block.IsColorBlock())
				{
					if (GameUtil.CanRainbowItemUse(pos))
					{
						// The rainbow effect is placed at world origin rather than at the tapped
						// block.
						AddEffect("Effects/itemrainbow", new Vector3(0, 0), true);

						m_isItemUsed = true;
						UseItem(userItem);
						Timer.AddDelayFunc(0.5f, () => {
							GameLogic.Singleton.RanbowItemUsed(block.color, pos);
							HideUseItemState();
						});
					}
				}
			}
			else if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange)
			{
				if(m_exchangeFirstPos.IsAvailable()==false)
				{
					m_exchangeFirstPos = pos;
					GameLogic.Singleton.SelectFirstExchangeBlock(pos);
					m_ItemText.text = Localization.Get ("Use_" + GlobalVars.UsingItem+"Step2");
				}
				else
				{
					if(pos.Equals(m_exchangeFirstPos))
					{
						GameLogic.Singleton.CancelExchangeBlock();
						HideUseItemState();
					}
					else
					{
						m_isLockItemUseBoard = true;
						GameLogic.Singleton.SelectSecondExchangeBlock(pos, () => {
							m_isLockItemUseBoard = false;
							UseItem(userItem);
							HideUseItemState();
						});
					}
				}
			}
		}
	}

	/// <summary>
	/// The free box count is read before consuming because using the item may drop it to zero.
	/// UsingItem is cleared at the end, so a later HideUseItemState does not cancel an exchange
	/// pick.
	/// </summary>
	void UseItem(GameUserItemManager.GameUserItem userItem)
	{
		if(GameUserItemManager.Instance.GetItemCountByItemType(GlobalVars.UsingItem, GameUserItemManager.UserItemType.FreeBox) > 0)
		{
			IsFreeItemUsed = true;
		}
		GameUserItemManager.Instance.UseItem(GlobalVars.UsingItem, 1);
		LocalUser.Current.GameStatistics.GetStageStatistics().UserItem(GlobalVars.UsingItem);
		MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.UseItem, 1, (int)GlobalVars.UsingItem);
		if (userItem.Type == GameUserItemManager.UserItemType.PetItem)
			PetManager.Singleton.UseCollectedPowerInGame(GlobalVars.UsingItem);
		UpdateItemButtons();

		GlobalVars.UsingItem = PurchasedItem.None;
	}

	List<GameObject> m_effectObjects = new List<GameObject>(); 

	/// <summary>
	/// Loads and spawns an effect prefab under this window, then destroys it after three seconds.
	/// Without isSetPosition it is centred on the screen size; otherwise it uses the given world
	/// position.
	/// </summary>
	void AddEffect(string name, Vector3 position, bool isSetPosition = false)
	{
		var obj = UnityEngine.Resources.Load(name);
		
		var go = UnityEngine.Object.Instantiate(obj) as GameObject;
		go.transform.parent = this.mUIObject.transform;
		go.transform.localScale = Vector3.one;
		
		if (!isSetPosition)
		{
			// 道具在界面中间的情况下
			go.transform.localPosition = new Vector3(BaseApplication.BaseSingleton.Width / 2, BaseApplication.BaseSingleton.Height / 2, 0);
		}
		else
		{
			go.transform.position = position;
		}
		
		m_effectObjects.Add(go);
		Timer.AddDelayFunc(3, () => {
			m_effectObjects.Remove(go);
			UnityEngine.Object.Destroy(go);});
	}

	/// <summary>
	/// Flies the item sprite and a star particle from fromPos to the slot's icon over 0.8 s, then
	/// splashes, refreshes the buttons and may show the free item hint. The item must be shown,
	/// because the destination comes from GetItemTransByItem.
	/// </summary>
	public void AddGetItemParticle(PurchasedItem item, Vector2 fromPos)
	{
		Transform dest = GetItemTransByItem(item);
		Vector2 pos = UIToolkits.GetUIObjectScreenPos(dest, CurCamera);
		FlyEffectManager.Singleton.AddFlyEffectWithScale (EffectSprite.UISIngleSprite, item.ToString(), fromPos, pos, Vector3.one/2f, Vector3.one, 1, 1, 0.8f, 0, null);
		FlyEffectManager.Singleton.AddFlyPartile ("StarDropEffect", fromPos, pos, 0.8f, UIWindowManager.Singleton.GameAnchorObject[1].transform, 0, 0, string.Empty);
		
		Timer.AddDelayFunc (0.8f,()=>{
			FlyEffectManager.Singleton.AddPartile ("StarSplashEffect", null, 0, 0, dest);
			UpdateItemButtons();
			UpdateFreeItemHint();
		});
	}

	/// <summary>
	/// After 0.6 s, finds the shown time-limited item with the least time left under 24 hours; ties
	/// keep the earlier slot. The hint shows for 5 s when the daily flag check for that item
	/// passes.
	/// </summary>
	public void AlertTimeOutItem()
	{
		Timer.AddDelayFunc (0.6f, () => {
			GameUserItemManager.GameUserItem earliestTimeItem=null;
			int pos = 0;
			for(int i=0;i<m_showitems.Count;i++){
				PurchasedItem item = m_showitems[i];
				GameUserItemManager.GameUserItem timeitem=GameUserItemManager.Instance.GetTimeItem(item);
				if(timeitem!=null){//是限时道具
					if(timeitem.LeftTime.TotalHours<24){//还剩24小时
						if(earliestTimeItem==null){
							earliestTimeItem=timeitem;
							pos=i;
						}
						else{
							if(earliestTimeItem.LeftTime>timeitem.LeftTime){
								earliestTimeItem=timeitem;
								pos = i;
							}
						}
					}
				}
			}
			
			if(earliestTimeItem!=null){
				if(LocalUser.Current.CheckEveryDayFlag("ItemCheckFlag"+earliestTimeItem.Item.ToInt())){
					m_timeTip.text = Localization.Get ("UIGameBottomTimeItemTip");
					m_timeTrans.gameObject.SetActive (true);
					
					Transform timeBoard=m_timeTrans.FindChild("TimeBoard");
					Transform pointerTrans = m_timeTrans.FindChild("TimeTag"+(pos+1));
					timeBoard.localPosition=pointerTrans.localPosition;
					
					Timer.AddDelayFunc (5, () => {
						m_timeTrans.gameObject.SetActive (false);
					});
				}
			}
		});
	}

	/// <summary>
	/// Points the hint at the first shown item holding at least two free box copies for 7 s. It is
	/// skipped once any free item has been used this game.
	/// </summary>
	void UpdateFreeItemHint()
	{
		if(IsFreeItemUsed)
		{
			return;
		}
		for(int i=0;i<m_showitems.Count;i++)
		{
			if(GameUserItemManager.Instance.GetItemCountByItemType(m_showitems[i], GameUserItemManager.UserItemType.FreeBox) >= 2)
			{
				Transform timeBoard=m_timeTrans.FindChild("TimeBoard");
				Transform pointerTrans = m_timeTrans.FindChild("TimeTag"+(i+1));
				timeBoard.localPosition=pointerTrans.localPosition;
				m_timeTip.text = Localization.Get ("UIGameBottomFreeItemTip");
				m_timeTrans.gameObject.SetActive (true);
				Timer.AddDelayFunc (7, () => {
					m_timeTrans.gameObject.SetActive (false);
				});
				break;
			}
			
		}
	}

	/// <summary>
	/// Linear search that returns the first matching index or -1; callers use the result directly
	/// as a slot index.
	/// </summary>
	int IndexOf(List<PurchasedItem> list,PurchasedItem item){
		for (int i = 0; i < list.Count; i++) {
			if(list[i]==item)
				return i;
		}
		return -1;
	}
}
