/// <summary>
/// Head panel of a normal stage, with the character it loads, as GameHead drives it.
/// </summary>
public interface IGameHeadNormal
{
    GameHead.UIGameHead GetUIWindow();

    void UnloadCharacter();
}
