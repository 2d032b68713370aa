/// <summary>
/// The app's states, created through BaseApplication.DoCreateState: the login state runs the login
/// screen and the map, the game state runs a stage.
/// </summary>
public enum StateEnum
{
    Login,
    Game,
}
