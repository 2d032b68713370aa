/// <summary>
/// Head panel of a fish-collecting stage, as GameHead drives it.
/// </summary>
public interface IGameHeadFish
{
    GameHead.UIGameHead GetUIWindow();
}
