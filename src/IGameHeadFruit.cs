/// <summary>
/// Head panel of a fruit (gift) stage, as GameHead drives it.
/// </summary>
public interface IGameHeadFruit
{
    GameHead.UIGameHead GetUIWindow();
}
