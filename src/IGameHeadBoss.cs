/// <summary>
/// Head panel of a boss stage, as GameHead drives it.
/// </summary>
public interface IGameHeadBoss
{
    GameHead.UIGameHead GetUIWindow();

    void HideSkillImg();
}
