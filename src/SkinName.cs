/// <summary>
/// The look the game is built with (GameEnviroment.CurSkin, set in the scene).
/// </summary>
public enum SkinName
{
    Default,
}
