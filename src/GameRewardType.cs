/// <summary>
/// What a reward gives: coins, pet points, an item, or a whole gift bag (Value is the bag id).
/// </summary>
public enum GameRewardType
{
    Gold,
    PetPoint,
    Item,
    Gift,
}
