using UnityEngine;

/// <summary>
/// The VIP's reward of the day: the rewards of today's row of the VIP rewards table and the VIP
/// days left. Once a day the rewards can be taken: they fly to the HUD and the window closes.
/// </summary>
public class UIVipRewards : UIWindow
{
    private const int RewardSlots = 4;

    private UILabel m_daysText;
    private UIButton m_getBtn;
    private Transform[] m_slots = new Transform[RewardSlots];

    public override void OnCreate()
    {
        base.OnCreate();
        m_daysText = GetChildComponent<UILabel>("DaysText");
        m_getBtn = GetChildComponent<UIButton>("GetBtn");
        for (int i = 0; i < RewardSlots; i++)
        {
            m_slots[i] = GetChildComponent<Transform>("Reward" + (i + 1));
        }
        AddChildComponentMouseClick("GetBtn", OnGetClicked);
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            AudioController.Play("Button");
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }

    /// <summary>
    /// Today as the VIP claim day is kept: two-digit year * 10000 + month * 100 + day.
    /// </summary>
    private static int Today()
    {
        return GlobalVars.ServerTime.Year % 100 * 10000 + GlobalVars.ServerTime.Month * 100 + GlobalVars.ServerTime.Day;
    }

    /// <summary>
    /// Today's rewards: the row of the day the VIP is at.
    /// </summary>
    private static GameRewards TodayRewards()
    {
        int days = CapsConfig.Instance.VipRewardsMap.Count;
        return CapsConfig.Instance.VipRewardsMap[days - 1 - LocalUser.Current.GetVipDays()];
    }

    public override void OnShow()
    {
        base.OnShow();
        m_daysText.text = (LocalUser.Current.GetVipDays() + 1).ToString();
        GameRewards rewards = TodayRewards();
        for (int i = 0; i < RewardSlots; i++)
        {
            m_slots[i].gameObject.SetActive(i < rewards.Items.Count);
            if (i < rewards.Items.Count)
            {
                UIMission.RefreshReward(m_slots[i], rewards.Items[i]);
            }
        }
        m_getBtn.isEnabled = LocalUser.Current.VipGetRewardDay != Today();
    }

    private void OnGetClicked()
    {
        if (LocalUser.Current.GetVipDays() < 0 || LocalUser.Current.VipGetRewardDay == Today())
        {
            return;
        }
        AudioController.Play("Button");
        m_getBtn.isEnabled = false;
        LocalUser.Current.VipGetRewardDay = Today();
        LocalUser.Current.VipRewardedDay++;
        DB.SetInt("VipGetRewardDay", LocalUser.Current.VipGetRewardDay);
        DB.SetInt("VipRewardedDay", LocalUser.Current.VipRewardedDay);
        HudManager.Instance.PlayFlyRewards(TodayRewards(), m_slots, () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }
}
