/*
 * Runs the window shown when a match is lost to the step limit or a time bomb. It picks one way to
 * continue: an owned item, coins, a real-money pack, a starter gift bag, or an ad for a random
 * coin discount. It shows only the board and button for that choice. RefreshBoard is the entry
 * point: it reads the fail reason, picks the item pack, then Refresh sets m_buyMode and
 * _RefreshBoard shows the matching UI. Continuing goes through Add5StepAndResumeGame. Giving up
 * goes through CheckSecondConfirm, which may first ask the player to confirm, and then through the
 * static OnEndGameClicked and GiveUp path.
 */
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class UIGameEnd : UIWindow
{
    #region Default Unity
    /// <summary>
    /// Decides which single continue option _RefreshBoard shows. StarterPack swaps NormalBoard for
    /// Buy1Board. WatchVideo shows the ad button, and VideoDiscount shows the discounted coin
    /// button that replaces it once the ad has finished.
    /// </summary>
    private enum BuyStepMode
    {
        Coins,
        StarterPack,
        Cash,
        Item,
        WatchVideo,
        VideoDiscount
    }

    /// <summary>
    /// Its integer value is used directly as an index into CapsConfig.GameItemPacks for price, coin
    /// cost, items and PayIndex. RefreshBoard sets it from the fail reason before anything reads
    /// it.
    /// </summary>
    private PurchasedItemPack m_needToBuyItemPack = PurchasedItemPack.None;
    private NumberDrawer m_coinNum;
    private NumberDrawer m_cashNum;
    private UILabel m_cashNumEn;

    /// <summary>
    /// The five "Normal/Fail1".."Fail5" panels. For step-limit fails, _RefreshBoard shows the one
    /// at index m_useItemTime capped at 4, so each repeat continue moves to the next panel and the
    /// fifth one stays.
    /// </summary>
    private Transform[] m_failTrans = new Transform[5];
    /// <summary>
    /// Up to three cards on the confirm board that show the remaining collect targets;
    /// SecondConfirm lays them out by how many are in use.
    /// </summary>
    private UISprite[] m_collects = new UISprite[3];
    private float m_countDownStartTime;
    private float m_countDownPauseTime;
    private UILabel m_itemNum;
    private UILabel m_timeBombItemNum;
    private UISprite m_hintLabel;
    private UIButton m_playOnUseItemBtn;
    private UIButton m_playOnWithPayBtn;
    private UIButton m_playOnWithCoinBtn;
    private UIButton m_playOnWithVideoBtn;
    private UIButton m_watchVideoBtn;
    private Transform m_buy1Board;
    private Transform m_NormalBoard;
    private UIChallengeMap m_map;
    private Transform m_cancleChallengePanel;
    private UIButton m_giveUpBtn;
    private UIButton m_giveUpBtn2;
    private UIButton m_giveUpChallengeBtn;
    private Transform m_panel;
    private Transform m_failTimeBomb;
    private Transform m_secondConfirmBoard;
    private Transform m_secondConfirmBoss;
    private UILabel m_smsHint;

    /// <summary>
    /// Counts step continues taken since Reset. Capped at 3 it picks the step pack, and capped at 4
    /// it picks the fail panel. While it is 0, Refresh may offer the owned step item or the starter
    /// pack.
    /// </summary>
    private int m_useItemTime;
    private TGameFailReason m_failReason;
    private bool m_isSecondConfirm = false;
    /// <summary>
    /// Coin discount rolled by RandWatchVideoReward; the price after the ad is the pack's Coin
    /// minus this value.
    /// </summary>
    private int m_reducePlusStepCoin;
    private BuyStepMode m_buyMode;
    /// <summary>
    /// Set after a video offer is made. The next qualifying Refresh only clears it instead of
    /// rolling, so the offer never appears on two qualifying refreshes in a row.
    /// </summary>
    private bool m_skipVideo;

    public UIGameEnd()
    {}

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        // Both starter pack buttons lead to the same purchase, and all three give-up buttons share
        // the confirm check.
        AddChildComponentMouseClick("PlayOnWithPayBtn", OnPlayWithPay);
        AddChildComponentMouseClick("PlayOnWithBuy1", OnPlayWithBuy1);
        AddChildComponentMouseClick("PlayOnWithBuy1-2", OnPlayWithBuy1);
        AddChildComponentMouseClick("PlayOnUseItemBtn", OnPlayUseItem);
        AddChildComponentMouseClick("PlayOnPlayVideoBtn", OnPlayWatchVideo);
        AddChildComponentMouseClick("WatchVideoBtn", OnWatchVideo);
        AddChildComponentMouseClick("PlayOnWithCoinBtn", OnPlayWithCoin);
        AddChildComponentMouseClick("GiveUpBtn", CheckSecondConfirm);
        AddChildComponentMouseClick("GiveUpBtn2", CheckSecondConfirm);
        AddChildComponentMouseClick("GiveUpChallengeBtn", CheckSecondConfirm);
        
#region Get Unity references
        m_panel = GetChildComponent<Transform>("Panel");
        m_hintLabel = GetChildComponent<UISprite>("HintLabel");
        m_playOnUseItemBtn = GetChildComponent<UIButton>("PlayOnUseItemBtn");
        m_playOnWithPayBtn = GetChildComponent<UIButton>("PlayOnWithPayBtn");
        m_playOnWithCoinBtn = GetChildComponent<UIButton>("PlayOnWithCoinBtn");
        m_playOnWithVideoBtn = GetChildComponent<UIButton>("PlayOnPlayVideoBtn");
        m_watchVideoBtn = GetChildComponent<UIButton>("WatchVideoBtn");
        m_secondConfirmBoard = GetChildComponent<Transform>("SecondConfirm");

        // These number and price displays are children of their buttons, so they show and hide
        // together with them.
        m_coinNum = m_playOnWithCoinBtn.transform.FindChild<NumberDrawer>("CoinNum");
        m_cashNum = m_playOnWithPayBtn.transform.FindChild<NumberDrawer>("CashNum");
        m_cashNumEn = m_playOnWithPayBtn.transform.FindChild<UILabel>("CashNumEn");

        m_countDownStartTime = 0;

        m_NormalBoard = GetChildComponent<Transform>("NormalBoard");
        m_buy1Board = GetChildComponent<Transform>("Buy1Board");
        m_cancleChallengePanel = GetChildComponent<Transform>("GiveUpChallengeBtn");
        m_giveUpBtn = GetChildComponent<UIButton>("GiveUpBtn");
        m_giveUpBtn2 = GetChildComponent<UIButton>("GiveUpBtn2");
        m_giveUpChallengeBtn = GetChildComponent<UIButton>("GiveUpChallengeBtn");
        // The time-bomb panel is a sibling of the Fail panels under NormalBoard/Normal, and it has
        // its own item count label.
        m_failTimeBomb = m_NormalBoard.FindChild("Normal/FailTimeBomb");
        m_timeBombItemNum = m_failTimeBomb.FindChild<UILabel>("ItemNum");
        m_smsHint = GetChildComponent<UILabel>("SmsHint");
        m_secondConfirmBoss = m_secondConfirmBoard.FindChild("Boss");

        for (int i = 0; i < m_failTrans.Length; i++)
        {
            m_failTrans[i] = m_NormalBoard.FindChild("Normal/Fail" + (i+1));
        }

        // Only the first fail panel carries the step item count label that RefreshBoard fills.
        m_itemNum = m_failTrans[0].FindChild<UILabel>("ItemNum");

        for (int i = 0; i < m_collects.Length; i++)
        {
            m_collects[i] = m_secondConfirmBoard.FindChild<UISprite>("Collect" + (i + 1));
        }
        #endregion
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (uiWindowState != UIWindowStateEnum.Show)
        {
            return;
        }

        if (m_countDownStartTime < 0.1f)
        {
            return;
        }
    }
    #endregion

    /// <summary>
    /// m_map is only set once SetShowMap has run, so outside challenge mode there is no map to
    /// hide.
    /// </summary>
    public override void OnHide()
    {
        if (m_map != null)
        {
            m_map.HideWindow(true);
        }
    }

    /// <summary>
    /// Clears the per-stage state. The continue count goes back to 0, which brings back the
    /// cheapest step pack and the owned-item option. firstFail is set so the video offer can roll
    /// on the next failure.
    /// </summary>
    public void Reset()
    {
        m_useItemTime = 0;
        firstFail = true;
    }

    /// <summary>
    /// Resets the confirm state and the normal give-up buttons, then picks m_buyMode in priority
    /// order. First an owned step item (step-limit fail and no continue yet), then an owned
    /// bomb-time item for either bomb reason, then enough coins, then the starter pack (step-limit
    /// fail, no continue yet, gift bag 0 never bought), and otherwise cash. Example: step-limit
    /// fail, no items, 20 coins against a 50-coin pack, and gift bag bought gives Cash.
    /// </summary>
    public void Refresh()
    {
        m_isSecondConfirm = false;
        m_secondConfirmBoard.gameObject.SetActive(false);
        m_failTimeBomb.gameObject.SetActive(false);
        m_hintLabel.gameObject.SetActive(true);

        for (int i = 0; i < m_failTrans.Length; i++)
        {
            m_failTrans[i].gameObject.SetActive(false);
        }
        
        m_cancleChallengePanel.gameObject.SetActive(false);
        m_giveUpBtn.gameObject.SetActive(true);
        m_giveUpBtn2.gameObject.SetActive(true);
        m_buyMode = BuyStepMode.Coins;

        var item_s1 = GameUserItemManager.Instance.GetItem(PurchasedItem.ItemAfterGame_PlusStep);
        var item_b1 = GameUserItemManager.Instance.GetItem(PurchasedItem.ItemAfterGame_PlusBombTime);
        // Reads m_needToBuyItemPack, so RefreshBoard must have set the pack before this runs.
        var needCoins = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].Coin;

        if (m_buyMode == BuyStepMode.WatchVideo && m_useItemTime == 0)
        {

        }
        else if (m_useItemTime == 0
            && item_s1.Count > 0
            && m_failReason == TGameFailReason.StepLimit)
        {
            m_buyMode = BuyStepMode.Item;
        }
        else if ((item_b1.Count > 0
            && m_failReason == TGameFailReason.TimeBombIsBombed)
            || (item_b1.Count > 0
            && m_failReason == TGameFailReason.StepLimitAndTimeBombIsBombed))
        {
            m_buyMode = BuyStepMode.Item;
        }
        else if (LocalUser.Current.Coins >= needCoins)
        {
            m_buyMode = BuyStepMode.Coins;
        }
        else if (m_failReason == TGameFailReason.StepLimit
            && m_useItemTime == 0     
            && LocalUser.Current.HasBuyGiftBags[0] == 0)
        {
            m_buyMode = BuyStepMode.StarterPack;
        }
        else
        {
            m_buyMode = BuyStepMode.Cash;
        }

        // The video roll may replace whatever mode was chosen above. It needs an available gift
        // ad, a step-limit fail and firstFail, and RefreshBoard clears firstFail right after
        // calling Refresh, so only the first failure since Reset qualifies. Integer Random.Range
        // excludes its maximum, so it returns 0–98, and 30 of those 99 values trigger the offer.
        if (GlobalVars.Ads.IsGiftAdAvailable() &&
              m_failReason == TGameFailReason.StepLimit &&
              firstFail)
        {
            if (m_skipVideo)
            {
                m_skipVideo = false;
            }
            else if (Random.Range(0, 99) < 30)
            {
                m_buyMode = BuyStepMode.WatchVideo;
                RandWatchVideoReward();
                m_skipVideo = true;
            }
        }

        _RefreshBoard();
    }

    /// <summary>
    /// Applies m_buyMode to the UI. It is called from Refresh and again when the ad finishes, after
    /// the mode has become VideoDiscount.
    /// </summary>
    private void _RefreshBoard()
    {
        GGManager.Log("UIGameEnd _RefreshBoard");

        var needCoins = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].Coin;
        // The position is reset on every call because WatchVideo mode lifts the board by 300
        // units, and a later redraw would otherwise keep the offset.
        m_NormalBoard.transform.localPosition = Vector3.zero;

        if (m_buyMode == BuyStepMode.StarterPack)
        {
            m_NormalBoard.gameObject.SetActive(false);
            m_buy1Board.gameObject.SetActive(true);
        }
        else
        {
            if (m_buyMode == BuyStepMode.WatchVideo)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("StepDiscount:PopDiscountUI");
                }
                m_NormalBoard.transform.localPosition = 300f * Vector3.up;
            }
            m_NormalBoard.gameObject.SetActive(true);
            m_buy1Board.gameObject.SetActive(false);

            // Example: after six continues this gives index 4, so the last of the five panels
            // stays shown.
            int leftUseItemTime = m_useItemTime <= 4 ? m_useItemTime : 4;
            if (m_failReason == TGameFailReason.StepLimit)
            {
                for (int i = 0; i < m_failTrans.Length; i++)
                {
                    m_failTrans[i].gameObject.SetActive(i == leftUseItemTime);
                }
                m_failTimeBomb.gameObject.SetActive(false);
            }
            else
            {
                for (int i = 0; i < m_failTrans.Length; i++)
                {
                    m_failTrans[i].gameObject.SetActive(false);
                }
                m_failTimeBomb.gameObject.SetActive(true);
            }
            // Each mode turns on at most one of these five buttons; StarterPack is handled by the
            // other branch.
            m_playOnUseItemBtn.gameObject.SetActive(m_buyMode == BuyStepMode.Item);
            m_playOnWithPayBtn.gameObject.SetActive(m_buyMode == BuyStepMode.Cash);
            m_playOnWithCoinBtn.gameObject.SetActive(m_buyMode == BuyStepMode.Coins);
            m_playOnWithVideoBtn.gameObject.SetActive(m_buyMode == BuyStepMode.VideoDiscount);
            m_watchVideoBtn.gameObject.SetActive(m_buyMode == BuyStepMode.WatchVideo);

            // Both prices are filled whatever the mode. The NumberDrawer gets the price cast to
            // int, while the localized label formats the raw price.
            m_coinNum.SetNumberRapid(needCoins);
            var price = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].Price;
            m_cashNum.SetNumberRapid((int)price);
            m_cashNumEn.text = string.Format(Localization.Get("PriceFormat"), price);
        }

        // In challenge mode the challenge map is shown too, except while the video offer is up.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge && m_buyMode != BuyStepMode.WatchVideo)
        {
            SetShowMap();
        }
        // The SMS hint appears only in cash mode and only when UIVIPAd reports the pack's PayIndex
        // as an SMS payment.
        m_smsHint.gameObject.SetActive(m_buyMode == BuyStepMode.Cash && UIVIPAd.CheckIsSms(CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].PayIndex));
    }

    /// <summary>
    /// Swaps the two normal give-up buttons for the challenge give-up button, placed 50 units below
    /// the base height. It keeps the map in m_map so OnHide and Add5StepAndResumeGame can hide it,
    /// and shows the gift variant when the starter pack is offered.
    /// </summary>
    private void SetShowMap()
    {
        m_cancleChallengePanel.gameObject.SetActive(true);
        m_giveUpBtn.gameObject.SetActive(false);
        m_giveUpBtn2.gameObject.SetActive(false);
        m_giveUpChallengeBtn.transform.LocalPositionY(BaseApplication.BaseSingleton.Height - 50);

        m_map = UIWindowManager.Singleton.GetUIWindow<UIChallengeMap>();
        if (m_buyMode == BuyStepMode.StarterPack)
        {
            m_map.ShowGameEndGift();
        }
        else
        {
            m_map.ShowGameEnd();
        }
        m_map.Visible = true;
        m_map.Refresh(false);
        m_map.RefreshRank();
    }

    /// <summary>
    /// Static, so it holds across window instances. Reset sets it and each RefreshBoard clears it
    /// after its Refresh.
    /// </summary>
    public static bool firstFail;

    /// <summary>
    /// Entry point for showing the window. Both bomb reasons use the bomb-time pack. StepLimit
    /// casts m_useItemTime capped at 3 straight to a pack, so the first continue uses pack 0 and
    /// the fourth and later use pack 3. Other reasons keep the hint and pack from the last call.
    /// Refresh must run after the pack is set, and before firstFail is cleared.
    /// </summary>
    public void RefreshBoard()
    {
        m_failReason = GameLogic.Singleton.GetFailReason();
        m_panel.gameObject.SetActive(true);

        switch (m_failReason)
        {
            case TGameFailReason.TimeBombIsBombed:
                m_hintLabel.spriteName = "GameEndHint2";
                m_needToBuyItemPack = PurchasedItemPack.ItemAfterGame_PlusBombTime;
                break;
            case TGameFailReason.StepLimitAndTimeBombIsBombed:
                m_hintLabel.spriteName = "GameEndHint1";
                m_needToBuyItemPack = PurchasedItemPack.ItemAfterGame_PlusBombTime;
                break;
            case TGameFailReason.StepLimit:
                {
                        m_hintLabel.spriteName = "GameEndHint1";
                        int leftUseItemTime = m_useItemTime <= 3 ? m_useItemTime : 3;
                        m_needToBuyItemPack = (PurchasedItemPack)leftUseItemTime;
                }
                break;
        }

        m_hintLabel.MakePixelPerfect();
        Refresh();

        var item = GameUserItemManager.Instance.GetItem(PurchasedItem.ItemAfterGame_PlusStep);
        m_itemNum.text = item.Count.ToString();
        item = GameUserItemManager.Instance.GetItem(PurchasedItem.ItemAfterGame_PlusBombTime);
        m_timeBombItemNum.text = item.Count.ToString();
        // Cleared only after Refresh so that the video roll above could still see it set.
        firstFail = false;
    }


    /// <summary>
    /// The quit is immediate on a second press, or when the player has finished fewer stages than
    /// OpenQuitGameSecondConfirmStage. In video mode, the confirm shows only if the discounted
    /// price is affordable. Otherwise Refresh picks the mode again, and because firstFail is
    /// already cleared it cannot land on the video offer.
    /// </summary>
    private void CheckSecondConfirm()
    {
        if (m_isSecondConfirm || LocalUser.Current.FinishedStageCount < CustomConfig.OpenQuitGameSecondConfirmStage)
        {
            OnEndGameClicked();
            return;
        }
        if (m_buyMode == BuyStepMode.WatchVideo)
        {
            var needCost = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].Coin;
            if (LocalUser.Current.Coins >= needCost - m_reducePlusStepCoin)
            {
                SecondConfirm();
            }
            else
            {
                Refresh();
            }
            return;
        }
        // The totals sum CurStageData target counts, and the collected sum reads PlayingStageData
        // at the same indices. Example: targets of 40 and 60 with 92 collected gives 0.92, which
        // reaches 0.9, so the confirm shows. With no targets, 0/0 is NaN and fails every
        // comparison.
        var stageData = GlobalVars.CurStageData;

        // 判断所有目标是否剩余10%左右（包括Boos）
        int targetTotal = 0;
        float completeTargetThreshold = 0.9f;
        for (int i = 0; i < stageData.CollectTargets.Count; i++)
        {
            targetTotal += stageData.CollectTargets[i].CollectCount;
        }

        int collectedCollectCount = 0;
        for (int i = 0; i < stageData.CollectTargets.Count; i++)
        {
            collectedCollectCount += GameLogic.Singleton.PlayingStageData.CollectTargets[i].CollectCount;
        }

        float rateCollect = (float)collectedCollectCount / targetTotal;

        StageType type = GlobalVars.CurStageData.GetStageType();
        switch (type)
        {
            case StageType.Normal:
                if (rateCollect >= completeTargetThreshold)
                {
                    SecondConfirm();
                }
                else
                {
                    OnEndGameClicked();
                }
                break;
            // Fish and Gift stages also confirm when one more collection would finish the stage.
            // Example: 3 of 4 gives 0.75, but 3 + 1 >= 4.
            case StageType.Fish:
            case StageType.Gift:
                if (rateCollect >= completeTargetThreshold || collectedCollectCount + 1 >= targetTotal)
                {
                    SecondConfirm();
                }
                else
                {
                    OnEndGameClicked();
                }
                break;
            // hp is the live boss HP and hpLeft the stage's configured HP. Example: 8 / 100 =
            // 0.08, which is within 1 - 0.9, so the confirm shows.
            case StageType.Boss:
                float hp = GameLogic.Singleton.PlayingStageData.Boss.BossHp;
                float hpLeft = stageData.Boss.BossHp;
                if (hp / hpLeft <= 1 - completeTargetThreshold)
                {
                    SecondConfirm();
                }
                else
                {
                    OnEndGameClicked();
                }
                break;
        }
    }

    /// <summary>
    /// Setting m_isSecondConfirm makes the next give-up press quit at once. The board shows either
    /// the boss HP bar or the remaining-collect cards, and the scale tween is rewound each time so
    /// the popup always animates from its start.
    /// </summary>
    private void SecondConfirm()
    {
        m_isSecondConfirm = true;
        m_secondConfirmBoard.gameObject.SetActive(true);
        m_hintLabel.gameObject.SetActive(false);

        if (GameLogic.Singleton.PlayingStageData.Boss != null)
        {
            for (int i = 0; i < m_collects.Length; i++)
            {
                m_collects[i].gameObject.SetActive(false);
            }
            m_secondConfirmBoss.gameObject.SetActive(true);

            var bossHp = m_secondConfirmBoss.FindChild<UISprite>("BossHp");
            var hpPercent = m_secondConfirmBoss.FindChild<UILabel>("HpPercent");

            // Example: 37 of 120 HP gives 0.308 for the fill amount and "30%" for the label, since
            // the int cast truncates.
            float percent = (float)GameLogic.Singleton.PlayingStageData.Boss.BossHp / GlobalVars.CurStageData.Boss.BossHp;
            bossHp.fillAmount = percent;
            hpPercent.text = ((int)(percent * 100)).ToString() + "%";
        }
        else
        {
            m_secondConfirmBoss.gameObject.SetActive(false);
            // Null entries are skipped and j counts the cards filled. The remaining count uses
            // index i against CurStageData.CollectTargets, while the card slot uses j.
            var collecting = GameLogic.Singleton.PlayingStageData.DisplayCollects;
            int j = 0;
            for (int i = 0; i < collecting.Count; i++)
            {
                if (collecting[i] == null)
                {
                    continue;
                }

                m_collects[j].spriteName = "Collectccard" + (int)(collecting[i].BlockColor);
                var leftNum = m_collects[j].transform.FindChild<UILabel>("CollectNum");
                // Example: a target of 30 with 24 collected shows 6.
                int totleCollectCurStateNum = GlobalVars.CurStageData.CollectTargets[i].CollectCount - collecting[i].CollectCount;
                leftNum.text = totleCollectCurStateNum.ToString();
                m_collects[j].gameObject.SetActive(true);
                j++;
            }

            // Cards are centred at y 83: one card at x 0, two at ±50, three at -100, 0 and 100.
            // The else branch also catches j == 0, where it only moves cards and turns none on.
            if (j == 1)
            {
                m_collects[0].transform.localPosition = new Vector3(0, 83, 0);
                m_collects[1].gameObject.SetActive(false);
                m_collects[2].gameObject.SetActive(false);
            }
            else if (j == 2)
            {
                m_collects[0].transform.localPosition = new Vector3(-50, 83, 0);
                m_collects[1].transform.localPosition = new Vector3(50, 83, 0);
                m_collects[2].gameObject.SetActive(false);
            }
            else
            {
                m_collects[0].transform.localPosition = new Vector3(-100, 83, 0);
                m_collects[1].transform.localPosition = new Vector3(0, 83, 0);
                m_collects[2].transform.localPosition = new Vector3(100, 83, 0);
            }
        }

        var tween = m_secondConfirmBoard.GetComponent<TweenScale>();
        tween.ResetToBeginning();
        tween.PlayForward();
    }

    /// <summary>
    /// Static so other code can quit the game through it. For bomb fails it closes the popup, plays
    /// the explosion, and delays GiveUp by the duration the animation returns. The boss skill image
    /// is hidden right away, even when GiveUp is delayed.
    /// </summary>
    public static void OnEndGameClicked()
    {
        // 如果是Failed并且是TimeBomb爆掉的情况要展示爆炸的动画，所以这里延迟调用GiveUp（因为要等爆炸过程播放完毕）
        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed || GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            float bombanimTime = GameLogic.Singleton.PlayTimeBombBombedAnimation();
            Timer.AddDelayFunc(bombanimTime, GiveUp);
        }
        else
        {
            GiveUp();
        }

        if (GameLogic.Singleton.PlayingStageData.GetStageType() == StageType.Boss)
        {
            GameHead.Instance.Boss.HideSkillImg();
        }
    }

    /// <summary>
    /// Looks up the window to learn whether the video offer was open, marks the game as lost by
    /// quitting, and then waits 2.3 s. In challenge mode it shows the challenge stage UI behind a
    /// loading screen, which it hides 0.3 s later. Otherwise it shows the retry UI, possibly after
    /// a gift bag.
    /// </summary>
    private static void GiveUp()
    {
        var window = UIWindowManager.Singleton.GetUIWindow<UIGameEnd>();
        if (window.m_buyMode == BuyStepMode.WatchVideo && GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("StepDiscount:CloseDiscountUI");
        }

        GameLogic.Singleton.ChangeGameFailedState(TGameFailReason.QuitBySelf);

        Timer.AddDelayFunc(2.3f, () =>
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                UILoading.ShowLoading(() =>
                {
                    GameState.Instance.PopUpChallengeStageUI(true);
                    Timer.AddDelayFunc(0.3f, () =>
                    {
                        UILoading.HideLoading(null);
                    });
                });
            }
            else
            {
                // Static, so the count lasts across stages; it goes up before the checks below
                // read it.
                m_failedCount++;
                // The persistent "FirstFailed" flag makes the device's first failure offer
                // "Failed1". On later failures, counts of 3 and above offer "Failed3". When a bag
                // pops, the retry UI comes through cb and UIRetry.SkipAd is set; when none pops,
                // retry shows at once.
                if (DB.GetInt("FirstFailed") == 0)
                {
                    DB.SetInt("FirstFailed", 1);
                    System.Action cb = () =>
                    {
                        GameState.Instance.PopUpRetryUI(true);
                    };
                    if (!UIGift.PopFailedGiftBag("Failed1", cb))
                    {
                        GameState.Instance.PopUpRetryUI(true);
                    }
                    else
                    {
                        UIRetry.SkipAd = true;
                    }
                }
                else if (m_failedCount >= 3)
                {
                    System.Action cb = () =>
                    {
                        GameState.Instance.PopUpRetryUI(true);
                    };
                    if (!UIGift.PopFailedGiftBag("Failed3", cb))
                    {
                        GameState.Instance.PopUpRetryUI(true);
                    }
                    else
                    {
                        UIRetry.SkipAd = true;
                    }
                }
                else
                {
                    GameState.Instance.PopUpRetryUI(true);
                }
            }
        });
    }
    #region Reward

    /// <summary>
    /// Hides the panel and map first. The bomb-time pack applies its reward at once. Step packs add
    /// one to m_useItemTime, remove the blur, and apply the reward only when the add-step animation
    /// calls back.
    /// </summary>
    private void Add5StepAndResumeGame()
    {
        m_panel.gameObject.SetActive(false);
        if (m_map != null)
        {
            m_map.Visible = false;
        }

        if (m_needToBuyItemPack == PurchasedItemPack.ItemAfterGame_PlusBombTime)
        {
            _Add5StepAndResumeGame();
            return;
        }
        m_useItemTime++;
        
        CameraEffectManager.Singleton.EndBlurRapid();

        var itemPack = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].items;
        for (int i = 0; i < itemPack.Items.Count; i++)
        {
            string str = itemPack.Items[i].ItemId.ToString();
            // StartsWith matches ItemAfterGame_PlusStep as well as the PlusStep10 and PlusStep20
            // names; that name is passed to the animation.
            if (str.StartsWith(PurchasedItem.ItemAfterGame_PlusStep.ToString()))
            {
                GameHead.Instance.Progress.PlayAddStepAnim(str, _Add5StepAndResumeGame);
                break;
            }
        }
    }

    /// <summary>
    /// Grants every item in the pack and records each id in the stage statistics. Step items add
    /// their base count plus the tree bonus (PlusStep10 with a bonus of 2 adds 12). Bomb time adds
    /// 5 countdown steps, and the two pre-game items are used directly.
    /// </summary>
    private void _Add5StepAndResumeGame()
    {
        AudioController.Play("5MoreStep");

        var itemPack = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].items;
        int stepAdd = TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.PlusAddStep);
        for (int i = 0; i < itemPack.Items.Count; ++i)
        {
            PurchasedItem id = itemPack.Items[i].ItemId;
            switch (id)
            {
                case PurchasedItem.ItemAfterGame_PlusStep:
                    GameLogic.Singleton.AddStep(5 + stepAdd);
                    break;
                case PurchasedItem.ItemAfterGame_PlusStep10:
                    GameLogic.Singleton.AddStep(10 + stepAdd);
                    break;
                case PurchasedItem.ItemAfterGame_PlusStep20:
                    GameLogic.Singleton.AddStep(20 + stepAdd);
                    break;
                case PurchasedItem.ItemAfterGame_PlusBombTime:
                    GameLogic.Singleton.AddTimeBombCountDownStep(5);
                    break;
                case PurchasedItem.ItemPreGame_AddBomb:
                case PurchasedItem.ItemPreGame_AddEatColor:
                    GameLogic.Singleton.UsePreGameItem(id);
                    break;
            }

            LocalUser.Current.GameStatistics.GetStageStatistics().UserItem(id);
        }

        // When both steps and the bomb ran out, the bomb continue fixes only the bomb. The fail
        // reason becomes StepLimit and RefreshBoard reopens the window to offer steps. Otherwise
        // popups close and play resumes.
        if (m_failReason == TGameFailReason.StepLimitAndTimeBombIsBombed)
        {
            GameLogic.Singleton.SetGameFailReason(TGameFailReason.StepLimit);
            m_failReason = TGameFailReason.StepLimit;
            RefreshBoard();
        }
        else
        {
            HudManager.Instance.ImmediateUpdateCoinPetPoint();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);

            GameLogic.Singleton.UpdateTimeBombCountDown();
            UpdateAfterAdd5Step();
        }
    }

    /// <summary>
    /// Clears the fail reason, refreshes the step display and returns the flow to playing. A boss's
    /// LastStateChangeLeftStep gets a fixed 5, whichever pack was used.
    /// </summary>
    public static void UpdateAfterAdd5Step()
    {
        GameLogic.Singleton.SetGameFailReason(TGameFailReason.None);
        GameHead.Instance.Progress.OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);

        GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);

        if (GameLogic.Singleton.PlayingStageData.Boss != null)
        {
            GameLogic.Singleton.PlayingStageData.Boss.LastStateChangeLeftStep += 5;
        }
    }

    /// <summary>
    /// The starter pack is gift bag 0; CartType tags the purchase as coming from this window.
    /// </summary>
    private void OnPlayWithBuy1()
    {
        PaymentManager.GetInstance().CartType = "UIGameEnd";
        PaymentManager.GetInstance().BuyGiftBag(0, ProcessBuyGiftBag);
    }

    /// <summary>
    /// Grants the bag's rewards, logging gold to analytics, then spends one of the granted step
    /// items to continue. The continue waits 0.01 s, then hides the boards and refreshes the bottom
    /// item buttons. The bought count is saved and uploaded whether or not that item could be
    /// spent.
    /// </summary>
    private void ProcessBuyGiftBag()
    {
        var pack = CapsConfig.GiftBags.Find(p => p.Id == 0);
        for (int i = 0; i < pack.Rewards.Items.Count; i++)
        {
            var reward = pack.Rewards.Items[i];
            if (reward.Type == GameRewardType.Gold)
            {
                GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins",
                    reward.Value, "Purchase", pack.Name);
                PaymentManager.GetInstance().AddCoins(reward.Value, true);
            }
            if (reward.Type == GameRewardType.PetPoint)
            {
                PetManager.Singleton.AddPetPoint(reward.Value);
            }
            if (reward.Type == GameRewardType.Item)
            {
                GameUserItemManager.Instance.AddItem(reward.ItemId, reward.Value, reward.TimeLimit);
            }
        }

        if (GameUserItemManager.Instance.UseItem(PurchasedItem.ItemAfterGame_PlusStep, 1))
        {
            Timer.AddDelayFunc(0.01f, () =>
            {
                this.m_buy1Board.gameObject.SetActive(false);
                this.m_panel.gameObject.SetActive(false);
                Add5StepAndResumeGame();

                UIGameBottom gameBottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                if (gameBottom.Visible)
                {
                    gameBottom.UpdateItemButtons();
                }
            });
        }
        // Refresh offers the starter pack only while HasBuyGiftBags[0] is 0, so this stops it
        // being offered again.
        LocalUser.Current.HasBuyGiftBags[pack.Id]++;
        DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
        CloudLoginManager.Instance.UploadUserData();
    }

    /// <summary>
    /// A step-limit fail spends a step item, and both bomb reasons spend a bomb-time item; nothing
    /// happens if UseItem fails.
    /// </summary>
    private void OnPlayUseItem()
    {
        PurchasedItem itemId = m_failReason == TGameFailReason.StepLimit ? PurchasedItem.ItemAfterGame_PlusStep :
            PurchasedItem.ItemAfterGame_PlusBombTime;

        if (GameUserItemManager.Instance.UseItem(itemId, 1))
        {
            Add5StepAndResumeGame();
        }
    }

    public static int m_failedCount = 0;

    /// <summary>
    /// Charges the discounted price. A zero price skips ConsumeCoins, and a failed charge opens the
    /// coin store. Example: a 60-coin pack with a discount of 15 charges 45.
    /// </summary>
    private void OnPlayWatchVideo()
    {
        var needCost = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].Coin;
        if (needCost - m_reducePlusStepCoin == 0 || PaymentManager.GetInstance().ConsumeCoins(needCost - m_reducePlusStepCoin))
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("StepDiscount:BuyStepWithDiscount");
            }
            Add5StepAndResumeGame();
            LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame += 1;
        }
        else
        {
            GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
        }
    }

    /// <summary>
    /// Rolls the discount by the player's coin bracket, with larger discounts at lower balances. A
    /// spin of 0–98 picks the tier, and integer Random.Range excludes its maximum. Example: 40
    /// coins and spin 25 fall in the under-50 bracket with 10 &lt;= 25 &lt; 40, so the discount is
    /// 20–39.
    /// </summary>
    private void RandWatchVideoReward()
    {
        var needCoins = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].Coin;
        var currentCoin = LocalUser.Current.Coins;

        int spinValue = Random.Range(0, 99);

        if (currentCoin < 30)
        {
            if (spinValue < 15)
            {
                m_reducePlusStepCoin = needCoins;       // 0
            }
            else if (spinValue < 75)
            {
                m_reducePlusStepCoin = Random.Range(50, 70);
            }
            else
            {
                m_reducePlusStepCoin = Random.Range(30, 50);
            }
        }
        else if (currentCoin < 50)
        {
            if (spinValue < 10)
            {
                m_reducePlusStepCoin = needCoins;       // 0
            }
            else if (spinValue < 40)
            {
                m_reducePlusStepCoin = Random.Range(20, 40);
            }
            else
            {
                m_reducePlusStepCoin = Random.Range(30, 60);
            }
        }
        else if (currentCoin < 100)
        {
            if (spinValue < 10)
            {
                m_reducePlusStepCoin = needCoins;       // 0
            }
            else if (spinValue < 60)
            {
                m_reducePlusStepCoin = Random.Range(20, 50);
            }
            else
            {
                m_reducePlusStepCoin = Random.Range(10, 30);
            }
        }
        else if (currentCoin < 200)
        {
            if (spinValue < 3)
            {
                m_reducePlusStepCoin = needCoins;       // 0
            }
            else if (spinValue < 63)
            {
                m_reducePlusStepCoin = Random.Range(5, 15);
            }
            else if (spinValue < 93)
            {
                m_reducePlusStepCoin = Random.Range(15, 30);
            }
            else
            {
                m_reducePlusStepCoin = Random.Range(30, 50);
            }
        }
        else
        {
            // Here only spin 0 makes the continue free, a 1 in 99 chance.
            if (spinValue < 1)
            {
                m_reducePlusStepCoin = needCoins;       // 0
            }
            else if (spinValue < 61)
            {
                m_reducePlusStepCoin = Random.Range(5, 15);
            }
            else if (spinValue < 70)
            {
                m_reducePlusStepCoin = Random.Range(50, 60);
            }
            else
            {
                m_reducePlusStepCoin = Random.Range(15, 30);
            }
        }
    }

    /// <summary>
    /// The discount becomes visible only after the ad callback fires: the mode switches to
    /// VideoDiscount, the original and discounted prices are written, and the board is redrawn.
    /// </summary>
    private void OnWatchVideo()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Ads:GetDiscount");
        }
        GlobalVars.Ads.ShowGiftAd(() =>
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Ads:GetDiscount");
            }
            m_buyMode = BuyStepMode.VideoDiscount;
            var needCoins = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].Coin;
            var m_origin = m_playOnWithVideoBtn.transform.FindChild<UILabel>("OriginPrice");
            var m_discount = m_playOnWithVideoBtn.transform.FindChild<UILabel>("DiscountPrice");
            m_origin.text = needCoins.ToString();
            m_discount.text = (needCoins - m_reducePlusStepCoin).ToString();
            _RefreshBoard();
        });
    }

    /// <summary>
    /// Charges the full pack price; nothing happens if the charge fails. After continuing, it
    /// reports analytics. GA events go to either a stage-based or a challenge-based group, and TD
    /// item events get a "Challenge_" prefix in challenge mode.
    /// </summary>
    private void OnPlayWithCoin()
    {
        int needCost = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack].Coin;
        if (PaymentManager.GetInstance().ConsumeCoins(needCost))
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                ChallengeManager.CostCoinsInChallenge += needCost;
            }
            AudioController.Play("Purchase");
            Add5StepAndResumeGame();

            if (GameEnviroment.Instance.EnableGA)
            {
                if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge)
                {
                    // Example: stage 12 gives "12Stage".
                    string stageName = string.Format("{0}Stage", GlobalVars.CurStageNum);
                    GA_Wrapper.AddDesignEvent("BuyItemByItem:" + m_needToBuyItemPack.ToString(), needCost);
                    GA_Wrapper.AddDesignEvent("BuyItemByStage:" + stageName, needCost);
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Coins",
                        needCost, "Game", m_needToBuyItemPack.ToString());
                }
                else
                {
                    GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + m_needToBuyItemPack.ToString(), needCost);
                    GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), needCost);
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Coins",
                        needCost, "Challenge", m_needToBuyItemPack.ToString());
                }
            }
            if (GameEnviroment.Instance.EnableTD)
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    TDGAItem.OnPurchase("Challenge_" + m_needToBuyItemPack.ToString(), 1, needCost);
                    TDGAItem.OnUse("Challenge_" + m_needToBuyItemPack.ToString(), 1);
                }
                else
                {
                    TDGAItem.OnPurchase(m_needToBuyItemPack.ToString(), 1, needCost);
                    TDGAItem.OnUse(m_needToBuyItemPack.ToString(), 1);
                }
            }
        }
    }

    /// <summary>
    /// Asks for SMS payment first and continues only from the purchase callback.
    /// </summary>
    private void OnPlayWithPay()
    {
        PaymentManager.GetInstance().CartType = "UIGameEnd";
        PaymentManager.GetInstance().PaymentPriority = PayPriority.SmsFirst;
        GameItemPack gameItemPack = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack];
        PaymentManager.GetInstance().BuyItem(gameItemPack.PayIndex, () =>
        {
            Add5StepAndResumeGame();
        });
    }

    private void UseItemPack(PurchasedItemPack pack)
    {
    }

    #endregion
}
