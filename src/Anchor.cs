/// <summary>
/// Short names of the window anchors (UIWindowManager.Anchor) for the windows that use them.
/// </summary>
public static class Anchor
{
    public const UIWindowManager.Anchor Top = UIWindowManager.Anchor.Top;
}
