/// <summary>
/// State switch used when a stage is started from the map (see BaseApplication.ChangeStateNextFrame):
/// playing from the map means entering the game state.
/// </summary>
public enum CapsGameState
{
    Map = StateEnum.Game,
}
