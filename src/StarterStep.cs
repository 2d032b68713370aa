/// <summary>
/// Steps of a new player's first session, in the order they are reached. GlobalVars.InvokeStarterStep
/// keeps the furthest one reached.
/// </summary>
public enum StarterStep
{
    None,
    GameInited,
    ShowLogin,
    ClickPlayBtn,
    FinishComic,
    SawMap,
    Stage2Clicked,
    ShowChallengeNotice,
    ClickNoticeBtn,
    ShowChallengeUI,
    ClickStartBtn,
    StartChallenge,
}
