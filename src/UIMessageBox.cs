using System;
using UnityEngine;

/// <summary>
/// A message popup of the current state. Show has one OK button: the box closes, then the OK
/// callback runs. ShowConfirm has a cancel and an OK button, placed as MessageMode says (reset
/// after each box): the button's callback runs, and the box closes after it unless the callback
/// closed or replaced it. As a sub window the box goes back to the popup it opened over.
/// </summary>
public class UIMessageBox : UIWindow
{
    public enum ButtonMode
    {
        LeftOK_RightCancel,
        LeftCancel_RightOK,
    }

    private const string DefaultTitle = "UIMessageTitle";

    /// <summary>
    /// Where the next confirm box puts its buttons.
    /// </summary>
    public static ButtonMode MessageMode = ButtonMode.LeftOK_RightCancel;

    private UILabel m_title;
    private UILabel m_message;
    private UILabel m_leftText;
    private UILabel m_rightText;
    private Action m_onOK;
    private Action m_onLeft;
    private Action m_onRight;

    public override void OnCreate()
    {
        base.OnCreate();
        m_title = GetChildComponent<UILabel>("TitleText");
        m_message = GetChildComponent<UILabel>("MessageText");
        m_leftText = GetChildComponent<Transform>("LeftBtn").FindComponent<UILabel>("Label");
        m_rightText = GetChildComponent<Transform>("RightBtn").FindComponent<UILabel>("Label");
        AddChildComponentMouseClick("OKBtn", OnOK);
        AddChildComponentMouseClick("LeftBtn", () => OnConfirmButton(m_onLeft));
        AddChildComponentMouseClick("RightBtn", () => OnConfirmButton(m_onRight));
    }

    /// <summary>
    /// A box with message and one OK button. title is a text key.
    /// </summary>
    public static void Show(string message, bool bSubWindow = true, Action onOK = null, string title = DefaultTitle)
    {
        UIMessageBox box = UIWindowManager.Singleton.GetUIWindow<UIMessageBox>();
        box.SetTexts(message, title, true);
        box.m_onOK = onOK;
        box.m_onLeft = null;
        box.m_onRight = null;
        box.Pop(bSubWindow);
    }

    /// <summary>
    /// A box with message, a cancel and an OK button. Empty button texts stand for "Cancel" and
    /// "Confirm"; title is a text key.
    /// </summary>
    public static void ShowConfirm(string message, bool bSubWindow, Action onCancel, Action onOK, string cancelText = "", string okText = "", string title = DefaultTitle)
    {
        UIMessageBox box = UIWindowManager.Singleton.GetUIWindow<UIMessageBox>();
        box.SetTexts(message, title, false);
        string cancel = string.IsNullOrEmpty(cancelText) ? Localization.Get("Cancel") : cancelText;
        string ok = string.IsNullOrEmpty(okText) ? Localization.Get("Confirm") : okText;
        box.m_onOK = null;
        if (MessageMode == ButtonMode.LeftCancel_RightOK)
        {
            box.m_onLeft = onCancel;
            box.m_onRight = onOK;
            box.m_leftText.text = cancel;
            box.m_rightText.text = ok;
        }
        else
        {
            box.m_onLeft = onOK;
            box.m_onRight = onCancel;
            box.m_leftText.text = ok;
            box.m_rightText.text = cancel;
        }
        MessageMode = ButtonMode.LeftOK_RightCancel;
        box.Pop(bSubWindow);
    }

    private void SetTexts(string message, string title, bool single)
    {
        m_title.text = Localization.Get(title);
        m_message.text = message;
        GetChildComponent<UIButton>("OKBtn").gameObject.SetActive(single);
        GetChildComponent<UIButton>("LeftBtn").gameObject.SetActive(!single);
        GetChildComponent<UIButton>("RightBtn").gameObject.SetActive(!single);
    }

    private void Pop(bool bSubWindow)
    {
        if (bSubWindow)
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
        }
    }

    private void OnOK()
    {
        AudioController.Play("Button");
        Action onOK = m_onOK;
        m_onOK = null;
        Close();
        if (onOK != null)
        {
            onOK();
        }
    }

    private void OnConfirmButton(Action callback)
    {
        AudioController.Play("Button");
        m_onLeft = null;
        m_onRight = null;
        if (callback != null)
        {
            callback();
        }
        Close();
    }

    /// <summary>
    /// Closes the box if it is still the state's popup; otherwise only hides it.
    /// </summary>
    private void Close()
    {
        State state = BaseApplication.BaseSingleton.mCurGameState;
        if (state.GetPopUpWindow() == this)
        {
            state.ClosePopUpWindow(true, false);
        }
        else
        {
            HideWindow(true);
        }
    }
}
