using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Where a window is in its show/hide cycle.
/// </summary>
public enum UIWindowStateEnum
{
    InActive,
    Showing,
    Show,
    Hiding,
}

/// <summary>
/// A window of the game: its object is the prefab from UIWindowAttribute's path (or "UIPerfab/"
/// and the class name), made under the anchor the window asks for and switched on and off by
/// ShowWindow and HideWindow. Subclasses fill in the hooks: OnCreate once the object exists, OnShow
/// and OnHide at each showing and hiding, OnUpdate every frame while shown, OnShowEffectPlayOver
/// and OnHideEffectPlayOver when the fade has ended, OnCloseWindow when the state closes it as its
/// popup. Windows are made through UIWindowManager.
/// </summary>
public class UIWindow
{
    /// <summary>
    /// The camera a window is seen through, which also picks the root it is made under.
    /// </summary>
    public enum WindowCamera
    {
        UICamera,
        GameCamera,
    }

    private const string PrefabRoot = "UIPerfab/";
    private const float EffectTime = 0.2f;

    private string m_prefabPath;
    private UIWindowType m_windowType = UIWindowType.POPUP;
    private UIUIMemoryMode m_memoryMode = UIUIMemoryMode.Reserve;
    private UIWindowStackMode m_stackMode = UIWindowStackMode.NoStack;
    private UIWindowStateEnum m_state = UIWindowStateEnum.InActive;
    private bool m_effectPlaying;
    private float m_effectStartTime;
    private bool m_destroyWhenHidden;
    private Action m_hideWindowCallback;
    private static int s_stackOrder;

    public GameObject mUIObject { get; private set; }

    /// <summary>
    /// The name of the window's object: the last part of its prefab path.
    /// </summary>
    public string prefabName { get; private set; }

    public UIWindowStateEnum uiWindowState
    {
        get { return m_state; }
    }

    /// <summary>
    /// True from ShowWindow until HideWindow. Setting it shows or hides the window at once.
    /// </summary>
    public bool Visible
    {
        get { return mUIObject != null && (m_state == UIWindowStateEnum.Showing || m_state == UIWindowStateEnum.Show); }
        set
        {
            if (value)
            {
                ShowWindow();
            }
            else
            {
                HideWindow(false);
            }
        }
    }

    public Camera CurCamera
    {
        get
        {
            GameObject camera = GetDefaultCamera() == WindowCamera.UICamera ? GlobalVars.cameraUI : GlobalVars.cameraGame;
            return camera == null ? null : camera.GetComponent<Camera>();
        }
    }

    public virtual UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public virtual WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    /// <summary>
    /// Called by UIWindowManager right after the window class was made: takes the settings of its
    /// UIWindowAttribute, or makes the window named name from "UIPerfab/" and that name.
    /// </summary>
    internal void SetupWindow(string name)
    {
        UIWindowAttribute attribute = GetType().GetCustomAttribute<UIWindowAttribute>(false);
        m_prefabPath = name;
        if (attribute != null && GetType().Name == name)
        {
            m_prefabPath = attribute.PrefabPath;
            m_windowType = attribute.WindowType;
            m_memoryMode = attribute.MemoryMode;
            m_stackMode = attribute.StackMode;
        }
        prefabName = m_prefabPath.Substring(m_prefabPath.LastIndexOf('/') + 1);
    }

    /// <summary>
    /// Makes the window's object under parent, hidden, with a UIPanel on it, then runs OnCreate.
    /// </summary>
    internal void CreateObject(Transform parent)
    {
        GameObject prefab = Resources.Load(PrefabRoot + m_prefabPath) as GameObject;
        mUIObject = UnityEngine.Object.Instantiate<GameObject>(prefab);
        mUIObject.name = prefabName;
        mUIObject.transform.parent = parent;
        mUIObject.transform.localPosition = Vector3.zero;
        mUIObject.transform.localScale = Vector3.one;
        if (mUIObject.GetComponent<UIPanel>() == null)
        {
            mUIObject.AddComponent<UIPanel>();
        }
        mUIObject.SetActive(false);
        m_state = UIWindowStateEnum.InActive;
        OnCreate();
    }

    /// <summary>
    /// Called by UIWindowManager when it destroys the window.
    /// </summary>
    internal void ReleaseWindow()
    {
        UnityEngine.Object.Destroy(mUIObject);
        mUIObject = null;
        m_state = UIWindowStateEnum.InActive;
        m_effectPlaying = false;
    }

