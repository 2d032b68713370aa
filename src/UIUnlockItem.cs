/*
 * Shows a popup for one unlocked item taken from the first entry of a GameRewards set by
 * SetRewards. The count, a localized message and the item sprite come from that entry. OK plays a
 * flying-reward animation and then closes; Cancel closes at once. Closing pops the window and
 * reselects stage 0 on the map. OnCloseWindow then uploads user data through the cloud-connect
 * window's callbacks.
 */
using UnityEngine;

public class UIUnlockItem : UIWindow {

    private UILabel m_msgLabel;
    private UILabel m_itemcount;
    private UIButton m_okBtn;
    private UIButton m_cancleBtn;
    private UISprite m_unlockItemImg;
    private GameRewards m_rewards;

    public override void OnCreate()
    {
        base.OnCreate();
        m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
        m_itemcount = GetChildComponent<UILabel>("UnlockitemCount");
        m_unlockItemImg = GetChildComponent<UISprite>("UnlockitemImg");
        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        m_cancleBtn = GetChildComponent<UIButton>("CancelBtn");
        AddChildComponentMouseClick("OKBtn", OnOk);
        AddChildComponentMouseClick("CancelBtn", OnClose);
    }

    /// <summary>
    /// Must be called before the window is shown, because OnShow reads Items[0] without a check.
    /// Any later items are ignored.
    /// </summary>
    public void SetRewards(GameRewards rewards)
    {
        m_rewards = rewards;
    }

    public override void OnShow()
    {
        base.OnShow();
        // The count text differs only in the case of the multiplication letter: lowercase for
        // Chinese, uppercase otherwise.
        if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
            m_itemcount.text = " x " + m_rewards.Items[0].Value;
        else
            m_itemcount.text = " X " + m_rewards.Items[0].Value;
        m_msgLabel.text = Localization.Get("UnlockItem" + (int)m_rewards.Items[0].ItemId);
        // The sprite name is the PurchasedItem enum member name of the item id, so the atlas
        // sprites must match those enum names.
        m_unlockItemImg.spriteName = System.Enum.GetName(typeof(PurchasedItem),m_rewards.Items[0].ItemId);
        AudioController.Play("UnLock");
        m_okBtn.isEnabled = true;
        m_cancleBtn.isEnabled = true;
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        var UIConnect = UIWindowManager.Singleton.GetUIWindow<UICloudConnect>();
        CloudLoginManager.Instance.UploadUserData(UIConnect.UploadSuccess,UIConnect.UploadFailed);
    }

    private void OnOk()
    {
        // Both buttons stay off during the fly animation so it cannot be started twice or cut off
        // by Cancel. OnShow turns them back on.
        m_okBtn.isEnabled = false;
        m_cancleBtn.isEnabled = false;
        // OnClose is passed as the completion callback, so the popup closes only after the rewards
        // finish flying.
        HudManager.Instance.PlayFlyRewards(m_rewards, m_unlockItemImg.transform,OnClose,0.6f);
    }

    private void OnClose()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        MapController.Instance.OnStageClicked(0);
    }
}
