/// <summary>
/// Phase of a stage in play (GameLogic.GetGameFlow/SetGameFlow): the tutorial of the stage or
/// normal play.
/// </summary>
public enum TGameFlow
{
    EGameState_FTUE,
    EGameState_Playing,
}
