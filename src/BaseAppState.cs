/// <summary>
/// Older name of a state switch (see BaseApplication.ChangeStateNextFrame): loading into a stage
/// is the game state.
/// </summary>
public enum BaseAppState
{
    LoadForGame = StateEnum.Game,
}
