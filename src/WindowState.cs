/// <summary>
/// Short names of the window states (UIWindowStateEnum) for the windows that use them.
/// </summary>
public static class WindowState
{
    public const UIWindowStateEnum InActive = UIWindowStateEnum.InActive;
}
