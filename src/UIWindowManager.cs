using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Makes, finds and destroys the game's windows. A window class is made once, on first ask (or when
/// the manager starts for InitOnStart windows), under the anchor it asks for: the UI root
/// "NGUIRootUI" for the UI camera, the game root "NGUIRootGameArea" for the game camera, each with a
/// top, a center and a bottom anchor. Every frame the manager runs the windows' fades and OnUpdate.
/// </summary>
public class UIWindowManager
{
    public enum Anchor
    {
        Top,
        Center,
        Bottom,
    }

    /// <summary>
    /// Ticks the manager once a frame.
    /// </summary>
    private class Driver : MonoBehaviour
    {
        public UIWindowManager manager;

        private void Update()
        {
            manager.Update();
        }
    }

    private static readonly string[] AnchorNames = { "TopAnchor", "CenterAnchor", "BottomAnchor" };

    private Dictionary<string, UIWindow> m_windows = new Dictionary<string, UIWindow>();

    public UIWindowManager()
    {
        Singleton = this;
        UIAnchorObject = FindAnchors("NGUIRootUI");
        GameAnchorObject = FindAnchors("NGUIRootGameArea");
        GameObject driver = new GameObject();
        driver.name = "UIWindowManager";
        driver.AddComponent<Driver>().manager = this;
        CreateStartWindows();
    }

    public static UIWindowManager Singleton { get; private set; }

    /// <summary>
    /// The anchors under the UI root, indexed by Anchor.
    /// </summary>
    public GameObject[] UIAnchorObject { get; private set; }

    /// <summary>
    /// The anchors under the game root, indexed by Anchor.
    /// </summary>
    public GameObject[] GameAnchorObject { get; private set; }

    private static GameObject[] FindAnchors(string root)
    {
        GameObject[] anchors = new GameObject[AnchorNames.Length];
        for (int i = 0; i < AnchorNames.Length; i++)
        {
            anchors[i] = GameObject.Find(root + "/" + AnchorNames[i]);
        }
        return anchors;
    }

    private void CreateStartWindows()
    {
        foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
        {
            UIWindowAttribute attribute = type.GetCustomAttribute<UIWindowAttribute>(false);
            if (attribute != null && attribute.InitMode == UIUIInitMode.InitOnStart && !type.IsAbstract && typeof(UIWindow).IsAssignableFrom(type))
            {
                Create(type, type.Name, null);
            }
        }
    }

    /// <summary>
    /// Makes the window of class type under name. Without an anchor the window's own anchor is used.
    /// </summary>
    private UIWindow Create(Type type, string name, Anchor? anchor)
    {
        UIWindow window = (UIWindow)Activator.CreateInstance(type);
        window.SetupWindow(name);
        m_windows[name] = window;
        GameObject[] anchors = window.GetDefaultCamera() == UIWindow.WindowCamera.UICamera ? UIAnchorObject : GameAnchorObject;
        Anchor at = anchor.HasValue ? anchor.Value : window.GetDefaultAnchor();
        window.CreateObject(anchors[(int)at].transform);
        return window;
    }

    /// <summary>
    /// The window of class T, made on first ask.
    /// </summary>
    public T CreateWindow<T>() where T : UIWindow, new()
    {
        UIWindow window;
        if (m_windows.TryGetValue(typeof(T).Name, out window))
        {
            return (T)window;
        }
        return (T)Create(typeof(T), typeof(T).Name, null);
    }

    /// <summary>
    /// A window of class T made from the prefab name under anchor. With bReuse a window already made
    /// under that name is returned, else it is replaced by a new one. With bShow it is shown.
    /// </summary>
    public T CreateWindow<T>(string name, Anchor anchor, bool bShow, bool bReuse) where T : UIWindow, new()
    {
        UIWindow window;
        if (m_windows.TryGetValue(name, out window) && !bReuse)
        {
            DestroyWindow(window, false);
            window = null;
        }
        if (window == null)
        {
            window = Create(typeof(T), name, anchor);
        }
        if (bShow)
        {
            window.ShowWindow();
        }
        return (T)window;
    }

    public UIWindow CreateWindow(string name, Anchor anchor, bool bShow, bool bReuse)
    {
        return CreateWindow<UIWindow>(name, anchor, bShow, bReuse);
    }

    public T GetUIWindow<T>() where T : UIWindow, new()
    {
        return CreateWindow<T>();
    }

    /// <summary>
    /// The window made under name, or whose object has that name; null if there is none. Makes
    /// nothing.
    /// </summary>
    public UIWindow GetUIWindow(string name)
    {
        UIWindow window;
        if (m_windows.TryGetValue(name, out window))
        {
            return window;
        }
        foreach (UIWindow other in m_windows.Values)
        {
            if (other.prefabName == name)
            {
                return other;
            }
        }
        return null;
    }

    public bool IsVisible<T>() where T : UIWindow
    {
        return IsVisible(typeof(T).Name);
    }

    public bool IsVisible(string name)
    {
        UIWindow window = GetUIWindow(name);
        return window != null && window.Visible;
    }

    /// <summary>
    /// Destroys the window and its object; the next ask makes it anew. A window fading out is
    /// destroyed once hidden when bWaitHide is set.
    /// </summary>
    public void DestroyWindow(UIWindow window, bool bWaitHide = true)
    {
        if (bWaitHide && window.uiWindowState == UIWindowStateEnum.Hiding)
        {
            window.DestroyWhenHidden();
            return;
        }
        foreach (KeyValuePair<string, UIWindow> pair in m_windows)
        {
            if (pair.Value == window)
            {
                m_windows.Remove(pair.Key);
                break;
            }
        }
        if (window.mUIObject != null)
        {
            window.ReleaseWindow();
        }
    }

    /// <summary>
    /// Runs every window's fades and, while it is shown, its OnUpdate. A window failing is logged
    /// and the others still run.
    /// </summary>
    private void Update()
    {
        foreach (UIWindow window in new List<UIWindow>(m_windows.Values))
        {
            if (window.mUIObject == null)
            {
                continue;
            }
            try
            {
                window.UpdateWindow();
            }
            catch (Exception e)
            {
                Debug.LogError("[UIWindowManager] " + window.prefabName + ": " + e);
            }
        }
    }
}
