/// <summary>
/// Where the player is in the app (GlobalVars.CurAppFlow): the login screen, the map and the
/// screens opened over it, or one of the three game modes.
/// </summary>
public enum TAppFlow
{
    LoginScreen,
    Map,
    ChallengeScreen,
    RiddleScreen,
    TreeScreen,
    GameMode_Normal,
    GameMode_Challenge,
    GameMode_Riddle,
}