    /// <summary>
    /// Shows the window: OnPreShow, the object switched on, OnShow, then (popups) a fade in, after
    /// which OnShowEffectPlayOver runs. Does nothing while the window is shown.
    /// </summary>
    public void ShowWindow()
    {
        if (Visible)
        {
            return;
        }
        OnPreShow();
        mUIObject.SetActive(true);
        m_state = UIWindowStateEnum.Showing;
        m_destroyWhenHidden = false;
        if (m_stackMode == UIWindowStackMode.Stack)
        {
            s_stackOrder++;
            mUIObject.GetComponent<UIPanel>().sortingOrder = s_stackOrder;
        }
        OnShow();
        if (m_state != UIWindowStateEnum.Showing)
        {
            return;
        }
        if (m_windowType == UIWindowType.POPUP)
        {
            StartEffect();
            PlayEffect(0f);
        }
        else
        {
            FinishShow();
        }
    }

    /// <summary>
    /// Hides the window: OnHide, then, with bFadeActiveAnim, a fade out; the object is switched off
    /// after it, OnHideEffectPlayOver and the hide callback run, and a window released on hide is
    /// destroyed. Does nothing while the window is not shown.
    /// </summary>
    public void HideWindow(bool bFadeActiveAnim = false)
    {
        if (!Visible)
        {
            return;
        }
        m_state = UIWindowStateEnum.Hiding;
        m_effectPlaying = false;
        OnHide();
        if (m_state != UIWindowStateEnum.Hiding)
        {
            return;
        }
        if (bFadeActiveAnim)
        {
            StartEffect();
        }
        else
        {
            FinishHide();
        }
    }

    /// <summary>
    /// Called by UIWindowManager once the window has hidden when it was asked to destroy it during
    /// the fade out.
    /// </summary>
    internal void DestroyWhenHidden()
    {
        m_destroyWhenHidden = true;
    }

    /// <summary>
    /// action runs each time the window has hidden, until another one is set.
    /// </summary>
    public void SetHideWindowCallback(Action action)
    {
        m_hideWindowCallback = action;
    }

    /// <summary>
    /// Called by UIWindowManager every frame: plays the fades and runs OnUpdate while shown.
    /// </summary>
    internal void UpdateWindow()
    {
        if (m_effectPlaying)
        {
            float progress = (Timer.GetSysTimeSinceStartUp() - m_effectStartTime) / EffectTime;
            if (m_state == UIWindowStateEnum.Showing)
            {
                if (progress >= 1f)
                {
                    FinishShow();
                }
                else
                {
                    PlayEffect(progress);
                }
            }
            else if (m_state == UIWindowStateEnum.Hiding)
            {
                if (progress >= 1f)
                {
                    FinishHide();
                }
                else
                {
                    PlayEffect(1f - progress);
                }
            }
        }
        if (Visible)
        {
            OnUpdate();
        }
    }

    private void StartEffect()
    {
        m_effectPlaying = true;
        m_effectStartTime = Timer.GetSysTimeSinceStartUp();
    }

    private void FinishShow()
    {
        m_effectPlaying = false;
        m_state = UIWindowStateEnum.Show;
        PlayEffect(1f);
        OnShowEffectPlayOver();
    }

    private void FinishHide()
    {
        m_effectPlaying = false;
        PlayEffect(1f);
        mUIObject.SetActive(false);
        m_state = UIWindowStateEnum.InActive;
        OnHideEffectPlayOver();
        if (m_hideWindowCallback != null)
        {
            m_hideWindowCallback();
        }
        if (mUIObject != null && (m_destroyWhenHidden || m_memoryMode == UIUIMemoryMode.ReleaseOnHide) && m_state == UIWindowStateEnum.InActive)
        {
            UIWindowManager.Singleton.DestroyWindow(this, false);
        }
    }

    /// <summary>
    /// Draws the fade at shown (0 hidden, 1 fully shown): the window's panel alpha.
    /// </summary>
    protected virtual void PlayEffect(float shown)
    {
        mUIObject.GetComponent<UIPanel>().alpha = shown;
    }

    public virtual void OnCreate()
    {
    }

    public virtual void OnPreShow()
    {
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnShowEffectPlayOver()
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void OnHideEffectPlayOver()
    {
    }

    public virtual void OnUpdate()
    {
    }

    public virtual void OnCloseWindow()
    {
    }

    public T GetChildComponent<T>(string name) where T : Component
    {
        return UIToolkits.FindComponent<T>(mUIObject.transform, name);
    }

    public void AddChildComponentMouseClick(string name, EventDelegate.Callback callback)
    {
        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, name, callback);
    }

    public T Instantiate<T>(T original) where T : UnityEngine.Object
    {
        return UnityEngine.Object.Instantiate<T>(original);
    }

    public void DestroyObject(UnityEngine.Object obj)
    {
        UnityEngine.Object.Destroy(obj);
    }
}
