/*
 * Shows the reward items of one lucky-draw gift and claims it. Show stores the gift index on the
 * window and pops it up. OnCreate binds one slot per gift item, and OnShow fills the slots and the
 * title. The confirm button claims the gift through ActivityManager and closes the popup when the
 * claim's callback runs.
 */
using UnityEngine;

public class UIActivityDrawGift : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();

        m_title = GetChildComponent<UILabel>("Title");
        m_confirmBtn = GetChildComponent<UIButton>("ConfirmBtn");

        var gift = ActivityManager.Singleton.GetLuckyDrawGiftData()[m_index];
        // Slot count comes from the gift at m_index when the window is created. Children must be
        // named Item1, Item2 and so on.
        m_items = new Transform[gift.rewards.Items.Count];
        for (int i = 0; i < gift.rewards.Items.Count; ++i)
        {
            m_items[i] = GetChildComponent<Transform>("Item" + (i + 1));
        }

        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            // Disabled here and re-enabled only in OnShow, so repeat clicks don't send the claim
            // twice.
            m_confirmBtn.isEnabled = false;
            ActivityManager.Singleton.GetLuckyDrawGift(m_index, m_items, () =>
            {
              LoginState.Instance.ClosePopUpWindow(true, false);
            });
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        m_confirmBtn.isEnabled = true;

        var gift = ActivityManager.Singleton.GetLuckyDrawGiftData()[m_index];
        for (int i = 0; i < gift.rewards.Items.Count; ++i)
        {
            RefreshItem(m_items[i], gift.rewards.Items[i], string.Empty);
        }

        // Inserts the gift's time value into the localized title format.
        m_title.text = string.Format(Localization.Get("UIActivityLuckyDrawGiftTitle"), gift.time);
    }

    public static void Show(int index)
    {
        UIActivityDrawGift window = UIWindowManager.Singleton.GetUIWindow<UIActivityDrawGift>();
        window.m_index = index;

        LoginState.Instance.PopUpSubWindow(window);
    }

    void RefreshItem(Transform trans,GameRewards.RewardValue rewardvalue, string path)
    {
        UniIcon icon = trans.FindChild<UniIcon>("Icon");
        // Icons are set only for gold, pet points and items; other types keep the previous icon.
        // The count always shows Value.
        if (rewardvalue.Type == GameRewardType.Gold)
        {
            icon.SetIcon("UIBoard:Coin", false);
        }

        if (rewardvalue.Type == GameRewardType.PetPoint)
        {
            icon.SetIcon("UIBoard:BigPetPoint", false);
        }

        if (rewardvalue.Type == GameRewardType.Item)
        {
            icon.SetIcon("UISingle:" + rewardvalue.ItemId.ToString(), false);
        }

        NumberDrawer count = trans.FindChild<NumberDrawer>("Count");
        Transform limitTimeImg = trans.FindChild("LimitTimeImg");
        limitTimeImg.gameObject.SetActive(rewardvalue.TimeLimit > 0);
        count.SetNumberRapid(rewardvalue.Value);
    }

    private UILabel m_title;
    private UIButton m_confirmBtn;
    private Transform[] m_items;

    private int m_index;
}
