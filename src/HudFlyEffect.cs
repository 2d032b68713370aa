/// <summary>
/// The HUD counter a reward flies to in HudManager.PlayFlyEffect.
/// </summary>
public enum HudFlyEffect
{
    Gold,
    Heart,
    PetPoint,
}
