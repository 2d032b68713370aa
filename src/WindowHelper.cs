using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "loading" indicators of windows that wait for cloud data: LoadingData shows a window's
/// LoadingConnector objects while its data is on its way and hides them when it arrived. A wait
/// that lasts longer than the time-out ends: the indicators hide and the window's failure callback
/// runs. Update checks the waits every frame.
/// </summary>
public class WindowHelper
{
    private const float LoadingTimeOut = 15f;

    private class Waiting
    {
        public UIWindow window;
        public List<LoadingConnector> connectors;
        public float startTime;
        public Action onFailed;
    }

    private static List<Waiting> s_waitings = new List<Waiting>();
    private static Dictionary<UIWindow, List<LoadingConnector>> s_windowConnectors = new Dictionary<UIWindow, List<LoadingConnector>>();

    /// <summary>
    /// Starts (isLoading) or ends the wait of window, shown by every LoadingConnector in it.
    /// </summary>
    public static void LoadingData(UIWindow window, bool isLoading = false, Action onFailed = null)
    {
        List<LoadingConnector> connectors;
        if (!s_windowConnectors.TryGetValue(window, out connectors))
        {
            connectors = new List<LoadingConnector>();
            window.mUIObject.transform.FindComponents(connectors);
            s_windowConnectors.Add(window, connectors);
        }
        LoadingData(window, connectors, isLoading, onFailed);
    }

    /// <summary>
    /// Starts (isLoading) or ends the wait of one list of window, shown by connectors.
    /// </summary>
    public static void LoadingData(UIWindow window, List<LoadingConnector> connectors, bool isLoading, Action onFailed)
    {
        s_waitings.RemoveAll(p => p.window == window && p.connectors == connectors);
        ShowConnectors(connectors, isLoading);
        if (isLoading)
        {
            Waiting waiting = new Waiting();
            waiting.window = window;
            waiting.connectors = connectors;
            waiting.startTime = Timer.GetSysTimeSinceStartUp();
            waiting.onFailed = onFailed;
            s_waitings.Add(waiting);
        }
    }

    /// <summary>
    /// Ends the waits that timed out, calling their failure callbacks, and drops those of windows
    /// no longer shown.
    /// </summary>
    public static void Update()
    {
        float now = Timer.GetSysTimeSinceStartUp();
        foreach (Waiting waiting in s_waitings.ToArray())
        {
            if (!waiting.window.Visible)
            {
                s_waitings.Remove(waiting);
            }
            else if (now - waiting.startTime > LoadingTimeOut)
            {
                s_waitings.Remove(waiting);
                ShowConnectors(waiting.connectors, false);
                if (waiting.onFailed != null)
                {
                    waiting.onFailed();
                }
            }
        }
    }

    private static void ShowConnectors(List<LoadingConnector> connectors, bool show)
    {
        foreach (LoadingConnector connector in connectors)
        {
            if (connector != null)
            {
                connector.gameObject.SetActive(show);
            }
        }
    }
}
