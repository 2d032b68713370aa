using System;

/// <summary>
/// Whether a window is a full screen part of the UI (no show effect) or a popup (fades in).
/// </summary>
public enum UIWindowType
{
    MAIN,
    POPUP,
}

/// <summary>
/// When a window is made: when UIWindowManager starts, or the first time it is asked for.
/// </summary>
public enum UIUIInitMode
{
    InitOnStart,
    InitOnUse,
}

/// <summary>
/// Whether a hidden window is kept for its next showing or destroyed.
/// </summary>
public enum UIUIMemoryMode
{
    Reserve,
    ReleaseOnHide,
}

/// <summary>
/// Whether a window, when shown, is drawn over every window shown before it.
/// </summary>
public enum UIWindowStackMode
{
    NoStack,
    Stack,
}

/// <summary>
/// How UIWindowManager makes and keeps a window class: its kind, its prefab path under
/// "UIPerfab/", and its modes. A window class without it is a popup made on first use from
/// "UIPerfab/" and its class name, kept when hidden, not stacked.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class UIWindowAttribute : Attribute
{
    public UIWindowAttribute(UIWindowType windowType, string prefabPath, UIUIInitMode initMode, UIUIMemoryMode memoryMode, UIWindowStackMode stackMode)
    {
        WindowType = windowType;
        PrefabPath = prefabPath;
        InitMode = initMode;
        MemoryMode = memoryMode;
        StackMode = stackMode;
    }

    public UIWindowType WindowType { get; private set; }

    public string PrefabPath { get; private set; }

    public UIUIInitMode InitMode { get; private set; }

    public UIUIMemoryMode MemoryMode { get; private set; }

    public UIWindowStackMode StackMode { get; private set; }
}
