/*
 * Shows a waiting window that holds one callback while the cloud login connects. On a login
 * success seen while visible, the callback runs once and the window hides; hiding by any route,
 * including the close button, drops the callback without running it.
 */
using UnityEngine;

public class UIConnectWaitting : UIWindow
{
    System.Action m_callback;

    public override void OnCreate()
    {
        base.OnCreate();
        CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
        AddChildComponentMouseClick("CloseBtn", delegate()
        {
            HideWindow(true);
        });
    }

    void Instance_OnLoginStateChange(KiiLoginState state)
    {
        if (!Visible)
            return;

        if (state == KiiLoginState.LoginSuccess)
        {
            if (m_callback != null)
                m_callback();
            m_callback = null;
            HideWindow(true);
        }
    }

    public void ShowConnecting(System.Action callback)
    {
        m_callback = callback;
        ShowWindow();
    }
    public override void OnHide()
    {
        base.OnHide();
        m_callback = null;
    }
}
