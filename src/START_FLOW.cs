/// <summary>
/// Flows the map compares GlobalVars.CurAppFlow with: a restart of the app lands on the login
/// screen.
/// </summary>
public static class START_FLOW
{
    public const TAppFlow RESTART = TAppFlow.LoginScreen;
}
