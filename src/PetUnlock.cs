/// <summary>
/// How a pet that is not unlocked by reaching a stage is unlocked, and the amount (coins, pet
/// points, or the challenge rank to reach).
/// </summary>
public class PetUnlock
{
    public enum PetUnlockCondition
    {
        Gold,
        PetPoint,
        ChallengeRank,
    }

    public PetUnlockCondition condition;
    public int param;
}
