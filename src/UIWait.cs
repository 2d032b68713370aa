using System;

/// <summary>
/// "Please wait" while the server or a purchase answers. StartWait opens it over the current
/// popup of the state, StartWaitWithoutPop just shows it; EndWait and EndWaitWithoutPop take it
/// away. A wait still open after its time-out ends by itself and its time-out callback runs.
/// </summary>
[UIWindow(UIWindowType.POPUP, "UIWait", UIUIInitMode.InitOnUse, UIUIMemoryMode.Reserve, UIWindowStackMode.Stack)]
public class UIWait : UIWindow
{
    private UILabel m_message;
    private bool m_waiting;
    private bool m_asPopUp;
    private int m_waitCount;
    private Action m_onEnded;

    public override void OnCreate()
    {
        base.OnCreate();
        m_message = GetChildComponent<UILabel>("MessageText");
    }

    /// <summary>
    /// Opens the wait over the current popup with message for at most timeOut seconds.
    /// </summary>
    public void StartWait(float timeOut, string message, Action onTimeOut)
    {
        Begin(timeOut, message, onTimeOut, true);
        m_onEnded = null;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
    }

    /// <summary>
    /// Shows the wait without making it a popup; onEnded runs when it ends, by EndWaitWithoutPop
    /// or by its time-out.
    /// </summary>
    public void StartWaitWithoutPop(float timeOut, string message, Action onTimeOut, Action onEnded)
    {
        Begin(timeOut, message, onTimeOut, false);
        m_onEnded = onEnded;
        ShowWindow();
    }

    private void Begin(float timeOut, string message, Action onTimeOut, bool asPopUp)
    {
        m_waiting = true;
        m_asPopUp = asPopUp;
        m_message.text = message;
        m_waitCount++;
        int waitCount = m_waitCount;
        Timer.AddDelayFunc(timeOut, () =>
        {
            if (m_waiting && m_waitCount == waitCount)
            {
                End();
                if (onTimeOut != null)
                {
                    onTimeOut();
                }
            }
        });
    }

    public void EndWait()
    {
        if (m_waiting && m_asPopUp)
        {
            End();
        }
    }

    public void EndWaitWithoutPop()
    {
        if (m_waiting && !m_asPopUp)
        {
            End();
        }
    }

    private void End()
    {
        m_waiting = false;
        State state = BaseApplication.BaseSingleton.mCurGameState;
        if (m_asPopUp && state.GetPopUpWindow() == this)
        {
            state.ClosePopUpWindow(true, false);
        }
        else
        {
            HideWindow(true);
        }
        Action onEnded = m_onEnded;
        m_onEnded = null;
        if (onEnded != null)
        {
            onEnded();
        }
    }
}
