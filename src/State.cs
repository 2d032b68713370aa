using System.Collections.Generic;

/// <summary>
/// A state of the app (BaseApplication.ChangeState): entered and left as a whole, updated every
/// frame while current, and owning the popup windows shown in it. One popup is current; a sub
/// window opens over it and keeps it open underneath, so closing the sub window goes back to it.
/// A popup that hid itself counts as closed.
/// </summary>
public class State
{
    private UIWindow m_popUpWindow;
    private List<UIWindow> m_underWindows = new List<UIWindow>();

    /// <summary>
    /// Entering the state starts without popups.
    /// </summary>
    public virtual void OnEnter()
    {
        ClosePopUpWindow(false, true);
    }

    /// <summary>
    /// Leaving the state closes its popups.
    /// </summary>
    public virtual void OnExit()
    {
        ClosePopUpWindow(false, true);
    }

    /// <summary>
    /// Every frame: drops the popups that hid themselves.
    /// </summary>
    public virtual void DoUpdate()
    {
        DropHiddenPopUps();
    }

    public virtual void DoFixedUpdate()
    {
        DropHiddenPopUps();
    }

    /// <summary>
    /// What every state of the game runs each frame: the fly effects and the purchases that came back.
    /// </summary>
    protected void UpdateEffectsAndPurchases()
    {
        if (FlyEffectManager.Singleton != null)
        {
            FlyEffectManager.Singleton.Update();
        }
        PaymentManager.GetInstance().Update();
    }

    protected void FixedUpdateEffects()
    {
        if (FlyEffectManager.Singleton != null)
        {
            FlyEffectManager.Singleton.FixedUpdate();
        }
    }

    /// <summary>
    /// A new scene was loaded: the popups were part of the old one.
    /// </summary>
    public virtual void OnLoadLevel()
    {
        m_popUpWindow = null;
        m_underWindows.Clear();
    }

    /// <summary>
    /// The current popup, or null.
    /// </summary>
    public UIWindow GetPopUpWindow()
    {
        DropHiddenPopUps();
        return m_popUpWindow;
    }

    private void DropHiddenPopUps()
    {
        while (m_popUpWindow != null && !m_popUpWindow.Visible)
        {
            m_popUpWindow = TakeUnderWindow();
        }
    }

    private UIWindow TakeUnderWindow()
    {
        if (m_underWindows.Count == 0)
        {
            return null;
        }
        UIWindow window = m_underWindows[m_underWindows.Count - 1];
        m_underWindows.RemoveAt(m_underWindows.Count - 1);
        return window;
    }

    /// <summary>
    /// Shows window as the popup, closing the popups open before it. A window already open
    /// underneath becomes the popup again without being closed.
    /// </summary>
    public void PopUpWindow(UIWindow window)
    {
        DropHiddenPopUps();
        List<UIWindow> closing = new List<UIWindow>(m_underWindows);
        if (m_popUpWindow != null)
        {
            closing.Add(m_popUpWindow);
        }
        closing.Remove(window);
        m_underWindows.Clear();
        m_popUpWindow = window;
        window.ShowWindow();
        CloseWindows(closing, true);
    }

    /// <summary>
    /// Shows window over the current popup, which stays open and becomes the popup again when
    /// window is closed.
    /// </summary>
    public void PopUpSubWindow(UIWindow window)
    {
        DropHiddenPopUps();
        if (m_popUpWindow == window)
        {
            return;
        }
        m_underWindows.Remove(window);
        if (m_popUpWindow != null)
        {
            m_underWindows.Add(m_popUpWindow);
        }
        m_popUpWindow = window;
        window.ShowWindow();
    }

    /// <summary>
    /// Closes the current popup (fading when bShowEffect); the window under it becomes the popup
    /// and is shown again (its OnShow runs). With bCloseAll the windows under it close too.
    /// </summary>
    public void ClosePopUpWindow(bool bShowEffect = true, bool bCloseAll = false)
    {
        DropHiddenPopUps();
        List<UIWindow> closing = new List<UIWindow>();
        UIWindow under = null;
        if (m_popUpWindow != null)
        {
            closing.Add(m_popUpWindow);
        }
        if (bCloseAll)
        {
            for (int i = m_underWindows.Count - 1; i >= 0; i--)
            {
                closing.Add(m_underWindows[i]);
            }
            m_underWindows.Clear();
            m_popUpWindow = null;
        }
        else
        {
            m_popUpWindow = TakeUnderWindow();
            DropHiddenPopUps();
            under = m_popUpWindow;
        }
        CloseWindows(closing, bShowEffect);
        if (under != null && under == m_popUpWindow)
        {
            under.OnShow();
        }
    }

    /// <summary>
    /// Hides each window and tells it it was closed. A window may open another popup from
    /// OnCloseWindow.
    /// </summary>
    private static void CloseWindows(List<UIWindow> windows, bool bShowEffect)
    {
        foreach (UIWindow window in windows)
        {
            window.HideWindow(bShowEffect);
            window.OnCloseWindow();
        }
    }
}
