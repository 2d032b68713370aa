/*
 * Collects a phone number twice and uploads it with a fare amount through CloudStore, in one of
 * two modes set by the static Show call: a phone-fare exchange or a mission reward. Show stores
 * the amount and mode before the window pops up, and OnShow picks the matching refresh routine.
 * Every edit of either field runs OnInput, which decides whether Confirm is enabled. OnConfirm
 * locks both buttons and starts the upload. The success callback records completion locally and in
 * user data, and NeedInternet unlocks the buttons after a failed request.
 */
using UnityEngine;
using System;
using LitJson;

public class UIActivityPhoneFareExchange : UIWindow 
{
    private UIButton m_confirmBtn;
    private UIButton m_cancleBtn;
    private UIInput m_phoneNum1;
    private UIInput m_phoneNum2;
    private UILabel m_notFinish1;
    private UILabel m_notFinish2;
    private UILabel m_state;
    private UILabel m_phoneFareTotal;
    private UILabel m_notFinishHint1;
    private UILabel m_notFinishHint2;
    private UILabel m_phoneFareTotalHint;
    private Transform m_phoneFareExchangeHint;
    /// <summary>
    /// Fare amount passed to Show. It is shown in the total label and sent unchanged with the
    /// upload.
    /// </summary>
    private int m_money;
    /// <summary>
    /// True in mission-reward mode. It chooses the refresh routine, the Cancel target, the success
    /// callback and whether the exchange hint is visible.
    /// </summary>
    private bool m_isMission;
    public override void OnCreate()
    {
        base.OnCreate();
        m_confirmBtn = GetChildComponent<UIButton>("ConfirmBtn");
        m_cancleBtn = GetChildComponent<UIButton>("CancelBtn");
        m_phoneNum1 = GetChildComponent<UIInput>("PhoneNum1");
        m_phoneNum2 = GetChildComponent<UIInput>("PhoneNum2");
        m_notFinish1 = GetChildComponent<UILabel>("NotFinish1");
        m_notFinish2 = GetChildComponent<UILabel>("NotFinish2");
        m_state = GetChildComponent<UILabel>("StateTxt");
        m_phoneFareTotal = GetChildComponent<UILabel>("PhoneFareTotal");
        m_phoneFareExchangeHint = GetChildComponent<Transform>("PhoneFareExchangeHint");
        m_notFinishHint1 = m_phoneNum1.transform.FindChild<UILabel>("NotFinish1");
        m_notFinishHint2 = m_phoneNum2.transform.FindChild<UILabel>("NotFinish2");
        m_phoneFareTotalHint = m_phoneFareTotal.transform.FindChild<UILabel>("PhoneFareTotalHint");
        // Cancel returns to the window that matches the current mode: the mission window, or the
        // phone-fare window.
        AddChildComponentMouseClick("CancelBtn", delegate
                                                {
                                                    if(m_isMission)
                                                        Match3Application.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIActivityMission>());
                                                    else
                                                        Match3Application.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIActivityPhoneFare>());

                                                });
        AddChildComponentMouseClick("ConfirmBtn", OnConfirm);
        // Set replaces any earlier onChange handlers, so each field calls only OnInput and the
        // check runs again on every edit of either field.
        EventDelegate.Set(m_phoneNum1.onChange, OnInput);
        EventDelegate.Set(m_phoneNum2.onChange, OnInput);
    }

    public override void OnShow()
    {
        base.OnShow();
        if(m_isMission)
            RefreshMission();
        else
            RefreshPhoneFareExchange();

        // This runs after the refresh, so even when OnInput has just accepted the fields, Confirm
        // starts disabled and turns on only after the next edit raises onChange.
        m_confirmBtn.isEnabled = false;
        m_cancleBtn.isEnabled = true;
        m_phoneFareTotal.text = m_money.ToString();
        m_phoneFareExchangeHint.gameObject.SetActive(!m_isMission);
    }

    /// <summary>
    /// Mission mode clears the per-field hints and changes the total caption. It leaves the fields,
    /// the not-finished labels and the state text as they were.
    /// </summary>
    void RefreshMission()
    {
        m_notFinishHint1.text = string.Empty;
        m_notFinishHint2.text = string.Empty;
        m_phoneFareTotalHint.text = Localization.Get("UIActivityPhoneFareExchangeGet");
    }

    void RefreshPhoneFareExchange()
    {
        m_notFinishHint1.text = Localization.Get("UIActivityPhoneFareExchangeInputHint");
        m_notFinishHint2.text = Localization.Get("UIActivityPhoneFareExchangeInputHint");
        m_phoneFareTotalHint.text = Localization.Get("UIActivityPhoneFareExchangeTotal");
        // Entry opens only once the stored progress has reached the number of phone-fare
        // activities. Before that, both fields are disabled and the not-finished labels cover
        // them. With 5 activities, a progress of 3 takes the else branch, while 5, or the 9999
        // written after a successful exchange, takes this one.
        if(LocalUser.Current.ActivityPhoneFareProgress >= ActivityManager.Singleton.PhoneFareActivities.Count)
        {
            m_state.text = Localization.Get("UIActivityPhoneFareNumInput");
            m_phoneNum1.enabled = true;
            m_phoneNum2.enabled = true;
            m_notFinish1.gameObject.SetActive(false);
            m_notFinish2.gameObject.SetActive(false);
            OnInput();
        }
        else
        {
            m_state.text = string.Empty;
            m_phoneNum1.enabled = false;
            m_phoneNum2.enabled = false;
            m_notFinish1.gameObject.SetActive(true);
            m_notFinish2.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The checks run in order and the first failure sets the state text: mismatch first, then
    /// format. A value passes when both fields are equal, exactly 11 characters long and start with
    /// "1". For example, "12345" typed in both fields is equal but fails the length check and shows
    /// the invalid text.
    /// </summary>
    void OnInput()
    {
        if(!m_phoneNum1.value.Equals(m_phoneNum2.value))
        {
            m_confirmBtn.isEnabled = false;
            m_state.text = Localization.Get("UIActivityPhoneFareNumNotSame");
        }
        else if(m_phoneNum1.value.Length != 11 || !m_phoneNum1.value.StartsWith("1"))
        {
            m_confirmBtn.isEnabled = false;
            m_state.text = Localization.Get("UIActivityPhoneFareNumInvalid");
        }
        else
        {
            m_confirmBtn.isEnabled = true;
            m_state.text = string.Empty;
        }
    }

    /// <summary>
    /// Both buttons stay disabled while the upload is pending. This blocks double submission and
    /// backing out mid-request. NeedInternet re-enables them on failure, and OnShow re-enables Cancel.
    /// </summary>
    void OnConfirm()
    {
        m_confirmBtn.isEnabled = false;
        m_cancleBtn.isEnabled = false;
        if(m_isMission)
            MissionReward();
        else
            PhoneFareExchange();
    }

    void PhoneFareExchange()
    {
        CloudStore.Instance.UploadPhoneFareReward(m_phoneNum1.value, m_money, delegate
                                                                                                {
                                                                                                    // 9999 keeps progress at or above the activity count
                                                                                                    // checked in RefreshPhoneFareExchange for any list
                                                                                                    // of up to 9999 activities, so reopening shows the
                                                                                                    // entry state. The value is saved to DB and pushed
                                                                                                    // with the user data.
                                                                                                    LocalUser.Current.ActivityPhoneFareProgress = 9999;
                                                                                                    DB.SetInt("ActivityPhoneFareProgress", LocalUser.Current.ActivityPhoneFareProgress);
                                                                                                    CloudLoginManager.Instance.UploadUserData(null, null);
                                                                                                    // The game-state popup closes only after the player
                                                                                                    // dismisses the reward message.
                                                                                                    UIMessageBox.Show(Localization.Get("ActivityPhoneFareReward"), false, delegate
                                                                                                                                                                          {
                                                                                                                                                                              Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true);
                                                                                                                                                                          },"UIMessageTitle");
                                                                                                }, 
                                                NeedInternet);
    }

    void MissionReward()
    {
        CloudStore.Instance.UploadPhoneFareReward(m_phoneNum1.value, m_money, delegate
        {
            // Unlike the exchange path, the window closes at once with no message, and the reward
            // is then marked as claimed in memory and in DB.
            LoginState.Instance.ClosePopUpWindow(true);
            LocalUser.Current.ActivityMissionGet = 1;
            DB.SetInt("ActivityMissionGet", 1);
            CloudLoginManager.Instance.UploadUserData(null, null);
        }, NeedInternet);
    }

    /// <summary>
    /// Failure handler for both upload paths. It shows a short notice and re-enables both buttons
    /// so the player can retry or leave.
    /// </summary>
    void NeedInternet()
    {
        InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"), 1.5f);
        m_confirmBtn.isEnabled = true;
        m_cancleBtn.isEnabled = true;
    }

    public static void Show(bool isMisson, int money)
    {
        // The window instance comes from the manager, and both fields are set before the popup
        // because OnShow reads them.
        UIActivityPhoneFareExchange mPhoneFareExchange = UIWindowManager.Singleton.GetUIWindow<UIActivityPhoneFareExchange>();
        mPhoneFareExchange.m_money = money;
        mPhoneFareExchange.m_isMission = isMisson;
        LoginState.Instance.PopUpWindow(mPhoneFareExchange);
    }
}
